/*
 * Shows the reward from a finished clan war and lets the player collect it. Open stores the
 * amount, OnWake writes it into the reward label, and AfterWake puts it on the Collect button with
 * a resource icon placed beside the text. Pressing Collect asks the server for the reward. The
 * response closes the popup and, on success, passes the returned "gold" value to SetThorium.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClanWarResultRewardPopup : DorvenexPopupBase 
{
	#region members
	[SerializeField] private SpriteRoot m_spriteThoriumIcon;
	
	[SerializeField] private SpriteText m_lblRewardInfo;
	[SerializeField] private SpriteText m_lblRewardValue;
	
	[SerializeField] private UIButton m_btnCollect;
	[SerializeField] private SpriteRoot m_spriteBtnResource;
	[SerializeField] private SpriteText m_lblBtnRewardValue;
	
	private int m_iRewardValue;
	#endregion
	
	#region common methods
	public void Open(int iReward, float fDelay = 0.0f)
	{
		// Stored before opening, because OnWake and AfterWake read this field.
		m_iRewardValue = iReward;
		this.Open(fDelay);
	}
	#endregion
	
	#region methods
	protected override void Awake()
	{
		base.Awake();
		
		m_btnCollect.SetInputDelegate(OnClickCollect);
	
		// Hidden until SetButtonReward shows and positions it.
		if(m_spriteBtnResource != null)
			m_spriteBtnResource.gameObject.SetActive(false);
	}
	
	protected override void OnWake ()
	{
		base.OnWake ();
		
		if(m_lblRewardValue != null)
			m_lblRewardValue.Text = UtilityScript.ThousandFormat(m_iRewardValue);
		
		// The button label is cleared here and filled in AfterWake by SetButtonReward.
		if(m_lblBtnRewardValue != null)
			m_lblBtnRewardValue.Text = string.Empty;
	}
	
	protected override void AfterWake ()
	{
		base.AfterWake();
		
		SetButtonReward(m_iRewardValue);
	}
	#endregion
	
	#region request server
	private void OnCollectWarRewardResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// Closes before checking passed, so the popup closes even when the request fails.
		Close();
		
		if(passed == 0)
			return;
		
		VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");
		
		Hashtable jsonResult = resultJson.GetHastable("result");
		
		// The "gold" field is read with int.Parse, so "1500" gives 1500; a value that is not a
		// number throws.
		int iReward_aux = int.Parse( jsonResult["gold"].ToString());
		
		Player.GetInstance().GetData().SetThorium(iReward_aux);
	}
	#endregion
	
	#region button input delegate methods
	private void OnClickCollect(ref POINTER_INFO ptr)
	{
	    if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Shop_OnBuyHC");
			
			WebServiceHandler.GetInstance().CollectWarReward(OnCollectWarRewardResponse);
		}
	}
	#endregion
	
	#region methods
	private void SetButtonReward(int iValue)
	{		
		if(m_lblBtnRewardValue != null)
			m_lblBtnRewardValue.Text = UtilityScript.ThousandFormat( iValue );
		
		if(m_spriteBtnResource != null)
		{
			m_spriteBtnResource.gameObject.SetActive(true);
			
			// Places the icon left of the label's centre by half the label width, half the icon
			// width and a 3-unit gap; a 40-wide label and a 20-wide icon give an offset of 20 + 10
			// + 3 = 33.
			Vector3 currentAnchor = m_lblBtnRewardValue.transform.localPosition - new Vector3(m_lblBtnRewardValue.TotalWidth * 0.5f + m_spriteBtnResource.width * 0.5f + 3.0f, 0, 0);
			
			m_spriteBtnResource.transform.localPosition = currentAnchor;
		}
	}
	
	
	private IEnumerator _AnimateSprite()
	{
		yield return null;
		
		while(IsOpen())
		{
			yield return new WaitForSeconds(0.01f);
			
			//Animate sprites
			if(m_spriteThoriumIcon != null)
				m_spriteThoriumIcon.transform.localPosition += new Vector3(0.0f, Mathf.Sin(Time.timeSinceLevelLoad)/10.0f, 0.0f);
		}
	}
	#endregion
}

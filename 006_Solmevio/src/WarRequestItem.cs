/*
 * One row of the war request list. SetDatas copies a ClanWarRequestDatas into the labels, a
 * spawned clan icon and the IDs that the popup reads back. When the player's clan is one side of
 * the request, the row stores the other clan's ID. SetInputDelegate hooks clicks on the background
 * and stores the row as the click data, and SetSelected toggles the highlight.
 */
using UnityEngine;

public class WarRequestItem : UIListItemContainer 
{
	#region members
	[SerializeField] private SpriteText m_lblRank;
	
	[SerializeField] private SimpleSprite m_imgClanIcon;
	[SerializeField] private SpriteText m_lblClanName;
	[SerializeField] private SpriteText m_lblSugar;
	[SerializeField] private SpriteText m_lblMembers;		
	
	[SerializeField] private UITiledSprite m_imgBackground;
	
	[SerializeField] private UITiledSprite m_imgSelector;
	[SerializeField] private UIButton m_btnDetailsButton;

	/// <summary>
	/// The clan ID chosen in SetDatas, which ClanWarRequestsPopup passes to the details popup.
	/// </summary>
	private int m_iClanID;
	private int m_iRequestID;
	private int m_iAccepted;
	
	/// <summary>
	/// Raw values are kept here, while the labels show them thousand-formatted.
	/// </summary>
	private int m_iSugarAmount;
	private int m_iMembersAmount;
	private int m_iRank;

	private ClanIcon m_pClanIcon;
	

	#region properties
	public int ClanID
	{
		get { return m_iClanID;}
	}
	
	public int RequestID
	{
		get { return m_iRequestID;}
	}
	
	public int Accepted
	{
		get { return m_iAccepted;}
	}
	#endregion
	
	#endregion
	
	#region methods
	public WarRequestItem()
	{}
	
	public void SetDatas(ClanWarRequestDatas data)
	{
		// If the player's clan was challenged, the row stores the challenger; otherwise it stores
		// the challenged clan. For example, a request from clan 7 to own clan 3 stores 7.
		if(data.ChallengedClanID == Player.GetInstance().GetData().GetClanId())
		{
			SetIDs(data.ChallengerClanID, data.RequestID);
		}else
		{
			SetIDs(data.ChallengedClanID, data.RequestID);
		}
		
		SetRank(data.Rank);
		SetClanIcon(data.ClanLogoPath);
		SetClanName(data.ClanName);
		SetSugar(data.Sugar);
		SetMembers(data.Members);
		// Resets the highlight, which matters when a pooled row is reused.
		SetSelected(false);
		m_btnDetailsButton.SetColor(Defs.GUI_BUTTON_GREEN_BOT);
	}
	
	private void SetIDs(int iClanID, int iRequestID)
	{
		m_iClanID = iClanID;
		m_iRequestID = iRequestID;
	}
	
	private void SetAccepted(int iAccepted)
	{
		m_iAccepted = iAccepted;
	}
	
	public string GetClanName()
	{
		return m_lblClanName.Text;
	}
	
	private void SetClanName(string sName)
	{
		m_lblClanName.Text = sName;
	}
	
	private void SetSugar(int iAmount)
	{
		m_iSugarAmount = iAmount;
		
		m_lblSugar.Text = UtilityScript.ThousandFormat(iAmount);
	}
	
	private void SetMembers(int iAmount)
	{
		m_iMembersAmount = iAmount;
		
		m_lblMembers.Text = UtilityScript.ThousandFormat(iAmount);
	}
	
	private void SetRank(int iRank)
	{
		m_iRank = iRank;
		
		m_lblRank.Text = UtilityScript.ThousandFormat(iRank);
	}
	
	private void SetClanIcon(string sPath)
	{
		// The previous icon is despawned first, so a reused row does not keep an old icon.
		if(m_pClanIcon != null)
		{
			m_pClanIcon.Despawn();
		}
		
		m_pClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath);
		
		if(m_pClanIcon != null)
		{
			m_pClanIcon.Start();
			// The spawned icon takes the placeholder's parent, position and size, and then the
			// placeholder is hidden.
			m_pClanIcon.transform.parent = m_imgClanIcon.transform.parent;
			m_pClanIcon.transform.localScale = Vector3.one;
			m_pClanIcon.transform.localPosition = m_imgClanIcon.transform.localPosition;
			m_pClanIcon.SetSize(m_imgClanIcon.GetSize());
			
			m_imgClanIcon.gameObject.SetActive(false);
			MakeChild(m_pClanIcon.gameObject);
		}
	}
	
	public void SetSelected(bool bSelected)
	{
		m_imgSelector.gameObject.SetActive(bSelected);
	}
	
	public void SetInputDelegate(EZInputDelegate delegateOnClick)
	{
		// Storing this row as Data lets click handlers get it back from ptr.targetObj.Data, as
		// ClanWarRequestsPopup.OnClickItem does.
		m_imgBackground.Data = this;
		m_imgBackground.SetInputDelegate(delegateOnClick);
	}
	
	private void OnClickDetails()
	{
		Debug.Log("[WarRequestItem] Details option clicked!");
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		
		ClanDetailsPopup popup = UIPopupManager.GetPopup<ClanDetailsPopup>(false);
		popup.Open(this.ClanID, ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()));
	}
	#endregion
}

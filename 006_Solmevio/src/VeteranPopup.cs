/*
 * Drives the veteran popup: one of four section objects is shown, chosen from the player's chat
 * role, and a scroll list holds player rows cloned from a hidden sample view. Awake hides every
 * section and the dynamic columns. OnWake then picks the section and subscribes to three trigger
 * events: list request start, list received and link sent. Clicks on a row are forwarded to the
 * section in focus. Section changes can be wrapped in a foreground fade that locks input while it
 * runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class VeteranPopup : DorvenexPopupBase
{
	/// <summary>
	/// Each value's integer is used as an index into m_vSection, so the array must be ordered
	/// NewComer 0, Recruit 1, PreVeteran 2, Veteran 3.
	/// </summary>
	public enum SECTION
	{
		NewComer,
		Recruit,
		PreVeteran,
		Veteran,
	}
	
	[SerializeField] protected SpriteRoot m_spriteForeground;
	[SerializeField] protected VeteranPopupSectionBase[] m_vSection;
	[SerializeField,Header("Text Field")] protected GameObject m_pSearchContent;
	[SerializeField] protected UITextField m_fieldSearch;
	[SerializeField,Header("Scroll List")] protected VeteranPlayerDataView m_pSampleVeteranPlayerDataView;
	[SerializeField] protected GameObject m_pScrollListContent;
	[SerializeField] protected UIScrollList m_scrollPlayers;
	[SerializeField] protected SpriteText m_labelNoPlayers;
	[SerializeField,Header("Columns")] protected SpriteText m_labelRecruits;
	[SerializeField] protected SpriteText m_labelRequest;
	[SerializeField] protected SpriteText m_labelColumnProgress;
	
	/// <summary>
	/// Set by a section through SetBackButton; while it is active, the back input presses it
	/// instead of closing the popup.
	/// </summary>
	protected UIButton m_pBackButton;
	protected VeteranPopupSectionBase m_pCurrentSection;
	protected VeteranPlayerData[] m_vVeteranPlayerList;
	protected VeteranPlayerData m_pVeteranPlayerDetail;
	protected SECTION m_eCurrentSection;
	
	/// <summary>
	/// Every section starts inactive, so nothing is shown until OnWake calls UpdateSection.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		
		if (m_vSection != null)
		{
			for (int i=0; i<m_vSection.Length; i++)
			{
				if (m_vSection[i] != null)
				{
					m_vSection[i].gameObject.SetActive(false);
				}
			}
		}
		
		// m_pCurrentSection is still null here, so the section text field is not touched on this
		// call.
		HideDynamicContent();
	}
	
	protected override void Start()
	{
		base.Start();
		
		if (m_pSampleVeteranPlayerDataView != null)
		{
			m_pSampleVeteranPlayerDataView.gameObject.SetActive(false);
		}
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
	}
	
	protected override void DoShowAnimation ()
	{
		base.DoShowAnimationTranslate();
	}
	
	protected override void DoHideAnimation ()
	{
		base.DoHideAnimationTranslate();
	}
	
	protected override void OnClickCloseButton ()
	{
		base.OnClickCloseButton ();
	}
	
	protected override void OnWake ()
	{
		base.OnWake ();
		
		UpdateSection();
		
		// Handlers are registered on every wake.
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerListStartRequest, OnVeteranPlayerListStartRequest);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerListReceive, OnVeteranPlayerListReceive);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerLinkSend, OnVeteranPlayerLinkSend);
	}
	
	protected override void AfterWake ()
	{
		base.AfterWake ();
	}
	
	protected override void OnClose ()
	{
		base.OnClose ();
	}
	
	protected override void OnSleep ()
	{
		base.OnSleep ();
	}
	
	/// <summary>
	/// Hardware back goes to the section's back button only while that button is active in the
	/// hierarchy; otherwise, or with no button set, the base behaviour runs.
	/// </summary>
	protected override void OnInputBack ()
	{
		if (m_pBackButton != null)
		{
			if (m_pBackButton.gameObject.activeInHierarchy)
			{
				m_pBackButton.InvokeAction();
			}
			else
			{
				base.OnInputBack();
			}
		}
		else
		{
			base.OnInputBack();
		}
	}
	
	public override bool MayShowQueue ()
	{
		// Always allows the queue to show.
		bool bReturn = true;
		return bReturn;
	}
	
	public void OnClickSearch()
	{
		Debug.Log("OnClickSearch");
		
		if (m_fieldSearch != null)
		{
			m_fieldSearch.Commit();
		}
	}
	
	/// <summary>
	/// These four click handlers do nothing when no section is in focus, for example when the
	/// section index matched no non-null entry.
	/// </summary>
	public void OnClickPlayer(VeteranPlayerDataView pDataView)
	{
		if (m_pCurrentSection != null)
		{
			m_pCurrentSection.OnClickPlayerItem(pDataView);
		}
	}
	
	public void OnClickAction(VeteranPlayerDataView pDataView)
	{
		if (m_pCurrentSection != null)
		{
			m_pCurrentSection.OnClickPlayerActtion(pDataView);
		}
	}
	
	public void OnClickActionCancel(VeteranPlayerDataView pDataView)
	{
		if (m_pCurrentSection != null)
		{
			m_pCurrentSection.OnClickPlayerActtionCancel(pDataView);
		}
	}
	
	public void OnClickRemove(VeteranPlayerDataView pDataView)
	{
		if (m_pCurrentSection != null)
		{
			m_pCurrentSection.OnClickPlayerActtionRemove(pDataView);
		}
	}
	
	public void SetScrollListLoading(bool bVisible)
	{
		if (m_scrollPlayers != null)
		{
			// The fixed key lets the show and hide calls address the same loading sprite. It is
			// created under the scroll list at z -5 only when shown, and its visibility is set in
			// both cases.
			string sKey = "VeteranPopup.ScrollListLoading";
			if (bVisible)
			{
				Transform pContainerTransform = m_scrollPlayers.transform;
				LoadingUtility.InitSprite(sKey, pContainerTransform, new Vector3(0,0,-5));
			}
			LoadingUtility.SetVisible(sKey, bVisible, false);
		}
	}
	
	/// <summary>
	/// Fired when a list request starts: shows the loading sprite, empties the list and hides the
	/// "no players" label until a result arrives.
	/// </summary>
	protected void OnVeteranPlayerListStartRequest(RenrenorTriggerEvent pEvent)
	{
		SetScrollListLoading(true);
		ClearPlayerList();
		
		if (m_labelNoPlayers != null)
		{
			m_labelNoPlayers.gameObject.SetActive(false);
		}
	}
	
	protected void OnVeteranPlayerListReceive(RenrenorTriggerEvent pEvent)
	{
		SetScrollListLoading(false);
		
		// Parameter 0 is the player array. If it is null the list stays empty and the "no players"
		// label stays hidden from the start of the request.
		VeteranPlayerData[] vPlayers = pEvent.GetParam<VeteranPlayerData[]>(0);
		if (vPlayers != null)
		{
			SetPlayerList(vPlayers);	
		}
	}
	
	protected void OnVeteranPlayerLinkSend(RenrenorTriggerEvent pEvent)
	{
		// Parameters are the success flag at 0 and the player id at 1. On failure nothing changes.
		bool bSuccess = pEvent.GetParam<bool>(0);
		int iPlayerId = pEvent.GetParam<int>(1);
		if (bSuccess)
		{
			VeteranPlayerDataView pPlayerView = GetVeteranPlayerView(iPlayerId);
			if (pPlayerView != null)
			{
				// Marks the row's data as requested, then passes the same data back to the view so
				// the row redraws.
				pPlayerView.GetVeteranPlayerData().SetRequested(true);
				pPlayerView.SetVeteranPlayerData(pPlayerView.GetVeteranPlayerData());
			}
		}
	}
	
	/// <summary>
	/// Linear scan of the list rows; returns the first row whose data id matches, or null when none
	/// does.
	/// </summary>
	public VeteranPlayerDataView GetVeteranPlayerView(int iPlayerId)
	{
		VeteranPlayerDataView pReturn = null;
		
		if (m_scrollPlayers != null)
		{
			int iCount = m_scrollPlayers.Count;
			for (int i=0; i<iCount; ++i)
			{
				IUIListObject pUIItem = m_scrollPlayers.GetItem(i);
				if (pUIItem != null)
				{
					VeteranPlayerDataView pListItem = pUIItem.gameObject.GetComponent<VeteranPlayerDataView>();
					if (pListItem != null)
					{
						if (pListItem.GetVeteranPlayerData() != null && pListItem.GetVeteranPlayerData().GetId() == iPlayerId)
						{
							pReturn = pListItem;
							break;
						}
					}
				}
			}
		}
		
		return pReturn;
	}
	
	/// <summary>
	/// Only acts when player data exists. A missing role, or one that matches none of the three
	/// patents, gives PreVeteran. The checks run in order, so "new" takes priority.
	/// </summary>
	public void UpdateSection(bool bAnimate = false)
	{
		if (Player.GetInstance().GetData() != null)
		{
			VeteranPopup.SECTION eSection;
			
			ChatRoleInfo pChatRoleInfo = Player.GetInstance().GetData().GetChatRoleInfo();
			if (pChatRoleInfo == null)
			{
				eSection = VeteranPopup.SECTION.PreVeteran;
			}
			else if (pChatRoleInfo.IsPatent("new"))
			{
				eSection = VeteranPopup.SECTION.NewComer;
			}
			else if (pChatRoleInfo.IsPatent("recruit"))
			{
				eSection = VeteranPopup.SECTION.Recruit;
			}
			else if (pChatRoleInfo.IsPatent("veteran"))
			{
				eSection = VeteranPopup.SECTION.Veteran;
			}
			else
			{
				eSection = VeteranPopup.SECTION.PreVeteran;
			}
			
			bool bAnimateFade = false;
			// A fade runs only when asked for and the section really changes. Otherwise the switch
			// happens at once.
			if (bAnimate && m_eCurrentSection != eSection)
			{
				bAnimateFade = true;
			}
			
			if (bAnimateFade)
			{
				// Locks input, waits 0.75 s, fades the foreground in over 0.2 s, switches the
				// section, then fades out over 0.2 s, about 1.15 s in total.
				AnimateSectionFade(delegate{SetSection(eSection);}, 0.4f, 0.75f);
			}
			else
			{
				SetSection(eSection);
			}
		}
	}
	
	public void SetSection(VeteranPopup.SECTION eSection)
	{
		m_eCurrentSection = eSection;
		
		// Any index with no matching non-null entry leaves m_pCurrentSection null, so no section
		// is shown.
		int iIndex = (int)eSection;
		VeteranPopupSectionBase pOlderSection = m_pCurrentSection;
		m_pCurrentSection = null;
		
		for (int i=0; i< m_vSection.Length; ++i)
		{
			VeteranPopupSectionBase pSection = m_vSection[i];
			if (pSection != null)
			{
				bool bFocus = (iIndex == i);
				pSection.gameObject.SetActive(bFocus);
				if (bFocus)
				{
					m_pCurrentSection = pSection;
				}
			}
		}
		
		// Unfocus and focus calls run only when the section object changes, so setting the current
		// section again does not re-run OnFocus.
		if (pOlderSection != m_pCurrentSection)
		{
			if (pOlderSection != null)
			{
				pOlderSection.OnUnfocus();
			}
			if (m_pCurrentSection != null)
			{
				m_pCurrentSection.OnFocus();
			}
		}
	}
	
	public VeteranPopup.SECTION GetCurrentSection()
	{
		return m_eCurrentSection;
	}
	
	public void ClearPlayerList()
	{
		if (m_scrollPlayers != null)
		{
			m_scrollPlayers.ClearList(true);
		}
	}
	
	/// <summary>
	/// Rebuilds the list from scratch. An empty array leaves Count at 0, which shows the "no
	/// players" label.
	/// </summary>
	protected void SetPlayerList(VeteranPlayerData[] vPlayers)
	{
		if (m_scrollPlayers == null)
		{
			return;
		}
		
		ClearPlayerList();
		
		if (m_pSampleVeteranPlayerDataView != null)
		{
			for (int i=0; i<vPlayers.Length; i++)
			{
				// Each row is a clone of the sample view, so the action labels and remove button
				// set on the sample earlier carry over to every row made here.
				GameObject pInstance = (GameObject) GameObject.Instantiate(m_pSampleVeteranPlayerDataView.gameObject);
				
				m_scrollPlayers.AddItem(pInstance.gameObject);
				
				VeteranPlayerDataView pDataScroll = pInstance.GetComponent<VeteranPlayerDataView>();
				pDataScroll.SetVeteranPlayerData(vPlayers[i]);
			}	
			
			// Keeps the sample hidden after cloning.
			m_pSampleVeteranPlayerDataView.gameObject.SetActive(false);
		}
		
		if (m_labelNoPlayers != null)
		{
			bool bPlayersLoaded = false;
			
			if (m_scrollPlayers.Count > 0)
			{
				bPlayersLoaded = true;
			}
			
			m_labelNoPlayers.gameObject.SetActive(!bPlayersLoaded);
		}
	}
	
	/// <summary>
	/// Removes the row found by GetVeteranPlayerView; an unknown id does nothing.
	/// </summary>
	public void RemovePlayerList(int iPlayerId)
	{
		if (m_scrollPlayers != null)
		{
			VeteranPlayerDataView pPlayerView = GetVeteranPlayerView(iPlayerId);
			if (pPlayerView != null)
			{
				m_scrollPlayers.RemoveItem(pPlayerView.GetComponent(typeof(IUIListObject)) as IUIListObject, true, true);
			}
		}
	}
	
	public void SetBackButton(UIButton pButton)
	{
		m_pBackButton = pButton;
	}
	
	public void AnimateSectionFade(System.Action pAction, float fDuration, float fDelay = 0)
	{
		if (pAction != null)
		{
			StartCoroutine(_AnimateSectionFade(pAction, fDuration, fDelay));
		}
	}
	
	/// <summary>
	/// Input stays locked from the start of the delay until after the last step. With a duration of
	/// 0 or less the action runs right after the delay, with no fade.
	/// </summary>
	protected IEnumerator _AnimateSectionFade(System.Action pAction, float fDuration, float fDelay)
	{
		UIManager.instance.LockInput();
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		if (fDuration > 0)
		{
			float fHalfDuration = fDuration * 0.5f;
			
			if (m_spriteForeground != null)
			{
				m_spriteForeground.gameObject.SetActive(true);
				
				// The foreground fades from alpha 0 to 1 over half the duration, hiding the
				// section switch that follows.
				VelsaniaFade.DoAlpha	(	
								m_spriteForeground,
								EZAnimation.ANIM_MODE.FromTo,
								0,
								1,
								new EZAnimation.Interpolator (EZAnimation.linear),
								fHalfDuration,
								0
								);
			}
			
			yield return new WaitForSeconds(fHalfDuration);
			
			pAction();
			
			if (m_spriteForeground != null)
			{
				VelsaniaFade.DoAlpha	(	
								m_spriteForeground,
								EZAnimation.ANIM_MODE.FromTo,
								1,
								0,
								new EZAnimation.Interpolator (EZAnimation.linear),
								fHalfDuration,
								0
								);
			}
			
			yield return new WaitForSeconds(fHalfDuration);
			
			if (m_spriteForeground != null)
			{
				m_spriteForeground.gameObject.SetActive(false);
			}
		}
		else
		{
			pAction();
		}
		
		UIManager.instance.UnlockInput();
	}
	
	/// <summary>
	/// These setters change only the sample view, so existing rows keep their labels until the list
	/// is rebuilt.
	/// </summary>
	public void SetActionLabel(string sText)
	{
		if (m_pSampleVeteranPlayerDataView != null)
		{
			m_pSampleVeteranPlayerDataView.SetActionText(sText);
		}
	}
	
	public void SetActionCancelLabel(string sText)
	{
		if (m_pSampleVeteranPlayerDataView != null)
		{
			m_pSampleVeteranPlayerDataView.SetActionCancelText(sText);
		}
	}
	
	public void SetRemoveVisible(bool bVisible)
	{
		if (m_pSampleVeteranPlayerDataView != null && m_pSampleVeteranPlayerDataView.GetButtonRemove() != null)
		{
			m_pSampleVeteranPlayerDataView.GetButtonRemove().gameObject.SetActive(bVisible);
		}
	}
	
	public VeteranPlayerDataView GetSampleVeteranPlayerDataView()
	{
		return m_pSampleVeteranPlayerDataView;
	}
	
	/// <summary>
	/// Resets the columns, list, labels, current section's text field and remove button to hidden.
	/// The cancel label on the sample is set to null.
	/// </summary>
	public void HideDynamicContent()
	{
		SetScrollListVisible(false);
		SetRecruitVisible(false);
		SetRequestVisible(false);
		SetLabelProgressVisible(false);
		SetActionCancelLabel(null);
		
		if (m_labelNoPlayers != null)
		{
			m_labelNoPlayers.gameObject.SetActive(false);
		}
		
		if (m_pCurrentSection != null)
		{
			m_pCurrentSection.SetTextFieldVisible(false);
		}
		
		SetRemoveVisible(false);
	}
	
	public void SetRequestVisible(bool bVisible)
	{
		if (m_labelRequest != null)
		{
			m_labelRequest.gameObject.SetActive(bVisible);
		}
	}
	
	public void SetRecruitVisible(bool bVisible)
	{
		if (m_labelRecruits != null)
		{
			m_labelRecruits.gameObject.SetActive(bVisible);
		}
	}
	
	public void SetLabelProgressVisible(bool bVisible)
	{
		if (m_labelColumnProgress != null)
		{
			m_labelColumnProgress.gameObject.SetActive(bVisible);
		}
	}
	
	/// <summary>
	/// Toggles the whole list container, while the loading sprite is controlled separately by
	/// SetScrollListLoading.
	/// </summary>
	public void SetScrollListVisible(bool bVisible)
	{
		if (m_pScrollListContent != null)
		{
			m_pScrollListContent.SetActive(bVisible);
		}
	}
}

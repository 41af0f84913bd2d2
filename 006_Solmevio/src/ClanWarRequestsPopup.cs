/*
 * Shows incoming clan war requests in a scroll list and lets the player accept one. Open disables
 * the Accept button and checks the clan's war state. During an active war it shows an
 * already-at-war label. With no war it asks the server for the request list, and the completion
 * handler fills the scroll list with pooled WarRequestItem rows. Clicking a row selects it and
 * enables Accept, which sends that row's RequestID to the server; on success, war info is
 * requested and the clan menu popup opens. The float menu offers a details view of the clan stored
 * in its data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClanWarRequestsPopup : BeltaroFullPopup 
{
	#region members
	/// <summary>
	/// Disabled on each Open and enabled once a row is selected.
	/// </summary>
	[SerializeField] private UIButton m_btnAcceptButton;

	[SerializeField] private SimpleFloatMenu m_pFloatMenu;
	
	[SerializeField] private UIScrollList m_pScrollList;
	[SerializeField] private SpawnPool m_pClanWarRequestItemPool;
	
	[SerializeField] private SpriteText m_lblAlreadyAtWarMessage;
	
	/// <summary>
	/// Created on the first load; ClearWarRequestsList empties it but does not replace it.
	/// </summary>
	private List<ClanWarRequestDatas> m_lWarRequestsDatas;
		
	/// <summary>
	/// The row that was clicked last; OnClickAccept sends its RequestID, and it loses its highlight
	/// when another row is chosen.
	/// </summary>
	private WarRequestItem m_pSelectedWarRequest;
	#endregion
	
	#region commom methods
	public override void Open ()
	{
		base.Open ();
		
		// Accept starts disabled until a row is clicked.
		DisableAcceptButton();
		SetupFloatMenu();
		VerifyLoadWarRequests();
	}
	
	protected override void OnClickCloseButton()
	{
		// The float menu and the rows are cleared before the base close, so the next Open starts
		// from an empty list.
		CloseFloatMenu();
		ClearWarRequestsList();
		
		base.OnClickCloseButton();
		Close();
	}
	
	private void OnClickAccept()
	{
		// There are three outcomes. A war-ready clan sends the accept request. A clan below the
		// server's minimum member count gets one message, and any other clan that is not ready
		// gets a different message. If WarReady is true but no row is selected, only the float
		// menu closes.
		if(ClanInfoController.Instance.WarReady)
		{
			CloseFloatMenu();
			
			if(m_pSelectedWarRequest != null)
				WebServiceHandler.GetInstance().AcceptWarRequest(m_pSelectedWarRequest.RequestID, 1, OnAcceptWarRequestComplete);
		}
		else if(ClanInfoController.Instance.MembersAmount < WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers())
		{
			GenericPopup pPopup = GenericPopup.Spawn();
			pPopup.ShowConfirm(Lokaki.GetText("LK_MESSAGE_FIELD"), Lokaki.GetText("LK_CLAN_MESSAGE_NOT_ENOUGH_MEMBERS"), null);
			pPopup.Open();
		}
		else
		{
			GenericPopup pPopup = GenericPopup.Spawn();
			pPopup.ShowConfirm(Lokaki.GetText("LK_MESSAGE_FIELD"), Lokaki.GetText("LK_CLAN_MESSAGE_NOT_ENOUGH_MEMBERS_TO_WAR"), null);
			pPopup.Open();
		}
	}
	
	
	#endregion

	#region web services methods
	private void OnAcceptWarRequestComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// passed 0 means the request failed; the popup stays open and nothing else happens.
		if(passed == 0)
			return;
		
		Hashtable jsonResult = resultJson.GetHastable("result");
		Debug.Log(jsonResult["state"]);
		
		//DEBUG
		Debug.Log(jsonResult["war_id"]);
		
		// The clan menu opens right away here, and OnWarInfoRequested opens it again once the
		// refreshed war info arrives.
		ClanInfoController.Instance.RequestWarInfo(	OnWarInfoRequested);
		
		ClanMenuPopup popup = UIPopupManager.GetPopup<ClanMenuPopup>(true);
		
		if(popup != null)
			popup.Open(2);
		
		this.Close();
	}
	
	private void OnWarInfoRequested(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// On failure, this popup closes and a generic message popup is shown instead of the clan
		// menu.
		if(passed == 1)
		{
			ClanMenuPopup popup = UIPopupManager.GetPopup<ClanMenuPopup>(true);
		
			if(popup != null)
				popup.Open(2);
		}
		else
		{
			this.Close();
			GenericPopup pPopup = GenericPopup.Spawn();
			pPopup.ShowMessage(Lokaki.GetText("LK_MESSAGE_FIELD"));
			pPopup.Open();
		}
	}
	#endregion
	
	#region float menu methods
	private void OnClickDetails(ref POINTER_INFO ptr)
	{
    	// Acts on press, while row selection in OnClickItem acts on release.
    	if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			Debug.Log("[ClanWarRequestsPopup] Details option clicked!");
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			
			CloseFloatMenu();
			
			
			// The float menu's data must be a WarRequestItem. The details popup gets that row's
			// ClanID (the other clan, see WarRequestItem.SetDatas) and whether the current player
			// leads their clan.
			if(m_pFloatMenu != null && m_pFloatMenu.GetData() is WarRequestItem)
			{
				WarRequestItem pWarRequest = m_pFloatMenu.GetData() as WarRequestItem;
				
				ClanDetailsPopup popup = UIPopupManager.GetPopup<ClanDetailsPopup>(false);
				popup.Open(pWarRequest.ClanID, ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()));
			}
		}
	}
	#endregion
	
	#region input delegate methods
	private void OnClickItem(ref POINTER_INFO ptr)
	{
		// targetObj.Data holds the row because WarRequestItem.SetInputDelegate stores the row on
		// its background sprite.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE
			&& ptr.targetObj.Data is WarRequestItem)
		{
			WarRequestItem pWarRequest = ptr.targetObj.Data as WarRequestItem;
			
			// Clearing the previous row's highlight keeps at most one row highlighted through this
			// path.
			if(m_pSelectedWarRequest != null)
				m_pSelectedWarRequest.SetSelected(false);
			
			m_pSelectedWarRequest = pWarRequest;
			pWarRequest.SetSelected(true);
			
			EnableAcceptButton();
		}
	}
	#endregion
	
	#region methods
	private void SetupFloatMenu()
	{
		// Button index 1 is coloured green, and the first delegate slot handles the details
		// option.
		m_pFloatMenu.SetButtonColor(1, Defs.GUI_BUTTON_GREEN_BOT);
		m_pFloatMenu.SetInputDelegates(OnClickDetails, null, null);
		
		// Any press on the scroll list closes an open float menu.
		m_pScrollList.SetInputDelegate(HideFloatMenu);
	}
	
	#region debug methods
	private void LoadFakeWarRequests()
	{
		m_lblAlreadyAtWarMessage.gameObject.SetActive(false);
		
		ClearWarRequestsList();
		
		if( m_lWarRequestsDatas == null )
			 m_lWarRequestsDatas = new List<ClanWarRequestDatas>();
		
		for(int i = 0; i < 20; i++)
		{
			m_lWarRequestsDatas.Add(new ClanWarRequestDatas(null));
		}
		
		
        StopCoroutine("PopulateList");
        StartCoroutine("PopulateList");
	}
	#endregion
	
	private void LoadWarRequests()
	{
		m_lblAlreadyAtWarMessage.gameObject.SetActive(false);
		
		// OnLoadWarRequestsComplete fills the list when the reply arrives.
		WebServiceHandler.GetInstance().RequestWarRequestList(OnLoadWarRequestsComplete);
	}
	
	private void OnLoadWarRequestsComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// On failure, the previous list is left as it is.
		if(passed == 0)
			return;
		
		ClearWarRequestsList();
		
		if( m_lWarRequestsDatas == null )
			 m_lWarRequestsDatas = new List<ClanWarRequestDatas>();
		
		// Rows are built from ClanInfoController.Instance.WarRequestsDatas, not from resultJson.
		foreach(Hashtable item in ClanInfoController.Instance.WarRequestsDatas)
		{
			m_lWarRequestsDatas.Add(new ClanWarRequestDatas(item));
		}
		
        StopCoroutine("PopulateList");
        StartCoroutine("PopulateList");
	}
	
	private void PopulateList()
	{
		for(int i = 0; i < m_lWarRequestsDatas.Count; i++)
		{
			// Requests whose challenger is the player's own clan are skipped; for example, with 5
			// entries of which 2 were sent by the own clan, 3 rows are added.
			if(m_lWarRequestsDatas[i].ChallengerClanID != Player.GetInstance().GetData().GetClanId())
			{
				WarRequestItem pWarRequest = CreateClanWarRequestItem(m_lWarRequestsDatas[i]);
				
				//Add to list
				m_pScrollList.AddItem(pWarRequest);
			}
		}
		
	}
	
	private WarRequestItem CreateClanWarRequestItem(ClanWarRequestDatas data)
	{
		// Rows come from a pool. SetDatas resets the highlight and replaces the icon, so a reused
		// row shows the new request's values.
		WarRequestItem pWarRequest = m_pClanWarRequestItemPool.Spawn<WarRequestItem>(null, null, null);
		pWarRequest.SetDatas(data);
		pWarRequest.SetInputDelegate(OnClickItem);
		
		return pWarRequest;
	}
	
	private void VerifyLoadWarRequests()
	{
		// Only WAR_ACTIVE and NO_WAR are handled; any other war state shows neither the label nor
		// a list.
		if(ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE)
		{
			ShowAlreadyAtWarMessage();
		}
		else if(ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.NO_WAR)
		{
			LoadWarRequests();
		}
	}
	
	private void ShowAlreadyAtWarMessage()
	{
		// Showing the label also disables Accept.
		m_lblAlreadyAtWarMessage.SetColor(Defs.GUI_LIGHT_RED_COLOR);
		m_lblAlreadyAtWarMessage.gameObject.SetActive(true);
		
		DisableAcceptButton();
	}
	
	private void ClearWarRequestsList()
	{
		if(m_lWarRequestsDatas != null)
		{
			// Entries are set to null before Clear, and then the scroll list is cleared with its
			// flag set to true.
			for(int i = 0; i< m_lWarRequestsDatas.Count; i++)
				m_lWarRequestsDatas[i] = null;
			
			m_lWarRequestsDatas.Clear();
		}
		
		m_pScrollList.ClearList(true);
	}
	
	private void OpenFloatMenu(WarRequestItem pItem)
	{
		if(m_pSelectedWarRequest != null)
			m_pSelectedWarRequest.SetSelected(false);
		
		if(pItem != null)
		{
			// Works like OnClickItem, but also attaches the row to the float menu and moves the
			// menu to the row's x and y while keeping the menu's own z.
			m_pSelectedWarRequest = pItem;
			pItem.SetSelected(true);
			
			m_pFloatMenu.SetData(pItem);
			
			Vector3 v = m_pFloatMenu.transform.position;
			v.x = pItem.transform.position.x;
			v.y = pItem.transform.position.y;
			
			m_pFloatMenu.Open(v);
			
			EnableAcceptButton();
		}
	}
	
	private void CloseFloatMenu()
	{
		// Checks IsOpen first, so the close, accept and details paths can all call it whether or
		// not the menu is showing.
		if(m_pFloatMenu.IsOpen())
		{
			m_pFloatMenu.Close();
		}
	}
	
	private void DisableAcceptButton()
	{
		// White with DISABLED marks "nothing selected"; EnableAcceptButton switches to green with
		// ACTIVE.
		m_btnAcceptButton.SetColor(Color.white);
		m_btnAcceptButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
	}
	
	private void EnableAcceptButton()
	{
		m_btnAcceptButton.SetColor(Defs.GUI_BUTTON_GREEN_BOT);
		m_btnAcceptButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
	}
	
	private void HideFloatMenu(ref POINTER_INFO ptr)
	{
	    // On press, plays the negative click sound and closes the float menu if it is open.
	    if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Negative");
			
			CloseFloatMenu();
		}
	}
	#endregion
}

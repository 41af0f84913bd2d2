/*
 * Lists clans to join in a scroll list of pooled rows, either paged from the server or as search
 * results. GetClanInfo requests OFFSET_STEP clans starting at the current row count. Each response
 * appends to m_vClanList and starts _PopulateList, which builds the rows a frame later. In browse
 * mode the newest last row calls LoadMore when it is enabled, and LoadMore fetches the next page
 * behind a loading row. Tapping a row opens the float menu, and a row's action button sends a join
 * request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanJoinListPopup : BeltaroFullPopup
{
	DorvenexPopupBase m_pPreviousScreen;
	[SerializeField] UITextField m_txtFieldSearch;
	[SerializeField] UIScrollList m_scrollClanList;
	[SerializeField] ClanJoinListFloatMenu m_FloatMenu;
	[SerializeField] UIButton m_btnBackgroundCollider;
	[SerializeField] SpawnPool m_pClanItemPool;
	[SerializeField] UIButton m_btnCloseAll;
	int m_iOffSet;

	/// <summary>
	/// Holds only the batch not yet drawn: LoadMore and each search clear it before requesting, and
	/// each response appends to it.
	/// </summary>
	List<Hashtable> m_vClanList;
	/// <summary>
	/// Placeholder row at the end of the list while the next page loads; GetClanInfo leaves it out
	/// of the start index.
	/// </summary>
	ClanSearchInfoItem m_pLoadingItem;
	ClanSearchInfoItem m_pLastSelecteditem;

	/// <summary>
	/// True while showing search results, which get no load-more hook and are ranked by their
	/// position in the list.
	/// </summary>
	bool m_bSearch;
	bool m_bJoining;

	readonly int OFFSET_STEP = 15;
	public static bool m_bLoadedSprites = false;
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		DorvenexUtility.SetupTextFieldForName (m_txtFieldSearch);
		m_vClanList = new List<Hashtable>();
		m_btnBackgroundCollider.SetInputDelegate (OnClickBackground);
		m_FloatMenu.SetInputDelegate (OnClickClanDetails);
		m_btnCloseAll.SetInputDelegate (OnClickCloseAll);

	}
	
	/// <summary>
	/// Each wake resets paging, requests the first page and clears any leftover join lock.
	/// </summary>
	protected override void OnWake()
	{
		DorvenexUtility.RemainPopupTextureGuild ();
		base.OnWake ();
		m_iOffSet = 0;
		GetClanInfo(); 
		m_bLoadedSprites = true; 
		m_bJoining = false;
	}

	protected override void OnSleep()
	{
		base.OnSleep ();
		m_iOffSet = 0;
		m_vClanList.Clear ();
		ClearList (true);
	}

	/// <summary>
	/// An empty field returns to the paged list; any other text replaces the rows with the server's
	/// search results.
	/// </summary>
	public void OnClickSearch()
	{
		ClearList (false);
		if (m_txtFieldSearch != null) 
		{
			Log ("OnClickSearch:" + m_txtFieldSearch.Text);
			if (m_txtFieldSearch.Text == string.Empty) 
			{
				m_vClanList.Clear ();
				m_iOffSet = 0;
				GetClanInfo();
				m_bSearch = false;
			} 
			else 
			{
				m_vClanList.Clear ();
				m_iOffSet = 0;
				WebServiceHandler.GetInstance().SearchClan(m_txtFieldSearch.Text, OnGetClanJoinListResponse);
				m_bSearch = true;
			}
			EventsHelper.OnUITapped("Clan Popup", "Search");
		}
	}

	public void OnClickAction(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT) 
		{
			// The row is marked as sent and input is blocked before the server replies, and
			// m_bJoining stops a second request.
			if(ptr.targetObj.Data is ClanSearchInfoItem && m_bJoining == false)
            {
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				m_bJoining = true;
				LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll, null, 0);
				ClanSearchInfoItem pItem = (ClanSearchInfoItem)ptr.targetObj.Data;
				pItem.SetRequestSent();
				Log("ACTION:" + pItem.GetClanId());

                ClanChatSystemMessagesController.Instance.PlayerName = Player.GetInstance().GetData().GetName();
                ClanInfoController.Instance.RequestJoinClan (pItem.GetClanId(), OnJoinRequestResponse);
			}
		}
	}

	void OnClickClanItem(ref POINTER_INFO ptr)
	{
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            if(ptr.targetObj.Data is ClanSearchInfoItem == true)
            {
                ClanSearchInfoItem pItem = (ClanSearchInfoItem)ptr.targetObj.Data;
                // The menu's y is held at or above the world point 60 pixels up from the bottom
                // screen edge.
                Vector3 pPos = ptr.targetObj.transform.position;

                //Clamp Popup
                if (pPos.y < UIManager.instance.rayCamera.ScreenToWorldPoint(new Vector3(0, 60)).y)
                    pPos.y = UIManager.instance.rayCamera.ScreenToWorldPoint(new Vector3(0, 60)).y;

                if (m_pLastSelecteditem != null)
                    m_pLastSelecteditem.SetSelected(false);

                pItem.SetSelected(true);
                m_pLastSelecteditem = pItem;
                m_FloatMenu.Open (pPos, pItem.GetClanId());
            }
        }
    }

	void OnClickBackground(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) 
		{
			// Only an open menu is closed and its row deselected; other background taps do
			// nothing.
			if(m_FloatMenu.IsOpen() == true)
			{
				m_FloatMenu.Close();
				m_pLastSelecteditem.SetSelected(false);
				m_pLastSelecteditem = null;
			}
		}
	}

	void OnClickClanDetails(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			Log("OnClickClanDetails:" + m_FloatMenu.GetSelectedClanId());
			ClanDetailsPopup pPopup = UIPopupManager.GetPopup<ClanDetailsPopup>();
			pPopup.Open(m_FloatMenu.GetSelectedClanId(), false);
			m_FloatMenu.Close();
			m_pLastSelecteditem.SetSelected(false);
			m_pLastSelecteditem = null;
		}
	}
	
	void OnGetClanJoinListResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		Log ("OnGetClanJoinListReponse");
		// On failure no rows are added; only the loading row, if any, is removed from the end and
		// forgotten.
		if (passed == 0) 
		{
			if(m_pLoadingItem != null)
			{
				m_scrollClanList.RemoveItem(m_scrollClanList.Count - 1, true);
				m_pLoadingItem = null;
			}
			return;
		}

		JsonObjectHelper jsonObj = new JsonObjectHelper (result);
		ArrayList arr = jsonObj.ToArray ();

		foreach (Hashtable item in arr) 
		{
			m_vClanList.Add(item);
		}
		StartCoroutine("_PopulateList");
	}

	void OnJoinRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		Log ("OnGetClanJoinListReponse");
		
		LoadingScreen.CloseLoading();
		m_bJoining = false;
		// A full clan gets its own message; any other failure shows one general text.
		if(passed == 0)
		{
            GenericPopup pPopUp = GenericPopup.Spawn();

            if (result == "ERROR_CLAN_IS_FULL")
            {
                pPopUp.ShowConfirm(Lokaki.GetText(409)); 
            }
            else
            {
				pPopUp.ShowConfirm(Lokaki.GetText(456)); 
            }
            return;
		}
		else
		{
            // The reply is read as the joined clan's id; zero or less leaves the popup open.
            if (Int32.Parse(result) > 0)
            {
                ClanInfoController.Instance.OnEnterClan(Int32.Parse(result));
                ClanInfoController.Instance.OpenClanMenuPopup(0);
                Close();
            }
		}
		Log ("act:" + act + " result:" + result);
	}

	void GetClanInfo()
	{
		Log("GetClanInfo" );

		// The request starts from the current row count, not m_iOffSet, excluding any loading
		// row; m_iOffSet is only logged.
		m_iOffSet += OFFSET_STEP;
		Log("REQUESTING From:" + (m_iOffSet - OFFSET_STEP) + " To:" + m_iOffSet);
		// E.g. 15 clan rows plus a loading row gives a start index of 15.
		WebServiceHandler.GetInstance ().RequestClanJoinList (m_scrollClanList.Count - (m_pLoadingItem != null ? 1 : 0), OFFSET_STEP, OnGetClanJoinListResponse);
		Log ("Setting Clan OffSet:" + m_iOffSet);
	}

	IEnumerator _PopulateList()
	{
		if (m_pClanItemPool == null)
			yield break;
		yield return null;
		// iLast is read before the loading row is removed, so it still counts that row.
		int iLast = m_scrollClanList.Count - 1;
		float fHeight = 25.0f;

		if (m_pLoadingItem != null)
		{
			m_scrollClanList.RemoveItem(m_scrollClanList.Count - 1, false);
		}

		for (int i = 0; i < m_vClanList.Count; i++) 
		{
			ClanSearchInfoItem pItem = m_pClanItemPool.Spawn(Vector3.zero).GetComponent<ClanSearchInfoItem>();
			// Rows start at y = 25 × iLast and the animation is given a target 25 × i higher; with
			// iLast 15 and i 2 that is from 375 to 425.
			pItem.transform.localPosition = new Vector3(0, fHeight*iLast);
			AnimatePosition.Do(pItem.gameObject, EZAnimation.ANIM_MODE.By, pItem.transform.localPosition, pItem.transform.localPosition + new Vector3(0, i*fHeight), EZAnimation.expOut, 0f, 0f, null, null);

			JsonObjectHelper jsonObj = new JsonObjectHelper(m_vClanList[i]);
			pItem.SetItem(jsonObj);
			pItem.SetInputDelegate(OnClickAction, OnClickClanItem);
			// Reads the row count before this row is added: an odd count gives a dark frame.
			if(m_scrollClanList.Count % 2 == 1)
			{
				pItem.SetFrameColor(Defs.GUI_LIST_DARK_COLOR);
			}

			if(jsonObj.GetInt("pending", -1) == 1)
			{
				pItem.SetRequestSent();
			}

            
			if(jsonObj.GetInt("join_type", -1) == 1)
			{
				pItem.SetActionButtonText(Lokaki.GetText(187)); 
			}
			else
			{
				pItem.SetActionButtonText(Lokaki.GetText(186));
			}

			m_scrollClanList.AddItemFading(pItem, 0.22500001f, 0.15f, true);

            // Browse mode hooks LoadMore onto the last new row only; in search mode every row's
            // rank becomes the list count after it is added.
            if (i == m_vClanList.Count - 1 && m_bSearch == false)
            {
				pItem.SetOnEnable(LoadMore);
            }
			else if(m_bSearch == true)
			{
				pItem.SetClanRanking(m_scrollClanList.Count);
			}
		}

		yield return null;
	}

	/// <summary>
	/// The loading row is added before the request so the start index leaves it out, and the batch
	/// list is cleared so only the new page is drawn.
	/// </summary>
	void LoadMore()
	{
		ClanSearchInfoItem pItem = m_pClanItemPool.Spawn(Vector3.zero).GetComponent<ClanSearchInfoItem>();
		pItem.SetLoadingItem ();
		m_scrollClanList.AddItem (pItem.gameObject);
		m_pLoadingItem = pItem;
		m_vClanList.Clear ();
		GetClanInfo ();
	}

	/// <summary>
	/// Despawns the loading row and every list row, then clears the pool with the opposite of
	/// bDestroy and the scroll list with bDestroy itself.
	/// </summary>
	void ClearList(bool bDestroy = false)
	{
		if(m_pLoadingItem != null)
		{
			m_pClanItemPool.Despawn(m_pLoadingItem.gameObject);
			m_pLoadingItem = null;
		}

		for(int i = 0; i < m_scrollClanList.Count; i++)
		{
			m_pClanItemPool.Despawn(m_scrollClanList.GetItem(i).gameObject);
		}

		m_pClanItemPool.Clear(!bDestroy);
		m_scrollClanList.ClearList(bDestroy);
	}

	void OnClickCloseAll(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Negative");
			UIPopupManager.GetInstance().CloseAllPopups();
		}
	}

	void Log(string msg)
	{
	}


}

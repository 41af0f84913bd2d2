/*
 * Shows the player's friend leaderboard in a scroll list, lets the player filter it by exact name,
 * and lets them act on a friend through a popup. SetScreen resets the offsets, the item pool and
 * the list, then requests a page of up to 50 entries from the web service. The response replaces
 * m_vPlayersList and restarts the inherited PopulateScrollList coroutine. A search clears the
 * shown rows and then either filters the loaded entries in _SearchList or, when the text is empty,
 * requests the page again. m_pLastSelectedItem holds the tapped row until ResetSelectedItem clears
 * it, and while enabled the screen drops rows for friends removed elsewhere.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TopFriendsScreen : TopPlayersScreen
{
	private const bool CACHE_RESULTS = true;

	protected void OnEnable()
	{
		// Removing before adding keeps the handler registered only once, even if OnEnable runs
		// again without a matching OnDisable.
		RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnFriendRemove, OnFriendRemove);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnFriendRemove, OnFriendRemove);
	}

	protected void OnDisable()
	{
		RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnFriendRemove, OnFriendRemove);
	}

	public override void Init()
	{
		// Init creates the collections that SetScreen and the response handler later clear and
		// refill, so it must run first.
		m_vPlayersList = new List<Hashtable>();
		m_dictRankCache = new Dictionary<int, object>();
		if (m_btnSearch != null)
		{
			m_btnSearch.SetInputDelegate(OnClickSearch);
		}
		m_scrollList.AddInputDelegate(OnClickEmptyScrollList);
		DorvenexUtility.SetupTextFieldForName(m_txtFieldSearch);
	}

	private void RequestFriends()
	{
		// Asks for 50 entries starting at m_iCurrentOffSet, which SetScreen sets to zero.
		WebServiceHandler.GetInstance().RequestFriendLeaderboard(false, m_iCurrentOffSet, 50, OnRequestFriendsResponse);
	}

	private void OnRequestFriendsResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// A zero result means the request failed, so the loaded list and the shown rows stay as
		// they were. The button is unblocked so the player can retry.
		if (passed == 0)
		{
			if (m_btnSearch != null)
			{
				m_btnSearch.blockInput = false;
				m_btnSearch.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			return;
		}
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(result);
		ArrayList arrayList = jsonObjectHelper.ToArray();
		// Each response replaces the loaded entries rather than appending to them.
		m_vPlayersList.Clear();
		foreach (Hashtable item in arrayList)
		{
			m_vPlayersList.Add(item);
		}
		// The search button blocked by an empty search takes input again.
		if (m_btnSearch != null)
		{
			m_btnSearch.blockInput = false;
		}
		// Stopping first keeps an earlier populate run from adding rows alongside the new one.
		StopCoroutine("PopulateScrollList");
		StartCoroutine("PopulateScrollList");
	}

	public override void SetScreen()
	{
		CloseFloatMenu();
		ResetSelectedItem();
		m_scrollList.AddInputDelegate(OnClickEmptyScrollList);
		m_iOffSetBot = 0;
		m_iOffSetTop = 0;
		m_iCurrentOffSet = 0;
		m_vPlayersList.Clear();
		m_ScreenItems.SetActive(true);
		m_ItensPool.Clear();
		m_scrollList.ClearList(true);
		m_scrollList.gameObject.SetActive(true);
		RequestFriends();
	}

	private void OnClickSearch(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			if (m_txtFieldSearch == null)
			{
				return;
			}
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			m_iOffSetBot = 0;
			m_iOffSetTop = 0;
			m_ItensPool.Clear();
			m_scrollList.ClearList(true);
			// Non-empty text filters only the entries already loaded. Empty text reloads the whole
			// page and blocks the button until OnRequestFriendsResponse unblocks it.
			if (m_txtFieldSearch.Text != string.Empty)
			{
				StopCoroutine("_SearchList");
				StartCoroutine("_SearchList");
			}
			else
			{
				RequestFriends();
				m_btnSearch.blockInput = true;
			}
			CloseFloatMenu();
			ResetSelectedItem();
			OnFlurryEventClick("Search");
		}
	}

	protected override void OnClickEmptyScrollList(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			if (m_FloatMenu.IsOpen())
			{
				CloseFloatMenu();
			}
			ResetSelectedItem();
		}
	}

	protected override void OnClickItem(ref POINTER_INFO ptr)
	{
		// Only taps on a background whose Data is a row count, and SetInpuDelegate sets that Data
		// to the row.
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP || !(ptr.targetObj.Data is TopPlayersListItem))
		{
			return;
		}
		TopPlayersListItem topPlayersListItem = ptr.targetObj.Data as TopPlayersListItem;
		// The player's own row can't be selected or acted on.
		if (topPlayersListItem.m_iId == Player.GetInstance().GetData().GetId())
		{
			return;
		}
		ResetSelectedItem();
		topPlayersListItem.SetSelected(true);
		GenericPlayerActionPopup popup = UIPopupManager.GetPopup<GenericPlayerActionPopup>();
		if (popup != null)
		{
			popup.SetPlayerTarget(new PlayerInfo(topPlayersListItem.GetPlayerId(), topPlayersListItem.GetName(), topPlayersListItem.m_iClanId));
			popup.SetUITarget(topPlayersListItem.gameObject);
			popup.SetActions(GenericPlayerActionPopup.ACTION.All);
			// When a GenericPlayerActionPopup is passed as the first parameter of the sleep event,
			// the selection is cleared and the event is cancelled.
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnSleep, delegate(RenrenorTriggerEvent pEvent)
			{
				if (pEvent.HasParam<GenericPlayerActionPopup>(0))
				{
					ResetSelectedItem();
					pEvent.Cancel();
				}
			});
			popup.Open();
		}
		m_pLastSelectedItem = topPlayersListItem;
	}

	private void OnConfirmRemove()
	{
		if ((bool)m_pLastSelectedItem)
		{
			// The removal goes to the server and to FriendsManager, and the row leaves the list at
			// once without waiting for a response.
			WebServiceHandler.GetInstance().RemoveFriend(m_pLastSelectedItem.m_iId);
			FriendsManager.Instance.RemoveFriend(m_pLastSelectedItem.m_iId);
			m_scrollList.RemoveItem(m_pLastSelectedItem);
			m_pLastSelectedItem = null;
			OnFlurryEventClick("Confirm Remove");
		}
	}

	private IEnumerator _SearchList()
	{
		// The first frame is skipped before filtering starts.
		yield return null;
		// Between entries the loop yields whenever the timer reports MayEndFrame, so a long list
		// is filtered over several frames.
		VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(30);
		for (int i = 0; i < m_vPlayersList.Count; i++)
		{
			JsonObjectHelper jsonObj = new JsonObjectHelper(m_vPlayersList[i]);
			string sPlayerName = jsonObj.GetString("player_name").ToLower();
			string sSearch = m_txtFieldSearch.Text.ToLower();
			// The match is exact and ignores case: "Ana" matches "ana" but not "Anabel".
			if (sPlayerName == sSearch)
			{
				TopPlayersListItem pItem = m_ItensPool.Spawn(Vector3.zero, null).GetComponent<TopPlayersListItem>();
				m_scrollList.AddItem(pItem);
				ParseJsonToItem(jsonObj, ref pItem);
				// The rank shown is the position in the loaded list, starting at one, not among
				// matches.
				pItem.SetRanking(i + 1);
			}
			if (pTimer.MayEndFrame())
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Despawns the pooled rows and removes the empty-list handler that Init and SetScreen add.
	/// </summary>
	public void DeInit()
	{
		m_scrollList.ClearList(true);
		m_ItensPool.DespawnAll();
		m_ItensPool.Clear();
		m_scrollList.RemoveInputDelegate(OnClickEmptyScrollList);
	}

	private void ResetSelectedItem()
	{
		if ((bool)m_pLastSelectedItem)
		{
			m_pLastSelectedItem.SetSelected(false);
			m_pLastSelectedItem = null;
		}
	}

	private void OnFinishAddList()
	{
	}

	public override void OnFlurryEventClick(string sButtonType)
	{
		EventsHelper.OnUITapped("Friends Ranking", sButtonType);
	}

	protected void OnFriendRemove(RenrenorTriggerEvent pEvent)
	{
		if (m_scrollList == null)
		{
			return;
		}
		// The first parameter is the removed player's id. Only the first row with that id is
		// removed, and the loop stops because later indexes shift.
		int iPlayerId = pEvent.GetParam<int>(0);
		for (int i = 0; i < m_scrollList.Count; i++)
		{
			// Null slots in the list are skipped.
			if (m_scrollList.GetItem(i) == null)
			{
				continue;
			}
			TopPlayersListItem pItem = m_scrollList.GetItem(i).gameObject.GetComponent<TopPlayersListItem>();
			if (pItem != null && pItem.GetPlayerId() == iPlayerId)
			{
				m_scrollList.RemoveItem(i);
				break;
			}
		}
	}
}

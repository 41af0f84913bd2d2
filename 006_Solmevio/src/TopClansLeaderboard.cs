/*
 * Drives a Unity leaderboard screen that lists clans by league, with a row of league icons and a
 * paged, scrollable list of ranked clans. Choosing a league, searching by name or pressing find-me
 * each empties the clan list and sends a web request; the callback fills m_lClanDatasList, and
 * PopulateClanList turns those entries into pooled list items with rank badges. The first and last
 * clan items get enable callbacks that fetch 20 more entries above or below, while the same number
 * of rows is dropped from the other end. Tapping a clan opens a float menu whose details and join
 * options act on that clan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TopClansLeaderboard : MonoBehaviour
{
	/// <summary>
	/// Says whether fetched rows are inserted at the head of the scroll list or appended to its
	/// end.
	/// </summary>
	public enum LoadListDirection
	{
		TOP,
		BOTTOM
	}

	/// <summary>
	/// Labels of the divider badges placed above ranks 1, 7, 13 and 25.
	/// </summary>
	public enum BadgeType
	{
		TOP06,
		TOP12,
		TOP24,
		OTHERS
	}

	private const int TOP06_BADGE_POSITION = 1;

	private const int TOP12_BADGE_POSITION = 7;

	private const int TOP24_BADGE_POSITION = 13;

	private const int OTHERS_BADGE_POSITION = 25;

	private const int FIRST_LOAD_LIMIT = 50;

	private const int LOAD_MORE_LIMIT = 20;

	[SerializeField]
	private UIScrollList m_scrollLeagueList;

	[SerializeField]
	private UIScrollList m_scrollTopClansList;

	[SerializeField]
	private UISimpleSprite m_imgLeagueIcon;

	[SerializeField]
	private SpriteText m_lblLeagueName;

	[SerializeField]
	private SpriteText m_lblLeagueMinSugarAmount;

	[SerializeField]
	private SpriteText m_lblLeagueMaxClansAmount;

	[SerializeField]
	private SpriteText m_lblLeagueMinVictory;

	[SerializeField]
	private SpawnPool m_pTopClansBadgeItemPool;

	[SerializeField]
	private SpawnPool m_pTopClansItemPool;

	[SerializeField]
	private SpawnPool m_pTopClansLeagueIconItemPool;

	[SerializeField]
	private UIButton m_btnSearchButton;

	[SerializeField]
	private UIButton m_btnFindMeButton;

	[SerializeField]
	private SimpleFloatMenu m_pFloatMenu;

	[SerializeField]
	private UITextField m_textFieldSearch;

	private ClanIcon m_pLeagueIcon;

	private LeagueData m_pLeagueDatas;

	private bool m_bCanSearch;

	/// <summary>
	/// Holds only the most recent batch from the server; each load-more callback empties it before
	/// refilling.
	/// </summary>
	private List<LeagueClanDatas> m_lClanDatasList;

	/// <summary>
	/// Server rank of the first clan in the current result, used by CreateTopClanItem to turn
	/// server ranks into ranks relative to that clan.
	/// </summary>
	private int m_iFirstClanGlobalPosition;

	private bool m_bIsSearchingClans;

	private bool m_bIsFindingMe;

	/// <summary>
	/// Zero-based server offsets of the first and last clan rows shown, taken from their Rank minus
	/// one in ActivateLoadMore.
	/// </summary>
	private int m_iFirstOffset;

	private int m_iLastOffset;

	private TopClansItem m_pCurrentItemSelected;

	private TopClansLeagueIconItem m_pCurrentLeagueIconSelected;

	private float m_fLastLoad;

	private int m_iLastSize;

	/// <summary>
	/// Builds the league icons first, because the icon selection below looks for the item with the
	/// matching level among them. A player in a clan (ClanId &gt; 0) opens on their own league with
	/// the icon scrolled into view; anyone else opens on league 1.
	/// </summary>
	public void Open()
	{
		if (m_lClanDatasList == null)
		{
			m_lClanDatasList = new List<LeagueClanDatas>();
		}
		m_pCurrentItemSelected = null;
		base.gameObject.SetActive(true);
		InitFloatMenu();
		ShowAvaiableLeagues();
		if (ClanInfoController.Instance.ClanId > 0)
		{
			UpdateLeagueIconSelectionWithLevel(ClanInfoController.Instance.LeagueLevel, true);
			UpdateLeagueDatas(ClanInfoController.Instance.LeagueLevel);
		}
		else
		{
			UpdateLeagueIconSelectionWithLevel(1);
			UpdateLeagueDatas(1);
		}
		DorvenexUtility.SetupTextFieldForName(m_textFieldSearch);
	}

	public void Close()
	{
		// Clears the cached data and both scroll lists, so the next Open rebuilds everything.
		ClearAllLists();
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Fills the header labels only; unlike UpdateLeagueDatas it does not load clans, which lets
	/// OnFindMeComplete refresh the header without replacing its own results.
	/// </summary>
	private void SetLeagueInfos(int iLeagueLevel)
	{
		m_pLeagueDatas = GameDataReader.GetLeagueData(iLeagueLevel);
		SetLeagueIcon(m_pLeagueDatas.Icon);
		SetLeagueName(m_pLeagueDatas.Name);
		SetLeagueMinSugarAmount(m_pLeagueDatas.MinSugar);
		SetLeagueMaxClansAmount(m_pLeagueDatas.MaxClans);
		SetLeagueMinVictory(m_pLeagueDatas.MinVictories);
	}

	private void UpdateLeagueDatas(int iLeagueLevel)
	{
		SetLeagueInfos(iLeagueLevel);
		LoadTopClansOfLeague(iLeagueLevel);
		OnFlurryEventClick("League" + iLeagueLevel);
	}

	/// <summary>
	/// Replaces the old league icon with a fresh spawned one. The spawn copies the placeholder
	/// sprite's parent, local position and size, and the placeholder is then hidden. A null name
	/// logs an error and keeps the old icon.
	/// </summary>
	private void SetLeagueIcon(string sIconName)
	{
		if (sIconName != null)
		{
			if (m_pLeagueIcon != null)
			{
				m_pLeagueIcon.Despawn();
			}
			m_pLeagueIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(0, sIconName);
			if (m_pLeagueIcon != null)
			{
				m_pLeagueIcon.Start();
				m_imgLeagueIcon.gameObject.SetActive(true);
				m_pLeagueIcon.transform.parent = m_imgLeagueIcon.transform.parent;
				m_pLeagueIcon.transform.localScale = Vector3.one;
				m_pLeagueIcon.transform.localPosition = m_imgLeagueIcon.transform.localPosition;
				m_pLeagueIcon.SetSize(m_imgLeagueIcon.GetSize());
				m_imgLeagueIcon.gameObject.SetActive(false);
			}
		}
		else
		{
			UnityEngine.Debug.LogError("[TopClansLeaderboard] The league icon path not found!");
		}
	}

	private void SetLeagueName(string sName)
	{
		// An empty name keeps the label's previous text.
		if (sName != string.Empty)
		{
			m_lblLeagueName.Text = sName;
		}
	}

	private void SetLeagueMinSugarAmount(int iAmount)
	{
		// Negative amounts are shown as 0.
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblLeagueMinSugarAmount.Text = UtilityScript.ThousandFormat(iAmount, false);
	}

	private void SetLeagueMaxClansAmount(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblLeagueMaxClansAmount.Text = UtilityScript.ThousandFormat(iAmount, false);
	}

	private void SetLeagueMinVictory(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblLeagueMinVictory.Text = UtilityScript.ThousandFormat(iAmount, false);
	}

	private void ShowAvaiableLeagues()
	{
		// Fills levels 1 to 10. A level with no data is still added, but without an icon. A level
		// whose MinSugar is negative is skipped, and the item spawned for it is not added to the
		// list.
		m_scrollLeagueList.ClearList(true);
		for (int i = 0; i < 10; i++)
		{
			TopClansLeagueIconItem pItem = m_pTopClansLeagueIconItemPool.Spawn<TopClansLeagueIconItem>();
			pItem.SetInputDelegate(OnClickLeagueIcon);
			LeagueData pLeagueData = GameDataReader.GetLeagueData(i + 1);
			if (pLeagueData != null)
			{
				if (pLeagueData.MinSugar < 0)
				{
					continue;
				}
				pItem.SetIcon(pLeagueData.Icon, pLeagueData.Level);
			}
			m_scrollLeagueList.AddItem(pItem);
		}
	}

	private void OnClickLeagueIcon(ref POINTER_INFO ptr)
	{
		// Selection happens on release, and only when a different league is tapped; a press on any
		// icon closes the float menu.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			if (ptr.targetObj is TopClansLeagueIconItem)
			{
				TopClansLeagueIconItem pIconItem = ptr.targetObj as TopClansLeagueIconItem;
				if (pIconItem.LeagueLevel != m_pLeagueDatas.Level)
				{
					UpdateLeagueIconSelection(pIconItem);
					UpdateLeagueDatas(pIconItem.LeagueLevel);
				}
			}
		}
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			CloseFloatMenu();
		}
	}

	private void LoadTopClansOfLeague(int iLeagueLevel)
	{
		// Search and find-me stay disabled until the callback runs, whether the request passes or
		// fails. The request asks for 50 clans starting at offset 0 in the chosen league; -1 is
		// passed where FindMe passes the player's clan id.
		SetCanSearch(false);
		ClearClansList();
		WebServiceHandler.GetInstance().RequestClanLeague(-1, iLeagueLevel, 50, 0, OnLoadTopClansOfLeagueComplete);
	}

	private void OnLoadTopClansOfLeagueComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			SetCanSearch(true);
			return;
		}
		// Each entry of result.league_data becomes one LeagueClanDatas. The first entry's rank
		// becomes the base for relative ranks; for example, if the first entry has rank 1, every
		// rank is shown unchanged.
		Hashtable pResult = resultJson.GetHastable("result");
		foreach (Hashtable item in pResult["league_data"] as ArrayList)
		{
			m_lClanDatasList.Add(new LeagueClanDatas(item));
		}
		if (m_lClanDatasList.Count > 0)
		{
			m_iFirstClanGlobalPosition = m_lClanDatasList[0].Rank;
		}
		SetCanSearch(true);
		StopCoroutine("PopulateClanList");
		StartCoroutine("PopulateClanList");
	}

	private void PopulateClanList()
	{
		// Items that CreateTopClanItem rejects as repeats are skipped. After find-me the list is
		// scrolled to the player's clan. Search results get no load-more callbacks, and the search
		// flag is cleared here once the list is built.
		for (int i = 0; i < m_lClanDatasList.Count; i++)
		{
			TopClansItem pClanItem = CreateTopClanItem(m_lClanDatasList[i]);
			if (pClanItem != null)
			{
				AddItemToClanScrollList(pClanItem);
			}
		}
		if (m_bIsFindingMe)
		{
			FocusMyClan();
			m_bIsFindingMe = false;
		}
		if (!m_bIsSearchingClans)
		{
			ActivateLoadMore();
		}
		else
		{
			m_bIsSearchingClans = false;
		}
	}

	private void ActivateLoadMore()
	{
		// The first and last clan rows (badges are skipped) get enable callbacks, so scrolling
		// either edge into view asks for more rows. Their ranks minus one are kept as zero-based
		// offsets for those requests.
		if (m_scrollTopClansList.Count > 0)
		{
			TopClansItem firstClanItem = GetFirstClanItem();
			TopClansItem lastClanItem = GetLastClanItem();
			if (firstClanItem != null)
			{
				firstClanItem.SetOnEnable(LoadMoreToTop);
				m_iFirstOffset = firstClanItem.Rank - 1;
			}
			if (lastClanItem != null)
			{
				lastClanItem.SetOnEnable(LoadMoreToBottom);
				m_iLastOffset = lastClanItem.Rank - 1;
			}
		}
	}

	private TopClansItem GetFirstClanItem()
	{
		if (m_scrollTopClansList.Count > 0)
		{
			for (int i = 0; i < m_scrollTopClansList.Count; i++)
			{
				if (m_scrollTopClansList.GetItem(i) is TopClansItem)
				{
					return (TopClansItem)m_scrollTopClansList.GetItem(i);
				}
			}
		}
		return null;
	}

	private TopClansItem GetLastClanItem()
	{
		if (m_scrollTopClansList.Count > 0)
		{
			for (int i = m_scrollTopClansList.Count - 1; i >= 0; i--)
			{
				if (m_scrollTopClansList.GetItem(i) is TopClansItem)
				{
					return (TopClansItem)m_scrollTopClansList.GetItem(i);
				}
			}
		}
		return null;
	}

	private void LoadMoreToTop()
	{
		// Fetches up to 20 rows ending just above the first shown row. With m_iFirstOffset 45 the
		// limit is 20 and the offset 25, covering offsets 25 to 44. With 8 the limit is 8 and the
		// offset 0. With 0 no request is sent.
		int iLimit;
		if (m_iFirstOffset >= 20)
		{
			iLimit = 20;
		}
		else
		{
			iLimit = m_iFirstOffset;
		}
		int iOffset = m_iFirstOffset - iLimit;
		if (iLimit > 0)
		{
			WebServiceHandler.GetInstance().RequestClanLeague(-1, m_pLeagueDatas.Level, iLimit, iOffset, OnLoadMoreToTopComplete);
		}
	}

	private void OnLoadMoreToTopComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			return;
		}
		Hashtable pResult = resultJson.GetHastable("result");
		ClearClanDatasList();
		foreach (Hashtable item in pResult["league_data"] as ArrayList)
		{
			m_lClanDatasList.Add(new LeagueClanDatas(item));
		}
		StopCoroutine("PopulateMoreListToTop");
		StartCoroutine("PopulateMoreListToTop");
	}

	private void PopulateMoreListToTop()
	{
		// Goes backwards and inserts each row at index 0, so the batch ends up in ascending order.
		// Each insertion drops one entry from the bottom, without destroying it, so the list keeps
		// about the same length.
		for (int i = m_lClanDatasList.Count - 1; i >= 0; i--)
		{
			TopClansItem pClanItem = CreateTopClanItem(m_lClanDatasList[i]);
			if (pClanItem != null)
			{
				AddItemToClanScrollList(pClanItem, LoadListDirection.TOP);
				RemoveItemFromClanScrollList(m_scrollTopClansList.Count - 1, false);
			}
		}
		// Scrolls to the index equal to the batch size. When no badges were inserted, that is the
		// row that was on top before the load, so the view does not jump.
		m_scrollTopClansList.ScrollToItem(m_scrollTopClansList.GetItem(m_lClanDatasList.Count), 0f);
		ActivateLoadMore();
	}

	private void LoadMoreToBottom()
	{
		// Asks for the 20 rows after the last shown one. If the last row has rank 50,
		// m_iLastOffset is 49 and the request starts at offset 50.
		WebServiceHandler.GetInstance().RequestClanLeague(-1, m_pLeagueDatas.Level, 20, m_iLastOffset + 1, OnLoadMoreToBottomComplete);
	}

	private void OnLoadMoreToBottomComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			return;
		}
		Hashtable pResult = resultJson.GetHastable("result");
		ClearClanDatasList();
		foreach (Hashtable item in pResult["league_data"] as ArrayList)
		{
			m_lClanDatasList.Add(new LeagueClanDatas(item));
		}
		StopCoroutine("PopulateMoreListToBottom");
		StartCoroutine("PopulateMoreListToBottom");
	}

	private void PopulateMoreListToBottom()
	{
		// Appends each new row and drops the top entry, then scrolls to the first of the appended
		// rows, counted back from the end by the batch size.
		for (int i = 0; i < m_lClanDatasList.Count; i++)
		{
			TopClansItem pClanItem = CreateTopClanItem(m_lClanDatasList[i]);
			if (pClanItem != null)
			{
				AddItemToClanScrollList(pClanItem);
				RemoveItemFromClanScrollList(0, false);
			}
		}
		m_scrollTopClansList.ScrollToItem(m_scrollTopClansList.GetItem(m_scrollTopClansList.Count - m_lClanDatasList.Count), 0f);
		ActivateLoadMore();
	}

	/// <summary>
	/// The index includes badge entries, because it is taken straight from the scroll list; -1
	/// means the player's clan is not shown, and then nothing scrolls.
	/// </summary>
	private void FocusMyClan(float iScrollTime = 0f)
	{
		int myClanPositionAtScrollList = GetMyClanPositionAtScrollList();
		if (myClanPositionAtScrollList != -1)
		{
			m_scrollTopClansList.ScrollToItem(myClanPositionAtScrollList, iScrollTime);
		}
	}

	private int GetMyClanPositionAtScrollList()
	{
		for (int i = 0; i < m_scrollTopClansList.Count; i++)
		{
			if (m_scrollTopClansList.GetItem(i) is TopClansItem)
			{
				TopClansItem pClanItem = (TopClansItem)m_scrollTopClansList.GetItem(i);
				if (pClanItem.ClanID == ClanInfoController.Instance.ClanId)
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Rows from the top are inserted at once; rows at the bottom fade in. The badge goes in after
	/// its clan row. Going up, it is inserted at index 0; going down, it is inserted at Count - 1.
	/// Either way it ends up directly above that row. The player's own clan is highlighted.
	/// </summary>
	private void AddItemToClanScrollList(TopClansItem pItem, LoadListDirection eDirection = LoadListDirection.BOTTOM)
	{
		if (eDirection == LoadListDirection.TOP)
		{
			m_scrollTopClansList.InsertItem(pItem, 0);
		}
		else
		{
			m_scrollTopClansList.AddItemFading(pItem, 0.15f, 0.22500001f, true);
		}
		if (HasToAddTopBadge(pItem.Rank))
		{
			InsertTopBadge(pItem.Rank, eDirection);
		}
		if (pItem.ClanID == ClanInfoController.Instance.ClanId)
		{
			pItem.SelectMe(true);
		}
	}

	private void RemoveItemFromClanScrollList(int iIndex, bool bDestroy)
	{
		// A clan row is removed alone. A badge is removed together with the entry that moves into
		// its index after the first removal, so a badge does not stay behind without its row.
		if (m_scrollTopClansList.GetItem(iIndex) is TopClansItem)
		{
			m_scrollTopClansList.RemoveItem(iIndex, bDestroy);
		}
		else if (m_scrollTopClansList.GetItem(iIndex) is ClanWarLeagueTopBadgeItem)
		{
			m_scrollTopClansList.RemoveItem(iIndex, bDestroy);
			m_scrollTopClansList.RemoveItem(iIndex, bDestroy);
		}
	}

	private bool HasToAddTopBadge(int iClanPosition)
	{
		// Ranks 1, 7, 13 and 25 match the badge position constants. No badges are added while a
		// search is being shown.
		if (iClanPosition == 1 || iClanPosition == 7 || iClanPosition == 13 || iClanPosition == 25)
		{
			if (!m_bIsSearchingClans)
			{
				return true;
			}
		}
		return false;
	}

	private void InsertTopBadge(int iClanPosition, LoadListDirection eDirection)
	{
		ClanWarLeagueTopBadgeItem pBadge;
		if (iClanPosition == 1)
		{
			pBadge = CreateTopBadge(BadgeType.TOP06);
		}
		else if (iClanPosition == 7)
		{
			pBadge = CreateTopBadge(BadgeType.TOP12);
		}
		else if (iClanPosition == 13)
		{
			pBadge = CreateTopBadge(BadgeType.TOP24);
		}
		else if (iClanPosition == 25)
		{
			pBadge = CreateTopBadge(BadgeType.OTHERS);
		}
		else
		{
			pBadge = null;
		}
		if (pBadge != null)
		{
			if (eDirection == LoadListDirection.TOP)
			{
				m_scrollTopClansList.InsertItem(pBadge, 0);
			}
			else
			{
				// Count - 1 is the index of the clan row just appended, so the badge lands in
				// front of it.
				m_scrollTopClansList.InsertItem(pBadge, m_scrollTopClansList.Count - 1);
			}
		}
	}

	private ClanWarLeagueTopBadgeItem CreateTopBadge(BadgeType eType)
	{
		// Each badge shows the current league's icon. The top-6 badge is golden, and the other
		// three are blue. Only the last one shows a localized title instead of a number.
		ClanWarLeagueTopBadgeItem pBadge = m_pTopClansBadgeItemPool.Spawn<ClanWarLeagueTopBadgeItem>();
		pBadge.SetLeagueIcon(m_pLeagueDatas.Icon);
		switch (eType)
		{
		case BadgeType.TOP06:
			pBadge.SetTopNumber(6);
			pBadge.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.GOLDEN);
			break;
		case BadgeType.TOP12:
			pBadge.SetTopNumber(12);
			pBadge.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.BLUE);
			break;
		case BadgeType.TOP24:
			pBadge.SetTopNumber(24);
			pBadge.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.BLUE);
			break;
		case BadgeType.OTHERS:
			pBadge.SetTitle(Lokaki.GetText(1004));
			pBadge.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.BLUE);
			break;
		}
		return pBadge;
	}

	private TopClansItem CreateTopClanItem(LeagueClanDatas pDatas)
	{
		// Converts the server rank into a rank relative to m_iFirstClanGlobalPosition. With a base
		// of 1, rank 7 stays 7; with a base of 5, rank 7 becomes 3. A row is skipped when its rank
		// equals the Rank of the first or last clan row already listed.
		int iRank = pDatas.Rank - m_iFirstClanGlobalPosition + 1;
		if (!IsPositionRepeat(iRank))
		{
			TopClansItem pClanItem = m_pTopClansItemPool.Spawn<TopClansItem>();
			pClanItem.Initialize();
			pClanItem.SetInfos(pDatas);
			pClanItem.SetRank(iRank);
			pClanItem.SetInputDelegate(OnClickItem);
			return pClanItem;
		}
		return null;
	}

	private void SetCanSearch(bool bCanSearch)
	{
		m_bCanSearch = bCanSearch;
		if (bCanSearch)
		{
			m_btnSearchButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			// Find-me is enabled again only for players who belong to a clan; disabling turns off
			// both buttons.
			if (ClanInfoController.Instance.ClanId > 0)
			{
				m_btnFindMeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
		}
		else
		{
			m_btnSearchButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_btnFindMeButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
	}

	private void ClearClansList()
	{
		ClearClanDatasList();
		m_scrollTopClansList.ClearList(true);
	}

	private void ClearAllLists()
	{
		ClearClanDatasList();
		m_scrollLeagueList.ClearList(true);
		m_scrollTopClansList.ClearList(true);
	}

	private void ClearClanDatasList()
	{
		// Each slot is set to null before the list is cleared.
		if (m_lClanDatasList != null)
		{
			for (int i = 0; i < m_lClanDatasList.Count; i++)
			{
				m_lClanDatasList[i] = null;
			}
			m_lClanDatasList.Clear();
		}
	}

	private void OnClickItem(ref POINTER_INFO ptr)
	{
		// The clicked control's Data carries the TopClansItem. The player's own clan opens no
		// menu. Selection moves to the tapped row, and button 2 (join) is shown only when
		// CanJoinClan allows it. Dragging closes the menu.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE && ptr.targetObj.Data is TopClansItem)
		{
			TopClansItem pClanItem = ptr.targetObj.Data as TopClansItem;
			if (pClanItem.ClanID != ClanInfoController.Instance.ClanId)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				if (m_pCurrentItemSelected != null)
				{
					m_pCurrentItemSelected.Select(false);
				}
				pClanItem.Select(true);
				m_pCurrentItemSelected = pClanItem;
				bool canJoinClan = ClanInfoController.Instance.CanJoinClan();
				if (!canJoinClan)
				{
					m_pFloatMenu.SetButtonVisible(2, false);
				}
				else
				{
					m_pFloatMenu.SetButtonVisible(2, true);
				}
				m_pFloatMenu.SetData(pClanItem);
				m_pFloatMenu.Open(pClanItem.transform.position);
				OnFlurryEventClick("Item");
			}
		}
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			CloseFloatMenu();
		}
	}

	private void InitFloatMenu()
	{
		CloseFloatMenu();
		// Button 1 opens the clan details and button 2 sends a join request. A press on either
		// scroll list or on the search field closes the menu.
		m_pFloatMenu.Init(Lokaki.GetText(190), Lokaki.GetText(187), string.Empty, true, true, false);
		m_pFloatMenu.SetButtonColor(1, Defs.GUI_BUTTON_GREEN_BOT);
		m_pFloatMenu.SetButtonColor(2, Defs.GUI_BUTTON_PURPLE);
		m_pFloatMenu.SetInputDelegates(OnClickDetails, OnClickJoin);
		m_scrollLeagueList.SetInputDelegate(HideFloatMenu);
		m_scrollTopClansList.SetInputDelegate(HideFloatMenu);
		m_textFieldSearch.SetInputDelegate(HideFloatMenu);
	}

	private void OnClickDetails(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			UnityEngine.Debug.Log("[TopClansLeaderboard] Details option clicked!");
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			// The menu is closed before its data is read. The details popup gets the clan id and
			// whether the local player leads their own clan.
			if (m_pFloatMenu.IsOpen())
			{
				CloseFloatMenu();
			}
			if (m_pFloatMenu != null && m_pFloatMenu.GetData() is TopClansItem)
			{
				TopClansItem pClanItem = m_pFloatMenu.GetData() as TopClansItem;
				ClanDetailsPopup popup = UIPopupManager.GetPopup<ClanDetailsPopup>();
				popup.Open(pClanItem.ClanID, ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()));
			}
			OnFlurryEventClick("Details");
		}
	}

	private void OnClickJoin(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			UnityEngine.Debug.Log("[TopClansLeaderboard] Join clan option clicked!");
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			if (m_pFloatMenu.IsOpen())
			{
				CloseFloatMenu();
			}
			if (m_pFloatMenu != null && m_pFloatMenu.GetData() is TopClansItem)
			{
				TopClansItem pClanItem = m_pFloatMenu.GetData() as TopClansItem;
				// The player's name is stored for clan chat before the join request is sent.
				ClanChatSystemMessagesController.Instance.PlayerName = Player.GetInstance().GetData().GetName();
				ClanInfoController.Instance.RequestJoinClan(pClanItem.ClanID, OnSendJoinClanRequestComplete);
			}
			OnFlurryEventClick("Join");
		}
	}

	private void OnSendJoinClanRequestComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// On failure, a full clan gets its own message, and every other failure gets a general
		// one. On success the result string is parsed as the joined clan's id. A positive id
		// enters the clan, opens the clan menu and closes the leaderboard popup.
		if (passed == 0)
		{
			GenericPopup pPopup = GenericPopup.Spawn();
			if (result == "ERROR_CLAN_IS_FULL")
			{
				pPopup.ShowConfirm(Lokaki.GetText(409));
			}
			else
			{
				pPopup.ShowConfirm(Lokaki.GetText(456));
			}
		}
		else if (int.Parse(result) > 0)
		{
			ClanInfoController.Instance.OnEnterClan(int.Parse(result));
			ClanInfoController.Instance.OpenClanMenuPopup(0);
			UIPopupManager.GetPopup<LeaderboardPopup>().Close();
		}
	}

	private void OnClickSearch()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		CloseFloatMenu();
		SearchClan();
		OnFlurryEventClick("Search");
	}

	private void SearchClan()
	{
		// An empty search field reloads the league's top list. Otherwise the search flag
		// suppresses badges and load-more until PopulateClanList clears it.
		if (m_textFieldSearch.Text != string.Empty)
		{
			m_bIsSearchingClans = true;
			SetCanSearch(false);
			ClearClansList();
			WebServiceHandler.GetInstance().RequestSearchClantAtLeague(m_textFieldSearch.Text, m_pLeagueDatas.Level, OnSearchClanComplete);
		}
		else
		{
			LoadTopClansOfLeague(m_pLeagueDatas.Level);
		}
	}

	private void OnSearchClanComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			m_bIsSearchingClans = false;
			SetCanSearch(true);
			return;
		}
		// m_iFirstClanGlobalPosition is not updated here, so search ranks are made relative to the
		// base of the last top-list or find-me load.
		Hashtable pResult = resultJson.GetHastable("result");
		foreach (Hashtable item in pResult["league_data"] as ArrayList)
		{
			m_lClanDatasList.Add(new LeagueClanDatas(item));
		}
		SetCanSearch(true);
		StopCoroutine("PopulateClanList");
		StartCoroutine("PopulateClanList");
	}

	private void OnClickFindMe()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		CloseFloatMenu();
		FindMe();
		OnFlurryEventClick("Find Me");
	}

	/// <summary>
	/// Works in two steps. First it fetches the first-place clan of the player's league, only to
	/// learn the base rank. Then it fetches 50 rows by the player's clan id.
	/// </summary>
	private void FindMe()
	{
		SetCanSearch(false);
		m_bIsFindingMe = true;
		ClearClansList();
		WebServiceHandler.GetInstance().RequestClanLeague(-1, ClanInfoController.Instance.LeagueLevel, 1, 0, OnLoadFirstPlaceClanComplete);
	}

	private void OnLoadFirstPlaceClanComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			SetCanSearch(true);
			m_bIsFindingMe = false;
			return;
		}
		Hashtable pResult = resultJson.GetHastable("result");
		foreach (Hashtable item in pResult["league_data"] as ArrayList)
		{
			m_lClanDatasList.Add(new LeagueClanDatas(item));
		}
		if (m_lClanDatasList.Count > 0)
		{
			m_iFirstClanGlobalPosition = m_lClanDatasList[0].Rank;
		}
		// The single first-place entry is dropped once its rank is saved, so only the second
		// response gets listed.
		ClearClansList();
		WebServiceHandler.GetInstance().RequestClanLeague(ClanInfoController.Instance.ClanId, ClanInfoController.Instance.LeagueLevel, 50, 0, OnFindMeComplete);
	}

	private void OnFindMeComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			SetCanSearch(true);
			m_bIsFindingMe = false;
			return;
		}
		Hashtable pResult = resultJson.GetHastable("result");
		foreach (Hashtable item in pResult["league_data"] as ArrayList)
		{
			m_lClanDatasList.Add(new LeagueClanDatas(item));
		}
		SetCanSearch(true);
		// The player's league may differ from the one shown, so its icon and header are selected
		// here without loading the top list again. PopulateClanList then scrolls to the player's
		// clan, because m_bIsFindingMe is still set.
		UpdateLeagueIconSelectionWithLevel(ClanInfoController.Instance.LeagueLevel, true);
		SetLeagueInfos(ClanInfoController.Instance.LeagueLevel);
		StopCoroutine("PopulateClanList");
		StartCoroutine("PopulateClanList");
	}

	private void HideFloatMenu(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			CloseFloatMenu();
		}
	}

	private void OnClickLeaguesInfo()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		CloseFloatMenu();
		WarLeagueInfoPopup popup = UIPopupManager.GetPopup<WarLeagueInfoPopup>();
		if (popup != null)
		{
			// Toggles the league info popup, opening it if closed and closing it if open.
			popup.SetOpen(!popup.IsOpen(), WarLeagueInfoPopup.InfoType.LEAGUE);
		}
		OnFlurryEventClick("League Info");
	}

	private bool IsPositionRepeat(int iPosition)
	{
		// Compares only against the edge clan rows, which is where an overlapping page can repeat
		// a rank; an empty list repeats nothing.
		TopClansItem firstClanItem = GetFirstClanItem();
		TopClansItem lastClanItem = GetLastClanItem();
		if (firstClanItem != null && lastClanItem != null)
		{
			if (firstClanItem.Rank != iPosition && lastClanItem.Rank != iPosition)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Closing the menu also clears the row highlight, so at most one row stays selected.
	/// </summary>
	private void CloseFloatMenu()
	{
		m_pFloatMenu.Close();
		if (m_pCurrentItemSelected != null)
		{
			m_pCurrentItemSelected.Select(false);
			m_pCurrentItemSelected = null;
		}
	}

	private void UpdateLeagueIconSelection(TopClansLeagueIconItem pItem, bool bFocus = false)
	{
		// Only one league icon is selected at a time. With bFocus the league list scrolls to the
		// icon over 0.5 seconds.
		if (m_pCurrentLeagueIconSelected != null)
		{
			m_pCurrentLeagueIconSelected.SetSelected(false);
			m_pCurrentLeagueIconSelected = null;
		}
		if (pItem != null)
		{
			m_pCurrentLeagueIconSelected = pItem;
			m_pCurrentLeagueIconSelected.SetSelected(true);
			if (bFocus)
			{
				m_scrollLeagueList.ScrollToItem(pItem, 0.5f);
			}
		}
	}

	private void UpdateLeagueIconSelectionWithLevel(int iLevel, bool bFocus = false)
	{
		// A level with no icon in the list changes nothing, and the current selection stays.
		TopClansLeagueIconItem pItem = null;
		for (int i = 0; i < m_scrollLeagueList.Count; i++)
		{
			if (m_scrollLeagueList.GetItem(i) is TopClansLeagueIconItem)
			{
				TopClansLeagueIconItem pIconItem = m_scrollLeagueList.GetItem(i) as TopClansLeagueIconItem;
				if (pIconItem.LeagueLevel == iLevel)
				{
					pItem = pIconItem;
					break;
				}
			}
		}
		if (pItem != null)
		{
			UpdateLeagueIconSelection(pItem, bFocus);
		}
	}

	public void OnFlurryEventClick(string sButtonType)
	{
		// Every tap on this screen is reported under the same screen name, with the tapped
		// element's label.
		EventsHelper.OnUITapped("Top Clans Ranking", sButtonType);
	}
}

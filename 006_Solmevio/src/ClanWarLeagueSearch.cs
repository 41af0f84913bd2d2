/*
 * Shows the player's clan, its current league and the league above it, and a paged ranking of
 * clans in that league fetched from a web service. Open sets up the item pools, the float menu and
 * the header, then requests the first page. Each request callback refills m_lLeagueClanInfos and
 * starts a coroutine that turns those entries into pooled clan rows, with section badge rows
 * placed above them. Find Me and Search reuse the same list but request different data, and the
 * flags m_bIsFindingMe and m_bIsSearchingClans carry that intent from the request to the
 * coroutine. After a normal load, the first and last rows get SetOnEnable callbacks that fetch 20
 * more clans above or below, and each added row removes one from the opposite end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanWarLeagueSearch : MonoBehaviour
{
	/// <summary>
	/// Kinds of section header row. CreateTopBadge gives the three TOP kinds a number and gives
	/// OTHERS a localized title.
	/// </summary>
	public enum BadgeType
	{
		TOP06,
		TOP12,
		TOP24,
		OTHERS
	}

	/// <summary>
	/// TOP inserts rows at scroll list index 0 and BOTTOM appends them. InsertTopBadge reads the
	/// same value to decide where the badge goes.
	/// </summary>
	public enum LoadListDirection
	{
		TOP,
		BOTTOM
	}

	/// <summary>
	/// These are 1-based display positions, counted from the first clan of the top load, at which a
	/// section badge is inserted above the clan row. Positions 1–6 therefore sit under the top-6
	/// badge, 7–12 under top-12, 13–24 under top-24, and 25 onward under the others badge.
	/// </summary>
	private const int TOP06_BADGE_POSITION = 1;

	private const int TOP12_BADGE_POSITION = 7;

	private const int TOP24_BADGE_POSITION = 13;

	private const int OTHERS_BADGE_POSITION = 25;

	/// <summary>
	/// Number of clans requested by the top load and by Find Me.
	/// </summary>
	private const int FIRST_LOAD_LIMIT = 50;

	/// <summary>
	/// Maximum number of clans requested by each load-more page, above or below.
	/// </summary>
	private const int LOAD_MORE_LIMIT = 20;

	[SerializeField]
	private SpriteText m_lblClanName;

	[SerializeField]
	private SpriteText m_lblClanSugar;

	[SerializeField]
	private UISimpleSprite m_imgClanIcon;

	[SerializeField]
	private UITextField m_textFieldSearch;

	[SerializeField]
	private UIButton m_btnSearchButton;

	[SerializeField]
	private UIButton m_btnFindMeButton;

	[SerializeField]
	private SpriteText m_lblMyLeagueName;

	[SerializeField]
	private SpriteText m_lblMyLeagueMinSugar;

	[SerializeField]
	private SpriteText m_lblMyLeagueMaxClans;

	[SerializeField]
	private SpriteText m_lblMyLeagueMinVictory;

	[SerializeField]
	private UISimpleSprite m_imgMyLeagueIcon;

	[SerializeField]
	private SpriteText m_lblNextLeagueName;

	[SerializeField]
	private SpriteText m_lblNextLeagueMinSugar;

	[SerializeField]
	private SpriteText m_lblNextLeagueMaxClans;

	[SerializeField]
	private SpriteText m_lblNextLeagueMinVictory;

	[SerializeField]
	private UISimpleSprite m_imgNextLeagueIcon;

	[SerializeField]
	private UIScrollList m_scrollList;

	[SerializeField]
	private UIButton m_btnWarInfoButton;

	[SerializeField]
	private UIButton m_btnLeaguesInfoButton;

	[SerializeField]
	private UIContainer m_pMyLeagueMinSugarContainer;

	[SerializeField]
	private UIContainer m_pMyLeagueMaxClanContainer;

	[SerializeField]
	private UIContainer m_pNextLeagueMinSugarContainer;

	[SerializeField]
	private UIContainer m_pNextLeagueMaxClanContainer;

	[SerializeField]
	private GameObject m_pNextLeagueObject;

	[SerializeField]
	private SimpleFloatMenu m_pFloatMenu;

	[SerializeField]
	private GameObject m_pClanWarLeagueItem;

	[SerializeField]
	private GameObject m_pClanTopBadgeItem;

	/// <summary>
	/// Open either reuses these pools by name from PoolManager or creates them, and OnDestroy
	/// clears and destroys them.
	/// </summary>
	private SpawnPool m_pClanWarLeagueItemPool;

	private SpawnPool m_pClanWarLeagueTopBadgePool;

	private LeagueData m_pCurrentLeagueData;

	private LeagueData m_pNextLeagueData;

	/// <summary>
	/// Holds only the latest server batch, not everything shown. The load-more callbacks clear it
	/// before adding, so after paging it no longer matches the scroll list.
	/// </summary>
	private List<LeagueClanDatas> m_lLeagueClanInfos;

	/// <summary>
	/// Tracks whether the Search and Find Me buttons are enabled. It is false from the moment a
	/// request is sent until its callback runs.
	/// </summary>
	private bool m_bCanSearch;

	/// <summary>
	/// Global rank of the first clan in the last top load. Subtracting it from each clan's rank
	/// gives that clan's display position. Only OnLoadLeagueTopClansComplete sets it, so Find Me
	/// and search results are numbered relative to the last top load.
	/// </summary>
	private int m_iTopClanGlobalRankPosition;

	/// <summary>
	/// Zero-based paging offset of the first clan row (its position minus one), set by
	/// ActivateLoadMore.
	/// </summary>
	private int m_iFirstOffset;

	/// <summary>
	/// Zero-based paging offset of the last clan row, which LoadMoreToBottom uses to request the
	/// rows after it.
	/// </summary>
	private int m_iLastOffset;

	/// <summary>
	/// Set by FindMe so that PopulateList scrolls to the player's clan once the rows are laid out.
	/// It is cleared there or on request failure.
	/// </summary>
	private bool m_bIsFindingMe;

	/// <summary>
	/// Marks the list as search results, which gets no section badges and no load-more callbacks.
	/// PopulateList clears it after use.
	/// </summary>
	private bool m_bIsSearchingClans;

	/// <summary>
	/// The row highlighted for the open float menu. CloseFloatMenu deselects it and sets this back
	/// to null.
	/// </summary>
	private ClanWarLeagueSearchItem m_pCurrentSelectedItem;

	/// <summary>
	/// Spawned icons drawn in place of the placeholder sprites. Each setter despawns the old icon
	/// before keeping the new one.
	/// </summary>
	private ClanIcon m_pClanIcon;

	private ClanIcon m_pLeagueIcon;

	private ClanIcon m_pNextLeagueIcon;

	/// <summary>
	/// The order of steps matters here. The pools must exist before LoadLeagueTopClans clears the
	/// list and its callback spawns rows. The league placeholders are hidden because spawned icons
	/// take their place.
	/// </summary>
	public void Open()
	{
		m_imgMyLeagueIcon.gameObject.SetActive(false);
		m_imgNextLeagueIcon.gameObject.SetActive(false);
		// The list object is kept across Close and Open and is only cleared, so callbacks always
		// have a list to add to.
		if (m_lLeagueClanInfos == null)
		{
			m_lLeagueClanInfos = new List<LeagueClanDatas>();
		}
		base.gameObject.SetActive(true);
		// Pools are looked up by name first, so reopening the panel reuses an existing pool
		// instead of creating a second one.
		if (m_pClanWarLeagueItemPool == null && m_pClanWarLeagueItem != null)
		{
			ManagedSpawnPool pItemPool = PoolManager.GetInstance().GetPool<ManagedSpawnPool>("ClanWarLeagueSearchItemPool");
			if (pItemPool == null)
			{
				m_pClanWarLeagueItemPool = SpawnPool.Create<ManagedSpawnPool>(m_pClanWarLeagueItem, "ClanWarLeagueSearchItemPool");
			}
			else
			{
				m_pClanWarLeagueItemPool = pItemPool;
			}
		}
		if (m_pClanWarLeagueTopBadgePool == null && m_pClanTopBadgeItem != null)
		{
			ManagedSpawnPool pBadgePool = PoolManager.GetInstance().GetPool<ManagedSpawnPool>("ClanWarTopBadgeItemPool");
			if (pBadgePool == null)
			{
				m_pClanWarLeagueTopBadgePool = SpawnPool.Create<ManagedSpawnPool>(m_pClanTopBadgeItem, "ClanWarTopBadgeItemPool");
			}
			else
			{
				m_pClanWarLeagueTopBadgePool = pBadgePool;
			}
		}
		// The float menu is reset first so that no row from a previous session stays selected.
		InitFloatMenu();
		SetClanInfos();
		SetLeagueInfos();
		LoadLeagueTopClans();
		DorvenexUtility.SetupTextFieldForName(m_textFieldSearch);
	}

	/// <summary>
	/// Despawns all rows and clears the search text. Pools and icons stay alive until OnDestroy.
	/// </summary>
	public void Close()
	{
		ClearLeagueClansList();
		m_textFieldSearch.Text = string.Empty;
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Despawns the league icons. m_pClanIcon is not despawned here.
	/// </summary>
	private void OnDestroy()
	{
		if (m_pClanWarLeagueItemPool != null)
		{
			m_pClanWarLeagueItemPool.Clear();
			UnityEngine.Object.Destroy(m_pClanWarLeagueItemPool);
		}
		if (m_pClanWarLeagueTopBadgePool != null)
		{
			m_pClanWarLeagueTopBadgePool.Clear();
			UnityEngine.Object.Destroy(m_pClanWarLeagueTopBadgePool);
		}
		if (m_pLeagueIcon != null)
		{
			m_pLeagueIcon.Despawn();
		}
		if (m_pNextLeagueIcon != null)
		{
			m_pNextLeagueIcon.Despawn();
		}
	}

	/// <summary>
	/// The two delegates are passed to the float menu in order, and OnClickItem shows or hides
	/// button 2 according to war eligibility. A press on the scroll list or the search field closes
	/// the menu.
	/// </summary>
	private void InitFloatMenu()
	{
		CloseFloatMenu();
		m_pFloatMenu.Init(Lokaki.GetText(190), Lokaki.GetText(455), string.Empty, true, true);
		m_pFloatMenu.SetButtonStyle(1, "ButtonConfirm");
		m_pFloatMenu.SetButtonStyle(2, "ButtonCancel");
		m_pFloatMenu.SetInputDelegates(OnClickDetails, OnClickWar);
		m_scrollList.SetInputDelegate(HideFloatMenu);
		m_textFieldSearch.SetInputDelegate(HideFloatMenu);
	}

	private void SetClanInfos()
	{
		SetClanName(ClanInfoController.Instance.ClanName);
		SetClanSugar(ClanInfoController.Instance.ClanSugar);
		SetClanIcon(ClanInfoController.Instance.ClanBadgePath);
	}

	/// <summary>
	/// Lower level numbers are higher leagues, so the next league is Level - 1. For example, level
	/// 3 shows league 2 as next, and level 1 hides the next-league panel. UpdatePosition is called
	/// after the labels change so their containers re-layout.
	/// </summary>
	private void SetLeagueInfos()
	{
		m_pCurrentLeagueData = GameDataReader.GetLeagueData(ClanInfoController.Instance.LeagueLevel);
		SetMyLeagueIcon(m_pCurrentLeagueData.Icon);
		SetMyLeagueName(m_pCurrentLeagueData.Name);
		SetMyLeagueMinSugar(m_pCurrentLeagueData.MinSugar);
		SetMyLeagueMaxClans(m_pCurrentLeagueData.MaxClans);
		SetMyLeagueMinVictory(m_pCurrentLeagueData.MinVictories);
		m_pMyLeagueMaxClanContainer.UpdatePosition();
		m_pMyLeagueMinSugarContainer.UpdatePosition();
		if (m_pCurrentLeagueData.Level > 1)
		{
			m_pNextLeagueObject.SetActive(true);
			m_pNextLeagueData = GameDataReader.GetLeagueData(m_pCurrentLeagueData.Level - 1);
			SetNextLeagueIcon(m_pNextLeagueData.Icon);
			SetNextLeagueName(m_pNextLeagueData.Name);
			SetNextLeagueMinSugar(m_pNextLeagueData.MinSugar);
			SetNextLeagueMaxClans(m_pNextLeagueData.MaxClans);
			SetNextLeagueMinVictory(m_pNextLeagueData.MinVictories);
			m_pNextLeagueMaxClanContainer.UpdatePosition();
			m_pNextLeagueMinSugarContainer.UpdatePosition();
		}
		else
		{
			m_pNextLeagueObject.SetActive(false);
		}
	}

	/// <summary>
	/// An empty name leaves the label's previous text unchanged.
	/// </summary>
	private void SetClanName(string sName)
	{
		if (sName != string.Empty)
		{
			m_lblClanName.Text = sName;
		}
	}

	/// <summary>
	/// Negative values are clamped to 0 before thousands formatting. The other count setters below
	/// follow the same rule.
	/// </summary>
	private void SetClanSugar(int iSugarAmount)
	{
		if (iSugarAmount < 0)
		{
			iSugarAmount = 0;
		}
		m_lblClanSugar.Text = UtilityScript.ThousandFormat(iSugarAmount);
	}

	/// <summary>
	/// The placeholder is briefly activated while the new icon copies its parent, position and
	/// size, then hidden again. If no icon spawns, the old one has still been despawned.
	/// </summary>
	private void SetClanIcon(string sPath)
	{
		if (m_imgClanIcon != null)
		{
			if (m_pClanIcon != null)
			{
				m_pClanIcon.Despawn();
			}
			ClanIcon clanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(0, sPath);
			if (clanIcon != null)
			{
				clanIcon.Start();
				m_imgClanIcon.gameObject.SetActive(true);
				clanIcon.transform.parent = m_imgClanIcon.transform.parent;
				clanIcon.transform.localScale = Vector3.one;
				clanIcon.transform.localPosition = m_imgClanIcon.transform.localPosition;
				clanIcon.SetSize(m_imgClanIcon.GetSize());
				m_imgClanIcon.gameObject.SetActive(false);
				m_pClanIcon = clanIcon;
			}
		}
		else
		{
			Debug.LogError("[ClanWarLeague] The clan icon spot is null!");
		}
	}

	private void SetMyLeagueName(string sName)
	{
		if (sName != string.Empty)
		{
			m_lblMyLeagueName.Text = sName;
		}
	}

	private void SetMyLeagueMinSugar(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblMyLeagueMinSugar.Text = UtilityScript.ThousandFormat(iAmount);
	}

	private void SetMyLeagueMaxClans(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblMyLeagueMaxClans.Text = UtilityScript.ThousandFormat(iAmount);
	}

	private void SetMyLeagueMinVictory(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblMyLeagueMinVictory.Text = UtilityScript.ThousandFormat(iAmount);
	}

	/// <summary>
	/// The new icon is spawned before the previous one is despawned. It takes the placeholder's
	/// parent, position and size, but the placeholder stays as Open left it.
	/// </summary>
	private void SetMyLeagueIcon(string sIconName)
	{
		ClanIcon clanIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(1, sIconName);
		if (m_pLeagueIcon != null)
		{
			m_pLeagueIcon.Despawn();
		}
		if (clanIcon != null)
		{
			clanIcon.Start();
			clanIcon.transform.parent = m_imgMyLeagueIcon.transform.parent;
			clanIcon.transform.localScale = Vector3.one;
			clanIcon.transform.localPosition = m_imgMyLeagueIcon.transform.localPosition;
			clanIcon.SetSize(m_imgMyLeagueIcon.GetSize());
			m_pLeagueIcon = clanIcon;
		}
	}

	private void SetNextLeagueName(string sName)
	{
		if (sName != string.Empty)
		{
			m_lblNextLeagueName.Text = sName;
		}
	}

	private void SetNextLeagueMinSugar(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblNextLeagueMinSugar.Text = UtilityScript.ThousandFormat(iAmount);
	}

	private void SetNextLeagueMaxClans(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblNextLeagueMaxClans.Text = UtilityScript.ThousandFormat(iAmount);
	}

	private void SetNextLeagueMinVictory(int iAmount)
	{
		if (iAmount < 0)
		{
			iAmount = 0;
		}
		m_lblNextLeagueMinVictory.Text = UtilityScript.ThousandFormat(iAmount);
	}

	/// <summary>
	/// Same as SetMyLeagueIcon, but for the next league's placeholder.
	/// </summary>
	private void SetNextLeagueIcon(string sIconName)
	{
		ClanIcon clanIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(0, sIconName);
		if (m_pNextLeagueIcon != null)
		{
			m_pNextLeagueIcon.Despawn();
		}
		if (clanIcon != null)
		{
			clanIcon.Start();
			clanIcon.transform.parent = m_imgNextLeagueIcon.transform.parent;
			clanIcon.transform.localScale = Vector3.one;
			clanIcon.transform.localPosition = m_imgNextLeagueIcon.transform.localPosition;
			clanIcon.SetSize(m_imgNextLeagueIcon.GetSize());
			m_pNextLeagueIcon = clanIcon;
		}
	}

	private void OnClickSearch()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
		CloseFloatMenu();
		SearchClan();
		OnAnalyticsEventClick("Search");
	}

	private void OnClickFindMe()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
		CloseFloatMenu();
		FindMe();
		OnAnalyticsEventClick("Find Me");
	}

	/// <summary>
	/// Toggles the info popup on the WAR tab, so pressing the button while the popup is open closes
	/// it.
	/// </summary>
	private void OnClickWarInfo()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
		CloseFloatMenu();
		WarLeagueInfoPopup popup = UIPopupManager.GetPopup<WarLeagueInfoPopup>();
		if (popup != null)
		{
			popup.SetOpen(!popup.IsOpen(), WarLeagueInfoPopup.InfoType.WAR);
		}
		OnAnalyticsEventClick("War Info");
	}

	/// <summary>
	/// Same toggle as OnClickWarInfo, but on the LEAGUE tab.
	/// </summary>
	private void OnClickLeaguesInfo()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
		CloseFloatMenu();
		WarLeagueInfoPopup popup = UIPopupManager.GetPopup<WarLeagueInfoPopup>();
		if (popup != null)
		{
			popup.SetOpen(!popup.IsOpen(), WarLeagueInfoPopup.InfoType.LEAGUE);
		}
		OnAnalyticsEventClick("League Info");
	}

	/// <summary>
	/// The buttons are disabled until the callback runs. Offset 0 with a limit of 50 requests the
	/// first 50 clans of the league.
	/// </summary>
	private void LoadLeagueTopClans()
	{
		SetCanSearch(false);
		ClearLeagueClansList();
		// A clan id of -1 asks for the plain league ranking and not a page around a given clan.
		WebServiceHandler.GetInstance().RequestClanLeague(-1, ClanInfoController.Instance.LeagueLevel, FIRST_LOAD_LIMIT, 0, OnLoadLeagueTopClansComplete);
	}

	/// <summary>
	/// On failure this only re-enables the buttons, so the list stays empty. On success the first
	/// clan's rank becomes the base for display positions. The running PopulateList is stopped
	/// before a new one starts, so two fills never add rows to the list at the same time.
	/// </summary>
	private void OnLoadLeagueTopClansComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			SetCanSearch(true);
			return;
		}
		Hashtable hastable = resultJson.GetHastable("result");
		ArrayList arrayList = hastable["league_data"] as ArrayList;
		foreach (Hashtable item in arrayList)
		{
			m_lLeagueClanInfos.Add(new LeagueClanDatas(item));
		}
		if (m_lLeagueClanInfos.Count > 0)
		{
			m_iTopClanGlobalRankPosition = m_lLeagueClanInfos[0].Rank;
		}
		SetCanSearch(true);
		StopCoroutine("PopulateList");
		StartCoroutine("PopulateList");
	}

	/// <summary>
	/// Sends the player's own clan id instead of -1 with the same limit. The flag makes
	/// PopulateList scroll to that clan.
	/// </summary>
	private void FindMe()
	{
		SetCanSearch(false);
		m_bIsFindingMe = true;
		ClearLeagueClansList();
		WebServiceHandler.GetInstance().RequestClanLeague(ClanInfoController.Instance.ClanId, ClanInfoController.Instance.LeagueLevel, FIRST_LOAD_LIMIT, 0, OnFindMeComplete);
	}

	/// <summary>
	/// Unlike the top load, this does not update m_iTopClanGlobalRankPosition, so rows keep
	/// positions relative to the last top load.
	/// </summary>
	private void OnFindMeComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			SetCanSearch(true);
			m_bIsFindingMe = false;
			return;
		}
		Hashtable hastable = resultJson.GetHastable("result");
		ArrayList arrayList = hastable["league_data"] as ArrayList;
		foreach (Hashtable item in arrayList)
		{
			m_lLeagueClanInfos.Add(new LeagueClanDatas(item));
		}
		SetCanSearch(true);
		StopCoroutine("PopulateList");
		StartCoroutine("PopulateList");
	}

	/// <summary>
	/// An empty search field falls back to the normal top list. Otherwise the flag set here
	/// suppresses badges and paging for the results.
	/// </summary>
	private void SearchClan()
	{
		if (m_textFieldSearch.Text != string.Empty)
		{
			m_bIsSearchingClans = true;
			SetCanSearch(false);
			ClearLeagueClansList();
			WebServiceHandler.GetInstance().RequestSearchClantAtLeague(m_textFieldSearch.Text, ClanInfoController.Instance.LeagueLevel, OnSearchClanComplete);
		}
		else
		{
			LoadLeagueTopClans();
		}
	}

	/// <summary>
	/// On failure the search flag is cleared here, because PopulateList, which would normally clear
	/// it, never runs.
	/// </summary>
	private void OnSearchClanComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			m_bIsSearchingClans = false;
			SetCanSearch(true);
			return;
		}
		Hashtable hastable = resultJson.GetHastable("result");
		ArrayList arrayList = hastable["league_data"] as ArrayList;
		foreach (Hashtable item in arrayList)
		{
			m_lLeagueClanInfos.Add(new LeagueClanDatas(item));
		}
		SetCanSearch(true);
		StopCoroutine("PopulateList");
		StartCoroutine("PopulateList");
	}

	/// <summary>
	/// Reacts only to the press event. The selected row is read from the float menu's data after
	/// the menu is closed. The second Open argument is whether the local player leads the clan.
	/// </summary>
	private void OnClickDetails(ref POINTER_INFO ptr)
	{
		if (ptr.evt != Defs.GUI_PRESS_EVENT)
		{
			return;
		}
		Debug.Log("[ClanWarLeague] Details option clicked!");
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
		if (m_pFloatMenu.IsOpen())
		{
			CloseFloatMenu();
		}
		if (m_pFloatMenu != null && m_pFloatMenu.GetData() is ClanWarLeagueSearchItem)
		{
			ClanWarLeagueSearchItem item = m_pFloatMenu.GetData() as ClanWarLeagueSearchItem;
			ClanDetailsPopup popup = UIPopupManager.GetPopup<ClanDetailsPopup>();
			popup.Open(item.ClanID, ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()));
		}
		OnAnalyticsEventClick("Details");
	}

	/// <summary>
	/// Sends a war declaration against the clan stored in the float menu's data. The reply is
	/// handled by OnSendWarRequestComplete.
	/// </summary>
	private void OnClickWar(ref POINTER_INFO ptr)
	{
		if (ptr.evt != Defs.GUI_PRESS_EVENT)
		{
			return;
		}
		Debug.Log("[ClanWarLeague] War option clicked!");
		if (m_pFloatMenu.IsOpen())
		{
			CloseFloatMenu();
		}
		if (m_pFloatMenu != null && m_pFloatMenu.GetData() is ClanWarLeagueSearchItem)
		{
			ClanWarLeagueSearchItem clanWarLeagueSearchItem = m_pFloatMenu.GetData() as ClanWarLeagueSearchItem;
			WebServiceHandler.GetInstance().DeclareWar(clanWarLeagueSearchItem.ClanID, OnSendWarRequestComplete);
		}
		OnAnalyticsEventClick("War");
	}

	/// <summary>
	/// On failure, only the two known error strings produce a popup and other errors are ignored.
	/// The second message replaces "&lt;value&gt;" with the server's minimum member count. On
	/// success, whichever row is still the float menu's data is marked REQUEST_SENT.
	/// </summary>
	private void OnSendWarRequestComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			if (result.CompareTo("ERROR_NOT_ENOUGH_FUNDS") == 0)
			{
				GenericPopup genericPopup = GenericPopup.Spawn();
				string sMessage = Lokaki.GetText(1076);
				genericPopup.ShowConfirm(sMessage, null, string.Empty);
			}
			else if (result.CompareTo("NOT_ENOUGH_MEMBERS") == 0)
			{
				int minWarMembers = WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers();
				GenericPopup genericPopup = GenericPopup.Spawn();
				string sMessage = Lokaki.GetText(1081).Replace("<value>", minWarMembers.ToString());
				genericPopup.ShowConfirm(sMessage, null, string.Empty);
			}
		}
		else
		{
			ClanWarLeagueSearchItem item = m_pFloatMenu.GetData() as ClanWarLeagueSearchItem;
			if (item != null)
			{
				item.SetStatus(ClanWarLeagueSearchItem.Status.REQUEST_SENT);
			}
		}
	}

	/// <summary>
	/// Taps on the player's own clan are ignored. For another clan, the previous selection is
	/// cleared and the menu opens at the row. Button 2 shows only if the target is not at war, has
	/// enough members and is war ready, and this player can declare war and their own clan is war
	/// ready. A drag always closes the menu.
	/// </summary>
	private void OnClickItem(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && ptr.targetObj.Data is ClanWarLeagueSearchItem)
		{
			ClanWarLeagueSearchItem clanWarLeagueSearchItem = ptr.targetObj.Data as ClanWarLeagueSearchItem;
			if (clanWarLeagueSearchItem.ClanID != ClanInfoController.Instance.ClanId)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
				if (m_pCurrentSelectedItem != null)
				{
					m_pCurrentSelectedItem.Select(false);
				}
				clanWarLeagueSearchItem.Select();
				m_pCurrentSelectedItem = clanWarLeagueSearchItem;
				if (!clanWarLeagueSearchItem.IsAtWar && clanWarLeagueSearchItem.HasEnoughMembersForWar() && clanWarLeagueSearchItem.IsWarReady && ClanPermissionsController.Instance.CanDeclareWar && ClanInfoController.Instance.WarReady)
				{
					m_pFloatMenu.SetButtonVisible(2, true);
				}
				else
				{
					m_pFloatMenu.SetButtonVisible(2, false);
				}
				m_pFloatMenu.SetData(clanWarLeagueSearchItem);
				m_pFloatMenu.Open(clanWarLeagueSearchItem.transform.position);
				OnAnalyticsEventClick("Float Item");
			}
		}
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			CloseFloatMenu();
		}
	}

	/// <summary>
	/// Position is rank minus top rank plus one. For example, with a top rank of 1, rank 7 gives
	/// position 7, which TOP12 heads. Rows whose position equals the current first or last row's
	/// position are skipped and return null, which drops the overlapping clan where pages meet.
	/// </summary>
	private ClanWarLeagueSearchItem CreateClanWarLeagueItem(LeagueClanDatas pDatas)
	{
		int iPosition = pDatas.Rank - m_iTopClanGlobalRankPosition + 1;
		if (!IsPositionRepeat(iPosition))
		{
			ClanWarLeagueSearchItem pItem = m_pClanWarLeagueItemPool.Spawn<ClanWarLeagueSearchItem>();
			pItem.transform.localPosition = Vector3.zero;
			pItem.SetDatas(pDatas);
			pItem.SetPosition(iPosition);
			pItem.SetInputDelegate(OnClickItem);
			return pItem;
		}
		return null;
	}

	/// <summary>
	/// All rows are added first. The method then waits one frame so the scroll list lays them out
	/// before FocusMyClan scrolls. Search results skip ActivateLoadMore, and the search flag is
	/// cleared only here.
	/// </summary>
	private IEnumerator PopulateList()
	{
		for (int i = 0; i < m_lLeagueClanInfos.Count; i++)
		{
			ClanWarLeagueSearchItem pItem = CreateClanWarLeagueItem(m_lLeagueClanInfos[i]);
			if (pItem != null)
			{
				AddItemToScrollList(pItem, LoadListDirection.BOTTOM);
			}
		}
		yield return null;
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

	/// <summary>
	/// The scroll index also counts badge rows, so it is found by scanning the list instead of
	/// being derived from a rank.
	/// </summary>
	private void FocusMyClan(float iScrollTime = 0f)
	{
		int myClanPositionAtScrollList = GetMyClanPositionAtScrollList();
		if (myClanPositionAtScrollList != -1)
		{
			m_scrollList.ScrollToItem(myClanPositionAtScrollList, iScrollTime);
		}
	}

	private int GetMyClanPositionAtScrollList()
	{
		for (int i = 0; i < m_scrollList.Count; i++)
		{
			if (m_scrollList.GetItem(i) is ClanWarLeagueSearchItem)
			{
				ClanWarLeagueSearchItem clanWarLeagueSearchItem = (ClanWarLeagueSearchItem)m_scrollList.GetItem(i);
				if (clanWarLeagueSearchItem.ClanID == ClanInfoController.Instance.ClanId)
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Hooks the first and last clan rows so that enabling them fetches more data. Each offset is
	/// the row's position minus one; for example, a first row at position 21 gives offset 20. Hooks
	/// on rows that later leave the list are cleared in RemoveItemFromScrollList.
	/// </summary>
	private void ActivateLoadMore()
	{
		if (m_scrollList.Count > 0)
		{
			ClanWarLeagueSearchItem firstClanWarLeagueItem = GetFirstClanWarLeagueItem();
			ClanWarLeagueSearchItem lastClanWarLeagueItem = GetLastClanWarLeagueItem();
			if (firstClanWarLeagueItem != null)
			{
				firstClanWarLeagueItem.SetOnEnable(LoadMoreToTop);
				m_iFirstOffset = firstClanWarLeagueItem.Position - 1;
			}
			if (lastClanWarLeagueItem != null)
			{
				lastClanWarLeagueItem.SetOnEnable(LoadMoreToBottom);
				m_iLastOffset = lastClanWarLeagueItem.Position - 1;
			}
		}
	}

	/// <summary>
	/// Requests min(20, m_iFirstOffset) clans ending just before the first row. For example, offset
	/// 35 fetches 20 clans from offset 15, and offset 8 fetches 8 from offset 0. At offset 0
	/// nothing is requested because the top is already shown.
	/// </summary>
	private void LoadMoreToTop()
	{
		Debug.Log("loading to top");
		int iCount;
		if (m_iFirstOffset >= LOAD_MORE_LIMIT)
		{
			iCount = LOAD_MORE_LIMIT;
		}
		else
		{
			iCount = m_iFirstOffset;
		}
		int iOffset = m_iFirstOffset - iCount;
		if (iCount > 0)
		{
			WebServiceHandler.GetInstance().RequestClanLeague(-1, ClanInfoController.Instance.LeagueLevel, iCount, iOffset, OnLoadMoreToTopComplete);
		}
	}

	/// <summary>
	/// Replaces the buffer with this page only and ignores failed requests.
	/// </summary>
	private void OnLoadMoreToTopComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed != 0)
		{
			Hashtable hastable = resultJson.GetHastable("result");
			ArrayList arrayList = hastable["league_data"] as ArrayList;
			ClearLeagueClanInfosList();
			foreach (Hashtable item in arrayList)
			{
				m_lLeagueClanInfos.Add(new LeagueClanDatas(item));
			}
			StopCoroutine("PopulateMoreListToTop");
			StartCoroutine("PopulateMoreListToTop");
		}
	}

	/// <summary>
	/// Waits a frame, then walks the batch backward so that each row inserted at index 0 leaves the
	/// batch in rank order. Each insert removes the last row. The scroll then targets the row at
	/// the index equal to the batch size, which was the old first row if no badges were added.
	/// </summary>
	private IEnumerator PopulateMoreListToTop()
	{
		yield return null;
		for (int i = m_lLeagueClanInfos.Count - 1; i >= 0; i--)
		{
			ClanWarLeagueSearchItem pItem = CreateClanWarLeagueItem(m_lLeagueClanInfos[i]);
			if (pItem != null)
			{
				AddItemToScrollList(pItem, LoadListDirection.TOP);
				RemoveItemFromScrollList(m_scrollList.Count - 1);
			}
		}
		m_scrollList.ScrollToItem(m_scrollList.GetItem(m_lLeagueClanInfos.Count));
		m_scrollList.UpdateCamera();
		ActivateLoadMore();
	}

	/// <summary>
	/// Requests 20 clans from offset m_iLastOffset + 1, which equals the last row's position. For
	/// example, a last row at position 50 fetches clans from the 51st onward.
	/// </summary>
	private void LoadMoreToBottom()
	{
		WebServiceHandler.GetInstance().RequestClanLeague(-1, ClanInfoController.Instance.LeagueLevel, LOAD_MORE_LIMIT, m_iLastOffset + 1, OnLoadMoreToBottomComplete);
	}

	private void OnLoadMoreToBottomComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed != 0)
		{
			Hashtable hastable = resultJson.GetHastable("result");
			ArrayList arrayList = hastable["league_data"] as ArrayList;
			ClearLeagueClanInfosList();
			foreach (Hashtable item in arrayList)
			{
				m_lLeagueClanInfos.Add(new LeagueClanDatas(item));
			}
			StopCoroutine("PopulateMoreListToBottom");
			StartCoroutine("PopulateMoreListToBottom");
		}
	}

	/// <summary>
	/// Each appended row removes the row at index 0, so the list size stays roughly the same. The
	/// scroll then targets the first row of the new batch, counted from the end.
	/// </summary>
	private IEnumerator PopulateMoreListToBottom()
	{
		yield return null;
		for (int i = 0; i < m_lLeagueClanInfos.Count; i++)
		{
			ClanWarLeagueSearchItem pItem = CreateClanWarLeagueItem(m_lLeagueClanInfos[i]);
			if (pItem != null)
			{
				AddItemToScrollList(pItem, LoadListDirection.BOTTOM);
				RemoveItemFromScrollList(0);
			}
		}
		m_scrollList.ScrollToItem(m_scrollList.GetItem(m_scrollList.Count - m_lLeagueClanInfos.Count));
		m_scrollList.UpdateCamera();
		ActivateLoadMore();
	}

	/// <summary>
	/// Skips badge rows and returns the first clan row, or null if the list holds none.
	/// </summary>
	private ClanWarLeagueSearchItem GetFirstClanWarLeagueItem()
	{
		if (m_scrollList.Count > 0)
		{
			for (int i = 0; i < m_scrollList.Count; i++)
			{
				if (m_scrollList.GetItem(i) is ClanWarLeagueSearchItem)
				{
					return (ClanWarLeagueSearchItem)m_scrollList.GetItem(i);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same as GetFirstClanWarLeagueItem, but scanning from the end.
	/// </summary>
	private ClanWarLeagueSearchItem GetLastClanWarLeagueItem()
	{
		if (m_scrollList.Count > 0)
		{
			for (int i = m_scrollList.Count - 1; i >= 0; i--)
			{
				if (m_scrollList.GetItem(i) is ClanWarLeagueSearchItem)
				{
					return (ClanWarLeagueSearchItem)m_scrollList.GetItem(i);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The pools are despawned and reset only when both exist. After that, the scroll list itself
	/// is cleared.
	/// </summary>
	private void ClearLeagueClansList()
	{
		ClearLeagueClanInfosList();
		if (m_pClanWarLeagueItemPool != null && m_pClanWarLeagueTopBadgePool != null)
		{
			m_pClanWarLeagueItemPool.DespawnAll();
			m_pClanWarLeagueItemPool.Reset();
			m_pClanWarLeagueTopBadgePool.DespawnAll();
			m_pClanWarLeagueTopBadgePool.Reset();
		}
		m_scrollList.ClearList();
	}

	private void ClearLeagueClanInfosList()
	{
		if (m_lLeagueClanInfos != null)
		{
			for (int i = 0; i < m_lLeagueClanInfos.Count; i++)
			{
				m_lLeagueClanInfos[i] = null;
			}
			m_lLeagueClanInfos.Clear();
		}
	}

	/// <summary>
	/// Setting this to false disables both the Search and Find Me buttons.
	/// </summary>
	private void SetCanSearch(bool bCanSearch)
	{
		m_bCanSearch = bCanSearch;
		if (bCanSearch)
		{
			m_btnSearchButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			m_btnFindMeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		else
		{
			m_btnSearchButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_btnFindMeButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
	}

	/// <summary>
	/// Every badge shows the player's current league icon. TOP06 is golden and the other kinds are
	/// blue.
	/// </summary>
	private ClanWarLeagueTopBadgeItem CreateTopBadge(BadgeType eType)
	{
		ClanWarLeagueTopBadgeItem clanWarLeagueTopBadgeItem = m_pClanWarLeagueTopBadgePool.Spawn<ClanWarLeagueTopBadgeItem>();
		LeagueData leagueData = GameDataReader.GetLeagueData(ClanInfoController.Instance.LeagueLevel);
		clanWarLeagueTopBadgeItem.SetLeagueIcon(leagueData.Icon);
		if (eType == BadgeType.TOP06)
		{
			clanWarLeagueTopBadgeItem.SetTopNumber(6);
			clanWarLeagueTopBadgeItem.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.GOLDEN);
		}
		else if (eType == BadgeType.TOP12)
		{
			clanWarLeagueTopBadgeItem.SetTopNumber(12);
			clanWarLeagueTopBadgeItem.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.BLUE);
		}
		else if (eType == BadgeType.TOP24)
		{
			clanWarLeagueTopBadgeItem.SetTopNumber(24);
			clanWarLeagueTopBadgeItem.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.BLUE);
		}
		else if (eType == BadgeType.OTHERS)
		{
			clanWarLeagueTopBadgeItem.SetTitle(Lokaki.GetText(1004));
			clanWarLeagueTopBadgeItem.SetBadgeColor(ClanWarLeagueTopBadgeItem.BadgeColor.BLUE);
		}
		return clanWarLeagueTopBadgeItem;
	}

	/// <summary>
	/// StartCoroutine runs this up to its first yield at once, so the badge goes in immediately
	/// after the clan row. For TOP it lands at index 0, above the row just inserted there. For
	/// BOTTOM it lands at Count - 1, just before the row just appended.
	/// </summary>
	private IEnumerator InsertTopBadge(int iClanPosition, LoadListDirection eDirection)
	{
		ClanWarLeagueTopBadgeItem pItem;
		if (iClanPosition == TOP06_BADGE_POSITION)
		{
			pItem = CreateTopBadge(BadgeType.TOP06);
		}
		else if (iClanPosition == TOP12_BADGE_POSITION)
		{
			pItem = CreateTopBadge(BadgeType.TOP12);
		}
		else if (iClanPosition == TOP24_BADGE_POSITION)
		{
			pItem = CreateTopBadge(BadgeType.TOP24);
		}
		else if (iClanPosition == OTHERS_BADGE_POSITION)
		{
			pItem = CreateTopBadge(BadgeType.OTHERS);
		}
		else
		{
			pItem = null;
		}
		if (pItem != null)
		{
			if (eDirection == LoadListDirection.TOP)
			{
				m_scrollList.InsertItem(pItem, 0);
			}
			else
			{
				m_scrollList.InsertItem(pItem, m_scrollList.Count - 1);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Only the four badge positions qualify, and never while search results are shown.
	/// </summary>
	private bool HasToAddTopBadge(int iClanPosition)
	{
		if (iClanPosition == TOP06_BADGE_POSITION || iClanPosition == TOP12_BADGE_POSITION || iClanPosition == TOP24_BADGE_POSITION || iClanPosition == OTHERS_BADGE_POSITION)
		{
			if (!m_bIsSearchingClans)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// The badge is inserted after the clan row but placed above it. The player's own clan is
	/// highlighted, and clans that already have a pending war request show REQUEST_SENT.
	/// </summary>
	private void AddItemToScrollList(ClanWarLeagueSearchItem pItem, LoadListDirection eDirection = LoadListDirection.BOTTOM)
	{
		if (eDirection == LoadListDirection.TOP)
		{
			m_scrollList.InsertItem(pItem, 0);
		}
		else
		{
			m_scrollList.AddItemFading(pItem);
		}
		if (HasToAddTopBadge(pItem.Position))
		{
			StartCoroutine(InsertTopBadge(pItem.Position, eDirection));
		}
		if (pItem.ClanID == ClanInfoController.Instance.ClanId)
		{
			pItem.HighlightMe();
		}
		if (ClanInfoController.Instance.IsWarRequestReceiver(pItem.ClanID))
		{
			pItem.SetStatus(ClanWarLeagueSearchItem.Status.REQUEST_SENT);
		}
	}

	/// <summary>
	/// A clan row is despawned and its SetOnEnable callback cleared, so a recycled row cannot
	/// trigger paging. A badge row is removed together with the row that then occupies its index,
	/// so one call also removes the clan under that badge. Any other item type is left in place.
	/// </summary>
	private void RemoveItemFromScrollList(int iIndex, bool bDestroy = false)
	{
		if (m_scrollList.GetItem(iIndex) is ClanWarLeagueSearchItem)
		{
			if (m_pClanWarLeagueItemPool != null && m_scrollList.GetItem(iIndex) != null)
			{
				ClanWarLeagueSearchItem clanWarLeagueSearchItem = m_scrollList.GetItem(iIndex) as ClanWarLeagueSearchItem;
				clanWarLeagueSearchItem.transform.localPosition = Vector3.zero;
				m_pClanWarLeagueItemPool.Despawn(clanWarLeagueSearchItem.gameObject);
				clanWarLeagueSearchItem.SetOnEnable(null);
			}
			m_scrollList.RemoveItem(iIndex, bDestroy);
		}
		else
		{
			if (!(m_scrollList.GetItem(iIndex) is ClanWarLeagueTopBadgeItem))
			{
				return;
			}
			if (m_pClanWarLeagueTopBadgePool != null)
			{
				ClanWarLeagueTopBadgeItem clanWarLeagueTopBadgeItem = m_scrollList.GetItem(iIndex) as ClanWarLeagueTopBadgeItem;
				clanWarLeagueTopBadgeItem.transform.localPosition = Vector3.zero;
				m_pClanWarLeagueTopBadgePool.Despawn(clanWarLeagueTopBadgeItem.gameObject);
			}
			m_scrollList.RemoveItem(iIndex, bDestroy);
			if (m_pClanWarLeagueItemPool != null && m_scrollList.GetItem(iIndex) != null)
			{
				ClanWarLeagueSearchItem pFollowingItem = m_scrollList.GetItem(iIndex) as ClanWarLeagueSearchItem;
				pFollowingItem.transform.localPosition = Vector3.zero;
				m_pClanWarLeagueItemPool.Despawn(pFollowingItem.gameObject);
				pFollowingItem.SetOnEnable(null);
			}
			m_scrollList.RemoveItem(iIndex, bDestroy);
		}
	}

	private void HideFloatMenu(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			CloseFloatMenu();
		}
	}

	/// <summary>
	/// Compares only with the current first and last clan rows. An empty list never counts as a
	/// repeat.
	/// </summary>
	private bool IsPositionRepeat(int iPosition)
	{
		ClanWarLeagueSearchItem firstClanWarLeagueItem = GetFirstClanWarLeagueItem();
		ClanWarLeagueSearchItem lastClanWarLeagueItem = GetLastClanWarLeagueItem();
		if (firstClanWarLeagueItem != null && lastClanWarLeagueItem != null)
		{
			if (firstClanWarLeagueItem.Position != iPosition && lastClanWarLeagueItem.Position != iPosition)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Closes the menu and deselects any highlighted row, so a new selection starts with no row
	/// highlighted.
	/// </summary>
	private void CloseFloatMenu()
	{
		m_pFloatMenu.Close();
		if (m_pCurrentSelectedItem != null)
		{
			m_pCurrentSelectedItem.Select(false);
			m_pCurrentSelectedItem = null;
		}
	}

	public void OnAnalyticsEventClick(string sButtonType)
	{
		EventsHelper.OnUITapped("Clan Popup War Search", sButtonType);
	}
}

/*
 * Runs the clan war tab. Open resets paging, clears every sub-view and requests war info; the
 * response callback branches on the server "state" into the pre-war, active or result view, or
 * into the league search for any other state. m_iWarTime is shared between the response, the
 * progress widget and the _UpdateWarTime countdown, which calls Open again when it reaches zero.
 * The at-war view requests battle-log pages of OFFSET_STEP entries and spawns pooled report items
 * for them. Init must run before reports can be shown, because it creates the pool, and
 * SetClanMenu must be called before Open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanWarScreen : AutoReferenceMonoBehaviour
{
	private const string RESOURCES_PATH = "Prefabs/Popup/";

	private const string WAR_LEAGUE_SEARCH_PREFAB = "ClanWarLeagueSearch";

	[SerializeField]
	private AtWar m_AtWar;

	[SerializeField]
	private PreWar m_PreWar;

	[SerializeField]
	private ClanWarProgress m_pWarProgress;

	[SerializeField]
	private SpriteText m_lblRewardValue;

	[SerializeField]
	private GameObject m_ClanInfoObjects;

	private List<Hashtable> m_vClanList = new List<Hashtable>();

	private List<Hashtable> m_vWarReportsList = new List<Hashtable>();

	private ManagedSpawnPool m_pClanWarReportsPool;

	private ClanMenuPopup m_pMenuReference;

	private ClanWarRequestItem m_pLastSelectedRequest;

	private ClanWarLeagueSearch m_ClanWarLeagueSearch;

	private bool m_bIsAtWar;

	/// <summary>
	/// End of the last requested battle-log page. GetWarReportInfo advances it by OFFSET_STEP
	/// before each request, and only Open resets it to zero.
	/// </summary>
	private int m_iOffSet;

	private int OFFSET_STEP = 15;

	/// <summary>
	/// Seconds left in the current phase, read from time_left (-1 when absent). _UpdateWarTime
	/// counts it down and _SetClanInfo passes it to the progress widget as WarEndTime.
	/// </summary>
	private long m_iWarTime;

	private int m_iClanId;

	private int m_iEnemyClanId;

	private bool m_bRewardCollected;

	private string m_sTimerInfo;

	private ClanIcon m_pClanIcon;

	private ClanIcon m_pEnemyClanIcon;

	/// <summary>
	/// Must be called before Open, which calls SetTabNotifications on this reference; DeInit sets
	/// it back to null.
	/// </summary>
	public void SetClanMenu(ClanMenuPopup pReference)
	{
		m_pMenuReference = pReference;
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		// DeInit runs first so the countdown stops and the scroll list is emptied before the pool
		// holding its items is cleared and destroyed.
		DeInit();
		if (m_pClanWarReportsPool != null)
		{
			m_pClanWarReportsPool.Clear(false);
			UnityEngine.Object.Destroy(m_pClanWarReportsPool.gameObject);
		}
		if (m_ClanWarLeagueSearch != null)
		{
			UnityEngine.Object.Destroy(m_ClanWarLeagueSearch);
		}
	}

	public void Init()
	{
		// Creates the report pool only once; until it exists, _PopulateWarReportList returns
		// without spawning anything.
		if (m_pClanWarReportsPool == null && m_AtWar.m_ScrollItem != null)
		{
			m_pClanWarReportsPool = SpawnPool.Create<ManagedSpawnPool>(m_AtWar.m_ScrollItem, "ClanWarReportsPoolV2");
		}
	}

	private void OnRequestWarInfoResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// On a failed request the view stays as Open left it, fully cleared.
		if (passed == 0)
		{
			return;
		}
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(resultJson.GetHastable("result"));
		// Any state other than NO_WAR carries timing and clan ids. NO_WAR and unrecognised states
		// fall to the final else and show the league search.
		if (jsonObjectHelper.GetString("state") != "NO_WAR")
		{
			m_iWarTime = jsonObjectHelper.GetLong("time_left", -1L);
			m_AtWar.m_lblTimeText.Text = Lokaki.GetText(1084);
			m_iClanId = jsonObjectHelper.GetInt("clan_id", -1);
			m_iEnemyClanId = jsonObjectHelper.GetInt("enemy_clan_id", -1);
		}
		if (jsonObjectHelper.GetString("state") == "WAR_ACTIVE")
		{
			m_sTimerInfo = Lokaki.GetText(363);
			m_AtWar.m_lblTimeText.Text = Lokaki.GetText(363);
			m_AtWar.m_TimerObjs.SetActive(true);
			ShowAtWarScreen();
			// The start popup is shown at most once per device, and only for a positive war id.
			// The flag is set only after a popup was actually found and opened.
			if (!PlayerPrefsX.GetBool("HasShownWarInfoPopup") && jsonObjectHelper.GetInt("id", -1) > 0)
			{
				ClanWarStartInfoPopup popup = UIPopupManager.GetPopup<ClanWarStartInfoPopup>();
				if (popup != null)
				{
					popup.Open(jsonObjectHelper.GetString("clan_name"), jsonObjectHelper.GetString("enemy_clan_name"), jsonObjectHelper.GetString("clan_path"), jsonObjectHelper.GetString("enemy_clan_path"));
					PlayerPrefsX.SetBool("HasShownWarInfoPopup", true);
				}
			}
			m_pWarProgress.ShowGlows(2);
			StartCoroutine(_SetClanInfo(jsonObjectHelper));
			if (m_pWarProgress.GetClockParent() != null)
			{
				m_pWarProgress.GetClockParent().transform.localPosition = Vector3.zero;
			}
		}
		else if (jsonObjectHelper.GetString("state") == "WAR_PREPARE")
		{
			// Stopping by name first keeps a single countdown running if the response arrives
			// again. The string form is needed because the coroutine is started by name.
			StopCoroutine("_UpdateWarTime");
			StartCoroutine("_UpdateWarTime");
			ShowPreWarScreen();
			// The prepare state has no points yet, so start_sugar is split evenly. For example,
			// 1000 gives 500 to each side, 1001 also gives 500 each through integer division, and
			// a missing value gives -1 / 2 = 0.
			jsonObjectHelper.AddValue("enemy_clan_points", jsonObjectHelper.GetInt("start_sugar", -1) / 2);
			jsonObjectHelper.AddValue("clan_points", jsonObjectHelper.GetInt("start_sugar", -1) / 2);
			StartCoroutine(_SetClanInfo(jsonObjectHelper));
			m_pWarProgress.ShowGlows(2);
		}
		else if (jsonObjectHelper.GetString("state") == "WAR_RESULT")
		{
			ShowAtWarScreen();
			Color c;
			if (jsonObjectHelper.GetString("war_result") == "WINNER")
			{
				c = Defs.GUI_LIGHT_YELLOW_COLOR;
				m_AtWar.m_lblWarResultValue.Text = Lokaki.GetText(53);
				m_pWarProgress.ShowGlows(1);
			}
			else
			{
				c = Defs.GUI_LIGHT_RED_COLOR;
				m_AtWar.m_lblWarResultValue.Text = Lokaki.GetText(54);
				m_pWarProgress.ShowGlows(2);
			}
			m_AtWar.m_TimerObjs.SetActive(false);
			m_AtWar.m_lblTimeText.Text = Lokaki.GetText(1084);
			m_AtWar.m_lblWarResultValue.SetColor(c);
			if (m_pWarProgress.GetClockParent() != null)
			{
				// Results hide the timer, so the clock is raised 15 units instead of sitting at
				// the origin as in the active state.
				m_pWarProgress.GetClockParent().transform.localPosition = new Vector3(0f, 15f, 0f);
			}
			StartCoroutine(_SetClanInfo(jsonObjectHelper));
		}
		else
		{
			ShowLeagueSearch();
		}
	}

	private void OnGetWarReportsResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			return;
		}
		// Reports are parsed from the raw result string rather than from resultJson. Each array
		// element must be a Hashtable, or the foreach cast throws.
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(result);
		ArrayList arrayList = jsonObjectHelper.ToArray();
		m_vWarReportsList.Clear();
		foreach (Hashtable item in arrayList)
		{
			m_vWarReportsList.Add(item);
		}
		// Restarting by name keeps one population pass running at a time. The scroll list is not
		// cleared here, so each page is appended after the earlier ones.
		StopCoroutine("_PopulateWarReportList");
		StartCoroutine("_PopulateWarReportList");
	}

	/// <summary>
	/// Writes to whichever countdown label is visible, preferring the at-war one. If neither is
	/// active in the hierarchy, nothing changes.
	/// </summary>
	private void SetTimeLeft(long iTime)
	{
		if (m_AtWar.m_lblWarTime != null && m_AtWar.m_lblWarTime.gameObject.activeInHierarchy)
		{
			m_AtWar.m_lblWarTime.Text = DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iTime)), 2));
		}
		else if (m_PreWar != null && m_PreWar.m_lblTimeValue.gameObject.activeInHierarchy)
		{
			m_PreWar.m_lblTimeValue.Text = DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iTime)), 2));
		}
	}

	public void ShowNotAtWarScreen()
	{
		ClearView();
	}

	public void ShowPreWarScreen()
	{
		ClearView();
		m_AtWar.m_AtWarObjs.SetActive(false);
		m_PreWar.m_PreWarObjs.SetActive(true);
	}

	public void ShowAtWarScreen()
	{
		ClearView();
		m_AtWar.m_AtWarObjs.SetActive(true);
		GetWarReportInfo();
	}

	private void ShowLeagueSearch()
	{
		ClearView();
		if (m_ClanWarLeagueSearch != null)
		{
			m_ClanWarLeagueSearch.gameObject.SetActive(true);
			m_ClanWarLeagueSearch.Open();
			return;
		}
		// The first call loads and instantiates the prefab and parents it here; later calls only
		// reactivate and reopen that instance. The reference is stored only when the component is
		// found.
		GameObject original = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, "ClanWarLeagueSearch");
		GameObject pSearchObject = (GameObject)UnityEngine.Object.Instantiate(original);
		ClanWarLeagueSearch pLeagueSearch = pSearchObject.GetComponent<ClanWarLeagueSearch>();
		if (pLeagueSearch != null)
		{
			pLeagueSearch.transform.parent = base.transform;
			pLeagueSearch.transform.localScale = Vector3.one;
			pLeagueSearch.transform.localPosition = Vector3.zero;
			m_ClanWarLeagueSearch = pLeagueSearch;
			m_ClanWarLeagueSearch.Open();
		}
	}

	/// <summary>
	/// Every Show method starts here, so only one sub-view is visible and old labels and list items
	/// do not carry over.
	/// </summary>
	private void ClearView()
	{
		ClearList();
		if (m_ClanWarLeagueSearch != null)
		{
			m_ClanWarLeagueSearch.gameObject.SetActive(false);
		}
		m_AtWar.m_AtWarObjs.SetActive(false);
		m_AtWar.m_lblWarTime.Text = string.Empty;
		m_AtWar.m_lblWarResultValue.Text = string.Empty;
		m_PreWar.m_PreWarObjs.SetActive(false);
		m_ClanInfoObjects.SetActive(false);
	}

	public void Open()
	{
		// Resetting the offset makes the next report request start from the first entry.
		m_iOffSet = 0;
		m_pMenuReference.SetTabNotifications(1, false);
		ClearView();
		GetWarInfo();
	}

	private void GetWarInfo()
	{
		Log("Requesting War Info");
		ClanInfoController.Instance.RequestWarInfo(OnRequestWarInfoResponse);
	}

	private void GetWarReportInfo()
	{
		// Worked example after Open: the first call sets the offset to 15 and asks for entries
		// from 0 with count 15; the next call asks from 15 with count 15.
		m_iOffSet += OFFSET_STEP;
		Log("Getting From:" + (m_iOffSet - OFFSET_STEP) + " To:" + OFFSET_STEP);
		WebServiceHandler.GetInstance().RequestWarBattleLog(ClanInfoController.Instance.ClanWarId, m_iOffSet - OFFSET_STEP, OFFSET_STEP, OnGetWarReportsResponse);
	}

	/// <summary>
	/// Runs from the war info response after m_iWarTime was set, since WarEndTime copies it. The
	/// player's name and badge come from ClanInfoController, and the enemy data comes from the
	/// response.
	/// </summary>
	private IEnumerator _SetClanInfo(JsonObjectHelper jsonObj)
	{
		if (jsonObj == null || !jsonObj.IsInitialized())
		{
			yield break;
		}
		ClanWarProgressDatas datas = new ClanWarProgressDatas();
		datas.PlayerClanIconPath = ClanInfoController.Instance.ClanBadgePath;
		datas.PlayerClanName = ClanInfoController.Instance.ClanName;
		datas.PlayerWarSugarAmount = jsonObj.GetInt("clan_points", -1);
		datas.EnemyClanIconPath = jsonObj.GetString("enemy_clan_path");
		datas.EnemyClanName = jsonObj.GetString("enemy_clan_name");
		datas.EnemyWarSugarAmount = jsonObj.GetInt("enemy_clan_points", -1);
		datas.WarEndTime = m_iWarTime;
		m_pWarProgress.SetDatas(datas);
		m_pWarProgress.RunTime();
		if (m_lblRewardValue != null)
		{
			int iStartSugar = jsonObj.GetInt("start_sugar", -1);
			m_lblRewardValue.Text = UtilityScript.ThousandFormat(iStartSugar, false);
		}
		// The clan info block becomes visible one frame after the progress data is set.
		yield return null;
		m_ClanInfoObjects.SetActive(true);
	}

	private void ClearList()
	{
		m_AtWar.m_ScrollList.ClearList(false);
	}

	private IEnumerator _PopulateWarReportList()
	{
		Log("Inserting War Reports ");
		if (m_pClanWarReportsPool == null && m_pClanWarReportsPool == null)
		{
			yield break;
		}
		// One frame is waited before any item is spawned.
		yield return null;
		int i = 0;
		while (i < m_vWarReportsList.Count)
		{
			ClanWarReportInfoItem pItem = m_pClanWarReportsPool.Spawn(Vector3.zero).GetComponent<ClanWarReportInfoItem>();
			pItem.SetItem(m_vWarReportsList[i]);
			// Only the first item of each batch receives GetWarReportInfo through SetOnEnable.
			if (i == 0)
			{
				pItem.SetOnEnable(GetWarReportInfo);
			}
			pItem.UpdateCamera();
			m_AtWar.m_ScrollList.AddItemFading(pItem, 0.15f, 0.225f, true);
			pItem.gameObject.transform.position += new Vector3(0f, 0f, 3f);
			i++;
		}
	}

	/// <summary>
	/// Counts down once per second, then reopens the screen to fetch the next state. With
	/// m_iWarTime = 3 the label shows 3, 2 and 1, the value reaches 0 after the third wait, and
	/// Open runs; with 0 or -1 the loop is skipped and Open runs after one frame.
	/// </summary>
	private IEnumerator _UpdateWarTime()
	{
		yield return null;
		while (m_iWarTime > 0)
		{
			SetTimeLeft(m_iWarTime);
			yield return new WaitForSeconds(1f);
			m_iWarTime--;
		}
		Open();
	}

	/// <summary>
	/// Also called from OnDestroy. Because it nulls m_pMenuReference, SetClanMenu must be called
	/// again before the next Open.
	/// </summary>
	public void DeInit()
	{
		StopCoroutine("_UpdateWarTime");
		m_vClanList.Clear();
		m_vWarReportsList.Clear();
		ClearList();
		m_pMenuReference = null;
	}

	private void Log(string msg)
	{
	}

	private void OnClickWarInfo()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		WarLeagueInfoPopup popup = UIPopupManager.GetPopup<WarLeagueInfoPopup>();
		if (popup != null)
		{
			popup.SetOpen(!popup.IsOpen(), WarLeagueInfoPopup.InfoType.WAR);
		}
	}

	/// <summary>
	/// Serializable groups of inspector references for the prepare view and the active/result view;
	/// ClearView and the Show methods toggle their root objects.
	/// </summary>
	[Serializable]
	internal class PreWar
	{
		[SerializeField]
		public SpriteText m_lblTimeValue;

		[SerializeField]
		public GameObject m_PreWarObjs;
	}

	[Serializable]
	internal class AtWar
	{
		public UIScrollList m_ScrollList;

		public GameObject m_ScrollItem;

		public GameObject m_AtWarObjs;

		public GameObject m_RewardObjs;

		public SpriteText m_lblTimeText;

		public SpriteText m_lblWarTime;

		public GameObject m_TimerObjs;

		public SpriteText m_lblWarResultValue;
	}
}

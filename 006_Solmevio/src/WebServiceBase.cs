/*
 * Base Unity component for a web-service client: it keeps the server list and request settings, an
 * in-memory response cache keyed by request signature, response parsing with signature checking,
 * and the connection-error, retry and restart logic, while subclasses supply the real CallAction
 * and Retry. Start makes the object persistent and fills the cache and tolerance lists, and
 * callers then add servers and pick a controller URL with ResetServerList or RefreshControllerUrl.
 * Responses pass through ParseResponse, may be stored by RegisterCachedRequest and replayed by
 * SimulateRequest, and failures go to OnRequestError. App pause and resume drive TestConnection or
 * RestartApplication, and Update resends a pending test.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WebServiceBase : MonoBehaviour, IWebService {
	#region Structures
	/// <summary>
	/// One cached response, keyed in m_CachedRequest by sig; time is Time.time when stored, used
	/// for the 60-second expiry in GetCachedRequest.
	/// </summary>
	public struct ResultAction_st {
		public int passed;
		public string act;
		public string sig;
		public string result;
		public JsonObjectHelper resultJson;
		public float time;
	}
	#endregion

	#region Public

	public bool m_bDebug = false;

	protected bool m_bForceUncompressRequests = false;

	public string m_Server;
	/// <summary>
	/// Starts at -1 after a reset, so the first RefreshControllerUrl call selects entry 0.
	/// </summary>
	public int	m_CurrentServerIndex;
	public ArrayList m_ServerList;

	#region IWebService Implementation
	protected Defs.Publisher_e		m_Publisher;
	/// <summary>
	/// Returned by IsProcessingAnyRequest; no code here sets it.
	/// </summary>
	protected bool 					m_bProcessingRequest = false;
	/// <summary>
	/// Holds Time.realtimeSinceStartup from the moment the app was paused, compared on resume
	/// against Defs.MAX_PAUSED_TIME.
	/// </summary>
	protected float					m_iPausedTime = 0.0f;

	protected bool 					m_bForceRestart = false;
	/// <summary>
	/// Nesting count from LockRestart and UnlockRestart; while above zero, a long pause alone does
	/// not restart the app.
	/// </summary>
	protected int					m_iRestartLockCount = 0;

	public string					m_sCtag = "none";
	public string					m_sVersionInfo = "0.0.0";
	public int						m_BundleId = 0;

	/// <summary>
	/// "none" means no server has been selected yet, and TestConnection then does nothing but
	/// restore the time scale.
	/// </summary>
	public string					m_ControllerUrl = "none";

	/// <summary>
	/// Created on each level load and checked every frame in Update until Detect returns true,
	/// after which it is dropped until the next level load.
	/// </summary>
	protected AntiSpeedHack			m_pAntiSpeedHack = null;
	protected Dictionary<string, ConectionErrorSetting> m_lConectionErrorSettings;
	#endregion

	#region IWebServiceWarBase Implementation

	public ArrayList 			m_ActionFailureToleranceList = new ArrayList();
	public ArrayList 			m_MonitoredActionList = new ArrayList();
	private List<string> 		m_lInvisibleActions = new List<string>();

	protected int 				m_iMaxRetryCount;
	/// <summary>
	/// Per-action count of consecutive automatic retries used by OnRequestError; it is reset to 0
	/// once MaxRetryCount is exceeded.
	/// </summary>
	protected Dictionary<string, int>	m_lRetryCounter = new Dictionary<string, int>();

	protected float 			m_fLagTolerance = 0.5f;

	protected bool 				m_bCacheEnabled = true;

	public ArrayList 			m_CachedActionNotAllowedList = new ArrayList();
	/// <summary>
	/// Maps an upper-cased action to upper-cased actions whose cached responses must be dropped
	/// when it runs.
	/// </summary>
	private Dictionary<string, ArrayList> 	m_ClearCachedTriggersList = new Dictionary<string, ArrayList>();

	private Dictionary<string, ResultAction_st> 	m_CachedRequest = new Dictionary<string, ResultAction_st>();
	/// <summary>
	/// Default struct (passed 0, null strings) handed out on a cache miss so the out parameter is
	/// always assigned.
	/// </summary>
	private ResultAction_st							m_DefaultCachedRequest = new ResultAction_st();

	private WebServiceEngine 					m_eWSEngine = WebServiceEngine.NONE;
	#endregion

	#region Delegates

	protected System.Action<object>	m_ShowLoadingDel;
	protected System.Action<object>	m_CloseLoadingDel;
	protected System.Action<object>	m_ShowRetryDel;
	protected System.Action<object>	m_ShowReloadDel;
	#endregion

	#endregion

	#region Test recovering from Sleep Mode
	protected int					m_iErrorCount = 0;
	protected int 					m_iRequestCount = 0;
	protected float 				m_fAvarageRequestTime = 0.0f;
	protected float 				m_fRequestStart = 0.0f;

	protected float 				m_fTestServerTime = 0.0f;
	/// <summary>
	/// True from the moment a connection test is sent until a passing reply arrives; while set,
	/// Update resends the test every six seconds.
	/// </summary>
	protected bool					m_bTestingConnection = false;
	#endregion
	
	#region Initialize
	protected string				m_sAppSecret = string.Empty;
	protected string				m_sAppKey = string.Empty;
	#endregion

	#region IWebServiceWarBase Implementation
	public void SetDelegates(System.Action<object> ShowLoadingDel, 
		                     System.Action<object> CloseLoadingDel,
		                     System.Action<object> ShowRetryDel,
		                     System.Action<object> ShowReloadDel)
	{
		m_ShowLoadingDel = ShowLoadingDel ;
		m_CloseLoadingDel = CloseLoadingDel ;
		m_ShowRetryDel = ShowRetryDel ;
		m_ShowReloadDel = ShowReloadDel ;

	}

	public WebServiceEngine WSEngine
	{
		get
		{
			return m_eWSEngine;
		}
		set
		{
			m_eWSEngine = value;
		}
	}
	
	public string Secret
	{
		get
		{
			return m_sAppSecret;
		}
		set
		{
			m_sAppSecret = value;
		}
	}
	
	public string AppKey
	{
		get
		{
			return m_sAppKey;
		}
		set
		{
			m_sAppKey = value;
		}
	}

	public bool ForceUncompressionMode
	{
		get
		{
			return m_bForceUncompressRequests;
		}
		set
		{
			this.m_bForceUncompressRequests = value;
		}
	}

	public bool ForceRestart {
		get {
			return m_bForceRestart;
		}
		set {
			m_bForceRestart = value;
		}
	}
	
	public Defs.Publisher_e Publisher {
		get {
			return m_Publisher;
		}
		
		set {
			m_Publisher = value;
		}
	}
	
	public int BundleId {
		get {
			return m_BundleId;
		}
		set {
			m_BundleId = value;
		}
	}
	
	public string VersionInfo {
		get {
			return m_sVersionInfo;
		}
		set {
			m_sVersionInfo = value;
		}
	}
	
	public string CTag {
		get {
			return m_sCtag;
		}
		set {
			m_sCtag = value;
		}
	}
	
	public float LagTolerance {
		get {
			return m_fLagTolerance;
		}
		set {
			m_fLagTolerance = value;
		}
	}
	
	public int MaxRetryCount {
		get {
			return m_iMaxRetryCount;
		}
		set {
			m_iMaxRetryCount = value;
		}
	}
	
	public bool IsProcessingAnyRequest()
	{
		return m_bProcessingRequest;
	}
	
	public void SetTimeScale(float fTimeScale)
	{
		Time.timeScale = fTimeScale;
	}
	
	/// <summary>
	/// If resetList is false, m_ServerList must already exist, or Add throws
	/// NullReferenceException. Resetting also sets the index to -1 and the URL to "none", so a
	/// RefreshControllerUrl call is needed before requests have a server.
	/// </summary>
	public void AddServer(string url, bool resetList = false)
	{
		
		if(resetList)
		{
			m_CurrentServerIndex = -1;
			m_ControllerUrl = "none";
			
			if(m_ServerList == null)
				m_ServerList = new ArrayList();
			m_ServerList.Clear();
		}
		
		// The version placeholder is filled in here, so URLs in the list are stored already
		// expanded.
		url = url.Replace("%API_VERSION%", "1.3.7");
		
		m_ServerList.Add(url);
	}

	public void ResetServerList()
	{
		m_CurrentServerIndex = -1;
		RefreshControllerUrl();
	}
	
	public string GetServerUrl ()
	{
		return m_Server;
	}

	public void SetConnectionErrorSetting(Dictionary<string, ConectionErrorSetting> lConectionErrorSettings)
	{
		if(m_lConectionErrorSettings == null)
		{
			m_lConectionErrorSettings = new Dictionary<string, ConectionErrorSetting>(){};
		}
		else
		{
			m_lConectionErrorSettings.Clear();
		}
		
		foreach(KeyValuePair<string, ConectionErrorSetting> kvp in lConectionErrorSettings)
		{
			m_lConectionErrorSettings.Add(kvp.Key, kvp.Value);
		}
	}

	public int ErrorCount
	{
		get{ return m_iErrorCount;} 
	}
	
	public int RequestCount
	{
		get{ return m_iRequestCount;} 
	}
	
	public float AvarageRequestTime
	{
		get{ return m_fAvarageRequestTime;} 
	}
	
	public void ShowConnectionError(CommonDefs.SimpleCommand callback)
	{
		StartCoroutine(ConectionError(callback));
	}

	/// <summary>
	/// Waits three seconds, closes loading, and stops the coroutines and timeouts started on this
	/// component, which includes pending SimulateRequest replays. During a fight with battle
	/// reconnection enabled it ends there; otherwise it raises OnConnectionError with false, unlike
	/// RestartApplication's true, and shows the lost-connection popup with callback as its action.
	/// </summary>
	IEnumerator ConectionError(CommonDefs.SimpleCommand callback)
	{
		yield return new WaitForSeconds(3.0f);

		if(!StoreManager.IsBuyingItem())
		{
			LoadingScreen.CloseLoading();
		}

		StopAllCoroutines();
		TimeoutManager.StopAllTimeout();

		LoadingScreen.CloseLoading();

		if(GameModeChanger.IsFighting())
		{
			bool bHasReconnect = WebServiceHandler.GetInstance().m_ServerDefs.IsBattleReconnectionEnabled();
			if(bHasReconnect)
			{
				yield break;
			}
		}

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnConnectionError , new object[]{false} );
		
		WebServiceHandler.CallConnectionLostPopup(Lokaki.GetText(13),
										Lokaki.GetText(381),
										Lokaki.GetText(382),
										callback);
	}
	
	public void TestConnection()
	{
		TestConnection(false); 
	}
	
	/// <summary>
	/// A known player (id above 0) sends checkIn with update_playtime set to paused; otherwise a
	/// bare testConnection is sent. Both are in the no-cache list, so GetCachedRequest never
	/// answers them from the cache.
	/// </summary>
	public void TestConnection(bool paused)
	{
		if(m_ControllerUrl == "none")
		{
			SetTimeScale(1.0f);
			return;
		}

        if (!StoreManager.IsBuyingItem())
        {
            LoadingScreen.ShowLoading(Lokaki.GetText(133),
            LoadingScreen.INPUT_MODE.BlockAll);
        }

		Dictionary<string, string> param = new Dictionary<string, string>();

		if(Player.GetInstance().GetData() != null && Player.GetInstance().GetData().GetId() > 0)
		{
			param.Add("act", "checkIn");
			param.Add("player_id", Player.GetInstance().GetData().GetId().ToString());
			param.Add("update_playtime", paused.ToString());
		}
		else
		{
			param.Add("act", "testConnection");
		}

		
		CallAction(param, new WebServiceScript.ResultHandler(this.OnTestConnectionRequestResponse), null);
		
		// Set after CallAction, so Update's six-second resend timer counts from this send.
		m_fTestServerTime = Time.realtimeSinceStartup;
		m_bTestingConnection = true;
	}
	
	/// <summary>
	/// Restores the time scale in all cases, since OnApplicationPause set it to 0. On failure
	/// m_bTestingConnection stays true, so Update can also resend while the error popup, which
	/// retries through TestConnection, is pending.
	/// </summary>
	public void OnTestConnectionRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnApplicationPause , new object[]{false} );

		SetTimeScale(1.0f);
		
		if(passed == 0)
		{
			ShowConnectionError(new CommonDefs.SimpleCommand(this.TestConnection));
			return;
		}
		
		m_fTestServerTime = -1;
		m_bTestingConnection = false;
		
		if(!StoreManager.IsBuyingItem())
		{
			LoadingScreen.CloseLoading();
		}
	}

	/// <summary>
	/// Raises OnConnectionError with true before restarting; ForceRestart is cleared only after
	/// GameRestarter.Restart returns.
	/// </summary>
	public void RestartApplication()
	{
		Debug.Log("RestartApplication");

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnConnectionError , new object[]{true} );

		GameRestarter.Restart();

		ForceRestart = false;
	}
	
	/// <summary>
	/// DontDestroyOnLoad keeps this component and its cache across scene loads.
	/// </summary>
	void Start () {
		DontDestroyOnLoad(transform.gameObject);
		InitCacheSystem();
		InitFailureToleranceList();
	}

	void OnApplicationQuit()
	{
		PNManager.ClearApplicationBadge();
		PNManager.BadgeOrderUpdate();
	}
	
	void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			// Real time is used because Time.time stops once the time scale is set to 0 below.
			m_iPausedTime = Time.realtimeSinceStartup;
			WebServiceHandler.GetInstance().SaveAllData();

			if(Player.GetInstance().GetData() != null && Player.GetInstance().GetData().GetId() > 0)
			{
				WebServiceHandler.GetInstance().CheckIn(true, paused);
			}

			SetTimeScale(0);
		}
		else
		{
			// Back focus is assumed unless RenrenorPausable is running. Losing connectivity
			// outside a paused battle forces a restart and clears the restart lock so nothing can
			// block it.
			bool bHasBackFocus = !RenrenorPausable.GetInstance().IsExecuting();

			if(bHasBackFocus && Application.internetReachability == NetworkReachability.NotReachable &&
				!GameModeChanger.IsBattlePaused())
			{
				ForceRestart = true;
				m_iRestartLockCount = 0;
			}

			float fDuration = RenrenorMath.GetAbs(Time.realtimeSinceStartup - m_iPausedTime);
			Debug.Log("time: " + fDuration + "ForceRestart: " + ForceRestart +
				" fDuration[" + fDuration + "] >= MAX_PAUSED_TIME[" + Defs.MAX_PAUSED_TIME + "] IsRestartLocked["+ IsRestartLocked() + "]");

			// For example, with MAX_PAUSED_TIME 300 and an 80-second pause, bCanRestart is false,
			// and the resume path tests the connection instead of restarting.
			bool bCanRestart = ( fDuration >= Defs.MAX_PAUSED_TIME );

			// ForceRestart ignores the restart lock; only the long-pause case respects
			// IsRestartLocked.
			if(bHasBackFocus && (ForceRestart || (bCanRestart && !IsRestartLocked())))
			{
				RestartApplication();
			}
			else
			{
				if(!GameModeChanger.IsBattlePaused())
					TestConnection(paused);
			}
		}
	}
	
	void Update () {
		
		if(m_bTestingConnection)
		{
			float fDuration = Time.realtimeSinceStartup - m_fTestServerTime;

			// Not resent during a fight, so a test started before battle stays pending until the
			// fight ends.
			if(fDuration > 6.0f && !GameModeChanger.IsFighting())
			{
				TestConnection();
			}
		}

		if(m_pAntiSpeedHack != null && !GameModeChanger.IsBattlePaused())
		{
			if(m_pAntiSpeedHack.Detect())
			{
				m_pAntiSpeedHack = null;
			}
		}
	}

	protected void OnLevelWasLoaded()
	{
		m_pAntiSpeedHack = new AntiSpeedHack();
	}

	/// <summary>
	/// Advances to the next server on each call. For a two-server list after a reset (index -1),
	/// calls select entry 0, then entry 1, then return false. The index keeps growing past the end,
	/// so only ResetServerList or AddServer with resetList brings it back.
	/// </summary>
	public bool RefreshControllerUrl()
	{
		// must get next server in server list!!!
		m_CurrentServerIndex++;
		
		if(m_CurrentServerIndex < m_ServerList.Count)
		{
			m_ControllerUrl = m_ServerList[m_CurrentServerIndex].ToString();
			
			m_Server = m_ControllerUrl;

			return true;
		}
		
		Debug.LogWarning("No more server available");
		return false;
	}
	
	public void Reset()
	{
		m_sCtag = "null";
	}

	public void StopRequests()
	{
		StopAllCoroutines();
	}
	
	/// <summary>
	/// The secret is prefixed to the input before hashing, so client and server must share
	/// m_sAppSecret for signatures to match.
	/// </summary>
	public string GenerateSignature(string input)
	{
		return UtilityScript.ToMD5(m_sAppSecret + input);
	}
	#endregion
		
	#region Cache Stuff
	public bool CacheEnabled 
	{ 
		get
		{
			return this.m_bCacheEnabled;
		}
		set
		{
			this.m_bCacheEnabled = value; 
		}
	}
		
	/// <summary>
	/// Actions in this list are never stored or served from the cache. Matching is case-sensitive,
	/// unlike the clear-trigger lookups.
	/// </summary>
	public void InitCacheSystem()
	{
		m_CachedActionNotAllowedList.Add("requestOpponent");
		m_CachedActionNotAllowedList.Add("requestOpponentForRevenge");
		m_CachedActionNotAllowedList.Add("donateToClan");
		m_CachedActionNotAllowedList.Add("redeemGiftCode");
		m_CachedActionNotAllowedList.Add("requestPlayerBaseData");
		m_CachedActionNotAllowedList.Add("saveAttackLog");
		m_CachedActionNotAllowedList.Add("updateAttackLog");
		m_CachedActionNotAllowedList.Add("requestPlayerSaveData");
		m_CachedActionNotAllowedList.Add("requestWarTabInfo");
		m_CachedActionNotAllowedList.Add("requestWarScores");
		m_CachedActionNotAllowedList.Add("clanInfo");
		m_CachedActionNotAllowedList.Add("collectAchievementReward");
		m_CachedActionNotAllowedList.Add("testConnection");
		m_CachedActionNotAllowedList.Add("testServer");
		m_CachedActionNotAllowedList.Add("convertHardToSoftCurrency");
		m_CachedActionNotAllowedList.Add("purchaseItem");
		m_CachedActionNotAllowedList.Add("joinRequestList");
		m_CachedActionNotAllowedList.Add("listMessages");
		m_CachedActionNotAllowedList.Add("warRequestList");
		m_CachedActionNotAllowedList.Add("storeLog");
		m_CachedActionNotAllowedList.Add("checkIn");
		m_CachedActionNotAllowedList.Add("requestLoserPrizeList");
		m_CachedActionNotAllowedList.Add("updateUserOffer");
		m_CachedActionNotAllowedList.Add("requestWhatsNew");
		m_CachedActionNotAllowedList.Add("requestEventData");
		m_CachedActionNotAllowedList.Add("collectEventReward");
		m_CachedActionNotAllowedList.Add("updatePlayerEventScore");
		m_CachedActionNotAllowedList.Add("requestOpponentForRevenge");
		m_CachedActionNotAllowedList.Add("makeClanTroopDonation");
		m_CachedActionNotAllowedList.Add("createClanTroopDonationRequest");
		m_CachedActionNotAllowedList.Add("getPlayerDonationsSave");
		m_CachedActionNotAllowedList.Add("RequestDailyQuests");
		m_CachedActionNotAllowedList.Add("ProcessUpdateQuestProgress");
		m_CachedActionNotAllowedList.Add("ProcessCollectQuestReward");
		m_CachedActionNotAllowedList.Add("session");
		m_CachedActionNotAllowedList.Add("collectReportData");
		m_CachedActionNotAllowedList.Add("testLatency");
		m_CachedActionNotAllowedList.Add("RequestRewardableAdsFreeCrystalReward");
		m_CachedActionNotAllowedList.Add("RequestRewardableAdsAttackBonusReward");
		m_CachedActionNotAllowedList.Add("virtualstore/createNewOrder");

		m_CachedActionNotAllowedList.Add("ProcessCollectOnlineReward");
		m_CachedActionNotAllowedList.Add("ProcessCollectRecruitReward");
		m_CachedActionNotAllowedList.Add("ProcessCollectVeteranReward");
		m_CachedActionNotAllowedList.Add("ProcessCollectPromotionEventReward");
		m_CachedActionNotAllowedList.Add("ProcessCollectReward");
	}

	public void AddCachedActionNotAllowed(string action)
	{
		m_CachedActionNotAllowedList.Add(action);
	}

	/// <summary>
	/// Expects a JSON object mapping an action to an array of actions, each added through
	/// AddClearCachedTrigger. A string that fails to parse is ignored without a log.
	/// </summary>
	public void LoadClearCachedTriggersFromJson(string json)
	{
		JsonObjectHelper joArguments = new JsonObjectHelper(json);
		if(joArguments.IsInitialized())
		{
			Hashtable arguments = joArguments.ToHashtable();
			foreach(string sAction in arguments.Keys)
			{
				ArrayList values = joArguments.ToArray(sAction) ;
				foreach(object value in values)
				{
					AddClearCachedTrigger(sAction,value.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Both names are upper-cased, so triggers match regardless of case, and a repeated pair is
	/// stored once.
	/// </summary>
	public void AddClearCachedTrigger(string sAction , string sToClearAction)
	{
		sAction = sAction.ToUpper();
		sToClearAction = sToClearAction.ToUpper();

		ArrayList lTriggerList ;
		m_ClearCachedTriggersList.TryGetValue(sAction, out lTriggerList);
		if(lTriggerList == null)
		{
			lTriggerList = new ArrayList();
		}
		if(!lTriggerList.Contains(sToClearAction))
		{
			lTriggerList.Add(sToClearAction);
			m_ClearCachedTriggersList[sAction] = lTriggerList;
		}
	}

	/// <summary>
	/// For example, after adding the pair ("donateToClan", "clanInfo"), a call with "DONATETOCLAN"
	/// clears every cached entry whose act upper-cases to CLANINFO.
	/// </summary>
	public void CheckClearCacheTriggers(string sAction)
	{
		sAction = sAction.ToUpper();

		ArrayList lTriggerList ;
		m_ClearCachedTriggersList.TryGetValue(sAction, out lTriggerList);
		if(lTriggerList != null)
		{
			foreach(string sToClearAction in lTriggerList)
			{
				ClearCache(sToClearAction);
			}
		}
	}

	/// <summary>
	/// "all" empties the cache. Otherwise each pass removes the first entry whose act matches
	/// case-insensitively, then recurses until a scan finds none, so every entry for that action is
	/// removed.
	/// </summary>
	public void ClearCache(string act = "all")
	{
		if(act == "all")
		{
			m_CachedRequest.Clear();
		}
		else
		{
			string m_Sig = "none";
			foreach(ResultAction_st cachedAct in m_CachedRequest.Values)
			{
				if(cachedAct.act.ToUpper() == act.ToUpper())
				{
					m_Sig = cachedAct.sig;
					break;
				}
			}
			
			if(m_Sig != "none")
			{
				m_CachedRequest.Remove(m_Sig);
				ClearCache(act);
			}
		}
	}

	/// <summary>
	/// Returns true only for an allowed action with an entry under sig that is at most 60 seconds
	/// old by Time.time. An older entry is removed and false is returned. Because Time.time is
	/// scaled, time spent at time scale 0 does not age entries.
	/// </summary>
	public bool GetCachedRequest(string act, string sig, out ResultAction_st cachedRequest)
	{
		if(m_CachedActionNotAllowedList.Contains(act) || CacheEnabled == false)
		{
			cachedRequest = m_DefaultCachedRequest;
			return false;
		}

		bool bCachedRequest = false;

		if(m_CachedRequest.ContainsKey(sig))
		{
			m_CachedRequest.TryGetValue(sig, out cachedRequest);
			bCachedRequest = true;
			
			if(Time.time - cachedRequest.time > 60.0f)
			{
				m_CachedRequest.Remove(sig);
				bCachedRequest = false;
			}
		}
		else
		{
			cachedRequest = m_DefaultCachedRequest;
		}
		return bCachedRequest;
	}
	
	/// <summary>
	/// An existing entry for the same sig is not replaced, so the first response stays until it
	/// expires or is cleared.
	/// </summary>
	public void RegisterCachedRequest(string sig, int passed, string act, string result, JsonObjectHelper response)
	{
		if(m_CachedActionNotAllowedList.Contains(act) || CacheEnabled == false)
			return;

		ResultAction_st cachedRequest = new ResultAction_st();
		cachedRequest.act = act;
		cachedRequest.passed = passed;
		cachedRequest.result = result;
		cachedRequest.resultJson = response;
		cachedRequest.time = Time.time;
		cachedRequest.sig = sig;
		
		if(!m_CachedRequest.ContainsKey(sig))
		{
			m_CachedRequest.Add(sig, cachedRequest);
		}
		
	}

	#endregion

	#region Communication

	/// <summary>
	/// Requires an "act" key and uses its value as the route; without it, an error is logged and
	/// null is returned.
	/// </summary>
	public WWW CallAction(Dictionary<string, string> param,	WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null) {
		string act = string.Empty;

		if(!param.TryGetValue("act", out act)) {
			Debug.LogError("Action not set");
			return null;
		}
		return this.CallAction(act, param, handler, callback);
	}

	/// <summary>
	/// Wraps the JSON string as the single "param" field of the request.
	/// </summary>
	public WWW CallAction(string route, string jsonparam, WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null)
	{
		Dictionary<string, string> actions = new Dictionary<string,string>();
		
		actions.Add("param", jsonparam);

		return CallAction(route, actions, handler, callback);
	}

	public virtual WWW CallAction(string route, Dictionary<string, string> param, WebServiceScript.ResultHandler handler , WebServiceScript.ResultHandler callback = null)
	{
		//virtual implementation
		return null;
	}

	/// <summary>
	/// Replays a cached response after a short delay measured in scaled time. It stops the action's
	/// timeout first, then calls callback before resultHandler, each only if not null.
	/// </summary>
	protected IEnumerator SimulateRequest(ResultAction_st cachedRequest, WebServiceScript.ResultHandler resultHandler, WebServiceScript.ResultHandler callback)
	{
		yield return new WaitForSeconds(0.1f);

		WebServiceHandler.GetInstance().StopTimeOut(cachedRequest.act);

		if (callback != null)		
		{
			callback(cachedRequest.passed, cachedRequest.act, cachedRequest.result, cachedRequest.resultJson);
		}
		
		if(resultHandler != null)
		{
			resultHandler(cachedRequest.passed, cachedRequest.act, cachedRequest.result, cachedRequest.resultJson);
		}
	}

	/// <summary>
	/// Canonicalises the text before signing by removing spaces and backslashes and sorting the
	/// characters. For example, {"a": 1} becomes {"a":1}, then sorts by char code to ""1:a{}, and
	/// that string is passed to GenerateSignature.
	/// </summary>
	public string GenerateResponseSigned(string sRaw)
	{
		sRaw = sRaw.Replace(" ", string.Empty);
		sRaw = sRaw.Replace("\\", string.Empty);
		
		char[] chars = sRaw.ToCharArray();
		System.Array.Sort(chars);
		sRaw = new string(chars);
		
		string sSig = GenerateSignature(sRaw);
		
		return sSig;
	}

	/// <summary>
	/// Compressed text is expanded first, and only text starting with "{" is parsed. Non-JSON text
	/// returns false with an empty response, and null text returns false with "error".
	/// </summary>
	protected bool ParseResponse(string sWwwText , out string sResponse , out int iPassed ,out JsonObjectHelper pJsonResponse)
	{
		bool bParsed = false;
		
		sResponse = string.Empty;
		pJsonResponse = null;
		
		iPassed = 0;
		
		if(sWwwText != null)
		{
			if (StringCompressionUtility.IsCompressed (sWwwText)) {
				sWwwText = StringCompressionUtility.UnCompress(sWwwText);
			}
			

			if (sWwwText.StartsWith ("{")) {
				sResponse = sWwwText;

				pJsonResponse = new JsonObjectHelper(sResponse);
				
				if(pJsonResponse.IsInitialized())
				{
					// A reply without "passed" gets -1, which counts as neither a pass (1) nor the
					// 0 used for failures.
					iPassed = (int)pJsonResponse.GetInt("passed", -1);
					
					bParsed = true;

					try
					{
						if(pJsonResponse.ContainsKey("sig"))
						{
							string sResponseSig = pJsonResponse.GetString("sig", null);
							
							// The signature is checked over the reply with "sig" removed and
							// re-encoded by MiniJSON, so key order and spacing come from that
							// encoder, not the raw text.
							Hashtable htResponse = pJsonResponse.ToHashtable();
							htResponse.Remove("sig");
							
							string jsonTest = MiniJSON.JsonEncode(htResponse);

							string sSigTest = GenerateResponseSigned(jsonTest);
							
							if(sResponseSig != sSigTest)
							{
								Debug.LogWarning("Signed Response is invalid");
								
								// A bad signature still reports parsed as true, with passed forced
								// to 0 and this marker as the response.
								sResponse = "RESPONSE_NOT_SIGNED";
								iPassed = 0;
								bParsed = true;
							}
						}
						
						// A missing or non-numeric "time" makes int.Parse throw, and the catch
						// then overrides any earlier outcome, including a bad signature, with
						// ERROR_PARSING_TIME and parsed false.
						int iTime = int.Parse(pJsonResponse.GetString("time", null));
						DorvenexUtility.SetServerTime(UtilityScript.GetUnixDate(iTime).Ticks);
					}
					catch
					{
						bParsed = false;
						
						sResponse = "ERROR_PARSING_TIME";
						iPassed = 0;
					}
				}
			}


		} else {
			sResponse = "error";
		}
		
		return bParsed;
	}
	
	/// <summary>
	/// A transport error returns false with the error text as the response; otherwise the body goes
	/// to the string overload.
	/// </summary>
	protected bool ParseResponse(WWW www, out string sResponse , out int iPassed ,out JsonObjectHelper pJsonResponse)
	{
		bool bParsed = false;
		
		sResponse = string.Empty;
		pJsonResponse = null;

		iPassed = 0;
		
		if(www.error == null)
		{
			string sWwwText = www.text;

			bParsed = ParseResponse(sWwwText , out sResponse , out iPassed , out pJsonResponse);
		}
		else
		{
			sResponse = www.error;
		}
		
		return bParsed;
	}

	/// <summary>
	/// Names actions kept in m_ActionFailureToleranceList; this class only fills the list and never
	/// reads it.
	/// </summary>
	protected void InitFailureToleranceList()
	{
		m_ActionFailureToleranceList.Add("updateAttackLog");
		m_ActionFailureToleranceList.Add("sendInstalledApplications");
		m_ActionFailureToleranceList.Add("storeLog");
		m_ActionFailureToleranceList.Add("informAboutPowerupDrop");
		m_ActionFailureToleranceList.Add("informAboutPowerupPickup");
		m_ActionFailureToleranceList.Add("collectReportData");
	}
	
	/// <summary>
	/// Takes either the literal "all" or a JSON array of action names. Entries are appended, so
	/// repeated calls accumulate, and IsMonitored treats an "all" entry as matching every action.
	/// </summary>
	public void InitMonitoredActionsFromJson(string json_actions)
	{
		string strData = json_actions;

		if(strData == "all")
		{
			m_MonitoredActionList.Add("all");
		}
		else
		{
			JsonObjectHelper jData = new JsonObjectHelper(strData);
			if(jData.IsInitialized())
			{
				ArrayList actions = jData.ToArray();
				
				foreach(string action in actions)
				{
					m_MonitoredActionList.Add(action.ToString()); 
				}
			}
			else
			{
				Debug.LogError("InitMonitoredActions error: " + json_actions);
			}
		}
	}
	
    protected bool IsMonitored(string act)
	{
		if(m_MonitoredActionList.Contains("all"))
		{
			return true;
		}
		
		if(m_MonitoredActionList.Contains(act))
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same format and accumulation as the monitored list; an "all" entry makes every action
	/// invisible.
	/// </summary>
	public void InitInvisibleActionsFromJson(string json_actions)
	{
		string strData = json_actions;
		
		if(strData == "all")
		{
			m_lInvisibleActions.Add("all");
		}
		else
		{
			JsonObjectHelper jData = new JsonObjectHelper(strData);
			if(jData.IsInitialized())
			{
				ArrayList actions = jData.ToArray();
				
				foreach(string action in actions)
				{
					m_lInvisibleActions.Add(action.ToString()); 
				}
			}
			else
			{
				Debug.LogError("InitMonitoredActions error: " + json_actions);
			}
		}
	}
	
	public bool IsActionInvisible(string act)
	{
		if(m_lInvisibleActions.Contains("all"))
		{
			return true;
		}
		
		if(m_lInvisibleActions.Contains(act))
		{
			return true;
		}
		
		return false;
	}

	public void LockRestart()
	{
		m_iRestartLockCount ++;
	}

	/// <summary>
	/// Clamped at zero, so extra unlocks cannot let later locks be cancelled in advance.
	/// </summary>
	public void UnlockRestart()
	{
		m_iRestartLockCount = Mathf.Max(m_iRestartLockCount - 1 , 0);
	}

	public bool IsRestartLocked()
	{
		return (m_iRestartLockCount > 0);
	}
	
	#endregion
	
	#region Virtual Methods
	
	protected virtual void Retry(string action, object obj = null)
	{
		//virtual implementation
	}
	
	/// <summary>
	/// Returns true when the error was handled, and false when no settings were loaded or the
	/// chosen mode has no delegate to show. Actions without an entry default to AUTO_RETRY.
	/// </summary>
	protected virtual bool OnRequestError(string action, object obj = null)
	{
		if(m_lConectionErrorSettings == null)
		{
			return false;
		}
		
		ConectionErrorSetting eError = ConectionErrorSetting.AUTO_RETRY;
		
		if(m_lConectionErrorSettings.ContainsKey(action))
		{
			eError = m_lConectionErrorSettings[action];
		}
		
		if(eError == ConectionErrorSetting.ASK_RETRY)
		{
			if(m_ShowRetryDel != null)
			{
				m_iErrorCount ++;
				m_ShowRetryDel.Invoke(obj);
				return true;
			}
		}
		else if(eError == ConectionErrorSetting.AUTO_RETRY)
		{
			int iRetryCount = 0;
			
			if(m_lRetryCounter.ContainsKey(action))
			{
				iRetryCount = m_lRetryCounter[action];
			}
			
			iRetryCount++;
			
			// For example, with MaxRetryCount 3, the first three errors for an action call Retry.
			// The fourth resets the counter and shows the reload prompt, or restarts if no
			// delegate is set. Only the ASK_RETRY and exhausted AUTO_RETRY paths add to
			// m_iErrorCount.
			if(iRetryCount <= MaxRetryCount)
			{
				m_lRetryCounter[action] = iRetryCount;
				
				Retry(action, obj);
			}
			else
			{
				m_lRetryCounter[action] = 0;
				
				m_iErrorCount++;
				if(m_ShowReloadDel != null)
				{
					m_ShowReloadDel.Invoke(obj);
				}
				else
				{
					RestartApplication();
				}
			}
			
			return true;
		}
		else if(eError == ConectionErrorSetting.ASK_RELOAD)
		{
			if(m_ShowReloadDel != null)
			{
				m_ShowReloadDel.Invoke(obj);
				return true;
			}
		}
		else if(eError == ConectionErrorSetting.RELOAD)
		{
			RestartApplication();
			return true;
		}
	
		return false;
	}

	protected void Log(string s)
	{
		if(!m_bDebug) return;
		Debug.Log(s);
	}
	
	protected void LogWarning(string s)
	{
		if(!m_bDebug) return;
		Debug.LogWarning(s);
	}
	
	protected void LogError(string s)
	{
		if(!m_bDebug) return;
		Debug.LogError(s);
	}
	
	/// <summary>
	/// Each new sample is averaged with the running value, so older samples lose half their weight
	/// each time. For example, 0.4, then 0.8, then 1.0 gives 0.4, 0.6, 0.8. A value of 0 is treated
	/// as no data yet.
	/// </summary>
	protected void LogRequestTime(float fTime)
	{
		if(m_fAvarageRequestTime > 0)
		{
			m_fAvarageRequestTime = (m_fAvarageRequestTime + fTime) / 2;
		}
		else
		{
			m_fAvarageRequestTime = fTime;
		}
	}
	
	#endregion
	
}

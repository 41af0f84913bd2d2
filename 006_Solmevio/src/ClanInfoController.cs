/*
 * Keeps one shared, lazily created record of the player's clan and its war state, filled from
 * server replies and read by menus and popups. Each Request or Load method stores at most one
 * caller callback in a field and passes a private handler to WebServiceHandler. That handler
 * parses the reply into the fields, calls the stored callback once and clears it. The clan info
 * reply also sets permissions, updates the management menu and asks for the league rank. A running
 * war drives a timer: CheckWarEnd goes through RequestWarInfo and OnGetWarInfo to OnCheckWarEnd,
 * which compares the reply's war state with the one saved in PlayerPrefs to decide which popups to
 * show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class ClanInfoController
{
    /// <summary>
    /// Client-side war phases. StringToWarState maps the server's "WAR_PREPARE" string to PRE_WAR.
    /// Unknown or missing strings map to NO_WAR.
    /// </summary>
    public enum WarState_e
    {
        NO_WAR = 0,
        WAR_ACTIVE = 1,
        WAR_RESULT = 2,
        PRE_WAR = 3
    }
    
    /// <summary>
    /// Built by SetWarRequestsSendersAndReceivers from the latest war request list. They stay null
    /// until the first successful LoadWarRequests reply.
    /// </summary>
    private List<int> m_lWarRequestSenders;
    private List<int> m_lWarRequestReceivers;
    
    // Delegates
    private WebServiceScript.ResultHandler m_delOnGetClanInfoFinish;
    /// <summary>
    /// Each slot holds one pending caller callback. A new request of the same kind overwrites it
    /// before the reply arrives, so only the most recent caller is notified. The handler clears the
    /// slot after calling it.
    /// </summary>
    private WebServiceScript.ResultHandler m_delOnMembersDownloadFinish;
    private WebServiceScript.ResultHandler m_delOnWarInfoFinish;
    private WebServiceScript.ResultHandler m_delOnWarRequestFinish;
    
    // Fields
    private int m_iJoinType;
    
    private int m_iClanId;
    private int m_iClanFunds;
    private int m_iWarId;
    private int m_iLeaderId;
    private int m_iWarResultTimeLeft;
    private int m_iWarEndTimeLeft;
    private int m_iClanDonationTargetId;
    private int m_iLeagueLevel;
    private int m_iClanPoints;
    private int m_iEnemyPoints;
    /// <summary>
    /// Time left reported by the war tab reply in the WAR_RESULT or WAR_PREPARE states, exposed as
    /// WarCooldownTime. An active war's end time is kept in m_iWarEndTimeLeft instead.
    /// </summary>
    private long m_iWarTimer;
    private bool m_bIsClanLeader;
    private bool m_bInitialized;
    private bool m_bWinner;
    private bool m_bHasWarEnded;
    private bool m_bIsWarParticipant;
    private int m_iMembersAmount;
    private long m_iClanCooldown;
    
    /// <summary>
    /// Set both from the clan info reply and from the war tab reply, whichever arrived last.
    /// </summary>
    private ClanInfoController.WarState_e m_eCurrentWarState;

    private List<Hashtable> m_pMembersList = new List<Hashtable>();
    private List<Hashtable> m_pWarReportsList = new List<Hashtable>();
    private List<Hashtable> m_pCachedWarRequests = new List<Hashtable>();

    /// <summary>
    /// Maps a member name to its rank so GetMemberPatent avoids scanning the member list again. It
    /// is emptied each time a new member list is downloaded. The 50 is only the starting capacity.
    /// </summary>
    protected readonly Dictionary<string, Defs.CLAN_PATENTS> m_dPatentCache = new Dictionary<string, Defs.CLAN_PATENTS>(50);

    private string m_sName = string.Empty;
    private string m_sDescription = string.Empty;
    private string m_sWarTargetName = string.Empty;
    private string m_sWarTargetBadgePath = string.Empty;
    private string m_sClanBadgePath = string.Empty;
    /// <summary>
    /// -1 stands for no war opponent. It is used by the initializer, by ClearInfo and by
    /// OnGetWarInfo when there is no war.
    /// </summary>
    private int m_iWarTargetId = -1;
    private int m_iClanSugar = -1;
    private int m_iClanMinSugar = -1;
    
    private static ClanInfoController m_pInstance;

    private int m_iPlayerClanRole = -1;
    /// <summary>
    /// Starts at 5, which IsMaxCaptainsReached already treats as full. The clan info reply assigns
    /// it directly, bypassing the clamp in the CaptainCount setter.
    /// </summary>
    private int m_iCaptainCount = 5;

    public ClanInfoController()
    {
    }
    
    /// <summary>
    /// Created on first access. After ClearInstance, the next access builds a fresh object with
    /// default field values.
    /// </summary>
    public static ClanInfoController Instance
    {
        get
        {
            if (ClanInfoController.m_pInstance == null)
            {
                ClanInfoController.m_pInstance = new ClanInfoController();
            }
            return ClanInfoController.m_pInstance;
        }
    }
    
    public static void ClearInstance()
    {
        m_pInstance = null;
    }

    /// <summary>
    /// Copies caller-supplied clan basics without contacting the server. Funds, sugar, war fields
    /// and the badge path keep their previous values.
    /// </summary>
    public void SetInfo(
        int iClanId,
        int iJoinType,
        int iMinSugar,
        string sClanName,
        string sClanDetails,
        bool bIsClanLeader,
        int iClanLeaderId,
        int iLeagueLevel,
        string sClanLogoPath
        )
    {
        m_iClanId = iClanId;
        m_iJoinType = iJoinType;
        m_iClanMinSugar = iMinSugar;
        m_sName = sClanName;
        m_sDescription = sClanDetails;
        m_bIsClanLeader = bIsClanLeader;
        m_iLeaderId = iClanLeaderId;
        m_iLeagueLevel = iLeagueLevel;
    }

    public string ClanName
    {
        get { return m_sName; }
        set { m_sName = value; }
    }

    public string ClanDescription
    {
        get { return m_sDescription; }
        set { m_sDescription = value; }
    }

    public int ClanId
    {
        get { return m_iClanId; }
    }

    public int ClanSugar
    {
        get { return m_iClanSugar; }
    }

    public int ClanRequiredSugar
    {
        get { return m_iClanMinSugar; }
        set { m_iClanMinSugar = value; }
    }

    public int ClanJoinType
    {
        get { return m_iJoinType; }
        set { m_iJoinType = value; }
    }

    public int ClanWarTargetId
    {
        get { return m_iWarTargetId; }
        set { m_iWarTargetId = value; }
    }

    public int ClanWarId
    {
        get { return m_iWarId; }
        set { m_iWarId = value; }
    }

    public int ClanFunds
    {
        get { return m_iClanFunds; }
    }

    public string ClanBadgePath
    {
        get { return m_sClanBadgePath; }
        set { m_sClanBadgePath = value; }
    }

    public bool IsInitialized
    {
        get { return m_bInitialized; }
    }

    /// <summary>
    /// The setter changes only the cached value and sends nothing to the server.
    /// </summary>
    public WarState_e WarState
    {
        get { return m_eCurrentWarState; }
        set { m_eCurrentWarState = value; }
    }

    /// <summary>
    /// True for every state except NO_WAR, including the preparation and result phases.
    /// </summary>
    public bool HasWar()
    {
        return WarState == WarState_e.PRE_WAR || WarState == WarState_e.WAR_ACTIVE || WarState == WarState_e.WAR_RESULT;
    }
    
    public int LeagueLevel
    {
        get { return m_iLeagueLevel; }
        set { m_iLeagueLevel = value; }
    }

    /// <summary>
    /// A clan is ready when its league exists, its funds reach the league's MaxPool and it has the
    /// minimum member count from server defs. During the WARLORD event the fund target is divided
    /// by the blitz multiplier using integer division. For example, a MaxPool of 1000 and a
    /// multiplier of 3 need 333 funds. The member requirement is the same in both branches.
    /// </summary>
    public bool WarReady
    {
        get
        {
            LeagueData leagueData = GameDataReader.GetLeagueData(this.m_iLeagueLevel);
            if (SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() != GameEventsManager.EVENT_TYPE.WARLORD)
            {
                return leagueData != null && this.m_iClanFunds >= leagueData.MaxPool && this.MembersAmount >= WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers();
            }
            return leagueData != null && this.m_iClanFunds >= leagueData.MaxPool / WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzEventDonationMult() && this.MembersAmount >= WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers();
        }
    }

    public int EnemyPoints
    {
        get { return m_iEnemyPoints; }
    }

    public int ClanPoints
    {
        get { return m_iClanPoints; }
    }

    /// <summary>
    /// Returns the active war's remaining time as last read from a WAR_ACTIVE reply. The value is
    /// not cleared when the war ends.
    /// </summary>
    public long WarTimer
    {
        get { return m_iWarEndTimeLeft; }
    }

    public bool WarParticipant
    {
        get { return m_bIsWarParticipant; }
    }

    public long WarCooldownTime
    {
        get { return m_iWarTimer; }
    }

    public int PlayerClanRole
    {
        get { return m_iPlayerClanRole; }
    }

    /// <summary>
    /// Values above 5 are clamped to 5. Lower values, including negatives, are stored as given.
    /// </summary>
    public int CaptainCount
    {
        get { return m_iCaptainCount; }
        set
        {
            m_iCaptainCount = value;
            if (m_iCaptainCount > 5)
                m_iCaptainCount = 5;
        }
    }

    public int MembersAmount
    {
        get { return m_iMembersAmount; }
        set { m_iMembersAmount = value; }
    }

    public string WarTargetName
    {
        get { return m_sWarTargetName; }
    }

    public string WarTargetBadgePath
    {
        get { return m_sWarTargetBadgePath; }
    }

    public long ClanCooldown
    {
        get { return m_iClanCooldown; }
        set { m_iClanCooldown = value; }
    }

    public void RequestJoinClan(int id, WebServiceScript.ResultHandler delOnJoinResponse)
    {
        WebServiceHandler.GetInstance().JoinClan(id, delOnJoinResponse);
    }

    /// <summary>
    /// The reply goes to OnGetClanInfoFinish, which fills this object before invoking delCallback.
    /// </summary>
    public void RequestClanInfo(int id, WebServiceScript.ResultHandler delCallback)
    {
        m_delOnGetClanInfoFinish = delCallback;
        WebServiceHandler.GetInstance().RequestClanInfo(id, 0, OnGetClanInfoFinish);
    }
    
    public void RequestLeaveClan(int id, WebServiceScript.ResultHandler delCallback)
    {
        WebServiceHandler.GetInstance().LeaveClan(id, delCallback);
    }

    /// <summary>
    /// Kicks from the clan held by the singleton, not from a clan passed in by the caller.
    /// </summary>
    public void RequestKickMember(int iPlayerId, WebServiceScript.ResultHandler delCallback)
    {
        int id = Instance.ClanId;
        WebServiceHandler.GetInstance().KickOutClan(id, iPlayerId, delCallback);
    }

    public void RequestClanBankInfo(WebServiceScript.ResultHandler delCallback)
    {
        WebServiceHandler.GetInstance().RequestClanBankInfo(delCallback);
    }
    
    /// <summary>
    /// The reply is handled by OnGetWarInfo, which also runs the war end checks in OnCheckWarEnd.
    /// </summary>
    public void RequestWarInfo(WebServiceScript.ResultHandler delCallback)
    {
        m_delOnWarInfoFinish = delCallback;

        WebServiceHandler.GetInstance().RequestWarTabInfo(OnGetWarInfo);
    }

    /// <summary>
    /// On success, OnGetMembersInfoFinish replaces the cached member list and member count before
    /// delCallback runs.
    /// </summary>
    public void RequestMembersInfo(int id, WebServiceScript.ResultHandler delCallback)
    {
        m_delOnMembersDownloadFinish = delCallback;

        WebServiceHandler.GetInstance().RequestClanMembers(id, OnGetMembersInfoFinish);
    }
    
    public void RequestPendingClanJoin(int id, WebServiceScript.ResultHandler delCallback)
    {
        WebServiceHandler.GetInstance().RequestJoinRequestList(id, delCallback);
    }

    /// <summary>
    /// Accept and reject use the same server call. The second argument 1 accepts and 0 rejects.
    /// </summary>
    public void AcceptClanJoinRequest(int iRequestId, WebServiceScript.ResultHandler delOnAccept)
    {
        WebServiceHandler.GetInstance().AcceptJoinRequest(iRequestId, 1, delOnAccept);
    }

    public void RejectClanJoinRequest(int iRequestId, WebServiceScript.ResultHandler delOnReject)
    {
        WebServiceHandler.GetInstance().AcceptJoinRequest(iRequestId, 0, delOnReject);
    }


    /// <summary>
    /// Handles the clan info reply: copies the clan fields, sets permissions from the player's
    /// role, updates the menu and notifications, then asks for the league ranking. It is called on
    /// failure too, because the callback is passed to the server without a check on passed. On
    /// failure it only calls the caller back and keeps the previous clan fields.
    /// </summary>
    private void OnGetClanInfoFinish(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // On failure the caller still gets the reply so it can react, but initialization,
        // permissions and the menu are left as they were.
        if (passed == 0)
        {
            if (m_delOnGetClanInfoFinish != null)
            {
                m_delOnGetClanInfoFinish(passed, act, result, resultJson);
                m_delOnGetClanInfoFinish = null;
            }

            return;
        }
        // Marks the controller as filled even if later keys are missing from the reply.
        m_bInitialized = true;
        JsonObjectHelper helper = new JsonObjectHelper(result);
        JsonObjectHelper jsonClan = new JsonObjectHelper(helper.GetString("clan"));

        m_sDescription = jsonClan.GetString("description");
        m_sName = jsonClan.GetString("name");
        // A missing war_clan_id or active_war key becomes -1, meaning no war target or no war.
        m_iWarTargetId = jsonClan.GetInt("war_clan_id", -1);
        m_sWarTargetName = jsonClan.GetString("war_clan_name");
        m_iClanId = jsonClan.GetInt("id");
        m_iClanSugar = jsonClan.GetInt("total_trophies");
        m_iClanMinSugar = jsonClan.GetInt("required_trophy");
        m_iClanFunds = jsonClan.GetInt("current_balance");
        m_iWarId = jsonClan.GetInt("active_war", -1);
        m_sClanBadgePath = jsonClan.GetString("logo_path");
        m_iJoinType = jsonClan.GetInt("join_type");

        m_iLeagueLevel = jsonClan.GetInt("league_level");

        m_bIsWarParticipant = jsonClan.GetBool("is_war_participant", false);

        // The player's role sets the permissions below, and those permissions decide whether the
        // clan notification can show.
        m_iPlayerClanRole = jsonClan.GetInt("pl_role");
        m_iCaptainCount = jsonClan.GetInt("cp_cnt");

        ClanPermissionsController.Instance.SetPermissions(DorvenexUtility.ConvertValueToPatent(m_iPlayerClanRole));

        var state = jsonClan.GetString("war_state");

        // The "time_left" key is read into a different field for each state. A state other than
        // these two leaves both timers unchanged.
        if (state == "WAR_ACTIVE")
        {
            m_iWarEndTimeLeft = jsonClan.GetInt("time_left");
            EventsHelper.OnWarJoined(m_iWarId);
        }
        else if (state == "WAR_RESULT")
            m_iWarResultTimeLeft = jsonClan.GetInt("time_left");

        // The state string is converted after the timers are read. "WAR_PREPARE" becomes PRE_WAR.
        m_eCurrentWarState = StringToWarState(state);


        JsonObjectHelper jLeader = new JsonObjectHelper(jsonClan.GetHastable("leader"));

        // m_bIsClanLeader is only ever set to true here. It goes back to false only through
        // ClearInfo, so a player who loses leadership keeps the flag until then.
        if (jLeader.GetInt("id") == Player.GetInstance().GetData().GetId())
        {
            m_bIsClanLeader = true;
        }

        m_iLeaderId = jLeader.GetInt("id");

        m_sWarTargetBadgePath = jsonClan.GetString("war_clan_logo");

        // The caller is notified before the menu is updated and before the league rank request, so
        // the rank may not be known yet when the callback runs.
        if(m_delOnGetClanInfoFinish != null)
        {
            m_delOnGetClanInfoFinish(passed, act, result, resultJson);
            m_delOnGetClanInfoFinish = null;
        }
        
        // Menu updates are skipped when the management menu panel does not exist. The league rank
        // request below still runs.
        ManagementMenu menu = PanelControllerBase.GetPanel<ManagementMenu>();
        
        if (menu != null)
        {
            // Clan notification
            bool bShowClanNotification = false;

            // Missing count keys default to -1, so they count as no pending requests.
            if (jsonClan.GetInt("join_request_count", -1) > 0 || jsonClan.GetInt("war_request", -1) > 0)
            {
                long lastDate;
                
                // The key holds the server time of the last shown notification, per player. If it
                // is missing or not a number, the else branch stores the current time and shows
                // the notification.
                if (long.TryParse(PlayerPrefs.GetString("ClanNotifications" + Player.GetInstance().GetData().GetId()), out lastDate))
                {
                    // Both stored values are read as DateTime ticks, so the three-hour window is
                    // measured in server time.
                    DateTime lastNotif = new DateTime(DorvenexUtility.GetServerTime());
                    DateTime pastNotif = new DateTime(lastDate);

                    // Example: a notification saved at time T and a server time of T+4h give res >
                    // 0, so it resets and shows again. At T+2h it shows only if the player has not
                    // visited the clan since.
                    int res = DateTime.Compare(lastNotif, pastNotif.AddHours(3));

                    if (res >= 0)
                    {
                        PlayerPrefs.SetString("ClanNotifications" + Player.GetInstance().GetData().GetId(), DorvenexUtility.GetServerTime().ToString());
                        PlayerPrefsX.SetBool("PlayerVisitedClan" + Player.GetInstance().GetData().GetId(), false);
                        
                        bShowClanNotification = true;
                    }
                    else if(!PlayerPrefsX.GetBool("PlayerVisitedClan" + Player.GetInstance().GetData().GetId()))
                    {
                        bShowClanNotification = true;
                    }
                    else
                    {
                        bShowClanNotification = false;
                    }
                }
                else
                {
                    PlayerPrefs.SetString("ClanNotifications" + Player.GetInstance().GetData().GetId(), DorvenexUtility.GetServerTime().ToString());
                    PlayerPrefsX.SetBool("PlayerVisitedClan" + Player.GetInstance().GetData().GetId(), false);
                    
                    bShowClanNotification = true;
                }
            }

            // The throttle is not enough on its own. The notification shows only if the player's
            // permissions cover the kind of request waiting, either war requests or join requests.
            if (bShowClanNotification &&
                (ClanPermissionsController.Instance.CanManageWarRequests && jsonClan.GetInt("war_request", -1) > 0 ||
                 ClanPermissionsController.Instance.CanAcceptToClan && jsonClan.GetInt("join_request_count", -1) > 0))
            {
                menu.SetClanNotificationVisible(true);
            }
            else
            {
                menu.SetClanNotificationVisible(false);
            }
            
            // During an active war the shield purchase is disabled. The war timer starts only for
            // a positive remaining time, and CheckWarEnd runs when it finishes.
            if (state == "WAR_ACTIVE")
            {
                menu.SetBuyShieldBtnEnable(false);

                menu.SetClanButton(true);

                if (m_iWarEndTimeLeft > 0)
                {
                    menu.StartClanWarTimer(m_iWarEndTimeLeft, CheckWarEnd);
                }
            }
            else
            {
                menu.SetBuyShieldBtnEnable(true);

                menu.SetClanButton(false);
            }
        }

        // The rank request always asks for the clan's current league level. Its reply only updates
        // EventsHelper.m_iClanRank.
        WebServiceHandler.GetInstance().RequestClanLeague(ClanId, m_iLeagueLevel, 1, 0, OnGetClanRankInfos);
    }

    /// <summary>
    /// Searches the league list for this clan's id and stores its rank. If the clan is not listed,
    /// the previous rank is kept.
    /// </summary>
    private void OnGetClanRankInfos(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if(passed == 0)
        {
            return;
        }

        Hashtable clansDatas = resultJson.GetHastable("result");

        ArrayList clanDatasArray = clansDatas["league_data"] as ArrayList;

        List<LeagueClanDatas> league_dataDatas = new List<LeagueClanDatas>();

        foreach (Hashtable fData in clanDatasArray)
        {
            league_dataDatas.Add(new LeagueClanDatas(fData));
        }

        // Duplicate entries for the same clan leave the rank of the last matching entry.
        for(int i = 0; i < league_dataDatas.Count; i++)
        {
            if(league_dataDatas[i].ClanID == ClanId)
            {
                EventsHelper.m_iClanRank = league_dataDatas[i].Rank;
            }
        }
    }

    /// <summary>
    /// On failure it returns without calling the stored callback, which then stays in place until
    /// the next RequestMembersInfo replaces it.
    /// </summary>
    private void OnGetMembersInfoFinish(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            return;
        }
        
        m_bInitialized = true;
        
        List<Hashtable> members = new List<Hashtable>();
        
        JsonObjectHelper membersHash = new JsonObjectHelper(resultJson.GetString("result"));
        
        ArrayList membersArray = membersHash.ToArray();

        foreach (Hashtable member in membersArray)
        {            
            Hashtable _member = member;

            members.Add(_member);
        }
        
        // The list is cleared and refilled, not merged, so it always mirrors the latest reply.
        m_pMembersList.Clear();
        m_pMembersList.AddRange(members);

        m_iMembersAmount = m_pMembersList.Count;

        // Roles may have changed, so names cached by GetMemberPatent are dropped and will be
        // looked up again in the new list.
        m_dPatentCache.Clear();

        if (m_delOnMembersDownloadFinish != null)
        {
            m_delOnMembersDownloadFinish(passed, act, result, resultJson);
            m_delOnMembersDownloadFinish = null;
        }
    }
    
    /// <summary>
    /// Refreshes the cached war fields from the war tab reply, notifies the caller, and then checks
    /// for war start and end popups.
    /// </summary>
    private void OnGetWarInfo(int passed, string act, string result, JsonObjectHelper resultJson)
    {        
        if (passed == 0)
        {
            return;
        }
        
        JsonObjectHelper warData = new JsonObjectHelper(resultJson.GetHastable("result"));

        // An unknown state string maps to NO_WAR and goes to the else branch, which clears the war
        // id, target id and target name.
        m_eCurrentWarState = StringToWarState(warData.GetString("state"));

        if (m_eCurrentWarState != WarState_e.NO_WAR)
        {
            m_iWarId = warData.GetInt("war_id", -1);
            m_iWarTargetId =  warData.GetInt("enemy_clan_id", -1);
            m_sWarTargetName = warData.GetString("enemy_clan_name");
            m_iEnemyPoints = warData.GetInt("enemy_clan_points", -1);
            m_iClanPoints = warData.GetInt("clan_points", -1);
            
            // The same key fills the timer for both phases. In WAR_ACTIVE the timer is left as it
            // was, because OnCheckWarEnd reads the active time into m_iWarEndTimeLeft.
            if (warData.GetString("state") == "WAR_RESULT")
            {
                m_iWarTimer = warData.GetLong("time_left");
            }
            else if (warData.GetString("state") == "WAR_PREPARE")
            {
                m_iWarTimer = warData.GetLong("time_left");
            }
        }
        else
        {
            m_iWarId = -1;
            m_iWarTargetId = -1;
            m_sWarTargetName = String.Empty;
        }
        
        // The caller runs before the popup checks. CheckWarEnd passes null, so in that case only
        // the checks run.
        if(m_delOnWarInfoFinish != null)
        {
            m_delOnWarInfoFinish(passed, act, result, resultJson);
            m_delOnWarInfoFinish = null;
        }

        // Reached only on success, because the failure path returned at the top.
        OnCheckWarEnd(passed, act, result, resultJson);
    }
    
    /// <summary>
    /// Returns a new array on each call. The member Hashtables themselves are shared with the
    /// cache, so edits to them change the cached data.
    /// </summary>
    public Hashtable[] GetMembersList()
    {
        if (m_pMembersList != null)
        {
            return m_pMembersList.ToArray();
        }
        
        return null;
    }

    /// <summary>
    /// The request body always sends "clan_limit" as "none". Name, description and join type are
    /// cached locally before the server answers, so they show the new values even if creation
    /// fails.
    /// </summary>
    public void CreateClan(string sClanName, string sClanDescription, int iJoinType, int iRequiredSugar, int iClanLimit, string sLogoPath, WebServiceScript.ResultHandler delResponseCallback)
    {
        Hashtable createData = new Hashtable();
        createData.Add("name", sClanName);
        createData.Add("description", sClanDescription);
        createData.Add("join_type", iJoinType);
        createData.Add("required_trophy", iRequiredSugar);
        createData.Add("clan_limit", "none");
        createData.Add("logo_path", sLogoPath);
        
        m_iJoinType = iJoinType;
        m_sDescription = sClanDescription;
        m_sName = sClanName;
  
        WebServiceHandler.GetInstance().CreateClan(MiniJSON.JsonEncode(createData), delResponseCallback);
    }
    
    /// <summary>
    /// Like CreateClan, it updates the local name, description and join type before the server
    /// responds. Required sugar and the logo path stay unchanged here until the next clan info
    /// reply.
    /// </summary>
    public void UpdateClanInfo(string sClanName, string sClanDescription, int iJoinType, int iRequiredSugar, string sLogoPath, WebServiceScript.ResultHandler delOnResponseCallback)
    {
        Hashtable updateData = new Hashtable();
        updateData.Add("name", sClanName);
        updateData.Add("description", sClanDescription);
        updateData.Add("join_type", iJoinType);
        updateData.Add("required_trophy", iRequiredSugar);
        updateData.Add("clan_limit", "none");
        updateData.Add("logo_path", sLogoPath);
        
        m_iJoinType = iJoinType;
        m_sDescription = sClanDescription;
        m_sName = sClanName;

        WebServiceHandler.GetInstance().UpdateClan(MiniJSON.JsonEncode(updateData), delOnResponseCallback);
    }

    /// <summary>
    /// Resets identity and role fields so that HasClan returns false. War state, points, funds, the
    /// member list, the patent cache and the war request lists keep their previous contents.
    /// </summary>
    public void ClearInfo()
    {
        m_sName = string.Empty;
        m_sDescription = string.Empty;
        m_sWarTargetName = string.Empty;
        m_sClanBadgePath = string.Empty;
        m_iJoinType = 0;
        m_iWarTargetId = -1;
        m_iClanId = -1;
        m_bIsClanLeader = false;
        m_bInitialized = false;
        m_iLeaderId = -1;
        m_iLeagueLevel = -1;
        m_iClanSugar = -1;
        m_iEnemyPoints = -1;
        m_iJoinType = -1;
        m_iMembersAmount = -1;
        m_iPlayerClanRole = -1;
        m_iWarId = -1;
        m_iWarTimer = -1;
        m_iCaptainCount = -1;
    }

    /// <summary>
    /// Compares against the cached leader id, which stays -1 after ClearInfo, so no player id above
    /// -1 matches then.
    /// </summary>
    public bool IsClanLeader(int iPlayerId)
    {
        return m_iLeaderId == iPlayerId;
    }
    
    private void OnWarEndTimeOut()
    {
    }
    
    /// <summary>
    /// Records joining a clan: the achievement, the player's clan id, this controller's id, the
    /// chat room when a chat instance exists, the trigger event and then the analytics event.
    /// </summary>
    public void OnEnterClan(int iClanId)
    {
        AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.CLAN_JOINED, 1, false);
        
        Player.GetInstance().GetData().SetClanId(iClanId);
        m_iClanId = iClanId;

        if ( InGameChat.GetInstance() != null) 
        {	
            InGameChat.GetInstance().JoinClanRoom(
				ClanChatSystemMessagesController.Instance.SendJoinedMessage
			);
        }

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnJoinClan);

        // The clan name comes from the player's data, which is not updated in this method.
        EventsHelper.OnJoinClan(Player.GetInstance().GetData().GetClanName(), iClanId);
    }

    /// <summary>
    /// Used as the war timer's callback. Passing null means only OnCheckWarEnd acts on the reply.
    /// </summary>
    public void CheckWarEnd()
    {
        RequestWarInfo(null);
    }
    
    /// <summary>
    /// Detects state transitions by comparing the reply with the state last saved for this player.
    /// The result popup shows once, when the state first becomes WAR_RESULT, and not again on later
    /// checks.
    /// </summary>
    private void OnCheckWarEnd(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        JsonObjectHelper warData = new JsonObjectHelper(resultJson.GetHastable("result"));
        ManagementMenu menu = PanelControllerBase.GetPanel<ManagementMenu>();

        if(warData.GetString("state") != PlayerPrefs.GetString("last_war_state" + Player.GetInstance().GetData().GetId()) &&
            warData.GetString("state") == "WAR_RESULT")
        {
            // Any result other than "WINNER" is treated as a defeat.
            bool bWon = warData.GetString("war_result") == "WINNER";

            if (bWon)
            {
                WarWinPopup popup = UIPopupManager.GetPopup<WarWinPopup>(false);
                popup.SetClanName(warData.GetString("clan_name"));
                popup.Queue(OnOpenWarPopup, 0);
                popup.SetEventPointsAmount(warData.GetInt("event_score"));
            }
            else
            {
                WarDefeatPopup popup = UIPopupManager.GetPopup<WarDefeatPopup>(false);
                popup.Queue(OnOpenWarPopup, 0);
                popup.SetEventPoints(warData.GetInt("event_score"));
            }

            if (menu != null)
            {
                menu.SetClanButton(false);
            }
        }

        // Each active check restarts the menu timer with the latest remaining time, without the
        // positive check used in OnGetClanInfoFinish.
        if(warData.GetString("state") == "WAR_ACTIVE")
        {
            m_iWarEndTimeLeft = warData.GetInt("time_left");
            if (menu != null)
            {
                menu.StartClanWarTimer(m_iWarEndTimeLeft, CheckWarEnd);
            }

            // This flag is shared by all players on the device. It shows the war start popup once
            // per active war, and the else branch rearms it once the war is no longer active.
            if (!PlayerPrefsX.GetBool("HasShownWarInfoPopup"))
            {
                ClanWarStartInfoPopup popup = UIPopupManager.GetPopup<ClanWarStartInfoPopup>(false);

                if (popup != null)
                {
                    popup.Queue(warData.GetString("clan_name"), warData.GetString("enemy_clan_name"), warData.GetString("clan_path"), warData.GetString("enemy_clan_path"));
                    PlayerPrefsX.SetBool("HasShownWarInfoPopup", true);
                }
            }
        }
        else
        {
            PlayerPrefsX.SetBool("HasShownWarInfoPopup", false);
        }

        // Saved last, after the comparison above, so the next check sees this reply's state as the
        // previous one.
        PlayerPrefs.SetString("last_war_state" + Player.GetInstance().GetData().GetId(), warData.GetString("state"));
    }

    /// <summary>
    /// Returns at once and sends no request.
    /// </summary>
    [Obsolete("Not used for the new war")]
    public void RequestClanDonation(int iTargetId)
    {
        return;
    }

    [Obsolete("Not working and not supposed to be used anymore")]
    private void OnAcceptRequestDonation()
    {
    }

    [Obsolete("Not working and not supposed to be used anymore")]
    private void OnRequestClanDonationResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
    }

    /// <summary>
    /// Handed to popup queues so the popup opens when its turn comes. A null popup is ignored.
    /// </summary>
    private void OnOpenWarPopup(UIPopup pPop)
    {
        if (pPop != null)
            pPop.Open();
    }

    /// <summary>
    /// A null or unrecognised string falls through the switch and stays NO_WAR.
    /// </summary>
    private WarState_e StringToWarState(string sState)
    {
        WarState_e eState = WarState_e.NO_WAR;
        
        switch (sState)
        {
            case "NO_WAR":
                eState = WarState_e.NO_WAR;
                break;
            case "WAR_PREPARE":
                eState = WarState_e.PRE_WAR;
                break;
            case "WAR_ACTIVE":
                eState = WarState_e.WAR_ACTIVE;
                break;
            case "WAR_RESULT":
                eState = WarState_e.WAR_RESULT;
                break;
        }
        
        return eState;
    }
    
    /// <summary>
    /// The callback is optional. The reply is handled by OnWarRequestComplete.
    /// </summary>
    public void LoadWarRequests(WebServiceScript.ResultHandler delCallback = null)
    {
        m_delOnWarRequestFinish = delCallback;

        WebServiceHandler.GetInstance().RequestWarRequestList(OnWarRequestComplete);
    }
    
    /// <summary>
    /// On failure the caller is notified and the cached request lists are left untouched. On
    /// success all three lists are rebuilt from the reply.
    /// </summary>
    private void OnWarRequestComplete(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            if(m_delOnWarRequestFinish != null)
            {
                m_delOnWarRequestFinish(passed, act, result, resultJson);
                m_delOnWarRequestFinish = null;
            }

            return;
        }
        
        JsonObjectHelper warArray = new JsonObjectHelper(result);
        
        ArrayList vWars = warArray.ToArray();
        
        // The lists are created lazily so the clear and fill steps below can assume they exist.
        if (m_pWarReportsList == null)
        {
            m_pWarReportsList = new List<Hashtable>();
        }

        if (m_lWarRequestReceivers == null)
        {
            m_lWarRequestReceivers = new List<int>();
        }

        if (m_lWarRequestSenders == null)
        {
            m_lWarRequestSenders = new List<int>();
        }
        
        // Old entries are removed before adding, so requests missing from the new reply disappear
        // from the cache.
        ClearWarRequestsList();

        foreach (Hashtable _war in vWars)
        {             
            m_pWarReportsList.Add(_war);
        }

        SetWarRequestsSendersAndReceivers();

        if (m_delOnWarRequestFinish != null)
        {
            m_delOnWarRequestFinish(passed, act, result, resultJson);
            m_delOnWarRequestFinish = null;
        }
    }

    /// <summary>
    /// Treats clan1 as the side that sent a request and clan2 as the side that received it,
    /// skipping this clan's own id. For example, with ClanId 7 a request {clan1_id 7, clan2_id 12}
    /// adds 12 to receivers only, and {clan1_id 12, clan2_id 7} adds 12 to senders only.
    /// </summary>
    private void SetWarRequestsSendersAndReceivers()
    {
        if (m_pWarReportsList != null)
        {
            for (int i = 0; i < m_pWarReportsList.Count; ++i)
            {
                JsonObjectHelper jsonWarObject = new JsonObjectHelper(m_pWarReportsList[i]);
                
                if (jsonWarObject.GetInt("clan1_id") != ClanId)
                {
                    m_lWarRequestSenders.Add(jsonWarObject.GetInt("clan1_id"));
                }                    
                
                if (jsonWarObject.GetInt("clan2_id") != ClanId)
                {
                    m_lWarRequestReceivers.Add(jsonWarObject.GetInt("clan2_id"));
                }

                jsonWarObject = null;
            }
        }
    }
    
    /// <summary>
    /// Empties the request list and both id lists where they exist.
    /// </summary>
    private void ClearWarRequestsList()
    {
        if (m_pWarReportsList != null)
        {
            for (int i = 0; i < m_pWarReportsList.Count; ++i)
            {
                m_pWarReportsList[i] = null;
            }

            m_pWarReportsList.Clear();
        }

        if (m_lWarRequestReceivers != null)
        {
            m_lWarRequestReceivers.Clear();
        }

        if (m_lWarRequestSenders != null)
        {
            m_lWarRequestSenders.Clear();
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so it changes when a later LoadWarRequests reply arrives.
    /// </summary>
    public List<Hashtable> WarRequestsDatas
    {
        get { return m_pWarReportsList; }
    }
    
    /// <summary>
    /// Linear search through the senders list. Before the first successful load the list is null,
    /// and the method returns false.
    /// </summary>
    public bool IsWarRequestSender(int iClanID)
    {
        if (m_lWarRequestSenders != null)
        {
            for (int i = 0; i < m_lWarRequestSenders.Count; ++i)
            {
                if (iClanID == m_lWarRequestSenders[i])
                {
                    return true;
                }
            }
            
            return false;
        }
        
        return false;
    }
    
    public bool IsWarRequestReceiver(int iClanID)
    {
        if (m_lWarRequestReceivers != null)
        {
            for (int i = 0; i < m_lWarRequestReceivers.Count; ++i)
            {
                if (iClanID == m_lWarRequestReceivers[i])
                {
                    return true;
                }
            }
            
            return false;
        }
        
        return false;
    }
    
    /// <summary>
    /// True only if at least one cached request has a clan1_id other than this clan's id.
    /// </summary>
    public bool HasWarRequests()
    {
        if (m_lWarRequestSenders != null)
        {
            if (m_lWarRequestSenders.Count > 0)
            {
                return true;
            }
            
            return false;
        }
        
        return false;
    }

    /// <summary>
    /// 5 is the same limit the CaptainCount setter clamps to.
    /// </summary>
    public bool IsMaxCaptainsReached()
    {
        return m_iCaptainCount >= 5;
    }

    /// <summary>
    /// Finds a member's rank by exact, case-sensitive name match. The result is cached even when it
    /// is NONE, so an unknown name is not searched again until the next member download.
    /// </summary>
    public Defs.CLAN_PATENTS GetMemberPatent(string sName)
    {
        if (GetMembersList() == null)
        {
            return Defs.CLAN_PATENTS.NONE;
        }

        Defs.CLAN_PATENTS patent = Defs.CLAN_PATENTS.NONE;

        if (m_dPatentCache.TryGetValue(sName, out patent))
        {
            return patent;
        }

        Hashtable[] members = GetMembersList();
        
        for (int i = 0; i < members.Length; i++)
        {
            object player = members[i]["player"];
            
            // Members without a "player" Hashtable are skipped.
            if (player != null && player is Hashtable && ((Hashtable)player)["name"].ToString() == sName)
            {
                int _value;
                // A role that cannot be parsed as an int leaves the rank as NONE, but the search
                // still stops at this member.
                if (int.TryParse(members[i]["role"].ToString(), out _value))
                {
                    patent = DorvenexUtility.ConvertValueToPatent(_value);
                }
                break;
            }
        }

        m_dPatentCache[sName] = patent;
        return patent;
    }

    public void OpenClanMenuPopup(int iTab)
    {
        // When the clan war tutorial may still be shown and the player has a clan, any open clan
        // menu is closed and the tutorial screen is queued instead. In that case iTab is not used.
        if (TutorialMisc.MayShowTutorial(TUTORIAL_TYPE.ClanWar) && Instance.ClanId > 0)
        {
            ClanMenuPopup popup = UIPopupManager.GetPopup<ClanMenuPopup>(true);

            if(popup)
            {
                popup.Close();
            }

            ClanTutorialScreen tutorial = UIPopupManager.GetPopup<ClanTutorialScreen>(false);
            tutorial.Queue(null, 0);

        }
        else
        {
            ClanMenuPopup popup = UIPopupManager.GetPopup<ClanMenuPopup>(false);
            popup.Open(iTab);
        }
    }

    /// <summary>
    /// Joining needs both no clan (an id of 0 or less) and no remaining cooldown.
    /// </summary>
    public bool CanJoinClan()
    {
        return ClanId <= 0 && ClanCooldown <= 0;
    }

    public bool HasClan()
    {
        return ClanId > 0;
    }

    public bool HasCooldown()
    {
        return ClanCooldown > 0;
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method and the evaluation of their
    /// arguments are removed from builds that do not define DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    private void Log(string msg)
    {
        WW.debug.log(WW.debug.cat.CLANCONTROLLER, msg);
    }
}

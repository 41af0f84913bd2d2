/*
 * Static helpers that keep client state in PlayerPrefs: options, tutorial flags, session counters,
 * UI choices, ad timestamps and player data. Most keys start with a SAVE_LIST name, and many add
 * the current player id, which is 0 when no player data exists. Player data is stored beside a
 * signature from WebServiceScript. LoadPlayerData checks that signature and, when it differs, logs
 * a report and returns "cheat" instead of the data.
 */
using System;
using UnityEngine;

public abstract class DorvenexGameSaver : GameSaver
{
    protected DorvenexGameSaver()
    {
    }

    public static bool m_bIsInitiated = false;
    /// <summary>
    /// Runs once unless forced and applies the language from GetLanguage to Lokaki.
    /// </summary>
    public static void InitOptions(bool bForce = false)
    {
        if (bForce == false && m_bIsInitiated == true)
        {
            return;
        }

        m_bIsInitiated = true;

        Lokaki.SetCurrentLanguage(GetLanguage());
    }

    /// <summary>
    /// The key is the enum name, so SAVE_LIST.Vibration reads "Vibration". The default is returned
    /// when the key has never been set.
    /// </summary>
    public static bool IsOptionEnabled(DorvenexGameSaver.SAVE_LIST key, bool bDefault)
    {
        return PlayerPrefsX.GetBool(key.ToString(), bDefault);
    }

    public static void SetOptionEnabled(DorvenexGameSaver.SAVE_LIST key, bool bEnable)
    {
        PlayerPrefsX.SetBool(key.ToString(), bEnable);
    }

    /// <summary>
    /// Vibration, notifications and the three chat channels default to on. The VIP badge, the
    /// option read at 484 and ChatMinimize default to off.
    /// </summary>
    public static bool IsVibrationEnabled()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.Vibration, true);
        return bEnabled;
    }

    public static bool IsNotificationEnabled()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.Notification, true);
        return bEnabled;
    }

    public static bool IsGlobalChatEnabled()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.GlobalChat, true);
        return bEnabled;
    }

    public static bool IsRegionalChatEnabled()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.RegionChat, true);
        return bEnabled;
    }

    public static bool IsClanChatEnabled()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.ClanChat, true);
        return bEnabled;
    }

    public static bool IsChatVIPBadgeEnabled()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.ChatVIPBadge, false);
        return bEnabled;
    }

    public static bool IsEveryplayEnabled()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.Everyplay, false);
        return bEnabled;
    }

    public static bool IsChatTypeEnabled(CHAT_ITEM_TYPE eChatType)
    {
        SAVE_LIST eSaveKey = GetChatTypeSave(eChatType);
        return IsOptionEnabled(eSaveKey, true);
    }

    /// <summary>
    /// Maps a chat type to its option key. Clan, Public and Region map directly; any other type
    /// falls back to the ClanChat key.
    /// </summary>
    protected static SAVE_LIST GetChatTypeSave(CHAT_ITEM_TYPE eChatType)
    {
        switch (eChatType)
        {
            case CHAT_ITEM_TYPE.Clan:
                return SAVE_LIST.ClanChat;

            case CHAT_ITEM_TYPE.Public:
                return SAVE_LIST.GlobalChat;

            case CHAT_ITEM_TYPE.Region:
                return SAVE_LIST.RegionChat;
        }

        return SAVE_LIST.ClanChat;
    }

    /// <summary>
    /// Key is "BuildingTaskId" plus the player id, for example "BuildingTaskId42", or
    /// "BuildingTaskIdDefault" without player data. Reads 0 when unset.
    /// </summary>
    public static int GetBuildingTaskId()
    {
        string sKey;

        if (Player.GetInstance().GetData() != null)
        {
            sKey = SAVE_LIST.BuildingTaskId.ToString() + Player.GetInstance().GetData().GetId();
        }
        else
        {
            sKey = SAVE_LIST.BuildingTaskId.ToString() + "Default";

        }


        int buildId = PlayerPrefs.GetInt(sKey, 0);
        return buildId;
    }

    /// <summary>
    /// Must build the same key as GetBuildingTaskId or the stored id will not be found.
    /// </summary>
    public static void SetBuildingTaskId(int iId)
    {
        
        string sKey;

        if( Player.GetInstance().GetData() != null)
        {
            sKey = SAVE_LIST.BuildingTaskId.ToString() + Player.GetInstance().GetData().GetId();
        }
        else
        {
            sKey = SAVE_LIST.BuildingTaskId.ToString() + "Default";
            
        }

        PlayerPrefs.SetInt(sKey, iId);
    }

    /// <summary>
    /// Returns 0 when no player instance or data exists, so keys built before login share one id-0
    /// slot.
    /// </summary>
    protected static int GetPlayerId()
    {
        if (Player.HasInstance() && Player.GetInstance().GetData() != null)
        {
            return Player.GetInstance().GetData().GetId();
        }

        return 0;
    }

    // -- Tutorial --
    public static void SetTutorialCompleted(TUTORIAL_TYPE eType, bool bCompleted)
    {
        PlayerPrefsX.SetBool(GetTutorialKey(eType), bCompleted);
    }

    public static bool IsTutorialCompleted(TUTORIAL_TYPE eType)
    {
        bool bComplete = PlayerPrefsX.GetBool(GetTutorialKey(eType), false);
        return bComplete;
    }

    /// <summary>
    /// Covers only the six tutorial types listed below.
    /// </summary>
    public static void SetTutorialsCompletedAll(bool bCompleted)
    {
        TUTORIAL_TYPE[] vTypes = new TUTORIAL_TYPE[]
        {
            TUTORIAL_TYPE.Battle, TUTORIAL_TYPE.SecondBattle, TUTORIAL_TYPE.Report, TUTORIAL_TYPE.Shield,
            TUTORIAL_TYPE.Login, TUTORIAL_TYPE.PrepareBattle
        };

        for (int i = 0; i < vTypes.Length; ++i)
        {
            SetTutorialCompleted(vTypes[i], bCompleted);
        }
    }

    /// <summary>
    /// For example, player 7 and TUTORIAL_TYPE.Battle give "Tutorial.7.Battle".
    /// </summary>
    protected static string GetTutorialKey(TUTORIAL_TYPE eTutorialType)
    {
        int id = GetPlayerId();
        string key = "Tutorial.<PlayerId>.<TutorialType>".Replace("<PlayerId>", id.ToString()).Replace("<TutorialType>", eTutorialType.ToString());
        return key;
    }

    // -- Name Change date --
    public static void SetNameChangeDate(long? iTickDate = null)
    {
        // A null argument stores the current local time. Ticks are saved as a decimal string under
        // "NameChangeDate.<playerId>".
        if ( iTickDate.HasValue == false)
        {
            iTickDate = DateTime.Now.Ticks;
        }

        string key = SAVE_LIST.NameChangeDate + "." + GetPlayerId();
        PlayerPrefs.SetString(key, iTickDate.Value.ToString());
    }

    public static long GetNameChangeDate()
    {
        string key = SAVE_LIST.NameChangeDate + "." + GetPlayerId();
        // The default "0" makes this return 0 when no date has been saved.
        string sValue = PlayerPrefs.GetString(key, "0");
        long iTickDate = long.Parse(sValue);
        return iTickDate;
    }

    /*------ PLAYER DATA ------*/
    public enum PLAYER_DATA
    {
        Player,
        Hero,
        Army,
        Builds,
        Tasks,
        Research,
        Achieves
    }

    /// <summary>
    /// Removes both the data key and its signature, for example "Hero_3" and "Sig_Hero_3".
    /// </summary>
    public static void DeletePlayerData(String key)
    {
        String s = key + "_" + GetPlayerId();
        PlayerPrefs.DeleteKey(s);
        s = "Sig_" + key + "_" + GetPlayerId();
        PlayerPrefs.DeleteKey(s);
    }

    public static void DeletePlayerData(PLAYER_DATA data)
    {
        DeletePlayerData(data.ToString());
    }

    public static void SavePlayerData(String key, String json)
    {
        // "none" is not stored because LoadPlayerData uses it as the missing marker. The data is
        // written first, then its signature.
        if (json == "none")
            return;
        string s = key + "_" + GetPlayerId();
        PlayerPrefs.SetString(s, json);
        s = "Sig_" + key + "_" + GetPlayerId();
        string sig = WebServiceScript.GetInstance().GenerateSignature(json);
        PlayerPrefs.SetString(s, sig);
    }

    public static void SavePlayerData(PLAYER_DATA data, String json)
    {
        SavePlayerData(data.ToString(), json);
    }

    /// <summary>
    /// Returns "none" when nothing is stored and the data when the stored signature matches a fresh
    /// one. Otherwise it returns "cheat" after logging. A missing signature is read as "null" and
    /// compared like any other value.
    /// </summary>
    public static String LoadPlayerData(String key)
    {
        string s = key + "_" + GetPlayerId();
        string res = PlayerPrefs.GetString(s, "none");
        if (res == "none")
            return res;

        s = "Sig_" + key + "_" + GetPlayerId();
        string sig = PlayerPrefs.GetString(s, "null");
        string expected = WebServiceScript.GetInstance().GenerateSignature(res);
        if(expected == sig)
        {
            return res;
        }

        string sDetail = "Key: " + key + ", Local Signature: " + sig + ", Generated Signature: " + expected + ", Local save:" + res;
        string eReason = "Possible attempt to cheat the local save";
        WebServiceHandler.GetInstance().StoreLog(Defs.LogType.CheatReport, "Local Save Corrupted", eReason, sDetail);
        
        return "cheat";
    }

    public static String LoadPlayerData(PLAYER_DATA data)
    {
        return LoadPlayerData(data.ToString());
    }

    /// <summary>
    /// Building data goes under "BData_&lt;playerId&gt;" without a signature. The getter returns an
    /// empty string when the key is absent.
    /// </summary>
    public static void SavePlayerBuildings(String save)
    {
        string s = "BData_" + GetPlayerId();
        PlayerPrefs.SetString(s, save);
    }

    public static String GetPlayerBuildingsSave()
    {
        string s = "BData_" + GetPlayerId();
        if (PlayerPrefs.HasKey(s))
            return PlayerPrefs.GetString(s);
        return String.Empty;
    }

    public static void SaveLocal()
    {
    }

    // -- Event Popup --
    public static void SetEventPopupStatus(int iId, bool bStatus)
    {
        string s = "EventPopupStatus_" + iId;
        if (bStatus)
            PlayerPrefs.SetInt(s, 1);
        else
            PlayerPrefs.SetInt(s, 0);
    }

    public static bool GetEventPopupStatus(int iId)
    {
        string s = "EventPopupStatus_" + iId;
        return PlayerPrefs.GetInt(s) == 1;
    }

    // -- Session Count --
    public static void SetSessionCount(int iCount)
    {
        PlayerPrefs.SetInt(GetSessionCountKey(), iCount);
    }

    public static int GetSessionCount()
    {
        return PlayerPrefs.GetInt(GetSessionCountKey(), 0);
    }

    /// <summary>
    /// Reads, increments and writes under "SessionCount&lt;playerId&gt;".
    /// </summary>
    public static void AddSessionCount()
    {
        int count = GetSessionCount();
        ++count;
        SetSessionCount(count);
    }

    protected static string GetSessionCountKey()
    {
        string sKey = SAVE_LIST.SessionCount.ToString() + GetPlayerId().ToString();
        return sKey;
    }

    protected static void SetSessionCountToday(int iCount)
    {
        PlayerPrefs.SetInt(GetSessionCountTodayKey(), iCount);
    }

    /// <summary>
    /// A separate "DayId" key remembers the day of the stored count and starts at -1, so the first
    /// call always resets. For example, stored day 120 and today 121 give 0, and the day marker
    /// becomes 121.
    /// </summary>
    public static int GetSessionCountToday()
    {
        string sKeyDayId = GetSessionCountTodayKey() + "DayId";

        int iWasDayId = PlayerPrefs.GetInt(sKeyDayId, -1);
        int iDayId = GetSessionCountTodayDayCount();

        int iResult;
        if (iWasDayId != iDayId)
        {
            iResult = 0;
            SetSessionCountToday(0);
            PlayerPrefs.SetInt(sKeyDayId, iDayId);
        }
        else
        {
            iResult = PlayerPrefs.GetInt(GetSessionCountTodayKey(), 0);
        }

        return iResult;
    }

    public static void AddSessionCountToday()
    {
        // Goes through GetSessionCountToday so a new day resets the count before the increment.
        int iResult = GetSessionCountToday();
        ++iResult;
        SetSessionCountToday(iResult);
    }

    protected static string GetSessionCountTodayKey()
    {
        string sKey = SAVE_LIST.SessionCountToday.ToString() + GetPlayerId().ToString();
        return sKey;
    }

    protected static int GetSessionCountTodayDayCount()
    {
        // Local day of the year, 1 to 366.
        return DateTime.Now.DayOfYear;
    }

    // -- Session Latest Attack --
    public static void SetSessionLatestAttack(int iCount)
    {
        PlayerPrefs.SetInt(GetSessionLatestAttackKey(), iCount);
    }

    /// <summary>
    /// Per-player key. Reads 0 when never set.
    /// </summary>
    public static int GetSessionLatestAttack()
    {
        return PlayerPrefs.GetInt(GetSessionLatestAttackKey(), 0);
    }

    protected static string GetSessionLatestAttackKey()
    {
        string sKey = SAVE_LIST.SessionLatestAttack.ToString() + GetPlayerId().ToString();
        return sKey;
    }

    // -- Has Rated Me --
    public static void SetHasRatedMe(bool bRated)
    {
        // The key joins the enum name, a fixed literal and the player id. The setter and
        // HasRatedMe must build identical keys.
        string sKey = SAVE_LIST.HasRatedMe.ToString() + "v.1.3.7.3" + GetPlayerId().ToString();
        PlayerPrefsX.SetBool(sKey, bRated);
    }

    public static bool HasRatedMe()
    {
        string sKey = SAVE_LIST.HasRatedMe.ToString() + "v.1.3.7.3" + GetPlayerId().ToString();

        // Returns false when the flag has never been stored for this key.
        if (PlayerPrefs.HasKey(sKey) == true)
        {
            return PlayerPrefsX.GetBool(sKey);
        }

        return false;
    }

    // -- Notice popup --
    public static string GetNoticePopupAlreadySeen()
    {
        string sKey = GetNoticePopupKey();
        // The text is stored JSON-encoded and decoded back here. When decoding throws or yields
        // null, the stored text is returned as it is.
        string sResult = PlayerPrefs.GetString(sKey, null);

        if (string.IsNullOrEmpty(sResult) == false)
        {
            try
            {
                object oMessage = MiniJSON.JsonDecode(sResult);
                if (oMessage != null)
                {
                    sResult = oMessage.ToString();
                }
            }
            catch
            {
            }
        }

        return sResult;
    }

    public static void SetNoticePopupAlreadySeen(string sText)
    {
        string sKey = GetNoticePopupKey();

        // An empty or null text deletes the key instead of storing it.
        if (string.IsNullOrEmpty(sText) == true)
        {
            PlayerPrefs.DeleteKey(sKey);
        }
        else
        {
            sText = MiniJSON.JsonEncode(sText);
            PlayerPrefs.SetString(sKey, sText);
        }
    }

    protected static string GetNoticePopupKey()
    {
        string sKey = SAVE_LIST.NoticePopup.ToString();
        return sKey;
    }

    // -- Find Match Hero version --
    public static void SetFindMatchHeroTab(int iTab)
    {
        // Key not tied to the player. Reads 0 when unset.
        string sKey = SAVE_LIST.FindMatchHeroTab.ToString();
        PlayerPrefs.SetInt(sKey, iTab);
    }

    public static int GetFindMatchHeroTab()
    {
        string sKey = SAVE_LIST.FindMatchHeroTab.ToString();
        int iResult = PlayerPrefs.GetInt(sKey, 0);
        return iResult;
    }

    public static void SetFindMatchHeroVersion(int iVersion)
    {
        string sKey = SAVE_LIST.FindMatchHeroVersion.ToString();
        PlayerPrefs.SetInt(sKey, iVersion);
    }

    public static int GetFindMatchHeroVersion()
    {
        string sKey = SAVE_LIST.FindMatchHeroVersion.ToString();
        int iResult = PlayerPrefs.GetInt(sKey, 0);
        return iResult;
    }

    // -- The welcome screen --
    public static int GetWelcomeScreenSession()
    {
        // Reads -1 when never set, as does the clan league getter below.
        int iResult = PlayerPrefs.GetInt(SAVE_LIST.WelcomeScreenSession.ToString(), -1);
        return iResult;
    }

    public static void SetWelcomeScreenSession(int iSession)
    {
        PlayerPrefs.SetInt(SAVE_LIST.WelcomeScreenSession.ToString(), iSession);
    }

    public static int GetWelcomeScreenClanLeague()
    {
        int iResult = PlayerPrefs.GetInt(SAVE_LIST.WelcomeScreenClanLeague.ToString(), -1);
        return iResult;
    }

    public static void SetWelcomeScreenClanLeague(int iLeague)
    {
        PlayerPrefs.SetInt(SAVE_LIST.WelcomeScreenClanLeague.ToString(), iLeague);
    }

    public static string GetWelcomeScreenRanking(int iType)
    {
        // Key is "WelcomeScreenClanLeague" plus the type, for example "WelcomeScreenClanLeague2".
        // It is separate from the plain league key, and an empty string is returned when unset.
        string sKey = SAVE_LIST.WelcomeScreenClanLeague.ToString() + iType.ToString();
        string sResult = PlayerPrefs.GetString(sKey, string.Empty);
        return sResult;
    }

    public static void SetWelcomeScreenRanking(int iType, string sJson)
    {
        string sKey = SAVE_LIST.WelcomeScreenClanLeague.ToString() + iType.ToString();
        PlayerPrefs.SetString(sKey, sJson);
    }

    public static void SetWelcomeScreenBadgeCount(WelcomeScreenPopup.BADGES eBadges)
    {
        string sKey = SAVE_LIST.WelcomeScreenBadgeCount.ToString();
        // The enum is saved as its int value and cast back by the getter, which yields value 0
        // when unset.
        PlayerPrefs.SetInt(sKey, (int)eBadges);
    }

    public static WelcomeScreenPopup.BADGES GetWelcomeScreenBadgeCount()
    {
        string sKey = SAVE_LIST.WelcomeScreenBadgeCount.ToString();
        int iResult = PlayerPrefs.GetInt(sKey, 0);
        WelcomeScreenPopup.BADGES eResult = (WelcomeScreenPopup.BADGES)iResult;
        return eResult;
    }

    // -- Chat Minimize --
    public static bool IsChatMinimize()
    {
        bool bEnabled = IsOptionEnabled(SAVE_LIST.ChatMinimize, false);
        return bEnabled;
    }

    public static void SetChatMinimize(bool bMinimize)
    {
        SetOptionEnabled(SAVE_LIST.ChatMinimize, bMinimize);
    }

    public static SocialReportPopup.TAB GetSocialReportTab()
    {
        SocialReportPopup.TAB eTab;
        string sKey = SAVE_LIST.SocialReportTab.ToString();
        // Stored as an int and cast to the enum. Reads value 0 when unset.
        int iValue = PlayerPrefs.GetInt(sKey, 0);
        eTab = (SocialReportPopup.TAB)iValue;
        return eTab;
    }

    public static void SetSocialReportTab(SocialReportPopup.TAB eTab)
    {
        string sKey = SAVE_LIST.SocialReportTab.ToString();
        int iValue = (int)eTab;
        PlayerPrefs.SetInt(sKey, iValue);
    }

    // -- ADS --
    public static void SetFreeCrystalWonLastTime(DateTime pLastTime)
    {
        // The tick count is stored as a string because PlayerPrefs has no long type.
        PlayerPrefs.SetString(SAVE_LIST.SetFreeCrystalWonLastTime.ToString(), pLastTime.Ticks.ToString());
    }

    public static DateTime GetFreeCrystalWonLastTime()
    {
        if(PlayerPrefs.HasKey(SAVE_LIST.SetFreeCrystalWonLastTime.ToString()))
        {
            long iValue;
            string sValue = PlayerPrefs.GetString(SAVE_LIST.SetFreeCrystalWonLastTime.ToString());

            if(long.TryParse(sValue, out iValue))
            {
                return new DateTime(iValue);
            }
        }

        // Returned when the key is missing or its text is not a valid long.
        return DateTime.MinValue;
    }

    public static void SetAdsDisplayedTimes(DateTime[] lAdsDisplayedTimes)
    {
        // A null array leaves the stored list unchanged.
        if(lAdsDisplayedTimes != null)
        {
            string[] lStrTimes = new string[lAdsDisplayedTimes.Length];
            for (int loop = 0; loop < lAdsDisplayedTimes.Length; ++loop)
            {
                lStrTimes[loop] = lAdsDisplayedTimes[loop].Ticks.ToString();
            }

            PlayerPrefsX.SetStringArray(SAVE_LIST.AdsDisplayedTimes.ToString(), lStrTimes);
        }
    }

    public static DateTime[] GetAdsDisplayedTimes()
    {
        string[] lStrTimes = PlayerPrefsX.GetStringArray(SAVE_LIST.AdsDisplayedTimes.ToString());

        if (lStrTimes != null)
        {
            DateTime[] lTimes = new DateTime[lStrTimes.Length];

            for(int loop = 0; loop < lStrTimes.Length; ++loop)
            {
                long iTimeTick;
                // An entry that fails to parse stays default(DateTime), so the array length
                // matches the stored count.
                if(long.TryParse(lStrTimes[loop], out iTimeTick))
                {
                    lTimes[loop] = new DateTime(iTimeTick);
                }
            }

            return lTimes;
        }

        return null;
    }

    // -- Save list --
    public enum SAVE_LIST
    {
        Vibration,
        Notification,
        Chat_LokakiIds,
        Chat_UsedAmount,
        BuildingTaskId,
        Tutorial,
        NameChangeDate,
        PlayerSave,
        SessionCount,
        SessionLatestAttack,
        SessionCountToday,
        WarChat,
        RegionChat,
        GlobalChat,
        ClanChat,
        EventChat,
        Everyplay,
        HasRatedMe,
        NoticePopup,
        FindMatchHeroVersion,
        FindMatchHeroTab,
        WelcomeScreenSession,
        WelcomeScreenClanLeague,
        WelcomeScreenRanking,
        WelcomeScreenBadgeCount,
        ChatMinimize,
        SocialReportTab,
        ChatVIPBadge,
        AdsDisplayedTimes,
        SetFreeCrystalWonLastTime
    }
}

/*
 * Handles player sign-in and social features through Unity's Social API with Google Play Games.
 * When IsLorvilio holds, it uses the Anyi or Anyi360 login chosen by the configured store instead.
 * AuthenticateLocalPlayer stores a success and a failure callback, can arm a five-second timeout
 * and starts the platform login. Whichever of OnAuthenticate, OnFailedAuthenticate or OnGCTimeOut
 * runs first invokes its callback and calls ClearEvents, which cancels the timeout and drops both
 * callbacks, so later results are not reported to the caller. The attempt count, last account and
 * stored user id are kept in PlayerPrefs across restarts.
 */
using GooglePlayGames;
using UnityEngine;
using System;
using QuabeBex;
using BridaBex.Wrappers.Anyi;
using BridaBex.Wrappers.Anyi360;
using GooglePlayGames.OurUtils;

//--------------------------------------------------------------------
[DefineInFileAttribute("Game Center")]
public class RenrenorGameCenter : IRenrenorSDK
{
    /// <summary>
    /// The Anyi login failure path passes true for the second argument; other failures pass false.
    /// </summary>
    public delegate void OnFailedAutenticationCallback(string sFailMessage, bool bBlockFlock);
    /// <summary>
    /// Static, so it is shared by every instance; SignOut resets it to null.
    /// </summary>
    public static string m_sDebugGCId = null;

    CommonDefs.StringParameterCommand m_pOnPlayerAutenticated = null;
    OnFailedAutenticationCallback m_pOnFailedAuthenticate = null;
    public bool m_bHasAuthenticated = false;
    public bool m_bAuthenticationFailled = false;
    string m_sLoginId = null;
    /// <summary>
    /// Handle to the pending timeout, which ClearEvents cancels.
    /// </summary>
    Scheduler.ScheduleInfo m_pTimeoutSc = null;

    public enum SocialType : int { GameCenter, GooglePlayGames, Anyi, Anyi360, None };


    //Init/Update/Disable
    //--------------------------------------------------------------------
    AvailableSDKs IRenrenorSDK.GetSdkType() { return AvailableSDKs.GooglePlayGames; }
    void IRenrenorSDK.Initialize() { }
    /// <summary>
    /// For Google Play Games, this becomes false once a login attempt has been counted without a
    /// later success.
    /// </summary>
    bool IRenrenorSDK.IsAvailable() { return IsGameCenterAvailableFirstLogin(); }
    void IRenrenorSDK.Disable() { }
    bool IRenrenorSDK.Validate() { return true; }
    string IRenrenorSDK.DumpKeys() { return "Has no key for GameCenter"; }
    /// <summary>
    /// bReverse chooses the direction in which the GooglePlayGames Android asset folder is moved.
    /// </summary>
    void IRenrenorSDK.RemoveFromProject(bool bReverse)
    {      
        BaseSDKBehaviour.MoveAndroidAssetFolder("GooglePlayGames", bReverse);
    }

    /// <summary>
    /// Returns only Anyi, Anyi360 or GooglePlayGames. An IsLorvilio build whose store is neither
    /// Anyi store falls through to GooglePlayGames.
    /// </summary>
    public SocialType SType { get
        {
            if ( IsLorvilio() )
            {
                if(RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi)
                    return SocialType.Anyi;

                if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi360)
                    return SocialType.Anyi360;
            }

            return SocialType.GooglePlayGames;
        }}

    public void Initialize()
    {
        Log("Initialize");

        // The Anyi path only registers logout listeners. The other path makes Play Games the
        // active Social platform and keeps its helper object alive.
        if ( IsLorvilio() )
            PrepareForAnyiLogin();
        else
        {
            PlayGamesPlatform.Activate();
            MaintainGPGS();
        }
    }

    /// <summary>
    /// Holds the last logged-in account id, and an empty default means no earlier account.
    /// </summary>
    private string LasAccountLogin{get{return PlayerPrefs.GetString("RenrenorGameCenter_LasAccountLogin", string.Empty); }set{PlayerPrefs.SetString("RenrenorGameCenter_LasAccountLogin", value); }}
    private bool CanSynchAchievements {get{return PlayerPrefs.GetInt("RenrenorGameCenter_CanSynchAchievements", 1) > 0;} set {PlayerPrefs.SetInt("RenrenorGameCenter_CanSynchAchievements", value ? 1 : 0);}}
    
    public bool SynchWithGCAccount {get{ return PlayerPrefs.GetInt("RenrenorGameCenter_SynchWithGCAccount", 1) > 0;} set{PlayerPrefs.SetInt("RenrenorGameCenter_SynchWithGCAccount", value ? 1 : 0);} }
    /// <summary>
    /// Counts login attempts without a success. Each Google login start adds one and OnAuthenticate
    /// resets it to 0, so after one failed or timed-out attempt the value is 1 and
    /// IsGameCenterAvailableFirstLogin returns false.
    /// </summary>
    public int CancelAmount {get{return PlayerPrefs.GetInt("RenrenorGameCenter_LoginCancelAmount", 0); }set{ PlayerPrefs.SetInt("RenrenorGameCenter_LoginCancelAmount", value);} }

    /// <summary>
    /// An empty string means no id was stored, which OnGCTimeOut treats as a failure.
    /// </summary>
    public string GetStoredID(){ return PlayerPrefs.GetString("RenrenorGameCenter_UserID", string.Empty);}

    public void StoreID(string sID){ PlayerPrefs.SetString("RenrenorGameCenter_UserID", sID); }


    bool IsLorvilio()
    {
        return RenrenorConfigReader.GetPublisher() == Defs.Publisher_e.TREXMT;
    }

    public bool IsGameCenterAvailableToLogin()
    {
        if (IsLorvilio())
            return false;

        return !IsAuthenticated();
    }

    public bool IsGameCenterAvailableFirstLogin()
    {
        if(IsLorvilio()) 
            return true;

        return CancelAmount < 1;
    }

    /// <summary>
    /// For the Anyi stores it asks the SDK directly. Otherwise it uses the flag that OnAuthenticate
    /// and OnFailedAuthenticate set.
    /// </summary>
    public bool HasAutenticated()
    {
        if (IsLorvilio())
        {
            if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi360)
                return RenrenorAnyi360.IsLoggedIn();

            if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi)
                return RenrenorAny.IsLoggedIn();
        }

        return m_bHasAuthenticated;
    }

    public bool HasFailled()
    {
        return m_bAuthenticationFailled;
    }

    private void MaintainGPGS()
    { 
        // Unity's bool conversion is false for a missing or destroyed helper. When it exists, the
        // helper is kept across GameRestarter restarts.
        if (!IsLorvilio() && PlayGamesHelperObject.Instance)
            GameRestarter.AddDontDestroy(PlayGamesHelperObject.Instance.gameObject, false);
    }





    public void AuthenticateLocalPlayer(CommonDefs.StringParameterCommand pOnPlayerAutenticated, OnFailedAutenticationCallback pOnFailedAuthenticate, bool bUserTimeout = true)
    {
        Log("AuthenticateLocalPlayer");

        m_pOnPlayerAutenticated = pOnPlayerAutenticated;
        m_pOnFailedAuthenticate = pOnFailedAuthenticate;

        MaintainGPGS();

        if (IsLorvilio())
        {
            AnyiLogin();
            return;
        }

        // Counted before the attempt and saved below, so an interrupted login still counts until a
        // success resets it.
        CancelAmount = CancelAmount + 1;

        if (bUserTimeout)
            m_pTimeoutSc = Scheduler.ManagedExecute("GameCenterTimeOut", OnGCTimeOut, 5.0f);


        // Resolves through OnGooglePlayGamesAutentication; if the timeout fires first, the
        // callbacks are already cleared.
        Social.localUser.Authenticate(OnGooglePlayGamesAutentication);
        PlayerPrefs.Save();
    }

    void OnGooglePlayGamesAutentication(bool bSuccess)
    {
        Log("OnGooglePlayGamesAutentication(" + bSuccess + ")");

        if (bSuccess)
            OnAuthenticate();
        else
            OnFailedAuthenticate("Service is unavailable.");

    }

    void AnyiLogin()
    {
        // Two independent checks; at most one matches the configured store.
        if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi360)
            RenrenorAnyi360.Login(OnAnyiLogin);

        if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi)
            RenrenorAny.Login(OnAnyiLogin);
    }
    void PrepareForAnyiLogin()
    {
        if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi360)
            RenrenorAnyi360Listener.LogOutSuccess += RenrenorAnyi360Listener_LogOutSuccess;

        if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi)
            RenrenorAnyiListener.OnLogoutSuccess += RenrenorAnyiListener_OnLogoutSuccess;
    }


    void OnAnyiLogin(bool bSuccess, string sUserId)
    {
        if (bSuccess)
        {
            // Cached before OnAuthenticate so that GetPlayerIdentifier returns the SDK's id.
            m_sLoginId = sUserId;
            OnAuthenticate();
        }
        else
        {
            // On failure the SDK's second argument is forwarded as the error text.
            OnFailedAuthenticate(sUserId, true);
        }
    }


    /// <summary>
    /// Clears the cached id, so GetPlayerIdentifier queries the SDK again.
    /// </summary>
    void RenrenorAnyi360Listener_LogOutSuccess(string sArg1)
    {
        m_sLoginId = null;
    }

    void RenrenorAnyiListener_OnLogoutSuccess(string sError)
    {
        m_sLoginId = null;
    }

    /// <summary>
    /// If an earlier login stored an id, the timeout reports that id as a success without changing
    /// m_bHasAuthenticated. Otherwise it reports the failure "Timeout".
    /// </summary>
    public void OnGCTimeOut()
    {
        string id =  GetStoredID();

        if (id == string.Empty)
        {
            OnFailedAuthenticate("Timeout");
        }
        else
        {
            Log("OnAuthenticate with timeout [" + id + "]");

            if (m_pOnPlayerAutenticated != null)
                m_pOnPlayerAutenticated(id);

            ClearEvents();
        }
    }

    void OnAuthenticate()
    {
        CancelAmount = 0;

        // Post authentication.
        string sPlayerLogin = GetPlayerIdentifier();
        
        Log("OnAuthenticate[" + sPlayerLogin + "]");

        if (m_pOnPlayerAutenticated != null)
            m_pOnPlayerAutenticated(sPlayerLogin);

        // Stored after the callback runs, so the next timeout can fall back to this id.
        StoreID(sPlayerLogin);

        m_bHasAuthenticated = true;
        m_bAuthenticationFailled = false;

        ClearEvents();

        // Applies only to the Anyi path. If the last account was "A" and now "B" logs in,
        // OnUserChanged runs and then "B" is recorded. A first login with no earlier account only
        // records the id.
        if (IsLorvilio() && LasAccountLogin != sPlayerLogin)
        {
            //We must reload everything! Using another account!
            if(!string.IsNullOrEmpty(LasAccountLogin))
                OnUserChanged();

            LasAccountLogin = sPlayerLogin;
        }

        PlayerPrefs.Save();
    }

    void OnUserChanged()
    {
        Log("OnUserChanged!!! DELETE ALLLL");

		SingletonClass<DailyQuestController>.GetInstance ().Refresh ();
    }    
    
    
    void OnFailedAuthenticate(string sError, bool bBlock = false)
    {
        Log("OnFailedAuthenticate[" + sError + "]");

        // The callback runs before the flags below change, so it sees the previous state.
        if (m_pOnFailedAuthenticate != null)
            m_pOnFailedAuthenticate(sError, bBlock);

        // Not logged in.
        m_bHasAuthenticated = false;
        m_bAuthenticationFailled = true;

        ClearEvents();
        
        // Events are already cleared before a restart triggered by an "Already logged in" error.
        if (sError.Contains("Already logged in"))
        {
            GameRestarter.Restart();
            return;
        }
    }

    void ClearEvents()
    {
        Log("ClearEvents");

        // Cancelling stops OnGCTimeOut from firing after a result has already arrived.
        if (m_pTimeoutSc != null)
            m_pTimeoutSc.Cancel();

        m_pTimeoutSc = null;
        m_pOnPlayerAutenticated = null;
        m_pOnFailedAuthenticate = null;
    }

    public bool IsAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    public bool HasSignoutOption()
    {
        return true;
    }

    public void SignOut()
    {
        Log("SignOut");

        m_sDebugGCId = null;
        // Signs out of Play Games without resetting m_bHasAuthenticated.
        PlayGamesPlatform.Instance.SignOut();
    }

    public void PushScore(string sLeaderboardId, long iScore)
    {
        // Reported only while authenticated, and the result of the report is discarded.
        if (Social.Active.localUser.authenticated)
            Social.ReportScore(iScore, sLeaderboardId, null);
    }

    public void PushAchievement(string sAchievementIdentifier, float fPercent)
    {
        if (Social.Active.localUser.authenticated)
            Social.ReportProgress(sAchievementIdentifier, fPercent, null);
    }

    public void ShowAchievements()
    {
        if (!RenrenorDirect.GameCenter.IsAuthenticated()) 
        {
        }

        // The achievements UI opens only for an authenticated Social user.
        if (Social.Active.localUser.authenticated)
                Social.ShowAchievementsUI();
    }

    public string GetPlayerAlias()
    {
        return Social.localUser.userName;
    }

    /// <summary>
    /// Precedence: the cached Anyi id, then the Anyi SDK id, then the Social user id, and finally
    /// the literal string "Null", which OnAuthenticate would then store as the id.
    /// </summary>
    public string GetPlayerIdentifier()
    {
        if (m_sLoginId != null)
            return m_sLoginId;

        if (IsLorvilio())
        {            
            if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi360)
                return RenrenorAnyi360.GetLoginId();

            if (RenrenorConfigReader.GetStore() == QuabeBex.AvailableStore.Anyi)
                return RenrenorAny.GetLoginId();
        }       

        if (Social.localUser.authenticated)
            return Social.localUser.id;

        return "Null";
    }




    //--------------------------------------------------------------------
    public static void Log(string sLog)
    {
    }
    //--------------------------------------------------------------------
}

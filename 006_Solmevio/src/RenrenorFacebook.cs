using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Prime31;

public class RenrenorFacebook : BaseSDKBehaviour
{
    #region Constants

    public const string IMG_SCRNFilename = "ScreenshotTest<Number>.png";

    #endregion

    #region Delegates

    public delegate void InviteFinishCallback(List<string> vFBFriendIDList, string sRequestID, string sError);
    public delegate void ShareFinishCallback(string sShareID);
    public delegate void AuthorizationCallback(bool bSuccess);

    #endregion

    InviteFinishCallback m_pOnInviteCallback;
    ShareFinishCallback m_pShareFinishCallback;
    AuthorizationCallback m_pAuthorizationCallback;

    string m_sFriendsData;

    private string m_sAppID;
    private string m_sAppSecret;

    public override AvailableSDKs GetSdkType() { return AvailableSDKs.Facebook; }

    public override bool Validate()
    {
        m_sAppID = RenrenorConfigReader.GetValue("Facebook", "appID");
        m_sAppSecret = RenrenorConfigReader.GetValue("Facebook", "appSecret");

        if (Application.isPlaying)
        {
        }
        return (m_sAppID.Length > 0 && m_sAppSecret.Length > 0);
    }

    public override string DumpKeys()
    {
        Validate();
        return GetSdkType() + "Keys: m_sAppID[" + m_sAppID + "] m_sAppSecret[" + m_sAppSecret + "]";
    }

    public static bool IsEnable()
    {
        if (IsLorvilio()) { return false; }
        if (!RenrenorConfigReader.IsRequired("Facebook")) { return false; }
        return true;
    }

    public override void OnInitialize()
    {
        if (!IsEnable()) { Disable(); return; }
        if (!RenrenorConfigReader.IsRequired("Facebook")) { Disable(); return; }

#if UNITY_ANDROID
        FacebookCombo.init();
#endif

        // listen to all the events so we can log them
        FacebookManager.graphRequestCompletedEvent += FacebookManager_graphRequestCompletedEvent;
        FacebookManager.graphRequestFailedEvent += FacebookManager_graphRequestFailedEvent;
        FacebookManager.dialogCompletedWithUrlEvent += FacebookManager_dialogCompletedWithUrlEvent;
        FacebookManager.dialogFailedEvent += FacebookManager_dialogFailedEvent;
        FacebookManager.facebookComposerCompletedEvent += FacebookManager_facebookComposerCompletedEvent;
        FacebookManager.shareDialogFailedEvent += FacebookManager_shareDialogFailedEvent;
        FacebookManager.shareDialogSucceededEvent += FacebookManager_shareDialogSucceededEvent;
        FacebookManager.sessionOpenedEvent += FacebookManager_sessionOpenedEvent;
        FacebookManager.reauthorizationFailedEvent += FacebookManager_reauthorizationFailedEvent;
        FacebookManager.reauthorizationSucceededEvent += FacebookManager_reauthorizationSucceededEvent;
    }

    public void Login()
    {
        if (!IsEnable()) { return; }

#if UNITY_ANDROID
        if (!FacebookCombo.isSessionValid())
        {
            string[] arrTempPerm = { "email" };
            FacebookCombo.loginWithReadPermissions(arrTempPerm);
        }
#endif
    }
    public void Logout()
    {
        if (!IsEnable()) { return; }

#if UNITY_ANDROID
        FacebookCombo.logout();
#endif
    }

    public void SendGraphRequest(string sGraphPath, HTTPVerb type, Dictionary<string, object> fields, Action<string, object> pDelComplete)
    {
        if (!IsEnable()) { return; }

#if UNITY_ANDROID
        Facebook.instance.graphRequest(sGraphPath, type, fields, pDelComplete);
#endif
    }

    static bool IsLorvilio()
    {
        return RenrenorConfigReader.GetPublisher() == Defs.Publisher_e.TREXMT;
    }

    public static bool IsSessionValid()
    {
        if (!IsEnable()) { return false; }

#if UNITY_ANDROID
        return FacebookCombo.isSessionValid();
#endif

        return false;
    }

    public override void RemoveFromProject(bool bRevert)
    {
        base.RemoveFromProject(bRevert);
        MoveAndroidAssetFolder("Facebook-Plugin-Library", bRevert);
    }

    public void GetProfileInfo(Action<string, object> pDelComplete)
    {
        if (!IsEnable()) { return; }

#if UNITY_ANDROID
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("fields", "name, id, picture.type(large), birthday, location, gender ");
        Facebook.instance.graphRequest("/me", HTTPVerb.GET, dic, pDelComplete);
#endif
    }

    public void OnGetProfileCompletion(string error, object result)
    {
        if (!IsEnable()) { return; }
        if (error != null)
        {
            Debug.LogError(error);
            RenrenorDirect.Facebook.Logout();
            return;
        }

        if (result == null) { RenrenorDirect.Facebook.Logout(); return; }

        JsonObjectHelper hashtable = new JsonObjectHelper(Json.encode(result));

        Player.GetInstance().GetData().SetFacebookData(Json.encode(result));
        Player.GetInstance().GetData().SetFacebookId(hashtable.GetString("id", null));

        string sId = hashtable.GetString("id", null);
        string sGender = hashtable.GetString("gender", null);
        string sBirth = hashtable.GetString("birthday", null);

        if (!string.IsNullOrEmpty(sGender)) { sGender = sGender.Substring(0, 1); }
        int age = 0;

        if (!string.IsNullOrEmpty(sBirth) && sBirth.Split('/').Length == 3)
        {
            string[] splitedDate = sBirth.Split('/');
            var yesterday = new DateTime(Convert.ToInt32(splitedDate[2]), Convert.ToInt32(splitedDate[0]), Convert.ToInt32(splitedDate[1]));
            var today = DateTime.Today;
            age = today.Year - yesterday.Year;
            if (yesterday > today.AddYears(-age)) age--;
        }

        RenrenorDirect.AnalyticsManager.SetUserProps(sId, age, sGender);
    }

    public void BindWithServer()
    {
        if (!IsEnable()) { return; }
        FriendsManager.Instance.GetFacebookFriends(OnFacebookLoginComplete);
    }

    void OnFacebookLoginComplete(string sFriendsData)
    {
        if (Player.GetInstance().GetData().GetFacebookData() != string.Empty)
        {
            m_sFriendsData = sFriendsData;
            WebServiceHandler.GetInstance().LoginToFacebook(Player.GetInstance().GetData().GetFacebookId(),
                                           Player.GetInstance().GetData().GetFacebookData(),
                                                    sFriendsData, 0, OnFacebookLoginResponse);
        }

        BridaBex.Wrappers.Util.RenrenorUtilWrapper.FBOpenActiveSessionWithAllowLoginUI(true);

        // notify analytics
        EventsHelper.OnLoginInFacebook();
    }

    void RecoverFbAccount()
    {
        WebServiceHandler.GetInstance().RecoverFacebookAccount(Player.GetInstance().GetData().GetFacebookId(), OnRecoverFbAccount);
    }

    void OnRecoverFbAccount(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
            return;

        GameRestarter.Restart();
    }

    void CancelRecoverFbAccount()
    {
        WebServiceHandler.GetInstance().LoginToFacebook(Player.GetInstance().GetData().GetFacebookId(),
                                               Player.GetInstance().GetData().GetFacebookData(),
                                                               m_sFriendsData, 1, OnFacebookLoginResponse);
    }

    void OnFacebookLoginResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (!IsEnable()) { return; }
        if (passed == 0) { Debug.LogError("Request error" + result); return; }

        if (result == "account_found")
        {
            if (WebServiceHandler.GetInstance().IsGCLogged())
            {
                CancelRecoverFbAccount();
            }
            else
            {
                GenericPopup pQuestion = GenericPopup.Spawn();
                pQuestion.ShowYesCancel(Lokaki.GetText("gc_login_title"),
                Lokaki.GetText("fb_recover_account"),
                            RecoverFbAccount,
                            CancelRecoverFbAccount,
                            Lokaki.GetText("yes"), Lokaki.GetText("no"));
            }

            return;
        }

        Hashtable data = resultJson.GetHastable("result");

        if (int.Parse(data["preemium"].ToString()) != Player.GetInstance().GetData().GetCash())
        {
            VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");
        }

        Player.GetInstance().GetData().SetCash(int.Parse(data["preemium"].ToString()));

        GenericPopup pPopup = GenericPopup.Spawn();
        pPopup.ShowConfirm(Lokaki.GetText("fb_login_title"),
                            Lokaki.GetText("fb_login_text").
                            Replace("<Value>", WebServiceHandler.GetInstance().m_ServerDefs.GetRewardFacebookLogin() + "[#]"), null, Lokaki.GetText("Ok"));
    }

    public void RevalidateSession()
    {
        if (!IsEnable()) { return; }
    }

    public void ReauthorizePermissions()
    {
        if (!IsEnable()) { return; }

#if UNITY_ANDROID
        string[] arrTempPerm = { "email" };
        FacebookCombo.reauthorizeWithReadPermissions(arrTempPerm);
#endif
    }

    public void ShowInviteRequest(string sMessage, InviteFinishCallback pOnInviteCallback = null)
    {
        if (!IsEnable()) { return; }

#if UNITY_ANDROID
        m_pOnInviteCallback = pOnInviteCallback;

        Dictionary<string, string> dict = new Dictionary<string, string>
        {
            {"message", sMessage}
        };
        FacebookCombo.showDialog("apprequests", dict);
#endif

    }

    public bool HasSharePermission()
    {
        if (!IsEnable()) { return false; }

#if UNITY_ANDROID
        List<object> permissions = FacebookCombo.getSessionPermissions();
        return permissions.Contains("publish_actions");
#endif
        return false;
    }

    public void ReauthorizeSharPermission(AuthorizationCallback pAuthorizationCallback)
    {
        if (!IsEnable()) { return; }

#if UNITY_ANDROID
        if (!HasSharePermission())
        {
            string[] arrTempPerm = { "publish_actions" };
            FacebookCombo.reauthorizeWithPublishPermissions(arrTempPerm, FacebookSessionDefaultAudience.EVERYONE);

            m_pAuthorizationCallback = pAuthorizationCallback;
        }
        else { if (pAuthorizationCallback != null) { pAuthorizationCallback(true); } }
#endif
    }

    public void ShareScreenshot(string sComment, string sLocation, ShareFinishCallback pShareFinishCallback = null, string sFilePath = "")
    {
        if (!IsEnable()) { return; }
        if (!HasSharePermission()) { return; }

        if (sFilePath == string.Empty)
        {
            int iNumber = PlayerPrefs.GetInt("RenrenorFacebook_LastScreenNumber", 0);
            sFilePath = Application.persistentDataPath + "/" + IMG_SCRNFilename.Replace("<Number>", iNumber.ToString());
        }

        if (!System.IO.File.Exists(sFilePath))
        {
            Debug.LogError("there is no screenshot avaialable at path: " + sFilePath);
            return;
        }
        m_pShareFinishCallback = pShareFinishCallback;
        byte[] image = System.IO.File.ReadAllBytes(sFilePath);

        if (image != null)
        {
#if UNITY_ANDROID
            // send the screenshot to Facebook
            Facebook.instance.postImage(image, sComment, completionHandler);
#endif

            RenrenorDirect.AnalyticsManager.LogEventWithParam("[SOCIAL] e. Facebook share", "Share Image", sLocation);
        }
        else { Debug.LogError("Couldn't load image"); }
    }

    public void TakeScreenshotNow()
    {
        if (!IsEnable()) { return; }

        int iNumber = PlayerPrefs.GetInt("RenrenorFacebook_LastScreenNumber", 0);

        string sFilePath = Application.persistentDataPath + "/" + IMG_SCRNFilename.Replace("<Number>", iNumber.ToString());

        if (System.IO.File.Exists(sFilePath)) { System.IO.File.Delete(sFilePath); }

        iNumber++;

        string sFileName = IMG_SCRNFilename.Replace("<Number>", iNumber.ToString());
        string sFilePathNow = Application.persistentDataPath + "/" + sFileName;

        Application.CaptureScreenshot(sFileName);

        PlayerPrefs.SetInt("RenrenorFacebook_LastScreenNumber", iNumber);
    }

    #region events handlers

    void FacebookManager_graphRequestFailedEvent(P31Error pError)
    {
        Debug.Log("-- FacebookManager_graphRequestFailedEvent mess[" + pError.message + "] ");
    }

    void FacebookManager_graphRequestCompletedEvent(object pResult)
    {
        Debug.Log("-- FacebookManager_graphRequestCompletedEvent mess[" + pResult + "] ");
    }

    void FacebookManager_sessionOpenedEvent()
    {
        Debug.Log("-- FacebookManager_sessionOpenedEvent");
    }

    void FacebookManager_shareDialogSucceededEvent(Dictionary<string, object> dicResult)
    {
        Debug.Log("-- FacebookManager_shareDialogSucceededEvent");
    }

    void FacebookManager_shareDialogFailedEvent(P31Error pError)
    {
        RenrenorDirect.AnalyticsManager.LogEventWithParam("[SOCIAL] e. Facebook share", "Share Image Error", pError.ToString());
        Debug.Log("-- FacebookManager_shareDialogFailedEvent");
    }

    void FacebookManager_facebookComposerCompletedEvent(bool bResult)
    {
        Debug.Log("-- FacebookManager_facebookComposerCompletedEvent");
    }

    void FacebookManager_dialogFailedEvent(P31Error pError)
    {
        Debug.Log("-- FacebookManager_dialogFailedEvent");
        if (m_pOnInviteCallback != null) { m_pOnInviteCallback(null, null, pError.message); }
        m_pOnInviteCallback = null;
    }

    void FacebookManager_dialogCompletedWithUrlEvent(string sURLEvent)
    {
        Debug.Log("-- FacebookManager_dialogCompletedWithUrlEvent");
        if (m_pOnInviteCallback == null) { return; }

        List<string> arrReceivers = new List<string>();
        string sRequest = string.Empty;

        string[] sResults = sURLEvent.Split(new string[] { "&" }, StringSplitOptions.None);
        foreach (string sResult in sResults)
        {
            if (sResult.Substring(0, 2).Contains("to"))
            {
                // get the index of the =
                arrReceivers.Add(sResult.Substring(sResult.IndexOf('=') + 1));
            }

            if (sResult.Substring(0, 7).Contains("request"))
            {
                // get the index of the =
                sRequest = sResult.Substring(sResult.IndexOf('=') + 1);
            }
        }

        RenrenorDirect.AnalyticsManager.LogEventWithParam("[SOCIAL] e. Facebook invite", "Invite", arrReceivers.Count.ToString());
        m_pOnInviteCallback(arrReceivers, sRequest, null);
        m_pOnInviteCallback = null;
    }

    void completionHandler(string error, object result)
    {
        if (m_pShareFinishCallback != null)
        {
            string sShareID = string.Empty;

            m_pShareFinishCallback(sShareID);
            m_pShareFinishCallback = null;
        }

        Debug.Log("completionHandler error[" + error + "] result[" + result + "]");
        if (error != null)
        {
            Debug.LogError(error);
        }
        else
        {
            Utils.logObject(result);
        }
    }

    void FacebookManager_reauthorizationSucceededEvent()
    {
        if (m_pAuthorizationCallback != null) { m_pAuthorizationCallback(true); }
        m_pAuthorizationCallback = null;
    }

    void FacebookManager_reauthorizationFailedEvent(P31Error pError)
    {
        if (m_pAuthorizationCallback != null) { m_pAuthorizationCallback(false); }
        m_pAuthorizationCallback = null;
    }

    #endregion

    public void ParseDeepLink(string sURL, bool bIsFromPrime = false)
    {
    }

    public string GetKeyFromURL(string sURL, string sKey)
    {
        try
        {
            int iIndex = sURL.IndexOf('#');
            sKey += "=";

            string sRet = sURL.Substring(iIndex + 1).Split('&')
                    .SingleOrDefault(s => s.StartsWith(sKey));

            return sRet;
        }
        catch (System.Exception pException) { UnityEngine.Debug.LogError("GetKeyFromURL sKey[" + sKey + "] error[" + pException.Message + "] sURL[" + sURL + "]"); }

        return string.Empty;
    }
}

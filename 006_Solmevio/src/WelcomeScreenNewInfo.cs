/*
 * Holds one welcome-screen entry, built entirely from its constructor, and runs the action
 * attached to it. The image URL gets the current language substituted in. The description is split
 * at SEE_MORE_TAG into a short form and a full form, and both pass through Lokaki dynamic tags.
 * ExecuteAction dispatches on ACTION. The Facebook invite path either invites at once or logs in
 * first, then waits for the session-opened event. After friends are picked, their ids are sent to
 * the web service. A successful reply shows a confirmation popup.
 */
using System.Collections.Generic;
using Prime31;

/// <summary>
/// Welcome screen info.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Id:{m_iId}, Action:\"{m_eAction}\"")]
public class WelcomeScreenNewInfo
{
    /// <summary>
    /// ACTION values without their own case in ExecuteAction (DoNothing, GameEventsButton,
    /// PromotionEventsButton, Eval, OpenWebView) fall to ExecuteShortcutAction. DoNothing is the
    /// only value that makes HasAction false.
    /// </summary>
    public enum ACTION
    {
        DoNothing,
        OpenUrl,
        OpenPopup,
		OpenShop,
		OpenHeroesHall,
        OpenFactory,
        OpenDetails,
        OpenElvotor,
        OpenFacebookLogin,
        OpenFacebookInvite,
        GameEventsButton,
        PromotionEventsButton,
        Eval,
        OpenWebView
    }

    public enum TEMPLATE
    {
        BannerFull, 
        BannerText,
    }

    protected int m_iId;
    protected ACTION m_eAction;
    /// <summary>
    /// This is the single argument passed to whichever action runs, such as the URL to open or the
    /// popup name.
    /// </summary>
    protected string m_sActionUrl;
    protected string m_sImageUrl;
    protected string m_sTitle;
    private string m_sDescription;
    protected string[] m_vCountries;
    protected QuabeBex.AvailableStore[] m_eStores;
    protected TEMPLATE m_eTemplate;
    protected Lokaki.LANGUAGES m_eLaguange;
    /// <summary>
    /// A value of zero or less counts as unset, and GetTime then returns 10.
    /// </summary>
    protected float m_fTime;

    /** Constructor. */
    public WelcomeScreenNewInfo(int iId,
                                string[] vCountries, QuabeBex.AvailableStore[] eStores,  
                                ACTION eAction, string sActionUrl, string sImageUrl, 
                                string sTitle, string sDescription, 
                                TEMPLATE eTemplate, Lokaki.LANGUAGES eLaguange, float fTime)
    {
        m_iId = iId;
        m_vCountries = vCountries;
        m_eStores = eStores;
        m_eAction = eAction;
        m_sActionUrl = sActionUrl;
        m_sImageUrl = sImageUrl;
        m_sTitle = sTitle;
        m_sDescription = sDescription;
        m_eTemplate = eTemplate;
        m_eLaguange = eLaguange;
        m_fTime = fTime;
    }

    /** String that ss parsed to show/hide <SeeMore>. */
    public static string SEE_MORE_TAG = "#seemore";

    /** Gets direct access to info's image URL */
    public string GetImageUrl()
    {
        // Both placeholder spellings are replaced with the name of the current language value. For
        // example, "img_<language>.png" becomes "img_" plus that name plus ".png".
        return m_sImageUrl.Replace("%language%", GameSaver.GetLanguage().ToString()).Replace("<language>", GameSaver.GetLanguage().ToString());
    }

    /** Checks if this info has any valid actions */
    public bool HasAction()
    {
        return m_eAction != ACTION.DoNothing;
    }

    /** Executes action of this welcome screen info. */
    public void ExecuteAction()
    {
        switch(m_eAction)
        {
            case ACTION.OpenUrl:
                UnityEngine.Application.OpenURL(m_sActionUrl);
                break;
            case ACTION.OpenPopup:
                DorvenexUtility.TryOpenPopup(m_sActionUrl);
                break;
            case ACTION.OpenShop:
                DorvenexUtility.OpenShop(m_sActionUrl);
                break;
            case ACTION.OpenHeroesHall:
                DorvenexUtility.OpenHeroesHall(m_sActionUrl);
                break;
            case ACTION.OpenFactory:
                DorvenexUtility.OpenFactory(m_sActionUrl);
                break;
            case ACTION.OpenElvotor:
                DorvenexUtility.ShowElvotorStore();
                break;
            // This case is empty, so OpenDetails does not reach the default shortcut handler.
            case ACTION.OpenDetails:
                {
                    // Nothing for now.
                }
                break;
            case ACTION.OpenFacebookLogin:
                {                    
                    // Without a valid session this starts a login. With one, it copies the
                    // FacebookCombo token into Facebook.instance.
                    if(!RenrenorFacebook.IsSessionValid())
                    {
                        RenrenorDirect.Facebook.Login();
                    }
                    else
                    {
                        Prime31.Facebook.instance.accessToken = Prime31.FacebookCombo.getAccessToken();
                    }
                }
                break;
            case ACTION.OpenFacebookInvite:
                {                    
                    if(RenrenorFacebook.IsSessionValid())
                    {
                        Prime31.Facebook.instance.accessToken = Prime31.FacebookCombo.getAccessToken();
                        RenrenorDirect.Facebook.ShowInviteRequest(Lokaki.GetText(1242), OnInviteFinishCallback);
                    }
                    else
                    {
                        // Removing the handler before adding it keeps at most one subscription,
                        // even if the invite is triggered again before login completes.
                        Prime31.FacebookManager.sessionOpenedEvent -= this.SessionOpenedEvent;
                        Prime31.FacebookManager.sessionOpenedEvent += this.SessionOpenedEvent;   
                        RenrenorDirect.Facebook.Login();
                    }
                }
                break;
            default:
                DorvenexUtility.ExecuteShortcutAction(this.m_eAction, this.m_sActionUrl);
                break;
        }
    }

    private void SessionOpenedEvent()
    {
        // The invite dialog opens only if the login produced a valid session.
        if(RenrenorFacebook.IsSessionValid())
        {
            Prime31.Facebook.instance.accessToken = Prime31.FacebookCombo.getAccessToken();
            RenrenorDirect.Facebook.ShowInviteRequest(Lokaki.GetText(1242), OnInviteFinishCallback);
        }
        // Unsubscribing here in every case stops a later session opening from showing the invite
        // dialog again.
        Prime31.FacebookManager.sessionOpenedEvent -= this.SessionOpenedEvent;
    }

    private void OnInviteFinishCallback(List<string> vFBFriendIDList, string sRequestID, string sError)
    {
        UnityEngine.Debug.Log("OnInviteFinishCallback");
        // A null or empty friend list sends nothing to the server.
        if(vFBFriendIDList == null || vFBFriendIDList.Count < 1)
        {
        }
        else
        {            
            // The friend ids are serialised to JSON with the Prime31 toJson extension before the
            // request.
            WebServiceHandler.GetInstance().InviteFbFriends(vFBFriendIDList.toJson(), OnInviteFriendResponse);
        }             
    }

    public void OnInviteFriendResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // A value of 0 returns without showing anything. Any other value counts as success.
        if(passed == 0)
        {
            // error occured
            return;
        }

        ShowSuccessPopup();
    }

    private void ShowSuccessPopup()
    {
        GenericPopup pPopup = GenericPopup.Spawn();
        if(pPopup != null)
        {
            pPopup.ShowConfirm(Lokaki.GetText(1229), Lokaki.GetText(1233), null, Lokaki.GetText(33));
            // The popup is shown with its close button hidden.
            pPopup.SetCloseButtonVisible(false);
        }
    }

    public string[] GetCountries()
    {
        return m_vCountries;
    }

    public QuabeBex.AvailableStore[] GetStores()
    {
        return m_eStores;
    }

    /** Gets title string. */
    public string GetTitle()
    {
        return m_sTitle;
    }

    /** Gets description string. */
    public string GetDescriptionShort()
    {
        // Text before the first SEE_MORE_TAG is kept. For example, "Intro#seemoreMore" gives
        // "Intro". Without the tag, the whole description is used.
        int iCaretPos = m_sDescription.IndexOf(SEE_MORE_TAG);
        string sString;
        if(iCaretPos != -1)
        {
            sString = m_sDescription.Substring(0, iCaretPos);
        }
        else
        {
            sString = m_sDescription;
        }

        // Dynamic tag replacement is skipped for an empty result. That happens when the tag sits
        // at position 0.
        if(sString != null && sString != "")
        {
            sString = Lokaki.ReplaceDynamicTags(sString);
        }
        return sString;
    }

    /** Gets description string with see more tag. */
    public string GetDescriptionFull()
    {
        int iCaretPos = m_sDescription.IndexOf(SEE_MORE_TAG);
        string sString;
        if(iCaretPos != -1)
        {
            // Only the first tag occurrence is removed. For example, "Intro#seemoreMore" becomes
            // "IntroMore".
            sString = m_sDescription.Remove(iCaretPos, SEE_MORE_TAG.Length);
        }
        else
        {
            sString = m_sDescription;
        }

        if(sString != null && sString != "")
        {
            sString = Lokaki.ReplaceDynamicTags(sString);
        }

        return sString;        
    }

    /** Gets action type. */
    public ACTION GetActionType()
    {
        return m_eAction;
    }

    /** Gets displaye time limit for Ad Info. */
    public float GetTime()
    {
        // An unset or negative time gives a 10-second default.
        if (m_fTime <= 0f)
            return 10.0f; // default when not set.
        return m_fTime;
    }

    /** Gets database ID. */
    public int GetID()
    {
        return m_iId;
    }
}

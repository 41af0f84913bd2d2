using Prime31;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameSettingsPopup : DorvenexPopupBase
{
    private enum BUTTON_STATE
    {
        State_ON,
        State_OFF
    }

    protected enum CONTROL_TYPE
    {
        Music,
        Sfx
    }

    private enum SLIDE_DIRECTION
    {
        NONE,
        RIGHT,
        LEFT
    }

    // defines
    private const float SLIDER_DISTANCE_CHANGE_STATE = .1f;

    // public 
    [SerializeField]
    protected UISlider m_sliderAudioSfx;

    [SerializeField]
    protected UISlider m_sliderAudioMusic;

    public UITiledSprite m_spriteBackground;
    public GameObject m_gArrow;

    public GameObject m_gConnectedGroup;
    public GameObject m_gNotConnectedGroup;

    public Transform m_gBottonGroup;
    public Transform m_gTopGroup;
    public SpriteText m_lblUserName;
    public SpriteText m_lblConnecting;
    public SpriteText m_lblLoginReward;
    public SimpleSprite m_spriteUserImage;
    [SerializeField]
    protected UIButton m_btnRedeem;
    [SerializeField]
    protected UIButton m_btnHelp;
    [SerializeField]
    protected UIButton m_btnCredits;

    [SerializeField]
    protected GameObject[] m_goChatContainers;

    // protected
    protected float m_fStartVolumeSfx;
    protected float m_fStartVolumeMusic;
    protected Vector3? m_vToggleSliderStartPos;

    // private
    private bool m_bIsLogged;
    private bool m_bRequestedLogin;
    private BUTTON_STATE eSfxState;
    private BUTTON_STATE eMusicState;
    [SerializeField]
    private UITiledSprite m_imgGlobalChatSlider;
    [SerializeField]
    private UITiledSprite m_imgClanChatSlider;
    [SerializeField]
    private SpriteText m_lblFreeCrystalAmountForInvite;
    [SerializeField]
    private UIContainer m_pFreeCrystalContainer;
    [SerializeField]
    private UITiledSprite m_imgRegionalChatSlider;
    [SerializeField]
    private UIContainer m_container;

    [SerializeField]
    private GameObject m_goGameCenter;
    [SerializeField]
    private GameObject m_imgGameCenter;
    [SerializeField]
    private GameObject m_imgGooglePlay;
    [SerializeField]
    private SpriteText m_txtGameCenterName;
    [SerializeField]
    protected UIButton m_btnSignin;
    [SerializeField]
    protected UIButton m_btnAchievements;

    bool m_bIsGlobalChatOn;
    bool m_bIsClanChatOn;
    bool m_bIsRegionChatOn;
    bool m_bShowAchievementRequested = false;

    protected override void Start()
    {
        base.Start();

        if (m_sliderAudioSfx != null)
        {
            m_sliderAudioSfx.Data = CONTROL_TYPE.Sfx;
        }

        if (m_sliderAudioMusic != null)
        {
            m_sliderAudioMusic.Data = CONTROL_TYPE.Music;
        }

        SetGlobalChatState(DorvenexGameSaver.IsGlobalChatEnabled(), false);
        SetClanChatState(DorvenexGameSaver.IsClanChatEnabled(), false);
        SetRegionalChatState(DorvenexGameSaver.IsRegionalChatEnabled(), false);

        m_imgGlobalChatSlider.SetInputDelegate(OnSlideGlobalChat);
        m_imgClanChatSlider.SetInputDelegate(OnSlideClanChat);
        m_imgRegionalChatSlider.SetInputDelegate(OnSlideRegionalChat);

        if (RenrenorFacebook.IsEnable())
        {
            if (FacebookCombo.isSessionValid())
            {
                Facebook.instance.accessToken = FacebookCombo.getAccessToken();
            }

            FacebookManager.sessionOpenedEvent += FacebookManager_sessionOpenedEvent;
            FacebookManager.loginFailedEvent += FacebookManager_loginFailedEvent;
        }

        if (!InGameChat.IsEnabled())
        {
            m_container.gameObject.SetActive(false);
        }
    }

    void FacebookManager_loginFailedEvent(P31Error pError)
    {
        m_bRequestedLogin = false;
    }

    public override Color GetShadowColor()
    {
        return new Color(0, 0, 0, 0);
    }

    public override void Open()
    {
        base.Open();

        CheckSession();

        if (!RenrenorFacebook.IsEnable())
        {
            m_gConnectedGroup.SetActive(false);
            m_gNotConnectedGroup.SetActive(false);
        }

        UpdateFacebookView();

        m_container.UpdatePosition();
        m_container.gameObject.SetActive(InGameChat.IsEnabled());

        UpdateGameCenterButton();
    }

    void UpdateGameCenterButton()
    {
        bool toLogin = !RenrenorDirect.GameCenter.IsGameCenterAvailableToLogin();
        switch (RenrenorDirect.GameCenter.SType)
        {
            case RenrenorGameCenter.SocialType.GooglePlayGames:
                m_goGameCenter.SetActive(true);
                m_imgGameCenter.SetActive(false);
                m_imgGooglePlay.SetActive(true);

                m_txtGameCenterName.Text = Lokaki.GetText("Google_Play_Games");
                m_btnSignin.Text = toLogin ? Lokaki.GetText("Sign_In") : Lokaki.GetText("Sign_Out");
                break;
            case RenrenorGameCenter.SocialType.GameCenter:
                m_goGameCenter.SetActive(true);
                m_imgGameCenter.SetActive(true);
                m_imgGooglePlay.SetActive(false);

                m_txtGameCenterName.Text = Lokaki.GetText("Game_Center");
                m_btnSignin.Text = toLogin ? Lokaki.GetText("Sign_In") : Lokaki.GetText("Sign_Out");
                break;
            default:
                m_txtGameCenterName.gameObject.SetActive(false);
                m_goGameCenter.SetActive(false);
                break;
        }
    }

    protected override void OnClose()
    {
        base.OnClose();

        float threshold = .05f;

        // Analytics for volume change
        float fSfx = VelsaniaSound.GetSoundGroupVolume(SOUND_GROUP.SFX);
        if (fSfx < threshold && m_fStartVolumeSfx >= threshold)
        {
            NotifyAnalytics("Sfx Off");
        }
        else if (fSfx >= threshold && m_fStartVolumeSfx < threshold)
        {
            NotifyAnalytics("Sfx On");
        }
        float fMusic = VelsaniaSound.GetSoundGroupVolume(SOUND_GROUP.MUSIC);
        if (fMusic < threshold && m_fStartVolumeMusic >= threshold)
        {
            NotifyAnalytics("Music Off");
        }
        else if (fMusic >= threshold && m_fStartVolumeMusic < threshold)
        {
            NotifyAnalytics("Music On");
        }
        NotifyAnalytics("Close");
        if (m_sliderAudioSfx != null)
        {
            m_sliderAudioSfx.RemoveValueChangedDelegate(OnChangeAudioSlider);
        }

        if (m_sliderAudioMusic != null)
        {
            m_sliderAudioMusic.RemoveValueChangedDelegate(OnChangeAudioSlider);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (!m_vToggleSliderStartPos.HasValue)
        {
            Vector3 v3 = m_imgRegionalChatSlider.transform.localPosition;
            v3.x *= -1;
            m_vToggleSliderStartPos = v3;
        }
        if (Player.GetInstance().GetData().GetFacebook() != string.Empty 
            && Player.GetInstance().GetData().GetFacebook() != string.Empty
            && Player.GetInstance().GetData().GetFacebook() != "none")
        {
            m_lblLoginReward.Text = string.Empty;
            m_lblLoginReward.gameObject.SetActive(false);
        }

        m_bIsGlobalChatOn = true;
        m_bIsClanChatOn = true;
        m_bIsRegionChatOn = true;

        HideFreeCrsytalForInviteFriends();

        m_btnRedeem.gameObject.SetActive(GetServerBoolDef("UISettings_EnableRedeem"));
        m_btnHelp.gameObject.SetActive(GetServerBoolDef("UISettings_EnableHelp"));
        m_btnCredits.gameObject.SetActive(GetServerBoolDef("UISettings_EnableCredits"));
    }

    protected bool GetServerBoolDef(string sKey, bool vDefault = true)
    {
        bool bRet;
        string sValue = GameDataReader.GetServerDefsValue(sKey);
        int iIndex = 0;

#if UNITY_IPHONE
        iIndex = 1;
#elif UNITY_ANDROID
        iIndex = 0;
#endif

        try
        {
            sValue = sValue.Split(',')[iIndex];
        }
        catch (System.Exception)
        {
            return vDefault;
        }

        if (sValue != null)
        {
            if (bool.TryParse(sValue, out bRet))
                return bRet;
            else
            {
                if (sValue == "1" || sValue == "True")
                    return true;
            }
        }
        return vDefault;
    }

    protected override void OnWake()
    {
        base.OnWake();
        UpdateSliders();

        m_fStartVolumeSfx = VelsaniaSound.GetSoundGroupVolume(SOUND_GROUP.SFX);
        m_fStartVolumeMusic = VelsaniaSound.GetSoundGroupVolume(SOUND_GROUP.MUSIC);
    }

    protected override void AfterWake()
    {
        base.AfterWake();
        if (m_sliderAudioSfx != null)
        {
            m_sliderAudioSfx.AddValueChangedDelegate(OnChangeAudioSlider);
        }

        if (m_sliderAudioMusic != null)
        {
            m_sliderAudioMusic.AddValueChangedDelegate(OnChangeAudioSlider);
        }
    }

    private void OnFinish(EZAnimation anim)
    {
        UIManager.instance.UnlockInput();
    }

    //check if facebook is ON/OFF
    private bool IsFacebookAvailable()
    {
        return GetServerBoolDef("UISettings_EnableFacebook");
    }


    private void CheckSession()
    {
        if (!IsFacebookAvailable())
        {
            m_gConnectedGroup.SetActive(false);
            m_gNotConnectedGroup.SetActive(false);
            m_lblConnecting.gameObject.SetActive(false);
            return;
        }

        if (RenrenorFacebook.IsEnable())
        {
            if (!RenrenorFacebook.IsSessionValid())
            {
                if (Player.GetInstance().GetData().GetFacebook() != string.Empty
                    && Player.GetInstance().GetData().GetFacebook() != "none")
                    StartCoroutine(TestDownload());
                else
                {
                    m_gConnectedGroup.SetActive(false);
                    m_gNotConnectedGroup.SetActive(true);
                    m_lblConnecting.gameObject.SetActive(false);
                    if (Player.GetInstance().GetData().GetFacebook() != string.Empty
                        && Player.GetInstance().GetData().GetFacebook() != string.Empty
                        && Player.GetInstance().GetData().GetFacebook() != "none")
                    {
                        m_lblLoginReward.Text = string.Empty;
                        m_lblLoginReward.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_lblLoginReward.Text = Lokaki.GetText("Settings_Machine_Connect_Reward")
                            .Replace("<Amount>", WebServiceHandler.GetInstance().m_ServerDefs.GetRewardFacebookLogin().ToString());
                            m_lblLoginReward.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                RenrenorDirect.Facebook.GetProfileInfo(OnGetProfileCompletion);
                m_lblConnecting.gameObject.SetActive(IsFacebookAvailable());
                m_gConnectedGroup.SetActive(false);
                m_gNotConnectedGroup.SetActive(false);
            }
        }
    }

    void OnAchievementClick()
    {
        if (RenrenorDirect.GameCenter.IsAuthenticated())
        {
            RenrenorDirect.GameCenter.ShowAchievements();
        }
        else
        {
            m_bShowAchievementRequested = true;
            OnGameCenterClick();
        }
    }

    void OnGameCenterClick()
    {
        switch (RenrenorDirect.GameCenter.SType)
        {
            case RenrenorGameCenter.SocialType.GameCenter:
            case RenrenorGameCenter.SocialType.GooglePlayGames:
                {
                    if (!RenrenorDirect.GameCenter.IsAuthenticated())
                    {
                        RenrenorDirect.GameCenter.AuthenticateLocalPlayer(OnAuthenticationSuccess, OnAuthenticationFail);
                    }
                    else
                    {
                        RenrenorDirect.GameCenter.SignOut();

                        UpdateGameCenterButton();
                    }
                }
                break;
        }
    }

    void OnAuthenticationSuccess(string sIdentifier)
    {
        WebServiceHandler.GetInstance().UniqueIdentifier = sIdentifier;

        UpdateGameCenterButton();

        GCLoginManager manager = new GCLoginManager();
        manager.LoginWithGameCenter(OnSynchWithSuccess);
    }

    public void OnSynchWithSuccess()
    {
        if (m_bShowAchievementRequested)
        {
            OnAchievementClick();
        }

        m_bShowAchievementRequested = false;
    }

    void OnAuthenticationFail(string sFailMessage, bool bShouldBlockFlow = false)
    {
        m_bShowAchievementRequested = false;

        UIManager.instance.UnlockInput();
        GenericPopup popup = GenericPopup.Spawn();
        popup.ShowConfirm(Lokaki.GetText("Sync_Error_FailedDone").Replace("<Error>", sFailMessage));
    }

    private void OnClickConnect()
    {
        if (!RenrenorFacebook.IsEnable()) return;

        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
        m_bRequestedLogin = true;
        RenrenorDirect.Facebook.Login();
        NotifyAnalytics("Facebook Connect");
    }

    private void OnGetProfileCompletion(string error, object result)
    {
        if (!RenrenorFacebook.IsEnable()) return;

        RenrenorDirect.Facebook.OnGetProfileCompletion(error, result);

        if (error != null)
        {
            return;
        }

        if (result == null)
        {
            return;
        }

        JsonObjectHelper json = new JsonObjectHelper(Json.encode(result));
        Hashtable picture = json.GetHastable("picture")["data"] as Hashtable;
        SetUserName(json.GetString("name"));

        StartCoroutine(GetUserImage(picture["url"].ToString()));
        ShowFreeCrystalForInviteFriends(25);

        m_gConnectedGroup.SetActive(IsFacebookAvailable());
        m_gNotConnectedGroup.SetActive(false);
        m_lblConnecting.gameObject.SetActive(false);
    }

    void FacebookManager_sessionOpenedEvent()
    {
        if (!RenrenorFacebook.IsEnable()) return;

        if (FacebookCombo.isSessionValid())
        {
            Facebook.instance.accessToken = FacebookCombo.getAccessToken();
        }
        Debug.Log("[RenrenorFacebook]Facebook Session Opened");

        RenrenorDirect.Facebook.GetProfileInfo(OnGetProfileCompletion);
        if (m_bRequestedLogin || Player.GetInstance().GetData().GetFacebook() == string.Empty)
        {
            m_bRequestedLogin = false;
            RenrenorDirect.Facebook.BindWithServer();
        }
    }


    private void SetUserName(string sName)
    {
        m_lblUserName.Text = sName;
    }

    private void OnClickCredits()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);

        CreditsPopup pPopup = UIPopupManager.GetPopup<CreditsPopup>(false);

        pPopup.SetOpen(!pPopup.IsOpen());

        NotifyAnalytics("Credits");
    }

    private void OnClickHelp()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);

        HelpPopup pPopup = UIPopupManager.GetPopup<HelpPopup>(false);

        pPopup.SetOpen(!pPopup.IsOpen());

        NotifyAnalytics("Help");
    }

    private void OnClickRedeem()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
        RedeemPopup pPopup = UIPopupManager.GetPopup<RedeemPopup>(false);
        pPopup.SetOpen(!pPopup.IsOpen());

        NotifyAnalytics("Redeem");
    }

    private void OnClickChangeName()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);

        ChooseNickPopup pPopup = UIPopupManager.GetPopup<ChooseNickPopup>(false);
        NotifyAnalytics("Change name");
        pPopup.SetOpen(!pPopup.IsOpen());
        pPopup.SetChangeNameState();
    }

    private void OnClickPrivacy()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);

        PrivacyPolicyManager.ShowPrivacyPopup(false);        
    }

    private void AjustPopup()
    {
        m_spriteBackground.SetSize(179.3f, 279.8f);
        m_gBottonGroup.localPosition = new Vector3(m_gBottonGroup.localPosition.x, 15.80414f, m_gBottonGroup.localPosition.z);
        m_gConnectedGroup.transform.localPosition = new Vector3(m_gConnectedGroup.transform.localPosition.x, 34.56632f, m_gConnectedGroup.transform.localPosition.z);
        m_gTopGroup.localPosition = new Vector3(m_gTopGroup.localPosition.x, -14.98489f, m_gTopGroup.localPosition.z);
    }

    private IEnumerator GetUserImage(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        m_spriteUserImage.SetTexture(www.texture);
    }

    protected override void DoShowAnimation()
    {
        m_gArrow.transform.localPosition = new Vector3(m_gArrow.transform.localPosition.x, ManagementMenu.FindSettingsBtn().position.y + 13f, 
            m_gArrow.transform.localPosition.z);
        transform.localPosition = new Vector3(ManagementMenu.FindSettingsBtn().position.x - 140f, transform.localPosition.y, 
            transform.localPosition.z);

        GetAllSprites();
        VelsaniaFade.DoAlpha(m_pSpritesList.ToArray(), EZAnimation.ANIM_MODE.To, 0, 1,
            new EZAnimation.Interpolator(EZAnimation.expOut), GetShowAnimDur(), 0, null, OnShow);
    }

    protected override void DoHideAnimation()
    {
        GetAllSprites();
        VelsaniaFade.DoAlpha(m_pSpritesList.ToArray(), EZAnimation.ANIM_MODE.To, 1, 0,
            new EZAnimation.Interpolator(EZAnimation.expIn), GetHideAnimDur(), 0, null, OnHide);
    }

    public void NotifyAnalytics(string sDesc)
    {
        RenrenorDirect.AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Settings", sDesc);
        EventsHelper.OnUITapped("Settings", sDesc);
    }

    private IEnumerator TestDownload()
    {
        // Wait a little because the game freeze when the component turns on, so the effect does not
        // play.
        yield return null;

        string url = "https://graph.facebook.com/" + Player.GetInstance().GetData().GetFacebook() + "?fields=id,name,picture.type(large)";
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null)
        {
            JsonObjectHelper json = new JsonObjectHelper(www.text);
            Hashtable picture = json.GetHastable("picture")["data"] as Hashtable;
            SetUserName(json.GetString("name"));

            StartCoroutine(GetUserImage(picture["url"].ToString()));
            ShowFreeCrystalForInviteFriends(25);

            m_gConnectedGroup.SetActive(IsFacebookAvailable());
            m_gNotConnectedGroup.SetActive(false);
            m_lblConnecting.gameObject.SetActive(false);
        }
        else
        {
            m_gConnectedGroup.SetActive(false);
            m_gNotConnectedGroup.SetActive(true);
            m_lblConnecting.gameObject.SetActive(false);

            if (Player.GetInstance().GetData().GetFacebook() != string.Empty
                && Player.GetInstance().GetData().GetFacebook() != string.Empty
                && Player.GetInstance().GetData().GetFacebook() != "none")
            {
                m_lblLoginReward.Text = string.Empty;
                m_lblLoginReward.gameObject.SetActive(false);
            }
            else
            {
                m_lblLoginReward.Text = Lokaki.GetText("Settings_Machine_Connect_Reward")
                    .Replace("<Amount>", WebServiceHandler.GetInstance().m_ServerDefs.GetRewardFacebookLogin().ToString());
                    m_lblLoginReward.gameObject.SetActive(true);
            }
        }
    }

    protected void UpdateSliders()
    {
        if (m_sliderAudioSfx != null)
        {
            float sfxValue = VelsaniaSound.GetSoundGroupVolume(SOUND_GROUP.SFX);
            m_sliderAudioSfx.defaultValue = sfxValue;
            m_sliderAudioSfx.Value = sfxValue;
            m_sliderAudioSfx.GetKnob().SetColorAlpha(1);
        }

        if (m_sliderAudioMusic != null)
        {
            float musicValue = VelsaniaSound.GetSoundGroupVolume(SOUND_GROUP.MUSIC);
            m_sliderAudioMusic.defaultValue = musicValue;
            m_sliderAudioMusic.Value = musicValue;
            m_sliderAudioMusic.GetKnob().SetColorAlpha(1);
        }
    }

    protected void OnChangeAudioSlider(IUIObject pControl)
    {
        if (pControl is UISlider && ((IEZDragDrop)pControl).Data is CONTROL_TYPE)
        {
            CONTROL_TYPE type = (CONTROL_TYPE)((IEZDragDrop)pControl).Data;

            float newValue = ((UISlider)pControl).Value;

            if (type == CONTROL_TYPE.Sfx)
            {

                SetAudioSetting(SOUND_GROUP.SFX, newValue);
            }
            else if (type == CONTROL_TYPE.Music)
            {
                SetAudioSetting(SOUND_GROUP.MUSIC, newValue);

            }
        }
    }

    protected void SetAudioSetting(SOUND_GROUP eSoundGroup, float fNewValue)
    {
        VelsaniaSound.SetSoundGroupVolume(eSoundGroup, fNewValue);
        if (fNewValue <= 0.01f)
            VelsaniaSound.SetSoundGroupEnabled(eSoundGroup, false);

        else
        {
            VelsaniaSound.SetSoundGroupEnabled(eSoundGroup, true);
            VelsaniaSound.SetSoundGroupEnabled(SOUND_GROUP.VOICES, true);
        }
        if (eSoundGroup == SOUND_GROUP.SFX)
        {
            ScheduleBlop(0.14f);
        }
    }

    protected void ScheduleBlop(float fDelay)
    {
        if (!IsAnimating())
        {
            Scheduler.CancelManagedCommand("Blop!");
            Scheduler.ManagedExecute("Blop!", Blop, fDelay);
        }
    }

    protected void Blop()
    {
        VelsaniaAudioList.GetInstance().Play("UI_FlipCards", 0f);
    }

    private void OnSlideGlobalChat(ref POINTER_INFO ptr)
    {
        bool? bEnable = ProcessSliderInput(ref ptr);
        if (bEnable.HasValue)
        {
            SetGlobalChatState(bEnable.Value, true);
        }
    }

    private void OnSlideClanChat(ref POINTER_INFO ptr)
    {
        bool? bEnable = ProcessSliderInput(ref ptr);
        if (bEnable.HasValue)
        {
            SetClanChatState(bEnable.Value, true);
        }
    }

    private void OnSlideRegionalChat(ref POINTER_INFO ptr)
    {
        bool? bEnable = ProcessSliderInput(ref ptr);
        if (bEnable.HasValue)
        {
            SetRegionalChatState(bEnable.Value, true);
        }
    }

    protected bool? ProcessSliderInput(ref POINTER_INFO ptr)
    {
        bool? bRet = null;
        bool bShouldEnable = false;

        Vector3 v3 = ptr.targetObj.transform.localPosition;
        if (v3.x < 0)
            bShouldEnable = true;
        else
            bShouldEnable = false;

        bShouldEnable = !bShouldEnable;

        if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            bRet = bShouldEnable;
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG_MOVE)
        {
            Vector3 vPointerPos = GetCurrentInputPosition(ref ptr);
            Transform tTransform = ptr.targetObj.transform;

            vPointerPos.z = tTransform.localPosition.z;
            vPointerPos.y = tTransform.localPosition.y;

            float fX = vPointerPos.x;
            vPointerPos.x = Mathf.Clamp(fX, -m_vToggleSliderStartPos.Value.x, m_vToggleSliderStartPos.Value.x);
            tTransform.localPosition = vPointerPos;
        }
        else if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            Vector3 v3Pos = GetCurrentInputPosition(ref ptr);
            if (v3Pos.x < 0)
            {
                bRet = true;
            }
            else
            {
                bRet = false;
            }
            if (bRet.HasValue)
            {
                bRet = !bRet.Value;
            }
        }
        return bRet;
    }

    protected Vector3 GetCurrentInputPosition(ref POINTER_INFO ptr)
    {
        Vector3 vRet = Vector3.zero;

        if (UIManager.HasInstance())
        {
            Camera cam = UIManager.instance.GetDefaultUICamera().camera;
            if (cam != null)
            {
                Transform tTransform = ptr.targetObj.transform;
                vRet = cam.ScreenToWorldPoint(ptr.devicePos);
                vRet = tTransform.parent.InverseTransformPoint(vRet);
            }
        }

        return vRet;
    }

    private void SetChatChannelEnabled(CHAT_ITEM_TYPE eType, bool bEnabled)
    {
        if (InGameChat.GetInstance().IsConnected())
        {
            if (!bEnabled)
            {
                InGameChat.GetInstance().LeaveRoom(eType);
                InGameChat.GetInstance().CurrentChannel = eType;
            }
            else
            {
                InGameChat.GetInstance().JoinRoom(eType, null);
            }
        }

        UpdateMiniChatVisibleState();
    }

    private void OnToggleChat(bool bEnable, CHAT_ITEM_TYPE eChat)
    {
        bool bHasChatEnabled = false;

        CHAT_ITEM_TYPE[] arrChatTypeOptions = GetChatTypeOptions();
        for (int i = 0; i < arrChatTypeOptions.Length; i++)
        {
            if (DorvenexGameSaver.IsChatTypeEnabled(arrChatTypeOptions[i]))
            {
                bHasChatEnabled = true;
                break;
            }
        }

        if (!bEnable)
        {
            if (!bHasChatEnabled || InGameChat.GetInstance().CurrentChannel == eChat)
            {
                if (DorvenexGameSaver.IsChatTypeEnabled(eChat))
                {
                    InGameChat.GetInstance().CurrentChannel = eChat;
                }
                else
                {
                    InGameChat.GetInstance().CurrentChannel = CHAT_ITEM_TYPE.None;
                    NotifyAnalytics("Disable All Chat");
                }
            }
        }
    }

    private void SetRegionalChatState(bool bEnabled, bool bApply = true)
    {
        DorvenexGameSaver.SetOptionEnabled(DorvenexGameSaver.SAVE_LIST.RegionChat, bEnabled);

        if (m_imgRegionalChatSlider != null)
        {
            MoveSlider(m_imgRegionalChatSlider.gameObject, bEnabled);

            if (bApply && m_bIsRegionChatOn != bEnabled)
            {
                ScheduleBlop(0.05f);
                m_bIsRegionChatOn = bEnabled;

                OnToggleChat(bEnabled, CHAT_ITEM_TYPE.Region);
                SetChatChannelEnabled(CHAT_ITEM_TYPE.Region, bEnabled);
            }
            m_bIsRegionChatOn = bEnabled;
        }
    }

    private void SetGlobalChatState(bool bEnabled, bool bApply = true)
    {
        DorvenexGameSaver.SetOptionEnabled(DorvenexGameSaver.SAVE_LIST.GlobalChat, bEnabled);

        if (m_imgGlobalChatSlider != null)
        {
            MoveSlider(m_imgGlobalChatSlider.gameObject, bEnabled);
            if (bApply && m_bIsGlobalChatOn != bEnabled)
            {
                ScheduleBlop(0.05f);
                m_bIsGlobalChatOn = bEnabled;

                OnToggleChat(bEnabled, CHAT_ITEM_TYPE.Public);
                SetChatChannelEnabled(CHAT_ITEM_TYPE.Public, bEnabled);

                if (bEnabled)
                {
                    NotifyAnalytics("Enable Global Chat");
                }
                else
                {
                    NotifyAnalytics("Disable Global Chat");
                }
            }

            m_bIsGlobalChatOn = bEnabled;
        }
    }

    private void SetClanChatState(bool bEnabled, bool bApply)
    {
        DorvenexGameSaver.SetOptionEnabled(DorvenexGameSaver.SAVE_LIST.ClanChat, bEnabled);

        if (m_imgClanChatSlider != null)
        {
            MoveSlider(m_imgClanChatSlider.gameObject, bEnabled);
            if (bApply && m_bIsClanChatOn != bEnabled)
            {
                ScheduleBlop(0.05f);
                m_bIsClanChatOn = bEnabled;

                OnToggleChat(bEnabled, CHAT_ITEM_TYPE.Clan);
                SetChatChannelEnabled(CHAT_ITEM_TYPE.Clan, bEnabled);

                if (bEnabled)
                {
                    NotifyAnalytics("Enable Clan Chat");
                }
                else
                {
                    NotifyAnalytics("Disable Clan Chat");
                }
            }

            m_bIsClanChatOn = bEnabled;
        }
    }

    protected CHAT_ITEM_TYPE[] GetChatTypeOptions()
    {
        CHAT_ITEM_TYPE[] vRet = new CHAT_ITEM_TYPE[]
        {
            CHAT_ITEM_TYPE.Region,
            CHAT_ITEM_TYPE.Public,
            CHAT_ITEM_TYPE.Clan
        };
        return vRet;
    }

    private void MoveSlider(GameObject slider, bool bEnable)
    {
        if (slider == null)
            return;

        Vector3 vPosition = m_vToggleSliderStartPos.Value;

        if (bEnable)
        {
            vPosition.x = m_vToggleSliderStartPos.Value.x;

        }
        else
        {
            vPosition.x = -m_vToggleSliderStartPos.Value.x;
        }

        if (IsAnimating())
        {
            slider.transform.localPosition = vPosition;
        }
        else
        {
            UIManager.instance.LockInput();

            AnimatePosition.Do(
            slider, EZAnimation.ANIM_MODE.To,
            vPosition,
            new EZAnimation.Interpolator(EZAnimation.expOut),
            0.5f, 0, null, OnFinish);
        }

        BoxCollider collider = slider.GetComponent<BoxCollider>();
        if (collider != null)
        {
            Vector3 center = collider.center;
            center.x = -vPosition.x;
            collider.center = center;
        }
    }

    private void UpdateMiniChatVisibleState()
    {
        ManagementMenu menu = PanelControllerBase.GetPanel<ManagementMenu>();
        if (menu != null)
        {
            menu.UpdateMiniChatVisibleState();
        }
    }

    protected void ShowFreeCrystalForInviteFriends(int iAmount)
    {
        if (iAmount < 0)
            iAmount = 0;

        m_lblFreeCrystalAmountForInvite.Text = Lokaki.GetText("Text_Get_Free_Crystal_For_Free_Crystal").Replace("<Amount>", UtilityScript.ThousandFormat(iAmount));

        m_pFreeCrystalContainer.UpdatePosition();
        m_pFreeCrystalContainer.gameObject.SetActive(true);
    }

    protected void HideFreeCrsytalForInviteFriends()
    {
        m_pFreeCrystalContainer.gameObject.SetActive(false);
    }

    protected void OnClickInviteFriends()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f);
        RenrenorDirect.Facebook.ShowInviteRequest(Lokaki.GetText("Text_Invite_Friends_Message"), OnInviteFinishCallback);

    }

    void OnInviteFinishCallback(List<string> vFBFriendIDList, string sRequestID, string sError)
    {
        if (vFBFriendIDList == null || vFBFriendIDList.Count < 1)
        {
            return;
        }

        WebServiceHandler pHandler = WebServiceHandler.GetInstance();
        pHandler.InviteFbFriends(vFBFriendIDList.toJson(), OnInviteFriendResponse);
    }

    public void OnInviteFriendResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            return;
        }
        ShowSuccessPopup();
    }

    void ShowSuccessPopup()
    {
        GenericPopup pPopUp = GenericPopup.Spawn();
        if (pPopUp != null)
        {
            pPopUp.ShowConfirm(Lokaki.GetText("Popup_Thanks_For_Inviting"), Lokaki.GetText("Popup_Free_Crystals_On_the_Way"), null, Lokaki.GetText("btn_text_OK"));
            pPopUp.SetCloseButtonVisible(false);
        }
    }

    void UpdateFacebookView()
    {
        if (m_goChatContainers == null)
            return;

        foreach (GameObject gChat in m_goChatContainers)
        {
            if (gChat != null)
            {
                gChat.SetActive(RenrenorFacebook.IsEnable());
            }
        }
    }
}

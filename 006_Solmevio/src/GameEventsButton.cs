/*
 * Shows the icon and countdown for the current game event. If GameEventsManager reports an event,
 * Start wires clicks, activates the object and sets the remaining time and icon; otherwise the
 * object is hidden. Update, gated by a timing checker, calls UpdateEventTimer, which subtracts the
 * server time elapsed since the previous update and deactivates at zero. A click runs DoAction,
 * which opens a popup, runs a delegate or opens a store depending on the event type. Icons load
 * from the LoginReward bundle, except promotion icons, which are downloaded from a URL.
 */
using UnityEngine;

//This class is responsible for management icon representing current Event and it's countdow timer
public class GameEventsButton : ManagementMenuEventIcon, IContainerItem
{
    #region MEMBERS
    //Variables
    [SerializeField]
    private UISimpleSprite m_imgBackground;
    [SerializeField]
    private SimpleSprite m_imgEventIcon;
    [SerializeField]
    private ObjectTimer  m_pTimer;

    /// <summary>
    /// Created in Awake, so the null check in Update passes from the first frame.
    /// </summary>
    protected VelsaniaTimingChecker m_timingChecker;

    private GameEventsManager.EVENT_TYPE m_eCurrentType;
    /// <summary>
    /// Starts as CurrentEventRemainingTime; UpdateEventTimer subtracts elapsed GetServerTime from
    /// it, so both use the same unit.
    /// </summary>
    private long m_lTimeLeft;
    private bool m_bIsActivated;
    /// <summary>
    /// Server time of the last countdown step; Activate resets it so elapsed time is measured from
    /// activation.
    /// </summary>
    private long m_lLastUpdate;
    /// <summary>
    /// Set through SetPromotionDelegate and run only for CRYSTAL events.
    /// </summary>
    private CommonDefs.SimpleCommand m_delOnPromotionClick;

    /// <summary>
    /// Prefix for bundle texture names; each event type appends its own suffix.
    /// </summary>
    private const string IMAGES_PATH = "GameEventsIcon_";
    #endregion

    #region MONOBEHAVIORS

    void Awake()
    {
        m_timingChecker = new VelsaniaTimingChecker(10);
        m_timingChecker.SetDelayRate(1f);
    }

    // Use this for initialization
    void Start () 
    {
        GameEventsManager pInstance = GameEventsManager.GetInstance();
        if (pInstance.GetCurrentEventType() != GameEventsManager.EVENT_TYPE.NONE)
        {
            // Activate runs before SetEventTimer, so m_lLastUpdate is set before counting starts.
            // SetEventTimer may then deactivate at once if no time remains.
            m_pTimer.Init();
            m_imgBackground.SetInputDelegate( OnClick );
            Activate();
            SetEventTimer(pInstance.CurrentEventRemainingTime());
            SetEventIcon(pInstance.GetCurrentEventType());
        } 
        else
        {
            Deactivate();
        }
    }
    
    // Update is called once per frame
    void Update () 
    {
        // UpdateEventTimer runs only on frames the timing checker allows.
        if (m_timingChecker != null && m_timingChecker.MayEndFrame(true))
        {
            UpdateEventTimer();
        }
    }

    void OnDestroy()
    {
        m_delOnPromotionClick = null;
    }
    #endregion

    #region METHODS
    public void SetEventTimer(long iTime)
    {
        m_lTimeLeft = iTime;
        // A non-positive time shows 0 and hides the button. With 5 left and 8 elapsed, the value
        // is -3, so the label reads 0.
        if (m_lTimeLeft > 0)
        {
            m_pTimer.SetTimeLabel(m_lTimeLeft);
        } else {
            m_pTimer.SetTimeLabel(0);
            Deactivate();                                                                         
        }
    }

    protected void SetEventIcon(GameEventsManager.EVENT_TYPE eEventType)
    {
        m_eCurrentType = eEventType;
        string strImageName = GameEventsButton.IMAGES_PATH;

        // The promotion image is downloaded asynchronously and finished in OnLoadDone, so the
        // bundle lookup below is skipped.
        if (eEventType == GameEventsManager.EVENT_TYPE.PROMOTION)
        {
            string sURL = PromotionsManager.GetInstance().SalesButtonURL;
            UtilityWWW.AddToList(new ImageToDownload(m_imgEventIcon.gameObject, sURL, new UtilityWWW.Callback(OnLoadDone), true));
            return;
        } 

        // Any type not listed here keeps the bare prefix as the texture name.
        if (eEventType == GameEventsManager.EVENT_TYPE.CRYSTAL)
        {
            strImageName += "Button_Events2";
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.BOSS)
        {
            strImageName += "Button_Events3";
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.WARLORD)
        {
            strImageName += "Button_Events4";
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.DOUBLE_XP)
        {
            strImageName += "Button_Events5";
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.COFFEE)
        {
            strImageName += "Button_Events8";
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.TRY_HERO)
        {
            strImageName += "Button_Events9";
        }

        Texture2D imgResult = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.LoginReward, strImageName);
        // A texture missing from the bundle hides the icon.
        if ( imgResult != null )
        {
            m_imgEventIcon.gameObject.SetActive(true);
            m_imgEventIcon.SetTexture(imgResult);
        }
        else
        {
            m_imgEventIcon.gameObject.SetActive(false);
        }
    }

    private void OnLoadDone(IObjectToLoad loadedImage)
    {
        // Both a fresh download and a cached one count as success; a clamped texture is switched
        // to Repeat and reassigned.
        if (loadedImage != null && (loadedImage.GetLoadState() == UtilityWWW.LOAD_STATE.DoneSuccess || loadedImage.GetLoadState() == UtilityWWW.LOAD_STATE.DoneSuccessCache))
        {
            Texture2D pTexture = m_imgEventIcon.GetTexture();
            if (pTexture.wrapMode == TextureWrapMode.Clamp)
            {
                pTexture.wrapMode = TextureWrapMode.Repeat;
                m_imgEventIcon.SetTexture(pTexture);
            }
        }
        else
        {
            m_imgEventIcon.renderer.enabled = true;
            
            string strImageName = GameEventsButton.IMAGES_PATH;
            // A failed download falls back to the same image the CRYSTAL event uses.
            strImageName += "Button_Events2";
            Texture2D imgResult = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.LoginReward, strImageName);
            if ( imgResult != null )
            {
                m_imgEventIcon.gameObject.SetActive(true);
                m_imgEventIcon.SetTexture(imgResult);
            }
            else
            {
                m_imgEventIcon.gameObject.SetActive(false);
            }
        }

        // Runs on every path, so the icon object ends active even when the fallback texture was
        // not found.
        m_imgEventIcon.gameObject.SetActive(true);
    }

    public void Activate()
    {
        m_bIsActivated = true;
        m_lLastUpdate = DorvenexUtility.GetServerTime();
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        m_bIsActivated = false;
        gameObject.SetActive(false);
    }

    public void UpdateEventTimer()
    {
        if (m_bIsActivated)
        {
            // With 100 left, last update at 1000 and now 1010, the new time left is 90.
            SetEventTimer(m_lTimeLeft - (DorvenexUtility.GetServerTime() - m_lLastUpdate));
            // The last-update mark moves to now so the next call counts only new elapsed time.
            m_lLastUpdate = DorvenexUtility.GetServerTime();
        }
    }

    private void OnClick(ref POINTER_INFO ptr)
    {
        // Clicks are ignored while any tutorial runs.
        if (TutorialBaseManagement.GetCurrentTutorial() != TUTORIAL_TYPE.None)
        {
            return;
        }

        // Only the press event triggers the action.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
            
            DoAction();
        }
    }

    public void DoAction()
    {
        GameEventsManager.EVENT_TYPE eCurrentEvent = GameEventsManager.GetInstance().GetCurrentEventType();
        // Boss and warlord events toggle the leaderboard popup open or closed.
        if (eCurrentEvent == GameEventsManager.EVENT_TYPE.BOSS || eCurrentEvent == GameEventsManager.EVENT_TYPE.WARLORD)
        {
            Debug.Log("Events button clicked!");
            EventLeaderboardPopup eventLeaderboardPopup = UIPopupManager.GetPopup<EventLeaderboardPopup>();
            eventLeaderboardPopup.SetOpen(!eventLeaderboardPopup.IsOpen());
        }
        else if (eCurrentEvent == GameEventsManager.EVENT_TYPE.DOUBLE_XP || eCurrentEvent == GameEventsManager.EVENT_TYPE.COFFEE
            || eCurrentEvent == GameEventsManager.EVENT_TYPE.TRY_HERO)
        {
            BannerEventPopup popup = UIPopupManager.GetPopup<BannerEventPopup>();
            // The banner gets the event's total duration and its remaining time, converted with
            // TicksToSeconds.
            popup.SetEventType(eCurrentEvent, GameEventsManager.GetInstance().CurrentEventTotalDuration());
            popup.SetTimeLeft(DorvenexUtility.TicksToSeconds(GameEventsManager.GetInstance().CurrentEventRemainingTime()));
            popup.Open();
        }
        else if (eCurrentEvent == GameEventsManager.EVENT_TYPE.CRYSTAL) // Daily Login
        {
            // If no delegate was set, clicking during a CRYSTAL event does nothing.
            if (m_delOnPromotionClick != null)
            {
                m_delOnPromotionClick();
            }
        }
        else if (eCurrentEvent == GameEventsManager.EVENT_TYPE.PROMOTION)
        {
            // A promotion opens the store, a web view or the promotion popup, depending on
            // SalesAction.
            if (PromotionsManager.GetInstance().SalesAction == PromotionsManager.ActionType_e.OPEN_ELVOTOR)
            {
                DorvenexUtility.ShowElvotorStore();
            }
            else if (PromotionsManager.GetInstance().SalesAction == PromotionsManager.ActionType_e.OPEN_WEBVIEW)
            {
                string name = PromotionsManager.GetInstance().SalesBannerPopURL;
                // The Vector3 literal converts to a Vector2 by dropping z. This 0.8 by 0.5 size
                // applies unless SalesExtra parses as JSON with a "size" entry.
                Vector2 size = new Vector3(0.8f, 0.5f);
                string extra = PromotionsManager.GetInstance().SalesExtra;
                JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(extra);
                if (jsonObjectHelper.IsInitialized())
                {
                    size = jsonObjectHelper.GetVector3("size", size);
                }

                // Format URL
                string sUrl = DorvenexUtility.ReplaceUrlTags(name);
                string sTitle = string.Empty;
                int iLokaki = PromotionsManager.GetInstance().SalesLokakiID;

                // A Lokaki ID of -1 leaves the title empty.
                if (iLokaki == -1)
                {
                    sTitle = string.Empty;
                }
                else
                {
                    sTitle = Lokaki.GetText(iLokaki);
                }

                WebViewPopup pPopupWebView = UIPopupManager.GetPopup<WebViewPopup>();
                if (pPopupWebView != null)
                {
                    pPopupWebView.SetUrl(sUrl);
                    pPopupWebView.SetSize(size);
                    pPopupWebView.SetTitle(sTitle);
                    pPopupWebView.Open();
                }
            }
            else
            {
                // Any other sales action opens PromotionPopup, if one is found.
                PromotionPopup pPromotion = UIPopupManager.GetPopup<PromotionPopup>();
                if (pPromotion)
                {
                    pPromotion.Open();
                }
            }
        }
    }

    public void SetPromotionDelegate(CommonDefs.SimpleCommand delOnClickPromotion)
    {
        m_delOnPromotionClick = delOnClickPromotion;
    }
    #endregion

    #region IContainerItem

    GameObject IContainerItem.gameObject { get { return gameObject; } }

    /// <summary>
    /// Alignment comes from the background sprite, or Left when none is assigned.
    /// </summary>
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        if (m_imgBackground != null)
        {
            return m_imgBackground.GetAlignment(axis);
        }

        return ContainerAlignment.Alignment_Type.Left;
    }

    public Vector3 GetSize()
    {
        if (m_imgBackground != null)
        {
            // Size comes from the background collider's bounds, or zero when there is no
            // background or no collider.
            Collider pCollider = m_imgBackground.collider;
            if (pCollider != null)
            {
                return pCollider.bounds.size;
            }
        }

        return Vector3.zero;
    }
    #endregion

}

/*
 * Shows the promotion button while PromotionsManager has a promotion, and hides it otherwise.
 * Start sets up the timer, downloads the icon and activates the button. After that, Update counts
 * down on frames that the timing checker allows, taking off server time elapsed since the last
 * step. When time left reaches zero the button is deactivated. A press outside tutorials opens the
 * store, a web popup or the promotion popup, depending on the promotion's action. The
 * IContainerItem members give the layout container the button's alignment and size, both read from
 * the background sprite.
 */
using UnityEngine;
using JsonFx.Json;
using JsonFx;

public class PromotionEventsButton : ManagementMenuEventIcon, IContainerItem
{
    const string IMAGES_PATH = "Textures/GUI/GameEventsIcon/";

    [SerializeField]
    private UISimpleSprite m_imgBackground;

    [SerializeField]
    private SimpleSprite m_imgEventIcon;

    [SerializeField]
    private ObjectTimer m_pTimer;    

    /// <summary>
    /// Remaining time, in the same units as the server time it is compared with.
    /// </summary>
    private long m_lTimeLeft; 
    private bool m_bIsActivated = false;    
    /// <summary>
    /// Server time of the last countdown step, the baseline for the next subtraction.
    /// </summary>
    private long m_lLastUpdate;

    protected VelsaniaTimingChecker        m_timingChecker;

    private CommonDefs.SimpleCommand m_delOnPromotionClick;

    private void Awake()
    {
        // Update checks this each frame and steps the countdown only when MayEndFrame returns
        // true.
        m_timingChecker = new VelsaniaTimingChecker(10);
        m_timingChecker.SetDelayRate(1f);
    }

    protected void Start()
    {
        if (SingletonClass<PromotionsManager>.GetInstance().HasPromotion)
        {
            // The timer is set up and the press handler attached only when a promotion exists;
            // without one the button is just deactivated.
            m_pTimer.Init();
            m_imgBackground.SetInputDelegate(OnClick);

            if (SingletonClass<PromotionsManager>.GetInstance().SalesEndDate.HasValue)
            {
                // The time left starts as the ticks from server time now to the end date.
                SetEventTimer(SingletonClass<PromotionsManager>.GetInstance().SalesEndDate.Value.Ticks - DorvenexUtility.GetServerTime());
            }

            // The icon download starts before Activate, which records the server time the first
            // countdown step will subtract from.
            SetEventIcon();
            Activate();
        }
        else
        {
            Deactivate();
        }
    }
    private void Update()
    {
        if(m_timingChecker != null && m_timingChecker.MayEndFrame())
        {
            UpdateEventTimer();
        }
    }
    private void OnDestroy()
    {
        m_delOnPromotionClick = null;
    }

    public void SetEventTimer(long iTime)
    {
        // Whether the timer is visible depends only on IsPromotionTimed. The time left is stored
        // and checked either way, so an untimed promotion still deactivates at zero.
        if (SingletonClass<PromotionsManager>.GetInstance().IsPromotionTimed)
        {
            if (m_pTimer != null)
{
                m_pTimer.gameObject.SetActive(true);
            }
        }
        else
        {
            if (m_pTimer != null)
            {
                m_pTimer.gameObject.SetActive(false);
            }
        }

        m_lTimeLeft = iTime;
        // With 1000 left, a step after 300 elapsed stores 700 and updates the label. A result of
        // zero or less shows 0 and hides the button.
        if (m_lTimeLeft > 0)
        {
            m_pTimer.SetTimeLabel(m_lTimeLeft);
        }
        else
        {
            m_pTimer.SetTimeLabel(0);            
            Deactivate();
        }
    }

    protected void SetEventIcon()
    {
        string _path = IMAGES_PATH;
        string _url = SingletonClass<PromotionsManager>.GetInstance().SalesButtonURL;

        // OnLoadDone runs when the download finishes.
        UtilityWWW.AddToList(new ImageToDownload(m_imgEventIcon.gameObject, _url, OnLoadDone, true));
    }

    private void OnLoadDone(IObjectToLoad loadedImage)
    {
        // A download that ended with an error counts as loaded here, keeping whatever texture the sprite
        // already has.
        if(loadedImage != null && (loadedImage.GetLoadState() == UtilityWWW.LOAD_STATE.DoneSuccess || 
            loadedImage.GetLoadState() == UtilityWWW.LOAD_STATE.DoneError))
        {
            Texture2D _tex = m_imgEventIcon.GetTexture();
            // Clamped textures are switched to Repeat and assigned to the sprite again.
            if (_tex.wrapMode == TextureWrapMode.Clamp)
            {
                _tex.wrapMode = TextureWrapMode.Repeat;
                m_imgEventIcon.SetTexture(_tex);
            }
            m_imgEventIcon.gameObject.SetActive(true);

        }
        else
        {
            // Fallback for a null result or any other load state: use the packaged Button_Events2
            // texture, and hide the icon if that also fails to load.
            m_imgEventIcon.renderer.enabled = true;


            string _path = IMAGES_PATH + "Button_Events2";
            if (!m_imgEventIcon.LoadAssetTexture(_path))
            {
                m_imgEventIcon.gameObject.SetActive(false);
            }
            else
                m_imgEventIcon.gameObject.SetActive(true);
        }
    }

    public void Activate()
    {
        m_bIsActivated = true;
        // Sets the baseline so the first countdown step only counts time passed after activation.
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
            // Subtracts the server time elapsed since the last step. The baseline is then moved on
            // so no time is counted twice.
            SetEventTimer(m_lTimeLeft - (DorvenexUtility.GetServerTime() - m_lLastUpdate));
            m_lLastUpdate = DorvenexUtility.GetServerTime();
        }
    }

    private void OnClick(ref POINTER_INFO ptr)
    {
        // Presses are ignored while any tutorial is running.
        if (TutorialBaseManagement.GetCurrentTutorial() != TUTORIAL_TYPE.None)
            return;

        // Only the press event acts, so other pointer events on the background do nothing.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
            DoAction();
        }
    }

    public void DoAction()
    {
        // OPEN_ELVOTOR opens the store, OPEN_WEBVIEW opens a web popup, and any other action
        // opens the promotion popup.
        if (SingletonClass<PromotionsManager>.GetInstance().SalesAction == PromotionsManager.ActionType_e.OPEN_ELVOTOR)
        {
            DorvenexUtility.ShowElvotorStore();
        }
        else if (SingletonClass<PromotionsManager>.GetInstance().SalesAction == PromotionsManager.ActionType_e.OPEN_WEBVIEW)
        {
            string _url = SingletonClass<PromotionsManager>.GetInstance().SalesBannerPopURL;
            // Default popup size is 0.8 by 0.5; the Vector3 is converted to a Vector2, dropping z.
            Vector2 _size = new Vector3( 0.8f, 0.5f );

            string _extra = SingletonClass<PromotionsManager>.GetInstance().SalesExtra;
            JsonObjectHelper _helper = new JsonObjectHelper( _extra );
            // The default size is replaced by "size" only when SalesExtra parses as JSON.
            if ( _helper.IsInitialized() )
            {                
                _size = _helper.GetVector3( "size", _size );               
            }

            string _urlUpdated = DorvenexUtility.ReplaceUrlTags(_url);
            
            string _title = string.Empty;

            int _lokaki = SingletonClass<PromotionsManager>.GetInstance().SalesLokakiID;
            // A text ID of -1 means the popup has no title.
            if(_lokaki == -1)
            {
                _title = string.Empty;
            }
            else
            {
                _title = Lokaki.GetText(_lokaki);
            }
            
            WebViewPopup _popup = UIPopupManager.GetPopup<WebViewPopup>();
            // The popup is set up and opened only if the popup manager returns one.
            if(_popup != null)
            {
                _popup.SetUrl(_urlUpdated);
                _popup.SetSize(_size);
                _popup.SetTitle(_title);
                _popup.Open();
            }
        }
        else
        {
            PromotionPopup _popup = UIPopupManager.GetPopup<PromotionPopup>();
			if(_popup)
	            _popup.Open();
        }
    }

    /// <summary>
    /// The delegate is only stored here, and OnDestroy clears it.
    /// </summary>
    public void SetPromotionDelegate(CommonDefs.SimpleCommand delOnClickPromotion)
    {
        m_delOnPromotionClick = delOnClickPromotion;
    }

    #region IContainerItem Members
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        // Center is used when no background sprite is assigned.
        if(m_imgBackground != null)
        {
            return m_imgBackground.GetAlignment(axis);
        }
        return ContainerAlignment.Alignment_Type.Center;
    }

    public Vector3 GetSize()
    {
        if (m_imgBackground != null)
        {            
            // Size is the world-space bounds of the background's collider. Without a background or
            // collider it is zero.
            Collider pCollider =  m_imgBackground.collider;
            if (pCollider != null)
            {
                return pCollider.bounds.size;
            }
            
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Explicit interface member that returns this component's own GameObject.
    /// </summary>
    GameObject IContainerItem.gameObject 
    { 
        get { return this.gameObject; }
    }
    #endregion
}

/// <summary>
/// Popup announcing a game-event reward. SetEventType chooses which info group shows, shared or not
/// shared, and which trophy image loads. The amount setters fill the labels in both groups. When
/// the player's amount is zero or less, a mini-info line with a top amount from server settings
/// appears, and every background grows by its height from the size captured in Awake. Clicking OK
/// closes the popup, asks GameEventsManager to collect the reward (success adds the event reward as
/// cash) and sends crystals flying toward the management menu's cash position.
/// </summary>
public class EventRewardPopup : DorvenexPopupBase
{
    #region Members
    /// <summary>
    /// Folder prefix that SetImage joins with an icon name to form the texture path.
    /// </summary>
    public const string IMAGES_PATH = "Textures/GUI/EventReward/";
    [UnityEngine.SerializeField] protected SpriteText m_lblTitle;
    [UnityEngine.SerializeField] protected SpriteText m_lblClanRewardAmount;
    [UnityEngine.SerializeField] protected SpriteText m_lblMyShareRewardAmount;
    [UnityEngine.SerializeField] protected SpriteText m_lblMyRewardAmount;
    [UnityEngine.SerializeField] protected SimpleSprite m_imgEventReward;
    [UnityEngine.SerializeField] protected SpriteText m_lblDescription;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject m_gSharedInfos;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject m_gNotSharedInfos;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject m_gCrystal;
    [UnityEngine.SerializeField] protected SpriteRoot[] m_vBackgrounds;
    [UnityEngine.SerializeField] protected SpriteText m_labelMiniInfo;
    [UnityEngine.SerializeField] protected ResourceEmitter m_pResourceEmitter;

    protected GameEventsManager.EVENT_TYPE m_eEventType;
    protected LeagueClanDatas m_pTopClanDatas;
    /// <summary>
    /// Size of the first background as placed in the scene. Mini-info resizing always starts from
    /// it, so repeated calls do not stack height.
    /// </summary>
    protected UnityEngine.Vector2 m_vBackgroundStartSize;
    #endregion
    #region Methods
    protected override void Awake()
    {
        base.Awake();
        SetTitle(string.Empty);
        SetDescription(string.Empty);
        // Applies the tournament layout so the popup is consistent before any caller sets the real
        // type.
        SetEventType(GameEventsManager.EVENT_TYPE.TOURNAMENT);

        // Read after SetEventType, which does not resize backgrounds, so this is still the scene's
        // original size.
        if (m_vBackgrounds[0] != null)
        {
            m_vBackgroundStartSize.x = m_vBackgrounds[0].width;
            m_vBackgroundStartSize.y = m_vBackgrounds[0].height;
        }

        if (m_labelMiniInfo != null)
        {
            m_labelMiniInfo.color = Defs.GUI_LIGHT_YELLOW_COLOR;
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
    }

    public void SetTitle(string sTitle)
    {
        m_lblTitle.Text = sTitle;
    }

    public void SetDescription(string sDescription)
    {
        m_lblDescription.Text = sDescription;
    }

    public void SetClanRewardAmount(int iAmount)
    {
        m_lblClanRewardAmount.Text = UtilityScript.ThousandFormat(iAmount);
    }

    public void SetPlayerRewardAmount(int iAmount)
    {
        // Zero or less shows the mini-info line. Both labels are written because only one of the
        // shared and not-shared groups is visible.
        if (iAmount <= 0)
        {
            SetMiniInfoVisible(true);
        }
        else
        {
            SetMiniInfoVisible(false);
        }

        m_lblMyShareRewardAmount.Text = UtilityScript.ThousandFormat(iAmount);
        m_lblMyRewardAmount.Text = UtilityScript.ThousandFormat(iAmount);
    }

    /// <summary>
    /// Tournament and Warlord show the shared group with the 512x512 trophy. Boss shows the other
    /// group with the queen image shifted by pQueenOffset. Any other type shows the other group
    /// with the trophy. The offset is reset first, so only Boss keeps one.
    /// </summary>
    public void SetEventType(GameEventsManager.EVENT_TYPE eEventType)
    {
        m_eEventType = eEventType;

        float fScale = 1.0f;
        UnityEngine.Vector2 pTrophyPixelSize = UnityEngine.Vector2.one;
        UnityEngine.Vector2 pTrophySizeScale = UnityEngine.Vector2.one;

        UnityEngine.Vector2 pCrystalPixelSize = new UnityEngine.Vector2(42.66667f, 42.66667f);

        UnityEngine.Vector2 pQueenPixelSize = new UnityEngine.Vector2(512.0f, 512.0f);
        UnityEngine.Vector3 pQueenOffset = new UnityEngine.Vector3(-2.2f, 1.2f, 0.0f);

        UnityEngine.Vector2 pCupPixelSize = new UnityEngine.Vector2(512f, 512f);

        if(m_imgEventReward != null) m_imgEventReward.SetOffset(UnityEngine.Vector3.zero);

        if(m_eEventType == GameEventsManager.EVENT_TYPE.TOURNAMENT)
        {
            SetSharedModeReward(true);
            pTrophyPixelSize = pCupPixelSize;
            SetImage("Sprite_Trophy", pTrophyPixelSize, m_imgEventReward.GetStartSizeScale() * fScale);
        }
        else if(m_eEventType == GameEventsManager.EVENT_TYPE.BOSS)
        {
            SetSharedModeReward(false);
            pTrophyPixelSize = pQueenPixelSize;
            pTrophySizeScale = m_imgEventReward.GetStartSizeScale();
            if (m_imgEventReward != null) m_imgEventReward.SetOffset(pQueenOffset);
            SetImage("Sprite_Queen", pTrophyPixelSize, pTrophySizeScale);
        }
        else if(m_eEventType == GameEventsManager.EVENT_TYPE.WARLORD)
        {
            SetSharedModeReward(true);
            pTrophyPixelSize = pCupPixelSize;
            pTrophySizeScale = pCrystalPixelSize;
            SetImage("Sprite_Trophy", pTrophyPixelSize, m_imgEventReward.GetStartSizeScale() * fScale);
        }
        else
        {
            // Default
            pTrophyPixelSize = pCupPixelSize;
            pTrophySizeScale = pCrystalPixelSize;
            SetSharedModeReward(false);
            SetImage("Sprite_Trophy", pTrophyPixelSize, m_imgEventReward.GetStartSizeScale() * fScale);
        }
    }

    protected void SetSharedModeReward(bool bShared)
    {
        // Exactly one of the two info groups is active after this call.
        if(bShared)
        {
            m_gSharedInfos.SetActive(true);
            m_gNotSharedInfos.SetActive(false);
        }
        else
        {
            m_gSharedInfos.SetActive(false);
            m_gNotSharedInfos.SetActive(true);
        }
    }

    /// <summary>
    /// Loads IMAGES_PATH plus the icon name. Pixel size and scale are applied only when the load
    /// succeeds; otherwise the image is hidden.
    /// </summary>
    protected void SetImage(string sIconName, UnityEngine.Vector2 pixelSize, UnityEngine.Vector2 sizeScale)
    {
        string sPath = IMAGES_PATH + sIconName;
        if(m_imgEventReward != null)
        {
            if (m_imgEventReward.LoadAssetTexture(sPath, false))
            {
                m_imgEventReward.gameObject.SetActive(true);
                m_imgEventReward.SetPixelDimensions(pixelSize);
                m_imgEventReward.SetSizeScale(sizeScale);
            }
            else
            {
                m_imgEventReward.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Closes first, then sends the collect request and starts the animation, so the animation does
    /// not wait for the server reply. Cash is added only in OnCollectSuccess.
    /// </summary>
    protected void OnClickOk()
    {
        Close();

        SingletonClass<GameEventsManager>.GetInstance().CollectPlayerEventReward(
            m_eEventType,
            OnCollectSuccess,
            OnCollectFail);

        CollectAnimation();
    }

    protected void OnCollectSuccess()
    {
        UnityEngine.Debug.Log("Collect successed!");
        // Credits the amount GameEventsManager reports, not a value taken from this popup's
        // labels.
        Player.GetInstance().GetData().AddCash(SingletonClass<GameEventsManager>.GetInstance().GetEventReward());
    }

    protected void OnCollectFail()
    {
        UnityEngine.Debug.Log("Collect failed!");
    }

    protected void CollectAnimation()
    {
        VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");
        m_pResourceEmitter.SetEmitter(m_gCrystal);
        m_pResourceEmitter.SetResourceTarget(PanelControllerBase.GetPanel<ManagementMenu>().GetCashPosition());
        m_pResourceEmitter.SetResourceType(RESOURCE_TYPE.Cash);
        
        // The crystal count scales with the reward relative to current cash, capped at 10 and
        // floored at 3. A reward of 600 with 1000 cash gives 0.6, so 6 crystals; 100 with 1000
        // gives 1, which is raised to 3. The full reward is passed as the emitted total.
        float fAmountRatio = (float) SingletonClass<GameEventsManager>.GetInstance().GetEventReward() / (float)Player.GetInstance().GetData().GetCash();
        int iEmitterCount = UnityEngine.Mathf.RoundToInt(10f * UnityEngine.Mathf.Min(1.0f, fAmountRatio));
        iEmitterCount = UnityEngine.Mathf.Max(3, iEmitterCount);

        m_pResourceEmitter.StartEmitter(iEmitterCount, (int)SingletonClass<GameEventsManager>.GetInstance().GetEventReward());
    }

    /// <summary>
    /// Hiding resets every background to the start size. Showing fills in the top amount and adds
    /// the label's height: a start height of 300 with a 40-high label gives 340.
    /// </summary>
    protected void SetMiniInfoVisible(bool bVisible)
    {
        if(m_labelMiniInfo != null)
        {
            m_labelMiniInfo.gameObject.SetActive(bVisible);
            UnityEngine.Vector2 pSize = m_vBackgroundStartSize;
            if(bVisible)
            {
                int iTopAmount = GetTopAmount();
                string sText = Lokaki.GetText("Title_EventReward_MiniInfo_Text").Replace("<TopAmount>", UtilityScript.ThousandFormat(iTopAmount));
                m_labelMiniInfo.Text = sText;

                pSize.y += m_labelMiniInfo.GetSize().y;
            }

            for(int i = 0; i < m_vBackgrounds.Length; i++)
            {
                if(m_vBackgrounds[i] != null)
                {
                    m_vBackgrounds[i].height = pSize.y;
                    m_vBackgrounds[i].SetSize(pSize);
                }
            }
        }
    }

    protected void SetMiniInfoText()
    {
        
    }

    /// <summary>
    /// Uses the server's max-members prize when server settings are loaded, and 20 otherwise.
    /// </summary>
    protected int GetTopAmount()
    {
        if(WebServiceHandler.GetInstance().m_ServerDefs != null)
        {
            return WebServiceHandler.GetInstance().m_ServerDefs.GetTournamentMaxMembersPrize();
        }

        return 20;
    }
    #endregion
}

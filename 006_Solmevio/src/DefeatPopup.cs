/*
 * Runs the defeat screen shown after a lost battle. Start stops the music, plays the defeat sound,
 * shrinks the card groups, spawns the player's hero model and puts the hero, particle effect, tip
 * and buttons into hidden starting poses. It then starts a chain of EZAnimation callbacks: the
 * hero scales in, then the defeat label scales in, then the hero moves up. When that last move
 * ends, the card groups pop in one after another, the buttons slide in, the spent army and tip
 * fade in, and the hero plays its defeat clip. Callers fill in the winner, clan and mission text
 * through the public setters, and SetSinglePlayerView picks which object sets are shown.
 */
using UnityEngine;

public class DefeatPopup : SummaryPopup
{
    const float ANIM_DURATION = 0.2f;
    const float ANIM_INTERVAL = 0.2f;
    /// <summary>
    /// Start gives every card group this near-zero scale, so each stays invisible until
    /// OnAnimationHeroGoesUpFinished scales it in.
    /// </summary>
    private Vector3 INV_SIZE = new Vector3(0.0001f, 0.0001f, 0.0001f);

    [SerializeField]
    protected UIContainer m_pContainer;

    [SerializeField]
    protected UIDoubleSpriteText m_labelWinnerName;
    [SerializeField]
    protected UIDoubleSpriteText m_labelWinnerClan;
    [SerializeField]
    protected TipSystem m_tipSystem;
    public ParticleSystem m_heroEffect;

    //Components
    [SerializeField]
    private GameObject m_objHeroLose;
    [SerializeField]
    private SpriteText m_labelDefeat;
    //Components
    [SerializeField]
    private UISimpleSprite m_imgBattleLog;
    [SerializeField]
    private UISimpleSprite m_imgNano;
    [SerializeField]
    private UISimpleSprite m_imgThorium;
    [SerializeField]
    private UISimpleSprite m_imgExperience;
    [SerializeField]
    private GameObject m_objSugar;
    [SerializeField]
    private GameObject m_pButtons;
    [SerializeField]
    private SpriteText m_labelTip;
    [SerializeField]
    private SimpleSprite m_imgClanIcon;
    [SerializeField]
    private GameObject m_EnemyClanInfo;

    [SerializeField]
    private SpriteText m_labelMissionDescription;

    [SerializeField]
    private GameObject[] m_AnimGroups;

    private Animation m_animationAvatar;

    [SerializeField]
    protected GameObject[] m_vSinglePlayerStuff; // contains objects that appear to be visible only in single player mode
    [SerializeField]
    protected GameObject[] m_vNormalModeStuff; // contains objects that appear to be visible only in normal mode
    /// <summary>
    /// Set only by SetSinglePlayerView and read by AnimationHeroGoesUp to pick the hero's target
    /// height, so it must be set before that animation step runs.
    /// </summary>
    protected bool m_bIsSinglePlayerView;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnWake()
    {
        base.OnWake();
    }

    protected override void Start()
    {
        base.Start();

        MusicPlayer.StopSound(1f);
        VelsaniaAudioList.GetInstance().Play("BattleDefeat");

        // The array is replaced before use, so the stagger indices and the tip fade delay later
        // count only the groups that remain.
        m_AnimGroups = UtilityScript.RemoveInactiveObjects(m_AnimGroups);
        for (int i = 0; i < m_AnimGroups.Length; i++)
        {
            if (m_AnimGroups[i] != null)
            {
                m_AnimGroups[i].transform.localScale = INV_SIZE;
            }
        }
        // Must run before setObjectToInitialState, which looks up the Animation component on the
        // hero instance created here.
        InstantiateHero(Player.GetInstance().GetHeroInfo().GetHeroType());

        setObjectToInitialState();
        StartAnimation();
    }

    protected override void Update()
    {
        base.Update();

        if (m_pContainer != null)
        {
            m_pContainer.UpdatePosition();
        }
    }

    protected override void AfterWake()
    {
        base.AfterWake();
    }

    protected override void OnClose()
    {
        base.OnClose();
        // Queues the offer trigger with the "lose" tag after the base close has run.
        GameModeChanger.GetInstance().EnqueueOfferTrigger(OfferTriggerDefs.OnBattleFinish, "lose");
    }

    protected override void OnSleep()
    {
        base.OnSleep();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        m_imgClanIcon.UnloadAssetTexture();
    }

    protected override void OnClickContinue()
    {
        base.OnClickContinue();

        // The hero particle effect is hidden and stopped before leaving, so it does not keep
        // playing into the next scene.
        if (m_heroEffect != null)
        {
            m_heroEffect.gameObject.SetActive(false);
            if (m_heroEffect.isPlaying)
            {
                m_heroEffect.Stop(true);
            }
        }

        // In single player the popup always loads the base and closes. Otherwise it does so only
        // once a battle log exists; with no log the popup stays open, but the analytics below
        // still fire.
        if (GameModeChanger.IsSinglePlayer() == true)
        {
            GameModeChanger.GetInstance().LoadMyBase();
            Close();
        }
        else
        {
            if (BattleInspector.GetInstance().GetBattleLog() != null)
            {
                GameModeChanger.GetInstance().LoadMyBase();
                Close();
            }
        }

        // track for ga
        EventsHelper.OnClickFinishBattle("Defeat Popup", "continue");
        
        // track for ui analytics
        EventsHelper.OnUITapped("Defeat Popup", "Continue");
    }

    protected override void OnClickWatchReplay()
    {
        base.OnClickWatchReplay();

        // track for ga
        EventsHelper.OnClickFinishBattle("Defeat Popup", "watch replay");
        
        // track for ui analytics
        EventsHelper.OnUITapped("Defeat Popup", "Watch Replay");
    }

    public void SetWinnerName(string sName)
    {
        if (m_labelWinnerName != null)
        {
            m_labelWinnerName.Text = sName;
        }
    }

    public void SetWinnerClanName(string sClanName)
    {
        if (m_labelWinnerClan != null)
        {
            m_labelWinnerClan.Text = sClanName;
        }
    }

    public void SetClanIcon(string sPath)
    {
        if (m_imgClanIcon != null)
        {
            // The badge path is relative to a Resources folder. If no texture is found there, the
            // current icon is left as it is.
            Texture2D texClanIcon = Resources.Load("Textures/GUI/ClanBadge/tex128/" + sPath) as Texture2D;
            if (texClanIcon != null)
            {
                m_imgClanIcon.SetTexture(texClanIcon);
                m_imgClanIcon.InitUVs();
                // The current size is saved before the pixel dimensions are reset and then
                // restored, so the badge keeps its on-screen size while its UVs are rebuilt for
                // the new texture.
                Vector3 vsize = m_imgClanIcon.GetSize();
                m_imgClanIcon.SetPixelDimensions(m_imgClanIcon.pixelsPerUV);
                m_imgClanIcon.SetSize(vsize);
                m_imgClanIcon.UpdateUVs();
                m_imgClanIcon.UpdateCamera();
            }
        }
    }

    public void SetClanIcon(Texture2D pTex)
    {
        // Unlike the path overload, this one does not check m_imgClanIcon for null. A null texture
        // hides the icon instead of leaving it unchanged.
        if (pTex != null)
        {
            m_imgClanIcon.gameObject.SetActive(true);
            m_imgClanIcon.SetTexture(pTex);
            m_imgClanIcon.InitUVs();
            Vector3 vsize = m_imgClanIcon.GetSize();
            m_imgClanIcon.SetPixelDimensions(m_imgClanIcon.pixelsPerUV);
            m_imgClanIcon.SetSize(vsize);
            m_imgClanIcon.UpdateUVs();
            m_imgClanIcon.UpdateCamera();
        }
        else
        {
            m_imgClanIcon.gameObject.SetActive(false);
        }
    }

    public void HideClanInfo()
    {
        m_imgClanIcon.gameObject.SetActive(false);
        m_labelWinnerClan.gameObject.SetActive(false);
    }

    public void ShowTip()
    {
        m_tipSystem.ShowRandomTip();
    }

    public void SetMissionDescription(string sText)
    {
        // A missing label makes this a no-op rather than an error.
        if (m_labelMissionDescription == null)
        {
            return ;
        }

        m_labelMissionDescription.Text = sText;
    }

    private void setObjectToInitialState()
    {
        if (m_pHeroInstance != null)
        {
            m_animationAvatar = m_pHeroInstance.GetComponentInChildren<Animation>();
            if (m_animationAvatar != null)
            {
                // With automatic playback off, the model only runs the clips this class starts:
                // Idle now and the defeat clips later.
                m_animationAvatar.playAutomatically = false;
                Scheduler.Execute(delegate()
                {
                    m_animationAvatar.Play("Idle");
                }
                , null);
            }
        }

        m_heroEffect.gameObject.SetActive(false);
        m_heroEffect.Stop(true);

        m_objHeroLose.SetActive(false);
        // The hero starts below centre at double scale. AnimationHeroShowsUp scales it to 1, then
        // AnimationHeroGoesUp moves it to y 97, or to y 37 in single-player view.
        m_objHeroLose.transform.localPosition = new Vector3(0, -17.5326f);
        m_objHeroLose.transform.localScale = new Vector3(2f, 2f);

        m_labelTip.SetColorAlpha(0.0f);

        //Hide Buttons
        m_pButtons.gameObject.SetActive(false);
        // The buttons are parked at y -180 and slide to y -134.5 once the hero has finished
        // moving.
        m_pButtons.transform.localPosition = new Vector3(0, -180.0f, -1.0f);
    }

    private void StartAnimation()
    {
        AnimationHeroShowsUp();
    }

    private void AnimationHeroShowsUp()
    {
        // The last argument of each Do call is the next step's callback, so the steps run strictly
        // one after another.
        AnimateScale.Do(m_objHeroLose.gameObject, EZAnimation.ANIM_MODE.To, Vector3.one,
                        EZAnimation.backIn, 0.5f, 0.0f, null, AnimationDefeatTextShowsUp);
        m_objHeroLose.SetActive(true);
        // The skin is applied after the hero becomes active and is applied again in the next step.
        SingletonClass<UnitsSkinManager>.GetInstance().UpdateHeroSkin(m_eHeroType, m_pHeroInstance);
    }

    private void AnimationDefeatTextShowsUp(EZAnimation anim)
    {
        AnimateScale.Do(m_labelDefeat.gameObject, EZAnimation.ANIM_MODE.To, Vector3.one,
                        EZAnimation.backIn, ANIM_DURATION, 0.0f, null, AnimationHeroGoesUp);

        // Make 'defeat text' visible
        m_labelDefeat.gameObject.SetActive(true);
        SingletonClass<UnitsSkinManager>.GetInstance().UpdateHeroSkin(m_eHeroType, m_pHeroInstance);
    }

    private void AnimationHeroGoesUp(EZAnimation anim)
    {
        Vector3 vPosition = new Vector3(0, 97f, 0);

        if (m_bIsSinglePlayerView)
        {
            vPosition = new Vector3(0, 37f, 0);
        }

        AnimatePosition.Do(m_objHeroLose.gameObject, EZAnimation.ANIM_MODE.To, vPosition,
                        EZAnimation.backIn, 0.5f, 0.5f, null, OnAnimationHeroGoesUpFinished);
    }

    private void OnAnimationHeroGoesUpFinished(EZAnimation anim)
    {
        // Card groups animate during boss events or outside single player, so they are skipped
        // only in single player when no boss event is running. Group i waits 0.2 × i seconds, so
        // three groups start at 0, 0.2 and 0.4 s, and each plays the flip sound when it finishes.
        if (GameModeChanger.IsBossEvent() || GameModeChanger.IsSinglePlayer() == false)
        {
            for (int iIndex = 0; iIndex < m_AnimGroups.Length; ++iIndex)
            {
                AnimateScale.Do(m_AnimGroups[iIndex], EZAnimation.ANIM_MODE.By, Vector3.one * 2.0f, Vector3.one,
                            EZAnimation.backIn, ANIM_DURATION, ANIM_INTERVAL * iIndex, null, OnFinishCardAnim);
            }
        }

        float fAnimDelay = 0.0f;
        
        // Only a boss event outside single player makes the buttons wait for every group: three
        // groups give 0.6 s. All other cases, including a boss event in single player, wait 0.2 s.
        if (GameModeChanger.IsBossEvent() == true && GameModeChanger.IsSinglePlayer() == false)
        {
            fAnimDelay = ANIM_INTERVAL * m_AnimGroups.Length;
        }
        else
        {
            fAnimDelay = ANIM_INTERVAL;
        }
        
        if (m_pButtons != null)
        {
            m_pButtons.gameObject.SetActive(true);
            AnimatePosition.Do(m_pButtons.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0, -134.5022f, -1.0f),
                           EZAnimation.linear, 0.2f, fAnimDelay, null, OnBtnAnimFinish);
        }

        //Fade in Untis images with animation
        if (m_pWelcomeScreenArmyScrollList != null)
        {
            // The spent army fades in after the same delay as the buttons.
            Scheduler.Execute(delegate()
            {
                SetSpentArmyVisible(true, true);
            }
            , fAnimDelay);
        }

        if (m_labelTip != null)
        {
            // The tip's fade delay is always 0.2 s per group, whatever the game mode.
            FadeText.Do(m_labelTip, EZAnimation.ANIM_MODE.To, Color.white,
                           EZAnimation.linear, ANIM_DURATION, ANIM_INTERVAL * m_AnimGroups.Length, null, null);
        }

        if (m_animationAvatar != null)
        {
            // Plays Defeated first. Then it queues DefeatedLoop if the model has that clip, or
            // otherwise cross-fades back to Idle over 0.3 s.
            m_animationAvatar.Play("Defeated");
            AnimationClip animClip = m_animationAvatar.GetClip("DefeatedLoop");
            if (animClip != null)
            {
                m_animationAvatar.PlayQueued("DefeatedLoop");
            }
            else
            {
                m_animationAvatar.CrossFadeQueued("Idle", 0.3f);
            }
        }
    }

    private void OnFinishCardAnim(EZAnimation pAnim)
    {
        VelsaniaAudioList.GetInstance().Play("UI_FlipCards");
    }

    private void OnBtnAnimFinish(EZAnimation pAnim)
    {
        // This runs only when m_pButtons existed and its slide finished, so without buttons
        // neither the effect nor the trigger fires.
        startHeroEffect();

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBattleFinishAnimation);
    }

    private void startHeroEffect()
    {
        m_heroEffect.gameObject.SetActive(true);
        m_heroEffect.Play(true);
    }

    protected override void DoHideAnimation()
    {
        // The animator is cleared before the fade-out starts.
        ClearAnimator();

        DoHideAnimationFade();
    }

    protected override void InstantiateHero(HeroType eHero)
    {
        base.InstantiateHero(eHero);

        if (m_pHeroInstance != null)
        {
            // Scales the model to 13 times the hero's own GUI factor; for example, a factor of 0.5
            // gives 6.5 on each axis.
            Vector3 localScale = new Vector3(13f, 13f, 13f) * DorvenexUtility.GetHeroesGUIScale(eHero);
            m_pHeroInstance.transform.localScale = localScale;
        }
    }

    public void SetSinglePlayerView(bool bSinglePlayer)
    {
        // Single-player objects are shown when the flag is true and normal-mode objects when it is
        // false. Null entries are skipped, and a random tip is shown only in normal mode.
        m_bIsSinglePlayerView = bSinglePlayer;
        // all objects should be displayed in singleplayer
        for (int i = 0; i < m_vSinglePlayerStuff.Length; ++i)
        {
            if (m_vSinglePlayerStuff[i] != null)
            {
                m_vSinglePlayerStuff[i].SetActive(bSinglePlayer);
            }
        }

        for (int i = 0; i < m_vNormalModeStuff.Length; ++i)
        {
            if (m_vNormalModeStuff[i] != null)
            {
                m_vNormalModeStuff[i].SetActive(!bSinglePlayer);
            }
        }

        if (!bSinglePlayer)
        {
            ShowTip();
        }
    }
}

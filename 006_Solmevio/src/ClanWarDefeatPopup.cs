/*
 * Plays the clan-war defeat summary as a chain of timed EZAnimation steps, each starting the next
 * from a callback. Start filters the reward boxes, hides and enlarges every element, stops the
 * music and plays the defeat sound. It also spawns and scales the hero, runs the war progress and
 * begins the chain. The chain runs defeat title, then title with particles and hero animation, the
 * title moving up, the war progress, then reward boxes alongside tips and the winner box, and
 * lastly the buttons. Outside code supplies scores and winner details through the Set... methods,
 * and Continue tears the popup down and loads the player's base.
 */
using UnityEngine;

public class ClanWarDefeatPopup : SummaryPopup
{
    //-------------------------------------------------------------------------
    //  Constants
    //-------------------------------------------------------------------------
    private const float BUTTON_INITIAL_POS_Y = -46.0f;
    /// <summary>
    /// Elements start at the INITIAL y values and at INITIAL_SCALE_SIZE times their scale, then
    /// animate toward the FINAL values and scale one; the buttons go from BUTTON_INITIAL_POS_Y to
    /// 0.
    /// </summary>
    private const float DEFEAT_TITLE_INITIAL_POS_Y = -12.0f;
    private const float DEFEAT_TITLE_FINAL_POS_Y = 63.0f;
    private const float INITIAL_SCALE_SIZE = 3.0f;
    private const float WINNER_INFO_BOX_INITIAL_POS_Y = 0.8331299f;
    private const float WINNER_INFO_BOX_FINAL_POS_Y = -18.74567f;

    //-------------------------------------------------------------------------
    // Attributes
    //-------------------------------------------------------------------------
    [SerializeField] private ClanWarProgress m_pWarProgress;
    [SerializeField] private UIContainer m_pWinnerClanContainer;
    [SerializeField] private UIDoubleSpriteText m_lblWinnerName;
    [SerializeField] private UIDoubleSpriteText m_lblWinnerClanName;
    [SerializeField] private SimpleSprite m_imgWinnerClanIcon;
    [SerializeField] private TipSystem m_pTipSystem;
    [SerializeField] private ParticleSystem m_pParticleEffects;
    [SerializeField] private GameObject m_gDefeatTitle;
    /// <summary>
    /// Reward boxes, filtered in Start and revealed one by one by PlayCardPopSound in index order.
    /// </summary>
    [SerializeField] private GameObject[] m_vResources;
    [SerializeField] private GameObject m_gWinnerInfosBox;
    [SerializeField] private GameObject m_gTitle;
    [SerializeField] private UIContainer m_pButtonsContainer;
    
    protected ClanIcon m_pWinnerClanIcon;
    /// <summary>
    /// Next entry of m_vResources to activate; ShowResourcesBox resets it to 0 and each box's
    /// animation start advances it by one.
    /// </summary>
    protected int m_iAnimResourceIndex;

    //-------------------------------------------------------------------------
    // Public
    //-------------------------------------------------------------------------

    protected override void Awake()
    {
        base.Awake();
        // The event points box is shown only while the current game event is WARLORD.
        SetEventPointsBoxVisible(SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType()
            == GameEventsManager.EVENT_TYPE.WARLORD);
    }

    protected override void Start()
    {
        base.Start();
        // Runs before SetAnimationToInitialState, which deactivates every entry, so the filter
        // sees the boxes as the prefab left them; every later loop and the counter use the
        // filtered array.
        m_vResources = UtilityScript.RemoveInactiveObjects(m_vResources);
        SetAnimationToInitialState();
        MusicPlayer.StopSound(1f);
        VelsaniaAudioList.GetInstance().Play("BattleDefeat", 0f, null);

        // The hero is spawned before SetHeroScale, which reads m_eHeroType and m_pHeroInstance.
        InstantiateHero(Player.GetInstance().GetHeroInfo().GetHeroType());
        SetHeroScale();

        m_pWarProgress.RunTime();

        if (m_pTipSystem != null)
        {
            m_pTipSystem.ShowRandomTip();
        }

        m_pWinnerClanContainer.UpdatePosition();

        DoAnimation();
    }




    /// <summary>
    /// SetClansInfo builds the same data type from separate values and also fills WarEndTime.
    /// </summary>
    public void SetWarProgress(ClanWarProgressDatas datas)
    {
        m_pWarProgress.SetDatas(datas);
    }

    public void SetWinnerName(string sName)
    {
        m_lblWinnerName.Text = sName;
    }

    public void SetWinnerClanName(string sClanName)
    {
        m_lblWinnerClanName.Text = sClanName;
    }

    public void SetWinnerClanIcon(Texture2D pTex)
    {
        if(m_pWinnerClanIcon != null && pTex == null)
        {
            // Any icon already present is despawned when no texture is given, so there is never
            // more than one winner icon at a time.
            m_pWinnerClanIcon.Despawn();
            m_pWinnerClanIcon = null;
        }
        // Only sets the texture when an icon reference is held; that icon is kept and reused.
        if(pTex != null && m_pWinnerClanIcon != null)
        {
            m_pWinnerClanIcon.SetTexture(pTex);
        }
    }

    /// <summary>
    /// Replaces any current icon. The old one is despawned, a new one is spawned from the path with
    /// m_imgWinnerClanIcon, and a spawned icon goes into slot 0 of the winner container, which is
    /// then laid out again.
    /// </summary>
    public void SetWinnerClanIcon(string sPath)
    {
        if(m_pWinnerClanIcon != null)
        {
            m_pWinnerClanIcon.Despawn();
        }

        m_pWinnerClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath, m_imgWinnerClanIcon);
        if(m_pWinnerClanIcon != null)
        {
            m_pWinnerClanContainer.m_uiObjects[0] = m_pWinnerClanIcon.gameObject;
            m_pWinnerClanContainer.UpdatePosition();
        }
    }

    /// <summary>
    /// Multiplies the hero's current scale, so a second call compounds it, for example 7 then 49.
    /// Charger grows 9 times and every other type, the king included, 7 times.
    /// </summary>
    protected void SetHeroScale()
    {
        if (m_eHeroType == HeroType.HERO_CHARGER)
        {
            m_pHeroInstance.transform.localScale *= 9.0f;
        }
        else if(m_eHeroType == HeroType.HERO_IRONLADY)
        {
            m_pHeroInstance.transform.localScale *= 7.0f;
        }
        else if(m_eHeroType == HeroType.HERO_MAXIMUS)
        {
            m_pHeroInstance.transform.localScale *= 7.0f;
        }
        else if(m_eHeroType == HeroType.HERO_TESLA)
        {
            m_pHeroInstance.transform.localScale *= 7.0f;
        }
        else if(m_eHeroType == HeroType.HERO_STICKS)
        {
            m_pHeroInstance.transform.localScale *= 7.0f;
        }
        else //king
        {
            m_pHeroInstance.transform.localScale *= 7.0f;
        }
    }

    /// <summary>
    /// The war progress is destroyed and the animator cleared before the fade starts.
    /// </summary>
    protected override void DoHideAnimation()
    {
        m_pWarProgress.Destroy();
        ClearAnimator();
        DoHideAnimationFade();
    }

    //-------------------------------------------------------------------------
    // Callbacks
    //-------------------------------------------------------------------------

    protected override void OnClickContinue()
    {
        // Base handling runs first, then particles stop and the hide animation runs. The base
        // scene load is requested before Close.
        base.OnClickContinue();
        HideParticleEffects();
        DoHideAnimation();
        GameModeChanger.GetInstance().LoadMyBase();
        Close();
    }

    protected override void OnClickWatchReplay()
    {
        Debug.Log("[ClanWarDefeatPopup] Watch replay button clicked!");
        base.OnClickWatchReplay();
    }

    //-------------------------------------------------------------------------
    // Private
    //-------------------------------------------------------------------------
    private void SetAnimationToInitialState()
    {
        // IN INITIAL STATE, all elements must be invisible
        // disable particles
        HideParticleEffects();
        // disable big defeat texture box
        m_gDefeatTitle.SetActive(false);
        // disable title box
        m_gTitle.SetActive(false);
        // disable winners info
        m_gWinnerInfosBox.SetActive(false);
        // disable war progress
        m_pWarProgress.gameObject.SetActive(false);
        // disable tips
        if (m_pTipSystem != null)
        {
            // The tip label is made transparent instead of deactivated, so ShowTips can fade it
            // back to white.
            m_pTipSystem.GetLabel().SetColorAlpha(0.0f);
        }
        // disable buttons
        m_pButtonsContainer.gameObject.SetActive(false);
        // disable rewards boxes
        for (int i = 0; i < m_vResources.Length; ++i)
        {
            // Scale is multiplied, so a box authored at scale one starts at three, and
            // ShowResourcesBox shrinks it back to Vector3.one.
            m_vResources[i].SetActive(false);
            // update the init scale size of reward boxes
            m_vResources[i].transform.localScale *= INITIAL_SCALE_SIZE;
        }

        // The buttons start at y -46, and ShowButtons later moves them up to y 0.
        UtilityScript.SetLocalPositionY(m_buttonWatchReplay.gameObject, BUTTON_INITIAL_POS_Y);
        UtilityScript.SetLocalPositionY(m_buttonContinue.gameObject, BUTTON_INITIAL_POS_Y);
        UtilityScript.SetLocalPositionY(m_gDefeatTitle, DEFEAT_TITLE_INITIAL_POS_Y);
        UtilityScript.SetLocalPositionY(m_gWinnerInfosBox, WINNER_INFO_BOX_INITIAL_POS_Y);

        // Title, defeat title and war progress start at three times their scale; each later
        // AnimateScale call ends at Vector3.one.
        m_gDefeatTitle.transform.localScale *= INITIAL_SCALE_SIZE;
        m_pWarProgress.gameObject.transform.localScale *= INITIAL_SCALE_SIZE;
        m_gTitle.transform.localScale *= INITIAL_SCALE_SIZE;
    }

    private void DoAnimation()
    {
        // SHOW BIG DEFEAT
        m_gDefeatTitle.SetActive(true);
        // Shrinks the defeat title to scale one over 0.4 s with no delay; its end callback,
        // ShowTitle, continues the chain.
        AnimateScale.Do(m_gDefeatTitle, EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.backIn, 0.4f, 0.0f, null, ShowTitle);
    }

    private void ShowTitle(EZAnimation anim)
    {
        // SHOW TITLE
        AnimateScale.Do(m_gTitle, EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.backIn, 0.1f, 1.1f, SetTitleVisible, MoveUpDefeatTitle);
        // The title animation waits 1.1 s, activates the title when it starts through
        // SetTitleVisible, and calls MoveUpDefeatTitle when done. Particles and the hero animation
        // start right away.
        ShowParticleEffects();

        Animation pHeroAnimation = m_pHeroInstance.GetComponentInChildren<Animation>();
        // A hero without an Animation is skipped. Otherwise Defeated plays, then DefeatedLoop is
        // queued if that clip exists, or Idle is crossfaded in over 0.3 s once Defeated ends.
        if(pHeroAnimation != null)
        {
            pHeroAnimation.Play("Defeated");
            if(pHeroAnimation.GetClip("DefeatedLoop") != null)
                pHeroAnimation.PlayQueued("DefeatedLoop", QueueMode.CompleteOthers);
            else
                pHeroAnimation.CrossFadeQueued("Idle", 0.3f);
        }
    }

    private void ShowParticleEffects()
    {
        // Passing true to Play and Stop also plays or stops child particle systems.
        m_pParticleEffects.gameObject.SetActive(true);
        m_pParticleEffects.Play(true);
    }

    private void HideParticleEffects()
    {
        m_pParticleEffects.gameObject.SetActive(false);
        m_pParticleEffects.Stop(true);
    }

    private void SetTitleVisible(EZAnimation anim)
    {
        m_gTitle.SetActive(true);
    }

    private void MoveUpDefeatTitle(EZAnimation anim)
    {
        // MOVE UP Defeat HEADER
        Vector3 finalPos = m_gDefeatTitle.transform.localPosition;
        finalPos.y = DEFEAT_TITLE_FINAL_POS_Y;
        // After a 0.7 s delay, the defeat title moves to y 63 over 0.2 s, keeping its x and z, and
        // ShowWarProgress runs when it arrives.
        AnimatePosition.Do(m_gDefeatTitle, EZAnimation.ANIM_MODE.To, finalPos, EZAnimation.backIn, 0.2f, 0.7f, null, ShowWarProgress);        
    }

    private void ShowWarProgress(EZAnimation anim)
    {
        // The war progress is activated when its scale animation starts, and ShowResourcesBox runs
        // once it ends.
        AnimateScale.Do(m_pWarProgress.gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.backOut, 0.4f, 0.1f, SetWarProgressVisible, ShowResourcesBox);
    }

    private void SetWarProgressVisible(EZAnimation anim)
    {
        m_pWarProgress.gameObject.SetActive(true);
    }
    
    private void ShowResourcesBox(EZAnimation anim)
    {
        m_iAnimResourceIndex = 0;
        for(int i = 0; i < m_vResources.Length; i++)
        {
            // Box i starts after 0.1 * i s, for example 0, 0.1 and 0.2 for three boxes, so their
            // start callbacks arrive in index order and the shared counter activates the matching
            // box.
            AnimateScale.Do(m_vResources[i], EZAnimation.ANIM_MODE.To,
                Vector3.one, EZAnimation.backOut, 0.2f, 0.1f * i, PlayCardPopSound, null);
        }

        // Tips and the winner box start at once rather than after the boxes; only the buttons
        // wait, for the tip fade.
        ShowTips();
        ShowWinnerInfoBox();
    }

    private void PlayCardPopSound(EZAnimation anim)
    {
        // One call per box start; the index is correct only because starts arrive in array order.
        m_vResources[m_iAnimResourceIndex].SetActive(true);
        m_iAnimResourceIndex++;
        VelsaniaAudioList.GetInstance().Play("UI_FlipCards", 0f, null);
    }

    private void ShowWinnerInfoBox()
    {
        // MOVE UP BOX
        Vector3 finalPos = m_gWinnerInfosBox.transform.localPosition;
        finalPos.y = WINNER_INFO_BOX_FINAL_POS_Y;
        m_gWinnerInfosBox.SetActive(true);
        // The box is activated and then moved from y 0.83 to y -18.75 over 0.3 s.
        AnimatePosition.Do(m_gWinnerInfosBox, EZAnimation.ANIM_MODE.To, finalPos, EZAnimation.backIn, 0.3f, 0.0f, null, null);
    }

    private void ShowTips()
    {
        // Without a tip system, the buttons are shown immediately, passing null as the animation
        // argument.
        if (m_pTipSystem != null)
            FadeText.Do(m_pTipSystem.GetLabel(), EZAnimation.ANIM_MODE.To, Color.white, EZAnimation.linear, 0.3f, 0.1f, null, ShowButtons);
        else
            ShowButtons(null);
    }

    private void ShowButtons(EZAnimation anim)
    {
        m_pButtonsContainer.gameObject.SetActive(true);

        //Buttons
        Vector3 watchbtnPos = m_buttonWatchReplay.transform.localPosition;
        Vector3 nextbtnPos = m_buttonContinue.transform.localPosition;
        watchbtnPos.y = 0.0f;
        nextbtnPos.y = 0.0f;
        AnimatePosition.Do(m_buttonWatchReplay.gameObject, EZAnimation.ANIM_MODE.To, watchbtnPos, EZAnimation.backIn, 0.4f, 0.0f, null, null);
        // Continue starts 0.1 s after Watch Replay; both keep their x and end at y 0.
        AnimatePosition.Do(m_buttonContinue.gameObject, EZAnimation.ANIM_MODE.To, nextbtnPos, EZAnimation.backIn, 0.4f, 0.1f, null, null);     
        
        // Animate we have spent armies
        SetSpentArmyVisible(true, true);
    }

    public void SetClansInfo(string sMyClanName, string sEnemyClanName, int iMyClanPoints, int iEnemyPoints,
            string sMyClanIconPath, string sEnemyClanIconPath)
    {
        ClanWarProgressDatas pWarProgress = new ClanWarProgressDatas();
        pWarProgress.PlayerClanName = sMyClanName;
        pWarProgress.EnemyClanName  = sEnemyClanName;
        pWarProgress.PlayerWarSugarAmount = iMyClanPoints;
        pWarProgress.EnemyWarSugarAmount  = iEnemyPoints;
        pWarProgress.PlayerClanIconPath = sMyClanIconPath;
        pWarProgress.EnemyClanIconPath = sEnemyClanIconPath;
        // Unlike SetWarProgress, this path also sets WarEndTime from the clan controller's current
        // war timer.
        pWarProgress.WarEndTime = ClanInfoController.Instance.WarTimer;

        m_pWarProgress.SetDatas( pWarProgress );
    }
}

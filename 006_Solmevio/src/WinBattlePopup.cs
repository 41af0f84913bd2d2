/*
 * Runs the victory popup shown after a won battle, from its intro animation to the optional
 * rewarded-ad bonus. Start shrinks the animated parts to a near-zero scale. OnWake then decides
 * whether to offer the ad, hides the buttons, spawns the hero and starts DoHeroAnim. When the
 * hero's slide-back finishes, OnHeroAnimFinish starts DoWinAnim, which pops in the card groups one
 * by one, brings in the buttons and schedules the tutorial bookkeeping. The ad path runs
 * OnClickWatchAds, then the ad callback, RequestBonus and finally ShowAdsAnim. m_bAdsWatched
 * guards that path until OnClose resets it.
 */
using UnityEngine;
using System;
public class WinBattlePopup : SummaryPopup
{
    /// <summary>
    /// Serves both as the length of each pop-in and as the stagger between successive ones, so each
    /// card starts as the previous one ends.
    /// </summary>
    private const float ANIM_DURATION = 0.2f;
    private const float ANIM_INTERVAL = 0.2f;
    [SerializeField]
    private SpriteText m_labelDestroyedPercentage;
    [SerializeField]
    private SpriteText m_labelPercentageVictory;
    [SerializeField]
    private UISimpleSprite m_spriteMedal;
    [SerializeField]
    private ParticleSystem m_pVictoryFX;
    [SerializeField]
    private GameObject m_pSugarStuff;
    [SerializeField]
    private GameObject m_pMissionStuff;
    [SerializeField]
    private SpriteText m_labelMissionInfo;
    [SerializeField]
    private GameObject[] m_AnimGroups;
    [SerializeField]
    private GameObject m_HeroObjs;
    [SerializeField]
    private SpriteText m_lblVictory;
    [SerializeField]
    private Transform m_tButtons;
    [SerializeField, Header("Ads")]
    private UIButton m_pWatchAdsButton;
    [SerializeField]
    private EventBonusBadge m_pEventBonusThorium;
    [SerializeField]
    private EventBonusBadge m_pEventBonusOil;
    [SerializeField]
    private EventBonusBadge m_pEventBonusExp;

    /// <summary>
    /// DoHeroAnim first moves the hero group down by this amount and later slides it back up by the
    /// same amount, so its resting position is unchanged.
    /// </summary>
    private Vector3 HERO_OBJS_OFFSET = new Vector3(0f, -60f, 0f);

    private const int INDEX_MAXIMUS = 0;
    private const int INDEX_ANNA = 1;
    private const int INDEX_TEMPLAR = 2;
    private const int INDEX_CHARGER = 3;
    /// <summary>
    /// Near-zero scale that Start applies to keep elements invisible until an animation grows them
    /// to full size.
    /// </summary>
    private Vector3 INV_SIZE = new Vector3(0.0001f, 0.0001f, 0.0001f);

    private int HEROES_QUANTITY = 4;
    private SpawnPool[] m_pHeroesPool;

    /// <summary>
    /// Set only when an ad plays to FINISHED, and it blocks a second reward request. OnClose clears
    /// it so the next showing offers the ad again.
    /// </summary>
    private bool m_bAdsWatched = false;

    /// <summary>
    /// In single player this loads the base and closes. Otherwise it loads the base when a battle
    /// log exists and only closes when none does. The analytics events are sent in every case.
    /// </summary>
    protected override void OnClickContinue()
    {
        base.OnClickContinue();
        if (GameModeChanger.IsSinglePlayer())
        {
            GameModeChanger.GetInstance().LoadMyBase();
            Close();
        }
        else
        {
            if (BattleInspector.GetInstance().GetBattleLog() != null)
            {
                GameModeChanger.GetInstance().LoadMyBase();
            }
            else
            {
                Close();
            }
        }

        EventsHelper.OnClickFinishBattle("Victory Popup", "continue");
        EventsHelper.OnUITapped("Victory Popup", "Continue");
    }

    protected override void OnClickWatchReplay()
    {
        base.OnClickWatchReplay();
        EventsHelper.OnClickFinishBattle("Victory Popup", "watch replay");
        EventsHelper.OnUITapped("Victory Popup", "Watch Replay");
    }

    /// <summary>
    /// Returns at once after a finished ad, so one showing yields at most one bonus request.
    /// </summary>
    protected void OnClickWatchAds()
    {
        if (m_bAdsWatched)
            return;

        // Must match the spot name OnWake checks with CanShowEvent, or the button could be offered
        // for a different spot than the one played.
        string sAdSpotName = "BonusResources";

        if (RenrenorDirect.Ads.AreAdsAvailable(sAdSpotName))
        {
            bool bAdStarted = false;

            // The callback runs when the ad ends. Only FINISHED records the watch and asks the
            // server for the bonus. Any other result closes a showing loading screen and reports
            // either an aborted ad or no ads available.
            bAdStarted = RenrenorDirect.Ads.ShowAd(sAdSpotName, (Solmevio.AdSystem.RenrenorAdSystem.AdResult eAdResult) =>
            {
                if (eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.FINISHED)
                {
                    m_bAdsWatched = true;
                    RequestBonus();
                }
                else
                {
                    if (LoadingScreen.IsShowing())
                        LoadingScreen.CloseLoading();

                    if (eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.ABORTED)
                    {
                        AdSystemHelper.ShowPopupAdAborted(null);
                    }
                    else
                    {
                        AdSystemHelper.ShowPopupNoAdsAvailable(null);
                    }
                }
            });

            // WaitForAds is started only when ShowAd reports that the ad actually began.
            if (bAdStarted)
                StartCoroutine(AdSystemHelper.WaitForAds());
        }
        else
        {
            AdSystemHelper.ShowPopupNoAdsAvailable(null);
        }
    }

    private void RequestBonus()
    {
        // The reward is asked for the battle log's attack; without a log only the loading screen
        // closes. OnWake offers the ad only outside single player and tutorial.
        if (BattleInspector.GetInstance().GetBattleLog() == null)
        {
            if (LoadingScreen.IsShowing())
                LoadingScreen.CloseLoading();
            return;
        }

        // The reply is handled only when passed is 1. Any other value just closes the loading
        // screen and shows nothing.
        WebServiceHandler.GetInstance().RequestRewardableAdsAttackBonusReward(BattleInspector.GetInstance().GetBattleLog().GetId(), delegate (int passed, string act, string result, JsonObjectHelper resultJson)
        {
            if (LoadingScreen.IsShowing())
                LoadingScreen.CloseLoading();

            if (passed == 1)
            {
                // Missing bonus keys read as 0, which ShowAdsAnim treats as no bonus and leaves
                // that badge unanimated.
                JsonObjectHelper jsonHelper = new JsonObjectHelper(resultJson.GetHastable("result"));
                if (jsonHelper.IsInitialized())
                {
                    int iBonusThorium = jsonHelper.GetInt("bonus_thorium", 0);
                    int iBonusOil = jsonHelper.GetInt("bonus_oil", 0);
                    int iBonusExp = jsonHelper.GetInt("bonus_xp", 0);
                    ShowAdsAnim(iBonusThorium, iBonusOil, iBonusExp);
                }
                else
                {
                    // A successful reply without a usable result table shows a warning instead of
                    // the badges.
                    GenericPopup genericPopup = GenericPopup.Spawn();
                    genericPopup.ShowMessage(Lokaki.GetText("Warning"), Lokaki.GetText("No Rewardable Ads Bonus 1"));
                }
            }
        });
    }

    /// <summary>
    /// Disables the ad button so the bonus can't be requested again. Each badge is then filled with
    /// the battle's earned amount plus the ad bonus.
    /// </summary>
    private void ShowAdsAnim(int iBonusThorium, int iBonusOil, int iBonusExp)
    {
        m_pWatchAdsButton.SetControlEnabled(false);

        int iVictoryThorium = BattleInspector.GetInstance().GetStolenThoriumTotal();
        int iVictoryNano = BattleInspector.GetInstance().GetStolenNanoTotal();
        int iVictoryExp = BattleInspector.GetInstance().GetEarnedExperience();

        m_pEventBonusThorium.SetTitle(Lokaki.GetText("Thorium"));
        m_pEventBonusThorium.SetBonusImage(EventBonusBadge.BONUS_TYPE.THORIUM);
        m_pEventBonusThorium.SetValue(iVictoryThorium);
        m_pEventBonusThorium.SetBonusValue(iBonusThorium);

        m_pEventBonusOil.SetTitle(Lokaki.GetText("Nanocite"));
        m_pEventBonusOil.SetBonusImage(EventBonusBadge.BONUS_TYPE.OIL);
        m_pEventBonusOil.SetValue(iVictoryNano);
        m_pEventBonusOil.SetBonusValue(iBonusOil);

        m_pEventBonusExp.SetTitle(Lokaki.GetText("Experience"));
        m_pEventBonusExp.SetBonusImage(EventBonusBadge.BONUS_TYPE.EXP);
        m_pEventBonusExp.SetValue(iVictoryExp);
        m_pEventBonusExp.SetBonusValue(iBonusExp);

        // Counts only badges that actually animate, so their delays stay back to back. For
        // example, with thorium 0, oil 50 and exp 20, oil starts at 0 s and exp at 0.2 s, while
        // the thorium badge keeps the near-zero scale Start gave it.
        int iIndex = 0;

        if (iBonusThorium > 0)
        {
            // Each badge shrinks from twice its size to normal over 0.2 s, and OnFinishCardAnim
            // plays the card sound when it lands.
            AnimateScale.Do(
            obj: m_pEventBonusThorium.gameObject,
            mode: EZAnimation.ANIM_MODE.FromTo,
            startValue: Vector3.one * 2f,
            endValue: Vector3.one,
            interpolator: new EZAnimation.Interpolator(EZAnimation.backIn),
            duration: ANIM_DURATION,
            delay: ANIM_DURATION * iIndex,
            configure: null,
            completionDelegate: new EZAnimation.CompletionDelegate(OnFinishCardAnim));
            iIndex++;
        }

        if (iBonusOil > 0)
        {
            AnimateScale.Do(
            obj: m_pEventBonusOil.gameObject,
            mode: EZAnimation.ANIM_MODE.FromTo,
            startValue: Vector3.one * 2f,
            endValue: Vector3.one,
            interpolator: new EZAnimation.Interpolator(EZAnimation.backIn),
            duration: ANIM_DURATION,
            delay: ANIM_DURATION * iIndex,
            configure: null,
            completionDelegate: new EZAnimation.CompletionDelegate(OnFinishCardAnim));
            iIndex++;
        }

        if (iBonusExp > 0)
        {
            AnimateScale.Do(
            obj: m_pEventBonusExp.gameObject,
            mode: EZAnimation.ANIM_MODE.FromTo,
            startValue: Vector3.one * 2f,
            endValue: Vector3.one,
            interpolator: new EZAnimation.Interpolator(EZAnimation.backIn),
            duration: ANIM_DURATION,
            delay: ANIM_DURATION * iIndex,
            configure: null,
            completionDelegate: new EZAnimation.CompletionDelegate(OnFinishCardAnim));
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnWake()
    {
        base.OnWake();

        string sSpotName = "BonusResources";
        string[] sTags = Player.GetInstance().GetData().GetTags();

        // The ad is offered only outside single player and tutorial and when the ad system allows
        // the spot for the player's tags. RequestBonus also relies on this, since single player
        // has no ad path.
        if (!GameModeChanger.IsSinglePlayer() && !GameModeChanger.IsTutorial() && AdSystemHelper.CanShowEvent(sSpotName, sTags) == true)
        {
            if (m_pWatchAdsButton != null)
            {
                // The server-defined bonus amount replaces the <Amount> placeholder in the
                // localized button text.
                string sAmount = WebServiceHandler.GetInstance().m_ServerDefs.GetBonusResourcesAd().ToString();

                string sWatchAdText = Lokaki.GetText("Battle_RewardableAd_Text");
                sWatchAdText = sWatchAdText.Replace("<Amount>", sAmount);
                m_pWatchAdsButton.Text = sWatchAdText;
            }
        }
        else
        {
            // Hides the ad button and re-lays out the button container so the remaining buttons
            // close the gap.
            m_pWatchAdsButton.gameObject.SetActive(false);

            if (m_tButtons != null)
            {
                m_tButtons.GetComponent<UIContainer>().UpdatePosition();
            }
        }

        TutorialMisc.Finish("SecondBattle_Hint2");
        TutorialMisc.Finish("SecondBattle_WaitBattle");

        MusicPlayer.StopSound();
        VelsaniaAudioList.GetInstance().Play("BattleVictory");

        if (m_tButtons != null)
        {
            // The buttons stay hidden during the intro. DoWinAnim reactivates them and slides them
            // into place.
            m_tButtons.gameObject.SetActive(false);
        }

        // The hero must exist before DoHeroAnim, because the win animation later plays "Victory"
        // on it.
        InstantiateHero(Player.GetInstance().GetData().GetCurrentHeroType());
        DoHeroAnim();
    }

    /// <summary>
    /// Returns the popup to a reusable state. It clears the ad flag, stops the victory effect and
    /// despawns the hero into the pool for the current hero type.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();
        m_bAdsWatched = false;

        if (m_pVictoryFX != null)
        {
            m_pVictoryFX.Stop();
            m_pVictoryFX.gameObject.SetActive(false);
        }

        if (m_pHeroInstance != null)
        {
            SpawnPool pool = DorvenexUtility.GetHeroesGUIModelPool(Player.GetInstance().GetData().GetCurrentHeroType());
            if (pool != null)
                pool.Despawn(m_pHeroInstance);
        }

        // Queues the battle-finish offer trigger with the "won" outcome each time the popup
        // closes.
        GameModeChanger.GetInstance().EnqueueOfferTrigger(OfferTriggerDefs.OnBattleFinish, "won");

        TutorialFirstSteps.Finish("Victory_WaitVictoryPopup", "SinglePlayerFirstLevel_WaitClosePopup");
    }

    protected override void OnSleep()
    {
        base.OnSleep();
    }

    protected override void DoShowAnimation()
    {
        DoShowAnimationFade();
    }

    protected override void DoHideAnimation()
    {
        DoHideAnimationFade();
    }

    protected override void Start()
    {
        base.Start();

        // Later code uses the array returned here, so DoWinAnim's per-index delays and its total
        // length are based on it.
        m_AnimGroups = UtilityScript.RemoveInactiveObjects(m_AnimGroups);

        for (int i = 0; i < m_AnimGroups.Length; i++)
        {
            if (m_AnimGroups != null)
            {
                m_AnimGroups[i].transform.localScale = INV_SIZE;
            }
        }

        if (m_HeroObjs != null)
        {
            m_HeroObjs.transform.localScale = INV_SIZE;
        }

        if (m_lblVictory != null)
        {
            m_lblVictory.transform.localScale = INV_SIZE;
        }

        // The bonus badges start hidden, and only ShowAdsAnim grows the ones that received a
        // bonus.
        m_pEventBonusThorium.transform.localScale = INV_SIZE;
        m_pEventBonusOil.transform.localScale = INV_SIZE;
        m_pEventBonusExp.transform.localScale = INV_SIZE;
    }

    /// <summary>
    /// Expects a fraction, because the "%" format multiplies by 100 and keeps up to two decimals.
    /// For example, 0.8765 shows as "87.65%" and 0.5 as "50%".
    /// </summary>
    public void SetDestroyPercentage(float fPercentage)
    {
        m_labelDestroyedPercentage.Text = Lokaki.GetText("Victory_Destroyed_Percentage");
        m_labelDestroyedPercentage.Text = m_labelDestroyedPercentage.Text.Replace("<Percentage>", fPercentage.ToString("0.##%"));
        m_labelDestroyedPercentage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the trophy group and hides the mission group. SetMissionInfo does the opposite.
    /// </summary>
    public override void SetTrophy(int iAmount)
    {
        base.SetTrophy(iAmount);
        m_pSugarStuff.SetActive(true);
        m_pMissionStuff.SetActive(false);
    }

    /// <summary>
    /// Bronze, Silver and Gold map to sprite states 1, 2 and 3. For None, this method sets no state
    /// and leaves the label text untouched.
    /// </summary>
    public void SetDamagePercentage(MEDAL eMedal)
    {
        m_spriteMedal.Start();

        if (eMedal == MEDAL.Bronze)
            m_spriteMedal.SetState(1);
        else if (eMedal == MEDAL.Silver)
            m_spriteMedal.SetState(2);
        else if (eMedal == MEDAL.Gold)
            m_spriteMedal.SetState(3);

        if (eMedal != MEDAL.None)
            m_labelPercentageVictory.Text = UtilityScript.GetEnumLokakiText(eMedal, 0);
    }

    public Transform GetMedalSprite()
    {
        if (m_spriteMedal != null)
            return m_spriteMedal.transform;

        return null;
    }

    public Transform GetContinueButton()
    {
        if (m_buttonContinue != null)
            return m_buttonContinue.transform;

        return null;
    }

    /// <summary>
    /// Groups are swapped only when the mission group exists. The destroyed-percentage label is
    /// always hidden, so a later SetDestroyPercentage call would show it again.
    /// </summary>
    public void SetMissionInfo(string sText)
    {
        if (m_pMissionStuff != null)
        {
            m_pSugarStuff.SetActive(false);
            m_pMissionStuff.SetActive(true);
        }

        if (m_labelMissionInfo != null)
            m_labelMissionInfo.Text = sText;

        m_labelDestroyedPercentage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scales the spawned hero to 14 times its per-hero GUI factor. For example, a factor of 0.5
    /// gives a scale of 7.
    /// </summary>
    protected override void InstantiateHero(HeroType eHero)
    {
        base.InstantiateHero(eHero);
        if (m_pHeroInstance != null)
        {
            Vector3 vScale = new Vector3(14f, 14f, 14f) * DorvenexUtility.GetHeroesGUIScale(eHero);
            m_pHeroInstance.transform.localScale = vScale;
        }
    }

    /// <summary>
    /// Timeline, with times from the call. At 0.6 s the hero group shrinks from 4 to 1.15 over 0.4
    /// s, and from 1 s it grows linearly to 1.2 over 1.2 s. The victory label jumps to scale 4 at
    /// 1.49 s, then settles to 1 from 1.51 s over 0.2 s. At 2.2 s the hero eases back to 1 over 2.5
    /// s and slides up over 0.2 s. The slide's completion, at about 2.4 s, starts DoWinAnim.
    /// </summary>
    public void DoHeroAnim()
    {

        m_HeroObjs.transform.localPosition += HERO_OBJS_OFFSET;

        // Scale the Heroes
        AnimateScale.Do(
            obj: m_HeroObjs,
            mode: EZAnimation.ANIM_MODE.FromTo,
            startValue: Vector2.one * 4f,
            endValue: Vector3.one * 1.15f,
            interpolator: new EZAnimation.Interpolator(EZAnimation.expOut),
            duration: 0.4f,
            delay: 0.6f,
            configure: null,
            completionDelegate: null);

        // Scale the Victory Text
        AnimateScale.Do(
                obj: m_lblVictory.gameObject,
                mode: EZAnimation.ANIM_MODE.To,
            startValue: Vector3.one * 4,
                interpolator: new EZAnimation.Interpolator(EZAnimation.expOut),
                duration: 0.01f,
                delay: 1.49f,
                configure: null,
                completionDelegate: null);

        AnimateScale.Do(
                obj: m_lblVictory.gameObject,
                mode: EZAnimation.ANIM_MODE.FromTo,
            startValue: Vector3.one * 4,
            endValue: Vector3.one,
                interpolator: new EZAnimation.Interpolator(EZAnimation.expOut),
                duration: 0.2f,
                delay: 1.51f,
                configure: null,
                completionDelegate: null);

        // Scale the Hero
        AnimateScale.Do(
            obj: m_HeroObjs,
            mode: EZAnimation.ANIM_MODE.FromTo,
            startValue: Vector3.one * 1.15f,
            endValue: Vector3.one * 1.2f,
            interpolator: new EZAnimation.Interpolator(EZAnimation.linear),
            duration: 1.2f,
            delay: 1,
            configure: null,
            completionDelegate: null);

        AnimateScale.Do(
            obj: m_HeroObjs,
            mode: EZAnimation.ANIM_MODE.FromTo,
            startValue: Vector3.one * 1.2f,
            endValue: Vector3.one,
            interpolator: new EZAnimation.Interpolator(EZAnimation.expOut),
            duration: 2.5f,
            delay: 2.2f,
            configure: null,
            completionDelegate: null);

        // The start position is read after the downward offset was applied above, so subtracting
        // the offset returns the group exactly to where it began.
        AnimatePosition.Do(
                obj: m_HeroObjs,
                mode: EZAnimation.ANIM_MODE.FromTo,
            startPos: m_HeroObjs.transform.localPosition,
            endPos: m_HeroObjs.transform.localPosition - HERO_OBJS_OFFSET,
                interpolator: new EZAnimation.Interpolator(EZAnimation.linear),
            duration: 0.2f,
                delay: 2.2f,
                configure: null,
                completionDelegate: new EZAnimation.CompletionDelegate(OnHeroAnimFinish));
    }

    protected void OnHeroAnimFinish(EZAnimation pAnim)
    {
        DoWinAnim();
    }

    /// <summary>
    /// Plays the hero's victory animation and effect, then staggers the card groups. Group i starts
    /// at i × 0.2 s and lasts 0.2 s.
    /// </summary>
    protected void DoWinAnim()
    {
        PlayHeroAnimation("Victory");

        if (m_pVictoryFX != null)
            m_pVictoryFX.Play();

        for (int i = 0; i < m_AnimGroups.Length; i++)
        {
            AnimateScale.Do(
                obj: m_AnimGroups[i],
                mode: EZAnimation.ANIM_MODE.FromTo,
                startValue: Vector3.one * 2f,
                endValue: Vector3.one,
                interpolator: new EZAnimation.Interpolator(EZAnimation.backIn),
                duration: ANIM_DURATION,
                delay: ANIM_DURATION * i,
                configure: null,
                completionDelegate: new EZAnimation.CompletionDelegate(OnFinishCardAnim));
        }

        // Equals 0.2 × count, the moment the last group finishes. For example, 4 groups give 0.8
        // s.
        float fDelay = ANIM_DURATION * (m_AnimGroups.Length - 1) + ANIM_DURATION;
        Scheduler.Execute(new CommonDefs.SimpleCommand(OnFinishAllAnim), fDelay);

        // The same end-of-cards time is used to start the button slide and to reveal the spent
        // army list.
        float fDelayAfterScaleUI = ANIM_DURATION * m_AnimGroups.Length;
        if (m_tButtons != null)
        {

            Vector3 vOldPosition = m_tButtons.localPosition;
            // The buttons are moved to a fixed start position and made visible, then animate back
            // to the position they had in the layout.
            m_tButtons.localPosition = new Vector3(0, -177.8229f, -1);
            m_tButtons.gameObject.SetActive(true);
            AnimatePosition.Do(
                obj: m_tButtons.gameObject,
                 mode: EZAnimation.ANIM_MODE.To,
                 endPos: vOldPosition,
                interpolator: new EZAnimation.Interpolator(EZAnimation.linear),
                duration: ANIM_DURATION,
                delay: fDelayAfterScaleUI,
                configure: null,
                completionDelegate: new EZAnimation.CompletionDelegate(OnBtnAnimFinish));
        }

        if (m_pWelcomeScreenArmyScrollList != null)
        {
            Scheduler.Execute(((CommonDefs.SimpleCommand)(() =>
            {
                SetSpentArmyVisible(true, true);
            })), fDelayAfterScaleUI);
        }
    }

    protected void OnFinishCardAnim(EZAnimation pAnim)
    {
        VelsaniaAudioList.GetInstance().Play("UI_FlipCards");
    }

    /// <summary>
    /// In the first single-player level's tutorial, this advances the tutorial popup to the step
    /// that waits for the win, then finishes that step. The second-battle wait step is finished in
    /// every case.
    /// </summary>
    protected void OnFinishAllAnim()
    {
        if (TutorialMisc.IsRunningTutorial(TUTORIAL_TYPE.SinglePlayerFirstLevel))
        {
            TutorialPopup popup = UIPopupManager.GetPopup<TutorialPopup>(true);
            if (popup != null)
            {
                string sTutorialName = "SinglePlayerFirstLevel_WaitWinGame";

                //safe guard
                for (int i = 999; i-- > 3 && popup.GetCurrentTutorialName() != sTutorialName;)
                {
                    popup.Finish();
                }

                TutorialMisc.Finish(sTutorialName);
            }
        }
        TutorialMisc.Finish("SecondBattle_WaitWinBattleAnimations");
    }
    /// <summary>
    /// Fires the battle-finish-animation trigger once the buttons have slid in.
    /// </summary>
    private void OnBtnAnimFinish(EZAnimation pAnim)
    {
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBattleFinishAnimation);
    }
}

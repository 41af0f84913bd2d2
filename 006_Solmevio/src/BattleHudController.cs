/*
 * Drives the battle HUD through a confirm-attack screen and the battle itself. Init fills the
 * enemy, player, revenge and hero panels and starts one shared countdown, and what happens at zero
 * is whatever m_delOnAttackTimeOut holds. SetBattleHud restarts that countdown with the battle
 * time and starts a 0.1-second poll. The poll updates the medal, damage, loot bars and troop
 * buttons until the battle inspector reports the end. Finishing hides the HUD, waits for the save
 * trigger and opens a win or defeat popup. Hero-drop pricing, skill icons, quests, revenge and
 * tutorial entry points all share the troop selection helper and the timer fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the gui and data for our battle scene gui
/// </summary>
public class BattleHudController : PanelControllerBase, IProfileGUI
{
    #region Enums
    /// <summary>
    /// Screen mode held in m_eHudState. Update maps Escape to retreat in Battle, to returning home
    /// in ConfirmAttack, and to the exit-game prompt in None. SetTimeLabel writes the timer text
    /// only in Battle and ConfirmAttack.
    /// </summary>
    public enum BattleHudState
    {
        None,
        Battle,
        ConfirmAttack,
    }

    /// <summary>
    /// Currency the next paid hero drop will use. UpdateHeroDropState sets it and SpendHeroDrop
    /// branches on it; NONE means the drop is free or unaffordable, and nothing is charged.
    /// </summary>
    public enum HeroDropResource
    {
        NONE,
        OIL,
        CRYSTAL
    }
    #endregion

    #region Consts
    /// <summary>
    /// Wait before each summary popup is built. At zero the coroutine still suspends once at the
    /// yield before building the popup.
    /// </summary>
    private const float DELAY_POPUP_TIME = 0.0f;
    #endregion

    #region Inspector properties

    /// <summary>
    /// Shown on the confirm-attack screen and hidden in battle. SetConfirmAttackHud, SetBattleHud,
    /// InitForTutorial and ShowTroopsPart toggle them, and null entries are skipped.
    /// </summary>
    [SerializeField]
    private GameObject[] m_ConfirmAttackDisableObjects;
    /// <summary>
    /// The opposite set: hidden on the confirm-attack screen and shown in battle by the same
    /// methods.
    /// </summary>
    [SerializeField]
    private GameObject[] m_BattleDisableObjects;
    /// <summary>
    /// Hero life panel pieces toggled by SetHeroInfoVisible, which puts the hero drop button in the
    /// opposite state.
    /// </summary>
    [SerializeField]
    private GameObject[] m_HeroDisableObjects;
    [SerializeField]
    private UIButton m_btnRetreatBattle;
    /// <summary>
    /// Target of the periodic shake in _RetreatButtonLoop; when it is unassigned that loop exits at
    /// once.
    /// </summary>
    [SerializeField]
    private GameObject m_objRetreatRoot;

    [SerializeField, Header("Quests")]
    private UIContainer m_pQuestsContainer;

    [SerializeField]
    private QuestDataView m_pSampleQuestDataView;

    /// <summary>
    /// Repositioned at the end of each SetHeroInfoVisible call, after the hero button has been
    /// shown or hidden.
    /// </summary>
    [SerializeField]
    protected UIContainer m_pTroopsAligner;

    [SerializeField, Header("Confirm attack hud properties  ")]
    private SpriteText m_lblNextAttackCost;
    [SerializeField]
    private UIButton m_btnReturnToBase;
    [SerializeField]
    private UIButton m_btnGoToNext;

    [SerializeField, Header("Player info properties")]
    private UIProgressBar m_progressPlayerThorium;
    [SerializeField]
    private UIProgressBar m_progressPlayerNano;
    [SerializeField]
    private SpriteText m_lblPlayerNanoAmount;
    [SerializeField]
    private SpriteText m_lblPlayerThoriumAmount;
    [SerializeField]
    private UIDoubleSpriteText m_lblPlayerName;
    [SerializeField]
    private UISimpleSprite m_spritePlayerPortrait;
    [SerializeField]
    private SpriteText m_lblPlayerSugar;
    [SerializeField]
    private SpriteText m_lblPlayerArmyCount;
    [SerializeField]
    private SpriteText m_lblPlayerMaxNano;
    [SerializeField]
    private SpriteText m_lblPlayerMaxThorium;

    [SerializeField, Header("Hero Hud properties")]
    private GameObject m_HeroRoot;
    [SerializeField]
    private UIProgressBar m_LifeBar;
    [SerializeField]
    private SpriteText m_lblHeroLifevalue;
    [SerializeField]
    private SpriteText m_lblHeroLevel;
    [SerializeField]
    private SpriteText m_lblHeroName;

    [SerializeField, Header("Skills")]
    protected BaseSkillView m_pSampleBaseSkillView;
    [SerializeField]
    protected Transform[] m_vSkillPositions;
    /// <summary>
    /// Every view created by InitializeSkills, wrapped children included. It is rebuilt on each
    /// call after the previous views are destroyed. It is null until the first call, and
    /// GetSkillIcons then returns an empty array.
    /// </summary>
    protected BaseSkillView[] m_vBaseSkillView = null;

    /// <summary>
    /// Maximum hero HP used to turn the life bar fraction into the current/max label. Only
    /// SetHeroMaxHP writes it, and only when the life label exists.
    /// </summary>
    protected EncodedInt m_iHeroMaxHp;

    [SerializeField]
    protected SimpleSprite m_imgHeroIconDropped;
    /// <summary>
    /// Built in Awake from the dropped-hero icon and the game mode icon, so that OnDestroy can
    /// unload both textures in one loop.
    /// </summary>
    protected SimpleSprite[] m_vHeroIcons;

    /// <summary>
    /// Hero whose drops UpdateNextHeroDrop counts. It is set by SetHero, or filled lazily from the
    /// game world's main hero in GetHero.
    /// </summary>
    private BaseHero m_pCurrentHero = null;

    [SerializeField, Header("Enemy Info properties")]
    protected GameObject[] m_vEnemySinglePlayer;
    [SerializeField]
    protected GameObject[] m_vEnemyNormalMode;
    [SerializeField]
    protected GameObject[] m_vEnemyWarMode;
    [SerializeField]
    private UIDoubleSpriteText m_lblEnemyName;
    [SerializeField]
    private UIDoubleSpriteText m_lblClanName;
    [SerializeField]
    private SimpleSprite m_ClanIcon;
    [SerializeField]
    protected SpriteText m_labelMissionName;
    [SerializeField]
    protected SpriteText m_labelMissionDescription;
    [SerializeField]
    private UIProgressBar m_EnemyThorium;
    [SerializeField]
    private UIProgressBar m_EnemyNano;
    [SerializeField]
    private SpriteText m_lblEnemyNanoAmount;
    [SerializeField]
    private SpriteText m_lblEnemyThoriumAmount;
    [SerializeField]
    private SpriteText m_lblSugarGain;
    [SerializeField]
    private SpriteText m_lblSugarLoss;
    [SerializeField]
    protected SimpleSprite m_imgGameModeIcon;
    [SerializeField]
    private EnemyDamageItemData m_pEnemyBaseDmg;
    [SerializeField]
    private SimpleSprite m_spriteEnemyClanIcon;
    [SerializeField]
    protected SpriteText m_labelReward;
    [SerializeField]
    protected SpriteText m_labelExperience;

    [SerializeField, Header("Time Info properties")]
    private SpriteText m_lblTimer;
    [SerializeField]
    private SpriteText m_lblTimeInfo;
    /// <summary>
    /// Seconds left on the shared countdown. _StartTimer decrements it and reads it once per
    /// second, so SetTimer changes a running countdown. StopTimer sets it to -1, which ends the
    /// loop at the next tick.
    /// </summary>
    private float m_fAttackTimer;
    [SerializeField]
    protected GameObject m_pTimerParent = null;
    /// <summary>
    /// When true, _StartTimer hides the timer, clears the timeout delegate and returns without
    /// counting.
    /// </summary>
    protected bool m_bIgnoreTimer = false;

    /// <summary>
    /// Action run when the countdown reaches zero. StopTimer and SetBattleHud clear it, so
    /// SetAttackTimerDelegate or a direct assignment must come after them to take effect.
    /// </summary>
    private CommonDefs.SimpleCommand m_delOnAttackTimeOut;

    [SerializeField, Header("TroopsInfo properties")]
    private GameObject m_TroopsRoot;
    [SerializeField]
    private GameObject m_pTroopsHolderObj;
    [SerializeField]
    private UIButton m_btnHeroDropButton;
    [SerializeField]
    private UISimpleSprite m_spriteUnitFrameSelected;
    [SerializeField]
    private UISimpleSprite m_spriteHeroFrameSelected;
    [SerializeField]
    private BattleTroopSelectionHelper m_pTroopSelectionHelper = null;
    [SerializeField,Header("Panel Anim Objects")]
    private GameObject[] m_pTopLeftObjects;
    [SerializeField]
    private GameObject[] m_pTopMidObjects;
    [SerializeField]
    private GameObject[] m_pTopRightObjects;
    /// <summary>
    /// Slid down by _DoHideBottomMidAnim. InitTroopsHud appends the troop item transforms and the
    /// hero button to this inspector list at runtime.
    /// </summary>
    [SerializeField]
    protected Transform[] m_vBottomMidObjects;
    [SerializeField]
    private GameObject[] m_BottomLeftObjects;
    [SerializeField]
    private GameObject[] m_BottomRightdObjects;

    [SerializeField,Header("Revenge properties")]
    private GameObject m_RevengeParentObj = null;
    [SerializeField]
    private SpriteText m_lblRetrieveResourcesInfo = null;
    [SerializeField]
    private SpriteText m_lblRevengeInfo = null;
    /// <summary>
    /// Set by DoRevenge. Until then, a revenge battle keeps troop controls disabled in
    /// InitTroopsHud and UpdateTroopsInfo.
    /// </summary>
    private bool m_bRevengeHasStarted = false;
    /// <summary>
    /// Set in Init when a revenge log id is present. It hides the next-target button in
    /// SetConfirmAttackHud and makes both summary popups show the revenge bonus banners.
    /// </summary>
    private bool m_bIsRevengeBattle = false;

    [SerializeField]
    private GameObject m_pNoResoucesMessage;
    [SerializeField]
    private SpriteText m_pFPS;

    /// <summary>
    /// Currency and price chosen for the next hero drop. The next fields hold the two candidate
    /// prices from InitHeroDropPrice, the drops made so far, and how many drops are free (1, set in
    /// Start outside the tutorial fight).
    /// </summary>
    private HeroDropResource m_eCurrentHeroDropResource;
    protected EncodedInt m_iCurrentHeroDropPrice;
    protected EncodedInt m_iHeroDropOilPrice;
    protected EncodedInt m_iHeroDropCrystalPrice;
    protected EncodedInt m_iHeroDroppedQtt;
    protected EncodedInt m_iFreeHeroDropQtt;

    [SerializeField]
    private WarModeStuff m_WarModeStuff;
    [SerializeField]
    private GameObject m_gNextButtonObject;

    /// <summary>
    /// Open retreat confirmation. It is kept so a second press does not spawn another popup and so
    /// _FinishBattle can close it; OnRetreatBattleClose clears it.
    /// </summary>
    protected GenericPopup m_pPopupConfirmRetreat;
    #endregion

    #region Public properties
    #region Not inspector
    /// <summary>
    /// Starts in ConfirmAttack. SetConfirmAttackHud, SetBattleHud and ShowTroopsPart change it, and
    /// the damage poll, the timer label and Escape handling read it.
    /// </summary>
    public BattleHudState m_eHudState = BattleHudState.ConfirmAttack;
    /// <summary>
    /// Thorium charged by OnNextAttackPressEvent and ShowNextBase. Start sets it from the server's
    /// cost per attack when server definitions are loaded.
    /// </summary>
    protected EncodedInt m_iNextAttackCost = 0;
    /// <summary>
    /// Storage limits used as the denominators of the player's resource bars. SetPlayerInfo reads
    /// them from player data, and OnChangeMaxNano and OnChangeMaxThorium replace them.
    /// </summary>
    protected EncodedInt m_iPlayerMaxNano = 0;
    protected EncodedInt m_iPlayerMaxThorium = 0;
    protected EncodedInt m_iPlayerCurrNano = 0;
    protected EncodedInt m_iPlayerCurrThorium = 0;
    /// <summary>
    /// Stolen totals already credited to the player by UpdatePlayerInfo. SetPlayerInfo resets both
    /// to 0, so each battle starts crediting from zero.
    /// </summary>
    protected EncodedInt m_iPlayerCurrNanoStolen = 0;
    protected EncodedInt m_iPlayerCurrThoriumStolen = 0;
    #endregion

    #region Inspector

    [SerializeField, Header("Tutorial Objects")]
    protected GameObject[] m_vFirstBattleStuff;

    [SerializeField]
    protected Transform m_tBattleSkillsParent;

    [SerializeField]
    protected GameObject m_pSkipTutorial;

    #endregion
    #endregion

    #region Private properties
    /// <summary>
    /// Army override set through SetArmyData, which the tutorial uses. When it is null,
    /// GetArmyDataAll falls back to the troops manager.
    /// </summary>
    private ArmyData m_pArmyData = null;

    /// <summary>
    /// Cached pool returned by GetUnitInOilFXPool, fetched from the pool manager on first use.
    /// </summary>
    private SpawnPool m_unitInOilEffectPool;
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Hides the quest and skill view templates, which are only cloned later, builds the hero icon
    /// array and hides the tutorial skip button.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (m_pSampleQuestDataView != null)
        {
            m_pSampleQuestDataView.gameObject.SetActive(false);
        }

        m_vHeroIcons = new SimpleSprite[] { m_imgHeroIconDropped, m_imgGameModeIcon };

        SetSkipVisible(false);

        if (m_pSampleBaseSkillView != null)
        {
            m_pSampleBaseSkillView.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Outside the tutorial fight this wires the navigation and retreat buttons, fills the bars,
    /// subscribes to the battle-start trigger and grants one free hero drop. In every mode it then
    /// turns off the skill anchor meshes, may preload an ad and subscribes to skill availability.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        CreateQuestList();

        if (!TutorialBattle.IsRunningOnFight())
        {
            if (WebServiceHandler.GetInstance().m_ServerDefs != null)
            {
                // Skipped when server definitions are not loaded, which leaves m_iNextAttackCost
                // at 0.
                SetNextAttackCost(WebServiceHandler.GetInstance().m_ServerDefs.GetCostPerAttack());
            }

            // Bars start full. The damage poll later lowers the enemy bars, and SetlifeBarValue
            // lowers the hero bar.
            m_LifeBar.Value = 1f;
            m_EnemyNano.Value = 1f;
            m_EnemyThorium.Value = 1f;

            if (m_btnReturnToBase != null)
            {
                m_btnReturnToBase.SetInputDelegate(OnBaseButtonPressEvent);
                // During the tutorial find-match step the button is wired but disabled, and
                // SetNavBtnsEnabled keeps it disabled for that step.
                if (TutorialBattle.IsRunningOnFindMatch())
                {
                    m_btnReturnToBase.SetControlEnabled(false);
                }
            }

            if (m_btnGoToNext != null)
            {
                m_btnGoToNext.SetInputDelegate(OnNextAttackPressEvent);
            }

            if (m_btnRetreatBattle != null)
            {
                m_btnRetreatBattle.SetInputDelegate(OnRetreatBattlePressEvent);
                if (RenrenorConfigReader.GetPublisher() != Defs.Publisher_e.ELLAVAN)
                {
                    // For publishers other than ELLAVAN, the retreat button's particles are
                    // destroyed, including inactive ones. ELLAVAN instead keeps them and gets the
                    // shake loop started in SetBattleHud.
                    ParticleSystem[] vParticles = UtilityScript.GetComponentsInChildren<ParticleSystem>(m_btnRetreatBattle.gameObject, true);
                    for (int iParticle = 0; iParticle < vParticles.Length; ++iParticle)
                    {
                        Destroy(vParticles[iParticle].gameObject);
                    }
                }
            }

            if (m_pEnemyBaseDmg != null)
            {
                // The medal display starts empty. _StartCheckDamage switches it to Copper at the
                // first poll in which no medal has been achieved.
                m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.None);
            }

            gameObject.SetActive(true);

            // OnBattleStarted loads the hero drop prices when this trigger fires; until then both
            // candidate prices keep their default values.
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBattleStart, OnBattleStarted);
            // With a free amount of 1, IsHeroDropFree holds until UpdateNextHeroDrop has counted
            // one drop.
            SetFreeHeroDropAmount(1);
        }

        // The anchors stay in use as parents for skill icons in InitializeSkills; only their mesh
        // renderers are turned off.
        if (m_vSkillPositions != null)
        {
            for (int iPos = 0; iPos < m_vSkillPositions.Length; ++iPos)
            {
                if (m_vSkillPositions[iPos] != null)
                {
                    MeshRenderer pRenderer = m_vSkillPositions[iPos].GetComponent<MeshRenderer>();
                    if (pRenderer != null)
                    {
                        pRenderer.enabled = false;
                    }
                }
            }
        }

        // Preloads only when the ad helper allows this event for the player's tags and the match
        // is neither single player nor the tutorial.
        string sAdEvent = "BonusResources";
        string[] vTags = Player.GetInstance().GetData().GetTags();
        if (AdSystemHelper.CanShowEvent(sAdEvent, vTags) && !GameModeChanger.IsSinglePlayer() && !GameModeChanger.IsTutorial())
        {
            RenrenorDirect.Ads.PreloadAd(sAdEvent, null);
        }

        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnSkillAvailable, OnSkillAvailable);
    }
    #endregion

    #region Interface implementation
    #region IProfileGUI
    /// <summary>
    /// Profile callback that shows the new thorium amount and sets the bar to new over the cached
    /// maximum; for example, 2500 of 10000 gives 0.25. The old value is not used.
    /// </summary>
    public void OnChangeThorium(int iOldValue, int iNewValue)
    {
        if (m_lblPlayerThoriumAmount != null)
        {
            m_lblPlayerThoriumAmount.Text = UtilityScript.ThousandFormat(iNewValue);
        }

        if (m_progressPlayerThorium != null)
        {
            m_progressPlayerThorium.Value = (float)iNewValue / (float)m_iPlayerMaxThorium;
        }
        else
        {
        }
    }

    /// <summary>
    /// Works like the thorium handler for nano, then re-evaluates hero drop pricing, because
    /// whether oil can pay for the drop depends on current nano.
    /// </summary>
    public void OnChangeNano(int iOldValue, int iNewValue)
    {
        if (m_lblPlayerNanoAmount != null)
        {
            m_lblPlayerNanoAmount.Text = UtilityScript.ThousandFormat(iNewValue);
        }
        if (m_progressPlayerNano != null)
        {
            m_progressPlayerNano.Value = (float)iNewValue / (float)m_iPlayerMaxNano;
        }

        UpdateHeroDropState();
    }

    public void OnChangeCash(int iOldValue, int iNewValue)
    {
    }

    /// <summary>
    /// Only caches the limit. The bar uses it at the next amount change and is not recalculated
    /// here.
    /// </summary>
    public void OnChangeMaxThorium(int iOldValue, int iNewValue)
    {
        m_iPlayerMaxThorium = iNewValue;
    }

    public void OnChangeMaxNano(int iOldValue, int iNewValue)
    {
        m_iPlayerMaxNano = iNewValue;
    }

    public void OnChangeMaxWorkerAmount(int iOldValue, int iNewValue)
    {
    }
    #endregion
    #endregion

    #region Public methods

    /// <summary>
    /// Initializes the hud for the confirm attack state.
    /// </summary>
    public void Init()
    {
        // Shows the confirm-attack layout and restarts a 60-second countdown. The timeout delegate
        // is set on the next line because SetConfirmAttackHud calls StopTimer, which clears it.
        SetConfirmAttackHud(60f);
        SetAttackTimerDelegate(OnPreBattleTimeOut);

        // Single player outside the boss event, and the tutorial find-match step, get no
        // pre-battle countdown. With the ignore flag set, the restarted coroutine hides the timer
        // and clears the delegate before StartTimer returns.
        if ((GameModeChanger.IsSinglePlayer() && !GameModeChanger.IsBossEvent()) || TutorialBattle.IsRunningOnFindMatch())
        {
            SetTimerIgnored(true);
            StartTimer();
        }

        // War battles switch on the war layout, whose Init also shifts the bar parents. Other
        // battles only hide the war show list.
        if (BattleInspector.GetInstance().IsWarBattle())
        {
            if (m_WarModeStuff != null)
            {
                m_WarModeStuff.Init();
            }
        }
        else if (m_WarModeStuff != null)
        {
            m_WarModeStuff.Hide();
        }

        // SetPlayerInfo must run before UpdatePlayerInfo: it resets the stolen-total trackers to
        // 0, and UpdatePlayerInfo uses them to credit only new loot.
        SetEnemyInfo();
        SetPlayerInfo();
        UpdatePlayerInfo();

        // A positive revenge log id means a revenge battle. SetRevengeScreen cuts the countdown
        // already running to 30 seconds and swaps the timeout to OnRevengeTimeout, replacing the
        // 60 seconds and OnPreBattleTimeOut set above.
        if (GameModeChanger.GetRevengeLogId() > 0)
        {
            SetRevengeInfo();
            SetRevengeScreen();
            m_bIsRevengeBattle = true;
            if (m_RevengeParentObj != null)
            {
                m_RevengeParentObj.SetActive(true);
            }
        }
        else if (m_RevengeParentObj != null)
        {
            m_RevengeParentObj.SetActive(false);
        }

        if (m_pTroopSelectionHelper != null)
        {
            HeroInfo pHeroInfo = null;
            // When hero stamina is in use, the available hero is shown. The player's current hero
            // type is updated and the player saved only when it differs.
            if (DorvenexUtility.UsesHeroStamina())
            {
                pHeroInfo = Player.GetInstance().GetAvailableHeroInfo();
            }
            else
            {
                pHeroInfo = Player.GetInstance().GetHeroInfo();
            }

            if (pHeroInfo != null)
            {
                HeroType eHero = pHeroInfo.GetHeroType();
                SetHeroPortrait(eHero, pHeroInfo.GetCurrentSkin());
                if (Player.GetInstance().GetData().GetCurrentHeroType() != eHero)
                {
                    Player.GetInstance().GetData().SetCurrentHeroType(eHero);
                    Player.SerializePlayer();
                }
            }
            else if (!WebServiceHandler.ServerDefs.IsTiredHeroLockBattleEnabled())
            {
                // Reached when no hero info was found and the tired-hero lock is off: the default
                // hero info is shown instead. With the lock on, the portrait is left as it was.
                pHeroInfo = Player.GetInstance().GetHeroInfo();
                HeroType eHero = pHeroInfo.GetHeroType();
                SetHeroPortrait(eHero, pHeroInfo.GetCurrentSkin());
            }

            // The drop count resets to zero and the hero button shows the free state before the
            // first troop refresh.
            ResetHeroDrop();
            UpdateTroopsInfo();
        }

        // A negative owner player id turns the first-battle tutorial objects off.
        if (SceneBuildingInfo.GetOwnerPlayer().GetId() < 0)
        {
            SetFirstBattleStuffActive(false);
        }
    }

    /// <summary>
    /// Navigation buttons are enabled only once the panel has finished entering.
    /// </summary>
    public override void OnBringInEnd()
    {
        base.OnBringInEnd();
        SetNavBtnsEnabled(true);
    }

    /// <summary>
    /// Dismissing stops the damage poll and the countdown through DeInit.
    /// </summary>
    public override void OnDismissStart()
    {
        base.OnDismissStart();
        DeInit();
    }

    public void DeInit()
    {
        // Stopping by name reaches only coroutines that were started by name, which is how
        // StartTimer and SetBattleHud start these two.
        StopCoroutine("_StartCheckDamage");
        StopCoroutine("_StartTimer");
    }

    /// <summary>
    /// Returns the hero life fraction, or -1 when no life bar is assigned.
    /// </summary>
    public float GetLifeBarValue()
    {
        if (m_LifeBar != null)
        {
            return m_LifeBar.Value;
        }

        return -1f;
    }

    /// <summary>
    /// Sets the maximum hp value for the hero.
    /// </summary>
    /// <param name="iMaxHP">New hp max value.</param>
    public void SetHeroMaxHP(int iMaxHP)
    {
        // The maximum is stored only when the label exists. Current HP is the bar fraction times
        // the new maximum, clamped at 0; a max of 1200 with the bar at 0.5 shows 600 over 1200 in
        // thousands format.
        if (m_lblHeroLifevalue != null)
        {
            m_iHeroMaxHp = iMaxHP;

            int iCurrHP = Mathf.Max((int)(iMaxHP * m_LifeBar.Value), 0);
            m_lblHeroLifevalue.Text = UtilityScript.ThousandFormat(iCurrHP) + "/" + UtilityScript.ThousandFormat(iMaxHP);
        }
    }

    /// <summary>
    /// Sets the life bar value, for the player's hero.
    /// </summary>
    /// <param name="fValue">0 to 1 the percentage of hp for the life bar.</param>
    public void SetlifeBarValue(float fValue)
    {
        // Sets the bar, then rebuilds the label from the stored maximum. With a max of 1200 and
        // fValue 0.25 the label shows 300 over 1200, and negative values clamp the shown HP to 0.
        if (m_LifeBar != null)
        {
            m_LifeBar.Value = fValue;
        }
        else
        {
        }

        if (m_lblHeroLifevalue != null)
        {
            int iCurrHP = Mathf.Max((int)((int)m_iHeroMaxHp * fValue), 0);
            m_lblHeroLifevalue.Text = UtilityScript.ThousandFormat(iCurrHP) + "/" + UtilityScript.ThousandFormat((int)m_iHeroMaxHp);
        }
        else
        {
        }
    }

    /// <summary>
    /// Sets the hero level.
    /// </summary>
    /// <param name="iLevel">New level.</param>
    public void SetHeroLevel(int iLevel)
    {
        if (m_lblHeroLevel != null)
        {
            m_lblHeroLevel.Text = DorvenexUtility.ToLevelFormat(iLevel, -1);
        }
        else
        {
        }
    }

    /// <summary>
    /// Sets the image to be used as the hero picture.
    /// </summary>
    /// <param name="eHero">Characters hero type.</param>
    public void SetHeroPortrait(HeroType eHero, AvailableSkin eSkin)
    {
        // Updates the hero button in the troop helper, marking it fully progressed, and the
        // dropped-hero icon texture for the given hero and skin.
        if (m_pTroopSelectionHelper != null && m_pTroopSelectionHelper.GetHeroButtonData() != null)
        {
            m_pTroopSelectionHelper.GetHeroButtonData().SetHero(eHero, eSkin);
            m_pTroopSelectionHelper.GetHeroButtonData().SetHeroProgression(1.0f);
        }

        if (m_imgHeroIconDropped != null)
        {
            m_imgHeroIconDropped.SetTexture(DorvenexUtility.GetGUISkinTexture(eHero, eSkin, true));
        }
    }

    /// <summary>
    /// Sets the name of the hero.
    /// </summary>
    /// <param name="sName">New name.</param>
    public void SetHeroName(string sName)
    {
        if (m_lblHeroName != null)
        {
            m_lblHeroName.Text = sName;
        }
        else
        {
        }
    }

    /// <summary>
    /// Shows the heros life bar information. Default value for this member is the visible = false.
    /// </summary>
    /// <param name="bVisible">True if we want the information to be visible, false otherwise.</param>
    public void SetHeroInfoVisible(bool bVisible)
    {
        // Shows or hides the life panel and does the reverse to the hero drop button. When shown,
        // max HP, level and name come from GetHero, which must then return a hero. When hidden,
        // the hero button is marked not ready.
        for(int iObj = 0; iObj < m_HeroDisableObjects.Length; ++iObj)
        {
            if(m_HeroDisableObjects[iObj] != null)
            {
                m_HeroDisableObjects[iObj].gameObject.SetActive(bVisible);
            }
        }

        if (m_pTroopSelectionHelper != null)
        {
            m_pTroopSelectionHelper.SetHeroButtonVisible(!bVisible);
        }

        if (bVisible)
        {
            SetHeroMaxHP((int)GetHero().GetMaxHealth());
            SetHeroLevel(GetHero().GetLevel());
            SetHeroName(DorvenexUtility.HeroTypeToString(GetHero().GetHeroType()));
        }
        else if (m_pTroopSelectionHelper != null && m_pTroopSelectionHelper.GetHeroButtonData() != null)
        {
            m_pTroopSelectionHelper.GetHeroButtonData().SetNotReady();
        }

        if (m_pTroopsAligner != null)
        {
            m_pTroopsAligner.UpdatePosition();
        }
    }

    /// <summary>
    /// Fills level, name and portrait from stored hero info. Max HP comes from the game data for
    /// that hero and level, rounded, and is skipped when no data exists. Null info changes nothing.
    /// </summary>
    public void SetHeroInfo(HeroInfo pInfo)
    {
        if (pInfo != null)
        {
            HeroType eHero = pInfo.GetHeroType();
            AvailableSkin eSkin = pInfo.GetCurrentSkin();
            SetHeroLevel(pInfo.GetLevel());
            SetHeroName(DorvenexUtility.HeroTypeToString(eHero));
            SetHeroPortrait(eHero, eSkin);

            UnitData? pHeroData = GameDataReader.GetHeroData(eHero, pInfo.GetLevel());
            if(pHeroData != null)
            {
                SetHeroMaxHP(Mathf.RoundToInt(pHeroData.Value.GetHealth()));
            }
        }
    }

    #region Sets Enemy Info
    /// <summary>
    /// Sets the enemy name (in this case, the player name)
    /// </summary>
    /// <param name="sName">New enemy name (player name).</param>
    public void SetEnemyName(string sName)
    {
        if (m_lblEnemyName != null)
        {
            m_lblEnemyName.Text = sName;
        }
        else
        {
            Log("Error while trying to set enemy name");
        }
    }

    /// <summary>
    /// Sets the name and picture of the enemy's clan.
    /// If the picture is not available then the default clan badge is used.
    /// </summary>
    /// <param name="sClanName">The new name for the enemy's clan.</param>
    /// <param name="sPath">The new picture's path for the enemy's clan.</param>
    public void SetEnemyClan(string sClanName, string sPath)
    {
        if (m_lblClanName != null)
        {
            m_lblClanName.Text = sClanName;
        }
        else
        {
            Log("Error while trying to set enemy clan name");
        }

        // Loads the badge from Resources at the given path. If that fails it tries a default badge
        // path, and if that also fails the icon is hidden, which later makes the defeat popups
        // leave out the clan info.
        Texture2D pTexture = Resources.Load(sPath) as Texture2D;

        if (pTexture != null)
        {
            m_spriteEnemyClanIcon.SetTexture(pTexture);
        }
        else
        {
            pTexture = Resources.Load("Textures/GUI/ClanBadge/tex128/clan_icon01") as Texture2D;
            if(pTexture != null)
            {
                m_spriteEnemyClanIcon.SetTexture(pTexture);
            }
            else
            {
                m_spriteEnemyClanIcon.gameObject.SetActive(false);
            }
        }

    }

    public void SetEnemyClanIcon(int iIcon)
    {
    }

    public void SetSugarResults()
    {
        // The displayed loss is capped so the player cannot fall below the minimum. For example,
        // 100 trophies with a 30 loss and a minimum of 80 gives 70, which is below 80, so the loss
        // shown becomes 100 - 80 = 20.
        int iWinAmount = BattleInspector.GetInstance().GetMaxWinTrophy();
        int iLoseAmount = BattleInspector.GetInstance().GetMaxLoseTrophy();
        int iPlayerTrophies = Player.GetInstance().GetData().GetTrophies();
        int iMinTrophies = BattleInspector.GetInstance().m_iMinPlayerTrophies;

        //revisar si es que el numero resultante de la resta es menos que los min trofeos
        if (iPlayerTrophies - iLoseAmount < iMinTrophies)
        {
            iLoseAmount = iPlayerTrophies - iMinTrophies;
        }

        SetSugarResults(iWinAmount, iLoseAmount);
    }

    public void SetSugarResults(int iWinAmount, int iLoseAmount)
    {
        if (m_lblSugarGain != null)
        {
            m_lblSugarGain.Text = UtilityScript.ThousandFormat(iWinAmount);
        }

        if (m_lblSugarLoss != null)
        {
            m_lblSugarLoss.Text = UtilityScript.ThousandFormat(iLoseAmount);
        }
    }

    /// <summary>
    /// Updates the total resources bars.
    /// </summary>
    public void UpdateEnemyInfo()
    {
        // Nothing is updated unless all four enemy bar and label references are assigned.
        if(m_EnemyThorium == null || m_EnemyNano == null || m_lblEnemyThoriumAmount == null || m_lblEnemyNanoAmount == null)
        {
            return;
        }

        // The amount remaining is the maximum stealable minus what has been stolen so far, floored
        // at 0. For example, 1000 stealable thorium with 250 stolen leaves 750 and a bar of 0.75.
        // A maximum of 0 or less shows an empty bar.
        int iInitialThorium = BattleInspector.GetInstance().GetMaxStealableThorium();
        int iInitalNano = BattleInspector.GetInstance().GetMaxStealableNano();
        int iThoriumLeft = BattleInspector.GetInstance().GetStolenThoriumTotal();
        int iNanoLeft = BattleInspector.GetInstance().GetStolenNanoTotal();

        iThoriumLeft = Mathf.Max(0, iInitialThorium - iThoriumLeft);
        iNanoLeft = Mathf.Max(0, iInitalNano - iNanoLeft);


        if (iInitialThorium <= 0)
        {
            m_EnemyThorium.Value = 0;
        }
        else
        {
            m_EnemyThorium.Value = (float)iThoriumLeft / Mathf.Max(0.00001f, (float)iInitialThorium);
        }

        if(iInitalNano <= 0)
        {
            m_EnemyNano.Value = 0;
        }
        else
        {
            m_EnemyNano.Value = (float)iNanoLeft / Mathf.Max(0.000001f, (float)iInitalNano);
        }

        m_lblEnemyThoriumAmount.Text = UtilityScript.ThousandFormat(iThoriumLeft);
        m_lblEnemyNanoAmount.Text = UtilityScript.ThousandFormat(iNanoLeft);

        // In single player, the experience label shows what is still earnable: the maximum
        // earnable minus what has been earned so far.
        if(m_labelExperience != null && GameModeChanger.IsSinglePlayer())
        {
            int iAllExp = BattleInspector.GetInstance().GetMaxEarnableExperience();
            int iStolenExp = BattleInspector.GetInstance().GetEarnedExperience();

            int iMissingExp = iAllExp - iStolenExp;
            m_labelExperience.Text = UtilityScript.ThousandFormat(iMissingExp);
        }
    }

    /// <summary>
    /// Sets the timer's time this function should be called at least once per second
    /// </summary>
    /// <param name="iRemainingTime">Remaining time in seconds.</param>
    private void SetTimeLabel(int iRemainingTime)
    {
        // Battle shows the bare time. ConfirmAttack inserts it into localized text 21 at its
        // <value> placeholder. In None the label is left unchanged.
        if (m_lblTimer != null)
        {
            string sTimerText = DorvenexUtility.TimeToStringFormat(iRemainingTime);
            if(m_eHudState == BattleHudState.Battle)
            {
                m_lblTimer.Text = sTimerText;
            }
            else if(m_eHudState == BattleHudState.ConfirmAttack)
            {
                m_lblTimer.Text = Lokaki.GetText(21).Replace("<value>", sTimerText);
            }
        }
    }
    #endregion
    /// <summary>
    /// Inits armies info.
    /// </summary>
    public void InitTroopsHud()
    {
        // Builds the unit and hero buttons, then appends their transforms to m_vBottomMidObjects
        // so the hide animation also slides them out. Each call merges the current items into that
        // array again.
        if(m_pTroopSelectionHelper != null)
        {
            m_pTroopSelectionHelper.InitUnits();
            m_pTroopSelectionHelper.InitHero();
            GameObject[] pRealTroopItems = m_pTroopSelectionHelper.GetTroopItems();
            if (pRealTroopItems != null)
            {
                List<Transform> pNewList = new List<Transform>();
                for (int iRealItem = 0; iRealItem < pRealTroopItems.Length; ++iRealItem)
                {
                    if (pRealTroopItems[iRealItem] != null)
                    {
                        pNewList.Add(pRealTroopItems[iRealItem].transform);
                    }
                }

                if (m_pTroopSelectionHelper.GetHeroButtonData() != null)
                {
                    pNewList.Add(m_pTroopSelectionHelper.GetHeroButtonData().transform);
                }
                m_vBottomMidObjects = UtilityScript.Merge(m_vBottomMidObjects, pNewList.ToArray());
            }
        }

        // Before DoRevenge the troop buttons stay disabled, so no troops can be deployed until the
        // player chooses revenge.
        if (GameModeChanger.GetRevengeLogId() > 0 && !m_bRevengeHasStarted && m_pTroopSelectionHelper != null)
        {
            m_pTroopSelectionHelper.SetControlsEnabled(false);
        }
    }

    /// <summary>
    /// Refreshes counts from GetArmyDataAll and whether the hero can spawn. In a revenge battle,
    /// controls stay disabled until DoRevenge sets the started flag and are re-enabled on every
    /// call after that; outside revenge they are not touched here.
    /// </summary>
    public void UpdateTroopsInfo()
    {
        if (m_pTroopSelectionHelper != null)
        {
            ArmyData pData = GetArmyDataAll();
            if (pData != null)
            {
                m_pTroopSelectionHelper.UpdateTroopsInfo(pData, TroopsManager.GetInstance().CanSpawnHero());
            }
        }

        if (GameModeChanger.GetRevengeLogId() > 0 && !m_bRevengeHasStarted)
        {
            if (m_pTroopSelectionHelper != null)
            {
                m_pTroopSelectionHelper.SetControlsEnabled(false);
            }
        }
        else if(GameModeChanger.GetRevengeLogId() > 0 && m_pTroopSelectionHelper != null)
        {
            m_pTroopSelectionHelper.SetControlsEnabled(true);
        }
    }

    /// <summary>
    /// Sets the next attack cost information.
    /// </summary>
    /// <param name="iCostValue">Attacks cost.</param>
    public void SetNextAttackCost(int iCostValue)
    {
        // Stored even when the label is missing, because the next-attack handlers charge this
        // amount.
        m_iNextAttackCost = iCostValue;

        if (m_lblNextAttackCost != null)
        {
            m_lblNextAttackCost.Text = UtilityScript.ThousandFormat(iCostValue);
        }
        else
        {

        }
    }

    /// <summary>
    /// Enables the FPS label on first use. The label must be assigned.
    /// </summary>
    public void UpdateFPS(string sFPS)
    {
        if(!m_pFPS.enabled)
        {
            m_pFPS.enabled = true;
        }
        m_pFPS.Text = sFPS;
    }
    /// <summary>
    /// Shows the hud elements for battle mode.
    /// </summary>
    public void SetBattleHud()
    {
        // Switches to battle: it prepares hero pools for the current hero type, clears the timeout
        // delegate, swaps the two state object sets and starts the damage poll. Callers set the
        // battle timeout delegate afterwards, as StartBattle does.
        if(m_lblTimeInfo != null)
        {
            m_lblTimeInfo.Text = Lokaki.GetText(363);
        }

        UnitsFactory.CreateHeroPools(2, 2, new HeroType[]{ Player.GetInstance().GetData().GetCurrentHeroType() });

        VelsaniaAudioList.GetInstance().Play("Narrator_StartBattle");

        m_delOnAttackTimeOut = null;
        m_eHudState = BattleHudState.Battle;
        // The life panel is hidden first and shown again only when GetHero finds a hero, so
        // without a hero on the field the hero drop button stays visible.
        SetHeroInfoVisible(false);

        //Controls if we activate or not this objects
        for(int iObj = 0; iObj < m_ConfirmAttackDisableObjects.Length; ++iObj)
        {
            if(m_ConfirmAttackDisableObjects[iObj] != null)
            {
                m_ConfirmAttackDisableObjects[iObj].SetActive(false);
            }
        }

        for (int iObj = 0; iObj < m_BattleDisableObjects.Length; ++iObj)
        {
            if (m_BattleDisableObjects[iObj] != null)
            {
                m_BattleDisableObjects[iObj].SetActive(true);
            }
        }

        //Activa el chequeo del daño constantemente.
        StopCoroutine("_StartCheckDamage");
        // The poll is stopped by name and then started by name, so a repeated call leaves one poll
        // running and DeInit can stop it.
        StartCoroutine("_StartCheckDamage");
        if (GetHero())
        {
            SetHeroInfoVisible(true);
        }

        StopTimer();

        if(RenrenorConfigReader.GetPublisher() == Defs.Publisher_e.ELLAVAN)
        {
            StartCoroutine(_RetreatButtonLoop());
        }

        // Single player uses the mission duration: 0 or less, or no mission, disables the
        // countdown; otherwise it counts from that many seconds. Other modes use the server's
        // default battle time, and the -1 from StopTimer stays if server definitions are missing.
        if (GameModeChanger.IsSinglePlayer())
        {
            float fDuration = 0f;
            MissionInfo missionInfo = Player.GetInstance().GetMissionInfo();
            if(missionInfo != null)
            {
                fDuration = missionInfo.GetDuration();
            }

            if (fDuration <= 0.0f)
            {
                SetTimerIgnored(true);
            }
            else
            {
                SetTimerIgnored(false);
                m_fAttackTimer = fDuration;
            }
        }
        else if(WebServiceHandler.GetInstance().m_ServerDefs != null)
        {
            m_fAttackTimer = WebServiceHandler.GetInstance().m_ServerDefs.GetDefaultBattleTime();
        }
        // Restarts the countdown coroutine with the time chosen above.
        StartTimer();
    }

    /// <summary>
    /// Sets the confirm attack hud active.
    /// </summary>
    /// <param name="fTime">F time.</param>
    public void SetConfirmAttackHud(float fTime = 60f)
    {
        // Returns the layout to the confirm-attack state and restarts the countdown from fTime.
        // The timeout delegate is cleared by StopTimer and must be set again by the caller.
        if(m_lblTimeInfo != null)
        {
            m_lblTimeInfo.Text = Lokaki.GetText(363);
        }

        if(m_spriteUnitFrameSelected != null)
        {
            m_spriteUnitFrameSelected.gameObject.SetActive(false);
        }

        m_eHudState = BattleHudState.ConfirmAttack;

        for (int iObj = 0; iObj < m_ConfirmAttackDisableObjects.Length; ++iObj)
        {
            if (m_ConfirmAttackDisableObjects[iObj] != null)
            {
                m_ConfirmAttackDisableObjects[iObj].SetActive(true);
            }
        }

        for (int iObj = 0; iObj < m_BattleDisableObjects.Length; ++iObj)
        {
            if (m_BattleDisableObjects[iObj] != null)
            {
                m_BattleDisableObjects[iObj].SetActive(false);
            }
        }

        // War and revenge battles hide the next-target button. During the call from Init,
        // m_bIsRevengeBattle is still false, and SetRevengeInfo hides the button instead.
        if (BattleInspector.GetInstance().IsWarBattle() || m_bIsRevengeBattle)
        {
            m_gNextButtonObject.SetActive(false);
        }

        // Single player outside the boss event hides the whole go-to-next container when the
        // button has a parent, otherwise just the button.
        if (GameModeChanger.IsSinglePlayer() && !GameModeChanger.IsBossEvent() && m_btnGoToNext != null)
        {
            Transform tContainer = m_btnGoToNext.transform.parent;
            if(tContainer != null)
            {
                tContainer.gameObject.SetActive(false);
            }
            else
            {
                m_btnGoToNext.gameObject.SetActive(false);
            }
        }

        if (m_pTroopSelectionHelper != null)
        {
            //No hay nobtobes de seleccion...
        }

        // StopTimer sets the time to -1 and clears the delegate, so the new time is assigned after
        // it and the countdown restarted.
        StopTimer();

        m_fAttackTimer = fTime;
        StartTimer();
    }

    /// <summary>
    /// Sets the on attack the timer delegate.
    /// </summary>
    /// <param name="delOnAttackTimer">Del on attack timer.</param>
    public void SetAttackTimerDelegate(CommonDefs.SimpleCommand delOnAttackTimer)
    {
        // A null delegate is replaced by OnBattleFinish, so the field holds an action right after
        // this call.
        m_delOnAttackTimeOut = delOnAttackTimer;

        if(delOnAttackTimer == null)
        {
            m_delOnAttackTimeOut = OnBattleFinish;
        }
    }

    /// <summary>
    /// Begin the attack timer. If the timer reaches 0 and this function is not
    /// stoped, it will call the attack time out delegate which by defualt is 
    /// OnBattleFinish function.
    /// </summary>
    private IEnumerator _StartTimer()
    {
        // With the ignore flag set, the timer display is hidden and the delegate cleared. Because
        // the coroutine body runs up to its first yield inside StartCoroutine, this happens before
        // StartTimer returns.
        if (m_bIgnoreTimer == true)
        {
            if (m_pTimerParent != null)
            {
                m_pTimerParent.SetActive(false);
            }
            m_delOnAttackTimeOut = null;
            yield break;
        }

        if (m_pTimerParent != null)
        {
            m_pTimerParent.SetActive(true);
        }

        // Each tick decrements before updating the label. A start of 60 reads 59 at once and 0
        // after 60 ticks, and the delegate fires one second later. A start of 2.5 shows 1, 0, 0
        // before firing.
        while (m_fAttackTimer > 0.0f)
        {
            --m_fAttackTimer;

            SetTimeLabel((int)m_fAttackTimer);

            yield return new WaitForSeconds(1.0f);
        }

        // When StopTimer ended the loop, the delegate it cleared is null, so only the empty Log
        // call runs. A delegate assigned after StopTimer but before this tick would still fire.
        if (m_fAttackTimer <= 0.0f)
        {
            if (m_delOnAttackTimeOut != null)
            {
                m_delOnAttackTimeOut();
            }
            else
            {
                Log("Warning the delegate from the confirm attack timeout is null");
            }
        }
    }

    /// <summary>
    /// Once the battle has started, each cycle shakes the retreat root, waits the interval the
    /// shake returns, then one more second; before that it checks once per second. It ends when the
    /// battle inspector instance is gone or its coroutine is stopped.
    /// </summary>
    protected IEnumerator _RetreatButtonLoop()
    {
        if (m_objRetreatRoot == null)
        {
            yield break;
        }
        while (true)
        {
            if (BattleInspector.GetInstance() == null)
            {
                yield break;
            }

            if (BattleInspector.GetInstance().IsBattleStarted())
            {
                float fInterval = DorvenexUtility.ShakeDailyBox(m_objRetreatRoot);
                yield return new WaitForSeconds(fInterval);
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Restarts rather than stacks: the running countdown is stopped by name before a new one
    /// starts, so one countdown at a time decrements m_fAttackTimer.
    /// </summary>
    public void StartTimer()
    {
        StopCoroutine("_StartTimer");
        StartCoroutine("_StartTimer");
    }

    /// <summary>
    /// Does not stop the coroutine. The -1 ends its loop at the next tick, and the cleared delegate
    /// keeps it from firing.
    /// </summary>
    public void StopTimer()
    {
        m_fAttackTimer = -1f;
        m_delOnAttackTimeOut = null;
    }

    /// <summary>
    /// Changes the remaining seconds of a running countdown without restarting it; SetRevengeScreen
    /// uses this to cut the confirm countdown to 30.
    /// </summary>
    public void SetTimer(float fTime)
    {
        m_fAttackTimer = fTime;
    }

    /// <summary>
    /// Sets the timer ignored.
    /// If set he time ignored to TRUE, it will ignore the timers calls (this is used in single player mode).
    /// </summary>
    /// <param name="bIgnored">If set to <c>true</c> b ignored.</param>
    public void SetTimerIgnored(bool bIgnored)
    {
        // Only the flag and the timer display change here. A countdown already running is
        // unaffected until the next StartTimer, because the flag is read only at the coroutine's
        // start.
        m_bIgnoreTimer = bIgnored;
        if(bIgnored == true && m_pTimerParent != null)
        {
            m_pTimerParent.SetActive(false);
        }
    }

    /// <summary>
    /// Polls every 0.1 seconds and acts only in Battle state. No medal shows as Copper, Silver as
    /// Silver and Gold as Gold; any other medal value leaves the display as it was.
    /// </summary>
    private IEnumerator _StartCheckDamage()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            if(m_eHudState == BattleHudState.Battle)
            {
                if(m_pEnemyBaseDmg != null)
                {
                    MEDAL eMedal = BattleInspector.GetInstance().GetMedalAchieved();
                    if (eMedal == MEDAL.None)
                    {
                        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Copper);
                    }
                    else if (eMedal == MEDAL.Silver)
                    {
                        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Silver);
                    }
                    else if(eMedal == MEDAL.Gold)
                    {
                        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Gold);
                    }

                    if(m_pEnemyBaseDmg != null)
                    {
                        m_pEnemyBaseDmg.SetDamage(BattleInspector.GetInstance().GetDamagePercentage());
                    }
                }

                // Each poll also credits newly stolen resources to the player and refreshes troop
                // counts.
                UpdateEnemyInfo();
                UpdatePlayerInfo();
                UpdateTroopsInfo();

                // On the finished report, every coroutine on this component stops, the countdown
                // and retreat loop included. _FinishBattle then starts, and break leaves this
                // loop.
                if(BattleInspector.GetInstance().IsBattleFinished())
                {
                    StopAllCoroutines();
                    StartCoroutine(_FinishBattle());
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Handles the click on the retreat butotn.
    /// </summary>
    /// <param name="ptr">Inputs parameters.</param>
    private void OnRetreatBattlePressEvent(ref POINTER_INFO ptr)
    {
        // Acts only on the press event and only when no retreat popup is open. The close delegate
        // clears the reference so a later press can open a new popup. Confirming runs
        // OnRetreatBattleConfirm, and the cancel action is null.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            if (m_pPopupConfirmRetreat == null)
            {
                m_pPopupConfirmRetreat = GenericPopup.Spawn();
                if (m_pPopupConfirmRetreat != null)
                {
                    VelsaniaAudioList.GetInstance().Play("Click_Positive");
                    m_pPopupConfirmRetreat.ShowYesCancel(
                        Lokaki.GetText(473),
                        Lokaki.GetText(1091),
                        OnRetreatBattleConfirm,
                        null,
                        Lokaki.GetText(473));
                    m_pPopupConfirmRetreat.AutoResize();
                    m_pPopupConfirmRetreat.SetOnCloseDelegate(OnRetreatBattleClose);
                }
            }
        }
    }

    private void OnRetreatBattleConfirm()
    {
        // Ends the battle first, then logs whether the attacker was already winning at the moment
        // of retreat.
        OnBattleFinish();
        if(BattleInspector.GetInstance().IsAttackerWin())
        {
            RenrenorDirect.AnalyticsManager.LogEventWithParam("[GAMEPLAY] f. Battle Times", "6. Retreat Overview", "Retreat with Victory");
        }
        else
        {
            RenrenorDirect.AnalyticsManager.LogEventWithParam("[GAMEPLAY] f. Battle Times", "6. Retreat Overview", "Retreat with Defeat");
        }
    }

    private void OnRetreatBattleClose()
    {
        m_pPopupConfirmRetreat = null;
    }

    /// <summary>
    /// Finishes the battle.
    /// </summary>
    private void OnBattleFinish()
    {
        // Default timeout action and retreat path. It stops the countdown, plays the negative
        // sound, stops every coroutine on this component, including the damage poll and retreat
        // loop, and starts _FinishBattle.
        StopTimer();

        VelsaniaAudioList.GetInstance().Play("Negative_Click");

        StopAllCoroutines();
        StartCoroutine(_FinishBattle());
    }

    /// <summary>
    /// Raises the pre battle time out event.
    /// </summary>
    protected void OnPreBattleTimeOut()
    {
        // Confirm-screen timeout: navigation is disabled so no further presses are taken, and the
        // player's base loads.
        SetNavBtnsEnabled(false);

        GameModeChanger.GetInstance().LoadMyBase();

    }

    /// <summary>
    /// Called when the battle starts.
    /// </summary>
    private void StartBattle()
    {
        // Order matters here. SetBattleHud clears the timeout delegate and restarts the countdown,
        // so OnBattleFinish is assigned last to become the action when battle time runs out.
        StopTimer();

        SetBattleHud();

        BattleInspector.GetInstance().StartBattle();

        SetAttackTimerDelegate(OnBattleFinish);
    }

    /// <summary>
    /// Sets the player info (this information is SET in battle, not from the local storage).
    /// </summary>
    private void UpdatePlayerInfo()
    {
        // The army label inserts the count from the units manager's GetEnemies and
        // Defs.MAX_BOT_SPAWN into text 471.
        int iLiveBots = GameWorld.GetUnitsManager().GetEnemies().Count;
        m_lblPlayerArmyCount.Text = Lokaki.GetText(471).Replace("<BotAmount>", UtilityScript.ThousandFormat(iLiveBots)).Replace("<MaxAmount>", UtilityScript.ThousandFormat((int)Defs.MAX_BOT_SPAWN));
        // Credits only the increase since the last call. If the stolen nano total is 500 and 300
        // was already credited, 200 is added and 500 becomes the new mark; a lower total adds
        // nothing.
        if (BattleInspector.HasInstance())
        {
            Player.GetInstance().GetData().AddNano(Mathf.Max(0, BattleInspector.GetInstance().GetStolenNanoTotal() - (int)m_iPlayerCurrNanoStolen));
            Player.GetInstance().GetData().AddThorium(Mathf.Max(0, BattleInspector.GetInstance().GetStolenThoriumTotal() - (int)m_iPlayerCurrThoriumStolen));

            m_iPlayerCurrNanoStolen = BattleInspector.GetInstance().GetStolenNanoTotal();
            m_iPlayerCurrThoriumStolen = BattleInspector.GetInstance().GetStolenThoriumTotal();
        }
    }

    /// <summary>
    /// Opens the win popup.
    /// </summary>
    private IEnumerator OpenWinPopup()
    {
        // Fires the finish triggers, waits, disables the main controller and fills the war or
        // normal victory popup. The spent army is then set on whichever popup was opened.
        FireTriggers();
        VelsaniaAudioList.GetInstance().Play("Narrator_Victory");
        yield return new WaitForSeconds(DELAY_POPUP_TIME);

        GameWorld.GetInstance().GetMainController().enabled = false;

        bool bIsWar = BattleInspector.GetInstance().IsWarBattle();
        SummaryPopup pSummaryPopup;
        if (bIsWar)
        {
            ClanWarVictoryPopup pop = UIPopupManager.GetPopup<ClanWarVictoryPopup>();
            pSummaryPopup = pop;
            pop.Open();
            pop.SetNano(BattleInspector.GetInstance().GetStolenNanoTotal());
            pop.SetTrophy(BattleInspector.GetInstance().GetThrophyAmount());
            pop.SetExperience(BattleInspector.GetInstance().GetEarnedExperience());
            int iTrophies = BattleInspector.GetInstance().GetThrophyAmount();
            // Clan points after the battle move the trophies from the enemy's total to the
            // player's clan. For example, clan 500, enemy 450 and 20 trophies give 520 and 430.
            int iMyPoints = ClanInfoController.Instance.ClanPoints + iTrophies;
            int iEnemyPoints = ClanInfoController.Instance.EnemyPoints - iTrophies;
            PlayerInfo pEnemyPlayer = SceneBuildingInfo.GetOwnerPlayer();
            pop.SetClansInfo(ClanInfoController.Instance.ClanName, m_lblClanName.Text, iMyPoints, iEnemyPoints,
                (ClanInfoController.Instance.ClanBadgePath), pEnemyPlayer.GetClanLogoPath());
            pop.SetDamagePercentage(BattleInspector.GetInstance().GetDamagePercentage());
            pop.SetVictoryMedal(BattleInspector.GetInstance().GetMedalAchieved());

            if (GameEventsManager.GetInstance().GetCurrentEventType() == GameEventsManager.EVENT_TYPE.WARLORD)
            {
                // Warlord event points are multiplier times (owner level + 1) times the rounded
                // damage percent. For example, multiplier 2, level 9 and damage 0.75 give 2 times
                // 10 times 75 = 1500.
                int iMult = GameDataReader.GetWarlordEventBonusMult();
                int iLevel = SceneBuildingInfo.GetOwnerPlayer().GetLevel() + 1;
                int iDamage = Mathf.RoundToInt(BattleInspector.GetInstance().GetDamagePercentage() * 100f);
                pop.SetEventPoints(iMult * iLevel * iDamage);
            }
        }
        else
        {
            WinBattlePopup pop = UIPopupManager.GetPopup<WinBattlePopup>();
            pSummaryPopup = pop;
            pop.Open();
            MEDAL medal = BattleInspector.GetInstance().GetMedalAchieved();
            // Revenge wins show banners with the stolen amount and a bonus of stolen times the
            // server's revenge bonus, truncated to int. For example, 1000 thorium at 0.5 gives a
            // bonus of 500.
            if (GameModeChanger.GetRevengeLogId() > 0 && m_bIsRevengeBattle)
            {
                float fBonus = WebServiceHandler.ServerDefs.GetRevengeResourcesBonus();
                pop.ActivateThoriumBannerEvent(BattleInspector.GetInstance().GetStolenThoriumTotal(), (int)(fBonus * BattleInspector.GetInstance().GetStolenThoriumTotal()));
                pop.ActivateOilBannerEvent(BattleInspector.GetInstance().GetStolenNanoTotal(), (int)(fBonus * BattleInspector.GetInstance().GetStolenNanoTotal()));

				RenrenorElvotorEvents.OnInstantReward_Vengeance();
            }
            else
            {
                pop.SetThorium(BattleInspector.GetInstance().GetStolenThoriumTotal());
                pop.SetNano(BattleInspector.GetInstance().GetStolenNanoTotal());
            }
            pop.SetDamagePercentage(medal);
            pop.SetExperience(BattleInspector.GetInstance().GetEarnedExperience());

            // Boss events show event points, trophies and destruction. Single player shows the
            // mission text for the medal earned. Other modes show trophies and destruction.
            if (GameModeChanger.IsBossEvent())
            {
                pop.SetEventPoints(BattleInspector.GetInstance().GetEarnedEventBonus());
                pop.SetTrophy(BattleInspector.GetInstance().GetThrophyAmount());
                pop.SetDestroyPercentage(BattleInspector.GetInstance().GetDamagePercentage());
            }
            else if (GameModeChanger.IsSinglePlayer())
            {
                MissionInfo pMissionInfo = Player.GetInstance().GetMissionInfo();
                string sMissionText = pMissionInfo.GetDescriptionMedal(medal);
                pop.SetMissionInfo(sMissionText);
            }
            else
            {
                pop.SetTrophy(BattleInspector.GetInstance().GetThrophyAmount());
                pop.SetDestroyPercentage(BattleInspector.GetInstance().GetDamagePercentage());
            }
        }

        if(pSummaryPopup != null)
        {
            pSummaryPopup.SetSpentArmyData(TroopsManager.GetInstance().GetUsedArmy());
        }

    }

    /// <summary>
    /// Follows the victory flow with the defeat popups. Here the main controller is disabled only
    /// in the non-war branch.
    /// </summary>
    private IEnumerator OpenDefeatPopup()
    {
        FireTriggers();

        yield return new WaitForSeconds(DELAY_POPUP_TIME);

        bool bIsWar = BattleInspector.GetInstance().IsWarBattle();

        SummaryPopup pSummaryPopup;
        if (bIsWar)
        {
            ClanWarDefeatPopup pop = UIPopupManager.GetPopup<ClanWarDefeatPopup>();
            pSummaryPopup = pop;
            pop.Open();
            pop.SetNano(BattleInspector.GetInstance().GetStolenNanoTotal());
            pop.SetTrophy(BattleInspector.GetInstance().GetThrophyAmount());
            pop.SetExperience(BattleInspector.GetInstance().GetEarnedExperience());
            int iTrophies = BattleInspector.GetInstance().GetThrophyAmount();
            int iMyPoints = ClanInfoController.Instance.ClanPoints + iTrophies;
            int iEnemyPoints = ClanInfoController.Instance.EnemyPoints - iTrophies;
            PlayerInfo pEnemyPlayer = SceneBuildingInfo.GetOwnerPlayer();
            pop.SetClansInfo(ClanInfoController.Instance.ClanName, m_lblClanName.Text, iMyPoints, iEnemyPoints,
                (ClanInfoController.Instance.ClanBadgePath), pEnemyPlayer.GetClanLogoPath());
            pop.SetWinnerName(m_lblEnemyName.Text);
            // If SetEnemyClan hid the badge, the popup gets an empty 0 by 0 texture and an empty
            // clan name.
            if (m_spriteEnemyClanIcon.gameObject.activeInHierarchy)
            {
                pop.SetWinnerClanIcon(m_spriteEnemyClanIcon.GetTexture());
                pop.SetWinnerClanName(m_lblClanName.Text);
            }
            else
            {
                pop.SetWinnerClanIcon(new Texture2D(0, 0));
                pop.SetWinnerClanName(string.Empty);
            }

            if (GameEventsManager.GetInstance().GetCurrentEventType() == GameEventsManager.EVENT_TYPE.WARLORD)
            {
                int iMult = GameDataReader.GetWarlordEventBonusMult();
                int iLevel = SceneBuildingInfo.GetOwnerPlayer().GetLevel() + 1;
                int iDamage = Mathf.RoundToInt(BattleInspector.GetInstance().GetDamagePercentage() * 100f);
                pop.SetEventPoints(iMult * iLevel * iDamage);
            }
        }
        else
        {
            DefeatPopup pop = UIPopupManager.GetPopup<DefeatPopup>();
            pSummaryPopup = pop;
            pop.Open();
            GameWorld.GetInstance().GetMainController().enabled = false;
            // Single player outside the boss event shows only the mission objective. All other
            // non-war modes show loot, trophies, experience and the winner.
            if (!GameModeChanger.IsBossEvent() && GameModeChanger.IsSinglePlayer())
            {
                pop.SetSinglePlayerView(true);
                MissionInfo pMissionInfo = Player.GetInstance().GetMissionInfo();
                if (pMissionInfo != null)
                {
                    string sMissionObjective = pMissionInfo.GetDescriptionNormal();
                    pop.SetMissionDescription(sMissionObjective);
                }
            }
            else
            {
                pop.SetSinglePlayerView(false);

                if (GameModeChanger.GetRevengeLogId() > 0 && m_bIsRevengeBattle)
                {
                    float fBonus = WebServiceHandler.ServerDefs.GetRevengeResourcesBonus();
                    pop.ActivateThoriumBannerEvent(BattleInspector.GetInstance().GetStolenThoriumTotal(), (int)(fBonus * BattleInspector.GetInstance().GetStolenThoriumTotal()));
                    pop.ActivateOilBannerEvent(BattleInspector.GetInstance().GetStolenNanoTotal(), (int)(fBonus * BattleInspector.GetInstance().GetStolenNanoTotal()));
                }
                else
                {
                    pop.SetThorium(BattleInspector.GetInstance().GetStolenThoriumTotal());
                    pop.SetNano(BattleInspector.GetInstance().GetStolenNanoTotal());
                }

                pop.SetTrophy(BattleInspector.GetInstance().GetThrophyAmount());
                pop.SetExperience(BattleInspector.GetInstance().GetEarnedExperience());

                pop.SetWinnerName(m_lblEnemyName.Text);
                if(m_spriteEnemyClanIcon.gameObject.activeInHierarchy)
                {
                    pop.SetClanIcon(m_spriteEnemyClanIcon.GetTexture());
                    pop.SetWinnerClanName(m_lblClanName.Text);
                }
                else
                {
                    pop.HideClanInfo();
                }

                // Boss events overwrite the winner name with localized text 1165 and add the
                // earned event points.
                if (GameModeChanger.IsBossEvent())
                {
                    pop.SetWinnerName(Lokaki.GetText(1165));
                    pop.SetEventPoints(BattleInspector.GetInstance().GetEarnedEventBonus());
                }
            }
        }

        if (pSummaryPopup != null)
        {
            pSummaryPopup.SetSpentArmyData(TroopsManager.GetInstance().GetUsedArmy());
        }
    }

    /// <summary>
    /// Outside single player, a positive trophy amount raises a resource-steal trigger. In every
    /// mode, a battle-finish trigger carries the used army (null without a troops manager), the
    /// medal and the single-player flag.
    /// </summary>
    protected void FireTriggers()
    {
        if (GameModeChanger.IsSinglePlayer())
        {

        }
        else
        {
            bool bIsWar = BattleInspector.GetInstance().IsWarBattle();

            int iTrophies = BattleInspector.GetInstance().GetThrophyAmount();
            int iThorium = BattleInspector.GetInstance().GetStolenThoriumTotal();
            int iNano = BattleInspector.GetInstance().GetStolenNanoTotal();

            if (iTrophies > 0)
            {
                RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnResourceSteal, new object[] { RESOURCE_TYPE.Trophy, iTrophies });
            }

      
        }

        ArmyData pSpentArmy = null;
        if (TroopsManager.GetInstance() != null)
        {
            pSpentArmy = TroopsManager.GetInstance().GetUsedArmy();
        }

        MEDAL eMedal = BattleInspector.GetInstance().GetMedalAchieved();
        bool bSingle = GameModeChanger.IsSinglePlayer();

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBattleFinish, new object[] { pSpentArmy, eMedal, bSingle });
    }

    /// <summary>
    /// Has an empty body, so the messages passed from SetEnemyName, SetEnemyClan and _StartTimer
    /// produce no output.
    /// </summary>
    private void Log(string msg)
    {
    }

    /// <summary>
    /// Looks the pool up on the first call and returns the cached one afterwards.
    /// </summary>
    private SpawnPool GetUnitInOilFXPool()
    {
        if (m_unitInOilEffectPool == null)
        {
            m_unitInOilEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>(string.Empty);
         
        }
        return m_unitInOilEffectPool;
    }

    /// <summary>
    /// base.Open runs while the panel is offset by (1000, 1000) in local space. The offset is
    /// removed right after, so the net position is unchanged.
    /// </summary>
    public override void Open()
    {
        this.transform.localPosition += new Vector3(1000, 1000);
        base.Open();
        this.transform.localPosition -= new Vector3(1000, 1000);

    }

    /// <summary>
    /// Slides the top groups in from 150 units outside (left, up, right) with an exponential ease
    /// over 0.25 seconds. It handles one item per frame, and each item is delayed 0.025 seconds
    /// more than the previous one, so the third starts 0.05 seconds late.
    /// </summary>
    private IEnumerator _DoShowAnimation()
    {
        float fDur = 0.25f;
        float fDelay = 0.025f;

        for(int iTopLeft = 0; iTopLeft < m_pTopLeftObjects.Length; ++iTopLeft)
        {
            yield return null;
            AnimatePosition.Do(m_pTopLeftObjects[iTopLeft], EZAnimation.ANIM_MODE.FromTo,
                m_pTopLeftObjects[iTopLeft].transform.localPosition - new Vector3(150.0f, 0f, 0f),
                m_pTopLeftObjects[iTopLeft].transform.localPosition, new EZAnimation.Interpolator(EZAnimation.expOut), fDur, iTopLeft * fDelay, null, null);
        }

        for (int iTopMid = 0; iTopMid < m_pTopMidObjects.Length; ++iTopMid)
        {
            yield return null;
            AnimatePosition.Do(m_pTopMidObjects[iTopMid], EZAnimation.ANIM_MODE.FromTo,
                m_pTopMidObjects[iTopMid].transform.localPosition + new Vector3(0f, 150f, 0f),
                m_pTopMidObjects[iTopMid].transform.localPosition, new EZAnimation.Interpolator(EZAnimation.expOut), fDur, iTopMid * fDelay, null, null);
        }

        for (int iTopRight = 0; iTopRight < m_pTopRightObjects.Length; ++iTopRight)
        {
            yield return null;
            AnimatePosition.Do(m_pTopRightObjects[iTopRight], EZAnimation.ANIM_MODE.FromTo,
                m_pTopRightObjects[iTopRight].transform.localPosition + new Vector3(150f, 0f, 0f),
                m_pTopRightObjects[iTopRight].transform.localPosition, new EZAnimation.Interpolator(EZAnimation.expOut), fDur, iTopRight * fDelay, null, null);
        }
    }

    /// <summary>
    /// Slides the top groups 200 units outward with a quadratic ease over 0.3 seconds, staggered by
    /// 0.3 / 30 = 0.01 seconds per index; the top-middle group runs from its last item. It then
    /// starts the three bottom animations without waiting, so _FinishBattle's yield covers only the
    /// top part.
    /// </summary>
    private IEnumerator _DoHideAnimation()
    {
        float fDur = 0.3f;
        float fDelay = fDur / 30f;
        float fDist = 200;
        yield return null;
        for(int iTopLeft = 0; iTopLeft < m_pTopLeftObjects.Length; ++iTopLeft)
        {
            yield return null;
            AnimatePosition.Do(m_pTopLeftObjects[iTopLeft], EZAnimation.ANIM_MODE.FromTo,
                m_pTopLeftObjects[iTopLeft].transform.localPosition,
                m_pTopLeftObjects[iTopLeft].transform.localPosition - new Vector3(fDist, 0f, 0f),
                new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDur, iTopLeft * fDelay, null, null);
        }

        for (int iTopMid = 0; iTopMid < m_pTopMidObjects.Length; ++iTopMid)
        {
            yield return null;
            int iPos = m_pTopMidObjects.Length - iTopMid - 1;
            AnimatePosition.Do(m_pTopMidObjects[iPos], EZAnimation.ANIM_MODE.FromTo,
                m_pTopMidObjects[iPos].transform.localPosition,
                m_pTopMidObjects[iPos].transform.localPosition + new Vector3(0f, fDist, 0f),
                new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDur, iTopMid * fDelay, null, null);
        }

        for (int iTopRight = 0; iTopRight < m_pTopRightObjects.Length; ++iTopRight)
        {
            yield return null;
            AnimatePosition.Do(m_pTopRightObjects[iTopRight], EZAnimation.ANIM_MODE.FromTo,
                m_pTopRightObjects[iTopRight].transform.localPosition,
                m_pTopRightObjects[iTopRight].transform.localPosition + new Vector3(fDist, 0f, 0f),
                new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDur, iTopRight * fDelay, null, null);
        }

        StartCoroutine(_DoHideBottomMidAnim());
        StartCoroutine(_DoHideBottomLeft());
        StartCoroutine(_DoHideBottomRight());
    }

    /// <summary>
    /// Moves the bottom-middle items, including troop buttons appended by InitTroopsHud, down 150
    /// units from the last item backwards, with an extra 0.1-second delay. Null entries are
    /// skipped.
    /// </summary>
    private IEnumerator _DoHideBottomMidAnim()
    {
        yield return null;
        float fDur = 0.3f;
        float fDelay = fDur / 30f;
        for (int i = 0; i < m_vBottomMidObjects.Length; ++i)
        {
            int iPos = m_vBottomMidObjects.Length - i - 1;

            if(m_vBottomMidObjects[iPos] != null)
            {
                Vector3 vPos = m_vBottomMidObjects[iPos].localPosition;
                AnimatePosition.Do(m_vBottomMidObjects[iPos].gameObject, EZAnimation.ANIM_MODE.FromTo,
                    vPos, vPos + new Vector3(0f, -150f, 0f),
                    new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDur, fDelay * i + 0.1f, null, null);
            }
        }
    }

    /// <summary>
    /// Slides the bottom-left items 150 units left, 0.01 seconds apart, skipping null entries.
    /// </summary>
    private IEnumerator _DoHideBottomLeft()
    {
        yield return null;
        float fDur = 0.3f;
        float fDelay = fDur / 30f;
        for (int i = 0; i < m_BottomLeftObjects.Length; ++i)
        {
            if (m_BottomLeftObjects[i] != null)
            {
                Vector3 pos = m_BottomLeftObjects[i].transform.localPosition;
                AnimatePosition.Do(m_BottomLeftObjects[i], EZAnimation.ANIM_MODE.FromTo,
                    pos,
                    pos + new Vector3(-150f, 0f, 0f),
                    new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDur, fDelay * i, null, null);
            }
        }
    }

    /// <summary>
    /// Slides the bottom-right items 150 units right, 0.01 seconds apart, skipping null entries.
    /// </summary>
    private IEnumerator _DoHideBottomRight()
    {
        yield return null;
        float fDur = 0.3f;
        float fDelay = fDur / 30f;
        for (int i = 0; i < m_BottomRightdObjects.Length; ++i)
        {
            if (m_BottomRightdObjects[i] != null)
            {
                Vector3 pos = m_BottomRightdObjects[i].transform.localPosition;
                AnimatePosition.Do(m_BottomRightdObjects[i], EZAnimation.ANIM_MODE.FromTo,
                    pos,
                    pos + new Vector3(150f, 0f, 0f),
                    new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDur, fDelay * i, null, null);
            }
        }
    }

    public Transform GetBattleSkillsParent()
    {
        return m_tBattleSkillsParent;
    }

    /// <summary>
    /// Returns one icon per skill view in the same order, with null where a view is missing, or an
    /// empty array before InitializeSkills has run.
    /// </summary>
    public SkillIcon[] GetSkillIcons()
    {
        SkillIcon[] vSkillIcons;

        if(m_vBaseSkillView != null)
        {
            vSkillIcons = new SkillIcon[m_vBaseSkillView.Length];
            for(int iSkill = 0; iSkill < m_vBaseSkillView.Length; ++iSkill)
            {
                if(m_vBaseSkillView[iSkill] != null)
                {
                    vSkillIcons[iSkill] = m_vBaseSkillView[iSkill].GetSkillIcon();
                }
            }
        }
        else
        {
            vSkillIcons = new SkillIcon[0];
        }

        return vSkillIcons;
    }

    public UIButton GetHeroDropButton()
    {
        return m_btnHeroDropButton;
    }

    public Transform GetObjectiveParent()
    {
        return m_labelMissionDescription.GetTransform();
    }

    public void SetFirstBattleStuffActive(bool bAtive)
    {
        for (int iStuff = 0; iStuff < m_vFirstBattleStuff.Length; ++iStuff)
        {
            if (m_vFirstBattleStuff[iStuff] != null)
            {
                m_vFirstBattleStuff[iStuff].SetActive(bAtive);
            }
        }
    }

    /// <summary>
    /// Unloads the clan badge texture before its reference is nulled and removes this component's
    /// trigger registrations, so the trigger manager no longer calls back into the destroyed panel.
    /// The inspector references are cleared afterwards.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_spriteEnemyClanIcon.UnloadAssetTexture();
        RenrenorTriggerManager.RemoveEvent(this);

        m_ConfirmAttackDisableObjects = null;
        m_BattleDisableObjects = null;
        m_HeroDisableObjects = null;
        m_btnRetreatBattle = null;

        m_pTroopsAligner = null;

        m_lblNextAttackCost = null;
        m_btnReturnToBase = null;
        m_btnGoToNext = null;

        m_progressPlayerThorium = null;
        m_progressPlayerNano = null;
        m_lblPlayerNanoAmount = null;
        m_lblPlayerThoriumAmount = null;
        m_lblPlayerName = null;
        m_spritePlayerPortrait = null;
        m_lblPlayerSugar = null;
        m_lblPlayerArmyCount = null;
        m_lblPlayerMaxNano = null;
        m_lblPlayerMaxThorium = null;

        m_LifeBar = null;
        m_lblHeroLifevalue = null;
        m_lblHeroLevel = null;
        m_lblHeroName = null;

        m_vEnemySinglePlayer = null;
        m_vEnemyNormalMode = null;
        m_lblEnemyName = null;
        m_lblClanName = null;
        m_ClanIcon = null;
        m_labelMissionName = null;
        m_labelMissionDescription = null;
        m_EnemyThorium = null;
        m_EnemyNano = null;
        m_lblEnemyNanoAmount = null;
        m_lblEnemyThoriumAmount = null;
        m_lblSugarGain = null;
        m_lblSugarLoss = null;
        m_imgGameModeIcon = null;
        m_pEnemyBaseDmg = null;
        m_spriteEnemyClanIcon = null;
        m_labelReward = null;
        m_labelExperience = null;

        m_lblTimer = null;
        m_lblTimeInfo = null;

        m_delOnAttackTimeOut = null;

        m_pTroopsHolderObj = null;
        m_btnHeroDropButton = null;
        m_spriteUnitFrameSelected = null;

        m_pTopLeftObjects = null;
        m_pTopMidObjects = null;
        m_pTopRightObjects = null;
        m_vBottomMidObjects = null;
        m_BottomLeftObjects = null;
        m_BottomRightdObjects = null;

        m_vFirstBattleStuff = null;
        m_tBattleSkillsParent = null;

        m_pNoResoucesMessage = null;

        // m_vHeroIcons is not cleared above, so both icons built in Awake still have their
        // textures unloaded here.
        for(int iIcon = 0; iIcon < m_vHeroIcons.Length; ++iIcon)
        {
            if(m_vHeroIcons[iIcon] != null)
            {
                m_vHeroIcons[iIcon].UnloadAssetTexture();
            }
        }

        m_RevengeParentObj = null;
        m_lblRetrieveResourcesInfo = null;
        m_lblRevengeInfo = null;
    }

    /// <summary>
    /// Finishes the battle, hides the hud and waits for the battle result to be saved.
    /// </summary>
    private IEnumerator _FinishBattle()
    {
        // The save handler is registered before FinishBattle is called, so a save trigger raised
        // during that call still reaches OnBattleFinishSave, which opens the result popup.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBattleFinishSave, OnBattleFinishSave);
        BattleInspector.GetInstance().FinishBattle();

        if (m_pPopupConfirmRetreat != null && m_pPopupConfirmRetreat.IsOpen())
        {
            m_pPopupConfirmRetreat.Close();
        }

        // Waits for the top hide animation and then 0.75 seconds before stopping all units.
        yield return StartCoroutine(_DoHideAnimation());
        yield return new WaitForSeconds(0.75f);

        GameWorld.GetUnitsManager().SetAllUnitsStopped(true, false);
    }

    /// <summary>
    /// Runs only the hide animation; no save trigger or popup follows in the tutorial.
    /// </summary>
    public void FinishOnTutorialBattle()
    {
        StartCoroutine(_DoHideAnimation());
    }
    #endregion

    #region Private Methods
    #region Controls
    /// <summary>
    /// Handles click event on the base button.
    /// </summary>
    /// <param name="ptr">Pointr.</param>
    private void OnBaseButtonPressEvent(ref POINTER_INFO ptr)
    {
        // On press, navigation is disabled first so a second press cannot start another load, and
        // then the base loads.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            SetNavBtnsEnabled(false);
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            GameModeChanger.GetInstance().LoadMyBase();
            EventsHelper.OnBacktoBase();
        }
    }

    /// <summary>
    /// Raises the next attack press event event.
    /// </summary>
    /// <param name="ptr">Pointer.</param>
    private void OnNextAttackPressEvent(ref POINTER_INFO ptr)
    {
        // Navigation and the countdown stop first so the timeout cannot fire during matchmaking.
        // With enough thorium, the cost is spent, matchmaking starts, the spend is recorded and
        // mission data is cleared. Otherwise a purchase popup asks for the thorium, ShowNextBase
        // runs after a successful purchase, and closing the popup re-enables navigation.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            SetNavBtnsEnabled(false);
            StopTimer();
            VelsaniaAudioList.GetInstance().Play("OnNextEnemyButton");
            if (Player.HasThorium((int)m_iNextAttackCost))
            {
                Player.SpendThorium((int)m_iNextAttackCost);
                GameModeChanger.GetInstance().MatchMaking();
                BattleInfosController.Instance.AddSearchSpent((int)m_iNextAttackCost);
                EventsHelper.OnFindNextBase();

                // Se limpia y se vuelve a generar
                Player.GetInstance().SetMissionData(null);
            }
            else
            {
                // Mostramos el CTA de recursos
                ResourcePurchasePopup pPopup = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
                if (pPopup != null)
                {
                    pPopup.SetPurpose("Find Match");
                    pPopup.SetNeededResource(RESOURCE_TYPE.Thorium, (int)m_iNextAttackCost);
                    pPopup.SetOnSuccessPurchase(ShowNextBase);
                    pPopup.ForceServerSync = true;
                    pPopup.SetOnSleepDelegate(this.OnCloseResourcePopup);
                }
            }
        }
    }

    private void OnCloseResourcePopup()
    {
        SetNavBtnsEnabled(true);
    }

    /// <summary>
    /// Raises the show next base event.
    /// </summary>
    private void ShowNextBase()
    {
        // After a purchase has covered the cost, disables navigation, charges the attack cost and
        // starts matchmaking.
        SetNavBtnsEnabled(false);
        Player.SpendThorium((int)m_iNextAttackCost);
        GameModeChanger.GetInstance().MatchMaking();
        EventsHelper.OnFindNextBase();
    }
    #endregion

    #region Skills
    public void InitializeSkills(BaseHero pHero)
    {
        // Without a skill view template, nothing is created and the previous views are kept.
        if(m_pSampleBaseSkillView == null)
        {
            return;
        }

        // Previous views lose their skill data and are destroyed immediately, so none of them
        // remain when the new views are made.
        if (m_vBaseSkillView != null)
        {
            //Limpiamos los anteriores
            for (int iSkill = 0; iSkill < m_vBaseSkillView.Length; ++iSkill)
            {
                if (m_vBaseSkillView[iSkill] != null)
                {
                    //Quitamos la referencia al skill data
                    m_vBaseSkillView[iSkill].SetSkillData(null);
                    DestroyImmediate(m_vBaseSkillView[iSkill].gameObject, false);
                }
            }
        }

        //Tenemos los skills
        List<BaseSkill> pSkills = pHero.GetSkills();
        if (pSkills != null)
        {
            List<BaseSkillView> pSkillIcons = new List<BaseSkillView>(pSkills.Count);

            // iCurrPosition advances only when a skill's views are parented to an anchor. With 3
            // anchors and 4 placeable skills, the fourth logs a warning and its views stay
            // unparented but are still listed.
            int iCurrPosition = 0;
            for(int iSkill = 0; iSkill < pSkills.Count; ++iSkill)
            {
                //Tenemos un nuevo skilll para crear su icono
                BaseSkill pCurrSkill = pSkills[iSkill];

                if(pCurrSkill != null)
                {
                    BaseSkillView[] vSkillIcons = CreateSkillView(pCurrSkill);
                    if (vSkillIcons != null)
                    {
                        BaseSkillView pMain = vSkillIcons[0];
                        if (pMain != null)
                        {
                            //Lo cargamos
                            if (iCurrPosition < 0 || iCurrPosition >= m_vSkillPositions.Length)
                            {
                                Debug.LogWarning("Should have 'm_vSkillPositions' defined to position skills properly!", pMain.gameObject);
                            }
                            else
                            {
                                //Colocamos en la posicion correspondiente
                                Transform pParent = m_vSkillPositions[iCurrPosition];
                                for(int i = 0; i < vSkillIcons.Length; ++i)
                                {
                                    if (vSkillIcons[i] != null)
                                    {
                                        vSkillIcons[i].GetTransform().SetParent(pParent, false);
                                    }
                                }

                                iCurrPosition++;
                            }
                        }

                        // Every view of the skill, placed or not, goes into m_vBaseSkillView.
                        pSkillIcons.AddRange(vSkillIcons);
                    }
                }
            }

            m_vBaseSkillView = pSkillIcons.ToArray();
        }
    }

    /// <summary>
    /// Creates skill view. 
    /// If the skill is a wrapper with multiple skills, each one will be added.
    /// </summary>
    protected BaseSkillView[] CreateSkillView(BaseSkill pSkill)
    {
        // A wrapper yields one view per wrapped skill, taking the first view of each recursive
        // result, so a nested wrapper contributes only its main view. A plain Activation skill
        // yields one clone of the template. Other use modes, and wrappers without skills, yield
        // null.
        if(pSkill is SkillWrapperBase)
        {
            //If is a wrapper, loop through it and initialize each skill (recursive)
            SkillWrapperBase pWrapper = (SkillWrapperBase)pSkill;

            BaseSkill[] vSkills = pWrapper.GetSkills();
            if(vSkills != null)
            {
                //Creamos el array
                BaseSkillView[] vSkillViews = new BaseSkillView[vSkills.Length];

                //Recorremos
                for(int iSkill = 0; iSkill < vSkills.Length; ++iSkill)
                {
                    if(vSkills[iSkill] != null)
                    {
                        BaseSkillView[] vTemp = CreateSkillView(vSkills[iSkill]);
                        if(vTemp != null && vTemp.Length > 0)
                        {
                            vSkillViews[iSkill] = vTemp[0];
                        }
                        else
                        {
                            Debug.LogError("Failed to create wrapped skill: " + vSkills[iSkill].GetSkillType(), pWrapper.gameObject);
                        }
                    }
                }

                //Main
                BaseSkillView pBaseSkillMain = null;
                if (vSkillViews[0] != null)
                {
                    pBaseSkillMain = vSkillViews[0];
                }

                //AssignReference
                for(int iSkillView = 0; iSkillView < vSkillViews.Length; ++iSkillView)
                {
                    // Links each view to the next in a ring and to the first view as main. With
                    // three views, 0 points to 1, 1 to 2 and 2 back to 0.
                    if (vSkillViews[iSkillView] != null)
                    {
                        //This is always to the right
                        BaseSkillView pRightRef = vSkillViews[(iSkillView + 1) % vSkillViews.Length];

                        vSkillViews[iSkillView].SetBaseSkillViewReference(pRightRef);
                        vSkillViews[iSkillView].SetMainReference(pBaseSkillMain);
                    }
                }

                //Activamos el Main
                if (pBaseSkillMain)
                {
                    // Only the first, main view is activated here, with the arguments true and
                    // false.
                    pBaseSkillMain.SetActive(true, false);
                }

                return vSkillViews;
            }
        }
        else if(pSkill.GetUseMode() == SkillUseMode.Activation)
        {
            //Creamos el object que tendra el componente
            GameObject pObj = (GameObject)Instantiate(m_pSampleBaseSkillView.gameObject);
            // The clone is enabled and reset to zero position and unit scale. InitializeSkills
            // later parents it with worldPositionStays false, which keeps these local values.
            BaseSkillView pSkillView = pObj.GetComponent<BaseSkillView>();
            pObj.SetActive(true);

            //Seteamos
            pSkillView.GetTransform().localPosition = Vector3.zero;
            pSkillView.GetTransform().localScale = Vector3.one;
            pSkillView.SetSkillData(pSkill);

            return new BaseSkillView[]{pSkillView};
        }

        return null;
    }
    #endregion
    #region Drop Hero
    #region Set Data
    private void SetHeroDropOilPrice(int iAmount)
    {
        m_iHeroDropOilPrice = iAmount;
    }

    private void SetHeroDropCrystalPrice(int iAmount)
    {
        m_iHeroDropCrystalPrice = iAmount;
    }

    private void SetFreeHeroDropAmount(int iAmount)
    {
        m_iFreeHeroDropQtt = iAmount;
    }

    /// <summary>
    /// Sets the hero drop price.
    /// </summary>
    /// <param name="iPrice">Value.</param>
    private void SetHeroDropPrice(int iPrice)
    {
        // Negative prices are clamped to 0.
        m_iCurrentHeroDropPrice = iPrice;

        if((int)m_iCurrentHeroDropPrice < 0)
        {
            m_iCurrentHeroDropPrice = 0;
        }
    }
    #endregion
    #region Drop hero Logic
    /// <summary>
    /// Spends the resources needed to drop the hero.
    /// </summary>
    public void SpendHeroDrop()
{
        // Charges according to the currency UpdateHeroDropState chose. Oil is queued as a negative
        // pending nano change and removed locally; crystal goes through a server purchase for the
        // hero's level and removes cash locally; NONE charges nothing. The first-drop flag
        // reflects the count as it stands, which grows only in UpdateNextHeroDrop.
        if (m_eCurrentHeroDropResource == HeroDropResource.OIL)
        {
            WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Nano, -(int)m_iCurrentHeroDropPrice);
            Player.GetInstance().GetData().RemoveNano((int)m_iCurrentHeroDropPrice);

            EventsHelper.OnDropHero(RESOURCE_TYPE.Nano, (int)m_iCurrentHeroDropPrice, IsFirstHeroDrop());
        }
        else if (m_eCurrentHeroDropResource == HeroDropResource.CRYSTAL)
        {
            HeroInfo pInfo = Player.GetInstance().GetHeroInfo();
            if (pInfo != null)
            {
                int iLevel = pInfo.GetLevel();
                WebServiceHandler.GetInstance().PurchaseItem(pInfo.GetHeroType().ToString(), "HeroDrop", iLevel);
                Player.GetInstance().GetData().RemoveCash((int)m_iHeroDropCrystalPrice);
            }

            EventsHelper.OnDropHero(RESOURCE_TYPE.Cash, (int)m_iCurrentHeroDropPrice, IsFirstHeroDrop());
            AnalyticsEventsProxy.LogCrystalSpend("Hero Revived", "Battle", (int)m_iCurrentHeroDropPrice);
        }
        else
        {
            EventsHelper.OnDropHero(RESOURCE_TYPE.Undefined, 0, IsFirstHeroDrop());
        }
    }

    /// <summary>
    /// A drop is free while the drops so far are below the free allowance. With an allowance of 1,
    /// the first drop is free and the second is paid.
    /// </summary>
    private bool IsHeroDropFree()
{
        if ((int)m_iHeroDroppedQtt < (int)m_iFreeHeroDropQtt)
        {
            return true;
        }
        return false;
    }
    private bool IsFirstHeroDrop()
    {
        return (int)m_iHeroDroppedQtt == 0;
    }
    /// <summary>
    /// Update price for the hero drop.
    /// </summary>
    /// <param name="pHero">Hero that has been dropped.</param>
    public void UpdateNextHeroDrop(BaseHero pHero)
    {
        // Only drops of the tracked hero count. Each one increments the total and recomputes the
        // price and button state.
        if (pHero == m_pCurrentHero)
        {
            m_iHeroDroppedQtt = (int)m_iHeroDroppedQtt + 1;
            UpdateHeroDropState();
        }
    }

    /// <summary>
    /// Compares current nano against the oil price set in InitHeroDropPrice; the crystal check
    /// below does the same with cash and the crystal price.
    /// </summary>
    private bool HasEnoughOilToDropHero()
    {
        if(Player.GetInstance().GetData().HasResource(RESOURCE_TYPE.Nano, (int)m_iHeroDropOilPrice))
        {
            return true;
        }

        return false;
    }

    private bool HasEnoughCrystalToDropHero()
    {
        if(Player.GetInstance().GetData().HasResource(RESOURCE_TYPE.Cash, (int)m_iHeroDropCrystalPrice))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when the drop is free or when either currency covers its price.
    /// </summary>
    public bool HasResourcesToDropHero()
    {
        if(IsHeroDropFree() == true)
        {
            return true;
        }

        if(HasEnoughOilToDropHero() == false && HasEnoughCrystalToDropHero() == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears the price and count and shows the free state on the hero button; the chosen currency
    /// is left as it was.
    /// </summary>
    private void ResetHeroDrop()
    {
        SetHeroDropPrice(0);
        m_iHeroDroppedQtt = 0;

        if (m_pTroopSelectionHelper != null && m_pTroopSelectionHelper.GetHeroButtonData() != null)
        {
            m_pTroopSelectionHelper.GetHeroButtonData().ActivateFreeHeroDrop();
        }
    }

    #region GUI Controls

    /// <summary>
    /// Shows the message for 2 seconds and then hides it. The message object must be assigned.
    /// </summary>
    private IEnumerator ShowNoResourcesMessage()
    {
        m_pNoResoucesMessage.SetActive(true);
        yield return new WaitForSeconds(2.0f);
        m_pNoResoucesMessage.SetActive(false);
    }

    /// <summary>
    /// Picks the next drop's currency: free while the allowance holds, else oil if nano covers it,
    /// else crystal if cash covers it. Otherwise the button is disabled, showing the crystal price,
    /// and the currency stays NONE. m_pTroopSelectionHelper must be assigned.
    /// </summary>
    private void UpdateHeroDropState()
    {
        m_eCurrentHeroDropResource = HeroDropResource.NONE;

        if (m_pTroopSelectionHelper.GetHeroButtonData() != null)
        {
            if (IsHeroDropFree() == false)
            {
                if (HasEnoughOilToDropHero() == true)
                {
                    m_eCurrentHeroDropResource = HeroDropResource.OIL;
                    SetHeroDropPrice((int)m_iHeroDropOilPrice);
                    if (m_pTroopSelectionHelper != null)
                    {
                        m_pTroopSelectionHelper.GetHeroButtonData().ActivateOilHeroDrop((int)m_iHeroDropOilPrice);
                    }
                }
                else if (HasEnoughCrystalToDropHero() == true)
                {
                    m_eCurrentHeroDropResource = HeroDropResource.CRYSTAL;
                    SetHeroDropPrice((int)m_iHeroDropCrystalPrice);
                    if (m_pTroopSelectionHelper != null)
                    {
                        m_pTroopSelectionHelper.GetHeroButtonData().ActivateCrystalHeroDrop((int)m_iHeroDropCrystalPrice);
                    }
                }
                else
                {
                    SetHeroDropPrice((int)m_iHeroDropCrystalPrice);
                    if (m_pTroopSelectionHelper != null)
                    {
                        m_pTroopSelectionHelper.GetHeroButtonData().DeactivateHeroDrop((int)m_iHeroDropCrystalPrice);
                    }
                }
            }
            else
            {
                SetHeroDropPrice(0);
                if (m_pTroopSelectionHelper != null)
                {
                    m_pTroopSelectionHelper.GetHeroButtonData().ActivateFreeHeroDrop();
                }
            }
        }
    }
    #endregion
    #endregion
    #endregion

    /// <summary>
    /// Sets the state for the button nav for base and for attack.
    /// </summary>
    /// <param name="bEnabled">If set to <c>true</c> b enabled.</param>
    public void SetNavBtnsEnabled(bool bEnabled)
    {
        // Both buttons must be assigned. During the tutorial find-match step, return-to-base stays
        // disabled whatever is passed.
        m_btnGoToNext.SetControlEnabled(bEnabled);

        if(TutorialBattle.IsRunningOnFindMatch()) {
            m_btnReturnToBase.SetControlEnabled(false);
        }
        else {
            m_btnReturnToBase.SetControlEnabled(bEnabled);
        }
    }

    /// <summary>
    /// Saves the battle state when the application loses focus, except while the tutorial runs.
    /// Pausing saves in every case.
    /// </summary>
    protected void OnApplicationFocus(bool isFocus)
    {
        if (!isFocus && !Tutorial.IsRunning())
        {
            BattleInspector.Save();
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            BattleInspector.Save();
        }
    }

    /// <summary>
    /// Disables navigation and asks the server to retrieve resources for this revenge log; the
    /// response handler then returns to base.
    /// </summary>
    private void OnClickRetrieveResources()
    {
        RenrenorDirect.AnalyticsManager.LogEventWithParams("[GAMEPLAY] j. Revenge", false, new string[] { "Overview", "Retrieve Resources" });
        SetNavBtnsEnabled(false);
        WebServiceHandler.GetInstance().RetrieveResources(GameModeChanger.GetRevengeLogId(), OnRetrieveResourcesResponse);
    }

    /// <summary>
    /// With an active shield, the player confirms first, because DoRevenge disables the shield.
    /// Cancel and close call an empty handler, leaving the revenge screen as it is.
    /// </summary>
    private void OnClickGetRevenge()
    {
        if(Player.GetInstance().GetData().IsShieldEnabled())
        {
            GenericPopup pPopup = GenericPopup.Spawn();
            if(pPopup != null)
            {
                pPopup.ShowYesCancel(Lokaki.GetText(384),
                    Lokaki.GetText(385), DoRevenge, CancelRevengeCowardly, string.Empty);
                pPopup.SetClickCloseDelegate(CancelRevengeCowardly);
            }
        }
        else
        {
            DoRevenge();
        }
    }

    private void CancelRevengeCowardly()
    {

    }

    private void DoRevenge()
    {
        // Drops the shield if active, hides the revenge panel and marks the revenge as started so
        // UpdateTroopsInfo enables troop controls. It then re-enables the hero drop button that
        // SetRevengeScreen disabled and starts the battle.
        if(Player.GetInstance().GetData().IsShieldEnabled())
        {
            WebServiceHandler.GetInstance().DisableShield(null);
        }

        RenrenorDirect.AnalyticsManager.LogEventWithParams("[GAMEPLAY] j. Revenge", false, new string[] { "Overview", "Get Revenge" });

        if (m_RevengeParentObj != null)
        {
            m_RevengeParentObj.SetActive(false);
        }

        m_bRevengeHasStarted = true;

        UpdateTroopsInfo();

        if (m_pTroopSelectionHelper != null)
        {
            m_pTroopSelectionHelper.SetControlsEnabled(true);
        }

        m_btnHeroDropButton.SetControlEnabled(true);

        StartBattle();
    }

    /// <summary>
    /// Cuts the running confirm countdown to 30 seconds, routes its timeout to OnRevengeTimeout,
    /// hides the next-target button and disables hero drops until DoRevenge.
    /// </summary>
    private void SetRevengeScreen()
    {
        if (m_lblTimeInfo != null)
        {
            m_lblTimeInfo.Text = Lokaki.GetText(363);
        }

        SetTimer(30.0f);
        m_delOnAttackTimeOut = OnRevengeTimeout;

        if (m_gNextButtonObject != null)
        {
            m_gNextButtonObject.SetActive(false);
        }

        m_btnHeroDropButton.SetControlEnabled(false);
    }

    private void SetRevengeInfo()
    {
        if(m_gNextButtonObject != null)
        {
            m_gNextButtonObject.SetActive(false);
        }

        if(m_lblRetrieveResourcesInfo != null)
        {
            // Bonus labels show the server fraction times 100 followed by a percent sign. For
            // example, 0.25 becomes 25% in text 1344's <Value> placeholder.
            m_lblRetrieveResourcesInfo.Text = Lokaki.GetText(1344).Replace("<Value>", WebServiceHandler.ServerDefs.GetRetrieveResourcesBonus() * 100f + "%");
        }

        if(m_lblRevengeInfo != null)
        {
            m_lblRevengeInfo.Text = Lokaki.GetText(1345).Replace("<Value>", WebServiceHandler.ServerDefs.GetRevengeResourcesBonus() * 100f + "%");
        }
    }

    /// <summary>
    /// Expiry of the revenge countdown counts as giving up: it is logged, navigation is disabled
    /// and the base loads.
    /// </summary>
    private void OnRevengeTimeout()
    {
        RenrenorDirect.AnalyticsManager.LogEventWithParams("[GAMEPLAY] j. Revenge", false, new string[] { "Overview", "Give Up" });
        SetNavBtnsEnabled(false);
        GameModeChanger.GetInstance().LoadMyBase();
    }

    private void OnRetrieveResourcesResponse(int passed, string act, string result, JsonObjectHelper json)
    {
        // The response parameters are ignored, and the player returns to base whatever the result.
        GameModeChanger.GetInstance().LoadMyBase();
        EventsHelper.OnBacktoBase();
    }

    protected void Update()
    {
        // Escape is handled only when no popup is open. A synthetic TAP pointer is passed to the
        // handlers, which act only if its event matches Defs.GUI_PRESS_EVENT.
        if(Input.GetKeyDown(KeyCode.Escape) && UIPopupManager.GetInstance().IsFreePopup()) 
        {
            POINTER_INFO ptr = new POINTER_INFO();
            ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
            switch (m_eHudState)
            {
                case BattleHudState.Battle:
                    OnRetreatBattlePressEvent(ref ptr);
                    break;
                case BattleHudState.ConfirmAttack:
                    OnBaseButtonPressEvent(ref ptr);
                    break;
                default:
                    DorvenexUtility.ShowConfirmExitGamePopup();
                    break;
            }
        }
    }

    protected void SetEnemyInfo()
    {
        // Shows single-player objects and hides normal-mode objects, or the reverse. Single player
        // shows the mission name, short description and icon. Other modes show the base owner's
        // name and, when there is a clan, its name and badge, plus the TotalDestruction icon.
        bool bIsSingle = GameModeChanger.IsSinglePlayer();

        //Set game mode gui
        for (int singleObj = 0; singleObj < m_vEnemySinglePlayer.Length; ++singleObj)
        {
            if (m_vEnemySinglePlayer[singleObj] != null)
            {
                m_vEnemySinglePlayer[singleObj].SetActive(bIsSingle);
            }
        }

        for (int normalObj = 0; normalObj < m_vEnemyNormalMode.Length; ++normalObj)
        {
            if (m_vEnemyNormalMode[normalObj] != null)
            {
                m_vEnemyNormalMode[normalObj].SetActive(!bIsSingle);
            }
        }

        if (bIsSingle == true)
        {
            //Singleplayer
            MissionInfo pMissionInfo = Player.GetInstance().GetMissionInfo();
            if (pMissionInfo != null)
            {
                MISSION eMissionType = pMissionInfo.GetMissionType();
                if (m_labelMissionName != null)
                {
                    m_labelMissionName.Text = DorvenexUtility.GetMissionName(eMissionType);
                }

                if (m_labelMissionDescription != null)
                {
                    m_labelMissionDescription.Text = pMissionInfo.GetDescriptionSmall();
                }

                if (m_imgGameModeIcon != null)
                {
                    string pIconPath = DorvenexUtility.GetMissionIconPath(eMissionType);
                    m_imgGameModeIcon.LoadAssetTexture(pIconPath);
                }
            }

            m_labelReward.Text = Lokaki.GetText(710);
        }
        else
        {
            PlayerInfo pPlayer = SceneBuildingInfo.GetOwnerPlayer();

            if (pPlayer != null)
            {
                if (pPlayer.HasClan() == true)
                {
                    m_spriteEnemyClanIcon.gameObject.SetActive(true);
                    m_lblClanName.gameObject.SetActive(true);
                    SetEnemyName(pPlayer.GetName());
                    if (pPlayer.GetClanName() != null)
                    {
                        SetEnemyClan(pPlayer.GetClanName(), "Textures/GUI/ClanBadge/tex128/" + pPlayer.GetClanLogoPath());
                    }
                }
                else
                {
                    m_spriteEnemyClanIcon.gameObject.SetActive(false);
                    m_lblClanName.gameObject.SetActive(false);
                    SetEnemyName(pPlayer.GetName());
                }
            }

            if (m_imgGameModeIcon != null)
            {
                string pIconPath = DorvenexUtility.GetMissionIconPath(MISSION.TotalDestruction);
                m_imgGameModeIcon.LoadAssetTexture(pIconPath);
            }

            m_labelReward.Text = Lokaki.GetText(174);
        }
    }

    /// <summary>
    /// Caches the maxima and current amounts, resets the stolen-total trackers and fills name,
    /// trophies and bars. An exception from the bar or label updates is caught, which leaves the
    /// later lines of that block unset.
    /// </summary>
    private void SetPlayerInfo()
    {
        if (m_lblPlayerName != null)
        {
            m_lblPlayerName.Text = Player.GetInstance().GetData().GetName();
        }

        if (m_lblPlayerSugar != null)
        {
            m_lblPlayerSugar.Text = UtilityScript.ThousandFormat(Player.GetInstance().GetData().GetTrophies());
        }

        //Save for later
        m_iPlayerMaxNano = Player.GetInstance().GetData().GetMaximumNano();
        m_iPlayerMaxThorium = Player.GetInstance().GetData().GetMaximumThorium();

        if (m_lblPlayerMaxNano != null)
        {
            m_lblPlayerMaxNano.Text = Lokaki.GetText(6).Replace("<Quantity>", UtilityScript.ThousandFormat((int)m_iPlayerMaxNano));
        }

        if (m_lblPlayerMaxThorium != null)
        {
            m_lblPlayerMaxThorium.Text = Lokaki.GetText(6).Replace("<Quantity>", UtilityScript.ThousandFormat((int)m_iPlayerMaxThorium));
        }

        m_iPlayerCurrNanoStolen = 0;
        m_iPlayerCurrThoriumStolen = 0;
        m_iPlayerCurrNano = Player.GetInstance().GetData().GetNano();
        m_iPlayerCurrThorium = Player.GetInstance().GetData().GetThorium();

        try
        {
            m_progressPlayerNano.Value = (float)(int)m_iPlayerCurrNano / (float)(int)m_iPlayerMaxNano;
            m_lblPlayerNanoAmount.Text = UtilityScript.ThousandFormat((int)m_iPlayerCurrNano);

            m_progressPlayerThorium.Value = (float)(int)m_iPlayerCurrThorium / (float)(int)m_iPlayerMaxThorium;
            m_lblPlayerThoriumAmount.Text = UtilityScript.ThousandFormat((int)m_iPlayerCurrThorium);
        }
        catch
        {

        }
    }
    #endregion

    #region Tutorial land
    public Transform GetTutorialFirstTroopItem()
{
        if (m_pTroopSelectionHelper != null)
        {
            return m_pTroopSelectionHelper.GetTutorialFirstTroopButton();
        }

        return null;
    }

    public Transform GetTutorialHeroTroopItem()
    {
        if(m_pTroopSelectionHelper != null && m_pTroopSelectionHelper.GetHeroButtonData() != null)
        {
            return m_pTroopSelectionHelper.GetHeroButtonData().transform;
        }

        return null;
    }

    public void SetHero(BaseHero pHero)
    {
        m_pCurrentHero = pHero;
    }

    /// <summary>
    /// Takes the world's main hero the first time no hero has been set, and returns it with no
    /// further check.
    /// </summary>
    public BaseHero GetHero()
    {
        if(m_pCurrentHero == null)
        {
            m_pCurrentHero = GameWorld.GetInstance().GetMainHero();
        }

        return m_pCurrentHero;
    }

    public ArmyData GetArmyDataAll()
    {
        if(m_pArmyData == null)
        {
            return TroopsManager.GetInstance().GetArmyDataAll();
        }
        else
        {
            return m_pArmyData;
        }
    }

    public void SetArmyData(ArmyData pArmyData)
    {
        m_pArmyData = pArmyData;
    }

    public BattleTroopSelectionHelper GetBattleTroopSelectionHelper()
    {
        return m_pTroopSelectionHelper;
    }

    public TroopsItemData GetTroopIconData(EnemyType eEnemy)
    {
        return m_pTroopSelectionHelper.GetItemData(eEnemy);
    }

    public TroopsItemData GetHeroIconData()
    {
        return m_pTroopSelectionHelper.GetHeroButtonData();
    }

    /// <summary>
    /// Rebuilds the troop buttons, then focuses the given unit through the troop helper, which must
    /// be assigned, and hides the hero panel.
    /// </summary>
    public void FocusOnUnit(EnemyType eEnemy, int iAmount)
    {
        //Primero que todo reiniciamos el troop buttons, para reacomodar solo el actual
        InitTroopsHud();
        m_pTroopSelectionHelper.FocusOnUnit(eEnemy, iAmount);

        if(m_HeroRoot != null)
        {
            m_HeroRoot.SetActive(false);
        }
    }

    public void FocusOnHero(HeroType eHero)
    {
        //Primero que todo reiniciamos el troop buttons, para reacomodar solo el actual
        InitTroopsHud();
        m_pTroopSelectionHelper.FocusOnHero();
        SetHeroPortrait(eHero, AvailableSkin.Default);

        if(m_HeroRoot != null)
        {
            m_HeroRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the tutorial army both here and in the helper, then builds and fills the troop buttons.
    /// It hides every direct child and the panel itself, and gives the troops manager the tutorial
    /// army and a default tutorial hero. ShowTroopsPart and ShowSkillsPart reveal parts later.
    /// </summary>
    public void InitForTutorial()
    {
        if(m_pTroopSelectionHelper == null)
        {
            Debug.LogError("NOOOOOOOOOOOOOO");
            return;
        }

        SetArmyData(TutorialBattlePrepareScene.GetArmyData());
        m_pTroopSelectionHelper.SetArmyData(TutorialBattlePrepareScene.GetArmyData());

        InitTroopsHud();
        UpdateTroopsInfo();

        //Activamos y desactivamos las cosas necesarias
        Transform tThis = transform;
        int iChildCount = tThis.GetChildCount();
        for(int iChild = 0; iChild < iChildCount; ++iChild)
        {
            tThis.GetChild(iChild).gameObject.SetActive(false);
        }

        gameObject.SetActive(false);

        TroopsManager.GetInstance().SetAvailableArmy(TutorialBattlePrepareScene.GetArmyData());
        // The hero data is looked up with level argument 39, and the default value is passed when
        // no data exists.
        TroopsManager.GetInstance().SetHeroConfigs(HeroType.HERO_MAXIMUS, GameDataReader.GetHeroData(HeroType.HERO_MAXIMUS, 39).GetValueOrDefault(), HeroInfo.CreateDefaulTutorialtHero(HeroType.HERO_MAXIMUS));
      
        for (int iObj = 0; iObj < m_ConfirmAttackDisableObjects.Length; ++iObj)
        {
            if (m_ConfirmAttackDisableObjects[iObj] != null)
            {
                m_ConfirmAttackDisableObjects[iObj].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Disabling only hides the troops root. Enabling switches to the battle layout and state,
    /// hides the time info label, optionally shows every available troop, and shows the hero button
    /// and hero panel.
    /// </summary>
    public void ShowTroopsPart(bool bEnabled = true, bool bReset = false)
    {
        if(!bEnabled)
        {
            if (m_TroopsRoot != null)
            {
                m_TroopsRoot.SetActive(false);
            }
            return;
        }

        if(m_pTroopSelectionHelper)
            m_pTroopSelectionHelper.gameObject.SetActive(true);

        if (m_TroopsRoot != null)
        {
            m_TroopsRoot.SetActive(true);
        }

        for (int iObj = 0; iObj < m_ConfirmAttackDisableObjects.Length; ++iObj)
        {
            if (m_ConfirmAttackDisableObjects[iObj] != null)
            {
                m_ConfirmAttackDisableObjects[iObj].SetActive(false);
            }
        }

        for (int iObj = 0; iObj < m_BattleDisableObjects.Length; ++iObj)
        {
            if (m_BattleDisableObjects[iObj] != null)
            {
                m_BattleDisableObjects[iObj].SetActive(true);
            }
        }

        m_eHudState = BattleHudState.Battle;


        m_lblTimeInfo.gameObject.SetActive(false);

        if(bReset)
        {
            m_pTroopSelectionHelper.ShowAllAvailable();
        }

        m_pTroopSelectionHelper.SetHeroButtonVisible(bEnabled);

        if (m_HeroRoot != null)
        {
            m_HeroRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Hides every direct child, then shows only the hero panel and the battle skills parent.
    /// </summary>
    public void ShowSkillsPart()
    {
        Transform tThis = transform;
        int iChildCount = tThis.GetChildCount();
        for (int iChild = 0; iChild < iChildCount; ++iChild)
        {
            tThis.GetChild(iChild).gameObject.SetActive(false);
        }

        if (m_HeroRoot != null)
        {
            m_HeroRoot.SetActive(true);
        }

        m_tBattleSkillsParent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Linear search that returns the first icon of the given skill type, or null.
    /// </summary>
    public SkillIcon GetSkillIcon(SkillType eSkill)
    {
        SkillIcon pSkillIcon = null;

        SkillIcon[] pIcons = GetSkillIcons();

        for(int iIcon = 0; iIcon < pIcons.Length; ++iIcon)
        {
            if(pIcons[iIcon] != null)
            {
                if(pIcons[iIcon].GetSkillType() == eSkill)
                {
                    return pIcons[iIcon];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Stops every coroutine on this component, including the countdown and the damage poll.
    /// </summary>
    public void ClearPlayerInteraction()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Started by name so that StoptUpdateTutorialHUD can stop it by name.
    /// </summary>
    public void StartUpdateTutorialHUD()
    {
        StartCoroutine("UpdateHUDProcess");
    }

    public void StoptUpdateTutorialHUD()
    {
        StopCoroutine("UpdateHUDProcess");
    }

    /// <summary>
    /// Refreshes the credited loot and troop counts every frame while it runs.
    /// </summary>
    private IEnumerator UpdateHUDProcess()
    {
        while(true)
        {
            UpdatePlayerInfo();
            UpdateTroopsInfo();
            yield return null;
        }
    }

    /// <summary>
    /// Does nothing without a tutorial battle instance. Otherwise it skips the fight, hides the
    /// button and tags the user on the server.
    /// </summary>
    protected void OnClickSkipTutorial()
    {
        if (SingletonComponent<TutorialBattle>.GetInstance() != null)
        {
            SingletonComponent<TutorialBattle>.GetInstance().SkipFight();
            SetSkipVisible(false);
            WebServiceHandler.GetInstance().ProcessSetUserTag("TutorialPart1Skipped");
        }
    }

    /// <summary>
    /// When shown, the button is reparented to this panel's parent with its world position kept.
    /// ShowSkillsPart and InitForTutorial, which hide this panel's direct children, then no longer
    /// hide it.
    /// </summary>
    public void SetSkipVisible(bool bVisible)
    {
        if (m_pSkipTutorial != null)
        {
            m_pSkipTutorial.gameObject.SetActive(bVisible);
            if(bVisible)
            {
                //Le quitamos el parent
                m_pSkipTutorial.transform.SetParent(transform.parent, true);
            }
        }
    }

    #endregion

    #region Daily quests

    /// <summary>
    /// Runs only when server definitions allow quests in battle. It subscribes to quest clearing
    /// and, if the container is empty, clones the template once per battle quest. With no quests,
    /// the container reference is dropped, so OnDailyQuestClear does nothing.
    /// </summary>
    protected void CreateQuestList()
    {
        if (WebServiceHandler.GetInstance().m_ServerDefs == null || WebServiceHandler.GetInstance().m_ServerDefs.IsDailyQuestShowInBattle() == false)
        {
            return;
        }

        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDailyQuestClear, OnDailyQuestClear);


        if (m_pQuestsContainer != null && m_pQuestsContainer.GetCount() == 0)
        {
            QuestData[] vQuests = DailyQuestController.GetInstance().GetQuestsBattleMode();

            if (vQuests != null && vQuests.Length > 0)
            {
                if (m_pSampleQuestDataView != null)
                {
                    for (int iQuest = 0; iQuest < vQuests.Length; ++iQuest)
                    {
                        QuestData pRealQuest = vQuests[iQuest];
                        if (pRealQuest != null)
                        {
                            GameObject pView = (GameObject)GameObject.Instantiate(m_pSampleQuestDataView.gameObject);
                            QuestDataView pDataView = pView.GetComponent<QuestDataView>();
                            pDataView.SetQuestData(pRealQuest);

                            pView.SetActive(true);
                            m_pQuestsContainer.AddItem(pView, false);

                            pView.transform.localScale = Vector3.one;
                            pView.transform.localPosition = Vector3.zero;
                        }
                    }
                    m_pQuestsContainer.UpdatePosition();
                }
            }
            else
            {
                m_pQuestsContainer = null;
            }
        }
    }

    /// <summary>
    /// Fades every colorable under the container, inactive ones included, to alpha 0 over one
    /// second.
    /// </summary>
    protected void OnDailyQuestClear(RenrenorTriggerEvent pEvent)
    {
        if(m_pQuestsContainer != null)
        {
            Component[] vComponents = m_pQuestsContainer.gameObject.GetComponentsInChildren(typeof(IColorable), true);
            IColorable[] vColorables = new IColorable[vComponents.Length];

            for(int i = 0; i < vComponents.Length; ++i)
            {
                vColorables[i] = (IColorable)vComponents[i];
            }

            VelsaniaFade.DoAlpha(vColorables, EZAnimation.ANIM_MODE.To, 0f, new EZAnimation.Interpolator(EZAnimation.linear), 1f, 0f, null, null);
        }
    }

    #endregion

    /// <summary>
    /// Plays the skill-ready sound for a non-passive skill of the player's own hero, and only while
    /// the skill template's parent is active in the hierarchy.
    /// </summary>
    protected void OnSkillAvailable(RenrenorTriggerEvent pEvent)
    {
        //Verificamos si el Hero es el del actual player

        BaseSkill pSkill = pEvent.GetParam<BaseSkill>(0);
        if (pSkill != null && pSkill.GetHero() != null && pSkill.GetUseMode() != SkillUseMode.Passive
            && pSkill.GetHero().IsPlayersUnit() && m_pSampleBaseSkillView != null)
        {
            Transform tSkillAspect = m_pSampleBaseSkillView.transform.parent;
            if (tSkillAspect != null && tSkillAspect.gameObject.activeInHierarchy)
            {
                VelsaniaAudioList.GetInstance().Play("Skill_Full");
            }
        }

    }

    /// <summary>
    /// Once the save trigger fires, the attacker-win result decides which popup opens.
    /// </summary>
    protected void OnBattleFinishSave(RenrenorTriggerEvent pEvent)
    {
        if (BattleInspector.GetInstance().IsAttackerWin())
        {
            StartCoroutine(OpenWinPopup());
        }
        else
        {
            StartCoroutine(OpenDefeatPopup());
        }
    }

    /// <summary>
    /// Loads the hero drop prices when the battle-start trigger fires.
    /// </summary>
    private void OnBattleStarted(RenrenorTriggerEvent pEvent)
    {
        if (gameObject != null)
        {
            InitHeroDropPrice();
        }
    }

    /// <summary>
    /// The oil price is the nano price in the current hero's data for its level, or 0 with a
    /// warning when that price is missing. The crystal price is that amount converted to gems.
    /// </summary>
    protected void InitHeroDropPrice()
    {
        int iPriceDrop = 0;
        HeroInfo pActualHero = Player.GetInstance().GetHeroInfo();
        if (pActualHero != null)
        {
            UnitData? pHeroData = GameDataReader.GetHeroData(pActualHero.GetHeroType(), pActualHero.GetLevel());
            if(pHeroData != null && pHeroData.Value.HasPriceNano() == true)
            {
                iPriceDrop = pHeroData.Value.GetPriceNano();
            }
        }


        if (iPriceDrop == 0)
        {
            Debug.LogWarning("Could not load Hero OIL price for some reason.");
        }

        SetHeroDropOilPrice(iPriceDrop);
        SetHeroDropCrystalPrice(DorvenexUtility.CalcResourceToGems(RESOURCE_TYPE.Nano, iPriceDrop));
    }

    /// <summary>
    /// Inspector group for the war-battle layout, switched on by Init and partly undone by Hide.
    /// </summary>
    [System.Serializable]
    internal class WarModeStuff
    {
        [SerializeField]
        public GameObject[] ShowObjects;
        [SerializeField]
        public GameObject[] HideObjetcs;
        [SerializeField]
        public GameObject m_OilBarParent;
        [SerializeField]
        public GameObject m_SugarObjParent;
        [SerializeField]
        public Vector3 POS_OIL_BAR_OFFSET = new Vector3(0, 20);
        [SerializeField]
        public Vector3 POS_SUG_BAR_OFFSET = new Vector3(0, 20);

        /// <summary>
        /// Shows and hides the listed objects, whose entries must be non-null, and shifts the bar
        /// parents by their offsets, by default (0, 20). Each call adds the offset again.
        /// </summary>
        public void Init()
        {
            if (ShowObjects != null)
            {
                for (int i = 0; i < ShowObjects.Length; i++)
                {
                    ShowObjects[i].SetActive(true);
                }
            }
            if (HideObjetcs != null)
            {
                for (int i = 0; i < HideObjetcs.Length; i++)
                {
                    HideObjetcs[i].SetActive(false);
                }
            }
            if (m_OilBarParent != null)
            {
                m_OilBarParent.transform.localPosition += POS_OIL_BAR_OFFSET;
            }
            if (m_SugarObjParent != null)
            {
                m_SugarObjParent.transform.localPosition += POS_SUG_BAR_OFFSET;
            }
        }

        /// <summary>
        /// Only deactivates ShowObjects; HideObjetcs and the bar positions are left as they are.
        /// </summary>
        public void Hide()
        {
            if (ShowObjects != null)
            {
                for (int i = 0; i < ShowObjects.Length; i++)
                {
                    ShowObjects[i].SetActive(false);
                }
            }
        }
    }
}

/*
 * Drives a research popup that lists the types from GetEnemyTypesList followed by those from
 * GetDefensorTypesList as pooled cards. For the chosen or currently researched type it shows a 3D
 * preview model and stat bars, and its main button acts either as a paid upgrade or as a paid
 * finish-now. Open builds the cards, plays a staggered fade-in and registers OnResearchDone with
 * the highest-level research building; OnClose unregisters it and tears the view down. Clicks go
 * through HandleUnitClick into SetResearchItem, which picks one of four views from whether that
 * building is researching and whether a card is selected; SetResearchUnitInfos then fills labels,
 * bars, price and lock messages. Payments branch on the server's SSO mode: mode 1 waits for a
 * server callback before starting or finishing, while modes 0 and 2 charge locally at once, mode 2
 * also notifying the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WW;

public class ResearchCenterPopup : DorvenexResourcesPopup
{
    /// <summary>
    /// Effect names for the researching loop and the completion burst;
    /// SetResearchingParticleVisible and ShowResearchCompleteParticle return at once when the
    /// matching name is null or empty.
    /// </summary>
    protected const string FX_RESEARCHING = "";
    protected const string FX_RESEARCH_COMPLETE = "";

    /// <summary>
    /// Added to the latest preview model's world position when placing the researching effect,
    /// putting it 32 units lower on y.
    /// </summary>
    protected readonly Vector3 FX_RESEARCHING_OFFSET = new Vector3(0.0f, -32.0f, 0.0f);

    public SpriteText m_labelUnitLevel;
    public SpriteText m_labelUnitName;
    /// <summary>
    /// Shared message slot: the countdown while researching (written in Update), lock reasons,
    /// storage or resource shortage text and MAXIMUM; each path restyles its position, scale and
    /// color as well as its text.
    /// </summary>
    public SpriteText m_labelRemainingTime;
    public SpriteText m_labelRemainingTimeInfo;
    /// <summary>
    /// Main button caption: the upgrade text, the finish text after SetResearchGUIs, or the locked
    /// text after LockUpgrade.
    /// </summary>
    public SpriteText m_labelUpgradeOrFinish;
    public SpriteText m_labelTimeToResearch;
    /// <summary>
    /// Shows the resource cost of the next upgrade or, while researching, the hard-currency cost of
    /// finishing now; CenterThePrice lays it out beside m_spriteOilIcon.
    /// </summary>
    public SpriteText m_labelUnitPrice;
    public SpriteText m_labelUpgradeToLevel;
    public SpriteText m_labelUpgradeText;
    public SpriteText m_labelErrorMessage;
    public SpriteText m_labelNoResearch;

    /// <summary>
    /// Its renderer bounds define the screen rectangle that SetViewPort gives to m_pCamera.
    /// </summary>
    public UISimpleSprite m_spritePortFrame;
    public UISimpleSprite m_spriteTimeIcon;
    public UISimpleSprite m_spriteErrorBackground;
    /// <summary>
    /// Toggle sprite used as the currency icon on the main button; SetFinishButtonIcon picks its
    /// state from a resource type.
    /// </summary>
    public UISimpleSprite m_spriteOilIcon;

    /// <summary>
    /// The three bars show damage per second, health and build time; m_pRangeBar is the one
    /// captioned with the build time text.
    /// </summary>
    public BarInfoItem m_pDamagePerSecondBar;
    public BarInfoItem m_pDamageBar;
    public BarInfoItem m_pRangeBar;

    /// <summary>
    /// Holds the cards; its items are the same pooled objects stored in pListItens, added in the
    /// same order.
    /// </summary>
    public UIScrollList m_unitList;
    public UIButton m_BtnFinishResearch;

    public GameObject m_gSeparator;
    public GameObject m_gBars;
    public GameObject m_pInfoStuff;

    /// <summary>
    /// Parent of the preview model; all its children are destroyed before a new model is placed and
    /// when the popup closes.
    /// </summary>
    public Transform m_tWaypointPoint;
    /// <summary>
    /// Transform of the last preview model placed, used as the anchor for both particle effects.
    /// </summary>
    protected Transform m_tLatestSpawn;

    /// <summary>
    /// Renders the preview model; its pixel rectangle is fitted to m_spritePortFrame in
    /// SetViewPort.
    /// </summary>
    public Camera m_pCamera;

    /// <summary>
    /// Card pool looked up by name in Awake, so an existing pool with that name is reused instead
    /// of a new one being created.
    /// </summary>
    private ManagedSpawnPool pItemRef;

    /// <summary>
    /// Cards indexed by list position: enemy types first, then defender types starting at the
    /// enemy-type count.
    /// </summary>
    public ResearchCenterPopupItem[] pListItens;

    [SerializeField]
    protected UIContainer m_pUpgradeTimeAligner; 

    /// <summary>
    /// Slot in pListItens of the selected card, or -1 when none; HandleUnitClick compares it with
    /// the clicked index.
    /// </summary>
    private int iSelectedIdexPosition;
    /// <summary>
    /// Bar fill ratios against the max-level stat, with the NextLevel fields holding the extra
    /// fraction the next level adds; m_fUnitRange and m_fUnitRangeNextLevel hold build-time ratios
    /// and m_fUnitDamageNextLevel the health increase.
    /// </summary>
    private float m_fUnitDamagePerSecond;
    private float m_fUnitRange;
    private float m_fUnitHealth;
    private float m_fUnitDamagePerSecondNextLevel;
    private float m_fUnitRangeNextLevel;
    private float m_fUnitDamageNextLevel;

    /// <summary>
    /// True once a card was clicked or the researched card was highlighted; combined with the
    /// building's researching state it selects the view in SetResearchItem.
    /// </summary>
    private bool bIsItemSelected;

    /// <summary>
    /// Researching effect spawned on demand; null whenever it is hidden.
    /// </summary>
    protected ParticlePoolObject m_pParticleResearching;

    /// <summary>
    /// Gets the card pool by name and creates it from the bundled card prefab only when no pool
    /// exists yet, localises the empty-state label and resets the selection so the first Open
    /// starts with no card chosen.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        pItemRef = PoolManager.Pools.GetPool<ManagedSpawnPool>("ResearchPopupItemPool");
        if (pItemRef == null)
        {
            // Runs only when no pool is registered under this name.
            ResearchCenterPopupItem pItem = DorvenexBundles.Load<ResearchCenterPopupItem>(DorvenexBundles.BUNDLES.Popups, "ResearchCenterPopupItem");

            if (pItem != null)
            {
                pItemRef = SpawnPool.Create<ManagedSpawnPool>(pItem.gameObject, "ResearchPopupItemPool", true, 0, 0);
            }
        }

        if (m_labelNoResearch != null)
        {
            m_labelNoResearch.Text = Lokaki.GetText("Science_Center_Empty");
        }

        // Starts the button in its enabled color; each view later sets the real state through
        // SetFinishEnabled.
        DorvenexUtility.SetButtonColor(m_BtnFinishResearch, true);
        iSelectedIdexPosition = -1;
        bIsItemSelected = false;
    }

    /// <summary>
    /// Removes the preview model, forgets the selection, clears the list and detaches
    /// OnResearchDone, so a research ending while closed does not rebuild this popup; the
    /// researching effect is despawned with bForceDespawn set.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();

        // Unity defers Destroy to the end of the frame, so the children are still present while
        // this loop walks them.
        foreach (Transform child in m_tWaypointPoint)
        {
            Destroy(child.gameObject);
        }

        iSelectedIdexPosition = -1;
        bIsItemSelected = false;
        m_unitList.ClearList(true);

        ResearchCenter pResearching   = GetResearchCenter();

        if (pResearching != null )
        {
            pResearching.SetOnResearchDoneDelegate(null);
        }

        SetResearchingParticleVisible(false, true);
    }

    /// <summary>
    /// Runs after Awake: if research is already running the button icon becomes cash, the price is
    /// re-laid out and the preview camera rect is fitted to the frame sprite.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        UpdatePriceIcon();
        CenterThePrice();
        SetViewPort();
    }

    /// <summary>
    /// Hides any leftover error banner, rebuilds the cards, starts the staggered fade-in and
    /// registers OnResearchDone so a finished research refreshes the popup while it is open.
    /// </summary>
    public override void Open()
    {    
        base.Open();
        m_labelErrorMessage.gameObject.SetActive(false);
        m_spriteErrorBackground.gameObject.SetActive(false);

        // Must come before AnimateCards, which reads the list's visible items.
        SetAvaliableItens();

        StartCoroutine(AnimateCards());

        ResearchCenter   pResearching  = GetResearchCenter();

        if (pResearching != null)
        {
            pResearching.SetOnResearchDoneDelegate(OnResearchDone);
        }
    }

    // ShowAnimation - move from bottom to top
    protected override void DoShowAnimation()
    {
        // The current local position is the resting place; the popup starts 10 units higher on y
        // and eases into it with backOut, which overshoots slightly before settling.
        Vector3 targetPos = this.transform.localPosition;

        // Scale is reset because the hide animation shrinks the popup to 0.001.
        this.transform.localScale = Vector3.one;

        AnimatePosition.Do(
            gameObject, 
            EZAnimation.ANIM_MODE.FromTo,
            targetPos + new Vector3(0, 10),
            targetPos,
            EZAnimation.backOut, 
            GetShowAnimDur(),
            0.0f,
            null,
            OnShow
            );
    }

    // HideAnimation - move from top to bottom
    protected override void DoHideAnimation()
    {
        // The hide is handed to the Scheduler rather than run inline.
        Scheduler.Execute(_DoHideAnimation, null);
    }

    private void _DoHideAnimation()
    {
        // Moves from the resting position to 10 units higher on y with backIn, then OnHide runs.
        Vector3 targetPos = this.transform.localPosition;

        AnimatePosition.Do(
            gameObject, 
            EZAnimation.ANIM_MODE.FromTo,
            targetPos,
            targetPos + new Vector3(0, 10),
            EZAnimation.backIn, 
            GetHideAnimDur(),
            0.0f,
            null,
            OnHide
            );

        // Duration 0 with the default delay, so the scale snaps to 0.001 after the delay instead
        // of tweening.
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.one, new Vector3(0.001f, 0.001f, 0.001f), EZAnimation.linear, 0.0f, GetDefaultAnimDelay(), null, null);
    }

    /// <summary>
    /// Rebuilds every card and chooses the right-hand view. Pooled cards are despawned, the list
    /// cleared, and a new array sized for enemy plus defender types is filled. With 5 enemy and 2
    /// defender types the array has 7 slots: enemy cards at 0 to 4 and defenders at 5 and 6.
    /// </summary>
    public void SetAvaliableItens()
    {
        pItemRef.DespawnAll();
        m_unitList.ClearList(false);

        if (pListItens.Length > 0)
        {
            System.Array.Clear(pListItens, 0, pListItens.Length - 1);
        }

        ArmyData.ArmyInfo[] vReadyArmy = Player.GetInstance().GetArmyData().GetAllArmy((int)ArmyContainer.CONTAINER_STATE.READY_TO_FIGHT, false);

        UnitData? pData;
        EnemyType[] pList = DorvenexUtility.GetEnemyTypesList();
        pListItens = new ResearchCenterPopupItem[pList.Length + DorvenexUtility.GetDefensorTypesList().Length];

        for (int i = 0; i < pList.Length; i++)
        {
            EnemyType eType     = pList[i];
            // A card shows the type's current research level; its price and time come from the
            // research data of that same level, which SetResearchUnitInfos also uses as the
            // upgrade cost.
            int iEnemyTypeLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
            pData = GameDataReader.GetResearchData(eType, iEnemyTypeLevel);

            {
                pListItens[i] = pItemRef.Spawn<ResearchCenterPopupItem>();
                ResearchCenterPopupItem pItem = pListItens[i];

                pItem.SetLevel(iEnemyTypeLevel, DorvenexUtility.ToLevelFormat(iEnemyTypeLevel));
                pItem.SetUnitName(DorvenexUtility.EnemyTypeToString(eType));
                pItem.SetButtonColor(DorvenexUtility.GetGambEnemyCardColor(eType));
                pItem.SetUnitImage(eType);
                pItem.SetUnitID((int)eType);
                // The stored position equals the card's slot in pListItens, which HandleUnitClick
                // and ConfirmResearch rely on when indexing.
                pItem.SetListPosition(i);

                // Missing research data for this level is shown as fully researched: MAXIMUM as
                // the price, no resource icon or time, and the card's upgrade text and time icon
                // scaled to zero.
                if (pData != null)
                {
                    int iValue;
                    RESOURCE_TYPE eResourceType;
                    DorvenexUtility.GetDataPrice(out iValue, out eResourceType, pData.Value, 1f);

                    pItem.SetPriceResourceIcon(eResourceType);
                    pItem.SetTimeToResearch(DorvenexUtility.ToDateFormat(pData.Value.GetBuildTimeInTicks()));
                    pItem.SetPriceToResearch(UtilityScript.ThousandFormat(iValue));
                }
                else
                {
                    pItem.SetPriceResourceIcon(RESOURCE_TYPE.Undefined);
                    pItem.SetTimeToResearch(string.Empty);
                    pItem.SetPriceToResearch(Lokaki.GetText("MAXIMUM"));
                    pItem.m_labelUpgradeText.GetTransform().localScale = Vector3.zero;
                    pItem.m_spriteTimeIcon.GetTransform().localScale = Vector3.zero;
                }

                m_unitList.AddItem(pItem);
            }
        }

        // Fills the array slots after the enemy cards, so it must run after the array is allocated
        // and the enemy loop is done.
        AddDefenders();

        ResearchCenter pResearching   = GetResearchCenter();

        // While research runs, the view is built first with the old selection flag, and only then
        // is the researched card found, highlighted and made the selection. On a fresh Open the
        // flag is false, so SetResearchItem takes its researching-and-unselected view.
        if (pResearching.IsResearching())
        {
            EnemyType eType = pResearching.GetResearchingEnemy();
            SetResearchItem(eType, SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType));

            // Walks list items for the first whose type matches the researched type.
            for (int i = 0; i < m_unitList.Count; i++ )
            {
                IUIListObject item = m_unitList.GetItem(i);

                if (item is ResearchCenterPopupItem)
                {
                    ResearchCenterPopupItem pResearchItem = (ResearchCenterPopupItem)item;

                    if (pResearchItem.GetUnityType() == eType)
                    {
                        iSelectedIdexPosition = pResearchItem.Index;
                        bIsItemSelected = true;
                        pResearchItem.SetSelected(true);
                        break;
                    }
                }
            }
        }
        else if (bIsItemSelected)
        {
             // No research running but a card was chosen earlier, for example when OnResearchDone
             // rebuilds the list: that slot's new card is shown at its new level.
             SetResearchItem((EnemyType)pListItens[iSelectedIdexPosition].GetUnitID(), pListItens[iSelectedIdexPosition].GetUnitLevel());
        }
        else
        {
            // Nothing selected and nothing running, so SetResearchItem takes the empty view and
            // the type passed here is not displayed.
            SetResearchItem(EnemyType.ENEMY_NAE, 0);
        }

        // Shows or hides the researching effect to match the building state.
        UpdateResearchingParticle();
    }

    /// <summary>
    /// Adds the cards in the order SortUnities returns, so cards whose type is not in the
    /// enemy-type list are not added.
    /// </summary>
    private void AddUnitiesToScrollList(List<ResearchCenterPopupItem> lUnitiesList)
    {
        List<ResearchCenterPopupItem> lSortedList = SortUnities( lUnitiesList );

        for (int i = 0; i < lSortedList.Count; i++ )
        {
            m_unitList.AddItem(lSortedList[i]);
        }

        lSortedList = null;
        lUnitiesList = null;
    }

    /// <summary>
    /// Picks one of four views from whether the highest-level research building is researching and
    /// whether a card is selected; with no such building only the aligner is updated.
    /// </summary>
    protected void SetResearchItem(EnemyType eType, int iCurLevel)
    {
        ResearchCenter pResearchingBuilding = GetResearchCenter();

        if (pResearchingBuilding != null)
        {
            // Researching is professor and we want to see
            if ( pResearchingBuilding.IsResearching() && !bIsItemSelected )
            {
                EnemyType eEnemyToResearch = pResearchingBuilding.GetResearchingEnemy();
                // HideChildren hides the info block only until SetResearchUnitInfos makes it
                // visible again at its end.
                HideChildren();
                // Bars are zeroed, bonus parts included, before SetResearchUnitInfos refills them.
                ResetProgressBar();
                CanResearchMessage(false);
                SetResearchUnitInfos(pResearchingBuilding.GetResearchingEnemy(), iCurLevel);
            }
            // we didn't select and we want to see
            else if ( !pResearchingBuilding.IsResearching() && bIsItemSelected )
            {
                // Shows the clicked type at the level the caller passed.
                HideChildren();
                CanResearchMessage(false);
                SetResearchUnitInfos(eType, iCurLevel);
            }
            // Researching is professor and we want to see another
            else if ( pResearchingBuilding.IsResearching() && bIsItemSelected )
            {
                // Another card cannot be inspected while research runs: the panel stays on the
                // running research and a busy banner plays for about 2.5 seconds.
                CanResearchMessage(false);
                StopCoroutine("ShowError");
                StartCoroutine( ShowError( Lokaki.GetText("Science_Center_Busy") ) );
            }
            // didn't select and nothing being investigated
            else if ( !pResearchingBuilding.IsResearching() && !bIsItemSelected )
            {
                // Empty state: model removed, bars emptied and the no-research label shown, with
                // the info block left hidden.
                HideChildren();
                ClearViewport();
                CanResearchMessage(true);
            }
        }

        if( m_pUpgradeTimeAligner != null )
        {
            m_pUpgradeTimeAligner.UpdatePosition();
        }
    }

    /// <summary>
    /// Fills the right-hand panel for a type at a level. It places the preview model for the next
    /// level, computes bar ratios against the max level and writes stat labels with the next-level
    /// difference. It then puts the button in finish mode, in an affordable or unaffordable
    /// upgrade, or in a locked or maxed state.
    /// </summary>
    protected void SetResearchUnitInfos(EnemyType eEnemyTypeToSet, int iLevelToSet)
    {
        UnitData? researchingStats;
        ResearchCenter pResearchingCenter = GetResearchCenter();
        int iMaxLevel = GameDataReader.GetEnemyMaxLevel(eEnemyTypeToSet);
        // The next level is clamped to the max, so at max level the current and next stats are the
        // same record and every difference below is zero; with max 10, level 4 gives 5 and level
        // 10 gives 10.
        int iNextStatsLevel = Mathf.Min(iMaxLevel, iLevelToSet + 1);

        UnitData? enemyCurrentStats         = GameDataReader.GetEnemyData(eEnemyTypeToSet, iLevelToSet);
        UnitData? enemyNextStats            = GameDataReader.GetEnemyData(eEnemyTypeToSet, iNextStatsLevel);
        UnitData? enemyMaxStats             = GameDataReader.GetEnemyData(eEnemyTypeToSet, iMaxLevel);

        // The preview shows the model at the next level, not the current one.
        InstantiateUnitViewPort(eEnemyTypeToSet, iNextStatsLevel);

        m_labelUnitName.Text = DorvenexUtility.EnemyTypeToString(eEnemyTypeToSet);
        
        // The title level also uses the clamped next level.
        m_labelUnitLevel.Text = Lokaki.GetText("unit_level_text").Replace("<Level>", DorvenexUtility.ToLevelFormat(iNextStatsLevel));

        //
        // Defining progress bar values and filling
        //
        if( enemyCurrentStats != null && enemyMaxStats != null && enemyNextStats != null)
        {
            // Damage
            m_fUnitDamagePerSecond = enemyCurrentStats.Value.GetDamagePerSecond() / (enemyMaxStats.Value.GetDamagePerSecond() == 0 ? -1 : enemyMaxStats.Value.GetDamagePerSecond());
            // Health
            m_fUnitHealth = enemyCurrentStats.Value.GetHealth() / (enemyMaxStats.Value.GetHealth() == 0 ? -1 : enemyMaxStats.Value.GetHealth());
            // Time
            m_fUnitRange = (float)enemyCurrentStats.Value.GetBuildTime() / ((float)(enemyMaxStats.Value.GetBuildTime() == 0 ? -1 : enemyMaxStats.Value.GetBuildTime()));
            // Next Level Damage
            m_fUnitDamagePerSecondNextLevel = (enemyNextStats.Value.GetDamagePerSecond() / (enemyMaxStats.Value.GetDamagePerSecond() == 0 ? -1 : enemyMaxStats.Value.GetDamagePerSecond())) - m_fUnitDamagePerSecond;
            // Next Level Health
            m_fUnitDamageNextLevel = (enemyNextStats.Value.GetHealth() / (enemyMaxStats.Value.GetHealth() == 0 ? -1 : enemyMaxStats.Value.GetHealth())) - m_fUnitHealth;
            // Next Level Range
            m_fUnitRangeNextLevel = ((float)enemyNextStats.Value.GetBuildTime()/((float)(enemyMaxStats.Value.GetBuildTime() == 0 ? -1 : enemyMaxStats.Value.GetBuildTime()))) - m_fUnitRange;

            //Atualizando valores das Bars
            float unityDPSUI      = enemyCurrentStats.Value.GetDamagePerSecond();
            // The bar ratios just computed divide each stat by its max-level value, using -1 as
            // the divisor when that value is 0 so no division by zero occurs. The NextLevel values
            // are the next ratio minus the current: with DPS 30 now, 60 next and 120 at max, the
            // bar fills 0.25 plus a 0.25 bonus. The labels below use raw values instead.
            float unityDPSNextUI  = enemyNextStats.Value.GetDamagePerSecond();

            // For this type both displayed DPS values are multiplied by 4; the bar ratios are left
            // as they are.
            if (eEnemyTypeToSet == EnemyType.ENEMY_MOSQUITO)
            {
                unityDPSUI     *= 4f;
                unityDPSNextUI *= 4f;
            }

            // Logs the two displayed DPS values.
            WW.debug.log( WW.debug.cat.Default, "unit:"+eEnemyTypeToSet.ToString() + " dps_level:"+unityDPSUI);
            WW.debug.log( WW.debug.cat.Default, "unit:"+eEnemyTypeToSet.ToString() + " dps_next:"+unityDPSNextUI);

            // The increase is passed only when the next value is larger, otherwise null so that
            // only the current value shows; the health label follows the same rule.
            m_pDamagePerSecondBar.SetLabelValue( DorvenexUtility.ToInfoFormat( UtilityScript.ThousandFormatFloat(unityDPSUI), ( unityDPSNextUI - unityDPSUI > 0.0f ? UtilityScript.ThousandFormatFloat(unityDPSNextUI - unityDPSUI, true) : null ) ));

            m_pDamageBar.SetLabelValue( DorvenexUtility.ToInfoFormat( UtilityScript.ThousandFormatFloat(enemyCurrentStats.Value.GetHealth()), ( enemyNextStats.Value.GetHealth() - enemyCurrentStats.Value.GetHealth() > 0.0f ? UtilityScript.ThousandFormatFloat(enemyNextStats.Value.GetHealth() - enemyCurrentStats.Value.GetHealth(), true) : null ) ));

            // Build-time label is the current time plus a signed difference. The sign is + when
            // the difference is smaller than the current time and - otherwise: 600 current and 900
            // next ticks give +300, while 600 and 1500 give -900. A zero difference shows no
            // second part.
            long ticksBuildLevel = enemyCurrentStats.Value.GetBuildTimeInTicks(); 
            long ticksBuildLevelDif = enemyNextStats.Value.GetBuildTimeInTicks() - enemyCurrentStats.Value.GetBuildTimeInTicks();
            string        operationSignal = string.Empty;

            if( ticksBuildLevelDif < ticksBuildLevel ) operationSignal = "+";
            else                                       operationSignal = "-";

            m_pRangeBar.SetLabelValue( DorvenexUtility.ToInfoFormat( DorvenexUtility.ToDateFormat(ticksBuildLevel), ( ticksBuildLevelDif != 0L ? operationSignal + DorvenexUtility.ToDateFormat(ticksBuildLevelDif) : null) ));
        }
        else
        {
            // Damage
            m_fUnitDamagePerSecond = 1.0f;
            // Health
            m_fUnitHealth = 1.0f;
            // Time
            m_fUnitRange = 1.0f;
            // Next Level Damage
            m_fUnitDamagePerSecondNextLevel = 0.0f;
            // Next Level Health
            m_fUnitDamageNextLevel = 0.0f;
            // Next Level Range
            m_fUnitRangeNextLevel = 0.0f;
            

            // Without all three stat records the bars are set full with no bonus and the labels
            // show only current values, again multiplying DPS by 4 for this type.
            if (eEnemyTypeToSet == EnemyType.ENEMY_MOSQUITO)
            {
                m_pDamagePerSecondBar.SetLabelValue( DorvenexUtility.ToInfoFormat( UtilityScript.ThousandFormatFloat(enemyCurrentStats.Value.GetDamagePerSecond() * 4f) ));
            }
            else
            {
                m_pDamagePerSecondBar.SetLabelValue( DorvenexUtility.ToInfoFormat( UtilityScript.ThousandFormatFloat(enemyCurrentStats.Value.GetDamagePerSecond()) ));
            }

            m_pDamageBar.SetLabelValue( DorvenexUtility.ToInfoFormat( UtilityScript.ThousandFormatFloat(enemyCurrentStats.Value.GetHealth())) );
            // Build time is written with ToDateFormat alone here, without ToInfoFormat.
            m_pRangeBar.SetLabelValue( DorvenexUtility.ToDateFormat(enemyCurrentStats.Value.GetBuildTimeInTicks()) );
        }

        // Captions are set on every call, whichever branch filled the values.
        m_pDamagePerSecondBar.SetLabelInfo(Lokaki.GetText("unit_damage"));
        m_pDamageBar.SetLabelInfo(Lokaki.GetText("barrack_units_health_stat"));

        m_pRangeBar.SetLabelInfo(Lokaki.GetText("building_info_btn_buildtime"));

        // Target level is the smaller of the max and level + 1, prefixed with a color tag.
        m_labelUpgradeToLevel.Text = Lokaki.GetText ("Science_Center_Unit_Upgrade_Level_AF").Replace("<Level>", "[#FF771F]"+ DorvenexUtility.ToLevelFormat(iMaxLevel <= iLevelToSet + 1 ? iMaxLevel : iLevelToSet + 1));

        // Research data at the current level gives the upgrade price and duration, and the Science
        // Center level it requires.
        researchingStats = GameDataReader.GetResearchData(eEnemyTypeToSet, iLevelToSet);

        // While any research runs, the button becomes finish-now, priced in hard currency for the
        // remaining seconds, whichever type is displayed.
        if (pResearchingCenter != null && pResearchingCenter.IsResearching())
        {
            SetResearchGUIs();

            // Remaining ticks become whole seconds, which the server definitions convert to a
            // cost.
            int iTotalSecs  = DorvenexUtility.TicksToSeconds(pResearchingCenter.GetResearchRemainingTime());
            int iHcCost     = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iTotalSecs);

            m_labelUnitPrice.SetColor(Color.white);
            m_labelUnitPrice.Text = UtilityScript.ThousandFormat(iHcCost);

        }
        else
        {
            // Can research
            if (iLevelToSet < FindMaxResearchLevel(eEnemyTypeToSet))
            {
                // An upgrade is possible while the level is below the research max level. The
                // button returns to upgrade mode, and the layout that SetResearchGUIs or the maxed
                // branch changed is put back: remaining-time texts cleared, button y set to 0,
                // time icon restored and bars y set to 0.
                m_labelUpgradeOrFinish.Text = Lokaki.GetText("Science_Center_UpgradeButton_Text");
                m_labelUpgradeText.Text = Lokaki.GetText("Science_Center_UpgradeButton_Text");
                m_labelRemainingTimeInfo.Text = string.Empty;
                m_labelRemainingTime.Text = string.Empty;
                m_BtnFinishResearch.GetTransform().localPosition = new Vector3(m_BtnFinishResearch.GetTransform().localPosition.x, 0);
                m_labelTimeToResearch.Text = DorvenexUtility.ToDateFormat(researchingStats.Value.GetBuildTimeInTicks());

                // Enabled for now; the lock, storage and resource checks below may disable it
                // again.
                SetFinishEnabled(true);
                m_labelUnitPrice.SetColor(Color.white);

                m_spriteTimeIcon.GetTransform().localScale = Vector3.one;
                
                // Change some sizes in the Gui Hierarchy
                m_gBars.transform.localPosition = new Vector3(m_gBars.transform.localPosition.x, 0.0f, m_gBars.transform.localPosition.z);

                // The unit requirement is compared against the highest-level factory of the
                // matching kind: the defender factory for defender types, the other factory for
                // the rest.
                int iUnitInstanceLevel = 0;
                if (DorvenexUtility.IsEnemyTypeDefensor(eEnemyTypeToSet))
                {
                    iUnitInstanceLevel = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.DefensorFactory);
                }
                else
                {
                    iUnitInstanceLevel = BuildingsInfoManager.GetInstance().GetHighestBuildingLevel(BUILDING_TYPE.NanoBotsFactory);
                }

                // Check if have required building level | Factory tell us if can research an unity or not
                if (enemyCurrentStats.Value.GetRequiredResearchLevel() > iUnitInstanceLevel)
                {
                    // Factory level is too low: the upgrade is locked and the message names the
                    // level from the current stats' GetRequiredResearchLevel.
                    LockUpgrade();

                    if (DorvenexUtility.IsEnemyTypeDefensor(eEnemyTypeToSet))
                    {
                        m_labelRemainingTime.Text = Lokaki.GetText("Science_Center_Unit_Upgrade_Locked_BFactory").Replace("<Level>", DorvenexUtility.ToLevelFormat(enemyCurrentStats.Value.GetRequiredResearchLevel()));
                    }
                    else
                    {
                        m_labelRemainingTime.Text = Lokaki.GetText("Science_Center_Unit_Upgrade_Locked_Factory").Replace("<Level>", DorvenexUtility.ToLevelFormat(enemyCurrentStats.Value.GetRequiredResearchLevel()));
                    }
                }
                // Check if have required science center | Science Center tell us if can research an upgrade or not
                else if (researchingStats.Value.GetRequiredResearchLevel() > pResearchingCenter.GetLevel())
                {
                    // The factory is high enough but the research building's level is below what
                    // the research data requires, so the upgrade is locked and that level is
                    // shown.
                    LockUpgrade();
                    m_labelRemainingTime.Text = Lokaki.GetText("Science_Center_Unit_Upgrade_Locked_Science_Center").Replace("<Level>", DorvenexUtility.ToLevelFormat(researchingStats.Value.GetRequiredResearchLevel()));
                }
                else
                {
                    // All requirements are met: the price and its resource icon are shown, then
                    // storage is checked before affordability.
                    int iValue;
                    RESOURCE_TYPE eResourceType;
                    DorvenexUtility.GetDataPrice(out iValue, out eResourceType, researchingStats.Value, 1f);

                    m_labelUnitPrice.Text = UtilityScript.ThousandFormat(iValue);

                    m_spriteOilIcon.gameObject.SetActive(true);
                    SetFinishButtonIcon(eResourceType);
                    CenterThePrice();

                    // Styles the message slot for warnings: lower on y, 0.85 scale and a light red
                    // color.
                    m_labelRemainingTime.GetTransform().localPosition = new Vector3(m_labelRemainingTime.GetTransform().localPosition.x, -23.6031f, m_labelRemainingTime.GetTransform().localPosition.z);
                    m_labelRemainingTime.SetCharacterScale(0.85f);
                    m_labelRemainingTime.Color = new Color32(255, 141, 141, 255);

                    // When HasMaximumSpace is false for this resource and amount, the button is
                    // disabled and the storage text fills in the resource name and amount.
                    if (!Player.GetInstance().GetData().HasMaximumSpace(eResourceType, iValue))
                    {
                        SetFinishEnabled(false);
                        m_labelRemainingTime.Text = Lokaki.GetText("insufficient_storage_space_text").Replace("<Resource>", DorvenexUtility.ResourceTypeToString(eResourceType)).Replace("<Amount>", UtilityScript.ThousandFormat(iValue));
                    }
                    else
                    {
                        // Enabled even when unaffordable, because OnClickResearchOrFinish then
                        // opens the resource purchase popup instead of starting research.
                        SetFinishEnabled(true);

                        // Check if can pay
                        if (Player.GetInstance().GetData().HasResource(eResourceType, iValue))
                        {
                            m_labelUnitPrice.SetColor(Color.white, true);
                            m_labelRemainingTime.Text = string.Empty;
                        }
                        else
                        {
                            // The price turns light red and a shortage message appears for Nano or
                            // Thorium; for any other resource the slot stays empty from the reset
                            // above.
                            m_labelUnitPrice.SetColor(Defs.GUI_LIGHT_RED_COLOR, true);

                              if(eResourceType == RESOURCE_TYPE.Nano)     m_labelRemainingTime.Text = Lokaki.GetText("Science_Center_Not_Enough_Elixir");
                            else if(eResourceType == RESOURCE_TYPE.Thorium) m_labelRemainingTime.Text = Lokaki.GetText("not_enough_gems");
                        }
                    }
                }
            }
                // Reached limit
            else
            {
                // Max research level reached: the button is locked, every upgrade text emptied,
                // the message moved 7 units up from wherever it currently sits, and the bars moved
                // to y 18 before MAXIMUM is shown.
                LockUpgrade();

                m_labelRemainingTime.GetTransform().localPosition = new Vector3(m_labelRemainingTime.GetTransform().localPosition.x, m_labelRemainingTime.GetTransform().localPosition.y + 7, m_labelRemainingTime.GetTransform().localPosition.z);
                m_labelRemainingTimeInfo.Text = string.Empty;
                m_labelRemainingTime.Text = string.Empty;
                m_labelTimeToResearch.Text = string.Empty;
                m_labelUpgradeToLevel.Text = string.Empty;
                m_labelUpgradeText.Text = string.Empty;
                m_spriteTimeIcon.GetTransform().localScale = Vector3.zero;
                m_BtnFinishResearch.GetTransform().localPosition = new Vector3(m_BtnFinishResearch.GetTransform().localPosition.x, 0);

                // Change some sizes in the Gui Hierarchy
                m_gBars.transform.localPosition  = new Vector3(m_gBars.transform.localPosition.x,  18, m_gBars.transform.localPosition.z);

                m_labelRemainingTime.Text = Lokaki.GetText("MAXIMUM");
            }
        }

        // Makes the info block visible again after HideChildren.
        SetInfoVisible(true);

        //START : Create bonus bar values
        m_pDamagePerSecondBar.SetProgressBarValue(m_fUnitDamagePerSecond, m_fUnitDamagePerSecondNextLevel);
        // The bars take the ratios from the stat branch: damage per second, health and build time,
        // each with its next-level bonus.
        m_pDamageBar.SetProgressBarValue(m_fUnitHealth, m_fUnitDamageNextLevel);
        m_pRangeBar.SetProgressBarValue(m_fUnitRange, m_fUnitRangeNextLevel);

    }

    /// <summary>
    /// Handles a card click with its list index and type id. Switching cards deselects the old one
    /// and shows the new one; clicking the same card only keeps it highlighted; the first click
    /// after a reset shows it. With card 2 selected, a click on 5 deselects 2, highlights 5 and
    /// shows its type at its current level, and a second click on 5 changes nothing more. The index
    /// is stored last in every case.
    /// </summary>
    public void HandleUnitClick(int iIndex, int iEnemyId)
    {
        // Stops every coroutine on this popup, including a card fade-in or an error banner in
        // progress.
        StopAllCoroutines();
        // Set before SetResearchItem so the selected views apply; while research runs this leads
        // to the busy banner instead of the new card.
        bIsItemSelected = true;

        if (iIndex != iSelectedIdexPosition && iSelectedIdexPosition >= 0)
        {
            pListItens[iSelectedIdexPosition].SetSelected(false);
            pListItens[iIndex].SetSelected(true);

            SetResearchItem((EnemyType)iEnemyId, SceneBuildingInfo.GetBotResearchData().GetBotLevel((EnemyType)iEnemyId));
        }
        else if (iIndex == iSelectedIdexPosition && iSelectedIdexPosition >= 0)
        {
            pListItens[iIndex].SetSelected(true);
        }
        else if (iSelectedIdexPosition < 0)
        {
            pListItens[iIndex].SetSelected(true);

            SetResearchItem((EnemyType)iEnemyId, SceneBuildingInfo.GetBotResearchData().GetBotLevel((EnemyType)iEnemyId));
        }

        iSelectedIdexPosition = iIndex;
    }

    /// <summary>
    /// Starts research for the selected card's type, registers OnRegisterTaskResponse, switches the
    /// button to finish mode and prices the new remaining time in hard currency. It runs only after
    /// payment: directly in modes 0 and 2, and from OnConfirmPurchaseResponse in mode 1.
    /// </summary>
    protected void ConfirmResearch()
    {
        ResearchCenter pResearching = GetResearchCenter();
        ResearchCenterPopupItem pItem = m_unitList.GetItem(iSelectedIdexPosition).gameObject.GetComponent<ResearchCenterPopupItem>();

        pResearching.StartResearch((EnemyType)pItem.GetUnitID());
        pResearching.SetRegisterTaskCallback(OnRegisterTaskResponse);

        SetResearchGUIs();

        int iTotalSecs = DorvenexUtility.TicksToSeconds(pResearching.GetResearchRemainingTime());
        int iHcCost = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iTotalSecs);

        m_labelUnitPrice.SetColor(Color.white);
        m_labelUnitPrice.Text = UtilityScript.ThousandFormat(iHcCost);
        CenterThePrice();

        UpdateResearchingParticle();
    }

    /// <summary>
    /// A non-zero passed re-enables the button that the click handler disabled; with 0 the button
    /// stays as it is.
    /// </summary>
    public void OnRegisterTaskResponse(int passed, string action, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            return;
        }

        SetFinishEnabled(true);

    }

    /// <summary>
    /// Mode 1 callback for a research purchase. The three balances are overwritten from the server
    /// result before passed is checked, so they are updated even when the purchase fails, and only
    /// a non-zero passed starts the research. In other modes it does nothing.
    /// </summary>
    protected void OnConfirmPurchaseResponse(int passed, string action, string result, JsonObjectHelper resultJson)
    {
        int iSSOPaymentMode = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();

        if (iSSOPaymentMode == 1)
        {
            Hashtable hash = resultJson.GetHastable("result");

            Player.GetInstance().GetData().SetNano(int.Parse(hash["elixir"].ToString()));
            Player.GetInstance().GetData().SetThorium(int.Parse(hash["gold"].ToString()));
            Player.GetInstance().GetData().SetCash(int.Parse(hash["preemium"].ToString()));

            if (passed == 0)
            {
                return;
            }

            ConfirmResearch();
        }
    }

    /// <summary>
    /// Registered with the research building in Open; rebuilds every card so levels and prices
    /// reflect the finished research, then plays the completion effect at the preview model.
    /// </summary>
    protected void OnResearchDone()
    {
        SetAvaliableItens();

        ShowResearchCompleteParticle();
    }

    /// <summary>
    /// Completes the running research at once; reached only after finish-now is paid.
    /// </summary>
    protected void ConfirmeFinishNow()
    {
        ResearchCenter pResearching = GetResearchCenter();
        pResearching.FinishCurrentResearch();
    }

    /// <summary>
    /// Mode 1 callback for finish-now: cash is set from the server's new value before passed is
    /// checked, and a non-zero passed completes the research.
    /// </summary>
    protected void OnValidadeFinishNow(int passed, string action, string result, JsonObjectHelper resultJson)
    {
        int iSSOPaymentMode = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();

        if (iSSOPaymentMode == 1)
        {
            Hashtable hash = resultJson.GetHastable("result");
            int iNewCash = int.Parse(hash["new_value"].ToString());

            Player.GetInstance().GetData().SetCash(iNewCash);

            if (passed == 0)
            {
                return;
            }

            ConfirmeFinishNow();
        }
    }



    /// <summary>
    /// Main button handler. When idle with a card selected, it checks whether the player can pay
    /// the upgrade, then either pays and starts research or opens a resource purchase popup that
    /// calls this handler again. While research runs it acts as finish-now: it checks cash against
    /// the time-based cost, sends a speed-up request and, in modes 0 and 2, deducts cash and
    /// finishes immediately.
    /// </summary>
    public void OnClickResearchOrFinish()
    {
        ResearchCenter pResearching = GetResearchCenter();

        if ( pResearching == null )
        {
            return;
        }

        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);

        UnitData? lastLevelData;

        if (pResearching != null && !pResearching.IsResearching())
        {
            // With no card selected, the click plays its sound and nothing else happens.
            if (bIsItemSelected)
            {
                int iSSOPaymentMode = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();

                // The selected slot is used directly as a list index, which works because cards
                // were added in slot order.
                ResearchCenterPopupItem pItem = m_unitList.GetItem(iSelectedIdexPosition).gameObject.GetComponent<ResearchCenterPopupItem>();

                string sPurchaseType = "Research";
                EnemyType eEnemyType = (EnemyType)pItem.GetUnitID();
                int iEnemyLevel = pItem.GetUnitLevel();

                // Start Research
                lastLevelData = GameDataReader.GetResearchData(eEnemyType, iEnemyLevel);

                RESOURCE_TYPE eNeededResource;
                int iNeededAmount;

                // When this returns false it reports the missing resource and amount, which are
                // passed to the purchase popup.
                if (DorvenexUtility.PlayerMayPurchase(lastLevelData.Value, out eNeededResource, out iNeededAmount, 1f))
                {
                    // Mode 1 waits on OnConfirmPurchaseResponse, while mode 2 only pushes the
                    // purchase and falls through to the local charge below; in both the button
                    // stays disabled until a registration response with non-zero passed re-enables
                    // it.
                    if (iSSOPaymentMode == 1 || iSSOPaymentMode == 2)
                    {
                        SetFinishEnabled(false);

                        if (iSSOPaymentMode == 1)
                        {
                            WebServiceHandler.GetInstance().PurchaseItem(eEnemyType.ToString(), sPurchaseType, iEnemyLevel, OnConfirmPurchaseResponse);
                        }
                        else if (iSSOPaymentMode == 2)
                        {
                            WebServiceHandler.GetInstance().PushPurchase(eEnemyType.ToString(), sPurchaseType, iEnemyLevel);
                        }
                    }

                    // Modes 0 and 2 charge the local balances and start research without waiting
                    // for the server.
                    if (iSSOPaymentMode == 0 || iSSOPaymentMode == 2)
                    {
                        DorvenexUtility.PlayerBuyData(lastLevelData.Value);
                        ConfirmResearch();
                    }
                }
                else
                {
                    ResourcePurchasePopup pPurchasePopUp = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
                    
                    if(pPurchasePopUp != null)
                    {
                        // The popup gets this method as its follow-up, so the click is retried
                        // after resources are bought.
                        pPurchasePopUp.SetNeededResource(eNeededResource, iNeededAmount, OnClickResearchOrFinish, null);
                        pPurchasePopUp.SetPurpose(sPurchaseType);
                    }

                }
            }
        }
        else
        {
            // The finish-now cost comes from the remaining seconds converted to hard currency.
            lastLevelData = GameDataReader.GetResearchData(pResearching.GetResearchingEnemy(), SceneBuildingInfo.GetBotResearchData().GetBotLevel(pResearching.GetResearchingEnemy()));
            int iTotalSecs  = DorvenexUtility.TicksToSeconds(pResearching.GetResearchRemainingTime());
            int iHcCost     = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iTotalSecs);

            // Send Finish Now Analytics
            EventsHelper.OnFinishNowClicked();

            // Without enough cash only the shop confirmation appears.
            if (!Player.HasCash(iHcCost))
            {
                DorvenexUtility.ShowConfirmGoToShopping(iHcCost);
            }
            else
            {
                int iSSOPaymentMode = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();

                // Speed Up

                lastLevelData = GameDataReader.GetResearchData(pResearching.GetResearchingEnemy(), 0);

                int iSeconds = DorvenexUtility.TicksToSeconds(pResearching.GetResearchRemainingTime());

                // The speed-up request is sent in every mode; in mode 1, finishing waits for
                // OnValidadeFinishNow.
                WebServiceHandler.GetInstance().SpeedUp(iSeconds, OnValidadeFinishNow);

                if (iSSOPaymentMode == 0 || iSSOPaymentMode == 2)
                {
                    // Modes 0 and 2 deduct cash locally, log the spend and complete the research
                    // right away.
                    Player.GetInstance().GetData().RemoveCash(iHcCost);
                    AnalyticsEventsProxy.LogCrystalSpendSpeedUp("Research Center", iHcCost, "Research Unit " + pResearching.GetResearchingEnemy());
                    ConfirmeFinishNow();
                }
            }
        }
    }

    /// <summary>
    /// Returns the pooled cards, drops the widget references, destroys the separator, waypoint,
    /// preview camera and the pool's game object, then clears pListItens from the last slot down.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (pItemRef != null)
        {
            pItemRef.DespawnAll();
        }

        m_labelUnitLevel = null;
        m_labelUnitName = null;
        m_labelRemainingTime = null;
        m_labelRemainingTimeInfo = null;
        m_labelUpgradeOrFinish = null;
        m_labelTimeToResearch = null;
        m_labelUnitPrice = null;
        m_labelUpgradeToLevel = null;
        m_labelUpgradeText = null;
        m_labelErrorMessage = null;
        m_spritePortFrame = null;
        m_spriteTimeIcon = null;
        m_spriteErrorBackground = null;
        m_pDamagePerSecondBar = null;
        m_pDamageBar = null;
        m_pRangeBar = null;
        // The list is cleared before its reference is dropped.
        m_unitList.ClearList(true);
        m_unitList = null;
        m_BtnFinishResearch = null;
        Destroy(m_gSeparator);
        m_gSeparator = null;
        Destroy(m_tWaypointPoint);
        m_tWaypointPoint = null;
        Destroy(m_pCamera);
        m_pCamera = null;
        Destroy(pItemRef.gameObject);
        pItemRef = null;

        if (pListItens != null)
        {
            for (int i = (pListItens.Length - 1); i >= 0; i--)
            {
                pListItens[i] = null;
            }

            pListItens = null;
        }
    }

    /// <summary>
    /// Fits the preview camera to the frame sprite. The renderer bounds' top-left and bottom-right
    /// corners are projected to screen points, turned into a top-origin rect and flipped back to
    /// Unity's bottom-origin pixel rect. With screen height 600, top-left (100,500) and
    /// bottom-right (300,300), r is (100,100,200,200) and the camera rect becomes x 100, y 300, 200
    /// by 200.
    /// </summary>
    private void SetViewPort()
    {
        Rect a;
        a = new Rect();
        float newW = Screen.width, newH = Screen.height;

        Vector3 topLeft = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3(m_spritePortFrame.gameObject.GetComponent<Renderer>().bounds.min.x, m_spritePortFrame.gameObject.GetComponent<Renderer>().bounds.max.y, 0));
        Vector3 bottomRight = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3(m_spritePortFrame.gameObject.GetComponent<Renderer>().bounds.max.x, m_spritePortFrame.gameObject.GetComponent<Renderer>().bounds.min.y, 0));

        Rect r = new Rect(topLeft.x, Screen.height - topLeft.y, bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);

        a.x = r.x;
        a.y = newH - r.height - r.y;
       a.width = r.width;
       a.height = r.height;
        m_pCamera.pixelRect = a;
    }

    /// <summary>
    /// Replaces the preview model: old children are destroyed, a per-type position, scale and
    /// shadow offset chosen, the unit prefab loaded and instantiated, its physics switched off, and
    /// it is posed, layered and animated at the given level.
    /// </summary>
    private void InstantiateUnitViewPort(EnemyType eEnemyViewPort, int iLevel)
    {
        foreach (Transform child in m_tWaypointPoint)
        {
            Destroy(child.gameObject);
        }

        Vector3 vPosition = Vector3.zero, vScale = Vector3.zero, vOffset = Vector3.zero;

        // Defender types use the default position with smaller scales (8 and 6 instead of 14); two
        // other types get their own position, and only one of them a non-zero shadow offset.
        switch (eEnemyViewPort)
        {
            case EnemyType.ENEMY_DEFENDER_MINION: vPosition = new Vector3(-113.1296f, 31.22766f, -45f); vScale = 8.0f * Vector3.one; break;
            case EnemyType.ENEMY_DEFENDER_BOSS: vPosition = new Vector3(-113.1296f, 31.22766f, -45f); vScale = 6.0f * Vector3.one; break;
            case EnemyType.ENEMY_MOSQUITO: vPosition = new Vector3(-99f, 27f, -45f); vOffset = new Vector3(0, 0, 0); vScale = 14.0f * Vector3.one; break;
            case EnemyType.ENEMY_SCARAB: vPosition = new Vector3(-110f, 18f, -45f); vOffset = new Vector3(0, 1, 0); vScale = 13.0f * Vector3.one; break;
            default: vPosition = new Vector3(-113.1296f, 31.22766f, -45f); vScale = 14.0f * Vector3.one; break;
        }

        m_tWaypointPoint.localPosition = Vector3.zero;

        #region Unlit enemy unity adding hack
        string sPath = ResourceDefs.GetEnemyPrefabPath(eEnemyViewPort);

        GameObject pEnemyInstance = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.UnitiesPrefabs, sPath);

        BaseEnemy pBaseEnemy = UtilityScript.SafeInstantiateResource<BaseEnemy>(pEnemyInstance, false);

        // If the model cannot be created, the error is logged and the method returns before
        // m_tLatestSpawn and the researching effect are updated.
        if (pBaseEnemy == null)
        {
            Debug.LogError("Don't have enemy: " + eEnemyViewPort);
            return;
        }

        // Every collider in the model's hierarchy is destroyed so the preview takes no part in
        // collisions.
        Collider[] col_list = pBaseEnemy.GetComponentsInChildren<Collider>();

        for (int i = 0; i < col_list.Length; i++)
        {
            Destroy(col_list[i]);
        }

        // Only a child named PlaneShadow gets the offset, which is non-zero only for the scarab
        // type (1 on y).
        Transform shadow = pBaseEnemy.GetTransform().FindChild("PlaneShadow");
        if (shadow != null)
        {
            shadow.localPosition = vOffset;
        }

        pBaseEnemy.GetCollider().enabled = false;
        pBaseEnemy.GetComponent<Rigidbody>().detectCollisions = false;
        pBaseEnemy.GetTransform().localScale = vScale;
        // Parented before the local position is set, so that position is read relative to the
        // waypoint.
        pBaseEnemy.GetTransform().parent = m_tWaypointPoint;
        pBaseEnemy.GetTransform().localPosition = vPosition;
        pBaseEnemy.GetTransform().Rotate(27.3f, 148.3f, 351f);
        // Moves the model and all its children to the GUI layer.
        pBaseEnemy.gameObject.layer = LayerMask.NameToLayer("GUI");
        UtilityScript.ChangeLayersRecursively(pBaseEnemy.GetTransform(), "GUI");

        // The level is set before LoadLevelAnimations and the idle animation are applied.
        pBaseEnemy.m_iUnityLevel = (EncodedInt)iLevel;

        pBaseEnemy.LoadLevelAnimations();
        pBaseEnemy.SetAnimation(pBaseEnemy.GetIdleAnim());

        // Stored as the anchor for both effects; the researching effect is then placed or hidden
        // to match the building state.
        m_tLatestSpawn = pBaseEnemy.GetTransform();
        UpdateResearchingParticle();
        #endregion // Unlit enemy unity adding hack
    }

    /// <summary>
    /// Fades in the visible cards one after another. Input is locked and one frame end is awaited
    /// before the visible items are read. Every sprite of each card is set transparent and faded to
    /// full over 0.3 s, card i starting after (i + 1) × 0.1 s, so the third card starts at 0.3 s.
    /// Input is unlocked as soon as the fades are scheduled, not when they finish.
    /// </summary>
    private IEnumerator AnimateCards()
    {
        UIManager.instance.LockInput();
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < m_unitList.GetVisibleCount(); i++)
        {
            ResearchCenterPopupItem pItem = (ResearchCenterPopupItem)m_unitList.GetVisibleItem(i);

            IColorable[] vSprites = pItem.GetSprites();

            int iSprite = 0;
            while (iSprite < vSprites.Length)
            {
                // Null entries in a card's sprite array are skipped.
                if (vSprites[iSprite] != null)
                {
                    vSprites[iSprite].SetColorAlpha(0.0f);
                }

                ++iSprite;
            }

            float fDuration = 0.3f;
            float fDelay = (i + 1) * 0.1f;

            VelsaniaFade.DoAlpha(vSprites, EZAnimation.ANIM_MODE.To, 1.0f, EZAnimation.quadraticOut, fDuration, fDelay);
        }
        UIManager.instance.UnlockInput();
    }

	protected void SetInfoVisible(bool bVisible)
	{
		if( m_pInfoStuff != null )
		{
			m_pInfoStuff.SetActive(bVisible);
		}
	}

    /// <summary>
    /// Hides the whole info block; SetResearchUnitInfos shows it again.
    /// </summary>
    private void HideChildren()
    {
        SetInfoVisible(false);
    }

    /// <summary>
    /// Empties each bar together with its bonus part.
    /// </summary>
    private void ResetProgressBar()
    {
        this.m_pDamagePerSecondBar.SetProgressBarValue(0.0f, true);
        this.m_pDamagePerSecondBar.SetBonusBar(0.0f);

        this.m_pDamageBar.SetProgressBarValue(0.0f, true);
        this.m_pDamageBar.SetBonusBar(0.0f);

        this.m_pRangeBar.SetProgressBarValue(0.0f, true);
        this.m_pRangeBar.SetBonusBar(0.0f);

    }

    /// <summary>
    /// While the popup is open and research runs, the countdown label is rewritten every frame from
    /// the remaining time.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (IsOpen())
        {
            ResearchCenter pResearching = GetResearchCenter();

            if( pResearching != null && pResearching.IsResearching() )
            {
                m_labelRemainingTime.Text = DorvenexUtility.ToDateFormat(pResearching.GetResearchRemainingTime(), 2, true);
            }
        }
    }

    /// <summary>
    /// Shows a message banner with input locked: a 0.5 s fade in that runs during a 2 s wait, then
    /// a 0.5 s fade out and a 0.5 s wait before hiding and unlocking, about 2.5 s from start to
    /// unlock.
    /// </summary>
    private IEnumerator ShowError(string error)
    {
        UIManager.instance.LockInput();
        m_labelErrorMessage.gameObject.SetActive(true);
        m_spriteErrorBackground.gameObject.SetActive(true);
        m_labelErrorMessage.Text = error;

        IColorable[] vSprites = new IColorable[]
        {
            m_labelErrorMessage,
            m_spriteErrorBackground
        };


        VelsaniaFade.DoAlpha(vSprites, EZAnimation.ANIM_MODE.FromTo, 0.0f, 1.0f, EZAnimation.linear, 0.5f);

        yield return new WaitForSeconds(2.0f);

        VelsaniaFade.DoAlpha(vSprites, EZAnimation.ANIM_MODE.FromTo, 1.0f, 0.0f, EZAnimation.linear, 0.5f);
        yield return new WaitForSeconds(0.5f);

        m_labelErrorMessage.gameObject.SetActive(false);
        m_spriteErrorBackground.gameObject.SetActive(false);
        UIManager.instance.UnlockInput();
    }

    /// <summary>
    /// Locks the button: the message slot is lowered to y -27 at 0.75 scale in light red, the
    /// caption set to the locked text, the price replaced by a localised upper-case title and moved
    /// to x 0, the currency icon hidden and the button disabled.
    /// </summary>
    private void LockUpgrade()
    {
        m_labelRemainingTime.transform.localPosition = new Vector3(m_labelRemainingTime.transform.localPosition.x, -27.0f, m_labelRemainingTime.transform.localPosition.z);
        m_labelRemainingTime.SetCharacterScale(0.75f);
        m_labelRemainingTime.Color = new Color32(255, 141, 141, 255);
        m_labelUpgradeOrFinish.Text = Lokaki.GetText("Science_Center_Unit_Upgrade_Locked");
        m_labelUnitPrice.Text = Lokaki.GetText("500_title").ToUpper();
        m_labelUnitPrice.transform.localPosition = new Vector3(0, m_labelUnitPrice.transform.localPosition.y, m_labelUnitPrice.transform.localPosition.z);
        m_spriteOilIcon.gameObject.SetActive(false);
        SetFinishEnabled(false);
    }

    /// <summary>
    /// Switches the panel to finish-now mode; callers set the price text themselves afterwards.
    /// </summary>
    private void SetResearchGUIs()
    {
        // Change the Upgrade Button GUI into Finish 
        m_labelUpgradeOrFinish.Text = Lokaki.GetText("Science_Center_FinishButton_Text");
        // Change Info Text in the upgrade time progress bar
        m_labelRemainingTimeInfo.Text = Lokaki.GetText("Unit_Upgrade_TimeLeft_Top") + "\n "+Lokaki.GetText("free_help_label");
        // Change font format to the upgrade text
        m_labelRemainingTime.Color = new Color32(255, 255, 144, 255);
        m_labelRemainingTime.SetCharacterScale(1.25f);
        // Change position of the time until upgrade text
        m_labelRemainingTime.transform.localPosition = new Vector3(m_labelRemainingTime.transform.localPosition.x, 42, m_labelRemainingTime.transform.localPosition.z);

        // Move the Finish Button to the center
        m_BtnFinishResearch.transform.localPosition = new Vector3(m_BtnFinishResearch.GetTransform().localPosition.x, -15.8f, m_BtnFinishResearch.transform.localPosition.z);
        // Show the oil diamond in the middle of the button
        m_spriteOilIcon.gameObject.SetActive(true);

        // Change image in button
        SetFinishButtonIcon(RESOURCE_TYPE.Cash);

        CenterThePrice();
    }

    /// <summary>
    /// Removes the preview model and empties the bars, leaving their bonus parts untouched, unlike
    /// ResetProgressBar.
    /// </summary>
    private void ClearViewport()
    {
        foreach (Transform child in m_tWaypointPoint)
        {
            Destroy(child.gameObject);
        }

        this.m_pDamagePerSecondBar.SetProgressBarValue(0.0f, true);
        this.m_pDamageBar.SetProgressBarValue(0, true);
        this.m_pRangeBar.SetProgressBarValue(0, true);
    }

    /// <summary>
    /// Only the label's renderer is toggled; its object stays active.
    /// </summary>
    private void CanResearchMessage(bool bShow)
    {
        if (bShow)
        {
            m_labelNoResearch.renderer.enabled = true;
        }
        else
        {
            m_labelNoResearch.renderer.enabled = false;
        }
    }

    /// <summary>
    /// Centres the price with its icon on the left. The label goes to (0,0,-1), the icon to half
    /// the label width plus half its own width left of it, then the label moves right by half the
    /// icon width and the icon by a quarter. With a label width of 60 and an icon width of 20, the
    /// icon ends at x -35 and the label at x 10.
    /// </summary>
    private void CenterThePrice()
    {
        m_labelUnitPrice.GetTransform().localPosition = new Vector3(0, 0, -1);
        m_spriteOilIcon.GetTransform().localPosition  = new Vector3(m_labelUnitPrice.GetTransform().localPosition.x - (m_labelUnitPrice.TotalWidth / 2f) - (m_spriteOilIcon.width / 2f), m_labelUnitPrice.GetTransform().localPosition.y, m_labelUnitPrice.GetTransform().localPosition.z);

        m_labelUnitPrice.GetTransform().localPosition += new Vector3(m_spriteOilIcon.width/2, 0, 0);
        m_spriteOilIcon.GetTransform().localPosition  += new Vector3(m_spriteOilIcon.width/4,0,0);
    }

    /// <summary>
    /// Used at Start: sets the cash icon when research is already running, otherwise leaves the
    /// icon as it is.
    /// </summary>
    private void UpdatePriceIcon()
    {
        ResearchCenter pResearching = GetResearchCenter();

        if (pResearching != null && pResearching.IsResearching())
        {
            SetFinishButtonIcon(RESOURCE_TYPE.Cash);
        }
    }

    private int FindMaxResearchLevel(EnemyType type)
    {
        return GameDataReader.GetResearchMaxLevel(type);
    }

    /// <summary>
    /// Orders cards by the enemy-type list: for each type in turn, the first card of that type is
    /// taken. Later duplicates and cards of types not in that list are dropped.
    /// </summary>
    private List<ResearchCenterPopupItem> SortUnities(List<ResearchCenterPopupItem> lUnitiesList)
    {
        List<ResearchCenterPopupItem> lSortedList = new List<ResearchCenterPopupItem>();

        EnemyType[] pList = DorvenexUtility.GetEnemyTypesList();

        for (int i = 0; i < pList.Length; i++)
        {
            for (int j = 0; j < lUnitiesList.Count; j++)
            {
                if (lUnitiesList[j].GetUnityType() == pList[i])
                {
                    lSortedList.Add(lUnitiesList[j]);
                    break;
                }
            }
        }

        return lSortedList;
    }

    /// <summary>
    /// Returns the highest-level research-center building if it is a ResearchCenter, and null when
    /// the buildings manager has no instance or the building is another type; callers fetch it
    /// again each time instead of caching it.
    /// </summary>
    protected ResearchCenter GetResearchCenter()
    {
        if (BuildingsInfoManager.HasInstance())
        {
            BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetHighestLevelBuilding(BUILDING_TYPE.ResearchCenter);

            if (pBuilding is ResearchCenter)
            {
                return (ResearchCenter)pBuilding;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates one card per defender type in the slots after the enemy types, filled like the enemy
    /// cards, including the MAXIMUM case when no research data exists for the current level.
    /// </summary>
    protected void AddDefenders()
    {
        for (int i = 0; i < DorvenexUtility.GetDefensorTypesList().Length; i++)
        {
            EnemyType unityType = DorvenexUtility.GetDefensorTypesList()[i];
            int iEnemyTypeLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(unityType);
            UnitData? pData     = GameDataReader.GetResearchData(unityType, iEnemyTypeLevel);
            // The enemy-type count offsets every defender slot and list position.
            EnemyType[] enemyCount = DorvenexUtility.GetEnemyTypesList();

            pListItens[i + enemyCount.Length] = pItemRef.Spawn<ResearchCenterPopupItem>();

            ResearchCenterPopupItem p = pListItens[i + enemyCount.Length];
            
            p.SetLevel(iEnemyTypeLevel, DorvenexUtility.ToLevelFormat(iEnemyTypeLevel));
            p.SetUnitName(DorvenexUtility.EnemyTypeToString(unityType));
            p.SetButtonColor(DorvenexUtility.GetGambEnemyCardColor(unityType));
            p.SetUnitImage(unityType);
            p.SetUnitID((int)unityType);
            p.SetListPosition(i + enemyCount.Length);

            if (pData != null)
            {
                int iValue;
                RESOURCE_TYPE eResourceType;
                DorvenexUtility.GetDataPrice(out iValue, out eResourceType, pData.Value, 1.0f);

                p.SetPriceResourceIcon(eResourceType);
                p.SetTimeToResearch(DorvenexUtility.ToDateFormat(pData.Value.GetBuildTimeInTicks()));
                p.SetPriceToResearch(UtilityScript.ThousandFormat(iValue));
            }
            else
            {
                p.SetPriceResourceIcon(RESOURCE_TYPE.Undefined);
                p.SetTimeToResearch(string.Empty);
                p.SetPriceToResearch(Lokaki.GetText("MAXIMUM"));
                p.m_labelUpgradeText.GetTransform().localScale = Vector3.zero;
                p.m_spriteTimeIcon.GetTransform().localScale = Vector3.zero;
            }

            m_unitList.AddItem(p);
        }
    }

    /// <summary>
    /// Enables or disables the button and recolors it to match; does nothing when the button
    /// reference is null.
    /// </summary>
    protected void SetFinishEnabled( bool bEnable )
    {
        if( m_BtnFinishResearch != null )
        {
            this.m_BtnFinishResearch.SetControlEnabled(bEnable);
            DorvenexUtility.SetButtonColor(this.m_BtnFinishResearch, bEnable);
        }
    }

    /// <summary>
    /// Maps a resource to the icon's toggle state: Nano 0, Cash 1, Thorium 2, anything else 0.
    /// </summary>
    protected void SetFinishButtonIcon(RESOURCE_TYPE eResource)
    {
        if (m_spriteOilIcon != null)
        {
            int toggleState = 0;
			
            switch(eResource)
            {
                case RESOURCE_TYPE.Nano:
                    toggleState = 0;
                    break;
                case RESOURCE_TYPE.Thorium:
                    toggleState = 2;
                    break;
                case RESOURCE_TYPE.Cash:
                    toggleState = 1;
                    break;
                default:
                    toggleState = 0;
                    break;
            }

            m_spriteOilIcon.SetToggleState(toggleState);
        }
    }

    /// <summary>
    /// Showing spawns the effect only when none is held, then parents it to the popup and places it
    /// at the latest preview model plus the offset. Hiding despawns it and clears the reference, so
    /// the next show spawns a new one.
    /// </summary>
    public void SetResearchingParticleVisible(bool bVisible, bool bForceDespawn = false)
    {
        if( string.IsNullOrEmpty(ResearchCenterPopup.FX_RESEARCHING) )
        {
            return;
        } 

        if( bVisible )
        {
            if( m_pParticleResearching == null )
            {
                SpawnPool pPool = DorvenexPools.GetPoolParticle(ResearchCenterPopup.FX_RESEARCHING, 0, 0);
                if( pPool != null )
                {
                    m_pParticleResearching = pPool.Spawn<ParticlePoolObject>();
                }
            }

            if( m_pParticleResearching != null )
            {
                m_pParticleResearching.GetTransform().parent = this.transform;
                // Relies on m_tLatestSpawn having been set by InstantiateUnitViewPort.
                m_pParticleResearching.GetTransform().position = m_tLatestSpawn.position + FX_RESEARCHING_OFFSET;
            }
        }
        else
        { 
            if( m_pParticleResearching != null )
            {
                m_pParticleResearching.Despawn(bForceDespawn);

                m_pParticleResearching = null;
            }
        }
    }

    /// <summary>
    /// Keeps the researching effect in step with the building's state, hiding it without forcing
    /// the despawn; the ResearchCenter from GetResearchCenter is held as a ResearchBase here.
    /// </summary>
    public void UpdateResearchingParticle()
    {
        ResearchBase pCenter = GetResearchCenter();

        if( pCenter != null && pCenter.IsResearching() )
        {
            SetResearchingParticleVisible(true, false);
        }
        else
        {
            SetResearchingParticleVisible(false, false);
        }
    }

    /// <summary>
    /// Spawns a completion effect at the preview model's position with z lowered by 50. Nothing
    /// happens when the effect name is null or empty or no model has been placed yet. The spawned
    /// effect is not kept in a field.
    /// </summary>
    public void ShowResearchCompleteParticle()
    {
        if( string.IsNullOrEmpty(ResearchCenterPopup.FX_RESEARCH_COMPLETE) )
        {
            return;
        } 

        if( m_tLatestSpawn == null )
        {
            return;
        }

        SpawnPool pPool = DorvenexPools.GetPoolParticle(ResearchCenterPopup.FX_RESEARCH_COMPLETE, 1, 1);
        if( pPool != null )
        {
            ParticlePoolObject pParticle = pPool.Spawn<ParticlePoolObject>();

            if( pParticle != null )
            {
                Vector3 pos = m_tLatestSpawn.position;
                pos.z += -50f;

                pParticle.GetTransform().position = pos;
            }
        }

    }
}

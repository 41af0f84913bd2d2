/*
 * Runs the production popup for one defender factory building. It lists every defender type with
 * its price or its research lock, shows the training queue, and fills in bunker, overall and
 * production-limit readouts. Open binds the popup to the selected building, collects the ready
 * factories for arrow navigation, and rebuilds the cards and the queue. Update then polls two
 * timing checkers to refresh the countdowns and the paused or running state. Switching factories
 * first sends the old factory's tasks to the server and pauses polling; the transition callback
 * rebuilds everything and resumes polling. Finishing early computes a cash price, asks for
 * confirmation, then charges it and completes the training.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DefendersFactoryPopup : DorvenexResourcesPopup
{
    /// <summary>
    /// Picks which widget groups are visible; SetFactoryState maps each value to its group.
    /// </summary>
    public enum STATES
    {
        IN_PRODUCTION,
        NOT_IN_PRODUCTION,
        PRODUCTION_PAUSED
    }

    // Stuff that doesn't change
    [SerializeField] protected UIScrollList     m_scrollAvailableDefenders;
    [SerializeField] protected UIScrollList     m_scrollInWaitingList;
    [SerializeField] protected UIButton         m_btnFinishNowButton;

    [SerializeField] protected GameObject       m_gMessageError;
    [SerializeField] protected UITiledSprite    m_errorMessageBackground;
    [SerializeField] protected SpriteText       m_lblMessageError;

    /// <summary>
    /// These objects are all shown or hidden together, and the not-in-production label always takes
    /// the opposite visibility.
    /// </summary>
    [SerializeField] protected GameObject[]     m_lInProductionObjects;
    [SerializeField] protected SpriteText       m_lblNotInProductionMessage;

    [SerializeField] protected UnitsProgressBar m_pBunkerProgressBar;
    [SerializeField] protected SpriteText       m_lblBunkerProgress;

    [SerializeField] protected UnitsProgressBar m_pOverallProgressBar;
    [SerializeField] protected SpriteText       m_lblOverallProgress;

    [SerializeField] protected SpriteText       m_lblProductionLimit;

    [SerializeField] protected GameObject       m_gFinishNowObjects;
    [SerializeField] protected GameObject       m_gProductionPausedObjects;
    [SerializeField] protected GameObject       m_gInProductionSpot;

    [SerializeField] protected SpriteText       m_lblTotalRemainingTime;
    [SerializeField] protected SpriteText       m_lblSpeedUpPrice;
    [SerializeField] protected UIContainer      m_pSpeedUpPriceAligner;

    [SerializeField] protected UIButton			m_btnNavigationLeftArrow;
	[SerializeField] protected UIButton			m_btnNavigationRightArrow;

    /// <summary>
    /// The full-size pool feeds the available-defender cards, and the mini pool feeds the
    /// queued-training items.
    /// </summary>
    protected ManagedSpawnPool                  m_pDefenderItemSpawner;
    protected ManagedSpawnPool                  m_pDefenderItemSpawnerMini;

    //Clan
    private ManagedSpawnPool                  m_pItemRefClan;

    /// <summary>
    /// Holds all three pools so that ClearLists can loop over them. An entry stays null when
    /// CreateOrGetPool could not load its prefab, so the loops check each one.
    /// </summary>
    private ManagedSpawnPool[]                  m_vItemRefs;
    // Stuff that changes

    protected STATES                            m_eCurrentState;
    /// <summary>
    /// Guards ShowError so a second call returns at once while a message is already fading.
    /// </summary>
    protected bool                              m_bShowingErrorMessage;

    // Not Serialization stuff
    protected DefensorFactory                   m_pDefensorFactory;

    protected List<BaseBuilding>                m_lAvailableDefenderFactories;
	
	/// <summary>
	/// This is the head of the training queue. It is parented to m_gInProductionSpot rather than
	/// added to a scroll list, so ClearInProductionList must destroy it on its own.
	/// </summary>
	protected TrainPopupItem                    m_pCurrentInProduction;

    //Timing Check
    protected VelsaniaTimingChecker                  m_pTrainingAllTimeChecker;
    protected VelsaniaTimingChecker                  m_pTrainingStatusChecker;
    /// <summary>
    /// Update skips both timed refreshes while this is false. The flag is cleared while the popup
    /// switches factories and set again once the lists are rebuilt.
    /// </summary>
    protected bool                              m_bIsTimingCheckersOn;

    //Finish Now (speedup)
    protected ArmyData.ArmyInfo[]               m_vFinishNowDefenders;

    protected override void Awake()
    {
        base.Awake();
        // When the server definitions are loaded and defender donation is off, CreateCardClan adds
        // no clan card, and the scroll list's viewable width is set to a fixed 148 here.
        if (WebServiceHandler.GetInstance().m_ServerDefs != null && !WebServiceHandler.GetInstance().m_ServerDefs.IsDonationDefenderEnabled())
        {
            m_scrollAvailableDefenders.viewableArea.x = 148; 
        }

        // The first checker drives the remaining-time labels and the second drives the paused or
        // running state, each with its own delay rate.
        m_pTrainingAllTimeChecker = new VelsaniaTimingChecker(10);
        m_pTrainingAllTimeChecker.SetDelayRate(0.05f);
        m_pTrainingStatusChecker = new VelsaniaTimingChecker(10);
        m_pTrainingStatusChecker.SetDelayRate(0.25f);
        SetTimingCheckersOn(true);

        m_bShowingErrorMessage = false;
        m_lAvailableDefenderFactories = new List<BaseBuilding>();

        // The pools must exist before Open runs, because ClearLists reads m_vItemRefs without a
        // null check.
        SetDefenderItemSpawner();

        DorvenexUtility.SetButtonColor(m_btnFinishNowButton, true);
    }

    public override void Open()
    {
        base.Open();

        // Removes cards and queue items left over from the previous time the popup was open.
        ClearLists();
        ClearInProductionList();

        // The selected building is cast to DefensorFactory, so it must be one or the cast throws.
        SetSelectedFactory(ManagementInputReceiver.GetInstance().GetSelectedBuilding());
        // This runs after SetSelectedFactory because the arrow visibility looks up
        // m_pDefensorFactory in the new list.
        SetAvaiableFactories();
        // SetFactoryState acts only on a change. The field starts as IN_PRODUCTION, the first enum
        // value, so the first open does hide the production widgets; RefreshTrainingDefenders then
        // sets the real state.
        SetFactoryState(STATES.NOT_IN_PRODUCTION);
        // The clan card is added to the scroll list before the defender cards.
        CreateCardClan();
        ShowAvailableDefenders();
        RefreshTrainingDefenders();
    }

    public UIScrollList GetAvailableDefendersScrollList()
    {
        return m_scrollAvailableDefenders;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnWake()
    {
        base.OnWake();
    }

    protected override void AfterWake()
    {
        base.AfterWake();
    }

    protected override void OnClose()
    {
        base.OnClose();

        // The current factory's pending tasks go to the server before the popup's items are
        // released.
        m_pDefensorFactory.SendTasksToServer();
        ClearLists();
    }

    protected override void OnSleep()
    {
        base.OnSleep();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_pTrainingAllTimeChecker = null;
        m_pTrainingStatusChecker = null;
        m_lAvailableDefenderFactories = null;
        // ClearLists still works after the fields above are nulled, because it only uses the pools
        // and the scroll lists.
        ClearLists();
    }

    protected override void Update()
    {
        base.Update();

        // Each refresh runs only while the flag is on and its own checker's MayEndFrame returns
        // true, so the two refreshes are throttled independently.
        if (IsTimingCheckersRunning())
        {
            if (m_pTrainingAllTimeChecker != null)
            {
                if (m_pTrainingAllTimeChecker.MayEndFrame())
                {
                    UpdateTrainAllRemainingTime();
                }
            }

            if (m_pTrainingStatusChecker != null)
            {
                if (m_pTrainingStatusChecker.MayEndFrame())
                {
                    UpdateTrainingState();
                }
            }
        }
    }

    protected void SetTimingCheckersOn(bool bOn)
    {
        m_bIsTimingCheckersOn = bOn;
    }

    protected bool IsTimingCheckersRunning()
    {
        return m_bIsTimingCheckersOn;
    }

    protected void UpdateTrainAllRemainingTime()
    {
        // Nothing happens when the factory is not training. The total time goes to the summary
        // label, and the time left on task 0 is written into the head item's price field as its
        // countdown.
        if (m_pDefensorFactory.IsTraining())
        {
            long lTrainingAllRemainingTime = m_pDefensorFactory.GetRemainingTimeToCreateAll();
            long lTrainingOneRemainingTime = m_pDefensorFactory.GetRemainingTimeToCreateTask(0);

            // Converts the tick count to a date string, keeps two of its time groups and spaces
            // them out.
            m_lblTotalRemainingTime.Text = DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(lTrainingAllRemainingTime, false), 2));

            if (m_pCurrentInProduction != null)
            {
                m_pCurrentInProduction.SetPrice(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(lTrainingOneRemainingTime, false), 2));
            }
        }
    }

    protected void UpdateTrainingState()
    {
        // Only the paused and running cases are handled here. The switch to NOT_IN_PRODUCTION
        // happens in RefreshTrainingDefenders.
        if (m_pDefensorFactory.IsTraining())
        {
            if (!m_pDefensorFactory.GetTrainingTask().IsRunning())
            {
                SetFactoryState(STATES.PRODUCTION_PAUSED);
            }
            else
            {
                SetFactoryState(STATES.IN_PRODUCTION);
                // The speed-up price is recalculated only while training is running; the paused
                // state keeps the finish-now group hidden anyway.
                UpdateSpeedUpPrice();
            }
        }
    }

    protected void SetSelectedFactory(BaseBuilding pBuilding)
    {
        m_pDefensorFactory = (DefensorFactory)pBuilding;
    }

    protected void SetAvaiableFactories()
    {
        // The list is rebuilt on every open, keeping only factories that are READY and not
        // upgrading, in the order the manager returns them.
        EncodedList<BaseBuilding> pDefenderFactories = BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[]{BUILDING_TYPE.DefensorFactory});

        if (pDefenderFactories == null)
            return;

        if (m_lAvailableDefenderFactories == null)
        {
            m_lAvailableDefenderFactories = new List<BaseBuilding>();
        }

        m_lAvailableDefenderFactories.Clear();

        for (int i = 0; i < pDefenderFactories.Count; ++i)
        {
            if (pDefenderFactories[i].GetBuildingState() == BuildingState.READY && !pDefenderFactories[i].IsUpgrading())
            {
                m_lAvailableDefenderFactories.Add(pDefenderFactories[i]);
            }
        }

        // Arrows appear only when there is somewhere to switch to, meaning at least two usable
        // factories.
        if (m_lAvailableDefenderFactories.Count > 1)
        {
            EnableNavigationArrow();
        }
        else
        {
            DisableNavigationArrow();
        }
    }
	
	protected void EnableNavigationArrow()
	{
		m_btnNavigationLeftArrow.gameObject.SetActive(true);
		m_btnNavigationRightArrow.gameObject.SetActive(true);
		
		// Enabling both arrows is immediately narrowed to the correct pair for the current
		// position.
		UpdateNavigationArrowsVisibility();
	}
	
	protected void DisableNavigationArrow()
	{
		m_btnNavigationLeftArrow.gameObject.SetActive(false);
		m_btnNavigationRightArrow.gameObject.SetActive(false);
	}
	
	protected void UpdateNavigationArrowsVisibility()
	{
        // IndexOf returns -1 when the bound factory is not in the filtered list, for example while
        // it upgrades, and that case falls into the first-position branch below. For a list of
        // three: index 2 hides the right arrow, index 0 hides the left arrow, and index 1 shows
        // both.
        int indexSelected = m_lAvailableDefenderFactories.IndexOf(m_pDefensorFactory);

        if (indexSelected >= m_lAvailableDefenderFactories.Count - 1)
		{
            indexSelected = m_lAvailableDefenderFactories.Count - 1;
			
			m_btnNavigationRightArrow.gameObject.SetActive(false);
			m_btnNavigationLeftArrow.gameObject.SetActive(true);
            return;
		}
		
        if (indexSelected <= 0)
		{
            indexSelected = 0;
			
			m_btnNavigationRightArrow.gameObject.SetActive(true);
			m_btnNavigationLeftArrow.gameObject.SetActive(false);
            return;
		}
		
		m_btnNavigationRightArrow.gameObject.SetActive(true);
		m_btnNavigationLeftArrow.gameObject.SetActive(true);
	}

    protected void OnClickNextFactory()
    {
        int indexSelected = m_lAvailableDefenderFactories.IndexOf(m_pDefensorFactory);

        indexSelected++;

        // The click sound plays even when already at the last factory, where the call does nothing
        // else.
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        if (indexSelected < m_lAvailableDefenderFactories.Count)
        {
            // The order matters. The old factory's tasks are sent before the selection changes,
            // polling stops before the factory swap, and the popup is rebuilt only in the
            // transition's completion callback.
            m_pDefensorFactory.SendTasksToServer();
            ManagementInputReceiver.GetInstance().SetSelectedBuilding(m_lAvailableDefenderFactories[indexSelected]);
            SetTimingCheckersOn(false);
            SetSelectedFactory(m_lAvailableDefenderFactories[indexSelected]);

            DoTransitionAnimation(TRANSITION_DIRECTION.LEFT, UpdateCurrentFactory);
        }
    }

    protected void OnClickPreviousFactory()
    {
        int indexSelected = m_lAvailableDefenderFactories.IndexOf(m_pDefensorFactory);

        indexSelected--;

        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        if (indexSelected >= 0)
        {
            m_pDefensorFactory.SendTasksToServer();
            ManagementInputReceiver.GetInstance().SetSelectedBuilding(m_lAvailableDefenderFactories[indexSelected]);
            SetTimingCheckersOn(false);
            SetSelectedFactory(m_lAvailableDefenderFactories[indexSelected]);

            DoTransitionAnimation(TRANSITION_DIRECTION.RIGHT, UpdateCurrentFactory);
        }
    }

    protected void UpdateCurrentFactory()
    {
        // Rebuilds the popup for the newly bound factory. Polling is turned back on only after the
        // lists and labels are rebuilt.
        HideErrorMessage();
        ClearLists();
        CreateCardClan();
        ShowAvailableDefenders();
        RefreshTrainingDefenders();
        UpdateNavigationArrowsVisibility();
        SetTimingCheckersOn(true);
    }

    protected void ShowAvailableDefenders()
    {
		EnemyType[] aDefensorTypes = DorvenexUtility.GetDefensorTypesList();
		
		for (int i = 0; i < aDefensorTypes.Length; i++)
		{
	        EnemyType eType = aDefensorTypes[i];
	        // Each type is shown at the player's researched level, and the unit data is read for
	        // that type and level.
	        int iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(aDefensorTypes[i]);
	        UnitData? vUnitData = GameDataReader.GetEnemyData(eType, iLevel);

            if (m_pDefenderItemSpawner == null)
            {
                SetDefenderItemSpawner();
            }

            // The card is spawned from the full-size pool, which is recreated lazily if it is
            // missing.
            TrainPopupItem pItem = m_pDefenderItemSpawner.Spawn<TrainPopupItem>(null, null, null);

            pItem.SetLevel(DorvenexUtility.ToLevelFormat(iLevel));
	        pItem.SetItemID((int)eType);
            pItem.SetArrayPos(i);
	        pItem.SetUnitName(DorvenexUtility.EnemyTypeToString(eType));
	        pItem.SetPriceResourceIcon(RESOURCE_TYPE.Thorium);
            // The current count is the number of this type already stored in this factory.
            pItem.SetCurrentCapacity(m_pDefensorFactory.GetAvailableArmyData().GetAmountByType(eType));

            if (vUnitData != null)
            {
                // A card is locked when the factory's level is below the unit's required research
                // level. It then shows the requirement text, the "in_training" text as its price,
                // the ENEMY_NAE card colour and an image flagged false. Unlocked cards show the
                // thorium price, the build time and the type's own colour.
                if (m_pDefensorFactory.GetLevel() < vUnitData.Value.GetRequiredResearchLevel())
                {
                    pItem.SetDisableText(Lokaki.GetText("training_amount_[level]_or_higher").Replace("<Level>", DorvenexUtility.ToLevelFormat(vUnitData.Value.GetRequiredResearchLevel())));
                    pItem.SetPrice(Lokaki.GetText("in_training").ToUpper());
                    pItem.transform.localPosition = Vector3.zero;
                    pItem.SetUnitColor(DorvenexUtility.GetGambEnemyCardColor(EnemyType.ENEMY_NAE));
                    pItem.SetUnitImage(eType, false);
                }
                else
                {
                    pItem.SetPrice(UtilityScript.ThousandFormat(vUnitData.Value.GetPriceThorium()));

                    pItem.CenterPricePosition();

                    pItem.SetTrainingTime(DorvenexUtility.ToDateFormat(vUnitData.Value.GetBuildTimeInTicks()));

                    pItem.SetUnitColor(DorvenexUtility.GetGambEnemyCardColor(eType));

                    pItem.SetUnitImage(eType, true);
                }
            }

            // Cards whose unit data is missing are still added, carrying only the basic fields set
            // above.
            m_scrollAvailableDefenders.AddItem(pItem);
		}
    }

    protected void SetDefenderItemSpawner()
    {
        // Each pool is looked up under the given name plus "Pool", for example
        // "TrainPopupItemPool".
        m_pDefenderItemSpawner = CreateOrGetPool("TrainPopupItem");
        m_pDefenderItemSpawnerMini = CreateOrGetPool("TrainPopupItemMini");
        m_pItemRefClan = CreateOrGetPool("TrainPopupItemClan");

        //add all references to this array here
        m_vItemRefs = new ManagedSpawnPool[3] { m_pDefenderItemSpawner, m_pDefenderItemSpawnerMini, m_pItemRefClan };
    }

    public void SetFactoryState(STATES eState)
    {
        // Repeated calls with the same state do nothing, so the status checker can call this on
        // every tick at little cost. Paused shows the paused group and hides the finish-now group;
        // in production does the reverse.
        if (m_eCurrentState != eState)
        {
            m_eCurrentState = eState;

            if (m_eCurrentState == STATES.NOT_IN_PRODUCTION)
            {
                SetInProductionObjectsVisible(false);
            }
            else if (m_eCurrentState == STATES.PRODUCTION_PAUSED)
            {
                SetInProductionObjectsVisible(true);
                m_gFinishNowObjects.SetActive(false);
                m_gProductionPausedObjects.SetActive(true);
            }
            else if (m_eCurrentState == STATES.IN_PRODUCTION)
            {
                SetInProductionObjectsVisible(true);
                m_gFinishNowObjects.SetActive(true);
                m_gProductionPausedObjects.SetActive(false);
            }
        }
    }

    protected void SetInProductionObjectsVisible(bool bVisible)
    {
        for (int i = 0; i < m_lInProductionObjects.Length; i++)
        {
            m_lInProductionObjects[i].SetActive(bVisible);
        }

        m_lblNotInProductionMessage.gameObject.SetActive(!bVisible);
    }

    protected void UpdateThisBunkerState()
    {
        // This bunker's fill is its stored army space over its capacity; for example 30 of 40
        // gives a bar value of 0.75.
        int iCapacity = m_pDefensorFactory.GetContentCapacity();
        int iTrainedDefenders = m_pDefensorFactory.GetAvailableArmyData().GetTotalSpace();

        m_lblBunkerProgress.Text = Lokaki.GetText("bunker_progress").Replace("<Value>", UtilityScript.ThousandFormat(iTrainedDefenders)).Replace("<MaxValue>", UtilityScript.ThousandFormat(iCapacity));
        m_pBunkerProgressBar.Value = (float)iTrainedDefenders / (float)iCapacity;
    }

    protected void UpdateOverallState()
    {
        // Same readout as the bunker's, but totalled over all defender buildings through
        // BuildingsInfoManager.
        int iMaxCapacity = BuildingsInfoManager.GetInstance().GetMaxDefensorCapacity();
        int totalTrained = BuildingsInfoManager.GetInstance().GetTotalSpaceDefensor(ARMY_TYPE.Default);

        m_lblOverallProgress.Text = Lokaki.GetText("overall_defenders_progress").Replace("<Value>", UtilityScript.ThousandFormat(totalTrained)).Replace("<MaxValue>", UtilityScript.ThousandFormat(iMaxCapacity));
        m_pOverallProgressBar.Value = (float)totalTrained / (float)iMaxCapacity;
    }

    protected void UpdateProductionLineState()
    {
        m_lblProductionLimit.Text = Lokaki.GetText("defending_amount_[value]_of_[limit]")
            .Replace("<Value>", DorvenexUtility.ToHealthFormat(m_pDefensorFactory.GetTrainingAmount()))
            .Replace("<MaxValue>", DorvenexUtility.ToHealthFormat(m_pDefensorFactory.GetCapacity()));
    }

    protected void UpdateAmountOfEachDefenders()
    {
        if (m_scrollAvailableDefenders != null)
        {
            // Refreshes only the stored counts on existing cards; any item that is not a
            // TrainPopupItem is skipped.
            for (int i = 0; i < m_scrollAvailableDefenders.Count; i++)
            {
                if (m_scrollAvailableDefenders.GetItem(i) is TrainPopupItem)
                {
                    TrainPopupItem pItem = (TrainPopupItem)m_scrollAvailableDefenders.GetItem(i);
                    pItem.SetCurrentCapacity(m_pDefensorFactory.GetAvailableArmyData().GetAmountByType(pItem.GetEnemyType()));
                }
            }
        }
    }

    protected void ClearLists(bool bDestroy = true, bool bWithGamb = false)
    {
        // Everything is despawned from the pools first, then the scroll lists are emptied, and
        // only then are the pools cleared. With bDestroy true the scroll lists destroy their items
        // and Clear receives false.
        for (int i = 0; i < m_vItemRefs.Length; i++)
        {
            if (m_vItemRefs[i] != null)
            {
                m_vItemRefs[i].DespawnAll();
            }
        }
        
        m_scrollAvailableDefenders.ClearList(bDestroy);
        m_scrollInWaitingList.ClearList(bDestroy);

        for (int i = 0; i < m_vItemRefs.Length; i++)
        {
            if (m_vItemRefs[i] != null)
            {
                m_vItemRefs[i].Clear(!bDestroy);
            }
        }
    }

    protected void ClearInProductionList()
    {
        if (m_pCurrentInProduction != null)
        {
            // The head item is destroyed outright rather than despawned, while the waiting list is
            // emptied with destruction on.
            Destroy(m_pCurrentInProduction.gameObject);
            m_pCurrentInProduction = null;
        }
        
        m_scrollInWaitingList.ClearList(true);
    }

    protected int CalculateSpeedUpPrice(ArmyData.ArmyInfo[] vTrainingDefendersInfo)
    {
        int cashPrice = 0;

        int iTotalTimeToTrain = 0;
       
        // Sums build time times count over every entry and converts the total to hard currency
        // through the server definitions. For example, entries of 30×4 and 60×2 give 240, which
        // becomes ConvertTimeToHC(240). A null array gives 0, and entries without unit data add
        // nothing.
        if (vTrainingDefendersInfo != null)
        {
            for (int i = 0; i < vTrainingDefendersInfo.Length; i++)
            {
                ArmyData.ArmyInfo pTrainingInfo = vTrainingDefendersInfo[i];

                UnitData? vUnitData = GameDataReader.GetEnemyData(pTrainingInfo.m_eUnitType, (int)pTrainingInfo.m_iLevel);
                if (vUnitData != null)
                {
                    iTotalTimeToTrain += vUnitData.Value.GetBuildTime() * (int)pTrainingInfo.m_iCount;
                }
            }

            cashPrice = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iTotalTimeToTrain); ;
        }

        return cashPrice;
    }

    protected void UpdateSpeedUpPrice()
    {
        int cashPrice = CalculateSpeedUpPrice(m_pDefensorFactory.GetTrainingArmyInfoArray());

        m_lblSpeedUpPrice.Text = UtilityScript.ThousandFormat(cashPrice);

        // The finish-now button is usable only for a positive price and when the factory reports
        // space to create.
        if (cashPrice > 0 && m_pDefensorFactory.HasSpaceToCreate())
        {
            SetFinishEnabled(true);
        }
        else
        {
            SetFinishEnabled(false);
        }

        m_pSpeedUpPriceAligner.UpdatePosition();
    }

    protected void OnClickFinishNow()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        
        if (m_pDefensorFactory.IsTraining())
        {
            int cashPrice = 0;
            int iTotalUnities = 0;
            bool bAlreadyTrained;

            // CalcFinishAll returns the defenders to finish and reports whether they are already
            // trained. An empty result does nothing; already-trained defenders finish without a
            // confirmation popup.
            m_vFinishNowDefenders = m_pDefensorFactory.CalcFinishAll(out bAlreadyTrained);
            if (m_vFinishNowDefenders.Length > 0)
            {
                if (bAlreadyTrained == false)
                {
                    cashPrice = CalculateSpeedUpPrice(m_vFinishNowDefenders);
                    iTotalUnities = DorvenexUtility.GetTotalUnitiesFrom(m_vFinishNowDefenders);

                    ShowConfirmSpeedUpPopup(iTotalUnities, cashPrice);
                }
                else
                {
                    FinishNow();
                }
            }
        }
    }

    protected void ShowConfirmSpeedUpPopup(int iUnitAmount, int iCashPrice)
    {
        RESOURCE_TYPE eRes = RESOURCE_TYPE.Cash;

        Color resourceColor = DorvenexUtility.GetResourceColor(eRes);

        // Each inserted value is wrapped in a colour prefix followed by the "[#]" marker. The unit
        // count uses light yellow, and the price and resource name use the cash colour.
        string confirmationMsg = Lokaki.GetText("answer_confirmation_speedup_training")
        .Replace("<UnitAmount>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormat(iUnitAmount) + "[#]")
        .Replace("<PriceAmount>", resourceColor + UtilityScript.ThousandFormat(iCashPrice) + "[#]")
        .Replace("<ResourceType>", resourceColor + DorvenexUtility.ResourceTypeToString(eRes) + "[#]");

        GenericPopup pPopup = GenericPopup.Spawn();

        if (pPopup != null)
        {
            // FinishNow is the confirm callback; cancel passes null.
            pPopup.ShowYesCancel(Lokaki.GetText("request_for_speedup"), confirmationMsg, FinishNow, null, string.Empty, string.Empty, 0.0f);
        }
    }

    protected void FinishNow()
    {
        if (m_vFinishNowDefenders != null)
        {
            // The price is recalculated from the cached array rather than passed in from the
            // popup. m_vFinishNowDefenders is non-empty on this path, because OnClickFinishNow
            // checked its length.
            int cashPrice = CalculateSpeedUpPrice(m_vFinishNowDefenders);
            int iTotalTimeToTrain = DorvenexUtility.GetTotalTimeToTrainUnities(m_vFinishNowDefenders);

            // With enough cash, the factory finishes everything, the cash is deducted, the server
            // is sent the total training time, and analytics log the first entry's type. Without
            // enough cash, a prompt to go shopping is shown instead.
            if (Player.HasCash(cashPrice))
            {
                int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
                m_pDefensorFactory.FinishAll();

                Player.GetInstance().GetData().RemoveCash(cashPrice);
                WebServiceHandler.GetInstance().SpeedUp(iTotalTimeToTrain, null);
                AnalyticsEventsProxy.LogCrystalSpendSpeedUp("Bunker", cashPrice, "Defenders Type");
                EventsHelper.LogDefenderSpeedup(string.Empty, m_vFinishNowDefenders[0].m_eUnitType.ToString(), m_vFinishNowDefenders.Length, cashPrice);
            }
            else
            {
                DorvenexUtility.ShowConfirmGoToShopping(cashPrice);
            }
        }
    }
    
    protected override void DoShowAnimation()
    {
        Vector3 startPos = transform.localPosition;

        // The popup starts at near-zero scale and drops 10 units into place with a back-out ease;
        // OnShow fires when that move ends. The scale animation snaps to full size, using zero
        // duration, after the default delay.
        transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

        AnimatePosition.Do(gameObject,
                    EZAnimation.ANIM_MODE.FromTo,
                    startPos + new Vector3(0, 10),
                    startPos,
                    EZAnimation.backOut,
                    GetShowAnimDur(),
                    0.0f,
                    null,
                    OnShow);

        AnimateScale.Do(gameObject, 
                    EZAnimation.ANIM_MODE.FromTo,
                    transform.localScale,
                    Vector3.one,
                    EZAnimation.linear,
                    0.0f,
                    GetDefaultAnimDelay());
    }

    protected override void DoHideAnimation()
    {
        // The hide animation is started through Scheduler.Execute rather than run inline.
        Scheduler.Execute(_DoHideAnimation);
    }

    private void _DoHideAnimation()
    {
        Vector3 startPos = transform.localPosition;
        // This reverses the show animation: the popup rises 10 units with a back-in ease while
        // shrinking, and OnHide fires when the scale animation ends.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.FromTo, startPos, startPos + new Vector3(0, 10), EZAnimation.backIn, GetHideAnimDur());

        AnimateScale.Do(gameObject,
                    EZAnimation.ANIM_MODE.FromTo,
                    Vector3.one,
                    new Vector3(0.001f, 0.001f, 0.001f),
                    EZAnimation.linear,
                    0.0f + 0.0f,
                    GetDefaultAnimDelay(), null, OnHide);
    }

    public IEnumerator ShowError(string error)
    {
        // Returns at once while a message is already showing. Otherwise the message fades in over
        // 0.5 s, stays for 2 s, fades out, and is hidden 1 s later, about 3 s in total. The method
        // must be started as a coroutine.
        if (m_bShowingErrorMessage)
            yield break;

        m_bShowingErrorMessage = true;

        m_gMessageError.SetActive(true);
        m_lblMessageError.Text = error;

        IColorable[] vSprites = new IColorable[]{m_lblMessageError, m_errorMessageBackground};

        VelsaniaFade.DoAlpha(vSprites, EZAnimation.ANIM_MODE.FromTo, 0, 1, EZAnimation.expOut, 0.5f);

        yield return new WaitForSeconds(2.0f);

        VelsaniaFade.DoAlpha(vSprites, EZAnimation.ANIM_MODE.FromTo, 1, 0, EZAnimation.expOut, 0.5f);

        yield return new WaitForSeconds(1.0f);

        HideErrorMessage();
    }

    private void HideErrorMessage()
    {
        m_gMessageError.SetActive(false);
        m_bShowingErrorMessage = false;
    }

    protected void AddDefenderToProduction(NanoBotsFactory.TrainingArmyInfo pTrainingDefenderInfo, int iArrayPos)
    {
        TrainPopupItem pItem = CreateTrainingDefenderItem(pTrainingDefenderInfo, iArrayPos);
        Transform pItemTransform = pItem.transform;

        // Position 0 is the item in production. It is placed at the in-production spot with Start
        // called directly and is tracked in m_pCurrentInProduction. Later positions go into the
        // waiting list at 0.85 scale.
        if (iArrayPos == 0)
        {
            pItem.Start();
            pItemTransform.parent = m_gInProductionSpot.transform;
            pItemTransform.localPosition = Vector3.zero;
            m_pCurrentInProduction = pItem;
            m_pCurrentInProduction.transform.localScale = Vector3.one;
        }
        else
        {
            m_scrollInWaitingList.AddItem(pItem);
            pItem.transform.localScale = Vector3.one * 0.85f;
        }
    }

    protected TrainPopupItem CreateTrainingDefenderItem(NanoBotsFactory.TrainingArmyInfo pTrainingDefInfo, int iArrayPos)
    {
        if(m_pDefenderItemSpawnerMini == null)
        {
            SetDefenderItemSpawner();
        }

        // Queue items come from the mini pool and show the remaining amount for their entry.
        TrainPopupItem pItem = m_pDefenderItemSpawnerMini.Spawn<TrainPopupItem>(null, null, null);
        pItem.HideNotBuldingElements();

        pItem.SetUnitBuldingAmount(Lokaki.GetText("training_amount_[value]").Replace("<Amount>", pTrainingDefInfo.GetRemainingAmount().ToString()));
        pItem.SetItemID((int)pTrainingDefInfo.m_eEnemyType);
        pItem.SetUnitImage(pTrainingDefInfo.m_eEnemyType, true);
        pItem.SetUnitColor(DorvenexUtility.GetGambEnemyCardColor(EnemyType.ENEMY_NAE));
        pItem.SetArrayPos(iArrayPos);
        // The head item's price starts empty and later holds its countdown from
        // UpdateTrainAllRemainingTime; waiting items show the "next_training" text.
        pItem.SetPrice(string.Empty);

        if (iArrayPos > 0)
        {
            pItem.SetPrice(Lokaki.GetText("next_training"));
        }

        return pItem;
    }

    public void RefreshTrainingDefenders()
    {
        // Rebuilds the queue from the factory's current training list, with list order giving each
        // item's position, and sets the state from whether the training task is running. The four
        // readouts are refreshed whether or not the factory is training.
        ClearInProductionList();

        List<NanoBotsFactory.TrainingArmyInfo> lTrainingDefenders = m_pDefensorFactory.GetTrainingArmyInfo();

        if (m_pDefensorFactory.IsTraining())
        {
            for (int i = 0; i < lTrainingDefenders.Count; i++)
            {
                AddDefenderToProduction(lTrainingDefenders[i], i);
            }

            if (!m_pDefensorFactory.GetTrainingTask().IsRunning())
            {
                SetFactoryState(STATES.PRODUCTION_PAUSED);
            }
            else
            {
                SetFactoryState(STATES.IN_PRODUCTION);
            }
        }
        else
        {
            SetFactoryState(STATES.NOT_IN_PRODUCTION);
        }

        UpdateThisBunkerState();
        UpdateOverallState();
        UpdateProductionLineState();
        UpdateAmountOfEachDefenders();
    }

    protected void SetFinishEnabled(bool bEnable)
    {
        // Enabling the control and recolouring the button always happen together.
        if (m_btnFinishNowButton != null)
        {
            m_btnFinishNowButton.SetControlEnabled(bEnable);
            DorvenexUtility.SetButtonColor(m_btnFinishNowButton, bEnable);
        }
    }

    protected void CreateCardClan()
    {
        // The clan card is skipped only when the server definitions are loaded and donation is
        // off; if the definitions are missing, the card is still added.
        if (WebServiceHandler.GetInstance().m_ServerDefs != null && !WebServiceHandler.GetInstance().m_ServerDefs.IsDonationDefenderEnabled())
        {
            return;
        }

        if (m_pItemRefClan != null)
        {
            TrainPopupItemClan pClanItem = m_pItemRefClan.Spawn<TrainPopupItemClan>(null, null, null);

            if (pClanItem != null)
            {
                pClanItem.SetArmyType(BUILDING_TYPE.DefensorFactory);
                pClanItem.SetTitleText(Lokaki.GetText("clan_donations_settings_defender"));
                m_scrollAvailableDefenders.AddItem(pClanItem);
            }
        }
    }

    protected ManagedSpawnPool CreateOrGetPool(string sName)
    {
        // Reuses an existing pool by name. Otherwise it loads the prefab of the same name from the
        // Popups bundle and creates the pool; null is returned when the prefab cannot be loaded.
        ManagedSpawnPool pPool = PoolManager.Pools.GetPool<ManagedSpawnPool>(sName + "Pool");
        if (pPool == null)
        {
            UIListItemContainer pContainer = DorvenexBundles.Load<UIListItemContainer>(DorvenexBundles.BUNDLES.Popups, sName);
            if (pContainer != null)
            {
                pPool = SpawnPool.Create<ManagedSpawnPool>(pContainer.gameObject, sName + "Pool", true, 0, 0);
            }
        }

        return pPool;
    }
}

/*
 * Keeps a building's stock of trained defender units and spawns them around it in waves. Finished
 * training lands in the available army through AddFinishedTrain. SpawnWave draws from that stock,
 * or from a clan army whenever it holds units, and uses CalculateSpawnWave to fill the wave's slot
 * budget with larger units first. In battle, Update waits until every spawned defender is dead and
 * then runs an interval before the next wave. In management or visiting, units appear as
 * management instances spawned from a copy of the stock, so the stock is not spent. The alive
 * army, the used army and the static per-type spawn totals feed the life-change events and the
 * death analytics sent once the battle ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DefensorFactory : NanoBotsFactory , IDonationCamp
{
    public DefensorFactory()
    { 
    }

    /// <summary>
    /// Every unit this factory has spawned; it only grows here and gates the death analytics.
    /// </summary>
    private readonly ArmyData m_pArmyDataUsed = new ArmyData();
    /// <summary>
    /// Units currently standing. Every spawn in either mode adds to it and OnDefenderDie removes
    /// from it. SpawnWave subtracts its total space from the wave slot budget.
    /// </summary>
    private readonly ArmyData m_pArmyDataAlive = new ArmyData();

	/// <summary>
	/// Stock of trained units owned by this building. AddFinishedTrain fills it, and the "ad"
	/// string replaces it for the owner's base. Battle spawns take from it through
	/// GetActiveArmyData unless the clan army is the active one.
	/// </summary>
	private readonly ArmyData m_pArmyDataAvailable = new ArmyData();
	/// <summary>
	/// Set from outside. While it holds any units, GetActiveArmyData spawns from it instead of this
	/// building's own stock.
	/// </summary>
	private ArmyData m_pArmyDataAvailableClan;

    /// <summary>
    /// Defenders spawned in battle. Only when this list is empty does Update start counting toward
    /// the next wave; management instances are never added here.
    /// </summary>
    private readonly List<BaseUnity> m_lSpawnedDefenders = new List<BaseUnity>();

	private UnitsManager m_pUnitsManager;

    protected EncodedInt m_iMaxWaveSlot;             /**< \~english:Maximum slots per wave    \~portuguese:aximo de slots por onda    */
    protected EncodedInt m_iContentCapacity;         /**< \~english:Max amount of units the barrack can store    \~portuguese:Quantidade mxima de unidades que o quartel pode guardar    */
    protected EncodedInt m_iCapacityDonation;        /**< \~english:Max amount of units to donation    \~portuguese:Quantidade mxima de unidades para doao    */

	private BattleHudController m_pBattleHud;
    private SpawnPool m_pSpawnEffectPool;
    
    protected BaseEnemy m_pSpawnedTroop;

	private float m_fSpawnAreaRange = 4f;

	/// <summary>
	/// Update does nothing at all, not even the management balloon check, until Initialize or
	/// SetCanSpawn sets this to true.
	/// </summary>
	private bool m_bCanSpawn = false;
	private bool m_bCanSpawnWave = false;
    protected string m_sSpawnParticleResource = string.Empty;

	private TeamType m_eEnemyTeam = TeamType.TEAM_2;

	/// <summary>
	/// Seconds counted toward m_fIntervalBetweenWaves. With an interval of 5, the wave fires on the
	/// first frame after the count reaches 5.
	/// </summary>
	private float m_fCurrentWaitingTime = 0;
	private float m_fIntervalBetweenWaves = 5;
    /// <summary>
    /// Composition of the last wave. Update reports it as lost and clears it once every defender is
    /// gone, and SendDeadAnalytics compares it with the alive counts.
    /// </summary>
    protected ArmyData.ArmyInfo[] m_vLatestSpawn;

    protected VelsaniaRandom<Vector3> m_pRandomSpawnOffset;

    protected readonly Dictionary<EnemyType, SpawnPool> m_dPools = new Dictionary<EnemyType, SpawnPool>();

    protected VelsaniaTimingChecker m_pUpdateBalloonTimer;

    protected JsonObjectHelper m_pTrainingTaskJson;
    protected bool m_bDidProcessTaskDuringBattle;
    protected bool m_bDidSendAfterBattleLog;

    /// <summary>
    /// Shared by all factories: units spawned per type in the current battle. Each factory clears
    /// it once, when its FixedUpdate first sees the battle start.
    /// </summary>
    protected static readonly Dictionary<EnemyType, int> m_dTotalSpawnCount = new Dictionary<EnemyType, int>();
	protected override void Awake ()
	{
        base.Awake();
        Initialize();
        m_pUpdateBalloonTimer = new VelsaniaTimingChecker(10);
        m_pUpdateBalloonTimer.SetDelayRate(1.0f); //Check 10 times per second
    }

    public override void Start ()
	{
        base.Start();
    }

	protected override void Update ()
	{
		base.Update ();

		// SetCanSpawn(false) freezes both wave spawning and the balloon refresh.
		if (m_bCanSpawn == false)
		{
			return;
		}

		if(GameModeChanger.IsFighting() == true)
		{
			if(IsUpgrading() == true)
			{
				return;
			}

			if(GetBattleHUD() != null && GetBattleHUD().m_eHudState != BattleHudController.BattleHudState.Battle)
			{
				return;
			}

			// No battle defender is left, so a new wave may be counted. The last wave is reported
			// as lost only once, because m_vLatestSpawn is nulled afterwards.
			if(m_lSpawnedDefenders.Count == 0)
			{
				m_bCanSpawnWave = true;

			    if (GameModeChanger.IsFighting() && m_vLatestSpawn != null)
			    {
			        for (int i = 0; i < m_vLatestSpawn.Length; i++)
			        {
			            ArmyData.ArmyInfo pArmyInfo = m_vLatestSpawn[i];
                        
			            EventsHelper.OnDefensorLifeChange(false, pArmyInfo, GetTotalSpawned(pArmyInfo.m_eUnitType));
			        }

			        m_vLatestSpawn = null;
			    }
			}
			else
			{
				// While any defender lives, the timer restarts, so the interval is measured from
				// the moment the last one died.
				m_bCanSpawnWave = false;
				m_fCurrentWaitingTime = 0;
			}

			if(m_bCanSpawnWave == true)
			{
				if(m_fCurrentWaitingTime < m_fIntervalBetweenWaves)
				{
					m_fCurrentWaitingTime += Time.deltaTime;
				}
                else if (GetActiveArmyData().GetTotalSpace() <= 0)
                {
                    m_fCurrentWaitingTime = -5f; //After everybody die start again a new 5s interval to no spam as did not see a change in the army
                }
				else
				{
				    // No live wave is spawned while a replay plays. After each live wave, Shuffle
				    // is called on the offset source.
				    if (ReplaySystem.Instance.IsPlaying == false)
				    {
				        SpawnWave();
				        GetRandomSpawnOffset().Shuffle();
				    }
				}
			}
		}
        else if (GameModeChanger.IsManaging())
		{
            // In management, a balloon still aimed at the bare transform is retargeted to this
            // building, but only on ticks of the balloon timer.
            if (m_pUpdateBalloonTimer.MayEndFrame(true) == true &&
                m_pNotification != null &&
                m_pNotification.GetTarget() == GetTransform())
            {
                m_pNotification.SetTarget(this);
            }
		}
	}

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (GameModeChanger.IsFighting())
        {
            // Runs once per factory at battle start. The static spawn totals are reset before the
            // stored training task is replayed.
            if (BattleInspector.GetInstance().IsBattleStarted() && !m_bDidProcessTaskDuringBattle)
            {
                m_bDidProcessTaskDuringBattle = true;
                m_dTotalSpawnCount.Clear();
                //when the battle begins we need to identify how many resources the player has and what was overflow. To do this we simulate the elapsed time
                ProcessTasksDuringBattle();
            }

            // Death analytics go out exactly once, on the first fixed step after the battle is
            // finished.
            if (!m_bDidSendAfterBattleLog && BattleInspector.GetInstance().IsAlreadyBattleFinished())
            {
                m_bDidSendAfterBattleLog = true;
                SendDeadAnalytics();
            }
        }
    }

    public override void LoadAttributes (UnitData pData)
	{
	    base.LoadAttributes (pData);

	    // Enemy data for both defender types is requested at this building's level. The returned
	    // values are not kept here.
	    foreach (EnemyType eEnemyType in new[] { EnemyType.ENEMY_DEFENDER_BOSS, EnemyType.ENEMY_DEFENDER_MINION })
	    {
	        int iDefensorLevel = GetDefensorLevel(eEnemyType);
	        GameDataReader.GetEnemyData(eEnemyType, iDefensorLevel);
	    }

        // The wave slot budget, stock capacity and donation capacity come from the production,
        // chain-hit and donation-slot fields of the unit data.
        m_iMaxWaveSlot = (EncodedInt)pData.GetProduction();
        m_iContentCapacity = (EncodedInt)pData.GetChainHit();
        m_iCapacityDonation = (EncodedInt)pData.GetDonationSlot();
	}

	public override System.Collections.Hashtable ToJsonHashtable ()
	{
        System.Collections.Hashtable pHash = base.ToJsonHashtable();

		return pHash;
	}
    
	public override void FromJsonObject (JsonObjectHelper data,int iVersion)
	{
		base.FromJsonObject(data,iVersion);

		if (data.IsInitialized())
		{
			bool bIsOwnerBase = false;

			// Only in single player is the base treated as the owner's. Otherwise the stock keeps
			// whatever it held before.
			if(GameModeChanger.IsSinglePlayer())
			{
				bIsOwnerBase = true;
			}

			if (bIsOwnerBase)
            {
                string sAvailableArmyData = data.GetString("ad", null);
                // The stock is cleared first, so the loaded army replaces it rather than merging
                // with it.
                m_pArmyDataAvailable.Clear();
                m_pArmyDataAvailable.FromJsonObject(new JsonObjectHelper(sAvailableArmyData), true);
            }
        }
    }
    
    public override void FromJsonObjectTask (JsonObjectHelper data)
    {
        base.FromJsonObjectTask(data);
        if (GameModeChanger.IsFighting() && data.IsInitialized())
        {
            TASK_TYPE eTaskType = data.GetEnum<TASK_TYPE>("e_task_type");
            // During a fight, only a Training task is kept, and only while no training task is
            // set. ProcessTasksDuringBattle consumes it at battle start.
            if (eTaskType == TASK_TYPE.Training && m_pTrainingTask == null)
            {
                //we need to keep the task during battle time to have this moment as the start time
                m_pTrainingTaskJson = data;
            }
        }
    }

    public override void OnTasksLoaded()
    {
        base.OnTasksLoaded();

        // Shows the balloon only when idle. Outside management, SetEmptyNotification turns this
        // into removing the balloon.
        if (IsUpgrading() == false && IsTraining() == false)
        {
            SetEmptyNotification(true);
        }
        UpdateModelAnimation();
    }

    public override void SetTrainingViewEnabled(bool bEnabled)
    {
        base.SetTrainingViewEnabled(bEnabled);
        UpdateModelAnimation();
    }

    protected override void OnTrainTaskEnd()
    {
        // A fresh controller processes tasks for this factory alone, with capacity taken from
        // GetContentCapacity.
        DefensorsArmyProductionController pProductionController = new DefensorsArmyProductionController() ;
        pProductionController.DoProcessTask(this);
    }

    protected override void AddFinishedTrain(EnemyType eEnemy, int iLevel, int iAmount)
    {
        // Units enter the stock at the level in the research data, not at iLevel.
        int iLatestTrainedUnitLvl = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eEnemy);
        m_pArmyDataAvailable.AddTroop(eEnemy, iLatestTrainedUnitLvl, iAmount, AvailableSkin.Default, HeroType.NOT_DEFINED);
        m_pArmyDataAvailable.ClipUnits();

        EventsHelper.TrainBotEvent(eEnemy, iAmount);
        if (GameModeChanger.IsManaging())
        {
            Player.SerializeDefenders();
        }

        // In management, a wave is spawned right away so newly trained units can appear when the
        // slot budget allows.
        if (GameModeChanger.IsManaging() || GameModeChanger.IsManaging())
        {
            SpawnWave();
        }
    }


    public override void OnTrain(EnemyType eEnemy, int iLevel, int iAmount)
    {
        // Order: add to stock, play sound, remove from the training list, then refresh an open
        // popup one fixed step later.
        AddFinishedTrain(eEnemy, iLevel, iAmount);

        VelsaniaAudioList.GetInstance().Play("Unit_Created");
        RemoveTrainUnit(eEnemy, iLevel, iAmount);

        DefendersFactoryPopup pPopup = UIPopupManager.GetPopup<DefendersFactoryPopup>(true);
        if (pPopup != null && pPopup.IsOpen())
        {
            Scheduler.ManagedExecute("DefensorFactory.OnTrain", new CommonDefs.SimpleCommand(pPopup.RefreshTrainingDefenders), Time.fixedDeltaTime);
        }

        //For after battle log
        if (GameModeChanger.IsManaging())
        {
            //Index trained unit data
            bool bNewRecord = true;

            // Aggregates trained units per type for the after-battle log. Training 3 and then 2 of
            // one type leaves one entry with count 5, carrying the latest level.
            for (int i = 0; i < m_vTrainedArmy.Count; ++i)
            {
                if (m_vTrainedArmy[i].m_eUnitType == eEnemy)
                {
                    ArmyData.ArmyInfo pArmyInfo = m_vTrainedArmy[i];
                    pArmyInfo.m_iCount += iAmount;
                    m_vTrainedArmy[i].m_iLevel = iLevel;
                    bNewRecord = false;
                    break;
                }
            }

            if (bNewRecord == true)
            {
                m_vTrainedArmy.Add(new ArmyData.ArmyInfo(eEnemy, iLevel, iAmount, AvailableSkin.Default, HeroType.NOT_DEFINED));
            }
        }
	}

	public override void SetEmptyNotification (bool bIsTraining)
	{
        // Outside management the balloon is always removed, whatever the caller passes.
        if (!GameModeChanger.IsManaging())
        {
            bIsTraining = false;
        }

        if (bIsTraining)
		{
			if (m_pNotification == null)
			{
                // An empty-icon balloon is used when the stock is empty, otherwise the factory
                // balloon. An existing balloon is not swapped when the stock changes; it is only
                // retargeted.
                if (GetAvailableArmyData().GetTotalSpace() == 0)
                {
                    m_pNotification = DorvenexPools.SpawnIconEmpty();
                }
                else
                {
                    m_pNotification = DorvenexPools.SpawnDefensorFactoryBalloon();
                }
			}

			if (m_pNotification != null)
			{
			    m_pNotification.SetTarget(this);
			}
		}
		else
		{
			if (m_pNotification != null)
			{
                // The balloon is returned to its owning pool before the reference is dropped.
                m_pNotification.PoolOwner.Despawn(m_pNotification.gameObject);
                m_pNotification = null;
			}
		}
	}

	protected override int GetAvailableSpace() 
	{
		// Example: capacity 20 with 12 space of stock gives 8.
		return GetContentCapacity()-GetAvailableArmyData().GetTotalSpace();
	}

	protected void Initialize()
	{
		m_bCanSpawn				= true;
		m_bCanSpawnWave			= true;

        CreatePools();
        
        // In management or visiting, the first wave is scheduled 1 second later.
        if (GameModeChanger.IsManaging() || GameModeChanger.IsVisiting())
		{
			Scheduler.Execute(new CommonDefs.SimpleCommand(SpawnWave), 1f);
		}
	}

    protected VelsaniaRandom<Vector3> GetRandomSpawnOffset()
    {
        if (m_pRandomSpawnOffset == null)
        {
            // Eight fixed offsets around the building; spawns past the eighth reuse them according
            // to VelsaniaRandom.
            m_pRandomSpawnOffset = new VelsaniaRandom<Vector3>(new[] { new Vector3(10, 0, -10), new Vector3(10, 0, 10), new Vector3(-10, 0, -10), new Vector3(-10, 0, 10), new Vector3(10, 0, 0), new Vector3(-11, 0, 0), new Vector3(0, 0, 12), new Vector3(0, 0, -10) });
        }
        return m_pRandomSpawnOffset;
    }

    public void SpawnWave()
	{
        // True in management or visiting. These modes place display units instead of spending
        // stock.
        bool bIsInFreePlaceState = false;
        if (GameModeChanger.IsManaging() || GameModeChanger.IsVisiting())
		{
            bIsInFreePlaceState = true;
        }

        VelsaniaRandom<Vector3> pRandomSpawnOffset = GetRandomSpawnOffset();
        EnemyType[] eDefensorTypesList = DorvenexUtility.GetDefensorTypesList();
        // Example: 10 wave slots with 6 space of alive units leaves 4. Zero or less means no wave.
        int iMaxWaveSlot = GetMaxWaveSlot() - m_pArmyDataAlive.GetTotalSpace();

        //no slot, cant spawn
        if (iMaxWaveSlot <= 0)
        {
            return;
        }

        ArmyData pAvailableArmy;
        if (bIsInFreePlaceState)
        {
            // Works on a copy, so display spawns never spend stock. Alive units are removed from
            // the copy so they are not shown twice.
            pAvailableArmy = new ArmyData();
            pAvailableArmy.CopyFrom(GetAvailableArmyData());
            //remove from active army all that is alive
            var pAliveUnits = m_pArmyDataAlive.GetAllArmy(0, false);
            for (int i = 0; i < pAliveUnits.Length; i++)
            {
                pAvailableArmy.RemoveTroop(pAliveUnits[i].m_eUnitType, pAliveUnits[i].m_iLevel, pAliveUnits[i].m_iCount);
            }
        }
        else
        {
            // In battle the live army is used, and SpawnGenericUnity removes one unit from it per
            // spawn.
            pAvailableArmy = GetActiveArmyData();
        }

        //Calculate if we are on battle mode and only which of the troop types that should be spawned based on the maxwaveslot. Bigger troops come first
        ArmyData pArmyToSpawn = CalculateSpawnWave(pAvailableArmy, iMaxWaveSlot);
        var pArmyToSpawnDatas = pArmyToSpawn.GetAllArmy();
        // Recorded even when the wave is empty. Update and SendDeadAnalytics read it.
        m_vLatestSpawn = pArmyToSpawnDatas;
        for (int iEnemyType = 0; iEnemyType < pArmyToSpawnDatas.Length; iEnemyType++)
		{
            ArmyData.ArmyInfo pArmyInfo = pArmyToSpawnDatas[iEnemyType];

            // Battle only: the per-type total grows before the life-change event reports it.
            if (GameModeChanger.IsFighting())
            {
                //Keep track of total spawned and that means that only if the player is spawning all troops, and he doesn't it will be counted in the virtual battle during battle prepare
                //as the player didn't defend using this troop nothing will be spawned
                AddTotalSpawned(pArmyInfo.m_eUnitType, pArmyInfo.m_iCount);

                EventsHelper.OnDefensorLifeChange(true, pArmyInfo, GetTotalSpawned(pArmyInfo.m_eUnitType));
            }

			for (int iUnitCount = 0; iUnitCount < pArmyInfo.m_iCount; iUnitCount++)
            {
                Vector3 vPosition = GetTransform().position + pRandomSpawnOffset.Next();
                
                // Management instances come from a per-type pool. They count as used and alive but
                // are not added to m_lSpawnedDefenders.
                if (bIsInFreePlaceState)
                {
                    UnitManagement pInstance = GetManagementPool(pArmyInfo.m_eUnitType).Spawn<UnitManagement>(vPosition, null, null);
                    if (pInstance != null)
                    {
                        pInstance.UpdateDebugTeamColor();
                        pInstance.SetLevel(pArmyInfo.m_iLevel);
                        pInstance.LoadDefaultUnitData();
                        pInstance.Initialize(this);
                        pInstance.SetLevel(pArmyInfo.m_iLevel);
                        
                        pInstance.LoadLevelAnimations();

                        m_pArmyDataUsed.AddTroop(pArmyInfo.m_eUnitType, pArmyInfo.m_iLevel, 1, AvailableSkin.Default, HeroType.NOT_DEFINED);
                        m_pArmyDataAlive.AddTroop(pArmyInfo.m_eUnitType, pArmyInfo.m_iLevel, 1, AvailableSkin.Default, HeroType.NOT_DEFINED);
                    }
                }
                else
                {
                    SpawnGenericUnity(pArmyInfo.m_eUnitType, pArmyInfo.m_iLevel, 1, vPosition);
                }
            }
        }
    }

    protected void ProcessTasksDuringBattle()
    {
        // Acts only when a training task JSON was stored and no training task is set yet.
        if (m_pTrainingTaskJson != null && m_pTrainingTask == null)
        {
            bool bTrainingTaskSet = SetTrainingTask(m_pTrainingTaskJson);
            if(bTrainingTaskSet == false)
            {
                // When the task cannot be set, the JSON stays stored. FixedUpdate does not call
                // this again in the same battle.
                return;
            }

            //There is training task running and the task is over
            if(IsTraining() && (GetRemainingTimeToCreate() == 0))
            {
                OnTrainTaskEnd();
            }
            //change the task to None because the building is only simulating resources to spend
            if (IsTraining())
            {
                //serializes the task again to keep the base battle time
                WebServiceHelper.SavePlayerProgress(
                            null, SceneBuildingInfo.GetOwnerPlayer().GetId(),
                            "none", "none", "none", "none", "none",
                            m_pTrainingTask.ToJson(),
                            string.Empty, string.Empty, string.Empty, string.Empty,
                            null);

                m_pTrainingTask = null;
                m_lTrainingArmyInfo.Clear();
                m_pTrainingTaskJson = null;
            }
        }
    }

    protected static int GetTotalSpawned(EnemyType eEnemyType)
    {
        int iCount;

        // Reading a missing type inserts zero, so a lookup also creates the entry.
        if (m_dTotalSpawnCount.TryGetValue(eEnemyType, out iCount))
        {
            
        }
        else
        {
            m_dTotalSpawnCount[eEnemyType] = iCount = 0;
        }

        return iCount;
    }

    protected static void AddTotalSpawned(EnemyType eEnemyType, int iCount)
    {
        // Example: adding 3 and then 2 of one type leaves 5.
        int iOldCount = GetTotalSpawned(eEnemyType);
        m_dTotalSpawnCount[eEnemyType] = (iOldCount + iCount);
    }

    protected void SendDeadAnalytics()
    {
        // Needs this factory to have spawned something and a last wave to still be recorded.
        // Update nulls the wave once all its units have died, so this covers only a wave still
        // standing when the battle ends.
        if (m_vLatestSpawn != null && GetSpawnedArmyData().GetTotalSpace() > 0)
        {
            for (int i = 0; i < m_vLatestSpawn.Length; i++)
            {
                var pArmyInfo = m_vLatestSpawn[i];

                EnemyType eEnemyType = pArmyInfo.m_eUnitType;

                int iAliveCount = m_pArmyDataAlive.GetAmountByType(eEnemyType);

                // Example: a wave of 4 minions with 1 alive reports 3 deaths. Types with none dead
                // send nothing.
                int iDeaths = pArmyInfo.m_iCount - iAliveCount;
                if (iDeaths > 0)
                {
                    ArmyData.ArmyInfo pAnalyticsArmyInfo = new ArmyData.ArmyInfo(eEnemyType, pArmyInfo.m_iLevel, iDeaths, AvailableSkin.Default, HeroType.NOT_DEFINED);
                    EventsHelper.OnDefensorLifeChange(false, pAnalyticsArmyInfo, GetTotalSpawned(eEnemyType));
                }
            }
        }
        
    }

    public override void CreatePools()
    {
        // Base pools are created only for pillar models; otherwise the training effect pool is set
        // to null.
        if (GetBuildingModel() is IPillarModel)
        {
            base.CreatePools();
        }
        else
        {
            m_pTrainingEffectPool = null;
        }

        // The spawn-effect pool is created only outside management and visiting.
        // GetSpawnEffectPool otherwise looks the pool up by name.
        if (GameModeChanger.IsManaging() || GameModeChanger.IsVisiting())
        {
            //dont create pools because we instantiate instead of spawn using pools (we may change this as dictionnary)
        }
        else
        {
            GameObject pSpawnEffect = ResourceDefs.GetParticlesPrefab("FX_DefenderSpawn");
            m_pSpawnEffectPool = SpawnPool.Create(pSpawnEffect, "FX_DefenderSpawnPool", true, 4, 0);
        }
    }

    protected SpawnPool CreateOrGetPool(EnemyType eEnemy)
    {
        SpawnPool pPool = DorvenexPools.CreateOrGetManagementPool(eEnemy);
        return pPool;
    }

    protected SpawnPool GetManagementPool(EnemyType eEnemy)
    {
        SpawnPool pPool;
        // Management pools are cached per type after the first lookup.
        if (!m_dPools.TryGetValue(eEnemy, out pPool))
        {
            pPool = CreateOrGetPool(eEnemy);
            m_dPools[eEnemy] = pPool;
        }
        return pPool;
    }

    public static ArmyData CalculateSpawnWave(ArmyData pAvailable, int iMaxWaveSlot)
    {
        ArmyData pResultArmy = new ArmyData();

        if (iMaxWaveSlot <= 0)
        {
            return pResultArmy;
        }

        var eTroopTypes = DorvenexUtility.GetDefensorTypesList();
        List<ArmyData.ArmyInfo> vSortedAvailable = new List<ArmyData.ArmyInfo>();
        for (int iTroopType = 0; iTroopType < eTroopTypes.Length; iTroopType++)
        {
            var pInfo = pAvailable.GetArmyInfo(eTroopTypes[iTroopType], -1);
            if (pInfo != null)
            {
                vSortedAvailable.Add(pInfo);
            }
        }

        // Sorts by unit size at its level, largest first, with null entries placed last.
        vSortedAvailable.Sort((e1, e2) =>
        {
            if (e1 == null && e2 != null)
                return 1;

            if (e1 != null && e2 == null)
                return -1;

            int i1 = DorvenexUtility.GetEnemySize(e1.m_eUnitType, e1.m_iLevel);
            int i2 = DorvenexUtility.GetEnemySize(e2.m_eUnitType, e2.m_iLevel);

            return i2.CompareTo(i1);
        });

        int iFreeSlotsLeft = iMaxWaveSlot;

        for (int i = 0; i < vSortedAvailable.Count; i++)
        {
            if (iFreeSlotsLeft <= 0)
                break;

            var pInfo = vSortedAvailable[i];
            if (pInfo == null)
            {
                continue;
            }
            if (pInfo.m_iCount <= 0)
            {
                continue;
            }

            int iSlotsPerUnit = DorvenexUtility.GetEnemySize(pInfo.m_eUnitType, pInfo.m_iLevel);

            // Greedy fill using integer division. Example: a budget of 10, with 3 units of size 4
            // and 5 of size 1, takes 2 large units (10/4) leaving 2, then 2 small ones leaving 0.
            int iUnitsOnThisWave = Mathf.Min(pInfo.m_iCount, iFreeSlotsLeft / iSlotsPerUnit);
            if (iUnitsOnThisWave > 0)
            {
                iFreeSlotsLeft -= (iUnitsOnThisWave * iSlotsPerUnit);
                pResultArmy.AddTroop(pInfo.m_eUnitType, pInfo.m_iLevel, iUnitsOnThisWave, AvailableSkin.Default, HeroType.NOT_DEFINED);
            }
        }

        return pResultArmy;
    }

    public void ApplyBonus (EnemyType eType, BaseEnemy pEnemy)
    {
        // Uses the first Heroes Hall whose hero is enabled as a defender and has a config. The
        // loop stops there even when that config has no bonus for this type.
        EncodedList<BaseBuilding> pList = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.HeroesHall);
        
		if (pList != null)
		{
			for (int i = 0; i < pList.Count; i++)
			{
				HeroesHall pHeroesHall = (HeroesHall)pList[i];

                if (pHeroesHall)
				{
					if(pHeroesHall.IsHeroDefenderEnabled() == false)
					{
						continue;
					}

                    UnitConfig pConfig = GameDataReader.GetHeroConfig(pHeroesHall.GetHeroType(), UnitConfig.Side.Defender);
                    
                    if (pConfig != null)
                    {
                        UnitConfig.DefenderBonus pBonus = pConfig.GetBonusForEnemy(eType);

                        if (pBonus != null)
                        {
                            pEnemy.AddBonus(pBonus.pBaseAttributes, pEnemy, true);
                        }

                        break;
                    }
                }
			}
		}
    }

    public void SpawnTutorialUnit(EnemyType eType, int iDefensorLevel)
    {
        VelsaniaRandom<Vector3> pRandomSpawnOffset = GetRandomSpawnOffset();

        Vector3 vPosition = GetTransform().position + pRandomSpawnOffset.Next();

        // The tutorial unit is not tracked in the defender list or the army counts, so the wave
        // logic in Update does not see it.
        UnitData pEnemyData = GameDataReader.GetEnemyData(eType, iDefensorLevel).Value;
        BaseEnemy pUnity = UnitsFactory.SpawnUnit(eType, TeamType.TEAM_2, vPosition, pEnemyData, iDefensorLevel, true);

        pUnity.PlaySound(ENEMIES_SOUND_LIST.BORN);

        GetSpawnEffectPool().Spawn<ParticlePoolObject>(vPosition, Quaternion.identity, null);
    }

    public void SpawnGenericUnity(EnemyType eType, int iDefensorLevel, int iAmount, Vector3 vPosition, UnitData data)
    {

        UnitData pEnemyData = data;

        // All iAmount units spawn at the same position. Each one is tracked, counted as alive and
        // used, and removes one unit from the active army.
        for (int iCount = 0; iCount < iAmount; iCount++)
        {
            BaseEnemy pUnity = UnitsFactory.SpawnUnit(eType, TeamType.TEAM_2, vPosition, pEnemyData, iDefensorLevel, true);

            if (pUnity)
            {
                pUnity.PlaySound(ENEMIES_SOUND_LIST.BORN);

                pUnity.FINDAction();

                pUnity.SetDieDelegate(OnDefenderDie);

                m_lSpawnedDefenders.Add(pUnity);

                //Count how many troops we have alive
                m_pArmyDataAlive.AddTroop(eType, iDefensorLevel, 1, AvailableSkin.Default, HeroType.NOT_DEFINED);

                m_pArmyDataUsed.AddTroop(eType, iDefensorLevel, 1, AvailableSkin.Default, HeroType.NOT_DEFINED);
				GetActiveArmyData().RemoveTroop(eType, iDefensorLevel, 1);

                GetSpawnEffectPool().Spawn<ParticlePoolObject>(vPosition, Quaternion.identity, null);
            }
        }

        // One replay action is recorded per call with the full amount and unit data, whether or
        // not each spawn succeeded.
        ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.SPAWN_DEFENDER, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, m_iDuringBattleId,
                                                          eType, iDefensorLevel, iAmount, vPosition);
        ReplaySystem.Instance.ReplayRecorder.RecordDefensorUnitData(eType, data);
    }

    public void SpawnGenericUnity(EnemyType eType, int iDefensorLevel, int iAmount, Vector3 vPosition)
    {
        UnitData pEnemyData = GameDataReader.GetEnemyData(eType, iDefensorLevel).Value;
        SpawnGenericUnity(eType, iDefensorLevel, iAmount, vPosition, pEnemyData);
    }

    public void OnDefenderDie (BaseUnity pUnity)
    {
        // Only BaseEnemy instances lower the alive count, matched by type and level.
        m_lSpawnedDefenders.Remove(pUnity);
        if (pUnity is BaseEnemy)
        {
            BaseEnemy pEnemy = (BaseEnemy) pUnity;
            m_pArmyDataAlive.RemoveTroop(pEnemy.m_EnemyType, pEnemy.GetLevel(), 1);
        }
    }

    public void SetCanSpawn (bool pState)
    {
        m_bCanSpawn = pState;
    }

	public override void Kill(Transform pDamageCauser)
	{
        // Iterates backward because OnDefenderDie removes the current element from the list.
        for (int i = m_lSpawnedDefenders.Count-1; i >=0; i--)
        {
            BaseUnity pDefender = m_lSpawnedDefenders[i];
            OnDefenderDie(pDefender);
            pDefender.Kill(null);
        }

		base.Kill(pDamageCauser);
	}

    public UnitsManager GetUnitsManager()
    {
        if (m_pUnitsManager == null)
        {
            m_pUnitsManager = GameWorld.GetInstance().m_pUnitsManager;
        }
        return m_pUnitsManager;
    }

    public ArmyData GetSpawnedArmyData()
    {
        return m_pArmyDataUsed;
    }

    public ArmyData GetAvailableArmyData()
    {
        return m_pArmyDataAvailable;
    }

    public ArmyData GetAvailableArmyDataClan()
    {
		return m_pArmyDataAvailableClan;
    }

    public void SetAvailableArmyDataClan(ArmyData pArmyData)
    {
		m_pArmyDataAvailableClan = pArmyData;
    }

	protected ArmyData GetActiveArmyData()
	{
		// The clan army is active when it is set and holds at least one unit.
		if(GetAvailableArmyDataClan() != null && GetAvailableArmyDataClan().GetTotalArmyCount() > 0)
		{
			return GetAvailableArmyDataClan();
		}

		return GetAvailableArmyData();
	}

    public static ArmyData GetSpawnedArmyDataAll()
    {
        // Merges the used armies of every defender factory and Heroes Hall.
        EncodedList<BaseBuilding> pOwnList = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.DefensorFactory, BUILDING_TYPE.HeroesHall);

        ArmyData pArmyData = new ArmyData();
        ArmyData pLooseData = null;

        if (pOwnList != null)
        {
            for (int i = 0; i < pOwnList.Count; i++)
            {
                pLooseData = null;
                switch (pOwnList[i].GetBuildingType())
				{
					case BUILDING_TYPE.DefensorFactory:
						DefensorFactory pDefensorFactory = (DefensorFactory)pOwnList[i];
						if(pDefensorFactory != null)
						{
							pLooseData = pDefensorFactory.GetSpawnedArmyData();
						}
						break;
					case BUILDING_TYPE.HeroesHall:
						HeroesHall pHeroesHall = (HeroesHall)pOwnList[i];
						if(pHeroesHall != null)
						{
							pLooseData = pHeroesHall.GetSpawnedArmyData();
						}
						break;
                }

                if (pLooseData != null)
                {
                    pArmyData.Merge(pLooseData);
                }
            }
        }

        return pArmyData;
    }

    public SpawnPool GetSpawnEffectPool()
    {
        if (m_pSpawnEffectPool == null)
        {
            m_pSpawnEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_DefenderSpawnPool");
        }
        return m_pSpawnEffectPool;
    }

	public BattleHudController GetBattleHUD()
	{
		if(m_pBattleHud == null)
		{
			m_pBattleHud = PanelControllerBase.GetPanel<BattleHudController>();
		}
		return m_pBattleHud;
	}
    
    public int GetDefensorLevel(EnemyType eEnemy)
    {
        // Every defender type uses the building's own level.
        return GetLevel();
    }

    public int GetMaxWaveSlot()
    {
        return (int) m_iMaxWaveSlot;
    }

    public int GetContentCapacity()
    {
        return (int)m_iContentCapacity;
    }

    public int GetCapacityDonation()
    {
        return (int)m_iCapacityDonation;
    }

    public bool IsCampFull()
    {
        // Full once the stock space reaches capacity, for example 20 of 20.
        if (GetAvailableArmyData().GetTotalSpace() >= GetContentCapacity())
            return true;

        return false;
    }

    protected override void UpdateModelAnimation()
    {
        base.UpdateModelAnimation();
        if (GetBuildingModel() is BuildingModelAnimated)
        {
            BuildingModelAnimated pModelAnimated = (BuildingModelAnimated)GetBuildingModel();

            // The model loops Idle while training and stops otherwise.
            if (IsTraining())
            {
                pModelAnimated.Play("Idle", true);
            }
            else
            {
                pModelAnimated.Stop();
            }
        }
    }

    public static ArmyData GetAllActiveArmyData()
    {
        // Merges the own stock of every defender factory; clan armies are not included.
        EncodedList<BaseBuilding> pOwnList = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.DefensorFactory);

        ArmyData pArmyData = new ArmyData();
        ArmyData pLooseData = null;

        if (pOwnList != null)
        {
            for (int i = 0; i < pOwnList.Count; i++)
            {
                DefensorFactory pDefensorFactory = (DefensorFactory)pOwnList[i];
                if (pDefensorFactory != null)
                {
                    pLooseData = pDefensorFactory.GetAvailableArmyData();
                }

                if (pLooseData != null)
                {
                    pArmyData.Merge(pLooseData);
                }
            }
        }

        return pArmyData;
    }

    public void ConsumeFromActiveUnit(EnemyType eType, int iCount, int iLevel)
    {
        // Takes only from this building's own stock. Note the argument order: count comes before
        // level here, but RemoveTroop receives level before count.
        if (m_pArmyDataAvailable != null)
        {
            m_pArmyDataAvailable.RemoveTroop(eType, iLevel, iCount);
        }
    }
}

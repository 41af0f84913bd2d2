/*
 * Manages a factory building's unit-training queue: each TrainingArmyInfo is a batch of one enemy
 * type, and its values are written into a detail Hashtable held by a single Training BuildingTask.
 * AddTrain admits units up to a capacity measured in unit size and charges Thorium or Nano into
 * the task's spent gold or elixir. Progress is timed from the task's requested time against server
 * time, and that time is reset whenever a batch leaves the queue. FixedUpdate polls this timer and
 * hands finished work to ArmyProductionController; OnTrain then records the produced units, moves
 * them into the army data and queues them for the text and parade feedback that FixedUpdate plays
 * back. The rest keeps the empty-factory icon, training effect, spawn particles and elevator
 * animation in step with the queue.
 */
using PathFind;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// DefensorFactory is singled out in Start (no parade) and in ToJsonHashtable (no "cf" key), so
/// changes here also reach that subclass.
/// </summary>
public class NanoBotsFactory : BaseBuilding
{
	static protected string EFFECT_POOL_NAME 			= "NanoBotsFactoryTrainingEffectPool";
	
	/// <summary>
	/// Restored from the "cf" key in FromJsonObject; a change from true to false in SetCampWasFull
	/// schedules SendTasksToServer.
	/// </summary>
	bool 						  m_bCampWasFull 		= false;
	/// <summary>
	/// Compared in IsFull and AddTrain against the size-weighted remaining amount, not against the
	/// number of units.
	/// </summary>
	protected EncodedInt		  m_iCapacity;
	
	/// <summary>
	/// Null whenever the queue is empty; AddTrain creates it lazily or SetTrainingTask loads it,
	/// and RemoveFromTraining clears it with the last batch. IsPaused and the timing methods assume
	/// it is set whenever m_lTrainingArmyInfo is non-empty.
	/// </summary>
	protected BuildingTask		  m_pTrainingTask		= null;
	protected int				  m_iLatestTextAnimation;
	protected SpawnPool 		  m_pTrainingEffectPool = null;
	protected Transform[]		  m_vSpawnedEffects		= null;
	/// <summary>
	/// Gates MayShowTrainAnimation, so finished units are announced at the timer's pace rather than
	/// every physics tick.
	/// </summary>
	protected VelsaniaTimingChecker 	  m_pTrainFeedbackTimer	= null;
	/// <summary>
	/// Stays null for DefensorFactory, and every parade call checks for that.
	/// </summary>
	protected ManagementArmyTrainParade m_pParade		= null;
	
	/// <summary>
	/// Ordered queue: index 0 is the batch whose countdown is running, and IsTraining is simply
	/// whether this list has entries.
	/// </summary>
	readonly protected List<TrainingArmyInfo> m_lTrainingArmyInfo = new List<TrainingArmyInfo>();
	/// <summary>
	/// Units finished while managing, waiting to be shown one entry per feedback tick by
	/// FixedUpdate.
	/// </summary>
	readonly protected List<ArmyData.ArmyInfo> m_vTrainedArmy = new List<ArmyData.ArmyInfo>();
   
	/// <summary>
	/// Set while tasks are not yet loaded, so the first FixedUpdate after loading only clears it
	/// and real processing starts one tick later.
	/// </summary>
	protected bool				  m_bWaitingTasks		= false;

	protected bool 				  m_bIsAnimating		= false;
	/// <summary>
	/// Called once when the elevator animation chain ends, then cleared.
	/// </summary>
	protected CommonDefs.SimpleCommand m_delOnCompleteAnim;
	
	//#########################  NEW FX    ############################
	private ParticleSystem m_pOnSpawnFX 				= null;
	private GameObject	   m_pNewTrainingFx				= null;
	
	/// <summary>
	/// Empty-factory icon from the shared pool; null while hidden.
	/// </summary>
	protected BuildNotifyIcon m_pNotification 			= null;
	//-------------------------------------------------/
	
	public class TrainingArmyInfo
	{
		/// <summary>
		/// Setters write through to m_pHashtable when it is attached, so the values stay in step
		/// with what the task serializes.
		/// </summary>
		public EnemyType m_eEnemyType;
		public EncodedInt m_iLevel;
		public EncodedInt m_iDuration;
		protected EncodedInt m_iAmount;
		protected EncodedInt m_iProduced;
		
		/// <summary>
		/// Kept in the task's detail list; RemoveFromTraining removes it from that list by this
		/// reference.
		/// </summary>
		public Hashtable	m_pHashtable;
		
		/// <summary>
		/// Leaves amount, produced count and duration at their defaults and the table null;
		/// AddTrain attaches a table and then calls UpdateHashtable.
		/// </summary>
		public TrainingArmyInfo(EnemyType eEnemyType, int ilevel)
		{
			m_eEnemyType = eEnemyType;
			m_iLevel = ilevel;
		}
		
		public TrainingArmyInfo(JsonObjectHelper pData)
		{
			FromJson(pData);
		}
		
		public void SetAmount(int iAmount)
		{
			m_iAmount = (EncodedInt)iAmount;
			if (m_pHashtable != null)
				m_pHashtable["iAmount"] = m_iAmount;
		}
		
		public int GetAmount()
		{
			return m_iAmount;
		}
		
		public int GetProducedCount()
		{
			return m_iProduced;
		}
		
		public void SetProducedCount(int iProduced)
		{
			m_iProduced = (EncodedInt)iProduced;
			if (m_pHashtable != null)
				m_pHashtable["iProduced"] = m_iProduced;
		}
		
		/// <summary>
		/// Writes all five keys under the same names FromJson reads, with the enemy type as its
		/// string name to match GetEnum on load.
		/// </summary>
		public void UpdateHashtable()
		{
			if (m_pHashtable != null)
			{
				m_pHashtable["eTrainingEnemy"] = m_eEnemyType.ToString();
				m_pHashtable["iLevel"] = m_iLevel;
				m_pHashtable["iTotalDuration"] = m_iDuration;
				m_pHashtable["iAmount"] = m_iAmount;
				m_pHashtable["iProduced"] = m_iProduced;
			}
		}
		
		/// <summary>
		/// For example, amount 5 with 2 produced leaves 3; this drives capacity, finish-all and
		/// timing maths.
		/// </summary>
		public int GetRemainingAmount()
		{
			return GetAmount() - GetProducedCount();
		}
		
		/// <summary>
		/// An uninitialized or null source leaves every field unchanged; missing numeric keys load
		/// as -1.
		/// </summary>
		public void FromJson(JsonObjectHelper pData)
		{
			if (pData != null && pData.IsInitialized())
			{
				// The table returned here becomes the write-through target for the setters.
				m_pHashtable = pData.ToHashtable();
				
				m_eEnemyType = pData.GetEnum<EnemyType>("eTrainingEnemy");
				m_iLevel = pData.GetInt("iLevel", -1);
				m_iDuration = pData.GetInt("iTotalDuration", -1);
				m_iAmount = pData.GetInt("iAmount", -1);
				m_iProduced = pData.GetInt("iProduced", -1);
			}
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		// Timer consulted by MayShowTrainAnimation through MayEndFrame.
		m_pTrainFeedbackTimer = new VelsaniaTimingChecker(10);
		m_pTrainFeedbackTimer.SetDelayRate(1f);
		
		m_bIsAnimating = false;
	}
	
	public override void Start()
	{
		base.Start();

		if (this is DefensorFactory)
		{
		}
		else
		{
			// The parade is owned by this building's GameObject and shows freshly trained units.
			m_pParade = new ManagementArmyTrainParade();
			m_pParade.SetOwner(gameObject);
		}
		
		// Pools must exist before SetTrainingViewEnabled, which returns early without a pool.
		CreatePools();
		InitFX();
		SetTrainingViewEnabled(IsTraining());
	}
	
	public virtual void CreatePools()
	{
		// Reuses the shared pool if one exists; otherwise builds a managed pool from the particle
		// prefab. If the prefab is missing, the pool stays null and the training view is never
		// shown.
		if (m_pTrainingEffectPool == null)
		{
			m_pTrainingEffectPool = DorvenexPools.GetNanoBotsFactoryTrainingEffectPool ();
			if (m_pTrainingEffectPool == null)
			{
				GameObject prefab = ResourceDefs.GetParticlesPrefab("FX_FactoryTraining");
				if (prefab != null)
				{
					ManagedSpawnPool pool = SpawnPool.Create<ManagedSpawnPool>(prefab, EFFECT_POOL_NAME, true, 7, 0);
					if (pool != null)
						((SpawnPool)pool).Start();
					m_pTrainingEffectPool = pool;
				}
			}
		}
	}
	
	public void SpawnSample(EnemyType eEnemy = EnemyType.ENEMY_NAE)
	{
		// Adds a sample only when the parade is idle. ENEMY_NAE means pick one of the eight listed
		// types at random.
		if (m_pParade != null && m_pParade.GetQueueCount() == 0)
		{
			if (eEnemy == EnemyType.ENEMY_NAE)
			{
				EnemyType[] randoms = {EnemyType.ENEMY_BEETLE, EnemyType.ENEMY_FIRE_BEETLE,
										EnemyType.ENEMY_MOSQUITO, EnemyType.ENEMY_SCARAB,
										EnemyType.ENEMY_SPIDER, EnemyType.ENEMY_TATU_BALL,
										EnemyType.ENEMY_THIEF, EnemyType.ENEMY_TICK};
				eEnemy = randoms[UnityEngine.Random.Range(0, randoms.Length)];
			}
			m_pParade.Add(eEnemy, true);
		}
	}
	
	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		// Training is only polled in managing or visiting mode.
		if (!GameModeChanger.IsManaging() && !GameModeChanger.IsVisiting())
			return;
		
		if (SceneBuildingInfo.IsTasksLoaded())
		{
			if (m_bWaitingTasks)
			{
				m_bWaitingTasks = false;
			}
			else
			{
				// When the head batch's countdown hits zero, the building is queued with the
				// production controller and the tick ends, so no feedback plays in the same tick.
				if (IsTraining() && GetRemainingTimeToCreate() == 0)
				{
					OnTrainTaskEnd();
					return;
				}
				else if (MayShowTrainAnimation())
				{
					// The parade takes the whole pending list only when it has nothing queued,
					// while the text below still shows one entry per tick.
					if (m_pParade != null && m_pParade.GetQueueCount() == 0)
						m_pParade.Add(m_vTrainedArmy, true);
					
					// Entries are always consumed from the front, in the order OnTrain recorded
					// them.
					int UIx = 0;
					ShowGameTextAnimation(m_vTrainedArmy[UIx]);
					m_vTrainedArmy.RemoveAt(UIx);
					
					//BETA - Forçar o Save do Game
					if (m_pTrainingTask != null && GameModeChanger.IsManaging())
					{
						WebServiceHandler inst = WebServiceHandler.GetInstance();
						inst.PushSave(WebServiceHandler.SaveType_e.Task,m_pTrainingTask.ToJson());
						inst.SyncServer();
					}
				}
			}
		}
		else
		{
			// Makes the first tick after loading a no-op, as described on m_bWaitingTasks.
			m_bWaitingTasks = true;
		}
	}
	
	
	public override void LoadAttributes(UnitData pData)
	{
		base.LoadAttributes(pData);
		m_iCapacity	= pData.GetCapacity();
	}

	protected override void OnCreate()
	{
		base.OnCreate();
	}
	
	public override void FromJsonObjectTask(JsonObjectHelper data)
	{
		// The base task handling always runs; training tasks are restored only in managing mode.
		base.FromJsonObjectTask(data);
		if (!GameModeChanger.IsManaging())
			return;
		
		if (data.IsInitialized())
		{
			TASK_TYPE e_task_type = data.GetEnum<TASK_TYPE>("e_task_type");
			switch (e_task_type)
			{	
				case TASK_TYPE.Training:
				{
					// A task that is already present is kept, so a later Training record does not
					// replace it.
					if (m_pTrainingTask == null)
					{
						bool bIsValid = SetTrainingTask(data);
						if (!bIsValid)
								return;
						
						UpdateProgressBalloon();	
						UpdatePillarsEffect();	
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the batch list in the order of the task details. If there are no details, it logs
	/// and returns false, leaving the current queue and task untouched.
	/// </summary>
	protected bool SetTrainingTask(JsonObjectHelper data)
	{
		BuildingTask task = new BuildingTask(this, TASK_TYPE.Training);
		task.FromJsonObject(data);
		if (task.GetTaskDetails().Count == 0)
		{
			Debug.LogError("Can't find UPGRADE details!", gameObject);
			return false;
		}
		
		List<Hashtable> taskList = task.GetTaskDetails();
		// Cleared only after validation, so a bad record does not wipe an existing queue.
		m_lTrainingArmyInfo.Clear();
		for (int i = 0; i < taskList.Count; i++)
		{
			TrainingArmyInfo info = new TrainingArmyInfo(new JsonObjectHelper(taskList[i]));
			m_lTrainingArmyInfo.Add(info);
		}
	
		//---
		m_lBuildingTask.Add(task);
		m_pTrainingTask = task;
		
		return true;
	}
	
	public override BuildingInformation GetInfo()
	{
		BuildingInformation info = base.GetInfo();		
		// Adds one line per batch showing remaining units, not the original amount.
		if (IsTraining())
		{
			info.m_sInfo += "\n-----\nTrainning List:";
			for (int i = 0; i < m_lTrainingArmyInfo.Count; i++)
			{
				TrainingArmyInfo trainInfo = m_lTrainingArmyInfo[i];
				info.m_sInfo += string.Format("\n{0} Lv. {1} x{2}",DorvenexUtility.EnemyTypeToString(trainInfo.m_eEnemyType),DorvenexUtility.ToLevelFormat ((int)trainInfo.m_iLevel,-1),trainInfo.GetRemainingAmount());
			}
		}
		
		return info;		
	}
	
	public override void OnDespawn()
	{
		base.OnDespawn();
		
		// The empty icon is removed along with the building.
		SetEmptyNotification(false);
	}
	
	public override void StartUpgrade(bool bIsFirstLevel, int? iReplaceDuration)
	{
		base.StartUpgrade(bIsFirstLevel, iReplaceDuration);
		
		// An upgrading factory never shows the empty icon; OnCancelUpgrade restores it if the
		// factory is idle and alive.
		SetEmptyNotification(false);
	}
	
	public override void OnCancelUpgrade()
	{
		base.OnCancelUpgrade();
		
		if (!IsTraining() && IsAlive())
			SetEmptyNotification(true);
	}
	
	public override Hashtable ToJsonHashtable()
	{
		Hashtable data = base.ToJsonHashtable();
		// Written only for this exact type, not for subclasses; the value is the camp's live state
		// at save time, read back into m_bCampWasFull.
		if (data != null && GetType() == typeof(NanoBotsFactory))
			data["cf"] = IsCampFull();
		
		return data;
	}
	
	public override void FromJsonObject(JsonObjectHelper data, int iVersion)
	{
		base.FromJsonObject(data, iVersion);
		
		if (data.IsInitialized() && data.ContainsKey("cf"))
		{
			m_bCampWasFull = data.GetBool("cf");
		}
	}
	
	public override void OnPlaceBuilding()
	{
		base.OnPlaceBuilding();
		
		// Re-aims the spawn particles at the nearest camp after the building moves.
		UpdateFX();
	}
	
	//#########################  NEW METHODS  ############################
	public void SetCapacity(int iCapacity)
	{
		m_iCapacity = (EncodedInt)iCapacity;
	}
	
	public int GetCapacity()
	{
		return m_iCapacity;
	}

	protected virtual void OnTrainTaskEnd()
	{
		// Hands this building to the production controller's queue; FixedUpdate calls it whenever
		// the head countdown reads zero.
		ArmyProductionController.GetInstance().AddQueue(this);
	}
	
	public bool IsFull()
	{
		// Example: capacity 20 with 3 remaining units of size 5 gives 15, which is not full.
		return GetTrainingAmount() >= GetCapacity();
	}
	
	protected bool IsCampFull()
	{
		// Looks only at the first camp found; with no camp it reports not full.
		NanoBotsCamp pCamp = BuildingsInfoManager.GetInstance().GetFirstBuilding<NanoBotsCamp>(BUILDING_TYPE.NanoBotsCamp);
		if (pCamp != null)
			return pCamp.IsFull();
		return false;
	}
	
	public bool WasCampFull()
	{
		return m_bCampWasFull;
	}
	
	public void SetCampWasFull(bool bFull)
	{
		// Only the change from full to not full triggers a send; repeated false calls do nothing.
		if (m_bCampWasFull && !bFull)
			Scheduler.Execute(SendTasksToServer);

		m_bCampWasFull = bFull;
	}
	
	public List<TrainingArmyInfo> GetTrainingArmyInfo()
	{
		// Returns the live queue, so callers that change it change this factory's state.
		return m_lTrainingArmyInfo;
	}
	
	public BuildingTask GetTrainingTask()
	{
		return m_pTrainingTask;
	}
	
	/// <summary>
	/// Returns how many units were really queued. It is 0 when the factory is full, the unit data
	/// is missing or not even one unit fits.
	/// </summary>
	public int AddTrain(EnemyType eEnemy, int iLevel, int iAmount = 1)
	{
		bool bIsTraining = IsTraining();
		int iTrainAmount = 0;
		int iTrainingAmount = GetTrainingAmount();
		if (iTrainingAmount < GetCapacity())
		{
			//-------------------------/
			UnitData? pUnitData = GameDataReader.GetEnemyData(eEnemy, iLevel);
			if (pUnitData != null)
			{
				int iUnitSize = DorvenexUtility.GetEnemySize(eEnemy, iLevel);
				// Clamped to the free capacity in unit size. With capacity 20, 12 in use, unit
				// size 3 and a request of 5: (20-12)/3 = 2 by integer division, so 2 are added.
				iTrainAmount = Mathf.Min(iAmount, Mathf.FloorToInt((GetCapacity() - iTrainingAmount) / iUnitSize));
				if (iTrainAmount > 0)
				{
					if (m_pTrainingTask == null)
					{
						m_pTrainingTask = new BuildingTask(this, TASK_TYPE.Training);
						m_pTrainingTask.SetRunning(true);
						m_pTrainingTask.ApplyNewId();
					}
					
					TrainingArmyInfo info = null;
					// Units merge into the last batch only when its enemy type matches; otherwise
					// a new batch is added at the tail.
					if (m_lTrainingArmyInfo.Count > 0 && m_lTrainingArmyInfo[m_lTrainingArmyInfo.Count - 1].m_eEnemyType == eEnemy)
						info = m_lTrainingArmyInfo[m_lTrainingArmyInfo.Count - 1];
					else
						info = null;

					if (info == null)
					{
						// The new batch and the task share this table, so later SetAmount calls
						// update the task detail too.
						Hashtable pDetails = new Hashtable();
						info = new TrainingArmyInfo(eEnemy, iLevel);
						info.m_pHashtable = pDetails;
						info.m_iDuration = pUnitData.Value.GetBuildTime();
						info.UpdateHashtable();
						m_lTrainingArmyInfo.Add(info);
						
						m_pTrainingTask.GetTaskDetails().Add(pDetails);
						m_lBuildingTask.Add(m_pTrainingTask);
						UpdateProgressBalloon();
					}
					
					info.SetAmount(info.GetAmount() + iTrainAmount);
					// Only one currency is charged, with Thorium taking priority when both prices
					// exist.
					if (pUnitData.Value.HasPriceThorium())
					{
						// The price is charged on the clamped amount that was actually added.
						int iPrice = m_pTrainingTask.GetSpentGold() + iTrainAmount * pUnitData.Value.GetPriceThorium();
						m_pTrainingTask.SetSpentGold(iPrice);
					}
					else if (pUnitData.Value.HasPriceNano())
					{
						int iPrice = m_pTrainingTask.GetSpentElixir() + iTrainAmount * pUnitData.Value.GetPriceNano();
						m_pTrainingTask.SetSpentElixir(iPrice);
					}
				}
			}
			
			if (iTrainAmount > 0)
				SetEmptyNotification(false);
		}
		
		// The training view is switched on only when the queue goes from empty to non-empty.
		if (!bIsTraining && IsTraining())
			SetTrainingViewEnabled(true);

		return iTrainAmount;
	}
	
	/// <summary>
	/// Finds the first batch matching both type and level. A batch created here gets no detail
	/// table and is not added to the task details.
	/// </summary>
	protected TrainingArmyInfo GetTrainingArmy(EnemyType eEnemy, int iLevel, bool bCreateIfNull = false)
	{
		TrainingArmyInfo info = null;
		for (int i = 0; i < m_lTrainingArmyInfo.Count; i++)
		{
			if (m_lTrainingArmyInfo[i].m_eEnemyType == eEnemy && (int)m_lTrainingArmyInfo[i].m_iLevel == iLevel)
			{
				info = m_lTrainingArmyInfo[i];
				break;
			}
		}
		if (bCreateIfNull && info == null)
		{
			info = new TrainingArmyInfo(eEnemy, iLevel);
			m_lTrainingArmyInfo.Add(info);
		}
		
		return info;
	}
	
	/// <summary>
	/// Weights by unit size: batches of 3 size-2 units and 1 size-5 unit total 11.
	/// </summary>
	public int GetTrainingAmount()
	{
		int iTotal = 0;
		for (int i = 0; i < m_lTrainingArmyInfo.Count; i++)
		{
			TrainingArmyInfo info = m_lTrainingArmyInfo[i];
			iTotal+= info.GetRemainingAmount() * DorvenexUtility.GetEnemySize(info.m_eEnemyType, info.m_iLevel);
		}
		return iTotal;
	}
	
	public bool IsTraining()
	{
		return m_lTrainingArmyInfo.Count > 0;
	}
	
	public bool IsRunningParade()
	{
		bool bIsRunning = false;
		if (m_pParade != null && m_pParade.GetQueueCount() > 0)
			bIsRunning = true;
		return bIsRunning;
	}
	
	public void OnFinishParade()
	{
		UpdateModelAnimation();
	}
	
	public bool IsPaused()
	{
		// A queue with a stopped task counts as paused.
		if (IsTraining())
			return !m_pTrainingTask.IsRunning();
		
		return false;
	}
	
	/// <summary>
	/// Adds the units to the army first, then marks them produced, which may remove the batch and
	/// restart the timer. It then refreshes an open training popup on the next fixed step and, when
	/// managing, records the units for feedback.
	/// </summary>
	public virtual void OnTrain(EnemyType eEnemy, int iLevel, int iAmount)
	{
		AddFinishedTrain(eEnemy, iLevel, iAmount);
		
		VelsaniaAudioList.GetInstance().Play("Unit_Created");
		RemoveTrainUnit(eEnemy, iLevel, iAmount);

		TrainArmyPopup pop = UIPopupManager.GetPopup<TrainArmyPopup>();
		if (pop != null && pop.IsOpen() && !pop.m_bIsFinishNow)
		{
			if (pop.GetFactory() == this)
			   Scheduler.ManagedExecute("NanoBotsFactory.OnTrain", pop.SetItensMedium, Time.fixedDeltaTime);
			else
				Scheduler.ManagedExecute("NanoBotsFactory.OnTrain", pop.SetItensLight, Time.fixedDeltaTime);
		}
		
		if (GameModeChanger.IsManaging())
		{
			bool bIsNewTrain = true;
			for (int i = 0; i < m_vTrainedArmy.Count; i++)
			{
				// Feedback entries are merged by unit type: the count accumulates and the level
				// becomes the latest one.
				if (m_vTrainedArmy[i].m_eUnitType == eEnemy)
				{
					ArmyData.ArmyInfo armyInfo = m_vTrainedArmy[i];
					armyInfo.m_iCount += iAmount;
					m_vTrainedArmy[i].m_iLevel = iLevel;
					
					bIsNewTrain = false;
					break;
				}						
			}
			if (bIsNewTrain)
				m_vTrainedArmy.Add(new ArmyData.ArmyInfo(eEnemy, iLevel, iAmount, AvailableSkin.Default, HeroType.NOT_DEFINED));
		}
	}
	
	protected virtual void AddFinishedTrain(EnemyType eEnemy, int iLevel, int iAmount)
	{
		//------------------Troop-----------------//
		int iBotLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eEnemy);
		SceneBuildingInfo.GetArmyData().AddTroop(eEnemy, iBotLevel, iAmount, AvailableSkin.Default, HeroType.NOT_DEFINED);
		// ClipUnits runs after each addition, so the added troops may be trimmed by the army data.
		SceneBuildingInfo.GetArmyData().ClipUnits();
		EventsHelper.TrainBotEvent(eEnemy, iAmount);
		
		//-----------------------------------------//
		if (GameModeChanger.IsManaging())
			Player.SerializeArmyData();
	}
	
	public void RemoveTrainUnit(EnemyType eEnemy, int iLevel, int iAmount)
	{
		// Without a matching type and level, nothing changes. A completed batch is removed with a
		// full timer reset.
		TrainingArmyInfo info = GetTrainingArmy(eEnemy, iLevel);
		if(info != null)
		{
			info.SetProducedCount(info.GetProducedCount()+iAmount);
			if (info.GetProducedCount() >= info.GetAmount())
				RemoveFromTraining(info);
		}
	}
	
	public void RemoveTrainUnit(EnemyType eEnemy, int iLevel, int iAmount, int iArrayPos, bool bUpdateResource = false)
	{
		// Addresses the batch by queue index. With bUpdateResource, the cost of iAmount units is
		// taken back out of the task's spent gold or elixir, using the same price choice as
		// AddTrain.
		TrainingArmyInfo info = m_lTrainingArmyInfo[iArrayPos];
		if(info != null)
		{
			info.SetProducedCount(info.GetProducedCount()+iAmount);
			if (bUpdateResource)
			{
				UnitData? pUnitData = GameDataReader.GetEnemyData(info.m_eEnemyType, (int)info.m_iLevel);
				if (pUnitData != null)
				{
					if (pUnitData.Value.HasPriceThorium())
					{
						int iPrice = m_pTrainingTask.GetSpentGold() - iAmount * pUnitData.Value.GetPriceThorium();
						m_pTrainingTask.SetSpentGold(iPrice);
					}
					else if (pUnitData.Value.HasPriceNano())
					{
						int iPrice = m_pTrainingTask.GetSpentElixir() - iAmount * pUnitData.Value.GetPriceNano();
						m_pTrainingTask.SetSpentElixir(iPrice);
					}
				}
			}
			
			
			if (info.GetProducedCount() >= info.GetAmount())
				RemoveFromTraining(info, true);
		}
	}
	
	public void RemoveFromTraining(TrainingArmyInfo info, bool bResetTimeOnlyIfHead = false)
	{
		bool bContinue = false;
		
		// bContinue decides whether the requested time is reset to now, which restarts the
		// countdown for the new head.
		if(bResetTimeOnlyIfHead)
		{
			if(m_lTrainingArmyInfo.Count >= 0  && ReferenceEquals(m_lTrainingArmyInfo[0], info))
				bContinue = true;
		}
		else
		{
			bContinue = true;
		}

		// The batch's detail table is removed from the task only if the batch was in the queue.
		if (m_lTrainingArmyInfo.Remove(info))
		{
			m_pTrainingTask.GetTaskDetails().Remove(info.m_pHashtable);
			
			if (bContinue)
				m_pTrainingTask.SetRequestedTime(DorvenexUtility.GetServerTime());
		}
			
		if (m_lTrainingArmyInfo.Count == 0)
		{
			// When the queue empties, the Training tasks are dropped locally and reported to the
			// server. In fighting mode this is done only for defensor types.
			ArrayList taskToRemove = RemoveTasks(TASK_TYPE.Training);
			
			//--[BETA]-- Removendo task do server
			if (GameModeChanger.IsFighting())
			{
				bool bIsEnemyTypeDefensor = DorvenexUtility.IsEnemyTypeDefensor(info.m_eEnemyType);
				if (bIsEnemyTypeDefensor)
				{
					WebServiceHandler.GetInstance().RemoveTasks(MiniJSON.JsonEncode(taskToRemove), TASK_TYPE.Training);
				}
			}
			else
			{
				WebServiceHandler.GetInstance().RemoveTasks(MiniJSON.JsonEncode(taskToRemove), TASK_TYPE.Training);
			}
			
			m_pTrainingTask = null;
			SetTrainingViewEnabled(false);
			
			// An empty factory shows the empty icon unless it is upgrading or dead.
			if (!IsUpgrading() && IsAlive())
    			SetEmptyNotification(true);
    			
    		UpdateProgressBalloon();
		}
	}
	
	// Training Functions
	
	protected int GetCreateCount()
	{
		// Counts how many full task durations have passed since the requested time; -1 when idle.
		// Example: a 30-second duration and 95 seconds elapsed give 3.
		if (!IsTraining())
			return -1;
		
		long iDuration = m_pTrainingTask.GetDuration();
		iDuration = DorvenexUtility.SecondsToTick(iDuration);
		
		long iCurrentTime = DorvenexUtility.GetServerTime() - m_pTrainingTask.GetRequestedTime();
		int createCount =(int)( iCurrentTime/iDuration );
		
		return createCount;
	}
	
	public long GetRemainingTimeToCreate()
	{
		// Time left for the current unit, in ticks, clamped to 0 once the duration has passed; -1
		// when idle.
		if (!IsTraining())
			return -1;
		
		long iDuration = m_pTrainingTask.GetDuration();
		iDuration = DorvenexUtility.SecondsToTick(iDuration);
		
		long iCurrentTime = DorvenexUtility.GetServerTime() - m_pTrainingTask.GetRequestedTime();
		if (iCurrentTime > iDuration)
			return 0;
		
		return (iDuration - iCurrentTime);
	}
	
	public long GetRemainingTimeToCreateAll()
	{
		if (!IsTraining())
			return -1;
		
		List<TrainingArmyInfo> vTrainingArmy = GetTrainingArmyInfo();
		long pTotalTime = 0;
		// Starts at 1 because the head batch is costed separately through
		// GetRemainingTimeToCreateTask(0), which accounts for elapsed time.
		for (int i = 1; i < vTrainingArmy.Count; i++)
		{
			int iRemaining = vTrainingArmy[i].GetRemainingAmount();
			long pTime = GameDataReader.GetEnemyData(vTrainingArmy[i].m_eEnemyType, vTrainingArmy[i].m_iLevel).Value.GetBuildTimeInTicks();
			pTotalTime		+=	iRemaining	*	pTime;
		}
		pTotalTime = Math.Max(0, pTotalTime);
		pTotalTime = pTotalTime + GetRemainingTimeToCreateTask(0);
		
		return pTotalTime;
	}
	
	/// <summary>
	/// Returns -1 when idle or for an out-of-range slot. Non-head slots are simply remaining units
	/// times build ticks.
	/// </summary>
	public long GetRemainingTimeToCreateTask(int iSlot)
	{
		if (!IsTraining())
			return -1;

		List<TrainingArmyInfo> vTrainingArmy = GetTrainingArmyInfo();
		if (iSlot < 0 || iSlot >= vTrainingArmy.Count)
			return -1;
		
		long pTime = 0;

		TrainingArmyInfo info = vTrainingArmy[iSlot];
		int iRemaining = info.GetRemainingAmount();
		long iBuildTimeInTicks = GameDataReader.GetEnemyData(info.m_eEnemyType, info.m_iLevel).Value.GetBuildTimeInTicks();
		pTime = iRemaining * iBuildTimeInTicks;
		if (iSlot == 0)
		{
			long pCurrentTime = DorvenexUtility.GetServerTime() - m_pTrainingTask.GetRequestedTime();
			pTime = pTime - pCurrentTime;
			// While paused, elapsed time may only eat into the unit already started. Example: 3
			// remaining at 10 ticks with 25 elapsed gives 30-25 = 5, raised to 20.
			if (iRemaining > 1 && !GetTrainingTask().IsRunning())
				pTime = Math.Max(iBuildTimeInTicks * (iRemaining - 1), pTime);
			else
				pTime = Math.Max(0, pTime);
		}
		
		return pTime;
	}

	public virtual void FinishAll()
	{
		// Finishes what fits in the available space via CalcFinishAll, passing slot 0 to the
		// controller for each batch.
		if (!IsTraining())
			return;
		

		ArmyData.ArmyInfo[] vTrainArray = CalcFinishAll();
		ArmyData BotsFinished = new ArmyData();
		if (vTrainArray.Length > 0)
		{
			for (int i = 0; i < vTrainArray.Length; i ++)
			{
				ArmyData.ArmyInfo info = vTrainArray[i];
				BotsFinished.AddTroop(info.m_eUnitType, info.m_iLevel, info.m_iCount, AvailableSkin.Default, HeroType.NOT_DEFINED);
				ArmyProductionController.GetInstance().FinishArmyTrain(this, 0, (int)info.m_iCount);
			}
			
			// The timer is reset only when more than one batch was finished.
			if (vTrainArray.Length > 1 && GetTrainingTask() != null)
				GetTrainingTask().SetRequestedTime(DorvenexUtility.GetServerTime());
			ArmyProductionController.GetInstance().UpdateCamps();
		}
		// The trained event fires only if some units were actually finished.
		if(BotsFinished.GetTotalArmyCount() > 0)
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnEnemyTrained, BotsFinished);
		}
	}
	
	/// <summary>
	/// Greedy in queue order: whole batches are taken while they fit, and the first that does not
	/// is split and ends the scan. Example: space 10, batch A of 3 size-2 units uses 6, and batch B
	/// of size-3 units gets floor(4/3) = 1.
	/// </summary>
	public virtual ArmyData.ArmyInfo[] CalcFinishAll(out bool bIsFinishAll)
	{
		bIsFinishAll = true;
		if (!IsTraining())
			return null;
		List<ArmyData.ArmyInfo> vTargetArmies = new List<ArmyData.ArmyInfo>();
		
		int iAvailableSpace = GetAvailableSpace();
		for (int i = 0; i < m_lTrainingArmyInfo.Count; i ++)
		{
			TrainingArmyInfo info = m_lTrainingArmyInfo[i];
			if (info != null)
			{
				int iSize;
				int iUnitSize = DorvenexUtility.GetEnemySize(info.m_eEnemyType, info.m_iLevel);
				int iRemainingAmount = info.GetRemainingAmount();
				iSize = iRemainingAmount * iUnitSize;
				if ( iAvailableSpace >= iSize)
				{
					iAvailableSpace -= iSize;
					vTargetArmies.Add(new ArmyData.ArmyInfo( info.m_eEnemyType, info.m_iLevel, iRemainingAmount, AvailableSkin.Default, HeroType.NOT_DEFINED));
				}
				else
				{
					int iAmount = Mathf.FloorToInt(((float)iAvailableSpace)/((float)iUnitSize));
					if (iAmount > 0)
					{
						iSize = iAmount*iUnitSize;
						iAvailableSpace -= iSize;
						vTargetArmies.Add(new ArmyData.ArmyInfo( info.m_eEnemyType, info.m_iLevel, iAmount, AvailableSkin.Default, HeroType.NOT_DEFINED));
					}
					
					bIsFinishAll = false;
					break;
				}
			}
		}
		return vTargetArmies.ToArray();
	}
	
	public ArmyData.ArmyInfo[] CalcFinishAll()
	{
		bool bIsFinishAll;
		return CalcFinishAll(out bIsFinishAll);
	}
	
	/// <summary>
	/// Virtual so subclasses can measure a different pool of space.
	/// </summary>
	protected virtual int GetAvailableSpace()
	{
		return DorvenexUtility.GetArmyAvailableSpace();
	}
	
	public virtual bool HasSpaceToCreate()
	{
		if (!IsTraining())
			return false;
				
		int iFreeSpace = GetAvailableSpace();
		// Checks room for just one unit of the head batch, not for the whole batch.
		int iNeededSpace = DorvenexUtility.GetEnemySize(m_lTrainingArmyInfo[0].m_eEnemyType, m_lTrainingArmyInfo[0].m_iLevel);
		if (iNeededSpace <= iFreeSpace)
			return true;
		
		return false;
	}

	public ArmyData.ArmyInfo[] GetTrainingArmyInfoArray()
	{
		if (!IsTraining())
			return null;
			
		// Snapshot of the queue with remaining amounts; null when idle.
		ArmyData.ArmyInfo[] info = new ArmyData.ArmyInfo[m_lTrainingArmyInfo.Count];
		
		for (int i = 0; i < m_lTrainingArmyInfo.Count; i ++)
		{
			TrainingArmyInfo infoTraining = m_lTrainingArmyInfo[i];
			info[i] = new ArmyData.ArmyInfo( infoTraining.m_eEnemyType, infoTraining.m_iLevel, infoTraining.GetRemainingAmount(), AvailableSkin.Default, HeroType.NOT_DEFINED);
		}
		
		return info;
	}
	
	public virtual void SetTrainingViewEnabled(bool bEnabled)
	{
		// The effect is spawned once, parented to the elevator, and then only toggled. Nothing
		// happens without a pool or a BuildingModelNanoBotFactory model.
		if (m_pTrainingEffectPool == null)
			return;
		
		SpawnPool pool = m_pTrainingEffectPool;
		BuildingModelNanoBotFactory pModel = m_pBuildingModel as BuildingModelNanoBotFactory;
		
		if (pModel != null)
		{
			if (m_pNewTrainingFx == null)
			{
				GameObject pFx = pool.Spawn();
				m_pNewTrainingFx = pFx;
				
				Transform pElevator = pModel.GetElevator();
				pFx.transform.parent = pElevator;
				pFx.transform.position = pElevator.position;
			}
			m_pNewTrainingFx.SetActive(bEnabled);
		}
	}
	
	// MODEL OVERRIDE
	protected override void SetModelAsset(int iLevel)
	{
		base.SetModelAsset(iLevel);
		UpdatePillarsEffect();
	}
	
	public void UpdatePillarsEffect()
	{
		// The empty icon shows only for a factory that is idle, not full and not upgrading.
		if (IsTraining() || IsFull() || IsUpgrading())
			SetEmptyNotification(false);
		else
			SetEmptyNotification(true);

		// The training view is synced here only for pillar-style models.
		if (m_pBuildingModel is IPillarModel)
			SetTrainingViewEnabled(IsTraining());
	}
	
	//=================================================
	protected override bool MayShowProgressBalloon()
	{
		// The balloon also shows for training, not just for the base progress.
		if (base.MayShowProgressBalloon())
			return true;
		
		if (IsTraining())
			return true;
		
		return false;
	}
	
	protected bool MayShowTrainAnimation()
	{
		// The timer is checked only when feedback is pending. It passes during a tutorial or when
		// no popup is blocking.
		if (m_vTrainedArmy.Count > 0 && m_pTrainFeedbackTimer.MayEndFrame())
		{
			if (Tutorial.IsRunning())
				return true;
			
			if (UIPopupManager.GetInstance().IsFreePopup())
				return true;
		
			return false;
		}
		return false;
	}
	
	public void ShowGameTextAnimation(ArmyData.ArmyInfo pArmy)
	{
		if (pArmy == null)
			return;
		
		// The level shown is the researched bot level, not the level stored in the entry.
		int iBotLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(pArmy.m_eUnitType);
		string pMessage = Lokaki.GetText ("Army_Factory_Unit_Create")
			                       .Replace ("<BotAmount>", UtilityScript.ThousandFormat(pArmy.m_iCount,false))
			                       .Replace ("<BotName>", DorvenexUtility.EnemyTypeToString(pArmy.m_eUnitType))
			                       .Replace ("<BotLevel>", DorvenexUtility.ToLevelFormat(iBotLevel,-1));
		ShowGameTextAnimation(pMessage, Color.cyan, false);
	}
	
	
	public override long GetProgressRemainingTick()
    {
    	long tick = base.GetProgressRemainingTick();
    	// A base value of -1 means the base has no progress of its own, so the per-unit training
    	// countdown is used.
    	if (tick == -1)
    	    tick = GetRemainingTimeToCreate();
    	    
    	return tick;
    }
    
    public override long GetProgressTotalTime()
    {
    	long tick = base.GetProgressTotalTime();
    	if (tick == -1 && IsTraining())
    	{
    		// Uses the head batch's stored duration in seconds, converted to ticks.
    		int tick_by_seconds = (int)m_lTrainingArmyInfo[0].m_iDuration;
    		return DorvenexUtility.SecondsToTick(tick_by_seconds);
    	}
    	    
   		return tick;
    }
    
    public override string GetStateText()
    {
    	string state = base.GetStateText();
   		// Fills in training status only when the base produced no text and the factory is not
   		// upgrading.
   		if (!IsUpgrading() && string.IsNullOrEmpty(state) && IsTraining())
   		{
   			if (IsPaused())
   				state = GetPausedStateString();
   			else
   		    	state = Lokaki.GetText("Training_Unit_Status").Replace("<UnitName>", DorvenexUtility.EnemyTypeToString(m_lTrainingArmyInfo[0].m_eEnemyType));
   		}
   		
   		return state;
    }
    
    public override bool ShowProgress()
    {
    	// Check order matters: an upgrade is shown only in managing mode, and otherwise repairing
    	// or paused training hides the bar.
    	if (!GameModeChanger.IsManaging() && IsUpgrading())
    		return false;
    		
    	if (IsUpgrading())
    		return true;
    	
		if (IsRepairing())
			return false;
			
    	if (IsPaused())
    		return false;

   		return true;
    }
    
    protected virtual string GetPausedStateString()
    {
    	return Defs.GUI_LIGHT_RED_COLOR + Lokaki.GetText("Training_Stop_Status");
    }
	
	/// <summary>
	/// The parameter means whether to show the icon. Outside managing mode it is forced off, so the
	/// icon is despawned there.
	/// </summary>
	public virtual void SetEmptyNotification(bool bIsTraining)
	{
		if (!GameModeChanger.IsManaging())
			bIsTraining = false;
		
		if(bIsTraining)
		{
			if(m_pNotification == null)
			{
				BuildNotifyIcon notify = DorvenexPools.SpawnIconEmpty();
				if(notify != null)
				{
					m_pNotification = notify;
					notify.SetTarget(this);
				}
			}
		}
		else
		{
			if(m_pNotification != null)
			{
				DorvenexPools.GetIconEmptyPool().Despawn(m_pNotification.gameObject);
				m_pNotification = null;
			}
		}
	}
	
	public void SendTasksToServer()
	{
		// With no training task, any pending task save is cleared instead of sent.
		BuildingTask task = GetTrainingTask();
   	
   		if (task != null)
   		{
			WebServiceHandler webInstance = WebServiceHandler.GetInstance();
			webInstance.m_ServerDefs.GetSSO();
			webInstance.PushSave(WebServiceHandler.SaveType_e.Task, task.ToJson());
			webInstance.SyncServer(-1, OnRegisterTaskResponse);
   		}
   		else
   		{
   			WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Task);
   		}
	}
	
	public void AnimateElevatorDown(CommonDefs.SimpleCommand delOnCompleteAnim)
	{
		// Chain: the elevator drops 5 units from its initial position, AnimateElevatorUp raises
		// it, and OnFinishAnimElevator runs the callback. Particles are off on the way down and on
		// for the rise.
		m_delOnCompleteAnim = delOnCompleteAnim;
		m_bIsAnimating = true;
		SetEffectEnabled(false);
		BuildingModelNanoBotFactory model = m_pBuildingModel as BuildingModelNanoBotFactory;
		if (model != null)
		{
			Transform pElevator = model.GetElevator();
			// Stops any running elevator animation so the chains do not overlap.
			EZAnimator.instance.Stop(pElevator.gameObject);
			AnimatePosition.Do(pElevator.gameObject, EZAnimation.ANIM_MODE.FromTo, model.GetElevatorInitPos(), model.GetElevatorInitPos() - new Vector3(0,5f,0), new EZAnimation.Interpolator(EZAnimation.backIn), 1f, 0.5f, null, AnimateElevatorUp);
		}
	}
	
	private void AnimateElevatorUp(EZAnimation anim)
	{
		anim.Stop();
		
		BuildingModelNanoBotFactory model = m_pBuildingModel as BuildingModelNanoBotFactory;

		SetEffectEnabled(true);
		if (model != null)
		{
			VelsaniaAudioList.GetInstance().Play ("Select_Camp");
			
			Transform pElevator = model.GetElevator();
			// Rises 5 units from the current local position rather than from a stored one.
			AnimatePosition.Do(pElevator.gameObject, EZAnimation.ANIM_MODE.To, pElevator.localPosition + new Vector3(0,5f,0), new EZAnimation.Interpolator(EZAnimation.backOut), 1.25f, 0.25f, null, OnFinishAnimElevator);
		}
	}
	
	private void OnFinishAnimElevator(EZAnimation anim)
	{
		anim.Stop();
		m_bIsAnimating = false;
		//Actions
		if (m_delOnCompleteAnim != null)
		{
			m_delOnCompleteAnim();
			// Cleared after the call so a later chain cannot run it twice.
			m_delOnCompleteAnim = null;
		}
	}
	
	public void SetEffectEnabled(bool bEnabled)
	{
		if (m_pOnSpawnFX != null)
		{
			if (bEnabled)
				m_pOnSpawnFX.Play();
			else
				m_pOnSpawnFX.Stop();
			
			// The particle object is also deactivated, not only stopped.
			m_pOnSpawnFX.gameObject.SetActive(bEnabled);
		}
	}

	private void InitFX()
	{
		GameObject pPrefab = ResourceDefs.GetParticlesPrefab("FX_factoryUnit");
		// The particle object starts disabled at the building's origin, aimed at the nearest camp.
		GameObject pFx = UnityEngine.Object.Instantiate(pPrefab) as GameObject;
		m_pOnSpawnFX = pFx.GetComponent<ParticleSystem>();
		if (m_pOnSpawnFX != null)
		{
			m_pOnSpawnFX.transform.parent = transform;
			m_pOnSpawnFX.transform.localPosition = Vector3.zero;
			SetEffectEnabled(false);
			
			BaseBuilding pCamp = this.GetClosestBuildingOfType(BUILDING_TYPE.NanoBotsCamp);
			if (pCamp != null)
			{
				Vector3 pEulerOld = m_pOnSpawnFX.transform.eulerAngles;
				m_pOnSpawnFX.transform.LookAt(pCamp.transform);
				// Keeps the original pitch and roll and takes only the yaw from LookAt, so the
				// effect turns toward the camp without tilting.
				m_pOnSpawnFX.transform.eulerAngles = new Vector3(pEulerOld.x, m_pOnSpawnFX.transform.eulerAngles.y, pEulerOld.z);
			}
		}
	}
	
	public void UpdateFX()
	{
		BaseBuilding pCamp = this.GetClosestBuildingOfType(BUILDING_TYPE.NanoBotsCamp);
		if (pCamp != null)
		{
			// Re-aiming also stops the effect; AnimateElevatorUp turns it back on.
			SetEffectEnabled(false);
			Vector3 pEulerOld = m_pOnSpawnFX.transform.eulerAngles;
			m_pOnSpawnFX.transform.LookAt(pCamp.transform);
			m_pOnSpawnFX.transform.eulerAngles = new Vector3(pEulerOld.x, m_pOnSpawnFX.transform.eulerAngles.y, pEulerOld.z);
		}
	}
}

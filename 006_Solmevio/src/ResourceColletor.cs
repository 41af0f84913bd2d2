/*
 * Runs a resource extractor building that accumulates Nano or Thorium over time, lets the player
 * collect it into their stockpile, and gives up part of it when damaged in a raid. Each frame,
 * Update calls UpdateCollectedResource. Once tasks are loaded, it either credits the whole gap
 * since m_iLatestCollectTime in one step or adds fractional per-frame production through
 * m_fProductionTimer. Both paths end in AddResource and SetResource, which clamp the stock to
 * capacity. A boost multiplies the base speed until its start plus duration in server ticks, and
 * it drives the model's time scale and a pooled particle effect. LoadAttributes must run before
 * production so that capacity and per-second speed are set, and the stock, collect time and boost
 * fields are saved and restored through the versioned JSON methods.
 */
using System;
using System.Collections;
using UnityEngine;

public class ResourceColletor : BaseBuilding, IStealableBuilding, IBoostable, ICollectableObject
{
	#region Properties

	/// <summary>
	/// The stored value can exceed capacity when written directly through SetResourceCount or
	/// FromJsonObject, because only SetResource clamps it; GetResourceCount caps the read at
	/// capacity.
	/// </summary>
	protected EncodedInt m_iResourceCount; // NOTE: Jangan langsung diakses, gunakan funci GetResourceCount()!
	/// <summary>
	/// The offline catch-up in UpdateCollectedResource measures production from this point, so
	/// every collection, applied steal, production step and cancelled upgrade moves it forward.
	/// </summary>
	protected EncodedLong m_iLatestCollectTime; // dalam ticks waktu server.
	protected EncodedLong m_iBoostProductionStart; // dalam ticks waktu server
	protected EncodedLong m_iBoostProductionDuration; // dalam ticks
	/// <summary>
	/// A value of zero or below means no boost, because HasBoost only checks that this is above
	/// zero; CancelBoost ends a boost by setting it to 0.
	/// </summary>
	protected float m_fBoostProductionFactor; // 1.0f dan up
	protected RESOURCE_TYPE m_eResourceType;
	protected EncodedInt m_iCapacity;
	protected EncodedInt m_iProductionPerHour;
	/// <summary>
	/// Holds -1 after OnCreate until LoadAttributes computes it; the per-frame path in
	/// UpdateCollectedResource skips production while the reported speed is negative.
	/// </summary>
	protected float m_fProductionSpeed; // resource/detik. Lihat ResourceColletor.ProductionRateToProductionSpeed(int)
	/// <summary>
	/// Fractional production carried between frames: whole units move into the stock and only the
	/// remainder stays here.
	/// </summary>
	protected float m_fProductionTimer;
	protected bool m_bWaitingTasks; // untuk paksa update resource (melalui properti latestCollectTime) saat Tasks siap.
	protected bool m_bUpdatedResources; // Sudah mendapatkan info resource per day untuk stealing.
	/// <summary>
	/// The last steal amount seen by HasChangedStealMark, so TakeDamage shows the stolen-resource
	/// effect only when the amount changes.
	/// </summary>
	protected int m_iLatestStealMark;

	protected CollectResourceBalloon m_pBalloon;

	protected const String EFFECT_PREFAB_PATH = "Prefabs/Pools/";
	/// <summary>
	/// The &lt;ResourceType&gt; placeholder is replaced with the resource enum name to form the
	/// pool name; prefixed with EFFECT_PREFAB_PATH, it is also the path the pool prefab is loaded
	/// from.
	/// </summary>
	protected const String EFFECT_PREFAB_NAME = "ResourceBoost<ResourceType>Pool";
	protected SpawnPool m_pBoostedEffectPool;
	protected ParticlePoolObject m_pBoostedEffectParticle;

	/// <summary>
	/// Incremented on every CollectResource call, including calls that collect nothing.
	/// </summary>
	protected int m_iCollectTapCount;
	/// <summary>
	/// Null until the first successful collection; MayCollect and GetElapsedTimeSinceLatestCollect
	/// then apply no cooldown.
	/// </summary>
	protected Nullable<long> m_iCollectTapTime;

	/// <summary>
	/// Set on the first lookup, so the search and load run once, even when both fail and the pool
	/// stays null.
	/// </summary>
	protected bool m_bPoolInitialized;

	#endregion

	#region Class Methods

	protected override void Update ()
	{
		base.Update ();

		// Called every frame after the base update; in replay mode it returns at once.
		UpdateCollectedResource ();
	}

	protected virtual void OnDestroy ()
	{
		if (m_pBalloon != null)
		{
			// Detaches the pooled balloon so it stops following this building once the building is
			// gone.
			m_pBalloon.SetTarget (null);
			m_pBalloon = null;
		}
	}

	public override void Kill (Transform pDamageCauser)
	{
		base.Kill (pDamageCauser);

		// After death MayPlayAnimationIdle is false, so an animated model is stopped here.
		UpdateModelAnimation ();
	}

	#endregion

	#region Building Creation

	#region Base Building Methods

	protected override void OnCreate()
	{
		base.OnCreate();
		// A negative speed marks production as not configured until LoadAttributes sets it.
		m_fProductionSpeed = -1f;
	}

	#endregion

	#region Implement IDamageable

	public override float TakeDamage(float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE pAttackType, BaseUnity pDamageCauser)
	{
		base.TakeDamage(fDamage, pHitPoint, eDamageType, pAttackType, pDamageCauser);

		// tampilkan tanda resource yg dicuri
		if (!IsDead())
		{
			// The amount uses the health just reduced by the base call. For example, a hit that
			// changes the rounded amount from 10 to 12 shows the effect, while a hit that leaves
			// it at 12 shows nothing.
			int iNewStealMark = CalcStealResource(GetHealthPercentage());
			if (HasChangedStealMark(iNewStealMark))
			{
				// A collector holds a single resource type, so at most one of these two effects
				// plays per change.
				if (HasNano())
				{
					BuildingStolenResource.GetInstance ().ShowStealingResourceEffect (this, RESOURCE_TYPE.Nano, false);
				}
				if(HasThorium())
				{
					BuildingStolenResource.GetInstance ().ShowStealingResourceEffect (this, RESOURCE_TYPE.Thorium, false);
				}
			}
		}

		// Returns the incoming damage as passed in, not a value from the base call.
		return fDamage;
	}

	#endregion

	#endregion

	#region Initialize

	public override void LoadAttributes(UnitData pData)
	{
		base.LoadAttributes(pData);

		// Harus pukul ExtractorNano or ExtractorThorium!
		if (m_pBuildingSettings.m_eBuildingType == BUILDING_TYPE.ExtractorNano)
		{
			m_eResourceType = RESOURCE_TYPE.Nano;
		}
		else if(m_pBuildingSettings.m_eBuildingType == BUILDING_TYPE.ExtractorThorium)
		{
			m_eResourceType = RESOURCE_TYPE.Thorium;
		}
		else
		{
			// Any other building type still gets a resource type so later switches have one, and
			// the warning reports the type it got.
			m_eResourceType = RESOURCE_TYPE.Thorium;
			Debug.LogWarning("Class ResourceColletor has INVALID Building type \"" + m_pBuildingSettings.m_eBuildingType + "\"", gameObject);
		}

		m_iCapacity = pData.GetCapacity();
		m_iProductionPerHour = pData.GetProduction();

		float time = (float)GetResourceCapacity() / (float)GetProductionRate();
		// Converts the per-hour rate to units per second; for example, 1800 per hour gives 0.5.
		m_fProductionSpeed = ProductionRateToProductionSpeed(GetProductionRate());
		
		// Cleared so that the first CalcStealResource after loading runs UpdateCollectedResource
		// before reading the stock.
		m_bUpdatedResources = false;

		m_iLatestStealMark = 0;
		m_iCollectTapCount = 0;
	}

	#endregion

	#region After Upgrade, Before Tasks loaded

	#region Modify general attributes outsite Update()

	public override void OnCompleteBuildingTask ()
	{
		// Add difference time for resource for upgrading building.
		long iDiffTimeShouldServerTimeAlsoActuallyUpgradeDuration = GetUpgradeDuration() - GetUpgradeRemainingTicks();
		// Moves the collect time forward by the elapsed part of the upgrade (duration minus
		// remaining ticks), so time spent upgrading is not credited as production. For example, a
		// finished one-hour upgrade adds one hour to the time StartUpgrade set.
		m_iLatestCollectTime += iDiffTimeShouldServerTimeAlsoActuallyUpgradeDuration;

		base.OnCompleteBuildingTask();

		UpdateResourceBalloon ();
	}

	protected override void OnCompleteUpgrade()
	{
		base.OnCompleteUpgrade();
	}

	protected override void OnCompleteBuilding()
	{
		base.OnCompleteBuilding();
	}

	public override void OnCancelUpgrade()
	{
		base.OnCancelUpgrade();

		// Restarts production from now, so the time spent in the cancelled upgrade yields nothing.
		m_iLatestCollectTime = DorvenexUtility.GetServerTime();
	}

	#endregion

	#region Serializable

	public override Hashtable ToJsonHashtable()
	{
		Hashtable jBuildingData = base.ToJsonHashtable();

		if(jBuildingData != null)
		{
			// VER3 writes short keys plus the three boost fields; VER1 and VER2 write only the
			// stock and the collect time, so no boost is saved under them.
			switch(BaseBuilding.SERIALIZABLE_CURRENT)
			{
			case BaseBuilding.SERIALIZABLE.VER1:
			case BaseBuilding.SERIALIZABLE.VER2:
				// The encoded values are written as strings; FromJsonObject reads them back with
				// GetInt and GetLong.
				jBuildingData.Add("iResourceCount", m_iResourceCount.ToString());
				jBuildingData.Add("iLatestCollectTime", m_iLatestCollectTime.ToString());
				break;
			case BaseBuilding.SERIALIZABLE.VER3:
				jBuildingData.Add("rc", m_iResourceCount.ToString());
				jBuildingData.Add("lc", m_iLatestCollectTime.ToString());
				jBuildingData.Add("bss", m_iBoostProductionStart.ToString());
				jBuildingData.Add("bsd", m_iBoostProductionDuration.ToString());
				jBuildingData.Add("bsf", m_fBoostProductionFactor);
				break;
			default:
				// An unknown version still returns the base data, only without the collector
				// fields.
				Debug.LogError("Version " + BaseBuilding.SERIALIZABLE_CURRENT + " not compatible", gameObject);
				break;
			}
		}

		return jBuildingData;
	}
	
	public override void FromJsonObject(JsonObjectHelper data, int iVersion)
	{
		base.FromJsonObject(data, iVersion);

		if(data.IsInitialized ())
		{
			switch(iVersion)
			{
			case (int)BaseBuilding.SERIALIZABLE.VER1:
			case (int)BaseBuilding.SERIALIZABLE.VER2:
				// Missing keys default to -1. For VER3 a missing bsf gives a factor of -1, which
				// HasBoost treats as no boost.
				m_iResourceCount = data.GetInt("iResourceCount", -1);
				m_iLatestCollectTime = data.GetLong("iLatestCollectTime", -1);
				break;
			case (int)BaseBuilding.SERIALIZABLE.VER3:
				m_iResourceCount = data.GetInt("rc", -1);
				m_iLatestCollectTime = data.GetLong("lc", -1);
				m_iBoostProductionStart = data.GetLong("bss", -1);
				m_iBoostProductionDuration = data.GetLong("bsd", -1);
				m_fBoostProductionFactor = data.GetFloat("bsf", -1);
				break;
			default:
				Debug.LogError("Version " + iVersion + " not compatible", gameObject);
				break;
			}
			
			// Settings are reloaded after the fields are read, for known and unknown versions
			// alike.
			LoadSettings(m_pBuildingSettings);
		}
	}

	#endregion

	public override BuildingInformation GetInfo()
	{
		BuildingInformation info = base.GetInfo();

		// Appends a new line with the resource name and the capped stock over capacity, both
		// thousand-formatted.
		info.m_sInfo += string.Format("\n{0}: {1}/{2}",
		                              DorvenexUtility.ResourceTypeToString(GetResourceType()),
		                              UtilityScript.ThousandFormat(GetResourceCount(), false), UtilityScript.ThousandFormat(GetResourceCapacity(), false));

		return info;
	}
	#endregion

	#region Building Upgrade

	public override void StartUpgrade (bool bIsFirstLevel)
	{
		base.StartUpgrade (bIsFirstLevel);

		m_iLatestCollectTime = DorvenexUtility.GetServerTime(); // Update supaya tidak dianggap sedang collect resource selama upgrade.

		// A first-level build leaves the balloon as it is; later upgrades hide it while the
		// upgrade runs.
		if (!bIsFirstLevel && m_pBalloon != null) {
			m_pBalloon.UpdateVisibility(false);
		}
	}

	#endregion

	#region Bar, Tap, Selectable

	public override void OnTasksLoaded()
	{
		base.OnTasksLoaded();

		// Once tasks are known, the balloon is attached again with the current model height.
		UpdateResourceBalloon ();
	}

	protected override void SetBuildingModel(BuildingModel pModel)
	{
		base.SetBuildingModel(pModel);

		// A new model can change the building height, so the balloon offset is refreshed.
		UpdateResourceBalloon ();
	}

	protected void UpdateResourceBalloon()
	{
		var pCollectBalloonsList = DorvenexPools.GetCollectResourceBalloonPool();
		
		// Balloons exist only in managing mode; in other modes an existing balloon is left
		// untouched.
		if(GameModeChanger.IsManaging())
		{
			if(m_pBalloon == null && pCollectBalloonsList != null)
			{
				// Spawned once from the pool and reused, so later calls only reset target, offset
				// and visibility.
				m_pBalloon = pCollectBalloonsList.Spawn<CollectResourceBalloon>();
			}
			
			if(m_pBalloon != null)
			{
				m_pBalloon.SetTarget(this);
				m_pBalloon.SetPreOffset(GetHeightAsVector3());
				// Starts hidden; SetResource later calls UpdateVisibility(true) whenever the stock
				// is set.
				m_pBalloon.SetVisible(false, false);
			}
		}
	}


	public void UpdateCollectedResource()
	{
		if(GameModeChanger.IsReplay())
		{
			// In replay m_bUpdatedResources stays false, so each steal calculation calls this
			// method again.
			return;
		}

		// Set before the active check, so an inactive building also counts as updated for
		// stealing.
		m_bUpdatedResources = true;

		if(IsActive())
		{
			// Until tasks are loaded, the catch-up waits on m_bWaitingTasks; the first frame after
			// they load credits the whole gap at once.
			if(SceneBuildingInfo.IsTasksLoaded())
			{
				int iProductionJustCollected = 0;
				
				if(m_bWaitingTasks)
				{
					m_bWaitingTasks = false;

					// Ticks elapsed since the last collect time, all of which are to be credited
					// now.
					long iProductionStartTimer = DorvenexUtility.GetServerTime() - m_iLatestCollectTime;

					// Apply boost production speed
					if (HasBoost ())
					{
						// The boost end is measured from the last collect time. For example, with
						// a collect at 0, a boost from 0 lasting 1 h and now at 3 h, 1 h is
						// credited at boosted speed, the boost is cancelled, and the other 2 h use
						// base speed below.
						long iBoostFinishTimer = (m_iBoostProductionStart + m_iBoostProductionDuration) - m_iLatestCollectTime;
						if(iProductionStartTimer > iBoostFinishTimer)
						{
							iProductionJustCollected = GetProductionByTime(iBoostFinishTimer);
							CancelBoost();
							iProductionStartTimer -= iBoostFinishTimer;
						}
						else
						{
							// The boost still runs past now, so the effect is shown and the whole
							// gap below is credited at boosted speed.
							SetBoostEffectVisible(true);
						}
					}

					// Sisa waktu dikali produksi normal
					if(iProductionStartTimer > 0)
					{
						iProductionJustCollected += GetProductionByTime(iProductionStartTimer);
					}
				}
				else if(!GameModeChanger.IsFighting()) // show produktion speed only on mode managing
				{
					// The per-frame path, which only runs outside fighting mode.
					if (GetProductionSpeed() >= 0)
					{
						m_fProductionTimer += GetProductionSpeed() * Time.deltaTime;
						if(IsFull())
						{
							// While full, the timer is held at 1 or below, so no backlog builds up
							// to be credited right after a collection.
							m_fProductionTimer = Mathf.Clamp01(m_fProductionTimer);
						}
						else if(m_fProductionTimer >= 1)
						{
							// For example, a timer of 2.3 adds 2 units and keeps 0.3.
							iProductionJustCollected = Mathf.FloorToInt(m_fProductionTimer);
							m_fProductionTimer -= iProductionJustCollected;
						}
					}
					
					// A boost that expires while running is ended here.
					if(HasBoost() && GetBoostRemainingTime() <= 0)
					{
						CancelBoost();
					}
				}
				
				if(iProductionJustCollected > 0)
				{
					AddResource(iProductionJustCollected);
					// The collect time moves only when something was added, so short gaps keep
					// counting from the older time.
					m_iLatestCollectTime = DorvenexUtility.GetServerTime();
				}
			}
			else
			{
				m_bWaitingTasks = true;
			}
		}
	}

	public int GetResourceCapacity ()
	{
		return m_iCapacity;
	}

	public int GetProductionRate()
	{
		return m_iProductionPerHour;
	}

	public bool IsFull()
	{
		// Uses the capped count, so a stored count above capacity still reads as full.
		return GetResourceCount() >= GetResourceCapacity();
	}

	public virtual int CollectResource()
	{
		int iCollectedResource = 0;

		m_iCollectTapCount++;

		ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu> ();
		if (pManagementMenu) {
			// Resource callbacks on the menu are paused while the player totals change, and they
			// are turned back on after the switch.
			pManagementMenu.SetIgnoreResourceCallback(true);
		}

		TutorialBaseManagement.Finish (new string[] {"CollectThorium_Dialogue2AndWaitCollect", "CollectNano_Dialogue1AndWaitCollect"});

		switch(GetResourceType())
		{
		case RESOURCE_TYPE.Nano:
			// The value AddNano or AddThorium returns, not the stock, is what is removed from the
			// collector below; any part it does not return stays here.
			iCollectedResource = Player.GetInstance().GetData().AddNano(GetResourceCount());
			break;
		case RESOURCE_TYPE.Thorium:
			iCollectedResource = Player.GetInstance().GetData().AddThorium(GetResourceCount());
			break;
		default:
			Debug.LogWarning("No resource type for " + name, gameObject);
			break;
		}

		if (pManagementMenu)
		{
			pManagementMenu.SetIgnoreResourceCallback(false);
		}

		if(iCollectedResource > 0)
		{
			// The amount is queued for the web service, and a scene save is scheduled with zero
			// delay.
			WebServiceHandler.GetInstance().AddPendingResource(m_eResourceType, iCollectedResource);

			DorvenexUtility.ShowResourceFloatingText(GetTransform().position, iCollectedResource, m_eResourceType, 2);
			BaseBuilding.ScheduledSaveScene(0.0f);

			// The production start and the 30-second tap cooldown in MayCollect both restart from
			// this moment.
			m_iLatestCollectTime = DorvenexUtility.GetServerTime();
			m_iCollectTapTime = DorvenexUtility.GetServerTime();
			// For example, a stock of 800 with 500 accepted leaves 300.
			m_iResourceCount = GetResourceCount() - iCollectedResource;

			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnResourceCollected, m_eResourceType, iCollectedResource);
			Player.SerializePlayer();

			if(m_eResourceType == RESOURCE_TYPE.Thorium)
			{
				AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.THORIUM_COLLECTED, iCollectedResource, false);
			}
			if(m_eResourceType == RESOURCE_TYPE.Nano)
			{
				// Nano collections count toward the OIL_COLLECTED achievement.
				AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.OIL_COLLECTED, iCollectedResource, false);
			}
		}
		else
		{
			// A zero result is shown as the storage-full label.
			ShowGameTextAnimation(Lokaki.GetText("Label_Storage_Full"), new Color(1f, 0.5764706f, 0.5764706f));
		}

		// Re-evaluates the idle animation; a collector that stopped when full can start again once
		// its stock drops.
		UpdateModelAnimation ();

		return iCollectedResource;
	}

	public virtual void SetResource(int iAmount)
	{
		// Fullness before the change is kept, so the animation refreshes only on the step into
		// full.
		var bIsFull = IsFull ();

		// Clamped to 0 through capacity; for example, capacity 500, stock 490 and 30 added stores
		// 500.
		m_iResourceCount = Mathf.Clamp(iAmount, 0, GetResourceCapacity());

		if(m_pBalloon != null)
			m_pBalloon.UpdateVisibility(true);

		// IMPORTANT: especially for OnCreate. Update once to animasi for full.
		if (!bIsFull && IsFull()) {
			UpdateModelAnimation();
		}
	}

	public virtual void AddResource(int iAmount)
	{
		// Reads the raw stored count, not the capped one.
		SetResource((int)m_iResourceCount + iAmount);
	}

	public RESOURCE_TYPE GetResourceType()
	{
		return m_eResourceType;
	}

	public bool MayCollect()
	{
        if (IsActive() && !IsRepairing() && GetBuildingState() != BuildingState.DESTROYED && HasCollectableResource())
		{
			// After the first successful collection, a new collection is blocked until 30 seconds
			// have passed since it.
			if (m_iCollectTapTime.HasValue && GetElapsedTimeSinceLatestCollect() < DorvenexUtility.SecondsToTick(30f))
			{
				return false;
			}
			return true;
		}
		return false;
	}

	public virtual int GetResourceCount()
	{
		// Caps reads at capacity, whatever the stored value holds.
		return RenrenorMath.GetMinI(m_iResourceCount, GetResourceCapacity());
	}

	public float GetResourcePercentage()
	{
		int iResourceCount = GetResourceCount();
		int iResourceCapacity = GetResourceCapacity();
		return (float)iResourceCount / (float)iResourceCapacity;
	}

	public bool HasCollectableResource()
	{
		return GetResourceCount() > 0;
	}
	#endregion

	#region Implement IStealableBuilding
	protected int StealResources(bool bApply = false)
	{
		// The amount follows the building's current health fraction.
		int iStolenResources = CalcStealResource(GetHealthPercentage());

		// Stock and collect time change only when bApply is true; otherwise the result is just a
		// preview.
		if(bApply)
		{
			m_iLatestCollectTime = DorvenexUtility.GetServerTime();
			m_iResourceCount = GetResourceCount() - iStolenResources;
		}

		return iStolenResources;
	}

	protected int CalcStealResource(float fHpPercentage)
	{
		if(!m_bUpdatedResources)
		{
			// Ensures offline production is credited before the stock is read.
			UpdateCollectedResource();
		}

		int iStolenResources;
		
		if(m_eResourceType == RESOURCE_TYPE.Thorium)
		{
			// Amount = steal constant × (1 − health fraction) × stock, rounded. At full health
			// this is 0; with health 0.25 and stock 1000 it is 750 times the constant, rounded.
			iStolenResources = Mathf.RoundToInt(Defs.BUILDINGS_CURRENT_STEAL_PERCENT_THORIUM * (1f - fHpPercentage) * GetResourceCount());
		}
		else
		{
			// Every non-Thorium type uses the oil percentage.
			iStolenResources = Mathf.RoundToInt(Defs.BUILDINGS_CURRENT_STEAL_PERCENT_OIL * (1f - fHpPercentage) * GetResourceCount());
		}

		return iStolenResources;
	}
	
	public bool HasChangedStealMark(int iNewStealMark)
	{
		if(iNewStealMark != m_iLatestStealMark)
		{
			// Stores the new mark as a side effect, so a second call with the same value returns
			// false.
			m_iLatestStealMark = iNewStealMark;
			return true;
		}
		
		return false;
	}

	#endregion

	#region Resource Production

	public int GetProductionByTime(long iTick, float? fProductionSpeed = null)
	{
		// The default speed includes any active boost.
		if (!fProductionSpeed.HasValue)
			fProductionSpeed = GetProductionSpeed();

		// 1 sec = 10,000,000 ticks
		double iElapsedSeconds = iTick / TimeSpan.TicksPerSecond;
		// For example, 600 s at 0.5 per second gives 300 units.
		int iProductionJustCollected = (int)System.Math.Round(iElapsedSeconds * fProductionSpeed.Value);

		return iProductionJustCollected;
	}

	public long GetTimeByProduction(int iResourceCount)
	{
		// Uses the current speed, including any boost.
		return GetTimeByProduction(iResourceCount, GetProductionSpeed());
	}

	public float GetProductionSpeed()
	{
		if (HasBoost())
		{
			// For example, a base of 0.5 with a factor of 2 gives 1 per second.
			return GetProductionSpeedBase() * GetBoostFactor();
		}
		return GetProductionSpeedBase();
	}
	
	public float GetProductionSpeedBase()
	{
		return m_fProductionSpeed;
	}
	#endregion

	#region Implement IStealableBuilding

	public long GetElapsedTimeSinceLatestCollect()
	{
		// Measured from the last successful tap collection, not from m_iLatestCollectTime.
		if (m_iCollectTapTime.HasValue)
			return DorvenexUtility.GetServerTime() - m_iCollectTapTime.Value;

		return 0;
	}
	
	public bool HasThorium()
	{
		return GetResourceType () == RESOURCE_TYPE.Thorium;
	}
	
	public bool HasNano()
	{
		return GetResourceType () == RESOURCE_TYPE.Nano;
	}
	
	public int StealThorium(bool bApply)
	{
		// A collector of the other type returns 0, so callers can ask every collector for both
		// resources.
		if (!HasThorium ()) {
			return 0;
		}

		return StealResources (bApply);
	}

	public int StealNano(bool bApply)
	{
		if (!HasNano ()) {
			return 0;
		}
		return StealResources (bApply);
	}

	public int CalcMaxStealThorium()
	{
		if (!HasThorium ()) {
			return 0;
		}
		// A health fraction of 0 gives the largest share the constant allows of the current stock.
		return CalcStealResource (0f);
	}

	public int CalcMaxStealNano()
	{
		if (!HasNano ()) {
			return 0;
		}
		return CalcStealResource (0f);
	}

	public void SetResourceCount(int iAmount, RESOURCE_TYPE pType)
	{
		// Writes the raw count directly, with no clamp and no balloon or animation update; reads
		// still cap it through GetResourceCount.
		m_iResourceCount = iAmount;
	}

	#endregion

	#region Balloon

	public CollectResourceBalloon GetBalloonView()
	{
		return m_pBalloon;
	}

	public int GetCollectTapCount()
	{
		return m_iCollectTapCount;
	}

	#endregion

	#region Production Speed

	public long GetRemainingTimeUntilFull()
	{
		long iRemainingTimeUntilFull = 0;
		// Full and not upgrading gives 0. While upgrading, the estimate uses the next level even
		// if the building is full now.
		if (!IsUpgrading() && IsFull())
		{
			iRemainingTimeUntilFull = 0;
		}
		else
		{
			float fProductionSpeed = 0;
			int iSpaceResourceLeft = 0;
			if(IsUpgrading())
			{
				// Filling starts after the upgrade, at the next level's capacity and speed. Any
				// boost time left past the upgrade is used first, at the boosted new speed.
				long iUpgradeRemainingTicks = GetUpgradeRemainingTicks();
				Nullable<UnitData> pData = GameDataReader.GetBuildingData (GetBuildingType (), GetLevel () + 1);
				if(pData.HasValue)
				{
					long iBoostReaminingTimeAfterUpgraded = GetBoostRemainingTime() - iUpgradeRemainingTicks;
					fProductionSpeed = ProductionRateToProductionSpeed(pData.Value.GetProduction());
					iSpaceResourceLeft = pData.Value.GetCapacity() - GetResourceCount();
					if ( iBoostReaminingTimeAfterUpgraded > 0 )
					{
						float fBoostProductionSpeed = fProductionSpeed * GetBoostFactor();
						int iProductionAfterBoosted = GetProductionByTime(iBoostReaminingTimeAfterUpgraded, fBoostProductionSpeed);
						if(iProductionAfterBoosted > iSpaceResourceLeft)
						{
							// The boost alone would overfill, so the result is the time to fill at
							// boosted speed; for example, 100 units at 1 per second gives 100 s,
							// and the space becomes 0.
							iRemainingTimeUntilFull = GetTimeByProduction(iSpaceResourceLeft, fBoostProductionSpeed);
							iSpaceResourceLeft = 0;
						}
						else
						{
							iSpaceResourceLeft -= iProductionAfterBoosted;
							iRemainingTimeUntilFull += iBoostReaminingTimeAfterUpgraded;
						}
					}
				}
				else
				{
					Debug.LogWarning("Don't have ResourceCollector level " + (GetLevel () + 1));
				}

				// Upgrade time comes before any filling.
				iRemainingTimeUntilFull += iUpgradeRemainingTicks;
			}
			else
			{
				long iBoostRemainingTime = GetBoostRemainingTime();
				fProductionSpeed = GetProductionSpeed();
				iSpaceResourceLeft = GetResourceCapacity() - GetResourceCount();
				// For example: capacity 1000, stock 400, base 0.5, factor 2 and 10 minutes of
				// boost left. Boosted output is 600, which is not more than the 600 space, so 600
				// s is added, the space becomes 0, and the total is 600 s.
				if ( iBoostRemainingTime > 0 )
				{
					int iProductionAfterBoosted = GetProductionByTime(iBoostRemainingTime);
					if(iProductionAfterBoosted > iSpaceResourceLeft)
					{
						iRemainingTimeUntilFull = GetTimeByProduction(iSpaceResourceLeft, fProductionSpeed);						
						iSpaceResourceLeft = 0;
					}
					else
					{
						iSpaceResourceLeft -= iProductionAfterBoosted;
						iRemainingTimeUntilFull += iBoostRemainingTime;
						// After the boost ends, the rest fills at base speed.
						fProductionSpeed = GetProductionSpeedBase();
					}
				}
			}
			
			// Adds the time to fill the remaining space; this is 0 when a boost branch already set
			// the space to 0.
			iRemainingTimeUntilFull += GetTimeByProduction(iSpaceResourceLeft, fProductionSpeed);
		}

		return iRemainingTimeUntilFull;
	}

	#endregion

	#region IBoostable

	public void SetBoostFactor(float fFactor, long iDuration)
	{
		// Starts the boost now.
		SetBoostFactor (fFactor, iDuration, true);
	}

	/// <summary>
	/// With bStart false, the stored start is kept, for a boost already in progress, and the menu
	/// is not refreshed.
	/// </summary>
	public void SetBoostFactor(float fFactor, long iDuration, bool bStart)
	{
		m_fBoostProductionFactor = fFactor;
		m_iBoostProductionDuration = iDuration;
		if (bStart)
		{
			m_iBoostProductionStart = DorvenexUtility.GetServerTime();
		}
		if (GetBuildingModel()!=null)
		{
			// The model's animation speed follows the factor.
			GetBuildingModel().SetTimeScale(fFactor);
		}

		if (bStart) {
			UpdateManagementMenu ();
		}

		SetBoostEffectVisible (true);
	}
	
	public void CancelBoost()
	{
		// Read before the fields are cleared, so the menu refreshes only if a boost was active and
		// the building is selected.
		bool bHasBoost = HasBoost();
		m_iBoostProductionDuration = 0;
		m_iBoostProductionStart = 0;
		m_fBoostProductionFactor = 0f;
		if (GetBuildingModel()!=null)
		{
			GetBuildingModel().SetTimeScale(1.0f);
		}

		if(bHasBoost && IsSelected())
		{
			UpdateManagementMenu ();
		}

		SetBoostEffectVisible(false);
	}

	public long GetBoostRemainingTime()
	{
		if (!HasBoost())
			return 0;

		long iElapsedTime = DorvenexUtility.GetServerTime() - m_iBoostProductionStart;
		// For example, a 1 h boost with 20 minutes elapsed gives 40 minutes; the value is negative
		// once the boost has run out but is not yet cancelled.
		return m_iBoostProductionDuration - iElapsedTime;
	}

	public bool HasBoost()
	{
		if (GetBoostFactor()>0) {
			return true;
		}
		return false;
	}

	public float GetBoostFactor()
	{
		return m_fBoostProductionFactor;
	}

	protected SpawnPool GetBoostedEffectSpawnPool()
	{
		if(!m_bPoolInitialized)
		{
			m_bPoolInitialized = true;

			// Builds the pool name from the resource type's enum name.
			String sPoolName = EFFECT_PREFAB_NAME.Replace ("<ResourceType>", GetResourceType ().ToString ());

			if (m_pBoostedEffectPool == null)
			{
				// Reuses a pool already registered under that name; otherwise the prefab is loaded
				// from the resource path and started.
				m_pBoostedEffectPool = PoolManager.GetInstance ().GetPool<SpawnPool> (sPoolName);
			}
			if (m_pBoostedEffectPool == null)
			{
				String sPrefabPath = EFFECT_PREFAB_PATH + sPoolName;
				m_pBoostedEffectPool = UtilityScript.SafeInstantiateResource<SpawnPool> (sPrefabPath, false, true);
				if (m_pBoostedEffectPool != null)
				{
					m_pBoostedEffectPool.Start ();
				}
			}
		}

		return m_pBoostedEffectPool;
	}

	protected void SetBoostEffectVisible(bool bVisible)
	{
		if(GetBoostedEffectSpawnPool()==null)
		{
			return;
		}

		if(bVisible)
		{
			// Spawned at most once, so repeated calls with true keep the same particle.
			if(m_pBoostedEffectParticle==null)
			{
				m_pBoostedEffectParticle = GetBoostedEffectSpawnPool ().Spawn<ParticlePoolObject>();
				if(m_pBoostedEffectParticle!=null)
				{
					// Parented to the building slightly above its base, so it moves with the
					// building.
					m_pBoostedEffectParticle.GetTransform().parent = GetTransform ();
					m_pBoostedEffectParticle.GetTransform().localPosition = new Vector3(0, 0.1f, 0);
				}
			}
		}
		else
		{
			if(m_pBoostedEffectParticle!=null)
			{
				// Returned to the pool rather than destroyed, and the reference is cleared so a
				// later show spawns a new one.
				GetBoostedEffectSpawnPool ().Despawn(m_pBoostedEffectParticle.gameObject);
				m_pBoostedEffectParticle = null;
			}
		}
	}

	#endregion

	#region Implement IAnimatedObject

	protected override void UpdateModelAnimation()
	{
		// Only animated models are driven; other models are left alone.
		if (GetBuildingModel() is BuildingModelAnimated)
		{
			var pModelAnimated = (BuildingModelAnimated)GetBuildingModel();

			if (MayPlayAnimationIdle())
			{
				// Starts only when nothing is playing, so repeated calls don't restart the idle
				// loop.
				if (!pModelAnimated.IsPlaying ())
				{
					if (HasBoost())
					{
						pModelAnimated.SetTimeScale(GetBoostFactor());
					}

					pModelAnimated.Play ("Idle", true);

					if (pModelAnimated is IStateBuildingModel)
					{
						var pModelState = (IStateBuildingModel)pModelAnimated;
						// State models are set to one below their maximum state.
						pModelState.SetState(pModelState.GetMaxState() - 1);
					}
				}
			}
			else
			{
				pModelAnimated.Stop();
			}
		}
	}

	protected bool MayPlayAnimationIdle()
	{
		// Idle plays only while the building can produce: not waiting for tasks, working,
		// repairing, full or dead.
		return (m_eBuildingState != BuildingState.WAITFORTASKS &&
		        !IsWorking () &&
		        !IsRepairing () &&
		        !IsFull() &&
		        !IsDead());
	}

	#endregion

	#region Static Methods

	public static float ProductionRateToProductionSpeed(int iProductionRate)
	{
		// For example, 3600 per hour gives 1 per second.
		return iProductionRate / 3600f;
	}
	
	public static long GetTimeByProduction(int iResourceCount, float fProductionSpeed)
	{
		// Rounded to whole seconds before converting to ticks; for example, 150 units at 0.5 per
		// second gives 300 s.
		int iSeconds = Mathf.RoundToInt(iResourceCount / fProductionSpeed);
		return DorvenexUtility.SecondsToTick(iSeconds);
	}

	public static SpawnPool GetCollectEffectPool(RESOURCE_TYPE eResource)
	{
		// Only Nano and Thorium have a collect effect; any other type returns null.
		String sPrefabName = String.Empty;
		
		if (eResource == RESOURCE_TYPE.Nano)
		{
			sPrefabName = "FX_ManaExtractorCollect";
		}

		else if (eResource == RESOURCE_TYPE.Thorium)
		{
			sPrefabName = "FX_GoldExtractorCollect";
		}
		
		if (String.IsNullOrEmpty(sPrefabName))
		{
			return null;
		}
		
		String sPoolName = sPrefabName + "Pool";
		
		SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
		
		// On first use, the pool is created from the particle prefab, named and started; a missing
		// prefab leaves it null.
		if(pPool == null)
		{
			GameObject pPrefab = ResourceDefs.GetParticlesPrefab(sPrefabName);
			if (pPrefab != null)
			{
				pPool = SpawnPool.Create(pPrefab, 2);
				pPool.m_PoolName = sPoolName;
				
				pPool.Start();
			}
		}
		
		return pPool;
	}

	public void ShowCollectEffect()
	{
		var pEffectPool = GetCollectEffectPool(GetResourceType());
		if(pEffectPool != null)
		{
            // Spawns the effect at the building's position.
            pEffectPool.Spawn(GetTransform().position);
		}
	}

	#endregion

	#region ICollectableObject implementation

	/// <summary>
	/// Explicit interface implementation that returns this component's transform.
	/// </summary>
	Transform ICollectableObject.transform {
		get {
			return this.transform;
		}
	}

	#endregion
}

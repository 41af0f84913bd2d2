/*
 * Abstract base for every placed building: it moves each building through placement, construction
 * or upgrade, repair, destruction and pooling, and it serializes the building to JSON save data.
 * Buildings are spawned through Create<T>, which builds or reuses a SpawnPool and assigns an id in
 * OnCreate. The JSON overload then runs Initialize, sets READY and applies FromJsonObject. Upgrade
 * and repair progress are kept as server-tick start times, where a value above zero means the
 * action is running: FixedUpdate and Update poll the remaining ticks and call the completion
 * handlers. Those handlers change the level, swap the model through SetModelAsset and
 * SetBuildingModel, rebuild colliders and shadows, and sync tasks with WebServiceHandler.
 * BuildingTask entries in m_lBuildingTask link local upgrades to server task ids.
 */
using System;
using System.Collections.Generic;
using Enums.Extensions;
using Pathfinding;
using UnityEngine;
using System.Collections;

/// <summary>
/// The debugger shows each instance through the DebuggerDisplay property near the end of the class,
/// as the building type and level.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
public abstract class BaseBuilding : BaseUnity, IJsonObject, IPoolObject, IProgressObject
{
	/// <summary>
	/// Save format versions of the building data (the "version" of a base save);
	/// ToJsonHashtable writes SERIALIZABLE_CURRENT.
	/// </summary>
	public enum SERIALIZABLE
	{
		VER1 = 1,
		VER2 = 2,
		VER3 = 3
	}
	/// <summary>
	/// ToJsonHashtable and GenerateBuildingId each hard-code a local version of 3, which equals
	/// this value; FromJsonObject and Create&lt;T&gt;(JsonObjectHelper, int) branch on the version
	/// that the caller passes in.
	/// </summary>
	public const SERIALIZABLE SERIALIZABLE_CURRENT = SERIALIZABLE.VER3;

	/// <summary>
	/// Bit mask cached on first use by GetInvalidLayers and shared by all buildings.
	/// </summary>
	private static int? m_iInvalidLayers;

	/// <summary>
	/// Changed only through SetBuildingId, so BuildingsInfoManager always learns of the old and the
	/// new id.
	/// </summary>
	private string m_sBuildingId;

	/// <summary>
	/// INEXISTENT is the state while a building is being placed and the state that Clear resets to;
	/// IsTryingToPlace and UpdateProgressBalloon test for it.
	/// </summary>
	protected BuildingState m_eBuildingState = BuildingState.INEXISTENT;
	/// <summary>
	/// Server tick at which the current upgrade began; IsUpgrading treats any value above zero as
	/// running, and Clear, Upgrade and the completion handlers reset it to -1.
	/// </summary>
	protected long m_iUpgradeStartTime;
	/// <summary>
	/// Upgrade length in ticks, used by GetUpgradeDuration only when
	/// m_bDefsIsBuildingTaskDurationXml is false.
	/// </summary>
	protected EncodedLong m_iUpgradeDuration;
	/// <summary>
	/// True while the running upgrade is the initial construction, which shows the
	/// ConstructionBuilding model and, if cancelled, despawns the building.
	/// </summary>
	protected bool m_bIsFirstUpgrade = false;

	/// <summary>
	/// Server tick at which a repair began; above zero means repairing, and a repair lasts three
	/// seconds' worth of ticks.
	/// </summary>
	protected long m_iRepairStartTime;

	/// <summary>
	/// Saved under "sd" and "sa"; a special attribute containing "1;" also makes the building
	/// invincible (see SetSpecialAttribute).
	/// </summary>
	protected string m_sSinglePlayerData = null;
	protected string m_sSpecialAttribute = null;


	/// <summary>
	/// Readonly list of pending tasks; Clear empties it, and RemoveTasks takes entries out by type.
	/// </summary>
	protected readonly List<BuildingTask> m_lBuildingTask = new List<BuildingTask>();

	protected BaseViewBehaviour m_pViewBehaviour;

	/// <summary>
	/// Filled from UnitData.GetSize in LoadAttributes and scaled by 2.5 for collider and extent
	/// sizes.
	/// </summary>
	protected int m_iTileSize;
	/// <summary>
	/// Null until the first SetPosition and again after OnRemoveFromTile; a null value makes the
	/// next SetPosition count as a tile change.
	/// </summary>
	protected RenrenorPoint2? m_TilePoint = null;
	/// <summary>
	/// The position written to the save as "pos"; while the building is selected it only follows
	/// moves that ManagementInputReceiver allows.
	/// </summary>
	protected Vector3 m_vValidPosition = Vector3.zero;
	/// <summary>
	/// The world position from the last SetPosition, whether or not that position is valid.
	/// </summary>
	protected Vector3 m_vTilePosition = Vector3.zero;
	/// <summary>
	/// Result of BuildingsTileManager.AddBuilding, refreshed only when SetPosition changes tile.
	/// </summary>
	protected bool m_bIsValid = false;

	protected bool m_bIsSelected = false;
	protected bool m_bMoveDisabled = false;

	protected BuildingModel m_pBuildingModel = null;
	/// <summary>
	/// Level of the model currently shown; -1 forces the next SetModelAsset to spawn a model.
	/// </summary>
	protected int m_iModelLevel;
	/// <summary>
	/// Remembered so that SetBuildingModel can apply it to each newly swapped-in model.
	/// </summary>
	protected bool m_bModelVisibility;

	[HideInInspector] public BuildingSettings m_pBuildingSettings = new BuildingSettings();
	[HideInInspector] public LifeStateSettings m_pLifeStateSettings = new LifeStateSettings();
	
	/// <summary>
	/// Stays true for instances placed in a scene; Create&lt;T&gt; sets it false, so Start does not
	/// re-run Initialize on pooled instances.
	/// </summary>
	protected bool m_bCreatedInEditor = true;

	/// <summary>
	/// Read from the server defs in LoadAttributes; it picks where upgrade durations come from.
	/// </summary>
	protected bool m_bDefsIsBuildingTaskDurationXml = false;

	protected ParticleSystem m_pLifeParticle;
	/// <summary>
	/// Name of the current life particle, needed to find its pool "&lt;name&gt;ParticlePool" when
	/// despawning it.
	/// </summary>
	protected string m_sLifeParticleName;

	protected ObjectProgressIcon m_pProgressBalloon;
	protected FS_ShadowSimple m_pShadowSimple;

	/// <summary>
	/// Both effect pools are resolved lazily by GetOnFinishBuildingFXPool and
	/// GetPlaceBuildingFXPool.
	/// </summary>
	private SpawnPool m_pFXFinishBuildingPool;
	private SpawnPool m_pFXPlaceBuildingPool;
	public FS_ShadowSimple m_pDropAreaEffect;

	/// <summary>
	/// Scale copied from the current model and restored on every OnSpawn.
	/// </summary>
	public Vector3 m_OriginalScale = Vector3.one;

	public delegate void OnPlaceBuildingDelegate();
	public OnPlaceBuildingDelegate m_onPlaceBuildingCallback;

	/// <summary>
	/// Recorded by OnMoveBuilding and compared by OnPlaceBuilding to decide whether the place
	/// effect plays.
	/// </summary>
	private Vector3 m_pStartMovePosition;
	public Vector3 StartMovingPosition { get{ return m_pStartMovePosition; } }
    #region Upgrade servertask callback
    /// <summary>
    /// One-shot callback run and then cleared by OnRegisterTaskResponse.
    /// </summary>
    protected WebServiceScript.ResultHandler m_RegisterTaskCallback;
    /// <summary>
    /// Client task ids removed locally, with their types, so that late server ids for them can be
    /// removed on the server too.
    /// </summary>
    protected Dictionary<string, TASK_TYPE> m_RemovedTaskList;
    #endregion Upgrade servertask callback

    #region Spawn/Despawn
    private IPool m_pool;
	private Worker m_pWorkerInBuilding;

	protected BaseBuilding() {}

    /// <summary>
    /// Creates the dictionary lazily; a client id already in it keeps its first task type and is
    /// not added again.
    /// </summary>
    protected void AddRemovedTask(string client_task_id, TASK_TYPE taskType)
    {
        if (m_RemovedTaskList == null)
        {
            m_RemovedTaskList = new Dictionary<string, TASK_TYPE>();
        }

        if (!m_RemovedTaskList.ContainsKey(client_task_id))
        {
            m_RemovedTaskList.Add(client_task_id, taskType);
        }
    }

    /// <summary>
    /// Called when the server reports the id it gave a client task. If that client task was already
    /// removed locally, the server copy is removed too, using the parsed server id.
    /// </summary>
    protected void CheckRemovedTasks(string client_task_id, string server_task_id)
    {
        // The "none" client id is skipped; without this, such tasks would be matched against the
        // removed list.
        if (client_task_id == "none")
        {
            // Ignore tasks without client_id
            return;
        }

        if (m_RemovedTaskList != null)
        {
            foreach (KeyValuePair<string, TASK_TYPE> keyValue in m_RemovedTaskList)
            {
                if (keyValue.Key == client_task_id)
                {
                    // int.Parse throws on a non-numeric server id, which ends this loop.
                    WebServiceHandler.GetInstance().RemoveTask(int.Parse(server_task_id), keyValue.Value, null, true);
                }
            }
        }
    }

	protected override void Awake()
	{
		base.Awake();
	}

    public override void Start()
    {
		// Only scene-placed instances run the base Start and the default Initialize here; pooled
		// instances are set up by Create<T> and OnSpawn.
		if (m_bCreatedInEditor)
		{
			base.Start();

			// Initialize to setup default building settings
			Initialize();
		}

		// Pooled buildings register through OnSpawn, so only unpooled ones register here, which
		// keeps a building from registering twice.
		if (PoolOwner == null)
		{
			GameWorld.GetUnitsManager().AddBuilding(this);
		}

		// In management mode every placed building shows its drop area; half a second later the
		// shared drop-area shadow mesh blinks for two seconds.
		if(GameModeChanger.IsManaging() && m_eBuildingState != BuildingState.INEXISTENT)
		{
			CreateDropAreaFX();

			Scheduler.ManagedExecute("BaseBuilding.HideDropArea", delegate()
			{ 
				FS_ShadowManager.Manager().BlinkShadowMesh("Static_DropAreaMaterial", 2f);
			}, 0.5f);
		}
    }

	public void InitializeColliders()
	{
		// Traps get no colliders here.
		if (IsTrap())
		{
			return;
		}

        int iTileSize = m_pBuildingSettings.GetTileSize();
        // In fight mode barriers are turned 45 degrees (SetRotated does nothing outside fights)
        // and receive the barrier collider variant.
        if (IsBarrier())
        {
			SetRotated(true);

            // Collider creation and grid placement are deferred by 0.1 seconds through the
            // scheduler, not run at once.
            Scheduler.Execute(new CommonDefs.SimpleCommand(CreateBarrierColliders), 0.1f);
        }
        else
        {
            Scheduler.Execute(new CommonDefs.SimpleCommand(CreateColliders), 0.1f);
        }

		// Place on grid base on collider size.
		if(GameModeChanger.IsFighting())
		{
			Scheduler.Execute(new CommonDefs.SimpleCommand(SetBuildingOnGrid), 0.1f);
		}
	}

	public void ConfigColliders()
	{
		// Config all child colliders layer number
		Collider[] vChildColliders = GetComponentsInChildren<Collider>();
		// The loop stops at the first collider not named "Sellection Collider", so only that one
		// collider takes the building's layer.
		foreach (Collider col in vChildColliders)
		{
			if (col.transform.gameObject.name == "Sellection Collider")
			{
				continue;
			}

			col.transform.gameObject.layer = gameObject.layer;
			break;
		}
	}

	public virtual void CreateColliders()
	{
        // The rigid body size is 2.5 world units per tile, e.g. a tile size of 3 gives 7.5, the
        // same value GetExtents returns.
        int iTileSize = m_pBuildingSettings.GetTileSize();
        DorvenexUtility.CreateRigidBody(this, 2.5f * iTileSize, ShouldUseDynGridObstacle());
        // Only placed buildings get static shadows; a building still being placed keeps dynamic
        // ones.
        if (GetBuildingState() != BuildingState.INEXISTENT) // dynamic shadows for newly placed buildings
        {
			SetStaticShadow();
        }
	}

	public void CreateBarrierColliders()
	{
        int iTileSize = m_pBuildingSettings.GetTileSize();
        DorvenexUtility.CreateRigidBody(this, 2.5f * iTileSize, ShouldUseDynGridObstacle());
        if (GetBuildingState() != BuildingState.INEXISTENT) // dynamic shadows for newly placed buildings
        {
			SetStaticShadow();
        }

        // Invincible barriers and barriers outside a fight fill their whole tile.
        bool bShouldFillTile = IsInvencible() || !GameModeChanger.IsFighting();
		BoxCollider col = GetGameObject().GetComponent<BoxCollider>();
        Vector3 vSize = col.size;
        // A 5-unit box fills a tile; when the barrier is turned 45 degrees, a 3.535-unit box has a
        // diagonal of about 5, so it spans the same width. The box height is raised by half.
        vSize.x = vSize.z = bShouldFillTile ? 5.0f : 3.535f;
		vSize.y *= 1.5f;
        col.size = vSize;
	}

	public void DisableColliders()
	{
		// Only the collider on the model object is destroyed; colliders on the building object
		// stay.
		if (m_pBuildingModel != null)
		{
			// Destroy Layout model colliders
			Collider col = GetBuildingModel().GetComponent<Collider>();
			if (col != null)
			{
				Destroy(col);
			}
		}
	}

	protected void SetRotated(bool bRotated)
	{
		// Rotation is applied only in fight mode.
		if (!GameModeChanger.IsFighting())
			return;
		
		Transform[] vChildren = GetComponentsInChildren<Transform>();
		Vector3 vLocalRotationEulerAngles = GetTransform().localEulerAngles;

		if (bRotated)
		{
			vLocalRotationEulerAngles.y = 45;
		}
		else
		{
			// Unrotating also resets the model's own local y angle, including the 315 degrees
			// SetModelAsset gives barriers in fights.
			vLocalRotationEulerAngles.y = 0;

			if(GetBuildingModel() != null)
			{
				Vector3 vModelLocalRotationEulerAngles = GetBuildingModel().GetTransform().localEulerAngles;
				vModelLocalRotationEulerAngles.y = 0;
				GetBuildingModel().GetTransform().localEulerAngles = vModelLocalRotationEulerAngles;
			}
		}
		
		GetTransform().localEulerAngles = vLocalRotationEulerAngles;
	}

	private void CreateSelectionCollider()
	{
		// Create selection collider
		GameObject vGameObject = new GameObject("SelectionCollider");
		vGameObject.transform.parent = GetTransform();
		vGameObject.transform.position = GetTransform().position;
		// The child sits on layer 22 and carries a sphere of radius 4; the kinematic, gravity-free
		// rigid body lets it take part in physics queries without being moved by physics.
		vGameObject.layer = 22;
		SphereCollider col = vGameObject.AddComponent<SphereCollider>();
		col.radius = 4f;

		// Add the rigidbody
		Rigidbody rb = GetGameObject().AddComponent<Rigidbody>();
		rb.useGravity = false;
		rb.isKinematic = true;
	}

	public void SetStaticShadow()
	{
		// StartCoroutine fails on inactive objects, so inactive buildings skip the shadow setup.
		if(gameObject && gameObject.activeSelf)
			StartCoroutine("_SetStaticShadow");
	}

	public IEnumerator _SetStaticShadow()
	{
		// The counter advances only on frames where a model exists but has no FS_ShadowSimple, so
		// the wait is capped at 60 such frames; frames with no model do not count.
		int defensive_loop = 0;
		if (m_pBuildingModel)
		{
			m_pShadowSimple = m_pBuildingModel.GetComponent<FS_ShadowSimple>();
		}

		if (m_pShadowSimple == null)
		{
			while (defensive_loop < 60)
			{
				if (m_pBuildingModel == null)
				{
					yield return null;
				}
				else
				{
					m_pShadowSimple = m_pBuildingModel.GetComponent<FS_ShadowSimple>();
					if (m_pShadowSimple != null)
					{
						break;
					}

					defensive_loop++;
					yield return null;
				}
			}
		}
		else
		{
			// An existing shadow is re-enabled at once in management mode; the registration steps
			// below run in both branches.
			if (GameModeChanger.IsManaging())
			{
				m_pShadowSimple.enabled = true;
			}
		}
		
		if (m_pShadowSimple == null)
		{
			yield break;
		}

		// turn the shadows on
		m_pShadowSimple.enabled = true;
		// and make sure, they are registered
		SetShadowStatic(false);
		// this is a bit funky, but it works -> the FS_ShadowSimple class needs a girth change to register a impostor object
		// we also have to cache the girth, because the original FS_Shadow class sets this variable to zero on object register
		float girth = m_pShadowSimple.girth;
		// shortly change the girth and recall the register method, which will trigger the creation of the impostor clipping box
		m_pShadowSimple.girth = girth - 0.01f;
		m_pShadowSimple.Register();
		yield return null;

		// The shadow can be gone after the yielded frame, so it is checked again before the girth
		// is restored.
		if (m_pShadowSimple == null)
		{
			yield break;
		}

		// reset the girth to its original value
		m_pShadowSimple.girth = girth;

		yield return null;
		// AND make sure, the shadows to be static
		SetShadowStatic(true);
	}

	public virtual void SetBuildingOnGrid()
	{
		// Trash and indestructible buildings are never put on the grid; others register their
		// footprint at the transform position.
		if (IsInGrid())
		{
			int iTileSize = m_pBuildingSettings.GetTileSize();
			GridManager.GetInstance().SetBuildingOnGrid(GetTransform().position, iTileSize);
		}
	}

	public virtual void CreateDropAreaFX()
	{
		// Reuses an existing FS_ShadowSimple on the building object, otherwise adds one.
		if (IsInGrid())
		{
            m_pDropAreaEffect = GetGameObject().GetComponent<FS_ShadowSimple>();
            if (m_pDropAreaEffect == null)
            {
                m_pDropAreaEffect = GetGameObject().AddComponent<FS_ShadowSimple>();
            }

            // The drop area extends one tile beyond each side: tile size 3 gives 5 tiles, and a
            // girth of 5 / 2 * 5 = 12.5.
            int iTileSize = m_pBuildingSettings.GetTileSize() + 2;
			m_pDropAreaEffect.shadowMaterial = ResourceDefs.GetMaterial("DropAreaMaterial" + Defs.MANAGEMENT_SUFFIX);
			m_pDropAreaEffect.girth = ((float)iTileSize / 2) * 5;

			SetDropAreaStatic(true);

            // After one second, the shared drop-area shadow mesh is raised.
            Scheduler.ManagedExecute("fuckDropArea", new CommonDefs.SimpleCommand(fuckDropArea), 1f);
		}
	}
	
	protected void fuckDropArea()
	{
		// Finds the single shared static drop-area shadow mesh by name and lifts it to a local
		// height of 0.5.
		string sShadowName = Defs.ShadowMeshPrefix + "Static_DropAreaMaterial" + Defs.MANAGEMENT_SUFFIX;
		GameObject pDropAreaShadow = GameObject.Find(sShadowName);
		if(pDropAreaShadow != null)
		{
			Vector3 vLocalPos = pDropAreaShadow.transform.localPosition;
			vLocalPos.y = 0.5f;
			pDropAreaShadow.transform.localPosition = vLocalPos;
		}
	}
	
	public void SetDropAreaStatic(bool bIsStatic)
	{
		if (m_pDropAreaEffect != null)
		{
			m_pDropAreaEffect.SetStatic(bIsStatic);
		}
	}

	public void SetShadowStatic(bool bIsStatic)
	{
		if (m_pShadowSimple != null)
		{
			m_pShadowSimple.SetStatic(bIsStatic);
		}
	}

	public IEnumerator HideDropAreaIn(float fDelay)
	{
		// Coroutine variant of the delayed blink scheduled in Start.
		yield return new WaitForSeconds(fDelay);
		
		FS_ShadowManager.Manager().BlinkShadowMesh("Static_DropAreaMaterial", 2f);
	}

	protected virtual void Update() 
	{
		if (IsRepairing())
		{
			// GetRepairRemainingTicks is clamped at zero, so the repair completes on the first
			// frame at or after the end time.
			long lRepairRemainingTicks = GetRepairRemainingTicks();

			if (lRepairRemainingTicks == 0)
			{
				OnCompleteRepair();
			}
			else
			{
				// Health ramps up linearly over the three-second repair: with half the ticks left,
				// health is half of max.
				float fRepairTicksPercent = 1f - (float)lRepairRemainingTicks / (float)DorvenexUtility.SecondsToTick(3f);
				m_fHealth = GetMaxHealth() * fRepairTicksPercent;
			}
		}
	}

	protected virtual void FixedUpdate() 
	{
		// Upgrades complete only outside fights, so battles never finish a construction.
		if (GameModeChanger.IsFighting())
		{
			return;
		}

		// The IsMaxLevel test matches GetUpgradeRemainingTicks, which returns -1 at max level.
		if (IsUpgrading() && GetUpgradeRemainingTicks() <= 0 && !IsMaxLevel())
		{
			OnCompleteBuildingTask();
		}
	}

	public override string GetUnityTypeName()
	{
		return GetBuildingType().ToString();
	}

	#endregion

	#region Health / Combat

	public override float TakeDamage(float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE pAttackType, BaseUnity pDamageCauser)
	{
		// Invincible buildings take zero damage, so no health change or life-particle update
		// follows.
		if (m_IsInvencible)
		{
			fDamage = 0;
		}

		if (fDamage != 0)
		{
			base.TakeDamage(fDamage, pHitPoint, eDamageType, pAttackType, pDamageCauser);
			UpdateLifeParticle();
		}

		// Thrown damage shakes every non-barrier, even when the damage was zeroed.
		if (!IsBarrier() && eDamageType.Has(DamageType.THROW))
		{
			ShakeModel(false);
		}

		// Barriers mark the battle for an update only when they are the treasure building; any
		// other building always marks it.
		if (!m_bShouldUpdateBattleInspector)
		{
			if (m_pBuildingSettings.m_eBuildingType == BUILDING_TYPE.Barrier)
			{
				if (ReferenceEquals(DorvenexUtility.GetTreasureBuilding(), this))
				{
					m_bShouldUpdateBattleInspector = true;
				}
			}
			else
			{
				m_bShouldUpdateBattleInspector = true;
			}
		}

		return fDamage;
	}

	/// <summary>
	/// Static, so all buildings share one flag; the first building whose LateUpdate runs in a frame
	/// performs the update and clears it for the rest.
	/// </summary>
	private static bool m_bShouldUpdateBattleInspector = false;
	public void LateUpdate()
	{
		// A building may take damage many times in one frame, so the battle is only updated once here
		if (m_bShouldUpdateBattleInspector)
		{
			BattleInspector.GetInstance().UpdateBattle();
			m_bShouldUpdateBattleInspector = false;
		}
	}

	public override void Initialize()
	{
		// The default path runs with bSkipAnimation false; this base version does not read the
		// flag.
		Initialize(false);
	}

    public virtual void Initialize(bool bSkipAnimation)
	{
		// Settings are loaded before base.Initialize, so the base sees this building's type and
		// level data; health is then set to the new max.
		LoadSettings(m_pBuildingSettings);

		base.Initialize();

		SetHealth(GetMaxHealth(), false);
	}
	
	public override void Kill(Transform pDamageCauser)
	{
		base.Kill(pDamageCauser);
		
		// The state is set before the event fires and before SetModelAsset, so listeners see
		// DESTROYED and SetModelAsset picks the destroyed model.
		m_eBuildingState = BuildingState.DESTROYED;

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBuildingKilled, new object[]{this});

		// With no model to animate, the destroyed model is applied at once and the object is
		// hidden; otherwise AnimateDestroy schedules both.
		if (!AnimateDestroy())
		{
			SetModelAsset(0);
			gameObject.SetActive(false);
			UpdateLifeParticle();
		}

		if (m_pViewBehaviour != null)
		{
			m_pViewBehaviour.OnKilled();
		}

		if(m_pShadowSimple != null)
		{
			m_pShadowSimple.Remove();
		}

		UpdateProgressBalloon();
	}
#endregion

	#region Level

	public override void SetLevel(int iLevel)
	{
		// The settings level changes first so that LoadSettings reads this level's data; health is
		// refilled to the new max.
		m_pBuildingSettings.SetLevel(iLevel);

		int iOldLevel = GetLevel();

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBuildingChangedLevel, new object[]{this, iOldLevel, iLevel});

		m_iUnityLevel = (EncodedInt)iLevel;

		LoadSettings(m_pBuildingSettings);
		SetHealth(GetMaxHealth(), false);

		// The view behaviour is told only when the level it reports actually changed.
		if (iOldLevel != GetLevel())
		{
			if (m_pViewBehaviour != null)
			{
				m_pViewBehaviour.OnLevelChanged(iOldLevel, GetLevel());
			}
		}
	}
	#endregion

	#region Attributes

	public override void LoadAttributes(UnitData pData)
	{
		base.LoadAttributes(pData);

		// Tile size comes from the unit data, so it updates each time attributes are loaded.
		m_iTileSize = pData.GetSize();

		RecalculateAtrributes();

		// Use Application.isPlaying to detect running tests.
		if (Application.isPlaying)
		{
			Scheduler.ManagedExecute(
				GetInstanceID() + ".UpdateModelAsset",
				new CommonDefs.SimpleCommand(UpdateModelAsset),
				0f
			);
			Scheduler.ManagedExecute(
				GetInstanceID() + ".UpdateModelAnimation",
				new CommonDefs.SimpleCommand(UpdateModelAnimation),
				0f
			);
		}

		// Without a web service or its server defs, the duration-source flag keeps its earlier
		// value.
		if (WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			m_bDefsIsBuildingTaskDurationXml = WebServiceHandler.GetInstance().m_ServerDefs.IsBuildingTaskDurationXml();
		}
	}

	public override void LoadAttributesPerLevel(UnitData pData)
	{
	}

	public override Vector3 GetHeightAsVector3()
	{
		// With a model present, the model's mesh height is used in place of the base unit height.
		if (GetBuildingModel() != null)
		{
			return GetBuildingModel().GetMeshSizeAsHeight();
		}

		return base.GetHeightAsVector3();
	}

	public string ToJson()
	{
		Hashtable pHashtable = ToJsonHashtable();
		// Encodes the version-3 hashtable from ToJsonHashtable.
		return MiniJSON.JsonEncode(pHashtable);
	}

	public void FromJson(string sJson)
	{
		// Passes version 0, so only the version 2 and earlier keys ("sBuildingId", "iLevel",
		// "vPos" and so on) are read.
		FromJsonObject(new JsonObjectHelper(sJson), 0);
	}

	/// <summary>
	/// Return true if the building can do the action defined.
    /// Also checks if unit is alive.
	/// </summary>
	public virtual bool IsActive()
	{
        bool result;
        // Upgrading or stunned buildings are inactive before state and alive checks run.
        if (IsUpgrading() || IsStunned())
            result = false;
        else if (m_eBuildingState == BuildingState.INEXISTENT) return false;
        else if (m_eBuildingState == BuildingState.DESTROYED) return false;
        else if (!IsAlive()) return false;
        else result = true;

		return result;
	}

	public bool IsTryingToPlace()
	{
		return m_eBuildingState == BuildingState.INEXISTENT;
	}

	/// <summary>
	/// Updates the life particle with a delay.
	/// </summary>
	public void UpdateLifeParticle()
	{
        // The particle refresh runs one second later, as a managed command named after the
        // building id.
        Scheduler.ManagedExecute(GetBuildingId() + ".UpdateLifeParticle", new CommonDefs.SimpleCommand(_UpdateLifeParticle), 1.0f);
	}
	public void _UpdateLifeParticle()
	{
		string sParticle;
		// Dead buildings get no particle; a null name makes SetLifeParticle despawn the current
		// one.
		if (IsDead())
		{
			sParticle = null;
		}
		else
		{
			sParticle = m_pLifeStateSettings.GetParticle(this);
		}

		SetLifeParticle(sParticle);
	}

	public void SetLifeParticle(string sParticle)
	{
		// Nothing happens when the same particle is already shown.
		if (m_pLifeParticle == null || m_sLifeParticleName != sParticle)
		{
			if (m_pLifeParticle != null) // Removing life current life particle
			{
				// The old particle returns to the pool named after the old particle; if that pool
				// is not found, the reference is kept.
				SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(m_sLifeParticleName + "ParticlePool");
				if (pPool != null)
				{
					pPool.Despawn(m_pLifeParticle.gameObject);
					m_pLifeParticle = null;
				}
			}

			// A new particle spawns only on an active building and only for a non-empty name.
			if(GetGameObject() && GetGameObject().activeInHierarchy && !string.IsNullOrEmpty(sParticle))
			{
               	m_sLifeParticleName = sParticle;
               	SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(sParticle + "ParticlePool");
               	if (pPool != null)
               	{
               		m_pLifeParticle = pPool.Spawn<ParticleSystem>();
               		if (m_pLifeParticle != null)
               		{
               			Transform pTransform = m_pLifeParticle.transform;
               			pTransform.position = GetTransform().position;
               			m_pLifeParticle.Clear();
               			m_pLifeParticle.Play();
               			// The start size grows with footprint: an internal tile size of 2 gives (2
               			// + 1) * 8 = 24.
               			m_pLifeParticle.startSize = (BuildingsTileManager.GetInternalTileSize(GetTileSize()) + 1) * 8;
                    }
               	}
			}
		}
	}
	#endregion

	#region SavePlayerScene

	public virtual Hashtable ToJsonHashtable()
    {
		// With iVersion fixed at 3, only the short-key branch runs.
		int iVersion = 3;
		Hashtable result = new Hashtable();

        if (iVersion <= 2)
        {
			result.Add("sBuildingId", GetBuildingId());
			result.Add("classType", GetType().Name);
			result.Add("iLevel", m_iUnityLevel);
			result.Add("vPos", GetPosition());
			result.Add("eBuildingState", GetBuildingState());
			result.Add("eBuildingType", m_pBuildingSettings.m_eBuildingType);
        }
        else if (iVersion == 3)
        {
			result.Add("id", GetBuildingId());
			result.Add("ct", DorvenexUtility.ToBuildingClassTypeName(GetType()));
			result.Add("lv", m_iUnityLevel);

			// Saves the last valid position, so an invalid drag in progress is never persisted.
			result.Add("pos", m_vValidPosition);

			// The building state is only saved when it is not the default ready state
			if (GetBuildingState() != BuildingState.READY)
            {
				result.Add("bs", GetBuildingState());
			}
			result.Add("bt", DorvenexUtility.ToBuildingEnumName(m_pBuildingSettings.m_eBuildingType));

            if (HasSinglePlayerData())
            {
                result.Add("sd", GetSinglePlayerData());
			}

            if (HasSpecialAttribute())
            {
                result.Add("sa", GetSpecialAttribute());
			}

			// "ru" is written only while recording a replay, so that replay playback can show the
			// building as upgrading.
			if (ReplaySystem.Instance.IsRecording && IsUpgrading())
            {
				result.Add("ru", true);
			}
        }
        else
        {
            DebugUtils.LogErrorArgs("Version ", iVersion, " not compatible");
        }

		return result;
	}

	public virtual void FromJsonObject(JsonObjectHelper data, int iVersion)
	{
		if (data.IsInitialized())
		{
			if (iVersion <= 2)
            {
				SetBuildingId(data.GetString("sBuildingId"));
				// A missing level reads as -1.
				m_iUnityLevel = (EncodedInt)data.GetInt("iLevel", -1);
				SetPosition(data.GetVector3("vPos"));
				m_pBuildingSettings.m_eBuildingType = data.GetEnum<BUILDING_TYPE>("eBuildingType");
				m_eBuildingState = data.GetEnum<BuildingState>("eBuildingState");
			}
            else if (iVersion == 3)
			{
				SetBuildingId(data.GetString("id"));
				m_iUnityLevel = (EncodedInt)data.GetInt("lv", -1);
				// When a "tile" entry exists, SetPosition is not called, so the position stays as
				// it was.
				if (data.ContainsKey("tile"))
                {
					int[] tile = data.ToIntArray("tile");
                }
				else
                {
					// SetPosition returns at once when moving is disabled.
					SetPosition(data.GetVector3("pos"));
				}
				m_pBuildingSettings.m_eBuildingType = DorvenexUtility.ParseBuildingEnumName(data.GetString("bt"));
				if (data.ContainsKey("bs"))
                {
					m_eBuildingState = data.GetEnum<BuildingState>("bs");
				}
                else
                {
					m_eBuildingState = BuildingState.READY;
				}

				if (data.ContainsKey("sd"))
				{
					m_sSinglePlayerData = data.GetString("sd");
				}
                else
                {
					m_sSinglePlayerData = null;
				}

                if (data.ContainsKey("sa"))
                {
                    // A missing "sa" passes null, which also clears invincibility.
                    SetSpecialAttribute(data.GetString("sa"));
                }
                else
                {
                    SetSpecialAttribute(null);
                }

				// Only replays read "ru"; StartUpgradeEternal keeps the building upgrading for
				// 999999 seconds.
				if (GameModeChanger.IsReplay())
				{
					// detect an upgrading building in a super save
					bool replay_upgrade = data.GetBool("ru", false);
					if (replay_upgrade)
					{
						// Keep the building in its upgrading state during the replay.
						StartUpgradeEternal();
					}
				}
			}
			else
			{
				DebugUtils.LogErrorArgs("Version ", iVersion, " not compatible");
			}
		}
	}

	public virtual Hashtable[] ToJsonHashtableTask()
	{
		// One hashtable per task, each stamped with the owner player's id.
		Hashtable[] result = new Hashtable[m_lBuildingTask.Count];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = m_lBuildingTask[i].ToJsonHashtable();
			result[i].Add("iPlayerId", SceneBuildingInfo.GetOwnerPlayer().GetId());
		}

		return result;
	}

	public virtual void FromJsonObjectTask(JsonObjectHelper data)
	{
		if (data.IsInitialized())
		{
			TASK_TYPE eTaskType = data.GetEnum<TASK_TYPE>("e_task_type");

			// Only Upgrade tasks are restored; other task types are ignored.
			if (eTaskType == TASK_TYPE.Upgrade)
			{
				BuildingTask pTask = new BuildingTask(this, TASK_TYPE.Upgrade);

				pTask.FromJsonObject(data);

				if (pTask.GetTaskDetails().Count == 0)
				{
					DebugUtils.LogError("Can't find UPGRADE details!");
					return;
				}

				// The first details entry holds "iNewLevel", written by StartUpgrade.
				JsonObjectHelper details = new JsonObjectHelper(pTask.GetTaskDetails()[0]);
				int iNewLevel = details.GetInt("iNewLevel", -1);

				bool bCanAcceptUpgrade = false;
				// Trash upgrades keep their level, so they match only when iNewLevel equals the
				// current level.
				if (IsTrash())
				{
					if (GetLevel() == iNewLevel)
					{
						bCanAcceptUpgrade = true;
						m_bIsFirstUpgrade = false;
					}
					else
					{
						bCanAcceptUpgrade = false;
					}
				}
				else if (iNewLevel == 0) // Upgrade on define first click delivers new level = 0
				{
					if (GetLevel() == 0)
					{
						m_bIsFirstUpgrade = true;
						bCanAcceptUpgrade = true;
					}
					else
					{
						bCanAcceptUpgrade = false;
					}
				}
				else if ((GetLevel() + 1) == iNewLevel)
				{
					m_bIsFirstUpgrade = false;
					bCanAcceptUpgrade = true;
				}
				else
				{
					bCanAcceptUpgrade = false;
				}

				if (bCanAcceptUpgrade)
				{
					BuildingsInfoManager.GetInstance().AddUpgradingBuilding(this);
					// The start time comes from the task's request time and the duration is
					// converted from seconds to ticks, so the remaining time counts from when the
					// task was requested.
					m_iUpgradeStartTime = pTask.GetRequestedTime();
					m_iUpgradeDuration = (EncodedLong)DorvenexUtility.SecondsToTick(pTask.GetDuration());
					m_lBuildingTask.Add(pTask);
					UpdateProgressBalloon();
					SetModelAsset(GetLevel());

					GiveMeSomeWorker(false);
				}
				else
				{
					// Tasks that do not match the current level are removed from the server by
					// their parsed server id.
					WebServiceHandler.GetInstance().RemoveTask(int.Parse(pTask.GetServerId()), pTask.GetTaskType());
				}
			}
		}
	}
	#endregion

	#region Life Cicle

	public virtual void OnSpawn()
	{
		// Clear runs first, so a reused pooled instance starts from INEXISTENT with no tasks and
		// no model level.
		Clear();

		GetTransform().localScale = m_OriginalScale;

		// Store buildings register with the units manager at once; all others register later
		// through the scheduler.
		if(this is StoreBuilding)
		{
			GameWorld.GetUnitsManager().AddBuilding(this);
		}
		else // Defers registration
		{
		Scheduler.Execute(new CommonDefs.SimpleCommand(() =>
		{
			GameWorld.GetUnitsManager().AddBuilding(this);
		}), null);
		}

		// In fights and replays the building is also added as a unit.
		if (GameModeChanger.IsFighting() || GameModeChanger.IsReplay())
		{
			GameWorld.GetUnitsManager().AddUnit(this);
		}
	}


	public virtual void OnDespawn()
	{
		// OnDieCallback runs before the building leaves the units manager.
		OnDieCallback();

		if (GameWorld.GetUnitsManager() != null)
		{
			GameWorld.GetUnitsManager().RemoveBuilding(this);
		}

		if (m_pViewBehaviour != null)
		{
			m_pViewBehaviour.OnDespawn();
		}

		SetProgressBalloonVisible(false);

		SetLifeParticle(null);

		// The shadow is unfrozen and the drop area removed, so no static mesh remains for the
		// despawned building.
		SetShadowStatic(false);
		if (m_pDropAreaEffect != null)
		{
            m_pDropAreaEffect.Remove();
			m_pDropAreaEffect = null;
		}

		m_bMoveDisabled = false;

		// Clear runs at the end so the pooled instance is reset for its next spawn.
		Clear();
	}

	public virtual void OnDespawnIn(float fTime)
	{
	}

	public IPool PoolOwner
	{
		get
		{
			return m_pool;
		}
		set
		{
			m_pool = value;
		}
	}

	public virtual void Despawn()
	{
		// Buildings without a pool are not despawned or destroyed here.
		if (PoolOwner != null)
		{
			PoolOwner.Despawn(gameObject);
		}
	}

	protected virtual void Clear()
	{
		m_eBuildingState = BuildingState.INEXISTENT;
		m_pViewBehaviour = null;
		m_iUpgradeStartTime = -1;
		m_iRepairStartTime = -1;
		m_bIsFirstUpgrade = false;
		// Passing -1 only resets the model level, so the next SetModelAsset always spawns a new
		// model.
		SetModelAsset(-1);
		m_lBuildingTask.Clear();
		m_sSinglePlayerData = null;
		// Clearing the special attribute also clears invincibility.
		SetSpecialAttribute(null);
		m_bModelVisibility = true;
	}


	protected virtual void OnCreate()
	{
		// Each created building takes the next value of the shared loaded-building counter.
		string sBuildingId = GenerateBuildingId(this, SceneBuildingInfo.AddLoadedBuildingIdCount());
		SetBuildingId(sBuildingId);
	}

	public virtual void OnTasksLoaded()
	{
		// Runs only in management mode and only when the building has no tasks.
		if (GameModeChanger.IsManaging() && m_lBuildingTask.Count == 0)
		{
			// No tasks found: recover an id that was generated from the building count,
			// so that the building keeps the id it was saved with.
			string sString = GetBuildingId();
			// For an id such as "BuildingBarrier12" with type Barrier, the suffix "12" is parsed
			// and passed to GenerateBuildingId; ids that do not start with "Building" followed by
			// the type name are left as they are.
			if (sString != null && sString.StartsWith("Building"))
			{
				long lServerAmount = 0;
				string sFormatedName = "Building" + m_pBuildingSettings.m_eBuildingType.ToString();
				if (sString.StartsWith(sFormatedName) && sString.Length > sFormatedName.Length)
				{
					sString = sString.Substring(sFormatedName.Length);
					if (long.TryParse(sString, out lServerAmount))
					{
						string sNewId = GenerateBuildingId(this, lServerAmount);
						SetBuildingId(sNewId);
					}
				}
			}
		}
	}

	protected virtual void OnCompleteBuilding()
	{
		// Completion events fire before the state change with (0, true) and after the task cleanup
		// with (1, false).
		EventsHelper.CompleteBuildingEvent(this, 0, true);

		BuildingsInfoManager.GetInstance().RemoveUpgradingBuilding(this);
		m_eBuildingState = BuildingState.READY;
		m_iUpgradeStartTime = -1;
		m_iRepairStartTime = -1;

		if (GameModeChanger.IsManaging())
		{
			// Text 22 floats over the building only in management mode.
			ShowGameTextAnimation(Lokaki.GetText(22), Color.white, true);
		}

		// Local Upgrade tasks are removed before the task save, and their server ids are sent as a
		// JSON array, e.g. [57].
		ArrayList pIds = RemoveTasks(TASK_TYPE.Upgrade);

		SaveTasks();
		WebServiceHandler.GetInstance().RemoveTasks(MiniJSON.JsonEncode(pIds), TASK_TYPE.Upgrade, false, null);

		EventsHelper.CompleteBuildingEvent(this, 1, false);
	}

	public virtual void OnCompleteBuildingTask()
	{
		if (GameModeChanger.IsManaging())
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeFinish, new object[]{this});
		}

		if (IsFirstUpgrade())
		{
			// The model level is reset first, so SetModelAsset below spawns the finished model;
			// OnCompleteBuilding has cleared the start time by then, so the construction model is
			// no longer chosen.
			SetModelAsset(-1);

			OnCompleteBuilding();

			SetModelAsset(GetLevel());

			TutorialBaseManagement.Finish(new string[] {
				"BuildNanoExtractor_Dialogue2AndWaitFinishBuilding",
				"BuildNanoWarehouse_Dialogue2AndWaitFinishBuilding",
				"BuildBotFactory_Dialogue2AndWaitFinishBuilding",
				"BuildHeroesHall_Dialogue2AndWaitFinishBuilding"
			});
		}
		else
		{
			OnCompleteUpgrade();
		}

		if (GameModeChanger.IsManaging())
		{
			PushNotificationEvents.UpdateBuildingBuilding(this);
			EventsHelper.OnUpgradeBuilding(this);

			// A basic-defense event fires once the base has at least 20 barriers and at least 3
			// towers of the five tower types.
			int iNumberOfNewBarriers = BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Barrier);
			int iNumberOfNewTurrets =
				BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[] {
					BUILDING_TYPE.SpeedTower, 
					BUILDING_TYPE.StrongTower, 
					BUILDING_TYPE.SplashTower, 
					BUILDING_TYPE.AntiAirTower, 
					BUILDING_TYPE.ChainTower
				}).Count;
			if (iNumberOfNewBarriers >= 20 && iNumberOfNewTurrets >= 3)
			{
				RenrenorElvotorEvents.OnBasicDefense();
			}
		}

		UpdateModelAnimation();

		// The worker is released after the model and state updates.
		ReleaseWorker();

		UpdateManagementMenu();
		UpdateProgressBalloon();

		ShowFeedbackCompleted();
	}

	protected virtual void OnCompleteUpgrade()
	{
		EventsHelper.CompleteBuildingEvent(this, 0, true);
		BuildingsInfoManager.GetInstance().RemoveUpgradingBuilding(this);

		// Upgrade raises the level through ShowFeedbackUpgrade, so GetLevel() + 1 below is two
		// above the level before this call.
		Upgrade();

		EventsHelper.UpgradeBuildingEvent(this, GetLevel() + 1, false);
	}

	public virtual void OnCancelBuilding()
	{
		PushNotificationEvents.UpdateBuildingBuilding(this);
	}

	public virtual void OnCancelUpgrade()
	{

		EventsHelper.CancelBuildingEvent(this);

		PushNotificationEvents.UpdateBuildingBuilding(this);

		m_iUpgradeStartTime = -1;
		m_iUpgradeDuration = (EncodedLong)0L;
		BuildingsInfoManager.GetInstance().RemoveUpgradingBuilding(this);

		bool bisFirstUpgrade = false;
		// Cancelling an initial construction despawns the building.
		if (IsFirstUpgrade())
		{
			bisFirstUpgrade = true;
			Despawn();
		}

		SaveTasks();

		if (bisFirstUpgrade)//just remove all tasks
		{
			// After a first-build cancel, the server removal request sends "[0]" in place of a
			// list of ids.
			WebServiceHandler.GetInstance().RemoveTasks("[0]", TASK_TYPE.Upgrade, true, null);
		}
		else //remove the one canceled
		{
			// For a normal cancel, the Upgrade tasks are taken out of the local list and their
			// server ids are sent for removal.
			ArrayList pIds = RemoveTasks(TASK_TYPE.Upgrade);
			WebServiceHandler.GetInstance().RemoveTasks(MiniJSON.JsonEncode(pIds), TASK_TYPE.Upgrade, true, null);
		}

		UpdateProgressBalloon();
		ReleaseWorker();

		UpdateManagementMenu();
		UpdateModelAnimation();

	}

	protected virtual void OnCompleteRepair()
	{
		// The repair timer is cleared, so IsRepairing turns false and Update stops driving health.
		m_iRepairStartTime = -1;
		SetHealth(GetMaxHealth(), false);

		UpdateLifeParticle();

		ScheduledSaveScene();

		UpdateModelAnimation();
		UpdateProgressBalloon();

		// The balloon pool is cleared three seconds later.
		ScheduledClearPool();
	}

	#endregion

	#region OnRemoveFromTile

	public virtual void OnRemoveFromTile()
	{
		// Invalid position.
		m_TilePoint = null;
	}
	#endregion

	#region Data

	public BuildingState GetBuildingState()
	{
		return m_eBuildingState;
	}

	public BUILDING_TYPE GetBuildingType()
	{
		return m_pBuildingSettings.m_eBuildingType;
	}

	public bool IsFirstUpgrade()
	{
		return m_bIsFirstUpgrade;
	}

	public long GetUpgradeRemainingTicks()
	{
		// Returns -1 when idle or at max level, otherwise the remaining time clamped at zero.
		if (IsUpgrading() == false)
		{
			return -1;
		}

		if (IsMaxLevel())
		{
			return -1;
		}

		// Example: start 1000, server time 1600, duration 1000 gives 1000 - 600 = 400 ticks left.
		long lCurrentTime = DorvenexUtility.GetServerTime() - m_iUpgradeStartTime;

		long lTotalDuration = GetUpgradeDuration();

		long lRemainingTicks = lTotalDuration - lCurrentTime;

		return Math.Max(0, lRemainingTicks);
	}

    public long GetUpgradeDuration()
    {
        // With XML durations, initial construction and trash use the settings' upgrade time and
        // other upgrades use the required upgrade time, the same choice as GetProgressTotalTime.
        if (m_bDefsIsBuildingTaskDurationXml)
        {
            if (IsFirstUpgrade() || IsTrash())
            {
                return m_pBuildingSettings.GetUpgradeTime();
            }
            else
            {
                return m_pBuildingSettings.GetRequiredUpgradeTime();
            }
        }
        else
        {
            return m_iUpgradeDuration;
        }
    }
	public bool IsUpgrading()
	{
		// Clear and the completion handlers set -1, so any value above zero marks an upgrade in
		// progress.
		return m_iUpgradeStartTime > 0;
	}

	public long GetRepairRemainingTicks()
	{
		if (IsRepairing() == false)
		{
			return -1;
		}

		// Repairs always last three seconds' worth of ticks, counted from the server time at
		// StartRepair.
		long lCurrentTime = DorvenexUtility.GetServerTime() - m_iRepairStartTime;
		long lTotalDuration = DorvenexUtility.SecondsToTick(3f);

		long lRemainingTicks = lTotalDuration - lCurrentTime;

		return Math.Max(0, lRemainingTicks);
	}

	public bool IsRepairing()
	{
		return m_iRepairStartTime > 0;
	}

	public string GetBuildingId()
	{
		return m_sBuildingId;
	}

	public BaseViewBehaviour GetViewBehaviour()
	{
		return m_pViewBehaviour;
	}

	#endregion

	#region Data Modifiers
	private void SetBuildingId(string sId)
	{
		// The manager is told of the rename with the old and new ids before the field changes;
		// setting the same id does nothing.
		if (m_sBuildingId != sId)
		{
			BuildingsInfoManager.GetInstance().OnBuildingNameChange(this, GetBuildingId(), sId);
			m_sBuildingId = sId;
		}
	}

	public void SetBuildingState(BuildingState eState)
	{
		m_eBuildingState = eState;
	}

	/// <summary>
	/// Use this for all single-player data that should be persisted with the building.
	/// </summary>
	public void SetSinglePlayerData(string sData)
	{
		m_sSinglePlayerData = sData;
	}

	public string GetSinglePlayerData()
	{
		return m_sSinglePlayerData;
	}

	public bool HasSinglePlayerData()
	{
		// Only null counts as absent, so an empty string is still saved as "sd".
		if(GetSinglePlayerData() == null)
		{
			return false;
		}

		return true;
	}

	public void SetSpecialAttribute(string sData)
    {
        m_sSpecialAttribute = sData;
        bool bInvincible = false;
        // A plain substring test, so "1;" anywhere in the attribute makes the building invincible;
        // null or any other text clears it.
        if (sData != null && sData.Contains("1;"))
        {
            bInvincible = true;
        }
        SetIsInvencible(bInvincible);
    }

    public string GetSpecialAttribute()
    {
        return m_sSpecialAttribute;
    }

	public bool HasSpecialAttribute()
    {
        if(GetSpecialAttribute() == null)
        {
            return false;
        }

        return true;
    }
	#endregion

	// The select state indicates, that a given building is being interacted with
	// (moving, ready for being choosen as around which the camera rotates, having stats shown, etc).
	#region Selection

	public bool IsWorking()
	{
		// Any pending task or a running repair counts as working.
		return m_lBuildingTask.Count > 0 || IsRepairing();
	}

	public virtual void SetSelected(bool bIsSelected)
	{
		m_bIsSelected = bIsSelected;

		if (bIsSelected)
		{
			// Selecting unfreezes the shadow so it can follow the building while it moves.
			SetShadowStatic(false);
		}

		// The dynamic grid obstacle is enabled only while the building is selected.
		if (m_DynamicGridObstacle)
		{
			m_DynamicGridObstacle.SetEnabled(bIsSelected);
		}
	}

	public bool IsSelected()
	{
		return m_bIsSelected;
	}

	#endregion

	#region Set Building Model

	public BuildingModel GetBuildingModel()
	{
		return m_pBuildingModel;
	}

	protected virtual void SetBuildingModel(BuildingModel pModel)
	{
		// In management mode a missing drop area is created before the model swap.
		if (GameModeChanger.IsManaging() && m_pDropAreaEffect == null)
		{
			CreateDropAreaFX();
		}

		if (m_pBuildingModel != null)
		{
			// The old model's shadow is removed and disabled before the model despawns, so no
			// stale shadow remains.
			if(m_pShadowSimple != null)
            {
                m_pShadowSimple.Remove();
                m_pShadowSimple.enabled = false;
			}
			
			m_pShadowSimple = null;

			m_pBuildingModel.Despawn();
			// Switching the drop area off and back on refreshes it after the old model despawns.
			SetDropAreaStatic(false);
			SetDropAreaStatic(true);
		}

		if (pModel != null)
		{
			SetUnityModel(pModel.GetTransform());
		}
		else
		{
			SetUnityModel(null);
		}

		m_pBuildingModel = pModel;
		
		// The building takes its scale from the new model; with no model it falls back to one.
		m_OriginalScale = pModel == null ? Vector3.one : pModel.m_OriginalScale;

		SetStaticShadow();

		if (pModel != null)
		{
			SetStaticShadow();
		}

		// Colliders are rebuilt for each new model, which also re-queues grid placement in fights.
		InitializeColliders();

		// Reapplies the stored visibility, so a hidden building stays hidden after a model swap.
		SetModelVisible(m_bModelVisibility);
	}

	public virtual void SetModelFinalState(int iLevel)
	{
	}

	protected virtual bool AnimateDestroy()
	{
		if (m_unityModel != null)
		{
			SpawnPool pExplodePool = DorvenexPools.GetExplodeParticlePool();
			// Barriers use their own explosion pool.
			if (GetBuildingType() == BUILDING_TYPE.Barrier)
			{
				pExplodePool = DorvenexPools.GetExplodeBarrierParticlePool();
			}

			if (pExplodePool != null)
			{
				SetLifeParticle(null);

				PlayAudio("TowerDestroyed", false);

				GameObject pGameObject = pExplodePool.Spawn();
				Vector3 vPos = GetTransform().position;
				vPos.y += 0.01f;
				pGameObject.transform.position = vPos;
				// The explosion despawns one second before the destroy animation ends.
				pExplodePool.Despawn(pGameObject, Defs.DESTROY_BUILDING_ANIM - 1f);
			}

			// Transition to center
			AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, Vector3.zero, EZAnimation.circInOut, Defs.DESTROY_BUILDING_ANIM / 2);
			Scheduler.Execute(UpdateModelAsset, Defs.DESTROY_BUILDING_ANIM / 2);

			Scheduler.ActiveObject(gameObject, false, Defs.DESTROY_BUILDING_ANIM / 2);
			return true;
		}
		else
		{
			return false;
		}
	}

	protected void UpdateModelAsset()
	{
		SetModelAsset(GetLevel());
		SetModelFinalState(GetLevel());

		// In fights a living building rescans the A* pathfinding graph, since its new model may
		// block or free paths.
		if (GameModeChanger.IsFighting() && !IsDead())
		{
			Scheduler.ManagedExecute("AstarPath.Scan", new CommonDefs.SimpleCommand(AstarPath.active.Scan), 0f);
		}
	}

	protected virtual void SetModelAsset(int iLevel)
	{
		// -1 only records "no model level" and spawns nothing.
		if (iLevel == -1)
		{
			m_iModelLevel = iLevel;
			return;
		}

		// Set model asset
		if (GetBuildingState() == BuildingState.DESTROYED)
		{
			// Destroyed barriers show no model; other types spawn the destroyed model beside the
			// building, not under it, with a random z rotation.
			if (IsBarrier())
			{
				SetBuildingModel(null);
			}
			else
			{
				SetBuildingModel(BuildingModelFactory.GetInstance().SpawnDestroyedModel(GetBuildingType()));
				if (GetBuildingModel() != null)
				{
					GetBuildingModel().GetTransform().parent = GetTransform().parent;
					GetBuildingModel().GetTransform().position = GetTransform().position;
					Vector3 vRandomRotation = GetBuildingModel().GetStartRotation().eulerAngles;
					vRandomRotation.z = UnityEngine.Random.Range(0f, 360f);
					GetBuildingModel().GetTransform().localEulerAngles = vRandomRotation;
				}
			}
		}
		else if (IsUpgrading() && IsFirstUpgrade())
		{
			SetBuildingModel(BuildingModelFactory.GetInstance().SpawnModel(BUILDING_TYPE.ConstructionBuilding, 0));
			if (GetBuildingModel() != null)
			{
				GetBuildingModel().GetTransform().parent = GetTransform();
				GetBuildingModel().GetTransform().localPosition = Vector3.zero;
				GetBuildingModel().GetTransform().localScale = m_OriginalScale;
			}
		}
		else
		{
			if (IsInvencible())
			{
				// Invincible buildings always use the level-99 model.
				iLevel = 99;
			}

			// A new model spawns only when the level differs from the one shown.
			if (m_iModelLevel != iLevel)
			{
				SetBuildingModel(BuildingModelFactory.GetInstance().SpawnModel(GetBuildingType(), iLevel));
				if (GetBuildingModel() != null)
				{
					// Invincible models are not turned, so the building's 45-degree fight rotation
					// is undone.
					if(IsInvencible() && Application.isPlaying == true)
					{
						SetRotated(false);
					}

					GetBuildingModel().GetTransform().parent = GetTransform();
					GetBuildingModel().GetTransform().localPosition = Vector3.zero;
					GetBuildingModel().GetTransform().localScale = m_OriginalScale;
				}
			}
		}

		// Manually fix rotations for left barrier.
		if (GetBuildingModel() != null && m_pBuildingModel != null && IsBarrier())
		{
			Vector3 vLeftRotationEulerAngles = GetBuildingModel().GetTransform().localEulerAngles;
			
			// In fights the non-invincible barrier model gets local y 315, which with the parent's
			// 45 degrees adds up to 360, so the model faces its unrotated direction.
			if (GameModeChanger.IsFighting() && !IsInvencible())
			{
				vLeftRotationEulerAngles.y = 315;
			}

			GetBuildingModel().GetTransform().localEulerAngles = vLeftRotationEulerAngles;
		}

		// Stored last, so the level-change test on the next call compares against this call's
		// level.
		m_iModelLevel = iLevel;
	}

	protected virtual void ClearModelAsset()
	{
		SetBuildingModel(null);

		// Fix, remove any exists model
		if (m_unityModel != null)
		{
			// Destroys a unity model that may still be attached after the model reference is
			// cleared.
			Destroy(m_unityModel.gameObject);
		}
	}

	protected virtual void UpdateModelAnimation()
	{
		if (GetBuildingModel() is BuildingModelAnimated)
		{
			BuildingModelAnimated pAnimated = (BuildingModelAnimated)GetBuildingModel();
			// Animated models idle only while the building is placed and neither repairing nor
			// upgrading; in all other cases they stop.
			if (GetBuildingState() != BuildingState.INEXISTENT && IsRepairing() == false && IsUpgrading() == false)
			{
				if (pAnimated.IsPlaying() == false)
				{
					pAnimated.Play("Idle", true);
				}
			}
			else
			{
				pAnimated.Stop();
			}
		}
	}

	public void SetModelVisible(bool bVisible)
	{
		// The flag is stored even without a model, so SetBuildingModel can apply it later.
		m_bModelVisibility = bVisible;

		if (m_pBuildingModel != null && m_pBuildingModel.gameObject.activeSelf != bVisible)
		{
			m_pBuildingModel.gameObject.SetActive(bVisible);
		}
	}
	#endregion

	#region PlayerOptionMenu

	protected void UpdateManagementMenu()
	{
		// Only a selected building in management mode refreshes the management menu.
		if (GameModeChanger.IsManaging() && IsSelected())
		{
			ManagementMenu pBuildingMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			if (pBuildingMenu != null)
			{
				// Quick bug fix, for non visible animation after upgrade
				pBuildingMenu.UpdateBuildingMenu(true);
			}
		}
	}

	#endregion

	#region Position

	/// <summary>
	/// Set the WORLD SPACE position of the building. Note: this is not the local-space position!
	/// </summary>
	/// <param name="vPos">WORLD SPACE position.</param>
	/// <returns> True if tile changed. </returns>
	public bool SetPosition(Vector3 vPos)
	{
		// Returns false and changes nothing while moving is disabled.
		if(!IsMoveEnabled())
		{
			return false;
		}

		// RenrenorPoint2? is a Nullable Generic having value == null
		// RenrenorPoint2? is not the same as RenrenorPoint2, which'll never be null
		RenrenorPoint2? poro_tilePoint = m_TilePoint;
		// Compares the tile under the new position with the stored one; with no stored tile, as on
		// the first call, the move counts as a tile change.
		RenrenorPoint2 curr_pureTilePoint = BuildingsTileManager.TilePoint.GetPoint(vPos, GetTileSize());

		// test whether the tile has changed
		bool tile_changedFlag = true;
		if (!poro_tilePoint.HasValue)
		{
			tile_changedFlag = true;
		}
		else
		{
			tile_changedFlag = poro_tilePoint.Value != curr_pureTilePoint;
		}
		if (tile_changedFlag)
		{
			// On a tile change the building leaves the tile manager; the view hears of it only if
			// removal succeeded and there was an earlier tile.
			bool opsi_banzai = BuildingsTileManager.GetInstance().RemoveBuilding(this);
			if (opsi_banzai && m_pViewBehaviour != null)
			{
				if (poro_tilePoint.HasValue)
				{
					m_pViewBehaviour.OnTileChanged(poro_tilePoint.Value, curr_pureTilePoint);
				}
			}
		}


		// Static shadow and drop area are unfrozen so they follow the move; the drop area is
		// frozen again at the end.
		if (m_pShadowSimple != null && m_pShadowSimple.isStatic)
		{
			SetShadowStatic(false);
		}

		if (m_pDropAreaEffect != null && m_pDropAreaEffect.isStatic)
		{
			SetDropAreaStatic(false);
		}

		m_TilePoint = curr_pureTilePoint;

		m_vTilePosition = vPos;
		GetTransform().position = vPos;
		
		if(tile_changedFlag) // We ONLY need to add to BuildingsTileManager if the Tile has changed
		{
			// The building is re-added and validity is recomputed only on a tile change, so moves
			// inside one tile keep the last result.
			m_bIsValid = BuildingsTileManager.GetInstance().AddBuilding(this);
		}

		if (IsSelected())
		{
			// Only change valid position when is placeable.
			if (ManagementInputReceiver.GetInstance().MayPlace())
			{
				m_vValidPosition = vPos;
			}
		}
		else
		{
			// Imediatly change invalid position to new Position.
			m_vValidPosition = vPos;
		}

		// shadows will be reenabled (if static)
		if (m_pDropAreaEffect != null && m_pDropAreaEffect.isStatic == false)
		{
			SetDropAreaStatic(true);
		}

		return tile_changedFlag;
	}

	/// <summary>
	/// GetPosition refers to the world position the building was last set to.
	/// </summary>
	public Vector3 GetPosition()
	{
		return m_vTilePosition;
	}

	public bool IsValid()
	{
		return m_bIsValid;
	}

	public RenrenorPoint2 GetTile()
	{
		// Nullable.Value throws when no tile has been set yet or after OnRemoveFromTile.
		return m_TilePoint.Value;
	}

	/// <summary>
	/// Return the tile size of the building.
	/// </summary>
	public int GetTileSize()
	{
		return m_iTileSize;
	}

	/// <summary>
	/// Half extents of the building footprint (x and z).
	/// </summary>
	public Vector3 GetExtents()
	{
		// Half extents are 2.5 units per tile: tile size 3 gives (7.5, 0, 7.5).
		float fBoxSize = GetTileSize() * 2.5f;

		Vector3 vExtents = new Vector3(fBoxSize, 0, fBoxSize);

		return vExtents;
	}

	public void UpdateViewBehaviour()
	{
		if (m_pViewBehaviour != null)
		{
			m_pViewBehaviour.Update();
		}
	}
	#endregion

	#region Costs / Rewards

	public int GetSpentAmount()
	{
		BuildingTask pUpgradeTask = GetBuildingTask(TASK_TYPE.Upgrade);
		if (pUpgradeTask != null)
		{
			// Thorium (stored as gold) is checked first, then nano (stored as elixir); with
			// neither spent, or no upgrade task, the result is 0.
			int iSpentThorium = pUpgradeTask.GetSpentGold();
			if(iSpentThorium > 0)
			{
                return iSpentThorium;
			}

			int iSpentElixir = pUpgradeTask.GetSpentElixir();
            if (iSpentElixir > 0)
            {
                return iSpentElixir;
            }
		}
		return 0;
	}

	public RESOURCE_TYPE GetSpentResource()
	{
		BuildingTask pUpgradeTask = GetBuildingTask(TASK_TYPE.Upgrade);
		if (pUpgradeTask != null)
		{
		    if (pUpgradeTask.GetSpentGold() > 0)
		    {
			    return RESOURCE_TYPE.Thorium;
		    }

		    if (pUpgradeTask.GetSpentElixir() > 0)
		    {
			    return RESOURCE_TYPE.Nano;
		    }
		}
		return RESOURCE_TYPE.Undefined;
	}

	public int GetUpgradeCost()
	{
		int iUpgradeCost = 0;
        // The larger of the two upgrade prices is returned.
        iUpgradeCost = Mathf.Max(
            m_pBuildingSettings.GetPriceNanoUpgrade(),
            m_pBuildingSettings.GetPriceThoriumUpgrade()
        );

		return iUpgradeCost;
	}
	#endregion

	#region Repair

	public virtual void StartRepair(bool bInstant = false)
	{
		// Only destroyed buildings actually repair; any other state is just set to READY.
		if (m_eBuildingState == BuildingState.DESTROYED)
		{
			m_eBuildingState = BuildingState.READY;
			m_bIsAlive = true;

			if (bInstant)
			{
				// An instant repair restores the level model at once with no timer.
				SetModelAsset(GetLevel());
				ScheduledSaveScene();

				UpdateModelAnimation();
				UpdateProgressBalloon();
			}
			else if (IsRepairing() == false)
			{
				// A timed repair starts only if none is running; the model is cleared and the
				// model level reset so that SetModelAsset spawns the intact model while Update
				// ramps health.
				m_iRepairStartTime = DorvenexUtility.GetServerTime();
				UpdateProgressBalloon();
				ScheduledSaveScene();

				ClearModelAsset();

				m_iModelLevel = -1;
				SetModelAsset(GetLevel());
			}
		}
		else
		{
			m_eBuildingState = BuildingState.READY;
		}
	}
	#endregion

	public virtual bool IsAutoRepair()
	{
		bool bResult = true;
		// Traps never auto-repair, so their destroyed state keeps a progress balloon.
		if(this is BaseTrap)
		{
			bResult = false;
		}

		return bResult;
	}

	#region Upgrade

	public virtual void StartUpgrade(bool bIsFirstLevel, int? iReplaceDuration)
	{
		// The building counts as placed from here on.
		m_eBuildingState = BuildingState.READY;

		BuildingSettings pSettings;
		// Initial construction uses the current settings and saves the scene first; trash upgrades
		// stay at the same level; all others target the next level.
		if (bIsFirstLevel)
		{
			pSettings = m_pBuildingSettings;
			SaveSceneBuildings(true);
		}
		else if (IsTrash())
		{
			pSettings = new BuildingSettings(m_pBuildingSettings.m_eBuildingType, m_pBuildingSettings.m_iTowerLevel);
		}
		else
		{
			pSettings = new BuildingSettings(m_pBuildingSettings.m_eBuildingType, m_pBuildingSettings.m_iTowerLevel + 1);
		}

		int iUpgradeDurationInSeconds = DorvenexUtility.TicksToSeconds(pSettings.GetUpgradeTime());

		// Upgrades of three seconds or less complete at once; longer ones create a task.
		if (iUpgradeDurationInSeconds > 3)
		{
			m_iUpgradeStartTime = DorvenexUtility.GetServerTime();
			if (iReplaceDuration.HasValue)
			{
				// The start is moved back so only iReplaceDuration remains: a 60-second upgrade
				// with 20 gives a start 40 seconds in the past.
				m_iUpgradeStartTime -= DorvenexUtility.SecondsToTick(iUpgradeDurationInSeconds - iReplaceDuration.Value);
			}

			m_iUpgradeDuration = (EncodedLong)DorvenexUtility.SecondsToTick(iUpgradeDurationInSeconds);

			m_bIsFirstUpgrade = bIsFirstLevel;

			BuildingTask pUpgradeTask = new BuildingTask(this, TASK_TYPE.Upgrade);
            pUpgradeTask.SetRunning(true);
            // The push notification is enabled only when no worker was busy, checked before this
            // building joins the upgrading list.
            if (BuildingsInfoManager.GetInstance().GetBusyWorkersAmount() == 0)
            {
			    pUpgradeTask.SetPushNotification(true);
            }
			BuildingsInfoManager.GetInstance().AddUpgradingBuilding(this);

			// Calculate price discount
			float fPriceDiscount = 1f;
			if (bIsFirstLevel)
			{
				ShoppingInfo pShoppingInfo = GameDataReader.GetShoppingInfo(GetBuildingType(), 0);
				if (pShoppingInfo != null)
				{
					fPriceDiscount = DorvenexUtility.GetShoppingInfoFinalPriceFactor(pShoppingInfo);
				}
			}

			// A price of -1 means none in that resource, so nothing is recorded for it.
			if (pSettings.GetPriceThorium() != -1)
			{
                pUpgradeTask.SetSpentGold(DorvenexUtility.ApplyPriceDiscount(pSettings.GetPriceThorium(), fPriceDiscount));
			}
			if (pSettings.GetPriceNano() != -1)
			{
                pUpgradeTask.SetSpentElixir(DorvenexUtility.ApplyPriceDiscount(pSettings.GetPriceNano(), fPriceDiscount));
			}

			Hashtable hTableDetails = new Hashtable();
			hTableDetails.Add("iTotalDuration", iUpgradeDurationInSeconds);
			// FromJsonObjectTask later reads "iNewLevel" from these details to accept or reject
			// the restored task.
			hTableDetails.Add("iNewLevel", pSettings.m_iTowerLevel);
			hTableDetails.Add("eBuildingType", pSettings.m_eBuildingType);
			pUpgradeTask.GetTaskDetails().Add(hTableDetails);

			// The task gets its client id before being saved; OnRegisterTaskResponse later matches
			// the server id to it.
			pUpgradeTask.ApplyNewId();
			m_lBuildingTask.Add(pUpgradeTask);
			UpdateProgressBalloon();

			GiveMeSomeWorker();

            WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Task, pUpgradeTask.ToJson(), -1f);
			WebServiceHandler.GetInstance().SyncServer(-1, OnRegisterTaskResponse);

			if (bIsFirstLevel)
			{
				SetModelAsset(0);
			}

			UpdateModelAnimation();

			EventsHelper.StartedBuildingEvent(this);
		}
		else
		{
			EventsHelper.CompleteBuildingEvent(this, 0, true);

			// An instant upgrade of an existing building raises its level now; an instant first
			// build only saves.
			if (!bIsFirstLevel)
			{
				Upgrade();
			}

			SaveSceneBuildings(true);

			// Resync to capture building completion if single selected.
			if (ManagementInputReceiver.GetInstance().IsSingleSelection())
			{
				WebServiceHandler.ScheduleSyncServer(1f);
			}
		}

	}

	public virtual void StartUpgrade(bool bIsFirstLevel = false)
	{
		StartUpgrade(bIsFirstLevel, null);
	}

	public virtual void StartUpgradeEternal()
	{
		m_iUpgradeStartTime = DorvenexUtility.GetServerTime();
		// 999999 seconds keeps the upgrade from finishing during a replay.
		m_iUpgradeDuration = (EncodedLong)DorvenexUtility.SecondsToTick(999999);
		m_bIsFirstUpgrade = false;

		// The follow-up updates run through the scheduler, not inside this call.
		Scheduler.Execute(delegate()
		{
			OnTasksLoaded();
			UpdateModelAnimation();
			UpdateProgressBalloon();
		}, null);
	}

	public virtual void Upgrade()
	{
		// At max level nothing changes.
		if (!IsMaxLevel())
		{
			// Just to prevent problems
			m_iUpgradeStartTime = -1;
			m_iUpgradeDuration = (EncodedLong)0L;

			ShowFeedbackUpgrade();

			// Server removal is requested only if Upgrade tasks existed; OnRemovedUpgradeTask runs
			// only when the server reports success.
			ArrayList pIds = RemoveTasks(TASK_TYPE.Upgrade);
			SaveTasks();
			if (pIds.Count > 0)
			{
				WebServiceHandler.GetInstance().RemoveTasks(MiniJSON.JsonEncode(pIds), TASK_TYPE.Upgrade, false, 
					delegate(int passed, string action, string result, JsonObjectHelper resultJson) 
					{
						if (passed == 1)
						{
							OnRemovedUpgradeTask();
						}
					}
                );
			}
		}
	}

	protected virtual void OnRemovedUpgradeTask()
	{
	}

	protected virtual void ShowFeedbackCompleted()
	{
		// A finish effect spawns at the building if its pool exists.
		if (GetOnFinishBuildingFXPool() != null)
		{
			GetOnFinishBuildingFXPool().Spawn<ParticlePoolObject>(GetTransform().position, Quaternion.identity);
		}

		// Just play construction finished narrator voice over in management mode
		if (VelsaniaAudioList.GetInstance() != null && GameModeChanger.IsManaging())
		{
			VelsaniaAudioList.GetInstance().Play("Narrator_ConstructionFinished");
		}
	}

	protected virtual void ShowFeedbackUpgrade()
	{
		// Raises the level by one through SetLevel, which reloads settings and refills health.
		SetLevel((int)m_iUnityLevel + 1);

		string sText = Lokaki.GetText(1).Replace("<Level>", DorvenexUtility.ToLevelFormat((int)m_iUnityLevel));

		if (GameModeChanger.IsManaging())
		{
			ShowGameTextAnimation(sText, Color.cyan, true);
		}

		// Adjust shop notification if main hall was upgraded
		if (GetBuildingType() == BUILDING_TYPE.MainHall)
		{
			if (Player.GetInstance().GetData() != null)
			{
				ShopVisitData pNewShopData = Player.GetInstance().GetData().GetShopVisitData();
				if (pNewShopData != null)
				{
					pNewShopData.SetVisited(SHOPPING_SECTION.Attack, false);
					pNewShopData.SetVisited(SHOPPING_SECTION.Defense, false);
					pNewShopData.SetVisited(SHOPPING_SECTION.Production, false);
					Player.SerializePlayer();
				}
				
				ManagementMenu pManagePanelContainer = PanelControllerBase.GetPanel<ManagementMenu>();
				if (pManagePanelContainer != null)
				{
					pManagePanelContainer.SetShopNotificationIconVisible();
				}
			}
		}
	}

	public virtual bool IsMaxLevel()
	{
		// Trash never reaches max level, so it can always be upgraded.
		if (IsTrash())
		{
			return false;
		}

		return !m_pBuildingSettings.HasNextLevel();
	}
	#endregion

	#region Sell

	public virtual void Sell()
	{
	}
	#endregion

	#region Settings
	public virtual void LoadSettings(BUILDING_TYPE eBuildingType, int iLevel)
	{

		m_pBuildingSettings.m_eBuildingType = eBuildingType;
		m_pBuildingSettings.SetLevel(iLevel);

		LoadSettings(m_pBuildingSettings);
	}

	public void LoadSettings(BuildingSettings settings)
	{
		// If the type and level have no data, nothing is changed, including unity type and level.
		Nullable<UnitData> data = GameDataReader.GetBuildingData(settings.m_eBuildingType, settings.m_iTowerLevel, 0);
		if (data != null)
		{
			// The five tower types map to Tower, barriers to Barrier and every other type to
			// Building.
			switch (settings.m_eBuildingType)
			{
				case BUILDING_TYPE.Barrier:
				{
					m_UnityType = UnityType.Barrier;
					break;
				}
				case BUILDING_TYPE.SpeedTower:
				case BUILDING_TYPE.StrongTower:
				case BUILDING_TYPE.SplashTower:
				case BUILDING_TYPE.AntiAirTower:
				case BUILDING_TYPE.ChainTower:
				{
					m_UnityType = UnityType.Tower;
					break;
				}
				default:
				{
					m_UnityType = UnityType.Building;
					break;
				}
			}

			m_iUnityLevel = (EncodedInt)settings.m_iTowerLevel;
			LoadAttributes(data.Value);
		}
	}

	public UnitData GetUnitData()
	{
		// .Value throws when the current settings have no building data.
		return GameDataReader.GetBuildingData(m_pBuildingSettings.m_eBuildingType, m_pBuildingSettings.m_iTowerLevel, 0).Value;
	}
	#endregion

	#region Tasks
	protected ArrayList RemoveTasks(TASK_TYPE eTaskType)
	{
		ArrayList pArray = new ArrayList();
		// Iterates backwards so that RemoveAt does not skip the next entry; each removed task is
		// also recorded by client id for CheckRemovedTasks.
		for (int i = m_lBuildingTask.Count - 1; i >= 0; i--)
		{
			if (m_lBuildingTask[i].GetTaskType() == eTaskType)
			{
                AddRemovedTask(m_lBuildingTask[i].GetClientId(), eTaskType);
				pArray.Add(int.Parse(m_lBuildingTask[i].GetServerId()));
				m_lBuildingTask.RemoveAt(i);
			}
		}
		return pArray;
	}

	public List<BuildingTask> GetAllBuildingTasks()
	{
		return m_lBuildingTask;
	}

	public BuildingTask GetBuildingTask(TASK_TYPE eTaskType)
	{
		for (int i = 0; i < m_lBuildingTask.Count; i++)
		{
			if (m_lBuildingTask[i].GetTaskType() == eTaskType)
			{
				// Returns the first task of the type, or null.
				return m_lBuildingTask[i];
			}
		}
		return null;
	}
	#endregion

	#region Progress Balloon

	protected void SetProgressBalloonVisible(bool bVisible)
	{
		// Without the balloon pool, showing or hiding does nothing.
		SpawnPool pPool = DorvenexPools.GetObjectProgressIconPool();
		if (pPool == null)
		{
			return;
		}

		if (bVisible)
		{
			// A new balloon is spawned when none is held or the held one was deactivated.
			if (m_pProgressBalloon == null || !m_pProgressBalloon.gameObject.activeSelf)
			{
				m_pProgressBalloon = pPool.Spawn<ObjectProgressIcon>();
			}

			if (m_pProgressBalloon != null)
			{
				m_pProgressBalloon.SetTarget(this);

				if (GetBuildingModel() != null)
				{
					// The balloon is lifted by the model height, so it floats above the mesh.
					m_pProgressBalloon.SetPreOffset(GetHeightAsVector3());
				}
			}

		}
		else if (m_pProgressBalloon != null)
		{
			pPool.Despawn(m_pProgressBalloon.gameObject);
			m_pProgressBalloon.SetTarget(null);
			m_pProgressBalloon = null;
		}
	}

	public virtual void UpdateProgressBalloon()
	{
		// Destroyed auto-repairing buildings and buildings still being placed never show a
		// balloon.
		if ((IsAutoRepair() && GetBuildingState() == BuildingState.DESTROYED) || GetBuildingState() == BuildingState.INEXISTENT)
		{
			SetProgressBalloonVisible(false);
		}
		else if (MayShowProgressBalloon())
		{
			SetProgressBalloonVisible(true);
		}
		else
		{
			SetProgressBalloonVisible(false);
		}
	}

	protected virtual bool MayShowProgressBalloon()
	{
		if (IsUpgrading() || IsRepairing())
		{
			return true;
		}

		return false;
	}

	#endregion
	#region IProgressObject Members

	public virtual long GetProgressRemainingTick()
	{
		long lRemaining = -1;

		// Outside management mode an upgrade reports 0 remaining; repairs always report 0; idle
		// buildings report -1.
		if (!GameModeChanger.IsManaging() && IsUpgrading())
		{
			return 0;
		}

		if (IsRepairing())
		{
			return 0;
		}

		if (IsUpgrading())
		{
			lRemaining = GetUpgradeRemainingTicks();
		}

		return lRemaining;
	}

	public virtual long GetProgressTotalTime()
	{
		long lTotal = -1;

		// Total time follows the same rules as the remaining time; upgrades pick their duration
		// like GetUpgradeDuration in XML mode.
		if (!GameModeChanger.IsManaging() && IsUpgrading())
		{
			return 0;
		}

		if (IsRepairing())
		{
			return 0;
		}

		if (IsUpgrading())
		{
			if (IsFirstUpgrade() || IsTrash())
			{
				lTotal = m_pBuildingSettings.GetUpgradeTime();
			}
			else
			{
				lTotal = m_pBuildingSettings.GetRequiredUpgradeTime();
			}
		}

		return lTotal;
	}

	public virtual string GetStateText()
	{
		// Outside management, upgrading buildings show text 222 for a first build and 219 for an
		// upgrade; repairs show text 417 in light red.
		if (!GameModeChanger.IsManaging() && IsUpgrading())
		{
            string sFormat;

			if (IsFirstUpgrade())
			{
				sFormat = Lokaki.GetText(222);
			}
			else
			{
				sFormat = Lokaki.GetText(219);
			}
			return sFormat;
		}

		if (IsRepairing())
		{
			return Defs.GUI_LIGHT_RED_COLOR + Lokaki.GetText(417);
		}

		return string.Empty;
	}

	public virtual bool ShowProgress()
	{
		// Progress is hidden for upgrades viewed outside management mode and for repairs.
		if (!GameModeChanger.IsManaging() && IsUpgrading())
		{
			return false;
		}

		if (IsRepairing())
		{
			return false;
		}

		return true;
	}
	#endregion

	#region Feedback

	protected void ShowGameTextAnimation(string sText, Color cColor, bool bBackground = false)
	{
		GameTextInfo pText = GameTextInfo.Spawn(this.GetTransform(), sText, Defs.TOWER_FLOATING_TEXT_SPEED, Defs.TOWER_FLOATING_TEXT_DURATION, 0.5f, cColor);
        // The background appears only in management or visiting mode, and only when requested.
        if (bBackground && pText != null)
		{
            if(GameModeChanger.IsManaging() || GameModeChanger.IsVisiting())
            {
				pText.SetBackgroundVisible(bBackground);
            }
		}

		return;
	}
	#endregion

	#region Save/Load Player Scene

	public static string SaveSceneBuildings(bool bAll = false)
	{
		// Nothing is saved while visiting another base or watching a replay.
		if (GameModeChanger.IsVisiting() || GameModeChanger.IsReplay())
		{
			return null;
		}

        string sBuildingListAsJsonString;
        BaseBuilding[] buildingArray = GameWorld.GetUnitsManager().GetBuildingsArray();
		// All registered buildings are serialized into one string, stored in the game world and in
		// the player save.
		sBuildingListAsJsonString = SceneBuildingInfo.SaveBuildings(buildingArray);

		GameWorld.GetInstance().SaveBuildings(sBuildingListAsJsonString);
        DorvenexGameSaver.SavePlayerBuildings(sBuildingListAsJsonString);

		if (GameModeChanger.IsFighting())
		{
			BattleInspector.GetInstance().UpdateBattle();
		}

		return sBuildingListAsJsonString;
	}

	public static void ScheduledSaveScene()
	{
		if (!GameModeChanger.IsManaging())
		{
			return;
        }

        // Any pending save is cancelled before rescheduling, so a burst of calls produces one save
        // after the interval from the server defs.
        Scheduler.CancelManagedCommand("BaseBuilding.ScheduledSaveScene");

		Scheduler.ManagedExecute("BaseBuilding.ScheduledSaveScene", new CommonDefs.SimpleCommand(_ScheduledSaveScene), WebServiceHandler.GetInstance().m_ServerDefs.GetDefaultSaveInterval());
	}

	public static void ScheduledSaveScene(float fWaitTime)
	{
		if (!GameModeChanger.IsManaging())
		{
			return;
		}

		Scheduler.CancelManagedCommand("BaseBuilding.ScheduledSaveScene");
		
		Scheduler.ManagedExecute("BaseBuilding.ScheduledSaveScene", new CommonDefs.SimpleCommand(_ScheduledSaveScene), fWaitTime);
	}

	protected static void _ScheduledSaveScene()
	{
		BaseBuilding.SaveSceneBuildings(true);
	}

	public static string[] SaveTasks()
	{
		// Tasks are only saved in management mode.
		if (!GameModeChanger.IsManaging())
		{
			return null;
		}

		string[] aBuildingTaskList;

        BaseBuilding[] buildingArray = GameWorld.GetUnitsManager().GetBuildingsArray();
		aBuildingTaskList = SceneBuildingInfo.SaveTasks(buildingArray);

		return aBuildingTaskList;
	}
	#endregion

	#region Pool

	protected static void ScheduledClearPool()
	{
		// The balloon pool is cleared three seconds later.
		Scheduler.ManagedExecute("BaseBuilding.ScheduledClearPool", new CommonDefs.SimpleCommand(_ScheduledClearPool), 3f);
	}

	protected static void _ScheduledClearPool()
	{
		// Clear balloon pool if not used.
		SpawnPool pPool = DorvenexPools.GetObjectProgressIconPool();
		if (pPool != null)
		{
			// Remove all balloons.
			pPool.Clear(true);
		}
	}

	#endregion


	protected void SetSpeedUpButtonState(bool enabled)
	{
		// Enables or disables both the speed-up and cancel buttons on the management menu, if it
		// and the buttons exist.
		ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		if (pMenu)
		{
			UIButton pSpeedupButton = pMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Speedup, true);
			if (pSpeedupButton)
				pSpeedupButton.controlIsEnabled = enabled;
					
			UIButton pCancelButton = pMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Cancel, true);
			if (pCancelButton)
				pCancelButton.controlIsEnabled = enabled;
		}
	}

	public static T Create<T>(BuildingSettings setting) where T : BaseBuilding
	{
		// A null setting logs an error and returns null.
		if (setting == null)
		{
			Debug.LogError("setting == null");
			return null;
		}

		string sPoolName = setting.GetPoolName();
		SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
		if (pPool == null)
		{
			// Without a pool, a component type is looked up by the type name and then by the name
			// plus "Building", e.g. "Barrier" then "BarrierBuilding"; it must derive from
			// BaseBuilding.
			System.Type pType = System.Type.GetType(setting.m_eBuildingType.ToString());
			if (pType == null)
			{
				// Ok, not exists, try with Building prefix
				pType = System.Type.GetType(setting.m_eBuildingType.ToString() + "Building");
			}

			if (pType != null && pType.IsSubclassOf(typeof (BaseBuilding)))
			{
				GameObject pPrefab = new GameObject(sPoolName + "Prefab");
				BaseBuilding pBuilding = (BaseBuilding)pPrefab.AddComponent(pType);
				pBuilding.m_pBuildingSettings = setting;
				// The prefab is kept inactive so its own Start does not run as a live building.
				pPrefab.SetActive(false);

				pPool = SpawnPool.Create(pPrefab, sPoolName, false, 0);
				pPool.Start();
			}
		}

		if (pPool != null)
		{
            T pNewBuilding = pPool.Spawn<T>();
            if (pNewBuilding != null)
			{
				// Every spawned instance receives the setting, is marked pool-created and gets a
				// fresh id.
				pNewBuilding.m_pBuildingSettings = setting;
				pNewBuilding.m_bCreatedInEditor = false;
				pNewBuilding.OnCreate();
			}

			return pNewBuilding;
		}
		else
		{
			return null;
		}
	}

	public static T Create<T>(JsonObjectHelper data, int iVersion = 0) where T : BaseBuilding
	{
		BuildingSettings setting = new BuildingSettings();

		// Versions 2 and below use the long key names; version 3 uses "bt" and "lv"; a missing
		// level reads as -1.
		if (iVersion <= 2)
        {
			setting.m_eBuildingType = data.GetEnum<BUILDING_TYPE>("eBuildingType");
			setting.m_iTowerLevel = data.GetInt("iLevel", -1);
		}
        else if (iVersion == 3)
        {
			setting.m_eBuildingType = DorvenexUtility.ParseBuildingEnumName(data.GetString("bt"));
			setting.m_iTowerLevel = data.GetInt("lv", -1);
		}
        else
        {
            DebugUtils.LogError("Version " + iVersion + " not compatible");
        }


		T pNewBuilding = Create<T>(setting);
        if (pNewBuilding != null)
		{
			// Initialize runs before FromJsonObject, and READY is set first so a save with no "bs"
			// key still ends up READY.
			pNewBuilding.Initialize(true);
			pNewBuilding.SetBuildingState(BuildingState.READY);
			pNewBuilding.FromJsonObject(data, iVersion);
		}

		return pNewBuilding;
	}

	#region Statics

	public static bool AreaContainsBuilding(List<BaseBuilding> lBuildings, Vector3 vPos, float fRadius)
	{
		bool bContains = false;
		// A building counts when its distance is below twice the radius: radius 5 matches anything
		// under 10 units away.
		float fSafeArea = fRadius * 2;

		for (int i = 0; i < lBuildings.Count; i++)
		{
			float fDistance = Vector3.Distance(vPos, lBuildings[i].GetTransform().position);

			if (fDistance < fSafeArea)
			{
				bContains = true;

				break;
			}
		}

		return bContains;
	}

	public static bool AreaContainsBuilding(Vector3 vPos, float fRadius)
	{
		return AreaContainsBuilding(GameWorld.GetUnitsManager().GetBuildings(), vPos, fRadius);
	}
	public static bool AreaContainsBaseUnity(Vector3 vPos, float fRadius)
	{
		// Physics.CheckSphere tests only the obstacle and base-unity layers.
		return Physics.CheckSphere(vPos, fRadius, GetInvalidLayers());
	}

	protected static int GetInvalidLayers()
	{
		if (m_iInvalidLayers == null)
		{
			// Bit mask of the two named layers, computed once.
			m_iInvalidLayers = (1 << LayerMask.NameToLayer("Obstacle")) + (1 << LayerMask.NameToLayer("BaseUnity"));
		}

		return m_iInvalidLayers.Value;
	}

	protected static string GenerateBuildingId(BaseBuilding pBuilding, long iBuildingCount)
	{
		// Generate a default id
		int iVersion = 3;
		if (iVersion <= 2)
		{
			return "Building" + pBuilding.GetBuildingType().ToString() + iBuildingCount.ToString();
		}
        else if (iVersion == 3)
        {
			return "Q" + SceneBuildingInfo.AddLoadedBuildingIdCount().ToString("x");
		}
		else
		{
			DebugUtils.LogError("Version " + iVersion + " not compatible");

			return "v" + iVersion + iBuildingCount.ToString();
		}
	}
	#endregion


	public virtual BuildingInformation GetInfo()
	{
		// Formats type, level, rounded health, max health and health percentage, e.g. 450 of 1,000
		// gives 45%.
		return new BuildingInformation
			{
				m_sInfo = string.Format("Building: {0}\nLevel: {1}\nHP: {2:0}/{3:0} ({4:0%})",
				                        GetBuildingType().ToString(),
				                        DorvenexUtility.ToLevelFormat((int)m_iUnityLevel, -1),
				                        UtilityScript.ThousandFormat((long)Mathf.RoundToInt(GetHealth()), false),
				                        UtilityScript.ThousandFormat((long)Mathf.RoundToInt(GetMaxHealth()), false),
				                        GetHealth() / GetMaxHealth())
			};
	}

    #region Temporary fixes

    /// <summary>
    /// Return true when called from the overlayed popup dialog, such as the BuildingUpgradePopupMenu.
    /// </summary>
    /// <returns>(UIPopupManager.GetInstance().IsFreePopup())</returns>
    protected bool _tempMayOnGUI()
    {
        // True exactly when the popup manager reports a free popup.
        if (UIPopupManager.GetInstance().IsFreePopup())
        {
            return true;
        }
        return false;
    }
    #endregion Temporary fixes

    #region Multiple Server tasks
    /// <param name="callback">Set Register Task Callback. Will be call after finish register server task with upgrade/construction base.</param>
    public void SetRegisterTaskCallback(WebServiceScript.ResultHandler callback)
    {
        m_RegisterTaskCallback = callback;
    }

    public void OnRegisterTaskResponse(int passed, string action, string result, JsonObjectHelper resultJson)
    {
        // Failed responses change nothing and keep the callback for later.
        if (passed == 0)
        {
            return;
        }

        PushNotificationEvents.UpdateBuildingBuilding(this);

        Hashtable jSON = resultJson.GetHastable("result") as Hashtable;

        // Reads the server id and client id from the "result" object; removed tasks are handled
        // first, then any local task with the same client id takes the server id.
        string serverId = jSON["iServerId"].ToString();
        string clientId = jSON["sClientId"].ToString();

        CheckRemovedTasks(clientId, serverId);
        for (int i = m_lBuildingTask.Count - 1; i >= 0; i--)
        {
            if (m_lBuildingTask[i].GetClientId() == clientId)
            {
                m_lBuildingTask[i].SetServerId(serverId);
            }
        }

        // The callback runs once and is then cleared.
        if (m_RegisterTaskCallback != null)
        {
            m_RegisterTaskCallback(passed, action, result, resultJson);
            m_RegisterTaskCallback = null;
        }
    }
    #endregion Multiple Server tasks

    #region Boolean getters

    public bool IsTower()
    {
        // A tower type with no attack damage does not count as a tower.
        if (GetAttackDamage() > 0)
        {
            switch(GetBuildingType())
            {
                case BUILDING_TYPE.SpeedTower:
                case BUILDING_TYPE.StrongTower:
                case BUILDING_TYPE.SplashTower:
                case BUILDING_TYPE.AntiAirTower:
                case BUILDING_TYPE.ChainTower:
                    return true;
                default:
                    return false;
            }
        }
        return false;
    }

    public bool IsBarrier()
    {
        return GetBuildingType() == BUILDING_TYPE.Barrier;
    }

    public bool IsFakeDropArea()
    {
        return GetBuildingType() == BUILDING_TYPE.FakeDropArea;
    }

    /// <summary>
    /// This takes building types into account, that are not independently placeable: namely barrier and trap(s).
    /// </summary>
    /// <returns></returns>
    public bool IsStructure()
    {
        // True for every building that is neither a barrier nor a trap.
        if(!IsBarrier() && !IsTrap() && !IsBarrier())
        {
            return true;
        }
        return false;
    }

    public bool IsTrap()
    {
        bool bIsTrap = false;

        if (this is BaseTrap)
        {
            bIsTrap = true;
        }

        return bIsTrap;
    }

    public bool IsTrash()
    {
        if (GetBuildingType() == BUILDING_TYPE.Trash)
        {
            return true;
        }
        return false;
    }

    public bool CanSpawnDefenders()
    {
        BUILDING_TYPE eType = GetBuildingType();
        if (eType == BUILDING_TYPE.DefensorFactory)
        {
            return true;
        }
        return false;
    }
    
    public bool CanStoreResources()
    {
        switch(GetBuildingType())
        {
            case BUILDING_TYPE.ExtractorThorium:
            case BUILDING_TYPE.ExtractorNano:
            case BUILDING_TYPE.WarehouseThorium:
            case BUILDING_TYPE.WarehouseNano:
                return true;
            default:
                return false;
        }
    }

    public bool IsMainHall()
    {
        switch (GetBuildingType())
        {
            case BUILDING_TYPE.MainHall:
            case BUILDING_TYPE.MainHallBoss:
                return true;
            default:
                return false;
        }
    }

    #endregion Boolean getters
	
	
    #region Workers
        public void GiveMeSomeWorker(bool bIsNewBuilding = true)
        {
            // Send a free worker to this building.
            Worker pWorker = GameWorld.GetInstance().GetFreeWorker();
            // The building holds the worker only if a free one was found.
            if(pWorker)
            {
                m_pWorkerInBuilding = pWorker;
                pWorker.GoWork(this, bIsNewBuilding, true);
            }
        }
        public void ReleaseWorker()
        {
            // The worker is told to finish only in management mode; the reference is dropped in
            // every mode.
            if (GameModeChanger.IsManaging() && m_pWorkerInBuilding)
            {
                m_pWorkerInBuilding.FinishWorking();
            }

            m_pWorkerInBuilding = null;
        }
    #endregion Workers

    public override void SetIsStunned(bool pState, float pStunTime)
    {
        base.SetIsStunned(pState, pStunTime);

        // Forwards every stun change to the stun callback.
        ExecuteOnReceiveStunCallback(pState, pStunTime, false); // Overrided for Buildings as not calling the call back anywhere.
    }

    #region On Place Building callback
    public void AddOnPlaceBuildingDelegate(OnPlaceBuildingDelegate pCallback)
    {
        m_onPlaceBuildingCallback += pCallback;
    }

    public void RemoveOnPlaceBuildingDelegate(OnPlaceBuildingDelegate pCallback)
    {
        m_onPlaceBuildingCallback -= pCallback;
    }

    public void ClearOnPlaceBuildingDelegate()
    {
        m_onPlaceBuildingCallback = null;
    }

    public void ExecuteOnPlaceBuildingCallback(bool pClearDelegate = false)
    {
        // Runs all subscribed delegates; clearing is optional.
        if (m_onPlaceBuildingCallback != null)
        {
            m_onPlaceBuildingCallback();
        }

        if (pClearDelegate)
        {
            ClearOnPlaceBuildingDelegate();
        }
    }

    public void OnMoveBuilding()
    {
        m_pStartMovePosition = GetTransform().position;
    }

    public virtual void OnPlaceBuilding()
    {
        // Have position changed after move
        if (m_pStartMovePosition != GetTransform().position && GetPlaceBuildingFXPool() != null)
        {
            GetPlaceBuildingFXPool().Spawn<ParticlePoolObject>(GetTransform().position, Quaternion.identity);
        }

        // execute callback
        ExecuteOnPlaceBuildingCallback();
    }

    private SpawnPool GetPlaceBuildingFXPool()
    {
        if (m_pFXPlaceBuildingPool == null)
        {
            // Reuses a pool already registered under this name, otherwise creates it from the
            // particle prefab; the result is cached on this building.
            m_pFXPlaceBuildingPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_PlaceBuildingPool");
            if (m_pFXPlaceBuildingPool == null)
            {
                GameObject pPrefab = ResourceDefs.GetParticlesPrefab("FX_PlaceBuilding");
                m_pFXPlaceBuildingPool = SpawnPool.Create(pPrefab, "FX_PlaceBuildingPool", true, 2);
            }
        }

        return m_pFXPlaceBuildingPool;
    }

    private SpawnPool GetOnFinishBuildingFXPool()
    {
        if (m_pFXFinishBuildingPool == null)
        {
            m_pFXFinishBuildingPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_FinishBuidingPool");
            if (m_pFXFinishBuildingPool == null)
            {
                GameObject pPrefab = ResourceDefs.GetParticlesPrefab("FX_FinishBuilding");
                m_pFXFinishBuildingPool = SpawnPool.Create(pPrefab, "FX_FinishBuidingPool", true, 2);
            }
        }

        return m_pFXFinishBuildingPool;
    }
    #endregion On Place Building callback

    #region Set move enabled

    public void SetMoveEnabled(bool bEnabled)
    {
        m_bMoveDisabled = !bEnabled;
    }

    public bool IsMoveEnabled()
    {
        if (m_bMoveDisabled)
        {
            return false;
        }
        return true;
    }
    #endregion Set move enabled

    #region InGrid condition

    public bool IsInGrid()
    {
        // Default true for all objects
        bool bRetVal = true;

        // Trash and indestructible buildings stay off the grid, which also disables their drop
        // area and grid placement.
        if (IsTrash() || this is IIndestructibleBuilding)
        {
            // No grid for trash
            bRetVal = false;
        }

        return bRetVal;
    }
    #endregion InGrid condition

    #region Fun effects
    public void ShakeModel(bool bLoop)
    {
        if (GetBuildingModel() != null)
        {
            // One short shake at full strength; the looping shake passes a negative duration and
            // half strength.
            float fDuration = 0.1f;
            float fStrength = 1f;

            if (bLoop)
            {
                fDuration = -fDuration;
                fStrength *= 0.5f;
            }

            // Any running shake is stopped before the new one starts.
            ShakeCancel();
            Shake.Do(GetBuildingModel().gameObject, new Vector3(-fStrength, 0, -fStrength), 2f, fDuration);
        }
    }

    public void ShakeCancel()
    {
        // Force animation stop
        EZAnimator.instance.Stop(GetBuildingModel().gameObject, EZAnimation.ANIM_TYPE.Shake, true);
    }
    #endregion

	#region Debug

	public string DebuggerDisplay {
		get 
		{ 
			return string.Format("Type = {0}, Level = {1}", GetBuildingType(), GetLevel());
		}
	}
	#endregion

	
	#region Ugly IProgressObject
	
	Transform IProgressObject.transform {
		get {
			// Explicit IProgressObject implementation that returns the component's own transform.
			return base.transform;
		}
	}
	
	#endregion
}

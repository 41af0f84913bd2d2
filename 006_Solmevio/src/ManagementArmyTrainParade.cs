/*
 * Queues management-mode unit types and releases them one at a time from the owner's factory
 * towards the nearest NanoBotsCamp building. Start launches a coroutine through Scheduler that
 * polls the state every 0.2 seconds: in Preparing it calls PopNext, which picks the camp and
 * starts the factory's elevator animation. The animation callback, OnElevAnimFinish, dequeues one
 * type, spawns that unit, and sets Preparing again or Ended. Stopped pauses the loop and Ended
 * ends it. Spawned units walk to the camp, where OnEnemyReachCamp squashes the building model and
 * returns the unit to its pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ManagementArmyTrainParade
{
	public enum STATE
	{
		Preparing,
		Spawning,
		Stopped,
		Ended,
	}

	protected GameObject m_pOwner;
	protected readonly Queue<EnemyType> m_qEnemy = new Queue<EnemyType>();
	protected float m_fLatestSpawnTime = 0.0f;

	protected STATE m_eState;

	/// <summary>
	/// Offset added to the start point of non-particle spawns before it is snapped to the nearest
	/// path node.
	/// </summary>
	private static Vector3 SpawnOffset = new Vector3(11, -0.3f, 7);

	public void Add(EnemyType eEnemy, bool bStart = false)
	{
		m_qEnemy.Enqueue(eEnemy);

		if(bStart == true)
		{
			this.Start();
		}
	}

	public void Add(IEnumerable<ArmyData.ArmyInfo> vArmies, bool bStart = false)
	{
		if(vArmies == null)
		{
			return;
		}

		// Each army entry is clamped separately to the server maximum. For example, with a maximum
		// of 20, an entry of 30 units enqueues 20 of them; if no server definitions exist or the
		// maximum is 0 or less, nothing is queued.
		var eMaxCount = 0;

		if(WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			eMaxCount = WebServiceHandler.GetInstance().m_ServerDefs.GetMaxUnitiesManagement();
		}

		if(eMaxCount <= 0)
		{
			return;
		}

		foreach(ArmyData.ArmyInfo pArmy in vArmies)
		{
			if(pArmy == null)
			{
				continue;
			}

			var iCount = pArmy.m_iCount;
			var eUnitType = pArmy.m_eUnitType;
			iCount = Mathf.Clamp(iCount, 0, eMaxCount);

			for(int i = 0; i < iCount; ++i)
			{
				this.Add(eUnitType);
			}
		}

		if(bStart == true)
		{
			this.Start();
		}
	}

	public void Start()
	{
		// Ignored while spawning, so a parade that is already running is not restarted.
		if(m_eState == STATE.Spawning)
		{
			return;
		}

		this.SetState(STATE.Preparing);

		if(m_pOwner == null)
		{
			return;
		}

		// Without an owner or queued units, the state is set to Preparing but no coroutine is
		// started.
		if(m_qEnemy.Count == 0)
		{
			return;
		}

		Scheduler.Execute(this._Update());
	}

	public void Stop()
	{
		this.SetState(STATE.Stopped);
	}

	public void Clear()
	{
		this.SetState(STATE.Ended);
		m_qEnemy.Clear();
	}

	public void PopNext()
	{
		// Spawning is set first, so the poll loop does not call PopNext again while the elevator
		// is animating.
		this.SetState(STATE.Spawning);

		bool bReturn = false;

		if(m_qEnemy.Count == 0)
		{
			bReturn = true;
		}
		else
		{
			var pDest = this.GetDestination();

			// Without a reachable camp, the parade ends at once.
			if(pDest != null)
			{
				m_fLatestSpawnTime = Time.time;

				var eFactory = this.GetFactoryComponent(m_pOwner);

				if(eFactory != null)
				{
					eFactory.AnimateElevatorDown(this.OnElevAnimFinish);
				}
			}
			else
			{
				bReturn = true;
			}
		}

		if(bReturn)
		{
			this.SetState(STATE.Ended);
		}
	}

	protected void SetState(STATE eState)
	{
		m_eState = eState;
	}

	public void SetOwner(GameObject pOwner)
	{
		m_pOwner = pOwner;
	}

	public int GetQueueCount()
	{
		return m_qEnemy.Count;
	}

	/// <summary>
	/// Runs until the state becomes Ended; Stopped keeps the coroutine alive, so the parade resumes
	/// once the state is set back to Preparing.
	/// </summary>
	protected IEnumerator _Update()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.2f);

			if(m_eState == STATE.Stopped)
			{
				continue;
			}
			else if(m_eState == STATE.Ended)
			{
				yield break;
			}
			else if(m_eState == STATE.Preparing)
			{
				this.PopNext();
				// PopNext may have set Ended when no camp exists; that state is kept so the loop
				// exits on the next poll.
				if(m_eState != STATE.Ended)
				{
					m_eState = STATE.Spawning;
				}
				continue;
			}

			continue;
		}
	}

	protected BaseBuilding GetDestination()
	{
		// Picks the camp closest to the owner by straight-line distance, starting from the first
		// one in the list; a null or empty list yields null.
		var lBuildings = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.NanoBotsCamp);
		if(lBuildings == null)
		{
			return null;
		}

		Vector3 vOriginPos = m_pOwner.transform.position;

		BaseBuilding pResult = null;

		for(int i=0;i<lBuildings.Count; i++)
		{
			var pBuilding = lBuildings[i];

			if(pResult == null)
			{
				pResult = pBuilding;
				continue;
			}

			var fOldDist = Vector3.Distance(vOriginPos, pResult.GetTransform().position);
			var fNewDist = Vector3.Distance(vOriginPos, pBuilding.GetTransform().position);

			if(fNewDist < fOldDist)
			{
				pResult = pBuilding;
			}
		}

		if(pResult == null)
		{
			return null;
		}

		return pResult;
	}

	public void OnBulletHit(BaseBullet.BULLET_HIT_INFO hitInfo)
	{
		if(hitInfo.m_pHitTarget != null)
		{
			hitInfo.m_pHitTarget.gameObject.SetActive(true);

			if(hitInfo.m_pHitTarget is UnitManagement)
			{
				var pUnit = hitInfo.m_pHitTarget as UnitManagement;
				pUnit.OnChangeDestinyPosition();

				if(pUnit.GetAnimation() != null)
				{
					pUnit.GetAnimation().Play("Run");
				}
			}
		}

		if(hitInfo.m_pBullet != null)
		{
			hitInfo.m_pBullet.Despawn();
		}
	}

	public static UnitManagement SpawnUnit(
		EnemyType eEnemy, 
		Transform tFrom, 
		BaseBuilding pTo, 
		bool bAsParticle
	)
	{
		var pEnemyPool = DorvenexPools.CreateOrGetManagementPool(eEnemy);

		if(pEnemyPool != null)
		{
			var pUnit = pEnemyPool.Spawn<UnitManagement>();

			if(pUnit == null)
			{
				return null;
			}

			// Level 0 is used when no bot research data exists.
			var iLevel = 0;

			if(SceneBuildingInfo.GetBotResearchData() != null)
			{
				iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eEnemy);
			}

			var eOriginData = GameDataReader.GetEnemyData(eEnemy , iLevel);
			Vector3 vOriginPos = tFrom.position;

			Vector3 vDestPos = pTo.GetTransform().position;

			// The start point is moved from the origin towards the camp by 2.5 times the camp's
			// tile size. For example, a tile size of 3 moves it 7.5 units.
			vOriginPos = Vector3.MoveTowards(
				vOriginPos, 
				pTo.GetTransform().position, 
				2.5f * pTo.GetTileSize()
			);

			if(bAsParticle == true)
			{
				// In particle mode, z is also shifted by 2.5 times the tile size plus one (10
				// units for a tile size of 3), and the point is then snapped to the nearest path
				// node.
				vOriginPos.z += 2.5f * (pTo.GetTileSize() + 1);
				var pNode = AstarPath.active.GetNearest(vOriginPos).node;

				if(pNode != null)
				{
					vOriginPos = pNode.PositionV3;
				}

				pUnit.GetTransform().position = vOriginPos;
			}
			else
			{
				vOriginPos += SpawnOffset;
				var pNode = AstarPath.active.GetNearest(vOriginPos).node;

				if(pNode != null)
				{
					vOriginPos = pNode.PositionV3;
				}

				pUnit.LookAtPoint(vDestPos , false);

				Vector3 vUnitPos = pUnit.GetTransform().position;

				// Only x and z come from the snapped point; the unit keeps the height it spawned
				// with.
				pUnit.GetTransform().position = new Vector3(
					vOriginPos.x,
					vUnitPos.y,
					vOriginPos.z
				);
			}

			pUnit.SetCurrentTeam(TeamType.TEAM_1);
			pUnit.UpdateDebugTeamColor();

			pUnit.LoadAttributes(eOriginData.Value);

			pUnit.SetLevel(iLevel);

			pUnit.Initialize(pTo);

			pUnit.SetDestination(pTo , pTo.GetPosition());
			pUnit.PlaySound(ENEMIES_SOUND_LIST.BORN);
			// When the unit reaches its goal, OnEnemyReachCamp squashes the camp model and removes
			// the unit.
			pUnit.AddOnReachGoal(OnEnemyReachCamp);

			return pUnit;
		}

		return null;
	}

	private NanoBotsFactory GetFactoryComponent(GameObject pObject)
	{
		return pObject.GetComponent<NanoBotsFactory>();
	}

	private void OnElevAnimFinish()
	{
		var pDest = GetDestination();

		if(m_qEnemy == null || m_qEnemy.Count == 0)
		{
			return;
		}

		// The queue may have been emptied, e.g. by Clear, while the elevator was animating;
		// that case returns above.
		var eEnemy = m_qEnemy.Dequeue();
		SpawnUnit(eEnemy , m_pOwner.transform, pDest, false);

		if(m_qEnemy.Count > 0)
		{
			this.SetState(STATE.Preparing);
		}
		else
		{
			this.SetState(STATE.Ended);
		}
	}

	protected static void OnEnemyReachCamp(BaseEnemy pEnemy)
	{
		if(pEnemy is UnitManagement)
		{
			var pUnit = pEnemy as UnitManagement;

			var pGoal = pUnit.Goal.GetUnity();
			var pBuilding = pGoal as BaseBuilding;

			if(pBuilding != null)
			{
				var pModel = pBuilding.GetBuildingModel();
				pModel.AnimateSquash();
			}

			var pUnitPool = DorvenexPools.CreateOrGetManagementPool(pUnit.m_EnemyType);

			if(pUnitPool != null)
			{
				// Returns the unit to its pool when one exists, and destroys it otherwise.
				pUnitPool.Despawn(pEnemy.gameObject);
			}
			else
			{
				GameObject.Destroy(pEnemy.gameObject);
			}
		}
		else
		{
			GameObject.Destroy(pEnemy.gameObject);
		}
	}

	public static SpawnPool GetSquashEffectPool()
	{
		// The pool is looked up as "FX_UnitCampPool" and, if missing, created from the
		// "FX_UnitCamp" particle prefab; null is returned when neither exists.
		string sPoolName = "FX_UnitCamp";
		string sPrefabName = sPoolName + "Pool";

		var pPool = PoolManager
			.GetInstance()
			.GetPool<SpawnPool>(sPrefabName);

		if(pPool == null)
		{
			var prefab = ResourceDefs.GetParticlesPrefab(sPoolName);

			if(prefab != null)
			{
				pPool = SpawnPool.Create(prefab, 1);
				pPool.m_PoolName = sPrefabName;
				pPool.Start();
			}
		}

		return pPool;
	}
}

/// <summary>
/// Fetches named SpawnPool instances and spawns pooled icons, balloons, chat views, arrows, health
/// bars and effects from them. Most members come in pairs: a Get method looks up a fixed pool name
/// on PoolManager.Pools, and the matching Spawn method calls it and returns pool.Spawn&lt;T&gt;()
/// of the expected component type. The management, stun and particle lookups go through
/// PoolManager.GetInstance() instead, and when no pool is found they create one from a ResourceDefs
/// prefab. The bullet lookup does the same with a bullet prefab. Health bars are the one fixed-name
/// pool whose lookup first runs HealthBarView.InitalizePool.
/// </summary>
public abstract class DorvenexPools
{
	protected DorvenexPools() { }

	public static SpawnPool GetCollectResourceBalloonPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("CollectResourceBalloonPool");
		return pool;
	}

	public static CollectResourceBalloon SpawnCollectResourceBalloon()
	{
		SpawnPool pool;
		
		pool = GetCollectResourceBalloonPool();
		// If the pool is missing, the caller gets null instead of a spawned object, so every Spawn
		// caller must null-check the result; the same guard repeats in each Spawn method below.
		if (pool != null)
		{
			return pool.Spawn<CollectResourceBalloon>();
		}
		
		return null;
	}

	public static SpawnPool GetCollectResourceIconPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("CollectResourceIconPool");
		return pool;
	}

	public static ResourceIcon SpawnCollectResourceIcon()
	{
		SpawnPool pool;
		
		pool = GetCollectResourceIconPool();
		if (pool != null)
		{
			return pool.Spawn<ResourceIcon>();
		}
		
		return null;
	}

	public static SpawnPool GetObjectProgressIconPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("ObjectProgressIconPool");
		return pool;
	}

	public static ObjectProgressIcon SpawnObjectProgressIcon()
	{
		SpawnPool pool;
		
		pool = GetObjectProgressIconPool();
		if (pool != null)
		{
			return pool.Spawn<ObjectProgressIcon>();
		}
		
		return null;
	}

	public static SpawnPool GetGameTextInfoShadowPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("GameTextInfoShadowPool");
		return pool;
	}
	
	public static SpriteRoot SpawnGameTextInfoShadow()
	{
		SpawnPool pool;
		
		pool = GetGameTextInfoShadowPool();
		if (pool != null)
		{
			return pool.Spawn<SpriteRoot>();
		}
		
		return null;
	}
	
	public static SpawnPool GetChatItemViewPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("ChatItemViewPool");
		return pool;
	}

	public static ChatItemView SpawnChatItemView()
	{
		SpawnPool pool;
		
		pool = GetChatItemViewPool();
		if (pool != null)
		{
			return pool.Spawn<ChatItemView>();
		}
		
		return null;
	}

	public static SpawnPool GetClanChatItemViewPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("ClanChatItemViewPool");
		return pool;
	}

	public static ClanChatItemView SpawnClanChatItemView()
	{
		SpawnPool pool;
		
		pool = GetClanChatItemViewPool();
		if (pool != null)
		{
			return pool.Spawn<ClanChatItemView>();
		}
		
		return null;
	}

	public static SpawnPool GetTutorialArrowPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("TutorialArrowPool");
		return pool;
	}

	public static TutorialArrow SpawnTutorialArrow()
	{
		SpawnPool pool;
		
		pool = GetTutorialArrowPool();
		if (pool != null)
		{
			return pool.Spawn<TutorialArrow>();
		}
		
		return null;
	}
	
	public static SpawnPool GetHealthBarPool()
	{
		// This runs before the name lookup on every call, including each SpawnHealthBar, so
		// HealthBarPool can be set up before it is fetched.
		HealthBarView.InitalizePool();
		
		return PoolManager.Pools.GetPool<SpawnPool>("HealthBarPool");
	}
	
	public static HealthBarView SpawnHealthBar()
	{
		SpawnPool pool;
		
		pool = GetHealthBarPool();
		if (pool != null)
		{
			return pool.Spawn<HealthBarView>();
		}
		
		return null;
	}
	
	public static SpawnPool GetNotifyIconPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("BuildingNotifyIconPool");
		return pool;
	}

	public static BuildNotifyIcon SpawnNotifyIcon()
	{
		SpawnPool pool;
		
		pool = GetNotifyIconPool();
		if (pool != null)
		{
			return pool.Spawn<BuildNotifyIcon>();
		}
		
		return null;
	}

	public static SpawnPool GetNotifyTiredIconPool()
	{
		SpawnPool pool;
		
		// Tired-hero icons live in their own pool but spawn the same BuildNotifyIcon type as the
		// regular and empty notify pools.
		pool = PoolManager.Pools.GetPool<SpawnPool>("BuildingNotifyIconTiredHeroPool");
		return pool;
	}

	public static BuildNotifyIcon SpawnNotifyTiredIcon()
	{
		SpawnPool pool;
		
		pool = GetNotifyTiredIconPool();
		if (pool != null)
		{
			return pool.Spawn<BuildNotifyIcon>();
		}
		
		return null;
	}

	public static SpawnPool GetNanoBotsFactoryTrainingEffectPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("NanoBotsFactoryTrainingEffectPool");
		return pool;
	}

	public static UnityEngine.Transform SpawnNanoBotsFactoryTrainingEffect()
	{
		SpawnPool pool;
		
		pool = GetNanoBotsFactoryTrainingEffectPool();
		if (pool != null)
		{
			// The effect is spawned as a bare Transform, so callers get no typed component for it.
			return pool.Spawn<UnityEngine.Transform>();
		}
		
		return null;
	}

	public static SpawnPool GetIconEmptyPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("NotifyIconEmptyPool");
		return pool;
	}

	public static BuildNotifyIcon SpawnIconEmpty()
	{
		SpawnPool pool;
		
		pool = GetIconEmptyPool();
		if (pool != null)
		{
			return pool.Spawn<BuildNotifyIcon>();
		}
		
		return null;
	}

	public static SpawnPool GetDefensorFactoryBalloonPool()
	{
		SpawnPool pool;
		
		pool = PoolManager.Pools.GetPool<SpawnPool>("DefensorFactoryBalloonPool");
		return pool;
	}

	public static DefensorFactoryBalloon SpawnDefensorFactoryBalloon()
	{
		SpawnPool pool;
		
		pool = GetDefensorFactoryBalloonPool();
		if (pool != null)
		{
			return pool.Spawn<DefensorFactoryBalloon>();
		}
		
		return null;
	}

	public static SpawnPool CreateOrGetManagementPool(EnemyType eEnemy)
	{
		SpawnPool spawnPool = null;
		
		// Prefab key and pool name share one stem; for example, if EnemyTypeToName returns
		// "Drone", the prefab key is "Management_Drone" and the pool name is
		// "Management_DronePool".
		string sEnemyName = "Management_" + GameDataReader.EnemyTypeToName(eEnemy);
		string sPoolName = sEnemyName + "Pool";
		// On a hit, the branch is empty and the existing pool is returned, so repeated calls for
		// one enemy type share a single pool.
		if (PoolManager.GetInstance().TryGetValue<SpawnPool>(sPoolName, out spawnPool) == true)
		{
		}
		else
		{
			UnityEngine.GameObject prefab = ResourceDefs.GetManagementPrefab(sEnemyName);
			
			// If there is no management prefab, no pool is created for this enemy type.
			if (prefab != null)
			{
				// Going by the argument order in GetPoolParticle, this preloads 2 instances with a
				// limit of 12, and Start is called right after creation.
				spawnPool = SpawnPool.Create(prefab, sPoolName, true, 2, 12);
				spawnPool.Start();
			}
		}
		
		return spawnPool;
	}

	public static SpawnPool GetStunEffectPool(BaseUnity pTarget = null)
	{
		string stunEffectName = "FX_StunParticle";
		// A StoreBuilding target keeps the default FX_StunParticle, and so does a null pTarget,
		// because `is` is false for null. An AntHillQueen target clears the name, so the method
		// returns null and that unit shows no stun effect.
		if (pTarget is StoreBuilding)
		{
		}
		else if (pTarget is AntHillQueen)
		{
			stunEffectName = null;
		}
		
		SpawnPool pool;
		if (string.IsNullOrEmpty(stunEffectName))
		{
			pool = null;
		}
		else
		{
			string poolName = stunEffectName + "Pool";
			pool = PoolManager.GetInstance().GetPool<SpawnPool>(poolName);
			if (pool == null)
			{
				UnityEngine.GameObject prefab = ResourceDefs.GetParticlesPrefab(stunEffectName);
				pool = SpawnPool.Create(prefab, poolName, true, 5, 0);
			}
		}
		
		return pool;
	}
	
	public static SpawnPool GetPoolParticle(string sName, int iPreload = 0, int iLimit = 0)
	{
		// A null or empty name returns null before any lookup or prefab load.
		if (true == string.IsNullOrEmpty(sName))
		{
			return null;
		}
		
		string sPoolName = sName + "Pool";
		sPoolName.Replace("_Metal", string.Empty);
		
		SpawnPool pool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
		
		if (null == pool)
		{
			UnityEngine.GameObject prefabParticle = ResourceDefs.GetParticlesPrefab(sName);
			if (null != prefabParticle)
			{
				// The preload flag is set only when iPreload is above zero. With the defaults (0,
				// 0), the pool is created without preloading.
				pool = SpawnPool.Create(prefabParticle, sPoolName, iPreload > 0, iPreload, iLimit);
				pool.Start();
			}
		}
		
		return pool;
	}

	/// <summary>
	/// Same lookup and create pattern as GetPoolParticle, for a bullet prefab. A null name is not
	/// guarded here.
	/// </summary>
	public static SpawnPool GetBulletPool(string sName, int iPreload = 0, int iLimit = 0)
	{
		string sPoolName = sName + "Pool";
		sPoolName.Replace("_Metal", string.Empty);
		
		SpawnPool pool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
		
		if (null == pool)
		{
			// The prefab comes from the bullet definitions, keyed by the name exactly as passed
			// in.
			UnityEngine.GameObject prefabParticle = ResourceDefs.GetBulletPrefab(sName);
			if (null != prefabParticle)
			{
				pool = SpawnPool.Create(prefabParticle, iPreload, iLimit);
				pool.Start();
			}
		}
		
		return pool;
	}

	public static SpawnPool GetExplodeParticlePool()
	{
		// Preload 1 means the first call creates the pool with one building explosion instance
		// ready. Later calls find it by name "FX_BuildingDeathExplosionPool".
		return GetPoolParticle("FX_BuildingDeathExplosion", 1, 0);
	}

	public static SpawnPool GetExplodeBarrierParticlePool()
	{
		// Uses the same path as the building explosion, with the wall effect under pool name
		// "FX_WallDeathExplosionPool".
		return GetPoolParticle("FX_WallDeathExplosion", 1, 0);
	}
}

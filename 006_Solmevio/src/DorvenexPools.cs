/// <summary>
/// Static pool helpers. Each Get method returns the named pool, or null when it is absent. Each
/// Spawn method returns null instead of throwing when its pool is missing, so callers must
/// null-check the result.
/// </summary>
public abstract class DorvenexPools
{
	protected DorvenexPools() { }

	public static SpawnPool GetCollectResourceBalloonPool()
	{
		SpawnPool m_collectResourceBalloon;
		
		// The key must match the pool name registered with PoolManager exactly; a mismatch leads
		// to a null pool.
		m_collectResourceBalloon = PoolManager.Pools.GetPool<SpawnPool>("CollectResourceBalloonPool");
		return m_collectResourceBalloon;
	}

	public static CollectResourceBalloon SpawnCollectResourceBalloon()
	{
		SpawnPool pool;
		CollectResourceBalloon obj;
		
		pool = GetCollectResourceBalloonPool();
		if (pool != null)
		{
			obj = pool.Spawn<CollectResourceBalloon>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetCollectResourceIconPool()
	{
		SpawnPool m_collectResourceIcon;
		
		m_collectResourceIcon = PoolManager.Pools.GetPool<SpawnPool>("CollectResourceIconPool");
		return m_collectResourceIcon;
	}

	public static ResourceIcon SpawnCollectResourceIcon()
	{
		SpawnPool pool;
		ResourceIcon obj;
		
		pool = GetCollectResourceIconPool();
		if (pool != null)
		{
			obj = pool.Spawn<ResourceIcon>();
			return obj;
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
		ObjectProgressIcon obj;
		
		pool = GetObjectProgressIconPool();
		if (pool != null)
		{
			obj = pool.Spawn<ObjectProgressIcon>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetGameTextInfoShadowPool()
	{
		SpawnPool m_gameTextInfoShadow;
		
		m_gameTextInfoShadow = PoolManager.Pools.GetPool<SpawnPool>("GameTextInfoShadowPool");
		return m_gameTextInfoShadow;
	}
	
	public static SpriteRoot SpawnGameTextInfoShadow()
	{
		SpawnPool pool;
		SpriteRoot obj;
		
		pool = GetGameTextInfoShadowPool();
		if (pool != null)
		{
			obj = pool.Spawn<SpriteRoot>();
			return obj;
		}
		
		return null;
	}
	
	public static SpawnPool GetChatItemViewPool()
	{
		SpawnPool m_chatItemViewPool;
		
		m_chatItemViewPool = PoolManager.Pools.GetPool<SpawnPool>("ChatItemViewPool");
		return m_chatItemViewPool;
	}

	public static ChatItemView SpawnChatItemView()
	{
		SpawnPool pool;
		ChatItemView obj;
		
		pool = GetChatItemViewPool();
		if (pool != null)
		{
			obj = pool.Spawn<ChatItemView>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetClanChatItemViewPool()
	{
		SpawnPool m_clanChatItemViewPool;
		
		m_clanChatItemViewPool = PoolManager.Pools.GetPool<SpawnPool>("ClanChatItemViewPool");
		return m_clanChatItemViewPool;
	}

	public static ClanChatItemView SpawnClanChatItemView()
	{
		SpawnPool pool;
		ClanChatItemView obj;
		
		pool = GetClanChatItemViewPool();
		if (pool != null)
		{
			obj = pool.Spawn<ClanChatItemView>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetTutorialArrowPool()
	{
		SpawnPool m_tutorialArrowPool;
		
		m_tutorialArrowPool = PoolManager.Pools.GetPool<SpawnPool>("TutorialArrowPool");
		return m_tutorialArrowPool;
	}

	public static TutorialArrow SpawnTutorialArrow()
	{
		SpawnPool pool;
		TutorialArrow obj;
		
		pool = GetTutorialArrowPool();
		if (pool != null)
		{
			obj = pool.Spawn<TutorialArrow>();
			return obj;
		}
		
		return null;
	}
	
	public static SpawnPool GetHealthBarPool()
	{
		// The health bar pool is set up by HealthBarView before the lookup, so this getter can be
		// called before any other health bar code has run.
		HealthBarView.InitalizePool();
		
		return PoolManager.Pools.GetPool<SpawnPool>("HealthBarPool");
	}
	
	public static HealthBarView SpawnHealthBar()
	{
		SpawnPool pool;
		HealthBarView obj;
		
		pool = GetHealthBarPool();
		if (pool != null)
		{
			obj = pool.Spawn<HealthBarView>();
			return obj;
		}
		
		return null;
	}
	
	public static SpawnPool GetNotifyIconPool()
	{
		SpawnPool m_notifyIcon;
		
		// The plain notify icon, the tired hero icon and the empty icon are spawned from three
		// separate pools but share the BuildNotifyIcon component type.
		m_notifyIcon = PoolManager.Pools.GetPool<SpawnPool>("BuildingNotifyIconPool");
		return m_notifyIcon;
	}

	public static BuildNotifyIcon SpawnNotifyIcon()
	{
		SpawnPool pool;
		BuildNotifyIcon obj;
		
		pool = GetNotifyIconPool();
		if (pool != null)
		{
			obj = pool.Spawn<BuildNotifyIcon>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetNotifyTiredIconPool()
	{
		SpawnPool m_notifyIcon;
		
		m_notifyIcon = PoolManager.Pools.GetPool<SpawnPool>("BuildingNotifyIconTiredHeroPool");
		return m_notifyIcon;
	}

	public static BuildNotifyIcon SpawnNotifyTiredIcon()
	{
		SpawnPool pool;
		BuildNotifyIcon obj;
		
		pool = GetNotifyTiredIconPool();
		if (pool != null)
		{
			obj = pool.Spawn<BuildNotifyIcon>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetNanoBotsFactoryTrainingEffectPool()
	{
		SpawnPool m_NanoBotsFactoryTrainingEffect;
		
		m_NanoBotsFactoryTrainingEffect = PoolManager.Pools.GetPool<SpawnPool>("NanoBotsFactoryTrainingEffectPool");
		return m_NanoBotsFactoryTrainingEffect;
	}

	public static UnityEngine.Transform SpawnNanoBotsFactoryTrainingEffect()
	{
		SpawnPool pool;
		UnityEngine.Transform obj;
		
		pool = GetNanoBotsFactoryTrainingEffectPool();
		if (pool != null)
		{
			obj = pool.Spawn<UnityEngine.Transform>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetIconEmptyPool()
	{
		SpawnPool m_notifyIcon;
		
		m_notifyIcon = PoolManager.Pools.GetPool<SpawnPool>("NotifyIconEmptyPool");
		return m_notifyIcon;
	}

	public static BuildNotifyIcon SpawnIconEmpty()
	{
		SpawnPool pool;
		BuildNotifyIcon obj;
		
		pool = GetIconEmptyPool();
		if (pool != null)
		{
			obj = pool.Spawn<BuildNotifyIcon>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool GetDefensorFactoryBalloonPool()
	{
		SpawnPool m_defensorFactoryBalloon;
		
		m_defensorFactoryBalloon = PoolManager.Pools.GetPool<SpawnPool>("DefensorFactoryBalloonPool");
		return m_defensorFactoryBalloon;
	}

	public static DefensorFactoryBalloon SpawnDefensorFactoryBalloon()
	{
		SpawnPool pool;
		DefensorFactoryBalloon obj;
		
		pool = GetDefensorFactoryBalloonPool();
		if (pool != null)
		{
			obj = pool.Spawn<DefensorFactoryBalloon>();
			return obj;
		}
		
		return null;
	}

	public static SpawnPool CreateOrGetManagementPool(EnemyType eEnemy)
	{
		SpawnPool spawnPool = null;
		
		// Pool names are derived, not fixed: an enemy type whose name is "X" looks up
		// "Management_XPool" and loads the prefab "Management_X".
		string sEnemyName = "Management_" + GameDataReader.EnemyTypeToName(eEnemy);
		string sPoolName = sEnemyName + "Pool";
		if (PoolManager.GetInstance().TryGetValue<SpawnPool>(sPoolName, out spawnPool) == true)
		{
		}
		else
		{
			UnityEngine.GameObject prefab = ResourceDefs.GetManagementPrefab(sEnemyName);
			
			// With no prefab for the enemy type the result stays null, so callers must handle a
			// null pool.
			if (prefab != null)
			{
				// A missing pool is built from the prefab under the same name the lookup uses,
				// preloading 2 and capped at 12, so the next call for this enemy type finds it
				// instead of creating another one.
				spawnPool = SpawnPool.Create(prefab, sPoolName, true, 2, 12);
				spawnPool.Start();
			}
		}
		
		return spawnPool;
	}

	public static SpawnPool GetStunEffectPool(BaseUnity pTarget = null)
	{
		string stunEffectName = "FX_StunParticle";
		// A StoreBuilding keeps the default stun effect; an AntHillQueen gets no stun effect, and
		// the method returns null for it.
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
			// The stun pool is created on first request with a preload of 5 and a limit of 0, and
			// is reused on later calls.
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
		// A null or empty name yields null without touching PoolManager.
		if (true == string.IsNullOrEmpty(sName))
		{
			return null;
		}
		
		string sPoolName = sName + "Pool";
		sPoolName.Replace("_Metal", string.Empty);
		
		SpawnPool pool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
		
		if (null == pool)
		{
			// The pool is only created when the particle prefab exists; otherwise null is returned
			// and the lookup is retried on the next call.
			UnityEngine.GameObject prefabParticle = ResourceDefs.GetParticlesPrefab(sName);
			if (null != prefabParticle)
			{
				// Preloading is switched on only when a positive preload count is given.
				pool = SpawnPool.Create(prefabParticle, sPoolName, (iPreload > 0) ? true : false, iPreload, iLimit);
				pool.Start();
			}
		}
		
		return pool;
	}

	/// <summary>
	/// Same lookup and create pattern as GetPoolParticle, but it loads a bullet prefab and returns
	/// the pool, not the prefab. A null name is not guarded here.
	/// </summary>
	public static SpawnPool GetBulletPrefab(string sName, int iPreload = 0, int iLimit = 0)
	{
		string sPoolName = sName + "Pool";
		sPoolName.Replace("_Metal", string.Empty);
		
		SpawnPool pool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
		
		if (null == pool)
		{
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
		// Building explosions share one particle pool preloading a single instance, with a limit
		// of 0.
		return GetPoolParticle("FX_BuildingDeathExplosion", 1, 0);
	}

	public static SpawnPool GetExplodeBarrierParticlePool()
	{
		return GetPoolParticle("FX_WallDeathExplosion", 1, 0);
	}
}

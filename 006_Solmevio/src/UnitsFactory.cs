/*
 * Builds and serves object pools of units and effects through PoolManager and SpawnPool. Every
 * pool is parented under one lazily made "EnemiesPool" object. A unit pool is found by a name from
 * GetPoolName; when it is missing, the pool is created, every instance is prepared, and effect
 * pools for certain types are added. When it already exists, only its limit is raised. The Spawn
 * methods take an instance from a pool, then set position, team, attributes and level before the
 * optional Initialize. Each Spawn method returns null when no pool exists or the pool yields
 * nothing.
 */
using UnityEngine;

[DefineInFile("UnitsFactory")]
public class UnitsFactory
{
    private static GameObject m_pEnemiesPool = null;
    private static GameObject m_pParticlesPool;

    /// <summary>
    /// The enum names become the pool name. For example, ENEMY_BEETLE gives "ENEMY_BEETLEPool", and
    /// ENEMY_HERO with HERO_MAXIMUS gives "ENEMY_HERO_HERO_MAXIMUS_Pool".
    /// </summary>
    private static string GetPoolName(EnemyType eEnemyType, HeroType eHeroType)
    {
        return eEnemyType + (eEnemyType == EnemyType.ENEMY_HERO ? "_" + eHeroType + "_" : string.Empty)+ "Pool";
    }

    public static void CreateHeroPools(int iEnemyAmount, int iLimitInstance, HeroType[] eHeroType)
    {
        for (int i = 0; i < eHeroType.Length; i++)
        {
            CreateHeroPool(iEnemyAmount, iLimitInstance, eHeroType[i]);
        }
    }

    public static void CreateHeroPool(int iEnemyAmount, int iLimitInstance, HeroType eHeroType)
    {
        CreatePool(iEnemyAmount, iLimitInstance, EnemyType.ENEMY_HERO, eHeroType);
    }

    public static void CreateUnitPools(int iEnemyAmount, int iLimitInstance, EnemyType[] eEnemyType)
    {
        for (int i = 0; i < eEnemyType.Length; i++)
        {
            CreatePool(iEnemyAmount, iLimitInstance, eEnemyType[i], HeroType.NOT_DEFINED);
        }
    }

    public static void CreateUnitPool(int iEnemyAmount, int iLimitInstance, EnemyType eEnemyType)
    {
        CreatePool(iEnemyAmount, iLimitInstance, eEnemyType, HeroType.NOT_DEFINED);
    }

    /// <summary>
    /// eHeroType, when given, must be at least as long as eEnemyType. Its default of null uses
    /// HeroType.NOT_DEFINED for every entry.
    /// </summary>
    public static void CreatePool(int iEnemyAmount, int iLimitInstance, EnemyType[] eEnemyType, HeroType[] eHeroType = null)
    {
        for (int i = 0; i < eEnemyType.Length; i++)
        {
            CreatePool(iEnemyAmount, iLimitInstance, eEnemyType[i], eHeroType != null ? eHeroType[i] : HeroType.NOT_DEFINED);
        }
    }

    /// <summary>
    /// iLimitInstance is not passed on here; the pool is created with iEnemyAmount alone.
    /// </summary>
    public static void CreatePool(int iEnemyAmount, int iLimitInstance, EnemyType eEnemyType, HeroType eHeroType = HeroType.NOT_DEFINED)
    {
        GameObject pEnemyPool = GetEnemiesPool();

        string sPoolName = GetPoolName(eEnemyType, eHeroType);

        if (sPoolName != string.Empty)
        {
            SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);

            if (pPool == null)
            {
                GameObject pPrefab = GetPrefabAsset(eEnemyType, eHeroType);
                if (pPrefab == null)
                {
                    Debug.LogError("nas no object to set as reference.. ");
                }

                pPool = SpawnPool.Create(pPrefab, sPoolName, true, iEnemyAmount);
                pPool.GetTransform().parent = pEnemyPool.transform;

                GameObject[] spawns = pPool.GetAllInstances();
                BaseEnemy enemy = null;
                // Pooled enemies are kept when killed, reset to the pool's local origin, and each
                // receives OnCreate.
                for (int iPool = 0; iPool < spawns.Length; iPool++)
                {
                    enemy = spawns[iPool].GetComponent<BaseEnemy>();
                    if (enemy)
                    {
                        enemy.m_DestroyOnKill = false;
                        enemy.GetTransform().localPosition = new Vector3(0, 0, 0);
                        enemy.OnCreate();
                    }

                }

                // Sounds load once per pool, through the last instance found.
                if (enemy != null)
                    enemy.LoadSounds();

                pPool.GetTransform().localPosition = new Vector3(0, 0, 0);
                OnCreatePool(eEnemyType);
            }
            else
            {
                // An existing pool only grows: a larger amount raises m_LimitInstances, and a
                // smaller one leaves it as it is.
                if (iEnemyAmount > pPool.m_LimitInstances)
                {
                    pPool.ChangeLimit(iEnemyAmount);
                }
            }
        }

    }

    private static GameObject GetPrefabAsset(EnemyType eEnemyType, HeroType eHeroType)
    {
        if (eEnemyType == EnemyType.ENEMY_HERO)
            return ResourceDefs.GetHeroPrefab(eHeroType, 0);

        return ResourceDefs.GetEnemyPrefab(eEnemyType);
    }

    /// <summary>
    /// Only the tick and the fire beetle have effect pools, 20 instances each. Other types add
    /// nothing.
    /// </summary>
    private static void OnCreatePool(EnemyType eUnit)
    {
        GameObject pEnemyPool = GetEnemiesPool();
        switch (eUnit)
        {
            case EnemyType.ENEMY_TICK:{
                CreatEffectPool("FX_TickExplosion", 20, "TickExplosionPool");
            }break;
            case EnemyType.ENEMY_FIRE_BEETLE:{
                CreatEffectPool("FX_LadyFireExplosion", 20, "FX_LadyFireExplosionPool");
            }break;
        }
    }

    private static void CreatEffectPool(string sAssetName, int iInstanceAmount, string sPoolName)
    {
        GameObject pEnemyPool = GetEnemiesPool();
        GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.UnitiesPrefabs, sAssetName);

        // The same count is passed as both of the last two arguments.
        SpawnPool pPool = SpawnPool.Create(pPrefab, sPoolName, true, iInstanceAmount, iInstanceAmount);

        pPool.transform.parent = pEnemyPool.transform;
        pPool.transform.localPosition = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// The level comes from the player's army data for this type, and the unit data comes from that
    /// level. With bFind, the unit gets battle set-up and starts a search right away.
    /// </summary>
    public static BaseEnemy SpawnPlayersUnit(EnemyType eEnemyType, TeamType eTeam, Vector3 vPosition, bool bFind = true)
    {
        int iLevel = Player.GetInstance().GetArmyData().GetLevelByType(eEnemyType);
        UnitData? pData = GameDataReader.GetEnemyData(eEnemyType, iLevel);
        BaseEnemy pEnemy = SpawnUnit(eEnemyType, eTeam, vPosition, pData, iLevel, true);

        if (bFind && pEnemy != null)
        {
            pEnemy.InitializeOnBattle();
            pEnemy.FINDAction();
        }

        return pEnemy;
    }

    /// <summary>
    /// Heroes cannot come through here, since the pool is looked up with HeroType.NOT_DEFINED.
    /// Attributes are loaded only when pData has a value. Attributes and level are set before
    /// Initialize.
    /// </summary>
    public static BaseEnemy SpawnUnit(EnemyType eEnemyType, TeamType eTeam, Vector3 vPosition, UnitData? pData, int iLevel, bool bInitialize = true)
    {
        BaseEnemy pEnemy = GetUnitInstance(eEnemyType, HeroType.NOT_DEFINED);

        if (pEnemy == null)
            return null;

        pEnemy.GetTransform().position = vPosition;
        pEnemy.SetCurrentTeam(eTeam);
        pEnemy.UpdateDebugTeamColor();

        if (pData.HasValue)
            pEnemy.LoadAttributes(pData.Value);

        pEnemy.SetLevel(iLevel);

        if (bInitialize)
            pEnemy.Initialize();

        return pEnemy;
    }

	public static BaseHero SpawnHero( HeroType eHero, TeamType eTeam, Vector3 vPosition, UnitData pData ,HeroInfo pHeroInfo, bool bInitialize  = true, bool bInteractsWithHUD  = true)
	{
		BaseHero pFrankie = (BaseHero)GetUnitInstance(EnemyType.ENEMY_HERO, eHero);
		
		if(pFrankie == null)
			return null;

		pFrankie.GetTransform().position = vPosition;
		// Set before Initialize so that this flag is in place when the hero initializes.
		pFrankie.m_bNoSoundOnInitialize = true;
		pFrankie.SetCurrentTeam(eTeam);		
		pFrankie.UpdateDebugTeamColor();

        pFrankie.LoadAttributes(pData);

        pFrankie.SetLevel( pHeroInfo.GetLevel() );
		pFrankie.SetHeroInfo( pHeroInfo );	
		pFrankie.SetHUDInteraction( bInteractsWithHUD);        

		if(bInitialize)
			pFrankie.Initialize();

		return pFrankie;
	}

	/// <summary>
	/// Uses its own pool name, the prefab name from GetHeroPrefabName plus "Pool", obtained through
	/// DorvenexUtility.ForceGetHeroPool. With no hero info the level is 0. The clone is forced to
	/// the Player type and TEAM_1, then initialized with its home building.
	/// </summary>
	public static HeroManagement	SpawnManagementHero( HeroType eHero,HeroInfo pHeroInfo, BaseBuilding pHomeRef)
	{
		string sName = ResourceDefs.GetHeroPrefabName(eHero, 1);
		string sPoolName = sName + "Pool";

        SpawnPool pPool = DorvenexUtility.ForceGetHeroPool(sPoolName, sName);

		HeroManagement pClone = null;
		
        if (pPool != null)
            pClone = pPool.Spawn<HeroManagement>();

		if(pClone != null)
		{
			int iLevel = 0;

			if(pHeroInfo != null)
				iLevel = pHeroInfo.GetLevel();

			UnitData? pData = GameDataReader.GetHeroData( eHero, iLevel );

			pClone.m_UnityType = UnityType.Player;
			pClone.SetCurrentTeam(TeamType.TEAM_1);
			pClone.UpdateDebugTeamColor();
			
			pClone.LoadAttributes(pData.Value);
			
			pClone.SetLevel(iLevel);
			
			pClone.Initialize( pHomeRef );
		}
		
		return pClone;
	}
    
    /// <summary>
    /// Returns the first BaseEnemy in the spawned object or its children. It gives null when the
    /// pool is missing or Spawn yields nothing.
    /// </summary>
    public static BaseEnemy GetUnitInstance(EnemyType eEnemyType, HeroType eHeroType)
    {
        BaseEnemy pClone = null;
        string sPoolName = GetPoolName(eEnemyType, eHeroType);
        if (sPoolName != string.Empty)
        {
            SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
            if (pPool)
            {
                GameObject pSpawn = pPool.Spawn();
                if (pSpawn != null)
                {
                    return pSpawn.GetComponentInChildren<BaseEnemy>();
                }
            }

        }

        return pClone;
    }

    /// <summary>
    /// Created on first use and cached in a static field. Unity's null check also treats a
    /// destroyed object as missing, so a new one is made after a destroy.
    /// </summary>
    private static GameObject GetEnemiesPool()
    {
        if (m_pEnemiesPool == null)
        {
            m_pEnemiesPool = new GameObject("EnemiesPool");
            m_pEnemiesPool.transform.position = new Vector3(-9999, -9999, -9999);
        }

        return m_pEnemiesPool;
    }


    /// <summary>
    /// An existing scene object named "ParticlePools" is reused before a new one is created.
    /// </summary>
    private static GameObject GetParticlesPool()
    {
        if (m_pParticlesPool == null)
        {
            m_pParticlesPool = GameObject.Find("ParticlePools");
            if (m_pParticlesPool == null)
            {
                m_pParticlesPool = new GameObject("ParticlePools");
            }
        }

        return m_pParticlesPool;
    }


    /// <summary>
    /// Conditional("DEBUG") removes calls to these helpers from builds where DEBUG is not defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private static void Log(string sLog)
    {
        Debug.Log("UnitsFactory> " + sLog);
    }
    [System.Diagnostics.Conditional("DEBUG")]
    private static void LogError(string sLog)
    {
        Debug.LogError("UnitsFactory> " + sLog);
    }

}

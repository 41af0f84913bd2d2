/*
 * Sets up unit pools when its scene object starts: a small tutorial set during tutorial loading or
 * a tutorial fight, and otherwise one pool per listed unit type sized from the player's army.
 * Static helpers create other fixed pool sets and spawn groups of units. The shared container
 * objects live in this class's own static fields, separate from UnitsFactory's, and OnDestroy
 * destroys and clears them so later calls create them again.
 */
using UnityEngine;

public class UnitsInitializer : MonoBehaviour
{
    #region Implementation

    private static GameObject m_pEnemiesPool = null;
    private static GameObject m_pParticlesPool;

    private void Start()
    {
        bool bIsTutorial = ( TutorialFirstSteps.HasInstance() && TutorialFirstSteps.GetInstance().IsLoading() );
        if (TutorialBattle.IsRunningOnFight() || bIsTutorial)
        {
            CreateTutorialUnityPool();
        }
        else
        {
            CreateDefaultUnityPool();
        }
    }

    /// <summary>
    /// Each listed type gets min(MAX_BOT_SPAWN, army count) + 5 instances, with MAX_BOT_SPAWN as
    /// the limit. For example, 3 owned units with a larger cap gives 8. A null army gives 5.
    /// Defender pools have fixed sizes.
    /// </summary>
    public static void CreateDefaultUnityPool()
    {
        ArmyData pPlayerArmy = Player.GetInstance().GetArmyDataAll();

        EnemyType[] eEnemyTypes = new EnemyType[] { 
            EnemyType.ENEMY_MOSQUITO, 
            EnemyType.ENEMY_TICK, 
            EnemyType.ENEMY_SPIDER, 
            EnemyType.ENEMY_BEETLE, 
            EnemyType.ENEMY_TATU_BALL, 
            EnemyType.ENEMY_THIEF,
            EnemyType.ENEMY_FIRE_BEETLE,
            EnemyType.ENEMY_SCARAB,
        };

        foreach( EnemyType eType in eEnemyTypes)
        {
            int iAmount = 0;
            if(pPlayerArmy != null)
            {
                iAmount = pPlayerArmy.GetAmountByType(eType);				
			}
	    	iAmount = Mathf.Min((int)Defs.MAX_BOT_SPAWN,iAmount);
            iAmount += 5;

            UnitsFactory.CreateUnitPools(iAmount, (int)Defs.MAX_BOT_SPAWN, new EnemyType[] {eType });
        }

        // Defender minions and bosses get fixed sizes regardless of the army.
        UnitsFactory.CreateUnitPools(6, 6, new EnemyType[] { EnemyType.ENEMY_DEFENDER_MINION });
        UnitsFactory.CreateUnitPools(4, 4, new EnemyType[] { EnemyType.ENEMY_DEFENDER_BOSS });
    }

    public static void CreateTutorialUnityPool()
    {
        UnitsFactory.CreateUnitPools(6, 6, new EnemyType[] { EnemyType.ENEMY_BEETLE });
		UnitsFactory.CreateUnitPools(5, 5, new EnemyType[] { EnemyType.ENEMY_DEFENDER_MINION });
		UnitsFactory.CreateHeroPools(1, 1, new HeroType[] { HeroType.HERO_MAXIMUS });
    }

    public static void CreateWorkerPool()
    {
        UnitsFactory.CreateUnitPools(5, 6, new EnemyType[] { EnemyType.ENEMY_WORKER });
    }

    public static void CreateTutorialBattleIntroPool()
    {
        UnitsFactory.CreateUnitPool(4, 4,	EnemyType.ENEMY_DEFENDER_MINION        );
        UnitsFactory.CreateUnitPool(2, 2,   EnemyType.ENEMY_DEFENDER_BOSS          );
        HeroType[] pHeros = new HeroType[] { HeroType.HERO_CHARGER, HeroType.HERO_MAXIMUS, HeroType.HERO_BAD_TESLA, HeroType.HERO_IRONLADY };
        UnitsFactory.CreateHeroPools(1, 1, pHeros);
    }

    public static void CreateTutorialBattleUnitsPool()
    {
        UnitsFactory.CreateUnitPools(20, 20, new EnemyType[] { EnemyType.ENEMY_BEETLE     });
        UnitsFactory.CreateUnitPools(10, 10, new EnemyType[] { EnemyType.ENEMY_SPIDER     });
        UnitsFactory.CreateUnitPools(15, 15, new EnemyType[] { EnemyType.ENEMY_TATU_BALL  });
        UnitsFactory.CreateUnitPools(10, 10, new EnemyType[] { EnemyType.ENEMY_MOSQUITO   });
        UnitsFactory.CreateUnitPools(5, 5, new EnemyType[] { EnemyType.ENEMY_TICK      });
    }

    //Tools
    public static BaseEnemy[] CreateUnity(EnemyType type, int iAmount,
            Vector3 vPosition, TeamType team = TeamType.TEAM_1)
    {
        BaseEnemy[] pEnemies = new BaseEnemy[iAmount];

        for (int i = 0; i < iAmount; ++i)
        {
            pEnemies[i] = UnitsFactory.SpawnPlayersUnit(type, team, vPosition);
        }

        return pEnemies;
    }

    /// <summary>
    /// Created on first use and cached here. This field is separate from UnitsFactory's cache, so
    /// each class can create its own object with this name.
    /// </summary>
    public static GameObject GetEnemiesPool()
    {
        if (m_pEnemiesPool == null)
        {
            m_pEnemiesPool = new GameObject("EnemiesPool");
            m_pEnemiesPool.transform.position = new Vector3(-9999, -9999, -9999);
        }

        return m_pEnemiesPool;
    }


    public static GameObject GetParticlesPool()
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
    #endregion

    /// <summary>
    /// Destroys the shared containers and nulls the static fields, so the next call to
    /// GetEnemiesPool or GetParticlesPool starts over.
    /// </summary>
    private void OnDestroy()
    {
        if (m_pEnemiesPool)
            Destroy(m_pEnemiesPool);

        if (m_pParticlesPool)
            Destroy(m_pParticlesPool);

        m_pParticlesPool = null;
        m_pEnemiesPool = null;
    }
}

/*
 * Scene-graph action that creates enemy pools for the given types and then raises Out. Before the
 * loop, it places the tick and fire-beetle explosion effect pools under the shared enemies
 * container. Existing pools are found by their GameObject name, and a warning is logged instead of
 * creating them again. Unlike UnitsFactory, it passes the limit to SpawnPool.Create and does not
 * load sounds.
 */
using UnityEngine;
using System;


public class uScriptAct_ConfigEnemyPool
{
   public delegate void uScriptEventHandler(object sender, System.EventArgs args);

  public event uScriptEventHandler Out;
   
   /// <summary>
   /// eHeroType needs an entry at every index where eEnemyType is ENEMY_HERO. Other entries are
   /// never read.
   /// </summary>
   public void In( int iEnemyAmount, int iLimitInstance, EnemyType[] eEnemyType, HeroType[] eHeroType = null)
  {
        GameObject pEnemyPool = CreateEnemyPoolManager();

        string sPoolName = string.Empty;
        ArmyData pPlayerArmy = Player.GetInstance().GetArmyDataAll();

        for (int i = 0; i < eEnemyType.Length; i++)
        {
            if (eEnemyType[i] == EnemyType.ENEMY_HERO)
            {
                // Pool names follow UnitsFactory's format, so a pool made by either path is
                // detected by the other.
                sPoolName = eEnemyType[i] + "_" + eHeroType[i] + "_Pool";
            }
            else
                sPoolName = eEnemyType[i] + "Pool";

            if (sPoolName != string.Empty)
            {
                // GameObject.Find matches only active objects by name, so an inactive pool with
                // this name is not detected.
                GameObject pPool = GameObject.Find(sPoolName);                

                if (!pPool)
                {
                    GameObject pPrefab = null;
                    if(eEnemyType[i] == EnemyType.ENEMY_HERO)
                    {
                        pPrefab = ResourceDefs.GetHeroPrefab(eHeroType[i], 0);
                    }
                    else
                    {
                        pPrefab = ResourceDefs.GetEnemyPrefab(eEnemyType[i]);
                    }
                    
                    if (pPrefab == null)
                    {
                        Debug.LogError("nas no object to set as reference.. ");
                    }

                    SpawnPool pPool1 = SpawnPool.Create(pPrefab, sPoolName, true, iEnemyAmount, iLimitInstance);
                    pPool1.transform.parent = pEnemyPool.transform;

                    GameObject[] spawns =  pPool1.GetAllInstances();
                    // Prepares instances as UnitsFactory does: kept when killed, reset to the
                    // local origin, then OnCreate.
                    for (int iPool = 0; iPool < spawns.Length; iPool++)
                    {
                        BaseEnemy pEnemy = spawns[iPool].GetComponent<BaseEnemy>();
                        if (pEnemy)
                        {
                            pEnemy.m_DestroyOnKill = false;
                            pEnemy.transform.localPosition = new Vector3(0, 0, 0);
                            pEnemy.OnCreate();
                        }
                       
                    }

                    pPool1.transform.localPosition = new Vector3(0, 0, 0);

                }
                else
                {                    
                      Debug.LogWarning("Pool " + sPoolName + " already exists!");
                 
                }

              



            }

        }

        // Out fires once after every type has been handled, and only when a handler is attached.
        // It passes null args.
        if(Out != null)
            Out(this, null);
    }


   /// <summary>
   /// Both effect pools are created only when "TickExplosionPool" is not found. Finding that one
   /// pool skips the fire-beetle pool as well.
   /// </summary>
   private GameObject CreateEnemyPoolManager()
   {
       GameObject pEnemyPool = UnitsInitializer.GetEnemiesPool();

       if (GameObject.Find("TickExplosionPool") == null)
       {
           GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.UnitiesPrefabs, "FX_TickExplosion");
           SpawnPool pPool1 = SpawnPool.Create(pPrefab, "TickExplosionPool", true, 20, 20);
           pPool1.transform.parent = pEnemyPool.transform;
           pPool1.transform.localPosition = new Vector3(0, 0, 0);

           pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.UnitiesPrefabs, "FX_LadyFireExplosion");
           pPool1 = SpawnPool.Create(pPrefab, "FX_LadyFireExplosionPool", true, 20, 20);
           pPool1.transform.parent = pEnemyPool.transform;
           pPool1.transform.localPosition = new Vector3(0, 0, 0);
       }

       return pEnemyPool;
   }

   
}

/*
 * Shows a short splash effect and sound when a resource is taken from a unit, through one lazily
 * created shared instance. ShowStealingResourceEffect first throttles each resource type by the
 * time of its last shown splash. It then asks GetPool for a SpawnPool built on first use from a
 * Resources prefab, spawns a splash near the unit and schedules its return to the pool. The pool
 * cache and the three timestamps live on the instance, so after ClearInstance the next GetInstance
 * starts with empty pools and fresh timers.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Building stolen resource.
/// Stolen resource feature: when something steals the building's resource, a cool splash effect appears.
/// </summary>
public class BuildingStolenResource
{
    #region ------------------------------ Members -------------------------------

    private static BuildingStolenResource   m_instance;

    protected const string                  EFFECT_PREFAB_PATH = "Particles/Steal{0}Splash";

    /// <summary>
    /// Time.time of the last splash actually shown for each type, read by the throttle in
    /// ShowStealingResourceEffect.
    /// </summary>
    protected float                         m_fLatestThoriumParticleTime = 0;
    protected float                         m_fLatestNanoParticleTime = 0;
    protected float                         m_fLatestCashParticleTime = 0;

    /// <summary>
    /// Pools cached per resource type; an entry holding null is treated as absent and rebuilt by
    /// GetPool.
    /// </summary>
    protected readonly Dictionary<RESOURCE_TYPE, SpawnPool> m_dPools = new Dictionary<RESOURCE_TYPE, SpawnPool>();

    #endregion


    #region ------------------------------ Instance -------------------------------

    public static BuildingStolenResource GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new BuildingStolenResource();
        }
        return m_instance;
    }

    public static void ClearInstance()
    {
        m_instance = null;
    }


    protected SpawnPool GetPool (RESOURCE_TYPE eType)
    {
        SpawnPool pPool = null;
        if (m_dPools.TryGetValue(eType, out pPool) && pPool != null)
        {

        }
        else
        {
            // Doesnt exist, need to create new pool

            // 1) Get Prefab
            string sPath = string.Format(EFFECT_PREFAB_PATH, eType.ToString());
            // For Thorium the path becomes "Particles/StealThoriumSplash"; a missing prefab is
            // logged and not cached, so the load is retried on the next call.
            GameObject pPrefab = Resources.Load(sPath, typeof(GameObject)) as GameObject;
            if (pPrefab == null)
            {
                Debug.LogError("Couldn't find \"" + sPath + "\"! Make sure you have created that prefab correctly!");
                pPool = null;
            }
            else
            {
                // 2) Create
                pPool = SpawnPool.Create(pPrefab, 0, 5);
                m_dPools[eType] = pPool;
            }

        }
        return pPool;
    }
    #endregion

    #region ------------------------------ Stole -------------------------------

    public void ShowStealingResourceEffect (BaseUnity pUnity, RESOURCE_TYPE eType, bool bForce=false)
    {
        // Types other than the three checked below leave this at 0, so unless forced they are
        // always dropped by the 0.3 second check.
        float fLatest = 0;
        if (bForce)
        {
            // Any value of at least 0.3 passes the throttle, so forcing bypasses it.
            fLatest = 4f;
        }
        else if (eType == RESOURCE_TYPE.Thorium)
        {
            fLatest = Time.time - m_fLatestThoriumParticleTime;
        }
        else if (eType == RESOURCE_TYPE.Nano)
        {
            fLatest = Time.time - m_fLatestNanoParticleTime;
        }
        else if (eType == RESOURCE_TYPE.Cash)
        {
            fLatest = Time.time - m_fLatestCashParticleTime;
        }

        // Example: a Nano splash at 10.0 s blocks further Nano splashes until 10.3 s, while
        // Thorium and Cash are tracked separately.
        if (fLatest < 0.3f)
        {
            return;
        }

        SpawnPool pPool = GetPool(eType);
        if (pPool != null)
        {
            // Play effect
            Transform t = pPool.Spawn<Transform>();
            if (t != null)
            {
                // Scatters the splash within ±5 on x and z and 0 to 4 upward around the unit.
                Vector3 vRandomOffset = new Vector3(Random.Range(-5f, 5f), Random.Range(0f, 4f), Random.Range(-5f, 5f));
                t.position = pUnity.GetTransform().position + vRandomOffset;
                // The splash is handed back to its pool after 2.75 seconds.
                pPool.Despawn(t.gameObject, 2.75f);

                // Play audio
                if (eType == RESOURCE_TYPE.Thorium)
                {
                    pUnity.PlayAudio("GettingThorium");
                    // Timestamps change only after a splash was spawned, so a failed spawn does
                    // not start the throttle.
                    m_fLatestThoriumParticleTime = Time.time;
                }
                else if (eType == RESOURCE_TYPE.Nano)
                {
                    pUnity.PlayAudio("GettingOil");
                    m_fLatestNanoParticleTime = Time.time;
                }
                else if (eType == RESOURCE_TYPE.Cash)
                {
                    pUnity.PlayAudio("GettingThorium");
                    m_fLatestCashParticleTime = Time.time;
                }
            }
        }
    }

    #endregion

}

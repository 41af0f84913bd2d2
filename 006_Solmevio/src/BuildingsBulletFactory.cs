/*
 * Finds or builds the SpawnPool for a tower's shot effects, keyed by building type and particle
 * kind, behind a lazily created singleton. GetShootName maps the five listed tower types to a base
 * name. GetPool turns that name and the particle kind into a pool name, asks PoolManager for an
 * existing pool, and otherwise loads a prefab from a folder chosen by the kind and creates and
 * starts a new pool. An unlisted type, a missing prefab or a projectile prefab without a
 * BaseBullet yields null.
 */
using UnityEngine;
/// <summary>
/// Building bullet factory.
/// WARNING: Currently designed to contain only one bullet from every type. for more bullet we can have a new bullet factory holder
/// </summary>
public class BuildingsBulletFactory
{
    public enum PARTICLE_TYPE
    {
        Activation,
        Impact,
        Projectile,
    }

    protected const string      PREFAB_PATH_BULLET            = "Prefabs/Item/Bullets/";
    protected const string      PREFAB_PATH_SHOOT             = "Particles/";
    protected const string      PREFAB_PATH_SHOOT_ACTIVATION  = "Prefabs/Particle/FX_";

    private static BuildingsBulletFactory m_instance;

    public static BuildingsBulletFactory GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new BuildingsBulletFactory();
        }
        return m_instance;
    }

    public static void ClearInstance()
    {
        m_instance = null;
    }

    /// <summary>
    /// Returns null for unlisted building types, which GetPool passes on as a null pool.
    /// </summary>
    protected string GetShootName (BUILDING_TYPE eBuildingType)
    {
        switch (eBuildingType)
        {
            case BUILDING_TYPE.SpeedTower:      return "SpeedTowerShoot";
            case BUILDING_TYPE.StrongTower:     return "StrongTowerShoot";
            case BUILDING_TYPE.SplashTower:     return "SplashTowerShoot";
            case BUILDING_TYPE.AntiAirTower:    return "AntiAirTowerShoot";
            case BUILDING_TYPE.ChainTower:      return "ChainTowerShoot";
            default: return null;
        }
    }

    public SpawnPool GetPool (BUILDING_TYPE eBuildingType, PARTICLE_TYPE eParticleType)
    {

        if (eBuildingType == BUILDING_TYPE.None)
        {
            return null;
        }

        string sName = GetShootName(eBuildingType);
        SpawnPool pPool = null;

        if (sName != null)
        {
            // Example: SplashTower with Impact gives "SplashTowerShootImpactPool".
            string sPoolName = sName + eParticleType.ToString() + "Pool";
            pPool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
            if (pPool == null)
            {
                string sPath = string.Empty;

                // Projectiles use only the base name, as "Prefabs/Item/Bullets/SplashTowerShoot";
                // the other kinds append the kind, as "Particles/SplashTowerShootImpact" or
                // "Prefabs/Particle/FX_SplashTowerShootActivation".
                if (eParticleType == PARTICLE_TYPE.Projectile)
                {
                    sPath = PREFAB_PATH_BULLET + sName;
                }
                else if (eParticleType == PARTICLE_TYPE.Activation)
                {
                    sPath = PREFAB_PATH_SHOOT_ACTIVATION + sName + eParticleType.ToString();
                }else if (eParticleType == PARTICLE_TYPE.Impact)
                {
                    sPath = PREFAB_PATH_SHOOT + sName + eParticleType.ToString();
                }


                GameObject pPrefab = Resources.Load(sPath, typeof(GameObject)) as GameObject;
                // A missing prefab returns null without logging, and the load is tried again on
                // each later call.
                if (pPrefab == null)
                {
                    pPool = null;
                }
                else // Create
                {
                    bool bCanCreate = true;
                    // Only projectile prefabs must carry a BaseBullet; without one an error is
                    // logged and no pool is created.
                    if (eParticleType == PARTICLE_TYPE.Projectile)
                    {
                        Component tComponent = pPrefab.GetComponent(typeof(BaseBullet));
                        if (tComponent != null)
                        {
                            bCanCreate = true;
                        }
                        else
                        {
                            bCanCreate = false;
                            Debug.LogError("The \"" + pPrefab.name + "\" prefab does not have a BaseBullet!", pPrefab.gameObject);
                        }
                    }

                    if (bCanCreate)
                    {
                        pPool = SpawnPool.Create(pPrefab, sPoolName, false, 0, 8);
                        // Start is called right after creation, before the pool is returned to the
                        // caller.
                        pPool.Start();
                    }
                }
            }
        }
        return pPool;
    }
}

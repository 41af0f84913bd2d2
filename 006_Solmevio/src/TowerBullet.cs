/*
 * A bullet fired by buildings that picks its particle pools by building type. StartShoot works out
 * that type from the shooter, shows an activation effect on a first shot, and aims the bullet.
 * GetImpactEffectPool later uses the same type for the impact effect, and CreatePools is left
 * empty because the factory owns the pools.
 */
using UnityEngine;

public class TowerBullet : DirectShootBullet
{
    protected BUILDING_TYPE m_eBuildingType;

    public override void OnSpawn()
    {
        base.OnSpawn();

    }
    
    public override bool StartShoot(IBulletShooter shooter, BaseUnity target, Vector3? vStartPos)
    {
        // If the base refuses the shot, nothing below runs and false is returned.
        if (base.StartShoot(shooter, target, vStartPos))
        {
            if(shooter is BaseTower)
            {
                m_eBuildingType = ((BaseTower)shooter).GetBuildingType();
            }
            else if(shooter is ManagementArmyTrainParade)
            {
                m_eBuildingType = BUILDING_TYPE.NanoBotsFactory;
            }
            else
            {
                m_eBuildingType = BUILDING_TYPE.Undefined;
            }

            // The activation effect spawns only while GetHitCount() is below 1.
            if (GetHitCount() < 1)
            {
                SpawnPool particleReady = BuildingsBulletFactory.GetInstance().GetPool(m_eBuildingType,BuildingsBulletFactory.PARTICLE_TYPE.Activation);
                
                if (particleReady != null)
                {
                    ParticlePoolObject particleReadyInstance = particleReady.Spawn<ParticlePoolObject>(null, null, null);

                    if (particleReadyInstance != null)
                    {
                        // When no start position is given, the effect is placed at the world
                        // origin.
                        particleReadyInstance.GetTransform().position = vStartPos.GetValueOrDefault(Vector3.zero);

                        if (m_bLookAtTarget)
                        {
                            particleReadyInstance.GetTransform().LookAt(target.GetTransform());
                        }
                    }
                }

            }

            // Aims the bullet as it launches, using DirectShootBullet's away-from-target facing.
            DoRotate(GetTargetPosition());
            
            return true;
        }
        return false;
    }

    public override void CreatePools()
    {
        //Do nothing
    }

    public override SpawnPool GetImpactEffectPool()
    {
        // Cached on first request, so the building type at that moment decides the pool for as
        // long as the field holds it.
        if (m_pImpactEffectPool == null)
        {
            m_pImpactEffectPool = BuildingsBulletFactory.GetInstance().GetPool(m_eBuildingType, BuildingsBulletFactory.PARTICLE_TYPE.Impact);
        }
        return m_pImpactEffectPool;
    }
}

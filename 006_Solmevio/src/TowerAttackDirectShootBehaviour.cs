/*
 * Tower attack that fires pooled bullets from each cannon: while the tower is ready, each update
 * either adds attack speed times frame time to a charge or, once the charge reaches 1, refreshes
 * the target and shoots. A successful shot resets the charge to 0; a failed one leaves it full, so
 * the next ready update tries again.
 */
using UnityEngine;

public class TowerAttackDirectShootBehaviour : TowerAttackBehaviour
{
    protected SpawnPool m_pPool;
    /// <summary>
    /// Charge toward the next shot, which needs 1, so with attack speed 2 it fills in half a
    /// second.
    /// </summary>
    protected EncodedFloat m_fRemainingTime;

    public TowerAttackDirectShootBehaviour() { }

    public override void OnTowerUpdate(BuildingState eBuildingState)
    {
        base.OnTowerUpdate(eBuildingState);
        if (eBuildingState == BuildingState.READY)
        {
            DoReadyAction();
        }
    }

    protected virtual void OnReadyToShoot()
    {
        m_pOwner.UpdateTarget();

        BaseUnity target = m_pOwner.GetTarget();
        if (target != null && target.IsAlive())
        {
            if (target.IsAlive())
            {
                if (Shoot(target))
                {
                    m_fRemainingTime = 0;
                }
            }
        }
    }

    protected virtual bool Shoot(BaseUnity target)
    {
        bool returnValue = false;

        Vector3[] cannonPositions = GetShootingPosition();

        
        // Every cannon gets a bullet aimed at the same target; only the first that starts is real
        // and the rest are marked fake, and the loop stops once the pool yields nothing.
        for (int i = 0; i < cannonPositions.Length; i++)
        {
            BaseBullet bullet = GetBullet();

            // make sure it not null
            if (bullet != null)
            {

                if (bullet.StartShoot(m_pOwner, target, cannonPositions[i]))
                {
                    if (!returnValue)
                    {
                        returnValue = true;
                        bullet.SetFakeBullet(false);
                    }
                    else
                    {
                        bullet.SetFakeBullet(true);
                    }
                }
            }
            else
            {
                break;
            }
        }

        // The owner is notified once per volley, and only if at least one bullet started.
        if (returnValue)
        {
            m_pOwner.OnShootTarget();
        }
        return returnValue;
    }

	protected virtual BaseBullet GetBullet()
	{
		// The pool is looked up from the factory by building type on first use, then cached.
		if (m_pPool == null)
		{
            m_pPool = BuildingsBulletFactory.GetInstance().GetPool(m_pOwner.GetBuildingType(), BuildingsBulletFactory.PARTICLE_TYPE.Projectile);
        }
		
		if (m_pPool != null)
		{
			return (m_pPool.Spawn<BaseBullet>());			
		}
		
		return null;
	}

    protected Vector3[] GetShootingPosition()
    {
        Vector3[] cannonPositions;

        Transform[] cannonTransform = m_pOwner.GetCannons();
        if (cannonTransform != null)
        {
            cannonPositions = new Vector3[cannonTransform.Length];
            for (int i = 0; i < cannonPositions.Length; i++)
            {
                cannonPositions[i] = cannonTransform[i].position;
            }
        }
        else
        {
            // Without cannon transforms, the tower's own position serves as the single muzzle.
            cannonPositions = new Vector3[] { m_pOwner.GetTransform().position };
        }

        return cannonPositions;
    }


    // Shoot Utility functions
    public bool IsReadyToShoot()
    {
        return m_fRemainingTime >= 1f;
    }
    protected void StepCooldown()
    {
        m_fRemainingTime += m_pOwner.GetCurrentAttackSpeed() * Time.deltaTime;
    }
    /// <summary>
    /// Charging and shooting never happen in the same update, so a frame that shoots adds no
    /// charge.
    /// </summary>
    protected void DoReadyAction()
    {
        if (IsReadyToShoot())
        {
            OnReadyToShoot();
        }
        else
        {
            StepCooldown();
        }
    }
}

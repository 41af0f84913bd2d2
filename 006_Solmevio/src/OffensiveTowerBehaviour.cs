/*
 * Abstract base for behaviours that run when a tower deals damage; the hook may change the damage
 * and damage type by reference. CompareTo reuses the base priority order, and ReusesBullet and
 * RequiresUpdateTarget default to false for subclasses to override.
 */
using System;
using com.ootii.Messages;

public abstract class OffensiveTowerBehaviour : BaseTowerBehaviour, IComparable<OffensiveTowerBehaviour>
{
    protected OffensiveTowerBehaviour()
    {
        
    }

    public virtual void OnTowerDealDamage(ref float fDamageToDeal, BaseBullet.BULLET_HIT_INFO hitInfo, 
                                            ref DamageType eDamageType)
    {
        // before deal damage
    }

    public int CompareTo(OffensiveTowerBehaviour other)
    {
        return base.CompareTo(other);
    }

    public virtual bool ReusesBullet()
    {
        return false; // most behaviours dont spawn bullets to deal damage to enemies
    }

    public virtual bool RequiresUpdateTarget()
    {
        return false;
    }
}

/*
 * Abstract base for behaviours that react to damage a tower takes. The hook may change fDamage and
 * eDamageType by reference, and CompareTo reuses the base priority order, highest first.
 */
using System;
using UnityEngine;
using com.ootii.Messages;

public abstract class DefensiveTowerBehaviour : BaseTowerBehaviour, IComparable<DefensiveTowerBehaviour>
{
    protected DefensiveTowerBehaviour() : base()
    {

    }

    public virtual void OnTowerTakeDamage(ref float fDamage, Vector3 pHitPoint, ref DamageType eDamageType, 
                                            BaseUnity pDamageCauser)
    {
        // before take damage
    }

    public int CompareTo(DefensiveTowerBehaviour other)
    {
        return base.CompareTo(other);
    }
}

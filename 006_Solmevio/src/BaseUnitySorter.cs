/*
 * Abstract IComparer base for ordering units: each shown subclass calls CompareNull first, then a
 * shared helper, and flips the sign when inverse order is set. SetUnity stores a reference unit
 * for subclasses that measure against it.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseUnitySorter : IComparer<BaseUnity>
{
    private bool m_bIsInverse;
    protected BaseUnity m_pUnit;

    public abstract int Compare(BaseUnity unit1, BaseUnity unit2);

    protected BaseUnitySorter() { }

    //--------------------------------------------------------
    public virtual void SetUnity(BaseUnity pUnit)
    {
        m_pUnit = pUnit;
    }
    public virtual void Update() { }

    public void SetInverseOrder(bool bInverse)
    {
        m_bIsInverse = bInverse;
    }
    public bool IsInverseOrder()
    {
        return m_bIsInverse;
    }

    /// <summary>
    /// Returns 1 when only unit1 is null and -1 when only unit2 is null, so nulls sort last; 0 for
    /// the same reference, including both null; otherwise null, telling the caller to compare
    /// further.
    /// </summary>
    protected virtual int? CompareNull(BaseUnity unit1, BaseUnity unit2)
    {
        // XOR (unit1 == null || unit2 == null)
        if (unit1 == null ^ unit2 == null)
        {
            if (unit1 == null)
                return 1;
            return -1;
        }

        if (object.ReferenceEquals(unit1, unit2))
            return 0;

        return null;
    }

    protected int CompareMoveSpeed(BaseUnity unit1, BaseUnity unit2)
    {
        float speed1 = unit1.GetCurrentMoveSpeed();
        float speed2 = unit2.GetCurrentMoveSpeed();

        return (speed1.CompareTo(speed2));
    }
    protected int CompareMaxHealth(BaseUnity unit1, BaseUnity unit2)
    {
        float maxhealth1 = unit1.GetCurrentMaxHealth();
        float maxhealth2 = unit2.GetCurrentMaxHealth();

        return (maxhealth1.CompareTo(maxhealth2));
    }
}

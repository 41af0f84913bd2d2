/*
 * Adds random critical hits to a tower's outgoing damage. A roll from the Tower-Critical random
 * scope that falls below the chance (default 0.05) adds extra damage and flags the damage type as
 * critical. Hits without a target are skipped.
 */
using UnityEngine;
using Enums.Extensions;

public class OffensiveCriticalBehaviour : OffensiveTowerBehaviour
{
    protected EncodedFloat m_fCriticalChancePercentage = 0.05f;
    protected EncodedFloat m_fCriticalMultiplier = 2.0f;

    public OffensiveCriticalBehaviour() : base()
    {
    }

    public override void OnTowerDealDamage(ref float fDamageToDeal, BaseBullet.BULLET_HIT_INFO hitInfo, 
                                            ref DamageType eDamageType)
    {
        base.OnTowerDealDamage(ref fDamageToDeal, hitInfo, ref eDamageType);

        if (hitInfo.m_pHitTarget == null) return;
        
        float fChance = (float)PRNGOrganizer.Instance.GetRNGScope("Tower-Critical").NextDouble();
        if (fChance < m_fCriticalChancePercentage)
        {
            // The bonus comes from the owner's final damage, not the incoming value: final damage
            // 100 with multiplier 2 adds 100, so a 100 hit becomes 200.
            fDamageToDeal += m_pOwner.GetFinalDamage() * (m_fCriticalMultiplier - 1);
            eDamageType = eDamageType.Add(DamageType.CRITICAL);
        }
    }

    public void SetCriticalChancePercentage(float fCriticalChancePercentage)
    {
        m_fCriticalChancePercentage = fCriticalChancePercentage;
    }

    public float GetCriticalChancePercentage()
    {
        return m_fCriticalChancePercentage;
    }

    public void SetCriticalMultiplier(float fCriticalMultiplier)
    {
        m_fCriticalMultiplier = fCriticalMultiplier;
    }

    public float GetCriticalMultiplier()
    {
        return m_fCriticalMultiplier;
    }
}

/*
 * Applies a SlowEffect to each hit target, with a slow percentage (default 0.2) and a duration
 * (default 4) set through the setters, and the owning tower as the source.
 */
using UnityEngine;

public class OffensiveSlowMovementBehaviour : OffensiveTowerBehaviour
{
    protected EncodedFloat m_fSlowPercentage = 0.2f;
    
    protected EncodedFloat m_fSlowDuration = 4f;

    public OffensiveSlowMovementBehaviour() : base()
    {
    }

    public override void OnTowerDealDamage(ref float fDamageToDeal, BaseBullet.BULLET_HIT_INFO hitInfo, 
                                            ref DamageType eDamageType)
    {
        base.OnTowerDealDamage(ref fDamageToDeal, hitInfo, ref eDamageType);
        
        if (hitInfo.m_pHitTarget == null) return;

        hitInfo.m_pHitTarget.AddAttackEffect(GetEffect(hitInfo.m_pHitTarget));
    }

    /// <summary>
    /// Overrides the base default of false.
    /// </summary>
    public override bool RequiresUpdateTarget()
    {
        return true;
    }

    public void SetSlowPercentage(float fPercentage)
    {
        m_fSlowPercentage = fPercentage;
    }

    public void SetSlowDuration(float fDuration)
    {
        m_fSlowDuration = fDuration;
    }

    protected SlowEffect GetEffect(BaseUnity pTarget)
    {
        return new SlowEffect(pTarget, m_fSlowPercentage, m_fSlowDuration, m_pOwner);
    }
}

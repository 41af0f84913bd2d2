/*
 * Applies a damage-over-time effect to each unit a tower's bullet hits. It uses the configured
 * damage per tick, duration and interval, with the venom damage type and the owning tower as the
 * source. Hits without a target do nothing.
 */
using UnityEngine;

public class OffensivePoisonBehaviour : OffensiveTowerBehaviour
{
    protected EncodedFloat m_fDamagePerTick = 10;
    protected EncodedFloat m_fDuration = 5;
    protected EncodedFloat m_fInterval = 1;

    public OffensivePoisonBehaviour() : base()
    {
    }

    public override void OnTowerDealDamage(ref float fDamageToDeal, BaseBullet.BULLET_HIT_INFO hitInfo, 
                                            ref DamageType eDamageType)
    {
        base.OnTowerDealDamage(ref fDamageToDeal, hitInfo, ref eDamageType);

        if (hitInfo.m_pHitTarget == null) return;

        // A new DamageEffect is created for every hit; how repeated effects on one unit combine is
        // decided by AddAttackEffect.
        hitInfo.m_pHitTarget.AddAttackEffect(new DamageEffect(hitInfo.m_pHitTarget, m_fDamagePerTick,
                                                    m_fDuration, m_fInterval, DamageType.VENON, null, 
                                                    m_pOwner)
            );
    }

    public void SetDamagePerTick(float fDamagePerTick)
    {
        m_fDamagePerTick = fDamagePerTick;
    }

    public float GetDamagePerTick()
    {
        return m_fDamagePerTick;
    }

    public void SetDuration(float fDuration)
    {
        m_fDuration = fDuration;
    }

    public float GetDuration()
    {
        return m_fDuration;
    }

    public void SetInterval(float fInterval)
    {
        m_fInterval = fInterval;
    }
    
    public float GetInterval()
    {
        return m_fInterval;
    }
}

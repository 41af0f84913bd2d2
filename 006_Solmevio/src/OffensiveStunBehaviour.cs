/*
 * Gives each hit on a BaseCharacter a chance to be stunned. A roll from the Tower-Stun random
 * scope that falls below the chance (default 0.2) adds a stun of m_fStunDuration (default 2).
 */
using UnityEngine;

public class OffensiveStunBehaviour : OffensiveTowerBehaviour
{
    protected EncodedFloat m_fStunChancePercentage = 0.2f;
    protected EncodedFloat m_fStunDuration = 2;

    public OffensiveStunBehaviour()
    {
    }

    public override void OnTowerDealDamage(ref float fDamageToDeal, BaseBullet.BULLET_HIT_INFO hitInfo, 
                                            ref DamageType eDamageType)
    {
        base.OnTowerDealDamage(ref fDamageToDeal, hitInfo, ref eDamageType);

        // Only BaseCharacter offers AddStun, so other units are skipped before any roll is taken.
        if (hitInfo.m_pHitTarget == null || !(hitInfo.m_pHitTarget is BaseCharacter)) return;

        BaseCharacter pCharTarget = hitInfo.m_pHitTarget as BaseCharacter;
        float fRNG = (float)PRNGOrganizer.Instance.GetRNGScope("Tower-Stun").NextDouble();
        if (fRNG < m_fStunChancePercentage)
        {
            pCharTarget.AddStun(m_fStunDuration);
        }
    }

    public void SetStunChancePercentage(float fStunChancePercentage)
    {
        m_fStunChancePercentage = fStunChancePercentage;
    }

    public float GetStunChancePercentage()
    {
        return m_fStunChancePercentage;
    }

    public void SetStunDuration(float fStunDuration)
    {
        m_fStunDuration = fStunDuration;
    }

    public float GetStunDuration()
    {
        return m_fStunDuration;
    }
}

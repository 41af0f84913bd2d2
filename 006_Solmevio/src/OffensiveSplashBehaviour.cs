/*
 * Spreads part of each hit's damage to other enemies near the impact. Units within m_fRadius of
 * the bullet's final position, other than the main target, take fDamageToDeal times the splash
 * percentage unless they evade.
 */
using System;
using UnityEngine;

[Serializable]
public class OffensiveSplashBehaviour : OffensiveTowerBehaviour
{
    [SerializeField]
    protected EncodedFloat m_fRadius = 3;
    [SerializeField]
    protected EncodedFloat m_fSplashDamagePercentage = 0.5f;

    public OffensiveSplashBehaviour() : base()
    {
    }

    public override void OnTowerDealDamage(ref float fDamageToDeal, BaseBullet.BULLET_HIT_INFO hitInfo, 
                                            ref DamageType eDamageType)
    {
        base.OnTowerDealDamage(ref fDamageToDeal, hitInfo, ref eDamageType);

        float fSplashDamage = fDamageToDeal * m_fSplashDamagePercentage;
        
        BaseUnity[] vArea = m_pOwner.GetEnemiesAtArea(m_fRadius, hitInfo.m_vFinalPos);
        BaseUnity pMainTarget = hitInfo.m_pHitTarget;

        // A fake bullet that reports no hit target uses the tower's current target as the main
        // target, so that unit is not splashed as well.
        if (hitInfo.m_pBullet != null && hitInfo.m_pBullet.IsFakeBullet() && pMainTarget == null)
        {
            pMainTarget = m_pOwner.GetTarget();
        }

        if (vArea != null && vArea.Length > 0)
        {
            foreach (BaseUnity pUnit in vArea)
            {
                if (pUnit != null && pUnit != pMainTarget)
                {
                    if (pUnit.TryEvade()) continue;
                    
                    // Damage is passed as a negative value with the incoming damage type; 40 at
                    // 0.5 sends -20 to each unit.
                    pUnit.TakeDamage(-fSplashDamage, Vector3.zero, eDamageType, ATTACK_TYPE.BASIC_ATTACK, 
                                        m_pOwner);
                }
            }
        }
    }

    public void SetRadius(float fRadius)
    {
        m_fRadius = fRadius;
    }

    public float GetRadius()
    {
        return m_fRadius;
    }

    public void SetSplashDamagePercentage(float fSplashDamagePercentage)
    {
        m_fSplashDamagePercentage = fSplashDamagePercentage;
    }

    public float GetSplashDamagePercentage()
    {
        return m_fSplashDamagePercentage;
    }
}

/*
 * Turns a tower's bullet into a chain. A ChainController kept per bullet picks the next unhit
 * enemy within the chain range, ordered by a sorter built from the bullet's transform. The bullet
 * is reshot at that enemy, or despawned when none remains. Damage falls by the chain percentage
 * for each bounce after the first hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class OffensiveChainBehaviour : OffensiveTowerBehaviour
{
    protected EncodedFloat m_fChainRange;
    protected EncodedInt m_iMaxChain = 1;
    protected EncodedFloat m_fChainDamagePercentage = 1f;
    /// <summary>
    /// One controller per bullet in flight; the entry is removed when that bullet's chain ends.
    /// </summary>
    protected readonly Dictionary<BaseBullet, ChainController> m_dBulletChain = 
        new Dictionary<BaseBullet, ChainController>();

    public OffensiveChainBehaviour() : base()
    {
    }

    public override void OnTowerDealDamage(ref float fDamageToDeal, BaseBullet.BULLET_HIT_INFO hitInfo, 
                                            ref DamageType eDamageType)
    {
        base.OnTowerDealDamage(ref fDamageToDeal, hitInfo, ref eDamageType);

        BaseBullet pDealingBullet = hitInfo.m_pBullet;

        if (m_iMaxChain <= 0)
        {
            pDealingBullet.Despawn(false);
            return;
        }

        if (pDealingBullet != null)
        {
            ChainController pChainController;
            if (!m_dBulletChain.TryGetValue(pDealingBullet, out pChainController))
            {
                // Has one slot more than m_iMaxChain because the first hit is recorded too, so
                // with m_iMaxChain 2 a bullet hits three units.
                pChainController = new ChainController(m_pOwner, m_iMaxChain + 1);
                pChainController.SetSorter(DistanceSort.GetDistanceSorter(pDealingBullet.transform));
                m_dBulletChain.Add(pDealingBullet, pChainController);
                pChainController.Bounce(hitInfo.m_pHitTarget);
            }

            // Example with percentage 0.5 and max chain 2: the first hit gives 0 bounces and full
            // damage, the second gives half and the third a quarter. After the third hit,
            // GetNextHit finds every slot filled and returns null.
            int iHitCount = pChainController.GetHitCount() - 1; // -1 removes the initial hit
            fDamageToDeal = CalculateChainDamage(fDamageToDeal, iHitCount);

            BaseUnity pNextTarget = pChainController.GetNextHit(
                m_fChainRange, pDealingBullet.transform.position);
            if (pNextTarget != null)
            {
                pDealingBullet.ReShoot(pNextTarget);
            }
            else
            {
                pDealingBullet.Despawn(false);
                m_dBulletChain.Remove(pDealingBullet);
            }
        }
    }

    public override bool ReusesBullet()
    {
        return true;
    }

    protected float CalculateChainDamage(float fOriginalDamage, int iBounceCount)
    {
        // A percentage above 0.99 counts as no falloff and skips the loop.
        if (m_fChainDamagePercentage > .99f) return fOriginalDamage;

        float fDamageToDeal = fOriginalDamage;
        for (int i = 0; i < iBounceCount; i++)
        {
            fDamageToDeal *= m_fChainDamagePercentage;
        }
        return fDamageToDeal;
    }

    public void SetMaxChain(int iMaxChain)
    {
        m_iMaxChain = iMaxChain;
    }

    public int GetMaxChain()
    {
        return m_iMaxChain;
    }
    
    public void SetChainRange(float fChainRange)
    {
        m_fChainRange = fChainRange;
    }
    
    public float GetChainRange()
    {
        return m_fChainRange;
    }
    
    public void SetChainDamagePercentage(float fChainDamagePercentage)
    {
        m_fChainDamagePercentage = fChainDamagePercentage;
    }

    public float GetChainDamagePercentage()
    {
        return m_fChainDamagePercentage;
    }
}

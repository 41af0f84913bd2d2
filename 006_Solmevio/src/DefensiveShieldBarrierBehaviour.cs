/*
 * Absorbs incoming damage into a shield pool that regenerates. Damage arrives as a negative value
 * and is added to the remaining life. When the pool runs out, the leftover passes through and
 * SpawnShield is scheduled to refill the pool after the respawn time. Priority 2 sorts this
 * behaviour ahead of default-priority behaviours.
 */
using UnityEngine;

public class DefensiveShieldBarrierBehaviour : DefensiveTowerBehaviour
{
    protected EncodedFloat m_fMaxDamageAbsorb = 50f;
    protected EncodedFloat m_fRespawnTime = 9f;

    protected EncodedFloat m_fRemainingLife = 50f;

    public DefensiveShieldBarrierBehaviour() : base()
    {
    }

    public override int GetPriority()
    {
        return 2;
    }

    public override void OnTowerTakeDamage(ref float fDamage, Vector3 pHitPoint, ref DamageType eDamageType, 
                                            BaseUnity pDamageCauser)
    {
        base.OnTowerTakeDamage(ref fDamage, pHitPoint, ref eDamageType, pDamageCauser);

        // Only negative values count as damage here; zero or positive values pass unchanged.
        if (fDamage >= 0) return;

        // While the shield is broken and waiting to respawn, damage passes through untouched.
        if (m_fRemainingLife > 0)
        {
            m_fRemainingLife += fDamage;
            
            if (m_fRemainingLife > 0)
            {
                fDamage = 0;
            }
            else
            { // shield break
                // Example: life 50 and damage -80 leave -30, so -30 passes through and the shield
                // breaks.
                fDamage = (float)m_fRemainingLife;
                m_fRemainingLife = 0;
                OnShieldBreak();
            }
        }
    }

    protected void SpawnShield()
    {
        m_fRemainingLife = m_fMaxDamageAbsorb;
    }
    
    protected void OnShieldBreak()
    {
        Scheduler.Execute(new CommonDefs.SimpleCommand(SpawnShield), m_fRespawnTime);
    }

    public void SetMaxDamageAbsorb(float fMaxDamageAbsorb, bool bHealShield = false)
    {
        m_fMaxDamageAbsorb = fMaxDamageAbsorb;
        
        if (bHealShield)
        {
            m_fRemainingLife = m_fMaxDamageAbsorb;
        }
    }

    public float GetMaxDamageAbsorb()
    {
        return m_fMaxDamageAbsorb;
    }
}

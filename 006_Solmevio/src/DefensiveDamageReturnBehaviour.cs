/*
 * Reflects part of the damage a tower takes back at whoever caused it. After the base hook,
 * fDamage times the percentage (default 0.1) is sent to the causer as normal basic-attack damage
 * credited to the owning tower.
 */
using UnityEngine;
using com.ootii.Messages;

public class DefensiveDamageReturnBehaviour : DefensiveTowerBehaviour
{
    protected EncodedFloat m_fDamageReturnPercentage = 0.1f;

    public DefensiveDamageReturnBehaviour() : base()
    {
    }

    public override void OnTowerTakeDamage(ref float fDamage, Vector3 pHitPoint, ref DamageType eDamageType, 
                                        BaseUnity pDamageCauser)
    {
        base.OnTowerTakeDamage(ref fDamage, pHitPoint, ref eDamageType, pDamageCauser);

        // The sign of fDamage is kept: 200 at 0.1 returns 20. pDamageCauser is used directly, so
        // it must not be null.
        float fDamageReturn = fDamage * m_fDamageReturnPercentage;
        pDamageCauser.TakeDamage(
            fDamageReturn, pHitPoint, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK, m_pOwner);
    }

    public void SetDamageReturnPercentage(float fDamageReturnPercentage)
    {
        m_fDamageReturnPercentage = fDamageReturnPercentage;
    }

    public float GetDamageReturnPercentage()
    {
        return m_fDamageReturnPercentage;
    }
}

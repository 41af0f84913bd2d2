/*
 * Adds a share of the target's attack damage; the bool constructor tags it NORMAL, the timed one
 * ATTACK_BONUS.
 */
using UnityEngine;

public class IncreaseDamageEffect : AttackEffect
{
	public float m_damagePercent;
	
	public IncreaseDamageEffect(BaseUnity pTarget, float pDamagePercent, bool bOnce, BaseUnity pOwner) : base(pTarget, DamageType.NORMAL, bOnce, pOwner)
	{
		m_damagePercent = pDamagePercent;
		Initialize();
	}
	
	public IncreaseDamageEffect(BaseUnity pTarget, float pDamagePercent, float fDuration, BaseUnity pOwner) : base(pTarget, DamageType.ATTACK_BONUS, false, pOwner)
	{
		m_fDuration = fDuration;
		m_damagePercent = pDamagePercent;
		Initialize();
	}
	
	public override void Initialize ()
	{
		// Reduces to damage times percent: 50 with 0.2 gives 50 - 40 = 10.
		m_AffectDamage = m_pTarget.GetAttackDamage() - m_pTarget.GetAttackDamage()*(1f-m_damagePercent);
		base.Initialize();
		
		DoEffect();
	}
}

/*
 * Lowers a target's attack speed by a share of it, through either a bool or a timed constructor.
 */
using UnityEngine;

public class SlowAttack : AttackEffect
{
	public float m_fSlowPercent;
	
	public SlowAttack(BaseUnity pTarget, float fSlowPercent, bool bOnce, BaseUnity pOwner) : base(pTarget, DamageType.SLOW_ATTACK, bOnce, pOwner)
	{
		m_fSlowPercent = fSlowPercent;
		Initialize();
	}
	
	public SlowAttack(BaseUnity pTarget, float fSlowPercent, float fDuration, BaseUnity pOwner) : base(pTarget, DamageType.SLOW_ATTACK, false, pOwner)
	{
		m_fDuration = fDuration;
		m_fSlowPercent = fSlowPercent;
		Initialize();
	}
	
	public override void Initialize ()
	{
		// Equals speed times percent: 1.5 with 0.4 gives 1.5 - 0.9 = 0.6.
		m_AffectAttackSpeed = m_pTarget.GetAttackSpeed() - m_pTarget.GetAttackSpeed()*(1f-m_fSlowPercent);
		base.Initialize();
		
		DoEffect();
	}
}

/*
 * Lowers a target's move speed by a share of it, tagged SLOW, through either a bool or a timed
 * constructor.
 */
using UnityEngine;

public class SlowEffect : AttackEffect
{
	public float m_fSlowPercent;
	
	public SlowEffect(BaseUnity pTarget, float fSlowPercent, bool bOnce, BaseUnity pOwner) : base(pTarget, DamageType.SLOW, bOnce, pOwner)
	{
		m_fSlowPercent = fSlowPercent;
		Initialize();
	}
	
	public SlowEffect(BaseUnity pTarget, float fSlowPercent, float fDuration, BaseUnity pOwner) : base(pTarget, DamageType.SLOW, false, pOwner)
	{
		m_fDuration = fDuration;
		m_fSlowPercent = fSlowPercent;
		Initialize();
	}
	
	public override void Initialize ()
	{
		// Equals speed times percent: 6 with 0.5 gives 6 - 3 = 3.
		m_AffectMoveSpeed = m_pTarget.GetMoveSpeed() - m_pTarget.GetMoveSpeed()*(1f-m_fSlowPercent);
		base.Initialize();
		
		DoEffect();
	}
	
	public override void Destroy ()
	{
		base.Destroy();
	}
}

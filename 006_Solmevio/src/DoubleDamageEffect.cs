/*
 * Multiplies a target's attack damage while active and shows a pooled visual attached to the
 * target, which is released back to its pool on Destroy.
 */
using UnityEngine;

public class DoubleDamageEffect : AttackEffect
{
	public float m_fDamageMultiplier;
		
	private GameObject m_thinkBallon;
	private SpawnPool m_doubleDamageEffectPool;

	public DoubleDamageEffect(BaseUnity pTarget, float pMultiplier, bool pOnce,BaseUnity pOwner) : base(pTarget, DamageType.CRITICAL, pOnce,pOwner)
	{
		m_fDamageMultiplier = pMultiplier;
		
		Initialize();
	}
	
	public override void Initialize ()
	{
		// Set before base.Initialize runs; e.g. damage 20 with multiplier 2 gives 40.
		m_AffectAttackDamage = m_pTarget.GetAttackDamage()*m_fDamageMultiplier;
		base.Initialize();
		
		ActiveEffect(true);
		DoEffect();
	}
	
	public override void DoEffect ()
	{
		base.DoEffect();
	}
	
	public override void Destroy ()
	{
		// Runs before base.Destroy, so the visual is released first.
		ActiveEffect(false);
		
		base.Destroy();
	}
	
	public void ActiveEffect(bool pState)
	{
		if(pState)
		{
			m_thinkBallon = GetDoubleDamageEffectPool().Spawn<Transform>(m_pTarget.GetTransform().position, Quaternion.identity).gameObject;
			m_thinkBallon.transform.parent = m_pTarget.GetTransform();  //follow the emitter
		}
		else if(m_thinkBallon != null)
		{
			// Moved back under the pool before despawning, so it stops following the target.
			m_thinkBallon.transform.parent = GetDoubleDamageEffectPool().transform;
			GetDoubleDamageEffectPool().Despawn(m_thinkBallon);
		}
	}
	
	public SpawnPool GetDoubleDamageEffectPool()
	{
		if(m_doubleDamageEffectPool == null)
		{
			// Looked up by name once, then cached.
			m_doubleDamageEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FuryEffectPool");
		}
		return m_doubleDamageEffectPool;
	}
}

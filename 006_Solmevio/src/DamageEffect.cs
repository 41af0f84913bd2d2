/*
 * Deals damage to a target on a fixed interval for a set duration, spawning a visual prefab 2
 * units above the target on each hit. The first hit lands during construction through Initialize.
 * Later hits come when whatever polls CanBeExecuted calls DoEffect. The visual is replaced on
 * every hit and destroyed along with the effect.
 */
using UnityEngine;

public class DamageEffect : AttackEffect
{
	public float m_fDamage;
	
	public GameObject m_pPrefabDamageEffect;
	public GameObject m_pDamageEffect;

	private float m_fLastDamage;
	
	public float m_fDamageInterval = 1.0f;
	
	public DamageEffect(BaseUnity pTarget, float fDamage, float fDuration, float fInterval, DamageType eType, GameObject pPrefabDamageEffect, BaseUnity pOwner) : base(pTarget, eType, false, pOwner)
	{
		m_fDamage = fDamage;
		m_fDuration = fDuration;
		m_fDamageInterval = fInterval;
		m_pPrefabDamageEffect = pPrefabDamageEffect;
		
		Initialize();
	}
	
	public override void Initialize ()
	{
		base.Initialize();
		
		DoEffect();
	}
	
	public override void DoEffect ()
	{
		base.DoEffect ();
		
		TakeDamage();
	}
	
	public virtual void TakeDamage ()
	{
		m_fLastDamage = Time.time;
		
		if(m_pTarget != null)
			GetOwner().ApplyDamage(m_pTarget, -m_fDamage, m_pTarget.GetTransform().position, m_eDamageType,ATTACK_TYPE.BASIC_ATTACK);
		
		if(m_pDamageEffect != null)
		{
			// The previous visual is removed first, so the effect holds at most one instance.
			MonoBehaviour.Destroy(m_pDamageEffect);
		}
		
		if(m_pPrefabDamageEffect != null && m_pTarget != null)
		{
			m_pDamageEffect = MonoBehaviour.Instantiate(m_pPrefabDamageEffect,m_pTarget.GetTransform().position+new Vector3(0f, 2f, 0f), Quaternion.identity) as GameObject;
		}
	}
	
	public override bool CanBeExecuted ()
	{
		// With interval 1 and the last hit at 10.0, a call at 10.5 returns false and one at 11.2
		// returns true.
		return Time.time-m_fLastDamage > m_fDamageInterval;
	}
	
	public override bool IsOver ()
	{
		return base.CanBeExecuted() && (Time.time - m_fStartTime > m_fDuration);
	}
	
	public override void Destroy ()
	{
		base.Destroy();
		
		if(m_pDamageEffect != null)
		{
			GameObject.Destroy(m_pDamageEffect);
		}
		m_pDamageEffect = null;
	}
}

/*
 * Stuns a unit for a set time with no owner, attaching a pooled stun particle that rides on the
 * unit. The particle is released on the unit's death through the die delegate registered here, or
 * on Destroy.
 */
using UnityEngine;

public class StunEffect : AttackEffect
{
	protected ParticlePoolObject m_pParticle;
	
	public StunEffect(BaseUnity pTarget, float fDuration) : base(pTarget, DamageType.STUN, false, null )
	{
		m_fDuration = fDuration;
		Initialize();
	}
	
	public override void Initialize ()
	{
		base.Initialize();
		
		BaseUnity pUnity = m_pTarget;
		
		SpawnPool pStunEffectPool = DorvenexPools.GetStunEffectPool( pUnity );
		
		// Without a pool or a particle, nothing is attached and no die delegate is set.
		if( pStunEffectPool != null )
		{
			ParticlePoolObject pStunParticle = pStunEffectPool.Spawn<ParticlePoolObject>();
			if( pStunParticle != null )
			{
				// Height comes from the collider's Y radius; e.g. 1.2 places the particle at local
				// (0, 1.2, 0).
				Vector3 vStunEffectOffset = new Vector3(0f, pUnity.GetColliderRadiusY() , 0f);
				
				pStunParticle.GetTransform().parent = pUnity.GetTransform();
				pStunParticle.GetTransform().localPosition = vStunEffectOffset;
                    
				pStunParticle.SetTarget( pUnity );
                      
				m_pParticle = pStunParticle;
				
				pUnity.SetDieDelegate(OnDieUnity);
			}
		}   
	}
	
	public override void Destroy ()
	{
		base.Destroy();
		if(m_pParticle != null)
		{
			// Skipped when OnDieUnity has already despawned the particle.
			m_pParticle.Despawn();
		}
	}
	
	public void OnDieUnity(BaseUnity pUnity)
	{
		if(m_pParticle != null)
		{
			m_pParticle.Despawn();
			m_pParticle = null;
		}
	}
}

/*
 * Attaches a haste particle effect to a target for as long as the power-up lasts, and leaves the
 * rest to the SlowEffect base that it passes its arguments to. Only one instance runs at a time,
 * through a static field. A later instance only resets the running one's start time. FX_Runner
 * despawns the effect and clears the field when the duration has passed or the target dies.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace PowerUpDrop
{
	public class ApplyHaste : SlowEffect
	{
		const string PREFAB_FX_NAME = "FX_Powerup_Haste";
		const float WAIT_TIME = 1.0f;
		
		float m_damagePercent;
		ParticlePoolObject  m_pParticleFX;
		float m_StartTime;
		
		static ApplyHaste m_Current = null;
		#region Properties

		#endregion

		#region Constructor
		public ApplyHaste(BaseUnity pTarget, float pDamagePercent, float fDuration, BaseUnity pOwner):
		base(pTarget, pDamagePercent, fDuration, pOwner)
		{
			// m_Current is shared by all targets, so a second cast, even on another unit, extends
			// the first effect and puts nothing on the new target.
			if(m_Current != null)
				m_Current.m_StartTime = Time.time;
			else
			{
				m_Current = this;
				InitilizeFX();
				CoroutineManager.StartNotManageCoroutine(FX_Runner(fDuration,pTarget));
			}
		}
		#endregion

		#region Methods
		static WaitForSeconds m_Wait = new WaitForSeconds(WAIT_TIME);
		IEnumerator FX_Runner(float duration,BaseUnity pTarget)
		{
			m_StartTime = Time.time;
			// Checked once per second, so the effect can outlast its duration by up to a second.
			while((Time.time - m_StartTime) < duration)
			{
				if(pTarget.IsDead())
				{
					if(m_pParticleFX != null)
					{
						m_pParticleFX.Despawn(false);
						m_pParticleFX = null;
					}
					break;
				}
				yield return m_Wait;
			}
			if( m_pParticleFX  != null)
			{
				m_pParticleFX.Despawn(false);
			}
			m_Current = null;
		}
		
		void InitilizeFX()
		{
			SpawnPool pPoolFx = GetPoolFx();
			if(pPoolFx != null)
			{
				m_pParticleFX = pPoolFx.Spawn<ParticlePoolObject>();
				if(m_pParticleFX != null)
				{
					m_pParticleFX.GetTransform().parent = m_pTarget.gameObject.transform;
					m_pParticleFX.GetTransform().localPosition = Vector3.zero; 
				}	
			}
		}
		
		/// <summary>
		/// The pool name is PREFAB_FX_NAME plus "Pool", and the result is null when the prefab is
		/// missing.
		/// </summary>
		static SpawnPool GetPoolFx()
		{
			string strPoolName = PREFAB_FX_NAME+"Pool";
			SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>(strPoolName);
			
			if(pPool == null)
			{
				GameObject pPrefab = ResourceDefs.GetParticlesPrefab(PREFAB_FX_NAME);
				
				if(pPrefab != null)
				{
					pPool 						= SpawnPool.Create(pPrefab,strPoolName,true,1,4);
					pPool.Start();
				}	
			}
			
			return pPool;		
		}
		#endregion
	}
}

/*
 * Pooled effect component that restarts the effects under its object on despawn. Legacy emitters
 * emit again, NcParticleSystem emit time is set to 1, curve animations are reset and
 * ParticleSystems are cleared. The child component arrays are collected once, at Start or on the
 * first Reset, whichever comes first.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour , IPoolObject
{

	protected ParticleEmitter[] m_vParticleEmitters;

	protected NcParticleSystem[] m_vNcParticleSystems;

	protected NcCurveAnimation[] m_vCurveAnimations;

   protected ParticleSystem[] m_vparticleSystem;
   protected bool m_bAutoScanned;
   protected IPool m_pool;

   protected virtual void Start()
   {
      AutoScanParticle();
   }

   protected virtual void OnDisable()
   {
      
   }
	
   public void OnSpawn()
   {
      
   }

   public void OnDespawn()
   {
      Reset();
   }
   public void OnDespawnIn(float fTime)
   {
      
   }

   public IPool PoolOwner
   {
      get
      {
         return this.m_pool;
      }
      set
      {
         m_pool = value;
      }
   }
   protected void AutoScanParticle()
   {
      if(!m_bAutoScanned)
      {
         ScanParticle();
      }

   }

   /// <summary>
   /// Public so callers can rescan after children change; it overwrites all four arrays and marks
   /// the scan as done.
   /// </summary>
   public void ScanParticle()
   {
      m_bAutoScanned = true;
      m_vParticleEmitters = this.GetComponentsInChildren<ParticleEmitter>();
      m_vNcParticleSystems = this.GetComponentsInChildren<NcParticleSystem>();
      m_vCurveAnimations = this.GetComponentsInChildren<NcCurveAnimation>();
      m_vparticleSystem =  this.GetComponentsInChildren<ParticleSystem>();
   }

   public void Reset()
   {
      // Despawn can happen before Start, so this scan makes sure the arrays exist before the loops
      // read them.
      AutoScanParticle();
      for(int i = 0; i < m_vParticleEmitters.Length; ++i)
      {
         m_vParticleEmitters[i].Emit();
      }

      for(int i = 0; i < m_vNcParticleSystems.Length; ++i)
      {
         m_vNcParticleSystems[i].m_fEmitTime = 1.0f;
      }

      for(int i = 0; i < m_vCurveAnimations.Length; ++i)
      {
         m_vCurveAnimations[i].ResetAnimation();
      }


      if(m_vparticleSystem != null)
      {
         for(int i = 0; i < m_vparticleSystem.Length; ++i)
         {
            m_vparticleSystem[i].Clear();
         }
      }
   }

}

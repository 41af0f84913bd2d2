/*
 * Pooled particle effect that despawns itself after m_lifeTime seconds and can be rescaled at
 * runtime. SetSize scales the start size and start speed of the editor-chosen sizeable systems
 * relative to _editor_m_fBasicSize, using values cached on first use. Despawn, Restart and the
 * lifetime coroutine return the effect to its base size. OnSpawn starts the lifetime coroutine.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class ParticlePoolObject : BaseProjectile
{

   /// <summary>
   /// Seconds before the automatic despawn; 0 or less means OnSpawn and SetLifeTime start no timer.
   /// </summary>
   public float m_lifeTime = 2.0f;
   
   ParticleSystem[] m_particleSystem;
   ParticleEmitter[] m_emitters;

   [HideInInspector]
   [SerializeField]
   public string _editor_m_sSizeAbleFilters;

   [HideInInspector] [SerializeField]protected ParticleSystem[] m_vSizeableParticles;

   [SerializeField][HideInInspector]
   public float _editor_m_fBasicSize;

   protected float[] m_vStartSizeSizeable;
   protected float[] m_vStartSpeed;

   protected void Reset()
   {
   }

   public bool m_forceResetAnimation;

   private Vector3 m_originalScale;
   
   protected float m_fSize = 0;

   List<NcCurveAnimation> m_NCcurves;

   protected override void Awake()
   {
      base.Awake();

      if(m_NCcurves == null)
      {
         m_NCcurves = new List<NcCurveAnimation>(); 
         foreach (NcCurveAnimation c in GetGameObject().GetComponentsInChildren<NcCurveAnimation>())
         {
            m_NCcurves.Add(c);
         }
      }
      for (int i = 0; i < m_NCcurves.Count; ++i)
      {
         m_NCcurves[i].ResetAnimation();
      }

      // Caches start sizes and speeds here, before any SetSize call can change them, so later
      // scaling works from the authored values.
      InitStartSize();

   }

   void Start()
   {
      // Stores the authored scale; Restart and the lifetime coroutine restore it.
      m_originalScale = this.GetTransform().localScale;
      this.GetGameObject();//Need a force awake to refresh values in seam-cut case
      OnSpawn();

   }

   /// <summary>
   /// Restart this pool object.
   /// <para>Ignore the pre-wakeup state in PoolObject.</para> 
   /// </summary>
   public void Restart()
   {
      // Stops a pending lifetime coroutine so the old timer cannot end the restarted run.
      StopAllCoroutines();
      ResetParticles();
      SetSize(GetBaseSize());//Reset the size because the restart put on Spawn. (The size changed at Despawn)
      GetTransform().localScale = m_originalScale;
      this.GetGameObject();//Need a force awake to refresh values in seam-cut case
      m_forceResetAnimation = true;
      OnSpawn();

   }

   public bool IsAlive()
   {
      return gameObject.activeSelf;
   }


   public override GameObject GetGameObject()
   {
      // The first call caches the object, its child ParticleSystems and its legacy emitters.
      // ResetParticles reads m_gameObject directly, so it depends on this having run; Awake
      // reaches it through the curve scan.
      if (!m_gameObject)
      {
         m_gameObject = gameObject;
         m_particleSystem = m_gameObject.GetComponentsInChildren<ParticleSystem>();
         m_emitters = m_gameObject.GetComponentsInChildren<ParticleEmitter>();
      }
      return m_gameObject;
   }

   public override void Despawn(bool bForce = false)
   {
      base.Despawn(bForce);
      this.SetSize(this.GetBaseSize());

   }
   public override void OnSpawn()
   {



      base.OnSpawn();

      InitParticles();
      if (m_lifeTime > 0.0f)
      {
         // Curve animations are reset on spawn only when m_forceResetAnimation is set, which
         // Restart does.
         if(m_forceResetAnimation == true)
         {
            if(m_NCcurves == null)
            {
               m_NCcurves = new List<NcCurveAnimation>(); 
               foreach (NcCurveAnimation c in GetGameObject().GetComponentsInChildren<NcCurveAnimation>())
               {
                  m_NCcurves.Add(c);
               }
            }
            if(m_NCcurves != null)
            {
               for (int i = 0; i < m_NCcurves.Count; ++i)
               {
                  m_NCcurves[i].ResetAnimation();
               }
            }
         }
         StartCoroutine(_Despawn());         
      }
   }
   public override void OnDespawn()
   {
      base.OnDespawn();
      m_pTarget = null;
   }
   IEnumerator _Despawn()
   {
      yield return new WaitForSeconds(m_lifeTime);

      // With a negative m_fDespawnDelay the object is not despawned: particles, size and scale are
      // reset in place and it stays active.
      if (m_fDespawnDelay < 0)
      {
         this.ResetParticles();
         this.SetSize(this.GetBaseSize());//Reset the size because the restart put on Spawn. (The size changed at Despawn)
         GetTransform().localScale = m_originalScale;
         SpawnPool pp = (SpawnPool)PoolOwner;
      }
      else
      {
         Despawn();
      }
   }

   /// <param name="pLifeTime">In seconds</param>
   public void SetLifeTime(float pLifeTime)
   {
      // Stops every coroutine on this component, including a running lifetime timer, then starts a
      // new one only if the object is active and the new lifetime is positive.
      StopAllCoroutines();
      m_lifeTime = pLifeTime;
      if (gameObject.activeSelf && m_lifeTime > 0.0f)
      {
         StartCoroutine(_Despawn());
      }
   }

   public void ResetParticles()
   {
      if(m_particleSystem == null)
      {
         m_particleSystem = m_gameObject.GetComponentsInChildren<ParticleSystem>();
      }
      if(m_emitters == null)
      {
         m_emitters = m_gameObject.GetComponentsInChildren<ParticleEmitter>();
      }
						
      if (m_particleSystem != null)
      {
         for (int i = 0; i < m_particleSystem.Length; ++i)
         {
            m_particleSystem[i].Clear();
         }
      }

      if (m_emitters != null)
      {
         for (int i = 0; i < m_emitters.Length; ++i)
         {
            if(m_emitters[i] != null)
            {
               
            
               m_emitters[i].ClearParticles();
            }
         }
      }
   }

   protected void InitStartSize()
   {
      
      if(m_vStartSizeSizeable == null)
      {
         m_vStartSizeSizeable = new float[GetSizeableParticles().Length];
         m_vStartSpeed = new float[GetSizeableParticles().Length];
         for(int i = 0; i<m_vStartSizeSizeable.Length; ++i)
         {

            ParticleSystem particle = GetSizeableParticles()[i]; 
            if(particle != null)
            {
               m_vStartSizeSizeable[i] = particle.startSize;
               m_vStartSpeed[i] = particle.startSpeed;
            }
         }
      }
   }

   /// <summary>
   /// Example: base size 2, cached startSize 0.5 and startSpeed 4; SetSize(3) gives a factor of
   /// 1.5, so startSize becomes 0.75 and startSpeed 6.
   /// </summary>
   public void SetSize(float fSize)
   {
      InitStartSize();
      
      float fFactor = (fSize/GetBaseSize());
      m_fSize = fSize;
      ParticleSystem[] particles = GetSizeableParticles(); 
      for(int i = 0; i<particles.Length; ++i)
      {
         ParticleSystem particle = particles[i]; 
         if(particle != null)
         {
            float newStartSize = m_vStartSizeSizeable[i] * fFactor;
            particle.startSize = newStartSize;
            
            float newSpeed = m_vStartSpeed[i] * fFactor;
            particle.startSpeed = newSpeed;
         }
      }
   }

   public float GetSize()
   {
      return m_fSize;
   }

   public float GetBaseSize()
   {
      // An unset editor size of 0 counts as 1, which keeps the division in SetSize finite.
      if(_editor_m_fBasicSize == 0.0f)
      {
         return 1.0f;
      }
      return _editor_m_fBasicSize;
   }

   public ParticleSystem[] GetSizeableParticles()
   {
      return m_vSizeableParticles;
   }

   protected BaseUnity m_pTarget;

   public void SetTarget(BaseUnity pTarget)
   {
      m_pTarget = pTarget;
   }
   public BaseUnity GetTarget()
   {
      return m_pTarget;
   }
}

/*
 * Debug helper that collects its child ParticleSystems and legacy emitters at Start. Each time W
 * is pressed, it clears and replays every ParticleSystem and clears the emitters' particles.
 */
using UnityEngine;

public class ParticleTest : BaseMonoBehaviour
{
   ParticleSystem[] m_particlesSystem;
   ParticleEmitter[] m_emitters;

   void Start()
   {
      m_particlesSystem = GetGameObject().GetComponentsInChildren<ParticleSystem>();
      m_emitters = GetGameObject().GetComponentsInChildren<ParticleEmitter>();
   }

   void Update()
   {
      if (Input.GetKeyDown(KeyCode.W))
      {
         for (int i = 0; i < m_particlesSystem.Length; ++i )
         {
            m_particlesSystem[i].Clear();
            m_particlesSystem[i].Play();
            }
         for (int i = 0; i < m_emitters.Length; ++i)
         {
            m_emitters[i].ClearParticles();
         }
      }
   }
}

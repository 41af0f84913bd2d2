// Stand-in for the Unity engine (UnityEngine): particle systems and the older particle emitter. Nothing is
// emitted or drawn: a system is "playing" for its duration (or until stopped when it loops).
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		private bool m_bPlaying;
		private float m_fStartTime;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;

		/// <summary>
		/// Seconds since Play (game time), up to the duration.
		/// </summary>
		public float time
		{
			get { return m_bPlaying ? Math.Min(Time.time - m_fStartTime, duration) : 0f; }
			set { m_fStartTime = Time.time - value; }
		}

		public bool isPlaying { get { return m_bPlaying && (loop || Time.time - m_fStartTime < duration); } }

		public void Play() { Play(true); }

		public void Play(bool bWithChildren)
		{
			m_bPlaying = true;
			m_fStartTime = Time.time;
			if (bWithChildren) ForChildren(p => p.Play(false));
		}

		public void Stop() { Stop(true); }

		public void Stop(bool bWithChildren)
		{
			m_bPlaying = false;
			if (bWithChildren) ForChildren(p => p.Stop(false));
		}

		public void Pause() { Pause(true); }
		public void Pause(bool bWithChildren) { Stop(bWithChildren); }

		public void Clear() { Clear(true); }
		public void Clear(bool bWithChildren) { }

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool bWithChildren)
		{
			if (isPlaying) return true;
			if (!bWithChildren) return false;
			foreach (ParticleSystem pChild in GetComponentsInChildren<ParticleSystem>())
				if (pChild != this && pChild.isPlaying) return true;
			return false;
		}

		public void Simulate(float t) { Simulate(t, true, true); }
		public void Simulate(float t, bool bWithChildren) { Simulate(t, bWithChildren, true); }

		/// <summary>
		/// Fast-forwards by t seconds (restarting first when bRestart).
		/// </summary>
		public void Simulate(float t, bool bWithChildren, bool bRestart)
		{
			if (bRestart || !m_bPlaying) m_fStartTime = Time.time;
			m_bPlaying = true;
			m_fStartTime -= t;
			if (bWithChildren) ForChildren(p => p.Simulate(t, false, bRestart));
		}

		public void Emit(int iCount) { }

		private void ForChildren(Action<ParticleSystem> pAction)
		{
			foreach (ParticleSystem pChild in GetComponentsInChildren<ParticleSystem>(true))
				if (pChild != this) pAction(pChild);
		}
	}

	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
		public bool enabled { get; set; } = true;

		public void Emit() { }
		public void Emit(int iCount) { }
		public void ClearParticles() { }
	}
}

// Stand-in for the Unity engine (UnityEngine): legacy Animation with its states and clips. Nothing is animated:
// playing a clip marks it playing for the clip's length (game time, times the state's speed).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4,
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2,
	}

	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1,
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
	}

	/// <summary>
	/// An event placed on a clip; it carries the values given to the called method.
	/// </summary>
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string stringParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
	}

	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference pReference) { return pReference != null; }
	}

	/// <summary>
	/// The playing state of one clip of an Animation; its time runs from when it was started.
	/// </summary>
	public sealed class AnimationState : TrackedReference
	{
		private bool m_bEnabled;
		private float m_fStartTime;
		private float m_fSpeed = 1f;

		internal AnimationState(string sName, AnimationClip pClip)
		{
			name = sName;
			clip = pClip;
		}

		public string name { get; set; }
		public AnimationClip clip { get; private set; }
		public float length { get { return clip == null ? 0f : clip.length; } }
		public float weight { get; set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }

		public float speed
		{
			get { return m_fSpeed; }
			set
			{
				float fTime = time;
				m_fSpeed = value;
				time = fTime;
			}
		}

		public float time
		{
			get { return (Time.time - m_fStartTime) * m_fSpeed; }
			set { m_fStartTime = m_fSpeed == 0f ? Time.time : Time.time - value / m_fSpeed; }
		}

		/// <summary>
		/// Playing while enabled and not past the clip's length.
		/// </summary>
		public bool enabled
		{
			get
			{
				if (!m_bEnabled) return false;
				float fTime = time;
				if (fTime < 0f) return true;
				return Math.Abs(fTime) < length;
			}
			set { m_bEnabled = value; }
		}

		internal bool IsStarted { get { return m_bEnabled && time >= 0f; } }

		/// <summary>
		/// Game time when the state ends.
		/// </summary>
		internal float EndTime { get { return m_fSpeed == 0f ? Time.time : m_fStartTime + length / Math.Abs(m_fSpeed); } }

		internal void StartAt(float fGameTime)
		{
			m_fStartTime = fGameTime;
			m_bEnabled = true;
			weight = 1f;
		}

		public void AddMixingTransform(Transform pMix) { }
		public void AddMixingTransform(Transform pMix, bool bRecursive) { }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		private List<AnimationState> m_vStates = new List<AnimationState>();

		public bool playAutomatically { get; set; } = true;
		public AnimationClip clip { get; set; }

		internal override void AfterShallowCopy()
		{
			List<AnimationState> vStates = new List<AnimationState>();
			foreach (AnimationState pState in m_vStates) vStates.Add(new AnimationState(pState.name, pState.clip));
			m_vStates = vStates;
		}

		#region Clips

		public AnimationState this[string sName] { get { return Find(sName); } }

		public AnimationClip GetClip(string sName)
		{
			AnimationState pState = Find(sName);
			return pState == null ? null : pState.clip;
		}

		private AnimationState Find(string sName)
		{
			foreach (AnimationState pState in m_vStates)
				if (pState.name == sName) return pState;
			return null;
		}

		public IEnumerator GetEnumerator() { return m_vStates.ToArray().GetEnumerator(); }

		#endregion

		#region Playing

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState pState in m_vStates)
					if (pState.enabled) return true;
				return false;
			}
		}

		public bool IsPlaying(string sName)
		{
			AnimationState pState = Find(sName);
			return pState != null && pState.IsStarted && pState.enabled;
		}

		public bool Play() { return clip != null && Play(clip.name, PlayMode.StopSameLayer); }
		public bool Play(string sName) { return Play(sName, PlayMode.StopSameLayer); }

		/// <summary>
		/// Starts the clip from its beginning, stopping the others of its layer (or all).
		/// </summary>
		public bool Play(string sName, PlayMode eMode)
		{
			AnimationState pState = Find(sName);
			if (pState == null)
			{
				Debug.LogWarning("The animation state " + sName + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState pOther in m_vStates)
				if (pOther != pState && (eMode == PlayMode.StopAll || pOther.layer == pState.layer)) pOther.enabled = false;
			pState.StartAt(Time.time);
			return true;
		}

		public void CrossFade(string sName) { Play(sName); }
		public void CrossFade(string sName, float fFadeLength) { Play(sName); }
		public void CrossFade(string sName, float fFadeLength, PlayMode eMode) { Play(sName, eMode); }

		public void Blend(string sName) { Blend(sName, 1f, 0.3f); }
		public void Blend(string sName, float fTargetWeight) { Blend(sName, fTargetWeight, 0.3f); }

		public void Blend(string sName, float fTargetWeight, float fFadeLength)
		{
			AnimationState pState = Find(sName);
			if (pState == null) return;
			if (!pState.enabled) pState.StartAt(Time.time);
			pState.weight = fTargetWeight;
		}

		public AnimationState PlayQueued(string sName) { return PlayQueued(sName, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string sName, QueueMode eQueue) { return PlayQueued(sName, eQueue, PlayMode.StopSameLayer); }

		/// <summary>
		/// Plays the clip after the playing ones have ended (or now), as a copy of its state.
		/// </summary>
		public AnimationState PlayQueued(string sName, QueueMode eQueue, PlayMode eMode)
		{
			AnimationState pSource = Find(sName);
			if (pSource == null)
			{
				Debug.LogWarning("The animation state " + sName + " could not be played because it couldn't be found!");
				return null;
			}
			float fStart = Time.time;
			if (eQueue == QueueMode.CompleteOthers)
			{
				foreach (AnimationState pOther in m_vStates)
					if (pOther.enabled && (eMode == PlayMode.StopAll || pOther.layer == pSource.layer)) fStart = Math.Max(fStart, pOther.EndTime);
			}
			AnimationState pQueued = new AnimationState(sName, pSource.clip);
			pQueued.layer = pSource.layer;
			pQueued.StartAt(fStart);
			m_vStates.RemoveAll(s => s.name == sName && s != pSource && !s.enabled);
			m_vStates.Add(pQueued);
			return pQueued;
		}

		public AnimationState CrossFadeQueued(string sName) { return PlayQueued(sName); }
		public AnimationState CrossFadeQueued(string sName, float fFadeLength) { return PlayQueued(sName); }
		public AnimationState CrossFadeQueued(string sName, float fFadeLength, QueueMode eQueue) { return PlayQueued(sName, eQueue); }
		public AnimationState CrossFadeQueued(string sName, float fFadeLength, QueueMode eQueue, PlayMode eMode) { return PlayQueued(sName, eQueue, eMode); }

		public void Stop()
		{
			foreach (AnimationState pState in m_vStates) pState.enabled = false;
		}

		public void Stop(string sName)
		{
			foreach (AnimationState pState in m_vStates)
				if (pState.name == sName) pState.enabled = false;
		}

		public void Rewind()
		{
			foreach (AnimationState pState in m_vStates) pState.time = 0f;
		}

		public void Rewind(string sName)
		{
			AnimationState pState = Find(sName);
			if (pState != null) pState.time = 0f;
		}

		public void Sample() { }

		#endregion
	}
}

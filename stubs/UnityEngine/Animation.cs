// Stand-in for the Unity engine (UnityEngine): legacy Animation with its states and clips. Nothing is animated:
// playing a clip marks it playing for the clip's length (game time, times the state's speed), and the events
// placed on the clip are sent, as the clip's time passes them, to the scripts of the animated object.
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
		private readonly List<AnimationEvent> m_vEvents = new List<AnimationEvent>();

		public float length { get; set; }

		public AnimationEvent[] events
		{
			get { return m_vEvents.ToArray(); }
			set { m_vEvents.Clear(); m_vEvents.AddRange(value); }
		}

		public void AddEvent(AnimationEvent pEvent) { m_vEvents.Add(pEvent); }
	}

	/// <summary>
	/// An event placed on a clip: the method it calls at its time, and the values given to it.
	/// </summary>
	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public int intParameter { get; set; }
		public float floatParameter { get; set; }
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
			m_fEventsDoneTime = -1f;
		}

		/// <summary>
		/// The clip time up to which the clip's events were sent.
		/// </summary>
		private float m_fEventsDoneTime = -1f;

		/// <summary>
		/// The clip's events whose time the state passed since the last call, in time order; false
		/// once the state has stopped or run its length with all its events sent.
		/// </summary>
		internal bool TakeDueEvents(List<AnimationEvent> vDue)
		{
			if (!m_bEnabled || clip == null) return false;
			float fTime = time;
			if (fTime < 0f) return true;
			float fUpTo = Math.Min(fTime, length);
			List<AnimationEvent> vEvents = new List<AnimationEvent>(clip.events);
			vEvents.Sort((a, b) => a.time.CompareTo(b.time));
			foreach (AnimationEvent pEvent in vEvents)
				if (pEvent.time > m_fEventsDoneTime && pEvent.time <= fUpTo) vDue.Add(pEvent);
			m_fEventsDoneTime = fUpTo;
			return fTime < length;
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
			m_vWatchedStates = new List<AnimationState>();
		}

		#region Clips

		public void AddClip(AnimationClip pClip, string sNewName)
		{
			m_vStates.RemoveAll(s => s.name == sNewName);
			m_vStates.Add(new AnimationState(sNewName, pClip));
		}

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
			WatchEvents(pState);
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
			if (!pState.enabled)
			{
				pState.StartAt(Time.time);
				WatchEvents(pState);
			}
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
			WatchEvents(pQueued);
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

		#region Events

		private static readonly List<Animation> s_vWatched = new List<Animation>();
		private List<AnimationState> m_vWatchedStates = new List<AnimationState>();

		private void WatchEvents(AnimationState pState)
		{
			if (pState.clip == null || pState.clip.events.Length == 0) return;
			if (!m_vWatchedStates.Contains(pState)) m_vWatchedStates.Add(pState);
			if (!s_vWatched.Contains(this)) s_vWatched.Add(this);
		}

		/// <summary>
		/// Run by the frame loop after Update: each playing clip's events that its time passed are sent
		/// to the scripts of the animated object (the method's parameter, if any, takes the event's int,
		/// float, string, object or the event itself).
		/// </summary>
		internal static void SendEvents()
		{
			foreach (Animation pAnimation in s_vWatched.ToArray())
			{
				if (IsNull(pAnimation) || !pAnimation.gameObject.activeInHierarchy)
				{
					s_vWatched.Remove(pAnimation);
					continue;
				}
				List<AnimationEvent> vDue = new List<AnimationEvent>();
				foreach (AnimationState pState in pAnimation.m_vWatchedStates.ToArray())
				{
					if (!pState.TakeDueEvents(vDue)) pAnimation.m_vWatchedStates.Remove(pState);
				}
				if (pAnimation.m_vWatchedStates.Count == 0) s_vWatched.Remove(pAnimation);
				foreach (AnimationEvent pEvent in vDue)
					SendEvent(pAnimation.gameObject, pEvent);
			}
		}

		internal static void ClearEvents() { s_vWatched.Clear(); }

		private static void SendEvent(GameObject pObject, AnimationEvent pEvent)
		{
			foreach (Component pComponent in pObject.GetComponents<MonoBehaviour>())
			{
				MonoBehaviour pScript = (MonoBehaviour)pComponent;
				for (Type t = pScript.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					System.Reflection.MethodInfo pMethod = null;
					foreach (System.Reflection.MethodInfo pCandidate in t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
						if (pCandidate.Name == pEvent.functionName && pCandidate.GetParameters().Length <= 1) { pMethod = pCandidate; break; }
					if (pMethod == null) continue;
					object pArgument = null;
					if (pMethod.GetParameters().Length == 1)
					{
						Type parameterType = pMethod.GetParameters()[0].ParameterType;
						if (parameterType == typeof(int)) pArgument = pEvent.intParameter;
						else if (parameterType == typeof(float)) pArgument = pEvent.floatParameter;
						else if (parameterType == typeof(string)) pArgument = pEvent.stringParameter;
						else if (parameterType == typeof(AnimationEvent)) pArgument = pEvent;
						else pArgument = pEvent.objectReferenceParameter;
					}
					EnginePlayer.Invoke(pScript, pMethod, pArgument);
					break;
				}
			}
		}

		#endregion
	}
}

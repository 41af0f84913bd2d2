// Stand-in for the Unity engine (UnityEngine): MonoBehaviour (the base of the game's scripts) with coroutines
// and Invoke timers, and the objects a coroutine may yield. The frame loop that drives them is EnginePlayer.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	/// <summary>
	/// Resumes the coroutine after that many seconds of game time (Time.timeScale applies).
	/// </summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_fSeconds;

		public WaitForSeconds(float fSeconds) { m_fSeconds = fSeconds; }
	}

	/// <summary>
	/// Resumes the coroutine after the next FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>
	/// Resumes the coroutine at the end of the frame.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// A running coroutine. Yielding it waits until it has finished.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_pOwner;
		internal IEnumerator m_pRoutine;
		internal string m_sMethodName;
		internal readonly System.Collections.Generic.Stack<IEnumerator> m_vStack = new System.Collections.Generic.Stack<IEnumerator>();
		internal object m_pWaitingFor;
		internal float m_fResumeTime;
		internal int m_iYieldFrame;
		internal bool m_bFinished;

		internal Coroutine() { }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_bAwoken;
		internal bool m_bStarted;



		#region Coroutines

		/// <summary>
		/// Runs the routine at once up to its first yield, then on from the frame loop.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EnginePlayer.StartCoroutine(this, routine, null);
		}

		/// <summary>
		/// Starts the named method (of any visibility, with no argument or one) as a coroutine; such a
		/// coroutine can be stopped by name.
		/// </summary>
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo pMethod = EnginePlayer.FindMethod(GetType(), methodName, value);
			if (pMethod == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object pResult = EnginePlayer.Invoke(this, pMethod, value);
			IEnumerator pRoutine = pResult as IEnumerator;
			if (pRoutine == null) return null;
			return EnginePlayer.StartCoroutine(this, pRoutine, methodName);
		}


		public void StopCoroutine(string methodName) { EnginePlayer.StopCoroutines(this, methodName, null, null); }
		public void StopCoroutine(IEnumerator routine) { EnginePlayer.StopCoroutines(this, null, routine, null); }
		public void StopCoroutine(Coroutine routine) { EnginePlayer.StopCoroutines(this, null, null, routine); }
		public void StopAllCoroutines() { EnginePlayer.StopAllCoroutines(this); }

		#endregion

		#region Invoke

		public void Invoke(string methodName, float time) { EnginePlayer.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EnginePlayer.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { EnginePlayer.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { EnginePlayer.CancelInvoke(this, methodName); }

		#endregion
	}
}

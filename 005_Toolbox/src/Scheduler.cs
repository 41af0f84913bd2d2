using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs commands later, on the engine loop's time. A hidden object that survives level loads
/// owns the queue: a command with no delay runs in its next Update, before the coroutine that
/// waits a frame for it resumes; each frame, once the scripts' Updates ran (as a waiting coroutine
/// resumes), its LateUpdate runs, in order, every other command whose time has come. A command
/// never runs in the frame it was queued in.
/// A managed command has a name; while one with that name waits, another with the same name is
/// not queued.
/// </summary>
public class Scheduler : MonoBehaviour
{
	#region ScheduleInfo

	/// <summary>
	/// One queued command.
	/// </summary>
	public class ScheduleInfo
	{
		internal string							m_sName;
		internal CommonDefs.SimpleCommand		m_pCommand;
		internal float							m_fTime;
		internal int							m_iFrame;
		internal bool							m_bNoDelay;
		internal long							m_lOrder;
		internal bool							m_bCancelled;

		/// <summary>
		/// Removes the command from the queue; it never runs.
		/// </summary>
		public void Cancel()
		{
			if (m_bCancelled)
				return;

			m_bCancelled = true;
			if (m_pInstance != null)
				m_pInstance.RemoveInfo(this);
		}

		/// <summary>
		/// Delays the command by fTime seconds.
		/// </summary>
		public void AddWaitTime(float fTime)
		{
			m_fTime += fTime;
		}

		/// <summary>
		/// Seconds left until the command runs, never below zero.
		/// </summary>
		public float GetRemainingTime()
		{
			return Mathf.Max(0f, m_fTime - Time.time);
		}
	}

	#endregion

	#region Fields

	protected static Scheduler					m_pInstance;
	protected static long						m_lNextOrder;

	protected List<ScheduleInfo>				m_vCommands	= new List<ScheduleInfo>();
	protected Dictionary<string, ScheduleInfo>	m_dManaged	= new Dictionary<string, ScheduleInfo>();

	#endregion

	#region Instance

	protected static Scheduler GetInstance()
	{
		if (m_pInstance == null)
		{
			GameObject pObject = new GameObject("Scheduler");
			DontDestroyOnLoad(pObject);
			m_pInstance = pObject.AddComponent<Scheduler>();
		}
		return m_pInstance;
	}

	protected void OnDestroy()
	{
		if (m_pInstance == this)
			m_pInstance = null;
	}

	#endregion

	#region Public API

	/// <summary>
	/// Runs pCommand after fDelay seconds; with no delay, on the next update.
	/// </summary>
	public static void Execute(CommonDefs.SimpleCommand pCommand, float fDelay = 0f)
	{
		GetInstance().Add(null, pCommand, fDelay);
	}

	/// <summary>
	/// Runs pCommand once pWait has passed; a null pWait means the next frame.
	/// </summary>
	public static void Execute(CommonDefs.SimpleCommand pCommand, YieldInstruction pWait)
	{
		if (pWait == null)
		{
			GetInstance().Add(null, pCommand, 0f);
			return;
		}
		GetInstance().StartCoroutine(GetInstance().WaitAndRun(pWait, pCommand));
	}

	/// <summary>
	/// Runs a coroutine on the scheduler's object.
	/// </summary>
	public static void Execute(IEnumerator pRoutine)
	{
		GetInstance().StartCoroutine(pRoutine);
	}

	/// <summary>
	/// Runs pCommand after fDelay seconds under the name sName. While a command of that name is
	/// waiting, the call queues nothing and returns the waiting one.
	/// </summary>
	public static ScheduleInfo ManagedExecute(string sName, CommonDefs.SimpleCommand pCommand, float fDelay = 0f)
	{
		Scheduler pScheduler = GetInstance();
		ScheduleInfo pInfo;
		if (pScheduler.m_dManaged.TryGetValue(sName, out pInfo))
			return pInfo;

		return pScheduler.Add(sName, pCommand, fDelay);
	}

	/// <summary>
	/// Cancels the waiting command named sName, if any.
	/// </summary>
	public static void CancelManagedCommand(string sName)
	{
		if (m_pInstance == null)
			return;

		ScheduleInfo pInfo;
		if (m_pInstance.m_dManaged.TryGetValue(sName, out pInfo))
			pInfo.Cancel();
	}

	/// <summary>
	/// Activates or deactivates pObject after fDelay seconds.
	/// </summary>
	public static void ActiveObject(GameObject pObject, bool bActive, float fDelay = 0f)
	{
		Execute(delegate()
		{
			if (pObject != null)
				pObject.SetActive(bActive);
		}, fDelay);
	}

	/// <summary>
	/// Sets pObject's local scale to vScale after fDelay seconds.
	/// </summary>
	public static void ScaleObject(GameObject pObject, Vector3 vScale, float fDelay)
	{
		Execute(delegate()
		{
			if (pObject != null)
				pObject.transform.localScale = vScale;
		}, fDelay);
	}

	/// <summary>
	/// Drops the waiting commands of objects that are gone (a closed scene's), the ones of the live
	/// objects still run (a building just loaded still sets its colliders up). With bClearManaged
	/// every waiting command is dropped.
	/// </summary>
	public static void Clear(bool bClearManaged)
	{
		if (m_pInstance == null)
			return;

		List<ScheduleInfo> vCommands = new List<ScheduleInfo>(m_pInstance.m_vCommands);
		foreach (ScheduleInfo pInfo in vCommands)
		{
			UnityEngine.Object pOwner = pInfo.m_pCommand == null ? null : pInfo.m_pCommand.Target as UnityEngine.Object;
			if (bClearManaged || (pOwner is object && pOwner == null))
				pInfo.Cancel();
		}
	}

	#endregion

	#region Queue

	protected ScheduleInfo Add(string sName, CommonDefs.SimpleCommand pCommand, float fDelay)
	{
		ScheduleInfo pInfo = new ScheduleInfo();
		pInfo.m_sName		= sName;
		pInfo.m_pCommand	= pCommand;
		pInfo.m_fTime		= Time.time + fDelay;
		pInfo.m_iFrame		= Time.frameCount + 1;
		pInfo.m_bNoDelay	= fDelay <= 0f;
		pInfo.m_lOrder		= m_lNextOrder++;

		m_vCommands.Add(pInfo);
		if (sName != null)
			m_dManaged[sName] = pInfo;

		return pInfo;
	}

	protected void RemoveInfo(ScheduleInfo pInfo)
	{
		m_vCommands.Remove(pInfo);

		ScheduleInfo pManaged;
		if (pInfo.m_sName != null && m_dManaged.TryGetValue(pInfo.m_sName, out pManaged) && pManaged == pInfo)
			m_dManaged.Remove(pInfo.m_sName);
	}

	protected IEnumerator WaitAndRun(YieldInstruction pWait, CommonDefs.SimpleCommand pCommand)
	{
		yield return pWait;
		pCommand();
	}

	/// <summary>
	/// Runs, on the next update, the due commands that were queued with no delay.
	/// </summary>
	protected void Update()
	{
		RunDue(true);
	}

	/// <summary>
	/// Runs every due command once the scripts' Updates ran, as a waiting coroutine resumes.
	/// </summary>
	protected void LateUpdate()
	{
		RunDue(false);
	}

	/// <summary>
	/// Runs the due commands (with bNoDelayOnly, those queued with no delay), earliest time first;
	/// commands due at the same time run in the order they were queued. A command queued in this
	/// frame, also while this runs, waits for the next frame.
	/// </summary>
	protected void RunDue(bool bNoDelayOnly)
	{
		float fNow = Time.time;
		int iFrame = Time.frameCount;

		List<ScheduleInfo> vDue = new List<ScheduleInfo>();
		foreach (ScheduleInfo pInfo in m_vCommands)
		{
			if (pInfo.m_fTime <= fNow && pInfo.m_iFrame <= iFrame && (pInfo.m_bNoDelay || !bNoDelayOnly))
				vDue.Add(pInfo);
		}
		if (vDue.Count == 0)
			return;

		vDue.Sort(delegate(ScheduleInfo a, ScheduleInfo b)
		{
			int iCompare = a.m_fTime.CompareTo(b.m_fTime);
			return iCompare != 0 ? iCompare : a.m_lOrder.CompareTo(b.m_lOrder);
		});

		foreach (ScheduleInfo pInfo in vDue)
		{
			if (pInfo.m_bCancelled)
				continue;

			pInfo.m_bCancelled = true;
			RemoveInfo(pInfo);
			if (pInfo.m_pCommand != null)
				pInfo.m_pCommand();
		}
	}

	#endregion
}

/*
 * Runs named one-shot countdowns: each timer is a generated GameObject whose TimeoutObj coroutine
 * ticks in half-second steps and then calls back either with no argument or with its own label. A
 * static dictionary keyed by label is the only registry, so a label can belong to just one live
 * timer, and a stale entry whose object was destroyed is purged before that check. On expiry the
 * coroutine unregisters and destroys its own object before invoking the callback. StopTimeout and
 * StopAllTimeout halt the coroutine first, so a cancelled timer never calls back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Renrenor.Timeout;

public class TimeoutManager
{
    /// <summary>
    /// Shared by every call and never reset; a value can compare equal to null once Unity destroys
    /// its object, which IsLabelTaken and RemoveTimeoutObject both handle.
    /// </summary>
    static private Dictionary<string, TimeoutObj> m_TimerList = new Dictionary<string, TimeoutObj>();
    /// <summary>
    /// Returns false and leaves the existing timer untouched when the label is in use; otherwise
    /// the countdown is already running by the time the entry is registered.
    /// </summary>
    public static bool CreateTimeout(string sLabel, float fTime, CommonDefs.SimpleCommand delOnTimeout, bool bShowLoadScreen = false)
    {
        if (!IsLabelTaken(sLabel))
        {
            GameObject pObject = new GameObject("TimeoutObject (Generated)");

            TimeoutObj pTimeoutObj = pObject.AddComponent<TimeoutObj>() as TimeoutObj;

            pTimeoutObj.StartTimeout(fTime, sLabel, delOnTimeout, bShowLoadScreen);

            m_TimerList.Add(sLabel, pTimeoutObj);

            return true;
        }
        return false;
    }
    /// <summary>
    /// Same flow as the overload above, but the callback receives the label, so one handler can
    /// serve several timers.
    /// </summary>
    public static bool CreateTimeout(string sLabel, float fTime, CommonDefs.StringParameterCommand delOnTimeout, bool bShowLoadScreen = false)
    {
        if (!IsLabelTaken(sLabel))
        {
            GameObject pObject = new GameObject("TimeoutObject (Generated)");

            TimeoutObj pTimeoutObj = pObject.AddComponent<TimeoutObj>() as TimeoutObj;
            pTimeoutObj.StartTimeout(fTime, sLabel, delOnTimeout, bShowLoadScreen);

            m_TimerList.Add(sLabel, pTimeoutObj);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Whether a live timer holds the label; an entry whose object was destroyed is dropped first.
    /// </summary>
    static bool IsLabelTaken(string sLabel)
    {
        if (m_TimerList.ContainsKey(sLabel) && m_TimerList[sLabel] == null)
        {
            RemoveTimeoutObject(sLabel);
        }
        return m_TimerList.ContainsKey(sLabel);
    }

	/// <summary>
	/// Cancels the coroutine before removal so the callback cannot run; unknown labels are ignored.
	/// </summary>
	public static void StopTimeout(string sLabel)
	{
		if (m_TimerList.ContainsKey(sLabel))
		{
			if (m_TimerList[sLabel] != null)
			{
				m_TimerList[sLabel].StopTimeout();
			}
			// Removal happens even when the TimeoutObj is already destroyed.
			RemoveTimeoutObject(sLabel);
		}
	}
	
	public static void RemoveTimeoutObject(string sLabel)
	{
		if (m_TimerList == null)
		{
			return;
		}
		
		if (m_TimerList.ContainsKey(sLabel))
		{
			if (m_TimerList[sLabel] != null)
			{
				// The GameObject is read before the entry is removed; Destroy takes effect at the
				// end of the frame, so an expiring coroutine that calls this still finishes its
				// current step.
				GameObject pObject = m_TimerList[sLabel].gameObject;
				m_TimerList.Remove(sLabel);
				if (pObject != null)
				{
					UnityEngine.Object.Destroy(pObject);
				}
			}
			else
			{
				m_TimerList.Remove(sLabel);
			}
		}
	}
	
	public static void StopAllTimeout()
	{
		foreach (TimeoutObj pObject in m_TimerList.Values)
		{
			if (pObject != null)
			{
				pObject.StopTimeout();
				UnityEngine.Object.Destroy(pObject.gameObject);
			}
		}
		
		// Cleared after the loop because removing entries inside the foreach would invalidate the
		// enumerator.
		m_TimerList.Clear();
	}
}

namespace Renrenor.Timeout
{
    class TimeoutObj : MonoBehaviour
    {
        private string m_sName;

        private CommonDefs.SimpleCommand m_delOnTimeout;
        private CommonDefs.StringParameterCommand m_delStringTimeout;

        private float m_fTime;
        private float m_fElapsedTime;

        private bool m_bRunning = false;
        private bool m_bShowLoadScreen = false;
        /// <summary>
        /// Elapsed seconds at which the loading screen appears, read from the server definitions
        /// when the timer starts.
        /// </summary>
        private float m_fLagTolerance;


        public void StartTimeout(float fTime, string sName, CommonDefs.SimpleCommand delOnTimeout, bool bShowLoadScreen = false)
        {
            m_sName = sName;
            m_delOnTimeout = delOnTimeout;
            m_fTime = fTime;
            m_fElapsedTime = 0;
            m_bShowLoadScreen = bShowLoadScreen;
            m_fLagTolerance = WebServiceHandler.GetInstance().m_ServerDefs.GetLagTolerance();
            // Started by name so that StopCoroutine with the same string can stop it.
            StartCoroutine("TimeoutTimer");
        }

        public void StartTimeout(float fTime, string sName, CommonDefs.StringParameterCommand delOnTimeout, bool bShowLoadScreen = false)
        {
            m_sName = sName;
            m_delStringTimeout = delOnTimeout;
            m_fTime = fTime;
            m_bShowLoadScreen = bShowLoadScreen;
            m_fLagTolerance = WebServiceHandler.GetInstance().m_ServerDefs.GetLagTolerance();
            StartCoroutine("TimeoutTimer");
        }

		public void StopTimeout()
		{
			m_delOnTimeout = null;

			StopCoroutine("TimeoutTimer");
		}
		
		IEnumerator TimeoutTimer()
		{
			while(m_fTime > 0)
			{
				yield return new WaitForSeconds(0.5f);
				
				// Example: fTime 1.2 becomes 0.7, 0.2, then -0.3, so the callback fires after 1.5
				// s; durations round up to the next half second.
				m_fTime -= 0.5f;
                m_fElapsedTime += 0.5f;

                // Exact float equality, so with elapsed time in 0.5 steps the screen can only
                // appear when the tolerance is itself a multiple of 0.5.
                if (m_bShowLoadScreen && m_fElapsedTime == m_fLagTolerance)
                {
					LoadingScreen.ShowLoading(Lokaki.GetText(133), LoadingScreen.INPUT_MODE.BlockAll, null);
                }

				if (m_fTime <= 0)
				{	
					// Unregistering before the callbacks frees the label, so a callback may create
					// a new timeout with the same name.
					TimeoutManager.RemoveTimeoutObject(m_sName);
					Debug.Log("m: " + m_sName);
                    
					if (m_delOnTimeout != null)
					{
						m_delOnTimeout();
						// Cleared after the call so each timer fires at most once.
						m_delOnTimeout = null;
					}

					if (m_delStringTimeout != null)
					{
						m_delStringTimeout(m_sName);
						m_delStringTimeout = null;
					}

					break;
				}
			}
			
			yield return null;
		}
    }
}

/*
 * Guards against speed hacks by comparing how much Unity game time has passed with how much
 * wall-clock time has passed between two calls to Detect. The ratio is scaled by Time.timeScale
 * and must stay strictly between a server-supplied minimum and maximum. Every Detect call records
 * the current times as the baseline for the next call. Only a long unbroken run of out-of-range
 * results raises a cheat report.
 */
using UnityEngine;
using System;

public class AntiSpeedHack
{
	protected EncodedInt m_iDetectCount;
	
	protected EncodedLong m_iLatestTick;		// good to use a milliseconds of server
	protected EncodedFloat m_iLatestUpdate;		// we couldn't get a milliseconds of server, so use Time.time of Unity
	
	protected float m_fMin;
	protected float m_fMax;

	public AntiSpeedHack()
	{
		// Without server definitions, the accepted ratio range falls back to the open interval
		// from 0 to 5.
		if(WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			m_fMin = WebServiceHandler.GetInstance().m_ServerDefs.GetGameSpeedMin();
			m_fMax = WebServiceHandler.GetInstance().m_ServerDefs.GetGameSpeedMax();
		}
		else
		{
			m_fMin = 0.0f;
			m_fMax = 5.0f;
		}
	}

	public bool Detect()
	{
		long curTick = DateTime.Now.Ticks;
		float curTime = Time.time;

		float fDifTick = (float)TimeSpan.FromTicks(curTick - m_iLatestTick).TotalSeconds;
		float fDifTime = curTime - m_iLatestUpdate;

		m_iLatestTick = curTick;
		m_iLatestUpdate = curTime;

		bool bCheat = false;
		
		// For example, 1.0 s of wall-clock time, 3.0 s of game time and a timeScale of 1 give a
		// ratio of 3, which is inside the default range.
		float fRatio = (fDifTime / fDifTick) / UnityEngine.Time.timeScale;

		bCheat = !(m_fMin < fRatio && fRatio < m_fMax);
		// A paused game or zero elapsed wall-clock time would make the ratio meaningless, so these
		// cases never count.
		if(Mathf.Approximately(UnityEngine.Time.timeScale, 0.0f)) bCheat = false;
		if(Mathf.Approximately(fDifTick, 0.0f)) bCheat = false;
		
		if(bCheat)
		{
			m_iDetectCount++;
			// The report fires on the 66th consecutive out-of-range call, and any in-range call
			// resets the count.
			if(m_iDetectCount > 65)
			{
				WebServiceHandler.GetInstance().OnCheatDetected();
				WebServiceHandler.GetInstance().StoreLog(	Defs.LogType.CheatReport,
															"Cheat Detected",
															"Using SpeedHack. Detected Speed: " + fRatio.ToString("g"),
															"fDifTick = "+fDifTick+", fDifTime = "+fDifTime,
															null);

				return true;
			}
		}
		else
		{
			m_iDetectCount = 0;
		}

		return false;
	}
}

using UnityEngine;

/// <summary>
/// Tells a loop or an Update when its time slice is over: MayEndFrame is true once the delay has
/// passed since the timer last started, and then starts it again. The delay is one frame at a
/// frame rate (the constructor, SetFPSRate) or a number of seconds (SetDelayRate).
/// </summary>
public class VelsaniaTimingChecker
{
	#region Fields

	protected float m_fDelay;
	protected float m_fStartGameTime;
	protected float m_fStartRealTime;

	#endregion

	/// <summary>
	/// A checker whose slice is one frame at iFPS frames per second.
	/// </summary>
	public VelsaniaTimingChecker(int iFPS = 30)
	{
		m_fDelay = 1f / Mathf.Max(1, iFPS);
		UpdateTimer();
	}

	/// <summary>
	/// Sets the slice to one frame at the application's target frame rate (30 when it has none).
	/// </summary>
	public void SetFPSRate()
	{
		int iFPS = Application.targetFrameRate;
		m_fDelay = 1f / (iFPS > 0 ? iFPS : 30);
	}

	/// <summary>
	/// Sets the slice to fSeconds.
	/// </summary>
	public void SetDelayRate(float fSeconds)
	{
		m_fDelay = fSeconds;
	}

	/// <summary>
	/// Starts the timer again from now.
	/// </summary>
	public void UpdateTimer()
	{
		m_fStartGameTime = Time.time;
		m_fStartRealTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// True once the slice has passed since the timer started, which starts it again. Time is
	/// counted in game time (following Time.timeScale), or in real time when bRealTime is set.
	/// </summary>
	public bool MayEndFrame(bool bRealTime = false)
	{
		float fElapsed = bRealTime ? Time.realtimeSinceStartup - m_fStartRealTime : Time.time - m_fStartGameTime;
		if (fElapsed < m_fDelay)
			return false;

		UpdateTimer();
		return true;
	}
}

using System;

/// <summary>
/// The player's current online reward as the server counts it: its level, the seconds online it
/// needs, and the seconds online already counted at a server time. While the game runs the player
/// is online, so the time since then counts too.
/// </summary>
public class OnlineRewardData
{
	protected int	m_iLevel;
	protected float	m_fRequiredTime;
	protected float	m_fProgress;
	protected long	m_lProgressTime;

	public OnlineRewardData(int iLevel, float fRequiredTime, float fProgress, long lProgressTime)
	{
		m_iLevel		= iLevel;
		m_fRequiredTime	= fRequiredTime;
		m_fProgress		= fProgress;
		m_lProgressTime	= lProgressTime;
	}

	public int GetLevel()
	{
		return m_iLevel;
	}

	/// <summary>
	/// Seconds online counted at the given time.
	/// </summary>
	public float GetProgress(DateTime pNow)
	{
		float fElapsed = (float)((pNow.Ticks - m_lProgressTime) / (double)TimeSpan.TicksPerSecond);
		return m_fProgress + Math.Max(0f, fElapsed);
	}

	/// <summary>
	/// Seconds still to go at the given time, 0 once the reward may be collected.
	/// </summary>
	public float GetRemainingTime(DateTime pNow)
	{
		return Math.Max(0f, m_fRequiredTime - GetProgress(pNow));
	}

	public bool IsCompleted()
	{
		return GetRemainingTime(new DateTime(OnlineRewardController.GetServerTime())) <= 0f;
	}
}

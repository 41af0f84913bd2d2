/*
 * Shows a countdown label until a cooldown reaches zero. RunTime must be called first, because it
 * creates the timing checker that Update depends on. On each frame the checker allows, the elapsed
 * server time since the last update is subtracted and the label is redrawn. At zero the label is
 * cleared and the object hides itself. Destroy drops the checker, which stops the updates.
 */
using UnityEngine;

/// <summary>
/// time running display
/// </summary>
public class WarCooldownTimer : MonoBehaviour
{
	[SerializeField]
	private SpriteText m_lblTimeLeft;

	protected long m_lWarCooldownSeconds;
	protected bool m_bIsTimeRunning = false;
	protected long m_lLastUpdate;
	protected VelsaniaTimingChecker m_timingChecker;
	
	#region UNITY
	private void Awake()
	{
		m_lWarCooldownSeconds = 0;
	}
	#endregion
	
	public void RunTime(long lSecondsLeft)
	{
		m_lWarCooldownSeconds = lSecondsLeft;
		m_bIsTimeRunning = true;
		gameObject.SetActive(true);
		m_timingChecker = new VelsaniaTimingChecker(10);
		m_timingChecker.SetDelayRate(1);
		m_lLastUpdate = DorvenexUtility.GetServerTime();
	}
	
	public void StopTime()
	{
		m_bIsTimeRunning = false;
	}

	public void Destroy()
	{
		m_lWarCooldownSeconds = 0;
		m_bIsTimeRunning = false;
		m_timingChecker = null;
	}
	
	private void SetWarCooldownTime(long lSeconds)
	{
		if (m_lblTimeLeft != null)
		{
			// A remaining time of zero or less clears the label and deactivates the object instead
			// of displaying it.
			if (lSeconds > 0) 
			{
				m_lWarCooldownSeconds = lSeconds;
				m_lblTimeLeft.Text = DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick (lSeconds), false, 0, false),2));
			}
			else
			{
				m_lblTimeLeft.Text = string.Empty;
				gameObject.SetActive(false);
			}
		}
	}
	
	private void Update()
	{
		if (m_timingChecker != null && m_timingChecker.MayEndFrame(true))
		{
			UpdateEndWarTime();
		}
	}
	
	private void UpdateEndWarTime()
	{
		if(m_bIsTimeRunning)
		{
			if(m_lWarCooldownSeconds > 0)
			{
				// Elapsed server ticks since the previous update are converted to seconds and
				// subtracted. The timestamp is then reset so the next step counts only new time.
				SetWarCooldownTime(m_lWarCooldownSeconds - DorvenexUtility.TicksToSeconds (DorvenexUtility.GetServerTime()-m_lLastUpdate));
				m_lLastUpdate = DorvenexUtility.GetServerTime();
			}
			else
			{
				StopTime();
				gameObject.SetActive(false);
			}
		}
	}
}

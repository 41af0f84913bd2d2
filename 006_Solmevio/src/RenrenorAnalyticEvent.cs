/// <summary>
/// An analytics event kept until it is known to have happened: PushLog hands it to the analytics
/// manager.
/// </summary>
public class RenrenorAnalyticEvent
{
	private string m_sEventId;
	private bool m_bTimed;
	private string[] m_vParams;

	/// <summary>
	/// vParams are key/value pairs, as RenrenorAnalyticsManager.LogEventWithParams.
	/// </summary>
	public RenrenorAnalyticEvent(string sEventId, bool bTimed, params string[] vParams)
	{
		m_sEventId = sEventId;
		m_bTimed = bTimed;
		m_vParams = vParams;
	}

	public void PushLog()
	{
		RenrenorDirect.AnalyticsManager.LogEventWithParams(m_sEventId, m_bTimed, m_vParams);
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hands each analytics event to every IRenrenorAnalytics behaviour on its object and children
/// (RenrenorFlurry, RenrenorMarlinMobile...). A behaviour that failed its initialization removed
/// itself and is skipped.
/// </summary>
public class RenrenorAnalyticsManager : SingletonComponent<RenrenorAnalyticsManager>
{
	#region Members

	protected List<IRenrenorAnalytics> m_lAnalytics = new List<IRenrenorAnalytics>();

	#endregion

	#region Unity

	protected override void Awake()
	{
		base.Awake();

		foreach (MonoBehaviour pMono in GetComponentsInChildren<MonoBehaviour>())
		{
			if (pMono is IRenrenorAnalytics)
			{
				m_lAnalytics.Add((IRenrenorAnalytics)pMono);
			}
		}
	}

	protected virtual void Start()
	{
		foreach (IRenrenorAnalytics pAnalytics in GetActiveAnalytics())
		{
			pAnalytics.InitializeAnalytics();
		}
	}

	#endregion

	#region Logs

	public void LogEvent(string sEventId)
	{
		foreach (IRenrenorAnalytics pAnalytics in GetActiveAnalytics())
		{
			pAnalytics.LogEvent(sEventId);
		}
	}

	public void LogEventWithParam(string sEventId, string sKey, string sValue)
	{
		foreach (IRenrenorAnalytics pAnalytics in GetActiveAnalytics())
		{
			pAnalytics.LogEventWithParam(sEventId, sKey, sValue);
		}
	}

	/// <summary>
	/// sParams are key/value pairs: "Type", "Interstitial", "Place", "Shop"...
	/// </summary>
	public void LogEventWithParams(string sEventId, bool bTimed, params string[] sParams)
	{
		foreach (IRenrenorAnalytics pAnalytics in GetActiveAnalytics())
		{
			pAnalytics.LogEventWithParams(sEventId, bTimed, sParams);
		}
	}

	public void SetUserProps(string sUserId, int iUserAge, string sUserGender)
	{
		foreach (IRenrenorAnalytics pAnalytics in GetActiveAnalytics())
		{
			pAnalytics.SetUserProps(sUserId, iUserAge, sUserGender);
		}
	}

	#endregion

	/// <summary>
	/// The analytics behaviours not destroyed since Awake.
	/// </summary>
	protected List<IRenrenorAnalytics> GetActiveAnalytics()
	{
		m_lAnalytics.RemoveAll(pAnalytics => (pAnalytics as MonoBehaviour) == null);
		return new List<IRenrenorAnalytics>(m_lAnalytics);
	}
}

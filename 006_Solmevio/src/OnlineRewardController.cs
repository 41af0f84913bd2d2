using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Keeps the player's online reward in step with the server: asks for it on start, reports the
/// seconds spent online every few minutes (ServerDefs OnlineRewardUpdateCooldown) and on the
/// configured trigger events, announces when the current reward may be collected, and collects it.
/// The server answers each request with the current reward as "result": {"level": n,
/// "progress": seconds online counted for that level}.
/// </summary>
public class OnlineRewardController : SingletonComponent<OnlineRewardController>
{
	protected OnlineRewardData		m_pData;
	protected OnlineRewardInfo[]	m_vRewardInfo;

	protected Action<bool>			m_delOnCollectFinish;
	protected bool					m_bCompletedAnnounced;
	protected float					m_fLastProgressUpdate;

	#region Enable

	/// <summary>
	/// Creates or destroys the controller object; the first request goes out from Start.
	/// </summary>
	public static void SetEnabled(bool bEnable)
	{
		if (bEnable)
		{
			if (GetInstance() == null)
			{
				GameObject objThis = new GameObject("OnlineRewardController");
				objThis.AddComponent<OnlineRewardController>();
			}
		}
		else
		{
			if (GetInstance() != null)
			{
				Destroy(GetInstance().gameObject);
			}
		}
	}

	/// <summary>
	/// The server time in ticks, the clock the online time is measured with.
	/// </summary>
	public static long GetServerTime()
	{
		return DorvenexUtility.GetServerTime();
	}

	#endregion

	#region MonoBehaviour

	protected void Start()
	{
		DontDestroyOnLoad(gameObject);

		ServerDefs pDefs = WebServiceHandler.GetInstance().m_ServerDefs;
		if (pDefs != null)
		{
			foreach (RenrenorTriggerManager.EVENT eEvent in pDefs.GetOnlineRewardUpdateTriggers())
			{
				RenrenorTriggerManager.AddEvent(eEvent, OnUpdateTrigger);
			}
		}

		RequestState();
		StartCoroutine(_WatchProgress());
	}

	protected void OnDestroy()
	{
		RenrenorTriggerManager.RemoveEvent(this);
		ClearInstance();
	}

	#endregion

	#region Requests

	public void RequestState()
	{
		m_fLastProgressUpdate = Time.realtimeSinceStartup;
		WebServiceHandler.GetInstance().RequestOnlineRewardsData(OnStateResponse);
	}

	/// <summary>
	/// Reports the seconds online counted for the current reward.
	/// </summary>
	public void UpdateProgress()
	{
		if (m_pData == null || IsCompleted())
		{
			return;
		}

		m_fLastProgressUpdate = Time.realtimeSinceStartup;
		float fProgress = m_pData.GetProgress(new DateTime(GetServerTime()));
		WebServiceHandler.GetInstance().ProcessUpdateOnlineRewardsProgress(fProgress, OnStateResponse);
	}

	/// <summary>
	/// Collects the current reward; delOnFinish hears whether the server gave it.
	/// </summary>
	public void RequestCollect(Action<bool> delOnFinish = null)
	{
		m_delOnCollectFinish = delOnFinish;
		WebServiceHandler.GetInstance().ProcessCollectOnlineReward(OnCollectResponse);
	}

	protected void OnStateResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed != 0)
		{
			SetData(ParseResult(resultJson));
		}
	}

	protected void OnCollectResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		bool bPassed = passed != 0;
		if (bPassed)
		{
			OnlineRewardData pData = ParseResult(resultJson);
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardCollected, pData);
			SetData(pData);
		}
		else if (result == "ACTION_NOT_ALLOWED")
		{
			RequestState();
		}

		if (m_delOnCollectFinish != null)
		{
			Action<bool> delFinish = m_delOnCollectFinish;
			m_delOnCollectFinish = null;
			delFinish(bPassed);
		}
	}

	/// <summary>
	/// The reward the response's "result" gives, timed from now; null when it has none.
	/// </summary>
	protected OnlineRewardData ParseResult(JsonObjectHelper resultJson)
	{
		Hashtable pResult = resultJson != null ? resultJson.GetHastable("result") : null;
		if (pResult == null || pResult["level"] == null)
		{
			return null;
		}

		JsonObjectHelper pJson = new JsonObjectHelper(pResult);
		int iLevel = pJson.GetInt("level", 0);
		float fProgress = pJson.GetFloat("progress", 0f);

		OnlineRewardInfo pInfo = GetRewardInfo(iLevel);
		float fRequiredTime = pInfo != null ? pInfo.GetTime() : 0f;
		return new OnlineRewardData(iLevel, fRequiredTime, fProgress, GetServerTime());
	}

	#endregion

	#region Data

	/// <summary>
	/// Keeps the reward and tells the listeners, even when it is null. A reward that arrives
	/// already completed is not announced again as completed.
	/// </summary>
	public void SetData(OnlineRewardData pData)
	{
		m_pData = pData;
		m_bCompletedAnnounced = pData != null && pData.IsCompleted();

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardReceive, pData);
	}

	public OnlineRewardData GetRewardData()
	{
		return m_pData;
	}

	/// <summary>
	/// Every online reward of the OnlineRewardsConfig data, by level.
	/// </summary>
	public OnlineRewardInfo[] GetRewardInfoAll()
	{
		if (m_vRewardInfo == null)
		{
			List<OnlineRewardInfo> lInfo = new List<OnlineRewardInfo>();
			string sXml = GameDataDownloader.GetInstance().GetFile(GameDataDownloader.FILES.OnlineRewardsConfig, true);
			if (!string.IsNullOrEmpty(sXml))
			{
				try
				{
					XmlDocument pDoc = new XmlDocument();
					pDoc.LoadXml(sXml.TrimStart('\uFEFF'));
					foreach (XmlNode pNode in pDoc.DocumentElement.ChildNodes)
					{
						if (pNode.NodeType == XmlNodeType.Element)
						{
							OnlineRewardInfo pInfo = new OnlineRewardInfo();
							pInfo.SetXmlNode(pNode);
							lInfo.Add(pInfo);
						}
					}
				}
				catch (XmlException e)
				{
					Debug.LogError("[OnlineRewardController] OnlineRewardsConfig is not valid XML: " + e.Message);
				}
			}
			lInfo.Sort(delegate(OnlineRewardInfo x, OnlineRewardInfo y) { return x.GetLevel().CompareTo(y.GetLevel()); });
			m_vRewardInfo = lInfo.ToArray();
		}
		return m_vRewardInfo;
	}

	protected OnlineRewardInfo GetRewardInfo(int iLevel)
	{
		return Array.Find(GetRewardInfoAll(), delegate(OnlineRewardInfo pInfo) { return pInfo.GetLevel() == iLevel; });
	}

	/// <summary>
	/// Whether every online reward has been collected: the current level has no reward.
	/// </summary>
	public bool IsCompleted()
	{
		return m_pData != null && GetRewardInfo(m_pData.GetLevel()) == null;
	}

	#endregion

	#region Progress

	protected void OnUpdateTrigger(RenrenorTriggerEvent pEvent)
	{
		UpdateProgress();
	}

	/// <summary>
	/// Once a second: announces the current reward when its time is up, and reports the progress
	/// when the update cooldown (minutes) has passed.
	/// </summary>
	protected IEnumerator _WatchProgress()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);

			if (m_pData == null || IsCompleted())
			{
				continue;
			}

			if (!m_bCompletedAnnounced && m_pData.IsCompleted())
			{
				m_bCompletedAnnounced = true;
				UpdateProgress();
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardCompleted, m_pData);
				continue;
			}

			ServerDefs pDefs = WebServiceHandler.GetInstance().m_ServerDefs;
			if (pDefs != null && Time.realtimeSinceStartup - m_fLastProgressUpdate >= pDefs.GetOnlineRewardUpdateCooldown() * 60f)
			{
				UpdateProgress();
			}
		}
	}

	#endregion
}

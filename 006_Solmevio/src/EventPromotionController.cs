/*
 * Keeps the player's promotion event data in a single persistent component. SetEnabled creates or
 * destroys it on demand. At Start it asks the web service for the current events, parses the reply
 * into EventPromotionData and broadcasts it through the trigger manager. Each time data is set, a
 * coroutine watches for an event to expire; when one does, it fires an expiry event and asks for
 * fresh data, which restarts the watcher. RequestCollect claims an event's reward, refreshes the
 * data from the reply and reports the outcome to an optional callback. A game restart or a
 * permission error destroys the component.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class EventPromotionController : SingletonComponent<EventPromotionController>
{
    /// <summary>
    /// Latest parsed data. This may be null when a successful reply had no "result" key.
    /// </summary>
    protected EventPromotionData    m_pData;

    /// <summary>
    /// Source of ids for state requests: 0 for the first request, then 1, 2 and so on.
    /// </summary>
    protected int       m_iRequestCount;
    /// <summary>
    /// Only one collect callback is held at a time. A second RequestCollect before the first reply
    /// replaces it.
    /// </summary>
    protected Action<bool>      m_delOnRequestFinish;

    /// <summary>
    /// Handle to the running expiry watcher, kept so that a new schedule can stop the old one
    /// first.
    /// </summary>
    protected Coroutine m_pScheduleExpiredEvent;

    /// <summary>
    /// Enabling does nothing if an instance already exists. Disabling destroys the whole
    /// GameObject, so OnDestroy runs and the next enable builds a new instance.
    /// </summary>
    public static void SetEnabled(bool bEnable)
    {
        if (bEnable)
        {
            if (EventPromotionController.GetInstance() == null)
            {
                GameObject objThis = new GameObject("EventPromotionController");
                objThis.AddComponent<EventPromotionController>();
            }
        }
        else
        {
            if(EventPromotionController.GetInstance() != null)
            {
                Destroy(EventPromotionController.GetInstance().gameObject);
            }
        }
    }

    protected void Start()
    {
        m_iRequestCount = 0;

		// Registering here lets a game restart tear the controller down through OnGameRestart.
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnGameRestart, OnGameRestart);

        RequestState();

        // The component survives scene loads, so it lives until SetEnabled(false) or a restart.
        DontDestroyOnLoad(this.gameObject);
    }

    protected void OnDestroy()
    {
        // Pairs with the AddEvent in Start.
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public void RequestState()
    {
        // With no player data loaded, no request is sent and no request id is used.
        if(Player.GetInstance().GetData() == null)
        {
            return;
        }

        // The id is read before the increment, so the ids run 0, 1, 2 and so on.
        int iRequestId = m_iRequestCount;
        m_iRequestCount++;

        WebServiceHandler.GetInstance().RequestPromotionEventData(iRequestId, OnStateResponse);
    }

    protected void OnStateResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == (int)EServiceResponseFlag.Success)
        {
            EventPromotionData pData = ProcessResultResponse(resultJson);
            // SetData runs even when parsing gives null. That clears the stored data and leaves no
            // expiry watcher running.
            SetData(pData);
        }
		else
		{
			// Only this specific error turns the feature off. Other failures keep the old data.
			if (result == "ERROR_PERMISSION_ISSUE")
				SetEnabled(false);
		}
    }

    public void RequestCollect(int iEventId, Action<bool> delOnRequestFinish = null)
    {
        WebServiceHandler.GetInstance().ProcessCollectPromotionEventReward(iEventId, OnCollectResponse);

        m_delOnRequestFinish = delOnRequestFinish;
    }

    /// <summary>
    /// On success, the collect reply carries the full event list, so it replaces the stored data
    /// the same way a state reply does.
    /// </summary>
    protected void OnCollectResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == (int)EServiceResponseFlag.Success)
        {
            EventPromotionData pData = ProcessResultResponse(resultJson);
            SetData(pData);

            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPromotionEventCollected, pData);
        }
        else if(result == "ACTION_NOT_ALLOWED")
        {
            // The server refused the collect, so the client reloads the event state to resync.
            RequestState();
        }

        if (m_delOnRequestFinish != null)
        {
            // The callback gets true only on success. It is cleared afterwards so it fires once.
            m_delOnRequestFinish(passed == (int)EServiceResponseFlag.Success);
            m_delOnRequestFinish = null;
        }
    }

    /// <summary>
    /// Accepts three reply shapes. If "result" is an array, it is used directly. If "result" is a
    /// table with a "promotionevent_data" array, that array is used. Any other value under
    /// "result", including a table without that key, becomes an empty list. It returns null when
    /// "result" is missing, or when "promotionevent_data" is present but not an array.
    /// </summary>
    public static EventPromotionData ProcessResultResponse(JsonObjectHelper resultJson)
    {
        EventPromotionData pData = null;

        bool bDataFormatError = false;
        if(resultJson.ContainsKey("result"))
        {
            ArrayList resultArray = resultJson.ToArray("result");
            JsonObjectHelper jsonData = null;
            if (resultArray != null)
            {
                jsonData = new JsonObjectHelper(resultArray);
            }
            else
            {
                Hashtable resultTable = resultJson.GetHastable("result");
                if (resultTable != null && resultTable.ContainsKey("promotionevent_data"))
                {
                    resultArray = resultTable["promotionevent_data"] as ArrayList;
                    if (resultArray != null)
                    {
                        jsonData = new JsonObjectHelper(resultArray);
                    }
                }
                else
                {
                    jsonData = new JsonObjectHelper("[]");
                }
            }

            if (jsonData != null)
            {
                pData = new EventPromotionData();
                pData.FromJsonObject(jsonData);
            }
        }

        return pData;
    }

    /// <summary>
    /// Order matters: the data is stored before the broadcast, so listeners calling GetData see the
    /// new value. The expiry watcher is then restarted for this data.
    /// </summary>
    public void SetData(EventPromotionData pData)
    {
        m_pData = pData;

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPromotionEventReceive, pData);
    
        ScheduleCheckExpired();
        
        PushNotificationEvents.UpdatePromotionStart(pData);
    }

    public void ScheduleCheckExpired()
    {
        if(m_pScheduleExpiredEvent != null)
        {
            StopCoroutine(m_pScheduleExpiredEvent);
            m_pScheduleExpiredEvent = null;
        }

        if(m_pData == null)
        {
            return;
        }

        // The coroutine gets this exact data object, so it keeps checking it even if m_pData is
        // replaced later.
        m_pScheduleExpiredEvent = StartCoroutine(_ScheduleCheckExpired(m_pData));
    }

    protected IEnumerator _ScheduleCheckExpired(EventPromotionData pData)
    {
        float fDelay = 1f;
        VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(10);
        pTimer.SetDelayRate(fDelay);

        while (true)
        {
            // Yields one frame per pass, and checks for expiry only on frames where the timer's
            // MayEndFrame allows it. The loop ends at the first expired event found.
            yield return null;

            if(pTimer.MayEndFrame(true) && pData.GetExpiredEvent() != null)
                break;
        }

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPromotionEventExpired, pData);

        // The fresh state reply calls SetData, which schedules a new watcher. The loop continues
        // only while the server keeps reporting events.
        RequestState();
    }

    public EventPromotionData GetData()
    {
        return m_pData;
    }

    protected void OnGameRestart(RenrenorTriggerEvent pEvent)
    {
        EventPromotionController.SetEnabled(false);
    }
}

/// <summary>
/// Holds the list of promotion events parsed from a JSON array. It answers questions over the whole
/// list: whether any event exists, is collectable or has expired, and when the next one starts.
/// </summary>
public class EventPromotionData : JsonObjectData
{
    protected EventPromotionItemData[]  m_vEvents;

    public override void FromJsonObject(JsonObjectHelper pData)
    {
	    base.FromJsonObject(pData);

        if (pData != null)
        {
            m_vEvents = JsonObjectHelper.ParseJsonArray<EventPromotionItemData>(pData.ToArray(null));
        }
    }

    public EventPromotionItemData[] GetEvents()
    {
        return m_vEvents;
    }

    public bool HasEvent()
    {
        bool bResult = false;

        // Only the first slot is checked, so an array whose first entry is null counts as having
        // no events.
        if (m_vEvents != null && m_vEvents.Length > 0 && m_vEvents[0] != null)
        {
            bResult = true;
        }

        return bResult;
    }

    /// <summary>
    /// Returns the first expired event in array order, or null when none has expired or the list is
    /// null.
    /// </summary>
    public EventPromotionItemData GetExpiredEvent()
    {
        EventPromotionItemData pResult = null;

        if (m_vEvents != null)
        {
            for (int i = 0; i < m_vEvents.Length; i++)
            {
                if (m_vEvents[i] != null && m_vEvents[i].IsExpired())
                {
                    pResult = m_vEvents[i];
                    break;
                }
            }
        }

        return pResult;
    }

    public bool HasCollectable()
    {
        bool bResult = false;

        if (m_vEvents != null)
        {
            for (int i = 0; i < m_vEvents.Length; i++)
            {
                if (m_vEvents[i] != null && m_vEvents[i].MayCollect())
                {
                    bResult = true;
                    break;
                }
            }
        }

        return bResult;
    }

    /// <summary>
    /// Returns 0 seconds as soon as the scan reaches an event that has already started. Before
    /// that, it keeps the smallest remaining start time seen. For two pending events whose starts
    /// are 600 s and 3600 s away, it returns 600. With no events, the null default becomes 0 ticks
    /// and then 0 seconds.
    /// </summary>
    public float GetNextEventStartTime()
    {
        long? iResult = null;

        if (HasEvent())
        {
            for (int i = 0; i < m_vEvents.Length; i++)
            {
                if (m_vEvents[i].IsStarted())
                {
                    iResult = 0;
                    break;
                }

                long iStartTime = m_vEvents[i].GetRemainingTimeStart();
                if (iResult != null)
                {
                    if (iStartTime < iResult.Value)
                    {
                        iResult = iStartTime;
                    }
                }
                else
                {
                    iResult = iStartTime;
                }
            }
        }

        float fResult = DorvenexUtility.TicksToSecondsFloat(iResult.GetValueOrDefault());
        
        return fResult;
    }
}

/// <summary>
/// A single promotion event, with its ready and collected flags, start and end dates, action,
/// banner URL, text ids and rewards.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
public class EventPromotionItemData : JsonObjectData
{
    protected int       m_iPromotionId;

    protected bool      m_bReady;
    protected bool      m_bCollected;

    protected DateTime  m_stDateStart;
    protected DateTime  m_stDateEnd;
    protected string    m_sAction;
    protected string    m_sActionParam;
    protected string    m_sBannerUrl;

    protected int       m_iLokakiIdName;
    protected int       m_iLokakiIdDescription;

    protected LoginRewardInfo[] m_vRewards;

    public override void FromJsonObject(JsonObjectHelper pData)
	{
        base.FromJsonObject(pData);

        // If the "promotion" table is missing or invalid, an error is logged and the dates stay at
        // the DateTime default of 0 ticks. Such an event then counts as both started and expired
        // once the server time is positive.
        if(pData.IsInitialized())
        {
            // An id or text id of -1 means the key was absent.
            m_iPromotionId  = pData.GetInt("promotionevent_id", -1);

            m_bReady        = pData.GetBool("ready", false);
            m_bCollected    = pData.GetBool("collected", false);

            Hashtable objPromotionData = pData.GetHastable("promotion");
            if(objPromotionData != null)
            {
                JsonObjectHelper pPromotionData = new JsonObjectHelper(objPromotionData);
                if(pPromotionData.IsInitialized())
                {
                    m_stDateStart   = pPromotionData.GetDateUnix("start");
                    m_stDateEnd     = pPromotionData.GetDateUnix("end");

                    m_sAction       = pPromotionData.GetString("action");
                    // Only the action parameter gets an empty-string fallback. The other strings
                    // use the helper's own default.
                    m_sActionParam  = pPromotionData.GetString("action_param", string.Empty);
                    m_sBannerUrl    = pPromotionData.GetString("banner_url");

                    m_iLokakiIdName         = pPromotionData.GetInt("name_tid", -1);
                    m_iLokakiIdDescription  = pPromotionData.GetInt("description_tid", -1);

                    m_vRewards      = JsonObjectHelper.ParseJsonArray<LoginRewardInfo>(pPromotionData.ToArray("reward_list"));
                }
                else
                {
                    Debug.LogError(@"""promotion"" has invalid data format!");
                }
            }
            else
            {
                Debug.LogError(@"""promotion"" key value not found!");
            }
        }
    }

    public int GetPromotionId()
    {
        return m_iPromotionId;
    }

    public bool MayCollect()
    {
        bool bResult = false;

        // This does not check expiry, so a ready, uncollected event still counts as collectable
        // after its end date.
        if (m_bReady && !m_bCollected && IsStarted())
        {
            bResult = true;
        }

        return bResult;
    }
    
    public DateTime GetStartDate()
    {
        return m_stDateStart;
    }

    public DateTime GetEndDate()
    {
        return m_stDateEnd;
    }
    
    public bool IsStarted()
    {
        bool bResult = false;

        long iServerTime = DorvenexUtility.GetServerTime();
        // The server time is compared directly against DateTime ticks, so both must be in the same
        // unit and epoch. The start is inclusive: an event counts as started at exactly its start
        // tick.
        if (iServerTime >= m_stDateStart.Ticks)
        {
             bResult = true;
        }

        return bResult;
    }

    public bool IsExpired()
    {
        bool bResult = false;

        long iServerTime = DorvenexUtility.GetServerTime();
        // The comparison is strict, so at exactly the end tick the event still counts as running.
        if (iServerTime > m_stDateEnd.Ticks)
        {
            bResult = true;
        }

        return bResult;
    }

    public bool IsRunning()
    {
        bool bResult = false;

        if(IsStarted() && !IsExpired())
        {
            bResult = true;
        }

        return bResult;
    }

    public string GetAction()
    {
        return m_sAction;
    }

    public string GetActionParam()
    {
        return m_sActionParam;
    }

    /// <summary>
    /// The raw URL keeps the placeholders. Otherwise both the "%language%" and "&lt;language&gt;"
    /// forms are replaced with the current language enum's name.
    /// </summary>
    public string GetBannerUrl(bool bRaw = false)
    {
        // <language>, %language%
        if(bRaw)
        {
            return m_sBannerUrl;
        }
        
        Lokaki.LANGUAGES eLanguage = Lokaki.GetUsingLanguage();
        string sLanguage = eLanguage.ToString();
        string sResult = m_sBannerUrl.Replace("%language%", sLanguage).Replace("<language>", sLanguage);
        return sResult;
    }

    public int GetLokakiIdName()
    {
        return m_iLokakiIdName;
    }

    public int GetLokakiIdDescription()
    {
        return m_iLokakiIdDescription;
    }

    public LoginRewardInfo[] GetRewards()
    {
        return m_vRewards;
    }

    public long GetRemainingTimeStart()
    {
        long iResult;

        long iServerTime = DorvenexUtility.GetServerTime();
        // Clamped at zero, so an event that has already started reports 0 rather than a negative
        // value.
        iResult = Math.Max(0, m_stDateStart.Ticks - iServerTime);

        return iResult;
    }

    public long GetRemainingTimeEnd()
    {
        long iResult;

        long iServerTime = DorvenexUtility.GetServerTime();
        iResult = Math.Max(0, m_stDateEnd.Ticks - iServerTime);

        return iResult;
    }

    public long GetDuration()
    {
        // The raw tick difference, not clamped.
        long iResult = m_stDateEnd.Ticks - m_stDateStart.Ticks;
        return iResult;
    }

    public string DebuggerDisplay
    {
        get
        {
            string sCollected;
            // Ready is tested before Collected, so an entry with both flags set shows as "Ready".
            if(m_bReady)
            {
                sCollected = "Ready";
            }
            else if(m_bCollected)
            {
                sCollected = "Collected";
            }
            else
            {
                sCollected = "In progress";
            }
            return string.Format("ID: {0}, State: {1}", m_iPromotionId, sCollected);
        }
    }
}

/*
 * Keeps the player's daily quest list and the building tied to it. Quests arrive as JSON from the
 * web service through RequestQuests and OnQuestResponse. FromJson replaces the list, gives every
 * quest the same locker and, the first time it runs in play mode, starts a once-per-second
 * coroutine that clears and re-requests the list after expiry. It also places the quest building,
 * fires the receive event and registers map-change and replay handlers. Readers get a sorted array
 * cached by GetQuests, which is rebuilt when the list's count changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyQuestController : SingletonClass<DailyQuestController>, IJsonObject
{
    /// <summary>
    /// Unsorted source list in the order the quests were parsed; ToJson and the count checks read
    /// it directly.
    /// </summary>
    protected readonly List<QuestData> m_lQuestData = new List<QuestData>(4);
    /// <summary>
    /// Sorted copy of m_lQuestData built by GetQuests. Clear sets it to null so the next read
    /// rebuilds it.
    /// </summary>
    protected QuestData[] m_vQuests;
    /// <summary>
    /// Host object of the scheduler coroutine. Once set, later FromJson calls start no second loop.
    /// </summary>
    protected GameObject m_pGameObject;
    /// <summary>
    /// Created lazily by GetLocker. The single instance is handed to every quest through SetLocker,
    /// so Lock and Unlock here act on the object each quest holds.
    /// </summary>
    protected RenrenorLocker m_pProgressLocker;
    /// <summary>
    /// Set only after a successful parse in FromJson and reset by Clear.
    /// </summary>
    bool m_bIsQuestDataFilled = false;

    public bool IsQuestDataFilled()
    {
        return m_bIsQuestDataFilled;
    }

    /// <summary>
    /// Writes the list in its unsorted order under "quests", the same key FromJson reads.
    /// </summary>
    public string ToJson()
    {
        Hashtable pData = new Hashtable();
        pData["quests"] = m_lQuestData.ToArray();
        return MiniJSON.JsonEncode(pData);
    }

    public void FromJson(string sJson)
    {
        // The list is replaced only when the JSON parses and has "quests". Otherwise the old
        // quests stay, but the scheduler, building, event and handler steps below still run.
        JsonObjectHelper helper = new JsonObjectHelper(sJson);
        if (helper.IsInitialized() == true && helper.ContainsKey("quests") == true)
        {
            ArrayList jQuests = helper.ToArray("quests");
            QuestData[] vQuests = JsonObjectHelper.ParseJsonArray<QuestData>(jQuests);
            // Clear runs before AddRange so the old quests are disabled and the locker is cleared
            // before the new quests are added.
            Clear();
            m_lQuestData.AddRange(vQuests);

            for (int iIndex = 0; iIndex < vQuests.Length; ++iIndex)
            {
                QuestData pData = vQuests[iIndex];

                pData.Init();
                // Each quest is initialised and then attached to the shared locker, created here
                // if needed.
                pData.SetLocker(GetLocker());
            }

            m_bIsQuestDataFilled = true;
        }
        // The coroutine needs a running player. The created object is kept so that repeated
        // responses reuse the same loop.
        if (m_pGameObject == null && Application.isPlaying == true)
        {
            MonoBehaviour pScheduler = DorvenexUtility.CreateInvisibleGameObject(GetType().Name + ".Scheduler");
            pScheduler.StartCoroutine(OnUpdate());
            m_pGameObject = pScheduler.gameObject;
        }

        CheckBuilding();

        {
            object[] vParams = new object[]
            {
                GetQuests()
            };
            // Listeners receive the sorted array from GetQuests as their only parameter.
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnDailyQuestReceive, vParams);
        }

        // Handlers for this object are removed and then added again on every FromJson call.
        RenrenorTriggerManager.RemoveEvent(this);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMapChange, OnMapChange);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnReplayStarted, OnReplayStarted);
    }

    /// <summary>
    /// The clear event fires first, while the old quests are still listed and enabled. Then each
    /// non-null quest is disabled and the locker is cleared.
    /// </summary>
    public void Clear()
    {
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnDailyQuestClear, new object[] { });

        if (m_lQuestData != null)
        {
            for (int loop = 0; loop < m_lQuestData.Count; ++loop)
            {
                if (m_lQuestData[loop] != null)
                {
                    m_lQuestData[loop].SetEnabled(false);
                }
            }
        }

        if (m_pProgressLocker != null)
        {
            m_pProgressLocker.Clear();
        }

        m_lQuestData.Clear();
        m_vQuests = null;
        m_bIsQuestDataFilled = false;
    }

    public QuestData[] GetQuests()
    {
        // Only the counts are compared. For example, a list of 4 against a cached array of 4
        // returns the cache unchanged. Array.Sort uses QuestData's own ordering.
        if (m_vQuests == null || m_lQuestData.Count != m_vQuests.Length)
        {
            m_vQuests = m_lQuestData.ToArray();
            Array.Sort(m_vQuests);
        }

        return m_vQuests;
    }

    /// <summary>
    /// Linear search over the sorted array. Returns the first quest with the id, or null when no
    /// quest matches.
    /// </summary>
    public QuestData GetQuestById(int iId)
    {
        QuestData[] vQuests = GetQuests();
        if (vQuests != null)
        {
            foreach (QuestData pData in vQuests)
            {
                if (pData.GetQuestId() == iId)
                {
                    return pData;
                }
            }
        }

        return null;
    }

    public int GetQuestCount()
    {
        return m_lQuestData.Count;
    }

    /// <summary>
    /// Counts non-null quests that report completed. The result is 0 for an empty list.
    /// </summary>
    public int GetCompletedCount()
    {
        int iResult = 0;

        QuestData[] vQuests = GetQuests();
        for (int iIndex = 0; iIndex < vQuests.Length; ++iIndex)
        {
            QuestData pData = m_lQuestData[iIndex];

            if (pData != null && pData.IsCompleted() == true)
            {
                iResult++;
            }
        }

        return iResult;
    }

    /// <summary>
    /// Returns true for an empty list. Null entries are skipped and do not make the result false.
    /// </summary>
    public bool IsCompletedAll()
    {
        bool bResult = true;

        QuestData[] vQuests = GetQuests();
        for (int iIndex = 0; iIndex < vQuests.Length; ++iIndex)
        {
            QuestData pData = vQuests[iIndex];

            if (pData != null && pData.IsCompleted() == false)
            {
                bResult = false;
                break;
            }
        }

        return bResult;
    }

    /// <summary>
    /// Same rule as IsCompletedAll, applied to the collected state.
    /// </summary>
    public bool IsCollectedAll()
    {
        bool bResult = true;

        QuestData[] vQuests = GetQuests();
        for (int iIndex = 0; iIndex < vQuests.Length; ++iIndex)
        {
            QuestData pData = vQuests[iIndex];

            if (pData != null && pData.IsCollected() == false)
            {
                bResult = false;
                break;
            }
        }

        return bResult;
    }

    /// <summary>
    /// True as soon as one quest is completed but not yet collected.
    /// </summary>
    public bool HasCollectable()
    {
        bool bResult = false;

        foreach (QuestData pQuestData in GetQuests())
        {
            if (pQuestData != null && pQuestData.IsCompleted() == true && pQuestData.IsCollected() == false)
            {
                bResult = true;
                break;
            }
        }

        return bResult;
    }

    /// <summary>
    /// Builds a fresh array on each call, kept in sorted order, holding only the quests visible in
    /// battle.
    /// </summary>
    public QuestData[] GetQuestsBattleMode()
    {
        List<QuestData> lResult = new List<QuestData>();

        QuestData[] vQuests = GetQuests();
        if (vQuests != null)
        {
            for (int iIndex = 0; iIndex < vQuests.Length; ++iIndex)
            {
                QuestData pData = vQuests[iIndex];

                if (pData != null && pData.IsVisibleInBattle() == true)
                {
                    lResult.Add(pData);
                }
            }
        }

        return lResult.ToArray();
    }

    /// <summary>
    /// The list stays empty from Clear until the server response reaches FromJson.
    /// </summary>
    public void Refresh()
    {
        Clear();
        RequestQuests();
    }

    public void RequestQuests()
    {
        WebServiceScript.ResultHandler pHandler = OnQuestResponse;
        WebServiceHandler.GetInstance().RequestDailyQuests(pHandler);
    }

    /// <summary>
    /// A passed value of 1 means success. The "result" table is encoded back into a JSON string and
    /// parsed by FromJson. On failure the call is only logged and the current list is left as it
    /// is.
    /// </summary>
    protected void OnQuestResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 1)
        {
            string sJson = MiniJSON.JsonEncode(resultJson.GetHastable("result"));
            FromJson(sJson);
        }
        else if (resultJson != null)
        {
            Debug.LogError("OnQuestResponse(" + passed + ", " + act + ", " + result + ", " + resultJson.ToString() + ")");
        }
        else
        {
            Debug.LogError("OnQuestResponse(" + passed + ", " + act + ", " + result + ", resultJson = null)");
        }
    }

    /// <summary>
    /// Seconds left equals expiration minus server time in Unix seconds. For example, expiration
    /// 1000 and server time 940 give 60. The result goes negative once expiry has passed. The
    /// server time is passed to DateTime as ticks.
    /// </summary>
    public int GetExpireTimeRemaining()
    {
        int iExpireTime = GetExpireTime();
        DateTime pServerDateTime = new DateTime(DorvenexUtility.GetServerTime());
        int iServerTime = UtilityScript.ToUnixDate(pServerDateTime);
        int iRemainingTime = iExpireTime - iServerTime;
        return iRemainingTime;
    }

    /// <summary>
    /// Uses the expiration of the first non-null quest whose value is above 0. Returns 0 when no
    /// quest has one.
    /// </summary>
    public int GetExpireTime()
    {
        int iResult = 0;

        for (int iIndex = 0; iIndex < m_lQuestData.Count; ++iIndex)
        {
            if (m_lQuestData[iIndex] != null)
            {
                iResult = (int)m_lQuestData[iIndex].GetExpiration();
                if (iResult > 0)
                {
                    break;
                }
            }
        }

        return iResult;
    }

    /// <summary>
    /// Wakes every second but checks only while quests exist. On expiry it clears the list, waits
    /// one more second and refreshes only if GameModeChanger reports managing. Otherwise the loop
    /// idles until new data arrives.
    /// </summary>
    protected IEnumerator OnUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            if (m_lQuestData.Count > 0)
            {
                int iRemainingTime = GetExpireTimeRemaining();

                if (iRemainingTime <= 0)
                {
                    Clear();
                    yield return new WaitForSeconds(1.0f);

                    if (GameModeChanger.IsManaging() == true)
                    {
                        Refresh();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only mode type 0 places the building again and releases the locker.
    /// </summary>
    protected void OnMapChange(RenrenorTriggerEvent pEvent)
    {
        int iModeType = pEvent.GetParam<int>(0);
        if (iModeType == 0)
        {
            CheckBuilding();
            Unlock();
        }
    }

    /// <summary>
    /// Takes the position from the server definitions, or falls back to (50, -135, 0) when they are
    /// not loaded.
    /// </summary>
    protected void CheckBuilding()
    {
        Vector3 pPosition;

        if (WebServiceHandler.GetInstance().m_ServerDefs != null)
        {
            pPosition = WebServiceHandler.GetInstance().m_ServerDefs.GetDailyQuestBuildingPos();
        }
        else
        {
            pPosition = new Vector3(50.0f, -135.0f);
        }

        BUILDING_TYPE eBuildingType = BUILDING_TYPE.DailyQuest;
        BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(eBuildingType);

        // For a new building, team, position, level and the movement lock are set only when a main
        // hall exists. The method returns in both cases.
        if (pBuilding == null)
        {
            BuildingSettings buildSettings = new BuildingSettings(eBuildingType, 0);

            pBuilding = BaseBuilding.Create<BaseBuilding>(buildSettings);
            BaseBuilding pBaseBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
            if (pBaseBuilding != null)
            {
                pBuilding.SetCurrentTeam(pBaseBuilding.GetUnityTeam());
                pBuilding.SetPosition(pPosition);
                pBuilding.SetLevel(0);
                pBuilding.SetMoveEnabled(false);
            }

            return;
        }

        // An existing building is moved to the position and set to level 0 and immovable on every
        // call.
        pBuilding.SetPosition(pPosition);
        pBuilding.SetLevel(0);
        pBuilding.SetMoveEnabled(false);
    }

    protected void OnReplayStarted(RenrenorTriggerEvent pEvent)
    {
        if (IsLocked() == false)
        {
            Lock();
        }
    }

    /// <summary>
    /// Lazily creates the shared locker, so callers never receive null from it.
    /// </summary>
    protected RenrenorLocker GetLocker()
    {
        if (m_pProgressLocker == null)
        {
            m_pProgressLocker = new RenrenorLocker();
        }

        return m_pProgressLocker;
    }

    public void Lock()
    {
        if (GetLocker() != null)
        {
            GetLocker().Lock();
        }
    }

    public void Unlock()
    {
        if (GetLocker() != null)
        {
            GetLocker().Unlock();
        }
    }

    /// <summary>
    /// Reports the locker's state. The call creates the locker if it does not exist yet.
    /// </summary>
    public bool IsLocked()
    {
        if (GetLocker().IsLocked() == true)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// When the feature is enabled, the building is placed while the management tutorial is
    /// unfinished. Quests are requested only after that tutorial is done and while the list is
    /// empty. When the feature is disabled, all quest state is cleared.
    /// </summary>
    public static void Initialize()
    {
        if (WebServiceHandler.GetInstance().m_ServerDefs.IsDailyQuestEnabled() == true)
        {
            if (TutorialBattleSave.IsManagementCompleted() == false)
            {
                SingletonClass<DailyQuestController>.GetInstance().CheckBuilding();
            }

            if (TutorialBattleSave.IsManagementCompleted() == true && SingletonClass<DailyQuestController>.GetInstance().GetQuestCount() <= 0)
            {
                SingletonClass<DailyQuestController>.GetInstance().RequestQuests();
            }
        }
        else
        {
            SingletonClass<DailyQuestController>.GetInstance().Clear();
        }
    }
}

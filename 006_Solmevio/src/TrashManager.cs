/*
 * Tracks how many trash buildings the player has removed and when the next one should respawn, and
 * saves both as JSON in the player data. FromJson restores or resets that state, and Init rebuilds
 * the random level picker, the trigger subscriptions and the server limits on every load. While
 * map 0 is active, a coroutine on a hidden object checks once per second whether the cooldown has
 * expired. When it has, CheckRespawn spawns enough pieces to cover every elapsed interval, up to
 * the maximum, and moves the timer back to keep any leftover time. A timer value of -1 means the
 * field is full; the timer stays stopped until a removal restarts it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrashManager: SingletonClass<TrashManager>, IJsonObject
{
    /// <summary>
    /// Incremented for each removed TrashBuilding and used as the index into the reward table.
    /// </summary>
    protected int m_iCount;
    /// <summary>
    /// Server time in ticks when the current cooldown started. -1 means the maximum was reached and
    /// respawning is paused.
    /// </summary>
    protected long m_iLatest;

    /// <summary>
    /// Created lazily on the first switch to map 0; it only hosts the OnUpdate coroutine.
    /// </summary>
    protected MonoBehaviour m_pMonoBehaviour;
    protected VelsaniaRandom<int> m_pRandomLevel;

    /// <summary>
    /// Seconds between spawns; at 0, HasNextTrash is false and nothing respawns.
    /// </summary>
    protected int m_iRespawnCooldown;
    protected int m_iMaxTrash;

    /// <summary>
    /// Cycled by removed count in GetReward.
    /// </summary>
    protected int[] m_vTrashReward;

    protected int m_iResetSeed;

    #region IJsonObject Support

    public string ToJson()
    {
        Hashtable pData = new Hashtable();

        pData["count"] = GetRemovedCount();
        pData["latest"] = m_iLatest.ToString();

        return MiniJSON.JsonEncode(pData);
    }

    /// <summary>
    /// Empty JSON, or JSON without "count", triggers a reset. If the helper does not initialize,
    /// bReset stays false and the previous values are kept.
    /// </summary>
    public void FromJson(string sJson)
    {
        bool bReset = false;
        if (string.IsNullOrEmpty(sJson) == true)
        {
            bReset = true;
        }
        else
        {
            JsonObjectHelper pData = new JsonObjectHelper(sJson);
            if (pData.IsInitialized() == true)
            {
                if (pData.ContainsKey("count") == true)
                {
                    m_iCount = pData.GetInt("count", 0);
                    m_iLatest = pData.GetLong("latest", 0L);

                    bReset = false;
                }
                else
                {
                    bReset = true;
                }
            }
        }

        // Init must come before Reset, because CreateTrash needs the level picker and m_iMaxTrash.
        Init();

        if (bReset == true)
        {
            Reset();
        }
    }

    #endregion

    public int GetRemovedCount()
    {
        return m_iCount;
    }

    public int GetMaxTrash()
    {
        return m_iMaxTrash;
    }

    /// <summary>
    /// The count wraps around the table: with 3 entries, a count of 4 reads index 1. A null table
    /// gives 0.
    /// </summary>
    public int GetReward(int iRemovedCount)
    {
        int iReward = 0;
        if (m_vTrashReward != null)
        {
            int iIndex = iRemovedCount % m_vTrashReward.Length;
            iReward = m_vTrashReward[iIndex];
        }

        return iReward;
    }

    protected void Init()
    {
        BUILDING_TYPE eType = BUILDING_TYPE.Trash;

        //-----------------------------------------------------------------------
        int iMaxLevel = GameDataReader.GetBuildingMaxLevel(eType);          // Highest trash level.
        // For example, a max level of 3 gives [0, 1, 2, 3].
        int[] vLevels = new int[iMaxLevel + 1];                             // Levels in range [0, iMaxLevel].
        for (int i = 0; i < vLevels.Length; ++i)
        {
            vLevels[i] = i;                                                 // Level = [0, 1, ... (iMaxLevel)].
        }

        m_pRandomLevel = new VelsaniaRandom<int>(vLevels);

        //-----------------------------------------------------------------------
        RenrenorTriggerManager.RemoveEvent(this);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMapChange, OnMapChange);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingRemoved, OnBuildingRemoved);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnTrashSpawn, OnTrashSpawn);
        
        // Without server defs, cooldown, maximum and rewards keep their earlier values, which
        // start as 0, 0 and null, so nothing spawns.
        if (WebServiceHandler.GetInstance().m_ServerDefs != null)
        {
            m_iRespawnCooldown = WebServiceHandler.GetInstance().m_ServerDefs.GetTrashBuildingRespawn();
            m_iMaxTrash = WebServiceHandler.GetInstance().m_ServerDefs.GetTrashBuildingMax();
            m_vTrashReward = WebServiceHandler.GetInstance().m_ServerDefs.GetTrashBuildingReward();
        }
    }

    /// <summary>
    /// Order matters: existing trash is despawned before a full set is created without triggers,
    /// the cooldown starts now, and the result is saved once at the end.
    /// </summary>
    public void Reset()
    {
        m_iCount = 0;
        RemoveAll();
        CreateTrash(m_iMaxTrash, false);
        SetResetSeed(0);

        ResetCooldown();
        UpdatePlayer();
    }

    //---------------------------------------------------------
    // Removing and respawning
    //---------------------------------------------------------

    public void RemoveAll()
    {
        EncodedList<BaseBuilding> pAllTrashes = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash);
        if (pAllTrashes != null)
        {
            // Walks from the end so remaining indices stay valid if Despawn removes entries from
            // this list.
            for (int i = pAllTrashes.Count - 1; i >= 0; --i)
            {
                if (pAllTrashes[i] != null)
                {
                    pAllTrashes[i].Despawn();
                }
            }
        }
    }

    public void ResetCooldown()
    {
        m_iLatest = DorvenexUtility.GetServerTime();
    }

    /// <summary>
    /// Can return fewer than iAmount pieces. A piece with no free tile is skipped, and missing
    /// building data stops the loop entirely. With bTrigger, each piece fires OnTrashSpawn, which
    /// saves the player.
    /// </summary>
    public BaseBuilding[] CreateTrash(int iAmount, bool bTrigger)
    {
        List<BaseBuilding> vList = new List<BaseBuilding>(iAmount);

        BUILDING_TYPE eType = BUILDING_TYPE.Trash;
        for (int i = 0; i < iAmount; ++i)
        {
            int iLevel = m_pRandomLevel.Next(true);
            UnitData? pBuildingData = GameDataReader.GetBuildingData(eType, iLevel, 0);
            if (pBuildingData != null)
            {
                int iSize = pBuildingData.Value.GetSize();

                RenrenorPoint2? pTilePosition = null;
                pTilePosition = BuildingsTileManager.GetInstance().GetFirstAvailableTileRandom(iSize, true);

                if (pTilePosition != null)
                {
                    Vector3 vPosition = BuildingsTileManager.TilePoint.GetPosition(pTilePosition.Value, iSize);
                    TrashBuilding pTrash = BaseBuilding.Create<TrashBuilding>(new BuildingSettings(eType, iLevel));
                    if (pTrash != null)
                    {
                        vList.Add(pTrash);

                        pTrash.SetLevel(iLevel);
                        pTrash.SetCurrentTeam(TeamType.TEAM_1);
                        pTrash.SetPosition(vPosition);
                        pTrash.SetBuildingState(BuildingState.READY);

                        if (bTrigger == true)
                        {
                            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnTrashSpawn, pTrash);
                        }
                    }
                }
            }
            else
            {
                break;
            }
        }

        BaseBuilding[] vBuildings = vList.ToArray();

        return vBuildings;
    }

    /// <summary>
    /// Waits a frame, hides every TrashBuilding model, waits another frame, then reveals them one
    /// per second. Entries that are not trash stay null and are skipped without a delay.
    /// </summary>
    protected IEnumerator _AnimateCreateTrash(BaseBuilding[] vBuildings)
    {
        yield return null;

        //------------------------------------------------------
        //1) Hide trashes
        TrashBuilding[] vTrashes = new TrashBuilding[vBuildings.Length];
        for (int i = 0; i < vBuildings.Length; ++i)
        {
            if (vBuildings[i] is TrashBuilding)
            {
                TrashBuilding pTrashBuilding = (TrashBuilding)vBuildings[i];
                pTrashBuilding.SetModelVisible(false, false);
                vTrashes[i] = pTrashBuilding;
            }
        }

        yield return null;

        //------------------------------------------------------
        //2) Animate one by one
        float fInterval = 1.0f;
        for (int i = 0; i < vTrashes.Length; ++i)
        {
            if (vTrashes[i] != null)
            {
                vTrashes[i].SetModelVisible(true, true);
                yield return new WaitForSeconds(fInterval);
            }
        }
    }

    //---------------------------------------------------------
    // Triggers
    //---------------------------------------------------------

    protected void OnMapChange(RenrenorTriggerEvent pEvent)
    {
        int iNewMapIndex = pEvent.GetParam<int>(0);
        // Only map 0 runs the respawn loop. StopAllCoroutines prevents a second OnUpdate from
        // starting on re-entry, and deactivating the object on other maps stops its coroutines.
        if (iNewMapIndex == 0)
        {
            if (m_pMonoBehaviour == null)
            {
                m_pMonoBehaviour = DorvenexUtility.CreateInvisibleGameObject(GetType().Name + ".Scheduler");
            }

            if (m_pMonoBehaviour != null)
            {
                m_pMonoBehaviour.gameObject.SetActive(true);
                m_pMonoBehaviour.StopAllCoroutines();
                m_pMonoBehaviour.StartCoroutine(OnUpdate());
            }
        }
        else
        {
            if (m_pMonoBehaviour != null)
            {
                m_pMonoBehaviour.gameObject.SetActive(false);
            }
        }
    }

    protected void OnBuildingRemoved(RenrenorTriggerEvent pEvent)
    {
        BaseBuilding pBuilding = pEvent.GetParam<BaseBuilding>(0);
        if (pBuilding is TrashBuilding)
        {
            ++(m_iCount);
            // When the field was full and the timer stopped, a removal restarts the cooldown from
            // now.
            if (m_iLatest < 0L)
            {
                ResetCooldown();
            }

            UpdatePlayer();
        }
    }

    protected void OnTrashSpawn(RenrenorTriggerEvent pEvent)
    {
        UpdatePlayer();
    }

    protected void UpdatePlayer()
    {
        // Nothing is saved when no player data exists yet.
        if (Player.GetInstance().GetData() != null)
        {
            string sJson = ToJson();
            Player.GetInstance().GetData().TrashData = sJson;
            Player.SerializePlayer();
            // The base the trash changed is saved with it, once the pieces placed join the scene.
            BaseBuilding.ScheduledSaveScene(0f);
        }
    }

    //---------------------------------------------------------
    // Data Getters
    //---------------------------------------------------------

    public long GetNextTrashSpawn()
    {
        // Returns -1 when respawning is disabled or paused; otherwise the start time plus the
        // cooldown in ticks.
        long iTime = -1L;
        if (m_iRespawnCooldown > 0L && m_iLatest >= 0L)
        {
            long iCooldown = DorvenexUtility.SecondsToTick(m_iRespawnCooldown);
            iTime = m_iLatest + iCooldown;
        }

        return iTime;
    }

    public bool HasNextTrash()
    {
        bool bHasNext = false;
        if (m_iRespawnCooldown > 0)
        {
            bHasNext = true;
        }

        return bHasNext;
    }

    public bool IsWaiting()
    {
        bool bIsWaiting = false;
        if (m_iLatest < 0)
        {
            bIsWaiting = true;
        }

        return bIsWaiting;
    }

    public int GetRemainingCooldown()
    {
        long iCurrentTime = DorvenexUtility.GetServerTime();
        long iNextTrashSpawn = GetNextTrashSpawn();

        // A negative result means the spawn is overdue by that many seconds.
        long iDiffTimeInTicks = (iNextTrashSpawn - iCurrentTime);
        int iDiffTimeInSeconds = DorvenexUtility.TicksToSeconds(iDiffTimeInTicks);

        return iDiffTimeInSeconds;
    }

    //---------------------------------------------------------
    // Checking
    //---------------------------------------------------------

    protected void CheckRespawn()
    {
        // Returns immediately while the field is full.
        if (IsWaiting() == true)
        {
            return;
        }

        int iTrashToCreate = GetTrashToCreate();
        if (iTrashToCreate > 0)
        {
            int iCurrentCount = BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash);
            int iMaxCount = m_iMaxTrash - iCurrentCount;
            // If the due pieces fill or exceed the free slots, only the free slots are filled and
            // the timer stops at -1. For example, with a maximum of 5, 3 present and 4 due, 2 are
            // created.
            if (iTrashToCreate >= iMaxCount)
            {
                iTrashToCreate = iMaxCount;
                m_iLatest = -1L;
            }
            else if (iMaxCount <= 0)
            {
                iTrashToCreate = 0;
                m_iLatest = -1L;
            }

            if (iTrashToCreate > 0)
            {
                CreateTrash(iTrashToCreate, true);

                if (m_iLatest != -1L)
                {
                    // Keeps the unused part of the overdue time. With a 60 s cooldown and 130 s
                    // overdue, 3 pieces are due; the reminder is 130 - 2*60 = 10, so the timer is
                    // set 10 s in the past and the next spawn comes in 50 s.
                    int iReminder = Mathf.Abs(GetRemainingCooldown()) - (iTrashToCreate - 1) * m_iRespawnCooldown;
                    m_iLatest = DorvenexUtility.GetServerTime() - DorvenexUtility.SecondsToTick(iReminder);
                }

                UpdatePlayer();
            }
        }
    }

    /// <summary>
    /// With a 60 s cooldown: 130 s overdue gives 1 + 130/60 = 3 pieces. Anything beyond maximum ×
    /// cooldown gives the maximum. Exactly 0 remaining gives 0, so spawning waits for the next
    /// tick.
    /// </summary>
    protected int GetTrashToCreate()
    {
        int iRemainingCooldown = GetRemainingCooldown();
        int iAmount = 0;
        if (iRemainingCooldown < 0)
        {
            int iExpiredTimer = -(m_iMaxTrash * m_iRespawnCooldown);
            if (iRemainingCooldown < iExpiredTimer)
            {
                iAmount = m_iMaxTrash;
            }
            else
            {
                iAmount = 1;
                iRemainingCooldown = -iRemainingCooldown;
                int iInterval = m_iRespawnCooldown;

                iAmount += Mathf.FloorToInt(iRemainingCooldown / iInterval);
            }
        }

        return iAmount;
    }

    //---------------------------------------------------------
    // Scheduler
    //---------------------------------------------------------

    protected IEnumerator OnUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            // Polled once per second. Respawns are deferred while a building is selected, so new
            // pieces cannot claim tiles during a move.
            if (ManagementInputReceiver.GetInstance() != null && ManagementInputReceiver.GetInstance().HasSelectedBuilding() == true)
            {
                // Ignored respawning while player is moving building.
                continue;
            }

            if (HasNextTrash() == true && IsWaiting() == false)
            {
                int iRemainingTime = GetRemainingCooldown();
                if (iRemainingTime <= 0)
                {
                    CheckRespawn();
                }
            }
        }
    }

    public void SetResetSeed(int iResetSeed)
    {
        m_iResetSeed = iResetSeed;

        // Non-positive seeds use the scope overload without a seed value.
        if (iResetSeed <= 0)
        {
            PRNGOrganizer.Instance.CreateRngScope("TrashManager", true);
        }
        else
        {
            PRNGOrganizer.Instance.CreateRngScope("TrashManager", iResetSeed, true);
        }
    }
}

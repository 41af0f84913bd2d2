/*
 * Plays back a recorded battle by handing its timed actions to handlers that are found by
 * reflection. InitializeReplay sorts the recording's actions and loads seeds, buildings,
 * defenders, army and owner into the scene. Play clones the recording, prepares hero pools and
 * resource counts, and arms the start. UpdateReplay runs each frame: it measures time from the
 * first update after Play and removes and dispatches every action that has come due. A delay that
 * only grows shifts later actions and the end time when actions fire late. Speed changes multiply
 * Time.timeScale and ResetReplaySpeed divides them back out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

public class ReplayPlaybackDevice
{
    //----------------------------- VARIABLES -----------------------------//
    
    private bool m_bShouldStartThisFrame = false;

    /// <summary>
    /// One handler per action type, built once in the constructor.
    /// </summary>
    private Dictionary<ReplayBattleActionType, ReplayBattleActionHandler> m_dHandlers = null;

    /// <summary>
    /// The factor now multiplied into Time.timeScale, kept so it can be divided back out.
    /// </summary>
    private float m_fCurrentReplaySpeedScale = 1f;
    private float m_fPlayingTime = 0f;
    private float m_fStartPlayingTime = 0f;
    /// <summary>
    /// How late the last dispatched action fired. It is added both to later actions' due times and
    /// to the end time.
    /// </summary>
    private float m_fTimeDelayed = 0f;
    private float m_fTotalDelay = 0f;

    private BattleLog m_pBattleToPlay = null;

    private ReplayRecording m_pCurrentPlayingRecording = null;
    private ReplayRecording m_pRecordingToPlay = null;

    //-------------------------- ENCAPSULATION ---------------------------//

    public bool IsFinished
    {
        get;
        set;
    }

    public bool IsPaused
    {
        get
        {
            return IsPlaying && GameModeChanger.IsBattlePaused();
        }
    }

    public bool IsPlaying
    {
        get
        {
            return (m_pCurrentPlayingRecording != null);
        }
    }

    //---------------------------- METHODS ------------------------------//

    public ReplayPlaybackDevice()
    {
        m_dHandlers = new Dictionary<ReplayBattleActionType, ReplayBattleActionHandler>();

        // Only the assembly that contains this class is scanned.
        Type pCurrentAssembly = GetType();

        foreach (Type pType in pCurrentAssembly.Assembly.GetTypes())
        {
            if (pType.IsSubclassOf(typeof(ReplayBattleActionHandler)))
            {
                // Only subclasses that carry the attribute are registered, using the first
                // attribute found. Two handlers for the same action type make Dictionary.Add
                // throw, and each handler needs a parameterless constructor for
                // Activator.CreateInstance.
                object[] pEntityAttributes = pType.GetCustomAttributes(typeof(ReplaySystemAttributes.ReplayBattlActionHandlerAttribute), true);

                if (pEntityAttributes.Length > 0)
                {
                    ReplaySystemAttributes.ReplayBattlActionHandlerAttribute pAttributeInstance = (ReplaySystemAttributes.ReplayBattlActionHandlerAttribute)pEntityAttributes[0];

                    ReplayBattleActionType eAction = pAttributeInstance.m_eActionType;

                    ReplayBattleActionHandler pHandlerInstance = (ReplayBattleActionHandler)Activator.CreateInstance(pType);

                    m_dHandlers.Add(eAction, pHandlerInstance);
                }
            }
        }
    }

    public BattleLog GetBattleData()
    {
        return m_pBattleToPlay;
    }

    public ReplayRecording GetCurrentRecording()
    {
        return m_pCurrentPlayingRecording;
    }

    public ReplayRecording GetRecordingData()
    {
        return m_pRecordingToPlay;
    }

    public long GetRemainingTime()
    {
        if (m_pCurrentPlayingRecording == null)
        {
            return 0L;
        }

        // End time minus playing time plus delay, truncated toward zero by the cast: an end of
        // 180, playing time 60.4 and delay 0.5 give 120.1, which becomes 120.
        return (long)(m_pCurrentPlayingRecording.m_fEndTime - (m_fPlayingTime) + m_fTimeDelayed);
    }

    public void InitializeFromFile(string pFileName)
    {
        string sContent = FileManager.LoadFile(pFileName);

        ReplayRecording pRecording = new ReplayRecording();

        pRecording.FromCompressedJson(sContent);

        InitializeReplay(pRecording);
    }

    public void InitializeReplay(ReplayRecording pRecording)
    {
        // A null recording leaves the previous state, including IsFinished, untouched.
        if (pRecording == null)
        {
            return;
        }

        IsFinished = false;

        m_pRecordingToPlay = pRecording;

        //Sort all actions by time (To make sure they are played in ascending time order)
        m_pRecordingToPlay.m_lActions.Sort(delegate(ReplayBattleAction action1, ReplayBattleAction action2)
        {
            // CompareTo gives a consistent ordering, so fractional time gaps are not truncated to
            // 0 and equal times compare as equal.
            return action1.m_iOccurredTime.CompareTo(action2.m_iOccurredTime);
        });

        // The PRNG scopes start from the seeds stored in the recording.
        PRNGOrganizer.Instance.InitializeAllScopes(m_pRecordingToPlay.m_dSeedsDictionary);

        SceneBuildingInfo.LoadBuildings(pRecording.m_sBuildingLayoutJson, pRecording.m_eTeamToLoad);

        SceneBuildingInfo.LoadDefendersFactory(pRecording.m_sDefensorJsonData, ARMY_TYPE.Default);

        SceneBuildingInfo.LoadDefendersFactory(pRecording.m_sClanDefensorJsonData, ARMY_TYPE.Clan);

        ArmyData pDefaultArmyData = SceneBuildingInfo.LoadArmyData(pRecording.m_sArmyDataJson, false);

        TroopsManager.GetInstance().SetAvailableArmy(pDefaultArmyData);

        TroopsManager.GetInstance().SetHeroConfigs(
            m_pRecordingToPlay.m_eHeroSpawnType,
            m_pRecordingToPlay.m_pSpawnHeroUnitData,
            m_pRecordingToPlay.m_pSpawnHeroInfo
        );

        SceneBuildingInfo.SetOwnerPlayer(m_pRecordingToPlay.m_sDefenderPlayerInfoJson);
    }

    public void Pause()
    {
        ResetReplaySpeed();

        GameModeChanger.SetBattlePaused(true);
    }

    public void Play()
    {
        if (m_pRecordingToPlay == null)
        {
            throw new Exception("No replay was initialized to play");
        }

        // UpdateReplay removes actions from m_pCurrentPlayingRecording's list as it dispatches
        // them. From here IsPlaying is true.
        m_pCurrentPlayingRecording = m_pRecordingToPlay.Clone();

        // Troop control stays off during playback, and Stop turns it back on.
        TroopsManager.GetInstance().SetEnabled(false);

        //Default Hero
        if (m_pCurrentPlayingRecording.m_eHeroSpawnType != HeroType.NotUsed8)
        {
            UnitsFactory.CreateHeroPools(2, 2, new HeroType[] { m_pCurrentPlayingRecording.m_eHeroSpawnType });
        }
        //Defender Hero
        if (m_pCurrentPlayingRecording.m_pSpawnDefensorHeroInfo.GetHeroType() != HeroType.Undefined)
        {
            UnitsFactory.CreateHeroPools(2, 2, new HeroType[] { m_pCurrentPlayingRecording.m_pSpawnDefensorHeroInfo.GetHeroType() });
        }

        Dictionary<int, BaseUnity> dFightingUnits = GameWorld.GetUnitsManager().m_dFightingUnits;

        // Keys are unit ids that are parsed to int. An id with no matching fighting unit makes the
        // dictionary indexer throw. Collectors get an undefined resource type, while stores keep
        // their own.
        foreach (object key in m_pRecordingToPlay.m_dResourceCountData.Keys)
        {
            BaseUnity pTarget = dFightingUnits[int.Parse(key.ToString())];

            if (pTarget is ResourceColletor)
            {
                ResourceColletor pResourceCollector = (ResourceColletor)pTarget;
                pResourceCollector.SetResourceCount(int.Parse(m_pRecordingToPlay.m_dResourceCountData[key].ToString()), RESOURCE_TYPE.Undefined);
            }
            else if (pTarget is StoreBuilding)
            {
                StoreBuilding pStoreBuilding = (StoreBuilding)pTarget;
                pStoreBuilding.SetResourceCount(int.Parse(m_pRecordingToPlay.m_dResourceCountData[key].ToString()), pStoreBuilding.GetResourcesType());
            }
        }
        
        BattleInspector.GetInstance().GetBattleCalculator().SetMaxStealableNano(m_pRecordingToPlay.m_iMaxStealableNano);
        BattleInspector.GetInstance().GetBattleCalculator().SetMaxStealableThorium(m_pRecordingToPlay.m_iMaxStealableThorium);

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnReplayStarted);

        // The start time is taken on the next UpdateReplay, so playing time counts from the first
        // frame that runs playback and not from this call.
        m_bShouldStartThisFrame = true;
        m_fPlayingTime = 0f;
        m_fTimeDelayed = 0f;
        m_fTotalDelay = 0f;
    }

    public void Play(ReplayRecording pRecording)
    {
        InitializeReplay(pRecording);
        Play();
    }

    public void ResetReplaySpeed()
    {
        // Does nothing while paused. After ScaleReplaySpeed(2), a timeScale of 2 is divided back
        // to 1 and the factor returns to 1.
        if (!IsPaused)
        {
            Time.timeScale /= m_fCurrentReplaySpeedScale;
            m_fCurrentReplaySpeedScale = 1f;
        }
    }

    public void Resume()
    {
        GameModeChanger.SetBattlePaused(false);
    }

    public void ScaleReplaySpeed(float pScaleFactor)
    {
        if (!IsPaused)
        {
            // Resetting first keeps the factors from compounding: scaling by 2 and then by 3
            // leaves a timeScale of 3, not 6.
            ResetReplaySpeed();
            m_fCurrentReplaySpeedScale = pScaleFactor;
            Time.timeScale *= pScaleFactor;
        }
    }

    public void SetBattleData(BattleLog pLog)
    {
        m_pBattleToPlay = pLog;
    }

    public void Stop()
    {
        // Clearing this ends IsPlaying, so UpdateReplay returns early from then on.
        m_pCurrentPlayingRecording = null;

        IsFinished = true;

        ResetReplaySpeed();

        TroopsManager.GetInstance().SetEnabled(true);

        GameWorld.GetUnitsManager().SetAllUnitsStopped(true);

        BattleInspector.GetInstance().FinishBattle();

        //Stops any animation that might've become screwed by replays speeds
        Time.timeScale = m_fCurrentReplaySpeedScale;
    }

    public void UpdateReplay()
    {
        if (!IsPlaying)
        {
            return;
        }

        // True only on the first update after Play.
        if (m_bShouldStartThisFrame)
        {
            m_bShouldStartThisFrame = false;
            m_fStartPlayingTime = Time.time;
        }

        m_fPlayingTime = Time.time - m_fStartPlayingTime;

        // The finish test comes before dispatch, so actions still queued past the delayed end time
        // are never played.
        if (m_fPlayingTime > (m_pCurrentPlayingRecording.m_fEndTime + m_fTimeDelayed))
        {
            Debug.Log("Finished replay");

            OnRecordingFinished();
            return;
        }

        // Drains every action that is due this frame. An action type with no handler is still
        // removed, just not reproduced.
        for (ReplayBattleAction pAction = GetActionToUse(); pAction != null; pAction = GetActionToUse())
        {
            if (m_dHandlers.ContainsKey(pAction.m_eType))
            {
                m_dHandlers[pAction.m_eType].ReproduceAction(m_pCurrentPlayingRecording, pAction);
            }
        }
    }

    /// <summary>
    /// Virtual so a subclass can change what happens when the end time is passed.
    /// </summary>
    protected virtual void OnRecordingFinished()
    {
        Stop();

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnReplayFinished);
    }

    private ReplayBattleAction GetActionToUse()
    {
        if (IsPlaying)
        {
            // Only the front action is checked, which relies on InitializeReplay having sorted the
            // list by time.
            if (m_pCurrentPlayingRecording.m_lActions.Count > 0)
            {
                ReplayBattleAction pAction = m_pCurrentPlayingRecording.m_lActions[0];
                if (m_fPlayingTime >= (pAction.m_iOccurredTime + m_fTimeDelayed))
                {
                    // The delay is replaced, not added to, and it never shrinks. For example, if
                    // an action at 10 fires at playing time 10.3, the delay becomes 0.3, so an
                    // action at 12 comes due at 12.3 and the end time also moves by 0.3.
                    m_fTimeDelayed = m_fPlayingTime - pAction.m_iOccurredTime;
                    m_fTotalDelay += m_fTimeDelayed;

                    m_pCurrentPlayingRecording.m_lActions.RemoveAt(0);

                    return pAction;
                }
            }
        }
        else
        {
            Debug.Log("No recording found!");
        }

        return null;
    }
}

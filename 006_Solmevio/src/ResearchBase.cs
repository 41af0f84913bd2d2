using UnityEngine;
using System.Collections;

/**
    Manager of the Research Center building
*/
public abstract class ResearchBase : BaseBuilding
{
    // START OF MEMBERS ================================================

    // Research start time
    protected EncodedLong m_iResearchStartTime;

    // Research duration
    protected EncodedLong m_iResearchDuration;

    // Research target
    protected object m_eResearchingTarget;

    // [Delegate]
    protected CommonDefs.SimpleCommand m_delOnResearchDone;
    
    // [1.1.3][Code refactoring]
    protected abstract UnitData? GetTargetData(object researchTarget);

    // END OF MEMBERS ================================================
    
    // START OF CONSTRUCTORS ------------------------------------------

    /** Default constructor */
    protected ResearchBase()
    {
        ;
    }

    // END OF CONSTRUCTORS ------------------------------------------
    
    // START OF METHODS OVERRIDE ------------------------------------

    /* Function receives tick every frame */
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        
        // [1.1.1][Game Mode Refactoring] Only needed in Management mode
        if (GameModeChanger.IsManaging())
        {
            // Remaining time is clamped at 0, so this fires on the first fixed tick at or after
            // the deadline. OnResearchDone sets the start time to -1, which makes IsResearching
            // false and stops it firing again.
            if (IsResearching() && GetResearchRemainingTime() == 0)
            {
                OnResearchDone();
            }
        }
    }

    /** Get the building state into ToJsonHashtableTask() */
    public override Hashtable[] ToJsonHashtableTask()
    {
        // This table is never filled. Only the base state is serialised, and the research is
        // restored from the saved task instead.
        Hashtable stateData = new Hashtable();

        // Append the common data
        return base.ToJsonHashtableTask();
    }

    /** Get the building state from JsonObjectHelper [ONLY APPEND] */
    public override void FromJsonObjectTask(JsonObjectHelper data)
    {
        base.FromJsonObjectTask(data);

        // [1.1.4][Game Mode Refactoring] Only needed in Management mode
        if (GameModeChanger.IsManaging())
        {
            if (data.IsInitialized())
            {
                // Get the task type
                TASK_TYPE eTaskType = data.GetEnum<TASK_TYPE>("e_task_type");

                switch (eTaskType)
                {
                case TASK_TYPE.Research:
                    // Get the task data
                    BuildingTask researchTask = new BuildingTask(this, TASK_TYPE.Research);
                    researchTask.FromJsonObject(data);

                    // Init research task
                    m_iResearchStartTime = researchTask.GetRequestedTime();

                    // Get the task details
                    if (researchTask.GetTaskDetails().Count == 0)
                    {
                        Debug.LogError("Can't find UPGRADE details!", gameObject);
                    }
                    else
                    {
                        JsonObjectHelper taskDetails = new JsonObjectHelper(researchTask.GetTaskDetails()[0]);

                        // The target is read back as the string written by ToString in
                        // StartResearch, not as the enum. Subclasses must parse it, as
                        // GetResearchingEnemy does.
                        m_eResearchingTarget = taskDetails.ToHashtable()["eResearchingTarget"];

                        // A missing "iTotalDuration" falls back to -1 seconds before tick
                        // conversion, so the loaded duration can be negative and the remaining
                        // time then clamps to 0 at once.
                        m_iResearchDuration = (EncodedLong)DorvenexUtility.SecondsToTick(taskDetails.GetInt("iTotalDuration", -1));

                        m_lBuildingTask.Add(researchTask);
                        
                        UpdateProgressBalloon();

                        UpdateModelAnimation();
                    }
                    break;
                }
            }
        }
    }
    
    /** Get whether may show progress balloon */
    protected override bool MayShowProgressBalloon()
    {
        // Base condition
        if (base.MayShowProgressBalloon())
        {
            return true;
        }

        // Marked as researching
        if (IsResearching())
        {
            return true;
        }
        
        // Otherwise
        return false;
    }
    
    // END OF METHODS OVERRIDE --------------------------------------

    // START OF METHODS ---------------------------------------------

    /**
        Start a research
    */
    protected void StartResearch(object researchTarget)
    {
        // Only one research can run at a time. A second call while one is running does nothing and
        // charges nothing.
        if (IsResearching() == false)
        {
            // Start the task
            BuildingTask researchTask = new BuildingTask(this, TASK_TYPE.Research);
            Hashtable taskDetails = new Hashtable();

            UnitData? researchData = GetTargetData(researchTarget);

            // An unknown target type or missing data for the current level leaves no task, no cost
            // and no state change. Callers detect this through IsResearching.
            if (researchData != null)
            {
                // Research time
                int iResearchTime = researchData.Value.GetBuildTime();
                // The duration is stored in seconds as a string and read back with GetInt on load.
                // It is converted to ticks only in memory.
                taskDetails.Add("iTotalDuration", iResearchTime.ToString());

                // Researching target
                taskDetails.Add("eResearchingTarget", researchTarget.ToString());
                researchTask.GetTaskDetails().Add(taskDetails);

                // Pay the resources
                if (researchData.Value.HasPriceThorium())
                {
                    // The thorium price is recorded as gold and the nano price as elixir on the
                    // task.
                    researchTask.SetSpentGold(researchData.Value.GetPriceThorium());
                }
                if (researchData.Value.HasPriceNano())
                {
                    researchTask.SetSpentElixir(researchData.Value.GetPriceNano());
                }

                // Update research data
                m_iResearchDuration = DorvenexUtility.SecondsToTick(iResearchTime);
                // Start time comes from server time, the same clock GetResearchRemainingTime
                // subtracts from, so progress stays consistent after a reload.
                m_iResearchStartTime = DorvenexUtility.GetServerTime();

                // Mark research as on-going
                researchTask.SetRunning(true);

                // Assign a new task id
                researchTask.ApplyNewId();

                // Add task to collection
                m_lBuildingTask.Add(researchTask);

                // Save the task now
                WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Task, researchTask.ToJson());

                // Apply immediate
                WebServiceHandler.GetInstance().SyncServer(-1, OnRegisterTaskResponse);

                // Mark the researching target
                m_eResearchingTarget = researchTarget;

                // Save the task
                SaveTasks();

                UpdateProgressBalloon();
                
                UpdateModelAnimation();
            }
        }
    }
    
    /** Get the research remaining time (return -1 if no on-going research) */
    public long GetResearchRemainingTime()
    {
        if (!IsResearching())
        {
            return -1;
        }

        // Get duration
        long iDuration = m_iResearchDuration;

        // Get remaining tick
        long iRemainingTick = DorvenexUtility.GetServerTime() - m_iResearchStartTime;

        // > 0 -> remaining duration
        long iRemainingTime = iDuration - iRemainingTick;

        // Can't be less than 0
        return System.Math.Max(0, iRemainingTime);
    }

    /** Get whether there's on-going research */
    public bool IsResearching()
    {
        // Start time doubles as the researching flag. Any positive value means researching, and
        // OnResearchDone writes -1 to clear it. A start time of 0 or below therefore never counts
        // as a research.
        return (m_iResearchStartTime > 0);
    }
    
    /** Add on research done callback */
    public void SetOnResearchDoneDelegate(CommonDefs.SimpleCommand del = null)
    {
        m_delOnResearchDone = del;
    }

    /** Handle function when the research done */
    protected virtual void OnResearchDone()
    {
        // Remove the researching status
        m_iResearchStartTime = -1;
        m_iResearchDuration = -1;
        
        GlobalTextInfo.GetInstance().AddText(Lokaki.GetText("HEADERNOTIF_Research_Complete"));
        
        // Check the task
        ArrayList lTaskRemove = RemoveTasks(TASK_TYPE.Research);
        
        // Save the task
        SaveTasks();
        
        // Remove from WS
        WebServiceHandler.GetInstance().RemoveTasks(MiniJSON.JsonEncode(lTaskRemove), TASK_TYPE.Research, false);

        UpdateProgressBalloon();

        // [Delegate]
        if (m_delOnResearchDone != null)
        {
            m_delOnResearchDone();
        }
    }

    /** [CHEAT] Finish up the current research */
    public void FinishCurrentResearch()
    {
        // [1.1.3][Game Mode Refactoring] Only needed in Management mode
        if (GameModeChanger.IsManaging())
        {
            if (IsResearching())
            {
                OnResearchDone();
                VelsaniaAudioList.GetInstance().Play("Narrator_ResearchCompleted");
            }
        }
    }
    
    /** Get the researching target name (abstract) */
    protected virtual string GetResearchingTargetName()
    {
        // Abstract
        return string.Empty;
    }
    
    /** Get the progress remaining tick */
    public override long GetProgressRemainingTick()
    {
        // Compare the remaining time
        long iRemainingTick = base.GetProgressRemainingTick();
        // A -1 from the base means no base progress is running, so research time takes its place.
        if (iRemainingTick == -1)
        {
            iRemainingTick = GetResearchRemainingTime();
        }
        
        // Default time
        return iRemainingTick;
    }
    
    /** Get the progress total [max] time */
    public override long GetProgressTotalTime()
    {
        // Compare the remaining time
        long iTotalTime = base.GetProgressTotalTime();
        // -1 means the base has no total. The research duration is shown only while a research
        // runs.
        if (iTotalTime == -1 && IsResearching())
        {
            return m_iResearchDuration;
        }
        
        // Default time
        return iTotalTime;
    }
    
    /** Get the state text */
    public override string GetStateText()
    {
        // Base
        string sState = base.GetStateText();

        // Additional
        if (!IsUpgrading() && string.IsNullOrEmpty(sState))
        {
            if (IsResearching() && string.IsNullOrEmpty(sState))
            {
                sState = Lokaki.GetText("POPUPINFO_ResearchingUnits").Replace("<UnitName>", GetResearchingTargetName());
            }
        }

        // Return
        return sState;
    }

    // END OF METHODS -----------------------------------------------
}

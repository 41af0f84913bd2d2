/*
 * Finishes queued unit training across factories and estimates how long the remaining training
 * will take. Factories register through AddQueue, which schedules ProcessTasks. Each pass of
 * ProcessTasks looks at the factories whose current unit is done and fits the army's remaining
 * capacity, picks the one that finished earliest and trains one unit of it through
 * FinishArmyTrain; afterwards the registration list is emptied. A finished unit that lacks room
 * pauses its factory's task, and in managing mode the task is saved and synced.
 * CalculateRemainingTime ignores the queue and reads all factory buildings, simulating them side
 * by side when capacity cannot hold everything in training.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArmyProductionController 
{
    /// <summary>
    /// Created lazily by GetInstance; Clear nulls it, so the next GetInstance starts with an empty
    /// factory list.
    /// </summary>
    private static ArmyProductionController m_instance;
    /// <summary>
    /// Factories waiting for a completion check; AddQueue keeps out duplicates and ProcessTasks
    /// clears the list at the end of every run.
    /// </summary>
    protected readonly List<NanoBotsFactory> m_lFactory = new List<NanoBotsFactory>();

    public static ArmyProductionController GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new ArmyProductionController();
        }
        return m_instance;
    }

    public static void Clear()
    {
        m_instance = null;
    }

    public void AddQueue(NanoBotsFactory pFactory)
    {
        if (!m_lFactory.Contains(pFactory))
        {
            m_lFactory.Add(pFactory);
            // A run is scheduled one fixed timestep ahead for each newly added factory; the
            // delegate is bound to this instance, so it still runs on it even after Clear has
            // dropped the singleton.
            Scheduler.ManagedExecute( "ArmyProductionController.ProcessTasks", new CommonDefs.SimpleCommand(this.ProcessTasks) , Time.fixedDeltaTime);
        }
    }

    protected void ProcessTasks()
    {
        long lCurrTime = DorvenexUtility.GetServerTime();
        // Caps the number of passes, and so the units finished, in one call; the warning below
        // fires when the cap is nearly used up.
        int iBack = 99999;
        int maxCreateCpacity = this.GetMaxCreateCapacity();
        // Check if we generate at least 1 enemy.
        bool atLeastOneJobDone = false;
        // Collects every unit finished in this call so the OnEnemyTrained trigger receives them
        // together.
        ArmyData trainArmy = new ArmyData();
  

        while (iBack-- > 0)
        {
            int iFinishedFirstIndex = -1;
            long lFinishedFastFirstTo = -1;
              // Read on every pass, after the previous pass's FinishArmyTrain, rather than once
              // before the loop.
              int iTotalSpace = this.GetTotalSpace();
	
            for (int i = 0; i < m_lFactory.Count; i++)
            {
                NanoBotsFactory pFactory = m_lFactory[i];
                if (pFactory == null)
                {


                    continue;
                }

                // Factories with an empty queue, a null head entry or an unfinished head are
                // removed, and i-- keeps the element shifted into slot i from being skipped.
                if (pFactory.GetTrainingArmyInfo().Count <= 0)
                {
                    m_lFactory.RemoveAt(i);
                    i--;
                    continue;
                }

                
                NanoBotsFactory.TrainingArmyInfo info = pFactory.GetTrainingArmyInfo()[0];
                if (info == null)
                {
                    m_lFactory.RemoveAt(i);
                    i--;
                    continue;
                }

                long lBuildingTimeMils = DorvenexUtility.SecondsToTick((int)info.m_iDuration);
                long lTimeSinceCreation = lCurrTime - pFactory.GetTrainingTask().GetRequestedTime();

                if (lTimeSinceCreation >= lBuildingTimeMils)
                {
                    //enemy must have been created at this point, we have to move enemy to the "train" (the level has to be at))
                    
                    int addition = DorvenexUtility.GetEnemySize(info.m_eEnemyType, (int)info.m_iLevel);

                    if (iTotalSpace + addition <= maxCreateCpacity)
                    {
                        // This leaves the time elapsed since completion, and the largest value
                        // wins, i.e. the unit that finished earliest; e.g. durations of 30s and
                        // 20s requested 40s and 50s ago give 10s and 30s, so the second factory is
                        // chosen.
                        lTimeSinceCreation -= lBuildingTimeMils;
                        if (lTimeSinceCreation > lFinishedFastFirstTo)
                        {
                            iFinishedFirstIndex = i;
                            lFinishedFastFirstTo = lTimeSinceCreation;
                        }
                    }
                    else
                    {

                        // The factory stays in the list but can't be picked this call, so once
                        // nothing else fits the loop ends.
                        if (pFactory.GetTrainingTask().IsRunning())
                        {
                            pFactory.GetTrainingTask().SetRunning(false);

                            // The paused task is pushed for saving and a server sync is requested
                            // only in managing mode.
                            if (GameModeChanger.IsManaging())
                            {
                                WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Task, pFactory.GetTrainingTask().ToJson(), -1.0f);
                                WebServiceHandler.GetInstance().SyncServer();
                            }
                        }


                      
                    }
                }
                else
                {
                    m_lFactory.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            // One unit is finished per pass; index 0 and amount 1 address the head of the chosen
            // factory's queue.
            if (iFinishedFirstIndex != -1)
            {
                NanoBotsFactory pFactory = m_lFactory[iFinishedFirstIndex];

                if (pFactory.GetTrainingArmyInfo() != null && pFactory.GetTrainingArmyInfo().Count > 0)
                {
                    NanoBotsFactory.TrainingArmyInfo info = pFactory.GetTrainingArmyInfo()[0];
                    if (info != null)
                    {
                        trainArmy.AddTroop(info.m_eEnemyType, (int)info.m_iLevel, 1, AvailableSkin.Default, HeroType.NOT_DEFINED);
                    }
                }
                this.FinishArmyTrain(pFactory, 0, 1);

                // Generated at least one enemy.
                atLeastOneJobDone = true;

            }
            else
            {
                // No finished unit fits, so the passes stop.
                break;
            }
        }

        // iBack ends at -1 once the cap is exhausted, so a value under 3 means the loop ran to or
        // near its limit.
        if (iBack < 3) 
		{
			Debug.LogWarning ("INFINITE LOOP");
			Debug.LogWarning ("INFINITE LOOP");
			Debug.LogWarning ("INFINITE LOOP");
			Debug.LogWarning ("INFINITE LOOP");
		}    


        // After this clear, a factory that is still training must be registered again through
        // AddQueue to be checked.
        m_lFactory.Clear();

        // Camp balloons, the trained event and push notifications are refreshed only when a unit
        // was actually finished.
        if (atLeastOneJobDone)
        {
            this.UpdateCamps();
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnEnemyTrained, trainArmy);
            PushNotificationEvents.UpdateFactory();

        }
		
    }


    /// <summary>
    /// Trains iTrainAmount units of the entry at iTrainIndex and sets the task's next requested
    /// time. After a full camp the timer restarts at the current server time, and for several units
    /// the requested time is kept. For one unit the time advances by that unit's duration so any
    /// overrun carries over: a request at T with a 30s duration becomes T+30s, and at T+45s the
    /// next unit already has 15s done.
    /// </summary>
    public void FinishArmyTrain(NanoBotsFactory pFactory, int iTrainIndex, int iTrainAmount)
    {
        long lNewTime = 0;
        BuildingTask pTask = pFactory.GetTrainingTask();
        if (pFactory.WasCampFull())
        {
            lNewTime = DorvenexUtility.GetServerTime();
            pFactory.SetCampWasFull(false);
        }
        else if (iTrainAmount > 1)
        {
            lNewTime = pTask.GetRequestedTime();
        }
        else
        {
            int iTime = (int)pFactory.GetTrainingArmyInfo()[iTrainIndex].m_iDuration;
            lNewTime = pTask.GetRequestedTime() + DorvenexUtility.SecondsToTick(iTime);
        }

        NanoBotsFactory.TrainingArmyInfo info = pFactory.GetTrainingArmyInfo()[iTrainIndex];
        int iTo = (int)info.m_iLevel;
        pFactory.OnTrain(info.m_eEnemyType, iTo, iTrainAmount);


        // A null task drops the factory from the list, and a paused task is resumed without
        // changing its time; only a running task gets the new requested time, and only when that
        // time is positive.
        if (pFactory.GetTrainingTask() == null)
        {
            m_lFactory.Remove(pFactory);
        }
        else if (!pFactory.GetTrainingTask().IsRunning())
        {
            pFactory.GetTrainingTask().SetRunning(true);
        }
        else if (lNewTime > 0)
        {
            pFactory.GetTrainingTask().SetRequestedTime(lNewTime);
        }

       

    }

    /// <summary>
    /// Refreshes each camp's progress balloon, skipping null entries; does nothing when there is no
    /// camp list.
    /// </summary>
    public void UpdateCamps()
    {
        EncodedList<BaseBuilding> pCamps = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.NanoBotsCamp);
        if (pCamps == null)
        {
            return;
        }

        for (int i = 0; i < pCamps.Count; i++)
        {
            if (pCamps[i] != null)
            {
                pCamps[i].UpdateProgressBalloon();
            }
        }
    }

    /// <summary>
    /// Sets bFinishesAll to whether all units in training fit the available space and returns the
    /// time until training ends or capacity fills. With no factory list it returns 0 and false; if
    /// no factory is training, the result stays at its initial -1.
    /// </summary>
    public long CalculateRemainingTime(out bool bFinishesAll)
    {
        int iMaxCapacity = DorvenexUtility.GetArmyAvailableSpace();
        EncodedList<BaseBuilding> pBuildings = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.NanoBotsFactory);
        if (pBuildings == null)
        {
            bFinishesAll = false;
            return 0;
        }

        bFinishesAll = true;    // assume it's true

        long iTempTime = -1;

        // first pass, check if it's possible to build all
        for (int i = 0; i < pBuildings.Count; i++)
        {
            if ((!(pBuildings[i] is NanoBotsFactory)))
            {
                continue;
            }

            NanoBotsFactory pFactory = ((NanoBotsFactory)pBuildings[i]);
            if (pFactory != null && pFactory.IsTraining())
            {
                int iAmount = pFactory.GetTrainingAmount();
                // Each training factory's amount is taken from capacity; the first overflow stops
                // this pass and switches to simulation.
                iMaxCapacity -= iAmount;
                if (iMaxCapacity < 0)
                {   // if go beyon capacity
                    bFinishesAll = false;
                    break;
                }

                // When everything fits, factories work in parallel, so the answer is the slowest
                // factory's remaining time.
                iTempTime = System.Math.Max(iTempTime, pFactory.GetRemainingTimeToCreateAll());
            }
        }


        if (bFinishesAll == false)
        {
            iTempTime = 0;
            iMaxCapacity = DorvenexUtility.GetArmyAvailableSpace();	// reset
            // Both arrays are indexed like pBuildings, with null slots for buildings that are not
            // factories or not training.
            NanoBotsFactory[] factories = new NanoBotsFactory[pBuildings.Count];
            Queue<ProductionItem>[] productions = new Queue<ProductionItem>[pBuildings.Count];

            for (int i = 0; i < factories.Length; i++)
            {
                if ((!(pBuildings[i] is NanoBotsFactory)))
                {
                    continue;
                }
                NanoBotsFactory factory = factories[i] = ((NanoBotsFactory)pBuildings[i]);
                if (factory.IsTraining())
                {
                    ArmyData.ArmyInfo[] infos = factory.GetTrainingArmyInfoArray();
                    Queue<ProductionItem> productionsQueue = new Queue<ProductionItem>(10);

                    for (int j = 0; j < infos.Length; j++)
                    {
                        ArmyData.ArmyInfo info = infos[j];
                        for (int k = 0; k < (int)info.m_iCount; k++)
                        {
                            // Units with no enemy data are left out of the queue, so they add
                            // neither time nor space.
                            UnitData? unitData = GameDataReader.GetEnemyData(info.m_eUnitType, (int)info.m_iLevel);
                            if (unitData != null)
                            {
                                ProductionItem pro = new ProductionItem();
                                pro.m_eEnemyType = info.m_eUnitType;
                                pro.m_iSpace = unitData.Value.GetSize();
                                if (j == 0 && k == 0)
                                {
                                    // if it's first one we must use time remaining to create the current
                                    pro.m_iDuration = factory.GetRemainingTimeToCreate();
                                }
                                else
                                {
                                    pro.m_iDuration = unitData.Value.GetBuildTimeInTicks();
                                }
                                productionsQueue.Enqueue(pro);
                            }
                        }
                    }
                    productions[i] = productionsQueue;
                }


            }
            // Simulated time used so far by each factory, in the same units as m_iDuration.
            long[] productionTimes = new long[pBuildings.Count];

            int iBack2 = 89875;
            // Each round takes the queued unit that would finish soonest across all factories.
            // E.g. with capacity 5, factory A holding units of space 2 taking 10 each, and factory
            // B one unit of space 3 taking 4: B finishes at 4 leaving 2, then A at 10 leaving 0,
            // giving 10.
            while (iBack2-- > 0 && iMaxCapacity > 0)
            {
                int fastestBuildingProductionIndex = -1;
                ProductionItem item;
                long fastestTime = long.MaxValue;
                for (int i = 0; i < productions.Length; i++)
                {
                    Queue<ProductionItem> productionsQueue = productions[i];
                    if (productionsQueue == null || productionsQueue.Count == 0)
                    {
                        continue;
                    }

                    item = productionsQueue.Peek();


                    // A head that no longer fits discards that whole queue and ends this round's
                    // scan; the factories after it are scanned again only if a unit was picked in
                    // this round.
                    if (iMaxCapacity < item.m_iSpace)
                    {
                        //remove the production queue because we got the max capacity and this is the fastest
                        productions[i] = null;
                        break;
                    }
                    long time = productionTimes[i] + item.m_iDuration;

                    if (time < fastestTime)
                    {
                        fastestBuildingProductionIndex = i;
                        fastestTime = time;
                    }

                }
                if (fastestBuildingProductionIndex == -1)
                {
                    break;
                }
                item = productions[fastestBuildingProductionIndex].Dequeue();

                iMaxCapacity -= item.m_iSpace;
                productionTimes[fastestBuildingProductionIndex] += item.m_iDuration;

                iTempTime = fastestTime;	//so the time will be the bigger time as all productions will finish at same time (unless a full capacity closes the loop)

            }

            // Logs when the round cap was nearly used up.
            if (iBack2 <= 3)
            {
                Debug.LogError("infinite loop");
            }
        }

        return iTempTime;
    }

    /// <summary>
    /// Virtual so a subclass can supply a different capacity, or a different used space, to
    /// ProcessTasks.
    /// </summary>
    protected virtual int GetMaxCreateCapacity()
    {
        return BuildingsInfoManager.GetInstance().GetMaxBotsCapacity();
    }

    protected virtual int GetTotalSpace()
    {
        return SceneBuildingInfo.GetArmyData().GetTotalSpace();
    }


    /// <summary>
    /// One simulated unit, with its space cost and duration; the first item of each queue uses the
    /// time left on the unit already in progress.
    /// </summary>
    protected class ProductionItem
    {
        public EnemyType m_eEnemyType;
        public long m_iDuration;
        public int m_iSpace;
    }

}

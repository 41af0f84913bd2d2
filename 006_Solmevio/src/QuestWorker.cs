/*
 * Quest that completes once every worker is busy, checked each time a building upgrade starts; it
 * offers no shortcut.
 */
using UnityEngine;


/// <summary>
/// 
/// </summary>
public class QuestWorker : QuestDelegate
{
    /// <summary>
    /// 
    /// </summary>
    public QuestWorker()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // init hooks
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeStart, OnBuildingUpgradeStart);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        string sTitle = Lokaki.GetText(1583);
        return sTitle;
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override bool HasShortcut()
    {
        return false;
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnBuildingUpgradeStart(RenrenorTriggerEvent pEvent)
    {
        // get amount of free worker
        int iBuildingWorkers = 0; 
        int iTotalWorkers = 0;

        if (BuildingsInfoManager.GetInstance() != null)
        {
            // Busy workers come from BuildingsInfoManager and the total from the player data; each
            // count stays 0 if its source is unavailable.
            iBuildingWorkers = BuildingsInfoManager.GetInstance().GetBusyWorkersAmount();
        }

        if (Player.GetInstance().GetData() != null)
        {
            iTotalWorkers = Player.GetInstance().GetData().GetWorkerAmount();
        }

        // When busy workers reach or exceed the total, progress is set straight to the goal
        // instead of being added. Example: 3 busy of 3 completes the quest, 2 of 3 does not, and
        // with both sources missing, 0 >= 0 also sets the goal.
        if (iBuildingWorkers >= iTotalWorkers)
        {
            // all workers busy
            if (m_pQuestData != null)
            {
                m_pQuestData.SetProgress(GetGoal());
            }
        }
    }
}

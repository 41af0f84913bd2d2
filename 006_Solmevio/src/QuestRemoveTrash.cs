/*
 * Runs a quest that counts removed trash buildings and offers a shortcut that selects the cheapest
 * usable one. OnEnable hooks building removal, and OnBuildingRemoved adds one progress per removed
 * TrashBuilding. ExecuteShortcut gets a target from GetCheaperTrash and selects it after a delay.
 * While more removals are still needed, it also hooks upgrade starts, so that starting an upgrade
 * on a trash building reruns the shortcut for the next one. m_iSelectedCount is shared by these
 * calls and counts shortcut selections.
 */
using UnityEngine;
using System;

/// <summary>
/// 
/// </summary>
public class QuestRemoveTrash : QuestDelegate
{   
    /// <summary>
    /// 
    /// </summary>
    protected int m_iSelectedCount;

    /// <summary>
    /// 
    /// </summary>
    public QuestRemoveTrash()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // init hooks
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingRemoved, OnBuildingRemoved);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        string sTitle = Lokaki.GetText(1601);
        return sTitle;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();

        // try to find trash
        BaseBuilding pTrash = GetCheaperTrash();

        if (pTrash != null)
        {
            // Selection is skipped only when the shortcut has already selected something and the
            // currently selected building is this same target, so repeated shortcut calls do not
            // reselect it.
            bool bSelect = true;


            // don't reselect if not necessary
            if (ManagementInputReceiver.GetInstance() != null
                && ManagementInputReceiver.GetInstance().HasSelectedBuilding()
                && m_iSelectedCount > 0
                && ManagementInputReceiver.GetInstance().GetSelectedBuilding() == pTrash)
            {
                bSelect = false;
            }


            if (bSelect)
            {
                // close existing popups
                UIPopupManager.GetInstance().CloseAllPopups();

                // select building
                Scheduler.Execute(delegate()
                {
                    // Runs 0.4 seconds later, after CloseAllPopups has already been called above.
                    SelectBuilding(pTrash);
                }, 0.4f);

                // increase select count
                m_iSelectedCount++;

                // The hook is removed first and re-added only while m_iSelectedCount plus stored
                // progress is below the goal. Example: goal 3, progress 1, count now 1 gives 2 <
                // 3, so the hook is added. The next shortcut raises the count to 2, giving 3, so
                // the hook stays off.
                RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeStart, OnBuildingUpgradeStart);

                int progress = m_iSelectedCount + GetProgress();
                if (progress < GetGoal())
                {
                    // redirect to next building if needed
                    RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeStart, OnBuildingUpgradeStart);
                }
            }
        }
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnBuildingRemoved(RenrenorTriggerEvent pEvent)
    {
        // if trashBuilding, add progress
        if (pEvent.HasParam<TrashBuilding>(0))
        {
            AddProgress(1);
        }
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnBuildingUpgradeStart(RenrenorTriggerEvent pEvent)
    {
        // if trashBuilding, redirect to next building
        BaseBuilding pBuilding = pEvent.GetParam<BaseBuilding>(0);
        if (pBuilding is TrashBuilding)
        {
            // Reruns the shortcut, which picks the next cheapest trash and raises m_iSelectedCount
            // again.
            ExecuteShortcut();
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected BaseBuilding GetCheaperTrash()
    {
        BaseBuilding pTarget = null;


        // get available trash
        EncodedList<BaseBuilding> vTrashBuildings = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash);

        if (vTrashBuildings != null && vTrashBuildings.Count > 0)
        {
            // This copy is sorted ascending by GetUpgradeCost so the loop tries the cheapest
            // first.
            BaseBuilding[] vSortedMines = vTrashBuildings.ToArray();

            // sort buildings by cost
            Array.Sort(vSortedMines, delegate(BaseBuilding x, BaseBuilding y)
            {
                int iLevelX = x.GetUpgradeCost();
                int iLevelY = y.GetUpgradeCost();

                return iLevelX.CompareTo(iLevelY);
            });



            // select trash to remove
            for (int i = 0; i < vSortedMines.Length; i++)
            {                
                BaseBuilding pBuilding = vSortedMines[i];
                // Candidates must exist, must not be upgrading and must not be under construction.
                if (pBuilding != null 
                    && pBuilding.IsUpgrading() == false 
                    && pBuilding.GetBuildingState() != BuildingState.CONSTRUCTION)
                {
                    // The first and cheapest candidate is kept as a fallback in case none is
                    // affordable.
                    if (pTarget == null)
                    {
                        pTarget = pBuilding;
                    }

                    // is affordable
                    if (DorvenexUtility.PlayerMayPurchase(pBuilding.GetUnitData(), 1.0f))
                    {
                        // The first affordable candidate wins. Example: costs 50 (upgrading), 80
                        // (not affordable) and 120 (affordable): 50 is skipped, 80 becomes the
                        // fallback, and 120 is returned.
                        pTarget = pBuilding;
                        break;
                    }
                }
            }

            // With no candidate at all, the cheapest entry is returned even if it is upgrading or
            // under construction; a null or empty list returns null.
            if (pTarget == null)
            {
                pTarget = vSortedMines[0];
            }
        }

        return pTarget;
    }
}

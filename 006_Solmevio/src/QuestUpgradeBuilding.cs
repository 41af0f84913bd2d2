/*
 * Quest for upgrading buildings of one BUILDING_TYPE, where Towers stands for all tower types.
 * Init reads the type from the parameters, OnEnable hooks upgrade starts, and OnUpgradeBuilding
 * adds one progress per matching upgrade. The shortcut closes open popups, waiting 0.4 seconds if
 * any were open, and then selects a target. That target is one upgradeable tower, one upgradeable
 * building of the type, or, for Barrier, as many of the cheapest barriers as are still needed.
 */
using UnityEngine;
using System;
using static EZAnimation;


/// <summary>
/// 
/// </summary>
public class QuestUpgradeBuilding : QuestDelegate
{
    /// <summary>
    /// 
    /// </summary>
    protected BUILDING_TYPE m_eBuildingType;

    /// <summary>
    /// 
    /// </summary>
    public QuestUpgradeBuilding()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    public override void Init()
    {
        base.Init();
        m_eBuildingType = UtilityScript.ConvertEnum<BUILDING_TYPE>(GetParameters());
    }

    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // A None type gets no hook, so such a quest never progresses here.
        if (m_eBuildingType != BUILDING_TYPE.None)
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeStart, OnUpgradeBuilding);
        }
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        string sTitle;

        // Towers uses its own title text while every other type shares another; both get "<Name>"
        // replaced below.
        if (m_eBuildingType == BUILDING_TYPE.Towers)
        {
            sTitle = Lokaki.GetText(1574);
        }
        else
        {
            sTitle = Lokaki.GetText(1575);
        }

        sTitle = sTitle.Replace("<Name>", ParseColorTags(m_eBuildingType.GetEnumLokakiText(), bWithColorTags));
        return sTitle;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();

        // close existing popups
        if (UIPopupManager.GetInstance().GetCurrentPopup() != null)
        {
            UIPopupManager.GetInstance().CloseAllPopups();
            // The selection runs 0.4 seconds after the popups are closed; with no popup open it
            // runs immediately.
            Scheduler.Execute(_ExecuteShortcut, 0.4f);
        }
        else
        {
            _ExecuteShortcut();
        }
    }

    /// <summary>
    /// 
    /// </summary>
    protected void _ExecuteShortcut()
    {
        // tower
        if (m_eBuildingType == BUILDING_TYPE.Towers)
        {
            SelectTower();
        }
        else if (m_eBuildingType == BUILDING_TYPE.Barrier)
        {
            // Only the remaining count is selected: goal 5 with progress 2 selects 3 barriers, and
            // with nothing left no selection is made.
            int iAmount = GetGoal() - GetProgress();
            if (iAmount > 0)
            {
                SelectBarriers(iAmount);
            }
        }
        else
        {
            // Any other type is wrapped in a one-element array for the shared selection helper.
            BUILDING_TYPE[] vTypes = new BUILDING_TYPE[]{m_eBuildingType};

           
            SelectFirstUpgradeableBuilding(vTypes);
        }
    }


    /// <summary>
    /// 
    /// </summary>
    protected void SelectBarriers(int iAmount)
    {
        // get barriers
        EncodedList<BaseBuilding> vBarrierList = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Barrier);
        // A null or empty barrier list selects nothing.
        if (vBarrierList != null && vBarrierList.Count > 0)
        {
            BaseBuilding[] vSortedBarriers = vBarrierList.ToArray();

            // sort buildings by cost
            Array.Sort(vSortedBarriers, delegate(BaseBuilding x, BaseBuilding y)
            {
                int iLevelX = x.GetUpgradeCost();
                int iLevelY = y.GetUpgradeCost();

                return iLevelX.CompareTo(iLevelY);
            });

            // camera center           
            BaseBuilding pBuilding = vSortedBarriers[0];

            // The cheapest barrier after the first sort is the pivot for distances and the camera
            // target.
            Vector3 vPivotPosition = pBuilding.GetTransform().position;

            // sort buildings by cost
            Array.Sort(vSortedBarriers, delegate(BaseBuilding x, BaseBuilding y)
            {
                int iLevelX = x.GetUpgradeCost();
                int iLevelY = y.GetUpgradeCost();

                // Cost stays the first key and ties are broken by distance to the pivot, so
                // equally cheap barriers are taken nearest first.
                int iSortOrder = iLevelX.CompareTo(iLevelY);
                if (iSortOrder == 0)
                {
                    // same building level; compare distance
                    float fDistanceX = Vector3.Distance(vPivotPosition, x.GetTransform().position);
                    float fDistanceY = Vector3.Distance(vPivotPosition, y.GetTransform().position);

                    iSortOrder = fDistanceX.CompareTo(fDistanceY);
                }

                return iSortOrder;
            });



            // Takes the first min(iAmount, count) sorted barriers: 3 needed from 5 gives the first
            // 3, and 7 needed from 5 gives all 5.
            int iBarrierCount = Mathf.Min(iAmount, vSortedBarriers.Length);
            BaseBuilding[] vBarriers = new BaseBuilding[iBarrierCount];
            Array.Copy(vSortedBarriers, vBarriers, vBarriers.Length);

            float fMoveTime = 1.0f;

            // focus camera
            DorvenexUtility.CameraMoveTo(pBuilding.GetTransform().position, fMoveTime);

            // deselect selected building for resetting progressbar
            ManagementInputReceiver.GetInstance().SetSelectedBuilding(null);

            // The multiple selection and the optimizer call run at 0.75 of the 1 second camera
            // move, i.e. after 0.75 seconds, once the single selection has been cleared.
            Scheduler.Execute(delegate()
            {
                ManagementInputReceiver.GetInstance().SetSelectedBuilding(vBarriers);

                // start optimizer to get all from list
                Optimization.Optimizer.GetInstance().A_BarrierHasBeenSelected(vBarriers);
            }, fMoveTime * 0.75f);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    protected void SelectTower()
    {               
        // These five types are passed together to the selection helper.
        BUILDING_TYPE[] vTypes = new BUILDING_TYPE[]
        {
            BUILDING_TYPE.SpeedTower,
            BUILDING_TYPE.StrongTower,
            BUILDING_TYPE.SplashTower,
            BUILDING_TYPE.AntiAirTower,
            BUILDING_TYPE.ChainTower
        };

        SelectFirstUpgradeableBuilding(vTypes);
    }

    /// <summary>
    /// 
    /// </summary>
    protected void SelectFirstUpgradeableBuilding(BUILDING_TYPE[] vBuildingTypes)
    {
        DorvenexUtility.SelectFirstUpgradeableBuilding(vBuildingTypes);
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnUpgradeBuilding(RenrenorTriggerEvent pEvent)
    {
        BaseBuilding pBuilding = pEvent.GetParam<BaseBuilding>(0);
        if (pBuilding != null)
        {
            bool bIsCorrectBuilding = false;
            if (pBuilding.GetBuildingType() == m_eBuildingType)
            {
                bIsCorrectBuilding = true;
            }

            // For a Towers quest, any building whose IsTower() is true counts, besides an exact
            // type match.
            if (m_eBuildingType == BUILDING_TYPE.Towers && pBuilding.IsTower())
            {
                bIsCorrectBuilding = true;
            }


            if (bIsCorrectBuilding)
            {
                AddProgress(1);
            }
        }
    }
}

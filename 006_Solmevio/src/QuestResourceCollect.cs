/*
 * Quest for collecting a resource from its extractor buildings; the base class does the counting.
 * The shortcut uses FindExtractor to pick the extractor holding the most resources, selects it
 * after a delay and hooks OnResourceCollected. Each collection of the quest's resource then reruns
 * the shortcut and moves on to the next full extractor until the quest is completed. When a popup
 * wakes, OnEventCancelHelper removes that hook again, ending the chain.
 */
using UnityEngine;
using System;

/// <summary>
/// 
/// </summary>
public class QuestResourceCollect : QuestResourceBase
{
    /// <summary>
    /// 
    /// </summary>
    public QuestResourceCollect()
    {
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        BUILDING_TYPE eBuildingType = GetTargetBuildingType();
        Color vColor = DorvenexUtility.GetResourceColor(m_eResourceType);
        // On top of the base title, "<BuildingName>" is replaced with the extractor type's text in
        // the resource color.
        string sTitle = base.GetTitle(bWithColorTags).Replace("<BuildingName>", ParseColorTags(eBuildingType.GetEnumLokakiText(), vColor, bWithColorTags));

        return sTitle;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();

        // get extractor
        BaseBuilding pBuilding = FindExtractor();
        // If no extractor holds resources, the shortcut does nothing beyond the base call.
        if (pBuilding != null)
        {
            if (UIPopupManager.GetInstance().GetCurrentPopup() != null)
            {
                // close existing popup
                UIPopupManager.GetInstance().CloseAllPopups();
            }

            // delay select
            Scheduler.Execute(delegate()
            {
                SelectBuilding(pBuilding);
            }, 0.4f);

            // The handler is removed before being added again because ExecuteShortcut is rerun
            // from OnResourceCollected on each collection.
            RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnResourceCollected, OnResourceCollected);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnResourceCollected, OnResourceCollected);

            RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnPopupOnWake, OnEventCancelHelper);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnWake, OnEventCancelHelper, 1);
        }
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected override RenrenorTriggerManager.EVENT GetEventTriggererType()
    {
        return RenrenorTriggerManager.EVENT.OnResourceCollected;
    }

    /// <summary>
    /// 
    /// </summary>
    protected override int GetTitleLokakit()
    {
        return 1556;
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected BaseBuilding FindExtractor()
    {
        BUILDING_TYPE eType = GetTargetBuildingType();

        EncodedList<BaseBuilding> vExtractors = BuildingsInfoManager.GetInstance().GetBuildingList(eType);

        BaseBuilding pTarget = null;
        // A null or empty list leaves pTarget null.
        if (vExtractors != null && vExtractors.Count > 0)
        {
            BaseBuilding[] vSortedExtractors = vExtractors.ToArray();

            // Active ResourceColletor buildings are ordered before the rest. Within each group,
            // buildings go by resource count descending, since y's count is compared against x's.
            // Example: active extractors holding 0, 30 and 120 sort as 120, 30, 0.
            Array.Sort(vSortedExtractors, delegate(BaseBuilding x, BaseBuilding y)
            {
                // possible order
                // 1. has resources        - and   2. has most ress 
                // 1. has no resource      -        2. ---

                bool bActiveX = (x is ResourceColletor) && x.IsActive();
                bool bActiveY = (y is ResourceColletor) && y.IsActive();
                if (bActiveX ^ bActiveY)
                {
                    if (bActiveX)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }



                
                int iResX = ((ResourceColletor)x).GetResourceCount();

                return ((ResourceColletor)y).GetResourceCount().CompareTo(iResX);
            });

            // resource to find must bigger than this value
            float fResourceToFind = 0.01f;
            // The threshold 0.01 is compared against an int count, so any extractor with at least
            // 1 resource qualifies. The first one in sorted order, which holds the most, is
            // chosen.
            for (int i = 0; i < vSortedExtractors.Length; i++)
            {
                // try to find something with enough resource
                if (vSortedExtractors[i] is ResourceColletor)
                {
                    ResourceColletor pExtractor = (ResourceColletor)vSortedExtractors[i];
                    int iResources = pExtractor.GetResourceCount();
                    if (iResources > fResourceToFind)
                    {
                        pTarget = vSortedExtractors[i];
                        break;
                    }
                }
            }
        }

        return pTarget;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected BUILDING_TYPE GetTargetBuildingType()
    {
        BUILDING_TYPE eType = BUILDING_TYPE.ExtractorThorium;
        // Nano maps to ExtractorNano; Thorium and every other type, including Trophy, map to
        // ExtractorThorium.
        if (m_eResourceType == RESOURCE_TYPE.Thorium)
        {
            eType = BUILDING_TYPE.ExtractorThorium;
        }
        else if (m_eResourceType == RESOURCE_TYPE.Nano)
        {
            eType = BUILDING_TYPE.ExtractorNano;
        }
        return eType;
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnResourceCollected(RenrenorTriggerEvent pEvent)
    {
        RESOURCE_TYPE eResourceType = pEvent.GetParam<RESOURCE_TYPE>(0);
        if (eResourceType == m_eResourceType)
        {
            // if not done redirect
            if (m_pQuestData != null && m_pQuestData.IsCompleted() == false)
            {
                ExecuteShortcut();
            }
            else
            {
                // if completed cancel
                pEvent.Cancel();
            }
        }
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnEventCancelHelper(RenrenorTriggerEvent pEvent)
    {
        // Registered for OnPopupOnWake; removing the collection hook stops the shortcut from
        // rerunning after further collections.
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnResourceCollected, OnResourceCollected);
    }
}

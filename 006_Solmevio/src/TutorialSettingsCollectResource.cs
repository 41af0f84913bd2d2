/*
 * A tutorial step that has the player collect resources from the given building types. StartStep
 * runs the start delegates, then Do. Do fills the first ResourceColletor of each type with a set
 * amount, shows its balloon, points an arrow at it and starts CheckCollects on Manager.
 * CheckCollects polls every frame and finishes when a pass finds no untapped collector; it then
 * hides the arrows and runs the end delegates.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects resource from buildings
/// </summary>
public class TutorialSettingsCollectResource : TutorialSettings, ITutorialStep
{
    private BUILDING_TYPE[] m_eTypes;
    private int m_iResourceAmount;
    
    /// <summary>
    /// Must be set through the property or SetManager before StartStep, because Do starts its
    /// coroutine on it.
    /// </summary>
    private MonoBehaviour m_pManager;

    public TutorialSettingsCollectResource(string sName) : base(sName)
    {
        m_eActionType = ActionType.CollectResource;
    }

    public TutorialSettingsCollectResource SetBuildingToCollect(BUILDING_TYPE[] eTypes, int fResourceAmount)
    {
        m_eTypes = eTypes;
        m_iResourceAmount = fResourceAmount;

        return this;
    }

    private void Do()
    {
        List<ResourceColletor> vResourceCollectors = new List<ResourceColletor>();
        // Sized to m_eTypes, so an entry stays null when its building is missing, is not a
        // collector, or has no balloon.
        TutorialArrowSetting[] vSettings = new TutorialArrowSetting[m_eTypes.Length];

        // Give resource to extractors
        for (int i = 0; i < m_eTypes.Length; ++i)
        {
            BUILDING_TYPE eType = m_eTypes[i];

            BaseBuilding pBase = BuildingsInfoManager.GetInstance().GetFirstBuilding(eType);
            // Only the first building of each type is used; a type with none, or one that is not a
            // collector, is skipped.
            if (pBase && pBase is ResourceColletor)
            {
                ResourceColletor pExt = (ResourceColletor)pBase;

                // Set resource on extractor
                pExt.SetResource(m_iResourceAmount);
                vResourceCollectors.Add(pExt);

                // Show balloon
                CollectResourceBalloon pBalloon = pExt.GetBalloonView();
                if (pBalloon != null)
                {
                    pBalloon.SetVisible(true, true);

                    TutorialArrowSetting pArrowSetting = new TutorialArrowSetting(pBalloon.GetBackgroundImage().transform, TutorialArrow.ARROW_POSITION.LEFT, null);
                    vSettings[i] = pArrowSetting;
                }
            }
        }

        SetArrowTargets(vSettings);
        SetArrowsVisible(true);

        Manager.StartCoroutine(CheckCollects(vResourceCollectors));
    }

    private IEnumerator CheckCollects(List<ResourceColletor> pCollectors)
    {
        yield return null;

        bool bAllCollected;
        do 
        {
            bAllCollected = true;
            // Walks backwards so RemoveAt(i) does not shift collectors still to be visited; null
            // entries count as collected.
            for(int i = pCollectors.Count - 1; i >= 0; --i)
            {
                ResourceColletor pCollector = pCollectors[i];

                if(pCollector == null)
                {
                    continue;
                }

                // One tap is enough for a collector to count as collected. Its arrow is found by
                // target transform and despawned, and the collector is removed so it is not
                // handled again.
                if(pCollector.GetCollectTapCount() == 0)
                {
                    bAllCollected = false;
                }
                else
                {
                    SpawnPool pool = DorvenexPools.GetTutorialArrowPool();
                    if(pool)
                    {
                        TutorialArrow[] vArrows = pool.GetAllActiveInstances<TutorialArrow>();
                        for(int iArrow = 0; iArrow < vArrows.Length; ++iArrow)
                        {
                            if(vArrows[iArrow] != null && pCollector.GetBalloonView() != null && vArrows[iArrow].GetTarget() == pCollector.GetBalloonView().GetBackgroundImage().transform)
                            {
                                vArrows[iArrow].SetTarget(null);
                                pool.Despawn(vArrows[iArrow].gameObject);

                                pCollectors.RemoveAt(i);

                                break;
                            }
                        }
                    }
                }
            }

            // With two extractors, tapping one removes its arrow while the loop keeps waiting for
            // the other.
            yield return null;    
        }while(!bAllCollected);

        OnFinish();
    }

    private void OnFinish()
    {
        SetArrowsVisible(false);

        DoEndDelegate();
    }

    #region Tutorial Base
    public MonoBehaviour Manager
    {
        get { return m_pManager; }
        set { m_pManager = value; }
    }

    public void StartStep(TutorialSettings pSetting)
    {
        pSetting.DoStartDelegate();
        Do();
    }
    #endregion

    public void SetManager(MonoBehaviour pManager)
    {
        m_pManager = pManager;
    }
}

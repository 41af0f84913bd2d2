/*
 * Fills a scroll list of promotion rows from EventPromotionData. Existing rows are reused, the
 * sample row is cloned for any extra events, and surplus rows are removed; each row is then
 * renumbered by its list position. The click handler given to SetOnClickInput is stored so that
 * rows created later receive it too.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Description : 活動推廣介面
/// </summary>
public class EventPromotionDataView : AutoReferenceMonoBehaviour
{
    [SerializeField]
    protected EventPromotionItemDataView    m_pSampleItemData = null;
    [SerializeField]
    protected UIScrollList                  m_scrollItems = null;

    protected EventPromotionData            m_pData = null;
    protected Action< EventPromotionItemDataView > m_delOnClickItem = null;

    public void SetData( EventPromotionData pData )
    {
        m_pData = pData;

        // A null argument is stored but leaves the current rows unchanged.
        if (pData != null)
        {
            EventPromotionItemData[] vSubArray = pData.GetEvents();
            SetEvents(vSubArray);
        }
    }

    public void SetOnClickInput(Action<EventPromotionItemDataView> delOnClick)
    {
        // Stored for rows that SetEvents creates later; rows already in the list receive the
        // handler now.
        m_delOnClickItem = delOnClick;
        ForEachListItem((pItemView, iIndex) => {
            pItemView.SetOnClickDelegate(delOnClick);
        });
    }

    public void SetEvents( EventPromotionItemData[] vEvents )
    {
        if (m_scrollItems == null) return;
        if (m_pSampleItemData == null) return;
        
        int iCountLimit = 0;
        // A limit of zero, or no server definitions at all, means there is no cap on the number of
        // events shown.
        if (WebServiceHandler.GetInstance().m_ServerDefs != null)
        {
            iCountLimit = WebServiceHandler.GetInstance().m_ServerDefs.GetPromotionCenterUIMaxVisible();
        }
        if (iCountLimit > 0)
        {
            vEvents = UtilityScript.GetSubArray<EventPromotionItemData>(vEvents, 0, iCountLimit);
        }


        // Existing rows take events by position. Events beyond the list's current count get rows
        // cloned from the sample, each given its event and the stored click handler before being
        // appended.
        if (vEvents.Length >= m_scrollItems.Count)
        {
            ForEachListItem((pItemView, iIndex) => {
                pItemView.SetItemData(vEvents[iIndex]);
            });
            if (vEvents.Length > m_scrollItems.Count)
            {
                for (int i = m_scrollItems.Count; i < vEvents.Length; i++)
                {
                    GameObject pNewItem = ((GameObject)Instantiate(m_pSampleItemData.gameObject));
                    EventPromotionItemDataView pItemView = pNewItem.GetComponent<EventPromotionItemDataView>();
                    pItemView.SetItemData(vEvents[i]);
                    pItemView.SetOnClickDelegate(m_delOnClickItem);
                    m_scrollItems.AddItem(pNewItem);
                }
            }
        }
        else if (vEvents.Length < m_scrollItems.Count)
        {
            // Indices are collected first, because removing rows inside the walk would shift
            // positions during iteration.
            List<int> lIndexToRemove = new List<int>();
            ForEachListItem((pItemView, iIndex) => {
                if (iIndex < vEvents.Length)
                {
                    pItemView.SetItemData(vEvents[iIndex]);
                }
                else
                {
                    lIndexToRemove.Add(iIndex);
                }
            });
            // Rows are removed from the highest index down so the remaining indices stay valid.
            // For example, with 5 rows and 3 events, index 4 is removed before index 3.
            for (int i = lIndexToRemove.Count - 1; i >= 0; i--)
            {
                m_scrollItems.RemoveItem(lIndexToRemove[i], true);
            }
        }
        // Keeps the sample row itself hidden alongside the real rows.
        m_pSampleItemData.gameObject.SetActive(false);
        // Renumbers the rows after the list has changed so that each row's index matches its
        // position.
        UpdateItemsIndex();
    }

    public void UpdateItemsIndex()
    {
        ForEachListItem((pItemView, iIndex) => {
            pItemView.SetIndex(iIndex);
        });
    }

    public void ForEachListItem(Action<EventPromotionItemDataView, int> delAction)
    {
        if (m_scrollItems != null)
        {
            for (int i = 0; i < m_scrollItems.Count; i++)
            {
                // Rows that are null or lack the view component are skipped, but the index passed
                // on is still the row's list position.
                if (m_scrollItems.GetItem(i) != null)
                {
                    EventPromotionItemDataView pItem = m_scrollItems.GetItem(i).gameObject.GetComponent<EventPromotionItemDataView>();
                    if (pItem != null)
                    {
                        delAction(pItem, i);
                    }
                }
            }
        }
    }

    public EventPromotionItemDataView GetListItem(int iIndex)
    {
        EventPromotionItemDataView pItem = null;
        // Returns null when the list is missing or has no item at that index.
        if (m_scrollItems != null && m_scrollItems.GetItem(iIndex) != null)
        {
            pItem = m_scrollItems.GetItem(iIndex).gameObject.GetComponent<EventPromotionItemDataView>();
        }
        return pItem;
    }

    public int GetItemCount()
    {
        int iCount = 0;
        if (m_scrollItems != null)
        {
            // Zero when no scroll list is assigned.
            iCount = m_scrollItems.Count;
        }
        return iCount;
    }
}

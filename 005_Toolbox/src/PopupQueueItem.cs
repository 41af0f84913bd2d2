/*
 * Wraps a popup waiting in the manager's queue, with an optional delegate and a priority. Show
 * either opens the popup or hands it to the delegate.
 */
using System;

/// <summary>
/// Internal class that represents a queued popup call.
/// </summary>
internal class PopupQueueItem : IComparable<PopupQueueItem>
{
    public UIPopup m_popup;
    public UIPopupManager.DelegateCommand m_Delegate;

    protected int m_iPriority;

    public PopupQueueItem(UIPopup m_popup, UIPopupManager.DelegateCommand delegateOnCall, int iPriority)
    {
        this.m_popup = m_popup;
        m_Delegate = delegateOnCall;

        this.m_iPriority = iPriority;
    }

    public void Show()
    {
        if (m_Delegate == null)
        {
            m_popup.Open();
        }
        else
        {
            m_Delegate(m_popup);
        }
    }

    public void Clear()
    {
        m_popup.Unqueue();
    }

    /// <summary>
    /// A null other sorts below this item. Ascending priority order leaves the highest priority
    /// last, where CheckQueue takes it.
    /// </summary>
    public int CompareTo(PopupQueueItem pOther)
    {
        int result = 0;
        if (pOther == null)
        {
            result = 1;
        }
        else
        {
            result = m_iPriority.CompareTo(pOther.m_iPriority);
        }
        return result;
    }
}

using UnityEngine;

/// <summary>
/// Utility functions for this welcome screen.
/// Contains actual data info for this welcome screen.
/// </summary>
[System.Serializable]
public class WelcomeScreenNewData
{
    /// <summary>
    /// Two views alternate: the visible one hides while the next one takes the new page, so at
    /// least two entries are expected for a transition.
    /// </summary>
    [SerializeField]
    protected WelcomeScreenNewItemView[] m_vItems; // Current item info

    protected WelcomeScreenNewInfo[] m_vInfo;
    protected WelcomeScreenNewInfo m_pCurentInfo;
    protected int m_iCurrentPage;
    protected int m_iCurrentItem;    

    /** Constructor */
    public WelcomeScreenNewData()
    {
    }

    /** Sets current data collection of this popup */
    public void SetData(WelcomeScreenNewInfo[] vInfo)
    {
        m_vInfo = vInfo;
    }

    /** Checks if it is initialized */
    public bool IsInitialized()
    {
        return (m_vInfo != null);
    }



    /** Gets count */
    public int GetCount()
    {
        if(m_vInfo != null)
        {
            return m_vInfo.Length;
        }

        return 0;
    }

    /** Gets current index. */
    public int GetCurrentIndex()
    {
        return m_iCurrentPage;
    }

    /** Sets specific page of views. */
    public  bool SetPage(int iPage, bool bAnimate = false)
    {
        // An empty view array means nothing can be shown, so no page ever changes.
        if(m_vItems.Length == 0)
        {
            return false;
        }

        // Get next layout and check animation.
        int iNextItem = (m_iCurrentItem+1) % m_vItems.Length;
        // Refusing while either view animates keeps a second call from starting a swap
        // mid-transition; the caller must retry later.
        if(m_vItems[m_iCurrentItem].IsAnimating() || m_vItems[iNextItem].IsAnimating())
        {
            return false;
        }

        // Verify if info is valid.
        WelcomeScreenNewInfo pInfo = GetInfo(iPage);
        // An invalid page leaves the current view, item and page untouched and returns false.
        if(pInfo != null)
        {
            // Hide and show new layout
            if(bAnimate)
            {
                m_vItems[m_iCurrentItem].AnimateHide();
                m_vItems[iNextItem].gameObject.SetActive(true);
                m_vItems[iNextItem].SetData(pInfo, bAnimate);
            }
            else
            {
                m_vItems[m_iCurrentItem].gameObject.SetActive(false);
                m_vItems[iNextItem].gameObject.SetActive(true);
                m_vItems[iNextItem].SetData(pInfo, bAnimate);
            }

            // switch item.
            m_iCurrentItem = iNextItem;
        }
        else
        {
            return false;
        }

        // This is set only after a successful swap, so GetCurrentIndex always names a page that
        // was actually shown.
        m_iCurrentPage = iPage;

        return true;
    }
    
    public void SetVisible(bool bVsible)
    {
        for(int i=0; i<m_vItems.Length; ++i)
        {
            if(m_vItems[i]!=null)
            {
                m_vItems[i].gameObject.SetActive(bVsible);
            }
        }
    }

    /** Gets current info. */
    public WelcomeScreenNewInfo GetInfo(int iIndex)
    {
        // m_vInfo must be set through SetData first, because a null array throws here instead of
        // returning null.
        if(iIndex < 0 || iIndex >= m_vInfo.Length)
        {
            return null;
        }

        return m_vInfo[iIndex];
    }

    /** Checks if a least one welcome view is downloading something. */
    public bool IsDownloading()
    {
        for(int i=0; i<m_vItems.Length; i++)
        {
            if(m_vItems[i] != null && m_vItems[i].IsDownloading())
            {
                return true;
            }
        }

        return false;
    }
}

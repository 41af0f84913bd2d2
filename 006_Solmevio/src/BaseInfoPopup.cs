/*
 * Popup base with a title, a scroll list and a scroll slider, shown and hidden with fades. Going
 * to sleep scrolls the list back to the top, so each opening starts there.
 */
using UnityEngine;

public class BaseInfoPopup : DorvenexPopupBase
{
    [SerializeField] protected GameObject m_pLabels;
    [SerializeField] protected UITiledSprite m_imgUpperMask;
    [SerializeField] protected UIScrollList m_scrollList;
    [SerializeField] protected SpriteText m_lblTitle;
	[SerializeField] protected UISlider m_sliderScroll;

    public BaseInfoPopup()
    { 
    }

    #region Start & Update
	private void Start()
    {
    }

	private void Update()
    {
    }

    #endregion

    #region Popup Behavior
    protected override void OnSleep()
    {
        if(m_scrollList != null)
            m_scrollList.ScrollListTo(0.0f);
        base.OnSleep();
    }
    #endregion

    #region Popup Animation Control

    /// <summary>
    /// Starts the slider before fading in so it is set up when the popup appears.
    /// </summary>
    protected override void DoShowAnimation()
    {
        if(m_sliderScroll!=null)
        {
            m_sliderScroll.Start();
        }
        DoShowAnimationFade();
    }

    protected override void DoHideAnimation()
    {
        DoHideAnimationFade();
    }

    #endregion
    /// <summary>
    /// Skips the write when no title label is assigned.
    /// </summary>
    public void SetTitleText(string sText)
    {
        if(m_lblTitle)
        {
            m_lblTitle.Text = sText;   
        }
    }
}

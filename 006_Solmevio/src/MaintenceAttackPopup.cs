/*
 * Shows a maintenance or under-attack notice whose title and two info lines are set by the caller.
 * SetWindowType picks the image frame and moves the image and bottom label for the chosen type.
 * The show animation moves the popup from 10 units above to its resting place while scaling it up
 * from zero, and hiding reverses this, calling OnShow and OnHide when the move finishes.
 */
using UnityEngine;

public class MaintenceAttackPopup : DorvenexPopupBase
{
    public SpriteText m_lblTopInfo;
    public SpriteText m_lblBottomInfo;
    public SpriteText m_lblTitle;
    public UISimpleSprite m_spriteImage;
    public UISimpleSprite m_spriteOpaque;
    public UITiledSprite m_spriteBackground;

    // Use this for initialization
    protected override void Start () {
        base.Start();
    }

    public override void Open ()
    {
        base.Open ();
    }

    public void SetTopInfo(string info)
    {
        m_lblTopInfo.Text = info;
    }

    public void SetBottomInfo(string info)
    {
        m_lblBottomInfo.Text = info;
    }

    /// <summary>
    /// Only "MAINTENCE" and "UNDER_ATTACK" are recognized; any other value leaves the image and
    /// layout unchanged.
    /// </summary>
    public void SetWindowType(string type)
    {
        switch(type)
        {
        case "MAINTENCE":
            m_spriteImage.SetState(0);
            m_spriteImage.transform.localPosition = new Vector3(m_spriteImage.transform.localPosition.x, -18, m_spriteImage.transform.localPosition.z);
            m_lblBottomInfo.transform.localPosition = new Vector3(m_spriteImage.transform.localPosition.x, -78, m_spriteImage.transform.localPosition.z);
            break;

        case "UNDER_ATTACK":
            m_spriteImage.SetState(1);
            m_spriteImage.transform.localPosition = new Vector3(m_spriteImage.transform.localPosition.x, -5, m_spriteImage.transform.localPosition.z);
            m_lblBottomInfo.transform.localPosition = new Vector3(m_spriteImage.transform.localPosition.x, -81, m_spriteImage.transform.localPosition.z);
            break;
        }
    }

    public void SetTitle(string sText)
    {
        m_lblTitle.Text = sText;
    }

    #region Animation

    protected override void DoShowAnimation()
    {
        Vector3 vecPos = transform.localPosition;
        transform.localScale = Vector3.zero;
        // OnShow runs when the move animation completes.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, vecPos + new Vector3(0.0f, 10.0f), vecPos, EZAnimation.backOut, GetShowAnimDur(), 0f, null, OnShow);
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, Vector3.zero, Vector3.one, EZAnimation.linear, 0f, GetDefaultAnimDelay());
    }

    protected override void DoHideAnimation()
    {
        // The hide animation is handed to Scheduler.Execute rather than started here.
        Scheduler.Execute(_DoHideAnimation);
    }

    private void _DoHideAnimation()
    {
        Vector3 vecPos = transform.localPosition;
        // OnHide runs once the upward move completes.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, vecPos, vecPos + new Vector3(0.0f, 10.0f), EZAnimation.backIn, GetHideAnimDur(), 0f, null, OnHide);
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.zero, EZAnimation.linear, 0f, GetDefaultAnimDelay());
    }

    #endregion
}

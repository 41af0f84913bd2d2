/*
 * Shows a numeric badge and animates its changes. SetAmount chooses a pop-in when the badge first
 * gets a count, a vertical punch when a shown count changes, and a shrink-out when the count drops
 * to zero. Running animations are kept in two fields so a new request can stop the old one, and
 * each finish callback clears its own field.
 */
using UnityEngine;

/// <summary>
/// Description : 聯盟聊天室提示互動動畫
/// </summary>

public class EnumerableBadge : MonoBehaviour 
{
    #region Animation Param
    private const float                     BADGE_ANIMSHOW_TIME                  = 0.6f;
    private const float                     BADGE_ANIMUPDATE_TIME                = 0.8f;
    private const float                     BADGE_ANIMUDELAY                     = 0f;
    #endregion

    #region Variable        
    public SpriteText                 m_lblClanChatBadge           = null;
    private EZAnimation               m_pTransitionAnim            = null;
    private EZAnimation               m_pTransitionShowAnim        = null;
    public int                        m_BadgeAmount                = 0;
    #endregion
    #region External
    public void SetAmount( int iAmount, bool bAnimate = true )
    {
        // Counts as an update only when a count was already shown and the new count differs. For
        // example, 3 to 5 punches, 0 to 3 pops in, and 3 to 3 goes through ShowBadge.
        bool bIsUpdated = m_BadgeAmount > 0 && m_BadgeAmount != iAmount;

        m_BadgeAmount = iAmount;        
        if( m_lblClanChatBadge != null )
            m_lblClanChatBadge.Text = m_BadgeAmount.ToString( );        

        if (m_BadgeAmount > 0)        
        {
            if( bIsUpdated )
            {
                AnimUpdate( bAnimate );
            }
            else
            {
                ShowBadge( bAnimate );
            }
        }
        else
        {
            // Zero or negative input is stored as zero before the badge closes.
            m_BadgeAmount = 0;
            CloseBadge( bAnimate );
        }
    }


    public void OnAnimStart(EZAnimation anim)
    {
    }

    #region Animation
    //提示更新震動
    public void AnimUpdate( bool bAnimate )
    {
        // Both animations are stopped first, and SetEnabled restores full scale, so the punch
        // always starts from a full-size badge.
        CancelAnimation();
        CancelShowAnimation();

        SetEnabled(true);

        if( !bAnimate )
            return;

        m_pTransitionAnim = PunchPosition.Do(gameObject,
            new Vector3(0, 4, 0),                
            BADGE_ANIMUPDATE_TIME, 
            BADGE_ANIMUDELAY,
            OnAnimStart,
            OnAnimUpdateFinish );
    }

    public void OnAnimUpdateFinish( EZAnimation anim )
    {
        m_pTransitionAnim = null;
    }

    //顯示提示動畫動畫
    public void ShowBadge( bool bAnimate )
    {
        SetEnabled(true);
        if( !bAnimate )
            return;

        CancelAnimation();

        // A pop-in that is already running is left to finish rather than restarted.
        if( m_pTransitionShowAnim == null )
        {
            // Scales from nearly zero to full size with a bounce over BADGE_ANIMSHOW_TIME, which
            // is 0.6 seconds.
            m_pTransitionShowAnim = AnimateScale.Do(gameObject,
                EZAnimation.ANIM_MODE.To,
                new Vector3(0.001f, 0.001f, 0.001f),
                new Vector3(1f, 1f, 1f),
                EZAnimation.bounceOut,
                BADGE_ANIMSHOW_TIME,
                BADGE_ANIMUDELAY,
                OnAnimStart,
                OnShowAnimFinish); 
        }
    }

    public void OnShowAnimFinish(EZAnimation anim)
    {
        m_pTransitionShowAnim = null;
    }

    //隱藏提示動畫
    public void CloseBadge( bool bAnimate )
    {
        if( !bAnimate )
        {
            SetEnabled(false);
            return;
        }

        // A badge that is already hidden is not animated again.
        if( !IsEnabled() )
            return;

        // The shrink is kept in m_pTransitionAnim so a later AnimUpdate or ShowBadge can stop it.
        // The badge is deactivated only when the shrink finishes.
        m_pTransitionAnim = AnimateScale.Do(gameObject,
            EZAnimation.ANIM_MODE.To,
            new Vector3(1f, 1f, 1f),
            new Vector3(0.001f, 0.001f, 0.001f),
            EZAnimation.linear,
            0.3f,
            BADGE_ANIMUDELAY,
            OnAnimStart,
            OnCloseAnimFinish);
    }

    public void OnCloseAnimFinish(EZAnimation anim)
    {
        m_pTransitionAnim = null;
        SetEnabled(false);
    }
    #endregion Animation
    public bool IsEnabled( )
    {
        return gameObject.activeSelf;
    }

    public void SetEnabled( bool bEnabled )
    {
        gameObject.SetActive( bEnabled );
        
        // Resets the scale so that a badge stopped mid-shrink or mid-pop reappears at full size.
        gameObject.transform.localScale = new Vector3( 1f, 1f, 1f );
    }    

    public void CancelAnimation()
    {
        if( m_pTransitionAnim == null )
            return;

        // The reference is cleared after stopping, so a second cancel does nothing.
        m_pTransitionAnim.Stop();
        m_pTransitionAnim = null;
    }

    public void CancelShowAnimation()
    {
        if( m_pTransitionShowAnim == null )
            return;

        m_pTransitionShowAnim.Stop();
        m_pTransitionShowAnim = null;
    }
    #endregion External
}

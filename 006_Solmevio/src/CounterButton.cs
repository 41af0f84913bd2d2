/*
 * Shows a two-digit counter and a cooldown display: the icon's own progress value, when the sprite
 * passed to SetImageIcon implements IFloatValue, plus a line that slides from the icon's bottom
 * edge to its top as the cooldown runs. SetImageIcon has to come before the cooldown calls, since
 * it supplies both the progress target and the line's end points.
 */
using UnityEngine;

public class CounterButton : UISimpleSprite
{

    [SerializeField] protected SpriteText m_labelCount;
    [SerializeField] protected SpriteRoot m_imgCooldownLine;

    protected SpriteRoot m_imgIcon;
    protected IFloatValue m_pIconProgress;
    protected Vector3 m_vProgressStartPos, m_vProgressFinalPos;

    protected int m_iCount;
    /// <summary>
    /// Mirror of the last value written to the label; stays unchanged outside play mode while
    /// m_iCount still updates.
    /// </summary>
    protected int m_iCurrentCount;

    public bool m_bTestCount = true;

    int m_iTestCount = 1;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        Scheduler.Execute(Reset);
    }

    protected void LateUpdate()
    {

    }

    public void SetCount(int iCount)
    {
        m_iCount = iCount;
        _SetCount(iCount);
    }

    public int GetCount()
    {
        return m_iCount;
    }

    protected void _SetCount(int iCount)
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (m_labelCount != null)
        {
            // Pads to two digits: 5 shows as 05, while 123 stays 123.
            m_labelCount.Text = iCount.ToString("00");
        }
        m_iCurrentCount = iCount;
    }

    public void Reset()
    {
        SetCount(0);
    }

    public void SetImageIcon(SpriteRoot sprite)
    {
        m_imgIcon = sprite;

        if (m_imgIcon is IFloatValue)
        {
            m_pIconProgress = (IFloatValue)m_imgIcon;
        }
        else
        {
            m_pIconProgress = null;
        }

        if (m_imgCooldownLine != null)
        {
            m_imgCooldownLine.gameObject.SetActive(true);
            // The line spans the icon's height centred on zero: a 40-unit icon gives y from -20 to
            // 20, drawn at z -2.
            float fHeight = m_imgIcon.GetHeight() * 0.5f;

            m_vProgressStartPos.y = -fHeight;
            m_vProgressFinalPos.y = fHeight;

            m_vProgressStartPos.z = -2f;
            m_vProgressFinalPos.z = -2f;
        }
    }

    public void SetCooldownPercentage(float fPercentage)
    {
        // Only a changed progress value triggers the line and animation changes; the line's
        // position is updated either way.
        if (m_pIconProgress != null && m_pIconProgress.Value != fPercentage)
        {
            if (fPercentage >= 1f)
            {
                // Reaching full cancels any running timer animation and fades the line out.
                _InternalSetIconEnabled(true, false);
                CancelCooldownTimerAnimation();
                SetCooldownLineVisible(false);
            }
            else if (fPercentage < m_pIconProgress.Value)
            {
                // A drop in progress means a new cooldown has begun, so the line fades in.
                SetCooldownLineVisible(true);
            }
            m_pIconProgress.Value = fPercentage;
        }
        if (m_imgCooldownLine != null)
        {
            // Vector3.Lerp clamps the percentage to 0..1; with the 40-unit icon, 0.25 puts the
            // line at y -10.
            m_imgCooldownLine.transform.localPosition = Vector3.Lerp(m_vProgressStartPos, m_vProgressFinalPos, fPercentage);
        }
    }

    public void SetCooldownTimer(float fDuration, float fEndPercentage = 1f)
    {
        if (m_pIconProgress != null)
        {
            // Both the value and the line animate over the same duration; OnProgressEnd reacts
            // only to the progress animation.
            AnimateFloatValue.Do(m_pIconProgress, EZAnimation.ANIM_MODE.To, fEndPercentage, EZAnimation.linear, fDuration, callback:OnProgressEnd);
        }
        if (m_imgCooldownLine != null)
        {
            AnimatePosition.Do(m_imgCooldownLine.gameObject, EZAnimation.ANIM_MODE.To, Vector3.Lerp(m_vProgressStartPos, m_vProgressFinalPos, fEndPercentage), EZAnimation.linear, fDuration);
        }
    }

    protected void _InternalSetIconEnabled(bool bEnabled, bool bUpdateCooldown)
    {
        if (bEnabled)
        {
            if (bUpdateCooldown)
            {
                SetCooldownPercentage(1f);
            }
        }
        else
        {
            if (bUpdateCooldown)
            {
                SetCooldownPercentage(0f);
            }
        }
    }

    public void SetIconEnabled(bool bEnabled)
    {
        _InternalSetIconEnabled(bEnabled, true);
        // Enabling sets progress to 1 and fades the line out; disabling sets progress to 0 and
        // fades it in.
        SetCooldownLineVisible(!bEnabled);
    }

    public void AddCount(int iCount)
    {
        SetCount(GetCount() + iCount);
    }

    protected void OnProgressEnd(EZAnimation anim)
    {
        // Ignores animations on other subjects and ones that ended short of full, such as a timer
        // run to 0.5.
        if (anim.GetSubject() == m_pIconProgress && m_pIconProgress.Value >= 1f)
        {
            _InternalSetIconEnabled(true, false);
            SetCooldownLineVisible(false);
        }
    }

    protected void SetCooldownLineVisible(bool bEnabled)
    {
        if (m_imgCooldownLine == null)
        {
            return;
        }
        // Each call restarts the fade from the opposite end, 0 to 1 or 1 to 0 over 0.5 seconds,
        // whatever alpha the line had.
        if (bEnabled)
        {
            VelsaniaFade.DoAlpha(m_imgCooldownLine, EZAnimation.ANIM_MODE.FromTo, 0f, 1f, EZAnimation.linear, 0.5f);
        }
        else
        {
            VelsaniaFade.DoAlpha(m_imgCooldownLine, EZAnimation.ANIM_MODE.FromTo, 1f, 0f, EZAnimation.linear, 0.5f);
        }
    }

    protected void CancelCooldownTimerAnimation()
    {
        if (m_pIconProgress != null)
        {
            // Cancels the progress and line animations started by SetCooldownTimer.
            EZAnimator.instance.Cancel(m_pIconProgress);
        }
        if (m_imgCooldownLine != null)
        {
            EZAnimator.instance.Cancel(m_imgCooldownLine.gameObject);
        }
    }
}

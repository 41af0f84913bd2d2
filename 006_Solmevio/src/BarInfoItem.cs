/*
 * Drives a labelled progress bar row with an optional second bar that shows a bonus stacked on the
 * main value. In both SetProgressBarValue overloads the main bar restarts from 0. In the bonus
 * overload, the main tween's end callback snaps the bonus bar to the value reached and then tweens
 * it further by the stored bonus. A negative value passed to SetBonusBar is the shared signal for
 * hiding the bonus bar; the visibility setters and CancelAnimation both use it.
 */
using UnityEngine;
using Dorvenex.GUI.Leaderboards;

public class BarInfoItem : UIContainer
{
	//=====================================
	// Serialized
	//=====================================
	[SerializeField] protected UIProgressBar m_progressBar;
	[SerializeField] protected UIProgressBar m_barBonusValue;
	[SerializeField] private SpriteText m_lblInfo;
	[SerializeField] private SpriteText m_lblValue;

	/// <summary>
	/// Bonus amount kept between SetProgressBarValue(float, float) and its end callback, which adds
	/// it to the main bar's final value.
	/// </summary>
	private float m_fBonus;

	protected void Awake()
	{
	}
	public void SetVisible(bool bVisible)
	{
		if(m_progressBar != null)
		{
			m_progressBar.gameObject.SetActive(bVisible);
		}
		if(m_lblInfo	!= null)
		{
			m_lblInfo.gameObject.SetActive(bVisible);
		}
		if(m_lblValue	!= null)
		{
			m_lblValue.gameObject.SetActive(bVisible);
		}
	}
	public UIProgressBar GetProgressBar()
	{
		return m_progressBar;
	}
	public SpriteText GetInfo()
	{
		return m_lblInfo;
	}
	public SpriteText GetValue()
	{
		return m_lblValue;
	}
	public void Init()
	{
	}
	//=====================================
	// Setters
	//=====================================
	public void SetProgressBarVisible(bool bValue)
	{
		if(m_progressBar == null)
		{
			return;
		}
		m_progressBar.gameObject.SetActive(bValue);
		// The bonus bar is hidden as well, whatever bValue is.
		SetBonusBar(-1, false);
	}
	public void SetProgressBonusBarVisible(bool bValue)
	{
		if(!bValue)
		{
			SetBonusBar(-1, false);
		}
		else if(m_barBonusValue != null)
		{
			m_barBonusValue.gameObject.SetActive(true);
		}
	}
	public void SetProgressBarValue(float fPercentage, bool bAnimate = true)
	{
		// Resetting to 0 first makes every call animate up from empty, even when the new value is
		// lower than the old one.
		m_progressBar.Value = 0;
		if(bAnimate)
		{
			EZAnimator.instance.Cancel(m_progressBar);
			AnimateFloatValue.Do(m_progressBar, EZAnimation.ANIM_MODE.To, fPercentage, EZAnimation.cubicInOut, 0.6f, 0, null, null);
		}
		else
		{
			m_progressBar.Value = fPercentage;
		}
	}
	public void SetProgressBarValue(float fPercentage, float fBonus)
	{
		m_progressBar.Value = 0;
		m_fBonus = fBonus;
		CancelAnimation();
		// Shows the bonus bar at 0 until the main tween ends and OnAnimEndProgressValue moves it.
		SetBonusBar(0);
		EZAnimation.Interpolator interpolator;
		// A positive bonus switches the main bar to an ease-in-only curve; otherwise it eases in
		// and out.
		if(fBonus <= 0)
		{
			interpolator = EZAnimation.quadraticInOut;
		}
		else
		{
			interpolator = EZAnimation.quadraticIn;
		}
		AnimateFloatValue.Do(m_progressBar, EZAnimation.ANIM_MODE.To, fPercentage, interpolator, 0.6f, 0, null, OnAnimEndProgressValue);
	}
	public void SetLabelInfo(string sInfo)
	{
		if(m_lblInfo != null)
		{
			m_lblInfo.Text = sInfo;
			UpdatePosition();
		}
	}
	public void SetLabelValue(string sValue)
	{
		if(m_lblValue != null)
		{
			m_lblValue.Text = sValue;
		}
	}
	public void FixLabelPosition()
	{
		if(m_lblValue != null && m_lblInfo != null)
		{
			float fPosOffset = 2.0f;
			Vector3 vPos = m_lblInfo.GetTransform().localPosition;
			// Example: info at x 10 with width 30 puts the value label at x 42, 2 units past the
			// end of the info text.
			vPos.x += m_lblInfo.TotalWidth + fPosOffset;
			m_lblValue.GetTransform().localPosition = vPos;
		}
	}
	protected void OnAnimEndProgressValue(EZAnimation anim)
	{
		if(m_progressBar == null)
		{
			return;
		}
		// Example: the main bar ended at 0.5 with m_fBonus 0.2, so the bonus bar jumps to 0.5 and
		// then tweens to 0.7 with a 0.3 duration.
		float fBase = m_progressBar.Value;
		float fBonus = fBase + m_fBonus;
		SetBonusBar(fBase);
		SetBonusBar(fBonus, true);
	}
	public void SetBonusBar(float fValue, bool bAnimate = false)
	{
		if(m_barBonusValue == null)
		{
			return;
		}
		if(fValue < 0)
		{
			m_barBonusValue.gameObject.SetActive(false);
			return;
		}
		else
		{
			m_barBonusValue.gameObject.SetActive(true);
			if(bAnimate)
			{
				AnimateFloatValue.Do(m_barBonusValue, EZAnimation.ANIM_MODE.To, fValue, EZAnimation.quadraticOut, 0.3f, 0, null, null);
			}
			else
			{
				// Any running bonus tween is cancelled first so that it cannot overwrite the value
				// set directly here.
				EZAnimator.instance.Cancel(m_barBonusValue);
				m_barBonusValue.Value = fValue;
			}
		}
	}
	protected void CancelAnimation()
	{
		EZAnimator.instance.Cancel(m_progressBar);
		SetBonusBar(-1f);
		StopAllCoroutines();
	}
}

/*
 * Resource amount display with an amount label, a "max" label and a fill bar. The setters only
 * store values in EncodedInt fields and raise a dirty flag. LateUpdate applies everything once per
 * frame and then clears both flags, so several Set calls in one frame cause a single refresh. An
 * animate request holds only until that refresh.
 */
using System;
using UnityEngine;

public class UIResourcesBar : AutoReferenceMonoBehaviour
{
	[SerializeField]
	protected SpriteText m_labelAmount;

	[SerializeField]
	protected SpriteText m_labelMax;

	[SerializeField]
	protected UIProgressBar m_barFilled;

	protected bool m_bChanged;

	protected bool m_bAnimate;

	protected EncodedInt m_iAmount;

	protected EncodedInt m_iMax;

	public void LateUpdate()
	{
		if (this.m_bChanged)
		{
			this.UpdateValues();
			this.Reset();
		}
	}

	public void Reset()
	{
		this.m_bChanged = false;
		this.m_bAnimate = false;
	}

	public void UpdateValues()
	{
		if (this.m_labelAmount != null)
		{
			this.m_labelAmount.Text = UtilityScript.ThousandFormat((long)this.m_iAmount, false);
		}
		if (this.m_labelMax != null)
		{
			this.m_labelMax.Text = Lokaki.GetText(6).Replace("<Quantity>", UtilityScript.ThousandFormat((long)this.m_iMax, false));
		}
		if (this.m_barFilled != null)
		{
			// Fill is amount over max, for example 300 of 1200 gives 0.25.
			float fFill = (float)this.m_iAmount / (float)this.m_iMax;
			if (this.m_bAnimate)
			{
				// Any running tween on the bar is cancelled before a new 0.6 s cubic tween toward
				// the target, so repeated changes do not stack.
				EZAnimator.instance.Cancel(this.m_barFilled);
				AnimateFloatValue.Do(this.m_barFilled, EZAnimation.ANIM_MODE.To, fFill, EZAnimation.cubicInOut, 0.6f, 0f, null, null);
			}
			else
			{
				this.m_barFilled.Value = fFill;
			}
		}
	}

	public void SetAmount(int iAmount, bool bAnimate)
	{
		this.m_bChanged = true;
		this.m_iAmount = iAmount;
		this.m_bAnimate = bAnimate;
	}

	public void SetAmount(int iAmount)
	{
		// Leaves m_bAnimate untouched, so an animated SetAmount earlier in the same frame still
		// animates.
		this.m_bChanged = true;
		this.m_iAmount = iAmount;
	}

	public void SetMax(int iMax)
	{
		this.m_bChanged = true;
		this.m_iMax = iMax;
	}

	public int GetAmount()
	{
		return this.m_iAmount;
	}
}

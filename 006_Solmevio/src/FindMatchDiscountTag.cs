/*
 * Sprite tag that shows a discount as a whole percentage and can pop in with a short fade and
 * scale.
 */
using UnityEngine;

public class FindMatchDiscountTag : UISimpleSprite
{
	public FindMatchDiscountTag()
	{
	}

	public void SetDiscount(float fDiscount)
	{
		this.Text = fDiscount.ToString("0%");
	}

	public void SetPriceFactor(float fPriceFactor)
	{
		// A factor of 0.75 shows 25%, and a factor above 1 clamps to 1 and shows 0%; the "0%"
		// format multiplies by 100 and rounds.
		this.SetDiscount(1f - Mathf.Clamp01(fPriceFactor));
	}

	public void SetVisible(bool bVisible, bool bAnimate = false)
	{
		// The animation runs only when bAnimate is set and the active state is about to change.
		if (bAnimate && base.gameObject.activeSelf != bVisible)
		{
			this.AnimateShow();
		}
		base.gameObject.SetActive(bVisible);
	}

	public void AnimateShow()
	{
		Component[] vComponents = base.gameObject.GetComponentsInChildren(typeof(IColorable), true);
		IColorable[] vColorables = new IColorable[vComponents.Length];
		for (int i = 0; i < vComponents.Length; i++)
		{
			vColorables[i] = (IColorable)vComponents[i];
		}
		float fDuration = 0.2f;
		VelsaniaFade.DoAlpha(vColorables, EZAnimation.ANIM_MODE.By, 0f, 1f, EZAnimation.linear, fDuration, 0f, null, null);
		AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.By, new Vector3(1.6f, 1.6f, 1f), Vector3.one, EZAnimation.backOut, fDuration * 2f, 0f, null, null);
	}
}

// Stand-in for the EZ GUI asset (Above & Beyond Software): AnimateScale, animates a GameObject's
// local scale.
using UnityEngine;

public class AnimateScale : EZTransformAnimation
{
	public AnimateScale()
	{
		type = ANIM_TYPE.Scale;
	}

	protected override Vector3 GetValue()
	{
		return subTrans.localScale;
	}

	protected override void SetValue( Vector3 v )
	{
		subTrans.localScale = v;
	}

	/// <summary>
	/// From the current value; startValue is the value to reach (the name EZ GUI gives it).
	/// </summary>
	public static AnimateScale Do( GameObject obj, ANIM_MODE mode, Vector3 startValue, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimateScale a = (AnimateScale)EZAnimator.instance.GetAnimation( ANIM_TYPE.Scale );
		a.StartFromCurrent( obj, mode, startValue, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}

	public static AnimateScale Do( GameObject obj, ANIM_MODE mode, Vector3 startValue, Vector3 endValue, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimateScale a = (AnimateScale)EZAnimator.instance.GetAnimation( ANIM_TYPE.Scale );
		a.Start( obj, mode, startValue, endValue, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}
}

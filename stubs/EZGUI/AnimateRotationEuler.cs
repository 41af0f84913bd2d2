// Stand-in for the EZ GUI asset (Above & Beyond Software): AnimateRotationEuler, animates a GameObject's
// local Euler angles (By turns past 360 degrees).
using UnityEngine;

public class AnimateRotationEuler : EZTransformAnimation
{
	public AnimateRotationEuler()
	{
		type = ANIM_TYPE.EulerAngles;
	}

	protected override Vector3 GetValue()
	{
		return subTrans.localEulerAngles;
	}

	protected override void SetValue( Vector3 v )
	{
		subTrans.localEulerAngles = v;
	}

	/// <summary>
	/// From the current value; startValue is the value to reach (the name EZ GUI gives it).
	/// </summary>
	public static AnimateRotationEuler Do( GameObject obj, ANIM_MODE mode, Vector3 startValue, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimateRotationEuler a = (AnimateRotationEuler)EZAnimator.instance.GetAnimation( ANIM_TYPE.EulerAngles );
		a.StartFromCurrent( obj, mode, startValue, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}

	public static AnimateRotationEuler Do( GameObject obj, ANIM_MODE mode, Vector3 startValue, Vector3 endValue, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimateRotationEuler a = (AnimateRotationEuler)EZAnimator.instance.GetAnimation( ANIM_TYPE.EulerAngles );
		a.Start( obj, mode, startValue, endValue, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}
}

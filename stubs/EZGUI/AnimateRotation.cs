// Stand-in for the EZ GUI asset (Above & Beyond Software): AnimateRotation, animates a GameObject's
// local rotation, as Euler angles.
using UnityEngine;

public class AnimateRotation : EZTransformAnimation
{
	public AnimateRotation()
	{
		type = ANIM_TYPE.Rotation;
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
	public static AnimateRotation Do( GameObject obj, ANIM_MODE mode, Vector3 startValue, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimateRotation a = (AnimateRotation)EZAnimator.instance.GetAnimation( ANIM_TYPE.Rotation );
		a.StartFromCurrent( obj, mode, startValue, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}

	public static AnimateRotation Do( GameObject obj, ANIM_MODE mode, Vector3 startValue, Vector3 endValue, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimateRotation a = (AnimateRotation)EZAnimator.instance.GetAnimation( ANIM_TYPE.Rotation );
		a.Start( obj, mode, startValue, endValue, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}
}

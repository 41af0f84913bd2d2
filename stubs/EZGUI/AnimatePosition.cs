// Stand-in for the EZ GUI asset (Above & Beyond Software): AnimatePosition, animates a GameObject's
// local position.
using UnityEngine;

public class AnimatePosition : EZTransformAnimation
{
	public AnimatePosition()
	{
		type = ANIM_TYPE.Position;
	}

	protected override Vector3 GetValue()
	{
		return subTrans.localPosition;
	}

	protected override void SetValue( Vector3 v )
	{
		subTrans.localPosition = v;
	}

	public static AnimatePosition Do( GameObject obj, ANIM_MODE mode, Vector3 endPos, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimatePosition a = (AnimatePosition)EZAnimator.instance.GetAnimation( ANIM_TYPE.Position );
		a.StartFromCurrent( obj, mode, endPos, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}

	public static AnimatePosition Do( GameObject obj, ANIM_MODE mode, Vector3 startPos, Vector3 endPos, Interpolator interpolator, float duration, float delay = 0f, CompletionDelegate configure = null, CompletionDelegate completionDelegate = null )
	{
		AnimatePosition a = (AnimatePosition)EZAnimator.instance.GetAnimation( ANIM_TYPE.Position );
		a.Start( obj, mode, startPos, endPos, interpolator, duration, delay, configure, completionDelegate );
		return a;
	}
}

// Stand-in for the EZ GUI asset (Above & Beyond Software): ShakeRotation, turns a GameObject's local Euler angles back and forth around
// where they were, fading out over each pass.
using UnityEngine;

public class ShakeRotation : EZTransformOffsetAnimation
{
	/// <summary>
	/// Back-and-forth turns per pass.
	/// </summary>
	protected float oscillations = 1f;

	public ShakeRotation()
	{
		type = ANIM_TYPE.ShakeRotation;
	}

	protected override Vector3 GetValue()
	{
		return subTrans.localEulerAngles;
	}

	protected override void SetValue( Vector3 v )
	{
		subTrans.localEulerAngles = v;
	}

	protected override float GetFactor( float p )
	{
		return Mathf.Sin( p * oscillations * 2f * Mathf.PI ) * ( 1f - p );
	}

	public static ShakeRotation Do( GameObject sub, Vector3 mag, float oscill, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		ShakeRotation a = (ShakeRotation)EZAnimator.instance.GetAnimation( ANIM_TYPE.ShakeRotation );
		a.oscillations = oscill;
		a.Start( sub, mag, dur, delay, startDel, del );
		return a;
	}
}

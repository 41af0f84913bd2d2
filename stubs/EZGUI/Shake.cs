// Stand-in for the EZ GUI asset (Above & Beyond Software): Shake, moves a GameObject's local position back and forth around where it was,
// fading out over each pass.
using UnityEngine;

public class Shake : EZTransformOffsetAnimation
{
	/// <summary>
	/// Back-and-forth moves per pass.
	/// </summary>
	protected float oscillations = 1f;

	public Shake()
	{
		type = ANIM_TYPE.Shake;
	}

	protected override Vector3 GetValue()
	{
		return subTrans.localPosition;
	}

	protected override void SetValue( Vector3 v )
	{
		subTrans.localPosition = v;
	}

	protected override float GetFactor( float p )
	{
		return Mathf.Sin( p * oscillations * 2f * Mathf.PI ) * ( 1f - p );
	}

	public static Shake Do( GameObject sub, Vector3 mag, float oscill, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		Shake a = (Shake)EZAnimator.instance.GetAnimation( ANIM_TYPE.Shake );
		a.oscillations = oscill;
		a.Start( sub, mag, dur, delay, startDel, del );
		return a;
	}
}

// Stand-in for the EZ GUI asset (Above & Beyond Software): PunchPosition, pushes a GameObject's local position out by an amount and
// springs it back.
using UnityEngine;

public class PunchPosition : EZTransformOffsetAnimation
{
	public PunchPosition()
	{
		type = ANIM_TYPE.PunchPosition;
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
		return Mathf.Sin( p * Mathf.PI );
	}

	public static PunchPosition Do( GameObject sub, Vector3 mag, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		PunchPosition a = (PunchPosition)EZAnimator.instance.GetAnimation( ANIM_TYPE.PunchPosition );
		a.Start( sub, mag, dur, delay, startDel, del );
		return a;
	}
}

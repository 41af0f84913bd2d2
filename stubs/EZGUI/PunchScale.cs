// Stand-in for the EZ GUI asset (Above & Beyond Software): PunchScale, grows a GameObject's local scale by an amount and springs it
// back.
using UnityEngine;

public class PunchScale : EZTransformOffsetAnimation
{
	public PunchScale()
	{
		type = ANIM_TYPE.PunchScale;
	}

	protected override Vector3 GetValue()
	{
		return subTrans.localScale;
	}

	protected override void SetValue( Vector3 v )
	{
		subTrans.localScale = v;
	}

	protected override float GetFactor( float p )
	{
		return Mathf.Sin( p * Mathf.PI );
	}

	public static PunchScale Do( GameObject sub, Vector3 mag, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		PunchScale a = (PunchScale)EZAnimator.instance.GetAnimation( ANIM_TYPE.PunchScale );
		a.Start( sub, mag, dur, delay, startDel, del );
		return a;
	}
}

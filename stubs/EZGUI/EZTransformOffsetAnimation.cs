// Stand-in for the EZ GUI asset (Above & Beyond Software): the common part of the animations
// that move a transform value around where it was and put it back (Shake, ShakeRotation,
// PunchPosition, PunchScale). The rest value is read when the delay is over and written back at
// the end.
using UnityEngine;

public abstract class EZTransformOffsetAnimation : EZAnimation
{
	protected GameObject subject;
	protected Transform subTrans;
	protected Vector3 origin;
	protected Vector3 magnitude;

	protected abstract Vector3 GetValue();

	protected abstract void SetValue( Vector3 v );

	/// <summary>
	/// Share of the magnitude added at p, from 0 to 1 over a pass.
	/// </summary>
	protected abstract float GetFactor( float p );

	public override void Clear()
	{
		base.Clear();
		subject = null;
		subTrans = null;
	}

	public override object GetSubject()
	{
		return subject;
	}

	public override void _end()
	{
		if ( subTrans != null )
		{
			SetValue( origin );
		}
		base._end();
	}

	protected override void WaitDone()
	{
		base.WaitDone();
		if ( subTrans != null )
		{
			origin = GetValue();
		}
	}

	protected override void DoAnim()
	{
		if ( subTrans == null )
		{
			_stop();
			return;
		}
		SetValue( origin + magnitude * GetFactor( timeElapsed / interval ) );
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		if ( sub == null )
		{
			return false;
		}
		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		Start( sub, parms.vec, parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		return true;
	}

	public void Start( GameObject sub, Vector3 mag, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		subject = sub;
		subTrans = sub != null ? sub.transform : null;
		magnitude = mag;
		if ( subTrans != null )
		{
			origin = GetValue();
			// One shake or punch at a time per object: the previous one ends at its rest value.
			EZAnimator.instance.Stop( subject, type, true );
			origin = GetValue();
		}
		m_mode = ANIM_MODE.By;
		interpolator = linear;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();
		EZAnimator.instance.AddAnimation( this );
	}
}

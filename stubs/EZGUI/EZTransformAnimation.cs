// Stand-in for the EZ GUI asset (Above & Beyond Software): the common part of the animations
// that move a Vector3 of a GameObject's transform (AnimatePosition, AnimateScale, AnimateRotation,
// AnimateRotationEuler). Start, delta and end are kept as EZ GUI does: By takes the value as a
// delta, To goes from the current value, FromTo from the first value given.
using UnityEngine;

public abstract class EZTransformAnimation : EZAnimation
{
	protected GameObject subject;
	protected Transform subTrans;
	protected Vector3 start;
	protected Vector3 delta;
	protected Vector3 end;
	protected Vector3 temp;

	/// <summary>
	/// The transform value this animation drives.
	/// </summary>
	protected abstract Vector3 GetValue();

	protected abstract void SetValue( Vector3 v );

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
			SetValue( end );
		}
		base._end();
	}

	protected override void LoopReset()
	{
		if ( Mode == ANIM_MODE.By && restartOnRepeat == false )
		{
			start = end;
			end = start + delta;
		}
	}

	protected override void WaitDone()
	{
		base.WaitDone();
		if ( ( Mode == ANIM_MODE.By || Mode == ANIM_MODE.To ) && subTrans != null )
		{
			start = GetValue();
			end = start + delta;
		}
	}

	protected override void DoAnim()
	{
		if ( subTrans == null )
		{
			_stop();
			return;
		}
		temp.x = interpolator( timeElapsed, start.x, delta.x, interval );
		temp.y = interpolator( timeElapsed, start.y, delta.y, interval );
		temp.z = interpolator( timeElapsed, start.z, delta.z, interval );
		SetValue( temp );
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
		subject = sub;
		subTrans = sub.transform;
		if ( parms.mode == ANIM_MODE.FromTo )
		{
			Start( sub, parms.mode, parms.vec, parms.vec2, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		}
		else
		{
			Start( sub, parms.mode, GetValue(), parms.vec, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		}
		return true;
	}

	public void Start( GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		subject = sub;
		subTrans = sub != null ? sub.transform : null;
		start = begin;
		m_mode = mode;
		delta = mode == ANIM_MODE.By ? dest : dest - start;
		end = start + delta;
		temp = start;
		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();

		if ( subject != null )
		{
			// Another animation of the same kind on the object is stopped; a By one first ends so
			// the deltas add up.
			EZAnimator.instance.Stop( subject, type, mode == ANIM_MODE.By );
		}

		if ( mode == ANIM_MODE.FromTo && delay == 0f && subTrans != null )
		{
			SetValue( start );
		}

		EZAnimator.instance.AddAnimation( this );
	}

	/// <summary>
	/// Starts from the transform's current value.
	/// </summary>
	protected void StartFromCurrent( GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		subject = sub;
		subTrans = sub != null ? sub.transform : null;
		Start( sub, mode, subTrans != null ? GetValue() : Vector3.zero, dest, interp, dur, delay, startDel, del );
	}
}

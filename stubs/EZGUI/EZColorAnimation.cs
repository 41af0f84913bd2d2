// Stand-in for the EZ GUI asset (Above & Beyond Software): the common part of the colour fades
// (FadeSpriteAlpha, FadeText). Same modes as the other animations: By adds the colour, To goes
// from the current colour, FromTo from the first colour given.
using UnityEngine;

public abstract class EZColorAnimation : EZAnimation
{
	protected Color start;
	protected Color delta;
	protected Color end;
	protected Color temp;

	/// <summary>
	/// True while the subject is there.
	/// </summary>
	protected abstract bool HasSubject();

	protected abstract Color GetColor();

	protected abstract void SetColor( Color c );

	public override void _end()
	{
		if ( HasSubject() )
		{
			SetColor( end );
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
		if ( ( Mode == ANIM_MODE.By || Mode == ANIM_MODE.To ) && HasSubject() )
		{
			start = GetColor();
			end = start + delta;
		}
	}

	protected override void DoAnim()
	{
		if ( !HasSubject() )
		{
			_stop();
			return;
		}
		temp.r = interpolator( timeElapsed, start.r, delta.r, interval );
		temp.g = interpolator( timeElapsed, start.g, delta.g, interval );
		temp.b = interpolator( timeElapsed, start.b, delta.b, interval );
		temp.a = interpolator( timeElapsed, start.a, delta.a, interval );
		SetColor( temp );
	}

	protected void StartColor( ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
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
		if ( mode == ANIM_MODE.FromTo && delay == 0f && HasSubject() )
		{
			SetColor( start );
		}
		EZAnimator.instance.AddAnimation( this );
	}
}

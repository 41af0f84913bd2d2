/*
 * Fades the alpha of a group of SpriteRoot objects together, taking red, green and blue from the
 * first sprite and writing one shared color to every non-null entry. The static Do methods get an
 * instance from EZAnimator and call Start, which builds start, delta and end from alpha alone and
 * registers the animation. Once the delay ends, WaitDone rebases on the first sprite. DoAnim
 * interpolates alpha each tick, and _end writes the end color.
 */
using System;
using UnityEngine;

public class MultipleFadeSpriteAlpha : EZAnimation
{
	
	protected Color start;
	protected Color delta;
	protected Color end;
	
	protected SpriteRoot[] sprite;
	protected Color temp;
	
	//****** MAIN INTERFACE ******//
	
	public MultipleFadeSpriteAlpha()
	{
		type = EZAnimation.ANIM_TYPE.MultipleFadeSpriteAlpha;
	}

	public override void Clear()
	{
		base.Clear();
		sprite = null;
	}

	public override System.Object GetSubject()
	{
		return sprite;
	}

	public override void _end()
	{
		if( sprite != null )
		{
			SetColors( end );
		}
		base._end();		
	}
	
	protected override void LoopReset()
	{
		if (Mode == ANIM_MODE.By && restartOnRepeat == false)
		{
			start = end;
			end = start + delta;
		}
	}
	
	protected override void WaitDone()
	{
		base.WaitDone();
		if (Mode == ANIM_MODE.By || Mode == ANIM_MODE.To)
		{
			if (Mode == ANIM_MODE.To)
			{
				// In To mode the target alpha is kept and the delta is recomputed from the first
				// sprite's alpha when the delay ends, e.g. end alpha 0 with a current alpha of 0.6
				// gives a delta of -0.6.
				delta = new Color( 0f,0f,0f, end.a - sprite[0].color.a );
			}
			start = sprite[0].color;
			end = start + delta;
		}
		// DoAnim changes only temp.a, so the red, green and blue set here are what every sprite
		// receives for the whole run.
		temp = start;
	}

	protected override void DoAnim()
	{
		if( sprite == null )
		{	
			_stop();
			return;
		}
		
		temp.a = interpolator( timeElapsed, start.a, delta.a, interval );
		SetColors( temp );
		
		return;
	}

	//****** STATIC INTERFACE ******//

	public static MultipleFadeSpriteAlpha Do( SpriteRoot[] sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, 
							float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		MultipleFadeSpriteAlpha a = (MultipleFadeSpriteAlpha)EZAnimator.instance.GetAnimation( EZAnimation.ANIM_TYPE.MultipleFadeSpriteAlpha );
		a.Start( sprt, mode, begin, dest, interp, dur, delay, startDel, del );
		
		return a;
	}

	public static MultipleFadeSpriteAlpha Do( SpriteRoot[] sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, 
							float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		MultipleFadeSpriteAlpha a = (MultipleFadeSpriteAlpha)EZAnimator.instance.GetAnimation( EZAnimation.ANIM_TYPE.MultipleFadeSpriteAlpha );
		a.Start( sprt, mode, dest, interp, dur, delay, startDel, del );
		
		return a;
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		Debug.LogWarning( "MultipleFadeSpriteAlpha.Start(GameObject sub, AnimParams parms) is not implemented! please, use MultipleFadeSpriteAlpha.Do instead. " );
		return true;
	}

	public void Start( SpriteRoot[] sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		// The begin color comes from the first sprite, so sprt needs at least one element.
		Start( sprt, mode, sprt[0].color, dest, interp, dur, delay, startDel, del );
	}

	public void Start( SpriteRoot[] sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		sprite = sprt;
		
		start = sprite[0].Color;
		// Only alpha is taken from begin; the other channels of start come from the first sprite.
		start.a = begin.a;

		m_mode = mode;
		if (mode == ANIM_MODE.By)
		{
			// By treats dest.a as an offset: a start alpha of 0.2 with dest.a of 0.5 ends at 0.7.
			delta = new Color( 0f,0f,0f,dest.a );
		}
		else
		{
			delta = new Color( 0f,0f,0f, dest.a - start.a);
		}
		end = start + delta;
		
		temp = start;
		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		
		StartCommon();
				
		// FromTo with no delay shows the begin alpha at once instead of waiting for the first
		// tick.
		if (mode == ANIM_MODE.FromTo && delay == 0.0f)
		{
			SetColors( start );
		}

		EZAnimator.instance.AddAnimation( this );
	}
	
	public void Start()
	{
		if( sprite == null )
		{
			return;
		}
		
		direction = 1.0f;
		timeElapsed = 0.0f;
		wait = m_wait;
		
		if ( m_mode == ANIM_MODE.By )
		{
			// Replaying in By mode continues from the first sprite's current color, so each replay
			// adds one more delta.
			start = sprite[0].color;
			end = start + delta;
		}

		EZAnimator.instance.AddAnimation( this );
	}

	protected void SetColors( Color newColor )
	{
		for ( int iIter = 0; iIter < sprite.Length; ++iIter )
		{
			// Null entries are skipped, and the rest of the group still receives the color.
			if ( sprite[iIter] != null )
			{
				sprite[iIter].SetColor( newColor );
			}
		}
	}
}

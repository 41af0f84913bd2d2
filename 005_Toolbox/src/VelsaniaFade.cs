/*
 * Fades the full color, or only the alpha, of one or more IColorable objects as a single
 * animation. The Do and DoAlpha overloads wrap single objects in an array, set the alpha-only flag
 * and funnel into the array Start. That Start computes start, delta and end and registers the
 * animation with EZAnimator. After the delay, WaitDone rebases on the current color. DoAnim
 * interpolates each tick, and _end writes the end color. The start color is read from the first
 * usable entry, and every usable entry receives the same color.
 */
using System;
using UnityEngine;

/// <summary>
/// This is an modified version of FadeSprite from EZAnimation. Supports all colorable object including UITextField and SpriteText 
/// instead of just UVAnimatedSprite. And also allows to fade only the alpha portion which helps in cases like TweenAlpha.
/// </summary>
public class VelsaniaFade : EZAnimation
{
	protected Color start;
	protected Color delta;
	protected Color end;
	
	protected IColorable[] vSprites;
	protected Color temp;
	
	/// <summary>
	/// When set, only alpha is interpolated and written, and the other channels of each object are
	/// left as they are.
	/// </summary>
	protected bool m_bOnlyAlpha = false; // I am forcing myself to use a flag instead of redirection because there was lot of duplicate code!
	
	//****** MAIN INTERFACE ******//
	
	public VelsaniaFade()
	{
		type = EZAnimation.ANIM_TYPE.VelsaniaFade;
	}

	public override void Clear()
	{
		base.Clear();
		// Resetting the flag keeps a reused instance from inheriting alpha-only mode from an
		// earlier run.
		m_bOnlyAlpha = false;
		vSprites = null;
	}

	public override System.Object GetSubject()
	{
		return vSprites;
	}

	public override bool IsSameSubject( System.Object other )
	{
		if (other == null)
		{
			return false;
		}
	
		if (base.IsSameSubject( other ))
		{
			return true;
		}
		
		// Beyond the base comparison, a one-element array matches that element itself. A longer
		// array matches another array of the same length whose first element is the same
		// reference; the other elements are not compared.
		if (vSprites != null)
		{
			if (vSprites.Length == 1)
			{
				return ReferenceEquals( vSprites[0],  other );
			}
			else if (other is Array)
			{
				Array vOther = (Array)other;
				
				if(vSprites.Length > 0 && vOther.Length == vSprites.Length)
				{
					return ReferenceEquals(vSprites[0], vOther.GetValue(0));
					
				}
			}
		}
		return false;
	}

	public override void _end()
	{
		if (vSprites != null)
		{
			SetColor( end );
		}
		base._end();		
	}
	
	protected override void LoopReset()
	{
		if (Mode == ANIM_MODE.By && restartOnRepeat == false)
		{
			// By loops chain when restartOnRepeat is off: alpha 0.2 with a delta of 0.3 runs 0.2
			// to 0.5, then 0.5 to 0.8.
			start = end;
			end = start + delta;
		}
	}
	
	protected override void WaitDone()
	{
		base.WaitDone();
		if (Mode == ANIM_MODE.By || Mode == ANIM_MODE.To)
		{
			if (vSprites != null)
			{
				// After the delay, start is re-read from the objects. To keeps its end and
				// recomputes delta, while By keeps its delta and moves end.
				start = GetColor();
				if (Mode == ANIM_MODE.To)
				{
					delta = end - start;
				}
				else
				{
					end = start + delta;
				}
			}
		}
	}

	protected override void DoAnim()
	{
		if( vSprites == null )
		{	
			_stop();
			return;
		}
		
		
		if(m_bOnlyAlpha)
		{
			// Only temp.a changes here. temp was seeded from start, so the other channels keep
			// their start values.
			temp.a = interpolator( timeElapsed, start.a, delta.a, interval );
		}
		else
		{
			temp.r = interpolator( timeElapsed, start.r, delta.r, interval );
			temp.g = interpolator( timeElapsed, start.g, delta.g, interval );
			temp.b = interpolator( timeElapsed, start.b, delta.b, interval );
			temp.a = interpolator( timeElapsed, start.a, delta.a, interval );
		}
		
		SetColor( temp );
		
		return;
	}

	//****** STATIC INTERFACE ******//

	public static VelsaniaFade Do( IColorable sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null, bool bOnlyAlpha = false )
	{
		// A single object is wrapped in a one-element array, so every path shares the array code.
		return Do(new IColorable[] {sprt}, mode, begin, dest, interp, dur, delay, startDel, del, bOnlyAlpha);
		
	}
	
	public static VelsaniaFade Do( IColorable sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null, bool bOnlyAlpha = false )
	{
		return Do(new IColorable[] {sprt}, mode, dest, interp, dur, delay, startDel, del, bOnlyAlpha);
	}

	public static VelsaniaFade Do( IColorable[] sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null, bool bOnlyAlpha = false )
	{
		VelsaniaFade a = (VelsaniaFade)EZAnimator.instance.GetAnimation( EZAnimation.ANIM_TYPE.VelsaniaFade );
		// The flag must be set before Start, because Start reads it to build start and delta.
		a.m_bOnlyAlpha = bOnlyAlpha;
		a.Start( sprt, mode, begin, dest, interp, dur, delay, startDel, del );
		
		return a;
	}
	
	public static VelsaniaFade Do( IColorable[] sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null, bool bOnlyAlpha = false )
	{
		VelsaniaFade a = (VelsaniaFade)EZAnimator.instance.GetAnimation( EZAnimation.ANIM_TYPE.VelsaniaFade );
		a.m_bOnlyAlpha = bOnlyAlpha;
		a.Start( sprt, mode, dest, interp, dur, delay, startDel, del );
		
		return a;
	}
	
	//****** STATIC INTERFACE (ALPHA ONLY) ******//
	
	#region STATIC INTERFACE (ALPHA ONLY)
	

	public static VelsaniaFade DoAlpha( IColorable sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Do(sprt, mode, begin, dest, interp, dur, delay, startDel, del, true);
		
	}
	
	public static VelsaniaFade DoAlpha( IColorable sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Do(sprt, mode, dest, interp, dur, delay, startDel, del, true);
		
	}

	public static VelsaniaFade DoAlpha( IColorable[] sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Do(sprt, mode, begin, dest, interp, dur, delay, startDel, del, true);
		
	}
	public static VelsaniaFade DoAlpha( IColorable[] sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Do(sprt, mode, dest, interp, dur, delay, startDel, del, true);
		
	}
	
	// alpha-only with float inputs
	public static VelsaniaFade DoAlpha( IColorable sprt, ANIM_MODE mode, float fBegin, float fDest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		// The float overloads put the alpha into an otherwise black color. In alpha-only mode only
		// the alpha of begin and dest is read, so the black channels have no effect.
		return Do(sprt, mode, new Color(0f,0f,0f,fBegin), new Color(0f,0f,0f,fDest), interp, dur, delay, startDel, del, true);
		
	}
	
	public static VelsaniaFade DoAlpha( IColorable sprt, ANIM_MODE mode, float fDest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Do(sprt, mode, new Color(0f,0f,0f,fDest), interp, dur, delay, startDel, del, true);
		
	}

	public static VelsaniaFade DoAlpha( IColorable[] sprt, ANIM_MODE mode, float fBegin, float fDest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Do(sprt, mode, new Color(0f, 0f, 0f, fBegin), new Color(0f, 0f, 0f, fDest), interp, dur, delay, startDel, del, true);
		
	}
	public static VelsaniaFade DoAlpha( IColorable[] sprt, ANIM_MODE mode, float fDest, Interpolator interp, float dur, 
							float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Do(sprt, mode, new Color(0f, 0f, 0f, fDest), interp, dur, delay, startDel, del, true);
		
	}
	#endregion
	
	public override bool Start( GameObject sub, AnimParams parms )
	{
		if (sub == null)
		{
			return false;
		}
		
		// The true argument includes inactive children, and the group's order is the order
		// GetComponentsInChildren returns.
		Component[] vComponents = sub.GetComponentsInChildren( typeof(IColorable), true);
		
		if (vComponents == null || vComponents.Length == 0)
		{
			return false;
		}
		
		IColorable[] vColorables = new IColorable[vComponents.Length];
		
		for (int i = 0; i < vComponents.Length; ++i)
		{
			vColorables[i] = (IColorable) vComponents[i];
		}

		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		
		
		if (parms.mode == ANIM_MODE.FromTo)
		{
			Start( vColorables, parms.mode, parms.color, parms.color2, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition.OnAnimEnd );
		}
		else
		{
			// Outside FromTo, the first component's current color is the begin color and
			// parms.color is the target or offset.
			Start( vColorables, parms.mode, vColorables[0].Color, parms.color, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition.OnAnimEnd );
		}
		
		return true;
	}

	public void Start( IColorable sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		Start( sprt, mode, sprt.Color, dest, interp, dur, delay, startDel, del );
	}

	public void Start( IColorable sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		Start(new IColorable[] { sprt }, mode, begin, dest, interp, dur, delay, startDel, del);
	}
	
	public void Start( IColorable[] sprt, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		vSprites = sprt;
		// vSprites is assigned before GetColor, so the begin color is read from the new array and
		// not from a previous run's objects.
		Start(sprt, mode, GetColor(), dest, interp, dur, delay, startDel, del);
	}

	public void Start( IColorable[] sprt, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		vSprites = sprt;
		
		// In alpha-only mode start keeps the current red, green and blue and takes only alpha from
		// begin. Example: current (1,0.5,0.2,0.8) with DoAlpha To 0 and no begin gives start
		// (1,0.5,0.2,0.8), delta (0,0,0,-0.8) and end alpha 0.
		start = GetColor();
		
		if(m_bOnlyAlpha)
		{
			start.a = begin.a;
		}
		else
		{
			start = begin;
		}

		m_mode = mode;
		
		// Nothing but alpha matters for the rest of this function.
		if(m_bOnlyAlpha)
		{
			if (mode == ANIM_MODE.By)
			{
				delta = new Color( 0f,0f,0f, dest.a );
			}
			else
			{
				delta = new Color( 0f,0f,0f, dest.a - start.a);
			}
		}
		else if (mode == ANIM_MODE.By)
		{
			// In full-color By mode, dest is a per-channel offset added to start.
			delta = dest;
		}
		else
		{
			delta = new Color( dest.r - start.r, 
				dest.g - start.g, dest.b - start.b, dest.a - start.a );
		}
		
		end = start + delta;
		
		temp = start;
		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		
		StartCommon();
				
		// FromTo with no delay applies the start color at once, before the first tick.
		if (mode == ANIM_MODE.FromTo && delay == 0.0f)
		{
			SetColor( start );
		}

		EZAnimator.instance.AddAnimation( this );
	}
	
	public void Start()
	{
		if (vSprites == null)
		{
			return;
		}
		
		direction = 1.0f;
		timeElapsed = 0.0f;
		wait = m_wait;
		
		// Replaying in By mode re-reads the current color, so each replay adds one more delta.
		if (m_mode == ANIM_MODE.By)
		{
			start = GetColor();
			end = start + delta;
		}

		EZAnimator.instance.AddAnimation( this );
	}

	protected virtual void SetColor( Color c )
	{
		for (int iIter = 0; iIter < vSprites.Length; ++iIter)
		{
			// The Equals(null) check also skips destroyed Unity objects, which compare equal to
			// null while the reference is still held.
			if (vSprites[iIter] != null && vSprites[iIter].Equals( null ) == false)
			{
				// if the animation is not suppose to set all colors, set only its alpha.
				if (m_bOnlyAlpha)
				{
				  	// Alpha-only mode writes just the alpha and leaves each object's own red,
				  	// green and blue untouched.
				  	vSprites[iIter].SetColorAlpha(c.a);
				}
				else
				{
					vSprites[iIter].Color = c;
				}
			}
		}
	}
	
	protected Color GetColor()
	{
		for (int iIter = 0; iIter < vSprites.Length; ++iIter)
		{
			if (vSprites[iIter] != null && vSprites[iIter].Equals( null ) == false)
			{
				return vSprites[iIter].Color;
			}
		}
		
		// If no entry is usable, the current end color is returned. Rebasing in WaitDone then
		// gives a To run a zero delta.
		return end;
	}
}

// Stand-in for the EZ GUI asset (Above & Beyond Software): EZAnimation, the base of every timed
// animation that EZAnimator runs (position, scale, rotation, fades and the game's own kinds).
// Written from the game's calls: an animation holds its timing (delay, duration, ping-pong,
// looping) and advances on the engine loop's unscaled time; subclasses write their values in
// DoAnim and the completion delegate is called when the animation ends.
using System;
using UnityEngine;

public abstract class EZAnimation
{
	#region Types
	/// <summary>
	/// By: the value is a delta from the current value. To: from the current value to the value.
	/// FromTo: from the first value to the second. From is the same as FromTo.
	/// </summary>
	public enum ANIM_MODE
	{
		By,
		To,
		FromTo,
		From = FromTo
	}

	/// <summary>
	/// Kind of an animation. Flags, so EZAnimator.Stop can take several kinds at once
	/// (Position | EulerAngles); SpriteTextColor stands for every animation of a text's colour.
	/// </summary>
	[Flags]
	public enum ANIM_TYPE
	{
		Position						= 1 << 0,
		Scale							= 1 << 1,
		Rotation						= 1 << 2,
		EulerAngles						= 1 << 3,
		Shake							= 1 << 4,
		ShakeRotation					= 1 << 5,
		PunchPosition					= 1 << 6,
		PunchScale						= 1 << 7,
		FadeSpriteAlpha					= 1 << 8,
		FadeText						= 1 << 9,
		FadeAudio						= 1 << 10,
		RunAnimClip						= 1 << 11,
		AnimateTrajectory				= 1 << 12,
		TranslateBezier					= 1 << 13,
		VelsaniaFade					= 1 << 14,
		VelsaniaAnimateSpriteTextFadeFlow	= 1 << 15,
		MultipleFadeSpriteAlpha			= 1 << 16,
		AnimateFloatValue				= 1 << 17,
		AnimateSpriteSizeScale			= 1 << 18,
		AnimateSize						= 1 << 19,
		SpriteTextColor					= FadeText | VelsaniaAnimateSpriteTextFadeFlow
	}

	/// <summary>
	/// Easing curves by name, for GetInterpolator (AnimParams.easing, UIScrollList scrolling).
	/// </summary>
	public enum EASING_TYPE
	{
		Linear,
		QuadraticIn,
		QuadraticOut,
		QuadraticInOut,
		QuadraticOutIn,
		CubicIn,
		CubicOut,
		CubicInOut,
		QuarticOut,
		SinusoidalOut,
		BackIn,
		BackOut,
		BounceIn,
		BounceOut,
		BounceInOut,
		ExponentialOut,		// 15: the chat scroll's (EASING_TYPE)15
		ExponentialIn,
		CircularIn,
		CircularOut,
		CircularInOut,
		Vanish,
		QuadraticOutAndBack
	}

	/// <summary>
	/// Value at time t of a curve going from start to start + delta over duration.
	/// </summary>
	public delegate float Interpolator( float time, float start, float delta, float duration );

	public delegate void CompletionDelegate( EZAnimation anim );
	#endregion Types

	#region Fields
	public ANIM_TYPE type;

	/// <summary>
	/// Plays forward then back. See pingPongAmount.
	/// </summary>
	public bool pingPong = false;

	/// <summary>
	/// Round trips of a ping-pong before it ends: above 0 that many; 0 one round trip for a
	/// positive duration and no end for a negative one; below 0 no end.
	/// </summary>
	public int pingPongAmount = 0;

	/// <summary>
	/// Read by the subclasses' LoopReset: when false a looping By animation goes on from where
	/// the last loop ended.
	/// </summary>
	public bool restartOnRepeat = false;

	/// <summary>
	/// Seconds waited between two loops.
	/// </summary>
	public float repeatDelay = 0f;

	/// <summary>
	/// Seconds of one pass; a negative duration loops without end.
	/// </summary>
	public float duration;

	public bool running = false;

	protected ANIM_MODE m_mode;
	protected Interpolator interpolator;
	protected CompletionDelegate completedDelegate;
	protected CompletionDelegate startDelegate;

	/// <summary>
	/// Time into the current pass, 0 to interval.
	/// </summary>
	protected float timeElapsed;

	/// <summary>
	/// Length of a pass: the absolute duration.
	/// </summary>
	protected float interval;

	/// <summary>
	/// 1 while playing forward, -1 on the way back of a ping-pong.
	/// </summary>
	protected float direction = 1f;

	/// <summary>
	/// Seconds still to wait before the animation moves.
	/// </summary>
	protected float wait;

	/// <summary>
	/// The delay given at start.
	/// </summary>
	protected float m_wait;

	protected bool m_bWaiting = false;
	protected int m_iRoundTrips = 0;
	#endregion Fields

	#region Properties
	public ANIM_MODE Mode
	{
		get { return m_mode; }
	}

	public CompletionDelegate CompletedDelegate
	{
		get { return completedDelegate; }
		set { completedDelegate = value; }
	}
	#endregion Properties

	#region Subclass interface
	/// <summary>
	/// Releases what the animation holds.
	/// </summary>
	public virtual void Clear()
	{
		completedDelegate = null;
		startDelegate = null;
		interpolator = null;
		pingPong = false;
		pingPongAmount = 0;
		restartOnRepeat = false;
		repeatDelay = 0f;
		running = false;
		m_bWaiting = false;
	}

	public abstract object GetSubject();

	/// <summary>
	/// True when other is the subject, or the GameObject of a component subject, or a component
	/// on a GameObject subject.
	/// </summary>
	public virtual bool IsSameSubject( object other )
	{
		object subject = GetSubject();
		if ( other == null || subject == null )
		{
			return false;
		}
		if ( ReferenceEquals( subject, other ) )
		{
			return true;
		}
		if ( subject is GameObject && other is Component )
		{
			return ReferenceEquals( subject, ((Component)other).gameObject );
		}
		if ( subject is Component && other is GameObject )
		{
			return ReferenceEquals( ((Component)subject).gameObject, other );
		}
		return false;
	}

	/// <summary>
	/// Starts from transition parameters (EZTransition).
	/// </summary>
	public abstract bool Start( GameObject sub, AnimParams parms );

	/// <summary>
	/// Writes the value for timeElapsed.
	/// </summary>
	protected abstract void DoAnim();

	/// <summary>
	/// Called at the end of each loop of a looping animation.
	/// </summary>
	protected virtual void LoopReset()
	{
	}

	/// <summary>
	/// Called when the delay is over, just before the first step; calls the start delegate.
	/// </summary>
	protected virtual void WaitDone()
	{
		if ( startDelegate != null )
		{
			startDelegate( this );
		}
	}

	/// <summary>
	/// Sets up the timing after the subclass has set duration, m_wait, interpolator and the
	/// delegates.
	/// </summary>
	protected void StartCommon()
	{
		if ( interpolator == null )
		{
			interpolator = linear;
		}
		interval = Mathf.Abs( duration );
		timeElapsed = 0f;
		direction = 1f;
		wait = m_wait;
		m_bWaiting = true;
		m_iRoundTrips = 0;
		running = true;
	}
	#endregion Subclass interface

	#region Ending
	/// <summary>
	/// Ends now: subclasses put the subject at the end value, then the animation leaves the
	/// animator and the completion delegate is called.
	/// </summary>
	public virtual void _end()
	{
		Finish( true );
	}

	/// <summary>
	/// Halts where it is, without the completion delegate.
	/// </summary>
	protected virtual void _stop()
	{
		Finish( false );
	}

	/// <summary>
	/// Halts where it is, without the completion delegate.
	/// </summary>
	public void _cancel()
	{
		Finish( false );
	}

	/// <summary>
	/// Ends now at the end value, with the completion delegate.
	/// </summary>
	public void End()
	{
		if ( running )
		{
			_end();
		}
	}

	/// <summary>
	/// Ends now at the end value, with the completion delegate.
	/// </summary>
	public void Stop()
	{
		End();
	}

	protected void Finish( bool bCallDelegate )
	{
		bool bWasRunning = running;
		running = false;
		m_bWaiting = false;
		if ( EZAnimator.HasInstance() )
		{
			EZAnimator.instance.RemoveAnimation( this );
		}
		if ( bWasRunning && bCallDelegate && completedDelegate != null )
		{
			CompletionDelegate del = completedDelegate;
			del( this );
		}
	}
	#endregion Ending

	#region Stepping
	/// <summary>
	/// Called by EZAnimator.AddAnimation: (re)starts the run from the delay.
	/// </summary>
	internal void OnAdded()
	{
		interval = Mathf.Abs( duration );
		if ( interpolator == null )
		{
			interpolator = linear;
		}
		m_bWaiting = true;
		m_iRoundTrips = 0;
		running = true;
	}

	/// <summary>
	/// Advances by fDelta seconds. Returns false once the animation is over.
	/// </summary>
	public bool Step( float fDelta )
	{
		if ( !running )
		{
			return false;
		}

		if ( m_bWaiting )
		{
			wait -= fDelta;
			if ( wait > 0f )
			{
				return true;
			}
			fDelta = -wait;
			wait = 0f;
			m_bWaiting = false;
			WaitDone();
			if ( !running )
			{
				return false;
			}
		}

		if ( interval <= 0f )
		{
			_end();
			return false;
		}

		timeElapsed += fDelta * direction;

		if ( direction > 0f && timeElapsed >= interval )
		{
			if ( pingPong )
			{
				// Turns back at the end of the forward pass.
				timeElapsed = Mathf.Max( 0f, interval - ( timeElapsed - interval ) );
				direction = -1f;
				DoAnim();
				return running;
			}

			if ( duration < 0f )
			{
				timeElapsed = interval;
				DoAnim();
				if ( !running )
				{
					return false;
				}
				LoopReset();
				RestartPass();
				return running;
			}

			timeElapsed = interval;
			DoAnim();
			if ( running )
			{
				_end();
			}
			return false;
		}

		if ( direction < 0f && timeElapsed <= 0f )
		{
			// A round trip is done and the subject is back at its start.
			timeElapsed = 0f;
			DoAnim();
			if ( !running )
			{
				return false;
			}
			m_iRoundTrips++;
			bool bEnds = pingPongAmount > 0 ? m_iRoundTrips >= pingPongAmount : ( pingPongAmount == 0 && duration >= 0f );
			if ( bEnds )
			{
				Finish( true );
				return false;
			}
			LoopReset();
			RestartPass();
			return running;
		}

		DoAnim();
		return running;
	}

	/// <summary>
	/// Starts the next loop, after repeatDelay if one is set.
	/// </summary>
	protected void RestartPass()
	{
		timeElapsed = 0f;
		direction = 1f;
		if ( repeatDelay > 0f )
		{
			wait = repeatDelay;
			m_bWaiting = true;
		}
	}
	#endregion Stepping

	#region Messages
	/// <summary>
	/// Sends a message to the subject's GameObject and its children.
	/// </summary>
	protected void BroadcastMessage( object subject, string sMessage )
	{
		GameObject go = null;
		if ( subject is GameObject )
		{
			go = (GameObject)subject;
		}
		else if ( subject is Component )
		{
			go = ((Component)subject).gameObject;
		}
		if ( go != null )
		{
			go.BroadcastMessage( sMessage, this, SendMessageOptions.DontRequireReceiver );
		}
	}
	#endregion Messages

	#region Easing
	public static Interpolator GetInterpolator( EASING_TYPE eType )
	{
		switch ( eType )
		{
			case EASING_TYPE.QuadraticIn: return quadraticIn;
			case EASING_TYPE.QuadraticOut: return quadraticOut;
			case EASING_TYPE.QuadraticInOut: return quadraticInOut;
			case EASING_TYPE.QuadraticOutIn: return quadraticOutIn;
			case EASING_TYPE.CubicIn: return cubicIn;
			case EASING_TYPE.CubicOut: return cubicOut;
			case EASING_TYPE.CubicInOut: return cubicInOut;
			case EASING_TYPE.QuarticOut: return quarticOut;
			case EASING_TYPE.CircularIn: return circIn;
			case EASING_TYPE.CircularOut: return circOut;
			case EASING_TYPE.CircularInOut: return circInOut;
			case EASING_TYPE.SinusoidalOut: return sinusOut;
			case EASING_TYPE.ExponentialIn: return expIn;
			case EASING_TYPE.ExponentialOut: return expOut;
			case EASING_TYPE.BackIn: return backIn;
			case EASING_TYPE.BackOut: return backOut;
			case EASING_TYPE.BounceIn: return bounceIn;
			case EASING_TYPE.BounceOut: return bounceOut;
			case EASING_TYPE.BounceInOut: return bounceInOut;
			case EASING_TYPE.Vanish: return vanish;
			case EASING_TYPE.QuadraticOutAndBack: return quadraticOutAndBack;
			default: return linear;
		}
	}

	public static float linear( float time, float start, float delta, float duration )
	{
		return start + delta * ( time / duration );
	}

	public static float quadraticIn( float time, float start, float delta, float duration )
	{
		float p = time / duration;
		return start + delta * p * p;
	}

	public static float quadraticOut( float time, float start, float delta, float duration )
	{
		float p = time / duration;
		return start + delta * p * ( 2f - p );
	}

	public static float quadraticInOut( float time, float start, float delta, float duration )
	{
		float p = time / duration * 2f;
		if ( p < 1f )
		{
			return start + delta * 0.5f * p * p;
		}
		p -= 1f;
		return start + delta * 0.5f * ( 1f + p * ( 2f - p ) );
	}

	public static float quadraticOutIn( float time, float start, float delta, float duration )
	{
		float half = duration * 0.5f;
		if ( time < half )
		{
			return quadraticOut( time, start, delta * 0.5f, half );
		}
		return quadraticIn( time - half, start + delta * 0.5f, delta * 0.5f, half );
	}

	public static float cubicIn( float time, float start, float delta, float duration )
	{
		float p = time / duration;
		return start + delta * p * p * p;
	}

	public static float cubicOut( float time, float start, float delta, float duration )
	{
		float p = time / duration - 1f;
		return start + delta * ( p * p * p + 1f );
	}

	public static float cubicInOut( float time, float start, float delta, float duration )
	{
		float p = time / duration * 2f;
		if ( p < 1f )
		{
			return start + delta * 0.5f * p * p * p;
		}
		p -= 2f;
		return start + delta * 0.5f * ( p * p * p + 2f );
	}

	public static float quarticOut( float time, float start, float delta, float duration )
	{
		float p = time / duration - 1f;
		return start - delta * ( p * p * p * p - 1f );
	}

	public static float expIn( float time, float start, float delta, float duration )
	{
		if ( time <= 0f )
		{
			return start;
		}
		return start + delta * Mathf.Pow( 2f, 10f * ( time / duration - 1f ) );
	}

	public static float expOut( float time, float start, float delta, float duration )
	{
		if ( time >= duration )
		{
			return start + delta;
		}
		return start + delta * ( 1f - Mathf.Pow( 2f, -10f * time / duration ) );
	}

	public static float circIn( float time, float start, float delta, float duration )
	{
		float p = time / duration;
		return start - delta * ( Mathf.Sqrt( Mathf.Max( 0f, 1f - p * p ) ) - 1f );
	}

	public static float circOut( float time, float start, float delta, float duration )
	{
		float p = time / duration - 1f;
		return start + delta * Mathf.Sqrt( Mathf.Max( 0f, 1f - p * p ) );
	}

	public static float circInOut( float time, float start, float delta, float duration )
	{
		float half = duration * 0.5f;
		if ( time < half )
		{
			return circIn( time, start, delta * 0.5f, half );
		}
		return circOut( time - half, start + delta * 0.5f, delta * 0.5f, half );
	}

	public static float sinusOut( float time, float start, float delta, float duration )
	{
		return start + delta * Mathf.Sin( time / duration * ( Mathf.PI * 0.5f ) );
	}

	/// <summary>
	/// Pulls back a little before moving to the end.
	/// </summary>
	public static float backIn( float time, float start, float delta, float duration )
	{
		const float s = 1.70158f;
		float p = time / duration;
		return start + delta * p * p * ( ( s + 1f ) * p - s );
	}

	/// <summary>
	/// Goes a little past the end and settles back.
	/// </summary>
	public static float backOut( float time, float start, float delta, float duration )
	{
		const float s = 1.70158f;
		float p = time / duration - 1f;
		return start + delta * ( p * p * ( ( s + 1f ) * p + s ) + 1f );
	}

	public static float bounceOut( float time, float start, float delta, float duration )
	{
		float p = time / duration;
		float v;
		if ( p < 1f / 2.75f )
		{
			v = 7.5625f * p * p;
		}
		else if ( p < 2f / 2.75f )
		{
			p -= 1.5f / 2.75f;
			v = 7.5625f * p * p + 0.75f;
		}
		else if ( p < 2.5f / 2.75f )
		{
			p -= 2.25f / 2.75f;
			v = 7.5625f * p * p + 0.9375f;
		}
		else
		{
			p -= 2.625f / 2.75f;
			v = 7.5625f * p * p + 0.984375f;
		}
		return start + delta * v;
	}

	public static float bounceIn( float time, float start, float delta, float duration )
	{
		return start + delta - bounceOut( duration - time, 0f, delta, duration );
	}

	public static float bounceInOut( float time, float start, float delta, float duration )
	{
		float half = duration * 0.5f;
		if ( time < half )
		{
			return bounceIn( time, start, delta * 0.5f, half );
		}
		return bounceOut( time - half, start + delta * 0.5f, delta * 0.5f, half );
	}

	/// <summary>
	/// No visible motion: the value is at the end from the first step.
	/// </summary>
	public static float vanish( float time, float start, float delta, float duration )
	{
		return start + delta;
	}

	/// <summary>
	/// Quadratic ease out that passes the end by a little and comes back to it.
	/// </summary>
	public static float quadraticOutAndBack( float time, float start, float delta, float duration )
	{
		float p = time / duration;
		float q = 1f - p;
		return start + delta * ( 1f - q * q * ( 1f - 2.5f * p ) );
	}
	#endregion Easing
}

using UnityEngine;

/// <summary>
/// Animates the Value of an IFloatValue (progress bars, camera zoom, counters) the way EZ GUI
/// animates positions: By adds to the value, To goes from the current value, FromTo from the
/// first value given.
/// </summary>
public class AnimateFloatValue : EZAnimation
{
	protected IFloatValue m_pSubject;
	protected float m_fStart;
	protected float m_fDelta;
	protected float m_fEnd;

	public AnimateFloatValue()
	{
		type = ANIM_TYPE.AnimateFloatValue;
	}

	public override void Clear()
	{
		base.Clear();
		m_pSubject = null;
	}

	public override object GetSubject()
	{
		return m_pSubject;
	}

	/// <summary>
	/// Equals(null) also catches a destroyed component behind the interface.
	/// </summary>
	protected bool HasSubject()
	{
		return m_pSubject != null && !m_pSubject.Equals( null );
	}

	public override void _end()
	{
		if ( HasSubject() )
		{
			m_pSubject.Value = m_fEnd;
		}
		base._end();
	}

	protected override void LoopReset()
	{
		if ( Mode == ANIM_MODE.By && restartOnRepeat == false )
		{
			m_fStart = m_fEnd;
			m_fEnd = m_fStart + m_fDelta;
		}
	}

	protected override void WaitDone()
	{
		base.WaitDone();
		if ( ( Mode == ANIM_MODE.By || Mode == ANIM_MODE.To ) && HasSubject() )
		{
			// Changes made during the delay are kept: the start is read again.
			m_fStart = m_pSubject.Value;
			m_fEnd = m_fStart + m_fDelta;
		}
	}

	protected override void DoAnim()
	{
		if ( !HasSubject() )
		{
			_stop();
			return;
		}
		m_pSubject.Value = interpolator( timeElapsed, m_fStart, m_fDelta, interval );
	}

	/// <summary>
	/// From transition parameters: the first IFloatValue on the object goes to floatVal.
	/// </summary>
	public override bool Start( GameObject sub, AnimParams parms )
	{
		if ( sub == null )
		{
			return false;
		}
		IFloatValue pValue = sub.GetComponent( typeof( IFloatValue ) ) as IFloatValue;
		if ( pValue == null )
		{
			return false;
		}
		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		Start( pValue, parms.mode == ANIM_MODE.By ? ANIM_MODE.By : ANIM_MODE.To, pValue.Value, parms.floatVal, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		return true;
	}

	public void Start( IFloatValue sub, ANIM_MODE mode, float fBegin, float fDest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		m_pSubject = sub;
		m_fStart = fBegin;
		m_mode = mode;
		m_fDelta = mode == ANIM_MODE.By ? fDest : fDest - fBegin;
		m_fEnd = m_fStart + m_fDelta;
		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();

		// One value animation per subject: a By one first ends so the deltas add up.
		EZAnimator.instance.Stop( m_pSubject, type, mode == ANIM_MODE.By );

		if ( mode == ANIM_MODE.FromTo && delay == 0f && HasSubject() )
		{
			m_pSubject.Value = m_fStart;
		}
		EZAnimator.instance.AddAnimation( this );
	}

	//****** STATIC INTERFACE ******//

	public static AnimateFloatValue Do( IFloatValue sub, ANIM_MODE mode, float fDest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate callback = null )
	{
		AnimateFloatValue a = (AnimateFloatValue)EZAnimator.instance.GetAnimation( ANIM_TYPE.AnimateFloatValue );
		a.Start( sub, mode, sub != null ? sub.Value : 0f, fDest, interp, dur, delay, startDel, callback );
		return a;
	}

	public static AnimateFloatValue Do( IFloatValue sub, ANIM_MODE mode, float fBegin, float fDest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate callback = null )
	{
		AnimateFloatValue a = (AnimateFloatValue)EZAnimator.instance.GetAnimation( ANIM_TYPE.AnimateFloatValue );
		a.Start( sub, mode, fBegin, fDest, interp, dur, delay, startDel, callback );
		return a;
	}
}

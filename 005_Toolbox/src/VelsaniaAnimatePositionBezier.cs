/*
 * Moves a GameObject's local position along a quadratic Bezier curve from a start point to an end
 * point, bent toward a control point. Start records the subject, start, delta and end, with By
 * treating dest as an offset and To and FromTo treating it as a target. It then places the control
 * point relative to the end and registers the animation with EZAnimator. After the delay, WaitDone
 * rebases on the current position. DoAnim eases a 0-to-1 parameter and evaluates the curve on each
 * axis, and _end snaps the subject to the end point.
 */
using UnityEngine;

/// <summary>
/// Animates the position of an object using a Quadratic Bezier Curve. There are various usecases when
/// you want the object to not move in a linear direction, which is when you use this.
/// </summary>
public class VelsaniaAnimatePositionBezier : EZAnimation
{	
	protected Vector3 m_vStart;
	protected Vector3 m_vDelta;
	protected Vector3 m_vEnd;
	
	//the control point is where the curve shapes towards. Similar to the tangent points in Unity Animation Curve UI.
	protected Vector3 m_vControl;
	
	protected GameObject m_pSubject;
	protected Transform m_tSubTrans;
	protected Vector3 m_vTemp;

	public VelsaniaAnimatePositionBezier()
	{
		type = ANIM_TYPE.TranslateBezier;
	}

	public override void Clear()
	{
		base.Clear();
		m_pSubject = null;
		m_tSubTrans = null;
	}

	public override object GetSubject()
	{
		return m_pSubject;
	}
	
	public override void _end()
	{
		if (m_tSubTrans != null)
		{	
			m_tSubTrans.localPosition = m_vEnd;
		}
		base._end();
	}
	
	protected override void LoopReset()
	{
		if (Mode == ANIM_MODE.By && restartOnRepeat == false)
		{
			// In By mode without restartOnRepeat each loop continues from the previous end: start
			// 0 with delta 2 runs 0 to 2, then 2 to 4.
			m_vStart = m_vEnd;
			m_vEnd = m_vStart + m_vDelta;
		}
	}
	
	protected override void WaitDone()
	{
		base.WaitDone();
		if (Mode == ANIM_MODE.By || Mode == ANIM_MODE.To)
		{
			if (m_tSubTrans != null)
			{	
				// After the delay, start is re-read from the current position so moves made while
				// waiting are kept; To keeps its end, By rebuilds it from the same delta.
				m_vStart = m_tSubTrans.localPosition;
				if (Mode == ANIM_MODE.To)
				{
					m_vDelta = m_vEnd - m_vStart;
				}
				else
				{
					m_vEnd = m_vStart + m_vDelta;
				}
			}
		}
	}
	
	protected override void DoAnim()
	{
		if (m_tSubTrans == null)
		{	
			_stop();
			return;
		}
		
		// The interpolator maps elapsed time to a curve parameter from 0 to 1 rather than to a
		// position, so the easing shapes the speed along the curve.
		float t = interpolator(timeElapsed, 0, 1f, interval);
		
		for (int i = 0; i < 3; ++i)
		{
			//Quadratic Bezier Curve 
			//Place = (1-t)*(1-t)*p0 + 2(1-t)t*p1 + t*t*P2
			m_vTemp[i] = m_vStart[i] + t * (2f * (1f - t) * (m_vControl[i] - m_vStart[i]) + t * (m_vEnd[i] - m_vStart[i]));
		}
		
		m_tSubTrans.localPosition = m_vTemp;
		return;
	}
	
	//****** STATIC INTERFACE ******//
	
	public static VelsaniaAnimatePositionBezier Do( GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Vector3 control, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		VelsaniaAnimatePositionBezier a = (VelsaniaAnimatePositionBezier)EZAnimator.instance.GetAnimation( ANIM_TYPE.TranslateBezier );
		a.Start( sub, mode, begin, dest, control, interp, dur, delay, startDel, del );
		
		return a;
	}
	
	public static VelsaniaAnimatePositionBezier Do( GameObject sub, ANIM_MODE mode, Vector3 dest, Vector3 control, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		VelsaniaAnimatePositionBezier a = (VelsaniaAnimatePositionBezier)EZAnimator.instance.GetAnimation( ANIM_TYPE.TranslateBezier );
		a.Start( sub, mode, dest, control, interp, dur, delay, startDel, del );
		
		return a;
	}

	public override bool Start( GameObject sub, AnimParams parms )
	{
		if (sub == null)
		{
			return false;
		}
		
		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;

		if (parms.mode == ANIM_MODE.FromTo)
		{
			// FromTo passes a zero control offset, which puts the control point on the end point,
			// so the path stays on the straight line between the two points. The other modes take
			// the control offset from vec2.
			Start(sub, parms.mode, parms.vec, parms.vec2, Vector3.zero, GetInterpolator(parms.easing), parms.duration,
					parms.delay, null, parms.transition.OnAnimEnd);
		}
		else
		{
			Start(sub, parms.mode, sub.transform.localPosition, parms.vec, parms.vec2,
					GetInterpolator(parms.easing), parms.duration, parms.delay, null, parms.transition.OnAnimEnd);
		}

		return true;
	}
	
	public void Start( GameObject sub, ANIM_MODE mode, Vector3 dest, Vector3 control, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		if (sub == null)
		{
			return;
		}
		
		// The begin point is the subject's current local position.
		Start( sub, mode, sub.transform.localPosition, dest, control, interp, dur, delay, startDel, del );
	}

	public void Start( GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Vector3 control, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )	
	{
		m_pSubject = sub;
		m_tSubTrans = m_pSubject.transform;

		m_vStart = begin;
		
		m_mode = mode;
		if (mode == ANIM_MODE.By)
		{
			m_vDelta = dest;
		}
		else
		{
			m_vDelta = dest - m_vStart;
		}
		
		m_vEnd = m_vStart + m_vDelta;
		
		SetControlPosition( control );
				
		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();
		EZAnimator.instance.Stop( m_pSubject, type, mode == ANIM_MODE.By );
		
		// FromTo with no delay places the subject at the start point at once, before the first
		// tick.
		if (mode == ANIM_MODE.FromTo && delay == 0.0f)
		{
			m_tSubTrans.localPosition = m_vStart;
		}
			
		EZAnimator.instance.AddAnimation( this );	
	}
	
	public void Start()
	{
		if (m_pSubject == null)
		{
			return;
		}
		
		direction = 1f;
		timeElapsed = 0.0f;
		wait = m_wait;
		
		// Replaying in By mode re-reads the current position, so each replay moves one more delta.
		if (m_mode == ANIM_MODE.By)
		{
			m_vStart = m_pSubject.transform.localPosition;
			m_vEnd = m_vStart + m_vDelta;
		}

		EZAnimator.instance.AddAnimation( this );
	}
	
	protected void SetControlPosition( Vector3 vPos )
	{
		// The offset is added to the end point, so m_vEnd must already be set when this is called.
		// For example, end (10,0,0) with offset (0,5,0) puts the control point at (10,5,0).
		m_vControl = m_vEnd + vPos;
	}
	
	public void SetAbsoluteControlPosition( Vector3 vPos )
	{
		// Takes the control point as a local-space position as given. Calling it after Start
		// replaces the end-relative point that Start set.
		m_vControl = vPos;
	}
}

/*
 * Resizes a sprite over time by interpolating the width and height of its size separately. Start
 * records begin, delta and end, stops an earlier animation of this type on the sprite, and adds
 * itself to EZAnimator. GetValue and SetValue are the only places the size is read or written, so
 * a subclass can animate another Vector2 of the sprite by overriding them.
 */
using UnityEngine;

/// <summary>
/// Animates the width and height of a sprite (SpriteRoot.SetSize), e.g. to grow a line.
/// By adds to the value, To goes from the current value, FromTo from the first value given.
/// </summary>
public class AnimateSize : EZAnimation
{
	protected SpriteRoot m_pSprite;
	protected Vector2 m_vStart;
	protected Vector2 m_vDelta;
	protected Vector2 m_vEnd;
	protected Vector2 m_vTemp;

	public AnimateSize()
	{
		type = ANIM_TYPE.AnimateSize;
	}

	public override void Clear()
	{
		base.Clear();
		m_pSprite = null;
	}

	public override object GetSubject()
	{
		return m_pSprite;
	}

	/// <summary>
	/// GetSize gives a Vector3; only x and y are animated. m_pSprite must already be set.
	/// </summary>
	protected virtual Vector2 GetValue()
	{
		Vector3 vSize = m_pSprite.GetSize();
		return new Vector2( vSize.x, vSize.y );
	}

	protected virtual void SetValue( Vector2 v )
	{
		m_pSprite.SetSize( v.x, v.y );
	}

	public override void _end()
	{
		// Writes the exact end size, whatever the last interpolated frame gave; skipped when the
		// sprite is gone.
		if ( m_pSprite != null )
		{
			SetValue( m_vEnd );
		}
		base._end();
	}

	protected override void LoopReset()
	{
		// By without restart carries on from the last end: start (10,10) with delta (5,0) ends at
		// (15,10), and the next loop runs from (15,10) to (20,10).
		if ( Mode == ANIM_MODE.By && restartOnRepeat == false )
		{
			m_vStart = m_vEnd;
			m_vEnd = m_vStart + m_vDelta;
		}
	}

	protected override void WaitDone()
	{
		base.WaitDone();
		if ( ( Mode == ANIM_MODE.By || Mode == ANIM_MODE.To ) && m_pSprite != null )
		{
			// After the delay the current size becomes the start. To keeps its end and recomputes
			// the delta: end (100,20) from a current (60,20) gives delta (40,0). By keeps its
			// delta and moves the end.
			m_vStart = GetValue();
			if ( Mode == ANIM_MODE.To )
				m_vDelta = m_vEnd - m_vStart;
			else
				m_vEnd = m_vStart + m_vDelta;
		}
	}

	protected override void DoAnim()
	{
		// A missing sprite stops the animation instead of being written to.
		if ( m_pSprite == null )
		{
			_stop();
			return;
		}
		// Each axis uses its own start and delta over the same elapsed time.
		m_vTemp.x = interpolator( timeElapsed, m_vStart.x, m_vDelta.x, interval );
		m_vTemp.y = interpolator( timeElapsed, m_vStart.y, m_vDelta.y, interval );
		SetValue( m_vTemp );
	}

	/// <summary>
	/// From transition parameters: the sprite on the object goes to vec (FromTo: vec to vec2).
	/// </summary>
	public override bool Start( GameObject sub, AnimParams parms )
	{
		if ( sub == null )
		{
			return false;
		}
		SpriteRoot pSprite = sub.GetComponent<SpriteRoot>();
		if ( pSprite == null )
		{
			return false;
		}
		pingPong = parms.pingPong;
		restartOnRepeat = parms.restartOnRepeat;
		repeatDelay = parms.repeatDelay;
		// Set before GetValue, which reads m_pSprite.
		m_pSprite = pSprite;
		// FromTo runs from vec to vec2. Other modes start at the current size and take vec as the
		// target, or as the amount added for By.
		Vector2 vBegin = parms.mode == ANIM_MODE.FromTo ? (Vector2)parms.vec : GetValue();
		Vector2 vDest = parms.mode == ANIM_MODE.FromTo ? (Vector2)parms.vec2 : (Vector2)parms.vec;
		Start( pSprite, parms.mode, vBegin, vDest, GetInterpolator( parms.easing ), parms.duration, parms.delay, null, parms.transition != null ? (CompletionDelegate)parms.transition.OnAnimEnd : null );
		return true;
	}

	public void Start( SpriteRoot sprite, ANIM_MODE mode, Vector2 vBegin, Vector2 vDest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del )
	{
		m_pSprite = sprite;
		m_vStart = vBegin;
		m_mode = mode;
		// For By, vDest is the amount to add: from (10,10), By (5,0) ends at (15,10). For To or
		// FromTo, a target of (30,10) gives delta (20,0).
		m_vDelta = mode == ANIM_MODE.By ? vDest : vDest - vBegin;
		m_vEnd = m_vStart + m_vDelta;
		m_vTemp = m_vStart;
		interpolator = interp;
		duration = dur;
		m_wait = delay;
		completedDelegate = del;
		startDelegate = startDel;
		StartCommon();

		if ( m_pSprite != null )
		{
			// One animation of this kind per sprite: a By one first ends so the deltas add up.
			EZAnimator.instance.Stop( m_pSprite, type, mode == ANIM_MODE.By );
		}

		// With no delay, FromTo shows its start size at once.
		if ( mode == ANIM_MODE.FromTo && delay == 0f && m_pSprite != null )
		{
			SetValue( m_vStart );
		}
		EZAnimator.instance.AddAnimation( this );
	}

	//****** STATIC INTERFACE ******//

	public static AnimateSize Do( SpriteRoot sprite, ANIM_MODE mode, Vector2 vDest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		AnimateSize a = (AnimateSize)EZAnimator.instance.GetAnimation( ANIM_TYPE.AnimateSize );
		// Set first because GetValue reads m_pSprite to take the current size as the start.
		a.m_pSprite = sprite;
		a.Start( sprite, mode, sprite != null ? a.GetValue() : Vector2.zero, vDest, interp, dur, delay, startDel, del );
		return a;
	}

	public static AnimateSize Do( SpriteRoot sprite, ANIM_MODE mode, Vector2 vBegin, Vector2 vDest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null )
	{
		AnimateSize a = (AnimateSize)EZAnimator.instance.GetAnimation( ANIM_TYPE.AnimateSize );
		a.Start( sprite, mode, vBegin, vDest, interp, dur, delay, startDel, del );
		return a;
	}
}

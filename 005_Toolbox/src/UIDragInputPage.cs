using UnityEngine;

/// <summary>
/// Reads a control's input as page gestures. Fed with each POINTER_INFO of the control, OnInput
/// tells what the touch means: a press (INPUT_VALID), a tap, a page step while dragging
/// vertically (PAGE_UP / PAGE_DOWN, one every m_fDistance pixels until Reset), or a quick swipe
/// at the release (DRAG_LEFT, DRAG_RIGHT, DRAG_UP, DRAG_DOWN: at least m_fDistance pixels within
/// m_fMaxTime seconds).
/// </summary>
public class UIDragInputPage
{
	public enum RESULT
	{
		/// <summary>
		/// Nothing to act on.
		/// </summary>
		NONE,

		/// <summary>
		/// The finger went down on the control.
		/// </summary>
		INPUT_VALID,

		/// <summary>
		/// The finger came up where it went down.
		/// </summary>
		TAP,

		DRAG_LEFT,
		DRAG_RIGHT,
		DRAG_UP,
		DRAG_DOWN,

		/// <summary>
		/// A drag went up by another page distance.
		/// </summary>
		PAGE_UP,

		/// <summary>
		/// A drag went down by another page distance.
		/// </summary>
		PAGE_DOWN
	}

	/// <summary>
	/// Screen distance, in pixels, of a page step or a swipe.
	/// </summary>
	protected float m_fDistance;

	/// <summary>
	/// Longest time, in seconds, a swipe may take.
	/// </summary>
	protected float m_fMaxTime;

	protected bool m_bPressed = false;
	protected Vector3 m_vPressPos;
	protected Vector3 m_vPagePos;
	protected float m_fPressTime;

	public UIDragInputPage( float fDistance, float fMaxTime )
	{
		m_fDistance = fDistance;
		m_fMaxTime = fMaxTime;
	}

	/// <summary>
	/// Forgets the touch: what is left of it gives nothing until the next press.
	/// </summary>
	public void Reset()
	{
		m_bPressed = false;
	}

	public RESULT OnInput( ref POINTER_INFO ptr )
	{
		switch ( ptr.evt )
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				m_bPressed = true;
				m_vPressPos = ptr.devicePos;
				m_vPagePos = ptr.devicePos;
				m_fPressTime = Time.realtimeSinceStartup;
				return RESULT.INPUT_VALID;

			case POINTER_INFO.INPUT_EVENT.DRAG:
			case POINTER_INFO.INPUT_EVENT.DRAG_MOVE:
			{
				if ( !m_bPressed )
				{
					return RESULT.NONE;
				}
				if ( ( ptr.devicePos - m_vPressPos ).magnitude >= m_fDistance )
				{
					// A touch that moved that far is no tap any more.
					ptr.isTap = false;
				}
				float fPageMove = ptr.devicePos.y - m_vPagePos.y;
				if ( Mathf.Abs( fPageMove ) >= m_fDistance )
				{
					m_vPagePos = ptr.devicePos;
					return fPageMove > 0f ? RESULT.PAGE_UP : RESULT.PAGE_DOWN;
				}
				return RESULT.NONE;
			}

			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			{
				if ( !m_bPressed )
				{
					return RESULT.NONE;
				}
				m_bPressed = false;
				Vector3 vMove = ptr.devicePos - m_vPressPos;
				if ( vMove.magnitude < m_fDistance )
				{
					return ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ? RESULT.TAP : RESULT.NONE;
				}
				if ( Time.realtimeSinceStartup - m_fPressTime > m_fMaxTime )
				{
					return RESULT.NONE;
				}
				if ( Mathf.Abs( vMove.x ) >= Mathf.Abs( vMove.y ) )
				{
					return vMove.x < 0f ? RESULT.DRAG_LEFT : RESULT.DRAG_RIGHT;
				}
				return vMove.y > 0f ? RESULT.DRAG_UP : RESULT.DRAG_DOWN;
			}
		}
		return RESULT.NONE;
	}
}

using UnityEngine;

/// <summary>
/// A button that gives feedback by itself: it shrinks a little while pressed and grows back when
/// released, and shows its default colour (SetDefaultColor) when enabled and a darker one when
/// disabled.
/// </summary>
public class UIAnimatedButton : UIButton
{
	/// <summary>
	/// Scale while pressed, relative to the start scale.
	/// </summary>
	public float m_fPressedScale = 0.9f;

	/// <summary>
	/// Seconds of the press and release animations.
	/// </summary>
	public float m_fAnimDuration = 0.1f;

	/// <summary>
	/// Share of the default colour shown while disabled.
	/// </summary>
	public float m_fDisabledTint = 0.5f;

	protected Vector3 m_vStartScale = Vector3.one;

	protected override void Awake()
	{
		base.Awake();
		m_vStartScale = transform.localScale;
		m_cDefaultColor = color;
	}

	public override void SetControlState( CONTROL_STATE s )
	{
		base.SetControlState( s );
		if ( s == CONTROL_STATE.DISABLED )
		{
			Color c = m_cDefaultColor * m_fDisabledTint;
			c.a = m_cDefaultColor.a;
			SetColor( c );
		}
		else
		{
			SetColor( m_cDefaultColor );
		}
	}

	public override void OnInput( ref POINTER_INFO ptr )
	{
		if ( TakesInput() )
		{
			switch ( ptr.evt )
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					AnimateScale.Do( gameObject, EZAnimation.ANIM_MODE.To, m_vStartScale * m_fPressedScale, EZAnimation.quadraticOut, m_fAnimDuration );
					break;
				case POINTER_INFO.INPUT_EVENT.TAP:
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
					AnimateScale.Do( gameObject, EZAnimation.ANIM_MODE.To, m_vStartScale, EZAnimation.backOut, m_fAnimDuration );
					break;
			}
		}
		base.OnInput( ref ptr );
	}
}

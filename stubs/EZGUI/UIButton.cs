// Stand-in for the EZ GUI asset (Above & Beyond Software): UIButton. It holds its control state,
// style and colours; a touch reaches it through OnInput (its input delegates are called), and at
// the event whenToInvoke (a tap) methodToInvoke is sent to scriptWithMethodToInvoke, as EZ GUI
// does. InvokeAction plays a whole tap (PRESS then TAP) on it.
using UnityEngine;

public class UIButton : AutoSpriteControlBase, IStyledSprite
{
	public enum CONTROL_STATE
	{
		NORMAL,
		ACTIVE,
		DISABLED,
		DISABLE = DISABLED
	}

	#region Fields
	/// <summary>
	/// Component whose GameObject is sent methodToInvoke when the button is tapped.
	/// </summary>
	public MonoBehaviour scriptWithMethodToInvoke;

	public string methodToInvoke = string.Empty;

	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;

	/// <summary>
	/// Sprites drawn over the button; they follow its colour.
	/// </summary>
	public SpriteRoot[] layers = new SpriteRoot[0];

	[SerializeField]
	protected string m_sStyleName;

	protected CONTROL_STATE m_eControlState = CONTROL_STATE.NORMAL;
	protected Color m_cDefaultColor = Color.white;
	#endregion Fields

	#region Life cycle
	public override void Start()
	{
		base.Start();
		m_cDefaultColor = color;
		SetControlState( m_bControlIsEnabled ? m_eControlState : CONTROL_STATE.DISABLED );
	}
	#endregion Life cycle

	#region State
	public CONTROL_STATE controlState
	{
		get { return m_eControlState; }
	}

	/// <summary>
	/// Shows a state; a DISABLED button takes no taps.
	/// </summary>
	public virtual void SetControlState( CONTROL_STATE s )
	{
		m_eControlState = s;
		SetState( (int)s );
		ApplyStyle();
	}

	/// <summary>
	/// Enables or disables the button, showing NORMAL or DISABLED.
	/// </summary>
	public virtual void SetControlEnabled( bool bEnabled )
	{
		m_bControlIsEnabled = bEnabled;
		SetControlState( bEnabled ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED );
	}

	public override bool controlIsEnabled
	{
		get { return m_bControlIsEnabled; }
		set { SetControlEnabled( value ); }
	}

	public override bool TakesInput()
	{
		return base.TakesInput() && m_eControlState != CONTROL_STATE.DISABLED;
	}
	#endregion State

	#region Colors
	public override void SetColor( Color c )
	{
		base.SetColor( c );
		for ( int i = 0; layers != null && i < layers.Length; i++ )
		{
			if ( layers[i] != null )
			{
				layers[i].SetColor( c );
			}
		}
	}

	/// <summary>
	/// The colour the button shows when nothing else tints it.
	/// </summary>
	public virtual void SetDefaultColor( Color c )
	{
		m_cDefaultColor = c;
		SetColor( c );
	}

	/// <summary>
	/// Colours the top edge with cTop and the bottom edge with cBottom.
	/// </summary>
	public void SetVerticalGradientColor( Color cTop, Color cBottom )
	{
		color = cTop;
		spriteMesh.UpdateColors( cTop, cBottom, cBottom, cTop );
	}

	/// <summary>
	/// Colours the left edge with cLeft and the right edge with cRight.
	/// </summary>
	public void SetHorizontalGradientColor( Color cLeft, Color cRight )
	{
		color = cLeft;
		spriteMesh.UpdateColors( cLeft, cLeft, cRight, cRight );
	}
	#endregion Colors

	#region Style
	public string GetStyleName()
	{
		return m_sStyleName;
	}

	public bool HasStyleName()
	{
		return !string.IsNullOrEmpty( m_sStyleName );
	}

	public void SetStyle( string sName )
	{
		m_sStyleName = sName;
		ApplyStyle();
	}

	/// <summary>
	/// Takes the style's colour and label offset for the current state.
	/// </summary>
	protected void ApplyStyle()
	{
		if ( !HasStyleName() || !SpriteStyleManager.HasInstance() )
		{
			return;
		}
		SpriteStyle pStyle = SpriteStyleManager.GetInstance().GetStyle( m_sStyleName );
		if ( pStyle == null )
		{
			return;
		}
		int iState = (int)m_eControlState;
		if ( pStyle.HasColor( iState ) )
		{
			SetColor( pStyle.GetColor( iState ) );
		}
		if ( pStyle.HasOffset( iState ) && spriteText != null )
		{
			spriteText.offset = pStyle.GetOffset( iState );
		}
	}
	#endregion Style

	#region Input
	/// <summary>
	/// Calls the input delegates, then at whenToInvoke sends methodToInvoke to
	/// scriptWithMethodToInvoke.
	/// </summary>
	public override void OnInput( ref POINTER_INFO ptr )
	{
		if ( !TakesInput() )
		{
			return;
		}
		switch ( ptr.evt )
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				SetState( (int)CONTROL_STATE.ACTIVE );
				break;
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				SetState( (int)m_eControlState );
				break;
		}

		base.OnInput( ref ptr );

		if ( ptr.evt == whenToInvoke && TakesInput() )
		{
			OnInvoke();
		}
	}

	/// <summary>
	/// Sends methodToInvoke to scriptWithMethodToInvoke.
	/// </summary>
	public void OnInvoke()
	{
		if ( scriptWithMethodToInvoke != null && !string.IsNullOrEmpty( methodToInvoke ) )
		{
			scriptWithMethodToInvoke.SendMessage( methodToInvoke, SendMessageOptions.DontRequireReceiver );
		}
	}

	/// <summary>
	/// Plays a tap on the button: PRESS then TAP go through OnInput, as a finger would send them.
	/// </summary>
	public void InvokeAction()
	{
		Vector3 vPos = GetTransform().position;
		if ( renderCamera != null )
		{
			vPos = renderCamera.WorldToScreenPoint( vPos );
		}
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.devicePos = vPos;
		ptr.origPos = vPos;
		ptr.inputDelta = Vector3.zero;
		ptr.isTap = true;
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		OnInput( ref ptr );
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		OnInput( ref ptr );
	}
	#endregion Input
}

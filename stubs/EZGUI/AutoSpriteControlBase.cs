// Stand-in for the EZ GUI asset (Above & Beyond Software): AutoSpriteControlBase, the base of the
// controls drawn as sprites (buttons, progress bars, sliders, text fields, the game's state
// sprites). A control holds its data, enabled state, state index, label and delegates; input
// reaches it through OnInput, which calls the input delegates as a touch does.
using UnityEngine;

/// <summary>
/// A control is touched through the box collider on its object.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class AutoSpriteControlBase : AutoSpriteBase, IControl, IUIObject, IEZControl
{
	#region Fields
	/// <summary>
	/// Label shown on the control.
	/// </summary>
	public SpriteText spriteText;

	/// <summary>
	/// When set, the control takes no input.
	/// </summary>
	public bool blockInput = false;

	/// <summary>
	/// True when the collider was set up on the object; otherwise UpdateCollider sizes it to the
	/// sprite.
	/// </summary>
	public bool customCollider = false;

	/// <summary>
	/// Text of the control when it has no label; Text keeps it and the label in step.
	/// </summary>
	public string text = string.Empty;

	protected object m_pData;
	protected bool m_bControlIsEnabled = true;

	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;
	#endregion Fields

	#region Data
	/// <summary>
	/// Any object the game attaches to the control; handlers read it from POINTER_INFO.targetObj.
	/// </summary>
	public virtual object Data
	{
		get { return m_pData; }
		set { m_pData = value; }
	}

	public virtual bool controlIsEnabled
	{
		get { return m_bControlIsEnabled; }
		set { m_bControlIsEnabled = value; }
	}
	#endregion Data

	#region Text
	/// <summary>
	/// The label's text; without a label the text is only kept.
	/// </summary>
	public virtual string Text
	{
		get
		{
			if ( spriteText != null )
			{
				return spriteText.Text;
			}
			return text;
		}
		set
		{
			text = value;
			if ( spriteText != null )
			{
				spriteText.Text = value;
			}
		}
	}
	#endregion Text


	#region Visibility
	/// <summary>
	/// A hidden control also stops taking input: its collider is off.
	/// </summary>
	public override void Hide( bool bHide )
	{
		base.Hide( bHide );
		if ( spriteText != null )
		{
			spriteText.Hide( bHide );
		}
		Collider c = GetComponent<Collider>();
		if ( c != null )
		{
			c.enabled = !bHide;
		}
	}

	public bool IsCustomCollider()
	{
		return customCollider;
	}

	/// <summary>
	/// Sizes a box collider to the sprite, unless the collider was set up by hand.
	/// </summary>
	public virtual void UpdateCollider()
	{
		if ( customCollider )
		{
			return;
		}
		BoxCollider pBox = GetComponent<Collider>() as BoxCollider;
		if ( pBox != null )
		{
			pBox.size = new Vector3( width, height, 0.001f );
		}
	}
	#endregion Visibility

	#region Delegates
	/// <summary>
	/// Replaces every input delegate by del (null removes them all).
	/// </summary>
	public void SetInputDelegate( EZInputDelegate del )
	{
		inputDelegate = del;
	}

	public void AddInputDelegate( EZInputDelegate del )
	{
		inputDelegate += del;
	}

	public void RemoveInputDelegate( EZInputDelegate del )
	{
		inputDelegate -= del;
	}

	public void AddValueChangedDelegate( EZValueChangedDelegate del )
	{
		changeDelegate += del;
	}

	public void RemoveValueChangedDelegate( EZValueChangedDelegate del )
	{
		changeDelegate -= del;
	}

	/// <summary>
	/// Calls the value changed delegates.
	/// </summary>
	protected void CallValueChanged()
	{
		if ( changeDelegate != null )
		{
			changeDelegate( this );
		}
	}
	#endregion Delegates

	#region Input
	/// <summary>
	/// True when the control takes input now: enabled, not blocked, not hidden and active.
	/// </summary>
	public virtual bool TakesInput()
	{
		return controlIsEnabled && !blockInput && !IsHidden() && gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Input of a touch on the control: the input delegates are called with it.
	/// </summary>
	public virtual void OnInput( ref POINTER_INFO ptr )
	{
		if ( !TakesInput() )
		{
			return;
		}
		if ( UIManager.Exists() )
		{
			UIManager.instance.OnPointerHitUI();
		}
		ptr.targetObj = this;
		if ( inputDelegate != null )
		{
			inputDelegate( ref ptr );
		}
	}

	#endregion Input
}

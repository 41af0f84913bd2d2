// Stand-in for the EZ GUI asset (Above & Beyond Software): UITextField, a field of text typed on
// the keyboard. A tap opens the game's keyboard (RenrenorKeyboardBase) on it; the keyboard's text
// comes back through SetInputText, which applies the length limit and the validation delegate,
// and Commit calls the commit delegates.
using UnityEngine;

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
	/// <summary>
	/// Checks text the user typed; returns the text to keep.
	/// </summary>
	public delegate string ValidationDelegate( UITextField field, string text, ref int insertPos );

	/// <summary>
	/// Longest text kept; 0 for no limit.
	/// </summary>
	public int maxLength = 0;

	public bool multiline = false;

	public bool password = false;

	protected ValidationDelegate m_delValidation;
	protected EZKeyboardCommitDelegate m_delCommit;

	#region Text
	public override string Text
	{
		get { return base.Text; }
		set
		{
			string sText = value ?? string.Empty;
			if ( maxLength > 0 && sText.Length > maxLength )
			{
				sText = sText.Substring( 0, maxLength );
			}
			bool bChanged = sText != base.Text;
			base.Text = sText;
			if ( bChanged )
			{
				CallValueChanged();
			}
		}
	}

	public string Content
	{
		get { return Text; }
	}

	/// <summary>
	/// Takes the keyboard's text through the length limit and the validation delegate.
	/// </summary>
	public string SetInputText( string inputText, ref int insertion )
	{
		string sText = inputText ?? string.Empty;
		if ( maxLength > 0 && sText.Length > maxLength )
		{
			sText = sText.Substring( 0, maxLength );
		}
		if ( m_delValidation != null )
		{
			sText = m_delValidation( this, sText, ref insertion );
		}
		insertion = Mathf.Clamp( insertion, 0, sText.Length );
		Text = sText;
		return Text;
	}

	/// <summary>
	/// Ends the editing and calls the commit delegates.
	/// </summary>
	public void Commit()
	{
		if ( m_delCommit != null )
		{
			m_delCommit( this );
		}
	}
	#endregion Text

	#region Delegates
	public void SetValidationDelegate( ValidationDelegate del )
	{
		m_delValidation = del;
	}

	public void AddCommitDelegate( EZKeyboardCommitDelegate del )
	{
		m_delCommit += del;
	}

	public void RemoveCommitDelegate( EZKeyboardCommitDelegate del )
	{
		m_delCommit -= del;
	}
	#endregion Delegates

	#region Input
	/// <summary>
	/// A tap opens the keyboard on the field.
	/// </summary>
	public override void OnInput( ref POINTER_INFO ptr )
	{
		if ( !TakesInput() )
		{
			return;
		}
		base.OnInput( ref ptr );
		if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			UIManager.instance.OpenKeyboard( this, Text, maxLength > 0 ? maxLength : -1, multiline, password );
		}
	}
	#endregion Input
}

/*
 * Reads an event trigger and its optional trigger and eval conditions from an XML node, then tests
 * incoming trigger events against them. SetXmlNode must run first. It enables the object only when
 * "trigger" names a defined EVENT member, and it keeps the eval value and eval condition only as a
 * pair. IsValidated stores the event in m_pEvent before IsValidatedTrigger reads its parameters. A
 * check whose condition is absent counts as passing.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Diagnostics;

[DebuggerDisplay("{DebuggerDisplay}")]
public class ActionMapActionXMLDataEvent : BaseXMLData
{
	protected RenrenorTriggerManager.EVENT m_eEventTrigger;
	protected string m_sTriggerValidation;

	protected string m_sEvalValue;
	protected string m_sEvalValidation;

	protected RenrenorTriggerEvent m_pEvent;

	protected bool m_bEnabled;

	public ActionMapActionXMLDataEvent()
	{
	}

	// --------------------------------------------------------------------------
	#region XML

	public override void SetXmlNode( XmlNode pNode )
	{
		base.SetXmlNode( pNode );

		// Reset first, so a null node or a rejected trigger leaves the object disabled.
		m_bEnabled = false;

		if ( pNode == null )
		{
			return;
		}

		string sValue = "";

		// Trigger
		sValue = GetStringAttribute( "trigger" );
		// Enum.IsDefined matches the string against member names case-sensitively, so a misspelled
		// or differently cased trigger disables the object, and IsValidated then returns false for
		// every event.
		if ( !string.IsNullOrEmpty( sValue ) && Enum.IsDefined( typeof( RenrenorTriggerManager.EVENT ), sValue ) )
		{
			m_bEnabled = true;
			m_eEventTrigger = UtilityScript.ConvertEnum< RenrenorTriggerManager.EVENT >( sValue );
		}
		else
		{
			m_bEnabled = false;
		}

		sValue = GetStringAttribute( "trigger_condition" );
		if ( string.IsNullOrEmpty( sValue ) )
		{
			m_sTriggerValidation = null;
		}
		else
		{
			m_sTriggerValidation = sValue;
		}

		// Eval
		sValue = GetStringAttribute( "eval_value" );
		if ( string.IsNullOrEmpty( sValue ) )
		{
			m_sEvalValue = null;
			m_sEvalValidation = null;
		}
		else
		{
			m_sEvalValue = sValue;

			// The condition is read only when a value exists. If the condition is missing, the
			// value is cleared as well, so HasEvalValidation stays false and the eval check
			// passes.
			sValue = GetStringAttribute( "eval_condition" );
			if ( string.IsNullOrEmpty( sValue ) )
			{
				m_sEvalValue = null;
				m_sEvalValidation = null;
			}
			else
			{
				m_sEvalValidation = sValue;
			}
		}
	}

	#endregion
	// --------------------------------------------------------------------------

	public RenrenorTriggerManager.EVENT GetEventTrigger()
	{
		return m_eEventTrigger;
	}

	public virtual bool IsValidated( RenrenorTriggerEvent pEvent )
	{
		bool bValid = false;
		// Kept in a field because IsValidatedTrigger reads the parameters from here. Calling
		// IsValidatedTrigger on its own uses whatever event was passed last.
		m_pEvent = pEvent;

		if ( m_bEnabled )
		{
			if ( IsValidatedTrigger() && IsValidatedEval() )
			{
				bValid = true;
			}
		}
		else
		{
			bValid = false;
		}

		return bValid;
	}

	public virtual bool IsValidatedTrigger()
	{
		bool bValid = true;

		// A missing condition passes, and so does a null event or a null parameter object.
		if ( string.IsNullOrEmpty( m_sTriggerValidation ) )
		{
		}
		else if ( m_pEvent != null )
		{
			object oValue = m_pEvent.GetParams();

			if ( oValue != null )
			{
				bValid = UtilityScript.IsValueInValidation( oValue, m_sTriggerValidation );
			}
		}

		return bValid;
	}

	/// <summary>
	/// Check eval except for trigger
	/// </summary>
	public virtual bool IsValidatedEval()
	{
		bool bValid = true;

		if ( !this.HasEvalValidation() )
		{
		}
		else
		{
			// The expression is evaluated again on every call, so the result can change between
			// events even when the trigger is the same.
			object oEval = RenrenorEval.Eval( m_sEvalValue, RenrenorEval.EVAL_OPTIONS.EMPTY_NULL );
			bValid = UtilityScript.IsValueInValidation( oEval, m_sEvalValidation );
		}

		return bValid;
	}

	public bool HasEvalValidation()
	{
		return ( m_sEvalValue != null && m_sEvalValidation != null );
	}

	public string DebuggerDisplay
	{
		get
		{
			if ( m_bEnabled )
			{
				string sText = string.Format( "Trigger = \"{0}\"", m_eEventTrigger.ToString() );
				if ( !string.IsNullOrEmpty( m_sTriggerValidation ) )
				{
					sText += ", TriggerValidation = " + m_sTriggerValidation;
				}

				if ( this.HasEvalValidation() )
				{
					sText += ", with Eval";
				}

				return sText;
			}

			return "Invalid Event";
		}
	}
}

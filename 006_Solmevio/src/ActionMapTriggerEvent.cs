/*
 * Adds command text to a trigger event. The command text is stored even when the trigger is
 * disabled.
 */
using UnityEngine;
using System;
using System.Xml;

public class ActionMapTriggerEvent : ActionMapActionXMLDataEvent
{
	protected string m_sCommand;

	public ActionMapTriggerEvent()
	{
	}

	// --------------------------------------------------------------------------
	#region XML

	public override void SetXmlNode( XmlNode pNode )
	{
		base.SetXmlNode( pNode );

		if ( pNode == null )
		{
			return;
		}

		m_sCommand = pNode.InnerText.Trim();
	}

	#endregion
	// --------------------------------------------------------------------------

	public string GetValue()
	{
		string sValue;
		
		// When the evaluation returns null, the result becomes "(null) " followed by the trigger
		// name, so the caller always receives a string.
		object oValue = RenrenorEval.Eval( m_sCommand, RenrenorEval.EVAL_OPTIONS.EMPTY_NULL );

		if ( oValue != null )
		{
			sValue = oValue.ToString();
		}
		else
		{
			sValue = "(null) " + m_eEventTrigger.ToString();
		}

		return sValue;
	}
}

/*
 * Holds a named attribute whose value comes from evaluating the node's trimmed inner text as a
 * command.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Diagnostics;

[DebuggerDisplay("{DebuggerDisplay}")]
public class ActionMapAttribute : BaseXMLData
{
	protected string m_sName;
	public string m_sCommand;

	public ActionMapAttribute()
	{
	}

	// --------------------------------------------------------------------------
	#region XML

	public override void SetXmlNode( XmlNode pNode )
	{
		base.SetXmlNode( pNode );

		if ( pNode != null )
		{
			m_sName = GetStringAttribute( "name" );
			m_sCommand = pNode.InnerText.Trim();
		}
	}

	#endregion
	// --------------------------------------------------------------------------

	public string GetName()
	{
		return m_sName;
	}
	/// <summary>
	/// The command is evaluated on every call rather than cached, so two calls can return different
	/// values.
	/// </summary>
	public object GetValue()
	{
		return RenrenorEval.Eval( m_sCommand, RenrenorEval.EVAL_OPTIONS.EMPTY_NULL );
	}

	public string DebuggerDisplay
	{
		get
		{
			return string.Format( "Name=\"{0}\", Command = \"{1}\"", m_sName, m_sCommand );
		}
	}
}

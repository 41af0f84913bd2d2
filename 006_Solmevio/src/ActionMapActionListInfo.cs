/*
 * Holds one ActionList element from the action map XML: its name and its Start, End and Cancel
 * child event lists. ActionMapActionListData subscribes to these lists and matches events against
 * them as a run moves from waiting to recording to ended. The lists stay null until SetXmlNode
 * receives a non-null node.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;

////////////////////////////////////////////////////////////////////////////////////////
[DebuggerDisplay( "{DebuggerDisplay}" )]
public class ActionMapActionListInfo : BaseXMLData
{
	protected string													m_sName				= null;
	protected List<ActionMapActionXMLDataEvent>							m_lEventStart		= null;
	protected List<ActionMapActionXMLDataEvent>							m_lEventEnd			= null;
	protected List<ActionMapActionXMLDataEvent>							m_lEventCancel		= null;

	////////////////////////////////////////////////////////////
	public ActionMapActionListInfo()
	{

	}

	////////////////////////////////////////////////////////////
	public override void SetXmlNode( XmlNode pNode )
	{
		base.SetXmlNode( pNode );
		if ( pNode == null )
			return;

		// This name links the definition to runtime data through
		// ActionMapSystem.GetActionListInfo, which returns the first match. Duplicate names
		// therefore shadow later definitions.
		m_sName				= GetStringAttribute( "name", null );
		m_lEventStart		= SelectNodesXMLData<ActionMapActionXMLDataEvent>( "Start" );
		m_lEventEnd			= SelectNodesXMLData<ActionMapActionXMLDataEvent>( "End" );
		m_lEventCancel		= SelectNodesXMLData<ActionMapActionXMLDataEvent>( "Cancel" );
	}

	public string GetName()
	{
		return m_sName;
	}
	public List<ActionMapActionXMLDataEvent> GetEventStart()
	{
		return m_lEventStart;
	}
	public List<ActionMapActionXMLDataEvent> GetEventEnd()
	{
		return m_lEventEnd;
	}
	public List<ActionMapActionXMLDataEvent> GetEventCancel()
	{
		return m_lEventCancel;
	}

	public string DebuggerDisplay
	{
		get
		{
			return
				string.Format( "Name = \"{0}\", Events: " +
				"Start x{1}, " +
				"End x{2}, " +
				"Cancel x{3}",
				m_sName,
				( m_lEventStart == null ? 0 : m_lEventStart.Count ),
				( m_lEventEnd == null ? 0 : m_lEventEnd.Count ),
				( m_lEventCancel == null ? 0 : m_lEventCancel.Count ) );
		}
	}
}

/*
 * A sync trigger definition that also reads include_running (default false). When set,
 * ActionMapSystem reports lists that are still recording, not only stored ones.
 */
using System.Xml;

////////////////////////////////////////////////////////////////////////////////////////
public class ActionMapActionSyncEvent : ActionMapActionXMLDataEvent
{
	protected bool m_bIncludeRunning = false;

	public ActionMapActionSyncEvent()
	{

	}
	public override void SetXmlNode( XmlNode pNode )
	{
		base.SetXmlNode( pNode );
		if ( pNode == null )
			return;

		m_bIncludeRunning	= GetBoolAttribute( "include_running", false );
	}

	public bool IsIncludeRunning()
	{
		return m_bIncludeRunning;
	}
}

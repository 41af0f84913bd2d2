/*
 * Collects hash tokens from a node's inner text and answers exact-match membership queries against
 * that list.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;

public class ActionMapIgnoreList : BaseXMLData
{
	protected string[] m_vIgnoreList;

	public ActionMapIgnoreList()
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

		string sValues = pNode.InnerText ;
		m_vIgnoreList = this.ParseList( sValues );
	}

	#endregion
	// --------------------------------------------------------------------------

	protected string[] ParseList( string sTexts )
	{
		List< string > aList = new List< string >();

		sTexts = sTexts.Trim();
		if ( !string.IsNullOrEmpty( sTexts ) )
		{
			// all i need is a regular expression that recognizes that this is a hex number
			string sPattern = "[a-f0-9]{8,99}";
			MatchCollection mc = Regex.Matches( sTexts, sPattern );
			if ( mc != null )
			{
				for ( int i = 0; i < mc.Count; ++i )
				{
					aList.Add( mc[i].Value );
				}
			}
		}

		return aList.ToArray();

	}

	public bool HasHash( string sHash )
	{
		bool bValid = false;

		if ( string.IsNullOrEmpty( sHash ) )
		{
		}
		else if ( m_vIgnoreList != null )
		{
			for ( int i = 0; i < m_vIgnoreList.Length; ++i )
			{
				// Ordinal comparison is case-sensitive, so a query with uppercase letters never
				// matches a stored token.
				if ( m_vIgnoreList[ i ] == sHash )
				{
					bValid = true;
					break;
				}
			}
		}
		return bValid;
	}
}

using System;
using System.Xml;
using System.Diagnostics;

/// <summary>
/// The debugger shows the name and index through the DebuggerDisplay property.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay}")]
public class ChatRoleInfo : BaseXMLData 
{
	// Public methods

	public ChatRoleInfo()
	{
	}

	/// <summary>
	/// The "name" attribute must be present, because the null default is trimmed and would throw.
	/// </summary>
	public override void SetXmlNode(XmlNode pNode)
	{
		base.SetXmlNode (pNode);
		
		// internal name of role
		m_sName = GetStringAttribute ("name", null).Trim ();

		// icon names
		m_vIconNames = GetStringArray ("IconName", null);

		// localization key of the name
		m_iLokakiName = GetInt("LokakiName", 0); 

		// Patent type name
		m_sPattentType = GetString("PattentType",  string.Empty).Trim ();

		// Patent level
		m_iPattentLevel = GetInt("PattentLevel",  0);
	}

	public string GetName()
	{
		return m_sName;
	}

	public string[] GetIconNames()
	{
		return m_vIconNames;
	}

	public int GetLokakiName()
	{
		return m_iLokakiName;
	}

	public string GetPattentType()
	{
		return m_sPattentType;
	}

	public int GetPattentLevel()
	{
		return m_iPattentLevel;
	}

	public void SetIndex(int iIndex)
	{
		m_iIndex = iIndex;
	}

	public int GetIndex()
	{
		return m_iIndex;
	}

	public string DebuggerDisplay {
		get {
			return string.Format ("Name = \"{0}\", Id = {1}", GetName (), GetIndex ());
		}
	}

	// Check if this info is Patent
	public bool IsPatent(string sPatentName)
	{
		bool bFlag = false;
		
		if (m_sPattentType.Contains (sPatentName)) {
			bFlag = true;
		}

		return bFlag;
	}

	// Cast info to index
	public static explicit operator int(ChatRoleInfo pRoleInfo)
	{
		if (pRoleInfo != null) {
			return pRoleInfo.GetIndex();
		}

		return 0;
	}

	// Protected methods and attributes

	// Name of role
	protected string m_sName;
	
	// icon name array
	protected string[] m_vIconNames;
	
	// localization key of the name
	protected int m_iLokakiName;
	
	// Patent type
	protected string m_sPattentType;

	// Patent level
	protected int m_iPattentLevel;

	// XML index
	protected int m_iIndex;
}

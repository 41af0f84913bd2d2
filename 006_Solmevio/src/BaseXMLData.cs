using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// Base of the data read from a game settings XML element. Get&lt;Type&gt;(name) reads the text
/// of the child element of that name, or else the attribute of that name;
/// Get&lt;Type&gt;Attribute(name) reads the attribute only. A value that is missing or not of the
/// type gives the default.
/// </summary>
public class BaseXMLData
{
	protected XmlNode m_pXmlNode;

	/// <summary>
	/// Keeps the element the data is read from; derived types read their fields after this.
	/// </summary>
	public virtual void SetXmlNode(XmlNode pNode)
	{
		m_pXmlNode = pNode;
	}

	#region Raw values

	/// <summary>
	/// The text of the child element sName, else the attribute sName, else null.
	/// </summary>
	protected string GetValue(string sName)
	{
		if (m_pXmlNode == null)
			return null;

		XmlElement pElement = m_pXmlNode[sName];
		if (pElement != null)
			return pElement.InnerText;
		return GetAttributeValue(sName);
	}

	protected string GetAttributeValue(string sName)
	{
		if (m_pXmlNode == null || m_pXmlNode.Attributes == null)
			return null;
		XmlAttribute pAttribute = m_pXmlNode.Attributes[sName];
		return pAttribute != null ? pAttribute.Value : null;
	}

	#endregion

	#region Typed values

	public string GetString(string sName, string sDefault = null)
	{
		return GetValue(sName) ?? sDefault;
	}

	public int GetInt(string sName, int iDefault = 0)
	{
		return ParseInt(GetValue(sName), iDefault);
	}

	public float GetFloat(string sName, float fDefault = 0f)
	{
		return ParseFloat(GetValue(sName), fDefault);
	}

	public bool GetBool(string sName, bool bDefault = false)
	{
		return ParseBool(GetValue(sName), bDefault);
	}

	public T GetEnum<T>(string sName, T eDefault = default(T)) where T : struct
	{
		T eValue;
		string sValue = GetValue(sName);
		if (sValue != null && Enum.TryParse<T>(sValue.Trim(), true, out eValue))
			return eValue;
		return eDefault;
	}

	/// <summary>
	/// The texts of every child element named sName; vDefault when there is none.
	/// </summary>
	public string[] GetStringArray(string sName, string[] vDefault = null)
	{
		if (m_pXmlNode == null)
			return vDefault;

		List<string> vValues = new List<string>();
		foreach (XmlNode pChild in m_pXmlNode.ChildNodes)
		{
			if (pChild.NodeType == XmlNodeType.Element && pChild.Name == sName)
				vValues.Add(pChild.InnerText);
		}
		return vValues.Count > 0 ? vValues.ToArray() : vDefault;
	}

	public string GetStringAttribute(string sName, string sDefault = null)
	{
		return GetAttributeValue(sName) ?? sDefault;
	}

	public int GetIntAttribute(string sName, int iDefault = 0)
	{
		return ParseInt(GetAttributeValue(sName), iDefault);
	}

	public bool GetBoolAttribute(string sName, bool bDefault = false)
	{
		return ParseBool(GetAttributeValue(sName), bDefault);
	}

	/// <summary>
	/// One T per child element named sName, in document order, each read from its element.
	/// </summary>
	public List<T> SelectNodesXMLData<T>(string sName) where T : BaseXMLData, new()
	{
		List<T> vResult = new List<T>();
		if (m_pXmlNode == null)
			return vResult;

		foreach (XmlNode pChild in m_pXmlNode.ChildNodes)
		{
			if (pChild.NodeType != XmlNodeType.Element || pChild.Name != sName)
				continue;
			T pData = new T();
			pData.SetXmlNode(pChild);
			vResult.Add(pData);
		}
		return vResult;
	}

	#endregion

	#region Parsing

	protected static int ParseInt(string sValue, int iDefault)
	{
		int iValue;
		if (sValue != null && int.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
			return iValue;
		return iDefault;
	}

	protected static float ParseFloat(string sValue, float fDefault)
	{
		float fValue;
		if (sValue != null && float.TryParse(sValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
			return fValue;
		return fDefault;
	}

	/// <summary>
	/// "true"/"false" (any case) or a number (non-zero is true).
	/// </summary>
	protected static bool ParseBool(string sValue, bool bDefault)
	{
		if (sValue == null)
			return bDefault;
		bool bValue;
		if (bool.TryParse(sValue.Trim(), out bValue))
			return bValue;
		int iValue;
		if (int.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
			return iValue != 0;
		return bDefault;
	}

	#endregion
}

/*
 * Reads one veteran quest definition from an XML element: its id, a Lokaki text id, a building
 * type name, a level and a count. ToStringDisplay fetches the text and fills its placeholders with
 * formatted values, optionally wrapped in colour markup, and the debugger view uses the uncoloured
 * form.
 */
using System;
using System.Diagnostics;
using System.Xml;

[DebuggerDisplay("{DebuggerDisplay}")]
public class VeteranQuestInfo : BaseXMLData
{
    protected string m_sName;
    protected int m_iId;
    protected int m_iLokakiId;
    protected string m_sType;
    protected int m_iLevel;
    protected int m_iCount;

    public override void SetXmlNode(XmlNode pNode)
    {
        base.SetXmlNode(pNode);

        if (pNode == null)
            return;

        // The element's tag name is kept as the quest name.
        m_sName = pNode.Name;
        m_iId = GetIntAttribute("id");
        m_iLokakiId = GetIntAttribute("lokaki");
        m_sType = GetStringAttribute("type");
        m_iLevel = GetIntAttribute("level");
        m_iCount = GetIntAttribute("count");
    }

    public string ToStringDisplay(bool bWithColor)
    {
        string pResult;
        var startColor = string.Empty;
        var endColor = string.Empty;

        // Without colour, both markers stay empty, so the values are inserted bare.
        if (bWithColor)
        {
            startColor = Defs.GUI_LIGHT_YELLOW_COLOR.ToString();
            endColor = "[#]";
        }

        // The count is widened to long to call ThousandFormat. Each Replace runs even when the
        // text lacks that placeholder, in which case it returns the text unchanged.
        pResult = Lokaki.GetText(m_iLokakiId).Replace("<Amount>", startColor + ((long)m_iCount).ThousandFormat() + endColor).Replace("<Level>", startColor + m_iLevel.ToLevelFormat() + endColor).Replace("<BuildingName>", startColor + UtilityScript.GetEnumLokakiText(GetBuildingType()) + endColor);              
        return pResult;
    }

    /// <summary>
    /// Gets the type of the building.
    /// </summary>
    /// <returns></returns>
    public BUILDING_TYPE GetBuildingType()
    {
        // Passes Undefined as the fallback value for the type string.
        return m_sType.ConvertEnum< BUILDING_TYPE >(BUILDING_TYPE.Undefined);
    }

    #region Debugger
    public string DebuggerDisplay
    {
        get
        {
            return ToStringDisplay(false);
        }
    }
    #endregion

    #region getters
    public int GetId()
    {
        return this.m_iId;
    }
    #endregion
}

using System.Diagnostics;
using System.Xml;

[DebuggerDisplay("{DebuggerDisplay}")]
public class VeteranInfo : BaseXMLDataReward
{
    /// <summary>
    /// Required recruits amoung of recruit for max reward
    /// </summary>
    protected int m_iRequiredRecruits;

    #region getters

    /// <summary>
    /// The base call runs first so m_pXmlNode is set before the RecruitsTrainned child is read from
    /// it.
    /// </summary>
    public override void SetXmlNode(XmlNode pNode)
    {
        base.SetXmlNode(pNode);

        if (pNode == null)
            return;

        XmlElement conditionNode = (XmlElement)m_pXmlNode["RecruitsTrainned"];

        // A missing element or attribute leaves the previous value, which starts at 0, while an
        // empty count string resets it to 0.
        if (conditionNode != null)
        {
            XmlAttribute countAttr = conditionNode.Attributes["count"];

            if (countAttr != null)
            {
                var countStr = countAttr.Value;

                if (string.IsNullOrEmpty(countStr))
                    m_iRequiredRecruits = 0;
                else
                    m_iRequiredRecruits = countStr.ToInt();
            }
        }

    }    
        
    /// <summary>
    /// Gets required recruits amoung of recruit for max reward
    /// </summary>
    /// <returns></returns>
    public int GetRequiredRecruits()
    {
        return m_iRequiredRecruits;
    }
    #endregion
}

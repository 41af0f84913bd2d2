using System.Collections.Generic;
using System.Xml;

/// <summary>
/// XML data of a level that gives rewards: its "level" attribute, and one Reward child element per
/// reward, whose attributes (name, amount, group, prob) LoginRewardInfo.SetAttributes reads.
/// </summary>
public class BaseXMLDataReward : BaseXMLData
{
	public int GetLevel()
	{
		return GetIntAttribute("level", 0);
	}

	/// <summary>
	/// The rewards, one per Reward child element, in document order.
	/// </summary>
	public LoginRewardInfo[] GetRewardAsLoginReward()
	{
		List<LoginRewardInfo> vRewards = new List<LoginRewardInfo>();
		if (m_pXmlNode == null)
			return vRewards.ToArray();

		foreach (XmlNode pChild in m_pXmlNode.ChildNodes)
		{
			if (pChild.NodeType != XmlNodeType.Element || pChild.Name != "Reward")
				continue;
			LoginRewardInfo pReward = new LoginRewardInfo();
			pReward.SetAttributes(pChild.Attributes);
			vRewards.Add(pReward);
		}
		return vRewards.ToArray();
	}
}

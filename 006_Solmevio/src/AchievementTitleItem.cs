using UnityEngine;

/// <summary>
/// The title row of a group in the achievements list: the group's icon and name, or the quests'
/// title in the quests view.
/// </summary>
public class AchievementTitleItem : MonoBehaviour
{
	[SerializeField]
	protected SpriteText m_labelTitle;

	[SerializeField]
	protected SimpleSprite m_spriteIcon;

	/// <summary>
	/// The Lokaki text of the quests' title.
	/// </summary>
	[SerializeField]
	protected int m_iQuestTitleText;

	public void SetGroup(AchievementDefs.GROUP_TYPE eGroup)
	{
		if (m_labelTitle != null)
		{
			m_labelTitle.Text = UtilityScript.GetEnumLokakiText(eGroup);
		}

		if (m_spriteIcon != null)
		{
			// A missing texture hides the icon rather than showing the last group's.
			Texture2D pIcon = Resources.Load(DorvenexUtility.GetAchievementIconPath(eGroup, true)) as Texture2D;
			m_spriteIcon.gameObject.SetActive(pIcon != null);
			if (pIcon != null)
			{
				m_spriteIcon.SetTexture(pIcon);
			}
		}
	}

	public void SetQuestTitle()
	{
		if (m_labelTitle != null)
		{
			m_labelTitle.Text = Lokaki.GetText(m_iQuestTitleText);
		}

		if (m_spriteIcon != null)
		{
			m_spriteIcon.gameObject.SetActive(false);
		}
	}
}

/*
 * Shows one quest record's display text and a completed marker that `SetCompleted` toggles, one
 * view per cloned quest row.
 */
using UnityEngine;

public class VeteranQuestInfoView : AutoReferenceMonoBehaviour
{
	[SerializeField]
	protected SpriteText m_labelDisplay;

	[SerializeField]
	protected UISimpleSprite m_spriteCompleted;

	protected VeteranQuestInfo m_pQuestInfo;

	public void SetQuestInfo(VeteranQuestInfo pQuestInfo)
	{
		m_pQuestInfo = pQuestInfo;
		if (m_labelDisplay != null)
		{
			m_labelDisplay.Text = pQuestInfo.ToStringDisplay(true);
		}
	}

	public void SetCompleted(bool bCompleted)
	{
		if (m_spriteCompleted != null)
		{
			m_spriteCompleted.gameObject.SetActive(bCompleted);
		}
	}
}

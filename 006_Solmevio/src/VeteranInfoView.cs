/*
 * Fills one rank row with a veteran level, the recruits it requires and its rewards. As a
 * container item it reports Upper alignment on every axis and a near-zero size.
 */
using UnityEngine;

public class VeteranInfoView : AutoReferenceMonoBehaviour, IContainerItem
{
	[SerializeField] protected SpriteText m_labelRanklevel;
	[SerializeField] protected SpriteText m_labelRequiredRecruits;
	[SerializeField] protected RewardInfoContainerView m_pRewardsView;
	
	protected VeteranInfo m_pVeteranInfo;
	
	public void SetVeteranInfo(VeteranInfo pInfo)
	{
		m_pVeteranInfo = pInfo;
		
		// A null info is still stored, but the labels and rewards keep whatever they showed
		// before.
		if (pInfo != null)
		{
			if (m_labelRanklevel != null)
			{
				// The "<Level>" placeholder in this text is replaced by the level with thousand
				// formatting.
				string sTextLevel = Lokaki.GetText(1772);
				sTextLevel = sTextLevel.Replace("<Level>", UtilityScript.ThousandFormat(pInfo.GetLevel(), false));
				m_labelRanklevel.Text = sTextLevel;
			}
			if (m_labelRequiredRecruits != null)
			{
				m_labelRequiredRecruits.Text = UtilityScript.ThousandFormat(pInfo.GetRequiredRecruits(), false);
			}
			if (m_pRewardsView != null)
			{
				m_pRewardsView.SetRewards(pInfo.GetRewardAsLoginReward());
			}
		}
	}
	
	public ContainerAlignment.Alignment_Type GetAlignment(int axis)
	{
		return ContainerAlignment.Alignment_Type.Upper;
	}
	
	public Vector3 GetSize()
	{
		return CommonDefs.Vector3AlmostZero;
	}
	
	GameObject IContainerItem.gameObject
	{
		get { return this.gameObject;} 
	}
}

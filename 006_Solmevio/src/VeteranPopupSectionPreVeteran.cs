/*
 * Pre-veteran tab: shows the rewards of the highest veteran level, filled once in Start, and hides
 * the search field and player list on focus.
 */
using UnityEngine;

public class VeteranPopupSectionPreVeteran : VeteranPopupSectionBase 
{

	[SerializeField] protected RewardInfoContainerView m_pVeteranReward = null;

	protected void Start() 
	{
		if( m_pVeteranReward != null )
		{
			VeteranInfo pVeteranInfo = GameDataReader.GetVeteranInfoMax();

			if( pVeteranInfo != null )
			{
				LoginRewardInfo[] pRewardArr = pVeteranInfo.GetRewardAsLoginReward();

				m_pVeteranReward.SetRewards( pRewardArr );
			}
		}
	}

	public override void OnFocus ()
	{
		base.OnFocus ();

		SetTextFieldVisible(false);

		SetScrollListVisible(false);
	}

}

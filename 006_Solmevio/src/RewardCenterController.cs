using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The rewards waiting for the player in the reward center: asks the server for them
/// (RequestPlayerPedingRewards, whose "result" is the array of entries RewardCenterItemData reads)
/// and collects them one by one (ProcessCollectReward).
/// </summary>
public class RewardCenterController
{
	protected List<RewardCenterItemData>	m_lRewards = new List<RewardCenterItemData>();

	#region Requests

	/// <summary>
	/// Asks for the waiting rewards; OnRewardCenterListStartRequest fires now and
	/// OnRewardCenterListReceive, with the list, when the answer comes.
	/// </summary>
	public void RequestRewardList()
	{
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnRewardCenterListStartRequest);
		WebServiceHandler.GetInstance().RequestPlayerPedingRewards(OnRewardListResponse);
	}

	protected void OnRewardListResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed != 0)
		{
			m_lRewards.Clear();

			ArrayList vEntries = resultJson != null ? resultJson.ToArray("result") : null;
			if (vEntries != null)
			{
				RewardCenterItemData[] vRewards = JsonObjectHelper.ParseJsonArray<RewardCenterItemData>(vEntries);
				if (vRewards != null)
				{
					m_lRewards.AddRange(vRewards);
				}
			}
		}

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnRewardCenterListReceive, (object)m_lRewards.ToArray());
	}

	/// <summary>
	/// Collects a reward; OnRewardCenterCollect fires with whether it passed and the reward id.
	/// </summary>
	public void RequestCollectReward(int iRewardId)
	{
		WebServiceHandler.GetInstance().ProcessCollectReward(iRewardId,
			delegate(int passed, string act, string result, JsonObjectHelper resultJson)
			{
				bool bSuccess = passed != 0;
				if (bSuccess)
				{
					m_lRewards.RemoveAll(delegate(RewardCenterItemData pData) { return pData.GetId() == iRewardId; });
				}
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnRewardCenterCollect, bSuccess, iRewardId);
			});
	}

	#endregion

	/// <summary>
	/// Whether a reward is waiting, as the last answer said.
	/// </summary>
	public bool HasReward()
	{
		return m_lRewards.Count > 0;
	}
}

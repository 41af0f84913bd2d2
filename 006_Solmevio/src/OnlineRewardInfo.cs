/// <summary>
/// One online reward of the OnlineRewardsConfig data: its level, the seconds the player must be
/// online for it ("time") and its Reward children
/// (&lt;OnlineReward level="0" time="600"&gt;&lt;Reward name="Cash" amount="5"/&gt;&lt;/OnlineReward&gt;).
/// </summary>
public class OnlineRewardInfo : BaseXMLDataReward
{
	/// <summary>
	/// The seconds online the reward needs.
	/// </summary>
	public float GetTime()
	{
		return GetFloat("time", 0f);
	}
}

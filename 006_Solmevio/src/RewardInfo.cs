/// <summary>
/// The reward an ad event gives: the reward's name and amount, as the ad system configuration
/// sets them.
/// </summary>
public class RewardInfo
{
	public string	Name	{ get; set; }
	public int		Value	{ get; set; }
}

using System;

/// <summary>
/// The popup that pays the free crystals of a rewarded ad: the shop opens it once the ad was
/// watched to the end; on opening it asks the server for the reward, which updates the balance.
/// </summary>
public class OfferFreeCrystals : DorvenexPopupBase
{
	public override void Open()
	{
		base.Open();
		WebServiceHandler.GetInstance().RequestRewardableAdsFreeCrystalReward();
	}

	/// <summary>
	/// The action runs once, after the popup has closed.
	/// </summary>
	public void SetCloseDelegate(Action delOnClose)
	{
		m_delAfterClose = delOnClose;
	}
}

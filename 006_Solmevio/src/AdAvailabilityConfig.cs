/// <summary>
/// Which ad networks RenrenorAds may use, set from the server as a number (RenrenorAds.SetAdconfig)
/// and also the type an IRenrenorAd reports. ForceShow lets any network serve interstitials; a
/// network value (2 and up) lets only that network serve, banners included.
/// </summary>
public enum AdAvailabilityConfig
{
	None = 0,
	ForceShow = 1,
	Chartboost = 2,
}

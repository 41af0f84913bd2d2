namespace Solmevio.AdSystem.FakeService
{
	/// <summary>
	/// The banner display of RenrenorFakeAds: the fake banner drawn across the bottom of the screen.
	/// </summary>
	public class RenrenorFakeBannersUI : RenrenorFakeBannerUI
	{
	}
}

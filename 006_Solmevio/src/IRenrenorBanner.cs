/*
 * Contract for a banner ad provider: initialize from config, preload per ad event with an
 * availability callback, show or hide, and report state and priority.
 */
using System;
using Solmevio.AdSystem.Config;

public interface IRenrenorBanner
{
	void InitializeBanner(AdSystemConfig pConfiguration);
	bool IsBannerInitialized();
	bool IsPlayingBanner();
	bool IsPreloadingBanner();

	bool AreBannersAvailable(AdEvent pAdEvent);
	void PreloadBanner(AdEvent pAdEvent, Action<bool,string> dOnAvailabilityResponse);
	void ShowBanner(AdEvent pAdEvent, Action<bool> OnAdFinished);

	void HideBanner();

	int Priority{ get; }
}

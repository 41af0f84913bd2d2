/*
 * Wraps Google Mobile Ads interstitials and banners behind IRenrenorAdvertisement and
 * IRenrenorBanner. Both sides share one AdNetworkConfig, stored by whichever initializer runs
 * first, and map an event's ZoneName to an ad unit id through its Zones table. Interstitials go
 * through preload, show and close. PreloadAd loads a fresh InterstitialAd, its load events answer
 * the stored callback once, and closing destroys it and reports FINISHED. Banners are created on
 * preload at the bottom of the screen, kept hidden until shown, and destroyed by HideBanner, on
 * close or on load failure. Only events without a Reward are served.
 */
using System;
using GoogleMobileAds.Api;
using Solmevio.AdSystem;
using Solmevio.AdSystem.Config;
using Solmevio.Utilities;
using UnityEngine;

public class TalmeBex : MonoBehaviour, IRenrenorAdvertisement, IRenrenorBanner
{
	private const string DEBUG_TITLE							= "[TalmeBex]: ";

	private const string ZONE_ID_KEY							= "AdmobNetwork";

	private AdNetworkConfig m_pAdNetworkConfig					= null;
	private InterstitialAd m_pInterstitialAd					= null;

	private Action<bool, string> m_dOnAvailabilityResponse		= null;
	private Action<RenrenorAdSystem.AdResult> m_dOnAdFinished		= null;

	private bool m_bIsPreloadingAd								= false;
	private bool m_bIsPlayingAd									= false;

	private BannerView m_pBannerView							= null;

	private Action<bool, string> m_dOnBannerAvailabilityResponse = null;

	private bool m_bIsPreloadingBanner				            = false;
	private bool m_bIsPlayingBanner									= false;

	private bool m_bIsBannerLoaded							= false;

	#region IRenrenorAdvertisement Implementation
	public void InitializeAd(AdSystemConfig pConfiguration)
	{
        AdNetworkConfig tConfig = null;

        // The config is taken only if InitializeBanner has not already stored one; either way both
        // interfaces end up reading the same config.
        if (!IsBannerInitialized() && pConfiguration != null && pConfiguration.AdNetworks.TryGetValue(ZONE_ID_KEY, out tConfig))
        {
            m_pAdNetworkConfig = tConfig;
        }
	}

	public bool IsAdInitialized()
	{
		return (m_pAdNetworkConfig != null);
	}

	public bool IsPlayingAd()
	{
		return m_bIsPlayingAd;
	}

	public bool IsPreloadingAd()
	{
		return m_bIsPreloadingAd;
	}

	/// <summary>
	/// Needs InitializeAd or InitializeBanner first, because Zones is read from the stored config.
	/// Rewarded events and unknown zones always return false.
	/// </summary>
	public bool AreAdsAvailable(AdEvent pAdEvent)
	{
		string sZoneID = string.Empty;

		if (m_pAdNetworkConfig.Zones.TryGetValue(pAdEvent.ZoneName, out sZoneID) && pAdEvent.Reward == null)
		{
			return (m_pInterstitialAd != null && m_pInterstitialAd.IsLoaded());
		}

		return false;
	}

	public void PreloadAd(AdEvent pAdEvent, Action<bool, string> dOnAvailabilityResponse)
	{
		string sZoneID = string.Empty;

		// The zone's value is the ad unit id given to InterstitialAd. An unknown zone answers
		// false immediately, with the zone name in the message.
		if (m_pAdNetworkConfig.Zones.TryGetValue(pAdEvent.ZoneName, out sZoneID))
		{
			m_bIsPreloadingAd = true;

			m_dOnAvailabilityResponse = dOnAvailabilityResponse;

			m_pInterstitialAd = new InterstitialAd(sZoneID);

			m_pInterstitialAd.AdClosed += OnInterstitialAdClosed;
			m_pInterstitialAd.AdFailedToLoad += OnInterstitialAdFailedToLoad;
			m_pInterstitialAd.AdLoaded += OnInterstitialAdLoaded;

			AdRequest tRequest = new AdRequest.Builder().Build();

			m_pInterstitialAd.LoadAd(tRequest);
		}
		else
		{
			// Error
			if (dOnAvailabilityResponse != null)
			{
				dOnAvailabilityResponse(false, "Zone [" + pAdEvent.ZoneName + "] not found!");
			}
		}
	}

	public void ShowAd(AdEvent pAdEvent, Action<RenrenorAdSystem.AdResult> dOnAdFinished)
	{
		// Only an instance that finished loading is shown. Otherwise UNAVAILABLE is returned at
		// once and m_dOnAdFinished is left unchanged.
		if (m_pInterstitialAd != null && m_pInterstitialAd.IsLoaded())
		{
			m_bIsPlayingAd = true;

			m_dOnAdFinished = dOnAdFinished;

			m_pInterstitialAd.Show();
		}
		else
		{
			// Non available
			if (dOnAdFinished != null)
			{
				dOnAdFinished(RenrenorAdSystem.AdResult.UNAVAILABLE);
			}
		}
	}
	#endregion

	#region IRenrenorAdvertisement Implementation
	public int Priority
	{
		get 
		{
			if (m_pAdNetworkConfig != null)
			{
				return m_pAdNetworkConfig.Priority;
			}

			return int.MaxValue;
		}
	}
	#endregion

	/// <summary>
	/// Answers with IsLoaded() rather than a fixed true, then clears the callback so it fires once.
	/// </summary>
	private void OnInterstitialAdLoaded(object sender, EventArgs e)
	{
		m_bIsPreloadingAd = false;

		if (m_dOnAvailabilityResponse != null)
		{
			m_dOnAvailabilityResponse(m_pInterstitialAd.IsLoaded(), string.Empty);
			m_dOnAvailabilityResponse = null;
		}
	}

	private void OnInterstitialAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
		// Dispose it
		m_bIsPreloadingAd = false;

		// The failed instance is unsubscribed and destroyed, so AreAdsAvailable and ShowAd see
		// null until the next PreloadAd.
		if (m_pInterstitialAd != null)
		{
			m_pInterstitialAd.AdClosed -= OnInterstitialAdClosed;
			m_pInterstitialAd.AdFailedToLoad -= OnInterstitialAdFailedToLoad;
			m_pInterstitialAd.AdLoaded -= OnInterstitialAdLoaded;
			m_pInterstitialAd.Destroy();
			m_pInterstitialAd = null;
		}

		if (m_dOnAvailabilityResponse != null)
		{
			// The instance has been destroyed and released, so no ad is loaded.
			m_dOnAvailabilityResponse(false, e.Message);
			m_dOnAvailabilityResponse = null;
		}
	}

	/// <summary>
	/// Closing is the only completion signal from this network, so any close reports FINISHED and
	/// no ABORTED result is ever produced here.
	/// </summary>
	private void OnInterstitialAdClosed(object sender, EventArgs e)
	{
		m_bIsPlayingAd = false;

		// Dispose it
		if (m_pInterstitialAd != null)
		{
			m_pInterstitialAd.AdClosed -= OnInterstitialAdClosed;
			m_pInterstitialAd.AdFailedToLoad -= OnInterstitialAdFailedToLoad;
			m_pInterstitialAd.AdLoaded -= OnInterstitialAdLoaded;
			m_pInterstitialAd.Destroy();
			m_pInterstitialAd = null;
		}

		// Rewarded user
		if (m_dOnAdFinished != null)
		{
			m_dOnAdFinished(RenrenorAdSystem.AdResult.FINISHED);

			m_dOnAdFinished = null;
		}
	}
	#region IRenrenorBanner
	/// <summary>
	/// Fills the config only if InitializeAd has not, which makes the two initializers
	/// interchangeable.
	/// </summary>
	public void InitializeBanner(AdSystemConfig pConfiguration)
	{
		if (m_pAdNetworkConfig == null)
		{
			AdNetworkConfig tConfig = null;
			
			if (pConfiguration != null && pConfiguration.AdNetworks.TryGetValue(ZONE_ID_KEY, out tConfig))
			{
				m_pAdNetworkConfig = tConfig;
			}
		}
	}

	public bool IsBannerInitialized()
	{
		return (m_pAdNetworkConfig != null);
	}

	public bool IsPlayingBanner()
	{
		return m_bIsPlayingBanner;
	}

	public bool IsPreloadingBanner()
	{
		return m_bIsPreloadingBanner;
	}

	/// <summary>
	/// Uses the same zone and reward rules as AreAdsAvailable, but availability comes from
	/// m_bIsBannerLoaded, which OnBannerLoaded sets.
	/// </summary>
	public bool AreBannersAvailable(AdEvent pAdEvent)
	{
		string sZoneID = string.Empty;

		if (m_pAdNetworkConfig.Zones.TryGetValue(pAdEvent.ZoneName, out sZoneID) && pAdEvent.Reward == null)
		{
			return (m_pBannerView != null && m_bIsBannerLoaded == true);
		}

		return false;
	}

	/// <summary>
	/// Needs only a view, not a finished load. If this runs before loading ends, m_bIsPlayingBanner
	/// stops OnBannerLoaded from hiding the banner.
	/// </summary>
	public void ShowBanner(AdEvent pAdEvent, Action<bool> dOnBannerShown)
	{
        if (m_pBannerView != null)
		{
			m_bIsBannerLoaded = false; // Reset to preload new banner next time

			m_bIsPlayingBanner = true;
			m_pBannerView.Show();
			
			if (dOnBannerShown != null)
			{
				dOnBannerShown(true);
			}
		}
		else
		{
            if (dOnBannerShown != null)
			{
				dOnBannerShown(false);
			}
        }
    }
    
    /// <summary>
    /// Destroys the view and releases the reference, so a new preload is needed before showing.
    /// </summary>
    public void HideBanner()
	{
        if (m_pBannerView != null)
		{
			m_pBannerView.AdLoaded -= OnBannerLoaded;
			m_pBannerView.AdFailedToLoad -= BannerFailedToLoad;
			m_pBannerView.AdClosed -= BannerClosed;

            m_pBannerView.Destroy();
            m_pBannerView = null;
		}

		// The playing flag is cleared even when no view exists, so a later load starts hidden.
		m_bIsPlayingBanner = false;
    }
    
    public void PreloadBanner(AdEvent pAdEvent, Action<bool, string> dOnBannerAvailabilityResponse)
	{
		string sZoneID = string.Empty;

		if (m_pAdNetworkConfig.Zones.TryGetValue(pAdEvent.ZoneName, out sZoneID))
		{
			m_bIsPreloadingBanner = true;

			m_dOnBannerAvailabilityResponse = dOnBannerAvailabilityResponse;

			// Any previous view is destroyed first, so at most one BannerView is alive. This also
			// resets m_bIsPlayingBanner, so the new banner loads hidden.
			HideBanner();

			m_pBannerView = new BannerView(sZoneID, AdSize.SmartBanner, AdPosition.Bottom);

			m_pBannerView.AdLoaded += OnBannerLoaded;
            m_pBannerView.AdFailedToLoad += BannerFailedToLoad;
            m_pBannerView.AdClosed += BannerClosed;

            AdRequest tRequest = new AdRequest.Builder().Build();
            
			m_pBannerView.LoadAd(tRequest);
        }
		else
		{
			// Error
			if (dOnBannerAvailabilityResponse != null)
			{
				dOnBannerAvailabilityResponse(false, "No banner available");
			}
		}
    }

	/// <summary>
	/// The banner response callback is cleared after one use so a later load on the same view
	/// does not answer an old request.
	/// </summary>
	private void OnBannerLoaded(object sender, EventArgs e)
	{
        m_bIsPreloadingBanner = false;
		m_bIsBannerLoaded = true;

		// Hide banner in case it has been called before load
		if (!m_bIsPlayingBanner)
		{
			m_pBannerView.Hide();
		}

        if (m_dOnBannerAvailabilityResponse != null)
		{
            m_dOnBannerAvailabilityResponse(m_bIsBannerLoaded, string.Empty);
            m_dOnBannerAvailabilityResponse = null;
        }
    }

    /// <summary>
    /// Failure destroys the view through HideBanner and answers the stored callback with false.
    /// </summary>
    private void BannerFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
        m_bIsPreloadingBanner = false;
		m_bIsBannerLoaded = false;

		HideBanner();
        
		if (m_dOnBannerAvailabilityResponse != null)
		{
            m_dOnBannerAvailabilityResponse(m_bIsBannerLoaded, "No banner available");
        }
    }

    /// <summary>
    /// A closed banner is destroyed like a hidden one, so showing it again requires another
    /// PreloadBanner.
    /// </summary>
    private void BannerClosed(object sender, EventArgs e)
	{
        HideBanner();
    }
    #endregion
}

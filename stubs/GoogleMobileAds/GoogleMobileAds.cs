// Stand-in for the Google Mobile Ads Unity plugin (`GoogleMobileAds.Api`: BannerView, InterstitialAd,
// AdRequest and its Builder, AdSize, AdFailedToLoadEventArgs). The ad network is not here: every
// load reports AdFailedToLoad ("No fill"), so no ad is ever shown.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	/// <summary>What an ad load is asked with.</summary>
	public class AdRequest
	{
		private AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	/// <summary>Size of a banner.</summary>
	public class AdSize
	{
		/// <summary>A banner as wide as the screen.</summary>
		public static readonly AdSize SmartBanner = new AdSize();

		private AdSize()
		{
		}
	}

	/// <summary>Why an ad did not load.</summary>
	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	/// <summary>A banner view; it never fills.</summary>
	public class BannerView
	{
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdClosed;

		private string m_sAdUnitId;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			m_sAdUnitId = adUnitId;
		}

		/// <summary>Asks for an ad: answered at once with AdFailedToLoad, no fill.</summary>
		public void LoadAd(AdRequest request)
		{
			Debug.Log("[GoogleMobileAds] banner " + m_sAdUnitId + ": no fill");
			if (AdFailedToLoad != null)
			{
				AdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
			}
		}

		public void Show()
		{
		}

		public void Hide()
		{
		}

		public void Destroy()
		{
			AdLoaded = null;
			AdFailedToLoad = null;
			AdClosed = null;
		}
	}

	/// <summary>An interstitial ad; it never fills.</summary>
	public class InterstitialAd
	{
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdClosed;

		private string m_sAdUnitId;

		public InterstitialAd(string adUnitId)
		{
			m_sAdUnitId = adUnitId;
		}

		/// <summary>Asks for an ad: answered at once with AdFailedToLoad, no fill.</summary>
		public void LoadAd(AdRequest request)
		{
			Debug.Log("[GoogleMobileAds] interstitial " + m_sAdUnitId + ": no fill");
			if (AdFailedToLoad != null)
			{
				AdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
			}
		}

		/// <summary>Never true: no ad is ever loaded.</summary>
		public bool IsLoaded()
		{
			return false;
		}

		public void Show()
		{
		}

		public void Destroy()
		{
			AdLoaded = null;
			AdFailedToLoad = null;
			AdClosed = null;
		}
	}
}

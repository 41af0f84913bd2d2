/*
 * Implements IRenrenorAdvertisement with no behaviour. It never reports being initialized,
 * available, playing or preloading. PreloadAd and ShowAd ignore their callbacks, so those
 * callbacks are never invoked.
 */
using System;
using Solmevio.AdSystem;
using Solmevio.AdSystem.Config;
using UnityEngine;

public class RenrenorAdRally : MonoBehaviour, IRenrenorAdvertisement
{
	private const string DEBUG_TITLE							= "[RenrenorAdRally]: ";

    private const string ZONE_ID_KEY							= "AdRallyNetwork";

	protected virtual void OnEnable()
	{
	}

	public void InitializeAd(AdSystemConfig pConfiguration)
	{
	}

	public bool IsAdInitialized()
	{
		return false;
	}

	public bool IsPlayingAd()
	{
		return false;
	}

	public bool AreAdsAvailable(AdEvent pAdEvent)
	{
		return false;
	}

	public bool IsPreloadingAd()
	{
		return false;
	}

	public void PreloadAd(AdEvent pAdEvent, Action<bool, string> pOnAvailabilityResponse)
	{

    }

	public void ShowAd(AdEvent pAdEvent, Action<RenrenorAdSystem.AdResult> OnAdFinished)
	{

    }

	#region IRenrenorAdvertisement Implementation
	/// <summary>
	/// The priority is int.MaxValue regardless of any configuration.
	/// </summary>
	public int Priority
	{
		get { return int.MaxValue; }
	}
	#endregion
}

/*
 * Adapts the Fyber SDK to IRenrenorAdvertisement. InitializeAd reads the "FyberNetwork" entry and
 * the Fyber settings, then starts the SDK. PreloadAd stores one availability callback and requests
 * a rewarded video or an interstitial, depending on whether the event carries a Reward. The SDK
 * callbacks subscribed in OnEnable keep the returned Ad and answer that callback once. ShowAd
 * starts the stored ad if its format matches the event, and OnAdFinished maps the SDK result onto
 * RenrenorAdSystem.AdResult. Each callback field holds a single pending request and is cleared
 * after use, so a second request replaces the first one's callback.
 */
using System;
using FyberPlugin;
using Solmevio.AdSystem;
using Solmevio.AdSystem.Config;
using Solmevio.Utilities;
using UnityEngine;

public class RenrenorFyber : MonoBehaviour, IRenrenorAdvertisement
{
	private const string DEBUG_TITLE							= "[RenrenorFyber]: ";

	private const string ZONE_ID_KEY							= "FyberNetwork";

	private const string APP_ID_KEY								= "app_id";
	private const string DEBUG_KEY								= "debug";
    private const string TIME_TO_PRELOAD_KEY					= "time_to_wait_preload";

    private bool m_bInitialized									= false;
	private bool m_bIsPlaying									= false;
	private bool m_bIsPreloading 								= false;

	private AdNetworkConfig m_pAdNetworkConfig					= null;

	private Action<bool, string> m_pOnAvailabilityResponse		= null;
	private Action<RenrenorAdSystem.AdResult> m_pOnAdFinished		= null;

	private Ad m_pVideoAd										= null;
    
    private float m_fTimeToWaitPreload                          = 10.0f;

	/// <summary>
	/// Subscriptions follow the component's enable state, and OnDisable removes the same handlers,
	/// so a disabled component receives no SDK events.
	/// </summary>
	protected virtual void OnEnable()
	{
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;

		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdNotAvailable += OnAdNotAvailable;
		FyberCallback.RequestFail += OnRequestFail;
		FyberCallback.AdFinished += OnAdFinished;
	}

	protected virtual void OnDisable()
	{
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;

		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdNotAvailable -= OnAdNotAvailable;
		FyberCallback.RequestFail -= OnRequestFail;
		FyberCallback.AdFinished -= OnAdFinished;
	}

	private string GetConfigValue(string sKey)
	{
		return RenrenorConfigReader.GetValue("Fyber", sKey);
	}

	// For asynchronous errors. Typically when calling Start, the plugin will try to connect to the Fyber backend, if the internet
	// connection is not available, the CallbackReceiverFailed gameobject will send the error message to this callback.
	private void OnNativeExceptionReceivedFromSDK(string sMessage)
	{
		// A native error resets all state and fails whatever request is pending. A preload gets
		// false with the prefixed message, and a playing ad gets UNAVAILABLE.
		m_pVideoAd = null;
		m_bIsPlaying = false;
		m_bIsPreloading = false;

		sMessage = DEBUG_TITLE + sMessage;

		if (m_pOnAvailabilityResponse != null)
		{
			m_pOnAvailabilityResponse(false, sMessage);
			m_pOnAvailabilityResponse = null;
		}

		if (m_pOnAdFinished != null)
		{
			m_pOnAdFinished(RenrenorAdSystem.AdResult.UNAVAILABLE);
			m_pOnAdFinished = null;
		}
	}

	/// <summary>
	/// Only a non-null Ad is kept. The callback is cleared in both branches so it fires at most
	/// once per preload.
	/// </summary>
	private void OnAdAvailable(Ad pAd)
	{
		m_bIsPreloading = false;

		if (pAd != null)
		{
			m_pVideoAd = pAd;

			if (m_pOnAvailabilityResponse != null)
			{
				m_pOnAvailabilityResponse(true, string.Empty);
			}
		}
		else
		{
			if (m_pOnAvailabilityResponse != null)
			{
				m_pOnAvailabilityResponse(false, "Video was null!");
			}
		}
		
		m_pOnAvailabilityResponse = null;
	}

	private void OnAdNotAvailable(AdFormat eAdFormat)
	{
		m_bIsPreloading = false;

		if (m_pOnAvailabilityResponse != null)
		{
			m_pOnAvailabilityResponse(false, "Not available!");
		}

		m_pOnAvailabilityResponse = null;
	}

	private void OnAdFinished(AdResult pAdResult)
	{
		// m_pVideoAd is read here, so ShowAd must have stored an ad before this event. The ad is
		// dropped afterwards, so each ad must be preloaded again before the next show.
		AdFormat eAdFormat = m_pVideoAd.AdFormat;

		m_pVideoAd = null;
		m_bIsPlaying = false;

		if (pAdResult != null)
		{
			// Rewarded video can be aborted
			if (eAdFormat == AdFormat.REWARDED_VIDEO)
			{
				// For example, a rewarded video closed with "CLOSE_ABORTED" yields ABORTED. Any
				// other message leaves the callback set, and the fallback below then reports
				// UNAVAILABLE.
				if (pAdResult.Message == "CLOSE_FINISHED")
				{
					if (m_pOnAdFinished != null)
					{
						m_pOnAdFinished(RenrenorAdSystem.AdResult.FINISHED);

						m_pOnAdFinished = null;
					}
				}
				else if (pAdResult.Message == "CLOSE_ABORTED")
				{
					if (m_pOnAdFinished != null)
					{
						m_pOnAdFinished(RenrenorAdSystem.AdResult.ABORTED);

						m_pOnAdFinished = null;
					}
				}
            }
			else if (eAdFormat == AdFormat.INTERSTITIAL)
			{
				if (m_pOnAdFinished != null)
				{
					m_pOnAdFinished(RenrenorAdSystem.AdResult.FINISHED);

					m_pOnAdFinished = null;
				}
			}
		}

		// This fallback covers a null result, an unmatched message or another format, so a
		// still-pending caller receives UNAVAILABLE.
		if (m_pOnAdFinished != null)
		{
			m_pOnAdFinished(RenrenorAdSystem.AdResult.UNAVAILABLE);

			m_pOnAdFinished = null;
        }
    }
            
	private void OnRequestFail(RequestError pError)
	{
		m_bIsPreloading = false;

		if (m_pOnAvailabilityResponse != null)
		{
			m_pOnAvailabilityResponse(false, pError.ToString());
		}

		m_pOnAvailabilityResponse = null;
	}
	#region IRenrenorAdvertisement Implementation
	public void InitializeAd(AdSystemConfig pConfiguration)
	{
		AdNetworkConfig pConfig = null;

		// Without a "FyberNetwork" entry nothing is started and IsAdInitialized stays false.
		if (pConfiguration != null && pConfiguration.AdNetworks.TryGetValue(ZONE_ID_KEY, out pConfig))
		{
			m_pAdNetworkConfig = pConfig;

			// Get app ID from configuration
			string sAppId = RenrenorConfigReader.GetValue("Fyber", APP_ID_KEY);
			
			// Start fyber settings
			Settings pSettings = Fyber.With(sAppId).Start();
			
			// Debug logging is changed only when the setting parses as a bool. The preload wait
			// read next becomes 0 if its value does not parse, because TryParse writes 0 on
			// failure, replacing the 10-second default.
			bool bDebugMode; 

			// Get debug mode from configuration
			if (bool.TryParse(RenrenorConfigReader.GetValue("Fyber", DEBUG_KEY), out bDebugMode))
			{
				// Enable or disable debug mode
				FyberLogger.EnableLogging(bDebugMode);
			}

            // Get time to preload from configuration
            float.TryParse(RenrenorConfigReader.GetValue("Fyber", TIME_TO_PRELOAD_KEY), out m_fTimeToWaitPreload);
			
			if (pSettings != null)
			{
				m_bInitialized = true;
			}
		}
	}

	public bool IsAdInitialized()
	{
		return m_bInitialized;
	}

	/// <summary>
	/// The event's Reward decides the required format: rewarded video when non-null, interstitial
	/// otherwise. An ad preloaded for one kind is therefore not offered for the other.
	/// </summary>
	public bool AreAdsAvailable(AdEvent pAdEvent)
	{
		bool bIsAvailable = false;
		
		if (m_pVideoAd != null)
		{
			if (pAdEvent.Reward != null)
			{
				bIsAvailable = m_pVideoAd.AdFormat == AdFormat.REWARDED_VIDEO;
			}
			else
			{
				bIsAvailable = m_pVideoAd.AdFormat == AdFormat.INTERSTITIAL;
			}
		}

		return bIsAvailable;
	}
	
	public void ShowAd(AdEvent pAdEvent, Action<RenrenorAdSystem.AdResult> OnAdFinished)
	{
		bool bCanStart = false;

		if (m_pVideoAd != null)
		{
			if (pAdEvent.Reward != null)
			{
				if (m_pVideoAd.AdFormat == AdFormat.REWARDED_VIDEO)
				{
					m_pOnAdFinished = OnAdFinished;
					m_bIsPlaying = true;

					m_pVideoAd.Start();
					bCanStart = true;
				}
			}
			else
			{
				if (m_pVideoAd.AdFormat == AdFormat.INTERSTITIAL)
				{
					m_pOnAdFinished = OnAdFinished;
					m_bIsPlaying = true;
					
					m_pVideoAd.Start();
					bCanStart = true;
				}
			}

			// A stored ad of the wrong format is discarded, so the next request must preload
			// again.
			if (!bCanStart)
			{
				m_pVideoAd = null;
				m_bIsPlaying = false;
			}
		}

		// Failure is reported at once through the passed delegate, not through m_pOnAdFinished.
		if (OnAdFinished != null && !bCanStart)
		{
			OnAdFinished(RenrenorAdSystem.AdResult.UNAVAILABLE);
		}
	}
    
    public bool IsPlayingAd()
	{
		return m_bIsPlaying;
	}

	public bool IsPreloadingAd()
	{
		return m_bIsPreloading;
	}

	/// <summary>
	/// The preloading flag is cleared again by OnAdAvailable, OnAdNotAvailable, OnRequestFail or a
	/// native error.
	/// </summary>
	public void PreloadAd(AdEvent pAdEvent, Action<bool, string> pOnAvailabilityResponse)
	{
		m_pOnAvailabilityResponse = pOnAvailabilityResponse;

		if (pAdEvent.Reward != null)
		{
			RewardedVideoRequester.Create().NotifyUserOnCompletion(false).Request();
		}
		else
		{
			InterstitialRequester.Create().Request();
		}

		m_bIsPreloading = true;
	}

	/// <summary>
	/// Priority comes from the network config once InitializeAd has stored it, and is int.MaxValue
	/// before that.
	/// </summary>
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
}

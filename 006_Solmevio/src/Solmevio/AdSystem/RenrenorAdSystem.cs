/*
 * Routes named ad and banner events to provider components found under this object. Initialize
 * must run first: it stores the AdSystemConfig, gathers and initialises providers through
 * UpdateExistingServices, and records the startup time. Every entry point resolves the event name
 * through the config's AdEvents. CanShowEvent applies that event's startup cooldown, display
 * cooldown and request limit. ShowAd and ShowBanner take the first provider, in ascending Priority
 * order, that reports availability. Outcomes reach callers through callbacks. A display that was
 * not UNAVAILABLE, or a banner actually shown, calls UpdateAdsDisplayedTime on the event.
 */
using Solmevio.AdSystem.Config;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The RenrenorAdSystem is meant to provide Ads for specific events with the solutions that were added in the editor Window.
///
/// Internally it consolidates every IRenrenorAdvertisement/IRenrenorBanner that are attached to its game object and can show an Ad for a specific event.
/// </summary>
namespace Solmevio.AdSystem
{
    /// <summary>
    /// Collects every IRenrenorAdvertisement and IRenrenorBanner component on this object and its children,
    /// keeps them sorted by ascending Priority, and routes each named AdEvent to the first provider
    /// that can serve it.
    /// </summary>
    public class RenrenorAdSystem : MonoBehaviour
    {

        /// <summary>
        /// Kept sorted by ascending Priority, so index 0 is tried first by ShowAd and PreloadAd.
        /// </summary>
        protected List<IRenrenorAdvertisement> m_lAdSystems;
        /// <summary>
        /// Sorted the same way as the ad list; ShowBanner and PreloadBanner walk it front to back.
        /// </summary>
        protected List<IRenrenorBanner> m_lBannerSystems;

        /// <summary>
        /// Null until Initialize succeeds; most methods rely on ValidateRenrenorAdSystem or
        /// IsInitialized before touching it.
        /// </summary>
        protected AdSystemConfig m_pConfiguration;

        private static string DEBUG_TITLE = "[RenrenorAdSystem]: ";
        public bool IsInitialized { get; set; }
        /// <summary>
        /// Value of Time.realtimeSinceStartup, which ignores timeScale, handed to
        /// AdEvent.IsInStartupAdCooldown.
        /// </summary>
        protected float m_fTimeAdSystemWasInitialized;

        public float AdConversionRate
        {
            get
            {
                if (m_pConfiguration != null)
                {
                    return m_pConfiguration.AdConversionRate;
                }
                // Fallback used before any configuration has been supplied.
                return 30.0f;
            }
        }

        public void Initialize(AdSystemConfig pConfiguration)
        {
            // Initialize runs once; repeated calls log and return without rescanning providers.
            if (IsInitialized)
            {
                Debug.Log( DEBUG_TITLE + "Already Initialized the RenrenorAdSystem. If you want to reinitialize the implementations see RenrenorAdSystem::InitializeImplementations.");
                return;
            }
            
            if (pConfiguration == null)
            {
                Debug.Log( DEBUG_TITLE + "AdSystemConfig cannot be null!");
                return;
            }

            // Fresh lists are created here, so UpdateExistingServices must not run before
            // Initialize.
            m_lAdSystems = new List<IRenrenorAdvertisement>();
            m_lBannerSystems = new List<IRenrenorBanner>();
            m_pConfiguration = pConfiguration;
            UpdateExistingServices(true);
            
            // Set only after providers are gathered, so validation fails during the scan itself.
            IsInitialized = true;
            ResetTimeAdSystemWasInitialized();
        }

        /// <summary>
        /// Re-sends the stored configuration to every known provider without rescanning the
        /// hierarchy.
        /// </summary>
        public void ReinitializeImplementations()
        {
            if (!IsInitialized)
            {
                Debug.Log( DEBUG_TITLE + "Trying to reinitialize the implementations without initializing the RenrenorAdSystem.");
                return;
            }

            // reinitialize all implementations
            if (m_lAdSystems != null)
            {
                foreach (IRenrenorAdvertisement pAd in m_lAdSystems)
                    pAd.InitializeAd(m_pConfiguration);
            }

            // reinitialize all implementations
            if (m_lBannerSystems != null)
            {
                foreach (IRenrenorBanner pBanner in m_lBannerSystems)
                    pBanner.InitializeBanner(m_pConfiguration);
            }
        }

        /// <summary>
        /// Negative when the first priority is lower, giving ascending order: priorities 1 and 3
        /// give -2, so the priority-1 provider sorts ahead.
        /// </summary>
        protected int IRenrenorAdvertisementComparer(IRenrenorAdvertisement pFirst, IRenrenorAdvertisement pSecond)
        {
            return (pFirst.Priority - pSecond.Priority);
        }

        protected int IRenrenorBannerComparer(IRenrenorBanner pFirst, IRenrenorBanner pSecond)
        {
            return (pFirst.Priority - pSecond.Priority);
        }

        /// <summary>
        /// With bShouldReplace false, providers already listed keep their place and are not
        /// reinitialised; only newly found ones are added and initialised.
        /// </summary>
        public void UpdateExistingServices(bool bShouldReplace)
        {
            if (bShouldReplace)
            {
                m_lAdSystems.Clear();
                m_lBannerSystems.Clear();
            }

            // GetComponentsInChildren searches this object and its children; by default, inactive
            // children are not included.
            IRenrenorAdvertisement[] lAdvertisements = ConvertToArray<IRenrenorAdvertisement>(GetComponentsInChildren(typeof(IRenrenorAdvertisement)));
            if (lAdvertisements != null)
            {
                foreach (IRenrenorAdvertisement pAdvertisement in lAdvertisements)
                {
                    // Prevents a provider already listed from being initialised twice when
                    // rescanning without replacement.
                    if (!m_lAdSystems.Contains(pAdvertisement))
                    {
                        m_lAdSystems.Add(pAdvertisement);
                        pAdvertisement.InitializeAd(m_pConfiguration);
                    }
                }

                // Re-sorting after additions keeps newcomers in priority order relative to
                // existing entries.
                m_lAdSystems.Sort(IRenrenorAdvertisementComparer);
            }

            IRenrenorBanner[] lBanners = ConvertToArray<IRenrenorBanner>(GetComponentsInChildren(typeof(IRenrenorBanner)));
            if (lBanners != null)
            {
                foreach (IRenrenorBanner pBanner in lBanners)
                {
                    if (!m_lBannerSystems.Contains(pBanner))
                    {
                        m_lBannerSystems.Add(pBanner);
                        pBanner.InitializeBanner(m_pConfiguration);
                    }
                }

                m_lBannerSystems.Sort(IRenrenorBannerComparer);
            }
        }

        /// <summary>
        /// True as soon as any initialised provider has content for the event. False for unmapped
        /// names or before validation passes.
        /// </summary>
        public bool AreAdsAvailable(string sAdEventName = "Interstitial")
        {
            if (ValidateRenrenorAdSystem())
            {
                AdEvent pEvent;

                if (m_lAdSystems != null && m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
                {
                    for (int i = 0; i < m_lAdSystems.Count; i++)
                    {
                        IRenrenorAdvertisement pRenrenorAd = m_lAdSystems[i];
                        if (pRenrenorAd.IsAdInitialized() && pRenrenorAd.AreAdsAvailable(pEvent))
                            return true;
                    }
                }
            }

            return false;
        }

        public bool AreBannersAvailable(string sAdEventName = "Banner")
        {
            if (ValidateRenrenorAdSystem())
            {
                AdEvent pEvent;

                // Banner queries still go through ValidateRenrenorAdSystem, which needs at least
                // one ad provider. A setup with only banner providers therefore reports no
                // banners.
                if (m_lBannerSystems != null && m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
                {
                    for (int i = 0; i < m_lBannerSystems.Count; i++)
                    {
                        IRenrenorBanner pRenrenorBanner = m_lBannerSystems[i];
                        if (pRenrenorBanner.IsBannerInitialized() && pRenrenorBanner.AreBannersAvailable(pEvent))
                            return true;
                    }
                }
            }

            return false;
        }

        public bool CanShowEvent(string sAdEventName)
        {
            if (ValidateRenrenorAdSystem())
            {
                AdEvent pEvent;

                if (!m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
                {
                    Debug.Log( DEBUG_TITLE + "Trying to show ad without a mapped AdEvent.");
                    return false;
                }

                // All three gates must be clear. An event still inside its startup cooldown is
                // refused even when its regular cooldown and request limit allow it.
                return !pEvent.IsInStartupAdCooldown(m_fTimeAdSystemWasInitialized) && !pEvent.IsInAdCooldown() && !pEvent.ExceededAdRequestLimit();
            }

            return false;
        }

        public bool CanShowEvent(string sAdEventName, params string[] lPlayerTags)
        {
            if (CanShowEvent(sAdEventName))
            {
                // The indexer cannot miss here because CanShowEvent has just found the key.
                AdEvent pEvent = m_pConfiguration.AdEvents[sAdEventName];

                // An event with no tags accepts any player. With tags {"vip"}, players tagged
                // {"new","vip"} pass and players tagged {"new"} fail.
                if (pEvent.PlayerTags.Length > 0)
                    return lPlayerTags.Any(s => pEvent.PlayerTags.Contains(s));

                return true;
            }

            return false;
        }

        public bool ShowAd(string sAdEventName = "Interstitial", System.Action<AdResult> OnAdFinished = null)
        {
            // Only one ad plays at a time; a request during playback reports UNAVAILABLE at once.
            if (IsPlayingAd())
            {
                if (OnAdFinished != null)
                    OnAdFinished(AdResult.UNAVAILABLE);
                
                return false;
            }
            
            AdEvent pEvent;
            // Unlike other entry points this does not call ValidateRenrenorAdSystem first, so before
            // Initialize m_pConfiguration is null and is treated like an unmapped event.
            if (m_pConfiguration == null || !m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
            {
                Debug.LogWarning( DEBUG_TITLE + "Trying to show ad without a mapped AdEvent.");

                if (OnAdFinished != null)
                    OnAdFinished(AdResult.UNAVAILABLE);

                return false;
            }

            // This loop consults only AreAdsAvailable. Cooldowns and request limits apply only
            // when the caller checked CanShowEvent beforehand.
            for (int i = 0; i < m_lAdSystems.Count; i++)
            {
                IRenrenorAdvertisement pRenrenorAd = m_lAdSystems[i];
                if (pRenrenorAd.AreAdsAvailable(pEvent))
                {
                    // Game audio is muted during the ad. The old volume is restored inside the
                    // provider's callback, after the caller's callback runs.
                    float fVolumeCache = AudioListener.volume;
                    AudioListener.volume = 0.0f;

                    pRenrenorAd.ShowAd(pEvent, (AdResult eAdResult)=> 
                    {
                        // FINISHED and ABORTED both count as a display and update the event's
                        // timing.
                        if (eAdResult != AdResult.UNAVAILABLE) 
                        {
                            Debug.Log(DEBUG_TITLE + "Showed ad from service [" + pRenrenorAd.GetType().ToString() + "]");
                            pEvent.UpdateAdsDisplayedTime();
                        }

                        if (OnAdFinished != null) 
                        {
                            OnAdFinished(eAdResult);
                        }

                        AudioListener.volume = fVolumeCache;
                    });
                    
                    // True means a provider accepted the request; the actual result arrives later
                    // through OnAdFinished.
                    return true;
                }
            }

            // Reached when no provider has content, so the callback still fires exactly once.
            if (OnAdFinished != null)
                OnAdFinished(AdResult.UNAVAILABLE);

            return false;
        }

        /// <summary>
        /// Only events with a Reward are attempted. The same RewardInfo is passed to the callback
        /// whatever the result; non-rewardable events get UNAVAILABLE and null.
        /// </summary>
        public bool ShowRewardAd(string sAdEventName, System.Action<AdResult, RewardInfo> OnRewardAdFinished)
        {
            RewardInfo pRewardInfo;
            if (IsEventRewardable(sAdEventName, out pRewardInfo))
            {
                return ShowAd(sAdEventName, (eAdResult) =>
                {
                    if (OnRewardAdFinished != null)
                        OnRewardAdFinished(eAdResult, pRewardInfo);
                });
            }

            if (OnRewardAdFinished != null)
                OnRewardAdFinished(AdResult.UNAVAILABLE, null);

            return false;
        }

        /// <summary>
        /// The callback can fire once per eligible provider, or never. With two providers, where A
        /// already has content and B is idle and empty, the caller gets (true, "") from A and later
        /// B's preload result. If every provider is busy or uninitialised, the callback never
        /// fires.
        /// </summary>
        public void PreloadAd(string sAdEventName = "Interstitial", System.Action<bool, string> OnAdAvailabilityResponse = null)
        {
            if (!CanShowEvent(sAdEventName))
            {
                Debug.LogWarning( DEBUG_TITLE + "Ad event cannot be shown!");
                
                if (OnAdAvailabilityResponse != null)
                    OnAdAvailabilityResponse(false, "Unavailable");
                
                return;
            }
            
            AdEvent pEvent;
            if (!m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
            {
                Debug.LogWarning( DEBUG_TITLE + "Trying to show ad without a mapped AdEvent.");
                
                if (OnAdAvailabilityResponse != null)
                    OnAdAvailabilityResponse(false, "Unavailable");
                
                return;
            }

            for (int i = 0; i < m_lAdSystems.Count; i++)
            {
                IRenrenorAdvertisement pRenrenorAd = m_lAdSystems[i];
                string sServiceName = pRenrenorAd.GetType().ToString();

                // Providers that are uninitialised, already preloading or playing are skipped, not
                // queued.
                if (!pRenrenorAd.IsAdInitialized() || pRenrenorAd.IsPreloadingAd() || pRenrenorAd.IsPlayingAd())
                    continue;

                if (!pRenrenorAd.AreAdsAvailable(pEvent))
                {
                    // A provider may signal that it cannot preload by throwing
                    // NotSupportedException. That is logged and the loop moves on; only exceptions
                    // thrown synchronously by PreloadAd are caught.
                    try
                    {
                        pRenrenorAd.PreloadAd(pEvent, (bool available, string error) =>
                        {
                            if (!string.IsNullOrEmpty(error))
                            {
                                Debug.LogWarning(DEBUG_TITLE + "The service [" + sServiceName + "] had error [" + error + "]");
                            }

                            if (OnAdAvailabilityResponse != null)
                                OnAdAvailabilityResponse(available, error);
                        });
                    }
                    catch (System.NotSupportedException e)
                    {
                        Debug.LogWarning( DEBUG_TITLE + "The service [" + sServiceName + "] you are using doesn't support ad preloading and had the following message: " + e.Message);
                    }
                }
                else
                {
                    if (OnAdAvailabilityResponse != null)
                        OnAdAvailabilityResponse(true, string.Empty);
                }
            }
        }

        /// <summary>
        /// Banner counterpart of PreloadAd, with the same per-provider callback behaviour: zero,
        /// one or several responses.
        /// </summary>
        public void PreloadBanner(string sAdEventName = "Banner", System.Action<bool, string> dOnBannerAvailability = null)
        {
            if (!CanShowEvent(sAdEventName))
            {
                Debug.LogWarning( DEBUG_TITLE + "Ad event cannot be shown!");

                if (dOnBannerAvailability != null)
                    dOnBannerAvailability(false, "Unavailable");

                return;
            }
            
            AdEvent pEvent;
            if (!m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
            {
                if (dOnBannerAvailability != null)
                    dOnBannerAvailability(false, "Unavailable");

                return;
            }

            for (int i = 0; i < m_lBannerSystems.Count; i++)
            {
                IRenrenorBanner pRenrenorBanner = m_lBannerSystems[i];
                string sServiceName = pRenrenorBanner.GetType().ToString();

                if (!pRenrenorBanner.IsBannerInitialized() || pRenrenorBanner.IsPreloadingBanner() || pRenrenorBanner.IsPlayingBanner())
                    continue;

                if (!pRenrenorBanner.AreBannersAvailable(pEvent))
                {
                    try
                    {
                        pRenrenorBanner.PreloadBanner(pEvent, (bool available, string error) =>
                        {
                            if (!string.IsNullOrEmpty(error))
                            {
                                Debug.Log(DEBUG_TITLE + "The service [" + sServiceName + "] had error [" + error + "]");
                            }

                            if (dOnBannerAvailability != null)
                                dOnBannerAvailability(available, error);
                        });
                    }
                    catch (System.NotSupportedException e)
                    {
                        Debug.Log(DEBUG_TITLE + "The service [" + sServiceName + "] you are using doesn't support banner preloading and had the following message: " + e.Message);
                    }
                }
                else
                {
                    if (dOnBannerAvailability != null)
                        dOnBannerAvailability(true, string.Empty);
                }
            }
        }

        public bool ShowBanner(string sAdEventName = "Banner", System.Action<bool> dOnBannerShown = null)
        {
            // A banner is refused while a full ad plays or another banner is already up, so at
            // most one banner shows at a time.
            if (!CanShowEvent(sAdEventName) || IsPlayingAd() || IsShowingBanner()) {
                if (dOnBannerShown != null)
                    dOnBannerShown(false);

                return false;
            }

            AdEvent pEvent;
            if (!m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent)) {
                if ( dOnBannerShown != null )
                    dOnBannerShown(false);
                
                return false;
            }

            for (int i = 0; i < m_lBannerSystems.Count; i++)
            {
                IRenrenorBanner pRenrenorBanner = m_lBannerSystems[i];
                if (pRenrenorBanner.AreBannersAvailable(pEvent))
                {
                    // The callback runs when the provider reports back; the event's timing is
                    // updated only when the banner was really shown.
                    pRenrenorBanner.ShowBanner(pEvent, (bool bShown) =>
                    {
                        if (bShown)
                        {
                            Debug.Log(DEBUG_TITLE + "Showed banner from service [" + pRenrenorBanner.GetType().ToString() + "]");
                            pEvent.UpdateAdsDisplayedTime();
                        }

                        if (dOnBannerShown != null)
                            dOnBannerShown(bShown);
                    });

                    // True means a provider accepted the request; whether it appeared arrives
                    // through dOnBannerShown.
                    return true;
                }
            }

            if (dOnBannerShown != null)
                dOnBannerShown(false);

            return false;
        }

        /// <summary>
        /// Hides only the first playing banner found in priority order. True means a banner was
        /// found and asked to hide.
        /// </summary>
        public bool HideBanner()
        {
            if (ValidateRenrenorAdSystem())
            {
                if (m_lBannerSystems != null)
                {
                    for (int i = 0; i < m_lBannerSystems.Count; i++)
                    {
                        IRenrenorBanner pRenrenorBanner = m_lBannerSystems[i];
                        if (pRenrenorBanner.IsPlayingBanner())
                        {
                            pRenrenorBanner.HideBanner();
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports true if any banner provider says it is playing; false whenever validation fails.
        /// </summary>
        public bool IsShowingBanner()
        {
            if (ValidateRenrenorAdSystem())
            {
                if (m_lBannerSystems != null)
                {
                    for (int i = 0; i < m_lBannerSystems.Count; i++)
                    {
                        IRenrenorBanner pRenrenorBanner = m_lBannerSystems[i];
                        if (pRenrenorBanner.IsPlayingBanner())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Copies a non-generic list into a typed array, casting each element to T. An empty list
        /// gives an empty array.
        /// </summary>
        protected static T[] ConvertToArray<T>(IList list)
        {
            T[] result = new T[list.Count];
            list.CopyTo(result, 0);
            return result;
        }
        
        /// <summary>
        /// Returns null before validation passes or for an unmapped event name.
        /// </summary>
        public string[] GetSegmentsFromEvent(string sAdEventName)
        {
            if (ValidateRenrenorAdSystem())
            {
                AdEvent pEvent;
                if (m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
                {
                    return pEvent.Segments;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Checks only IsInitialized, not the provider list. pRewardInfo ends up null, and the
        /// result false, when the event is missing or has no Reward.
        /// </summary>
        public bool IsEventRewardable(string sAdEventName, out RewardInfo pRewardInfo)
        {
            pRewardInfo = null;
            if (IsInitialized)
            {
                AdEvent pEvent;
                if (m_pConfiguration.AdEvents.TryGetValue(sAdEventName, out pEvent))
                {
                    pRewardInfo = pEvent.Reward;
                }
            }
            
            return (pRewardInfo != null);
        }
        
        /// <summary>
        /// Requires a successful Initialize and at least one ad provider; each failure logs a
        /// warning and returns false.
        /// </summary>
        public bool ValidateRenrenorAdSystem()
        {
            if (!IsInitialized)
            {
                Debug.LogWarning( DEBUG_TITLE + "Trying to show ad without initializing the RenrenorAdSystem.");
                return false;
            }

            if (m_lAdSystems == null || m_lAdSystems.Count == 0)
            {
                Debug.LogWarning( DEBUG_TITLE + "Trying to show ad without any Services.");
                return false;
            }
            
            return true;
        }

        public bool IsPlayingAd()
        {
            if (ValidateRenrenorAdSystem())
            {
                for (int i = 0; i < m_lAdSystems.Count; i++) 
                {
                    // Null entries in the list are skipped rather than dereferenced.
                    if (m_lAdSystems[i] != null && m_lAdSystems[i].IsPlayingAd())
                        return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// UNAVAILABLE is also the value this class itself reports when an ad is playing, the event
        /// is unmapped or no provider has content.
        /// </summary>
        public enum AdResult { FINISHED, ABORTED, UNAVAILABLE }

        public void ResetTimeAdSystemWasInitialized()
        {
            // Restarting the clock restarts the startup cooldown that CanShowEvent applies to
            // every event.
            m_fTimeAdSystemWasInitialized = Time.realtimeSinceStartup;
        }
    }
}

using Solmevio.AdSystem.Config;
using System;
using System.Collections;
using UnityEngine;

namespace Solmevio.AdSystem.FakeService
{
    /// <summary>
    /// Test provider that draws fake ads and banners with IMGUI instead of calling a real ad
    /// service. Availability is decided by random rolls after a fixed preload delay.
    /// </summary>
    public class RenrenorFakeAds :
        MonoBehaviour,
        IRenrenorAdvertisement,
        IRenrenorBanner
    {
        [Header("Ads")]

        [Tooltip("Duration for the fake ads.")]
        [SerializeField] float              m_fAdDuration               = 5.0f;

        [Range( 0.0f, 1.0f)]
        [SerializeField]
        [Tooltip( "Percentage of availability of fake ads. 0 == 0%, 1 == 100%")]
        float                               m_fAdAvailability           = 1.0f;

        [SerializeField]
        [Tooltip( "Time in seconds to preload an ad")]
        float                               m_fPreloadAdTime            = 2.5f;

        float                               m_fCurrentAdTime            = 0.0f;
        RenrenorFakeAdsUI                        m_pAdDisplay                = null;
        bool                                m_bIsAdInitialized          = false;
        bool                                m_bIsPlayingAd              = false;
        bool                                m_bShouldForceFinishAd      = false;
        bool                                m_bIsAdAvailable            = false;
        bool                                m_bIsPreloadingAd           = false;

        float                               m_fTimeScaleCache           = 0.0f;
        Action<RenrenorAdSystem.AdResult>        m_dOnAdFinished             = null;

        [Range( 0.0f, 1.0f)]
        [Header("Banner")]
        [SerializeField]
        [Tooltip( "Percentage of availability of fake banners. 0 == 0%, 1 == 100%")]
        float                               m_fBannerAvailability       = 1.0f;

        [SerializeField]
        [Tooltip( "Time in seconds to preload an ad")]
        float                               m_fPreloadBannerTime        = 2.5f;
        
        float                               m_fCurrentBannerTime        = 0.0f;
        RenrenorFakeBannersUI                    m_pBannerDisplay            = null;
        bool                                m_bIsBannerInitialized      = false;
        bool                                m_bIsPlayingBanner          = false;
        bool                                m_bIsBannerAvailable        = false;
        bool                                m_bIsPreloadingBanner       = false;


        /// <summary>
        /// IRenrenorAdvertisement
        /// </summary>
        public int Priority
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Pauses the game with timeScale 0 for the ad. The countdown starts at m_fAdDuration
        /// seconds.
        /// </summary>
        public void ShowAd(AdEvent pAdEvent, Action<RenrenorAdSystem.AdResult> dOnAdFinished)
        {
            // Keep cached value so we can restore it
            m_fTimeScaleCache               = Time.timeScale;

            // Set the Time.timeScale to zero so the game is paused
            Time.timeScale                  = 0.0f;
            m_dOnAdFinished                 = dOnAdFinished;

            m_pAdDisplay.AdText             = "Showing Ad from Event: [" + pAdEvent.EventName + "]";
            m_pAdDisplay.Show();

            m_fCurrentAdTime                = m_fAdDuration;
            m_bIsPlayingAd                  = true;

            // Showing consumes the preloaded ad, so another PreloadAd is needed before the next
            // one.
            m_bIsAdAvailable                = false;
        }

        public void ForceCloseAd()
        {
            if (m_bIsAdInitialized &&
                m_bIsPlayingAd)
            {
                // Only raises a flag. It has no effect unless the ad is initialized and currently
                // playing.
                m_bShouldForceFinishAd      = true;
            }
        }

        public bool AreAdsAvailable(AdEvent pAdEvent)
        {
            return false;
        }

        public void InitializeAd(AdSystemConfig pConfiguration)
        {
            m_pAdDisplay                    = this.gameObject.AddComponent<RenrenorFakeAdsUI>();
            m_pAdDisplay.FakeAdsProvider    = this;
            m_bIsAdInitialized              = true;
        }

        public bool IsAdInitialized()
        {
            return m_bIsAdInitialized;
        }

        public bool IsPlayingAd()
        {
            return m_bIsPlayingAd;
        }

        public bool IsPreloadingAd()
        {
            return m_bIsPreloadingAd;
        }

        public void PreloadAd(AdEvent pAdEvent, Action<bool, string> dOnAvailabilityResponse)
        {
            // Coroutines need an active, enabled behaviour. Otherwise the callback answers "Not
            // available" at once.
            if (this.isActiveAndEnabled)
            {
                StartCoroutine(PreloadAdCoroutine(pAdEvent, dOnAvailabilityResponse));
            }
            else if (dOnAvailabilityResponse != null)
            {
                dOnAvailabilityResponse.Invoke(false, "Not available");
            }
        }

        private IEnumerator PreloadAdCoroutine(AdEvent pAdEvent, Action<bool, string> dOnAvailabilityResponse)
        {
            m_bIsPreloadingAd               = true;
            // WaitForSeconds uses scaled time, so with timeScale at 0 during an ad, this wait does
            // not progress.
            yield return new WaitForSeconds(m_fPreloadAdTime);

            m_bIsPreloadingAd               = false;

            // With availability 0 the roll never succeeds, because Random.Range never returns
            // below 0.
            m_bIsAdAvailable                = UnityEngine.Random.Range(0.0f, 1.0f) < m_fAdAvailability;
            if (dOnAvailabilityResponse != null)
            {
                dOnAvailabilityResponse.Invoke(m_bIsAdAvailable, m_bIsAdAvailable ? string.Empty : "Not Available!");
            }
        }

        public void InitializeBanner(AdSystemConfig pConfiguration)
        {
            m_pBannerDisplay = this.gameObject.AddComponent<RenrenorFakeBannersUI>();
            m_bIsBannerInitialized = true;
        }

        public bool IsBannerInitialized()
        {
            return m_bIsBannerInitialized;
        }

        public bool IsPlayingBanner()
        {
            return m_bIsPlayingBanner;
        }

        public bool IsPreloadingBanner()
        {
            return m_bIsPreloadingBanner;
        }

        public bool AreBannersAvailable(AdEvent pAdEvent)
        {
            // True only after a successful preload, while initialized and not already showing.
            return (!IsPlayingBanner() &&
                     IsBannerInitialized() &&
                     m_bIsBannerAvailable);
        }

        public void PreloadBanner(AdEvent pAdEvent, Action<bool, string> dOnAvailabilityResponse)
        {
            if (this.isActiveAndEnabled)
            {
                StartCoroutine(PreloadBannerCoroutine(pAdEvent, dOnAvailabilityResponse));
            }
            else if (dOnAvailabilityResponse != null)
            {
                dOnAvailabilityResponse.Invoke(false, "Not available!");
            }
        }

        IEnumerator PreloadBannerCoroutine(AdEvent pAdEvent, Action<bool, string> dOnAvailabilityResponse)
        {
            m_bIsPreloadingBanner           = true;
            yield return new WaitForSeconds(m_fPreloadBannerTime);

            m_bIsPreloadingBanner           = false;

            m_bIsBannerAvailable            = UnityEngine.Random.Range(0.0f, 1.0f) < m_fBannerAvailability;    
            if (dOnAvailabilityResponse != null)
            {
                dOnAvailabilityResponse.Invoke(m_bIsBannerAvailable, m_bIsBannerAvailable ? string.Empty : "Not Available!");
            }
        }

        public void ShowBanner(AdEvent pAdEvent, Action<bool> dOnBannerShown)
        {
            m_pBannerDisplay.BannerText     = "Showing Banner from Event: [" + pAdEvent.EventName + "]";
            m_pBannerDisplay.Show();

            m_bIsPlayingBanner              = true;
            // Showing consumes the preloaded banner. The callback reports success immediately.
            m_bIsBannerAvailable            = false;

            if (dOnBannerShown != null)
            {
                dOnBannerShown.Invoke(true);
            }
        }

        public void HideBanner()
        {
            m_pBannerDisplay.Stop();
            m_bIsPlayingBanner              = false;
        }

        protected void OnEnable()
        {
            // Outside the editor, deactivates its own GameObject whenever enabled. While inactive,
            // preload requests take the immediate "Not available" branch.
#if !UNITY_EDITOR
            this.gameObject.SetActive(false);
#endif
        }
    }
}

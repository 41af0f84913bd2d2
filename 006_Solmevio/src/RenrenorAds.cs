/*
 * Routes ad requests from game code to a prioritized list of IRenrenorAd providers found in the
 * scene, and turns their callbacks into one OnAdResult event plus analytics. Awake fills the list
 * and registers with RenrenorPausable. Initialize then gives every non-null provider the four
 * callbacks and rotates the list to the start index saved in PlayerPrefs. Requests made through
 * ShowIfAvailable first pass IsAdAvailable, which checks that the instance is ready, the type bit
 * is enabled and the cooldown has elapsed. The first available and permitted provider that accepts
 * the show becomes m_pCurrentAd until a close, a failure or the 5-second timeout calls OnAdFinish.
 * The static settings from SetAdconfig are shared by every request.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton that owns every IRenrenorAd on the scene, picks one per request in list order and reports
/// the outcome through OnAdResult.
/// </summary>
[DefineInFile("RenrenorAds", "Analytics")]
public class RenrenorAds : SingletonComponent<RenrenorAds> , IPausable
{
    #region Delegates
    // ** Delegates
    public delegate void AdResult(bool success, IRenrenorAd ad, RenrenorAdType type);
    #endregion

    #region Members
    // ** Members
    private static bool m_bAvailable   = false;
    /// <summary>
    /// ForceShow lets any provider serve; any other value limits CanUseAd to providers whose
    /// GetAdType equals it. Set only through SetAdconfig.
    /// </summary>
    private static AdAvailabilityConfig m_eAdAvailabilityConfig;
    /// <summary>
    /// Bit flags of the ad types IsAdAvailable permits; a request passes only if its type shares a
    /// bit with this mask.
    /// </summary>
    private static RenrenorAdType m_eAvailableAds = RenrenorAdType.Interstitial;
    /// <summary>
    /// Minimum gap in seconds between two shows, measured from the time StoreLastShowTime saved.
    /// </summary>
    private static int m_iAdCooldown = 60;

    /// <summary>
    /// Filled by CollectComponent and read in Awake, where entries that don't implement IRenrenorAd
    /// are skipped.
    /// </summary>
    [SerializeField]
    private MonoBehaviour[] m_MonoRefList;

    /// <summary>
    /// Provider priority order: show requests take the first usable entry, and Initialize and
    /// UpdateList rotate it so a different provider leads.
    /// </summary>
    protected List<IRenrenorAd> m_AdList = new List<IRenrenorAd>();    
    /// <summary>
    /// Provider whose ad is in progress; while it is non-null, IsExecuting reports true and the
    /// timeout can still fire. OnAdFinish clears it.
    /// </summary>
    protected IRenrenorAd m_pCurrentAd   = null;

    /// <summary>
    /// The type and placement of the latest request are sent with OnAdResult and with every
    /// analytics event. They are recorded even when no provider ends up showing.
    /// </summary>
    private RenrenorAdType m_eLastAdShown;
    private string m_sLastShown      = string.Empty;

    private bool m_bDebugShowGUI     = false;

    // ** Variables
    private Dictionary<string, bool> m_pShonwInSession = new Dictionary<string, bool>();
    
    #endregion

    #region Events
    // ** Events
    public event AdResult OnAdResult;
    #endregion

    #region Unity

    /// <summary>
    /// Editor-side helper that fills the serialized list with every MonoBehaviour in the scene
    /// implementing IRenrenorAd; Awake reads that list.
    /// </summary>
    public void CollectComponent()
    {
        List<MonoBehaviour> vFound = new List<MonoBehaviour>();

        MonoBehaviour[] vMonos = GameObject.FindObjectsOfType<MonoBehaviour>();
        foreach (MonoBehaviour pMono in vMonos)
        {
            if (pMono is IRenrenorAd)
                vFound.Add(pMono);
        }

        m_MonoRefList = vFound.ToArray();
    }

    /// <summary>
    /// m_bLoadOnce is assigned before base.Awake so it is already in place when the base class
    /// runs. The static m_bAvailable flag is set last, so IsAdAvailable rejects any request that
    /// arrives before Awake has finished.
    /// </summary>
    protected override void Awake()
    {
        m_bLoadOnce     = true;
        base.Awake();

        // The list may hold components that no longer implement IRenrenorAd, so each one is
        // type-checked before use.
        if (m_MonoRefList != null)
        {
            foreach (var pMono in m_MonoRefList)
            if (pMono is IRenrenorAd) m_AdList.Add(pMono as IRenrenorAd);
        }

        InitializePausable();
        m_bAvailable = true;
    }



    #endregion

    #region Initialize
    /// <summary>
    /// Must run after Awake has filled m_AdList. Resets any in-progress ad, wires each non-null
    /// provider to this class's callbacks, then rotates the list left by the saved index. Example
    /// with [A, B, C] and saved index 2: A moves to the end, then B, giving [C, A, B], so C is
    /// tried first. A saved index outside the list falls back to 0, which means no rotation.
    /// </summary>
    public void Initialize()
    {
        m_pCurrentAd    = null;
        foreach( IRenrenorAd ad in m_AdList )
        {
            if( ad != null )
                ad.SetupAd( AdDisplayed, AdWillClose, AdClicked, AdShowFail);
        }

        int i = GetAdIndex();
        if (i < 0 || i >= m_AdList.Count)
            i = 0;
        int iIterations = 0;

        IRenrenorAd pAd = null;
        while (iIterations != i && m_AdList.Count > 0)
        {
            // Counts the rotations, wrapping at the list size; the loop stops once the count
            // reaches the target index.
            iIterations = ++iIterations >= m_AdList.Count ? 0 : iIterations;

            //List is not ordered, starting at %0
            pAd = m_AdList[0];
            m_AdList.Remove(pAd);
            m_AdList.Add(pAd);
        }
    }
    #endregion

    #region Public
    /// <summary>
    /// Reward requests are passed on to ShowRewardAd. Providers are tried in list order, and one
    /// whose ShowIntertitial returns false is skipped. Returns false when no provider accepts,
    /// leaving m_pCurrentAd unchanged.
    /// </summary>
    public bool ShowIntertitial(RenrenorAdType eType, string sDescription)
    {
        if (eType == RenrenorAdType.AdReward)
            return ShowRewardAd(sDescription);

        RegistetLastShown(eType, sDescription);
        foreach (IRenrenorAd ad in m_AdList)
        {
            if (ad == null)
                continue;

            if (ad.IsAvailable() && CanUseAd(ad))
            {  
                if(ad.ShowIntertitial())
                {
                    m_pCurrentAd     = ad;
                    // Saves the show time that IsAvailableByCooldown measures the next cooldown
                    // from.
                    StoreLastShowTime();
                    // Only in ForceShow mode does the serving provider move to the back, so the
                    // next request starts with another provider. With a single permitted provider
                    // the order has no effect.
                    if (m_eAdAvailabilityConfig == AdAvailabilityConfig.ForceShow) {
                        UpdateList(ad);
                    }

                    // If AdDisplayed doesn't arrive within 5 seconds, OnAdsTimeOut ends the ad as
                    // a failure.
                    StartTimeout();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same flow as ShowIntertitial, but each provider is asked for a rewarded ad; providers that
    /// can't serve one return false and are passed over.
    /// </summary>
    public bool ShowRewardAd(string sDescription)
    {
        RenrenorAdType eType = RenrenorAdType.AdReward;
        RegistetLastShown(eType, sDescription);

        foreach (IRenrenorAd ad in m_AdList)
        {
            if (ad == null)
                continue;

            if (ad.IsAvailable() && CanUseAd(ad))
            {
                if(ad.ShowRewardIntertitial())
                {
                    m_pCurrentAd     = ad;
                    StoreLastShowTime();
                    if (m_eAdAvailabilityConfig == AdAvailabilityConfig.ForceShow) {
                        UpdateList(ad);
                    }
                    
                    StartTimeout();
                    return true;
                }
            }
        }

        return false;
    }

    private void StopTimeout()
    {
        this.StopCoroutine("OnAdsTimeOut");
    }
    /// <summary>
    /// Stops any running timeout first, so repeated shows never leave two timers running. The
    /// string-name form is needed because StopCoroutine(string) only stops coroutines that were
    /// started by name.
    /// </summary>
    private void StartTimeout()
    {
        this.StopCoroutine("OnAdsTimeOut");
        this.StartCoroutine("OnAdsTimeOut");
    }

    /// <summary>
    /// Fails the current ad if it is still set after 5 seconds. If a close or failure has already
    /// cleared m_pCurrentAd, nothing is reported.
    /// </summary>
    private IEnumerator OnAdsTimeOut()
    {
        yield return new WaitForSeconds(5f);
        this.StopCoroutine("OnAdsTimeOut");
        if( m_pCurrentAd != null )
        {
            Debug.LogError("Ad["+m_pCurrentAd.GetAdType()+"] Timeout");
            OnAdFinish(false);
        }
    }

    /// <summary>
    /// Advances the saved start index, wrapping at the list size, and moves the served provider to
    /// the end. Example with 3 providers and saved index 2: the index becomes 0. Initialize reads
    /// the saved index in the next session.
    /// </summary>
    private void UpdateList(IRenrenorAd pAd)
    {
        int i = PlayerPrefs.GetInt("RenrenorAds_Index");
        i = ++i >= m_AdList.Count ? 0 : i;
        PlayerPrefs.SetInt("RenrenorAds_Index", i);

        m_AdList.Remove(pAd);
        m_AdList.Add(pAd);
    }
    private int GetAdIndex()
    {
        return PlayerPrefs.GetInt("RenrenorAds_Index", 0);;
    }

    /// <summary>
    /// Makes the first available provider that accepts a banner current, so CloseBannerAd can reach
    /// it. No timeout is started and no show time is stored.
    /// </summary>
    public void ShowBannerAd(RenrenorAdType eType, string sDescription)
    {
        RegistetLastShown(eType, sDescription);
        foreach (IRenrenorAd ad in m_AdList)
        {
            if (ad == null)
                continue;

            if (ad.IsAvailable() && (int)m_eAdAvailabilityConfig >= 2 && ad.ShowBanner())
            {
                m_pCurrentAd     = ad;
                break;
            }
        }
    }
    /// <summary>
    /// Closing goes through AdWillClose, so listeners get OnAdResult with success true and a close
    /// event is logged.
    /// </summary>
    public void CloseBannerAd()
    {
        if (m_pCurrentAd != null)
        {
            m_pCurrentAd.CloseBanner();
            AdWillClose();
        }
    }

    public bool CanUseAd(IRenrenorAd ad)
    {
        return (m_eAdAvailabilityConfig == AdAvailabilityConfig.ForceShow || ad.GetAdType() == m_eAdAvailabilityConfig);
    }

    /// <summary>
    /// Common end of every ad. Notifies listeners with the current ad and the type of the last
    /// request, then clears m_pCurrentAd so IsExecuting turns false and a late timeout does
    /// nothing. Also resumes the audio that AdDisplayed paused.
    /// </summary>
    private void OnAdFinish(bool success)
    {
        if(OnAdResult != null) OnAdResult.Invoke(success, m_pCurrentAd, m_eLastAdShown); 
        m_pCurrentAd     = null;
        AudioListener.pause = false;
        m_bDebugShowGUI = false;
    }

    private void AdWillClose()
    {
        // Kept before OnAdFinish clears m_pCurrentAd, so the event can still name the provider.
        // Closes of scene-transition ads are not logged.
        IRenrenorAd pAd = m_pCurrentAd;
        OnAdFinish(true);
        
        if (RenrenorAnalyticsManager.GetInstance() && pAd != null && m_eLastAdShown != RenrenorAdType.AdSceneTransition) {
            RenrenorAnalyticsManager.GetInstance().LogEventWithParams("Ads Close", false,
                                                 "Type", m_eLastAdShown.ToString(),
                                                 "Place", m_sLastShown,
                                                 "Ad Solution", pAd.GetAdType().ToString()
                                                 );
        }
    }

    void AdClicked()
    {
        // Only logs; the ad stays current until a close or failure callback arrives.
        if (m_pCurrentAd != null && RenrenorAnalyticsManager.GetInstance() != null && m_pCurrentAd != null)
        {
            RenrenorAnalyticsManager.GetInstance().LogEventWithParams("Ads Click", false,
                                                      "Type", m_eLastAdShown.ToString(),
                                                      "Place", m_sLastShown,
                                                      "Ad Solution", m_pCurrentAd.GetAdType().ToString()
                                                      );
        }
        m_bDebugShowGUI = false;
    }

    void AdDisplayed()
    {
        // Stopping the timeout here keeps a visible ad from being reported as failed after 5
        // seconds.
        StopTimeout();
        AudioListener.pause = true;

        if (RenrenorAnalyticsManager.GetInstance() && m_pCurrentAd != null) {
            RenrenorAnalyticsManager.GetInstance().LogEventWithParams("Ads Display", false,
                                                 "Type", m_eLastAdShown.ToString(),
                                                 "Place", m_sLastShown,
                                                 "Ad Solution", m_pCurrentAd.GetAdType().ToString()
                                                 );
        }
    }

    private void AdShowFail()
    {
        // Captured for the same reason as in AdWillClose: OnAdFinish clears the current ad before
        // the event is logged.
        IRenrenorAd pAd = m_pCurrentAd;

        OnAdFinish(false);

        if (RenrenorAnalyticsManager.GetInstance() && pAd != null) {
            RenrenorAnalyticsManager.GetInstance().LogEventWithParams("Ads ShowFail", false,
                                                 "Type", m_eLastAdShown.ToString(),
                                                 "Place", m_sLastShown,
                                                 "Ad Solution", pAd.GetAdType().ToString()
                                                 );
        }
    }
    #endregion

    #region Private
    /// <summary>
    /// Records each placement description once for the instance's lifetime. A repeated description
    /// is left as it is, which also keeps Dictionary.Add from throwing on a duplicate key.
    /// </summary>
    private void RegistetLastShown(RenrenorAdType eType, string sDescription)
    {
        m_bDebugShowGUI = true;
        if (!m_pShonwInSession.ContainsKey(sDescription))
        {
            m_pShonwInSession.Add(sDescription, true);
        }
        m_sLastShown    = sDescription;
        m_eLastAdShown  = eType;
    }

    /// <summary>
    /// Passes the general gates for the reward type, then lets the first available and permitted
    /// provider decide alone. Later providers are not asked, even if that one has no reward ad.
    /// </summary>
    public bool CheckIfRewardAdAvailable()
    {
        if (!IsAdAvailable(RenrenorAdType.AdReward, "AdReward"))
            return false;

        foreach (IRenrenorAd ad in m_AdList)
        {
            if (ad == null)
                continue;

            if (ad.IsAvailable() && CanUseAd(ad))
            {
                return ad.IsRewardAdAvailable();
            }
        }

        return false;
    }

    /// <summary>
    /// Scene transitions get a banner instead of an interstitial.
    /// </summary>
    public bool ShowIntertitialIfAvailable(RenrenorAdType eType, string sDescription)
    {
        // ** Show Banner on the Scene Transition
        if (eType == RenrenorAdType.AdSceneTransition)
            return ShowBannerIfAvailable(eType, sDescription);

        if (!IsAdAvailable(eType, sDescription))
            return false;

        return ShowIntertitial(eType, sDescription);
    }

    /// <summary>
    /// Returns true once the gates pass, whether or not a provider actually showed a banner.
    /// </summary>
    public bool ShowBannerIfAvailable(RenrenorAdType eType, string sDescription)
    {
        if (!IsAdAvailable(eType, sDescription))
            return false;
        
        ShowBannerAd(eType, sDescription);
        return true;
    }

    /// <summary>
    /// Returns false before Awake has run, when eType has no bit in common with the enabled mask,
    /// or while the cooldown is running.
    /// </summary>
    public bool IsAdAvailable(RenrenorAdType eType, string sDescription)
    {
        if( !m_bAvailable )
            return false;

        if ((m_eAvailableAds & eType) <= 0)
            return false;
            
        // ** Check cd
        if (!IsAvailableByCooldown())
            return false;

        return true;
    }

    private bool IsAvailableByCooldown()
    {
        // Both sides carry the time of day, so the gap is measured in seconds since the last show.
        DateTime today = DateTime.Now;
        // Without a saved show the default is one day ago, so the first request passes any
        // cooldown under 86400 seconds. Example with the default of 60: a show 45 seconds ago
        // gives false, and one 60 seconds ago gives true.
        DateTime lastShow = RenrenorPlayerPrefs.LoadDate("RenrenorAds_LastShow", DateTime.Now.AddDays(-1));

        double dSecs = today.Subtract(lastShow).TotalSeconds;
        if (dSecs >= m_iAdCooldown)
        {
            return true;
        }
        return false;
    }

    private void StoreLastShowTime()
    {
        RenrenorPlayerPrefs.StoreDate("RenrenorAds_LastShow", DateTime.Now);
    }
    #endregion

    #region Public
    /// <summary>
    /// Static entry point for game code; logs an error and returns false when no instance exists.
    /// </summary>
    public static bool ShowIfAvailable(RenrenorAdType eType, string sDescription)
    {
        if (RenrenorAds.GetInstance() != null)
        {
            return RenrenorAds.GetInstance().ShowIntertitialIfAvailable(eType, sDescription);
        }
        else
        {
            Debug.LogError("RenrenorAds.ShowIfAvailable has no instance..");
        }

        return false;
    }

    public static void CloseBanner()
    {
        if (RenrenorAds.GetInstance() != null)
        {
            RenrenorAds.GetInstance().CloseBannerAd();
        }
    }

    /// <summary>
    /// Static, so it can be called before the component exists and applies to every later request.
    /// The integers are cast straight to the enums without range checks.
    /// </summary>
    public static void SetAdconfig(int iAdAvailabilityConfig, int iAvailableAdTypes, int iAdCooldown)
    {
        m_eAdAvailabilityConfig = (AdAvailabilityConfig)iAdAvailabilityConfig;;
        m_eAvailableAds         = (RenrenorAdType)iAvailableAdTypes;
        m_iAdCooldown           = iAdCooldown;
    }

    public static AdAvailabilityConfig GetAdFlag()
    {
        return m_eAdAvailabilityConfig;
    }

    #endregion


    #region IPausable implementation
    public void InitializePausable()
    {
        RenrenorPausable.GetInstance().AddPausable(this);
    }
    
    /// <summary>
    /// Reported to RenrenorPausable; true while an ad is in progress.
    /// </summary>
    public bool IsExecuting()
    {
        // Reads the singleton instance rather than this, so it answers for whichever instance
        // GetInstance returns.
        bool bExecuting = RenrenorAds.GetInstance() != null  && RenrenorAds.GetInstance().m_pCurrentAd != null;
        return bExecuting;
    }
    #endregion
}

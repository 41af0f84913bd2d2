/*
 * Adapts the Chartboost SDK to the IRenrenorAd interface as an interstitial-only provider.
 * Validate copies the configured app ID and signature into the SDK settings for every platform.
 * SetupAd stores the four callbacks from the ad manager and calls Initialize. OnInitialize adds
 * the SDK component and subscribes to its static interstitial events, but only once an open
 * callback is stored. Show requests go straight to the SDK, and SDK events are relayed to the
 * stored callbacks; a half-second check reports a close if no display event arrives. Banner and
 * reward calls always return false.
 */
using System;
using UnityEngine;

public class RenrenorChartBoost : BaseSDKBehaviour, IRenrenorAd
{
    private string m_sAppId;
    private string m_sAppSignature;
    private RenrenorSDKHelper.OnComplete m_pOnAdOpen = null;
    private RenrenorSDKHelper.OnComplete m_pOnAdClose = null;
    private RenrenorSDKHelper.OnComplete m_pOnAdClick = null;
    private RenrenorSDKHelper.OnComplete m_pOnAdFail = null;

    private bool m_bInterstitalDisplayerd = false;

    public override AvailableSDKs GetSdkType()
    {
        return AvailableSDKs.ChartBoost;
    }

    /// <summary>
    /// Messages are indexed by the integer value of CBImpressionError, so the entries must stay in
    /// the order of the enum names given in the trailing comments.
    /// </summary>
    string[] ErrorsList = new string[]
    {
        "An error internal to the Chartboost SDK",          //INTERNAL_ERROR,
        "No internet connection was found",                 //INTERNET_UNAVAILABLE,    
        "Too many simultaneous requests of the same type",  //TOO_MANY_CONNECTIONS,    
        "The impression sent was not compatible with the device orientation",  //WRONG_ORIENTATION,   
        "Interstitials have been disabled for the first user session",  //FIRST_SESSION_INTERSTITIALS_DISABLED, 
        "An error occurred during network communication with the Chartboost server", //NETWORK_FAILURE,     
        "No ad was available for the user from the Chartboost server", //NO_AD_FOUND,   
        string.Empty,  //GENERAL_UNAVAILABLE,
        "There is already an impression visible", //VIEW_ALREADY_ON_SCREEN,
        "Android Only: There is no currently active activity with Chartboost properly integrated", //NO_HOST_ACTIVITY,
        "iOS Only: The user canceled the impression manually", //USER_CANCELLATION,
    };

    /// <summary>
    /// Returns true only when both values are non-empty; the settings are written before that check
    /// either way.
    /// </summary>
    public override bool Validate()
    {
        m_sAppId            = RenrenorConfigReader.GetValue("Chartboost", "appID");
        m_sAppSignature     = RenrenorConfigReader.GetValue("Chartboost", "appSignature");

        ChartboostSDK.CBSettings.Instance.SetAmazonAppId( m_sAppId );
        ChartboostSDK.CBSettings.Instance.SetAndroidAppId( m_sAppId );
        ChartboostSDK.CBSettings.Instance.SetIOSAppId( m_sAppId );


        ChartboostSDK.CBSettings.Instance.SetAmazonAppSecret( m_sAppSignature );
        ChartboostSDK.CBSettings.Instance.SetAndroidAppSecret( m_sAppSignature );
        ChartboostSDK.CBSettings.Instance.SetIOSAppSecret( m_sAppSignature );
        
        ChartboostSDK.CBSettings.Instance.SetAndroidPlatformIndex( 0 );
        ChartboostSDK.CBSettings.Instance.isLoggingEnabled = false;

        return m_sAppId.Length > 0 && m_sAppSignature.Length > 0;
    }
    /// <summary>
    /// Calls Validate first so the fields hold the current config values before they are formatted.
    /// </summary>
    public override string DumpKeys()
    {
        Validate();
        return GetSdkType() + @". Keys: m_sAppId[" + m_sAppId  +
                                   "] m_sAppSignature[" + m_sAppSignature  + "]";
    }

    /// <summary>
    /// Does nothing until SetupAd has stored an open callback, so the SDK component is added and
    /// events are subscribed only when there are callbacks to relay them to.
    /// </summary>
    public override void OnInitialize()
    {
        if( m_pOnAdOpen != null )
        {
            this.gameObject.AddComponent<ChartboostSDK.Chartboost>();

            ChartboostSDK.Chartboost.didCacheInterstitial += Chartboost_didCacheInterstitial;
            ChartboostSDK.Chartboost.didFailToLoadInterstitial += Chartboost_didFailToLoadInterstitial;
            ChartboostSDK.Chartboost.didClickInterstitial += Chartboost_didClickInterstitial;
            ChartboostSDK.Chartboost.didCloseInterstitial += Chartboost_didCloseInterstitial;
            ChartboostSDK.Chartboost.didDisplayInterstitial += Chartboost_didDisplayInterstitial;

            CacheInterstitial();
        }
    }

    
    
    public override void RemoveFromProject(bool bRevert)
    {
        base.RemoveFromProject(bRevert);
        MoveAndroidAssetFolder("ChartboostSDK", bRevert);
    }

    #region API Chartboost
    public void CacheInterstitial()
    {
        ChartboostSDK.Chartboost.cacheInterstitial( ChartboostSDK.CBLocation.Default );
    }

    public bool IsInterstitialCached()
    {
        return ChartboostSDK.Chartboost.hasInterstitial( ChartboostSDK.CBLocation.Default );
    }

    public void ShowInterstitial(string sDescription)
    {
        ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.Default);
    }


    public void CacheMoreApps()
    {
        ChartboostSDK.Chartboost.cacheMoreApps(ChartboostSDK.CBLocation.Default);
    }

    public void ShowMoreApps()
    {
        ChartboostSDK.Chartboost.showMoreApps(ChartboostSDK.CBLocation.Default);
    }
    #endregion

    #region IRenrenorAd implementation
    public AdAvailabilityConfig GetAdType()
    {
        return AdAvailabilityConfig.Chartboost;
    }

    public void SetupAd( RenrenorSDKHelper.OnComplete pOnAdOpen, RenrenorSDKHelper.OnComplete pOnAdClose, RenrenorSDKHelper.OnComplete pOnAdClick, RenrenorSDKHelper.OnComplete pOnAdFail)
    {
        m_pOnAdOpen = pOnAdOpen;
        m_pOnAdClose = pOnAdClose;
        m_pOnAdClick = pOnAdClick;
        m_pOnAdFail = pOnAdFail;

        Initialize();
    }
    
    /// <summary>
    /// Caches first if nothing is cached, then shows right away and always returns true, so
    /// RenrenorAds treats this provider as having accepted the request. An ad that never appears is
    /// handled by DisplayTimeout.
    /// </summary>
    public bool ShowIntertitial()
    {
        if( !IsInterstitialCached() )
            CacheInterstitial();


        m_bInterstitalDisplayerd = false;
        // MonoBehaviour.Invoke runs DisplayTimeout after 0.5 seconds. Resetting the flag just
        // before lets it tell whether didDisplayInterstitial fired in between.
        base.Invoke("DisplayTimeout", 0.5f );

        ShowInterstitial(null);
        return true;
    }

    /// <summary>
    /// If no display event arrived, the close callback runs as if the ad had closed; with
    /// RenrenorAds, that ends the ad through AdWillClose with success true.
    /// </summary>
    void DisplayTimeout()
    {
        if( !m_bInterstitalDisplayerd )
        {
            Chartboost_didCloseInterstitial( ChartboostSDK.CBLocation.Default );
        }

    }

    public bool ShowBanner()
    {
        return false;
    }

    public bool CloseBanner()
    {
        return false;
    }

    /// <summary>
    /// With RenrenorAds, a false here makes ShowRewardAd move on to the next provider, and
    /// CheckIfRewardAdAvailable answers false if this provider comes first.
    /// </summary>
    public bool IsRewardAdAvailable()
    {
        return false;
    }

    public bool ShowRewardIntertitial()
    {
        return false;
    }
    #endregion

    #region Chartboost
    /// <summary>
    /// Setting the flag stops DisplayTimeout from reporting a close.
    /// </summary>
    void Chartboost_didDisplayInterstitial (ChartboostSDK.CBLocation pLocation)
    {
        m_bInterstitalDisplayerd = true;
        if( m_pOnAdOpen != null )
            m_pOnAdOpen.Invoke();
    }

    void Chartboost_didFailToLoadInterstitial (ChartboostSDK.CBLocation pLocation, ChartboostSDK.CBImpressionError eError)
    {
        string sError = "none";
        // An error value outside ErrorsList throws IndexOutOfRangeException, which is caught here
        // so the fail callback still runs.
        try{
            sError = ErrorsList[ (int)eError ];
        }
        catch( Exception ) { Debug.LogError("Chartboost_didFailToLoadInterstitial error with array.."); }

        if( m_pOnAdFail != null ) m_pOnAdFail.Invoke();
    }

    void Chartboost_didCloseInterstitial (ChartboostSDK.CBLocation pLocation)
    {
        if( m_pOnAdClose != null )
            m_pOnAdClose.Invoke();
    }

    void Chartboost_didClickInterstitial (ChartboostSDK.CBLocation pLocation)
    {
        if( m_pOnAdClick != null )
            m_pOnAdClick.Invoke();
    }

    void Chartboost_didCacheInterstitial (ChartboostSDK.CBLocation pLocation)
    {
    }

    #endregion
}

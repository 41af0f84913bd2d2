/*
 * Keeps a list of IRenrenorOfferWall providers from the scene and opens the first non-null one on
 * request. It also tracks the open state, the points earned and whether a timed offer popup is
 * due. Awake copies the serialized references, and Initialize gives every non-null provider the
 * open, close and points callbacks. Points from the callbacks are kept until OnFinishSynch reports
 * them with analytics and a confirmation popup. The popup flag compares a saved time with server
 * time against an interval in hours, and IsOfferPopupAvailable also requires a minimum main hall
 * level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Singleton over every IRenrenorOfferWall in the scene; shows the first non-null one and reports earned
/// points after a server sync.
/// </summary>
public class RenrenorOfferWall : SingletonComponent<RenrenorOfferWall>, IPausable
{
    #region Members
    // ** Vars
    private int m_iMinimunMainHallToShow;
    /// <summary>
    /// Hours that must pass since the saved offer time before the popup flag is set.
    /// </summary>
    private float m_fIntervalToOfferPopup;

    private string m_sAccessLocation;
    private bool m_bShouldShowOfferPopup = false;

    [UnityEngine.SerializeField]
    private MonoBehaviour[] m_MonoRefList;

    /// <summary>
    /// Built in Awake with as-casts, so components that don't implement IRenrenorOfferWall become
    /// null entries. Every loop over the list skips nulls.
    /// </summary>
    public List<IRenrenorOfferWall> m_OfferWallList = new List<IRenrenorOfferWall>();

    private int m_iLastPoints = 0;

    private IRenrenorOfferWall m_pCurrentOfferwall   = null;
    private bool m_bIsOpen                      = false;
    #endregion
    
    #region Unity methods
    public void CollectComponent()
    {
        List<MonoBehaviour> vFound = new List<MonoBehaviour>();

        MonoBehaviour[] vMonos = GameObject.FindObjectsOfType<MonoBehaviour>();
        foreach (MonoBehaviour pMono in vMonos)
        {
            if (pMono is IRenrenorOfferWall)
                vFound.Add(pMono);
        }

        m_MonoRefList = vFound.ToArray();
    }


    protected override void Awake()
    {
        m_bLoadOnce     = true;
        base.Awake();

        if (m_MonoRefList != null)
        {
            foreach (var pMono in m_MonoRefList)
                m_OfferWallList.Add(pMono as IRenrenorOfferWall);
        }

        // The references are needed only once, and the list now holds them.
        m_MonoRefList = null;
    }
    #endregion
    

    #region Initialize
    public void Initialize()
    {
        foreach (IRenrenorOfferWall ad in m_OfferWallList)
        {
            // OnEarnPoints is passed for both points callbacks, so either source updates
            // m_iLastPoints.
            if (ad != null)
                ad.SetupOfferWall(OnOpenOfferwall, OnCloseOfferwall, OnEarnPoints, OnEarnPoints);
        }
    }
    #endregion

    #region Events

    /// <summary>
    /// Ignores zero or negative amounts and keeps only the latest positive one: 50 then 0 leaves
    /// 50, and 50 then 30 leaves 30.
    /// </summary>
    private void OnEarnPoints(int iPoints)
    {
        if (iPoints <= 0)
            return;

        m_iLastPoints = iPoints;
    }

    /// <summary>
    /// A passed value of 0 is the error path, and any other value counts as success. Both paths
    /// close the loading screen. On success, m_iLastPoints is also shown in the popup text in place
    /// of its &lt;CrystalAmount&gt; placeholder.
    /// </summary>
    private void OnFinishSynch(int passed, string act="", string result="success", JsonObjectHelper resultJson = null )
    {
        if (passed == 0)
        {
            RenrenorDirect.AnalyticsManager.LogEventWithParams("[MILESTONE] Synch Error", false,
                                                     "Location",    m_sAccessLocation,
                                                     "Points",      m_iLastPoints.ToString(),
                                                     "result",      result);
            LoadingScreen.CloseLoading();
        }
        else
        {
            RenrenorDirect.AnalyticsManager.LogEventWithParams("[MILESTONE] Synch Server", false,
                                                     "Location",    m_sAccessLocation,
                                                     "Points",      m_iLastPoints.ToString());
            RenrenorFuseboxx.RegisterTapjoyReward(m_iLastPoints);
            LoadingScreen.CloseLoading();
            GenericPopup.Spawn().ShowConfirm(Lokaki.GetText(1144), Lokaki.GetText(1145).Replace("<CrystalAmount>", m_iLastPoints.ToString()), null, string.Empty);
        }
    }
    #endregion

    #region Offerwall
    private void OnShowOfferwall(IRenrenorOfferWall pOffer, string sFrom)
    {
        // The location is kept for the sync analytics events.
        m_sAccessLocation = sFrom;
        pOffer.ShowOfferWall(sFrom);
        m_bIsOpen = true;
        m_pCurrentOfferwall = pOffer;
    }


    void OnOpenOfferwall()
    {
        AudioListener.pause = true;
    }
    /// <summary>
    /// Clearing the open flag makes IsExecuting report false again.
    /// </summary>
    void OnCloseOfferwall()
    {
        AudioListener.pause = false;
        m_bIsOpen = false;
        m_pCurrentOfferwall = null;
    }
    #endregion
    
    /// <summary>
    /// Clears the popup flag so IsOfferPopupAvailable reports false until availability is
    /// recomputed, then shows only the first non-null provider.
    /// </summary>
    private void _ShowOfferwall(string sFrom)
    {
        m_bShouldShowOfferPopup = false;
        foreach (IRenrenorOfferWall ad in m_OfferWallList)
        {
            if (ad != null)
            { 
                OnShowOfferwall(ad, sFrom);
                break;
            }
        }
    }

    #region Public
    private void SetProps(int iMainHallRequiredLevel, float fIntervalToOfferPopup)
    {
        m_iMinimunMainHallToShow = iMainHallRequiredLevel;;
        m_fIntervalToOfferPopup = fIntervalToOfferPopup;

        UpdateOfferPopupAvailability();
    }

    private void UpdateOfferPopupAvailability()
    {
        long lastTime = 0;
        // The saved time is read as DateTime ticks; a missing or unparsable value leaves 0, which
        // counts as no saved time.
        long.TryParse(PlayerPrefs.GetString("RenrenorTapjoy_LastOfferTime", "0"), out lastTime);

        float interval = m_fIntervalToOfferPopup;

        DateTime currentTime = new DateTime(DorvenexUtility.GetServerTime());
        DateTime previousTime = new DateTime(lastTime);

        double deltaTime = (currentTime - previousTime).TotalHours;

        m_bShouldShowOfferPopup = false;


        // The first run only saves and never sets the flag. Example with an interval of 24: a last
        // time 30 hours ago sets the flag, while one 10 hours ago leaves it false.
        if (lastTime == 0)
        {
            SaveLastTimeOffer();
        }
        else if (deltaTime >= interval)
        {
            SaveLastTimeOffer();
            m_bShouldShowOfferPopup = true;
        }
    }

    private void SaveLastTimeOffer()
    {
    }

    public static bool IsOfferPopupAvailable()
    {
        // False when there is no instance or the main hall level is below the minimum; otherwise
        // the flag from UpdateOfferPopupAvailability.
        if (RenrenorOfferWall.GetInstance() == null || !RenrenorOfferWall.CanBeShown())
        {
            return false;
        }

        return RenrenorOfferWall.GetInstance().m_bShouldShowOfferPopup;
    }

    /// <summary>
    /// Calls the instance without a null check, so the singleton must already exist.
    /// </summary>
    public static void ShowOfferwall(string sFrom)
    {
        RenrenorOfferWall.GetInstance()._ShowOfferwall(sFrom);
    }

    /// <summary>
    /// Reads both singletons without null checks; IsOfferPopupAvailable checks the offer wall
    /// instance before calling this.
    /// </summary>
    public static bool CanBeShown()
    {
        return BuildingsInfoManager.GetInstance().GetMainHallLevel(false) >= RenrenorOfferWall.GetInstance().m_iMinimunMainHallToShow;
    }
    #endregion

    #region IPausable implementation
    public void InitializePausable()
    {
        RenrenorPausable.GetInstance().AddPausable(this);
    }

    /// <summary>
    /// True while an offerwall is open, from OnShowOfferwall until OnCloseOfferwall.
    /// </summary>
    public bool IsExecuting()
    {
        bool bExecuting = RenrenorOfferWall.GetInstance() != null && GetInstance().m_bIsOpen;
        return bExecuting;
    }
    #endregion

}

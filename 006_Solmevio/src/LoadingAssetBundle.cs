/*
 * Loading panel that downloads the listed asset bundles. Awake picks the logo and the ignored
 * languages by publisher and registers the dynamic text tags. The StartDownload coroutine locks
 * restarts, works out the bundle id, hooks the download start and finish events, starts the bundle
 * coroutine and then polls its progress every frame. On an error it shows a restart message, and
 * Update then restarts the game on any touch or click. On success it hides the progress bar,
 * unlocks restarts and destroys this component.
 */
using UnityEngine;
using System.Collections;    
using System.Collections.Generic;
using System;

public class LoadingAssetBundle : UIPanel
{
	[SerializeField] protected UIProgressBar m_ProgressBar;
	[SerializeField] protected SpriteText m_LabelPercent;
    [SerializeField] protected SpriteText m_ProgressInfo;
    [SerializeField] protected UISimpleSprite m_Logo;
    [SerializeField] protected GameObject m_pLogoUniversal;
	[SerializeField] protected GameObject m_pLogoChina;
	[SerializeField] protected GameObject m_pDownloadStuff;

    public DorvenexBundles.BUNDLES[] m_LoadAssetBundleList;

    bool m_bShowErrorMessage = false;

    public override void Awake()
    {        
        base.Awake();
        
        Defs.Publisher_e ePublisher = WebServiceScript.GetInstance().Publisher;
        UpdateLogo(ePublisher);
 
        if(ePublisher == Defs.Publisher_e.Z2)
        {
            // Each publisher gets its own list of languages that Lokaki ignores.
            Lokaki.AddIgnoreLanguage(new Lokaki.LANGUAGES[]{Lokaki.LANGUAGES._RUSSIAN,Lokaki.LANGUAGES._ENGLISH});
        }
        else if(ePublisher == Defs.Publisher_e.GB)
        {
            Lokaki.AddIgnoreLanguage(new Lokaki.LANGUAGES[]{Lokaki.LANGUAGES._ENGLISH});
        }

        InitLokakiDynamicTags();
    }
	
	protected virtual void Update()
    {
		// Escape opens a quit confirmation, and its OK button leads on to the exit popup.
		if (Input.GetKeyDown(KeyCode.Escape))
        {
            GenericPopup popup = GenericPopup.Spawn();

            if(popup == null)
            {
                return;
            }

            popup.ShowYesCancel(Lokaki.GetText("str_exit_game_popup_title"),Lokaki.GetText("str_exit_game_popup_body"),OnConfirmQuitGame, null,Lokaki.GetText("str_ok"),Lokaki.GetText("str_cancel"));
        }

        // Runs every frame, but does nothing until a download error has been shown.
        UpdateDownloadError();
    }
    
    void OnConfirmQuitGame()
    {
        DorvenexUtility.ShowConfirmExitGamePopup();
    }
    
    public void SetProgressInfo(string msg)
    {
		// Setting a message also makes the download area visible.
		SetDownloadStuffStatus(true);
		
        m_ProgressInfo.alignment = SpriteText.Alignment_Type.Center;
        m_ProgressInfo.maxWidth = 250;
        m_ProgressInfo.multiline = true;
        m_ProgressInfo.Text = msg;
    }
    
    public void SetDownloadStuffStatus(bool visible)
    {
        m_pDownloadStuff.SetActive(visible);
    }

    public IEnumerator StartDownload()
	{
        Debug.Log("LoadingAssetBundle.StartDownload enabled[" + GameBundles.IsAssetBundlesEnabled() + "]");
        
        if ( WebServiceScript.GetInstance() != null )
        {
            // Restarts stay locked until the download succeeds; the error path returns before the
            // unlock.
            WebServiceScript.GetInstance().LockRestart();
        }
        
        DorvenexBundles pBundles = DorvenexBundles.GetInstance();
        
        int iBundleVersion = 0;
        int iBundleVersionPrefix = WebServiceScript.GetInstance().BundleId;
        
        try 
        {
            int iPrefix = 64;
            // The id is "64" followed by the BundleId digits, so a BundleId of 12 gives 6412; if
            // TryParse fails, the id is left at 0.
            int.TryParse(iPrefix.ToString() + iBundleVersionPrefix.ToString(), out iBundleVersion);
        }
        catch(Exception e)
        {
            // The fallback adds the two numbers instead, giving 76 for a BundleId of 12.
            iBundleVersion = 64 + WebServiceScript.GetInstance().BundleId;
            UnityEngine.Debug.LogWarning(e.Message);
        }
        
		string[] asBundleList = new string[m_LoadAssetBundleList.Length];
        string sAssetBundleMessage = string.Empty;

        for(int i=0; i< asBundleList.Length; i++)
        {
            asBundleList[i] = m_LoadAssetBundleList[i].ToString();
            sAssetBundleMessage += "[" + asBundleList[i] + "] ";
        }
                
        pBundles.BundleId = iBundleVersion;
        // UnregisterEvents clears these handlers on error and in OnDestroy.
        pBundles.m_evtOnBundlesDownloadStart += delegate
        {
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnFileDownloadStart, "bundles");
        };
        pBundles.m_evtOnbundlesDownloadFinish += delegate
        {
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnFileDownloadFinish, "bundles");
        };
        
        if (this.gameObject.activeInHierarchy)
        {
            // The bundle coroutine starts only while this object is active, but the loop below
            // polls progress either way.
            StartCoroutine(pBundles.InitDownloadCoroutine(WebServiceScript.GetInstance().VersionInfo, asBundleList));
        }
                
		m_ProgressBar.Value = 0f;

        bool bEnabled = false;
        float fLastStartTime = Time.time;
        float fProgress = pBundles.GetDownloadProgress();
        
        // The loop goes on while a download is running or the progress is still below 1.
        while (pBundles.IsDownloading() || pBundles.GetDownloadProgress() < 1f)
        {
            if (pBundles.HasError())
            {
                OnDownloadError(pBundles.GetErrorMessage());
                yield break;
            }

            // fProgress holds the first reading here, so the download area is shown at most once,
            // and only when that reading is between 0 and 1.
            if (bEnabled == false &&
                fProgress >= 0f && fProgress < 1f)
            {
                bEnabled = true;
                m_pDownloadStuff.SetActive(true);
				Debug.Log("enabled!");
            }
            
            // The bar and label change only when the progress moves; a value of 0.42 shows as
            // "42%".
            if (fProgress != pBundles.GetDownloadProgress())
            {
                fProgress = pBundles.GetDownloadProgress();
                m_ProgressBar.Value = pBundles.GetDownloadProgress();
                m_LabelPercent.Text = m_ProgressBar.Value.ToString("0%");
            }
            
            yield return null;
        }

        m_ProgressBar.gameObject.SetActive(false);
        m_LabelPercent.gameObject.SetActive(false);

        yield return null;

        if ( WebServiceScript.GetInstance() != null )
        {
            WebServiceScript.GetInstance().UnlockRestart();
        }
		
        // complete
        Destroy(this);
	}
    
    void OnDownloadError (string sErrorMessage)
    {
        // The event handlers are cleared as soon as the download fails.
        UnregisterEvents();
        m_bShowErrorMessage = true;
        m_ProgressInfo.Text =  Lokaki.GetText("bundled_data_not_found_please_restart_the_game");
        
        m_ProgressBar.gameObject.SetActive(false);
        m_LabelPercent.gameObject.SetActive(false);
    }

    void OnConfirmTryAgain ()
    {
        GameRestarter.Restart();
    }

    public void UpdateDownloadError ()
    {
        if (!m_bShowErrorMessage)
        {
            return;
        }
        
        if (Input.touchCount > 0)
        {
            // Each touch that begins in this frame calls the restart.
            foreach (Touch touchCurrent in Input.touches)
            {
                if (touchCurrent.phase == TouchPhase.Began)
                {
                    OnConfirmTryAgain();
                }
            }                   
        }
                
        if (Input.GetMouseButtonDown(0) ||
            Input.GetMouseButtonDown(1))
        {
            OnConfirmTryAgain();
        }
    }
	
	void OnDestroy ()
    {
        UnregisterEvents();
        
        // These destroy the components themselves, not their GameObjects.
        if (m_ProgressBar)
        {
            Destroy(m_ProgressBar);
        }
        
        if (m_LabelPercent)
        {
            Destroy(m_LabelPercent);
        }
        
        if (m_ProgressInfo)
        {
            Destroy(m_ProgressInfo);
        }
        
        m_ProgressBar = null;
		m_LabelPercent = null;
        m_Logo = null;
	}
    
    protected void UpdateLogo(Defs.Publisher_e ePublisher)
    {
        if (m_Logo != null)
        {
            // The GB publisher switches the logo sprite to state 1 and makes that its default. The
            // check below uses TREXMT to choose between the two logo objects.
            bool bChina = (ePublisher == Defs.Publisher_e.GB);
            if (bChina)
            {
                m_Logo.defaultState = 1;
                m_Logo.SetState(1);
            }
        }

        if (m_pLogoChina != null &&
            m_pLogoUniversal != null)
        {
            bool bChina = (ePublisher == Defs.Publisher_e.TREXMT);
            m_pLogoChina.gameObject.SetActive(bChina);
            m_pLogoUniversal.gameObject.SetActive(!bChina);
        }
    }
    
    void UnregisterEvents()
    {
        DorvenexBundles pBundles = DorvenexBundles.GetInstance();
        if (pBundles != null)
        {
            // Setting the events to null removes every handler, including any added elsewhere.
            pBundles.m_evtOnbundlesDownloadFinish = null;
            pBundles.m_evtOnBundlesDownloadStart = null;
        }
    }
    
    public void InitLokakiDynamicTags ()
    {
        // Clears all existing tags first, so the tags are registered only once even if this runs
        // again.
        Lokaki.ClearDynamicTags();
        
        Lokaki.AddDynamicTag("<dPlayerName>", delegate ()
        {
            // The tag resolves to an empty string while no player data is loaded.
            if (Player.GetInstance().GetData() != null)
            {
                return Player.GetInstance().GetData().GetName();
            }
            
            return string.Empty;
        });
        
        Lokaki.AddDynamicTag("<dPlayerClanName>", delegate ()
        {
            // Players without a clan get an empty string.
            if (ClanInfoController.Instance.HasClan())
            {
                return ClanInfoController.Instance.ClanName;
            }
            
            return string.Empty;
        }); 

        Lokaki.AddDynamicTag("<dPlayerLevel>", delegate ()
        {
            return DorvenexUtility.ToLevelFormat(Player.GetInstance().GetData().GetLevel());
        }); 
    }
}

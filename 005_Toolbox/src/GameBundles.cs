/*
 * Downloads a set of Unity asset bundles through the WWW cache, keeps the loaded bundles by name,
 * and serves assets from them, falling back to Resources. InitDownloadCoroutine runs the whole
 * process as a coroutine. StartDownload creates one WWW request per bundle slot. The polling loop
 * moves finished bundles into m_dDownloadedBundles and restarts failed slots after a pause, and
 * OnFinishDownload records completion. The bundle id is also the cache version; it is compared
 * with ids saved in PlayerPrefs to choose between the new-content, retry, incomplete and cached
 * paths. Subclasses supply the base URL and the paired lists of bundle names and Resources
 * folders, and may override the hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class GameBundles
{
	/// <summary>
	/// Set by the first instance whose download coroutine completes and reset by Clear; later
	/// completions leave it unchanged.
	/// </summary>
	internal static GameBundles m_pFirstInstance = null;
	
    public Action m_evtOnBundlesDownloadStart;
    public Action m_evtOnbundlesDownloadFinish;
    /// <summary>
    /// Non-null only while InitDownloadCoroutine runs. It guards against a second concurrent
    /// download and feeds GetDownloadProgress and IsDownloading. A slot is null while its failed
    /// request waits for a restart.
    /// </summary>
    protected WWW[] m_vDownloaders = null;
    /// <summary>
    /// Keyed by bundle name; filled as each bundle finishes successfully and emptied by Clear.
    /// </summary>
    protected readonly Dictionary<string, AssetBundle> m_dDownloadedBundles = new Dictionary<string, AssetBundle>();
	
    private string  m_sDownloadErrorMessage = null;
	
	/// <summary>
	/// Set when a first, non-restart StartDownload finds any URL not in the cache; OnFinishDownload
	/// fires the finish event only when it is set.
	/// </summary>
	protected bool m_bDownloadedSomethingNew = false;
	
	protected int m_iBundleId = 0;
    public int BundleId
    {
        get { return m_iBundleId; }
        set { m_iBundleId = value; }
    }

	/// <summary>
	/// Toggled by each new touch in DebugDownload; turns on the periodic log of slot states.
	/// </summary>
	private bool m_bPrintLogs = false;
	
    protected GameBundles()
    {
    }

    internal static GameBundles GetFirstInstance()
    {
        return m_pFirstInstance;
    }

    public static bool IsAssetBundlesEnabled()
    {
		return true;
    }
    
    /// <summary>
    /// Unload(true) also destroys objects already loaded from each bundle, so assets obtained
    /// through Load are invalid after this call.
    /// </summary>
    public void Clear()
    {
        foreach(KeyValuePair<string, AssetBundle> pair in m_dDownloadedBundles)
        {
            pair.Value.Unload(true);
        }
        m_dDownloadedBundles.Clear();
		
        m_vDownloaders = null;
		m_pFirstInstance = null;
    }
    
	protected abstract string GetBundleDownloadUrl();
	protected abstract string[] GetBundleTypesAll();
	protected abstract string[] GetResourcesEquivalentPath();
	
	/// <summary>
	/// For example, base "B/", bundle "ui" and version "7" give "B/ui.unity3d?ci=7"; the query
	/// string gives each version a distinct URL.
	/// </summary>
	protected virtual string MakeDownloadURL(string versionInfo, string sBundleName)
	{
		return GetBundleDownloadUrl() + sBundleName + ".unity3d" + "?ci=" + versionInfo;
	}
	
	/// <summary>
	/// Persisted across sessions: the bundle id of the last download that was started. It is
	/// compared with FinishedDlAssetBundleId to detect an interrupted run.
	/// </summary>
	public int StartedDlAssetBundleId
	{
		get { return PlayerPrefs.GetInt("StartedDlAssetBundleId", 0); }
		set { PlayerPrefs.SetInt("StartedDlAssetBundleId", value); }
	}
	    
	/// <summary>
	/// Persisted bundle id of the last download that reached OnFinishDownload.
	/// </summary>
	public int FinishedDlAssetBundleId
	{
		get { return PlayerPrefs.GetInt("FinishedDlAssetBundleId", 0); }
		set { PlayerPrefs.SetInt("FinishedDlAssetBundleId", value); }
	}
	
	
    /// <summary>
    /// Runs until every requested bundle has loaded and retries failures without limit; a null or
    /// empty list means all bundles from GetBundleTypesAll. vBundlesToDownload, vDownloaders and
    /// vDone are parallel arrays indexed by slot.
    /// </summary>
    public IEnumerator InitDownloadCoroutine(string versionInfo, params string[] vBundlesToDownload)
    {
        if (m_vDownloaders != null)
        {
            Debug.LogWarning("Can't run 2 downloads simmultaneously");
            yield break;
        }

		OnStartDownload();
		
        if (vBundlesToDownload == null || vBundlesToDownload.Length == 0)
        {
            vBundlesToDownload = GetBundleTypesAll();
        }
        
        m_sDownloadErrorMessage = null;        
        WWW[] vDownloaders = new WWW[vBundlesToDownload.Length];
		bool[] vDone = new bool[vBundlesToDownload.Length];
		
		
		// Publishing the array before the first yield means a second call started in the same
		// frame hits the guard above.
		m_vDownloaders = vDownloaders;
		yield return null;
		
		// On this first pass every slot is null, so StartDownload creates a request for each
		// bundle.
		StartDownload(vDownloaders, vBundlesToDownload, versionInfo, false, BundleId);
		
       

		int iLoopTick = 0;
		
		bool bRequestRestartDownload = false;
		string sDownloadError = string.Empty;
		
		while(true)
        {
			bool bAllDone = true;
			
			iLoopTick++;
			
			DebugDownload(vDownloaders, iLoopTick);
			
            for (int i = 0; i < vDownloaders.Length; ++i) 
            {
				// Finished slots are skipped. Null slots are those that failed in this pass and
				// wait for the restart below.
				if (vDone[i] || vDownloaders[i] == null)
				{
					continue;
				}
				
				string sBundleName = vBundlesToDownload[i];
				
				// An error reported before isDone counts as a failure: the request is disposed and
				// its slot cleared so StartDownload recreates it.
				if (!vDownloaders[i].isDone && !string.IsNullOrEmpty(vDownloaders[i].error))
				{
					sDownloadError += "\n [" + sBundleName + "]" + vDownloaders[i].error;
					bRequestRestartDownload = true;
					vDownloaders[i].Dispose();
					vDownloaders[i] = null;
					
					bAllDone = false;
				}
				else if (vDownloaders[i].isDone)
				{
					// A finished request succeeds only with no error text and a non-null bundle. A
					// missing bundle gets its own message, because the URL may have returned no
					// file.
					if (string.IsNullOrEmpty(vDownloaders[i].error) && vDownloaders[i].assetBundle != null)
					{
						vDone[i] = true;
						m_dDownloadedBundles[sBundleName] = vDownloaders[i].assetBundle;
						OnDownloadDoneWithSuccess(vDownloaders[i], sBundleName);
					}
					else
					{
						string sError = vDownloaders[i].error; 
						if (vDownloaders[i].assetBundle == null)
						{
							sError = "Null Asset bundle. check if there is a file in the URL";
						}

						OnDownloadDoneWithError(vDownloaders[i], sBundleName);
						sDownloadError += "\n [" + sBundleName + "]" + sError;
						bRequestRestartDownload = true;
						vDownloaders[i].Dispose();
						vDownloaders[i] = null;
						
						bAllDone = false;
					}
				}
				else
				{

					bAllDone = false;
				}
            }

			// All failures from this pass are reported together. After a two-second wait only the
			// cleared slots are requested again; slots still running or already done are left
			// alone.
			if (bRequestRestartDownload)
			{
				OnDownloadError(sDownloadError);
				yield return new WaitForSeconds(2.0f);
				sDownloadError = string.Empty;
				bRequestRestartDownload = false;


				
				StartDownload(vDownloaders, vBundlesToDownload, versionInfo, true, BundleId);
			}
			else if(bAllDone)
			{
				 break;
			}

			yield return null;
		}

		
		OnFinishDownload(BundleId);
		DumpAssets(vBundlesToDownload);

        // Failed slots are already null, so this disposes the successful requests; their bundles
        // stay in m_dDownloadedBundles.
        for(int i = 0; i < vDownloaders.Length; ++i)
        {
			if( vDownloaders[i] != null )
			{
            	vDownloaders[i].Dispose();
			}
		}

        m_vDownloaders = null;
		
		if (m_pFirstInstance == null)
		{
			m_pFirstInstance = this;
		}
	}
	
	/// <summary>
	/// Fills only null slots, so a restart reissues just the failed bundles. Each request uses the
	/// URL from MakeDownloadURL with the bundle id as cache version, and the URL is marked as used
	/// in the cache.
	/// </summary>
	private void StartDownload(WWW[] vDownloaders, string[] vBundlesToDownload, string sVersionInfo, bool bIsRestart, int iBundleId)
	{
		bool bHasNonCachedFile = false;
		string sLog = string.Empty;
		
		for(int i = 0; i < vDownloaders.Length; ++i)
		{
			string sBundleName = vBundlesToDownload[i];
			if (vDownloaders[i] == null)
			{
				string sUrl = MakeDownloadURL(sVersionInfo, sBundleName);
				
				// The cache is queried before the request is made, so the log and the new-content
				// flag show whether the bundle will come from disk.
				bool bIsCached = Caching.IsVersionCached(sUrl, BundleId);
				
				if (!bIsCached)
				{
					bHasNonCachedFile = true;
					sLog += "\n - Download sBundleName[" + sBundleName + "] sUrl[" + sUrl + "] bIsCached[" + bIsCached + "]";
				}
				else
				{
					sLog += "\n - CACHED sBundleName[" + sBundleName + "] file[" + sUrl + "] bIsCached[" + bIsCached + "]";
				}
				
				OnStartDownloadOneBundle(sUrl, BundleId, bIsCached);
				vDownloaders[i] = WWW.LoadFromCacheOrDownload(sUrl, m_iBundleId);
				Caching.MarkAsUsed(sUrl, BundleId);
				
				// Flushes the log in batches. With five new slots, entries go out after slot 0,
				// then after slots 1 to 3, and the last one after the loop.
				if (i % 3 == 0)
				{
					Debug.Log("Start download asset bundles with id[" + BundleId + "]" + sLog);
					sLog = string.Empty;
				}
			}
		}
		
		if (sLog != string.Empty)
		{
			Debug.Log("Start download asset bundles with id[" + BundleId + "]" + sLog);
		}
		
		DumpCacheInfo();
		// The start event and the new-download flag belong to the first pass only, so retries do
		// not raise the event again.
		if (!bIsRestart && bHasNonCachedFile)
		{
			m_bDownloadedSomethingNew = true;
		    if (m_evtOnBundlesDownloadStart != null) m_evtOnBundlesDownloadStart();
		}
		
		// Runs after every pass, restarts included, and leaves StartedDlAssetBundleId equal to the
		// current id.
		PrepareToDownloadWithId(BundleId, bHasNonCachedFile);
	}
	
	protected virtual void OnStartDownload()
	{
	}
	protected virtual void OnStartDownloadOneBundle(string sUrl, int iNumber, bool bIsCached)
	{
		
	}
	
	
	protected virtual void OnDownloadDoneWithSuccess(WWW pBundle, string sBundleName)
	{
	}
	protected virtual void OnDownloadDoneWithError(WWW pBundle, string sBundleName)
	{
		string sError = pBundle.error;
		if (pBundle.assetBundle == null)
		{
			sError = "Null Asset bundle. check if there is a file in the URL";
		}
		
		Debug.LogError("OnDownloadFail sBundleName[" + sBundleName + "] sError[" + sError + "]");
	}
	protected virtual void OnDownloadError(string sError)
	{
		Debug.LogError(">> OnDownloadError " + sError);
	}
	
	
	protected virtual void OnFinishDownload(int iBundleId)
	{
		if (m_bDownloadedSomethingNew)
		{
			if (m_evtOnbundlesDownloadFinish != null) m_evtOnbundlesDownloadFinish();
		}
		
		FinishedDlAssetBundleId = iBundleId;
		DumpCacheInfo();
	}
	
	private void DumpCacheInfo()
	{
		Debug.Log("Caching Dump enabled[" + Caching.enabled + "] ready[" + Caching.ready + "] expirationDelay[" + Caching.expirationDelay + "] maximumAvailableDiskSpace[" + Caching.maximumAvailableDiskSpace + "] spaceFree[" + Caching.spaceFree + "] spaceOccupied[" + Caching.spaceOccupied + "]");
	}
	
	/// <summary>
	/// Picks a hook by comparing the current id with the persisted ids. Example: started 5,
	/// finished 5, current 5 with an uncached file gives OnDownloadAgain. Started 5, finished 4
	/// gives OnDownloadIncompleteBundles. Current 6 gives OnDownloadNewContent. Nothing uncached at
	/// the same id gives OnDownloadFromCache.
	/// </summary>
	private void PrepareToDownloadWithId(int iCurrentBundleId, bool bHasNonCachedFile)
	{
		if (StartedDlAssetBundleId != iCurrentBundleId)
		{
			OnDownloadNewContent();
		}
		else if (bHasNonCachedFile)
		{
			if (StartedDlAssetBundleId == FinishedDlAssetBundleId)
			{
				OnDownloadAgain();
			}
			else
			{
				OnDownloadIncompleteBundles();
			}
		}
		else
		{
			OnDownloadFromCache();
		}
			
		// Written after the hook runs, so the hook still sees the previous started id.
		StartedDlAssetBundleId = iCurrentBundleId;
	}
		
	
	/// <summary>
	/// Clears the whole Unity bundle cache when the bundle id differs from the last started one;
	/// the log shows the old and new ids.
	/// </summary>
	protected virtual void OnDownloadNewContent()
	{
		Caching.CleanCache();
		Debug.LogError("Download New content. Cleanning cache old[" + StartedDlAssetBundleId + "] new[" + BundleId + "]");
	}
	
	protected virtual void OnDownloadAgain()
	{
	}
	
	protected virtual void OnDownloadIncompleteBundles()
	{
	}
	
	protected virtual void OnDownloadFromCache()
	{
	}
	
	/// <summary>
	/// Called once per polling pass, so iTick counts frames. With logging on, slot states are
	/// written every 200 passes. Each read is wrapped so that an exception from one request still
	/// lets the other slots be logged.
	/// </summary>
	private void DebugDownload(WWW[] vDownloaders, int iTick)
	{
		if (Input.touchCount > 0)
		{
			foreach (Touch touch in Input.touches)
			{
				if (touch.phase == TouchPhase.Began)
				{
					m_bPrintLogs = !m_bPrintLogs; 
				}
			}
		}
		
		
		if (iTick % 200 == 0)
		{
			if (m_bPrintLogs)
			{
				
				string sLog = string.Empty;
				for(int i=0; i < vDownloaders.Length; ++i)
				{
					if (vDownloaders[i] == null)
					{
						sLog += "\n " + i + ". is NULL";
					}
					else
					{
						try
						{
							sLog += "\n " + i + ". er[" + vDownloaders[i].error + "] done[" + vDownloaders[i].isDone + "]";
						}
						catch(Exception e)
						{
							sLog += "\n " +  i + ". ERROR[" + e.Message + "]";
						}
					}
				}		
				Debug.Log(sLog);
			}
		}
	}
	private void DumpAssets(string [] vBundlesToDownload)
	{
		
	}
	
	
	
    public bool HasError()
    {
        return !string.IsNullOrEmpty(m_sDownloadErrorMessage);
    }

    public string GetErrorMessage()
    {
        return m_sDownloadErrorMessage;
    }

    /// <summary>
    /// Returns null when no bundle with that name has been downloaded; when a type is given, only
    /// an asset of that type is looked up.
    /// </summary>
    protected Object _Load(string sBundleName, string sName, System.Type eType = null)
    {
        AssetBundle pBundle = GetBundle(sBundleName);
        if (pBundle != null)
        {
            if (eType != null)
            {
                return pBundle.Load(sName, eType);
            }
            return pBundle.Load(sName);
        }

        return null;
    }
	
    protected AssetBundle GetBundle(string sBundleName)
    {
        AssetBundle pBundle;
        if (m_dDownloadedBundles.TryGetValue(sBundleName, out pBundle))
        {
            return pBundle;
        }
        return null;
    }

    /// <summary>
    /// Averages progress over non-null slots. Example: slots at 0.5 and 1.0 plus one null slot give
    /// 0.75. Reports 1 when no download runs or when every slot is null.
    /// </summary>
    public float GetDownloadProgress()
    {
        if (m_vDownloaders == null)
        {
            return 1.0f;
        }
        float fProgress = 0;
        float fValidDownloaders = 0;
        for (int i = 0; i < m_vDownloaders.Length; ++i)
        {
            if (m_vDownloaders[i] != null)
            {
                fProgress += m_vDownloaders[i].progress;
                ++fValidDownloaders;
            }
        }

        if (fValidDownloaders == 0)
        {
            fProgress = 1;
        }
        else
        {
            fProgress /= fValidDownloaders;
        }
        return fProgress;
    }

    public bool IsDownloading()
    {
        return m_vDownloaders != null;
    }

    /// <summary>
    /// A downloaded bundle always wins. Otherwise the bundle name is matched by index in
    /// GetBundleTypesAll, and the asset is read from Resources at the paired folder plus sName.
    /// Returns null when the name matches no entry, so both arrays must keep the same order.
    /// </summary>
    public Object Load(string sBundleName, string sName, System.Type eType = null)
    {
        Object pObject = null;

        if (m_dDownloadedBundles.ContainsKey(sBundleName))
        {
            return _Load(sBundleName, sName, eType);
        }

        if (pObject == null)
        {
            // search files in the same path on the unity folders
            string sResPath = null;
            string[] vBundleTypesAll = GetBundleTypesAll();
            string[] vResEquivalentPath = GetResourcesEquivalentPath();
            for (int i = 0; i < vResEquivalentPath.Length; ++i)
            {
                if (vBundleTypesAll[i].Equals(sBundleName))
                {
                    sResPath = vResEquivalentPath[i] + sName;
                    break;
                }
            }

            if (sResPath != null)
            {
                if (eType == null)
                {
                    pObject = Resources.Load(sResPath);
                }
                else
                {
                    pObject = Resources.Load(sResPath, eType);
                }
            }
        }

        return pObject;
    }

    /// <summary>
    /// Usado para recuperar o Resources correto caso o asset tenha vindo de outro diretorio
    /// </summary>
    public Object Load(string sName, System.Type eType = null)
    {
        // Finds the first Resources folder that prefixes sName, strips it and retries by bundle
        // name. For example, with folder "UI/" paired with bundle "ui", "UI/Logo" becomes
        // Load("ui", "Logo"). With no match the full name goes to Resources.
        string sBundleId = null;
        string sNameWithoutEquivalentPath = null;
        string[] vBundleTypesAll = GetBundleTypesAll();
        string[] vResEquivalentPath = GetResourcesEquivalentPath();
        for (int i = 0; i < vResEquivalentPath.Length; ++i)
        {
            if (sName.StartsWith(vResEquivalentPath[i]))
            {
                sNameWithoutEquivalentPath = sName.Substring(vResEquivalentPath[i].Length);
                sBundleId = vBundleTypesAll[i];
                break;
            }
        }

        if (sBundleId != null)
        {
            return Load(sBundleId, sNameWithoutEquivalentPath, eType);
        }
        else
        {
            if (eType == null)
            {
                return Resources.Load(sName);
            }
            else
            {
                return Resources.Load(sName, eType);
            }
        }
    }
}

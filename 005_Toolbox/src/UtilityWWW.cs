/*
 * Static download manager that shares one request per URL among all objects waiting for it.
 * AddToList first joins a running Downloader for the same URL, then tries the in-memory cache,
 * then a file saved on disk, and only otherwise creates a new Downloader. The Updater coroutine
 * runs on a lazily created singleton and polls the queue at m_fUpdateInterval. It completes
 * finished downloaders, caches and saves successful ones, and deactivates the object once the
 * queue is empty. Disk files are named by the MD5 of their URL inside DATA_FOLDER.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class UtilityWWW : MonoBehaviour {

	public enum ADD_RESULT{
		NotLoadable,
		AddedToList,
		LoadedFromCache,
		CreatedNew,
	};
	

	public enum LOAD_STATE{
		NotStarted, //!< Not loaded yet nor loading
		DoneSuccessCache,	//!< Loaded from cache
		Loading, //!< Loading
		Error, //!< Error when loaded
		DoneSuccess, //!< Successfully loaded
		DoneError, //!< Done but with error message
		Canceled
	};

	public const string DATA_FOLDER = "RenrenorDownloadedData";
	
	public delegate void Callback(IObjectToLoad loadedImage);
	protected static UtilityWWW m_Instance = null;
	
	/// <summary>
	/// Seconds between polling passes of the Updater.
	/// </summary>
	public static float  m_fUpdateInterval = 0.25f; 
	
	/// <summary>
	/// Downloaders still running; at most one per URL when added through AddToList.
	/// </summary>
	protected static List<Downloader> m_lThingsToDo = new List<Downloader>();
	/// <summary>
	/// Finished, error-free downloaders kept for reuse by URL.
	/// </summary>
	protected static List<Downloader> m_lCache = new List<Downloader>();
	
	public static UtilityWWW Instance{
		get {
			if (m_Instance == null){
				GameObject pObject = new GameObject("UtilityWWW");
				m_Instance = pObject.AddComponent<UtilityWWW>();
			}
			return m_Instance;
		}
	}
	
	/// <summary>
	/// Only the change from empty to non-empty starts the Updater, so a single coroutine runs while
	/// the queue has work.
	/// </summary>
	protected static void AddImageLoader(Downloader pDownloader) {
		bool bWasEmpty = m_lThingsToDo.Count <= 0;
		m_lThingsToDo.Add(pDownloader);
		if (bWasEmpty) {
			Instance.gameObject.active = true;
			Instance.StartCoroutine(Updater());
		}
		
	}
	
	protected static System.Collections.IEnumerator Updater(){
		while (true){
			int iSize = m_lThingsToDo.Count;
			int i = 0;
			// On removal the index stays and the size shrinks, so the element shifted into slot i
			// is checked next.
			while (i < iSize) {
				Downloader downloader = m_lThingsToDo[i];
				if (downloader.IsLoaded()){
					// Caching happens before CompleteLoad. The disk write comes after it but
					// before ClearObjects, because SaveDownloader needs the first waiting object.
					if (downloader.UseCache() && !downloader.HasError()){
						m_lCache.Add(downloader);
					}

					m_lThingsToDo.RemoveAt(i);	
					downloader.CompleteLoad();
					
					if (!downloader.HasError()){
						SaveDownloader(downloader);
					}
					
					downloader.ClearObjects();
					
					--iSize; 
				} else {
					++i;
				}
			}
			
			if (m_lThingsToDo.Count == 0) {
				Instance.gameObject.active = false;
				break;
			} else {
				yield return new WaitForSeconds(m_fUpdateInterval);
			}
		}
	}
	
	public static void ClearCache() {
		m_lCache.Clear();
	}
	
	/// <summary>
	/// Destroys only the component; the next Instance access creates a new GameObject.
	/// </summary>
	public static void Delete(){
		m_lCache.Clear();
		m_lThingsToDo.Clear();
		UnityEngine.Object.Destroy(m_Instance);
		m_Instance = null;
	}
	
	public static void ClearCache(Type type) {
		if (type==null){
			return;
		}
		
		// Runs backwards so that removals do not skip entries.
		for (int i=m_lCache.Count-1; i>=0; --i) {
			if (m_lCache[i].m_Type == type){
				m_lCache.RemoveAt(i);
			} 
		}
	}
	
	public static void ClearCache<T>() where T : IObjectToLoad{
		ClearCache(typeof(T));
	}
	
	
	public static void ClearCacheDisk()
	{
		FileManager.DeleteDirectory(DATA_FOLDER);
	}
	
	
	public static void CancelAllDownloads() {
		for (int i=0; i<m_lThingsToDo.Count; ++i) {
			m_lThingsToDo[i].CancelAll();
		}
		
		m_lThingsToDo.Clear();
	}
	
	public static bool Cancel (IObjectToLoad obj) {
		for (int i=0; i<m_lThingsToDo.Count; ++i) {
			if (m_lThingsToDo[i].Remove(obj)) {
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// A request already loading is rejected. For a URL saved on disk, a cached Downloader is built
	/// from the file and AddToList calls itself again, which then returns LoadedFromCache from
	/// memory.
	/// </summary>
	public static ADD_RESULT AddToList (IObjectToLoad objectToLoad)
	{
		if (!objectToLoad.IsLoadable()){
			objectToLoad.OnLoadError("Not loadable");
			return ADD_RESULT.NotLoadable;
		}
		

		if (objectToLoad.GetLoadState()==LOAD_STATE.Loading) {
			return ADD_RESULT.NotLoadable;
		}
		
		string sUrl = objectToLoad.m_sUrl;
		
		for (int i=0; i<m_lThingsToDo.Count; ++i) {
			Downloader pDownloader = m_lThingsToDo[i];
			if (pDownloader.m_sURL.Equals(sUrl)) {
				pDownloader.AddObjectToLoad(objectToLoad);
				
				return ADD_RESULT.AddedToList;
			}
		}
		
		if (objectToLoad.bUseCache) {
			for (int i=0; i<m_lCache.Count; ++i) {
				Downloader pDownloader = m_lCache[i];
				if (pDownloader.m_sURL.Equals(sUrl)) {
					objectToLoad.ApplyContentValue(pDownloader.GetCacheValue());
					
					if (objectToLoad is ObjectToDownloadBase){
						((ObjectToDownloadBase) objectToLoad).OnLoadFromCache();
					}
					
					return ADD_RESULT.LoadedFromCache;
				}
			}

			// Check Disk
			if (objectToLoad is ISerializableWWW) {
				ISerializableWWW serializableWWW = objectToLoad as ISerializableWWW;

				if (IsSaved(sUrl))
				{
					// cria a referencia e faz recursao
					Downloader downloader = new Downloader(sUrl, false);
					string sName = GetPersistentUrlName(sUrl);
					bool bOldMethod=false;
					
					object value = serializableWWW.ParseBytes(FileManager.LoadFileBytes(sName,bOldMethod));
					downloader.SetCacheValueForced(value);
					
					m_lCache.Add(downloader);
					return AddToList(objectToLoad);
				}
			}
		}
		
		Downloader pNewDownloader = new Downloader(sUrl, true);
		pNewDownloader.AddObjectToLoad(objectToLoad);
		AddImageLoader(pNewDownloader);
		
		return ADD_RESULT.CreatedNew;
	}
	
	public static ADD_RESULT LoadImage(GameObject go, string sUrl) {
		return AddToList(new ImageToDownload(go, sUrl));
	}

	public static bool IsSaved(string sUrl)
	{
		string sFinalFileName = GetPersistentUrlName(sUrl);

		return FileManager.ExistsFile(sFinalFileName);
	}
	public static string GetPersistentUrlName(string sUrl)
	{
		string sFileName = ComputeHash(sUrl);
		return Path.Combine(DATA_FOLDER, sFileName);
	}
	/// <summary>
	/// MD5 of the string's bytes in the default encoding, written as two lowercase hex digits per
	/// byte, giving 32 characters.
	/// </summary>
	public static string ComputeHash(string s){
		HashAlgorithm alg = null;
		
		alg = new MD5CryptoServiceProvider();
		
		if (alg == null)
			return s;


		byte[] vHash = alg.ComputeHash(System.Text.Encoding.Default.GetBytes(s));

		if (vHash != null) {
			StringBuilder sb = new StringBuilder (string.Empty);
			for (int i = 0; i < vHash.Length; ++i)
				sb.Append(vHash[i].ToString("x2"));
			return sb.ToString ();
		} else {
			return s;
		}
	}


	/// <summary>
	/// Serializes with the first waiting object, so a URL is saved only if that object implements
	/// ISerializableWWW.
	/// </summary>
	protected static void SaveDownloader(Downloader pDownloader)
	{
		if (pDownloader != null)
		{
			IObjectToLoad objectReference = pDownloader.GetFirstObject();
			if (objectReference is ISerializableWWW)
			{
				ISerializableWWW serializableObject = objectReference as ISerializableWWW;
				

				byte[] vBytes = serializableObject.ToBytes(pDownloader.GetCacheValue());
				
				string sName = GetPersistentUrlName(pDownloader.m_sURL);
				FileManager.SaveFile(sName, vBytes);
			}
		}
	}
}

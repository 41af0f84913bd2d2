/*
 * Shares one WWW request for a URL among several IObjectToLoad observers. AddObjectToLoad
 * registers each observer and starts it. CompleteLoad then hands every observer either the WWW
 * error or one cached value, which is built by the first observer's GetWWWValue. Once that value
 * is cached, the WWW is disposed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Downloader {

	public const string CANCELED_ERROR = "canceled";

	private WWW m_wwwObject;

	public string m_sURL;

	private List<IObjectToLoad> m_ObjectsToLoad = new List<IObjectToLoad>();

	public System.Type m_Type;

	protected object m_CacheValue;

	public Downloader(string sUrl, bool bAutoStart) {
		m_sURL = sUrl;
		// With bAutoStart false, no request exists, so IsLoaded returns false.
		if(bAutoStart) {
			m_wwwObject = new WWW(sUrl);
		}
	}

	public object GetCacheValue() {
		return m_CacheValue;
	}

	internal void SetCacheValue(object obj) {
		// Caching only happens while a request is held. Disposing and nulling the request
		// afterwards makes IsLoaded and HasError false and makes GetError return null.
		if(m_wwwObject != null) {
			m_CacheValue = obj;
			m_wwwObject.Dispose();
			m_wwwObject = null;
		}
	}

	internal void SetCacheValueForced(object obj) {
		m_CacheValue = obj;
	}

	public bool IsLoaded() {
		return m_wwwObject != null && m_wwwObject.isDone;
	}

	/// <summary> Adds one more IObjectToLoad to download notify list. </summary>
	/// <param name="objectToLoad">Object to nortify when download is complete.</param>
	public void AddObjectToLoad(IObjectToLoad objectToLoad) {
		m_ObjectsToLoad.Add(objectToLoad);

		if(m_Type == null) {
			// The first observer's type is kept; later observers of other types do not change it.
			m_Type = objectToLoad.GetType();
		}

		objectToLoad.SetLoader(this);
		objectToLoad.OnLoadStart();
	}

	/// <summary> Notifies assiciated nobservers that WWW object has  been successfully completed </summary>
	public void CompleteLoad() {
		// The count is read once, so observers added by a callback during this pass are not
		// notified.
		int iCount = m_ObjectsToLoad.Count;

		if(HasError()) {
			string sError = m_wwwObject.error;
			for(int i = 0; i < iCount; i++) {
				m_ObjectsToLoad[i].OnLoadError(sError);
			}
		}
		else {
			UpdateCache();
			for(int i = 0; i < iCount; i++) {
				m_ObjectsToLoad[i].OnLoadDone(GetCacheValue());
			}
		}
	}

	internal void ClearObjects() {
		m_ObjectsToLoad.Clear();
	}

	public bool UseCache() {
		if(m_ObjectsToLoad.Count > 0 && m_ObjectsToLoad[0] != null) {
			return m_ObjectsToLoad[0].bUseCache;
		}
		else {
			return false;
		}
	}

	public void UpdateCache() {
		// Only the first observer turns the WWW into content, and only while the cache is empty,
		// so every observer receives that same object.
		if(m_ObjectsToLoad.Count > 0 && m_ObjectsToLoad[0] != null && m_CacheValue == null) {
			SetCacheValue(m_ObjectsToLoad[0].GetWWWValue(m_wwwObject));
		}
	}

	public bool HasError() {
		return m_wwwObject != null && m_wwwObject.error != null && m_wwwObject.error.Length > 0;
	}

	public string GetError() {
		if(m_wwwObject != null)
			return m_wwwObject.error;
		else
			return null;
	}

	//-- cancelation

	/// <summary> Cancels all loads. </summary>
	public void CancelAll() {
		// Walking backwards stops RemoveAt from shifting entries that have not been visited yet.
		// ObjectToDownloadBase maps the canceled error to Canceled, unless the load never started.
		for(int i = m_ObjectsToLoad.Count - 1; i >= 0; i--) {
			m_ObjectsToLoad[i].OnLoadError(CANCELED_ERROR);
			m_ObjectsToLoad.RemoveAt(i);
		}
		if(m_wwwObject != null) {
			m_wwwObject.Dispose();
		}
	}

	public bool Contains(IObjectToLoad obj) {
		return m_ObjectsToLoad.Contains(obj);
	}

	public bool Remove(IObjectToLoad obj) {
		if(m_ObjectsToLoad.Remove(obj)) {
			obj.OnLoadError(CANCELED_ERROR);
			return true;
		}
		return false;
	}

	//-- debug

	public IObjectToLoad GetFirstObject() {
		if(m_ObjectsToLoad.Count > 0) {
			return m_ObjectsToLoad[0];
		}
		else {
			return null;
		}
	}
}

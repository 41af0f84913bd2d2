using UnityEngine;

/// <summary>
/// One download request for one URL. Its state moves from NotStarted to Loading, then to
/// DoneSuccess, DoneSuccessCache, DoneError, Canceled or Error.
/// </summary>
public abstract class ObjectToDownloadBase : IObjectToLoad {

	protected UtilityWWW.LOAD_STATE m_LoadState;
	protected Downloader m_pDownloader;
	protected bool m_bDoBackup;

	/// <summary>
	/// Increased by every OnLoadStart and never reset. A cache hit does not count as an attempt.
	/// </summary>
	private int m_iAttemptCount;

	protected string sUrl;
	public string m_sUrl {
		get { return sUrl; }
		set { sUrl = value; }
	}

	protected UtilityWWW.Callback Callback;
	public UtilityWWW.Callback m_Callback {
		get { return Callback; }
		set { Callback = value; }
	}

	protected object DefaultValue;
	public object m_DefaultValue {
		get { return DefaultValue; }
		set { DefaultValue = value; }
	}

	public virtual UtilityWWW.ADD_RESULT StartDownload() {
		return UtilityWWW.AddToList(this);
	}

	/// <summary>
	/// Returns false if the loader no longer lists this object. On success, the loader reports
	/// cancellation through OnLoadError, so the callback runs.
	/// </summary>
	public virtual bool CancelDownload() {
		return GetLoader().Remove(this);
	}

#region methods

	/// <summary> Must return target to apply it's content.
	/// The object must be not null. </summary>
	public abstract object GetTarget();

	public virtual bool bUseCache {
		get { return true; }
	}

	/// <summary> Must return content of given WWW object. Applied as the cache value.
	/// If loader wins, might be applied more times. </summary>
	/// <param name="wwwObject">The object to get content from.</param>
	public abstract object GetWWWValue(WWW wwwObject);

	/// <summary> Need to be called to check if load start accept is possible. </summary>
	public virtual bool IsLoadable() {
		// Null or empty URLs are not loadable.
		return sUrl != null && sUrl != "";
	}

	/// <summary> Called on the start of the load. </summary>
	public virtual void OnLoadStart() {
		m_iAttemptCount++;
		m_LoadState = UtilityWWW.LOAD_STATE.Loading;
	}

	/// <summary> Called on the end of the load after the cache value is set. </summary>
	/// <param name="obj">Content value.</param>
	public virtual void OnLoadDone(object obj) {
		// Unlike the error and cache paths, this does not run the callback. Overrides have to call
		// ExecuteCallback.
		m_LoadState = UtilityWWW.LOAD_STATE.DoneSuccess;
	}

	/// <summary> Called on error. This should also call the Execute Callback. </summary>
	/// <param name="sError">Error, Recieved from WWW object.</param>
	public virtual void OnLoadError(string sError) {

		//load was never started
		if(m_LoadState == UtilityWWW.LOAD_STATE.NotStarted) {
			m_LoadState = UtilityWWW.LOAD_STATE.Error;
		}
		//canceled
		else if(sError == Downloader.CANCELED_ERROR) {
			m_LoadState = UtilityWWW.LOAD_STATE.Canceled;
		}
		//error
		else {
			m_LoadState = UtilityWWW.LOAD_STATE.DoneError;
		}

		ExecuteCallback();
	}

	/// <summary> Called when the WWW object is not loaded because there is valid data in cache. </summary>
	internal void OnLoadFromCache() {
		m_LoadState = UtilityWWW.LOAD_STATE.DoneSuccessCache;
		ExecuteCallback();
	}

	/// <summary> Apply loaded content to target.
	/// Override it to implicity cast to appropriate type.
	/// If you use "value as SpecialType" you can return null value. </summary>
	/// <param name="value">Content value. </param>
	public virtual void ApplyContentValue(object value) {
		return;
	}

	/// <summary> Checks if the give value is acceptable by this object. </summary>
	public virtual bool IsValidValue(object value) {
		// The base class rejects every value.
		return false;
	}

	/// <summary> Gets the load state. </summary>
	public UtilityWWW.LOAD_STATE GetLoadState() {
		return m_LoadState;
	}

	/// <summary> Calles the callback with status of the load. </summary>
	protected virtual void ExecuteCallback() {
		if(m_Callback != null) {
			m_Callback(this);
		}
	}
#endregion

#region loader methods

	/// <summary> Called when this object is added to the load queue. </summary>
	public virtual void SetLoader(Downloader loader) {
		m_pDownloader = loader;
	}

	/// <summary> Finds the appropriate Downloader object for the given object. </summary>
	public virtual Downloader GetLoader() {
		return m_pDownloader;
	}

	/// <summary> Gets the atempt count. </summary>
	public virtual int GetAttemptCount() {
		return m_iAttemptCount;
	}
#endregion

	public void SetBackupFile(bool bDoBackup) {
		m_bDoBackup = bDoBackup;
	}

}

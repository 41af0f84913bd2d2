using UnityEngine;

/// <summary>
/// Something a Downloader fetches from a URL and applies to its target when loaded.
/// </summary>
public interface IObjectToLoad
{
	string m_sUrl { get; set; }
	bool bUseCache { get; }

	object GetWWWValue(WWW wwwObject);
	bool IsLoadable();
	void OnLoadStart();
	void OnLoadDone(object obj);
	void OnLoadError(string sError);
	void ApplyContentValue(object value);
	UtilityWWW.LOAD_STATE GetLoadState();
	void SetLoader(Downloader loader);
	Downloader GetLoader();
	int GetAttemptCount();
}

/*
 * Downloads a texture and assigns it as the main texture of a material, clearing the old texture
 * when loading starts. It never uses UtilityWWW's in-memory cache. The callback runs after every
 * completed load, whether or not the texture was applied.
 */
using UnityEngine;


public class MaterialToDownload : ObjectToDownloadBase {
	public MaterialToDownload() {
	}
	
	public MaterialToDownload(Material target, string sUrl, UtilityWWW.Callback callback){
		m_Target = target;
		
		this.sUrl = sUrl;
		Callback = callback;
		
		m_LoadState = UtilityWWW.LOAD_STATE.NotStarted;
	}

	public MaterialToDownload(Material target, string sUrl) : this(target, sUrl, null){
	}

	protected Material m_Target;

	public static void ClearDownloadedTexture(Material mat){
		if (mat != null){
			mat.mainTexture = null;
		}
	}

	public override object GetTarget () {
		return m_Target;
	}

	/// <summary>
	/// False keeps this type out of both the in-memory cache and the disk lookup in
	/// UtilityWWW.AddToList.
	/// </summary>
	public override bool bUseCache {
		get { return false; }
	}

	public override object GetWWWValue(WWW wwwObject){
		return wwwObject.texture;
	}
	
	public override void OnLoadDone(object obj){
		base.OnLoadDone (obj);

		if (IsLoadable()){
			ApplyContentValue(obj);
		}

		ExecuteCallback();
	}

	public override void ApplyContentValue (object value)
	{
		if (IsValidValue(value)){
			m_Target.mainTexture = (Texture) value;
		}
	}
	
	public override bool IsValidValue (object value)
	{
		return value!=null && value is Texture;
	}
	
	public override bool IsLoadable ()
	{
		return base.IsLoadable() && m_Target is Material;
	}
	
	public override void OnLoadStart() {
		base.OnLoadStart ();

		ClearDownloadedTexture(m_Target);
	}
}

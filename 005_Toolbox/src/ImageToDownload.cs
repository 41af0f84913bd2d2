/*
 * Loads a downloaded image into a GameObject, either through its SimpleSprite or through its
 * renderer's main texture. While the request runs, the target renderer is hidden and a pooled
 * loading animation is spawned as its child and faded in. When loading ends or fails, the
 * animation is faded out and despawned. Converting images to and from PNG lets UtilityWWW keep
 * them on disk and rebuild them later.
 */
using UnityEngine;

public class ImageToDownload : GameObjectToDownloadBase, ISerializableWWW {
	/// <summary>
	/// Seconds for the loading animation to fade in or out; despawning is delayed by the same time.
	/// </summary>
	public const float FADE_DURATION=0.2f;
	
	/// <summary>
	/// Renderer state captured at load start; it decides visibility when the target has no parent.
	/// </summary>
	protected bool m_bWasActive;
	/// <summary>
	/// When set, the downloaded image is decoded into a new texture of this format instead of using
	/// the WWW texture.
	/// </summary>
	public TextureFormat? m_eTextureFormat=null;
	protected UIListItemContainer m_pContainer = null;
	protected GameObject m_pLoadingImage=null;
	protected bool m_bAnimateLoading = true;
	/// <summary>
	/// Looked up by name on first use and then shared by every instance.
	/// </summary>
	protected static ManagedSpawnPool m_LoadingObjPool = null;

	public ImageToDownload(GameObject target, string sUrl, UtilityWWW.Callback callback, object defaultValue) : base(target, sUrl, callback, defaultValue){
	}

	public ImageToDownload(GameObject target, string sUrl, UtilityWWW.Callback callback) : base(target, sUrl, callback, null){
	}

	public ImageToDownload(GameObject target, string sUrl) : base(target, sUrl, null, null){
	}

	public ImageToDownload(GameObject target, string sUrl, UtilityWWW.Callback callback, UIListItemContainer pContainer) : this(target, sUrl, callback) {
		SetGifContainer(pContainer);
	}
	public ImageToDownload(GameObject target, string sUrl, UtilityWWW.Callback callback, bool bAnimateLoading) : this(target, sUrl, callback) {
		SetAnimateLoading(bAnimateLoading);
	}

	public static void ClearDownloadedTexture(GameObject gameObject){
		if (gameObject!=null){
			if (gameObject.renderer!=null){
				if (gameObject.renderer.material!=null){
					gameObject.renderer.material.mainTexture = null;
				}
			}
		}
	}

	public GameObject GetLoadingImage(){
		return m_pLoadingImage;
	}

	public static ManagedSpawnPool GetLoadingObjPool() {
		if (m_LoadingObjPool == null) {
			m_LoadingObjPool = PoolManager.Pools.GetPool<ManagedSpawnPool>("LoadingImagePool");
		}
		return m_LoadingObjPool;
	}

	/// <summary>
	/// Example: with ARGB32 set, a new 256x256 texture of that format receives the image bytes.
	/// Without a format, or when the WWW has no texture, the WWW texture is returned as it is.
	/// </summary>
	public override object GetWWWValue (WWW wwwObject){
		Texture texture = wwwObject.texture;

		if (m_eTextureFormat!=null && texture!=null){
			Texture2D texture2D = new Texture2D(texture.width, texture.height, m_eTextureFormat.Value, false);
			wwwObject.LoadImageIntoTexture (texture2D);
			return texture2D;
		}
		return texture;
	}
	
	/// <summary>
	/// Requires a renderer with a material on the target, in addition to the base conditions.
	/// </summary>
	public override bool IsLoadable ()
	{
		if (base.IsLoadable()){
			return m_Target.gameObject.renderer!=null && m_Target.gameObject.renderer.material!=null;
		}
		return false;
	}


	/// <summary>
	/// Visibility is captured before the target is hidden and its texture cleared, so old content
	/// does not show during the load.
	/// </summary>
	public override void OnLoadStart() {
		base.OnLoadStart ();

		m_bWasActive = IsTargetVisible();
		ShowLoadingImage();

		SetTargetVisible(false);
		ClearDownloadedTexture(m_Target); 
	}
	
	public override void OnLoadDone(object obj){
		base.OnLoadDone (obj);

		// The target is shown only if its parent is active, or if it has no parent and was visible
		// before the load.
		if (IsLoadable()){
			Transform tParent = m_Target.transform.parent;
			bool bShow = false;
			if (tParent!=null && tParent.gameObject.active){
				bShow = true;
			} else if (m_bWasActive && tParent == null){
				bShow = true;
			}
			SetTargetVisible(bShow);
		}

		ApplyContentValue(obj);

		ExecuteCallback();
		HideLoadingImage(); 
	}
	public override void OnLoadError (string sError)
	{
		base.OnLoadError (sError);
		HideLoadingImage();
	}

	public override bool IsValidValue (object value)
	{
		return value!=null && value is Texture;
	}
	
	public override void ApplyContentValue(object value){
		if (IsValidValue(value) && IsLoadable()){
			Texture texture = (Texture)value;
			
			// A SimpleSprite receives the texture through its own setter as a Texture2D; otherwise
			// the material's main texture is set directly.
			SimpleSprite pSimpleSprite = m_Target.GetComponent<SimpleSprite>();
			if (pSimpleSprite != null) {
				pSimpleSprite.SetTexture((Texture2D)texture);
			} else {
				m_Target.renderer.material.mainTexture=texture;
			}
		}
	}


	/// <summary>
	/// Spawns at most one animation per instance. It is parented at unit scale, slightly offset on
	/// local z, plays its default animation, and is registered with the list container when one was
	/// given. A visible sprite fades in; a hidden one is unhidden.
	/// </summary>
	protected virtual void ShowLoadingImage() {
		if (!m_bAnimateLoading) {
			return;
		}
		
		if (GetLoadingObjPool()==null){
			Debug.LogWarning("Couldn't Find LOADING GIF Pool.");
			return;
		}

		if (m_pLoadingImage== null){
			GameObject pLoadingImage = GetLoadingObjPool ().Spawn ();
			if (pLoadingImage!=null){
				m_pLoadingImage = pLoadingImage;
				pLoadingImage.transform.parent = m_Target.transform;
				pLoadingImage.transform.localScale = Vector3.one;
				pLoadingImage.transform.localPosition = new Vector3(0,0,-0.05f);
				

				PackedSprite sprite = pLoadingImage.GetComponent<PackedSprite>();
				sprite.PlayAnim(sprite.defaultAnim);
				

				if (m_pContainer!=null){
					m_pContainer.AddChild(GetLoadingImage(), true);
				}

                if (!sprite.IsHidden())
                {
                    VelsaniaFade.DoAlpha(sprite, EZAnimation.ANIM_MODE.FromTo, 0.0f, 1.0f, EZAnimation.linear, FADE_DURATION, 0.0f, null, null);
                }
                else
                {
                    sprite.Hide(false);
                }
			}			
		}
	}
	
	/// <summary>
	/// Removes the animation from the container before fading it out. The pool despawns it after
	/// FADE_DURATION so the fade can finish, and the reference is cleared so a later load spawns a
	/// new one.
	/// </summary>
	protected virtual void HideLoadingImage() {
		if (!m_bAnimateLoading) {
			return;
		}

		if (GetLoadingObjPool()==null){
			Debug.LogWarning("Couldn't Find LOADING GIF Pool.");
			return;
		}
		
		if (m_pLoadingImage!=null){
			

			PackedSprite sprite = m_pLoadingImage.GetComponent<PackedSprite>();
			if (m_pContainer != null){
				m_pContainer.RemoveChild(GetLoadingImage());
                if(sprite.IsHidden()){
                    sprite.Hide(false);
                }
				m_pContainer=null;
			}

            VelsaniaFade.DoAlpha(sprite, EZAnimation.ANIM_MODE.To, 0.0f, EZAnimation.linear, FADE_DURATION, 0.0f, null, null);

			GetLoadingObjPool().Despawn(m_pLoadingImage, FADE_DURATION, true);
			
			m_pLoadingImage=null;

		}
	}

	protected void SetTargetVisible(bool bVisible){
		m_Target.renderer.enabled = bVisible;
	}
 
	protected bool IsTargetVisible(){
		return m_Target.renderer.enabled;
	}

	public void SetGifContainer(UIListItemContainer pContainer) {
		m_pContainer = pContainer;
	}
	public void SetAnimateLoading(bool bAnimateLoading) {
		m_bAnimateLoading = bAnimateLoading;
	}


	/// <summary>
	/// Only Texture2D values are encoded; anything else yields null.
	/// </summary>
	public byte[] ToBytes(object pTarget)
	{
		byte[] bytes = null;
		if (pTarget is Texture2D)
		{
			Texture2D pTexture = (Texture2D)pTarget;
			bytes = pTexture.EncodeToPNG();
		}

		return bytes;
	}
	public object ParseBytes(byte[] vBytes)
	{
		// The 0x0 size is a placeholder; LoadImage resizes the texture to the decoded image.
		Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
		texture.LoadImage(vBytes);
		return texture;
	}
}

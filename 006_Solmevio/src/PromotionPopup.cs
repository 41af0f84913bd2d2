/*
 * Popup advertising the current sale, driven by PromotionsManager. Start sets the localized title,
 * hides the banner, plays the loading spinner and starts a coroutine. The coroutine queues a
 * download of the language-specific banner. When the download finishes, OnBannerLoaded stops the
 * spinner, copies the texture into the banner and adds a clickable button over it. A press closes
 * the popup and performs the sale action: it opens a shop section, sends a friend invite, shows
 * the rate-me popup or opens the store.
 */
using UnityEngine;
using System.Collections;

public class PromotionPopup : BaseInfoPopup
{
	#region MEMBERS

	[SerializeField]
	private SimpleSprite		m_imgBanner;
	[SerializeField]
	private PackedSprite		m_pCircleLoading;
	
	#endregion
	
	#region METHODS
	
	#region SETUP
	private void Start()
	{
		int iTextId = PromotionsManager.GetInstance().SalesLokakiID;
		
		// set title
		m_lblTitle.text = Lokaki.GetText( iTextId );
		
		// offer loading banner
		if( m_imgBanner != null)
		{	
			// hide it 
			m_imgBanner.gameObject.SetActive(false);
		}
		
		if( m_pCircleLoading != null)
		{
			// active the clocks
			m_pCircleLoading.gameObject.SetActive(true);
			m_pCircleLoading.PlayAnim( "Loading" );
		}		
		
		// The download starts from a coroutine, so the URL is read a frame later.
		StartCoroutine(_DownloadImagePopup());
	}

	private void Update()
	{
	}
	
	#endregion
	

	#region UNLOAD!
	/// <summary>
	/// Unloads the banner's asset texture when the popup is destroyed.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if( m_imgBanner != null )
		{
			m_imgBanner.UnloadAssetTexture();
			m_imgBanner = null;
		}

		if( m_pCircleLoading != null)
		{
			m_pCircleLoading = null;
		}
	}
	
	#endregion

	#region IMAGE DOWNLOAD
		
		// Start the Downloading
	private IEnumerator	_DownloadImagePopup()
	{
		// Waits one frame before reading the URL.
		yield return null;
		
		string sPopupBanner = PromotionsManager.GetInstance().SalesBannerPopURL;
		
		// Make sure it's the right language..
		sPopupBanner = sPopupBanner.Replace("<language>",  GameSaver.GetLanguage().ToString() );	
		
		Log( "Downloading Image:" + sPopupBanner);
		// The downloaded image goes to the banner object, and OnBannerLoaded runs when the
		// download ends.
		UtilityWWW.AddToList( new ImageToDownload( m_imgBanner.gameObject, sPopupBanner, OnBannerLoaded));
	}
	
	private void OnBannerLoaded( IObjectToLoad loadedImage)
	{
		// The spinner stops whether or not a texture arrived.
		if( m_pCircleLoading != null)
		{
			// stop the clocks
			m_pCircleLoading.StopAnim();
			m_pCircleLoading.gameObject.SetActive(false);
		}		
		
		if( m_imgBanner != null && m_imgBanner.GetTexture() != null )
		{
			
			Log( "Image Downloaded");

			
			// Copy the texture..
			Texture2D texture = new Texture2D( m_imgBanner.GetTexture().width, m_imgBanner.GetTexture().height, TextureFormat.RGB24 , false );
			// Copies the pixels into a new RGB24 texture, which has no alpha channel. Apply then
			// uploads the pixels before the texture is used.
			texture.SetPixels( m_imgBanner.GetTexture().GetPixels() );
			texture.Apply();
			
			m_imgBanner.SetTexture( texture );
			m_imgBanner.Color = Color.white;
			// Sets the mesh corner colours to white so the banner is shown without tint.
			m_imgBanner.spriteMesh.UpdateColors( Color.white, Color.white, Color.white, Color.white);
			
	
			// UVs are rebuilt in this order: init, pixel dimensions, update, then camera.
			m_imgBanner.InitUVs();
			m_imgBanner.SetPixelDimensions( m_imgBanner.pixelsPerUV );
			m_imgBanner.UpdateUVs();
			m_imgBanner.UpdateCamera();		
			m_imgBanner.gameObject.SetActive(true);
			
			// Create Button
			if( m_imgBanner.GetComponentInChildren<UIButton>() == null )
			{
				// A button is created only if the banner has none among its children, so repeated
				// loads do not stack buttons. It sits on the GUI layer, 0.5 units nearer on z, and
				// its collider matches the banner size.
				UIButton	btnBanner 			= (new GameObject()).AddComponent<UIButton>();
				btnBanner.transform.parent 		= m_imgBanner.transform;
				btnBanner.gameObject.layer 		= LayerMask.NameToLayer("GUI");
				btnBanner.transform.position 	= m_imgBanner.transform.position - new Vector3(0.0f, 0.0f, 0.5f);
				
				BoxCollider	pCollider 			= btnBanner.gameObject.AddComponent<BoxCollider>();
				pCollider.size 					= m_imgBanner.GetSize();	
				btnBanner.SetInputDelegate( OnClickBanner);
			}
			
			Log( "Finished Setting banner");
		}
		
	}
	
	#endregion
	
	#region INTERACTION
		// Callback when the user click the banner. 
	private void OnClickBanner( ref POINTER_INFO ptr)
	{
		// Only press events act. Other pointer events on the banner are ignored.
		if( ptr.evt == Defs.GUI_PRESS_EVENT )
		{
			VelsaniaAudioList.GetInstance().Play( "Click_Negative", 0.0f, null );
		
			// Close this popup!
			Close();
			
			// Get action
			PromotionsManager.ActionType_e eAction = PromotionsManager.GetInstance().SalesAction;
			
			// Create Popup shopping
			ShoppingPopup pShoping = UIPopupManager.GetPopup<ShoppingPopup>( false );
			// Shop sections are checked first. An action that maps to no section and is not
			// invite, rate-me or store does nothing beyond closing the popup.
			SHOPPING_SECTION eSection = ActionToShoppingSection( eAction );
							
			// Do some stuff depending
			if( eSection !=	SHOPPING_SECTION.None )
			{
				pShoping.Open( eSection );
				Log( "OnClickBanner:" + eAction.ToString() );

			}
			else if( eAction == PromotionsManager.ActionType_e.INVITE_FRIEND )
			{
				// OPEN FACEBOOK INVITE
				FriendsManager.Instance.InviteFacebookFriends();
			}
			else if( eAction == PromotionsManager.ActionType_e.SHOW_RATEME)
			{
				DorvenexUtility.ShowRatemePopup();
			}
			else if( eAction == PromotionsManager.ActionType_e.OPEN_ELVOTOR)
			{
				DorvenexUtility.ShowElvotorStore();
			}
			
		}
	}
	
	/// <summary>
	/// Maps the six shop actions to their sections. Any other action returns None.
	/// </summary>
	private	SHOPPING_SECTION	ActionToShoppingSection( PromotionsManager.ActionType_e eAction )
	{
		switch( eAction )
		{
		case PromotionsManager.ActionType_e.OPEN_BANK:
			return SHOPPING_SECTION.Bank;
		case PromotionsManager.ActionType_e.OPEN_ATTACK:
			return SHOPPING_SECTION.Attack;
		case PromotionsManager.ActionType_e.OPEN_DEFENCE:
			return SHOPPING_SECTION.Defense;
		case PromotionsManager.ActionType_e.OPEN_PRODUCTION:
			return SHOPPING_SECTION.Production;
		case PromotionsManager.ActionType_e.OPEN_SHIELD:
			return SHOPPING_SECTION.Shield;
		case PromotionsManager.ActionType_e.OPEN_RECOMMENDED:
			return SHOPPING_SECTION.Recommended;
		}
		return SHOPPING_SECTION.None;
	}

	/// <summary>
	/// Callback when the download of the image has finished or failed..  
	/// </summary>
	private void OnFinishDownload()
	{
		// Hide the loading
		if( m_pCircleLoading != null)
		{
			// stop it
			m_pCircleLoading.StopAnim();
			// Stops and hides the spinner, the same as OnBannerLoaded does on completion.
			m_pCircleLoading.gameObject.SetActive(false);
		}
	}
	
	#endregion
	
	
	///////////////////
	/// DEBUG
	//////////////////
	private void Log( string msg, int priority = 0 )
	{
		// Writes to the UI debug category with the given priority, 0 by default.
		WW.debug.log( WW.debug.cat.UI, msg, priority );
	}
	
	#endregion
	
}

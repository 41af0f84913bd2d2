using UnityEngine;
using System.Collections;

/// <summary>
/// Popup for one paid offer: a downloaded banner, the store price and an optional "seen count /
/// frequency" ribbon. Buying applies the server's returned save data and then closes.
/// </summary>
public class OfferPopup : DorvenexPopupBase 
{
	// Visual Member variable
	[SerializeField] protected OfferMenuButton			m_OfferMenuButton;
	[SerializeField] protected SimpleSprite 			m_imgOfferBanner;
	
	[SerializeField] protected MeshRenderer 			m_smBannerMesh;
	[SerializeField] protected SpriteText 				m_PriceText;
	[SerializeField] protected GameObject				m_ChancesRibborn;
	[SerializeField] protected SpriteText				m_ChancesRibbornText;

	protected OfferTriggerDefs 		m_eTrigger;
	protected OfferItemData			m_pOfferData;
	
	private ShoppingEventListener   m_pShop;

	
	/////////////////////
	/// Initialization
	/////////////////////
	
	public void Prepare( OfferTriggerDefs eTrigger, OfferItemData pOfferData)
	{
		// No offers during fights!
		if(  GameModeChanger.IsFighting())
		{
			// While fighting, nothing is prepared or queued, so the offer is simply dropped rather
			// than delayed.
			return;
		}
		
		m_pOfferData = pOfferData;
		if( m_pOfferData == null )
		{
			// A null offer falls back to the main offer. If that is also null, no loading screen
			// and no queueing take place.
			m_pOfferData = OffersManager.GetInstance().GetMainOffer();
		}
		
		if( m_pOfferData != null )
		{
			m_pOfferData.SetEnabled( true );
			m_eTrigger = eTrigger;
			// Show the loading stuff.. but do not remove any modal stuff
			LoadingScreen.ShowLoading( null, LoadingScreen.INPUT_MODE.BlockAll );
			LoadBanner();
			
			if( IsOpen() == false )
			{
				// Queue only when not already open. Queueing again would call OnQueuFinish and
				// Open a second time.
				Queue( OnQueuFinish );
			}
		}
	}
	
	// Get the banner URL
	public string GetBannerURL()
	{
		// Replace with the current language
		string ret = m_pOfferData.GetBannerURL();
		// Both placeholder spellings are replaced, so a URL with "%language%" or "<language>" gets
		// the current language.
		return ret.Replace("%language%", GameSaver.GetLanguage().ToString() ).Replace("<language>", GameSaver.GetLanguage().ToString() );
	}
	

	//////////////////////////
	/// Visuals
	/////////////////////////

	// Load the image from the Image and set a callback to do anything when the image is downloaded
	private void LoadBanner()
	{
		m_imgOfferBanner.gameObject.SetActive(false);
		// The banner object stays inactive until SetBannerTexture turns it on, so a failed
		// download leaves no empty frame.
		UtilityWWW.AddToList( new ImageToDownload( m_imgOfferBanner.gameObject, GetBannerURL(), OnStoreBannerLoaded ) );
	}
	
	// Callback de la imagen cuando se carga del banner del popup
	private void OnStoreBannerLoaded( IObjectToLoad loadedImage)
	{
		if( m_imgOfferBanner != null && m_imgOfferBanner.GetTexture() != null )
		{
			// Copy the texture..
			Texture2D texture = new Texture2D( m_imgOfferBanner.GetTexture().width, m_imgOfferBanner.GetTexture().height, TextureFormat.RGB24 , false );
			// Pixels are copied into a new RGB24 texture, dropping any alpha channel. GetPixels
			// requires the downloaded texture to be readable.
			texture.SetPixels( m_imgOfferBanner.GetTexture().GetPixels() );
			texture.Apply();
			
			// Restore to original size.
			if( m_imgOfferBanner.IsHidden() )
			{
				m_imgOfferBanner.Hide(false);
			}
	
			SetBannerTexture( texture );
		}
		// Runs whether or not a texture arrived, so the loading screen opened by Prepare is always
		// closed.
		OnBannerDownloaded();
	}
	
	// Set a specific banner texture
	public void SetBannerTexture( Texture2D texture )
	{
		m_imgOfferBanner.gameObject.SetActive(true);
		if( m_smBannerMesh != null)
		{
			m_smBannerMesh.enabled = true;
		}
		
		m_imgOfferBanner.SetTexture( texture );
		m_imgOfferBanner.Color = Color.white;
		
		// The order matters: the UVs are rebuilt for the new texture before pixel dimensions and
		// the camera are updated.
		m_imgOfferBanner.InitUVs();
		m_imgOfferBanner.SetPixelDimensions( m_imgOfferBanner.pixelsPerUV );
		m_imgOfferBanner.UpdateUVs();
		m_imgOfferBanner.UpdateCamera();
	}
	
	// Callback used when the image has been downloaded
	protected void OnBannerDownloaded()
	{
		// Close the loading.. 
		LoadingScreen.CloseLoading();
	}
	
	/////////////////////////////
	// Queue handling stuff. 
	////////////////////////////
	
	// Callback used when the queue have been finished.
	private void OnQueuFinish( UIPopup popup)
	{
		// Open this
		QuabeBex.StoreProduct product = QuabeBex.QuabeBexManager.GetInstance().GetProductByName( m_pOfferData.GetData() );
		// A product that is missing or disabled in the store means the popup never opens, even
		// though it was queued.
		if( product != null && product.IsEnabled() )
		{
			Open();
		}
	}
	
	
	
	///////////////////////
	/// Opening and Closing
	///////////////////////
	
	public override void Open ()
	{
		base.Open ();
	
		// Update trigger count
		if( m_eTrigger != OfferTriggerDefs.None )
		{
			// The trigger is counted only once per Prepare. It is reset to None below, so
			// reopening without Prepare does not count again.
			m_pOfferData.UpdateOfferOpen( m_eTrigger );
		}
		
		m_eTrigger = OfferTriggerDefs.None;
		
		// Get the offer
		QuabeBex.StoreProduct product = QuabeBex.QuabeBexManager.GetInstance().GetProductByName( m_pOfferData.GetData() );
		if( product != null)
		{
			m_PriceText.Text = product.FormattedPrice;
		}
		else
		{
			Debug.LogError("PRODUCT identifier[" + m_pOfferData.GetData() + "] Does not exists!");
		}
		// The ribbon stays hidden at open and is only shown after the show animation finishes, in
		// OnShow.
		SetChances( false );
	}
	
	// Callback used when the popup is openned completely
	override protected void OnShow( EZAnimation anim)
	{
		base.OnShow (anim);
		// Show the times might be seen
		if( m_pOfferData.ShouldShowChancesRibbon() )
		{
			SetChances(true);
		}
	}

	// Set chances
	public void SetChances( bool bEnabled )
	{
		// Set the message to show.. 
		if( bEnabled )
		{
			// Starts almost invisible rather than at zero scale, then bounces up to full size over
			// 0.6 s. Example text: "2 / 5".
			m_ChancesRibborn.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f );
			m_ChancesRibbornText.Text = m_pOfferData.GetFrequencyCount() + " / " + m_pOfferData.GetFrequency();
			AnimateScale.Do( m_ChancesRibborn, EZAnimation.ANIM_MODE.To, new Vector3(0.001f, 0.001f, 0.001f ), new Vector3(1.0f, 1.0f, 1.0f), EZAnimation.bounceOut, 0.6f, 0.0f);
		}
		
		m_ChancesRibborn.SetActive( bEnabled );
	}
	
	////////////////////
	/// UI Callbacks
	////////////////////
	
	// Callback when the Item is being purchased
	public void OnClickBuy()
	{
		QuabeBex.StoreProduct product = QuabeBex.QuabeBexManager.GetInstance().GetProductByName( m_pOfferData.GetData() );
		if( product != null )
		{
			m_pShop = new ShoppingEventListener( product.Name, OnCompletePurchase );
			m_pShop.DoBuy();
		}
	}


#region Scene events
	
	public void OnCompletePurchase()
	{
		if( m_pShop != null )
		{
			m_pShop.Clear();
		}
		// The listener is released before the result is read, so a second purchase starts from a
		// fresh listener.
		m_pShop = null; 

		// Update TEH pending data!
		JsonObjectHelper result = StoreManager.GetLastJsonPurchaseResult();
		if( result == null)
		{
			// With no purchase result, the offer is neither finished nor closed, and the popup
			// stays open.
			return;
		}
		
		Hashtable jsonResult = result.GetHastable("result");
		if( jsonResult != null )
		{
			if( jsonResult.ContainsKey("hero_save"))
			{	
				// Each save section is applied only if the server sent it. Missing keys leave that
				// local data unchanged.
				Player.GetInstance().GetHeroData().FromJson((string)jsonResult["hero_save"]);
			}
			
			if(jsonResult.ContainsKey("army_save"))
			{
				Player.GetInstance().GetArmyData().FromJson(  (string) jsonResult["army_save"]);
			}
			
			if( jsonResult.ContainsKey("collectable_save"))
			{
				UnitsSkinManager.GetInstance().LoadAvailableSkins( (string)jsonResult["collectable_save"]);
			}
			
			if(jsonResult.ContainsKey("player_save"))
			{
				Player.GetInstance().GetData().FromOfferJson((string)jsonResult["player_save"]);
			}
		}
		
			
		// The offer is finished and closed even when "result" was absent, as long as a purchase
		// result existed.
		m_pOfferData.OnTimeFinish();

		Close();
	}
#endregion
}

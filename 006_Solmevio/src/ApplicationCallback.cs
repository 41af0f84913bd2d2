/*
 * Handles application lifecycle callbacks. On quit it clears the web cache, raises the quit event
 * and blanks the screen. On resume it resynchronises pending store purchases and schedules
 * launch-URL handling. Each frame it watches Escape to offer a quit confirmation. Start stores the
 * instance statically so DoLaunchSynch works from static callers; until Start runs, DoLaunchSynch
 * does nothing.
 */
using UnityEngine;

public class ApplicationCallback : MonoBehaviour
{
	private static bool bStartCalled = false;

	private static ApplicationCallback m_pApplicationCallback = null;

	private void Start()
	{
		m_pApplicationCallback = this;
	}

	private void OnApplicationQuit()
	{
		UtilityWWW.ClearCache();

		EventsHelper.QuitGameEvent();

		StartCoroutine("MakeBlackScreen");
	}

	// Called when the status is going to be pause
	private void OnApplicationPause(bool paused)
	{
		// A false flag means the application is resuming.
		if(!paused)
		{
			if( !StoreManager.IsBuyingItem() && StoreManager.HasPendentPurchase() )
			{
				// While items are still downloading, synchronisation is deferred by subscribing
				// OnRequestProductCallback to the download-complete delegate.
				if( StoreManager.IsDownloadingItens() )
					StoreManager.m_pOnDownloadComplete += OnRequestProductCallback;
				else
					StoreManager.SynchronizePurchase(null);
			}

			if(!StoreManager.IsBuyingItem())
			{				
				// Invoke looks the method up by name, so renaming SynchLaunchedURL would silently
				// stop this delayed call.
				Invoke("SynchLaunchedURL", 1.1f);
			}

			BridaBex.Wrappers.Util.RenrenorUtilWrapper.SetImmersive();
		}
		else
		{
			RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnApplicationPause, true );
		}
	}

	public static void DoLaunchSynch()
	{
		if (m_pApplicationCallback != null)
		{
			m_pApplicationCallback.SynchLaunchedURL();
		}
	}

	// Treats the URL that the player has used to launch the game
	public void SynchLaunchedURL()
	{
	}

	// Pegar preferencias
	public string GetPref(string sKey)
	{
		// Reading clears the key, so each stored value is returned once; a missing key yields
		// "none", and newlines become spaces.
		string sValue = PlayerPrefs.GetString(sKey, "none");
    
		PlayerPrefs.SetString(sKey, string.Empty);
    
		return sValue.Replace("\n"," ");
	}
    
	private void OnRequestProductCallback()
	{
		if( StoreManager.HasPendentPurchase() )
			StoreManager.SynchronizePendendPurchase(null);
	}

	protected void Update()
	{
		CheckPlayerInputQuitGame();
	}

	private void CheckPlayerInputQuitGame()
	{
		// Escape opens the popup only when the popup manager reports no popup in use.
		if( Input.GetKeyDown( KeyCode.Escape ) && UIPopupManager.GetInstance().IsFreePopup() )
		{
			GenericPopup pPopup = GenericPopup.Spawn();
			pPopup.ShowYesCancel( Lokaki.GetText( 1110 ) /* Lokaki.GetText_Id_1110 */, 
			                      Lokaki.GetText( 1111 ) /* Lokaki.GetText_Id_1111 */, 
			                      OnConfirmQuitGame, null, Lokaki.GetText( 223 ) /* Lokaki.GetText_Id_223 */, Lokaki.GetText( 224 ) /* Lokaki.GetText_Id_224 */ );
		}
	}

	private void OnConfirmQuitGame()
	{
		AudioListener.pause = true;
		StartCoroutine("MakeBlackScreen");
		Debug.Log( "QUITTING GAME..." );
	}

	private System.Collections.IEnumerator MakeBlackScreen()
	{
		Camera[] allCameras = Camera.allCameras;
		for ( int i=0 ; i<allCameras.Length ; i++ )
		{
			allCameras[i].enabled = false;
		}
		// Cameras are disabled first so the brief wait leaves a blank screen before
		// Application.Quit.
		yield return new WaitForSeconds( 0.2f );

		Debug.Log( "QUIT GAME..." );
		Application.Quit();
	}
}

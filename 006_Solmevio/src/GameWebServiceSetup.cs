/*
 * Wires the web-service layer to the game's UI when Start runs. With the BestHttp engine it keeps
 * the HTTP update delegator object alive, and it registers loading and connection-lost popup
 * delegates. It also marks two actions to reload on connection errors. Retry resends the failed
 * request object, while reload restarts the game.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using System;

public class GameWebServiceSetup : MonoBehaviour
{
	public GameObject m_HTTPUpdateDelegator;
	
	private Dictionary<string, ConectionErrorSetting> m_lConectionErrorSettings;
	
	private void Start()
	{
		if( WebServiceScript.GetInstance().WSEngine == WebServiceEngine.BestHttp )
		{
			// With the BestHttp engine this object is required; a missing reference stops setup
			// with an exception before any delegate is registered.
			if( m_HTTPUpdateDelegator == null )
			{
				throw new Exception( "m_HTTPUpdateDelegator can't be null" );
			}
		
			GameRestarter.AddDontDestroy( m_HTTPUpdateDelegator, false );
		}
		
		WebServiceScript.GetInstance().SetDelegates( ShowLoading, CloseLoading, ShowRetry, ShowReload );
		
		// Rebuilt on each Start and handed to WebServiceScript; the same two actions also restart
		// immediately in BestHttpWebService.
		m_lConectionErrorSettings = new Dictionary<string, ConectionErrorSetting>();
		m_lConectionErrorSettings.Add( "requestPlayerBaseData", ConectionErrorSetting.RELOAD );
		m_lConectionErrorSettings.Add( "requestOpponent", ConectionErrorSetting.RELOAD );
		
		WebServiceScript.GetInstance().SetConnectionErrorSetting( m_lConectionErrorSettings );
	}
		
	/// <summary>
	/// pRoute is the route; actions marked invisible never block input with the loading screen.
	/// </summary>
	private void ShowLoading( object pRoute )
	{
		if( !WebServiceScript.GetInstance().IsActionInvisible( pRoute.ToString() ) )
		{
			LoadingScreen.ShowLoading( Lokaki.GetText( 133 ), LoadingScreen.INPUT_MODE.BlockAll );
		}
	}
	
	private void CloseLoading( object pRoute )
	{
		if( !WebServiceScript.GetInstance().IsActionInvisible( pRoute.ToString() ) )
		{
			LoadingScreen.CloseLoading();
		}
	}
	
	private void ShowRetry( object pRequest )
	{
		WebServiceHandler.CallConnectionLostPopup(
			Lokaki.GetText( 13 ),
			Lokaki.GetText( 131 ),
			Lokaki.GetText( 382 ),
			() => { OnConfirmRetry( pRequest ); } );
	}
	
	/// <summary>
	/// pRequest is ignored here; confirming restarts the game rather than resending the request.
	/// </summary>
	private void ShowReload( object pRequest )
	{
		WebServiceHandler.CallConnectionLostPopup(
			Lokaki.GetText( 13 ),
			Lokaki.GetText( 131 ),
			Lokaki.GetText( 382 ),
			OnConfirmReload );
	}
	
	/// <summary>
	/// Resends the same request object; pRequest must be an HTTPRequest, otherwise the cast throws.
	/// </summary>
	public void OnConfirmRetry( object pRequest )
	{
		( (HTTPRequest)pRequest ).Send();
	}
	
	public void OnConfirmReload()
	{
		GameRestarter.Restart();
	}
}

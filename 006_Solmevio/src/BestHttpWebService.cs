/*
 * Sends signed POST requests through BestHTTP and routes each reply back to the caller's handlers.
 * CallAction builds the request, and LoadRequestData adds the fields and the signature. Then
 * either a cached result is replayed, or the request is sent while a loading-tolerance coroutine
 * runs. OnRequestFinished stops that coroutine, clears the processing flag, parses the reply and
 * calls the handler and then the callback. Successes are cached, and unhandled failures lead to a
 * restart or a connection-error popup.
 */
using UnityEngine;
using BestHTTP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

public class BestHttpWebService : WebServiceBase
{
	public BestHttpWebService()
		: base()
	{ }
	
	#region LoadingTolerance
	/// <summary>
	/// Waits in 0.2-second steps and calls delOnTimeOut with the route once the summed time reaches
	/// fDefaultTimeOut; with the 3-second default that is about fifteen waits. It ends early only
	/// if OnRequestFinished stops it.
	/// </summary>
	private IEnumerator HandleLoadingTolerance( Action<object> delOnTimeOut, string route, float fDefaultTimeOut = 3f )
	{
		float fElapsedTime = 0f;
		float fIncrement = 0.2f;
		while( true )
		{
			fElapsedTime += fIncrement;			
			yield return new WaitForSeconds( fIncrement );
			
			if( fElapsedTime >= fDefaultTimeOut )
			{
				delOnTimeOut( route );
				yield break;
			}
		}
	}
	
	/// <summary>
	/// The loading screen appears only when a request outlasts the tolerance, so quick replies
	/// never show it; with no show-loading delegate set nothing happens.
	/// </summary>
	protected void OnRequestToleranceTimeOut( object route )
	{
		if( m_ShowLoadingDel != null )
		{
			Log( "OnRequestToleranceTimeOut:" + route );
			m_ShowLoadingDel( route );
		}
	}
	#endregion
	
	/// <summary>
	/// Resends the same HTTPRequest object passed in obj; action is not used, and a null obj does
	/// nothing.
	/// </summary>
	protected override void Retry( string action, object obj = null )
	{
		if( obj != null )
		{
			( ( HTTPRequest )obj ).Send();
		}
	}
	
	/// <summary>
	/// The signature covers ctag, version info and then the param values in enumeration order, not
	/// the keys, and it uses the uncompressed values. A param key of "ctag" or "ci" makes
	/// Dictionary.Add throw. The signature is returned so CallAction can look up a cached result.
	/// </summary>
	private string LoadRequestData( HTTPRequest pRequest, Dictionary<string, string> param )
	{		
		Dictionary<string, string> paramList = new Dictionary<string, string>();
		paramList.Add( "ctag", m_sCtag );
		paramList.Add( "ci", m_sVersionInfo );
		string raw = m_sCtag + m_sVersionInfo;
		if( param != null )
		{
			foreach( KeyValuePair<string, string> pair in param )
			{
				paramList.Add( pair.Key.ToString(), pair.Value.ToString() );
				raw += pair.Value.ToString();
			}	
		}
	
		bool compression = false;
		if( !ForceUncompressionMode && WebServiceHandler.ServerDefs != null && WebServiceHandler.ServerDefs.GetCompactRequestStatus() == 1 )
			compression = true;
	
		int iCompressedData = 0;
		foreach( KeyValuePair<string, string> pair in paramList )
		{
			string sData = pair.Value;
			string key = pair.Key;
			
			// Only values longer than 30 characters are compressed; for example, a 40-character
			// ctag and a 10-character version give a count of 1, which goes out in header "b".
			if( compression && sData.Length > 30 )
			{
				sData = StringCompressionUtility.Compress( sData );	
				iCompressedData++;
			}
			
			pRequest.AddField( pair.Key, sData );
		}

		if( compression )
		{
			pRequest.AddHeader( "b", iCompressedData.ToString() );
		}
		
		string sSignature = GenerateSignature( raw );
		pRequest.AddHeader( "sig", sSignature );	
		return sSignature;
	}

	private void OnRequestFinished( HTTPRequest pRequest, HTTPResponse pResponse, string act, WebServiceScript.ResultHandler resultHandler, WebServiceScript.ResultHandler callback, IEnumerator pTimeOutHandler )
	{
		LogRequestTime( Time.realtimeSinceStartup - m_fRequestStart );
		// Stopping the tolerance coroutine first keeps the loading screen from being shown after
		// the reply has arrived.
		StopCoroutine( pTimeOutHandler );
		
		switch( pRequest.State )
		{
	        case HTTPRequestStates.Initial:
	            Log( "Request Start! " + pRequest.CurrentUri );
	            break;
				
        	case HTTPRequestStates.Finished:
	            LogWarning( act + "]" + "Request Finished Successfully!\n" );
	            break;
			
	        case HTTPRequestStates.Error:
	            string sRequestError = "Request Finished with Error! " + ( pRequest.Exception != null ? ( pRequest.Exception.Message + '\n' + pRequest.Exception.StackTrace ) : "No Exception" );
	            LogError( sRequestError );
			
				if( IsMonitored( act ) )
				{
					int iPlayerId = Player.GetInstance().GetData().GetId();
					WebServiceHandler.GetInstance().StoreLog( Defs.LogType.WSErrorLog, "Parse Error (" + iPlayerId + ")", "Error triggered when calling action " + act, sRequestError, null );
				}

	            break;

	        case HTTPRequestStates.Aborted:
	            LogWarning( "Request Aborted!" );
	            break;

	        case HTTPRequestStates.Processing:
	            LogWarning( "Request is Processing!" );
	            break;

	        // Ceonnecting to the server is timed out.
	        case HTTPRequestStates.ConnectionTimedOut:
	            LogError( "Connection Timed Out!" );
	            break;

	        // The request didn't finished in the given time.
	        case HTTPRequestStates.TimedOut:
	            LogError( "Processing the request Timed Out!" );
	            break;
		}
		
		m_bProcessingRequest = false;
		
		string sError;
		int iErrorCode;
		JsonObjectHelper json;
		// Parsing runs for every request state, including errors and timeouts; Response is
		// null-checked before DataAsText is read.
		if( ParseResponse( pRequest.Response != null ? pRequest.Response.DataAsText : null, out sError, out iErrorCode, out json ) )
		{
			// Process events when the request has successfully parsed
			if( m_CloseLoadingDel != null )
			{
				m_CloseLoadingDel( pRequest );
			}
			
			List<string> header = pRequest.GetHeaderValues( "sig" );
			string sResponseSignature = string.Empty;
			if( header != null )
				sResponseSignature = header[ 0 ];
				
			// Parse the server response
			string value = json.GetString( "result", null );
			
			if( resultHandler != null )
			{
				resultHandler( iErrorCode, act, value, json );
			}
			
			if( callback != null )
			{
				callback( iErrorCode, act, value, json );
			}
			
			// Stored after both handlers have run, keyed with the "sig" header value, or an empty
			// string when that header is absent.
			RegisterCachedRequest( sResponseSignature, iErrorCode, act, value, json );
			
			// Since the result is handled at this point free the memory by setting the json object to null
			json = null;
			
			if( value == "ERROR_REQUEST_INVALID" )
			{
				Log( "Could not complete the request: " + act );
			}
		}
		else
		{
			// When OnRequestError reports the failure as silent, the handlers, popups and logging
			// below are all skipped.
			bool bSilent = OnRequestError( act, pRequest );
			if( bSilent )
			{
				return;
			}
			
			bool bShowErrorPopup = true;
			
			if( resultHandler != null )
			{
				resultHandler( iErrorCode, act, sError, json );
			}
			
			if( callback != null )
			{
				callback( iErrorCode, act, sError, json );
			}
			
			// Actions in the failure tolerance list still reach their handlers but get no popup or
			// restart.
			if( m_ActionFailureToleranceList.Contains( act ) )
			{
				bShowErrorPopup = false;
			}
			
			if( bShowErrorPopup )
			{
				// These two actions restart at once instead of showing the popup first.
				if( act == "requestPlayerBaseData" || act == "requestOpponent" )
				{
					RestartApplication();
				}
				else
				{
					ShowConnectionError( RestartApplication );
				}
			}
			
			if( IsMonitored( act ) )
			{
				int iPlayerId = Player.GetInstance().GetData().GetId();
				WebServiceHandler.GetInstance().StoreLog( Defs.LogType.ErrorLog, "Parse Error (" + iPlayerId + ")", "Error triggered when calling action " + act, sError, null );
			}
		}
	}
	
	#region Interface Implementation
	
	public override WWW CallAction( string route, Dictionary<string, string> param, WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null )
	{
		++m_iRequestCount;
		
		m_fRequestStart = Time.realtimeSinceStartup;
		m_bProcessingRequest = true;	
		
		// Created here so the completion delegate can stop it, but started only when the request
		// is really sent.
		IEnumerator builtHandler = HandleLoadingTolerance( OnRequestToleranceTimeOut, route, m_fLagTolerance );
		
		HTTPRequest pRequest = new HTTPRequest( new Uri( m_ControllerUrl + route ), HTTPMethods.Post,
			delegate( HTTPRequest req, HTTPResponse resp ) 
			{
				OnRequestFinished( req, resp, route, handler, callback, builtHandler );
			}
		);
		
		string sSignature = LoadRequestData( pRequest, param );
		CheckClearCacheTriggers( route );
		
		ResultAction_st cachedResult;
		bool bCachedResult = GetCachedRequest( route, sSignature, out cachedResult );
		
		// A cache hit never sends the request; SimulateRequest delivers the stored result to the
		// handler and callback instead.
		if( bCachedResult )
		{
			pRequest = null;
			builtHandler = null;
			
			StartCoroutine( SimulateRequest( cachedResult, handler, callback ) );
		}
		else
		{
			LogWarning( "Request Start! " + pRequest.CurrentUri );
			
			StartCoroutine( builtHandler );
			pRequest.Send();
		}

		// Always returns null; results arrive only through the handler and callback.
		return null;
	}
	
	#endregion
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Prime31;
using UnityEngine;


public class WWWWebService : WebServiceBase
{
	//-------------------------------------------------------------------------
	protected void OnRequestToleranceTimeOut(System.Object route)
	{
		if (m_ShowLoadingDel != null)
			m_ShowLoadingDel(route);
	}

	protected override void Retry(string action, object obj = null)
	{
		throw new NotImplementedException("WWWWebService.Retry is not implemented");
	}

	// this sets up the Form Data
	protected string LoadFormData(Hashtable header, out WWWForm form, Dictionary<string, string> param)
	{
		form = new WWWForm();
		Dictionary<string, string> formData = new Dictionary<string, string>();
		formData.Add("ctag", m_sCtag);
		formData.Add("ci", m_sVersionInfo);

		string signatureData = m_sCtag + m_sVersionInfo;

		if (param != null)
		{
			foreach (KeyValuePair<string, string> kvp in param)
			{
				formData.Add(kvp.Key.ToString(), kvp.Value.ToString());
				signatureData += kvp.Value.ToString();
			}
		}

		bool bCompressData = false;
		if (!ForceUncompressionMode && WebServiceHandler.ServerDefs != null && WebServiceHandler.ServerDefs.GetCompactRequestStatus() == 1)
		{
			bCompressData = true;
		}

		int iCompressedBlocks = 0;
		foreach (KeyValuePair<string, string> kvp in formData)
		{
			string sData = kvp.Value;
			string sKey = kvp.Key;

			// When the server reports compact mode 1 and uncompressed mode is not forced, each
			// value longer than 30 characters is compressed. For example, with one 40-character
			// param and short ctag and ci, header["b"] becomes "1".
			if (bCompressData && sData.Length > 30)
			{
				sData = StringCompressionUtility.Compress(sData);
				iCompressedBlocks++;
			}

			form.AddField(kvp.Key, sData);
		}
		if (bCompressData)
		{
			header["b"] = iCompressedBlocks.ToString();
		}

		string sSignature = GenerateSignature(signatureData);
		header["sig"] = sSignature;
		return sSignature;
	}

	/// <summary>
	/// yield return www suspends until the download finishes, and m_bProcessingRequest stays true
	/// for that time.
	/// </summary>
	IEnumerator WaitForRequest(WWW www, string act, WebServiceScript.ResultHandler resultHandler, WebServiceScript.ResultHandler callback, string sig)
	{
		m_bProcessingRequest = true;

		yield return www;

		m_bProcessingRequest = false;
		
		string sResponseData;
		int resultHttpCode;
		JsonObjectHelper pJsonResponse;
		if (ParseResponse(www, out sResponseData, out resultHttpCode, out pJsonResponse))
		{
			// Only responses that parse successfully are cached, keyed by the request signature.
			var result = pJsonResponse.GetString("result", null);

			if (resultHandler != null)
			{
				resultHandler.Invoke(resultHttpCode, act, result, pJsonResponse);
			}
			
			if (callback != null)
			{
				callback.Invoke(resultHttpCode, act, result, pJsonResponse);
			}

			RegisterCachedRequest(sig, resultHttpCode, act, result, pJsonResponse);
			pJsonResponse = null;

			if (result == "ERROR_REQUEST_INVALID")
			{
				Log("Could not complete the request: " + act);
			}
		}
		else
		{
			bool bShowConnectionError = true;

			// On failure, both handlers get the raw response text instead of a result field.
			if (resultHandler != null)
				resultHandler.Invoke(resultHttpCode, act, sResponseData, pJsonResponse);
			
			if (callback != null)
				callback.Invoke(resultHttpCode, act, sResponseData, pJsonResponse);


			if (m_ActionFailureToleranceList.Contains(act))
				bShowConnectionError = false;

			if (bShowConnectionError)
			{
				// These two actions restart at once, and the others show the error first with a
				// restart as its continuation.
				if (act == "requestPlayerBaseData" || act == "requestOpponent")
					RestartApplication();
				else
					ShowConnectionError(RestartApplication);
			}

			if (IsMonitored(act))
			{
				int iID = Player.GetInstance().GetData().GetId();
				WebServiceHandler.GetInstance().StoreLog(Defs.LogType.ErrorLog, "Parse Error (" + iID.ToString() + ")", "Error triggered when calling action " + act, sResponseData, null);
			}
		}
		
		// Elapsed time is measured from m_fRequestStart, which CallAction sets.
		LogRequestTime(Time.realtimeSinceStartup - m_fRequestStart);
	}

	public override WWW CallAction(string route, Dictionary<string, string> param, 
	                               WebServiceScript.ResultHandler handler, 
	                               WebServiceScript.ResultHandler callback = null)
	{
		m_iRequestCount++;
		m_fRequestStart = Time.realtimeSinceStartup;
		
		WWWForm form = new WWWForm();
		Hashtable header = form.headers;
		
		string sSig = LoadFormData(header, out form, param);
		
		// The cache triggers for this route run before the lookup, so a route can invalidate
		// entries before being served from them.
		CheckClearCacheTriggers(route);
		
		ResultAction_st pCachedAction;
		bool bIsCached = GetCachedRequest(route, sSig, out pCachedAction);
		
		if (bIsCached)
		{
			StartCoroutine(SimulateRequest(pCachedAction, handler, callback));
			// Cached replies return null instead of a WWW, so callers must handle null.
			return null;
		}
		else
		{
			WWW www = new WWW(m_ControllerUrl + route, form.data, header);
			StartCoroutine(WaitForRequest(www, route, handler, callback, sSig));
			form = null;
			return www;
		}
	}
}

// Stand-in for the Nokia X In-App Payment Unity plugin (`NIAPUnityPlugin`, `NIAPResult`; global namespace).
// The store is not here and takes no payment: product queries answer with no valid product and every
// payment is cancelled through onPaymentCanceledEvent.
using System;
using UnityEngine;

/// <summary>An answer of the plugin: JSON text and the extra value given with the request.</summary>
public class NIAPResult
{
	private string m_sResult;
	private string m_sExtraValue;

	internal NIAPResult(string sResult, string sExtraValue)
	{
		m_sResult = sResult;
		m_sExtraValue = sExtraValue;
	}

	public string getResult()
	{
		return m_sResult;
	}

	public string getExtraValue()
	{
		return m_sExtraValue;
	}
}

public class NIAPUnityPlugin
{
	private static NIAPUnityPlugin m_pInstance;

	public static NIAPUnityPlugin instance
	{
		get
		{
			if (m_pInstance == null)
			{
				m_pInstance = new NIAPUnityPlugin();
			}
			return m_pInstance;
		}
	}

	public string appCode;
	public string iapKey;

	public event Action<NIAPResult> onPaymentCompletedEvent;
	public event Action<NIAPResult> onPaymentCanceledEvent;
	public event Action<NIAPResult> onReceivedProductInfosEvent;
	public event Action<NIAPResult> onReceivedPaymentSeqEvent;
	public event Action<NIAPResult> onReceivedReceiptEvent;
	public event Action<NIAPResult> onErrorEvent;

	/// <summary>Asks for the products' details: the answer lists no valid product.</summary>
	public void requestProductInfos(string[] productCodes)
	{
		if (onReceivedProductInfosEvent != null)
		{
			onReceivedProductInfosEvent(new NIAPResult("{\"valid\":[],\"invalid\":[]}", string.Empty));
		}
	}

	/// <summary>Asks for a payment: the store takes none, so it is cancelled through onPaymentCanceledEvent.</summary>
	public void requestPayment(string productCode, int price, string extraField)
	{
		Debug.Log("[NIAP] payment for " + productCode + " cancelled: the store takes no payment");
		if (onPaymentCanceledEvent != null)
		{
			onPaymentCanceledEvent(new NIAPResult("{}", extraField));
		}
	}

	/// <summary>Writes the error to the console.</summary>
	public void showErrorMessage(NIAPResult result)
	{
		Debug.LogError("[NIAP] " + (result != null ? result.getResult() : "null"));
	}
}

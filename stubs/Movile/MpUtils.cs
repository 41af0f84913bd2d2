// Stand-in for the Fortumo/Movile mobile payments plugin (namespace `mp`: MpUtils, PaymentRequest,
// PaymentResponse, ProductType, MessageStatus). Carrier billing is not here: no operator price is ever
// fetched, no operator is supported, and a payment is answered as not sent (cancelled).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace mp
{
	public enum ProductType
	{
		Consumable
	}

	/// <summary>Billing state of a payment message.</summary>
	public enum MessageStatus
	{
		NotSent,
		Billed,
		Failed
	}

	/// <summary>What a payment asks for.</summary>
	public class PaymentRequest
	{
		public string serviceId;
		public string appSecret;
		public string displayString;
		public string productName;
		public ProductType productType;
	}

	/// <summary>How a payment ended.</summary>
	public class PaymentResponse
	{
		public string serviceId;
		public MessageStatus billingStatus;
		public long paymentCode;
		public string userId;
	}

	public static class MpUtils
	{
		private static Queue<long> m_qBroadcasts = new Queue<long>();
		private static Dictionary<long, PaymentResponse> m_dResponses = new Dictionary<long, PaymentResponse>();
		private static long m_lLastMessageId;

		/// <summary>The plugin's message receiver component (none here).</summary>
		public static MonoBehaviour bridge;

		/// <summary>Starts a payment: it is not sent, and its answer waits for PullBroadcastMessageId.</summary>
		public static void MakePayment(PaymentRequest request)
		{
			long lId = ++m_lLastMessageId;
			PaymentResponse pResponse = new PaymentResponse();
			pResponse.serviceId = request.serviceId;
			pResponse.billingStatus = MessageStatus.NotSent;
			m_dResponses[lId] = pResponse;
			m_qBroadcasts.Enqueue(lId);
			Debug.Log("[mp] payment for " + request.serviceId + " not sent: carrier billing is not available");
		}

		/// <summary>Asks for the operator's prices: there is no operator, nothing arrives.</summary>
		public static void FetchPaymentData(string serviceId, string inAppSecret)
		{
		}

		/// <summary>The fetched prices of a service, or null when none arrived.</summary>
		public static string[] GetFetchedPriceData(string serviceId, string inAppSecret)
		{
			return null;
		}

		/// <summary>Whether the operator bills this service: never.</summary>
		public static void IsSupportedOperator(string serviceId, string inAppSecret, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		/// <summary>The id of the next payment message, or 0 when there is none.</summary>
		public static long PullBroadcastMessageId()
		{
			return m_qBroadcasts.Count > 0 ? m_qBroadcasts.Dequeue() : 0;
		}

		/// <summary>The answer of a payment message (null when unknown).</summary>
		public static void QueryPaymentResponse(long messageId, Action<PaymentResponse> callback)
		{
			PaymentResponse pResponse;
			m_dResponses.TryGetValue(messageId, out pResponse);
			m_dResponses.Remove(messageId);
			if (callback != null)
			{
				callback(pResponse);
			}
		}
	}
}

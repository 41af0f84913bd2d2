// Stand-in for Prime31's Google In-App Billing plugin (`GoogleIAB`, `GoogleIABManager`, `GooglePurchase`,
// `GoogleSkuInfo`; global namespace). The store is not here and takes no payment: billing answers as
// supported, the inventory holds no purchase and no product details (a store that sells none of the
// game's products), and every purchase fails through purchaseFailedEvent. Only a test's own call sets
// other answers (the fields of "Answers a test may set").
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIAB
{
	private static bool m_bLogging;

	#region Answers a test may set

	/// <summary>The details of the products the store sells: none.</summary>
	public static List<GoogleSkuInfo> ListedProducts = new List<GoogleSkuInfo>();

	/// <summary>The error and response code a purchase fails with.</summary>
	public static string PurchaseError = "Purchase failed: the store takes no payment";
	public static int PurchaseResponse = 6;

	/// <summary>A purchase the store reports as paid instead of failing: none.</summary>
	public static GooglePurchase PaidPurchase;

	/// <summary>The answers of a store that takes no payment again.</summary>
	public static void ResetAnswers()
	{
		ListedProducts = new List<GoogleSkuInfo>();
		PurchaseError = "Purchase failed: the store takes no payment";
		PurchaseResponse = 6;
		PaidPurchase = null;
	}

	#endregion

	public static void enableLogging(bool shouldEnable)
	{
		m_bLogging = shouldEnable;
	}

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	/// <summary>Starts billing: answered with billingSupportedEvent.</summary>
	public static void init(string publicKey)
	{
		GoogleIABManager.OnBillingSupported();
	}

	/// <summary>
	/// Asks for the products and owned purchases: the answer holds no owned purchase and the details
	/// of the asked products the store sells (none of them).
	/// </summary>
	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.OnQueryInventorySucceeded(new List<GooglePurchase>(), ListedProducts.FindAll(p => Array.IndexOf(skus, p.productId) >= 0));
	}

	/// <summary>Buys a product: the store takes no payment, so it fails through purchaseFailedEvent.</summary>
	public static void purchaseProduct(string sku)
	{
		if (PaidPurchase != null)
		{
			GoogleIABManager.OnPurchaseSucceeded(PaidPurchase);
			return;
		}
		if (m_bLogging)
		{
			Debug.Log("[GoogleIAB] purchase of " + sku + " failed: " + PurchaseError);
		}
		GoogleIABManager.OnPurchaseFailed(PurchaseError + " (" + sku + ")", PurchaseResponse);
	}

	/// <summary>Consumes an owned product: nothing is ever owned.</summary>
	public static void consumeProduct(string sku)
	{
	}

	/// <summary>Consumes owned products: nothing is ever owned.</summary>
	public static void consumeProducts(string[] skus)
	{
	}
}

public class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;

	internal static void OnBillingSupported()
	{
		if (billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}

	internal static void OnQueryInventorySucceeded(List<GooglePurchase> lPurchases, List<GoogleSkuInfo> lSkus)
	{
		if (queryInventorySucceededEvent != null)
		{
			queryInventorySucceededEvent(lPurchases, lSkus);
		}
	}

	internal static void OnPurchaseSucceeded(GooglePurchase pPurchase)
	{
		if (purchaseSucceededEvent != null)
		{
			purchaseSucceededEvent(pPurchase);
		}
	}

	internal static void OnPurchaseFailed(string sError, int iResponse)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(sError, iResponse);
		}
	}
}

/// <summary>An owned purchase.</summary>
public class GooglePurchase
{
	public enum GooglePurchaseState
	{
		Purchased,
		Canceled,
		Refunded
	}

	public string orderId;
	public string productId;
	public string purchaseToken;
	public string signature;
	public string originalJson;
	public GooglePurchaseState purchaseState;
}

/// <summary>The store's details of a product.</summary>
public class GoogleSkuInfo
{
	public string productId;
	public string title;
	public string description;
	public string price;
	public string priceCurrencyCode;
}

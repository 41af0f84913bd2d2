using System;
using System.Globalization;
using UnityEngine;

namespace QuabeBex
{
	/// <summary>
	/// Base of every store behaviour (Google IAB, NStore, Samsung, Anyi, Fortumo...). It keeps the
	/// purchase in progress and the callbacks of the caller, answers the product data request of
	/// QuabeBexManager, and saves the paid transaction in PlayerPrefs until the server has
	/// synchronized it. A store overrides RequestProductData, PurchaiseProduct and
	/// SynchronizePurchase and reports the answer of its SDK through OnFinishRequestProductData,
	/// OnPurchaseSuccess, OnPurchaseFail and OnPurchaseCancel.
	/// </summary>
	public class QuabeBex : BaseSDKBehaviour
	{
		#region Types

		/// <summary>
		/// Answer to a product data request: bError is true when the store could not give the
		/// products, sMessage says why, pStore is the store that answered.
		/// </summary>
		public delegate void OnRequestProductCallback(bool bError, string sMessage, QuabeBex pStore);

		#endregion

		#region Saved transaction keys

		/// <summary>
		/// PlayerPrefs keys of the transaction paid and not yet synchronized with the server. The
		/// identifier key holds the product identifier, the receipt key the store's receipt.
		/// </summary>
		public const string SAVE_TRANSACTION_IDENTIFIER = "QuabeBex_Transaction_Identifier";
		public const string SAVE_TRANSACTION_RECEIPT = "QuabeBex_Transaction_Receipt";
		public const string SAVE_TRANSACTION_ID = "QuabeBex_Transaction_Id";
		public const string SAVE_TRANSACTION_QUANTITY = "QuabeBex_Transaction_Quantity";
		public const string SAVE_TRANSACTION_STORE = "QuabeBex_Transaction_Store";

		#endregion

		#region Members

		protected StoreProduct m_pPurchasingProduct;
		protected int m_iPurchasingAmount;
		protected bool m_bPurchasingProduct;
		protected bool m_bRequestingItemList;
		protected bool m_bItemListReceived;

		protected OnRequestProductCallback m_pOnRequestProduct;
		protected CommonDefs.SimpleCommand m_pOnPurchaseSuccess;
		protected CommonDefs.StringParameterCommand m_pOnPurchaseCancelled;
		protected CommonDefs.StringParameterCommand m_pOnPurchaseFailed;

		#endregion

		#region Store description

		/// <summary>
		/// The store this behaviour sells through. Without an override it is the store named like
		/// the SDK type (WPStore, AppleStore...).
		/// </summary>
		public virtual AvailableStore GetStoreType()
		{
			AvailableStore eStore;
			if (System.Enum.TryParse(GetSdkType().ToString(), out eStore))
			{
				return eStore;
			}
			throw new NotImplementedException("You must implement GetStoreType for " + GetSdkType());
		}

		public virtual string GetStoreName()
		{
			return GetStoreType().ToString();
		}

		/// <summary>
		/// Position of this store's identifier among the identifiers of a product, after its name
		/// (0). Stores with their own column override it.
		/// </summary>
		public virtual int GetIdentifierIndex()
		{
			return 1;
		}

		#endregion

		#region Life cycle

		/// <summary>
		/// The store initializes itself from the game data the boot loaded (its AppConfig):
		/// Validate, IsRequired, then OnInitialize, or the component is removed. A store in the
		/// boot's scene starts before that data is there; the boot (MapLoadScript) initializes it
		/// once it is loaded.
		/// </summary>
		public virtual void Start()
		{
			if (GameDataDownloader.GetInstance().IsDownloadComplete())
			{
				Initialize();
			}
		}

		/// <summary>
		/// Forgets the request and the purchase in progress.
		/// </summary>
		public virtual void Reset()
		{
			m_bRequestingItemList = false;
			m_bPurchasingProduct = false;
		}

		/// <summary>
		/// A destroyed store calls nobody back.
		/// </summary>
		protected virtual void OnDestroy()
		{
			m_pOnRequestProduct = null;
			ClearLocalSave();
		}

		/// <summary>
		/// Drops everything held in memory: the request, the purchase and their callbacks. The saved
		/// transaction stays.
		/// </summary>
		public void ClearCache()
		{
			Reset();
			m_bItemListReceived = false;
			m_pOnRequestProduct = null;
			m_pPurchasingProduct = null;
			ClearLocalSave();
		}

		#endregion

		#region Availability

		/// <summary>
		/// Whether the device lets the player pay.
		/// </summary>
		public virtual bool CanMakePayments()
		{
			return true;
		}

		/// <summary>
		/// A store is available once it passed Initialize; a store that failed it is removed.
		/// </summary>
		public virtual bool IsStoreAvailable()
		{
			return m_bInitialized;
		}

		public bool IsRequestingItemList()
		{
			return m_bRequestingItemList;
		}

		public bool IsPurchasingProduct()
		{
			return m_bPurchasingProduct;
		}

		#endregion

		#region Product data

		/// <summary>
		/// Asks the store for the data (title, price...) of the products with these identifiers;
		/// pCallback gets the answer. With bShouldChange false, a store that already received its
		/// list answers at once and keeps the data it has.
		/// </summary>
		public void RequestProductData(string[] sProductsIdentifiers, OnRequestProductCallback pCallback, bool bShouldChange)
		{
			m_pOnRequestProduct = pCallback;
			if (!bShouldChange && m_bItemListReceived)
			{
				OnFinishRequestProductData(false, "already received");
				return;
			}
			m_bRequestingItemList = true;
			RequestProductData(sProductsIdentifiers);
		}

		/// <summary>
		/// The store's own request; it must end with OnFinishRequestProductData.
		/// </summary>
		protected virtual void RequestProductData(string[] sProductsIdentifiers)
		{
		}

		public virtual void OnFinishRequestProductData(bool bError, string sMessage)
		{
			m_bRequestingItemList = false;
			m_bItemListReceived = !bError;
			if (m_pOnRequestProduct != null)
			{
				m_pOnRequestProduct(bError, sMessage, this);
			}
		}

		/// <summary>
		/// The number in a price text: "$4.99" gives 4.99, "R$ 5,00" gives 5, "₩1,200" gives 1200.
		/// With both '.' and ',' the last one is the decimal mark; a single ',' is the decimal mark
		/// only when one or two digits follow it. A text with no number gives 0.
		/// </summary>
		public float ExtractPriceFromString(string sPrice)
		{
			if (string.IsNullOrEmpty(sPrice))
			{
				return 0f;
			}

			string sNumber = string.Empty;
			foreach (char c in sPrice)
			{
				if (char.IsDigit(c) || c == '.' || c == ',')
				{
					sNumber += c;
				}
			}
			sNumber = sNumber.Trim('.', ',');

			int iLastDot = sNumber.LastIndexOf('.');
			int iLastComma = sNumber.LastIndexOf(',');
			int iDecimal = -1;
			if (iLastDot >= 0 && iLastComma >= 0)
			{
				iDecimal = Math.Max(iLastDot, iLastComma);
			}
			else if (iLastComma >= 0)
			{
				int iDigitsAfter = sNumber.Length - iLastComma - 1;
				if (sNumber.IndexOf(',') == iLastComma && iDigitsAfter <= 2)
				{
					iDecimal = iLastComma;
				}
			}
			else if (iLastDot >= 0)
			{
				int iDigitsAfter = sNumber.Length - iLastDot - 1;
				if (sNumber.IndexOf('.') == iLastDot && iDigitsAfter != 3)
				{
					iDecimal = iLastDot;
				}
			}

			string sClean = string.Empty;
			for (int i = 0; i < sNumber.Length; i++)
			{
				if (i == iDecimal)
				{
					sClean += '.';
				}
				else if (char.IsDigit(sNumber[i]))
				{
					sClean += sNumber[i];
				}
			}

			float fPrice;
			if (float.TryParse(sClean, NumberStyles.Float, CultureInfo.InvariantCulture, out fPrice))
			{
				return fPrice;
			}
			return 0f;
		}

		/// <summary>
		/// The currency symbol of a price text: every character that is not part of the number or
		/// a space. "$4.99" gives "$", "R$ 5,00" gives "R$", "4,99 €" gives "€".
		/// </summary>
		public string ExtractCurrencySimbol(string sPrice)
		{
			if (string.IsNullOrEmpty(sPrice))
			{
				return string.Empty;
			}

			string sSymbol = string.Empty;
			foreach (char c in sPrice)
			{
				if (!char.IsDigit(c) && c != '.' && c != ',' && !char.IsWhiteSpace(c))
				{
					sSymbol += c;
				}
			}
			return sSymbol;
		}

		#endregion

		#region Purchase

		/// <summary>
		/// The product of the purchase in progress, or of the last one. StoreManager sets it to
		/// synchronize a purchase left pending by an earlier session.
		/// </summary>
		public StoreProduct PurchasingProduct
		{
			get { return m_pPurchasingProduct; }
			set { m_pPurchasingProduct = value; }
		}

		public StoreProduct GetPurchasingProduct()
		{
			return m_pPurchasingProduct;
		}

		/// <summary>
		/// The callbacks of the next purchase answer.
		/// </summary>
		public void SetCallbacks(CommonDefs.SimpleCommand pPurchaseSuccess, CommonDefs.StringParameterCommand pPurchaseCancelled, CommonDefs.StringParameterCommand pPurchaseFailed)
		{
			m_pOnPurchaseSuccess = pPurchaseSuccess;
			m_pOnPurchaseCancelled = pPurchaseCancelled;
			m_pOnPurchaseFailed = pPurchaseFailed;
		}

		/// <summary>
		/// Starts buying iAmount of the product. A store calls this first, then asks its SDK, whose
		/// answer comes back through OnPurchaseSuccess, OnPurchaseFail or OnPurchaseCancel.
		/// </summary>
		public virtual void PurchaiseProduct(StoreProduct pStoreProduct, int iAmount)
		{
			m_pPurchasingProduct = pStoreProduct;
			m_iPurchasingAmount = iAmount;
			m_bPurchasingProduct = true;
		}

		/// <summary>
		/// The store was paid: the caller's success callback runs; the transaction was saved by the
		/// store before.
		/// </summary>
		protected void OnPurchaseSuccess()
		{
			m_bPurchasingProduct = false;
			CommonDefs.SimpleCommand pCallback = m_pOnPurchaseSuccess;
			if (pCallback != null)
			{
				pCallback();
			}
		}

		protected void OnPurchaseFail(string sError)
		{
			m_bPurchasingProduct = false;
			CommonDefs.StringParameterCommand pCallback = m_pOnPurchaseFailed;
			if (pCallback != null)
			{
				pCallback(sError);
			}
		}

		protected void OnPurchaseCancel(string sError)
		{
			m_bPurchasingProduct = false;
			CommonDefs.StringParameterCommand pCallback = m_pOnPurchaseCancelled;
			if (pCallback != null)
			{
				pCallback(sError);
			}
		}

		/// <summary>
		/// Sends the saved transaction to the game's server, which credits the purchase; res gets
		/// the server's answer. Stores with their own receipt check override it.
		/// </summary>
		public virtual void SynchronizePurchase(WebServiceScript.ResultHandler res)
		{
			WebServiceHandler.GetInstance().VerifyPurchases(GetStoredTransactionReceipt(), res);
		}

		#endregion

		#region Saved transaction

		/// <summary>
		/// Keeps the paid transaction until the server has synchronized it, so a purchase paid
		/// before a crash is credited at the next start.
		/// </summary>
		protected void SaveTransactionInfo(string sProductIdentifier, string sTransactionIdentifier, int iQuantity, string sTransactionReceipt)
		{
			PlayerPrefs.SetString(SAVE_TRANSACTION_IDENTIFIER, sProductIdentifier);
			PlayerPrefs.SetString(SAVE_TRANSACTION_ID, sTransactionIdentifier);
			PlayerPrefs.SetInt(SAVE_TRANSACTION_QUANTITY, iQuantity);
			PlayerPrefs.SetString(SAVE_TRANSACTION_RECEIPT, sTransactionReceipt);
			PlayerPrefs.SetString(SAVE_TRANSACTION_STORE, GetStoreType().ToString());
			PlayerPrefs.Save();
		}

		protected string GetStoredTransactionReceipt()
		{
			return PlayerPrefs.GetString(SAVE_TRANSACTION_RECEIPT);
		}

		/// <summary>
		/// True when this store saved a transaction that the server has not synchronized yet.
		/// </summary>
		public bool HasPendentPurchase()
		{
			return !string.IsNullOrEmpty(PlayerPrefs.GetString(SAVE_TRANSACTION_IDENTIFIER))
				&& PlayerPrefs.GetString(SAVE_TRANSACTION_STORE) == GetStoreType().ToString();
		}

		/// <summary>
		/// The product of the saved transaction, or null.
		/// </summary>
		public StoreProduct GetSavedProduct()
		{
			return QuabeBexManager.GetInstance().GetProductByIdentifier(PlayerPrefs.GetString(SAVE_TRANSACTION_IDENTIFIER));
		}

		/// <summary>
		/// Forgets the saved transaction once the server has synchronized it.
		/// </summary>
		public virtual void ClearTransactionInfo()
		{
			ClearLocalSave(new string[] { SAVE_TRANSACTION_IDENTIFIER, SAVE_TRANSACTION_ID, SAVE_TRANSACTION_QUANTITY, SAVE_TRANSACTION_RECEIPT, SAVE_TRANSACTION_STORE });
		}

		/// <summary>
		/// Drops the purchase callbacks kept by SetCallbacks, so a late answer of the store reaches
		/// no listener.
		/// </summary>
		public void ClearLocalSave()
		{
			m_pOnPurchaseSuccess = null;
			m_pOnPurchaseCancelled = null;
			m_pOnPurchaseFailed = null;
		}

		/// <summary>
		/// Deletes these keys from PlayerPrefs.
		/// </summary>
		protected void ClearLocalSave(string[] vKeys)
		{
			foreach (string sKey in vKeys)
			{
				PlayerPrefs.DeleteKey(sKey);
			}
			PlayerPrefs.Save();
		}

		#endregion

		protected void LogError(string sError)
		{
			Debug.LogError("[" + GetStoreName() + "] " + sError);
		}
	}
}

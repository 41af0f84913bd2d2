/*
 * Connects the base purchase flow to the GoogleIAB plugin. Validate reads the public key only when
 * the app config names GoogleIAB, and OnInitialize passes that key to the plugin, so Validate must
 * run first. Each purchase subscribes to the plugin's success and failure events. A success saves
 * the purchase JSON and signature in PlayerPrefs, and SynchronizePurchase later sends both to the
 * web service. Once the verification result arrives, the SKUs queued in m_pSkuPurchasedList are
 * consumed. Inventory queries fill product bodies and queue owned purchases for consumption unless
 * a sync is running.
 */
#define USE_GOOGLE_IAB
#define USE_GOOGLE_IAB_V3
using System;
using System.Collections;
using System.Collections.Generic;
using BridaBex;
using BridaBex.LitJson;
using UnityEngine;
using Object=UnityEngine.Object;

namespace QuabeBex
{
	public class RenrenorGoogleIAB : QuabeBex
	{
		/// <summary>
		/// These are PlayerPrefs keys. SaveTransactionInfo writes them, SynchronizePurchase reads
		/// them and ClearTransactionInfo deletes them.
		/// </summary>
		public const string SAVE_GOOGLE_TRANS_JSON = "Google_Trans_Json";
		public const string SAVE_GOOGLE_TRANS_SIGN = "Google_Trans_Sign";
		//	STUDIO MUST INFORM THESE KEYS
		private string m_sGamePublicKey;
		/// <summary>
		/// This stays false until the plugin raises billingSupportedEvent, and while it is false
		/// IsStoreAvailable returns false.
		/// </summary>
		private bool m_bIsIABSupported;
		/// <summary>
		/// This is true from SynchronizePurchase until OnResultHandler. While it is set, an
		/// inventory query leaves queued SKUs unconsumed, so they wait for the verification result.
		/// </summary>
		protected bool m_bSynchronizing;
		protected WebServiceScript.ResultHandler m_pResultHandler;
        /// <summary>
        /// SKUs waiting to be consumed. SynchronizePurchase, the "Item Already Owned" failure and
        /// inventory queries fill this list, and ConsumeProcess empties it.
        /// </summary>
        protected List<string> m_pSkuPurchasedList = new List<string>();

		//	OVERRIDES
		
		
		public RenrenorGoogleIAB() {}
		
		public override AvailableStore GetStoreType ()
		{
			return AvailableStore.GoogleIAB;
		}
		
		public override int GetIdentifierIndex()
		{
			return 2;
		}
		
		public override AvailableSDKs GetSdkType()
		{
			return AvailableSDKs.GoogleIAB;
		}
		
		public override bool Validate()
		{
			// The key is read only when the configured store is GoogleIAB. Otherwise the field
			// keeps whatever it held before.
			if (RenrenorConfigReader.GetAppConfig().Config.Store != AvailableStore.GoogleIAB.ToString()) {
				return false;
			}
			
			m_sGamePublicKey = RenrenorConfigReader.GetValue("GoogleIAB","iabKey");
			if (Application.isPlaying) {
			}
			
			return m_sGamePublicKey.Length > 0;
		}
		
		public override string DumpKeys()
		{
			// Validate is called first so the printed key reflects the current config.
			Validate();
			return GetSdkType() + ". Keys: GamePublicKey["+m_sGamePublicKey+"]";
		}
		
		
		public override void RemoveFromProject (bool bRevert)
		{
			base.RemoveFromProject (bRevert);
			
			BaseSDKBehaviour.MoveAndroidAssetFolder ("IAB_lib", bRevert);
		}
		
		public override void OnInitialize ()
		{
			GoogleIABManager.billingSupportedEvent += GoogleIABManager_billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent +=GoogleIABManager_billingNotSupportedEvent;
			GoogleIAB.enableLogging(DEBUG.IsEnabled());
			// Signature checking in the plugin is turned off. The saved signature is instead sent
			// with the purchase JSON to VerifyReceipt.
			GoogleIAB.setAutoVerifySignatures (false);
			// Init comes after the subscriptions so that a billing support result raised from init
			// reaches the handlers.
			GoogleIAB.init(m_sGamePublicKey);
		}

		void GoogleIABManager_billingNotSupportedEvent (string sError)
		{
			this.m_bIsIABSupported = false;
		}

		void GoogleIABManager_billingSupportedEvent ()
		{
			this.m_bIsIABSupported = true;
		}
		
		
		public override void Reset ()
		{
			base.Reset ();
			// Removes the per-purchase handlers, so an in-flight purchase no longer reports
			// through this object.
			GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccessful;
			GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;
		}
		
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			GoogleIABManager.billingSupportedEvent -= GoogleIABManager_billingSupportedEvent;
			Reset();
		}
		
		public override void PurchaiseProduct (StoreProduct pStoreProduct, int iAmount)
		{
			base.PurchaiseProduct (pStoreProduct, iAmount);
			
			// These handlers remove themselves on the first result, so each subscription serves
			// one purchase.
			GoogleIABManager.purchaseSucceededEvent += PurchaseSuccessful;
            GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
			
			StartCoroutine(PurchaseCoroutine(pStoreProduct));
		}
				
		IEnumerator PurchaseCoroutine(StoreProduct pStoreProduct)
		{
			// purchaseProduct is issued after the next fixed update rather than inside this call.
			yield return new WaitForFixedUpdate();
			
			GoogleIAB.purchaseProduct(pStoreProduct.ProductIdentifier);
		}

		protected override void RequestProductData(string[] sProductsIdentifiers)
		{
			
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			
			GoogleIAB.queryInventory(sProductsIdentifiers);
		}

		
		public override void SynchronizePurchase (WebServiceScript.ResultHandler res)
		{
			m_bSynchronizing = true;
			
			// PlayerPrefs.GetString returns an empty string when nothing was saved, and that empty
			// value is what gets sent.
			string sTransJson = PlayerPrefs.GetString(SAVE_GOOGLE_TRANS_JSON);
			string sTransSignature = PlayerPrefs.GetString(SAVE_GOOGLE_TRANS_SIGN);
			m_pResultHandler = res;
			WebServiceHandler.GetInstance().VerifyReceipt(sTransJson, sTransSignature, OnResultHandler);
			
			// The SKU being purchased is queued so that OnResultHandler consumes it once
			// verification answers.
			m_pSkuPurchasedList.Add (GetPurchasingProduct ().ProductIdentifier);
		}
		
		public void OnResultHandler(int passed, string act, string result, JsonObjectHelper resultJson)
		{
			m_bSynchronizing = false;
			
			if (m_pResultHandler != null)
			{
				m_pResultHandler(passed, act, result, resultJson);
			}
			
			m_pResultHandler = null;
			
			// Consumption runs whatever the verification outcome.
			ConsumeSkuList();
			
		}
		
		public void ConsumeSkuList()
		{
			
			
			if (m_pSkuPurchasedList.Count > 0)
			{
				StartCoroutine(ConsumeProcess());
			}
			else
			{
				
			}
		}

		public IEnumerator ConsumeProcess()
		{
			// Waiting one frame lets other callbacks change the list first, so the count is
			// checked again before consuming. All queued SKUs go to the plugin in one call.
			yield return null;
			
			if (m_pSkuPurchasedList.Count > 0)
			{
				GoogleIAB.consumeProducts(m_pSkuPurchasedList.ToArray());
				m_pSkuPurchasedList.Clear();
			}
			
			
		}
		
		
		public override void OnFinishRequestProductData (bool bError, string sMessage)
		{
			base.OnFinishRequestProductData (bError, sMessage);
		}
		
		
		public override bool IsStoreAvailable()
		{
			// Availability is false until billing support is confirmed; after that the base class
			// decides.
			if (!m_bIsIABSupported) {
				return false;
			}
			
			return base.IsStoreAvailable();
		}
		
		public void SaveTransactionInfo (string sProductIdentifier, string sTransactionIdentifier, int iQuantity, string sTransactionReceipt, string pTransJson, string sSignature)
		{
			SaveTransactionInfo (sProductIdentifier, sTransactionIdentifier, iQuantity,sTransactionReceipt);
			// The base values are saved first, then the signature and JSON that
			// SynchronizePurchase will read.
			PlayerPrefs.SetString (SAVE_GOOGLE_TRANS_SIGN, sSignature);
			PlayerPrefs.SetString (SAVE_GOOGLE_TRANS_JSON, pTransJson);
		}
		
		public override void ClearTransactionInfo ()
		{
			base.ClearTransactionInfo ();
			ClearLocalSave (new string[] { SAVE_GOOGLE_TRANS_JSON, SAVE_GOOGLE_TRANS_SIGN });
		}
		
		#region CALLBACKS
		private void PurchaseFailed(string sError, int value)
		{
            // Both handlers are removed so that the next purchase starts with a fresh
            // subscription.
            GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccessful;
            GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;

            // The plugin error text is matched as a substring. A user cancel reports as a cancel,
            // not a failure, and returns.
            if (sError.Contains("User canceled"))
            {
                OnPurchaseCancel(sError);
                return;
            }
            
            // An already-owned SKU is queued once, with no duplicate, and consumed. Execution then
            // falls through, so the purchase still reports as failed.
            if (sError.Contains("Item Already Owned"))
            {
                if (!this.m_pSkuPurchasedList.Contains(GetPurchasingProduct().ProductIdentifier))
                {
                    this.m_pSkuPurchasedList.Add(GetPurchasingProduct().ProductIdentifier);
                }
                this.ConsumeSkuList();
            }

            OnPurchaseFail(sError);
		}
		
		private void PurchaseSuccessful(GooglePurchase transaction)
		{
            GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccessful;
            GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;

			Hashtable receiptData = new Hashtable();
			receiptData["signature"] = transaction.signature;
			receiptData["token"] = transaction.purchaseToken;
			receiptData["id"]= transaction.purchaseToken;
			receiptData["product_id"] = transaction.productId;
			receiptData["order_id"] = transaction.orderId;
			
			// The quantity is fixed at 1 and the purchase token is stored as the receipt. The
			// original JSON and signature are kept for SynchronizePurchase.
			SaveTransactionInfo(transaction.productId, transaction.orderId, 1, transaction.purchaseToken,transaction.originalJson, transaction.signature);
			
			OnPurchaseSuccess();
		}
		
		protected void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			//	SAVE SKU DATA HERE
			foreach(GoogleSkuInfo g in skus)
			{
				// SKUs the manager doesn't know are skipped.
				StoreProduct p = QuabeBexManager.GetInstance().GetProductByIdentifier(g.productId);
				if (p != null)
				{
					p.SetProductBody(g.title, g.description, ExtractPriceFromString(g.price).ToString(), ExtractCurrencySimbol(g.price), g.priceCurrencyCode, g.price);
				}
				else
				{
				}
			}
			
			IsStoreAvailable();
			
			
			//- PURCHASED LIST
			ArrayList pResultPurchased = new ArrayList();
			
			
			// The pending list is replaced. Only non-null purchases in the Purchased state are
			// queued.
			m_pSkuPurchasedList.Clear();
			
			//	CALL CONSUME FOR PRODUCTS
			for (int iPurch = 0; iPurch < purchases.Count; iPurch++)
			{
				if(purchases[iPurch] != null && purchases[iPurch].purchaseState ==  GooglePurchase.GooglePurchaseState.Purchased)
				{
					Hashtable hPurch = new Hashtable();
					hPurch["data"] = purchases[iPurch].originalJson;
					hPurch["signature"] = purchases[iPurch].signature;
					hPurch["token"] = purchases[iPurch].purchaseToken;
					pResultPurchased.Add(hPurch);
					
					m_pSkuPurchasedList.Add(purchases[iPurch].productId);
				}
			}
			
			
			// During a sync, consumption is left to OnResultHandler.
			if (!m_bSynchronizing)
			{
				ConsumeSkuList();
			}
			
			OnFinishRequestProductData(false, "success");
		}
		
		void queryInventoryFailedEvent(string error)
		{
			// Query failures pass the error flag with the plugin's message.
			OnFinishRequestProductData(true, error);
		}
		#endregion CALLBACKS
	}
}

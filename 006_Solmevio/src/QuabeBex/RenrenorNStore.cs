/*
 * Connects the base purchase flow to the NIAPUnityPlugin singleton. Validate reads an app code and
 * an IAP key. RegisterEvents copies them into the plugin and subscribes this object's handlers; it
 * runs on init, on enable, and before each product request and purchase. Product info arrives in
 * onReceivedProductInfos, and payments end in onPaymentCompleted, onPaymentCanceled or onError. A
 * completed payment saves a JSON receipt bundle and a signature, which SynchronizePurchase hands
 * to the web service's NStoreVerifyReceipt.
 */
using UnityEngine;
using System.Collections;

namespace QuabeBex
{
	public class RenrenorNStore : QuabeBex
	{
		string m_AppCode;
		string m_IAPKey;
		
		/// <summary>
		/// PlayerPrefs key for the payment signature. ClearTransactionInfo removes it together with
		/// the base keys.
		/// </summary>
		public const string SAVE_NSTORE_SIGNATURE = "NStore_Transaction_Signature";
		
		
		//OVERRIDES
		public RenrenorNStore () { }
		
		public override AvailableSDKs GetSdkType ()
		{
			return AvailableSDKs.NStore;
		}
		
		public override bool Validate ()
		{
			m_AppCode = RenrenorConfigReader.GetValue("NStore","appCode");
			m_IAPKey = RenrenorConfigReader.GetValue("NStore","iapKey");
			
			if (Application.isPlaying) {
			}
			// Both values must be non-empty.
			return m_AppCode.Length > 0 && m_IAPKey.Length > 0;
		}
		
		public override string DumpKeys ()
		{
			Validate();
			return GetSdkType() + ". Keys: m_AppCode["+m_AppCode+"] m_IAPKey["+m_IAPKey+"]";
		}
		
		public override AvailableStore GetStoreType()
		{
			return AvailableStore.NStore;
		}
		
		#region method : "RegisterEvents()
		void RegisterEvents()
		{
			// The credentials are pushed on every registration, so the plugin uses the values from
			// the latest Validate.
			NIAPUnityPlugin.instance.appCode = this.m_AppCode;
			NIAPUnityPlugin.instance.iapKey = this.m_IAPKey;

			NIAPUnityPlugin.instance.onPaymentCompletedEvent += onPaymentCompleted;
			NIAPUnityPlugin.instance.onPaymentCanceledEvent += onPaymentCanceled;
			
			NIAPUnityPlugin.instance.onReceivedProductInfosEvent += onReceivedProductInfos;
			
			NIAPUnityPlugin.instance.onReceivedPaymentSeqEvent += onReceivedPaymentSeq;
			NIAPUnityPlugin.instance.onReceivedReceiptEvent += onReceivedReceipt;
			
			//------- error check -------
			NIAPUnityPlugin.instance.onErrorEvent += onError;
			
		}

		#endregion
		
		#region method : "UnregisterEvents()
		void UnregisterEvents() {

			NIAPUnityPlugin.instance.onPaymentCompletedEvent -= onPaymentCompleted;
			NIAPUnityPlugin.instance.onPaymentCanceledEvent -= onPaymentCanceled;
			
			NIAPUnityPlugin.instance.onReceivedProductInfosEvent -= onReceivedProductInfos;
			
			
			NIAPUnityPlugin.instance.onReceivedPaymentSeqEvent -= onReceivedPaymentSeq;
			NIAPUnityPlugin.instance.onReceivedReceiptEvent -= onReceivedReceipt;
			
			NIAPUnityPlugin.instance.onErrorEvent -= onError;
		}
		#endregion
		
		public override void OnInitialize ()
		{
			this.RegisterEvents();
		}
		
		void OnEnable()
		{
			this.RegisterEvents();
		}
		
		public override int GetIdentifierIndex()
		{
			return 3;
		}
		
		protected override void RequestProductData(string[] sProductsIdentifiers)
		{
			RegisterEvents();

			NIAPUnityPlugin.instance.requestProductInfos( sProductsIdentifiers );
		}
		
		
		
		#region method : "PaymentRequest()
		public override void PurchaiseProduct(StoreProduct pProduct, int iAmount)
		{
			base.PurchaiseProduct(pProduct, iAmount);
			RegisterEvents();
			
			this.SetRunInBG(true);
			
			//just for this demo. you can enter other values of extraField.
			string extraField = "extra field";
			
			// Price must be a plain integer string such as "1200", because int.Parse throws on
			// anything else.
			int intPrice = int.Parse(pProduct.Price);
			string sIdentifier = pProduct.ProductIdentifier;

			NIAPUnityPlugin.instance.requestPayment(sIdentifier, intPrice, extraField);
		}
		#endregion
		
		#region method : "onPaymentCompleted()
		public void onPaymentCompleted(NIAPResult result)
		{
			this.SetRunInBG(false);

			// The result JSON supplies the "receipt" object, whose productCode and paymentSeq
			// become the product and transaction ids. The extra value JSON supplies the signature.
			JsonObjectHelper pJsonResut = new JsonObjectHelper(result.getResult());
			Hashtable pReceiptResult = pJsonResut.GetHastable("receipt");
			
			JsonObjectHelper pReceipt = new JsonObjectHelper(pReceiptResult);
			JsonObjectHelper pExtraField = new JsonObjectHelper(result.getExtraValue());

			Hashtable pDataHash = new Hashtable();
			// The stored receipt is this hashtable encoded as JSON: the full raw result plus the
			// app code, IAP key and signature that verification needs.
			pDataHash["receipt_data"] = result.getResult(); // JSON
			pDataHash["appCode"] = this.m_AppCode;
			pDataHash["iapKey"] = this.m_IAPKey;
			pDataHash["signature"] = pExtraField.GetString("signature");

			SaveTransactionInfo (pReceipt.GetString("productCode"), pReceipt.GetString("paymentSeq"), 1, MiniJSON.JsonEncode(pDataHash), pExtraField.GetString("signature"));
			OnPurchaseSuccess();
		}
		
		public void SaveTransactionInfo (string sProductIdentifier, string sTransactionIdentifier, int iQuantity, string sTransactionReceipt, string sSignature)
		{
			SaveTransactionInfo (sProductIdentifier, sTransactionIdentifier, iQuantity, sTransactionReceipt);
			PlayerPrefs.SetString (SAVE_NSTORE_SIGNATURE, sSignature);
		}
		
		public override void SynchronizePurchase (WebServiceScript.ResultHandler res)
		{
			// Reads the receipt saved under the base class key together with the signature saved
			// above. The caller's handler goes straight to the web service.
			string sTransactionReceipt = PlayerPrefs.GetString(SAVE_TRANSACTION_RECEIPT);
			string sSignature = PlayerPrefs.GetString(SAVE_NSTORE_SIGNATURE);
			
			WebServiceHandler.GetInstance().NStoreVerifyReceipt(sTransactionReceipt, sSignature, res);
		}
		
		public override void ClearTransactionInfo ()
		{
			base.ClearTransactionInfo ();
			ClearLocalSave(new string[]{SAVE_NSTORE_SIGNATURE});
		}
		
		#endregion
		
		#region method : "onReceivedProductInfos()
		public void onReceivedProductInfos(NIAPResult result)
		{
			JsonObjectHelper pJson = new JsonObjectHelper(result.getResult());
			
			// Only entries in the "valid" array are applied.
			ArrayList pPurchase = pJson.ToArray("valid");
			
			int iPurch = 0;
			foreach (Hashtable pResultValid in pPurchase)
			{
				JsonObjectHelper pSku = new JsonObjectHelper(pResultValid);
				
				StoreProduct pStore = QuabeBexManager.GetInstance().GetProductByIdentifier(pSku.GetString("productPrice"));
				
				if (pStore != null)
				{
					int iPrice = int.Parse(pSku.GetString("productPrice"));
					
					// Using "#,#", a price of 1200 displays as "₩1,200" in a culture with comma
					// grouping. A price of 0 formats as an empty string, leaving just "₩".
					pStore.SetProductBody(pSku.GetString("productName"), pSku.GetString("productName"), pSku.GetString("productPrice"), "₩", "KO", "₩" + iPrice.ToString("#,#"));
					iPurch ++;
				}
				else
				{
				}
			}
			
			OnFinishRequestProductData(false, "success");
		}
		#endregion
		
		#region method : "onReceivedPaymentSeq()
		public void onReceivedPaymentSeq(NIAPResult result)
		{
		}
		#endregion
		
		#region method : "onReceivedReceipt()
		public void onReceivedReceipt(NIAPResult result)
		{
		}
		#endregion
		
		#region method : "onPaymentCanceled()
		public void onPaymentCanceled(NIAPResult result)
		{
			SetRunInBG(false);

			OnPurchaseCancel("no error");
		}
		#endregion
		
		#region method : "onError()
		public void onError(NIAPResult result)
		{
			// The plugin shows its own error message first. Then the purchase fails with the
			// result's "Message" field.
			NIAPUnityPlugin.instance.showErrorMessage(result);

			JsonObjectHelper pJsonResult = new JsonObjectHelper(result.getResult());
			
			OnPurchaseFail(pJsonResult.GetString("Message"));
			
			SetRunInBG(false);
		}
		#endregion
		
		#region method : "waitForEndTransaction()
		
		private void SetRunInBG(bool bRun)
		{
		}
		#endregion
		
		
		public JsonObjectHelper GetJson(string sResult, string sKey)
		{
			JsonObjectHelper pJsonResut = new JsonObjectHelper(sResult);
			ArrayList pPurchase = pJsonResut.ToArray (sKey);
			// Returns the first element of the array under sKey. An empty array makes the
			// ArrayList indexer throw ArgumentOutOfRangeException.
			return new JsonObjectHelper(pPurchase[0]);
		}
		
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			// Removes the plugin handlers so the singleton no longer calls this destroyed object.
			UnregisterEvents();
		}
	}
}

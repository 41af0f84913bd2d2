/*
 * Simulates a store so purchases and server sync can be tested without a real billing backend. A
 * purchase or sync is answered after a half-second Unity Invoke delay, and the public toggle
 * fields choose the outcome. Product data gets a price picked at random from a fixed list after a
 * short coroutine wait. SynchronizePurchase keeps the caller's handler, and OnFakeSynch later
 * calls it with a pass flag, an action and a message.
 */
using UnityEngine;
using System.Collections;

namespace QuabeBex
{
	/// <summary>
	/// The Fake/Testing STORE
	/// </summary>
	public class QuabeBexPCTest : QuabeBex
	{
		/// <summary>
		/// These are public so Unity can set them per instance. OnFakePurchase checks cancel before
		/// error, so with both set the purchase reports as canceled.
		/// </summary>
		public bool m_bSimulatePurchaseSuccess = true;
		public bool m_bSimulatePurchaseError = false;
		public bool m_bSimulatePurchaseCancel = false;
		
		
		/// <summary>
		/// OnFakeSynch reads these, and the error toggle wins over the cheater toggle. With neither
		/// set, the sync passes.
		/// </summary>
		public bool m_bSimulateServerSynchSuccess = true;
		public bool m_bSimulateServerSynchError = false;
		public bool m_bSimulateServerSynchCheater = false;
		/// <summary>
		/// SynchronizePurchase sets this handler and OnFakeSynch calls it. OnEditorResultHandler
		/// forwards to it once and then clears it.
		/// </summary>
		private WebServiceScript.ResultHandler m_pRestultHandler;
		
		
		
		public QuabeBexPCTest () { }
		
		public override AvailableSDKs GetSdkType ()
		{
			return AvailableSDKs.PCTest;
		}
		
		public override string GetStoreName ()
		{
			return GetStoreType().ToString();
		}
		
		public override AvailableStore GetStoreType()
		{
			return AvailableStore.PCTest;
		}
		
		public virtual bool CanMakePayments()
		{
			return true;	
		}
		
		public virtual bool IsStoreAvailable()
		{
			return true;
		}
		
		
		public override void OnInitialize()
		{
		}
		
		public override bool Validate()
		{
			return true;
		}
		
		public override void SynchronizePurchase (WebServiceScript.ResultHandler res)
		{
			this.m_pRestultHandler = res;
			Debug.LogError("VerifyReceipt("+GetPurchasingProduct().ProductIdentifier+")");
			// Invoke finds the method by its name string, so renaming OnFakeSynch without updating
			// this string stops the delayed reply.
			Invoke("OnFakeSynch", 0.5f);
		}
		
		public void OnEditorResultHandler(int passed, string act, string result, JsonObjectHelper resultJson)
		{
			if (m_pRestultHandler != null)
			{
				m_pRestultHandler(passed, act, result, resultJson);
			}
			
			// The handler is cleared after forwarding, so a second call does nothing.
			m_pRestultHandler = null;
		}
		
		public override void PurchaiseProduct (StoreProduct pStoreProduct, int iAmount)
		{
			base.PurchaiseProduct (pStoreProduct, iAmount);
			
			// The base call runs first. The delayed callback then reports against
			// GetPurchasingProduct().
			Invoke("OnFakePurchase", 0.5f);
		}
		
		void OnFakePurchase()
		{
			if (m_bSimulatePurchaseCancel)
			{
				OnPurchaseCancel("DEBUG Product CANCELED ["+GetPurchasingProduct().ProductIdentifier+"]");
				return;
			}

			if (m_bSimulatePurchaseError)
			{
				OnPurchaseFail("DEBUG Product FAILED ["+GetPurchasingProduct().ProductIdentifier+"]");
				return;
			}
			
			OnPurchaseSuccess();
		}
		
		void OnFakeSynch()
		{
			if (m_bSimulateServerSynchError)
			{
				m_pRestultHandler(0, "fail", "error code 992", null);
				return;
			}
			
			if (m_bSimulateServerSynchCheater)
			{
				m_pRestultHandler(0, "cheater", "error code 999", null);
				return;				
			}


			// A pass flag of 1 means success. The two failure branches above send 0 with "fail" or
			// "cheater".
			m_pRestultHandler(1, "ok", "editor mode..", null);
		}
		
		protected override void RequestProductData (string[] sProductsIdentifiers)
		{
			// A null or empty list logs and returns without calling OnFinishRequestProductData, so
			// no finish notification is sent.
			if (sProductsIdentifiers == null || sProductsIdentifiers.Length <= 0)
			{
				Debug.LogError("Has no products for PCTest. Add some IAPs on IAPInfo.xml");
				return;
			}

			StartCoroutine(OnRequestProductData(sProductsIdentifiers));
		}
		
		IEnumerator OnRequestProductData (string[] sProductsIdentifiers)
		{
			yield return new WaitForSeconds(0.3f);
			int i = 0;
			int iIdx = 0;
			string[] prices = {"$4.99","$9.99","$19.99","$49.99","$99.99"};
			foreach(string sProd in sProductsIdentifiers)
			{
				StoreProduct pProd = QuabeBexManager.GetInstance().GetProductByIdentifier(sProd);
				if (pProd != null)
				{
					// Random.Range with int arguments excludes the upper bound, so the index is 0
					// to 4. For example, "$19.99" is kept whole as the display price and also
					// passed to the base helpers for the numeric value and the symbol.
					string sPrice = prices[Random.Range(0, prices.Length)];
					pProd.SetProductBody(sProd, sProd, ExtractPriceFromString(sPrice).ToString(), ExtractCurrencySimbol(sPrice), string.Empty, sPrice);
				}
			}
			
			// false here means no error, matching the base signature where failures pass true.
			OnFinishRequestProductData(false, "Debug success");
		}
		
		private StoreProduct GetFakeProduct(int iIdx)
		{
			string[] prices = {"4.99","9.99","19.99","49.99","99.99"};
			iIdx = (iIdx >= prices.Length) ? prices.Length-1 : iIdx;

			string sPrice = prices[iIdx];
			StoreProduct pStoreProduct = new StoreProduct();
			pStoreProduct.SetProduct("SampleProduct", GetStoreType(), "com.antsarmies.pack10", "SampleProduct $" + sPrice, "A fake product with price $"+sPrice,sPrice, "$", "USD", "$" + sPrice);
			return pStoreProduct;
		}
	}
}

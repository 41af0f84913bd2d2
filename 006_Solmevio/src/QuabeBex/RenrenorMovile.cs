/*
 * Sells SMS-billed items whose identifiers are numeric price points. Validate reads the IAP key
 * from config, and OnInitialize hooks the static callbacks and starts the wrapper with that key,
 * the app name and this game object. Product data is built locally with no store query. A purchase
 * is sent through the wrapper, and its outcome reaches the base class either from the immediate
 * response or from the callbacks.
 */
using UnityEngine;
using BridaBex.Wrappers.Movile;

namespace QuabeBex
{
	public class RenrenorMovile : QuabeBex
	{
		string m_sIapKey;
		
		public RenrenorMovile ()
		{
		}
		
		
		public override AvailableSDKs GetSdkType ()
		{
			return AvailableSDKs.Movile;
		}
		
		public override bool Validate ()
		{
			m_sIapKey = RenrenorConfigReader.GetValue("Movile","iapKey");
			
			if (Application.isPlaying) {
			}
			
			// An empty key fails validation. Validate does not check which store the app config
			// selects.
			return m_sIapKey.Length > 0;
		}
		
		public override string DumpKeys ()
		{
			Validate();
			return GetSdkType() + ". Keys: m_ItemGroup["+m_sIapKey+"]";
		}
		
		public override AvailableStore GetStoreType ()
		{
			return AvailableStore.Movile;
		}
		
		public override int GetIdentifierIndex ()
		{
			return 5;
		}
		
		public override void OnInitialize ()
		{
			RenrenorMovileCallback.OnErrorSendingSMSTransaction += RenrenorMovileCallback_OnErrorSendingSMSTransaction;
			RenrenorMovileCallback.OnCreateBillOnDemand += RenrenorMovileCallback_OnCreateBillOnDemand;
			
			RenrenorMovileWrapper.Initialize(m_sIapKey, RenrenorConfigReader.GetAppConfig().AppName, gameObject);
		}
		
		protected override void RequestProductData (string[] sProductsIdentifiers)
		{
			foreach (string sPricePoint in sProductsIdentifiers)
			{
				StoreProduct pStore = QuabeBexManager.GetInstance().GetProductByIdentifier(sPricePoint);
				
				if (pStore != null)
				{
					// The identifier is treated as an amount in hundredths. For example, "499"
					// becomes 4.99 and displays as "R$4.99" in a culture that uses '.' as the
					// decimal separator.
					float price = RenrenorStringExtensions.ToFloat(sPricePoint) / 100f;

					// Title
					pStore.SetProductBody("Movile Item " + sPricePoint, "Fills with Movile Credit " + sPricePoint, sPricePoint, string.Empty, string.Empty, "R$" + price.ToString("0.00"));
				}
				else
				{
				}
			}
			
			// Finishes at once with no error, because nothing is fetched remotely.
			OnFinishRequestProductData(false, "success"); 
		}
		
		public override void PurchaiseProduct (StoreProduct pStoreProduct, int iAmount)
		{
			base.PurchaiseProduct (pStoreProduct, iAmount);

			int productIdAux;
			// A non-numeric identifier makes TryParse leave productIdAux at 0.
			int.TryParse(pStoreProduct.ProductIdentifier, out productIdAux);
			RenrenorMovileWrapper.PurchaseResponse pResult = RenrenorMovileWrapper.PurchaiseProduct(m_sIapKey, "{\"Playerid\":104111}", productIdAux);
			
			// Only these three responses fail right away. Any other response leaves completion to
			// the callbacks registered in OnInitialize.
			switch (pResult) {
				case (RenrenorMovileWrapper.PurchaseResponse.ERROR_BILLING_AMOUNT):
				case (RenrenorMovileWrapper.PurchaseResponse.ERROR_IAP_KEY):
				case (RenrenorMovileWrapper.PurchaseResponse.ERROR_MISSING_PARAMETERS):
					OnPurchaseFail("Error with exception ["+pResult+"]");
					break;
				
			}
			
		}
		
		void RenrenorMovileCallback_OnErrorSendingSMSTransaction (RenrenorMovileErrorSendingInfo pResult)
		{
			OnPurchaseFail(pResult.m_SResultMessage);
		}

		void RenrenorMovileCallback_OnCreateBillOnDemand (RenrenorMovileResults pResult)
		{
			OnPurchaseSuccess();
		}
		
		
		
		public override void SynchronizePurchase (WebServiceScript.ResultHandler res)
		{
		}
	}
}

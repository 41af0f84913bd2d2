/*
 * Connects the base purchase flow to the store wrapper in BridaBex.Wrappers.SansungStore. Validate
 * reads the item group only when the app config names Samsung. OnInitialize creates the wrapper's
 * listener as a child of this object, registers it with GameRestarter and subscribes to its static
 * events. A product request remembers the requested ids, and the list-success event matches them
 * against the returned items. A successful payment saves its ids and JSON so SynchronizePurchase
 * can send the saved receipt to VerifySamsungReceipt.
 */
using UnityEngine;
using BridaBex.Wrappers.SansungStore;

namespace QuabeBex
{
	public class RenrenorSamsungStore : QuabeBex
	{
		/// <summary>
		/// Validate replaces this default when the configured store is Samsung.
		/// </summary>
		private string m_ItemGroup = "SAMSUNG_ITEM_GROUP_ID";
		
		/// <summary>
		/// The last purchase VO.
		/// </summary>
		public RenrenorSamsungPurchaseVo m_pLastPurchaseVO;
		
		
		/// <summary>
		/// RequestProductData sets this and the list-success handler clears it. That handler
		/// expects a preceding request to have set it.
		/// </summary>
		string[] m_vProductsIdentifiers;
		
		//	IMPLEMENTS SAMSUNG STORE
		public RenrenorSamsungStore() { }
		
		public override AvailableSDKs GetSdkType ()
		{
			return AvailableSDKs.SamsungStore;
		}
		
		public override bool Validate()
		{
			if (RenrenorConfigReader.GetAppConfig().Config.Store != AvailableStore.Samsung.ToString()) {
				return false;
			}
			
			m_ItemGroup = RenrenorConfigReader.GetValue("SamsungStore","storeGroup");
			
			if (Application.isPlaying) {
			}
			
			return m_ItemGroup.Length > 0;
		}
		
		
		public override string DumpKeys()
		{
			Validate();
			return GetSdkType() + ". Keys: m_ItemGroup["+m_ItemGroup+"]";
		}
		
		
		public override void RemoveFromProject (bool bRevert)
		{
			base.RemoveFromProject (bRevert);
			
			BaseSDKBehaviour.MoveAndroidAssetFolder ("SamsungStore",bRevert);
		}
		
		public override AvailableStore GetStoreType()
		{
			return AvailableStore.Samsung;
		}
		
		
		public override int GetIdentifierIndex()
		{
			return 4;
		}

		public override void OnInitialize()
		{
			int iDebugMode = DEBUG.IsEnabled() ? 1 : 0;
			RenrenorSamsungStoreListener pStoreBridge = RenrenorSamsungStoreWrapper.Initialize(m_ItemGroup, iDebugMode, "RenrenorSamsung");
			// Parenting ties the listener's transform to this object.
			pStoreBridge.gameObject.transform.parent = this.gameObject.transform;
			GameRestarter.AddDontDestroy(pStoreBridge.gameObject);

			RenrenorSamsungStoreListener.m_OnListItemError += RenrenorSamsungStoreListener_m_OnListItemError;
			RenrenorSamsungStoreListener.m_OnListItemSuccess += RenrenorSamsungStoreListener_m_OnListItemSuccess;
			RenrenorSamsungStoreListener.m_OnPaymentError += RenrenorSamsungStoreListener_m_OnPaymentError;
			RenrenorSamsungStoreListener.m_OnPaymentSuccess += RenrenorSamsungStoreListener_m_OnPaymentSuccess;
		}
		
		
		public override bool IsStoreAvailable ()
		{
			return base.IsStoreAvailable ();
		}
		
		public override void PurchaiseProduct (StoreProduct pStoreProduct, int iAmount)
		{
			base.PurchaiseProduct (pStoreProduct, iAmount);
			RenrenorSamsungStoreWrapper.PurchaiseProduct(pStoreProduct.ProductIdentifier, iAmount);
		}
		
		protected override void RequestProductData (string[] sProductsIdentifiers)
		{
			m_vProductsIdentifiers = sProductsIdentifiers;
			// The item list comes back through the list success or error events subscribed in
			// OnInitialize.
			RenrenorSamsungStoreWrapper.ListItems(1, 100, "00");
		}
		
		#region EVENTS
		void RenrenorSamsungStoreListener_m_OnPaymentSuccess (RenrenorSamsungPurchaseVo pPurchaseVO)
		{
			// The quantity is fixed at 1. The payment id becomes the transaction id and the
			// purchase JSON becomes the receipt.
			SaveTransactionInfo (pPurchaseVO.mItemId, pPurchaseVO.mPaymentId, 1, pPurchaseVO.mJson);
			
			base.OnPurchaseSuccess();
		}
		
		void RenrenorSamsungStoreListener_m_OnPaymentError (RenrenorSamsungErrorVo pErrorVO)
		{
			base.OnPurchaseFail(pErrorVO.mErrorString);
		}
		
		void RenrenorSamsungStoreListener_m_OnListItemSuccess (System.Collections.Generic.List<RenrenorSamsungItemVo> vListItemVO)
		{
			// A null list skips matching but still finishes the request.
			if (vListItemVO != null) {
				foreach (string skuFromServer in m_vProductsIdentifiers)
				{
					if(string.IsNullOrEmpty(skuFromServer))
						continue;
					
					bool bFound = false;
					foreach(RenrenorSamsungItemVo vVO in vListItemVO)
					{
						if (vVO == null) {
							continue;
						}
						
						// Empty requested ids and null items are skipped, and the first match with
						// a known product stops the search. An id that matches an item but has no
						// known product keeps searching and ends up logged as not found.
						if (skuFromServer == vVO.mItemId)
						{
							StoreProduct pStore = QuabeBexManager.GetInstance().GetProductByIdentifier(skuFromServer);
							
							if (pStore != null)
							{
								pStore.SetProductBody(vVO.mItemName, vVO.mItemDesc, ExtractPriceFromString(vVO.mItemPriceString).ToString(), vVO.mCurrencyUnit, string.Empty, vVO.mItemPriceString);
								
								bFound = true;
								break;
							}
						}
					}
					
					if (!bFound)
					{
						Debug.LogError("["+skuFromServer+"] did not found in Samsung Store!!");
					}
				}
			}
			else
			{
			}
			
			// Ids are cleared before reporting, so a later list event does not reuse them.
			m_vProductsIdentifiers = null;
			OnFinishRequestProductData(false, "success");
			
		}
		
		void RenrenorSamsungStoreListener_m_OnListItemError (RenrenorSamsungErrorVo pErrorVO)
		{
			OnFinishRequestProductData(true, "success");
		}
		#endregion
		
		public override void SynchronizePurchase (WebServiceScript.ResultHandler res)
		{
			string sTransactionReceipt = PlayerPrefs.GetString(SAVE_TRANSACTION_RECEIPT);
			// Reads the receipt saved under the base class key and passes the caller's handler
			// straight to the web service.
			WebServiceHandler.GetInstance().VerifySamsungReceipt(sTransactionReceipt, res);
		}
		
		
	}
}

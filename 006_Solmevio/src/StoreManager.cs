/*
 * Loads the cash store catalogue and runs the purchase synchronization flow, all through static
 * state. DownloadStoreInfo registers one product header per Product element of the IAP XML and
 * requests product data; OnRequestComplete then fires the stored download callback once.
 * SynchronizePurchase blocks input with a loading screen, raises the buying flag and asks
 * QuabeBexManager to sync, and OnTransactionSynchronized routes the result to a timed retry, an
 * error popup or a reward popup. The completion callback lives in a static field shared by these
 * steps, so only one synchronization can be tracked at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using QuabeBex;
using UnityEngine;

public class StoreManager : SingletonClass<StoreManager>, IPausable
{
    /// <summary>
    /// Raised by SynchronizePurchase and lowered as soon as OnTransactionSynchronized receives any
    /// result; IsExecuting reports it to the pause system.
    /// </summary>
    public static bool m_bIsBuyinItem;
    public static CommonDefs.SimpleCommand m_pOnDownloadComplete;
    public static CommonDefs.SimpleCommand m_pOnSynchComplete;

    /// <summary>
    /// Set to true by OnRequestComplete and never set back to false here; IsDownloadingItens
    /// returns it.
    /// </summary>
    public static bool m_bItensDownloaded;
    /// <summary>
    /// Counts consecutive scheduled retries; it is reset to 0 only when the retry limit is
    /// exceeded.
    /// </summary>
    private static int m_iPurchaseRetryCounter;

    /// <summary>
    /// Holds the JSON of the latest synchronization result, whether it passed or failed.
    /// </summary>
    static JsonObjectHelper m_pLastPurchaseResultJson = null;
    public static JsonObjectHelper GetLastJsonPurchaseResult()
    {
        return m_pLastPurchaseResultJson;
    }

    /// <summary>
    /// DownloadStoreInfo calls this, so a synchronization still in progress loses its completion
    /// callback.
    /// </summary>
    public static void Clear()
    {
        m_pOnDownloadComplete = null;
        m_pOnSynchComplete = null;
    }

    public static void SetBuyingItem(bool bBuying)
    {
        m_bIsBuyinItem = bBuying;
    }

    public static bool IsBuyingItem()
    {
        QuabeBexManager.Log("IsBuyingItem[" + m_bIsBuyinItem + "]");
        return m_bIsBuyinItem;
    }

    public static bool IsDownloadingItens()
    {
        return m_bItensDownloaded;
    }

    public static void DownloadStoreInfo(CommonDefs.SimpleCommand pOnDownloadComplete)
    {
        SingletonClass<StoreManager>.GetInstance().InitializePausable();
        Clear();

        var aItens = GameDataReader.GetAllShoppingItemInfo(false, RESOURCE_TYPE.Cash);
        // When no cash items exist, OnRequestComplete runs before the caller's callback is
        // attached, so that callback is never invoked; only the downloaded flag is set.
        if (aItens == null)
        {
            OnRequestComplete(true, Lokaki.GetText("MNU_COMMON_GENERIC_ERROR"), null);
            return;
        }

        // The delegate was just cleared, so it holds only this callback after +=.
        m_pOnDownloadComplete += pOnDownloadComplete;

        var lsProducts = GameDataReader.GetIAPInfo();
        var ndProducts = GameDataReader.GetIAPInfoXML();

        XmlNodeList ndProductList = ndProducts.GetElementsByTagName("Product");
        for (int ndProduct = 0; ndProduct < ndProductList.Count; ndProduct++)
        {
            // Each Product element must carry name, type and identifier attributes, or reading
            // Value throws; price, description, title and data1 to data3 fall back to empty
            // strings.
            var sName = ndProductList[ndProduct].Attributes["name"].Value;
            var eStoreStore = UnitsSkinManager.ParseEnum<AvailableStore>(ndProductList[ndProduct].Attributes["type"].Value);
            var sProductSKU = ndProductList[ndProduct].Attributes["identifier"].Value;

            var sPrice = ndProductList[ndProduct].Attributes["price"] != null ? ndProductList[ndProduct].Attributes["price"].Value : string.Empty;
            var sDescription = ndProductList[ndProduct].Attributes["description"] != null ? ndProductList[ndProduct].Attributes["description"].Value : string.Empty;
            var sTitle = ndProductList[ndProduct].Attributes["title"] != null ? ndProductList[ndProduct].Attributes["title"].Value : string.Empty;

            var sData1 = ndProductList[ndProduct].Attributes["data1"] != null ? ndProductList[ndProduct].Attributes["data1"].Value : string.Empty;
            var sData2 = ndProductList[ndProduct].Attributes["data2"] != null ? ndProductList[ndProduct].Attributes["data2"].Value : string.Empty;
            var sData3 = ndProductList[ndProduct].Attributes["data3"] != null ? ndProductList[ndProduct].Attributes["data3"].Value : string.Empty;

            //-- Add Product Header
            var pProd = RenrenorDirect.Store.AddProductHeader(sName, eStoreStore, sProductSKU);
            if (pProd != null)
            {
                // Title and description are converted with ToInt before the localized lookup,
                // while price is passed as raw text.
                pProd.SetProductHeaderExtension(Lokaki.GetText(sTitle.ToInt()), Lokaki.GetText(sDescription.ToInt()), sPrice, sData1, sData2, sData3);
            }
        }

        RenrenorDirect.Store.RequestProductData(OnRequestComplete, true);
    }

    /// <summary>
    /// The parameters are ignored; the callback runs at most once because it is nulled afterwards,
    /// and the downloaded flag is set even when bError is true.
    /// </summary>
    public static void OnRequestComplete(bool bError, string sMessage, QuabeBex.QuabeBex pStore)
    {
        if (m_pOnDownloadComplete != null)
            m_pOnDownloadComplete();
        else
            Debug.Log("DONOT call OnRequestComplete");

        m_pOnDownloadComplete = null;
        m_bItensDownloaded = true;
    }

    
    public static bool HasPendentPurchase()
    {
        return SingletonComponent<QuabeBex.QuabeBexManager>.GetInstance().HasPendentPurchase();
    }

    /// <summary>
    /// The pending product is dereferenced without a check, so callers should confirm
    /// HasPendentPurchase first.
    /// </summary>
    public static void SynchronizePendendPurchase(CommonDefs.SimpleCommand pCompleteCallback)
    {
        //--- We recover a pendent purchase and synchronize it
        StoreProduct pPendentPurchase = SingletonComponent<QuabeBex.QuabeBexManager>.GetInstance().GetPendentProductPurchase();
        QuabeBex.QuabeBex pStore = SingletonComponent<QuabeBex.QuabeBexManager>.GetInstance().GetStoreByProductName(pPendentPurchase.Name);
        if (pStore != null)
        {
            // Attaching the product to its store makes the following synchronization act on this
            // pending purchase.
            pStore.PurchasingProduct = pPendentPurchase;
            SynchronizePurchase(pCompleteCallback);            
        }
        else
        {
            Debug.LogError("Didnt find store for product[" + pPendentPurchase.Name + "] to restore");
        }
    }

    /// <summary>
    /// The blocking loading screen stays up until OnTransactionSynchronized,
    /// OnTransactionSynchWithError or the retry limit closes it.
    /// </summary>
    public static void SynchronizePurchase(CommonDefs.SimpleCommand pCompleteCallback)
    {
        //--- Start Sinchronization process
        LoadingScreen.ShowLoading(Lokaki.GetText("SYNHING_ITEM_MSG"), LoadingScreen.INPUT_MODE.BlockAll, null);
        LoadingScreen.SetBackgroundVisible(true);
        SetBuyingItem(true);
        // Overwritten on each call; ScheduledSynchonize passes the same callback back in, so it
        // survives retries.
        m_pOnSynchComplete = pCompleteCallback;
        SingletonComponent<QuabeBex.QuabeBexManager>.GetInstance().SynchronizePurchase(OnTransactionSynchronized);
    }

    public static IEnumerator ScheduledSynchonize()
    {
        // The counter is compared before it is incremented. With a maximum of 3, calls with
        // counter values 0 to 3 retry, and the fifth call, seeing 4, shows the error.
        if (m_iPurchaseRetryCounter++ > Defs.IAP_RETRY_MAX_UNTIL_ERROR)
        {
            m_iPurchaseRetryCounter = 0;
            LoadingScreen.SetCloseAvailability(true);
            LoadingScreen.CloseLoading();
            // The callback goes to the popup and the field is not cleared on this path.
            GenericPopup.Spawn().ShowConfirm(Lokaki.GetText("MNU_COMMON_GENERIC_ERROR"), Lokaki.GetText("STORE_SYNC_ERROR"), m_pOnSynchComplete);
            SingletonComponent<QuabeBex.QuabeBexManager>.GetInstance().ClearTransactionInfo();
            yield break;
        }
        // The loading screen is not closed during the wait, so input stays blocked between
        // attempts.
        yield return new WaitForSeconds(Defs.IAP_RETRY_WAITTIME);        
        SynchronizePurchase(m_pOnSynchComplete);
    }

    public static void OnTransactionSynchronized(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Cleared before the result is classified; a retry raises it again through
        // SynchronizePurchase.
        SetBuyingItem(false);
        m_pLastPurchaseResultJson = resultJson;
        // Zero means failure; any other value is treated as success.
        if (passed == 0)
        {
            // This is the only result that schedules another attempt.
            if (result == "error code 999")
            {
                Scheduler.Execute(ScheduledSynchonize());
            }
            else if (result == "error code 992")
            {
                // This code ends without a popup; the completion callback is invoked directly.
                OnTransactionSynchWithError();
            }
            else if (result == "ERROR_PURCHASE_ALREADY_DELIVERED")
            {
                OnTransactionSynchWithError(Lokaki.GetText("ERROR_PURCHASE_ALREADY_DELIVERED"));
            }
            else
            {
                // The localized template's <Error> placeholder is replaced with the raw result
                // text.
                OnTransactionSynchWithError(Lokaki.GetText("STORE_PURCHASE_ERROR").Replace("<Error>", result));
            }           
        }
        else
        {
            LoadingScreen.SetCloseAvailability(true);
            LoadingScreen.CloseLoading();
            // The last store is dereferenced without a null check, but the purchasing product may
            // be null, in which case no IAP event is sent.
            var pStore = SingletonComponent<QuabeBexManager>.GetInstance().GetLastStore();
            var pProd = pStore.GetPurchasingProduct();
            if (pProd != null) EventsHelper.IAPPurchaseEvent(pProd);
            SingletonComponent<QuabeBex.QuabeBexManager>.GetInstance().ClearTransactionInfo();
            QuabeBexManager.Log("Transactio completed!!! congrats");
            GenericPopup.Spawn().ShowConfirm(Lokaki.GetText("STORE_SYNC_COMPLETE"), Lokaki.GetText("STORE_REWARD_MESSAGE"), m_pOnSynchComplete);
            // The popup already holds its own reference to the delegate, so clearing the field
            // does not affect it.
            m_pOnSynchComplete = null;
        }
    }

    /// <summary>
    /// Transaction info is cleared first, then the popup or callback runs, and the loading screen
    /// is closed last.
    /// </summary>
    static void OnTransactionSynchWithError(string sErrorMessage = null)
    {
        SingletonComponent<QuabeBex.QuabeBexManager>.GetInstance().ClearTransactionInfo();
        if (sErrorMessage != null)
        {
            GenericPopup.Spawn().ShowConfirm(Lokaki.GetText("MNU_COMMON_GENERIC_ERROR"), sErrorMessage, m_pOnSynchComplete);
        }
        else
        {
            if (m_pOnSynchComplete != null)
                m_pOnSynchComplete();
        }
        m_pOnSynchComplete = null;
        LoadingScreen.SetCloseAvailability(true);
        LoadingScreen.CloseLoading();
    }
    #region interface methods

    public void InitializePausable()
    {
        SingletonClass<RenrenorPausable>.GetInstance().AddPausable(SingletonClass<StoreManager>.m_pInstance);
    }
    /// <summary>
    /// Each call also logs through IsBuyingItem.
    /// </summary>
    public bool IsExecuting()
    {
        return IsBuyingItem();
    }
    #endregion

}

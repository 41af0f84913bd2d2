/*
 * Runs one store purchase for a product name and reports the outcome through the callbacks given
 * at construction. DoBuy checks that payments are possible, blocks input with a loading screen,
 * starts the purchase and flags StoreManager as buying; the store then calls back the success,
 * cancel or failure handler. Success synchronizes with StoreManager and is handed OnFinish. Cancel
 * and failure close the loading screen, clear the store callbacks and show a popup whose
 * confirmation runs OnFinishWithError. Each finish callback is cleared after it runs, so it fires
 * at most once per listener.
 */
using System;
using QuabeBex;
using UnityEngine;

public class ShoppingEventListener
{
	private string m_sProductIdentifier;
	private int m_iPackID;
    private CommonDefs.SimpleCommand m_pOnFinishCallback;
    private CommonDefs.SimpleCommand m_pOnFinishErrorCallback;

	/// <summary>
	/// pOnFinishWithError may be left out, in which case a failure ends without a callback.
	/// </summary>
	public ShoppingEventListener(string sIdentifier
								, CommonDefs.SimpleCommand pOnFinish
								, CommonDefs.SimpleCommand pOnFinishWithError = null)
	{
		m_sProductIdentifier = sIdentifier;
        m_pOnFinishCallback = pOnFinish;
        m_pOnFinishErrorCallback = pOnFinishWithError;
	}

    ~ShoppingEventListener()
    {
        m_pOnFinishCallback = null;
        m_pOnFinishErrorCallback = null;

        Debug.Log("~ShoppingEventListener()");
    }
    
    
    public void DoBuy()
    {
        // When payments are disabled, the cancel handler runs with the disabled-payments title as
        // its error text. It therefore logs the cancel analytics event and sets the cancel flag.
        if (!SingletonComponent<QuabeBexManager>.GetInstance().CanMakePayments())
        {
            PurchaseCancelled(Lokaki.GetText("payment_disabled_makepayments_title"));
            return;
        }

        SetLoadingPopup(true, Lokaki.GetText("payment_hold_on"));
		RenrenorDirect.Store.PurchaseProductByProductName(m_sProductIdentifier
                                                    , new CommonDefs.SimpleCommand(PurchaseSuccessful)
                                                    , new CommonDefs.StringParameterCommand(PurchaseCancelled)
                                                    , new CommonDefs.StringParameterCommand(PurchaseFailed));

        // Every outcome handler clears this flag again.
        StoreManager.SetBuyingItem(true);
    }

    public void TestScreen()
    {
    }

    /// <summary>
    /// Runs when the failure or cancel popup is confirmed. It closes the loading screen, clears the
    /// buying flag and the store callbacks, then calls the error callback once.
    /// </summary>
    public void OnFinishWithError()
    {
        SetLoadingPopup(false);
        StoreManager.SetBuyingItem(false);

        UnregisterCallback();

        if (null != m_pOnFinishErrorCallback)
        {
            m_pOnFinishErrorCallback();
        }
        m_pOnFinishErrorCallback = null;
    }

    /// <summary>
    /// Handed to StoreManager.SynchronizePurchase by PurchaseSuccessful. It closes the loading
    /// screen and runs the success callback once.
    /// </summary>
    public void OnFinish()
    {
        SetLoadingPopup(false);
        StoreManager.SetBuyingItem(false);

        UnregisterCallback();

        if (null != m_pOnFinishCallback)
        {
            m_pOnFinishCallback();
        }
        m_pOnFinishCallback = null;
    }
	
    public void UnregisterCallback()
    {
        RenrenorDirect.Store.ClearCallbacks();
    }

    private void PurchaseFailed(String error)
    {
        SetLoadingPopup(false);

        UnregisterCallback();

        GenericPopup.Spawn().ShowConfirm(Lokaki.GetText("payment_failed_title"),
                Lokaki.GetText("payment_failed").Replace("<Error>", error),
                OnFinishWithError,
			    Lokaki.GetText("ui_ok"));

        StoreManager.SetBuyingItem(false);

        // send failed event
        RenrenorDirect.AnalyticsManager.LogEventWithParams("[SHOP] d. Purchase process status",
                            false, "1. All purchases", "Purchase error");
        SetLoadingPopup(false);
    }

    private void PurchaseCancelled(String error)
    {
        SetLoadingPopup(false);

        UnregisterCallback();

        string[] tags = Player.GetInstance().GetData().GetTags();
        // When local payments can show their store for the player's tags, no popup appears, so
        // OnFinishWithError is not reached on this path.
        if (!(RenrenorDirect.LocalPayments != null && RenrenorDirect.LocalPayments.CanShowStore(tags)))
        {
	        GenericPopup.Spawn().ShowConfirm(Lokaki.GetText("payment_failed_title"),
                    Lokaki.GetText("payment_canceled").Replace("<Error>", error),
                    OnFinishWithError,
				    Lokaki.GetText("ui_ok"));
        }

        StoreManager.SetBuyingItem(false);

        // send canceled event
        RenrenorDirect.AnalyticsManager.LogEventWithParams("[SHOP] d. Purchase process status",
                            false, "1. All purchases", "Purchase cancelled");

        // This static flag on ShoppingPopup is also set in the payments-disabled case.
        ShoppingPopup.m_PuchaseCanceledByUser = true;
        SetLoadingPopup(false);
    }

    private void PurchaseSuccessful()
    {
        // The loading screen opened in DoBuy stays up here; OnFinish closes it.
        StoreManager.SynchronizePurchase(OnFinish);

        StoreManager.SetBuyingItem(false);

        StoreProduct product = null;
        // The purchasing product's Name feeds the two purchase-point events: one keyed by level
        // name, one by elapsed day.
        product = RenrenorDirect.Store.GetLastStore().GetPurchasingProduct();
        
        RenrenorDirect.AnalyticsManager.LogEventWithParams("[SHOP] d. Purchase process status",
                    false, "1. All purchases", "Purchase complete");

        RenrenorDirect.AnalyticsManager.LogEventWithParams("[SHOP] e. Purchase points",
                    false, EventsHelper.GetAntHillLevelName(), product.Name);
        RenrenorDirect.AnalyticsManager.LogEventWithParams("[SHOP] e. Purchase points 2",
                    false, "Day " + EventsHelper.GetElapsedDay(), product.Name);
    }

    /// <summary>
    /// Opening blocks all input and forbids closing. Closing re-allows closing before it closes the
    /// screen.
    /// </summary>
    public void SetLoadingPopup(bool bOpen, string sText = null)
    {
        if (bOpen)
        {
            LoadingScreen.SetCloseAvailability(false);
            LoadingScreen.ShowLoading(sText, LoadingScreen.INPUT_MODE.BlockAll, null, 0);
            LoadingScreen.SetBackgroundVisible(true);
        }
        else
        {
            LoadingScreen.SetCloseAvailability(true);
            LoadingScreen.CloseLoading();
        }
    }


    /// <summary>
    /// Only clears the store callbacks; the finish callbacks are kept.
    /// </summary>
    public void Clear()
    {
        UnregisterCallback();
    }
}

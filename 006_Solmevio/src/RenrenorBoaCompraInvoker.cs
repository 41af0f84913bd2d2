/*
 * Connects purchase trigger events to the local payment flow. While the component is enabled it
 * listens for buy start, cancel, fail and success events. A start opens a warning popup, and fail
 * and success close it. A cancel closes the warning and, when local payments apply to the product,
 * opens a popup whose buy action runs the store's Buy coroutine. The product from the cancel event
 * is kept in m_pOrderedProduct until that action fires. The store's completion callback then shows
 * the checkout page in a web view, followed by a confirmation message.
 */
using System.Collections;
using UnityEngine;

public class RenrenorBoaCompraInvoker : MonoBehaviour
{
    private const string DEBUG_TITLE = "[RenrenorBoaCompraStoreInvoker]: ";

    IBoaCompraProduct m_pOrderedProduct;

    /// <summary>
    /// Handlers are added here and removed in OnDisable with the same method groups, so a disabled
    /// component stops receiving purchase events.
    /// </summary>
    protected virtual void OnEnable()
    {
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuyStart, ShowWarning);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuyCancel, ShowPopup);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuyFail, OnShowFail);
        // Success shares the fail handler, so both only close the warning popup.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuySuccess, OnShowFail);
    }

    protected virtual void OnDisable()
    {
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnBuyStart, ShowWarning);
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnBuyCancel, ShowPopup);
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnBuyFail, OnShowFail);
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnBuySuccess, OnShowFail);
    }

    /// <summary>
    /// Opens the local payments popup on buy cancel.
    /// </summary>
    private void ShowPopup(RenrenorTriggerEvent pEvent)
    {
        HideWarning();
        // Cleared first so that an early return leaves no product from an earlier cancel for
        // InvokeBoaCompra to buy.
        m_pOrderedProduct = null;

        // Parameter 0 must be the product and parameter 1 a string. Below, the string is only
        // checked for being non-empty.
        if (!pEvent.HasParam<IBoaCompraProduct>(0) || !pEvent.HasParam<string>(1))
        {
            return;
        }

        m_pOrderedProduct = pEvent.GetParam<IBoaCompraProduct>(0);
        if (m_pOrderedProduct == null)
        {
            return;
        }

        if (!AreLocalPaymentsAvailable(m_pOrderedProduct))
        {
            return;
        }

        string sTextOrId = pEvent.GetParam<string>(1);
        // An empty second parameter returns without a popup, yet m_pOrderedProduct stays set from
        // the lines above.
        if (!string.IsNullOrEmpty(sTextOrId))
        {
            var pPopop = UIPopupManager.GetPopup<LocalPaymentsPopup>();
            if (pPopop != null)
            {                
                pPopop.Open();
                // The popup later calls InvokeBoaCompra, which reads m_pOrderedProduct at that
                // moment rather than when the popup opened.
                pPopop.SetBuyDelegate(InvokeBoaCompra);
            }
            return;
        }
    }

    /// <summary>
    /// Both the store's player-tag check and its currency check must pass. A null LocalPayments
    /// counts as unavailable, and the &amp;&amp; stops CanShowStore's false result from reaching
    /// the currency lookup.
    /// </summary>
    private bool AreLocalPaymentsAvailable(IBoaCompraProduct pProduct)
    {
        if (RenrenorDirect.LocalPayments != null)
        {
            string[] tags = Player.GetInstance().GetData().GetTags();
            return RenrenorDirect.LocalPayments.CanShowStore(tags) && RenrenorDirect.LocalPayments.AcceptsCurrency(pProduct.CurrencyCode);
        }
        return false;
    }

    /// <summary>
    /// Invokes the boa compra web page with an order for the selected product.
    /// </summary>
    private void InvokeBoaCompra()
    {
        // The coroutine runs on this component, so deactivating or destroying its GameObject ends
        // the purchase flow.
        StartCoroutine(InvokeBoaCompraCoroutine());
    }

    private IEnumerator InvokeBoaCompraCoroutine()
    {
        if (m_pOrderedProduct != null && RenrenorDirect.LocalPayments != null)
        {
            // All input stays blocked while Buy waits for the order request. The loading screen
            // closes after Buy ends, including after its early failure exits.
            LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll);
            yield return StartCoroutine(RenrenorDirect.LocalPayments.Buy(m_pOrderedProduct, OnCompletePayment));
            LoadingScreen.CloseLoading();
        }
    }

    private void OnCompletePayment(string sOrder, string sUrl)
    {
        StartCoroutine(OnCompletePaymentCoroutine(sOrder, sUrl));
    }

    private IEnumerator OnCompletePaymentCoroutine(string sOrder, string sUrl)
    {
        // Buy passes two nulls on every failure path, so only a success has both values non-empty.
        if (!string.IsNullOrEmpty(sOrder) && !string.IsNullOrEmpty(sUrl))
        {
            var pPopup = UIPopupManager.GetPopup<WebViewPopup>();
            if (pPopup != null)
            {
                pPopup.SetUrl(sUrl);
                pPopup.SetTitle(Lokaki.GetText(1874));
                pPopup.SetSize(new Vector3(0.9f, 0.9f));
                pPopup.Open();

                // Polls once per frame until the user closes the web view, then shows the
                // follow-up confirmation. If no WebViewPopup is found, nothing is shown.
                while (pPopup.IsOpen())
                {
                    yield return null;
                }

                GenericPopup.Spawn()
                            .ShowConfirm(Lokaki.GetText(1874),
                                         Lokaki.GetText(1877),
                                         null,
                                         Lokaki.GetText(33));

            }
        }
        else
        {
            // Reached for any failed Buy, whether the store was unavailable, the currency was
            // rejected or the order was empty.
            GenericPopup.Spawn()
                        .ShowConfirm(Lokaki.GetText(1874),
                                     Lokaki.GetText(1876),
                                     null,
                                     Lokaki.GetText(33));
        }
    }

    /// <summary>
    /// Shows the warning popup when a purchase of a product payable through the local store starts.
    /// </summary>
    private void ShowWarning(RenrenorTriggerEvent pEvent)
    {
        // Requires parameter 0 to be present and non-null before the availability check.
        if (!pEvent.HasParam<IBoaCompraProduct>(0) || pEvent.GetParam<IBoaCompraProduct>(0) == null)
        {
            return;
        }

        var pProduct = pEvent.GetParam<IBoaCompraProduct>(0);
        if (AreLocalPaymentsAvailable(pProduct))
        {
            UIPopupManager.OpenPopup<BoaCompraPopup>();
        }
    }

    /// <summary>
    /// Shows the fail.
    /// </summary>
    private void OnShowFail(RenrenorTriggerEvent pEvent)
    {
        HideWarning();
    }

    /// <summary>
    /// Hides the warning popup.
    /// </summary>
    private void HideWarning()
    {
        // Called from the cancel, fail and success handlers.
        UIPopupManager.ClosePopup<BoaCompraPopup>();
    }
}

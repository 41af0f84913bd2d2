/*
 * Creates payment orders with a web checkout service and builds the checkout URL for a product.
 * Initialize must be called with a config before anything works. Available also requires the
 * component to be active and enabled and the config to be enabled. Buy is a coroutine: it checks
 * availability and currency, then waits on CreateNewOrder, which sends the order through
 * WebServiceHandler and polls a completion flag. Buy reports through a callback with either the
 * order and the URL or two nulls. The order and the completion flag are instance fields shared by
 * these coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

public class RenrenorBoaCompraStore : MonoBehaviour
{
    private const string DEBUG_TITLE = "[RenrenorBoaCompraStore]: ";

    /// <summary>
    /// Set once by a successful Initialize and never cleared, so later configs are ignored.
    /// </summary>
    bool m_bInitialized;

    /// <summary>
    /// Reset before each order request and set by its callback; CreateNewOrder yields until it
    /// becomes true.
    /// </summary>
    bool m_bHasRequestCompleted;
    WWW m_pCurrentOrder;

    IRenrenorBoaCompraConfig m_pConfig;
    string m_sOrder;

    /// <summary>
    /// Is the store enabled and ready!
    /// </summary>
    private bool Available
    {
        get
        {
            if (m_pConfig == null)
            {
                return false;
            }

            // isActiveAndEnabled is false while this component is disabled or its GameObject is
            // inactive.
            return m_bInitialized &&
                   this.isActiveAndEnabled &&
                   m_pConfig.Enabled;
        }
    }

    /// <summary>
    /// Determines whether this instance can show store for the specified player tags.
    /// </summary>
    public bool CanShowStore(string[] lPlayerTags)
    {
        if (Available)
        {
            // A null tag array on either side hides the store, even when no restriction is
            // configured.
            if (lPlayerTags == null || m_pConfig.PlayerTags == null)
            {
                return false;
            }

            //no need to check if there is no constraint
            if (m_pConfig.PlayerTags.Length <= 0)
            {
                // An empty configured list lets every player through.
                return true;
            }

            //verify if any of the tags is included in the player tags
            return lPlayerTags.Any(s => m_pConfig.PlayerTags.Contains(s));
        }
        return false;
    }

    /// <summary>
    /// Initializes the store.
    /// </summary>
    public void Initialize(IRenrenorBoaCompraConfig pConfig)
    {
        // A repeated call keeps the first config and only logs a warning.
        if (m_bInitialized)
        {
            Debug.LogWarning(DEBUG_TITLE + "Already initialized!");
            return;
        }

        if (pConfig != null)
        {
            m_pConfig = pConfig;
            m_bInitialized = true;
        }
        else
        {
            // A null config leaves the store uninitialized, so a later call with a valid config
            // can still succeed.
            Debug.LogWarning(DEBUG_TITLE + "RenrenorBoaCompraConfig.xml cannot be null!");
        }
    }

    /// <summary>
    /// Checks whether the store accepts the specified currency code.
    /// </summary>
    public bool AcceptsCurrency(string sCurrencyCode)
    {
        RenrenorBoaCompraCurrency eResult;
        // True only when the code matches some currency's GetCode and that currency's bits are all
        // set in AcceptedCurrencies.
        return TryGetCurrency(sCurrencyCode, out eResult);
    }

    /// <summary>
    /// Checks whether the store accepts the specified currency.
    /// </summary>
    public bool AcceptsCurrency(RenrenorBoaCompraCurrency eCurrencyCode)
    {
        RenrenorBoaCompraCurrency eResult;
        // Converts the value to its code and back. A value with no code gives an empty string,
        // which TryGetCurrency rejects, so the result is false.
        if (!TryGetCurrency(eCurrencyCode.GetCode(), out eResult))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tries to get the currency by code.
    /// </summary>
    private bool TryGetCurrency(string sCurrencyCode, out RenrenorBoaCompraCurrency eResult)
    {
        // On failure the out value stays 0.
        eResult = 0;
        if (!string.IsNullOrEmpty(sCurrencyCode))
        {
            // Scans every defined enum value and returns at the first one that matches and is
            // accepted.
            var eCurrencies = (RenrenorBoaCompraCurrency[])Enum.GetValues(typeof(RenrenorBoaCompraCurrency));

            foreach (var eCurrency in eCurrencies)
            {
                if (sCurrencyCode == eCurrency.GetCode())
                {
                    // A bitmask test. With AcceptedCurrencies set to REAL|EURO, the code "BRL"
                    // finds REAL and (REAL|EURO) & REAL equals REAL, so it succeeds. "USD" finds
                    // AMERICAN_DOLLAR, whose bit is not set, so it fails.
                    if ((m_pConfig.AcceptedCurrencies & eCurrency) == eCurrency)
                    {
                        eResult = eCurrency;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Buys the product.
    /// </summary>
    public IEnumerator Buy(IBoaCompraProduct pStoreProduct, Action<string, string> OnCompletePayment)
    {
        // Every exit from Buy invokes the callback when one is given, with two nulls on failure,
        // so the caller's completion step always runs.
        if (!Available || pStoreProduct == null)
        {
            Debug.LogWarning(DEBUG_TITLE + "Either the store is not available or product is null!");            

            if (OnCompletePayment != null)
            {
                OnCompletePayment.Invoke(null, null);
            }
            yield break;
        }

        RenrenorBoaCompraCurrency eCurrency;
        if (!TryGetCurrency(pStoreProduct.CurrencyCode, out eCurrency))
        {
            Debug.LogWarning(DEBUG_TITLE + "Invalid currency! Check if store accepts currency before invoking the store!");
            
            if (OnCompletePayment != null)
            {
                OnCompletePayment.Invoke(null, null);
            }
            yield break;
        }

        //Create new order
        yield return StartCoroutine(CreateNewOrder(pStoreProduct));

        //2. Validate the order
        if (String.IsNullOrEmpty(m_sOrder))
        {
            Debug.LogWarning(DEBUG_TITLE + "The order is invalid !");
            
            if (OnCompletePayment != null)
            {
                OnCompletePayment.Invoke(null, null);
            }
            yield break;
        }

        //url => Checkout Url + ? + ORDER + LANGUAGE
        string sUrl = m_pConfig.BoaCompraCheckoutURL + "?order=" + WWW.EscapeURL(m_sOrder) + "&language=" + GetLanguage();

        if (OnCompletePayment != null)
        {
            OnCompletePayment.Invoke(m_sOrder, sUrl);
        }
    }

    /// <summary>
    /// Gets the language.
    /// </summary>    
    private string GetLanguage()
    {
        // BR maps to "pt-BR" and SP to "es". Every other language falls back to "en".
        switch (Lokaki.GetCurrentLanguage())
        {
            case Lokaki.LANGUAGES.BR: return "pt-BR";
            case Lokaki.LANGUAGES.SP: return "es";
            default: return "en";
        }
    }

    /// <summary>
    /// Creates the new order.
    /// </summary>    
    private IEnumerator CreateNewOrder(IBoaCompraProduct pStoreProduct)
    {
        // Cleared first so that every early exit leaves null, which Buy treats as an invalid
        // order.
        m_sOrder = null;
        if (pStoreProduct != null)
        {
            if (Available)
            {
                //fix some wierd value like "99.9999999" => convert fields            
                float fPrice;
                // Parsed with the current culture. An unparsable price ends the coroutine with no
                // order.
                if (!float.TryParse(pStoreProduct.Price, out fPrice))
                {
                    yield break;
                }
                // Converts the price to hundredths with rounding. "99.99" gives 9999, and
                // "99.9999999" gives 9999.99999, which rounds to 10000.
                var price = Mathf.RoundToInt(fPrice * 100);


                var game_id = m_pConfig.GameID;
                var currency_code = pStoreProduct.CurrencyCode;
                var description = pStoreProduct.Description;
                var product_identifier = pStoreProduct.ProductIdentifier;

                Hashtable pOrderItem = new Hashtable();

                // Fills in a description when the product has none, and this value is also sent as
                // the request's description argument.
                if (string.IsNullOrEmpty(description))
                {
                    description = "Package " + pStoreProduct.Title;
                }

                pOrderItem.Add("item_description", description);                
                pOrderItem.Add("item_price", price);
                pOrderItem.Add("product_identifier", pStoreProduct.ProductIdentifier);

                ArrayList lArray = new ArrayList();
                lArray.Add(pOrderItem);

                // The order data is a JSON array holding one object with the description, price
                // and product identifier.
                var order_data = MiniJSON.JsonEncode(lArray);

                m_bHasRequestCompleted = false;
                // passed == 1 means the request succeeded, and the order id is read from
                // result.order. Any exception during that read leaves the order null. The
                // completion flag is set in every outcome, so the wait loop can end.
                WebServiceHandler.GetInstance().CreateNewVirtualStoreOrder(game_id, price, currency_code, description, order_data, product_identifier, (int passed, string act, string result, JsonObjectHelper resultJson) =>
                {
                    if (passed == 1)
                    {
                        try
                        {
                            JsonObjectHelper root = new JsonObjectHelper(resultJson.GetHastable("result"));
                            m_sOrder = root.GetString("order", null);
                        }
                        catch
                        {
                            m_sOrder = null;
                        }
                    }
                    m_bHasRequestCompleted = true;
                });

                // Polls once per frame. Completion depends only on the request callback setting
                // the flag.
                while (!m_bHasRequestCompleted)
                {
                    yield return null;
                }
            }
        }
    }
}

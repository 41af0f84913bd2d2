/*
 * Runs purchases and price lookup through the MpUtils payment API, using a single registered
 * instance. RequestProductData marks one Waiting slot per product and starts a price fetch for
 * each. It then schedules a SetPrice coroutine per product to poll the fetched price and operator
 * support, and runs CheckAvailability to wait until no slot is Waiting before reporting the
 * result. A purchase sets m_bPaymentStarted and calls MakePayment. The outcome arrives as a
 * broadcast message id, picked up each frame in Update or on resume in OnApplicationPause, and
 * ProceedMessage turns the payment response into success, failure or cancel and clears the flag.
 */
using System;
namespace QuabeBex
{
    public class RenrenorFortumo : QuabeBex
    {
        /// <summary>
        /// State of each product's price request; CheckAvailability counts any value other than
        /// Waiting or NotAvailable as supported.
        /// </summary>
        private enum Availability
        {
            None,
            Available,
            NotAvailable,
            Waiting
        }

        /// <summary>
        /// Poll interval in seconds, shared by the SetPrice coroutines and CheckAvailability.
        /// </summary>
        private const float TIME_BETWEEN_SET_PRICES = 0.01f;

        static readonly string PAYMENT_NOT_SENT = "Payment not sent.";
        static readonly string PAYMENT_FAILD = "Payment failed.";
        static readonly string PAYMENT_BILLED = "Payment billed.";

        /// <summary>
        /// Created in Start and yielded by every polling coroutine.
        /// </summary>
        private UnityEngine.WaitForSeconds m_waitingTimeSetPrice;
        /// <summary>
        /// Holds one slot per identifier passed to RequestProductData, indexed the same way;
        /// SetPrice callbacks write their own slot and CheckAvailability reads all of them.
        /// </summary>
        private Availability[] m_RequestProductRequest;
        /// <summary>
        /// True from MakePayment until a response is processed, or until a resume without a message
        /// cancels the purchase.
        /// </summary>
        private bool m_bPaymentStarted;

        /// <summary>
        /// The first initialized instance; any later instance destroys itself in OnInitialize.
        /// </summary>
        private static RenrenorFortumo m_pMainInstance;

        public override AvailableStore GetStoreType()
        {
            return(AvailableStore.Fortumo);
        }

        public override AvailableSDKs GetSdkType()
        {
            return(AvailableSDKs.Fortumo);
        }

        public override bool Validate()
        {
            // Passes only while no instance has registered yet.
            return(m_pMainInstance == null);
        }

        public override void OnInitialize()
        {
            if (m_pMainInstance == null)
            {
                m_pMainInstance = this;
                if (mp.MpUtils.bridge != null)
                {
                    // The bridge's GameObject is handed to GameRestarter.AddDontDestroy only when
                    // the bridge exists.
                    GameRestarter.AddDontDestroy(mp.MpUtils.bridge.gameObject, false, 0);
                }
            }
            else
            {
                // A duplicate component removes itself at once, so m_pMainInstance stays the
                // instance registered first.
                UnityEngine.Object.DestroyImmediate(this);
            }
        }

        public override void RemoveFromProject(bool bRevert)
        {
            base.RemoveFromProject(bRevert);
            BaseSDKBehaviour.MoveAndroidAssetFolder("FortumoPay", bRevert);
        }

        public override void PurchaiseProduct( StoreProduct pStoreProduct, int iAmount)
        {
            base.PurchaiseProduct(pStoreProduct, iAmount);

            mp.PaymentRequest pPaymentRequest = new mp.PaymentRequest();
            pPaymentRequest.serviceId = pStoreProduct.ProductIdentifier;
            pPaymentRequest.appSecret = pStoreProduct.Data1;
            pPaymentRequest.displayString = pStoreProduct.Title;
            // Data1 supplies the app secret, and Data2, parsed with ToInt(0), is the text id
            // passed to Lokaki.GetText for the product name.
            pPaymentRequest.productName = Lokaki.GetText(pStoreProduct.Data2.ToInt(0));
            pPaymentRequest.productType = mp.ProductType.Consumable;
            // Set before the call so that OnApplicationPause recognizes a resume during payment.
            m_bPaymentStarted = true;

            mp.MpUtils.MakePayment(pPaymentRequest);
        }

        public override void SynchronizePurchase(WebServiceScript.ResultHandler res)
        {

            string sProductIdentifier = UnityEngine.PlayerPrefs.GetString(SAVE_TRANSACTION_IDENTIFIER);
            // The stored receipt is read into sAppId and sent as the first verification argument,
            // together with the platform and the stored product identifier.
            string sAppId = UnityEngine.PlayerPrefs.GetString(SAVE_TRANSACTION_RECEIPT);

            WebServiceHandler.GetInstance().ProcessVerifyFortumoPurchase(sAppId, DorvenexUtility.GetPlatform(), sProductIdentifier, res);
        }

        protected override void RequestProductData(string[] sProductsIdentifiers)
        {
            m_RequestProductRequest = new Availability[sProductsIdentifiers.Length];
            for (int i = 0; i < sProductsIdentifiers.Length; i++)
            {
                // Copies the loop index so that each SetPrice coroutine and its callback keep
                // their own slot.
                int iIdx = i;
                string sProductIdentifier = sProductsIdentifiers[iIdx];
                m_RequestProductRequest[iIdx] = Availability.Waiting;
                StoreProduct pProduct = SingletonComponent<QuabeBexManager>.GetInstance().GetProductByIdentifier(sProductIdentifier);
                // Starts fetching this product's price; SetPrice polls for the result.
                mp.MpUtils.FetchPaymentData(pProduct.ProductIdentifier, pProduct.Data1);
                Scheduler.Execute(SetPrice(pProduct, iIdx));
            }

            StartCoroutine(CheckAvailability());
        }
        
        private System.Collections.IEnumerator CheckAvailability()
        {
            // The pre-decrement allows at most 999 passes, each separated by one wait of
            // m_waitingTimeSetPrice.
            int numOfTries = 1000;
            bool bHasNotSupportedServices = false;
            bool bHasSupportedServices = false;

            while(--numOfTries > 0)
            {
                if(m_RequestProductRequest == null)
                {
                    break;
                }

                // The flags reset on each pass, so the final result reflects only the last scan.
                bHasNotSupportedServices = false;
                bHasSupportedServices = false;
                bool bQuit = true;
                for (int i = 0; i < m_RequestProductRequest.Length; i++)
                {
                    if (m_RequestProductRequest[i] == Availability.Waiting)
                    {
                        bQuit = false;
                    }
                    else if (m_RequestProductRequest[i] == Availability.NotAvailable)
                    {
                        bHasNotSupportedServices = true;
                    }
                    else
                    {
                        bHasSupportedServices = true;
                    }
                }

                // Stops as soon as no slot is Waiting; for example, [Available, NotAvailable,
                // Waiting] keeps polling until the last slot resolves.
                if(bQuit)
                {
                    break;
                }

                yield return m_waitingTimeSetPrice;
            }
            string sDebug = string.Empty;
            for (int i = 0; i < m_RequestProductRequest.Length; i++)
            {
                sDebug += string.Format("{0}. st[{1}]  ", i, m_RequestProductRequest[i]);
            }
            // One supported product is enough for success: [Available, NotAvailable] reports
            // success, while all NotAvailable reports an error.
            if (bHasSupportedServices)
            {
                OnFinishRequestProductData(false, "Success");
            }
            else
            {
                LogError("Has some unsupported services numOfTries["+numOfTries+"] debug:"+sDebug);
                OnFinishRequestProductData(true, "Has some unsupported services");
            }
        }

        private System.Collections.IEnumerator SetPrice(StoreProduct pProd, int iIdx)
        {
            string[] sPrices = null;
            // The do-while gives 500 fetch attempts with a wait between them.
            int numOfTries = 500;


            do
            {
                sPrices = mp.MpUtils.GetFetchedPriceData(pProd.ProductIdentifier, pProd.Data1);
                if (sPrices != null && sPrices.Length > 0)
                {
                    break;
                }
                
                yield return m_waitingTimeSetPrice;
            } while (--numOfTries > 0);

            if (sPrices != null && sPrices.Length > 0)
            {
                // Operator support is queried only after a price exists; if none ever arrives, the
                // slot stays Waiting until CheckAvailability runs out of passes.
                mp.MpUtils.IsSupportedOperator(pProd.ProductIdentifier, pProd.Data1, (bool bSupported) =>
                {
                    if (bSupported)
                    {
                        
                        if (m_RequestProductRequest != null && m_RequestProductRequest.Length > 0)
                        {
                            m_RequestProductRequest[iIdx] = Availability.Available;
                            // Only the first fetched price string is used, converted by
                            // GetFloatFromString.
                            pProd.SetProductBody(pProd.Title, pProd.Description, GetFloatFromString(sPrices[0]).ToString(), pProd.CurrencySymbol, pProd.CurrencyCode, pProd.Title);
                        }
                    }
                    else
                    {
                        m_RequestProductRequest[iIdx] = Availability.NotAvailable;
                    }
                });
            }
            else
            {
                LogError("Nullability[" + (sPrices == null) + "] len[" + ((sPrices != null) ? sPrices.Length + "" : "Null") + "])");
                
            }
        }

        public override void Start()
        {
            base.Start();

            if (m_waitingTimeSetPrice == null)
            {
                m_waitingTimeSetPrice = new UnityEngine.WaitForSeconds(TIME_BETWEEN_SET_PRICES);
            }
        }

        void Update()
        {
            // Polled every frame; a positive id means a payment response is waiting.
            long lMessageId = mp.MpUtils.PullBroadcastMessageId();
            if (lMessageId > 0)
            {
                ProceedMessage(lMessageId);
            }
        }
         
        void OnApplicationPause(bool paused)
        {
            long lMessageId = mp.MpUtils.PullBroadcastMessageId();
            // On resume with a payment in progress and no message, the purchase is treated as
            // cancelled.
            if (!paused && m_bPaymentStarted)
            {
                if (lMessageId > 0)
                {
                    ProceedMessage(lMessageId);
                }
                else
                {
                    m_bPaymentStarted = false;
                    OnPurchaseCancel("purchase cancelled");
                }
            }
        }

        private void ProceedMessage(long lMessageId)
        {
            if (lMessageId > 0)
            {
                mp.MpUtils.QueryPaymentResponse(lMessageId, (mp.PaymentResponse response) =>
                {
                    if (response == null)
                    {
                        LogError("WARNNING, payment response is empty.");
                        return;
                    }

                    // Responses for another service are logged and ignored, which leaves
                    // m_bPaymentStarted set.
                    if (!string.Equals(response.serviceId, PurchasingProduct.ProductIdentifier))
                    {
                        LogError("WARNNING, payment response do match to the product bought.");
                        return;
                    }

                    switch (response.billingStatus)
                    {
                        case mp.MessageStatus.Billed:
                            {
                                // The payment code is stored as the transaction id and the user id
                                // as the receipt.
                                SaveTransactionInfo(PurchasingProduct.ProductIdentifier, response.paymentCode + "", 1, response.userId + "");
                                OnPurchaseSuccess();
                            }
                            break;
                        case mp.MessageStatus.Failed:
                            OnPurchaseFail(PAYMENT_FAILD);
                            break;
                        case mp.MessageStatus.NotSent:
                            // NotSent counts as a cancel, not a failure.
                            OnPurchaseCancel(PAYMENT_NOT_SENT);
                            break;
                        // Unknown statuses count as failures.
                        default:
                            {
                                OnPurchaseFail(PAYMENT_FAILD);
                                LogError("WARNNING, No billing status was found.");
                            }
                            break;
                    }
                    // Cleared after any handled status, but not after the early returns above.
                    m_bPaymentStarted = false;
                });
            }
        }

        public float GetFloatFromString(string sString)
        {
            string sRes = null;
            try
            {
                // Removes every non-digit, so the text is read as hundredths: "¥12.50" becomes
                // "1250", then 12.5 after the division below.
                var pIntRegex = new System.Text.RegularExpressions.Regex(@"[^\d]");
                sRes = pIntRegex.Replace(sString, "");
            }
            catch(System.ArgumentException)
            {

            }
            float fRes = sRes.ToFloat (0);
            fRes /= 100;
            return(fRes);
        }
    }

}

/*
 * Connects the QuabeBex store layer to the Anyi360 wrapper, which reads no keys from the XML
 * config. OnInitialize stores the static instance, subscribes to payment, login, session and
 * logout events, and registers itself as a pausable. Purchases go straight to the wrapper. If a
 * payment fails for lack of login, the handler starts a login and sets
 * m_bPurchaseRequestedAfterLogin; the login handlers then either retry PurchaseCurrentProduct or
 * report a cancel, and clear the flag. Logout and session invalidation both drop the cached login
 * and restart the game.
 */
using System;
using BridaBex.Wrappers.Anyi360;

namespace QuabeBex
{
    public class RenrenorAnyi360 : QuabeBex, IPausable
    {
        public delegate void OnLoginCallback(bool bSuccess, string sUserId);

        public RenrenorAnyi360.OnLoginCallback m_pOnLoginComplete;
        public CommonDefs.StringParameterCommand m_pOnLogoutComplete;
        /// <summary>
        /// Set when a payment error triggers a login; both login handlers read it and clear it once
        /// the login finishes, whatever the outcome.
        /// </summary>
        private bool m_bPurchaseRequestedAfterLogin;
        /// <summary>
        /// Non-null between a successful login and a logout or session invalidation; IsLoggedIn and
        /// IsExecuting both test it.
        /// </summary>
        private BridaBex.Wrappers.Anyi360.LoginResult m_pLoginResult;
        private static RenrenorAnyi360 m_pInstance;

        public static RenrenorAnyi360 Instance
        {
            get { return m_pInstance; }
            set { m_pInstance = value; }
        }

        public override AvailableSDKs GetSdkType()
        {
            return AvailableSDKs.Anyi360;
        }

        public override AvailableStore GetStoreType()
        {
            return AvailableStore.Anyi360;
        }

        public override bool Validate()
        {
            // Only the store named in the app config matters here; no keys are read.
            if (RenrenorConfigReader.GetAppConfig().Config.Store != AvailableStore.Anyi360.ToString())
            {
                return(false);
            }
            return(true);
        }

        public override string DumpKeys()
        {
            Validate();
            return("Anyi360 Keys are declared in Manifest.xml");
        }

        public override void RemoveFromProject(bool bRevert)
        {
            base.RemoveFromProject(bRevert);
            BaseSDKBehaviour.MoveAndroidAssetFolder("RenrenorAnyi360", bRevert);
            // Besides its own folder, this also moves the generic assets folder.
            BaseSDKBehaviour.MoveAndroidAssetFolder("assets", bRevert);
        }

        public override void OnInitialize()
        {
            m_pInstance = this;
            RenrenorAnyi360Wrapper.Initialize(gameObject);
            RenrenorAnyi360Listener.PaymentSuccess            += RenrenorAnyiListener_PaymentSuccess;
            RenrenorAnyi360Listener.PaymentError              += RenrenorAnyiListener_PaymentError;

            RenrenorAnyi360Listener.LoginSuccess              += RenrenorAnyi360Listener_LoginSuccess;
            RenrenorAnyi360Listener.LoginError                += RenrenorAnyi360Listener_LoginError;
            RenrenorAnyi360Listener.SessionInvalidate         += RenrenorAnyi360Listener_SessionInvalidate;
            RenrenorAnyi360Listener.LogOutSuccess             += RenrenorAnyi360Listener_LogOutSuccess;

            InitializePausable();
        }

        void RenrenorAnyi360Listener_LogOutSuccess(string sArg1)
        {
            if (m_pOnLogoutComplete != null)
            {
                m_pOnLogoutComplete(sArg1);
            }
            m_pLoginResult = null;
            GameRestarter.Restart();
        }

        void RenrenorAnyi360Listener_SessionInvalidate(string sArg1)
        {
            // Unlike logout, no callback is invoked here; the game restarts directly.
            m_pLoginResult = null;
            GameRestarter.Restart();
        }

        void RenrenorAnyi360Listener_LoginError(ErrorResult pError)
        {
            if (m_bPurchaseRequestedAfterLogin)
            {
                // A purchase that needed this login is reported as cancelled, using the login
                // error's message.
                RenrenorAnyiListener_PaymentCancel(pError);
            }
            // Failed logins pass null as the user id.
            OnLoginResults(false, null);
            m_bPurchaseRequestedAfterLogin = false;
        }

        void RenrenorAnyi360Listener_LoginSuccess(LoginResult pLogin)
        {
            // Stored before the retry and the callback run, so IsLoggedIn is already true inside
            // both.
            m_pLoginResult = pLogin;
            if (m_bPurchaseRequestedAfterLogin)
            {
                // Retries the product still held in PurchasingProduct from the purchase that
                // failed.
                PurchaseCurrentProduct();
            }
            OnLoginResults(true, pLogin.UID);
            m_bPurchaseRequestedAfterLogin = false;
        }

        void OnLoginResults(bool bSuccess, string sUserId)
        {
            if (m_pOnLoginComplete != null)
            {
                m_pOnLoginComplete(bSuccess, sUserId);
            }
            m_pOnLoginComplete = null;
        }

        protected override void RequestProductData(string[] sProductsIdentifiers)
        {
            foreach (var pProd in SingletonComponent<QuabeBexManager>.GetInstance().GetProducts())
            {
                // Products tagged with the plain Anyi store are priced here too.
                if (pProd.StoreType == AvailableStore.Anyi360 || pProd.StoreType == AvailableStore.Anyi)
                {
                    var pFPrice    = pProd.Price.ToFloat();
                    // A null title or description falls back to the product identifier, so the
                    // body is never built with null text.
                    string sTitle  = (pProd.Title != null) ? pProd.Title : pProd.ProductIdentifier;
                    string sDescri = (pProd.Description != null) ? pProd.Description : pProd.ProductIdentifier;

                    // Uses the same formatting as the Anyi adapter: 6 becomes "¥6.00" whatever the
                    // culture's decimal separator.
                    pProd.SetProductBody(sTitle, sDescri, pProd.Price, "¥", "¥", "¥" + pFPrice.ToString("F").Replace(",", "."));
                }
            }
            // After 0.1 s, FinishRequest reports success; the false argument means no error.
            Invoke("FinishRequest", 0.1f);
        }

        private void FinishRequest()
        {
            OnFinishRequestProductData(false, "success");
        }

        public override void PurchaiseProduct(StoreProduct pStoreProduct, int iAmount)
        {
            base.PurchaiseProduct(pStoreProduct, iAmount);
            // PurchaseCurrentProduct reads PurchasingProduct instead of the argument, which lets
            // the login handler retry the same purchase later.
            PurchaseCurrentProduct();
        }

        private void PurchaseCurrentProduct()
        {
            float fPrice = PurchasingProduct.Price.ToFloat();
            fPrice *= 100;
            // The price is sent in hundredths: 12.5 becomes 1250.
            RenrenorAnyi360Wrapper.Purchase(PurchasingProduct.ProductIdentifier, PurchasingProduct.Title, int.Parse(fPrice.ToString()));
        }

        void RenrenorAnyiListener_PaymentCancel(ErrorResult pErrorMessage)
        {
            OnPurchaseCancel(pErrorMessage.Message);
        }

        void RenrenorAnyiListener_PaymentError(ErrorResult pErrorMessage)
        {
            // Either error code "3010" or no cached login turns the failure into a login attempt;
            // the purchase is then retried or cancelled in the login handlers.
            if (pErrorMessage.Code == "3010" || ! IsLoggedIn()) //No login
            {
                RenrenorAnyi360Wrapper.Login(false);
                m_bPurchaseRequestedAfterLogin = true;
            }
            else
            {
                // Any other error is reported as a purchase failure with the SDK's message.
                OnPurchaseFail(pErrorMessage.Message);    
            }
            
        }

        void RenrenorAnyiListener_PaymentSuccess()
        {
            // The amount is fixed at 1, and the receipt is the wrapper's last purchase receipt.
            SaveTransactionInfo(GetPurchasingProduct().ProductIdentifier, "Has no transaction Id", 1, RenrenorAnyi360Wrapper.GetLastPurchaseReceipt());
            OnPurchaseSuccess();
        }

        public override void SynchronizePurchase(WebServiceScript.ResultHandler res)
        {
            WebServiceHandler.GetInstance().ProcessVerifyAnyiPurchase(GetStoredTransactionReceipt(), res);
        }

        public void InitializePausable()
        {
            SingletonClass<RenrenorPausable>.GetInstance().AddPausable(this);
        }

        public bool IsExecuting()
        {
            // Reports true while a login result is held.
            return (Instance.m_pLoginResult != null);
        }

        //
        // Login Things
        //

        public static void Login(RenrenorAnyi360.OnLoginCallback pOnLogin)
        {
            Instance.m_pOnLoginComplete = pOnLogin;
            RenrenorAnyi360Wrapper.Login(false);
        }

        public static bool IsLoggedIn()
        {
            return (Instance.m_pLoginResult != null);
        }

        public static string GetLoginId()
        {
            // Throws NullReferenceException if no login is cached, so check IsLoggedIn first.
            return (Instance.m_pLoginResult.UID);
        }
    }

}

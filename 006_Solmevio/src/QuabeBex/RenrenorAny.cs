/*
 * Connects the QuabeBex store layer to the Anyi wrapper for pricing, purchases and login. Validate
 * reads appKey and appId from the XML config, and OnInitialize passes those fields to
 * RenrenorAnyiWrapper.Initialize, so Validate has to run first for the keys to be set.
 * OnInitialize also stores the static instance and subscribes to the listener events. Payment
 * events are forwarded to the base purchase callbacks, while login and logout events drive a
 * one-shot login callback and the cached LoginResult. The static Login, IsLoggedIn and GetLoginId
 * members all go through Instance, which is null until OnInitialize runs.
 */
using System;
using BridaBex.Wrappers.Anyi;

namespace QuabeBex
{
    public class RenrenorAny : QuabeBex
    {
        /// <summary>
        /// On success the second argument is the user UID; on failure it carries the error text
        /// instead.
        /// </summary>
        public delegate void OnLoginCallback(bool bSuccess, string sUserId);

        /// <summary>
        /// One-shot: it is cleared after the first login result is delivered, so each Login call
        /// needs its own callback.
        /// </summary>
        public RenrenorAny.OnLoginCallback m_pOnLoginComplete;
        public CommonDefs.StringParameterCommand m_pOnLogoutComplete;
        private string m_sAppKey;
        private string m_sAppId;
        /// <summary>
        /// Non-null only between a successful login and a logout; IsLoggedIn tests exactly this.
        /// </summary>
        private LoginResult m_pLoginResults;
        private static RenrenorAny m_pInstance;

        public static RenrenorAny Instance
        {
            get { return m_pInstance; }
            set { m_pInstance = value; }
        }

        public override AvailableSDKs GetSdkType()
        {
            return AvailableSDKs.Anyi;
        }

        public override AvailableStore GetStoreType()
        {
            return AvailableStore.Anyi;
        }

        public override bool Validate()
        {
            // Only the Anyi store in the app config enables this adapter; any other store fails
            // validation before the keys are read.
            if (RenrenorConfigReader.GetAppConfig().Config.Store != AvailableStore.Anyi.ToString())
            {
                return(false);
            }
            m_sAppKey = GetXmlValue("appKey");
            m_sAppId  = GetXmlValue("appId");
            // Both keys must be non-empty; an empty appKey or appId makes validation fail.
            return(m_sAppKey.Length > 0 && m_sAppId.Length > 0);
        }

        public override string DumpKeys()
        {
            // Called so that the key fields are populated before they are printed.
            Validate();
            return(GetSdkType() + ". Keys: m_sAppKey[" + m_sAppKey + "] m_sAppId[" + m_sAppId + "]");
        }

        public override void RemoveFromProject(bool bRevert)
        {
            base.RemoveFromProject(bRevert);
            BaseSDKBehaviour.MoveAndroidAssetFolder("RenrenorAnyi", bRevert);
        }

        public override void OnInitialize()
        {
            m_pInstance = this;
            RenrenorAnyiWrapper.Initialize(m_sAppKey, m_sAppId, gameObject);
            RenrenorAnyiListener.PaymentSuccess     += RenrenorAnyiListener_PaymentSuccess;
            RenrenorAnyiListener.PaymentError       += RenrenorAnyiListener_PaymentError;
            RenrenorAnyiListener.PaymentCancel      += RenrenorAnyiListener_PaymentCancel;

            RenrenorAnyiListener.OnLogoutSuccess    += RenrenorAnyiListener_OnLogoutSuccess;

            RenrenorAnyiListener.LoginSuccess += RenrenorAnyiListener_LoginSuccess;
            RenrenorAnyiListener.LoginError   += RenrenorAnyiListener_LoginError;
        }

        protected override void RequestProductData(string[] sProductsIdentifiers)
        {
            base.RequestProductData(sProductsIdentifiers);
            foreach (var pProd in SingletonComponent<QuabeBexManager>.GetInstance().GetProducts())
            {
                if (pProd.StoreType == AvailableStore.Anyi)
                {
                    var pcommaTest         = pProd.Price.ToFloat();
                    // ToString("F") yields two decimals, and the comma swap keeps a dot separator
                    // under any culture: price 6 under a comma-decimal culture gives "6,00", then
                    // "¥6.00".
                    pProd.SetProductBody(pProd.Title, pProd.Description, pProd.Price, "¥", "¥","¥"+pcommaTest.ToString("F").Replace(",", "."));

                }
            }
            // Prices come from local data, so completion is reported after a 0.1 s delay; the
            // false first argument marks no error.
            Invoke("FinishRequest", 0.1f);
        }

        private void FinishRequest()
        {
            OnFinishRequestProductData(false, "success");
        }


        public override void PurchaiseProduct(StoreProduct pStoreProduct, int iAmount)
        {
            base.PurchaiseProduct(pStoreProduct, iAmount);

            float fPrice;

            fPrice = pStoreProduct.Price.ToFloat();
            // The wrapper takes the price scaled by 100 as an integer: 6.00 becomes 600.
            fPrice *= 100;

            // ProductIdentifier must parse as an integer for this call.
            RenrenorAnyiWrapper.Purchase(int.Parse(fPrice.ToString()), int.Parse(pStoreProduct.ProductIdentifier), pStoreProduct.Title, pStoreProduct.Description);
        }

        void RenrenorAnyiListener_PaymentCancel (string sErrorMessage)
        {
            OnPurchaseCancel(sErrorMessage);
        }

        void RenrenorAnyiListener_PaymentError (string sErrorMessage)
        {
            OnPurchaseFail(sErrorMessage);
        }


        void RenrenorAnyiListener_PaymentSuccess (PurchaseResults pPurchaseResults)
        {
            // ItemId serves as the identifier, and the whole result serialized to JSON serves as
            // the receipt.
            SaveTransactionInfo(pPurchaseResults.ItemId.ToString(), pPurchaseResults.PurchaseId, pPurchaseResults.ItemAmount, pPurchaseResults.ToJson());
            OnPurchaseSuccess();
        }

        public override void SynchronizePurchase(WebServiceScript.ResultHandler res)
        {
            WebServiceHandler.GetInstance().ProcessVerifyAnyiPurchase(GetStoredTransactionReceipt(), res);
        }

        //
        // Login Things
        //
        void OnLoginResults(bool bSuccess, string sUserId)
        {
            if(m_pOnLoginComplete != null)
            {
                m_pOnLoginComplete(bSuccess, sUserId);
            }
            // Clearing the callback afterwards means later login results go nowhere unless Login
            // is called again.
            m_pOnLoginComplete = null;
        }

        void RenrenorAnyiListener_LoginError(string sError)
        {
            OnLoginResults(false, sError);
        }

        void RenrenorAnyiListener_LoginSuccess(LoginResult pLogin)
        {
            // The callback runs before m_pLoginResults is assigned, so IsLoggedIn inside it still
            // reflects the earlier state.
            OnLoginResults(true, pLogin.UID);
            m_pLoginResults = pLogin;
        }

        void RenrenorAnyiListener_OnLogoutSuccess(string sError)
        {
            if (m_pOnLogoutComplete != null)
            {
                m_pOnLogoutComplete(sError);
            }
            m_pLoginResults = null;
            // Logout always ends in a full game restart, after the callback runs and the cached
            // login is dropped.
            GameRestarter.Restart ();
        }

        public static void Login(RenrenorAny.OnLoginCallback pOnLogin)
        {
            Instance.m_pOnLoginComplete = pOnLogin;
            RenrenorAnyiWrapper.Login(false);
        }

        public static bool IsLoggedIn()
        {
            return (Instance.m_pLoginResults != null);
        }

        public static string GetLoginId()
        {
            // Throws NullReferenceException when not logged in, so check IsLoggedIn first.
            return (Instance.m_pLoginResults.UID);
        }
    }

}

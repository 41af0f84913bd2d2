// Stand-in for the native side of the game's store and sign-in wrappers `BridaBex.Wrappers.Anyi`,
// `.Anyi360`, `.SansungStore` and `.Movile`. The stores and sign-in services are not here: logins
// fail, product lists fail, and every payment fails or is cancelled through the listeners' events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BridaBex.Wrappers.Anyi
{
	/// <summary>A signed-in user.</summary>
	public class LoginResult
	{
		public string UID;
	}

	public class RenrenorAnyiWrapper
	{
		public static void Initialize(string sAppKey, string sAppId, GameObject pListener)
		{
		}

		/// <summary>Sign-in is not here: answered with RenrenorAnyiListener.LoginError.</summary>
		public static void Login(bool bAuto)
		{
			RenrenorAnyiListener.OnLoginError("Sign-in is not available");
		}

		/// <summary>The store takes no payment: answered with RenrenorAnyiListener.PaymentCancel.</summary>
		public static void Purchase(int iPrice, int iItemId, string sTitle, string sDescription)
		{
			RenrenorAnyiListener.OnPaymentCancel("The store takes no payment");
		}
	}

	public class RenrenorAnyiListener
	{
		public static event Action<PurchaseResults> PaymentSuccess;
		public static event Action<string> PaymentError;
		public static event Action<string> PaymentCancel;
		public static event Action<string> OnLogoutSuccess;
		public static event Action<LoginResult> LoginSuccess;
		public static event Action<string> LoginError;

		internal static void OnLoginError(string sError)
		{
			if (LoginError != null)
			{
				LoginError(sError);
			}
		}

		internal static void OnPaymentCancel(string sError)
		{
			if (PaymentCancel != null)
			{
				PaymentCancel(sError);
			}
		}
	}
}

namespace BridaBex.Wrappers.Anyi360
{
	/// <summary>A signed-in user.</summary>
	public class LoginResult
	{
		public string UID;
	}

	/// <summary>An error of the service.</summary>
	public class ErrorResult
	{
		public string Code;
		public string Message;
	}

	public class RenrenorAnyi360Wrapper
	{
		public static void Initialize(GameObject pListener)
		{
		}

		/// <summary>Sign-in is not here: answered with RenrenorAnyi360Listener.LoginError.</summary>
		public static void Login(bool bSwitchAccount)
		{
			RenrenorAnyi360Listener.OnLoginError(new ErrorResult { Code = "-1", Message = "Sign-in is not available" });
		}

		/// <summary>The store takes no payment: answered with RenrenorAnyi360Listener.PaymentError.</summary>
		public static void Purchase(string sProductId, string sTitle, int iPrice)
		{
			RenrenorAnyi360Listener.OnPaymentError(new ErrorResult { Code = "-1", Message = "The store takes no payment" });
		}

		/// <summary>No purchase was ever made.</summary>
		public static string GetLastPurchaseReceipt()
		{
			return string.Empty;
		}
	}

	public class RenrenorAnyi360Listener
	{
		public static event Action PaymentSuccess;
		public static event Action<ErrorResult> PaymentError;
		public static event Action<LoginResult> LoginSuccess;
		public static event Action<ErrorResult> LoginError;
		public static event Action<string> SessionInvalidate;
		public static event Action<string> LogOutSuccess;

		internal static void OnLoginError(ErrorResult pError)
		{
			if (LoginError != null)
			{
				LoginError(pError);
			}
		}

		internal static void OnPaymentError(ErrorResult pError)
		{
			if (PaymentError != null)
			{
				PaymentError(pError);
			}
		}
	}
}

namespace BridaBex.Wrappers.SansungStore
{
	public class RenrenorSamsungErrorVo
	{
		public string mErrorString;
	}

	public class RenrenorSamsungItemVo
	{
		public string mItemId;
		public string mItemName;
		public string mItemDesc;
		public string mItemPriceString;
		public string mCurrencyUnit;
	}

	public class RenrenorSamsungPurchaseVo
	{
		public string mItemId;
		public string mPaymentId;
		public string mJson;
	}

	/// <summary>The component that receives the store's answers.</summary>
	public class RenrenorSamsungStoreListener : MonoBehaviour
	{
		public static event Action<RenrenorSamsungErrorVo> m_OnListItemError;
		public static event Action<List<RenrenorSamsungItemVo>> m_OnListItemSuccess;
		public static event Action<RenrenorSamsungErrorVo> m_OnPaymentError;
		public static event Action<RenrenorSamsungPurchaseVo> m_OnPaymentSuccess;

		internal static void OnListItemError(string sError)
		{
			if (m_OnListItemError != null)
			{
				m_OnListItemError(new RenrenorSamsungErrorVo { mErrorString = sError });
			}
		}

		internal static void OnPaymentError(string sError)
		{
			if (m_OnPaymentError != null)
			{
				m_OnPaymentError(new RenrenorSamsungErrorVo { mErrorString = sError });
			}
		}
	}

	public class RenrenorSamsungStoreWrapper
	{
		/// <summary>Creates the listener component on a new GameObject of that name.</summary>
		public static RenrenorSamsungStoreListener Initialize(string sItemGroupId, int iDebugMode, string sListenerName)
		{
			return new GameObject(sListenerName).AddComponent<RenrenorSamsungStoreListener>();
		}

		/// <summary>The store is not here: answered with m_OnListItemError.</summary>
		public static void ListItems(int iStart, int iEnd, string sItemType)
		{
			RenrenorSamsungStoreListener.OnListItemError("The store is not available");
		}

		/// <summary>The store takes no payment: answered with m_OnPaymentError.</summary>
		public static void PurchaiseProduct(string sItemId, int iAmount)
		{
			RenrenorSamsungStoreListener.OnPaymentError("The store takes no payment");
		}
	}
}

namespace BridaBex.Wrappers.Movile
{
	public class RenrenorMovileResults
	{
	}

	public class RenrenorMovileErrorSendingInfo
	{
		public string m_SResultMessage;
	}

	public class RenrenorMovileCallback
	{
		public static event Action<RenrenorMovileResults> OnCreateBillOnDemand;
		public static event Action<RenrenorMovileErrorSendingInfo> OnErrorSendingSMSTransaction;

		internal static void OnErrorSending(string sMessage)
		{
			if (OnErrorSendingSMSTransaction != null)
			{
				OnErrorSendingSMSTransaction(new RenrenorMovileErrorSendingInfo { m_SResultMessage = sMessage });
			}
		}
	}

	public class RenrenorMovileWrapper
	{
		/// <summary>How a purchase request was taken.</summary>
		public enum PurchaseResponse
		{
			OK,
			ERROR_BILLING_AMOUNT,
			ERROR_IAP_KEY,
			ERROR_MISSING_PARAMETERS
		}

		public static void Initialize(string sIapKey, string sAppName, GameObject pListener)
		{
		}

		/// <summary>
		/// Takes the request (OK); carrier billing is not here, so the SMS is not sent and
		/// RenrenorMovileCallback.OnErrorSendingSMSTransaction answers.
		/// </summary>
		public static PurchaseResponse PurchaiseProduct(string sIapKey, string sJsonData, int iProductId)
		{
			RenrenorMovileCallback.OnErrorSending("SMS not sent: carrier billing is not available");
			return PurchaseResponse.OK;
		}
	}
}

// Stand-in for the native side of the game's plug-in wrappers `BridaBex.Wrappers.Util`, `.Flurry`,
// `.Coin`, `.TestFlight` and `.DataCollector`: the device, analytics and SDK calls write to the console
// and answer as a device without those services.
using UnityEngine;

namespace BridaBex.Wrappers.Util
{
	public class RenrenorUtilWrapper
	{
		/// <summary>Writes a tagged line to the console.</summary>
		public static void Log(string sTag, string sMsg)
		{
			Debug.Log("[" + sTag + "] " + sMsg);
		}

		/// <summary>Immersive (full-screen) mode: there are no system bars here.</summary>
		public static void SetImmersive()
		{
		}

		/// <summary>Opens the native Facebook session: sign-in is not here, the user stays signed out.</summary>
		public static void FBOpenActiveSessionWithAllowLoginUI(bool bAllowLoginUI)
		{
		}
	}
}

namespace BridaBex.Wrappers.Flurry
{
	/// <summary>The analytics calls, written to the console.</summary>
	public class RenrenorFlurryWrapper
	{
		private static void Log(string sMsg)
		{
			Debug.Log("[Flurry] " + sMsg);
		}

		public static void Initialize(string sAppId)
		{
			Log("Initialize " + sAppId);
		}

		public static void LogEvent(string sEventId)
		{
			Log("LogEvent " + sEventId);
		}

		public static void LogEventWithParam(string sEventId, string sKey, string sValue)
		{
			Log("LogEvent " + sEventId + " " + sKey + "=" + sValue);
		}

		public static void LogEventWithParams(string sEventId, bool bTimed, string[] sParams)
		{
			Log("LogEvent " + sEventId + (bTimed ? " (timed) " : " ") + string.Join(",", sParams));
		}

		public static void EndTimedEvent(string sEventId, string[] sParams)
		{
			Log("EndTimedEvent " + sEventId + " " + string.Join(",", sParams));
		}

		public static void LogError(string sErrorId, string sMessage)
		{
			Log("LogError " + sErrorId + " " + sMessage);
		}

		public static void LogPurchase(string sProductName, string sPrice)
		{
			Log("LogPurchase " + sProductName + " " + sPrice);
		}

		public static void SetUserProps(string sUserId, int iUserAge, string sUserGender)
		{
			Log("SetUserProps " + sUserId + " " + iUserAge + " " + sUserGender);
		}

		public static void Finish()
		{
			Log("Finish");
		}
	}
}

namespace BridaBex.Wrappers.Coin
{
	/// <summary>The play-reward SDK: not here, so no play session is ever started or finished.</summary>
	public static class RenrenorCoinWrapper
	{
		public static void Initialize(string sPublicKey, string sPrivateKey)
		{
			Debug.Log("[Coin] not available");
		}

		public static bool OnStartPlayGame(string sStage)
		{
			return false;
		}

		public static bool OnFinishPlayGame(double dScore)
		{
			return false;
		}
	}
}

namespace BridaBex.Wrappers.TestFlight
{
	/// <summary>The beta-testing SDK's calls, written to the console.</summary>
	public static class RenrenorTestflightWrapper
	{
		public static void Init(string sAppToken)
		{
			Debug.Log("[TestFlight] Init " + sAppToken);
		}

		public static void TFLog(string sLog)
		{
			Debug.Log("[TestFlight] " + sLog);
		}

		public static void TFCheckpoint(string sCheckpoint)
		{
			Debug.Log("[TestFlight] checkpoint " + sCheckpoint);
		}

		/// <summary>There is no feedback view here.</summary>
		public static void TFLaunchFeedback()
		{
		}
	}
}

namespace BridaBex.Wrappers.DataCollector
{
	/// <summary>What the device reports about itself.</summary>
	public class DeviceInfo
	{
		/// <summary>The mobile network operator's name (empty: no carrier here).</summary>
		public string CarrierNetworkOperatorName = string.Empty;

		public bool HasCarrierName()
		{
			return !string.IsNullOrEmpty(CarrierNetworkOperatorName);
		}
	}

	public class RenrenorDataCollector
	{
		private static DeviceInfo m_pDeviceInfo;

		/// <summary>The device's information: a device without a mobile carrier.</summary>
		public static DeviceInfo GetDeviceInfo()
		{
			if (m_pDeviceInfo == null)
			{
				m_pDeviceInfo = new DeviceInfo();
			}
			return m_pDeviceInfo;
		}
	}
}

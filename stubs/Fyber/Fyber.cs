// Stand-in for the Fyber SDK's Unity plugin (`FyberPlugin`: Fyber, Settings, FyberCallback, Ad, AdFormat,
// AdResult, RequestError, RewardedVideoRequester, InterstitialRequester, FyberLogger). The ad network is
// not here: every request is answered through FyberCallback.AdNotAvailable, so no Ad is ever delivered.
using System;
using UnityEngine;

namespace FyberPlugin
{
	public enum AdFormat
	{
		REWARDED_VIDEO,
		INTERSTITIAL
	}

	/// <summary>The SDK entry point: Fyber.With(appId).Start().</summary>
	public class Fyber
	{
		private string m_sAppId;

		private Fyber(string sAppId)
		{
			m_sAppId = sAppId;
		}

		public static Fyber With(string appId)
		{
			return new Fyber(appId);
		}

		/// <summary>Starts the SDK with the app id and gives its settings.</summary>
		public Settings Start()
		{
			Debug.Log("[Fyber] started for app " + m_sAppId);
			return new Settings();
		}
	}

	/// <summary>Settings of a started SDK.</summary>
	public class Settings
	{
	}

	public static class FyberLogger
	{
		private static bool m_bEnabled;

		public static void EnableLogging(bool shouldLog)
		{
			m_bEnabled = shouldLog;
		}
	}

	/// <summary>The SDK's answers.</summary>
	public static class FyberCallback
	{
		public static event Action<string> NativeError;
		public static event Action<Ad> AdAvailable;
		public static event Action<AdFormat> AdNotAvailable;
		public static event Action<RequestError> RequestFail;
		public static event Action<AdResult> AdFinished;

		internal static void OnAdNotAvailable(AdFormat eFormat)
		{
			Debug.Log("[Fyber] " + eFormat + ": no ad available");
			if (AdNotAvailable != null)
			{
				AdNotAvailable(eFormat);
			}
		}

		internal static void OnAdFinished(AdResult pResult)
		{
			if (AdFinished != null)
			{
				AdFinished(pResult);
			}
		}
	}

	/// <summary>A delivered ad (none is ever delivered here).</summary>
	public class Ad
	{
		private AdFormat m_eFormat;

		internal Ad(AdFormat eFormat)
		{
			m_eFormat = eFormat;
		}

		public AdFormat AdFormat
		{
			get { return m_eFormat; }
		}

		/// <summary>Shows the ad: there is nothing to show, so it ends at once as aborted.</summary>
		public void Start()
		{
			FyberCallback.OnAdFinished(new AdResult("CLOSE_ABORTED"));
		}
	}

	/// <summary>How a shown ad ended.</summary>
	public class AdResult
	{
		private string m_sMessage;

		internal AdResult(string sMessage)
		{
			m_sMessage = sMessage;
		}

		public string Message
		{
			get { return m_sMessage; }
		}
	}

	/// <summary>Why a request failed.</summary>
	public class RequestError
	{
		private string m_sDescription;

		internal RequestError(string sDescription)
		{
			m_sDescription = sDescription;
		}

		public override string ToString()
		{
			return m_sDescription;
		}
	}

	public class RewardedVideoRequester
	{
		private bool m_bNotifyUserOnCompletion;

		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}

		public RewardedVideoRequester NotifyUserOnCompletion(bool notifyUserOnCompletion)
		{
			m_bNotifyUserOnCompletion = notifyUserOnCompletion;
			return this;
		}

		/// <summary>Asks for a rewarded video: answered with AdNotAvailable.</summary>
		public void Request()
		{
			FyberCallback.OnAdNotAvailable(AdFormat.REWARDED_VIDEO);
		}
	}

	public class InterstitialRequester
	{
		public static InterstitialRequester Create()
		{
			return new InterstitialRequester();
		}

		/// <summary>Asks for an interstitial: answered with AdNotAvailable.</summary>
		public void Request()
		{
			FyberCallback.OnAdNotAvailable(AdFormat.INTERSTITIAL);
		}
	}
}

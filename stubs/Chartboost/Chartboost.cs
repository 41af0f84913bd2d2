// Stand-in for the Chartboost SDK (`ChartboostSDK`: Chartboost, CBLocation, CBSettings). The ad network
// is not here: caching or showing an interstitial reports didFailToLoadInterstitial (NoAdFound), and
// nothing is ever cached.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	/// <summary>A named place in the game where an ad may show.</summary>
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");

		private string m_sName;

		private CBLocation(string sName)
		{
			m_sName = sName;
		}

		public override string ToString()
		{
			return m_sName;
		}
	}

	/// <summary>The SDK's settings; holds what is set.</summary>
	public class CBSettings
	{
		private static CBSettings m_pInstance;

		public static CBSettings Instance
		{
			get
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CBSettings();
				}
				return m_pInstance;
			}
		}

		public bool isLoggingEnabled;

		private string m_sAmazonAppId;
		private string m_sAndroidAppId;
		private string m_sIOSAppId;
		private string m_sAmazonAppSecret;
		private string m_sAndroidAppSecret;
		private string m_sIOSAppSecret;
		private int m_iAndroidPlatformIndex;

		public void SetAmazonAppId(string id) { m_sAmazonAppId = id; }
		public void SetAndroidAppId(string id) { m_sAndroidAppId = id; }
		public void SetIOSAppId(string id) { m_sIOSAppId = id; }
		public void SetAmazonAppSecret(string secret) { m_sAmazonAppSecret = secret; }
		public void SetAndroidAppSecret(string secret) { m_sAndroidAppSecret = secret; }
		public void SetIOSAppSecret(string secret) { m_sIOSAppSecret = secret; }
		public void SetAndroidPlatformIndex(int index) { m_iAndroidPlatformIndex = index; }
	}

	/// <summary>The SDK's component and calls; no ad ever loads.</summary>
	public class Chartboost : MonoBehaviour
	{
		public static event Action<CBLocation> didCacheInterstitial;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Action<CBLocation> didClickInterstitial;
		public static event Action<CBLocation> didCloseInterstitial;
		public static event Action<CBLocation> didDisplayInterstitial;

		/// <summary>Asks for an interstitial: answered with didFailToLoadInterstitial (NoAdFound).</summary>
		public static void cacheInterstitial(CBLocation location)
		{
			FailToLoad(location);
		}

		/// <summary>Never true: nothing is cached.</summary>
		public static bool hasInterstitial(CBLocation location)
		{
			return false;
		}

		/// <summary>Nothing to show: answered with didFailToLoadInterstitial (NoAdFound).</summary>
		public static void showInterstitial(CBLocation location)
		{
			FailToLoad(location);
		}

		/// <summary>There is no "more apps" page to cache.</summary>
		public static void cacheMoreApps(CBLocation location)
		{
		}

		/// <summary>There is no "more apps" page to show.</summary>
		public static void showMoreApps(CBLocation location)
		{
		}

		private static void FailToLoad(CBLocation location)
		{
			Debug.Log("[Chartboost] " + location + ": no ad found");
			if (didFailToLoadInterstitial != null)
			{
				didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
			}
		}
	}
}

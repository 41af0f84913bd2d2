/*
 * Provides static ad-related entry points whose bodies are all empty, so calls have no effect.
 */
using System;

namespace Solmevio.WP
{
    public class AdDuplexx : Object
    {
		public static void Initialize(string sKey)
		{

		}

        public static void ShowInterstitial(string sAdUnit, bool bTest)
		{
		
		}

		public static void LoadAd()
		{

		}
	}
}

/*
 * Static helpers around the rewarded ad system. Two methods spawn an error popup with localized
 * text and optionally attach a close callback. Two CanShowEvent overloads gate an event on
 * RenrenorDirect.Ads being present and on the server's rewarded-ads switch. A coroutine keeps a
 * locked loading screen up while an ad plays. The event name constants are the keys callers pass
 * to CanShowEvent.
 */
using System.Collections;
using UnityEngine;
using LitJson;

public class AdSystemHelper
{
	public const string DEFAULT_EVENT								= "Default";
	public const string BANNER_EVENT								= "Banner";
	public const string BONUS_RESOURCES_EVENT						= "BonusResources";
	public const string SPEEDUP_BUILDING_EVENT						= "SpeedupBuild";
	public const string BOOST_EXTRACTION_EVENT						= "Boost";
	public const string SPEEDUP_MINIONS_EVENT						= "TrainUnits";
	public const string FREE_CRYSTAL_EVENT							= "FreeCrystal";

	public static void ShowPopupNoAdsAvailable(CommonDefs.SimpleCommand pOnClosePopup = null)
    {
		GenericPopup popup = GenericPopup.Spawn();
		popup.ShowMessage(Lokaki.GetText(CommonStrings.POPUP_TITLE_ERROR_268), Lokaki.GetText(CommonStrings.AD_SYSTEM_NO_ADS_AVAILABLE_1637), null, string.Empty);
		
		if (pOnClosePopup != null)
		{
			popup.SetClickCloseDelegate(pOnClosePopup);
		}
    }

	public static void ShowPopupAdAborted(CommonDefs.SimpleCommand pOnClosePopup = null)
	{
		GenericPopup popup = GenericPopup.Spawn();
		popup.ShowMessage(Lokaki.GetText(CommonStrings.POPUP_TITLE_ERROR_268), Lokaki.GetText(CommonStrings.AD_SYSTEM_ABORT_AD_1873), null, string.Empty);
		
		if (pOnClosePopup != null)
		{
			popup.SetClickCloseDelegate(pOnClosePopup);
		}
	}
	
	/// <summary>
	/// When the ad system reports segments for the event, the player must match them and
	/// lPlayerTags is ignored. lPlayerTags is forwarded only when the segment list is null or
	/// empty. The result is false whenever ads are missing or disabled on the server.
	/// </summary>
	public static bool CanShowEvent(string sEventName, string[] lPlayerTags)
	{
		if (RenrenorDirect.Ads != null && WebServiceHandler.GetInstance().m_ServerDefs.IsRewardableAdsEnabled())
		{
			string[] lSegmentsFromEvent = RenrenorDirect.Ads.GetSegmentsFromEvent(sEventName);

			if (lSegmentsFromEvent != null && lSegmentsFromEvent.Length > 0)
			{
				// Segments are joined into one comma-separated string, e.g. {"a","b"} becomes
				// "a,b", for a single HasTag check.
				string sPlayerTags = string.Join(",", lSegmentsFromEvent);

				if (PlayerSegmentSystem.HasTag(sPlayerTags))
				{
					return RenrenorDirect.Ads.CanShowEvent(sEventName);
				}

				return false;
			}

			return RenrenorDirect.Ads.CanShowEvent(sEventName, lPlayerTags);
		}

		return false;
	}

	public static bool CanShowEvent(string sEventName)
	{
		if (RenrenorDirect.Ads != null && WebServiceHandler.GetInstance().m_ServerDefs.IsRewardableAdsEnabled())
		{
			return RenrenorDirect.Ads.CanShowEvent(sEventName);
		}

		return false;
	}

	/// <summary>
	/// Run as a coroutine. It waits a fixed update before locking the loading screen, then polls
	/// once per frame until IsPlayingAd is false. The lock key "Free Crystal Ad" must match in Lock
	/// and Unlock so the same lock is released.
	/// </summary>
	public static IEnumerator WaitForAds()
	{
		float fStartTime = Time.realtimeSinceStartup;
		float fElapsedTime = 0.0f;

		yield return new WaitForFixedUpdate();

		fElapsedTime = Time.realtimeSinceStartup - fStartTime;

		if (!LoadingScreen.IsShowing())
		{
			LoadingScreen.GetInstance().GetLocker().Lock("Free Crystal Ad");
			LoadingScreen.ShowLoading();
		}

		yield return new WaitForFixedUpdate();

		while (RenrenorDirect.Ads.IsPlayingAd())
		{
			yield return null;
		}
		
		yield return new WaitForFixedUpdate();
		
		while (!LoadingScreen.IsShowing())
		{
			yield return null;
		}

		if (LoadingScreen.IsShowing())
		{
			LoadingScreen.GetInstance().GetLocker().Unlock("Free Crystal Ad");
			LoadingScreen.CloseLoading();
		}
	}
}

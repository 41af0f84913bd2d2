using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the local notifications up to date: each event of the game that changes when something
/// will be ready (a building, an army, a research, a rested hero, the shield's end, the next time
/// reward, a promotion's start) calls one of these methods, which schedules that notification again
/// or cancels it. Each notification has a key, so scheduling it again replaces the old one.
/// The device's notification service is not part of the game; the schedule is kept here and each
/// change is logged. Nothing is scheduled while the player turned notifications off in the
/// settings.
/// </summary>
public static class PushNotificationEvents
{
	#region Members

	private const string KEY_BUILDING = "Building_";
	private const string KEY_FACTORY = "Factory_";
	private const string KEY_HERO = "Hero_";
	private const string KEY_RESEARCH = "Research";
	private const string KEY_SHIELD = "Shield";
	private const string KEY_TIME_REWARD = "TimeReward";
	private const string KEY_PROMOTION = "Promotion";
	private const string KEY_INACTIVITY = "Inactivity_";

	/// <summary>
	/// The reminders sent when the player stays away: after 1, 3 and 7 days.
	/// </summary>
	private static readonly int[] INACTIVITY_DAYS = new int[] { 1, 3, 7 };

	private struct LocalNotification
	{
		public long m_iFireTime;        // server time (ticks)
		public string m_sText;
	}

	private static readonly Dictionary<string, LocalNotification> m_dScheduled = new Dictionary<string, LocalNotification>();

	#endregion

	#region Schedule

	/// <summary>
	/// Schedules the notification of that key iDelay ticks from now, replacing the old one; a delay
	/// of 0 or less cancels it (the event is already due or did not start).
	/// </summary>
	private static void Schedule(string sKey, long iDelay, string sText)
	{
		if (iDelay <= 0 || !DorvenexGameSaver.IsNotificationEnabled())
		{
			Cancel(sKey);
			return;
		}

		LocalNotification stNotification = new LocalNotification();
		stNotification.m_iFireTime = DorvenexUtility.GetServerTime() + iDelay;
		stNotification.m_sText = sText;
		m_dScheduled[sKey] = stNotification;

		Debug.Log("PushNotificationEvents: [" + sKey + "] \"" + sText + "\" in " + DorvenexUtility.TicksToSeconds(iDelay) + "s");
	}

	private static void Cancel(string sKey)
	{
		if (m_dScheduled.Remove(sKey))
		{
			Debug.Log("PushNotificationEvents: [" + sKey + "] cancelled");
		}
	}

	#endregion

	#region Events

	/// <summary>
	/// The building's construction or upgrade started, finished or was cancelled.
	/// </summary>
	public static void UpdateBuildingBuilding(BaseBuilding pBuilding)
	{
		if (pBuilding == null)
		{
			return;
		}

		string sKey = KEY_BUILDING + pBuilding.GetBuildingId();
		long iRemaining = pBuilding.IsUpgrading() ? pBuilding.GetUpgradeRemainingTicks() : -1;
		Schedule(sKey, iRemaining, Lokaki.GetText("Notification_Building").Replace("<BuildingName>", pBuilding.GetBuildingType().GetEnumLokakiText()).Replace("<Level>", (pBuilding.GetLevel() + 1).ToString()));
	}

	/// <summary>
	/// The training queues changed: one notification per factory, when its whole queue is done.
	/// </summary>
	public static void UpdateFactory()
	{
		if (BuildingsInfoManager.GetInstance() == null)
		{
			return;
		}

		EncodedList<BaseBuilding> lFactories = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.NanoBotsFactory, BUILDING_TYPE.DefensorFactory);
		if (lFactories == null)
		{
			return;
		}

		for (int i = 0; i < lFactories.Count; ++i)
		{
			NanoBotsFactory pFactory = lFactories[i] as NanoBotsFactory;
			if (pFactory == null)
			{
				continue;
			}

			string sKey = KEY_FACTORY + pFactory.GetBuildingId();
			long iRemaining = pFactory.IsTraining() ? pFactory.GetRemainingTimeToCreateAll() : -1;
			string sText = Lokaki.GetText((pFactory is DefensorFactory) ? "Notification_Defenders" : "Notification_Army");
			Schedule(sKey, iRemaining, sText);
		}
	}

	/// <summary>
	/// A research of eType to the level after iLevel started.
	/// </summary>
	public static void UpdateResearchNotification(EnemyType eType, int iLevel)
	{
		long iRemaining = -1;
		if (BuildingsInfoManager.GetInstance() != null)
		{
			ResearchBase pResearch = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ResearchCenter) as ResearchBase;
			if (pResearch != null && pResearch.IsResearching())
			{
				iRemaining = pResearch.GetResearchRemainingTime();
			}
		}

		Schedule(KEY_RESEARCH, iRemaining, Lokaki.GetText("Notification_Research").Replace("<UnitName>", eType.GetEnumLokakiText()).Replace("<Level>", (iLevel + 2).ToString()));
	}

	/// <summary>
	/// One notification per tired hero, when it has rested.
	/// </summary>
	public static void UpdateTiredHero()
	{
		if (!Player.HasInstance() || Player.GetInstance().GetHeroData() == null)
		{
			return;
		}

		HeroData pHeroData = Player.GetInstance().GetHeroData();
		HeroType[] vHeroes = pHeroData.GetAllHeroesAvailable();
		if (vHeroes == null)
		{
			return;
		}

		for (int i = 0; i < vHeroes.Length; ++i)
		{
			HeroInfo pHero = pHeroData.GetHeroInfo(vHeroes[i]);
			if (pHero == null)
			{
				continue;
			}

			long iRemaining = pHero.IsTired() ? pHero.GetTiredRemainingDuration() : -1;
			Schedule(KEY_HERO + vHeroes[i], iRemaining, Lokaki.GetText(1864).Replace("<HeroName>", EventsHelper.GetHeroName(vHeroes[i])));
		}
	}

	/// <summary>
	/// The shield was bought or activated (bActive) or it was turned off: the notification comes
	/// when it ends.
	/// </summary>
	public static void ActiveShield(bool bActive)
	{
		long iRemaining = -1;
		if (bActive && Player.HasInstance() && Player.GetInstance().GetData() != null)
		{
			iRemaining = Player.GetInstance().GetData().GetShieldRemainingTime();
		}

		Schedule(KEY_SHIELD, iRemaining, Lokaki.GetText("Notification_Shield"));
	}

	/// <summary>
	/// The next time reward: when its window opens (on its day of the week).
	/// </summary>
	public static void UpdateLoginTimeReward()
	{
		long iRemaining = -1;
		LoginRewardData pNext = LoginTimeReward.GetInstance().GetNextEvent();
		if (pNext != null)
		{
			iRemaining = (pNext.GetTimeStartLocal() - DateTime.Now).Ticks;
		}

		Schedule(KEY_TIME_REWARD, iRemaining, Lokaki.GetText("Notification_TimeReward"));
	}

	/// <summary>
	/// A session started: the reminders count the days from now.
	/// </summary>
	public static void UpdatePlayerInactivity()
	{
		for (int i = 0; i < INACTIVITY_DAYS.Length; ++i)
		{
			Schedule(KEY_INACTIVITY + INACTIVITY_DAYS[i], TimeSpan.FromDays(INACTIVITY_DAYS[i]).Ticks, Lokaki.GetText("Notification_Inactivity"));
		}
	}

	/// <summary>
	/// The promotion events arrived: the notification comes when the next one starts.
	/// </summary>
	public static void UpdatePromotionStart(EventPromotionData pData)
	{
		long iRemaining = -1;
		if (pData != null && pData.HasEvent())
		{
			iRemaining = TimeSpan.FromSeconds(pData.GetNextEventStartTime()).Ticks;
		}

		Schedule(KEY_PROMOTION, iRemaining, Lokaki.GetText("Notification_Promotion"));
	}

	#endregion
}

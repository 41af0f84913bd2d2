using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class helper for the game events: every place where the player does something that the
/// achievements or the analytics follow calls one of these methods, and the helper hands it on:
///   - to the achievements (AchieveController), for the achievement events that no other class
///     updates (built and upgraded buildings, trained bots, battles, wars, skill points, hero
///     levels, successful defences);
///   - to the analytics (RenrenorDirect.AnalyticsManager), as "[GROUP] x. Name" events.
/// The trigger events that the quests, tutorials and offers listen to are raised by the game's
/// classes themselves through RenrenorTriggerManager.
/// It also keeps the order in which the player built (GetBuildingOrderLog).
///
/// When calling Analytics methods, use this class instead of calling directly to respective facades
/// </summary>
public static class EventsHelper
{
	#region Members

	/// <summary>
	/// The clan's rank in its league, set when the clan's league data arrives; sent with the clan
	/// and war events (-1 while unknown).
	/// </summary>
	public static int m_iClanRank = -1;

	/// <summary>
	/// The buildings the player started, in order ("Type:Level").
	/// </summary>
	private static readonly List<string> m_lBuildingOrder = new List<string>();

	private static bool m_bInShop = false;
	private static float m_fShopEnterTime = 0f;

	#endregion

	#region Analytics

	private static void Log(string sEventId)
	{
		RenrenorAnalyticsManager pAnalytics = RenrenorDirect.AnalyticsManager;
		if (pAnalytics != null)
		{
			pAnalytics.LogEvent(sEventId);
		}
	}

	private static void LogParam(string sEventId, string sKey, string sValue)
	{
		RenrenorAnalyticsManager pAnalytics = RenrenorDirect.AnalyticsManager;
		if (pAnalytics != null)
		{
			pAnalytics.LogEventWithParam(sEventId, sKey, sValue);
		}
	}

	/// <summary>
	/// vParams are key, value pairs.
	/// </summary>
	private static void LogParams(string sEventId, bool bTimed, params string[] vParams)
	{
		RenrenorAnalyticsManager pAnalytics = RenrenorDirect.AnalyticsManager;
		if (pAnalytics != null)
		{
			pAnalytics.LogEventWithParams(sEventId, bTimed, vParams);
		}
	}

	private static string BuildingName(BaseBuilding pBuilding)
	{
		return pBuilding != null ? Helpers.FormmatString(pBuilding.GetBuildingType().ToString()) : "None";
	}

	#endregion

	#region Achievements

	/// <summary>
	/// Adds iValue to the progress of the achievements of that event.
	/// </summary>
	private static void AddAchievementProgress(AchievementDefs.EVENT_TYPE eEvent, int iValue)
	{
		if (iValue > 0)
		{
			AchieveController.GetInstance().UpdateAchievement(eEvent, iValue, false);
		}
	}

	/// <summary>
	/// Measures the progress of that event again from the player's base.
	/// </summary>
	private static void CheckAchievement(AchievementDefs.EVENT_TYPE eEvent)
	{
		AchieveController.GetInstance().UpdateAchievement(eEvent, 0, true);
	}

	/// <summary>
	/// The achievement events that count the buildings of this type and their levels.
	/// </summary>
	private static AchievementDefs.EVENT_TYPE[] GetBuildingAchievements(BUILDING_TYPE eType)
	{
		switch (eType)
		{
		case BUILDING_TYPE.MainHall:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.ANTHILL_UPGRADED };
		case BUILDING_TYPE.Barrier:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.BARRIER_BUILT };
		case BUILDING_TYPE.NanoBotsCamp:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.BOTS_CAMP_BUILT, AchievementDefs.EVENT_TYPE.BOTS_CAMP_UPGRADED };
		case BUILDING_TYPE.NanoBotsFactory:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.BOTS_FACTORY_BUILT, AchievementDefs.EVENT_TYPE.BOTS_FACTORY_UPGRADED };
		case BUILDING_TYPE.HeroesHall:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.HEROES_HALL_BUILT, AchievementDefs.EVENT_TYPE.HEROES_HALL_UPGRADED };
		case BUILDING_TYPE.ResearchCenter:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.IMPROVEMENT_CENTER_BUILT };
		case BUILDING_TYPE.SpeedTower:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.LIGHT_TOWER_BUILT };
		case BUILDING_TYPE.StrongTower:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.HEAVY_TOWER_BUILT };
		case BUILDING_TYPE.ExtractorNano:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.OIL_DRILLER_BUILT, AchievementDefs.EVENT_TYPE.OIL_DRILLER_UPGRADED };
		case BUILDING_TYPE.ExtractorThorium:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.THORIUM_EXTRACTOR_BUILT, AchievementDefs.EVENT_TYPE.THORIUM_EXTRACTOR_UPGRADED };
		case BUILDING_TYPE.WarehouseNano:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.OIL_STORAGE_UPGRADED };
		case BUILDING_TYPE.WarehouseThorium:
			return new AchievementDefs.EVENT_TYPE[] { AchievementDefs.EVENT_TYPE.THORIUM_STORAGE_UPGRADED };
		}
		return new AchievementDefs.EVENT_TYPE[0];
	}

	private static void CheckBuildingAchievements(BaseBuilding pBuilding)
	{
		if (pBuilding == null)
		{
			return;
		}

		AchievementDefs.EVENT_TYPE[] vEvents = GetBuildingAchievements(pBuilding.GetBuildingType());
		for (int i = 0; i < vEvents.Length; ++i)
		{
			CheckAchievement(vEvents[i]);
		}
	}

	public static void UpdateDefenceSuccessfulyAchievement(int iDefences)
	{
		AchieveController.GetInstance().SetAchievementProgress(AchievementDefs.EVENT_TYPE.DEFENCE_SUCCESSFULY, iDefences);
	}

	/// <summary>
	/// sStatus is "Completed" or "Collected"; iReward is the collected amount.
	/// </summary>
	public static void QuestEvent(string sStatus, Achievement pAchievement, int iReward)
	{
		if (pAchievement == null)
		{
			return;
		}

		LogParams("[QUEST] a. Achievements", false,
			"Status", sStatus,
			sStatus, pAchievement.ID + " " + pAchievement.Name,
			"Group", pAchievement.Group,
			"Reward", iReward.ToString());
	}

	#endregion

	#region Buildings

	/// <summary>
	/// A building was placed and its construction or upgrade begins.
	/// </summary>
	public static void StartedBuildingEvent(BaseBuilding pBuilding)
	{
		if (pBuilding == null)
		{
			return;
		}

		LogParams("[BUILDING] a. Construction", true,
			"Building", BuildingName(pBuilding),
			"Level", (pBuilding.GetLevel() + 1).ToString());
	}

	/// <summary>
	/// The player confirmed a construction (bStart) or an upgrade finished (!bStart); iLevel is the
	/// level being built.
	/// </summary>
	public static void UpgradeBuildingEvent(BaseBuilding pBuilding, int iLevel, bool bStart)
	{
		if (pBuilding == null)
		{
			return;
		}

		if (bStart)
		{
			m_lBuildingOrder.Add(pBuilding.GetBuildingType().ToString() + ":" + iLevel);
			LogParams("[BUILDING] b. Upgrade Started", false,
				"Building", BuildingName(pBuilding),
				"Level", iLevel.ToString(),
				"AntHill", GetAntHillLevelName());
		}
		else
		{
			LogParams("[BUILDING] c. Upgrade Finished", false,
				"Building", BuildingName(pBuilding),
				"Level", iLevel.ToString());
			CheckBuildingAchievements(pBuilding);
		}
	}

	/// <summary>
	/// A construction or upgrade is done; iLevelOffset is added to the building's level in the log,
	/// and bLog is false for the second call a finished construction makes once the building is
	/// ready. The building's achievements are measured again on each call.
	/// </summary>
	public static void CompleteBuildingEvent(BaseBuilding pBuilding, int iLevelOffset = 0, bool bLog = true)
	{
		if (pBuilding == null)
		{
			return;
		}

		if (bLog)
		{
			LogParams("[BUILDING] d. Completed", false,
				"Building", BuildingName(pBuilding),
				"Level", (pBuilding.GetLevel() + iLevelOffset).ToString());
		}

		CheckBuildingAchievements(pBuilding);
	}

	public static void CancelBuildingEvent(BaseBuilding pBuilding)
	{
		LogParam("[BUILDING] e. Cancelled", "Building", BuildingName(pBuilding));
	}

	/// <summary>
	/// A building task finished in the management mode.
	/// </summary>
	public static void OnUpgradeBuilding(BaseBuilding pBuilding)
	{
		if (pBuilding == null)
		{
			return;
		}

		LogParam("[BUILDING] f. Building Levels", BuildingName(pBuilding), (pBuilding.GetLevel() + 1).ToString());
	}

	public static void OnWorkerAssigned(bool bAssigned, BUILDING_TYPE eBuilding, string sBuildingId, int iLevel)
	{
		LogParams("[BUILDING] g. Workers", false,
			bAssigned ? "Assigned" : "Released", Helpers.FormmatString(eBuilding.ToString()),
			"Level", iLevel.ToString());
	}

	public static void OnFinishNowClicked()
	{
		Log("[UI] c. Finish Now Clicked");
	}

	public static void FinishNowEvent(string sAction)
	{
		LogParam("[ECONOMY] a. Finish Now", "Action", sAction);
	}

	public static void FinishNowEvent(string sAction, string sTarget, int iPrice)
	{
		LogParams("[ECONOMY] a. Finish Now", false,
			"Action", sAction,
			sAction, Helpers.FormmatString(sTarget),
			"Price", iPrice.ToString());
	}

	/// <summary>
	/// The build order, as a JSON list of "Type:Level".
	/// </summary>
	public static string GetBuildingOrderLog()
	{
		return MiniJSON.JsonEncode(new ArrayList(m_lBuildingOrder));
	}

	#endregion

	#region Economy

	public static void OnSpentHardCurrency(string sLocation)
	{
		LogParam("[ECONOMY] b. Crystals Spent", "Location", sLocation);
	}

	public static void OnSCSpent(string sResource, int iAmount)
	{
		LogParams("[ECONOMY] c. Resources Spent", false,
			"Resource", sResource,
			"Amount", iAmount.ToString());
	}

	public static void SCConvertionOverviewEvent(RESOURCE_TYPE eResource, string sPurpose)
	{
		LogParams("[ECONOMY] d. Crystals to Resources", false,
			"Resource", eResource.ToString(),
			"Purpose", sPurpose ?? string.Empty);
	}

	public static void FillStorageEvent(RESOURCE_TYPE eResource, float fPercentage, string sLocation)
	{
		LogParams("[ECONOMY] e. Fill Storage", false,
			"Resource", eResource.ToString(),
			"Percentage", fPercentage.ToString(),
			"Location", sLocation);
	}

	public static void OnBoostPurchased(IBoostable pBoosted, int iPrice)
	{
		string sTarget = "Unknown";
		if (pBoosted is HeroInfo)
		{
			sTarget = GetHeroName(((HeroInfo)pBoosted).GetHeroType());
		}
		else if (pBoosted is BaseBuilding)
		{
			sTarget = BuildingName((BaseBuilding)pBoosted);
		}

		LogParams("[ECONOMY] f. Boost", false,
			"Target", sTarget,
			"Price", iPrice.ToString());
	}

	public static void OnRewardableAd(string sPlacement)
	{
		LogParam("[ECONOMY] g. Rewarded Ads", "Placement", sPlacement);
	}

	#endregion

	#region Shop

	public static void OnEnterShop(string sFrom)
	{
		LogParam("[SHOP] a. Shop Entrance", "From", sFrom);
	}

	/// <summary>
	/// The shop popup woke; the time spent inside is logged on OnShopExited.
	/// </summary>
	public static void OnShopEntered()
	{
		m_bInShop = true;
		m_fShopEnterTime = Time.realtimeSinceStartup;
	}

	public static void OnExitShop()
	{
		Log("[SHOP] b. Shop Exit");
	}

	public static void OnShopExited()
	{
		if (!m_bInShop)
		{
			return;
		}

		m_bInShop = false;
		int iSeconds = Mathf.RoundToInt(Time.realtimeSinceStartup - m_fShopEnterTime);
		LogParam("[SHOP] c. Time in Shop", "Seconds", iSeconds.ToString());
	}

	/// <summary>
	/// iPrice is the crystals paid (0 when a worker came for free, -1 when it came from elsewhere).
	/// </summary>
	public static void OnBuyWorker(int iPrice = 0)
	{
		LogParams("[SHOP] f. Workers", false,
			"Workers", Player.GetInstance().GetData().GetWorkerAmount().ToString(),
			"Price", iPrice.ToString());
	}

	public static void OnBuyShield(int iSeconds, int iPrice)
	{
		LogParams("[SHOP] g. Shields", false,
			"Hours", (iSeconds / 3600).ToString(),
			"Price", iPrice.ToString());
	}

	public static void OnCancelShield()
	{
		Log("[SHOP] h. Shield Cancelled");
	}

	public static void OnBulletPurchased(ServerDefs.BulletPack stPack)
	{
		LogParams("[SHOP] i. Bullets", false,
			"Amount", stPack.m_iAmount.ToString(),
			"Price", stPack.m_iPrice.ToString());
	}

	public static void IAPPurchaseEvent(QuabeBex.StoreProduct pProduct)
	{
		if (pProduct == null)
		{
			return;
		}

		LogParams("[SHOP] j. In App Purchase", false,
			"Product", pProduct.ProductIdentifier,
			"Price", pProduct.Price + " " + pProduct.CurrencyCode,
			"AntHill", GetAntHillLevelName(),
			"Day", GetElapsedDay().ToString());
	}

	#endregion

	#region Army

	/// <summary>
	/// iAmount units of eEnemy finished training.
	/// </summary>
	public static void TrainBotEvent(EnemyType eEnemy, int iAmount)
	{
		AddAchievementProgress(AchievementDefs.EVENT_TYPE.BOT_TRAINED, iAmount);
		if (eEnemy == EnemyType.ENEMY_BEETLE)
		{
			AddAchievementProgress(AchievementDefs.EVENT_TYPE.BEETLE_TRAINED, iAmount);
		}

		LogParams("[ARMY] a. Trained", false,
			"Unit", EnemyTypeToAnalyticName(eEnemy),
			"Amount", iAmount.ToString());
	}

	public static void OnBotQueued(EnemyType eEnemy, int iLevel, int iPrice, int iBuildingLevel, int iBuildingNameId)
	{
		LogParams("[ARMY] b. Queued", false,
			"Unit", EnemyTypeToAnalyticName(eEnemy),
			"Level", (iLevel + 1).ToString(),
			"Price", iPrice.ToString(),
			"Factory Level", (iBuildingLevel + 1).ToString());
	}

	public static void OnBotQueueCancel(EnemyType eEnemy, int iLevel, int iPrice, BaseBuilding pFactory, int iBuildingNameId)
	{
		LogParams("[ARMY] c. Queue Cancelled", false,
			"Unit", EnemyTypeToAnalyticName(eEnemy),
			"Level", (iLevel + 1).ToString(),
			"Price", iPrice.ToString(),
			"Factory Level", pFactory != null ? (pFactory.GetLevel() + 1).ToString() : "0");
	}

	public static void OnBotSpeedUp(BaseBuilding pFactory, ArmyData.ArmyInfo[] vInfo, int iPrice)
	{
		int iUnits = 0;
		if (vInfo != null)
		{
			for (int i = 0; i < vInfo.Length; ++i)
			{
				if (vInfo[i] != null)
				{
					iUnits += (int)vInfo[i].m_iCount;
				}
			}
		}

		LogParams("[ARMY] d. Speed Up", false,
			"Units", iUnits.ToString(),
			"Price", iPrice.ToString());
	}

	public static void OnBotUpgraded(EnemyType eEnemy, int iNewLevel)
	{
		LogParams("[ARMY] e. Research", false,
			"Unit", EnemyTypeToAnalyticName(eEnemy),
			"Level", (iNewLevel + 1).ToString());
	}

	public static void OnBotDeploy(BaseEnemy pEnemy)
	{
		if (pEnemy == null)
		{
			return;
		}
		LogParam("[ARMY] f. Deployed", "Unit", EnemyTypeToAnalyticName(pEnemy.m_EnemyType));
	}

	public static void OnBotDie(BaseEnemy pEnemy)
	{
		if (pEnemy == null)
		{
			return;
		}
		LogParam("[ARMY] g. Died", "Unit", EnemyTypeToAnalyticName(pEnemy.m_EnemyType));
	}

	public static void OnBotAttackOrder(BaseEnemy pEnemy, BUILDING_TYPE eTarget)
	{
		if (pEnemy == null)
		{
			return;
		}
		LogParam("[ARMY] h. Attack Order", EnemyTypeToAnalyticName(pEnemy.m_EnemyType), Helpers.FormmatString(eTarget.ToString()));
	}

	/// <summary>
	/// A wave of defenders spawned (bAlive) or died; iTotal is the count of that type spawned.
	/// </summary>
	public static void OnDefensorLifeChange(bool bAlive, ArmyData.ArmyInfo pInfo, int iTotal)
	{
		if (pInfo == null)
		{
			return;
		}

		LogParams("[DEFENDERS] a. Life", false,
			bAlive ? "Spawned" : "Dead", EnemyTypeToAnalyticName(pInfo.m_eUnitType),
			"Amount", ((int)pInfo.m_iCount).ToString(),
			"Total", iTotal.ToString());
	}

	public static void LogDefenderQueued(string sBuilding, string sUnit, int iLevel, int iPrice, int iBuildingLevel)
	{
		LogParams("[DEFENDERS] b. Queued", false,
			"Unit", Helpers.FormmatString(sUnit),
			"Level", (iLevel + 1).ToString(),
			"Price", iPrice.ToString(),
			"Bunker Level", (iBuildingLevel + 1).ToString());
	}

	public static void LogDefenderCanceled(string sBuilding, string sUnit, int iLevel, int iPrice, int iBuildingLevel)
	{
		LogParams("[DEFENDERS] c. Cancelled", false,
			"Unit", Helpers.FormmatString(sUnit),
			"Level", (iLevel + 1).ToString(),
			"Price", iPrice.ToString(),
			"Bunker Level", (iBuildingLevel + 1).ToString());
	}

	public static void LogDefenderSpeedup(string sBuilding, string sUnit, int iUnits, int iPrice)
	{
		LogParams("[DEFENDERS] d. Speed Up", false,
			"Unit", Helpers.FormmatString(sUnit),
			"Units", iUnits.ToString(),
			"Price", iPrice.ToString());
	}

	public static void LogDefenderDeployed(string sUnityType)
	{
		LogParam("[DEFENDERS] e. Deployed", "Type", sUnityType);
	}

	public static void LogDefenderDied(string sUnityType)
	{
		LogParam("[DEFENDERS] f. Died", "Type", sUnityType);
	}

	/// <summary>
	/// For example ENEMY_TATU_BALL gives "Tatu Ball".
	/// </summary>
	public static string EnemyTypeToAnalyticName(EnemyType eEnemy)
	{
		string sName = eEnemy.ToString();
		if (sName.StartsWith("ENEMY_"))
		{
			sName = sName.Substring("ENEMY_".Length);
		}
		return Helpers.FormmatString(sName);
	}

	#endregion

	#region Heroes

	/// <summary>
	/// The analytics name of the hero; NOT_DEFINED names the player's current hero. For example
	/// HERO_IRONLADY gives "Ironlady".
	/// </summary>
	public static string GetHeroName(HeroType eHero)
	{
		if (eHero == HeroType.NOT_DEFINED && Player.GetInstance() != null && Player.GetInstance().GetData() != null)
		{
			eHero = Player.GetInstance().GetData().GetCurrentHeroType();
		}

		string sName = eHero.ToString();
		if (sName.StartsWith("HERO_"))
		{
			sName = sName.Substring("HERO_".Length);
		}
		return Helpers.FormmatString(sName);
	}

	/// <summary>
	/// The hero went up iLevels levels.
	/// </summary>
	public static void OnHeroLevelUp(HeroType eHero, int iLevels)
	{
		switch (eHero)
		{
		case HeroType.HERO_MAXIMUS: CheckAchievement(AchievementDefs.EVENT_TYPE.MAXIMUS_LEVEL_UP); break;
		case HeroType.HERO_IRONLADY: CheckAchievement(AchievementDefs.EVENT_TYPE.IRONLADY_LEVEL_UP); break;
		case HeroType.HERO_TESLA: CheckAchievement(AchievementDefs.EVENT_TYPE.TESLA_LEVEL_UP); break;
		case HeroType.HERO_CHARGER: CheckAchievement(AchievementDefs.EVENT_TYPE.CHARGER_LEVEL_UP); break;
		}

		LogParams("[HERO] a. Level Up", false,
			"Hero", GetHeroName(eHero),
			"Levels", iLevels.ToString());
	}

	public static void OnSpendSkillPoint(int iPoints)
	{
		AddAchievementProgress(AchievementDefs.EVENT_TYPE.SKILL_POINT_SPENT, iPoints);
		LogParam("[HERO] b. Skill Points", "Spent", iPoints.ToString());
	}

	public static void SkillUpgraded(HeroType eHero, SkillType eSkill, int iSlot)
	{
		LogParams("[HERO] c. Skill Upgraded", false,
			"Hero", GetHeroName(eHero),
			"Skill", Helpers.FormmatString(eSkill.ToString()),
			"Slot", iSlot.ToString());
	}

	#endregion

	#region Battle

	/// <summary>
	/// sStage is "Searched", "Started" or "Finished".
	/// </summary>
	public static void BattleEvent(string sStage)
	{
		LogParams("[GAMEPLAY] a. Battle", false,
			"Stage", sStage,
			"AntHill", GetPlayerAntHillLevelName());
	}

	/// <summary>
	/// Logs the figures BattleInfosController kept for the battle that just finished.
	/// </summary>
	public static void ReportEvent()
	{
		BattleInfosController pInfos = BattleInfosController.Instance;
		if (pInfos == null)
		{
			return;
		}

		LogParams("[GAMEPLAY] g. Battle Report", false,
			"Search Type", pInfos.BattleSearchType.ToString(),
			"Searches", pInfos.TotalSearchForThisBattle.ToString(),
			"Search Cost", pInfos.TotalPaidOnSearchToThisBattle.ToString(),
			"Damage", Mathf.RoundToInt(pInfos.PercentageDamageOnDefenderBase).ToString(),
			"Pillaged Thorium", pInfos.PillagedThorium.ToString(),
			"Pillaged Oil", pInfos.PillagedOil.ToString(),
			"Queen Killed", pInfos.DefenderQueenKilled.ToString());
	}

	public static void OnClickFindMatch()
	{
		Log("[GAMEPLAY] h. Find Match");
	}

	public static void OnFindNextBase()
	{
		Log("[GAMEPLAY] i. Next Base");
	}

	public static void OnBacktoBase()
	{
		Log("[GAMEPLAY] k. Back to Base");
	}

	/// <summary>
	/// The first unit was dropped: the battle begins.
	/// </summary>
	public static void OnStartBattle()
	{
		AddAchievementProgress(AchievementDefs.EVENT_TYPE.BATTLE_STARTED, 1);
		if (!GameModeChanger.IsSinglePlayer())
		{
			AddAchievementProgress(AchievementDefs.EVENT_TYPE.COLLONY_ATTACKED, 1);
		}
		LogParam("[GAMEPLAY] l. Battle Start", "Hero", GetHeroName(HeroType.NOT_DEFINED));
	}

	/// <summary>
	/// A battle against another player finished.
	/// </summary>
	public static void OnFinishBattle()
	{
		LogBattleResult("[GAMEPLAY] m. Battle Result");
	}

	public static void OnMissionSelected(int iLevel)
	{
		LogParam("[GAMEPLAY] n. Mission Selected", "Level", (iLevel + 1).ToString());
	}

	/// <summary>
	/// A single player mission finished.
	/// </summary>
	public static void OnMissionFinish()
	{
		LogBattleResult("[GAMEPLAY] o. Mission Result");
	}

	private static void LogBattleResult(string sEventId)
	{
		BattleInspector pInspector = BattleInspector.GetInstance();
		if (pInspector == null)
		{
			return;
		}

		bool bWon = pInspector.IsAttackerWin();
		if (bWon)
		{
			AddAchievementProgress(AchievementDefs.EVENT_TYPE.BATTLE_WON, 1);
		}

		LogParams(sEventId, false,
			"Result", bWon ? "Victory" : "Defeat",
			"Medal", pInspector.GetMedalAchieved().ToString(),
			"Trophies", pInspector.GetThrophyAmount().ToString());
	}

	public static void OnClickFinishBattle(string sScreen, string sAction)
	{
		LogParam("[GAMEPLAY] p. Battle End Choice", sScreen, sAction);
	}

	/// <summary>
	/// The player's hero was dropped in the battle.
	/// </summary>
	public static void OnDropHero()
	{
		LogParam("[GAMEPLAY] q. Hero Drop", "Hero", GetHeroName(HeroType.NOT_DEFINED));
	}

	/// <summary>
	/// The hero drop was paid with eResource (Undefined when it was free).
	/// </summary>
	public static void OnDropHero(RESOURCE_TYPE eResource, int iPrice, bool bFirstDrop)
	{
		LogParams("[GAMEPLAY] r. Hero Drop Price", false,
			"Resource", eResource.ToString(),
			"Price", iPrice.ToString(),
			"First Drop", bFirstDrop.ToString());
	}

	public static void HeroKilled()
	{
		LogParam("[GAMEPLAY] s. Hero Killed", "Hero", GetHeroName(HeroType.NOT_DEFINED));
	}

	public static void OnBulletUsed()
	{
		Log("[GAMEPLAY] t. Bullet Used");
	}

	public static void OnPlayReplay(string sFrom, int iTrophies, bool bClan)
	{
		LogParams("[GAMEPLAY] u. Replay", false,
			"From", sFrom,
			"Trophies", iTrophies.ToString(),
			"Clan", bClan.ToString());
	}

	public static void OnBossEventFound()
	{
		Log("[EVENTS] a. Boss Found");
	}

	public static void OnBossEventFinish(bool bWon)
	{
		LogParam("[EVENTS] b. Boss Finished", "Result", bWon ? "Victory" : "Defeat");
	}

	#endregion

	#region Clan

	public static void OnJoinClan(string sClanName, int iClanId)
	{
		LogParam("[SOCIAL] f. Clan", "Join", iClanId.ToString());
	}

	public static void OnCreateClan(string sClanName, int iClanId)
	{
		LogParam("[SOCIAL] f. Clan", "Create", iClanId.ToString());
	}

	public static void OnClanDonation(string sClanName, int iClanId, int iAmount)
	{
		LogParams("[SOCIAL] g. Clan Donation", false,
			"Clan", iClanId.ToString(),
			"Amount", iAmount.ToString());
	}

	public static void OnWarStart()
	{
		LogParam("[WAR] a. War Start", "Rank", m_iClanRank.ToString());
	}

	public static void OnWarJoined(int iWarId)
	{
		AddAchievementProgress(AchievementDefs.EVENT_TYPE.WAR_JOINED, 1);
		LogParams("[WAR] b. War Joined", false,
			"War", iWarId.ToString(),
			"Rank", m_iClanRank.ToString());
	}

	public static void OnWarEnemyAttack()
	{
		AddAchievementProgress(AchievementDefs.EVENT_TYPE.WAR_ENEMY_ATTACKED, 1);
		Log("[WAR] c. Enemy Attacked");
	}

	public static void OnWarFinish(bool bWon)
	{
		LogParams("[WAR] d. War Result", false,
			"Result", bWon ? "Victory" : "Defeat",
			"Rank", m_iClanRank.ToString());
	}

	public static void OnSendChat(CHAT_ITEM_TYPE eChat)
	{
		LogParam("[SOCIAL] c. Chat", "Channel", eChat.ToString());
	}

	public static void OnLoginInFacebook()
	{
		Log("[SOCIAL] d. Facebook Login");
	}

	public static void OnChangeNameSetting(string sOldName, string sNewName)
	{
		Log("[SOCIAL] h. Name Changed");
	}

	#endregion

	#region Rewards

	/// <summary>
	/// The daily bonus of iDay was collected from pCollected (group iGroup).
	/// </summary>
	public static void OnDailyBonusCollect(LoginRewardData pRewardData, int iDay, LoginRewardData pCollected, int iGroup, bool bAd)
	{
		LogParams("[REWARD] a. Daily Bonus", false,
			"Day", (iDay + 1).ToString(),
			"Group", iGroup.ToString(),
			"Reward", pCollected != null ? pCollected.GetId().ToString() : "0");
	}

	public static void OnTimeBonusCollect(LoginRewardData pRewardData)
	{
		LogParam("[REWARD] b. Time Bonus", "Reward", pRewardData != null ? pRewardData.GetId().ToString() : "0");
	}

	#endregion

	#region Tutorial

	public static void OnStartLoadTutorial()
	{
		Log("[TUTORIAL] a. Loading");
	}

	public static void OnStartTutorial()
	{
		Log("[TUTORIAL] b. Start");
	}

	public static void OnStartTutorialStep(int iStep)
	{
		LogParam("[TUTORIAL] c. Steps", "Start", iStep.ToString());
	}

	public static void OnFinishTutorialStep(int iStep)
	{
		LogParam("[TUTORIAL] c. Steps", "Finish", iStep.ToString());
	}

	public static void OnFinishBattleTutorialStep(string sStep)
	{
		LogParam("[TUTORIAL] d. Battle Tutorial", "Step", sStep);
	}

	public static void OnFinishTutorial()
	{
		Log("[TUTORIAL] e. Finished");
	}

	#endregion

	#region UI

	public static void OnUITapped(string sScreen, string sButton)
	{
		LogParam("[UI] b. Tapped", sScreen, sButton);
	}

	#endregion

	#region Downloads

	public static void OnABDownloadStarted()
	{
		Log("[DOWNLOAD] a. Bundles Started");
	}

	public static void OnABDownloadCompleted(float fSeconds, bool bDownloadedNew)
	{
		LogParams("[DOWNLOAD] b. Bundles Completed", false,
			"Seconds", Mathf.RoundToInt(fSeconds).ToString(),
			"New", bDownloadedNew.ToString());
	}

	public static void OnABDownloadAgainWithNoReason()
	{
		Log("[DOWNLOAD] c. Bundles Again Without Reason");
	}

	public static void OnABDownloadAgain()
	{
		Log("[DOWNLOAD] d. Bundles Again");
	}

	public static void OnABDownloadIncomplete()
	{
		Log("[DOWNLOAD] e. Bundles Incomplete");
	}

	public static void OnDownloadDoneWithError(string sBundleName)
	{
		LogParam("[DOWNLOAD] f. Bundle Error", "Bundle", sBundleName);
	}

	public static void OnDownloadError(string sError)
	{
		LogParam("[DOWNLOAD] g. Error", "Error", sError);
	}

	#endregion

	#region Session

	public static void QuitGameEvent()
	{
		LogParam("[SESSION] a. Quit", "Day", GetElapsedDay().ToString());
	}

	/// <summary>
	/// Whole days since the player's first login (0 on the first day).
	/// </summary>
	public static int GetElapsedDay()
	{
		if (Player.GetInstance() == null || Player.GetInstance().GetData() == null)
		{
			return 0;
		}

		long iFirstLogin = Player.GetInstance().GetData().GetFirstLogin();
		if (iFirstLogin <= 0)
		{
			return 0;
		}

		TimeSpan pElapsed = new TimeSpan(Math.Max(0L, DorvenexUtility.GetServerTime() - iFirstLogin));
		return (int)pElapsed.TotalDays;
	}

	/// <summary>
	/// The time since the player's login that started the current event period.
	/// </summary>
	public static TimeSpan GetTotalElapsedTimeSpanEvent()
	{
		if (Player.GetInstance() == null || Player.GetInstance().GetData() == null)
		{
			return TimeSpan.Zero;
		}

		long iEventLogin = Player.GetInstance().GetData().GetEventLogin();
		if (iEventLogin <= 0)
		{
			return TimeSpan.Zero;
		}
		return new TimeSpan(Math.Max(0L, DorvenexUtility.GetServerTime() - iEventLogin));
	}

	/// <summary>
	/// The player's own anthill level as sent to the server, e.g. "AntHill 3".
	/// </summary>
	public static string GetPlayerAntHillLevelName()
	{
		int iLevel = 0;
		if (WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			iLevel = WebServiceHandler.GetInstance().m_ServerDefs.GetAnthillLevel();
		}
		return "AntHill " + (iLevel + 1);
	}

	/// <summary>
	/// The anthill level of the base in the scene, e.g. "AntHill 3".
	/// </summary>
	public static string GetAntHillLevelName()
	{
		int iLevel = 0;
		if (BuildingsInfoManager.GetInstance() != null)
		{
			iLevel = BuildingsInfoManager.GetInstance().GetMainHallLevel();
		}
		return "AntHill " + (iLevel + 1);
	}

	/// <summary>
	/// Forgets what was kept for the player who logged out.
	/// </summary>
	public static void ClearData()
	{
		m_lBuildingOrder.Clear();
		m_iClanRank = -1;
		m_bInShop = false;
	}

	#endregion
}

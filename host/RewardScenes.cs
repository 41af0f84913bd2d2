using UnityEngine;

/// <summary>
/// The scene objects and prefab parts the reward screens look for: the achievement banner queue, and
/// the parts of the achievements, daily quests and online rewards popups that a blank template
/// leaves empty and the code indexes or clones.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The banner queue of unlocked achievements (kept across loads), with the pool of its banner
	/// items. Its classes are internal to the game, so they are named.
	/// </summary>
	private static void BuildAchievementUnlockManager()
	{
		System.Type pManagerType = typeof(AchieveController).Assembly.GetType("AchievementUnlockManager");
		System.Type pItemType = typeof(AchieveController).Assembly.GetType("AchievementUnlockItem");
		GameObject pManager = Root("AchievementUnlockManager");
		Component pComponent = pManager.AddComponent(pManagerType);
		SpawnPool pPool = Child(pManager, "AchievementUnlockItemPool").AddComponent<SpawnPool>();
		SetPoolPrefab(pPool, "AchievementUnlockItemPool", ((Component)Resources.Load("Prefabs/GUI/AchievementUnlockItem", pItemType)).gameObject);
		SetField(pComponent, "m_pUnlockItemPools", pPool);
	}

	/// <summary>
	/// The achievements popup's two tabs (quests, achievements), its recommended item and the
	/// prefabs of its pools (rows, group titles, separators); the sample rows of the daily quests,
	/// online rewards, reward center and promotion center popups, with the row backgrounds they
	/// take in turn (the last three are list items).
	/// </summary>
	private static void BuildPopupPrefabs()
	{
		AchievementsPopup pAchievements = Resources.Load<AchievementsPopup>("Prefabs/Popup/AchievementsPopup");
		PrefabParts<UITiledSprite>(pAchievements, "m_Tabs", 2);
		FilledPart<RecommendedItem>(pAchievements, "m_RecommendedItem", pAchievements.transform);
		SetPoolPrefab((SpawnPool)GetField(pAchievements, "m_pAchievementsPool"), "AchievementItemPool", Part<AchievementItem>(null, "AchievementsPopup").gameObject);
		SetPoolPrefab((SpawnPool)GetField(pAchievements, "m_pAchievementsGroupPool"), "AchievementTitleItemPool", Part<AchievementTitleItem>(null, "AchievementsPopup").gameObject);
		SetPoolPrefab((SpawnPool)GetField(pAchievements, "m_pAchievementsSeparatorPool"), "AchievementSeparatorItemPool", Part<UIListItemContainer>(null, "AchievementsPopup/AchievementSeparatorItem").gameObject);

		// The first quest takes the last background.
		DailyQuestPopup pDailyQuests = Resources.Load<DailyQuestPopup>("Prefabs/Popup/DailyQuestPopup");
		QuestDataView pQuestRow = FilledPart<QuestDataView>(pDailyQuests, "m_pSampleQuestDataView", ((GameObject)GetField(pDailyQuests, "m_pContentQuest")).transform);
		if (pQuestRow != null)
			RowBackgrounds((UISimpleSprite)GetField(pQuestRow, "m_spriteBackground"));

		OnlineRewardPopup pOnlineRewards = Resources.Load<OnlineRewardPopup>("Prefabs/Popup/OnlineRewardPopup");
		OnlineRewardInfoView pOnlineRow = FilledPart<OnlineRewardInfoView>(pOnlineRewards, "m_pSampleOnlineRewardInfoView", pOnlineRewards.transform);
		if (pOnlineRow != null)
			ListRow(pOnlineRow);

		RewardCenterPopup pRewardCenter = Resources.Load<RewardCenterPopup>("Prefabs/Popup/RewardCenterPopup");
		RewardCenterItemDataView pRewardRow = FilledPart<RewardCenterItemDataView>(pRewardCenter, "m_pSampleItemDataView", pRewardCenter.transform);
		if (pRewardRow != null)
			ListRow(pRewardRow);

		EventPromotionPopup pPromotions = Resources.Load<EventPromotionPopup>("Prefabs/Popup/EventPromotionPopup");
		EventPromotionDataView pPromotionList = (EventPromotionDataView)GetField(pPromotions, "m_pEventPromotionDataView");
		EventPromotionItemDataView pPromotionRow = FilledPart<EventPromotionItemDataView>(pPromotionList, "m_pSampleItemData", pPromotionList.transform);
		if (pPromotionRow != null)
			ListRow(pPromotionRow);
	}

	/// <summary>
	/// A sample row that its list holds as an item (its container), with the row backgrounds.
	/// </summary>
	private static void ListRow(Component pRow)
	{
		RowBackgrounds((UISimpleSprite)GetField(pRow, "m_spriteBackground"));
		pRow.gameObject.AddComponent<UIListItemContainer>();
	}

	/// <summary>
	/// Puts a filled part (its own parts made) under pParent in the place of the blank one the
	/// popup's template holds in sField; null when that was done already.
	/// </summary>
	private static T FilledPart<T>(Component pPopup, string sField, Transform pParent) where T : Component
	{
		T pBlank = (T)GetField(pPopup, sField);
		if (pBlank.name != sField)
			return null;
		pBlank.transform.parent = null;
		T pPart = Part<T>(pParent, pParent.root.name);
		SetField(pPopup, sField, pPart);
		return pPart;
	}

	/// <summary>
	/// Three backgrounds the rows take in turn, and a last one.
	/// </summary>
	private static void RowBackgrounds(UISimpleSprite pBackground)
	{
		pBackground.States = new TextureAnim[] { new TextureAnim("Row0"), new TextureAnim("Row1"), new TextureAnim("Row2"), new TextureAnim("Last") };
	}
}

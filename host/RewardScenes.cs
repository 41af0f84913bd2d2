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
		SetPoolPrefab(pPool, ((Component)Resources.Load("Prefabs/GUI/AchievementUnlockItem", pItemType)).gameObject);
		SetField(pComponent, "m_pUnlockItemPools", pPool);
	}

	/// <summary>
	/// The achievements popup's two tabs (quests, achievements), its recommended item and the
	/// prefabs of its pools (rows, group titles, separators); the sample rows of the daily quests
	/// and online rewards popups, with the row backgrounds they take in turn.
	/// </summary>
	private static void BuildPopupPrefabs()
	{
		AchievementsPopup pAchievements = Resources.Load<AchievementsPopup>("Prefabs/Popup/AchievementsPopup");
		if (((UITiledSprite[])FieldOf(pAchievements, "m_Tabs")).Length == 0)
		{
			SetField(pAchievements, "m_Tabs", new UITiledSprite[] { Child(pAchievements.gameObject, "TabQuests").AddComponent<UITiledSprite>(), Child(pAchievements.gameObject, "TabAchievements").AddComponent<UITiledSprite>() });
			FilledPart<RecommendedItem>(pAchievements, "m_RecommendedItem", pAchievements.transform);
			SetPoolPrefab((SpawnPool)FieldOf(pAchievements, "m_pAchievementsPool"), PrefabPart<AchievementItem>(null, "AchievementItem").gameObject);
			SetPoolPrefab((SpawnPool)FieldOf(pAchievements, "m_pAchievementsGroupPool"), PrefabPart<AchievementTitleItem>(null, "AchievementTitleItem").gameObject);
			SetPoolPrefab((SpawnPool)FieldOf(pAchievements, "m_pAchievementsSeparatorPool"), PrefabPart<UIListItemContainer>(null, "AchievementSeparatorItem").gameObject);
		}

		// The first quest takes the last background.
		DailyQuestPopup pDailyQuests = Resources.Load<DailyQuestPopup>("Prefabs/Popup/DailyQuestPopup");
		QuestDataView pQuestRow = FilledPart<QuestDataView>(pDailyQuests, "m_pSampleQuestDataView", ((GameObject)FieldOf(pDailyQuests, "m_pContentQuest")).transform);
		if (pQuestRow != null)
			RowBackgrounds((UISimpleSprite)FieldOf(pQuestRow, "m_spriteBackground"));

		OnlineRewardPopup pOnlineRewards = Resources.Load<OnlineRewardPopup>("Prefabs/Popup/OnlineRewardPopup");
		OnlineRewardInfoView pOnlineRow = FilledPart<OnlineRewardInfoView>(pOnlineRewards, "m_pSampleOnlineRewardInfoView", pOnlineRewards.transform);
		if (pOnlineRow != null)
			RowBackgrounds((UISimpleSprite)FieldOf(pOnlineRow, "m_spriteBackground"));
	}

	/// <summary>
	/// Puts a filled part (its own parts made) under pParent in the place of the blank one the
	/// popup's template holds in sField; null when that was done already.
	/// </summary>
	private static T FilledPart<T>(Component pPopup, string sField, Transform pParent) where T : Component
	{
		T pBlank = (T)FieldOf(pPopup, sField);
		if (pBlank.name != sField)
			return null;
		pBlank.transform.parent = null;
		T pPart = PrefabPart<T>(pParent, typeof(T).Name);
		SetField(pPopup, sField, pPart);
		return pPart;
	}

	/// <summary>
	/// A part of a popup's prefab, itself a prefab of its class (its own parts filled), under the
	/// given object of the popup when there is one, else a prefab of its own (a pool's).
	/// </summary>
	private static T PrefabPart<T>(Component pOwner, string sName) where T : Component
	{
		T pPart = Resources.Load<T>("Prefabs/GUI/" + (pOwner != null ? pOwner.transform.root.name + "/" : string.Empty) + sName);
		if (pOwner != null)
			pPart.transform.parent = pOwner.transform;
		return pPart;
	}

	private static void SetPoolPrefab(SpawnPool pPool, GameObject pPrefab)
	{
		pPool.m_PoolName = pPrefab.name + "Pool";
		pPool.m_PreloadInstances = false;
		SetField(pPool, "m_Prefab", pPrefab);
	}

	/// <summary>
	/// Three backgrounds the rows take in turn, and a last one.
	/// </summary>
	private static void RowBackgrounds(UISimpleSprite pBackground)
	{
		pBackground.States = new TextureAnim[] { new TextureAnim("Row0"), new TextureAnim("Row1"), new TextureAnim("Row2"), new TextureAnim("Last") };
	}

	private static object FieldOf(object pTarget, string sField)
	{
		System.Type type = pTarget.GetType();
		System.Reflection.FieldInfo pField = null;
		for (; pField == null && type != null; type = type.BaseType)
			pField = type.GetField(sField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
		return pField.GetValue(pTarget);
	}
}

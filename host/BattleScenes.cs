using UnityEngine;

/// <summary>
/// The battle's prefabs beyond the battle HUD's: the replay's HUD.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Called once, from the static constructor.
	/// </summary>
	private static void BattlePrefabs()
	{
		// The replay's HUD ("Replay GUI System", GameWorld.InitializeAttackGUI): its controller, the
		// spawned troops' bar (whose pool holds the bar's troop button) and its counter, the speed,
		// pause and exit buttons, the clock, and the two sides' panels (the defender's, the
		// attacker's with its damage medals).
		EnginePlayer.PrefabBuilders["Replay GUI System"] = pHud =>
		{
			ReplayHudController pController = pHud.AddComponent<ReplayHudController>();
			EnginePlayer.FillPlaceholderFields(pController, EnginePlayer.PLACEHOLDER_LEVELS);
			SetField(GetField(pController.m_pSpawnedUnitList, "m_poolTroopItems"), "m_Prefab", Resources.Load("Prefabs/Popup/" + typeof(TroopsItemData).Name, typeof(GameObject)));
			EnginePlayer.FillPlaceholderFields(EnginePlayer.AddPrefabChild(pHud, "Timer").AddComponent<ReplayTimer>(), EnginePlayer.PLACEHOLDER_LEVELS);
			EnginePlayer.FillPlaceholderFields(EnginePlayer.AddPrefabChild(pHud, "DefenderInfo").AddComponent<ReplayPlayerInfoController>(), EnginePlayer.PLACEHOLDER_LEVELS);
			ReplayEnemyInfoController pAttacker = EnginePlayer.AddPrefabChild(pHud, "AttackerInfo").AddComponent<ReplayEnemyInfoController>();
			EnginePlayer.FillPlaceholderFields(pAttacker, EnginePlayer.PLACEHOLDER_LEVELS);
			Component pMedals = (Component)GetField(pAttacker, "m_pEnemyBaseDmg");
			SetField(pMedals, "m_pMedalFX", PrefabChildren<ParticleSystem>(pMedals.gameObject, "MedalFX", 3));
			SetField(pMedals, "m_vMedalTrailFX", PrefabChildren<ParticleSystem>(pMedals.gameObject, "MedalTrailFX", 3));
		};
	}

	/// <summary>
	/// The find-match popup's hero tabs (the hero, its skins), each with the page it shows.
	/// </summary>
	private static void FindMatchHeroTabs(GameObject pPrefab, FindMatchPopup pPopup)
	{
		SetField(pPopup, "m_vTabsHeroOption", PrefabChildren<UISimpleSprite>(pPrefab, "TabHeroOption", 2));
		SetField(pPopup, "m_vTabsHeroOptionContent", new GameObject[] { EnginePlayer.AddPrefabChild(pPrefab, "HeroPage"), EnginePlayer.AddPrefabChild(pPrefab, "SkinsPage") });
	}
}

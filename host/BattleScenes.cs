using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's prefabs beyond the battle HUD's: the replay's HUD, the main hall's models with
/// their queen and her shot.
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
			PopupPoolPrefab<TroopsItemData>(GetField(pController.m_pSpawnedUnitList, "m_poolTroopItems"));
			EnginePlayer.FillPlaceholderFields(EnginePlayer.AddPrefabChild(pHud, "Timer").AddComponent<ReplayTimer>(), EnginePlayer.PLACEHOLDER_LEVELS);
			EnginePlayer.FillPlaceholderFields(EnginePlayer.AddPrefabChild(pHud, "DefenderInfo").AddComponent<ReplayPlayerInfoController>(), EnginePlayer.PLACEHOLDER_LEVELS);
			ReplayEnemyInfoController pAttacker = EnginePlayer.AddPrefabChild(pHud, "AttackerInfo").AddComponent<ReplayEnemyInfoController>();
			EnginePlayer.FillPlaceholderFields(pAttacker, EnginePlayer.PLACEHOLDER_LEVELS);
			DamageMedals(pAttacker);
		};

		// The main hall's models (each level) hold the queen.
		for (int iLevel = 0; iLevel < 10; iLevel++)
			EnginePlayer.PrefabBuilders[BUILDING_TYPE.MainHall.ToString() + iLevel] = MainHallModel;
		// Her shot, and a ranged troop's, flies straight at its target (100 units a second); the flash
		// where hers leaves is a particle effect.
		EnginePlayer.PrefabBuilders["AnthillBullet"] = EnginePlayer.PrefabBuilders["TroopBullet"] = pPrefab =>
		{
			DirectShootBullet pBullet = pPrefab.AddComponent<DirectShootBullet>();
			EnginePlayer.FillPlaceholderFields(pBullet, EnginePlayer.PLACEHOLDER_LEVELS);
			SetField(pBullet, "m_fSpeed", 100f);
		};
		EnginePlayer.PrefabScripts["FX_Anthill_RangeAttackActivation"] = typeof(ParticlePoolObject);
	}

	/// <summary>
	/// The damage medals (copper, silver, gold) of a battle's HUD or a replay's attacker panel, each
	/// with an effect and a trail.
	/// </summary>
	private static void DamageMedals(Component pOwner)
	{
		Component pMedals = (Component)GetField(pOwner, "m_pEnemyBaseDmg");
		SetField(pMedals, "m_pMedalFX", PrefabChildren<ParticleSystem>(pMedals.gameObject, "MedalFX", 3));
		SetField(pMedals, "m_vMedalTrailFX", PrefabChildren<ParticleSystem>(pMedals.gameObject, "MedalTrailFX", 3));
	}

	/// <summary>
	/// The queen's clips: her idles, taunt and death; her melee strikes (Attack01, and Attack03 that
	/// finishes a target) hit halfway (AttackTarget), her ranged one (Attack02) shoots halfway
	/// (RangeAttack).
	/// </summary>
	private static readonly Dictionary<string, string> QUEEN_CLIPS = new Dictionary<string, string>
	{
		{ "Idle", null }, { "Idle2", null }, { "Taunt", null }, { "Dying", null },
		{ "Attack01", "AttackTarget" }, { "Attack02", "RangeAttack" }, { "Attack03", "AttackTarget" },
	};

	/// <summary>
	/// A main hall's model: the main hall model's script and, on it, the queen, whose own object is
	/// her model (her animations, whose events she takes) with her attack range under it (its
	/// trigger left for her aura to make).
	/// </summary>
	private static void MainHallModel(GameObject pPrefab)
	{
		BuildingModelMainHall pModel = pPrefab.AddComponent<BuildingModelMainHall>();
		GameObject pQueenObject = EnginePlayer.AddPrefabChild(pPrefab, "Queen");
		AntHillQueen pQueen = pQueenObject.AddComponent<AntHillQueen>();
		EnginePlayer.FillPlaceholderFields(pQueen, 0);
		pQueen.m_unityModel = pQueenObject.transform;
		SetField(pQueen, "m_pAnimationTrailControl", pQueenObject.AddComponent<AnimationTrailControl>());
		Animation pAnimation = pQueenObject.AddComponent<Animation>();
		foreach (KeyValuePair<string, string> pClip in QUEEN_CLIPS)
		{
			AnimationClip pAnimationClip = new AnimationClip { name = pClip.Key, length = 1f };
			if (pClip.Value != null)
				pAnimationClip.AddEvent(new AnimationEvent { time = 0.5f, functionName = pClip.Value });
			pAnimation.AddClip(pAnimationClip, pClip.Key);
		}
		EnginePlayer.AddPrefabChild(pQueenObject, "AttackRange").AddComponent<AttackRange>();
		SetField(pModel, "m_pQueen", pQueen);
		EnginePlayer.FillPlaceholderFields(pModel, EnginePlayer.PLACEHOLDER_LEVELS);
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

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's prefabs beyond the battle HUD's: the replay's HUD, the main hall's models with
/// their queen and her shot, the particle effects the battle spawns.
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
		// Her shot, and a ranged troop's, flies straight at its target (100 units a second).
		EnginePlayer.PrefabBuilders["AnthillBullet"] = EnginePlayer.PrefabBuilders["TroopBullet"] = pPrefab =>
		{
			DirectShootBullet pBullet = pPrefab.AddComponent<DirectShootBullet>();
			EnginePlayer.FillPlaceholderFields(pBullet, EnginePlayer.PLACEHOLDER_LEVELS);
			SetField(pBullet, "m_fSpeed", 100f);
		};
		// The effects a battle spawns from its pools as particle effects (ParticlePoolObject): the
		// queen's shot's flash and her strikes; the towers' shots leaving and striking; a fire
		// beetle's flame, a unit in oil, a defender's arrival, a stun; the power-ups' crate, its
		// pick-up and its effects; a hero's level up, its strikes and shots, and its skills'.
		foreach (string sEffect in new string[] { "FX_Anthill_RangeAttackActivation", "FX_Anthill_MeleeAttack", "FX_OverlordMeleeAttackGround2",
			"FX_SpeedTowerShootActivation", "FX_StrongTowerShootActivation", "FX_SplashTowerShootActivation", "FX_AntiAirTowerShootActivation", "FX_ChainTowerShootActivation",
			"SpeedTowerShootImpact", "StrongTowerShootImpact", "SplashTowerShootImpact", "AntiAirTowerShootImpact", "ChainTowerShootImpact",
			"FX_FireBeetleSK_Attack", "FX_UnitInOil", "FX_DefenderSpawn", "FX_StunParticle",
			"FX_BoxPowerUpIdle", "FX_PowerUpGUI", "FX_PowerUpOpenGUI", "FX_Powerup_Heal", "FX_Powerup_DD", "FX_Powerup_Haste",
			"FX_HeroLevelUp", "FX_StandardHit", "FX_IronLady_ShotFlashEffect", "FX_IronLady_SpecialShotFlashEffect", "FX_Hero04_GilgaSmash",
			"FX_FuryEffect", "FX_FuryActivationEffect", "FX_GroundShake", "FX_Maximus_SpecialMoveFX",
			"FX_IronLady_HighSpeedActivation", "FX_IronLady_HighSpeedLoop", "FX_IronLady_BlastShotExplosion", "FX_IronLady_GrenadeActivation", "FX_GrenadeExplosion", "FX_GrenadeExplosionLoop",
			"FX_LastHit", "FX_Templar_SlowBuff_Small", "FX_Templar_SlowBuff_Big", "FX_Templar_SlowBuff_Activation_7tiles", "FX_Templar_SlowBuff_Activation_8tiles", "FX_Templar_SlowBuff_Activation_10tiles", "FX_Templar_ChainLightningActivation", "FX_Templar_ChainImpact",
			"FX_DashOnHit", "FX_Hero04_DashTrail", "FX_Hero04_AuraDamage", "FX_ShieldActivation", "FX_ShieldExplosion", "FX_Heal",
			"FX_Hero_05_Skill1_Building", "FX_Hero_05_Skill1_Hero", "FX_Hero_05_Skill2_Activation", "FX_Hero_05_Skill2_Loop", "FX_Hero_05_Skill3_RobotModel", "FX_Hero_05_Skill3_BuffActivation", "FX_Hero_05_Skill4_3Tiles", "FX_Hero_05_Skill4_4Tiles", "FX_Hero_05_Skill4_5Tiles",
			"FX_Hero_06_Skill_02_JumpAttack", "FX_Hero_06_Skill_03_Hadouken_lvl1", "FX_Hero_06_Skill_03_Hadouken_lvl2", "FX_Hero_06_Skill_03_Hadouken_lvl3", "FX_Hero_06_Skill_04_Hero_Illumination", "FX_Hero_06_Skill_04_Minion" })
			EnginePlayer.PrefabScripts[sEffect] = typeof(ParticlePoolObject);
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

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scenes are not written: these build, with the game's own classes, the objects each level's scene
/// would hold and that the code looks for there rather than creating them itself. As a scene load
/// does, every object is set up first and wakes (Awake, OnEnable) once the whole level is built.
/// </summary>
public static partial class Scenes
{
	private static readonly List<GameObject> s_vRoots = new List<GameObject>();

	/// <summary>
	/// The controller urls the first scene's boot is set with (the host's command line).
	/// </summary>
	public static string[] ServerList = new string[0];

	/// <summary>
	/// The battle units' prefabs ("Battle_" + hero, "BattleUnity_" + troop, as ResourceDefs names
	/// them): the unit's class (a hero's own class; for a troop that strikes at close range, range 5
	/// in EnemyConfigs, the plain enemy, for one that shoots from further the ranged enemy) and the
	/// parts it works with; the heroes' models on the level-up popup.
	/// </summary>
	static Scenes()
	{
		Dictionary<HeroType, System.Type> vHeroes = new Dictionary<HeroType, System.Type>
		{
			{ HeroType.HERO_MAXIMUS, typeof(Maximus) },
			{ HeroType.HERO_IRONLADY, typeof(IronLady) },
			{ HeroType.HERO_TESLA, typeof(Phantom) },
			{ HeroType.HERO_CHARGER, typeof(Maximus_Charger) },
			{ HeroType.HERO_STICKS, typeof(Sticks) },
			{ HeroType.HERO_BAD_TESLA, typeof(TeslaPhantom) },
			{ HeroType.HERO_StanceChanger, typeof(StanceChanger) },
		};
		foreach (KeyValuePair<HeroType, System.Type> pHero in vHeroes)
		{
			UnitPrefab(ResourceDefs.GetHeroPrefabName(pHero.Key, 0), pHero.Value, EnemyType.ENEMY_HERO);
			EnginePlayer.PrefabBuilders[ResourceDefs.GetHeroPrefabName(pHero.Key, 3)] = HeroLevelUpModel;
		}
		BuildBasePrefabs();
		SetLayerCollisions();
		foreach (EnemyType eTroop in new EnemyType[] { EnemyType.ENEMY_BEETLE, EnemyType.ENEMY_SPIDER, EnemyType.ENEMY_TICK, EnemyType.ENEMY_TATU_BALL, EnemyType.ENEMY_THIEF, EnemyType.ENEMY_SCARAB, EnemyType.ENEMY_DEFENDER_MINION })
			UnitPrefab(ResourceDefs.GetEnemyPrefabPath(eTroop), typeof(BaseEnemy), eTroop);
		foreach (EnemyType eTroop in new EnemyType[] { EnemyType.ENEMY_MOSQUITO, EnemyType.ENEMY_FIRE_BEETLE })
			UnitPrefab(ResourceDefs.GetEnemyPrefabPath(eTroop), typeof(BaseRangeEnemy), eTroop);

		// Each hero skill's prefab carries the skill's class.
		foreach (System.Type skillType in typeof(BaseSkill).Assembly.GetTypes())
		{
			if (!typeof(BaseSkill).IsAssignableFrom(skillType) || skillType.IsAbstract || skillType == typeof(SkillWrapperBase) || skillType == typeof(ConsumableSkill))
				continue;
			SkillType eSkill = ((BaseSkill)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(skillType)).GetSkillType();
			string sPath = ResourceDefs.GetSkillPrefab(eSkill);
			System.Type prefabType = skillType;
			EnginePlayer.PrefabBuilders[sPath.Substring(sPath.LastIndexOf('/') + 1)] = pPrefab => EnginePlayer.FillPlaceholderFields(pPrefab.AddComponent(prefabType), 0);
		}
		MaximusChargerSkillPrefabs();

		// The find-match popup's lists spawn their rows from their pools: the enemies' and the
		// missions' rows; the mission selection is a sprite; the hero's tabs have their pages.
		EnginePlayer.PrefabBuilders[typeof(FindMatchPopup).Name] = pPrefab =>
		{
			FindMatchPopup pPopup = pPrefab.AddComponent<FindMatchPopup>();
			EnginePlayer.FillPlaceholderFields(pPopup, EnginePlayer.PLACEHOLDER_LEVELS);
			PopupPoolPrefab<FindMatchEnemyViewItem>(GetField(pPopup, "m_poolEnemy"));
			PopupPoolPrefab<FindMatchMissionViewItem>(GetField(pPopup, "m_pMissionViewItemPool"));
			((Transform)GetField(pPopup, "m_tMissionSelection")).gameObject.AddComponent<SimpleSprite>();
			FindMatchHeroTabs(pPrefab, pPopup);
		};

		// The skin locker's list spawns its rows of skin icons from its pool.
		EnginePlayer.PrefabBuilders[typeof(HeroesSkinPopup).Name] = pPrefab =>
		{
			HeroesSkinPopup pPopup = pPrefab.AddComponent<HeroesSkinPopup>();
			EnginePlayer.FillPlaceholderFields(pPopup, EnginePlayer.PLACEHOLDER_LEVELS);
			PopupPoolPrefab<FindMatchSkinViewContainer>(GetField(pPopup, "m_poolSingleSkinIcon"));
		};

		// A mission row's background has its two alternating looks and the locked one.
		EnginePlayer.PrefabBuilders[typeof(FindMatchMissionViewItem).Name] = pPrefab =>
		{
			FindMatchMissionViewItem pRow = pPrefab.AddComponent<FindMatchMissionViewItem>();
			EnginePlayer.FillPlaceholderFields(pRow, EnginePlayer.PLACEHOLDER_LEVELS);
			((UISimpleSprite)GetField(pRow, "m_imgBackground")).States = new TextureAnim[] { new TextureAnim("Light"), new TextureAnim("Dark"), new TextureAnim("Locked") };
		};

		// A tower's gun model (each model level) turns one cannon.
		foreach (BUILDING_TYPE eGun in new BUILDING_TYPE[] { BUILDING_TYPE.StrongTowerGun, BUILDING_TYPE.SpeedTowerGun, BUILDING_TYPE.SplashTowerGun, BUILDING_TYPE.ChainTowerGun, BUILDING_TYPE.AntiAirTowerGun })
		{
			for (int iLevel = 0; iLevel < 10; iLevel++)
			{
				EnginePlayer.PrefabBuilders[eGun.ToString() + iLevel] = pPrefab =>
				{
					BuildingModelGun pGun = pPrefab.AddComponent<BuildingModelGun>();
					EnginePlayer.FillPlaceholderFields(pGun, EnginePlayer.PLACEHOLDER_LEVELS);
					GameObject pCannon = EnginePlayer.AddPrefabChild(pPrefab, "Cannon");
					pCannon.transform.localPosition = new Vector3(0f, 5f, 0f);
					SetField(pGun, "m_vCannons", new Transform[] { pCannon.transform });
				};
			}
		}

		// A tower's shot (BuildingsBulletFactory's projectile) flies as a tower bullet.
		foreach (string sShot in new string[] { "SpeedTowerShoot", "StrongTowerShoot", "SplashTowerShoot", "AntiAirTowerShoot", "ChainTowerShoot" })
			EnginePlayer.PrefabBuilders[sShot] = pPrefab => EnginePlayer.FillPlaceholderFields(pPrefab.AddComponent<TowerBullet>(), EnginePlayer.PLACEHOLDER_LEVELS);

		// The battle HUD: a single instance, found with GetPanel; the troop bar's pool holds the
		// bar's troop button; the next-opponent button sits in its group (which a single player
		// battle hides); the hero's skills have their slots in the skills' area; the damage medals
		// (copper, silver, gold) each have an effect and a trail.
		EnginePlayer.PrefabBuilders[typeof(BattleHudController).Name] = pHud =>
		{
			BattleHudController pController = pHud.AddComponent<BattleHudController>();
			EnginePlayer.FillPlaceholderFields(pController, EnginePlayer.PLACEHOLDER_LEVELS);
			pController.m_IsSingleton = true;
			PopupPoolPrefab<TroopsItemData>(GetField(pController.GetBattleTroopSelectionHelper(), "m_poolTroopItems"));
			Component pNext = (Component)GetField(pController, "m_btnGoToNext");
			pNext.transform.parent = EnginePlayer.AddPrefabChild(pHud, "GoToNextGroup").transform;
			SetField(pController, "m_vSkillPositions", PrefabChildren<Transform>(pController.GetBattleSkillsParent().gameObject, "SkillPosition", 4));
			DamageMedals(pController);
		};

		// The victory popup's row of buttons is laid out by its container.
		EnginePlayer.PrefabBuilders[typeof(WinBattlePopup).Name] = pPrefab =>
		{
			WinBattlePopup pPopup = pPrefab.AddComponent<WinBattlePopup>();
			EnginePlayer.FillPlaceholderFields(pPopup, EnginePlayer.PLACEHOLDER_LEVELS);
			((Transform)GetField(pPopup, "m_tButtons")).gameObject.AddComponent<UIContainer>();
		};

		// The management menu's reports button is a button: the unread messages' badge goes on it;
		// the attack and quests buttons are buttons (the tutorials' arrows point at them); each
		// sends the menu's handler (the quests button opens the achievements). The
		// building options bar holds a labelled button per option, named as ScanOptionButton finds
		// it, that sends the menu's handler of that option.
		EnginePlayer.PrefabBuilders[typeof(ManagementMenu).Name] = pPrefab =>
		{
			ManagementMenu pMenu = pPrefab.AddComponent<ManagementMenu>();
			EnginePlayer.FillPlaceholderFields(pMenu, EnginePlayer.PLACEHOLDER_LEVELS);
			foreach (KeyValuePair<GameObject, string> pDialog in new Dictionary<GameObject, string> { { pMenu.GetDialogReports(), "OnClickReport" }, { pMenu.GetDialogAttack(), "OnClickAttack" }, { pMenu.GetDialogQuests(), "OnClickAchievement" } })
			{
				UIButton pButton = pDialog.Key.AddComponent<UIButton>();
				pButton.scriptWithMethodToInvoke = pMenu;
				pButton.methodToInvoke = pDialog.Value;
			}
			GameObject pOptions = ((Transform)GetField(pMenu, "m_tBuildingOptions")).gameObject;
			foreach (ManagementMenu.BUILDING_OPTION eOption in System.Enum.GetValues(typeof(ManagementMenu.BUILDING_OPTION)))
			{
				UIButton pButton = EnginePlayer.AddPrefabChild(pOptions, eOption + " Button").AddComponent<UIButton>();
				pButton.scriptWithMethodToInvoke = pMenu;
				pButton.methodToInvoke = "OnClick" + (eOption.ToString().StartsWith("Collect") ? "Collect" : eOption.ToString().Replace("BoostUp", "Boost"));
				pButton.spriteText = EnginePlayer.AddPrefabChild(pButton.gameObject, "Label").AddComponent<SpriteText>();
			}
		};

		PowerUpPrefab();

		// The units' health bars' pool, by the name DorvenexPools finds it with.
		EnginePlayer.PrefabBuilders["HealthBarPool"] = pPrefab =>
		{
			SpawnPool pPool = pPrefab.AddComponent<SpawnPool>();
			pPool.m_PoolName = "HealthBarPool";
			PopupPoolPrefab<HealthBarView>(pPool);
		};
		// The tutorials' arrows' pool, which TutorialPopup makes from its prefab.
		EnginePlayer.PrefabBuilders["TutorialArrowPool"] = pPrefab => PopupPoolPrefab<TutorialArrow>(pPrefab.AddComponent<SpawnPool>());
		BattlePrefabs();
		IronLadyPrefabs();
		SticksPrefabs();
		TeslaPrefabs();
		StanceChangerPrefabs();
	}

	/// <summary>
	/// The heroes' skill clips (the skills' animation names) and the AnimationEvents method each
	/// one's strike calls.
	/// </summary>
	private static readonly Dictionary<string, string> HERO_SKILL_CLIPS = new Dictionary<string, string>
	{
		{ "Skill_GroundShake", "OnGroundShake" },
		{ "Skill_GrenadeLauncher", "OnThrowGrenade" },
		{ "Skill_ElectricCurrent", "OnElectricCurrent" },
		{ "Skill_StunAttack", "OnTeslaShot" },
		{ "Skill_Holding", "OnHolding" },
		{ "Skill_CallToWar", "OnCallToWar" },
		{ "Skill_BlastWave", "OnAnimationBlastWave" },
		{ "Skill_SpecialMove1", "OnSpecialMove" },
	};

	/// <summary>
	/// A hero's model on the level-up popup ("LevelUp_" + hero): the clips the popup plays on it, its
	/// idle and its level up, a second each.
	/// </summary>
	private static void HeroLevelUpModel(GameObject pPrefab)
	{
		Animation pAnimation = pPrefab.AddComponent<Animation>();
		foreach (string sClip in new string[] { "Idle", "LevelUp" })
			pAnimation.AddClip(new AnimationClip { name = sClip, length = 1f }, sClip);
	}

	/// <summary>
	/// A battle unit's prefab: the unit's class (set to its type; the base's defender minion as a
	/// defender) with the A* seeker it walks with, its body, its selection collider and its model's
	/// mesh, its target seeker, its attack part (a troop's melee or ranged attack, the ranged one with
	/// its shoot point and bullet; a hero's animation events) and its animations. The animation clips
	/// last a second (a hit reaction a third), and each attack clip strikes halfway, the event its
	/// attack part takes.
	/// </summary>
	private static void UnitPrefab(string sName, System.Type unitType, EnemyType eType)
	{
		EnginePlayer.PrefabBuilders[sName] = pPrefab =>
		{
			BaseEnemy pUnit = (BaseEnemy)pPrefab.AddComponent(unitType);
			EnginePlayer.FillPlaceholderFields(pUnit, 0);
			pUnit.m_EnemyType = eType;
			pUnit.m_IsDefender = eType == EnemyType.ENEMY_DEFENDER_MINION;
			pUnit.m_KillWhenHasNoLife = true;
			// The unit's own object is its model, which turns to where it goes and what it strikes.
			pUnit.m_unityModel = pPrefab.transform;
			// The point its strikes leave from (a fire beetle's flame burns there).
			pUnit.m_attackPosition = EnginePlayer.AddPrefabChild(pPrefab, "AttackPosition").transform;
			if (pUnit is Phantom)
				((Phantom)pUnit).m_ShootPosition = pUnit.m_attackPosition;
			pUnit.m_pSeeker = pPrefab.AddComponent<Seeker>();
			pUnit.m_pRigid = pPrefab.AddComponent<Rigidbody>();
			SetField(pUnit, "m_pCollider", pPrefab.AddComponent<CapsuleCollider>());
			// The sphere a finger's tap or drag finds the unit by, on the selection layer.
			GameObject pSelection = EnginePlayer.AddPrefabChild(pPrefab, "SelectionCollider");
			pSelection.layer = LayerMask.NameToLayer("SelectionCollider");
			SphereCollider pSelectionSphere = pSelection.AddComponent<SphereCollider>();
			pSelectionSphere.radius = 4f;
			SetField(pUnit, "m_pSelectionCollider", pSelectionSphere);
			SetField(pUnit, "m_pAnimationTrailControl", pPrefab.AddComponent<AnimationTrailControl>());
			TargetSeeker pSeeker = pPrefab.AddComponent<TargetSeeker>();
			pSeeker.m_pOwner = pUnit;
			pUnit.m_TargetSeeker = pSeeker;

			AnimationEvent pStrike = new AnimationEvent { time = 0.5f, intParameter = 1 };
			if (pUnit is BaseHero)
			{
				pPrefab.AddComponent<AnimationEvents>();
				pStrike.functionName = "OnAnimAttack";
			}
			else
			{
				BaseAttack pAttack = pUnit.m_IsRanged || unitType == typeof(BaseRangeEnemy) ? (BaseAttack)pPrefab.AddComponent<RangeAttackComponent>() : pPrefab.AddComponent<MeleeAttackComponent>();
				if (pAttack is RangeAttackComponent pRange)
				{
					pRange.m_BulletParticlePrefab = "TroopBullet";
					SetField(pRange, "m_shootPositions", new Transform[] { EnginePlayer.AddPrefabChild(pPrefab, "ShootPosition").transform });
				}
				EnginePlayer.FillPlaceholderFields(pAttack, 0);
				pUnit.m_AttackComponent = pAttack;
				pStrike.functionName = "OnAnimationAttack";
			}
			// Its body's mesh (what shows the unit: its skills need it shown).
			EnginePlayer.AddPrefabChild(pPrefab, "Model").AddComponent<SkinnedMeshRenderer>();
			Animation pAnimation = pPrefab.AddComponent<Animation>();
			foreach (string sClip in new string[] { "Idle", "Idle2", "Run", "Waiting", "Stunned", "Dying", "Jump", "Taunt", "Work" })
				pAnimation.AddClip(new AnimationClip { name = sClip, length = 1f }, sClip);
			pAnimation.AddClip(new AnimationClip { name = "TakeDamage", length = 1f / 3f }, "TakeDamage");
			if (pUnit is BaseHero)
			{
				// A hero's skill clips strike halfway too, with the event of the skill.
				foreach (KeyValuePair<string, string> pSkill in HERO_SKILL_CLIPS)
				{
					AnimationClip pSkillClip = new AnimationClip { name = pSkill.Key, length = 1f };
					pSkillClip.AddEvent(new AnimationEvent { time = 0.5f, functionName = pSkill.Value, intParameter = 1 });
					pAnimation.AddClip(pSkillClip, pSkill.Key);
				}
				foreach (string sClip in new string[] { "Skill_Fury", "Skill_Charge", "Skill_Holding_Loop", "Skill_Holding_Deactivation" })
					pAnimation.AddClip(new AnimationClip { name = sClip, length = 1f }, sClip);
			}
			for (int i = 1; i <= 3; i++)
			{
				AnimationClip pAttackClip = new AnimationClip { name = "Attack0" + i, length = 1f };
				pAttackClip.AddEvent(pStrike);
				pAnimation.AddClip(pAttackClip, pAttackClip.name);
			}
		};
	}

	/// <summary>
	/// Called by the engine stand-in after a level load ended the old level's objects (and by the
	/// host for the first scene).
	/// </summary>
	public static void BuildLevel(string sLevel)
	{
		switch (sLevel)
		{
			case "Loadmap":
				BuildCommon(false);
				BuildLoadmap();
				break;
			case "Restart":
				// The restarter clears the game in this scene, then loads the first scene; the
				// loading screen it shows meanwhile needs the scene's UI camera, or the main camera
				// when the UI manager in use was made on the fly (a popup closed by the old scene's
				// end asks for it after the old scene's UI manager is gone).
				BuildCommon(false);
				GameObject pCamera = Root("Main Camera");
				pCamera.tag = "MainCamera";
				pCamera.AddComponent<Camera>();
				break;
			case "Base Management":
				BuildCommon(true);
				BuildWorld(true);
				BuildPopupPrefabs();
				BuildShopPrefabs();
				SocialReportPopupParts();
				EventPopupParts();
				BuildTutorialParts();
				WelcomeScreenParts();
				BasePopupParts();
				break;
			default:
				BuildCommon(false);
				BuildWorld(false);
				break;
		}
		WakeAll();
	}

	/// <summary>
	/// The first scene: the boot, set with the server list, with the SDK objects under it (the boot
	/// keeps its object across loads, and the game finds each SDK once and keeps it); the web service
	/// setup; the chat manager (the game finds it by name and keeps it across loads); the restarter.
	/// </summary>
	private static void BuildLoadmap()
	{
		GameObject pBoot = Root("MapLoadScript");
		pBoot.AddComponent<MapLoadScript>().m_vServerList = ServerList;
		GameObject pAds = Child(pBoot, "RenrenorAdSystem");
		pAds.AddComponent<Solmevio.AdSystem.RenrenorAdSystem>();
		// The ad networks the ad system collects from its children: Fyber (rewarded videos and
		// interstitials) and AdMob (interstitials).
		Child(pAds, "RenrenorFyber").AddComponent<RenrenorFyber>();
		Child(pAds, "TalmeBex").AddComponent<TalmeBex>();
		Child(pBoot, "RenrenorFacebook").AddComponent<RenrenorFacebook>();
		GameObject pAnalytics = Child(pBoot, "RenrenorAnalyticsManager");
		pAnalytics.AddComponent<RenrenorAnalyticsManager>();
		Child(pAnalytics, "RenrenorFlurry").AddComponent<RenrenorFlurry>();
		GameObject pStore = Child(pBoot, "QuabeBexManager");
		pStore.AddComponent<QuabeBex.QuabeBexManager>();
		Child(pStore, "RenrenorGoogleIAB").AddComponent<QuabeBex.RenrenorGoogleIAB>();

		Root("GameWebServiceSetup").AddComponent<GameWebServiceSetup>();
		Root("Chat Manager").AddComponent<InGameChat>();
		Root("GameRestarter").AddComponent<GameRestarter>();
		BuildAchievementUnlockManager();
	}

	/// <summary>
	/// A level with a world (the base, a battle): the game world with the camera's target under it
	/// (the input receiver GameWorld looks for among its children: the base's one in management, the
	/// camera's in a battle), the camera rig that follows that target with the world camera under it,
	/// the terrain, the pathfinding grid, the workers' spawn point, the world texts' pool and the
	/// range rings' pool.
	/// </summary>
	private static void BuildWorld(bool bManagement)
	{
		GameObject pWorld = Root("GameWorld");
		GameWorld pGameWorld = pWorld.AddComponent<GameWorld>();
		if (!bManagement)
		{
			// A battle's world makes its HUD from the popup prefab it names (see the prefab's
			// builder above).
			pGameWorld.m_GUIName = typeof(BattleHudController).Name;
		}
		GameObject pTarget = Child(pWorld, "CameraTarget");
		BaseInputReceiver pReceiver = bManagement ? (BaseInputReceiver)pTarget.AddComponent<ManagementInputReceiver>() : pTarget.AddComponent<CameraInputReceiver>();

		GameObject pRig = Root("CameraRig");
		BaseCamera pCamera = bManagement ? pRig.AddComponent<BaseCamera>() : pRig.AddComponent<PlayerCamera>();
		pCamera.m_TargetToFollow = pTarget.transform;
		pCamera.m_bFollowTarget = true;
		pCamera.m_initializeOnStart = true;
		// The zoom range and heights the scene's camera is set with: zoom from -220 out to -400,
		// which sets the camera 190 to 480 units high over its target, 200 and back at the start.
		pCamera.m_fMaxZoomIn = 100f;
		pCamera.m_fMaxZoomOut = 400f;
		pCamera.m_fZoomXTimes = -220f;
		pCamera.m_zoomTarget = -220f;
		pCamera.m_fMaxCameraHeight = 800f;
		pCamera.m_fMinCameraHeight = 50f;
		pReceiver.m_camera = pCamera;
		GameObject pMain = Child(pRig, "Main Camera");
		pMain.tag = "MainCamera";
		pMain.AddComponent<Camera>();
		pMain.transform.localPosition = new Vector3(0f, 200f, -200f);
		pMain.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);

		// The ground the camera and the taps cast their rays on, wider than the base's area
		// (BuildingsTileManager: ±100, where ClampTerrain brings a point of it) as far as the
		// zoomed out camera sees.
		GameObject pTerrain = Root("Terrain");
		pTerrain.layer = LayerMask.NameToLayer("Terrain");
		BoxCollider pGround = pTerrain.AddComponent<BoxCollider>();
		pGround.center = new Vector3(0f, -0.5f, 0f);
		pGround.size = new Vector3(2000f, 1f, 2000f);

		Root("AstarPath").AddComponent<AstarPath>();
		Root("SpawnPoint");
		// The texts that rise over the world's units (GameTextInfo).
		ScenePool("TextInfoPool", (GameObject)Resources.Load("Prefabs/GameTextInfo", typeof(GameObject)));
		// The ring that shows the selected building's range, or in a battle a skill's reach.
		ScenePool("TemporaryAreaViewPool", (GameObject)Resources.Load("Prefabs/TemporaryAreaView", typeof(GameObject)));
		BuildBuildingPools();
		// The workers' prefab carries the worker's class, the body it moves and its model's
		// animations (the game makes its pool).
		EnginePlayer.PrefabScripts[ResourceDefs.GetEnemyPrefabPath(EnemyType.ENEMY_WORKER)] = typeof(Worker);
		GameObject pWorker = ResourceDefs.GetEnemyPrefab(EnemyType.ENEMY_WORKER);
		if (pWorker.GetComponent<Rigidbody>() == null)
		{
			pWorker.AddComponent<Rigidbody>().isKinematic = true;
			pWorker.AddComponent<Animation>();
		}
		if (!bManagement)
			BuildBattle();
	}

	/// <summary>
	/// The ground's layer, the one a tap must hit for TroopsManager to drop a troop there.
	/// </summary>
	public const int GROUND_LAYER = 17;

	/// <summary>
	/// A battle's own objects: the drop ground (the terrain and the drop area around it, 250 units
	/// across, BuildingsTileManager's limits) on the layer a drop hits; the pools the battle spawns
	/// from by name; the units' pools; the troops manager that drops the player's troops and hero
	/// where the ground is tapped, with the selection aura and a drag's markers under it.
	/// </summary>
	private static void BuildBattle()
	{
		GameObject pGround = Root("DropGround");
		pGround.layer = GROUND_LAYER;
		pGround.AddComponent<BoxCollider>().size = new Vector3(250f, 0f, 250f);

		// The pools the battle spawns from by name: the effects of a drop, of a move order, of a
		// selection, of a death, of a mine going off and of the queen's shot striking.
		GameObject pPools = Root("BattlePools");
		foreach (string sPool in new string[] { "SpawnHeroPool", "SpawnTroopPool", "DestinyHUDPool", "TargetHUDPool", "SelectedEffectPool", "DeathParticlePool", "MineExplosionPool", "FX_Anthill_RangeAttackImpactPool" })
			ScenePool(pPools, sPool, typeof(ParticlePoolObject));

		// Tesla's shots, which it finds by their pool's name.
		ScenePool("PhantomBulletPool", ResourceDefs.GetBulletPrefab("PhantomNormalBullet"));

		// The units' pools, made on the scene's start for the army the player brings.
		Root("UnitsInitializer").AddComponent<UnitsInitializer>();

		GameObject pTroops = Root("TroopsManager");
		TroopsManager pManager = pTroops.AddComponent<TroopsManager>();
		Child(pTroops, "SelectionAura").AddComponent<SelectionAura>();
		// The markers of a drag's destination and of its target.
		pManager.m_touchPositionHUD = Child(pTroops, "TouchPositionHUD").AddComponent<AnimateHUDs>();
		pManager.m_touchTargetPositionHUD = Child(pTroops, "TouchTargetPositionHUD").AddComponent<AnimateHUDs>();
	}

	/// <summary>
	/// The class each building's prefab carries, where it is not the class named after the building
	/// (those the game makes its own pool for), as the game's saved bases name them.
	/// </summary>
	private static readonly Dictionary<BUILDING_TYPE, System.Type> BUILDING_CLASSES = new Dictionary<BUILDING_TYPE, System.Type>
	{
		{ BUILDING_TYPE.MainHall, typeof(StoreBuilding) },
		{ BUILDING_TYPE.WarehouseThorium, typeof(StoreBuilding) },
		{ BUILDING_TYPE.WarehouseNano, typeof(StoreBuilding) },
		{ BUILDING_TYPE.ExtractorThorium, typeof(ResourceColletor) },
		{ BUILDING_TYPE.ExtractorNano, typeof(ResourceColletor) },
		{ BUILDING_TYPE.StrongTower, typeof(BaseTower) },
		{ BUILDING_TYPE.SpeedTower, typeof(BaseTower) },
		{ BUILDING_TYPE.SplashTower, typeof(BaseTower) },
		{ BUILDING_TYPE.ChainTower, typeof(BaseTower) },
		{ BUILDING_TYPE.AntiAirTower, typeof(BaseTower) },
		{ BUILDING_TYPE.Barrier, typeof(BaseTower) },
		{ BUILDING_TYPE.GroundTrap, typeof(TrapMine) },
		{ BUILDING_TYPE.SlowTrap, typeof(TrapGlue) },
		{ BUILDING_TYPE.HeroHoldTrap, typeof(TrapCage) },
	};

	/// <summary>
	/// The buildings' pools ("Building[Type]Pool", the name BuildingSettings gives), each with its
	/// building's prefab: an inactive object carrying the building's class (the one above, else the
	/// class BaseBuilding.Create finds by the type's name) and settings, as the game makes the prefab
	/// of the pools it creates itself; as a stored prefab, it has its body (and a tower or a trap its
	/// attack range) and falls when its health runs out.
	/// </summary>
	private static void BuildBuildingPools()
	{
		GameObject pPools = Root("BuildingPools");
		foreach (BUILDING_TYPE eType in System.Enum.GetValues(typeof(BUILDING_TYPE)))
		{
			System.Type buildingType;
			if (!BUILDING_CLASSES.TryGetValue(eType, out buildingType))
				buildingType = typeof(BaseBuilding).Assembly.GetType(eType.ToString()) ?? typeof(BaseBuilding).Assembly.GetType(eType.ToString() + "Building");
			if (buildingType == null || !buildingType.IsSubclassOf(typeof(BaseBuilding)))
				continue;
			string sPoolName = new BuildingSettings(eType, 0).GetPoolName();
			if (pPools.transform.Find(sPoolName) != null)
				continue;
			GameObject pPrefab = Child(pPools, sPoolName + "Prefab");
			pPrefab.SetActive(false);
			BaseBuilding pBuilding = (BaseBuilding)pPrefab.AddComponent(buildingType);
			// A tower's or a trap's reach: the attack range aura under it.
			if (pBuilding is BaseTower || pBuilding is BaseTrap)
				Child(pPrefab, "AttackRange").AddComponent<AttackRange>();
			pBuilding.m_pBuildingSettings = new BuildingSettings(eType, 0);
			pBuilding.m_KillWhenHasNoLife = true;
			// Its body: the box CreateColliders gives it (2.5 units a tile on each side) and a
			// kinematic rigidbody; a trap has none, its trigger instead (the glue adds its own).
			float fHalf = 2.5f * pBuilding.m_pBuildingSettings.GetTileSize();
			if (pBuilding is BaseTrap)
			{
				if (!(pBuilding is TrapGlue))
					TrapTrigger(pPrefab, eType);
			}
			else
			{
				BoxCollider pBody = pPrefab.AddComponent<BoxCollider>();
				pBody.size = new Vector3(fHalf * 2f, fHalf * 2f, fHalf * 2f);
				pBody.center = new Vector3(0f, fHalf, 0f);
				pPrefab.AddComponent<Rigidbody>().isKinematic = true;
			}
			SetPoolPrefab(Child(pPools, sPoolName).AddComponent<SpawnPool>(), sPoolName, pPrefab);
		}
	}

	/// <summary>
	/// The shop popup's prefab holds its list items' prefabs in its pools, as the item prefabs are
	/// made: a container (ShoppingItemViewContainer) of one item view, or of two for the bank's
	/// double view; the discount tag (a sprite with text) and the new tag. Like the buildings'
	/// prefabs, they are inactive objects of the level. Its list has its collider.
	/// </summary>
	private static void BuildShopPrefabs()
	{
		GameObject pPrefabs = new GameObject("ShopItemPrefabs");
		pPrefabs.SetActive(false);
		ShoppingPopup pShop = Resources.Load(UIPopupManager.GetPopupsDir() + typeof(ShoppingPopup).Name, typeof(ShoppingPopup)) as ShoppingPopup;
		SetField(GetField(pShop, "m_pSingleItemViewPool"), "m_Prefab", ShopItemContainer(pPrefabs, 1));
		SetField(GetField(pShop, "m_pSingleItemBigViewPool"), "m_Prefab", ShopItemContainer(pPrefabs, 1));
		SetField(GetField(pShop, "m_pDoubleItemViewPool"), "m_Prefab", ShopItemContainer(pPrefabs, 2));
		GameObject pDiscountTag = Child(pPrefabs, "DiscountTag");
		pDiscountTag.AddComponent<UISimpleSprite>();
		SetField(GetField(pShop, "m_pDiscountTagPool"), "m_Prefab", pDiscountTag);
		SetField(GetField(pShop, "m_pNewTagPool"), "m_Prefab", Child(pPrefabs, "NewTag"));
		// The shop's list takes its taps and drags on its collider.
		UIScrollList pList = (UIScrollList)typeof(ShoppingPopup).GetField("m_listShoppingItems", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pShop);
		if (pList.collider == null)
			pList.gameObject.AddComponent<BoxCollider>();
	}

	private static GameObject ShopItemContainer(GameObject pParent, int iViews)
	{
		GameObject pPrefab = Child(pParent, typeof(ShoppingItemViewContainer).Name + iViews);
		ShoppingItemViewContainer pContainer = pPrefab.AddComponent<ShoppingItemViewContainer>();
		GameObject pView = Resources.Load("Prefabs/Shopping/" + typeof(ShoppingItemView).Name, typeof(GameObject)) as GameObject;
		ShoppingItemView[] vViews = new ShoppingItemView[iViews];
		for (int i = 0; i < iViews; i++)
		{
			vViews[i] = Copy(pPrefab, pView).GetComponent<ShoppingItemView>();
			// The view's buy button is a prefab of its own, its labels set in it.
			Object.DestroyImmediate(vViews[i].transform.Find("m_btnBuyButton").gameObject);
			ShoppingBuyButton pBuy = Copy(vViews[i].gameObject, Resources.Load("Prefabs/Shopping/" + typeof(ShoppingBuyButton).Name, typeof(GameObject)) as GameObject).GetComponent<ShoppingBuyButton>();
			pBuy.scriptWithMethodToInvoke = vViews[i];
			pBuy.methodToInvoke = "OnClickBuy";
			SetField(vViews[i], "m_btnBuyButton", pBuy);
		}
		SetField(pContainer, "m_vShoppingItemView", vViews);
		return pPrefab;
	}

	/// <summary>
	/// A copy of a prefab under pParent, made asleep as the objects of a prefab are.
	/// </summary>
	private static GameObject Copy(GameObject pParent, GameObject pPrefab)
	{
		pPrefab.SetActive(false);
		GameObject pCopy = (GameObject)Object.Instantiate(pPrefab);
		pPrefab.SetActive(true);
		pCopy.name = pPrefab.name;
		pCopy.transform.parent = pParent.transform;
		pCopy.SetActive(true);
		return pCopy;
	}


	/// <summary>
	/// What every scene holds: the UI camera that EZ GUI's UIManager casts its rays from (found by
	/// name as "GUI Camera"), the panel manager under it that popups and panels are put in, the
	/// sound registry and the info texts' pool.
	/// The management scene's panel manager is the game's DorvenexPanelManager with the two base
	/// menus it brings in by index.
	/// </summary>
	private static void BuildCommon(bool bManagement)
	{
		GameObject pGui = Root("GUI Camera");
		Camera pGuiCamera = pGui.AddComponent<Camera>();
		pGuiCamera.orthographic = true;
		UIManager pUi = pGui.AddComponent<UIManager>();
		EZCameraSettings pSettings = new EZCameraSettings();
		pSettings.camera = pGuiCamera;
		pUi.uiCameras = new EZCameraSettings[] { pSettings };
		pUi.rayCamera = pGuiCamera;

		GameObject pPanels = Child(pGui, "PanelManager");
		if (bManagement)
		{
			DorvenexPanelManager pManager = pPanels.AddComponent<DorvenexPanelManager>();
			SetField(pManager, "m_vPanels", new UIPanelBase[] { Panel<ManagementMenu>(pPanels), Panel<VisitingMenu>(pPanels) });
			ClanPopupParts();
		}
		else
		{
			pPanels.AddComponent<UIPanelManager>();
		}

		BuildAudioList();

		// The info texts shown on top of the screen (GlobalTextInfo).
		ScenePool("GlobalTextInfoPool", ((SpriteText)Resources.Load("Prefabs/GlobalTextInfoText", typeof(SpriteText))).gameObject);
	}

	/// <summary>
	/// A pool of the scene, found by its name (PoolManager), with its prefab.
	/// </summary>
	private static void ScenePool(string sPoolName, GameObject pPrefab)
	{
		SetPoolPrefab(Root(sPoolName).AddComponent<SpawnPool>(), sPoolName, pPrefab);
	}

	/// <summary>
	/// A pool named sPoolName of the prefab, made when first asked for.
	/// </summary>
	private static void SetPoolPrefab(SpawnPool pPool, string sPoolName, GameObject pPrefab)
	{
		pPool.m_PoolName = sPoolName;
		pPool.m_PreloadInstances = false;
		SetField(pPool, "m_Prefab", pPrefab);
	}

	/// <summary>
	/// A pool's prefab: the popups' prefab of the item's class (Prefabs/Popup/, by the class's name).
	/// </summary>
	private static void PopupPoolPrefab<T>(object pPool) where T : Component
	{
		SetField(pPool, "m_Prefab", Resources.Load("Prefabs/Popup/" + typeof(T).Name, typeof(GameObject)));
	}

	/// <summary>
	/// The reports popup's prefab holds the pools of its attacks' and visits' rows.
	/// </summary>
	private static void SocialReportPopupParts()
	{
		SocialReportPopup pPopup = UIPopupManager.GetPopupPrefab(typeof(SocialReportPopup)).GetComponent<SocialReportPopup>();
		PrefabPool<ManagedSpawnPool, ReportAttackItem>(pPopup, "m_pReportAttackPool", "ReportAttackPool");
		PrefabPool<ManagedSpawnPool, ReportSocialItem>(pPopup, "m_pReportVisitPool", "ReportVisitPool");
	}

	/// <summary>
	/// The clan menu's prefab holds its tabs (Clan, Bank, War and War scores, in that order), its
	/// war tutorial's the first three; the clan menu's prefab holds its management
	/// screen's join types (anyone, by request, closed) and the pool of its members list; the clan
	/// icons' prefabs (HD and SD) carry the icon's script, the bank's and war's tabs theirs; the
	/// war's league search has its rows' prefabs. The scene holds the chat views' pools.
	/// </summary>
	private static void ClanPopupParts()
	{
		EnginePlayer.PrefabScripts["ClanIconHD"] = typeof(ClanIcon);
		EnginePlayer.PrefabScripts["ClanIconSD"] = typeof(ClanIcon);
		EnginePlayer.PrefabScripts["ClanBankTab"] = typeof(ClanBank);
		EnginePlayer.PrefabScripts["ClanWarTab"] = typeof(ClanWarScreen);
		ClanMenuPopup pClanMenu = UIPopupManager.GetPopupPrefab(typeof(ClanMenuPopup)).GetComponent<ClanMenuPopup>();
		PrefabParts<UITiledSprite>(pClanMenu, "m_Tabs", 4);
		PrefabParts<UITiledSprite>(UIPopupManager.GetPopupPrefab(typeof(ClanTutorialScreen)).GetComponent<ClanTutorialScreen>(), "m_Tabs", 3);
		PrefabParts<ClanCheckBoxItem>((ClanManagement)GetField(pClanMenu, "m_ClanManagement"), "m_CheckItems", 3);
		YourClanScreen pYourClan = (YourClanScreen)GetField(pClanMenu, "m_YourClan");
		if (PrefabPool<ManagedSpawnPool, MemberInfoItem>(pYourClan, "m_pMemberItemPool", "MemberInfoPool"))
			SetField(pYourClan, "m_ClanMemberItem", ((SpawnPool)GetField(pYourClan, "m_pMemberItemPool")).GetPrefab());
		PrefabPool<SpawnPool, ClanSearchInfoItem>(UIPopupManager.GetPopupPrefab(typeof(ClanJoinListPopup)).GetComponent<ClanJoinListPopup>(), "m_pClanItemPool", "ClanSearchInfoItemPool");
		ClanWarLeagueSearch pWarSearch = ((GameObject)Resources.Load("Prefabs/Popup/" + typeof(ClanWarLeagueSearch).Name, typeof(GameObject))).GetComponent<ClanWarLeagueSearch>();
		SetField(pWarSearch, "m_pClanWarLeagueItem", Part<ClanWarLeagueSearchItem>(null, "ClanWarLeagueSearchItem").gameObject);
		SetField(pWarSearch, "m_pClanTopBadgeItem", Part<ClanWarLeagueTopBadgeItem>(null, "ClanWarLeagueSearch/TopBadge").gameObject);
		InboxParts();
		LeaderboardParts();
		SocialParts();
		ScenePool("ChatItemViewPool", Part<ChatItemView>(null, "ChatItemView").gameObject);
		ScenePool("ClanChatItemViewPool", Part<ClanChatItemView>(null, "ClanChatItemView").gameObject);
	}

	/// <summary>
	/// The social report popup's inbox: its screens work for the popup's inbox manager, the list
	/// of messages is the popup's list; the pools of message, receiver and player rows.
	/// </summary>
	private static void InboxParts()
	{
		SocialReportPopup pReport = UIPopupManager.GetPopupPrefab(typeof(SocialReportPopup)).GetComponent<SocialReportPopup>();
		InboxManager pInbox = (InboxManager)GetField(pReport, "m_pInboxTab");
		foreach (string sScreen in new string[] { "m_pInboxMain", "m_pInboxReader", "m_pInboxCompose", "m_pInboxSearch" })
			Wire(GetField(pInbox, sScreen), "m_pInboxManager", pInbox);
		InboxMain pMain = (InboxMain)GetField(pInbox, "m_pInboxMain");
		Wire(pMain, "m_pScrollList", (Component)GetField(pReport, "m_pScrollList"));
		PrefabPool<SpawnPool, InboxMessageItem>(pMain, "m_pInboxLogPool", "InboxLogPool");
		PrefabPool<SpawnPool, InboxReceiverItem>((Component)GetField(pInbox, "m_pInboxCompose"), "m_pInboxReceiverItemPool", "InboxReceiverItemPool");
		PrefabPool<SpawnPool, InboxPlayerItem>((Component)GetField(pInbox, "m_pInboxSearch"), "m_pInboxPlayerItemPool", "InboxPlayerItemPool");
	}

	/// <summary>
	/// A blank prefab of the part's class (at its own path under Prefabs/Parts/), put under the
	/// script's object when pOwner is given.
	/// </summary>
	private static T Part<T>(Component pOwner, string sPath) where T : Component
	{
		GameObject pPart = (GameObject)Resources.Load("Prefabs/Parts/" + sPath + "/" + typeof(T).Name, typeof(GameObject));
		if (pOwner != null)
			pPart.transform.parent = pOwner.transform;
		return pPart.GetComponent<T>();
	}

	/// <summary>
	/// The leaderboards' prefab holds its four tabs (tournament, clans, players, friends) and the
	/// pools of their rows; the tournament shows its three winners.
	/// </summary>
	private static void LeaderboardParts()
	{
		LeaderboardPopup pBoard = UIPopupManager.GetPopupPrefab(typeof(LeaderboardPopup)).GetComponent<LeaderboardPopup>();
		PrefabParts<UITiledSprite>(pBoard, "m_Tabs", 4);
		PrefabPool<SpawnPool, TopPlayersListItem>((Component)GetField(pBoard, "m_TopPlayers"), "m_ItensPool", "TopPlayersItemPool");
		PrefabPool<SpawnPool, TopPlayersListItem>((Component)GetField(pBoard, "m_TopFriends"), "m_ItensPool", "TopFriendsItemPool");
		Component pClans = (Component)GetField(pBoard, "m_TopClans");
		PrefabPool<SpawnPool, TopClansItem>(pClans, "m_pTopClansItemPool", "TopClansItemPool");
		PrefabPool<SpawnPool, ClanWarLeagueTopBadgeItem>(pClans, "m_pTopClansBadgeItemPool", "TopClansBadgeItemPool");
		PrefabPool<SpawnPool, TopClansLeagueIconItem>(pClans, "m_pTopClansLeagueIconItemPool", "TopClansLeagueIconItemPool");
		Component pTournament = (Component)GetField(pBoard, "m_pTournamentScreen");
		PrefabPool<SpawnPool, TopClansLeagueIconItem>(pTournament, "m_pTopClansLeagueIconItemPool", "TournamentLeagueIconItemPool");
		PrefabParts<TournamentWinnerItem>(pTournament, "m_vWinners", 3);
	}

	/// <summary>
	/// Points a prefab script's reference at the object of the prefab it stands for; the blank
	/// child the placeholder made for it is left inactive, out of the way.
	/// </summary>
	private static void Wire(object pOwner, string sField, Component pTarget)
	{
		Component pBlank = GetField(pOwner, sField) as Component;
		if (pBlank != null && pBlank != pTarget)
			pBlank.gameObject.SetActive(false);
		SetField(pOwner, sField, pTarget);
	}

	/// <summary>
	/// Sets an array field of a prefab's script to iCount parts under the script's object (the same
	/// prefabs at each build); the blank parts the placeholder held there are left inactive, out of
	/// the way.
	/// </summary>
	private static void PrefabParts<T>(Component pOwner, string sField, int iCount) where T : Component
	{
		T[] vParts = new T[iCount];
		for (int i = 0; i < iCount; i++)
			vParts[i] = Part<T>(pOwner, pOwner.GetType().Name + "/" + sField + i);
		foreach (Component pBlank in (System.Array)GetField(pOwner, sField))
			if (pBlank != null && System.Array.IndexOf(vParts, pBlank) < 0)
				pBlank.gameObject.SetActive(false);
		SetField(pOwner, sField, vParts);
	}

	/// <summary>
	/// Sets the pool field of a prefab's script, unless its item prefab has the item's class, to a pool
	/// (named sPoolName, under the script's object) of a blank prefab of the item's class. True when
	/// it was set.
	/// </summary>
	private static bool PrefabPool<TPool, TItem>(Component pOwner, string sField, string sPoolName) where TPool : SpawnPool where TItem : Component
	{
		TPool pPool = GetField(pOwner, sField) as TPool;
		if (pPool != null && pPool.GetPrefab() != null && pPool.GetPrefab().GetComponent<TItem>() != null)
			return false;
		pPool = Part<TPool>(pOwner, pOwner.GetType().Name + "/" + sPoolName);
		pPool.m_PoolName = sPoolName;
		SetField(pPool, "m_Prefab", Part<TItem>(null, pOwner.GetType().Name + "/" + sPoolName + "Item").gameObject);
		SetField(pOwner, sField, pPool);
		return true;
	}

	/// <summary>
	/// A menu panel as its prefab holds it: the game's controller (a single instance, found with
	/// GetPanel) and EZ GUI's panel on one object, under the panel manager.
	/// </summary>
	private static UIPanelBase Panel<T>(GameObject pParent) where T : PanelControllerBase
	{
		// Copied inactive, so it wakes with the rest of the level.
		GameObject pPrefab = Resources.Load("Prefabs/Menu/" + typeof(T).Name) as GameObject;
		pPrefab.SetActive(false);
		GameObject pPanel = (GameObject)Object.Instantiate(pPrefab);
		pPrefab.SetActive(true);
		pPanel.name = typeof(T).Name;
		pPanel.transform.parent = pParent.transform;
		pPanel.GetComponent<T>().m_IsSingleton = true;
		UIPanelBase pUiPanel = pPanel.AddComponent<UIPanel>();
		pPanel.SetActive(true);
		return pUiPanel;
	}

	/// <summary>
	/// A pool of the scene, found by its name, whose prefab (an inactive object beside it) carries
	/// the class it spawns.
	/// </summary>
	private static void ScenePool(GameObject pParent, string sName, System.Type itemType)
	{
		GameObject pItem = Child(pParent, sName + "Prefab");
		pItem.SetActive(false);
		EnginePlayer.FillPlaceholderFields(pItem.AddComponent(itemType), 0);
		SetPoolPrefab(Child(pParent, sName).AddComponent<SpawnPool>(), sName, pItem);
	}

	/// <summary>
	/// Children of a prefab, each carrying a T (or, for Transform, its transform).
	/// </summary>
	private static T[] PrefabChildren<T>(GameObject pPrefab, string sName, int iCount) where T : Component
	{
		T[] vChildren = new T[iCount];
		for (int i = 0; i < iCount; i++)
		{
			GameObject pChild = EnginePlayer.AddPrefabChild(pPrefab, sName + i);
			vChildren[i] = typeof(T) == typeof(Transform) ? (T)(Component)pChild.transform : pChild.AddComponent<T>();
		}
		return vChildren;
	}

	private static GameObject Root(string sName)
	{
		GameObject pObject = new GameObject(sName);
		pObject.SetActive(false);
		s_vRoots.Add(pObject);
		return pObject;
	}

	private static GameObject Child(GameObject pParent, string sName)
	{
		GameObject pObject = new GameObject(sName);
		pObject.transform.parent = pParent.transform;
		return pObject;
	}

	private static void SetField(object pTarget, string sField, object pValue)
	{
		FindField(pTarget, sField).SetValue(pTarget, pValue);
	}

	private static object GetField(object pTarget, string sField)
	{
		return FindField(pTarget, sField).GetValue(pTarget);
	}

	private static System.Reflection.FieldInfo FindField(object pTarget, string sField)
	{
		System.Type type = pTarget.GetType();
		System.Reflection.FieldInfo pField = null;
		for (; pField == null && type != null; type = type.BaseType)
			pField = type.GetField(sField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
		return pField;
	}

	/// <summary>
	/// Wakes the level's objects, as a scene load does once every object is read. The store manager's
	/// list of stores is what its Reset (run by the editor when the scene was made) collects.
	/// </summary>
	private static void WakeAll()
	{
		foreach (GameObject pRoot in s_vRoots)
			pRoot.SetActive(true);
		s_vRoots.Clear();
		QuabeBex.QuabeBexManager pStore = Object.FindObjectOfType<QuabeBex.QuabeBexManager>();
		if (pStore != null && pStore.GetStores() == null)
			pStore.Reset();
	}

	/// <summary>
	/// Where the game stands when the host stops: the level, the player, the base's buildings and
	/// the management menu.
	/// </summary>
	public static void PrintState()
	{
		System.Console.WriteLine("Host: level [" + Application.loadedLevelName + "] player [" + Player.GetInstance().GetData().GetId() + "] tutorial [" + Player.GetInstance().GetData().TutoData + "]");
		if (!BuildingsInfoManager.HasInstance())
			return;
		string sBuildings = string.Empty;
		foreach (BUILDING_TYPE eType in System.Enum.GetValues(typeof(BUILDING_TYPE)))
		{
			EncodedList<BaseBuilding> vList = BuildingsInfoManager.GetInstance().GetBuildingList(eType);
			if (vList == null)
				continue;
			foreach (BaseBuilding pBuilding in vList)
				if (pBuilding != null)
					sBuildings += " " + eType + "(" + pBuilding.GetLevel() + ")";
		}
		System.Console.WriteLine("Host: buildings:" + sBuildings);
		ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		System.Console.WriteLine("Host: ManagementMenu " + (pMenu != null && pMenu.IsOpen() ? "shown" : "not shown"));
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scenes are not written: these build, with the game's own classes, the objects each level's scene
/// would hold and that the code looks for there rather than creating them itself. As a scene load
/// does, every object is set up first and wakes (Awake, OnEnable) once the whole level is built.
/// </summary>
public static class Scenes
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
	/// parts it works with.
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
			UnitPrefab(ResourceDefs.GetHeroPrefabName(pHero.Key, 0), pHero.Value);
		foreach (EnemyType eTroop in new EnemyType[] { EnemyType.ENEMY_BEETLE, EnemyType.ENEMY_SPIDER, EnemyType.ENEMY_TICK, EnemyType.ENEMY_TATU_BALL, EnemyType.ENEMY_THIEF, EnemyType.ENEMY_SCARAB, EnemyType.ENEMY_CAOLAN, EnemyType.ENEMY_TANKER })
			UnitPrefab(ResourceDefs.GetEnemyPrefabPath(eTroop), typeof(BaseEnemy));
		foreach (EnemyType eTroop in new EnemyType[] { EnemyType.ENEMY_MOSQUITO, EnemyType.ENEMY_FIRE_BEETLE, EnemyType.ENEMY_BINITH, EnemyType.ENEMY_BIRD, EnemyType.ENEMY_HEALER })
			UnitPrefab(ResourceDefs.GetEnemyPrefabPath(eTroop), typeof(BaseRangeEnemy));
		UnitPrefab(ResourceDefs.GetEnemyPrefabPath(EnemyType.ENEMY_MANTIS), typeof(PrayingMantis));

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

		// The find-match popup's lists spawn their rows from their pools: the enemies' and the
		// missions' rows; the mission selection is a sprite.
		EnginePlayer.PrefabBuilders[typeof(FindMatchPopup).Name] = pPrefab =>
		{
			FindMatchPopup pPopup = pPrefab.AddComponent<FindMatchPopup>();
			EnginePlayer.FillPlaceholderFields(pPopup, EnginePlayer.PLACEHOLDER_LEVELS);
			SetField(GetField(pPopup, "m_poolEnemy"), "m_Prefab", Resources.Load("Prefabs/Popup/" + typeof(FindMatchEnemyViewItem).Name, typeof(GameObject)));
			SetField(GetField(pPopup, "m_pMissionViewItemPool"), "m_Prefab", Resources.Load("Prefabs/Popup/" + typeof(FindMatchMissionViewItem).Name, typeof(GameObject)));
			((Transform)GetField(pPopup, "m_tMissionSelection")).gameObject.AddComponent<SimpleSprite>();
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
		// battle hides); the hero's skills have their slots; the damage medals (copper, silver,
		// gold) each have an effect and a trail.
		EnginePlayer.PrefabBuilders[typeof(BattleHudController).Name] = pHud =>
		{
			BattleHudController pController = pHud.AddComponent<BattleHudController>();
			EnginePlayer.FillPlaceholderFields(pController, EnginePlayer.PLACEHOLDER_LEVELS);
			pController.m_IsSingleton = true;
			SetField(GetField(pController.GetBattleTroopSelectionHelper(), "m_poolTroopItems"), "m_Prefab", Resources.Load("Prefabs/Popup/" + typeof(TroopsItemData).Name, typeof(GameObject)));
			Component pNext = (Component)GetField(pController, "m_btnGoToNext");
			pNext.transform.parent = EnginePlayer.AddPrefabChild(pHud, "GoToNextGroup").transform;
			SetField(pController, "m_vSkillPositions", PrefabChildren<Transform>(pHud, "SkillPosition", 4));
			Component pMedals = (Component)GetField(pController, "m_pEnemyBaseDmg");
			SetField(pMedals, "m_pMedalFX", PrefabChildren<ParticleSystem>(pMedals.gameObject, "MedalFX", 3));
			SetField(pMedals, "m_vMedalTrailFX", PrefabChildren<ParticleSystem>(pMedals.gameObject, "MedalTrailFX", 3));
		};

		// The victory popup's row of buttons is laid out by its container.
		EnginePlayer.PrefabBuilders[typeof(WinBattlePopup).Name] = pPrefab =>
		{
			WinBattlePopup pPopup = pPrefab.AddComponent<WinBattlePopup>();
			EnginePlayer.FillPlaceholderFields(pPopup, EnginePlayer.PLACEHOLDER_LEVELS);
			((Transform)GetField(pPopup, "m_tButtons")).gameObject.AddComponent<UIContainer>();
		};

		// The units' health bars' pool, by the name DorvenexPools finds it with.
		EnginePlayer.PrefabBuilders["HealthBarPool"] = pPrefab =>
		{
			SpawnPool pPool = pPrefab.AddComponent<SpawnPool>();
			pPool.m_PoolName = "HealthBarPool";
			SetField(pPool, "m_Prefab", Resources.Load("Prefabs/Popup/" + typeof(HealthBarView).Name, typeof(GameObject)));
		};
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
		{ "Skill_Holding", "OnHolding" },
		{ "Skill_CallToWar", "OnCallToWar" },
		{ "Skill_BlastWave", "OnAnimationBlastWave" },
	};

	/// <summary>
	/// A battle unit's prefab: the unit's class with the A* seeker it walks with, its body and its
	/// model's mesh, its target seeker, its attack part (a troop's melee or ranged attack; a hero's
	/// animation events) and its animations. The animation clips last a second (a hit reaction a
	/// third), and each attack clip strikes halfway, the event its attack part takes.
	/// </summary>
	private static void UnitPrefab(string sName, System.Type unitType)
	{
		EnginePlayer.PrefabBuilders[sName] = pPrefab =>
		{
			BaseEnemy pUnit = (BaseEnemy)pPrefab.AddComponent(unitType);
			EnginePlayer.FillPlaceholderFields(pUnit, 0);
			pUnit.m_KillWhenHasNoLife = true;
			pUnit.m_pSeeker = pPrefab.AddComponent<Seeker>();
			pUnit.m_pRigid = pPrefab.AddComponent<Rigidbody>();
			SetField(pUnit, "m_pCollider", pPrefab.AddComponent<CapsuleCollider>());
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
				foreach (string sClip in new string[] { "Skill_Fury", "Skill_Charge", "Skill_StunAttack", "Skill_Holding_Loop", "Skill_Holding_Deactivation" })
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
				// loading screen it shows meanwhile needs the scene's UI camera.
				BuildCommon(false);
				break;
			case "Base Management":
				BuildCommon(true);
				BuildWorld(true);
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
	/// setup; the restarter.
	/// </summary>
	private static void BuildLoadmap()
	{
		GameObject pBoot = Root("MapLoadScript");
		pBoot.AddComponent<MapLoadScript>().m_vServerList = ServerList;
		Child(pBoot, "RenrenorAdSystem").AddComponent<Solmevio.AdSystem.RenrenorAdSystem>();
		Child(pBoot, "RenrenorFacebook").AddComponent<RenrenorFacebook>();
		GameObject pAnalytics = Child(pBoot, "RenrenorAnalyticsManager");
		pAnalytics.AddComponent<RenrenorAnalyticsManager>();
		Child(pAnalytics, "RenrenorFlurry").AddComponent<RenrenorFlurry>();
		GameObject pStore = Child(pBoot, "QuabeBexManager");
		pStore.AddComponent<QuabeBex.QuabeBexManager>();
		Child(pStore, "RenrenorGoogleIAB").AddComponent<QuabeBex.RenrenorGoogleIAB>();

		Root("GameWebServiceSetup").AddComponent<GameWebServiceSetup>();
		Root("GameRestarter").AddComponent<GameRestarter>();
	}

	/// <summary>
	/// A level with a world (the base, a battle): the game world with the camera's target under it
	/// (the input receiver GameWorld looks for among its children: the base's one in management, the
	/// camera's in a battle), the camera rig that follows that target with the world camera under it,
	/// the pathfinding grid and the workers' spawn point.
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

		Root("AstarPath").AddComponent<AstarPath>();
		Root("SpawnPoint");
		BuildBuildingPools();
		if (!bManagement)
			BuildBattle();
	}

	/// <summary>
	/// The ground's layer, the one a tap must hit for TroopsManager to drop a troop there.
	/// </summary>
	public const int GROUND_LAYER = 17;

	/// <summary>
	/// A battle's own objects: the ground (the terrain and the drop area around it, 250 units
	/// across, BuildingsTileManager's limits) on the layer a drop hits; the pools the battle spawns
	/// from by name; the units' pools; the troops manager that drops the player's troops and hero
	/// where the ground is tapped, with the selection aura under it.
	/// </summary>
	private static void BuildBattle()
	{
		GameObject pGround = Root("Terrain");
		pGround.layer = GROUND_LAYER;
		pGround.AddComponent<BoxCollider>().size = new Vector3(250f, 0f, 250f);

		// The pools the battle spawns from by name: the effects of a drop, of a move order, of a
		// selection, of a death and of a mine going off; the floating texts.
		GameObject pPools = Root("BattlePools");
		foreach (string sPool in new string[] { "SpawnHeroPool", "SpawnTroopPool", "DestinyHUDPool", "TargetHUDPool", "SelectedEffectPool", "DeathParticlePool", "MineExplosionPool" })
			ScenePool(pPools, sPool, typeof(ParticlePoolObject));
		ScenePool(pPools, "TextInfoPool", typeof(GameTextInfo));

		// The units' pools, made on the scene's start for the army the player brings.
		Root("UnitsInitializer").AddComponent<UnitsInitializer>();

		GameObject pTroops = Root("TroopsManager");
		pTroops.AddComponent<TroopsManager>();
		Child(pTroops, "SelectionAura").AddComponent<SelectionAura>();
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
			// kinematic rigidbody.
			float fHalf = 2.5f * pBuilding.m_pBuildingSettings.GetTileSize();
			BoxCollider pBody = pPrefab.AddComponent<BoxCollider>();
			pBody.size = new Vector3(fHalf * 2f, fHalf * 2f, fHalf * 2f);
			pBody.center = new Vector3(0f, fHalf, 0f);
			pPrefab.AddComponent<Rigidbody>().isKinematic = true;
			SpawnPool pPool = Child(pPools, sPoolName).AddComponent<SpawnPool>();
			pPool.m_PoolName = sPoolName;
			pPool.m_PreloadInstances = false;
			SetField(pPool, "m_Prefab", pPrefab);
		}
	}

	/// <summary>
	/// What every scene holds: the UI camera that EZ GUI's UIManager casts its rays from (found by
	/// name as "GUI Camera"), the panel manager under it that popups and panels are put in, and the
	/// sound registry (VelsaniaAudioList: its Awake makes it the instance; the code never makes one).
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
		}
		else
		{
			pPanels.AddComponent<UIPanelManager>();
		}

		Root("VelsaniaAudioList").AddComponent<VelsaniaAudioList>();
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
		SpawnPool pPool = Child(pParent, sName).AddComponent<SpawnPool>();
		pPool.m_PoolName = sName;
		pPool.m_PreloadInstances = false;
		SetField(pPool, "m_Prefab", pItem);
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
		System.Type type = pTarget.GetType();
		System.Reflection.FieldInfo pField = null;
		for (; pField == null && type != null; type = type.BaseType)
			pField = type.GetField(sField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
		pField.SetValue(pTarget, pValue);
	}

	private static object GetField(object pTarget, string sField)
	{
		System.Type type = pTarget.GetType();
		System.Reflection.FieldInfo pField = null;
		for (; pField == null && type != null; type = type.BaseType)
			pField = type.GetField(sField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
		return pField.GetValue(pTarget);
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

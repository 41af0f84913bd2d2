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
			// A battle's world makes its HUD from the popup prefab it names; the HUD is a single
			// instance, found with GetPanel.
			pGameWorld.m_GUIName = typeof(BattleHudController).Name;
			GameObject pHud = Resources.Load("Prefabs/Popup/" + pGameWorld.m_GUIName, typeof(GameObject)) as GameObject;
			pHud.GetComponent<BattleHudController>().m_IsSingleton = true;
		}
		GameObject pTarget = Child(pWorld, "CameraTarget");
		BaseInputReceiver pReceiver = bManagement ? (BaseInputReceiver)pTarget.AddComponent<ManagementInputReceiver>() : pTarget.AddComponent<CameraInputReceiver>();

		GameObject pRig = Root("CameraRig");
		BaseCamera pCamera = bManagement ? pRig.AddComponent<BaseCamera>() : pRig.AddComponent<PlayerCamera>();
		pCamera.m_TargetToFollow = pTarget.transform;
		pCamera.m_bFollowTarget = true;
		pCamera.m_initializeOnStart = true;
		pReceiver.m_camera = pCamera;
		GameObject pMain = Child(pRig, "Main Camera");
		pMain.tag = "MainCamera";
		pMain.AddComponent<Camera>();
		pMain.transform.localPosition = new Vector3(0f, 200f, -200f);
		pMain.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);

		Root("AstarPath").AddComponent<AstarPath>();
		Root("SpawnPoint");
		BuildBuildingPools();
		BuildTextPools();
	}

	/// <summary>
	/// The floating texts' pools the game finds by name: "GlobalTextInfoPool" (the screen's messages,
	/// GlobalTextInfo) and "TextInfoPool" (the texts over the world's units, GameTextInfo), each with
	/// its text's prefab.
	/// </summary>
	private static void BuildTextPools()
	{
		GameObject pPools = Root("TextPools");
		TextPool<SpriteText>(pPools, "GlobalTextInfoPool");
		TextPool<GameTextInfo>(pPools, "TextInfoPool");
	}

	private static void TextPool<T>(GameObject pPools, string sPoolName) where T : SpriteText
	{
		GameObject pPrefab = Child(pPools, sPoolName + "Prefab");
		pPrefab.SetActive(false);
		pPrefab.AddComponent<T>();
		SpawnPool pPool = Child(pPools, sPoolName).AddComponent<SpawnPool>();
		pPool.m_PoolName = sPoolName;
		pPool.m_PreloadInstances = false;
		SetField(pPool, "m_Prefab", pPrefab);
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
	};

	/// <summary>
	/// The buildings' pools ("Building[Type]Pool", the name BuildingSettings gives), each with its
	/// building's prefab: an inactive object carrying the building's class and settings, as the game
	/// makes the prefab of the pools it creates itself.
	/// </summary>
	private static void BuildBuildingPools()
	{
		GameObject pPools = Root("BuildingPools");
		foreach (KeyValuePair<BUILDING_TYPE, System.Type> pPair in BUILDING_CLASSES)
		{
			string sPoolName = new BuildingSettings(pPair.Key, 0).GetPoolName();
			GameObject pPrefab = Child(pPools, sPoolName + "Prefab");
			pPrefab.SetActive(false);
			((BaseBuilding)pPrefab.AddComponent(pPair.Value)).m_pBuildingSettings = new BuildingSettings(pPair.Key, 0);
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

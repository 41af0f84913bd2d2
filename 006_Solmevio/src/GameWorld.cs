using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System;
using System.Collections.Generic;
using static CommonDefs;
using Optimization;

public class GameWorld : BaseMonoBehaviour
{
    public bool m_PrepareHero = true;
	public bool m_PrepareDamageEffect = true;
	public bool m_PrepareUnitsManager = true;

    public Transform m_SpawnPoint;
    private GUIMaterialManager m_MatGUI;
    public string m_GUIName;

	private DamageEffectManager m_pDamageEffect;
	public UnitsManager m_pUnitsManager;

    private BaseHero m_pMainHero;
    private List<BaseHero> m_gameHeroes;
    private BaseCamera m_pCamera;
    private BaseController m_pController;
    private BattleHudController m_pCombatHudGUI;
    private BarrierManager m_pBarrierManager;

    private bool m_bInitialized = false;

	protected GameObject m_pMainUI;
    public GameObject m_pGameWorldObj;

    private static GameWorld m_pIntance = null;

    #region Engines
    PowerUpDrop.Engine m_PowerUpDropEngine;
    #endregion

    public static GameWorld GetInstance()
	{
        if(m_pIntance == null)
        {
            CreateWorld();
        }
		return m_pIntance;
	}

    public static void TestClear()
    {
        if (m_pIntance != null)
        {
            Debug.LogError("will clear GAMEWORLD");
            DestroyImmediate(m_pIntance.gameObject);
        }
        m_pIntance = null;
    }

    public static bool HasInstance()
    {
        return m_pIntance != null;
    }

    public static void CreateWorld()
    {
        m_pIntance = FindObjectOfType(typeof(GameWorld)) as GameWorld;
        if (m_pIntance != null)
        {
            if (!m_pIntance.m_bInitialized)
            {
                m_pIntance.Initialize();
            }
            return;
        }

        Debug.Log("----> new GameWorld has been created");
        GameObject objWorld = new GameObject("GameWorld");
        m_pIntance = objWorld.AddComponent<GameWorld>();
        m_pIntance.m_pGameWorldObj = objWorld;
        m_pIntance.Initialize();
    }

    public BattleHudController GetCombatHud()
    {
        return m_pCombatHudGUI;
    }

    public void SaveBuildings(string builds_json = "none")
    {
        var building_owner = SceneBuildingInfo.GetOwnerPlayer();
        if (building_owner.GetId() != Player.GetInstance().GetData().GetId())
        {
        }
        var saved = WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.Builds, builds_json);
        if (saved || building_owner.GetId() != Player.GetInstance().GetData().GetId())
        {
            WebServiceHandler.GetInstance().SyncServer(building_owner.GetId(), null);
            WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Builds);
        }
    }

    #region Resource Cleaning Methods
    UIPopup m_pPopup;
    public void ScheduleClearResources(UIPopup p)
    {
        m_pPopup = p;
        Invoke("RemoveGui", 0.1f);
    }

    public void ScheduleClearResources()
    {
        Invoke("UnloadUnusedAssets", 1.5f);
    }

    public void ScheduleUnloadUnusedResources()
    {
		StartCoroutine(Helpers.WaitAction(0.2f, () => {
			Resources.UnloadUnusedAssets();
		}));
    }
    
    public void Schedule(float fTime, SimpleCommand pCommand)
    {
		StartCoroutine(Helpers.WaitAction(fTime, () => {
			pCommand();
		}));
	}

    public void RemoveGui()
    {
        UIPopupManager.RemovePopup(m_pPopup);
        m_pPopup = null;
        Invoke("UnloadUnusedAssets", 0.2f);
    }

    public void UnloadUnusedAssets()
    {
        CancelInvoke("UnloadUnusedAssets");
		UIPanelManager.instance.ClearHistory();
        Resources.UnloadUnusedAssets();
    }
    #endregion

    public void AddHero(BaseHero pHero)
    {
        if(pHero == null)
        {
            return;
        }
        if(m_gameHeroes == null)
        {
            m_gameHeroes = new List<BaseHero>();
        }
        if(m_gameHeroes.Contains(pHero) == false)
        {
            m_gameHeroes.Add(pHero);
        }
    }

    public List<BaseHero> GetHeroes()
    {
        return m_gameHeroes;
    }

    public void SetMainHero(BaseHero pHero)
    {
        m_pMainHero = pHero;
        Debug.Log("SetMainHero! ", pHero.gameObject);
    }

    public BaseHero GetMainHero()
    {
        return m_pMainHero;
    }

    public BaseCamera GetMainCamera()
    {
        return m_pCamera;
    }

    public BaseController GetMainController()
    {
        return m_pController;
    }

	// Use this for initialization
	public override void Start ()
    {
        base.Start();
        Application.targetFrameRate = 60;
        m_pIntance = this;
        m_pGameWorldObj = this.gameObject;

		// initialize all the required things
        if(!m_bInitialized)
        {
            Initialize();

        }

	}

    public static void AddMusicAudioItem(string sSourceName, string sName)
    {
        AudioSource AS = DorvenexBundles.Load<AudioSource>(DorvenexBundles.BUNDLES.Musics, sSourceName);
        if (AS != null)
        {
            VelsaniaAudioList.AudioItem pAudioItem = new VelsaniaAudioList.AudioItem();
            pAudioItem.m_AudioSource = AS;
            pAudioItem.sName = sName;
            pAudioItem.m_soundGroup = SOUND_GROUP.SOUND_GROUP_ALL;
            VelsaniaAudioList.GetInstance().AddAudioItem(pAudioItem);
        }
        else
        {
            Debug.LogError(sSourceName + " was not found!!");
        }
    }

    public void Destroy()
    {
		if (m_pDamageEffect)
		{
			m_pDamageEffect.Clear();
			Destroy(m_pDamageEffect);
		}

		if (m_pUnitsManager)
		{
			m_pUnitsManager.Clear();
			Destroy(m_pUnitsManager);
		}
		
        Clear();
    }

    public void ResetInstance()
    {
        Clear();
        Initialize();
    }

    public void Clear()
    {
        if (m_pMainHero)
        {
            Destroy(m_pMainHero);
        }
        
        if(m_pCombatHudGUI)
        {
            Destroy(m_pCombatHudGUI);
        }
        
        TargetSeekerList.ClearInfo();
        m_pCombatHudGUI = null;
		m_pDamageEffect = null;
		m_pUnitsManager = null;
        m_pMainHero = null;
        m_pCamera = null;
        m_pController = null;
        m_MatGUI = null;
        if (m_pBarrierManager != null)
        {
            m_pBarrierManager.Destroy();
        }

        BaseEnemy.m_pSoundTest = null;
        GridManager.GetInstance().ClearInstance();
    }

	private void OnDestroy()
	{
		Destroy();
	}

	// initialize main unit
    public void InitializeHero(BaseHero pHero)
    {
        m_pMainHero = pHero;
    }
	
	public void InitializeScene()
	{
        InitializeAttackGUI();
	}

    public void InitializeMusics()
    {
        if (Application.loadedLevelName == "PrototypeScene")
        {
            AddMusicAudioItem("IngameBGM", "InGame01");
        }
        else if (Application.loadedLevelName == "Base Management")
        {
            AddMusicAudioItem("ManagementBGM", "ManagementBGM");
        }
    }

	public void InitializeCamera()
	{
		// set the default camera
		if(m_pCamera == null)
		{
		    m_pCamera = FindObjectOfType(typeof(BaseCamera)) as BaseCamera;
		    
            if (!m_pCamera)
            {
                GameObject objCamera = Instantiate(Resources.Load("Prefabs/Camera/Camera")) as GameObject;
                if (objCamera != null)
                {
                    m_pCamera = objCamera.GetComponent<BaseCamera>();
                }
            }
		}

		//check if it has a player
        if (m_pCamera && m_pMainHero != null)
		{
			m_pMainHero.SetCurrentCamera((PlayerCamera)m_pCamera);
		}
		else
		{
		}
	}

	public void InitializeInput()
	{
        m_pController = GetGameObject().GetComponent<BaseController>();
        if (!m_pController)
        {
            m_pController = GetGameObject().AddComponent<TouchControl>();
        }
		//assume main unit is initialized first;
		if(m_pController != null)
		{
			IControllerInputReceiver receiver;
			if(m_pMainHero != null)
			{
                receiver = m_pMainHero;
			}
			else
			{
				receiver = (IControllerInputReceiver)GetGameObject().GetComponentInChildren(typeof(IControllerInputReceiver));
			}
			if(receiver != null)
			{
				m_pController.Initialize(receiver, m_pCamera);
			}
			else
			{
				Debug.LogError("Couldn't Initialize Input Receiver!\n" +
					"Need a BaseHero or an IControllerInputReceiver in child!", gameObject);
			}
		}
	}
    
    public void InitializeAttackGUI()
    {
        if (GameModeChanger.IsReplay())
        {
            GameObject objMainGUI = DorvenexBundles.Load<GameObject>("Prefabs/Popup/Replay GUI System");
            if (objMainGUI != null)
            {
                GameObject objUI = (GameObject)Instantiate(objMainGUI);
                if (objUI)
                {
                    m_pMainUI = objUI;
                }
                else
                {
                    Debug.LogError("Couldn't Create UI");
                }
            }
            else
            {
                Debug.LogError("Couldn't load GUI name[" + m_GUIName + "] make sure it is located on [Resources/Prefabs/Popup/]");
            }
        }
        else if(string.IsNullOrEmpty(m_GUIName) == false)
        {
            CreateUI();
            BattleHudController pCombat = PanelControllerBase.GetPanel<BattleHudController>();
            if(pCombat != null)
            {
                Player.GetInstance().GetData().SetProfileGUI(pCombat);
                m_pCombatHudGUI = pCombat;
                pCombat.Open();
                pCombat.Init();
            }
            pCombat = null;

        }
    }

    #region For initializing Engines
    /// <summary>
    /// Get the running instance of PowerUpDropEngine
    /// </summary>
    /// <returns>
    /// Throws if called in Management mode
    /// </returns>
    public PowerUpDrop.Engine PowerUpDropEngine
    {
        get
        {
            if (GameModeChanger.IsManaging())
            {
                throw new PowerUpDrop.Exception("PowerUpDropEngine is not set to initialize during base management.");
            }
            return m_PowerUpDropEngine;
        }
    }

    void InitializeEngines()
    {
        if (m_PowerUpDropEngine == null)
        {
            GameObject go = new GameObject("PowerUpDropEngine");
            go.transform.parent = this.gameObject.transform;
            m_PowerUpDropEngine = go.AddComponent<PowerUpDrop.Engine>();
            m_PowerUpDropEngine.Initialize();
        }
    }
    #endregion

    void CreateUI()
    {
		if (m_pMainUI != null)
		{
			return;
		}

        GameObject objMainGUI = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, m_GUIName);
        if (objMainGUI != null)
        {
            GameObject objUI = (GameObject)Instantiate(objMainGUI);
            if (objUI)
            {
                m_pMainUI = objUI;
            }
			else
			{
				Debug.LogError("Couldn't Create UI");
			}
        }
        else
        {
            Debug.LogError("Couldn't load GUI name[" + m_GUIName + "] make sure it is located on [Resources/Prefabs/Popup/]");
        }
    }

	// iniitalize all the singleton assets
	public void Initialize()
	{
        if(m_PrepareDamageEffect)
        {
		    m_pDamageEffect = FindObjectOfType(typeof(DamageEffectManager)) as DamageEffectManager;
		    if(m_pDamageEffect == null)
		    {
                m_pDamageEffect = this.gameObject.AddComponent<DamageEffectManager>();
		    }
        }
		if (m_pDamageEffect)
            m_pDamageEffect.Initialize();
        if(m_PrepareUnitsManager)
        {
		    m_pUnitsManager = FindObjectOfType(typeof(UnitsManager)) as UnitsManager;
		    if(m_pUnitsManager == null)
		    {
                m_pUnitsManager = this.gameObject.AddComponent<UnitsManager>();
		    }
        }
		if(m_pUnitsManager)
			m_pUnitsManager.Initialize();

        InitializeScene();
		InitializeMusics();
        InitializeCamera();
        InitializeInput();
        TargetSeekerList.ClearInfo();
        Scheduler.Execute(InitializeTowers);
        
        if(string.IsNullOrEmpty(m_GUIName) == false)
        {
            CreateUI();
        }

		m_bInitialized = true;
	}

	public void InitializeTowers()
	{
        Invoke("OnInitilizeTowers", 1.0f);
	}

    public void OnInitilizeTowers()
    {
        OnInitilizeTowers(true);
    }

    public void OnInitilizeTowers(bool bRescanPath)
    {
        if (bRescanPath)
        {
            RescanPath();
        }
        if (GameModeChanger.IsManaging())
        {
            //Initialize Optimization Engines
            Optimizer.GetInstance().InitOptimizationsForManagement();

            CreateWorkers();

            
            var units = GetUnitsManager().GetEnemies();
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i] is Worker)
                {
                    var w = units[i] as Worker;
                    if (!w.IsWorking())
                    {
                        if (w.gameObject.activeSelf)
                        {
                            w.StartAtAnyPosition();
                        }
                    }
                }
            }
        }
        else
        {
            InitializeEngines();
            m_pBarrierManager = Optimization.BarrierManager.GetInstance(m_pGameWorldObj);
        }

        ScheduleUnloadUnusedResources();
    }

    public void RescanPath()
    {        
        AstarPath.OnPostScan += PostProcessGraph;
        TargetSeeker.InitializeBuildingsList();
		if (AstarPath.active)
		{
			AstarPath.active.Scan(); // to scan the grid
		}
    }

    public bool CreateWorkers()
    {
        if (GameModeChanger.IsManaging() && !m_bWorkerCreated)
        {
            var sp = GameObject.Find("SpawnPoint");
            UnitsInitializer.CreateWorkerPool();
            for (int i = 0; i < Player.GetInstance().GetData().GetWorkerAmount(); i++)
            {
                UnitsFactory.SpawnPlayersUnit(EnemyType.ENEMY_WORKER, TeamType.TEAM_1, sp.transform.position);
                
            }
            m_bWorkerCreated = true;
            return true;
        }
        return false;
    }
    bool m_bWorkerCreated = false;

    public Worker SpawnWorker()
    {
        BaseEnemy e = UnitsFactory.SpawnPlayersUnit(EnemyType.ENEMY_WORKER, TeamType.TEAM_1, Vector3.zero);
        if (e)
        {
            var w = e as Worker;
            if (w != null)
            {
                w.StartAtAnyPosition();
                return w;
            }
        }
        else
        {
            Debug.LogError("Nooo. Worker didn't find");
        }
        return null;
    }

    public Worker GetFreeWorker()
    {
        if (GameModeChanger.IsManaging())
        {
            CreateWorkers();
            var units = GetUnitsManager().GetEnemies();
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i] is Worker)
                {
                    var w = units[i] as Worker;
                    if (!w.IsWorking())
                    {
                        return w;
                    }
                }
            }
        }
        return null;
    }

    public Worker GetAnyWorker()
    {
        if (GameModeChanger.IsManaging())
        {
            CreateWorkers();
            var units = GetUnitsManager().GetEnemies();
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i] is Worker)
                {
                    return units[i] as Worker;
                }
            }
        }
        return null;
    }

    public void PostProcessGraph(AstarPath active)
    {
    }

	public void DoThat()
	{
		AstarPath active = AstarPath.active;
        Debug.Log("AEEEE"); 
    }

    public Bounds GetBounds(GameObject pObj)
    {
        MeshRenderer[] vMeshRen = pObj.GetComponentsInChildren<MeshRenderer>();
        Vector3 vSizeVec = new Vector3(3, 3, 3);
        foreach (MeshRenderer pRen in vMeshRen)
        {
            return pRen.bounds;
        }

        SkinnedMeshRenderer[] vSMeshRen = pObj.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer pRen in vSMeshRen)
        {
            return pRen.bounds;
        }

        return new Bounds();
    }

    public static Camera GetCamera()
    {
        if (GameWorld.GetInstance().m_pCamera != null)
        {
            return GameWorld.GetInstance().m_pCamera.GetCamera();
        }
        return null;
    }

    public static DamageEffectManager GetDamageEffect()
    {
        return GameWorld.GetInstance().m_pDamageEffect;
    }

    public static UnitsManager GetUnitsManager()
    {
        return GameWorld.GetInstance().m_pUnitsManager;
    }

    public static void RestartLevel()
    {
        Time.timeScale = 1;
        Application.LoadLevel("PrototypeScene");
    }
}

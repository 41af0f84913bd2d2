using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persistent singleton that restarts the game by loading "Restart", clearing statics and non-kept
/// objects, then loading "Loadmap".
/// </summary>
public class GameRestarter : MonoBehaviour
{
	// Tempo de espera para limpar cache e etc
	private const float SLEEP_TIME = 0.1f;

	// Array de todos os objetos que nao podem ser destruidos
	public static List<GameObject> DontDestroyList = new List<GameObject>();
	// Lista de objetos que implementam o IRestarter
	private List<IRestarter> m_pRestarter = new List<IRestarter>();

	// Bool for controlling if it really is restarting
	private bool m_bRestarting = false;
	private bool m_bLoadingLevel = false;

	// Instancia da classe
	private static GameRestarter m_pInstance;

	// Metodo para inserir na lista do restart
	public static void AddRestart(IRestarter pRestarter)
	{
		if(m_pInstance)
		{
			m_pInstance.m_pRestarter.Add(pRestarter);
		}
	}

	// Metodo para remover na lista do restart
	public static void RemoveRestart(IRestarter pRestarter)
	{
		if(m_pInstance)
		{
			m_pInstance.m_pRestarter.Remove(pRestarter);
		}
	}

	// Metodo para restart
	public static void Restart()
	{
		if(m_pInstance != null)
		{
			m_pInstance.enabled = true;
			m_pInstance.RestartGame();
		}
	}

	// Verifica se esta restartando, esta sendo usado no remote
	public static bool IsRestarting()
	{
		if(m_pInstance != null)
		{
			return m_pInstance.m_bRestarting;
		}

		return false;
	}

	// Funcao que adds GameObjects on the Dont Destroy list
	public static void AddDontDestroy(GameObject pGO, bool bRecursive = false, int iRecursiveCount = 0)
	{
		// Nao pode inserir null
		if(pGO == null)
		{
			return;
		}

		// Nao pode passar disso
		iRecursiveCount ++;
		// Limits recursion depth to 50 levels of nesting.
		if(iRecursiveCount > 50)
		{
			return;
		}

		// Verifica lista
		if(!DontDestroyList.Contains(pGO))
		{
			DontDestroyOnLoad(pGO);
			DontDestroyList.Add(pGO);
		}

		// Verifica os filhos
		if(bRecursive)
		{
			// GetComponentsInChildren returns every descendant, not only direct children, so deep
			// trees are visited more than once; the Contains check stops duplicates in the list.
			Transform[] pChilds = pGO.GetComponentsInChildren<Transform>();
			if(pChilds == null)
			{
				return;
			}

			foreach(Transform pTf in pChilds)
			{
				if(pTf != pGO.transform)
				{
					AddDontDestroy(pTf.gameObject, true, iRecursiveCount);
				}
			}
		}
	}

	private void Start()
	{
		// Only the first instance is kept; later ones destroy their own GameObject.
		if(m_pInstance)
		{
			Destroy(this.gameObject);
			return;
		}

		DontDestroyOnLoad(this.gameObject);
		m_pInstance = this;
		// Stays disabled so Update does no work until Restart enables it.
		enabled = false;
	}

	public void RestartGame()
	{
		m_bRestarting = true;
		m_bLoadingLevel = true;

		RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnGameRestart );
		Application.LoadLevel("Restart");
	}

	private void Update()
	{
		// Waits for the "Restart" scene to become loaded before clearing, then runs only once per
		// restart.
		if(m_bLoadingLevel && (Application.loadedLevelName == "Restart"))
		{
			m_bLoadingLevel = false;

			RegisterRestart();
			ClearGame();
		}
	}

	// Funcao que limpa o jogos
	// Determina as funcoes em ordem de acordo com a necessidade do remote
	public void ClearGame()
	{
		Time.timeScale = 1.0f;

		ClearStatics();

		// The count is read before the loop, so children added during it are not visited again
		// here.
		int iListCount = DontDestroyList.Count;
		// Adiciona todos os objetos na lista, incluindo os filhos que nao possuem DontDestroyOnLoad
		for(int i = 0; i < iListCount; ++i)
		{
			AddDontDestroy(DontDestroyList[i], true);
		}
		iListCount = DontDestroyList.Count;
		string sOutput = string.Empty;

		GameObject[] pListGO = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		// Every object not in DontDestroyList and not this restarter is destroyed.
		for(int i = pListGO.Length - 1; i >= 0; --i)
		{
			if((pListGO[i] != null) && (pListGO[i] != this.gameObject))
			{
				// Tem que verificar na lista
				bool bDestroy = true;
				for(int j = 0; j < iListCount; ++j)
				{
					if(DontDestroyList[j] == pListGO[i])
					{
						bDestroy = false;
						break;
					}
				}

				if(bDestroy)
				{
					sOutput += " [" + pListGO[i].name + 
						" - " + pListGO[i].GetInstanceID() + "]";

					Destroy(pListGO[i]);
				}
			}
		}

		// Next steps run SLEEP_TIME apart: collect, unload assets, then load the map.
		Invoke("Collect", SLEEP_TIME);
	}

	// Destroi os singletons e os que eh necessario
	public void ClearStatics()
	{
		if( GameWorld.HasInstance() )
			GameWorld.GetInstance().Destroy();
		DorvenexBundles.ClearInstance();
		UIPopupManager.ClearInstance();

		GameDataDownloader.Clear();
		UtilityWWW.Delete();
		TimeoutManager.StopAllTimeout();
		AchieveController.Clear();
		LoadingScreen.SetCloseAvailability( true );
		RenrenorDirect.Clear();

		TutorialBaseManagement.Clear();
		TutorialFirstSteps.Clear();
		TutorialSettingsFactory.Clear();
		TutorialMisc.Clear();
		ArmyProductionController.Clear();
		BattleInspector.ClearInstance();
		BuildingsBulletFactory.ClearInstance();
		BuildingsInfoManager.ClearInstance();
		BuildingsTileManager.ClearInstance();
		BuildingStolenResource.ClearInstance();
		ChatController.ClearInstance();
		InGameChat.Clear();
		ClanIconFactory.ClearInstance();
		ClanInfoController.ClearInstance();
		FriendsManager.ClearInstance();
		GlobalTextInfo.ClearInstance();
		SkillIconFactory.ClearInstance();
		VelsaniaSound.ClearInstance();
		HealthBarView.ClearInstance();
		BuildingModelFactory.Clear();
		GameModeChanger.Clear();
		LoadingScreen.Clear();
		ManagementInputReceiver.Clear();
		Player.Clear();
		WebServiceHandler.Clear();
		AchievementUnlockManager.Clear();
		GenericPopup.Clear();
		WebServiceScript.Clear();
		LogManager.ClearInstance();
		LoginTimeReward.Clear();
		LoginDailyReward.Clear();
		PoolManager.ClearPools();
		UIManager.Clear();
		RenrenorApmetrix.OnRestart();
		AnimationEventBinder.Clear();

		// IRestarter
		List<IRestarter> pCurRestart = new List<IRestarter>();
		// Works on a copy so restarters that add or remove themselves in OnGameRestar do not break
		// the loop.
		pCurRestart.AddRange(m_pRestarter);
		foreach(IRestarter pRestart in pCurRestart)
		{
			if(pRestart != null)
			{
				pRestart.OnGameRestar();
			}
		}
	}

	// Da um collect na memoria
	public void Collect()
	{
		System.GC.Collect();
		Invoke("UnloadAssets", SLEEP_TIME);
	}

	// Funcao que chama o unload de recursos
	public void UnloadAssets()
	{
		Resources.UnloadUnusedAssets();
		Invoke("LoadMap", SLEEP_TIME);
	}

	// Funcao que carrega o mapa
	public void LoadMap()
	{
		Application.LoadLevel("Loadmap");
		// Disabled again and the flag cleared only once the map load has been requested.
		enabled = false;
		m_bRestarting = false;
	}

	// Metodo que registra o restart
	public void RegisterRestart()
	{
		PlayerPrefs.SetString("Native_HasEntered", "true");
		PlayerPrefs.SetString("Game_Restart", "true");
		ApplicationCallback.DoLaunchSynch();
	}
}

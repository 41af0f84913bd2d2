using UnityEngine;
using System.Collections;

/// <summary>
/// Boot behaviour of the first scene (Loadmap). It holds the publisher and the server list as the
/// scene sets them, applies the saved options, hands the servers to the web service, loads the
/// server definitions and the game data, asks the store for its products, logs the device in, and
/// goes on to the player's base, or to the first tutorial for a player who has not played it (the
/// base's tutorials, which follow it, resume in the base).
/// </summary>
public class MapLoadScript : MonoBehaviour
{
	public Defs.Publisher_e m_Publisher = Defs.Publisher_e.RENRENOR;

	/// <summary>
	/// Controller urls, tried in this order when one fails.
	/// </summary>
	public string[] m_vServerList = new string[0];

	public string m_sVersionInfo = "v.1.3.7.3";

	/// <summary>
	/// The publisher whose builds carry the Cyvoria branding.
	/// </summary>
	public static bool IsCyvoria()
	{
		MapLoadScript pMap = FindObjectOfType(typeof(MapLoadScript)) as MapLoadScript;
		Defs.Publisher_e ePublisher = (pMap != null) ? pMap.m_Publisher : RenrenorConfigReader.GetPublisher();
		return ePublisher == Defs.Publisher_e.ELLAVAN;
	}

	/// <summary>
	/// The device description sent with the login, as JSON.
	/// </summary>
	public static string GetDeviceData()
	{
		Hashtable pData = new Hashtable();
		pData["device_id"] = SystemInfo.deviceUniqueIdentifier;
		pData["device_model"] = SystemInfo.deviceModel;
		pData["os"] = SystemInfo.operatingSystem;
		pData["platform"] = DorvenexUtility.GetPlatform();
		return MiniJSON.JsonEncode(pData);
	}

	protected IEnumerator Start()
	{
		DontDestroyOnLoad(gameObject);
		// The player's options: the saved language (or the device's) is the one the texts use.
		DorvenexGameSaver.InitOptions();

		WebServiceScript.GetInstance().Publisher = m_Publisher;
		WebServiceScript.GetInstance().VersionInfo = m_sVersionInfo;
		for (int i = 0; i < m_vServerList.Length; ++i)
			WebServiceScript.GetInstance().AddServer(m_vServerList[i], i == 0);
		WebServiceScript.GetInstance().ResetServerList();

		// The server definitions come first: the login reads their time out.
		bool bDone = false;
		WebServiceHandler.GetInstance().TestServer((passed, act, result, resultJson) => { bDone = true; });
		while (!bDone)
			yield return null;

		yield return StartCoroutine(GameDataDownloader.GetInstance().InitDownloadCoroutine(this));
		Debug.Log("MapLoadScript: game data loaded");

		// The stores start from the AppConfig just loaded; then the store's products (the game
		// data's IAPInfo) are asked of the store for their details.
		foreach (QuabeBex.QuabeBex pStore in FindObjectsOfType<QuabeBex.QuabeBex>())
			pStore.Initialize();
		StoreManager.DownloadStoreInfo(null);

		WebServiceHandler.GetInstance().LoadUserSession();
		bDone = false;
		Hashtable pLogin = null;
		WebServiceHandler.GetInstance().Login(GetDeviceData(), (passed, act, result, resultJson) =>
		{
			if (passed == 1)
				pLogin = resultJson.GetHastable("result");
			bDone = true;
		});
		while (!bDone)
			yield return null;

		if (pLogin == null)
		{
			Debug.LogError("MapLoadScript: the login failed");
			yield break;
		}

		JsonObjectHelper pPlayer = new JsonObjectHelper(pLogin["player_save"].ToString());
		Player.GetInstance().GetData().FromJsonObject(pPlayer);
		WebServiceHandler.GetInstance().SetLoggedPlayer(pPlayer);
		Debug.Log("MapLoadScript: logged in as player " + Player.GetInstance().GetData().GetId());
		// A new session of the player's (the welcome screen shows once a session).
		DorvenexGameSaver.AddSessionCount();
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLogin);

		// The achievements, and the player's progress in them, before the base reviews them.
		AchieveController.GetInstance().DownloadAchievements(null);
		bDone = false;
		AchieveController.GetInstance().SyncPlayerAchievements(Player.GetInstance().GetData().GetId(), () => { bDone = true; });
		while (!bDone)
			yield return null;

		// A player who left during the base's tutorials resumes them in the base, where each one
		// saved the next to play on login.
		string sTutorial = Player.GetInstance().GetData().TutoData;
		if (TutorialBattle.ShouldStart() && !TutorialBaseManagement.HasTutorialToShow(ref sTutorial))
		{
			// The tutorial's battle plays the player's hero (its HUD reads Player.GetHeroInfo), so
			// the hero data comes first, from the base data as the base's load reads it.
			bDone = false;
			Hashtable pBase = null;
			WebServiceHandler.GetInstance().RequestMyBaseData((passed, act, result, resultJson) =>
			{
				if (passed == 1)
					pBase = resultJson.GetHastable("result");
				bDone = true;
			});
			while (!bDone)
				yield return null;
			BaseData pBaseData = new BaseData();
			pBaseData.ParseResponse(pBase);
			HeroData pHeroData = new HeroData();
			pHeroData.FromJson(new CompressUtility(CompressUtility.COMPRESS_TYPE.HERO).DecompressJson(pBaseData.HeroSave));
			Player.GetInstance().SetHeroData(pHeroData);

			Debug.Log("MapLoadScript: to the first tutorial");
			TutorialFirstSteps.GetInstance().Init();
		}
		else
		{
			Debug.Log("MapLoadScript: to the player's base");
			GameModeChanger.GetInstance().LoadMyBase();
		}
	}
}

/*
 * Downloads every game settings file listed in FILES, then applies the server-provided values to
 * the rest of the game. A single shared instance holds one DynamicFile per FILES member except
 * None, built lazily by CreateDefaultFileList in GetFileList order. InitDownloadCoroutine creates
 * that list, hands it to GameDataDownloaderClass, waits for the download, records the outcome and
 * then runs OnDownloadComplete. That method reads ServerDefs values into Defs and fonts, then
 * starts offers, web configs, quality, ads and local payments in that order. GetFile lookups and
 * SetFileChangeDate both work on the same DynamicFile array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GameDataDownloader
{
	/// <summary>
	/// Normalises its arguments so paths can be joined directly: "txt" becomes ".txt", and "Lokaki"
	/// would become "Lokaki/". The one-argument constructor leaves m_sPathDir null, which
	/// GetFilePath treats as "use the default directory".
	/// </summary>
	public class FileExtension : System.Attribute
	{
		public string m_sExtensionName;
		public string m_sPathDir;

		public FileExtension(string sExtensionName)
		{
			if (sExtensionName.StartsWith("."))
				m_sExtensionName = sExtensionName;
			else
				m_sExtensionName = "." + sExtensionName;
		}

		public FileExtension(string sExtensionName, string sPathDir)
			: this(sExtensionName)
		{
			if (sPathDir.EndsWith("/"))
				m_sPathDir = sPathDir;
			else
				m_sPathDir = sPathDir + "/";
		}
	}

	/// <summary>
	/// Every member but None is one downloadable file, and declaration order sets the order of
	/// m_pDynamicFile. Members without a FileExtension attribute resolve to ".xml" under
	/// "GameSettings/".
	/// </summary>
	public enum FILES
	{
		None = 0,
		BuildingConfigs,
		BuildingLimitsConfigs,
		EnemyConfigs,
		HeroConfigs,
		SkillConfigs,
		ResearchConfigs,
		ShoppingInfo,
		ShoppingRecommended,
		MissionConfigs,
		TowerConfigs,
		AchievementConfig,
		LeagueDataConfig,
		EndWarRewardsConfig,
		WarAttackRewards,
		DailyReward,
		TimeReward,
		ScoreEventParamsConfig,
		WarlordRewardsConfig,
		ServerDefs,
        ServerDefsOverride,
		VipConfigs,
		Headlines,
		PowerupConfigs,
		[FileExtension("txt", "Lokaki/")]
		Lokakit,
		Collectables,
		OfferPopup,
		UnitsConfig,
		IAPInfo,
		[FileExtension("txt")]
		BadWords,
		QualitySettings,
		AppConfig,
		IgnoreAppsList,
		OnlineRewardsConfig,
		ChatRoleInfoConfigs,
        VeteranSystemConfigs,
		AdSystemConfig,
		BoaCompraConfig,
		Segment,
		SegmentValidators,
		ActionMapConfigs,
	}

	FILES[] FirstLoaded = new FILES[]
	{
		FILES.QualitySettings,
		FILES.Lokakit,
		FILES.AppConfig,
	};

	const string RESOURCES_PATH = "GameSettings/";




	/// <summary>
	/// Set only after the download coroutine has finished, whatever its result.
	/// </summary>
	protected bool			m_bDownloadComplete		= false;
	protected bool			m_bDownloadSuccess		= false;

	/// <summary>
	/// One entry per FILES member except None, in GetFileList order; GetFile and SetFileChangeDate
	/// search it linearly.
	/// </summary>
	public DynamicFile[]	m_pDynamicFile;
	protected bool			m_bAllFilesDone			= false;
	
	/// <summary>
	/// Highest attempt count seen so far across all failed loads, so the loading screen text only
	/// changes when a new, higher attempt is reached.
	/// </summary>
	protected int			m_iCurrentAttempt		= 0;
	protected int			m_iDownloadProgress		= 0;
	protected int			m_iDownloadTotal		= 0;

	/// <summary>
	/// Cached result of GetFileList, filled on first call.
	/// </summary>
	protected FILES[]		m_vAvailableFiles;



	//==========================================================
	//		Singleton
	//==========================================================
	private static GameDataDownloader		m_instance	= null;

	public GameDataDownloader()
	{
	}

	/// <summary>
	/// Creates the shared instance on first use; later calls return the same object until Clear.
	/// </summary>
	public static GameDataDownloader GetInstance()
	{
		if(m_instance == null)
		{
			m_instance = new GameDataDownloader();
		}

		return m_instance;
	}

	/// <summary>
	/// Empties the file array and drops the instance, so the next GetInstance starts with a fresh
	/// file list.
	/// </summary>
	public static void		Clear()
	{
		if (m_instance != null && m_instance.m_pDynamicFile != null)
		{
			for (int i = m_instance.m_pDynamicFile.Length - 1; i >= 0; --i)
				m_instance.m_pDynamicFile[i] = null;
		}

		m_instance = null;
	}

	//===========================================================
	//			Public
	//===========================================================
	public IEnumerator InitDownloadCoroutine(MonoBehaviour pMono)
	{
		// The DynamicFile array must exist before the downloader is built, because the downloader
		// receives and fills that same array.
		CreateDefaultFileList();		
		FILES[] vFilesToDownload = GetFileList();
			
		GameDataDownloaderClass pDownloader = new GameDataDownloaderClass(vFilesToDownload, m_pDynamicFile);
		yield return pMono.StartCoroutine(pDownloader.Download(pMono, LoadsFromServer()));
		m_bDownloadComplete	= true;
		m_bDownloadSuccess	= pDownloader.DownloadSuccess;



		// Runs after failed downloads too, so each lookup below falls back to a default when its
		// value is missing.
		OnDownloadComplete();
	}

	protected void OnDownloadComplete()
	{

		float fStoleableOilPercentage			= Defs.BUILDINGS_MAX_STEAL_DEFAULT;
		float fStoleableThoriumPercentage		= Defs.BUILDINGS_MAX_STEAL_DEFAULT;
		int maxEnemyCount						= (int)Defs.MAX_BOT_SPAWN;
		int maxGamePauseSeconds					= Defs.MAX_PAUSED_TIME;

		// int.TryParse writes 0 when the value is missing or not numeric; for the pause time, the
		// positive check below keeps the previous MAX_PAUSED_TIME in that case.
		int.TryParse(GameDataReader.GetServerDefsValue("MaxUnitiesPerTime"), out maxEnemyCount);
		int.TryParse(GameDataReader.GetServerDefsValue("MaxPausedTime"), out maxGamePauseSeconds);
		
		// ToFloat returns its argument as the fallback, so the Defs default survives an absent or
		// unreadable value.
		fStoleableOilPercentage					= GameDataReader.GetServerDefsValue("StealablePercentOil").ToFloat(fStoleableOilPercentage);
		fStoleableThoriumPercentage				= GameDataReader.GetServerDefsValue("StealablePercentThorium").ToFloat(fStoleableThoriumPercentage);
		int[] maxStealableOil					= ParseIntArray(GameDataReader.GetServerDefsValue("MaxStealableOil"));	
		int[] maxStealableThorium				= ParseIntArray(GameDataReader.GetServerDefsValue("MaxStealableThorium"));
		Defs.BUILDINGS_STEAL_PERCENT_OIL		= fStoleableOilPercentage;
		Defs.BUILDINGS_STEAL_PERCENT_THORIUM	= fStoleableThoriumPercentage;
		// A null result from ParseIntArray keeps the arrays already stored in Defs.
		Defs.BUILDINGS_MAX_STEAL_OIL			= maxStealableOil		== null ? Defs.BUILDINGS_MAX_STEAL_OIL : maxStealableOil;
		Defs.BUILDINGS_MAX_STEAL_THORIUM		= maxStealableThorium	== null ? Defs.BUILDINGS_MAX_STEAL_THORIUM : maxStealableThorium;
		Defs.MAX_BOT_SPAWN						= new EncodedInt(maxEnemyCount);

		if (maxGamePauseSeconds > 0)
		{
			Defs.MAX_PAUSED_TIME					= maxGamePauseSeconds;
		}

        OffersManager.GetInstance().Initialize();

		string sfontSizeExtra		= GameDataReader.GetServerDefsValue("GlobalFont_ExtraSize");
		string sfontSizeFactor		= GameDataReader.GetServerDefsValue("GlobalFont_Factor");
		// Without server values the font extra size falls back to 0 and the factor to 1.
		SpriteTextBase.GlobalCharacterExtraSize		= sfontSizeExtra.ToFloat(0);
		SpriteTextBase.GlobalCharacterFactorSize	= sfontSizeFactor.ToFloat(1);

        WebServiceScript.LoadConfigs();

		// Fired only after every ServerDefs-derived setting above has been applied.
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnServerDefsReady);

		GraphicSettings.SetQuality();


		// Ads are initialised only when an ads service exists and the server enables rewardable
		// ads; the following event reports whether initialisation took effect.
		if (RenrenorDirect.Ads != null && WebServiceHandler.GetInstance().m_ServerDefs.IsRewardableAdsEnabled())
		{
			var adSystemConfig = GetAdSystemConfig();
			RenrenorDirect.Ads.Initialize(adSystemConfig);
		}
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnAdSystemInitialized, RenrenorDirect.Ads != null && RenrenorDirect.Ads.IsInitialized);

		if (RenrenorDirect.LocalPayments != null)
		{
			RenrenorBoaCompraConfig boaCompraConfig = null;
			// On any exception the warning is logged and Initialize is still called, with a null
			// config.
			try
			{
				string boaCompraConfigString = GetInstance().GetFile(FILES.BoaCompraConfig, true);
				boaCompraConfig = new RenrenorBoaCompraConfig(boaCompraConfigString);
			}
			catch (Exception e)
			{
				Debug.LogWarning("[GameDataDownloader]: An exception prevented the initialization of " +
					"Local Payments! Exception Message - " + e.Message);
			}
			RenrenorDirect.LocalPayments.Initialize(boaCompraConfig);
		}
	}

	/// <summary>
	/// Forces a reload of the AdSystemConfig file and returns null instead of throwing when parsing
	/// fails.
	/// </summary>
	Solmevio.AdSystem.Config.AdSystemConfig GetAdSystemConfig()
	{
		try
		{
			var configString = GetInstance().GetFile(FILES.AdSystemConfig, true);
			var config = new Solmevio.AdSystem.Config.AdSystemConfig(configString);
			return config;
		}
		catch (Exception e)
		{
			Debug.LogWarning(e.Message);
			return null;
		}
	}



	/// <summary>
	/// Strings shorter than three characters return null, so "5" yields null. Each comma-separated
	/// part that fails to parse becomes 0: "10,abc,30" gives [10, 0, 30].
	/// </summary>
	int[] ParseIntArray(string sStr)
	{
		if (sStr == null || sStr.Length < 3) return null;
		
		string[] sSplits = sStr.Split(',');
		int[] iRet = new int[sSplits.Length];
		
		int ix = 0;
		for(int i=0;i<sSplits.Length;++i)
		{
			Int32.TryParse(sSplits[i], out ix);
			iRet[i] = ix;
			ix = 0;
		}
		return iRet;
	}

	/// <summary>
	/// All FILES values except None, in enum value order.
	/// </summary>
	protected FILES[] GetFileList()
	{
		if (m_vAvailableFiles == null)
		{
			FILES[] files = (FILES[])Enum.GetValues(typeof(FILES));
			List<FILES> vFiles = new List<FILES>();
			vFiles.AddRange(files);
			vFiles.Remove(FILES.None);
			m_vAvailableFiles = vFiles.ToArray();
		}

		return m_vAvailableFiles;
	}

	/// <summary>
	/// LoadsFromServer is always true, so the file is only reloaded when bForceLoad is set;
	/// otherwise the data already held is returned. Returns null for None or for a value with no
	/// entry.
	/// </summary>
	public string GetFile(FILES eFile, bool bForceLoad = false)
	{
		if (m_pDynamicFile == null)
			CreateDefaultFileList();

		if (eFile == FILES.None) return null;
		
		for(int i=0;i<m_pDynamicFile.Length;++i)
		{
			if(m_pDynamicFile[i].m_eFile == eFile)
			{
				if(bForceLoad || !LoadsFromServer())
				{
					m_pDynamicFile[i].LoadAnyWheyProtein();
				}
				return m_pDynamicFile[i].m_sFileData;
			}
		}
		return null;
	}

	/// <summary>
	/// Loads a text asset from Resources under "GameSettings/", or returns null when no asset
	/// exists at that path.
	/// </summary>
	public static string GetLocalFile(string sName)
	{
		string sResourcesPath = RESOURCES_PATH + sName;
		TextAsset txt = (TextAsset)Resources.Load(sResourcesPath, typeof(TextAsset));
		if (txt != null)
			return txt.ToString();
		return null;
	}
	
	/// <summary>
	/// The name must match a FILES member exactly; an undefined name logs a warning and resolves to
	/// None, which returns null.
	/// </summary>
	public string GetFile(string sFileName)
	{
		FILES eFile = FILES.None;
		if(Enum.IsDefined(typeof(FILES), sFileName))
		{
			eFile = (FILES)Enum.Parse(typeof(FILES), sFileName);
		}
		else
		{
			Debug.LogWarning("File Type \"" + sFileName + "\" to download is not defined!");
		}
		return GetFile(eFile, false);
	}
	

	public bool IsDownloadComplete()
	{
		if(LoadsFromServer())
		{
			return m_bDownloadComplete;
		}
		return true;
	}

	public bool IsDownloadSuccess()
	{
		return m_bDownloadSuccess;
	}

	public bool IsReady()
	{
		if(LoadsFromServer())
		{
			return IsDownloadComplete() && IsDownloadSuccess();
		}
		return true;
	}

	/// <summary>
	/// Ratio of completed to total downloads, for example 3 of 12 gives 0.25.
	/// </summary>
	public float GetDownloadProgress()
	{
		if(LoadsFromServer())
		{
			return (float)m_iDownloadProgress/(float)m_iDownloadTotal;
		}
		return 1;
	}

	void OnLoadText(IObjectToLoad loadedObj)
	{
	}

	/// <summary>
	/// A 404 error counts as the final attempt, so the file is not queued again. Otherwise a load
	/// with attempt 3 updates the loading text to attempt 3 of 5 and is added back to the download
	/// list; at attempt 5 neither happens.
	/// </summary>
	void OnFailDownload(IObjectToLoad loadedObj)
	{
		int iAttemptCount = loadedObj.GetAttemptCount();
		if(loadedObj.GetLoader().GetError().StartsWith("404") == true)
		{
			iAttemptCount = 5;
		}
		else if(iAttemptCount > m_iCurrentAttempt)
		{
			m_iCurrentAttempt = iAttemptCount;
			if(m_iCurrentAttempt != 5)
			{
				LoadingScreen.GetInstance().SetAdditionalInfo(Lokaki.GetText("LoadingScreen_ADD_3").Replace("<AttemptCount>", m_iCurrentAttempt.ToString()).Replace("<MaxAttempts>", 5.ToString()));
			}
		}
		if(iAttemptCount < 5)
		{
			m_bAllFilesDone		= false;
			UtilityWWW.AddToList(loadedObj);
		}
	}

	/// <summary>
	/// Returns a constant true, so each server branch in this class is the one taken.
	/// </summary>
	public static bool LoadsFromServer()
	{
		return true;
	}

	/// <summary>
	/// Does nothing when the array already exists, so any caller may invoke it first.
	/// </summary>
	private void CreateDefaultFileList()
	{
		if(m_pDynamicFile != null) return;

		FILES[] pFiles = GameDataDownloader.GetInstance().GetFileList();
		m_pDynamicFile = new DynamicFile[pFiles.Length];
		for(int i=0;i<pFiles.Length;++i)
		{
			DynamicFile pDF = new DynamicFile(pFiles[i], LoadsFromServer());
			m_pDynamicFile[i] = pDF;
		}
	}

	/// <summary>
	/// Looks up each file's change date in the bundle by its m_sFullFileName and lets the file
	/// compare it against what it holds. Null entries are logged and skipped.
	/// </summary>
	public void SetFileChangeDate(JsonObjectHelper bundle)
	{
		CreateDefaultFileList();

		for (int i = 0; i < m_pDynamicFile.Length; ++i)
		{
			DynamicFile pDF = m_pDynamicFile[i];
			if (pDF == null)
				Debug.LogError("NULL DynamicFile idx[" + i + "]");
			else
			{
				pDF.SetChangeDate(bundle.GetString(pDF.m_sFullFileName));

				pDF.CheckChangeDate();
				m_pDynamicFile[i] = pDF;
			}
		}
	}
}

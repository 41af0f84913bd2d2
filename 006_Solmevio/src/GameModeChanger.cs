/*
 * Drives switches between the base-management, visiting and battle scenes, and between live
 * battles and replays. Entry points such as LoadMyBase, LoadVisitor, MatchMaking, LoadMission,
 * LoadReplay and RetrieveResources first make sure the scene-changing popup is open. They then
 * send a web request whose callback parses the server answer into a LoadBaseData_e and calls
 * LoadLevel. LoadLevel starts the async scene load, and PostLevelLoad, started from
 * OnLevelWasLoaded, rebuilds buildings, army and GUI for the mode picked by the loaded team, then
 * closes the transition. One persistent instance carries pending ids, flags and load data between
 * these asynchronous steps, while static members report the current mode, replay state and revenge
 * log id to other code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine;
using Solmevio;
using Dorvenex.Events;
using Solmevio.Dorvenex.Matchmaking;
using Solmevio.Logs;
using Solmevio.Prng;
using Solmevio.Replays;
using Solmevio.Security;
using Solmevio.Services;
using FrbSegmentationLib;

/// <summary>
/// Scene-switching controller kept alive across scene loads; most of its state lives on the
/// instance returned by GetInstance, while the replay flag, the scene-reuse switch and the revenge
/// log id are static.
/// </summary>
public class GameModeChanger : MonoBehaviour
{
	// Kind of Singleton
	private static GameModeChanger m_instance
		= null
		;
	// Scene loading
	protected AsyncOperation m_pLoadLevelOperation
		= null
		;
	/// <summary>
	/// Bundle of JSON strings and a team that LoadLevel stores and PostLevelLoad consumes; any
	/// field a caller does not fill keeps the string "none", which is handed to the loaders as is.
	/// The team goes to SceneBuildingInfo.LoadBuildings, and IsManaging, IsFighting and IsVisiting
	/// test the loaded team for TEAM_1, TEAM_2 and TEAM_3.
	/// </summary>
	public struct LoadBaseData_e
	{
		/// <summary>
		/// Compressed building layout; PostLevelLoad runs it through CompressUtility with the
		/// BUILDS type before loading it.
		/// </summary>
		public string m_sJsonTowerToLoad;
		public string m_sJsonTaskToLoad;
		public string m_sJsonArmyToLoad;
		public string m_sJsonResearchToLoad;
		public string m_sJsonPlayerInfo;
		public string m_sJsonDefendersInfo;
		public string m_sJsonCollectableInfo;
		public string m_sJsonClanArmy;
		public string m_sJsonClanDefenders;

		public TeamType m_eTeamToLoad;

		/// <summary>
		/// Constructor for a full own-base load; defenders, collectables and both clan fields start
		/// as "none".
		/// </summary>
		public LoadBaseData_e( string sJsonTowerToLoad, string sJsonTaskToLoad, string sJsonArmyToLoad, string sJsonResearchToLoad, string sJsonPlayerInfo, TeamType eTeamToLoad )
		{
			m_sJsonTowerToLoad = sJsonTowerToLoad;
			m_sJsonTaskToLoad = sJsonTaskToLoad;
			m_sJsonArmyToLoad = sJsonArmyToLoad;
			m_sJsonResearchToLoad = sJsonResearchToLoad;
			m_sJsonPlayerInfo = sJsonPlayerInfo;
			m_eTeamToLoad = eTeamToLoad;

			m_sJsonDefendersInfo = "none";
			m_sJsonCollectableInfo = "none";
			m_sJsonClanArmy = "none";
			m_sJsonClanDefenders = "none";
		}

		/// <summary>
		/// Team-only constructor; callers fill only the JSON they have, for example a visit sets
		/// towers, tasks and defenders, and a replay load leaves every field at "none".
		/// </summary>
		public LoadBaseData_e ( TeamType team )
		{
			m_eTeamToLoad = team;
			m_sJsonTowerToLoad = "none";
			m_sJsonTaskToLoad = "none";
			m_sJsonArmyToLoad = "none";
			m_sJsonPlayerInfo = "none";
			m_sJsonResearchToLoad = "none";
			m_sJsonDefendersInfo = "none";
			m_sJsonCollectableInfo = "none";
			m_sJsonClanArmy = "none";
			m_sJsonClanDefenders = "none";
		}

		public void Validate()
		{
		}
	};

	// Info to load
	protected int m_iPlayerToLoad = -2; // -2: no opponent
	/// <summary>
	/// Data for the load in progress: LoadLevel overwrites it, PostLevelLoad reads it, and
	/// LoadBattle reuses it with the team switched to TEAM_2.
	/// </summary>
	protected LoadBaseData_e m_LoadBaseData;
	/// <summary>
	/// Set by RetrieveResources and by a deferring MatchMaking pass; other code reads it through
	/// the static IsRevenge.
	/// </summary>
	protected bool m_bIsRevenge;
	/// <summary>
	/// Free-matchmaking flag captured together with the pending opponent id and reset once the
	/// opponent request has been sent.
	/// </summary>
	protected bool m_bFreeMatchMaking = false;
	/// <summary>
	/// Chooses how an opponent-not-found or timeout error is handled: while true the player's own
	/// base is requested again instead of showing an error popup. It turns true when an opponent
	/// response is parsed and false when free matchmaking starts.
	/// </summary>
	protected bool m_bReloadBase = false;

	// Loading states
	protected bool m_bLoadingLevel
		= false
		;
	/// <summary>
	/// Battle pause state exposed through IsBattlePaused.
	/// </summary>
	protected bool m_bGamePaused
		= false
		;
	/// <summary>
	/// Accumulates paused time across SetBattlePaused calls; OnLevelWasLoaded drops it, so the
	/// count restarts in each scene.
	/// </summary>
	protected Stopwatch m_pPausedTimer
		= null
		;

	// Loading scene editor
	protected bool _sg_m_bAsEditor
		= false
		;

	// Loading with GUI transition
	protected string m_sSceneName
		= string.Empty
		;

	/// <summary>
	/// Offer triggers queued by EnqueueOfferTrigger; fired at the end of a management load when no
	/// tutorial is shown, then emptied.
	/// </summary>
	public Dictionary<OfferTriggerDefs, string> m_TriggerOnFinishLoad = new Dictionary<OfferTriggerDefs, string>();
	/// <summary>
	/// Time.time at which the last opponent request was sent; the response handlers subtract it
	/// from the current time.
	/// </summary>
	private float m_fTime = 0.0f;

	public static bool m_bAlwaysRunBoss = false;
		
	private Rect rect = new Rect(0, 0, 150, 50);
	/// <summary>
	/// Recording parsed by OnLoadReplayWithSucess and handed to the replay player in PostLevelLoad.
	/// </summary>
	public  ReplayRecording m_pCurrentRecording
		= null
		;
	/// <summary>
	/// Static, so it outlives the instance; set when an accepted replay starts loading and cleared
	/// when the player's own base is loaded in WaitValidateLocalSave.
	/// </summary>
	private static bool bIsReplay
		= false
		;
	/// <summary>
	/// When true, LoadLevel does not reload PrototypeScene if it is already the loaded scene and
	/// resets it in place instead.
	/// </summary>
	private static bool AvoidReloadScene = false
		;
	/// <summary>
	/// Battle id kept for LoadReplay so that the parameterless overload, re-entered from the
	/// transition popup callback, still knows which replay to fetch.
	/// </summary>
	protected int m_iReplayBattleId
		= -1
		;
	protected string m_sFilePath;
	private static WebServiceScript.ResultHandler m_pPendingResultHandler;
	/// <summary>
	/// Attack log id for a resources-retrieval attack, -1 meaning none; MatchMaking, LoadMission
	/// and the failure paths of the revenge flow reset it, and GetRevengeLogId exposes it.
	/// </summary>
	private static int m_iAttacklogID = -1;
	
	/// <summary>
	/// Returns the cached instance, else one found in the scene, else a new GameObject carrying the
	/// component; Awake then keeps that object across scene loads, so later calls get the same one.
	/// </summary>
	public static GameModeChanger GetInstance()
	{
		if( m_instance == null )
		{
			// Find the instance of this game object
			m_instance
				= ( GameModeChanger )FindObjectOfType( typeof( GameModeChanger ) );
			if( m_instance == null )
			{
				// We are not exist?
				// No problem! Let's instantiate ourselves
				m_instance
					= (new GameObject( "GameModeChanger" ).AddComponent< GameModeChanger >())
					;
			}
		}
		return m_instance;
	}
	/// <summary>
	/// Drops only the static reference; the GameObject stays, and the next GetInstance finds it
	/// again through FindObjectOfType.
	/// </summary>
	public static void Clear()
	{
		m_instance = null;
	}

	protected void Awake () 
	{
		// Without this, the object, its running coroutines and the web callbacks that point to it
		// would be destroyed by the very scene load it starts.
		DontDestroyOnLoad( this.gameObject );
	}

	/// <summary>
	/// Unity calls this after each scene load. PostLevelLoad starts only when the load came from
	/// this class, recognised by a pending m_pLoadLevelOperation, and fighting units are cleared
	/// first so the new scene does not see stale ones.
	/// </summary>
	protected void OnLevelWasLoaded()
	{
		if( m_pLoadLevelOperation != null )
		{
			// must clear in-house fighting unit list
			GameWorld.GetUnitsManager ().ClearFightingUnits ();
			StartCoroutine( PostLevelLoad( false ) );
		}
		// Dropping the stopwatch restarts the paused-time count for the new scene.
		m_pPausedTimer = null;
	}

	public void PlayManagementSound()
	{
		DorvenexUtility.PlayBGM( "ManagementBGM" );
	}

	/// <summary>
	/// Shared end point of the load flows. A call made while a load is running is ignored, though
	/// BattleInspector is cleared before that check; m_bLoadingLevel stays true until the end of
	/// PostLevelLoad.
	/// </summary>
	public void LoadLevel( string sSceneName, LoadBaseData_e data )
	{
		BattleInspector.GetInstance().Clear();

		if( IsLoadingLevel() )
			return ;

		m_bLoadingLevel = true;
			
		m_LoadBaseData = data;

		// Load scene async
		if ( AvoidReloadScene ) {
			// With AvoidReloadScene set and PrototypeScene already open, no scene load happens:
			// PostLevelLoad(true) clears buildings, world and shadows itself and rebuilds from
			// m_LoadBaseData. Any other scene goes through the async load.
			if ( Application.loadedLevelName == sSceneName && sSceneName == "PrototypeScene" ) {
				Debug.Log( "Reload level data (not loading level again.." );
				StartCoroutine( PostLevelLoad( true ) );
			} else {
				m_pLoadLevelOperation = Application.LoadLevelAsync( sSceneName );
			}
		} else {
			m_pLoadLevelOperation = Application.LoadLevelAsync( sSceneName );
		}
	}

	/// <summary>
	/// Guards each load entry point. It returns true, letting the request go out now, when the UI
	/// managers do not exist yet or when the transition popup is open and done animating. Otherwise
	/// it opens the popup, registers callback to run once the popup has opened and returns false,
	/// so the caller stops and is re-entered on that second pass.
	/// </summary>
	public bool ReadyForRequestLoadBase( CommonDefs.SimpleCommand callback )
	{
		SceneChangingPopup popup = UIPopupManager.GetPopup<SceneChangingPopup>(false);
		if( UIPanelManager.instance == null || UIPopupManager.GetInstance() == null
			|| (popup && popup.IsOpen() && !popup.IsAnimating()) )
		{
            return true;
		}

		SceneChangingPopup pNewPopup = UIPopupManager.OpenPopup<SceneChangingPopup>();
		pNewPopup.AddDelegateOnOpen(callback);

		return false;
	}

	public void LoadMyBase()
	{
		// The first pass only opens the transition; the popup callback calls LoadMyBase again,
		// which then proceeds.
		if (!ReadyForRequestLoadBase(new CommonDefs.SimpleCommand(LoadMyBase)))
			return;

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, Solmevio.DataCollection.LoadingDataCollector.EventType.LOAD_MYBASE.ToString());

		RequestMyBaseData();
	}

	private void RequestMyBaseData()
	{
		// The chain runs clan info (for players with a clan id above 0), then game events, then
		// the base-data request; players without a clan skip the first step.
		if ( Player.GetInstance().GetData().GetClanId() > 0 )
			ClanInfoController.Instance.RequestClanInfo( Player.GetInstance().GetData().GetClanId(), new WebServiceScript.ResultHandler( OnLoadMyClanInfos ) );
		else
			SingletonClass<GameEventsManager>.GetInstance().CheckEvent( new CommonDefs.IntParameterCommand( OnLoadGameEventsInfos ) );
	}

	private void OnLoadMyClanInfos ( int passed, string act, string result, JsonObjectHelper resultJson )
	{
		// A failed clan request is only logged; the chain goes on to the events check.
		if ( passed == 0 )
			Debug.LogError( "Failed to load clan infos!" );

		SingletonClass<GameEventsManager>.GetInstance().CheckEvent( new CommonDefs.IntParameterCommand( OnLoadGameEventsInfos ) );
	}

	private void OnLoadGameEventsInfos ( int value )
	{
		// Sync preparation comes right before the base-data request, as in the other own-base
		// requests of this class.
		WebServiceHandler.GetInstance().PrepareForSync();
		WebServiceHandler.GetInstance().RequestMyBaseData( new WebServiceScript.ResultHandler( OnRequestPlayerBaseResponse ) );
	}
	
	public void LoadVisitor()
	{
		LoadVisitor (0);
	}

	/// <summary>
	/// A -1 id is ignored. The id is stored only while no load is pending (-2), so the re-entry
	/// from the popup callback, which passes 0 through the parameterless overload, keeps the
	/// original id.
	/// </summary>
	public void LoadVisitor( int id )
	{
		if ( id == -1 )
			return;
		
		if ( m_iPlayerToLoad == -2 )
		{
			m_iPlayerToLoad = id;

			// The server sync runs once, on the pass that stores the id.
			WebServiceHandler.GetInstance().SyncServer( -1, null );
		}

		if (!ReadyForRequestLoadBase(new CommonDefs.SimpleCommand(LoadVisitor)))
			return;

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, Solmevio.DataCollection.LoadingDataCollector.EventType.LOAD_VISITOR.ToString());

		WebServiceHandler.GetInstance().PrepareForSync();
		WebServiceHandler.GetInstance().RequestVisitorData(m_iPlayerToLoad, new WebServiceScript.ResultHandler( OnRequestVisitingBaseDataResponse ) );

		// Back to -2 so the next visit can store its own id.
		m_iPlayerToLoad = -2;
	}

	public void MatchMaking()
	{
		MatchMaking ( -1 );
	}
	
	/// <summary>
	/// Same two-pass scheme as LoadVisitor. Example: MatchMaking(42, true) stores 42 and true,
	/// opens the transition and returns; the popup then calls MatchMaking(), which passes -1, but
	/// 42 is kept because m_iPlayerToLoad is no longer -2, and the request goes out with it.
	/// </summary>
	public void MatchMaking( int opponent_id, bool bFree = false, bool bRevenge = false )
	{
		if ( m_iPlayerToLoad == -2 )
		{
			m_iPlayerToLoad = opponent_id;
			m_bFreeMatchMaking = bFree;
		}
	
		// A free match does not fall back to reloading the own base when no opponent is found.
		if ( m_bFreeMatchMaking )
			m_bReloadBase = false;

		if (!ReadyForRequestLoadBase(new CommonDefs.SimpleCommand(MatchMaking)))
		{
			// bRevenge is stored on the deferring pass only; the re-entry passes false and does
			// not reach this line.
			m_bIsRevenge = bRevenge;
			return;
		}

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, Solmevio.DataCollection.LoadingDataCollector.EventType.MATCHMAKING.ToString());

		// Request start time, read back by OnRequestOpponentResponse.
		m_fTime = Time.time;
		// With opponent caching on, the ids held by MatchmakingOpponentFilter are sent with the
		// request; the response handler adds each parsed opponent to that filter.
		if ( WebServiceHandler.GetInstance().m_ServerDefs.CacheOpponentsEnabled() )
			WebServiceHandler.GetInstance().RequestOpponent( m_iPlayerToLoad, m_bFreeMatchMaking, MatchmakingOpponentFilter.GetOpponentsIds(), new WebServiceScript.ResultHandler( OnRequestOpponentResponse ) );
		else 
			WebServiceHandler.GetInstance().RequestOpponent( m_iPlayerToLoad, m_bFreeMatchMaking, null, new WebServiceScript.ResultHandler( OnRequestOpponentResponse ) );
		
		// Pending state is reset as soon as the request is sent, before any answer arrives.
		m_iAttacklogID = -1;
		m_iPlayerToLoad = -2;
		m_bFreeMatchMaking = false;
	}
	
	public void MatchMakingTest()
	{
		WebServiceHandler.GetInstance().RequestTestOpponent( Player.GetInstance().GetData().GetId(), Player.GetInstance().GetData().GetTrophies(), new WebServiceScript.ResultHandler( OnRequestOpponentResponse ) );
	}

	public void printCached()
	{
	}
		
	/// <summary>
	/// Reloads the stored base data into PrototypeScene as the attacked team.
	/// </summary>
	public void LoadBattle()
	{
		m_LoadBaseData.m_eTeamToLoad = TeamType.TEAM_2;

		LoadLevel( "PrototypeScene", m_LoadBaseData );
	}

	public bool IsLoadingLevel()
	{
		return m_bLoadingLevel;
	}

	/// <summary>
	/// Queues welcome popups named in a server comma list, at most GetWelcomePopupsAllowed of them.
	/// Order numbers count down from the list length, so earlier names get higher numbers. Example:
	/// "A,B,C" with a limit of 2 gives A order 2 and B order 1 and stops before C, if both resolve
	/// and may show.
	/// </summary>
	protected void ProcessWelcomePopupQueue()
	{
		string sQueueOrderList = WebServiceHandler.GetInstance().m_ServerDefs.GetWelcomePopupOrder();
		int iMaxPopups = WebServiceHandler.GetInstance().m_ServerDefs.GetWelcomePopupsAllowed();
		int iCurrentPopup = 0;
		string[] vTypes = sQueueOrderList.Split(new char[] { ',' });
		int iTotal = vTypes.Length;
		int iOrder = iTotal;
		foreach (string type in vTypes)
		{
			if (iCurrentPopup >= iMaxPopups)
				break;
			iOrder--;
			UIPopup pPopup = null;
			// Type.GetType resolves the name as written; a name that does not resolve is skipped
			// but has already used up its order number, while only queued popups count toward the
			// limit.
			Type pPopupType = Type.GetType(type);
			if (pPopupType == null)
				continue;
			
			if( pPopup == null )
				pPopup = UIPopupManager.GetPopup( pPopupType, false );
			// A popup is queued only if it already exists, since GetPopup is called with false,
			// and MayShowQueue agrees.
			if (pPopup != null && pPopup.MayShowQueue())
			{
				pPopup.Queue(iOrder);
				iCurrentPopup++;
			}
		}
	}

	/// <summary>
	/// Runs after the new scene is in place, or straight from LoadLevel when PrototypeScene is
	/// reused. It loads the saved base or the replay, sets up the GUI and systems for the current
	/// mode, records replay data when enabled, waits for unused assets to unload, queues management
	/// popups, and closes the transition before clearing m_bLoadingLevel.
	/// </summary>
	protected IEnumerator PostLevelLoad( bool bLoadingNextAttack = false )
	{
		// Without a scene reload the previous battle's buildings, world and shadows are still
		// present, so they are removed here.
		if ( bLoadingNextAttack )
		{
			BuildingsInfoManager.ClearAllBuildings();
			GameWorld.GetInstance().ResetInstance();
			FS_ShadowManager.Manager().Clear();
		}

		// Two frames give the new scene's objects time to run their start-up before they are used.
		yield return null;
		yield return null;

		if( ( Application.loadedLevelName ).Contains( "Base Management" ) )
		{
			string sPrefabName = "PoolsManagementMode";
			GameObject pPrefab
				= DorvenexBundles.Load< GameObject >( DorvenexBundles.BUNDLES.Popups, sPrefabName )
				;
			if ( pPrefab != null )
				Instantiate ( pPrefab );
		}

		VelsaniaAudioList.GetInstance().m_bCanPlaySounds = true;
		// Clearing the operation makes GetProgess return 0 and keeps a later OnLevelWasLoaded from
		// starting this coroutine again for the same load.
		m_pLoadLevelOperation = null;
		BaseBuilding[] vLoadedBuildings = null;

		bool bHasTutorial = false;

		string builds = string.Empty;

		// Load bases
		if ( bIsReplay )
		{
			// A replay builds the scene from m_pCurrentRecording, and an exception there is logged
			// while loading continues; otherwise the base comes from m_LoadBaseData.
			ReplaySystem pReplaySystem
				= ReplaySystem.Instance
				;
			try
			{
				pReplaySystem.ReplayPlayer.InitializeReplay( m_pCurrentRecording );
			}
			catch ( Exception exx)
			{
				Debug.LogException( exx );
			}
		}
		else
		{
			CompressUtility cu = new CompressUtility( CompressUtility.COMPRESS_TYPE.BUILDS );
			// The decompressed layout is loaded for the data's team, and the created buildings are
			// kept for the layout recording near the end.
			builds = cu.DecompressJson( m_LoadBaseData.m_sJsonTowerToLoad );
			vLoadedBuildings = SceneBuildingInfo.LoadBuildings(builds, m_LoadBaseData.m_eTeamToLoad, false);
			// Defenders and clan defenders are loaded only when the owner is not a DummyPlayer, so
			// mission bases have none.
			if ( !IsSinglePlayer() )
			{
				SceneBuildingInfo.LoadDefendersFactory( m_LoadBaseData.m_sJsonDefendersInfo, ARMY_TYPE.Default );
				SceneBuildingInfo.LoadDefendersFactory( m_LoadBaseData.m_sJsonClanDefenders, ARMY_TYPE.Clan );
			}
			SceneBuildingInfo.LoadArmyData( m_LoadBaseData.m_sJsonArmyToLoad, false );
			SceneBuildingInfo.LoadBotResearch( m_LoadBaseData.m_sJsonResearchToLoad );
		}

		yield return null;

		ReplayVCR pVCR = null;

		if ( AchievementUnlockManager.Instance != null )
			AchievementUnlockManager.Instance.ClearAchievements ();

		// Map mode sent with OnMapChange: 0 manage, 1 visit, 2 fight. A replay leaves it at 0, but
		// the event is not sent in a replay.
		int iMapMode = 0;
		if( IsManaging() )
		{
			iMapMode = 0;
			// GUI
			DorvenexPanelManager pPanelManager
				= DorvenexPanelManager.GetInstance()
				;
			if( pPanelManager != null )
				pPanelManager.BringIn( DorvenexPanelManager.MENU_TYPE.ManagementMenu );

			PlayerInfo pPlayer
				= SceneBuildingInfo.GetOwnerPlayer()
				;
			// Collectable skins, the player's army and the clan army all come from the own-base
			// JSON held in m_LoadBaseData.
			SingletonClass<UnitsSkinManager>.GetInstance().LoadAvailableSkins(m_LoadBaseData.m_sJsonCollectableInfo) ;
			Player.GetInstance().SetArmyData( SceneBuildingInfo.GetArmyData() );
			// Load clan troops for online menu
			ArmyData pArmyData = new ArmyData();
			pArmyData.FromJson( m_LoadBaseData.m_sJsonClanArmy );
			Player.GetInstance().SetArmyDataClan( pArmyData );

			WebServiceHandler.bShowLoadingInGameStart = true;
			WebServiceHandler.GetInstance().m_ServerDefs.SetAnthillLevel( BuildingsInfoManager.GetInstance().GetMainHallLevel( false ) );
			// The answer goes to OnRequestFriendListResponse, which fills the social report and
			// invite-reward lists.
			WebServiceHandler.GetInstance().SocialPendingRequestsList( new WebServiceScript.ResultHandler( OnRequestFriendListResponse ) );

			string sTutorialData
				= Player.GetInstance().GetData().TutoData
				;
			// The tutorial string is passed by reference and may be altered before it reaches
			// StartTutorial.
			bHasTutorial
				= TutorialBaseManagement.HasTutorialToShow( ref sTutorialData )
				;
			if( bHasTutorial )
			{
				TutorialBaseManagement.StartTutorial( sTutorialData );
			}
			else
			{
				// With no base tutorial to show, the attack tip may start instead.
				CheckAttackTipTutorial();
			}

			ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			if ( pMenu != null )
			{
				BuildingsInfoManager.GetInstance().SetInfoGUI( pMenu );
				pPlayer.SetProfileGUI( pMenu );
				pMenu.SetPlayerInfo( pPlayer );

				foreach ( Achievement achieve in AchieveController.GetInstance().AchievementList )
				{
					if ( achieve != null && achieve.Unlocked == true && achieve.IsCollected == false )
					{
						pMenu.SetAchievementVisible( true, false );
						break;
					}
				}
			}
			else
			{
				pPlayer.SetProfileGUI( null );
			}

			// Mission data is cleared unless the base came from the editor path of
			// OnRequestResponseMission.
			if ( !_sg_m_bAsEditor )
				Player.GetInstance().SetMissionData( null );

			// Load daily quest event again in case it's not loaded ( tutorial )
			DailyQuestController.Initialize();

			bool bHasOnlineRewards = false;
			if ( WebServiceHandler.GetInstance().m_ServerDefs != null )
				bHasOnlineRewards = WebServiceHandler.GetInstance().m_ServerDefs.IsOnlineRewardEnabled();
			if ( bHasOnlineRewards )
				OnlineRewardController.SetEnabled( true );

			bool bHasPromotionCenter = false;
			if ( WebServiceHandler.GetInstance().m_ServerDefs != null )
				bHasPromotionCenter = WebServiceHandler.GetInstance().m_ServerDefs.IsPromotionCenterEnabled();
			if ( bHasPromotionCenter )
				EventPromotionController.SetEnabled( true );

			ShieldCooldownController.SetEnabled( true );

			SingletonClass<RewardCenterController>.GetInstance().RequestRewardList();

			// Trash state is read from the player's saved data only when the server enables it; in
			// a tutorial the reset seed is fixed first.
			bool bInitTrash = WebServiceHandler.GetInstance().m_ServerDefs.IsTrashBuildingEnabled();
			if (bHasTutorial)
			{
				SingletonClass<TrashManager>.GetInstance().SetResetSeed(893); // Deterministic trash so buildings don't end on top of it in the tutorial
			}

			if (bInitTrash)
			{
				string sJson = Player.GetInstance().GetData().TrashData;
				SingletonClass<TrashManager>.GetInstance().FromJson(sJson);
			}

			SingletonClass<ClanTroopDonationsController>.GetInstance().CheckPlayerDonationRequests();

			VisitingMenu.Clear();

			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingEnds, Solmevio.DataCollection.LoadingDataCollector.EventType.LOADING_TOTAL.ToString());
		}
		else if( IsVisiting() )
		{
			// Visitors see the owner's info in the visiting menu but get no profile GUI, and
			// building selection is locked.
			iMapMode = 1;
			// GUI
			DorvenexPanelManager pPanelManager
				= DorvenexPanelManager.GetInstance()
				;
			if( pPanelManager != null )
				pPanelManager.BringIn( DorvenexPanelManager.MENU_TYPE.VisitingMenu );

			VisitingMenu pMenu = PanelControllerBase.GetPanel<VisitingMenu>();
			if ( pMenu != null )
			{
				PlayerInfo pPlayer = SceneBuildingInfo.GetOwnerPlayer();
				pMenu.SetPlayerInfo( SceneBuildingInfo.GetOwnerPlayer() );
				pPlayer.SetProfileGUI( null );
			}

			// Disable touching when visiting
			ManagementInputReceiver pManager = ManagementInputReceiver.GetInstance();
			if ( pManager != null )
			{
				pManager.SetLockSelection( true );
			}
		}
		else if( IsFighting() && !bIsReplay )
		{
 			// Random scopes are set up before recording starts, so the recorded seed configuration
 			// is the one the battle uses.
 			PRNGOrganizer.Instance.InitializeAllScopes();

			// Recording needs the server switch and an opponent that is not a DummyPlayer; mission
			// battles are not recorded.
			bool bRecordReplay = false;
			if ( WebServiceHandler.GetInstance() != null )
				bRecordReplay = WebServiceHandler.GetInstance().m_ServerDefs.IsReplayEnabledRecord() && !IsSinglePlayer();
			if ( bRecordReplay )
			{
				pVCR = ReplaySystem.Instance.ReplayRecorder;
				pVCR.StartRecording();
				pVCR.RecordRandomSeedConfiguration(PRNGOrganizer.Instance.GetSeedConfiguration());
				pVCR.RecordDefenderPlayerData(SceneBuildingInfo.GetOwnerPlayer().ToJson());

				// Attacker data is the player's JSON plus the clan badge path and clan name when
				// the player has a clan.
				Hashtable pHasttable = Player.GetInstance().GetData().ToJsonHashtable();
				if (Player.GetInstance().GetData().HasClan() == true)
				{
					pHasttable[ "clan_logo_path" ] = ClanInfoController.Instance.ClanBadgePath;
					pHasttable[ "clan_name" ] = ClanInfoController.Instance.ClanName;
				}
				pVCR.RecordAttackerPlayerData(MiniJSON.JsonEncode(pHasttable));
			}

			// ready Army, to fight
			iMapMode = 2;

			// The army must be set here before the recorder reads it back through GetArmyDataAll.
			TroopsManager.GetInstance().SetAvailableArmy( Player.GetInstance().GetArmyData(), Player.GetInstance().GetArmyDataClan() );

			if ( bRecordReplay )
			{
				// Army and defenders data
				pVCR.RecordArmyData(TroopsManager.GetInstance().GetArmyDataAll().ToJson());
				pVCR.RecordDefensorData( m_LoadBaseData.m_sJsonDefendersInfo );
				pVCR.RecordDefensorClanData( m_LoadBaseData.m_sJsonClanDefenders );
				// Attackers data
				pVCR.RecordHeroType(Player.GetInstance().GetHeroInfo().GetHeroType());
				pVCR.RecordHeroInfo(Player.GetInstance().GetHeroInfo());
			}

			// Second battle tutorial (repeat)
			if ( TutorialMisc.MayShowTutorial( TUTORIAL_TYPE.Battle )
				&& TutorialMisc.MayShowTutorial( TUTORIAL_TYPE.SecondBattle )
				&& Player.GetInstance().GetData().TutoData != Defs.TUTORIAL_CLEAR
				&& Player.GetInstance().GetData().IsTutorialData( TUTORIAL_TYPE.PrepareBattle )
				&& SceneBuildingInfo.GetOwnerPlayer().GetId() == -991
				)
			{
				// Reached only when every condition above holds, including the owner id equal to
				// -991; the tutorial then starts only for a HERO_MAXIMUS hero at level 1 or below.
				HeroInfo pHeroInfo = Player.GetInstance().GetHeroInfo();
				if ( pHeroInfo != null && pHeroInfo.GetHeroType() == HeroType.HERO_MAXIMUS && pHeroInfo.GetLevel() <= 1 )
					TutorialMisc.GetInstance().StartTutorial( TUTORIAL_TYPE.SecondBattle );
			}

			// Singleplayer tutorial
			if ( IsSinglePlayer() )
			{
				// The first-level tutorial starts for mission level 0.
				MissionInfo pMissionInfo = Player.GetInstance().GetMissionInfo();
				if ( pMissionInfo != null && pMissionInfo.GetLevel() == 0 )
					TutorialMisc.GetInstance().StartTutorial( TUTORIAL_TYPE.SinglePlayerFirstLevel );
			}
			else
			{
				// A multiplayer attack stores the current session count as the latest attack
				// session, which CheckAttackTipTutorial compares against later.
				DorvenexGameSaver.SetSessionLatestAttack ( DorvenexGameSaver.GetSessionCount() );
			}

			if ( IsBossEvent() )
				EventsHelper.OnBossEventFound();
		}

		// Map-change event and the segment-based switch are skipped during a replay.
		if ( !bIsReplay )
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnMapChange, iMapMode);
			if (PlayerSegmentSystem.HasTag("Blustacks, Bluestack, PossibleCheater"))
				MelonHandler.SetEnabled(true);
		}

		// Task info
		SceneBuildingInfo.LoadAllTasksFromJson( m_LoadBaseData.m_sJsonTaskToLoad );

		// In a fight, vsync waits for every second vertical blank, buildings get one more frame
		// before BattleInspector reads them, and the battle music starts.
		if( IsFighting() )
		{
			// Enable vsync in fight
			QualitySettings.vSyncCount = 2;
			// Wait one frame ( to be sure all buildings were loaded/instanced )
			yield return null;
			// Let BattleInspector load buildings info too
			BattleInspector.GetInstance().OnPlayerBaseLoaded();
			DorvenexUtility.PlayBGM("InGame01");
		}

		if( IsManaging() )
		{
			// Start review achievements to unlock new ones
			AchieveController.GetInstance().ReviewAchievements();
		}

		// pVCR is set only when recording started above, so the building layout is saved once the
		// buildings exist.
		if ( pVCR != null )
		{
			string sBuildings = SceneBuildingInfo.SaveBuildings( vLoadedBuildings, null );
			pVCR.RecordBuildingLayout( sBuildings, m_LoadBaseData.m_eTeamToLoad, vLoadedBuildings );
		}

		UIPopupManager.RemovePopupsSingleton();

		// Workaround to understand why sometimes music is not playing
		yield return null;
		// Scheduled commands from the previous scene are dropped.
		Scheduler.Clear(false);

		// The coroutine waits frame by frame until Unity finishes unloading unused assets.
		AsyncOperation pUnloadResource = Resources.UnloadUnusedAssets();
		while( pUnloadResource.isDone == false )
		{
			yield return null;
		}
		// HACKS: This is not supposed to stay here, but since the music is not playing at the right time, let's do this
		PlayManagementSound();

		// Enable range displayer
		RangeDisplayer.Enable();

		if ( IsManaging() )
		{
			// The welcome screen stays off until the battle tutorial is completed.
			bool bHasWelcomeScreen = WebServiceHandler.GetInstance().m_ServerDefs.IsWelcomeScreenEnabled();
			if(!TutorialBattleSave.IsCompleted())
				bHasWelcomeScreen = false;
		
			// With a base tutorial the current session is stored as the welcome-screen session,
			// and CheckShield logs the attacks received, without showing a popup.
			if( bHasTutorial )
			{
				if ( bHasWelcomeScreen )
				{
					DorvenexGameSaver.SetWelcomeScreenSession( DorvenexGameSaver.GetSessionCount() );
				}
				CheckShield();
			}
			else
			{
				if( bHasWelcomeScreen )
				{
					int iLatestSession = DorvenexGameSaver.GetWelcomeScreenSession();
					int iCurrentSession = DorvenexGameSaver.GetSessionCount();
					// The what's-new request is sent only when the stored welcome-screen session
					// differs from the current session count.
					if ( iCurrentSession != iLatestSession )
					{
						// The coroutine waits on this flag. It is cleared when the response arrives,
						// whatever the result.
						bool bIsRequesting = true;
						// The answer may arrive frames later; the loop below polls bIsRequesting
						// so the welcome popups are queued before the transition closes.
						WebServiceHandler.GetInstance().RequestWhatsNew( new WebServiceScript.ResultHandler( delegate( int passed, string act, string result, JsonObjectHelper resultJson)
						{
							bIsRequesting = false;
							if( passed == 1 )
							{
								bIsRequesting = false;
								
								JsonObjectHelper hash = new JsonObjectHelper( resultJson.GetHastable( "result" ) );
								WelcomeScreenPopup pWelcomeScreen = UIPopupManager.GetPopup<WelcomeScreenPopup>();
								pWelcomeScreen.SetData( hash );
								pWelcomeScreen.SetAsFirstTime();
								// The welcome screen's order equals the length of the server popup
								// list, one above the highest order ProcessWelcomePopupQueue can
								// hand out. Example: a list of three names gives it 3 and the
								// others at most 2.
								int iOrder = WebServiceHandler.GetInstance().m_ServerDefs.GetWelcomePopupOrder().Split(new char[] { ',' }).Length;
								pWelcomeScreen.Queue( iOrder );
								
								if( hash.ContainsKey( "attacks_received" ) )
								{
									int attackNotSeenCount
										= 0
										;
									// -1 is the default when the value is missing; only a positive
									// count opens the social report and logs the attacks.
									attackNotSeenCount
										= hash.GetInt( "attacks_received", -1 )
										;
									if ( attackNotSeenCount > 0 )
									{
										UIPopupManager.Preload<SocialReportPopup>();
										SocialReportPopup pSocialReportTab = UIPopupManager.GetPopup<SocialReportPopup>();
										if ( pSocialReportTab != null )
											pSocialReportTab.SetAttacksReceived( attackNotSeenCount );
										TutorialBattleSave.LogAttackReceived( attackNotSeenCount );
									}
								}
								ProcessWelcomePopupQueue();
							}
						} ) );
								
						// Preloaded while the request is still in flight.
						UIPopupManager.Preload<WelcomeScreenPopup>();
								
						while( bIsRequesting ){
							yield return null;
						}
					}
				}
				else
				{
					// Open notice popup if not the same description
					if ( NoticePopup.HasChangedNoticeDescription() )
					{
						// The notice popup is queued only when its description has changed.
						NoticePopup pNoticePopup = UIPopupManager.GetPopup<NoticePopup>();
						if ( pNoticePopup != null ){
							pNoticePopup.Queue(null, 0);
						}
					}

					// Open daily popup if has reward
					if ( LoginDailyReward.GetInstance().HasReward() )
					{
						// Daily and login-time reward popups share order 2; the time reward popup
						// gets its reward data before being queued.
						LoginDailyRewardPopup pDailyPopup = UIPopupManager.GetPopup<LoginDailyRewardPopup>();
						if ( pDailyPopup != null )
							pDailyPopup.Queue( 2 );
					}

					LoginRewardData _data;
					// Open login time reward popup if has reward
					if ( LoginTimeReward.GetInstance().HasReward( out _data) )
					{
						LoginTimeRewardPopup pDailyPopup = UIPopupManager.GetPopup<LoginTimeRewardPopup>();
						if ( pDailyPopup != null )
						{
							// Set reward data
							pDailyPopup.SetRewardData( _data );
							pDailyPopup.Queue( 2 );
						}
					}
				}

				if( TutorialBattleSave.IsCompleted() )
				{
					// Check for event with banner
					GameEventsManager pEventsManager = SingletonClass<GameEventsManager>.GetInstance();
					// The banner is queued once per event, for double-XP, boss and warlord events
					// only.
					if ( ( pEventsManager.GetCurrentEventType() == GameEventsManager.EVENT_TYPE.DOUBLE_XP ||
						pEventsManager.GetCurrentEventType() == GameEventsManager.EVENT_TYPE.BOSS ||
						pEventsManager.GetCurrentEventType() == GameEventsManager.EVENT_TYPE.WARLORD ) && !pEventsManager.HasAlreadyShowedBannerEventPopup() )
					{
						// Show banner popup
						BannerEventPopup pBannerEventPopup = UIPopupManager.GetPopup<BannerEventPopup>();
						pBannerEventPopup.SetEventType( pEventsManager.GetCurrentEventType(), pEventsManager.CurrentEventTotalDuration() );
						pBannerEventPopup.SetTimeLeft( DorvenexUtility.TicksToSeconds( pEventsManager.CurrentEventRemainingTime() ) );
						pBannerEventPopup.Queue( null, 0 );
					}

					// Check for reward collection
					if ( pEventsManager.HasEventData() )
					{
						if ( pEventsManager.HasRewardToCollect() == GameEventsManager.EVENT_TYPE.TOURNAMENT )
						{
							EventRewardPopup pPopup = UIPopupManager.GetPopup<EventRewardPopup>();
							if( pPopup != null )
							{
								pPopup.SetEventType( GameEventsManager.EVENT_TYPE.TOURNAMENT );
								pPopup.SetTitle( Lokaki.GetText( "Event_Name_Tournament" ) );
								// Check clan ranking
								int iPrize = 0;
								// A clan prize applies only to clan members: the league's prize
								// table is indexed by rank minus one, so rank 1 reads vPrizes[0].
								// Without a clan the prize stays 0.
								if ( ClanInfoController.Instance.ClanId > 0 )
								{
									int[] vPrizes = WebServiceHandler.GetInstance().m_ServerDefs.GetTournamentPrizeValues( ClanInfoController.Instance.LeagueLevel );
									int iRank = pEventsManager.GetEventRewardRank();
									iPrize = vPrizes[ iRank - 1 /* 'Cause rank starts in 1 */];
								}
								pPopup.SetClanRewardAmount( iPrize );
								pPopup.SetPlayerRewardAmount( pEventsManager.GetEventReward() );
								pPopup.SetDescription( Lokaki.GetText( "Event_Moment_TournamentRewarded" ) + " " + pEventsManager.GetEventRewardRank().ToString() );

								pPopup.Queue( null, 0 );
							}
						}
						else if ( pEventsManager.HasRewardToCollect() == GameEventsManager.EVENT_TYPE.BOSS )
						{
							EventRewardPopup pPopup = UIPopupManager.GetPopup<EventRewardPopup>();
							if( pPopup != null )
							{
								pPopup.SetEventType( GameEventsManager.EVENT_TYPE.BOSS );
								pPopup.SetTitle( Lokaki.GetText( "Event_Name_BossEvent" ) );
								pPopup.SetPlayerRewardAmount( pEventsManager.GetEventReward() );
								pPopup.SetDescription( Lokaki.GetText( "Event_Moment_BossRewarded" ) + " " + pEventsManager.GetEventRewardRank().ToString() );
								pPopup.Queue( null, 0 );
							}
						}
						else if ( pEventsManager.HasRewardToCollect() == GameEventsManager.EVENT_TYPE.WARLORD )
						{
							EventRewardPopup pPopup = UIPopupManager.GetPopup<EventRewardPopup>();
							if( pPopup != null )
							{
								pPopup.SetEventType( GameEventsManager.EVENT_TYPE.WARLORD );
								pPopup.SetTitle( Lokaki.GetText( "Event_Name_WarlordEvent" ) );
								// Warlord clan reward comes from game data by rank, unlike the
								// tournament's server prize table.
								pPopup.SetClanRewardAmount( GameDataReader.GetWarlordRewardValue( pEventsManager.GetEventRewardRank() ) );
								pPopup.SetPlayerRewardAmount( pEventsManager.GetEventReward() );
								pPopup.SetDescription( Lokaki.GetText( "Event_Moment_BossRewarded" ) + " " + pEventsManager.GetEventRewardRank().ToString() );
								pPopup.Queue( null, 0 );
							}
						}
					}

					// Check if shall show privacy policy popup once per launch
					PrivacyPolicyManager.CheckPrivacyWasShown();
				}
			}
			
			// A level-up popup is queued when the hero used in battle now has a higher level than
			// the battle snapshot; the popup's contents are filled when it opens, in
			// OnOpenQueuedLevelUpPopup.
			bool bOpenLevelup = false;
			HeroInfo pPrev
				= Player.GetInstance().GetHeroInfoBattle()
				;
			HeroInfo pCur = null;
			if ( pPrev != null )
			{
				pCur = Player.GetInstance().GetHeroData().GetHeroInfo( pPrev.GetHeroType() );
			}
			ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			if ( pCur != null && pPrev != null && pCur.GetHeroType() == pPrev.GetHeroType() )
			{
				int iLevelDif
					= pCur.GetLevel() - pPrev.GetLevel()
					;
				if ( iLevelDif > 0 )
				{
					bOpenLevelup = true;
				}
			}
			if ( bOpenLevelup && pPrev != null )
			{
				HeroLevelUpPopup pPop = UIPopupManager.GetPopup < HeroLevelUpPopup >();
				pPop.Queue( new UIPopupManager.DelegateCommand( OnOpenQueuedLevelUpPopup ), 0);

				// The management menu is hidden behind the level-up popup only when the server
				// asks for it, no tutorial runs, the popup manager is not free and the menu
				// exists.
				if( WebServiceHandler.GetInstance().m_ServerDefs.IsHideMenuOnLevelUp() && !bHasTutorial && !UIPopupManager.GetInstance().IsFreePopup() && pMenu != null )
				{
					pMenu.gameObject.SetActive( false );
				}
			}

			CheckClanWar();

			if ( AchievementUnlockManager.Instance != null )
			{
				if(AchievementUnlockManager.Instance.HasToShowAnim()){
					// Delay a bit because of heroe's levelup popup
					Scheduler.Execute( new CommonDefs.SimpleCommand(ManagementAchieveUnlockAnim), 1.0f );
				}
			}
			
			
			Player pPlayer = Player.GetInstance();
			HeroData pHeroData = pPlayer.GetHeroData();
			pHeroData.CheckCancelBoost();
			
			// Push notifications are rescheduled from the new state and the app badge is reset.
			PushNotificationEvents.ActiveShield( true );
			PushNotificationEvents.UpdatePlayerInactivity();
			PushNotificationEvents.UpdateLoginTimeReward();
			PushNotificationEvents.UpdateTiredHero();
			PNManager.ClearApplicationBadge();
			PNManager.BadgeOrderReset();

			WW.debug.log( WW.debug.cat.LOG, "IsTutorial?  [" + (!bHasTutorial) + "] Initiliezed? [" + (!InGameChat.IsInitialized()) + "]" );
			InGameChat.Initialize(); // To avoid conflict with disabled GUI


			SingletonClass<OffersManager>.GetInstance().ValidateItems();
			// Queued offer triggers fire only outside a tutorial; the queue is emptied either way,
			// so a trigger queued before a tutorial load is dropped.
			if (!bHasTutorial && m_TriggerOnFinishLoad.Count > 0)
			{
				foreach (OfferTriggerDefs eTrigger in m_TriggerOnFinishLoad.Keys)
					OfferTriggerEvents.OnQueuedTriggerPass(eTrigger, m_TriggerOnFinishLoad[eTrigger]);
			}
			m_TriggerOnFinishLoad.Clear();
		}

		// Close transition
		yield return null;

		// Close returns false when the close animation cannot run; the popup is then hidden
		// directly. OnManagementLoadFinished fires only after a normal close in management.
		SceneChangingPopup popup = UIPopupManager.GetPopup<SceneChangingPopup>( false );
		if (popup != null)
		{
			if (popup.Close())
			{
				//Transtion closed OK
				if (IsManaging())
				{
					RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnManagementLoadFinished);
				}
			}
			else
			{
				//Cannot close transition (maybe dont have CloseTransition anim clip or CloseTransition Key) but we have to guarantee the popup to close right now
				//So we just disable it
				popup.gameObject.SetActive(false);
			}
		}
		// After an in-place battle reset, the battle HUD's navigation buttons are turned back on.
		if ( bLoadingNextAttack )
		{
			BattleHudController p = PanelControllerBase.GetPanel<BattleHudController>();
			if ( p != null )
				p.SetNavBtnsEnabled( true );
		}
		// From here LoadLevel accepts a new load.
		m_bLoadingLevel = false;

		// Replay playback starts only once the scene is fully set up.
		if ( bIsReplay )
		{
			ReplaySystem.Instance.ReplayPlayer.Play ();
		}
	}

	/// <summary>
	/// Asks the server what's new and logs the count of attacks received, defaulting to 0, without
	/// showing anything.
	/// </summary>
	public void CheckShield ()
	{
		WebServiceHandler.GetInstance().RequestWhatsNew( new WebServiceScript.ResultHandler( delegate( int passed, string act, string result, JsonObjectHelper resultJson)
		{
			if( passed == 1 )
			{
				JsonObjectHelper hash = new JsonObjectHelper( resultJson.GetHastable( "result" ) );
				if( hash.ContainsKey( "attacks_received" ) ) 
				{
					int attackNotSeenCount = 0;
					attackNotSeenCount = hash.GetInt( "attacks_received", 0 );
					
					TutorialBattleSave.LogAttackReceived(attackNotSeenCount);
				}
			}
		} ) );
	}

	/// <summary>
	/// Refreshes friends, then for clan members requests clan info, war requests and the war-end
	/// check, updates the clan-joined achievement and preloads the clan menu; without a clan it
	/// hides the clan notification on the management menu.
	/// </summary>
	public static void CheckClanWar ()
	{
		FriendsManager.Instance.GetFriendsList();
		if ( Player.GetInstance().GetData().GetClanId() > 0 )
		{
			ClanInfoController.Instance.RequestClanInfo( Player.GetInstance().GetData().GetClanId(), null );
			ClanInfoController.Instance.LoadWarRequests();
			ClanInfoController.Instance.CheckWarEnd();
			AchieveController.GetInstance().UpdateAchievement( AchievementDefs.EVENT_TYPE.CLAN_JOINED, 1, false );
			UIPopupManager.Preload<ClanMenuPopup>();
		}
		else
		{
			ManagementMenu pManagementPanel = PanelControllerBase.GetPanel<ManagementMenu>();
			if ( pManagementPanel != null )
				pManagementPanel.SetClanNotificationVisible( false, false );
		}
	}

	/// <summary>
	/// The three mode checks read SceneBuildingInfo's loaded team: TEAM_1 manage, TEAM_3 visit,
	/// TEAM_2 fight.
	/// </summary>
	public static bool IsManaging()
	{
		if ( SceneBuildingInfo.GetLoadedTeam() == TeamType.TEAM_1 )
			return true;
		return false;
	}
	public static bool IsVisiting()
	{
		if ( SceneBuildingInfo.GetLoadedTeam() == TeamType.TEAM_3 )
			return true;
		return false;
	}
	/// <summary>
	/// A battle tutorial running in a fight counts as fighting whatever the team.
	/// </summary>
	public static bool IsFighting()
	{
		if ( SceneBuildingInfo.GetLoadedTeam() == TeamType.TEAM_2 )
			return true;
		if ( TutorialBattle.IsRunningOnFight() )
			return true;
		return false;
	}
	/// <summary>
	/// True when a battle tutorial runs, when the player's tutorial data still has a base tutorial
	/// to show, or when a tutorial popup is open.
	/// </summary>
	public static bool IsTutorial()
	{
		if ( TutorialBattle.IsRunning() )
			return true;

		if ( Player.GetInstance() != null && Player.GetInstance().GetData() != null && Player.GetInstance().GetData().TutoData != null )
		{
			string sTutorialData
				= Player.GetInstance().GetData().TutoData
				;
			if ( TutorialBaseManagement.HasTutorialToShow( ref sTutorialData ) )
				return true;
		}

		var pTutorialPop
			= UIPopupManager.GetPopup< TutorialPopup >( true )
			;
		if ( pTutorialPop == null || pTutorialPop.IsOpen() == false )
			return false;

		return true;
	}
	/// <summary>
	/// Mission battles set a DummyPlayer as owner in OnRequestResponseMission, which is what this
	/// test detects.
	/// </summary>
	public static bool IsSinglePlayer()
	{
		if ( SceneBuildingInfo.GetOwnerPlayer() is DummyPlayer )
			return true;

		return false;
	}

	public static bool IsBossEvent()
	{
		if ( Player.GetInstance().GetMissionInfo() == null )
			return false;

		return ( Player.GetInstance().GetMissionInfo().GetMissionType() == MISSION.BossEvent );
	}

	/// <summary>
	/// Reads the instance field without creating an instance; false when none exists.
	/// </summary>
	public static bool IsRevenge()
	{
		if( m_instance != null )
			return m_instance.m_bIsRevenge;
		return false;
	}

	/// <summary>
	/// Starts the async load of m_sSceneName; keeping the operation lets OnLevelWasLoaded run
	/// PostLevelLoad afterwards.
	/// </summary>
	protected void OnEndGUITransition()
	{
		m_pLoadLevelOperation = Application.LoadLevelAsync( m_sSceneName );
	}

	/// <summary>
	/// On failure the player's own base is requested instead, sending the player home. On success
	/// the visited base loads as TEAM_3 into Base Management with towers, tasks and defenders only.
	/// </summary>
	void OnRequestVisitingBaseDataResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if( passed == 0 )
		{
			WebServiceHandler.GetInstance().PrepareForSync();
			WebServiceHandler.GetInstance().RequestMyBaseData(new WebServiceScript.ResultHandler( OnRequestPlayerBaseResponse ) );
			return;
		}

		Hashtable hash = resultJson.GetHastable( "result" );

		BaseData data = new BaseData();
		data.ParseResponse( hash );

		GameModeChanger.LoadBaseData_e loadBaseData = new GameModeChanger.LoadBaseData_e( TeamType.TEAM_3);
		loadBaseData.m_sJsonTowerToLoad = data.BuildsSave;
		loadBaseData.m_sJsonTaskToLoad = data.TaskSave;
		loadBaseData.m_sJsonDefendersInfo = data.GetDefendersSave();

		SceneBuildingInfo.SetOwnerPlayer( data.PlayerSave );
		SceneBuildingInfo.SetHeroInfo( data.HeroSave );

		LoadLevel( "Base Management", loadBaseData );
	}

	/// <summary>
	/// Loads the player's own base as TEAM_1. The steps run in order: parse the answer, wait for
	/// local-save validation, copy the save fields, apply player data, wait for clan members when
	/// in a clan, decompress and apply hero data, then reset owner info and the replay flag and
	/// load.
	/// </summary>
	IEnumerator WaitValidateLocalSave( string act, string result, JsonObjectHelper resultJson )
	{
		Hashtable hash = resultJson.GetHastable( "result" );
		BaseData data = new BaseData();
		data.ParseResponse( hash );

		// Save fields are read from data only after this coroutine has finished.
		yield return StartCoroutine( data.ValidateWithLocalSave() );

		GameModeChanger.LoadBaseData_e loadBaseData
			= new GameModeChanger.LoadBaseData_e( TeamType.TEAM_1)
			;
		loadBaseData.m_sJsonTowerToLoad = data.BuildsSave;
		loadBaseData.m_sJsonTaskToLoad = data.TaskSave;
		loadBaseData.m_sJsonArmyToLoad = data.ArmySave;
		loadBaseData.m_sJsonResearchToLoad = data.ResearchSave;
		loadBaseData.m_sJsonDefendersInfo = data.GetDefendersSave();
		loadBaseData.m_sJsonCollectableInfo = data.CollectableSave;
		loadBaseData.m_sJsonClanArmy = data.GetClanArmySave();
		loadBaseData.m_sJsonClanDefenders = data.GetClanDefendersSave();

		// Player data has to be applied first, because HasClan and GetClanId are read from it just
		// below.
		Player.GetInstance().GetData().FromJson( data.PlayerSave );
		// Download clan badge if has clan
		if ( Player.GetInstance().GetData().HasClan() )
		{
			// The lambda clears the flag on any answer, success or failure, so the wait ends once
			// the members request returns.
			bool bWaitingClanDownload = true;
			int iClanId = Player.GetInstance().GetData().GetClanId();
			ClanInfoController.Instance.RequestMembersInfo( Player.GetInstance().GetData().GetClanId(), new WebServiceScript.ResultHandler( ( int iPass, string sAct, string sResult, JsonObjectHelper pResult ) => { bWaitingClanDownload = false; } ) );
			while ( bWaitingClanDownload == true )
			{
				yield return null;
			}
		}

		HeroData pHeroData = new HeroData();

		// The hero save is compressed with the HERO scheme.
		CompressUtility cu = new CompressUtility( CompressUtility.COMPRESS_TYPE.HERO );
		string hero_save = cu.DecompressJson( data.HeroSave );

		pHeroData.FromJson( hero_save );

		// Refund player for hero max cost
		SingletonClass<GameEventsManager>.GetInstance().RefundPlayerCoffee( pHeroData );
		// Unlock heroes before event and add quest to it, if any
		SingletonClass<GameEventsManager>.GetInstance().CheckTryHeroEvent( pHeroData, Player.GetInstance().GetData() );

		Player.GetInstance().SetHeroData( pHeroData );

		// Owner and hero info left from a visit or attack are replaced with "none".
		SceneBuildingInfo.SetOwnerPlayer( "none" );
		SceneBuildingInfo.SetHeroInfo( "none" );
		// Loading the own base ends replay mode.
		bIsReplay = false;

		LoadLevel( "Base Management", loadBaseData );
	}

	/// <summary>
	/// A failed answer stops here with no further action; a successful one continues in
	/// WaitValidateLocalSave.
	/// </summary>
	void OnRequestPlayerBaseResponse( int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if( passed == 0 )
		{
			return;
		}
		StartCoroutine( WaitValidateLocalSave( act, result, resultJson ) );
	}

	/// <summary>
	/// Drops the player's shield, then opens the find-match popup on its hero section.
	/// </summary>
	void OnClickBreakShieldPlayerOnline()
	{
		WebServiceHandler.GetInstance().DisableShield();
		FindMatchPopup pPopup = UIPopupManager.OpenPopup <FindMatchPopup>();
		if ( pPopup != null )
		{
			pPopup.SetSection( FindMatchPopup.MENU_SECTION.Hero );
		}
	}

	public void OnClickPopupPlayerOnline()
	{
		FindMatchPopup pPopup = UIPopupManager.OpenPopup <FindMatchPopup>();
		if ( pPopup != null )
		{
			pPopup.SetSection( FindMatchPopup.MENU_SECTION.Hero );
		}
	}

	/// <summary>
	/// Handles the matchmaking answer. On failure it stops the request timeout, picks a message by
	/// the server error string, clears the cached enemy list and plays the management music. On
	/// success it loads either a boss mission or the opponent's base as TEAM_2.
	/// </summary>
	void OnRequestOpponentResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		float fTime = Time.time - m_fTime;

		if (passed == 0 )
		{
			JsonObjectHelper json = new JsonObjectHelper( result );
			string error = string.Empty;
			WebServiceHandler.GetInstance().StopTimeOut( act );

			// kill scene changing popup, if opened
			SceneChangingPopup popup
				= UIPopupManager.GetPopup< SceneChangingPopup >( false );

			// Error details come from the raw result text parsed as JSON; when it does not parse,
			// no popup is shown, but the cache clear and music below still run.
			if ( json.IsInitialized() )
			{
				error = json.GetString( "error");

				// A timeout shows up as the result text itself. While m_bReloadBase is true the
				// own base is requested again instead of showing the error.
				if ( error == "ERROR_OPPONENT_NOT_FOUND" || result == "TIME_OUT" )
				{
					WebServiceScript.GetInstance().StopRequests();

					if ( !m_bReloadBase )
					{
						if ( popup != null )
							popup.Close();

						GenericPopup generic
							= GenericPopup.Spawn()
							;
						string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentNotFound" );
						string sNext = Lokaki.GetText ( "GlobalLabel_BtnSearchOnline" );
						string sCancel = Lokaki.GetText ( "GlobalLabel_BtnSearchOnline" );
						generic.ShowConfirm( sText, new CommonDefs.SimpleCommand( OnClickPopupPlayerOnline ), sNext );
					}
					else
					{
						WebServiceHandler.GetInstance().PrepareForSync();
						WebServiceHandler.GetInstance().RequestMyBaseData( new WebServiceScript.ResultHandler( OnRequestPlayerBaseResponse ) );
					}
				}
				else if ( error == "ERROR_OPPONENT_IS_ONLINE" )
				{
					if ( popup != null )
						popup.Close();

					GenericPopup generic
						= GenericPopup.Spawn()
						;
					string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentIsOnline" );
					string sNext = Lokaki.GetText ( "GlobalLabel_OK" );
					string sCancel = Lokaki.GetText ( "GlobalLabel_Cancel" );
					generic.ShowConfirm( sText, new CommonDefs.SimpleCommand( OnClickPopupPlayerOnline ), sNext );
				}
				else if (error == "ERROR_OPPONENT_IS_UNDER_ATTACK" )
				{
					if ( popup != null )
						popup.Close();

					GenericPopup generic
						= GenericPopup.Spawn()
						;
					string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentCurrentlyUnderAttack" );
					string sNext = Lokaki.GetText ( "GlobalLabel_OK" );
					string sCancel = Lokaki.GetText ( "GlobalLabel_Cancel" );
					generic.ShowConfirm( sText, new CommonDefs.SimpleCommand( OnClickPopupPlayerOnline ), sNext );
				}
				else if (error == "ERROR_OPPONENT_IS_UNDER_SCOUT" )
				{
					if ( popup != null )
						popup.Close();

					GenericPopup generic
						= GenericPopup.Spawn()
						;
					string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentCurrentlyUnderScout" );
					string sNext = Lokaki.GetText ( "GlobalLabel_OK" );
					string sCancel = Lokaki.GetText ( "GlobalLabel_Cancel" );
					generic.ShowConfirm( sText, new CommonDefs.SimpleCommand( OnClickPopupPlayerOnline ), sNext );
				}
				else if ( error == "ERROR_PLAYER_HAS_SHIELD" )
				{
					if ( popup != null )
						popup.Close();
					
					// The shield duration is stored only when positive; the yes/cancel popup
					// offers to break the shield through OnClickBreakShieldPlayerOnline.
					int iShieldLeft = json.GetInt( "shield_duration", -1 );
					
					if( iShieldLeft > 0 )
					{
						Player.GetInstance().GetData().SetShieldStatus( enabled, iShieldLeft );
					}
					
					GenericPopup generic = GenericPopup.Spawn();
					string sText = Lokaki.GetText( "Shield_Label_Message" );
					string sCancel = Lokaki.GetText( "GlobalLabel_Cancel" );
					generic.ShowYesCancel( sText, new CommonDefs.SimpleCommand( OnClickBreakShieldPlayerOnline ), null );

				}
			}
			
			WebServiceScript.GetInstance().ClearCache( "requestEnemyList" );
			PlayManagementSound();

			return;
		}
		
		Hashtable hash = resultJson.GetHastable( "result" );

		// A BOSS_FOUND message carrying a level switches to the mission path.
		if ( hash.ContainsKey( "msg" ) && hash.ContainsKey( "level" ) && hash[ "msg" ].ToString() == "BOSS_FOUND" )
		{
			LoadBossBattle ( hash );
		}
		else
		{
			// An exception while parsing, such as a missing war_battle value or a short trophy
			// range, stops requests and the timeout and closes the transition without a message.
			try
			{
				m_bReloadBase = true;

				BaseData data = new BaseData();
				data.ParseResponse( hash );

				SceneBuildingInfo.SetOwnerPlayer( data.PlayerSave );
				SceneBuildingInfo.SetHeroInfo( data.HeroSave );
				BattleInspector.GetInstance().SetPlayers( SceneBuildingInfo.GetOwnerPlayer(), Player.GetInstance().GetData(), int.Parse( hash[ "war_battle" ].ToString() ) );
				if ( hash.ContainsKey( "maxmin_trophy" ) )
				{
					// maxmin_trophy holds two items, each parsed as an integer into the range
					// passed to BattleInspector.
					ArrayList range = (ArrayList)hash[ "maxmin_trophy" ];
					int[] trophyRange = new int[2];
					trophyRange[ 0 ] = int.Parse( range[ 0 ].ToString() );
					trophyRange[ 1 ] = int.Parse( range[ 1 ].ToString() );
					BattleInspector.GetInstance().SetMinMaxSugar( trophyRange );
				}
				else 
				{
					BattleInspector.GetInstance().SetMinMaxSugar( null );
				}

				// With caching on, the opponent's player id is added to MatchmakingOpponentFilter.
				if ( WebServiceHandler.GetInstance().m_ServerDefs.CacheOpponentsEnabled() )
					MatchmakingOpponentFilter.CacheOpponent( data.PlayerId );
			
				// The attacked base gets towers, tasks, defenders and clan defenders; army and
				// research stay "none".
				GameModeChanger.LoadBaseData_e loadBaseData = new GameModeChanger.LoadBaseData_e( TeamType.TEAM_2);
				loadBaseData.m_sJsonTowerToLoad = data.BuildsSave;
				loadBaseData.m_sJsonTaskToLoad = data.TaskSave;
				loadBaseData.m_sJsonDefendersInfo = data.GetDefendersSave();
				loadBaseData.m_sJsonClanDefenders = data.GetClanDefendersSave();
				
				LoadLevel( "PrototypeScene", loadBaseData );
			}
			catch( System.Exception )
			{
				WebServiceScript.GetInstance().StopRequests();
				WebServiceHandler.GetInstance().StopTimeOut( act );

				if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
					UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			}
		}
	}

	/**
	 * Callback for requesting friend list
	 * 
	 * @param	passed	The status of the request ( 1 for success, 0 for failure )
	 * @param	act	The name of the requested URL
	 * @param	result	The result of the request
	 * @param	resultJson	The requested data form service ( "result" field of json file ), in Hashtable form
	 */
	void OnRequestFriendListResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if( passed == 0 )
		{
			return;
		}
		InviteFriendsManager.Instance.ClearStartedPlayingList();
		InviteFriendsManager.Instance.ClearWaitingList();
		ArrayList resultHash = resultJson.ToArray( "result" );
		// Without the welcome screen, the first report that is a visit request or an inbox message
		// picks the tab, and the social report popup is queued with order 1.
		if ( !WebServiceHandler.GetInstance().m_ServerDefs.IsWelcomeScreenEnabled() )
		{
			bool bHasAttacksOrVisits = false;
			SocialReportPopup.TAB activeTab = SocialReportPopup.TAB.Default;
			foreach( Hashtable report in resultHash ) 
			{
				if ( report[ "status" ].ToString() == "request" )
				{
					bHasAttacksOrVisits = true;
					activeTab = SocialReportPopup.TAB.Visitor;
					break;
				}
				else if ( report[ "type" ].ToString() == "inbox_message" )
				{
					bHasAttacksOrVisits = true;
					activeTab = SocialReportPopup.TAB.Inbox;
					break;
				}
			}
			
			if ( bHasAttacksOrVisits )
			{
				SocialReportPopup pSocialReportTab = UIPopupManager.GetPopup<SocialReportPopup>();
				if ( pSocialReportTab != null )
				{
					pSocialReportTab.OpenFirst( activeTab );
					pSocialReportTab.Queue(1);//Priority=1
				}
			}
		}
		else 
		{
			// With the welcome screen on, only the unread-messages marker is set, when any inbox
			// message is present.
			ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			if ( pMenu != null )
			{
				foreach ( Hashtable hash in resultHash )
				{
					if ( hash[ "type" ].ToString() == "inbox_message" )
					{
						pMenu.SetUnreadMessagesNotificationVisible( true );
						break;
					}
				}
			}
		}
		// Invite rewards are checked in both cases.
		CheckForFBInviteRewards( resultHash );
	}

	/**
	 * This function gets the progress of the loaded scene
	 *
	 * @return	Progress of level loading
	 */
	public float GetProgess()
	{
		if( m_pLoadLevelOperation != null )
		{
			return m_pLoadLevelOperation.progress;
		}
		return 0;
	}

	/// <summary>
	/// Called when the queued level-up popup reaches its turn. It reads the battle snapshot and
	/// current hero info again at that moment, shows the level change and asks the server for the
	/// level-up reward; other popup types simply open.
	/// </summary>
	protected void OnOpenQueuedLevelUpPopup( UIPopup popup )
	{
		if ( popup == null )
			return;
		if ( popup is HeroLevelUpPopup )
		{
			HeroLevelUpPopup pLevelUp = ( HeroLevelUpPopup )popup;
			HeroInfo pPrev
				= Player.GetInstance().GetHeroInfoBattle()
				;
			HeroInfo pCur = null;
			if ( pPrev != null )
				pCur = Player.GetInstance().GetHeroData().GetHeroInfo( pPrev.GetHeroType() );
			
			pLevelUp.Open( pCur.GetHeroType() );
			pLevelUp.SetLevel( pCur.GetLevel() );
			pLevelUp.SetLevelDifference( pPrev.GetLevel(), pCur.GetLevel() );
			// Request reward items
			WebServiceHandler.GetInstance().RequestLevelUpReward( pCur.GetHeroType(), pPrev.GetLevel(), pCur.GetLevel(), null );
		}
		else
			popup.Open();
	}

	protected void OnOpenQueuedFindMatchPopup( UIPopup popup )
	{
		if ( popup == null )
			return;
		if ( popup is FindMatchPopup )
		{
			FindMatchPopup pPopup = ( FindMatchPopup )popup;
			pPopup.Open( FindMatchPopup.MENU_SECTION.SinglePlayer );
		}
	}

	/// <summary>
	/// Example: 12 sessions with the latest attack at session 7 gives a difference of 5, so the tip
	/// starts; a difference of 4 does not.
	/// </summary>
	protected void CheckAttackTipTutorial()
	{
		// Tip only valid for 15 days after BG was played for the first time
		int iElapsedDay = EventsHelper.GetElapsedDay();
		if ( iElapsedDay < 15 )
		{
			int iSessionCount = DorvenexGameSaver.GetSessionCount();
			int iLatestSession = DorvenexGameSaver.GetSessionLatestAttack();
			int iDif = iSessionCount - iLatestSession;
			if ( iDif >= 5 )
				TutorialMisc.GetInstance().StartTutorial( TUTORIAL_TYPE.AttackTip );
		}
	}

	/// <summary>
	/// Scheduled one second after load; shows the achievement marker with animation and clears the
	/// animate flag.
	/// </summary>
	private void ManagementAchieveUnlockAnim()
	{
		ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		pMenu.SetAchievementVisible ( true, true );
		AchievementUnlockManager.Instance.SetHasToAnimate ( false );
	}

	/// <summary>
	/// The mission level travels in m_iPlayerToLoad, and the editor flag is cleared so the mission
	/// loads as a battle.
	/// </summary>
	public void LoadMission( int iLevel )
	{
		m_iAttacklogID = -1;
		m_iPlayerToLoad = iLevel;
		_sg_m_bAsEditor = false;

		LoadMission();
	}
	/// <summary>
	/// Same two-pass scheme as the other loaders: re-entered from the transition popup callback
	/// with the stored level.
	/// </summary>
	protected void LoadMission()
	{
		if (!ReadyForRequestLoadBase(new CommonDefs.SimpleCommand(LoadMission)))
			return;

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, Solmevio.DataCollection.LoadingDataCollector.EventType.LOAD_MISSION.ToString());

		RequestMissionBase( m_iPlayerToLoad );
	}

	protected void RequestMissionBase( int iLevel )
	{
		WebServiceHandler.GetInstance().RequestSPMission( iLevel, new WebServiceScript.ResultHandler( OnRequestResponseMission ) );
	}

	/// <summary>
	/// Builds mission data from mission_info, takes base_save as the layout and picks the scene. A
	/// failed answer stops here.
	/// </summary>
	protected void OnRequestResponseMission(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if( passed == 0 )
		{
			return;
		}

		Hashtable hash = resultJson.GetHastable( "result" );

		string sMissionInfo
			= hash[ "mission_info" ].ToString()
			;
		string sBuildsData
			= hash[ "base_save" ].ToString()
			;

		MissionData data = new MissionData();
		data.FromJson( sMissionInfo );
		data.SetCurrentMissionLevel( m_iPlayerToLoad );

		Player.GetInstance().SetMissionData( data );

		// Boss Event
		if ( data.GetCurrentMissionInfo() == null || data.GetCurrentMissionInfo().GetMissionType() == MISSION.BossEvent )
		{
			// When the server mission info is missing or is a boss event, a MissionInfo built from
			// the stored level is added if it is a boss event, and the pending level is reset at
			// once.
			MissionInfo info = new MissionInfo( m_iPlayerToLoad );
			if ( info.GetMissionType() == MISSION.BossEvent )
			{
				data.AddMissionInfo( new MissionInfo[]{ info } );
				data.SetCurrentMissionLevel( m_iPlayerToLoad );
				m_iPlayerToLoad = -2;
			}
		}

		GameModeChanger.LoadBaseData_e loadBaseData;
		string sSceneName;
		// Normal path: a DummyPlayer becomes owner and the base loads as TEAM_2 in PrototypeScene,
		// which IsSinglePlayer later detects. With _sg_m_bAsEditor the same layout opens in Base
		// Management as TEAM_1.
		if ( !_sg_m_bAsEditor )
		{
			PlayerInfo pDummyPlayer
				= new DummyPlayer()
				;
			SceneBuildingInfo.SetOwnerPlayer( pDummyPlayer );
			SceneBuildingInfo.SetHeroInfo( "none" );
			BattleInspector.GetInstance().SetPlayers( pDummyPlayer, Player.GetInstance().GetData(), 0 );
			Debug.Log ( "Opponent: " + pDummyPlayer );

			loadBaseData = new GameModeChanger.LoadBaseData_e( TeamType.TEAM_2 );

			sSceneName = "PrototypeScene";
		}
		else
		{
			loadBaseData = new GameModeChanger.LoadBaseData_e( TeamType.TEAM_1 );
			sSceneName = "Base Management";
		}
		// Only the tower layout is set; the other fields stay "none".
		loadBaseData.m_sJsonTowerToLoad = sBuildsData;

		LoadLevel( sSceneName, loadBaseData );

		m_iPlayerToLoad = -2;
	}

	/// <summary>
	/// Boss battles reuse LoadMission with the level from the response.
	/// </summary>
	void LoadBossBattle ( Hashtable hash )
	{
		JsonObjectHelper json = new JsonObjectHelper( hash );
		if ( json.GetString ( "msg" ) == "BOSS_FOUND" )
		{
			Debug.Log ( "Loading Boss Battle" );
			int iLevel = json.GetInt ( "level" );
			GameModeChanger.GetInstance ().LoadMission ( iLevel );
		}
	}

	public static bool IsReplay()
	{
		return bIsReplay;
	}
	public static void SetIsReplay( bool pFlag )
	{
		bIsReplay = pFlag;
	}
	public static bool IsRecording()
	{
		return ReplaySystem.Instance.ReplayRecorder.IsRecording;
	}

	public void LoadReplay( int iBattleId )
	{
		m_iReplayBattleId = iBattleId;
		LoadReplay();
	}
	protected void LoadReplay()
	{
		if (!ReadyForRequestLoadBase(new CommonDefs.SimpleCommand(LoadReplay)))
			return;

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, Solmevio.DataCollection.LoadingDataCollector.EventType.LOAD_REPLAY.ToString());

		// Two requests go out together: the replay data, which drives the load, and the attack
		// log, which only hands battle data to the replay player; their answers may arrive in
		// either order.
		WebServiceHandler.GetInstance().RequestAttackReplay( m_iReplayBattleId, new WebServiceScript.ResultHandler( OnRequestReplayResponse ) );
		WebServiceHandler.GetInstance().RequestAttackLogById(m_iReplayBattleId, delegate(int passed, string act, string result, JsonObjectHelper resultJson)
		{
			if ( passed == 1 )
			{
				BattleLog log = new BattleLog();
				log.FromJsonObject(new JsonObjectHelper(resultJson.GetHastable("result")));
				ReplaySystem.Instance.ReplayPlayer.SetBattleData(log);
			}
			else
			{
				Debug.Log("Failed to find log of attack with id: " + m_iReplayBattleId);
			}
		});
	}

	public void OnRequestReplayResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if ( passed == 1)
		{
			OnLoadReplayWithSucess( result );
		}
		else
		{
			// On failure the transition is closed and a warning logged; no popup is shown.
			SceneChangingPopup pPopup = UIPopupManager.GetPopup<SceneChangingPopup>( false );
			pPopup.Close();

			Debug.LogWarning("Could not retrieve the replay data or there isn't a replay related to the given attack_id");
		}
	}
	
	/// <summary>
	/// Parses the recording, compressed by default, and accepts it only when its version string
	/// equals "0.3"; any other closes the transition and shows an invalid-replay message. An
	/// accepted one sets the replay flag and loads PrototypeScene with team-only data, since
	/// PostLevelLoad takes the base from the recording.
	/// </summary>
	void OnLoadReplayWithSucess( string result, bool bUserCompression = true )
	{
		string sReplayData
			= result
			;
		m_pCurrentRecording = new ReplayRecording();
		if(bUserCompression)
		{
			m_pCurrentRecording.FromCompressedJson( sReplayData );
		}
		else
		{
			m_pCurrentRecording.FromJson( sReplayData );
		}
		if ( m_pCurrentRecording.m_sReplaySystemVersion != "0.3")
		{
			SceneChangingPopup pPopup = UIPopupManager.GetPopup<SceneChangingPopup>(false);
			pPopup.Close();

			GenericPopup pGenericPopup = GenericPopup.Spawn();
			if (pGenericPopup != null)
				pGenericPopup.ShowConfirm(Lokaki.GetText("Replay_Invalid_Title"), Lokaki.GetText("Replay_Invalid"), null,string.Empty);
		}
		else
		{
			SetIsReplay( true );
			LoadLevel( "PrototypeScene", new LoadBaseData_e( TeamType.TEAM_2 ) );
		}
	}

	/// <summary>
	/// Collects entries of type incentivizedFriend with status toCollect into the started-playing
	/// list, then asks the manager to show its reward popup whether or not any were found.
	/// </summary>
	protected void CheckForFBInviteRewards ( ArrayList list )
	{
		foreach ( Hashtable hash in list )
		{
			if ( hash[ "type" ].ToString() == "incentivizedFriend" && hash[ "status" ].ToString() == "toCollect" )
			{
				Hashtable friend = (Hashtable)hash[ "friend" ];
				int id = int.Parse( hash[ "id" ].ToString() );
				int friend_id = int.Parse( hash[ "friend_id" ].ToString() );
				string name = friend[ "name" ].ToString();
				InviteFriendData data = new InviteFriendData( id, friend_id, name );
				InviteFriendsManager.Instance.AddToStartedPlayingList( data );
			}
		}
		InviteFriendsManager.Instance.ShowRewardPopup();
	}

	/// <summary>
	/// Keyed by trigger, so queueing the same trigger twice keeps only the latest parameters.
	/// </summary>
	public void EnqueueOfferTrigger(OfferTriggerDefs eTrigger, string sParams = "")
	{
		m_TriggerOnFinishLoad[eTrigger] = sParams;
	}

	/// <summary>
	/// Values of 0 or below leave the stored ids unchanged; the parameterless overload passes -999
	/// for both, so the re-entry from the transition popup keeps the ids of the first call. The
	/// revenge flag is set, the request sent, the pending id reset to -2 and a server sync follows.
	/// </summary>
	public void RetrieveResources( int opponent_id, int attack_log_id )
	{  
                if(attack_log_id > 0)
                    m_iAttacklogID = attack_log_id;
                if(opponent_id > 0)
                    m_iPlayerToLoad = opponent_id;
		
		if (!ReadyForRequestLoadBase(new CommonDefs.SimpleCommand(RetrieveResources)))
			return;

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLoadingStart, Solmevio.DataCollection.LoadingDataCollector.EventType.RETRIEVE_RESOURCES);

		m_bIsRevenge = true;
		WebServiceHandler.GetInstance().RequestOpponentForRetrieveResources( m_iPlayerToLoad, m_iAttacklogID, new WebServiceScript.ResultHandler( OnRequestOpponentForRevengeResponse ) );
		m_iPlayerToLoad = -2;

		WebServiceHandler.GetInstance().SyncServer ( -1, null );
	}

	void RetrieveResources()
	{
		RetrieveResources( -999, -999 );
	}

	void OnRequestOpponentForRevengeResponse( int passed, string act, string result, JsonObjectHelper resultJson)
	{
		m_iPlayerToLoad = -2;
		float fTime = Time.time - m_fTime;

		// On failure the log id is dropped and the message choice is left to
		// CheckRevengeOpponentLoadError.
		if ( passed == 0 )
		{
			m_iAttacklogID = -1;

			JsonObjectHelper json = new JsonObjectHelper( result );
			string error = string.Empty;
			if ( json.IsInitialized() )
			{
				error = json.GetString( "error" );
			}
			CheckRevengeOpponentLoadError( act, error, result, json );
			
			PlayManagementSound();
			
			return;
		}
		
		Hashtable hash = resultJson.GetHastable( "result" );

		try
		{
			m_bReloadBase = true;

			BaseData data = new BaseData();
			data.ParseResponse( hash );

			SceneBuildingInfo.SetOwnerPlayer( data.PlayerSave );
			SceneBuildingInfo.SetHeroInfo( data.HeroSave );

			// When the player is in a clan and the opponent belongs to the clan's war target, the
			// attack is refused with a message and the log id cleared.
			if ( Player.GetInstance().GetData().GetClanId() > 0 )
			{
				int iClanId = SceneBuildingInfo.GetOwnerPlayer().GetClanId();
				// Its clan war match
				if ( iClanId > 0 && iClanId == ClanInfoController.Instance.ClanWarTargetId )
				{
					if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
						UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
					m_iAttacklogID = -1;
					GenericPopup generic = GenericPopup.Spawn();
					string sText = Lokaki.GetText( "Attack_Label_Error_OpponentInWar" );
					string sNext = Lokaki.GetText( "GlobalLabel_OK" );
					string sCancel = Lokaki.GetText( "GlobalLabel_OK" );
					generic.ShowConfirm( sText, null, sNext );
					return;
				}
			}

			// The war battle value passed here is 0, while matchmaking reads it from the response.
			BattleInspector.GetInstance().SetPlayers( SceneBuildingInfo.GetOwnerPlayer(), Player.GetInstance().GetData(), 0 );
			if ( WebServiceHandler.GetInstance().m_ServerDefs.CacheOpponentsEnabled() )
				MatchmakingOpponentFilter.CacheOpponent( data.PlayerId );

			GameModeChanger.LoadBaseData_e loadBaseData = new GameModeChanger.LoadBaseData_e( TeamType.TEAM_2);
			loadBaseData.m_sJsonTowerToLoad = data.BuildsSave;
			loadBaseData.m_sJsonTaskToLoad = data.TaskSave;
			loadBaseData.m_sJsonDefendersInfo = data.GetDefendersSave();
			loadBaseData.m_sJsonClanDefenders = data.GetClanDefendersSave();

			LoadLevel( "PrototypeScene", loadBaseData );
		}
		catch( System.Exception )
		{
			// An exception while parsing stops requests and the timeout, closes the transition and
			// clears the log id.
			WebServiceScript.GetInstance().StopRequests();
			WebServiceHandler.GetInstance().StopTimeOut( act );

			if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
				UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			m_iAttacklogID = -1;
		}
	}

	/// <summary>
	/// Maps revenge error strings to messages; each branch stops the request timeout and closes the
	/// transition. Only the not-found or timeout case also stops all requests and, while
	/// m_bReloadBase is true, reloads the own base instead of a message. Unlisted errors show
	/// nothing.
	/// </summary>
	void CheckRevengeOpponentLoadError( string act, string error, string result, JsonObjectHelper json )
	{
		if ( error == "ERROR_OPPONENT_NOT_FOUND" || result == "TIME_OUT" )
		{
			WebServiceScript.GetInstance().StopRequests();
			WebServiceHandler.GetInstance().StopTimeOut( act );
			
			if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
				UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			
			if ( !m_bReloadBase )
			{
				GenericPopup generic = GenericPopup.Spawn();
				string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentNotFound" );
				string sButton = Lokaki.GetText ( "GlobalLabel_OK" );
				generic.ShowConfirm( sText, null, sButton );
			}
			else
			{
				WebServiceHandler.GetInstance().PrepareForSync();
				WebServiceHandler.GetInstance().RequestMyBaseData( new WebServiceScript.ResultHandler( OnRequestPlayerBaseResponse ) );
			}
		}
		else if ( error == "ERROR_OPPONENT_IS_ONLINE" )
		{
			WebServiceHandler.GetInstance().StopTimeOut( act );
			
			if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
				UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			
			GenericPopup generic = GenericPopup.Spawn();
			string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentIsOnline" );
			string sNext = Lokaki.GetText ( "GlobalLabel_OK" );
			string sCancel = Lokaki.GetText ( "GlobalLabel_Cancel" );
			generic.ShowConfirm( sCancel, sText, null, sNext );
		}
		else if ( error == "ERROR_OPPONENT_IS_UNDER_ATTACK" )
		{
			WebServiceHandler.GetInstance().StopTimeOut( act );
			
			if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
				UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			
			GenericPopup generic = GenericPopup.Spawn();
			string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentCurrentlyUnderAttack" );
			string sNext = Lokaki.GetText ( "GlobalLabel_OK" );
			string sCancel = Lokaki.GetText ( "GlobalLabel_Cancel" );
			generic.ShowConfirm( sCancel, sText, null, sNext );
		}
		else if ( error == "ERROR_OPPONENT_IS_UNDER_SCOUT" )
		{
			WebServiceHandler.GetInstance().StopTimeOut( act );
			
			if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
				UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			
			GenericPopup generic = GenericPopup.Spawn();
			string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentCurrentlyUnderScout" );
			string sNext = Lokaki.GetText ( "GlobalLabel_OK" );
			string sCancel = Lokaki.GetText ( "GlobalLabel_Cancel" );
			generic.ShowConfirm( sCancel, sText, null, sNext );
		}
		else if ( error == "ERROR_OPPONENT_HAS_SHIELD" )
		{
			int iShieldLeft = json.GetInt( "shield_duration", -1 );
			
			WebServiceHandler.GetInstance().StopTimeOut( act );
			
			if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
				UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			
			GenericPopup generic = GenericPopup.Spawn();
			string sText = Lokaki.GetText ( "Attack_Label_Error_OpponentSheildIsOn" );
			string sButton = Lokaki.GetText ( "GlobalLabel_Cancel" );
			generic.ShowConfirm( sButton, sText, null, string.Empty );
		}
		else if ( error == "ERROR_PARAMETER_INVALID" )
		{
			WebServiceHandler.GetInstance().StopTimeOut( act );
			
			if ( UIPopupManager.GetPopup<SceneChangingPopup>( false )!= null )
				UIPopupManager.GetPopup<SceneChangingPopup>( false ).Close();
			
			GenericPopup generic = GenericPopup.Spawn();
			string sText = Lokaki.GetText ( "LoadBase_invalidAttack" );
			string sNext = Lokaki.GetText ( "GlobalLabel_OK" );
			string sCancel = Lokaki.GetText ( "GlobalLabel_Cancel" );
			generic.ShowConfirm( sCancel, sText, null, sNext );
		}
	}

	public static int GetRevengeLogId()
	{
		return m_iAttacklogID;
	}

	/// <summary>
	/// Pausing sets timeScale to a tiny positive value rather than 0 and runs a stopwatch that
	/// accumulates across pauses. Example: pause 3 s, resume, pause 2 s more, and
	/// GetElapsedPauseTime reports 5 s until the next scene load drops the stopwatch.
	/// </summary>
	public static void SetBattlePaused( bool bPause )
	{
		if( GetInstance() != null )
		{
			var pGameModeChanger = GetInstance();
			pGameModeChanger.m_bGamePaused = bPause;
			if ( bPause )
			{
				UnityEngine.Time.timeScale = 0.00001f;
				if ( pGameModeChanger.m_pPausedTimer == null )
				{
					pGameModeChanger.m_pPausedTimer = new Stopwatch();
				}
				// Start on a running stopwatch changes nothing, and after a resume it continues
				// from the stored total.
				pGameModeChanger.m_pPausedTimer.Start();
				Debug.Log( "Start paused time. Elapsed = " + pGameModeChanger.GetElapsedPauseTime() );
			}
			else
			{
				UnityEngine.Time.timeScale = 1;
				if ( pGameModeChanger.m_pPausedTimer != null )
				{
					pGameModeChanger.m_pPausedTimer.Stop();
					Debug.Log( "Stop paused time. Elapsed = " + pGameModeChanger.GetElapsedPauseTime() );
				}
			}
		}
	}

	public static bool IsBattlePaused()
	{
		if( GetInstance() != null )
		{
			var pGameModeChanger = GetInstance();
			return pGameModeChanger.m_bGamePaused;
		}
		return false;
	}

	/// <summary>
	/// Seconds spent paused in the current scene; 0 before the first pause.
	/// </summary>
	public float GetElapsedPauseTime()
	{
		if ( m_pPausedTimer != null )
		{
			return ( float )( m_pPausedTimer.Elapsed.TotalSeconds );
		}
		return 0;
	}
}

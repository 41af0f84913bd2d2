/*
 * Runs the in-game chat client on a SmartFox connection: it connects, logs in, then joins the
 * global, region, clan and war rooms through a chain of join callbacks, and turns incoming public
 * and admin messages into ChatController items. The component on the "Chat Manager" object serves
 * as the shared instance. Static flags record whether chat is enabled and initialized, and
 * instance flags track connection and login progress. Server events are queued by the client and
 * handled only when FixedUpdate calls ProcessEvents, which it skips during fights. Failed steps
 * are retried with Invoke after RECONNECTION_TIME, and a lost connection found by IsConnected or
 * on resume makes LateUpdate tear down and re-init the client a few frames later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Protocol;
using Sfs2X.Exceptions;
using Enums.Extensions;

public class InGameChat : MonoBehaviour
	{
		public int m_iLastTryEnterClanRoom = -1;
		public const float RECONNECTION_TIME = 3f;
		private const string GLOBAL_ROOM = "global";
		private const string DORVENEX_ZONE = "renrenor_dorvenex_zone";
		private const string userVariableClan = "clan";
		private const string userVariableClanId = "clanId";
		private const int maxClanChatUsers = 50;
		/// <summary>
		/// Minimum gap in seconds between sends, checked by CanSendMessage against lastMsgSent.
		/// </summary>
		private const float msgSendInterval = 1.0f;
		public bool m_DebugLocal;
		private SmartFox m_pSmartFox;

		/// <summary>
		/// Time.time of the last message sent through SendChatMessage; zero until the first send.
		/// </summary>
		private float lastMsgSent = 0;
		/// <summary>
		/// Holds at most one room per chat type, because JoinRoom refuses a type that already has a
		/// room. Rooms are added when the join is sent, not when it completes.
		/// </summary>
		public List<InGameChatRoom> m_pChatRoomList = new List<InGameChatRoom>();

		private bool m_bIsConnecting;
		private bool m_bIsConnected;
		private bool m_bIsInitialized;
		private bool m_bIsLogged;
		private bool m_bIsLogging;
		private string m_sCurrentZone = string.Empty;
		public string m_UserName = string.Empty;
		/// <summary>
		/// Not read or written by any code in this class.
		/// </summary>
		private int m_iReconnectionCounter;
		/// <summary>
		/// Frame number of the last FixedUpdate pass that did work, so that work runs at most once
		/// per rendered frame.
		/// </summary>
		private int m_iLastFrameNumber;
		/// <summary>
		/// Pending callback for the join in progress, shared by the global, region and clan join
		/// paths. A newer join overwrites it.
		/// </summary>
		protected CommonDefs.SimpleCommand m_callbackOnJoinRoom;

		private float m_fLastPingTime = 0.0f;
		static InGameChat m_instance;
		static bool m_bXmlLoaded;
		static bool m_bChatEnabled;
		/// <summary>
		/// Time.realtimeSinceStartup of the last server-defs read in IsEnabled.
		/// </summary>
		static float m_fLastXmlCheck;
		static bool m_bInitialized;
		private bool m_bUpdating;

		/// <summary>
		/// Replaced by LoadConfig with the server value when that value has at least 5 characters.
		/// </summary>
		static string pswZ = "CHAT_SERVER_PASSWORD";
		static string m_sServerIP = "203.0.113.10";
		static string m_sServerPort = "9339";

		/// <summary>
		/// Seconds after which IsEnabled re-reads the enable flag from the server defs.
		/// </summary>
		static float m_fCheckTime = 60.0f;
		public CHAT_ITEM_TYPE CurrentChannel { get; set; }
		/// <summary>
		/// Counts LateUpdate calls since a lost connection was detected; ReconnectIfLostConnection
		/// resets it to zero.
		/// </summary>
		int iRestartCounter;
    	/// <summary>
    	/// Set by ReconnectIfLostConnection and cleared by LateUpdate once it has restarted the
    	/// client.
    	/// </summary>
    	bool m_bShouldReconnect;
		User m_pLoggedUser;

#region init
		/// <summary>
		/// Finds the component lazily on the object named "Chat Manager" and caches it. It returns
		/// null while that object is absent, and it tries the lookup again on every call until it
		/// succeeds.
		/// </summary>
		public static InGameChat GetInstance()
		{
			if( m_instance == null )
			{
				GameObject pFind = GameObject.Find( "Chat Manager" );
				m_instance = (pFind != null ) ? pFind.GetComponent<InGameChat>() : null;
			}
			return m_instance;
		}

		public static bool HasInstance()
		{
			return m_instance != null;
		}

		public static bool IsInitialized()
		{
			// Calls GetInstance, so this can locate and cache the instance as a side effect.
			return ( GetInstance() != null ) ? GetInstance().m_bIsInitialized : false;
		}

		/// <summary>
		/// The bool cast uses Unity's object check, so a destroyed instance is skipped.
		/// CancelInvoke stops any pending Connect, Login or Init retries, and resetting
		/// m_bInitialized lets Initialize run again.
		/// </summary>
		public static void Clear()
		{
			if( (bool)m_instance)
			{
				m_instance.Disconnect();
				ChatController.GetInstance().ClearChat();
				m_instance.CancelInvoke();
				m_bInitialized = false;
			}
		}

		/// <summary>
		/// Caches the server flag. It is read the first time, then again only when more than
		/// m_fCheckTime seconds of real time have passed. Only the exact text "true", in any letter
		/// case, counts as enabled. This method only ever sets m_bChatEnabled to true.
		/// </summary>
		public static bool IsEnabled()
		{
			if( !IsAllowed() )
			{
				return false;
			}

			// Example: if the last check was at 100 s, the next call that reads the defs again
			// comes after 160 s. Calls in between return the cached flag.
			if( !m_bXmlLoaded || Time.realtimeSinceStartup - m_fLastXmlCheck > m_fCheckTime )
			{
				m_fLastXmlCheck = Time.realtimeSinceStartup;

				string sEnabled = GameDataReader.GetServerDefsValue( "Chat_WP_Enabled", true );
				if( sEnabled != null && sEnabled.ToLower() == "true" )
				{
					m_bChatEnabled = true;
				}

				m_bXmlLoaded = true;
			}

			return m_bChatEnabled;
		}

		public static bool IsAllowed()
		{
			if (!TutorialBattleSave.CanShowChat())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Removes every InGameChat component except the cached one, then starts the client once,
		/// and only when chat is enabled and the instance exists but is not yet initialized.
		/// </summary>
		public static void Initialize()
		{
			if (m_instance != null)
			{
				InGameChat[] l = FindObjectsOfType<InGameChat>();
				for (int i = 0; i < l.Length; i++)
				{
					if (l[i] != m_instance)
					{
						DestroyImmediate(l[i]);
					}
				}
			}

			if( !m_bInitialized && IsEnabled() )
			{
				if( !IsInitialized() && GetInstance() != null )
				{
					GetInstance().ForceAwake();
					GetInstance().ForceInit();
					m_bInitialized = true;
				}
			}
		}

		/// <summary>
		/// Makes this component the shared instance, unless a different live instance already
		/// exists; in that case this whole GameObject is destroyed.
		/// </summary>
		public void ForceAwake()
		{
			if( this != m_instance && m_instance != null )
			{
				DestroyImmediate( gameObject );
				return;
			}

			m_instance = this;
		}

		/// <summary>
		/// Returns false until the game-data download is ready. Otherwise it reads the server
		/// address, port and password, and keeps the defaults when a value is null or too short
		/// (address under 5 characters, port under 2). It also resets the active channel to Region.
		/// </summary>
		bool LoadConfig()
		{
			if( !GameDataDownloader.GetInstance().IsReady() )
			{
				return false;
			}

			string sIP   = GameDataReader.GetServerDefsValue( "Chat_WP_ServerIP" );
			string sPort = GameDataReader.GetServerDefsValue( "Chat_WP_ServerPort" );
			string sPsw  = GameDataReader.GetServerDefsValue( "Chat_WP_ServerPassword" );
			
			pswZ = (sPsw == null || sPsw.Length < 5 ) ? "CHAT_SERVER_PASSWORD" : sPsw;
			m_sServerIP   = (sIP == null || sIP.Length < 5 ) ? "203.0.113.10" : sIP;
			m_sServerPort = (sPort == null || sPort.Length < 2 ) ? "9339" : sPort;
			m_sCurrentZone = WebServiceHandler.GetInstance().m_ServerDefs.GetChatServerZone();
			CurrentChannel = CHAT_ITEM_TYPE.Region;
			return true;
		}

		public void Init()
		{
			if( !IsEnabled() )
			{
				return;
			}

			ForceInit();
		}

		/// <summary>
		/// Requires LoadConfig to succeed. Until it does, Init is retried every 0.5 s through
		/// Invoke by method name, and Init re-checks IsEnabled before each retry.
		/// </summary>
		public void ForceInit()
		{

			if( !LoadConfig() )
			{
				Debug.LogError( "Configs were not loaded yet.." );
				Invoke( "Init", 0.5f );
				return;
			}
			// Cancels any retries that are still queued, now that the config has loaded.
			CancelInvoke( "Init" );

			m_bIsInitialized = true;


			// The client is created only once and kept across Clear/Init cycles. ThreadSafeMode
			// makes the client queue its events until ProcessEvents is called from FixedUpdate.
			if( m_pSmartFox == null )
			{
				try
				{
					bool bEnableNetwended = false;
					if( m_pSmartFox == null )
					{
						m_pSmartFox = new SmartFox( bEnableNetwended );		
					}
					
					m_pSmartFox.ThreadSafeMode = true;
				}
				catch( Exception e)
				{
					Debug.LogException(e);
				}
			}

			// These listeners are added on every ForceInit. After Clear and Init the same SmartFox
			// instance is reused, and Disconnect removes all five of these listeners.
			m_pSmartFox.AddEventListener( SFSEvent.CONNECTION_LOST         , OnConnectionLost );
			m_pSmartFox.AddEventListener( SFSEvent.PUBLIC_MESSAGE          , OnPublicMessage );
			m_pSmartFox.AddEventListener( SFSEvent.ADMIN_MESSAGE           , OnAdminMessage );
			m_pSmartFox.AddEventListener( SFSEvent.LOGOUT                  , OnLogout );
			m_pSmartFox.AddEventListener( SFSEvent.ROOM_FIND_RESULT  	   , OnRoomList );

			Connect();
		}
		
		void Start()
		{
			GameRestarter.AddDontDestroy( this.gameObject, false );
		}
#endregion

#region connection
		/// <summary>
		/// Registers the one-shot CONNECTION handler before connecting; OnConnection removes it
		/// again. Convert.ToInt32 throws if the configured port is not numeric.
		/// </summary>
		public void Connect()
		{
			m_bIsConnecting = true;
			m_bIsConnected = false;
			m_pSmartFox.AddEventListener( SFSEvent.CONNECTION, OnConnection );

			// In local debug mode it connects to loopback and keeps the configured port.
			if( m_DebugLocal )
			{
				m_pSmartFox.Connect( "127.0.0.1", Convert.ToInt32(m_sServerPort) );
			}
			else
			{
				m_pSmartFox.Connect( m_sServerIP, Convert.ToInt32(m_sServerPort) );
			}
			AddSystemLogMessage( Lokaki.GetText( 858 ), CHAT_ITEM_TYPE.All );
		}

		/// <summary>
		/// Registers the one-shot login handlers, which OnLogin and OnLoginError remove. If the
		/// zone or user name is empty, it fills them from the default zone and from the player's
		/// name.
		/// </summary>
		public void Login()
		{
			m_bIsLogging = true;	
			m_bIsLogged = false;
			m_pSmartFox.AddEventListener( SFSEvent.LOGIN      , OnLogin );
			m_pSmartFox.AddEventListener( SFSEvent.LOGIN_ERROR, OnLoginError );

			if( m_sCurrentZone == string.Empty )
			{
				m_sCurrentZone = DORVENEX_ZONE;
			}

			if( m_UserName == string.Empty )
			{
				m_UserName = Player.GetInstance().GetData().GetName();
			}
			IRequest request = new LoginRequest( m_UserName, pswZ, m_sCurrentZone );

			m_pSmartFox.Send( request );

			AddSystemLogMessage( Lokaki.GetText( 859 ), CHAT_ITEM_TYPE.All );
		}

		/// <summary>
		/// On success it moves straight on to Login. On failure it shows the error and schedules
		/// Connect again after RECONNECTION_TIME.
		/// </summary>
		private void OnConnection( BaseEvent pEvent )
		{
			bool bSuccess = (bool)pEvent.Params["success"];
			string sError = (string)pEvent.Params["errorMessage"];

			m_pSmartFox.RemoveEventListener( SFSEvent.CONNECTION, OnConnection );

			m_bIsConnecting = false;
			m_bIsConnected = bSuccess;

			if( bSuccess )
			{
				Login();
			}
			else
			{
				AddSystemLogMessage( Lokaki.GetText( 1210 ).Replace("<Error>", sError), CHAT_ITEM_TYPE.All );
				Invoke( "Connect", RECONNECTION_TIME );
			}
		}

		/// <summary>
		/// Drops all rooms and chat logs, because the room state is gone with the connection, then
		/// schedules a new connect.
		/// </summary>
		private void OnConnectionLost( BaseEvent pEvent )
		{
			Dump( "OnConnectionLost", pEvent );
			ClearRooms();
			ClearChatLog( CHAT_ITEM_TYPE.All );
			AddSystemLogMessage( Lokaki.GetText( 861 ), CHAT_ITEM_TYPE.All );
			Invoke( "Connect", RECONNECTION_TIME );
		}

		public void OnDebugMessage( string message )
		{
		}
		
		/// <summary>
		/// Schedules Login again after RECONNECTION_TIME. Together with ReLogin, which empties
		/// m_UserName first, this makes Login take a fresh name from the player data.
		/// </summary>
		public void OnLogout( BaseEvent pEvent )
		{
			m_bIsLogging = false;	
			m_bIsLogged = false;
			ClearRooms();
			Invoke( "Login", RECONNECTION_TIME );
			ClearChatLog( CHAT_ITEM_TYPE.All );
			AddSystemLogMessage( Lokaki.GetText( 1209 ), CHAT_ITEM_TYPE.All );
		}

		/// <summary>
		/// Keeps the logged-in user, then starts the join chain: global room, then region, clan and
		/// war rooms.
		/// </summary>
		public void OnLogin( BaseEvent pEvent )
		{
			m_pLoggedUser = (User)pEvent.Params["user"];
			m_pSmartFox.RemoveEventListener( SFSEvent.LOGIN       , OnLogin );
			m_pSmartFox.RemoveEventListener( SFSEvent.LOGIN_ERROR , OnLoginError );

			m_bIsLogging = false;	
			m_bIsLogged = true;

			JoinGlobalRoom( OnLoginJoinGlobal );
		}

		/// <summary>
		/// Handles login failures by the server's error text. "Already logged in" is treated as a
		/// success and joins rooms. A taken name retries at once with a tagged name. Any other
		/// error shows a message and retries after RECONNECTION_TIME.
		/// </summary>
		public void OnLoginError( BaseEvent pEvent )
		{
			string sError = pEvent.Params["errorMessage"].ToString();
			m_pSmartFox.RemoveEventListener( SFSEvent.LOGIN       , OnLogin );
			m_pSmartFox.RemoveEventListener( SFSEvent.LOGIN_ERROR , OnLoginError );
			if( sError.Contains( "User already logged in" ) )
			{
				m_bIsLogged = true;
				JoinGlobalRoom( OnLoginJoinGlobal );
			}
			else if( sError.Contains( "This user name is already taken" ) )
			{
				// Two random tags are appended, one by MakeTaggedName and one here; for example
				// "Bob" may become "Bob[#3#][#7#]". GetFiltedNickname strips both for display.
				m_UserName = MakeTaggedName(m_UserName);
				m_UserName += "[#" + new System.Random().Next(0,9) + "#]";
				Login();
			}
			else
			{
				AddSystemLogMessage( Lokaki.GetText( 1227 ).Replace("<Error>", sError), CHAT_ITEM_TYPE.All );
				Invoke( "Login", RECONNECTION_TIME );
			}
		}

		/// <summary>
		/// A room-find result restarts the join chain from the global room.
		/// </summary>
		void OnRoomList( BaseEvent pEvent )
		{
			JoinGlobalRoom( OnLoginJoinGlobal );
		}

		/// <summary>
		/// FixedUpdate can run several times in one frame or not at all, so the frame check limits
		/// the work to one pass per frame. While fighting, events stay queued in the client and
		/// nothing is pinged.
		/// </summary>
		void FixedUpdate()
		{
			if( m_iLastFrameNumber == Time.frameCount )
			{
				return;
			}
			m_iLastFrameNumber = Time.frameCount;

			if( m_pSmartFox != null )
			{
				if( GameModeChanger.IsFighting() )
				{
					m_bUpdating = false;
					return;
				}
				m_bUpdating = true;

				// Any exception from event handling or the ping is swallowed, so a failing handler
				// does not stop later frames.
				try
				{
					m_pSmartFox.ProcessEvents();
					PingServer();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Sends a "ping" extension request at most once per second of Time.time.
		/// </summary>
		public void PingServer()
		{
			if( Time.time - m_fLastPingTime > 1.0f )
			{
				m_fLastPingTime = Time.time;

				ISFSObject pParams = new SFSObject();
				pParams.PutUtfString( "kind", "ping" );

				IRequest request = new ExtensionRequest( "ping" , pParams );
				m_pSmartFox.Send( request );
			}
		}

		/// <summary>
		/// Appends "[#n#]" with n from 0 to 8, since the upper bound of Random.Next is exclusive.
		/// </summary>
		public string MakeTaggedName(string sName)
		{
			sName += "[#" + new System.Random().Next(0,9) + "#]";
			return sName;
		}

		/// <summary>
		/// Cuts the name at the first "[#" when both tag markers are present; for example
		/// "Bob[#3#][#7#]" becomes "Bob".
		/// </summary>
		public string GetFiltedNickname(string sName)
		{
			if(sName.Contains("[#") && sName.Contains("#]"))
			{
				sName = sName.Substring(0,sName.IndexOf("[#"));
			}
			return sName;
		}

		/// <summary>
		/// Adds a history line for Region or War chat; when both flags are set, Region wins. Any
		/// other type goes to the bool overload, with clan history chosen only when the type is
		/// exactly Clan. A stamp that cannot be parsed is logged and the line is dropped.
		/// </summary>
		public void AddLogMessage( string sName, string pClan, string pDate, InGameChatMessage pMsg, CHAT_ITEM_TYPE eType )
		{

			if(eType.Has(CHAT_ITEM_TYPE.Region) || eType.Has(CHAT_ITEM_TYPE.War))
			{
				sName = GetFiltedNickname(sName);

				string[] ampm;
				int iHour, iMinutes;
				try
				{
					// Expects an "HH:MM" stamp; for example "14:35" gives hour 14 and minute 35.
					ampm = pDate.Split(new Char[] {':', ':'});
					iHour = int.Parse(ampm[0]);
					iMinutes = int.Parse(ampm[1]);
				}
				catch(Exception e)
				{
					Debug.LogError("pDate[" + pDate + "] e:" + e.Message);
					return;
				}

				// Builds today's local date at the stamped time and then subtracts the
				// server-minus-local offset. The value from GetServerTime is passed to the
				// DateTime constructor as ticks. Example: if the server is 2 hours ahead, "14:35"
				// is shown as 12:35.
				DateTime time = new System.DateTime(System.DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, iHour, iMinutes, 0);
				TimeSpan difference = new DateTime(DorvenexUtility.GetServerTime()) - System.DateTime.Now;
				time = time.Subtract(difference);
				ChatController.ChatItem pItem;

				CHAT_ITEM_TYPE chatMessageType = eType;
				if(eType.Has(CHAT_ITEM_TYPE.Region))
				{
					chatMessageType = CHAT_ITEM_TYPE.Region;
				}
				else if(eType.Has(CHAT_ITEM_TYPE.War))
				{
					chatMessageType = CHAT_ITEM_TYPE.War;
				}

				// Globally tagged messages are shown as events with no sender info. Other messages
				// carry the sender's filtered name and clan.
				if(pMsg.ContainsGlobalTag())
				{
					pMsg.DecodeGlobalMessage();
					pItem = new ChatController.ChatItem( chatMessageType|CHAT_ITEM_TYPE.Events);
				}
				else
				{
					pItem = new ChatController.ChatItem( chatMessageType);
					pItem.SetPlayerInfo( sName, pClan );
				}

				if( pMsg.HasMessage() == false )
				{
					return;
				}

				pItem.SetTimeStamp( time );
				pItem.SetContent( pMsg );
				ChatController.GetInstance().AddChatItem( pItem );
				
			}
			else
			{
				this.AddLogMessage( sName, pClan, pDate, pMsg, eType == CHAT_ITEM_TYPE.Clan );
			}
		}
		
		/// <summary>
		/// Same time parsing as the enum overload. Clan history gets Clan or Clan|Clan_Object
		/// items, and everything else gets Public or Public|Events. Decoded tagged messages, and
		/// plain public messages with no content, are dropped before an item is added.
		/// </summary>
		public void AddLogMessage( string sName, string pClan, string pDate, InGameChatMessage pMsg, bool isClanHistory )
		{
			sName = GetFiltedNickname(sName);

			string[] ampm;
			int iHour, iMinutes;
			try
			{
				ampm = pDate.Split(new Char[] {':', ':'});
				iHour = int.Parse(ampm[0]);
				iMinutes = int.Parse(ampm[1]);
			}
			catch(Exception e)
			{
				Debug.LogError("pDate[" + pDate + "] e:" + e.Message);
				return;
			}

			DateTime time = new System.DateTime(System.DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, iHour, iMinutes, 0);
			TimeSpan difference = new DateTime(DorvenexUtility.GetServerTime()) - System.DateTime.Now;
			time = time.Subtract(difference);
			ChatController.ChatItem pItem;

			if(isClanHistory)
			{
				if(pMsg.ContainsClanTag())
				{
					pMsg.DecodeClanMessage();
					if( pMsg.HasMessage() == false )
					{
						return;
					}
					pItem = new ChatController.ChatItem( CHAT_ITEM_TYPE.Clan | CHAT_ITEM_TYPE.Clan_Object );
					pItem.SetTimeStamp( time );
					pItem.SetContent( pMsg );
				}
				else
				{
					pItem = new ChatController.ChatItem( CHAT_ITEM_TYPE.Clan );
					// In this branch isClanHistory is always true, so the clan name shown is
					// always empty.
					pItem.SetPlayerInfo( sName, isClanHistory ? string.Empty : pClan );
					pItem.SetTimeStamp( time );
					pItem.SetContent( pMsg );
				}
			}
			else 
			{
				if(pMsg.ContainsGlobalTag())
				{
					pMsg.DecodeGlobalMessage();
					if( pMsg.HasMessage() == false )
					{
						return;
					}
					pItem = new ChatController.ChatItem( CHAT_ITEM_TYPE.Public| CHAT_ITEM_TYPE.Events );
					pItem.SetTimeStamp( time );
					pItem.SetContent( pMsg );
				}
				else
				{
					if( pMsg.HasMessage() == false )
					{
						return;
					}
					pItem = new ChatController.ChatItem( CHAT_ITEM_TYPE.Public );
					pItem.SetPlayerInfo( sName, isClanHistory ? string.Empty : pClan );
					pItem.SetTimeStamp( time );
					pItem.SetContent( pMsg );
				}
			}
			ChatController.GetInstance().AddChatItem( pItem );
		}
		
		/// <summary>
		/// Besides reporting the state, this may schedule a client restart through
		/// ReconnectIfLostConnection.
		/// </summary>
		public bool IsConnected()
		{
			ReconnectIfLostConnection();
			return m_pSmartFox != null ? m_pSmartFox.IsConnected : false;
		}

		public bool IsClanEnabled()
		{
			return Player.GetInstance().GetData().HasClan() && DorvenexGameSaver.IsClanChatEnabled();
		}

		void OnApplicationQuit()
		{
			Disconnect();
		}
		
    	/// <summary>
    	/// On resume it checks the connection, but not while a level is loading or the game is
    	/// restarting, and only once the client and the server defs exist.
    	/// </summary>
    	void OnApplicationPause(bool paused)
		{
        	if( !paused )
			{
				if( GameModeChanger.GetInstance().IsLoadingLevel() || GameRestarter.IsRestarting() )
				{
					return;
				}
				
				if( m_pSmartFox != null && WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null )
				{
					ReconnectIfLostConnection();
				}
			}
    	}

		void OnDestroy()
		{
			Clear();
		}

		/// <summary>
		/// Rooms are left before logout so that their leave requests are sent while still
		/// connected. Clearing m_bIsInitialized lets Initialize run ForceInit again.
		/// </summary>
		private void Disconnect()
		{
			ClearRooms();

			if( m_pSmartFox != null )
			{
				m_pSmartFox.RemoveEventListener( SFSEvent.CONNECTION_LOST         , OnConnectionLost );
				m_pSmartFox.RemoveEventListener( SFSEvent.PUBLIC_MESSAGE          , OnPublicMessage );
				m_pSmartFox.RemoveEventListener( SFSEvent.ADMIN_MESSAGE           , OnAdminMessage );
				m_pSmartFox.RemoveEventListener( SFSEvent.LOGOUT                  , OnLogout );
				m_pSmartFox.RemoveEventListener( SFSEvent.ROOM_FIND_RESULT  	   , OnRoomList );

				IRequest request = new LogoutRequest();
				m_pSmartFox.Send( request );
				if( m_pSmartFox.IsConnected )
				{
					m_pSmartFox.Disconnect();
				}
			}
			m_bIsInitialized = false;
		}
		
/// <summary>
/// Arms the restart in LateUpdate when the client exists, is not in the middle of a connect, and
/// reports itself disconnected. Each call resets the counter, so repeated calls delay the restart.
/// </summary>
public void ReconnectIfLostConnection()
{
	if( m_pSmartFox != null && m_bIsConnecting == false  )
	{
		if( m_pSmartFox.IsConnected == false)
		{
			m_bShouldReconnect = true;
			iRestartCounter = 0;
		}
	}
}

/// <summary>
/// The restart runs on the sixth LateUpdate after it is armed, and is skipped if a game restart is
/// under way. The flag is cleared either way.
/// </summary>
void LateUpdate()
{
	if( m_bShouldReconnect )
	{
		iRestartCounter++;
		if( iRestartCounter > 5 )
		{
			if( !GameRestarter.IsRestarting() )
			{
				Clear();
				Init();
			}
			m_bShouldReconnect = false;
		}
	}
}
#endregion
#region Public Methods
		/// <summary>
		/// Messages flagged as troop or defense donations are not sent to the clan room here; those
		/// go through SendDonationRequest. A send records lastMsgSent for the rate limit in
		/// CanSendMessage.
		/// </summary>
		public void SendChatMessage( string message, CHAT_ITEM_TYPE chatType, CHAT_ITEM_TYPE messageType = CHAT_ITEM_TYPE.None )
		{
			WebServiceHandler.GetInstance().CheckIn( false, true, null );

			InGameChatRoom pRoom = GetRoom( chatType );
			if( pRoom != null )
			{
				if( pRoom.GetChatType() == CHAT_ITEM_TYPE.Clan && ( messageType.Has( CHAT_ITEM_TYPE.DonateDef ) || messageType.Has( CHAT_ITEM_TYPE.DonateTroop ) ) )
				{
					return ;
				}
				pRoom.SendPublicMessage( message );

				lastMsgSent = Time.time;

				EventsHelper.OnSendChat( chatType );
			}
		}
		
		public void SendDonationRequest( string message, CHAT_ITEM_TYPE messageType, int iDonationID, int iAvailableSpaces )
		{
			InGameChatRoom pRoom = GetRoom( CHAT_ITEM_TYPE.Clan );
			if( pRoom != null )
			{
				pRoom.SendTroopDonationRequest( message, messageType, iDonationID, iAvailableSpaces );
			}
		}
		
		/// <summary>
		/// Only switches the active channel. No room is joined or left.
		/// </summary>
		public void ChangeRoom( CHAT_ITEM_TYPE eType )
		{
			if( CurrentChannel == eType )
			{
				return;
			}

			CurrentChannel = eType;
		}

		/// <summary>
		/// Empties the name so that the Login scheduled by OnLogout reads it again from the player
		/// data.
		/// </summary>
		public void ReLogin(string pPlayerName)
		{
			m_UserName = string.Empty;
			if (m_pSmartFox != null)
			{
				IRequest request = new LogoutRequest();
				m_pSmartFox.Send(request);
			}
		}
#endregion

#region Events
		/// <summary>
		/// Matches the message to a known room by server room id. It is dropped if the room is
		/// unknown or no ChatPopup is found.
		/// </summary>
		public void OnPublicMessage( BaseEvent pEvent )
		{
			User   pSender = (User)pEvent.Params["sender"];
			Room   pRoom   = (Room)pEvent.Params["room"];
			string sMessage  = pEvent.Params["message"].ToString();
			if( pSender == null || sMessage == null || string.IsNullOrEmpty( sMessage ) )
			{
				return;
			}

			string sName = GetFiltedNickname(pSender.Name);
			InGameChatMessage pChatMsg = new InGameChatMessage( sMessage );
			InGameChatRoom pLogRoom = GetRoom( pRoom.Id );
			ChatPopup pPopup = UIPopupManager.GetPopup<ChatPopup>( false );
			
			if( pLogRoom == null || pPopup == null || pChatMsg == null )
			{
				return;
			}
			CHAT_ITEM_TYPE eRoomType = pLogRoom.GetChatType();

			// The unread count goes up when the popup is closed or shows another channel. It is
			// reset when the popup is open on this room's channel.
			pLogRoom.AddMessageCount( !pPopup.IsOpen() || ( pPopup.IsOpen() && pPopup.GetCurrent() != eRoomType ) );

			if( pPopup.IsOpen() && CurrentChannel == eRoomType )
			{
				pLogRoom.EraseMessageCount( true );
			}

			if( eRoomType == CHAT_ITEM_TYPE.Clan )
			{
				if( pChatMsg.ContainsClanTag() )
				{
					// A tagged clan message aimed at this player triggers a reload of the clan
					// army save before the message is decoded.
					int iDonationTarget = pChatMsg.GetDonationTarget();
					if( iDonationTarget == Player.ID )
					{
						SingletonClass<ClanTroopDonationsController>.GetInstance().GetClanArmiesSave();
					}
					pChatMsg.DecodeClanMessage();
					if( pChatMsg.HasMessage() == false )
					{
						return;
					}
					ChatController.ChatItem pItem  = new ChatController.ChatItem( CHAT_ITEM_TYPE.Clan | CHAT_ITEM_TYPE.Clan_Object );
					pItem.SetContent( pChatMsg );
					ChatController.GetInstance().AddChatItem( pItem );
				}
				else
				{
					ChatController.ChatItem pItem  = new ChatController.ChatItem( eRoomType );
					// Reads the clan name that the sender published through SetPlayerProps.
					object oClan = pSender.GetVariable( userVariableClan ).GetStringValue();
					string sClanName = oClan != null ? oClan.ToString() : string.Empty;
					pItem.SetPlayerInfo( sName, sClanName );
					pItem.SetContent( pChatMsg );
					// A plain donation request registers its id and remaining capacity with the
					// donations controller.
					if( pItem.GetContent().IsDonationMessage() )
					{
						SingletonClass<ClanTroopDonationsController>.GetInstance().AddValidItem( pItem.GetContent().GetDonationID() );
						SingletonClass<ClanTroopDonationsController>.GetInstance().SetRequestCapacity( pItem.GetContent().GetDonationID(), pItem.GetContent().GetDonationAvailableSpaces() );
					}
					ChatController.GetInstance().AddChatItem( pItem );
				}
			}
			else
			{
				if(pChatMsg.ContainsGlobalTag())
				{
					pChatMsg.DecodeGlobalMessage();
					if( pChatMsg.HasMessage() == false )
					{
						return;
					}
					ChatController.ChatItem pItem  = new ChatController.ChatItem( CHAT_ITEM_TYPE.Public | CHAT_ITEM_TYPE.Events_Object );
					pItem.SetContent( pChatMsg );

					ChatController.GetInstance().AddChatItem( pItem );
				}
				else
				{
					ChatController.ChatItem pItem  = new ChatController.ChatItem( eRoomType );
					object oClan = pSender.GetVariable( userVariableClan ).GetStringValue();
					string sClanName = oClan != null ? oClan.ToString() : string.Empty;
					pItem.SetPlayerInfo( sName, sClanName );
					pItem.SetContent( pChatMsg );
					ChatController.GetInstance().AddChatItem( pItem );
				}
			}
		}
		
		public void OnAdminMessage( BaseEvent pEvent)
		{
			//admin message
			string message = pEvent.Params["message"].ToString();

			AddConnectionMsg( message, CHAT_ITEM_TYPE.Admin );
		}
#endregion

		/// <summary>
		/// Every condition must hold: a non-blank message, a live connection, no join in progress,
		/// a room with that name on the client, and more than msgSendInterval since the last send.
		/// Example: after a send at 10.0 s, sending is allowed again only after 11.0 s.
		/// </summary>
		public bool CanSendMessage( string pRoomName, string pMessage )
		{
			if( pMessage != null && pMessage.Trim() != string.Empty && IsConnected() && !IsChangingRoom() && IsRoomExist( pRoomName ) && Time.time > lastMsgSent + msgSendInterval )
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Asks the SmartFox client's own room list, not m_pChatRoomList.
		/// </summary>
		public bool IsRoomExist( string pRoomName )
		{
			Room pRoom = m_pSmartFox.GetRoomByName(pRoomName);
			if(pRoom != null)
			{
				return true;
			}

			return false;
		}

		public bool IsChangingRoom()
		{
			return m_pSmartFox.IsJoining;
		}

		/// <summary>
		/// War rooms put the lower clan id first, so both sides build the same name; clans 42 and
		/// 17 give "War_17_42". Region names use the system language, and any other type uses the
		/// player's clan id.
		/// </summary>
		public string GetRoomName(CHAT_ITEM_TYPE eChatType)
		{
			if (eChatType == CHAT_ITEM_TYPE.Public)
			{
				return GLOBAL_ROOM;
			}
			else if(eChatType == CHAT_ITEM_TYPE.Region )
			{
				return "Region_"+Application.systemLanguage;
			}
			else if(eChatType == CHAT_ITEM_TYPE.War )
			{
				int iPlayerClanID = ClanInfoController.Instance.ClanId;
				int iRivalClanID = ClanInfoController.Instance.ClanWarTargetId;

				int iMin = Mathf.Min( iPlayerClanID, iRivalClanID );
				int iMax = Mathf.Max( iPlayerClanID, iRivalClanID );

				return string.Format("War_{0}_{1}", iMin, iMax);
			}

			int iClanID = ClanInfoController.Instance.ClanId;
			return iClanID.ToString();
		}

		/// <summary>
		/// Only the Public and Clan bits of the type are checked. A text that already appears in
		/// that chat is not added again, and clan messages also need clan chat to be enabled.
		/// </summary>
		void AddSystemLogMessage( string sMsg, CHAT_ITEM_TYPE eChatItemType = ( CHAT_ITEM_TYPE.All ) )
		{
			bool bPublic = eChatItemType.Has( CHAT_ITEM_TYPE.Public );
			bool bClan = eChatItemType.Has( CHAT_ITEM_TYPE.Clan );
	
			if( bPublic && !ChatController.GetInstance().ContainsTextInChat( CHAT_ITEM_TYPE.Public, sMsg ) )
			{
				ChatController.AddMessage( InGameChatMessage.SystemMessage(sMsg), CHAT_ITEM_TYPE.Public | CHAT_ITEM_TYPE.System );
			}
			
			if( bClan && IsClanEnabled() && !ChatController.GetInstance().ContainsTextInChat( CHAT_ITEM_TYPE.Clan, sMsg ) )
			{
				ChatController.AddMessage( InGameChatMessage.SystemMessage(sMsg), CHAT_ITEM_TYPE.Clan | CHAT_ITEM_TYPE.System );
			}
		}

		protected void AddConnectionMsg( string sMsg, CHAT_ITEM_TYPE eChatItemType )
		{
			ChatController.AddMessage( InGameChatMessage.SystemMessage( sMsg ), eChatItemType | CHAT_ITEM_TYPE.System );
		}
		
		/// <summary>
		/// Does nothing when no instance is cached. Otherwise it leaves and clears each room, last
		/// to first, and then empties the list.
		/// </summary>
		public void ClearRooms()
		{
			if( !HasInstance() )
			{
				return;
			}

			for( int i = m_instance.m_pChatRoomList.Count - 1 ; i >= 0; i-- )
			{
				m_pChatRoomList[i].LeaveRoom();
				m_pChatRoomList[i].Clear();
			}
			m_pChatRoomList.Clear();
		}

#region Rooms
		/// <summary>
		/// Sets the callback before the join so that OnJoinGlobalRoom can run it once the join
		/// completes.
		/// </summary>
		public void JoinGlobalRoom( CommonDefs.SimpleCommand delOnJoin = null)
		{
			m_callbackOnJoinRoom = delOnJoin;
			JoinRoom( CHAT_ITEM_TYPE.Public, GLOBAL_ROOM, OnJoinGlobalRoom );
		}

		public void OnLoginJoinGlobal()
		{
			JoinRegionRoom();
		}
		
		/// <summary>
		/// Runs and drops the pending callback, which is OnLoginJoinGlobal after login, then
		/// publishes the player's clan variables and resets the public log.
		/// </summary>
		public void OnJoinGlobalRoom( InGameChatRoom pRoom )
		{
			if( m_callbackOnJoinRoom != null )
			{
				m_callbackOnJoinRoom();	
				m_callbackOnJoinRoom = null;
			}
			SetPlayerProps();
			ClearChatLog( CHAT_ITEM_TYPE.Public ) ;
			AddSystemLogMessage( Lokaki.GetText( 860 ), CHAT_ITEM_TYPE.Public );
			GlobalChatSystemMessageController.Instance.TryToSendPendingMessages();
		}

		/// <summary>
		/// If the player is in a clan with clan chat enabled, the active channel moves to Clan.
		/// </summary>
		public void LeaveGlobalRoom()
		{
			LeaveRoom( CHAT_ITEM_TYPE.Public );

			if( ClanInfoController.Instance.ClanId > 0 && DorvenexGameSaver.IsClanChatEnabled() )
			{
				CurrentChannel = CHAT_ITEM_TYPE.Clan;
			}
		}

		/// <summary>
		/// Skipped if clan chat is unavailable or a clan room already exists. The callback is
		/// stored only when a join request was actually sent.
		/// </summary>
		public void JoinClanRoom( CommonDefs.SimpleCommand delOnJoinClanRoom = null )
		{
			if( !IsClanEnabled() || GetRoom( CHAT_ITEM_TYPE.Clan ) != null )
			{
				return;
			}

			string sClanID = ClanInfoController.Instance.ClanId.ToString();

			for( int i = m_pChatRoomList.Count - 1; i >= 0 ; i-- ) 
			{
				if( m_pChatRoomList[i].GetChatType() == CHAT_ITEM_TYPE.Clan && m_pChatRoomList[i].GetName() != sClanID )
				{
					m_pChatRoomList[i].LeaveRoom();
					m_pChatRoomList[i].Clear();
					m_pChatRoomList.RemoveAt( i );
				}
			}


			if( JoinRoom( CHAT_ITEM_TYPE.Clan, sClanID, OnJoinClanRoom ) )
			{
				m_callbackOnJoinRoom = delOnJoinClanRoom;
			}
		}

		/// <summary>
		/// Runs the stored callback and any pending clan system messages, then continues the chain
		/// into the war room.
		/// </summary>
		public void OnJoinClanRoom( InGameChatRoom pRoom )
		{
			SetPlayerProps();
			ClearChatLog( CHAT_ITEM_TYPE.Clan );
			AddSystemLogMessage( Lokaki.GetText( 860 ), CHAT_ITEM_TYPE.Clan );
			if( m_callbackOnJoinRoom != null )
			{
				m_callbackOnJoinRoom();	
				m_callbackOnJoinRoom = null;
			}
			ClanChatSystemMessagesController.Instance.TryToSendPendingMessages();
			JoinWarRoom();
		}

		public void LeaveClanRoom()
		{
			LeaveRoom( CHAT_ITEM_TYPE.Clan );
			CurrentChannel = CHAT_ITEM_TYPE.Public;
		}

		/// <summary>
		/// Needs a logged-in, connected client. A room of this type is created and listed before
		/// the server answers, so later joins of the same type return false while it is pending or
		/// joined. Every type uses the same 50-user limit.
		/// </summary>
		public bool JoinRoom( CHAT_ITEM_TYPE eType, string sName, InGameChatRoom.JoinRoomDelegate pOnJoinRoomDelegate )
		{
			if( !m_bIsLogged )
			{
				return false;
			}

			if( !( m_pSmartFox.IsConnected ) )
			{
				return false;
			}

			InGameChatRoom pRoom = GetRoom( eType );	
			if( pRoom == null )
			{
				pRoom = new InGameChatRoom( m_pSmartFox, eType );
				m_pChatRoomList.Add( pRoom );
				int iMaxUsers = maxClanChatUsers;
				pRoom.JoinRoom( sName, pOnJoinRoomDelegate, string.Empty , iMaxUsers);
				AddSystemLogMessage( Lokaki.GetText( 1211 ), eType );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns false when no room of that type is listed.
		/// </summary>
		public bool LeaveRoom( CHAT_ITEM_TYPE eType )
		{
			InGameChatRoom pRoom = GetRoom( eType );	
			if( pRoom != null )
			{
				pRoom.LeaveRoom();
				pRoom.Clear();
				m_pChatRoomList.Remove( pRoom );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Publishes the clan name and clan id as user variables, which other clients read from the
		/// sender in OnPublicMessage.
		/// </summary>
		public void SetPlayerProps()
		{
			string sClanID = ClanInfoController.Instance.ClanId.ToString();

			List<UserVariable> pSetVariable = new List<UserVariable>();
			pSetVariable.Add( new SFSUserVariable( userVariableClan, ClanInfoController.Instance.ClanName ) );
			pSetVariable.Add( new SFSUserVariable( userVariableClanId, sClanID ) );

			IRequest request = new SetUserVariablesRequest( pSetVariable );
			m_pSmartFox.Send(request);
		}
		
		/// <summary>
		/// Clears each chat type whose bit is set. The popup's items are cleared only if the active
		/// channel is one of the cleared types.
		/// </summary>
		public void ClearChatLog( CHAT_ITEM_TYPE eChatItemType )
		{
			bool bPublic = ( ( eChatItemType & CHAT_ITEM_TYPE.Public ) != CHAT_ITEM_TYPE.None );
			bool bClan = ( ( eChatItemType & CHAT_ITEM_TYPE.Clan ) != CHAT_ITEM_TYPE.None );
			bool bRegion = ( ( eChatItemType & CHAT_ITEM_TYPE.Region ) != CHAT_ITEM_TYPE.None );
			bool bWar = ( ( eChatItemType & CHAT_ITEM_TYPE.War ) != CHAT_ITEM_TYPE.None );

			if( bPublic )
			{
				ChatController.GetInstance().ClearChat( CHAT_ITEM_TYPE.Public );
			}

			if( bClan )
			{
				ChatController.GetInstance().ClearChat( CHAT_ITEM_TYPE.Clan );	
			}

			if( bRegion )
			{
				ChatController.GetInstance().ClearChat( CHAT_ITEM_TYPE.Region );
				
			}

			if( bWar )
			{
				ChatController.GetInstance().ClearChat( CHAT_ITEM_TYPE.War );
			}

			ChatPopup pChatPopup = UIPopupManager.GetPopup<ChatPopup>( true );
            if ( pChatPopup )
			{
				if ( 
						( bClan && CurrentChannel == CHAT_ITEM_TYPE.Clan ) || 
						( bPublic && CurrentChannel == CHAT_ITEM_TYPE.Public ) || 
						( bRegion && CurrentChannel == CHAT_ITEM_TYPE.Region ) || 
						( bWar && CurrentChannel == CHAT_ITEM_TYPE.War ) 
					) 
				{
					if( pChatPopup )
					{
						pChatPopup.ClearChatItems();
					}
				}
			}
		}

		/// <summary>
		/// Each lookup is a linear scan that returns the first matching room, or null.
		/// </summary>
		public InGameChatRoom GetRoom( CHAT_ITEM_TYPE pType )
		{
			foreach( InGameChatRoom pRoom in m_pChatRoomList )
			{
				if( pRoom.GetChatType() == pType )
				{
					return pRoom;
				}
			}
		
			return null;
		}
		
		public InGameChatRoom GetRoom( int iRoomID )
		{
			foreach( InGameChatRoom pRoom in m_pChatRoomList )
			{
				if( pRoom.GetID() == iRoomID )
				{
					return pRoom;
				}
			}
		
			return null;
		}
		
		public InGameChatRoom GetRoom( string sName )
		{
			foreach( InGameChatRoom pRoom in m_pChatRoomList )
			{
				if( pRoom.GetName() == sName )
				{
					return pRoom;
				}
			}
		
			return null;
		}
		

		/// <summary>
		/// Replaces any stored callback; when called from the login chain it clears it, since no
		/// callback is passed.
		/// </summary>
		void JoinRegionRoom(CommonDefs.SimpleCommand delOnjoin = null)
		{
			m_callbackOnJoinRoom = delOnjoin;
			string name = GetRoomName(CHAT_ITEM_TYPE.Region);
			JoinRoom( CHAT_ITEM_TYPE.Region, name, OnJoinRegionRoom );
		}

		/// <summary>
		/// Publishes the clan variables, resets the region log, then continues the chain into the
		/// clan room.
		/// </summary>
		void OnJoinRegionRoom( InGameChatRoom pRoom )
		{
			SetPlayerProps();
			ClearChatLog( CHAT_ITEM_TYPE.Region ) ;
			AddSystemLogMessage( Lokaki.GetText( 860 ), CHAT_ITEM_TYPE.Region );
			JoinClanRoom();
		}

		void LeaveRegionRoom()
		{
			LeaveRoom( CHAT_ITEM_TYPE.Region );
		}

		public bool IsRegionChatEnabled()
		{
			return true;
		}

		public bool IsWarEnabled()
		{
			bool bEnabled = false;

			if( IsClanEnabled() && ClanInfoController.Instance.HasWar() )
			{
				bEnabled = true;
			}

			return bEnabled;
		}

		/// <summary>
		/// Leaves any war room whose name no longer matches the current pair of clans, for example
		/// after the rival changes, then joins the current one.
		/// </summary>
		public void JoinWarRoom()
		{
			if( IsWarEnabled() )
			{
				CHAT_ITEM_TYPE eType = CHAT_ITEM_TYPE.War;
				string sName = GetRoomName( eType );	

				for( int i = m_pChatRoomList.Count - 1; i >= 0 ; i-- ) 
				{
					if( m_pChatRoomList[i].GetChatType() == CHAT_ITEM_TYPE.War && m_pChatRoomList[i].GetName() != sName )
					{
						m_pChatRoomList[i].LeaveRoom();
						m_pChatRoomList[i].Clear();
						m_pChatRoomList.RemoveAt( i );
					}
				}


				JoinRoom( eType, sName , OnJoinWarRoom );
			}
		}

		protected void OnJoinWarRoom( InGameChatRoom pRoom )
		{
			ClearChatLog( CHAT_ITEM_TYPE.War );
		}

		/// <summary>
		/// Dispatches a join by chat type. The War case ignores the callback, and other types do
		/// nothing.
		/// </summary>
		public void JoinRoom(CHAT_ITEM_TYPE eType, CommonDefs.SimpleCommand delOnJoinRoom)
		{
			switch( eType  )
			{
			case CHAT_ITEM_TYPE.Clan:
				{
					JoinClanRoom( delOnJoinRoom );
					break;
				}
			case CHAT_ITEM_TYPE.Region:
				{
					JoinRegionRoom( delOnJoinRoom );
					break;
				}
			case CHAT_ITEM_TYPE.Public:
				{
					JoinGlobalRoom( delOnJoinRoom );
					break;
				}
			case CHAT_ITEM_TYPE.War:
				{
					JoinWarRoom();
					break;
				}
			}
		}
#endregion

#region LOG
		/// <summary>
		/// Calls to this method are removed from builds that do not define DEBUG.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		void Log(string sLog, int iPriority = 0)
		{
			Debug.Log( "------- " + sLog );
		}
		/// <summary>
		/// Builds a one-line status with each listed room after the separator. Calling IsConnected
		/// here can also arm a restart.
		/// </summary>
		public string DumpRooms( string sSeparator )
		{
			string sMsg = string.Empty;
			sMsg += " Type[Smartfox2x]";
			sMsg += " connected["   + IsConnected() + "]";
			sMsg += " ip["   + m_sServerIP + "]";
			sMsg += " zone[" + m_sCurrentZone + "]";
			foreach ( InGameChatRoom pRoom in m_pChatRoomList )
			{
				if( pRoom != null )
				{
					sMsg += sSeparator + "type[" + pRoom.GetChatType() + "] id[" + pRoom.GetID() + "] name[" + pRoom.GetName() + "]" ;
				}
			}
			return sMsg;
		}
		
		/// <summary>
		/// Logs each key and value of the event's parameters, one per line.
		/// </summary>
		void Dump( string sCommand, BaseEvent pEvent )
		{
			string sMsg = ">>>> " + sCommand + ". BaseEvent Bump:";
			foreach ( object oKey in pEvent.Params.Keys )
			{
				sMsg += "\n >>>>>>>>  Key[" + oKey + "] value[" + pEvent.Params[oKey] + "]";
			}
			Debug.Log( sMsg );
		}
		
#endregion
	}

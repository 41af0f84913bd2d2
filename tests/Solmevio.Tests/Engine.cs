using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solmevio.Tests
{
	/// <summary>
	/// Each test that runs game code starts from an empty engine, with its own saved-data folder.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected EngineTest()
		{
			EnginePlayer.Reset();
			EnginePlayer.RealTime = false;
			EnginePlayer.FrameTime = 1f / 30f;
			EnginePlayer.PersistentDataPath = Path.Combine(Path.GetTempPath(), "solmevio-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(EnginePlayer.PersistentDataPath);
		}

		/// <summary>
		/// Runs frames until bDone holds, failing after iMaxFrames.
		/// </summary>
		protected static void RunUntil(Func<bool> bDone, int iMaxFrames = 600)
		{
			for (int i = 0; i < iMaxFrames && !bDone(); i++)
				EnginePlayer.Step();
			Assert.True(bDone(), "condition not reached in " + iMaxFrames + " frames");
		}

		public virtual void Dispose()
		{
			EnginePlayer.Reset();
		}
	}
}

namespace Solmevio.Tests
{
	/// <summary>
	/// The game server stand-in, started once in this process on a free port of 127.0.0.1.
	/// </summary>
	public static class TestServer
	{
		private static string s_sUrl;

		public static string Url
		{
			get
			{
				if (s_sUrl == null)
					s_sUrl = Start();
				return s_sUrl;
			}
		}

		/// <summary>
		/// Another server, on a free port, with no players yet (a test that needs to know who is
		/// there), started with the given command-line options (the game data's folder, as
		/// sResources, or --event=BOSS); its address.
		/// </summary>
		public static string Start(params string[] vOptions)
		{
			System.Net.Sockets.TcpListener pProbe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			pProbe.Start();
			int iPort = ((System.Net.IPEndPoint)pProbe.LocalEndpoint).Port;
			pProbe.Stop();
			System.Threading.Thread pThread = new System.Threading.Thread(() => GameServer.Program.Main(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Prepend(vOptions, iPort.ToString()))));
			pThread.IsBackground = true;
			pThread.Start();
			System.Threading.Thread.Sleep(300);
			return "http://127.0.0.1:" + iPort + "/";
		}

		/// <summary>
		/// A copy of the game data (its settings and texts) whose ServerDefsOverride holds the given
		/// Def lines; its folder, for Start.
		/// </summary>
		public static string DataWith(string sDefs)
		{
			string sResources = Path.Combine(Path.GetTempPath(), "solmevio-tests", Guid.NewGuid().ToString("N"));
			foreach (string sSub in new[] { "GameSettings", "Lokaki" })
			{
				Directory.CreateDirectory(Path.Combine(sResources, sSub));
				foreach (string sFile in Directory.GetFiles(Path.Combine(GameServer.GameData.FindResources(), sSub)))
					File.Copy(sFile, Path.Combine(sResources, sSub, Path.GetFileName(sFile)));
			}
			File.WriteAllText(Path.Combine(sResources, "GameSettings", "ServerDefsOverride.xml"), "<ServerDefsOverride>" + sDefs + "</ServerDefsOverride>");
			return sResources;
		}
	}

	/// <summary>
	/// A test that starts the game as the host does, against the game server stand-in. Each test
	/// starts and ends with the game cleared (ClearGame), so it plays a fresh start of the program on
	/// a new device; meanwhile the server's clock follows the game's simulated clock.
	/// </summary>
	public abstract class GameTest : EngineTest
	{
		/// <summary>
		/// The server's time (Unix seconds) when the engine's clock last started from 0.
		/// </summary>
		private long m_lClockStart;

		protected GameTest()
		{
			EnginePlayer.RealTime = false;
			Scenes.ServerList = new string[] { TestServer.Url };
			EnginePlayer.BuildLevel = Scenes.BuildLevel;
			ClearGame();
			// The game reads the time as the server's last answer plus the engine's time since, and
			// frames run far ahead of the real clock: the server's clock runs on the engine's time
			// too, or each answer would set the game's clock back to the real one.
			m_lClockStart = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			GameServer.ServerState.Clock = () => m_lClockStart + (long)Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Ends the program as the game's own restart clears it, then empties the engine: the next
		/// boot is a new start of the program (a test's "leave and come back" on the same device).
		/// The game's restart keeps the reward singletons (the same program goes on), so they are
		/// dropped with their listeners, and so are the listeners of the ended objects; the server's
		/// clock keeps the time gone by.
		/// </summary>
		protected void ClearGame()
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnGameRestart);
			// In the restart's scene, as the restarter clears the game there.
			Scenes.BuildLevel("Restart");
			new GameObject("GameRestarter").AddComponent<GameRestarter>().ClearStatics();
			if (SingletonClass<DailyQuestController>.HasInstance())
			{
				DailyQuestController.GetInstance().Clear();
				RenrenorTriggerManager.RemoveEvent(DailyQuestController.GetInstance());
			}
			SingletonClass<DailyQuestController>.m_pInstance = null;
			SingletonClass<OffersManager>.m_pInstance = null;
			m_lClockStart += (long)Time.realtimeSinceStartup;
			EnginePlayer.Reset();
			FieldInfo pDelegate = typeof(RenrenorTriggerEvent).GetField("m_delEvent", BindingFlags.Instance | BindingFlags.NonPublic);
			var vEvents = (System.Collections.Generic.Dictionary<RenrenorTriggerManager.EVENT, System.Collections.Generic.List<RenrenorTriggerEvent>>)typeof(RenrenorTriggerManager).GetField("m_dEvents", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			foreach (System.Collections.Generic.List<RenrenorTriggerEvent> vList in vEvents.Values)
				vList.RemoveAll(pListener => ((Delegate)pDelegate.GetValue(pListener)).Target is UnityEngine.Object);
		}

		/// <summary>
		/// The game's next start, once the server's event (of its start, for four days at most) is over.
		/// </summary>
		protected void BootAfterTheEvent()
		{
			long lAfterEnd = GameServer.ServerState.Now() + 4 * 86400L;
			GameServer.ServerState.Clock = () => lAfterEnd + (long)Time.realtimeSinceStartup;
			ClearGame();
			BootToBase();
		}

		/// <summary>
		/// The management menu's events button opens the event's leaderboard: its list of rows.
		/// </summary>
		protected static UIScrollList OpenEventLeaderboard()
		{
			GameEventsButton pEvents = Field<GameEventsButton>(PanelControllerBase.GetPanel<ManagementMenu>(), "m_pGameEventsButton");
			TapControl(Field<UISimpleSprite>(pEvents, "m_imgBackground"));
			return Field<UIScrollList>(UIPopupManager.GetPopup<EventLeaderboardPopup>(true), "m_pScrollList");
		}

		/// <summary>
		/// The game is left: it pauses and saves, its last requests reach the server.
		/// </summary>
		protected static void Leave()
		{
			foreach (GameObject pObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
				if (pObject.transform.parent == null)
					pObject.BroadcastMessage("OnApplicationPause", true, SendMessageOptions.DontRequireReceiver);
			int iIdle = 0;
			RunUntilReal(() => (iIdle = WebServiceScript.GetInstance().IsProcessingAnyRequest() ? 0 : iIdle + 1) > 30, 10f);
		}

		/// <summary>
		/// Boots the game from its first scene until the player's base is built in management.
		/// </summary>
		protected void BootToBase()
		{
			Scenes.BuildLevel("Loadmap");
			RunUntilReal(() => Application.loadedLevelName == "Base Management"
				&& BuildingsInfoManager.GetInstance() != null
				&& BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall) != null
				&& GameModeChanger.GetInstance() != null && !GameModeChanger.GetInstance().IsLoadingLevel());
		}

		/// <summary>
		/// Runs frames until bDone holds, letting real time pass for the server's answers; fails
		/// after fSeconds of real time.
		/// </summary>
		protected static void RunUntilReal(Func<bool> bDone, float fSeconds = 60f)
		{
			System.Diagnostics.Stopwatch pClock = System.Diagnostics.Stopwatch.StartNew();
			while (!bDone() && pClock.Elapsed.TotalSeconds < fSeconds)
			{
				EnginePlayer.Step();
				System.Threading.Thread.Sleep(2);
			}
			Assert.True(bDone(), "condition not reached in " + fSeconds + " s");
		}

		/// <summary>
		/// Calls the handler a button is wired to, as its tap does: the method of that name (on the
		/// target's class or a base) that takes the arguments given.
		/// </summary>
		protected static object Tap(object pTarget, string sMethod, params object[] vArgs)
		{
			MethodInfo pMethod = null;
			for (Type t = pTarget.GetType(); pMethod == null && t != null; t = t.BaseType)
				pMethod = System.Linq.Enumerable.FirstOrDefault(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
					m => m.Name == sMethod && m.GetParameters().Length == vArgs.Length);
			Assert.NotNull(pMethod);
			return pMethod.Invoke(pTarget, vArgs);
		}

		/// <summary>
		/// A field of a script (a control of a screen, as its prefab holds it), on its class or a base.
		/// </summary>
		protected static T Field<T>(object pTarget, string sField)
		{
			FieldInfo pField = null;
			for (Type t = pTarget.GetType(); pField == null && t != null; t = t.BaseType)
				pField = t.GetField(sField, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			return (T)pField.GetValue(pTarget);
		}

		/// <summary>A finger's tap on a control: press, then tap.</summary>
		protected static void TapControl(IUIObject pControl)
		{
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			pControl.OnInput(ref ptr);
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			pControl.OnInput(ref ptr);
		}

		/// <summary>
		/// The base's reports button, then the attacks tab: its list of rows.
		/// </summary>
		protected static UIScrollList OpenAttackReports()
		{
			TapControl(PanelControllerBase.GetPanel<ManagementMenu>().GetDialogReports().GetComponent<UIButton>());
			SocialReportPopup pReports = UIPopupManager.GetPopup<SocialReportPopup>(false);
			RunUntil(() => pReports.IsOpen() && !pReports.IsAnimating(), 120);
			TapControl(pReports.m_spriteAttackTab);
			return Field<UIScrollList>(pReports, "m_pScrollList");
		}

		public override void Dispose()
		{
			ClearGame();
			GameServer.ServerState.Clock = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			EnginePlayer.BuildLevel = null;
			base.Dispose();
		}
	}

	/// <summary>
	/// Another device's player on the server stand-in, played by direct calls of its routes.
	/// </summary>
	public class OtherPlayer
	{
		static readonly HttpClient s_pHttp = new HttpClient();
		public int m_iId;
		string m_sCtag;

		/// <summary>A new device's player, as its login leaves him.</summary>
		public OtherPlayer()
		{
			JsonObject pLogin = (JsonObject)Call("session", "player_id", "-1", "uid", "", "data", System.Guid.NewGuid().ToString("N"));
			m_iId = (int)pLogin["player_id"];
			m_sCtag = (string)pLogin["ctag"];
		}

		/// <summary>A new player of that name and trophies.</summary>
		public OtherPlayer(string sName, int iTrophies = 1000) : this()
		{
			Call("updatePlayerName", "name", sName);
			Call("savePlayerProgress", "player_save", new JsonObject { ["throphies"] = iTrophies }.ToJsonString());
		}

		/// <summary>A player known by id, played as the server knows him by id.</summary>
		public OtherPlayer(int iId)
		{
			m_iId = iId;
		}

		/// <summary>The route's "result"; fails the test when the route does not pass.</summary>
		public JsonNode Call(string sRoute, params string[] vFields)
		{
			JsonObject pReply = Send(sRoute, vFields);
			Assert.True((int)pReply["passed"] == 1, sRoute + ": " + pReply["result"]);
			return pReply["result"];
		}

		/// <summary>A route's whole reply.</summary>
		public JsonObject Send(string sRoute, params string[] vFields)
		{
			Dictionary<string, string> lForm = new Dictionary<string, string> { { "act", sRoute }, { "ctag", m_sCtag ?? "" } };
			if (m_iId > 0)
				lForm["player_id"] = m_iId.ToString();
			for (int i = 0; i < vFields.Length; i += 2)
				lForm[vFields[i]] = vFields[i + 1];
			HttpResponseMessage pResponse = s_pHttp.PostAsync(Scenes.ServerList[0] + sRoute, new FormUrlEncodedContent(lForm)).Result;
			return (JsonObject)JsonNode.Parse(pResponse.Content.ReadAsStringAsync().Result);
		}

		/// <summary>A result the route writes as JSON text.</summary>
		public JsonNode CallJson(string sRoute, params string[] vFields)
		{
			return JsonNode.Parse((string)Call(sRoute, vFields));
		}

		/// <summary>A clan he leads; join type 1 lets anyone in, 2 by request.</summary>
		public int CreateClan(string sName, int iJoinType = 1)
		{
			Call("savePlayerProgress", "player_save", "{\"gold\":10000}");
			JsonObject pClan = new JsonObject { ["name"] = sName, ["description"] = "", ["join_type"] = iJoinType, ["required_trophy"] = 0, ["logo_path"] = "clan_icon02" };
			return (int)Call("createClan", "clan_json", pClan.ToJsonString())["clan_id"];
		}
	}
}

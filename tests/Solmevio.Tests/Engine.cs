using System;
using System.IO;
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
				{
					System.Net.Sockets.TcpListener pProbe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
					pProbe.Start();
					int iPort = ((System.Net.IPEndPoint)pProbe.LocalEndpoint).Port;
					pProbe.Stop();
					System.Threading.Thread pThread = new System.Threading.Thread(() => GameServer.Program.Main(new[] { iPort.ToString() }));
					pThread.IsBackground = true;
					pThread.Start();
					s_sUrl = "http://127.0.0.1:" + iPort + "/";
					System.Threading.Thread.Sleep(300);
				}
				return s_sUrl;
			}
		}
	}

	/// <summary>
	/// A test that starts the game as the host does, against the game server stand-in.
	/// </summary>
	public abstract class GameTest : EngineTest
	{
		protected GameTest()
		{
			EnginePlayer.RealTime = false;
			Scenes.ServerList = new string[] { TestServer.Url };
			EnginePlayer.BuildLevel = Scenes.BuildLevel;
			ClearGame();
		}

		/// <summary>
		/// The game's singletons outlive the engine's reset (a test before may have booted): they
		/// are cleared as the game's restart clears them, in its restart scene, so a boot is a fresh
		/// start.
		/// </summary>
		protected static void ClearGame()
		{
			Scenes.BuildLevel("Restart");
			new GameObject("GameRestarter").AddComponent<GameRestarter>().ClearStatics();
			EnginePlayer.Reset();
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

		public override void Dispose()
		{
			EnginePlayer.BuildLevel = null;
			base.Dispose();
		}
	}
}

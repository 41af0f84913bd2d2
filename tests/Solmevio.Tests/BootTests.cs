/*
 * Tests that boot the game to the player's base and check what stays the same after a restart.
 * They also check that the download falls back to bundled data when no server answers, that an old
 * base save loads as a single MainHall, and that a timeout label can be reused once its object is
 * destroyed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	public class BootTests : GameTest
	{
		/// <summary>
		/// Returns each building as a "type@position" string, sorted, so two loads of the same base
		/// compare equal whatever order the units manager lists them in.
		/// </summary>
		static string[] Buildings()
		{
			// Trash is spawned anew on each visit; the rest is the saved base.
			return GameWorld.GetUnitsManager().GetBuildings().Where(b => b.GetBuildingType() != BUILDING_TYPE.Trash)
				.Select(b => b.GetBuildingType() + "@" + b.transform.position).OrderBy(s => s).ToArray();
		}

		[Fact]
		public void BootReachesThePlayersBaseAndTheSameDeviceGetsItBackAfterARestart()
		{
			BootToBase();
			int iPlayer = Player.GetInstance().GetData().GetId();
			Assert.True(iPlayer >= 1000, "player id from the server");
			Assert.NotNull(PanelControllerBase.GetPanel<ManagementMenu>());
			string[] vFirst = Buildings();
			Assert.Contains(vFirst, s => s.StartsWith("MainHall@"));

			// After the restart, the test waits for the Loadmap level before booting again, so
			// that BootToBase starts from the same point as the first boot.
			GameRestarter.Restart();
			RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			BootToBase();
			Assert.Equal(iPlayer, Player.GetInstance().GetData().GetId());
			// Equal sorted lists show that the restarted game loaded the same buildings at the
			// same positions.
			Assert.Equal(vFirst, Buildings());
		}

		/// <summary>
		/// A server that does not answer fails each data file's request: the download ends on the
		/// game's bundled files.
		/// </summary>
		[Fact]
		public void WithNoServerTheBootEndsItsDownloadOnTheBundledGameData()
		{
			// Binding to port 0 makes the OS pick a free port; stopping the listener at once
			// leaves nothing listening there, so every request to this server fails.
			System.Net.Sockets.TcpListener pProbe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			pProbe.Start();
			int iPort = ((System.Net.IPEndPoint)pProbe.LocalEndpoint).Port;
			pProbe.Stop();
			Scenes.ServerList = new string[] { "http://127.0.0.1:" + iPort + "/" };
			Scenes.BuildLevel("Loadmap");
			RunUntilReal(() => GameDataDownloader.GetInstance().IsDownloadComplete(), 30f);
			Assert.NotNull(GameDataReader.GetHeroData(HeroType.HERO_MAXIMUS, 1));
		}

		[Fact]
		public void ABaseSaveOfAnOldBuildAlsoKeptAsTheLocalSaveIsWipedToAMainHall()
		{
			BootToBase();
			// This save has a version and a build count but no building entries; the test expects
			// it to load as one MainHall.
			string sOld = "{\"_version\":1,\"_iBuildCount\":3}";
			DorvenexGameSaver.SavePlayerBuildings(sOld);
			BaseBuilding[] vLoaded = SceneBuildingInfo.LoadBuildings(sOld, TeamType.TEAM_1);
			Assert.Equal(new[] { BUILDING_TYPE.MainHall }, vLoaded.Select(b => b.GetBuildingType()).ToArray());
		}

		[Fact]
		public void ATimeoutWhoseObjectWasDestroyedLeavesItsLabelFreeForTheNextOne()
		{
			BootToBase();
			// A snapshot of the objects taken before the timeout is created lets the new timeout
			// object be picked out by difference.
			GameObject[] vBefore = Object.FindObjectsOfType<GameObject>();
			Assert.True(TimeoutManager.CreateTimeout("Test", 1f, () => { }));
			// Its object goes as a level load takes it.
			Object.Destroy(Object.FindObjectsOfType<GameObject>().Except(vBefore).Single(o => o.name == "TimeoutObject (Generated)"));
			// Unity destroys objects at the end of a frame, so one engine step is needed before
			// the label is tested again.
			EnginePlayer.Step();
			bool bFired = false;
			Assert.True(TimeoutManager.CreateTimeout("Test", 1f, () => bFired = true));
			RunUntil(() => bFired, 90);
		}
	}
}

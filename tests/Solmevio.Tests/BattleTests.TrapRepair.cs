using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Traps: what a defence leaves to repair.
	/// </summary>
	public partial class BattleTests
	{
		/// <summary>
		/// The player of the device whose saved data is in sPath comes back to the game and closes
		/// what it is shown (the attack report with its tutorial's dialogues, rewards).
		/// </summary>
		void BootAs(string sPath)
		{
			BootDevice(sPath);
			for (int i = 0; i < 20; i++)
			{
				RunUntil(() => !UIManager.instance.IsInputLocked(), 300);
				UIPopup pPopup = UIPopupManager.GetInstance().GetCurrentPopup();
				TutorialPopup pTutorial = UIPopupManager.GetPopup<TutorialPopup>(true);
				if (pPopup == null)
					return;
				if (pTutorial != null && pTutorial.IsOpen())
					TapDialogues();
				else
					Tap(pPopup, pPopup is GenericPopup ? "OnClickConfirm" : "OnClickCloseButton");
				Steps(30);
			}
		}

		static void Steps(int iFrames)
		{
			for (int i = 0; i < iFrames; i++)
				EnginePlayer.Step();
		}

		[Fact]
		public void MinesThatWentOffInADefenceAreRepairedForTheirPriceAndStayRepaired()
		{
			// Two mines side by side west of the base (the second is offered beside the first; they
			// do not set each other off), and a wall.
			BootNewPlayer();
			string sDefender = EnginePlayer.PersistentDataPath;
			ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			ManagementInputReceiver.GetInstance().CreateTower(BUILDING_TYPE.Barrier, new RenrenorPoint2(-9, 4));
			Steps(5);
			Tap(pMenu, "OnClickConfirm");
			Steps(5);
			Tap(pMenu, "OnClickCancel");
			ManagementInputReceiver.GetInstance().CreateTower(BUILDING_TYPE.GroundTrap, new RenrenorPoint2(-9, -1));
			for (int i = 0; i < 2; i++)
			{
				Tap(pMenu, "OnClickConfirm");
				Steps(5);
			}
			BaseBuilding[] vMines = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.GroundTrap).ToArray();
			Assert.Equal(2, vMines.Length);
			RunUntil(() => vMines.All(m => !m.IsUpgrading()), 900);
			Assert.All(vMines, m => Assert.Equal(BuildingState.READY, m.GetBuildingState()));
			Leave();

			// Another player's hero walks over them.
			BootNewPlayer();
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			Assert.Equal(2, GameWorld.GetUnitsManager().GetBuildings().Count(b => b is TrapMine && b.IsAlive()));
			Assert.Single(GameWorld.GetUnitsManager().GetBuildings(), b => b.IsBarrier() && b.IsAlive());
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-75f, 0f, -5f));
			RunUntil(() => GameWorld.GetUnitsManager().GetBuildings().Count(b => b is TrapMine && b.IsAlive()) == 0, 1800);
			Retreat(pHud);
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickContinue");
			WaitBase();
			Leave();

			// The defender finds them gone off: short of nano, the repair is refused; then both are
			// repaired for their build price.
			BootAs(sDefender);
			pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			vMines = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.GroundTrap).ToArray();
			Assert.All(vMines, m => Assert.Equal(BuildingState.DESTROYED, m.GetBuildingState()));
			int iPrice = GameDataReader.GetBuildingData(BUILDING_TYPE.GroundTrap, 0).Value.GetPriceNano();
			int iNano = Player.GetInstance().GetData().GetNano();
			Player.GetInstance().GetData().SetNano(iPrice - 1);
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(vMines[0]);
			Tap(pMenu, "OnClickRepair");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is ResourcePurchasePopup && !UIManager.instance.IsInputLocked(), 300);
			Assert.Equal(BuildingState.DESTROYED, vMines[0].GetBuildingState());
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickCloseButton");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() == null, 100);

			Player.GetInstance().GetData().SetNano(iNano);
			Tap(pMenu, "OnClickRepairAll");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup && !UIManager.instance.IsInputLocked(), 300);
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickConfirm");
			Steps(30);
			Assert.All(vMines, m => Assert.Equal(BuildingState.READY, m.GetBuildingState()));
			Assert.Equal(iNano - 2 * iPrice, Player.GetInstance().GetData().GetNano());
			Leave();

			BootAs(sDefender);
			Assert.All(BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.GroundTrap), m => Assert.Equal(BuildingState.READY, m.GetBuildingState()));
			Assert.Equal(iNano - 2 * iPrice, Player.GetInstance().GetData().GetNano());
		}
	}
}

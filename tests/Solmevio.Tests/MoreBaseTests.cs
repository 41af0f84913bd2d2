using System.Linq;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The base, part 2: moving a building, walls, a collector's boost.
	/// </summary>
	public partial class BaseTests
	{
		/// <summary>
		/// A finger on the world point vFrom drags to vTo and lifts.
		/// </summary>
		static void Drag(Vector3 vFrom, Vector3 vTo)
		{
			Camera pCamera = GameWorld.GetInstance().GetMainCamera().GetCamera();
			for (int i = 0; i <= 11; i++)
			{
				TouchPhase ePhase = i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved;
				Vector3 vAt = Vector3.Lerp(vFrom, vTo, Mathf.Min(i, 10) / 10f);
				EnginePlayer.Touches = new[] { new Touch { fingerId = 0, position = pCamera.WorldToScreenPoint(vAt), phase = ePhase } };
				EnginePlayer.Step();
			}
			EnginePlayer.Touches = new Touch[0];
			EnginePlayer.Step();
		}

		[Fact]
		public void TheBotsCampMovesToFreeGroundNotOntoAnotherBuildingAndStaysWhereItWasDropped()
		{
			Arrive();
			BaseBuilding pCamp = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsCamp);
			// Ground 30 units south, or elsewhere where trash spawned there at random on arrival (the
			// spots lie further apart than the 3 tiles each side that are looked at, so one trash blocks one).
			Vector3 vFree = new[] { new Vector3(0f, 0f, -30f), new Vector3(0f, 0f, -70f), new Vector3(35f, 0f, 0f), new Vector3(35f, 0f, -35f), new Vector3(0f, 0f, 35f) }.Select(v => pCamp.transform.position + v).First(v => BuildingsTileManager.GetInstance().GetTileBuilding(v, 3) == null);
			Select(pCamp);
			Drag(pCamp.transform.position, vFree);
			Assert.True(ManagementInputReceiver.GetInstance().MayPlace());
			Select(null);
			Vector3 vPlace = pCamp.transform.position;
			Assert.True(Vector3.Distance(vFree, vPlace) < 5f);

			// Onto the main hall: refused, it goes back where it stood.
			Select(pCamp);
			Drag(vPlace, BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall).transform.position);
			Assert.False(ManagementInputReceiver.GetInstance().MayPlace());
			Select(null);
			Assert.Equal(vPlace, pCamp.transform.position);

			Restart();
			Assert.Equal(vPlace, BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsCamp).transform.position);
		}

		[Fact]
		public void WallsBoughtInAChainJoinTheirNeighboursAreKeptAndARowTurnsAsOne()
		{
			Arrive();
			int iNano = Data().GetNano();
			Tap(OpenShopAt("OnClickShop", "OnClickDefense", BUILDING_TYPE.Barrier), "OnClickBuy");
			RunUntil(() => !UIPopupManager.GetPopup<ShoppingPopup>().IsOpen() && ManagementInputReceiver.GetInstance().IsNewTower(), 200);
			Frames(5);
			BaseBuilding pWall = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			// Ground for the row (and its turn) that the trash spawned at random on arrival leaves free.
			Drag(pWall.transform.position, new[] { 40f, 60f, 80f }.Select(z => new Vector3(-40f, 0f, z)).First(v => BuildingsTileManager.GetInstance().GetTileBuilding(v + new Vector3(7.5f, 0f, 0f), 3) == null));

			// Each confirmed wall is paid and built at once; the next is offered beside it, selected.
			for (int i = 0; i < 3; i++)
			{
				Tap(Menu(), "OnClickConfirm");
				Frames(5);
				BaseBuilding pNext = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
				Assert.True(ManagementInputReceiver.GetInstance().IsNewTower());
				Assert.Equal(BUILDING_TYPE.Barrier, pNext.GetBuildingType());
				Assert.Equal(5f, Vector3.Distance(pWall.transform.position, pNext.transform.position), 1);
				pWall = pNext;
			}
			Tap(Menu(), "OnClickCancel");
			Frames(5);
			EncodedList<BaseBuilding> vWalls = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Barrier);
			Assert.Equal(3, vWalls.Count);
			Assert.Equal(iNano - 3 * Price(BUILDING_TYPE.Barrier, 0, RESOURCE_TYPE.Nano), Data().GetNano());
			// A wall with a wall on its right joins it.
			Assert.Equal(2, vWalls.Count(w => Field<bool[]>(w.GetViewBehaviour(), "m_vHasConnection")[0]));

			Restart();
			vWalls = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Barrier);
			Assert.Equal(3, vWalls.Count);
			BaseBuilding pMiddle = vWalls.OrderBy(w => w.transform.position.x).ElementAt(1);
			Select(pMiddle);
			Tap(Menu(), "OnClickBonusSelect");
			Assert.Equal(3, ManagementInputReceiver.GetInstance().GetSelectedBuildingAll().Length);
			Tap(Menu(), "OnClickRotate");
			Select(null);
			Assert.All(vWalls, w => Assert.Equal(pMiddle.transform.position.x, w.transform.position.x));
			Assert.Equal(10f, vWalls.Max(w => w.transform.position.z) - vWalls.Min(w => w.transform.position.z), 1);
		}

		[Fact]
		public void ABoostDoublesACollectorsProductionForItsCrystalsAndIsKept()
		{
			Arrive();
			ResourceColletor pNano = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorNano);
			int iCash = Data().GetCash();
			ServerDefs pDefs = WebServiceHandler.GetInstance().m_ServerDefs;
			Select(pNano);
			Tap(Menu(), "OnClickCollect");
			Tap(Menu(), "OnClickBoost");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			RunUntilReal(() => pNano.HasBoost(), 10f);
			Assert.Equal(iCash - pNano.GetUnitData().GetPriceCash(), Data().GetCash());
			Assert.Equal(pDefs.GetResourceBoosterFactor(), pNano.GetBoostFactor());
			Assert.InRange(pNano.GetBoostRemainingTime(), pDefs.GetResourceBoosterDuration() - System.TimeSpan.TicksPerMinute, pDefs.GetResourceBoosterDuration());

			// A minute gives twice what it gives unboosted.
			Frames(1800);
			float fExpected = 2f * 60f * pNano.GetProductionRate() / 3600f;
			Assert.InRange(pNano.GetResourceCount(), Mathf.FloorToInt(fExpected) - 1, Mathf.CeilToInt(fExpected) + 1);

			Restart();
			pNano = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorNano);
			Assert.True(pNano.HasBoost());
			Assert.Equal(iCash - pNano.GetUnitData().GetPriceCash(), Data().GetCash());
		}
	}

	/// <summary>
	/// Heroes, part 2: the skill reset, a tired hero's rest.
	/// </summary>
	public partial class ArmyTests
	{
		[Fact]
		public void AHerosSkillResetGivesItsPointsBackAndIsKeptAfterANewLogin()
		{
			BootAndDismiss();
			HeroesHallPopup pPopup = OpenHeroesHall();
			HeroesHallSkillPopup pSkill = UIPopupManager.GetPopup<HeroesHallSkillPopup>();
			Touch(Field<SkillUpgradeListItem[]>(pPopup, "m_SkillUpgradeList")[1].SkillIcon);
			RunUntil(() => pSkill.IsOpen(), 100);
			Field<UIButton>(pSkill, "m_btnUpgrade").InvokeAction();
			RunUntil(() => !pSkill.IsOpen(), 100);
			RunSeconds(0.5f);
			Assert.Equal(0, Hero(HeroType.HERO_MAXIMUS).GetRemainingSkillPoints());

			Touch(Field<UIButton>(pPopup, "m_btnResetSkills"));
			Confirm();
			RunSeconds(0.5f);
			Assert.Equal(-1, Hero(HeroType.HERO_MAXIMUS).GetSkillLevel(SkillType.FURY));
			Assert.Equal(1, Hero(HeroType.HERO_MAXIMUS).GetRemainingSkillPoints());

			LeaveAndReturn();
			Assert.Equal(-1, Hero(HeroType.HERO_MAXIMUS).GetSkillLevel(SkillType.FURY));
			Assert.Equal(1, Hero(HeroType.HERO_MAXIMUS).GetRemainingSkillPoints());
		}

		[Fact]
		public void ATiredHeroIsWokenForTheCrystalsOfItsRestAndStaysRested()
		{
			BootAndDismiss();
			// The hero comes back tired from a battle, and the battle's end is saved.
			HeroInfo pHero = Player.GetInstance().GetHeroInfo();
			pHero.SetTired(true);
			Player.SerializeHero();
			WebServiceHandler.GetInstance().SyncServer();
			RunSeconds(1f);
			Assert.Equal((double)HeroInfo.CalculateTiredDateDuration(pHero.GetHeroType(), pHero.GetLevel()), (double)(pHero.GetTiredRemainingDuration() / System.TimeSpan.TicksPerSecond), 2.0);
			int iCash = Data().GetCash();
			int iPrice = HeroDataController.CalcHeroSpeedupPrice(pHero);
			Assert.True(iPrice > 0);

			// The heroes hall shows the rest and its price; the coffee is on offer beside it.
			HeroesHallPopup pPopup = OpenHeroesHall();
			UIHeroTiredDataView pView = pPopup.GetComponentInChildren<UIHeroTiredDataView>();
			Assert.True(Field<GameObject>(pView, "m_pTiredContent").activeSelf);
			Assert.Equal(iPrice.ToString(), Field<SpriteText>(pView, "m_labelPrice").Text);
			Tap(pView, "OnClickCoffee");
			CoffeePurchasePopup pCoffee = UIPopupManager.GetPopup<CoffeePurchasePopup>();
			RunUntil(() => pCoffee.IsOpen(), 100);
			// Its row is the store's cup (the crystal one is not offered); the store takes no payment.
			ShoppingCoffeeView[] vRows = Field<ShoppingCoffeeView[]>(pCoffee, "m_vShoppingCoffeeView");
			Assert.True(vRows[0].gameObject.activeSelf && vRows[0].GetCoffeeInfo().IsIAP());
			Assert.False(vRows[1].gameObject.activeSelf);
			Tap(pCoffee, "OnClickCoffeeBuy", vRows[0]);
			Confirm();
			RunSeconds(1f);
			// After the store's failure, the game's: the cup for all the heroes was not bought.
			Assert.Equal(Defs.GUI_LIGHT_YELLOW_COLOR + "All your heroes[#] did not get a coffee: it was not bought.", Field<SpriteText>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_labelDescription").Text);
			Assert.False(pHero.IsIgnoreTiredEnabled());
			pCoffee.Close();
			RunSeconds(1f);

			Tap(pView, "OnClickSpeedup");
			Confirm();
			RunUntilReal(() => !Hero(pHero.GetHeroType()).IsTired(), 10f);
			RunSeconds(2f);
			Assert.InRange(Data().GetCash(), iCash - iPrice - 1, iCash - iPrice);
			Assert.False(Field<GameObject>(pView, "m_pTiredContent").activeSelf);
			int iLeft = Data().GetCash();

			LeaveAndReturn();
			Assert.False(Hero(pHero.GetHeroType()).IsTired());
			Assert.Equal(iLeft, Data().GetCash());
		}
	}
}

namespace Solmevio.Tests
{
	/// <summary>
	/// Traps, part 2: what a defence leaves to repair.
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

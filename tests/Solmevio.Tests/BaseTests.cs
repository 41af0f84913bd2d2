using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The player's base: building from the shop, upgrading and finishing now, collecting resources,
	/// workers and trash, shields; driven from the boot through the menus' handlers as taps would.
	/// </summary>
	public partial class BaseTests : GameTest
	{
		#region Taps

		static void Frames(int iFrames)
		{
			for (int i = 0; i < iFrames; i++)
				EnginePlayer.Step();
		}

		static ManagementMenu Menu()
		{
			return PanelControllerBase.GetPanel<ManagementMenu>();
		}

		static PlayerInfo Data()
		{
			return Player.GetInstance().GetData();
		}

		static UIPopup CurrentPopup()
		{
			return UIPopupManager.GetInstance().GetCurrentPopup();
		}

		/// <summary>
		/// The popup on top once it has opened (input is held while it animates in).
		/// </summary>
		static T Popup<T>() where T : UIPopup
		{
			RunUntil(() => CurrentPopup() is T && CurrentPopup().IsOpen() && !CurrentPopup().IsAnimating() && !UIManager.instance.IsInputLocked(), 200);
			return (T)CurrentPopup();
		}

		static int Busy()
		{
			return BuildingsInfoManager.GetInstance().GetBusyWorkersAmount();
		}

		/// <summary>
		/// Boots to the base and closes what opens on arrival (notice, rewards) with their close
		/// buttons; a tip's dialogue is read with a tap.
		/// </summary>
		void Arrive()
		{
			BootToBase();
			for (int i = 0; i < 300; i++)
			{
				UIPopup pPopup = CurrentPopup();
				if (pPopup is TutorialPopup)
					Tap(pPopup, "OnInputShadow", new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS });
				else if (pPopup != null && pPopup.IsOpen() && !pPopup.IsAnimating())
					Tap(pPopup, "OnClickCloseButton");
				EnginePlayer.Step();
			}
			Assert.Null(CurrentPopup());
		}

		/// <summary>
		/// The player leaves the game (it pauses and saves: Leave), then starts it again (Return): the
		/// same device comes back to its base, read from the server.
		/// </summary>
		void Restart()
		{
			Leave();
			Return();
		}

		void Return()
		{
			GameRestarter.Restart();
			RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			Arrive();
		}

		/// <summary>
		/// A tap on a building: the one selected before is let go first (a tap on the ground).
		/// </summary>
		static void Select(BaseBuilding pBuilding)
		{
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(null);
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(pBuilding);
			EnginePlayer.Step();
		}

		/// <summary>
		/// The shop opened from the management menu's button, then the section's button; the item
		/// view of eItem once the section's list is built.
		/// </summary>
		static ShoppingItemView OpenShopAt(string sMenuButton, string sSectionButton, System.Enum eItem)
		{
			Tap(Menu(), sMenuButton);
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
			RunUntil(() => pShop.IsOpen() && !pShop.IsAnimating());
			if (sSectionButton != null)
				Tap(pShop, sSectionButton);
			ShoppingItemView pView = null;
			RunUntil(() => !LoadingScreen.IsShowing() && (pView = Object.FindObjectsOfType<ShoppingItemView>()
				.FirstOrDefault(v => v.GetShoppingInfo() != null && v.GetShoppingInfo().GetEnumType().Equals(eItem))) != null, 300);
			return pView;
		}

		/// <summary>
		/// Buys a building in a section of the shop (production unless told): the shop closes and the
		/// building is placed, new, on a free spot of the terrain, waiting for the confirmation.
		/// </summary>
		static BaseBuilding ChooseInShop(BUILDING_TYPE eType, string sSection = "OnClickProduction")
		{
			Tap(OpenShopAt("OnClickShop", sSection, eType), "OnClickBuy");
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
			RunUntil(() => !pShop.IsOpen() && ManagementInputReceiver.GetInstance().IsNewTower(), 200);
			// The player looks at where it stands before tapping.
			Frames(5);
			BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			Assert.Equal(eType, pBuilding.GetBuildingType());
			Assert.True(ManagementInputReceiver.GetInstance().MayPlace());
			return pBuilding;
		}

		static Worker WorkerOn(BaseBuilding pBuilding)
		{
			return Object.FindObjectsOfType<Worker>().FirstOrDefault(w => w.IsWorking() && ReferenceEquals(w.TargetUnity, pBuilding));
		}

		static int Price(BUILDING_TYPE eType, int iLevel, RESOURCE_TYPE eResource)
		{
			UnitData pData = GameDataReader.GetBuildingData(eType, iLevel).Value;
			return eResource == RESOURCE_TYPE.Thorium ? pData.GetPriceThorium() : pData.GetPriceNano();
		}

		#endregion

		[Fact]
		public void ABuildingChosenInTheShopIsPlacedPaidBuiltByAWorkerAndKeptByTheServer()
		{
			Arrive();
			int iNano = Data().GetNano();
			int iExtractors = BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.ExtractorThorium);

			BaseBuilding pBuilding = ChooseInShop(BUILDING_TYPE.ExtractorThorium);
			Assert.Equal(iNano, Data().GetNano());
			Vector3 vPlace = pBuilding.transform.position;

			// Dragged onto another extractor, its bar's Confirm is disabled: a tap builds nothing.
			Drag(vPlace, BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorThorium).transform.position);
			UIButton pConfirm = Menu().GetOptionButton(ManagementMenu.BUILDING_OPTION.Confirm);
			Assert.Equal(UIButton.CONTROL_STATE.DISABLED, pConfirm.controlState);
			TapControl(pConfirm);
			Assert.True(ManagementInputReceiver.GetInstance().IsNewTower());
			Assert.Equal(iNano, Data().GetNano());

			// Back on free ground, Confirm builds it; a building placed has no Confirm.
			Drag(pBuilding.transform.position, vPlace);
			TapControl(pConfirm);
			Assert.Null(Menu().GetOptionButton(ManagementMenu.BUILDING_OPTION.Confirm));
			Assert.False(ManagementInputReceiver.GetInstance().IsNewTower());
			Assert.Equal(iNano - Price(BUILDING_TYPE.ExtractorThorium, 0, RESOURCE_TYPE.Nano), Data().GetNano());
			Assert.True(pBuilding.IsUpgrading());
			Assert.Equal(1, Busy());
			Assert.NotNull(WorkerOn(pBuilding));

			// Under construction for its build time (10 s), then done and the worker free again.
			Frames(150);
			Assert.True(pBuilding.IsUpgrading());
			RunUntil(() => !pBuilding.IsUpgrading(), 1800);
			Assert.Equal(BuildingState.READY, pBuilding.GetBuildingState());
			Assert.Equal(0, Busy());
			Assert.Null(WorkerOn(pBuilding));
			Assert.Equal(iExtractors + 1, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.ExtractorThorium));

			Restart();
			Assert.Equal(iExtractors + 1, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.ExtractorThorium));
			BaseBuilding pBack = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.ExtractorThorium)
				.FirstOrDefault(b => b.transform.position == vPlace);
			Assert.NotNull(pBack);
			Assert.False(pBack.IsUpgrading());
			Assert.Equal(iNano - Price(BUILDING_TYPE.ExtractorThorium, 0, RESOURCE_TYPE.Nano), Data().GetNano());
		}

		[Fact]
		public void ABuildingNeedsAFreeWorkerAndItsPriceAndCancellingItReturnsPartOfIt()
		{
			Arrive();
			int iNano = Data().GetNano();
			BaseBuilding pExtractor = ChooseInShop(BUILDING_TYPE.ExtractorThorium);
			Tap(Menu(), "OnClickConfirm");
			BaseBuilding pWarehouse = ChooseInShop(BUILDING_TYPE.WarehouseThorium);
			Tap(Menu(), "OnClickConfirm");
			Assert.Equal(2, Busy());
			Assert.Equal(Data().GetWorkerAmount(), Busy());
			int iSpent = Price(BUILDING_TYPE.ExtractorThorium, 0, RESOURCE_TYPE.Nano) + Price(BUILDING_TYPE.WarehouseThorium, 0, RESOURCE_TYPE.Nano);
			Assert.Equal(iNano - iSpent, Data().GetNano());

			// Every worker is busy: the third building is not paid, the worker offer opens instead.
			int iThorium = Data().GetThorium();
			int iNanoExtractors = BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.ExtractorNano);
			ChooseInShop(BUILDING_TYPE.ExtractorNano);
			Tap(Menu(), "OnClickConfirm");
			UpgradePurchasePopup pOffer = Popup<UpgradePurchasePopup>();
			Assert.True(ManagementInputReceiver.GetInstance().IsNewTower());
			Assert.Equal(iThorium, Data().GetThorium());
			Tap(pOffer, "OnClickCloseButton");
			RunUntil(() => CurrentPopup() == null);
			Tap(Menu(), "OnClickCancel");
			Frames(2);
			Assert.False(ManagementInputReceiver.GetInstance().IsNewTower());
			Assert.Equal(iNanoExtractors, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.ExtractorNano));
			Assert.Equal(iThorium, Data().GetThorium());

			// Cancelling a construction (confirmed in its popup) gives back the server's share of the
			// price (CBR 0.5) and frees its worker.
			Select(pWarehouse);
			Tap(Menu(), "OnClickCancel");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			Frames(30);
			Assert.Equal(iNano - iSpent + Price(BUILDING_TYPE.WarehouseThorium, 0, RESOURCE_TYPE.Nano) / 2, Data().GetNano());
			Assert.False(pWarehouse.gameObject.activeInHierarchy);
			Assert.Equal(1, Busy());
			Assert.NotNull(WorkerOn(pExtractor));

			// A worker is free but the resource is short: the purchase of what is missing opens.
			RunUntil(() => CurrentPopup() == null);
			Data().SetThorium(Price(BUILDING_TYPE.ExtractorNano, 0, RESOURCE_TYPE.Thorium) - 1);
			ChooseInShop(BUILDING_TYPE.ExtractorNano);
			Tap(Menu(), "OnClickConfirm");
			Popup<ResourcePurchasePopup>();
			Assert.True(ManagementInputReceiver.GetInstance().IsNewTower());
			Assert.Equal(Price(BUILDING_TYPE.ExtractorNano, 0, RESOURCE_TYPE.Thorium) - 1, Data().GetThorium());
			Assert.Equal(1, Busy());
		}

		[Fact]
		public void AnUpgradeStartsFromItsPopupAndFinishNowCompletesItForCrystals()
		{
			Arrive();
			BaseBuilding pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			int iThorium = Data().GetThorium();
			int iCash = Data().GetCash();

			Select(pHall);
			Tap(Menu(), "OnClickUpgrade");
			BuildUpgradePopup pPopup = UIPopupManager.GetPopup<BuildUpgradePopup>();
			RunUntil(() => pPopup.IsOpen() && !pPopup.IsAnimating());
			// It lists what the next level unlocks.
			Assert.True(Field<UIScrollList>(pPopup, "m_scrollUnlockList").Count > 0);
			Tap(pPopup, "OnClickUpgrade");
			RunUntil(() => pHall.IsUpgrading() && !UIManager.instance.IsInputLocked(), 200);
			Assert.Equal(iThorium - Price(BUILDING_TYPE.MainHall, 1, RESOURCE_TYPE.Thorium), Data().GetThorium());
			Assert.Equal(0, pHall.GetLevel());
			Assert.Equal(1, Busy());
			Assert.NotNull(WorkerOn(pHall));

			int iSeconds = DorvenexUtility.TicksToSeconds(pHall.GetUpgradeRemainingTicks());
			int iCrystals = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iSeconds);
			Assert.True(iCrystals > 0);
			Tap(Menu(), "OnClickSpeedup");
			Frames(30);
			Assert.False(pHall.IsUpgrading());
			Assert.Equal(1, pHall.GetLevel());
			Assert.Equal(iCash - iCrystals, Data().GetCash());
			Assert.Equal(0, Busy());

			Restart();
			pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			Assert.Equal(1, pHall.GetLevel());
			Assert.False(pHall.IsUpgrading());
			Assert.Equal(iCash - iCrystals, Data().GetCash());
		}

		[Fact]
		public void CrystalsBuyTheThoriumABuildingLacksAndFinishAResearchAndTheServerKeepsTheSameAmounts()
		{
			Arrive();
			int iCash = Data().GetCash();
			ChooseInShop(BUILDING_TYPE.DefensorFactory, "OnClickAttack");
			Tap(Menu(), "OnClickConfirm");
			int iMissing = Price(BUILDING_TYPE.ResearchCenter, 0, RESOURCE_TYPE.Thorium) - Data().GetThorium();
			Assert.True(iMissing > 0);

			// The missing thorium, bought with crystals, pays the building at once.
			ResearchCenter pCenter = (ResearchCenter)ChooseInShop(BUILDING_TYPE.ResearchCenter, "OnClickAttack");
			Tap(Menu(), "OnClickConfirm");
			Tap(Popup<ResourcePurchasePopup>(), "OnClickBuy");
			RunUntil(() => CurrentPopup() == null && !ManagementInputReceiver.GetInstance().IsNewTower());
			Assert.True(pCenter.IsUpgrading());
			Assert.Equal(0, Data().GetThorium());
			iCash -= DorvenexUtility.CalcResourceToGems(RESOURCE_TYPE.Thorium, iMissing);
			Assert.Equal(iCash, Data().GetCash());
			RunUntil(() => !pCenter.IsUpgrading(), 1800);

			// The beetle's research, finished now for the crystals of its time.
			Select(pCenter);
			Tap(Menu(), "OnClickImproveNanoBot");
			ResearchCenterPopup pResearch = Popup<ResearchCenterPopup>();
			Tap(pResearch.pListItens[0], "OnClickItem");
			pResearch.OnClickResearchOrFinish();
			Assert.True(pCenter.IsResearching());
			iCash -= WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(DorvenexUtility.TicksToSeconds(pCenter.GetResearchRemainingTime()));
			pResearch.OnClickResearchOrFinish();
			Assert.False(pCenter.IsResearching());
			Assert.Equal(1, SceneBuildingInfo.GetBotResearchData().GetBotLevel(EnemyType.ENEMY_BEETLE));
			Assert.Equal(iCash, Data().GetCash());

			int iThorium = Data().GetThorium(), iNano = Data().GetNano();
			Restart();
			Assert.Equal(1, SceneBuildingInfo.GetBotResearchData().GetBotLevel(EnemyType.ENEMY_BEETLE));
			Assert.Equal(iThorium, Data().GetThorium());
			Assert.Equal(iNano, Data().GetNano());
			Assert.Equal(iCash, Data().GetCash());
		}

		[Fact]
		public void UpgradesAndFinishNowAreRefusedWithoutWhatTheyNeed()
		{
			Arrive();
			BaseBuilding pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			BaseBuilding pExtractor = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorThorium);
			BuildUpgradePopup pPopup = UIPopupManager.GetPopup<BuildUpgradePopup>();

			// The extractor's next level needs a main hall of level 1.
			Select(pExtractor);
			Tap(Menu(), "OnClickUpgrade");
			RunUntil(() => pPopup.IsOpen() && !pPopup.IsAnimating());
			Tap(pPopup, "OnClickUpgrade");
			Frames(60);
			Assert.False(pExtractor.IsUpgrading());
			Assert.Equal(0, Busy());

			// Short of thorium: the purchase of what is missing opens instead.
			int iPrice = Price(BUILDING_TYPE.MainHall, 1, RESOURCE_TYPE.Thorium);
			Data().SetThorium(iPrice - 1);
			Select(pHall);
			Tap(Menu(), "OnClickUpgrade");
			RunUntil(() => pPopup.IsOpen() && !pPopup.IsAnimating());
			Tap(pPopup, "OnClickUpgrade");
			ResourcePurchasePopup pPurchase = Popup<ResourcePurchasePopup>();
			Assert.False(pHall.IsUpgrading());
			Assert.Equal(iPrice - 1, Data().GetThorium());
			Tap(pPurchase, "OnClickCloseButton");
			RunUntil(() => CurrentPopup() == null);

			// Finishing now without the crystals: nothing is taken and the way to the bank opens.
			Data().SetThorium(iPrice);
			Tap(Menu(), "OnClickUpgrade");
			RunUntil(() => pPopup.IsOpen() && !pPopup.IsAnimating());
			Tap(pPopup, "OnClickUpgrade");
			RunUntil(() => pHall.IsUpgrading() && !UIManager.instance.IsInputLocked(), 200);
			int iCrystals = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(DorvenexUtility.TicksToSeconds(pHall.GetUpgradeRemainingTicks()));
			Data().SetCash(iCrystals - 1);
			Tap(Menu(), "OnClickSpeedup");
			Frames(30);
			Assert.True(pHall.IsUpgrading());
			Assert.Equal(0, pHall.GetLevel());
			Assert.Equal(iCrystals - 1, Data().GetCash());
			Popup<GenericPopup>();
		}

		[Fact]
		public void ExtractorsProduceAndCollectingMovesTheirStockIntoStorageUpToItsCapacity()
		{
			Arrive();
			ResourceColletor pNano = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorNano);
			ResourceColletor pThorium = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorThorium);
			// A new player's extractors have stood long enough to be full.
			Assert.Equal(pNano.GetResourceCapacity(), pNano.GetResourceCount());
			int iStock = pNano.GetResourceCount();
			int iNano = Data().GetNano();
			Assert.True(iNano + iStock <= Data().GetMaximumNano());

			Select(pNano);
			Tap(Menu(), "OnClickCollect");
			Assert.Equal(iNano + iStock, Data().GetNano());
			Assert.Equal(0, pNano.GetResourceCount());

			// It produces again at its rate (per hour): 40 s give about two units.
			Frames(1200);
			int iExpected = Mathf.FloorToInt(40f * pNano.GetProductionRate() / 3600f);
			Assert.InRange(pNano.GetResourceCount(), iExpected - 1, iExpected + 1);
			Assert.True(pNano.GetResourceCount() > 0);

			// The storage holds only up to its capacity; the rest stays in the extractor.
			int iFree = 200;
			Data().SetThorium(Data().GetMaximumThorium() - iFree);
			iStock = pThorium.GetResourceCount();
			Assert.True(iStock > iFree);
			Select(pThorium);
			Tap(Menu(), "OnClickCollect");
			Assert.Equal(Data().GetMaximumThorium(), Data().GetThorium());
			Assert.Equal(iStock - iFree, pThorium.GetResourceCount());

			// Full storage: nothing moves.
			Frames(60);
			iStock = pThorium.GetResourceCount();
			Tap(Menu(), "OnClickCollect");
			Assert.Equal(iStock, pThorium.GetResourceCount());
			Assert.Equal(Data().GetMaximumThorium(), Data().GetThorium());

			int iNanoNow = Data().GetNano();
			Restart();
			Assert.Equal(iNanoNow, Data().GetNano());
		}

		[Fact]
		public void RemovingTrashCostsItsPriceTakesAWorkerForItsTimeAndClearsIt()
		{
			Arrive();
			EncodedList<BaseBuilding> vTrash = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash);
			int iTrash = vTrash.Count;
			Assert.True(iTrash > 0);
			BaseBuilding pTrash = vTrash.OrderByDescending(b => b.GetLevel()).First();
			int iPrice = Price(BUILDING_TYPE.Trash, pTrash.GetLevel(), RESOURCE_TYPE.Thorium);
			int iThorium = Data().GetThorium();
			int iCash = Data().GetCash();

			Select(pTrash);
			Tap(Menu(), "OnClickRemoveTrash");
			Frames(2);
			Assert.True(pTrash.IsUpgrading());
			Assert.Equal(iThorium - iPrice, Data().GetThorium());
			Assert.Equal(1, Busy());
			Assert.NotNull(WorkerOn(pTrash));

			int iSeconds = GameDataReader.GetBuildingData(BUILDING_TYPE.Trash, pTrash.GetLevel()).Value.GetBuildTime();
			RunUntil(() => !pTrash.gameObject.activeInHierarchy, (iSeconds + 20) * 30);
			Assert.Equal(iTrash - 1, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash));
			Assert.Equal(0, Busy());
			Assert.True(Data().GetCash() >= iCash);

			// Short of thorium, the next one stays.
			BaseBuilding pNext = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash).First();
			Data().SetThorium(Price(BUILDING_TYPE.Trash, pNext.GetLevel(), RESOURCE_TYPE.Thorium) - 1);
			Select(pNext);
			Tap(Menu(), "OnClickRemoveTrash");
			Frames(2);
			Assert.False(pNext.IsUpgrading());
			Popup<ResourcePurchasePopup>();
		}

		[Fact]
		public void AMineInThePlayersOwnBaseGoesOffAgainstNothingThere()
		{
			Arrive();
			BaseBuilding pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			float fHealth = pHall.GetHealth();

			// Next to the main hall, built by a worker, and beside the next mine the game offers.
			BaseBuilding pMine = ManagementInputReceiver.GetInstance().CreateTower(BUILDING_TYPE.GroundTrap, BuildingsTileManager.GetInstance().GetFirstAvailableTile(pHall.transform.position, 1));
			Assert.True(Vector3.Distance(pMine.transform.position, pHall.transform.position) < 15f);
			Tap(Menu(), "OnClickConfirm");
			RunUntil(() => !pMine.IsUpgrading(), 900);
			Frames(150);
			Assert.True(pMine.IsAlive());
			Assert.Equal(BuildingState.READY, pMine.GetBuildingState());
			Assert.Equal(fHealth, pHall.GetHealth());

			// The server charged the mine's nano (TowerConfigs) as the game did.
			int iNano = Data().GetNano();
			Restart();
			Assert.Equal(iNano, Data().GetNano());
		}

		[Fact]
		public void TrashIsNotRemovedWhileEveryWorkerIsBusy()
		{
			Arrive();
			ChooseInShop(BUILDING_TYPE.ExtractorThorium);
			Tap(Menu(), "OnClickConfirm");
			BaseBuilding[] vTrash = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash).ToArray();
			Select(vTrash[0]);
			Tap(Menu(), "OnClickRemoveTrash");
			Frames(2);
			Assert.Equal(Data().GetWorkerAmount(), Busy());

			// The worker offer opens instead: nothing is paid, no worker is taken.
			int iThorium = Data().GetThorium();
			Select(vTrash[1]);
			Tap(Menu(), "OnClickRemoveTrash");
			Popup<UpgradePurchasePopup>();
			Assert.False(vTrash[1].IsUpgrading());
			Assert.Equal(iThorium, Data().GetThorium());
			Assert.Equal(Data().GetWorkerAmount(), Busy());
		}

		[Fact]
		public void ARemovedTrashPieceFreesItsTileAndStaysGoneAndItsRewardIsKept()
		{
			Arrive();
			int iTrash = BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash);
			BaseBuilding pTrash = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash).OrderBy(b => b.GetLevel()).First();
			int iCash = Data().GetCash();
			Select(pTrash);
			Tap(Menu(), "OnClickRemoveTrash");
			RunUntil(() => !pTrash.gameObject.activeInHierarchy, 1200);
			Frames(30);
			Assert.False(BuildingsTileManager.GetInstance().ContainsBuilding(pTrash));
			Assert.Equal(iCash + SingletonClass<TrashManager>.GetInstance().GetReward(0), Data().GetCash());

			int iThorium = Data().GetThorium();
			Restart();
			Assert.Equal(iTrash - 1, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash));
			Assert.Equal(iThorium, Data().GetThorium());
			Assert.Equal(iCash + SingletonClass<TrashManager>.GetInstance().GetReward(0), Data().GetCash());
		}

		[Fact]
		public void AWorkerBoughtDuringAWorkerOffEventCostsTheEventsPriceInTheGameAndOnTheServer()
		{
			Scenes.ServerList = new string[] { TestServer.Start("--event=WORKER_OFF") };
			Arrive();
			int iCash = Data().GetCash(), iWorkers = Data().GetWorkerAmount();
			ShoppingItemView pView = OpenShopAt("OnClickWorker", null, SHOPPING_MISC.Worker);
			Assert.True(pView.GetShoppingInfo().GetPriceFactor() < 1f);
			int iPrice = DorvenexUtility.ApplyPriceDiscount(DorvenexUtility.GetWorkerPrice(pView.GetShoppingInfo().GetData(), iWorkers), pView.GetShoppingInfo().GetPriceFactor());
			Tap(pView, "OnClickBuy");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			RunUntilReal(() => Data().GetWorkerAmount() == iWorkers + 1, 10f);
			Assert.Equal(iCash - iPrice, Data().GetCash());

			Restart();
			Assert.Equal(iWorkers + 1, Data().GetWorkerAmount());
			Assert.Equal(iCash - iPrice, Data().GetCash());
		}

		[Fact]
		public void AShieldFromTheShopCostsItsCrystalsAndLastsItsTime()
		{
			Arrive();
			int iCash = Data().GetCash();
			Assert.False(Data().IsShieldEnabled());

			ShoppingItemView pView = OpenShopAt("OnClickShield", null, SHOPPING_MISC.Shield);
			ShoppingInfo pInfo = pView.GetShoppingInfo();
			int iSeconds = DorvenexUtility.GetShieldDuration(pInfo.GetData());
			int iShield = int.Parse(pInfo.GetData().Split(';')[0]);
			int iPrice = pInfo.GetItemPrice();
			Tap(pView, "OnClickBuy");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			RunUntilReal(() => Data().IsShieldEnabled(), 10f);
			Assert.Equal(iCash - iPrice, Data().GetCash());
			long lLeft = Data().GetShieldRemainingTime() / System.TimeSpan.TicksPerSecond;
			Assert.InRange(lLeft, iSeconds - 60, iSeconds);

			// Its time runs down with the clock.
			Frames(300);
			Assert.True(Data().GetShieldRemainingTime() / System.TimeSpan.TicksPerSecond < lLeft);

			// Kept by the server, with the purchase's date: the shield's card holds its cooldown.
			Restart();
			Assert.True(Data().IsShieldEnabled());
			Assert.InRange(Data().GetShieldRemainingTime() / System.TimeSpan.TicksPerSecond, iSeconds - 120, iSeconds);
			Assert.Equal(iCash - iPrice, Data().GetCash());
			ShieldCooldownData pCooldown = null;
			RunUntilReal(() => (pCooldown = ShieldCooldownController.GetInstance().GetShieldData(iShield)) != null, 10f);
			Assert.True(pCooldown.IsInCooldown());

			// Without the crystals the shield is refused: the way to the bank opens.
			Data().SetCash(iPrice - 1);
			pView = OpenShopAt("OnClickShield", null, SHOPPING_MISC.Shield);
			Assert.Matches(@"\d", Field<SpriteText>(pView, "m_labelShieldCooldown").Text);
			long lBefore = Data().GetShieldDuration();
			Tap(pView, "OnClickBuy");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			RunUntil(() => UIPopupManager.GetPopup<ShoppingPopup>().GetSection() == SHOPPING_SECTION.Bank, 200);
			Assert.Equal(iPrice - 1, Data().GetCash());
			Assert.Equal(lBefore, Data().GetShieldDuration());
		}

		[Fact]
		public void AShieldBoughtWhileAnotherRunsIsAddedToItsTime()
		{
			Arrive();
			int iSeconds = 0;
			foreach (string sShield in new[] { "0;", "1;" })
			{
				OpenShopAt("OnClickShield", null, SHOPPING_MISC.Shield);
				ShoppingItemView pView = Object.FindObjectsOfType<ShoppingItemView>().First(v => v.GetShoppingInfo() != null && v.GetShoppingInfo().GetData().StartsWith(sShield));
				iSeconds += DorvenexUtility.GetShieldDuration(pView.GetShoppingInfo().GetData());
				Tap(pView, "OnClickBuy");
				Tap(Popup<GenericPopup>(), "OnClickConfirm");
				RunUntil(() => CurrentPopup() == null && !UIPopupManager.GetPopup<ShoppingPopup>().IsAnimating(), 200);
			}
			Assert.InRange(Data().GetShieldRemainingTime() / System.TimeSpan.TicksPerSecond, iSeconds - 60, iSeconds);

			// The server keeps both lengths.
			Restart();
			Assert.InRange(Data().GetShieldRemainingTime() / System.TimeSpan.TicksPerSecond, iSeconds - 120, iSeconds);
		}

		[Fact]
		public void AfterADefeatThePlayerFindsAShieldOfTheServersLengthForTheStarsLost()
		{
			Arrive();
			int iMe = Data().GetId();
			Assert.False(Data().IsShieldEnabled());

			// The player is away when another player ends an attack on this base with two stars.
			Leave();
			new OtherPlayer().Call("saveAttackLog", "attack_log", "{\"iDefenderPlayerId\":" + iMe + ",\"iStars\":2,\"bAttackerWon\":true}", "battle_finished", "True");

			Return();
			Assert.True(Data().IsShieldEnabled());
			int iSeconds = WebServiceHandler.GetInstance().m_ServerDefs.GetShieldTime(2);
			Assert.InRange(Data().GetShieldRemainingTime() / System.TimeSpan.TicksPerSecond, iSeconds - 120, iSeconds);

			// It runs out while he is away: a shield bought at his next return lasts its whole time.
			System.Func<long> delClock = GameServer.ServerState.Clock;
			GameServer.ServerState.Clock = () => delClock() + iSeconds + 5436;
			Restart();
			Assert.False(Data().IsShieldEnabled());
			ShoppingItemView pView = OpenShopAt("OnClickShield", null, SHOPPING_MISC.Shield);
			int iBought = DorvenexUtility.GetShieldDuration(pView.GetShoppingInfo().GetData());
			Tap(pView, "OnClickBuy");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			RunUntilReal(() => Data().IsShieldEnabled(), 10f);
			Assert.InRange(Data().GetShieldRemainingTime() / System.TimeSpan.TicksPerSecond, iBought - 60, iBought);

			// His own attack, confirmed, takes it off on the server: the save he pushes then does not bring it back.
			Tap(BattleTests.OpenFindMatch(), "OnClickFindMatch");
			Tap(Popup<GenericPopup>(), "OnClickConfirm");
			BattleTests.WaitBattleScene();
			Assert.False((bool)new OtherPlayer(iMe).CallJson("requestPlayerSaveData")["shield_enabled"]);
		}

		[Fact]
		public void TrashThatCameBackWhileThePlayerWasAwayIsNotCreatedAgainAtHisNextStart()
		{
			Arrive();
			int iTrash = BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash);
			for (int i = 0; i < 2; i++)
			{
				BaseBuilding pTrash = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.Trash).OrderBy(b => b.GetLevel()).First();
				Select(pTrash);
				Tap(Menu(), "OnClickRemoveTrash");
				RunUntil(() => !pTrash.gameObject.activeInHierarchy, 1200);
				Frames(30);
			}
			Assert.Equal(iTrash - 2, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash));

			// Away for one respawn time: one piece is back when he returns, and only that one at his next start.
			int iRespawn = WebServiceHandler.GetInstance().m_ServerDefs.GetTrashBuildingRespawn();
			System.Func<long> delClock = GameServer.ServerState.Clock;
			GameServer.ServerState.Clock = () => delClock() + iRespawn + 600;
			Restart();
			Assert.Equal(iTrash - 1, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash));
			Restart();
			Assert.Equal(iTrash - 1, BuildingsInfoManager.GetInstance().GetBuildingCount(BUILDING_TYPE.Trash));
		}

		[Fact]
		public void TheLocalSaveKeepsTheBuildsSaveThatWaitsForTheServer()
		{
			Arrive();
			// A server that turns the local save on (LS 1).
			System.Text.Json.Nodes.JsonObject pDefs = GameServer.GameData.ServerDefs();
			pDefs["LS"] = 1;
			WebServiceHandler pHandler = WebServiceHandler.GetInstance();
			pHandler.m_ServerDefs = new ServerDefs(pDefs.ToJsonString());
			pHandler.GetSyncServerHelper().PushSave(WebServiceHandler.SaveType_e.Builds, SceneBuildingInfo.SaveBuildings(GameWorld.GetUnitsManager().GetBuildingsArray()), 1000f);
			pHandler.SaveLocal();
			Assert.True(pHandler.GetSyncServerHelper().GetPendingData((int)WebServiceHandler.SaveType_e.Builds).bNeedSave);
		}

		[Fact]
		public void AddingToASelectionATapOnTheGroundAddsNothingAndASelectionEmptiedIsLetGo()
		{
			Arrive();
			ManagementInputReceiver pInput = ManagementInputReceiver.GetInstance();
			BaseBuilding pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			Select(pHall);
			typeof(ManagementInputReceiver).GetField("_sp_m_bAddSelection", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pInput, true);
			// Ground near the hall that the trash spawned at random on arrival leaves free.
			Vector3 vGround = Enumerable.Range(0, 16).Select(i => pHall.transform.position + Quaternion.Euler(0f, 22.5f * i, 0f) * new Vector3(0f, 0f, 30f)).First(v => BuildingsTileManager.GetInstance().GetTileBuilding(v, 3) == null);
			Drag(vGround, vGround);
			Assert.Equal(new[] { pHall }, pInput.GetSelectedBuildingAll());

			// The last building taken out of the selection, then the selection let go.
			pInput.SetSelectedBuilding(new BaseBuilding[0]);
			pInput.SetSelectedBuilding(null);
			Assert.False(pInput.HasSelectedBuilding());
		}

		[Fact]
		public void TheCameraZoomedInAsFarAsItGoesStillFollowsTheGroundItIsMovedTo()
		{
			Arrive();
			// A pinch in to the end of the zoom, held: the camera comes down to its lowest height.
			BaseCamera pCamera = GameWorld.GetInstance().GetMainCamera();
			pCamera.ZoomCamera(50f);
			Frames(2);
			Assert.Equal(pCamera.m_fMinCameraHeight, pCamera.GetTransform().position.y, 1);
			// A drag on the ground moves the camera with its target.
			Vector3 vBefore = pCamera.GetTransform().position - pCamera.m_TargetToFollow.position;
			Drag(pCamera.m_TargetToFollow.position + new Vector3(10f, 0f, 0f), pCamera.m_TargetToFollow.position - new Vector3(10f, 0f, 0f));
			Frames(30);
			Assert.Equal(vBefore.x, (pCamera.GetTransform().position - pCamera.m_TargetToFollow.position).x, 1);
		}
	}
}

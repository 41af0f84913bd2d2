using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The army: training troops and defenders, research, heroes, VIP and veterans, driven through
	/// the game's screens as a player's taps drive them.
	/// </summary>
	public partial class ArmyTests : GameTest
	{
		#region Player's hands

		static ManagementMenu Menu()
		{
			return PanelControllerBase.GetPanel<ManagementMenu>();
		}

		static PlayerInfo Data()
		{
			return Player.GetInstance().GetData();
		}

		/// <summary>
		/// Runs the frames of fSeconds of game time.
		/// </summary>
		internal static void RunSeconds(float fSeconds)
		{
			for (int i = 0; i < fSeconds / EnginePlayer.FrameTime; i++)
				EnginePlayer.Step();
		}

		/// <summary>
		/// Boots, then closes the popups the start shows (notices, rewards) as a player does.
		/// </summary>
		void BootAndDismiss()
		{
			BootToBase();
			int iFree = 0;
			for (int i = 0; i < 600 && iFree < 60; i++)
			{
				UIPopup pCurrent = UIPopupManager.GetInstance().GetCurrentPopup();
				if (pCurrent != null && pCurrent.IsOpen())
					pCurrent.Close();
				iFree = UIPopupManager.GetInstance().IsFreePopup() ? iFree + 1 : 0;
				EnginePlayer.Step();
			}
			Assert.True(UIPopupManager.GetInstance().IsFreePopup());
		}

		/// <summary>
		/// The player leaves the game (it pauses and saves, its last requests reach the server) and
		/// starts it again on the same device.
		/// </summary>
		void LeaveAndReturn()
		{
			Leave();
			ClearGame();
			BootAndDismiss();
		}

		/// <summary>
		/// Places a new building on the first free tile, as the shop's placement does, confirms it and
		/// runs until it is built.
		/// </summary>
		static T Build<T>(BUILDING_TYPE eType) where T : BaseBuilding
		{
			int iSize = new BuildingSettings(eType).GetTileSize();
			RenrenorPoint2? pTile = BuildingsTileManager.GetInstance().GetFirstAvailableTile(Vector3.zero, iSize);
			BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().CreateTower(eType, pTile);
			Tap(Menu(), "OnClickConfirm");
			RunUntil(() => !pBuilding.IsUpgrading(), 3000);
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(pBuilding);
			return (T)pBuilding;
		}

		#endregion

		#region Train army and defenders

		static TrainArmyPopup OpenTrainPopup(NanoBotsFactory pFactory)
		{
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(pFactory);
			Tap(Menu(), "OnClickCreateNanoBot");
			TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>();
			RunUntil(() => pPopup.IsOpen(), 100);
			RunSeconds(0.5f);
			return pPopup;
		}

		[Fact]
		public void TrainedTroopsComeOutOfTheFactoryIntoTheCampAndTheServerKeepsThem()
		{
			BootAndDismiss();
			NanoBotsFactory pFactory = BuildingsInfoManager.GetInstance().GetFirstBuilding<NanoBotsFactory>(BUILDING_TYPE.NanoBotsFactory);
			TrainArmyPopup pPopup = OpenTrainPopup(pFactory);
			int iNano = Data().GetNano();

			TrainPopupItem pBeetle = pPopup.GetOptionItem(0);
			Assert.Equal(EnemyType.ENEMY_BEETLE, pBeetle.GetEnemyType());
			pBeetle.m_btnTrainUnit.InvokeAction();
			pBeetle.m_btnTrainUnit.InvokeAction();
			Assert.Equal(2, pFactory.GetTrainingAmount());
			Assert.Equal(iNano - 2 * 25, Data().GetNano());

			pPopup.Close();
			RunSeconds(25f);
			Assert.Equal(1, Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE));
			RunSeconds(20f);
			Assert.Equal(2, Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE));
			Assert.False(pFactory.IsTraining());

			LeaveAndReturn();
			Assert.Equal(2, Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE));
			Assert.Equal(iNano - 2 * 25, Data().GetNano());
		}

		[Fact]
		public void ATrainingLineLeftRunningIsStillThereAfterANewLogin()
		{
			BootAndDismiss();
			TrainArmyPopup pPopup = OpenTrainPopup(BuildingsInfoManager.GetInstance().GetFirstBuilding<NanoBotsFactory>(BUILDING_TYPE.NanoBotsFactory));
			Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			pPopup.Close();
			int iNano = Data().GetNano();

			LeaveAndReturn();
			NanoBotsFactory pFactory = BuildingsInfoManager.GetInstance().GetFirstBuilding<NanoBotsFactory>(BUILDING_TYPE.NanoBotsFactory);
			Assert.True(pFactory.IsTraining());
			Assert.Equal(2, pFactory.GetTrainingAmount() + Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE));
			Assert.Equal(iNano, Data().GetNano());
		}

		static TrainPopupItem Card(TrainArmyPopup pPopup, EnemyType eType)
		{
			return pPopup.GetOptionItem(System.Array.IndexOf(DorvenexUtility.GetEnemyTypesList(), eType));
		}

		[Fact]
		public void TrainingRefusesALockedTroopAFullFactoryAndAnUnpaidTroopAndACancelRefunds()
		{
			BootAndDismiss();
			NanoBotsFactory pFactory = BuildingsInfoManager.GetInstance().GetFirstBuilding<NanoBotsFactory>(BUILDING_TYPE.NanoBotsFactory);
			TrainArmyPopup pPopup = OpenTrainPopup(pFactory);
			int iNano = Data().GetNano();

			// The scarab needs a factory of a higher level: its card takes no tap.
			Card(pPopup, EnemyType.ENEMY_SCARAB).m_btnTrainUnit.InvokeAction();
			Assert.False(pFactory.IsTraining());

			// The factory holds 20 spaces: a beetle and nine spiders take 19, a tenth spider does
			// not fit and costs nothing; a last beetle fills it and one more is refused.
			Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			for (int i = 0; i < 10; i++)
				Card(pPopup, EnemyType.ENEMY_SPIDER).m_btnTrainUnit.InvokeAction();
			Assert.Equal(19, pFactory.GetTrainingAmount());
			Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			Assert.Equal(20, pFactory.GetTrainingAmount());
			Assert.True(pFactory.IsFull());
			Assert.Equal(iNano - 2 * 25 - 9 * 50, Data().GetNano());

			// A spider waiting in the line is taken out and its price given back.
			RunSeconds(0.2f);
			TrainPopupItem pWaiting = (TrainPopupItem)Field<UIScrollList>(pPopup, "m_UIBuldingList").GetItem(0);
			Assert.Equal(EnemyType.ENEMY_SPIDER, pWaiting.GetEnemyType());
			pWaiting.m_btnRemoveButton.InvokeAction();
			Assert.Equal(18, pFactory.GetTrainingAmount());
			Assert.Equal(8, pFactory.GetTrainingArmyInfo()[1].GetRemainingAmount());
			Assert.Equal(iNano - 2 * 25 - 8 * 50, Data().GetNano());

			// Without the nano the purchase popup opens and nothing is queued.
			Data().SetNano(10);
			Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			Assert.True(UIPopupManager.IsOpen<ResourcePurchasePopup>());
			Assert.Equal(18, pFactory.GetTrainingAmount());
			Assert.Equal(10, Data().GetNano());
		}

		[Fact]
		public void FinishNowTrainsTheQueueForCashAndAFullCampPausesTheFactory()
		{
			BootAndDismiss();
			NanoBotsFactory pFactory = BuildingsInfoManager.GetInstance().GetFirstBuilding<NanoBotsFactory>(BUILDING_TYPE.NanoBotsFactory);
			TrainArmyPopup pPopup = OpenTrainPopup(pFactory);
			for (int i = 0; i < 20; i++)
				Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			Assert.Equal(20, pFactory.GetTrainingAmount());
			int iCash = Data().GetCash();

			// Finish now trains the whole line into the camp, where it all fits, for cash.
			Tap(pPopup, "OnClickFinishNow");
			Assert.False(pFactory.IsTraining());
			Assert.Equal(20, Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE));
			Assert.True(Data().GetCash() < iCash);

			// The camp holds 20: one more beetle is trained in its time but waits in the factory.
			Card(pPopup, EnemyType.ENEMY_BEETLE).m_btnTrainUnit.InvokeAction();
			pPopup.Close();
			RunSeconds(25f);
			Assert.True(pFactory.IsTraining());
			Assert.True(pFactory.IsPaused());
			Assert.Equal(20, Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE));
		}

		[Fact]
		public void DefendersAreTrainedInTheDefensorFactoryForThoriumAndTheServerKeepsThem()
		{
			BootAndDismiss();
			DefensorFactory pFactory = Build<DefensorFactory>(BUILDING_TYPE.DefensorFactory);
			Tap(Menu(), "OnClickCreateNanoBot");
			DefendersFactoryPopup pPopup = UIPopupManager.GetPopup<DefendersFactoryPopup>();
			RunUntil(() => pPopup.IsOpen(), 100);
			RunSeconds(0.5f);
			int iThorium = Data().GetThorium();
			int iNano = Data().GetNano();

			TrainPopupItem pMinion = (TrainPopupItem)pPopup.GetAvailableDefendersScrollList().GetItem(System.Array.IndexOf(DorvenexUtility.GetDefensorTypesList(), EnemyType.ENEMY_DEFENDER_MINION) + 1);
			Assert.Equal(EnemyType.ENEMY_DEFENDER_MINION, pMinion.GetEnemyType());
			pMinion.m_btnTrainUnit.InvokeAction();
			Assert.True(pFactory.IsTraining());
			Assert.Equal(iThorium - 30, Data().GetThorium());
			Assert.Equal(iNano, Data().GetNano());

			pPopup.Close();
			RunSeconds(22f);
			Assert.False(pFactory.IsTraining());
			Assert.Equal(1, pFactory.GetAvailableArmyData().GetAmountByType(EnemyType.ENEMY_DEFENDER_MINION));

			LeaveAndReturn();
			DefensorFactory pLoaded = BuildingsInfoManager.GetInstance().GetFirstBuilding<DefensorFactory>(BUILDING_TYPE.DefensorFactory);
			Assert.Equal(1, pLoaded.GetAvailableArmyData().GetAmountByType(EnemyType.ENEMY_DEFENDER_MINION));
			Assert.Equal(iThorium - 30, Data().GetThorium());
		}

		#endregion

		#region Heroes

		/// <summary>
		/// A touch on a control: press, then tap.
		/// </summary>
		internal static void Touch(AutoSpriteControlBase pControl)
		{
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			pControl.OnInput(ref ptr);
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			pControl.OnInput(ref ptr);
		}

		/// <summary>
		/// Says yes to the confirmation the last tap opened.
		/// </summary>
		internal static void Confirm()
		{
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup, 100);
			Field<UIButton>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_btnConfirm").InvokeAction();
		}

		internal static HeroesHallPopup OpenHeroesHall()
		{
			HeroesHall pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding<HeroesHall>(BUILDING_TYPE.HeroesHall);
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(pHall);
			Tap(Menu(), "OnClickHeroHall");
			HeroesHallPopup pPopup = UIPopupManager.GetPopup<HeroesHallPopup>();
			RunUntil(() => pPopup.IsOpen(), 100);
			RunSeconds(0.5f);
			return pPopup;
		}

		static HeroInfo Hero(HeroType eHero)
		{
			return Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
		}

		[Fact]
		public void TheHeroesHallUnlocksAHeroLevelsItUpTeachesItASkillAndBoostsIt()
		{
			BootAndDismiss();
			HeroesHallPopup pPopup = OpenHeroesHall();
			Assert.Equal(HeroType.HERO_MAXIMUS, Field<HeroType>(pPopup, "m_eCurrentHero"));
			Assert.Equal(250, Data().GetCash());

			// The next hero is locked: it is bought for its 200 crystals.
			Tap(pPopup, "OnClickHeroNext");
			RunSeconds(1f);
			Assert.Equal(HeroType.HERO_IRONLADY, Field<HeroType>(pPopup, "m_eCurrentHero"));
			Assert.Null(Hero(HeroType.HERO_IRONLADY));
			Tap(Field<HeroUnlockButton>(pPopup, "m_pHeroUnlockButton"), "OnClickBuy");
			Confirm();
			RunUntilReal(() => Hero(HeroType.HERO_IRONLADY) != null, 10f);
			Assert.Equal(0, Hero(HeroType.HERO_IRONLADY).GetLevel());
			Assert.Equal(50, Data().GetCash());
			Assert.False(Field<bool>(pPopup, "m_bIsHeroLocked"));

			// One level for the 10 crystals of level 1.
			Tap(Field<HeroBuyLevelButton[]>(pPopup, "m_vHeroBuyLevelButtons")[0], "OnClickBuy");
			Confirm();
			RunUntilReal(() => Hero(HeroType.HERO_IRONLADY).GetLevel() == 1, 10f);
			Assert.Equal(40, Data().GetCash());

			// Level 1 gives a second skill point: the second skill is learned.
			Assert.Equal(1, Hero(HeroType.HERO_IRONLADY).GetRemainingSkillPoints());
			SkillIcon pIcon = Field<SkillUpgradeListItem[]>(pPopup, "m_SkillUpgradeList")[1].SkillIcon;
			Assert.Equal(SkillType.IRON_FURY, pIcon.GetSkillType());
			Touch(pIcon);
			HeroesHallSkillPopup pSkill = UIPopupManager.GetPopup<HeroesHallSkillPopup>();
			RunUntil(() => pSkill.IsOpen(), 100);

			// Its popup names each value Iron Fury reads from its row: the cooldown under its label,
			// and no line for the attack its row fills but the skill never uses.
			UnitData pFury = GameDataReader.GetSkillData(SkillType.IRON_FURY, 0).Value;
			string sProperties = Field<SpriteText>(pSkill, "m_lblSkillProperties").Text;
			Assert.Contains("Cooldown: " + Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormatFloat(pFury.GetCooldown()) + "s", sProperties);
			Assert.DoesNotContain("Damage", sProperties);
			Assert.Equal(4, sProperties.Split('\n').Length);

			Field<UIButton>(pSkill, "m_btnUpgrade").InvokeAction();
			Assert.Equal(0, Hero(HeroType.HERO_IRONLADY).GetSkillLevel(SkillType.IRON_FURY));
			Assert.Equal(0, Hero(HeroType.HERO_IRONLADY).GetRemainingSkillPoints());
			RunSeconds(1f);

			// A day's experience booster for 20 crystals.
			Tap(Field<HeroBoosterButton>(pPopup, "m_pHeroBoostButton"), "OnClickBoost");
			Confirm();
			RunUntilReal(() => Hero(HeroType.HERO_IRONLADY).HasBoost(), 10f);
			Assert.Equal(20, Data().GetCash());

			// Level 2, for its 20 crystals, gives a point: the skill's first level row spends it on level 1.
			Tap(Field<HeroBuyLevelButton[]>(pPopup, "m_vHeroBuyLevelButtons")[0], "OnClickBuy");
			Confirm();
			RunUntilReal(() => Hero(HeroType.HERO_IRONLADY).GetLevel() == 2, 10f);
			UIScrollList pRows = Field<SkillUpgradeListItem[]>(pPopup, "m_SkillUpgradeList")[1].ScrollList;
			Assert.Equal(9, pRows.Count);
			Touch(Field<AutoSpriteControlBase>(pRows.GetItem(0), "m_btnSelector"));
			RunUntil(() => pSkill.IsOpen(), 100);
			Field<UIButton>(pSkill, "m_btnUpgrade").InvokeAction();
			Assert.Equal(1, Hero(HeroType.HERO_IRONLADY).GetSkillLevel(SkillType.IRON_FURY));
			Assert.Equal(0, Hero(HeroType.HERO_IRONLADY).GetRemainingSkillPoints());
			RunSeconds(1f);

			LeaveAndReturn();
			Assert.Equal(2, Hero(HeroType.HERO_IRONLADY).GetLevel());
			Assert.Equal(1, Hero(HeroType.HERO_IRONLADY).GetSkillLevel(SkillType.IRON_FURY));
			Assert.True(Hero(HeroType.HERO_IRONLADY).HasBoost());
			Assert.Equal(0, Data().GetCash());
		}

		[Fact]
		public void AHeroIsNotSoldWithoutItsCrystalsAndASkillNotLearnedWithoutAPoint()
		{
			BootAndDismiss();
			HeroesHallPopup pPopup = OpenHeroesHall();

			// 100 crystals do not buy the 200-crystal hero: the shop is offered instead.
			Data().SetCash(100);
			Tap(pPopup, "OnClickHeroNext");
			RunSeconds(1f);
			Tap(Field<HeroUnlockButton>(pPopup, "m_pHeroUnlockButton"), "OnClickBuy");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup, 100);
			Field<UIButton>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_btnCancel").InvokeAction();
			RunSeconds(2f);
			Assert.Null(Hero(HeroType.HERO_IRONLADY));
			Assert.Equal(100, Data().GetCash());

			// Maximus at level 1 has one point: the second skill is learned, the third is not.
			Tap(pPopup, "OnClickHeroPrev");
			RunSeconds(1f);
			Assert.Equal(HeroType.HERO_MAXIMUS, Field<HeroType>(pPopup, "m_eCurrentHero"));
			SkillUpgradeListItem[] vRows = Field<SkillUpgradeListItem[]>(pPopup, "m_SkillUpgradeList");
			HeroesHallSkillPopup pSkill = UIPopupManager.GetPopup<HeroesHallSkillPopup>();
			Touch(vRows[1].SkillIcon);
			RunUntil(() => pSkill.IsOpen(), 100);
			Field<UIButton>(pSkill, "m_btnUpgrade").InvokeAction();
			RunUntil(() => !pSkill.IsOpen(), 100);
			RunSeconds(0.5f);
			Touch(vRows[2].SkillIcon);
			RunUntil(() => pSkill.IsOpen(), 100);
			Assert.False(Field<UIButton>(pSkill, "m_btnUpgrade").TakesInput());
			Field<UIButton>(pSkill, "m_btnUpgrade").InvokeAction();
			Field<UIButton>(pSkill, "m_btnBack").InvokeAction();
			RunUntil(() => !pSkill.IsOpen(), 100);
			Assert.Equal(0, Hero(HeroType.HERO_MAXIMUS).GetSkillLevel(SkillType.FURY));
			Assert.Equal(-1, Hero(HeroType.HERO_MAXIMUS).GetSkillLevel(SkillType.INCREASE_ARMOR));
			Assert.Equal(0, Hero(HeroType.HERO_MAXIMUS).GetRemainingSkillPoints());
		}

		[Fact]
		public void ASkinIsBoughtOnceForItsCrystalsAndWornAfterTheGameIsLeft()
		{
			BootAndDismiss();
			Tap(Menu(), "OnClickChangeSkin");
			HeroesSkinPopup pPopup = UIPopupManager.GetPopup<HeroesSkinPopup>();
			RunUntil(() => pPopup.IsOpen(), 100);
			RunSeconds(0.5f);

			// The locker lists the hero's skins as icons; a tap on one not owned selects it, its buy
			// and the confirm buy it for its crystals, and it is worn.
			UnitsSkinManager pSkins = UnitsSkinManager.GetInstance();
			UIScrollList pList = Field<UIScrollList>(pPopup, "m_listSkinIcon");
			FindMatchSkinView pIcon = Enumerable.Range(0, pList.Count).SelectMany(i => ((FindMatchSkinViewContainer)pList.GetItem(i)).GetSkinView())
				.First(v => v.gameObject.activeSelf && v.GetCollectableItemData().m_eSkinType != AvailableSkin.Default);
			CollectableItemData pSkin = pIcon.GetCollectableItemData();
			Assert.False(pSkins.HasThisSkin(HeroType.HERO_MAXIMUS, pSkin.m_eSkinType));
			TapControl(pIcon);
			Tap(pPopup, "OnClickBuy");
			Confirm();
			RunUntilReal(() => pSkins.HasThisSkin(HeroType.HERO_MAXIMUS, pSkin.m_eSkinType) && !LoadingScreen.IsShowing(), 10f);
			Assert.Equal(250 - 100, Data().GetCash());
			Assert.Equal(pSkin.m_eSkinType, pSkins.GetCurrentHeroSkin(HeroType.HERO_MAXIMUS));

			// A second purchase of the same skin is refused and costs nothing.
			string sError = null;
			bool bDone = false;
			pSkins.PurchaseItem(pSkin, (bError, sMessage) => { bDone = true; sError = bError ? sMessage : null; });
			RunUntilReal(() => bDone, 10f);
			Assert.NotNull(sError);
			Assert.Equal(250 - 100, Data().GetCash());

			// Kept.
			LeaveAndReturn();
			Assert.True(UnitsSkinManager.GetInstance().HasThisSkin(HeroType.HERO_MAXIMUS, pSkin.m_eSkinType));
			Assert.Equal(pSkin.m_eSkinType, UnitsSkinManager.GetInstance().GetCurrentHeroSkin(HeroType.HERO_MAXIMUS));
			Assert.Equal(250 - 100, Data().GetCash());
		}

		#endregion

		#region VIP and veterans

		static bool Highlighted(VipDataView pView)
		{
			return Field<UISimpleSprite>(pView, "m_spriteBackground").Color == Field<Color>(pView, "m_cHighlight");
		}

		[Fact]
		public void TheVipScreenShowsTheRanksAndThePlayersSpendingAndAPurchaseMovesItToItsRank()
		{
			BootAndDismiss();
			Assert.Equal(0, Data().GetVipRank());
			Tap(Menu(), "OnClickVip");
			VipPopup pPopup = UIPopupManager.GetPopup<VipPopup>();
			RunUntil(() => pPopup.IsOpen(), 100);
			RunSeconds(1f);

			// One column a rank, each with what the ranks up to it give; a player who spent
			// nothing has none of them and stands at the start of the bar.
			VipDataView[] vColumns = Field<VipDataView[]>(pPopup, "m_vVipDataViewTable");
			Assert.Equal(new[] { 1, 2, 3 }, System.Array.ConvertAll(vColumns, o => o.GetVipData().GetRank()));
			Assert.Equal(new[] { 5f, 20f, 50f }, System.Array.ConvertAll(vColumns, o => o.GetVipData().GetMinPurchase()));
			Assert.Equal(1, vColumns[2].GetVipData().GetWorkerEarn());
			// A rank merged with no other keeps its rank.
			Assert.Equal(3, vColumns[2].GetVipData().CreateMergeData(null).GetRank());
			Assert.DoesNotContain(vColumns, Highlighted);
			Assert.Equal(0f, Field<float>(pPopup, "m_fSpentValue"));

			// A purchase the server counts (25 spent) moves the bar past rank 2 and marks its column.
			pPopup.AnimateVipProgress(0f, 25f);
			RunSeconds(4f);
			Assert.Equal(25f, Field<float>(pPopup, "m_fSpentValue"));
			Assert.Equal(2, DorvenexUtility.GetVipRankForSpendAmount(25f));
			Assert.True(Highlighted(vColumns[1]));
			Assert.False(Highlighted(vColumns[0]));
			Assert.False(Highlighted(vColumns[2]));
		}

		[Fact]
		public void TheVeteranScreenOpensOnThePlayersRoleAndARecruitsQuestsFollowItsBase()
		{
			BootAndDismiss();
			Tap(Menu(), "OnClickVeteran");
			VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>();
			RunUntil(() => pPopup.IsOpen(), 100);
			RunSeconds(0.5f);
			// A new player, his base short of the recruits' quests, is a newcomer; a player with no
			// role sees what a veteran earns.
			Assert.Equal(VeteranPopup.SECTION.NewComer, pPopup.GetCurrentSection());
			Data().SetChatRoleInfo("NONE");
			pPopup.UpdateSection();
			Assert.Equal(VeteranPopup.SECTION.PreVeteran, pPopup.GetCurrentSection());
			Data().SetChatRoleInfo("VETERAN");
			pPopup.UpdateSection();
			Assert.Equal(VeteranPopup.SECTION.Veteran, pPopup.GetCurrentSection());
			pPopup.Close();
			RunSeconds(1f);

			// The quests a recruit's veteran sees are read from the recruit's saved base: building a
			// research center does the first.
			bool[] vDone = null;
			System.Action<RenrenorTriggerEvent> delProgress = e => vDone = e.GetParam<bool[]>(0);
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerProgressReceive, delProgress);
			VeteranSystemController.GetInstance().RequestProgressDetail(Player.ID);
			RunUntilReal(() => vDone != null, 10f);
			Assert.Equal(new[] { false, false, false }, vDone);

			Build<ResearchCenter>(BUILDING_TYPE.ResearchCenter);
			RunSeconds(2f);
			vDone = null;
			VeteranSystemController.GetInstance().RequestProgressDetail(Player.ID);
			RunUntilReal(() => vDone != null, 10f);
			Assert.Equal(new[] { true, false, false }, vDone);
			RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerProgressReceive, delProgress);
		}

		#endregion

		#region Research

		static ResearchCenterPopup OpenResearchPopup()
		{
			Tap(Menu(), "OnClickImproveNanoBot");
			ResearchCenterPopup pPopup = UIPopupManager.GetPopup<ResearchCenterPopup>();
			RunUntil(() => pPopup.IsOpen(), 100);
			RunSeconds(0.5f);
			return pPopup;
		}

		[Fact]
		public void ResearchSpendsItsPriceAndRaisesTheTroopsLevelAfterItsTimeAndTheServerKeepsIt()
		{
			BootAndDismiss();
			ResearchCenter pCenter = Build<ResearchCenter>(BUILDING_TYPE.ResearchCenter);
			ResearchCenterPopup pPopup = OpenResearchPopup();
			int iNano = Data().GetNano();

			Tap(pPopup.pListItens[0], "OnClickItem");
			Assert.Equal(EnemyType.ENEMY_BEETLE, pPopup.pListItens[0].GetUnityType());
			pPopup.OnClickResearchOrFinish();
			Assert.True(pCenter.IsResearching());
			Assert.Equal(EnemyType.ENEMY_BEETLE, pCenter.GetResearchingEnemy());
			Assert.Equal(iNano - 500, Data().GetNano());

			pPopup.Close();
			RunSeconds(55f);
			Assert.True(pCenter.IsResearching());
			Assert.Equal(0, SceneBuildingInfo.GetBotResearchData().GetBotLevel(EnemyType.ENEMY_BEETLE));
			RunSeconds(6f);
			Assert.False(pCenter.IsResearching());
			Assert.Equal(1, SceneBuildingInfo.GetBotResearchData().GetBotLevel(EnemyType.ENEMY_BEETLE));

			LeaveAndReturn();
			Assert.Equal(1, SceneBuildingInfo.GetBotResearchData().GetBotLevel(EnemyType.ENEMY_BEETLE));
			Assert.Equal(iNano - 500, Data().GetNano());
		}

		[Fact]
		public void ResearchIsRefusedWithoutItsPriceOrWhileTheCenterIsBusyAndLockedAboveTheCentersLevel()
		{
			BootAndDismiss();
			ResearchCenter pCenter = Build<ResearchCenter>(BUILDING_TYPE.ResearchCenter);
			ResearchCenterPopup pPopup = OpenResearchPopup();
			int iMosquito = System.Array.IndexOf(DorvenexUtility.GetEnemyTypesList(), EnemyType.ENEMY_MOSQUITO);

			// Without the nano the purchase popup opens and nothing is researched.
			int iNano = Data().GetNano();
			Data().SetNano(100);
			Tap(pPopup.pListItens[0], "OnClickItem");
			pPopup.OnClickResearchOrFinish();
			Assert.True(UIPopupManager.IsOpen<ResourcePurchasePopup>());
			Assert.False(pCenter.IsResearching());
			Assert.Equal(100, Data().GetNano());
			UIPopupManager.ClosePopup<ResourcePurchasePopup>();
			RunSeconds(1f);

			// One research at a time: the beetle's runs, the mosquito cannot start beside it.
			Data().SetNano(iNano);
			pPopup.OnClickResearchOrFinish();
			Assert.True(pCenter.IsResearching());
			Tap(pPopup.pListItens[iMosquito], "OnClickItem");
			pCenter.StartResearch(EnemyType.ENEMY_MOSQUITO);
			Assert.Equal(EnemyType.ENEMY_BEETLE, pCenter.GetResearchingEnemy());
			Assert.Equal(iNano - 500, Data().GetNano());

			// The beetle's next level needs a research center of level 1: its button is locked.
			pPopup.Close();
			RunSeconds(61f);
			Assert.Equal(1, SceneBuildingInfo.GetBotResearchData().GetBotLevel(EnemyType.ENEMY_BEETLE));
			pPopup = OpenResearchPopup();
			Tap(pPopup.pListItens[0], "OnClickItem");
			Assert.False(pPopup.m_BtnFinishResearch.controlIsEnabled);
			Tap(pPopup.pListItens[iMosquito], "OnClickItem");
			Assert.True(pPopup.m_BtnFinishResearch.controlIsEnabled);
		}

		#endregion
	}
}

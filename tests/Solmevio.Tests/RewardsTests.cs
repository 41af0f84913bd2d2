using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Achievements, daily quests, login, time and online rewards, offers and the push notifications
	/// the base schedules, driven through the game's screens against the server stand-in.
	/// </summary>
	public class RewardsTests : GameTest
	{
		#region Helpers
		static void Frames(int iFrames)
		{
			for (int i = 0; i < iFrames; i++)
			{
				EnginePlayer.Step();
				System.Threading.Thread.Sleep(2);
			}
		}

		static PlayerInfo Data
		{
			get { return Player.GetInstance().GetData(); }
		}

		static ManagementMenu Menu
		{
			get { return PanelControllerBase.GetPanel<ManagementMenu>(); }
		}

		/// <summary>
		/// A server of the test's own on a copy of the game data that turns the welcome screen off
		/// (ServerDefsOverride): the game hides the time rewards while it is on.
		/// </summary>
		static void WithoutWelcomeScreen()
		{
			Scenes.ServerList = new string[] { TestServer.Start(TestServer.DataWith("<Def key=\"WelcomeScreenEnabled\" value=\"false\"/>")) };
		}

		/// <summary>
		/// The popups queued at the base's start, in the order they show; each is answered by
		/// pAnswer (true when it was answered), else closed.
		/// </summary>
		static string[] ClosePopups(System.Func<UIPopup, bool> pAnswer = null)
		{
			System.Collections.Generic.List<string> vShown = new System.Collections.Generic.List<string>();
			for (int i = 0; i < 12 && UIPopupManager.GetInstance().GetCurrentPopup() != null; i++)
			{
				UIPopup pPopup = UIPopupManager.GetInstance().GetCurrentPopup();
				vShown.Add(pPopup.GetType().Name);
				if (pAnswer == null || !pAnswer(pPopup))
					pPopup.Close();
				RunUntilReal(() => UIPopupManager.GetInstance().GetCurrentPopup() != pPopup, 10f);
				Frames(20);
			}
			return vShown.ToArray();
		}

		void Restart()
		{
			GameRestarter.Restart();
			RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			BootToBase();
			Frames(60);
		}

		/// <summary>Collects the thorium extractor's stock as the collect button of the menu does.</summary>
		static int CollectThorium()
		{
			ResourceColletor pExtractor = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorThorium);
			int iBefore = Data.GetThorium();
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(pExtractor);
			Menu.SendMessage("OnClickCollect");
			return Data.GetThorium() - iBefore;
		}

		/// <summary>A request as a tap sends it; the answer's passed flag.</summary>
		static int Answer(System.Action<WebServiceScript.ResultHandler> pRequest)
		{
			int iPassed = -1;
			pRequest((passed, act, result, resultJson) => iPassed = passed);
			RunUntilReal(() => iPassed >= 0, 20f);
			return iPassed;
		}
		#endregion

		#region Achievements
		[Fact]
		public void AnAchievementTheBaseUnlocksIsCollectedFromItsPopupOnce()
		{
			BootToBase();
			Frames(60);
			Achievement pFactory = AchieveController.GetInstance().AchievementList[1];
			Assert.Equal((int)AchievementDefs.EVENT_TYPE.BOTS_FACTORY_BUILT, pFactory.Event);
			Assert.True(pFactory.Unlocked);
			Assert.False(pFactory.IsCollected);
			ClosePopups();

			Menu.SendMessage("OnClickAchievement");
			Frames(30);
			AchievementsPopup pPopup = UIPopupManager.GetPopup<AchievementsPopup>(true);
			Assert.True(pPopup.IsOpen());
			TapControl(Field<UITiledSprite[]>(pPopup, "m_Tabs")[1]);
			Frames(30);
			AchievementItem pRow = Object.FindObjectsOfType<AchievementItem>().Single(r => r.GetId() == 1 && !(r is RecommendedItem));
			int iCash = Data.GetCash();
			Field<UIButton>(pRow, "m_btnCollect").InvokeAction();
			RunUntilReal(() => pFactory.IsCollected);
			Assert.Equal(iCash + pFactory.RewardValue, Data.GetCash());
			// The tab's progress counts the collected entries over all of them.
			Achievement[] vAll = AchieveController.GetInstance().AchievementList.Where(a => a != null).ToArray();
			Assert.Equal(vAll.Count(a => a.IsCollected) + "/" + vAll.Length, Field<SpriteText>(pPopup, "m_lblProgressStatus").Text);

			// A second collect of it is refused by the server and gives nothing.
			Assert.Equal(0, Answer(h => WebServiceHandler.GetInstance().CollectAchievementReward(1, h)));
			Assert.Equal(iCash + pFactory.RewardValue, Data.GetCash());

			Restart();
			Achievement pAgain = AchieveController.GetInstance().AchievementList[1];
			Assert.True(pAgain.Unlocked && pAgain.IsCollected);
			Assert.Equal(iCash + pFactory.RewardValue, Data.GetCash());
		}

		[Fact]
		public void CollectingThoriumMovesItsAchievementWhichStaysLockedUntilItsGoal()
		{
			BootToBase();
			Frames(60);
			ClosePopups();
			Achievement pThorium = AchieveController.GetInstance().AchievementList[3];
			Assert.Equal((int)AchievementDefs.EVENT_TYPE.THORIUM_COLLECTED, pThorium.Event);
			int iCollected = CollectThorium();
			Assert.True(iCollected > 0);
			Assert.Equal(iCollected, pThorium.Progress);
			Assert.False(pThorium.Unlocked);

			// Not reached: its reward is refused.
			int iThorium = Data.GetThorium();
			Assert.Equal(0, Answer(h => WebServiceHandler.GetInstance().CollectAchievementReward(3, h)));
			Assert.False(pThorium.IsCollected);

			// The progress is the server's after a save, and comes back on the next start.
			BaseBuilding.ScheduledSaveScene(0f);
			Frames(120);
			Restart();
			Assert.Equal(iCollected, AchieveController.GetInstance().AchievementList[3].Progress);
			Assert.False(AchieveController.GetInstance().AchievementList[3].Unlocked);
		}
		#endregion

		#region Daily quests
		[Fact]
		public void ADailyQuestReachedByCollectingIsCollectedFromItsPopup()
		{
			BootToBase();
			// The quests' progress goes to the server no more often than its cooldown.
			Frames(200);
			ClosePopups();
			QuestData[] vQuests = DailyQuestController.GetInstance().GetQuests();
			Assert.Equal(4, vQuests.Length);
			QuestData pCollect = vQuests.Single(q => q.IsQuestType<QuestResourceCollect>());
			QuestData pFinishAll = vQuests.Single(q => q.IsQuestType<QuestFinishQuest>());
			QuestData pTrain = vQuests.Single(q => q.IsQuestType<QuestTrainArmy>());

			CollectThorium();
			Assert.True(pCollect.IsCompleted());
			Assert.Equal(1, pFinishAll.GetProgress());
			Frames(30);

			Menu.SendMessage("OnClickDailyQuest");
			Frames(30);
			Assert.True(UIPopupManager.GetPopup<DailyQuestPopup>(true).IsOpen());
			QuestDataView pRow = Object.FindObjectsOfType<QuestDataView>().Single(v => v.GetQuestData() == pCollect);
			int iCash = Data.GetCash();
			pRow.SendMessage("OnClickAction");
			RunUntilReal(() => pCollect.IsCollected());
			Assert.Equal(iCash + pCollect.GetRewards()[0].GetAmount(), Data.GetCash());

			// A quest not reached is refused, and the list is asked again.
			bool? bPassed = null;
			pTrain.RequestCollect(b => bPassed = b);
			RunUntilReal(() => bPassed.HasValue);
			Assert.False(bPassed.Value);
			Assert.False(pTrain.IsCollected());
			Assert.Equal(iCash + pCollect.GetRewards()[0].GetAmount(), Data.GetCash());
			RunUntilReal(() => DailyQuestController.GetInstance().GetQuestCount() == 4 && DailyQuestController.GetInstance().GetQuests()[0] != pFinishAll);
			Assert.True(DailyQuestController.GetInstance().GetQuests().Single(q => q.IsQuestType<QuestResourceCollect>()).IsCollected());
		}
		#endregion

		#region Login, time and online rewards
		[Fact]
		public void TheDailyAndTimeRewardsOfTheLoginAreGivenOncePerDay()
		{
			WithoutWelcomeScreen();
			BootToBase();
			Frames(60);
			Assert.True(LoginDailyReward.GetInstance().HasReward());
			LoginRewardData pDay = GameDataReader.GetDailyReward(1);
			LoginRewardData pTime = LoginTimeReward.GetInstance().GetCurrentEvent();
			Assert.NotNull(pTime);
			// The thorium near the storage's top, in the game and on the server.
			Data.SetThorium(Data.GetMaximumThorium() - 100);
			new OtherPlayer(Player.ID).Call("savePlayerProgress", "player_save", "{\"gold\":" + Data.GetThorium() + "}");
			int iThorium = Data.GetThorium(), iNano = Data.GetNano(), iCash = Data.GetCash();

			string[] vShown = ClosePopups(p =>
			{
				if (!(p is BaseLoginRewardPopup))
					return false;
				p.SendMessage("OnClickConfirm");
				return true;
			});
			Assert.Contains("LoginDailyRewardPopup", vShown);
			Assert.Contains("LoginTimeRewardPopup", vShown);
			int[] vGiven = new int[3];
			foreach (LoginRewardInfo pReward in pDay.GetRewards().Concat(pTime.GetRewards()))
				vGiven[pReward.GetRewardEnum<RESOURCE_TYPE>() == RESOURCE_TYPE.Thorium ? 0 : pReward.GetRewardEnum<RESOURCE_TYPE>() == RESOURCE_TYPE.Nano ? 1 : 2] += pReward.GetAmount();
			vGiven[0] = System.Math.Min(vGiven[0], 100);
			Assert.Equal(new[] { iThorium + vGiven[0], iNano + vGiven[1], iCash + vGiven[2] }, new[] { Data.GetThorium(), Data.GetNano(), Data.GetCash() });
			Assert.False(LoginDailyReward.GetInstance().HasReward());

			// The same day again: no popup, and the server refuses a second claim.
			Restart();
			Assert.False(LoginDailyReward.GetInstance().HasReward());
			Assert.False(LoginTimeReward.GetInstance().HasReward());
			Assert.DoesNotContain("LoginDailyRewardPopup", ClosePopups());
			Assert.Equal(0, Answer(h => WebServiceHandler.GetInstance().UpdateDailyBonusData(DorvenexUtility.GetLoginRewardJson(1, true, null), h)));
			Assert.Equal(iThorium + vGiven[0], Data.GetThorium());
			Assert.Equal(iThorium + vGiven[0], (int)new OtherPlayer(Player.ID).CallJson("requestPlayerSaveData")["gold"]);
		}

		[Fact]
		public void TheOnlineRewardIsCollectedOnceItsTimeOnlineIsReached()
		{
			BootToBase();
			Frames(60);
			ClosePopups();
			OnlineRewardController pOnline = OnlineRewardController.GetInstance();
			RunUntilReal(() => pOnline.GetRewardData() != null);
			Assert.Equal(0, pOnline.GetRewardData().GetLevel());
			Assert.False(pOnline.GetRewardData().IsCompleted());

			// Too early: refused, and the reward asked again.
			OnlineRewardData pData = pOnline.GetRewardData();
			bool? bPassed = null;
			pOnline.RequestCollect(b => bPassed = b);
			RunUntilReal(() => bPassed.HasValue && pOnline.GetRewardData() != pData);
			Assert.False(bPassed.Value);
			Assert.Equal(0, pOnline.GetRewardData().GetLevel());

			// Ten minutes online, in five-second frames.
			EnginePlayer.FrameTime = 5f;
			Time.fixedDeltaTime = 5f;
			Frames(130);
			// Online time keeps passing while the last progress report is answered.
			RunUntilReal(() => pOnline.GetRewardData().IsCompleted(), 10f);
			EnginePlayer.FrameTime = 1f / 30f;
			Time.fixedDeltaTime = 0.02f;

			// The list holds a row a level: the reached one may be collected, the next is locked.
			Menu.SendMessage("OnClickOnlineReward");
			Frames(30);
			OnlineRewardPopup pPopup = UIPopupManager.GetPopup<OnlineRewardPopup>(true);
			UIScrollList pList = Field<UIScrollList>(pPopup, "m_scrollRewards");
			int iLevels = pOnline.GetRewardInfoAll().Length;
			Assert.Equal(iLevels, pList.Count);
			OnlineRewardInfoView pRow = pList.GetItem(0).gameObject.GetComponent<OnlineRewardInfoView>();
			OnlineRewardInfoView pNext = pList.GetItem(1).gameObject.GetComponent<OnlineRewardInfoView>();
			Assert.Equal(0, pRow.GetRewardInfo().GetLevel());
			Assert.True(Field<UIButton>(pRow, "m_buttonCollect").controlIsEnabled);
			Assert.False(Field<UIButton>(pNext, "m_buttonCollect").controlIsEnabled);
			int iThorium = Data.GetThorium();
			pRow.SendMessage("OnClickCollect");
			RunUntilReal(() => pOnline.GetRewardData().GetLevel() == 1);
			Assert.Equal(iThorium + 200, Data.GetThorium());
			Assert.False(pOnline.GetRewardData().IsCompleted());

			// Opened again: the same rows, the first collected, the next one current and not reached.
			pPopup.Close();
			Frames(30);
			Menu.SendMessage("OnClickOnlineReward");
			Frames(30);
			Assert.Equal(iLevels, pList.Count);
			Assert.False(Field<UIButton>(pRow, "m_buttonCollect").gameObject.activeSelf);
			Assert.True(Field<UIButton>(pNext, "m_buttonCollect").gameObject.activeSelf);
			Assert.False(Field<UIButton>(pNext, "m_buttonCollect").controlIsEnabled);

			Restart();
			RunUntilReal(() => OnlineRewardController.GetInstance() != null && OnlineRewardController.GetInstance().GetRewardData() != null);
			Assert.Equal(1, OnlineRewardController.GetInstance().GetRewardData().GetLevel());
		}
		#endregion

		#region Offers and promotions
		[Fact]
		public void OnAFirstStartTheStoreIsThereAndAnOfferOpensOnItsTriggerOncePerSessionAndItsPurchaseFailsUnpaid()
		{
			// A new device: the store starts from the game data the boot loaded.
			BootToBase();
			Frames(60);
			ClosePopups();
			Assert.True(QuabeBex.QuabeBexManager.GetInstance().GetStores().Single().IsStoreAvailable());
			// No sale running: the promotions button stays hidden.
			Assert.False(Menu.GetDialogPromotionEvents().activeSelf);

			// The offer's product is not sold by the store: closing its trigger's popup shows nothing.
			Menu.SendMessage("OnClickDailyQuest");
			Frames(30);
			Assert.Equal(new[] { "DailyQuestPopup" }, ClosePopups());

			// The store lists it (the test's own answer): the offer shows, once this session.
			QuabeBex.StoreProduct pProduct = QuabeBex.QuabeBexManager.GetInstance().GetProducts().Single(p => p.Name == "crystal_pack_1");
			pProduct.SetProductBody("80 crystals", string.Empty, "0.99", "$", "USD", "$0.99");
			OfferItemData pOffer = OffersManager.GetInstance().Offers.Single(o => o.GetData() == "crystal_pack_1");
			Menu.SendMessage("OnClickDailyQuest");
			Frames(30);
			UIPopupManager.GetInstance().GetCurrentPopup().Close();
			RunUntilReal(() => UIPopupManager.GetInstance().GetCurrentPopup() is OfferPopup);
			RunUntilReal(() => pOffer.GetFrequencyCount() == 1);

			// Bought: the store takes no payment, the purchase fails and gives nothing.
			int iCash = Data.GetCash();
			((OfferPopup)UIPopupManager.GetInstance().GetCurrentPopup()).OnClickBuy();
			Frames(60);
			Assert.Equal(iCash, Data.GetCash());
			Assert.Contains("OfferPopup", ClosePopups());

			Menu.SendMessage("OnClickDailyQuest");
			Frames(30);
			Assert.Equal(new[] { "DailyQuestPopup" }, ClosePopups());
			Assert.Equal(1, pOffer.GetFrequencyCount());
		}

		[Fact]
		public void APromotionIsReadyOnceItsCrystalsAreSpentInTheShopItOpensAndItsRewardIsCollectedOnce()
		{
			BootToBase();
			Frames(60);
			ClosePopups();
			Menu.SendMessage("OnClickPromotion");
			EventPromotionPopup pPopup = UIPopupManager.GetPopup<EventPromotionPopup>(true);
			RunUntilReal(() => pPopup.GetSelectedEventItem() != null && !UIManager.instance.IsInputLocked());
			EventPromotionItemData pPromotion = pPopup.GetSelectedEventItem();
			EventPromotionItemDataView pView = Field<EventPromotionItemDataView>(pPopup, "m_pSelectedEventItemView");
			Assert.True(pPromotion.IsRunning());
			Assert.False(Field<UIButton>(pView, "m_buttonCollect").controlIsEnabled);

			// Its shortcut opens the shop's bank, where crystals buy thorium.
			int iCash = Data.GetCash();
			pView.SendMessage("OnClickShortcut");
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
			RunUntilReal(() => pShop.IsOpen() && !pShop.IsAnimating() && !UIManager.instance.IsInputLocked() && Object.FindObjectsOfType<ShoppingItemView>().Any(v => v.GetShoppingInfo() != null));
			ShoppingItemView pPack = Object.FindObjectsOfType<ShoppingItemView>().First(v => v.GetShoppingInfo() != null && v.GetShoppingInfo().GetEnumType().Equals(RESOURCE_TYPE.Thorium) && v.GetShoppingInfo().GetData() == "0.5");
			Field<ShoppingBuyButton>(pPack, "m_btnBuyButton").InvokeAction();
			RunUntilReal(() => Data.GetCash() == iCash - 5 && !UIManager.instance.IsInputLocked());
			ClosePopups();

			// Ready: collected from its popup, once.
			Menu.SendMessage("OnClickPromotion");
			RunUntilReal(() => pPopup.GetSelectedEventItem() != pPromotion && pPopup.GetSelectedEventItem().MayCollect() && !UIManager.instance.IsInputLocked());
			Assert.True(Field<UIButton>(pView, "m_buttonCollect").controlIsEnabled);
			pView.SendMessage("OnClickCollect");
			RunUntilReal(() => Data.GetCash() == iCash - 5 + 20);
			Assert.Equal(0, Answer(h => WebServiceHandler.GetInstance().ProcessCollectPromotionEventReward(pPromotion.GetPromotionId(), h)));
			Assert.Equal(iCash + 15, Data.GetCash());
		}
		#endregion

		#region Reward center
		[Fact]
		public void TheTournamentsPrizeWaitsInTheRewardCenterAndIsCollectedOnce()
		{
			// A server of its own: the player's clan is the first of its league.
			Scenes.ServerList = new string[] { TestServer.Start() };
			BootToBase();
			Frames(60);
			ClosePopups();
			int iClan = new OtherPlayer().CreateClan("Champions");
			Assert.Equal(1, Answer(h => WebServiceHandler.GetInstance().JoinClan(iClan, h)));
			Assert.False(SingletonClass<RewardCenterController>.GetInstance().HasReward());

			// The month ends; the player comes back: the prize waits in his reward center.
			System.Func<long> pClock = GameServer.ServerState.Clock;
			System.DateTime pNow = System.DateTimeOffset.FromUnixTimeSeconds(pClock()).UtcDateTime;
			long lShift = new System.DateTimeOffset(pNow.Year, pNow.Month, 1, 0, 0, 0, System.TimeSpan.Zero).AddMonths(1).ToUnixTimeSeconds() - pClock();
			GameServer.ServerState.Clock = () => pClock() + lShift;
			Restart();
			ClosePopups();
			Assert.True(SingletonClass<RewardCenterController>.GetInstance().HasReward());
			Menu.SendMessage("OnClickRewardCenter");
			RewardCenterPopup pPopup = UIPopupManager.GetPopup<RewardCenterPopup>(true);
			UIScrollList pList = Field<UIScrollList>(pPopup, "m_scrollRewards");
			RunUntilReal(() => pList.Count == 1);
			RewardCenterItemDataView pRow = pList.GetItem(0).gameObject.GetComponent<RewardCenterItemDataView>();
			Assert.Contains("Champions", Field<SpriteText>(pRow, "m_labelDescription").Text);
			int iCash = Data.GetCash(), iPrize = WebServiceHandler.GetInstance().m_ServerDefs.GetTournamentPrizeValues(10)[0];
			pRow.SendMessage("OnClickCollect");
			RunUntilReal(() => Data.GetCash() == iCash + iPrize);
			Assert.True(Field<UISimpleSprite>(pRow, "m_spriteCollected").gameObject.activeSelf);

			// Collected: it is gone from the server.
			int iId = Field<RewardCenterItemData>(pRow, "m_pItemData").GetId();
			Assert.Equal(0, Answer(h => WebServiceHandler.GetInstance().ProcessCollectReward(iId, h)));
			Assert.Equal(iCash + iPrize, Data.GetCash());
		}
		#endregion

		#region Push notifications
		[Fact]
		public void PushNotificationsFollowTheBaseUpgradesAndTheSettings()
		{
			IDictionary vScheduled = (IDictionary)typeof(PushNotificationEvents).GetField("m_dScheduled", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			vScheduled.Clear();
			WithoutWelcomeScreen();
			BootToBase();
			Frames(60);
			ClosePopups();
			long lNow = DorvenexUtility.GetServerTime();
			foreach (int iDays in new[] { 1, 3, 7 })
				Assert.InRange(Field<long>(vScheduled["Inactivity_" + iDays], "m_iFireTime") - lNow, System.TimeSpan.FromDays(iDays).Ticks - System.TimeSpan.TicksPerMinute, System.TimeSpan.FromDays(iDays).Ticks);
			Assert.Equal(Lokaki.GetText("Notification_Inactivity"), Field<string>(vScheduled["Inactivity_1"], "m_sText"));
			Assert.NotEmpty(Field<string>(vScheduled["TimeReward"], "m_sText"));
			Assert.True(vScheduled.Contains("TimeReward"));
			Assert.InRange(Field<long>(vScheduled["TimeReward"], "m_iFireTime") - lNow, 1L, System.TimeSpan.FromDays(7).Ticks);

			BaseBuilding pHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			string sKey = "Building_" + pHall.GetBuildingId();
			Assert.False(vScheduled.Contains(sKey));
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(pHall);
			ManagementInputReceiver.GetInstance().UpgradeBuildingConfirmed();
			RunUntilReal(() => vScheduled.Contains(sKey));
			Assert.True(pHall.IsUpgrading());
			Assert.InRange(Field<long>(vScheduled[sKey], "m_iFireTime") - DorvenexUtility.GetServerTime(), 1L, pHall.GetUpgradeRemainingTicks());
			Assert.StartsWith(Lokaki.GetText(11340) + " ", Field<string>(vScheduled[sKey], "m_sText"));

			// The upgrade done: its notification is cancelled.
			long lUpgrade = pHall.GetUpgradeRemainingTicks();
			EnginePlayer.FrameTime = 1f;
			Time.fixedDeltaTime = 1f;
			Frames((int)(lUpgrade / System.TimeSpan.TicksPerSecond) + 5);
			EnginePlayer.FrameTime = 1f / 30f;
			Time.fixedDeltaTime = 0.02f;
			RunUntilReal(() => !pHall.IsUpgrading(), 10f);
			Assert.Equal(1, pHall.GetLevel());
			Assert.False(vScheduled.Contains(sKey));

			// Turned off in the saved options: the next start schedules nothing.
			DorvenexGameSaver.SetOptionEnabled(DorvenexGameSaver.SAVE_LIST.Notification, false);
			PushNotificationEvents.UpdatePlayerInactivity();
			Assert.False(vScheduled.Contains("Inactivity_1"));
		}
		#endregion

		#region Texts
		/// <summary>A label's text shown as the game's texts give it: not empty, its tags filled.</summary>
		static void AssertShown(string sText)
		{
			Assert.False(string.IsNullOrEmpty(sText));
			Assert.DoesNotContain("<", sText);
			Assert.DoesNotContain("Remember to use Lokaki", sText);
		}

		[Fact]
		public void TheFirstTutorialsDialoguesAQuestRowAndAnAchievementRowHaveTheirTexts()
		{
			BootToBase();
			Frames(60);
			ClosePopups();

			// The first tutorial's dialogues (the steps a tap ends), spoken by Maximus.
			TutorialSettings[] vDialogues = TutorialSettingsFactory.GetInstance().GetTutorialBlock(TUTORIAL_TYPE.FirstAttack).Where(s => s.EndsWithTap()).ToArray();
			Assert.Equal(3, vDialogues.Length);
			foreach (TutorialSettings pStep in vDialogues)
			{
				Assert.True(pStep.HasDialogue());
				Assert.Equal("Maximus", Field<string>(pStep, "m_sDialogueTitle"));
				AssertShown(Field<string>(pStep, "m_sDialogueContent"));
			}

			Menu.SendMessage("OnClickDailyQuest");
			Frames(30);
			QuestDataView pQuest = Object.FindObjectsOfType<QuestDataView>().First(v => v.GetQuestData() != null);
			foreach (string sLabel in new[] { "m_labelTitle", "m_labelProgress" })
				AssertShown(Field<SpriteText>(pQuest, sLabel).Text);
			ClosePopups();

			Menu.SendMessage("OnClickAchievement");
			Frames(30);
			TapControl(Field<UITiledSprite[]>(UIPopupManager.GetPopup<AchievementsPopup>(true), "m_Tabs")[1]);
			Frames(30);
			AchievementItem pAchievement = Object.FindObjectsOfType<AchievementItem>().First(r => r.GetId() == 1 && !(r is RecommendedItem));
			foreach (string sLabel in new[] { "m_lblTitle", "m_lblDescription", "m_lblRewardValue" })
				AssertShown(Field<SpriteText>(pAchievement, sLabel).Text);
			AssertShown(Field<UIButton>(pAchievement, "m_btnCollect").Text);
		}
		#endregion
	}
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	public class PlayTests : GameTest
	{
		/// <summary>Boots a new device (its own saved-data folder) to its base; returns its player id.</summary>
		int BootNewDevice()
		{
			if (Application.loadedLevelName != null && Application.loadedLevelName != "")
			{
				GameRestarter.Restart();
				RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			}
			EnginePlayer.PersistentDataPath = Path.Combine(Path.GetTempPath(), "solmevio-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(EnginePlayer.PersistentDataPath);
			BootToBase();
			return Player.GetInstance().GetData().GetId();
		}

		static void Run(int iFrames)
		{
			for (int i = 0; i < iFrames; i++) { EnginePlayer.Step(); System.Threading.Thread.Sleep(5); }
		}

		/// <summary>The rows of a leaderboard list (players or friends), by player id.</summary>
		static TopPlayersListItem[] Rows(TopPlayersScreen pScreen)
		{
			UIScrollList pList = Field<UIScrollList>(pScreen, "m_scrollList");
			return Enumerable.Range(0, pList.Count).Select(i => pList.GetItem(i) as TopPlayersListItem).Where(r => r != null).ToArray();
		}

		/// <summary>Closes the popups the base shows on its own (news notices), with their close buttons.</summary>
		static void DismissPopups()
		{
			for (UIPopup pOpen = UIPopupManager.GetInstance().GetCurrentPopup(); pOpen != null; pOpen = UIPopupManager.GetInstance().GetCurrentPopup())
			{
				UIPopup pClosing = pOpen;
				RunUntil(() => !pClosing.IsAnimating(), 120);
				Field<UIButton>(pClosing, "m_btnClose").InvokeAction();
				RunUntil(() => !pClosing.IsOpen() && !pClosing.IsAnimating(), 120);
			}
		}

		/// <summary>Opens the leaderboard from the base's menu and taps the tab (2 players, 3 friends).</summary>
		static LeaderboardPopup OpenLeaderboardTab(int iTab)
		{
			DismissPopups();
			Tap(PanelControllerBase.GetPanel<ManagementMenu>(), "OnClickLeaderBoard");
			LeaderboardPopup pPopup = UIPopupManager.GetPopup<LeaderboardPopup>(false);
			RunUntil(() => pPopup.IsOpen() && !pPopup.IsAnimating(), 120);
			TapControl(Field<UITiledSprite[]>(pPopup, "m_Tabs")[iTab]);
			return pPopup;
		}

		/// <summary>Taps a player's row, then the action popup's button of that action.</summary>
		static void TapRowAction(TopPlayersListItem pRow, GenericPlayerActionPopup.ACTION eAction)
		{
			TapControl(Field<AutoSpriteControlBase>(pRow, "m_spriteBackground"));
			GenericPlayerActionPopup pActions = UIPopupManager.GetPopup<GenericPlayerActionPopup>(false);
			Assert.True(pActions.IsOpen());
			int iText = pActions.GetAction(eAction).m_iLokakiId;
			UIButton pButton = Field<UIContainer>(pActions, "m_pAlignerButtons").GetComponentsInChildren<UIButton>(true)
				.FirstOrDefault(b => b.gameObject.activeSelf && b.Data is GenericPlayerActionPopup.PlayerAction && ((GenericPlayerActionPopup.PlayerAction)b.Data).m_iLokakiId == iText);
			Assert.True(pButton != null, eAction + " is not offered");
			TapControl(pButton);
		}

		/// <summary>The level's load has ended: the loading doors have opened again.</summary>
		static bool Loaded()
		{
			SceneChangingPopup pDoors = UIPopupManager.GetPopup<SceneChangingPopup>(false);
			return !GameModeChanger.GetInstance().IsLoadingLevel() && (pDoors == null || (!pDoors.IsOpen() && !pDoors.IsAnimating()));
		}

		static bool AtHome()
		{
			return Application.loadedLevelName == "Base Management" && GameModeChanger.IsManaging() && Loaded()
				&& BuildingsInfoManager.GetInstance() != null && BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall) != null;
		}

		[Fact]
		public void APlayerFoundOnTheLeaderboardIsBefriendedVisitedFromTheFriendsListAndRemoved()
		{
			int iOther = new OtherPlayer().m_iId;
			BootToBase();
			RunUntilReal(AtHome);
			int iMe = Player.GetInstance().GetData().GetId();
			Assert.NotEqual(iOther, iMe);

			// The leaderboard's players list, searched by name; the row's popup adds the friend.
			LeaderboardPopup pBoard = OpenLeaderboardTab(2);
			TopPlayersScreen pPlayers = Field<TopPlayersScreen>(pBoard, "m_TopPlayers");
			RunUntilReal(() => Rows(pPlayers).Length > 0);
			Field<UITextField>(pPlayers, "m_txtFieldSearch").Text = "Player" + iOther;
			TapControl(Field<UIButton>(pPlayers, "m_btnSearch"));
			RunUntilReal(() => Rows(pPlayers).Any(r => r.m_iId == iOther));
			bool bAdded = false;
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnFriendAdd, e => bAdded = true);
			TapRowAction(Rows(pPlayers).First(r => r.m_iId == iOther), GenericPlayerActionPopup.ACTION.FriendAdd);
			RunUntilReal(() => bAdded);
			GenericPopup pConfirm = UIPopupManager.GetInstance().GetCurrentPopup() as GenericPopup;
			RunUntil(() => pConfirm.IsOpen() && !pConfirm.IsAnimating(), 120);
			Field<UIButton>(pConfirm, "m_btnConfirm").InvokeAction();
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() == pBoard, 120);
			// The other player asks back, which takes the request.
			new OtherPlayer(iOther).Call("addFriend", "friend_id", iMe.ToString());

			// The friends list (the server's) holds the new friend; its popup visits the friend's base.
			Field<UIButton>(pBoard, "m_btnClose").InvokeAction();
			RunUntil(() => !pBoard.IsOpen() && !pBoard.IsAnimating(), 120);
			pBoard = OpenLeaderboardTab(3);
			TopFriendsScreen pFriends = Field<TopFriendsScreen>(pBoard, "m_TopFriends");
			RunUntilReal(() => Rows(pFriends).Any(r => r.m_iId == iOther));
			TapRowAction(Rows(pFriends).First(r => r.m_iId == iOther), GenericPlayerActionPopup.ACTION.Visit);
			RunUntilReal(() => Application.loadedLevelName == "Base Management" && GameModeChanger.IsVisiting() && Loaded());
			Assert.Equal(iOther, SceneBuildingInfo.GetOwnerPlayer().GetId());
			Assert.True(PanelControllerBase.GetPanel<VisitingMenu>().IsOpen());
			Assert.NotNull(BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.HeroesHall));

			// Home again: the friend list the base loads knows the friend; removing it from the
			// friends list takes it off the list and off the server's.
			Tap(PanelControllerBase.GetPanel<VisitingMenu>(), "OnClickReturn");
			RunUntilReal(AtHome);
			Assert.Equal(iMe, SceneBuildingInfo.GetOwnerPlayer().GetId());
			RunUntilReal(() => FriendsManager.Instance.IsFriend(iOther));
			pBoard = OpenLeaderboardTab(3);
			pFriends = Field<TopFriendsScreen>(pBoard, "m_TopFriends");
			RunUntilReal(() => Rows(pFriends).Any(r => r.m_iId == iOther));
			TapRowAction(Rows(pFriends).First(r => r.m_iId == iOther), GenericPlayerActionPopup.ACTION.FriendRemove);
			RunUntilReal(() => !FriendsManager.Instance.IsFriend(iOther) && !Rows(pFriends).Any(r => r.m_iId == iOther));
			Field<UIButton>(pBoard, "m_btnClose").InvokeAction();
			RunUntil(() => !pBoard.IsOpen() && !pBoard.IsAnimating(), 120);
			pBoard = OpenLeaderboardTab(3);
			RunUntilReal(() => Rows(pFriends).Any(r => r.m_iId == iMe));
			Assert.DoesNotContain(Rows(pFriends), r => r.m_iId == iOther);
		}

		private static string s_sTutorialServer;

		/// <summary>
		/// A second server stand-in in this process whose new players start the tutorial, as on a
		/// first install (GameServer --tutorial).
		/// </summary>
		static string TutorialServerUrl
		{
			get
			{
				if (s_sTutorialServer == null)
				{
					System.Net.Sockets.TcpListener pProbe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
					pProbe.Start();
					int iPort = ((System.Net.IPEndPoint)pProbe.LocalEndpoint).Port;
					pProbe.Stop();
					System.Threading.Thread pThread = new System.Threading.Thread(() => GameServer.Program.Main(new[] { iPort.ToString(), "--tutorial" }));
					pThread.IsBackground = true;
					pThread.Start();
					s_sTutorialServer = "http://127.0.0.1:" + iPort + "/";
					System.Threading.Thread.Sleep(300);
				}
				return s_sTutorialServer;
			}
		}

		/// <summary>
		/// Runs until the tutorial shows the step sName (null: until it shows none), reading the
		/// steps that end with a tap (a tap on the screen, as a player reads a dialogue); then the
		/// player looks until the camera has come to rest.
		/// </summary>
		static void PlayTutorialTo(string sName)
		{
			string sStep = "";
			for (int i = 0; i < 6000 && sStep != sName; i++)
			{
				TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
				TutorialSettings pStep = pPopup == null ? null : Field<TutorialSettings>(pPopup, "m_pCurrentTutorial");
				sStep = pStep == null ? null : pStep.m_sName;
				if (pStep != null && pStep.EndsWithTap() && i % 10 == 0)
					Tap(pPopup, "OnInputShadow", new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS });
				EnginePlayer.Step();
			}
			Assert.Equal(sName, sStep);
			for (int i = 0; i < 45; i++)
				EnginePlayer.Step();
		}

		/// <summary>
		/// A finger put down where the world point a is seen, moved to where b is (a tap when it is
		/// the same point), and lifted.
		/// </summary>
		static void Drag(Vector3 a, Vector3 b)
		{
			Camera pCamera = GameWorld.GetInstance().GetMainCamera().GetCamera();
			Vector3 vFrom = pCamera.WorldToScreenPoint(a), vTo = pCamera.WorldToScreenPoint(b);
			int iEnd = a == b ? 1 : 11;
			for (int i = 0; i <= iEnd; i++)
			{
				EnginePlayer.Touches = new[] { new Touch { fingerId = 0, position = Vector3.Lerp(vFrom, vTo, Mathf.Clamp01((i - 1) / 9f)),
					phase = i == 0 ? TouchPhase.Began : i == iEnd ? TouchPhase.Ended : TouchPhase.Moved } };
				EnginePlayer.Step();
			}
			EnginePlayer.Touches = new Touch[0];
		}

		/// <summary>
		/// A base tutorial's building: the shop opened from the menu on it, bought, placed and
		/// finished now.
		/// </summary>
		static void BuildFromTheShop(string sTutorial)
		{
			ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			PlayTutorialTo(sTutorial + "_Dialogue1");
			Tap(pMenu, "OnClickShop");
			PlayTutorialTo(sTutorial + "_WaitPurchaseItem");
			TapControl(UIPopupManager.GetPopup<ShoppingPopup>().GetSelectedItem().GetBuyButton());
			PlayTutorialTo(sTutorial + "_PlaceBuilding");
			Tap(pMenu, "OnClickConfirm");
			PlayTutorialTo(sTutorial + "_Dialogue2AndWaitFinishBuilding");
			Tap(pMenu, "OnClickSpeedup");
		}

		/// <summary>Closes the popup of type T once it is on top.</summary>
		static void Close<T>() where T : UIPopup
		{
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is T && !UIManager.instance.IsInputLocked(), 300);
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickCloseButton");
		}

		[Fact]
		public void ANewPlayerPlaysTheFirstTutorialByTapsToTheBaseAndTheBaseTutorialsWhichResumeAfterARestartToTheirEnd()
		{
			Scenes.ServerList = new string[] { TutorialServerUrl };
			Scenes.BuildLevel("Loadmap");
			RunUntilReal(() => TutorialFirstSteps.HasInstance() && Application.loadedLevelName == "PrototypeScene");
			Assert.Equal(TUTORIAL_TYPE.FirstAttack.ToString(), Player.GetInstance().GetData().TutoData);
			Assert.Equal(HeroType.HERO_MAXIMUS, Player.GetInstance().GetHeroInfo().GetHeroType());
			int iMe = Player.GetInstance().GetData().GetId();

			// The first tutorial, by taps: the hero dragged onto the tower, its ground shake tapped
			// against the defenders, the beetles that come dragged onto the tower and the hero onto
			// the main hall; once the base is wiped out, the level up and the victory closed.
			PlayTutorialTo("InstructionsMoveHero_AttackTower");
			BaseHero pHero = GameWorld.GetInstance().GetMainHero();
			BaseBuilding pTower = BuildingsInfoManager.GetInstance().GetTowers()[0];
			Drag(pHero.GetTransform().position, pTower.GetTransform().position);
			PlayTutorialTo("InstructionsUseSkill_WaitUseSkill");
			SkillIcon pShake = GameWorld.GetInstance().GetCombatHud().GetSkillIcons().First(i => i != null && i.GetSkillType() == SkillType.GROUND_SHAKE);
			POINTER_INFO pPress = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
			pShake.OnInput(ref pPress);
			PlayTutorialTo("InstructionsMoveTroop_AttackTower");
			BaseEnemy pBeetle = UnityEngine.Object.FindObjectsOfType<BaseEnemy>().First(e => e.m_EnemyType == EnemyType.ENEMY_BEETLE);
			Drag(pBeetle.GetTransform().position, pTower.GetTransform().position);
			PlayTutorialTo("InstructionsMoveTroop_HeroAttackMainHall");
			Drag(pHero.GetTransform().position, BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall).GetTransform().position);
			PlayTutorialTo("Victory_WaitLevelUpPopup");
			Assert.True(GameWorld.GetUnitsManager().GetBuildings().All(b => !b.IsAlive()));
			// The level up shows the hero's model, idle, then levelling up.
			HeroLevelUpPopup pLevelUp = UIPopupManager.GetPopup<HeroLevelUpPopup>(true);
			RunUntil(() => Field<GameObject>(pLevelUp, "m_pHeroInstance").GetComponent<Animation>().IsPlaying("LevelUp"), 300);
			Tap(pLevelUp, "OnClickCloseButton");
			PlayTutorialTo("Victory_WaitVictoryPopup");
			Tap(UIPopupManager.GetPopup<WinBattlePopup>(true), "OnClickContinue");

			// The first tutorial's end takes the player to the base, where the base's tutorials
			// begin with the choice of a name.
			RunUntilReal(AtHome);
			ChooseNickPopup pNick = UIPopupManager.GetPopup<ChooseNickPopup>(false);
			RunUntilReal(() => pNick.IsOpen() && !pNick.IsAnimating());
			Assert.Equal(TUTORIAL_TYPE.Login, TutorialBaseManagement.GetCurrentTutorial());
			Field<UITextField>(pNick, "m_fieldName").Text = "Newcomer";
			Tap(pNick, "OnClickChoose");
			RunUntilReal(() => TutorialBaseManagement.GetCurrentTutorial() == TUTORIAL_TYPE.CollectResources);
			Assert.Equal("Newcomer", Player.GetInstance().GetData().GetName());
			Assert.Equal(TUTORIAL_TYPE.CollectResources.ToString(), Player.GetInstance().GetData().TutoData);

			// Back after a restart: the same player goes to the base, not to the first tutorial,
			// and the base's tutorial goes on where it stopped.
			RunUntilReal(() => true);
			GameRestarter.Restart();
			RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			RunUntilReal(AtHome);
			Assert.Equal(iMe, Player.GetInstance().GetData().GetId());
			Assert.Equal("Newcomer", Player.GetInstance().GetData().GetName());
			RunUntilReal(() => TutorialBaseManagement.GetCurrentTutorial() == TUTORIAL_TYPE.CollectResources);

			// The base's tutorials, by taps: the extractors' balloons collected; the bots factory
			// bought, placed and finished, tapped, six beetles trained and finished; the attack.
			ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			PlayTutorialTo("CollectResources_Dialogue2AndWaitCollect");
			foreach (ResourceColletor pExtractor in UnityEngine.Object.FindObjectsOfType<ResourceColletor>())
				TapControl((IUIObject)pExtractor.GetBalloonView().GetBackgroundImage());
			BuildFromTheShop("BuildBotFactory");
			PlayTutorialTo("TapBotFactory_WaitSelectBuilding");
			Vector3 vFactory = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsFactory).GetTransform().position;
			Drag(vFactory, vFactory);
			PlayTutorialTo("TapBotFactory_WaitTapMenu");
			Tap(pMenu, "OnClickCreateNanoBot");
			PlayTutorialTo("TapBotFactory_Hint1");
			TrainArmyPopup pTrain = UIPopupManager.GetPopup<TrainArmyPopup>();
			for (int i = 0; i < 6; i++)
				pTrain.GetOptionItem(0).m_btnTrainUnit.InvokeAction();
			PlayTutorialTo("TapBotFactory_WaitFinishEnemy");
			Tap(pTrain, "OnClickFinishNow");
			PlayTutorialTo("TapBotFactory_WaitClosePopup");
			Tap(pTrain, "OnClickCloseButton");
			PlayTutorialTo("PrepareBattle_WaitClickAttack");
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<TutorialArrow>(), a => a.GetTarget() == pMenu.GetDialogAttack().transform);
			TapControl(pMenu.GetDialogAttack().GetComponent<UIButton>());
			PlayTutorialTo("PrepareBattle_WaitClickFindMatch");
			Tap(UIPopupManager.GetPopup<FindMatchPopup>(), "OnClickFindMatch");

			// The tutorial's opponent: the hero dropped and sent at the main hall, sent to the
			// power-up it is shown and, once the base is wiped out, the victory.
			PlayTutorialTo("SecondBattle_Hint1");
			GameWorld.GetInstance().GetCombatHud().GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			PlayTutorialTo("SecondBattle_Hint1-2");
			Drag(new Vector3(-40f, 0f, 38f), new Vector3(-40f, 0f, 38f));
			PlayTutorialTo("SecondBattle_WaitGiveInstructions");
			pHero = GameWorld.GetInstance().GetMainHero();
			Drag(pHero.GetTransform().position, BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall).GetTransform().position);
			PlayTutorialTo("SecondBattle_PowerUpWaitInstruction");
			Drag(pHero.GetTransform().position, UnityEngine.Object.FindObjectOfType<Drop>().transform.position);
			PlayTutorialTo(null);
			RunUntil(() => UIPopupManager.GetPopup<WinBattlePopup>(true).IsOpen() && !UIManager.instance.IsInputLocked());
			Tap(UIPopupManager.GetPopup<WinBattlePopup>(true), "OnClickContinue");

			// Home: the hero's level up and hall closed, the quests opened and closed, the heroes
			// hall built; the tutorials are done.
			RunUntilReal(AtHome);
			Close<HeroLevelUpPopup>();
			Close<HeroesHallPopup>();
			PlayTutorialTo("Quest_Dialogue1AndWaitOpenQuest");
			TapControl(PanelControllerBase.GetPanel<ManagementMenu>().GetDialogQuests().GetComponent<UIButton>());
			PlayTutorialTo("Quest_WaitCloseMenu");
			Tap(UIPopupManager.GetPopup<AchievementsPopup>(), "OnClickCloseButton");
			BuildFromTheShop("BuildHeroesHall");
			PlayTutorialTo(null);
			Assert.Equal(Defs.TUTORIAL_CLEAR, Player.GetInstance().GetData().TutoData);
		}

		[Fact]
		public void ATutorialHintShownAgainWhileItsMessageFadesOutStaysShown()
		{
			TutorialHintPopup pHint = new GameObject("TutorialHintPopup").AddComponent<TutorialHintPopup>();
			pHint.SetMessageVisible(true, true);
			pHint.Finish();
			EnginePlayer.Step();
			pHint.SetMessageVisible(true, true);
			Run(30);
			Assert.True(pHint.gameObject.activeSelf);
		}

		[Fact]
		public void AnAttackOnThePlayerIsInItsAttackLogWithItsReplayWhichLoadsForWatching()
		{
			BootToBase();
			RunUntilReal(AtHome);
			int iMe = Player.GetInstance().GetData().GetId();

			// Another player attacked this one: the battle's log (saved with the replay's place,
			// as the battle saves it) and its recording, made by the game's recorder.
			OtherPlayer pAttacker = new OtherPlayer();
			int iLog = (int)pAttacker.Call("saveAttackLog", "battle_finished", "True", "attack_log",
				"{\"iDefenderPlayerId\":" + iMe + ",\"bAttackerWon\":true,\"iStars\":2,\"fDamagedPercentage\":60,\"sReplayDir\":\"native.v3\"}")["id"];
			ReplayVCR pRecorder = ReplaySystem.Instance.ReplayRecorder;
			pRecorder.StartRecording();
			pRecorder.RecordBattleId(iLog);
			pRecorder.RecordAction(ReplayBattleActionType.SPAWN_TROOP, 1.5f, EnemyType.ENEMY_BEETLE, 1, new Vector3(10f, 0f, 20f), 1);
			pRecorder.StopRecording(30f);
			pAttacker.Call("updateAttackReplay", "attack_id", iLog.ToString(), "replay_type", "native.v3", "replay", GameModeChanger.GetInstance().m_pCurrentRecording.ToCompressedJson());
			GameModeChanger.GetInstance().m_pCurrentRecording = null;

			// The reports' attacks tab lists the attack with its replay to watch.
			DismissPopups();
			UIScrollList pList = OpenAttackReports();
			Func<ReportAttackItem> delRow = () => Enumerable.Range(0, pList.Count).Select(i => pList.GetItem(i) as ReportAttackItem).FirstOrDefault(r => r != null && Field<int>(r, "m_iLogId") == iLog);
			RunUntilReal(() => delRow() != null);
			ReportAttackItem pRow = delRow();
			Assert.True(Field<UIButton>(pRow, "m_btnWatchReplay").controlIsEnabled);

			// Watching it loads its recording and the battle scene in replay mode.
			Tap(pRow, "OnClickWatchReplay");
			RunUntilReal(() => GameModeChanger.IsReplay() && Application.loadedLevelName == "PrototypeScene");
			ReplayRecording pRecording = GameModeChanger.GetInstance().m_pCurrentRecording;
			Assert.Equal(iLog, pRecording.m_iBattleId);
			Assert.Equal(30f, pRecording.m_fEndTime);
			Assert.True(pRecording.ContainsEvent(ReplayBattleActionType.SPAWN_TROOP));
		}
	}
}

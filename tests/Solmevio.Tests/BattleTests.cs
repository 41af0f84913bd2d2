using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Find match and battle, missions: from the base's attack button through the battle scene (the
	/// drops a tap on the ground makes, the hero's skills, the towers and traps, the end popup) back
	/// to the base, against the server stand-in.
	/// </summary>
	public partial class BattleTests : GameTest
	{
		/// <summary>
		/// The game data of the tests' servers: the defender's hero stays in its hall, so a battle is
		/// the base against the army the test drops, not a duel of two equal heroes that goes either
		/// way.
		/// </summary>
		readonly string m_sData = TestServer.DataWith("<Def key=\"HeroDefenderEnabled\" value=\"false\"/>");

		/// <summary>
		/// A server of its own, so that the opponent a find match gets is the player the test made.
		/// </summary>
		public BattleTests()
		{
			Scenes.ServerList = new string[] { TestServer.Start(m_sData) };
		}

		/// <summary>
		/// Boots on a new device (a new player with the base the tutorial leaves) and dismisses what
		/// a new player is shown on arrival. Returns the player's id.
		/// </summary>
		int BootNewPlayer()
		{
			string sDevice = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "solmevio-tests", Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(sDevice);
			BootDevice(sDevice);
			DismissPopups();
			return Player.GetInstance().GetData().GetId();
		}

		/// <summary>
		/// The game cleared, boots on the device whose saved data is in sPath (the engine's reset in
		/// ClearGame drops the saved data read from the device before).
		/// </summary>
		void BootDevice(string sPath)
		{
			ClearGame();
			EnginePlayer.PersistentDataPath = sPath;
			BootToBase();
		}

		/// <summary>
		/// OK on a message, the close button on any other popup, until none is open or queued (the
		/// notice, the privacy policy, rewards).
		/// </summary>
		static void DismissPopups()
		{
			for (int i = 0; i < 10; i++)
			{
				RunUntil(() => !UIManager.instance.IsInputLocked() && (UIPopupManager.GetInstance().GetCurrentPopup() != null || UIPopupManager.GetInstance().IsFreePopup()), 300);
				UIPopup pPopup = UIPopupManager.GetInstance().GetCurrentPopup();
				if (pPopup == null)
					return;
				Tap(pPopup, pPopup is GenericPopup ? "OnClickConfirm" : "OnClickCloseButton");
			}
			Assert.Fail("popups keep opening: " + UIPopupManager.GetInstance().GetCurrentPopup());
		}

		/// <summary>Runs until the screen takes taps again (transitions and popup animations over).</summary>
		internal static void WaitInput()
		{
			RunUntil(() => !UIManager.instance.IsInputLocked(), 300);
		}

		/// <summary>
		/// A finger taps the screen where the world point is seen: down one frame, up the next.
		/// </summary>
		internal static void TapGround(Vector3 vWorld)
		{
			Vector3 vScreen = GameWorld.GetInstance().GetMainCamera().GetCamera().WorldToScreenPoint(vWorld);
			Assert.InRange(vScreen.x, 0f, Screen.width);
			Assert.InRange(vScreen.y, 0f, Screen.height);
			EnginePlayer.Touches = new[] { new Touch { fingerId = 0, position = vScreen, phase = TouchPhase.Began } };
			EnginePlayer.Step();
			EnginePlayer.Touches = new[] { new Touch { fingerId = 0, position = vScreen, phase = TouchPhase.Ended } };
			EnginePlayer.Step();
			EnginePlayer.Touches = new Touch[0];
		}

		/// <summary>
		/// The base's attack button opens the find-match popup.
		/// </summary>
		internal static FindMatchPopup OpenFindMatch()
		{
			WaitInput();
			Tap(PanelControllerBase.GetPanel<ManagementMenu>(), "PrepareBattle");
			FindMatchPopup pPopup = UIPopupManager.GetPopup<FindMatchPopup>();
			RunUntil(() => pPopup.IsOpen(), 200);
			WaitInput();
			return pPopup;
		}

		/// <summary>
		/// The find match popup on its single player tab, once a mission is selected.
		/// </summary>
		static FindMatchPopup OpenMissions()
		{
			FindMatchPopup pPopup = OpenFindMatch();
			Tap(pPopup, "OnClickSinglePlayer");
			RunUntilReal(() => pPopup.GetSelectedMission() != null, 20);
			return pPopup;
		}

		/// <summary>
		/// The retreat button, confirmed: the battle ends on its summary popup.
		/// </summary>
		internal static void Retreat(BattleHudController pHud)
		{
			Field<UIButton>(pHud, "m_btnRetreatBattle").InvokeAction();
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup && !UIManager.instance.IsInputLocked(), 300);
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickConfirm");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is SummaryPopup && !UIManager.instance.IsInputLocked(), 900);
		}

		internal static void WaitBattleScene()
		{
			RunUntilReal(() => Application.loadedLevelName == "PrototypeScene" && !GameModeChanger.GetInstance().IsLoadingLevel(), 30);
			RunUntil(() => GameWorld.GetInstance().GetCombatHud() != null && !UIManager.instance.IsInputLocked(), 300);
		}

		internal static void WaitBase()
		{
			RunUntilReal(() => Application.loadedLevelName == "Base Management" && !GameModeChanger.GetInstance().IsLoadingLevel()
				&& BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall) != null, 30);
		}

		/// <summary>
		/// Taps through the tutorial's steps that end with a tap (its dialogues), as a player reads
		/// them; returns at a step that waits for something else.
		/// </summary>
		static void TapDialogues()
		{
			for (int i = 0; i < 20; i++)
			{
				TutorialPopup pTutorial = UIPopupManager.GetPopup<TutorialPopup>(true);
				TutorialSettings pStep = pTutorial == null ? null : Field<TutorialSettings>(pTutorial, "m_pCurrentTutorial");
				if (pStep == null || !(pStep.HasDialogue() || pStep.EndsWithTap()))
					return;
				object[] vPointer = new object[] { new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS } };
				typeof(TutorialPopup).GetMethod("OnInputShadow", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pTutorial, vPointer);
				for (int f = 0; f < 30; f++)
					EnginePlayer.Step();
			}
		}

		/// <summary>The enemy base's buildings still standing (its trash, which no attack takes, aside).</summary>
		static int AliveBuildings()
		{
			return GameWorld.GetUnitsManager().GetBuildings().Count(b => b.IsAlive() && !b.IsTrash());
		}

		[Fact]
		public void FindMatchTroopsAndHeroTakeTheEnemyBaseAndTheVictoryBringsLootAndTrophiesHome()
		{
			BootNewPlayer();
			int iMe = BootNewPlayer();
			PlayerInfo pMe = Player.GetInstance().GetData();
			int iThorium = pMe.GetThorium(), iNano = pMe.GetNano(), iTrophies = pMe.GetTrophies();
			// The beetles the factory trained.
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_BEETLE, 0, 5);

			// The hero's tabs: its page shows, the skins' tab shows the skins' page.
			FindMatchPopup pFindMatch = OpenFindMatch();
			GameObject[] vHeroPages = Field<GameObject[]>(pFindMatch, "m_vTabsHeroOptionContent");
			Assert.True(vHeroPages[0].activeSelf && !vHeroPages[1].activeSelf);
			TapControl(Field<UISimpleSprite[]>(pFindMatch, "m_vTabsHeroOption")[1]);
			Assert.True(vHeroPages[1].activeSelf && !vHeroPages[0].activeSelf);

			Tap(pFindMatch, "OnClickFindMatch");
			WaitBattleScene();
			Assert.NotEqual(iMe, SceneBuildingInfo.GetOwnerPlayer().GetId());
			Assert.Equal(6, AliveBuildings());
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			Assert.Equal(BattleHudController.BattleHudState.ConfirmAttack, pHud.m_eHudState);

			// The hero's button, then a tap on the ground west of the base.
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-60f, 0f, 60f));
			BaseHero pHero = GameWorld.GetInstance().GetMainHero();
			Assert.NotNull(pHero);
			Assert.Equal(-60f, pHero.transform.position.x, 1);
			Assert.Equal(BattleHudController.BattleHudState.Battle, pHud.m_eHudState);

			// The beetles' button, then three taps: three beetles on the ground, two on the bar.
			TroopsItemData pBeetles = pHud.GetBattleTroopSelectionHelper().GetItemData(EnemyType.ENEMY_BEETLE);
			pBeetles.OnClickTroop();
			for (int i = 0; i < 3; i++)
				TapGround(new Vector3(-50f + 5f * i, 0f, 60f));
			Assert.Equal(3, GameWorld.GetUnitsManager().GetEnemies().Count);
			Assert.Equal("2", pBeetles.m_lblTroopCount.Text);

			// With the drops turned off (as a replay turns them), a touch held on the ground drops
			// nothing and leaves the camera its input.
			TroopsManager.GetInstance().SetEnabled(false);
			Vector3 vHeld = GameWorld.GetInstance().GetMainCamera().GetCamera().WorldToScreenPoint(new Vector3(-40f, 0f, 60f));
			for (int i = 0; i <= 20; i++)
			{
				EnginePlayer.Touches = new[] { new Touch { fingerId = 0, position = vHeld, phase = i == 0 ? TouchPhase.Began : i == 20 ? TouchPhase.Ended : TouchPhase.Stationary } };
				EnginePlayer.Step();
			}
			EnginePlayer.Touches = new Touch[0];
			TroopsManager.GetInstance().SetEnabled(true);
			Assert.Equal(3, GameWorld.GetUnitsManager().GetEnemies().Count);
			Assert.Contains(Field<CameraInputReceiver>(TroopsManager.GetInstance(), "m_pCameraInputReceiver"), Field<System.Collections.Generic.List<IControllerInputReceiver>>(Field<BaseController>(TroopsManager.GetInstance(), "m_inputController"), "m_pInputReceiver"));

			// Once the hero strikes, its ground shake is tapped: it goes off and cools down.
			BaseSkill pShake = pHero.GetSkills().First(s => s.GetSkillType() == SkillType.GROUND_SHAKE);
			RunUntil(() => AliveBuildings() < 6 || pHero.IsAnimatingAttack(), 1500);
			Assert.True(pShake.CanBeUsed());
			SkillIcon pShakeIcon = UnityEngine.Object.FindObjectsOfType<BaseSkillView>().Select(v => v.GetSkillIcon()).First(i => i != null && i.GetSkillType() == SkillType.GROUND_SHAKE);
			POINTER_INFO pPress = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
			pShakeIcon.OnInput(ref pPress);
			Assert.IsType<FSM_SkillAction>(pHero.FsmAction);
			Assert.False(pShake.CanBeUsed());

			RunUntil(() => UIPopupManager.GetPopup<WinBattlePopup>(true) != null && UIPopupManager.GetPopup<WinBattlePopup>(true).IsOpen(), 6000);
			Assert.Equal(0, AliveBuildings());
			Assert.True(BattleInspector.GetInstance().IsAttackerWin());
			Assert.True(Time.time < 180f + 30f, "won within the battle's time");

			WaitInput();
			Tap(UIPopupManager.GetPopup<WinBattlePopup>(true), "OnClickContinue");
			WaitBase();
			pMe = Player.GetInstance().GetData();
			Assert.True(pMe.GetThorium() > iThorium, "thorium looted");
			Assert.True(pMe.GetNano() > iNano, "nano looted");
			Assert.True(pMe.GetTrophies() > iTrophies, "trophies won");
			Assert.Equal(2, Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE));
		}

		[Fact]
		public void AFindMatchWithATiredHeroGoesOnToTheBattleOnceTheHeroIsRestedForCrystals()
		{
			BootNewPlayer();
			BootNewPlayer();
			Player.GetInstance().GetHeroInfo().SetTired(true);
			int iCash = Player.GetInstance().GetData().GetCash(), iPrice = HeroDataController.CalcHeroSpeedupPrice(Player.GetInstance().GetHeroInfo());
			Assert.True(iPrice > 0);
			FindMatchPopup pFindMatch = OpenFindMatch();

			// The rest offered, cancelled: the hero stays tired, no battle.
			Tap(pFindMatch, "OnClickFindMatch");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup, 100);
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickCloseButton");
			Steps(30);
			Assert.True(Player.GetInstance().GetHeroInfo().IsTired());
			Assert.True(pFindMatch.IsOpen());

			// Offered again and confirmed: paid, rested, and the battle starts with no other tap.
			Tap(pFindMatch, "OnClickFindMatch");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup, 100);
			Field<UIButton>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_btnConfirm").InvokeAction();
			WaitBattleScene();
			Assert.False(Player.GetInstance().GetHeroInfo().IsTired());
			Assert.InRange(Player.GetInstance().GetData().GetCash(), iCash - iPrice - 1, iCash - iPrice);
		}

		[Fact]
		public void DropsOnTheBaseAreRefusedTroopsNotOwnedHaveNoButtonAndARetreatWithoutDamageLoses()
		{
			BootNewPlayer();
			BootNewPlayer();
			int iThorium = Player.GetInstance().GetData().GetThorium();

			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			Assert.Null(pHud.GetBattleTroopSelectionHelper().GetItemData(EnemyType.ENEMY_BEETLE));
			// Each kind the train popup offers has its pool in the battle, so a drop of it is placed.
			Assert.All(DorvenexUtility.GetEnemyTypesList(), eType => Assert.NotNull(PoolManager.GetInstance().GetPool<SpawnPool>(eType + "Pool")));

			// A tap on an extractor's or the main hall's tiles shows where drops may go and drops nothing.
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			foreach (BUILDING_TYPE eType in new[] { BUILDING_TYPE.ExtractorThorium, BUILDING_TYPE.MainHall })
				TapGround(BuildingsInfoManager.GetInstance().GetFirstBuilding(eType).transform.position);
			Assert.Null(GameWorld.GetInstance().GetMainHero());
			Assert.True(GridManager.GetInstance().m_isShowingDropArea);
			Assert.Equal(BattleHudController.BattleHudState.ConfirmAttack, pHud.m_eHudState);

			TapGround(new Vector3(-100f, 0f, 100f));
			Assert.NotNull(GameWorld.GetInstance().GetMainHero());

			// Retreat at once, and confirm.
			Retreat(pHud);
			Assert.IsType<DefeatPopup>(UIPopupManager.GetInstance().GetCurrentPopup());
			Assert.False(BattleInspector.GetInstance().IsAttackerWin());
			Assert.Equal(6, AliveBuildings());

			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickContinue");
			WaitBase();
			Assert.Equal(iThorium, Player.GetInstance().GetData().GetThorium());
		}

		[Fact]
		public void TheFirstMissionsTrapAndTowerHitTheHeroAndATreasureMedalUnlocksTheNextMission()
		{
			BootNewPlayer();
			FindMatchPopup pPopup = OpenMissions();
			Assert.Equal(0, pPopup.GetSelectedMission().GetData().GetLevel());
			Assert.Equal(MissionInfo.STATE.Todo, pPopup.GetSelectedMission().GetData().GetState());

			Tap(pPopup, "OnClickMissionGo");
			WaitBattleScene();
			Assert.True(GameModeChanger.IsSinglePlayer());
			BaseBuilding pTrap = GameWorld.GetUnitsManager().GetBuildings().Single(b => b is TrapMine);
			BaseBuilding pTower = GameWorld.GetUnitsManager().GetBuildings().Single(b => b is BaseTower);

			// The first mission's tutorial talks, then asks for the hero on the way in from the west.
			RunUntil(() => UIPopupManager.GetPopup<TutorialPopup>(true) != null, 300);
			TapDialogues();
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-50f, 0f, 0f));
			BaseHero pHero = GameWorld.GetInstance().GetMainHero();
			float fFullHealth = pHero.GetHealth();

			// The mine on the way goes off under the hero; the tower shoots it.
			RunUntil(() => !pTrap.IsAlive(), 900);
			Assert.True(pHero.GetHealth() <= fFullHealth - 100f, "the mine's blast");
			float fAfterMine = pHero.GetHealth();
			RunUntil(() => { if (Time.frameCount % 30 == 0) TapDialogues(); return pHero.GetHealth() < fAfterMine; }, 1800);
			Assert.NotEqual(MEDAL.None, BattleInspector.GetInstance().GetMedalAchieved());

			// Retreat with the treasure hit: the mission is won with its medal.
			Retreat(pHud);
			WinBattlePopup pWon = Assert.IsType<WinBattlePopup>(UIPopupManager.GetInstance().GetCurrentPopup());
			for (int i = 0; i < 300; i++)
			{
				EnginePlayer.Step();
				if (i % 30 == 0)
					TapDialogues();
			}
			Tap(pWon, "OnClickContinue");
			WaitBase();
			DismissPopups();

			// The server keeps the medal: the list now has the first mission done, the next to do.
			pPopup = OpenMissions();
			Assert.Equal(1, pPopup.GetSelectedMission().GetData().GetLevel());
			Assert.Equal(MissionInfo.STATE.Todo, pPopup.GetSelectedMission().GetData().GetState());
		}

		[Fact]
		public void AMissionHasNoPreBattleCountdownSoItWaitsForTheFirstDrop()
		{
			BootNewPlayer();
			FindMatchPopup pPopup = OpenMissions();
			Tap(pPopup, "OnClickMissionGo");
			WaitBattleScene();

			// Past the 60 seconds of a find match's countdown, nothing dropped: the mission stays.
			for (int i = 0; i < 70 * 30; i++)
			{
				EnginePlayer.Step();
				if (i % 30 == 0)
					TapDialogues();
			}
			Assert.Equal("PrototypeScene", Application.loadedLevelName);
			Assert.False(GameModeChanger.GetInstance().IsLoadingLevel());
			Assert.Equal(BattleHudController.BattleHudState.ConfirmAttack, GameWorld.GetInstance().GetCombatHud().m_eHudState);
		}

		[Fact]
		public void MosquitoesShotsAndFireBeetlesFlamesTakeTheEnemyBaseDown()
		{
			BootNewPlayer();
			BootNewPlayer();
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_MOSQUITO, 0, 4);
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_FIRE_BEETLE, 0, 4);

			// Three of each ranged kind west of the base, no hero.
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			foreach (EnemyType eTroop in new[] { EnemyType.ENEMY_MOSQUITO, EnemyType.ENEMY_FIRE_BEETLE })
			{
				pHud.GetBattleTroopSelectionHelper().GetItemData(eTroop).OnClickTroop();
				for (int i = 0; i < 3; i++)
					TapGround(new Vector3(-50f + 5f * i, 0f, 60f));
			}

			// Both kinds hit buildings, until buildings fell and the damage brings a medal; a burning
			// beetle's flame is out, at the beetle.
			System.Collections.Generic.HashSet<EnemyType> vHitters = new System.Collections.Generic.HashSet<EnemyType>();
			bool bFlame = false;
			RunUntil(() =>
			{
				foreach (BaseBuilding pBuilding in GameWorld.GetUnitsManager().GetBuildings())
					if (Field<BaseUnity>(pBuilding, "m_pLastDamageCauser") is BaseEnemy pHitter)
						vHitters.Add(pHitter.m_EnemyType);
				foreach (BaseUnity pUnit in GameWorld.GetUnitsManager().GetEnemies())
					bFlame |= pUnit is BaseEnemy pBeetle && pBeetle.FsmAction is FSM_BurnEnemiesAction pBurn && Field<ParticlePoolObject>(pBurn, "m_flameGO") is ParticlePoolObject pFlame && pFlame.gameObject.activeSelf && Vector3.Distance(pFlame.transform.position, pBeetle.transform.position) < 1f;
				return vHitters.Count == 2 && BattleInspector.GetInstance().GetMedalAchieved() != MEDAL.None;
			}, 6000);
			Assert.True(AliveBuildings() < 6);
			Assert.True(bFlame);
		}

		[Fact]
		public void TwoBeetlesDroppedApartEachStrikeTheirOwnBuilding()
		{
			BootNewPlayer();
			BootNewPlayer();
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_BEETLE, 0, 2);
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();

			// One beetle west of the thorium extractor, one east of the bots' camp: each strikes the
			// building it went for, not the other's.
			GameWorld.GetInstance().GetCombatHud().GetBattleTroopSelectionHelper().GetItemData(EnemyType.ENEMY_BEETLE).OnClickTroop();
			TapGround(new Vector3(-45f, 0f, 5f));
			TapGround(new Vector3(65f, 0f, 30f));
			BaseUnity[] vBeetles = GameWorld.GetUnitsManager().GetEnemies().ToArray();
			Assert.Equal(2, vBeetles.Length);
			RunUntil(() => vBeetles.All(b => b.GetTarget() is BaseBuilding pTarget && Field<BaseUnity>(pTarget, "m_pLastDamageCauser") == b), 900);
			Assert.NotSame(vBeetles[0].GetTarget(), vBeetles[1].GetTarget());
		}

		/// <summary>The buildings that fell, by type and place.</summary>
		static string[] Ruins()
		{
			return GameWorld.GetUnitsManager().GetBuildings().Where(b => !b.IsAlive()).Select(b => b.GetBuildingType() + "@" + b.transform.position).OrderBy(s => s).ToArray();
		}

		[Fact]
		public void TheDefenderWatchesTheAttacksReplayToItsSummaryWithTheBattlesRuinsAndOutcome()
		{
			int iDefender = BootNewPlayer();
			string sDefenderDevice = EnginePlayer.PersistentDataPath;
			BootNewPlayer();
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_BEETLE, 0, 5);

			// The hero and three beetles west of the base; once two buildings fell, the retreat.
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-60f, 0f, 60f));
			pHud.GetBattleTroopSelectionHelper().GetItemData(EnemyType.ENEMY_BEETLE).OnClickTroop();
			for (int i = 0; i < 3; i++)
				TapGround(new Vector3(-50f + 5f * i, 0f, 60f));
			RunUntil(() => AliveBuildings() <= 4, 3000);
			Retreat(pHud);
			string[] vRuins = Ruins();
			float fDamage = BattleInspector.GetInstance().GetDamagePercentage();
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickContinue");
			WaitBase();

			// The defender, back on its device, finds the attack in its reports and watches it.
			BootDevice(sDefenderDevice);
			Assert.Equal(iDefender, Player.GetInstance().GetData().GetId());
			DismissPopups();
			UIScrollList pList = OpenAttackReports();
			RunUntilReal(() => pList.Count > 0 && pList.GetItem(0) is ReportAttackItem);
			TapDialogues();
			Tap(pList.GetItem(0), "OnClickWatchReplay");
			RunUntilReal(() => GameModeChanger.IsReplay() && Application.loadedLevelName == "PrototypeScene" && !GameModeChanger.GetInstance().IsLoadingLevel(), 30);
			// The hero comes where it was dropped.
			RunUntil(() => TroopsManager.GetInstance().GetHero() != null, 900);
			Assert.Equal(-60f, TroopsManager.GetInstance().GetHero().transform.position.x, 0);
			ReplaySummaryPopup pSummary = null;
			RunUntil(() => (pSummary = UIPopupManager.GetPopup<ReplaySummaryPopup>(true)) != null && pSummary.IsOpen(), 9000);
			Assert.Equal(vRuins, Ruins());
			// The summary's attacker shows the battle's damage.
			EnginePlayer.Step();
			EnemyDamageItemData pDamage = Field<EnemyDamageItemData>(Field<ReplayEnemyInfoController>(pSummary, "m_pEnemyInfo"), "m_pEnemyBaseDmg");
			Assert.Equal(fDamage.ToString("0%"), Field<SpriteText>(pDamage, "m_lblDmg").Text);
			Tap(pSummary, "OnClickBackToBase");
			WaitBase();
		}

		[Fact]
		public void AMedalClearedForTheNextReplayShowsAgainWhenItIsEarnedAgain()
		{
			EnemyDamageItemData pDamage = new GameObject("EnemyDamage").AddComponent<EnemyDamageItemData>();
			EnginePlayer.FillPlaceholderFields(pDamage, 2);
			// A replay clears the medals, its attack earns gold; the next replay does the same.
			pDamage.SetMedal(EnemyDamageItemData.EnemyDamageLevel.None);
			pDamage.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Gold);
			pDamage.SetMedal(EnemyDamageItemData.EnemyDamageLevel.None);
			Assert.False(Field<UISimpleSprite>(pDamage, "m_spriteGoldMedal").gameObject.activeSelf);
			pDamage.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Gold);
			Assert.True(Field<UISimpleSprite>(pDamage, "m_spriteGoldMedal").gameObject.activeSelf);
		}

		[Fact]
		public void TheMainHallsQueenStrikesAnAttackerAtHand()
		{
			BootNewPlayer();
			BootNewPlayer();
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			BaseBuilding pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
			AntHillQueen pQueen = ((StoreBuilding)pMainHall).GetQueen();
			Assert.NotNull(pQueen);

			// The hero 20 units north-east of the hall, at her hand's reach: she strikes it (the
			// hall's damage).
			GameWorld.GetInstance().GetCombatHud().GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(pMainHall.transform.position + new Vector3(14f, 0f, 14f));
			BaseHero pHero = GameWorld.GetInstance().GetMainHero();
			float fHealth = pHero.GetHealth();
			RunUntil(() => Field<BaseUnity>(pHero, "m_pLastDamageCauser") == pMainHall && pHero.GetHealth() < fHealth, 300);
			Assert.Same(pHero, pQueen.GetTarget());
		}
			/// <summary>Closes the popups a base load shows (as DismissPopups) until one of type T opens; it.</summary>
		static T DismissPopupsUntil<T>() where T : UIPopup
		{
			T pFound = null;
			RunUntilReal(() =>
			{
				UIPopup pOpen = UIPopupManager.GetInstance().GetCurrentPopup();
				if (pOpen is T || UIManager.instance.IsInputLocked())
					return (pFound = pOpen as T) != null && !UIManager.instance.IsInputLocked();
				if (pOpen != null)
					Tap(pOpen, pOpen is GenericPopup ? "OnClickConfirm" : "OnClickCloseButton");
				return false;
			});
			return pFound;
		}

		[Fact]
		public void ABossEventsFindMatchMeetsItsBossWhoseBattleRanksOnTheEventLeaderboardAndPaysItsRewardOnce()
		{
			Scenes.ServerList = new string[] { TestServer.Start(m_sData, "--event=BOSS") };
			int iMe = BootNewPlayer();
			Assert.Equal(GameEventsManager.EVENT_TYPE.BOSS, GameEventsManager.GetInstance().GetCurrentEventType());

			// Find match meets the boss: its mission's base.
			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			Assert.True(GameModeChanger.IsBossEvent());
			Assert.Equal(3, Player.GetInstance().GetMissionInfo().GetLevel());

			// The hero takes some of it, then retreats.
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-60f, 0f, 60f));
			RunUntil(() => AliveBuildings() < 4, 3000);
			Retreat(pHud);
			int iPoints = BattleInspector.GetInstance().GetEarnedEventBonus();
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickContinue");
			WaitBase();
			DismissPopups();

			// The events button opens the event's leaderboard: the player first, with the points his
			// battle's summary showed, and the first rank's reward.
			UIScrollList pRows = OpenEventLeaderboard();
			RunUntilReal(() => pRows.Count > 0);
			ScoreEventTopPlayerItem pRow = (ScoreEventTopPlayerItem)pRows.GetItem(0);
			Assert.Equal(iMe, pRow.PlayerID);
			Assert.Equal(1, pRow.Rank);
			Assert.True(iPoints > 0);
			Assert.Equal(iPoints, pRow.EventPoints);
			Assert.Equal(100, pRow.Rewards);

			// Once the event is over, the player's next start shows his reward; its OK collects it,
			// once.
			BootAfterTheEvent();
			EventRewardPopup pReward = DismissPopupsUntil<EventRewardPopup>();
			int iCash = Player.GetInstance().GetData().GetCash();
			Tap(pReward, "OnClickOk");
			RunUntilReal(() => Player.GetInstance().GetData().GetCash() == iCash + 100);
			Assert.Equal(0, (int)new OtherPlayer(iMe).Send("collectEventReward", "event_id", "3")["passed"]);
		}
			[Fact]
		public void ADoubleExperienceEventDoublesTheExperienceTheHeroGainsInBattle()
		{
			Scenes.ServerList = new string[] { TestServer.Start(m_sData, "--event=DOUBLE_XP") };
			BootNewPlayer();
			BootNewPlayer();
			HeroInfo pHero = Player.GetInstance().GetHeroInfo();
			int iExperience = pHero.GetExperience();

			Tap(OpenFindMatch(), "OnClickFindMatch");
			WaitBattleScene();
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			TapGround(new Vector3(-60f, 0f, 60f));
			RunUntil(() => AliveBuildings() < 6, 3000);
			Retreat(pHud);
			int iBattleExperience = Field<BattleInspector.StolenResource>(BattleInspector.GetInstance(), "m_stStolenResource").GetExperience();
			Assert.True(iBattleExperience > 0);
			Assert.Equal(iExperience + 2 * iBattleExperience, pHero.GetExperience());
		}

		/// <summary>
		/// A thorium coin that the spawn helper drops for the other team where the player's hero
		/// stands goes to the hero and pays the player its thorium.
		/// </summary>
		[Fact]
		public void ACoinDroppedWhereTheHeroStandsPaysThePlayerItsThorium()
		{
			BootNewPlayer();
			BootNewPlayer();
			// The coin's prefab carries its script, which the blank placeholder lacks.
			((GameObject)Resources.Load("Prefabs/Props/ThoriumCoin")).AddComponent<CoinBehaviour>();
			BaseHero pHero = DropHero();
			// The battle's first save is back: the server's player save it brings does not undo the coin's pay.
			RunUntil(() => BattleInspector.GetInstance().GetBattleLog().GetId() != 0, 300);
			int iThorium = Player.GetInstance().GetData().GetThorium();

			CoinBehaviour.SpawnCoin(TeamType.TEAM_2, pHero.GetPosition());
			RunUntil(() => Player.GetInstance().GetData().GetThorium() > iThorium, 60);
			Assert.InRange(Player.GetInstance().GetData().GetThorium() - iThorium, 5, 14);
		}
	}
}

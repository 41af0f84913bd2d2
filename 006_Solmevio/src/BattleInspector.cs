/*
 * Tracks one attack from base load to the final server save. OnPlayerBaseLoaded picks a
 * BaseBattleCalculator for the game mode and snapshots every building's HP. UpdateBattle
 * re-snapshots and recomputes damage, medal and stolen resources, and FinishBattle runs the
 * FinalizeBattle coroutine, which awards hero experience, stops the recording and sends the
 * mission or PvP results. Save and SaveBattle push the battle log and stolen-resource deltas to
 * the server; OnCompleteSave either retries behind a paused loading screen or, once the battle is
 * finished, starts post-processing and replay upload. All state lives in one lazily created
 * singleton, and calls must run in load, start, update, finish order.
 */
using System;
using System.Collections;
using System.Reflection;
using Dorvenex.ServerCommands;
using SmartFoxClientAPI.Data;
using SmartFoxClientAPI.Requests;
using UnityEngine;

public class BattleInspector
{
	/// <summary>
	/// Floor for the attacker's trophies after a battle. GetThrophyAmount changes the result so the
	/// total lands on it: start 25 with a loss of 10 gives -5, and start 5 with a win of 3 gives
	/// +15.
	/// </summary>
	public int m_iMinPlayerTrophies = 20;

	/// <summary>
	/// Singleton backing field, created by GetInstance and dropped by ClearInstance.
	/// </summary>
	private static BattleInspector m_instance;

	/// <summary>
	/// Buildings captured at base load; UpdateBattle and FinalizeBattle re-read HP from these same
	/// objects, so the start and end snapshots line up index by index.
	/// </summary>
	protected BaseBuilding[] m_vCacheBuildings;

	protected BaseBattleCalculator m_pCalculator;

	/// <summary>
	/// HP snapshot taken at base load. CalculateResults compares it with m_vInfoEnd position by
	/// position and computes nothing if the lengths or building IDs differ.
	/// </summary>
	protected BattleInspector.BuildingInfo[] m_vInfoStart;

	protected BattleInspector.BuildingInfo[] m_vInfoEnd;

	/// <summary>
	/// Start time on the server clock; Clear resets it to tick 0.
	/// </summary>
	protected DateTime m_dBattleStartedTime;

	/// <summary>
	/// Time.time at StartBattle; -1 means not started, which is what IsBattleStarted tests.
	/// </summary>
	protected float m_fBattleStartedTime;

	/// <summary>
	/// Time.time at FinishBattle; -1 until then, so GetBattleDuration falls back to the current
	/// time.
	/// </summary>
	protected float m_fBattleEndedTime;

	/// <summary>
	/// Nullable so the trophy methods can return 0 when SetPlayers was never called. A player ID of
	/// -991 selects BattleCalculatorPvpFake and a tutorial completion.
	/// </summary>
	protected BattleInspector.BaseOwnerInfo? m_pDefenderInfo;

	protected BattleInspector.BaseOwnerInfo? m_pAttackerInfo;

	/// <summary>
	/// Only the value 1 counts as a war battle (see IsWarBattle).
	/// </summary>
	protected int m_iWarBattle;

	/// <summary>
	/// Created lazily by UpdateBattleLog. Its ID doubles as save state: -1 becomes 0 before
	/// sending, 0 blocks further saves until the reply, a failed first save sets it back to -1, and
	/// a successful one replaces 0 with the server ID.
	/// </summary>
	protected BattleLog m_pBattleLog;

	/// <summary>
	/// Set once by FinishBattle; it blocks a second finish and stops UpdateBattle from
	/// recalculating.
	/// </summary>
	protected bool m_bBattleFinished;

	/// <summary>
	/// Ensures ProcessPostAttackLogUpdate is sent only once per battle.
	/// </summary>
	protected bool m_bPostProcessSent;

	/// <summary>
	/// Allows exactly one extra save when the server's trophy count has not moved yet.
	/// </summary>
	protected bool m_bResentSave;

	/// <summary>
	/// Fraction from 0 to 1, not a percentage, as produced by CalculateDamagePercentage.
	/// </summary>
	protected float m_fDamagedPercentage;

	protected BattleInspector.StolenResource m_stStolenResource;

	protected MEDAL m_eMedalAchieved;

	/// <summary>
	/// Trophies at StartBattle; used for the trophy floor and for the resend check in
	/// OnCompleteSave.
	/// </summary>
	protected int m_playerTrophiesOnStart;

	/// <summary>
	/// Totals the server has already confirmed. SaveBattle sends only the difference: total 500
	/// with 300 confirmed sends 200.
	/// </summary>
	protected EncodedInt m_iSentStolenNano;

	protected EncodedInt m_iSentStolenThorium;

	protected EncodedInt m_iSentSugar;

	/// <summary>
	/// Totals captured when a save is sent; they become the confirmed totals only on a successful
	/// reply, so a failed save resends the whole delta.
	/// </summary>
	protected EncodedInt m_iTempStolenNano;

	protected EncodedInt m_iTempStolenThorium;

	protected EncodedInt m_iTempSugar;

	/// <summary>
	/// Defender main hall found at load; BattleFinished reports whether it died.
	/// </summary>
	protected BaseBuilding m_pDefenderQueen;

	/// <summary>
	/// HP multiplier for the main hall, towers and defensor factory. It defaults to 1 and is
	/// replaced from server defs on load.
	/// </summary>
	protected float m_fTowerHp = 1f;

	/// <summary>
	/// True when no attack-log save is in flight. SaveBattle clears it before sending and
	/// OnCompleteSave sets it again, so overlapping saves are skipped.
	/// </summary>
	protected bool m_bUpdateBattleRead = true;

	/// <summary>
	/// Optional server-provided pair: index 0 is the maximum win, and index 1 is negated to give
	/// the maximum loss.
	/// </summary>
	protected int[] m_vMaxMinSugar;

	/// <summary>
	/// Persisted in PlayerPrefs and -1 when never set; FinalizeBattle writes the mission level
	/// after a single-player or boss win.
	/// </summary>
	public static int LastCompletedSP
	{
		get
		{
			return PlayerPrefs.GetInt("TutorialData.LastSinglePlayerComplete", -1);
		}
		set
		{
			PlayerPrefs.SetInt("TutorialData.LastSinglePlayerComplete", value);
		}
	}

	public static BattleInspector GetInstance()
	{
		if (!BattleInspector.HasInstance())
		{
			BattleInspector.m_instance = new BattleInspector();
		}
		return BattleInspector.m_instance;
	}

	/// <summary>
	/// Clears the old instance's battle state before dropping it, so the next GetInstance starts
	/// fresh.
	/// </summary>
	public static void ClearInstance()
	{
		if (BattleInspector.m_instance != null)
		{
			BattleInspector.m_instance.Clear();
		}
		BattleInspector.m_instance = null;
	}

	public static bool HasInstance()
	{
		return BattleInspector.m_instance != null;
	}

	/// <summary>
	/// Runs once the defender base is in the scene. It clears the previous battle, caches the
	/// buildings, chooses the calculator, snapshots start HP, and fills the HUD and analytics. For
	/// PvP, SetPlayers must run first, because the war and fake branches read m_iWarBattle and
	/// m_pDefenderInfo.
	/// </summary>
	public void OnPlayerBaseLoaded()
	{
		// Clear leaves the calculator, player infos, war flag, sugar pair and tower factor alone;
		// only battle results and snapshots are reset.
		this.Clear();
		BaseBuilding[] buildingsArray = GameWorld.GetUnitsManager().GetBuildingsArray();
		this.m_vCacheBuildings = buildingsArray;
		if (GameModeChanger.IsSinglePlayer())
		{
			MissionInfo missionInfo = Player.GetInstance().GetMissionInfo();
			// Defaults to BalanceTest when there is no mission info. The switch has no case for
			// it, so it takes the error path and gets a PvP calculator.
			MISSION mission = MISSION.BalanceTest;
			if (missionInfo != null)
			{
				mission = missionInfo.GetMissionType();
			}
			BaseMissionCalculator baseMissionCalculator = null;
			switch (mission)
			{
			case MISSION.TreasureHunt:
				baseMissionCalculator = new BattleCalculatorTreasureHunt();
				break;
			case MISSION.TotalDestruction:
				baseMissionCalculator = new BattleCalculatorTotalDestruction();
				break;
			case MISSION.BossEvent:
				baseMissionCalculator = new BattleCalculatorBossEvent();
				break;
			}
			if (baseMissionCalculator != null)
			{
				baseMissionCalculator.SetMissionInfo(missionInfo);
				this.m_pCalculator = baseMissionCalculator;
			}
			else
			{
				Debug.LogError("Mission not implemented!");
				this.m_pCalculator = new BattleCalculatorPvp();
			}
		}
		else if (GameModeChanger.IsFighting())
		{
			if (this.IsWarBattle())
			{
				this.m_pCalculator = new BattleCalculatorPvpWar();
			}
			else if (this.m_pDefenderInfo.HasValue && this.m_pDefenderInfo.Value.GetPlayerID() == -991)
			{
				this.m_pCalculator = new BattleCalculatorPvpFake();
				PanelControllerBase.GetPanel<BattleHudController>().SetSugarResults();
			}
			else
			{
				this.m_pCalculator = new BattleCalculatorPvp();
			}
			// Records the calculator's full type name so a replay can rebuild the same class by
			// reflection below.
			ReplaySystem.Instance.ReplayRecorder.RecordBattleCalculatorType(Assembly.GetExecutingAssembly().FullName, this.m_pCalculator.GetType().FullName);
		}
		// In replay, the recorded calculator replaces whatever was chosen above.
		if (GameModeChanger.IsReplay())
		{
			ReplayRecording recordingData = ReplaySystem.Instance.ReplayPlayer.GetRecordingData();
			// CreateInstance looks the type up by the recorded name in this assembly.
			this.m_pCalculator = (BaseBattleCalculator)Assembly.GetExecutingAssembly().CreateInstance(recordingData.m_sBattleCalculatorTypeName);
			this.m_pCalculator.Init(this, buildingsArray);
		}
		else
		{
			// The maximum stealable amounts are recorded only after Init, for live battles only.
			this.m_pCalculator.Init(this, buildingsArray);
			ReplaySystem.Instance.ReplayRecorder.RecordMaxStealableNano(this.m_pCalculator.GetMaxStealableNano());
			ReplaySystem.Instance.ReplayRecorder.RecordMaxStealableThorium(this.m_pCalculator.GetMaxStealableThorium());
		}
		this.m_pDefenderQueen = this.GetDefenderMainHall();
		if (WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			// Must be set before GenerateBuildingInfo below, because each snapshot scales tower HP
			// by this factor.
			this.m_fTowerHp = WebServiceHandler.GetInstance().m_ServerDefs.GetHpFactorTower();
		}
		this.m_vInfoStart = this.GenerateBuildingInfo(buildingsArray);
		BattleHudController panel = PanelControllerBase.GetPanel<BattleHudController>();
		// HUD setup is skipped during replay playback.
		if (panel != null && !ReplaySystem.Instance.IsPlaying)
		{
			panel.InitTroopsHud();
			panel.UpdateTroopsInfo();
			panel.UpdateEnemyInfo();
			panel.SetSugarResults();
		}
		this.BattleSearched();
	}

	/// <summary>
	/// Idempotent: once the start time is no longer -1, later calls return at once. It records the
	/// start trophies and times, saves, and sets the hero used in battle.
	/// </summary>
	public void StartBattle()
	{
		if (this.IsBattleStarted())
		{
			return;
		}
		this.m_playerTrophiesOnStart = Player.GetInstance().GetData().GetTrophies();
		this.m_fBattleStartedTime = this.GetCurrentTime();
		this.m_dBattleStartedTime = new DateTime(DorvenexUtility.GetServerTime());
		this.m_bUpdateBattleRead = true;
		// Runs after the start time is set because Save does nothing until IsBattleStarted is
		// true.
		BattleInspector.Save();
		this.BattleStarted();
		// Battle hero info is reset, then set from the player's hero, and in replay overridden by
		// the recording's spawn hero.
		Player.GetInstance().SetHeroInfoBattle(null);
		if (Player.GetInstance() != null)
		{
			HeroInfo heroInfo = Player.GetInstance().GetHeroInfo();
			if (heroInfo != null)
			{
				Player.GetInstance().SetHeroInfoBattle(heroInfo);
			}
			if (ReplaySystem.Instance.IsPlaying && ReplaySystem.Instance.ReplayPlayer.GetCurrentRecording() != null)
			{
				Player.GetInstance().SetHeroInfoBattle(ReplaySystem.Instance.ReplayPlayer.GetCurrentRecording().m_pSpawnHeroInfo);
			}
		}
		// Menu section passed to OnBattleStart, by priority: war, then revenge, then single
		// player, else None.
		FindMatchPopup.MENU_SECTION menu_SECTION = FindMatchPopup.MENU_SECTION.None;
		if (this.IsWarBattle())
		{
			menu_SECTION = FindMatchPopup.MENU_SECTION.WarList;
		}
		else if (GameModeChanger.IsRevenge())
		{
			menu_SECTION = FindMatchPopup.MENU_SECTION.EnemyList;
		}
		else if (GameModeChanger.IsSinglePlayer())
		{
			menu_SECTION = FindMatchPopup.MENU_SECTION.SinglePlayer;
		}
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBattleStart, new object[]
		{
			menu_SECTION
		});
	}

	/// <summary>
	/// Refreshes the end snapshot and recomputes damage, medal and stolen resources without
	/// applying them. It does nothing before base load or after FinishBattle.
	/// </summary>
	public void UpdateBattle()
	{
		if (this.m_vCacheBuildings == null)
		{
			return;
		}
		if (this.IsAlreadyBattleFinished())
		{
			return;
		}
		this.m_vInfoEnd = this.GenerateBuildingInfo(this.m_vCacheBuildings);
		this.CalculateResults();
		this.CalculateStolenResource(false);
	}

	/// <summary>
	/// Runs once per battle. It stamps the end time, counts the battle and starts FinalizeBattle on
	/// the scheduler.
	/// </summary>
	public void FinishBattle()
	{
		if (this.m_bBattleFinished)
		{
			return;
		}
		this.m_bBattleFinished = true;
		this.m_fBattleEndedTime = this.GetCurrentTime();
		Player.GetInstance().GetData().AddBattleAmount(1);
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPreReplayRecording, new object[0]);
		Scheduler.Execute(this.FinalizeBattle());
	}

	/// <summary>
	/// Coroutine that waits for the remaining units to be converted, computes the final applied
	/// results, updates hero experience, saves, and sends mode-specific results before clearing the
	/// fighting units.
	/// </summary>
	public IEnumerator FinalizeBattle()
	{
		bool bKilledAll = false;
		if (!GameModeChanger.IsReplay() && UIManager.HasInstance())
		{
			LoadingUtility.InitSprite("BattleInspector", UIManager.instance.transform, new Vector3?(new Vector3(0f, 0f, 402f)));
			LoadingUtility.SetVisible("BattleInspector", true, true);
		}
		// The callback flips bKilledAll; the loop below yields one frame at a time until it does.
		TroopsManager.GetInstance().ConvertUnitsInOil(delegate
		{
			bKilledAll = true;
		});
		while (!bKilledAll)
		{
			yield return null;
		}
		this.m_vInfoEnd = this.GenerateBuildingInfo(this.m_vCacheBuildings);
		this.CalculateResults();
		// Passing true applies the stolen resources, unlike the preview in UpdateBattle.
		this.CalculateStolenResource(true);
		if (!GameModeChanger.IsReplay())
		{
			int experience = this.m_stStolenResource.GetExperience();
			HeroInfo heroInfo = Player.GetInstance().GetHeroInfo();
			if (heroInfo != null)
			{
				if (!heroInfo.IsTired())
				{
					// Experience is scaled and rounded: 100 with a factor of 1.2 gives 120.
					int amount = Mathf.RoundToInt((float)experience * DorvenexUtility.GetTotalExpFactor());
					heroInfo.AddExperience(amount);
					// The level comes from the new experience total; the level-up event carries
					// the old and new level before SetLevel changes it.
					int levelForExp = ExperienceSystem.GetLevelForExp(heroInfo.GetHeroType(), heroInfo.GetExperience(), 0);
					if (levelForExp > heroInfo.GetLevel())
					{
						RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroLevelUp, new object[]
						{
							heroInfo.GetHeroType(),
							heroInfo.GetLevel(),
							levelForExp
						});
						heroInfo.SetLevel(levelForExp);
					}
					this.CheckHeroStamina(heroInfo);
				}
				else if (DorvenexUtility.UsesHeroStamina())
				{
					this.m_stStolenResource.SetExperience(0);
				}
			}
		}
		else
		{
			Player.GetInstance().SetHeroInfoBattle(null);
		}
		// Stopping the recording first sets m_pCurrentRecording, so the following Save writes the
		// replay directory and, with m_bBattleFinished set, the trophies.
		this.HandleRecording();
		BattleInspector.Save();
		Scheduler.CancelManagedCommand("BattleInspector.AutoSave");
		if (GameModeChanger.IsSinglePlayer() || GameModeChanger.IsBossEvent())
		{
			MissionInfo missionInfo = Player.GetInstance().GetMissionInfo();
			// An attempt is counted whether or not the attacker won.
			missionInfo.AddAttempt(1);
			bool bProgressSent = false;
			if (this.IsAttackerWin())
			{
				int level = missionInfo.GetLevel();
				MEDAL currentMedal = missionInfo.GetMedal();
				MEDAL medalAchieved = this.GetMedalAchieved();
				// Progress with medals is sent only when UpdateProgress reports a change in single
				// player.
				bool bProgressChanged = Player.GetInstance().GetMissionData().UpdateProgress(level, medalAchieved);
				if (bProgressChanged && GameModeChanger.IsSinglePlayer())
				{
					bProgressSent = true;
					string missionsJson = string.Empty;
					WebServiceHandler.GetInstance().SaveSPProgress(missionsJson, (int)currentMedal, (int)medalAchieved, level, null);
				}
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnMissionComplete, new object[]
				{
					level,
					currentMedal,
					medalAchieved
				});
				BattleInspector.LastCompletedSP = level;
			}
			// Otherwise single player still sends one progress call, with -1 for medals and level.
			if (!bProgressSent && GameModeChanger.IsSinglePlayer())
			{
				string missionsJson = string.Empty;
				WebServiceHandler.GetInstance().SaveSPProgress(missionsJson, -1, -1, -1, null);
			}
			WebServiceHandler.GetInstance().SyncServer(-1, null);
		}
		else if (this.m_pDefenderInfo.HasValue && this.m_pDefenderInfo.Value.GetPlayerID() == -991)
		{
			DorvenexGameSaver.SetTutorialCompleted(TUTORIAL_TYPE.PrepareBattle, true);
		}
		// Boss events recalculate the medal and post the damage fraction and medal as the event
		// score, but only while the current event type is BOSS.
		if (GameModeChanger.IsBossEvent())
		{
			if (Player.GetInstance().GetMissionInfo() != null)
			{
				this.CalculateStars();
				MissionInfo missionInfo = Player.GetInstance().GetMissionInfo();
				int level = missionInfo.GetLevel();
				MEDAL medal = this.m_eMedalAchieved;
				if (SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() == GameEventsManager.EVENT_TYPE.BOSS)
				{
					int event_id = SingletonClass<GameEventsManager>.GetInstance().GetEventId();
					ArmyData usedArmy = TroopsManager.GetInstance().GetUsedArmy();
					WebServiceHandler.GetInstance().UpdatePlayerEventScore(GameEventsManager.EVENT_TYPE.BOSS, event_id, this.m_fDamagedPercentage, (int)medal, level, usedArmy.ToJson(), null);
				}
			}
			else
			{
				Debug.LogError("Error while trying to save the boss event data");
			}
			this.BattleFinished();
			EventsHelper.OnBossEventFinish(this.IsAttackerWin());
			if (RenrenorDirect.Everyplay != null)
			{
				ArmyData usedArmy = TroopsManager.GetInstance().GetUsedArmy();
				MEDAL medalAchieved = this.GetMedalAchieved();
				RenrenorDirect.Everyplay.SetMetadata("Medal", medalAchieved.ToString());
				RenrenorDirect.Everyplay.SetMetadata("Total Unities", usedArmy.GetAmountByType(EnemyType.ENEMY_BEETLE) + usedArmy.GetAmountByType(EnemyType.ENEMY_MOSQUITO) + usedArmy.GetAmountByType(EnemyType.ENEMY_SPIDER) + usedArmy.GetAmountByType(EnemyType.ENEMY_TICK));
				RenrenorDirect.Everyplay.SetMetadata("Hero", EventsHelper.GetHeroName(HeroType.NOT_DEFINED));
				RenrenorDirect.Everyplay.SetMetadata("Stolen Thorium", BattleInspector.GetInstance().GetStolenThoriumTotal());
				RenrenorDirect.Everyplay.SetMetadata("Stolen Nano", BattleInspector.GetInstance().GetStolenNanoTotal());
				RenrenorDirect.Everyplay.SetMetadata("Won Throphy", BattleInspector.GetInstance().GetThrophyAmount());
				RenrenorDirect.Everyplay.SetMetadata("Event Bonus", this.m_stStolenResource.GetEventBonus());
				RenrenorDirect.Everyplay.StopRecordingInTime(0.6f);
				RenrenorDirect.Everyplay.EnableTestGuis();
			}
		}
		else if (!GameModeChanger.IsSinglePlayer())
		{
			EventsHelper.OnFinishBattle();
			this.BattleFinished();
		}
		else
		{
			if (RenrenorDirect.Everyplay != null)
			{
				ArmyData usedArmy = TroopsManager.GetInstance().GetUsedArmy();
				MEDAL medalAchieved = this.GetMedalAchieved();
				RenrenorDirect.Everyplay.SetMetadata("Single player Level", Player.GetInstance().GetMissionInfo().GetLevel() + 1);
				RenrenorDirect.Everyplay.SetMetadata("Medal", medalAchieved.ToString());
				RenrenorDirect.Everyplay.SetMetadata("Total Unities", usedArmy.GetAmountByType(EnemyType.ENEMY_BEETLE) + usedArmy.GetAmountByType(EnemyType.ENEMY_MOSQUITO) + usedArmy.GetAmountByType(EnemyType.ENEMY_SPIDER) + usedArmy.GetAmountByType(EnemyType.ENEMY_TICK));
				RenrenorDirect.Everyplay.StopRecordingInTime(0.6f);
				RenrenorDirect.Everyplay.EnableTestGuis();
			}
			EventsHelper.OnMissionFinish();
		}
		// Fake opponents, boss events and single player have no attack-log save to wait for, so
		// OnBattleFinishSave fires here. PvP waits for OnCompleteSaveFinal.
		bool bSaveRequired = true;
		if (SceneBuildingInfo.GetOwnerPlayer().GetId() == -991)
		{
			bSaveRequired = false;
		}
		else if (GameModeChanger.IsBossEvent() || GameModeChanger.IsSinglePlayer())
		{
			bSaveRequired = false;
		}
		// Hides the loading sprite once the summary popup wakes.
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnWake, new Action<RenrenorTriggerEvent>(this.OnPopupOnWake));
		if (!bSaveRequired)
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBattleFinishSave, new object[0]);
		}
		GameWorld.GetUnitsManager().ClearFightingUnits();
	}

	/// <summary>
	/// Records the trophy change as an attacker gain and defender loss (for example +12 and -12)
	/// and stops recording. Only live recordings, not playback, are affected.
	/// </summary>
	protected void HandleRecording()
	{
		if (!ReplaySystem.Instance.IsPlaying && ReplaySystem.Instance.IsRecording)
		{
			ReplayVCR replayRecorder = ReplaySystem.Instance.ReplayRecorder;
			replayRecorder.RecordSugarData(this.GetThrophyAmount(), -this.GetThrophyAmount());
			replayRecorder.RecordIsWarBattle(this.IsWarBattle());
			replayRecorder.StopRecording(ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime);
			GameModeChanger.GetInstance().m_pCurrentRecording = replayRecorder.GetCurrentRecording();
		}
	}

	protected void ConvertUnitsInCoins()
	{
		TroopsManager.GetInstance().ConvertUnitsInOil(null);
	}

	/// <summary>
	/// If the popup waking is a SummaryPopup, hides the battle loading sprite and cancels the
	/// event.
	/// </summary>
	protected void OnPopupOnWake(RenrenorTriggerEvent pEvent)
	{
		if (pEvent.HasParam<SummaryPopup>(0))
		{
			LoadingUtility.SetVisible("BattleInspector", false, false);
			pEvent.Cancel();
		}
	}

	/// <summary>
	/// One entry per building, in the same order, with tower HP scaled. A null array yields an
	/// empty one, which CalculateResults then rejects if the start snapshot was not empty.
	/// </summary>
	protected BattleInspector.BuildingInfo[] GenerateBuildingInfo(BaseBuilding[] vBuildings)
	{
		if (vBuildings == null)
		{
			return new BattleInspector.BuildingInfo[0];
		}
		BattleInspector.BuildingInfo[] vBuildingInfo = new BattleInspector.BuildingInfo[vBuildings.Length];
		for (int i = 0; i < vBuildings.Length; i++)
		{
			vBuildingInfo[i] = new BattleInspector.BuildingInfo(vBuildings[i], this.GetTowerHpFactor());
		}
		return vBuildingInfo;
	}

	/// <summary>
	/// Copies the ID, trophies and points into value snapshots; a null player gets -1 in each
	/// field. A warBattle of 1 marks a war battle.
	/// </summary>
	public void SetPlayers(PlayerInfo pDefender, PlayerInfo pAttacker, int warBattle = 0)
	{
		this.m_pDefenderInfo = new BattleInspector.BaseOwnerInfo?(new BattleInspector.BaseOwnerInfo(pDefender));
		this.m_pAttackerInfo = new BattleInspector.BaseOwnerInfo?(new BattleInspector.BaseOwnerInfo(pAttacker));
		this.m_iWarBattle = warBattle;
	}

	public void SetMinMaxSugar(int[] vMaxMin)
	{
		this.m_vMaxMinSugar = vMaxMin;
	}

	/// <summary>
	/// Resets per-battle results, times, flags and sent counters. The calculator, player snapshots,
	/// war flag, sugar pair, tower factor and start trophies are kept.
	/// </summary>
	public void Clear()
	{
		this.m_vCacheBuildings = null;
		this.m_vInfoStart = null;
		this.m_vInfoEnd = null;
		this.m_stStolenResource = default(BattleInspector.StolenResource);
		this.m_fDamagedPercentage = 0f;
		this.m_dBattleStartedTime = new DateTime(0L);
		this.m_fBattleStartedTime = -1f;
		this.m_fBattleEndedTime = -1f;
		this.m_pBattleLog = null;
		this.m_eMedalAchieved = MEDAL.None;
		this.m_bBattleFinished = false;
		this.m_bPostProcessSent = false;
		this.m_bResentSave = false;
		this.m_iSentStolenThorium = 0;
		this.m_iSentStolenNano = 0;
		this.m_iSentSugar = 0;
	}

	/// <summary>
	/// Replaces the stolen totals with the calculator's result and compares them with the previous
	/// value. Outside single player and war, each positive increase fires OnResourceSteal: thorium
	/// rising from 200 to 350 fires 150.
	/// </summary>
	protected void CalculateStolenResource(bool bApply)
	{
		BattleInspector.StolenResource stolenResource = this.m_stStolenResource;
		if (this.m_pCalculator != null)
		{
			this.m_stStolenResource = this.m_pCalculator.UpdateStolenResource(bApply);
		}
		if (!GameModeChanger.IsSinglePlayer() && !this.IsWarBattle())
		{
			int iStolenIncrease = this.m_stStolenResource.GetTotalThorium() - stolenResource.GetTotalThorium();
			if (iStolenIncrease > 0)
			{
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnResourceSteal, new object[]
				{
					RESOURCE_TYPE.Thorium,
					iStolenIncrease
				});
			}
			iStolenIncrease = this.m_stStolenResource.GetTotalNano() - stolenResource.GetTotalNano();
			if (iStolenIncrease > 0)
			{
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnResourceSteal, new object[]
				{
					RESOURCE_TYPE.Nano,
					iStolenIncrease
				});
			}
		}
	}

	/// <summary>
	/// Refuses to compute before a start snapshot exists, or if the end snapshot differs in length
	/// or building order. Otherwise it updates the damage fraction, then the medal.
	/// </summary>
	protected virtual void CalculateResults()
	{
		if (this.m_vInfoStart == null)
		{
			Debug.LogWarning("Couldn't CalculateResults(). Should call StartBattle first!");
			return;
		}
		if (this.m_vInfoStart.Length != this.m_vInfoEnd.Length)
		{
			Debug.LogWarning("Couldn't CalculateResults(). Starting building count is different from latest Updated info!");
			return;
		}
		for (int i = 0; i < this.m_vInfoStart.Length; i++)
		{
			if (!this.m_vInfoStart[i].HasSameId(this.m_vInfoEnd[i]))
			{
				Debug.LogWarning("Couldn't CalculateResults(). Starting building Items ORDER is different from latest Updated info!");
				return;
			}
		}
		this.m_fDamagedPercentage = this.CalculateDamagePercentage();
		this.CalculateStars();
	}

	/// <summary>
	/// Sums maximum and current HP over buildings not ignored at damage, clamping negative HP to 0.
	/// Maximums of 1000 and 500 with current values of 250 and -40 give 1 - 250/1500, about 0.833.
	/// With nothing counted it returns 1.
	/// </summary>
	protected virtual float CalculateDamagePercentage()
	{
		float fMaxHP = 0f;
		float fCurrentHP = 0f;
		for (int i = 0; i < this.m_vInfoEnd.Length; i++)
		{
			if (!this.m_vInfoEnd[i].IsIgnoredAtDamage())
			{
				fMaxHP += this.m_vInfoEnd[i].GetMaxHP();
				fCurrentHP += Mathf.Max(0f, this.m_vInfoEnd[i].GetCurrentHP());
			}
		}
		if (fMaxHP == 0f && fCurrentHP == 0f)
		{
			return 1f;
		}
		return 1f - Mathf.Clamp01(fCurrentHP / fMaxHP);
	}

	/// <summary>
	/// Acts only when the calculator's medal differs from the stored one. It updates the log's
	/// trophies, forces a save when the medal's value is 0, and notifies the calculator and
	/// listeners.
	/// </summary>
	protected virtual void CalculateStars()
	{
		MEDAL medal = this.m_pCalculator.CalculateMedal();
		if (medal != this.m_eMedalAchieved)
		{
			this.m_eMedalAchieved = medal;
			if (this.m_pBattleLog != null)
			{
				this.m_pBattleLog.SetTrophy(this.GetThrophyAmount());
			}
			if ((int)this.m_eMedalAchieved == 0)
			{
				BattleInspector.Save();
			}
			this.m_pCalculator.OnMedalEarned(medal);
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnMedalChange, new object[]
			{
				medal
			});
		}
	}

	/// <summary>
	/// Marks the hero tired only when stamina is in use, ignoring tiredness is off and the hero is
	/// not in coffee. It then also needs two or more heroes in the used army, or one hero when the
	/// first TEAM_1 unit is dead or none is found. It never clears tiredness.
	/// </summary>
	protected void CheckHeroStamina(HeroInfo pInfo)
	{
		if (pInfo == null)
		{
			return;
		}
		bool bTired = false;
		if (DorvenexUtility.UsesHeroStamina())
		{
			if (pInfo.IsIgnoreTiredEnabled())
			{
				bTired = false;
			}
			else if (SingletonClass<GameEventsManager>.GetInstance().IsHeroInCoffee(pInfo.GetHeroType()))
			{
				bTired = false;
			}
			else
			{
				ArmyData usedArmy = TroopsManager.GetInstance().GetUsedArmy();
				if (usedArmy != null)
				{
					int amountByType = usedArmy.GetAmountByType(EnemyType.ENEMY_HERO);
					if (amountByType > 1)
					{
						bTired = true;
					}
					else if (amountByType == 1)
					{
						if (GameWorld.HasInstance())
						{
							bTired = true;
							foreach (BaseUnity pUnit in GameWorld.GetUnitsManager().GetPlayer())
							{
								if (pUnit != null && pUnit.IsSameTeam(TeamType.TEAM_1))
								{
									if (pUnit.IsAlive())
									{
										bTired = false;
									}
									else
									{
										bTired = true;
									}
									break;
								}
							}
						}
					}
					else
					{
						bTired = false;
					}
				}
			}
		}
		if (bTired)
		{
			pInfo.SetTired(true);
		}
	}

	/// <summary>
	/// Adds to the running total only; the next CalculateStolenResource replaces the whole struct
	/// with the calculator's value.
	/// </summary>
	public void AddStolenThorium(int iThoriumAmount)
	{
		this.m_stStolenResource.AddTotalThorium(iThoriumAmount);
	}

	public void AddStolenNano(int iNanoAmount)
	{
		this.m_stStolenResource.AddTotalNano(iNanoAmount);
	}

	public bool IsBattleStarted()
	{
		return this.m_fBattleStartedTime != -1f;
	}

	/// <summary>
	/// Asks the calculator whether the battle's end condition is met, unlike
	/// IsAlreadyBattleFinished, which reports whether FinishBattle ran.
	/// </summary>
	public bool IsBattleFinished()
	{
		return this.m_pCalculator.IsBattleFinished();
	}

	public bool IsAlreadyBattleFinished()
	{
		return this.m_bBattleFinished;
	}

	public float GetDamagePercentage()
	{
		return this.m_fDamagedPercentage;
	}

	public int GetStolenThorium()
	{
		return this.m_stStolenResource.GetThorium();
	}

	public int GetStolenNano()
	{
		return this.m_stStolenResource.GetNano();
	}

	public int GetStolenThoriumTotal()
	{
		return this.m_stStolenResource.GetTotalThorium();
	}

	public int GetStolenNanoTotal()
	{
		return this.m_stStolenResource.GetTotalNano();
	}

	public int GetMaxStealableThorium()
	{
		return this.m_pCalculator.GetMaxStealableThorium();
	}

	public int GetMaxStealableNano()
	{
		return this.m_pCalculator.GetMaxStealableNano();
	}

	public int GetEarnedExperience()
	{
		return this.m_stStolenResource.GetExperience();
	}

	public int GetMaxEarnableExperience()
	{
		return this.m_pCalculator.GetMaxStealableExperience();
	}

	public int GetEarnedEventBonus()
	{
		return this.m_stStolenResource.GetEventBonus();
	}

	/// <summary>
	/// Uses the current time while the end time is not later than the start: started at 10 s and
	/// not ended, at 25 s it returns 15.
	/// </summary>
	public float GetBattleDuration()
	{
		float fEndTime;
		if (this.m_fBattleEndedTime <= this.m_fBattleStartedTime)
		{
			fEndTime = this.GetCurrentTime();
		}
		else
		{
			fEndTime = this.m_fBattleEndedTime;
		}
		return fEndTime - this.m_fBattleStartedTime;
	}

	public bool IsWarBattle()
	{
		return this.m_iWarBattle == 1;
	}

	public bool IsAttackerWin()
	{
		return this.m_pCalculator.IsAttackerWin();
	}

	protected float GetCurrentTime()
	{
		return Time.time;
	}

	/// <summary>
	/// Returns 0 without both players or in a boss event, and 40 for the fake calculator. A win
	/// scales the maximum win by damage (0.6 × 30 gives 18); a loss is minus the maximum loss. The
	/// result is then raised to respect m_iMinPlayerTrophies and rounded.
	/// </summary>
	public int GetThrophyAmount()
	{
		if (!this.m_pAttackerInfo.HasValue || !this.m_pDefenderInfo.HasValue || GameModeChanger.IsBossEvent())
		{
			return 0;
		}
		if (this.m_pCalculator is BattleCalculatorPvpFake)
		{
			return 40;
		}
		float fTrophies = 0f;
		if (this.IsAttackerWin())
		{
			fTrophies = this.GetDamagePercentage() * (float)this.GetMaxWinTrophy();
		}
		else
		{
			fTrophies = -(float)this.GetMaxLoseTrophy();
		}
		if (this.m_playerTrophiesOnStart + fTrophies < (float)this.m_iMinPlayerTrophies)
		{
			fTrophies = (float)this.m_iMinPlayerTrophies - (float)this.m_playerTrophiesOnStart;
		}
		return Mathf.RoundToInt(fTrophies);
	}

	/// <summary>
	/// Checked in order: both players set, fake calculator, defender main hall present, server
	/// pair. Otherwise the amount comes from the defender's trophies minus the attacker's and the
	/// main hall level.
	/// </summary>
	public int GetMaxWinTrophy()
	{
		if (!this.m_pAttackerInfo.HasValue || !this.m_pDefenderInfo.HasValue)
		{
			return 0;
		}
		if (this.m_pCalculator is BattleCalculatorPvpFake)
		{
			return 40;
		}
		BaseBuilding defenderMainHall = this.GetDefenderMainHall();
		if (defenderMainHall == null)
		{
			return 0;
		}
		if (this.m_vMaxMinSugar != null)
		{
			return this.m_vMaxMinSugar[0];
		}
		int iDefenderTrophies = this.m_pDefenderInfo.Value.GetTrophyCount();
		int iAttackerTrophies = this.m_pAttackerInfo.Value.GetTrophyCount();
		int diffTrophies = iDefenderTrophies - iAttackerTrophies;
		return DorvenexUtility.CalculateTrophyAmount(diffTrophies, this.IsWarBattle(), defenderMainHall.GetLevel(), 0);
	}

	/// <summary>
	/// Mirrors GetMaxWinTrophy with the difference reversed and final argument 1. A server pair of
	/// [30, -12] gives 12, so a loss costs 12.
	/// </summary>
	public int GetMaxLoseTrophy()
	{
		if (!this.m_pAttackerInfo.HasValue || !this.m_pDefenderInfo.HasValue)
		{
			return 0;
		}
		if (this.m_pCalculator is BattleCalculatorPvpFake)
		{
			return 0;
		}
		BaseBuilding defenderMainHall = this.GetDefenderMainHall();
		if (defenderMainHall == null)
		{
			return 0;
		}
		if (this.m_vMaxMinSugar != null)
		{
			return -this.m_vMaxMinSugar[1];
		}
		int diffTrophies = this.m_pAttackerInfo.Value.GetTrophyCount() - this.m_pDefenderInfo.Value.GetTrophyCount();
		return DorvenexUtility.CalculateTrophyAmount(diffTrophies, this.IsWarBattle(), defenderMainHall.GetLevel(), 1);
	}

	public MEDAL GetMedalAchieved()
	{
		return this.m_eMedalAchieved;
	}

	public BaseBattleCalculator GetBattleCalculator()
	{
		return this.m_pCalculator;
	}

	public BattleLog GetBattleLog()
	{
		return this.m_pBattleLog;
	}

	/// <summary>
	/// Fills the log only after the battle started. Stars are the medal value plus one, the replay
	/// directory is set only for live battles with a recording, and the trophy total only after
	/// finish.
	/// </summary>
	protected void UpdateBattleLog()
	{
		if (this.IsBattleStarted())
		{
			if (this.m_pBattleLog == null)
			{
				this.m_pBattleLog = new BattleLog();
			}

		    if (this.m_pDefenderInfo.HasValue)
			    this.m_pBattleLog.SetDefenderPlayerId(this.m_pDefenderInfo.Value.GetPlayerID());

			if (this.m_pAttackerInfo.HasValue)
			    this.m_pBattleLog.SetAttackerPlayerId(this.m_pAttackerInfo.Value.GetPlayerID());

			this.m_pBattleLog.SetDamagedPercentage(this.GetDamagePercentage());
			this.m_pBattleLog.SetStars((int)(this.GetMedalAchieved() + 1));
			this.m_pBattleLog.SetBattleDuration(this.GetBattleDuration());
			this.m_pBattleLog.SetAttackerWon(this.IsAttackerWin());
			this.m_pBattleLog.SetStolenThorium(this.GetStolenThorium());
			this.m_pBattleLog.SetStolenNano(this.GetStolenNano());
			this.m_pBattleLog.SetStolenThoriumTotal(this.GetStolenThoriumTotal());
			this.m_pBattleLog.SetStolenNanoTotal(this.GetStolenNanoTotal());
			this.m_pBattleLog.SetArmy(TroopsManager.GetInstance().GetUsedArmy().ToJson());
			this.m_pBattleLog.SetArmyDefender(DefensorFactory.GetSpawnedArmyDataAll().ToJson());
			if (!GameModeChanger.IsReplay() && GameModeChanger.GetInstance().m_pCurrentRecording != null)
			{
				this.m_pBattleLog.SetReplayDir("native.v3");
			}
			if (this.m_bBattleFinished)
			{
				int throphyAmount = this.GetThrophyAmount();
				this.m_pBattleLog.SetTrophy(throphyAmount);
			}
			this.m_pBattleLog.SetHeroType(Player.GetInstance().GetData().GetCurrentHeroType());
			this.m_pBattleLog.SetHeroSkills(Player.GetInstance().GetHeroInfo().GetSkillTypes());
			this.m_pBattleLog.SetHeroSkin(Player.GetInstance().GetHeroInfo().GetCurrentSkin());
			this.m_pBattleLog.SetIsRevenge(GameModeChanger.IsRevenge());
		}
	}

	public float GetTowerHpFactor()
	{
		return this.m_fTowerHp;
	}

	/// <summary>
	/// Saves only outside replay, after the battle started and while fighting.
	/// </summary>
	public static void Save()
	{
		if (GameModeChanger.IsReplay())
		{
			return;
		}
		if (BattleInspector.GetInstance().IsBattleStarted() && GameModeChanger.IsFighting())
		{
			BattleInspector.GetInstance().SaveBattle();
		}
	}

	/// <summary>
	/// Single player pushes the army, hero and clan army only. PvP sends the battle log, base state
	/// and the stolen deltas since the last confirmed save.
	/// </summary>
	protected void SaveBattle()
	{
		if (this.m_pCalculator == null || GameModeChanger.IsReplay())
		{
			return;
		}
		if (GameModeChanger.IsSinglePlayer())
		{
			Player.SerializeArmyData();
			Player.SerializeHero();
			if (TroopsManager.GetInstance().GetAvailableArmyClan() != null)
			{
				string arg = TroopsManager.GetInstance().GetAvailableArmyClan().ToJson();
				WebServiceHandler.GetInstance().PushSave(WebServiceHandler.SaveType_e.ClanArmy, arg, -1f);
			}
		}
		else
		{
			// A first save is still waiting for its server ID, so another would create a second
			// log.
			if (this.m_pBattleLog != null && this.m_pBattleLog.GetId() == 0)
			{
				return;
			}
			// A save is already in flight; OnCompleteSave sets this flag again.
			if (!this.m_bUpdateBattleRead)
			{
				return;
			}
			this.UpdateBattleLog();
			if (this.m_pBattleLog.GetId() == -1)
			{
				this.m_pBattleLog.SetId(0);
			}
			string armyJson = Player.GetInstance().GetArmyData().ToJson();
			string heroJson = Player.GetInstance().GetHeroData().ToJson();
			BaseBuilding[] buildings = GameWorld.GetUnitsManager().GetBuildingsArray();
			string buildingJson = SceneBuildingInfo.SaveBuildings(buildings, null);
			string defenseJson = SceneBuildingInfo.SaveDefendersFactory(ARMY_TYPE.Default);
			string clanDefenseJson = SceneBuildingInfo.SaveDefendersFactory(ARMY_TYPE.Clan);
			string clanArmyJson = string.Empty;
			if (TroopsManager.GetInstance().GetAvailableArmyClan() != null)
			{
				clanArmyJson = TroopsManager.GetInstance().GetAvailableArmyClan().ToJson();
			}
			// Sends only what has not been confirmed yet, so repeated saves don't double-count.
			EncodedInt iNano = this.GetStolenNanoTotal() - this.m_iSentStolenNano;
			EncodedInt iThorium = this.GetStolenThoriumTotal() - this.m_iSentStolenThorium;
			EncodedInt iAttackerTrophies = this.m_pAttackerInfo.HasValue ? this.m_pAttackerInfo.Value.GetTrophyCount() : 0;
			EncodedInt iDefenderTrophies = this.m_pDefenderInfo.HasValue ? this.m_pDefenderInfo.Value.GetTrophyCount() : 0;
			int revengeLogId = GameModeChanger.GetRevengeLogId();
			this.m_iTempStolenNano = this.GetStolenNanoTotal();
			this.m_iTempStolenThorium = this.GetStolenThoriumTotal();
			this.m_bUpdateBattleRead = false;
			// The last argument tells the server whether this is the finished-battle save.
			WebServiceHandler.GetInstance().UpdateAttackLog(this.m_pBattleLog.ToJson(), armyJson, heroJson, buildingJson, defenseJson, clanDefenseJson, clanArmyJson, Player.GetInstance().GetData().GetMaximumThorium(), Player.GetInstance().GetData().GetMaximumNano(), iThorium, iNano, iAttackerTrophies, iDefenderTrophies, revengeLogId, new WebServiceScript.ResultHandler(this.OnCompleteSave), this.m_bBattleFinished);
		}
	}

	/// <summary>
	/// A passed value of 0 is a failure. With reconnection enabled, the first failure pauses the
	/// battle behind a locked loading screen, and later failures past the maximum pause restart the
	/// app. Every failure retries in about a second.
	/// </summary>
	protected void OnCompleteSave(int passed, string action, string result, JsonObjectHelper resultJson)
	{
		this.m_bUpdateBattleRead = true;
		if (passed == 0)
		{
			if (this.m_pBattleLog.GetId() == 0)
			{
				this.m_pBattleLog.SetId(-1);
			}
			if (WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				if (WebServiceHandler.GetInstance().m_ServerDefs.IsBattleReconnectionEnabled())
				{
					// Defaults to 60 seconds unless the server defs give a maximum.
					float fMaxPauseTime = 60f;
					float elapsedPauseTime = GameModeChanger.GetInstance().GetElapsedPauseTime();
					if (WebServiceHandler.GetInstance().m_ServerDefs != null)
					{
						fMaxPauseTime = WebServiceHandler.GetInstance().m_ServerDefs.GetBattleReconnectionMaxTime();
					}
					// Remaining reconnect time shown to the player: 60 minus 15 paused seconds
					// shows 45.
					float seconds = fMaxPauseTime - elapsedPauseTime;
					long tick = DorvenexUtility.SecondsToTick(seconds);
					string additionalInfo = Lokaki.GetText(1503).Replace("<RemainingTime>", DorvenexUtility.ToDateFormat(tick, false, 0, false));
					if (!GameModeChanger.IsBattlePaused())
					{
						GameModeChanger.SetBattlePaused(true);
						LoadingScreen.ShowLoading(Lokaki.GetText(1502), LoadingScreen.INPUT_MODE.BlockAll, null, 0);
						LoadingScreen.GetInstance().SetTitle(Lokaki.GetText(1501));
						LoadingScreen.SetBackgroundVisible(true);
						LoadingScreen.GetInstance().GetLocker().Lock("BattleInspector");
					}
					else if (fMaxPauseTime > 0f && elapsedPauseTime > fMaxPauseTime && WebServiceScript.GetInstance() != null)
					{
						Debug.Log("Too much paused time" + elapsedPauseTime + ". restarting.");
						WebServiceScript.GetInstance().RestartApplication();
						return;
					}
					LoadingScreen.GetInstance().SetAdditionalInfo(additionalInfo);
                    // The retry delay of one second is multiplied by the current time scale.
                    Scheduler.Execute(new CommonDefs.SimpleCommand(SaveBattle),  1f * Time.timeScale);
				}
			}
		}
		else
		{
			// Success undoes any pause from earlier failures before the response is applied.
			if (GameModeChanger.IsBattlePaused())
			{
				LoadingScreen.GetInstance().GetLocker().Unlock("BattleInspector", false);
				GameModeChanger.SetBattlePaused(false);
				LoadingScreen.SetBackgroundVisible(false);
				LoadingScreen.CloseLoading();
			}
			Hashtable htResult = resultJson.GetHastable("result");
			// The deltas sent are now confirmed, so the next save sends only newer stolen amounts.
			this.m_iSentStolenNano = this.m_iTempStolenNano;
			this.m_iSentStolenThorium = this.m_iTempStolenThorium;
			int id = int.Parse(htResult["id"].ToString());
			DateTime date = new DateTime(DorvenexUtility.GetServerTime());
			JsonObjectHelper pPlayerSave = new JsonObjectHelper(htResult["player_save"].ToString());
			// Player data is reloaded from the server save; the flag is true only for
			// updateAttackLog replies.
			Player.GetInstance().GetData().FromJsonObject(pPlayerSave, action == "updateAttackLog");
			WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Player);
			WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Builds);
			// Only the first successful save stamps the server ID and date, uses a revenge bullet,
			// receives power-ups and records the battle ID.
			if (this.m_pBattleLog != null && this.m_pBattleLog.GetId() == 0)
			{
				this.m_pBattleLog.SetId(id);
				this.m_pBattleLog.SetDate(date);
				if (GameModeChanger.IsRevenge())
				{
					EventsHelper.OnBulletUsed();
				}
				if (htResult.Contains("powerups"))
				{
					PowerUpDrop.Ruller.Receive((ArrayList)htResult["powerups"]);
				}
				ReplaySystem.Instance.ReplayRecorder.RecordBattleId(id);
			}
			if (this.m_bBattleFinished && !this.m_bPostProcessSent)
			{
				// If the finished save left the server's trophy count unchanged while trophies
				// were expected to move, saves once more. Otherwise it post-processes and uploads
				// the replay.
				if (this.m_playerTrophiesOnStart == Player.GetInstance().GetData().GetTrophies() && this.GetThrophyAmount() != 0 && !this.m_bResentSave)
				{
					this.m_bResentSave = true;
					this.SaveBattle();
				}
				else
				{
					this.m_bPostProcessSent = true;
					int revengeLogId = GameModeChanger.GetRevengeLogId();
					string replayDir = this.GetBattleLog().GetReplayDir();
					WebServiceHandler.GetInstance().ProcessPostAttackLogUpdate(this.GetBattleLog().GetId(), replayDir, revengeLogId, new WebServiceScript.ResultHandler(this.OnCompleteSaveFinal));
					if (GameModeChanger.GetInstance().m_pCurrentRecording != null)
					{
						WebServiceHandler.GetInstance().UpdateAttackReplay(this.GetBattleLog().GetId(), GameModeChanger.GetInstance().m_pCurrentRecording.ToCompressedJson(), "native.v3", new WebServiceScript.ResultHandler(this.OnCompleteSaveReplay));
					}
				}
			}
		}
	}

	/// <summary>
	/// Fires OnBattleFinishSave only on success. Failed post-process calls are not retried.
	/// </summary>
	protected void OnCompleteSaveFinal(int iPassed, string sAct, string sResult, JsonObjectHelper pResult)
	{
		if (iPassed == 0)
		{
			return;
		}
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBattleFinishSave, new object[0]);
	}

	/// <summary>
	/// Retries the replay upload once on failure; that retry reports to OnCompleteSaveFinal, so it
	/// does not repeat.
	/// </summary>
	protected void OnCompleteSaveReplay(int iPassed, string sAct, string sResult, JsonObjectHelper pResult)
	{
		if (iPassed == 0)
		{
			WebServiceHandler.GetInstance().UpdateAttackReplay(this.GetBattleLog().GetId(), GameModeChanger.GetInstance().m_pCurrentRecording.ToCompressedJson(), "native.v3", new WebServiceScript.ResultHandler(this.OnCompleteSaveFinal));
		}
	}

	/// <summary>
	/// Replaces any pending auto-save with one about 61 seconds later, unless the battle is
	/// finished or a replay is running.
	/// </summary>
	protected void ScheduleAutoSave()
	{
		if (GameModeChanger.IsReplay())
		{
			return;
		}
		Scheduler.CancelManagedCommand("BattleInspector.AutoSave");
		if (!this.m_bBattleFinished)
		{
            Scheduler.ManagedExecute("BattleInspector.AutoSave", new CommonDefs.SimpleCommand(BattleInspector.Save), 60.97f);
		}
	}

	/// <summary>
	/// Fills the analytics controller with attacker and defender IDs, levels and stealable amounts
	/// at search time, then logs the Searched event.
	/// </summary>
	protected void BattleSearched()
	{
		BattleInfosController instance = BattleInfosController.Instance;
		if (instance != null)
		{
			instance.AttackerID = Player.GetInstance().GetData().GetId();
			instance.AttackerQueenLevel = Player.GetInstance().GetData().GetLevel();
			if (this.m_pDefenderInfo.HasValue)
			{
				instance.DefenderID = this.m_pDefenderInfo.Value.GetPlayerID();
			}
			if (this.m_pDefenderQueen != null)
			{
				instance.DefenderQueenLevel = this.m_pDefenderQueen.GetLevel();
			}
			instance.DefenderQueenKilled = false;
			instance.DefenderOil = this.GetMaxStealableNano();
			instance.DefenderThorium = this.GetMaxStealableThorium();
			instance.AddSearchBattle();
		}
		EventsHelper.BattleEvent("Searched");
	}

	protected void BattleStarted()
	{
		BattleInfosController instance = BattleInfosController.Instance;
		instance.AddBattleFought();
		instance.AttackerHeroInfo = Player.GetInstance().GetHeroInfo();
		instance.DefenderHeroInfo = SceneBuildingInfo.GetHeroInfo();
		EventsHelper.BattleEvent("Started");
	}

	/// <summary>
	/// Reports the final analytics: whether the defender hall died, pillaged totals and the damage
	/// fraction. It then resets the per-battle search and spend counters.
	/// </summary>
	protected void BattleFinished()
	{
		BattleInfosController instance = BattleInfosController.Instance;
		if (this.m_pDefenderQueen != null)
		{
			instance.DefenderQueenKilled = this.m_pDefenderQueen.IsDead();
		}
		instance.PillagedOil = this.GetStolenNanoTotal();
		instance.PillagedThorium = this.GetStolenThoriumTotal();
		instance.PercentageDamageOnDefenderBase = this.m_fDamagedPercentage;
		EventsHelper.BattleEvent("Finished");
		EventsHelper.ReportEvent();
		instance.ResetTotalSearchToCurrentBattle();
		instance.ResetTotalSpentToCurrentBattle();
	}

	/// <summary>
	/// Falls back to the boss main hall when there is no regular main hall.
	/// </summary>
	public BaseBuilding GetDefenderMainHall()
	{
		BaseBuilding firstBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
		if (firstBuilding == null)
		{
			firstBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHallBoss);
		}
		return firstBuilding;
	}

	/// <summary>
	/// HP snapshot of one building, with tower-type HP scaled and flags for buildings left out of
	/// the damage total.
	/// </summary>
	protected struct BuildingInfo
	{
		private string m_sBuildingId;

		private BUILDING_TYPE m_eBuildingType;

		private float m_fMaxHP;

		private float m_fCurrentHP;

		private bool m_bIgnoredAtDamage;

		public BuildingInfo(BaseBuilding pBuilding, float fHPFactorTower)
		{
			this.m_sBuildingId = pBuilding.GetBuildingId();
			this.m_eBuildingType = pBuilding.GetBuildingType();
			float fHPFactor = 1f;
			// A 2000 HP tower with a factor of 0.5 counts as 1000 in both maximum and current HP.
			if (pBuilding.IsMainHall() || pBuilding.IsTower() || pBuilding.GetBuildingType() == BUILDING_TYPE.DefensorFactory)
			{
				fHPFactor = fHPFactorTower;
			}
			this.m_fMaxHP = pBuilding.GetMaxHealth() * fHPFactor;
			this.m_fCurrentHP = pBuilding.GetHealth() * fHPFactor;
			// Barriers, fake drop areas and indestructible buildings never count toward damage.
			// Dead buildings are also skipped once replay playback has finished.
			if (pBuilding.IsBarrier() || pBuilding.IsFakeDropArea() || pBuilding is IIndestructibleBuilding || (ReplaySystem.Instance.IsFinished && pBuilding.IsDead()))
			{
				this.m_bIgnoredAtDamage = true;
			}
			else
			{
				this.m_bIgnoredAtDamage = false;
			}
		}

		/// <summary>
		/// Snapshot without tower scaling.
		/// </summary>
		public BuildingInfo(BaseBuilding pBuilding) : this(pBuilding, 1f)
		{
		}

		public bool HasSameId(BattleInspector.BuildingInfo info)
		{
			return info.m_sBuildingId == this.m_sBuildingId;
		}

		public BUILDING_TYPE GetBuildingType()
		{
			return this.m_eBuildingType;
		}

		public float GetMaxHP()
		{
			return this.m_fMaxHP;
		}

		public float GetCurrentHP()
		{
			return this.m_fCurrentHP;
		}

		public bool IsIgnoredAtDamage()
		{
			return this.m_bIgnoredAtDamage;
		}
	}

	/// <summary>
	/// Value snapshot of a player's ID, trophies and points taken at SetPlayers; a null player
	/// gives -1 for all three.
	/// </summary>
	protected struct BaseOwnerInfo
	{
		private EncodedInt m_iPlayerId;

		private EncodedInt m_iTrophy;

		private EncodedInt m_iPoints;

		public BaseOwnerInfo(PlayerInfo pPlayer)
		{
			if (pPlayer != null)
			{
				this.m_iPlayerId = pPlayer.GetId();
				this.m_iTrophy = pPlayer.GetTrophies();
				this.m_iPoints = pPlayer.GetGamePoints();
			}
			else
			{
				this.m_iPlayerId = -1;
				this.m_iTrophy = -1;
				this.m_iPoints = -1;
			}
		}

		public int GetPlayerID()
		{
			return this.m_iPlayerId;
		}

		public int GetTrophyCount()
		{
			return this.m_iTrophy;
		}

		public int GetPoints()
		{
			return this.m_iPoints;
		}
	}

	/// <summary>
	/// Value type returned by the calculator. Its Add and Set methods change m_stStolenResource in
	/// place only because they are called on the field itself, not on a copy.
	/// </summary>
	public struct StolenResource
	{
		private EncodedInt m_iNano;

		private EncodedInt m_iThorium;

		private EncodedInt m_iTotalNano;

		private EncodedInt m_iTotalThorium;

		private EncodedInt m_iExperience;

		private EncodedInt m_iEventBonus;

		public int GetNano()
		{
			return this.m_iNano;
		}

		public int GetThorium()
		{
			return this.m_iThorium;
		}

		public int GetTotalNano()
		{
			return this.m_iTotalNano;
		}

		public int GetTotalThorium()
		{
			return this.m_iTotalThorium;
		}

		public int GetExperience()
		{
			return this.m_iExperience;
		}

		public int GetEventBonus()
		{
			return this.m_iEventBonus;
		}

		public void SetNano(int iValue)
		{
			this.m_iNano = iValue;
		}

		public void SetThorium(int iValue)
		{
			this.m_iThorium = iValue;
		}

		public void SetTotalNano(int iValue)
		{
			this.m_iTotalNano = iValue;
		}

		public void SetTotalThorium(int iValue)
		{
			this.m_iTotalThorium = iValue;
		}

		public void SetExperience(int iValue)
		{
			this.m_iExperience = iValue;
		}

		public void SetEventBonus(int iValue)
		{
			this.m_iEventBonus = iValue;
		}

		public void AddNano(int iValue)
		{
			this.m_iNano += iValue;
		}

		public void AddThorium(int iValue)
		{
			this.m_iThorium += iValue;
		}

		public void AddTotalNano(int iValue)
		{
			this.m_iTotalNano += iValue;
		}

		public void AddTotalThorium(int iValue)
		{
			this.m_iTotalThorium += iValue;
		}

		public void AddExperience(int iValue)
		{
			this.m_iExperience += iValue;
		}
	}
}

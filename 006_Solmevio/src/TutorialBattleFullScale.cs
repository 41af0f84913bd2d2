/*
 * Full-scale battle chapter: Init builds the tutorial units pool, fills Settings from
 * GetTutorialSettings and starts the steps. The steps drop enemy waves, move the camera, play
 * dialogs and wait. Start and end delegates of this class switch building damage, spawn defenders
 * and close the HUD. Custom steps have no end of their own; coroutines started on Manager poll the
 * game state and end them through CurrentSetting.DoEndDelegate. The last steps fade in and show
 * the manager's end screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialBattleFullScale : TutorialBattleBase
{
	public override TUTORIAL_TYPE GetTutorialType()
	{
		return TUTORIAL_TYPE.BattleHeroes;
	}

	public override void Init(CommonDefs.SimpleCommand pOnFinishCallback)
	{
		base.Init (pOnFinishCallback);

		// Times the pool creation in real time so the log shows how long it took.
		float	sTime = Time.realtimeSinceStartup;

		UnitsInitializer.CreateTutorialBattleUnitsPool();

		Log("Create unities took[" + (Time.realtimeSinceStartup - sTime) + "]");


		// Settings must be assigned before InitializeSteps, because NextStep reads
		// Settings.Length.
		Settings = GetTutorialSettings();

		InitializeSteps();
	}

	protected TutorialSettings[] GetTutorialSettings()
	{
		string					sGilgaName				= DorvenexUtility.HeroTypeToString(HeroType.HERO_CHARGER);
		string					sMaximusName			= DorvenexUtility.HeroTypeToString(HeroType.HERO_MAXIMUS);

		// Seconds each dialog step stays up before it finishes by itself.
		float					fWaitSpeach				= 9.0f;

		// Steps run in array order. Each builder chain configures one step, and methods of this
		// class are hooked on with AddStartDelegate and AddEndDelegate.
		TutorialSettings[]		pSettings				= new TutorialSettings[]
				{
				//Gilgamesh speching..
				new TutorialSettings("FullScale_GilgaSay_1")						.SetDialogue(sGilgaName, 1454, true, null, TutorialSettings.Character.Gilgamesh).SetAutoFinish(fWaitSpeach),
				new TutorialSettings("FullScale_GilgaSay_2")						.SetDialogue(sGilgaName, 1455, true, null, TutorialSettings.Character.Gilgamesh).SetAutoFinish(fWaitSpeach),

				//Center camera on goblins drop..
				new TutorialSettingsGameCamera("FullScale_ZoomOut").SetZoom(0.2f).SetMoveTo(SingletonComponent<TutorialBattlePositions>.GetInstance().FullScale_GoblinsDropPosition.position).SetLocksInput(true),
				//Spawn Tatus
				new TutorialSettingsDropUnit("FullScale_DropTatu")					.SetDropUnit(EnemyType.ENEMY_TATU_BALL, HeroType.NOT_DEFINED, 3, false, true).AddStartDelegate(OnStartDropTatu).SetMessage(1481).SetAttackWithDamage(false)										.AddAnalytic(TutorialBattleDefs.EVENT_DROP_GOLEM),

				//Wait 3 secs
				new TutorialSettingsWait("FullScale_Wait3Secs").SetWait(3.0f).SetAttackWithDamage(false),

				//Center Gilga
				new TutorialSettingsGameCamera("FullScale_ZoomOut").SetMoveTo(HeroType.HERO_CHARGER),

				//Gilga's dialog
				new TutorialSettings("FullScale_GilgaSay_3")						.SetDialogue(sGilgaName, 1456, true, null, TutorialSettings.Character.Gilgamesh).SetAutoFinish(fWaitSpeach).SetFreezeUnities(false, false),

				//Command Gilga to hit the tower
				new TutorialSettingsCommandUnit("FullScale_CommandGilga")			.SetCommandTo(HeroType.HERO_CHARGER, UnityType.Tower).SetMessage(1482).AddAnalytic(TutorialBattleDefs.EVENT_ROTHGAR_SWIPE),

				//Wait 3 secs
				new TutorialSettingsWait("FullScale_Wait3Secs").SetWait(3.0f),

				//Center camera on beetles drop..
				new TutorialSettingsGameCamera("FullScale_SetCameraToDropBeetle").SetMoveTo(SingletonComponent<TutorialBattlePositions>.GetInstance().FullScale_GoblinsDropPosition.position).SetLocksInput(true),

				//Spawn beetles
				new TutorialSettingsDropUnit("FullScale_DropBeetle")				.SetDropUnit(EnemyType.ENEMY_BEETLE, HeroType.NOT_DEFINED, 5, false, true).SetMessage(1483)																						.AddAnalytic(TutorialBattleDefs.EVENT_DROP_GOBLIN),		// DropGoblins

				//Wait around 5 seconds..
				new TutorialSettingsWait("FullScale_Wait").SetWait(5.0f).SetAttackWithDamage(true).SetFreezeUnities(false, true),

				//Spawn defenders
				new TutorialSettingsGameCamera("FullScale_CameraFocusDefendersFactory").SetMoveTo(HeroType.HERO_CHARGER, UnityType.Defender_Factory),
				new TutorialSettingsWait("FullScale_SpawnDefenders")				.SetWait(2.0f).SetAttackWithDamage(false).AddStartDelegate(OnStartSpawnDefenders),

				//Gilga's dialog
				new TutorialSettings("FullScale_GilgaSay_3")						.SetDialogue(sGilgaName, 1457, true, null, TutorialSettings.Character.Gilgamesh).SetAutoFinish(fWaitSpeach),
				new TutorialSettings("FullScale_GilgaClaimingToMaximus")			.SetDialogue(sGilgaName, 1490, true, null, TutorialSettings.Character.Gilgamesh).SetAutoFinish(fWaitSpeach),		//Is there anyone...

				//Spawn Hunter
				new TutorialSettingsDropUnit("FullScale_DropMaximus")				.SetDropUnit(EnemyType.ENEMY_HERO, HeroType.HERO_MAXIMUS, 1, false, true).SetMessage(1484).SetFreezeUnities(false, false).AddEndDelegate(OnDropMaximus)								.AddAnalytic(TutorialBattleDefs.EVENT_DROP_HUNTER),		// DropHunter

				new TutorialSettings("FullScale_MaximusSay_1").SetDialogue(sMaximusName, 1459, true, null, TutorialSettings.Character.Maximus).SetAutoFinish(fWaitSpeach).SetFreezeUnities(false, true),	// I need your help
				new TutorialSettingsCustom("FullScale_WaitDestroyDefender").AddStartDelegate(OnStartWaitDestroyDefenders).SetAttackWithDamage(true),
				new TutorialSettings("FullScale_MaximusSay_2").SetAttackWithDamage(false).SetDialogue(sMaximusName, 1460, true, null, TutorialSettings.Character.Maximus).SetAutoFinish(fWaitSpeach),	// It appears the Ant Queen
				new TutorialSettingsDropUnit("FullScale_DropMosquito")				.SetDropUnit(EnemyType.ENEMY_MOSQUITO, HeroType.NOT_DEFINED, 5, false, false).SetLocksTroopInput(false).SetLocksInput(false).SetLockCamera(false).AddEndDelegate(OnFinishSpawnMosquitoes)													.AddAnalytic(TutorialBattleDefs.EVENT_DROP_GARGOYLES),	// DropGargoyles
				
				new TutorialSettingsCustom("FullScale_WaitOverlordAlmostDead")		.AddStartDelegate(OnStartWaitOverlordAlmostDead).SetAttackWithDamage(true)																																										.AddAnalytic(TutorialBattleDefs.EVENT_DESTROY_OVERLORD), // DestroySide

				new TutorialSettings("FullScale_Finish")							.SetCameraAnimation(PlayerTutorialCamera.CameraAnimation.OverlordBuildings).SetLockCamera(true).SetLocksInput(true).SetLocksTroopInput(true),
				new TutorialSettingsWait("FullScale_CloseHUD")		.SetWait(1.0f)	.AddStartDelegate(OnStartCloseHUD),
				new TutorialSettingsFade("FullScale_FinishFade")	.SetFadeIn(SingletonComponent<TutorialBattle>.GetInstance().GetEndScreenBG().gameObject, true).AddStartDelegate(OnFinishFade),
				new TutorialSettingsWait("FullScale_Finish")		.SetWait(12.0f)	.AddEndDelegate(OnFadeFinish),
			};

		// With the full-scale chapter off, only the closing four steps run: the OverlordBuildings
		// camera animation, closing the HUD, the fade that shows the end screen, and the final
		// 12-second wait. The whole array is still built first, so TutorialBattlePositions and the
		// end screen image are read either way.
		if (!SingletonComponent<TutorialBattle>.GetInstance().m_bRunFullScaleChapter)
		{
			return new TutorialSettings[]
			{
				pSettings[pSettings.Length - 4],
				pSettings[pSettings.Length - 3],
				pSettings[pSettings.Length - 2],
				pSettings[pSettings.Length - 1],
			};
		}

		return pSettings;
	}

	/// <summary>
	/// Calls SetTowersPacific(false) and stops each non-null building from causing damage for the
	/// opening drops; OnStartWaitOverlordAlmostDead turns building damage back on.
	/// </summary>
	private void OnStartDropTatu()
	{
		// disable defenders attack
		DorvenexUtility.SetTowersPacific(false);

		// disable player attack..
		foreach (BaseBuilding pEnemy in GameWorld.GetUnitsManager().GetBuildings())
			if (pEnemy)
				pEnemy.SetCauseDamage(false);
	}

	/// <summary>
	/// Started on Manager because this class cannot run coroutines itself.
	/// </summary>
	private void OnStartSpawnDefenders()
	{
		Manager.StartCoroutine(SpawnDefenders());
	}

	/// <summary>
	/// Spawns four max-level defender minions from the factory nearest HERO_CHARGER, 0.3 seconds
	/// apart. The last one appears about 1.2 seconds in, inside the step's 2-second wait.
	/// </summary>
	private IEnumerator SpawnDefenders()
	{
		BaseUnity		pUnity	= GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER);
		BaseUnity		pBuilding = TutorialSettingsCommandUnit.GetNearest(pUnity, UnityType.Defender_Factory);
		DefensorFactory	pFactory = pBuilding as DefensorFactory;
		int				iLevel = GameDataReader.GetEnemyMaxLevel(EnemyType.ENEMY_DEFENDER_MINION);

		for (int i = 0; i < 4; i++)
		{
			yield return new WaitForSeconds(0.3f);

			pFactory.SpawnTutorialUnit(EnemyType.ENEMY_DEFENDER_MINION, iLevel);
		}

		yield break;
	}

	/// <summary>
	/// Plays Maximus's born sound once his drop step ends, if he is present.
	/// </summary>
	private void OnDropMaximus()
	{
		BaseHero		pMaximus = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS);

		if (pMaximus)
			pMaximus.PlaySound(ENEMIES_SOUND_LIST.BORN);
	}

	private void OnStartWaitDestroyDefenders()
	{
		Manager.StartCoroutine(WaitDestroyDefenders());
	}

	/// <summary>
	/// The loop ends once no unit in the list is still alive, that is when all
	/// defenders are dead. An empty list ends it at once.
	/// </summary>
	private IEnumerator WaitDestroyDefenders()
	{
		List<BaseUnity> pList = TargetSeekerList.m_pDefendersFactory;

		int iAmount = pList.Count;
		while (true)
		{
			bool bAnyAlive = false;
			foreach (BaseUnity pUnit in pList)
				if (pUnit.IsAlive())
					bAnyAlive = true;

			if (!bAnyAlive)
				break;

			yield return null;
		}

		// Custom steps have no other end, so this call is what moves the chapter on to
		// FullScale_MaximusSay_2.
		CurrentSetting.DoEndDelegate();
	}

	/// <summary>
	/// Enables the queen's talk and building damage for the final assault; talk is switched off
	/// again once the main hall falls to 15% health.
	/// </summary>
	private void OnStartWaitOverlordAlmostDead()
	{
		AntHillQueen.SetEnableTalk(true);

		Manager.StartCoroutine(WaitOverlordAlmostDead());

		// enable player attack..
		foreach (BaseBuilding pEnemy in GameWorld.GetUnitsManager().GetBuildings())
			if (pEnemy)
				pEnemy.SetCauseDamage(true);
	}
	private IEnumerator WaitOverlordAlmostDead()
	{
		BaseUnity		pMainHall		= BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
		BattleHudController pBattleHud	= PanelControllerBase.GetPanel<BattleHudController>();

		// The tutorial HUD updates only between this start and the stop below.
		pBattleHud.StartUpdateTutorialHUD();

		// Polls each frame until the main hall's health divided by its max health is at most 0.15.
		while (true)
		{
			// only wait at least 15% of it
			if ((pMainHall.GetHealth() / pMainHall.GetMaxHealth()) <= 0.15f)
				break;

			yield return null;
		}

		pBattleHud.StoptUpdateTutorialHUD();

		// Ends FullScale_WaitOverlordAlmostDead, moving on to the OverlordBuildings camera step.
		CurrentSetting.DoEndDelegate();

		AntHillQueen.SetEnableTalk(false);
	}

	/// <summary>
	/// Prepares the end screen. It closes the battle HUD if it is active, hides the health bars of
	/// player and defensor units, despawns the health bar pool, then changes audio a frame later.
	/// </summary>
	private void OnStartCloseHUD()
	{
		BattleHudController pBattleHud = PanelControllerBase.GetPanel<BattleHudController>();

		if (pBattleHud != null && pBattleHud.gameObject.activeInHierarchy)
			pBattleHud.FinishOnTutorialBattle();

		List<BaseUnity> pList = new List<BaseUnity>();

		// Player and defensor units are merged so that one loop hides all their bars.
		pList.AddRange(GameWorld.GetUnitsManager().GetPlayer());
		pList.AddRange(GameWorld.GetUnitsManager().GetDefensors());

		foreach (BaseUnity pUnity in pList)
			pUnity.SetShowHealthBar(false);

		SpawnPool		pPool = DorvenexPools.GetHealthBarPool();
		if (pPool)
			pPool.DespawnAll();
		else
			UnityEngine.Debug.LogError("NOOOOO");


		Manager.StartCoroutine(UpdateAudio());
	}

	private IEnumerator UpdateAudio()
	{
		yield return null; //because emitter needs to be awake before changing these properly

		VelsaniaAudioList.GetInstance().m_bCanPlaySounds = false;
		MusicPlayer.Pause(2.5f);
	}

	/// <summary>
	/// Runs as the fade step starts, showing the end screen that Load hid when the tutorial began.
	/// </summary>
	private void OnFinishFade()
	{
		SingletonComponent<TutorialBattle>.GetInstance().GetEndScreen().gameObject.SetActive(true);
	}
	/// <summary>
	/// Runs when the mosquito drop ends, giving Maximus HUD interaction and initializing his GUI.
	/// </summary>
	private void OnFinishSpawnMosquitoes()
	{
		BaseHero		pMaximus = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS);

		if (pMaximus)
		{
			pMaximus.SetHUDInteraction(true);
			pMaximus.InitGUI();
		}
	}

	private void OnFadeFinish()
	{
	}
}

/*
 * Runs the first-steps tutorial battle: it loads the battle scene, builds a small enemy base from
 * inline JSON, spawns the hero, and then drives camera moves, unit spawns and UI through callbacks
 * attached to tutorial steps. Because the class is not a MonoBehaviour, Init creates a persistent
 * loader object to host the _Init coroutine, and later coroutines go through Scheduler.Execute.
 * InitializeTutorialSteps attaches start and end delegates to steps of five tutorial blocks by
 * fixed index, and those delegates share the hero, HUD, camera and spawned-unit fields. Coroutines
 * that wait on game state report completion through the static Finish, which advances the tutorial
 * popup by step name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialFirstSteps
{
	/// <summary>
	/// Lazily created singleton; Clear only drops the reference, so the next GetInstance builds a
	/// fresh object with empty unit arrays.
	/// </summary>
	static TutorialFirstSteps m_instance = null;
	
	/// <summary>
	/// Host object for the _Init coroutine; it is non-null only while loading, which is what
	/// IsLoading reports.
	/// </summary>
	MonoBehaviour m_pLoader = null;
	
	/// <summary>
	/// Start point of the opening camera flight in CameraMoveToHero; the arc control point below
	/// bends that path into a Bezier curve.
	/// </summary>
	readonly Vector3 CAMERA_POSITION_INIT = new Vector3(-107.57f, 2.132294f, 169.8237f);
	readonly Vector3 CAMERA_POSITION_ARC_CONTROL = new Vector3(196.1928f, 2.132294f, 178.5439f);
	/// <summary>
	/// The opening flight and its zoom both last 5 seconds, and the hero reappears 0.5 seconds
	/// before that ends.
	/// </summary>
	const float CAMERA_TRANSLATE_DURATION_INIT = 5f;
	const float CAMERA_TRANSLATE_DURATION_ENEMY_BASE = 0.75f;
	const float CAMERA_TRANSLATE_DURATION_BACK_TO_HERO = 0.75f;
	readonly Vector3 CAMERA_POSITION_ENEMY_BASE = new Vector3(11.36406f, 2.132294f, -45.24785f);
	
	/// <summary>
	/// Zoom targets passed to AnimateFloatValue on the scene camera; the moves to the hero all use
	/// -220.
	/// </summary>
	const float CAMERA_ZOOM_INIT = -195f;
	const float CAMERA_ZOOM_HERO_FOCUS = -220f;
	const float CAMERA_ZOOM_ENEMY_BASE = -180f;
	
	readonly Vector3 CAMERA_POSITION_MOVE_HERO = new Vector3(0.5086961f, 2.132294f, -6.372508f);
	const float CAMERA_TRANSLATE_DURATION_MOVE_HERO = 1f;
	const float CAMERA_TRANSLATE_HERO_FOCUS_BATTLE = 0.75f;
	const float CAMERA_TRANSLATE_DURATION_SHOW_ENEMY = 1f;
	const float CAMERA_ZOOM_MOVE_HERO = -220f;
	const float CAMERA_ZOOM_HERO_FOCUS_BATTLE = -220f;
	const float CAMERA_ZOOM_SHOW_ENEMY = -220f;
	
	const float CAMERA_TRANSLATE_DURATION_ENEMY_MAIN_HALL = 0.75f;
	const float CAMERA_ZOOM_ENEMY_MAIN_HALL = -270f;
	/// <summary>
	/// Camera target used by OnStartCameraFocusMainHall when the main hall step starts.
	/// </summary>
	readonly Vector3 CAMERA_POSITION_ENEMY_MAIN_HALL = new Vector3(6.504379f, 0f, -25.84693f);

	/// <summary>
	/// Scene camera and the input receiver on its follow target, both fetched in _Init after the
	/// scene load; every camera animation moves m_TargetToFollow rather than the camera itself.
	/// </summary>
	protected BaseCamera m_pSceneCamera = null;
	protected CameraInputReceiver m_pInputReceiver = null;
	
	/// <summary>
	/// Spawn point of the hero in CreateHero.
	/// </summary>
	readonly Vector3 HERO_POSITION_INITIAL = new Vector3(6.431247f, 0f, 32.41977f);
	protected BaseHero m_pHero = null;
	protected BattleHudController m_pBattleHud = null;
	/// <summary>
	/// Built in InitializeTutorialSteps from the one skill icon that stays on screen.
	/// </summary>
	protected HeroInfo.SkillInfo m_pSkillInfoToUse = null;
	
	/// <summary>
	/// Four spawn offsets 10 units around the hero (+x, +z, -x, -z), used by SpawnDefenders; the
	/// array length also sizes the survivor array in CheckDefensorDead.
	/// </summary>
	readonly Vector3[] m_vDefenderPositionOffset = new Vector3[] {new Vector3(10, 0,0),new Vector3(0,0,10), new Vector3(-10,0,0), new Vector3(0,0,-10)};
	const float SPAWN_DEFENDER_INTERVAL = 0.2f;
	
	/// <summary>
	/// Two spawn offsets relative to the tower target, used in CheckDefensorDead; each spawned unit
	/// is stored in m_vEnemyAtTower at the matching index.
	/// </summary>
	readonly Vector3[] m_vDefenderPositionOffsetTower = new Vector3[] {new Vector3(10, 0, 15), new Vector3(-17, 0, 15)};
	/// <summary>
	/// Filled in CheckDefensorDead, then read by OnEndTroopsAttackTower, which sends these units at
	/// the hero, and by CheckBaseWiped, which uses them as targets and as a win condition.
	/// </summary>
	protected BaseEnemy[] m_vEnemyAtTower = null;
	
	/// <summary>
	/// Reinforcement start offsets, added to the hero position at spawn time; index i pairs with
	/// index i of the final offsets below, and SpawnReinforcement refuses to run if the two lengths
	/// differ.
	/// </summary>
	readonly Vector3[] m_vReinforcementPositionStart = new Vector3[] {
		new Vector3(-39.42405f, 0f, 15.66403f), 
		new Vector3(-33.52592f, 0f, 11.98408f), 
		new Vector3(-32.19348f, 0f, 17.76732f), 
		new Vector3(31.91002f, 0f, 9.590252f), 
		new Vector3(31.97054f, 0f, 15.72212f), 
		new Vector3(39.03419f, 0f, 12.47028f),
	};
	/// <summary>
	/// Walk destinations for the reinforcements, also relative to the hero; for example entry 0
	/// walks from (-39.42, 0, 15.66) to (-21.79, 0, -1.88) off the hero, a move of about +17.6 in x
	/// and -17.5 in z.
	/// </summary>
	readonly Vector3[] m_vReinforcementPositionFinal = new Vector3[] {
		new Vector3(-21.79416f, 0f, -1.878466f), 
		new Vector3(-15.89601f, 0f, -5.558416f), 
		new Vector3(-14.56357f, 0f, 0.2248292f), 
		new Vector3(16.99087f, 0f, -7.519392f), 
		new Vector3(17.05138f, 0f, -1.387525f), 
		new Vector3(24.11504f, 0f, -4.639364f),
	};
	/// <summary>
	/// Allied beetles spawned by SpawnReinforcement; GetEnemyGroup and CheckBaseWiped treat the
	/// first half and second half of this array as two groups.
	/// </summary>
	protected BaseEnemy[] m_vReinforcemntEnemies = null;
	
	/// <summary>
	/// Guide line reused by several steps; each step sets its extents, shows it, and hides it again
	/// in the matching end delegate.
	/// </summary>
	protected readonly TutorialLine m_pTutorialLine = new TutorialLine();
	/// <summary>
	/// Unit spawned at (99999, 99999, 99999) in _Init and passed to RemoveDefensor;
	/// OnStartTroopsAttackTower later gives it to the hero as a specific target.
	/// </summary>
	protected BaseEnemy m_pAlien = null;

	/// <summary>
	/// Scene loaded asynchronously by _Init before any tutorial objects are created.
	/// </summary>
	const string SCENE_TO_LOAD = "PrototypeScene";

	public TutorialFirstSteps()
	{
	}
	
	/// <summary>
	/// Creates the instance on first call; the static Finish does nothing until an instance exists.
	/// </summary>
	public static TutorialFirstSteps GetInstance()
	{
		if(m_instance == null)
		{
			m_instance = new TutorialFirstSteps();
		}
		
		return m_instance;
	}
	
	public static void Clear()
	{
		m_instance = null;
	}
	
	public static bool HasInstance()
	{
		return m_instance!=null;
	}
	
	/// <summary>
	/// Entry point: it closes and clears any open tutorial popup and the guide line, then starts
	/// _Init on a new loader object marked DontDestroyOnLoad so the coroutine survives the scene
	/// change. It also marks FirstAttack in player tutorial data and calls
	/// SetTutorialsCompletedAll(false) before loading finishes.
	/// </summary>
	public void Init()
	{
		Player.GetInstance().GetData().SetTutorialData(TUTORIAL_TYPE.FirstAttack, true);
		TutorialPopup pTutorialPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
		if(pTutorialPopup != null)
		{
			pTutorialPopup.Clear();
			pTutorialPopup.Close();
		}
		m_pTutorialLine.Clear();
		
		GameObject pLoaderObj = new GameObject("TutorialFirstSteps_loader");
		m_pLoader = pLoaderObj.AddComponent<MonoBehaviour>();
		GameObject.DontDestroyOnLoad(m_pLoader.gameObject);

		m_pLoader.StartCoroutine(_Init());
		
		DorvenexGameSaver.SetTutorialsCompletedAll(false);
		
		EventsHelper.OnStartLoadTutorial();
	}
	
	/// <summary>
	/// Loading sequence, with yields that spread the work over frames: scene load, enemy base, HUD,
	/// towers, hero, ghost unit, camera, tutorial steps, popups, then the shadow fade. The order
	/// matters: InitializeTutorialSteps reads m_pHero, m_pBattleHud and the loaded buildings, so it
	/// must run after CreateHero and LoadBuildings.
	/// </summary>
	protected IEnumerator _Init()
	{
		//Show loading
		LoadingGamePopup pLoadingGamePopup = UIPopupManager.GetPopup<LoadingGamePopup>(true);
		if(pLoadingGamePopup != null && pLoadingGamePopup.m_tipSystem != null)
		{
			pLoadingGamePopup.m_tipSystem.ShowNextTip();
			pLoadingGamePopup.m_ProgressBar.SetLabelInfo( Lokaki.GetText(133) ); 
		}
		
		// One frame passes before the heavy work, so the loading popup can show.
		yield return null;
		
		// From here on, most steps yield only when pTimer.MayEndFrame returns true, so several
		// steps can share one frame.
		VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(10);
		SpriteRoot pShadow = null;
		float fFadeDur = 0.5f;
		
		//setting main hero to maximus
		Player.GetInstance().GetData().SetCurrentHeroType( HeroType.HERO_MAXIMUS );
		
		// The hero type is set and serialized before the scene load starts.
		Player.SerializeHero();
		LoadingGamePopup pLoadingPopup = UIPopupManager.GetPopup<LoadingGamePopup>(true);
		if(pLoadingPopup != null)
		{
			// The loading popup is detached from its parent and kept across the load so it stays
			// visible; it is destroyed by hand once setup is done.
			pLoadingPopup.transform.parent = null;
			GameObject.DontDestroyOnLoad(pLoadingPopup.gameObject);
		}
		
		AsyncOperation pLoadLevelOperation = Application.LoadLevelAsync(SCENE_TO_LOAD);
		
		// Waits for the async load to finish, polling once per frame.
		while(!pLoadLevelOperation.isDone)
		{
			yield return null;
		}

		//Ignore grid check, or a base will have grid existence error
		GridManager.GetInstance().m_bIgnoreExistence = true;

		//Load first base
		string sBaseToLoad = "{\"_version\": 2, \"BuildingSpeedTower4\": { \"classType\": \"BaseTower\", \"sBuildingId\": \"BuildingSpeedTower4\", \"vPos\": [-5,0,-45], \"iRepairStartTime\": \"-1\", \"eBuildingState\": \"READY\", \"iLevel\": 0, \"eBuildingType\": \"SpeedTower\" }, \"_iBuildCount\": 4, \"BuildingMainHall0\": { \"classType\": \"StoreBuilding\", \"sBuildingId\": \"BuildingMainHall0\", \"vPos\": [20,0,-45], \"iRepairStartTime\": \"-1\", \"eBuildingState\": \"READY\", \"iLevel\": 0, \"eBuildingType\": \"MainHall\" }, \"BuildingExtractorThorium68\": { \"sBuildingId\": \"BuildingExtractorThorium68\", \"vPos\": [25,0,-70], \"eBuildingType\": \"ExtractorThorium\", \"iLevel\": 0, \"iLatestCollectTime\": \"635089859527172126\", \"iResourceCount\": \"0\", \"classType\": \"ResourceColletor\", \"iRemainingProduction\": \"0\", \"iRepairStartTime\": \"-1\", \"eBuildingState\": \"READY\" }, \"BuildingExtractorNano69\": { \"sBuildingId\": \"BuildingExtractorNano69\", \"vPos\": [-5,0,-70], \"eBuildingType\": \"ExtractorNano\", \"iLevel\": 0, \"iLatestCollectTime\": \"635089859483000744\", \"iResourceCount\": \"0\", \"classType\": \"ResourceColletor\", \"iRemainingProduction\": \"0\", \"iRepairStartTime\": \"-1\", \"eBuildingState\": \"READY\" } }\n";
		// Builds the buildings in the JSON string (a speed tower, a main hall and two resource
		// extractors) on TEAM_2; GetTowerTarget and the main hall lookups later find these
		// buildings.
		BaseBuilding[] vLoadedBuildings = SceneBuildingInfo.LoadBuildings(sBaseToLoad, TeamType.TEAM_2, false);
		yield return null;
		
		//Hide Battle HUD view
		m_pBattleHud = PanelControllerBase.GetPanel<BattleHudController>();
		if(m_pBattleHud != null)
		{
			// The HUD root and all its direct children are hidden. Under the skills parent's own
			// parent, only the skills parent is kept, and RecursiveSetActiveParent re-activates
			// the chain from it up to the HUD, so later steps can show just the skills area.
			m_pBattleHud.gameObject.SetActive(false);
			
			Transform tBattleHud = m_pBattleHud.transform;
			int iChildCount = tBattleHud.GetChildCount();
			for(int i=0; i<iChildCount; ++i)
			{
				tBattleHud.GetChild(i).gameObject.SetActive(false);
			}
			
			Transform tSkillsParent = m_pBattleHud.GetBattleSkillsParent();
			if(tSkillsParent != null)
			{
				Transform tParent = tSkillsParent.parent;
				if(tParent != null)
				{
					iChildCount = tParent.GetChildCount();
					for(int i=0; i<iChildCount; ++i)
					{
						Transform tChild = tParent.GetChild(i);
						if(tChild != tSkillsParent)
						{
							tChild.gameObject.SetActive(false);
						}
					}
					UtilityScript.RecursiveSetActiveParent(m_pBattleHud.GetBattleSkillsParent(), true, tBattleHud);
				}
			}
		}
		yield return null;
		
		//Initialize all towers
		DorvenexUtility.SetTowersPacific(true);
		// SetTowersPacific(true) is called before OnInitilizeTowers; OnEndTroopsAttackTower calls
		// SetTowersPacific(false) later.
		GameWorld.GetInstance().OnInitilizeTowers();
		if(pTimer.MayEndFrame(true))
			yield return null;
		
		//Create maximus
		m_pBattleHud.gameObject.SetActive(true);
		CreateHero(HeroType.HERO_MAXIMUS);
		if(pTimer.MayEndFrame(true))
			yield return null;
		m_pBattleHud.gameObject.SetActive(false);
		
		//Create a ghost defensor of ground shake
		m_pAlien = SpawnDefensorMinion(new Vector3(99999, 99999, 99999), false, true);
		GameWorld.GetInstance().m_pUnitsManager.RemoveDefensor(m_pAlien);
		if(pTimer.MayEndFrame(true))
			yield return null;
		
		//Set camera
		m_pSceneCamera = GameWorld.GetInstance().GetMainCamera();
		// The input receiver lives on the camera's follow target; input is locked until the
		// tutorial steps release it.
		m_pInputReceiver = m_pSceneCamera.m_TargetToFollow.GetComponent<CameraInputReceiver>();
		SetSceneInputLocked(true);
		
		//Initialize tutorial steps
		InitializeTutorialSteps();
		if(pTimer.MayEndFrame(true))
			yield return null;
		
		//Open popups
		InitializePopup();
		if(pTimer.MayEndFrame(true))
			yield return null;
		
		//Destroy loading popup
		if(pLoadingPopup != null)
		{
			GameObject.Destroy(pLoadingPopup.gameObject);
		}
		
		//Create shadow to cover scene
		pShadow = CreateShadow();
		yield return null;
		
		//Show First tutorial
		TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(false);
		pPopup.Open();
		
		//set and play bgm of first tutorial
		GameWorld.AddMusicAudioItem("TutorialFirstStepBGM", "TutorialFirstStepBGM");
		DorvenexUtility.PlayBGM("TutorialFirstStepBGM");
		
		EventsHelper.OnStartTutorial();
		
		if(pShadow != null)
		{
			yield return null;
			
			SpawnPool pShadowPool = PoolManager.GetInstance().GetPool<SpawnPool>("ShadowPool");
			VelsaniaFade.DoAlpha( pShadow, EZAnimation.ANIM_MODE.FromTo, 1f, 0f, new EZAnimation.Interpolator(EZAnimation.linear), fFadeDur);
			yield return new WaitForSeconds(fFadeDur);
			pShadowPool.Despawn( pShadow.gameObject);
		}
		
		
		// The loader object is destroyed after 0.1 seconds and the field is cleared, so IsLoading
		// turns false at the end of this coroutine.
		GameObject.Destroy(m_pLoader.gameObject, 0.1f);
		m_pLoader = null;
	}
	
	public bool IsLoading()
	{
		return m_pLoader != null;
	}
	
	/// <summary>
	/// Spawns a black sprite from ShadowPool and places it at the point one unit in front of the UI
	/// camera, mapped through the UI panel manager's transform. Returns null if the pool or the
	/// spawn is missing.
	/// </summary>
	protected SpriteRoot CreateShadow()
	{	
		SpriteRoot pShadow = null;
		
		SpawnPool pShadowPool = PoolManager.GetInstance().GetPool<SpawnPool>("ShadowPool");
		if( pShadowPool != null )
		{
			pShadow = pShadowPool.Spawn<SpriteRoot>();
			if(pShadow != null)
			{
				pShadow.SetColor(Color.black);
				
				Camera pUICamera = UIManager.instance.GetDefaultUICamera().camera;
				Vector3 vCursorPos = Vector3.zero;
				if(pUICamera != null)
				{
					vCursorPos = pUICamera.transform.TransformPoint(new Vector3(0,0,1));
				}
				vCursorPos = UIPanelManager.instance.transform.TransformPoint(vCursorPos);
				pShadow.GetTransform().position = vCursorPos;
			}
		}
		
		return pShadow;
	}
	
	/// <summary>
	/// Builds a pool of one hero, spawns it on TEAM_1 at HERO_POSITION_INITIAL and makes it
	/// invincible. Its first skill is raised to level 10, the HUD and GameWorld are told about the
	/// hero, and its behaviours are stopped so it stands idle until a tutorial step directs it. If
	/// GetHeroData returns null, .Value throws before anything spawns.
	/// </summary>
	protected void CreateHero(HeroType eHero)
	{
		UnitsFactory.CreateHeroPool(1, 1, eHero);
		HeroInfo pHeroInfo = HeroInfo.CreateDefaultHero( eHero, -1 );
		
		
		UnitData? pUnitData = GameDataReader.GetHeroData(eHero);
		m_pHero = UnitsFactory.SpawnHero(eHero, TeamType.TEAM_1, HERO_POSITION_INITIAL, pUnitData.Value, pHeroInfo, false, true );
		if(m_pHero)
		{
			m_pHero.SetIsInvencible(true);
			m_pHero.SetHeroInfo(pHeroInfo);
			m_pHero.Initialize();
			m_pHero.m_bNoSoundOnInitialize = false;
			m_pHero.LoadSounds();
			
			HeroInfo.SkillInfo[] vSkills = pHeroInfo.GetAllSkillInfo();
	        // Index 0 is also the skill whose icon InitializeTutorialSteps keeps on screen and
	        // whose animation CheckDefensorDead waits for.
	        vSkills[0].SetLevel(10);
	
		
			m_pHero.InitializeSkills(vSkills);
			m_pBattleHud.SetHeroInfo(pHeroInfo);
			GameWorld.GetInstance().SetMainHero(m_pHero);	
			m_pHero.StopBehaviours(true);
			
		}
		else
		{
			Debug.LogError("NAAAAAAAAAAAAAAAAAAAAAO");	
		}
	}
	
	/// <summary>
	/// Adds the FirstAttack, InstructionsMoveHero, InstructionsUseSkill, InstructionsMoveTroop and
	/// Victory blocks to the popup, in that order, and hooks callbacks onto steps by fixed index.
	/// The indices require block lengths of at least 4, 1, 7, 5 and 7. Nothing is set up if the
	/// tutorial popup is missing.
	/// </summary>
	protected void InitializeTutorialSteps()
	{
		TutorialPopup pTutorialPopup = UIPopupManager.GetPopup<TutorialPopup>(false);
		if(pTutorialPopup == null)
		{
			return;
		}
		
		TutorialSettings[] vSettings = null;
		vSettings = TutorialSettingsFactory.GetInstance().GetTutorialBlock(TUTORIAL_TYPE.FirstAttack);
		pTutorialPopup.AddTutorialStep(vSettings);
		vSettings[0].SetStartDelegate(CameraMoveToHero);
		vSettings[3].SetStartDelegate(CameraMoveToEnemyBase); //Instructions_Center
		vSettings[vSettings.Length-1].SetEndDelegate(OnEndFirstTutorial); //Victory_Hint6
		vSettings[vSettings.Length-1].SetStartDelegate(CameraMoveBackToHero);
		
		vSettings = TutorialSettingsFactory.GetInstance().GetTutorialBlock(TUTORIAL_TYPE.InstructionsMoveHero);
		pTutorialPopup.AddTutorialStep(vSettings);
		vSettings[0].SetStartDelegate(OnStartMoveTutorial);
		vSettings[0].SetEndDelegate(OnEndMoveTutorial);
			
		vSettings = TutorialSettingsFactory.GetInstance().GetTutorialBlock(TUTORIAL_TYPE.InstructionsUseSkill);
		pTutorialPopup.AddTutorialStep(vSettings);
		vSettings[0].SetStartDelegate(OnStartSpawnDefensor); //InstructionsUSE_PlayerAttacked
		vSettings[2].SetStartDelegate(CameraToHeroAndZoomBy, new float[]{0.5f, 15f}); //InstructionsUSE_DefenderAlarm
		vSettings[3].SetStartDelegate(OnStartUseSkillTutorial); //InstructionsUSE_Hint1
		vSettings[3].SetEndDelegate(OnEndUseSkillTutorial);
		TutorialSettings pStepUseSkill = vSettings[3];
		SkillIcon pQuake = null;
		// Of all skill icons, only the one matching the hero's first skill is kept; the parents of
		// the others are moved to float.MaxValue so they are off screen. The code after this loop
		// assumes a matching icon was found.
		SkillIcon[] vSkillIcons = m_pBattleHud.GetSkillIcons();
		SkillType pSkillType = m_pHero.GetHeroInfo().GetAllSkillInfo()[0].GetSkillType();
		for(int i=0; i<vSkillIcons.Length; ++i)
		{
			if(vSkillIcons[i] != null)
			{
				if(vSkillIcons[i].GetSkillType() == pSkillType)
				{
					pQuake = vSkillIcons[i];
				}
				else
				{
					//disable icon
					if(vSkillIcons[i].transform.parent != null)
						vSkillIcons[i].transform.parent.transform.position = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				}
			}
		}
		m_pSkillInfoToUse = new HeroInfo.SkillInfo(pQuake.GetSkillType(), pQuake.GetSkillLevel());
		// The use-skill hint arrow points at the kept skill icon.
		pStepUseSkill.SetArrowTargets(new TutorialArrowSetting(pQuake.transform,TutorialArrow.ARROW_POSITION.TOP));
		
		vSettings[4].SetStartDelegate(OnStartWaitEnemyDie); //InstructionsUSE_WaitEnemyDie
		vSettings[6].SetStartDelegate(OnStartSpawnReinforcement); //InstructionsUSE_SpawnReinforcement
		
		vSettings[vSettings.Length - 1].SetEndDelegate(OnEndInstructionsMoveHero);
		
		vSettings = TutorialSettingsFactory.GetInstance().GetTutorialBlock(TUTORIAL_TYPE.InstructionsMoveTroop);
		pTutorialPopup.AddTutorialStep(vSettings);
		vSettings[0].SetStartDelegate(OnStartInstructionsMoveTroopTutorial); //InstructionsMoveTroop_Hint1
		
		vSettings[1].SetStartDelegate(OnStartTroopsAttackTower); //InstructionsMoveTroop_Hint2
		vSettings[1].SetEndDelegate(OnEndTroopsAttackTower);
		vSettings[2].SetStartDelegate(OnStartCameraFocusMainHall); //InstructionsMoveTroop_Hint3
		vSettings[3].SetStartDelegate(OnStartHeroAttackMainHall); //InstructionsMoveTroop_Hint4
		vSettings[3].SetEndDelegate(OnEndHeroAttackMainHall); //InstructionsMoveTroop_Hint4
		TutorialSettings pStepMainHall = vSettings[1];
		// Step 1 of the troop block points at the tower target 15 units up, and step 3 points at
		// the main hall 25 units up.
		BaseBuilding pTowerTarget = GetTowerTarget();
		pStepMainHall.SetArrowTargets(new TutorialArrowSetting(pTowerTarget.GetTransform(), TutorialArrow.ARROW_POSITION.TOP, new Vector3(0, 15, 0)));
		pStepMainHall = vSettings[3];
		pTowerTarget = BuildingsInfoManager.GetInstance().GetFirstBuilding( BUILDING_TYPE.MainHall );
		pStepMainHall.SetArrowTargets(new TutorialArrowSetting(pTowerTarget.GetTransform(), TutorialArrow.ARROW_POSITION.TOP, new Vector3(0, 25, 0)));
		vSettings[4].SetStartDelegate(OnStartWaitBaseWipe); //InstructionsMoveTroop_WaitBaseWipe
		
		vSettings = TutorialSettingsFactory.GetInstance().GetTutorialBlock(TUTORIAL_TYPE.Victory);
		pTutorialPopup.AddTutorialStep(vSettings);
		vSettings[0].SetStartDelegate(OnStartVictoryTutorial); //Victory_Hint1
		vSettings[0].SetStartDelegate(CameraToHeroAndZoomBy, new float[]{0.6f, -20f});
		vSettings[1].SetStartDelegate(OnStartVictoryAnimateHeroLevelUp); //Victory_Hint2
		vSettings[2].SetStartDelegate(OnStartVictoryWaitLevelUpPopup);
		vSettings[3].SetStartDelegate(CameraToHeroAndZoomBy, new float[]{0.6f, 50f});
		vSettings[6].SetStartDelegate(OnStartVictoryWaitVictoryPopup);
		vSettings[vSettings.Length-1].SetEndDelegate(OnEndVictoryTutorial);
	}
	
	/// <summary>
	/// Activates and then deactivates the level-up and victory popups in the same call, so each has
	/// been active once before the victory steps open them.
	/// </summary>
	protected void InitializePopup()
	{
		//Record level up popup
		UIPopup pPopup = UIPopupManager.GetPopup<HeroLevelUpPopup>(false);
		if(pPopup != null)
		{
			pPopup.gameObject.SetActive(true);
			pPopup.gameObject.SetActive(false);
		}
		
		//Record victory popup
		pPopup = UIPopupManager.GetPopup<WinBattlePopup>(false);
		if(pPopup != null)
		{
			pPopup.gameObject.SetActive(true);
			pPopup.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Flies the camera target along a 5-second quadratic Bezier from CAMERA_POSITION_INIT to the
	/// hero, bending through CAMERA_POSITION_ARC_CONTROL, while zoom goes linearly from -195 to
	/// -220. Camera bounds are off during the flight and come back in OnEndCameraMoveToHero, which
	/// also finishes the step. The hero is hidden and then shown by Scheduler at 5 - 0.5 = 4.5
	/// seconds.
	/// </summary>
	protected void CameraMoveToHero()
	{
		m_pInputReceiver.SetBoundsEnabled(false);

		Vector3 vStartPos = CAMERA_POSITION_INIT;
		Vector3 vEndPos = GetHeroCurrentPosition();
		Vector3 vControl2 = CAMERA_POSITION_ARC_CONTROL;
		VelsaniaAnimatePositionBezier pAnim = VelsaniaAnimatePositionBezier.Do(m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.FromTo, 
			vStartPos, 
			vEndPos, 
			vControl2, 
			new EZAnimation.Interpolator(EZAnimation.quadraticInOut), 
			CAMERA_TRANSLATE_DURATION_INIT,0,null,
			OnEndCameraMoveToHero );
		// The control point is set again as an absolute position after Do.
		pAnim.SetAbsoluteControlPosition(vControl2);
		
		AnimateFloatValue.Do(m_pSceneCamera,
			EZAnimation.ANIM_MODE.FromTo, 
			CAMERA_ZOOM_INIT,
			CAMERA_ZOOM_HERO_FOCUS,
			new EZAnimation.Interpolator(EZAnimation.linear),
			CAMERA_TRANSLATE_DURATION_INIT);
		
		//Hide hero
		m_pHero.gameObject.SetActive(false);
		//Show hero before camera move ended
		Scheduler.Execute(ShowHero, CAMERA_TRANSLATE_DURATION_INIT - 0.5f);
	}
	
	/// <summary>
	/// Reveals the hero near the end of the opening flight: sound, health bar, facing the tower
	/// target if there is one, a spawn particle from SpawnHeroPool, and a skin update.
	/// </summary>
	protected void ShowHero()
	{
		m_pHero.gameObject.SetActive(true);
		m_pHero.PlaySound(ENEMIES_SOUND_LIST.BORN);
		m_pHero.UpdateHealthBarView(true);
		BaseBuilding pTower = GetTowerTarget();
		if(pTower != null)
		{
			m_pHero.GetTransform().LookAt(pTower.GetTransform());
		}
		
		SpawnPool pSpawnHeroPool = PoolManager.GetInstance().GetPool<SpawnPool>("SpawnHeroPool");
		if(pSpawnHeroPool != null)
		{
			pSpawnHeroPool.Spawn<ParticlePoolObject>(m_pHero.GetTransform().position);
		}
		
		m_pHero.UpdateSkin();
	}
	
	protected void OnEndCameraMoveToHero(EZAnimation pAnim)
	{
		Finish("FirstAttack_CameraMove");
		m_pInputReceiver.SetBoundsEnabled(true);
	}
	
	/// <summary>
	/// Pans and zooms (to -180) over 0.75 s from wherever the camera target is now; the end
	/// callback finishes the FirstAttack_CameraShowEnemyBase step.
	/// </summary>
	protected void CameraMoveToEnemyBase()
	{
		Vector3 vEndPos = CAMERA_POSITION_ENEMY_BASE;
		AnimatePosition pAnim = AnimatePosition.Do(	m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.To, 
			vEndPos, 
			new EZAnimation.Interpolator(EZAnimation.quadraticOut), 
			CAMERA_TRANSLATE_DURATION_ENEMY_BASE,0,null,
			OnEndCameraMoveToEnemyBase);
		
		AnimateFloatValue pZoomAnim = AnimateFloatValue.Do(	m_pSceneCamera,
			EZAnimation.ANIM_MODE.To, 
			CAMERA_ZOOM_ENEMY_BASE,
			new EZAnimation.Interpolator(EZAnimation.quadraticOut),
			CAMERA_TRANSLATE_DURATION_ENEMY_BASE
			);
	}
	
	protected void OnEndCameraMoveToEnemyBase(EZAnimation pAnim)
	{
		Finish("FirstAttack_CameraShowEnemyBase");
	}
	
	/// <summary>
	/// Reads the hero position when the step starts; the animation does not follow the hero if it
	/// moves afterwards.
	/// </summary>
	protected void CameraMoveBackToHero()
	{
		Vector3 vEndPos = GetHeroCurrentPosition();
		AnimatePosition pAnim = AnimatePosition.Do(	m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.To, 
			vEndPos, 
			new EZAnimation.Interpolator(EZAnimation.quadraticOut), 
			CAMERA_TRANSLATE_DURATION_BACK_TO_HERO,0,null,
			OnEndCameraMoveBackToHero);
		
		AnimateFloatValue pZoomAnim = AnimateFloatValue.Do(	m_pSceneCamera,
			EZAnimation.ANIM_MODE.To, 
			CAMERA_ZOOM_HERO_FOCUS,
			new EZAnimation.Interpolator(EZAnimation.quadraticOut),
			CAMERA_TRANSLATE_DURATION_BACK_TO_HERO
			);
	}
	
	protected void OnEndCameraMoveBackToHero(EZAnimation pAnim)
	{
		Finish("FirstAttack_CameraBackToHero");
	}
	
	/// <summary>
	/// Turns off the grid existence bypass that _Init enabled before loading the base.
	/// </summary>
	protected void OnEndFirstTutorial()
	{
		GridManager.GetInstance().m_bIgnoreExistence = false;
	}
	
	/////////////////////////////////////////////////
	
	protected void OnStartMoveTutorial()
	{
		//Show a line from hero to main hall
		ShowHeroAttackLine();
		
		//Move camera to show hero and target move
		CameraMoveToShowAttack();
		
		// Camera movement is locked through SetLockMovement while the move hint shows, and
		// OnEndMoveTutorial unlocks it.
		SetSceneInputEnabled(false);
	}
	
	/// <summary>
	/// Separate from SetSceneInputLocked: this toggles the receiver's movement lock and fetches the
	/// receiver again from GameWorld, while the other toggles the component's enabled flag.
	/// </summary>
	private void SetSceneInputEnabled(bool bEnabled)
	{
		CameraInputReceiver pInputReceiver = GameWorld.GetInstance().GetMainCamera().m_TargetToFollow.GetComponent<CameraInputReceiver>();
		pInputReceiver.SetLockMovement(!bEnabled);
	}
	
	/// <summary>
	/// Draws the guide line from the hero to the tower target (or the main hall if there is no
	/// tower) with zero inset at both ends, and gives the hero that building as a specific target.
	/// Does nothing if no such building exists.
	/// </summary>
	protected void ShowHeroAttackLine()
	{
		BaseBuilding pTargetBuilding = GetTowerTarget();
		if(pTargetBuilding == null)
		{
			return;
		}
		Vector3 vHeroPos = GetHeroCurrentPosition();
		Vector3 vHallPos = pTargetBuilding.GetTransform().position;
		float fDistToHero = 0f;
		float fDistToHall = 0f;
		m_pTutorialLine.SetLineExtents(vHeroPos, vHallPos, fDistToHero, fDistToHall, 1f);
		m_pTutorialLine.SetVisible(true);
		m_pHero.SetSpecificTarget(pTargetBuilding);
	}
	
	protected void CameraMoveToShowAttack()
	{
		Vector3 vEndPos = CAMERA_POSITION_MOVE_HERO;
		AnimatePosition pAnim = AnimatePosition.Do(	m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.To, 
			vEndPos, 
			new EZAnimation.Interpolator(EZAnimation.quadraticOut), 
			CAMERA_TRANSLATE_DURATION_MOVE_HERO,0,null,
			OnEndCameraMoveToShowAttack);
		
		AnimateFloatValue pZoomAnim = AnimateFloatValue.Do(	m_pSceneCamera,
			EZAnimation.ANIM_MODE.To, 
			CAMERA_ZOOM_HERO_FOCUS,
			new EZAnimation.Interpolator(EZAnimation.quadraticOut),
			CAMERA_TRANSLATE_DURATION_MOVE_HERO
			);
	}
	
	protected void OnEndCameraMoveToShowAttack(EZAnimation pAnim)
	{
		
	}
	
	/// <summary>
	/// Restores camera movement and hides the line that OnStartMoveTutorial showed.
	/// </summary>
	protected void OnEndMoveTutorial()
	{
		SetSceneInputEnabled(true);
		
		m_pTutorialLine.SetVisible(false);
	}
	
	///////////////////////////////////////////////
	
	protected void OnStartSpawnDefensor()
	{
		//Camera focus to hero
		CameraFocusToHero(CAMERA_TRANSLATE_HERO_FOCUS_BATTLE, new EZAnimation.Interpolator(EZAnimation.quadraticOut), CAMERA_ZOOM_HERO_FOCUS_BATTLE);
		
		// The hero's target is cleared and its behaviours stopped, so it stands still while the
		// defenders appear around it.
		m_pHero.SetSpecificTarget(null);
		m_pHero.StopBehaviours(true);
		
		//spawn defensor after skill finish
		Scheduler.Execute(SpawnDefenders());
	}
	
	/// <summary>
	/// Waits the 0.75 s camera focus first, then spawns one minion per offset around the hero's
	/// position at that moment, each facing the hero. A physics step and 0.2 s pass between spawns,
	/// so four spawns end roughly 0.75 + 4 × 0.2 = 1.55 s after the start; a failed spawn skips its
	/// wait.
	/// </summary>
	protected IEnumerator SpawnDefenders()
	{
		yield return new WaitForSeconds(CAMERA_TRANSLATE_HERO_FOCUS_BATTLE);
		
		Vector3 vHeroPos = GetHeroCurrentPosition();
		for(int i=0; i<m_vDefenderPositionOffset.Length; ++i)
		{
			Vector3 vPos = vHeroPos + m_vDefenderPositionOffset[i];
			BaseEnemy pEnemy = SpawnDefensorMinion(vPos, true);
			if(pEnemy != null)
			{
				pEnemy.InitializeOnBattle();
				pEnemy.GetTransform().LookAt(vHeroPos);
				yield return new WaitForFixedUpdate();
				
				yield return new WaitForSeconds(SPAWN_DEFENDER_INTERVAL);
			}
		}
	}
	
	/// <summary>
	/// Fades the skills area in and freezes the camera, both by disabling the receiver and by
	/// locking its movement.
	/// </summary>
	protected void OnStartUseSkillTutorial()
	{
		//SET camera can't move
		//Show skill area
		SetSkillsAreaVisible(true, true);
		SetSceneInputLocked(true);
		SetSceneInputEnabled(false);
	}
	
	/// <summary>
	/// Undoes OnStartUseSkillTutorial; the fade-out ends in OnEndHideSkillsArea, which deactivates
	/// the HUD.
	/// </summary>
	protected void OnEndUseSkillTutorial()
	{
		//Hide skill area
		SetSkillsAreaVisible(false, true);
		
		//Renable camera movement
		SetSceneInputEnabled(true);
		SetSceneInputLocked(false);
	}
	
	protected void OnStartWaitEnemyDie()
	{
		Scheduler.Execute(CheckDefensorDead());
	}
	
	/// <summary>
	/// Collects every defender minion still registered, waits for the ground-shake clip (or 0.5 s),
	/// and then, once per frame, steers the idle hero at any survivor until none is alive. It then
	/// shows two new defenders at the tower with camera moves and finishes the wait step. The
	/// survivor array is sized by the four spawn offsets.
	/// </summary>
	protected IEnumerator CheckDefensorDead()
	{
		//Find defensors
		BaseEnemy[] vEnemies = new BaseEnemy[m_vDefenderPositionOffset.Length];
		List<BaseUnity> pList = GameWorld.GetInstance().m_pUnitsManager.GetDefensors();
		int iCount = 0;
		for(int i=0; i<pList.Count; ++i)
		{
			if(pList[i] != null)
			{
				if(pList[i] is BaseEnemy)
				{
					BaseEnemy pEnemy = (BaseEnemy)pList[i];
					if(pEnemy.m_EnemyType == EnemyType.ENEMY_DEFENDER_MINION)
					{
						vEnemies[iCount++] = pEnemy;
					}
				}
			}
		}
		
		//Hero's skill animation
		AnimationClip pAnim = m_pHero.GetAnimation().GetClip("Skill_GroundShake");
		if(pAnim != null)
		{
			yield return new WaitForSeconds(pAnim.length);
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		bool bHasSurvivor = false;
		do
		{
			yield return null;
			bHasSurvivor = false;
			for(int i=0; i<vEnemies.Length; ++i)
			{
				if(vEnemies[i] != null && vEnemies[i].IsAlive() == true)
				{
					bHasSurvivor = true;
					// The hero is redirected only when it is not seeking and has no enemy target,
					// and the 0.75 s wait keeps it from being retargeted every frame.
					if(!m_pHero.IsSeeking())
					{
						if(m_pHero.TargetUnity == null || m_pHero.TargetUnity.GetUnityType() != UnityType.Enemy)
						{
							m_pHero.SetSpecificTarget(vEnemies[i]);
							m_pHero.FINDAction(vEnemies[i]);
							yield return new WaitForSeconds(0.75f);
						}
					}
				}
			}
		}while(bHasSurvivor == true);
		
		m_pHero.StopBehaviours(true);
		
		//Camera zooming out
		yield return new WaitForSeconds(0.5f);
		// Stops the hero, then moves the camera to the tower target over 1 s with input locked,
		// spawns the tower defenders, and moves the camera back to the midpoint between its
		// earlier position and the tower.
		BaseBuilding pBuilding = GetTowerTarget();
		
		Vector3 vTowerPos = pBuilding.GetTransform().position;
		m_vEnemyAtTower = new BaseEnemy[m_vDefenderPositionOffsetTower.Length];
		Vector3 vPrevCameraPos = m_pSceneCamera.m_TargetToFollow.position;
		SetSceneInputLocked(true);
		
		//Spawn defensor
		vPrevCameraPos = m_pSceneCamera.m_TargetToFollow.position;
		
		AnimatePosition.Do(	m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.To, 
			pBuilding.GetTransform().position, 
			new EZAnimation.Interpolator(EZAnimation.quadraticInOut),
			CAMERA_TRANSLATE_DURATION_SHOW_ENEMY
			);
		AnimateFloatValue.Do(	m_pSceneCamera,
			EZAnimation.ANIM_MODE.To, 
			CAMERA_ZOOM_SHOW_ENEMY,
			new EZAnimation.Interpolator(EZAnimation.quadraticInOut),
			CAMERA_TRANSLATE_DURATION_SHOW_ENEMY
			);
		
		//zoom to building
		yield return new WaitForSeconds(CAMERA_TRANSLATE_DURATION_SHOW_ENEMY);
		
		//renable input
		SetSceneInputLocked(false);
		
		for(int i=0; i<m_vDefenderPositionOffsetTower.Length; ++i)
		{
			Vector3 vPos = vTowerPos + m_vDefenderPositionOffsetTower[i];
			BaseEnemy pEnemy = SpawnDefensorMinion(vPos, true);
			if(pEnemy != null)
			{
				pEnemy.InitializeOnBattle();
				pEnemy.GetTransform().LookAt(m_pHero.GetTransform());
				((CapsuleCollider)pEnemy.GetCollider()).radius = 1;
				yield return new WaitForFixedUpdate();
				
				yield return new WaitForSeconds(SPAWN_DEFENDER_INTERVAL);
			}
			
			// Stored even when null, so m_vEnemyAtTower always has one slot per tower offset.
			m_vEnemyAtTower[i] = pEnemy;
		}
		
		//zoom back and wait
		yield return new WaitForSeconds(CAMERA_TRANSLATE_DURATION_SHOW_ENEMY);
		//disable input
		SetSceneInputLocked(true);
		AnimatePosition.Do(m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.To, 
			UtilityScript.Vector3Center(vPrevCameraPos, m_pSceneCamera.m_TargetToFollow.position), 
			new EZAnimation.Interpolator(EZAnimation.quadraticInOut),
			CAMERA_TRANSLATE_DURATION_SHOW_ENEMY
			);
		yield return new WaitForSeconds(CAMERA_TRANSLATE_DURATION_SHOW_ENEMY);
		
		//re-enable input
		SetSceneInputLocked(false);
		
		Finish("InstructionsUseSkill_WaitEnemyDie");
	}
	
	protected void OnStartSpawnReinforcement()
	{
		Scheduler.Execute(SpawnReinforcement());
	}
	
	/// <summary>
	/// Spawns one allied beetle per start offset around the hero and sends each to its paired final
	/// offset; OnFinishGotoStopEnemy stops each beetle when it arrives. It polls every 0.25 s until
	/// no beetle is moving, waits another 0.25 s, then finishes the step.
	/// </summary>
	protected IEnumerator SpawnReinforcement()
	{
		if(m_vReinforcementPositionStart.Length != m_vReinforcementPositionFinal.Length)
		{
			Debug.LogError("Please check m_vReinforcementPositionStart (" + m_vReinforcementPositionStart.Length + ") and m_vReinforcementPositionFinal (" + m_vReinforcementPositionFinal.Length + ") Length! they must be the same.");
			yield break;
		}
		
		Vector3 vHeroPos = GetHeroCurrentPosition();
		VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(30);
		
		m_vReinforcemntEnemies = new BaseEnemy[m_vReinforcementPositionStart.Length];
		for(int i=0; i<m_vReinforcementPositionStart.Length; ++i)
		{
			BaseEnemy pEnemy = SpawnBeetle(m_vReinforcementPositionStart[i] + vHeroPos);
			if(pEnemy != null)
			{
				m_vReinforcemntEnemies[i] = pEnemy;
				pEnemy.SetDestination( null, m_vReinforcementPositionFinal[i]+vHeroPos);
				pEnemy.AddOnFinishGOTODelegate(OnFinishGotoStopEnemy);
				
				// With a timing checker of 30 here, several beetles can spawn in the same frame.
				if(pTimer.MayEndFrame(true))
					yield return null;
			}
		}
		
		bool bIsMoving = false;
		do
		{
			yield return new WaitForSeconds(0.25f);
			bIsMoving = false;
			for(int i=0; i<m_vReinforcemntEnemies.Length; ++i)
			{
				if(m_vReinforcemntEnemies[i] != null && m_vReinforcemntEnemies[i].IsMoving())
				{
					bIsMoving = true;
					break;
				}
			}
		}while(bIsMoving);
		yield return new WaitForSeconds(0.25f);
		
		Finish("InstructionsUseSkill_SpawnReinforcement");
	}
	
	protected void OnFinishGotoStopEnemy(BaseEnemy pEnemy)
	{
		pEnemy.StopBehaviours(true);
	}
	
	/// <summary>
	/// End of the use-skill block: hands camera input back to the player.
	/// </summary>
	protected void OnEndInstructionsMoveHero()
	{
		SetSceneInputLocked(false);
	}
	
	protected void OnStartInstructionsMoveTroopTutorial()
	{
		SetSceneInputLocked(true);
	}
	
	/// <summary>
	/// Unlocks input, marks the tower target on every beetle without ordering an attack yet, and
	/// points the hero at the off-map ghost unit. It then draws the guide line from a random beetle
	/// of the first half-group to the tower; if that pick is null, the line starts at the world
	/// origin.
	/// </summary>
	protected void OnStartTroopsAttackTower()
	{
		SetSceneInputLocked(false);
		
		BaseBuilding pTowerTarget = GetTowerTarget();
		
		//ASSIGN TROOP TO ATTACK Target
		if(m_vReinforcemntEnemies != null)
		{
			for(int i=0; i<m_vReinforcemntEnemies.Length; ++i)
			{
				if(m_vReinforcemntEnemies[i] != null)
				{
					m_vReinforcemntEnemies[i].SetSpecificTarget(pTowerTarget);
				}
			}
		}
		
		BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding( BUILDING_TYPE.MainHall );
		m_pHero.StopBehaviours(true);
		m_pHero.SetSpecificTarget(m_pAlien);
		
		BaseEnemy[] vEnemies = GetEnemyGroup(0);
		Vector3 vStart = Vector3.zero;
		Vector3 vEnd = pTowerTarget.GetTransform().position;
		float fDistToHero;
		BaseEnemy pEnemy = UtilityScript.GetRandomValue(vEnemies);
		if(pEnemy != null)
		{
			vStart = pEnemy.transform.position;
		}
		fDistToHero = 0f;
		float fDistToBase = 0f;
		m_pTutorialLine.SetLineExtents(vStart, vEnd, fDistToHero, fDistToBase, 1f);
		m_pTutorialLine.SetVisible(true);
	}
	
	/// <summary>
	/// Locks input, hides the line, and starts the actual fight: beetles attack the tower, the hero
	/// targets the main hall, towers stop being pacific, and the tower defenders leave their
	/// current behaviour to chase the hero.
	/// </summary>
	protected void OnEndTroopsAttackTower()
	{
		SetSceneInputLocked(true);
		
		m_pTutorialLine.SetVisible(false);
		
		BaseBuilding pTowerTarget = GetTowerTarget();
		
		//ASSIGN TROOP TO ATTACK Target
		if(m_vReinforcemntEnemies != null)
		{
			for(int i=0; i<m_vReinforcemntEnemies.Length; ++i)
			{
				if(m_vReinforcemntEnemies[i] != null)
				{
					m_vReinforcemntEnemies[i].FINDAction(pTowerTarget);
				}
			}
		}
		
		m_pHero.StopBehaviours(true);
		BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding( BUILDING_TYPE.MainHall );
		m_pHero.SetSpecificTarget(pBuilding);

		DorvenexUtility.SetTowersPacific(false);
		
		//make defensors attack hero
		if(m_vEnemyAtTower != null)
		{
			for(int i=0; i<m_vEnemyAtTower.Length; ++i)
			{
				if(m_vEnemyAtTower[i] != null)
				{
					m_vEnemyAtTower[i].BackBehaviour(false);
					m_vEnemyAtTower[i].FINDAction(m_pHero);
				}
			}
		}
	}
	
	/// <summary>
	/// Zooms to -270 with quadraticInOut and pans to CAMERA_POSITION_ENEMY_MAIN_HALL with
	/// quadraticOut, both over 0.75 s; no completion callback is set.
	/// </summary>
	protected void OnStartCameraFocusMainHall()
	{
		AnimateFloatValue.Do( m_pSceneCamera, 
			EZAnimation.ANIM_MODE.To,
			CAMERA_ZOOM_ENEMY_MAIN_HALL,
			new EZAnimation.Interpolator(EZAnimation.quadraticInOut), 
			CAMERA_TRANSLATE_DURATION_ENEMY_MAIN_HALL);
		AnimatePosition pAnim = AnimatePosition.Do(	m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.To, 
			CAMERA_POSITION_ENEMY_MAIN_HALL, 
			new EZAnimation.Interpolator(EZAnimation.quadraticOut), 
			CAMERA_TRANSLATE_DURATION_ENEMY_MAIN_HALL,0,null);
	}
	
	/// <summary>
	/// Unlocks input, draws the guide line from the hero to the main hall if one exists, and shows
	/// a talk balloon with localized text 743 over the hero.
	/// </summary>
	protected void OnStartHeroAttackMainHall()
	{
		SetSceneInputLocked(false);
		BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding( BUILDING_TYPE.MainHall );
		if(pBuilding != null)
		{
			Vector3 vHeroPos = m_pHero.GetTransform().position;
			Vector3 vHallPos = pBuilding.GetTransform().position;
			float fDistToHero = 0f;
			float fDistToHall = 0f;
			m_pTutorialLine.SetLineExtents(vHeroPos, vHallPos, fDistToHero, fDistToHall, 1f);
			m_pTutorialLine.SetVisible(true);
		}
		m_pHero.SetTalkBalloon(Lokaki.GetText(743));
	}
	
	/// <summary>
	/// Fades the skills area in, and clears the balloon and line. If the hero has no target at this
	/// point, it is told to do nothing.
	/// </summary>
	protected void OnEndHeroAttackMainHall()
	{
		SetSkillsAreaVisible(true, true);
		if(m_pHero.TargetUnity == null)
		{
			m_pHero.SetSpecificTarget(null);
			m_pHero.DONOTHINGAction();
		}
		m_pHero.SetTalkBalloon(null);
		m_pTutorialLine.SetVisible(false);
	}
	
	protected void OnStartWaitBaseWipe()
	{
		//Wait all reinforcements are dead
		Scheduler.Execute(CheckBaseWiped());
	}
	
	/// <summary>
	/// Each 0.25 s, any beetle without a live target gets one from this list: the tower defenders
	/// followed by the main hall (3 entries with 2 defenders). With 6 beetles, iHalf is 3: beetles
	/// 0-2 search from index 0, so they go for the defenders first, and beetles 3-5 search from the
	/// last index, wrapping, so the order is hall, defender 0, defender 1. The loop ends when every
	/// building in the units manager and every tower defender is dead.
	/// </summary>
	protected IEnumerator CheckBaseWiped()
	{
		if(m_vReinforcemntEnemies == null)
		{
			yield break;
		}
		BaseBuilding[] vBuildings = GameWorld.GetInstance().m_pUnitsManager.GetBuildingsArray();
		BaseUnity[] vTargets = new BaseUnity[m_vEnemyAtTower.Length+1];
		for(int i=0; i<m_vEnemyAtTower.Length; ++i)
		{
			vTargets[i] = m_vEnemyAtTower[i];
		}
		vTargets[vTargets.Length-1] = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
		
		bool bBaseWiped = false;
		do
		{
			yield return new WaitForSeconds(0.25f);
			int iHalf = m_vReinforcemntEnemies.Length/2;
			for(int i=0; i<m_vReinforcemntEnemies.Length; ++i)
			{
				int iIndexToFocus = 0;
				if(m_vReinforcemntEnemies[i] != null)
				{
					if(m_vReinforcemntEnemies[i].TargetUnity == null || m_vReinforcemntEnemies[i].TargetUnity.IsDead())
					{
						if(i < iHalf)
						{
							iIndexToFocus = 0;
						}
						else
						{
							iIndexToFocus = (vTargets.Length-1);
						}
						//Find possible target
						bool bFound = false;
						for(int iTarget=0; iTarget<vTargets.Length; ++iTarget)
						{
							// Modulo wrap example: iIndexToFocus 2 and iTarget 1 with 3 targets
							// gives (2 + 1) % 3 = 0.
							int iIndex = (iIndexToFocus + iTarget)%(vTargets.Length);
							if(vTargets[iIndex] != null && !vTargets[iIndex].IsDead())
							{
								m_vReinforcemntEnemies[i].SetSpecificTarget(null);
								m_vReinforcemntEnemies[i].FINDAction(vTargets[iIndex]);
								bFound = true;
								break;
							}
						}
						//Has no target, just stop
						if(!bFound)
						{
							m_vReinforcemntEnemies[i].SetSpecificTarget(null);
							// No live target is left, so the beetle gets an explicit null target.
							m_vReinforcemntEnemies[i].FINDAction((TargetUnit)null);
						}
					}
				}
			}
			bBaseWiped = true;
			for(int i=0; i<vBuildings.Length; ++i)
			{
				if(vBuildings[i] != null && !vBuildings[i].IsDead())
				{
					bBaseWiped = false;
					break;
				}
			}
			
			if(bBaseWiped && m_vEnemyAtTower != null)
			{
				for(int i=0; i<m_vEnemyAtTower.Length; ++i)
				{
					if(m_vEnemyAtTower[i] != null && !m_vEnemyAtTower[i].IsDead())
					{
						bBaseWiped = false;
						break;
					}
				}
			}
		}while(!bBaseWiped);
		
		// Both names are finished in separate calls, so the hint step and the wait step are each
		// closed.
		Finish("InstructionsMoveTroop_Hint1");
		Finish("InstructionsMoveTroop_WaitBaseWipe");
	}
	
	//Victory
	protected void OnStartVictoryTutorial()
	{
		SetSceneInputLocked(true);
	}
	
	protected void OnStartVictoryAnimateHeroLevelUp()
	{
	}
	
	/// <summary>
	/// Opens the level-up popup for the hero, showing level 1 and a difference from 0 to 1.
	/// </summary>
	protected void OnStartVictoryWaitLevelUpPopup()
	{
		HeroLevelUpPopup pPopup = UIPopupManager.GetPopup<HeroLevelUpPopup>(false);
		if(pPopup != null)
		{
			pPopup.Open(HeroType.HERO_MAXIMUS);
			pPopup.SetLevel(1);
			pPopup.SetLevelDifference(0, 1);
		}
	}
	
	/// <summary>
	/// Fills the victory popup with 100% destruction and a gold medal. Rewards default to 200
	/// thorium, 200 nano and 20 trophies, and are replaced by the server definitions when those are
	/// loaded; experience is always 1000.
	/// </summary>
	protected void OnStartVictoryWaitVictoryPopup()
	{
		WinBattlePopup pPopup = UIPopupManager.GetPopup<WinBattlePopup>(false);
		if(pPopup != null)
		{
			pPopup.SetDestroyPercentage( 1f );
			
			
			int iMinReward=200, iMaxReward=200, iExpReward=20;
	        ServerDefs serverDefs = WebServiceHandler.GetInstance().m_ServerDefs;
	
	        if(serverDefs != null)
	        {
				iMaxReward = serverDefs.GetTutorialThoriumReward();
				iMinReward = serverDefs.GetTutorialNanoReward();
				iExpReward = serverDefs.GetTutorialSugarReward();
			}

			
			// Thorium shows iMaxReward (the thorium value), nano shows iMinReward (the nano
			// value), and trophies show iExpReward (the sugar value).
			pPopup.SetThorium( iMaxReward );
			pPopup.SetNano( iMinReward );
            pPopup.SetTrophy(iExpReward);
			pPopup.SetExperience( 1000 );
			
			pPopup.Open();
			pPopup.SetDamagePercentage( MEDAL.Gold );
		}
	}
	
	protected void OnEndVictoryTutorial()
	{
		EndTutorial();
	}
	
	/// <summary>
	/// Marks the Login tutorial complete in player data and in the saver, then leaves the tutorial
	/// by loading the player's own base.
	/// </summary>
	public void EndTutorial()
	{
		Player.GetInstance().GetData().SetTutorialData(TUTORIAL_TYPE.Login, true);
		DorvenexGameSaver.SetTutorialCompleted(TUTORIAL_TYPE.Login, true);
		GameModeChanger.GetInstance().LoadMyBase();
	}
	
	protected Vector3 GetHeroCurrentPosition()
	{
		return m_pHero.GetTransform().position;
	}
	
	/// <summary>
	/// Pans the camera target to the hero's current position and, only when a zoom is given,
	/// animates the zoom with the same easing and duration. Easing defaults to linear.
	/// </summary>
	protected void CameraFocusToHero(float fDuration, EZAnimation.Interpolator easing = null, float? fCameraZoom = null)
	{
		if(easing == null)
		{
			easing = new EZAnimation.Interpolator(EZAnimation.linear);
		}
		Vector3 vHeroPos = GetHeroCurrentPosition();
		AnimatePosition pAnim = AnimatePosition.Do(	m_pSceneCamera.m_TargetToFollow.gameObject, 
			EZAnimation.ANIM_MODE.To, 
			vHeroPos, 
			easing, 
			fDuration,0,null,
			null);
		if(fCameraZoom != null)
		{
			AnimateFloatValue pZoomAnim = AnimateFloatValue.Do(	m_pSceneCamera,
				EZAnimation.ANIM_MODE.To, 
				(float)fCameraZoom,
				easing,
				fDuration
				);
		}
	}
	
	/// <summary>
	/// Takes {duration, zoom delta} and zooms relative to the camera's current Value: with Value
	/// -220 and {0.5, 15}, it moves to the hero over 0.5 s and zooms to -205. Any argument that is
	/// not a float[] is ignored.
	/// </summary>
	protected void CameraToHeroAndZoomBy(object obj)
	{
		if(obj != null && (obj is float[]))
		{
			float[] vFloats = (float[])obj;
			float fDuration = vFloats[0];
			float fZoomBy = vFloats[1];
			float fNewZoom = m_pSceneCamera.Value + fZoomBy;
			CameraFocusToHero(fDuration, new EZAnimation.Interpolator(EZAnimation.quadraticOut), fNewZoom);
		}
	}
	
	/// <summary>
	/// Returns the first listed tower, or the first main hall when there are no towers; this can be
	/// null if neither exists.
	/// </summary>
	protected BaseBuilding GetTowerTarget()
	{
		BaseBuilding pTargetBuilding = null;
		if(BuildingsInfoManager.GetInstance().GetTowers().Count > 0)
		{
			pTargetBuilding = BuildingsInfoManager.GetInstance().GetTowers()[0];
		}
		else
		{
			pTargetBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding( BUILDING_TYPE.MainHall );
		}
		return pTargetBuilding;
	}
	
	/// <summary>
	/// Locking disables the receiver and camera smoothing. Unlocking re-enables the receiver and
	/// syncs its target to where the camera target now is, so the view does not jump back to a
	/// position from before the scripted animations.
	/// </summary>
	protected void SetSceneInputLocked(bool bLocked)
	{
		if(bLocked)
		{
			m_pSceneCamera.m_UseSmooth = false;
			m_pInputReceiver.enabled = false;
		}
		else
		{
			m_pInputReceiver.enabled = true;
			m_pInputReceiver.SetTargetPosition(m_pSceneCamera.m_TargetToFollow.position);
		}
	}
	
	protected BaseEnemy SpawnDefensorMinion(Vector3 vStartPos, bool bSpawnEffect=false, bool bNoSpawnSound=false)
	{
		// GetValueOrDefault gives a default UnitData when no enemy data exists, so a spawn is
		// still attempted.
		UnitData pUnitData = GameDataReader.GetEnemyData(EnemyType.ENEMY_DEFENDER_MINION).GetValueOrDefault();

		// The spawned minion is on TEAM_2 and starts with its behaviours stopped; callers start it
		// with InitializeOnBattle or leave it idle, as with the ghost unit.
		BaseEnemy pEnemy = UnitsFactory.SpawnUnit(EnemyType.ENEMY_DEFENDER_MINION, TeamType.TEAM_2, vStartPos, pUnitData, 2, true); //don't wait for spawn
		if(pEnemy != null)
		{
			if(bSpawnEffect)
			{
				ParticlePoolObject pEffect = SpawnSpawnParticle();
				if(pEffect != null)
				{
					pEffect.GetTransform().position = vStartPos;
				}
			}
			
			pEnemy.StopBehaviours(true);
			((CapsuleCollider)pEnemy.GetCollider()).radius = 4f;
		}
		else
		{
			Debug.LogError("has no defender!!!");
		}
		
		return pEnemy;
	}
	
	/// <summary>
	/// Beetles spawn on TEAM_1, the hero's side, and start their battle behaviour at once.
	/// </summary>
	protected BaseEnemy SpawnBeetle(Vector3 vPosition)
	{
		UnitData pUnitData = GameDataReader.GetEnemyData(EnemyType.ENEMY_BEETLE).GetValueOrDefault();
		BaseEnemy pEnemy = UnitsFactory.SpawnUnit(EnemyType.ENEMY_BEETLE, TeamType.TEAM_1, vPosition, pUnitData, 2, true); //don't wait for spawn
		if(pEnemy != null)
		{
			pEnemy.InitializeOnBattle();
		}
		else
		{
			Debug.LogError("Has no beetle!!!");
		}
		return pEnemy;
	}
	
	/// <summary>
	/// Without animation, this toggles the whole HUD object. With animation, it collects every
	/// IColorable under the skills parent, inactive ones included. Showing activates the HUD first
	/// and fades alpha from 0 to 1 over 0.3 s; hiding fades from 1 to 0 and deactivates the HUD in
	/// OnEndHideSkillsArea once the fade ends.
	/// </summary>
	protected void SetSkillsAreaVisible(bool bVisible, bool bAnimate = false)
	{
		if(bAnimate)
		{
			Component[] vColorables = m_pBattleHud.GetBattleSkillsParent().gameObject.GetComponentsInChildren(typeof(IColorable), true);
			IColorable[] vIColorables = new IColorable[vColorables.Length];
			for(int i=0; i<vColorables.Length; ++i)
			{
				vIColorables[i] = (IColorable)vColorables[i];
			}
			if(bVisible)
			{
				SetSkillsAreaVisible(true, false);
				VelsaniaFade.DoAlpha(vIColorables, EZAnimation.ANIM_MODE.FromTo, 0f, 1f, new EZAnimation.Interpolator(EZAnimation.linear), 0.3f);
			}
			else
			{
				VelsaniaFade.DoAlpha(vIColorables, EZAnimation.ANIM_MODE.FromTo, 1f, 0f, new EZAnimation.Interpolator(EZAnimation.linear), 0.3f, 0, null, OnEndHideSkillsArea);
			}
		}
		else
		{
			m_pBattleHud.gameObject.SetActive(bVisible);
		}
	}
	
	protected void OnEndHideSkillsArea(EZAnimation pAnim)
	{
		SetSkillsAreaVisible(false);
	}
	
	/// <summary>
	/// Splits the reinforcements into halves and returns half number iGroup: with 6 beetles, group
	/// 0 is indices 0-2 and group 1 is 3-5. With no reinforcements yet, it returns a one-slot array
	/// holding null.
	/// </summary>
	protected BaseEnemy[] GetEnemyGroup(int iGroup)
	{
		if(m_vReinforcemntEnemies != null)
		{
			int iCount = m_vReinforcemntEnemies.Length/2;
			BaseEnemy[] vEnemies = new BaseEnemy[iCount];
			for(int i=0; i<iCount; ++i)
			{
				vEnemies[i] = m_vReinforcemntEnemies[iGroup*iCount + i];
			}
			return vEnemies;
		}
		return new BaseEnemy[1];
	}
	
	/// <summary>
	/// Creates the FX_DefenderSpawnPool from its particle prefab on first use, then spawns from it;
	/// returns null when neither the pool nor the prefab is available.
	/// </summary>
	protected ParticlePoolObject SpawnSpawnParticle ()
	{
		SpawnPool pPoolFx = PoolManager.GetInstance().GetPool<SpawnPool>("FX_DefenderSpawnPool");
		
		if (pPoolFx == null)
		{
			GameObject pFxObject = ResourceDefs.GetParticlesPrefab ( "FX_DefenderSpawn" ) ;
			
			if (pFxObject != null)
			{
				pPoolFx = SpawnPool.Create( pFxObject , "FX_DefenderSpawnPool" , true , 4 , 0 ) ;
			}
		}
		
		if (pPoolFx != null)
		{
			return pPoolFx.Spawn<ParticlePoolObject>();
		}
		
		return null ;
	}

	/// <summary>
	/// Static entry point used by the coroutines and camera callbacks. When an instance exists, it
	/// tries the names in order on the tutorial popup and stops at the first one the popup accepts,
	/// so at most one step is finished per call.
	/// </summary>
	public static void Finish( params string[] vName )
	{
		if( m_instance != null )
		{
			TutorialPopup pTutorialPopup = UIPopupManager.GetPopup<TutorialPopup>( true );
			
			if( pTutorialPopup != null )
			{
				for(int i=0; i<vName.Length; ++i)
				{
					if(pTutorialPopup.Finish( vName[i] ))
						break;
				}
			}
		}
	}
}

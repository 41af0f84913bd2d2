/*
 * Prepares the first tutorial battle scene as a tutorial step. Init starts InitProcess on the
 * Manager. InitProcess loads the scene when needed, then builds unit pools, buildings from a
 * compressed resource, the HUD, three heroes and the towers, and then calls Finish. The work is
 * spread across frames with yield return null, and each phase's real time is logged through
 * m_fTimeSpent. A loading popup is detached and kept across the level load, then hidden and closed
 * after Finish. Static helpers build a shared enemy army and spawn heroes and enemies with
 * maximum-level data and tutorial adjustments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialBattlePrepareScene : TutorialBattleBase
{
    private const string SCENE_TO_LOAD = "BattleTutorialScene";
    private const string m_pTutorialBaseName = "GameSettings/TutorialFirstBattleBase";

    private BattleHudController m_pBattleHud;
    /// <summary>
    /// Start timestamp reused by every timed phase in InitProcess; each log line subtracts it from
    /// the current real time.
    /// </summary>
    private float m_fTimeSpent = 0f;
    protected CameraInputReceiver m_pInputReceiver;

    /// <summary>
    /// Built on the first GetArmyData call; later calls return this same instance instead of
    /// building a new army.
    /// </summary>
    public static ArmyData m_pArmyData;

    #region Tutorial Base Methods
    public override TUTORIAL_TYPE GetTutorialType()
    {
        return TUTORIAL_TYPE.BattleSceneLoader;
    }

    public override void Init(CommonDefs.SimpleCommand pOnFinishCallback)
    {
        base.Init(pOnFinishCallback);

        ((MonoBehaviour)Manager).StartCoroutine(InitProcess());
    }
    #endregion

    protected IEnumerator InitProcess()
    {
        Log("InitProcess");

        ChangeTip();

        yield return null;

        TutorialPopup pTutorialPopup = UIPopupManager.GetPopup<TutorialPopup>(false);
        LoadingGamePopup pLoadingPopup = UIPopupManager.GetPopup<LoadingGamePopup>(true);
        if(pLoadingPopup != null)
        {
            // DontDestroyOnLoad only works on root objects, so the popup is unparented first; it
            // then survives the level load below and can be faded out at the end.
            pLoadingPopup.transform.parent = null;
            UnityEngine.Object.DontDestroyOnLoad(pLoadingPopup.gameObject);
        }

        // Maximus is used in tutorial
        Player.GetInstance().GetData().SetCurrentHeroType(HeroType.HERO_MAXIMUS);
        Player.SerializeHero();

        // The scene is loaded only when the tutorial battle was begun from the start; otherwise
        // the current scene is used as it is.
        if(TutorialBattle.GetInstance().m_bHadStartedFromStart)
        {
            m_fTimeSpent = Time.realtimeSinceStartup;

            // The level switch completes on a later frame, so the yield below lets it finish
            // before units and buildings are created; the logged time covers only the call itself.
            Application.LoadLevel(SCENE_TO_LOAD);

            Log("Load level took[" + (Time.realtimeSinceStartup - m_fTimeSpent) + "]");

            yield return null;
        }

        Log("Create unities");

        m_fTimeSpent = Time.realtimeSinceStartup;
        UnitsInitializer.CreateTutorialBattleIntroPool();
        Log("Create unities took[" + (Time.realtimeSinceStartup - m_fTimeSpent) + "]");

        GridManager.GetInstance().m_bIgnoreExistence = false;
        m_fTimeSpent = Time.realtimeSinceStartup;
        Log("Load building");
        // Buildings come from the JSON that LoadTutorialBuildings decompresses and are all placed
        // on TEAM_2.
        BaseBuilding[] vLoadedBuildings = SceneBuildingInfo.LoadBuildings(LoadTutorialBuildings(), TeamType.TEAM_2, false);

        Log("Load building took[" + (Time.realtimeSinceStartup - m_fTimeSpent) + "]");

        yield return null;

        m_fTimeSpent = Time.realtimeSinceStartup;
        SetupUI();
        Log("SetupUI took[" + (Time.realtimeSinceStartup - m_fTimeSpent) + "]");

        yield return null;

        m_fTimeSpent = Time.realtimeSinceStartup;
        LoadUnities();
        Log("LoadUnities took[" + (Time.realtimeSinceStartup - m_fTimeSpent) + "]");

        yield return null;

        // The camera's follow target must carry a CameraInputReceiver, because SetSceneInputLocked
        // dereferences m_pInputReceiver on the next lines.
        m_pInputReceiver = SceneCamera.m_TargetToFollow.GetComponent<CameraInputReceiver>();
        SceneCamera.SetLocked(true);
        SetSceneInputLocked(true);

        yield return null;

        m_fTimeSpent = Time.realtimeSinceStartup;
        GameWorld.GetInstance().OnInitilizeTowers();
        Log("OnInitilizeTowers took[" + (Time.realtimeSinceStartup - m_fTimeSpent) + "]");

        yield return null;

        GameWorld.AddMusicAudioItem("TutorialFirstStepBGM", "TutorialFirstStepBGM");
        DorvenexUtility.PlayBGM("TutorialFirstStepBGM");

        TutorialBattle.GetInstance().RegisterAction("Fist Camera Overview");

        DorvenexUtility.SetTowersPacific(true);

        // Raises every building's maximum health by 20% and sets current health to match, so each
        // starts full: a maximum of 1000 becomes 1200 for both values.
        foreach (BaseBuilding build in GameWorld.GetUnitsManager().GetBuildings())
        {
            if(build != null)
            {
                float fHealth = build.GetMaxHealth() * 1.2f;

                build.SetHealth(fHealth, false);
                build.SetMaxHealth(fHealth, false);
            }
        }

        // Finish runs before the loading popup goes away. The popup then stays for SHOW_HIDE_TIME,
        // plays its hide animation and closes one second later.
        Finish();

        if(pLoadingPopup != null)
        {
            yield return new WaitForSeconds(pLoadingPopup.SHOW_HIDE_TIME);

            pLoadingPopup.HideAnimation();
            yield return new WaitForSeconds(1f);

            pLoadingPopup.Close();
        }
    }

    private void SetupUI()
    {
        m_pBattleHud = PanelControllerBase.GetPanel<BattleHudController>();

        if (m_pBattleHud != null)
        {
            m_pBattleHud.InitForTutorial();
        }
    }

    /// <summary>
    /// Locking turns off camera smoothing and the input receiver. Unlocking restores both and moves
    /// the receiver's target to the camera's current follow position, so input resumes from where
    /// the camera already is.
    /// </summary>
    protected void SetSceneInputLocked(bool bLocked)
    {
        if (bLocked)
        {
            SceneCamera.m_UseSmooth = false;
            m_pInputReceiver.enabled = false;
        }
        else
        {
            SceneCamera.m_UseSmooth = true;
            m_pInputReceiver.enabled = true;
            m_pInputReceiver.SetTargetPosition(SceneCamera.m_TargetToFollow.position);
        }
    }

    public static ArmyData GetArmyData()
    {
        // The army totals 20 beetles, 10 spiders, 5 ticks, 15 tatu balls and 10 mosquitoes.
        if(m_pArmyData == null)
        {
            m_pArmyData = new ArmyData();

            AddArmy(EnemyType.ENEMY_BEETLE, 20);
            AddArmy(EnemyType.ENEMY_SPIDER, 10);
            AddArmy(EnemyType.ENEMY_TICK, 5);
            AddArmy(EnemyType.ENEMY_TATU_BALL, 15);
            AddArmy(EnemyType.ENEMY_MOSQUITO, 10);
        }

        return m_pArmyData;
    }

    /// <summary>
    /// Works only after GetArmyData has created m_pArmyData. Each troop uses the maximum level for
    /// its enemy type, the default skin and no hero type.
    /// </summary>
    private static void AddArmy(EnemyType eType, int iAmount)
    {
        int iLevel = GameDataReader.GetEnemyMaxLevel(eType);

        m_pArmyData.AddTroop(eType, iLevel, iAmount, AvailableSkin.Default, HeroType.NOT_DEFINED);
    }

    /// <summary>
    /// Spawns three TEAM_1 heroes at their run-from points and sends each to its run-to point from
    /// TutorialBattlePositions. Maximus deals 60% of his normal damage, so 100 becomes 60.
    /// </summary>
    private void LoadUnities()
    {
        BaseHero pMaximusHero = SpawnHero(TeamType.TEAM_1, HeroType.HERO_MAXIMUS, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroMaximus_RunFrom);
        pMaximusHero.GoToPosition(SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroMaximus_RunTo.position);
        pMaximusHero.SetAttackDamage(pMaximusHero.GetAttackDamage() * 0.6f);
        
        BaseHero pGilga = SpawnHero(TeamType.TEAM_1, HeroType.HERO_CHARGER, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroGilga_RunFrom);
        pGilga.GoToPosition(SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroGilga_RunTo.position);

        BaseHero pIronLady = SpawnHero(TeamType.TEAM_1, HeroType.HERO_IRONLADY, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroIronLady_RunFrom);
        pIronLady.GoToPosition(SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroIronLady_RunTo.position);
    }

    /// <summary>
    /// Uses the maximum level for the enemy type; when there is no data, GetValueOrDefault gives a
    /// default UnitData. The unit takes the transform's position and rotation.
    /// </summary>
    public static BaseEnemy SpawnUnit(EnemyType eEnemy, TeamType eTeam, Transform pTransform)
    {
        int iLevel = GameDataReader.GetEnemyMaxLevel(eEnemy);
        UnitData pData = GameDataReader.GetEnemyData(eEnemy, iLevel).GetValueOrDefault();

        BaseEnemy baseEnemy = UnitsFactory.SpawnUnit(eEnemy, eTeam, pTransform.position, pData, iLevel, true);
        baseEnemy.gameObject.transform.rotation = pTransform.rotation;
        baseEnemy.SetMeshMaxLevel();

        Adjust(baseEnemy);

        return baseEnemy;
    }

    /// <summary>
    /// Heroes are fixed at level 39 for both UnitData and HeroInfo. HUD interaction, level display,
    /// the defender bonus and shader updates are switched off before Initialize, and skills come
    /// from a fresh default tutorial HeroInfo.
    /// </summary>
    public static BaseHero SpawnHero(TeamType eTeam, HeroType eHero, Transform pTransform)
    {
        UnitData pData = GameDataReader.GetHeroData(eHero, 39).GetValueOrDefault();
        HeroInfo pInfo = HeroInfo.CreateDefaulTutorialtHero(eHero);
        pInfo.SetLevel(39);

        BaseHero baseHero = UnitsFactory.SpawnHero(eHero, eTeam, pTransform.position, pData, pInfo, false, false);
        baseHero.gameObject.transform.rotation = pTransform.rotation;

        baseHero.SetHUDInteraction(false);
        baseHero.SetMeshMaxLevel();
        baseHero.SetSeekWaitTime(0f);
        baseHero.UpdateHeroShader    = false;
        baseHero.ShowLevelInfo       = false;
        baseHero.ApplyDefenderBonus  = false;
        baseHero.Initialize();

        baseHero.InitializeSkills(HeroInfo.CreateDefaulTutorialtHero(eHero).GetAllSkillInfo());
        
        // Adjust takes a BaseEnemy, so heroes get the same changes as spawned enemies.
        Adjust(baseHero);

        return baseHero;
    }
    
    /// <summary>
    /// Hides the health bar and adds 10 to the attack range, so 15 becomes 25. When a collider
    /// exists, the capsule radius is set to 2.5.
    /// </summary>
    private static void Adjust(BaseEnemy pEnemy)
    {
        pEnemy.SetShowHealthBar(false);
        pEnemy.SetAttackRange(pEnemy.GetAttackRange() + 10f);
        
        Collider m_pCollider = pEnemy.collider;
        if (m_pCollider)
        {
            CapsuleCollider pCap = (CapsuleCollider)m_pCollider;
            if (pCap)
            {
                pCap.radius = 2.5f;
            }
        }
    }

    /// <summary>
    /// Reads the TextAsset at m_pTutorialBaseName from Resources and returns its decompressed
    /// building JSON; returns an empty string when the asset is absent.
    /// </summary>
    private string LoadTutorialBuildings()
    {
        TextAsset asset = (TextAsset)Resources.Load(m_pTutorialBaseName, typeof(TextAsset));

        if(asset == null)
        {
            new Exception("Couldn't find file[" + m_pTutorialBaseName + "] FIX it");
            return string.Empty;
        }

        CompressUtility compress = new CompressUtility(CompressUtility.COMPRESS_TYPE.BUILDS);
        compress.DecompressJson(asset.ToString());

        return compress.DecompressJson(asset.ToString());
    }
}

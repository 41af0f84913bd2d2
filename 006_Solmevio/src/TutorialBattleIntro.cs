/*
 * Runs the intro chapter of the battle tutorial. If the first-chapter flag is set, Init builds the
 * intro steps and unpauses audio at full volume. If not, it places the three heroes at their
 * run-to spots, spawns the defenders and finishes. Skip sets up the same end positions itself
 * before calling the base Skip. During normal play the defenders appear when step 3 starts, which
 * ties that step number to the order of GetTutorialSettings.
 */
using UnityEngine;


public class TutorialBattleIntro : TutorialBattleBase
{
	public TutorialBattleIntro() : base()
	{
	}

    public override TUTORIAL_TYPE GetTutorialType()
	{
		return TUTORIAL_TYPE.BattleIntro;
	}

	public override void Init(CommonDefs.SimpleCommand pOnFinishCallback)
	{
		base.Init(pOnFinishCallback);

        if (SingletonComponent<TutorialBattle>.GetInstance().m_bRunFirstChapter)
        {
            Settings = GetTutorialSettings();
            InitializeSteps();

            // AudioListener is Unity's global listener. Pause and volume are reset only on this
            // path, the one that plays the intro.
            AudioListener.pause = false;
            AudioListener.volume = 1f;
        }
        else
        {
            GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS).GetTransform().position = SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroMaximus_RunTo.position;
            GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER).GetTransform().position = SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroGilga_RunTo.position;
            GameWorld.GetUnitsManager().GetHero(HeroType.HERO_IRONLADY).GetTransform().position = SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroIronLady_RunTo.position;

            SpawnDefenders();

            Finish();
        }
    }

    /// <summary>
    /// Moves the three heroes to where the intro leaves them. Defenders are spawned only when no
    /// HERO_TESLA hero is found; otherwise the existing units are kept.
    /// </summary>
    public override void Skip()
    {
        // sitauamos las unidades donde siempre quedan
        GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS).GetTransform().position = SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroMaximus_RunTo.position;
        GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER).GetTransform().position = SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroGilga_RunTo.position;
        GameWorld.GetUnitsManager().GetHero(HeroType.HERO_IRONLADY).GetTransform().position = SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_HeroIronLady_RunTo.position;

        if (GameWorld.GetUnitsManager().GetHero(HeroType.HERO_TESLA) == null){
            SpawnDefenders();
        }

        base.Skip();
    }

    protected override void OnStartStep(int iStep)
    {
        base.OnStartStep(iStep);

        switch (iStep)
        {
            // Step number tied to the intro's step order. Inserting or removing steps in
            // GetTutorialSettings can shift which step spawns the defenders.
            case 3:
                SpawnDefenders();
                break;
        }

    }

    /// <summary>
    /// Intro_DefMinions needs at least four entries and Intro_DefBoss at least two, since both are
    /// indexed directly. All spawned units are on TEAM_2.
    /// </summary>
    private void SpawnDefenders()
    {
        TutorialBattlePrepareScene.SpawnUnit(EnemyType.ENEMY_DEFENDER_MINION, TeamType.TEAM_2, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefMinions[0]);
        TutorialBattlePrepareScene.SpawnUnit(EnemyType.ENEMY_DEFENDER_MINION, TeamType.TEAM_2, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefMinions[1]);
        TutorialBattlePrepareScene.SpawnUnit(EnemyType.ENEMY_DEFENDER_MINION, TeamType.TEAM_2, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefMinions[2]);
        TutorialBattlePrepareScene.SpawnUnit(EnemyType.ENEMY_DEFENDER_MINION, TeamType.TEAM_2, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefMinions[3]);

        BaseEnemy pBoss1 = TutorialBattlePrepareScene.SpawnUnit(EnemyType.ENEMY_DEFENDER_BOSS, TeamType.TEAM_2, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefBoss[0]);
        BaseEnemy pBoss2 = TutorialBattlePrepareScene.SpawnUnit(EnemyType.ENEMY_DEFENDER_BOSS, TeamType.TEAM_2, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefBoss[1]);

        // Each boss's range is raised by 10 from its spawned value, for example from 5 to 15.
        pBoss1.SetAttackRange(pBoss1.GetAttackRange() + 10f);
        pBoss2.SetAttackRange(pBoss2.GetAttackRange() + 10f);

        // The bad Tesla hero stands at the templar spot with tutorial skills and an attack damage
        // of 5.
        var pHeroTesla = TutorialBattlePrepareScene.SpawnHero(TeamType.TEAM_2, HeroType.HERO_BAD_TESLA, SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefTemplar);
        pHeroTesla.SetShaderColorTo(false);

        pHeroTesla.SetSkillsToTutorial();
        pHeroTesla.SetAttackDamage(5f);
    }

    protected TutorialSettings[] GetTutorialSettings()
    {
        var strMaximus = DorvenexUtility.HeroTypeToString(HeroType.HERO_MAXIMUS);
        var strObjective = Lokaki.GetText(1448); //Primary Objective
        var fAutoFinishWaiting = 9f;

        TutorialSettings[] vTutorialSettings = new TutorialSettings[]{

        new TutorialSettings("BattleIntro_Camera_Intro")
		            .SetCameraAnimation(PlayerTutorialCamera.CameraAnimation.Intro)
                    .AddEndDelegate(OnStartCameraIntro)
                    .SetLocksInput(true)
                    .SetLocksTroopInput(true),

        new TutorialSettings("BattleIntro_BloddyWar")
            .SetDialogue(strMaximus, 1450, true, null, TutorialSettings.Character.Maximus)
            .SetAutoFinish(fAutoFinishWaiting),

        new TutorialSettings("BattleIntro_Camera_IntroOverview")
        .SetCameraAnimation(PlayerTutorialCamera.CameraAnimation.IntroOverview),
            new TutorialSettings("BattleIntro_OverlordCommand")
            .SetDialogue(strObjective, 1451, true, null, TutorialSettings.Character.Queen)
            .SetAutoFinish(fAutoFinishWaiting),

        new TutorialSettings("BattleIntro_Camera_IntroShowDefenders")
            .SetCameraAnimation(PlayerTutorialCamera.CameraAnimation.IntroShowDefenders)
            .AddAnalytic("Step 3: Finish Intro"),

            new TutorialSettingsFade("BattleIntro_FinishFade")
            .SetFadeIn(null)
        };

        return vTutorialSettings;

    }

    void OnStartCameraIntro()
    {
        if (GridManager.GetInstance() != null)
        {
            GridManager.GetInstance().ShowDropArea(false);
        }
    }

    void OnIntroFinish()
    {

    }


}

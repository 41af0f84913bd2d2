/*
 * Runs the heroes chapter of the battle tutorial. If the TutorialBattle singleton's second-chapter
 * flag is set, Init stops all units and passes the ordered steps from GetTutorialSettings to the
 * base class. Otherwise it keeps only the charger hero alive, moves it to the defender templar
 * spot, and finishes at once. The steps move the camera, show dialogues, wait, and prompt for
 * commands or skills. Their start and end delegates call the handlers here to play voice lines,
 * tune damage, redirect units and open or close the HUD. ShowHUD and CloseHUD share
 * m_pHeroWithHUD, and the two die-wait steps advance from a hero's die delegate.
 */
using System.Collections.Generic;
using UnityEngine;


internal class TutorialBattleHeroes : TutorialBattleBase
{
    /// <summary>
    /// Hero whose HUD interaction is switched on. ShowHUD sets it and CloseHUD reads and then
    /// clears it, so each CloseHUD call has to come after a matching ShowHUD.
    /// </summary>
    private BaseHero m_pHeroWithHUD = null;

    public TutorialBattleHeroes() : base()
	{
	}

    public override TUTORIAL_TYPE GetTutorialType()
	{
		return TUTORIAL_TYPE.BattleHeroes;
	}

	public override void Init(CommonDefs.SimpleCommand pOnFinishCallback)
	{
		base.Init(pOnFinishCallback);

        // The camera is freed and moved to the swipe view before either branch runs, so the camera
        // ends in the same state whether or not the chapter's steps are played.
        SceneCamera.StopAllAnimation();
        SceneCamera.GetComponentInChildren<CameraInputReceiver>().enabled = true;
        SceneCamera.SetLocked(false);
        DorvenexUtility.CameraMoveTo(SingletonComponent<TutorialBattlePositions>.GetInstance().BattleHero_SwipeCameraPos.position, 0);

        // Flag owned by the TutorialBattle singleton; it decides between playing the scripted
        // steps and jumping straight to this chapter's end state.
        if (SingletonComponent<TutorialBattle>.GetInstance().m_bRunSecondChapter)
        {
            // Freezes every unit so nothing moves or fights until the steps and their delegates
            // start driving units one at a time.
            GameWorld.GetUnitsManager().SetAllUnitsStopped(true, true);

            Settings = GetTutorialSettings();
            InitializeSteps();
        }
        else
        {
            // Shortcut path: it sets up the state the chapter would leave behind, with the charger
            // hero alone at the templar defender's position and its behaviours stopped.
            var pHeroTesla = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER);
            pHeroTesla.GetTransform().position = SingletonComponent<TutorialBattlePositions>.GetInstance().Intro_DefTemplar.position;
            pHeroTesla.StopBehaviours();

            // Player and defender lists are merged so that one loop covers both sides.
            var pUnits = new List<BaseUnity>();
            pUnits.AddRange(GameWorld.GetUnitsManager().GetPlayer());
            pUnits.AddRange(GameWorld.GetUnitsManager().GetDefensors());

            foreach (var pUnit in pUnits)
            {
                // Compares references, so every unit except that one hero is killed. Null is
                // passed as the killer's argument.
                if (pHeroTesla != pUnit)
                    pUnit.Kill(null);
            }

            // No steps were built on this path, so the chapter is finished right away.
            Finish();
        }

    }

    protected TutorialSettings[] GetTutorialSettings()
    {
        var strMaximus = DorvenexUtility.HeroTypeToString(HeroType.HERO_MAXIMUS);
        var strHunter = DorvenexUtility.HeroTypeToString(HeroType.HERO_CHARGER);
        var strTemplar = Lokaki.GetText(1500);
        var strLyana = DorvenexUtility.HeroTypeToString(HeroType.HERO_IRONLADY);
        var strObjective = Lokaki.GetText(1448); //Primary Objective

        // Shared auto-finish time for every dialogue step in the array. Changing it changes how
        // long each of the five dialogues can stay up before finishing on its own.
        var fAutoFinishWaiting = 9f;

        // Array order is the play order. Several steps depend on their neighbours.
        // OnStartDrakovSkill leaves the ironlady hero with 10% of her health. OnStartKillIronLady
        // sends the defenders at her, and BattleHeroes_WaitIronLadyDie only moves on when she
        // dies. OnMaximusSkillComplete and OnStartFocusToWaitDie prepare
        // BattleHeroes_WaitMaximusDie, which in the same way waits for the maximus hero's death.
        // Reordering these breaks the handlers' assumptions.
        TutorialSettings[] vTutorialSettings = new TutorialSettings[]{
        new TutorialSettingsFade("BattleHeroes_FinishFade")
            .SetFadeOut(null)
            .SetZoomPercent(0f,0f),

        //------ Camara sobre Tesla
        new TutorialSettingsGameCamera("BattleHeroes_CameraFocusTemplar")
        .SetMoveTo(HeroType.HERO_TESLA),
        new TutorialSettings("BattleHeroes_Charge")
            .SetDialogue(strTemplar, 1473, true, null, TutorialSettings.Character.Tmeplar)
            .SetAutoFinish(fAutoFinishWaiting)
            .AddStartDelegate(OnStartTestlaDialogue),

        //Burbuja de usar a Maxi
        new TutorialSettingsGameCamera("BattleHeroes_CameraOverview")
            .SetMoveTo(SingletonComponent<TutorialBattlePositions>.GetInstance().BattleHero_SwipeCameraPos.position),
        new TutorialSettings("BattleHeroes_Charge")
            .SetDialogue(strMaximus, 1474, true, null, TutorialSettings.Character.Maximus)
            .SetAutoFinish(fAutoFinishWaiting)
            .AddStartDelegate(OnStartChargeDialogue),

        //Zoom Out
        new TutorialSettingsWait("BattleHeroes_CameraZoomOut")
            .SetWait(0.6f)
            .SetZoomPercent(0.1f, 0.6f),

        //Usar a Maxi
        new TutorialSettingsCommandUnit("BattleHeroes_CommandMaximus")
            .SetCommandTo(HeroType.HERO_MAXIMUS, HeroType.HERO_TESLA)
            .SetMessage(1477)
            .SetLockCamera(true)
            .SetLocksInput(false)
            .SetAttackWithDamage(false)
            .AddAnalytic("Step 4: Swipe hunter complete"),

        //Usar skill de Templario
        new TutorialSettings("BattleHeroes_TemplarSkill")
            .SetCameraAnimation(PlayerTutorialCamera.CameraAnimation.HeroDrakovSkill)
            .SetLocksInput(true)
            .SetAttackWithDamage(true)
            .AddStartDelegate(OnStartDrakovSkill)
            .AddEndDelegate(OnEndDrakovSkill),

        new TutorialSettingsWait("BattleHeroes_Wait")
            .SetWait(2f)
            .SetAttackWithDamage(false),

        //Camara sobre Iron Lady
        new TutorialSettingsGameCamera("BattleHeroes_CameraFocusIronLady")
            .SetMoveTo(HeroType.HERO_IRONLADY)
            .SetFreezeUnities(true, false),

        //Lyana hablando
        new TutorialSettings("BattleHeroes_IronLadySpeaks")
            .AddStartDelegate(OnStartIronLadyDialogue)
            .SetDialogue(strLyana, 1475, true, null, TutorialSettings.Character.IronLady)
            .SetAutoFinish(fAutoFinishWaiting),

        //Usar Skill de Lyana
        new TutorialSettingsUseSkill("BattleHeroes_CommandIronLadySkill")
            .SetWaitSkill(HeroType.HERO_IRONLADY, SkillType.GRENADE)
            .SetMessage(1476)
            .AddStartDelegate(OnStartCommandIronLadySkill)
            .AddEndDelegate(OnFinishCommandIronLadySkill)
            .AddAnalytic("Step 5: Use Lyana Skill"),
             
        new TutorialSettingsGameCamera("BattleHeroes_CameraFocusAll")
            .SetMoveTo(HeroType.HERO_MAXIMUS),
        new TutorialSettingsWait("BattleHeroes_KillIronLady")
            .SetWait(1f)
            .SetAttackWithDamage(true)
            .AddStartDelegate(OnStartKillIronLady),
        new TutorialSettingsCustom("BattleHeroes_WaitIronLadyDie")
            .AddStartDelegate(OnStartWaitIronLadyDie),

        //Camara sobre Maxi
        new TutorialSettingsGameCamera("BattleHeroes_CameraFocusMaximus")
            .SetMoveTo(HeroType.HERO_MAXIMUS)
            .SetFreezeUnities(true, false)
            .SetAttackWithDamage(false),
        new TutorialSettings("BattleHeroes_BaldeQuake")
            .SetDialogue(strMaximus, 1453, true, null, TutorialSettings.Character.Maximus)
            .SetAutoFinish(fAutoFinishWaiting)
            .SetAttackWithDamage(false)
            .SetFreezeUnities(true, false),
        new TutorialSettingsUseSkill("BattleHeroes_CommandMaximusSkill")
            .SetWaitSkill(HeroType.HERO_MAXIMUS, SkillType.GROUND_SHAKE)
            .SetMessage(1480)
            .AddStartDelegate(OnStartCommandMaximusSkill)
            .AddEndDelegate(OnFinishCommandMaximusSkill)
            .AddAnalytic("Step 6: Use Hunter Skill"),

        //Camara skill de Maxi
        new TutorialSettings("BattleHeroes_CameraMaximusSkill")
            .SetCameraAnimation(PlayerTutorialCamera.CameraAnimation.HeroMaximusSkill)
            .SetAttackWithDamage(true),

        new TutorialSettingsWait("BattleHeroes_Wait_1s")
            .SetWait(1f)
            .AddEndDelegate(OnMaximusSkillComplete),

        //Camara sobre tesla
        new TutorialSettingsGameCamera("BattleHeroes_CameraFocusTemplar")
            .SetMoveTo(HeroType.HERO_TESLA)
            .SetFreezeUnities(false, true)
            .AddStartDelegate(OnStartFocusToWaitDie)
            .SetAttackWithDamage(false),
        new TutorialSettingsCustom("BattleHeroes_WaitMaximusDie")
            .SetAttackWithDamage(true)
            .AddStartDelegate(OnStartWaitMaximusDie),

        //Camara sobre Gilga
        new TutorialSettingsGameCamera("BattleHeroes_CameraFocusGilga")
            .SetMoveTo(HeroType.HERO_CHARGER)
            .SetAttackWithDamage(false),
        new TutorialSettings("BattleHeroes_GilgaAngry")
            .SetDialogue(strHunter, 1478, true, null, TutorialSettings.Character.Gilgamesh)
            .SetAutoFinish(fAutoFinishWaiting)
            .AddStartDelegate(OnStartGilgaDashDialogue)
            .SetFreezeUnities(true, false),

        new TutorialSettingsUseSkill("BattleHeroes_CommandGilgaSkill")
            .SetWaitSkill(HeroType.HERO_CHARGER, SkillType.DASH)
            .SetMessage(1479)
            .SetAttackWithDamage(false)
            .AddStartDelegate(OnStartCommandGilgaSkill)
            .AddEndDelegate(OnFinishCommandGilgaSkill)
            .AddAnalytic("Step 7: Use Rothgar Skill"),

        new TutorialSettingsWait("BattleHeroes_Finish")
            .SetWait(1f),
        
        new TutorialSettingsGameCamera("BattleHeroes_CameraFocusGilga")
            .SetMoveTo(HeroType.HERO_CHARGER),
        new TutorialSettingsWait("BattleHeroes_Finish")
        .SetWait(1f)};

        return vTutorialSettings;

    }

    /// <summary>
    /// Plays the hero's BORN sound as its voice line for a dialogue. It does nothing when GetHero
    /// returns no live hero, since the Unity object check fails.
    /// </summary>
    private void PlayVO(HeroType eHero)
    {
        var pHero = GameWorld.GetUnitsManager().GetHero(eHero);
        if (pHero)
            pHero.PlaySound(ENEMIES_SOUND_LIST.BORN);
    }

    /// <summary>
    /// Start delegate of the first Tesla dialogue step. The other dialogue start handlers below
    /// work the same way for their own heroes.
    /// </summary>
    private void OnStartTestlaDialogue()
    {
        PlayVO(HeroType.HERO_TESLA);
    }

    private void OnStartChargeDialogue()
    {
        PlayVO(HeroType.HERO_MAXIMUS);
    }

    /// <summary>
    /// Sets the electric current skill's damage from the ironlady hero's current health before
    /// using it. For example, 200 health gives 180 damage, which alone leaves her 20. Every unit's
    /// health bar is then shown.
    /// </summary>
    private void OnStartDrakovSkill()
    {
        var pHero = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_TESLA);
        if (pHero)
        {
            var pSkill = pHero.GetSkill(SkillType.ELECTRIC_CURRENT);
            if (pSkill)
            {
                var pHeroToKill = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_IRONLADY);
                pSkill.SetDamage(pHeroToKill.GetCurrentHealth() * 0.9f);
                pSkill.Use();
            }
        }

        var pUnits = new List<BaseUnity>();
        pUnits.AddRange(GameWorld.GetUnitsManager().GetPlayer());
        pUnits.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        foreach (var pUnit in pUnits)
        {
            pUnit.SetShowHealthBar(true);
        }
    }

    /// <summary>
    /// End delegate of the skill camera step. It returns every unit to its behaviour through
    /// BackBehaviour after the frozen, scripted moment. Each unit is cast to BaseEnemy, and only
    /// units that pass the Unity object check are handled.
    /// </summary>
    private void OnEndDrakovSkill()
    {
        var pUnits = new List<BaseUnity>();
        pUnits.AddRange(GameWorld.GetUnitsManager().GetPlayer());
        pUnits.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        foreach (var pUnit in pUnits)
        {
            var pUnitEnemy = (BaseEnemy)pUnit;
            if (pUnitEnemy)
                pUnitEnemy.BackBehaviour();
        }
    }

    private void OnStartIronLadyDialogue()
    {
        PlayVO(HeroType.HERO_IRONLADY);
    }

    /// <summary>
    /// The grenade is set to a damage of 10 before the player is asked to use it. The HUD is then
    /// opened for the ironlady hero, and the step's end delegate closes it again.
    /// </summary>
    private void OnStartCommandIronLadySkill()
    {
        var pSkill = GetSkill(HeroType.HERO_IRONLADY, SkillType.GRENADE);
        if (pSkill)
            pSkill.SetDamage(10);

        ShowHUD(HeroType.HERO_IRONLADY);
    }

    private void OnFinishCommandIronLadySkill()
    {
        CloseHUD();
    }

    /// <summary>
    /// Start delegate of the one-second kill wait. Every defender is sent to the ironlady hero, and
    /// Tesla's damage is switched off so Tesla adds none while they close in.
    /// </summary>
    private void OnStartKillIronLady()
    {
        var pUnityToKill = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_IRONLADY);

        // Hacemos que los clentes ataquen al libertador
        var pForceUnits = GameWorld.GetUnitsManager().GetDefensors();
        foreach (var use in pForceUnits)
        {
            BaseEnemy pUnit = (BaseEnemy)use;
            if (pUnit)
            {
                pUnit.SetDestination(pUnityToKill);
            }
        }

        // Hacemos que Tesla no atake!!
        var pTesla = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_TESLA);
        pTesla.SetCauseDamage(false);
        
    }

    /// <summary>
    /// The die delegate reads CurrentSetting when she dies, not now. This ends whatever step is
    /// current at that moment, which is meant to be this custom wait step. Defender bosses and
    /// minions call BackBehaviour(false) and are sent to her. All other units call plain
    /// BackBehaviour().
    /// </summary>
    private void OnStartWaitIronLadyDie()
    {
        var pUnity = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_IRONLADY);
        pUnity.SetDieDelegate((BaseUnity unity) =>
        {
            CurrentSetting.DoEndDelegate();
        });

        // Hacemos que los clentes ataquen al libertador
        var pUnits = new List<BaseUnity>();
        pUnits.AddRange(GameWorld.GetUnitsManager().GetPlayer());
        pUnits.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        foreach (var use in pUnits)
        {
            BaseEnemy pEnemy = (BaseEnemy)use;
            if (pEnemy)
            {
                if (pEnemy.m_EnemyType == EnemyType.ENEMY_DEFENDER_BOSS || pEnemy.m_EnemyType == EnemyType.ENEMY_DEFENDER_MINION)
                {
                    pEnemy.BackBehaviour(false);
                    pEnemy.SetDestination(pUnity);
                }
                else
                {
                    pEnemy.BackBehaviour();
                }
            }
        }
    }

    /// <summary>
    /// Casts each defender to BaseEnemy in the foreach and stops its behaviours. Then the HUD is
    /// opened for the maximus hero to prompt the ground shake.
    /// </summary>
    private void OnStartCommandMaximusSkill()
    {
        var pEnemies = new List<BaseUnity>();
        pEnemies.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        foreach (BaseEnemy pEnemy in pEnemies)
        {
            pEnemy.StopBehaviours(true);
        }


        ShowHUD(HeroType.HERO_MAXIMUS);
    }

    private void OnFinishCommandMaximusSkill()
    {
        CloseHUD();
    }

    /// <summary>
    /// End delegate of the one-second wait after the skill camera. If the maximus hero is still
    /// found, it is put into its do-nothing action.
    /// </summary>
    private void OnMaximusSkillComplete()
    {
        var pHero = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS);
        if (pHero)
            pHero.DONOTHINGAction();
    }


    private void OnStartGilgaDashDialogue()
    {
        PlayVO(HeroType.HERO_CHARGER);
    }

    /// <summary>
    /// Switches off damage from the maximus and charger heroes before the step that waits for the
    /// maximus hero to die. This way neither of them hurts the units attacking him.
    /// </summary>
    private void OnStartFocusToWaitDie()
    {
        var pHero = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS);
        if (pHero)
            pHero.SetCauseDamage(false);

        pHero = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER);
        if (pHero)
            pHero.SetCauseDamage(false);
    }

    /// <summary>
    /// Forces Tesla's electric current through GetSkill, which returns null when the hero or skill
    /// is missing. A die delegate is set on the maximus hero that ends the current step, and team 2
    /// is sent after him. Damage from him and from the charger hero is switched off again, using
    /// fresh lookups.
    /// </summary>
    private void OnStartWaitMaximusDie()
    {
        var pSkill = GetSkill(HeroType.HERO_TESLA, SkillType.ELECTRIC_CURRENT);
        pSkill.ForceUse();

        var pUnity = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS);
        pUnity.SetDieDelegate((BaseUnity unity) =>
        {
            CurrentSetting.DoEndDelegate();
        });

        SetDefendersToAttack(pUnity);

        pUnity = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_MAXIMUS);
        if (pUnity)
            pUnity.SetCauseDamage(false);

        // Hacemos que Gigas no atake
        pUnity = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER);
        if (pUnity)
            pUnity.SetCauseDamage(false);
      
    }

    /// <summary>
    /// Turns the charger hero toward Tesla and sets the target seeker to Tesla before opening the
    /// HUD. ShowHUD then stops the hero's behaviours, so the hero waits for the player's dash.
    /// </summary>
    private void OnStartCommandGilgaSkill()
    {
        var pHero = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER);
        var pTarget = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_TESLA);

        pHero.LookAtPoint(pTarget.GetPosition(), false);
        pHero.m_TargetSeeker.Target = new SeekUnityInfo(pTarget);

        ShowHUD(HeroType.HERO_CHARGER);
    }

    /// <summary>
    /// After the HUD closes, every unit on TEAM_2 from both lists is killed, with the charger
    /// hero's transform passed as the killer.
    /// </summary>
    private void OnFinishCommandGilgaSkill()
    {
        CloseHUD();

        // Matamos las unidades del equipo 2
        var pHero = GameWorld.GetUnitsManager().GetHero(HeroType.HERO_CHARGER);

        var pUnits = new List<BaseUnity>();
        pUnits.AddRange(GameWorld.GetUnitsManager().GetPlayer());
        pUnits.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        foreach (var pUnit in pUnits)
        {
            var pEnemy = (BaseEnemy)pUnit;
            if (pEnemy.GetUnityTeam() == TeamType.TEAM_2)
                pEnemy.Kill(pHero.GetTransform());
        }
    }



    /// <summary>
    /// Shows the battle HUD panel, records the hero, turns on its HUD interaction, builds its GUI
    /// and shows the skills part. Last, it stops the hero's behaviours, so it stands still while
    /// the prompt is open.
    /// </summary>
    private void ShowHUD(HeroType eHeroType)
    {
        var pHudController = PanelControllerBase.GetPanel<BattleHudController>();
        pHudController.gameObject.SetActive(true);

        m_pHeroWithHUD = GameWorld.GetUnitsManager().GetHero(eHeroType);

        m_pHeroWithHUD.SetHUDInteraction(true);
        m_pHeroWithHUD.InitGUI();
        pHudController.ShowSkillsPart();

        m_pHeroWithHUD.StopBehaviours();
    }

    /// <summary>
    /// Undoes ShowHUD in reverse: it turns off the recorded hero's HUD interaction, clears the
    /// panel's player interaction, hides the panel and forgets the hero.
    /// </summary>
    private void CloseHUD()
    {
        var pHudController = PanelControllerBase.GetPanel<BattleHudController>();

        m_pHeroWithHUD.SetHUDInteraction(false);
        pHudController.ClearPlayerInteraction();
        pHudController.gameObject.SetActive(false);
        m_pHeroWithHUD = null;
    }

    /// <summary>
    /// Returns null when the hero or its skill is missing or fails the Unity object check.
    /// Otherwise it returns the hero's skill.
    /// </summary>
    private BaseSkill GetSkill(HeroType eHero, SkillType eSkill)
    {
        var pHero = GameWorld.GetUnitsManager().GetHero(eHero);
        if (pHero)
        {
            var pSkill = pHero.GetSkill(eSkill);
            if (pSkill)
                return pSkill;
        }

        return null;
    }

    /// <summary>
    /// Goes through both the player and defender lists and sends only TEAM_2 units toward the given
    /// unit.
    /// </summary>
    private void SetDefendersToAttack(BaseUnity pUnit)
    {
        var pUnits = new List<BaseUnity>();
        pUnits.AddRange(GameWorld.GetUnitsManager().GetPlayer());
        pUnits.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        foreach (var pUnitT in pUnits)
        {
            var pEnemy = (BaseEnemy)pUnitT;
            if (pEnemy.GetUnityTeam() == TeamType.TEAM_2)
                pEnemy.SetDestination(pUnit);
        }
    }


}

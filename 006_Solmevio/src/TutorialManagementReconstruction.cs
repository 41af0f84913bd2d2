/*
 * Runs the base-management part of the tutorial after the battle. Init builds the step list and
 * starts InitProcess. InitProcess loads the player's base, waits for the Base Management scene,
 * lowers resources, hides the end screen, and disables the menu dialogs and buttons before calling
 * InitializeSteps. The first dialogue step rearranges the base into five buildings and repairs the
 * destroyed ones one by one; the final step re-enables the menu. Skip swaps in a fade, rebuild and
 * fade sequence that places six buildings, repairs them all and saves them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialManagementReconstruction : TutorialBattleBase
{
    /// <summary>
    /// Dialogs hidden while the tutorial runs, filled by DisableMenu. The event and promotion
    /// entries are null when those features are inactive, so the loops over this array skip nulls.
    /// </summary>
    protected GameObject[] m_vManagementMenuDialogs;
    /// <summary>
    /// Every UIButton under the ManagementMenu, inactive ones included. SetButtonsEnabled needs
    /// DisableMenu to have filled this first.
    /// </summary>
    protected UIButton[] m_vManagementMenuButtons;
    private readonly int BUILDING_REMAINING_TIME = 5;
    /// <summary>
    /// Amount taken off the nano and thorium maxima at start. It is the same amount the collect
    /// step later puts into each extractor.
    /// </summary>
    private readonly int RESOURCE_AMOUNT = 150;

    /// <summary>
    /// Buildings placed by RearrangeBase, in placement order. StartReapir and RebuildForSkip walk
    /// this list.
    /// </summary>
    private List<BaseBuilding> m_pBuildings = new List<BaseBuilding>();
    
    #region Tutorial Base Methods
    public override TUTORIAL_TYPE GetTutorialType()
    {
        return TUTORIAL_TYPE.ManagementReconstruction;
    }

    public override void Init(CommonDefs.SimpleCommand pOnFinishCallback)
    {
        base.Init(pOnFinishCallback);

        // Settings must be assigned here, before InitProcess reaches InitializeSteps at its end.
        Settings = GetTutorialSettings();

        ((MonoBehaviour)Manager).StartCoroutine(InitProcess());
    }
    #endregion

    protected IEnumerator InitProcess()
    {
        Log("InitProcess");

        GameModeChanger.GetInstance().LoadMyBase();

        // Polls every frame until no level load is in progress and the loaded scene is Base
        // Management; there is no timeout.
        while (true)
        {
            if (!GameModeChanger.GetInstance().IsLoadingLevel())
            {
                if (Application.loadedLevelName == "Base Management")
                {
                    break;
                }
            }

            yield return null;    
        }

        MusicPlayer.Resume(0f);

        // Sets each resource just below its maximum: with a nano maximum of 1000, the player holds
        // 850.
        Player.GetInstance().GetData().SetNano(Player.GetInstance().GetData().GetMaximumNano() - RESOURCE_AMOUNT);
        Player.GetInstance().GetData().SetThorium(Player.GetInstance().GetData().GetMaximumThorium() - RESOURCE_AMOUNT);

        if (TutorialBattle.GetInstance().GetEndScreen() != null)
        {
            TutorialBattle.GetInstance().GetEndScreen().gameObject.SetActive(false);
        }

        // The arrow pool is set up before InitializeSteps, so arrows are available to the steps
        // that point at targets.
        TutorialPopup.InitArrowPool();

        DisableMenu();

        InitializeSteps();

        yield break;
    }

    /// <summary>
    /// Gathers the dialogs and buttons to hide and disable. The game-event and promotion dialogs
    /// are only added, and so only toggled here and later, when an event is active or a promotion
    /// exists.
    /// </summary>
    private void DisableMenu()
    {
        ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();

        pMenu.SetAchievementVisible(false, false);

        bool bGameEvent = false;

        if (SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() != GameEventsManager.EVENT_TYPE.NONE)
        {
            bGameEvent = true;
        }

        bool bPromotion = false;

        if (SingletonClass<PromotionsManager>.HasInstance() && SingletonClass<PromotionsManager>.GetInstance().HasPromotion)
        {
            bPromotion = true;
        }

        // Passing true includes inactive children, so buttons that are hidden right now are
        // disabled as well.
        m_vManagementMenuButtons = pMenu.GetComponentsInChildren<UIButton>(true);
        m_vManagementMenuDialogs = new GameObject[]{
            pMenu.GetDialogReports(),
            pMenu.GetDialogShield(),
            pMenu.GetDialogLeaderBoard(),        
            pMenu.GetDialogQuests(),        
            pMenu.GetDialogClan(),        
            pMenu.GetDialogWelcome(),        
            pMenu.GetDialogSettings(),       
            bGameEvent ? pMenu.GetDialogGameEvents() : null,
            bPromotion ? pMenu.GetDialogPromotionEvents() : null
        };

        SetMenuDialogsActive(false);
        SetButtonsEnabled(false);
    }

    protected void SetMenuDialogsActive(bool bActive)
    {
        ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();

        for (int i = 0; i < m_vManagementMenuDialogs.Length; ++i)
        {
            if (m_vManagementMenuDialogs[i] != null)
            {
                m_vManagementMenuDialogs[i].SetActive(bActive);
            }
        }

        // The mini chat follows the same flag as the dialogs.
        pMenu.SetMiniChatVisible(bActive, false);
    }

    protected void SetButtonsEnabled(bool bEnabled)
    {
        UIButton.CONTROL_STATE eState = (bEnabled) ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED;

        for (int i = 0; i < m_vManagementMenuButtons.Length; ++i)
        {
            if (m_vManagementMenuButtons[i] != null)
            {
                m_vManagementMenuButtons[i].SetControlState(eState);
            }
        }
    }

    /// <summary>
    /// Builds the ordered step list in four sections: rebuilding, summoning minions, achievements
    /// and the Heroes Hall. Dialogue steps pass fAutoFinish, 9, to SetAutoFinish. The first step
    /// rearranges and repairs the base, the second shows the skip button, the collect step uses
    /// RESOURCE_AMOUNT for both extractors, and the last step restores the menu through
    /// OnFinishTutorial.
    /// </summary>
    protected TutorialSettings[] GetTutorialSettings()
    {
        string szHeroName = DorvenexUtility.HeroTypeToString(HeroType.HERO_MAXIMUS);
        float fAutoFinish = 9f;

        TutorialSettings[] sets = new TutorialSettings[]
        {
            ////////////////////////////////////////////////////////////////////////////////////////
            // Rebuild Base
            ////////////////////////////////////////////////////////////////////////////////////////
            new TutorialSettings("Management_Maximus_1")
                .SetDialogue(szHeroName, 1462, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish)
                .AddStartDelegate(OnStartFirstDialogue),

            new TutorialSettings("Management_Maximus_2")
                .SetDialogue(szHeroName, 1463, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish)
                .AddStartDelegate(OnStartSecondDialogue),

            new TutorialSettings("Management_Maximus_3")
                .SetDialogue(szHeroName, 1464, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            new TutorialSettingsCollectResource("Management_CollectResources")
                .SetBuildingToCollect(new BUILDING_TYPE[] { BUILDING_TYPE.ExtractorNano, BUILDING_TYPE.ExtractorThorium}, RESOURCE_AMOUNT)
                .SetMessage(1485, null)
                .AddAnalytic("Step 14: Collected resources"),

            ////////////////////////////////////////////////////////////////////////////////////////
            // Summon Minions
            ////////////////////////////////////////////////////////////////////////////////////////
            new TutorialSettings("Management_Maximus_4")
                .SetDialogue(szHeroName, 1465, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            new TutorialSettings("Management_Maximus_5")
                .SetDialogue(szHeroName, 1466, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            new TutorialSettingsDeployUnits("Management_DeployBetles")
                .SetUnitsToDeploy(EnemyType.ENEMY_BEETLE, 6)
                .SetMessage(1486, null),

            new TutorialSettings("Management_Maximus_6")
                .SetDialogue(szHeroName, 1467, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            ////////////////////////////////////////////////////////////////////////////////////////
            // Achievements
            ////////////////////////////////////////////////////////////////////////////////////////
            new TutorialSettings("Management_Maximus_7")
                .SetDialogue(szHeroName, 1468, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            new TutorialSettings("Management_Maximus_8")
                .SetDialogue(szHeroName, 1469, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            new TutorialSettingsSeeAchievements("Management_ShowAchievements")
                .SetMessage(1487, null)
                .AddAnalytic("Step 19: Tap Globe of Quests"),

            new TutorialSettings("Management_Maximus_9")
                .SetDialogue(szHeroName, 1470, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            ////////////////////////////////////////////////////////////////////////////////////////
            // Heroes Hall
            ////////////////////////////////////////////////////////////////////////////////////////
            new TutorialSettingsPurchaseBuilding("Management_PurchaseHeroesHall")
                .SetBuilding(BUILDING_TYPE.HeroesHall)
                .SetMessage(1488, null),

            new TutorialSettings("Management_Maximus_10")
                .SetDialogue(szHeroName, 1471, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            new TutorialSettings("Management_Maximus_11")
                .SetDialogue(szHeroName, 1472, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish),

            new TutorialSettings("Management_Maximus_12")
                .SetDialogue(szHeroName, 1459, true, null, TutorialSettings.Character.Maximus)
                .SetAutoFinish(fAutoFinish)
                .AddEndDelegate(OnFinishTutorial),
        };

        return sets;
    }

    #region Callbacks
    /// <summary>
    /// Rebuilding starts as the first dialogue begins; the repairs run as a coroutine on Manager,
    /// so they continue over the following seconds.
    /// </summary>
    private void OnStartFirstDialogue()
    {
        RearrangeBaseForTutorial();

        ((MonoBehaviour)Manager).StartCoroutine(
            StartReapir()
        );
    }

    /// <summary>
    /// Shows the skip-tutorial control from the second dialogue on; OnFinishTutorial hides it
    /// again.
    /// </summary>
    private void OnStartSecondDialogue()
    {
        ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();

        pMenu.SetSkipTutorialVisibility(true, true);
    }

    /// <summary>
    /// Repairs destroyed buildings one at a time and waits 1.2 seconds after every building,
    /// repaired or not. Five buildings take 6 seconds, and the undestroyed main hall only adds a
    /// wait.
    /// </summary>
    private IEnumerator StartReapir()
    {
        float fWaitEach = 1.2f;
        foreach (BaseBuilding pBuild in m_pBuildings)
        {
            if (pBuild.GetBuildingState() == BuildingState.DESTROYED)
            {
                pBuild.StartRepair(false);
            }

            yield return new WaitForSeconds(fWaitEach);
        }
    }

    private void OnStartSummoningMininons()
    {
        ((MonoBehaviour)Manager).StartCoroutine(ProcessSummoningMininons());
    }

    /// <summary>
    /// Waits one frame, then polls every frame until the player's army holds at least 12 beetles;
    /// while the army is null, it keeps waiting.
    /// </summary>
    private IEnumerator ProcessSummoningMininons()
    {
        yield return null;

        bool bComplete = false;

        while (!bComplete)
        {
            ArmyData pArmyData = Player.GetInstance().GetArmyData();

            if (pArmyData != null)
            {
                int iBeetleCount = pArmyData.GetAmountByType(EnemyType.ENEMY_BEETLE);

                if(iBeetleCount >= 12)
                {
                    bComplete = true;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Undoes DisableMenu: shows the dialogs, enables the buttons, unlocks building selection and
    /// hides the skip control, then reports the final analytics step.
    /// </summary>
    private void OnFinishTutorial()
    {
        SetMenuDialogsActive(true);
        SetButtonsEnabled(true);

        ManagementInputReceiver.GetInstance().SetLockSelection(false);

        ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();

        pMenu.SetSkipTutorialVisibility(false, false);

        EventsHelper.OnFinishBattleTutorialStep("Step 25: Complete Tutorial");
    }
    #endregion

    /// <summary>
    /// Building types and positions are paired by index, so the main hall goes to (10, 0, -5) and
    /// the nano extractor to (-20, 0, -15).
    /// </summary>
    protected void RearrangeBaseForTutorial()
    {
        BUILDING_TYPE[] pFirstBuildings = new BUILDING_TYPE[]
        {
            BUILDING_TYPE.MainHall,
            BUILDING_TYPE.ExtractorNano,
            BUILDING_TYPE.ExtractorThorium,
            BUILDING_TYPE.NanoBotsFactory,
            BUILDING_TYPE.NanoBotsCamp,
        };

        Vector3[] vFirstPositions = new Vector3[]
        {
            new Vector3(10f, 0f, -5f),
            new Vector3(-20f, 0f, -15f),
            new Vector3(-20f, 0f, 5f),
            new Vector3(10f, 0f, 20f),
            new Vector3(40f, 0f, 20f),
        };

        RearrangeBase(pFirstBuildings, vFirstPositions);
    }

    /// <summary>
    /// vFirstPositions must be at least as long as pFirstBuildings. The first existing building of
    /// each type is reused, or a new one is created. Every building is set to level 0, and all
    /// except a main hall are destroyed.
    /// </summary>
    protected void RearrangeBase(BUILDING_TYPE[] pFirstBuildings, Vector3[] vFirstPositions)
    {
        //Clear it! 
        BuildingsTileManager.GetInstance().Clear();

        m_pBuildings = new List<BaseBuilding>();

        for (int i = 0; i < pFirstBuildings.Length; ++i)
        {
            BUILDING_TYPE eType = pFirstBuildings[i];
            Vector3 pPos = vFirstPositions[i];

            BaseBuilding pBuild = BuildingsInfoManager.GetInstance().GetFirstBuilding(eType);

            if (pBuild == null)
            {
                pBuild = BaseBuilding.Create<BaseBuilding>(new BuildingSettings(eType, 0));
            }
            m_pBuildings.Add(pBuild);

            pBuild.SetPosition(pPos);
            pBuild.SetLevel(0);

            //Destroy all other than main hall
            if (eType != BUILDING_TYPE.MainHall)
            {
                pBuild.SetBuildingState(BuildingState.DESTROYED);
            }

            // Every placed building takes the team of the first entry, which is the main hall in
            // both callers.
            pBuild.SetCurrentTeam(m_pBuildings[0].GetUnityTeam());
        }

        BaseBuilding[] vSceneBuildings = GameWorld.GetUnitsManager().GetBuildingsArray();
        for (int i = 0; i < vSceneBuildings.Length; ++i)
        {
            if(vSceneBuildings[i] != null && !BuildingsTileManager.GetInstance().ContainsBuilding(vSceneBuildings[i]))
            {
                vSceneBuildings[i].Despawn();
            }
        }

        // The unit manager's building list is replaced by exactly the placed buildings, in
        // placement order.
        GameWorld.GetUnitsManager().GetBuildings().Clear();
        GameWorld.GetUnitsManager().GetBuildings().AddRange(m_pBuildings);
    }

    /// <summary>
    /// Installs the skip sequence as the new step list, then reports the skip analytics event.
    /// </summary>
    public override void Skip()
    {
        ((MonoBehaviour)Manager).StartCoroutine(SkipProcess());
        EventsHelper.OnFinishBattleTutorialStep("Step X: Skip Tutorial");
    }

    /// <summary>
    /// Has three steps: a fade-in that runs OnStartSkip, a wait of 2 during which RebuildForSkip
    /// runs, and a fade-out that unlocks the camera, input and troop input, sets the zoom and logs
    /// completion.
    /// </summary>
    private IEnumerator SkipProcess()
    {
        TutorialSettings[] sets = new TutorialSettings[]
        {
            new TutorialSettingsFade("Management_Skip")
                .SetFadeIn(null)
                .AddStartDelegate(OnStartSkip),

            new TutorialSettingsWait("Management_Build")
                .SetWait(2f)
                .AddStartDelegate(RebuildForSkip),

            new TutorialSettingsFade("Management_Skip")
                .SetFadeOut(null)
                .SetAttackWithDamage(true)
                .SetLockCamera(false)
                .SetLocksInput(false)
                .SetLocksTroopInput(false)
                .SetZoomPercent(0.5f, 0f)
                .AddAnalytic("Step 25: Complete Tutorial"),
        };

        Settings = sets;
        InitializeSteps();
        yield break;
    }

    /// <summary>
    /// Hides the arrows. When an end screen exists, places it 5 below the menu's z, so a menu at z
    /// 0 puts the end screen at z -5.
    /// </summary>
    private void OnStartSkip()
    {
        CurrentSetting.HideAllArrows();

        ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();

        PanelControllerBase pEndScreen = TutorialBattle.GetInstance().GetEndScreen();
        if (pEndScreen == null)
        {
            return;
        }
        Vector3 vPos = pEndScreen.transform.position;
        vPos.z = pMenu.transform.position.z - 5f;
        pEndScreen.transform.position = vPos;
    }

    /// <summary>
    /// Restores the menu and closes any open tutorial popup. It then lays out the base with the
    /// Heroes Hall added, repairs every placed building including the main hall, and saves the
    /// scene buildings.
    /// </summary>
    private void RebuildForSkip()
    {
        SetMenuDialogsActive(true);
        SetButtonsEnabled(true);

        TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(false);
        if (pPopup != null && pPopup.IsOpen())
        {
            pPopup.Close();
        }

        BUILDING_TYPE[] pFirstBuildings = new BUILDING_TYPE[]
        {
            BUILDING_TYPE.MainHall,
            BUILDING_TYPE.ExtractorNano,
            BUILDING_TYPE.ExtractorThorium,
            BUILDING_TYPE.NanoBotsFactory,
            BUILDING_TYPE.NanoBotsCamp,
            BUILDING_TYPE.HeroesHall,
        };

        Vector3[] vFirstPositions = new Vector3[]
        {
            new Vector3(10f, 0f, -5f),
            new Vector3(-20f, 0f, -15f),
            new Vector3(-20f, 0f, 5f),
            new Vector3(10f, 0f, 20f),
            new Vector3(40f, 0f, 20f),
            new Vector3(10f, 0f, -35f),
        };

        RearrangeBase(pFirstBuildings, vFirstPositions);

        foreach (BaseBuilding pBuild in m_pBuildings)
        {
            pBuild.StartRepair(false);
        }

        // Save scene buildings
        BaseBuilding.SaveSceneBuildings(true);
    }
}

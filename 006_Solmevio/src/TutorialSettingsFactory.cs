/*
 * Builds the ordered step lists that drive each in-game tutorial, one list per TUTORIAL_TYPE. A
 * caller gets the shared instance through GetInstance and asks GetTutorialBlock for a type, which
 * dispatches to a protected builder. Each builder fetches localized text through Lokaki, fills
 * placeholders such as "<HeroName>" or "<BuildingName>" with names from DorvenexUtility, and
 * chains setters on new TutorialSettings objects. Array order is step order. Analytic markers are
 * attached to the first and last steps so a tutorial's start and end can be reported. Clear drops
 * the shared instance so the next GetInstance builds a fresh one.
 */
using UnityEngine;

/// <summary>
/// The class holds no state besides the shared instance, so every block is rebuilt from scratch on
/// each request, and its localized text is fetched anew each time.
/// </summary>
public class TutorialSettingsFactory
{
    /// <summary>
    /// Shared instance created on first GetInstance call and reset to null by Clear.
    /// </summary>
    private static TutorialSettingsFactory m_instance;

    public TutorialSettingsFactory()
    {
    }

    /// <summary>
    /// Lazy creation: the first call constructs the instance and later calls return that same
    /// object until Clear runs.
    /// </summary>
    public static TutorialSettingsFactory GetInstance()
    {
        if( m_instance == null )
        {
            m_instance  =   new TutorialSettingsFactory();
        }

        return m_instance;
    }

    /// <summary>
    /// After this, the next GetInstance call creates a new instance; any reference a caller already
    /// holds stays usable, because the class keeps no other state.
    /// </summary>
    public static void Clear()
    {
        m_instance  =   null;
    }

    /// <summary>
    /// Maps a tutorial type to its step array. Callers must handle a null result, which comes back
    /// for BattleIntro and for any enum value without a case. Each call returns a newly built
    /// array, so callers may modify the steps without affecting later requests.
    /// </summary>
    public TutorialSettings[]   GetTutorialBlock    ( TUTORIAL_TYPE eType )
    {
        // Stays null when no case matches, which is how unsupported types are reported to the
        // caller.
        TutorialSettings[]      tList   =   null;

        switch( eType )
        {
        // Each case only forwards to one builder. Adding a new TUTORIAL_TYPE needs both a case
        // here and a builder, or the type silently yields null.
        case TUTORIAL_TYPE.BattleIntro:             tList   =   GetTutorialBattleIntro();           break;
        case TUTORIAL_TYPE.FirstAttack:             tList   =   GetTutorialFirstAttack();           break;
        case TUTORIAL_TYPE.InstructionsMoveHero:    tList   =   GetTutorialInstructionsMoveHero();  break;
        case TUTORIAL_TYPE.InstructionsUseSkill:    tList   =   GetTutorialInstructionsUseSkill();  break;
        case TUTORIAL_TYPE.InstructionsMoveTroop:   tList   =   GetTutorialInstructionsMoveTroop(); break;
        case TUTORIAL_TYPE.Victory:                 tList   =   GetTutorialVictory();               break;
        case TUTORIAL_TYPE.Login:                   tList   =   GetTutorialLogin();                 break;
        case TUTORIAL_TYPE.CollectThorium:              tList   =   GetTutorialCollectThorium();        break;
        case TUTORIAL_TYPE.BuildNanoExtractor:          tList   =   GetTutorialBuildNanoExtractor();    break;
        case TUTORIAL_TYPE.BuildNanoWarehouse:          tList   =   GetTutorialBuildNanoWarehouse();    break;
        case TUTORIAL_TYPE.CollectNano:                 tList   =   GetTutorialCollectNano();           break;
        case TUTORIAL_TYPE.Quest:                       tList   =   GetTutorialQuest();                 break;
        // begin structured tutorial
        case TUTORIAL_TYPE.CollectResources:            tList   =   GetTutorialCollectResources();      break;
        case TUTORIAL_TYPE.BuildBotFactory:             tList   =   GetTutorialBuildBotFactory();       break;
        case TUTORIAL_TYPE.TapBotFactory:               tList   =   GetTutorialTapBotFactory();         break;
        case TUTORIAL_TYPE.PrepareBattle:               tList   =   GetTutorialPrepareBattle();         break;
        case TUTORIAL_TYPE.BuildHeroesHall:             tList   =   GetTutorialBuildHeroesHall();       break;
        case TUTORIAL_TYPE.Battle:                      tList   =   GetTutorialBattle();                break;
        case TUTORIAL_TYPE.SecondBattle:                tList   =   GetTutorialSecondBattle();          break;
        case TUTORIAL_TYPE.Report:                      tList   =   GetTutorialReport();                break;
        case TUTORIAL_TYPE.Shield:                      tList   =   GetTutorialShield();                break;
        case TUTORIAL_TYPE.AttackTip:                   tList   =   GetTutorialAttackTip();             break;
        // This case reads the current player's hero, so it needs an existing Player instance with
        // hero info when it is requested.
        case TUTORIAL_TYPE.SinglePlayerFirstLevel:      tList   =   GetSinglePlayerFirstLevel();        break;
        // The ClanWar type is served by the war donation builder, whose method name does not
        // follow the GetTutorial pattern.
        case TUTORIAL_TYPE.ClanWar:                     tList   =   GetWarDonationTutorial();           break;
        case TUTORIAL_TYPE.HeroDefender:                tList   =   GetTutorialHeroDefender();          break;
        // end structured tutorial
        default: break;
        }

        // Null for unmatched types; otherwise the builder's array, which can also be empty or null
        // depending on the builder.
        return  tList;
    }

    /// <summary>
    /// Logs an error and returns null, so asking for BattleIntro gives the caller null just like an
    /// unknown type.
    /// </summary>
    protected TutorialSettings[]    GetTutorialBattleIntro()
    {
        Debug.LogError("NOOOOO deprecatd code!!");
        return null;
    }

    /// <summary>
    /// First-attack sequence: camera moves framing three hero dialogues. The TUTORIAL_START marker
    /// sits on step 0 and TUTORIAL_END on the last step, both with 1.0f.
    /// </summary>
    protected TutorialSettings[]    GetTutorialFirstAttack()
    {
        // texts
        string  HeroName    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  FirstAttack_Dialogue1   =   Lokaki.GetText( 457 );
        string  MainHallName            =   DorvenexUtility.BuildingTypeToString( BUILDING_TYPE.MainHall );
        // string.Replace returns a new string, so the result must be reassigned. If the localized
        // text has no "<BuildingName>" placeholder, it is left unchanged.
        FirstAttack_Dialogue1   =   FirstAttack_Dialogue1.Replace( "<BuildingName>", MainHallName );

        string  FirstAttack_Dialogue2   =   Lokaki.GetText( 458 );
        string  FirstAttack_Dialogue3   =   Lokaki.GetText( 459 );

        // The trailing index comments mark each step's position in the array, which is the order
        // the steps run.
        TutorialSettings[]  tList       =   new TutorialSettings[] {
                new   TutorialSettings( "FirstAttack_CameraMove" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 1.0f ),                   // 0
                new   TutorialSettings( "FirstAttack_Dialogue1" ).SetDialogue( HeroName, FirstAttack_Dialogue1, true ),                 // 1       
                new   TutorialSettings( "FirstAttack_Dialogue2" ).SetDialogue( HeroName, FirstAttack_Dialogue2, true ),                 // 2
                new   TutorialSettings( "FirstAttack_CameraShowEnemyBase" ),                                                            // 3
                new   TutorialSettings( "FirstAttack_Dialogue3" ).SetDialogue( HeroName, FirstAttack_Dialogue3, true ),                 // 4
                new   TutorialSettings( "FirstAttack_CameraBackToHero" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 1.0f )
        };

        // Post-pass over every step instead of chaining setters on each one: borders are shown for
        // all steps, and input is locked only where needed.
        for( int i = 0; i < tList.Length; ++i )
        {
            tList[ i ].m_bShowBorders = true;

            // Steps whose EndsWithTap() reports false get input locked. Steps that end on a tap
            // keep input open so the tap can reach them. Which steps qualify is decided by
            // TutorialSettings.
            if( tList[ i ].EndsWithTap() == false )
            {
                tList[ i ].SetLocksInput(true);
            }
        }

        return tList;
    }

    /// <summary>
    /// Two-step hero-move instruction: a message step that carries both the START and END analytics
    /// (2.0f), then a one-second auto-finishing step with input locked.
    /// </summary>
    protected TutorialSettings[]    GetTutorialInstructionsMoveHero()
    {
        string  HeroName    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS);

        string  Business_FinalInstructions_Dialogue1    =   Lokaki.GetText( 460 );
        // The hero name is substituted into the message before it is attached to step 0.
        Business_FinalInstructions_Dialogue1    =   Business_FinalInstructions_Dialogue1.Replace( "<HeroName>", HeroName );

        // Start and end analytics sit on the same first step, so both are attached together when
        // this block is built.
        TutorialSettings[]  tList   =   new TutorialSettings[] {
              new   TutorialSettings( "InstructionsMoveHero_AttackTower" ).SetMessage( Business_FinalInstructions_Dialogue1 ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 2.0f ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 2.0f ),
              new   TutorialSettings( "InstructionsMoveHero_WaitHeroMove" ).SetAutoFinish( 1f ).SetLocksInput( true )
        };


        return tList;
    }

    /// <summary>
    /// Skill tutorial: spawn, dialogue, zoom, wait for skill use, wait for enemy death, closing
    /// dialogue, reinforcement spawn.
    /// </summary>
    protected TutorialSettings[]    GetTutorialInstructionsUseSkill()
    {
        string  HeroName    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  InstructionsUseSkill_Dialogue1  =   Lokaki.GetText( 461 );
        // The variable names do not follow the text key order. Dialogue2 takes key 463 and is
        // shown at step 5, while Dialogue3 takes key 462, gets the hero name, and is shown as the
        // step 3 message.
        string  InstructionsUseSkill_Dialogue2  =   Lokaki.GetText( 463 );
        string  InstructionsUseSkill_Dialogue3  =   Lokaki.GetText( 462 );

        InstructionsUseSkill_Dialogue3          =   InstructionsUseSkill_Dialogue3.Replace( "<HeroName>", HeroName );

        // Analytic chain across blocks: START 3.0f on step 0 is closed by STEP_END 3.0f on step 5.
        // That same step opens STEP_START 4.0f, which GetTutorialInstructionsMoveTroop closes with
        // TUTORIAL_END 4.0f.
        TutorialSettings[]  tList  =    new TutorialSettings[] {
                new   TutorialSettings( "InstructionsUseSkill_SpawnDefensor" ).SetBordersVisible( true ).SetAutoFinish(1.5f).SetLocksInput(true).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 3.0f ),                  // 0
                new   TutorialSettings( "InstructionsUseSkill_Dialogue1" ).SetBordersVisible( true ).SetDialogue( HeroName, InstructionsUseSkill_Dialogue1, true ),     // 1
                new   TutorialSettings( "InstructionsUseSkill_ZoomOut" ).SetAutoFinish(1f).SetLocksInput( true ),                                                   // 2
                new   TutorialSettings( "InstructionsUseSkill_WaitUseSkill").SetMessage( InstructionsUseSkill_Dialogue3 ),                                           // 3
                new   TutorialSettings( "InstructionsUseSkill_WaitEnemyDie" ).SetBordersVisible( true ).SetLocksInput( true ),                                      // 4
                new   TutorialSettings( "InstructionsUseSkill_Dialogue2" ).SetBordersVisible( true ).SetDialogue( HeroName, InstructionsUseSkill_Dialogue2, true )
                      .AddAnalytic( ANALYTIC_TYPE.TUTORIAL_STEP_END, 3.0f ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_STEP_START, 4.0f ),// 5
                new   TutorialSettings( "InstructionsUseSkill_SpawnReinforcement" ).SetBordersVisible(true).SetLocksInput(true)            // 6
        };

        return                tList;
    }

    /// <summary>
    /// Troop-move tutorial: it substitutes the beetle unit name into one text and the hero name
    /// into another, then runs six steps and ends on the 4.0f END marker.
    /// </summary>
    protected TutorialSettings[]    GetTutorialInstructionsMoveTroop()
    {
        string  HeroName    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );
        string  UnitName    =   DorvenexUtility.EnemyTypeToString( EnemyType.ENEMY_BEETLE );

        string  InstructionsMoveTroop_Dialogue1     =   Lokaki.GetText( 464 );
        InstructionsMoveTroop_Dialogue1             =   InstructionsMoveTroop_Dialogue1.Replace( "<UnitName>", UnitName );

        string  InstructionsMoveTroop_Dialogue2     =   Lokaki.GetText( 465 );
        InstructionsMoveTroop_Dialogue2             =   InstructionsMoveTroop_Dialogue2.Replace( "<HeroName>", HeroName );

        // Key 862 is used as-is, with no placeholder substitution.
        string Tutorial_862                          =   Lokaki.GetText( 862 );

        // Step 3 both shows a message and auto-finishes after 6 seconds. Step 4 shows its hint for
        // up to 10 seconds before moving on.
        TutorialSettings[]  tList  =  new TutorialSettings[] {
                new TutorialSettings( "InstructionsMoveTroop_ZoomOut" ).SetAutoFinish(1f),                                         // 0
                new TutorialSettings( "InstructionsMoveTroop_AttackTower").SetMessage( InstructionsMoveTroop_Dialogue1 ),          // 1
                new TutorialSettings( "InstructionsMoveTroop_CameraFocusMainHall" ).SetAutoFinish( 1f ),                           // 2
                new TutorialSettings( "InstructionsMoveTroop_HeroAttackMainHall").SetAutoFinish(6f).SetMessage( InstructionsMoveTroop_Dialogue2 ), // 3
                new TutorialSettings( "InstructionsMoveTroop_Hint1" ).SetMessage( Tutorial_862 ).SetAutoFinish( 10.0f ),           // 4
                new TutorialSettings( "InstructionsMoveTroop_WaitBaseWipe" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 4.0f )       // 5
        };

        return tList;
    }

    /// <summary>
    /// Victory sequence: zoom and level-up animation, a wait for the level-up popup where START
    /// 5.0f begins, one bordered dialogue, and END 5.0f on the final victory-popup wait.
    /// </summary>
    protected TutorialSettings[]    GetTutorialVictory()
    {
        string  HeroName    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Victory_Dialogue1   =   Lokaki.GetText( 466 );

        // Steps 0, 1, 3 and 5 auto-finish on timers; step 5 pauses 0.4 seconds between the
        // dialogue and the victory popup wait.
        TutorialSettings[]  tList   =   new TutorialSettings[] {
                new TutorialSettings( "Victory_ZoomToHero" ).SetAutoFinish(1f),                                    // 0
                new TutorialSettings( "Victory_AnimateHeroLevelUp" ).SetAutoFinish( 1f ),                          // 1
                new TutorialSettings( "Victory_WaitLevelUpPopup" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 5.0f ), // 2
                new TutorialSettings( "Victory_ZoomOut" ).SetAutoFinish( 1f ),                                     // 3
                new TutorialSettings( "Victory_Dialogue1" ).SetBordersVisible( true ).SetDialogue( HeroName, Victory_Dialogue1, true ), // 4
                new TutorialSettings( "Victory_Wait1" ).SetAutoFinish( 0.4f ),                                     // 5
                new TutorialSettings( "Victory_WaitVictoryPopup" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 5.0f )  // 6
        };

        return tList;
    }

    /// <summary>
    /// Single-step block whose only step carries both START and END with 6.0f, so both markers
    /// attach to the same login wait.
    /// </summary>
    protected TutorialSettings[] GetTutorialLogin()
    {
		TutorialSettings[]    tList     =         new TutorialSettings[]
           {
				new   TutorialSettings( "Login_WaitSuccessLogin").AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 6.0f ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 6.0f ),            // 0
            };

        return tList;
    }

    /// <summary>
    /// Thorium collection: camera move, a wait for a building to finish, then two hero dialogues.
    /// The second one ends with false and also covers the wait for collection.
    /// </summary>
    protected TutorialSettings[]    GetTutorialCollectThorium()
    {
        string  HeroName            =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Thorium             =   DorvenexUtility.ResourceTypeToString( RESOURCE_TYPE.Thorium );
        // The resource color is taken from DorvenexUtility so the name matches that resource's
        // color elsewhere.
        Color   ThoriumColor        =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Thorium );

        string  Dialogue1           =   Lokaki.GetText( 468 );

        string  Dialogue2           =   Lokaki.GetText( 469 );            
        // The resource name is placed between the color's string form and the "[#]" marker before
        // being substituted into the text.
        Dialogue2                   =   Dialogue2.Replace( "<ResourceName>", ThoriumColor + Thorium + "[#]" );

        // This block has no analytic markers, unlike the structured tutorials below.
        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new   TutorialSettings( "CollectThorium_CameraMove" ).SetAutoFinish( 1f ),                                                          // 0
                new   TutorialSettings( "CollectThorium_WaitFinishBuilding" ),                                                                      // 1
                new   TutorialSettings( "CollectThorium_Dialogue1" ).SetDialogue( HeroName, Dialogue1, true ),                                      // 2
                new   TutorialSettings( "CollectThorium_Dialogue2AndWaitCollect" ).SetDialogue( HeroName, Dialogue2, false ),                       // 3
           };

        return  tList;
    }

    protected TutorialSettings[]    GetTutorialBuildNanoExtractor()
    {
        string  HeroName                =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Nano                    =   DorvenexUtility.BuildingTypeToString( BUILDING_TYPE.ExtractorNano );
        Color   NanoColor               =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Nano );

    
         // Zero-length array rather than null, so GetTutorialBlock's caller receives a non-null
         // block with no steps for BuildNanoExtractor.
         TutorialSettings[]    tList     =            new TutorialSettings[] {
         };

        return  tList;
    }

    /// <summary>
    /// Warehouse tutorial: an opening dialogue-plus-message step, then shop-open, purchase,
    /// building-appear, placement and build-finish waits.
    /// </summary>
    protected TutorialSettings[] GetTutorialBuildNanoWarehouse()
    {
        string      HeroName    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string      Nano        =   DorvenexUtility.BuildingTypeToString( BUILDING_TYPE.WarehouseNano );
        string      Nano2       =   DorvenexUtility.ResourceTypeToString( RESOURCE_TYPE.Nano );
        Color       NanoColor   =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Nano );

        string      Tutorial_473                 =   Lokaki.GetText( 473 );
        // Two placeholders are filled in one text. The building name comes from
        // BUILDING_TYPE.WarehouseNano and the resource name from RESOURCE_TYPE.Nano, both wrapped
        // in the Nano color.
        Tutorial_473                 =   Tutorial_473.Replace( "<BuildingName>", NanoColor + Nano + "[#]" );
        Tutorial_473                 =   Tutorial_473.Replace( "<ResourceName>", NanoColor + Nano2 + "[#]" );

        string  Tutorial_474         =   Lokaki.GetText( 474 );
        Tutorial_474                 =   Tutorial_474.Replace( "<BuildingName>", NanoColor + Nano + "[#]" );

        // Step 0 sets both a dialogue (ending false) and a separate message. The other five steps
        // use only their names and default settings.
        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new   TutorialSettings( "BuildNanoWarehouse_Dialogue1" ).SetDialogue( HeroName, Tutorial_473, false ).SetMessage( Tutorial_474 ),    // 0
                new   TutorialSettings( "BuildNanoWarehouse_WaitFinishOpenShopping" ),                                  // 1
                new   TutorialSettings( "BuildNanoWarehouse_WaitPurchaseItem" ),                                        // 2
                new   TutorialSettings( "BuildNanoWarehouse_WaitAppearBuilding" ),                                      // 3
                new   TutorialSettings( "BuildNanoWarehouse_PlaceBuilding" ),                                           // 4
                new   TutorialSettings( "BuildNanoWarehouse_Dialogue2AndWaitFinishBuilding" ),                          // 5
           };

        return  tList;
    }

    /// <summary>
    /// Single step that shows the colored Nano resource name in a non-tap dialogue while waiting
    /// for collection.
    /// </summary>
    protected TutorialSettings[]    GetTutorialCollectNano()
    {
        string  HeroName            =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Nano                =   DorvenexUtility.ResourceTypeToString( RESOURCE_TYPE.Nano );
        Color   NanoColor           =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Nano );

        string  CollectNano_Dialogue1           =   Lokaki.GetText( 475 );
        CollectNano_Dialogue1                   =   CollectNano_Dialogue1.Replace( "<ResourceName>", NanoColor + Nano + "[#]" );

        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new   TutorialSettings( "CollectNano_Dialogue1AndWaitCollect" ).SetDialogue( HeroName, CollectNano_Dialogue1, false ),   // 0
           };

        return  tList;
    }

    /// <summary>
    /// Quest tutorial: START 11.0f on the first dialogue, a wait for the menu animation, a tap
    /// dialogue, and END 11.0f once the menu closes.
    /// </summary>
    protected TutorialSettings[]    GetTutorialQuest()
    {
        string  HeroName            =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string Quest_Dialogue1           =   Lokaki.GetText( 476 );

        string Quest_Dialogue2           =   Lokaki.GetText( 477 );

        // Step 0's dialogue ends with false, so the step lasts until the quest opens; step 2 ends
        // with true.
        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new   TutorialSettings( "Quest_Dialogue1AndWaitOpenQuest" ).SetDialogue( HeroName, Quest_Dialogue1, false ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 11.0f ),     // 0
                new   TutorialSettings( "Quest_WaitMenuOpenAnimation" ),                                                                                // 1
                new   TutorialSettings( "Quest_Dialogue2" ).SetDialogue( HeroName, Quest_Dialogue2, true ),                                             // 2
                new   TutorialSettings( "Quest_WaitCloseMenu" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 11.0f ),                                       // 3
           };

        return  tList;
    }


    /// <summary>
    /// First structured step: two dialogues that open and close the 7.0f analytic. The second one
    /// fills two placeholders with Thorium and Nano names, each in its own resource color.
    /// </summary>
    protected TutorialSettings[]        GetTutorialCollectResources()
    {           
        string  HeroName                =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Thorium                 =   DorvenexUtility.ResourceTypeToString( RESOURCE_TYPE.Thorium );
        Color   ThoriumColor            =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Thorium );

        string  Nano                    =   DorvenexUtility.ResourceTypeToString( RESOURCE_TYPE.Nano );
        Color   NanoColor               =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Nano );

        string  CollectResources_Dialogue1      =   Lokaki.GetText( 833 );
        string  CollectResources_Dialogue2      =   Lokaki.GetText( 834 );
        // Distinct placeholders "<ResourceName1>" and "<ResourceName2>" keep the two replacements
        // from touching each other.
        CollectResources_Dialogue2              =   CollectResources_Dialogue2.Replace( "<ResourceName1>", ThoriumColor + Thorium + "[#]" );
        CollectResources_Dialogue2              =   CollectResources_Dialogue2.Replace( "<ResourceName2>", NanoColor + Nano + "[#]" );

        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new   TutorialSettings( "CollectResources_Dialogue1" ).SetDialogue( HeroName, CollectResources_Dialogue1, true ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 7.0f ),              // 0
                new   TutorialSettings( "CollectResources_Dialogue2AndWaitCollect" ).SetDialogue( HeroName, CollectResources_Dialogue2, false ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 7.0f ),     // 1
           };

        return  tList;
    }

    /// <summary>
    /// Bot factory build flow, with the same shop, purchase, appear, place and finish waits as the
    /// warehouse block, framed by two non-tap dialogues.
    /// </summary>
    protected TutorialSettings[]    GetTutorialBuildBotFactory()
    {
        string  HeroName            =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  BotFactory          =   DorvenexUtility.BuildingTypeToString( BUILDING_TYPE.NanoBotsFactory );
        // The variable is named BlueColor but holds GUI_LIGHT_YELLOW_COLOR, and that value is what
        // colors the factory name in both texts.
        Color   BlueColor           =   Defs.GUI_LIGHT_YELLOW_COLOR;

        string  Tutorial_835        =   Lokaki.GetText( 835 );
        Tutorial_835                =   Tutorial_835.Replace( "<BuildingName>", BlueColor + BotFactory + "[#]" );
        
        string  Tutorial_836        =   Lokaki.GetText( 836 );
        Tutorial_836                =   Tutorial_836.Replace( "<BuildingName>", BlueColor + BotFactory + "[#]" );

        string  Tutorial_837        =   Lokaki.GetText( 837 );

        // START 8.0f opens here, but this block never closes it. The matching TUTORIAL_END 8.0f is
        // on step 5 of GetTutorialTapBotFactory.
        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new   TutorialSettings( "BuildBotFactory_Dialogue1" ).SetDialogue( HeroName, Tutorial_835, false ).SetMessage( Tutorial_836 ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 8.0f ),   // 0
                new   TutorialSettings( "BuildBotFactory_WaitFinishOpenShopping" ),                                                                             // 1
                new   TutorialSettings( "BuildBotFactory_WaitPurchaseItem" ),                                                                                   // 2
                new   TutorialSettings( "BuildBotFactory_WaitAppearBuilding" ),                                                                                 // 3
                new   TutorialSettings( "BuildBotFactory_PlaceBuilding" ),                                                                                      // 4
                new   TutorialSettings( "BuildBotFactory_Dialogue2AndWaitFinishBuilding" ).SetDialogue( HeroName, Tutorial_837, false, new Vector3( 0, 70, 0 ) ),   // 5
           };

        return  tList;
    }

    /// <summary>
    /// Factory tapping tutorial: it works out how many bots the player can still train, puts that
    /// count and the Nano name into a hint, and runs selection and popup waits.
    /// </summary>
    protected TutorialSettings[]    GetTutorialTapBotFactory()
    {
        string  HeroName            =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Nano                 =   DorvenexUtility.ResourceTypeToString( RESOURCE_TYPE.Nano );
        Color   NanoColor            =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Nano );

        // Fallback count used when there is no Player instance or no army data.
        int     iNumBotsCanTrain     =   6;
        if( Player.HasInstance() )
        {
            ArmyData    pArmyData    =   Player.GetInstance().GetArmyData();
            if( pArmyData != null )
            {
                // Cap against which the current beetle count is subtracted.
                int     iMaxTrainableBots   =   12;
                int     iCurrentBotsAmount  =   pArmyData.GetAmountByType( EnemyType.ENEMY_BEETLE );

                // Example: 4 beetles in the army gives 12 - 4 = 8 bots shown in the hint. With no
                // army data the hint shows 6.
                iNumBotsCanTrain    =   iMaxTrainableBots - iCurrentBotsAmount;
            }
        }

        string  Tutorial_838        =   Lokaki.GetText( 838 );
        Tutorial_838                =   Tutorial_838.Replace( "<ResourceName>", NanoColor + Nano + "[#]" );
        // ThousandFormat with false formats the count before it is wrapped in light yellow and the
        // "[#]" marker.
        Tutorial_838                =   Tutorial_838.Replace( "<BotAmount>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormat(iNumBotsCanTrain, false) + "[#]" );

        string  Tutorial_832        =   Lokaki.GetText( 832 );

        // Step 3 shows its hint with a (0, -68, 0) offset, and step 5 carries the END 8.0f that
        // closes the marker opened in GetTutorialBuildBotFactory.
        TutorialSettings[]    tList     =            new TutorialSettings[] {
            new   TutorialSettings( "TapBotFactory_WaitSelectBuilding" ),                               // 0
                new   TutorialSettings( "TapBotFactory_WaitTapMenu" ),                                  // 1
                new   TutorialSettings( "TapBotFactory_WaitFinishOpenPopup" ),                          // 2
                new   TutorialSettings( "TapBotFactory_Hint1" ).SetMessage( Tutorial_838, new Vector3( 0, -68, 0 ) ),               // 3
                new   TutorialSettings( "TapBotFactory_WaitFinishEnemy" ).SetDialogue( HeroName, Tutorial_832, false ), // 4
                new   TutorialSettings( "TapBotFactory_WaitClosePopup" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 8.0f ), // 5
                new   TutorialSettings( "TapBotFactory_WaitFinishClosePopup" )                          // 6
           };

        return  tList;
    }


    /// <summary>
    /// Battle preparation: a non-tap dialogue waiting for the attack click (START 9.0f), a wait for
    /// the find-match screen, a tap dialogue, and a final non-tap dialogue offset by (0, 60, 0)
    /// that carries END 9.0f.
    /// </summary>
    protected TutorialSettings[]    GetTutorialPrepareBattle()
    {
        string  HeroName            =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Nano                =   DorvenexUtility.ResourceTypeToString( RESOURCE_TYPE.Nano );
        Color   NanoColor           =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Nano );

        string  Tutorial_961        =   Lokaki.GetText( 961 );    
        string  Tutorial_962        =   Lokaki.GetText( 962 );
        string  Tutorial_963        =   Lokaki.GetText( 963 );

        TutorialSettings[]    tList     =            new TutorialSettings[] {
            new   TutorialSettings( "PrepareBattle_WaitClickAttack" ).SetDialogue( HeroName, Tutorial_961, false ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 9.0f ), // 0
                new   TutorialSettings( "PrepareBattle_WaitFinishOpenFindMatch" ),                  // 1
                new   TutorialSettings( "PrepareBattle_Dialogue1" ).SetDialogue( HeroName, Tutorial_962, true ),                // 2
                new   TutorialSettings( "PrepareBattle_WaitClickFindMatch" ).SetDialogue( HeroName, Tutorial_963, false, new Vector3( 0, 60, 0 ) ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 9.0f ) // 3
           };

        return  tList;
    }


    /// <summary>
    /// Heroes hall tutorial: it substitutes the colored hall name into two texts, runs the six-step
    /// build flow, and adds two closing tap dialogues.
    /// </summary>
    protected TutorialSettings[]    GetTutorialBuildHeroesHall()
    {
        string  HeroName            =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  HeroesHall          =   DorvenexUtility.BuildingTypeToString( BUILDING_TYPE.HeroesHall );
        Color   HeroesHallColor     =   Defs.GUI_LIGHT_YELLOW_COLOR;

        // Key 843 becomes the step 0 message and key 839 becomes the step 6 dialogue; both get the
        // same colored hall name.
        string  Tutorial_843        =   Lokaki.GetText( 843 );   
        Tutorial_843                =   Tutorial_843.Replace( "<BuildingName>", HeroesHallColor + HeroesHall + "[#]" );

        string  Tutorial_839        =   Lokaki.GetText( 839 );   
        Tutorial_839                =   Tutorial_839.Replace( "<BuildingName>", HeroesHallColor + HeroesHall + "[#]" );

        string  Tutorial_840        =   Lokaki.GetText( 840 );

        // END 12.0f is on step 5, so the two dialogues after the building finishes fall outside
        // the measured span.
        TutorialSettings[]    tList     =            new TutorialSettings[] {
                // begin build heroes hall
                new   TutorialSettings( "BuildHeroesHall_Dialogue1" ).SetMessage(Tutorial_843).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_START, 12.0f ),        // 0
                new   TutorialSettings( "BuildHeroesHall_WaitFinishOpenShopping" ),                         // 1
                new   TutorialSettings( "BuildHeroesHall_WaitPurchaseItem" ),                               // 2
                new   TutorialSettings( "BuildHeroesHall_WaitAppearBuilding" ),                             // 3
                new   TutorialSettings( "BuildHeroesHall_PlaceBuilding" ),                                  // 4
                new   TutorialSettings( "BuildHeroesHall_Dialogue2AndWaitFinishBuilding" ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 12.0f ),            // 5
                new   TutorialSettings( "BuildHeroesHall_Dialogue3" ).SetDialogue( HeroName, Tutorial_839, true ),   // 6
                new   TutorialSettings("BuildHeroesHall_Dialogue4").SetDialogue(HeroName, Tutorial_840, true)
           };

        return  tList;
    }

    /// <summary>
    /// One-step battle hint with a (0, -20, 0) offset; GetTutorialSecondBattle reuses the same text
    /// key, 478.
    /// </summary>
    protected TutorialSettings[]    GetTutorialBattle()
    {
        string  Hint1           =   Lokaki.GetText( 478 );

        TutorialSettings[]    tList     =            new TutorialSettings[] {
            new TutorialSettings("Battle_Hint1").SetMessage(Hint1, new Vector3(0, -20, 0))
                
           };

        return  tList;
    }

    /// <summary>
    /// Second battle: camera intro, dialogue, hints, a power-up section, the battle itself and a
    /// closing dialogue. It opens with STEP_START 10.0f and closes with TUTORIAL_END 10.0f.
    /// </summary>
    protected TutorialSettings[]    GetTutorialSecondBattle()
    {
        string  HeroName                    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Tutorial_738                =   Lokaki.GetText( 738 );
        string  Tutorial_1358               =   Lokaki.GetText( 1358 );
        string  Tutorial_1360               =   Lokaki.GetText( 1360 );
        string  Tutorial_1359               =   Lokaki.GetText( 1359 );
        string  Tutorial_776                =   Lokaki.GetText( 776 );
        string  Tutorial_786                =   Lokaki.GetText( 786 );
        string  Tutorial_478                =   Lokaki.GetText( 478 );

        // Only step 0 locks input and shows borders; it auto-finishes after 2.5 seconds. The two
        // hint steps "SecondBattle_Hint1" and "SecondBattle_Hint1-2" show the same text with the
        // same offset, and the step names, hyphen included, are passed as they are.
        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new TutorialSettings( "SecondBattle_CameraMove1" ).SetBordersVisible( true ).SetLocksInput( true ).SetAutoFinish(2.5f).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_STEP_START, 10.0f ),
                new TutorialSettings( "SecondBattle_Dialogue1" ).SetDialogue( HeroName, Tutorial_738, true ),                              
                new TutorialSettings( "SecondBattle_Hint1" ).SetMessage( Tutorial_478, new Vector3(0, -20, 0) ),               
                new TutorialSettings( "SecondBattle_Hint1-2" ).SetMessage( Tutorial_478, new Vector3(0, -20, 0) ),               
                new TutorialSettings( "SecondBattle_WaitGiveInstructions" ),                               
                new TutorialSettings( "SecondBattle_Hint2" ).SetMessage( Tutorial_776, new Vector3(0, -20, 0) ).SetAutoFinish(10f),
                new TutorialSettings( "SecondBattle_PowerUpDropNew"),
                new TutorialSettings( "SecondBattle_PowerUpDialog" ).SetDialogue(HeroName, Tutorial_1358, true),
                new TutorialSettings( "SecondBattle_PowerUpWaitInstruction" ).SetMessage( Tutorial_1359.Replace( "<HeroName>", HeroName ) ),
                new TutorialSettings( "SecondBattle_PowerUpWaitHeroReach"),
                new TutorialSettings( "SecondBattle_PowerUpDialog2" ).SetDialogue(HeroName, Tutorial_1360, true),
                new TutorialSettings( "SecondBattle_WaitBattle"),                              
                new TutorialSettings( "SecondBattle_WaitWinBattleAnimations"),      
                new TutorialSettings( "SecondBattle_Dialogue2" ).SetDialogue( HeroName, Tutorial_786, true ).AddAnalytic( ANALYTIC_TYPE.TUTORIAL_END, 10.0f )
                
           };

        return  tList;
    }

    /// <summary>
    /// Report tutorial: four tap dialogues. The second one names the cash resource using text key
    /// 167, in the Cash resource color.
    /// </summary>
    protected TutorialSettings[]    GetTutorialReport()
    {
        string  HeroName                =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Gold                    =   Lokaki.GetText( 167 );
        // The color comes from RESOURCE_TYPE.Cash while the label comes from a separate text key,
        // so the two are chosen independently.
        Color   GoldColor               =   DorvenexUtility.GetResourceColor( RESOURCE_TYPE.Cash );

        string  Dialogue1               =   Lokaki.GetText( 481 );

        string  Dialogue2                         =   Lokaki.GetText( 482 );
        Dialogue2                         =   Dialogue2.Replace( "<ResourceName>", GoldColor + Gold + "[#]" );

        string  Tutorial_1356               =   Lokaki.GetText( 1356 );
        string  Tutorial_1357               =   Lokaki.GetText( 1357 );

        TutorialSettings[]    tList     =            new TutorialSettings[] {
                new   TutorialSettings( "Report_Dialogue1" ).SetDialogue ( HeroName, Dialogue1, true ),
                new   TutorialSettings( "Report_Dialogue2" ).SetDialogue( HeroName, Dialogue2, true ),
                new   TutorialSettings( "Report_Dialogue3" ).SetDialogue(HeroName, Tutorial_1356, true),
                new   TutorialSettings( "Report_Dialogue4" ).SetDialogue(HeroName, Tutorial_1357, true)
           };

        return  tList;
    }

    /// <summary>
    /// Single hint step whose message is the literal text "null", shown at a (0, -20, 0) offset.
    /// </summary>
    protected TutorialSettings[]    GetTutorialShield()
    {
        TutorialSettings[]  tList   =   new TutorialSettings[] {
            new TutorialSettings( "Shield_Hint1" ).SetMessage("null", new Vector3(0, -20, 0))            // 0
        };

        // The lock type is set on the field after construction, not through a chained setter, and
        // it switches the step to TapToStep.
        tList[0].m_eLockInputType  =   TutorialSettings.LOCK_INPUT_TYPE.TapToStep;

        return tList;
    }

    /// <summary>
    /// Single tap dialogue spoken by Maximus using text key 370.
    /// </summary>
    protected TutorialSettings[]        GetTutorialAttackTip()
    {
        string  HeroName                    =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  Dialogue1                   =   Lokaki.GetText( 370 );

        TutorialSettings[]    tList     =   new TutorialSettings[] {
                new TutorialSettings( "AttackTip_Hint1" ).SetDialogue( HeroName, Dialogue1, true ),
           };

        return tList;
    }

    /// <summary>
    /// Single-player first level: a locked 2.5-second camera intro, Maximus dialogues, waits for
    /// hero drop, a treasure hit, instructions and the win, then two offset dialogues and a
    /// popup-close wait.
    /// </summary>
    protected TutorialSettings[]    GetSinglePlayerFirstLevel()
    {
        string  maximusName     =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );
        // The speaker is always Maximus, but the "<HeroName>" in step 4's message is the player's
        // current hero. This call uses Player.GetInstance() directly, without the HasInstance
        // check used in GetTutorialTapBotFactory.
        string  heroName        =   DorvenexUtility.HeroTypeToString( Player.GetInstance().GetHeroInfo().GetHeroType() );

        string  heroTrapped     =   Lokaki.GetText( 1038 );
        string  defenseHero1    =   Lokaki.GetText( 1039 );
        string  defenseHero2    =   Lokaki.GetText( 1040 );
        string  defenseHero3    =   Lokaki.GetText( 1041 );
        string  dropHero        =   Lokaki.GetText( 1042 );
        string  movingHero1     =   Lokaki.GetText( 1043 );
        string  movingHero2     =   Lokaki.GetText( 1044 );
        string  closePopup1     =   Lokaki.GetText( 1045 );
        string  closePopup2     =   Lokaki.GetText( 1046 );

        // No analytic markers are attached anywhere in this block.
        TutorialSettings[]    tList = new TutorialSettings[] {
			// begin structured tutorial
			
            new TutorialSettings( "SinglePlayerFirstLevel_CameraMove1" ).SetBordersVisible( true ).SetLocksInput( true ).SetAutoFinish(2.5f), // 0
            new TutorialSettings( "SinglePlayerFirstLevel_Dialogue1" ).SetDialogue( maximusName, heroTrapped, true ), // 1
            new TutorialSettings( "SinglePlayerFirstLevel_Dialogue2" ).SetDialogue( maximusName, defenseHero1, true ), // 2
            new TutorialSettings( "SinglePlayerFirstLevel_Dialogue3" ).SetDialogue( maximusName, defenseHero2, true ), // 3
            new TutorialSettings( "SinglePlayerFirstLevel_WaitDropHero" ).SetMessage( defenseHero3.Replace( "<HeroName>", heroName ) ), // 4
            new TutorialSettings( "SinglePlayerFirstLevel_WaitHitTreasure" ), // 5
            new TutorialSettings( "SinglePlayerFirstLevel_CameraMove2" ).SetAutoFinish(1f), // 6
            new TutorialSettings( "SinglePlayerFirstLevel_Dialogue4" ).SetDialogue( maximusName, dropHero, true ), // 7
            new TutorialSettings( "SinglePlayerFirstLevel_Dialogue5" ).SetDialogue( maximusName, movingHero1, true ), // 8
            new TutorialSettings( "SinglePlayerFirstLevel_WaitGiveInstructions" ).SetMessage( movingHero2 ), // 9
            new TutorialSettings( "SinglePlayerFirstLevel_WaitWinGame" ), // 10
            new TutorialSettings( "SinglePlayerFirstLevel_Dialogue6" ).SetDialogue( maximusName, closePopup1, true, new Vector3(50, 17, 0) ), // 11 - move down fisrt time to take space for back and ok buttons
            new TutorialSettings( "SinglePlayerFirstLevel_Dialogue7" ).SetDialogue( maximusName, closePopup2, true, new Vector3(0, 17, 0) ), // 12 - second time move mid
            new TutorialSettings( "SinglePlayerFirstLevel_WaitClosePopup" ), // 13
	    };

        return tList;
    }

    /// <summary>
    /// Clan war tutorial: twelve Maximus tap dialogues in a fixed order, covering donation, league
    /// and war texts, with no waits between them.
    /// </summary>
    protected TutorialSettings[]    GetWarDonationTutorial()
    {
        string  maximusName     =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );

        string  firstMessage    =   Lokaki.GetText( 1285 );
        string  secondMessage   =   Lokaki.GetText( 1286 );
        string  thirdMessage    =   Lokaki.GetText( 1287 );
        // The text keys are not in numeric order (1299 is the fourth message, and 1297 and 1298
        // come later), so their order here sets the order of the dialogues.
        string  fourthMessage   =   Lokaki.GetText( 1299 );
        string  fifthMessage    =   Lokaki.GetText( 1288 );
        string  league1         =   Lokaki.GetText( 1289 );
        string  league2         =   Lokaki.GetText( 1297 );
        string  war1            =   Lokaki.GetText( 1290 );
        string  war2            =   Lokaki.GetText( 1291 );
        string  war3            =   Lokaki.GetText( 1292 );
        string  war4            =   Lokaki.GetText( 1293 );
        string  war5            =   Lokaki.GetText( 1298 );

        // Every step ends with true and carries no analytics or offsets, so this block runs purely
        // as successive tap dialogues.
        TutorialSettings[]    tList = new TutorialSettings[] {
			// begin structured tutorial
			
            new TutorialSettings( "TutorialClan_WarDonation01" ).SetDialogue( maximusName, firstMessage, true ),   
            new TutorialSettings( "TutorialClan_WarDonation02" ).SetDialogue( maximusName, secondMessage, true ),     
            new TutorialSettings( "TutorialClan_WarDonation03" ).SetDialogue( maximusName, thirdMessage, true ),     
            new TutorialSettings( "TutorialClan_WarDonation04" ).SetDialogue( maximusName, fourthMessage, true ),    
            new TutorialSettings( "TutorialClan_WarDonation05" ).SetDialogue( maximusName, fifthMessage, true ),      
            new TutorialSettings( "TutorialClan_League01" ).SetDialogue( maximusName, league1, true ),         
            new TutorialSettings( "TutorialClan_League02" ).SetDialogue( maximusName, league2, true ),            
            new TutorialSettings( "TutorialClan_War01" ).SetDialogue( maximusName, war1, true ),                
            new TutorialSettings( "TutorialClan_War02" ).SetDialogue( maximusName, war2, true ),                
            new TutorialSettings( "TutorialClan_War03" ).SetDialogue( maximusName, war3, true ),                
            new TutorialSettings( "TutorialClan_War04" ).SetDialogue( maximusName, war4, true ),                
            new TutorialSettings( "TutorialClan_War05" ).SetDialogue( maximusName, war5, true ),            
	    };

        return tList;
    }

    /// <summary>
    /// Hero defender tutorial: two dialogues introducing the new hero, four waits through the
    /// heroes hall and locker room to the defender tab, then three dialogues.
    /// </summary>
    protected TutorialSettings[]   GetTutorialHeroDefender()
    {
        string  maximusName     =   DorvenexUtility.HeroTypeToString( HeroType.HERO_MAXIMUS );
        string  ladyName        =   DorvenexUtility.HeroTypeToString( HeroType.HERO_IRONLADY );

        // The new hero's name is wrapped in GUI_LIGHT_YELLOW_COLOR and the "[#]" marker before it
        // is put into the first message.
        Color   ladyColor       =   Defs.GUI_LIGHT_YELLOW_COLOR;

        string  msg1            =   Lokaki.GetText( 1400 );
        string  msg2            =   Lokaki.GetText( 1401 );
        string  msg3            =   Lokaki.GetText( 1402 );
        string  msg4            =   Lokaki.GetText( 1403 );
        string  msg5            =   Lokaki.GetText( 1404 );

        // The last three dialogues share a (58, -10, 0) offset. The first two use the default
        // position.
        TutorialSettings[]    tList = new TutorialSettings[] {
            new TutorialSettings( "HeroDefender_Dialogue1" ).SetDialogue( maximusName, msg1.Replace( "<NewHeroName>", ladyColor + ladyName + "[#]" ), true ),
            new TutorialSettings( "HeroDefender_Dialogue2" ).SetDialogue( maximusName, msg2, true ),
            new TutorialSettings( "HeroDefender_WaitShowHeroesHall" ),
            new TutorialSettings( "HeroDefender_WaitOpenHeroesLockerRoom" ),
            new TutorialSettings( "HeroDefender_WaitFinishOpenLockerRoom" ),
            new TutorialSettings( "HeroDefender_WaitOpenDefenderTab" ),
            new TutorialSettings( "HeroDefender_Dialogue3" ).SetDialogue( maximusName, msg3, true, new Vector3(58, -10, 0) ),
            new TutorialSettings( "HeroDefender_Dialogue4" ).SetDialogue( maximusName, msg4, true, new Vector3(58, -10, 0) ),
            new TutorialSettings( "HeroDefender_Dialogue5" ).SetDialogue( maximusName, msg5, true, new Vector3(58, -10, 0) )
	    };

        return tList;
    }
}

/*
 * A lazily created singleton that runs scripted tutorials by attaching callbacks to the steps of a
 * tutorial block and handing the block to the tutorial popup. StartTutorial first asks
 * MayShowTutorial for permission and fetches the step array from the settings factory. It then
 * records the type as current and registers start/end delegates at fixed step indices for that
 * type, and finally opens or queues the popup. As the popup runs each step, these callbacks move
 * and zoom the camera, freeze or redirect units, place highlights and arrows, and lock or unlock
 * input. CompleteTutorial persists completion, and the static Finish lets delayed code advance a
 * step by its name. The hand, line, selection highlight and cached menu buttons live on the
 * instance and are shared by every step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Step callbacks are instance methods, so the delegates registered in StartTutorial keep this
/// instance alive through the popup even after Clear drops the static reference.
/// </summary>
public class TutorialMisc
{

    /// <summary>
    /// Set only by GetInstance and reset by Clear; the static helpers treat a null instance as "no
    /// tutorial running".
    /// </summary>
    static TutorialMisc m_instance;


    /// <summary>
    /// The type passed to the last StartTutorial that passed MayShowTutorial. GetCurrentTutorial
    /// reads it, the Battle arrow logic branches on it, and MayShowTutorial resets it to None when
    /// its popup has closed.
    /// </summary>
    protected TUTORIAL_TYPE m_eTutorial;
    /// <summary>
    /// Created lazily by OnStartTutorialBattle2 and destroyed by OnStartWaitGiveInstructions, so it
    /// exists only between those two SecondBattle steps.
    /// </summary>
    protected TutorialHand m_pTutorialHand;
    /// <summary>
    /// One highlight object reused by every step that points at a UI element. Scale and offset
    /// persist from one step to the next, so a step that sets only a target inherits the previous
    /// step's framing.
    /// </summary>
    protected readonly TutorialSelection m_pTutorialSelection = new TutorialSelection();
    /// <summary>
    /// Drawn from the hero's position to the power-up drop; the drop coroutine builds it hidden and
    /// the wait-instruction step shows it.
    /// </summary>
    protected readonly TutorialLine m_pTutorialLine = new TutorialLine();
    /// <summary>
    /// Filled on the first SetManagementMenuButtonsEnabled call and reused after that; Clear nulls
    /// it so a new menu is looked up again.
    /// </summary>
    protected UIButton[] m_vManagementMenuButtons;


    public TutorialMisc()
    {
    }

    /// <summary>
    /// Creates the instance on first use. Code that starts tutorials goes through here, while the
    /// static queries below never create one.
    /// </summary>
    public static TutorialMisc GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new TutorialMisc();
        }

        return m_instance;
    }

    /// <summary>
    /// Drops the cached buttons before releasing the instance. The next GetInstance builds a fresh
    /// object, so the current tutorial type is lost as well.
    /// </summary>
    public static void Clear()
    {
        if (m_instance != null)
        {
            m_instance.m_vManagementMenuButtons = null;
        }

        m_instance = null;
    }

    /// <summary>
    /// Returns false when the tutorial may not be shown, when the factory has no block, or when the
    /// type has no case below. m_eTutorial is assigned before the switch, so a type that reaches
    /// the default branch is still recorded as current.
    /// </summary>
    public bool StartTutorial(TUTORIAL_TYPE eType)
    {
        TutorialSettings[] vSettings;
        TutorialSettings pSetting;

        if(!MayShowTutorial(eType))
        {
            return false;
        }

        // The fixed indices used below require a long enough block. For example, SecondBattle
        // touches index 13, so its block needs at least 14 steps or the array access throws.
        vSettings = TutorialSettingsFactory.GetInstance().GetTutorialBlock(eType);
        if(vSettings == null)
            return false;

        bool is_clan = false;
        m_eTutorial = eType;

        switch (eType)
        {
            case TUTORIAL_TYPE.Battle:
                // Step 0 is registered twice: once with the parameterless overload for camera and
                // HUD setup, and once with the overload that receives the step itself so arrows
                // can be attached.
                vSettings[0].SetStartDelegate(OnStartTutorialBattle);

                pSetting = vSettings[0];
                pSetting.SetStartDelegate(OnStartTutorialBattle, pSetting);

                // The last step's end callback unlocks camera movement and persists Battle as
                // completed.
                vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTutorialBattle);

                break;
            // SecondBattle step map: 0 camera, 2 arrows and camera lock, 3 hand, 4 hero
            // instructions, 6 power-up drop coroutine, 8 line and camera, 9 hero stop, 10 units
            // released, 13 dialogue and completion, last step follow-up.
            case TUTORIAL_TYPE.SecondBattle:
                vSettings[0].SetStartDelegate(OnStartTutorialBattle);

                // Index 2 receives the arrow callback here, while Battle uses index 0. Because
                // m_eTutorial is SecondBattle, only the hero drop button arrow is set.
                pSetting = vSettings[2];
                pSetting.SetStartDelegate(OnStartTutorialBattle, pSetting);

                vSettings[3].SetStartDelegate(OnStartTutorialBattle2);

                vSettings[4].SetStartDelegate(OnStartWaitGiveInstructions);
                vSettings[4].SetEndDelegate(OnEndWaitGiveInstructions);

                // New Power up drop
                vSettings[6].SetStartDelegate(OnStartPowerUpDropNew);

                vSettings[8].SetStartDelegate(OnStartPowerUpWaitInstruction);
                vSettings[8].SetEndDelegate(OnEndPowerUpWaitInstruction);

                vSettings[9].SetEndDelegate(OnPowerUpDropHeroReached);

                vSettings[10].SetEndDelegate(OnEndPowerUpDropNew);
                
                // SecondBattle is persisted as completed at step 13, before the block ends, so the
                // remaining steps do not affect whether it is offered again.
                vSettings[13].SetStartDelegate(OnStartSecondBattleDialogue);

                vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTutorialSecondBattle);

                break;
            // Report steps work on the social report popup: 1 highlights the first report, 2 moves
            // the highlight to its revenge point, and the last end clears it and completes the
            // tutorial.
            case TUTORIAL_TYPE.Report:
                is_clan = true;
                vSettings[0].SetStartDelegate(OnStartTutorialReport);
                vSettings[1].SetStartDelegate(OnStartReportShowResult);
                pSetting = vSettings[2];
                pSetting.SetStartDelegate(OnStartShowReportRevenge, pSetting);
                vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTutorialReport);
                break;
            // The shield step receives itself so its message can be rewritten with the player's
            // shield duration before it is shown.
            case TUTORIAL_TYPE.Shield:
                pSetting = vSettings[0];
                pSetting.SetStartDelegate(OnStartTutorialShield, pSetting);
                vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTutorialShield);
                break;
            case TUTORIAL_TYPE.AttackTip:
                vSettings[0].SetStartDelegate(OnStartTutorialAttackTip);
                vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTutorialAttackTip);
                break;
            // SinglePlayerFirstLevel step map: 0 camera, 2–3 objective highlight, 4 arrows with
            // the camera locked until its end, 6 enemies sent to the treasure, 9 treasure arrow
            // and unit release, 11 medal arrow, 13 continue-button arrow.
            case TUTORIAL_TYPE.SinglePlayerFirstLevel:
                vSettings[0].SetStartDelegate(OnStartTutorialSinglePlayerFirstLevel);
                vSettings[2].SetStartDelegate(OnStartShowObjective);
                vSettings[3].SetEndDelegate(OnEndShowObjective);

                pSetting = vSettings[4];
                pSetting.SetStartDelegate(OnStartTutorialBattle, pSetting);

                // Registered on the same step 4 whose start locks the camera, so the lock lasts
                // exactly as long as that step.
                vSettings[4].SetEndDelegate(OnDropHeroTutorial);

                vSettings[6].SetStartDelegate(OnStartCameraFocusToTreasure);

                pSetting = vSettings[9];
                pSetting.SetStartDelegate(OnStartWaitAttackTreasure, pSetting);
                pSetting.SetEndDelegate(OnEndWaitAttackTreasure);

                // Added more information about star
                pSetting = vSettings[11];
                pSetting.SetStartDelegate(OnStartShowMedal, pSetting);
                // This setting is to tell player he can press continue to get his reward

                pSetting = vSettings[13];
                pSetting.SetStartDelegate(OnStartShowContinueButton, pSetting);

                vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTutorialSinglePlayerFirstLevel);
                break;
                // Clan tutorials
            case TUTORIAL_TYPE.ClanWar:
                is_clan = true;
                WW.debug.log(WW.debug.cat.Tutorial, "TRYING TO START THIS");
                //Step One with Donate
                vSettings[0].SetStartDelegate(OnStartDonationTutorial);
                
                pSetting = vSettings[2];
                vSettings[2].SetStartDelegate(OnShowDonationTab, pSetting);

                pSetting = vSettings[3];
                vSettings[3].SetStartDelegate(OnShowDonationRequirements, pSetting);

                pSetting = vSettings[5];
                vSettings[5].SetStartDelegate(OnShowLeagueMinVics, pSetting);

                pSetting = vSettings[6];
                vSettings[6].SetStartDelegate(OnShowLeagueFinalStep, pSetting);

                //Step Three with Attacks
                pSetting = vSettings[7];
                vSettings[7].SetStartDelegate(OnShowAttackTutorial, pSetting);

                //Step Four with Wage Reward
                pSetting = vSettings[10];
                vSettings[10].SetStartDelegate(OnShoWarWageReward, pSetting);

                vSettings[vSettings.Length - 1].SetEndDelegate(OnEndClanTutorial);
                break;

            // HeroDefender step map: 2 camera to the hall with menu buttons disabled, 3 ChangeSkin
            // arrow, 5 defender tab arrow, 6–7 highlights. Step 7's end restores all input; the
            // block has no end callback that calls CompleteTutorial.
            case TUTORIAL_TYPE.HeroDefender:
                vSettings[2].SetStartDelegate(OnStartWaitShowHeroesHall);

                pSetting = vSettings[3];
                pSetting.SetStartDelegate(OnStartWaitOpenHeroesHall, pSetting);

                pSetting = vSettings[5];
                pSetting.SetStartDelegate(OnStartWaitOpenDefenderTab, pSetting);

                vSettings[6].SetStartDelegate(OnStartHeroDefenderHintDescription);
                vSettings[7].SetStartDelegate(OnStartHeroDefenderHintSelect);
                vSettings[7].SetEndDelegate(OnEndHeroDefenderHintSelect);
                break;
			// The type was already stored in m_eTutorial above, but nothing is added to the popup.
			default:
				return false;
        }

        // MayShowTutorial returned false when this same lookup gave null, so the popup is expected
        // here.
        TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(false);
        pPopup.AddTutorialStep(vSettings);

        // Report and ClanWar open the popup immediately; every other type is queued behind
        // whatever the popup manager is already showing.
        if (is_clan == true)
        {
            pPopup.Open();
        }
        else
        {
            pPopup.Queue();
        }

        return true;
    }

    /// <summary>
    /// Stops the battle timer and hides the first-battle HUD elements before the camera glides to
    /// the mission's start area.
    /// </summary>
    protected void OnStartTutorialBattle()
	{
		BattleHudController pController = PanelControllerBase.GetPanel<BattleHudController>();
        if (pController) pController.SetTimerIgnored(true);
        if (pController) pController.SetFirstBattleStuffActive(false);
       
        // A fixed world point for the battle map, passed to CameraMoveToMissionStartPos, which
        // also zooms.
        CameraMoveToMissionStartPos(new Vector3(-28.94619f, 0.0f, 38.46668f));
	}

    /// <summary>
    /// Builds a two-slot arrow array: slot 0 points at the first troop item only in the Battle
    /// tutorial, and slot 1 points at the hero drop button. A slot whose target is missing stays
    /// null in the array passed to SetArrowTargets.
    /// </summary>
    protected void OnStartTutorialBattle(object obj)
    {
        TutorialSettings pSettings;
        BattleHudController pController;

        if (obj is TutorialSettings)
        {
            pSettings = (TutorialSettings)obj;
            pController = PanelControllerBase.GetPanel<BattleHudController>();
            if (pController != null)
            {
                TutorialArrowSetting[] vSettings = new TutorialArrowSetting[2];

                if (m_eTutorial == TUTORIAL_TYPE.Battle)
                {
                    if(pController != null)
                    {
                        Transform pItem = pController.GetTutorialFirstTroopItem();
                        if(pItem != null)
                        {
                            vSettings[0] = new TutorialArrowSetting(pItem, TutorialArrow.ARROW_POSITION.TOP);
                        }
                    }
                }

                if(pController.GetHeroDropButton() != null)
                {
                    vSettings[1] = new TutorialArrowSetting(pController.GetHeroDropButton().transform, TutorialArrow.ARROW_POSITION.TOP);
                }

                pSettings.SetArrowTargets(vSettings);
            }
            else
            {
                Debug.LogError("Battle Hud not found for Battle tutorial!");
            }
        }

        // Camera movement stays locked from here until OnDropHeroTutorial,
        // OnStartWaitGiveInstructions or OnEndTutorialBattle unlocks it, even when no battle HUD
        // was found.
        SetSceneInputLocked(true);
    }
	
	/// <summary>
	/// Reuses an existing hand if there is one. A new hand starts at the origin and is then aimed
	/// at a fixed point.
	/// </summary>
	protected void OnStartTutorialBattle2()
	{
        if (m_pTutorialHand == null)
        {
            m_pTutorialHand = TutorialHand.Create();
            m_pTutorialHand.transform.position = Vector3.zero;
        }

        m_pTutorialHand.SetTarget(new Vector3(30f, -25f, 900f));
        m_pTutorialHand.SetVisible(true, true);
	}
	
	/// <summary>
	/// Assumes OnStartTutorialBattle2 at step 3 created the hand, because m_pTutorialHand is
	/// dereferenced without a null check; it is then cleared, destroyed and nulled. This also
	/// unlocks the camera locked at step 2.
	/// </summary>
	protected void OnStartWaitGiveInstructions()
	{
        SetSceneInputLocked(false);

        m_pTutorialHand.Clear();
        GameObject.Destroy(m_pTutorialHand.gameObject);
        m_pTutorialHand = null;

		BaseHero pHero = GameWorld.GetInstance().GetMainHero();
        if (pHero != null)
        {
            pHero.StopBehaviours(true);
            // Halts the hero and shows a localized talk balloon; OnEndWaitGiveInstructions
            // restores the behaviour and removes the balloon.
            pHero.SetTalkBalloon(Lokaki.GetText(743));
        }

        BattleHudController pController = PanelControllerBase.GetPanel<BattleHudController>();
        if (pController) pController.SetFirstBattleStuffActive(false);
	}
	
	/// <summary>
	/// Undoes OnStartWaitGiveInstructions: the hero resumes its previous behaviour, looks for a
	/// target again, and the balloon is cleared with null.
	/// </summary>
	protected void OnEndWaitGiveInstructions()
	{
		BaseHero pHero = GameWorld.GetInstance().GetMainHero();
        if (pHero != null)
        {
            pHero.BackBehaviour(false);
            pHero.SeekTarget();
            pHero.SetTalkBalloon(null);
        }
    }

    /// <summary>
    /// The step's work needs waits, so it runs as a coroutine through Scheduler instead of inside
    /// the callback.
    /// </summary>
    protected void OnStartPowerUpDropNew()
    {
        Scheduler.Execute(_OnStartPowerUpDropNew());
    }

    /// <summary>
    /// Freezes units, zooms the camera in, moves the hero to a free tile near a fixed point, spawns
    /// a crystal bonus power-up there, and prepares the hint line. On success with a camera, the
    /// waits add up to 0.3+0.5+0.3+0.2+0.3 = 1.6 s. On any failure it finishes the three power-up
    /// steps so the tutorial moves past them.
    /// </summary>
    protected System.Collections.IEnumerator _OnStartPowerUpDropNew()
    {
        // Units stay stopped until OnEndPowerUpDropNew, which runs when step 10 ends.
        GameWorld.GetUnitsManager().SetAllUnitsStopped(true, false);

        yield return new WaitForSeconds(0.3f); //Delay to start the effect on camera

        BaseCamera pCamera = GameWorld.GetInstance().GetMainCamera();
        if (pCamera)
        {
            // A relative zoom of -50 over 0.5 s; OnStartPowerUpWaitInstruction later animates +50
            // to return to the earlier zoom.
            AnimateFloatValue.Do(pCamera, EZAnimation.ANIM_MODE.FromTo, -50f, EZAnimation.quadraticInOut, 0.5F);
            yield return new WaitForSeconds(0.5f);
        }

        BaseHero pHero = GameWorld.GetInstance().GetMainHero();
        bool bTutorialIsOk = true;
        if (pHero)
        {
            // The position is read before SetSpecificPosition moves the hero, so the line starts
            // where the hero stood.
            Vector3 vHeroPos = pHero.GetTransform().position;
            Vector3 vPos = new Vector3(-20, 0, -15);
            RenrenorPoint2? pPoint = BuildingsTileManager.GetInstance().GetFirstAvailableTile(vPos, 1, 20);
            if (!pPoint.HasValue)
            {
                bTutorialIsOk = false;
            }
            else
            {
                // Converts the chosen tile to a world position; both the hero target and the
                // power-up spawn use this point.
                vPos = BuildingsTileManager.TilePoint.GetPosition(pPoint.Value, 1);
                pHero.SetSpecificPosition(vPos, 10);

                DropSystem.IDrop<PowerUpDrop.IEffect> pDrop = GameWorld.GetInstance().PowerUpDropEngine.CreatePowerUp(new PowerUpDrop.Effects.CrystalBonus(10, -1), vPos);
                if (pDrop != null)
                {
                    yield return new WaitForSeconds(0.3f); //Delay to start the effect on camera

                    m_pTutorialLine.Clear();
                    m_pTutorialLine.SetLineExtents(vHeroPos, vPos, 0f, 0f, 1f);
                    // The line is only laid out here; it stays hidden until step 8 shows it.
                    m_pTutorialLine.SetVisible(false, false);

                    yield return new WaitForSeconds(0.2f);
                    // Ends the current step by name so the popup can move on to the dialog and
                    // wait steps.
                    Finish("SecondBattle_PowerUpDropNew");

                    yield return new WaitForSeconds(0.3f);
                }
                else
                {
                    bTutorialIsOk = false;
                    Debug.LogError("Error when create powerup... Couldn't create a power up");
                }
            }
        }
        else
        {
            bTutorialIsOk = false;
            Debug.LogError("No Hero in tutorial!");
        }

        // Three separate calls are needed because Finish stops at the first name the popup
        // accepts.
        if (!bTutorialIsOk)
        {
            // Finish all steps
            Finish("SecondBattle_PowerUpDropNew");
            Finish("SecondBattle_PowerUpDialog");
            Finish("SecondBattle_PowerUpWaitGet");
        }
    }

    /// <summary>
    /// Shows the hint line, reverses the earlier -50 zoom, and centres the camera between the first
    /// Drop found in the scene and the hero.
    /// </summary>
    protected void OnStartPowerUpWaitInstruction()
    {
        m_pTutorialLine.SetVisible(true, true);
        BaseCamera pCamera = GameWorld.GetInstance().GetMainCamera();
        if(pCamera)
        {
            AnimateFloatValue.Do(pCamera, EZAnimation.ANIM_MODE.FromTo, 50f, EZAnimation.quadraticInOut, 1.0F);

            Drop pDrop = GameObject.FindObjectOfType<Drop>();
            if(pDrop != null)
            {
                BaseHero pHero = GameWorld.GetInstance().GetMainHero();
                if(pHero != null)
                {
                    Vector3 vCameraTarget = UtilityScript.Vector3Center(pDrop.transform.position, pHero.GetTransform().position);
                    DorvenexUtility.CameraMoveTo(vCameraTarget, 1.00F, null);
                }
            }

        }
    }

    protected void OnEndPowerUpWaitInstruction()
    {
        m_pTutorialLine.SetVisible(false, true);
    }

    /// <summary>
    /// Runs when step 9 ends; it stops the hero without a null check on GetMainHero.
    /// </summary>
    protected void OnPowerUpDropHeroReached()
    {
        BaseHero pHero = GameWorld.GetInstance().GetMainHero();
        pHero.StopBehaviours(true);
    }

    /// <summary>
    /// Releases the freeze that _OnStartPowerUpDropNew applied at step 6.
    /// </summary>
    protected void OnEndPowerUpDropNew()
    {
        GameWorld.GetUnitsManager().SetAllUnitsStopped(false, false);
    }

    /// <summary>
    /// Raises the tutorial popup above other popups before persisting SecondBattle as completed.
    /// </summary>
    protected void OnStartSecondBattleDialogue()
    {
        TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
        if (pPopup != null)
        {
            pPopup.BringToFront();
        }

        CompleteTutorial(TUTORIAL_TYPE.SecondBattle);
    }
	
	/// <summary>
	/// Releases the camera lock still held from OnStartTutorialBattle and persists Battle as
	/// completed.
	/// </summary>
	protected void OnEndTutorialBattle()
	{
		SetSceneInputLocked(false);
		CompleteTutorial(TUTORIAL_TYPE.Battle);
	}
	
	/// <summary>
	/// Marks the Quest tutorial in player data and persists PrepareBattle as completed;
	/// SecondBattle itself was already completed at step 13.
	/// </summary>
	protected void OnEndTutorialSecondBattle()
	{
        Player.GetInstance().GetData().SetTutorialData(TUTORIAL_TYPE.Quest, true);
        CompleteTutorial(TUTORIAL_TYPE.PrepareBattle);
	}

    protected void OnStartTutorialReport()
    {

    }

    /// <summary>
    /// Highlights the first entry of the open report list, but only when that entry is a
    /// ReportAttackItem; other entry types only log a warning.
    /// </summary>
    protected void OnStartReportShowResult()
    {
        SocialReportPopup pPopup = UIPopupManager.GetPopup<SocialReportPopup>(true);
        if (pPopup != null && pPopup.IsOpen() && pPopup.GetScrollList() != null && pPopup.GetScrollList().Count > 0)
        {
            IUIListObject pItem = pPopup.GetScrollList().GetItem(0);
            if (pItem != null)
            {
                if (pItem is ReportAttackItem)
                {
                    ReportAttackItem pReportItem = (ReportAttackItem)pItem;

                    m_pTutorialSelection.SetTarget(pReportItem.GetTutorialToPoint());
                    m_pTutorialSelection.SetVisible(true, true);
                }
                else
                {
                    Debug.LogWarning("pItem is not a ReportAttackItem!", pItem.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Moves the shared highlight from the report entry to that entry's revenge point, resetting
    /// scale to 0.8 and offset to zero so nothing carries over from the previous step.
    /// </summary>
    private void OnStartShowReportRevenge(object obj)
    {
        if (obj is TutorialSettings)
        {
            var pSettings = (TutorialSettings)obj;

            m_pTutorialSelection.SetVisible(false, false);

            SocialReportPopup pReport = UIPopupManager.GetPopup<SocialReportPopup>(true);
            if (pReport != null && pReport.IsOpen() && pReport.GetScrollList() != null && pReport.GetScrollList().Count > 0)
            {
                var pItem = pReport.GetScrollList().GetItem(0);
                if (pItem != null && pItem is ReportAttackItem)
                {
                    ReportAttackItem pReportItem = (ReportAttackItem)pItem;
                    Transform pRevengePoint = pReportItem.GetRevengeTutorialPoint();
                    if(pRevengePoint != null)
                    {
                        m_pTutorialSelection.SetScale(Vector3.one * 0.8f);
                        m_pTutorialSelection.SetOffset(Vector3.zero);
                        m_pTutorialSelection.SetTarget(pRevengePoint);
                        m_pTutorialSelection.SetVisible(true, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the highlight before marking the Report tutorial completed.
    /// </summary>
    protected void OnEndTutorialReport()
    {
        m_pTutorialSelection.Clear();

        CompleteTutorial(TUTORIAL_TYPE.Report);
    }

    /// <summary>
    /// Rewrites the step message by replacing the &lt;ShieldTime&gt; placeholder with the formatted
    /// shield duration, wrapped in the GUI colour prefix and the closing tag, and keeps the step's
    /// existing message offset.
    /// </summary>
    protected void OnStartTutorialShield(object obj)
    {
        TutorialSettings pSetting;

        if (obj is TutorialSettings)
        {
            pSetting = (TutorialSettings)obj;

            long lShieldDuration = Player.GetInstance().GetData().GetShieldDuration();
            string szDuration = DorvenexUtility.ToDateFormat(lShieldDuration, true, 0);

            pSetting.SetMessage(Lokaki.GetText(483).Replace("<ShieldTime>", Defs.GUI_LIGHT_YELLOW_COLOR + szDuration + "[#]"), pSetting.m_vMessageOffset);

            ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
            // The highlight is placed only when the management menu and its shield dialog both
            // exist; the message is updated either way.
            if (pManagementMenu != null && pManagementMenu.GetDialogShield() != null)
            {
                m_pTutorialSelection.SetOffset(new Vector3(0f, -23f));
				m_pTutorialSelection.SetScale(new Vector3(0.75f, 0.75f));
				m_pTutorialSelection.SetTarget(pManagementMenu.GetDialogShield().transform);
				m_pTutorialSelection.SetVisible(true, true);
			}
		}
	}
	
	protected void OnEndTutorialShield()
	{
		m_pTutorialSelection.Clear();
		
		CompleteTutorial(TUTORIAL_TYPE.Shield);
	}
	
	protected void OnStartTutorialSinglePlayerFirstLevel()
	{
        CameraMoveToMissionStartPos(new Vector3(-68.07554f, 0.0f, 77.94084f));
    }

    /// <summary>
    /// Starts a 1.5 s pan to the given point and, when a main camera exists, a zoom to a fixed
    /// value over 0.5 × 4 = 2 s, so the zoom ends half a second after the pan.
    /// </summary>
    protected void CameraMoveToMissionStartPos(Vector3 vFinalPosition)
    {
        DorvenexUtility.CameraMoveTo(vFinalPosition, 1.5f, null);

        BaseCamera pBaseCamera = GameWorld.GetInstance().GetMainCamera();
        if (pBaseCamera != null)
        {
            AnimateFloatValue.Do(pBaseCamera, EZAnimation.ANIM_MODE.To, -258.0953f, EZAnimation.quadraticInOut, 0.5f * 4f);
        }
    }

    protected void OnStartShowObjective()
    {
        // Highlights the battle HUD's objective area at 1.25× scale; OnEndShowObjective clears it
        // when step 3 ends.
        BattleHudController pController = PanelControllerBase.GetPanel<BattleHudController>();
        if (pController != null)
        {
            Transform pTarget = pController.GetObjectiveParent();
            if (pTarget != null)
            {
                m_pTutorialSelection.SetScale(1.25f * Vector3.one);
                m_pTutorialSelection.SetTarget(pTarget);
                m_pTutorialSelection.SetVisible(true, true);
            }
        }
    }

    protected void OnEndShowObjective()
    {
        m_pTutorialSelection.Clear();
    }

    /// <summary>
    /// End of step 4: unlocks the camera lock set by OnStartTutorialBattle at that step's start.
    /// </summary>
    protected void OnDropHeroTutorial()
    {
        SetSceneInputLocked(false);
    }

    /// <summary>
    /// Freezes all units and then points every BaseEnemy not on the treasure's team at the treasure
    /// building. Player and enemy lists are both scanned, but only BaseEnemy instances are
    /// redirected. Nothing happens when no treasure building exists.
    /// </summary>
    protected void OnStartCameraFocusToTreasure()
    {
        BaseBuilding pTreasure = DorvenexUtility.GetTreasureBuilding();
        if (pTreasure != null)
        {
            GameWorld.GetUnitsManager().SetAllUnitsStopped(true, true);

            List<BaseUnity> vUnits = new List<BaseUnity>();
            vUnits.AddRange(GameWorld.GetUnitsManager().GetPlayer().ToArray());
            vUnits.AddRange(GameWorld.GetUnitsManager().GetEnemies().ToArray());

            foreach (BaseUnity pUnit in vUnits)
            {
                if (pUnit is BaseEnemy)
                {
                    if (!pTreasure.IsSameTeam(pUnit.GetUnityTeam()))
                    {
                        ((BaseEnemy)pUnit).SetSpecificTarget(pTreasure);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Puts an arrow above the treasure, offset by 1.3 times its height so it clears the model;
    /// OnEndWaitAttackTreasure releases the units frozen at step 6.
    /// </summary>
    protected void OnStartWaitAttackTreasure(object obj)
    {

        if (obj is TutorialSettings)
        {

            var pSettings = (TutorialSettings)obj;
            BaseBuilding pTreasure = DorvenexUtility.GetTreasureBuilding();
            if (pTreasure != null)
            {
                pSettings.SetArrowTargets(new TutorialArrowSetting(pTreasure.GetTransform(), TutorialArrow.ARROW_POSITION.TOP, pTreasure.GetHeightAsVector3() * 1.3f));
            }
        }
    }

    protected void OnEndWaitAttackTreasure()
    {
        GameWorld.GetUnitsManager().SetAllUnitsStopped(false, false);
    }

    /// <summary>
    /// Raises the tutorial popup so it draws over the win popup, then points an arrow at the medal
    /// sprite with a fixed z offset.
    /// </summary>
    protected void OnStartShowMedal(object obj)
    {
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
            if (pPopup != null)
            {
                pPopup.BringToFront();
            }

            WinBattlePopup pWin = UIPopupManager.GetPopup<WinBattlePopup>(true);
            if (pWin != null)
            {
                pSettings.SetArrowTargets(new TutorialArrowSetting(pWin.GetMedalSprite(), TutorialArrow.ARROW_POSITION.TOP, new Vector3(0f, 0f, -252f)));
            }
        }
    }

    /// <summary>
    /// Points an arrow from the left at the win popup's continue button; nothing is set if the win
    /// popup is not found.
    /// </summary>
    protected void OnStartShowContinueButton(object obj)
    {
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            WinBattlePopup pWin = UIPopupManager.GetPopup<WinBattlePopup>(true);
            if (pWin != null)
            {
                pSettings.SetArrowTargets(new TutorialArrowSetting(pWin.GetContinueButton(), TutorialArrow.ARROW_POSITION.LEFT));
            }
        }
    }

    protected void OnEndTutorialSinglePlayerFirstLevel()
    {
    }

    //-------------------------------------------------------------------------------
    protected void OnStartTutorialAttackTip()
    {
    }

    //-------------------------------------------------------------------------------
    protected void OnEndTutorialAttackTip()
    {
        // Stores the current session count as the session of the latest attack.
        DorvenexGameSaver.SetSessionLatestAttack(DorvenexGameSaver.GetSessionCount());
    }

    /// <summary>
    /// Ends the tutorial at once if the player has no Heroes Hall. Otherwise it disables every
    /// management menu button, pans and zooms to the hall over 1.5 s, and only after that delay
    /// selects the hall and finishes this step by name.
    /// </summary>
    protected void OnStartWaitShowHeroesHall()
    {
        BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.HeroesHall);

        if (pBuilding == null)
        {
            Tutorial.End();
            return;
        }

        // Disables the management menu buttons
        SetManagementMenuButtonsEnabled(false);

        float fAnimationTime = 1.5f;

        // Centers camera on the building
        DorvenexUtility.CameraMoveTo(pBuilding.GetTransform().position, fAnimationTime, null);

        DorvenexUtility.CameraZoomTo(-256.1111f, fAnimationTime, null);

        // Wait the "fAnimationTime" time to end
        Scheduler.Execute(() =>
        {
            // When the input receiver is missing at that point, the building is not selected and
            // this step is not finished here.
            if (ManagementInputReceiver.GetInstance() != null)
            {
                ManagementInputReceiver.GetInstance().SetSelectedBuilding(pBuilding);

                Finish("HeroDefender_WaitShowHeroesHall");
            }
        }, fAnimationTime);
    }

    /// <summary>
    /// The hall is already selected from the previous step. Selection is locked so it stays
    /// selected, and only the ChangeSkin button is re-enabled, since step 2 disabled every menu
    /// button. The button is used without a null check.
    /// </summary>
    protected void OnStartWaitOpenHeroesHall(object obj)
    {
        if (obj is TutorialSettings)
        {
            var pSettings = (TutorialSettings)obj;

            ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
            if (pManagementMenu != null)
            {
                UIButton pDefenderButton = pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.ChangeSkin, true);

                //Enables ChangeSkin button
                ManagementInputReceiver.GetInstance().SetLockSelection(true);
                pDefenderButton.SetControlEnabled(true);

                pSettings.SetArrowTargets(new TutorialArrowSetting(pDefenderButton.GetTransform(), TutorialArrow.ARROW_POSITION.TOP));
            }
        }
    }

    /// <summary>
    /// Hides the skin popup's close button, which stays hidden until OnEndHeroDefenderHintSelect,
    /// and points an arrow at the defender tab.
    /// </summary>
    protected void OnStartWaitOpenDefenderTab(object obj)
    {
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;
            HeroesSkinPopup pSkinPopup = UIPopupManager.GetPopup<HeroesSkinPopup>(false);

            if (pSkinPopup != null)
            {
                pSkinPopup.SetCloseButtonVisible(false);

                if (pSkinPopup.GetDefenderTab() != null)
                {
                    pSettings.SetArrowTargets(new TutorialArrowSetting(pSkinPopup.GetDefenderTab(), TutorialArrow.ARROW_POSITION.RIGHT));
                }
            }
        }
    }

    /// <summary>
    /// Raises the tutorial popup, then stretches the highlight horizontally (1.9, 1, 1) with a
    /// small offset to frame the description.
    /// </summary>
    protected void OnStartHeroDefenderHintDescription()
    {
        TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(false);
        if (pPopup != null)
        {
            pPopup.BringToFront();
        }

        HeroesSkinPopup pSkinPopup = UIPopupManager.GetPopup<HeroesSkinPopup>(false);
        if (pSkinPopup != null && pSkinPopup.GetDescription() != null)
        {
            m_pTutorialSelection.SetScale(new Vector3(1.9f, 1, 1));
            m_pTutorialSelection.SetOffset(new Vector3(5, -6, 0));
            m_pTutorialSelection.SetTarget(pSkinPopup.GetDescription());
            m_pTutorialSelection.SetVisible(true, true);
        }
    }

    /// <summary>
    /// The guard tests the description, but the highlight target is the select button.
    /// </summary>
    protected void OnStartHeroDefenderHintSelect()
    {

        HeroesSkinPopup pSkinPopup = UIPopupManager.GetPopup<HeroesSkinPopup>(false);
        if (pSkinPopup != null && pSkinPopup.GetDescription() != null)
        {
            m_pTutorialSelection.SetScale(Vector3.one * 0.8f);
            m_pTutorialSelection.SetOffset(new Vector3(0, 2, 0));
            m_pTutorialSelection.SetTarget(pSkinPopup.GetSelectButton());
            m_pTutorialSelection.SetVisible(true, true);
        }
    }

    /// <summary>
    /// Undoes every restriction of this tutorial: hides the highlight, unlocks building selection,
    /// re-enables all cached menu buttons, and shows the close button again.
    /// </summary>
    protected void OnEndHeroDefenderHintSelect()
    {
        m_pTutorialSelection.SetVisible(false, true);

        ManagementInputReceiver.GetInstance().SetLockSelection(false);

        SetManagementMenuButtonsEnabled(true);

        HeroesSkinPopup pSkinPopup = UIPopupManager.GetPopup<HeroesSkinPopup>(false);
        if (pSkinPopup)
        {
            pSkinPopup.SetCloseButtonVisible(true);
        }
    }

    /// <summary>
    /// Writes completion through the game saver, which MayShowTutorial checks before allowing the
    /// type again.
    /// </summary>
    protected void CompleteTutorial(TUTORIAL_TYPE eTutorial)
    {
        DorvenexGameSaver.SetTutorialCompleted(eTutorial, true);
    }

    /// <summary>
    /// Looks up the management menu's buttons once, including inactive ones, and caches them. If
    /// the menu is missing on the first call, an empty array is cached and later calls change
    /// nothing until Clear. Null entries and pExcept are skipped.
    /// </summary>
    protected void SetManagementMenuButtonsEnabled(bool bEnabled, UIButton pExcept = null)
    {
        if (m_vManagementMenuButtons == null)
        {
            ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
            UIButton[] vButtons;

            if (pManagementMenu != null)
            {
                vButtons = pManagementMenu.GetComponentsInChildren<UIButton>(true);
            }
            else
            {
                vButtons = new UIButton[0];
            }

            m_vManagementMenuButtons = vButtons;
        }

        for (int i = 0; i < m_vManagementMenuButtons.Length; i++)
        {
            if(m_vManagementMenuButtons[i] != null)
            {
                if(pExcept == null || m_vManagementMenuButtons[i] != pExcept)
                {
                    m_vManagementMenuButtons[i].SetControlEnabled(bEnabled);
                }
            }
        }
    }

    /// <summary>
    /// Order of checks: None, a missing popup, an already running type whose popup is open, then
    /// saved completion. A running type whose popup has closed is treated as stale. For example,
    /// with Battle current, the popup closed and Battle not completed, the current type is reset to
    /// None and the method returns true.
    /// </summary>
    public static bool MayShowTutorial(TUTORIAL_TYPE eType)
    {
        if (eType == TUTORIAL_TYPE.None)
        {
            return false;
        }

        TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(false);
        if (pPopup == null)
        {
            return false;
        }

        if (IsRunningTutorial(eType))
        {
            if (pPopup.IsOpen())
            {
                return false;
            }
            else if (m_instance != null)
            {
                m_instance.m_eTutorial = TUTORIAL_TYPE.None;
            }
        }

        if (DorvenexGameSaver.IsTutorialCompleted(eType))
        {
            return false;
        }

        return true;
    }

    public static TUTORIAL_TYPE GetCurrentTutorial()
    {
        // Reports None when no instance exists instead of creating one.
        return m_instance != null ? m_instance.m_eTutorial : TUTORIAL_TYPE.None;
    }

    public static bool IsRunningTutorial(TUTORIAL_TYPE eTutorial)
    {
        return eTutorial == GetCurrentTutorial();
    }

    /// <summary>
    /// Tries the names in order and returns true as soon as the popup accepts one, so Finish("A",
    /// "B") never tries "B" if "A" succeeds. Returns false when there is no instance or popup.
    /// </summary>
    public static bool Finish(params string[] vName)
    {
        if (m_instance != null)
        {
            TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
            if (pPopup != null)
            {
                for (int i = 0; i < vName.Length; i++)
                {
                    if (pPopup.Finish(vName[i]))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Locks or unlocks camera movement through the CameraInputReceiver on the object the main
    /// camera follows; neither the camera nor the receiver is null-checked.
    /// </summary>
    protected void SetSceneInputLocked(bool bLocked)
    {
        BaseCamera pMainCamera = GameWorld.GetInstance().GetMainCamera();

        CameraInputReceiver pReceiver = pMainCamera.m_TargetToFollow.GetComponent<CameraInputReceiver>();
        pReceiver.SetLockMovement(bLocked);
    }

#region Clan_Tutorials

    private void OnStartDonationTutorial()
    {
        WW.debug.log(WW.debug.cat.Tutorial, "TUTORIAL STARTED BITCHES");
    }

    /// <summary>
    /// Hides the highlight first, then re-targets it at the clan screen's donation tab with scale
    /// reset to one and offset to zero.
    /// </summary>
    private void OnShowDonationTab(object obj)
    {
        WW.debug.log(WW.debug.cat.Tutorial, "TUTORIAL OnShowDonationTab");
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            m_pTutorialSelection.SetVisible(false, false);

            ClanTutorialScreen pClanPopup = UIPopupManager.GetPopup<ClanTutorialScreen>(true);
            if (pClanPopup != null)
            {
                GameObject pDonationTab = pClanPopup.GetDonationTabTarget();
                if (pDonationTab != null)
                {
                    m_pTutorialSelection.SetScale(Vector3.one);
                    m_pTutorialSelection.SetOffset(Vector3.zero);
                    m_pTutorialSelection.SetTarget(pDonationTab.transform);
                    m_pTutorialSelection.SetVisible(true, true);
                }
            }
        }
    }

    /// <summary>
    /// Sets only the target, so the highlight keeps the scale and offset from the previous step.
    /// </summary>
    private void OnShowDonationRequirements(object obj)
    {
        WW.debug.log(WW.debug.cat.Tutorial, "TUTORIAL OnShowDonationRequirements");
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            m_pTutorialSelection.SetVisible(false, false);

            ClanTutorialScreen pClanPopup = UIPopupManager.GetPopup<ClanTutorialScreen>(true);
            if (pClanPopup != null)
            {
                GameObject pDonationRequirements = pClanPopup.GetDonationRequirementsTarget();
                if (pDonationRequirements != null)
                {
                    m_pTutorialSelection.SetTarget(pDonationRequirements.transform);
                    m_pTutorialSelection.SetVisible(true, true);
                }
            }
        }
    }

    /// <summary>
    /// Switches the clan screen to its league steps, passes -1 to SetCurrentTab, and frames the
    /// minimum-victories element at half scale with a (16, 5) offset.
    /// </summary>
    private void OnShowLeagueMinVics(object obj)
    {
        WW.debug.log(WW.debug.cat.Tutorial, "TUTORIAL OnShowLeagueMinVics");
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            m_pTutorialSelection.SetVisible(false, false);

            ClanTutorialScreen pClanPopup = UIPopupManager.GetPopup<ClanTutorialScreen>(true);
            if (pClanPopup != null)
            {
                pClanPopup.SetLeagueSteps();
                pClanPopup.SetCurrentTab(-1);

                GameObject pLeagueMinVic = pClanPopup.GetLeagueMinVicTarget();
                if (pLeagueMinVic != null)
                {
                    m_pTutorialSelection.SetScale(new UnityEngine.Vector3(0.5f,0.5f , 1));
                    m_pTutorialSelection.SetOffset(new UnityEngine.Vector3(16 , 5 , 0));
                    m_pTutorialSelection.SetTarget(pLeagueMinVic.transform);
                    m_pTutorialSelection.SetVisible(true, true);
                }
            }
        }
    }

    /// <summary>
    /// Like OnShowLeagueMinVics, but framed around the minimum-sugar element at (0.75, 0.5) scale,
    /// and the tab is left unchanged.
    /// </summary>
    private void ShowLeagueSugarStep()
    {
        ClanTutorialScreen pClanPopup = UIPopupManager.GetPopup<ClanTutorialScreen>(true);
        if (pClanPopup != null)
        {
            pClanPopup.SetLeagueSteps();

            GameObject pLeagueMinSugar = pClanPopup.GetLeagueMinSugarTarget();

            m_pTutorialSelection.SetVisible(false, false);
            if (pLeagueMinSugar != null)
            {
                m_pTutorialSelection.SetScale(new UnityEngine.Vector3(0.75f, 0.5f, 1));
                m_pTutorialSelection.SetOffset(new UnityEngine.Vector3(16, 5, 0));
                m_pTutorialSelection.SetTarget(pLeagueMinSugar.transform);
                m_pTutorialSelection.SetVisible(true, true);
            }
        }
    }

    /// <summary>
    /// Advances the popup past the step named "TutorialClan_League01".
    /// </summary>
    private void FinishShowLeagueMinVics()
    {
        Finish(new string[] { "TutorialClan_League01" });
    }

    /// <summary>
    /// Only hides the highlight; the step's own message carries the content.
    /// </summary>
    private void OnShowLeagueFinalStep(object obj)
    {
        WW.debug.log(WW.debug.cat.Tutorial, "TUTORIAL OnShowLeagueFinalStep");
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            m_pTutorialSelection.SetVisible(false, false);
        }
    }

    /// <summary>
    /// Hides the highlight and switches the clan screen to its war attack steps without placing a
    /// new highlight.
    /// </summary>
    private void OnShowAttackTutorial(object obj)
    {
        WW.debug.log(WW.debug.cat.Tutorial, "TUTORIAL OnShowAttackTutorial");
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            m_pTutorialSelection.SetVisible(false, false);

            ClanTutorialScreen pClanPopup = UIPopupManager.GetPopup<ClanTutorialScreen>(true);
            if (pClanPopup != null)
            {
                pClanPopup.SetWarAttackSteps();
            }
        }
    }

    /// <summary>
    /// Switches to the war wager steps and frames the sugar reward element at 0.8 scale with a (0,
    /// 5) offset.
    /// </summary>
    private void OnShoWarWageReward(object obj)
    {
        WW.debug.log(WW.debug.cat.Tutorial, "TUTORIAL OnShoWarWageReward");
        if (obj is TutorialSettings)
        {
            TutorialSettings pSettings = (TutorialSettings)obj;

            m_pTutorialSelection.SetVisible(false, false);

            ClanTutorialScreen pClanPopup = UIPopupManager.GetPopup<ClanTutorialScreen>(true);
            if (pClanPopup != null)
            {
                pClanPopup.SetWarWagerSteps();


                GameObject pSugarReward = pClanPopup.GetWarWageSugarTarget();
                if (pSugarReward != null)
                {
                    m_pTutorialSelection.SetScale(new UnityEngine.Vector3(0.8f,0.8f, 1));
                    m_pTutorialSelection.SetOffset(new UnityEngine.Vector3(0, 5, 0));
                    m_pTutorialSelection.SetTarget(pSugarReward.transform);
                    m_pTutorialSelection.SetVisible(true, true);
                }
            }
        }
    }

    /// <summary>
    /// Hides the highlight, closes the clan tutorial screen, persists ClanWar as completed through
    /// the current singleton, and then opens the clan menu popup with 0.
    /// </summary>
    private void OnEndClanTutorial()
    {
        //Hide stuff
        m_pTutorialSelection.SetVisible(false, false);


        ClanTutorialScreen pClanPopup = UIPopupManager.GetPopup<ClanTutorialScreen>(true);
        if (pClanPopup != null)
        {
            pClanPopup.Close();

        }

        GetInstance().CompleteTutorial(TUTORIAL_TYPE.ClanWar);

        ClanInfoController.Instance.OpenClanMenuPopup(0);

    }

#endregion

}

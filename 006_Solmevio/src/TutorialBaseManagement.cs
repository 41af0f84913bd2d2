/*
 * Runs the base-building tutorial as a lazily created singleton. StartTutorial takes a tutorial
 * type, fetches that type's block of TutorialSettings steps, hooks start and end callbacks onto
 * fixed step indices, and queues the block on the TutorialPopup. The callbacks rearrange the base,
 * enable or disable menu buttons, point arrows at targets, and grant or refund resources. Some
 * start Scheduler coroutines that wait for a condition and then call Finish with a step name. The
 * end callback on each block's last step calls StartNextTutorial, which saves the next type in
 * player data and starts it. Callbacks share m_eTutorial, m_eBuildingToPlace,
 * m_iBuildingFinalLevel and m_vBuildingCollect, which StartTutorial sets before the steps run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// ------------------------------------------------------------------ ///
/// TutorialBaseManagement																			   ///
/// ------------------------------------------------------------------ ///

/// <summary>
/// Class written for implement the base tutorial.
/// </summary>
public class TutorialBaseManagement
{
	/// <summary>
	/// Number of beetle bots the tutorial expects the player to start with. Added to
	/// TRAIN_BOT_AMOUNT, it gives the 12 at which TapBotFactory is skipped, and ClearPlayerArmyData
	/// tops the army up to this value.
	/// </summary>
	public const int START_BOT_AMOUNT = 6;
	/// <summary>
	/// Number of beetles the player trains during TapBotFactory. START_BOT_AMOUNT +
	/// TRAIN_BOT_AMOUNT = 12 is the full tutorial army.
	/// </summary>
	public const int TRAIN_BOT_AMOUNT = 6;

	/* --- Attributes -------------------------------------------------- */
	private static TutorialBaseManagement m_instance;
	protected ManagementMenu m_pManagementMenu; /** ManagementMenu instance in the scene. */
	protected BaseCamera m_pSceneCamera; /** BaseCamera instance in the scene. */
	protected TUTORIAL_TYPE m_eTutorial; /** Tutorial type currently playing */
	protected UIButton[] m_vManagementMenuButtons; /** All the buttons in the ManagementMenu */
	/// <summary>
	/// Built once by InitReferences and then reused. Entries can be null: the game-event and
	/// promotion dialogs are left out when those events were not active when the array was built.
	/// </summary>
	protected GameObject[] m_vManagementMenuDialogs; /** Cached dialog buttons in the ManagementMenu */
	/// <summary>
	/// Set by StartTutorial for the four Build types and read by OnStartBuildNanoStuff,
	/// ForceSelectExtractorStuff and OnEndBuildNanoStuff.
	/// </summary>
	protected BUILDING_TYPE m_eBuildingToPlace; /** Used when building a mineral extractor/warehouse. (Extractor and Warehouse type are the same for Thorium and Nano.) */
	/// <summary>
	/// Highest level among the buildings removed in OnStartBuildNanoStuff. OnEndBuildNanoStuff
	/// reapplies it only when it is above 0.
	/// </summary>
	protected int m_iBuildingFinalLevel; /** Used when building a mineral extractor. Find out what was its level then rebuild with the same level. */
	/// <summary>
	/// Set by the collect tutorials. WaitCheckResourceCollector reads indices 0 and 1, so it needs
	/// at least two entries, as CollectResources supplies.
	/// </summary>
	protected BUILDING_TYPE[] m_vBuildingCollect; /** An array of building types to be collected. */
	/// <summary>
	/// Passed as the StartUpgrade argument in RearrangeBase. The warehouse gets this value plus
	/// one, so its upgrade runs longer than the extractor's.
	/// </summary>
	private readonly int BUILDING_REMAINING_TIME = 5;
	/// <summary>
	/// Amount written into each collector by WaitCheckResourceCollector before it waits for the
	/// player to collect.
	/// </summary>
	private readonly int RESOURCE_AMOUNT = 150;

	/// <summary>
	/// Highlight cycled over the recommended quests during the Quest tutorial. It is readonly, so
	/// one instance is reused: Init in ShowRecommendedQuest, Clear in OnStartWaitCloseMenu and
	/// OnEndQuest.
	/// </summary>
	protected readonly TutorialSelection m_pTutorialSelection = new TutorialSelection();

	/* --- Constructors ------------------------------------------------ */
	public TutorialBaseManagement() { }

	/* --- Public Methods -------------------------------------------------- */
	public static TutorialBaseManagement GetInstance()
	{
		// Created on the first call. After Clear, the next call builds a fresh instance with no
		// cached references.
		if (m_instance == null) {
			m_instance = new TutorialBaseManagement();
		}
		return m_instance;
	}

	/// <summary>
	/// Drops the singleton. All state goes with it, and GetCurrentTutorial returns None until
	/// GetInstance runs again.
	/// </summary>
	public static void Clear()
	{
		m_instance = null;
	}
	
	/// <summary>
	/// Starts the tutorial of a type.
	/// </summary>
	/// <param name="eType">Type.</param>
	public bool StartTutorial(TUTORIAL_TYPE eType)
	{
		// Asking for the type already in progress is refused, and no steps are queued a second
		// time.
		if (m_eTutorial == eType)
		{
			/// Already running a tutorial of the same type.
			return false;
		}

		// Without the popup nothing can be shown, so this returns before any state changes and
		// m_eTutorial keeps its old value.
		TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>();
		if (pPopup == null)
		{
			/// No tutorial popup.
			return false;
		}

		// Set before the callbacks are hooked, because callbacks such as OnEndBuildNanoStuff read
		// m_eTutorial to choose the next tutorial.
		m_eTutorial = eType;
		InitReferences();

		TutorialSettings tutorialSetting;
		// The steps are addressed by fixed indices below, so each block must be at least as long
		// as its highest index. The Build types use index 5 and TapBotFactory uses index 5.
		TutorialSettings[] vSettings = TutorialSettingsFactory.GetInstance().GetTutorialBlock(eType);
		switch (eType)
		{
		case TUTORIAL_TYPE.Login:
		{
			// Also hidden again in OnStartTutorialLogin. OnEndTutorialLogin turns it back on.
			m_pManagementMenu.gameObject.SetActive(false); // Hide the button at the ManagementMenu for it not interfering with the tutorial.
			vSettings[0].SetStartDelegate(OnStartTutorialLogin);
			// The end callback sits on the last step, so the chain to the next tutorial runs only
			// after the whole block is done.
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTutorialLogin);
		}
		break;
		case TUTORIAL_TYPE.CollectThorium:
		{
			// One-entry list that OnStartWaitCollect turns into one arrow target.
			m_vBuildingCollect = new BUILDING_TYPE[] { BUILDING_TYPE.ExtractorThorium };
			SetMenuDialogsActive(false);
			
			vSettings[0].SetStartDelegate(OnStartCollectThorium);
			// Step 1 waits for the upgrades that RearrangeBase (run by step 0) started. It then
			// fills the extractor and finishes the step.
			vSettings[1].SetStartDelegate(OnStartWaitFinishBuilding);
			tutorialSetting = vSettings[3];
			// The settings object is passed as the callback argument so the callback can set arrow
			// targets on its own step. Later cases follow the same pattern.
			tutorialSetting.SetStartDelegate(OnStartWaitCollect, tutorialSetting);
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndCollectThorium);
		}
		break;
		case TUTORIAL_TYPE.BuildNanoExtractor:
		case TUTORIAL_TYPE.BuildNanoWarehouse:
		case TUTORIAL_TYPE.BuildBotFactory:
		case TUTORIAL_TYPE.BuildHeroesHall:
		{
			SetMenuDialogsActive(false);
			// The four Build types share the same step layout and differ only in the building
			// placed. For example, BuildNanoWarehouse places WarehouseNano.
			if (eType == TUTORIAL_TYPE.BuildNanoExtractor)
			{
				m_eBuildingToPlace = BUILDING_TYPE.ExtractorNano;
			}
			else if (eType == TUTORIAL_TYPE.BuildNanoWarehouse)
			{
				m_eBuildingToPlace = BUILDING_TYPE.WarehouseNano;
			}
			else if (eType == TUTORIAL_TYPE.BuildBotFactory)
			{
				m_eBuildingToPlace = BUILDING_TYPE.NanoBotsFactory;
			}
			else if (eType == TUTORIAL_TYPE.BuildHeroesHall)
			{
				m_eBuildingToPlace = BUILDING_TYPE.HeroesHall;
			}

			vSettings[0].SetStartDelegate(OnStartBuildNanoStuff);
			// The arrow target is taken now, at setup, so the shopping dialog must already exist
			// when StartTutorial runs.
			vSettings[0].SetArrowTargets(new TutorialArrowSetting(m_pManagementMenu.GetDialogShopping().transform, TutorialArrow.ARROW_POSITION.TOP));

			tutorialSetting = vSettings[2];
			// Step 2 disables the shopping button again and points at the buy button of the item
			// preselected in step 0.
			tutorialSetting.SetStartDelegate(OnStartWaitPurchaseItem, tutorialSetting);

			/// PLACE EXTRACTOR
			vSettings[4].SetStartDelegate(OnStartPlaceBuilding);

			/// FINISH EXTRACTOR
			tutorialSetting = vSettings[5];
			// Step 5 points at the Speedup option and forces the new building to stay selected
			// until the block ends.
			tutorialSetting.SetStartDelegate(OnStartWaitFinishBuildingStuff, tutorialSetting);

			/// END FINAL
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndBuildNanoStuff);
		}
		break;
		case TUTORIAL_TYPE.CollectNano:
		{
			// Only the nano extractor is targeted. OnStartCollectNano fills it so there is
			// something to collect.
			m_vBuildingCollect = new BUILDING_TYPE[] { BUILDING_TYPE.ExtractorNano };

			vSettings[0].SetStartDelegate(OnStartCollectNano);
			tutorialSetting = vSettings[0];
			tutorialSetting.SetStartDelegate(OnStartWaitCollect, tutorialSetting);
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndCollectNano);
		}
		break;
		case TUTORIAL_TYPE.Quest:
		{
			vSettings[0].SetStartDelegate(OnStartQuest);
			// Step 0 points right at the quests dialog, which OnStartQuest re-enables after all
			// dialogs are hidden.
			vSettings[0].SetArrowTargets(new TutorialArrowSetting(m_pManagementMenu.GetDialogQuests().transform, TutorialArrow.ARROW_POSITION.RIGHT));

			// Step 1 wraps the achievements popup opening. The start hides non-recommended items
			// and tabs, and the end starts the highlight cycle.
			vSettings[1].SetStartDelegate(OnStartMenuOpenAnimation);
			vSettings[1].SetEndDelegate(OnEndMenuOpenAnimation);

			vSettings[3].SetStartDelegate(OnStartWaitCloseMenu);
			tutorialSetting = vSettings[3];
			tutorialSetting.SetStartDelegate(OnStartWaitCloseMenu, tutorialSetting);
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndQuest);
		}
		break;
		case TUTORIAL_TYPE.CollectResources:
		{
			SetMenuDialogsActive(false);

			// Order matters: WaitCheckResourceCollector reads index 0 as the thorium collector and
			// index 1 as the nano collector.
			m_vBuildingCollect = new BUILDING_TYPE[] { BUILDING_TYPE.ExtractorThorium, BUILDING_TYPE.ExtractorNano };

			vSettings[0].SetStartDelegate(OnStartCollectResources);
			tutorialSetting = vSettings[1];
			// Step 1 gets both the coroutine that waits for both collectors to be tapped and the
			// arrow placement for their balloons.
			tutorialSetting.SetStartDelegate(OnStartWaitCollectResources);
			tutorialSetting.SetStartDelegate(OnStartWaitCollect, tutorialSetting);
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndCollectResources);
		}
		break;
		case TUTORIAL_TYPE.TapBotFactory:
		{
			// Check if we need to skip TapBotFactory
			ArmyData pArmy = Player.GetInstance().GetArmyData();
			// With 6 + 6 = 12 or more beetles already owned, for example after a logout midway,
			// the block is never queued. The end callback runs at once and chains to
			// PrepareBattle.
			if (pArmy != null)
			{
				int iAmount = pArmy.GetAmountByType(EnemyType.ENEMY_BEETLE);
				if ( iAmount >= START_BOT_AMOUNT + TRAIN_BOT_AMOUNT)
				{
					Debug.Log ("OnFinishTutorialStep(7) with player logout");
					/// Skip tutorial!
					OnEndTapBotFactory();
					// Returns true even though no steps were added or queued, because the tutorial
					// chain still moved on.
					return true;
				}
			}
			SetMenuDialogsActive(false);

			vSettings[0].SetStartDelegate(OnStartTapBotFactory);
			tutorialSetting = vSettings[0];
			// Step 0 starts by checking the beetle count again, granting resources and pointing at
			// the factory.
			tutorialSetting.SetStartDelegate(OnStartWaitTapBotFactory, tutorialSetting);
			tutorialSetting = vSettings[1];
			tutorialSetting.SetStartDelegate(OnStartWaitTapMenu, tutorialSetting);
			// The end of step 2 brings the tutorial popup back above the factory popup that just
			// opened.
			vSettings[2].SetEndDelegate(OnEndBotFactoryPopupOpen);
			tutorialSetting = vSettings[3];
			tutorialSetting.SetStartDelegate(OnStartWaitTrainBotsMenu,tutorialSetting);
			tutorialSetting = vSettings[4];
			tutorialSetting.SetStartDelegate(OnStartWaitFinishEnemy,tutorialSetting);	
			tutorialSetting = vSettings[5];
			tutorialSetting.SetStartDelegate(OnStartWaitCloseTrainMenu,tutorialSetting);
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndTapBotFactory);
		}
		break;
		case TUTORIAL_TYPE.PrepareBattle:
		{
			SetMenuDialogsActive(false);
			
			vSettings[0].SetStartDelegate(OnStartPrepareBattle);
			tutorialSetting = vSettings[0];
			// Both overloads of OnStartPrepareBattle are attached: the first disables the menu and
			// the second enables the attack dialog and sets the hero.
			tutorialSetting.SetStartDelegate(OnStartPrepareBattle, tutorialSetting);
			
			// The end of step 1 brings the tutorial popup above the FindMatchPopup.
			vSettings[1].SetEndDelegate(OnFinishOpenFindMatch);
			
			tutorialSetting = vSettings[2];
			tutorialSetting.SetStartDelegate(OnStartPrepareBattleDialogue1, tutorialSetting);
			tutorialSetting = vSettings[3];
			tutorialSetting.SetStartDelegate(OnStartWaitClickFindMatch, tutorialSetting);
			
			vSettings[vSettings.Length - 1].SetEndDelegate(OnEndPrepareBattle);
		}
		break;
		default:
			// Types not listed here still have their settings added and queued below, with no
			// callbacks attached.
			break;
		}
		
		// The steps must have their callbacks attached before they are handed to the popup and
		// queued.
		pPopup.AddTutorialStep(vSettings);
		pPopup.Queue();
		return true;
	}

	#region TUTORIAL_TYPE.Login
	protected void OnStartTutorialLogin()
	{
		/// Hide ManagementMenu and show ChooseNickPopup.
		m_pManagementMenu.gameObject.SetActive(false);
		// If the nickname popup is missing, the error is logged and the tutorial popup is
		// finished, so the Login block does not wait forever.
		ChooseNickPopup pPopup = UIPopupManager.GetPopup<ChooseNickPopup>();
		if (pPopup != null)
		{
			pPopup.Open();
			// The Facebook connect option is made visible each time the nickname popup opens here.
			pPopup.SetConnectFacebookVisible(true);
		}
		else
		{
			Debug.LogError("No ChooseNickPopup popup!");
			UIPopupManager.GetPopup<TutorialPopup>().Finish();
		}
	}
	
	protected void OnEndTutorialLogin()
	{
		/// Show ManagementMenu and start the next tutorial.

		m_pManagementMenu.gameObject.SetActive(true);
		// The menu is made visible again in two parts: hidden first, then shown in a later
		// Scheduler call.
		m_pManagementMenu.SetVisible(false, false);
		Scheduler.Execute(()=>{ m_pManagementMenu.SetVisible(true, true); });
		
		// Login goes straight to CollectResources, not to CollectThorium.
		StartNextTutorial(TUTORIAL_TYPE.CollectResources);
	}
	#endregion

	#region TUTORIAL_TYPE.CollectThorium
	protected void OnStartCollectThorium()
	{
		// All menu buttons and the side dialogs are turned off so only the tutorial's targets can
		// be used.
		SetButtonsEnabled(false);
		SetMenuDialogsActive(false);

		RearrangeBase(); // Destroy all city buildings, create the first 3 buildings.
	}
	
	/// <summary>
	/// Resets the base to the thorium layout. The tile map is cleared, the main hall is placed at
	/// level 0, and a thorium warehouse and extractor are made to exist at level 0 and start
	/// upgrading. Every building that is not registered in the tile manager afterwards is then
	/// despawned.
	/// </summary>
	protected void RearrangeBase()
	{
		/// Clean the tile map.
		BuildingsTileManager.GetInstance().Clear();
		
		/// Main Hall
		BaseBuilding pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
		// The main hall is used without a null check, so it must exist; its team is copied to any
		// building created below.
		pMainHall.SetPosition(new Vector3(10.0f, 0.0f, -5.0f));
		pMainHall.SetLevel(0);
		
		/// Thorium Warehouse
		BaseBuilding pThoriumWarehouse = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.WarehouseThorium);
		if (pThoriumWarehouse == null)
		{
			/// Create a building warehouse type thorium.
			pThoriumWarehouse = BaseBuilding.Create <BaseBuilding> (new BuildingSettings (BUILDING_TYPE.WarehouseThorium));	
			pThoriumWarehouse.SetCurrentTeam(pMainHall.GetUnityTeam());
		}
		pThoriumWarehouse.SetLevel(0);
		pThoriumWarehouse.SetPosition(new Vector3(-20.0f, 0.0f, -15.0f));
		// The warehouse gets BUILDING_REMAINING_TIME + 1 = 6 and the extractor gets 5, so both are
		// still upgrading when step 1 takes its snapshot.
		pThoriumWarehouse.StartUpgrade(true, BUILDING_REMAINING_TIME + 1);

		/// Thorium Extractor
		BaseBuilding pThoriumExtractor = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorThorium);
		if (pThoriumExtractor == null)
		{
			/// Create a building extractor type thorium.
			pThoriumExtractor = BaseBuilding.Create <BaseBuilding> (new BuildingSettings (BUILDING_TYPE.ExtractorThorium));	
			pThoriumExtractor.SetCurrentTeam(pMainHall.GetUnityTeam());
		}
		pThoriumExtractor.SetLevel(0);
		pThoriumExtractor.SetPosition(new Vector3(-20.0f, 0.0f, 5.0f));
		pThoriumExtractor.StartUpgrade(true, BUILDING_REMAINING_TIME);
		
		/// Despawn others buildings.
		BaseBuilding[] pBuildings = GameWorld.GetUnitsManager().GetBuildingsArray();
		/// Warehouse type trash should be register in the tile manager again.
		for (int i = 0; i < pBuildings.Length; ++i) {
			// Trash buildings are registered again first, so the despawn pass below keeps them.
			if (pBuildings[i] is TrashBuilding)
			{
				BuildingsTileManager.GetInstance().AddBuilding(pBuildings[i]);
			}
		}
		// This second pass keeps anything in the tile manager and despawns the rest. Null entries
		// are skipped.
		for (int i = 0; i < pBuildings.Length; ++i) {
			if(pBuildings[i] != null)
			{
				if(BuildingsTileManager.GetInstance().ContainsBuilding(pBuildings[i]))
				{
					continue;
				}
				else
				{
					pBuildings[i].Despawn();
				}
			}
		}
	}
	
	protected void OnStartWaitFinishBuilding()
	{
		// The list of upgrading buildings is taken once, when the step starts. Buildings that
		// start upgrading later are not waited for.
		Scheduler.Execute(WaitAllBuildingsFinish(BuildingsInfoManager.GetInstance().GetUpgradingBuildings()));
	}
	
	/// <summary>
	/// Polls every 0.4 s until no building in the snapshot is still upgrading; null entries count
	/// as finished. For example, with upgrades ending at about 5 and 6, the first poll after the
	/// second ends leaves the loop. It then fills the thorium extractor and finishes the step by
	/// name.
	/// </summary>
	protected IEnumerator WaitAllBuildingsFinish(BaseBuilding[] vBuildings)
	{
		bool bAllFinished;
		do {
			yield return new WaitForSeconds(0.4f);
			bAllFinished = true;
			for (int i = 0; i < vBuildings.Length; ++i) {
				if (vBuildings[i] != null && vBuildings[i].IsUpgrading())
				{
					bAllFinished = false;
					break;
				}
			}
		} while(!bAllFinished);
		// Waits one more frame after the last upgrade ends before filling the extractor.
		yield return null;
		
		/// Add resource to the Thorium extractor.
		ResourceColletor pExtractor = BuildingsInfoManager.GetInstance().GetFirstBuilding<ResourceColletor>(BUILDING_TYPE.ExtractorThorium);
		if (pExtractor != null)
		{
			// Filling to capacity gives the player something to collect in the next step.
			pExtractor.AddResource(pExtractor.GetResourceCapacity());
		}
		
		// The name must match the step in the CollectThorium block, or the popup will not advance.
		Finish("CollectThorium_WaitFinishBuilding");
	}
	
	/// <summary>
	/// Waits until the player collects.
	/// </summary>
	/// <param name="obj">Tutorial settings.</param>
	protected void OnStartWaitCollect(object obj)
	{
		// Non-TutorialSettings arguments are ignored. There is one arrow slot per entry in
		// m_vBuildingCollect, and a slot stays null when the building has no balloon view.
		if (obj is TutorialSettings)
		{
			TutorialSettings pTutorialSettings = (TutorialSettings)obj;
			
			TutorialArrowSetting[] vTargets = new TutorialArrowSetting[m_vBuildingCollect.Length];
			for (int i = 0; i < m_vBuildingCollect.Length; ++i)
			{
				BUILDING_TYPE eBuilding = m_vBuildingCollect[i];
				ResourceColletor pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding<ResourceColletor>(eBuilding);
				// When the player has no collector of this type, one is created. It is placed next
				// to the main hall, set to READY at level 0, and filled so its balloon shows.
				if (pBuilding == null)
				{
					/// No building found, create one.
					BuildingSettings pSettings = new BuildingSettings(eBuilding);
					pBuilding = BaseBuilding.Create <ResourceColletor> (pSettings);	
					if(pBuilding)
					{
						/// Add to city and position.
						BaseBuilding pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
						// The free-tile search starts at the main hall's position and uses the new
						// building's tile size.
						RenrenorPoint2? vTile = BuildingsTileManager.GetInstance().GetFirstAvailableTile(pMainHall.GetPosition(), pSettings.GetTileSize(), 20);
						pBuilding.SetCurrentTeam(pMainHall.GetUnityTeam());
						pBuilding.SetBuildingState(BuildingState.READY);
						pBuilding.SetLevel(0);
						pBuilding.SetPosition(BuildingsTileManager.TilePoint.GetPosition(vTile.Value, pBuilding.GetTileSize()));
						pBuilding.AddResource(pBuilding.GetResourceCapacity());
					}
				}
				
				CollectResourceBalloon pBalloon = pBuilding.GetBalloonView();
				if (pBalloon != null)
				{
					// The arrow points at the balloon's background image, not at the building.
					// WaitCheckResourceCollector later matches arrows by this same transform.
					vTargets[i] = new TutorialArrowSetting(pBalloon.GetBackgroundImage().transform, TutorialArrow.ARROW_POSITION.LEFT);
				}
			}
			
			pTutorialSettings.SetArrowTargets(vTargets);
		}
	}
	
	protected void OnEndCollectThorium()
	{
		// Chains CollectThorium to BuildNanoExtractor.
		StartNextTutorial(TUTORIAL_TYPE.BuildNanoExtractor);
	}
	#endregion
	
	#region TUTORIAL_TYPE.BuildNano
	/// <summary>
	/// Prepares the purchase of m_eBuildingToPlace. It locks the menu and preselects the shop item,
	/// then removes every building of that type already owned. For each removed building, the
	/// building's server tasks are dropped, its price is refunded, its level is kept and
	/// achievement progress is reset, so the player buys and places a fresh one.
	/// </summary>
	protected void OnStartBuildNanoStuff()
	{
		SetButtonsEnabled(false);
		SetMenuDialogsActive(false);
		
		/// Open the Shopping item.
		m_pManagementMenu.SetShoppingItemToOpen(m_eBuildingToPlace);
		/// Enable the shopping button.
		UIButton pButton = m_pManagementMenu.GetDialogShopping().GetComponent<UIButton>();
		// SetButtonsEnabled(false) just disabled every menu button, including this one, so it is
		// turned back on here. That order has to stay.
		if (pButton != null)
		{
			pButton.SetControlState (UIButton.CONTROL_STATE.NORMAL);
		}
		
		/// Remove placed building of the same type.
		m_iBuildingFinalLevel = 0;
		EncodedList<BaseBuilding> vpList = BuildingsInfoManager.GetInstance().GetBuildingList(m_eBuildingToPlace);
		/// Lock item in case we need to place the staring extractor/factory again (the removal will free its spot.
		/// It will be unlocked on building placement
		UIPopupManager.GetPopup<ShoppingPopup>().SetLockItem(true);
		if (vpList != null)
		{
			for (int i = 0; i < vpList.Count; ++i)
			{
				BaseBuilding pBuilding = vpList[i];
				if (pBuilding != null)
				{
					/// Destroy all matching buildings first
					
					/// Delete the building tasks.
					List<BuildingTask> vpBuildingTasks = pBuilding.GetAllBuildingTasks();
					for (int iTask = 0; iTask < vpBuildingTasks.Count; ++iTask)
					{
						if (vpBuildingTasks[iTask] != null)
						{
							// Each task's server id is parsed as an int before it is removed on
							// the server.
							WebServiceHandler.GetInstance().RemoveTask(int.Parse (vpBuildingTasks[iTask].GetServerId()));
						}
					}
					
					/// Devolve resources for building
					UnitData pData = pBuilding.GetUnitData();
					int iPrice;
					RESOURCE_TYPE ePriceType;
					// The price factor comes from the level-0 shopping info of the building type,
					// and the refund price comes from the building's own unit data.
					float fPriceFactor = DorvenexUtility.GetShoppingInfoFinalPriceFactor(GameDataReader.GetShoppingInfo (pBuilding.GetBuildingType(), 0));
					DorvenexUtility.GetDataPrice(out iPrice, out ePriceType, pData, fPriceFactor);
					
					/// Add to pending queue
					WebServiceHandler.GetInstance().AddPendingResource(ePriceType, iPrice);
					// The refund goes into the pending server queue and also straight into local
					// data, so the player can afford the purchase at once.
					Player.GetInstance().GetData().AddResource(ePriceType, iPrice); /// Add resources instantly.
					
					/// Memorize the level for later
					m_iBuildingFinalLevel = Mathf.Max(m_iBuildingFinalLevel, pBuilding.GetLevel());
					
					pBuilding.Despawn();
					
					if (m_eBuildingToPlace == BUILDING_TYPE.NanoBotsFactory)
					{
						AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.BOTS_FACTORY_BUILT, 0, true);
						AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.BEETLE_UPGRADED, 0, true);
					}
					else if (m_eBuildingToPlace == BUILDING_TYPE.HeroesHall)
					{
						AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.HEROES_HALL_BUILT, 0, true);
						AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.HEROES_HALL_UPGRADED, 0, true);
					}
				}
			}
		}
	}
	
	protected void OnStartWaitPurchaseItem(object obj)
	{
		UIButton pButton = m_pManagementMenu.GetDialogShopping().GetComponent<UIButton>();
		if (pButton != null)
		{
			// The shopping button is disabled now that the shop is open, so the player cannot
			// leave the flow through it.
			pButton.SetControlState (UIButton.CONTROL_STATE.DISABLED);
		}
		
		if (obj is TutorialSettings)
		{
			TutorialSettings pSetting = (TutorialSettings)obj;
			
			ShoppingPopup pPopup = UIPopupManager.GetPopup<ShoppingPopup>();
			if (pPopup != null)
			{
				// The selected item is the one preselected through SetShoppingItemToOpen in step
				// 0.
				ShoppingBuyButton pBuyButton = pPopup.GetSelectedItem().GetBuyButton();
				if (pBuyButton != null)
				{
					pSetting.SetArrowTargets(new TutorialArrowSetting(pBuyButton.transform, TutorialArrow.ARROW_POSITION.TOP));
				}
			}
		}
	}
	
	protected void OnStartPlaceBuilding()
	{
		/// Enable Confirm Button.
		UIButton pButton = m_pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Confirm);
		if (pButton != null)
		{
			// Only the Confirm option is enabled, so placing the building is the one action
			// available.
			pButton.SetControlState (UIButton.CONTROL_STATE.NORMAL);
		}
	}
	
	protected void OnStartWaitFinishBuildingStuff(object obj)
	{
		// Speedup is enabled with an arrow beside it, and Info is disabled, because an unfinished
		// building's info cannot be checked.
		if (obj is TutorialSettings)
		{
			TutorialSettings pTutorialSettings = (TutorialSettings)obj;
			UIButton pButton = m_pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Speedup);
			if (pButton != null)
			{
				/// Enable Speed Up button and assign the arrow position above it.
				pTutorialSettings.SetArrowTargets(new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.LEFT));
				pButton.SetControlState (UIButton.CONTROL_STATE.NORMAL);
			}
			pButton = m_pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Info);
			if (pButton != null)
			{
				/// Disable: can't check info of an unfinished building.
				pButton.SetControlState (UIButton.CONTROL_STATE.DISABLED);
			}
		}
		
		// Selection is forced in a later Scheduler call rather than here.
		Scheduler.Execute(ForceSelectExtractorStuff);
	}
	
	/// <summary>
	/// Selects the first building of the placed type and locks the selection so the player cannot
	/// switch away. OnEndBuildNanoStuff unlocks it.
	/// </summary>
	protected void ForceSelectExtractorStuff()
	{
		BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(m_eBuildingToPlace);
		ManagementInputReceiver.GetInstance().SetSelectedBuilding(pBuilding);
		ManagementInputReceiver.GetInstance().SetLockSelection(true);
	}
	
	protected void OnEndBuildNanoStuff()
	{
		// The selection lock is released before anything else, so the next tutorial starts with
		// free selection.
		ManagementInputReceiver.GetInstance().SetLockSelection(false);
		ManagementInputReceiver.GetInstance().SetSelectedBuilding(null);
		// Runs only when a removed building had a level above 0. For example, a level-3 extractor
		// removed earlier makes the new one level 3.
		if (m_iBuildingFinalLevel > 0)
		{
			BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(m_eBuildingToPlace);
			if (pBuilding != null)
			{
				pBuilding.SetLevel(m_iBuildingFinalLevel);
			}
		}
		
		TUTORIAL_TYPE eNextTutorial;
		// Chain: BuildNanoExtractor to BuildNanoWarehouse to CollectNano, BuildBotFactory to
		// TapBotFactory, and BuildHeroesHall ends the whole tutorial.
		if (m_eTutorial == TUTORIAL_TYPE.BuildNanoExtractor)
		{
			eNextTutorial = TUTORIAL_TYPE.BuildNanoWarehouse;
		}
		else if (m_eTutorial == TUTORIAL_TYPE.BuildNanoWarehouse)
		{
			eNextTutorial = TUTORIAL_TYPE.CollectNano;
		}
		else if (m_eTutorial == TUTORIAL_TYPE.BuildBotFactory)
		{
			eNextTutorial = TUTORIAL_TYPE.TapBotFactory;
		}
		else if (m_eTutorial == TUTORIAL_TYPE.BuildHeroesHall)
		{
			eNextTutorial = TUTORIAL_TYPE.None;
			// OnFinishTutorial runs before StartNextTutorial(None) sets the current type to None.
			OnFinishTutorial();
		}
		else
		{
			eNextTutorial = TUTORIAL_TYPE.None;
		}
		
		StartNextTutorial(eNextTutorial);
	}
	
	protected void OnStartCollectNano()
	{
		ResourceColletor pCollector = BuildingsInfoManager.GetInstance().GetFirstBuilding<ResourceColletor>(BUILDING_TYPE.ExtractorNano);
		if (pCollector)
		{
			// The nano extractor is filled to capacity so its balloon appears for the collect
			// step.
			pCollector.AddResource(pCollector.GetResourceCapacity());
		}
		
		SetButtonsEnabled(false);
		SetMenuDialogsActive(false);
	}
	
	protected void OnEndCollectNano()
	{
		// Chains CollectNano to Quest.
		StartNextTutorial(TUTORIAL_TYPE.Quest);
	}
	#endregion
	
	#region TUTORIAL_TYPE.Quest
	protected void SetQuestNonRecommendedItemsVisible(bool bVisible)
	{
		// The popup is fetched with the true flag and used only if found.
		AchievementsPopup pPopup = UIPopupManager.GetPopup<AchievementsPopup>(true);
		if (pPopup != null)
		{
			pPopup.SetQuestNonRecommendedItemsVisible(bVisible);
		}
	}
	
	protected void OnStartQuest()
	{
		SetButtonsEnabled(false);
		SetMenuDialogsActive(false);
		
		// SetMenuDialogsActive(false) just hid the quests dialog, so it is shown again on its own.
		// Its button is set to NORMAL because SetButtonsEnabled(false) disabled it.
		m_pManagementMenu.GetDialogQuests().SetActive(true);
		m_pManagementMenu.SetAchievementVisible(false);
		
		UIButton pButton = m_pManagementMenu.GetDialogQuests().GetComponent<UIButton>();
		if (pButton != null)
		{
			pButton.SetControlState (UIButton.CONTROL_STATE.NORMAL);
		}
		else
		{
			Debug.LogError("Couldn't find a Button in \"" + m_pManagementMenu.GetDialogQuests().name + "\"!", m_pManagementMenu.GetDialogQuests());
		}
	}
	
	protected void SetAchievementPopupTabActive(bool bActive)
	{
		AchievementsPopup pPopup = UIPopupManager.GetPopup<AchievementsPopup>(true);
		if (pPopup)
		{
			UITiledSprite[] vpTabs = pPopup.GetTabs();
			if (vpTabs != null)
			{
				// The loop starts at 1, so the first tab is never hidden and the player stays on
				// that tab.
				for (int i = 1; i < vpTabs.Length; ++i)
				{
					if (vpTabs[i] != null)
					{
						vpTabs[i].gameObject.SetActive(bActive);
					}
				}
			}
		}
	}
	
	protected void OnStartMenuOpenAnimation()
	{
		SetQuestNonRecommendedItemsVisible(false);
		SetAchievementPopupTabActive(false);
	}
	
	protected void OnEndMenuOpenAnimation()
	{
		// The tutorial popup is brought above the achievements popup once it has opened, and the
		// highlight cycle then starts.
		UIPopupManager.GetPopup<TutorialPopup>().BringToFront();
		AchievementsPopup pPopup = UIPopupManager.GetPopup<AchievementsPopup>(true);
		if (pPopup)
		{
			Scheduler.Execute(ShowRecommendedQuest(pPopup.GetTutorialRecommended()));
		}
	}
	
	protected void OnStartWaitCloseMenu()
	{
		// The parameterless overload shows the hidden quest items again and removes the highlight.
		SetQuestNonRecommendedItemsVisible(true);
		m_pTutorialSelection.Clear();
	}
	
	protected void OnStartWaitCloseMenu(object obj)
	{
		if (obj is TutorialSettings)
		{
			TutorialSettings pSettings = (TutorialSettings)obj;

			AchievementsPopup pPopup = UIPopupManager.GetPopup<AchievementsPopup>(true);

			// The arrow is set only when the popup and its close button both exist.
			if (pPopup != null && pPopup.GetCloseButton() != null)
			{
				pSettings.SetArrowTargets(new TutorialArrowSetting(pPopup.GetCloseButton().transform, TutorialArrow.ARROW_POSITION.BOTTOM));
			}
		}
	}
	
	/// <summary>
	/// Waits 0.1 s, initializes the highlight, then moves it to each target in turn, 2 s each, in
	/// an endless loop. For example, 3 targets give a 6 s cycle. The loop stops when Quest is no
	/// longer the current tutorial or the selection reports it is not initialized.
	/// </summary>
	protected IEnumerator ShowRecommendedQuest(Transform[] vTargets)
	{
		float iInterval = 2.0f;
		yield return new WaitForSeconds(0.1f);
		m_pTutorialSelection.Init();
		// With no targets the highlight is initialized but never shown or moved.
		if (vTargets.Length == 0)
		{
			yield break;
		}
		while(true)
		{
			for (int i = 0; i < vTargets.Length; ++i)
			{
				if (!IsRunningTutorial(TUTORIAL_TYPE.Quest))
				{
					yield break;
				}
				if (!m_pTutorialSelection.IsInitialized())
				{
					yield break;
				}
				
				m_pTutorialSelection.SetTarget(vTargets[i]);
				m_pTutorialSelection.SetVisible(true);
				yield return new WaitForSeconds(iInterval);
			}
		}
	}
	
	protected void OnEndQuest()
	{
		// The achievement notice is set to white after the Quest tutorial.
		if (m_pManagementMenu != null && m_pManagementMenu.GetAchievementNotice())
		m_pManagementMenu.GetAchievementNotice().SetColorRGB(Color.white);
		
		m_pTutorialSelection.Clear();
		
		// Chains Quest to BuildHeroesHall.
		StartNextTutorial(TUTORIAL_TYPE.BuildHeroesHall);
	}
	
	/// <summary>
	/// Undoes the tutorial's UI locks, marks the tutorial data as TUTORIAL_CLEAR, saves the player
	/// and syncs with the server.
	/// </summary>
	protected void OnFinishTutorial()
	{
		// Shows the achievement tabs that SetAchievementPopupTabActive(false) hid during the Quest
		// tutorial.
		SetAchievementPopupTabActive(true);
		
		/// Add the progress.
		EventsHelper.OnFinishTutorial();
		
		/// Tutorial finished.
		SetMenuDialogsActive(true);
		SetButtonsEnabled(true);
		
		Player.GetInstance().GetData().TutoData = Defs.TUTORIAL_CLEAR;
		Player.SerializePlayer();
		WebServiceHandler.GetInstance().SyncServer();
	}
	#endregion
	
	#region TUTORIAL_TYPE.CollectResources
	protected void OnStartCollectResources()
	{
		SetButtonsEnabled(false);
		SetMenuDialogsActive(false);
		
		RearrangeBaseAdvanced();
		
		// The camera moves to the thorium extractor, the first collect target.
		FocusCameraToBuilding(BUILDING_TYPE.ExtractorThorium);
	}

	/// <summary>
	/// Brings the beetle count into the tutorial's range. With fewer than 6, the missing ones are
	/// added; for example, 2 owned gives 4 added. With 6 to 12, the train popup's create amount
	/// becomes the excess; for example, 9 gives 3. With more than 12, nothing changes.
	/// </summary>
	protected void ClearPlayerArmyData()
	{
		//Check player's army data
		ArmyData pArmy = Player.GetInstance().GetArmyData();
		if (pArmy != null)
		{
			//Restore army to fit tutorial
			int iTask = 0;

			int iAmount = pArmy.GetAmountByType(EnemyType.ENEMY_BEETLE);
			if (iAmount < START_BOT_AMOUNT)
			{
				int iPurchase = START_BOT_AMOUNT - iAmount;
				pArmy.AddTroop(EnemyType.ENEMY_BEETLE, iTask, iPurchase, AvailableSkin.Default, HeroType.NOT_DEFINED);
			}
			else if (iAmount <= START_BOT_AMOUNT + TRAIN_BOT_AMOUNT)
			{
				TrainArmyPopup trainArmyPopup = UIPopupManager.GetPopup<TrainArmyPopup>();
				trainArmyPopup.m_iCreateAmount = iAmount - START_BOT_AMOUNT;
			}
		}
	}

	/// <summary>
	/// Resets the base to the layout used by CollectResources and later tutorials. Unlike
	/// RearrangeBase, the nano extractor, thorium extractor and bots camp are made READY at once,
	/// drop areas are made static, build achievements are reset to 0, and the army is normalized.
	/// </summary>
	protected void RearrangeBaseAdvanced()
	{
		BuildingsTileManager.GetInstance().Clear();
		
		/// Main Hall
		BaseBuilding pMainHall = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
		pMainHall.SetPosition(new Vector3(10.0f, 0.0f, -5.0f));
		pMainHall.SetLevel(0);
		pMainHall.SetDropAreaStatic(true);
		
		BUILDING_TYPE[] vTypes = new BUILDING_TYPE[] { BUILDING_TYPE.ExtractorNano, BUILDING_TYPE.ExtractorThorium, BUILDING_TYPE.NanoBotsCamp};
		// These arrays run in parallel: vPositions[i] is where vTypes[i] is placed.
		Vector3[] vPositions = new Vector3[]{ new Vector3(-20.0f, 0.0f, -15.0f), new Vector3(-20.0f, 0.0f, 5.0f), new Vector3(10.0f, 0.0f, -35.0f)};
		BaseBuilding pBuilding;
		for (int i = 0; i < vTypes.Length; ++i)
		{
			pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(vTypes[i]);
			if (pBuilding == null)
			{
				/// Create the building.
				pBuilding = BaseBuilding.Create <BaseBuilding> (new BuildingSettings (vTypes[i]));	
				pBuilding.SetCurrentTeam(pMainHall.GetUnityTeam());
			}
			else if (pBuilding.IsUpgrading())
			{
				// A building caught mid-upgrade has its task completed before it is forced to
				// level 0 and READY.
				pBuilding.OnCompleteBuildingTask();
			}
			pBuilding.SetLevel(0);
			pBuilding.SetBuildingState(BuildingState.READY);
			pBuilding.SetPosition(vPositions[i]);
			pBuilding.Initialize(true);
			pBuilding.SetDropAreaStatic(true);
		}

		pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.NanoBotsCamp);
		if (pBuilding != null)
		{
			// Progress for each of the three build achievements is set to 0, provided its building
			// exists.
			AchieveController.GetInstance().SetAchievementProgress(AchievementDefs.EVENT_TYPE.BOTS_CAMP_BUILT, 0);
		}
		pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorNano);
		if (pBuilding != null)
		{
			AchieveController.GetInstance().SetAchievementProgress(AchievementDefs.EVENT_TYPE.OIL_DRILLER_BUILT, 0);
		}
		pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorThorium);
		if (pBuilding != null)
		{
			AchieveController.GetInstance().SetAchievementProgress(AchievementDefs.EVENT_TYPE.THORIUM_EXTRACTOR_BUILT, 0);
		}
		
		/// Despawn others buildings.
		BaseBuilding[] pBuildings = GameWorld.GetUnitsManager().GetBuildingsArray();
		/// Warehouse type trash should be register in the tile manager again.
		for (int i = 0; i < pBuildings.Length; ++i) {
			// Trash buildings are registered again so the despawn pass below keeps them.
			if (pBuildings[i] is TrashBuilding)
			{
				BuildingsTileManager.GetInstance().AddBuilding(pBuildings[i]);
			}
		}
		for (int i = 0; i < pBuildings.Length; ++i) {
			if(pBuildings[i] != null)
			{
				if(BuildingsTileManager.GetInstance().ContainsBuilding(pBuildings[i]))
				{
					continue;
				}
				else
				{
					pBuildings[i].Despawn();
				}
			}
		}
		// Runs after the layout is set, so the bots camp exists when the army is adjusted.
		ClearPlayerArmyData();
	}
	
	protected void OnStartWaitCollectResources()
	{
		// Both the coroutine and OnStartWaitCollect are attached to this step's start.
		Scheduler.Execute(WaitCheckResourceCollector());
	}
	
	/// <summary>
	/// Sets both collectors to RESOURCE_AMOUNT (150), then checks every frame whether each has been
	/// tapped at least once. When a tapped collector's arrow is found, the arrow is despawned and
	/// the collector is dropped from the check. The step finishes by name once no remaining
	/// collector has a tap count of 0.
	/// </summary>
	protected IEnumerator WaitCheckResourceCollector()
	{
		ResourceColletor[] vpCollectors = new ResourceColletor[2];
		// Reads indices 0 and 1 of m_vBuildingCollect, so the list set in StartTutorial must hold
		// the thorium and nano extractors.
		vpCollectors[0] = BuildingsInfoManager.GetInstance().GetFirstBuilding<ResourceColletor>(m_vBuildingCollect[0]);
		vpCollectors[1] = BuildingsInfoManager.GetInstance().GetFirstBuilding<ResourceColletor>(m_vBuildingCollect[1]);
		for (int i = 0; i < vpCollectors.Length; ++i)
		{
			if (vpCollectors[i] != null)
			{
				vpCollectors[i].SetResource(RESOURCE_AMOUNT);
			}
		}
		yield return null;

		bool bAllCollected;
		do {
			bAllCollected = true;
			for (int i = 0; i < vpCollectors.Length; ++i)
			{
				if (vpCollectors[i] != null)
				{
					// A collector with no taps keeps the loop running. Missing collectors (null)
					// never block it.
					if (vpCollectors[i].GetCollectTapCount() == 0)
					{
						bAllCollected = false;
					}
					else
					{
						// Remove arrow
						SpawnPool pool = DorvenexPools.GetTutorialArrowPool();
						if (pool)
						{
							TutorialArrow[] vArrows = pool.GetAllActiveInstances<TutorialArrow>();
							for (int iArrow = 0;  iArrow < vArrows.Length; ++iArrow)
							{
								// The arrow is matched by the balloon background transform that
								// OnStartWaitCollect used as its target.
								if(vArrows[iArrow] != null && vArrows[iArrow].GetTarget() == vpCollectors[i].GetBalloonView().GetBackgroundImage().transform)
								{
									vArrows[iArrow].SetTarget(null);
									pool.Despawn(vArrows[iArrow].gameObject);
									// Setting the entry to null stops the arrow search for this
									// collector on later frames.
									vpCollectors[i] = null;
									break;
								}
							}
						}
					}
				}
			}
			yield return null;
		} while(!bAllCollected);
		
		// The name must match the CollectResources step that carries this coroutine.
		Finish("CollectResources_Dialogue2AndWaitCollect");
	}
	
	protected void OnEndCollectResources()
	{
		// Chains CollectResources to BuildBotFactory.
		StartNextTutorial(TUTORIAL_TYPE.BuildBotFactory);
	}
	#endregion
	
	#region TUTORIAL_TYPE.TapBotFactory
	protected void OnStartTapBotFactory()
	{
		SetButtonsEnabled(false);
		SetMenuDialogsActive(false);
	}
	
	protected void OnStartWaitTapBotFactory(object obj)
	{
		// 12 is the full tutorial army, START_BOT_AMOUNT + TRAIN_BOT_AMOUNT. Subtracting owned
		// beetles gives how many are still to be trained; for example, 8 owned leaves 4.
		int iTroopCount = 12;
		
		ArmyData pArmy = Player.GetInstance().GetArmyData();
		if (pArmy != null)
		{
			iTroopCount -= pArmy.GetAmountByType(EnemyType.ENEMY_BEETLE);
		}
		
		// With the army already full, the running tutorial is ended and the block's end callback
		// runs, moving on to PrepareBattle.
		if(iTroopCount <= 0)
		{
			/// Skip tutorial!
			Debug.Log ("Ended Tap with logout");
			Tutorial.End();
			OnEndTapBotFactory();
			return;
		}
		
		FocusCameraToBuilding(BUILDING_TYPE.NanoBotsFactory);
		
		if (obj is TutorialSettings)
		{
			TutorialSettings pSetting = (TutorialSettings)obj;
			NanoBotsFactory pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding<NanoBotsFactory>(BUILDING_TYPE.NanoBotsFactory);
			if(pBuilding != null)
			{
				// The arrow points above the factory, offset 22 units up.
				pSetting.SetArrowTargets(new TutorialArrowSetting(pBuilding.GetTransform(), TutorialArrow.ARROW_POSITION.TOP, new Vector3(0.0f, 22.0f, 0.0f)));
			}

			if (pBuilding != null)
			{
				List<NanoBotsFactory.TrainingArmyInfo> vpQueue = pBuilding.GetTrainingArmyInfo();
				// Iterates from the end so each removal does not shift the entries still to be
				// visited.
				for (int i = vpQueue.Count - 1; i >= 0 ; --i)
				{
					pBuilding.RemoveFromTraining(vpQueue[i], false);
				}
				ClearPlayerArmyData();
			}
			
			UnitData? vData = GameDataReader.GetEnemyData(EnemyType.ENEMY_BEETLE);
			if (vData.HasValue)
			{
				// The discounted price covers the iTroopCount beetles still needed. Only the
				// shortfall over the current balance is granted; for example, a cost of 400 with
				// 250 owned grants 150, and an affordable cost grants nothing.
				int iPriceThorium = DorvenexUtility.ApplyPriceDiscount(vData.Value.GetPriceThorium(), iTroopCount);
				int iPriceNano = DorvenexUtility.ApplyPriceDiscount(vData.Value.GetPriceNano(), iTroopCount);
				iPriceThorium = Mathf.Max(iPriceThorium - Player.GetInstance().GetData().GetThorium(), 0);
				iPriceNano = Mathf.Max(iPriceNano - Player.GetInstance().GetData().GetNano(), 0);
				if (iPriceThorium > 0)
				{
					Player.GetInstance().GetData().AddThorium(iPriceThorium);
					WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Thorium, iPriceThorium);
				}
				if (iPriceNano > 0)
				{
					Player.GetInstance().GetData().AddNano(iPriceNano);
					WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Nano, iPriceNano);
				}
				
				// The player is serialized after any grant so the added resources are saved.
				Player.Serialize();
			}
		}
	}
	
	protected void OnStartWaitTapMenu(object obj)
	{
		// The factory selection is locked so the player cannot deselect it before opening the
		// menu.
		ManagementInputReceiver.GetInstance().SetLockSelection(true);

		if (obj is TutorialSettings)
		{
			TutorialSettings pSetting = (TutorialSettings)obj;

			UIButton pButton = m_pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.CreateNanoBot);

			if (pButton != null)
			{
				pButton.SetControlState (UIButton.CONTROL_STATE.NORMAL);
				pSetting.SetArrowTargets(new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.TOP));
			}
		}
	}

	protected void OnEndBotFactoryPopupOpen()
	{
		// Brings the tutorial popup above the factory popup that just opened.
		UIPopupManager.GetPopup<TutorialPopup>().BringToFront();
	}
	
	protected void OnStartWaitTrainBotsMenu(object obj)
	{
		if (obj is TutorialSettings)
		{
			TutorialSettings pSettings = (TutorialSettings)obj;

			TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>(true);
			if (pPopup != null)
			{
				// Closing is disabled and Finish Now is hidden so the player has to press train.
				pPopup.SetDisableClose(true);
				if (pPopup.m_BtnFinishNow != null)
				{
					pPopup.m_BtnFinishNow.gameObject.SetActive(false);
				}
				// The create amount is set to the beetles above the 6 starting ones.
				pPopup.m_iCreateAmount = Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE) - TutorialBaseManagement.	START_BOT_AMOUNT;
				// The array has two slots, and only slot 1 (the train button) is filled; slot 0
				// stays null.
				TutorialArrowSetting[] vTargets = new TutorialArrowSetting[2];
				UIButton pButton;
				IUIListObject pObj = pPopup.m_UIList.GetItem(0);
				if (pObj is TrainPopupItem)
				{
					pButton = ((TrainPopupItem)pObj).m_buttonTrainUnit;
					if (pButton != null)
					{
						vTargets[1] = new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.TOP);
					}
				}
				pSettings.SetArrowTargets(vTargets);
			}
		}
	}
	
	protected void OnStartWaitFinishEnemy(object obj)
	{
		if (obj is TutorialSettings)
		{
			TutorialSettings pSettings = (TutorialSettings)obj;
			TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>(true);
			if (pPopup != null)
			{
				TrainPopupItem pItem = pPopup.GetOptionItem(0);
				// The train button is disabled, so from now on only Finish Now moves the step
				// forward.
				pItem.m_buttonTrainUnit.SetControlState (UIButton.CONTROL_STATE.DISABLED);
				
				/// Auto finish TrainArmyPopup if the army bank is full.
				Scheduler.Execute(CheckNoLockTrainPopup());
				
				UIButton pButtonFinishNow = pPopup.m_BtnFinishNow;
				if (pButtonFinishNow != null)
				{
					pButtonFinishNow.gameObject.SetActive(true);
					pButtonFinishNow.SetControlState (UIButton.CONTROL_STATE.NORMAL);
					pSettings.SetArrowTargets(new TutorialArrowSetting(pButtonFinishNow.transform, TutorialArrow.ARROW_POSITION.TOP));
				}
			}
		}
	}
	
	/// <summary>
	/// Checks once per second whether the army has no space left. If so, it finishes the named
	/// step. The loop ends once that step is no longer running.
	/// </summary>
	protected IEnumerator CheckNoLockTrainPopup()
	{
		yield return new WaitForSeconds(1);
		while (true)
		{
			if (Tutorial.IsRunning("TapBotFactory_WaitFinishEnemy"))
			{
				if (DorvenexUtility.GetArmyAvailableSpace() <= 0)
				{
					Finish("TapBotFactory_WaitFinishEnemy");
				}
			}
			else
			{
				break;
			}
			yield return new WaitForSeconds(1);
		}
	}

	protected void OnStartWaitCloseTrainMenu(object obj)
	{
		if (obj is TutorialSettings)
		{
			TutorialSettings pSettings = (TutorialSettings)obj;
			
			TrainArmyPopup pPopup = UIPopupManager.GetPopup<TrainArmyPopup>(true);
			if (pPopup != null)
			{
				pPopup.SetDisableClose(false);
				UIButton pButton = pPopup.GetCloseButton();
				if (pButton != null)
				{
					pButton.SetControlState (UIButton.CONTROL_STATE.NORMAL);
					pSettings.SetArrowTargets(new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.BOTTOM));
				}
			}
		}
	}
	
	protected void OnEndTapBotFactory()
	{
		// Releases the selection lock set in OnStartWaitTapMenu.
		ManagementInputReceiver.GetInstance().SetLockSelection(false);

		// The check flag is false, so the full Heroes Hall price is granted even when the player
		// could already afford it.
		GiveHeroesHallMoney(false);
		
		StartNextTutorial(TUTORIAL_TYPE.PrepareBattle);
	}

	/// <summary>
	/// Grants the full level-0 Heroes Hall price in thorium and nano, locally and as pending server
	/// resources. With bCheck true, nothing is granted when the player can already make the
	/// purchase.
	/// </summary>
	protected void GiveHeroesHallMoney(bool bCheck)
	{
		UnitData? vData = GameDataReader.GetBuildingData(BUILDING_TYPE.HeroesHall, 0);
		if (vData.HasValue)
		{
			if (bCheck && DorvenexUtility.PlayerMayPurchase(vData.Value))
			{
				return;
			}
			int iPriceThorium = vData.Value.GetPriceThorium();
			int iPriceNano = vData.Value.GetPriceNano();
			if (iPriceThorium > 0)
			{
				Player.GetInstance().GetData().AddThorium(iPriceThorium);
				WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Thorium, iPriceThorium);
			}
			if (iPriceNano > 0)
			{
				Player.GetInstance().GetData().AddNano(iPriceNano);
				WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Nano, iPriceNano);
			}
			
			Player.Serialize();
		}
	}
	#endregion
	
	#region TUTORIAL_TYPE.BattleTutorial
	protected void OnStartPrepareBattle()
	{
		// The menu is locked first. The second overload then re-enables only the attack dialog
		// button.
		SetButtonsEnabled(false);
		SetMenuDialogsActive(false);
	}
	
	protected void OnStartPrepareBattle(object obj)
	{
		if (obj is TutorialSettings)
		{
			TutorialSettings pSetting = (TutorialSettings)obj;

			if(m_pManagementMenu.GetDialogAttack() != null)
			{
				UIButton pButton = m_pManagementMenu.GetDialogAttack().GetComponent<UIButton>();
				if (pButton != null)
				{
					pButton.SetControlState (UIButton.CONTROL_STATE.NORMAL);
					pSetting.SetArrowTargets(new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.TOP));
				}
			}

			// The tutorial battle uses HERO_MAXIMUS as the current hero.
			Player.GetInstance().GetData().SetCurrentHeroType(HeroType.HERO_MAXIMUS);
		}
	}
	
	protected void OnFinishOpenFindMatch()
	{
		// Brings the tutorial popup above the FindMatchPopup.
		UIPopupManager.GetPopup<TutorialPopup>().BringToFront();
	}
		
	protected void OnStartPrepareBattleDialogue1(object obj)
	{
		if (obj is TutorialSettings)
		{
			TutorialSettings pSetting = (TutorialSettings)obj;
			
			FindMatchPopup pPopup = UIPopupManager.GetPopup<FindMatchPopup>(true);
			if (pPopup != null)
			{
				// Slot 0 points at the first skill slot and slot 1 at the first bot slot; either
				// stays null if its slot is missing.
				TutorialArrowSetting[] vTargets = new TutorialArrowSetting[2];
				SpriteRoot pButton = pPopup.GetSkillSlot(0);
				if (pButton != null)
				{
					vTargets[0] = new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.LEFT);
				}
				pButton = pPopup.GetBotSlot(0);
				if (pButton != null)
				{
					vTargets[1] = new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.TOP);
				}
				pSetting.SetArrowTargets(vTargets);
			}
		}
	}
	
	protected void OnStartWaitClickFindMatch(object obj)
	{
		if (obj is TutorialSettings)
		{
			TutorialSettings pSetting = (TutorialSettings)obj;

			FindMatchPopup pPopup = UIPopupManager.GetPopup<FindMatchPopup>(true);
			if (pPopup != null)
			{
				UIButton pButton = pPopup.GetFindMatchButton();
				if (pButton != null)
				{
					// Every button in the popup, including inactive ones, is disabled first. Only
					// then is the find-match button set back to NORMAL, so it is the one usable
					// control.
					UIButton[] vButtons = pPopup.GetComponentsInChildren<UIButton>(true);
					for (int i = 0; i < vButtons.Length; ++i)
					{
						if (vButtons[i] != null)
						{
							vButtons[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
						}
					}
					pButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
					// The arrow is offset -252 along z from the button.
					pSetting.SetArrowTargets(new TutorialArrowSetting(pButton.transform, TutorialArrow.ARROW_POSITION.TOP, new Vector3(0.0f, 0.0f, -252.0f)));
				}
			}
		}
	}
	
	protected void OnEndPrepareBattle()
	{
		// The last block sets the type to None directly and does not call StartNextTutorial, so no
		// next tutorial is saved.
		m_eTutorial = TUTORIAL_TYPE.None;
	}
	#endregion
	
	/* --- Protected Methods -------------------------------- */
	/// <summary>
	/// Init references this instance
	/// </summary>
	protected void InitReferences()
	{
		// Each reference is looked up only while null, so it stays cached across tutorials until
		// Clear drops the instance.
		if (m_pManagementMenu == null)
		{
			m_pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			if (m_pManagementMenu == null)
			{
				// If the menu is missing, the button array stays null and the later menu helpers
				// have nothing to work on.
				Debug.LogError("Failed to find ManagementMenu! Tutorial will bug.");
			}
			else
			{
				// The buttons are collected once, inactive children included, and
				// SetButtonsEnabled works only on this list.
				m_vManagementMenuButtons = m_pManagementMenu.GetComponentsInChildren<UIButton>(true);
			}
		}
		
		if (m_pSceneCamera == null)
		{
			m_pSceneCamera = GameWorld.GetInstance().GetMainCamera();
		}
		
		// Built once, so whether game-event and promotion dialogs are included depends on whether
		// those events were active on the first call.
		if (m_vManagementMenuDialogs == null && m_pManagementMenu != null)
		{
			bool bIsInGameEvent = false;
			GameEventsManager.EVENT_TYPE eGameEventStatus = SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType();
			if (eGameEventStatus != GameEventsManager.EVENT_TYPE.NONE)
			{
				bIsInGameEvent = true;
			}
			
			bool bIsInPromotionEvent = false;
			if (SingletonClass<PromotionsManager>.HasInstance()
			    && SingletonClass<PromotionsManager>.GetInstance().HasPromotion)
			{
				bIsInPromotionEvent = true;
			}
			
			m_vManagementMenuDialogs = new GameObject[]{ m_pManagementMenu.GetDialogReports(), 
				m_pManagementMenu.GetDialogShield(), 
				m_pManagementMenu.GetDialogLeaderBoard(), 
				m_pManagementMenu.GetDialogQuests(), 
				m_pManagementMenu.GetDialogClan(),
				m_pManagementMenu.GetDialogWelcome(), 
				m_pManagementMenu.GetDialogSettings(),
				bIsInGameEvent ? m_pManagementMenu.GetDialogGameEvents() : null,
				bIsInPromotionEvent ? m_pManagementMenu.GetDialogPromotionEvents() : null};
		}
	}

	/// <summary>
	/// Sets the menu dialogs active.
	/// </summary>
	/// <param name="bActive">If set to <c>true</c> b active.</param>
	protected void SetMenuDialogsActive(bool bActive)
	{
		// Needs the dialog array and menu that InitReferences set up. Null slots, such as inactive
		// event dialogs, are skipped.
		for (int i = 0; i < m_vManagementMenuDialogs.Length; ++i)
		{
			if (m_vManagementMenuDialogs[i] != null)
			{
				m_vManagementMenuDialogs[i].SetActive(bActive);
			}
		}
		// The mini chat and the daily quest button follow the same flag as the dialogs.
		m_pManagementMenu.SetMiniChatVisible(bActive);

		if(m_pManagementMenu.GetDailyQuestButton() != null)
		{
			m_pManagementMenu.GetDailyQuestButton().gameObject.SetActive(bActive);
		}
	}
	
	/// <summary>
	/// Sets buttons active or inactive.
	/// </summary>
	/// <param name="bEnabled">If set to <c>true</c>, buttons will be active.</param>
	protected void SetButtonsEnabled(bool bEnabled)
	{
		// The flag becomes a control state: true gives NORMAL and false gives DISABLED, applied to
		// every cached menu button.
		UIButton.CONTROL_STATE eControlState = UIButton.CONTROL_STATE.NORMAL;
		if (bEnabled)
		{
			eControlState = UIButton.CONTROL_STATE.NORMAL;
		}
		else
		{
			eControlState = UIButton.CONTROL_STATE.DISABLED;
		}
		for (int i = 0; i < m_vManagementMenuButtons.Length; ++i)
		{
			if (m_vManagementMenuButtons[i] != null)
			{
				m_vManagementMenuButtons[i].SetControlState(eControlState);
			}
		}
	}
	
	/// <summary>
	/// Locks the scene input, for camera movement.
	/// </summary>
	/// <param name="bLocked">If set to <c>true</c> b locked.</param>
	protected void SetSceneInputLocked(bool bLocked)
	{
		// Locking only turns camera smoothing off. Unlocking sets the input target to the camera's
		// follow target.
		if (bLocked)
		{
			m_pSceneCamera.m_UseSmooth = false;
		}
		else
		{
			/// Restore the camera position to the center.
			ManagementInputReceiver.GetInstance().SetTargetPosition(m_pSceneCamera.m_TargetToFollow.position);
		}
	}
	
	/// <summary>
	/// Focuses the camera to the first building on a type.
	/// </summary>
	/// <param name="eBuildingType">Building type.</param>
	protected void FocusCameraToBuilding(BUILDING_TYPE eBuildingType)
	{
		BaseBuilding pBuilding = BuildingsInfoManager.GetInstance().GetFirstBuilding(eBuildingType);
		if (pBuilding != null)
		{
			SetSceneInputLocked(true);
			// The camera move takes 1.0 s, and the input unlock is scheduled after that same delay
			// so it follows the move.
			float iMovementTime = 1.0f;
			DorvenexUtility.CameraMoveTo(pBuilding.GetPosition(), iMovementTime, EZAnimation.quadraticInOut);
			Scheduler.Execute(OnEndFocusBuilding, iMovementTime);
		}
	}
	
	protected void OnEndFocusBuilding()
	{
		SetSceneInputLocked(false);
	}
	
	/// <summary>
	/// Starts the next tutorial.
	/// </summary>
	/// <param name="eNextTutorial">Even Next tutorial type.</param>
	protected void StartNextTutorial(TUTORIAL_TYPE eNextTutorial)
	{
		// The next type is saved in player data before it starts, so a restart or new login
		// resumes there.
		if (eNextTutorial != TUTORIAL_TYPE.None)
		{
			// Make sure the next tutorial will play on login.
			Player.GetInstance().GetData().SetTutorialData(eNextTutorial, true);
			
			StartTutorial(eNextTutorial);
		}
		else
		{
			// With None, the current type is cleared and no tutorial starts.
			m_eTutorial = TUTORIAL_TYPE.None;
		}
	}
	
	/// <summary>
	/// static to check if a tutorial data should be played.
	/// </summary>
	/// <returns>True if this data is a tutorial.</returns>
	/// <param name="sTutorialData">Tutorial data. May, of course, be the same data if the tutorial should continue after a reprocess request.</param>
	public static bool HasTutorialToShow(ref string sTutorialData)
	{
		// Returns true for each tutorial type listed below and false for any other value. For
		// example, "PrepareBattle" with that tutorial already completed rewrites sTutorialData to
		// "Quest", saves Quest in player data, and returns true.
		TUTORIAL_TYPE eTutorialType = UtilityScript.ConvertEnum<TUTORIAL_TYPE>(sTutorialData);
		switch (eTutorialType)
		{
			case TUTORIAL_TYPE.Login:
			case TUTORIAL_TYPE.CollectThorium:
			case TUTORIAL_TYPE.BuildNanoExtractor:
			case TUTORIAL_TYPE.BuildNanoWarehouse:
			case TUTORIAL_TYPE.CollectNano:
			case TUTORIAL_TYPE.Quest:
			case TUTORIAL_TYPE.CollectResources:
			case TUTORIAL_TYPE.BuildBotFactory:
			case TUTORIAL_TYPE.TapBotFactory:
			case TUTORIAL_TYPE.PrepareBattle:
			case TUTORIAL_TYPE.BuildHeroesHall:
			{
				if (eTutorialType == TUTORIAL_TYPE.PrepareBattle)
				{
					if (DorvenexGameSaver.IsTutorialCompleted(TUTORIAL_TYPE.PrepareBattle))
					{
						sTutorialData = TUTORIAL_TYPE.Quest.ToString();
						Player.GetInstance().GetData().SetTutorialData(TUTORIAL_TYPE.Quest, true);
					}
				}
				return true;
			}
		}
		return false;
	}
	
	public static bool StartTutorial(string sTutorialData)
	{
		if (HasTutorialToShow(ref sTutorialData))
		{
			// The string is converted again because HasTutorialToShow may have rewritten it.
			TUTORIAL_TYPE eTutorialType = UtilityScript.ConvertEnum<TUTORIAL_TYPE>(sTutorialData);
			return GetInstance().StartTutorial(eTutorialType);
		}
		return false;
	}
	
	/// <summary>
	/// Gets the type of the current tutorial. 
	/// </summary>
	public static TUTORIAL_TYPE GetCurrentTutorial()
	{
		// Returns None when there is no instance, so checks made after Clear see no tutorial
		// running.
		return m_instance != null ? m_instance.m_eTutorial : TUTORIAL_TYPE.None;
	}
	
	/// <summary>
	/// Determines whether this instance is running the specified eTutorial.
	/// </summary>
	/// <returns><c>true</c> if this instance is running the specified eTutorial; otherwise, <c>false</c>.</returns>
	/// <param name="eTutorial">E tutorial.</param>
	public static bool IsRunningTutorial(TUTORIAL_TYPE eTutorial)
	{
		return eTutorial == GetCurrentTutorial();
	}
	
	/// <summary>
	/// Finish the specified blocks by name.
	/// </summary>
	/// <param name="vName">Names.</param>
	public static bool Finish(params string[] vName)
	{
		// Tries the names in order and stops at the first one the popup finishes. It returns false
		// when there is no instance, no popup, or no name matches.
		if (m_instance != null)
		{
			TutorialPopup pPopup = UIPopupManager.GetPopup<TutorialPopup>(true);
			if (pPopup != null)
			{
				for (int i = 0; i < vName.Length; ++i)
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
}

/*
 * Runs the base-management HUD. It shows the player's shield, workers, cash and army, opens popups
 * from its buttons, and builds a row of context buttons for whatever buildings
 * ManagementInputReceiver has selected. Awake and Start read server feature toggles to remove or
 * hide optional widgets, OnEnable subscribes to RenrenorTriggerManager events, and Update
 * refreshes timed labels through three VelsaniaTimingChecker instances. A selection change flows
 * into SetBuildingOptions, which picks BUILDING_OPTION values, lays out the buttons found by
 * ScanOptionButton and fills the name and price panel. Notification dots share one RenrenorLocker
 * keyed by button name, and coroutines drive the clan war countdown, daily box shake, quest
 * particles and promotion refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solmevio.AdSystem;
using Enums.Extensions;

/// <summary>
/// The OnChange* handlers and SetPlayerInfo feed the top bar labels. The only values kept between
/// calls are the two worker counts, which are cached so that either half of the "busy/max" label
/// can be updated alone.
/// </summary>
public class ManagementMenu : BaseViewer, IBuildingsInfoGUI, IProfileGUI
{
	/// <summary>
	/// Step between neighbouring option buttons along x. SetOptionButtonVisible centres the row on
	/// zero in multiples of this step, so four buttons land at -75, -25, 25 and 75.
	/// </summary>
	protected readonly Vector3 m_vBuildingOptionsDistance = new Vector3(50.0f, 0.0f, 0.0f);

	[Header("Player Details")]
	[SerializeField] protected SpriteText m_labelPlayerShield;
	[SerializeField] protected SpriteText m_labelPlayerWorkers;

	[Header("Notification Icons")]
	[SerializeField] protected SpriteRoot m_imgClanNotificationIcon;
	[SerializeField] protected SpriteRoot m_imgShopNotificationIcon;

	[Header("Achievements")]
	[SerializeField] protected UIButton m_btnAchievement;
	[SerializeField] protected UIButton m_btnAchievementNotice;
	[SerializeField] protected ParticleSystem m_FXAchieve;

	[Header("Clan")][SerializeField] protected UIButton m_btnClan;
	[SerializeField] protected UIButton m_btnClanWar;
	[SerializeField] protected ObjectTimer m_WarTimerObj;

	[Header("Player Cash")]
	[SerializeField] protected SpriteText m_labelCurrentCash;

	[Header("Boost Extractor")]
	[SerializeField] protected SpriteText m_labelBoostTitle;
	[SerializeField] protected SpriteText m_labelBoostDuration;
	[SerializeField] protected SpriteText m_labelBoostWithAdsTitle;

	[Header("Transparent while moving")]
	[SerializeField] protected GameObject[] m_vTransparentStuff;

	/// <summary>
	/// Each sprite here is resized from the selection container's size after
	/// SetSelectedBuildingName writes the label.
	/// </summary>
	[Header("Selected Building")]
	[SerializeField] protected SpriteRoot[] m_vSelectionBackground;
	[SerializeField] protected UIContainer m_pSelectionContainer;
	[SerializeField] protected SpriteText m_labelSelectionName;

	/// <summary>
	/// The three price views are filled by SetSelectedBuildingName, and only for options whose
	/// button is currently active.
	/// </summary>
	[SerializeField] protected UIBuildingPriceView m_pUpgradeView;
	[SerializeField] protected UIBuildingPriceView m_pRepairView;
	[SerializeField] protected UIBuildingPriceView m_pRepairAllView;

	/// <summary>
	/// Every IColorable under m_tBuildingOptions, collected once by ScanOptionButton.
	/// SetOptionsVisible fades these sprites together.
	/// </summary>
	protected IColorable[] m_vBuildingOptionsSprites;
	/// <summary>
	/// IColorables under m_vTransparentStuff, faded by SetLowerUITransparent. Despite the field
	/// name, none of the option sprites are included.
	/// </summary>
	protected IColorable[] m_vBuildingOptionsSpritesBonus;

	[Header("Tutorial Stuff")]
	[SerializeField] protected GameObject m_pDialogReports;
	[SerializeField] protected GameObject m_pDialogShield;
	[SerializeField] protected GameObject m_pDialogLeaderBoard;
	[SerializeField] protected GameObject m_pDialogQuests;
	[SerializeField] protected GameObject m_pDialogClan;
	[SerializeField] protected GameObject m_pDialogWelcome;
	[SerializeField] protected GameObject m_pDialogSettings;
	[SerializeField] protected GameObject m_pDialogShopping;
	[SerializeField] protected GameObject m_pDialogAttack;
	[SerializeField] protected Transform m_tBuildingOptions;
	[SerializeField] protected UIButton m_btnSkipTutorial;

	[Header("Events")]
	[SerializeField] protected UIContainer m_pAlignEvents;
	[SerializeField] protected GameEventsButton m_pGameEventsButton;
	[SerializeField] protected PromotionEventsButton m_pPromotionEventsButton;
	[SerializeField] protected OfferMenuButton m_OfferMenuButton;
	[SerializeField] protected EnumerableBadge m_badgeWelcomeScreen;

	[Header("Overall Units")]
	[SerializeField] protected GameObject m_goUnitsOverall;
	[SerializeField] protected UnitsProgressBar m_barUnitsPercentage;
	[SerializeField] protected SpriteText m_labelUnitsInfo;

	[Header("Daily Reward")]
	[SerializeField] protected UIButton m_buttonDailyBox;

	[Header("Online Reward")]
	[SerializeField] protected OnlineRewardDataView m_pOnlineRewardDataView;

	[Header("Promotion Event")]
	[SerializeField] protected UIButton m_buttonPromotions;
	[SerializeField] protected UISimpleSprite m_spriteNotificationPromotion;

	[Header("Daily Quest")]
	[SerializeField] protected UIButton m_buttonDailyQuest;
	[SerializeField] protected SpriteRoot m_spriteDailyQuestBackground;
	[SerializeField] protected SpriteTextBase m_labelDailyQuestCount;
	[SerializeField] protected SpriteTextBase m_labelDailyQuestTimer;
	[SerializeField] protected ParticleSystem m_pFxDailyQuest;

	[Header("Vip")]
	[SerializeField] protected UIContainer m_pAlignerVip;
	[SerializeField] protected UIButton m_buttonVip;
	[SerializeField] protected SimpleSprite m_spriteVipIcon;

	[Header("Other Menu")]
	[SerializeField] protected UIFoldoutContainer m_pOtherMenus;
	[SerializeField] protected UIContainer m_pAlignerOtherMenus;
	[SerializeField] protected SpriteRoot m_spriteOtherMenuBackground;
	[SerializeField] protected GameObject m_pRedeemMenu;
	[SerializeField] protected GameObject m_pVeteranMenu;
	[SerializeField] protected UISimpleSprite m_spriteOtherMenuNotification;
	[SerializeField] protected UIButton m_buttonRewardCenter;

	[SerializeField] protected UIButton m_buttonElvotor;

	/// <summary>
	/// ScanOptionButton links each value to a child of m_tBuildingOptions named after the value
	/// plus " Button", for example "Speedup Button". Renaming a value or a child breaks that link.
	/// On-screen order comes from the order SetBuildingOptions adds values, not from the order
	/// here.
	/// </summary>
	public enum BUILDING_OPTION
	{
		Cancel = 0,
		Confirm,
		CreateNanoBot,
		HeroHall,
		ImproveNanoBot,
		Info,
		Speedup,
		SpeedupWithAds,
		Upgrade,
		BonusSelect,
		Rotate,
		BoostUp,
		BoostInfo,
		BoostUpWithAds,
		CollectThorium,
		CollectNano,
		ChangeSkin,
		RemoveTrash,
		Repair,
		RepairAll,
	}

	/// <summary>
	/// Filled only by ScanOptionButton. Options with no matching active child at scan time have no
	/// entry, and lookups for them yield null.
	/// </summary>
	protected Dictionary<BUILDING_OPTION, UIButton> m_dOptionButton = new Dictionary<BUILDING_OPTION, UIButton>();
	/// <summary>
	/// Index 0 holds the Confirm button and index 1 the Cancel button. LateUpdate moves them next
	/// to the building while a new tower is being placed, and both are null otherwise.
	/// </summary>
	protected UIButton[] m_vFollowButtons = new UIButton[2];
	protected UIButton m_pSpeedupButton;
	protected UIButton m_pBoostInfo;
	/// <summary>
	/// Cached so SetBusyWorkerAmount and SetMaximumWorkerAmount can each replace one half of the
	/// worker label while keeping the other.
	/// </summary>
	protected EncodedInt m_iBusyWorkerAmount;
	protected EncodedInt m_iMaximumWorkerAmount;
	/// <summary>
	/// Seconds left on the clan war countdown, decremented by _UpdateClanTimer.
	/// </summary>
	protected long m_iTimer;
	/// <summary>
	/// Called once when the clan war countdown reaches zero, then cleared.
	/// </summary>
	CommonDefs.SimpleCommand m_delOnWarTimerEnd;

	protected VelsaniaTimingChecker m_pSpeedupTimer;
	protected VelsaniaTimingChecker m_pShieldTimer;
	protected VelsaniaTimingChecker m_pDailyRewardTimer;

	/// <summary>
	/// Collector chosen in AskBoostResourceCollector. OnConfirmBoostCollector reads it later, after
	/// the popup is confirmed.
	/// </summary>
	protected BaseBuilding m_pSelectedBuilding;
	protected WelcomeScreenPopup.BADGES m_eBadges;
	protected Coroutine m_pCheckDailyQuestParticleCoroutine;
	/// <summary>
	/// While true, thorium and nano change callbacks skip the label update. Cash and max values
	/// still update.
	/// </summary>
	protected bool m_bIgnoreResouceCallback = false;
	/// <summary>
	/// Set while a daily bonus request is in flight. It blocks repeat daily-reward taps and VIP
	/// taps until the response arrives.
	/// </summary>
	protected bool m_bDailyRequesting = false;
	/// <summary>
	/// One-shot target for the next shop tap. OnClickShop opens the shop on it, then clears it.
	/// </summary>
	protected System.Enum m_eShoppingItemToOpen;
	/// <summary>
	/// Local position of the options row, captured once in Awake. SetMiniChatVisible uses it as the
	/// home position.
	/// </summary>
	protected Vector3? m_vBuildingOptionsStartPosition;
	protected Coroutine m_pCoroutinePromotionRefresh;
	protected RenrenorLocker m_pOtherMenuLocker;
	/// <summary>
	/// Z position for the follow buttons, computed on the first LateUpdate that needs it and reused
	/// afterwards.
	/// </summary>
	protected float? m_fTempZPosTemporaryIchijitekiTemporario;

	protected override void Awake()
	{
		base.Awake();

		// Both checkers get a delay rate of 1.0. Update uses them to throttle the speedup, boost,
		// shield, army, VIP and quest-timer refreshes instead of running them every frame.
		m_pSpeedupTimer = new VelsaniaTimingChecker();
		m_pSpeedupTimer.SetDelayRate(1.0f);
		m_pShieldTimer = new VelsaniaTimingChecker();
		m_pShieldTimer.SetDelayRate(1.0f);

		// The starting state hides optional HUD parts. Later calls show them again as tutorial and
		// server state allow.
		SetSkipTutorialVisibility(false);
		SetClanButton(false);
		SetAchievementVisible(false);
		SetShopNotificationIconVisible();
		SetUnreadMessagesNotificationVisible(false);

		// The achievement notice shows as soon as one achievement is unlocked but not yet
		// collected. Null entries are skipped.
		var pAchieveList = AchieveController.GetInstance().AchievementList;
		foreach (var achievement in pAchieveList)
		{
			if (achievement != null && achievement.Unlocked && !achievement.IsCollected)
			{
				SetAchievementVisible(true);
				break;
			}
		}

		if (m_labelBoostDuration != null)
		{
			m_labelBoostDuration.SetColor(Defs.GUI_STRONG_YELLOW_COLOR, true);
		}

		// Feature toggles are read only in play mode and once server definitions exist. Otherwise
		// all optional widgets are left as the scene has them.
		if (Application.isPlaying && WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			bool hasWelcomeScreen = WebServiceHandler.GetInstance().m_ServerDefs.IsWelcomeScreenEnabled();
			if (hasWelcomeScreen)
			{
				// This timer is only created when the welcome screen is enabled. Update
				// null-checks it, so UpdateDailyBox never runs when it is absent.
				m_pDailyRewardTimer = new VelsaniaTimingChecker(10);
				m_pDailyRewardTimer.SetDelayRate(1.0f);
			}
			else
			{
				// The welcome dialog is destroyed and its field nulled. GetDialogWelcome then
				// returns null, which ShowWatIsAvailable checks for.
				Destroy(m_pDialogWelcome);
				m_pDialogWelcome = null;
			}

			bool hasVipScreen = WebServiceHandler.GetInstance().m_ServerDefs.IsVipPlayerEnabled();
			if (hasVipScreen)
			{
				UpdateVipInfo();
			}
			else
			{
				if (m_buttonVip != null)
				{
					if (m_pAlignerVip != null)
					{
						// The button is taken out of its aligner before being destroyed, so the
						// aligner does not keep laying out a destroyed object.
						m_pAlignerVip.RemoveItem(m_buttonVip.gameObject, false, true);
					}
					Destroy(m_buttonVip.gameObject);
					m_buttonVip = null;
				}

				if (m_spriteVipIcon != null)
				{
					Destroy(m_spriteVipIcon.gameObject);
					m_spriteVipIcon = null;
				}
			}

			bool isDailyQuestEnabled = WebServiceHandler.GetInstance().m_ServerDefs.IsDailyQuestEnabled();
			if (isDailyQuestEnabled)
			{
				UpdateDailyQuestCount();
				UpdateDailyQuestTimer();
			}
			else
			{
				if (m_buttonDailyQuest != null)
				{
					// Dropping the reference means GetDailyQuestButton returns null and
					// SetButtonsEnabled will not reactivate this button.
					m_buttonDailyQuest.gameObject.SetActive(false);
					m_buttonDailyQuest = null;
				}

				// Nulling the timer label makes SetDailyQuestVisible return early and
				// UpdateDailyQuestTimer do nothing for the rest of this menu's life.
				m_labelDailyQuestTimer = null;
			}
		}

		// Captured only once, so later Awake calls or moves of the row do not overwrite the home
		// position.
		if(!m_vBuildingOptionsStartPosition.HasValue)
		{
			m_vBuildingOptionsStartPosition = m_tBuildingOptions.localPosition;
		}

		// The returned offer button is used without a null check, so m_OfferMenuButton must be
		// assigned in the scene.
		GetOfferMenuButton().StartManagement();
	}

	protected override void Start()
	{
		base.Start();

		// The option buttons must be scanned before anything calls SetBuildingOptions or an
		// animated SetOptionsVisible. Those depend on m_dOptionButton and the sprite arrays filled
		// here.
		ScanOptionButton(m_tBuildingOptions);
		// Scanning has just hidden the individual buttons. This call also hides their parent row
		// without animation until a building is selected.
		SetOptionsVisible(false, false);
		UpdateClanButton();
		
		// Restores the badge set saved through DorvenexGameSaver, so the welcome badge count
		// survives restarts.
		SetWelcomeScreenBadge(DorvenexGameSaver.GetWelcomeScreenBadgeCount());

		if (m_buttonVip != null && m_buttonVip.spriteText != null)
		{
			if (m_buttonVip.spriteText is SpriteText)
			{
				SpriteText spriteText = m_buttonVip.spriteText;
				spriteText.SetSubColor(new RenrenorColor("#f5d8a0"));
			}
		}

		// Hides the daily box through Scheduler.Execute rather than immediately. UpdateDailyBox
		// later slides it back in when a reward is available.
		Scheduler.Execute(new CommonDefs.SimpleCommand(delegate {

			SetDailyCollected(true);
		}), null);

		UpdateTotalArmy();
		ShowWatIsAvailable();		
		
		// The redeem shortcut stays visible when server definitions are not loaded yet. It is
		// hidden only when they say the shortcut is disabled.
		if(m_pRedeemMenu != null)
		{
			bool vis = true;

			if (WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				if (WebServiceHandler.GetInstance().m_ServerDefs.IsRedeemShortcutEnabled())
				{
					vis = true;
				}
				else
				{
					vis = false;
				}
			}

			m_pRedeemMenu.SetActive(vis);
		}

		if (m_pVeteranMenu != null)
		{			
			bool vis = true;

			if (WebServiceHandler.ServerDefs.IsVeteranSystemEnabled())
			{
				vis = true;
			}
			else
			{
				vis = false;
			}

			m_pVeteranMenu.SetActive(vis);
		}

		// The button shows only for players whose segment carries the named tag.
		if (m_buttonElvotor != null)
		{
			if (PlayerSegmentSystem.HasTag("ElvotorUsers"))
			{
				m_buttonElvotor.gameObject.SetActive(true);
			}
			else
			{
				m_buttonElvotor.gameObject.SetActive(false);
			}
		}


	}


	/// <summary>
	/// Re-applies tutorial gating on every OnEnable. The shield dialog hides until
	/// TutorialBattleSave allows it, the welcome dialog hides until the tutorial battle is
	/// complete, and Attack is disabled until the daily quest and mission tutorials are done.
	/// </summary>
	public void ShowWatIsAvailable()
	{
		UpdateShieldIconAvailability();
		if (!TutorialBattleSave.IsCompleted() && GetDialogWelcome() != null)
		{
			GetDialogWelcome().SetActive(false);
		}

		// This method only ever disables the attack button. Re-enabling it is left to other code.
		UIButton attackButton = m_pDialogAttack.GetComponent<UIButton>();
		if (attackButton != null)
		{
			if (!TutorialBattleSave.IsDailyQuestCompleted() || !TutorialBattleSave.IsMissionsCompleted())
			{
				attackButton.SetControlEnabled(false);
			}
		}
	}

	public void UpdateShieldIconAvailability()
	{
		if (!TutorialBattleSave.CanShowShield())
		{
			GetDialogShield().SetActive(false);
		}
	}

	protected void OnEnable()
	{
		// Drops the handlers already registered for this menu before adding them again below, so
		// re-enabling the menu does not stack duplicate subscriptions.
		RenrenorTriggerManager.RemoveEvent(this);

		// All daily quest wiring is skipped when the feature is disabled, which matches Awake
		// removing the quest widgets.
		if (WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.IsDailyQuestEnabled())
		{
			CheckDailyQuestParticle();

			// When every quest is already done, the panel collapses without animation so it does
			// not animate shut each time the menu is enabled.
			if (SingletonClass<DailyQuestController>.GetInstance().IsCompletedAll())
			{
				SetDailyQuestVisible(bVisible: false, bAnimate: false);
			}

			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDailyQuestReceive, OnQuestChanged);
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnQuestCompleted, OnQuestChanged);
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDailyQuestClear, OnDailyQuestClear);
		}

		// When online rewards are enabled, the view's visibility follows the login daily reward
		// through UpdateOnlineRewardVisibility. When they are disabled, the view is simply hidden.
		if (WebServiceHandler.GetInstance().m_ServerDefs != null && m_pOnlineRewardDataView != null)
		{
			if (WebServiceHandler.GetInstance().m_ServerDefs.IsOnlineRewardEnabled())
			{
				RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardReceive, OnOnlineRewardChanged);
				RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnOnlineRewardCompleted, OnOnlineRewardChanged);
				RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnSleep, OnPopupOnSleep);

				// Pushes the controller's current data right away, so the view is correct before
				// the next trigger event arrives.
				if (SingletonComponent<OnlineRewardController>.GetInstance() != null)
				{
					SetOnlineRewardData(SingletonComponent<OnlineRewardController>.GetInstance().GetRewardData());
				}

				UpdateOnlineRewardVisibility();
			}
			else
			{
				m_pOnlineRewardDataView.gameObject.SetActive(false);
			}
		}

		// When the promotion center is disabled, the button is hidden. When it is enabled,
		// SetEventPromotionData is what shows it again.
		if (WebServiceHandler.GetInstance().m_ServerDefs != null && m_buttonPromotions != null)
		{
			if (WebServiceHandler.GetInstance().m_ServerDefs.IsPromotionCenterEnabled())
			{
				RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPromotionEventReceive, OnPromotionEventReceive);

				if (SingletonComponent<EventPromotionController>.GetInstance() != null)
				{
					SetEventPromotionData(SingletonComponent<EventPromotionController>.GetInstance().GetData());
				}
			}
			else
			{
				m_buttonPromotions.gameObject.SetActive(false);
			}
		}

		// If rewards are already waiting, the dot is added at once. Otherwise the menu waits for
		// the reward list event and decides there.
		if (m_buttonRewardCenter != null && SingletonClass<RewardCenterController>.GetInstance() != null)
		{
			if (SingletonClass<RewardCenterController>.GetInstance().HasReward())
			{
				AddNotification(m_buttonRewardCenter);
			}
			else
			{
				RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnRewardCenterListReceive, OnRewardCenterListReceive);
			}
		}

		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupFinish, OnHeroRestSpeedupFinish);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerLinkSend, OnVeteranPlayerLinkSend);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroCoffeeBought, OnHeroCoffeeBought);

		// Runs again on each enable, so tutorial progress made while the menu was hidden is
		// applied.
		ShowWatIsAvailable();
	}

	protected void Update()
	{
		// Speedup cost and boost time only change with time, so they are refreshed at the throttle
		// rate rather than every frame.
		if (m_pSpeedupTimer.MayEndFrame())
		{
			UpdateSpeedupButton();
			UpdateBoostInfoButton();
		}

		if (m_pShieldTimer.MayEndFrame())
		{
			UpdateShieldDuration();
			UpdateTotalArmy();
			UpdateVipInfo();
			UpdateDailyQuestTimer();
		}

		// m_pDailyRewardTimer is null when the welcome screen is disabled, and then the daily box
		// is never re-evaluated here.
		if (null != m_pDailyRewardTimer && m_pDailyRewardTimer.MayEndFrame())
		{
			UpdateDailyBox();
		}

		// Escape is polled every frame, independent of the throttled refreshes above.
		CheckPlayerInputQuitGame();
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		// Only does work while SetBuildingOptions has installed follow buttons, which happens only
		// when a new tower is being placed.
		if (m_vFollowButtons[0] != null || m_vFollowButtons[1] != null)
		{
			BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			if(pBuilding != null)
			{
				// The z value is taken from the UI panel manager plus 10 on first use and then
				// cached. Edit-mode calls skip this step.
				if(Application.isPlaying && !m_fTempZPosTemporaryIchijitekiTemporario.HasValue)
				{
					m_fTempZPosTemporaryIchijitekiTemporario = UIPanelManager.instance.transform.position.z + 10.0f;
				}

				// The building's world position is mapped into GUI space each frame, so the
				// buttons track camera moves and drags.
				Vector3 vScreenTarget = DorvenexUtility.GetSceneToGUIPos(pBuilding.GetTransform().position);

				Vector3 vPosition;

				UIButton pButtonAccept = m_vFollowButtons[0];
				if(pButtonAccept != null)
				{
					// Confirm sits 35 units left of the building and Cancel 35 units right. For a
					// building at GUI x = 200, the buttons land at x = 165 and x = 235.
					vPosition = vScreenTarget;
					vPosition.x -= 35.0f;
					vPosition.z = m_fTempZPosTemporaryIchijitekiTemporario.Value;
					pButtonAccept.GetTransform().position = vPosition;
					pButtonAccept.gameObject.SetActive(true);
				}

				UIButton pButtonCancel = m_vFollowButtons[1];
				if(pButtonCancel != null)
				{
					// A disabled Cancel button is hidden instead of placed, so only usable follow
					// buttons appear.
					if(pButtonCancel.controlState != UIButton.CONTROL_STATE.DISABLED)
					{
						vPosition = vScreenTarget;
						vPosition.x += 35.0f;
						vPosition.z = m_fTempZPosTemporaryIchijitekiTemporario.Value;
						pButtonCancel.GetTransform().position = vPosition;
						pButtonCancel.gameObject.SetActive(true);
					}
					else
					{
						pButtonCancel.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Unregisters every trigger handler before the references are cleared, so no event reaches
		// a destroyed menu.
		RenrenorTriggerManager.RemoveEvent(this);

		m_labelPlayerShield = null;
		m_labelPlayerWorkers = null;
		m_imgClanNotificationIcon = null;
		m_imgShopNotificationIcon = null;
		m_btnAchievement = null;
		m_btnAchievementNotice = null;
		m_FXAchieve = null;
		m_btnClan = null;
		m_btnClanWar = null;
		m_WarTimerObj = null;
		m_labelCurrentCash = null;
		m_vSelectionBackground = null;
		m_pSelectionContainer = null;
		m_labelSelectionName = null;
		m_pDialogReports = null;
		m_pDialogShield = null;
		m_pDialogLeaderBoard = null;
		m_pDialogQuests = null;
		m_pDialogClan = null;
		m_pDialogSettings = null;
		m_pDialogShopping = null;
		m_pDialogAttack = null;
		m_tBuildingOptions = null;
		m_pGameEventsButton = null;
		m_dOptionButton = null;
		m_pSpeedupButton = null;
		m_pBoostInfo = null;
		m_delOnWarTimerEnd = null;
		m_pSpeedupTimer = null;
		m_pShieldTimer = null;

	}

	protected void OnClickAchievement()
	{
		// Each popup-opening handler first checks MayOpenNewPopup, so a tap is ignored while a
		// non-tutorial popup is on screen.
		if (!MayOpenNewPopup())
		{
			return;
		}

		var pPopUpAchievement = UIPopupManager.GetPopup<AchievementsPopup>();
		if (pPopUpAchievement != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			// Opening achievements ends this tutorial step, if it is running.
			TutorialBaseManagement.Finish("Quest_Dialogue1AndWaitOpenQuest");

			pPopUpAchievement.Open();
		}

		FlurryEventClick("Achievement");
	}

	protected void OnClickShield()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		ShoppingPopup pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>();
		if (pShoppingPopup != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			pShoppingPopup.Open(SHOPPING_MISC.Shield);

			FlurryEventClick("Shield");
		}
	}

	protected void OnClickWorker()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		var pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>();
		if (pShoppingPopup != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			pShoppingPopup.Open(SHOPPING_MISC.Worker);

			FlurryEventClick("Worker");
		}
	}

	protected void OnClickThorium()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		var pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>();
		if (pShoppingPopup != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			pShoppingPopup.Open(RESOURCE_TYPE.Thorium);

			FlurryEventClick("+ Thorium");
		}
	}

	protected void OnClickNano()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		var pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>();
		if (pShoppingPopup != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			pShoppingPopup.Open(RESOURCE_TYPE.Nano);

			FlurryEventClick("+ Oil");
		}
	}

	protected void OnClickCash()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		var pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>();
		if (pShoppingPopup != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			pShoppingPopup.Open(RESOURCE_TYPE.Cash);

			FlurryEventClick("+ Crystal");

			// The cash shortcut is the only resource button that also reports a shop entry with
			// its source.
			EventsHelper.OnEnterShop("From Base Management");
		}
	}

	protected void OnClickClan()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		ClanInfoController.Instance.OpenClanMenuPopup(0);

		FlurryEventClick("Clan");
	}

	protected void OnClickLeaderBoard()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		// The leaderboard popup is used without a null check, unlike the shop-based handlers
		// above.
		LeaderboardPopup pPopup = UIPopupManager.GetPopup<LeaderboardPopup>();
		pPopup.Open();

		FlurryEventClick("Leaderboard");
	}

	protected void OnClickReport()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		var pPopup = UIPopupManager.GetPopup<SocialReportPopup>();
		if (pPopup != null)
		{
			// The social report popup opens on the tab last saved by DorvenexGameSaver.
			SocialReportPopup.TAB iTab = DorvenexGameSaver.GetSocialReportTab();
			pPopup.OpenFirst(iTab);
			pPopup.Open();

			FlurryEventClick("Report");
		}
	}

	protected void OnClickAttack()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		VelsaniaAudioList.GetInstance().Play("Click_Positive2");
		PrepareBattle();

		FlurryEventClick("Attack");
	}

	protected void OnClickShop()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		ShoppingPopup pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>();
		if (pShoppingPopup != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			// A queued shopping item wins over the default section. It is consumed here, so only
			// the next shop tap uses it.
			if (m_eShoppingItemToOpen != null)
			{
				pShoppingPopup.Open(m_eShoppingItemToOpen);
				m_eShoppingItemToOpen = null;

				// Finishes whichever of these build-guide tutorial steps is active. The queued
				// item is what those steps set up.
				TutorialBaseManagement.Finish("BuildNanoExtractor_Dialogue1", "BuildNanoWarehouse_Dialogue1", "BuildBotFactory_Dialogue1", "BuildHeroesHall_Dialogue1");
			}
			else
			{
				// Without a queued item the shop opens with no section selected.
				pShoppingPopup.Open();
				pShoppingPopup.SetSection(SHOPPING_SECTION.None);
			}

			FlurryEventClick("Shop");
		}
	}

	protected void OnClickSettings()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		var pPopUpSettings = UIPopupManager.GetPopup<GameSettingsPopup>();
		// The Settings button toggles the popup, so a second tap closes it.
		pPopUpSettings.SetOpen(!pPopUpSettings.IsOpen());

		FlurryEventClick("Settings");
	}

	/// <summary>
	/// Unlike the other handlers, this one skips MayOpenNewPopup and opens nothing. It only plays a
	/// sound, logs and reports the tap.
	/// </summary>
	protected void OnClickEvents()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		Debug.Log("[ManagementMenu] Events button clicked!");

		FlurryEventClick("Events");
	}

	protected void OnClickCancel()
	{
		// A tower still being placed is discarded at once. A placed building instead gets a
		// confirmation popup that explains the refund.
		if (ManagementInputReceiver.GetInstance().IsNewTower())
		{
			ManagementInputReceiver.GetInstance().CancelSelection();
			VelsaniaAudioList.GetInstance().Play("Click_Negative");
		}
		else
		{
			// Selection can be lost while popup is showing, check it first
			BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			if (pBuilding != null)
			{
				GenericPopup pPopup = GenericPopup.Spawn();
				if (pPopup != null)
				{
					VelsaniaAudioList.GetInstance().Play("Click_Positive");

					string sTitle = string.Empty;
					string sText = string.Empty;
					int iBuildingLevel;
					string sBuildingName;

					// Trash is named from its level through GetTrashName. Other buildings use
					// their localized type name.
					if (pBuilding.IsTrash())
					{
						sTitle = Lokaki.GetText("ingui_1641");
						sText = Lokaki.GetText("ingui_1642");

						iBuildingLevel = pBuilding.GetLevel();
						sBuildingName = DorvenexUtility.GetTrashName(iBuildingLevel);
					}
					else
					{
						sBuildingName = pBuilding.GetBuildingType().GetEnumLokakiText();

						// On a first upgrade (initial construction) the text names the current
						// level. On later upgrades it names the level being built, so a level 3
						// building upgrading shows level 4.
						if (pBuilding.IsFirstUpgrade())
						{
							sTitle = Lokaki.GetText("ingui_479");
							sText = Lokaki.GetText("ingui_474");

							iBuildingLevel = pBuilding.GetLevel();
						}
						else
						{
							sTitle = Lokaki.GetText("ingui_480");
							sText = Lokaki.GetText("ingui_475");

							iBuildingLevel = pBuilding.GetLevel() + 1;
						}
					}

					// The server refund factor sets both the refunded amount and the percentage
					// shown. A factor of 0.5 prints as "50%" through the "0.%" format.
					float fReturn = WebServiceHandler.GetInstance().m_ServerDefs.GetCancelBuildingReturn();
					int iPrice = DorvenexUtility.ApplyPriceDiscount(pBuilding.GetSpentAmount(), fReturn);
					RESOURCE_TYPE eResourceType = pBuilding.GetSpentResource();
					Color cResourceColor = DorvenexUtility.GetResourceColor(eResourceType);
					// Each placeholder is wrapped in a colour tag and the "[#]" reset, so only the
					// inserted value is tinted.
					sText = sText.Replace("<BuildingName>", Defs.GUI_LIGHT_YELLOW_COLOR + sBuildingName + "[#]").Replace("<BuildingLevel>", Defs.GUI_LIGHT_YELLOW_COLOR + DorvenexUtility.ToLevelFormat(iBuildingLevel) + "[#]").Replace("<ResourceName>", cResourceColor + DorvenexUtility.ResourceTypeToString(eResourceType) + "[#]").Replace("<ResourceAmount>", cResourceColor + iPrice.ThousandFormat() + "[#]").Replace("<ReturnPercentage>", fReturn.ToString("0.%"));
					// CancelBuilding runs only if the player picks Yes. Tapping Cancel just closes
					// the popup.
					pPopup.ShowYesCancel(sTitle, sText, ManagementInputReceiver.GetInstance().CancelBuilding);
				}
				else
				{
					Debug.LogError("Generic Popup not found!");
				}
			}
		}

		FlurryEventClick("Cancel");
	}

	protected void OnClickConfirm()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
		if (pBuilding == null)
		{
			return;
		}

		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		BaseQuickPurchasePopup pPopup = null;

		bool bShowUpgradePurchasePopup = true;

		// Traps never go through the upgrade purchase popup. They always take the resource check
		// path below.
		if (pBuilding is BaseTrap)
		{
			bShowUpgradePurchasePopup = false;
		}

		bool bHadEnoughWorker = false;
		int iBusyWorker = BuildingsInfoManager.GetInstance().GetBusyWorkersAmount();
		int iAvailableWorker = Player.GetInstance().GetData().GetWorkerAmount();

		// The upgrade purchase popup opens only when busy workers are at or above the player's
		// worker amount. For example, 2 busy of 2 opens it, while 1 busy of 2 goes to the resource
		// check.
		if (iBusyWorker >= iAvailableWorker)
		{
			bHadEnoughWorker = true;
		}
		else
		{
			bHadEnoughWorker = false;
		}

		if (bShowUpgradePurchasePopup && bHadEnoughWorker)
		{
			UpgradePurchasePopup pUpgradePurchasePopup = UIPopupManager.OpenPopup<UpgradePurchasePopup>();
			if (pUpgradePurchasePopup != null)
			{
				pPopup = pUpgradePurchasePopup;
				pUpgradePurchasePopup.SetDefaultTarget();
			}
		}
		else
		{
			// The shop discount factor for this building type at index 0 is applied when checking
			// whether the player can afford construction.
			float fDiscountFactor = DorvenexUtility.GetShoppingInfoFinalPriceFactor(GameDataReader.GetShoppingInfo(pBuilding.GetBuildingType(), 0));
			RESOURCE_TYPE eResourceType;
			int iAmount;
			// When the player can afford it, the building is confirmed at once. Otherwise
			// PlayerMayPurchase reports which resource is missing and how much, and the resource
			// purchase popup asks for that.
			if (DorvenexUtility.PlayerMayPurchase(pBuilding.GetUnitData(), out eResourceType, out iAmount, fDiscountFactor))
			{
				ManagementInputReceiver.GetInstance().ConfirmBuilding();
			}
			else
			{
				ResourcePurchasePopup pResourcePurchasePopup = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
				if (pResourcePurchasePopup != null)
				{
					pPopup = pResourcePurchasePopup;
					pResourcePurchasePopup.SetNeededResource(eResourceType, iAmount);
					pResourcePurchasePopup.SetPurpose("Construction");
				}
			}
		}

		if (pPopup != null)
		{
			// After a successful purchase, OnClickConfirm runs again, so the confirm is retried
			// with the new resources or workers.
			pPopup.SetOnSuccessPurchase(OnClickConfirm);
		}

		FlurryEventClick("Confirm");
	}

	protected void OnClickCreateNanoBot()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		// The same option button serves both factory types. The selected building decides which
		// popup is toggled.
		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding<DefensorFactory>())
		{
			var pPopup = UIPopupManager.GetPopup<DefendersFactoryPopup>();
			if (pPopup != null)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				pPopup.SetOpen(!pPopup.IsOpen());
			}
		}
		else if (ManagementInputReceiver.GetInstance().HasSelectedBuilding<NanoBotsFactory>())
		{
			
			var pPopup = UIPopupManager.GetPopup<TrainArmyPopup>();
			if (pPopup != null)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				TutorialBaseManagement.Finish("TapBotFactory_WaitTapMenu");
				pPopup.SetOpen(!pPopup.IsOpen());
			}

			// Only the bot factory path reports an analytics tap.
			FlurryEventClick("Create Bots");
		}
	}

	protected void OnClickHeroHall()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		var pPopup = UIPopupManager.GetPopup<HeroesHallPopup>();
		// The popup is toggled only while a HeroesHall is the selected building. The tap is
		// reported either way.
		if (pPopup != null && ManagementInputReceiver.GetInstance().HasSelectedBuilding<HeroesHall>())
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			pPopup.SetOpen(!pPopup.IsOpen());
		}

		FlurryEventClick("Heroes Hall");

	}

	protected void OnClickImproveNanoBot()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		var pPopup = UIPopupManager.GetPopup<ResearchCenterPopup>();
		if (pPopup != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			pPopup.SetOpen(!pPopup.IsOpen());
		}

		FlurryEventClick("Research Center");
	}

	protected void OnClickInfo()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}
		BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
		if (pBuilding != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			var pInfoPopup = UIPopupManager.GetPopup<BuildingInfoPopup>();
			if (pInfoPopup != null)
			{
				pInfoPopup.SetOpen(!pInfoPopup.IsOpen());
			}
		}

		FlurryEventClick("Info");
	}

	/// <summary>
	/// Speedup handlers skip MayOpenNewPopup. ManagementInputReceiver does the speedup work.
	/// </summary>
	protected void OnClickSpeedup()
	{
		ManagementInputReceiver.GetInstance().SpeedUpBuilding();
		VelsaniaAudioList.GetInstance().Play("Click_Positive2");

		FlurryEventClick("Speedup");
	}
	protected void OnClickSpeedupWithAds()
	{
		ManagementInputReceiver.GetInstance().SpeedUpBuildingWithAds();
		VelsaniaAudioList.GetInstance().Play("Click_Positive2");
	}

	protected void OnClickUpgrade()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding())
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive2");

			bool bShowUpgradePopUp = true;
			BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			// A research building that is busy researching gets a research purchase popup in place
			// of the upgrade popup.
			if (pBuilding is ResearchBase)
			{
				ResearchBase pResearchBase = (ResearchBase)pBuilding;
				if (pResearchBase.IsResearching())
				{
					bShowUpgradePopUp = false;

					ResearchPurchasePoup pResearchPurchasePopup = UIPopupManager.GetPopup<ResearchPurchasePoup>(false);
					if (pResearchPurchasePopup != null)
					{
						pResearchPurchasePopup.Open();
						pResearchPurchasePopup.SetBuildingTarget(pResearchBase);
						// After a successful research purchase, OnClickUpgrade runs again, this
						// time reaching the upgrade popup.
						pResearchPurchasePopup.SetOnSuccessPurchase(OnClickUpgrade);
					}
				}
			}

			if (bShowUpgradePopUp)
			{
				// The upgrade popup is used without a null check.
				var pPopup = UIPopupManager.GetPopup<BuildUpgradePopup>();
				pPopup.Open();
			}
		}

		FlurryEventClick("Upgrade");
	}

	protected void OnClickRotate()
	{
		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding())
		{
			ManagementInputReceiver.GetInstance().RotateSelection();

			VelsaniaAudioList.GetInstance().Play("StructureSelect");
		}

		FlurryEventClick("Rotate");
	}

	protected void OnClickBonusSelect()
	{
		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding())
		{
			VelsaniaAudioList.GetInstance().Play("StructureSelect");

			ManagementInputReceiver.GetInstance().BonusSelect();
		}

		FlurryEventClick("Bonus Select");
	}

	/// <summary>
	/// A public entry point that upgrades the current selection without any popup.
	/// </summary>
	public void UpgradeBuilding()
	{
		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding())
		{
			ManagementInputReceiver.GetInstance().UpgradeBuilding();
		}

		FlurryEventClick("Upgrade Building");
	}

	protected void OnClickBoost()
	{
		// The tap is reported before the selection check, so it is counted even when no collector
		// is selected.
		FlurryEventClick("Boost");

		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding<ResourceColletor>())
		{
			ResourceColletor pResourceCollector = (ResourceColletor)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			AskBoostResourceCollector(pResourceCollector);

			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}
	protected void OnClickBoostWithAds()
	{
		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding<ResourceColletor>())
		{
			ResourceColletor pResourceCollector = (ResourceColletor)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			// The paid and ad paths share AskBoostResourceCollector. bUseAds picks the server
			// factor, duration and confirm handler.
			AskBoostResourceCollector(pResourceCollector, true);


			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}


	protected void OnClickBoostInfo()
	{
	}

	protected void OnClickCollect()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		FlurryEventClick("Collect");

		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding<ResourceColletor>())
		{
			ResourceColletor pResourceCollector = (ResourceColletor)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			// When the collector has a balloon view, collecting goes through it. Otherwise the
			// resource is collected directly.
			if (pResourceCollector.GetBalloonView() != null)
			{
				pResourceCollector.GetBalloonView().DoCollect();
			}
			else
			{
				pResourceCollector.CollectResource();
			}
		}
	}

	protected void OnClickChangeSkin()
	{
		if (!MayOpenNewPopup())
		{
			return;
		}

		FlurryEventClick("ChangeSkin");
		HeroesSkinPopup pPopup = UIPopupManager.GetPopup<HeroesSkinPopup>(false);
		// Opens only when the skin popup is not already open, so repeat taps do not reopen it.
		if (pPopup != null && !pPopup.IsOpen())
		{
			TutorialMisc.Finish("HeroDefender_WaitOpenHeroesLockerRoom");
			pPopup.Open();
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}

	protected void OnClickWelcome()
	{
		WelcomeScreenPopup pWelcomeScreen = UIPopupManager.GetPopup<WelcomeScreenPopup>();
		if (pWelcomeScreen != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			pWelcomeScreen.Open();
		}
	}

	protected void OnClickSkip()
	{
		// Does nothing unless the battle tutorial is running. Skipping tags the user on the server
		// before calling Skip.
		if (TutorialBattle.IsRunning())
		{
			FlurryEventClick("Skip");
			WebServiceHandler.GetInstance().ProcessSetUserTag("TutorialPart2Skipped");
			TutorialBattle.GetInstance().Skip();
			SetSkipTutorialVisibility(false);
		}
	}

	protected void OnClickDailyReward()
	{
		// Ignores taps while a daily bonus request is in flight, so one tap sends one request.
		if (m_bDailyRequesting)
		{
			return;
		}
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		RequestDailyReward();
	}

	protected void OnClickVip()
	{
		// The VIP button is also blocked while a daily bonus request is pending.
		if (m_bDailyRequesting)
		{
			return;
		}

		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		UIPopupManager.OpenPopup<VipPopup>();
	}

	protected void OnClickDailyQuest()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		UIPopupManager.OpenPopup<DailyQuestPopup>();
	}

	protected void OnClickRemoveTrash()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		TryRemoveTrash();
	}

	protected void OnClickOnlineReward()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		UIPopupManager.OpenPopup<OnlineRewardPopup>();
	}

	protected void OnClickPromotion()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		UIPopupManager.OpenPopup<EventPromotionPopup>();
	}

	/// <summary>
	/// Tapping the foldout only resizes its background to fit the items now shown.
	/// </summary>
	protected void OnClickOtherMenu()
	{
		UpdateOtherMenu();
	}

	protected void OnClickRedeem()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		UIPopupManager.OpenPopup<RedeemPopup>();
	}

	protected void OnClickVeteran()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		UIPopupManager.OpenPopup<VeteranPopup>();
	}

	protected void OnClickElvotor()
	{
		DorvenexUtility.ShowElvotorStore();
	}

	protected void OnClickRewardCenter()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		UIPopupManager.OpenPopup<RewardCenterPopup>();
	}

	protected void OnClickRepair()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		TryRepairTrap();
	}

	protected void OnClickRepairAll()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup != null)
		{
			BaseBuilding[] vObject = GameWorld.GetUnitsManager().GetBuildingsArray();
			RESOURCE_TYPE eResource;
			int iTotalPrice;
			// CalcTrapRepairAll returns the traps that can be repaired, plus the resource and
			// total price that fill the confirmation text.
			BaseBuilding[] vTrapPurchasable = DorvenexUtility.CalcTrapRepairAll(vObject, out eResource, out iTotalPrice);
			Color cResourceColor = DorvenexUtility.GetResourceColor(eResource);

			string sText = Lokaki.GetText("ingui_1852").Replace("<Amount>", Defs.GUI_LIGHT_YELLOW_COLOR + vTrapPurchasable.Length.ThousandFormat() + "[#]")
						.Replace("<ResourceName>", cResourceColor + eResource.GetEnumLokakiText() + "[#]")
						.Replace("<Price>", cResourceColor + iTotalPrice.ThousandFormat() + "[#]");

			// TryRepairTrapAll runs only on confirm, and it recomputes the trap list at that
			// moment.
			pPopup.ShowConfirm(sText, TryRepairTrapAll);
		}
	}

	/// <summary>
	/// A popup may open when no popup is current, or when the current one is only a tutorial popup
	/// or hint. Any other popup blocks it.
	/// </summary>
	protected bool MayOpenNewPopup()
	{
		UIPopup pUIPopup = UIPopupManager.GetInstance().GetCurrentPopup();
		if (pUIPopup == null || pUIPopup is TutorialPopup || pUIPopup is TutorialHintPopup)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A positive tick count is formatted as a remaining time. Zero or negative shows the no-shield
	/// text.
	/// </summary>
	public void SetPlayerShield(long iTicks)
	{
		if (m_labelPlayerShield != null)
		{
			if (iTicks > 0)
				m_labelPlayerShield.Text = DorvenexUtility.ToDateFormat(iTicks, 2, false);
			else
				m_labelPlayerShield.Text = Lokaki.GetText("ingui_386");
		}
	}

	/// <summary>
	/// Nothing is cached when the label is missing, so SetBusyWorkerAmount and
	/// SetMaximumWorkerAmount then combine with the old values.
	/// </summary>
	public void SetWorkerAmount(int iBusyAmount, int iMaxAmount)
	{
		if (m_labelPlayerWorkers != null)
		{
			m_iBusyWorkerAmount = iBusyAmount;
			m_iMaximumWorkerAmount = iMaxAmount;
			// Shown as "busy/max", for example "2/5".
			m_labelPlayerWorkers.Text = string.Format("{0}/{1}", iBusyAmount.ToString(), iMaxAmount.ToString());
		}
	}

	/// <summary>
	/// Keeps the cached maximum. A later call to SetMaximumWorkerAmount keeps this busy count in
	/// turn.
	/// </summary>
	public void SetBusyWorkerAmount(int iAmount)
	{
		SetWorkerAmount(iAmount, m_iMaximumWorkerAmount);
	}

	public void SetMaximumWorkerAmount(int iAmount)
	{
		SetWorkerAmount(m_iBusyWorkerAmount, iAmount);
	}

	public void SetCurrentCash(int iAmount)
	{
		if (m_labelCurrentCash != null)
		{
			m_labelCurrentCash.Text = iAmount.ThousandFormat();
		}
	}

	/// <summary>
	/// A null PlayerInfo is ignored entirely, including the base class update.
	/// </summary>
	public override void SetPlayerInfo(PlayerInfo pPlayerInfo)
	{
		if (pPlayerInfo == null)
		{
			return;
		}

		base.SetPlayerInfo(pPlayerInfo);

		SetPlayerShield(pPlayerInfo.GetShieldDuration());
		// Only the maximum worker count comes from PlayerInfo. The busy count comes from the
		// OnChangeBusyWorker callback.
		SetMaximumWorkerAmount(pPlayerInfo.GetWorkerAmount());
		SetCurrentCash(pPlayerInfo.GetCash());
	}

	public void SetShoppingItemToOpen(System.Enum eShoppingItemToOpen)
	{
		m_eShoppingItemToOpen = eShoppingItemToOpen;
	}

	public GameObject GetDialogReports()
	{
		return m_pDialogReports;
	}

	public GameObject GetDialogShield()
	{
		return m_pDialogShield;
	}

	public GameObject GetDialogLeaderBoard()
	{
		return m_pDialogLeaderBoard;
	}

	public GameObject GetDialogQuests()
	{
		return m_pDialogQuests;
	}

	public GameObject GetDialogClan()
	{
		return m_pDialogClan;
	}

	public GameObject GetDialogWelcome()
	{
		return m_pDialogWelcome;
	}

	public GameObject GetDialogSettings()
	{
		return m_pDialogSettings;
	}

	public GameObject GetDialogShopping()
	{
		return m_pDialogShopping;
	}

	public GameObject GetDialogAttack()
	{
		return m_pDialogAttack;
	}

	/// <summary>
	/// Returns null when no events button is assigned, unlike the plain dialog getters above.
	/// </summary>
	public GameObject GetDialogGameEvents()
	{
		if (m_pGameEventsButton != null)
		{
			return m_pGameEventsButton.gameObject;
		}

		return null;
	}

	public GameObject GetDialogPromotionEvents()
	{
		if (m_pPromotionEventsButton != null)
		{
			return m_pPromotionEventsButton.gameObject;
		}

		return null;
	}

	public OfferMenuButton GetOfferMenuButton()
	{
		return m_OfferMenuButton;
	}

	public UIButton GetDailyQuestButton()
	{
		return m_buttonDailyQuest;
	}

	/// <summary>
	/// Realigns at once and again after 0.5 seconds, so late size changes in the event buttons are
	/// also picked up.
	/// </summary>
	public void UpdateAlignEvents()
	{
		float fDelay = 0.5f;
		if (m_pAlignEvents != null)
		{
			m_pAlignEvents.UpdatePosition();
			m_pAlignEvents.UpdatePosition(fDelay);
		}
	}

	#region Events
	/// <summary>
	/// SetIgnoreResourceCallback lets a caller freeze the thorium and nano labels while values
	/// change, for example during an animated count.
	/// </summary>
	public void SetIgnoreResourceCallback(bool bIgnoreResouceCallback)
	{
		m_bIgnoreResouceCallback = bIgnoreResouceCallback;
	}

	/// <summary>
	/// iOldValue is unused. The label jumps to the new value.
	/// </summary>
	public void OnChangeThorium(int iOldValue, int iNewValue)
	{
		if (m_bIgnoreResouceCallback)
		{
			return;
		}

		SetCurrentThorium(iNewValue, true);
	}

	public void OnChangeNano(int iOldValue, int iNewValue)
	{
		if (m_bIgnoreResouceCallback)
		{
			return;
		}

		SetCurrentNano(iNewValue, true);
	}

	public void OnChangeCash(int iOldValue, int iNewValue)
	{
		SetCurrentCash(iNewValue);
	}

	public void OnChangeMaxThorium(int iOldValue, int iNewValue)
	{
		SetMaxThorium(iNewValue);
	}

	public void OnChangeMaxNano(int iOldValue, int iNewValue)
	{
		SetMaxNano(iNewValue);
	}

	public void OnChangeMaxWorkerAmount(int iOldValue, int iNewValue)
	{
		SetMaximumWorkerAmount(iNewValue);
	}

	public void OnChangeBusyWorker(int iOldValue, int iNewValue)
	{
		SetBusyWorkerAmount(iNewValue);
	}
	#endregion Events


	/// <summary>
	/// The battle setup popup opens on its hero section, and the attack tutorial step is finished.
	/// </summary>
	protected void PrepareBattle()
	{
		FindMatchPopup pBattleHud = UIPopupManager.OpenPopup<FindMatchPopup>();
		if (pBattleHud != null)
		{
			TutorialBaseManagement.Finish("PrepareBattle_WaitClickAttack");
			pBattleHud.SetSection(FindMatchPopup.MENU_SECTION.Hero);
		}
	}

	public void SetBuildingOptions(BaseBuilding[] vBuilding, bool bMaintainOptions)
	{
		// An empty selection, a null first entry or a daily quest building hides the options row
		// with an animation and adds no buttons.
		if (vBuilding == null || vBuilding.Length == 0 || vBuilding[0] == null || vBuilding[0] is DailyQuestBuilding)
		{
			SetOptionsVisible(false, true);
			return;
		}

		BaseBuilding pBuilding = vBuilding[0];
		SetOptionsVisible(true, true);

		List<BUILDING_OPTION> lOptions = new List<BUILDING_OPTION>();
		// With several buildings selected, BonusSelect is dropped and Rotate replaces Info. Only
		// the first building decides type-specific options.
		bool bOneBuildingSelected = (vBuilding.Length == 1);

		// A tower still being placed gets only Confirm and Cancel. These also become the follow
		// buttons at the end of this method.
		if (ManagementInputReceiver.GetInstance().IsNewTower())
		{
			lOptions.Add(BUILDING_OPTION.Confirm);
			lOptions.Add(BUILDING_OPTION.Cancel);
		}
		else if (pBuilding.IsTrash())
		{
			// Trash being removed can only be cancelled. Idle trash can only be removed.
			if (pBuilding.IsUpgrading())
			{
				lOptions.Add(BUILDING_OPTION.Cancel);
			}
			else
			{
				lOptions.Add(BUILDING_OPTION.RemoveTrash);
			}
		}
		else
		{
			// Type-specific options come first, so they sit leftmost in the centred row.
			switch (pBuilding.GetBuildingType())
			{
				case BUILDING_TYPE.ResearchCenter:
					{
						if (!pBuilding.IsUpgrading())
						{
							lOptions.Add(BUILDING_OPTION.ImproveNanoBot);
						}
						break;
					}

				case BUILDING_TYPE.HeroesHall:
					{
						// The hall button is hidden while the hall repairs and during the tutorial
						// step that opens the locker room.
						if (!pBuilding.IsRepairing() && !Tutorial.IsRunning("HeroDefender_WaitOpenHeroesLockerRoom"))
						{
							lOptions.Add(BUILDING_OPTION.HeroHall);
						}

						// Skins need a built hall (level 1 or above) and the finished battle
						// tutorial.
						if(pBuilding.GetLevel() >= 1 && TutorialBattleSave.IsCompleted())
						{
							lOptions.Add(BUILDING_OPTION.ChangeSkin);
						}

						break;
					}

				case BUILDING_TYPE.NanoBotsFactory:
				case BUILDING_TYPE.DefensorFactory:
					{
						// Factories cannot train while upgrading or repairing.
						if (!pBuilding.IsUpgrading() && !pBuilding.IsRepairing())
						{
							lOptions.Add(BUILDING_OPTION.CreateNanoBot);
						}
						break;
					}

				case BUILDING_TYPE.ExtractorThorium:
				case BUILDING_TYPE.ExtractorNano:
					{
						// No boost or collect options appear while any tutorial runs.
						if (!Tutorial.IsRunning() && pBuilding is ResourceColletor)
						{
							ResourceColletor pResourceCollector = (ResourceColletor)pBuilding;
							// An active boost shows only its remaining time. Boosting again is
							// offered only when no boost is active and the collector is not
							// upgrading.
							if (pResourceCollector.HasBoost())
							{
								lOptions.Add(BUILDING_OPTION.BoostInfo);
							}
							else
							{
								if (!pBuilding.IsUpgrading())
								{
									lOptions.Add(BUILDING_OPTION.BoostUp);

									string sEventName = "Boost";
									var tags = Player.GetInstance().GetData().GetTags();
									// The ad variant is added only when the ad system allows the
									// "Boost" event for the player's tags. The ad is then
									// preloaded.
									if (AdSystemHelper.CanShowEvent(sEventName, tags))
									{
										lOptions.Add(BUILDING_OPTION.BoostUpWithAds);
										RenrenorDirect.Ads.PreloadAd(sEventName);
									}
								}
							}

							// Nano is checked before thorium, so at most one collect option is
							// added.
							if (pResourceCollector.MayCollect())
							{
								if (pResourceCollector.HasNano())
								{
									lOptions.Add(BUILDING_OPTION.CollectNano);
								}
								else if (pResourceCollector.HasThorium())
								{
									lOptions.Add(BUILDING_OPTION.CollectThorium);
								}
							}
						}

						break;
					}
			}

			// The upgrade check covers the whole selection, not just the first building.
			bool mayUpgradeBuildings = DorvenexUtility.MayUpgradeBuildings(vBuilding);
			if (mayUpgradeBuildings)
			{
				lOptions.Add(BUILDING_OPTION.Upgrade);
			}

			if (pBuilding.GetBuildingType() == BUILDING_TYPE.Barrier && bOneBuildingSelected)
			{
				lOptions.Add(BUILDING_OPTION.BonusSelect);
			}

			// Speedup and Cancel appear for any upgrade in progress, so Cancel ends up rightmost.
			if (pBuilding.IsUpgrading())
			{
				lOptions.Add(BUILDING_OPTION.Speedup);

				string sEventName = "SpeedupBuild";
				var tags = Player.GetInstance().GetData().GetTags();
				// The ad speedup needs both the remaining-time threshold in ShowSpeedUpWithAds and
				// the ad system's approval for "SpeedupBuild".
				if (ShowSpeedUpWithAds() && AdSystemHelper.CanShowEvent(sEventName, tags))
				{
					lOptions.Add(BUILDING_OPTION.SpeedupWithAds);
					RenrenorDirect.Ads.PreloadAd(sEventName);
				}

				lOptions.Add(BUILDING_OPTION.Cancel);
			}

			if (pBuilding.IsTrap())
			{
				BaseBuilding[] vTrap = DorvenexUtility.GetTrapRepairAll(GameWorld.GetUnitsManager().GetBuildingsArray());
				// The Repair All count leaves out the selected trap when that trap is itself
				// destroyed, since Repair already covers it. With 1 broken trap selected, the
				// count drops to 0 and Repair All is skipped. With 3, it drops to 2 and Repair All
				// shows.
				int iTrapAmountToRepair = vTrap.Length;
				if (pBuilding.GetBuildingState() == BuildingState.DESTROYED)
				{
					lOptions.Add(BUILDING_OPTION.Repair);
					iTrapAmountToRepair--;
				}
				if (iTrapAmountToRepair > 0)
				{
					lOptions.Add(BUILDING_OPTION.RepairAll);
				}
			}

			if (bOneBuildingSelected)
			{
				lOptions.Add(BUILDING_OPTION.Info);
			}
			else
			{
				lOptions.Add(BUILDING_OPTION.Rotate);
			}
		}

		// If nothing was chosen, the buttons from the previous selection stay as they were.
		if (lOptions.Count > 0)
		{
			BUILDING_OPTION[] vOptions = lOptions.ToArray();
			// With bMaintainOptions, buttons no longer wanted animate out. Without it, every
			// button hides at once before the new set appears.
			if (bMaintainOptions)
			{
				MaintainOptions(vOptions);
			}
			else
			{
				HideAllOptions();
			}
			SetOptionButtonVisible(true, vOptions);

			// The label refreshes run after the buttons are activated, because each one skips
			// buttons that are inactive.
			UpdateSpeedupButton();
			UpdateBoostUpButton();
			UpdateBoostInfoButton();
		}

		// Runs after the buttons are shown, because it uses GetOptionButton, which returns null
		// for inactive or blocked buttons.
		SetSelectedBuildingName(vBuilding);

		if (ManagementInputReceiver.GetInstance().IsNewTower())
		{
			// The follow buttons start hidden. LateUpdate positions them and shows them on the
			// next frame.
			m_vFollowButtons[0] = GetOptionButton(BUILDING_OPTION.Confirm);
			m_vFollowButtons[1] = GetOptionButton(BUILDING_OPTION.Cancel);

			if (m_vFollowButtons[0] != null)
				m_vFollowButtons[0].gameObject.SetActive(false);
			if (m_vFollowButtons[1] != null)
				m_vFollowButtons[1].gameObject.SetActive(false);
		}
		else
		{
			m_vFollowButtons[0] = null;
			m_vFollowButtons[1] = null;
		}
	}

	public void OnBuildingSelectChange(params BaseBuilding[] vBuilding)
	{
		SetBuildingOptions(vBuilding, false);
	}

	public void UpdateBuildingMenu(bool bMaintainOptions = false)
	{
		SetBuildingOptions(ManagementInputReceiver.GetInstance().GetSelectedBuildingAll(), bMaintainOptions);
	}

	public void OnBuildingMoveValidate(bool bMayPlace)
	{
		BUILDING_OPTION[] vOptionButton =
		{
			BUILDING_OPTION.Confirm,
		};

		UIButton pButton;
		// bMayPlace true sets Confirm to DISABLED, and false sets it to NORMAL. Only an active,
		// unblocked Confirm button is changed.
		UIButton.CONTROL_STATE eState = (bMayPlace) ? UIButton.CONTROL_STATE.DISABLED : UIButton.CONTROL_STATE.NORMAL;

		for (int i = 0; i < vOptionButton.Length; i++)
		{
			pButton = GetOptionButton(vOptionButton[i]);
			if (pButton != null)
			{
				pButton.SetControlState(eState);
			}
		}
	}

	protected void UpdateSpeedupButton()
	{
		// Skipped unless the Speedup button is showing. Update calls this often, so the guard
		// keeps it cheap.
		if (m_pSpeedupButton == null || !m_pSpeedupButton.gameObject.activeSelf)
		{
			return;
		}

		BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
		if (pBuilding == null)
		{
			return;
		}

		// Remaining upgrade ticks are turned into seconds, and the server converts those seconds
		// into the cash cost shown on the button.
		float fDuration = DorvenexUtility.TicksToSeconds(pBuilding.GetUpgradeRemainingTicks());
		int iCost = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(fDuration);
		m_pSpeedupButton.Text = iCost.ThousandFormat();
	}

	protected void UpdateBoostInfoButton()
	{
		if (m_pBoostInfo == null || !m_pBoostInfo.gameObject.activeSelf)
		{
			return;
		}

		if (ManagementInputReceiver.GetInstance().HasSelectedBuilding<ResourceColletor>())
		{
			ResourceColletor pResourceCollector = (ResourceColletor)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			if (pResourceCollector.HasBoost())
			{
				long lBoostRemaining = pResourceCollector.GetBoostRemainingTime();
				m_pBoostInfo.Text = DorvenexUtility.ToDateFormat(lBoostRemaining, false, 1);
			}
		}
	}

	/// <summary>
	/// An upgrade whose full duration exceeds the server's maximum build time may be skipped by ad
	/// once the remaining seconds reach GetBuildWatchAdsMaxTime. A shorter upgrade uses
	/// GetBuildWatchAdsMinTime instead. With no selection, the answer is false.
	/// </summary>
	bool ShowSpeedUpWithAds()
	{
		var selectedBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
		if (selectedBuilding != null)
		{
			var secondsRemaining = DorvenexUtility.TicksToSeconds(selectedBuilding.GetUpgradeRemainingTicks());
			var secondsAll = DorvenexUtility.TicksToSeconds(selectedBuilding.GetUpgradeDuration());

			if (secondsAll > WebServiceHandler.GetInstance().m_ServerDefs.GetBuildMaxTime())
			{
				return (secondsRemaining <= WebServiceHandler.GetInstance().m_ServerDefs.GetBuildWatchAdsMaxTime());
			}
			else
			{
				return (secondsRemaining <= WebServiceHandler.GetInstance().m_ServerDefs.GetBuildWatchAdsMinTime());
			}
		}

		return false;

	}

	protected void UpdateBoostUpButton()
	{
		UIButton pButton;
		// The boost price is the building's cash price, shown on the BoostUp button.
		if (m_dOptionButton.TryGetValue(BUILDING_OPTION.BoostUp, out pButton))
		{
			if (pButton != null)
			{
				BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
				if (pBuilding != null)
				{
					int iCost = pBuilding.GetUnitData().GetPriceCash();
					pButton.Text = iCost.ThousandFormat();
				}
			}
		}

		if (m_labelBoostTitle != null)
		{
			// When server definitions are missing, both titles fall back to a factor of 2 and the
			// duration label shows 0.
			float fDuration = 2.0f;
			if (WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				fDuration = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterFactor();
			}
			m_labelBoostTitle.Text = Lokaki.GetText("ingui_1217")
				.Replace("<Amount>", fDuration.toStringF());
		}

		if (m_labelBoostWithAdsTitle != null)
		{
			float fDuration = 2.0f;
			if (WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				fDuration = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterWithAdsFactor();
			}
			m_labelBoostWithAdsTitle.Text = Lokaki.GetText("ingui_1217")
				.Replace("<Amount>", fDuration.toStringF());
		}

		if (m_labelBoostDuration != null)
		{
			long lDuration = 0;
			if (WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				lDuration = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterDuration();
			}
			m_labelBoostDuration.Text = DorvenexUtility.ToDateFormat(lDuration, false, 1);
		}
	}

	public void UpdateShieldDuration()
	{
		if (m_labelPlayerShield == null)
		{
			return;
		}
		PlayerInfo pPlayerInfo = Player.GetInstance().GetData();
		SetPlayerShield(pPlayerInfo.GetShieldRemainingTime());
	}

	public void UpdateTotalArmy()
	{
		ArmyData pArmyData =  SceneBuildingInfo.GetArmyData();

		if (pArmyData != null)
		{
			int iCapacity = BuildingsInfoManager.GetInstance().GetMaxBotsCapacity();
			int iTotal = pArmyData.GetTotalSpace();
			// Float division, so 150 of 200 gives 0.75. A zero capacity yields infinity or NaN
			// rather than an exception.
			float fPercentage = ((float)iTotal) / iCapacity;
			if (m_barUnitsPercentage != null)
			{
				m_barUnitsPercentage.Value = fPercentage;
			}
			if (m_labelUnitsInfo != null)
			{
				m_labelUnitsInfo.Text = Lokaki.GetText("ingui_1090")
					.Replace("<CharAmount>", iTotal.ThousandFormat())
					.Replace("<MaxAmount>", iCapacity.ThousandFormat());
			}
		}
	}

	public void UpdateVipInfo()
	{
		PlayerInfo pPLayerInfo = Player.GetInstance().GetData();
		if (pPLayerInfo != null)
		{
			if (m_buttonVip != null)
			{
				// The VIP button hides during any tutorial and the aligner is refreshed, so
				// neighbouring buttons close the gap.
				if (!Tutorial.IsRunning())
				{
					m_buttonVip.gameObject.SetActive(true);
				}
				else
				{
					m_buttonVip.gameObject.SetActive(false);
				}

				if (m_pAlignerVip != null)
				{
					m_pAlignerVip.UpdatePosition();
				}
			}

			if (m_spriteVipIcon != null)
			{
				// The VIP icon waits for the battle tutorial. After that, its texture follows the
				// player's VIP rank.
				if (!TutorialBattleSave.IsCompleted())
				{
					m_spriteVipIcon.gameObject.SetActive(false);
				}
				else
				{
					m_spriteVipIcon.gameObject.SetActive(true);
					m_spriteVipIcon.SetTexture(DorvenexUtility.GetVipTexture(pPLayerInfo.GetVipRank()));
				}
			}
		}
	}

	public UIButton GetAchievementButton()
	{
		return m_btnAchievement;
	}

	/// <summary>
	/// Only one of the plain button and the notice button is active at a time. Visible means the
	/// notice button replaces the plain one.
	/// </summary>
	public void SetAchievementVisible(bool bVisible, bool bAnimate = false)
	{
		if (m_btnAchievementNotice == null || m_btnAchievement == null)
		{
			return;
		}

		// The animated path also plays m_FXAchieve when showing the notice.
		if (bAnimate)
		{
			if (bVisible)
			{
				m_btnAchievement.gameObject.SetActive(false);
				m_btnAchievementNotice.gameObject.SetActive(true);
				m_btnAchievementNotice.SetControlEnabled(true);

				if (m_FXAchieve != null)
				{
					m_FXAchieve.Play();
				}
			}
			else
			{
				m_btnAchievement.gameObject.SetActive(true);
				m_btnAchievementNotice.gameObject.SetActive(false);
			}
		}
		else if (bVisible)
		{
			m_btnAchievement.gameObject.SetActive(false);
			m_btnAchievementNotice.SetControlEnabled(true);
			m_btnAchievementNotice.gameObject.SetActive(true);
		}
		else
		{
			m_btnAchievement.gameObject.SetActive(true);
			m_btnAchievementNotice.gameObject.SetActive(false);
		}
	}

	public UIButton GetAchievementNotice()
	{
		return m_btnAchievementNotice;
	}

	public UIButton GetClanButton()
	{
		return m_btnClan;
	}

	public void SetClanNotificationVisible(bool bVisible, bool bAnimate = false)
	{
		if (m_imgClanNotificationIcon == null)
		{
			return;
		}

		// Both branches toggle the icon the same way, so bAnimate has no visible effect here.
		if (bAnimate)
		{
			m_imgClanNotificationIcon.gameObject.SetActive(bVisible);
		}
		else
		{
			m_imgClanNotificationIcon.gameObject.SetActive(bVisible);
		}
	}

	protected void ScanOptionButton(Transform tParent)
	{
		// The map is rebuilt from the current children each time, so stale entries are not kept.
		m_dOptionButton.Clear();

		int iCount = tParent.GetChildCount();
		Transform tChild;
		UIButton pButton;
		BUILDING_OPTION[] vBuildingOption = (BUILDING_OPTION[])System.Enum.GetValues(typeof(BUILDING_OPTION));

		for (int i = 0; i < iCount; i++)
		{
			tChild = tParent.GetChild(i);
			pButton = tChild.gameObject.GetComponent<UIButton>();
			// Only children active at scan time are mapped. A button disabled in the scene never
			// becomes an option.
			if (pButton != null && pButton.gameObject.activeSelf)
			{
				for (int j = 0; j < vBuildingOption.Length; j++)
				{
					string sBuildingOption = vBuildingOption[j].ToString();
					// The match is exact on the GameObject name, for example "Speedup Button" for
					// BUILDING_OPTION.Speedup.
					if (pButton.name == sBuildingOption + " Button")
					{
						m_dOptionButton[vBuildingOption[j]] = pButton;
						// Each mapped button is hidden right away. SetOptionButtonVisible shows
						// the ones a selection needs.
						pButton.gameObject.SetActive(false);
						break;
					}
				}
			}
		}

		// These two buttons are cached because Update refreshes their text through
		// UpdateSpeedupButton and UpdateBoostInfoButton.
		m_dOptionButton.TryGetValue(BUILDING_OPTION.Speedup, out m_pSpeedupButton);

		m_dOptionButton.TryGetValue(BUILDING_OPTION.BoostInfo, out m_pBoostInfo);



		// Inactive children are included, so sprites of hidden buttons are also faded by
		// SetOptionsVisible.
		Component[] vSprite = m_tBuildingOptions.GetComponentsInChildren(typeof(IColorable), true);
		m_vBuildingOptionsSprites = new IColorable[vSprite.Length];
		for (int i = 0; i < vSprite.Length; i++)
		{
			m_vBuildingOptionsSprites[i] = (IColorable)vSprite[i];
		}

		// Sprites under m_vTransparentStuff are gathered separately. Null entries in that array
		// are skipped.
		List<IColorable> vSpriteList = new List<IColorable>(m_vBuildingOptionsSprites.Length);
		for (int i = 0; i < m_vTransparentStuff.Length; i++)
		{
			if (m_vTransparentStuff[i] != null)
			{
				vSprite = m_vTransparentStuff[i].GetComponentsInChildren(typeof(IColorable), true);
				for (int j = 0; j < vSprite.Length; j++)
				{
					vSpriteList.Add((IColorable)vSprite[j]);
				}
			}
		}

		m_vBuildingOptionsSpritesBonus = vSpriteList.ToArray();
	}

	protected void SetOptionButtonVisible(bool bVisible, params BUILDING_OPTION[] vOptions)
	{
		UIButton pButton;
		Vector3 vStartPos;

		if (bVisible)
		{
			// Centres the row around zero. With 4 options, the start is -(50·2 − 25) = -75, giving
			// -75, -25, 25 and 75. With 3, the start is -50, giving -50, 0 and 50.
			if (vOptions.Length % 2 == 0)
			{
				vStartPos = m_vBuildingOptionsDistance * (vOptions.Length / 2);
				vStartPos -= m_vBuildingOptionsDistance * 0.5f;
			}
			else
			{
				vStartPos = m_vBuildingOptionsDistance * ((vOptions.Length / 2));
			}
			vStartPos = -vStartPos;

			for (int i = 0; i < vOptions.Length; i++)
			{
				pButton = GetOptionButton(vOptions[i], true);
				if (pButton != null)
				{
					// A button shown for the first time starts from the row centre, so it slides
					// out to its slot. One already showing moves from where it is.
					if (!pButton.gameObject.activeSelf)
					{
						pButton.GetTransform().localPosition = Vector3.zero;
					}

					// Cancels any scale-out started by MaintainOptions, restores full scale and
					// clears blockInput, so a button that was leaving can come back.
					EZAnimator.instance.Stop(pButton.gameObject, EZAnimation.ANIM_TYPE.Scale);
					pButton.GetTransform().localScale = Vector3.one;
					if (pButton.blockInput)
					{
						pButton.blockInput = false;
					}

					// Each button eases to its slot over 0.3 seconds.
					Vector3 vEndPos = vStartPos + ((float)i * m_vBuildingOptionsDistance);
					AnimatePosition.Do(pButton.gameObject, EZAnimation.ANIM_MODE.To, vEndPos, new EZAnimation.Interpolator(EZAnimation.quadraticOut), 0.3f);

					// The shared CreateNanoBot button is relabelled for the selected factory type
					// every time it is shown.
					if (vOptions[i] == BUILDING_OPTION.CreateNanoBot && pButton.spriteText != null)
					{
						BaseBuilding pSelectedBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
						if (pSelectedBuilding != null)
						{
							if (pSelectedBuilding.GetBuildingType() == BUILDING_TYPE.DefensorFactory)
							{
								pButton.spriteText.Text = Lokaki.GetText("ingui_1416");
							}
							else if (pSelectedBuilding.GetBuildingType() == BUILDING_TYPE.NanoBotsFactory)
							{
								pButton.spriteText.Text = Lokaki.GetText("ingui_39");
							}
						}
					}

					pButton.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			for (int i = 0; i < vOptions.Length; i++)
			{
				pButton = GetOptionButton(vOptions[i], true);
				if (pButton != null)
				{
					pButton.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// By default only an active, unblocked button is returned. Callers use this to ask whether an
	/// option is currently offered. Pass bIgnoreState to get the mapped button regardless.
	/// </summary>
	public UIButton GetOptionButton(BUILDING_OPTION eOption, bool bIgnoreState = false)
	{
		UIButton pButton;
		m_dOptionButton.TryGetValue(eOption, out pButton);
		if (!bIgnoreState && pButton != null)
		{
			if (!pButton.gameObject.activeSelf)
			{
				pButton = null;
			}
			else if (pButton.blockInput)
			{
				pButton = null;
			}
		}

		return pButton;
	}

	/// <summary>
	/// Only buttons active right now are enabled or disabled. Buttons shown later keep their own
	/// state.
	/// </summary>
	public void SetEnabledOptions(bool bEnabled)
	{
		GameObject pButtonGameObject;
		foreach (KeyValuePair<BUILDING_OPTION, UIButton> pair in m_dOptionButton)
		{
			pButtonGameObject = pair.Value.gameObject;
			if (pButtonGameObject != null && pButtonGameObject.activeSelf)
			{
				pair.Value.SetControlEnabled(bEnabled);
			}
		}
	}

	public void HideAllOptions()
	{
		GameObject pButtonGameObject;
		foreach (KeyValuePair<BUILDING_OPTION, UIButton> pair in m_dOptionButton)
		{
			pButtonGameObject = pair.Value.gameObject;
			if (pButtonGameObject != null && pButtonGameObject.activeSelf)
			{
				pButtonGameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Buttons still active but not in vOptions drop 10 units and shrink to zero over 0.2 seconds.
	/// The completion delegate deactivates them at the end.
	/// </summary>
	protected void MaintainOptions(BUILDING_OPTION[] vOptions)
	{
		bool bValid;
		GameObject pButtonGameObject;
		foreach (KeyValuePair<BUILDING_OPTION, UIButton> pair in m_dOptionButton)
		{
			pButtonGameObject = pair.Value.gameObject;
			if (pButtonGameObject != null && pButtonGameObject.activeSelf)
			{
				bValid = false;
				for (int i = 0; i < vOptions.Length; i++)
				{
					if (pair.Key == vOptions[i])
					{
						bValid = true;
						break;
					}
				}

				if (!bValid)
				{
					float fDuration = 0.2f;
					AnimatePosition.Do(pButtonGameObject, EZAnimation.ANIM_MODE.By, new Vector3(0.0f, -10.0f, 0.0f), new EZAnimation.Interpolator(EZAnimation.quadraticInOut), fDuration);
					AnimateScale.Do(pButtonGameObject, EZAnimation.ANIM_MODE.To, Vector3.zero, new EZAnimation.Interpolator(EZAnimation.linear), fDuration, 0.0f, null, delegate(EZAnimation pAnim)
					{
						if (pAnim.GetSubject() is GameObject)
						{
							GameObject pSubject = (GameObject)pAnim.GetSubject();
							pSubject.SetActive(false);
						}
					});
					// blockInput is set at once, so GetOptionButton already treats the leaving
					// button as absent during the animation.
					pair.Value.blockInput = true;
				}
			}
		}
	}



	#region Both
	/// <summary>
	/// Collects every IColorable under this menu on each call, inactive ones included, and fades
	/// them over 0.4 seconds or sets alpha instantly.
	/// </summary>
	public void SetVisible(bool bVisible, bool bAnimate = false)
	{
		Component[] vSprite = gameObject.GetComponentsInChildren(typeof(IColorable), true);
		IColorable[] vList = new IColorable[vSprite.Length];
		for (int i = 0; i < vSprite.Length; i++)
		{
			vList[i] = (IColorable)vSprite[i];
		}

		if (bAnimate)
		{
			if (bVisible)
			{
				VelsaniaFade.DoAlpha(vList, EZAnimation.ANIM_MODE.To, 0.0f, 1.0f, new EZAnimation.Interpolator(EZAnimation.linear), 0.4f);
			}
			else
			{
				VelsaniaFade.DoAlpha(vList, EZAnimation.ANIM_MODE.To, 1.0f, 0.0f, new EZAnimation.Interpolator(EZAnimation.linear), 0.4f);
			}
		}
		else
		{
			for (int i = 0; i < vList.Length; i++)
			{
				vList[i].SetColorAlpha(bVisible ? 1.0f : 0.0f);
			}
		}
	}

	public void SetOptionsVisible(bool bVisible, bool bAnimate = false, bool bTransparent = false)
	{
		if (bAnimate)
		{
			if (bVisible)
			{
				// When the row was inactive, its sprites are set to zero alpha before activation,
				// so it fades in instead of flashing at full alpha.
				if (!m_tBuildingOptions.gameObject.activeSelf)
				{
					for (int i = 0; i < m_vBuildingOptionsSprites.Length; i++)
					{
						if (m_vBuildingOptionsSprites[i] != null)
						{
							m_vBuildingOptionsSprites[i].SetColorAlpha(0.0f);
						}
					}
					m_tBuildingOptions.gameObject.SetActive(true);
				}

				// Cancels running fades first, so a quick hide-then-show does not leave two
				// animations fighting over alpha.
				EZAnimator.instance.Cancel(m_vBuildingOptionsSprites);
				VelsaniaFade.DoAlpha(m_vBuildingOptionsSprites, EZAnimation.ANIM_MODE.To, 1.0f, new EZAnimation.Interpolator(EZAnimation.linear), 0.3f);
			}
			else
			{
				EZAnimator.instance.Cancel(m_vBuildingOptionsSprites);
				float fAlpha;
				EZAnimation.CompletionDelegate delCallback;

				// Transparent mode fades to 0.25 and keeps the row active. A full hide fades to 0,
				// and OnEndHideOptions then deactivates the row.
				if (bTransparent)
				{
					fAlpha = 0.25f;
					delCallback = null;
				}
				else
				{
					fAlpha = 0.0f;
					delCallback = OnEndHideOptions;
				}

				VelsaniaFade.DoAlpha(m_vBuildingOptionsSprites, EZAnimation.ANIM_MODE.To, fAlpha, new EZAnimation.Interpolator(EZAnimation.linear), 0.3f, 0.0f, null, delCallback);
			}
		}
		else
		{
			// Without animation the row is only activated or deactivated. Sprite alpha is left as
			// it was.
			m_tBuildingOptions.gameObject.SetActive(bVisible);
		}
	}

	protected void OnEndHideOptions(EZAnimation pAnim)
	{
		SetOptionsVisible(false);
	}
	#endregion Both

	/// <summary>
	/// Used while a building is dragged. The options row and the extra sprites drop to 0.25 alpha
	/// over 0.3 seconds, then return to full alpha and a shown row.
	/// </summary>
	public void SetLowerUITransparent(bool bTransparent)
	{
		float fAlpha = 1.0f;
		float fDuration = 0.3f;

		if (bTransparent)
		{
			fAlpha = 0.25f;
			SetOptionsVisible(false, true, true);
		}
		else
		{
			SetOptionsVisible(true, true, false);
		}

		EZAnimator.instance.Cancel(m_vBuildingOptionsSpritesBonus);
		VelsaniaFade.DoAlpha(m_vBuildingOptionsSpritesBonus, EZAnimation.ANIM_MODE.To, fAlpha, new EZAnimation.Interpolator(EZAnimation.linear), fDuration);
	}

	public void SetSelectedBuildingName(BaseBuilding[] vBuilding)
	{
		if (m_labelSelectionName == null)
		{
			return;
		}

		if (vBuilding == null || vBuilding.Length == 0 || vBuilding[0] == null)
		{
			return;
		}

		// While a building is still being placed, the name and price panel is hidden.
		if (vBuilding[0].GetBuildingState() == BuildingState.PLACING)
		{
			m_pSelectionContainer.gameObject.SetActive(false);
			return;
		}

		m_pSelectionContainer.gameObject.SetActive(true);

		string sText = string.Empty;

		// The upgrade price view follows the active option. The Upgrade button wins, then
		// RemoveTrash, and otherwise the view is hidden.
		if (GetOptionButton(BUILDING_OPTION.Upgrade) != null)
		{
			m_pUpgradeView.SetVisible(true);

			int iCurrentMainHallLevel = BuildingsInfoManager.GetInstance().GetMainHallLevel();
			// Only buildings that the current main hall level allows to upgrade are priced.
			BaseBuilding[] vUpgradeable = DorvenexUtility.FilterUpgradeableBuildings(vBuilding, iCurrentMainHallLevel);

			string sCost = string.Empty;

			if (vUpgradeable.Length > 0)
			{
				int iAmount;
				RESOURCE_TYPE eResouceType;
				DorvenexUtility.GetUpgradeCost(vUpgradeable, out eResouceType, out iAmount, iCurrentMainHallLevel);

				if (eResouceType != RESOURCE_TYPE.Undefined)
				{
					sCost = iAmount.ThousandFormat();
					// A price the player cannot pay is tinted light red. An affordable one takes
					// its resource colour.
					if (!Player.GetInstance().GetData().HasResource(eResouceType, iAmount))
					{
						sCost = Defs.GUI_LIGHT_RED_COLOR + sCost;
					}
					else
					{
						sCost = DorvenexUtility.GetResourceColor(eResouceType) + sCost;
					}

					m_pUpgradeView.SetResourceIcon(eResouceType);
				}
			}
			else
			{
				// When nothing can be upgraded, the view shows the main hall level needed by the
				// lowest-level selected building, in red, with no resource icon.
				BaseBuilding pLowerLevelBuliding = DorvenexUtility.GetLowerLevelBuilding(vBuilding);
				int iRequiredMainHallLevel = pLowerLevelBuliding.m_pBuildingSettings.GetRequiredMainHallLevel();

				sCost = Lokaki.GetText("ingui_40")
					.Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(BUILDING_TYPE.MainHall))
					.Replace("<Level>", DorvenexUtility.ToLevelFormat(iRequiredMainHallLevel));

				sCost = Defs.GUI_LIGHT_RED_COLOR + sCost;

				m_pUpgradeView.SetResourceIcon(RESOURCE_TYPE.Undefined);
			}

			m_pUpgradeView.SetPriceText(sCost);
			m_pUpgradeView.SetActionText(Lokaki.GetText("ingui_873"));
		}
		else if (GetOptionButton(BUILDING_OPTION.RemoveTrash) != null)
		{
			m_pUpgradeView.SetVisible(true);

			string sCost = string.Empty;
			// Removing trash is priced from the first selected building's own unit data.
			BaseBuilding pBuilding = vBuilding[0];

			int iAmount;
			RESOURCE_TYPE eResourceType;
			DorvenexUtility.GetDataPrice(out iAmount, out eResourceType, pBuilding.GetUnitData());

			if (eResourceType != RESOURCE_TYPE.Undefined)
			{
				sCost = iAmount.ThousandFormat();
				if (!Player.GetInstance().GetData().HasResource(eResourceType, iAmount))
				{
					sCost = Defs.GUI_LIGHT_RED_COLOR + sCost;
				}
				else
				{
					sCost = DorvenexUtility.GetResourceColor(eResourceType) + sCost;
				}

				m_pUpgradeView.SetResourceIcon(eResourceType);
			}

			m_pUpgradeView.SetPriceText(sCost);
			m_pUpgradeView.SetActionText(Lokaki.GetText("ingui_1599"));
		}
		else
		{
			m_pUpgradeView.SetVisible(false);
		}


		BaseBuilding pAnyBuilding = vBuilding[0];
		if (m_pRepairView != null)
		{
			if (GetOptionButton(BUILDING_OPTION.Repair) != null)
			{
				RESOURCE_TYPE eResourceType;
				int iPrice;
				// The single-repair view prices the selection itself through the same repair-all
				// calculation.
				DorvenexUtility.CalcTrapRepairAll(vBuilding, out eResourceType, out iPrice);

				string sText2 = Lokaki.GetText("ingui_1859");
				m_pRepairView.SetValues(sText2, eResourceType, iPrice);
			}
			else
			{
				m_pRepairView.SetVisible(false);
			}
		}

		if (m_pRepairAllView != null)
		{
			if (GetOptionButton(BUILDING_OPTION.RepairAll) != null)
			{

				RESOURCE_TYPE eResourceType;
				int iPrice;
				// Repair All is priced over every building in the world, not just the selection.
				BaseBuilding[] vObject = GameWorld.GetUnitsManager().GetBuildingsArray();
				DorvenexUtility.CalcTrapRepairAll(vObject, out eResourceType, out iPrice);

				string sText2 = Lokaki.GetText("ingui_1860");
				m_pRepairAllView.SetValues(sText2, eResourceType, iPrice);
			}
			else
			{
				m_pRepairAllView.SetVisible(false);
			}
		}

		// One building shows an upgrade, trash or level title. Several show the type of the first
		// with the selection count.
		if (vBuilding.Length == 1)
		{
			if (vBuilding[0])
			{
				if (vBuilding[0].IsUpgrading())
				{
					// A first upgrade is titled without a level. Later upgrades show the level
					// being reached (current level plus 1).
					if (vBuilding[0].IsFirstUpgrade())
					{
						sText = Lokaki.GetText("ingui_311").Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(vBuilding[0].GetBuildingType()));
					}
					else
					{
						sText = Lokaki.GetText("ingui_310").Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(vBuilding[0].GetBuildingType())).Replace("<BuildingLevel>", DorvenexUtility.ToLevelFormat(vBuilding[0].GetLevel() + 1));
					}
				}
				else if (vBuilding[0].IsTrash())
				{
					int iLevel = vBuilding[0].GetLevel();
					sText = DorvenexUtility.GetTrashName(iLevel);
				}
				else
				{
					sText = Lokaki.GetText("ingui_306").Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(vBuilding[0].GetBuildingType())).Replace("<BuildingLevel>", DorvenexUtility.ToLevelFormat(vBuilding[0].GetLevel()));
				}
			}
		}
		else
		{
			sText = Lokaki.GetText("ingui_308").Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(pAnyBuilding.GetBuildingType())).Replace("<SelectedAmount>", vBuilding.Length.ThousandFormat());
		}

		m_labelSelectionName.Text = sText;
		// The views are re-laid out after the text changes, so the container size read below is
		// current.
		m_pUpgradeView.UpdatePosition();
		m_pSelectionContainer.UpdatePosition();

		if (m_vSelectionBackground != null)
		{
			Vector3 vSize = m_pSelectionContainer.GetSize();
			for (int i = 0; i < m_vSelectionBackground.Length; i++)
			{
				if (m_vSelectionBackground[i] != null)
				{
					Vector3 vBgSize = vSize;
					// Each background takes half the container width plus 7, and its height grows
					// by 10%. A 200×40 container gives 107×44.
					vBgSize.x = vBgSize.x * 0.5f;
					vBgSize.x += 7.0f;
					vBgSize.y += vSize.y * 0.1f;
					m_vSelectionBackground[i].SetSize(vBgSize);
				}
			}
		}
	}

	public override void SetMiniChatVisible(bool bVisible, bool bIgnoreAnim = false)
	{
		base.SetMiniChatVisible(bVisible, bIgnoreAnim);

		bool bMinimize = DorvenexGameSaver.IsChatMinimize();
		Vector3? vTarget = null;
		float fDuration = 0.3f;
		float fDelay = 0.0f;

		if (bVisible)
		{
			// Showing the chat sends the row back to its Awake position, moved by
			// m_vMinimizedChatOffset when the chat is minimized. If no start position was
			// captured, vTarget stays null and nothing moves.
			if(m_vBuildingOptionsStartPosition.HasValue)
			{
				vTarget = m_vBuildingOptionsStartPosition.Value;
			}

			if(bMinimize)
			{
				vTarget = vTarget + m_vMinimizedChatOffset;
			}
		}
		else
		{
			// Hiding the chat moves the row to the base class's mini-chat start position. fDelay
			// is 0, so the duration stays 0.3 seconds.
			vTarget = GetMiniChatStartPosition();
			fDuration = 0.3f - fDelay;
		}

		if(vTarget.HasValue)
		{
			AnimatePosition.Do(m_tBuildingOptions.gameObject,EZAnimation.ANIM_MODE.To,vTarget.Value,new EZAnimation.Interpolator(EZAnimation.quadraticOut),fDuration,fDelay);
		}
	}

	/// <summary>
	/// Every tap is reported twice, as an analytics event and through EventsHelper, both tagged
	/// with the "Base Management" screen.
	/// </summary>
	public override void FlurryEventClick(string sButtonType)
	{
		RenrenorDirect.AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Base Management", sButtonType);
		EventsHelper.OnUITapped("Base Management", sButtonType);
	}

	/// <returns>The settings button.</returns>
	public static Transform FindSettingsBtn()
	{
		// Looks up the registered ManagementMenu panel and returns null when there is none.
		ManagementMenu v = PanelControllerBase.GetPanel<ManagementMenu>();
		if (v != null)
			return v.m_pDialogSettings.transform;
		else
			return null;
	}

	public void SetShopNotificationIconVisible()
	{
		if (m_imgShopNotificationIcon == null)
		{
			return;
		}

		bool bVisible = false;
		// The shop dot needs a main hall above level 0 and visit data. It shows until IsVisited
		// reports true for the Attack, Defense and Production sections together.
		if (BuildingsInfoManager.GetInstance().GetMainHallLevel() > 0)
		{
			ShopVisitData pData = Player.GetInstance().GetData().GetShopVisitData();

			if (pData != null)
			{
				if (pData.IsVisited(SHOPPING_SECTION.Attack, SHOPPING_SECTION.Defense, SHOPPING_SECTION.Production))
				{
					bVisible = false;
				}
				else
				{
					bVisible = true;
				}
			}
		}

		m_imgShopNotificationIcon.gameObject.SetActive(bVisible);
	}

	public void SetClanButton(bool bAtWar)
	{
		// Both clan buttons stay hidden until the alliance tutorial is complete, whatever the war
		// state.
		if (!TutorialBattleSave.IsAllianceCompleted())
		{
			m_btnClan.gameObject.SetActive(false);
			m_btnClanWar.gameObject.SetActive(false);
			return;
		}
		else if (bAtWar && m_btnClanWar != null && m_btnClan != null)
		{
			m_btnClan.gameObject.SetActive(false);
			m_btnClanWar.gameObject.SetActive(true);
		}
		else if (m_btnClanWar != null && m_btnClan != null)
		{
			m_btnClan.gameObject.SetActive(true);
			m_btnClanWar.gameObject.SetActive(false);
		}
	}

	public void StartClanWarTimer(long iTimeLeft, CommonDefs.SimpleCommand delOnEndTimer = null)
	{
		// Coroutines cannot start on an inactive object, so the timer and callback are only set
		// while the menu is active in the hierarchy.
		if (gameObject.activeInHierarchy)
		{
			m_iTimer = iTimeLeft;
			m_delOnWarTimerEnd = delOnEndTimer;
			m_WarTimerObj.Init();

			// Stops any running countdown by name before starting it again, so two coroutines
			// never decrement the same timer.
			StopCoroutine("_UpdateClanTimer");
			StartCoroutine("_UpdateClanTimer");
		}
	}

	IEnumerator _UpdateClanTimer()
	{
		// Waits one frame first, so the ObjectTimer set up by Init is ready before the first
		// update.
		yield return null;

		while (m_iTimer > 0)
		{
			// One decrement per second, so iTimeLeft is in seconds. The label gets it converted to
			// ticks.
			yield return new WaitForSeconds(1.0f);
			--m_iTimer;

			if (m_WarTimerObj != null)
			{
				m_WarTimerObj.SetTimeLabel(DorvenexUtility.SecondsToTick(m_iTimer));
			}
		}

		// The callback runs once at zero and is then cleared. It also runs at once when the timer
		// starts at zero or below.
		if (m_delOnWarTimerEnd != null)
		{
			m_delOnWarTimerEnd();
			m_delOnWarTimerEnd = null;
		}
	}

	public GameObject GetCashPosition()
	{
		return m_labelCurrentCash.gameObject;
	}

	public void SetBuyShieldBtnEnable(bool bEnable)
	{
		UIButton[] pButton = this.GetComponentsInChildren<UIButton>(true);
		for(int i=0; i<pButton.Length; ++i)
		{
			// The shield button is found by its methodToInvoke name, so renaming OnClickShield
			// breaks this lookup.
			if(pButton[i].methodToInvoke == "OnClickShield")
			{
				pButton[i].SetControlEnabled(bEnable);
				break;
			}
		}
	}

	/// <summary>
	/// Update clan button (State) at active time if war state change
	/// </summary>
	private void UpdateClanButton()
	{
		// Shows the war variant of the clan button while the clan war is active, and the normal
		// one otherwise.
		if (ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE)
		{
			SetClanButton(true);
		}
		else
		{
			SetClanButton(false);
		}
	}

	private void CheckPlayerInputQuitGame()
	{
		// Escape asks to exit only when IsFreePopup reports true.
		if (Input.GetKeyDown(KeyCode.Escape) && UIPopupManager.GetInstance().IsFreePopup())
		{
			DorvenexUtility.ShowConfirmExitGamePopup();
		}
	}

	public void SetUnreadMessagesNotificationVisible(bool bVisible)
	{
		if (bVisible)
		{
			AddNotification(m_pDialogReports);

			// Removes, then adds, so repeated calls leave exactly one HideWhenOpenSocial handler.
			RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnPopupOnWake, HideWhenOpenSocial);
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnWake, HideWhenOpenSocial);
		}
		else
		{
			RemoveNotification(m_pDialogReports);
		}
	}

	/// <summary>
	/// When the woken popup is the social report, the unread dot is cleared and the event is
	/// cancelled.
	/// </summary>
	protected void HideWhenOpenSocial(RenrenorTriggerEvent pEvent)
	{
		if (pEvent.HasParam<SocialReportPopup>(0))
		{
			SetUnreadMessagesNotificationVisible(false);
			pEvent.Cancel();
		}
	}

	protected void AskBoostResourceCollector(ResourceColletor pResourceColletor, bool bUseAds = false)
	{
		GenericPopup pGenericPopup = GenericPopup.Spawn();
		if (pGenericPopup != null)
		{
			// The collector is stored here because the confirm handlers run later, from the popup.
			m_pSelectedBuilding = pResourceColletor;

			RESOURCE_TYPE eResourceType = pResourceColletor.GetResourceType();

			// Without server definitions, the factor falls back to 2 and the duration to 0.
			float fFactor = 2.0f;
			if (WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				if (bUseAds)
				{
					fFactor = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterWithAdsFactor();
				}
				else
				{
					fFactor = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterFactor();
				}
			}

			long lDuration = 0;
			if (WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				if (bUseAds)
				{
					lDuration = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterWithAdsDuration();
				}
				else
				{
					lDuration = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterDuration();
				}
			}

			// The duration is read as ticks of 100 ns, so 36,000,000,000 gives 1 hour in the text.
			TimeSpan tsBuff = new TimeSpan(lDuration);

			int iPrice = pResourceColletor.GetUnitData().GetPriceCash();

			string sText = Lokaki.GetText("ingui_1216")
				.Replace("<ResourceName>", DorvenexUtility.GetResourceColor(eResourceType) + DorvenexUtility.ResourceTypeToString(eResourceType) + "[#]")
				.Replace("<Value>", Defs.GUI_LIGHT_YELLOW_COLOR + fFactor.ToString("g") + "[#]")
				.Replace("<Hours>", Defs.GUI_LIGHT_YELLOW_COLOR + tsBuff.TotalHours.ToString("g") + "[#]");

			// The ad version confirms without a price. The paid version shows the cash price on
			// the confirm button.
			if (bUseAds)
			{
				pGenericPopup.ShowConfirm(Lokaki.GetText("ingui_1217")
									  .Replace("<Amount>", fFactor.ToString("g")), sText, OnConfirmBoostAdsCollector);
			}
			else
			{
				pGenericPopup.SetConfirmResource(RESOURCE_TYPE.Cash);
				pGenericPopup.ShowConfirm(Lokaki.GetText("ingui_1217")
									  .Replace("<Amount>", fFactor.ToString("g")), sText, OnConfirmBoostCollector, iPrice.ThousandFormat());
			}

			pGenericPopup.SetClickCloseDelegate(OnBoostResourceCancel);
		}
	}

	protected void OnBoostResourceCancel()
	{

	}

	protected void OnConfirmBoostCollector()
	{
		// The price is read again at confirm time. A player short on cash is sent to the shop
		// prompt and no request is made.
		int iPrice = m_pSelectedBuilding.GetUnitData().GetPriceCash();
		string sBuildingType = m_pSelectedBuilding.GetBuildingType().ToString();
		string sActionName = "BuildingBoost";
		int iLevel = m_pSelectedBuilding.GetLevel();

		if (!Player.HasCash(iPrice))
		{
			DorvenexUtility.ShowConfirmGoToShopping(iPrice);
			return;
		}

		// Selection is locked and BoostUp blocked until OnConfirmPurchaseResponse releases them,
		// so the player cannot switch buildings or send a second purchase.
		ManagementInputReceiver.GetInstance().SetLockSelection(true);

		UIButton pButton = GetOptionButton(BUILDING_OPTION.BoostUp);
		if (pButton != null)
		{
			pButton.blockInput = true;
		}

		// The server applies the boost. The client only records the result in
		// OnConfirmPurchaseResponse.
		WebServiceHandler.GetInstance().PurchaseItem(sBuildingType, sActionName, iLevel, OnConfirmPurchaseResponse);

		EventsHelper.OnSpentHardCurrency("Speedup");

	}

	protected void OnConfirmBoostAdsCollector()
	{
		const string EVENT_NAME = "Boost";

		// Without an available ad, the player gets the no-ads popup and nothing is locked.
		if (RenrenorDirect.Ads.AreAdsAvailable(EVENT_NAME))
		{
			ManagementInputReceiver.GetInstance().SetLockSelection(true);

			var pButton = GetOptionButton(BUILDING_OPTION.BoostUpWithAds);
			if (pButton != null)
			{
				pButton.blockInput = true;
			}

			RenrenorDirect.Ads.ShowAd(EVENT_NAME, OnAdShown);
		}
		else
		{
			AdSystemHelper.ShowPopupNoAdsAvailable(OnBoostResourceCancel);
		}
	}

	void OnAdShown(Solmevio.AdSystem.RenrenorAdSystem.AdResult eAdResult)
	{
		// The selection lock is released before the ad result is handled.
		ManagementInputReceiver.GetInstance().SetLockSelection(false);

		var pButton = GetOptionButton(BUILDING_OPTION.BoostUp);
		if (pButton != null)
		{
			pButton.blockInput = false;
		}

		// Only a finished ad grants the boost. An aborted ad shows its own popup, and any other
		// result shows the no-ads popup.
		if (eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.FINISHED)
		{
			ResourceColletor pResourceCollector = (ResourceColletor)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			// The boost is applied only if the selected collector has none yet, then buildings are
			// saved.
			if (!pResourceCollector.HasBoost())
			{
				long lDuration = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterWithAdsDuration();
				float fFactor = WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterWithAdsFactor();
				pResourceCollector.SetBoostFactor(fFactor, lDuration);
				Player.SerializeBuildings();
			}
		}
		else if(eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.ABORTED)
		{
			AdSystemHelper.ShowPopupAdAborted(OnBoostResourceCancel);
		}
		else
		{
			AdSystemHelper.ShowPopupNoAdsAvailable(OnBoostResourceCancel);
		}
	}

	protected void OnConfirmPurchaseResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// The lock and BoostUp button are released for any response, success or failure.
		ManagementInputReceiver.GetInstance().SetLockSelection(false);

		UIButton pButton = GetOptionButton(BUILDING_OPTION.BoostUp);
		if (pButton != null)
		{
			pButton.blockInput = false;
		}

		// The boost is applied only on success while a collector is still selected, and only if it
		// does not already have one.
		if (passed == 1 && ManagementInputReceiver.GetInstance().HasSelectedBuilding<ResourceColletor>())
		{
			ResourceColletor pResourceCollector = (ResourceColletor)ManagementInputReceiver.GetInstance().GetSelectedBuilding();
			if (!pResourceCollector.HasBoost())
			{
				Hashtable hashResult = resultJson.GetHastable("result");

				int iPreviousCash = Player.GetInstance().GetData().GetCash();
				int iCurrentCash = iPreviousCash;

				// The new cash total comes from the server's "preemium" field. If it is missing or
				// unparsable, cash is left as it was.
				if (hashResult["preemium"] != null)
				{
					int.TryParse(hashResult["preemium"].ToString(), out iCurrentCash);
				}

				Player.GetInstance().GetData().SetCash(iCurrentCash);

				// The default duration of 60 is passed on unconverted. A server "duration" in
				// seconds is converted with SecondsToTick.
				long lDuration = 60; // default

				float fFactor = 2.0f; // default

				int iDuration;
				if (hashResult.ContainsKey("duration") && int.TryParse(hashResult["duration"].ToString(), out iDuration)){
					lDuration = DorvenexUtility.SecondsToTick(iDuration);
				}

				if (hashResult.ContainsKey("factor")) {
					fFactor = hashResult["factor"].ToString().ToFloat(fFactor);
				}

				pResourceCollector.SetBoostFactor(fFactor, lDuration);
				Player.SerializeBuildings();

				// The spent amount is the cash difference. 500 before and 450 after reports 50.
				EventsHelper.OnBoostPurchased(pResourceCollector, iPreviousCash - iCurrentCash);
			}
		}
	}

	public void AddWelcomeScreenBadge(WelcomeScreenPopup.BADGES eBadge)
	{
		// Add and Remove return the updated badge value, which is then saved and counted through
		// SetWelcomeScreenBadge.
		SetWelcomeScreenBadge(m_eBadges.Add(eBadge));
	}

	public void RemoveWelcomeScreenBadge(WelcomeScreenPopup.BADGES eBadge)
	{
		SetWelcomeScreenBadge(m_eBadges.Remove(eBadge));
	}

	/// <summary>
	/// Saves the badge set with DorvenexGameSaver and shows how many badges it holds.
	/// </summary>
	public void SetWelcomeScreenBadge(WelcomeScreenPopup.BADGES eBadge)
	{
		m_eBadges = eBadge;
		DorvenexGameSaver.SetWelcomeScreenBadgeCount(eBadge);
		int iAmount = GetBadgeCount(m_eBadges);
		SetWelcomeScreenBadge(iAmount);
	}

	protected void SetWelcomeScreenBadge(int iAmount)
	{
		if (m_badgeWelcomeScreen != null)
		{
			m_badgeWelcomeScreen.SetAmount(iAmount);
		}
	}

	/// <summary>
	/// Counts each value other than None that Has reports as set. A set holding two values gives 2.
	/// </summary>
	protected int GetBadgeCount(WelcomeScreenPopup.BADGES eBadge)
	{
		WelcomeScreenPopup.BADGES[] vBadge = (WelcomeScreenPopup.BADGES[])System.Enum.GetValues(typeof(WelcomeScreenPopup.BADGES));
		int iCount = 0;

		for (int i = 0; i < vBadge.Length; i++)
		{
			if (vBadge[i] != WelcomeScreenPopup.BADGES.None)
			{
				if (eBadge.Has(vBadge[i]))
				{
					iCount++;
				}
			}
		}

		return iCount;
	}

	public void UpdateDailyBox()
	{
		bool mayShow = false;
		// The box may show only when a login reward exists, no tutorial runs, and neither the
		// welcome, scene change or login reward popup is open or queued.
		if (LoginDailyReward.GetInstance().HasReward()
			&& !Tutorial.IsRunning()
			&& !UIPopupManager.IsOpen<WelcomeScreenPopup>()
			&& !UIPopupManager.IsOpen<SceneChangingPopup>()
			&& !UIPopupManager.IsOpen<LoginDailyRewardPopup>()
			&& !UIPopupManager.GetInstance().HasQueuePopup()
			)
		{
			mayShow = true;
		}

		if (mayShow)
		{
			// Slides in and starts the shake loop only when the box was hidden, so each reward
			// starts one loop.
			if (!IsDailyAvailable())
			{
				SetDailyCollected(false, true);
				Scheduler.Execute(_DailyBoxAnimationLoop());
			}
		}
		else
		{
			// Hides the box with the slide-out animation when it is showing but may no longer
			// show.
			if (IsDailyAvailable())
			{
				SetDailyCollected(true, true);
			}
		}
	}

	public void SetDailyCollected(bool bCollected, bool bAnimate = false)
	{
		if (m_buttonDailyBox == null)
		{
			return;
		}

		if (bAnimate)
		{
			// The off-screen position is one button width left of where the box sits now.
			Vector3 vPosOff = m_buttonDailyBox.GetTransform().localPosition;
			vPosOff.x += -m_buttonDailyBox.GetSize().x;

			float fDuration = 0.7f;
			// The on-screen position uses the button's start x with its current y.
			Vector3 vPosOff2 = m_buttonDailyBox.GetStartPosition();
			vPosOff2.y = m_buttonDailyBox.GetTransform().localPosition.y;

			IColorable[] vIColorable = null;
			Component[] vItem = m_buttonDailyBox.GetComponentsInChildren(typeof(IColorable), true);
			vIColorable = new IColorable[vItem.Length];
			for (int i = 0; i < vItem.Length; i++)
			{
				vIColorable[i] = (IColorable)vItem[i];
			}

			float fAlphaStart;
			float fAlphaEnd;
			Vector3 vPosStart;
			Vector3 vPosEnd;

			if (bCollected)
			{
				vPosStart = m_buttonDailyBox.GetStartPosition();
				vPosEnd = vPosOff;
				fAlphaStart = 1.0f;
				fAlphaEnd = 0.0f;
				// Deactivation is scheduled for when the 0.7 second slide and fade end, so the
				// hiding animation stays visible.
				Scheduler.ActiveObject(m_buttonDailyBox.gameObject, false, fDuration);
			}
			else
			{
				vPosStart = vPosOff;
				vPosEnd = m_buttonDailyBox.GetStartPosition();
				fAlphaStart = 0.0f;
				fAlphaEnd = 1.0f;
				m_buttonDailyBox.gameObject.SetActive(true);
			}

			VelsaniaFade.DoAlpha(vIColorable, EZAnimation.ANIM_MODE.FromTo, fAlphaStart, fAlphaEnd, new EZAnimation.Interpolator(EZAnimation.linear), fDuration);
			AnimatePosition.Do(m_buttonDailyBox.gameObject, EZAnimation.ANIM_MODE.FromTo, vPosStart, vPosEnd, new EZAnimation.Interpolator(EZAnimation.quadraticInOut), fDuration);
		}
		else if (bCollected)
		{
			m_buttonDailyBox.gameObject.SetActive(false);
		}
		else
		{
			m_buttonDailyBox.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The box's activeSelf flag is the single source for whether a daily reward is offered.
	/// </summary>
	public bool IsDailyAvailable()
	{
		if (m_buttonDailyBox == null)
		{
			return false;
		}
		return m_buttonDailyBox.gameObject.activeSelf;
	}

	protected void RequestDailyReward()
	{
		m_bDailyRequesting = true;
		WebServiceHandler.GetInstance().RequestDailyBonusData(OnCompleteRequestDailyReward);
	}

	protected void OnCompleteRequestDailyReward(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// The pending flag is cleared first, so a failed request does not leave the button
		// blocked.
		m_bDailyRequesting = false;

		if (passed == 1)
		{
			string sResult = resultJson.GetString("result");
			Player.GetInstance().GetData().SetDailyBonusData(sResult);

			if (LoginDailyReward.GetInstance().HasReward())
			{
				LoginDailyRewardPopup pLoginDailyRewardPopup = UIPopupManager.GetPopup<LoginDailyRewardPopup>();
				pLoginDailyRewardPopup.Queue();
			}
			else
			{
				// When the new data holds no reward, the box is shown without animation.
				SetDailyCollected(false, false);
			}
		}
	}

	protected IEnumerator _DailyBoxAnimationLoop()
	{
		if (m_buttonDailyBox == null)
		{
			yield break;
		}

		// Waits 1 second, then shakes in a loop. The gap between shakes is the time ShakeDailyBox
		// returns.
		yield return new WaitForSeconds(1.0f);

		while (true)
		{
			float fInterval = DorvenexUtility.ShakeDailyBox(m_buttonDailyBox.gameObject);

			float fTimePast = 0.0f;
			while (fTimePast < fInterval)
			{
				// Ends when the menu is closed, the box is gone or the box is hidden, so the loop
				// stops by itself once the reward is collected.
				if (!IsOpen() || m_buttonDailyBox == null)
				{
					yield break;
				}

				if(!IsDailyAvailable())
				{
					yield break;
				}

				fTimePast += Time.deltaTime;
				yield return null;
			}
		}
	}

	public void SetSkipTutorialVisibility(bool bVisible, bool bAnimate = false)
	{
		if (m_btnSkipTutorial != null)
		{
			if (bAnimate)
			{
				Component[] vSprites = m_btnSkipTutorial.gameObject.GetComponentsInChildren(typeof(IColorable), true);
				IColorable[] vList = new IColorable[vSprites.Length];
				for (int i = 0; i < vSprites.Length; i++)
				{
					vList[i] = (IColorable)vSprites[i];
				}

				float fAlphaStart = bVisible ? 0 : 1;
				float fAlphaEnd = bVisible ? 1 : 0;

				// When showing, the button is activated and all its sprites set to zero alpha
				// before the fade, so it does not flash at full alpha.
				if (bVisible)
				{
					m_btnSkipTutorial.gameObject.SetActive(bVisible);
					foreach (IColorable sprite in vList)
					{
						sprite.Color = new Color(sprite.Color.r, sprite.Color.g, sprite.Color.b, 0.0f);
					}
				}

				VelsaniaFade.DoAlpha(vList, EZAnimation.ANIM_MODE.FromTo, fAlphaStart, fAlphaEnd, new EZAnimation.Interpolator(EZAnimation.linear), 0.4f);
			}
			else
			{
				m_btnSkipTutorial.gameObject.SetActive(bVisible);
			}

			// The control state is reset to NORMAL on every call, so a skip button disabled
			// earlier is usable when shown again.
			m_btnSkipTutorial.SetControlState(UIButton.CONTROL_STATE.NORMAL);

			// The overall units bar swaps with the skip button and is hidden while skipping is
			// offered. This assumes m_goUnitsOverall is assigned.
			m_goUnitsOverall.SetActive(!bVisible);
		}

		// Events are realigned even when there is no skip button, because the units bar may have
		// changed.
		UpdateAlignEvents();
	}

	public override void SetButtonsEnabled(bool bEnabled)
	{
		base.SetButtonsEnabled(bEnabled);

		SetAchievementVisible(bEnabled);
		SetMenuDialogsActive(bEnabled);
		// The quest panel animates only when enabling. Disabling collapses it instantly.
		SetDailyQuestVisible(bEnabled, bEnabled);

		if (m_buttonDailyQuest != null)
		{
			m_buttonDailyQuest.gameObject.SetActive(bEnabled);
		}
	}

	/// <summary>
	/// Only ever disables the attack button, and only while the mission tutorial is unfinished.
	/// Re-enabling is left to other code.
	/// </summary>
	private void SetMenuDialogsActive(bool bActive)
	{
		UIButton attackbtn = m_pDialogAttack.GetComponent<UIButton>();
		if (attackbtn != null)
		{
			if(bActive && !TutorialBattleSave.IsMissionsCompleted())
				attackbtn.SetControlEnabled(false);
		}
	}

	protected void TryRemoveTrash()
	{
		// Removing trash uses the upgrade path. TryRemoveTrash is its own retry callback after a
		// purchase, and the menu is rebuilt once removal succeeds.
		bool bRemoved = DorvenexUtility.TryUpgradeBuildings(ManagementInputReceiver.GetInstance().GetSelectedBuildingAll(), TryRemoveTrash);
		if (bRemoved)
		{
			UpdateBuildingMenu(false);
		}
	}

	/// <summary>
	/// A completed quest hides the panel once all are done. A newly received set shows or hides it
	/// depending on whether any quest is still open.
	/// </summary>
	protected void OnQuestChanged(RenrenorTriggerEvent pEvent)
	{
		UpdateDailyQuestCount();
		CheckDailyQuestParticle();

		if (pEvent.GetEventType() == RenrenorTriggerManager.EVENT.OnQuestCompleted)
		{
			if (SingletonClass<DailyQuestController>.GetInstance().IsCompletedAll())
			{
				SetDailyQuestVisible(bVisible: false, bAnimate: true);
			}
		}
		else if (pEvent.GetEventType() == RenrenorTriggerManager.EVENT.OnDailyQuestReceive)
		{
			if (!SingletonClass<DailyQuestController>.GetInstance().IsCompletedAll())
			{
				SetDailyQuestVisible(bVisible: true, bAnimate: true);
			}
			else
			{
				SetDailyQuestVisible(bVisible: false, bAnimate: true);
			}
		}
	}

	protected void OnDailyQuestClear(RenrenorTriggerEvent pEvent)
	{
		SetDailyQuestVisible(bVisible: false, bAnimate: true);
	}

	protected void UpdateDailyQuestCount()
	{
		if (m_labelDailyQuestCount != null)
		{
			int iCompleted = SingletonClass<DailyQuestController>.GetInstance().GetCompletedCount();
			int iQuestCount = SingletonClass<DailyQuestController>.GetInstance().GetQuestCount();

			string sCountText = Lokaki.GetText("ingui_1090")
				.Replace("<CharAmount>", iCompleted.ThousandFormat())
				.Replace("<MaxAmount>", iQuestCount.ThousandFormat());

			m_labelDailyQuestCount.Text = sCountText;
		}
	}

	protected void UpdateDailyQuestTimer()
	{
		if (m_labelDailyQuestTimer != null)
		{
			int iTimeRemaining = SingletonClass<DailyQuestController>.GetInstance().GetExpireTimeRemaining();
			// Negative remaining time is clamped to 0, so an expired timer shows zero instead of a
			// negative duration.
			iTimeRemaining = Math.Max(0, iTimeRemaining);
			string sDateString = DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iTimeRemaining), false, 2, true);
			m_labelDailyQuestTimer.Text = sDateString;
		}
	}

	public void CheckDailyQuestParticle()
	{
		if (m_pCheckDailyQuestParticleCoroutine != null)
		{
			StopCoroutine(m_pCheckDailyQuestParticleCoroutine);
		}

		// Any previous particle loop is stopped. A new one starts only while this object is
		// active, because StartCoroutine cannot run on an inactive object.
		if (gameObject.activeSelf)
		{
			m_pCheckDailyQuestParticleCoroutine = StartCoroutine(_CheckDailyQuestParticle());
		}
	}

	protected IEnumerator _CheckDailyQuestParticle()
	{
		if (m_pFxDailyQuest == null)
		{
			yield break;
		}

		float fCooldown = 10;

		while (true)
		{
			// Waits while popups are shown, then waits another 0.5 seconds once they are cleared
			// before playing the effect.
			while (!UIPopupManager.GetInstance().IsFreePopup())
			{
				yield return null;
				if (UIPopupManager.GetInstance().IsFreePopup())
				{
					yield return new WaitForSeconds(0.5f);
				}
			}

			// Plays only when a reward can be collected, and then waits 10 seconds before checking
			// again.
			if (UIPopupManager.GetInstance().IsFreePopup() && SingletonClass<DailyQuestController>.GetInstance().HasCollectable())
			{
				PlayDailyQuestParticle();
				yield return new WaitForSeconds(fCooldown);
			}

			yield return null;
		}
	}

	protected void PlayDailyQuestParticle()
	{
		if (m_pFxDailyQuest != null)
		{
			m_pFxDailyQuest.Clear();
			m_pFxDailyQuest.Play();
		}
	}

	public void SetDailyQuestVisible(bool bVisible, bool bAnimate)
	{
		// All three quest widgets must exist. Awake nulls the timer label when the feature is off,
		// which makes this return early.
		if (m_spriteDailyQuestBackground == null)
		{
			return;
		}

		if (m_labelDailyQuestTimer == null)
		{
			return;
		}

		if (m_labelDailyQuestCount == null)
		{
			return;
		}

		// Cancels running animations on all three parts, so a quick show-after-hide starts from a
		// clean state.
		if (bAnimate)
		{
			float fDelay = 0.0f;
			float fDuration = 1.0f;
			float fAnimLabelDuration = 0.5f;

			Vector2 vHomeSize = m_spriteDailyQuestBackground.GetStartSizeScale();
			Vector2 vZeroSize = new Vector2(0.0f, vHomeSize.y);

			EZAnimator.instance.Cancel(m_spriteDailyQuestBackground);
			EZAnimator.instance.Cancel(m_labelDailyQuestCount);
			EZAnimator.instance.Cancel(m_labelDailyQuestTimer);

			if (bVisible)
			{
				// Shows the panel without animation first, which enables the button and activates
				// the background, then grows it from zero width.
				SetDailyQuestVisible(true, false);

				if (m_spriteDailyQuestBackground != null)
				{
					m_spriteDailyQuestBackground.SetSizeScale(vZeroSize);
					AnimateSpriteSizeScale.Do(m_spriteDailyQuestBackground, EZAnimation.ANIM_MODE.To, vHomeSize, new EZAnimation.Interpolator(EZAnimation.backOut), fDuration, fDelay);
					// Labels are staggered. The background grows over 1 second from t=0, the count
					// fades in from t=0.75, and the timer fades in from t=1.0.
					fDelay += fDuration * 0.75f;
				}

				if (m_labelDailyQuestCount != null)
				{
					m_labelDailyQuestCount.SetColorAlpha(0.0f);
					VelsaniaFade.DoAlpha(m_labelDailyQuestCount, EZAnimation.ANIM_MODE.To, 1.0f, new EZAnimation.Interpolator(EZAnimation.linear), fAnimLabelDuration, fDelay);
					fDelay += fAnimLabelDuration * 0.5f;
				}

				if (m_labelDailyQuestTimer != null)
				{
					m_labelDailyQuestTimer.SetColorAlpha(0.0f);
					VelsaniaFade.DoAlpha(m_labelDailyQuestTimer, EZAnimation.ANIM_MODE.To, 1.0f, new EZAnimation.Interpolator(EZAnimation.linear), fAnimLabelDuration, fDelay);
					fDelay += fAnimLabelDuration * 0.5f;
				}
			}
			else
			{
				// Hiding runs in reverse. The timer fades from t=0, the count from t=0.25, and the
				// background shrinks from t=0.5. The background object stays active.
				if (m_labelDailyQuestTimer != null)
				{
					VelsaniaFade.DoAlpha(m_labelDailyQuestTimer, EZAnimation.ANIM_MODE.To, 0.0f, new EZAnimation.Interpolator(EZAnimation.linear), fAnimLabelDuration, fDelay);
					fDelay += fAnimLabelDuration * 0.5f;
				}

				if (m_labelDailyQuestCount != null)
				{
					VelsaniaFade.DoAlpha(m_labelDailyQuestCount, EZAnimation.ANIM_MODE.To, 0.0f, new EZAnimation.Interpolator(EZAnimation.linear), fAnimLabelDuration, fDelay);
					fDelay += fAnimLabelDuration * 0.5f;
				}

				if (m_spriteDailyQuestBackground != null)
				{
					AnimateSpriteSizeScale.Do(m_spriteDailyQuestBackground, EZAnimation.ANIM_MODE.To, vZeroSize, new EZAnimation.Interpolator(EZAnimation.backIn), fDuration, fDelay);
				}
			}
		}
		else
		{
			// The instant show re-enables the quest button, which an animated show reaches through
			// this branch.
			if (bVisible)
			{
				m_buttonDailyQuest.SetControlEnabled(true);

				if (m_spriteDailyQuestBackground != null)
				{
					m_spriteDailyQuestBackground.SetSizeScale(m_spriteDailyQuestBackground.GetStartSizeScale());
					m_spriteDailyQuestBackground.gameObject.SetActive(true);
				}

				if (m_labelDailyQuestCount != null)
				{
					m_labelDailyQuestCount.SetColorAlpha(1.0f);
				}

				if (m_labelDailyQuestTimer != null)
				{
					m_labelDailyQuestTimer.SetColorAlpha(1.0f);
				}
			}
			else
			{
				if (m_spriteDailyQuestBackground != null)
				{
					m_spriteDailyQuestBackground.gameObject.SetActive(false);
				}
			}
		}
	}

	public void SetOnlineRewardData(OnlineRewardData pRewardData)
	{
		if (m_pOnlineRewardDataView != null)
		{
			// Once the controller reports every online reward completed, the view gets null data.
			if(SingletonComponent<OnlineRewardController>.GetInstance().IsCompleted())
			{
				pRewardData = null;
			}

			m_pOnlineRewardDataView.SetRewardData(pRewardData);
		}
	}

	protected void OnOnlineRewardChanged(RenrenorTriggerEvent pEvent)
	{
		UpdateOnlineRewardVisibility();

		OnlineRewardData pData = pEvent.GetParam<OnlineRewardData>(0);
		SetOnlineRewardData(pData);
	}

	protected void OnPopupOnSleep(RenrenorTriggerEvent pEvent)
	{
		if (m_pOnlineRewardDataView != null && m_pOnlineRewardDataView.gameObject.activeInHierarchy)
		{
			// Through ManagedExecute under a fixed key, the shake check runs 0.5 seconds after a
			// popup goes to sleep.
			Scheduler.ManagedExecute("ManagementMenu.CheckShakeOnlineRewardBox", CheckShakeOnlineRewardBox, 0.5f);
		}
	}

	/// <summary>
	/// Fired when the login reward is collected. The online reward view is re-evaluated, and the
	/// event is cancelled if the view is now showing.
	/// </summary>
	protected void OnDailyLoginCollected(RenrenorTriggerEvent pEvent)
	{
		UpdateOnlineRewardVisibility();

		if (m_pOnlineRewardDataView != null && m_pOnlineRewardDataView.gameObject.activeInHierarchy)
		{
			pEvent.Cancel();
		}
	}

	protected void CheckShakeOnlineRewardBox()
	{
		// The completed box shakes only when its data exists and is complete and IsFreePopup
		// reports true.
		if (m_pOnlineRewardDataView != null && m_pOnlineRewardDataView.GetRewardData() != null && m_pOnlineRewardDataView.GetRewardData().IsCompleted() && UIPopupManager.GetInstance().IsFreePopup())
		{
			DorvenexUtility.ShakeDailyBox(m_pOnlineRewardDataView.GetContentCompleted());
		}
	}

	protected void UpdateOnlineRewardVisibility()
	{
		if (m_pOnlineRewardDataView != null)
		{
			bool mayDisplay;

			// The online reward view hides while a login daily reward is pending. A handler is
			// attached, without duplicates, so the view is re-checked after collection.
			if (LoginDailyReward.GetInstance().HasReward())
			{
				RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnDailyLoginCollected, OnDailyLoginCollected);
				RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDailyLoginCollected, OnDailyLoginCollected);
				mayDisplay = false;
			}
			else
			{
				mayDisplay = true;
			}

			m_pOnlineRewardDataView.gameObject.SetActive(mayDisplay);
		}
	}

	/// <summary>
	/// Receiving data always shows the promotions button. The dot follows HasCollectable, and null
	/// data hides the dot.
	/// </summary>
	public void SetEventPromotionData(EventPromotionData pData)
	{
		if (m_buttonPromotions != null)
		{
			m_buttonPromotions.gameObject.SetActive(true);
		}

		if (m_spriteNotificationPromotion != null)
		{
			if (pData != null)
			{
				m_spriteNotificationPromotion.gameObject.SetActive(pData.HasCollectable());
			}
			else
			{
				m_spriteNotificationPromotion.gameObject.SetActive(false);
			}
		}

		StartCheckPromotion(pData);
	}

	protected void OnPromotionEventReceive(RenrenorTriggerEvent pEvent)
	{
		EventPromotionData pData = pEvent.GetParam<EventPromotionData>(0);
		SetEventPromotionData(pData);
	}

	/// <summary>
	/// Any running refresh is stopped first. A new one is scheduled only for an active event with
	/// nothing to collect, a positive server cooldown and an active menu.
	/// </summary>
	protected void StartCheckPromotion(EventPromotionData pData)
	{
		if (m_pCoroutinePromotionRefresh != null)
		{
			StopCoroutine(m_pCoroutinePromotionRefresh);
		}

		if (pData != null && pData.HasEvent())
		{
			if (!pData.HasCollectable() && WebServiceHandler.GetInstance().m_ServerDefs != null)
			{
				float fCooldown = WebServiceHandler.GetInstance().m_ServerDefs.GetPromotionCenterUpdateCooldown();
				if (fCooldown > 0.0f)
				{
					float fStartTime = pData.GetNextEventStartTime();
					// The wait is the next event start time plus the cooldown. A start time of 30
					// and a cooldown of 5 give 35.
					fCooldown = fStartTime + fCooldown;

					if (gameObject.activeSelf)
					{
						m_pCoroutinePromotionRefresh = StartCoroutine(_CheckPromotionRefresh(fCooldown));
					}
				}
			}
		}
	}

	protected IEnumerator _CheckPromotionRefresh(float fCooldown)
	{
		VelsaniaTimingChecker pVelsaniaTimingChecker = new VelsaniaTimingChecker();
		pVelsaniaTimingChecker.SetDelayRate(fCooldown);
		// Waits on a VelsaniaTimingChecker created with the cooldown as its delay rate.
		while (!pVelsaniaTimingChecker.MayEndFrame())
		{
			yield return null;
		}

		// The refresh is requested only once IsFreePopup reports true twice, 0.5 seconds apart.
		while (true)
		{
			yield return null;
			if (UIPopupManager.GetInstance().IsFreePopup())
			{
				yield return new WaitForSeconds(0.5f);
				if (UIPopupManager.GetInstance().IsFreePopup())
				{
					break;
				}
			}
		}

		SingletonComponent<EventPromotionController>.GetInstance().RequestState();
	}

	public void UpdateOtherMenu()
	{
		if (m_pAlignerOtherMenus == null)
		{
			return;
		}

		if (m_spriteOtherMenuBackground == null)
		{
			return;
		}

		Vector3 vContainerSize = m_pAlignerOtherMenus.GetSize();
		// The background height covers the items plus the container's local offset and 5 extra
		// units. Its width keeps the background's current width.
		vContainerSize += m_pAlignerOtherMenus.transform.localPosition;

		Vector2 vStartSize = m_spriteOtherMenuBackground.GetSize();
		vContainerSize.x = vStartSize.x;
		vContainerSize.y += 5.0f;

		m_spriteOtherMenuBackground.SetSize(vContainerSize);
	}

	public void OnClickUnlock(UIButton pButton)
	{
		RemoveNotification(pButton);
	}

	public void RemoveNotification(GameObject pGameObject)
	{
		if (pGameObject != null)
		{
			UIButton pButton = pGameObject.GetComponent<UIButton>();
			if (pButton != null)
			{
				RemoveNotification(pButton);
			}
			else
			{
				Debug.LogError("Couldn't find a UIButton in " + pGameObject.name + "! ManagementMenu notification on this object will not work!", pGameObject);
			}
		}
	}

	/// <summary>
	/// Unlocks the button's name in the shared locker and destroys its ".tNotification" child, if
	/// it has one.
	/// </summary>
	public void RemoveNotification(UIButton pButton)
	{
		if (pButton == null)
		{
			return;
		}

		string sItemName = pButton.name;
		// The locker is keyed by GameObject name, so buttons sharing a name share one notification
		// entry.
		GetOtherMenuLocker().Unlock(sItemName, true);
		Transform tNotificationIcon = pButton.GetTransform().Find(".tNotification");
		if (tNotificationIcon != null)
		{
			Destroy(tNotificationIcon.gameObject);
		}

		UpdateOtherMenuNotification();
	}

	public void AddNotification(GameObject pGameObject)
	{
		if (pGameObject != null)
		{
			UIButton pButton = pGameObject.GetComponent<UIButton>();
			if (pButton != null)
			{
				AddNotification(pButton);
			}
			else
			{
				Debug.LogError("Couldn't find a UIButton in " + pGameObject.name + "! ManagementMenu notification on this object will not work!", pGameObject);
			}
		}
	}

	public void AddNotification(UIButton pButton)
	{
		if (pButton == null)
		{
			return;
		}

		string sItemName = pButton.name;
		// Locks the button's name, then adds a dot only if no ".tNotification" child exists, so
		// repeated calls add one icon.
		GetOtherMenuLocker().Lock(sItemName);
		Transform tNotificationIcon = pButton.GetTransform().Find(".tNotification");

		if (tNotificationIcon == null && m_spriteOtherMenuNotification != null)
		{
			GameObject pPrefab = (GameObject)Instantiate(m_spriteOtherMenuNotification.gameObject);
			UISimpleSprite pNotificationIcon = pPrefab.GetComponent<UISimpleSprite>();
			tNotificationIcon = pNotificationIcon.GetTransform();
			tNotificationIcon.parent = pButton.GetTransform();
			tNotificationIcon.localScale = Vector3.one;
			pPrefab.name = ".tNotification";
			Vector3 vPos = Vector3.zero;
			Vector3 vButtonSize = pButton.GetSize();
			Vector3 vIconSize = m_spriteOtherMenuNotification.GetSize();
			// The icon is copied from m_spriteOtherMenuNotification and pinned to the top-right
			// corner. A 100×40 button with a 20×20 icon puts it at (40, 10).
			vPos.x = (vButtonSize.x * 0.5f) - (vIconSize.x * 0.5f);
			vPos.y = (vButtonSize.y * 0.5f) - (vIconSize.y * 0.5f);
			vPos.z = m_spriteOtherMenuNotification.GetTransform().localPosition.z;
			tNotificationIcon.localPosition = vPos;
			pPrefab.SetActive(true);
		}

		UpdateOtherMenuNotification();
	}

	/// <summary>
	/// Created on first use, so Add or Remove may be called before Awake has run.
	/// </summary>
	public RenrenorLocker GetOtherMenuLocker()
	{
		if (m_pOtherMenuLocker == null)
		{
			m_pOtherMenuLocker = new RenrenorLocker();
		}
		return m_pOtherMenuLocker;
	}

	/// <summary>
	/// The foldout's own dot shows while any entry is locked in the shared locker.
	/// </summary>
	public void UpdateOtherMenuNotification()
	{
		bool bVisible = false;

		if (GetOtherMenuLocker().IsLocked())
		{
			bVisible = true;
		}

		if (m_spriteOtherMenuNotification != null)
		{
			m_spriteOtherMenuNotification.gameObject.SetActive(bVisible);
		}
	}

	/// <summary>
	/// A non-empty reward list adds the dot and cancels the event. An empty or missing list removes
	/// the dot.
	/// </summary>
	protected void OnRewardCenterListReceive(RenrenorTriggerEvent pEvent)
	{
		RewardCenterItemData[] vData = pEvent.GetParam<RewardCenterItemData[]>(0);

		if (vData != null && vData.Length > 0)
		{
			AddNotification(m_buttonRewardCenter);
			pEvent.Cancel();
		}
		else
		{
			RemoveNotification(m_buttonRewardCenter);
		}
	}

	protected void TryRepairTrap()
	{
		BaseBuilding pBuilding = ManagementInputReceiver.GetInstance().GetSelectedBuilding();
		BaseBuilding[] vObject = { pBuilding };
		// TryRepairTrap is passed as its own retry callback after a purchase. A successful repair
		// keeps the options row and saves the buildings.
		bool bRepaired = DorvenexUtility.TryRepairTraps(vObject, TryRepairTrap);
		if (bRepaired)
		{
			UpdateBuildingMenu(true);
			BaseBuilding.SaveSceneBuildings();
		}
	}

	/// <summary>
	/// Repairs every repairable trap in the world, rebuilds the menu from scratch and saves the
	/// buildings.
	/// </summary>
	protected void TryRepairTrapAll()
	{
		BaseBuilding[] vObject = GameWorld.GetUnitsManager().GetBuildingsArray();
		bool bRepaired = DorvenexUtility.TryRepairTraps(vObject, TryRepairTrapAll);
		if (bRepaired)
		{
			UpdateBuildingMenu();
			BaseBuilding.SaveSceneBuildings();
		}
	}

	/// <summary>
	/// Parameter 0 is the completed flag and parameter 1 the hero type. Only a completed speedup
	/// refreshes the tired-hero notification.
	/// </summary>
	protected void OnHeroRestSpeedupFinish(RenrenorTriggerEvent pEvent)
	{
		bool bCompleted = pEvent.GetParam<bool>(0);
		HeroType eType = pEvent.GetParam<HeroType>(1);

		if(bCompleted)
			PushNotificationEvents.UpdateTiredHero();

		GenericPopup pGenericPopup = GenericPopup.Spawn();
		if (pGenericPopup != null)
		{
			string sText;
			if(bCompleted)
			{
				sText = Lokaki.GetText("ingui_1864");
			}
			else
			{
				sText = Lokaki.GetText("ingui_1865");
			}

			sText = sText.Replace("<HeroName>",Defs.GUI_LIGHT_YELLOW_COLOR + eType.GetEnumLokakiText() + "[#]");

			pGenericPopup.ShowConfirm(Lokaki.GetText("ingui_10"),sText);
		}
	}

	protected void OnVeteranPlayerLinkSend(RenrenorTriggerEvent pEvent)
	{
		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup != null)
		{
			string sText;
			bool bVeteran = pEvent.GetParam<bool>(0);
			bool bIsVeteran = Player.ChatRole.IsPatent("veteran");

			// Picks one of four texts from whether the event flags a veteran link and whether the
			// local player holds the veteran patent.
			if (bVeteran)
			{
				if (bIsVeteran)
				{
					sText = Lokaki.GetText("ingui_1759");
				}
				else
				{
					sText = Lokaki.GetText("ingui_1779");
				}
			}
			else
			{
				if (bIsVeteran)
				{
					sText = Lokaki.GetText("ingui_1760");
				}
				else
				{
					sText = Lokaki.GetText("ingui_1780");
				}
			}

			string sPlayerName;
			// Parameter 2 supplies the other player's name when present. Otherwise the integer id
			// in parameter 1 is shown as "id:" followed by the number.
			if (pEvent.HasParam<string>(2))
			{
				sPlayerName = pEvent.GetParam<string>(2);
			}
			else
			{
				int iPlayerID = pEvent.GetParam<int>(1);
				sPlayerName = "id:" + iPlayerID;
			}

			sText = sText.Replace("<PlayerName>", Defs.GUI_LIGHT_YELLOW_COLOR + sPlayerName + "[#]");
			pPopup.ShowConfirm(sText);
		}
	}

	/// <summary>
	/// Parameter 0 says whether the hero is owned, which picks the message. Parameter 1 names the
	/// hero.
	/// </summary>
	protected void OnHeroCoffeeBought(RenrenorTriggerEvent pEvent)
	{
		GenericPopup pPopup = GenericPopup.Spawn();
		if (pPopup != null)
		{
			bool bOwnedHero = pEvent.GetParam<bool>(0);
			HeroType eType = pEvent.GetParam<HeroType>(1);
			string sText;
			if (bOwnedHero)
			{
				sText = Lokaki.GetText("ingui_1941");
			}
			else
			{
				sText = Lokaki.GetText("ingui_1942");
			}

			sText = sText.Replace("<HeroName>", Defs.GUI_LIGHT_YELLOW_COLOR + eType.GetEnumLokakiText() + "[#]");
			pPopup.ShowConfirm(sText);
		}
	}

}

/*
 * Runs the shop popup. With no section chosen it shows the section buttons and a promotion banner.
 * Once a section is chosen, it fills a scroll list with pooled item views built from a cached
 * shopping catalogue and tags them as new or discounted. Buy clicks are routed by the item's enum
 * type to building placement, store purchases, rewarded ads, the offerwall, hard-to-soft currency
 * conversion, or shield and worker buys paid with cash. Resource counters are bound through player
 * change delegates in OnWake and unbound in OnSleep. The SSO mode decides whether purchase results
 * come from server replies, are applied locally, or both.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using KeepUpWithTheJonesTypes;
using System.Linq;
using System;
using Solmevio.AdSystem;

/// <summary>
/// The overridden hooks split the work. Awake prepares pools and event visuals, Start creates the
/// banner countdown timer, and OnWake binds resource counters. AfterWake loads the catalogue,
/// OnSleep unbinds counters and places a pending building, and OnClose persists shop-visit changes.
/// </summary>
public class ShoppingPopup : BeltaroFullPopup
{
	/// <summary>
	/// Root of the section chooser; SetSection activates it only for SHOPPING_SECTION.None.
	/// </summary>
	[SerializeField]
	protected GameObject m_pSelectSection;
	/// <summary>
	/// Root of the item list view; SetSection activates it for every section other than None.
	/// </summary>
	[SerializeField]
	protected GameObject m_pSelectItem;

	[SerializeField]
	protected SpriteText m_labelTitle;
	[SerializeField]
	protected SpriteText m_labelSectionInfo;

	/// <summary>
	/// Section button transforms. UpdateSectionTags maps index i to SHOPPING_SECTION value i + 1,
	/// so the array order must follow the enum after its first value.
	/// </summary>
	[SerializeField]
	protected Transform[] m_vSections;
	[SerializeField]
	protected GameObject m_pBackButton;

	/// <summary>
	/// Each resource label is paired with a bar. The bars show the amount divided by the player's
	/// maximum for that resource.
	/// </summary>
	[SerializeField]
	protected SpriteText m_labelToriumAmount;
	[SerializeField]
	protected UIProgressBar m_barToriumAmount;
	[SerializeField]
	protected SpriteText m_labelNanoAmount;
	[SerializeField]
	protected UIProgressBar m_barNanoAmount;
	[SerializeField]
	protected SpriteText m_labelCashAmount;

	/// <summary>
	/// Holds the pooled item views. Several methods cast every entry to ShoppingItemViewContainer,
	/// so nothing else should be added to it.
	/// </summary>
	[SerializeField]
	protected UIScrollList m_listShoppingItems;

	/// <summary>
	/// Tag pools used for section buttons; item views show their own new tag.
	/// </summary>
	[SerializeField]
	protected SpawnPool m_pDiscountTagPool;
	[SerializeField]
	protected SpawnPool m_pNewTagPool;

	/// <summary>
	/// Most sections fill the list from the single-item pool and Bank uses the double-item pool.
	/// The big single view is used only for the starter pack while in Bank.
	/// </summary>
	[SerializeField]
	protected SpawnPool m_pSingleItemViewPool;
	[SerializeField]
	protected SpawnPool m_pSingleItemBigViewPool;
	[SerializeField]
	protected SpawnPool m_pDoubleItemViewPool;

	/// <summary>
	/// Built in Awake in the order single, big single, double. It is used to hide prefabs, despawn
	/// everything and destroy prefabs; null entries are skipped each time.
	/// </summary>
	protected SpawnPool[] m_vItemPools;

	[SerializeField]
	protected UITiledSprite m_imgBottomDivider;

	[SerializeField]
	protected SimpleSprite m_imgStoreBanner;

	[SerializeField]
	protected UITiledSprite m_pBackground;


	//Event
	[SerializeField]
	protected GameObject m_pEventTop;
	/// <summary>
	/// Shown only in event UI, and only while the current section is neither None nor Bank.
	/// </summary>
	[SerializeField]
	protected GameObject m_pEventBottom;
	/// <summary>
	/// Activated in Awake when the event UI is on; null entries are skipped.
	/// </summary>
	[SerializeField]
	protected GameObject[] m_vEventSectionDecoration;
	[SerializeField]
	protected SpriteRoot m_imgResourcesBackground;


	/// <summary>
	/// Countdown label for a timed promotion, refreshed from Update through
	/// UpdatePromotionTimeLeft.
	/// </summary>
	[SerializeField]
	private SpriteText m_lblBannerTimeLeft;

	/// <summary>
	/// Created in Start; Update refreshes the countdown only when its MayEndFrame returns true.
	/// </summary>
	private VelsaniaTimingChecker m_pRemainingTimeTimer;


	//Logic parameter
	protected Vector3 m_vImageFinalSizeThorium;
	protected Vector3 m_vImageFinalSizeNano;

	/// <summary>
	/// Current section. None means the chooser is showing; OnClickBack, RefreshSection and the
	/// double-view choice all branch on it.
	/// </summary>
	protected SHOPPING_SECTION m_eSection;
	/// <summary>
	/// Catalogue loaded lazily by InitShoppingDatas; it stays null until the first call that needs
	/// it.
	/// </summary>
	protected ShoppingInfo[] m_vShoppingInfo;
	/// <summary>
	/// Building picked in OnClickBuy. Its placement is postponed to OnSleep, so the tower is
	/// created after the popup has gone to sleep.
	/// </summary>
	protected ShoppingInfo m_pInfoToBuyOnClose;

	/// <summary>
	/// Item to scroll to once its section has loaded. Set by Open(Enum) and cleared in OnSleep.
	/// </summary>
	protected System.Enum m_eInfoToFocus;

	protected ShoppingItemViewContainer m_pShoppingItemToFocus;

	/// <summary>
	/// Mirrors the last SetLockItem call so IsLockItem can report it.
	/// </summary>
	protected bool m_bLockItem;

	/// <summary>
	/// Starter pack found by InitShoppingDatas. FilterSection keeps it out of the normal list, and
	/// OnPackRequested can insert it at the top instead.
	/// </summary>
	protected ShoppingPackInfo m_pStarterPackInfo;

	/// <summary>
	/// Paging control, cleared on every section change and rebuilt with 3 at the end of
	/// _SetSection.
	/// </summary>
	[SerializeField]
	protected ShoppingPaging m_pPages;

	/// <summary>
	/// Item waiting for a cash confirmation (shield or worker). It is read by ShowConfirBuyHC and
	/// OnConfirmBuyWithHC, and sent with the shield purchase trigger.
	/// </summary>
	private ShoppingInfo m_pCurrentInfo;

	/// <summary>
	/// Local offsets for a discount tag, used when the tag is parented to an item view or to a
	/// section button.
	/// </summary>
	private readonly Vector3 m_vDISCOUNT_TAG_POSITION_SHOPPING_ITEM = new Vector3(40, 48, -2);
	private readonly Vector3 m_vDISCOUNT_TAG_POSITION_SECTION = new Vector3(38, -10, -2);

	/// <summary>
	/// Local offsets for a new tag, used when the tag is parented to an item view or to a section
	/// button.
	/// </summary>
	private readonly Vector3 m_vNEW_TAG_POSITION_SHOPPING_ITEM = new Vector3(-47, 144, -2);
	private readonly Vector3 m_vNEW_TAG_POSITION_SECTION = new Vector3(-49, 32, -2);

	/// <summary>
	/// Frame-budget timer. _SetSection resets it with UpdateTimer and yields a frame whenever
	/// MayEndFrame returns true, so spawning a long list is spread over several frames.
	/// </summary>
	protected VelsaniaTimingChecker m_pTimer;

	protected override void Awake()
	{
        m_pTimer = new VelsaniaTimingChecker();

		base.Awake();

		// Collects the three view pools so later loops can treat them together. A pool missing
		// from the inspector stays as a null entry.
		m_vItemPools = new SpawnPool[]
		{
			m_pSingleItemViewPool,
			m_pSingleItemBigViewPool,
			m_pDoubleItemViewPool
		};
		if (m_pDiscountTagPool != null)
		{
			m_pDiscountTagPool.GetPrefab().SetActive(false);
		}

		if (m_pNewTagPool != null)
		{
			m_pNewTagPool.GetPrefab().SetActive(false);
		}


		for (int i = 0; i < m_vItemPools.Length; ++i)
		{
			if (m_vItemPools[i] != null)
			{
				m_vItemPools[i].GetPrefab().SetActive(false);
			}
		}

		// The event UI switches the tiled background to state 1, shows the top banner and section
		// decorations, and tints the resource panel with a fixed colour. The normal UI hides both
		// event overlays.
		if (DorvenexUtility.IsEventUI())
		{
			if (m_pBackground != null)
			{
				m_pBackground.defaultState = 1;
			}
			if (m_pEventTop != null)
			{
				m_pEventTop.SetActive(true);
			}
			for (int i = 0; i < m_vEventSectionDecoration.Length; ++i)
			{
				if (m_vEventSectionDecoration[i] != null)
				{
					m_vEventSectionDecoration[i].SetActive(true);
				}
			}

			if (m_imgResourcesBackground != null)
			{

				m_imgResourcesBackground.color = new Color(129f / 255f, 160f / 255f, 196f / 255f);
			}



		}
		else
		{
			if (m_pEventTop != null)
			{
				m_pEventTop.SetActive(false);
			}
			if (m_pEventBottom != null)
			{
				m_pEventBottom.SetActive(false);
			}
		}
	}

	protected override void Start()
	{
		base.Start();

		// The countdown timer exists only after Start; Update relies on it, and Unity runs Start
		// before the first Update.
		m_pRemainingTimeTimer = new VelsaniaTimingChecker();	
		m_pRemainingTimeTimer.SetDelayRate(1.0f);

		if (m_labelSectionInfo != null)
		{
			m_labelSectionInfo.color = Defs.GUI_LIGHT_YELLOW_COLOR;
		}
	}

	protected override void OnWake()
	{
		// Subscribes to the three change delegates and pushes the current values at once, so the
		// labels are correct before any change arrives. If player data is null, nothing is bound.
		PlayerInfo pPlayerData = Player.GetInstance().GetData();
		if (pPlayerData != null)
		{
			pPlayerData.AddThoriumChangeDel(OnChangeThorium);
			pPlayerData.AddNanoChangeDel(OnChangeNano);
			pPlayerData.AddCashChangeDel(OnChangeCash);

			SetThoriumAmount(pPlayerData.GetThorium());
			SetNanoAmount(pPlayerData.GetNano());
			SetCashAmount(pPlayerData.GetCash());
		}

		base.OnWake();
	}

	protected override void AfterWake()
	{
		// The catalogue is loaded without forcing, so a catalogue cached from an earlier opening
		// is reused. The hero-coffee listener registered here is removed in OnClose through
		// RemoveEvent(this).
		DorvenexUtility.RemainPopupTextureShopping();

		base.AfterWake();

		InitShoppingDatas(false);
		
		m_pShoppingItemToFocus = null;

		Resources.UnloadUnusedAssets();

		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroCoffeeBought, OnHeroCoffeeBought);
	}

	protected override void OnClose()
	{
		base.OnClose();

		// Refreshes the management menu's shop icon and fires the exit analytics.
		ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		if (pManagementMenu != null)
		{
            pManagementMenu.SetShopNotificationIconVisible();
		}

		EventsHelper.OnExitShop();
		EventsHelper.OnShopExited();

		if (Player.GetInstance().GetData() != null)
		{
			// Visited-section flags are changed by SetVisitedSection. They are saved and synced
			// with the server only when the visit data reports a change.
			ShopVisitData pShopVisitData = Player.GetInstance().GetData().GetShopVisitData();

			if (pShopVisitData != null)
			{
				if (pShopVisitData.HasChanged())
				{
					Player.SerializePlayer();
					WebServiceHandler.GetInstance().SyncServer(-1, null);
				}
			}
		}

        RenrenorTriggerManager.RemoveEvent(this);
	}

	protected override void OnSleep()
	{
		base.OnSleep();

		// Unbinds the delegates added in OnWake. Unlike OnWake, there is no null check on player
		// data here.
		Player.GetInstance().GetData().RemoveThoriumChangeDel(OnChangeThorium);
		Player.GetInstance().GetData().RemoveNanoChangeDel(OnChangeNano);
		Player.GetInstance().GetData().RemoveCashChangeDel(OnChangeCash);

        ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
        if (pManagementMenu != null)
        {
            pManagementMenu.SetShopNotificationIconVisible();
        }

		// Clears any current selection before CreateTower, so building placement starts from a
		// fresh input state. It then finishes the tutorial steps that wait for a building to
		// appear.
		if (m_pInfoToBuyOnClose != null)
		{
			ManagementInputReceiver.GetInstance().CancelSelection();
			ManagementInputReceiver.GetInstance().CreateTower((BUILDING_TYPE)m_pInfoToBuyOnClose.GetEnumType());

			TutorialBaseManagement.Finish(
				"BuildNanoExtractor_WaitAppearBuilding",
				"BuildNanoWarehouse_WaitAppearBuilding",
				"BuildBotFactory_WaitAppearBuilding",
				"BuildHeroesHall_WaitAppearBuilding"
			);

			m_pInfoToBuyOnClose = null;
		}

		// Unlocks items and clears the focus target, so the next opening starts unlocked and
		// without a scroll target.
		SetLockItem(false);
		m_eInfoToFocus = null;

		// Emptying the list is handed to the scheduler instead of being run inline.
		Scheduler.Execute(ClearShoppingList, null);
	}

	protected override void Update()
	{
		base.Update();

		// The countdown is refreshed only while the banner is visible and the label is assigned.
		// Its rate is limited by the one-second timer.
		if (!m_imgStoreBanner.IsHidden() && m_lblBannerTimeLeft != null && m_pRemainingTimeTimer.MayEndFrame())
		{
			UpdatePromotionTimeLeft();
		}
	}

	protected override float GetShowAnimDur()
	{
		return base.GetShowAnimDur();
	}

	protected override float GetHideAnimDur()
	{
		return base.GetHideAnimDur();
	}

	/// <summary>
	/// The device back button behaves exactly like the on-screen back button.
	/// </summary>
	protected override void OnInputBack()
	{
		OnClickBack();
	}

	protected void OnClickRecommended()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		SetSection(SHOPPING_SECTION.Recommended);
	}

	protected void OnClickAttack()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		SetSection(SHOPPING_SECTION.Attack);
	}

	protected void OnClickProduction()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		SetSection(SHOPPING_SECTION.Production);
	}

	protected void OnClickBank()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		SetSection(SHOPPING_SECTION.Bank);


		EventsHelper.OnEnterShop("From Shop");
	}

	protected void OnClickDefense()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		SetSection(SHOPPING_SECTION.Defense);
	}

	protected void OnClickShield()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");

		SetSection(SHOPPING_SECTION.Shield);
	}

	protected void OnClickBack()
	{
		// At the chooser, back closes the popup; inside a section, it returns to the chooser.
		// OnShopExited fires on both paths.
		if (m_eSection == SHOPPING_SECTION.None)
		{
			Close();
		}
		else
		{
			SetSection(SHOPPING_SECTION.None);

			EventsHelper.OnExitShop();
		}

		EventsHelper.OnShopExited();
		VelsaniaAudioList.GetInstance().Play("Click_Negative");
	}

	private void OnConfirmHardToSoftPurchaseResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// Releases the input lock that OnClickBuy set before sending the conversion request.
		UIManager.instance.UnlockInput();

		System.Collections.Hashtable resultHash = resultJson.GetHastable("result");
		if (passed == 0)
		{
			Debug.Log(resultHash["msg"].ToString());
		}
		else
		{
			// The reply carries new totals: elixir goes to nano, gold to thorium, and preemium to
			// cash. They are compared with local values before those are overwritten.
			int elixir = int.Parse(resultHash["elixir"].ToString());
			int gold = int.Parse(resultHash["gold"].ToString());
			int cash = int.Parse(resultHash["preemium"].ToString());

			string msg;
			string title = Lokaki.GetText("Shop_ResourceBought_Title");
			var resType = RESOURCE_TYPE.Undefined;
			int changeIt = 0;
			// Thorium is checked first. For example, a local thorium of 1000 and a reply of 5000
			// give changeIt = 4000 for Thorium, and nano is not examined.
			if (gold != Player.GetInstance().GetData().GetThorium())
			{
				changeIt = Mathf.Abs(gold - Player.GetInstance().GetData().GetThorium());
				resType = RESOURCE_TYPE.Thorium;
			}
			else if (elixir != Player.GetInstance().GetData().GetNano())
			{
				changeIt = Mathf.Abs(elixir - Player.GetInstance().GetData().GetNano());
				resType = RESOURCE_TYPE.Nano;
			}

			if (resType != RESOURCE_TYPE.Undefined)
			{
				// Cash spent is the absolute difference in cash. For example, a local 300 and a
				// reply of 250 give 50.
				int sendCash = Mathf.Abs(cash - Player.GetInstance().GetData().GetCash());
				Color resCol = DorvenexUtility.GetResourceColor(resType);
				Color cashCol = DorvenexUtility.GetResourceColor(RESOURCE_TYPE.Cash);
				// Each placeholder is replaced by a colour-prefixed value closed with "[#]".
				msg = Lokaki.GetText("Shop_ResourceBoughtDescription").Replace("<ResourceAmount>", resCol + UtilityScript.ThousandFormat(changeIt) + "[#]").Replace("<ResourceName>", resCol + UtilityScript.GetEnumLokakiText(resType) + "[#]").Replace("<CurrencyAmount>", cashCol + UtilityScript.ThousandFormat(sendCash) + "[#]").Replace("<CurrencyName>", cashCol + UtilityScript.GetEnumLokakiText(RESOURCE_TYPE.Cash) + "[#]");


				GenericPopup pGenericPopup = GenericPopup.Spawn();
				if (pGenericPopup != null)
				{
					pGenericPopup.ShowConfirm(
						title,
						msg,
						null
					);
				}
			}

			// Totals are written only after the message is built, because the differences above
			// read the old local values.
			Player.GetInstance().GetData().SetNano(elixir);
			Player.GetInstance().GetData().SetThorium(gold);
			Player.GetInstance().GetData().SetCash(cash);

			// The filling sound and item refresh run only on the success message, while the totals
			// are applied for any passed reply.
			if (resultHash["msg"].ToString() == "RES_OPERATION_SUCCESS")
			{
				VelsaniaAudioList.GetInstance().Play("UI_FillingBar");
				RefreshSection();
			}
		}
	}

	/// <summary>
	/// Turns the shield on for the given seconds and tells the push-notification events about it.
	/// </summary>
	private static void ShieldPurchaseConfirmed(int iShieldSecond)
	{
		Player.GetInstance().GetData().SetShieldStatus(true, iShieldSecond);

		PushNotificationEvents.ActiveShield(true);
	}

	private void OnShieldPurchased(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// Only the OLD SSO mode reads the reply. There, the server totals are applied before the
		// passed flag is checked, so a failed reply still overwrites local resources.
		int SSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
		if (SSO == (int)SSO_USER.OLD)
		{
			System.Collections.Hashtable resultHash = resultJson.GetHastable("result");
			Player.GetInstance().GetData().SetNano(int.Parse(resultHash["elixir"].ToString()));
			Player.GetInstance().GetData().SetThorium(int.Parse(resultHash["gold"].ToString()));
			Player.GetInstance().GetData().SetCash(int.Parse(resultHash["preemium"].ToString()));

			if (passed == 0)
			{
				Debug.Log(resultHash["msg"].ToString());
				return;
			}
			else
			{
				if (resultHash["msg"].ToString() == "RES_OPERATION_SUCCESS")
				{
					ShieldPurchaseConfirmed(int.Parse(resultHash["shield_time"].ToString()));
					Close();
				}
			}
		}

		// The trigger is reached in every mode except an OLD reply with passed == 0.
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPlayerShieldPurchase, m_pCurrentInfo);
	}

	public static void OnStarterPackPurchased()
	{
		// Reads the cash catalogue entry at index 8. Its second data field is parsed into a worker
		// count and shield seconds, which are granted here.
		ShoppingInfo pPackInfo = GameDataReader.GetShoppingInfo(RESOURCE_TYPE.Cash, 8);
		if (pPackInfo != null)
		{
			int iWorkerAmount, iShieldSecond, iCash;
			String sName;

			DorvenexUtility.GetStarterPackInfo(pPackInfo.GetData2(), out iWorkerAmount, out iShieldSecond, out iCash, out sName);

			GiveWorkers(iWorkerAmount);
			ShieldPurchaseConfirmed(iShieldSecond);
            EventsHelper.OnBuyWorker();
            EventsHelper.OnBuyShield(iShieldSecond, 0);

			// If the shop popup exists and knows a starter pack, the first list entry holding that
			// pack's info, compared by reference, is removed from the list.
			ShoppingPopup pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>(true);
			if (pShoppingPopup != null && pShoppingPopup.m_pStarterPackInfo != null)
			{
				for (int i = 0; i < pShoppingPopup.m_listShoppingItems.Count; ++i)
				{
					IUIListObject pListObject = pShoppingPopup.m_listShoppingItems.GetItem(i);
					if (pListObject is ShoppingItemViewContainer)
					{
						ShoppingItemViewContainer pItemContainer = (ShoppingItemViewContainer)pListObject;
						if (pItemContainer.GetShoppingInfo() == pShoppingPopup.m_pStarterPackInfo.GetShoppingInfo())
						{
							pItemContainer.RemoveFromList();
							break;
						}
					}
				}
			}
		}
	}

	public static void OnWorkerPackPurchased()
	{
		// Grants one worker and closes the shop popup if it exists.
		GiveWorkers(1);
        EventsHelper.OnBuyWorker(-1);

		ShoppingPopup pShoppingPopup = UIPopupManager.GetPopup<ShoppingPopup>(true);
		if (pShoppingPopup != null)
		{
			pShoppingPopup.Close();
		}
	}

	public static void GiveWorkers(int iAmount)
	{
		// Raises the stored worker count by iAmount. For example, 2 gives count + 2 and two
		// SpawnWorker calls. Workers are spawned and the narrator plays only when a game world
		// exists.
		Player.GetInstance().GetData().SetWorkerAmount(Player.GetInstance().GetData().GetWorkerAmount() + iAmount);

		if (GameWorld.HasInstance())
		{
			for (int i = 0; i < iAmount; ++i)
			{
				GameWorld.GetInstance().SpawnWorker();
			}

			VelsaniaAudioList.GetInstance().Play("Narrator_WorkerArrived");
		}
	}

	private void WorkerPurchaseConfirmed()
	{
		GiveWorkers(1);

		Close();
	}

	/// <summary>
	/// Analytics events pushed after a successful worker purchase and then cleared; m_pShop is the
	/// listener for the current store purchase.
	/// </summary>
	private RenrenorAnalyticEvent m_pFlurryFillStorageEvent;
	private RenrenorAnalyticEvent m_pFlurrySoftCurrencyEvent;
	private RenrenorAnalyticEvent m_pFlurryBuyWithGemEvent;
	private ShoppingEventListener m_pShop;
	private void OnWorkerPurchased(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		int SSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
		if (SSO == (int)SSO_USER.OLD)
		{
			// As with the shield reply, the totals are applied before the passed check. Both
			// analytics events are cleared on failure and after a passed reply.
			System.Collections.Hashtable resultHash = resultJson.GetHastable("result");
			Player.GetInstance().GetData().SetNano(int.Parse(resultHash["elixir"].ToString()));
			Player.GetInstance().GetData().SetThorium(int.Parse(resultHash["gold"].ToString()));
			Player.GetInstance().GetData().SetCash(int.Parse(resultHash["preemium"].ToString()));

			
			if (passed == 0)
			{
				Debug.Log(resultHash["msg"].ToString());
				m_pFlurrySoftCurrencyEvent = m_pFlurryFillStorageEvent = null;
			}
			else
			{
				if (resultHash["msg"].ToString() == "RES_OPERATION_SUCCESS")
				{
					WorkerPurchaseConfirmed();
					RefreshSection();
					if (m_pFlurryFillStorageEvent != null)
					{
						m_pFlurryFillStorageEvent.PushLog();
					}
					if (m_pFlurrySoftCurrencyEvent != null)
					{
						m_pFlurrySoftCurrencyEvent.PushLog();
					}
				}
				m_pFlurrySoftCurrencyEvent = m_pFlurryFillStorageEvent = null;
			}
		}
	}

    public void OnBuyPackConfirm()
    {
        // Runs the purchase 0.1 seconds later. Invoke looks the method up by name, so renaming
        // _OnBuyPackConfirm breaks this call.
        Invoke("_OnBuyPackConfirm", 0.1f);
    }

    public void _OnBuyPackConfirm()
    {

        // Does nothing if OnCompletePurchase has already cleared the listener.
        if (m_pShop != null)
        {
            m_pShop.DoBuy();
            VelsaniaAudioList.GetInstance().Play("Shop_OnBuyHC");
        }
        
    }

	public void OnClickBuy(ShoppingInfo pInfo)
	{
		// Branches on the enum type stored in the catalogue entry. Entries whose type matches no
		// branch are ignored.
		int SSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
		System.Enum eEnumType = pInfo.GetEnumType();

		if (eEnumType is BUILDING_TYPE)
		{
            OnAnalyticsEventClick("Buy Click " + ((BUILDING_TYPE)eEnumType).ToString());

			// The building is only remembered and the section marked visited; OnSleep places it
			// after Close.
			m_pInfoToBuyOnClose = pInfo;
			SetVisitedSection(pInfo.GetShoppingSection(), true);
			TutorialBaseManagement.Finish(
				"BuildNanoExtractor_WaitPurchaseItem",
				"BuildNanoWarehouse_WaitPurchaseItem",
				"BuildBotFactory_WaitPurchaseItem",
				"BuildHeroesHall_WaitPurchaseItem"
			);
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
			Close();
		}
		else if (eEnumType is RESOURCE_TYPE)
		{
			RESOURCE_TYPE eType = (RESOURCE_TYPE)pInfo.GetEnumType();
			if (eType == RESOURCE_TYPE.FreeCash)
			{
                OnAnalyticsEventClick("Buy Click " + ((RESOURCE_TYPE)eEnumType).ToString());

				RenrenorOfferWall.ShowOfferwall("Store");
			}
			else if (eType == RESOURCE_TYPE.AdCash)
			{
				// Placement name used here for the availability check and the ad call, and by Open
				// when preloading.
				string sPoint = "FreeCrystal";

				// VALIDATE
				if (RenrenorDirect.Ads.AreAdsAvailable(sPoint))
				{
					bool bStarted = false;
					// When the ad finishes, OfferFreeCrystals opens with RemoveFreeCrystal as its
					// close callback. An abort shows the aborted popup, and any other result shows
					// the no-ads popup.
					bStarted = RenrenorDirect.Ads.ShowAd(sPoint, (eAdResult) =>
					{
						if (eAdResult == RenrenorAdSystem.AdResult.FINISHED)
						{
							OfferFreeCrystals pFreeCrystal = UIPopupManager.GetPopup<OfferFreeCrystals>(false);
							if (pFreeCrystal != null)
							{
								pFreeCrystal.Open();
								pFreeCrystal.SetCloseDelegate(RemoveFreeCrystal);
							}
						}
						else if (eAdResult == RenrenorAdSystem.AdResult.ABORTED)
						{
							AdSystemHelper.ShowPopupAdAborted(null);
						}
						else
						{
							AdSystemHelper.ShowPopupNoAdsAvailable(null);
						}
					});

					// The wait coroutine starts only if ShowAd reports that the ad began.
					if (bStarted)
					{
						StartCoroutine(AdSystemHelper.WaitForAds());
					}

				}
				else
				{
					AdSystemHelper.ShowPopupNoAdsAvailable(null);
				}
			}
			else if (eType == RESOURCE_TYPE.Cash || eType == RESOURCE_TYPE.CarrierBilling)
			{
				// The first ';' field of the data is the cash amount, so "500;..." gives 500. A
				// negative value sends the player to the offerwall, and a non-numeric field makes
				// int.Parse throw.
				int iCash = int.Parse(pInfo.GetData().Split(';')[0]);

				OnAnalyticsEventClick("Buy Click " + ((RESOURCE_TYPE)eEnumType).ToString());

				if (iCash < 0)
				{
					RenrenorOfferWall.ShowOfferwall("Store");
				}
				else
				{
					// The listener calls OnCompletePurchase when the store flow ends. The buy
					// itself starts after the short delay in OnBuyPackConfirm.
					m_pShop = new ShoppingEventListener(pInfo.GetCurrentProductName(), OnCompletePurchase);
					OnBuyPackConfirm();

				}
			}
			else if (UIManager.instance.IsInputLocked())
			{
				// do nothing
			}
			else
			{
                UIManager.instance.LockInput();

                OnAnalyticsEventClick("Buy Click HC to SC");

				VelsaniaAudioList.GetInstance().Play("Click_Positive");

				// The data holds a price as a float. It is turned into a storage percentage, and
				// that percentage is what the server converts.
				float fPrice = pInfo.GetData().ToFloat();
				int iSoftCurrentPercentage = DorvenexUtility.GetResourcePercentage(eType, fPrice);

                EventsHelper.FillStorageEvent(eType, fPrice, "Shop");

				int iAmount = DorvenexUtility.CalcResourceToGems(eType, iSoftCurrentPercentage);
				// OLD and TRANSITION send the same request. Any other mode unlocks input at once
				// and converts nothing.
				if (SSO == (int)SSO_USER.OLD)
				{
					WebServiceHandler.GetInstance().ConvertHardToSoftCurrency(iSoftCurrentPercentage, eType, OnConfirmHardToSoftPurchaseResponse);
				}
				else if (SSO == (int)SSO_USER.TRANSITION)
				{
					WebServiceHandler.GetInstance().ConvertHardToSoftCurrency(iSoftCurrentPercentage, eType, OnConfirmHardToSoftPurchaseResponse);
				}
				else
				{
					UIManager.instance.UnlockInput();
				}
			}
		}
		else if (eEnumType is SHOPPING_MISC)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");

			SHOPPING_MISC eType = (SHOPPING_MISC)eEnumType;

            OnAnalyticsEventClick("Buy Click " + eType);

			// Shield and worker items both go through the cash confirmation popup; other misc
			// types only play the sound.
			if (eType == SHOPPING_MISC.Shield)
			{
				m_pCurrentInfo = pInfo;
				ShowConfirBuyHC();
			}
			else if (eType == SHOPPING_MISC.Worker)
			{
				m_pCurrentInfo = pInfo;
				ShowConfirBuyHC();
			}
		}
		else
		{
			// nothing
		}
	}

	/// <summary>
	/// Static flag read and reset by OnCompletePurchase, so it applies to one purchase only.
	/// </summary>
	public static bool m_PuchaseCanceledByUser = false;
	public void OnCompletePurchase()
	{
		// m_pShop must still be set here; OnDestroy is the only other place that clears it.
		m_pShop.Clear();
		m_pShop = null;
		RefreshSection();
		/*
		 * Trigger the cancelation of the IAP
		 */
		if (m_PuchaseCanceledByUser)
		{
            OfferTriggerEvents.OnIAPCancel();
		}
		m_PuchaseCanceledByUser = false;
	}

    private void OnClickBanner(ref POINTER_INFO ptr)
    {
		// Only press events act. When the offer popup is available, the banner opens the FreeCash
		// item and reloads itself; otherwise it runs the promotion's action.
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			if (RenrenorOfferWall.IsOfferPopupAvailable())
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive2");
				Open(RESOURCE_TYPE.FreeCash);

				LoadBanner();
			}
			else
			{
				PromotionsManager.ActionType_e bannerCmd = PromotionsManager.GetInstance().SalesAction;

				DoBannerAction(bannerCmd);
			}
		}
    }

	private void ShowConfirBuyHC()
	{
		if (m_pCurrentInfo != null)
		{
			System.Enum eType = m_pCurrentInfo.GetEnumType();
			if (eType is SHOPPING_MISC)
			{
				SHOPPING_MISC eItem = (SHOPPING_MISC)m_pCurrentInfo.GetEnumType();

				// The shield uses its listed price, while the worker price depends on how many
				// workers the player has. Both then get the discount factor.
				int iNormalPrice = 0;

				if (eItem == SHOPPING_MISC.Shield)
				{
					iNormalPrice = m_pCurrentInfo.GetItemPrice();
				}
				else if (eItem == SHOPPING_MISC.Worker)
				{
					int iWorkerAmount = Player.GetInstance().GetData().GetWorkerAmount();
					iNormalPrice = DorvenexUtility.GetWorkerPrice(m_pCurrentInfo.GetData(), iWorkerAmount);
				}

				int iPrice = DorvenexUtility.ApplyPriceDiscount(iNormalPrice, DorvenexUtility.GetShoppingInfoFinalPriceFactor(m_pCurrentInfo));

				if (Player.HasCash(iPrice))
				{
					if (eItem == SHOPPING_MISC.Shield)
					{
						// The duration is shown as whole days using format "0", which rounds, so
						// 1.6 days displays as 2.
						int iDuration = DorvenexUtility.GetShieldDuration(m_pCurrentInfo.GetData());
						TimeSpan pDeltaTimeSpan = new TimeSpan(DorvenexUtility.SecondsToTick(iDuration));

						String sDuration = Lokaki.GetText("Generic_Day_Counter").Replace("<value>", pDeltaTimeSpan.TotalDays.ToString("0"));
						String sItem = Lokaki.GetText("ShoppingItem_Shield_Description").Replace("<Duration>", sDuration);
						String sMessage = Lokaki.GetText("Generic_Confirm_Purchase_Description").Replace("<Value>", DorvenexUtility.GetResourceColor(RESOURCE_TYPE.Cash) + UtilityScript.ThousandFormat(iPrice) + "[#]").Replace("<Item Name>", Defs.GUI_LIGHT_YELLOW_COLOR + sItem + "[#]");

						GenericPopup
							.Spawn()
							.ShowYesCancel(
								sItem,
								sMessage,
								OnConfirmBuyWithHC,
								OnCancelBuyWithHC,
								Lokaki.GetText("Shop_Popup_ConfirmPurchase_ConfirmButton_Text"),
								Lokaki.GetText("Shop_Popup_ConfirmPurchase_CancelButton_Text")
							);
					}
					else if (eItem == SHOPPING_MISC.Worker)
					{
						string sItem = Lokaki.GetText("SHOPPING_ITEM_WORKER_1_DESCRIPTION");
						string sMessage = Lokaki.GetText("Shop_Purchase_PopUp_Description").Replace("<Value>", UtilityScript.ThousandFormat(iPrice));

						GenericPopup
							.Spawn()
							.ShowYesCancel(
								sItem,
								sMessage,
								OnConfirmBuyWithHC,
								OnCancelBuyWithHC,
								Lokaki.GetText("Shop_Popup_ConfirmPurchase_ConfirmButton_Text"),
								Lokaki.GetText("Shop_Popup_ConfirmPurchase_CancelButton_Text")
							);
					}

				}
				else
				{
					// Without enough cash, the player gets a prompt carrying the needed price.
					DorvenexUtility.ShowConfirmGoToShopping(iPrice);
				}
			}
		}
	}

	private void OnCancelBuyWithHC()
	{
		// Do Nothing
	}

	private void OnConfirmBuyWithHC()
	{
		if (m_pCurrentInfo != null)
		{
			System.Enum eType = m_pCurrentInfo.GetEnumType();

			int SSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();

			// Copied to a local so the rest of the method works on the info captured at
			// confirmation time.
			ShoppingInfo pInfo = m_pCurrentInfo;

			if (eType is SHOPPING_MISC)
			{
				SHOPPING_MISC eItem = (SHOPPING_MISC)pInfo.GetEnumType();

				if (eItem == SHOPPING_MISC.Shield)
				{
					// The confirmation can arrive after the popup was closed or destroyed; the
					// shield purchase is then dropped.
					if (this == null || IsOpen() == false)
					{
						return;
					}

					int iNormalPrice = pInfo.GetItemPrice();

					int iShieldSecond = DorvenexUtility.GetShieldDuration(pInfo.GetData());

					iNormalPrice = DorvenexUtility.ApplyPriceDiscount(iNormalPrice, DorvenexUtility.GetShoppingInfoFinalPriceFactor(pInfo));

					// OLD asks the server, and NEW applies the shield and deducts cash locally.
					// TRANSITION does both, so both blocks run in that mode.
					if (SSO == (int)SSO_USER.OLD || SSO == (int)SSO_USER.TRANSITION)
					{
						WebServiceHandler.GetInstance().PurchaseItem("Shield", "Shield", iShieldSecond, OnShieldPurchased);
					}

					if (SSO == (int)SSO_USER.NEW || SSO == (int)SSO_USER.TRANSITION)
					{
						ShieldPurchaseConfirmed(iShieldSecond);
						Player.GetInstance().GetData().RemoveCash(iNormalPrice);
                        EventsHelper.OnSpentHardCurrency("Buy Shield");
                        EventsHelper.OnBuyShield(iShieldSecond, iNormalPrice);
						Close();
					}
				}
				else if (eItem == SHOPPING_MISC.Worker)
				{
					int iWorkerAmount = Player.GetInstance().GetData().GetWorkerAmount();

					int iNormalPrice = DorvenexUtility.GetWorkerPrice(pInfo.GetData(), iWorkerAmount);

					iNormalPrice = DorvenexUtility.ApplyPriceDiscount(iNormalPrice, DorvenexUtility.GetShoppingInfoFinalPriceFactor(pInfo));

					// A price of -1 stops the worker purchase, and cash is checked again in case
					// it changed since the prompt.
					if (iNormalPrice != -1)
					{
						if (Player.HasCash(iNormalPrice))
						{
							if (SSO == (int)SSO_USER.OLD || SSO == (int)SSO_USER.TRANSITION)
							{
								// The request carries the worker count before the purchase,
								// because WorkerPurchaseConfirmed runs after this call.
								WebServiceHandler.GetInstance().PurchaseItem("Worker", "Worker", Player.GetInstance().GetData().GetWorkerAmount(), OnWorkerPurchased);
							}

							if (SSO == (int)SSO_USER.NEW || SSO == (int)SSO_USER.TRANSITION)
							{
								WorkerPurchaseConfirmed();
								Player.GetInstance().GetData().RemoveCash(iNormalPrice);
                                EventsHelper.OnSpentHardCurrency("Buy Worker");
                                EventsHelper.OnBuyWorker(iNormalPrice);

							}

							RefreshSection();
						}
					}
				}
			}
			else
			{
				// none
			}
		}
	}

	protected void OnChangeThorium(int iNewValue)
	{
		SetThoriumAmount(iNewValue);
	}
	protected void OnChangeNano(int iNewValue)
	{
		SetNanoAmount(iNewValue);
	}
	/// <summary>
	/// Cash changes also refresh every item view through RefreshSection.
	/// </summary>
	protected void OnChangeCash(int iNewValue)
	{
		SetCashAmount(iNewValue);
		RefreshSection();
	}

	protected void OnClickInviteFriends()
	{
		FriendsManager.Instance.InviteFacebookFriends();
    }

	protected void InitShoppingDatas(bool bForce)
	{
		// bForce drops the cache so the catalogue is read again.
		if (bForce)
		{
			m_vShoppingInfo = null;
		}
		if (m_vShoppingInfo == null)
		{
			m_vShoppingInfo = GameDataReader.GetAllShoppingItemInfo(true);

			for (int i = 0; i < m_vShoppingInfo.Length; ++i)
			{
				ShoppingInfo pInfo = m_vShoppingInfo[i];
				// The starter pack is the first Cash entry whose data begins with the numeric text
				// of CashStarterPack. The search stops at the first match.
				if (pInfo.GetEnumType().Equals(RESOURCE_TYPE.Cash) || pInfo.GetEnumType().Equals(RESOURCE_TYPE.Cash))
				{
					if (pInfo.GetData().StartsWith(((int)(RESOURCE_TYPE.CashStarterPack)).ToString()) == true)
					{
						m_pStarterPackInfo = new ShoppingPackInfo(pInfo);
						break;
					}
				}
 			}
		}
	}

    protected void SetThoriumAmount(int iAmount)
    {
		if (m_labelToriumAmount != null)
		{
			m_labelToriumAmount.Text = UtilityScript.ThousandFormat(iAmount);
			// The bar is amount over maximum; for example, 2500 of 10000 gives 0.25. When the
			// label is missing, the bar is skipped too.
			m_barToriumAmount.Value = ((float)iAmount / (float)Player.GetInstance().GetData().GetMaximumThorium());
		}
    }

	protected void SetNanoAmount(int iAmount)
	{
		if (m_labelNanoAmount != null)
		{
			m_labelNanoAmount.Text = UtilityScript.ThousandFormat(iAmount);
			m_barNanoAmount.Value = ((float)iAmount / (float)Player.GetInstance().GetData().GetMaximumNano());
		}
	}

	protected void SetCashAmount(int iAmount)
	{
		if (m_labelCashAmount != null)
		{
			m_labelCashAmount.Text = UtilityScript.ThousandFormat(iAmount);
		}
	}

	public override void Open()
	{
		base.Open();
        // The free-crystal ad is preloaded only when the player's tags allow that event.
        if (ShowFreeCrystal())
        {
            RenrenorDirect.Ads.PreloadAd("FreeCrystal", null);
        }
	}

    #region Shopping
    public void SetSection(SHOPPING_SECTION eSection, CommonDefs.SimpleCommand delOnComplete = null)
    {
		// Calls made while the loading screen shows are ignored. _SetSection shows that screen,
		// which also blocks a second section load until the first one ends.
		if (LoadingScreen.IsShowing())
		{
			return;
		}

        // The list and paging are emptied before either branch, so the old section's views are
        // back in their pools.
        m_eSection = eSection;

        ClearShoppingList();

		if (m_pPages != null)
		{
			m_pPages.Clear();
		}

		if (eSection == SHOPPING_SECTION.Bank)
		{
			EventsHelper.OnShopEntered();
		}

		// The chooser view reloads the banner, updates the section tags and runs the callback at
		// once. Other sections run it at the end of _SetSection.
		if (eSection == SHOPPING_SECTION.None)
        {
            m_pSelectSection.SetActive(true);
			m_imgBottomDivider.gameObject.SetActive(true);
            m_pSelectItem.SetActive(false);
            SetBackButtonVisible(false);

			LoadBanner();

			UpdateSectionTags();

			if (delOnComplete != null)
			{
				delOnComplete();
			}
		}
		else
		{
            RenrenorDirect.AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Store Sections", eSection.ToString());

            OnAnalyticsEventClick(eSection.ToString());

			m_pSelectSection.SetActive(false);
			m_imgBottomDivider.gameObject.SetActive(false);
			m_pSelectItem.SetActive(true);

			if (!Tutorial.IsRunning())
			{
				SetBackButtonVisible(true);
			}

			if (m_labelSectionInfo != null)
			{
				m_labelSectionInfo.gameObject.SetActive(false);
			}

			StartCoroutine(_SetSection(eSection, delOnComplete));
		}

		if (DorvenexUtility.IsEventUI() && m_pEventBottom != null)
		{
			m_pEventBottom.SetActive((eSection != SHOPPING_SECTION.None && eSection != SHOPPING_SECTION.Bank));
		}

		m_labelTitle.Text = DorvenexUtility.ShoppingSectionTypeToString(eSection);



		

		// The section is marked visited one second later, so the new tags seen on this opening are
		// not cleared at once.
		StartCoroutine(SetSectionBool(eSection, true));


		// The section-change trigger fires only when the popup is open and not animating.
		if (!IsAnimating() && IsOpen())
		{
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnShopChangeSection, eSection);
		}
    }

	public SHOPPING_SECTION GetSection()
	{
		return m_eSection;
	}

	protected IEnumerator _SetSection(SHOPPING_SECTION eSection, CommonDefs.SimpleCommand delOnComplete = null)
	{
		m_pTimer.UpdateTimer();

		LoadingScreen.GetInstance().Show(Lokaki.GetText("Alert_Loading"), LoadingScreen.INPUT_MODE.BlockAll);

		// Two frames are yielded after showing the loading screen before heavy work begins.
		yield return null;

		yield return null;

		bool bShowRecommanded = eSection == SHOPPING_SECTION.Recommended;

		m_listShoppingItems.ScrollPosition = 0.0f;
		// The shield section stays empty while the tutorial does not allow shields; the message
		// below then explains why.
		if (eSection != SHOPPING_SECTION.Shield || (eSection == SHOPPING_SECTION.Shield && TutorialBattleSave.CanShowShield()))
		{


			ShoppingInfo[] vShoppingInfo;
			if (bShowRecommanded)
			{
				vShoppingInfo = FilterRecommended(m_vShoppingInfo);
			}
			else
			{
				vShoppingInfo = FilterSection(m_vShoppingInfo, eSection);
			}

			// The starter pack request is asynchronous; OnPackRequested later inserts the pack at
			// the top of the list.
			if (m_pStarterPackInfo != null)
			{
				bool bPurchasing = false;

				bPurchasing = MayRequestPack();

				if (bPurchasing == true)
				{
					m_pStarterPackInfo.RequestItem(OnPackRequested);
				}
			}

			SpawnPool pSpawnPool;
			for (int i = 0; i < vShoppingInfo.Length; ++i)
			{
				if (m_pTimer.MayEndFrame())
				{
					yield return null;
				}

				pSpawnPool = GetItemPoolFountain();

				if (pSpawnPool != null)
				{
					ShoppingItemViewContainer pItemContainer = pSpawnPool.Spawn<ShoppingItemViewContainer>();

					// Each container takes as many infos as it has slots. For example, 5 infos in
					// a 2-slot view give [0,1], [2,3], and then [4], since iEnd = min(6,5) = 5.
					// Setting i to iEnd - 1 lets the loop's ++i move to the next unused info.
					int iEnd = Mathf.Min(i + pItemContainer.GetViewSlotCount(), vShoppingInfo.Length);
					ShoppingInfo[] vItemData = UtilityScript.GetSubArray(vShoppingInfo, i, iEnd - i);

					pItemContainer.SetShoppingInfo(vItemData);

					i = iEnd - 1;

					m_listShoppingItems.AddItem(pItemContainer);
				}
				else
				{
					// With no pool, i moves on by one and nothing is shown for that info.
					Debug.LogWarning("ShoppingPopup: pSpawnPool is NULL!", gameObject);
				}


			}
		}

		if (m_pTimer.MayEndFrame())
			yield return null;

		DespawnAllTags();

		yield return null;

		// For an empty list, the text is chosen in this order: shield unavailable, main hall at
		// maximum level, then a prompt to upgrade the main hall.
		if (m_labelSectionInfo != null && m_listShoppingItems.Count == 0)
		{
			int iBuildingLevel = BuildingsInfoManager.GetInstance().GetMainHallLevel();
			int iMaxBuildingLevel = GameDataReader.GetBuildingMaxLevel(BUILDING_TYPE.MainHall);

			String sText;
			if (eSection == SHOPPING_SECTION.Shield && !TutorialBattleSave.CanShowShield())
			{
				sText = Lokaki.GetText("Shop_Shield_Unavailable_Description");
			}
			else if (iBuildingLevel >= iMaxBuildingLevel)
			{
				sText = Lokaki.GetText("Shop_MainHallLevelMax_Description");
			}
			else
			{
				sText = Lokaki.GetText("Shopping_alert_section_not_buildings").Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(BUILDING_TYPE.MainHall));
			}

			m_labelSectionInfo.gameObject.SetActive(true);
			m_labelSectionInfo.Text = sText;
		}

		UpdateItemTags();
		
		if (m_pPages != null)
		{
			m_pPages.Create(3);
		}

		LoadingScreen.CloseLoading();

		TutorialBaseManagement.Finish(
			"BuildNanoExtractor_WaitFinishOpenShopping",
			"BuildNanoWarehouse_WaitFinishOpenShopping",
			"BuildBotFactory_WaitFinishOpenShopping",
			"BuildHeroesHall_WaitFinishOpenShopping"
		);

		// The completion callback, such as FocusToSelectedItem, waits until the show animation
		// ends.
		while (IsAnimating())
		{
			yield return null;
		}



		if (delOnComplete != null)
		{
			delOnComplete();
		}
	}

	public void RefreshSection()
	{
		// At the chooser the list is empty, so nothing is refreshed.
		if (m_eSection != SHOPPING_SECTION.None)
		{
			for (int i = 0; i < m_listShoppingItems.Count; ++i)
			{
				IUIListObject pListObject = m_listShoppingItems.GetItem(i);
				if (pListObject is ShoppingItemViewContainer)
				{
					((ShoppingItemViewContainer)pListObject).RefreshInfo();
				}
			}
		}
	}

	public void Open(System.Enum eItem)
	{
		// null just opens the popup. A section opens and loads that section. Any other enum opens
		// its item's section and scrolls to it, while an item not in the catalogue leaves the
		// popup closed.
		if (eItem == null)
		{
			Open();
			return;
		}

		if (eItem is SHOPPING_SECTION)
		{
			Open();
			InitShoppingDatas(false);
			SetSection((SHOPPING_SECTION)eItem);
		}
		else
		{
			ShoppingInfo pInfo = GetShoppingInfo(eItem);
			if (pInfo != null)
			{
				Open();
				m_eInfoToFocus = eItem;
				SetSection(pInfo.GetShoppingSection(), FocusToSelectedItem);
			}


		}

		
	}

	/// <summary>
	/// Each typed overload boxes its value to System.Enum so the call goes through Open(Enum).
	/// </summary>
	public void Open(RESOURCE_TYPE eResource)
	{
		Open((System.Enum)eResource);
	}

	public void Open(BUILDING_TYPE eBuilding)
	{
		Open((System.Enum)eBuilding);
	}

	public void Open(SHOPPING_MISC eItem)
	{
		Open((System.Enum)eItem);
	}

	public void Open(SHOPPING_SECTION eSection)
	{
		Open((System.Enum)eSection);
	}

	protected void FocusToSelectedItem()
	{
		// Passed to SetSection as the completion callback, so it runs after the list is filled.
		ShoppingItemViewContainer pFocusItem = GetSelectedItem();
		if (pFocusItem != null)
		{
			m_listShoppingItems.ScrollToItem(pFocusItem);
		}
	}

	public ShoppingItemViewContainer GetSelectedItem()
	{
		// Returns the first container whose infos include the focus type. Every list entry is cast
		// to ShoppingItemViewContainer.
		if (m_eInfoToFocus == null)
		{
			return null;
		}

		ShoppingItemViewContainer pGUIContainer;
		for (int i = 0; i < m_listShoppingItems.Count; ++i)
		{
			pGUIContainer = (ShoppingItemViewContainer)m_listShoppingItems.GetItem(i);

			if (pGUIContainer != null)
			{
				if (pGUIContainer.ContainsInfoType(m_eInfoToFocus))
				{
					return pGUIContainer;
				}
			}
		}

		return null;
	}

	public void SetBackButtonVisible(bool bVisible)
    {
        if (m_pBackButton != null)
        {
            m_pBackButton.SetActive(bVisible);
        }
    }

    protected void DespawnAllTags()
    {
        if (m_pDiscountTagPool != null)
        {
            m_pDiscountTagPool.DespawnAll();
        }

        if (m_pNewTagPool != null)
        {
            m_pNewTagPool.DespawnAll();
        }
    }

    protected void UpdateSectionTags()
    {
        DespawnAllTags();

		// Section button i uses enum value i + 1, skipping the enum's first value.
		SHOPPING_SECTION[] vValues = (SHOPPING_SECTION[])Enum.GetValues(typeof(SHOPPING_SECTION));

		SHOPPING_SECTION[] vMainHallLevelSectionUnlock = GetMainHallUnlockListSection(BuildingsInfoManager.GetInstance().GetMainHallLevel());

        for (int i = 0; i < m_vSections.Length; ++i)
        {
			SHOPPING_SECTION eSection = vValues[(i + 1)];

			// The discount shown on a section button comes from that section's first catalogue
			// item. That info is cleared once read.
			ShoppingInfo pItemInfo = GameDataReader.GetShoppingInfo(eSection, 0);

			for (int j = 0; j < vMainHallLevelSectionUnlock.Length; ++j)
			{
				if (vMainHallLevelSectionUnlock[j] == eSection)
				{
					// A new tag is shown only for sections unlocked at the current main hall level
					// and not yet visited.
					if (!GetVisitedSection(eSection))
					{
						SetNewTag(m_vSections[i]);
						break;
					}
				}
			}

			if (pItemInfo.HasDiscount())
			{
				SetDiscountTag(m_vSections[i], pItemInfo.GetDiscount());
			}
			pItemInfo.Clear();
        }
    }

    protected void UpdateItemTags()
    {
		List<BUILDING_TYPE> vMainHallLvlList = GetMainHallUnlockList(BuildingsInfoManager.GetInstance().GetMainHallLevel());

        for (int i = 0; i < m_listShoppingItems.Count; ++i)
        {
            ShoppingItemViewContainer pItemContainer = (ShoppingItemViewContainer)m_listShoppingItems.GetItem(i);

            if (pItemContainer != null)
            {
                // A view gets a new tag for an unlocked building in an unvisited section or for an
                // item flagged new. It gets a discount tag for any discounted info.
                foreach (ShoppingInfo pInfo in pItemContainer.GetShoppingInfoAll())
                {
                    if (pInfo.GetEnumType() is BUILDING_TYPE)
                    {
                        BUILDING_TYPE eType = (BUILDING_TYPE)pInfo.GetEnumType();
                        UnitData vBuildingData = GameDataReader.GetBuildingData(eType, 0, 0).Value;

                        for (int j = 0; j < vMainHallLvlList.Count; ++j)
                        {
							if ((eType == vMainHallLvlList[j]) && !GetVisitedSection(pInfo.GetShoppingSection()))
                            {
                                SetNewTag(pItemContainer);
                            }
                        }
                    }

                    if (pInfo.HasDiscount())
                    {
                        SetDiscountTag(pItemContainer, pInfo.GetDiscount());
                    }

                    if (pInfo.IsNew())
                    {
                        SetNewTag(pItemContainer);
                    }
                }
            }
        }
    }

	protected void SetDiscountTag(Component pTarget, float fDiscount)
    {
        if (pTarget != null)
        {
            // Only targets that are not item views get a pooled discount sprite.
            if (pTarget is ShoppingItemViewContainer)
            {
            }
            else 
            {
                if (m_pDiscountTagPool != null)
                {
					UISimpleSprite pDiscountTag = m_pDiscountTagPool.Spawn<UISimpleSprite>();
					Transform pDiscountTagTransform = null;
					if (pDiscountTag != null)
					{
						pDiscountTagTransform = pDiscountTag.transform;
						Vector3 vFinalPosition = m_vDISCOUNT_TAG_POSITION_SECTION;
						
						pDiscountTagTransform.parent = pTarget.transform;
						pDiscountTagTransform.localPosition = vFinalPosition;
						pDiscountTagTransform.localScale = Vector3.one;

						// Format "0.%" multiplies by 100, so 0.25 shows as "25%".
						pDiscountTag.Text = fDiscount.ToString("0.%");
					}
                }
                else
                {
                    Debug.LogWarning("Can't put Discount Tag since there are no m_pDiscountTagPool set!", gameObject);
                }
            }
        }
    }

    protected void SetNewTag(Component pTarget)
    {
        if (pTarget != null)
        {
            // Item views show their own new tag, while section buttons get a pooled one parented
            // at the section offset.
            if (pTarget is ShoppingItemViewContainer)
            {
                ((ShoppingItemViewContainer)pTarget).ShowNewTag();
            }
            else
            {
                if (m_pNewTagPool != null)
                {
                    Transform pNewTag = m_pNewTagPool.Spawn<Transform>();
					if (pNewTag != null)
					{
						Vector3 vFinalPosition = m_vNEW_TAG_POSITION_SECTION;
						pNewTag.parent = pTarget.transform;
						pNewTag.localPosition = vFinalPosition;
						pNewTag.localScale = Vector3.one;
					}
                }
                else
                {
                    Debug.LogWarning("Can't put Discount Tag since there are no m_pNewTagPool set!", gameObject);
                }
            }
        }
    }

	private List<BUILDING_TYPE> GetMainHallUnlockList(int iLvl)
	{
		List<BUILDING_TYPE> vMainHallLvlList = new List<BUILDING_TYPE>();

		// Uses the limit difference for level iLvl - 1, so level 3 queries 2. The list is empty at
		// level 0 or when the data returns null.
		Dictionary<BUILDING_TYPE, int> vLimitDifference = GameDataReader.GetBuildingLimitDifference(iLvl - 1);

		if (iLvl > 0 && vLimitDifference != null)
		{
			foreach (KeyValuePair<BUILDING_TYPE, int> pKeyAndValue in vLimitDifference)
			{
				vMainHallLvlList.Add(pKeyAndValue.Key);
			}
		}
		return vMainHallLvlList;
	}

	protected SHOPPING_SECTION[] GetMainHallUnlockListSection(int iLvl)
	{
		List<SHOPPING_SECTION> vMainHallLvlList = new List<SHOPPING_SECTION>();
		InitShoppingDatas(false);

		// Collects each section that holds a building whose limit changes at this main hall level.
		// The list holds no duplicates.
		if (iLvl > 0)
		{
			Dictionary<BUILDING_TYPE, int> vLimitDifference = GameDataReader.GetBuildingLimitDifference(iLvl - 1);

			foreach(ShoppingInfo pInfo in m_vShoppingInfo)
			{
				if (pInfo.GetEnumType() is BUILDING_TYPE)
				{
					BUILDING_TYPE eType = (BUILDING_TYPE)pInfo.GetEnumType();

					if (vLimitDifference != null && vLimitDifference.ContainsKey(eType))
					{
						if (!vMainHallLvlList.Contains(pInfo.GetShoppingSection()))
						{
							vMainHallLvlList.Add(pInfo.GetShoppingSection());
						}
					}
				}
			}

			// Attack, Defense and Production are marked visited when nothing in them unlocked, so
			// they get no new tag.
			if (!vMainHallLvlList.Contains(SHOPPING_SECTION.Attack))
			{
				SetVisitedSection(SHOPPING_SECTION.Attack, true);
			}

			if (!vMainHallLvlList.Contains(SHOPPING_SECTION.Defense))
			{
				SetVisitedSection(SHOPPING_SECTION.Defense, true);
			}

			if (!vMainHallLvlList.Contains(SHOPPING_SECTION.Production))
			{
				SetVisitedSection(SHOPPING_SECTION.Production, true);
			}
		}
		return vMainHallLvlList.ToArray();
	}

	//ShopVisitData Interface
	private void SetVisitedSection(SHOPPING_SECTION section, bool visited)
	{
		PlayerInfo playerInfo = Player.GetInstance().GetData();
		if (playerInfo != null && playerInfo.GetShopVisitData() != null)
		{
			// Changes made here are saved by OnClose once the visit data reports a change.
			playerInfo.GetShopVisitData().SetVisited(section, visited);
		}
	}

	private bool GetVisitedSection(SHOPPING_SECTION section)
	{
		// Without visit data, every section counts as visited, so no new tags appear.
		bool visited = true;
		PlayerInfo playerInfo = Player.GetInstance().GetData();
		if (playerInfo != null && playerInfo.GetShopVisitData() != null)
		{
			visited = playerInfo.GetShopVisitData().IsVisited(section);
		}
		return visited;
	}

	private IEnumerator SetSectionBool(SHOPPING_SECTION section, bool visited)
	{
		// Unity stops a coroutine when its GameObject is deactivated. If the popup is hidden
		// within the second, the flag is not written.
		yield return new WaitForSeconds(1.0f);
		SetVisitedSection(section, visited);
	}

	protected ShoppingInfo[] FilterRecommended(ShoppingInfo[] vShoppingInfo)
    {
		BuildingAmountData[] vRecommended = GameDataReader.GetShoppingRecommendedBuildings(0, BuildingsInfoManager.GetInstance().GetMainHallLevel());
		List<BUILDING_TYPE> vNeededFilters = new List<BUILDING_TYPE>();

		Dictionary<BUILDING_TYPE, int> vCheckRecommendedBuildingTypes = new Dictionary<BUILDING_TYPE, int>();

		// Recommended amounts add up per building type. With entries of 2 and 3 for one type and 4
		// owned, the first check (4 < 2) fails, but the second (4 < 5) adds the type.
		for (int i = 0; i < vRecommended.Length; ++i)
		{
			BuildingAmountData pShoppingAmountData = vRecommended[i];
			BUILDING_TYPE eBuildingType = pShoppingAmountData.GetBuildingType();

			int iPlayerBuildingAmount = BuildingsInfoManager.GetInstance().GetBuildingCount(eBuildingType);
			int iRecomendedAmount;
			if (!vCheckRecommendedBuildingTypes.TryGetValue(eBuildingType, out iRecomendedAmount))
			{
				iRecomendedAmount = 0;
			}

			iRecomendedAmount += pShoppingAmountData.GetAmount();
			vCheckRecommendedBuildingTypes[eBuildingType] = iRecomendedAmount;

			if ((iPlayerBuildingAmount < iRecomendedAmount) && !vNeededFilters.Contains(eBuildingType))
			{
				vNeededFilters.Add(eBuildingType);
			}
		}

        BUILDING_TYPE[] vFilteredTypes = vNeededFilters.ToArray();
        List<ShoppingInfo> vFilterResult = new List<ShoppingInfo>(vFilteredTypes.Length); 

        // For each needed type, in order, the first matching catalogue entry is taken.
        for (int i = 0; i < vFilteredTypes.Length; ++i)
        {
            // GetBuildings
            for (int j = 0; j < vShoppingInfo.Length; ++j)
            {
                if (vShoppingInfo[j].GetEnumType().Equals(vFilteredTypes[i]))
                {
					if ((vShoppingInfo[j].GetEnumType().Equals(RESOURCE_TYPE.Cash) || vShoppingInfo[j].GetEnumType().Equals(RESOURCE_TYPE.CarrierBilling))
                        && !IsAvailableToBuyWithHC(vShoppingInfo[j]))
                    {
                        continue;
                    }

					vFilterResult.Add(vShoppingInfo[j]);
					break;
				}
			}
		}

        // The recommended Worker_4 cash entry is added last, only when the store is available and
        // the entry is flagged recommended and passes IsValidWorker.
        if(RenrenorDirect.Store.IsStoreAvailable())
        {
            ShoppingInfo pWorker4 = GameDataReader.GetShoppingInfo(RESOURCE_TYPE.Cash, (int)SHOPPING_WORKER_DATA.Worker_4);
            if (pWorker4 != null && pWorker4.IsRecommended())
            {

                if (IsValidWorker(pWorker4))
                {
                    vFilterResult.Add(pWorker4);
                }
            }
  
            }
        return vFilterResult.ToArray();
    }

    protected ShoppingInfo[] FilterSection(ShoppingInfo[] vShoppingInfo, SHOPPING_SECTION eSection)
    {
        List<ShoppingInfo> vResult = new List<ShoppingInfo>(vShoppingInfo.Length);

        for (int i = 0; i < vShoppingInfo.Length; ++i)
		{
			ShoppingInfo pItem = vShoppingInfo[i];

			if (pItem != null)
			{
				bool bMatch = false;
				// A section match is needed first; the checks below can only clear it. The
				// FreeCash and AdCash checks are skipped when the item is not in this section.
				if (pItem.GetShoppingSection() == eSection)
				{
					bMatch = true;
				}


                if (bMatch && pItem.GetEnumType().Equals(RESOURCE_TYPE.FreeCash))
                {
					bMatch = RenrenorOfferWall.CanBeShown();
                }
				else if (m_pStarterPackInfo != null && m_pStarterPackInfo.Matches(pItem) == true)
				{
					bMatch = false;
				}
				else if (pItem.GetEnumType().Equals(RESOURCE_TYPE.Cash) || pItem.GetEnumType().Equals(RESOURCE_TYPE.CarrierBilling))
				{
					// Cash and carrier-billing items must pass the coffee rule, the store and tag
					// rule, and the starter-worker rule.
					if (!IsAvailableToBuyCoffee(pItem))
					{
						bMatch = false;
					}
					else if (!IsAvailableToBuyWithHC(pItem))
					{
						bMatch = false;
					}
                    else if (!IsValidWorker(pItem))
                    {
                    	bMatch = false;
                    }
                }
                else if (bMatch && pItem.GetEnumType().Equals(RESOURCE_TYPE.AdCash))
                {
                    bMatch = ShowFreeCrystal();
                }

				if (bMatch)
				{
					vResult.Add(pItem);
				}
			}

			
		}

		return vResult.ToArray();
	}

	protected void RemoveFreeCrystal()
	{
		// Close callback of OfferFreeCrystals. When the ad event is no longer allowed, Bank
		// reloads to drop the entry.
		if(!ShowFreeCrystal())
		{
			SetSection(SHOPPING_SECTION.Bank);
		}
	}

	protected bool ShowFreeCrystal()
	{
		string[] vTags = Player.GetInstance().GetData().GetTags();

		return AdSystemHelper.CanShowEvent("FreeCrystal", vTags);
	}

	public bool IsAvailableToBuyCoffee(ShoppingInfo pInfo)
	{
		bool bAvailable;
		string sData = pInfo.GetData();

		// Check MWC 2015 Drink
		if (sData == ((int)(RESOURCE_TYPE.HeroesInjuryTemporary_MWC2015)).ToString())
		{
			bAvailable = false;
			if (DorvenexUtility.HasPermanentIgnoreTiredBuff())
			{
				bAvailable = false;
			}
			else if (WebServiceHandler.ServerDefs.IsTiredHeroHasPurchase())
			{
				bAvailable = true;
			}
			else
			{
				bAvailable = false;
			}
		}
		else
		{
			bAvailable = true;
		}

		return bAvailable;
	}

	public bool IsAvailableToBuyWithHC(ShoppingInfo pInfo)
	{
		if (!RenrenorDirect.Store.IsStoreAvailable())
		{
			return false;
		}

		// A tagged item needs the player to hold at least one of its comma-separated tags.
		if (pInfo.HasTag())
		{
			string[] vTags = pInfo.GetTag().Split(',');

			bool bValid = false;

			foreach(string sTag in vTags)
			{
				if (Player.GetInstance().GetData().ContainsTag(sTag))
				{
					bValid = true;
					break;
				}
			}

			if (!bValid)
			{
				Debug.LogError("does not contains tags[" + pInfo.GetTag() + "] ");
				return false;
			}
		}

		bool bResult = RenrenorDirect.Store.IsProductAvailable(pInfo.GetCurrentProductName());

		return bResult;
	}

	protected bool IsValidWorker(ShoppingInfo pInfo)
    {
        // Only starter-worker carrier-billing items are checked; every other item passes.
        if (pInfo.GetData().StartsWith(((int)RESOURCE_TYPE.CarrierBillingStarterWorker).ToString()) == true)
        {
            if (!IsAvailableToBuyWithHC(pInfo))
                return false;

            ShoppingPackInfo pPackInfo = new ShoppingPackInfo(pInfo);

            int iWorkerAmount = Player.GetInstance().GetData().GetWorkerAmount();
            if (pPackInfo.IsExpired() || !pPackInfo.IsAvailableForWorker(iWorkerAmount))
                return false;
        }


        return true;
    }


	#endregion
	#region product workers
	protected void ClearLockInputs()
	{
		if (m_listShoppingItems != null)
		{
			for (int i = 0; i < m_listShoppingItems.Count; ++i)
			{
				ShoppingItemViewContainer pItemContainer = (ShoppingItemViewContainer)m_listShoppingItems.GetItem(i);

				pItemContainer.SetLockInput(false);
			}
		}
	}


	protected void ClearShoppingList()
	{
		// Unlocks every view before the pools take them back, so reused views start unlocked.
		ClearLockInputs();

		for (int i = 0; i < m_vItemPools.Length; ++i)
		{
			if (m_vItemPools[i] != null && m_vItemPools[i].ActiveCount > 0)
			{
				m_vItemPools[i].DespawnAll();
			}
		}

		// The list is emptied after the pools despawn their views.
		m_listShoppingItems.ClearList(false);
	}
    #endregion

    #region ShoppingInterface
    protected ShoppingInfo GetShoppingInfo(System.Enum eItem)
	{
		InitShoppingDatas(false);

		ShoppingInfo vShoppingInfo = null;
        // Linear search that returns the first entry with an equal enum, or null.
        for (int i = 0; i < m_vShoppingInfo.Length; ++i)
        {
            vShoppingInfo = m_vShoppingInfo[i];

			if (vShoppingInfo.GetEnumType().Equals(eItem))
			{
				break;
			}

			vShoppingInfo = null;
        }

		return vShoppingInfo;
	}

	public System.Enum GetInfoToFocus()
	{
		return m_eInfoToFocus;
	}
    #endregion

    public void SetLockItem(bool bLock)
	{
		m_bLockItem = bLock;

		// While locked, the close and back buttons are hidden and the list collider is off, so
		// nothing in the list can be tapped.
		if (m_btnClose != null)
		{
			m_btnClose.gameObject.SetActive(!bLock);
		}

		if (m_pBackButton != null)
		{
			SetBackButtonVisible(!bLock);
		}

		if (bLock)
		{
			m_listShoppingItems.collider.enabled = false;
		}
		else
		{
			m_listShoppingItems.collider.enabled = true;
		}
	}

	public bool IsLockItem()
	{
		return m_bLockItem;
	}

	// Focus Item
	protected void FocusShoppingItem()
	{
		if (m_pShoppingItemToFocus != null)
		{
			m_pShoppingItemToFocus = null;
		}
	}

	protected void OnPackRequested(ShoppingPackInfo pPackInfo, bool bMayPurchase)
	{
		// The loading screen is closed whatever the answer.
		LoadingScreen.CloseLoading();

		if (!bMayPurchase)
		{
			return;
		}

		// The pack is added only if it belongs to the current section and can be bought in the
		// store. Bank uses the big single view, and the pack goes in at index 0.
		if (IsPackAvailableInCurrentSection(pPackInfo) && IsAvailableToBuyWithHC(pPackInfo.GetShoppingInfo()))
		{
			SpawnPool pSpawnPool;
			if (IsUsingDoubleView())
			{
				pSpawnPool = m_pSingleItemBigViewPool;
			}
			else
			{
				pSpawnPool = m_pSingleItemViewPool;
			}

			if (pSpawnPool != null)
			{
				ShoppingItemViewContainer pItemContainer = pSpawnPool.Spawn<ShoppingItemViewContainer>();
				if (pItemContainer != null)
				{
					pItemContainer.SetShoppingInfo(new ShoppingInfo[] { pPackInfo.GetShoppingInfo() });
					m_listShoppingItems.InsertItem(pItemContainer, 0);
				}
			}
		}
	}

	protected bool IsPackAvailableInCurrentSection(ShoppingPackInfo pPackInfo)
	{
		// In Recommended, the pack's own recommended flag decides.
		if (m_eSection == SHOPPING_SECTION.Recommended)
		{
			return pPackInfo.GetShoppingInfo().IsRecommended();
		}

		return m_eSection == pPackInfo.GetShoppingInfo().GetShoppingSection();
	}

	protected bool MayRequestPack()
	{
		bool bMayRequest = false;

		// A pack is requested only when all of these hold: no request is pending, it fits the
		// section, no tutorial is running, and workers are below MAX_WORKER. The pack must also
		// not be expired and must accept the current worker count.
		if (!m_pStarterPackInfo.IsRequesting()
			&& IsPackAvailableInCurrentSection(m_pStarterPackInfo)
			&& !Tutorial.IsRunning()
			&& Player.GetInstance().GetData().GetWorkerAmount() < (int)Defs.MAX_WORKER
			&& !m_pStarterPackInfo.IsExpired()
			&& m_pStarterPackInfo.IsAvailableForWorker(Player.GetInstance().GetData().GetWorkerAmount()))
		{
			bMayRequest = true;
		}

		return bMayRequest;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		m_pSelectSection = null;
		m_pSelectItem = null;
		m_labelTitle = null;



		for (int i = 0; i < m_vSections.Length; ++i)
		{
			m_vSections[i] = null;
		}
		m_vSections = null;
		m_labelToriumAmount = null;
		m_barToriumAmount = null;
		m_labelNanoAmount = null;
		m_barNanoAmount = null;
		m_labelCashAmount = null;
		m_listShoppingItems = null;
        // Pool prefabs are destroyed and the pools cleared before the references are dropped.
        if (m_pDiscountTagPool)
        {
            Destroy(m_pDiscountTagPool.GetPrefab());
            m_pDiscountTagPool.Clear(false);
        }
		m_pDiscountTagPool = null;
        if (m_pNewTagPool)
        {
            Destroy(m_pNewTagPool.GetPrefab());
            m_pNewTagPool.Clear(false);
        }
		m_pNewTagPool = null;


		for (int i = 0; i < m_vItemPools.Length; ++i)
		{
			if (m_vItemPools[i] != null)
			{
                Destroy(m_vItemPools[i].GetPrefab());
				m_vItemPools[i].Clear(false);
				m_vItemPools[i] = null;
			}
		}

		if (m_vShoppingInfo != null)
		{
			// Every catalogue entry is cleared before the array is released.
			for (int i = 0; i < m_vShoppingInfo.Length; ++i)
			{
				m_vShoppingInfo[i].Clear();
				m_vShoppingInfo[i] = null;
			}
		}
		m_vShoppingInfo = null;

		m_pInfoToBuyOnClose = null;


		if(m_pShop != null)
		{
			m_pShop.Clear();
			m_pShop = null;
		}
	}
   

	private void LoadBanner()
	{
		if (m_imgStoreBanner != null)
		{
			string sUrl;
			// The banner URL comes from the promotion template, with "<language>" replaced by the
			// language. The text "_tapjoy" is appended when the offer popup is available.
			if (RenrenorOfferWall.IsOfferPopupAvailable())
			{
				sUrl = PromotionsManager.GetInstance().SalesBannerURL.Replace("<language>", GameSaver.GetLanguage().ToString() + "_tapjoy");
			}
			else
			{
				sUrl = PromotionsManager.GetInstance().SalesBannerURL.Replace("<language>", GameSaver.GetLanguage().ToString());
			}
			// The banner stays hidden until the download callback sets its texture.
			m_imgStoreBanner.gameObject.SetActive(false);
			UtilityWWW.AddToList(new ImageToDownload(m_imgStoreBanner.gameObject, sUrl, OnStoreBannerLoaded));
		}
	}

	private void OnStoreBannerLoaded(IObjectToLoad loadedImage)
	{
		if (m_imgStoreBanner != null && m_imgStoreBanner.GetTexture() != null)
		{
			// The downloaded pixels are copied into a new RGB24 texture that becomes the banner
			// texture.
			Texture2D tex = new Texture2D(m_imgStoreBanner.GetTexture().width, m_imgStoreBanner.GetTexture().height, TextureFormat.RGB24, false);
			tex.SetPixels(m_imgStoreBanner.GetTexture().GetPixels());
			tex.Apply(true);

			if (m_imgStoreBanner.IsHidden())
			{
				m_imgStoreBanner.Hide(false);
			}

			SetBannerTexture(tex);
		}
	}

	public void SetBannerTexture(Texture2D texture)
	{
		// Resets colour, UVs and pixel size so the sprite fits the new texture.
		m_imgStoreBanner.SetTexture(texture);
		m_imgStoreBanner.Color = Color.white;
		m_imgStoreBanner.spriteMesh.UpdateColors(Color.white, Color.white, Color.white, Color.white);
		m_imgStoreBanner.InitUVs();
		m_imgStoreBanner.SetPixelDimensions(m_imgStoreBanner.pixelsPerUV);
		m_imgStoreBanner.UpdateUVs();
		m_imgStoreBanner.UpdateCamera();

		m_imgStoreBanner.gameObject.SetActive(true);

		//Test if there is button
		if (m_imgStoreBanner.GetComponentInChildren<UIButton>() == null)
		{
			UIButton btnTapBanner = new GameObject().AddComponent<UIButton>();
			btnTapBanner.transform.parent = m_imgStoreBanner.transform;
			btnTapBanner.gameObject.layer = LayerMask.NameToLayer("GUI");
			btnTapBanner.transform.position = m_imgStoreBanner.transform.position - new Vector3(0, 0, 0.5f);

			BoxCollider pCollider = btnTapBanner.gameObject.AddComponent<BoxCollider>();
			pCollider.size = m_imgStoreBanner.GetSize();

			btnTapBanner.SetInputDelegate(OnClickBanner);
		}
	}

	public bool IsUsingDoubleView()
	{
		// Only Bank uses double views.
		return m_eSection == SHOPPING_SECTION.Bank;
	}

	protected SpawnPool GetItemPoolFountain()
	{
		if (IsUsingDoubleView())
		{
			return m_pDoubleItemViewPool;
		}

		return m_pSingleItemViewPool;
	}

	public void OnAnalyticsEventClick(string sButtonType)
	{
		EventsHelper.OnUITapped("Shop Popup", sButtonType);
	}


	public void DoBannerAction(PromotionsManager.ActionType_e bannerCmd)
	{
		// Section actions go through the matching click handlers, which play the click sound and
		// set the section. NONE does nothing.
		if (bannerCmd != PromotionsManager.ActionType_e.NONE)
		{
			if (bannerCmd == PromotionsManager.ActionType_e.OPEN_URL)
			{
				String sURL = PromotionsManager.GetInstance().SalesActionParam;
				Application.OpenURL(sURL);
			}
			else if (bannerCmd == PromotionsManager.ActionType_e.OPEN_BANK)
			{
				OnClickBank();
			}
			else if (bannerCmd == PromotionsManager.ActionType_e.OPEN_RECOMMENDED)
			{
				OnClickRecommended();
			}
			else if (bannerCmd == PromotionsManager.ActionType_e.OPEN_DEFENCE)
			{
				OnClickDefense();
			}
			else if (bannerCmd == PromotionsManager.ActionType_e.OPEN_PRODUCTION)
			{
				OnClickProduction();
			}
			else if (bannerCmd == PromotionsManager.ActionType_e.OPEN_SHIELD)
			{
				OnClickShield();
			}
			else if (bannerCmd == PromotionsManager.ActionType_e.OPEN_ATTACK)
			{
				OnClickAttack();
			}

			else if (bannerCmd == PromotionsManager.ActionType_e.OPEN_ELVOTOR)
			{
				DorvenexUtility.ShowElvotorStore();
			}
            else if (bannerCmd == PromotionsManager.ActionType_e.INVITE_FRIEND)
            {
                OnClickInviteFriends();
            }
			else if (bannerCmd == PromotionsManager.ActionType_e.SHOW_RATEME)
			{
				DorvenexUtility.ShowRatemePopup();
			}
		}
	}

	private void UpdatePromotionTimeLeft()
	{
		if (m_lblBannerTimeLeft != null)
		{
			// The label stays hidden unless a timed promotion is running and not yet over.
			m_lblBannerTimeLeft.gameObject.SetActive(false);

			if (PromotionsManager.GetInstance().HasPromotion && PromotionsManager.GetInstance().IsPromotionTimed)
			{
				DateTime pServerTime = new DateTime(DorvenexUtility.GetServerTime());

				if (!PromotionsManager.GetInstance().IsPromotionOver())
				{
					m_lblBannerTimeLeft.gameObject.SetActive(true);
					// The time left is the promotion's end ticks minus the server time.
					m_lblBannerTimeLeft.Text = DorvenexUtility.ToDateFormat(PromotionsManager.GetInstance().SalesEndDate.Value.Ticks - DorvenexUtility.GetServerTime());
				}
			}
		}
	}

    protected void OnHeroCoffeeBought(RenrenorTriggerEvent pEvent)
    {
        // Parameter 0 tells whether the coffee was created. The shop closes when it was and the
        // permanent buff is now held.
        bool bCreated = pEvent.GetParam<bool>(0);
        if (bCreated && DorvenexUtility.HasPermanentIgnoreTiredBuff())
        {
            Close();
        }
    }
}

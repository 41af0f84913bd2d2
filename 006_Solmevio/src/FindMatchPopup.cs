/*
 * Runs the pre-battle popup where the player shows a hero and starts a match, pages through an
 * enemy list or a clan-war list to attack or visit, or picks a single-player mission. SetSection
 * moves between the Hero, enemy/war and SinglePlayer views by setting m_eCurrentSection and
 * turning on one of three section objects. Open(section) stores the target view, OnWake builds it,
 * AfterWake shows the hero model, and OnSleep passes any pending opponent id to matchmaking before
 * clearing both lists. Enemies arrive from the web service in pages of ten, are skipped when their
 * player id is already held, and fade in over several frames. Missions come from game data merged
 * with the server save. Bullet count, hero lock state and the current selection decide whether the
 * attack, visit and mission buttons are enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static RenrenorDirect;
using UnityEngine;

public class FindMatchPopup : HeroesSkinPopup
{
	/// <summary>
	/// Names the popup's views. Hero, EnemyList and WarList share section objects: EnemyList and
	/// WarList both use the enemy section and differ only in buttons, title and list request. None
	/// means no view is built yet, and SetSection's early return depends on it.
	/// </summary>
	public enum MENU_SECTION
	{
		None,
		Hero,
		EnemyList,
		WarList,
		SinglePlayer
	}

	[SerializeField]
	protected GameObject m_pSectionSelectHero;

	[SerializeField]
	protected GameObject m_pSectionSelectEnemy;

	[SerializeField]
	protected GameObject m_pSectionSinglePlayer;

	/// <summary>
	/// Built in Awake as {hero, enemy, single player}. SetSection depends on that order, since it
	/// maps Hero to 0, EnemyList and WarList to 1 and SinglePlayer to 2, then enables only the
	/// entry at that index.
	/// </summary>
	protected GameObject[] m_vSections;

	[SerializeField]
	protected UISimpleSprite[] m_vTabsHeroOption;

	[SerializeField]
	protected GameObject[] m_vTabsHeroOptionContent;

	[SerializeField]
	protected SpriteRoot m_imgNewSkinIcon;

	[SerializeField]
	protected Transform m_tSectionButtonSelection;

	[SerializeField]
	protected UIButton m_buttonFindMatch;

	[SerializeField]
	protected UIButton m_buttonEnemyList;

	[SerializeField]
	protected SpriteText m_txtLockFindMatch;

	[SerializeField]
	protected SpriteText m_labelTitleList;

	[SerializeField]
	protected ManagedSpawnPool m_poolEnemy;

	[SerializeField]
	protected SpriteRoot m_imgSelectedEnemy;

	[SerializeField]
	protected UIScrollList m_pEnemyScrollList;

	[SerializeField]
	protected UIButton m_btnAttackEnemie;

	[SerializeField]
	protected UIButton m_buttonVisitEnemy;

	[SerializeField]
	protected SpriteText m_labelSectionTitle;

	[SerializeField]
	protected GameObject m_pBulletsDialog;

	[SerializeField]
	protected UISimpleSprite m_sampleBullet;

	/// <summary>
	/// Bullet sprites cloned from m_sampleBullet by CreateBullets, one per bullet up to the server
	/// maximum. The array stays null until the enemy list is first opened, and SetBulletAmount does
	/// nothing while it is null.
	/// </summary>
	protected UISimpleSprite[] m_vBullet;

	[SerializeField]
	protected Transform m_tBulletParent;

	[SerializeField]
	protected BulletPurchaseButton m_buttonPurchaseBulletSingle;

	[SerializeField]
	protected BulletPurchaseButton m_buttonPurchaseBulletPack;

	[SerializeField]
	protected SpriteText m_labelBulletAmount;

	[SerializeField]
	protected SpriteText m_labelBulletReset;

	[SerializeField]
	protected SpriteText m_labelBulletEmptyInfo;

	[SerializeField]
	protected UIButton m_btnWarList;

	[SerializeField]
	protected SpriteRoot[] m_vGreenButton;

	[SerializeField]
	protected SpriteRoot[] m_vPurpleButton;

	[SerializeField]
	protected WelcomeScreenArmyScrollList m_scrollArmy;

	[SerializeField]
	protected Transform m_tBotSet;

	[SerializeField]
	protected Transform m_tBotParentFindMatch;

	[SerializeField]
	protected Transform m_tBotParentSinglePlayer;

	[SerializeField]
	protected TroopsItemData[] m_TroopItems;

	[SerializeField]
	protected Transform m_tHeroImageParent;

	/// <summary>
	/// Holds the same GameObject as m_pHeroIconSprite once SetHeroSinglePlayer has placed the
	/// portrait.
	/// </summary>
	protected GameObject m_pHeroIcon;

	[SerializeField]
	protected GameObject m_pHeroPrice;

	[SerializeField]
	protected ResourceIcon m_imgHeroPrice;

	[SerializeField]
	protected SpriteText m_labelHeroPrice;

	[SerializeField]
	protected SpriteText m_labelHeroInfoSinglePlayer;

	[SerializeField]
	protected UIContainer m_pHeroPriceAligner;

	[SerializeField]
	protected FindMatchSkillIcon[] m_vSkillIconSinglePlayer;

	[SerializeField]
	protected SpawnPool m_pMissionViewItemPool;

	[SerializeField]
	protected UIScrollList m_pMissionViewItemScrollList;

	[SerializeField]
	protected Transform m_tMissionSelection;

	[SerializeField]
	protected SpriteText m_labelMissionDescription;

	[SerializeField]
	protected FindMatchRewardInfoView[] m_vMissionRewards;

	[SerializeField]
	protected GameObject m_pMissionCompletedStuff;

	[SerializeField]
	protected GameObject m_pMissionOngoingStuff;

	[SerializeField]
	protected UIButton m_buttonStartMission;

	[SerializeField]
	protected UIButton m_btnMissionButton;

	[SerializeField]
	protected UITiledSprite m_imgPurpleSelector;

	[SerializeField]
	protected SpriteText m_lblWarEnemiesMessage;

	[SerializeField]
	private FindMatchEnemyViewItem m_pEnemyItemObject;

	[SerializeField]
	protected SimpleSprite m_pHeroIconSprite;

	/// <summary>
	/// Opponent chosen for the next battle. -2 means nothing pending and is the value OnSleep
	/// checks before calling MatchMaking. The Find Match button stores -1, the tutorial path stores
	/// -100, and the enemy lists store a real player id.
	/// </summary>
	protected int m_iPlayerToLoad;

	/// <summary>
	/// Passed to MatchMaking in OnSleep. PrepareBattle clears it, and OnClickAttackSelected sets it
	/// only for the EnemyList view.
	/// </summary>
	protected bool m_bIsRevenge;

	protected HeroType m_eCurrentHeroSinglePlayer;

	/// <summary>
	/// View that OnWake should build. Open(section) sets it, OnSleep clears it to None, and OnWake
	/// turns None into Hero.
	/// </summary>
	protected MENU_SECTION m_eSectionToOpen;

	protected MENU_SECTION m_eCurrentSection;

	protected FindMatchEnemyViewItem m_pSelectedItemEnemy;

	protected FindMatchMissionViewItem m_pSelectedItemMission;

	/// <summary>
	/// Last list item that triggered a page request from Update. Comparing against it stops one
	/// overscroll from requesting the same page on every frame until the new items arrive.
	/// </summary>
	protected IUIListObject m_pLatestLoadedItem;

	/// <summary>
	/// Every enemy received since the list was last cleared. New pages are checked against it by
	/// player id to drop duplicates.
	/// </summary>
	protected List<FindMatchEnemyData> m_vEnemiesList;

	protected List<int> m_vIgnoreList;

	/// <summary>
	/// Currently shown hero option tab: 0 is the hero info page and 1 is the skin list, as
	/// IsSkinListVisible shows. It starts at -1 so that InitHeroOptionTab applies the saved tab
	/// once.
	/// </summary>
	protected int m_iCurrentHeroOptionTab;

	/// <summary>
	/// Set back to false by SetHero so that the next ReloadSkinIconView rebuilds the skin pages for
	/// the new hero instead of only scrolling.
	/// </summary>
	protected bool m_bLoadedHeroSkins;

	private SpriteRoot[] m_spriteSkillIcons;

	[SerializeField]
	private SpriteText[] m_lblSkillSprites;

	private Vector3 CHANGE_INIT_POS;

	/// <summary>
	/// Delay between successive skill icon reveals in _AnimateSkills. It starts at 0.3 seconds and
	/// drops to 0.01 after the first hero switch, so later switches reveal the icons almost
	/// together.
	/// </summary>
	private float m_fSKillAnimTime;

	/// <summary>
	/// Time the last enemy batch finished queuing. LoadEnemyData uses it with m_iLastLoadedCount to
	/// start a new batch's fades after the previous batch's fades.
	/// </summary>
	private float m_fLastLoad;

	private float m_fCumDiff;

	/// <summary>
	/// Items from earlier batches whose fade-in start is estimated to still be pending.
	/// </summary>
	private int m_iLastLoadedCount;

	/// <summary>
	/// One-shot action run by GoToBattle and then cleared, so a caller must set it again before
	/// each battle start.
	/// </summary>
	private CommonDefs.SimpleCommand m_pOnClickFindMatchCallback;

	/// <summary>
	/// One-shot action run by OnClickMissionGo after a mission is loaded, then cleared.
	/// </summary>
	private CommonDefs.SimpleCommand m_pOnClickMissionGoCallback;

	public CommonDefs.SimpleCommand OnClickFindMatchCallback
	{
		get
		{
			return m_pOnClickFindMatchCallback;
		}
		set
		{
			m_pOnClickFindMatchCallback = value;
		}
	}

	public CommonDefs.SimpleCommand OnClickMissionGoCallback
	{
		get
		{
			return m_pOnClickMissionGoCallback;
		}
		set
		{
			m_pOnClickMissionGoCallback = value;
		}
	}

	public FindMatchPopup()
	{
		// Spawn position of the hero model, returned by GetHeroModelInitPos.
		CHANGE_INIT_POS = new Vector3(4.389877f, 84.71236f, -150f);
		m_fSKillAnimTime = 0.3f;
	}

	/// <summary>
	/// Hides the enemy pool prefab or builds a fallback pool, parks the mission prefab at (9990,
	/// 9990, -9999) so it stays active but off screen, and registers the bullet purchase and hero
	/// rotation delegates. It builds m_vSections when it was not set, hides both selectors and the
	/// war message, and fills the bullet reset day into its label text. When the tutorial battle is
	/// not completed, it destroys the skin tab and hides the skin name.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_iCurrentHeroOptionTab = -1;
		m_vEnemiesList = new List<FindMatchEnemyData>();
		if (m_poolEnemy != null)
		{
			m_poolEnemy.GetPrefab().gameObject.SetActive(false);
		}
		else
		{
			CreateEnemyPool();
		}
		if (m_pMissionViewItemPool != null && m_pMissionViewItemPool.GetPrefab() != null)
		{
			m_pMissionViewItemPool.GetPrefab().SetActive(true);
			m_pMissionViewItemPool.GetPrefab().transform.position = new Vector3(9990f, 9990f, -9999f);
		}
		if (m_sampleBullet != null)
		{
			m_sampleBullet.gameObject.SetActive(false);
		}
		if (m_HeroRotateInput != null)
		{
			m_HeroRotateInput.SetInputDelegate(OnHeroInput);
		}
		if (m_buttonPurchaseBulletSingle != null)
		{
			m_buttonPurchaseBulletSingle.SetChangeDelegate(OnChangeBullets);
		}
		if (m_buttonPurchaseBulletPack != null)
		{
			m_buttonPurchaseBulletPack.SetChangeDelegate(OnChangeBullets);
		}
		// Four slots. LoadHeroSkills stores each skill icon's sprite here so that ResetTexts can
		// restore their scale later.
		m_spriteSkillIcons = new SpriteRoot[4];
		if (m_labelSectionTitle != null)
		{
			m_labelSectionTitle.SetColor(Defs.GUI_LIGHT_YELLOW_COLOR, true);
		}
		if (m_vSections == null)
		{
			m_vSections = new GameObject[3] { m_pSectionSelectHero, m_pSectionSelectEnemy, m_pSectionSinglePlayer };
		}
		if (m_tMissionSelection != null)
		{
			m_tMissionSelection.gameObject.SetActive(false);
		}
		SetSelectionRelativeTo(null);
		m_imgPurpleSelector.gameObject.SetActive(false);
		m_lblWarEnemiesMessage.gameObject.SetActive(false);
		if (m_labelBulletReset != null && WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			DayOfWeek bulletResetDayOfWeek = WebServiceHandler.GetInstance().m_ServerDefs.GetBulletResetDayOfWeek();
			// Replaces the <DayOfWeek> placeholder in localized text 1238 with the day that the
			// server definitions name for the bullet reset.
			m_labelBulletReset.text = Lokaki.GetText(1238).Replace("<DayOfWeek>", DorvenexUtility.ToDayOfWeekString(bulletResetDayOfWeek));
		}
		if (m_labelBulletEmptyInfo != null)
		{
			m_labelBulletEmptyInfo.SetColor(Defs.GUI_LIGHT_RED_COLOR, false);
		}
		if (!TutorialBattleSave.IsCompleted())
		{
			// Later loops over m_vTabsHeroOption test each entry against null, and a destroyed
			// Unity object compares equal to null, so the removed skin tab is skipped from then
			// on.
			UnityEngine.Object.Destroy(m_vTabsHeroOption[1].gameObject);
			m_labelHeroSkinName.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Gives every hero option tab its index as Data, which OnInputTabHeroOption reads back, and
	/// sets the war list button's state.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		for (int i = 0; i < m_vTabsHeroOption.Length; i++)
		{
			if (m_vTabsHeroOption[i] != null)
			{
				m_vTabsHeroOption[i].Data = i;
				m_vTabsHeroOption[i].AddInputDelegate(OnInputTabHeroOption);
			}
		}
		if (m_btnWarList != null)
		{
			bool bWarActive = false;
			// The war list is usable only when the player has a clan id above 0, the clan war
			// state is WAR_ACTIVE and the war id is above 0. SetBtnsLocked repeats this exact test
			// when it unlocks the buttons.
			if (Player.GetInstance().GetData().GetClanId() > 0 && ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE && ClanInfoController.Instance.ClanWarId > 0)
			{
				bWarActive = true;
				m_btnWarList.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			if (!bWarActive)
			{
				m_btnWarList.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		m_pSectionSelectHero = null;
		m_pSectionSelectEnemy = null;
		m_pSectionSinglePlayer = null;
		m_vSections = null;
		m_pSelectHeroNext = null;
		m_pSelectHeroPrev = null;
		m_tSectionButtonSelection = null;
		m_buttonFindMatch = null;
		m_labelTitleList = null;
		m_poolEnemy = null;
		m_imgSelectedEnemy = null;
		m_pEnemyScrollList = null;
		m_btnAttackEnemie = null;
		m_labelSectionTitle = null;
		m_btnWarList = null;
		m_vGreenButton = null;
		m_vPurpleButton = null;
		m_tBotSet = null;
		m_tBotParentFindMatch = null;
		m_tBotParentSinglePlayer = null;
		m_TroopItems = null;
		m_tHeroImageParent = null;
		m_pHeroIcon = null;
		m_pHeroPrice = null;
		m_imgHeroPrice = null;
		m_labelHeroPrice = null;
		m_labelHeroInfoSinglePlayer = null;
		m_pHeroPriceAligner = null;
		m_pMissionViewItemPool = null;
		m_pMissionViewItemScrollList = null;
		m_tMissionSelection = null;
		m_labelMissionDescription = null;
		m_vMissionRewards = null;
		m_pMissionCompletedStuff = null;
		m_pMissionOngoingStuff = null;
		m_buttonStartMission = null;
		m_pSelectedItemEnemy = null;
		m_pSelectedItemMission = null;
		m_pLatestLoadedItem = null;
		m_vAvailableHero = null;
		m_vGameHeroes = null;
		m_vEnemiesList = null;
		m_vIgnoreList = null;
		m_HeroSpawnPoint = null;
		m_HeroRotateInput = null;
		m_pHeroInstance = null;
		m_spriteSkillIcons = null;
		m_lblSkillSprites = null;
	}

	/// <summary>
	/// Loads the next enemy page when the list is dragged past its end, which shows as a
	/// ScrollPosition above 1.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (m_pEnemyScrollList.ScrollPosition > 1f)
		{
			// For example, with 10 items loaded, item 9 becomes the marker, the position snaps
			// back to 1, and FindEnemies asks for entries 10 to 19. Another page is requested only
			// once a different item has become the last one.
			IUIListObject itemObject = m_pEnemyScrollList.GetItem(m_pEnemyScrollList.Count - 1);
			if (!object.ReferenceEquals(m_pLatestLoadedItem, itemObject))
			{
				m_pLatestLoadedItem = itemObject;
				m_pEnemyScrollList.ScrollPosition = 1f;
				FindEnemies();
			}
		}
	}

	/// <summary>
	/// Resets the revenge flag, the pending opponent and the army list, then builds the requested
	/// view. Hero is built inline, and every other view goes through SetSection.
	/// </summary>
	protected override void OnWake()
	{
		base.OnWake();
		m_bIsRevenge = false;
		if (m_scrollArmy != null)
		{
			m_scrollArmy.ClearInfo();
		}
		if (m_eSectionToOpen == MENU_SECTION.None)
		{
			m_eSectionToOpen = MENU_SECTION.Hero;
		}
		m_eCurrentSection = MENU_SECTION.None;
		// -2 means no opponent is pending, so closing without choosing one starts no matchmaking
		// in OnSleep.
		m_iPlayerToLoad = -2;
		SetFindMatchEnabled(true);
		SetEnemyListEnabled(true);
		HeroType currentHeroType = Player.GetInstance().GetData().GetCurrentHeroType();
		if (m_eSectionToOpen == MENU_SECTION.Hero)
		{
			if (m_vEnemiesList != null)
			{
				m_vEnemiesList.Clear();
			}
			m_bIsHeroLocked = IsHeroLocked(currentHeroType);
			// SetHero returns at once unless the current section is Hero, so the section is set to
			// Hero only for that call. It is then put back to None, so that a later
			// SetSection(Hero) is not skipped by its equal-section check.
			m_eCurrentSection = MENU_SECTION.Hero;
			SetHero(currentHeroType, m_bIsHeroLocked);
			m_eCurrentSection = MENU_SECTION.None;
			CheckChangeButtons();
			if (m_pHeroInstance != null)
			{
				// The model stays hidden, facing 180 degrees, until AfterWake activates it and
				// plays its animation.
				m_pHeroInstance.SetActive(false);
				m_pHeroInstance.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
				RollBackColor();
			}
			if (HasNewSkin())
			{
				SetHasNewSkinVisible(true);
			}
			else
			{
				SetHasNewSkinVisible(false);
			}
			InitHeroOptionTab();
			// Shrinks the skill labels to INV_SIZE so that _AnimateAllTexts can scale them back to
			// full size one after another.
			for (int i = 0; i < m_lblSkillSprites.Length; i++)
			{
				if (m_lblSkillSprites[i] != null)
				{
					m_lblSkillSprites[i].transform.localScale = INV_SIZE;
				}
			}
			StopCoroutine("_AnimateAllTexts");
			StartCoroutine("_AnimateAllTexts");
		}
		else
		{
			// SetSection(SinglePlayer) starts from m_eCurrentHero, so that field must hold the
			// player's current hero before the call.
			m_eCurrentHero = currentHeroType;
			SetSection(m_eSectionToOpen);
		}
	}

	/// <summary>
	/// Shows the hero hidden in OnWake, plays its Find_Match clip, finishes the tutorial step that
	/// waits for this popup, applies the hero's skin when one is owned, and refreshes the army
	/// list.
	/// </summary>
	protected override void AfterWake()
	{
		base.AfterWake();
		if ((bool)m_pHeroInstance)
		{
			m_pHeroInstance.SetActive(true);
			Animation componentInChildren = m_pHeroInstance.GetComponentInChildren<Animation>();
			if (componentInChildren != null)
			{
				componentInChildren.Play("Find_Match");
			}
		}
		TutorialBaseManagement.Finish("PrepareBattle_WaitFinishOpenFindMatch");
		if (SingletonClass<UnitsSkinManager>.GetInstance().HasHeroSkin(m_eCurrentHero) && (bool)m_pHeroInstance)
		{
			SingletonClass<UnitsSkinManager>.GetInstance().UpdateHeroSkin(m_eCurrentHero, m_pHeroInstance);
		}
		if (m_scrollArmy != null)
		{
			m_scrollArmy.UpdateInfo();
		}
		UpdateHeroSkin();
	}

	protected override void OnClose()
	{
		base.OnClose();
	}

	/// <summary>
	/// Whenever an opponent is still pending, hands it with the revenge flag to matchmaking. It
	/// then empties both lists and clears both section fields, so the next plain open starts in the
	/// Hero view.
	/// </summary>
	protected override void OnSleep()
	{
		base.OnSleep();
		if (m_iPlayerToLoad != -2)
		{
			GameModeChanger.GetInstance().MatchMaking(m_iPlayerToLoad, true, m_bIsRevenge);
		}
		ClearEnemyList();
		ClearMissionList();
		m_eCurrentSection = MENU_SECTION.None;
		m_eSectionToOpen = MENU_SECTION.None;
	}

	/// <summary>
	/// The section must be stored before Open because OnWake reads m_eSectionToOpen.
	/// </summary>
	public void Open(MENU_SECTION eSection)
	{
		m_eSectionToOpen = eSection;
		Open();
	}

	protected override void OnInputBack()
	{
		OnClickBack();
	}

	/// <summary>
	/// Right after SetHero the first call builds the skin list and two pages, then returns without
	/// scrolling. Each further call for the same hero only scrolls the selected skin into view over
	/// 0.3 seconds, deferred through Scheduler.
	/// </summary>
	protected override void ReloadSkinIconView()
	{
		bool bSkinsLoaded = false;
		if (!m_bLoadedHeroSkins)
		{
			m_bLoadedHeroSkins = true;
			bSkinsLoaded = false;
			base.ReloadSkinIconView();
			if (m_pPages != null)
			{
				m_pPages.Create(2);
			}
		}
		else
		{
			bSkinsLoaded = true;
		}
		if (m_listSkinIcon == null || m_pSkinViewSelected == null || !bSkinsLoaded)
		{
			return;
		}
		Scheduler.Execute(delegate
		{
			m_pSkinViewSelected.ScrollToMe(0.3f);
		});
	}

	protected override bool IsSkinListVisible()
	{
		return m_iCurrentHeroOptionTab == 1;
	}

	/// <summary>
	/// In the single-player view the hero browsed with the mission arrows counts as selected, not
	/// the hero shown by the base class.
	/// </summary>
	public override HeroType GetHeroTypeSelected()
	{
		if (m_eCurrentSection == MENU_SECTION.SinglePlayer)
		{
			return m_eCurrentHeroSinglePlayer;
		}
		return base.GetHeroTypeSelected();
	}

	/// <summary>
	/// From Hero, Back clears any pending opponent and closes the popup. From the list or mission
	/// views it returns to Hero. With the section at None, Back only logs the tap.
	/// </summary>
	protected void OnClickBack()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Negative");
		switch (m_eCurrentSection)
		{
		case MENU_SECTION.Hero:
			m_iPlayerToLoad = -2;
			Close();
			break;
		case MENU_SECTION.EnemyList:
		case MENU_SECTION.WarList:
		case MENU_SECTION.SinglePlayer:
			SetSection(MENU_SECTION.Hero);
			break;
		}
		FlurryEventClick("Back");
	}

	/// <summary>
	/// Locks the section buttons until a later SetHero sets them by the new hero's lock state, and
	/// fades the old skill icons out. The short reveal delay makes the next skill animation nearly
	/// immediate.
	/// </summary>
	protected override void OnClickHeroPrev()
	{
		base.OnClickHeroPrev();
		m_fSKillAnimTime = 0.01f;
		SetBtnsLocked(true);
		FlurryEventClick("Hero Prev");
		AnimateHideSkillIcons();
	}

	protected override void OnClickHeroNext()
	{
		base.OnClickHeroNext();
		m_fSKillAnimTime = 0.01f;
		SetBtnsLocked(true);
		FlurryEventClick("Next Hero");
		AnimateHideSkillIcons();
	}

	/// <summary>
	/// In the Hero view this starts a search: during the PrepareBattle tutorial it uses -100, which
	/// skips the shield and tired checks, and otherwise it uses -1. In any other view the button
	/// only returns to Hero and restores the hero tab.
	/// </summary>
	protected void OnClickFindMatch()
	{
		BattleInfosController.Instance.BattleSearchType = BattleInfosController.BATTLE_SEARCH_TYPE.FIND_MATCH;
		if (m_eCurrentSection == MENU_SECTION.Hero)
		{
			if (Tutorial.IsRunning() && TutorialBaseManagement.IsRunningTutorial(TUTORIAL_TYPE.PrepareBattle))
			{
				TutorialBaseManagement.Finish("PrepareBattle_WaitClickFindMatch");
				PrepareBattle(-100);
			}
			else
			{
				FlurryEventClick("Find Match");
				PrepareBattle(-1);
				RollBackColor();
				EventsHelper.OnClickFindMatch();
			}
		}
		else
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			SetSection(MENU_SECTION.Hero);
			InitHeroOptionTab();
		}
	}

	protected void OnClickEnemiesList()
	{
		BattleInfosController.Instance.BattleSearchType = BattleInfosController.BATTLE_SEARCH_TYPE.ENEMY_LIST;
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		FlurryEventClick("Enemies List");
		SetSection(MENU_SECTION.EnemyList);
	}

	protected void OnClickWarEnemies()
	{
		BattleInfosController.Instance.BattleSearchType = BattleInfosController.BATTLE_SEARCH_TYPE.WAR_ENEMIES;
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		FlurryEventClick("War Enemies");
		SetSection(MENU_SECTION.WarList);
		AnalyticsManager.LogEventWithParam("[GAMEPLAY] g. Find Match", "1. Preferred MatchMaking", "War enemies");
	}

	protected void OnClickCloseList()
	{
		Debug.Log("OnClickCloseList");
	}

	protected override void OnClickCloseButton()
	{
		m_iPlayerToLoad = -2;
		base.OnClickCloseButton();
	}

	/// <summary>
	/// PrepareBattle sets m_bIsRevenge to false, so the revenge flag for EnemyList attacks has to
	/// be set after it returns. War list attacks keep the flag false.
	/// </summary>
	protected void OnClickAttackSelected()
	{
		if (m_pSelectedItemEnemy != null)
		{
			FindMatchEnemyData data = m_pSelectedItemEnemy.GetData();
			if (data != null)
			{
				PrepareBattle(data.GetPlayerId());
				if (m_eCurrentSection == MENU_SECTION.EnemyList)
				{
					m_bIsRevenge = true;
				}
				AnalyticsManager.LogEventWithParam("[GAMEPLAY] g. Find Match", "1. Preferred MatchMaking", "Enemy list");
				FlurryEventClick("Attack Enemy List");
			}
		}
	}

	protected void OnClickVisitSelected()
	{
		if (m_pSelectedItemEnemy == null)
		{
			return;
		}
		FindMatchEnemyData data = m_pSelectedItemEnemy.GetData();
		if (data != null)
		{
			GameModeChanger.GetInstance().LoadVisitor(data.GetPlayerId());
		}
	}

	/// <summary>
	/// Opens the skill info popup anchored on the tapped icon, with that icon's skill type and
	/// level.
	/// </summary>
	protected void OnClickSkillIcon(SkillIcon pSkillIcon)
	{
		if (pSkillIcon != null)
		{
			SkillInfoPopup popup = UIPopupManager.GetPopup<SkillInfoPopup>(false);
			if (popup != null)
			{
				popup.SetGameObjectTarget(pSkillIcon.gameObject);
				popup.SetSkillInfo(pSkillIcon.GetSkillType(), pSkillIcon.GetSkillLevel());
				popup.Open();
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
			}
		}
	}

	/// <summary>
	/// Only taps on enemy rows select them. LoadEnemyData attaches this handler only to rows whose
	/// enemy is available.
	/// </summary>
	protected void OnInputEnemyViewItem(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && ptr.targetObj is FindMatchEnemyViewItem)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			FindMatchEnemyViewItem pItemView = (FindMatchEnemyViewItem)ptr.targetObj;
			SetSelectedEnemyItem(pItemView);
		}
	}

	public void FlurryEventClick(string sButtonType)
	{
		AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "Find Match", sButtonType);
		EventsHelper.OnUITapped("Find Match Popup", sButtonType);
	}

	protected void OnClickSinglePlayer()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		SetSection(MENU_SECTION.SinglePlayer);
	}

	/// <summary>
	/// FindHero steps +1 or -1 from the hero shown in the single-player view. SetHeroSinglePlayer
	/// then returns early if the result is the same hero.
	/// </summary>
	protected void OnClickMissionHeroNext()
	{
		VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
		HeroType nextHero = FindHero(m_eCurrentHeroSinglePlayer, 1);
		SetHeroSinglePlayer(nextHero);
		FlurryEventClick("Mission Hero Next");
	}

	protected void OnClickMissionHeroPrev()
	{
		VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
		HeroType nextHero = FindHero(m_eCurrentHeroSinglePlayer, -1);
		SetHeroSinglePlayer(nextHero);
		FlurryEventClick("Mission Hero Prev");
	}

	protected void OnInputMissionViewItem(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && ptr.targetObj is FindMatchMissionViewItem)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			FindMatchMissionViewItem pViewItem = (FindMatchMissionViewItem)ptr.targetObj;
			SetSelectedMission(pViewItem);
		}
	}

	/// <summary>
	/// When the chosen hero is unlocked, it becomes the player's current hero and is saved and
	/// synced before the mission loads, so a locked hero never replaces the current one. The
	/// mission is loaded by its level, and the mission callback runs once and is cleared.
	/// </summary>
	protected void OnClickMissionGo()
	{
		if (m_pSelectedItemMission != null)
		{
			FlurryEventClick("Go Mission");
			VelsaniaAudioList.GetInstance().Play("Prepare_Battle");
			int level = m_pSelectedItemMission.GetData().GetLevel();
			if (!IsHeroLocked(m_eCurrentHeroSinglePlayer))
			{
				Player.GetInstance().GetData().SetCurrentHeroType(m_eCurrentHeroSinglePlayer);
				Player.SerializePlayer();
				WebServiceHandler.GetInstance().SyncServer();
			}
			RollBackColor();
			GameModeChanger.GetInstance().LoadMission(level);
			EventsHelper.OnMissionSelected(level);
			if (OnClickMissionGoCallback != null)
			{
				OnClickMissionGoCallback();
			}
			OnClickMissionGoCallback = null;
		}
		else
		{
			Debug.Log("OnClickMissionGo null");
		}
	}

	/// <summary>
	/// Data holds the tab index set in Start. The type test skips presses on objects whose Data is
	/// not an int.
	/// </summary>
	protected void OnInputTabHeroOption(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT && ((IEZDragDrop)ptr.targetObj).Data is int)
		{
			int iIndex = (int)((IEZDragDrop)ptr.targetObj).Data;
			SetTabViewHeroOption(iIndex);
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}

	/// <summary>
	/// Leaving Hero restores the skill label and icon scales and clears the boost display, and this
	/// runs even when the requested section is already current. After the equal-section check, the
	/// method updates the current section, builds the view for that section, enables only its
	/// section object and replays the hero's Find_Match clip.
	/// </summary>
	public void SetSection(MENU_SECTION eSection)
	{
		if (eSection != MENU_SECTION.Hero)
		{
			ResetTexts();
			SetBoosted(false, false);
		}
		if (m_eCurrentSection == eSection)
		{
			return;
		}
		FlurryEventClick(eSection.ToString());
		MENU_SECTION previousSection = m_eCurrentSection;
		// Must be set before SetHero below, because SetHero does nothing unless the current
		// section is Hero.
		m_eCurrentSection = eSection;
		int iSectionIndex = -1;
		switch (eSection)
		{
		case MENU_SECTION.Hero:
			iSectionIndex = 0;
			if (previousSection == MENU_SECTION.SinglePlayer)
			{
				// Coming back from SinglePlayer, the old model is despawned and the hero field is
				// cleared, so that the hero browsed in the mission view is spawned here and turned
				// to face 180 degrees.
				DespawnHero(m_eCurrentHero);
				m_eCurrentHero = HeroType.NOT_DEFINED;
				if (m_vSections[iSectionIndex] != null)
				{
					m_vSections[iSectionIndex].SetActive(true);
				}
				SetHero(m_eCurrentHeroSinglePlayer, IsHeroLocked(m_eCurrentHeroSinglePlayer));
				if (m_pHeroInstance != null)
				{
					m_pHeroInstance.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
				}
			}
			SetSelectionRelativeTo(null);
			SetBotSetRelativeTo(m_tBotParentFindMatch);
			break;
		case MENU_SECTION.EnemyList:
		case MENU_SECTION.WarList:
			iSectionIndex = 1;
			ClearEnemyList();
			m_lblWarEnemiesMessage.gameObject.SetActive(false);
			if (eSection == MENU_SECTION.EnemyList)
			{
				if (m_pBulletsDialog != null)
				{
					m_pBulletsDialog.SetActive(true);
				}
				UpdateBulletsButton();
				SetBulletAmount(Player.GetInstance().GetData().GetBullet());
				m_btnAttackEnemie.GetTransform().localPosition = m_btnAttackEnemie.GetStartPosition();
				if (m_buttonVisitEnemy != null)
				{
					m_buttonVisitEnemy.gameObject.SetActive(false);
				}
			}
			else
			{
				// In the war list the visit button is shown, so the two buttons are spread around
				// x = 0. For a button width of 100, visit moves to x = -60 and attack to x = +60.
				// Without a visit button, attack sits at x = 0.
				Vector3 startPosition = m_btnAttackEnemie.GetStartPosition();
				startPosition.x = 0f;
				if (m_buttonVisitEnemy != null)
				{
					startPosition.x = m_btnAttackEnemie.GetSize().x * -0.6f;
					m_buttonVisitEnemy.gameObject.SetActive(true);
					m_buttonVisitEnemy.transform.localPosition = startPosition;
					startPosition.x *= -1f;
				}
				m_btnAttackEnemie.GetTransform().localPosition = startPosition;
				if (m_pBulletsDialog != null)
				{
					m_pBulletsDialog.SetActive(false);
				}
			}
			if (m_labelSectionTitle != null)
			{
				if (eSection == MENU_SECTION.WarList)
				{
					m_labelSectionTitle.Text = Lokaki.GetText(200);
					SetSelectionRelativeTo(null);
					SetPurpleSelectorVisible(true);
					// Clan members who are not war participants get a message instead of a list
					// request.
					if (ClanInfoController.Instance.WarParticipant)
					{
						FindEnemies();
					}
					else
					{
						m_lblWarEnemiesMessage.gameObject.SetActive(true);
					}
				}
				else if (eSection == MENU_SECTION.EnemyList)
				{
					m_labelSectionTitle.Text = Lokaki.GetText(199);
					SetSelectionRelativeTo(m_vGreenButton[1]);
					FindEnemies();
				}
			}
			break;
		case MENU_SECTION.SinglePlayer:
			iSectionIndex = 2;
			SetBotSetRelativeTo(m_tBotParentSinglePlayer);
			// Forced so that the portrait, price and skills are rebuilt even when the same hero
			// was shown last time.
			SetHeroSinglePlayer(m_eCurrentHero, true);
			if (GetFindMatchButton() != null)
			{
				GetFindMatchButton().SetControlEnabled(true);
			}
			SetSelectionRelativeTo(m_btnMissionButton);
			UpdateMissionList();
			break;
		}
		for (int i = 0; i < m_vSections.Length; i++)
		{
			if (m_vSections[i] != null)
			{
				if (i == iSectionIndex)
				{
					m_vSections[i].SetActive(true);
				}
				else
				{
					m_vSections[i].SetActive(false);
				}
			}
		}
		if (m_pHeroInstance != null)
		{
			Animation componentInChildren = m_pHeroInstance.GetComponentInChildren<Animation>();
			if (componentInChildren != null)
			{
				componentInChildren.Play("Find_Match");
			}
		}
	}

	/// <summary>
	/// Stores the target first, so that OnSleep can pass it to matchmaking. -100 goes straight to
	/// GoToBattle. An active shield first asks for confirmation, where Yes runs GoToBattle and
	/// Cancel or close resets the target to -2. Otherwise only non-war attacks run the tired check.
	/// </summary>
	public void PrepareBattle(int iPlayerToAttack)
	{
		m_iPlayerToLoad = iPlayerToAttack;
		m_bIsRevenge = false;
		if (iPlayerToAttack == -100)
		{
			GoToBattle();
		}
		else if (Player.GetInstance().GetData().IsShieldEnabled())
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			GenericPopup genericPopup = GenericPopup.Spawn();
			if (genericPopup != null)
			{
				string sTitle = Lokaki.GetText(384);
				string sDescription = Lokaki.GetText(385);
				genericPopup.ShowYesCancel(sTitle, sDescription, GoToBattle, PrepareBattleCancel);
				genericPopup.SetClickCloseDelegate(PrepareBattleCancel);
			}
		}
		else
		{
			bool bCheckTired = false;
			if (m_eCurrentSection == MENU_SECTION.WarList)
			{
				bCheckTired = false;
			}
			else
			{
				bCheckTired = true;
			}
			// When IsHeroTired returns true, GoToBattle is not called here. It is only handed to
			// IsHeroTired as its callback.
			if (!bCheckTired || !DorvenexUtility.IsHeroTired(m_eCurrentHero, GoToBattle))
			{
				GoToBattle();
			}
		}
	}

	private void PrepareBattleCancel()
	{
		m_iPlayerToLoad = -2;
	}

	/// <summary>
	/// Closes the popup, drops the player's shield when one is active, reports war attacks, and
	/// runs the find-match callback once before clearing it.
	/// </summary>
	protected void GoToBattle()
	{
		Close();
		VelsaniaAudioList.GetInstance().Play("Prepare_Battle");
		if (Player.GetInstance().GetData().IsShieldEnabled())
		{
			WebServiceHandler.GetInstance().DisableShield();
		}
		if (m_eCurrentSection == MENU_SECTION.WarList)
		{
			EventsHelper.OnWarEnemyAttack();
		}
		if (m_pOnClickFindMatchCallback != null)
		{
			m_pOnClickFindMatchCallback();
			m_pOnClickFindMatchCallback = null;
		}
	}

	/// <summary>
	/// Ignored outside the Hero view. It also marks the skin list for rebuilding and locks or
	/// unlocks the section buttons to match the hero's lock state.
	/// </summary>
	public override void SetHero(HeroType eHero, bool bHeroLocked)
	{
		if (m_eCurrentSection != MENU_SECTION.Hero)
		{
			return;
		}
		m_bLoadedHeroSkins = false;
		base.SetHero(eHero, bHeroLocked);
		if (bHeroLocked)
		{
			SetBtnsLocked(true);
		}
		else
		{
			SetBtnsLocked(false);
		}
	}

	/// <summary>
	/// After the base class fills the skill icons, it records each icon's sprite for ResetTexts,
	/// hooks up taps, and restarts the reveal animation.
	/// </summary>
	protected override void LoadHeroSkills(HeroInfo pHeroInfo, bool bHeroLocked)
	{
		base.LoadHeroSkills(pHeroInfo, bHeroLocked);
		for (int i = 0; i < m_vSkillIcon.Length; i++)
		{
			FindMatchSkillIcon findMatchSkillIcon = m_vSkillIcon[i];
			if (findMatchSkillIcon != null)
			{
				m_spriteSkillIcons[i] = findMatchSkillIcon.GetSkillIcon().spriteMesh.sprite;
				findMatchSkillIcon.SetOnClickDelegate(OnClickSkillIcon);
			}
		}
		AnimateSkills();
	}

	/// <summary>
	/// Shows a hero in the mission view: portrait, price or lock text, and skills. Locked heroes
	/// are shown from a default HeroInfo, with skill level -1 and no price. The start button is
	/// re-evaluated at the end, because the lock state of the hero decides whether a mission may
	/// start.
	/// </summary>
	protected void SetHeroSinglePlayer(HeroType eHero, bool bForce = false)
	{
		if (!bForce && m_eCurrentHeroSinglePlayer == eHero)
		{
			return;
		}
		m_eCurrentHeroSinglePlayer = eHero;
		bool bUnlocked = !IsHeroLocked(eHero);
		string newHeroPortraitPath = DorvenexUtility.GetNewHeroPortraitPath(3, eHero);
		if (!string.IsNullOrEmpty(newHeroPortraitPath))
		{
			if (m_pHeroIconSprite == null)
			{
				// The portrait sprite is instantiated once and kept. Later heroes only swap its
				// texture and re-parent it under m_tHeroImageParent at unit scale.
				m_pHeroIconSprite = UtilityScript.SafeInstantiateResource<SimpleSprite>(newHeroPortraitPath);
			}
			AvailableSkin currentHeroSkin = SingletonClass<UnitsSkinManager>.GetInstance().GetCurrentHeroSkin(m_eCurrentHeroSinglePlayer);
			Texture2D textureForHeroPortrait = DorvenexUtility.GetTextureForHeroPortrait(m_eCurrentHeroSinglePlayer, currentHeroSkin, bUnlocked, false, true);
			if (m_pHeroIconSprite != null)
			{
				m_pHeroIconSprite.SetTexture(textureForHeroPortrait);
				m_pHeroIcon = m_pHeroIconSprite.gameObject;
				Transform tHeroIcon = m_pHeroIconSprite.transform;
				tHeroIcon.parent = m_tHeroImageParent;
				tHeroIcon.localScale = Vector3.one;
				tHeroIcon.localPosition = Vector3.zero;
			}
		}
		HeroInfo heroInfo = null;
		if (bUnlocked)
		{
			heroInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
		}
		else
		{
			heroInfo = HeroInfo.CreateDefaultHero(eHero);
		}
		UnitData value = GameDataReader.GetHeroData(eHero, heroInfo.GetLevel()).Value;
		if (bUnlocked)
		{
			RESOURCE_TYPE eType;
			int amount;
			// Price of the hero's data at its current level, computed with factor 1, and shown
			// next to the portrait.
			DorvenexUtility.GetDataPrice(out amount, out eType, value, 1f);
			SetHeroLocked(-1);
			SetHeroPrice(eType, amount);
		}
		else
		{
			// Heroes that cannot be unlocked get text naming the Heroes Hall in place of the
			// Heroes Hall level requirement.
			if (IsHeroNotUnlockable(m_eCurrentHeroSinglePlayer))
			{
				string heroLockedText = Lokaki.GetText(1442).Replace("<BuildingName>", DorvenexUtility.BuildingTypeToString(BUILDING_TYPE.HeroesHall));
				SetHeroLockedText(heroLockedText);
			}
			else
			{
				int heroesHallRequirement = Player.GetInstance().GetHeroData().GetHeroesHallRequirement(eHero);
				SetHeroLocked(heroesHallRequirement);
			}
			SetHeroPrice(RESOURCE_TYPE.Undefined, 0);
		}
		HeroInfo.SkillInfo[] allSkillInfo = heroInfo.GetAllSkillInfo();
		for (int i = 0; i < allSkillInfo.Length; i++)
		{
			int iLevel;
			if (!bUnlocked)
			{
				iLevel = -1;
			}
			else
			{
				iLevel = allSkillInfo[i].GetLevel();
			}
			if (i < m_vSkillIconSinglePlayer.Length && m_vSkillIconSinglePlayer[i] != null)
			{
				m_vSkillIconSinglePlayer[i].SetSkill(allSkillInfo[i].GetSkillType(), iLevel);
				SpriteRoot skillIcon = m_vSkillIconSinglePlayer[i].GetSkillIcon();
				if (skillIcon != null)
				{
					// Single-player skill icons are drawn at 0.725 of their start size scale.
					skillIcon.SetSizeScale(skillIcon.GetStartSizeScale() * 0.725f);
				}
			}
		}
		SetStartMissionEnabled(MayStartMission());
	}

	/// <summary>
	/// Resets the fade timing, the known enemies, the selection, the spawned rows and the scroll
	/// state, so that the next FindEnemies starts again from offset 0.
	/// </summary>
	protected void ClearEnemyList()
	{
		m_iLastLoadedCount = 0;
		m_fLastLoad = 0f;
		m_vEnemiesList.Clear();
		SetSelectedEnemyItem(null);
		m_pEnemyScrollList.ClearList(false);
		if (m_poolEnemy != null)
		{
			m_poolEnemy.Clear(true);
		}
		m_pEnemyScrollList.ScrollPosition = 0f;
		m_pLatestLoadedItem = null;
	}

	/// <summary>
	/// The current row count is used as the offset. With 20 rows, the request asks the server for
	/// 10 entries starting at 20, for the current section's list type.
	/// </summary>
	protected void FindEnemies()
	{
		int iPageSize = 10;
		int count = m_pEnemyScrollList.Count;
		Debug.Log("REQUESTING FROM:" + count + " TO:" + (count + 10));
		WebServiceHandler.GetInstance().RequestEnemyList(m_eCurrentSection, count, iPageSize, OnRequestEnemyListResponse);
	}

	/// <summary>
	/// A passed value of 0 ends handling without a change. The text result is parsed as an array.
	/// Entries whose player id is already in m_vEnemiesList are left null in vEnemies, which
	/// LoadEnemyData skips, and the rest are added to m_vEnemiesList.
	/// </summary>
	private void OnRequestEnemyListResponse(int passed, string action, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			return;
		}
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(result);
		ArrayList arrayList = jsonObjectHelper.ToArray();
		if (arrayList == null || arrayList.Count == 0)
		{
			return;
		}
		FindMatchEnemyData[] vEnemies = new FindMatchEnemyData[arrayList.Count];
		for (int i = 0; i < arrayList.Count; i++)
		{
			Hashtable data = (Hashtable)arrayList[i];
			vEnemies[i] = new FindMatchEnemyData();
			vEnemies[i].FromJsonObject(new JsonObjectHelper(data));
			bool bDuplicate = false;
			for (int j = 0; j < m_vEnemiesList.Count; j++)
			{
				if (m_vEnemiesList[j].GetPlayerId() == vEnemies[i].GetPlayerId())
				{
					vEnemies[i] = null;
					bDuplicate = true;
					break;
				}
			}
			if (!bDuplicate)
			{
				m_vEnemiesList.Add(vEnemies[i]);
			}
		}
		// Restarting the coroutine stops a batch that is still being spawned before the new one
		// begins.
		StopCoroutine("LoadEnemyData");
		StartCoroutine("LoadEnemyData", vEnemies);
	}

	/// <summary>
	/// Waits one frame, then spawns a row for each non-null entry and yields a frame whenever
	/// pTimer.MayEndFrame returns true, which spreads the work over several frames. Each row fades
	/// in over 0.075 seconds, starting 0.075 seconds after the previous row, plus the offset from
	/// earlier batches.
	/// </summary>
	protected IEnumerator LoadEnemyData(FindMatchEnemyData[] vData)
	{
		yield return null;
		VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(10);
		if (m_poolEnemy == null)
		{
			CreateEnemyPool();
		}
		float fDiff = 0f;
		// Estimates how many earlier rows have not started fading yet. Example: 10 rows were
		// queued, and 0.3 seconds later total is 4 and remaining is 6, so fDiff is 0.45 and the
		// new rows start after the old ones. The count becomes 6, and then 16 after this batch
		// adds 10.
		if (m_fLastLoad > 0f)
		{
			float timeDiff = Time.time - m_fLastLoad;
			int total = (int)(timeDiff / 0.075f);
			int remaining = m_iLastLoadedCount - total;
			m_iLastLoadedCount = Mathf.Max(0, m_iLastLoadedCount - total);
			if (remaining > 0)
			{
				fDiff = (float)remaining * 0.075f;
			}
			Debug.Log("total:" + total + " remaining:" + remaining + " fzDiff:" + fDiff);
		}
		for (int i = 0; i < vData.Length; i++)
		{
			if (pTimer.MayEndFrame(true))
			{
				yield return null;
			}
			if (vData[i] != null)
			{
				FindMatchEnemyViewItem pItemView = m_poolEnemy.Spawn<FindMatchEnemyViewItem>();
				if (pItemView != null)
				{
					pItemView.SetData(vData[i]);
					if (m_eCurrentSection == MENU_SECTION.EnemyList)
					{
						if (pItemView.GetData().IsAtWar())
						{
							// The plain enemy list leaves out enemies that are at war. Their rows
							// go straight back to the pool.
							m_poolEnemy.Despawn(pItemView.gameObject);
							continue;
						}
						pItemView.SetClanVisible(false);
						pItemView.SetThoriumVisible(true);
						pItemView.SetRemoveBtnVisible(true);
					}
					else if (m_eCurrentSection == MENU_SECTION.WarList)
					{
						pItemView.SetClanVisible(true);
						pItemView.SetThoriumVisible(false);
						pItemView.SetWarBadgeVisible(false);
						pItemView.SetRemoveBtnVisible(false);
					}
					if (pItemView.GetData().IsAvailable())
					{
						pItemView.SetInputDelegate(OnInputEnemyViewItem);
						// Row backgrounds cycle by row position. With two background states, rows
						// alternate between state 0 and state 1.
						pItemView.m_imgBackground.SetState(m_pEnemyScrollList.Count % pItemView.m_imgBackground.States.Length);
					}
					else
					{
						pItemView.RemoveInputDelegate(OnInputEnemyViewItem);
					}
					RenrenorClassExtensions.AddItemFading(m_pEnemyScrollList, pItemView, 0.075f, 0.075f * (float)i + fDiff, true);
				}
			}
		}
		m_fLastLoad = Time.time;
		// Adds every slot of the batch, including null duplicates and skipped war entries.
		m_iLastLoadedCount += vData.Length;
	}

	/// <summary>
	/// Moves the single selection marker onto the chosen row. Null sends the marker back under the
	/// enemy section, hidden. Choosing the selected row again changes nothing before the attack and
	/// visit buttons are refreshed.
	/// </summary>
	protected void SetSelectedEnemyItem(FindMatchEnemyViewItem pItemView)
	{
		if (pItemView == null)
		{
			if (m_pSelectedItemEnemy != null)
			{
				m_pSelectedItemEnemy.RemoveChild(m_imgSelectedEnemy.gameObject);
			}
			m_imgSelectedEnemy.transform.parent = m_pSectionSelectEnemy.transform;
			m_imgSelectedEnemy.gameObject.SetActive(false);
		}
		else if (pItemView != m_pSelectedItemEnemy)
		{
			if (m_pSelectedItemEnemy != null)
			{
				m_pSelectedItemEnemy.RemoveChild(m_imgSelectedEnemy.gameObject);
			}
			m_imgSelectedEnemy.gameObject.SetActive(true);
			Transform tSelectedEnemy = m_imgSelectedEnemy.transform;
			tSelectedEnemy.parent = pItemView.transform;
			// z = -2 places the marker in front of the row's background.
			tSelectedEnemy.localPosition = new Vector3(0f, 0f, -2f);
			tSelectedEnemy.localScale = Vector3.one;
			pItemView.AddChild(m_imgSelectedEnemy.gameObject);
			if (m_imgSelectedEnemy.IsHidden())
			{
				m_imgSelectedEnemy.Hide(false);
			}
		}
		m_pSelectedItemEnemy = pItemView;
		UpdateAttackButton();
	}

	/// <summary>
	/// The hero model in this popup is shown at a uniform scale of 18.
	/// </summary>
	protected override Vector3 GetHeroModelScale()
	{
		float fScale = 18f;
		return new Vector3(fScale, fScale, fScale);
	}

	protected override Vector3 GetHeroModelInitPos()
	{
		return CHANGE_INIT_POS;
	}

	protected void DespawnHero(HeroType eHero)
	{
		SpawnPool heroesGUIModelPool = DorvenexUtility.GetHeroesGUIModelPool(eHero);
		if (heroesGUIModelPool != null)
		{
			heroesGUIModelPool.DespawnAll();
		}
	}

	private void AnimateSkills()
	{
		StopCoroutine("_AnimateSkills");
		StartCoroutine("_AnimateSkills");
	}

	/// <summary>
	/// First shrinks every skill icon to INV_SIZE and waits a frame. It then fades in and scales up
	/// one icon at a time over 0.3 seconds, waiting m_fSKillAnimTime between icons. It stops as
	/// soon as the view is no longer Hero.
	/// </summary>
	private IEnumerator _AnimateSkills()
	{
		for (int j = 0; j < m_vSkillIcon.Length; j++)
		{
			m_vSkillIcon[j].transform.localScale = INV_SIZE;
		}
		yield return null;
		for (int i = 0; i < m_vSkillIcon.Length; i++)
		{
			if (m_eCurrentSection != MENU_SECTION.Hero)
			{
				yield break;
			}
			if (m_vSkillIcon[i] == null)
			{
				continue;
			}
			Component[] vComponents = m_vSkillIcon[i].GetComponentsInChildren(typeof(IColorable), true);
			IColorable[] vSprites = new IColorable[vComponents.Length];
			for (int iComp = 0; iComp < vComponents.Length; iComp++)
			{
				vSprites[iComp] = (IColorable)vComponents[iComp];
			}
			float fDuration = 0.3f;
			VelsaniaFade.DoAlpha(vSprites, EZAnimation.ANIM_MODE.To, 1f, EZAnimation.linear, fDuration, m_fSKillAnimTime);
			EZAnimator.instance.Stop(m_vSkillIcon[i].gameObject, EZAnimation.ANIM_TYPE.Scale, false);
			AnimateScale.Do(m_vSkillIcon[i].gameObject, EZAnimation.ANIM_MODE.FromTo, INV_SIZE, Vector3.one, EZAnimation.expOut, fDuration, m_fSKillAnimTime);
			yield return new WaitForSeconds(m_fSKillAnimTime);
		}
	}

	/// <summary>
	/// Fades every colorable part of all skill icons to alpha 0 over 0.3 seconds, so that the old
	/// hero's skills disappear while the next hero loads.
	/// </summary>
	protected void AnimateHideSkillIcons()
	{
		List<IColorable> vColorables = new List<IColorable>();
		for (int i = 0; i < m_vSkillIcon.Length; i++)
		{
			Component[] vComponents = m_vSkillIcon[i].GetComponentsInChildren(typeof(IColorable), true);
			for (int j = 0; j < vComponents.Length; j++)
			{
				vColorables.Add((IColorable)vComponents[j]);
			}
		}
		VelsaniaFade.DoAlpha(vColorables.ToArray(), EZAnimation.ANIM_MODE.To, 0f, EZAnimation.quadraticIn, 0.3f, 0f);
	}

	/// <summary>
	/// Pops the skill labels from INV_SIZE to full size, each 0.06 seconds after the previous one
	/// and one frame apart.
	/// </summary>
	private IEnumerator _AnimateAllTexts()
	{
		yield return null;
		for (int i = 0; i < m_lblSkillSprites.Length; i++)
		{
			yield return null;
			if (m_lblSkillSprites[i] != null)
			{
				AnimateScale.Do(m_lblSkillSprites[i].gameObject, EZAnimation.ANIM_MODE.FromTo, INV_SIZE, Vector3.one, EZAnimation.expOut, 0.05f, (float)i * 0.06f);
			}
		}
	}

	/// <summary>
	/// In the single-player view the single-player info label is returned in place of the base
	/// label.
	/// </summary>
	protected override SpriteText GetHeroLockedLabel()
	{
		SpriteText result = null;
		if (m_eCurrentSection == MENU_SECTION.SinglePlayer)
		{
			result = m_labelHeroInfoSinglePlayer;
		}
		else
		{
			result = base.GetHeroLockedLabel();
		}
		return result;
	}

	/// <summary>
	/// Removes only the row from the scroll list. The enemy's data stays in m_vEnemiesList, so that
	/// player id is still treated as a duplicate on later pages.
	/// </summary>
	public void RemoveEnemyItem(FindMatchEnemyViewItem pRemoveItem)
	{
		if (pRemoveItem != null && m_vEnemiesList != null)
		{
			m_pEnemyScrollList.RemoveItem(pRemoveItem, false);
		}
	}

	/// <summary>
	/// Locking disables attack, war list, visit, the green buttons, Find Match and Enemy List.
	/// Unlocking enables the green buttons again and enables the war list only under the clan war
	/// test from Start. Attack and visit are left to UpdateAttackButton.
	/// </summary>
	private void SetBtnsLocked(bool bLock)
	{
		if (bLock)
		{
			m_btnAttackEnemie.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_btnWarList.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			if (m_buttonVisitEnemy != null)
			{
				m_buttonVisitEnemy.SetControlEnabled(false);
			}
			for (int i = 0; i < m_vGreenButton.Length; i++)
			{
				if (m_vGreenButton[i] as UIButton != null)
				{
					UIButton pButton = m_vGreenButton[i] as UIButton;
					pButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				}
			}
		}
		else
		{
			for (int j = 0; j < m_vGreenButton.Length; j++)
			{
				if (m_vGreenButton[j] as UIButton != null)
				{
					UIButton pButton = m_vGreenButton[j] as UIButton;
					pButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				}
			}
			if (m_btnWarList != null)
			{
				bool bWarActive = false;
				if (Player.GetInstance().GetData().GetClanId() > 0 && ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE && ClanInfoController.Instance.ClanWarId > 0)
				{
					bWarActive = true;
					m_btnWarList.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				}
				if (!bWarActive)
				{
					m_btnWarList.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				}
			}
		}
		SetFindMatchEnabled(!bLock);
		SetEnemyListEnabled(!bLock);
	}

	/// <summary>
	/// Puts the section highlight on the target, 0.5 in front of it on z, or hides the highlight
	/// when the target is null. The purple selector is always hidden, so the war list turns it on
	/// after calling this method.
	/// </summary>
	protected void SetSelectionRelativeTo(Component pTarget)
	{
		if (m_tSectionButtonSelection != null)
		{
			if (pTarget == null)
			{
				m_tSectionButtonSelection.gameObject.SetActive(false);
			}
			else
			{
				Vector3 position = pTarget.transform.position;
				position.z += -0.5f;
				m_tSectionButtonSelection.position = position;
				m_tSectionButtonSelection.gameObject.SetActive(true);
			}
			SetPurpleSelectorVisible(false);
		}
	}

	/// <summary>
	/// Re-parents the bottom set under the given anchor at unit scale and zero offset, so that it
	/// follows the active view.
	/// </summary>
	protected void SetBotSetRelativeTo(Transform tTarget)
	{
		if (m_tBotSet == null || tTarget == null)
		{
			return;
		}
		m_tBotSet.parent = tTarget;
		m_tBotSet.localScale = Vector3.one;
		m_tBotSet.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Undoes the INV_SIZE shrink of labels and icons, so they are not left invisible when a
	/// non-Hero view shows them.
	/// </summary>
	private void ResetTexts()
	{
		for (int i = 0; i < m_lblSkillSprites.Length; i++)
		{
			if (m_lblSkillSprites[i] != null)
			{
				m_lblSkillSprites[i].GetTransform().localScale = Vector3.one;
			}
		}
		for (int j = 0; j < m_spriteSkillIcons.Length; j++)
		{
			if (m_spriteSkillIcons[j] != null)
			{
				m_spriteSkillIcons[j].GetTransform().localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Undefined hides the price block. Otherwise it sets the resource icon, the amount with
	/// thousand separators, and then realigns the block because the text width may have changed.
	/// </summary>
	protected void SetHeroPrice(RESOURCE_TYPE eResource, int iAmount)
	{
		if (eResource == RESOURCE_TYPE.Undefined)
		{
			if (m_pHeroPrice != null)
			{
				m_pHeroPrice.SetActive(false);
			}
			return;
		}
		if (m_pHeroPrice != null)
		{
			m_pHeroPrice.SetActive(true);
		}
		if (m_imgHeroPrice != null)
		{
			m_imgHeroPrice.SetResourceState(eResource);
		}
		if (m_labelHeroPrice != null)
		{
			m_labelHeroPrice.Text = UtilityScript.ThousandFormat((long)iAmount, false);
		}
		if (m_pHeroPriceAligner != null)
		{
			m_pHeroPriceAligner.UpdatePosition();
		}
	}

	protected void ClearMissionList()
	{
		SetSelectedMission(null);
		m_pMissionViewItemPool.DespawnAll();
		m_pMissionViewItemScrollList.ClearList(false);
	}

	/// <summary>
	/// Needs both the mission pool and the mission scroll list. It clears the old list before
	/// asking the server for the single-player save.
	/// </summary>
	protected void UpdateMissionList()
	{
		if (m_pMissionViewItemPool == null)
		{
			Debug.LogError("Couldnt UpdateMissionList(), Don't have pools");
			return;
		}
		if (m_pMissionViewItemScrollList == null)
		{
			Debug.LogError("Couldnt UpdateMissionList(), Don't have m_pMissionViewItemScrollList");
			return;
		}
		ClearMissionList();
		WebServiceHandler.GetInstance().RequestSPSave(OnRequestMissionListResponse);
	}

	private void OnRequestMissionListResponse(int passed, string action, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			return;
		}
		// Builds every mission from game data between the two mission types, then overlays the
		// saved state by level. Missions without a save are Locked with no medal.
		UnitData[] missionInfoAll = GameDataReader.GetMissionInfoAll(MISSION.TotalDestruction, MISSION.TreasureHunt);
		MissionInfo[] vMissions = new MissionInfo[missionInfoAll.Length];
		for (int i = 0; i < missionInfoAll.Length; i++)
		{
			MissionInfo missionInfo = new MissionInfo();
			missionInfo.SetData(missionInfoAll[i]);
			missionInfo.SetIndex(i);
			vMissions[i] = missionInfo;
		}
		string sTestResult = PlayerPrefs.GetString("test", null);
		if (!string.IsNullOrEmpty(sTestResult))
		{
			result = sTestResult;
		}
		MissionInfo[] vSaved = JsonObjectHelper.ParseJsonArray<MissionInfo>(result);
		bool bNoTodoYet = true;
		MissionInfo pPrevious = null;
		for (int j = 0; j < vMissions.Length; j++)
		{
			MissionInfo pCurrent = vMissions[j];
			int level = pCurrent.GetLevel();
			MissionInfo pSaved = Array.Find(vSaved, (MissionInfo pMission) => pMission.GetLevel() == level);
			if (pSaved == null)
			{
				pCurrent.SetMedal(MEDAL.None);
				pCurrent.SetState(MissionInfo.STATE.Locked);
			}
			else
			{
				pCurrent.CopyFrom(pSaved);
			}
			if (pCurrent.IsLocked())
			{
				if (pPrevious == null)
				{
					pCurrent.SetState(MissionInfo.STATE.Todo);
					bNoTodoYet = false;
				}
				else if (bNoTodoYet && pPrevious.GetState() == MissionInfo.STATE.Completed)
				{
					pCurrent.SetState(MissionInfo.STATE.Todo);
					bNoTodoYet = false;
				}
			}
			pPrevious = pCurrent;
		}
		LoadMission(vMissions);
	}

	private void OnRequestMissionListResponseOld(int passed, string action, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			return;
		}
		Debug.Log(result);
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(result);
		ArrayList arrayList = jsonObjectHelper.ToArray();
		if (arrayList == null || arrayList.Count == 0)
		{
			return;
		}
		List<MissionInfo> vMissions = new List<MissionInfo>(arrayList.Count);
		for (int i = 0; i < arrayList.Count; i++)
		{
			Hashtable data = (Hashtable)arrayList[i];
			MissionInfo missionInfo = new MissionInfo();
			missionInfo.FromJsonObject(new JsonObjectHelper(data));
			if (missionInfo.GetMissionType() != MISSION.BossEvent)
			{
				vMissions.Add(missionInfo);
			}
		}
		MissionInfo[] vDatas = vMissions.ToArray();
		LoadMission(vDatas);
	}

	public void LoadMission(MissionInfo[] vDatas)
	{
		FindMatchMissionViewItem pTodoItem = null;
		for (int i = 0; i < vDatas.Length; i++)
		{
			FindMatchMissionViewItem pItemView = m_pMissionViewItemPool.Spawn<FindMatchMissionViewItem>();
			MissionInfo missionInfo = vDatas[i];
			if (pItemView != null)
			{
				pItemView.SetData(missionInfo);
				pItemView.SetIndexView(i);
				m_pMissionViewItemScrollList.AddItem(pItemView);
				if (pItemView.GetData().GetState() == MissionInfo.STATE.Todo)
				{
					pTodoItem = pItemView;
				}
				pItemView.SetInputDelegate(OnInputMissionViewItem);
			}
		}
		if (pTodoItem == null)
		{
			IUIListObject item = m_pMissionViewItemScrollList.GetItem(m_pMissionViewItemScrollList.Count - 1);
			if (item is FindMatchMissionViewItem)
			{
				pTodoItem = (FindMatchMissionViewItem)item;
			}
		}
		SetSelectedMission(pTodoItem, true);
	}

	public FindMatchMissionViewItem GetSelectedMission()
	{
		return m_pSelectedItemMission;
	}

	/// <summary>
	/// Moves the single selection marker onto the chosen row and shows either the completed panel
	/// or the ongoing panel with its rewards. Null clears the description and both panels. The
	/// start button's state is re-evaluated from the new selection.
	/// </summary>
	protected void SetSelectedMission(FindMatchMissionViewItem pViewItem, bool bAutoScroll = false)
	{
		if (m_pSelectedItemMission != null)
		{
			FindMatchMissionViewItem pSelectedItemMission = m_pSelectedItemMission;
			pSelectedItemMission.RemoveChild(m_tMissionSelection.gameObject);
			m_tMissionSelection.gameObject.SetActive(false);
			m_tMissionSelection.parent = m_pMissionViewItemScrollList.transform;
		}
		if (pViewItem == null)
		{
			m_labelMissionDescription.Text = string.Empty;
			m_pMissionCompletedStuff.SetActive(false);
			m_pMissionOngoingStuff.SetActive(false);
			if (bAutoScroll)
			{
				m_pMissionViewItemScrollList.ScrollListTo(0f);
			}
		}
		else
		{
			if (m_tMissionSelection != null)
			{
				m_tMissionSelection.gameObject.SetActive(true);
				m_tMissionSelection.parent = pViewItem.transform;
				m_tMissionSelection.localPosition = Vector3.zero;
				m_tMissionSelection.localScale = Vector3.one;
				pViewItem.AddChild(m_tMissionSelection.gameObject);
				SpriteRoot pSelectionSprite = m_tMissionSelection.GetComponent<SpriteRoot>();
				if (pSelectionSprite.IsHidden())
				{
					pSelectionSprite.Hide(false);
				}
			}
			if (m_labelMissionDescription != null)
			{
				m_labelMissionDescription.Text = pViewItem.GetData().GetDescriptionLong();
			}
			if (pViewItem.GetData().IsCompleted())
			{
				m_pMissionCompletedStuff.SetActive(true);
				m_pMissionOngoingStuff.SetActive(false);
			}
			else
			{
				m_pMissionCompletedStuff.SetActive(false);
				m_pMissionOngoingStuff.SetActive(true);
				int iMedal = (int)pViewItem.GetData().GetMedal();
				// Reward views up to the earned medal show as completed, and higher ones list
				// their rewards. Example: medal value 1 with views 0 to 2 marks 0 and 1 completed
				// and shows rewards on 2.
				for (int i = 0; i < m_vMissionRewards.Length; i++)
				{
					if (m_vMissionRewards[i] != null)
					{
						if (iMedal < i)
						{
							m_vMissionRewards[i].SetRewards(pViewItem.GetData(), (MEDAL)i, true);
							m_vMissionRewards[i].SetCompleted(false);
						}
						else
						{
							m_vMissionRewards[i].SetCompleted(true);
						}
					}
				}
			}
			m_pSelectedItemMission = pViewItem;
			SetStartMissionEnabled(MayStartMission());
			if (bAutoScroll)
			{
				m_pMissionViewItemScrollList.ScrollToItem(pViewItem, 0.25f);
			}
		}
		m_pSelectedItemMission = pViewItem;
	}

	/// <summary>
	/// A mission may start only when one is selected, it is not locked, and the hero shown in the
	/// mission view is unlocked.
	/// </summary>
	protected bool MayStartMission()
	{
		if (m_pSelectedItemMission == null || m_pSelectedItemMission.IsLocked())
		{
			return false;
		}
		if (IsHeroLocked(m_eCurrentHeroSinglePlayer))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Buttons with a style name change their look through SetControlEnabled. Buttons without one
	/// are recoloured white or gray by hand, label included.
	/// </summary>
	protected void SetStartMissionEnabled(bool bEnabled)
	{
		if (m_buttonStartMission == null)
		{
			return;
		}
		if (m_buttonStartMission.HasStyleName())
		{
			m_buttonStartMission.SetControlEnabled(bEnabled);
		}
		else if (bEnabled)
		{
			m_buttonStartMission.SetControlEnabled(true);
			m_buttonStartMission.SetColor(Color.white);
			if (m_buttonStartMission.spriteText != null)
			{
				m_buttonStartMission.spriteText.SetColor(Color.white);
			}
		}
		else
		{
			m_buttonStartMission.SetControlEnabled(false);
			m_buttonStartMission.SetColor(Color.gray);
			if (m_buttonStartMission.spriteText != null)
			{
				m_buttonStartMission.spriteText.SetColor(Color.gray);
			}
		}
	}

	public GameObject GetButtonMissionGo()
	{
		return m_buttonStartMission.gameObject;
	}

	public GameObject GetButtonMission()
	{
		return m_btnMissionButton.gameObject;
	}

	public MENU_SECTION GetCurrentSelection()
	{
		return m_eCurrentSection;
	}

	public UIScrollList GetMissionView()
	{
		return m_pMissionViewItemScrollList;
	}

	/// <summary>
	/// Returns null for an index outside the skill icon array.
	/// </summary>
	public SpriteRoot GetSkillSlot(int iIndex)
	{
		if (iIndex < 0 || iIndex >= m_vSkillIcon.Length)
		{
			return null;
		}
		return m_vSkillIcon[iIndex].GetSkillIcon();
	}

	public SpriteRoot GetBotSlot(int iIndex)
	{
		if (m_scrollArmy != null)
		{
			WelcomeScreenArmyItemView item = m_scrollArmy.GetItem(iIndex);
			if (item != null)
			{
				return item.GetIcon();
			}
		}
		return null;
	}

	public UIButton GetFindMatchButton()
	{
		return m_buttonFindMatch;
	}

	public UIButton GetEnemyListButton()
	{
		return m_buttonEnemyList;
	}

	public SpriteText GetFindMatchLockLabel()
	{
		return m_txtLockFindMatch;
	}

	/// <summary>
	/// Acts only when both the lock label and the button exist. Until the FindDungeon tutorial is
	/// completed, the auto check shows the red lock label and keeps the button disabled whatever
	/// bEnabled says.
	/// </summary>
	public void SetFindMatchEnabled(bool bEnabled, bool bAutoCheck = true)
	{
		if (GetFindMatchLockLabel() != null)
		{
			if (GetFindMatchButton() != null)
			{
				if (bAutoCheck && !TutorialBattleSave.IsFindDungeonCompleted())
				{
					GetFindMatchLockLabel().gameObject.SetActive(true);
					GetFindMatchButton().SetControlEnabled(false);
					GetFindMatchLockLabel().SetColor(Defs.GUI_LIGHT_RED_COLOR);
				}
				else
				{
					GetFindMatchLockLabel().gameObject.SetActive(false);
					GetFindMatchButton().SetControlEnabled(bEnabled);
				}
			}
		}
	}

	/// <summary>
	/// Until the FindDungeon tutorial is completed, the enemy list button stays disabled whatever
	/// bEnabled says.
	/// </summary>
	public void SetEnemyListEnabled(bool bEnabled)
	{
		if (GetEnemyListButton() != null)
		{
			if (!TutorialBattleSave.IsFindDungeonCompleted())
			{
				GetEnemyListButton().SetControlEnabled(false);
			}
			else
			{
				GetEnemyListButton().SetControlEnabled(bEnabled);
			}
		}
	}

	/// <summary>
	/// Builds the bullet row only once unless bForce is set. Bullets are placed a sprite width plus
	/// a 2 unit gap apart. The empty-bullets label is moved to half of the row's length, which is n
	/// times the spacing minus one gap.
	/// </summary>
	protected void CreateBullets(int iBulletAmount, bool bForce = false)
	{
		if (m_vBullet != null)
		{
			if (!bForce)
			{
				return;
			}
			for (int i = 0; i < m_vBullet.Length; i++)
			{
				UnityEngine.Object.Destroy(m_vBullet[i].gameObject);
			}
		}
		if (m_sampleBullet != null)
		{
			float fBulletGap = 2f;
			float fBulletSpacing = m_sampleBullet.GetSize().x + fBulletGap;
			m_vBullet = new UISimpleSprite[iBulletAmount];
			for (int j = 0; j < iBulletAmount; j++)
			{
				GameObject pBullet = (GameObject)UnityEngine.Object.Instantiate(m_sampleBullet.gameObject);
				pBullet.SetActive(true);
				UISimpleSprite pBulletSprite = pBullet.GetComponent<UISimpleSprite>();
				Vector3 position = new Vector3((float)j * fBulletSpacing, 0f, 0f);
				pBulletSprite.GetTransform().parent = m_tBulletParent;
				pBulletSprite.GetTransform().localScale = Vector3.one;
				pBulletSprite.GetTransform().localPosition = position;
				m_vBullet[j] = pBulletSprite;
			}
			if (m_labelBulletEmptyInfo != null)
			{
				Vector3 localPosition = m_labelBulletEmptyInfo.GetTransform().localPosition;
				// Example: width 10 and 5 bullets give spacing 12, bullets at x = 0, 12 through
				// 48, and the label at (60 - 2) * 0.5 = 29.
				localPosition.x = ((float)iBulletAmount * fBulletSpacing - fBulletGap) * 0.5f;
				m_labelBulletEmptyInfo.GetTransform().localPosition = localPosition;
			}
		}
	}

	/// <summary>
	/// Writes the amount into localized text 1237 and shows the empty warning at zero or below.
	/// Bullets below the amount are set full (state 1) and the rest empty (state 0). With bAnimate,
	/// bullets that are not yet full refill through SetBulletEnabled, 0.07 seconds apart.
	/// </summary>
	protected void SetBulletAmount(int iAmount, bool bAnimate = false)
	{
		if (m_vBullet == null)
		{
			return;
		}
		if (m_labelBulletAmount != null)
		{
			m_labelBulletAmount.Text = Lokaki.GetText(1237).Replace("<Amount>", UtilityScript.ThousandFormat((long)iAmount, false));
		}
		if (m_labelBulletEmptyInfo != null)
		{
			if (iAmount <= 0)
			{
				m_labelBulletEmptyInfo.gameObject.SetActive(true);
			}
			else
			{
				m_labelBulletEmptyInfo.gameObject.SetActive(false);
			}
		}
		int iAnimatedCount = 0;
		for (int i = 0; i < m_vBullet.Length; i++)
		{
			if (i < iAmount)
			{
				int state = m_vBullet[i].GetState();
				int iFullState = 1;
				if (bAnimate && state != iFullState)
				{
					// Only refilling bullets add to the stagger. Going from 2 to 5 bullets
					// animates bullets 2, 3 and 4 at 0, 0.07 and 0.14 seconds.
					StartCoroutine(SetBulletEnabled(m_vBullet[i], 0.07f * (float)iAnimatedCount++));
					continue;
				}
				m_vBullet[i].SetToggleState(iFullState, false);
				m_vBullet[i].SetSizeScale(m_vBullet[i].GetStartSizeScale());
			}
			else
			{
				m_vBullet[i].SetToggleState(0, false);
			}
		}
	}

	/// <summary>
	/// After its delay it does nothing if the enemy list is no longer shown or the bullet is
	/// already full. Otherwise it fills the bullet and pulses it to 1.2 times its start scale and
	/// back once.
	/// </summary>
	protected IEnumerator SetBulletEnabled(UISimpleSprite pBullet, float fWaitAmount)
	{
		yield return new WaitForSeconds(fWaitAmount);
		if (m_eCurrentSection != MENU_SECTION.EnemyList)
		{
			yield break;
		}
		if (pBullet.GetState() == 1)
		{
			yield break;
		}
		pBullet.SetToggleState(1, false);
		Vector2 vScaleStart = pBullet.GetStartSizeScale();
		Vector2 vScaleFinal = pBullet.GetStartSizeScale() * 1.2f;
		float fDuration = 0.15f;
		AnimateSpriteSizeScale pAnim = AnimateSpriteSizeScale.Do(pBullet, EZAnimation.ANIM_MODE.FromTo, vScaleStart, vScaleFinal, EZAnimation.cubicOut, 0f - fDuration);
		pAnim.pingPong = true;
		pAnim.pingPongAmount = 1;
	}

	/// <summary>
	/// Ensures the row exists at the server's bullet maximum. Slot 0 is the single purchase and
	/// slot 1 is the pack purchase.
	/// </summary>
	protected void UpdateBulletsButton()
	{
		int bulletMax = WebServiceHandler.GetInstance().m_ServerDefs.GetBulletMax();
		CreateBullets(bulletMax);
		if (m_buttonPurchaseBulletSingle != null)
		{
			m_buttonPurchaseBulletSingle.SetPackId(0);
		}
		if (m_buttonPurchaseBulletPack != null)
		{
			m_buttonPurchaseBulletPack.SetPackId(1);
		}
	}

	/// <summary>
	/// Attack needs a selected enemy and, in the enemy list, at least one bullet. War list attacks
	/// need no bullets. Visit needs only a selection.
	/// </summary>
	protected void UpdateAttackButton()
	{
		if (m_btnAttackEnemie != null)
		{
			bool bAttackEnabled = true;
			bool bVisitEnabled = true;
			if (m_pSelectedItemEnemy == null)
			{
				bAttackEnabled = false;
				bVisitEnabled = false;
			}
			else if (m_eCurrentSection == MENU_SECTION.EnemyList && Player.GetInstance().GetData().GetBullet() <= 0)
			{
				bAttackEnabled = false;
			}
			if (m_btnAttackEnemie.HasStyleName())
			{
				m_btnAttackEnemie.SetControlEnabled(bAttackEnabled);
			}
			else if (bAttackEnabled)
			{
				m_btnAttackEnemie.SetControlEnabled(true);
				m_btnAttackEnemie.SetColor(Defs.GUI_BUTTON_PURPLE);
			}
			else
			{
				m_btnAttackEnemie.SetControlEnabled(false);
				m_btnAttackEnemie.SetColor(Color.gray);
			}
			if (m_buttonVisitEnemy != null)
			{
				m_buttonVisitEnemy.SetControlEnabled(bVisitEnabled);
			}
		}
	}

	/// <summary>
	/// Runs after a bullet purchase changes the count: rebuilds the purchase buttons, animates the
	/// refill and re-checks the attack button.
	/// </summary>
	protected void OnChangeBullets()
	{
		UpdateBulletsButton();
		int bullet = Player.GetInstance().GetData().GetBullet();
		SetBulletAmount(bullet, true);
		UpdateAttackButton();
	}

	/// <summary>
	/// Saves the chosen tab, shows its content and gives it toggle state 0, with 1 for the other
	/// tabs. Opening the skin tab (1) also stores the current total skin count, which clears the
	/// new-skin badge until the total changes.
	/// </summary>
	protected void SetTabViewHeroOption(int iIndex)
	{
		m_iCurrentHeroOptionTab = iIndex;
		DorvenexGameSaver.SetFindMatchHeroTab(iIndex);
		for (int i = 0; i < m_vTabsHeroOption.Length; i++)
		{
			if (m_vTabsHeroOption[i] != null)
			{
				m_vTabsHeroOption[i].Start();
				if (i == iIndex)
				{
					m_vTabsHeroOptionContent[i].SetActive(true);
					m_vTabsHeroOption[i].SetToggleState(0);
				}
				else
				{
					m_vTabsHeroOptionContent[i].SetActive(false);
					m_vTabsHeroOption[i].SetToggleState(1);
				}
			}
		}
		switch (iIndex)
		{
		case 0:
			break;
		case 1:
			ReloadSkinIconView();
			if (HasNewSkin())
			{
				DorvenexGameSaver.SetFindMatchHeroVersion(SingletonClass<UnitsSkinManager>.GetInstance().GetTotalSkinAmount());
			}
			SetHasNewSkinVisible(false);
			break;
		}
	}

	/// <summary>
	/// The stored count differs from the current total skin count. For example, 12 stored against
	/// 14 now counts as new skins.
	/// </summary>
	protected bool HasNewSkin()
	{
		int findMatchHeroVersion = DorvenexGameSaver.GetFindMatchHeroVersion();
		int totalSkinAmount = SingletonClass<UnitsSkinManager>.GetInstance().GetTotalSkinAmount();
		if (findMatchHeroVersion != totalSkinAmount)
		{
			return true;
		}
		return false;
	}

	protected void SetHasNewSkinVisible(bool bVisible)
	{
		if (m_imgNewSkinIcon != null)
		{
			m_imgNewSkinIcon.gameObject.SetActive(bVisible);
		}
	}

	/// <summary>
	/// Runs only while no tab has been chosen. The tutorial forces tab 0, and otherwise the saved
	/// tab is used. The switch is deferred through Scheduler.
	/// </summary>
	protected void InitHeroOptionTab()
	{
		if (m_iCurrentHeroOptionTab == -1)
		{
			int iDefaultTab;
			if (Tutorial.IsRunning())
			{
				iDefaultTab = 0;
			}
			else
			{
				iDefaultTab = DorvenexGameSaver.GetFindMatchHeroTab();
			}
			Scheduler.Execute(delegate
			{
				SetTabViewHeroOption(iDefaultTab);
			});
		}
	}

	private void SetPurpleSelectorVisible(bool bVisible)
	{
		m_imgPurpleSelector.gameObject.SetActive(bVisible);
	}

	/// <summary>
	/// Destroys any earlier fallback pool by its name before creating a new one from
	/// m_pEnemyItemObject, so repeated calls do not pile up pools.
	/// </summary>
	private void CreateEnemyPool()
	{
		GameObject pOldPool = GameObject.Find("EnemyItemPoolBackup");
		if (pOldPool != null)
		{
			UnityEngine.Object.Destroy(pOldPool.gameObject);
		}
		m_poolEnemy = SpawnPool.Create<ManagedSpawnPool>(m_pEnemyItemObject.gameObject, "EnemyItemPoolBackup");
	}
}

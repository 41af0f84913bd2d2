/*
 * Runs a two-tab popup that lists quests and achievements taken from AchieveController. On each
 * wake the cached list is refilled. _PopulateAchieves then groups the entries that fit the current
 * tab by group type and builds title, separator and row items from three spawn pools, one group
 * per frame. In the Quests tab the recommended quest is shown in its own RecommendedItem, and the
 * list is moved and shortened to make room for it. Collecting a reward can play a resource
 * particle flight, bumps the tab progress and recounts the badges. A Go button opens Game Center
 * achievements, authenticating first when needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsPopup : DorvenexPopupBase
{
	[SerializeField]
	private GameObject m_GameCenterInfo;

	[SerializeField]
	private UISimpleSprite m_spriteGameCenter;

	[SerializeField]
	private UIButton m_btnGo;

	[SerializeField]
	private UIScrollList m_ScrollListView;

	[SerializeField]
	private SpawnPool m_pAchievementsPool;

	[SerializeField]
	private SpawnPool m_pAchievementsGroupPool;

	[SerializeField]
	private SpawnPool m_pAchievementsSeparatorPool;

	[SerializeField]
	private UISimpleSprite m_spriteScrollEdgeTop;

	[SerializeField]
	private UITiledSprite[] m_Tabs;

	[SerializeField]
	private RecommendedItem m_RecommendedItem;

	[SerializeField]
	private UIProgressBar m_progressTab;


	[SerializeField]
	private SpriteText m_lblProgressStatus;

	[SerializeField]
	private ResourceEmitter m_ResourceEmitter;

	/// <summary>
	/// Layout for the Quests tab: the list sits lower (y -37) and is shorter (134 high) than in the
	/// Achievements tab (y -6, 195 high), which leaves room for the recommended quest.
	/// SetRecommendedVisible switches between the two sets.
	/// </summary>
	private Vector3 LIST_POSITION_QUEST = new Vector3(3.362293f, -37f);

	private Vector3 LIST_SIZE_QUEST = new Vector3(362f, 134f);

	private Vector3 LIST_EDGE_TOP_POSISITION_QUEST = new Vector3(0.9174518f, 26.83117f, -0.1f);

	private Vector3 LIST_POSITION_ACHIEVES = new Vector3(3.362293f, -6f);

	private Vector3 LIST_SIZE_ACHIEVES = new Vector3(362f, 195f);

	private Vector3 LIST_EDGE_TOP_POSISITION_ACHIEVES = new Vector3(0.9174518f, 89f, -0.1f);

	/// <summary>
	/// m_eCurrentView is the tab being shown and drives the filtering in _PopulateAchieves.
	/// m_eLastview lets OnTabPress ignore a press on the tab that is already active.
	/// </summary>
	private AchievementsView m_eCurrentView;

	private AchievementsView m_eLastview;

	/// <summary>
	/// Both counters are set in AfterWake and read by UpdateTabProgress.
	/// </summary>
	private int m_iTotalAchievements;

	private int m_iCompletedAchievements;

	private int m_iTotalQuests;

	private int m_iCompletedQuests;

	/// <summary>
	/// Guards LoadingScreen.CloseLoading so that only one finished populate run closes it, even
	/// when several runs complete.
	/// </summary>
	private bool m_bShowingLoad;

	/// <summary>
	/// Holds the non-null achievements copied from AchieveController in AfterWake. OnWake empties
	/// it first, so reopening the popup does not add duplicates.
	/// </summary>
	private List<Achievement> m_vAchieveList = new List<Achievement>();

	/// <summary>
	/// Rows with this ID are left out of the Quests list and are not given the Quest item type.
	/// </summary>
	private int m_iRecommendedId = -1;

	[SerializeField]
	private GameObject m_pAchievementItem;

	[SerializeField]
	private GameObject m_pGroupTitleItem;

	[SerializeField]
	private GameObject m_pSeparatorItem;

	[SerializeField]
	protected Transform[] m_vTutorialRecommended;

	/// <summary>
	/// Fixed scene items inserted into the Quests list after each group title.
	/// SetQuestNonRecommendedItemsVisible toggles them.
	/// </summary>
	[SerializeField]
	protected GameObject[] m_vNonRecommendedItems;

	[SerializeField]
	protected EnumerableBadge m_pBadgeQuest;

	[SerializeField]
	protected EnumerableBadge m_pBadgeAchievement;

	private VelsaniaTimingChecker m_pTimer;

	/// <summary>
	/// Set when the Go button had to authenticate first, so that OnSynchWithSuccess can open the
	/// achievements view once login completes.
	/// </summary>
	private bool m_bShowAchievementRequested;

	protected override void Start()
	{
		base.Start();
		// Each tab stores its index in Data. OnTabPress reads it back and maps it with
		// IndexToViewType, so the tab order must be 0 for Quests and 1 for Achievements.
		for (int i = 0; i < m_Tabs.Length; i++)
		{
			m_Tabs[i].Data = i;
			((AutoSpriteControlBase)m_Tabs[i]).SetInputDelegate((EZInputDelegate)OnTabPress);
		}
		if (m_btnGo != null)
		{
			((AutoSpriteControlBase)m_btnGo).SetInputDelegate((EZInputDelegate)OnClickGo);
		}
		// The loading screen shown here is hidden once the list is filled (_PopulateAchieves).
		m_bShowingLoad = true;
		LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll);
		SetCurrentTab(0);
		UpdateGameCenterView();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The pools are despawned and cleared before the list is cleared and the pool components
		// are destroyed. The fields are then nulled so they no longer reference scene objects.
		m_pAchievementsPool.DespawnAll();
		m_pAchievementsPool.Clear(true);
		m_pAchievementsGroupPool.DespawnAll();
		m_pAchievementsGroupPool.Clear(true);
		m_pAchievementsSeparatorPool.DespawnAll();
		m_pAchievementsSeparatorPool.Clear(true);
		m_ScrollListView.ClearList(true);
		UnityEngine.Object.Destroy(m_pAchievementsPool);
		UnityEngine.Object.Destroy(m_pAchievementsGroupPool);
		UnityEngine.Object.Destroy(m_pAchievementsSeparatorPool);
		m_GameCenterInfo = null;
		m_spriteGameCenter = null;
		m_btnGo = null;
		m_ScrollListView = null;
		m_pAchievementsPool = null;
		m_pAchievementsGroupPool = null;
		m_pAchievementsSeparatorPool = null;
		m_spriteScrollEdgeTop = null;
		m_Tabs = null;
		m_RecommendedItem = null;
		m_progressTab = null;
		m_lblProgressStatus = null;
		m_ResourceEmitter = null;
		m_vAchieveList = null;
		m_pAchievementItem = null;
		m_pGroupTitleItem = null;
		m_pSeparatorItem = null;
		m_vTutorialRecommended = null;
		m_vNonRecommendedItems = null;
	}

	protected override void Awake()
	{
		base.Awake();
		if (m_RecommendedItem != null)
		{
			m_RecommendedItem.SetCollectEnabled(false);
			((Component)m_RecommendedItem).gameObject.SetActive(false);
		}
		if (m_GameCenterInfo != null)
		{
			m_GameCenterInfo.gameObject.SetActive(false);
		}
		m_lblProgressStatus.Text = string.Empty;
		// Pools not assigned in the inspector are created from the row prefabs before ClearList
		// and _PopulateAchieves use them.
		if (m_pAchievementsPool == null)
		{
			m_pAchievementsPool = SpawnPool.Create(m_pAchievementItem);
		}
		if (m_pAchievementsGroupPool == null)
		{
			m_pAchievementsGroupPool = SpawnPool.Create(m_pGroupTitleItem);
		}
		if (m_pAchievementsSeparatorPool == null)
		{
			m_pAchievementsSeparatorPool = SpawnPool.Create(m_pSeparatorItem);
		}
		m_pTimer = new VelsaniaTimingChecker(10);
		// Badges start at zero without animation; UpdateBadges sets the real counts on wake.
		if (m_pBadgeAchievement != null)
		{
			m_pBadgeAchievement.SetAmount(0, false);
		}
		if (m_pBadgeQuest != null)
		{
			m_pBadgeQuest.SetAmount(0, false);
		}
	}

	protected override void OnWake()
	{
		base.OnWake();
		// The cached list is emptied here because AfterWake appends to it. The scroll list is
		// cleared so rows from the last opening are not shown.
		if (m_vAchieveList != null)
		{
			m_vAchieveList.Clear();
		}
		ClearList();
		UpdateBadges(true);
	}

	protected override void DoShowAnimation()
	{
		// The popup starts at zero scale, and its position is animated from 10 units above down to
		// where it rests, with a back-out ease. OnShow is handed to this position animation.
		Vector3 localPosition = base.transform.localPosition;
		base.transform.localScale = Vector3.zero;
		AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.By, localPosition + new Vector3(0f, 10f), localPosition, new EZAnimation.Interpolator(EZAnimation.backOut), GetShowAnimDur(), 0f, null, OnShow);
		AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.By, Vector3.zero, Vector3.one, new EZAnimation.Interpolator(EZAnimation.linear), 0f, GetDefaultAnimDelay());
	}

	protected override void DoHideAnimation()
	{
		Scheduler.Execute(_DoHideAnimation);
	}

	/// <summary>
	/// The reverse of the show animation: the popup moves 10 units up with a back-in ease and
	/// scales to zero, and OnHide is handed to the position animation.
	/// </summary>
	private void _DoHideAnimation()
	{
		Vector3 localPosition = base.transform.localPosition;
		AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.By, localPosition, localPosition + new Vector3(0f, 10f), new EZAnimation.Interpolator(EZAnimation.backIn), GetHideAnimDur(), 0f, null, OnHide);
		AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.By, Vector3.one, Vector3.zero, new EZAnimation.Interpolator(EZAnimation.linear), 0f, GetDefaultAnimDelay());
	}

	protected override void AfterWake()
	{
		base.AfterWake();
		TutorialBaseManagement.Finish("Quest_WaitMenuOpenAnimation");
		// Null entries in the controller list are skipped, so the counts below and every later
		// lookup work only on real achievements.
		foreach (Achievement achieve in AchieveController.GetInstance().AchievementList)
		{
			if (achieve != null)
			{
				m_vAchieveList.Add(achieve);
			}
		}
		// The tab progress counts every entry of the list and those already collected.
		m_iTotalAchievements = m_vAchieveList.Count;
		m_iCompletedAchievements = m_vAchieveList.FindAll((Achievement achieve) => achieve.IsCollected).Count;
		// The first populate runs under whatever view was held before. The view is then forced to
		// Quests, and UpdateView clears the list and restarts the coroutine, so the popup always
		// opens on the Quests tab.
		SetAchievementsView();
		m_eCurrentView = AchievementsView.Quests;
		m_eLastview = m_eCurrentView;
		SetCurrentTab(0);
		UpdateView();
	}

	protected override void OnClose()
	{
		base.OnClose();
		TutorialBaseManagement.Finish("Quest_WaitCloseMenu");
	}

	private void OnClickGo(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			OnAchievementClick();
		}
	}

	/// <summary>
	/// When the player is already authenticated, the achievements view opens at once. Otherwise the
	/// request is remembered and authentication starts; OnAuthenticationSuccess then leads through
	/// a Game Center login to OnSynchWithSuccess.
	/// </summary>
	private void OnAchievementClick()
	{
		OnAnalyticsEventClick("Go Game Center");
		if (RenrenorDirect.GameCenter.IsAuthenticated())
		{
			RenrenorDirect.GameCenter.ShowAchievements();
			return;
		}
		m_bShowAchievementRequested = true;
		RenrenorDirect.GameCenter.AuthenticateLocalPlayer(OnAuthenticationSuccess, OnAuthenticationFail);
	}

	private void OnAuthenticationSuccess(string sIdentifier)
	{
		// The identifier returned by authentication is stored on WebServiceHandler before the Game
		// Center login runs.
		WebServiceHandler.GetInstance().UniqueIdentifier = sIdentifier;
		GCLoginManager gCLoginManager = new GCLoginManager();
		gCLoginManager.LoginWithGameCenter(OnSynchWithSuccess);
	}

	public void OnSynchWithSuccess()
	{
		// The retry goes through OnAchievementClick again. The flag is cleared afterwards, so a
		// later sync without a new Go press does not open the view.
		if (m_bShowAchievementRequested)
		{
			OnAchievementClick();
		}
		m_bShowAchievementRequested = false;
	}

	private void OnAuthenticationFail(string sFailMessage, bool bShouldBlockFlow = false)
	{
		// Input is unlocked before the error popup appears, and the <Error> placeholder in the
		// localized text is replaced by the failure message.
		UIManager.instance.UnlockInput();
		GenericPopup genericPopup = GenericPopup.Spawn();
		genericPopup.ShowConfirm(Lokaki.GetText(1679).Replace("<Error>", sFailMessage));
	}

	private void OnTabPress(ref POINTER_INFO ptr)
	{
		if (ptr.evt != Defs.GUI_PRESS_EVENT)
		{
			return;
		}
		// Only controls whose Data holds an int count as tabs; anything else plays the negative
		// click and changes nothing.
		if (ptr.targetObj.Data is int)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			int iTabIndex = (int)ptr.targetObj.Data;
			m_eCurrentView = IndexToViewType(iTabIndex);
			// Pressing the tab already shown does not rebuild the list, because the view is
			// compared with m_eLastview. For example, pressing tab 1 while Quests is shown
			// switches to Achievements and repopulates.
			if (m_eCurrentView != m_eLastview)
			{
				SetCurrentTab(iTabIndex);
				UpdateView();
				m_eLastview = m_eCurrentView;
			}
		}
		else
		{
			VelsaniaAudioList.GetInstance().Play("Click_Negative");
		}
	}

	private void SetCurrentTab(int iIndex)
	{
		// Every tab is reset to state 1 at z 0, then the chosen tab alone gets state 0 and z -1.
		for (int i = 0; i < m_Tabs.Length; i++)
		{
			m_Tabs[i].SetState(1);
			Vector3 localPosition = m_Tabs[i].GetTransform().localPosition;
			m_Tabs[i].GetTransform().localPosition = new Vector3(localPosition.x, localPosition.y, 0f);
		}
		Vector3 vActivePosition = m_Tabs[iIndex].GetTransform().localPosition;
		m_Tabs[iIndex].SetState(0);
		m_Tabs[iIndex].GetTransform().localPosition = new Vector3(vActivePosition.x, vActivePosition.y, -1f);
		// The analytics label is m_eCurrentView, so callers set the view before calling this, as
		// OnTabPress does.
		OnAnalyticsEventClick(m_eCurrentView.ToString());
	}

	public void UpdateView()
	{
		// With the None view, which comes from a tab index other than 0 or 1, the list is only
		// cleared and stays empty.
		ClearList();
		switch (m_eCurrentView)
		{
		case AchievementsView.Quests:
			SetQuestsView();
			break;
		case AchievementsView.Achievements:
			SetAchievementsView();
			break;
		}
	}

	private void SetQuestsView()
	{
		UpdateGameCenterView();
		SetRecommendedVisible(true);
		UpdateRecommended();
		// Stopping by name halts a population still in progress, so rows from an earlier run are
		// not added alongside the new ones.
		StopCoroutine("_PopulateAchieves");
		StartCoroutine("_PopulateAchieves");
	}

	private void UpdateGameCenterView()
	{
		// For one publisher value the Game Center block is hidden; otherwise it is shown with its
		// sprite in state 1.
		if (RenrenorConfigReader.GetPublisher() == Defs.Publisher_e.ELLAVAN)
		{
			m_GameCenterInfo.gameObject.SetActive(false);
		}
		else
		{
			m_GameCenterInfo.gameObject.SetActive(true);
			((AutoSpriteBase)m_spriteGameCenter).SetState(1);
		}
	}

	private void SetAchievementsView()
	{
		UpdateGameCenterView();
		SetRecommendedVisible(false);
		StopCoroutine("_PopulateAchieves");
		StartCoroutine("_PopulateAchieves");
	}

	protected void SetRecommendedVisible(bool bVisible)
	{
		if ((bool)m_RecommendedItem)
		{
			((Component)m_RecommendedItem).gameObject.SetActive(bVisible);
		}
		if (m_ScrollListView != null)
		{
			if (bVisible)
			{
				((Component)m_ScrollListView).transform.localPosition = LIST_POSITION_QUEST;
				m_ScrollListView.viewableArea = LIST_SIZE_QUEST;
			}
			else
			{
				((Component)m_ScrollListView).transform.localPosition = LIST_POSITION_ACHIEVES;
				m_ScrollListView.viewableArea = LIST_SIZE_ACHIEVES;
			}
			m_ScrollListView.UpdateCamera();
		}
		if (m_spriteScrollEdgeTop != null)
		{
			if (bVisible)
			{
				m_spriteScrollEdgeTop.GetTransform().localPosition = LIST_EDGE_TOP_POSISITION_QUEST;
			}
			else
			{
				m_spriteScrollEdgeTop.GetTransform().localPosition = LIST_EDGE_TOP_POSISITION_ACHIEVES;
			}
		}
	}

	private IEnumerator _PopulateAchieves()
	{
		// The first pass groups matching entries by group type. The second pass builds, for each
		// group, one title, the quest extras, one separator and then the rows.
		Dictionary<AchievementDefs.GROUP_TYPE, List<Achievement>> group_list = new Dictionary<AchievementDefs.GROUP_TYPE, List<Achievement>>();
		for (int i = 0; i < m_vAchieveList.Count; i++)
		{
			// In the Quests view the entry shown by the recommended item is skipped, but only when
			// that item exists.
			if (m_RecommendedItem != null)
			{
				if (m_iRecommendedId == m_vAchieveList[i].ID)
				{
					if (m_eCurrentView == AchievementsView.Quests)
					{
						continue;
					}
				}
			}
			// Quests go only into the Quests view and achievements only into the Achievements
			// view. Under None nothing matches, group_list stays empty and the run goes straight
			// to the final refresh.
			if ((m_vAchieveList[i].Type == AchievementDefs.ACHIEVEMENT_TYPE.QUEST && m_eCurrentView == AchievementsView.Quests) || (m_vAchieveList[i].Type == AchievementDefs.ACHIEVEMENT_TYPE.ACHIEVEMENT && m_eCurrentView == AchievementsView.Achievements))
			{
				// Every group name that ConvertToEnumGroup does not know lands in a single
				// GROUP_TYPE.None group.
				AchievementDefs.GROUP_TYPE key = ConvertToEnumGroup(m_vAchieveList[i].Group);
				if (!group_list.ContainsKey(key))
				{
					group_list.Add(key, new List<Achievement>());
				}
				group_list[key].Add(m_vAchieveList[i]);
			}
		}
		Dictionary<AchievementDefs.GROUP_TYPE, List<Achievement>>.KeyCollection.Enumerator groupEnumerator = group_list.Keys.GetEnumerator();
		try
		{
			while (groupEnumerator.MoveNext())
			{
				AchievementDefs.GROUP_TYPE eGroup = groupEnumerator.Current;
				GameObject pRowObject = m_pAchievementsGroupPool.Spawn(pParent: m_ScrollListView.contentPivot).gameObject;
				AchievementTitleItem pTitleItem = pRowObject.GetComponent<AchievementTitleItem>();
				// Achievement groups get their own group title, while in the Quests view every
				// group gets the same quest title.
				if (m_eCurrentView == AchievementsView.Achievements)
				{
					pTitleItem.SetGroup(eGroup);
				}
				else
				{
					pTitleItem.SetQuestTitle();
				}
				pRowObject.SetActiveRecursively(true);
				m_ScrollListView.AddItem(pRowObject.GetComponent<UIListItemContainer>(), false);
				if (m_eCurrentView == AchievementsView.Quests)
				{
					// These fixed items are added after the title of each quest group.
					for (int j = 0; j < m_vNonRecommendedItems.Length; j++)
					{
						UIListItemContainer pContainer = m_vNonRecommendedItems[j].GetComponent<UIListItemContainer>();
						if (pContainer != null)
						{
							m_ScrollListView.AddItem(pContainer);
						}
					}
				}
				// The separator is activated with its children and then its root is switched off,
				// so it enters the list inactive.
				pRowObject = m_pAchievementsSeparatorPool.Spawn(pParent: m_ScrollListView.contentPivot).gameObject;
				pRowObject.SetActiveRecursively(true);
				pRowObject.SetActive(false);
				m_ScrollListView.AddItem(pRowObject.GetComponent<UIListItemContainer>(), false);
				m_ScrollListView.Refresh();
				// Row backgrounds alternate within each group, starting dark at index 0: rows 0, 2
				// and 4 are dark, rows 1 and 3 are white.
				for (int i = 0; i < group_list[eGroup].Count; i++)
				{
					pRowObject = m_pAchievementsPool.Spawn(pParent: m_ScrollListView.contentPivot).gameObject;
					AchievementItem pAchievementItem = pRowObject.GetComponent<AchievementItem>();
					pRowObject.SetActive(true);
					pAchievementItem.SetQuestGoal(group_list[eGroup][i].Goal);
					pAchievementItem.SetQuestProgress(group_list[eGroup][i].Progress, group_list[eGroup][i].Goal);
					pAchievementItem.SetId(group_list[eGroup][i].ID);
					if (i % 2 == 0)
					{
						pAchievementItem.SetBackgroundColor(Defs.GUI_LIST_DARK_COLOR);
					}
					else
					{
						pAchievementItem.SetBackgroundColor(UnityEngine.Color.white);
					}
					pAchievementItem.SetReward(group_list[eGroup][i].RewardType, group_list[eGroup][i].RewardValue);
					// int.Parse throws FormatException if a text ID is not a plain integer, which
					// ends this coroutine. In the description the <goal> token becomes the goal,
					// so "Train <goal> units" with goal 50 reads "Train 50 units".
					pAchievementItem.SetTitle(Lokaki.GetText(int.Parse(group_list[eGroup][i].NameTextId)));
					pAchievementItem.SetDescription(Lokaki.GetText(int.Parse(group_list[eGroup][i].DescriptionTextId)).Replace("<goal>", group_list[eGroup][i].Goal.ToString()));
					if (group_list[eGroup][i].Type == AchievementDefs.ACHIEVEMENT_TYPE.ACHIEVEMENT)
					{
						pAchievementItem.SetItemType(AchievementItem.AchieveItemType.Achievement);
						pAchievementItem.SetGroupType(ConvertToEnumGroup(group_list[eGroup][i].Group), group_list[eGroup][i].Unlocked);
					}
					else if (m_iRecommendedId != group_list[eGroup][i].ID)
					{
						pAchievementItem.SetItemType(AchievementItem.AchieveItemType.Quest);
					}
					// A collected row is marked completed. An uncollected row can be collected
					// once unlocked, and is flagged full when its reward resource is at capacity,
					// for example an OIL reward while Nano is at its maximum.
					if (!group_list[eGroup][i].IsCollected)
					{
						pAchievementItem.SetCollectEnabled(group_list[eGroup][i].Unlocked);
						pAchievementItem.SetCompleted(false);
						if (group_list[eGroup][i].Unlocked && IsResourceFull(AchieveResourceToType(group_list[eGroup][i].RewardType)))
						{
							pAchievementItem.SetFull();
						}
					}
					else
					{
						pAchievementItem.SetCompleted(true);
					}
					m_ScrollListView.AddItem(pRowObject.GetComponent<UIListItemContainer>(), false);
				}
				// Yielding after each group spreads the build over frames, one group per frame.
				yield return null;
			}
		}
		finally
		{
			((IDisposable)groupEnumerator).Dispose();
		}
		m_ScrollListView.Refresh();
		// Only the first run to reach this point closes the loading screen; a run stopped early
		// leaves it for the next run.
		if (m_bShowingLoad)
		{
			m_bShowingLoad = false;
			LoadingScreen.CloseLoading();
		}
	}

	private void UpdateTabProgress()
	{
		if (m_progressTab != null)
		{
			// The ratio is skipped when the total is zero, which avoids dividing by zero. For
			// example, 3 of 12 collected gives 0.25 and a label built from the two counts, 3/12.
			if (m_iTotalAchievements > 0)
			{
				m_progressTab.Value = (float)m_iCompletedAchievements / (float)m_iTotalAchievements;
			}
			if ((bool)m_lblProgressStatus)
			{
				m_lblProgressStatus.Text = UtilityScript.ThousandFormat(m_iCompletedAchievements) + "/" + UtilityScript.ThousandFormat(m_iTotalAchievements);
			}
		}
	}

	private void ClearList()
	{
		// Scrolls back to the top, empties the list and returns every spawned row, title and
		// separator to its pool for reuse by the next populate.
		m_ScrollListView.ScrollListTo(0f, 0f);
		m_ScrollListView.ClearList(false);
		m_pAchievementsPool.DespawnAll();
		m_pAchievementsGroupPool.DespawnAll();
		m_pAchievementsSeparatorPool.DespawnAll();
	}

	private AchievementDefs.GROUP_TYPE ConvertToEnumGroup(string sGroup)
	{
		// Matching is case-insensitive through ToLower, so "Army" and "ARMY" both map to Army. The
		// strings "defence" and "technology" map to Defense and Tech, and any other value gives
		// None. A null string throws.
		switch (sGroup.ToLower())
		{
		case "army":
			return AchievementDefs.GROUP_TYPE.Army;
		case "production":
			return AchievementDefs.GROUP_TYPE.Production;
		case "evolution":
			return AchievementDefs.GROUP_TYPE.Evolution;
		case "clan":
			return AchievementDefs.GROUP_TYPE.Clan;
		case "defence":
			return AchievementDefs.GROUP_TYPE.Defense;
		case "technology":
			return AchievementDefs.GROUP_TYPE.Tech;
		case "hero":
			return AchievementDefs.GROUP_TYPE.Hero;
		case "battle":
			return AchievementDefs.GROUP_TYPE.Battle;
		default:
			return AchievementDefs.GROUP_TYPE.None;
		}
	}

	public void UpdateRecommended()
	{
		// Only the Quests view shows a recommended quest, and nothing happens without the
		// recommended item.
		if (m_eCurrentView != AchievementsView.Quests || m_RecommendedItem == null)
		{
			return;
		}
		// List rows carrying the ID currently shown by the recommended item are set completed and
		// not collectable, so a quest just collected there also reads as done in the list. Title
		// and separator rows are not AchievementItems and are skipped.
		for (int i = 0; i < m_ScrollListView.Count; i++)
		{
			AchievementItem achievementItem = m_ScrollListView.GetItem(i) as AchievementItem;
			if (achievementItem == null || achievementItem.GetId() != m_RecommendedItem.GetId())
			{
				continue;
			}
			achievementItem.SetCollectEnabled(false);
			achievementItem.SetCompleted(true);
		}
		// The controller then supplies the next recommended quest. When it has none, the
		// recommended item is hidden and the list switches to the taller Achievements layout.
		Achievement recommended = AchieveController.GetInstance().GetRecommended();
		if (recommended != null)
		{
			((Component)m_RecommendedItem).gameObject.SetActive(true);
			m_RecommendedItem.SetTitle(Lokaki.GetText(int.Parse(recommended.NameTextId)));
			m_RecommendedItem.SetDescription(Lokaki.GetText(int.Parse(recommended.DescriptionTextId)).Replace("<goal>", recommended.Goal.ToString()));
			m_RecommendedItem.SetQuestGoal(recommended.Goal);
			m_RecommendedItem.SetQuestProgress(recommended.Progress, recommended.Goal);
			m_RecommendedItem.SetId(recommended.ID);
			// Reward and collect state are set only while the quest is uncollected.
			if (!recommended.IsCollected)
			{
				m_RecommendedItem.SetReward(recommended.RewardType, recommended.RewardValue);
				m_RecommendedItem.SetCollectEnabled(recommended.Unlocked);
				if (recommended.Unlocked && IsResourceFull(AchieveResourceToType(recommended.RewardType)))
				{
					m_RecommendedItem.SetFull();
				}
			}
		}
		else
		{
			SetRecommendedVisible(false);
		}
	}

	public int GetRecommendedId()
	{
		return m_iRecommendedId;
	}

	public void OnRewardCollected(AchievementItem pItem)
	{
		VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");
		OnAnalyticsEventClick("Collect");
		bool bVisible = false;
		// The menu's achievement indicator stays on while any achievement is unlocked but not yet
		// collected.
		foreach (Achievement achieve in AchieveController.GetInstance().AchievementList)
		{
			if (achieve != null && achieve.Unlocked && !achieve.IsCollected)
			{
				bVisible = true;
				break;
			}
		}
		ManagementMenu panel = PanelControllerBase.GetPanel<ManagementMenu>();
		if (panel != null)
		{
			panel.SetAchievementVisible(bVisible, false);
		}
		if (pItem != null && m_ResourceEmitter != null)
		{
			m_ResourceEmitter.SetEmitter(pItem.GetResourceIcon().gameObject);
			GameObject iconTarget;
			float fRewardShare;
			if (pItem.m_eResource == RESOURCE_TYPE.Nano)
			{
				iconTarget = PanelControllerBase.GetPanel<ManagementMenu>().GetIconNano().gameObject;
				// fRewardShare is the reward as a share of capacity, and it sets how many particles fly.
				// Cash is divided by the current balance instead of a maximum.
				fRewardShare = (float)pItem.GetRewardValue() / (float)Player.GetInstance().GetData().GetMaximumNano();
			}
			else if (pItem.m_eResource == RESOURCE_TYPE.Thorium)
			{
				iconTarget = PanelControllerBase.GetPanel<ManagementMenu>().GetIconThorium().gameObject;
				fRewardShare = (float)pItem.GetRewardValue() / (float)Player.GetInstance().GetData().GetMaximumThorium();
			}
			else
			{
				iconTarget = PanelControllerBase.GetPanel<ManagementMenu>().GetCashPosition();
				fRewardShare = (float)pItem.GetRewardValue() / (float)Player.GetInstance().GetData().GetCash();
			}
			m_ResourceEmitter.SetResourceTarget(iconTarget);
			m_ResourceEmitter.SetResourceType(pItem.m_eResource);
			// Particles scale with the reward share: 10 times the share, capped at 10 and at least
			// 3. A 4000 Nano reward with a maximum of 10000 gives 0.4, so 4 particles, and a
			// reward over the maximum gives 10. A positive cash reward with a zero balance gives
			// an infinite share and so 10 particles.
			int iParticles = Mathf.RoundToInt(10f * Mathf.Min(1f, fRewardShare));
			iParticles = Mathf.Max(3, iParticles);
			m_ResourceEmitter.StartEmitter(iParticles, pItem.GetRewardValue());
			// The counter goes up locally without rereading the controller.
			m_iCompletedAchievements++;
			UpdateTabProgress();
			// When the collected item was the recommended quest, UpdateRecommended runs after a
			// 0.5 delay, under the name UpdateRecommendedQuest, to show the next one.
			if (pItem.GetId() == m_RecommendedItem.GetId())
			{
				Scheduler.ManagedExecute("UpdateRecommendedQuest", UpdateRecommended, 0.5f);
			}
		}
		// Badges are recounted even when no item was passed in.
		UpdateBadges(false);
	}

	public Transform[] GetTutorialRecommended()
	{
		return m_vTutorialRecommended;
	}

	public UITiledSprite[] GetTabs()
	{
		return m_Tabs;
	}

	public GameObject[] GetNonRecommendedItems()
	{
		return m_vNonRecommendedItems;
	}

	public void UpdateAchievement(Achievement pAchieve)
	{
		// A change to the recommended quest refreshes the recommended item from the controller,
		// and hides it when the controller has none.
		if (m_RecommendedItem != null && pAchieve.ID == m_RecommendedItem.GetId())
		{
			Achievement recommended = AchieveController.GetInstance().GetRecommended();
			if (recommended != null)
			{
				((Component)m_RecommendedItem).gameObject.SetActive(true);
				m_RecommendedItem.SetTitle(Lokaki.GetText(int.Parse(recommended.NameTextId)));
				m_RecommendedItem.SetDescription(Lokaki.GetText(int.Parse(recommended.DescriptionTextId)));
				m_RecommendedItem.SetQuestGoal(recommended.Goal);
				m_RecommendedItem.SetQuestProgress(recommended.Progress, recommended.Goal);
				m_RecommendedItem.SetId(recommended.ID);
				if (!recommended.IsCollected)
				{
					m_RecommendedItem.SetReward(recommended.RewardType, recommended.RewardValue);
					m_RecommendedItem.SetCollectEnabled(recommended.Unlocked);
					if (recommended.Unlocked && IsResourceFull(AchieveResourceToType(recommended.RewardType)))
					{
						m_RecommendedItem.SetFull();
					}
				}
			}
			else
			{
				SetRecommendedVisible(false);
			}
		}
		// Every list row with this ID is refreshed from pAchieve. The background parity here uses
		// i, which counts every list item, titles and separators included.
		for (int i = 0; i < m_ScrollListView.Count; i++)
		{
			AchievementItem achievementItem = m_ScrollListView.GetItem(i) as AchievementItem;
			if (achievementItem == null || achievementItem.GetId() != pAchieve.ID)
			{
				continue;
			}
			Debug.LogWarning("Updating Achievement");
			achievementItem.SetQuestGoal(pAchieve.Goal);
			achievementItem.SetQuestProgress(pAchieve.Progress, pAchieve.Goal);
			achievementItem.SetId(pAchieve.ID);
			if (i % 2 == 0)
			{
				achievementItem.SetBackgroundColor(Defs.GUI_LIST_DARK_COLOR);
			}
			else
			{
				achievementItem.SetBackgroundColor(Color.white);
			}
			achievementItem.SetReward(pAchieve.RewardType, pAchieve.RewardValue);
			if (pAchieve.Type == AchievementDefs.ACHIEVEMENT_TYPE.ACHIEVEMENT)
			{
				achievementItem.SetItemType(AchievementItem.AchieveItemType.Achievement);
				achievementItem.SetGroupType(ConvertToEnumGroup(pAchieve.Group), pAchieve.Unlocked);
			}
			if (!pAchieve.IsCollected)
			{
				achievementItem.SetCollectEnabled(pAchieve.Unlocked);
				achievementItem.SetCompleted(false);
				if (pAchieve.Unlocked && IsResourceFull(AchieveResourceToType(pAchieve.RewardType)))
				{
					achievementItem.SetFull();
				}
			}
			else
			{
				achievementItem.SetCompleted(true);
			}
		}
	}

	private bool IsResourceFull(RESOURCE_TYPE eResource)
	{
		// Only Thorium and Nano have a cap checked here; Cash and any other type never count as
		// full. A resource at or above its maximum is full, for example 10000 of 10000.
		if (eResource == RESOURCE_TYPE.Thorium)
		{
			if (Player.GetInstance().GetData().GetThorium() >= Player.GetInstance().GetData().GetMaximumThorium())
			{
				return true;
			}
			return false;
		}
		if (eResource == RESOURCE_TYPE.Nano)
		{
			if (Player.GetInstance().GetData().GetNano() >= Player.GetInstance().GetData().GetMaximumNano())
			{
				return true;
			}
			return false;
		}
		return false;
	}

	private RESOURCE_TYPE AchieveResourceToType(AchievementDefs.REWARD_TYPE eReward)
	{
		// Maps reward types to resources. Any other reward gives Undefined, which IsResourceFull
		// treats as not full.
		switch (eReward)
		{
		case AchievementDefs.REWARD_TYPE.GEM:
			return RESOURCE_TYPE.Cash;
		case AchievementDefs.REWARD_TYPE.OIL:
			return RESOURCE_TYPE.Nano;
		case AchievementDefs.REWARD_TYPE.THORIUM:
			return RESOURCE_TYPE.Thorium;
		default:
			return RESOURCE_TYPE.Undefined;
		}
	}

	public void OnAnalyticsEventClick(string sButtonType)
	{
		EventsHelper.OnUITapped("Achievements Popup", sButtonType);
	}

	private AchievementsView IndexToViewType(int iIndex)
	{
		// Maps a tab index to a view: 0 is Quests, 1 is Achievements and anything else is None.
		switch (iIndex)
		{
		case 0:
			return AchievementsView.Quests;
		case 1:
			return AchievementsView.Achievements;
		default:
			return AchievementsView.None;
		}
	}

	protected void UpdateBadges(bool bAnimate)
	{
		// Unlocked but uncollected entries are counted per type for the two badges. bAnimate is
		// true on wake and false after a collect.
		ManagementMenu panel = PanelControllerBase.GetPanel<ManagementMenu>();
		int iQuestAmount = 0;
		int iAchievementAmount = 0;
		bool bAchievements = false;
		foreach (Achievement achieve in AchieveController.GetInstance().AchievementList)
		{
			if (achieve != null && achieve.Unlocked && !achieve.IsCollected)
			{
				bAchievements = true;
				if (achieve.Type == AchievementDefs.ACHIEVEMENT_TYPE.ACHIEVEMENT)
				{
					iAchievementAmount++;
				}
				else if (achieve.Type == AchievementDefs.ACHIEVEMENT_TYPE.QUEST)
				{
					iQuestAmount++;
				}
			}
		}
		if (panel != null)
		{
			panel.SetAchievementVisible(bAchievements, false);
		}
		if (m_pBadgeAchievement != null)
		{
			m_pBadgeAchievement.SetAmount(iAchievementAmount, bAnimate);
		}
		if (m_pBadgeQuest != null)
		{
			m_pBadgeQuest.SetAmount(iQuestAmount, bAnimate);
		}
	}

	public void SetQuestNonRecommendedItemsVisible(bool bVisible)
	{
		GameObject[] nonRecommendedItems = GetNonRecommendedItems();
		// Null entries are skipped, and the Game Center block is refreshed afterwards.
		for (int i = 0; i < nonRecommendedItems.Length; i++)
		{
			if (nonRecommendedItems[i] != null)
			{
				nonRecommendedItems[i].SetActive(bVisible);
			}
		}
		UpdateGameCenterView();
	}

	/// <summary>
	/// None is the default value of the view fields until AfterWake or a tab press sets them.
	/// </summary>
	private enum AchievementsView
	{
		None,
		Quests,
		Achievements
	}
}

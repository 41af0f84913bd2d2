/*
 * Drives the army-training popup for a selected factory building. It shows one card per enemy
 * type, plus an optional clan card. It also shows the factory's training queue and camp capacity,
 * and offers a cash or rewarded-ad "finish now", with arrows to step between active factories.
 * Open selects the building through SetFactory, which builds the cards (SetItens) and the queue
 * view (SetBuildingItens). Update then polls two timers that refresh the remaining-time labels and
 * the finish-now button state. OnClose pushes queued tasks to the server, and OnSleep despawns the
 * pooled cards and drops the factory so the next Open rebuilds everything. The speed-up path runs
 * from the click through CalcFinishAll and a confirmation popup to RequestFinishNow, which charges
 * cash and calls FinishAll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TrainArmyPopup : DorvenexResourcesPopup
{
  /// <summary>
  /// Scroll list of trainable unit cards; when present, the clan card sits at index 0 ahead of the
  /// per-enemy cards.
  /// </summary>
  public UIScrollList m_UIList;
  /// <summary>
  /// Scroll list of waiting queue entries; the first queue entry is not here but parented under
  /// m_producingSpot.
  /// </summary>
  public UIScrollList m_UIBuldingList;
  public GameObject m_workingGroup;
  public GameObject m_labelProductionMessage;
  public GameObject m_errorMessage;
  public SpriteText m_labelRemainingTime;
  public SpriteText m_labelTotalUnits;
  public SpriteText m_labelMaxCamp;
  [SerializeField]
  protected UIProgressBar m_barOverallState;
  [SerializeField]
  protected SpriteRoot m_imgErrorMessage;
  [SerializeField]
  protected SpriteText m_labelErrorMessage;
  [SerializeField]
  protected SpriteText m_labelFinishNowPrice;
  public SpriteText m_labelProductionPaused;
  public SpriteText m_labelDepotsFull;
  public UISimpleSprite m_imgGem;
  public SpriteText m_labelWaiting;
  public UIContainer m_pTrainingAligner;
  public UIContainer m_pAligner;
  public GameObject m_producingSpot;
  public GameObject m_finishNow;
  public GameObject m_pWatchAds;
  public UITiledSprite m_spriteErrorBackground;
  public UIButton m_BtnFinishNow;
  public UIButton m_pBtnWatchAds;
  /// <summary>
  /// Set once a finish-all has been confirmed and reset whenever the cards are rebuilt in SetItens.
  /// </summary>
  public bool m_bIsFinishNow;
  private ManagedSpawnPool m_pItemRef;
  private ManagedSpawnPool m_pItemRefMini;
  private ManagedSpawnPool m_pItemRefClan;
  /// <summary>
  /// Holds the three pools in a fixed order so ClearList and OnDestroy can despawn and clear them
  /// in one loop.
  /// </summary>
  private ManagedSpawnPool[] m_vItemRefs;
  /// <summary>
  /// Per-enemy cards in the order of DorvenexUtility.GetEnemyTypesList, so index 0 is the first
  /// enemy type; used by GetOptionItem and GetItemByType.
  /// </summary>
  private TrainPopupItem[] m_vItem;
  /// <summary>
  /// Queue entry cards; element 0 is the unit currently producing and the rest mirror
  /// m_UIBuldingList.
  /// </summary>
  private TrainPopupItem[] m_vTrainingItens;
  private NanoBotsFactory m_pFactory;
  private bool m_bCanUpdateTime;
  /// <summary>
  /// The queue card parented under m_producingSpot; SetBuildingItens destroys it outright rather
  /// than returning it to the pool.
  /// </summary>
  private TrainPopupItem m_pCurrentProducingUnit;
  private readonly List<BaseBuilding> m_lAvaiableFactories = new List<BaseBuilding>();
  /// <summary>
  /// Index into m_lAvaiableFactories; the navigation clicks can push it one past either end, and
  /// UpdateNavigateArrowsVisibility clamps it back.
  /// </summary>
  private int m_iCurrentFactoryIndex;
  protected bool m_bShowingErrorAnim;
  [UnityEngine.HideInInspector]
  public int m_iCreateAmount;
  [SerializeField]
  private UIButton m_btnNavigateLeftArrow;
  [SerializeField]
  private UIButton m_btnNavigateRightArrow;
  protected GenericPopup m_pConfirmFinishNowPopup;
  protected GenericPopup m_pConfirmWatchAdsFinishNowPopup;
  protected GenericPopup m_pAdsUnavailablePopup;
  protected VelsaniaTimingChecker m_pTrainingTimer;
  protected VelsaniaTimingChecker m_pTaskRunningTimer;
  /// <summary>
  /// Enemy type whose card AfterWake scrolls to; ENEMY_NAE means no pending scroll.
  /// </summary>
  protected EnemyType m_eQueuedEnemy;
  /// <summary>
  /// Cached starting position of the finish-now price label, so repeated layout passes offset from
  /// the same origin instead of accumulating.
  /// </summary>
  private Vector3? m_vFinishNowPriceOrigin;

  protected override void Awake()
  {
    base.Awake();
    // The training timer gates UpdateTrainingTime and the task-running timer gates
    // UpdateTrainingRunningState; Update polls both every frame.
    this.m_pTrainingTimer = new VelsaniaTimingChecker(10);
    this.m_pTrainingTimer.SetDelayRate(0.1f);
    this.m_pTaskRunningTimer = new VelsaniaTimingChecker(10);
    this.m_pTaskRunningTimer.SetDelayRate(0.25f);
    // Each pool is found or created under the item name plus "Pool"; any of them may be null if
    // the bundle prefab is missing, so later users check for null.
    this.m_pItemRef = this.CreateOrGetPool("TrainPopupItem");
    this.m_pItemRefMini = this.CreateOrGetPool("TrainPopupItemMini");
    this.m_pItemRefClan = this.CreateOrGetPool("TrainPopupItemClan");
    this.m_vItemRefs = new ManagedSpawnPool[3]{ this.m_pItemRef, this.m_pItemRefMini, this.m_pItemRefClan };
  }

  public override void Open()
  {
    // Runs before base.Open so the cards exist before showing; because OnSleep nulls m_pFactory,
    // SetFactory's same-building shortcut does not skip the rebuild on reopen.
    this.SetFactory(ManagementInputReceiver.GetInstance().GetSelectedBuilding());
    base.Open();
    this.HideErrorMessage();
    // The factory list is rebuilt on every open, so factories built or removed since the last open
    // are reflected.
    this.SetAvaiableFactories();
    // Navigation arrows only appear with two or more factories; EnableNavigateButtons then hides
    // whichever arrow points past an end.
    if (this.m_lAvaiableFactories.Count > 1)
      this.EnableNavigateButtons();
    else
      this.DisableNavigateButtons();
    // The ad is preloaded only when the ad event is allowed for the player's tags; otherwise Open
    // stops here.
    if (!this.CheckWatchAdsEnabled())
      return;
    RenrenorDirect.Ads.PreloadAd("TrainUnits", null);
  }

  protected override void Start()
  {
    base.Start();
  }

  private void SetAvaiableFactories()
  {
    this.m_lAvaiableFactories.Clear();
    // Fills the list used for navigation; its order drives next and previous, while
    // GetBuildingNameID sorts a copy by building id.
    this.m_lAvaiableFactories.AddRange((IEnumerable<BaseBuilding>) BuildingsInfoManager.GetInstance().GetActiveBuildingAll(BUILDING_TYPE.NanoBotsFactory));
  }

  protected override void OnWake()
  {
    this.m_bShowingErrorAnim = false;
    DorvenexUtility.RemainPopupTextureEnemy();
    base.OnWake();
  }

  protected override void AfterWake()
  {
    base.AfterWake();
    TutorialBaseManagement.Finish("TapBotFactory_WaitFinishOpenPopup");
    // Resets the card list scroll to near the start each time the popup wakes.
    if (this.m_UIList != null)
      this.m_UIList.ScrollPosition = 1f / 1000f;
    // A pending enemy from Open(EnemyType) or Queue scrolls to its card once; the field is reset
    // first, so later wakes do not scroll again even if no card matches.
    if (this.m_eQueuedEnemy == EnemyType.ENEMY_NAE)
      return;
    IUIListObject itemByType = this.GetItemByType(this.m_eQueuedEnemy);
    this.m_eQueuedEnemy = EnemyType.ENEMY_NAE;
    if (itemByType == null || itemByType.GetScrollList() == null)
      return;
    itemByType.GetScrollList().ScrollToItem(itemByType, 0.4f);
  }

  protected override void OnClose()
  {
    base.OnClose();
    // Without the input receiver instance, the tutorial step, server sync and push notification
    // update are all skipped.
    if (ManagementInputReceiver.GetInstance() == null)
      return;
    TutorialBaseManagement.Finish("TapBotFactory_WaitClosePopup");
    this.SendTasksToServer();
    PushNotificationEvents.UpdateFactory();
  }

  protected override void OnSleep()
  {
    base.OnSleep();
    TutorialBaseManagement.Finish("TapBotFactory_WaitFinishClosePopup");
    this.ClearList();
    // Clearing the factory here is what forces the next SetFactory call to rebuild the cards.
    this.m_pFactory = null;
  }

  /// <summary>
  /// Despawns every pooled item, then empties both scroll lists, then clears the pools; bDestroy
  /// both destroys list items and, inverted, is passed to each pool's Clear.
  /// </summary>
  protected void ClearList(bool bDestroy = true)
  {
    for (int index = 0; index < this.m_vItemRefs.Length; ++index)
    {
      if (this.m_vItemRefs[index] != null)
        this.m_vItemRefs[index].DespawnAll();
    }
    if (this.m_UIList != null)
      this.m_UIList.ClearList(bDestroy);
    if (this.m_UIBuldingList != null)
      this.m_UIBuldingList.ClearList(bDestroy);
    for (int index = 0; index < this.m_vItemRefs.Length; ++index)
    {
      if (this.m_vItemRefs[index] != null)
        this.m_vItemRefs[index].Clear(!bDestroy);
    }
  }

  protected override float GetShowAnimDur()
  {
    return base.GetShowAnimDur();
  }

  protected override void DoShowAnimation()
  {
    Vector3 localPosition = this.transform.localPosition;
    // The popup starts at 0.001 scale and slides down 10 units into place with a backOut ease,
    // calling OnShow when the move ends.
    this.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
    AnimatePosition.Do(this.gameObject, EZAnimation.ANIM_MODE.FromTo, localPosition + new Vector3(0.0f, 10f), localPosition, new EZAnimation.Interpolator(EZAnimation.backOut), this.GetShowAnimDur(), 0.0f, null, new EZAnimation.CompletionDelegate(this.OnShow));
    // The scale tween uses zero duration after the default delay, so the popup snaps from tiny to
    // full size rather than growing.
    AnimateScale.Do(this.gameObject, EZAnimation.ANIM_MODE.FromTo, this.transform.localScale, Vector3.one, new EZAnimation.Interpolator(EZAnimation.linear), 0.0f, this.GetDefaultAnimDelay(), null, null);
  }

  protected override void DoHideAnimation()
  {
    // The hide tween is deferred through the Scheduler instead of starting in the current call.
    Scheduler.Execute(new CommonDefs.SimpleCommand(_DoHideAnimation), null);
  }

  private void _DoHideAnimation()
  {
    Vector3 localPosition = this.transform.localPosition;
    // Mirror of the show animation: the popup rises 10 units with backIn, calls OnHide at the end
    // and snaps down to 0.001 scale after the default delay.
    AnimatePosition.Do(this.gameObject, EZAnimation.ANIM_MODE.FromTo, localPosition, localPosition + new Vector3(0.0f, 10f), new EZAnimation.Interpolator(EZAnimation.backIn), this.GetHideAnimDur(), 0.0f, null, new EZAnimation.CompletionDelegate(this.OnHide));
    AnimateScale.Do(this.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.one, new Vector3(0.001f, 0.001f, 0.001f), new EZAnimation.Interpolator(EZAnimation.linear), 0.0f, this.GetDefaultAnimDelay(), null, null);
  }

  protected override float GetHideAnimDur()
  {
    return base.GetHideAnimDur();
  }

  /// <summary>
  /// Stores the enemy to focus before opening, so AfterWake can scroll its card into view.
  /// </summary>
  public void Open(EnemyType eEnemy)
  {
    this.m_eQueuedEnemy = eEnemy;
    this.Open();
  }

  /// <summary>
  /// Same as Open(EnemyType) but goes through the base popup queue with the given priority.
  /// </summary>
  public void Queue(EnemyType eEnemy, int iPriority = 0)
  {
    this.m_eQueuedEnemy = eEnemy;
    base.Queue(iPriority);
  }

  /// <summary>
  /// Ignores anything that is not a NanoBotsFactory and ignores the factory already shown; only a
  /// real change triggers a full card rebuild.
  /// </summary>
  public void SetFactory(BaseBuilding pBuilding)
  {
    if (!(pBuilding is NanoBotsFactory) || object.ReferenceEquals((object) pBuilding, (object) this.m_pFactory))
      return;
    this.m_pFactory = (NanoBotsFactory) pBuilding;
    this.SetItens();
  }

  public NanoBotsFactory GetFactory()
  {
    return this.m_pFactory;
  }

  /// <summary>
  /// With bLightVersion false it rebuilds every unit card and the queue view; with true it keeps
  /// the cards and only rebuilds the queue and refreshes an open confirm popup. Nothing happens
  /// without a factory.
  /// </summary>
  public void SetItens(bool bLightVersion)
  {
    if (this.m_pFactory == null)
      return;
    this.m_bIsFinishNow = false;
    if (!bLightVersion)
    {
      // If the clan card is already first it is kept, and the per-enemy cards after it are removed
      // from the end back to index 1; otherwise the list is emptied and a clan card is attempted.
      if (this.m_UIList.GetItem(0) is TrainPopupItemClan)
      {
        for (int index = this.m_UIList.Count - 1; index >= 1; --index)
          this.m_UIList.RemoveItem(index, true);
      }
      else
      {
        this.m_UIList.ClearList(true);
        this.CreateCardClan();
      }
      if (this.m_vItem != null && this.m_vItem.Length > 0)
        Array.Clear(this.m_vItem, 0, this.m_vItem.Length - 1);
      EnemyType[] enemyTypesList = DorvenexUtility.GetEnemyTypesList();
      this.m_vItem = new TrainPopupItem[enemyTypesList.Length];
      // One card per enemy type, using the player's researched bot level for that type to read
      // unit data and current army counts.
      for (int index = 0; index < enemyTypesList.Length; ++index)
      {
        EnemyType eType = enemyTypesList[index];
        int botLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
        UnitData? enemyData = GameDataReader.GetEnemyData(eType, botLevel);
        ArmyData.ArmyInfo armyInfo = Player.GetInstance().GetArmyData().GetArmyInfo(eType, botLevel, false);
        TrainPopupItem card = this.m_pItemRef.Spawn<TrainPopupItem>();
        card.gameObject.SetActive(true);
        card.SetLevel(DorvenexUtility.ToLevelFormat(botLevel));
        card.SetItemID((int) eType);
        card.SetArrayPos(index);
        card.SetUnitName(DorvenexUtility.EnemyTypeToString(eType));
        if (enemyData.HasValue)
        {
          // A card is locked when the factory level is below the unit's required research level:
          // it shows the needed level, a label text as price, a neutral ENEMY_NAE colour and a
          // disabled image. If no unit data exists at that level, neither branch runs and the card
          // has no price or time.
          if (this.m_pFactory.GetLevel() < enemyData.Value.GetRequiredResearchLevel())
          {
            card.SetDisableText(Lokaki.GetText(368).Replace("<Level>", DorvenexUtility.ToLevelFormat(enemyData.Value.GetRequiredResearchLevel())));
            card.SetPrice(Lokaki.GetText(67).ToUpper());
            card.transform.localPosition = Vector3.zero;
            card.SetUnitColor(DorvenexUtility.GetGambEnemyCardColor(EnemyType.ENEMY_NAE));
            card.SetUnitImage(eType, false);
          }
          else
          {
            card.SetPrice(UtilityScript.ThousandFormat((long) enemyData.Value.GetPriceNano(), false));
            card.CenterPricePosition();
            card.SetTrainingTime(DorvenexUtility.ToDateFormat(enemyData.Value.GetBuildTimeInTicks(), false, 0));
            card.SetUnitColor(DorvenexUtility.GetGambEnemyCardColor(eType));
            card.SetUnitImage(eType, true);
          }
        }
        // Capacity shows the stored count for this type at this level, or 0 when the player has
        // none.
        if (armyInfo != null)
          card.SetCurrentCapacity((int) armyInfo.m_iCount);
        else
          card.SetCurrentCapacity(0);
        this.m_vItem[index] = card;
        this.m_vItem[index].m_TrainPopupRef = this;
        this.m_UIList.AddItem((IUIListObject) card);
      }
      // Re-activates every list item, including the clan card, after spawning.
      for (int index = 0; index < this.m_UIList.Count; ++index)
        this.m_UIList.GetItem(index).gameObject.SetActive(true);
    }
    this.m_UIBuldingList.ClearList(true);
    this.SetBuildingItens();
    // Only when the finish-now confirmation is open does it recompute the unit count and price
    // from the new queue and update its text in place.
    if (this.m_pConfirmFinishNowPopup == null || !this.m_pConfirmFinishNowPopup.IsOpen())
      return;
    int iTotalTimeLeft;
    bool bEqualToZero;
    ArmyData.ArmyInfo[] times = this.m_pFactory.CalcFinishAll(out bEqualToZero);
    if (bEqualToZero)
      return;
    int iCashPrice;
    int unitAmount = this.CalcTimeAndCashPrice(times, out iCashPrice, out iTotalTimeLeft);
    this.ShowConfirmSpeedupPopup(unitAmount, iCashPrice);
  }

  public void SetItens()
  {
    this.SetItens(false);
  }

  /// <summary>
  /// Rebuilds the queue without touching the cards, then refreshes camp capacity and each card's
  /// owned count.
  /// </summary>
  public void SetItensMedium()
  {
    this.SetItens(true);
    this.SetItensLight();
  }

  public void SetItensLight()
  {
    this.UpdateOverallState();
    ArmyData armyData = Player.GetInstance().GetArmyData();
    // Skips list entries that are not TrainPopupItem, such as the clan card, and sets each
    // remaining card's capacity from the total amount of its type.
    for (int index = 0; index < this.m_UIList.Count; ++index)
    {
      IUIListObject uiListObject = this.m_UIList.GetItem(index);
      if (uiListObject is TrainPopupItem)
      {
        TrainPopupItem trainPopupItem = (TrainPopupItem) uiListObject;
        EnemyType enemyType = trainPopupItem.GetEnemyType();
        int amountByType = armyData.GetAmountByType(enemyType);
        trainPopupItem.SetCurrentCapacity(amountByType);
      }
    }
  }

  /// <summary>
  /// Rebuilds the queue view from the factory's training info. With entries, the first one becomes
  /// the producing card and later ones go to the waiting list at 0.85 scale; with none, the working
  /// group is hidden and the production message shown. The time labels are refreshed at the end
  /// either way.
  /// </summary>
  public void SetBuildingItens()
  {
    this.UpdateOverallState();
    // An idle factory completes the tutorial step that waits for training to finish.
    if (!this.m_pFactory.IsTraining())
      TutorialBaseManagement.Finish("TapBotFactory_WaitFinishEnemy");
    this.m_UIBuldingList.ClearList(false);
    ArmyData armyData = SceneBuildingInfo.GetArmyData();
    if (armyData != null)
    {
      List<NanoBotsFactory.TrainingArmyInfo> trainingArmyInfo = this.m_pFactory.GetTrainingArmyInfo();
      if (trainingArmyInfo.Count > 0)
      {
        if (this.m_vTrainingItens != null && this.m_vTrainingItens.Length > 0)
          Array.Clear(this.m_vTrainingItens, 0, this.m_vTrainingItens.Length - 1);
        // The previous producing card was reparented out of the list, so it is destroyed here
        // rather than cleared with the list.
        if (this.m_pCurrentProducingUnit != null)
        {
          UnityEngine.Object.Destroy(this.m_pCurrentProducingUnit.gameObject);
          this.m_pCurrentProducingUnit = null;
        }
        this.m_vTrainingItens = new TrainPopupItem[trainingArmyInfo.Count];
        this.m_workingGroup.gameObject.SetActive(true);
        this.m_labelProductionMessage.gameObject.SetActive(false);
        // The waiting label only shows when there is at least one entry behind the producing one,
        // e.g. two queue entries.
        if (trainingArmyInfo.Count > 1)
          this.m_labelWaiting.gameObject.SetActive(true);
        else
          this.m_labelWaiting.gameObject.SetActive(false);
        for (int index = 0; index < trainingArmyInfo.Count; ++index)
        {
          this.m_vTrainingItens[index] = this.m_pItemRefMini.Spawn<TrainPopupItem>();
          TrainPopupItem trainingItem = this.m_vTrainingItens[index];
          trainingItem.m_TrainPopupRef = this;
          Transform tItem = trainingItem.transform;
          trainingItem.HideNotBuldingElements();
          trainingItem.SetUnitBuldingAmount(Lokaki.GetText(371).Replace("<Amount>", trainingArmyInfo[index].GetRemainingAmount().ToString()));
          trainingItem.SetItemID((int) trainingArmyInfo[index].m_eEnemyType);
          trainingItem.SetUnitImage(trainingArmyInfo[index].m_eEnemyType, true);
          trainingItem.SetUnitColor(DorvenexUtility.GetGambEnemyCardColor(EnemyType.ENEMY_NAE));
          trainingItem.SetArrayPos(index);
          if (index == 0)
          {
            // Calls Start directly on the producing card before moving it under m_producingSpot at
            // unit scale.
            trainingItem.Start();
            tItem.parent = this.m_producingSpot.transform;
            tItem.localPosition = Vector3.zero;
            tItem.localScale = Vector3.one;
            this.m_pCurrentProducingUnit = trainingItem;
          }
          else
          {
            this.m_UIBuldingList.AddItem((IUIListObject) trainingItem);
            trainingItem.transform.localScale = Vector3.one * 0.85f;
          }
        }
        // Refreshes the finish-now price and button state right away instead of waiting for the
        // next timer tick.
        this.UpdateTrainingRunningState();
      }
      else
      {
        this.m_workingGroup.gameObject.SetActive(false);
        this.m_labelProductionMessage.SetActive(true);
      }
    }
    this.UpdateTrainingTime();
  }

  /// <summary>
  /// Rebuilds only the queue view, and only while the popup is open; m_bCanUpdateTime is false for
  /// the duration of the rebuild.
  /// </summary>
  public void UpdateList()
  {
    if (!this.IsOpen())
      return;
    this.m_bCanUpdateTime = false;
    this.m_UIBuldingList.ClearList(false);
    this.SetBuildingItens();
    this.m_bCanUpdateTime = true;
  }

  /// <summary>
  /// Refreshes the remaining-amount label of one queue entry and the capacity labels. Position 0 is
  /// the producing card, and position n maps to waiting list index n-1 because the producing card
  /// is not in that list.
  /// </summary>
  public void RemoveTrainingUnit(int iArrayPos = 0)
  {
    if (this.m_pFactory == null)
      return;
    List<NanoBotsFactory.TrainingArmyInfo> trainingArmyInfo = this.m_pFactory.GetTrainingArmyInfo();
    if (trainingArmyInfo.Count <= 0)
      return;
    int remainingAmount = trainingArmyInfo[iArrayPos].GetRemainingAmount();
    if (iArrayPos == 0)
    {
      this.m_pCurrentProducingUnit.SetUnitBuldingAmount(Lokaki.GetText(371).Replace("<Amount>", remainingAmount.ToString()));
    }
    else
    {
      TrainPopupItem waitingItem = this.m_UIBuldingList.GetItem(iArrayPos - 1) as TrainPopupItem;
      if (waitingItem != null)
        waitingItem.SetUnitBuldingAmount(Lokaki.GetText(371).Replace("<Amount>", remainingAmount.ToString()));
    }
    this.UpdateOverallState();
  }

  protected void ConfirmFinishNow()
  {
    // Completes all queued training in the factory and records that a finish-now happened.
    this.m_pFactory.FinishAll();
    this.m_bIsFinishNow = true;
  }

  /// <summary>
  /// Server callback for a finish-now check: it acts only when the SSO setting equals 1 and the
  /// call passed. It then sets the player's cash from result.new_value before finishing all;
  /// int.Parse throws if that value is not an integer.
  /// </summary>
  protected void OnValidadeFinishNow(int passed, string action, string result, JsonObjectHelper resultJson)
  {
    if (WebServiceHandler.GetInstance().m_ServerDefs.GetSSO() != 1 || passed == 0)
      return;
    Hashtable hastable = resultJson.GetHastable("result");
    int iNewCash = int.Parse(hastable["new_value"].ToString());
    Player.GetInstance().GetData().SetCash(iNewCash);
    this.ConfirmFinishNow();
  }

  /// <summary>
  /// Does nothing unless the factory is training. When CalcFinishAll's flag is false, the player
  /// first confirms the unit count and cash price; when it is true, the request goes straight
  /// through.
  /// </summary>
  protected void OnClickFinishNow()
  {
    if (!this.m_pFactory.IsTraining())
      return;
    VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
    int iCashPrice1 = 0;
    int iTotalTimeLeft;
    bool bEqualToZero;
    ArmyData.ArmyInfo[] infoArray = this.m_pFactory.CalcFinishAll(out bEqualToZero);
    if (!bEqualToZero)
    {
      int unitAmount = this.CalcTimeAndCashPrice(infoArray, out iCashPrice1, out iTotalTimeLeft);
      this.ShowConfirmSpeedupPopup(unitAmount, iCashPrice1);
    }
    else
      this.RequestFinishNow(infoArray);
  }

  /// <summary>
  /// Same branching as OnClickFinishNow, but the confirmation leads to a rewarded ad instead of a
  /// cash charge.
  /// </summary>
  protected void OnClickWatchAd()
  {
    if (!this.m_pFactory.IsTraining())
      return;
    VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
    bool bEqualToZero;
    ArmyData.ArmyInfo[] infoArray = this.m_pFactory.CalcFinishAll(out bEqualToZero);
    if (!bEqualToZero)
    {
      int iCashPrice;
      int iTotalTimeLeft;
      int unitAmount = this.CalcTimeAndCashPrice(infoArray, out iCashPrice, out iTotalTimeLeft);
      this.ShowConfirmWatchAdsToSpeedupPopup(unitAmount);
    }
    else
      this.RequestAdToFinishNow();
  }

  /// <summary>
  /// Charges the cash price for finishing the whole queue and finishes it, or sends the player to
  /// the shop when cash is short. A null argument means the queue info is fetched again, and it
  /// returns silently if that is still null.
  /// </summary>
  protected void RequestFinishNow(ArmyData.ArmyInfo[] vInfo)
  {
    RenrenorDirect.AnalyticsManager.LogEvent("[UI] c. Finish Now Clicked");
    int iCashPrice = 0;
    if (vInfo == null)
      vInfo = this.m_pFactory.CalcFinishAll();
    if (vInfo == null)
      return;
    int iTotalTimeLeft;
    this.CalcTimeAndCashPrice(vInfo, out iCashPrice, out iTotalTimeLeft);
    if (Player.HasCash(iCashPrice))
    {
      int sso = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
      // The factory is finished and cash deducted locally, then the server is told the total
      // skipped time via SpeedUp and the analytics event records the cost.
      this.ConfirmFinishNow();
      EventsHelper.FinishNowEvent("Training");
      Player.GetInstance().GetData().RemoveCash(iCashPrice);
      WebServiceHandler.GetInstance().SpeedUp(iTotalTimeLeft, null);
      EventsHelper.OnBotSpeedUp(this.m_pFactory, vInfo, iCashPrice);
    }
    else
      DorvenexUtility.ShowConfirmGoToShopping(iCashPrice);
  }

  protected void RequestFinishNow()
  {
    this.RequestFinishNow((ArmyData.ArmyInfo[]) null);
  }

  protected void RequestAdToFinishNow()
  {
    // Shows the rewarded ad for the TrainUnits event and handles the outcome in OnAdResult.
    RenrenorDirect.Ads.ShowAd("TrainUnits", new Action<Solmevio.AdSystem.RenrenorAdSystem.AdResult>(this.OnAdResult));
  }

  /// <summary>
  /// A finished ad completes the whole queue without charging cash. An aborted ad shows the aborted
  /// popup, and any other result shows the no-ads popup.
  /// </summary>
  private void OnAdResult(Solmevio.AdSystem.RenrenorAdSystem.AdResult eAdResult)
  {
    if (eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.FINISHED)
    {
      int iCashPrice = 0;
      int iTotalTimeLeft;
      ArmyData.ArmyInfo[] info = this.m_pFactory.CalcFinishAll();
      if (info == null)
        return;
      this.CalcTimeAndCashPrice(info, out iCashPrice, out iTotalTimeLeft);
      this.ConfirmFinishNow();
      EventsHelper.FinishNowEvent("Training");
      EventsHelper.OnRewardableAd("Minion Speed Up");
      RenrenorElvotorEvents.OnRewardedAdWatchFinish();
    }
    else if (eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.ABORTED)
      AdSystemHelper.ShowPopupAdAborted();
    else
      AdSystemHelper.ShowPopupNoAdsAvailable();
  }

  /// <summary>
  /// Returns the total unit count over entries with unit data. It outputs total time as the sum of
  /// build time times count, and the cash price converted from that time by the server definitions.
  /// Example: 2 units of build time 30 plus 3 of build time 60 gives 5 units and 240 time. A null
  /// array leaves all three at 0, and entries without unit data add nothing.
  /// </summary>
  protected int CalcTimeAndCashPrice(ArmyData.ArmyInfo[] vInfo, out int iCashPrice, out int iTotalTimeLeft)
  {
    iCashPrice = 0;
    iTotalTimeLeft = 0;
    int iUnitCount = 0;
    if (vInfo != null)
    {
      for (int index = 0; index < vInfo.Length; ++index)
      {
        ArmyData.ArmyInfo armyInfo = vInfo[index];
        UnitData? enemyData = GameDataReader.GetEnemyData(armyInfo.m_eUnitType, (int) armyInfo.m_iLevel);
        if (enemyData.HasValue)
        {
          iUnitCount += (int) armyInfo.m_iCount;
          int buildTime = enemyData.Value.GetBuildTime();
          int unitAmountAmount = (int) armyInfo.m_iCount;
          iTotalTimeLeft += buildTime * unitAmountAmount;
        }
      }
      iCashPrice = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iTotalTimeLeft);
    }
    return iUnitCount;
  }

  private void OnClickNextFactory()
  {
    VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
    // The index is taken from the current factory's position each time and may step past the end;
    // UpdateNavigateArrowsVisibility clamps it before it is used.
    this.m_iCurrentFactoryIndex = this.m_lAvaiableFactories.IndexOf((BaseBuilding) this.m_pFactory);
    ++this.m_iCurrentFactoryIndex;
    this.DoTransitionAnimation(DorvenexPopupBase.TRANSITION_DIRECTION.LEFT, new CommonDefs.SimpleCommand(this.UpdateCurrentFactory));
  }

  private void OnClickPreviousFactory()
  {
    VelsaniaAudioList.GetInstance().Play("Click_Positive", 0.0f, null);
    this.m_iCurrentFactoryIndex = this.m_lAvaiableFactories.IndexOf((BaseBuilding) this.m_pFactory);
    --this.m_iCurrentFactoryIndex;
    this.DoTransitionAnimation(DorvenexPopupBase.TRANSITION_DIRECTION.RIGHT, new CommonDefs.SimpleCommand(this.UpdateCurrentFactory));
  }

  public int GetBuildingLevel()
  {
    return this.m_pFactory.GetLevel();
  }

  /// <summary>
  /// Returns the current factory's position among the available factories sorted by building id,
  /// e.g. ids 7, 3, 9 with current 9 gives 2; it is -1 if the current factory is not in the list.
  /// </summary>
  public int GetBuildingNameID()
  {
    List<BaseBuilding> baseBuildingList = new List<BaseBuilding>((IEnumerable<BaseBuilding>) this.m_lAvaiableFactories);
    baseBuildingList.Sort((Comparison<BaseBuilding>) ((lhs, rhs) => lhs.GetBuildingId().CompareTo(rhs.GetBuildingId())));
    return baseBuildingList.IndexOf((BaseBuilding) this.m_pFactory);
  }

  /// <summary>
  /// Runs after the slide transition. The clamp must come before indexing the list, and the old
  /// factory's tasks are sent before SetFactory switches to the new one.
  /// </summary>
  private void UpdateCurrentFactory()
  {
    this.HideErrorMessage();
    this.UpdateNavigateArrowsVisibility();
    ManagementInputReceiver.GetInstance().SetSelectedBuilding((BaseBuilding) this.m_lAvaiableFactories[this.m_iCurrentFactoryIndex]);
    this.SendTasksToServer();
    this.SetFactory((BaseBuilding) this.m_lAvaiableFactories[this.m_iCurrentFactoryIndex]);
  }

  /// <summary>
  /// Clamps the index into range and hides the arrow pointing past an end. With 3 factories, index
  /// 2 or more becomes 2 with only the left arrow shown, and index 0 or less becomes 0 with only
  /// the right arrow shown.
  /// </summary>
  private void UpdateNavigateArrowsVisibility()
  {
    if (this.m_iCurrentFactoryIndex >= this.m_lAvaiableFactories.Count - 1)
    {
      this.m_iCurrentFactoryIndex = this.m_lAvaiableFactories.Count - 1;
      this.m_btnNavigateRightArrow.gameObject.SetActive(false);
      this.m_btnNavigateLeftArrow.gameObject.SetActive(true);
    }
    else if (this.m_iCurrentFactoryIndex <= 0)
    {
      this.m_iCurrentFactoryIndex = 0;
      this.m_btnNavigateRightArrow.gameObject.SetActive(true);
      this.m_btnNavigateLeftArrow.gameObject.SetActive(false);
    }
    else
    {
      this.m_btnNavigateRightArrow.gameObject.SetActive(true);
      this.m_btnNavigateLeftArrow.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Each timer may let its refresh through on a given frame; no refresh runs without a factory.
  /// </summary>
  protected override void Update()
  {
    base.Update();
    if (this.m_pFactory == null)
      return;
    if (this.m_pTrainingTimer.MayEndFrame(true))
      this.UpdateTrainingTime();
    if (!this.m_pTaskRunningTimer.MayEndFrame(true))
      return;
    this.UpdateTrainingRunningState();
  }

  /// <summary>
  /// The tutorial check runs after all Update calls in the frame.
  /// </summary>
  protected void LateUpdate()
  {
    this.TutorialCheck();
  }

  /// <summary>
  /// Coroutine that shows the error text: fade in over 0.5 s, hold 2 s, fade out, then hide after
  /// another second. It only has effect when run as a coroutine, and a second call during an active
  /// animation is ignored.
  /// </summary>
  public IEnumerator ShowError(string error)
  {
    if (!this.m_bShowingErrorAnim)
    {
      this.m_bShowingErrorAnim = true;
      this.m_errorMessage.SetActive(true);
      this.m_labelErrorMessage.Text = error;
      if (this.m_imgErrorMessage != null)
      {
        // Keeps the background width but sets its height to the rendered text height plus the
        // label's base height.
        Vector3 size = new Vector3(this.m_imgErrorMessage.width, this.m_imgErrorMessage.height);
        size.y = this.m_labelErrorMessage.renderer.bounds.size.y;
        size.y += this.m_labelErrorMessage.BaseHeight;
        this.m_imgErrorMessage.SetSize(size);
      }
      IColorable[] colorables = new IColorable[2]
      {
        (IColorable) this.m_labelErrorMessage,
        (IColorable) this.m_spriteErrorBackground
      };
      VelsaniaFade.DoAlpha(colorables, EZAnimation.ANIM_MODE.FromTo, 0.0f, 1f, new EZAnimation.Interpolator(EZAnimation.expOut), 0.5f, 0.0f, null, null);
      yield return new WaitForSeconds(2f);
      VelsaniaFade.DoAlpha(colorables, EZAnimation.ANIM_MODE.FromTo, 1f, 0.0f, new EZAnimation.Interpolator(EZAnimation.expOut), 0.5f, 0.0f, null, null);
      yield return new WaitForSeconds(1f);
      this.HideErrorMessage();
    }
  }

  /// <summary>
  /// Also clears the animation flag, so a later ShowError can run even if an earlier one was cut
  /// short.
  /// </summary>
  private void HideErrorMessage()
  {
    this.m_errorMessage.SetActive(false);
    this.m_bShowingErrorAnim = false;
  }

  public NanoBotsFactory.TrainingArmyInfo GetTrainingInfo()
  {
    // Returns the first queue entry, or null when there is no factory or it is not training.
    return this.m_pFactory == null || !this.m_pFactory.IsTraining() ? null : this.m_pFactory.GetTrainingArmyInfo()[0];
  }

  /// <summary>
  /// During the TapBotFactory tutorial this completes the hint step once 6 units have been
  /// requested, and it hides the remove buttons on queue cards. It also disables the first card's
  /// train button when the player cannot afford that unit.
  /// </summary>
  protected void TutorialCheck()
  {
    if (!TutorialBaseManagement.IsRunningTutorial(TUTORIAL_TYPE.TapBotFactory))
      return;
    if (this.m_pFactory != null && this.m_pFactory.IsTraining())
    {
      NanoBotsFactory.TrainingArmyInfo trainingArmyInfo = this.m_pFactory.GetTrainingArmyInfo()[0];
      // The tasks are sent only when Finish reports success for the hint step.
      if (trainingArmyInfo != null && this.m_iCreateAmount >= 6 && TutorialBaseManagement.Finish("TapBotFactory_Hint1"))
        this.SendTasksToServer();
    }
    if (this.m_vTrainingItens != null)
    {
      for (int index = 0; index < this.m_vTrainingItens.Length; ++index)
      {
        if (this.m_vTrainingItens[index] != null && this.m_vTrainingItens[index].m_btnRemoveButton != null)
        {
          this.m_vTrainingItens[index].m_btnRemoveButton.gameObject.SetActive(false);
          this.m_vTrainingItens[index].m_TrainPopupRef = this;
        }
      }
    }
    // The affordability check needs an open, settled popup with at least one card.
    if (!this.IsOpen() || this.IsAnimating() || this.m_vItem.Length <= 0)
      return;
    TrainPopupItem optionItem = this.GetOptionItem(0);
    if (optionItem.m_buttonTrainUnit == null || optionItem.m_buttonTrainUnit.controlState == UIButton.CONTROL_STATE.DISABLED)
      return;
    EnemyType[] enemyTypesList = DorvenexUtility.GetEnemyTypesList();
    EnemyType eType = enemyTypesList[0];
    int botLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
    UnitData? enemyData = GameDataReader.GetEnemyData(eType, botLevel);
    if (!enemyData.HasValue)
      return;
    bool bCanAfford = true;
    if (!DorvenexUtility.PlayerMayPurchase(enemyData.Value))
      bCanAfford = false;
    if (bCanAfford)
      return;
    optionItem.SetTrainEnabled(false);
  }

  /// <summary>
  /// Returns the card at that position, or null when the index is out of range.
  /// </summary>
  public TrainPopupItem GetOptionItem(int iIndex)
  {
    if (iIndex < 0 || iIndex >= this.m_vItem.Length)
      return null;
    return this.m_vItem[iIndex];
  }

  /// <summary>
  /// Forwards to the factory so queued training is reported to the server; it does nothing without
  /// a factory.
  /// </summary>
  public void SendTasksToServer()
  {
    if (this.m_pFactory == null)
      return;
    this.m_pFactory.SendTasksToServer();
  }

  /// <summary>
  /// Drops references to the cards, despawns and clears both lists, then destroys the pool objects
  /// themselves.
  /// </summary>
  protected override void OnDestroy()
  {
    base.OnDestroy();
    if (this.m_vTrainingItens != null)
    {
      for (int index = this.m_vTrainingItens.Length - 1; index >= 0; --index)
        this.m_vTrainingItens[index] = null;
    }
    this.m_vTrainingItens = (TrainPopupItem[]) null;
    if (this.m_vItem != null)
    {
      for (int index = this.m_vItem.Length - 1; index >= 0; --index)
        this.m_vItem[index] = null;
    }
    this.m_vItem = (TrainPopupItem[]) null;
    for (int index = 0; index < this.m_vItemRefs.Length; ++index)
    {
      if (this.m_vItemRefs[index] != null)
        this.m_vItemRefs[index].DespawnAll();
    }
    if (this.m_UIList != null)
      this.m_UIList.ClearList(true);
    this.m_UIList = null;
    if (this.m_UIBuldingList != null)
      this.m_UIBuldingList.ClearList(true);
    this.m_UIBuldingList = null;
    for (int index = 0; index < this.m_vItemRefs.Length; ++index)
    {
      if (this.m_vItemRefs[index] != null)
        UnityEngine.Object.Destroy(this.m_vItemRefs[index].gameObject);
    }
    this.m_vItemRefs = (ManagedSpawnPool[]) null;
    this.m_workingGroup = null;
    this.m_labelProductionMessage = null;
    this.m_errorMessage = null;
    this.m_labelRemainingTime = null;
    this.m_labelTotalUnits = null;
    this.m_labelMaxCamp = null;
    this.m_labelErrorMessage = null;
    this.m_pFactory = null;
  }

  /// <summary>
  /// Formats 100 ns ticks as localized two-digit day, hour, minute and second parts, skipping zero
  /// parts. For example, 1 day, 1 h, 1 min, 1 s gives all four, and exactly 2 h gives only hours.
  /// Zero ticks still yields a "00" seconds part because the builder is empty.
  /// </summary>
  private string ToDateFormat(long iTicks)
  {
    TimeSpan timeSpan = new TimeSpan(iTicks);
    StringBuilder stringBuilder = new StringBuilder(string.Empty);
    if (timeSpan.Days > 0)
      stringBuilder.Append(Lokaki.GetText(18).Replace("<value>", timeSpan.Days.ToString("00")));
    if (timeSpan.Hours > 0)
      stringBuilder.Append(Lokaki.GetText(19).Replace("<value>", timeSpan.Hours.ToString("00")));
    if (timeSpan.Minutes > 0)
      stringBuilder.Append(Lokaki.GetText(20).Replace("<value>", timeSpan.Minutes.ToString("00")));
    if (timeSpan.Seconds > 0 || stringBuilder.Length == 0)
      stringBuilder.Append(Lokaki.GetText(21).Replace("<value>", timeSpan.Seconds.ToString("00")));
    return stringBuilder.ToString();
  }

  private void EnableNavigateButtons()
  {
    this.m_btnNavigateLeftArrow.gameObject.SetActive(true);
    this.m_btnNavigateRightArrow.gameObject.SetActive(true);
    // The index is set from the current factory so the arrow visibility matches where it sits in
    // the list.
    this.m_iCurrentFactoryIndex = this.m_lAvaiableFactories.IndexOf((BaseBuilding) this.m_pFactory);
    this.UpdateNavigateArrowsVisibility();
  }

  private void DisableNavigateButtons()
  {
    this.m_btnNavigateLeftArrow.gameObject.SetActive(false);
    this.m_btnNavigateRightArrow.gameObject.SetActive(false);
  }

  /// <summary>
  /// Snaps the fill ratio to steps of 0.2: below 0.01 gives 0, e.g. 0.3 gives 0.4, 0.6 gives 0.6,
  /// and 0.99 or more gives 1. NaN fails every comparison and also lands on 1.
  /// </summary>
  protected void SetCampStatePercentage(float fPercentage)
  {
    if (this.m_barOverallState == null)
      return;
    float fFill = 0.0f;
    if (fPercentage < 0.01f)
      fFill = 0.0f;
    else if (fPercentage < 0.25f)
      fFill = 0.2f;
    else if (fPercentage < 0.5f)
      fFill = 0.4f;
    else if (fPercentage < 0.75f)
      fFill = 0.6f;
    else if (fPercentage < 0.99f)
      fFill = 0.8f;
    else
      fFill = 1f;
    this.m_barOverallState.Value = fFill;
  }

  protected void UpdateTrainingTime()
  {
    // Only refreshes while training: the header label shows time to finish the whole queue, and
    // the producing card's price slot shows time for the current task.
    if (!this.m_pFactory.IsTraining())
      return;
    long trainAllTimeLeft = this.m_pFactory.GetRemainingTimeToCreateAll();
    long remainingTimeToCreateTask = this.m_pFactory.GetRemainingTimeToCreateTask(0);
    this.m_labelRemainingTime.Text = Lokaki.GetText(363) + "\n\n" + this.ToDateFormat(trainAllTimeLeft);
    this.m_vTrainingItens[0].SetPrice(DorvenexUtility.GroupsTimeFormat(this.ToDateFormat(remainingTimeToCreateTask)));
  }

  protected void UpdateTrainingRunningState()
  {
    // The task-running timer is updated here so a direct call, as from SetBuildingItens, also
    // restarts its wait.
    if (this.m_pTaskRunningTimer != null)
      this.m_pTaskRunningTimer.UpdateTimer();
    if (!this.m_pFactory.IsTraining())
      return;
    // A training task that is not running hides the timer and finish controls and shows the paused
    // and depots-full labels.
    if (!this.m_pFactory.GetTrainingTask().IsRunning())
    {
      this.SetTrainingVisible(false);
    }
    else
    {
      this.SetTrainingVisible(true);
      int iCashPrice = 0;
      int maxValue = int.MaxValue;
      ArmyData.ArmyInfo[] armyInfoArray = this.m_pFactory.GetTrainingArmyInfoArray();
      int totalTimeLeft;
      this.CalcTimeAndCashPrice(armyInfoArray, out iCashPrice, out totalTimeLeft);
      this.m_labelFinishNowPrice.Text = UtilityScript.ThousandFormat((long) iCashPrice, false);
      if (!this.m_vFinishNowPriceOrigin.HasValue)
        this.m_vFinishNowPriceOrigin = this.m_labelFinishNowPrice.transform.localPosition;
      Vector3 localPosition = this.m_vFinishNowPriceOrigin.Value;
      // The gem sits left of the price by half the label width plus half its own width, and the
      // label shifts right by a quarter gem width. Example: label width 40 and gem width 20 place
      // the gem at origin x-30 and the label at origin x+5.
      localPosition.x += -(this.m_labelFinishNowPrice.TotalWidth * 0.5f) - this.m_imgGem.width * 0.5f;
      this.m_imgGem.transform.localPosition = localPosition;
      this.m_labelFinishNowPrice.transform.localPosition = this.m_vFinishNowPriceOrigin.Value + new Vector3(this.m_imgGem.width * 0.25f, 0.0f, 0.0f);
      this.SetAdsEnabled(false);
      // Finish-now is enabled only for a positive price with room to create units. The ad option
      // additionally needs the price to be at most the ad conversion rate, otherwise it stays
      // disabled.
      if (iCashPrice > 0 && this.m_pFactory.HasSpaceToCreate())
      {
        this.SetFinishEnabled(true);
        maxValue = Convert.ToInt32(RenrenorDirect.Ads.AdConversionRate);
        if (iCashPrice <= maxValue)
          this.SetAdsEnabled(true);
      }
      else
        this.SetFinishEnabled(false);
      this.m_pAligner.UpdatePosition();
    }
  }

  /// <summary>
  /// Writes "space used / max" to the camp label with the matching bar fill, and the factory's
  /// training amount against its capacity to the units label. A max capacity of 0 makes the ratio
  /// infinite or NaN, which the bar shows as full.
  /// </summary>
  protected void UpdateOverallState()
  {
    if (this.m_labelMaxCamp != null)
    {
      int totalSpace = SceneBuildingInfo.GetArmyData().GetTotalSpace();
      int maxBotsCapacity = BuildingsInfoManager.GetInstance().GetMaxBotsCapacity();
      this.m_labelMaxCamp.Text = Lokaki.GetText(332).Replace("<Value>", UtilityScript.ThousandFormat((long) totalSpace, false)).Replace("<MaxValue>", UtilityScript.ThousandFormat((long) maxBotsCapacity, false));
      float fPercentage = (float) totalSpace / (float) maxBotsCapacity;
      this.SetCampStatePercentage(fPercentage);
    }
    if (this.m_labelTotalUnits == null)
      return;
    this.m_labelTotalUnits.Text = Lokaki.GetText(369).Replace("<Value>", DorvenexUtility.ToHealthFormat(this.m_pFactory.GetTrainingAmount())).Replace("<MaxValue>", DorvenexUtility.ToHealthFormat(this.m_pFactory.GetCapacity()));
  }

  /// <summary>
  /// Toggles the finish, ad, gem and remaining-time controls against the paused and depots-full
  /// labels, then relayouts the aligner. The ad button also requires the ad event to be allowed.
  /// </summary>
  protected void SetTrainingVisible(bool bVisible)
  {
    if (!bVisible)
      this.SetFinishEnabled(false);
    this.m_imgGem.gameObject.SetActive(bVisible);
    this.m_finishNow.SetActive(bVisible);
    this.m_pWatchAds.SetActive(this.CheckWatchAdsEnabled() && bVisible);
    this.m_labelRemainingTime.gameObject.SetActive(bVisible);
    this.m_labelProductionPaused.gameObject.SetActive(!bVisible);
    this.m_labelDepotsFull.gameObject.SetActive(!bVisible);
    this.m_pTrainingAligner.UpdatePosition();
  }

  private bool CheckWatchAdsEnabled()
  {
    // True when the TrainUnits ad event may be shown for the player's current tags.
    return AdSystemHelper.CanShowEvent("TrainUnits", Player.GetInstance().GetData().GetTags());
  }

  /// <summary>
  /// Builds the confirmation text with a coloured unit count, price and resource name. If the
  /// confirm popup is already open it only updates the text, otherwise it spawns a Yes/Cancel popup
  /// whose Yes calls RequestFinishNow.
  /// </summary>
  protected void ShowConfirmSpeedupPopup(int iUnitAmount, int iCashPrice)
  {
    RESOURCE_TYPE resourceType = RESOURCE_TYPE.Cash;
    Color resourceColor = DorvenexUtility.GetResourceColor(resourceType);
    string message = Lokaki.GetText(1097).Replace("<UnitAmount>", Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormat((long) iUnitAmount, false) + "[#]").Replace("<PriceAmount>", resourceColor + UtilityScript.ThousandFormat((long) iCashPrice, false) + "[#]").Replace("<ResourceType>", resourceColor + DorvenexUtility.ResourceTypeToString(resourceType) + "[#]");
    if (this.m_pConfirmFinishNowPopup != null && this.m_pConfirmFinishNowPopup.IsOpen())
    {
      this.m_pConfirmFinishNowPopup.SetDescription(message);
    }
    else
    {
      GenericPopup genericPopup = GenericPopup.Spawn();
      if (genericPopup == null)
        return;
      genericPopup.ShowYesCancel(Lokaki.GetText(1098), message, new CommonDefs.SimpleCommand(this.RequestFinishNow), new CommonDefs.SimpleCommand(this.OnCancelClick), string.Empty, string.Empty);
      genericPopup.SetClickCloseDelegate(new CommonDefs.SimpleCommand(this.OnCancelClick));
      // The reference is cleared when the popup closes, so the open check in SetItens and here
      // does not use a stale popup.
      genericPopup.SetOnCloseDelegate(new CommonDefs.SimpleCommand(this.OnCloseConfirmSpeedupPopup));
      this.m_pConfirmFinishNowPopup = genericPopup;
    }
  }

  protected void OnCancelClick()
  {
  }

  protected void OnCloseConfirmSpeedupPopup()
  {
    this.m_pConfirmFinishNowPopup = null;
  }

  /// <summary>
  /// Like ShowConfirmSpeedupPopup but without a price; Yes starts the rewarded ad, and closing
  /// clears the stored popup reference.
  /// </summary>
  protected void ShowConfirmWatchAdsToSpeedupPopup(int iUnitAmount)
  {
    string message = Lokaki.GetText(1634);
    string newValue = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.ThousandFormat((long) iUnitAmount, false) + "[#]";
    string sDescription = message.Replace("<UnitAmount>", newValue);
    if (this.m_pConfirmWatchAdsFinishNowPopup != null && this.m_pConfirmWatchAdsFinishNowPopup.IsOpen())
    {
      this.m_pConfirmWatchAdsFinishNowPopup.SetDescription(sDescription);
    }
    else
    {
      GenericPopup genericPopup = GenericPopup.Spawn();
      if (genericPopup == null)
        return;
      genericPopup.ShowYesCancel(Lokaki.GetText(1098), sDescription, new CommonDefs.SimpleCommand(this.RequestAdToFinishNow), null, string.Empty, string.Empty);
      CommonDefs.SimpleCommand onCloseDelegate = () => this.m_pConfirmWatchAdsFinishNowPopup = null;
      genericPopup.SetOnCloseDelegate(onCloseDelegate);
      this.m_pConfirmWatchAdsFinishNowPopup = genericPopup;
    }
  }

  /// <summary>
  /// Shows or updates a single message popup saying ads are unavailable, clearing the stored
  /// reference when it closes.
  /// </summary>
  protected void ShowAdsUnavailablePopup()
  {
    string message = Lokaki.GetText(1637);
    if (this.m_pAdsUnavailablePopup != null && this.m_pAdsUnavailablePopup.IsOpen())
    {
      this.m_pAdsUnavailablePopup.SetDescription(message);
    }
    else
    {
      GenericPopup genericPopup = GenericPopup.Spawn();
      if (genericPopup == null)
        return;
      genericPopup.ShowMessage(Lokaki.GetText(268), message, null, string.Empty);
      CommonDefs.SimpleCommand onCloseDelegate = () => this.m_pAdsUnavailablePopup = null;
      genericPopup.SetOnCloseDelegate(onCloseDelegate);
      this.m_pAdsUnavailablePopup = genericPopup;
    }
  }

  /// <summary>
  /// Sets both the button's enabled state and its colour; it does nothing when there is no button.
  /// </summary>
  protected void SetFinishEnabled(bool bEnable)
  {
    if (this.m_BtnFinishNow == null)
      return;
    this.m_BtnFinishNow.SetControlEnabled(bEnable);
    DorvenexUtility.SetButtonColor(this.m_BtnFinishNow, bEnable);
  }

  /// <summary>
  /// During the tutorial a request to enable is ignored, but a request to disable still applies.
  /// </summary>
  private void SetAdsEnabled(bool bEnable)
  {
    if (bEnable && GameModeChanger.IsTutorial() || this.m_pBtnWatchAds == null)
      return;
    this.m_pBtnWatchAds.SetControlEnabled(bEnable);
  }

  /// <summary>
  /// Adds the clan card unless server definitions exist and report army donation disabled, the game
  /// is in the tutorial, or the clan pool is missing. When the definitions are null the card is
  /// still added.
  /// </summary>
  protected void CreateCardClan()
  {
    if (WebServiceHandler.GetInstance().m_ServerDefs != null && !WebServiceHandler.GetInstance().m_ServerDefs.IsDonationArmyEnabled() || GameModeChanger.IsTutorial() || this.m_pItemRefClan == null)
      return;
    TrainPopupItemClan trainPopupItemClan = this.m_pItemRefClan.Spawn<TrainPopupItemClan>();
    if (trainPopupItemClan == null)
      return;
    trainPopupItemClan.SetArmyType(BUILDING_TYPE.NanoBotsCamp);
    trainPopupItemClan.SetTitleText(Lokaki.GetText(1365));
    this.m_UIList.AddItem((IUIListObject) trainPopupItemClan);
  }

  /// <summary>
  /// Reuses an existing pool named with the "Pool" suffix, or creates one from the popup bundle
  /// prefab of that name; it returns null when neither exists.
  /// </summary>
  protected ManagedSpawnPool CreateOrGetPool(string sName)
  {
    ManagedSpawnPool managedSpawnPool = PoolManager.Pools.GetPool<ManagedSpawnPool>(sName + "Pool");
    if (managedSpawnPool == null)
    {
      UIListItemContainer bundle = DorvenexBundles.Load<UIListItemContainer>(DorvenexBundles.BUNDLES.Popups, sName);
      if (bundle != null)
        managedSpawnPool = SpawnPool.Create<ManagedSpawnPool>(bundle.gameObject, sName + "Pool");
    }
    return managedSpawnPool;
  }

  /// <summary>
  /// Returns the active factory buildings as a new array, skipping null or inactive entries, and an
  /// empty array when there is no building list.
  /// </summary>
  public static BaseBuilding[] GetAvailableFactory()
  {
    EncodedList<BaseBuilding> buildingList = BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[1]
    {
      BUILDING_TYPE.NanoBotsFactory
    });
    if (buildingList != null)
    {
      List<BaseBuilding> baseBuildingList = new List<BaseBuilding>(buildingList.Count);
      for (int index = 0; index < buildingList.Count; ++index)
      {
        BaseBuilding baseBuilding = buildingList[index];
        if (baseBuilding != null && baseBuilding.IsActive())
          baseBuildingList.Add(baseBuilding);
      }
      return baseBuildingList.ToArray();
    }
    return new BaseBuilding[0];
  }

  /// <summary>
  /// Returns the first card of the given enemy type, or null if none matches.
  /// </summary>
  protected TrainPopupItem GetItemByType(EnemyType eEnemyType)
  {
    for (int iIndex = 0; iIndex < this.m_vItem.Length; ++iIndex)
    {
      if (this.m_vItem[iIndex] != null && this.m_vItem[iIndex].GetEnemyType() == eEnemyType)
        return this.m_vItem[iIndex];
    }
    return null;
  }
}

/*
 * Shows the player's daily quests. The first quest after sorting goes into a standalone view with
 * a special background. Each later quest gets a pooled view inside a scroll list, and views are
 * reused by index across refreshes. SetQuestDatas is the single entry point: it runs on wake with
 * the controller's current quests and again when trigger events report new or cleared quests, and
 * it records the views in an array that the lookup and refresh methods read. The remaining-time
 * label is rewritten when the timing checker created by SetQuestDatas fires in Update, and when a
 * quest is collected.
 */
using System;
using UnityEngine;

public class DailyQuestPopup : DorvenexPopupBase {
    [SerializeField]
    protected SpriteText m_labelRemainingTime;
    [SerializeField]
    protected QuestDataView m_pSampleQuestDataView;
    [SerializeField]
    protected UIScrollList m_scrollQuests;
    [SerializeField]
    protected GameObject m_pContentQuest;

    /// <summary>
    /// Original parent of the sample view. Awake captures it before GetQuestViewPool moves the
    /// sample under the pool, so the first-quest view can still be placed where the sample was laid
    /// out.
    /// </summary>
    protected Transform m_tSampleParent;
    /// <summary>
    /// Standalone view for the first sorted quest. It is created once, on the first non-empty
    /// SetQuestDatas, and kept outside both the scroll list and the pool.
    /// </summary>
    protected QuestDataView m_pFirstQuestDataView;
    protected SpawnPool m_pPoolQuestDataView;
    /// <summary>
    /// Views of the last applied list, indexed like the sorted quest array. Slot 0 is the
    /// first-quest view, null slots mark null quests, and the array itself is null after an empty
    /// list.
    /// </summary>
    protected QuestDataView[] m_vQuestDataViews;
    protected ResourceEmitter m_pResourceEmitter;

    /// <summary>
    /// Null until SetQuestDatas first runs, so Update does not touch the label before then.
    /// </summary>
    protected VelsaniaTimingChecker m_pTimerCooldown;



    #region MonoBehaviour
    protected override void Awake() {
        base.Awake();

        if(m_pSampleQuestDataView != null) {
            // The sample only serves as a template, so it is hidden and never displayed itself.
            m_pSampleQuestDataView.gameObject.SetActive(false);
            m_tSampleParent = m_pSampleQuestDataView.transform.parent;
        }
        if(m_pContentQuest != null) {
            LoadingUtility.InitSprite("DailyQuestPopup", m_pContentQuest.transform);
        }
    }

    protected override void Update() {
        base.Update();

        if((m_pTimerCooldown != null) && m_pTimerCooldown.MayEndFrame()) {
            UpdateRemainingTime();
        }
    }
    #endregion


    #region UIBasePopup;
    protected override void OnWake() {
        base.OnWake();

        SetQuestDatas(DailyQuestController.GetInstance().GetQuests());

        SetTriggersEnabled(true);
    }

    protected override void AfterWake() {
        base.AfterWake();
        VelsaniaAudioList.GetInstance().Play("DailyQuests_Greeting");
    }

    protected override void OnClose() {
        base.OnClose();

        SetTriggersEnabled(false);
    }

    protected override void OnSleep() {
        base.OnSleep();
    }

    protected override void DoShowAnimation() {
        DoShowAnimationTranslate();
    }

    protected override void DoHideAnimation() {
        DoHideAnimationTranslate();
    }
    #endregion

    public SpawnPool GetQuestViewPool() {
        // Built lazily and only when a sample exists; otherwise this returns null.
        if((m_pPoolQuestDataView == null) && (m_pSampleQuestDataView != null)) {
            string szPoolName = String.Empty;
            szPoolName = m_pSampleQuestDataView.name + "Pool";

            // The pool name is derived from the sample's name, so a pool already registered under
            // that name with the PoolManager is reused instead of creating another.
            m_pPoolQuestDataView = PoolManager.GetInstance().GetPool<SpawnPool>(szPoolName);
            if(m_pPoolQuestDataView == null) {
				m_pPoolQuestDataView = SpawnPool.Create<ManagedSpawnPool>(m_pSampleQuestDataView.gameObject, szPoolName, bReparent : true);
                m_pPoolQuestDataView.Start();
                // The sample is reparented under the pool only when the pool is created here.
                // m_tSampleParent was captured earlier in Awake, which is why Awake must run
                // first.
                m_pSampleQuestDataView.transform.SetParent(m_pPoolQuestDataView.GetTransform(), false);
            }
        }

        return m_pPoolQuestDataView;
    }
    
    public void SetQuestDatas(QuestData[] vQuestData) {

        // Sort
        if(vQuestData != null) {
            // Sorting a shallow copy leaves the caller's array, such as the controller's, in its
            // original order. Array.Sort relies on QuestData's own comparison.
            QuestData[] vQuestDataTemp = (QuestData[])vQuestData.Clone();
            Array.Sort(vQuestDataTemp);
            vQuestData = vQuestDataTemp;
        }

        // n==0
        if( (vQuestData == null) ||  (vQuestData.Length == 0) ) {
            if(m_pContentQuest != null) m_pContentQuest.SetActive(false);
            if(m_labelRemainingTime != null) m_labelRemainingTime.gameObject.SetActive(false);
            // Null or empty input: hides the content and label, returns every scroll item to the
            // pool and drops the view array.
            m_scrollQuests.ClearList(false);
            GetQuestViewPool().DespawnAll();
            m_vQuestDataViews = null;

            LoadingUtility.SetVisible("DailyQuestPopup", true);
        } else {

            QuestDataView[] vQuestDataViews = new QuestDataView[vQuestData.Length];

            // n>0
            if(m_pContentQuest != null) m_pContentQuest.SetActive(true);        
            if(m_labelRemainingTime != null) m_labelRemainingTime.gameObject.SetActive(true);        

            // #0
            SpawnPool pPool = GetQuestViewPool();
            // Returning here leaves the previous views and the timer untouched.
            if(pPool == null) return;

            // Sample
            if(m_pFirstQuestDataView == null) {
                // A clone of the inactive sample starts inactive, hence the explicit activation
                // below.
                GameObject pGameObject = UnityEngine.Object.Instantiate(m_pSampleQuestDataView.gameObject) as GameObject;
                m_pFirstQuestDataView = pGameObject.GetComponent<QuestDataView>();
                Transform pTransform = pGameObject.transform;
                pTransform.SetParent(m_tSampleParent, false);
                pGameObject.SetActive(true);     
            }

            // #1
            if(vQuestData[0] != null) {
                m_pFirstQuestDataView.SetQuestData(vQuestData[0]);
                m_pFirstQuestDataView.SetSpectialBackground();
                // If the first quest is null, slot 0 stays null.
                vQuestDataViews[0] = m_pFirstQuestDataView;
            }

            // #2
            if( (vQuestData.Length > 0) && (m_scrollQuests != null) ) {
                for(int i = 1; i < vQuestData.Length; ++i) {
                    if(vQuestData[i] != null) {

                        // Reuse
                        QuestDataView pQuestDataView = GetQuestDataView(i);
                        // Reuses the view that held this index in the previous list. Only indexes
                        // beyond the previous length spawn a new view and add it to the scroll
                        // list.
                        if(pQuestDataView == null) {
                            // Spawn
                            pQuestDataView = pPool.Spawn<QuestDataView>();
                            m_scrollQuests.AddItem(pQuestDataView.gameObject);
                        }


                        if(pQuestDataView != null) {

                            // View
                            pQuestDataView.SetQuestData(vQuestData[i]);
                            // Indexes given to scroll views start at 1 because index 0 is the
                            // standalone view.
                            pQuestDataView.SetIndex(i);
                            pQuestDataView.gameObject.SetActive(true);
                        }


                        vQuestDataViews[i] = pQuestDataView;
                   }
                }


                // Remove unused
                for(int i = (vQuestData.Length - 1); m_scrollQuests.Count > i; ) {
                    // The scroll list should hold Length - 1 items (quests 1 to n-1), so items
                    // from index Length - 1 upward are removed and despawned. Each removal shifts
                    // the next item down into the same index. Example: 5 previous quests left 4
                    // items; with 3 new quests, index 2 is removed twice and the count drops from
                    // 4 to 2. The loop stops early if a slot returns null.
                    IUIListObject pUIListObject = m_scrollQuests.GetItem(i);
                    if(pUIListObject != null) {
                        m_scrollQuests.RemoveItem(i, false);
                        pPool.Despawn(pUIListObject.gameObject);
                        pUIListObject.gameObject.SetActive(false);
                    }
                    else {
                        break;
                    }
                }
            }

            // LoadingUtility visibility for this popup's key is turned on for an empty list and
            // off once views are filled.
            LoadingUtility.SetVisible("DailyQuestPopup", false);
            m_vQuestDataViews = vQuestDataViews;
        }

        if(m_scrollQuests != null) {
            m_scrollQuests.RepositionItems();
        }


        // Also runs after the empty branch, so the label text stays current while hidden.
        UpdateRemainingTime();


        // Cooldown
        m_pTimerCooldown = new VelsaniaTimingChecker(10);
        m_pTimerCooldown.SetDelayRate(1.0f);
    }

    public QuestDataView GetQuestDataView(int iIndex) {
        QuestDataView pQuestDataView = null;
        if(m_vQuestDataViews != null) {
            // A negative or out-of-range index, or a missing array, yields null.
            if( (iIndex >= 0) && (iIndex < m_vQuestDataViews.Length) ) {
                pQuestDataView = m_vQuestDataViews[iIndex];
            }
        }

        return pQuestDataView;
    }

    /// <summary>
    /// Empty slots are skipped.
    /// </summary>
    public QuestDataView GetQuestDataViewById(int iQuestId) {
        // Returns the first view whose quest id matches, or null when none does.
        QuestDataView pQuestDataView = null;

        if(m_vQuestDataViews != null) {
            for(int i = 0; i < m_vQuestDataViews.Length; ++i) {
                if( (m_vQuestDataViews[i] != null) && (m_vQuestDataViews[i].GetQuestData() != null) &&  (m_vQuestDataViews[i].GetQuestData().GetQuestId() == iQuestId) ) {
                    pQuestDataView = m_vQuestDataViews[i];
                    break;
                }
            }
        }

        return pQuestDataView;
    }
    
    public void Refresh() {
        if(m_vQuestDataViews != null) {
            for(int i = 0; i < m_vQuestDataViews.Length; ++i) {
                if(m_vQuestDataViews[i] != null) {
                    // Only re-reads data into the existing views. Unlike SetQuestDatas, it neither
                    // re-sorts nor adds or removes views.
                    m_vQuestDataViews[i].RefreshData();
                }
            }
        }
    }

    protected void UpdateRemainingTime() {
        if(m_labelRemainingTime != null) {
            DailyQuestController pDailyQuestController = DailyQuestController.GetInstance();
            if(pDailyQuestController != null) {
                int iRemainingSeconds = pDailyQuestController.GetExpireTimeRemaining();
                // A negative remaining time is clamped to 0 before formatting.
                iRemainingSeconds = Mathf.Max(0, iRemainingSeconds);

                string szTime = DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iRemainingSeconds), false, 0, true);
                string szText;
                // Text entry 1553 is used once every quest is collected, 1552 otherwise. Either
                // carries the "<Time>" placeholder that is replaced below.
                if(pDailyQuestController.IsCollectedAll()) {
                    szText = Lokaki.GetText(1553);
                } else {
                    szText = Lokaki.GetText(1552);
                }

                szText = szText.Replace("<Time>", szTime);
                m_labelRemainingTime.Text = szText;
            }
        }
    }

    protected void SetTriggersEnabled(bool bEnabled) {
        if(bEnabled) {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnQuestCollected, this.OnQuestCollected);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDailyQuestReceive, this.OnDailyQuestReceive);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnDailyQuestClear, this.OnDailyQuestClear);
        } else {
            // Removal is keyed by this popup rather than made per event, in contrast to the three
            // separate registrations above.
            RenrenorTriggerManager.RemoveEvent(this);
        }
    }

    protected void OnQuestCollected(RenrenorTriggerEvent pEvent) {
        // Collecting a quest can change which text entry applies, so only the label is refreshed.
        UpdateRemainingTime();
    }

    protected void OnDailyQuestReceive(RenrenorTriggerEvent pEvent) {
        QuestData[] pQuestData = pEvent.GetParam<QuestData[]>(0);
        // A null parameter is ignored and the shown list stays as it is; clearing goes through
        // OnDailyQuestClear instead.
        if(pQuestData != null) {
            SetQuestDatas(pQuestData);
        }
    }

    protected void OnDailyQuestClear(RenrenorTriggerEvent pEvent) {
        // Null takes SetQuestDatas's empty branch.
        SetQuestDatas(null);
    }

    protected ResourceEmitter GetResourceEmitter() {
        // Created lazily, on first request, as a child GameObject named after this popup.
        if(m_pResourceEmitter == null) {
            GameObject pGameObject = new GameObject(this.name + ".m_pResourceEmitter");
            m_pResourceEmitter = pGameObject.AddComponent<ResourceEmitter>();
            m_pResourceEmitter.transform.parent = this.transform;
        }
        return m_pResourceEmitter;
    }
}

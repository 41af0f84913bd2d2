/*
 * Runs a popup with three tabs (attack reports, visitor requests and an inbox) that share one
 * scroll list. SetTab records the current tab, shows the loading label and calls one Open method.
 * That method toggles the tab objects and sprite states, clears the list, resizes and moves it,
 * and then either requests server data or shows the inbox directly. Response handlers drop replies
 * for a tab that is no longer current, then fill the list from pools with staggered fades or show
 * a no-result label. A repair flag set by StartRepairOnClose forces the attack tab on wake,
 * repairs buildings on sleep and gates the report and shield tutorials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialReportPopup : DorvenexPopupBase
{
	/// <summary>
	/// Default means no tab was requested, and AfterWake maps it to Visitor. The tab sprites carry
	/// Data 0, 1 and 2 for the attack, visitor and inbox tabs, and OnTabPress maps those values by
	/// hand, not by the enum's ordinals.
	/// </summary>
	public enum TAB
	{
		Default,
		Visitor,
		Attacker,
		Inbox
	}

    public GameObject m_gAttackTab;
    public GameObject m_gVisitorTab;
    [SerializeField]
    private InboxManager m_pInboxTab;
    public UITiledSprite m_spriteAttackTab;
    public UITiledSprite m_spriteVisitorTab;
    public UITiledSprite m_spriteInboxTab;
    [SerializeField]
    protected UIScrollList m_pScrollList;
    [SerializeField]
    protected ManagedSpawnPool m_pReportAttackPool;
    [SerializeField]
    protected ManagedSpawnPool m_pReportVisitPool;
    [SerializeField]
    protected SpriteText m_labelSearchNoResult;
    [SerializeField]
    protected SpriteText m_labelLoadingText;
    [SerializeField]
    protected SpriteText m_labelSocialTab;
    [SerializeField]
    protected SpriteText m_labelAttackTab;
    [SerializeField]
    protected SpriteText m_labelInboxTab;
    [SerializeField]
    protected UISimpleSprite m_imgInboxExclamation;
	/// <summary>
	/// Rows spawned by the latest attack-log reply; null before any reply and again after
	/// ClearTabsContent.
	/// </summary>
	protected List<ReportAttackItem> m_lReportAttackItems;
    /// <summary>
    /// Reader, compose and search panes in that order, asked first by OnInputBack; stays null when
    /// no inbox tab is assigned.
    /// </summary>
    protected InboxContentBase[] m_vInboxContents;
	/// <summary>
	/// Set by StartRepairOnClose and cleared at the end of OnSleep; while true, wake opens the
	/// attack tab and MayShowQueue returns true.
	/// </summary>
	protected bool m_bStartRepairOnClose;
    /// <summary>
    /// Set through OpenFirst and never reset here, so later wakes reuse it until it is overwritten.
    /// </summary>
    protected TAB m_eFirstTabToOpen;
    /// <summary>
    /// Tab last passed to SetTab; reply handlers compare against it to discard late data, and
    /// OnClose saves it.
    /// </summary>
    protected TAB m_eCurrenTab;
    /// <summary>
    /// Receiver set by SetMessageTo; OpenTabInbox hands it to compose once and then clears it.
    /// </summary>
    private MessageReceiver m_pMessage;
    protected InboxMessageData m_pLatestMessageData;
    protected int m_iAttacksReceived;
    /// <summary>
    /// Each tab gives the shared scroll list its own viewable height and local position, which the
    /// Open methods apply before updating the list camera.
    /// </summary>
    private float fAttackTabScrollHeight = 197.2f;
    private float fSocialTabScrollHeight = 183f;
    private float fInboxTabScrollHeight = 165.9f;
    private Vector3 AttackTabScrollPosition = new Vector3(0f, -18.38653f, 0f);
    private Vector3 SocialTabScrollPosition = new Vector3(0f, -24.73806f, 0f);
    private Vector3 InboxTabScrollPosition = new Vector3(0f, -24.75149f, 0f);

    protected override void Awake()
    {
        base.Awake();
        // The pool prefabs are deactivated so the prefab objects themselves do not show; a missing
        // pool or prefab is skipped.
        if (m_pReportAttackPool != null && m_pReportAttackPool.GetPrefab() != null)
        {
            m_pReportAttackPool.GetPrefab().gameObject.SetActive(false);
        }
        if (m_pReportVisitPool != null && m_pReportVisitPool.GetPrefab() != null)
        {
            m_pReportVisitPool.GetPrefab().gameObject.SetActive(false);
        }
        if(m_pInboxTab != null)
        {
            m_vInboxContents = new InboxContentBase[]
            {
                m_pInboxTab.GetInboxReader(),
                m_pInboxTab.GetInboxCompose(),
                m_pInboxTab.GetInboxSearch()
            };
        }
    }

    protected override void Start()
    {
        base.Start();
        this.SetTab(TAB.Visitor);
        this.m_spriteAttackTab.SetInputDelegate(this.OnTabPress);
        this.m_spriteVisitorTab.SetInputDelegate(this.OnTabPress);
        this.m_spriteInboxTab.SetInputDelegate(this.OnTabPress);
        // These Data values are what OnTabPress reads to tell the three tab sprites apart.
        this.m_spriteAttackTab.Data = 0;
        this.m_spriteVisitorTab.Data = 1;
        this.m_spriteInboxTab.Data = 2;
    }

    protected override void OnWake()
    {
        DorvenexUtility.RemainPopupTextureSocial();
        // Labels and list are reset before the base wake runs, and a pending-requests query starts
        // whose reply may light the inbox mark.
        this.SetSearchNoResultsVisible(false, string.Empty);
        this.ClearTabsContent();
        this.SetLoading(false);
        CheckHasUnreadMessages();
        base.OnWake();
    }

    protected override void AfterWake()
    {
        base.AfterWake();
		// A pending repair overrides OpenFirst, so the popup then opens on the attack tab.
		if (this.m_bStartRepairOnClose)
		{
			this.SetTab(TAB.Attacker);
		}
		else if(m_eFirstTabToOpen == TAB.Default)
        {
            this.SetTab(TAB.Visitor);
        }
        else
        {
            this.SetTab(m_eFirstTabToOpen);
        }
        // This registration is undone in OnSleep through RemoveEvent(this).
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnOpenInboxMessage, new Action<RenrenorTriggerEvent>(OnOpenInboxMessage));
    }

    protected override void OnClose()
    {
        DorvenexGameSaver.SetSocialReportTab(m_eCurrenTab);
        base.OnClose();
    }

    protected override void OnSleep()
    {
        // The flag is cleared after the shield check so a second sleep does not repair twice.
        // CheckTutorialShield runs before the flag is cleared, since it reads the flag.
        if (this.m_bStartRepairOnClose)
        {
            SceneBuildingInfo.RepairAllBuildings();
        }
        base.OnSleep();
        this.CheckTutorialShield();
        this.m_bStartRepairOnClose = false;
        RenrenorTriggerManager.RemoveEvent(this);
    }

    protected override void DoShowAnimation()
    {
        // The popup starts at scale zero and moves down from 10 units above its resting position
        // with a back-out ease, calling OnShow when the move ends; the scale step uses zero
        // duration after the default delay.
        Vector3 localPosition = base.transform.localPosition;
        base.transform.localScale = Vector3.zero;
		AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.To, localPosition + new Vector3(0f, 10f), localPosition, new EZAnimation.Interpolator(EZAnimation.backOut), this.GetShowAnimDur(), 0f, null, new EZAnimation.CompletionDelegate(this.OnShow));
        AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.To, Vector3.zero, Vector3.one, new EZAnimation.Interpolator(EZAnimation.linear), 0f, this.GetDefaultAnimDelay(), null, null);
    }

    protected override void DoHideAnimation()
    {
        // The hide animation is deferred through the Scheduler, so _DoHideAnimation re-checks the
        // object, which may be destroyed or inactive by then.
        Scheduler.Execute(new CommonDefs.SimpleCommand(_DoHideAnimation));
    }
    private void _DoHideAnimation()
    {
        try
        {
            GameObject tAnimationTarget = base.gameObject;
            // Returning early skips the animation, so OnHide is not reached on this path.
            if (tAnimationTarget == null || !tAnimationTarget.activeInHierarchy)
            {
                return;
            }
        }
        catch (System.Exception)
        {
            return;
        }

        Transform trans = base.transform;
        // Unity's overloaded bool test on the transform also rejects a destroyed object.
        if (!trans)
        {
            return;
        }
        Vector3 localPosition = trans.localPosition;
		// This mirrors the show animation: the popup moves 10 units up with a back-in ease, and
		// OnHide runs when the move ends.
		AnimatePosition.Do(base.gameObject, EZAnimation.ANIM_MODE.To, localPosition, localPosition + new Vector3(0f, 10f), new EZAnimation.Interpolator(EZAnimation.backIn), this.GetHideAnimDur(), 0f, null, new EZAnimation.CompletionDelegate(this.OnHide));
		AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.zero, new EZAnimation.Interpolator(EZAnimation.linear), 0f, this.GetDefaultAnimDelay(), null, null);
    }

    protected override void OnInputBack()
    {
        // Back goes to the first inbox pane, in reader, compose, search order, whose back button
        // is visible. For example, a visible compose back button takes the press, and the base
        // handler is not called.
        bool bIsBackUsedForIndividualContent = false;
        if (m_vInboxContents != null)
        {
            for (int iIndex = 0; iIndex < m_vInboxContents.Length; ++iIndex)
            {
                if (m_vInboxContents[iIndex] != null && m_vInboxContents[iIndex].IsBackVisible())
                {
                    m_vInboxContents[iIndex].OnClickBackButton();
                    bIsBackUsedForIndividualContent = true;
                    break;
                }
            }
        }
        if(!bIsBackUsedForIndividualContent)
        {
            base.OnInputBack();
        }
    }

    /// <summary>
    /// Received attacks also make the attack tab the first to open. A pending repair alone returns
    /// true without changing the first tab.
    /// </summary>
    public override bool MayShowQueue()
    {
        bool bRet = false;
        if ( this.GetAttacksReceived() > 0  )
        {
            OpenFirst(TAB.Attacker);
            bRet = true;
        }
        else if ( m_bStartRepairOnClose  )
        {
            bRet = true;
        }
        return bRet;
    }

    /// <summary>
    /// Read by MayShowQueue; opening the attack tab resets it to 0.
    /// </summary>
    public void SetAttacksReceived(int iValue)
    {
        m_iAttacksReceived = iValue;
    }

    public int GetAttacksReceived()
    {
        return m_iAttacksReceived;
    }

    protected void ClearTabsContent( )
    {
        // The Open methods call this before refilling, so rows from the previous tab never mix
        // with new ones.
        ClearReportAttackItemList( );
        m_pScrollList.ClearList(true);
    }

    protected void ClearReportAttackItemList()
    {
        // Only the tracking list is emptied and nulled here; the scroll list entries are removed
        // by ClearTabsContent.
        if (m_lReportAttackItems != null)
        {
            m_lReportAttackItems.Clear();
            m_lReportAttackItems = null;
        }
    }

    /// <summary>
    /// A value other than the three real tabs, such as Default, opens nothing but leaves loading
    /// shown and shadow closing on. The inbox turns off closing on a shadow click, the other tabs
    /// turn it on, and every call sends an analytics tap named after the tab.
    /// </summary>
    public void SetTab(TAB eTab)
    {
        SetSearchNoResultsVisible(false, string.Empty);
		m_eCurrenTab = eTab;
		SetLoading( true );
		
		bool bClosePopupOnClickShadow = true;
        if (eTab == TAB.Attacker)
		{
			OpenTabAttacks();
			bClosePopupOnClickShadow = true;
		}
		if (eTab == TAB.Visitor)
		{
			OpenTabVisitor();
            bClosePopupOnClickShadow = true;
		}
		if(eTab == TAB.Inbox)
		{
			OpenTabInbox();
            bClosePopupOnClickShadow = false;
		}
		SetClosePopupOnClickShadow(bClosePopupOnClickShadow);

        OnAnalyticsEventClick(eTab.ToString());
    }

    public TAB GetSelectedTab()
    {
        return m_eCurrenTab;
    }

    public void SetLoading(bool bLoading)
    {
        if (m_labelLoadingText != null)
        {
            m_labelLoadingText.gameObject.SetActive(bLoading);
        }
    }

    public void SetSearchNoResultsVisible(bool bVisible, string sText = "")
    {
        if (m_labelSearchNoResult != null)
        {
            m_labelSearchNoResult.gameObject.SetActive(bVisible);
            m_labelSearchNoResult.Text = sText;
        }
    }

    /// <summary>
    /// Besides setting the flag read on wake, sleep and by the tutorials, this starts a coroutine
    /// that repairs buildings on its own schedule, apart from this popup's sleep.
    /// </summary>
    public void StartRepairOnClose()
    {
        m_bStartRepairOnClose = true;
		Scheduler.Execute(_DoubleCheckRepairBase());
    }

    protected void EnableAttackTab()
    {
        // State 0 is used for the open tab's sprite and state 1 for the others, and each
        // Enable/Disable pair also shows or hides that tab's content object.
        m_gAttackTab.SetActive(true);
        ((AutoSpriteBase)m_spriteAttackTab).SetState(0);
    }

    protected void DisableAttackTab()
    {
        m_gAttackTab.SetActive(false);
        ((AutoSpriteBase)m_spriteAttackTab).SetState(1);
    }

    protected void EnableSocialTab()
    {
        m_gVisitorTab.SetActive(true);
        ((AutoSpriteBase)m_spriteVisitorTab).SetState(0);
    }

    protected void DisableSocialTab()
    {
        m_gVisitorTab.SetActive(false);
        ((AutoSpriteBase)m_spriteVisitorTab).SetState(1);
    }

    protected void EnableInboxTab()
    {
        m_pInboxTab.gameObject.SetActive(true);
        ((AutoSpriteBase)m_spriteInboxTab).SetState(0);
    }

    protected void DisableInboxTab()
    {
        m_pInboxTab.gameObject.SetActive(false);
        ((AutoSpriteBase)m_spriteInboxTab).SetState(1);
    }

    protected void OpenTabAttacks()
	{
        DisableInboxTab();
        DisableSocialTab();
        EnableAttackTab();
        this.ClearTabsContent();
            
        this.m_pScrollList.viewableArea.y = fAttackTabScrollHeight;
        this.m_pScrollList.transform.localPosition = AttackTabScrollPosition;
		// UpdateCamera makes the scroll list use the viewable area and position just set.
		m_pScrollList.UpdateCamera();

		if (this.m_pReportAttackPool == null)
		{
			Debug.LogError("m_pReportAttackPool is not set! Can't open Attack Tab", this.gameObject);
		}
		else
		{
			// Requests at most five attack log entries for the local player's id plus the count of
			// successful defences, then resets the received-attacks count.
			int id = Player.GetInstance().GetData().GetId();
			int iLimit = 5;
			WebServiceHandler.GetInstance().RequestAttackLog(id, iLimit, new WebServiceScript.ResultHandler(this.OnRequestAttackLogResponse));
            WebServiceHandler.GetInstance().RequestNumberOfDefenceSuccessfuly(new WebServiceScript.ResultHandler(OnRequestNumberOfDefenceSuccessfuly));
			this.SetAttacksReceived(0);
            
		}


	}

    private void OnRequestNumberOfDefenceSuccessfuly(int passed, string action, string result, JsonObjectHelper resultJson)
    {
        // A failed reply is ignored; otherwise the result text is passed to int.Parse, which
        // throws if it is not an integer.
        if (passed == 0)
            return;

        EventsHelper.UpdateDefenceSuccessfulyAchievement(int.Parse(result));
    }

    private void OnRequestAttackLogResponse(int passed, string action, string result, JsonObjectHelper resultJson)
	{
		// A late reply is dropped if another tab was chosen after the request.
		if (this.m_eCurrenTab != TAB.Attacker)
		{
			return;
		}
		SetLoading( false );

        // A fresh list is made even on failure, so m_lReportAttackItems is non-null after any
        // handled reply.
        m_lReportAttackItems = new List<ReportAttackItem>();
		if (passed == 0)
		{
            string sText = Lokaki.GetText(57);
            SetSearchNoResultsVisible(true, sText);
			return;
        }


		// A successful reply clears the attack-report badge on the management menu's welcome
		// screen.
		ManagementMenu panel = PanelControllerBase.GetPanel<ManagementMenu>();
		if (panel != null)
		{
			panel.RemoveWelcomeScreenBadge(WelcomeScreenPopup.BADGES.AttackReport);
		}
		// The result field holds a JSON string that is parsed again into the array of log entries.
		JsonObjectHelper pAttackListJson = new JsonObjectHelper(resultJson.GetString("result", null));
		ArrayList vAttackLogs = pAttackListJson.ToArray(null);
        if (vAttackLogs == null || vAttackLogs.Count == 0)
        {
            string sText = Lokaki.GetText(57);
            SetSearchNoResultsVisible(true, sText);
        }
		else
		{
			int iRow = 0;
			foreach (Hashtable pLogData in vAttackLogs)
			{
                // Spawning stops at the first null pool result; rows already added stay in the
                // list.
                ReportAttackItem instance = this.m_pReportAttackPool.Spawn<ReportAttackItem>();
                if (instance != null)
                {
                    BattleLog pBattleLog = new BattleLog();
                    pBattleLog.FromJsonObject(new JsonObjectHelper(pLogData));
                    if ( pBattleLog != null )
                    {
                        instance.SetBattleLogInfo(pBattleLog);
                        instance.ClanId = pBattleLog.GetAttackerClanId();
                        m_lReportAttackItems.Add(instance);
						// Each row fades in 0.075 s after the previous one: the fourth row (iRow 3)
						// starts at 0.225 s.
						RenrenorClassExtensions.AddItemFading(this.m_pScrollList, instance, 0.075f, 0.075f * iRow++);
						// Each shown log is also checked for achievements, which may mark it read
						// on the server.
						CheckReportAchivements(pBattleLog);
                    }
					else
					{
						Debug.LogWarning("Sem plog");
					}
                }
				else
				{
					Debug.Log("Fucked sem pool instance");
					break;
				}
			}
		}
		// This runs whether or not logs were found; the tutorial check applies its own conditions.
		CheckTutorialReport();
	}

    public void OpenTabVisitor()
    {
        this.DisableAttackTab();
        DisableInboxTab();
        EnableSocialTab();
        this.ClearTabsContent();

        this.m_pScrollList.viewableArea.y = fSocialTabScrollHeight;
        this.m_pScrollList.transform.localPosition = SocialTabScrollPosition;
        m_pScrollList.UpdateCamera();

		// Visitor rows come from the same pending-requests call that CheckHasUnreadMessages makes.
		WebServiceHandler.GetInstance().SocialPendingRequestsList(new WebServiceScript.ResultHandler(this.OnRequestFriendListResponse));
	}

    private void OnRequestFriendListResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (this.m_eCurrenTab != TAB.Visitor)
		{
			return;
		}
		SetLoading( false );

		if (passed == 0)
		{
            string sText = Lokaki.GetText(841);
            SetSearchNoResultsVisible(true, sText);
			return;
		}
		int iItemIndex = 0;
		ArrayList vRequests = resultJson.ToArray("result");
        if (vRequests == null || vRequests.Count == 0)
        {
            string sText = Lokaki.GetText(841);
            SetSearchNoResultsVisible(true, sText);
        }
        else
        {
            // Clearing again here removes anything added since OpenTabVisitor cleared the list
            // before the request.
            this.ClearTabsContent();
            int iRow = 0;
            foreach (Hashtable pRequest in vRequests)
            {
                // Inbox messages and incentivized friend entries come in the same pending list but
                // are not visitor rows; iItemIndex only counts the rows actually shown.
                if (pRequest["type"].ToString() != "inbox_message" && pRequest["type"].ToString() != "incentivizedFriend")
                {
                    ReportSocialItem pItem = this.m_pReportVisitPool.Spawn<ReportSocialItem>(null, null, null);
                    pItem.SetItem(pRequest);
                    pItem.SetItemIndex(iItemIndex);
                    iItemIndex++;
                    RenrenorClassExtensions.AddItemFading(this.m_pScrollList, pItem, 0.075f, 0.075f * iRow++);
                }
            }
        }
	}

    private void OpenTabInbox()
    {
        // Opening the inbox hides the unread mark that OnSocialPendingRequestLoadComplete may have
        // shown.
        m_imgInboxExclamation.gameObject.SetActive(false);

        this.DisableAttackTab();
		this.DisableSocialTab();
		this.EnableInboxTab();
		this.ClearTabsContent();
			
		this.m_pScrollList.viewableArea.y = fInboxTabScrollHeight;
		this.m_pScrollList.transform.localPosition = InboxTabScrollPosition;
		m_pScrollList.UpdateCamera();

        // A receiver set through SetMessageTo switches straight to compose for that receiver,
        // once.
        m_pInboxTab.ShowMain();
        if(m_pMessage != null)
        {
            m_pInboxTab.ShowComposeFor(m_pMessage);
            m_pMessage = null;
        }
        // No server request is made for the inbox, so loading is turned off at once.
        SetLoading( false );
     }

    private void OnTabPress(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
			VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
            // A press on the tab that is already current only plays the click sound.
            if ((int)ptr.targetObj.Data == 0 && this.m_eCurrenTab != TAB.Attacker)
            {
                this.SetTab(TAB.Attacker);
            }
            else if ((int)ptr.targetObj.Data == 1 && this.m_eCurrenTab != TAB.Visitor)
            {
				this.SetTab(TAB.Visitor);
                
            }
            else if ((int)ptr.targetObj.Data == 2 && this.m_eCurrenTab != TAB.Inbox)
            {
                this.SetTab(TAB.Inbox);
			}
        }
    }

	/// <summary>
	/// Polls every second until no popup is open, waits two more seconds, repairs all buildings
	/// unless a repair is already running, then fires the colony-attacked offer event. For example,
	/// if popups are free at the third check (3 s), the repair starts at about 5 s.
	/// </summary>
	public static IEnumerator _DoubleCheckRepairBase()
    {
		float fDelay = 1f;
        while( true )
        {
            yield return new WaitForSeconds(fDelay);
            if ( UIPopupManager.GetInstance().IsFreePopup() )
            {
                yield return new WaitForSeconds(2.0f);
                if (!SceneBuildingInfo.IsRepairing())
			    {
			  	    SceneBuildingInfo.RepairAllBuildings();
                }
                break;
            }
		}
		OfferTriggerEvents.OnColonyAttacked();
	}

    public UIScrollList GetScrollList()
    {
        return m_pScrollList;
    }

    protected void CheckTutorialReport()
    {
		// The report tutorial needs a pending repair, the attack tab selected and a
		// ReportAttackItem as the first list row.
		if (this.m_bStartRepairOnClose && this.GetSelectedTab() == TAB.Attacker && GetScrollList().Count > 0 && GetScrollList().GetItem(0) is ReportAttackItem)
		{
			if ( TutorialMisc.MayShowTutorial(  TUTORIAL_TYPE.Report  ) )
			{
				TutorialMisc.GetInstance().StartTutorial ( TUTORIAL_TYPE.Report );
			}
		}
    }

    protected void CheckTutorialShield()
    {
        // Shown only when a repair is pending and the shield is enabled with time remaining.
        if (this.m_bStartRepairOnClose)
        {
            PlayerInfo data = Player.GetInstance().GetData();
            if (data.IsShieldEnabled())
            {
                long shieldRemainingTime = Player.GetInstance().GetData().GetShieldRemainingTime();
                if (shieldRemainingTime > 0L)
                {
                    if ( TutorialMisc.MayShowTutorial(  TUTORIAL_TYPE.Shield ) )
			        {
				        TutorialMisc.GetInstance().StartTutorial ( TUTORIAL_TYPE.Shield );
			        }
                }
            }
        }
    }

    private void CheckHasUnreadMessages()
    {

        WebServiceHandler.GetInstance().SocialPendingRequestsList(new WebServiceScript.ResultHandler(this.OnSocialPendingRequestLoadComplete));
    }

    private void OnSocialPendingRequestLoadComplete(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // A failed reply or missing list leaves the mark unchanged; the loop stops at the first
        // inbox_message entry.
        if (passed == 0)
            return;

        ArrayList vRequests = resultJson.ToArray("result");
        if (vRequests == null)
            return;
                    
        foreach (Hashtable pRequest in vRequests)
        {
            if (pRequest["type"].ToString() == "inbox_message")
            {
                m_imgInboxExclamation.gameObject.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// AfterWake uses the stored tab on the next wake unless a repair is pending.
    /// </summary>
    public void OpenFirst(TAB tab)
    {
        m_eFirstTabToOpen = tab;
    }

    public void SetMessageTo(MessageReceiver pMessage)
    {
        m_pMessage = pMessage;
    }

    public void OnAnalyticsEventClick ( string sButtonType )
	{
		EventsHelper.OnUITapped ( "Report",sButtonType);
	}



    protected void CheckReportAchivements(BattleLog pLog)
	{
		// Logs already read return at once, so the open-status update below is sent only for logs
		// marked read in this call. An unread log of a won attack stays unread and is not sent.
		if (pLog.IsRead())
			return;

		if (!pLog.IsAttackerWon())
		{
			ArmyData pArmy = new ArmyData();
			pArmy.FromJson(pLog.GetArmy());
			// The army's total unit count is added to the defender-destroyed achievement.
			int defenceSuccessfulyCount = pArmy.GetTotalArmyCount();
			AchieveController.GetInstance().UpdateAchievement(AchievementDefs.EVENT_TYPE.DEFENDER_DESTROYED, defenceSuccessfulyCount);

			pLog.SetAlreadyRead(true);
		}

		if (pLog.IsRead())
			WebServiceHandler.GetInstance().UpdateAttackLogOpenStatus(pLog.GetId(), 1);

    }

    /// <summary>
    /// Does nothing until a message has been announced; otherwise the inbox is reset to that
    /// message and compose opens in normal mode addressed to its sender.
    /// </summary>
    public void ReplyLatestOpenMessage()
    {
        if (m_pLatestMessageData != null)
        {
            m_pInboxTab.ClearList();
            m_pInboxTab.SetCurrentMessageDatas(m_pLatestMessageData);
            m_pInboxTab.AddMessageReceiver(new MessageReceiver(m_pLatestMessageData.SenderID, m_pLatestMessageData.SenderName));
            m_pInboxTab.ShowCompose(InboxCompose.ComposeMode.NORMAL);
        }
    }

    protected void OnOpenInboxMessage(RenrenorTriggerEvent pEvent)
    {
        // Only the first event parameter, read as InboxMessageData, is kept.
        InboxMessageData pPayload = pEvent.GetParam<InboxMessageData>(0);
        m_pLatestMessageData = pPayload;
    }
}

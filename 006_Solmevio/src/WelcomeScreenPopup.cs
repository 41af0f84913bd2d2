/*
 * Drives a welcome popup that shows a paged news banner with a details view, a clan or friend
 * ranking list, an attack report counter, a paged "what's hot" panel, a daily reward box with a
 * countdown, army training status and the hero portrait. On wake it loads news from game data and,
 * when no payload is cached, asks the web service for one. ApplyData then fills the ranking,
 * report, what's hot and daily sections and raises badges on the management menu. Update ticks
 * news auto-paging and a throttled army refresh, and coroutines run the daily countdown and the
 * box shake. Closing drops the cached payload, so the next wake requests it again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class WelcomeScreenPopup : DorvenexPopupBase
{
    /// <summary>
    /// Bit flags for the badges this popup raises on the management menu. Each value has its own
    /// bit, so they can be OR-ed together: a payload with attack reports and an uncollected daily
    /// bonus gives DailyBonus | AttackReport = 1 | 2 = 3.
    /// </summary>
    public enum BADGES
    {
        None        = 0,
        DailyBonus  = 1 << 0,
        AttackReport= 1 << 1,
        HeroSkill   = 1 << 2,
        WhatsHot    = 1 << 3,
    }

    [SerializeField]
    [Header("Top News")]
    protected WelcomeScreenNewData m_pNewsData;
    [SerializeField]
    protected UIButton m_pPageSample;
    [SerializeField]
    protected UIContainer m_pPageAligner;
    [SerializeField]
    protected UISimpleSprite m_pInputBanner;

    [SerializeField]
    [Header("News Details")]
    protected GameObject m_pDetailsContent;
    [SerializeField]
    protected VelsaniaSpriteText m_labelDetailsDescription;
    [SerializeField]
    protected SpriteTextBase m_labelDetailsPages;
    [SerializeField]
    protected SpriteRoot m_imgDetailsBackground;
    [SerializeField]
    protected UISimpleSprite m_pInputDetails;

    [SerializeField]
    [Header("Ranking Stuff")]
    protected GameObject m_pRankingContent;
    [SerializeField]
    protected SpriteText m_labelRankingTitle;
    [SerializeField]
    protected UIButton m_buttonRankingFriends;
    [SerializeField]
    protected UIButton m_buttonRankingClan;
    [SerializeField]
    protected UIButton m_buttonRankingJoinClan;
    [SerializeField]
    protected SimpleSprite m_imgRankingIconLeague;
    [SerializeField]
    protected GameObject m_imgRankingIconFriend;
    [SerializeField]
    protected UIScrollList m_scrollRanking;
    [SerializeField]
    protected WelcomeScreenRankingItemView m_pRankingItemSample;
    [SerializeField]
    protected SpriteText m_labelClanLocked;
    /// <summary>
    /// Loading animation borrowed from the shared "LoadingImagePool" while the friend ranking is
    /// requested. It is non-null only while shown, which stops a second spawn.
    /// </summary>
    protected PackedSprite m_pRankingLoadingSprite;

    [SerializeField]
    [Header("Report")]
    protected UISimpleSprite m_pReportCounter;

    [SerializeField]
    [Header("Find Match")]
    protected UIButton m_pFindMatchButton;

    [SerializeField]
    [Header("Whats Hot")]
    protected UIContainer m_pAlignerWhatsHotTitle;
    [SerializeField]
    protected UISimpleSprite m_pWhatsHotCounter;
    [SerializeField]
    protected UIButton m_buttonWhatsHotNext;
    [SerializeField]
    protected UIButton m_buttonWhatsHotPrevious;
    [SerializeField]
    protected SpriteTextBase m_labelWhatsHotDescription;
    [SerializeField]
    protected SpriteText m_labelWhatsHotPages;
    
    [SerializeField]
    [Header("Daily Rewards")]
    protected UIButton m_buttonDailyBox;
    [SerializeField]
    protected SpriteText m_labelDailyBonus;
    [SerializeField]
    protected GameObject m_pDailyBackgroundOff;

    [SerializeField]
    [Header("Train Unit")]
    protected WelcomeScreenArmyScrollList m_scrollArmy;
    [SerializeField]
    protected UIButton m_buttonArmyCreate;

    [SerializeField]
    [Header("Hero Icon")]
    protected SimpleSprite m_imgHeroIcon;
    [SerializeField]
    protected UISimpleSprite m_pHeroSkillCounter;

    /// <summary>
    /// Pool that rows of the ranking list are spawned from and despawned back into. It is created
    /// in Awake and destroyed in Clear.
    /// </summary>
    protected SpawnPool m_poolRankingItem;

    /// <summary>
    /// Cached "whats new" payload. Null means it has not been loaded for this opening. OnWake
    /// requests it when null, OnClose clears it, and IsDailyAvailable returns false while it is
    /// null.
    /// </summary>
    protected JsonObjectHelper m_pData;

    /// <summary>
    /// Swipe and tap interpreters for the news banner and the details text. Each is reset after a
    /// page change.
    /// </summary>
    protected UIDragInputPage m_pNewsPageInput;
    protected UIDragInputPage m_pDetailsPageInput;

    /// <summary>
    /// Old and new ranking arrays for the clan view. Built in ApplyData when the player has a clan,
    /// and null otherwise.
    /// </summary>
    protected WelcomeScreenLeagueData m_pLeagueDataClan;
    /// <summary>
    /// Friend ranking has three states. Null means not requested. An instance with null m_vNew
    /// means a request is pending. An instance with m_vNew set means the result has arrived.
    /// </summary>
    protected WelcomeScreenLeagueData m_pLeagueDataFriends;
    protected WelcomeScreenHotData    m_pHotData;

    /// <summary>
    /// Throttles army refreshes. Update calls UpdateArmyInfo only on frames where MayEndFrame
    /// returns true.
    /// </summary>
    protected VelsaniaTimingChecker m_pTimerArmy;

    /// <summary>
    /// Seconds left before the banner advances on its own. SetNewsPage adds the shown entry's time
    /// to it, and UpdateAutoPage counts it down.
    /// </summary>
    protected float m_fRemainingAutoPage;

    /// <summary>
    /// Set through SetAsFirstTime. While true, ApplyData and the friend ranking callback save the
    /// current rankings and clan league as the baseline for later comparison. OnSleep clears it
    /// after recording the session count.
    /// </summary>
    protected bool m_bIsFirstTime;

    /// <summary>
    /// Guards against sending a second daily reward request before the first one answers. It is
    /// cleared in OnCompleteRequestDailyReward whatever the result.
    /// </summary>
    protected bool m_bDailyRequesting;

    protected override void Awake()
    {
        base.Awake();
        
        if (m_pRankingItemSample != null)
        {
            m_pRankingItemSample.gameObject.SetActive(false);

            // Ranking rows are pooled from the hidden sample, and the sample is deactivated first
            // so it never shows in the list itself.
            m_poolRankingItem = SpawnPool.Create<ManagedSpawnPool>(m_pRankingItemSample.gameObject, m_pRankingItemSample.gameObject.name + "Pool", true, 4, 0);
        }

        m_pTimerArmy = new VelsaniaTimingChecker(10);
		m_pTimerArmy.SetDelayRate(0.4f);

        /*****News*****/
        if (m_pPageSample != null)
        {
            m_pPageSample.gameObject.SetActive(false);
        }
        m_pNewsData.SetVisible(false);
        m_pNewsPageInput = new UIDragInputPage(20f, 0.3f);
        if (m_pInputBanner != null)
        {
            m_pInputBanner.SetInputDelegate(OnInputBanner);
        }

        /*****Details*****/
        m_pDetailsPageInput = new UIDragInputPage(20f, 0.3f);
        if (m_pInputDetails != null)
        {
            m_pInputDetails.SetInputDelegate(OnInputDetail);
        }

        /*****Ranking*****/
        if (ClanInfoController.Instance.HasClan())
        {
            SetRankingLeague(ClanInfoController.Instance.LeagueLevel);
        }
        else
        {
            SetRankingLeague(0);
        }


        if (m_pFindMatchButton != null)
        {
            Lokaki.LANGUAGES enumLanguage = Lokaki.GetUsingLanguage();
            // For every language except TR, the first layer of the find-match button is destroyed
            // and its label is re-centred. The label's max width becomes 80% of the button width,
            // so a 200-wide button gives a 160-wide label.
            if (enumLanguage != Lokaki.LANGUAGES.TR && m_pFindMatchButton.layers.Length > 0)
            {
                SpriteRoot spRoundIcon = m_pFindMatchButton.layers[0];
                if (spRoundIcon != null)
                {
                    Destroy(spRoundIcon.gameObject);
                    // The layers array is replaced with an empty one so the button no longer
                    // refers to the destroyed sprite.
                    m_pFindMatchButton.layers = new SpriteRoot[0];
                }

                if (m_pFindMatchButton.spriteText != null)
                {
                    Vector3 vLocalPosition = m_pFindMatchButton.spriteText.GetTransform().localPosition;
                    vLocalPosition.x = 0f;
                    m_pFindMatchButton.spriteText.GetTransform().localPosition = vLocalPosition;

                    float fWidth = m_pFindMatchButton.GetWidth() * 0.8f;
                    m_pFindMatchButton.spriteText.maxWidth = fWidth;
                }
            }
        }
    }
    protected override void Start()
    {
        base.Start();
        
        // With no payload yet, the report and what's hot widgets are blanked and hidden. ApplyData
        // shows them once data arrives.
        if (m_pData == null)
        {
            /*****What's hot*****/
            if (m_pWhatsHotCounter != null)
            {
                m_pWhatsHotCounter.gameObject.SetActive(false);
            }

            /*****Report*****/
            if (m_pReportCounter != null)
            {
                m_pReportCounter.gameObject.SetActive(false);
            }

            if (m_labelWhatsHotDescription != null)
            {
                m_labelWhatsHotDescription.Text = string.Empty;
            }

            if (m_labelWhatsHotPages != null)
            {
                m_labelWhatsHotPages.Text = string.Empty;
            }

            if (m_buttonWhatsHotNext != null)
            {
                m_buttonWhatsHotNext.gameObject.SetActive(false);
            }

            if (m_buttonWhatsHotPrevious != null)
            {
                m_buttonWhatsHotPrevious.gameObject.SetActive(false);
            }
        }        
    }
    protected override void Update()
    {
        base.Update();

        if (m_pTimerArmy != null && m_pTimerArmy.MayEndFrame())
        {
            UpdateArmyInfo();
        }

        // Auto paging runs every frame. UpdateAutoPage itself returns early while news is
        // downloading or details are open.
        UpdateAutoPage();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Releases the ranking pool and cached data when the popup object is destroyed.
        Clear();
    }

    protected override void OnWake()
    {
        base.OnWake();
        // The payload is fetched only when none is cached. News is reloaded on every wake, which
        // resets the banner to page 0 and closes details.
        if (m_pData == null)
        {
            RequestData();
        }
        LoadNews();

        UpdateHeroIcon();
        // Army rows are cleared here and refilled in AfterWake through UpdateArmyInfo, so stale
        // unit info from the last opening is not shown during the wake.
        ClearArmyInfo();
        UpdateArmyInfoButton();

        if (m_pRankingContent != null)
        {
            // Resets the ranking panel scale, because a flip animation in AnimateRankingListChange
            // may have been stopped while squashed to 0.001 wide.
            m_pRankingContent.transform.localScale = Vector3.one;
        }
    }
    protected override void AfterWake()
    {
        base.AfterWake();

        UpdateArmyInfo();
    }
    protected override void OnClose()
    {
        base.OnClose();

        // Dropping the payload forces the next OnWake to request fresh data, and it makes
        // IsDailyAvailable false until then.
        m_pData = null;
    }
    protected override void OnSleep()
    {
        base.OnSleep();

        // On the first showing, records the current session count through DorvenexGameSaver, then
        // clears the flag so later sleeps skip this.
        if (IsFirstTime())
        {
            DorvenexGameSaver.SetWelcomeScreenSession(DorvenexGameSaver.GetSessionCount());
            m_bIsFirstTime = false;
        }
    }

    protected override void DoShowAnimation()
    {
        DoShowAnimationTranslate();
    }
    protected override void DoHideAnimation()
    {
        DoHideAnimationTranslate();
    }

    public void Clear()
    {
        ClearRankingList();
        if (m_poolRankingItem != null)
        {
            m_poolRankingItem.Clear(false);
            Destroy(m_poolRankingItem.gameObject);
        }

        m_pData = null;
        m_pLeagueDataClan   = null;
        m_pLeagueDataFriends= null;
        m_pHotData          = null;
        if (m_imgHeroIcon != null)
        {
            m_imgHeroIcon.UnloadAssetTexture();
        }
    }

    protected void OnClickTopNew()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
    }
    protected void OnClickDetailBack()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Negative");
        SetDetailsVisible(false, true);
    }

    protected void OnClickDailyReward()
    {
        // Ignores clicks while the box is blocked or no payload is loaded, and also while a
        // previous reward request is still pending.
        if (IsDailyAvailable())
        {
            if (m_bDailyRequesting == false)
            {
                m_bDailyRequesting = true;

                VelsaniaAudioList.GetInstance().Play("Click_Positive");
                FlurryEventClick("DailyReward");

                RequestDailyReward();
            }
        }
    }
    protected void OnClickHot()
    {
        // What's hot data exists only after ApplyData has run with a "whatshot" key. Before that
        // the click does nothing.
        if (m_pHotData == null)
        {
            return;
        }

        WelcomeScreenHotInfo pCurrent = m_pHotData.GetInfo(m_pHotData.GetCurrentIndex());
        if (pCurrent != null)
        {
            VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
            CloseAndDoSomething(pCurrent.ExecuteAction);

            // When the hot list is empty after acting, the WhatsHot badge is taken off the
            // management menu.
            if (m_pHotData.GetCount() == 0)
            {
                ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
                if (pManagementMenu != null)
                {
                    pManagementMenu.RemoveWelcomeScreenBadge(BADGES.WhatsHot);
                }
            }
        }
    }
    protected void OnClickHotNext()
    {
        if (m_pHotData != null)
        {
            VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
            FlurryEventClick("HotNext");
            // NextIndex and PreviousIndex return the index to show, and SetWhatsHotPage redraws
            // the text, counters and arrow buttons for it.
            SetWhatsHotPage(m_pHotData.NextIndex());
        }
    }
    protected void OnClickHotPrevious()
    {
        if (m_pHotData != null)
        {
            VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
            FlurryEventClick("HotPrevious");
            SetWhatsHotPage(m_pHotData.PreviousIndex());
        }
    }
    protected void OnClickShop()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        FlurryEventClick("Shop");
        CloseAndDoSomething(delegate()
        {
            ShoppingPopup pPopup = UIPopupManager.OpenPopup<ShoppingPopup>();
            if (pPopup != null)
            {
                pPopup.SetSection(SHOPPING_SECTION.None);
            }
        });
    }
    protected void OnClickRankingFriends()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        FlurryEventClick("RankingFriend");
        // Switches to the friend view through a squash animation. LoadRankingListFriend requests
        // data the first time.
        LoadRankingListFriend(true);
    }
    protected void OnClickRankingClan()
    {
        // Switching back to the clan view is ignored while a friend request is pending, so the two
        // views cannot be swapped while a request is pending.
        if (m_pLeagueDataFriends == null || m_pLeagueDataFriends.m_vNew != null)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            FlurryEventClick("RankingClan");
            LoadRankingListClan(true);
        }
    }
    protected void OnClickJoinClan()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        FlurryEventClick("JoinClan");
        CloseAndDoSomething(delegate()
        {
            UIPopupManager.OpenPopup<ClanJoinListPopup>();
        });
    }
    protected void OnClickRanking()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        CloseAndDoSomething(delegate ()
        {
            // Picks the leaderboard tab from whichever ranking icon is active. The league icon
            // opens Clans and the friend icon opens Friends. With neither active, nothing opens.
            LeaderboardPopup pPopup = UIPopupManager.GetPopup<LeaderboardPopup>(false);
            if (pPopup != null)
            {
                if (m_imgRankingIconLeague != null && m_imgRankingIconLeague.gameObject.activeSelf)
                {
                    FlurryEventClick("OpenRankingClan");
                    pPopup.Open(LeaderboardPopup.LeaderboardView.Clans);
                }
                else if (m_imgRankingIconFriend != null && m_imgRankingIconFriend.gameObject.activeSelf)
                {
                    FlurryEventClick("OpenRankingFriend");
                    pPopup.Open(LeaderboardPopup.LeaderboardView.Friends);
                }
            }
        });
    }
    protected void OnClickArmy()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        CloseAndDoSomething(delegate()
        {
            if (ManagementInputReceiver.GetInstance() != null)
            {
                // Training opens only when an active NanoBotsFactory exists. It is selected as the
                // current building before TrainArmyPopup opens.
                BaseBuilding pBuilding = GetFirstAvailableFactory();
                if (pBuilding != null)
                {
                    FlurryEventClick("CreateArmy");
                    ManagementInputReceiver.GetInstance().SetSelectedBuilding(new BaseBuilding[] { pBuilding });
                    UIPopupManager.OpenPopup<TrainArmyPopup>();
                }
            }
        });
    }
    protected void OnClickHero()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        FlurryEventClick("Hero");
        CloseAndDoSomething(delegate()
        {
            UIPopupManager.OpenPopup<HeroesHallPopup>();
        });        
    }
    protected void OnClickReport()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        FlurryEventClick("Report");

        SocialReportPopup pSocialReportPopup = UIPopupManager.GetPopup<SocialReportPopup>(false);

        // A queued report popup is taken out of the queue before this handler opens it directly on
        // the Attacker tab.
        if (pSocialReportPopup != null && pSocialReportPopup.IsQueued())
        {
            pSocialReportPopup.Unqueue();
        }

        CloseAndDoSomething(delegate()
        {
            pSocialReportPopup.Open();
            pSocialReportPopup.OpenFirst(SocialReportPopup.TAB.Attacker);
        });
    }
    protected void OnClickFindMatch()
    {
        FlurryEventClick("FindMatch");
        DorvenexUtility.DoFindMatch();
    }

    protected void OnInputBanner(ref POINTER_INFO ptr)
    {
        // Swipes move the banner by one page. Dragging right goes back and dragging left goes
        // forward. SetNewsPage rejects indices out of range, so no sound plays at either end. A
        // tap runs the banner's action.
        UIDragInputPage.RESULT enumResult = m_pNewsPageInput.OnInput(ref ptr);
        switch (enumResult)
        {
            case UIDragInputPage.RESULT.DRAG_RIGHT:
                if (SetNewsPage(m_pNewsData.GetCurrentIndex() - 1, true))
                {
                    VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
                }
                break;
            case UIDragInputPage.RESULT.DRAG_LEFT:
                if (SetNewsPage(m_pNewsData.GetCurrentIndex() + 1, true))
                {
                    VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
                }
                break;
            case UIDragInputPage.RESULT.TAP:
                ExecuteBannerAction(true);
                break;
        }
    }
    protected void OnInputDetail(ref POINTER_INFO ptr)
    {
        // Horizontal and vertical drags both page the details text. The sound plays only when
        // SetDetailsPage reports that the page really changed.
        bool bIsDone = false;

        UIDragInputPage.RESULT enumResult = m_pDetailsPageInput.OnInput(ref ptr);
        switch (enumResult)
        {
            case UIDragInputPage.RESULT.DRAG_RIGHT:
            case UIDragInputPage.RESULT.DRAG_UP:
                bIsDone = SetDetailsPage(GetDetailsPage() - 1, true);
                break;
            case UIDragInputPage.RESULT.DRAG_LEFT:
            case UIDragInputPage.RESULT.DRAG_DOWN:
                bIsDone = SetDetailsPage(GetDetailsPage() + 1, true);
                break;
        }

        if (bIsDone)
        {
            VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
        }
    }
    protected void OnInputPage(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");

            // Each page-indicator button carries its news index in Data, set in CreatePageNews.
            // Pressing one jumps the banner straight to that entry.
            int iIndex = (int)((IEZDragDrop)ptr.targetObj).Data;
            SetNewsPage(iIndex, true);
        }
    }

    /*****Main Popup*****/
    public void SetAsFirstTime()
    {
        m_bIsFirstTime = true;
    }
    public bool IsFirstTime()
    {
        return m_bIsFirstTime;
    }

    protected void RequestData()
    {
        if (m_pData == null)
        {
            // The result is applied only if the call passed and the popup is still open. A late
            // reply after closing is dropped, and the next wake requests again.
            WebServiceHandler.GetInstance().RequestWhatsNew(delegate(int passed, string act, string result, JsonObjectHelper resultJson)
            {                
                if (passed == 1)
                {
                    if (IsOpen())
                    {
                        // Only the "result" table of the response becomes the cached payload.
                        JsonObjectHelper pData = new JsonObjectHelper(resultJson.GetHastable("result"));
                        SetData(pData);
                    }
                }
            });
        }
    }
    public void SetData(JsonObjectHelper pData)
    {
        // The payload is cached even when null. Only a non-null payload is applied to the widgets.
        m_pData = pData;

        if (pData != null)
        {
            ApplyData(pData);
        }
    }
    protected void ApplyData(JsonObjectHelper pData)
    {
        // Collects the badges earned from this payload, then hands them to the management menu in
        // one call at the end.
        BADGES enumBadge = BADGES.None;

        /*****Ranking*****/
        if (ClanInfoController.Instance.HasClan())
        {
            int iCurrentLevel   = ClanInfoController.Instance.LeagueLevel;
            // The saved clan league tells whether the saved clan ranking is still comparable. If
            // the league changed, the old ranking is dropped, so every row shows no movement.
            int iLastLevel      = DorvenexGameSaver.GetWelcomeScreenClanLeague();

            m_pLeagueDataClan = new WelcomeScreenLeagueData();

            m_pLeagueDataClan.m_vNew = JsonObjectHelper.ParseJsonArray<WelcomeScreenLeagueInfo>(new JsonObjectHelper(pData.ToArray("league_data")));

            if (iLastLevel != iCurrentLevel)
            {
                m_pLeagueDataClan.m_vOld = null;
            }
            else
            {
                // Slot 0 of the saved rankings holds the clan list, and slot 1 holds the friend
                // list.
                string strClanData = DorvenexGameSaver.GetWelcomeScreenRanking(0);
                m_pLeagueDataClan.m_vOld = JsonObjectHelper.ParseJsonArray<WelcomeScreenLeagueInfo>(strClanData);
            }

            // On the first showing, the current league and the new ranking become the saved
            // baseline that later openings compare against.
            if (IsFirstTime())
            {
                DorvenexGameSaver.SetWelcomeScreenClanLeague(iCurrentLevel);
                string strClanData = JsonObjectHelper.EncodeJsonArray(m_pLeagueDataClan.m_vNew);
                DorvenexGameSaver.SetWelcomeScreenRanking(0, strClanData);
            }
            
            SetRankingLeague(iCurrentLevel);

            LoadRanking(m_pLeagueDataClan);
        }
        else
        {
            SetRankingLeague(0);
            ClearRankingList();

            m_pLeagueDataClan = null;
        }

        /*****Report*****/
        int iReport = 0;
        // A missing key counts as 0 reports. If the key is present but unreadable, GetInt yields
        // -1, which SetReportCount treats as no reports.
        if (pData.ContainsKey("attacks_received"))
        {
            iReport = pData.GetInt("attacks_received", -1);
        }
        SetReportCount(iReport);
        if (iReport > 0)
        {
            enumBadge |= BADGES.AttackReport;
        }

        /*****What's hot*****/
        if (pData.ContainsKey("whatshot"))
        {
            WelcomeScreenHotInfo[] vHot = JsonObjectHelper.ParseJsonArray<WelcomeScreenHotInfo>(new JsonObjectHelper(pData.ToArray("whatshot")));
            SetWhatsHot(vHot);
        }

        /*****Daily Reward*****/
        if (pData.ContainsKey("daily_bonus"))
        {
            string sLastDailyBonus = pData.GetString("daily_bonus");

            int iThisDay;
            bool bCanCollect;
            int iAccountPoints;
            // GetLoginRewardData decodes the last-bonus string. Its bCanCollect flag is passed to
            // SetDailyCollected as the collected state. True greys the box and starts the
            // countdown, and false leaves the box active and raises the DailyBonus badge.
            PlayerInfo.GetLoginRewardData(sLastDailyBonus, out iThisDay, out bCanCollect, out iAccountPoints);
            
            SetDailyCollected(bCanCollect);
            if (bCanCollect)
            {
                float fRemainingTime;
                if (pData.ContainsKey("next_daily_bonus"))
                {
                    // The server's seconds until the next bonus are used when present. Otherwise
                    // the countdown is one full day, 86400 seconds.
                    fRemainingTime = pData.GetFloat("next_daily_bonus", -1f);
                }
                else
                {
                    fRemainingTime = (float)TimeSpan.FromDays(1).TotalSeconds;
                }
                Scheduler.Execute(_DailyTimer(fRemainingTime));
            }
            else
            {
                enumBadge |= BADGES.DailyBonus;
            }

            // Stores the raw bonus string on the player data so other code sees the same state
            // this popup used.
            Player.GetInstance().GetData().SetDailyBonusData(sLastDailyBonus);
        }
        

        ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
        if (pManagementMenu != null)
        {
            pManagementMenu.AddWelcomeScreenBadge(enumBadge);
        }
    }

    protected void LoadNews(bool forceLoad = false)
    {
        // Once news is initialized, later wakes only rewind to page 0 and close details. forceLoad
        // rebuilds the list, for example after a session opens.
        if (m_pNewsData.IsInitialized() && forceLoad == false)
        {
            SetNewsPage(0);
            SetDetailsVisible(false);
            return;
        }
        
        
        WelcomeScreenNewInfo[] vNews = GameDataReader.GetWelcomeScreenNews(Lokaki.GetUsingLanguage());

        // Keeps an entry only if its country list is empty or contains the player's country, and
        // its store list is empty or contains the current store. An entry listing two countries is
        // hidden from a player in any third country.
        vNews = System.Array.FindAll(vNews, delegate(WelcomeScreenNewInfo data)
        {
            bool bNation = true;
            bool bStore = true;
            if (data.GetCountries() != null && data.GetCountries().Any())
            {
                bNation = data.GetCountries().Contains(Player.GetInstance().GetData().GetCountry());
            }

            if (data.GetStores() != null && data.GetStores().Any())
            {
                bStore = data.GetStores().Contains(RenrenorConfigReader.GetStore());
            }

            return (bNation && bStore);
        });

        // Entries whose action is OpenFacebookLogin or OpenFacebookInvite are always removed from
        // the banner.
        vNews = System.Array.FindAll(vNews, delegate(WelcomeScreenNewInfo data)
        {
            return (data.GetActionType() != WelcomeScreenNewInfo.ACTION.OpenFacebookLogin && data.GetActionType() != WelcomeScreenNewInfo.ACTION.OpenFacebookInvite);
        });

        m_pNewsData.SetData(vNews);
        // One indicator button is built per remaining entry, so the dots match the filtered count.
        CreatePageNews(m_pNewsData.GetCount());

        SetNewsPage(0);
        SetDetailsVisible(false);
    }
    void SessionOpenedEvent()
    {
        // Rebuilds the news list only when the session reports as valid.
        if (RenrenorFacebook.IsSessionValid())
        {
            LoadNews(true);
        }
    }
    public void ClearPages()
    {
        // Building zero pages empties the aligner and adds nothing.
        CreatePageNews(0);
    }
    protected void CreatePageNews(int iAmount)
    {
        if (m_pPageAligner == null)
        {
            return;
        }

        // The aligner is cleared before the sample check, so old indicators are removed even when
        // no new ones can be built.
        m_pPageAligner.Clear();

        if (m_pPageSample == null)
        {
            return;
        }

        if (iAmount > 0)
        {
            for (int i = 0; i < iAmount; ++i)
            {
                GameObject pPage        = (GameObject)Instantiate(m_pPageSample.gameObject);
                UIButton   pPageInput   = pPage.GetComponent<UIButton>();

                pPageInput.AddInputDelegate(OnInputPage);
                // The button's index is stored in Data and read back in OnInputPage.
                pPageInput.Data = i;

                m_pPageAligner.AddItem(pPageInput);
                pPageInput.GetTransform().localPosition = Vector3.zero;
                pPageInput.GetTransform().localScale    = Vector3.one;

                pPage.SetActive(true);
            }
            
            // Positions are laid out once after all items are added, not after each one.
            m_pPageAligner.UpdatePosition();
        }
    }
    public bool SetNewsPage(int iIndex, bool bAnimate = false)
    {
        if (m_pNewsData == null)
        {
            return false;
        }

        // Out-of-range indices return false without touching anything. Swipe handlers rely on this
        // to stop at the first and last pages.
        if (iIndex < 0 || iIndex >= m_pNewsData.GetCount())
        {
            return false;
        }

        bool bIsDone = m_pNewsData.SetPage(iIndex, bAnimate);
        if (bIsDone)
        {
            // Disables the current page's indicator and enables all the others, so only a
            // different page can be pressed.
            for (int i = 0; i < m_pPageAligner.GetCount(); ++i)
            {
                UIButton pPage = m_pPageAligner.GetItem<UIButton>(i);
                if (pPage != null)
                {
                    if (i == iIndex)
                    {
                        pPage.SetControlEnabled(false);
                    }
                    else
                    {
                        pPage.SetControlEnabled(true);
                    }
                }
            }

            // A negative leftover from auto paging is clamped to 0 before the entry's display time
            // is added. At -0.1 with a 5-second entry, the next advance comes in 5 seconds and not
            // 4.9.
            m_fRemainingAutoPage = Mathf.Max(m_fRemainingAutoPage, 0f);
            m_fRemainingAutoPage += m_pNewsData.GetInfo(iIndex).GetTime();

            m_pNewsPageInput.Reset();
        }

        return bIsDone;
    }

    protected void ExecuteBannerAction(bool bIsFromUI = false)
    {
        if (m_pNewsData == null)
        {
            return;
        }

        WelcomeScreenNewInfo pData = m_pNewsData.GetInfo(m_pNewsData.GetCurrentIndex());
        if (pData != null)
        {
            // DoNothing entries return before the click sound and analytics, so a tap on them has
            // no effect at all.
            if (pData.GetActionType() == WelcomeScreenNewInfo.ACTION.DoNothing)
            {
                return;
            }

            if (bIsFromUI)
            {
                VelsaniaAudioList.GetInstance().Play("Click_Positive");
                FlurryEventClick("Banner" + pData.GetID());
            }
            

            // Popup and shop actions go through CloseAndDoSomething. OpenDetails opens the details
            // view in place. Heroes hall and factory actions run at once and then close this
            // popup. Any other action runs without closing it.
            if (pData.GetActionType() == WelcomeScreenNewInfo.ACTION.OpenPopup
            ||  pData.GetActionType() == WelcomeScreenNewInfo.ACTION.OpenShop)
            {
                CloseAndDoSomething(pData.ExecuteAction);
            }
            else if (pData.GetActionType() == WelcomeScreenNewInfo.ACTION.OpenDetails)
            {
                SetDetailsVisible(true, true);
            }
            else if (pData.GetActionType() == WelcomeScreenNewInfo.ACTION.OpenHeroesHall
                 ||  pData.GetActionType() == WelcomeScreenNewInfo.ACTION.OpenFactory)
            {
                pData.ExecuteAction();
                Close();
            }
            else
            {
                pData.ExecuteAction();
            }
        }
    }

    public void SetDetailsVisible(bool bVisible, bool bAnimate = false)
    {
        if (m_pNewsData == null)
        {
            return;
        }

        if (m_pDetailsContent == null)
        {
            return;
        }

        float fAlphaFrom = 0f;
        float fAlphaTo = 0f;
        
        // Showing activates the content first so its children can be faded. It then fills the full
        // description, goes to text page 0 and hides the page dots.
        if (bVisible)
        {
            m_pDetailsContent.SetActive(true);

            if (m_imgDetailsBackground != null)
            {
                float fTruncate = 0.58f;
                m_imgDetailsBackground.TruncateTop(fTruncate);
            }


            if (m_labelDetailsDescription != null)
            {
                WelcomeScreenNewInfo pInfo = m_pNewsData.GetInfo(m_pNewsData.GetCurrentIndex());
                m_labelDetailsDescription.Text = DorvenexUtility.ConvertHexColorTagsToRichTextTags(pInfo.GetDescriptionFull());
            }

            SetDetailsPage(0);

            SetNewsPagesVisible(false);

            fAlphaFrom = 0;
            fAlphaTo = 1;
        }
        else
        {
            fAlphaFrom = 1f;
            fAlphaTo = 0f;
        }


        // An animated change fades every IColorable under the content over 0.2 seconds. A fade-out
        // does not deactivate anything directly. OnEndAnimDetailsContent finishes the hide when
        // the fade ends.
        if (bAnimate)
        {
            Component[] pChildren = m_pDetailsContent.GetComponentsInChildren(typeof(IColorable), true);

            IColorable[] pColorables = new IColorable[pChildren.Length];

            for (int i = 0; i < pChildren.Length; ++i)
            {
                pColorables[i] = (IColorable)pChildren[i];
            }
            
            VelsaniaFade.DoAlpha(pColorables, EZAnimation.ANIM_MODE.FromTo, fAlphaFrom, fAlphaTo, EZAnimation.linear, 0.2f, del: OnEndAnimDetailsContent);
        }
        else if (bVisible)
        {
            Component[] pChildren = m_pDetailsContent.GetComponentsInChildren(typeof(IColorable), true);

            for (int i = 0; i < pChildren.Length; ++i)
            {
                ((IColorable)pChildren[i]).SetColorAlpha(1f);
            }
        }
        else
        {
            // Hiding without animation deactivates at once and brings the page dots back.
            m_pDetailsContent.SetActive(false);

            SetNewsPagesVisible(true);
        }
    }
    protected void OnEndAnimDetailsContent(EZAnimation anim)
    {
        // Runs after both fade directions. Only a fade-out leaves the background alpha below 0.2,
        // so only then does it finish the hide by calling SetDetailsVisible(false).
        if (IsDetailsVisible())
        {
            if (m_pDetailsContent != null && m_imgDetailsBackground != null)
            {
                if (m_imgDetailsBackground.Color.a < 0.2f)
                {
                    SetDetailsVisible(false);
                }
            }
        }
    }

    protected void SetNewsPagesVisible(bool bVisible)
    {
        if (m_pPageAligner == null)
        {
            return;
        }
        m_pPageAligner.gameObject.SetActive(bVisible);
    }

    public bool IsDetailsVisible()
    {
        if (m_pDetailsContent != null)
        {
            return m_pDetailsContent.activeSelf;
        }
        return false;
    }
    public int GetDetailsPage()
    {
        if (m_labelDetailsDescription != null)
        {
            return m_labelDetailsDescription.GetPage();
        }
        return 0;
    }
    /// <summary>
    /// Returns true only if the displayed page actually changed. Asking for the page past the last,
    /// or before the first, leaves it the same and returns false. Nothing happens while details are
    /// hidden.
    /// </summary>
    public bool SetDetailsPage(int iPage, bool bAnimate = false)
    {
        if (m_labelDetailsDescription == null)
        {
            return false;
        }

        bool bIsDone = false;
        if (IsDetailsVisible())
        {
            int iLastPage = m_labelDetailsDescription.GetPage();

            if (bAnimate)
            {
                // The animated change takes 0.3 seconds. Either way, the page counter and the
                // swipe state are refreshed straight after.
                m_labelDetailsDescription.SetPage(iPage, 0.3f, null);
            }
            else
            {
                m_labelDetailsDescription.SetPage(iPage);
            }
            UpdateDetailsPages();

            m_pDetailsPageInput.Reset();

            if (iLastPage != m_labelDetailsDescription.GetPage())
            {
                bIsDone = true;
            }
        }
        
        return bIsDone;
    }

    protected void UpdateDetailsPages()
    {
        if (m_labelDetailsDescription == null)
        {
            return;
        }

        if (m_labelDetailsPages == null)
        {
            return;
        }

        // The counter shows only for text longer than one page. On page index 1 of 3, <CharAmount>
        // becomes 2 and <MaxAmount> becomes 3.
        int iCount = m_labelDetailsDescription.GetTotalPage();
        if (iCount > 1)
        {
            m_labelDetailsPages.gameObject.SetActive(true);

            string sText = Lokaki.GetText("Upgrade_Page");
            sText = sText.Replace("<CharAmount>", UtilityScript.ThousandFormat(m_labelDetailsDescription.GetPage() + 1));
            sText = sText.Replace("<MaxAmount>", UtilityScript.ThousandFormat(iCount));

            m_labelDetailsPages.Text = sText;
        }
        else
        {
            m_labelDetailsPages.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The value selects the view. -1 or less is the friend ranking. 0 is the no-clan view with a
    /// join button. Any positive value is a clan league level. Every widget must be assigned, or
    /// the call does nothing.
    /// </summary>
    public void SetRankingLeague(int iLeague)
    {
        if (m_buttonRankingClan == null
        || m_buttonRankingJoinClan == null
        || m_buttonRankingFriends == null
        || m_imgRankingIconLeague == null
        || m_imgRankingIconFriend == null
        || m_labelRankingTitle == null
        || m_scrollRanking == null)
        {
            return;
        }

        // The friend view offers the clan button to switch back and hides the join button.
        if (iLeague <= -1)
        {
            m_imgRankingIconFriend.gameObject.SetActive(true);
            m_imgRankingIconLeague.gameObject.SetActive(false);

            m_buttonRankingClan.gameObject.SetActive(true);
            m_buttonRankingJoinClan.gameObject.SetActive(false);
            m_buttonRankingFriends.gameObject.SetActive(false);

            m_labelRankingTitle.Text = Lokaki.GetText("Leaderboard_Friends");

            m_scrollRanking.gameObject.SetActive(true);
        }
        else
        {
            m_imgRankingIconFriend.gameObject.SetActive(false);
            m_imgRankingIconLeague.gameObject.SetActive(true);

            m_buttonRankingClan.gameObject.SetActive(false);
            m_buttonRankingFriends.gameObject.SetActive(true);

            string sIconPath;
            // Without a clan, the list is hidden and the badge uses the icon for level 999. The
            // join button is disabled and the locked label shown while the clan controller reports
            // a cooldown.
            if (iLeague == 0)
            {
                m_buttonRankingJoinClan.gameObject.SetActive(true);

                m_scrollRanking.gameObject.SetActive(false);

                sIconPath = "Textures/GUI/LeagueBadge/HD/" + LeagueData.GetLeagueIconNameByLevel(999);

                m_labelRankingTitle.Text = Lokaki.GetText("Leaderboard_No_Clan");

                if (ClanInfoController.Instance.HasCooldown())
                {
                    m_buttonRankingJoinClan.SetControlEnabled(false);
                    m_labelClanLocked.gameObject.SetActive(true);
                }
                else
                {
                    m_labelClanLocked.gameObject.SetActive(false);
                    m_buttonRankingJoinClan.SetControlEnabled(true);
                }
            }
            else
            {
                sIconPath = "Textures/GUI/LeagueBadge/HD/" + LeagueData.GetLeagueIconNameByLevel(iLeague);

                m_buttonRankingJoinClan.gameObject.SetActive(false);
                m_scrollRanking.gameObject.SetActive(true);

                // League levels count from 1 and the LEAGUE enum from 0, so level 1 maps to
                // (LEAGUE)0.
                m_labelRankingTitle.Text = Lokaki.GetText(DorvenexUtility.LeagueNameLokakiID((LEAGUE)(iLeague - 1)));
            }

            m_imgRankingIconLeague.SetTexture(Resources.Load<Texture2D>(sIconPath));
        }
    }

    /// <summary>
    /// Works out each new row's movement against the old ranking, matched by id, and stores the
    /// sign of the old rank compared with the new one. Old rank 5 and new rank 3 give a positive
    /// value, old 2 and new 4 a negative one, and no change gives 0.
    /// </summary>
    public void LoadRanking(WelcomeScreenLeagueInfo[] vOld, WelcomeScreenLeagueInfo[] vNew)
    {
        if (vNew == null)
        {
            return;
        }

        // All differences start at 0, so with no old ranking every row shows no movement.
        int[] vDifferences = new int[vNew.Length];

        if (vOld != null)
        {
            for (int inew = 0; inew < vNew.Length; ++inew)
            {
                WelcomeScreenLeagueInfo pNew = vNew[inew];
                bool bPlayerExist = false;

                for (int iOld = 0; iOld < vOld.Length; ++iOld)
                {
                    WelcomeScreenLeagueInfo pOld = vOld[iOld];
                    if (pOld.GetId() == pNew.GetId())
                    {
                        vDifferences[inew] = pOld.GetRank().CompareTo(pNew.GetRank());

                        bPlayerExist = true;
                        break;
                    }
                }

                // Player is new in ranking.
                if (!bPlayerExist)
                {
                    // A player absent from the old list is marked as moving up, the same as a
                    // positive rank change.
                    vDifferences[inew] = 1;
                }
            }        
        }

        LoadRanking(vNew, vDifferences);
    }
    protected void LoadRanking(WelcomeScreenLeagueInfo[] vItems, int[] vDifferences)
    {
        if (m_poolRankingItem == null)
        {
            return;
        }

        if (m_scrollRanking == null)
        {
            return;
        }

        // The list is emptied and its rows returned to the pool before new rows are spawned, so
        // repeated loads reuse pooled objects.
        ClearRankingList();

        SpawnPool pool = m_poolRankingItem;

        for (int i = 0; i < vItems.Length; ++i)
        {
            WelcomeScreenRankingItemView pItem = pool.Spawn<WelcomeScreenRankingItemView>();
            if (pItem != null)
            {                
                pItem.SetData(vItems[i]);
                // The differences array must be at least as long as the item array. The overload
                // taking old and new arrays builds it with exactly that length.
                pItem.SetDifference(vDifferences[i]);

                m_scrollRanking.AddItem(pItem);
            }
        }
    }
    public void LoadRanking(WelcomeScreenLeagueData pData)
    {
        // The data must not be null.
        LoadRanking(pData.m_vOld, pData.m_vNew);
    }

    public void ClearRankingList()
    {
        if (m_scrollRanking != null)
        {
            // The scroll list is cleared first, and then every pooled row is despawned.
            m_scrollRanking.ClearList(false);
        }

        if (m_poolRankingItem != null)
        {
            m_poolRankingItem.DespawnAll();
        }
    }

    public void LoadRankingListClan(bool bAnimate = false)
    {
        // With animation, the real load runs as the callback at the midpoint of the squash, so the
        // switch happens while the panel is thinnest.
        if (bAnimate)
        {
            AnimateRankingListChange(delegate()
            {
                LoadRankingListClan();
            });
        }
        else
        {
            SetRankingLoadingGifVisible(false);

            // The clan view is rebuilt from the cached clan data. A player without a clan gets the
            // join-clan view, and no list is loaded.
            if (ClanInfoController.Instance.HasClan())
            {
                SetRankingLeague(ClanInfoController.Instance.LeagueLevel);

                LoadRanking(m_pLeagueDataClan);
            }
            else
            {
                SetRankingLeague(0);
            }
        }
    }
    public void LoadRankingListFriend(bool bAnimate = false)
    {
        if (bAnimate)
        {
            AnimateRankingListChange(delegate()
            {
                LoadRankingListFriend();
            });
        }
        else
        {
            SetRankingLeague(-1);

            // The first request creates an empty data object as the pending marker and shows the
            // loading animation. While m_vNew is still null, later calls fall through both
            // branches and send nothing.
            if (m_pLeagueDataFriends == null)
            {
                m_pLeagueDataFriends = new WelcomeScreenLeagueData();

                WebServiceHandler.GetInstance().RequestFriendLeaderboardForWhatsNew(OnRequestFriendLeaderboard);

                ClearRankingList();
                SetRankingLoadingGifVisible(true);
            }
            else if (m_pLeagueDataFriends.m_vNew != null)
            {
                SetRankingLoadingGifVisible(false);

                LoadRanking(m_pLeagueDataFriends);
            }
        }
    }
    protected void OnRequestFriendLeaderboard(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Comparing a Unity object with null is also true once the object has been destroyed. A
        // reply after destruction or closing drops the pending marker, so the next visit requests
        // again.
        if (this == null || IsOpen() == false)
        {
            m_pLeagueDataFriends = null;
            if (this != null)
            {
                SetRankingLoadingGifVisible(false);
            }
            return;
        }

        if (passed != 1)
        {
            // A failed request also drops the marker, so the next click on the friend button
            // retries.
            m_pLeagueDataFriends = null;
            SetRankingLoadingGifVisible(false);
        }
        else
        {
            string strFriendData = DorvenexGameSaver.GetWelcomeScreenRanking(1);
            m_pLeagueDataFriends.m_vOld = JsonObjectHelper.ParseJsonArray<WelcomeScreenLeagueInfo>(strFriendData);
            m_pLeagueDataFriends.m_vNew = JsonObjectHelper.ParseJsonArray<WelcomeScreenLeagueInfo>(resultJson.ToArray("result"));
            // The new list becomes the saved slot 1 baseline on the first showing, or when no
            // usable baseline exists. Otherwise the saved list stays, and later openings keep
            // comparing against it.
            if ((IsFirstTime()) || (m_pLeagueDataFriends.m_vOld == null) || (m_pLeagueDataFriends.m_vOld.Length == 0))
            {
                DorvenexGameSaver.SetWelcomeScreenRanking(1, JsonObjectHelper.EncodeJsonArray(m_pLeagueDataFriends.m_vNew));
            }

            // Calls the non-animated load again. With m_vNew now set, it hides the loading
            // animation and fills the list.
            LoadRankingListFriend();
        }
    }

    protected void AnimateRankingListChange(System.Action delOnAnimEnd)
    {
        // Without a panel to animate, the change runs at once.
        if (m_pRankingContent == null)
        {
            if (delOnAnimEnd != null)
            {
                delOnAnimEnd();
            }
            return;
        }

        // Cancels any running animation on the panel so overlapping flips cannot leave it at a
        // partial scale.
        EZAnimator.instance.Cancel(m_pRankingContent);

        Vector3 vScaleStart = Vector3.one;
        Vector3 vScaleEnd = new Vector3(0.001f, 1f, 1f);
        float fTotalDuration = 0.3f;

        // The flip squashes the panel's x scale to 0.001 over 0.15 seconds. It then runs the
        // change and expands back to full scale over another 0.15 seconds, half of the 0.3 total
        // each way.
        AnimateScale.Do(m_pRankingContent, EZAnimation.ANIM_MODE.FromTo, vScaleStart, vScaleEnd, EZAnimation.quadraticIn, fTotalDuration * 0.5f, 0f, null, delegate(EZAnimation anim)
        {
            delOnAnimEnd();

            AnimateScale.Do(m_pRankingContent, EZAnimation.ANIM_MODE.To, vScaleStart, EZAnimation.quadraticOut, fTotalDuration * 0.5f, 0f, null, null);
        });
    }

    protected void SetRankingLoadingGifVisible(bool bVisible)
    {
        float fDuration = 0.2f;

        if (bVisible)
        {
            if (m_pRankingLoadingSprite == null)
            {
                ManagedSpawnPool pPool = PoolManager.Pools.GetPool<ManagedSpawnPool>("LoadingImagePool");
                if (pPool != null)
                {
                    m_pRankingLoadingSprite = pPool.Spawn<PackedSprite>();
                    if (m_pRankingLoadingSprite != null)
                    {
                        // The spinner is placed at the centre of the ranking panel at unit scale,
                        // then fades in over 0.2 seconds.
                        m_pRankingLoadingSprite.GetTransform().parent       = m_pRankingContent.transform;
                        m_pRankingLoadingSprite.GetTransform().localScale   = Vector3.one;
                        m_pRankingLoadingSprite.GetTransform().localPosition= Vector3.zero;
                        m_pRankingLoadingSprite.PlayAnim(m_pRankingLoadingSprite.defaultAnim);

                        VelsaniaFade.DoAlpha(m_pRankingLoadingSprite, EZAnimation.ANIM_MODE.FromTo, 0f, 1f, EZAnimation.linear, fDuration);
                    }
                }
            }
        }
        else if (m_pRankingLoadingSprite != null)
        {
            ManagedSpawnPool pPool = PoolManager.Pools.GetPool<ManagedSpawnPool>("LoadingImagePool");
            if (pPool != null)
            {
                // The spinner is despawned after 0.2 seconds while it fades out over the same
                // time. Without the pool it is destroyed at once. The field is cleared in both
                // cases, so a later call spawns a new one.
                pPool.Despawn(m_pRankingLoadingSprite.gameObject, fDuration, true);

                VelsaniaFade.DoAlpha(m_pRankingLoadingSprite, EZAnimation.ANIM_MODE.To, 0f, EZAnimation.linear, fDuration);
            }
            else
            {
                Destroy(m_pRankingLoadingSprite.gameObject);
            }
            m_pRankingLoadingSprite = null;
        }
    }

    public void SetReportCount(int iAmount)
    {
        if (m_pReportCounter == null)
        {
            return;
        }

        // Zero or negative counts hide the counter.
        if (iAmount <= 0)
        {
            m_pReportCounter.gameObject.SetActive(false);
        }
        else
        {
            m_pReportCounter.gameObject.SetActive(true);
            if (m_pReportCounter.spriteText != null)
            {
                // The shown number is capped at 99, so 150 reports display as "99".
                iAmount = Mathf.Min(99, iAmount);
                m_pReportCounter.spriteText.Text = UtilityScript.ThousandFormat(iAmount);
            }
        }
    }

    public void SetWhatsHot(WelcomeScreenHotInfo[] vHot)
    {
        // Replaces the what's hot data and shows its first entry.
        m_pHotData = new WelcomeScreenHotData(vHot);
        SetWhatsHotPage(0);
    }
    public void SetWhatsHotPage(int iIndex, bool bAnimate = false)
    {
        if (m_pHotData == null)
        {
            return;
        }

        WelcomeScreenHotInfo pData = m_pHotData.GetInfo(iIndex);
        if (m_labelWhatsHotDescription != null)
        {
            string sDescription;
            if (pData != null)
            {
                sDescription = pData.GetDisplayString();
            }
            else
            {
                // A missing entry, such as index 0 of an empty list, shows fixed localized text.
                sDescription = Lokaki.GetText("Lokaki_Popup_70");
            }

            // Colour tags are converted to rich text only when the label is a VelsaniaSpriteText.
            // Other label types get the raw string.
            if (m_labelWhatsHotDescription is VelsaniaSpriteText)
            {
                m_labelWhatsHotDescription.Text = DorvenexUtility.ConvertHexColorTagsToRichTextTags(sDescription);
            }
            else
            {
                m_labelWhatsHotDescription.Text = sDescription;
            }
        }
        UpdateWhatshotCounters();



        // Both arrows are hidden, and each is shown again only if there is a page on its side.
        // With 3 entries, index 0 shows only next, index 2 only previous, and a single entry shows
        // neither.
        if (m_buttonWhatsHotPrevious != null)
        {
            m_buttonWhatsHotPrevious.gameObject.SetActive(false);
        }
        if (m_buttonWhatsHotNext != null)
        {
            m_buttonWhatsHotNext.gameObject.SetActive(false);
        }
        if (iIndex > 0)
        {
            m_buttonWhatsHotPrevious.gameObject.SetActive(true);
        }
        if (iIndex < m_pHotData.GetCount() - 1)
        {
            m_buttonWhatsHotNext.gameObject.SetActive(true);
        }
    }
    public void UpdateWhatshotCounters()
    {
        if (m_pHotData == null)
        {
            return;
        }
        

        if (m_pWhatsHotCounter != null)
        {
            // The unread counter shows only when unread entries exist. The title aligner is
            // repositioned so the title accounts for the counter being shown or hidden.
            int iUnread = m_pHotData.GetUnreadCount();
            if (iUnread > 0)
            {
                m_pWhatsHotCounter.gameObject.SetActive(true);

                if (m_pWhatsHotCounter.spriteText != null)
                {
                    m_pWhatsHotCounter.spriteText.Text = UtilityScript.ThousandFormat(iUnread);
                }

                if (m_pAlignerWhatsHotTitle != null)
                {
                    m_pAlignerWhatsHotTitle.UpdatePosition();
                }
            }
            else
            {
                m_pWhatsHotCounter.gameObject.SetActive(false);
            }

            if (m_pAlignerWhatsHotTitle != null)
            {
                m_pAlignerWhatsHotTitle.UpdatePosition();
            }
        }

        if (m_labelWhatsHotPages != null)
        {
            int iCount = m_pHotData.GetCount();
            // As with the details counter, the page label shows only for more than one entry and
            // is 1-based: current index 0 of 4 reads as 1 and 4.
            if (iCount > 1)
            {
                m_labelWhatsHotPages.gameObject.SetActive(true);

                int iCurrent = m_pHotData.GetCurrentIndex();
                string sText = Lokaki.GetText("Upgrade_Page");
                sText = sText.Replace("<CharAmount>", UtilityScript.ThousandFormat(iCurrent + 1));
                sText = sText.Replace("<MaxAmount>", UtilityScript.ThousandFormat(iCount));

                m_labelWhatsHotPages.Text = sText;
            }
            else
            {
                m_labelWhatsHotPages.gameObject.SetActive(false);
            }
        }
    }

    public void SetDailyCollected(bool bCollected)
    {
        if (m_buttonDailyBox == null)
        {
            return;
        }

        // True blocks input on the box and shows the dimmed background. False unblocks it, starts
        // the shake loop and shows the reward title in place of the countdown.
        if (bCollected)
        {
            m_buttonDailyBox.blockInput = true;

            if (m_pDailyBackgroundOff != null)
            {
                m_pDailyBackgroundOff.SetActive(true);
            }
        }
        else
        {
            m_buttonDailyBox.blockInput = false;
            Scheduler.Execute(_DailyBoxAnimationLoop());

            if (m_pDailyBackgroundOff != null)
            {
                m_pDailyBackgroundOff.SetActive(false);
            }

            if (m_labelDailyBonus != null)
            {
                m_labelDailyBonus.Text = Lokaki.GetText("Login_Reward_Title");
            }
        }
    }
    public bool IsDailyAvailable()
    {
        if (m_buttonDailyBox == null || m_pData == null)
        {
            return false;
        }

        // The box counts as available only while its input is not blocked and a payload is cached.
        return (m_buttonDailyBox.blockInput == false);
    }
    protected IEnumerator _DailyTimer(double fRemainingSeconds)
    {
        if (m_labelDailyBonus == null)
        {
            yield break;
        }

        // The countdown starts from the given seconds. Each 0.2-second tick subtracts the real
        // time elapsed since the last tick and redraws the label, stopping early if the popup
        // closes.
        TimeSpan stRemainingTotal = TimeSpan.FromSeconds(fRemainingSeconds);

        // The start time is taken before the wait for the popup to open, so the first tick also
        // subtracts the time spent waiting.
        float fStartTime = Time.realtimeSinceStartup;

        while (this != null && (IsOpen() == false && IsAnimating() == false))
        {
            yield return null;
        }

        while (stRemainingTotal.Ticks > 0L)
        {
            yield return new WaitForSeconds(0.2f);

            if (IsOpen() == false || m_labelDailyBonus == null)
            {
                yield break;
            }

            float fSecsPast = Time.realtimeSinceStartup - fStartTime;
            fStartTime = Time.realtimeSinceStartup;

            stRemainingTotal = stRemainingTotal.Subtract(TimeSpan.FromSeconds(fSecsPast));

            m_labelDailyBonus.Text = DorvenexUtility.ToDateFormat(stRemainingTotal.Ticks);
        }

        // When the countdown reaches zero the box is re-enabled. Three seconds later the bonus
        // data is fetched again and stored on the player.
        SetDailyCollected(false);


        yield return new WaitForSeconds(3f);

        WebServiceHandler.GetInstance().RequestDailyBonusData(delegate (int passed, string act, string result, JsonObjectHelper resultJson)
        {
            if (passed == 1)
            {
                string sLastDailyBonus = resultJson.GetString("result");
                Player.GetInstance().GetData().SetDailyBonusData(sLastDailyBonus);
            }
        });
    }

    protected IEnumerator _DailyBoxAnimationLoop()
    {
        if (m_buttonDailyBox == null)
        {
            yield break;
        }


        // After a 1-second delay and once the popup is open or animating, the box shakes
        // repeatedly. ShakeDailyBox returns the wait before the next shake. The loop ends when the
        // popup closes or the box becomes unavailable.
        yield return new WaitForSeconds(1f);

        while (this != null && (IsOpen() == false && IsAnimating() == false))
        {
            yield return null;
        }

        while (true)
        {
            float fInterval = DorvenexUtility.ShakeDailyBox(m_buttonDailyBox.gameObject);
            yield return new WaitForSeconds(fInterval);

            if (IsOpen() == false || m_buttonDailyBox == null)
            {
                yield break;
            }

            if (IsDailyAvailable() == false)
            {
                yield break;
            }
        }
    }

    protected void RequestDailyReward()
    {
        WebServiceHandler.GetInstance().RequestDailyBonusData(OnCompleteRequestDailyReward);
    }
    protected void OnCompleteRequestDailyReward(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // The guard is cleared before the result is checked, so a failed request still lets the
        // player click again.
        m_bDailyRequesting = false;

        if (passed == 1)
        {
            string sLastDailyBonus = resultJson.GetString("result");
            Player.GetInstance().GetData().SetDailyBonusData(sLastDailyBonus);

            // If a reward is due, its popup is queued and this popup closes so the reward shows
            // next; otherwise the box is greyed out and the one-day countdown starts.
            if (LoginDailyReward.GetInstance().HasReward())
            {
                LoginDailyRewardPopup pPopup = UIPopupManager.GetPopup<LoginDailyRewardPopup>(false);
                // The popup returned by GetPopup is used without a null check, so
                // LoginDailyRewardPopup must be obtainable whenever a reward is due.
                pPopup.Queue(1);

                Close();
            }
            else
            {
                SetDailyCollected(true);

                float fRemainingTime = (float)TimeSpan.FromDays(1).TotalSeconds;
                Scheduler.Execute(_DailyTimer(fRemainingTime));
            }
        }
    }

    public void UpdateHeroIcon()
    {
        if (m_imgHeroIcon == null)
        {
            return;
        }
        
        // Needs both a hero and an assigned icon. The portrait texture depends on hero type and
        // current skin, and the old texture stays if none is found.
        HeroInfo pInfo = Player.GetInstance().GetHeroInfo();
        if (Player.GetInstance().GetHeroInfo() != null)
        {
            HeroType        enumHeroType    = pInfo.GetHeroType();
            AvailableSkin   enumSkin        = pInfo.GetCurrentSkin();
            
            Texture2D pTextureHeroIcon = DorvenexUtility.GetTextureForHeroPortrait(enumHeroType, enumSkin);
            if (pTextureHeroIcon != null)
            {
                m_imgHeroIcon.SetTexture(pTextureHeroIcon);
            }

            if (m_pHeroSkillCounter != null)
            {
                // Remaining skill points drive the counter and the menu's HeroSkill badge
                // together. A positive count adds the badge and zero removes it.
                int iSkillCount = pInfo.GetRemainingSkillPoints();
                if (iSkillCount > 0)
                {
                    m_pHeroSkillCounter.gameObject.SetActive(true);
                    m_pHeroSkillCounter.Text = UtilityScript.ThousandFormat(iSkillCount);

                    ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
                    if (pManagementMenu != null)
                    {
                        pManagementMenu.AddWelcomeScreenBadge(BADGES.HeroSkill);
                    }
                }
                else
                {
                    m_pHeroSkillCounter.gameObject.SetActive(false);
                    m_pHeroSkillCounter.Text = UtilityScript.ThousandFormat(iSkillCount);

                    ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
                    if (pManagementMenu != null)
                    {
                        pManagementMenu.RemoveWelcomeScreenBadge(BADGES.HeroSkill);
                    }
                }
            }
        }
    }

    protected void ClearArmyInfo()
    {
        if (m_scrollArmy != null)
        {
            m_scrollArmy.ClearInfo();
        }
    }
    protected void UpdateArmyInfo()
    {
        if (m_scrollArmy != null)
        {
            m_scrollArmy.UpdateInfo();
        }

        // The create button is refreshed with every army update, so it follows changes in barrack
        // space and factory availability.
        UpdateArmyInfoButton();
    }
    protected void UpdateArmyInfoButton()
    {
        if (m_buttonArmyCreate != null)
        {            
            int iArmyRemaining = DorvenexUtility.GetArmyAvailableSpace();
            // The button is enabled only when army space remains and a factory exists. With no
            // space it is disabled and shows the full-queue message. Enabled state is changed only
            // when it differs from the current state.
            if (iArmyRemaining > 0)
            {
                if (HasAvailableFactory())
                {
                    if (m_buttonArmyCreate.controlIsEnabled == false)
                    {
                        m_buttonArmyCreate.SetControlEnabled(true);
                    }
                }
                else
                {
                    if (m_buttonArmyCreate.controlIsEnabled)
                    {
                        m_buttonArmyCreate.SetControlEnabled(false);
                    }
                }
                m_buttonArmyCreate.Text = Lokaki.GetText("Train_Unit");
            }
            else
            {
                if (m_buttonArmyCreate.controlIsEnabled)
                {
                    m_buttonArmyCreate.SetControlEnabled(false);
                }
                m_buttonArmyCreate.Text = Lokaki.GetText("Queue_Barrack_Full_Message");
            }
        }
    }

    public static bool HasAvailableFactory()
    {
        return GetFirstAvailableFactory() != null;
    }
    public static BaseBuilding GetFirstAvailableFactory()
    {
        // Returns the first active NanoBotsFactory, or null when there is none or the list is
        // null. OnClickArmy selects it before opening the training popup.
        BaseBuilding[] vFactories = BuildingsInfoManager.GetInstance().GetActiveBuildingAll(BUILDING_TYPE.NanoBotsFactory);
        if (vFactories != null && vFactories.Length > 0)
        {
            return vFactories[0];
        }
        return null;
    }

    protected void UpdateAutoPage()
    {
        if (m_pNewsData == null)
        {
            return;
        }

        if (m_pNewsData.IsDownloading())
        {
            return;
        }

        if (IsDetailsVisible())
        {
            return;
        }

        // Counts down by frame time. When it runs out, the banner moves to the next page and wraps
        // to the first: with 3 entries, index 2 becomes (2 + 1) % 3 = 0.
        m_fRemainingAutoPage -= Time.deltaTime;
        if (m_fRemainingAutoPage <= 0)
        {
            int iCount = m_pNewsData.GetCount();
            int iIndex = 0;
            // An empty list gives index 0. SetNewsPage rejects it, so no time is added and the
            // check runs again next frame.
            if (iCount != 0)
            {
                iIndex = (m_pNewsData.GetCurrentIndex() + 1) % iCount;
            }
            SetNewsPage(iIndex, true);
        }
    }

    public void FlurryEventClick(string sButtonType)
    {
        // Every click is logged as one analytics event with the same event name and the
        // "WelcomeScreen" label. Only the button type parameter varies.
        RenrenorDirect.AnalyticsManager.LogEventWithParam("[UI] a. Tap button distribution", "WelcomeScreen", sButtonType);
    }
}

/*
 * Shows a paged leaderboard for the current game event, together with a remaining-time countdown
 * and a downloaded banner. Open reads the event id and type from GameEventsManager, but only while
 * an event is running. It then sets up the column layout, starts the banner download and the
 * countdown, and requests the first MAX_TO_LOAD rows. Each server response is copied into the
 * shared m_vTopPlayersDatas buffer, and one of the Populate methods turns that buffer into pooled
 * ScoreEventTopPlayerItem rows. The first and last rows in the list carry enable callbacks that
 * fetch MAX_TO_LOAD_MORE more rows above or below, after which the list is trimmed back to
 * MAX_TO_LOAD from the opposite end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventLeaderboardPopup : DorvenexPopupBase
{
    /// <summary>
    /// MAX_TO_LOAD is the size of the first page and the cap the list is trimmed to after each
    /// extra load. MAX_TO_LOAD_MORE is the size of each extra page.
    /// </summary>
    protected const int MAX_TO_LOAD = 50;
    protected const int MAX_TO_LOAD_MORE = 25;

    // gui
    [SerializeField]
    protected SimpleSprite m_imgEventBanner;

    [SerializeField]
    protected SpriteText m_lblTimeLeftAmount;

    [SerializeField]
    protected UIButton m_btnFindMe;

    [SerializeField]
    protected UIButton m_btnInfo;

    [SerializeField]
    protected SpawnPool m_pScoreEventPlayeItemPool;

    [SerializeField]
    protected UIScrollList m_pScrollList;

    [SerializeField]
    protected GameObject m_gTimer;

    [SerializeField]
    protected SpriteText m_lblPlayerName;

    [SerializeField]
    protected SpriteText m_lblClanName;

    // gameplay
    protected long m_iTimeLeft = 0;

    /// <summary>
    /// Throttles Update so the countdown is recomputed only when MayEndFrame returns true. Its
    /// delay rate is set to 1 in Awake.
    /// </summary>
    protected VelsaniaTimingChecker m_timingChecker;

    /// <summary>
    /// Server time, in ticks, of the last countdown update. UpdateRemainingTime subtracts the time
    /// elapsed since this value.
    /// </summary>
    protected long m_lLastUpdate = 0;

    protected bool m_bTimeIsRunning = false;

    /// <summary>
    /// Scratch buffer holding the raw entries of the latest server response. It is cleared before
    /// each response is copied in, and the Populate method that runs next reads it.
    /// </summary>
    protected List<Hashtable> m_vTopPlayersDatas;

    /// <summary>
    /// Zero-based rank of the first row in the list. LoadMoreToTop requests the rows just before
    /// it.
    /// </summary>
    protected int m_iOffSetTop = 0;

    /// <summary>
    /// Zero-based rank of the last row in the list. LoadMoreToBottom starts its request one past
    /// it.
    /// </summary>
    protected int m_iOffSetBottom = 0;

    /// <summary>
    /// Set by FindMe so that PopulateScrollList scrolls to the local player exactly once, then
    /// resets it.
    /// </summary>
    protected bool m_bShowSelf = false;

    protected int m_iEventID;

    protected GameEventsManager.EVENT_TYPE m_eEventType;

    protected override void Awake()
    {
        base.Awake();

        m_timingChecker = new VelsaniaTimingChecker(10);
        m_vTopPlayersDatas = new List<Hashtable>();

        m_timingChecker.SetDelayRate(1f);
        StopTime();

        m_bShowSelf = false;
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void Open()
    {
        base.Open();

        // With no running event, the id, type, layout, banner, timer and list are all left
        // untouched. Otherwise the remaining time is set before RunTime starts the countdown, and
        // both the buffer and the rows are cleared before the first page is requested.
        if (SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() != GameEventsManager.EVENT_TYPE.NONE)
        {
            // The id and type are cached in fields because the request methods, SetLayout and
            // OnClickInfo read these fields.
            m_iEventID = SingletonClass<GameEventsManager>.GetInstance().GetEventId();
            m_eEventType = SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType();

            // show layout
            SetLayout();

            // load banner
            LoadBanner();

            // load remaining time
            SetEventRemainingTime(DorvenexUtility.TicksToSeconds(SingletonClass<GameEventsManager>.GetInstance().CurrentEventRemainingTime()));

            // start time
            RunTime();

            // clear datas
            ClearAllTopPlayerLists();
            // load top players data
            LoadTopPlayers();        
        }
    }

    protected override void Update()
    {
        base.Update();
        if (m_bTimeIsRunning == true)
        {
            // The countdown is recomputed only while the timer runs and the timing checker allows
            // it, not on every frame.
            if (m_timingChecker != null && m_timingChecker.MayEndFrame())
            {
                UpdateRemainingTime();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the buffered data and the list rows before the references are dropped.
        ClearAllTopPlayerLists();
        m_timingChecker = null;
        m_vTopPlayersDatas = null;
    }

    protected void LoadFakeTopPlayers()
    {
        for (int i = 0; i < MAX_TO_LOAD; i++)
        {
            var pTopPlayer = m_pScoreEventPlayeItemPool.Spawn<ScoreEventTopPlayerItem>();
            pTopPlayer.Start();
            pTopPlayer.Rank = i + 1;
            pTopPlayer.Name = "Player " + (i + 1);
            pTopPlayer.ClanName = "Clan " + (i + 1);
            pTopPlayer.EventPoints = 500;
            pTopPlayer.Rewards = 100;
            m_pScrollList.AddItem(pTopPlayer);
        }
    }

    protected void LoadTopPlayers()
    {
        DisableSearchButtons();
        // Requests MAX_TO_LOAD rows from offset 0, with the flag that FindMe passes as true set to
        // false here. The Find Me button stays disabled until the response arrives.
        WebServiceHandler.GetInstance().RequestEventLeaderboard(m_iEventID, 0, MAX_TO_LOAD, false, OnLoadTopPlayers);
    }

    protected void OnLoadTopPlayers(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // passed == 0 marks a failed request. The button is re-enabled and the current list is
        // kept as it is.
        if (passed == 0)
        {
            EnableSearchButtons();

            return;
        }

        JsonObjectHelper jsonArray = new JsonObjectHelper(result);

        ArrayList items = jsonArray.ToArray();

        // The buffer and rows are cleared only after a successful response, so a failed request
        // leaves the old page visible.
        ClearAllTopPlayerLists();

        foreach (Hashtable item in items)
        {
            m_vTopPlayersDatas.Add(item);
        }

        // The rows are built from the buffer by PopulateScrollList.
        StopCoroutine("PopulateScrollList");
        StartCoroutine("PopulateScrollList");
    }

    protected void ClearAllTopPlayerLists()
    {
        ClearPlayerDataList();
        m_pScrollList.ClearList(true);
    }

    protected void ClearPlayerDataList()
    {
        // Guards against the list having been set to null in OnDestroy.
        if (m_vTopPlayersDatas != null)
        {
            for (int i = 0; i < m_vTopPlayersDatas.Count; i++)
            {
                m_vTopPlayersDatas[i] = null;
            }
            m_vTopPlayersDatas.Clear();
        }
    }

    protected void PopulateScrollList()
    {
        // Entries for which CreateEventTopPlayerItem returns null are skipped.
        for (int i = 0; i < m_vTopPlayersDatas.Count; i++)
        {
            ScoreEventTopPlayerItem pItem = CreateEventTopPlayerItem(new JsonObjectHelper(m_vTopPlayersDatas[i]));
            if (pItem != null)
            {
                m_pScrollList.AddItem(pItem);
            }
        }
        // enable on selected for load more
        EnableLoadMoreAction();

        // After a FindMe reload, this scrolls once to the local player's row and clears the
        // request flag.
        if (m_bShowSelf == true)
        {
            m_bShowSelf = false;
            FocusOnMe();
        }

        EnableSearchButtons();
    }

    protected void EnableLoadMoreAction()
    {
        // Callbacks are first removed from every row, so only the current first and last rows can
        // trigger a load.
        DisableLoadMoreAction();

        // An empty list leaves the offsets unchanged and arms no row.
        if (m_pScrollList.Count == 0)
        {
            return;
        }

        // to top
        var pItemAtTop = m_pScrollList.GetItem(0) as ScoreEventTopPlayerItem;
        // Rank minus one is stored as a zero-based offset. For example, a top rank of 51 gives
        // offset 50, and a top rank of 1 gives 0, which LoadMoreToTop treats as nothing left
        // above.
        SetTopOffset(pItemAtTop.Rank - 1);
        // The upward load fires through this row's enable callback.
        pItemAtTop.SetOnEnableCallback(LoadMoreToTop);

        // to bottom
        var pItemAtBottom = m_pScrollList.GetItem(m_pScrollList.Count - 1) as ScoreEventTopPlayerItem;
        // For example, 50 rows starting at rank 1 give a bottom offset of 49, so LoadMoreToBottom
        // asks for rows starting at offset 50.
        SetBottomOffset(pItemAtBottom.Rank - 1);
        pItemAtBottom.SetOnEnableCallback(LoadMoreToBottom);
    }

    protected void SetTopOffset(int iOffset)
    {
        m_iOffSetTop = iOffset;
        // Negative offsets are clamped to 0. For example, a missing rank defaults to -1, and -1 -
        // 1 = -2 is stored as 0.
        if (m_iOffSetTop < 0)
        {
            m_iOffSetTop = 0;
        }
    }

    protected void SetBottomOffset(int iOffset)
    {
        m_iOffSetBottom = iOffset;
        if (m_iOffSetBottom < 0)
        {
            m_iOffSetBottom = 0;
        }
    }

    protected void DisableLoadMoreAction()
    {
        if (m_pScrollList.Count > 0)
        {
            for (int i = 0; i < m_pScrollList.Count; i++)
            {
                var pItem = m_pScrollList.GetItem(i) as ScoreEventTopPlayerItem;
                // Passing null detaches any load trigger from the row.
                pItem.SetOnEnableCallback(null);
            }
        }
    }

    /// <summary>
    /// Spawns a pooled row and fills it from one response entry. The reward is read from the top
    /// level and the other fields from "player_data", with -1 or null used when a key is missing.
    /// Start is called before any field is set.
    /// </summary>
    protected ScoreEventTopPlayerItem CreateEventTopPlayerItem(JsonObjectHelper jsonObj)
    {
        var pItem = m_pScoreEventPlayeItemPool.Spawn<ScoreEventTopPlayerItem>();
        pItem.Start();

        pItem.Rewards = jsonObj.GetInt("reward", -1);

        JsonObjectHelper jsonPlayerData = new JsonObjectHelper(jsonObj.GetHastable("player_data"));

        pItem.Rank   = jsonPlayerData.GetInt("rank", -1);
        pItem.Name   = jsonPlayerData.GetString("player_name", null);
        pItem.ClanName = jsonPlayerData.GetString("clan_name", null);
        pItem.EventPoints = jsonPlayerData.GetInt("total_score", -1);
        pItem.PlayerID = jsonPlayerData.GetInt("player_id", -1);
        pItem.SetLayout(SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType());

        // The clan icon is requested only when the clan name is not an empty string.
        if (pItem.ClanName != string.Empty)
        {
            pItem.SetClanIcon(jsonPlayerData.GetString("clan_logo_path", null));
        }
        // check is self or not
        if (pItem.PlayerID == Player.GetInstance().GetData().GetId())
        {
            pItem.SetSelectMe(true);
        }
        return pItem;
    }

    // load banner 
    protected void LoadBanner()
    {
        // The banner stays hidden until OnEventBannerLoaded runs after the UtilityWWW download
        // completes.
        string sUrl = SingletonClass<GameEventsManager>.GetInstance().GetEventBannerURL();
        Debug.Log("game event banner url: " + sUrl);
        m_imgEventBanner.gameObject.SetActive(false);
        UtilityWWW.AddToList(new ImageToDownload(m_imgEventBanner.gameObject, sUrl, OnEventBannerLoaded));
    }

    protected void OnEventBannerLoaded(IObjectToLoad loadedImage)
    {
        m_imgEventBanner.gameObject.SetActive(true);
    }

    protected void OnClickInfo()
    {
        // Only boss and warlord events show an info popup; every other type does nothing here.
        if (m_eEventType == GameEventsManager.EVENT_TYPE.BOSS)
        {
            // Boss fight
            float fGoldFactor = GameDataReader.GetBossEventMedalFactor(MEDAL.Gold);
            float fSilverFactor = GameDataReader.GetBossEventMedalFactor(MEDAL.Silver);
            float fBronzeFactor = GameDataReader.GetBossEventMedalFactor(MEDAL.Bronze);
            float fNoneFactor = GameDataReader.GetBossEventMedalFactor(MEDAL.None);
            // Each medal factor is formatted with toStringF(0f) and substituted into its own
            // token.
            string sFormattedText = Lokaki.GetText(1168).Replace("<GoldFactor>", fGoldFactor.toStringF(0f)).Replace("<SilverFactor>", fSilverFactor.toStringF(0f)).Replace("<BronzeFactor>", fBronzeFactor.toStringF(0f)).Replace("<NoneFactor>", fNoneFactor.toStringF(0f));
            DorvenexUtility.ShowInfoPopup(Lokaki.GetText(1165), Lokaki.GetText(1022), sFormattedText);
        }
        else if (m_eEventType == GameEventsManager.EVENT_TYPE.WARLORD)
        {
            // Warlord
            if (Player.GetInstance().GetData().HasClan())
            {
                // The caps depend on the clan's league. The daily donation cap is multiplied by
                // the server's blitz donation multiplier, and the wager pool is divided by it. For
                // example, MaxDayDonate 1000 with a multiplier of 2 gives 2000, and MaxPool 1000
                // gives 500.
                LeagueData pLeagueData = GameDataReader.GetLeagueData(ClanInfoController.Instance.LeagueLevel);
                int iDonateCap = pLeagueData.MaxDayDonate * WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzEventDonationMult();
                int iWagersCap = pLeagueData.MaxPool / WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzEventDonationMult();
                // Server durations in seconds are converted to ticks and formatted with 2 passed
                // as the group count.
                string sWarDuration = DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzWarLength())), 2);
                string sPreWarDuration = DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzPreWarCd())), 2);
                string sCooldownDuration = DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzWarCd())), 2);

                string sFormattedText = Lokaki.GetText(1222).Replace("<Donation>", UtilityScript.ThousandFormat(iDonateCap)).Replace("<Wager>",
                    UtilityScript.ThousandFormat(iWagersCap)).Replace("<Duration>", sWarDuration).Replace("<PreWarDuration>", sPreWarDuration).Replace("<Cooldown>", sCooldownDuration);
                DorvenexUtility.ShowInfoPopup(Lokaki.GetText(1150), Lokaki.GetText(1022), sFormattedText);
            }
            else
            {
                // Players without a clan get a fixed message instead of the caps.
                DorvenexUtility.ShowInfoPopup(Lokaki.GetText(1150), Lokaki.GetText(1022), Lokaki.GetText(1223));
            }
        }
    }

    protected void EnableSearchButtons()
    {
        m_btnFindMe.SetControlState(UIButton.CONTROL_STATE.NORMAL);
    }

    protected void DisableSearchButtons()
    {
        m_btnFindMe.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }

    protected void SetLayout()
    {
        // The warlord layout hides the player-name column and moves the clan column to a fixed x.
        // The boss layout shows the player-name column and uses a different fixed x. Any other
        // type keeps the current layout.
        if (m_eEventType == GameEventsManager.EVENT_TYPE.WARLORD)
        {
            m_lblPlayerName.gameObject.SetActive(false);
            Vector3 pos = m_lblClanName.transform.localPosition;
            pos.x = 51.10988f;
            m_lblClanName.transform.localPosition = pos;
        }
        else if (m_eEventType == GameEventsManager.EVENT_TYPE.BOSS)
        {
            m_lblPlayerName.gameObject.SetActive(true);
            Vector3 pos = m_lblClanName.transform.localPosition;
            pos.x = 123.3938f;
            m_lblClanName.transform.localPosition = pos;
        }
    }

    protected void SetEventRemainingTime(long lRemainingTime)
    {
        // A remaining time of zero or less is clamped to 0 and shown as "0". UpdateRemainingTime
        // then stops the timer on its next check.
        m_iTimeLeft = lRemainingTime;

        if (m_iTimeLeft > 0)
        {
            m_lblTimeLeftAmount.Text = DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(m_iTimeLeft)), 2));
        }
        else
        {
            m_iTimeLeft = 0;
            m_lblTimeLeftAmount.Text = "0";
        }
    }

    protected void RunTime()
    {
        // A second start is ignored, so m_lLastUpdate is not reset while the timer runs.
        if (m_bTimeIsRunning == false)
        {
            m_bTimeIsRunning = true;

            m_gTimer.SetActive(true);
            
            m_lLastUpdate = DorvenexUtility.GetServerTime();
        }
    }

    protected void StopTime()
    {
        if (m_bTimeIsRunning == true)
        {
            m_bTimeIsRunning = false;
            m_gTimer.SetActive(false);
        }
    }

    protected void UpdateRemainingTime()
    {
        // Subtracts the server time elapsed since the last update, converted from ticks to
        // seconds, and then moves m_lLastUpdate forward. For example, 120 seconds left with 1
        // second elapsed gives 119.
        if (m_iTimeLeft > 0)
        {
            SetEventRemainingTime(m_iTimeLeft - DorvenexUtility.TicksToSeconds(DorvenexUtility.GetServerTime() - m_lLastUpdate));
            m_lLastUpdate = DorvenexUtility.GetServerTime();
        }
        else
        {
            // Once the time reaches 0, the timer object is hidden and updates stop.
            StopTime();
        }
    }

    protected void LoadMoreToTop()
    {
        int iOffSet;
        int iMaxToLoad;

        // Requests up to MAX_TO_LOAD_MORE rows ending just before the top row. A top offset of 60
        // asks for 25 rows from offset 35. A top offset of 10 asks for 10 rows from 0. A top
        // offset of 0 sends no request.
        if (m_iOffSetTop >= MAX_TO_LOAD_MORE)
        {
            iOffSet = m_iOffSetTop - MAX_TO_LOAD_MORE;
            iMaxToLoad = MAX_TO_LOAD_MORE;
        }
        else
        {
            iOffSet = 0;
            iMaxToLoad = m_iOffSetTop;
        }

        if (iMaxToLoad != 0)
        {
            WebServiceHandler.GetInstance().RequestEventLeaderboard(m_iEventID, iOffSet, iMaxToLoad, false, OnLoadMoreToTop);
        }
    }

    protected void OnLoadMoreToTop(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            return;
        }

        JsonObjectHelper jsonArray = new JsonObjectHelper(result);

        ArrayList items = jsonArray.ToArray();

        // Only the buffer is cleared. The visible rows stay, and the new rows are inserted above
        // them.
        ClearPlayerDataList();

        foreach (Hashtable item in items)
        {
            m_vTopPlayersDatas.Add(item);
        }

        StopCoroutine("PopulateScrollListToTop");
        StartCoroutine("PopulateScrollListToTop");
    }

    /// <summary>
    /// Waits one frame, then inserts entries from last to first at index 0, which keeps rank order.
    /// The first row inserted, the one directly above the old top, is scrolled to.
    /// </summary>
    protected IEnumerator PopulateScrollListToTop()
    {
        yield return null;

        ScoreEventTopPlayerItem pItemToFocus = null;

        for (int i = m_vTopPlayersDatas.Count - 1; i >= 0; i--)
        {
            ScoreEventTopPlayerItem pItem = CreateEventTopPlayerItem(new JsonObjectHelper(m_vTopPlayersDatas[i]));
            m_pScrollList.InsertItem(pItem, 0);
            if (i == m_vTopPlayersDatas.Count - 1)
            {
                pItemToFocus = pItem;
            }
        }

        // Trims the list back to MAX_TO_LOAD rows from the bottom. For example, 50 + 25 = 75 rows
        // means the last 25 are removed.
        RemoveExtrasFromBottom();

        if (pItemToFocus != null)
        {
            m_pScrollList.ScrollToItem(pItemToFocus, 0f);
        }

        EnableLoadMoreAction();
    }

    protected void RemoveExtrasFromBottom()
    {
         // remove bottom extras
        if (m_pScrollList.Count > MAX_TO_LOAD)
        {
            int listRemove = m_pScrollList.Count - MAX_TO_LOAD;
            for (int i = 0; i < listRemove; i++)
            {
                m_pScrollList.RemoveItem(m_pScrollList.Count - 1, true);
            }
        }
    }

    protected void LoadMoreToBottom()
    {
        // Starts one past the bottom row's zero-based offset.
        WebServiceHandler.GetInstance().RequestEventLeaderboard(m_iEventID, m_iOffSetBottom + 1, MAX_TO_LOAD_MORE, false, OnLoadMoreToBottom);
    }

    protected void OnLoadMoreToBottom(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            return;
        }
        
        JsonObjectHelper jsonArray = new JsonObjectHelper(result);

        ArrayList items = jsonArray.ToArray();

        // Only the buffer is cleared; the new rows are appended below the existing ones.
        ClearPlayerDataList();

        foreach (Hashtable item in items)
        {
            m_vTopPlayersDatas.Add(item);
        }

        StopCoroutine("PopulateScrollListToBottom");
        StartCoroutine("PopulateScrollListToBottom");
    }

    protected IEnumerator PopulateScrollListToBottom()
    {
        yield return null;

        ScoreEventTopPlayerItem pItemToFocus = null;

        // Entries are appended in order, and focus goes to the first appended row, the one just
        // below the old bottom.
        for (int i = 0; i < m_vTopPlayersDatas.Count; i++)
        {
            ScoreEventTopPlayerItem pItem = CreateEventTopPlayerItem(new JsonObjectHelper(m_vTopPlayersDatas[i]));
            m_pScrollList.AddItem(pItem);
            if (i == 0)
            {
                pItemToFocus = pItem;
            }
        }

        // always remove items from top
        RemoveExtrasFromTop();

        if (pItemToFocus != null)
        {
            m_pScrollList.ScrollToItem(pItemToFocus, 0f);
        }

        EnableLoadMoreAction();
    }

    protected void RemoveExtrasFromTop()
    {
         // remove top extras
        if (m_pScrollList.Count > MAX_TO_LOAD)
        {
            int listRemove = m_pScrollList.Count - MAX_TO_LOAD;
            for (int i = 0; i < listRemove; i++)
            {
                // Removes index 0 repeatedly, so the remaining rows shift up after each removal.
                m_pScrollList.RemoveItem(0, true);
            }
        }
    }

    public void FindMe()
    {
        m_bShowSelf = true;
        DisableSearchButtons();
        // The rows are cleared at once, before the request, while the buffer is cleared later in
        // OnFindMe.
        m_pScrollList.ClearList(true);

        // Uses the same page size as the first load, with the flag set to true. Which rows come
        // back is decided by the server.
        WebServiceHandler.GetInstance().RequestEventLeaderboard(m_iEventID, 0, MAX_TO_LOAD, true, OnFindMe);
    }

    protected void OnFindMe(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            // On failure the flag is reset, so a later normal load does not scroll to the player.
            m_bShowSelf = false;
            EnableSearchButtons();
            return;
        }
        JsonObjectHelper jsonArray = new JsonObjectHelper(result);

        ArrayList items = jsonArray.ToArray();

        ClearAllTopPlayerLists();
        foreach (Hashtable item in items)
        {
            m_vTopPlayersDatas.Add(item);
        }

        StopCoroutine("PopulateScrollList");
        StartCoroutine("PopulateScrollList");
    }

    protected void FocusOnMe()
    {
        // Scrolls to the row whose PlayerID matches the local player's id.
        if (m_pScrollList.Count > 0)
        {
            for (int i = 0; i < m_pScrollList.Count; i++)
            {
                var pItem = m_pScrollList.GetItem(i) as ScoreEventTopPlayerItem;
                if (pItem.PlayerID == Player.GetInstance().GetData().GetId())
                {
                    m_pScrollList.ScrollToItem(pItem, 0f);
                }
            }
        }
    }

    protected override void DoShowAnimation()
    {
        // The popup starts at zero scale and slides in from 10 units above its position with a
        // back-out ease, and OnShow fires when the slide ends. The scale animation has zero
        // duration, so the popup snaps to full size after the default delay.
        Vector3 vForm = this.transform.localPosition;
        this.transform.localScale = Vector3.zero;

        AnimatePosition.Do(this.gameObject, EZAnimation.ANIM_MODE.To, vForm + new Vector3(0, 10), vForm, EZAnimation.backOut, GetShowAnimDur(), 0, null, OnShow);
        AnimateScale.Do(this.gameObject, EZAnimation.ANIM_MODE.To, Vector3.zero, Vector3.one, EZAnimation.linear, 0.0f, GetDefaultAnimDelay(), null, null);
    }

    protected override void DoHideAnimation()
    {
        // Runs _DoHideAnimation through Scheduler.Execute.
        Scheduler.Execute(_DoHideAnimation);
    }
    private void _DoHideAnimation()
    {
        Vector3 vTo = this.transform.localPosition;

        // Mirrors the show animation: it slides 10 units up with a back-in ease, calls OnHide at
        // the end, and snaps the scale to zero after the default delay.
        AnimatePosition.Do(this.gameObject, EZAnimation.ANIM_MODE.To, vTo, vTo + new Vector3(0, 10), EZAnimation.backIn, GetHideAnimDur(), 0, null, OnHide);
        AnimateScale.Do(this.gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.zero, EZAnimation.linear, 0.0f, GetDefaultAnimDelay(), null, null);
    }
}

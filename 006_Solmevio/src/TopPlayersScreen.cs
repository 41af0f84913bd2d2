/*
 * Shows a paged leaderboard of players in a scroll list that is filled from web-service responses.
 * A top-list load, a Find Me or a name search disables the buttons and sends a request. Its
 * callback copies the JSON rows into m_vPlayersList and restarts PopulateScrollList, which spawns
 * pooled items across frames and then re-enables the buttons. Update watches for the list being
 * scrolled past either end and, gated by m_bGetMoreTop and m_bGetMoreBottom, fetches more rows by
 * rank offset. The new rows are added at that end and the opposite end is trimmed back to
 * MAX_TO_LOAD. Tapping a row opens a player action popup and records it in m_pLastSelectedItem.
 */
using System.Collections;
using System.Collections.Generic;
using PlatoonFramework.Analytics;
using UnityEngine;
using Analytics = PlatoonFramework.Analytics;
using System;

public class TopPlayersScreen : InviteScreen
{
  /// <summary>
  /// Row count for the initial and Find Me requests, and the size the list is trimmed back to after
  /// a load-more.
  /// </summary>
  protected const int MAX_TO_LOAD = 50;
  /// <summary>
  /// Page size for load-more requests; LoadMoreToTop asks for fewer when the top row is within 20
  /// ranks of the start.
  /// </summary>
  protected const int MAX_TO_LOAD_MORE = 20;
  protected const float SCROLL_ANIM_DURATION = 0.5f;

  [SerializeField] protected UIScrollList m_scrollList;
  [SerializeField] protected GameObject m_ScreenItems;
  [SerializeField] protected SpawnPool m_ItensPool;
  [SerializeField] protected UIButton m_btnSearch;
  [SerializeField] protected UIButton m_btnFindMe;
  [SerializeField] protected AutoSpriteControlBase m_spriteBackground;
  [SerializeField] protected UITextField m_txtFieldSearch;

  /// <summary>
  /// Set by ParseJsonToItem to the item whose id matches the local player; if several match, the
  /// last one parsed wins.
  /// </summary>
  protected TopPlayersListItem m_pSelfItem;
  /// <summary>
  /// Raw rows of the latest response, read by PopulateScrollList and PopulateScrollListToTop;
  /// PopulateScrollListToBottom gets its rows as an argument instead.
  /// </summary>
  protected List<Hashtable> m_vPlayersList;
  protected Dictionary<int, object> m_dictRankCache;

  protected int m_iCurrentOffSet;
  /// <summary>
  /// Zero-based offsets derived in Update from a row's rank minus one; SetScreen resets them to -1
  /// before they are computed.
  /// </summary>
  protected int m_iOffSetBot;
  protected int m_iOffSetTop;
  /// <summary>
  /// Set by FindMe so that the next PopulateScrollList scrolls to the local player once and then
  /// clears it.
  /// </summary>
  protected bool m_bShowSelf;
  /// <summary>
  /// While set, PopulateScrollList skips ActivateLoadMore and clears the flag.
  /// </summary>
  protected bool m_bIsSearching;

  private float m_fLastLoad;
  private int m_iLastSize;

  /// <summary>
  /// Gates for Update: each is cleared when a request at that end starts or fails, and set true
  /// again once a load-more populate finishes.
  /// </summary>
  private bool m_bGetMoreBottom;
  private bool m_bGetMoreTop;

  /// <summary>
  /// m_vPlayersList is created only here, so this must run before any response callback adds rows
  /// to it.
  /// </summary>
  public virtual void Init()
  {
    m_vPlayersList = new List<Hashtable>();

    if (null != m_btnFindMe)
    {
      m_btnFindMe.SetInputDelegate(OnClickFindMe);
    }

    if (null != m_btnSearch)
    {
      m_btnSearch.SetInputDelegate(OnClickSearch);
    }

    m_scrollList.AddInputDelegate(OnClickEmptyScrollList);
    DorvenexUtility.SetupTextFieldForName(m_txtFieldSearch);
  }

  /// <summary>
  /// Also run from OnDestroy; empties the scroll list and returns every pooled item before clearing
  /// the pool.
  /// </summary>
  public virtual void DeInit()
  {
    m_scrollList.ClearList(true);
    m_ItensPool.DespawnAll();
    m_ItensPool.Clear(false);

    m_scrollList.RemoveInputDelegate(OnClickEmptyScrollList);
  }

  /// <summary>
  /// Resets screen state and loads the top list; bottom paging is turned on, while m_bGetMoreTop
  /// keeps whatever value it had.
  /// </summary>
  public virtual void SetScreen()
  {
    EnableButtons(true);
    CloseFloatMenu();

    m_scrollList.SetInputDelegate(OnClickEmptyScrollList);
    m_bShowSelf   = false;
    m_bIsSearching = false;
    // -1 marks offsets that Update has not computed yet.
    m_iOffSetTop = -1;
    m_iOffSetBot = -1;

    m_ScreenItems.SetActive(true);
    m_scrollList.ClearList(true);
    m_ItensPool.Clear(false);

    m_scrollList.gameObject.SetActive(true);

    m_bGetMoreBottom = true;
    LoadTopPlayers();
  }

  private void SearchPlayer()
  {
    EnableButtons(false);

    m_bIsSearching = true;

    WebServiceHandler.GetInstance()
                     .SearchPlayerOnLeaderboard(m_txtFieldSearch.Text, OnSearchResponse);
  }

  private void OnSearchResponse(int passed,
                                string act,
                                string result,
                                JsonObjectHelper resultJson)
  {
    // A passed value of 0 means the request failed: the buttons come back and the searching flag
    // drops, leaving the current list untouched.
    if (0 == passed)
    {
      EnableButtons(true);
      m_bIsSearching = false;
      return;
    }

    // Rows are parsed from the raw result string; the resultJson argument is not used.
    var jsonData = new JsonObjectHelper(result);
    var playersList = jsonData.ToArray();

    ClearAllLists();

    foreach (Hashtable playerData in playersList)
    {
      m_vPlayersList.Add(playerData);
    }

    // Stopping by name first ensures only one populate coroutine reads m_vPlayersList at a time.
    StopCoroutine("PopulateScrollList");
    StartCoroutine("PopulateScrollList");
  }



  private void OnDestroy()
  {
    DeInit();
  }

  /// <summary>
  /// Requests the first MAX_TO_LOAD rows with the first argument true, unlike LoadTopPlayers, and
  /// enables paging at both ends.
  /// </summary>
  public void FindMe()
  {
    EnableButtons(false);

    m_bShowSelf = true;
    m_bGetMoreTop = true;
    m_bGetMoreBottom = true;

    WebServiceHandler.GetInstance()
                     .RequestPlayerLeaderboard(true, 0, MAX_TO_LOAD, OnFindMe);
  }

  private void OnFindMe(int passed, string act, string result, JsonObjectHelper resultJson)
  {
    if (0 == passed)
    {
      EnableButtons(true);
      m_bShowSelf = false;
      return;
    }

    var jsonData = new JsonObjectHelper(result);
    var playersList = jsonData.ToArray();

    ClearAllLists();

    foreach (Hashtable playerData in playersList)
    {
      m_vPlayersList.Add(playerData);
    }

    StopCoroutine("PopulateScrollList");
    StartCoroutine("PopulateScrollList");
  }

  private void OnFriendRequestResponse(int passed,
                                       string act,
                                       string result,
                                       JsonObjectHelper resultJson)
  {
    if (0 == passed)
    {
      return;
    }

    // The popup is spawned once the request passes, before checking whether a row is still
    // selected.
    GenericPopup pgeneric = GenericPopup.Spawn();

    // For a non-friend, a confirmation shows with the row's name replacing "<Player>"; for a
    // friend, the id is removed from FriendsManager; both paths clear the selection.
    if (null != m_pLastSelectedItem && !m_pLastSelectedItem.m_bIsFriend)
    {
      pgeneric.ShowConfirm(Lokaki.GetText(850),
                           Lokaki.GetText(851).Replace("<Player>",
                                                       m_pLastSelectedItem.GetName()));
      m_pLastSelectedItem = null;
    }
    else if (null != m_pLastSelectedItem)
    {
      FriendsManager.Instance
                    .RemoveFriend(m_pLastSelectedItem.GetPlayerId());
      m_pLastSelectedItem = null;
    }
  }

  /// <summary>
  /// Numeric fields missing from the row default to -1, so rank -1 is possible here.
  /// </summary>
  protected void ParseJsonToItem(JsonObjectHelper jsonObj,
                                 ref TopPlayersListItem pItem)
  {
    pItem.SetRanking(jsonObj.GetInt("rank", -1));
    pItem.SetName(jsonObj.GetString("player_name"), jsonObj.GetString("clan_name"));
    pItem.SetClanIcon(jsonObj.GetString("clan_logo_path"));
    pItem.SetClanSugar(jsonObj.GetInt("trophies", -1));
    pItem.m_iRank      = jsonObj.GetInt("rank", -1);
    pItem.m_iId        = jsonObj.GetInt("player_id", -1);
    pItem.m_iClanId    = jsonObj.GetInt("clan_id", -1);
    pItem.SetInpuDelegate(OnClickItem);
    
    pItem.m_bIsFriend  = FriendsManager.Instance
                                       .IsFriend(jsonObj.GetInt("player_id", -1));

    // Comparing with the local player's id highlights the player's own row and remembers it in
    // m_pSelfItem.
    if (pItem.m_iId == Player.GetInstance().GetData().GetId())
    {
      m_pSelfItem = pItem;
      pItem.SetSelectedMe(true);
    }
    else
    {
      pItem.SetSelectedMe(false);
    }
  }

  protected virtual void OnClickItem(ref POINTER_INFO ptr)
  {
    // Acts only on taps whose target carries a TopPlayersListItem as its drag-drop data; taps on
    // the player's own row do nothing.
    if (POINTER_INFO.INPUT_EVENT.TAP == ptr.evt &&
        ((IEZDragDrop)ptr.targetObj).Data is TopPlayersListItem)
    {
      var item = ((IEZDragDrop)ptr.targetObj).Data as TopPlayersListItem;
      // If item is not the current player
      if (item.m_iId != Player.GetInstance().GetData().GetId())
      {
        Unselect();
        item.SetSelected(true);

        GenericPlayerActionPopup pPopup =
          UIPopupManager.GetPopup<GenericPlayerActionPopup>(false);
        if (null != pPopup)
        {
          pPopup.SetPlayerTarget(new PlayerInfo(item.GetPlayerId(), item.GetName(), item.m_iClanId));
          pPopup.SetUITarget(item.gameObject);
          pPopup.SetActions(GenericPlayerActionPopup.ACTION.All);

          // When a popup-sleep event arrives with the action popup as parameter 0, the row
          // highlight is cleared and the event is cancelled.
          RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnSleep, new Action<RenrenorTriggerEvent>(pEvent =>
          {
            if (pEvent.HasParam<GenericPlayerActionPopup>(0))
            {
              ResetSelectedItem();
              pEvent.Cancel();
            }         
          }));
          pPopup.Open();
        }


        // Remembered so Unselect, OnClickVisit and OnFriendRequestResponse can act on this row
        // later.
        m_pLastSelectedItem = item;
      }
    }

    // Dragging dismisses the menu and the highlight so neither stays attached to a row being
    // scrolled away.
    if (POINTER_INFO.INPUT_EVENT.DRAG == ptr.evt)
    {
      CloseFloatMenu();
      Unselect();
    }
  }

  private void OnClickSearch(ref POINTER_INFO ptr)
  {
    if (Defs.GUI_PRESS_EVENT == ptr.evt)
    {
      VelsaniaAudioList.GetInstance()
                  .Play("Click_Positive");
      CloseFloatMenu();
      Unselect();

      // An empty search field reloads the normal top list instead of searching.
      if (m_txtFieldSearch.Text != string.Empty)
      {        
        SearchPlayer();
      }
      else
      {
        LoadTopPlayers();        
      }

      OnFlurryEventClick(
                                                      "Search");
    }
  }
  

  private void OnClickFindMe(ref POINTER_INFO ptr)
  {
    if (Defs.GUI_PRESS_EVENT == ptr.evt)
    {
      VelsaniaAudioList.GetInstance()
                  .Play("Click_Positive");
      CloseFloatMenu();
      Unselect();

      FindMe();

      OnFlurryEventClick(
                                                      "Find Me");
    }
  }

  private void Unselect()
  {
    if (null != m_pLastSelectedItem)
    {
      m_pLastSelectedItem.SetSelected(false);
      m_pLastSelectedItem = null;
    }
  }

  protected virtual void OnClickEmptyScrollList(ref POINTER_INFO ptr)
  {
    if (Defs.GUI_PRESS_EVENT == ptr.evt)
    {
      // The negative sound plays only when a menu was actually open to close.
      if (m_FloatMenu.IsOpen())
      {
        VelsaniaAudioList.GetInstance()
                    .Play("Click_Negative");
      }

      CloseFloatMenu();
      Unselect();
    }
  }

  protected void OnClickVisit(ref POINTER_INFO ptr)
  {
    if (Defs.GUI_PRESS_EVENT == ptr.evt)
    {
      VelsaniaAudioList.GetInstance()
                  .Play("Click_Positive");
      CloseFloatMenu();

      // The visit target comes from the float menu's data; if that is not a TopPlayersListItem,
      // nothing is loaded.
      if (null != m_FloatMenu &&
          (m_FloatMenu.GetData() as TopPlayersListItem) != null)
      {
        var pTarget = m_FloatMenu.GetData() as TopPlayersListItem;        
      
        GameModeChanger.GetInstance()
                       .LoadVisitor(pTarget.m_iId);
      }

      // Only the highlight is removed here; m_pLastSelectedItem keeps its reference.
      if (null != m_pLastSelectedItem)
      {
        m_pLastSelectedItem.SetSelected(false);
      }
      

      OnFlurryEventClick(
                                                      "Visit");
    }
  }

  /// <summary>
  /// Only the Find Me button gets blockInput toggled; the Search button only changes its visual
  /// state.
  /// </summary>
  private void EnableButtons(bool bEnable)
  {
    if (null != m_btnFindMe)
    {
      m_btnFindMe.blockInput = !bEnable;
    }

    if (bEnable)
    {
      if (null != m_btnFindMe)
      {
        m_btnFindMe.SetControlState(UIButton.CONTROL_STATE.NORMAL);
      }

      if (null != m_btnSearch)
      {
        m_btnSearch.SetControlState(UIButton.CONTROL_STATE.NORMAL);
      }
    }
    else
    {
      if (null != m_btnFindMe)
      {
        m_btnFindMe.SetControlState(UIButton.CONTROL_STATE.DISABLED);
      }

      if (null != m_btnSearch)
      {
        m_btnSearch.SetControlState(UIButton.CONTROL_STATE.DISABLED);
      }
    }
  }

  /// <summary>
  /// Both lists are cleared before the request is sent, so if it fails the screen stays empty with
  /// the buttons re-enabled.
  /// </summary>
  private void LoadTopPlayers()
  {
    EnableButtons(false);
    
    ClearAllLists();

    WebServiceHandler.GetInstance()
                     .RequestPlayerLeaderboard(
                                                                            false,
                                                                            0,
                                                                            MAX_TO_LOAD,
                                                                            OnLoadTopPlayers);
  }

  private void OnLoadTopPlayers(int passed,
                                string act,
                                string result,
                                JsonObjectHelper resultJson)
  {
    if (0 == passed)
    {
      EnableButtons(true);
      return;
    }
    var jsonData = new JsonObjectHelper(result);
    var playersList = jsonData.ToArray();

    // Only the data list needs clearing here, because the scroll list was already cleared when the
    // request was sent.
    ClearPlayerDataList();

    foreach (Hashtable playerData in playersList)
    {
      m_vPlayersList.Add(playerData);
    }

    StopCoroutine("PopulateScrollList");
    StartCoroutine("PopulateScrollList");
  }

  /// <summary>
  /// Spawns one pooled item per row in response order, yielding a frame whenever the timing checker
  /// allows, then restores the buttons.
  /// </summary>
  protected IEnumerator PopulateScrollList()
  {
    VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(10);

    for (int i = 0; i < m_vPlayersList.Count; ++i)
    {
      if (pTimer.MayEndFrame())
      {
        yield return null;
      }

      TopPlayersListItem pItem =
        m_ItensPool.Spawn<TopPlayersListItem>();
      JsonObjectHelper jsonObj = new JsonObjectHelper(m_vPlayersList[i]);

      pItem.Start();
      ParseJsonToItem(jsonObj, ref pItem);
      m_scrollList.AddItemFading(pItem, 0.15f, 0.15f / 0.666666f);
    }

    EnableButtons(true);

    // ActivateLoadMore is empty here and left for subclasses; after a search it is skipped and the
    // searching flag is reset instead.
    if (!m_bIsSearching)
    {
      ActivateLoadMore();
    }
    else
    {
      m_bIsSearching = false;
    }

    if (m_bShowSelf)
    {
      m_bShowSelf = false;
      FocusOnMe();
    }
  }

  protected virtual void ActivateLoadMore()
  {
  }

  /// <summary>
  /// Example: a top row of rank 31 gives m_iOffSetTop 30, so offset 10 and size 20 fetch ranks 11
  /// to 30. Rank 8 gives offset 0 and size 7. Rank 1 gives size 0, so nothing is sent.
  /// </summary>
  private void LoadMoreToTop()
  {
    int iOffSet;
    int iMaxSize;
    if (m_iOffSetTop >= MAX_TO_LOAD_MORE)
    {
      iOffSet = m_iOffSetTop - MAX_TO_LOAD_MORE;
      iMaxSize = MAX_TO_LOAD_MORE;
    }
    else
    {
      iOffSet = 0;
      iMaxSize = m_iOffSetTop;
    }
    // Cleared before sending so Update does not repeat the request every frame. When size is 0 it
    // stays false, which stops top paging.
    m_bGetMoreTop = false;
    if (0 != iMaxSize)
      WebServiceHandler.GetInstance().RequestPlayerLeaderboard(false, iOffSet, iMaxSize, OnLoadMoreToTop);
  }

  private void OnLoadMoreToTop(int passed, string act, string result, JsonObjectHelper resultJson)
  {
    if (0 == passed)
    {
      // A failed request leaves the flag false, so Update stops asking at the top until something
      // sets it true again.
      m_bGetMoreTop = false;
      return;
    }
    var jsonData = new JsonObjectHelper(result);
    var playersList = jsonData.ToArray();

    ClearPlayerDataList();

    foreach (Hashtable playerData in playersList)
      m_vPlayersList.Add(playerData);

    StopCoroutine("PopulateScrollListToTop");
    StartCoroutine("PopulateScrollListToTop");
  }

  protected IEnumerator PopulateScrollListToTop()
  {
    // We wait one frame so that the scroll knows how many items it can show at a time.
    yield return null;

    TopPlayersListItem pItemToFocus = null;
    // The middle visible row is captured before inserting, so the view can be returned to it
    // afterwards.
    IUIListObject pItemFromFocus = m_scrollList.GetVisibleItem(m_scrollList.GetVisibleCount() / 2);
    // Walking backwards and inserting each at index 0 leaves the new rows in response order above
    // the existing ones.
    for (int i = m_vPlayersList.Count - 1; 0 <= i; --i)
    {
      TopPlayersListItem pItem = m_ItensPool.Spawn<TopPlayersListItem>();
      JsonObjectHelper jsonObj = new JsonObjectHelper(m_vPlayersList[i]);

      pItem.Start();
      ParseJsonToItem(jsonObj, ref pItem);

      pItem.SetItemAlpha(0.0f);
      pItem.AnimateFade(0.15f, 0.15f / 0.666666f);

      m_scrollList.InsertItem(pItem, 0);

      if (m_vPlayersList.Count - 1 == i)
      {
        pItemToFocus = pItem;
      }
    }

    // Keeps at most MAX_TO_LOAD rows by dropping rows from the far end.
    RemoveExtrasFromBottom();

    if ((null != pItemToFocus) && (null != pItemFromFocus))
    {
      // A zero-duration scroll back to the captured row keeps the same rows in view after the
      // insert shifted the content.
      m_scrollList.ScrollToItem(pItemFromFocus, 0.0f);
      yield return null;
    }

    m_bGetMoreTop = true;
    m_bGetMoreBottom = true;
  }

  protected void RemoveExtrasFromBottom()
  {
    // Example: 70 rows with MAX_TO_LOAD 50 removes the last 20, always taking the current final
    // index.
    if(m_scrollList.Count > MAX_TO_LOAD)
    {
      int iNumToRemove = m_scrollList.Count - MAX_TO_LOAD;
      for (int i = 0; i < iNumToRemove; ++i)
      {
        m_scrollList.RemoveItem(m_scrollList.Count - 1, true);
      }
    }
  }

  /// <summary>
  /// The offset m_iOffSetBot + 1 equals the last row's rank. Example: last rank 50 gives offset 50,
  /// asking for the 20 rows after it.
  /// </summary>
  protected void LoadMoreToBottom()
  {
    m_bGetMoreBottom = false;
    WebServiceHandler.GetInstance()
                     .RequestPlayerLeaderboard(false,
                                               m_iOffSetBot + 1,
                                               MAX_TO_LOAD_MORE,
                                                                              OnLoadMoreToBottom);    
  }

  private void OnLoadMoreToBottom(int passed,
                                  string act,
                                  string result,
                                  JsonObjectHelper resultJson)
  {
    if (0 == passed)
    {
      // A failed request leaves bottom paging off until a later populate or SetScreen turns it
      // back on.
      m_bGetMoreBottom = false;
      return;
    }

    var jsonData = new JsonObjectHelper(result);
    var playersList = jsonData.ToArray();

    ClearPlayerDataList();

    // These rows go to the coroutine as an argument rather than through m_vPlayersList, which was
    // just cleared.
    List<Hashtable> vTempList = new List<Hashtable>();

    foreach (Hashtable playerData in playersList)
    {
      vTempList.Add(playerData);
    }

    StopCoroutine("PopulateScrollListToBottom");
    // The string form of StartCoroutine passes a single argument, so the rows travel as one array.
    StartCoroutine("PopulateScrollListToBottom", vTempList.ToArray());
  }

  protected IEnumerator PopulateScrollListToBottom(Hashtable[] vPlayerList)
  {
    // We wait one frame so that the scroll knows how many items it can show at a time.
    yield return null;

    TopPlayersListItem pItemToFocus = null;
    IUIListObject pItemFromFocus = m_scrollList.GetVisibleItem(m_scrollList.GetVisibleCount() / 2);
    for (int i = 0; i < vPlayerList.Length; ++i)
    {
      TopPlayersListItem pItem = m_ItensPool.Spawn<TopPlayersListItem>();
      JsonObjectHelper jsonObj = new JsonObjectHelper(vPlayerList[i]);

      pItem.Start();
      ParseJsonToItem(jsonObj, ref pItem);
      m_scrollList.AddItemFading(pItem, 0.15f, 0.15f / 0.666666f);

      if (null == pItemToFocus)
      {
        pItemToFocus = pItem;
      }
    }

    // Trims the oldest rows from the top so the list returns to MAX_TO_LOAD.
    RemoveExtrasFromTop();

    if ((null != pItemToFocus) && (null != pItemFromFocus))
    {
      m_scrollList.ScrollToItem(pItemFromFocus, 0.0f);
      yield return null;
    }

    ActivateLoadMore();
    m_bGetMoreTop = true;
    m_bGetMoreBottom = true;
  }

  /// <summary>
  /// Scans every row and scrolls to each one matching the local player's id; without a break, the
  /// last match decides the final target.
  /// </summary>
  private void FocusOnMe()
  {
    if (m_scrollList.Count > 0)
    {
      for (int i = 0; i < m_scrollList.Count; ++i)
      {
        if (m_scrollList.GetItem(i) as TopPlayersListItem != null)
        {
          TopPlayersListItem pItem = m_scrollList.GetItem(i) as TopPlayersListItem;
          
          if (pItem.m_iId == Player.GetInstance().GetData().GetId())
          {
            m_scrollList.ScrollToItem(pItem, SCROLL_ANIM_DURATION, EZAnimation.EASING_TYPE.CircularInOut);
          }
        }
      }
    }
  }

  /// <summary>
  /// Removes index 0 repeatedly; for example, 65 rows lose their first 15.
  /// </summary>
  private void RemoveExtrasFromTop()
  {
    if(m_scrollList.Count > MAX_TO_LOAD)
    {
      int iExtraRows = m_scrollList.Count - MAX_TO_LOAD;
      for(int i = 0; i < iExtraRows; i++)
      {
        m_scrollList.RemoveItem(0, true);
      }
    }
  }

  /// <summary>
  /// Null-safe: entries are nulled and the list emptied only if Init has created it.
  /// </summary>
  private void ClearPlayerDataList()
  {
    if (null != m_vPlayersList)
    {
      for (int i = 0; i < m_vPlayersList.Count; ++i)
      {
        m_vPlayersList[i] = null;
      }
      m_vPlayersList.Clear();
    }
  }

  private void ClearAllLists()
  {
    ClearPlayerDataList();
    m_scrollList.ClearList(true);
  }

  public override void OnFlurryEventClick(string sButtonType)
  {
    EventsHelper
      .OnUITapped(string.Format("Tpo Players Ranking"), sButtonType);
  }
  
  /// <summary>
  /// A ScrollPosition above 1 or below 0 means the list has been dragged past its end or its start.
  /// </summary>
  protected void Update()
  {
    if (m_scrollList != null)
    {
      if (m_scrollList.ScrollPosition > 1.0f && m_bGetMoreBottom)
      {
        TopPlayersListItem pItem = m_scrollList.GetItem(m_scrollList.Count - 1) as TopPlayersListItem;
        // Example: a last row of rank 50 stores 49, and LoadMoreToBottom then requests offset 50.
        m_iOffSetBot = pItem.m_iRank - 1;
        LoadMoreToBottom();
      }
      else if (m_scrollList.ScrollPosition < 0.0f && m_bGetMoreTop)
      {
        TopPlayersListItem pItem = m_scrollList.GetItem(0) as TopPlayersListItem;
        // Example: a first row of rank 31 stores 30, which LoadMoreToTop turns into offset 10.
        m_iOffSetTop = pItem.m_iRank - 1;
        LoadMoreToTop();
      }
    }
  }

  /// <summary>
  /// Called from the popup-sleep handler registered in OnClickItem; it clears both the highlight
  /// and the reference.
  /// </summary>
  private void ResetSelectedItem()
  {
    if (null != m_pLastSelectedItem)
    {
      m_pLastSelectedItem.SetSelected(false);
      m_pLastSelectedItem = null;
    }
  }

  /// <summary>
  /// Routes messages to the leaderboard debug log category.
  /// </summary>
  protected void Log(string msg)
  {
    WW.debug.log(WW.debug.cat.LEADERBOARD, msg);
  }
}

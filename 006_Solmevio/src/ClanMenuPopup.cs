/*
 * Drives a full-screen clan popup that switches between a clan page, a bank page, war and
 * war-score pages, a create/manage page and a not-in-clan screen. Tab presses, button handlers and
 * server callbacks set m_eCurrentView, usually after saving the old value in m_ePreviousView, and
 * then call UpdateView. UpdateView first hides everything through ClearWindow and then draws the
 * single page that matches the view. The bank, war and war-score pages are built from bundle
 * prefabs on first use and cached; drawing a new bank page destroys the war pages, and drawing a
 * new war page destroys the bank. Waking the popup re-initialises the clan screen, may fetch
 * player data when no clan is known, and then applies the stored tab index.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ClanMenuPopup : BeltaroFullPopup, IChatEventReceiver
{
    private const string RESOURCES_PATH = "Prefabs/Popup/";
    private const string WAR_PREFAB = "ClanWarTab";
    private const string BANK_PREFAB = "ClanBankTab";
    private const string SCORE_PREFAB = "ClanWarScores";
    private const string WAR_LEAGUE_SEARCH_PREFAB = "ClanWarLeagueSearch";

    /// <summary>
    /// Tab indices 0 to 3 in SetCurrentTab map to Clan, Bank, War and WarScores. Management is
    /// entered through the create and manage buttons. None is written before opening so that the
    /// first tab switch always redraws.
    /// </summary>
    public enum ClanMenuView
    {
        None = 0,
        Clan,
        War,
        Bank,
        Management,
        WarLeagueSearch,
        WarScores,
    }

    #region SerializedFields
    [SerializeField] private UIScrollList m_scrollClanRecruit;

    [SerializeField]
    public GameObject[] m_ClanInfoObjects = null; //This ARRAY is to maintain the Contents and the Clanon the 0s

    [SerializeField]
    public GameObject[] m_LeaderClanInfoObjects = null;//ARRAY to maintain the header when you are a leader

    [SerializeField]
    public GameObject[] m_NotInClanContent = null; //Array to Maintain CLAN INFO

    [SerializeField]
    public GameObject[] m_ManagementContent = null;//Array to maintain BACK HEADER

    [SerializeField] private UIButton m_btnBack;
    [SerializeField] private UITiledSprite[] m_Tabs;
    [SerializeField] private ClanManagement m_ClanManagement = null;
    [SerializeField] private NotInClanScreen m_NotInClan = null;
    [SerializeField] private YourClanScreen m_YourClan = null;
    /// <summary>
    /// Created lazily by DrawWar from the war prefab and cached here. It is null until the war page
    /// is first drawn, and null again after a newly built bank page destroys it.
    /// </summary>
    private ClanWarScreen m_ClanWar = null;
    /// <summary>
    /// Created lazily by DrawBank and cached. DrawWar and DrawWarScores destroy it and reset it to
    /// null whenever they have to build their own page.
    /// </summary>
    private ClanBank m_ClanBank = null;

    /// <summary>
    /// Created lazily by DrawWarScores and cached. Only DrawBank destroys it when it builds a bank
    /// page.
    /// </summary>
    private ClanWarScores m_ClanWarScores = null;

    [SerializeField] public ClanIconSelectFloatMenu m_FloatIconSelectMenu = null;

    [SerializeField] private AutoSpriteControlBase m_btnBgInputReceiver = null;
    //Ui to Control the visibility

    [SerializeField] private GameObject m_TabsObject = null;
    #endregion



    #region PRIVATE_DATA
    private const int MAX_LEADER_INVITEMENTS = 5;
    //This pools store the Items used in the prefabs
    private ManagedSpawnPool m_pMemberItemPool = null;
    private ManagedSpawnPool m_pWarItemPool = null;
    private ManagedSpawnPool m_pRecruitItemPool = null;

    //Views of the Popup
    private ClanMenuView m_eCurrentView = ClanMenuView.None;
    /// <summary>
    /// Target of the back button and LoadLastView. SetCurrentTab and the create/manage handlers
    /// store the old view here before switching, and DrawCreateClan and DrawManageClan then
    /// overwrite it with Clan.
    /// </summary>
    private ClanMenuView m_ePreviousView = ClanMenuView.None;

    //Info about the clan
    private Hashtable[] m_pMembersInfo = null;

    //Management View
    bool m_bCreateClan = false; //FALSE = MANAGE BUTTON APPEARS INSTEAD OF CREATE
    bool m_bIsAdminRole = false; //FALSE = NOT CHANGE THE ROLE, NOT KICK, NOT MASS INVITE

    //NOT IN CLAN INFO

    public int m_iManageJoinType = 2;
    /// <summary>
    /// Tab index applied by AfterWake and Open(int): 0 Clan, 1 Bank, 2 War, 3 WarScores.
    /// </summary>
    int m_iCurrentTab = 0;
    Color[] m_vSpriteColor = new Color[3];
    Color[] m_vTextColors = new Color[3];
    SpriteRoot[] m_vActiveSprites = new SpriteRoot[3];
    SpriteText[] m_vActiveTexts = new SpriteText[3];

    [SerializeField] private GameObject m_goClanChatRoot = null;
    [SerializeField] private GameObject m_goPlayerListRoot = null;
    protected Vector3? m_vPlayerListRootStartPosition = null;
    public static readonly bool m_bTest = false;

    #endregion

    public bool m_bDownloadClanData = true;
    public bool m_bDownloadMemberData = true;
    public bool m_bDownloadWarData = true;

    /// <summary>
    /// Per-tab notification flags read by OnSleep. Any true entry keeps the clan notification on
    /// the management menu visible.
    /// </summary>
    private bool[] m_vNotifiedTab = new bool[3] { false, false, false };

    /// <summary>
    /// Static, so the value is shared by every instance of the popup; OnWake sets it to true.
    /// </summary>
    public static bool m_bLoadedSprites = false;

    public YourClanScreen GetClanScreenItem() { return m_YourClan; }
    public NotInClanScreen GetNotInClanScreenItem() { return m_NotInClan; }
    public ClanManagement GetManagementScreenItem() { return m_ClanManagement; }

    public bool HasClan
    {
        // Only clan ids above zero count as membership, so 0 and the -1 written after leaving both
        // read as no clan.
        get { return ClanInfoController.Instance.ClanId > 0; }
    }

    public bool IsClanLeader
    {
        get { return ClanInfoController.Instance.IsClanLeader(Player.ID); }
    }

    public ClanMenuView CurrentView
    {
        get { return m_eCurrentView; }
    }

    public bool IsAdmin
    {
        set { m_bIsAdminRole = value; }
    }

    /// <summary>
    /// Clears the window before wiring the tabs. It stores each tab's array index in its Data so
    /// that OnTabPress can cast it back to the tab number.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Clear everyting
        ClearWindow();

        for (int i = 0; i < m_vNotifiedTab.Length; i++)
        {
            m_vNotifiedTab[i] = false;
        }

        for (int i = 0; i < m_Tabs.Length; i++)
        {
            m_Tabs[i].Data = i;
            m_Tabs[i].SetInputDelegate(OnTabPress);
            m_Tabs[i].SetState((int)UISprite.SpriteState.INSIDE);

            // Exclamation markers are found by child object name, so a marker whose name lacks
            // "exclamation" is not hidden here.
            if (m_Tabs[i].GetComponentsInChildren<SpriteRoot>() != null)
            {
                var root = m_Tabs[i].GetComponentsInChildren<SpriteRoot>();
                for (int j = 0; j < root.Length; j++)
                {
                    if (root[j].gameObject.name.Contains("exclamation"))
                    {
                        root[j].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the view to None first so that the tab switch that follows cannot hit SetCurrentTab's
    /// same-view early return and skip drawing. It then opens on tab 0, the Clan page.
    /// </summary>
    public override void Open()
    {
        m_eCurrentView = ClanMenuView.None;

        if (m_ClanManagement != null)
        {
            m_ClanManagement.SetClanMenu(this);
        }

        if (m_YourClan != null)
        {
            m_YourClan.SetClanMenu(this);
        }

        if (m_NotInClan != null)
        {
            m_NotInClan.SetClanMenu(this);
        }

        m_iCurrentTab = 0;
        Open(0);
    }

    /// <summary>
    /// Re-binds the three child screens to this popup on every call. When the popup is already
    /// open, it runs OnWake directly and applies the tab itself. Otherwise it calls base.Open, and
    /// AfterWake is the member here that applies m_iCurrentTab.
    /// </summary>
    public void Open(int iTabView)
    {
        ClearWindow();
        m_eCurrentView = ClanMenuView.None;
        if (m_ClanManagement != null)
        {
            m_ClanManagement.SetClanMenu(this);
        }

        if (m_YourClan != null)
        {
            m_YourClan.SetClanMenu(this);
        }

        if (m_NotInClan != null)
        {
            m_NotInClan.SetClanMenu(this);
        }


        m_iCurrentTab = iTabView;
        if (!IsOpen())
        {
            // If is not opened, Open!
            base.Open();
        }
        else
        {
            // If it is opened, OnWake (like OnBecomeVisible)
            OnWake();
            SetCurrentTab(m_iCurrentTab);
        }
    }




    /// <summary>
    /// Marks clan, member and war data for download again and closes the icon selection menu, so
    /// each wake starts from a fresh request state.
    /// </summary>
    void InitPlayer()
    {
        Log("PLAYER ClanID:" + Player.GetInstance().GetData().GetClanId());
        m_bDownloadClanData = true;
        m_bDownloadMemberData = true;
        m_bDownloadWarData = true;
        m_FloatIconSelectMenu.Close();
    }

    /// <summary>
    /// Applies the stored tab. Only when that leaves the Clan page showing with in-game chat
    /// enabled does it clear the unread count of the clan chat room.
    /// </summary>
    protected override void AfterWake()
    {
        base.AfterWake();
        SetCurrentTab(m_iCurrentTab);
        if (m_eCurrentView == ClanMenuView.Clan && InGameChat.IsEnabled())
        {
            InGameChatRoom room = InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan);
            if (room != null)
            {
                room.EraseMessageCount(true);
            }
        }
    }

    protected override void OnWake()
    {
        // Runs ClearWindow, m_YourClan.Init and InitPlayer before any data request, so callbacks
        // that arrive later redraw from a reset state.
        DorvenexUtility.RemainPopupTextureGuild();

        //initiatlize everytime that the player clicks, refresh the info
        ClearWindow();
        m_bLoadedSprites = true; //switch to not spawn new textures
        m_YourClan.Init();
        //Clear everything and initialize the aspects of the player

        InitPlayer();

        //Only get the data when there is no clan in the controller
        if (!ClanInfoController.Instance.HasClan() &&
            Player.GetInstance().GetData().GetClanId() < 0)
        {
            // The player-data request is made only when neither the controller nor the player data
            // knows a clan (player id below zero). If no answer arrives within 5 seconds, the
            // timeout closes the loading screen; OnPlayerDataDownloadFinish stops that timeout.
            TimeoutManager.CreateTimeout(
                "GetPlayerDataClan",
                5.0f,
                new CommonDefs.SimpleCommand(OnGetPlayerDataTimeout),
                false);

            WebServiceHandler.GetInstance().RequestPlayerData(OnPlayerDataDownloadFinish);
        }

        // Check chat visibility
        UpdateChatView();

        // The base wake runs last, after the window, download flags and chat layout are set up.
        base.OnWake();
    }

    /// <summary>
    /// On sleep it stops the pending "clanMembers" web timeout. It clears the clan notification
    /// only when no tab is flagged.
    /// </summary>
    protected override void OnSleep()
    {
        base.OnSleep();

        //stop all the timeouts from the websystem
        WebServiceHandler.GetInstance().StopTimeOut("clanMembers");

        // Hide notification only if no view has notification
        bool bChange = true;
        // A single true flag is enough to keep the notification. For example, flags {false, true,
        // false} leave bChange false, so the menu is left as it is.
        for (int i = 0; i < m_vNotifiedTab.Length; i++)
        {
            if (m_vNotifiedTab[i])
            {
                bChange = false;
            }
        }

        if (bChange)
        {
            ManagementMenu menu = PanelControllerBase.GetPanel<ManagementMenu>();
            menu.SetClanNotificationVisible(false, false);
            // The visited flag is stored per player, with the player id appended to the key.
            PlayerPrefsX.SetBool("PlayerVisitedClan" + Player.GetInstance().GetData().GetId(), true);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Cache position
        if (m_goPlayerListRoot != null)
        {
            // Cached once so that SetChatVisible can move the player list back after centring it.
            // It stays null if the root is not assigned.
            m_vPlayerListRootStartPosition = m_goPlayerListRoot.transform.localPosition;
        }

        Vector3 vTabsPosOffset = new Vector3(-97.100f, 0.35000f, -1);
        for (int i = 0; i < m_Tabs.Length; i++)
        {
            // Tabs are laid out left to right with a 4.5 gap. For example, with tabs 60 wide, tab
            // 0 sits at x = -97.1, tab 1 at -32.6 and tab 2 at 31.9, all at z = -1 until
            // SetCurrentTab rewrites z.
            m_Tabs[i].GetTransform().localPosition = vTabsPosOffset + new Vector3((m_Tabs[i].width+4.5f)*i, 0, 0);
        }

        m_NotInClan.SetInputDelegate(OnClickCreateClan, OnClickJoinClan);
        m_btnBack.SetInputDelegate(OnClickBackButton);
        m_btnBgInputReceiver.SetInputDelegate(OnClickBackground);
    }

    /// <summary>
    /// Unhooks the input delegates from the child screens and buttons so those controls no longer
    /// point back at this popup. It then de-initialises and destroys the cached pages that exist.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        m_YourClan.SetClickEmptyList(null);
        m_YourClan.SetInputDelegate(null, null, null, null);
        m_NotInClan.SetInputDelegate(null, null);
        m_btnBgInputReceiver.SetInputDelegate(null);
        m_btnBack.SetInputDelegate(null);

        if (m_ClanWar != null)
        {
            Destroy(m_ClanWar);
            m_ClanWar.DeInit();
        }
        if (m_YourClan != null)
        {
            m_YourClan.DeInit();
        }
        if (m_ClanManagement != null)
        {
            m_ClanManagement.DeInit();
        }
        if (m_ClanBank != null)
        {
            m_ClanBank.DeInit();
        }
        if (m_ClanWarScores != null)
        {
            Destroy(m_ClanWarScores);
        }
    }

    /// <summary>
    /// The hardware back input acts like the on-screen back button only while that button is active
    /// in the hierarchy. Otherwise the base popup handles it.
    /// </summary>
    protected override void OnInputBack()
    {
        if (m_btnBack == null ||
            !m_btnBack.gameObject.activeInHierarchy)
        {
            base.OnInputBack();
            return;
        }
        OnClickBackButton();
    }

    void OnJoinClanResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            return;
        }
    }

    /// <summary>
    /// Handles the server reply to leaving a clan. On failure (passed == 0) it logs and leaves all
    /// state untouched. On success it leaves the chat room, announces the departure, clears the
    /// local clan state and redraws.
    /// </summary>
    public void OnLeaveResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 0)
        {
            Log("Request error" + result);
            return;
        }

        JsonObjectHelper json = new JsonObjectHelper(result);
        // The clan cooldown is read from the "clcd" field, falling back to -1 when the field is
        // absent.
        long iCooldown = json.GetLong("clcd", -1);

        if (InGameChat.GetInstance() != null)
        {
            InGameChat.GetInstance().LeaveClanRoom();
        }

        // Notify
        ClanChatSystemMessagesController.Instance.PlayerName =
            Player.GetInstance().GetData().GetName();
        // PlayerName is assigned first so that the departure message carries the current player's
        // name.
        ClanChatSystemMessagesController.Instance.SendLeftMessage();

        //Management the clear data and update the view
        Player.GetInstance().GetData().SetClanId(-1);
        ClearData();

        // clear chat history
        ChatController.GetInstance().ClearChat(CHAT_ITEM_TYPE.Clan);

        ClanInfoController.Instance.ClearInfo();
        // The cooldown is written after ClearInfo, so it is the last value stored on the
        // controller.
        ClanInfoController.Instance.ClanCooldown = iCooldown;

        // When the view is already Clan, SetCurrentTab(0) returns before redrawing, so the
        // explicit UpdateView is what makes the screen reflect the cleared clan state.
        SetCurrentTab(0);
        UpdateView();

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnLeaveClan);
    }

    /// <summary>
    /// Stops the timeout whether or not the request passed. Clan info is requested only if the
    /// player data now holds a clan id above zero, and the view is redrawn only when that request
    /// reports php_pass == 1.
    /// </summary>
    void OnPlayerDataDownloadFinish(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        TimeoutManager.StopTimeout("GetPlayerDataClan");
        if (Player.GetInstance().GetData().GetClanId() > 0)
        {
            ClanInfoController.Instance.RequestClanInfo(
                Player.GetInstance().GetData().GetClanId(),
                (php_pass, php_action, php_result, new_resultJson) =>
                {
                    if (php_pass == 1)
                    {
                        UpdateView();
                    }
                });
        }
    }

    void OnGetPlayerDataTimeout()
    {
        LoadingScreen.CloseLoading();
    }

    protected override void OnClickCloseButton()
    {
        base.OnClickCloseButton();
        Close();
    }

    /// <summary>
    /// Reacts only to press events. Switching tabs needs an int tab index, which Start stores, and
    /// a player clan id above zero; any other press just plays the negative sound.
    /// </summary>
    void OnTabPress(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            //If you are not in a clan you can only play join or create button
            if (((IEZDragDrop)ptr.targetObj).Data is int &&
                Player.GetInstance().GetData().GetClanId() > 0)
            {
                VelsaniaAudioList.GetInstance().Play("Click_Positive");

                int iTab = (int)((IEZDragDrop)ptr.targetObj).Data;

                SetCurrentTab(iTab);

            }
            else
            {
                VelsaniaAudioList.GetInstance().Play("Click_Negative");
            }
        }
    }

    void OnClickBackButton(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {


            OnClickBackButton();
        }
    }


    /// <summary>
    /// Returns to m_ePreviousView and hides the back button. Sprites of the icon menu are cleared
    /// only when leaving the management page, and the pending "joinRequestList" timeout is stopped.
    /// </summary>
    protected void OnClickBackButton()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        if (m_ePreviousView == ClanMenuView.Management)
        {
            m_FloatIconSelectMenu.ClearSprites();
        }
        m_eCurrentView = m_ePreviousView;
        m_btnBack.gameObject.SetActive(false);
        UpdateView();
        WebServiceHandler.GetInstance().StopTimeOut("joinRequestList");

        if (GetCloseButton() != null)
        {
        }
    }

    void OnClickCreateClan(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");

            //Check the user has the ThORIUM NEEDED TO CREATE THE CLAN
            if (Player.GetInstance().GetData().GetThorium() < WebServiceHandler.GetInstance().m_ServerDefs.GetCreateClanFee())
            {
                ResourcePurchasePopup pop = UIPopupManager.OpenPopup<ResourcePurchasePopup>();
                pop.SetNeededResource(RESOURCE_TYPE.Thorium,
                    WebServiceHandler.GetInstance().m_ServerDefs.GetCreateClanFee() -
                    Player.GetInstance().GetData().GetThorium(),
                    OnCreateClanClickBuyResource);
                pop.ForceServerSync = true;
                pop.SetPurpose("Clan");
                pop.Open();
            }
            else
            {
                // BOOOT TO THE MANAGE MENU WITH AN TRIGGER FOR CREATE CLAN

                Log("OnClickCreateClan");
                // With enough Thorium, it goes straight to the management page in create mode;
                // m_bCreateClan makes UpdateView pick DrawCreateClan.
                m_bCreateClan = true;
                m_ePreviousView = m_eCurrentView;
                m_eCurrentView = ClanMenuView.Management;
                UpdateView();
            }
            // Notify
            OnAnalyticsEventClick("Create Clan");
        }
    }

    /// <summary>
    /// Callback from the purchase popup. It leaves the popup in the same state as the direct create
    /// path in OnClickCreateClan.
    /// </summary>
    void OnCreateClanClickBuyResource()
    {
        m_bCreateClan = true;
        m_ePreviousView = m_eCurrentView;
        m_eCurrentView = ClanMenuView.Management;
        UpdateView();
    }

    void OnClickJoinClan(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            ClanJoinListPopup popup = UIPopupManager.GetPopup<ClanJoinListPopup>(false);
            popup.Open();
            //Notify
            OnAnalyticsEventClick("Join Clan");

        }
    }

    public void OnClickManage(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            Log("OnClickManage");
            // Clearing m_bCreateClan makes UpdateView draw the manage page for the existing clan
            // instead of the create form.
            m_bCreateClan = false;
            m_ePreviousView = m_eCurrentView;
            m_eCurrentView = ClanMenuView.Management;
            UpdateView();

            // Notify
            OnAnalyticsEventClick("Manage");
        }
    }

    /// <summary>
    /// Pressing the background only closes the icon selection menu when it is open, with a negative
    /// click sound. Otherwise the press does nothing.
    /// </summary>
    public void OnClickBackground(ref POINTER_INFO ptr)
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            if (m_FloatIconSelectMenu.IsOpen())
            {
                VelsaniaAudioList.GetInstance().Play("Click_Negative");
                m_FloatIconSelectMenu.Close();
            }
        }
    }

    /// <summary>
    /// Same closing rule as the background, but it triggers on a tap over the empty scroll list and
    /// plays no sound.
    /// </summary>
    public void OnClickEmptyScrollList(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            if (m_FloatIconSelectMenu.IsOpen())
            {
                m_FloatIconSelectMenu.Close();
            }
        }
    }



    protected void OnClickInfo()
    {

        VelsaniaAudioList.GetInstance().Play("Click_Positive");
        DorvenexUtility.ShowInfoPopup(Lokaki.GetText(1203), Lokaki.GetText(1203), Lokaki.GetText(1202));
    }


    /// <summary>
    /// Highlights the chosen tab, records the previous view and switches the view for indices 0 to
    /// 3; any other valid index keeps the current view but still redraws. iIndex must be inside
    /// m_Tabs, or indexing throws before any view change.
    /// </summary>
    public void SetCurrentTab(int iIndex)
    {
        if (m_TabsObject != null)
        {
            m_TabsObject.SetActive(true);
        }
        //Cleanevery tabs
        for (int i = 0; i < m_Tabs.Length; i++)
        {
            m_Tabs[i].SetState((int)UISprite.SpriteState.INSIDE);
            Vector3 vTabsPosOffset = m_Tabs[i].GetTransform().localPosition;
            // Every tab is pushed back to z = 0 and shown, with its exclamation markers hidden.
            m_Tabs[i].GetTransform().localPosition = new Vector3(vTabsPosOffset.x, vTabsPosOffset.y, 0);

            m_Tabs[i].gameObject.SetActive(true);

            if (m_Tabs[i].GetComponentsInChildren<SpriteRoot>() != null)
            {
                var root = m_Tabs[i].GetComponentsInChildren<SpriteRoot>();
                for (int j = 0; j < root.Length; j++)
                {
                    if (root[j].gameObject.name.Contains("exclamation"))
                    {
                        root[j].gameObject.SetActive(false);
                    }
                }
            }
        }

        Vector3 vTabPosOffset = m_Tabs[iIndex].GetTransform().localPosition;
        m_Tabs[iIndex].SetState((int)UISprite.SpriteState.IDLE);
        // Only the selected tab gets the IDLE state and z = -1, which places it in front of the
        // others.
        m_Tabs[iIndex].GetTransform().localPosition = new Vector3(vTabPosOffset.x, vTabPosOffset.y, -1);

        //This section  setup the popup to refresh the data again

        m_ePreviousView = m_eCurrentView;
        // The previous view is saved before the same-view check, so pressing the active tab makes
        // both fields equal. For example, on Clan, tab 0 leaves previous = Clan and returns
        // without analytics or a redraw.
        switch (iIndex)
        {
            case 0:
                if (m_eCurrentView == ClanMenuView.Clan)
                {
                    return;
                }
                m_eCurrentView = ClanMenuView.Clan;
                break;

            case 1:
                if (m_eCurrentView == ClanMenuView.Bank)
                {
                    return;
                }
                m_eCurrentView = ClanMenuView.Bank;
                break;

            case 2:
                if (m_eCurrentView == ClanMenuView.War)
                {
                    return;
                }
                m_eCurrentView = ClanMenuView.War;

                break;

            case 3:
                if (m_eCurrentView == ClanMenuView.WarScores)
                {
                    return;
                }
                m_eCurrentView = ClanMenuView.WarScores;

                break;
        }

        // The analytics label is the enum name of the new view, for example "Bank" for tab 1.
        OnAnalyticsEventClick(m_eCurrentView.ToString());

        UpdateView();
    }

    /// <summary>
    /// Restores the saved view without updating m_ePreviousView, so calling it twice in a row shows
    /// the same page.
    /// </summary>
    public void LoadLastView()
    {
        Log("Loading last view:" + m_ePreviousView);
        m_eCurrentView = m_ePreviousView;
        UpdateView();
    }

    /// <summary>
    /// Every draw starts from ClearWindow. None, and any view with no branch here, therefore leaves
    /// just the cleared window with the tabs.
    /// </summary>
    public void UpdateView()
    {
        //only Create the Clan and manage are not in the array of the tabs
        ClearWindow();

        if (m_eCurrentView == ClanMenuView.Clan)
        {
            DrawClan();
        }

        if (m_eCurrentView == ClanMenuView.Bank)
        {
            DrawBank();
        }

        if (m_eCurrentView == ClanMenuView.War)
        {
            DrawWar();
        }

        if (m_eCurrentView == ClanMenuView.Management)
        {
            if (m_bCreateClan)
            {
                DrawCreateClan();
            }
            else
            {
                DrawManageClan();
            }
        }

        if (m_eCurrentView == ClanMenuView.WarScores)
        {
            DrawWarScores();
        }
    }


    /// <summary>
    /// Uses the controller's clan state, not the player data. With a clan it shows both the clan
    /// info objects and the leader header objects, then fills m_YourClan.
    /// </summary>
    private void DrawClan()
    {
        Log("Draw Clan:" + !ClanInfoController.Instance.HasClan());
        if (!ClanInfoController.Instance.HasClan())
        {
            DrawNotInClan();
        }
        else
        {
            for (int i = 0; i < m_ClanInfoObjects.Length; i++)
            {
                m_ClanInfoObjects[i].SetActive(true);
            }

            for (int i = 0; i < m_LeaderClanInfoObjects.Length; i++)
            {
                m_LeaderClanInfoObjects[i].SetActive(true);
            }
            //Send a notification show with the specific data
            m_YourClan.SetScreen();
        }
    }

    /// <summary>
    /// Without a clan it falls back to the not-in-clan screen. A cached bank page is just re-shown
    /// and refreshed.
    /// </summary>
    private void DrawBank()
    {
        if (!ClanInfoController.Instance.HasClan())
        {
            DrawNotInClan();
            return;
        }


        if (m_ClanBank != null)
        {
            m_ClanBank.gameObject.SetActive(true);
            m_ClanBank.SetScreen();
        }
        else
        {
            // Building a new bank page first destroys any cached war and war-score pages, so a
            // freshly built bank never coexists with them.
            if (m_ClanWar != null)
            {
                Destroy(m_ClanWar.gameObject);
                m_ClanWar = null;
            }

            if (m_ClanWarScores != null)
            {
                Destroy(m_ClanWarScores.gameObject);
                m_ClanWarScores = null;
            }

            // The prefab is parented to the popup with unit scale and zero offset so that it sits
            // in the popup's own space. It is cached only if it carries a ClanBank, so otherwise
            // the next draw loads it again.
            GameObject prefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, BANK_PREFAB);
            GameObject go = (GameObject)Instantiate(prefab);
            ClanBank clanbank = go.GetComponent<ClanBank>();
            if (clanbank != null)
            {
                clanbank.transform.parent = transform;
                clanbank.transform.localScale = Vector3.one;
                clanbank.transform.localPosition = Vector3.zero;
                clanbank.SetClanMenu(this);
                clanbank.Init();
                clanbank.SetScreen();
                m_ClanBank = clanbank;
            }
        }


    }

    /// <summary>
    /// Mirrors DrawBank for the war page. It destroys only the bank when building, so the war and
    /// war-score pages can both stay cached.
    /// </summary>
    private void DrawWar()
    {
        if (!ClanInfoController.Instance.HasClan())
        {
            DrawNotInClan();
            return;
        }


        if (m_ClanWar != null)
        {
            m_ClanWar.gameObject.SetActive(true);
            m_ClanWar.Open();
        }
        else
        {

            if (m_ClanBank != null)
            {
                Destroy(m_ClanBank.gameObject);
                m_ClanBank = null;
            }

            GameObject prefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, WAR_PREFAB);
            GameObject go = (GameObject)Instantiate(prefab);
            ClanWarScreen clanwar = go.GetComponent<ClanWarScreen>();
            if (clanwar != null)
            {
                clanwar.transform.parent = transform;
                clanwar.transform.localScale = Vector3.one;
                clanwar.transform.localPosition = Vector3.zero;
                clanwar.SetClanMenu(this);
                clanwar.Init();
                clanwar.Open();
                m_ClanWar = clanwar;
            }
        }
    }

    /// <summary>
    /// Hides the tab bar and every tab, then shows the not-in-clan content.
    /// </summary>
    private void DrawNotInClan()
    {
        if (m_TabsObject != null)
        {
            m_TabsObject.SetActive(false);
        }
        Log("Not in a clan");

        ClearWindow();
        //This can be the most importaint information so that the user does not miss it
        for (int i = 0; i < m_NotInClanContent.Length; i++)
        {
            if (m_NotInClanContent[i] != null)
            {
                m_NotInClanContent[i].gameObject.SetActive(true);
            }
        }

        for (int i = 0; i < m_Tabs.Length; i++)
        {
            if (m_Tabs[i] != null)
            {
                m_Tabs[i].gameObject.SetActive(false);
            }
        }
        // The first SetScreen argument is true when the main hall is below the level the server
        // requires for creating a clan. For example, with level 2 against a requirement of 3, it
        // passes true; the server fee is passed in both cases.
        if (BuildingsInfoManager.GetInstance().GetMainHallLevel(false) <
                WebServiceHandler.GetInstance().m_ServerDefs.GetRequiredAnthillLevelForClanCreation())
        {
            m_NotInClan.SetScreen(true,
                WebServiceHandler.GetInstance().m_ServerDefs.GetCreateClanFee());
        }
        else
        {
            m_NotInClan.SetScreen(false,
                WebServiceHandler.GetInstance().m_ServerDefs.GetCreateClanFee());
        }
    }

    /// <summary>
    /// Shows the management content and the back button with the tabs hidden, in create mode with
    /// index 0. Setting the previous view to Clan afterwards makes the back button return to the
    /// clan page.
    /// </summary>
    private void DrawCreateClan()
    {
        ClearWindow();
        m_btnBack.gameObject.SetActive(true);
        for (int i = 0; i < m_ManagementContent.Length; i++)
        {
            if (m_ManagementContent[i] != null)
            {
                m_ManagementContent[i].gameObject.SetActive(true);
            }
        }

        for (int i = 0; i < m_Tabs.Length; i++)
        {
            m_Tabs[i].gameObject.SetActive(false);
        }

        m_ClanManagement.SetScreen(true, 0);
        m_ePreviousView = ClanMenuView.Clan;
    }

    private void DrawManageClan()
    {
        ClearWindow();
        m_btnBack.gameObject.SetActive(true);
        for (int i = 0; i < m_ManagementContent.Length; i++)
        {
            if (m_ManagementContent[i] != null)
            {
                m_ManagementContent[i].gameObject.SetActive(true);
            }
        }

        for (int i = 0; i < m_Tabs.Length; i++)
        {
            m_Tabs[i].gameObject.SetActive(false);
        }

        // The controller's join type is shifted down by one. For example, join type 2 is passed as
        // index 1.
        m_ClanManagement.SetScreen(false, ClanInfoController.Instance.ClanJoinType - 1);
        m_ePreviousView = ClanMenuView.Clan;
    }

    /// <summary>
    /// Hides all pages, headers, management and not-in-clan content and the back button, and closes
    /// the icon menu. Tab visibility follows the player data's HasClan, while the draw methods
    /// check the controller's clan state.
    /// </summary>
    private void ClearWindow()
    {
        m_FloatIconSelectMenu.Close();

        if (m_ClanWar != null)
        {
            m_ClanWar.gameObject.SetActive(false);
        }
        if (m_ClanBank != null)
        {
            m_ClanBank.gameObject.SetActive(false);
        }
        if (m_ClanWarScores != null)
        {
            m_ClanWarScores.gameObject.SetActive(false);
        }
        for (int i = 0; i < m_ClanInfoObjects.Length; i++)
        {
            if (m_ClanInfoObjects[i] != null && m_ClanInfoObjects[i].gameObject.activeInHierarchy)
            {
                m_ClanInfoObjects[i].SetActive(false);
            }
        }

        for (int i = 0; i < m_LeaderClanInfoObjects.Length; i++)
        {
            if (m_LeaderClanInfoObjects[i] != null && m_LeaderClanInfoObjects[i].gameObject.activeInHierarchy)
            {
                m_LeaderClanInfoObjects[i].SetActive(false);
            }
        }

        for (int i = 0; i < m_ManagementContent.Length; i++)
        {
            if (m_ManagementContent[i] != null && m_ManagementContent[i].gameObject.activeInHierarchy)
            {
                m_ManagementContent[i].SetActive(false);
            }
        }

        for (int i = 0; i < m_NotInClanContent.Length; i++)
        {
            if (m_NotInClanContent[i] != null && m_NotInClanContent[i].gameObject.activeInHierarchy)
            {
                m_NotInClanContent[i].SetActive(false);
            }
        }
        m_btnBack.gameObject.SetActive(false);
        for (int i = 0; i < m_Tabs.Length; i++)
        {
            m_Tabs[i].gameObject.SetActive(Player.GetInstance().GetData().HasClan());
        }
    }

    private void ClearData()
    {

    }

    void Log(string msg)
    {
        WW.debug.log(WW.debug.cat.Ultimate_Track, msg);
    }

    public void SetTabNotifications(int iTab, bool bNotify)
    {
        if (m_Tabs[iTab].GetComponentsInChildren<SpriteRoot>() != null)
        {
            var root = m_Tabs[iTab].GetComponentsInChildren<SpriteRoot>(true);
            for (int j = 0; j < root.Length; j++)
            {
                if (root[j].gameObject.name.Contains("exclamation"))
                {
                    return;
                }
            }
        }
    }



    /// <summary>
    /// Same pattern as DrawWar. It destroys only the bank page when building, and it caches the
    /// scores page whenever the prefab carries ClanWarScores.
    /// </summary>
    void DrawWarScores()
    {
        if (!ClanInfoController.Instance.HasClan())
        {
            DrawNotInClan();
            return;
        }


        if (m_ClanWarScores != null)
        {
            m_ClanWarScores.gameObject.SetActive(true);
            m_ClanWarScores.Open();
        }
        else
        {

            if (m_ClanBank != null)
            {
                Destroy(m_ClanBank.gameObject);
                m_ClanBank = null;
            }

            GameObject prefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, SCORE_PREFAB);
            GameObject go = (GameObject)Instantiate(prefab);
            ClanWarScores clanwarscores = go.GetComponent<ClanWarScores>();
            if (clanwarscores != null)
            {
                clanwarscores.transform.parent = transform;
                clanwarscores.transform.localScale = Vector3.one;
                clanwarscores.transform.localPosition = Vector3.zero;
                m_ClanWarScores = clanwarscores;
                m_ClanWarScores.Init();
                m_ClanWarScores.Open();
            }
        }
    }


    public void OnAnalyticsEventClick(string sButtonType)
    {
        EventsHelper.OnUITapped("Clan Popup", sButtonType);
    }

    #region IChatEventReceiver implementation
    /// <summary>
    /// Forwards chat items to the clan screen only while the popup is open and the item's type
    /// includes the Clan flag.
    /// </summary>
    public void OnChatItemAdded(ChatController.ChatItem pChatItem)
    {
        if (IsOpen() && pChatItem.GetChatType().Has(CHAT_ITEM_TYPE.Clan))
        {
            GetClanScreenItem().AddChatItem(pChatItem);
        }
    }
    #endregion

    /// <summary>
    /// Chat shows only when the chat instance exists, is enabled and has clan chat enabled. Any
    /// missing condition hides it.
    /// </summary>
    public void UpdateChatView()
    {
        bool bShow = false;
        if (InGameChat.HasInstance() &&
            InGameChat.IsEnabled() &&
            InGameChat.GetInstance().IsClanEnabled())
        {
            bShow = true;
        }

        SetChatVisible(bShow);
    }

    /// <summary>
    /// Does nothing unless both roots are assigned. Because Awake caches the list position whenever
    /// the list root is set, the cached value is present when it is read here.
    /// </summary>
    public void SetChatVisible(bool bVisible)
    {
        if (m_goClanChatRoot == null ||
            m_goPlayerListRoot == null)
        {
            return;
        }

        if (bVisible)
        {
            m_goClanChatRoot.SetActive(true);
            m_goPlayerListRoot.transform.localPosition = m_vPlayerListRootStartPosition.Value; 
        }
        else
        {
            m_goClanChatRoot.SetActive(false);
            Vector3 v = m_goPlayerListRoot.transform.localPosition;
            // With chat hidden, the player list keeps its y and z but moves to x = 0. For example,
            // a list cached at (120, 5, 0) moves to (0, 5, 0) and returns to (120, 5, 0) when chat
            // is shown again.
            v.x = 0.0f;
            m_goPlayerListRoot.transform.localPosition = v;
        }
    }
}

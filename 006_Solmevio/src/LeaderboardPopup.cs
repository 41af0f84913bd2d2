/*
 * Full-screen popup with four tabs that switch among tournament, clan, player and friend
 * leaderboards. Tab indices 0 to 3 map to Tournament, Clans, Players and Friends, which is not the
 * enum order. SetCurrentTab(LeaderboardView) translates a view into m_iTabToOpen, and
 * SetCurrentTab(int) translates back while highlighting the tab. OnWake applies the stored or
 * default index, and UpdateView rebuilds the screens only when the view changed. OnSleep resets
 * the stored index, so the next wake uses the default unless Open(LeaderboardView) sets another
 * tab.
 */
using Dorvenex.GUI.Leaderboards;
using UnityEngine;

//===============================================================
// Head
//===============================================================
public class LeaderboardPopup : BeltaroFullPopup
{
	//=====================================
	// Classes
	//=====================================
	public enum LeaderboardView
	{
		None,
		Clans,				// 1 == Clan View
		Players,	  		// 2 == Player View
		Friends,			// 3 == Friends View
		Tournament
	}

	//====================================
	// Private vars
	//====================================
	private LeaderboardView m_eLastView;
	private LeaderboardView m_eCurrentView;

	//=====================================
	// Serialized
	//=====================================
	[SerializeField] private UITiledSprite[] m_Tabs; // Tabs containers
	[SerializeField] private TopClansLeaderboard m_TopClans;
	[SerializeField] private TopPlayersScreen	 m_TopPlayers;
	[SerializeField] private TopFriendsScreen	 m_TopFriends;
	[SerializeField] private TournamentScreen	 m_pTournamentScreen;
	[SerializeField] private SpawnPool m_TopClanItemPool;
	[SerializeField] private SpawnPool m_TopPlayersItemPool;
	[SerializeField] private GameObject[] m_ScreenObjs;
	[SerializeField] private GameObject m_pScrollList;
	CommonDefs.SimpleCommand delOnclose;
	/// <summary>
	/// Lets Start run once even though Open(LeaderboardView) also calls it directly.
	/// </summary>
	protected bool m_bStarted = false;
	/// <summary>
	/// Tab index for the next OnWake; a negative value means GetDefaultOpenTabIndex is used.
	/// </summary>
	protected int m_iTabToOpen = -1; // -1 ~ 3

	//===============================================================
	// Unity Override Functions
	//===============================================================
	protected int GetDefaultOpenTabIndex()
	{
		// Before the alliance tutorial is done, the Players tab (2) is the default; without
		// tournaments the default is Clans (1), and otherwise it is Tournament (0).
		if(!TutorialBattleSave.IsAllianceCompleted())
		{
			return 2;
		}

		if(!ShowTournament())
		{
			return 1;
		}
		return 0;
	}
	protected override void Start()
	{
		if(m_bStarted)
			return;
		m_bStarted = true;

		base.Start();

		// Because of this seed, the first UpdateView always rebuilds the chosen tab.
		m_eCurrentView = LeaderboardView.None;

		// Setup buttons tabs
		for (int i = 0; i < m_Tabs.Length; ++i)
		{
			m_Tabs[i].Data = i; // Define gameData as i! 0, 1, 2 and 3, respectively.
			m_Tabs[i].SetInputDelegate(OnTabPress);
		}

		m_TopPlayers.Init();
		m_TopFriends.Init();
		DisableUnavailables();
	}
	private void DisableUnavailables()
	{
		// Hides the tabs that GetDefaultOpenTabIndex would not pick: Tournament and Clans before
		// the alliance tutorial, and Tournament alone when tournaments are disabled.
		if(!TutorialBattleSave.IsAllianceCompleted())
		{
			m_Tabs[0].gameObject.SetActive(false);
			m_Tabs[1].gameObject.SetActive(false);
		}
		else if(!ShowTournament())
		{
			m_Tabs[0].gameObject.SetActive(false);
		}
	}
	protected bool ShowTournament()
	{
		return WebServiceHandler.GetInstance().m_ServerDefs.IsTournamentLeaderboardsEnabled();
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Each sub-screen is shut down here, with DeInit for the two that Start initialised.
		m_TopClans.Close();
		m_TopPlayers.DeInit();
		m_TopFriends.DeInit();
		m_pTournamentScreen.Close();

	}
	protected override void OnWake()
	{
		base.OnWake();
		// No tab was requested, so the default index is used.
		if(m_iTabToOpen < 0)
		{
			m_iTabToOpen = GetDefaultOpenTabIndex();
		}
		SetCurrentTab(m_iTabToOpen);
		UpdateView();
		// Runs on each wake so that tab availability follows the current tutorial state and
		// tournament flag.
		DisableUnavailables();
	}
	protected override void Awake()
	{
		base.Awake();
	}
	protected override void OnSleep()
	{
		base.OnSleep();
		m_iTabToOpen = GetDefaultOpenTabIndex();
	}

	//===============================================================
	// Public Functions
	//===============================================================
	public void Open(LeaderboardView eTab)
	{
		Start();
		// Only stores the tab index; SetCurrentTab(int) and UpdateView in OnWake select and show
		// the tab.
		SetCurrentTab(eTab);
		Open();
	}


	//===============================================================
	// Protected and Private Functions
	//===============================================================

	//============================================
	// Update Panel
	//============================================
	private void UpdateView()
	{
		// Reselecting the tab already shown does nothing, because SetCurrentTab(int) then records
		// the same view as both last and current. Example: a first wake moves None to Players and
		// builds it, while a later wake onto Players again leaves the screens as they are.
		if (m_eCurrentView != m_eLastView)
		{
			// Deactivates every object in m_ScreenObjs before the chosen case re-enables what it
			// needs.
			ClearWindow();
			switch(m_eCurrentView)
			{
				case LeaderboardView.Clans:
					m_TopFriends.gameObject.SetActive( false );
					m_TopPlayers.gameObject.SetActive( false );
					// Only the Players and Friends views use the shared scroll list.
					m_pScrollList.SetActive(false);
					m_TopClans.Open();
					m_pTournamentScreen.Close();
					break;
				case LeaderboardView.Players:
					m_pScrollList.SetActive(true);
					m_TopFriends.gameObject.SetActive( false );
					m_TopPlayers.gameObject.SetActive( true );
					m_TopClans.Close();
					m_pTournamentScreen.Close();
					m_TopPlayers.SetScreen();

					break;
				case LeaderboardView.Friends:
					m_pScrollList.SetActive(true);
					m_TopFriends.gameObject.SetActive( true );
					m_TopPlayers.gameObject.SetActive( false );
					m_TopClans.Close();
					m_pTournamentScreen.Close();
					m_TopFriends.SetScreen();
					break;
				case LeaderboardView.Tournament:
					m_pScrollList.SetActive(false);
					m_TopFriends.gameObject.SetActive(false);
					m_TopPlayers.gameObject.SetActive(false);
					m_TopClans.Close();
					m_pTournamentScreen.Open();
					break;
			}
		
		}
	}


	private void ClearWindow()
	{
		// Turn OFF all screens
		
		for (int i = 0; i < m_ScreenObjs.Length; ++i)
		{	
			if(m_ScreenObjs[i].activeInHierarchy)
			{
				m_ScreenObjs[i].SetActive(false);
			}
		}
	}

	// Click the tab button, this GUI function is shared between the tabs
	private void OnTabPress (ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			// Set Active Tab ID
			if(ptr.targetObj.Data is int)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				// Update Pages
				int iTabIndex = (int)ptr.targetObj.Data;
				SetCurrentTab(iTabIndex);
				UpdateView();
			}
			else
			{
				VelsaniaAudioList.GetInstance().Play("Click_Negative");
			}
		}
	}

	protected void SetCurrentTab(LeaderboardView eTab)
	{
		// None leaves m_iTabToOpen unchanged, so OnWake falls back to the stored or default index.
		if (eTab != LeaderboardView.None)
		{
			switch(eTab)
			{
				case LeaderboardView.Tournament:
					m_iTabToOpen = 0;
				break;
				case LeaderboardView.Clans:
					m_iTabToOpen = 1;
				break;
				case LeaderboardView.Players:
					m_iTabToOpen = 2;
				break;
				case LeaderboardView.Friends:
					m_iTabToOpen = 3;
				break;
			}
		}
	}

	private void SetCurrentTab(int iIndex)
	{
		for (int i = 0; i < m_Tabs.Length; ++i)
		{
			// Every tab is reset to state 1 at z 0, and then the chosen one gets state 0 and z -1;
			// iIndex must be a valid index into m_Tabs.
			m_Tabs[i].SetState(1);
			Vector3 vPos = m_Tabs[i].GetTransform().localPosition;
			m_Tabs[i].GetTransform().localPosition = new Vector3(vPos.x, vPos.y, 0);
		}
		Vector3 pOldPos = m_Tabs[iIndex].GetTransform().localPosition;
		m_Tabs[iIndex].SetState(0);
		m_Tabs[iIndex].GetTransform().localPosition = new Vector3(pOldPos.x, pOldPos.y, -1);		

		// The old view is kept so UpdateView can tell whether anything changed; an index outside 0
		// to 3 keeps the current view.
		m_eLastView = m_eCurrentView;
		switch(iIndex)
		{
			case 0:
				m_eCurrentView = LeaderboardView.Tournament;
			break;
			case 1:
				m_eCurrentView = LeaderboardView.Clans;
			break;
			case 2:
				m_eCurrentView = LeaderboardView.Players;
				break;
			case 3:
				m_eCurrentView = LeaderboardView.Friends;
				break;
		}
		// Reports the view's name, such as "Clans", as the tapped button.
		OnFlurryEventClick(m_eCurrentView.ToString());
	}

	//============================================
	// Flurry Event Click
	//============================================
	public void OnFlurryEventClick(string sButtonType)
	{
		EventsHelper.OnUITapped("Ranking", sButtonType);
	}

	public void SetTabInputEnabled(bool bEnabled)
	{
		for(int i = 0; i < m_Tabs.Length; ++i)
		{
			// blockInput is set on every tab, so the whole tab row is enabled or disabled
			// together.
			m_Tabs[i].blockInput = !bEnabled;
		}
	}
}

/*
 * Lets the player pick message receivers. A name search on the leaderboard service or a request
 * for the player's clan members fills a pooled list of InboxPlayerItem rows, which the player
 * checks one by one or with the all, none and invert controls. Both searches store raw hashtables,
 * then the PopulateList coroutine builds rows from them, skipping the local player, and pre-checks
 * anyone already in the manager's receiver list. Search buttons stay disabled while a request
 * runs. Continue writes the check states into InboxManager's receivers and opens the compose
 * screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InboxSearch : InboxContentBase
{
	/// <summary>
	/// Chooses the JSON shape PopulateList reads: flat player_id, player_name and clan fields for
	/// NORMAL, a nested "player" table with id and name for CLAN.
	/// </summary>
	private enum SearchType
	{
		NORMAL,
		CLAN,
	}

	/// <summary>
	/// Stored in each selection sprite's Data in Awake so one handler can tell the three apart.
	/// </summary>
	public enum SelectionType
	{
		ALL,
		NONE,
		INVERT,
	}

	[SerializeField] private UIButton m_btnMyClan = null;
	[SerializeField] private UIButton m_btnSearchFriends = null;
	[SerializeField] private UIButton m_btnContinue = null;

	[SerializeField] private UISimpleSprite m_imgAllSelection = null;
	[SerializeField] private UISimpleSprite m_imgNoneSelection = null;
	[SerializeField] private UISimpleSprite m_imgInvertSelection = null;
	[SerializeField] private UITextField m_textfieldSearch = null;

	[SerializeField] private SpawnPool m_pInboxPlayerItemPool = null;
	[SerializeField] private UIScrollList m_scrollList = null;
	/// <summary>
	/// Replaced with a new list in Awake.
	/// </summary>
	[SerializeField] private List<InboxPlayerItem> m_lPlayersFound = null;

	[SerializeField] private InboxManager m_pInboxManager = null;
	[SerializeField] private SpriteText m_labelSearchMessage = null;

	/// <summary>
	/// Raw search results waiting for PopulateList; cleared together with the rows.
	/// </summary>
	private List<Hashtable> m_lPlayersFoundHashDatas = null;

	/// <summary>
	/// Set when a request is sent and read by PopulateList once the reply arrives.
	/// </summary>
	private SearchType m_eSearchType = SearchType.NORMAL;

	private void Awake()
	{
		m_imgAllSelection.SetInputDelegate( OnClickSelectionType );
		m_imgNoneSelection.SetInputDelegate( OnClickSelectionType );
		m_imgInvertSelection.SetInputDelegate( OnClickSelectionType );

		m_imgAllSelection.Data = SelectionType.ALL;
		m_imgNoneSelection.Data = SelectionType.NONE;
		m_imgInvertSelection.Data = SelectionType.INVERT;

		m_lPlayersFound = new List<InboxPlayerItem>();
		m_lPlayersFoundHashDatas = new List<Hashtable>();

		// The clan button is enabled only if the local player has a clan.
		CheckActivateMyClanButton();
	}

	public void Show()
	{
		this.gameObject.SetActive( true );
		ResetSearch();
		DorvenexUtility.SetupTextFieldForName( m_textfieldSearch );
	}

	public void Hide()
	{
		this.gameObject.SetActive( false );
	}

	private void OnClickMyClan()
	{
		VelsaniaAudioList.GetInstance().Play( "Click_Positive");
		ClearPlayersFound();
		// The buttons stay disabled until a failed reply, an empty query or the end of
		// PopulateList enables them again.
		DeactivateSearchButtons();
		SearchClanMembers();
	}

	private void OnClickSearch()
	{
		VelsaniaAudioList.GetInstance().Play( "Click_Positive");
		ClearPlayersFound();
		DeactivateSearchButtons();
		SearchPlayers();
	}

	private void OnClickContinue()
	{
		VelsaniaAudioList.GetInstance().Play( "Click_Positive");
		// Receivers are taken from the rows before ResetSearch clears those rows.
		SetMessageReceivers();
		ResetSearch();
		m_pInboxManager.ShowCompose( InboxCompose.ComposeMode.NORMAL );
	}

	private void OnClickSelectionType( ref POINTER_INFO ptr )
	{
		if( ptr.evt != Defs.GUI_PRESS_EVENT )
			return;
	
		VelsaniaAudioList.GetInstance().Play( "Click_Positive");

		// The tapped sprite's Data, set in Awake, picks the action.
		if( (SelectionType) ptr.targetObj.Data == SelectionType.ALL )
			SelectAll();
		else if( (SelectionType) ptr.targetObj.Data == SelectionType.NONE )
			SelectNone();
		else if( (SelectionType) ptr.targetObj.Data == SelectionType.INVERT )
			InvertSelection();
	}

	public override void OnClickBackButton ()
	{
		base.OnClickBackButton ();
		ClearPlayersFound();
		// Leaving by back also empties the manager's receiver list, unlike Continue.
		m_pInboxManager.ClearMessageReceiversList();
		m_pInboxManager.ClearList();
		ResetSearch();
		m_pInboxManager.ShowMain();
	}

	/// <summary>
	/// Check and Uncheck call each row's delegate, which is ResetRadioButtons, so the radio states
	/// are set only after the loop; set earlier, the row callbacks would clear them.
	/// </summary>
	private void SelectAll()
	{
		for( int i = 0; i < m_lPlayersFound.Count; i++ )
		{
			if( m_lPlayersFound[ i ].IsChecked() == false )
				m_lPlayersFound[ i ].Check();
		}

		m_imgAllSelection.SetState( 1 );
		m_imgNoneSelection.SetState( 0 );
		m_imgInvertSelection.SetState( 0 );
	}

	private void SelectNone()
	{
		for( int i = 0; i < m_lPlayersFound.Count; i++ )
		{
			if( m_lPlayersFound[ i ].IsChecked() == true )
				m_lPlayersFound[ i ].Uncheck();
		}
		
		m_imgAllSelection.SetState( 0 );
		m_imgNoneSelection.SetState( 1 );
		m_imgInvertSelection.SetState( 0 );
	}

	private void InvertSelection()
	{
		for( int i = 0; i < m_lPlayersFound.Count; i++ )
		{
			if( m_lPlayersFound[ i ].IsChecked() == false )
				m_lPlayersFound[ i ].Check();
			else
				m_lPlayersFound[ i ].Uncheck();
		}
		
		m_imgAllSelection.SetState( 0 );
		m_imgNoneSelection.SetState( 0 );
		m_imgInvertSelection.SetState( 1 );
	}
	
	/// <summary>
	/// Entries are nulled before both lists are cleared, and the manager's list is cleared too.
	/// </summary>
	public void ClearPlayersFound()
	{
		for( int i = 0; i < m_lPlayersFound.Count; i++ )
			m_lPlayersFound[ i ] = null;
		
		for( int i = 0; i < m_lPlayersFoundHashDatas.Count; i++ )
			m_lPlayersFoundHashDatas[ i ] = null;
		
		m_lPlayersFound.Clear();
		m_lPlayersFoundHashDatas.Clear();
		
		m_pInboxManager.ClearList();
	}

	private void SetMessageReceivers()
	{
		// Each row in the results decides its player: checked rows are added and unchecked ones
		// removed by player ID, while receivers not among the results stay. E.g. receivers {5}
		// with row 5 unchecked and row 7 checked end as {7}.
		for( int i = 0; i < m_lPlayersFound.Count; i++ )
		{
			if( m_lPlayersFound[ i ].IsChecked() == true )
				m_pInboxManager.AddMessageReceiver( new MessageReceiver( m_lPlayersFound[ i ].GetPlayerID() , m_lPlayersFound[ i ].GetPlayerName() ) ); 
			else
				m_pInboxManager.RemoveMessageReceiverByPlayerID( m_lPlayersFound[ i ].GetPlayerID() );
		}
	}

	public void SetMessageReceiver( MessageReceiver pMessage )
	{
		m_pInboxManager.ClearList();
		m_pInboxManager.AddMessageReceiver( pMessage );
	}

	private void ResetRadioButtons()
	{
		m_imgAllSelection.SetState( 0 );
		m_imgNoneSelection.SetState( 0 );
		m_imgInvertSelection.SetState( 0 );
	}

	public void ResetSearch()
	{
		m_textfieldSearch.Text = string.Empty;
		ClearPlayersFound();
		ResetRadioButtons();
		m_labelSearchMessage.gameObject.SetActive( true );
		ActivateSearchButtons();
	}

	private void MarksWhoAlredyIsRecipient()
	{
		// For each receiver, checks the first row with the same player ID and stops; each Check
		// also fires ResetRadioButtons through the row delegate.
		List<MessageReceiver> pMessageReceiver = m_pInboxManager.GetMessageReceivers();
		for( int i = 0; i < pMessageReceiver.Count; i++ )
		{
			for( int k = 0; k < m_lPlayersFound.Count; k++ )
			{
				if( pMessageReceiver[ i ].PlayerID == m_lPlayersFound[ k ].GetPlayerID() )
				{
					m_lPlayersFound[ k ].Check();
					break;
				}
			}
		}
	}

	private void CheckActivateMyClanButton()
	{
		if( Player.GetInstance().GetData().HasClan() )
			m_btnMyClan.SetControlState( UIButton.CONTROL_STATE.NORMAL );
		else
			m_btnMyClan.SetControlState( UIButton.CONTROL_STATE.DISABLED );
	}

	/// <summary>
	/// Search Normal
	/// </summary>
	private void SearchPlayers()
	{
		// An empty query sends nothing and only enables the buttons again.
		if( m_textfieldSearch.Text != string.Empty )
		{
			m_eSearchType = SearchType.NORMAL;
			m_labelSearchMessage.gameObject.SetActive( false );
			WebServiceHandler.GetInstance().SearchPlayerOnLeaderboard( m_textfieldSearch.Text, OnSearchPlayerComplete );
		}
		else
		{
			ActivateSearchButtons();
		}
	}

	private void OnSearchPlayerComplete( int passed, string act, string result, JsonObjectHelper resultJson )
	{
		if( passed == 0 )
		{
			ActivateSearchButtons();
			return;
		}

		// The raw result string is parsed again as an array, and each element is taken as a
		// hashtable.
		JsonObjectHelper pJson = new JsonObjectHelper( result );
		ArrayList dataList = pJson.ToArray();

		foreach( Hashtable item in dataList )
			m_lPlayersFoundHashDatas.Add( item );

		// Stopping by name first ends any PopulateList still waiting for its frame, so one run
		// builds rows from the stored results.
		StopCoroutine( "PopulateList" );
		StartCoroutine( "PopulateList" );
	}

	/// <summary>
	/// Search Clan
	/// </summary>
	private void SearchClanMembers()
	{
		if( Player.GetInstance().GetData().HasClan() == true )
		{
			m_eSearchType = SearchType.CLAN;
			m_labelSearchMessage.gameObject.SetActive( false );
			ClanInfoController.Instance.RequestMembersInfo( Player.GetInstance().GetData().GetClanId() ,OnSearchClanMembersComplete );
		}
		else
		{
			ActivateSearchButtons();
		}
	}

	private void OnSearchClanMembersComplete( int passed, string act, string result, JsonObjectHelper resultJson )
	{
		if( passed == 0 )
		{
			ActivateSearchButtons();
			return;
		}

		// Members come from the controller's stored list, not from the reply arguments.
		Hashtable[] members = ClanInfoController.Instance.GetMembersList();
		foreach( Hashtable item in members )
			m_lPlayersFoundHashDatas.Add( item );

		StopCoroutine( "PopulateList" );
		StartCoroutine( "PopulateList" );
	}

	/// <summary>
	/// Populate list with players & clanmates
	/// </summary>
	private IEnumerator PopulateList()
	{
		// Waits one frame before building rows.
		yield return null;
		ResetRadioButtons();

		if( m_eSearchType == SearchType.NORMAL )
		{
			for( int i = 0; i < m_lPlayersFoundHashDatas.Count; i++ )
			{
				JsonObjectHelper jsonObj = new JsonObjectHelper( m_lPlayersFoundHashDatas[ i ] );
				// The local player is left out, compared by player_id, with -1 when the field is
				// missing.
				if( Player.GetInstance().GetData().GetId() != jsonObj.GetInt( "player_id", -1 ) )
				{
					InboxPlayerItem pItem = m_pInboxPlayerItemPool.Spawn<InboxPlayerItem>();
					pItem.SetPlayerID( jsonObj.GetInt( "player_id", -1 ) );
					pItem.SetPlayerName( jsonObj.GetString( "player_name" ) );
					pItem.SetOnCheckBoxDelegate( ResetRadioButtons );

					// Clan name and icon are set only when clan_name is non-empty.
					if( jsonObj.GetString( "clan_name" ) != string.Empty )
					{
						pItem.SetClanName( jsonObj.GetString( "clan_name" ) );
						pItem.SetClanIcon( jsonObj.GetString( "clan_logo_path" ) );	
					}

					m_lPlayersFound.Add( pItem );
					m_scrollList.AddItem( pItem );
				}
			}
		}
		else if( m_eSearchType == SearchType.CLAN )
		{
			for( int i = 0; i < m_lPlayersFoundHashDatas.Count; i++ )
			{
				JsonObjectHelper jsonObj = new JsonObjectHelper( m_lPlayersFoundHashDatas[ i ][ "player" ] );
				if( Player.GetInstance().GetData().GetId() != jsonObj.GetInt( "id", -1 ) )
				{
					InboxPlayerItem pItem = m_pInboxPlayerItemPool.Spawn<InboxPlayerItem>();
					pItem.SetPlayerID( jsonObj.GetInt( "id", -1 ) );
					pItem.SetPlayerName( jsonObj.GetString( "name" ) );
					// Every clan row shows the controller's clan name and badge.
					pItem.SetClanName( ClanInfoController.Instance.ClanName );
					pItem.SetClanIcon( ClanInfoController.Instance.ClanBadgePath );
					pItem.SetOnCheckBoxDelegate( ResetRadioButtons );
					m_lPlayersFound.Add( pItem );
					m_scrollList.AddItem( pItem );
				}
			}
		}

		// Pre-checks run after all rows exist, then the search buttons come back.
		MarksWhoAlredyIsRecipient();
		ActivateSearchButtons();
	}

	private void ActivateSearchButtons()
	{
		// The clan button returns to NORMAL only for a player with a clan; otherwise it stays
		// disabled.
		if( Player.GetInstance().GetData().HasClan() )
			m_btnMyClan.SetControlState( UIButton.CONTROL_STATE.NORMAL );
		
		m_btnSearchFriends.SetControlState( UIButton.CONTROL_STATE.NORMAL );
	}
	
	private void DeactivateSearchButtons()
	{
		m_btnMyClan.SetControlState( UIButton.CONTROL_STATE.DISABLED );
		m_btnSearchFriends.SetControlState( UIButton.CONTROL_STATE.DISABLED );
	}
}

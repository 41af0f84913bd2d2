/*
 * Holds two singleton lists of invited friends: those who have started playing and those still
 * awaited. Removal compares references and drops only the first match. ShowRewardPopup queues one
 * reward popup per call, oldest entry first, and then removes that entry.
 */
using System.Collections.Generic;

public class InviteFriendsManager {
	
	private static InviteFriendsManager m_pInstance;
	
	protected List< InviteFriendData > m_lStartedPlayingList;
	protected List< InviteFriendData > m_lWaitingPlayerList;
	
	private InviteFriendsManager()
	{
		m_lStartedPlayingList = new List< InviteFriendData >();
		m_lWaitingPlayerList = new List< InviteFriendData >();
	}
	
	public static InviteFriendsManager Instance
	{
		get
		{
			if( m_pInstance == null )
			{
				m_pInstance = new InviteFriendsManager();
			}
			
			return m_pInstance;
		}
	}
	
	/// <summary>
	/// The next access to Instance creates fresh, empty lists.
	/// </summary>
	public static void ClearInstance()
	{
		m_pInstance = null;
	}
	
	public void AddToStartedPlayingList( InviteFriendData pData )
	{
		m_lStartedPlayingList.Add( pData );
	}
	
	public void RemoveFromStartedPlayingList( InviteFriendData pData )
	{
		for( int i = 0; i < m_lStartedPlayingList.Count; i++ )
		{
			if( pData == m_lStartedPlayingList[i] )
			{
				m_lStartedPlayingList.RemoveAt( i );
				break;
			}
		}
	}
	
	public void AddToWaitingList( InviteFriendData pData )
	{
		m_lWaitingPlayerList.Add( pData );
	}
	
	public void RemoveFromWaitingList( InviteFriendData pData )
	{
		for( int i = 0; i < m_lWaitingPlayerList.Count; i++ )
		{
			if( pData == m_lWaitingPlayerList[i] )
			{
				m_lWaitingPlayerList.RemoveAt( i );
				break;
			}
		}
	}
	
	public void ShowRewardPopup()
	{
		if( m_lStartedPlayingList.Count > 0 )
		{
			InviteFriendData _data = m_lStartedPlayingList[0];
			
			InviteFriendsRewardPopup pPopup = UIPopupManager.GetPopup<InviteFriendsRewardPopup>();
			pPopup.SetInviteID( _data.InviteID );
			// The reward amount comes from the server definitions, not from the friend's own data.
			pPopup.SetRewardAmount( WebServiceHandler.GetInstance().m_ServerDefs.GetInviteFriendReward() );
			pPopup.SetFriendName( _data.FriendName );
			pPopup.Queue();
			
			m_lStartedPlayingList.RemoveAt( 0 );
		}
	}
	
	public void ClearStartedPlayingList()
	{
		for( int i = 0; i < m_lStartedPlayingList.Count; i++ )
		{
			m_lStartedPlayingList[i] = null;
		}
		
		m_lStartedPlayingList.Clear();
	}
	
	public void ClearWaitingList()
	{
		for( int i = 0; i < m_lWaitingPlayerList.Count; i++ )
		{
			m_lWaitingPlayerList[i] = null;
		}
		
		m_lWaitingPlayerList.Clear();
	}
	
}

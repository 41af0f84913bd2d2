using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;

/// <summary>
/// One chat room the player is in (global, region, clan or war, one of each): joins and leaves it
/// on the chat server, sends the player's messages to it (with the sender's info, see
/// InGameChatMessage) and counts the messages not read yet.
/// Once joined, it tells the join delegate, raises OnJoinChatRoom and asks the server for the
/// room's history, which goes to the chat like the live messages.
/// </summary>
public class InGameChatRoom
{
	public delegate void JoinRoomDelegate(InGameChatRoom pRoom);

	#region Members

	protected SmartFox m_pSmartFox;
	protected CHAT_ITEM_TYPE m_eChatType;
	protected string m_sName = string.Empty;
	protected string m_sPassword = string.Empty;

	/// <summary>
	/// The user limit asked for the room (the server sets it when it makes the room).
	/// </summary>
	protected int m_iMaxUsers;

	protected Room m_pRoom;
	protected bool m_bJoining;
	protected JoinRoomDelegate m_delOnJoinRoom;

	protected int m_iMessageCount;

	protected ChatExtension m_pChatExtension;
	protected int m_iLastReadIndex;

	#endregion

	public InGameChatRoom(SmartFox pSmartFox, CHAT_ITEM_TYPE eChatType)
	{
		m_pSmartFox = pSmartFox;
		m_eChatType = eChatType;
	}

	#region Join / Leave

	/// <summary>
	/// Joins the room of that name, staying in the other rooms; pOnJoinRoom is called once the
	/// server accepted.
	/// </summary>
	public void JoinRoom(string sName, JoinRoomDelegate pOnJoinRoom, string sPassword, int iMaxUsers)
	{
		m_sName = sName;
		m_sPassword = sPassword;
		m_iMaxUsers = iMaxUsers;
		m_delOnJoinRoom = pOnJoinRoom;
		m_bJoining = true;

		m_pSmartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		m_pSmartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

		// -1: no room is left for this one.
		m_pSmartFox.Send(new JoinRoomRequest(sName, sPassword, -1));
	}

	protected void OnRoomJoin(BaseEvent pEvent)
	{
		Room pRoom = pEvent.Params["room"] as Room;
		if (!m_bJoining || pRoom == null || pRoom.Name != m_sName)
		{
			return;
		}

		RemoveJoinListeners();
		m_bJoining = false;
		m_pRoom = pRoom;

		JoinRoomDelegate delOnJoin = m_delOnJoinRoom;
		m_delOnJoinRoom = null;
		if (delOnJoin != null)
		{
			delOnJoin(this);
		}

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnJoinChatRoom, this);

		RequestHistory();
	}

	protected void OnRoomJoinError(BaseEvent pEvent)
	{
		if (!m_bJoining)
		{
			return;
		}

		RemoveJoinListeners();
		m_bJoining = false;
		m_delOnJoinRoom = null;
		Debug.LogError("InGameChatRoom: can't join [" + m_sName + "]: " + pEvent.Params["errorMessage"]);
	}

	protected void RemoveJoinListeners()
	{
		if (m_pSmartFox != null)
		{
			m_pSmartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
			m_pSmartFox.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
		}
	}

	public void LeaveRoom()
	{
		if (m_pRoom != null && m_pSmartFox != null && m_pSmartFox.IsConnected)
		{
			m_pSmartFox.Send(new LeaveRoomRequest(m_pRoom));
		}
		m_pRoom = null;
	}

	/// <summary>
	/// Forgets the room: pending join, history request and unread count.
	/// </summary>
	public void Clear()
	{
		RemoveJoinListeners();
		m_bJoining = false;
		m_delOnJoinRoom = null;
		m_pRoom = null;
		m_iMessageCount = 0;

		if (m_pChatExtension != null)
		{
			m_pChatExtension.Clear();
			m_pChatExtension = null;
		}
	}

	public bool IsInRoom()
	{
		return m_pRoom != null;
	}

	#endregion

	#region Info

	public CHAT_ITEM_TYPE GetChatType()
	{
		return m_eChatType;
	}

	public string GetName()
	{
		return m_sName;
	}

	/// <summary>
	/// The server's id of the room (-1 while not in it).
	/// </summary>
	public int GetID()
	{
		return m_pRoom != null ? m_pRoom.Id : -1;
	}

	#endregion

	#region Messages

	/// <summary>
	/// Sends the player's message to the room.
	/// </summary>
	public void SendPublicMessage(string sMessage)
	{
		Send(CreateMessage(sMessage, CHAT_ITEM_TYPE.None, -1, -1));
	}

	/// <summary>
	/// Asks the clan for troops (eType DonateTroop) or defenders (DonateDef): the request iDonationID
	/// has iAvailableSpaces free spaces.
	/// </summary>
	public void SendTroopDonationRequest(string sMessage, CHAT_ITEM_TYPE eType, int iDonationID, int iAvailableSpaces)
	{
		Send(CreateMessage(sMessage, eType, iDonationID, iAvailableSpaces));
	}

	protected void Send(InGameChatMessage pMessage)
	{
		if (m_pRoom == null || m_pSmartFox == null)
		{
			return;
		}
		m_pSmartFox.Send(new PublicMessageRequest(pMessage.ToRaw(), null, m_pRoom));
	}

	/// <summary>
	/// The message with what the player tells about himself.
	/// </summary>
	protected InGameChatMessage CreateMessage(string sMessage, CHAT_ITEM_TYPE eType, int iDonationID, int iAvailableSpaces)
	{
		PlayerInfo pData = Player.GetInstance().GetData();

		HeroType eHero = pData.GetCurrentHeroType();
		AvailableSkin eSkin = AvailableSkin.Default;
		HeroData pHeroData = Player.GetInstance().GetHeroData();
		if (pHeroData != null && pHeroData.GetHeroInfo(eHero) != null)
		{
			eSkin = pHeroData.GetHeroInfo(eHero).GetCurrentSkin();
		}

		ChatRoleInfo pRole = pData.GetChatRoleInfo();

		int iQueenLevel = 0;
		if (WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			iQueenLevel = WebServiceHandler.GetInstance().m_ServerDefs.GetAnthillLevel();
		}

		return new InGameChatMessage(sMessage, pData.GetName(), pData.GetId(), eHero, eSkin, pData.GetClanId(),
			Lokaki.GetUsingLanguage(), pData.GetVipRank(), iQueenLevel, iDonationID, iAvailableSpaces, pData.GetTrophies(),
			pRole != null ? pRole.GetName() : null, eType);
	}

	/// <summary>
	/// A message arrived; bCount is false when the player is reading this room.
	/// </summary>
	public void AddMessageCount(bool bCount)
	{
		if (bCount)
		{
			m_iMessageCount++;
		}
	}

	/// <summary>
	/// The player read the room; bAll also clears what arrived while reading.
	/// </summary>
	public void EraseMessageCount(bool bAll)
	{
		m_iMessageCount = 0;
	}

	/// <summary>
	/// The messages not read yet.
	/// </summary>
	public int GetMessageCount()
	{
		return m_iMessageCount;
	}

	#endregion

	#region History

	protected void RequestHistory()
	{
		if (m_pRoom == null || m_pSmartFox == null)
		{
			return;
		}

		if (m_pChatExtension == null)
		{
			m_pChatExtension = new ChatExtension(m_pSmartFox);
		}
		m_pChatExtension.RequestChatHistory(m_sName, m_pRoom.Id, m_iLastReadIndex, OnHistoryReceived);
	}

	protected void OnHistoryReceived(List<InGameChatLogMessage> lLogs, int iChatIndex)
	{
		m_iLastReadIndex = iChatIndex;

		if (lLogs == null || !InGameChat.HasInstance())
		{
			return;
		}

		for (int i = 0; i < lLogs.Count; ++i)
		{
			InGameChatLogMessage pLog = lLogs[i];
			InGameChat.GetInstance().AddLogMessage(pLog.GetName(), pLog.GetClan(), pLog.GetDate(), new InGameChatMessage(pLog.GetMessage()), m_eChatType);
		}
	}

	#endregion
}

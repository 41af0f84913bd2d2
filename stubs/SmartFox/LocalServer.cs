// Part of the SmartFoxServer 2X client stand-in: the chat server that is not here, kept in the
// process. It holds the zones, their users and rooms and each room's chat history, and answers each
// request by queueing events on the clients concerned.
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X
{
	/// <summary>
	/// Keeps every zone, user and room of the process in memory and answers each request from a
	/// client by queueing events on that client or on the clients whose users share the room. Users
	/// are looked up by name within their zone, and user and room ids come from two counters that
	/// only grow.
	/// </summary>
	internal class LocalServer
	{
		private class Zone
		{
			public Dictionary<string, SmartFox> m_dClients = new Dictionary<string, SmartFox>();
			public Dictionary<string, Room> m_dRooms = new Dictionary<string, Room>();
		}

		private static LocalServer m_pInstance;

		private Dictionary<string, Zone> m_dZones = new Dictionary<string, Zone>();
		private int m_iLastUserId;
		private int m_iLastRoomId;

		/// <summary>The one server of the process.</summary>
		public static LocalServer Instance
		{
			get
			{
				if (m_pInstance == null)
				{
					m_pInstance = new LocalServer();
				}
				return m_pInstance;
			}
		}

		private Zone GetZone(string sName)
		{
			Zone pZone;
			if (sName == null || !m_dZones.TryGetValue(sName, out pZone))
			{
				return null;
			}
			return pZone;
		}

		private static Hashtable Args(params object[] vPairs)
		{
			Hashtable pArgs = new Hashtable();
			for (int i = 0; i + 1 < vPairs.Length; i += 2)
			{
				pArgs[vPairs[i]] = vPairs[i + 1];
			}
			return pArgs;
		}

		internal Room FindRoom(string sZone, string sName)
		{
			Zone pZone = GetZone(sZone);
			Room pRoom;
			if (pZone == null || sName == null || !pZone.m_dRooms.TryGetValue(sName, out pRoom))
			{
				return null;
			}
			return pRoom;
		}

		internal void Login(SmartFox pClient, string sUserName, string sZone)
		{
			Zone pZone = GetZone(sZone);
			if (pZone == null)
			{
				// A zone that does not exist yet is created here on the first login to it, whereas
				// a real SmartFoxServer answers a login to an unknown zone with a login error.
				pZone = new Zone();
				m_dZones[sZone] = pZone;
			}

			if (pClient.m_pMySelf != null || pZone.m_dClients.ContainsKey(sUserName))
			{
				pClient.Enqueue(SFSEvent.LOGIN_ERROR, Args("errorMessage", "User already logged in: " + sUserName, "errorCode", (short)6));
				return;
			}

			pClient.m_pMySelf = new User(++m_iLastUserId, sUserName);
			pClient.m_sZone = sZone;
			pZone.m_dClients[sUserName] = pClient;
			pClient.Enqueue(SFSEvent.LOGIN, Args("user", pClient.m_pMySelf, "data", new SFSObject()));
		}

		internal void Logout(SmartFox pClient)
		{
			Logout(pClient, true);
		}

		internal void Logout(SmartFox pClient, bool bNotify)
		{
			if (pClient.m_pMySelf == null)
			{
				return;
			}

			for (int i = pClient.m_lJoinedRooms.Count - 1; i >= 0; i--)
			{
				LeaveRoom(pClient, pClient.m_lJoinedRooms[i]);
			}

			Zone pZone = GetZone(pClient.m_sZone);
			if (pZone != null)
			{
				pZone.m_dClients.Remove(pClient.m_pMySelf.Name);
			}
			pClient.m_pMySelf = null;
			pClient.m_sZone = null;
			if (bNotify)
			{
				pClient.Enqueue(SFSEvent.LOGOUT, Args());
			}
		}

		internal void JoinRoom(SmartFox pClient, object pId, int? iRoomIdToLeave)
		{
			Zone pZone = GetZone(pClient.m_sZone);
			if (pZone == null || pClient.m_pMySelf == null)
			{
				pClient.Enqueue(SFSEvent.ROOM_JOIN_ERROR, Args("errorMessage", "Not logged in", "errorCode", (short)20));
				return;
			}

			Room pRoom = null;
			if (pId is int)
			{
				foreach (Room pEach in pZone.m_dRooms.Values)
				{
					if (pEach.Id == (int)pId)
					{
						pRoom = pEach;
					}
				}
				if (pRoom == null)
				{
					pClient.Enqueue(SFSEvent.ROOM_JOIN_ERROR, Args("errorMessage", "Room not found: " + pId, "errorCode", (short)19));
					return;
				}
			}
			else
			{
				string sName = pId.ToString();
				if (!pZone.m_dRooms.TryGetValue(sName, out pRoom))
				{
					// A room that is named but does not exist yet is created on join, whereas a
					// real SmartFoxServer answers with a room join error.
					pRoom = new Room(++m_iLastRoomId, sName);
					pZone.m_dRooms[sName] = pRoom;
				}
			}

			if (pClient.m_lJoinedRooms.Contains(pRoom))
			{
				pClient.Enqueue(SFSEvent.ROOM_JOIN_ERROR, Args("errorMessage", "User already joined in room: " + pRoom.Name, "errorCode", (short)21));
				return;
			}

			// By default the last joined room is left; a negative id leaves none.
			Room pToLeave = null;
			if (iRoomIdToLeave == null)
			{
				if (pClient.m_lJoinedRooms.Count > 0)
				{
					pToLeave = pClient.m_lJoinedRooms[pClient.m_lJoinedRooms.Count - 1];
				}
			}
			else if (iRoomIdToLeave.Value >= 0)
			{
				pToLeave = pClient.m_lJoinedRooms.Find(r => r.Id == iRoomIdToLeave.Value);
			}
			if (pToLeave != null)
			{
				LeaveRoom(pClient, pToLeave);
			}

			pRoom.m_lUsers.Add(pClient.m_pMySelf);
			pClient.m_lJoinedRooms.Add(pRoom);
			pClient.Enqueue(SFSEvent.ROOM_JOIN, Args("room", pRoom));
		}

		internal void LeaveRoom(SmartFox pClient, Room pRoom)
		{
			if (pRoom == null && pClient.m_lJoinedRooms.Count > 0)
			{
				pRoom = pClient.m_lJoinedRooms[pClient.m_lJoinedRooms.Count - 1];
			}
			if (pRoom == null || !pClient.m_lJoinedRooms.Remove(pRoom))
			{
				return;
			}

			User pUser = pClient.m_pMySelf;
			pClient.Enqueue(SFSEvent.USER_EXIT_ROOM, Args("user", pUser, "room", pRoom));
			pRoom.m_lUsers.Remove(pUser);
			foreach (SmartFox pOther in ClientsOf(pClient.m_sZone, pRoom))
			{
				pOther.Enqueue(SFSEvent.USER_EXIT_ROOM, Args("user", pUser, "room", pRoom));
			}
		}

		/// <summary>The clients whose users are in the room.</summary>
		private List<SmartFox> ClientsOf(string sZone, Room pRoom)
		{
			List<SmartFox> lResult = new List<SmartFox>();
			Zone pZone = GetZone(sZone);
			if (pZone == null)
			{
				return lResult;
			}
			foreach (User pUser in pRoom.m_lUsers)
			{
				SmartFox pClient;
				if (pZone.m_dClients.TryGetValue(pUser.Name, out pClient))
				{
					lResult.Add(pClient);
				}
			}
			return lResult;
		}

		private Room TargetRoom(SmartFox pClient, Room pRoom)
		{
			if (pRoom == null)
			{
				return pClient.m_lJoinedRooms.Count > 0 ? pClient.m_lJoinedRooms[pClient.m_lJoinedRooms.Count - 1] : null;
			}
			return pClient.m_lJoinedRooms.Contains(pRoom) ? pRoom : null;
		}

		internal void PublicMessage(SmartFox pClient, string sMessage, ISFSObject pParams, Room pRoom)
		{
			pRoom = TargetRoom(pClient, pRoom);
			if (pRoom == null || pClient.m_pMySelf == null)
			{
				return;
			}
			foreach (SmartFox pTo in ClientsOf(pClient.m_sZone, pRoom))
			{
				pTo.Enqueue(SFSEvent.PUBLIC_MESSAGE, Args("room", pRoom, "sender", pClient.m_pMySelf, "message", sMessage, "data", pParams));
			}
			UserVariable pClan = pClient.m_pMySelf.GetVariable("clan");
			pRoom.m_lHistory.Add(";_NAME=" + pClient.m_pMySelf.Name + ";_CLAN=" + (pClan != null ? pClan.GetStringValue() : string.Empty)
				+ ";_MSG=" + sMessage + ";_DATE=" + System.DateTime.UtcNow.ToString("HH:mm"));
		}

		/// <summary>
		/// The zone's chat history extension ("SFSChatHistory"): to the asking client, the lines of
		/// the room named "roomId" said after its "logIndex" (";_NAME=…;_CLAN=…;_MSG=…;_DATE=HH:mm",
		/// in UTC, the server's time), then ";iIdx=" and the index of the room's last line, with the
		/// room's id.
		/// </summary>
		private void History(SmartFox pClient, ISFSObject pParams)
		{
			Room pRoom = FindRoom(pClient.m_sZone, pParams.GetUtfString("roomId"));
			if (pRoom == null)
			{
				return;
			}
			List<string> lLines = new List<string>();
			for (int i = System.Math.Max(0, pParams.GetInt("logIndex")); i < pRoom.m_lHistory.Count; i++)
			{
				lLines.Add(pRoom.m_lHistory[i]);
			}
			lLines.Add(";iIdx=" + pRoom.m_lHistory.Count);
			SFSObject pAnswer = new SFSObject();
			pAnswer.PutUtfStringArray("history", lLines.ToArray());
			pAnswer.PutInt("roomId", pRoom.Id);
			pClient.Enqueue(SFSEvent.EXTENSION_RESPONSE, Args("cmd", "SFSChatHistory", "params", pAnswer));
		}

		internal void Extension(SmartFox pClient, string sCmd, ISFSObject pParams, Room pRoom)
		{
			if (pRoom == null && sCmd == "SFSChatHistory" && pClient.m_pMySelf != null)
			{
				History(pClient, pParams);
				return;
			}
			if (pRoom == null || pClient.m_pMySelf == null || !pClient.m_lJoinedRooms.Contains(pRoom))
			{
				return;
			}
			foreach (SmartFox pTo in ClientsOf(pClient.m_sZone, pRoom))
			{
				pTo.Enqueue(SFSEvent.EXTENSION_RESPONSE, Args("cmd", sCmd, "params", pParams, "sourceRoom", pRoom.Id));
			}
		}

		internal void SetUserVariables(SmartFox pClient, List<UserVariable> lVariables)
		{
			if (pClient.m_pMySelf == null)
			{
				return;
			}
			foreach (UserVariable pVariable in lVariables)
			{
				pClient.m_pMySelf.SetVariable(pVariable);
			}
		}
	}
}

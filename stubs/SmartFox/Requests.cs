// Stand-in for the SmartFoxServer 2X client API's requests (`Sfs2X.Requests`). Each request is
// carried out by the in-process chat server (`Sfs2X.LocalServer`) when the client sends it.
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
	/// <summary>A request the client sends to the server.</summary>
	public interface IRequest
	{
	}

	/// <summary>Base of the requests: what the server does with them.</summary>
	public abstract class BaseRequest : IRequest
	{
		internal abstract void Execute(LocalServer pServer, SmartFox pClient);
	}

	/// <summary>Logs the client in a zone under a user name.</summary>
	public class LoginRequest : BaseRequest
	{
		private string m_sUserName;
		private string m_sZoneName;

		public LoginRequest(string userName, string password, string zoneName)
		{
			m_sUserName = userName;
			m_sZoneName = zoneName;
		}

		internal override void Execute(LocalServer pServer, SmartFox pClient)
		{
			pServer.Login(pClient, m_sUserName, m_sZoneName);
		}
	}

	/// <summary>Logs the client out of its zone (leaving its rooms).</summary>
	public class LogoutRequest : BaseRequest
	{
		internal override void Execute(LocalServer pServer, SmartFox pClient)
		{
			pServer.Logout(pClient);
		}
	}

	/// <summary>Joins a room of the zone by name or id (it is created if it does not exist yet).</summary>
	public class JoinRoomRequest : BaseRequest
	{
		private object m_pId;
		private int? m_iRoomIdToLeave;

		/// <param name="id">The room's name (string) or id (int).</param>
		/// <param name="roomIdToLeave">A joined room to leave; null leaves the last joined room, a negative id leaves none.</param>
		public JoinRoomRequest(object id, string pass = null, int? roomIdToLeave = null, bool asSpect = false)
		{
			m_pId = id;
			m_iRoomIdToLeave = roomIdToLeave;
		}

		internal override void Execute(LocalServer pServer, SmartFox pClient)
		{
			pServer.JoinRoom(pClient, m_pId, m_iRoomIdToLeave);
		}
	}

	/// <summary>Leaves a joined room (the last joined one when none is given).</summary>
	public class LeaveRoomRequest : BaseRequest
	{
		private Room m_pRoom;

		public LeaveRoomRequest(Room room = null)
		{
			m_pRoom = room;
		}

		internal override void Execute(LocalServer pServer, SmartFox pClient)
		{
			pServer.LeaveRoom(pClient, m_pRoom);
		}
	}

	/// <summary>A public message to the users of a room (the last joined one when none is given).</summary>
	public class PublicMessageRequest : BaseRequest
	{
		private string m_sMessage;
		private ISFSObject m_pParams;
		private Room m_pRoom;

		public PublicMessageRequest(string message, ISFSObject parameters = null, Room targetRoom = null)
		{
			m_sMessage = message;
			m_pParams = parameters;
			m_pRoom = targetRoom;
		}

		internal override void Execute(LocalServer pServer, SmartFox pClient)
		{
			pServer.PublicMessage(pClient, m_sMessage, m_pParams, m_pRoom);
		}
	}

	/// <summary>
	/// A command for a server extension. Sent to a room, it reaches the users of that room as an
	/// extension response; without a room it goes to the zone's extension, of which the chat history
	/// alone is here (others get no answer).
	/// </summary>
	public class ExtensionRequest : BaseRequest
	{
		private string m_sCmd;
		private ISFSObject m_pParams;
		private Room m_pRoom;

		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room = null)
		{
			m_sCmd = extCmd;
			m_pParams = parameters;
			m_pRoom = room;
		}

		internal override void Execute(LocalServer pServer, SmartFox pClient)
		{
			pServer.Extension(pClient, m_sCmd, m_pParams, m_pRoom);
		}
	}

	/// <summary>Sets variables on the client's user.</summary>
	public class SetUserVariablesRequest : BaseRequest
	{
		private List<UserVariable> m_lVariables;

		public SetUserVariablesRequest(List<UserVariable> userVariables)
		{
			m_lVariables = userVariables;
		}

		internal override void Execute(LocalServer pServer, SmartFox pClient)
		{
			pServer.SetUserVariables(pClient, m_lVariables);
		}
	}
}

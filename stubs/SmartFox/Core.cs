// Stand-in for the SmartFoxServer 2X client API's event types (`Sfs2X.Core`): the event names,
// the event object handed to the listeners, and the listener delegate.
using System.Collections;

namespace Sfs2X.Core
{
	/// <summary>A listener of a SmartFox event.</summary>
	public delegate void EventListenerDelegate(BaseEvent evt);

	/// <summary>An event: its type and its parameters by name.</summary>
	public class BaseEvent
	{
		protected string type;
		protected IDictionary arguments;

		public BaseEvent(string sType, IDictionary pArgs)
		{
			type = sType;
			arguments = pArgs != null ? pArgs : new Hashtable();
		}

		public string Type
		{
			get { return type; }
		}

		public IDictionary Params
		{
			get { return arguments; }
		}
	}

	/// <summary>The names of the client's events.</summary>
	public class SFSEvent : BaseEvent
	{
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string LOGOUT = "logout";
		public const string ROOM_JOIN = "roomJoin";
		public const string ROOM_JOIN_ERROR = "roomJoinError";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string PUBLIC_MESSAGE = "publicMessage";
		public const string ADMIN_MESSAGE = "adminMessage";
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public const string ROOM_FIND_RESULT = "roomFindResult";

		public SFSEvent(string sType, Hashtable pArgs)
			: base(sType, pArgs)
		{
		}
	}
}

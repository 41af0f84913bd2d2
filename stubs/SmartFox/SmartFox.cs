// Stand-in for the SmartFoxServer 2X client (`Sfs2X.SmartFox`). The chat server is not here: every
// client of the process talks to one in-process server (`LocalServer`), so connecting always works,
// and a public message or a room extension request reaches the users of that room (the sender too).
// Events wait in the client's queue until ProcessEvents (or are dispatched at once when
// ThreadSafeMode is off).
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;

namespace Sfs2X
{
	public class SmartFox
	{
		#region Fields

		private Dictionary<string, EventListenerDelegate> m_dListeners = new Dictionary<string, EventListenerDelegate>();
		private Queue<BaseEvent> m_qEvents = new Queue<BaseEvent>();
		private bool m_bConnected;
		private bool m_bJoining;

		internal User m_pMySelf;
		internal string m_sZone;
		internal List<Room> m_lJoinedRooms = new List<Room>();

		#endregion

		public SmartFox()
		{
			ThreadSafeMode = true;
		}

		public SmartFox(bool debug)
			: this()
		{
		}

		#region Properties

		/// <summary>When set, events are dispatched only by ProcessEvents.</summary>
		public bool ThreadSafeMode { get; set; }

		public bool IsConnected
		{
			get { return m_bConnected; }
		}

		/// <summary>True while a room join is waiting for its answer.</summary>
		public bool IsJoining
		{
			get { return m_bJoining; }
		}

		#endregion

		#region Events

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			EventListenerDelegate pCurrent;
			m_dListeners.TryGetValue(eventType, out pCurrent);
			m_dListeners[eventType] = (EventListenerDelegate)Delegate.Combine(pCurrent, listener);
		}

		public void RemoveEventListener(string eventType, EventListenerDelegate listener)
		{
			EventListenerDelegate pCurrent;
			if (m_dListeners.TryGetValue(eventType, out pCurrent))
			{
				m_dListeners[eventType] = (EventListenerDelegate)Delegate.Remove(pCurrent, listener);
			}
		}

		/// <summary>Dispatches the queued events to their listeners, oldest first.</summary>
		public void ProcessEvents()
		{
			int iCount = m_qEvents.Count;
			while (iCount-- > 0 && m_qEvents.Count > 0)
			{
				Dispatch(m_qEvents.Dequeue());
			}
		}

		internal void Enqueue(string sType, Hashtable pArgs)
		{
			BaseEvent pEvent = new SFSEvent(sType, pArgs);
			if (ThreadSafeMode)
			{
				m_qEvents.Enqueue(pEvent);
			}
			else
			{
				Dispatch(pEvent);
			}
		}

		private void Dispatch(BaseEvent pEvent)
		{
			if (pEvent.Type == SFSEvent.ROOM_JOIN || pEvent.Type == SFSEvent.ROOM_JOIN_ERROR)
			{
				m_bJoining = false;
			}

			EventListenerDelegate pListener;
			if (m_dListeners.TryGetValue(pEvent.Type, out pListener) && pListener != null)
			{
				pListener(pEvent);
			}
		}

		#endregion

		#region Connection and requests

		/// <summary>Connects to the in-process server (the host and port are not used); answers with CONNECTION.</summary>
		public void Connect(string host, int port)
		{
			m_bConnected = true;
			Hashtable pArgs = new Hashtable();
			pArgs["success"] = true;
			Enqueue(SFSEvent.CONNECTION, pArgs);
		}

		/// <summary>Logs out and disconnects; answers with CONNECTION_LOST.</summary>
		public void Disconnect()
		{
			LocalServer.Instance.Logout(this, false);
			m_bConnected = false;
			Hashtable pArgs = new Hashtable();
			pArgs["reason"] = "manual";
			Enqueue(SFSEvent.CONNECTION_LOST, pArgs);
		}

		/// <summary>Sends a request to the server (ignored while not connected).</summary>
		public void Send(IRequest request)
		{
			if (!m_bConnected)
			{
				return;
			}
			if (request is JoinRoomRequest)
			{
				m_bJoining = true;
			}
			((BaseRequest)request).Execute(LocalServer.Instance, this);
		}

		/// <summary>The room of that name in the client's zone, or null.</summary>
		public Room GetRoomByName(string name)
		{
			return LocalServer.Instance.FindRoom(m_sZone, name);
		}

		#endregion
	}
}

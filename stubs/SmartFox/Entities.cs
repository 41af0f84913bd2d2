// Stand-in for the SmartFoxServer 2X client API's entities (`Sfs2X.Entities`, `.Data`, `.Variables`):
// rooms, users, user variables and the SFSObject data container.
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	/// <summary>A room of the zone.</summary>
	public class Room
	{
		private int m_iId;
		private string m_sName;
		internal List<User> m_lUsers = new List<User>();
		/// <summary>The lines of the room's chat, oldest first, as its history extension hands them.</summary>
		internal List<string> m_lHistory = new List<string>();

		internal Room(int iId, string sName)
		{
			m_iId = iId;
			m_sName = sName;
		}

		public int Id
		{
			get { return m_iId; }
		}

		public string Name
		{
			get { return m_sName; }
		}
	}

	/// <summary>A logged-in user.</summary>
	public class User
	{
		private int m_iId;
		private string m_sName;
		private Dictionary<string, UserVariable> m_dVariables = new Dictionary<string, UserVariable>();

		internal User(int iId, string sName)
		{
			m_iId = iId;
			m_sName = sName;
		}

		public int Id
		{
			get { return m_iId; }
		}

		public string Name
		{
			get { return m_sName; }
		}

		/// <summary>The variable of that name, or null when it was never set.</summary>
		public UserVariable GetVariable(string sName)
		{
			UserVariable pVariable;
			return m_dVariables.TryGetValue(sName, out pVariable) ? pVariable : null;
		}

		internal void SetVariable(UserVariable pVariable)
		{
			m_dVariables[pVariable.Name] = pVariable;
		}
	}
}

namespace Sfs2X.Entities.Variables
{
	/// <summary>A named value attached to a user.</summary>
	public interface UserVariable
	{
		string Name { get; }
		string GetStringValue();
	}

	public class SFSUserVariable : UserVariable
	{
		private string m_sName;
		private object m_pValue;

		public SFSUserVariable(string sName, object pValue)
		{
			m_sName = sName;
			m_pValue = pValue;
		}

		public string Name
		{
			get { return m_sName; }
		}

		public string GetStringValue()
		{
			return m_pValue != null ? m_pValue.ToString() : null;
		}
	}
}

namespace Sfs2X.Entities.Data
{
	/// <summary>Typed key/value data sent with requests and events.</summary>
	public interface ISFSObject
	{
		void PutInt(string key, int val);
		void PutUtfString(string key, string val);
		void PutUtfStringArray(string key, string[] val);
		int GetInt(string key);
		string GetUtfString(string key);
		string[] GetUtfStringArray(string key);
	}

	public class SFSObject : ISFSObject
	{
		private Dictionary<string, object> m_dData = new Dictionary<string, object>();

		public void PutInt(string key, int val)
		{
			m_dData[key] = val;
		}

		public void PutUtfString(string key, string val)
		{
			m_dData[key] = val;
		}

		public void PutUtfStringArray(string key, string[] val)
		{
			m_dData[key] = val;
		}

		/// <summary>The string of that key, or null when there is none.</summary>
		public string GetUtfString(string key)
		{
			object pValue;
			return m_dData.TryGetValue(key, out pValue) ? pValue as string : null;
		}

		/// <summary>The int of that key, or 0 when there is none.</summary>
		public int GetInt(string key)
		{
			object pValue;
			return m_dData.TryGetValue(key, out pValue) && pValue is int ? (int)pValue : 0;
		}

		/// <summary>The string array of that key, or null when there is none.</summary>
		public string[] GetUtfStringArray(string key)
		{
			object pValue;
			return m_dData.TryGetValue(key, out pValue) ? pValue as string[] : null;
		}

		public override string ToString()
		{
			List<string> lParts = new List<string>();
			foreach (KeyValuePair<string, object> pPair in m_dData)
			{
				lParts.Add(pPair.Key + "=" + pPair.Value);
			}
			return "{" + string.Join(", ", lParts.ToArray()) + "}";
		}
	}
}

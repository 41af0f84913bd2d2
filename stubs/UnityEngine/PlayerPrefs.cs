// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a text file "playerprefs.txt" under
// Application.persistentDataPath (one entry a line: type, key, value, tab-separated and escaped).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Values load from the file on the first read or write and then live in a static dictionary.
	/// Each set or delete only marks it dirty, and the file is rewritten by Save or Flush.
	/// ClearCache flushes and then drops the dictionary. Unlike Unity's PlayerPrefs, this stub has
	/// no DeleteAll.
	/// </summary>
	public static class PlayerPrefs
	{
		private const string FILE_NAME = "playerprefs.txt";

		private static Dictionary<string, object> s_vValues;
		private static string s_sFilePath;
		private static bool s_bDirty;

		#region Reading

		public static string GetString(string sKey) { return GetString(sKey, ""); }

		public static string GetString(string sKey, string sDefault)
		{
			object pValue;
			return Values().TryGetValue(sKey, out pValue) && pValue is string sValue ? sValue : sDefault;
		}

		public static int GetInt(string sKey) { return GetInt(sKey, 0); }

		public static int GetInt(string sKey, int iDefault)
		{
			object pValue;
			return Values().TryGetValue(sKey, out pValue) && pValue is int iValue ? iValue : iDefault;
		}

		public static float GetFloat(string sKey) { return GetFloat(sKey, 0f); }

		public static float GetFloat(string sKey, float fDefault)
		{
			object pValue;
			return Values().TryGetValue(sKey, out pValue) && pValue is float fValue ? fValue : fDefault;
		}

		public static bool HasKey(string sKey) { return Values().ContainsKey(sKey); }

		#endregion

		#region Writing

		public static void SetString(string sKey, string sValue) { Set(sKey, sValue ?? ""); }
		public static void SetInt(string sKey, int iValue) { Set(sKey, iValue); }
		public static void SetFloat(string sKey, float fValue) { Set(sKey, fValue); }

		public static void DeleteKey(string sKey)
		{
			if (Values().Remove(sKey)) s_bDirty = true;
		}

		/// <summary>
		/// Writes the values to the file now (the frame loop also writes changed values after each frame).
		/// </summary>
		public static void Save()
		{
			s_bDirty = true;
			Flush();
		}

		private static void Set(string sKey, object pValue)
		{
			Values()[sKey] = pValue;
			s_bDirty = true;
		}

		#endregion

		#region File

		private static Dictionary<string, object> Values()
		{
			if (s_vValues != null) return s_vValues;
			s_vValues = new Dictionary<string, object>();
			s_sFilePath = Path.Combine(EnginePlayer.PersistentDataPath, FILE_NAME);
			if (!File.Exists(s_sFilePath)) return s_vValues;
			foreach (string sLine in File.ReadAllLines(s_sFilePath, Encoding.UTF8))
			{
				string[] vParts = sLine.Split('\t');
				if (vParts.Length != 3) continue;
				string sKey = Unescape(vParts[1]);
				string sValue = Unescape(vParts[2]);
				switch (vParts[0])
				{
					case "i": s_vValues[sKey] = int.Parse(sValue, CultureInfo.InvariantCulture); break;
					case "f": s_vValues[sKey] = float.Parse(sValue, CultureInfo.InvariantCulture); break;
					default: s_vValues[sKey] = sValue; break;
				}
			}
			return s_vValues;
		}

		/// <summary>
		/// Writes changed values to the file they were read from.
		/// </summary>
		internal static void Flush()
		{
			if (!s_bDirty || s_vValues == null) return;
			s_bDirty = false;
			StringBuilder pText = new StringBuilder();
			foreach (KeyValuePair<string, object> pPair in s_vValues)
			{
				string sType = pPair.Value is int ? "i" : (pPair.Value is float ? "f" : "s");
				string sValue = pPair.Value is float fValue ? fValue.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pPair.Value, CultureInfo.InvariantCulture);
				pText.Append(sType).Append('\t').Append(Escape(pPair.Key)).Append('\t').Append(Escape(sValue)).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(s_sFilePath));
			File.WriteAllText(s_sFilePath, pText.ToString(), new UTF8Encoding(false));
		}

		/// <summary>
		/// Writes what changed, then forgets the values; the next access reads the file again.
		/// </summary>
		internal static void ClearCache()
		{
			Flush();
			s_vValues = null;
			s_sFilePath = null;
			s_bDirty = false;
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder pText = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char cNext = s[++i];
					pText.Append(cNext == 't' ? '\t' : (cNext == 'n' ? '\n' : (cNext == 'r' ? '\r' : cNext)));
				}
				else pText.Append(c);
			}
			return pText.ToString();
		}

		#endregion
	}
}

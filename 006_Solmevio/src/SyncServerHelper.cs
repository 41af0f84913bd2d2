/*
 * Keeps one save slot per save type in two parallel arrays: pending values waiting to be sent and
 * the last values handed over as saved. PushSave writes a new value into both slots and reports
 * whether the pending slot is dirty and older than the given interval. FlushSave copies pending
 * into saved and then resets pending, while ClearSave and ClearAllSaves reset pending without
 * copying. Timing reads Unity's Time.time, so PrepareForSync restarts every pending slot's
 * interval. A separate JSON comparison walks hashtables and array lists and collects the top-level
 * keys whose values differ.
 */
using UnityEngine;
using System.Collections;

public class SyncServerHelper
{
	/// <summary>
	/// Both arrays are indexed by a SaveType_e value cast to int and hold MAX_TYPES slots, so the
	/// enum values must fall in 0..8.
	/// </summary>
	private SaveData_st[] m_pPendingData = new SaveData_st[MAX_TYPES];
	private SaveData_st[] m_pSavedData = new SaveData_st[MAX_TYPES];

	public SyncServerHelper()
	{
	}

	private static int MAX_TYPES = 9;

	/// <summary>
	/// This is a struct, so writes through m_pPendingData[i] change the slot in place, while
	/// GetPendingData hands back a copy that does not write back.
	/// </summary>
	public struct SaveData_st
	{
		public bool bNeedSave;
		public float fLastSave;
		/// <summary>
		/// This stays null until the first Reset, which sets it to "none", the marker for an empty
		/// slot.
		/// </summary>
		private string sValue;
		private string sLastValue;

		/// <summary>
		/// For example, with fLastSave = 5 and Time.time = 16, an interval of 10 gives 11 &gt; 10,
		/// so this returns true if the slot is dirty.
		/// </summary>
		public bool NeedSave(float interval)
		{
			if (bNeedSave && (Time.time - fLastSave > interval))
				return true;

			return false;
		}

		public void Reset()
		{
			bNeedSave = false;
			// The outgoing value is kept in sLastValue before the slot is emptied, and the timer
			// restarts from now.
			sLastValue = sValue;
			sValue = "none";
			fLastSave = Time.time;
		}

		public string Value
		{
			get
			{
				return sValue;
			}
			set
			{
				// Setting "none" or the current value again does nothing, so the same value pushed
				// twice marks the slot dirty only once.
				if (value != "none" && value != sValue)
				{
					sValue = value;
					bNeedSave = true;
				}
			}
		}
	};

	/// <summary>
	/// Returns false if either side is null. For hashtables, each key of b is matched by string to
	/// a key of a and the values are compared recursively. At the top level (iLevel 1), the first
	/// differing key is added to pChanges with b's value and the scan stops. Array lists are
	/// compared index by index over a's length. Any other values are compared by ToString.
	/// </summary>
	private bool IsDataEqual(object a, object b, ref System.Collections.Hashtable pChanges, int iLevel = 0)
	{
		bool result = true;
		if ((a == null) || (b == null))
			return false;

		iLevel++;
		if (a is System.Collections.Hashtable)
		{
			JsonObjectHelper pJsonA = new JsonObjectHelper(a);
			JsonObjectHelper pJsonB = new JsonObjectHelper(b);
			System.Collections.Hashtable pHashA = pJsonA.ToHashtable();
			System.Collections.Hashtable pHashB = pJsonB.ToHashtable();
			foreach (System.Collections.DictionaryEntry entry in pHashB)
			{
				foreach (System.Collections.DictionaryEntry entryCache in pHashA)
				{
					if (entry.Key.ToString() == entryCache.Key.ToString())
					{
						result = IsDataEqual(entryCache.Value, entry.Value, ref pChanges, iLevel);
						break;
					}
				}

				if (iLevel == 1 && !result)
				{
					pChanges.Add(entry.Key, entry.Value);

					if (!result)
						break;
				}
			}
		}
		else if (a is System.Collections.ArrayList)
		{
			System.Collections.ArrayList pArrayA = (System.Collections.ArrayList)a;
			System.Collections.ArrayList pArrayB = (System.Collections.ArrayList)b;
			for (int i = 0; i < pArrayA.Count; i++)
			{
				result = IsDataEqual(pArrayA[i], pArrayB[i], ref pChanges, iLevel);
				if (!result)
					break;
			}
		}
		else if (a.ToString() != b.ToString())
		{
			result = false;
		}

		return result;
	}

	/// <summary>
	/// Returns sNewValue as it is and only logs whether the two JSON strings match, along with the
	/// changed top-level keys.
	/// </summary>
	private string CleanData(int iIndex, string sCacheValue, string sNewValue)
	{
		string result = sNewValue;

		JsonObjectHelper pCacheJson = new JsonObjectHelper(sCacheValue);
		JsonObjectHelper pDataJson = new JsonObjectHelper(sNewValue);
		System.Collections.Hashtable pHash = pCacheJson.ToHashtable();
		System.Collections.Hashtable pHashData = pDataJson.ToHashtable();
		System.Collections.Hashtable pChanges = new System.Collections.Hashtable();
		if (IsDataEqual(pHash, pHashData, ref pChanges))
		{
			Debug.Log("is EQUAL");
		}
		else
		{
			Debug.Log("is nottttt even EQUAL");
		}
		Dump(pChanges);

		return result;
	}

	public void Dump(System.Collections.Hashtable pHash)
	{
		foreach (System.Collections.DictionaryEntry cacheEntry in pHash)
			Debug.Log(cacheEntry.Key + " " + cacheEntry.Value);
	}

	private bool IsNewData(int iIndex, string sNewData)
	{
		// Compares against the saved slot, not the pending one.
		string sCachedData = m_pSavedData[iIndex].Value;
		if (sCachedData != sNewData || sCachedData != string.Empty)
			return true;

		return false;
	}

	public SaveData_st GetPendingData(int iIndex)
	{
		return m_pPendingData[iIndex];
	}

	/// <summary>
	/// Counts a dirty slot as pending whatever its interval, unlike NeedSave.
	/// </summary>
	public bool HavePendingData()
	{
		for (int i = 0; i < MAX_TYPES; ++i)
		{
			if (m_pPendingData[i].bNeedSave)
				return true;
		}

		return false;
	}

	/// <summary>
	/// The interval is in seconds of Time.time, and the result is the pending slot's NeedSave check
	/// after the write.
	/// </summary>
	public bool PushSave(WebServiceHandler.SaveType_e type, string value, float interval = 10)
	{
		// test to see if it has changed
		int iType = (int)type;
		if (IsNewData(iType, value))
		{
			m_pPendingData[iType].Value = value;
			m_pSavedData[iType].Value = value;
		}
		else
		{
			Debug.LogWarning("Nothing is changed in " + type.ToString() + " value: " + value);
		}

		return m_pPendingData[iType].NeedSave(interval);
	}

	public void ClearSave(WebServiceHandler.SaveType_e type)
	{
		m_pPendingData[(int)type].Reset();
	}

	public void FlushSave(int iIndex)
	{
		// The copy must come before Reset: Reset sets pending to "none", and the setter ignores
		// "none", so copying afterwards would leave saved unchanged.
		m_pSavedData[iIndex].Value = m_pPendingData[iIndex].Value;
		m_pPendingData[iIndex].Reset();
	}

	public void FlushSave(WebServiceHandler.SaveType_e type)
	{
		FlushSave((int)type);
	}

	public void FlushSaves()
	{
		for (int i = 0; i < MAX_TYPES; ++i)
		{
			FlushSave(i);
		}
	}

	/// <summary>
	/// Only pending slots are reset, and saved values stay as they were.
	/// </summary>
	public void ClearAllSaves()
	{
		for (int i = 0; i < MAX_TYPES; ++i)
		{
			m_pPendingData[i].Reset();
		}
	}

	public void PrepareForSync()
	{
		for (int i = 0; i < MAX_TYPES; ++i)
		{
			// Restarts each interval without clearing bNeedSave.
			m_pPendingData[i].fLastSave = Time.time;
		}
	}


	/// <summary>
	/// Produces text such as " Name [true,False]" for each type: "true," appears when the slot
	/// holds a value, followed by NeedSave with a 10-second interval.
	/// </summary>
	public string DumpSaveData()
	{
		string result = string.Empty;

		for (int i = 0; i < MAX_TYPES; ++i)
		{
			WebServiceHandler.SaveType_e type = (WebServiceHandler.SaveType_e)i;
			result += " " + type.ToString() + " [";

			if (m_pPendingData[i].Value != "none")
				result += "true,";

			result += m_pPendingData[i].NeedSave(10) + "]";
		}

		return result;
	}


}

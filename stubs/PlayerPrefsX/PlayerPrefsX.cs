// Stand-in for the PlayerPrefsX community script: bools and int/string arrays kept in the engine's
// PlayerPrefs (a bool as the int 0/1, an array as its JSON text).
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class PlayerPrefsX
{
	public static bool SetBool(string name, bool value)
	{
		PlayerPrefs.SetInt(name, value ? 1 : 0);
		return true;
	}

	public static bool GetBool(string name)
	{
		return PlayerPrefs.GetInt(name, 0) == 1;
	}

	public static bool GetBool(string name, bool defaultValue)
	{
		return PlayerPrefs.HasKey(name) ? GetBool(name) : defaultValue;
	}

	public static bool SetIntArray(string key, int[] intArray)
	{
		PlayerPrefs.SetString(key, JsonMapper.ToJson(intArray));
		return true;
	}

	/// <summary>The stored array, or an empty one when there is none.</summary>
	public static int[] GetIntArray(string key)
	{
		string sJson = PlayerPrefs.GetString(key, string.Empty);
		return sJson.Length > 0 ? JsonMapper.ToObject<int[]>(sJson) : new int[0];
	}

	public static bool SetStringArray(string key, string[] stringArray)
	{
		PlayerPrefs.SetString(key, JsonMapper.ToJson(stringArray));
		return true;
	}

	/// <summary>The stored array, or an empty one when there is none.</summary>
	public static string[] GetStringArray(string key)
	{
		string sJson = PlayerPrefs.GetString(key, string.Empty);
		return sJson.Length > 0 ? JsonMapper.ToObject<string[]>(sJson) : new string[0];
	}
}

using System;
using UnityEngine;

/// <summary>
/// PlayerPrefs for values PlayerPrefs has no type for.
/// </summary>
public class RenrenorPlayerPrefs
{
	protected RenrenorPlayerPrefs() { }

	/// <summary>
	/// Stores the date (with its kind) as text under sKey.
	/// </summary>
	public static void StoreDate(string sKey, DateTime pDate)
	{
		PlayerPrefs.SetString(sKey, pDate.ToBinary().ToString());
	}

	/// <summary>
	/// The date stored under sKey, or pDefault when none (or an unreadable one) is stored.
	/// </summary>
	public static DateTime LoadDate(string sKey, DateTime pDefault)
	{
		long lBinary;
		if (!PlayerPrefs.HasKey(sKey) || !long.TryParse(PlayerPrefs.GetString(sKey), out lBinary))
			return pDefault;
		return DateTime.FromBinary(lBinary);
	}
}

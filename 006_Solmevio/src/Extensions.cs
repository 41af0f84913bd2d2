using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Conversions and number formats for stored data and texts, and bit-flag helpers for enum values.
/// </summary>
public static class Extensions
{
	#region Enum flags

	/// <summary>
	/// True when every bit of value is set in type.
	/// </summary>
	public static bool Has<T>(this Enum type, T value)
	{
		long lValue = Convert.ToInt64(value);
		return (Convert.ToInt64(type) & lValue) == lValue;
	}

	/// <summary>
	/// type with the bits of value set.
	/// </summary>
	public static T Add<T>(this Enum type, T value)
	{
		return (T)Enum.ToObject(typeof(T), Convert.ToInt64(type) | Convert.ToInt64(value));
	}

	/// <summary>
	/// type with the bits of value cleared.
	/// </summary>
	public static T Remove<T>(this Enum type, T value)
	{
		return (T)Enum.ToObject(typeof(T), Convert.ToInt64(type) & ~Convert.ToInt64(value));
	}

	#endregion

	/// <summary>
	/// The dictionary as a Hashtable (for JSON).
	/// </summary>
	public static Hashtable ToHashtable<K, V>(this IDictionary<K, V> dValues)
	{
		Hashtable pHashtable = new Hashtable();
		foreach (KeyValuePair<K, V> pPair in dValues)
			pHashtable[pPair.Key] = pPair.Value;
		return pHashtable;
	}

	/// <summary>
	/// A stored number (boxed number or text) as float; null is 0.
	/// </summary>
	public static float toFloat(this object pValue)
	{
		if (pValue == null)
			return 0f;
		return Convert.ToSingle(pValue, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The number as text: without decimals when it is within fTolerance of a whole number, else
	/// with up to two decimals.
	/// </summary>
	public static string toStringF(this float fValue, float fTolerance = 0f)
	{
		return toStringD(fValue, fTolerance);
	}

	/// <summary>
	/// The number as text: without decimals when it is within fTolerance of a whole number, else
	/// with up to two decimals.
	/// </summary>
	public static string toStringD(this double dValue, float fTolerance = 0f)
	{
		double dRounded = Math.Round(dValue);
		if (Math.Abs(dValue - dRounded) <= fTolerance)
			return dRounded.ToString("0", CultureInfo.InvariantCulture);
		return dValue.ToString("0.##", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The items joined with sSeparator (", " by default), for logs.
	/// </summary>
	public static string toString(this string[] vValues, string sSeparator = ", ")
	{
		if (vValues == null)
			return "null";
		return string.Join(sSeparator, vValues);
	}
}

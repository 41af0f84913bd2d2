using System.Globalization;

/// <summary>
/// Reading numbers and flags from text (game data, server answers), with a default for text that
/// is not one.
/// </summary>
public static class RenrenorStringExtensions
{
	public static float ToFloat(this string sText, float fDefault = 0f)
	{
		float f;
		if (sText != null && float.TryParse(sText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			return f;
		return fDefault;
	}

	public static int ToInt(this string sText, int iDefault = 0)
	{
		int i;
		if (sText != null && int.TryParse(sText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
			return i;
		return iDefault;
	}

	/// <summary>
	/// "true"/"false" (any case), or a number (non-zero is true).
	/// </summary>
	public static bool ToBoolean(this string sText, bool bDefault = false)
	{
		if (sText == null)
			return bDefault;

		string s = sText.Trim();
		bool b;
		if (bool.TryParse(s, out b))
			return b;
		int i;
		if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
			return i != 0;
		return bDefault;
	}

	/// <summary>
	/// The number the text holds, or null.
	/// </summary>
	public static float? tryParseFloat(this string sText)
	{
		float f;
		if (sText != null && float.TryParse(sText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			return f;
		return null;
	}
}

using System.Globalization;
using UnityEngine;

/// <summary>
/// A colour written as hex text ("#RRGGBB", "RRGGBBAA", with or without '#'), convertible to and
/// from Color.
/// </summary>
public class RenrenorColor
{
	protected Color m_cColor;

	public RenrenorColor(Color cColor)
	{
		m_cColor = cColor;
	}

	public RenrenorColor(string sHex)
	{
		string s = sHex.TrimStart('#');
		float r = Channel(s, 0);
		float g = Channel(s, 2);
		float b = Channel(s, 4);
		float a = s.Length >= 8 ? Channel(s, 6) : 1f;
		m_cColor = new Color(r, g, b, a);
	}

	protected static float Channel(string sHex, int iStart)
	{
		return int.Parse(sHex.Substring(iStart, 2), NumberStyles.HexNumber) / 255f;
	}

	/// <summary>
	/// The colour as "rrggbb", as the text colour tags take it.
	/// </summary>
	public string ToHex()
	{
		return ToByte(m_cColor.r).ToString("x2") + ToByte(m_cColor.g).ToString("x2") + ToByte(m_cColor.b).ToString("x2");
	}

	protected static int ToByte(float f)
	{
		return Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255);
	}

	public static implicit operator Color(RenrenorColor pColor)
	{
		return pColor.m_cColor;
	}

	public static explicit operator RenrenorColor(Color cColor)
	{
		return new RenrenorColor(cColor);
	}

	public override string ToString()
	{
		return "#" + ToHex();
	}
}

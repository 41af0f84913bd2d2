using System;

/// <summary>
/// An int kept in memory only as its value XOR a random key, so the plain number never sits in a
/// field where a memory scanner could find and change it. Converts to and from int exactly; the
/// default value is 0.
/// </summary>
[Serializable]
public struct EncodedInt : IEquatable<EncodedInt>
{
	private static readonly Random m_pKeys = new Random();

	private int m_iEncoded;
	private int m_iKey;

	public EncodedInt(int iValue)
	{
		m_iKey = m_pKeys.Next(int.MinValue, int.MaxValue);
		m_iEncoded = iValue ^ m_iKey;
	}

	public int Value
	{
		get { return m_iEncoded ^ m_iKey; }
	}

	public static implicit operator int(EncodedInt pValue)
	{
		return pValue.Value;
	}

	public static implicit operator EncodedInt(int iValue)
	{
		return new EncodedInt(iValue);
	}

	/// <summary>
	/// Reads a number written as text (invariant culture).
	/// </summary>
	public static implicit operator EncodedInt(string sValue)
	{
		return new EncodedInt(int.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture));
	}

	public bool Equals(EncodedInt pOther)
	{
		return Value == pOther.Value;
	}

	public override bool Equals(object pOther)
	{
		return pOther is EncodedInt && Equals((EncodedInt)pOther);
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	public override string ToString()
	{
		return Value.ToString();
	}
}

using System;

/// <summary>
/// A long kept in memory only as its value XOR a random key. Converts to and from long exactly;
/// the default value is 0.
/// </summary>
[Serializable]
public struct EncodedLong : IEquatable<EncodedLong>
{
	private static readonly Random m_pKeys = new Random();

	private long m_lEncoded;
	private long m_lKey;

	public EncodedLong(long lValue)
	{
		m_lKey = m_pKeys.NextInt64(long.MinValue, long.MaxValue);
		m_lEncoded = lValue ^ m_lKey;
	}

	public long Value
	{
		get { return m_lEncoded ^ m_lKey; }
	}

	public static implicit operator long(EncodedLong pValue)
	{
		return pValue.Value;
	}

	public static implicit operator EncodedLong(long lValue)
	{
		return new EncodedLong(lValue);
	}

	public bool Equals(EncodedLong pOther)
	{
		return Value == pOther.Value;
	}

	public override bool Equals(object pOther)
	{
		return pOther is EncodedLong && Equals((EncodedLong)pOther);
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

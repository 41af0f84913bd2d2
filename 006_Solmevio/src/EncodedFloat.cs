using System;

/// <summary>
/// A float kept in memory only as its bits XOR a random key. Converts to and from float exactly
/// (bit for bit); the default value is 0.
/// </summary>
[Serializable]
public struct EncodedFloat : IEquatable<EncodedFloat>
{
	private static readonly Random m_pKeys = new Random();

	private int m_iEncoded;
	private int m_iKey;

	public EncodedFloat(float fValue)
	{
		m_iKey = m_pKeys.Next(int.MinValue, int.MaxValue);
		m_iEncoded = BitConverter.SingleToInt32Bits(fValue) ^ m_iKey;
	}

	public float Value
	{
		get { return BitConverter.Int32BitsToSingle(m_iEncoded ^ m_iKey); }
	}

	public static implicit operator float(EncodedFloat pValue)
	{
		return pValue.Value;
	}

	public static implicit operator EncodedFloat(float fValue)
	{
		return new EncodedFloat(fValue);
	}

	public bool Equals(EncodedFloat pOther)
	{
		return Value.Equals(pOther.Value);
	}

	public override bool Equals(object pOther)
	{
		return pOther is EncodedFloat && Equals((EncodedFloat)pOther);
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

using System;

/// <summary>
/// The Lokaki text ids of an enum value; UtilityScript.GetEnumLokakiText reads them.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LokakiID : Attribute
{
	protected int[] m_vIds;

	public LokakiID(params int[] vIds)
	{
		m_vIds = vIds;
	}

	public int[] GetIds()
	{
		return m_vIds;
	}
}

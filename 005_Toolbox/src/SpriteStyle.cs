using UnityEngine;

/// <summary>
/// A named look for sprites and texts: per state index an optional colour and an optional offset.
/// Kept by the SpriteStyleManager; applied by ApplyStyleIndex / SetStyle.
/// </summary>
[System.Serializable]
public class SpriteStyle
{
	[SerializeField]
	protected string m_sName;

	/// <summary>
	/// Colour of each state; a state past the end has none.
	/// </summary>
	[SerializeField]
	protected Color[] m_vColors = new Color[0];

	/// <summary>
	/// Offset of each state; a state past the end has none.
	/// </summary>
	[SerializeField]
	protected Vector3[] m_vOffsets = new Vector3[0];

	public string GetName()
	{
		return m_sName;
	}

	public bool HasColor( int iIndex )
	{
		return m_vColors != null && iIndex >= 0 && iIndex < m_vColors.Length;
	}

	/// <summary>
	/// The colour of a state; white when the style has none for it.
	/// </summary>
	public Color GetColor( int iIndex )
	{
		return HasColor( iIndex ) ? m_vColors[iIndex] : Color.white;
	}

	public bool HasOffset( int iIndex )
	{
		return m_vOffsets != null && iIndex >= 0 && iIndex < m_vOffsets.Length;
	}

	/// <summary>
	/// The offset of a state; zero when the style has none for it.
	/// </summary>
	public Vector3 GetOffset( int iIndex )
	{
		return HasOffset( iIndex ) ? m_vOffsets[iIndex] : Vector3.zero;
	}
}

/*
 * Crops a top sprite from its bottom and a bottom sprite from its top, leaving a visible band
 * between them, and does so in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGambScrollLIstHelper : AutoReferenceMonoBehaviour
{
	[SerializeField]
	protected SpriteRoot m_gamb_spriteTop;

	[SerializeField]
	protected SpriteRoot m_gamb_spriteBottom;

	[Range(0, 1), Tooltip("Size of visible area based on sprites sizes"), SerializeField]
	protected float m_gamb_fSize;

	[Range(0, 1), Tooltip("Position of hole we start truncating"), SerializeField]
	protected float m_gamb_fPosition = 0.5f;

#region UNITY
	protected void Start()
	{
		UpdateTruncate();
	}

	protected void Update()
	{
	}
#endregion

	public void UpdateTruncate()
	{
		Truncate(m_gamb_fSize, m_gamb_fPosition);
	}

	protected void Truncate(float fSize, float fPosition)
	{
		float fSpriteSize;
		if (m_gamb_spriteTop != null && m_gamb_spriteBottom != null)
		{
			// Each sprite carries half the total when both exist. Example: size 0.6 and position
			// 0.5 crop each sprite by 0.4·0.5 = 0.2, while position 0.7 crops the top by 0.3 and
			// the bottom by 0.1.
			fSpriteSize = 0.5f;
		}
		else
		{
			fSpriteSize = 1f;
		}

		if (m_gamb_spriteTop != null)
		{
			float fCurSize = (1f - fSize) * fSpriteSize;
			fCurSize += (m_gamb_fPosition - 0.5f) * fSpriteSize;
			m_gamb_spriteTop.TruncateBottom(fCurSize);
		}
		if (m_gamb_spriteBottom != null)
		{
			float fCurSize = (1f - fSize) * fSpriteSize;
			fCurSize -= (m_gamb_fPosition - 0.5f) * fSpriteSize;
			m_gamb_spriteBottom.TruncateTop(fCurSize);
		}
	}

	public void ResetSprites()
	{

	}

}

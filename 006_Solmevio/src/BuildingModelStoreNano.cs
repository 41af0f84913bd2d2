/*
 * Drives the nano store's fill display. SetState picks a horizontal texture offset for the rune
 * material from a four-entry table and turns on particle points up to that state. GetMaxState
 * reports the number of particle points, but SetState accepts only states 0 to 3. The rune
 * material is fetched once and cached, and only while the application is playing.
 */
using UnityEngine;

public class BuildingModelStoreNano : BuildingModelAnimatedResourceCollectorNano, IStateBuildingModel
{
	[SerializeField]
	[HideInInspector]
	protected Transform[] m_vParticlePositions;

	[HideInInspector]
	[SerializeField]
	protected Transform m_tModelRune;

	protected static readonly Vector2[] m_vStateOffsets = new Vector2[4]
	{
		new Vector2(0.035f, 0),
		new Vector2(0.023f, 0),
		new Vector2(0.010f, 0),		
		new Vector2(0.000f, 0),		
	};

	protected Material m_pMaterialRune;

	[SerializeField]
	public bool m_bNoRocksAnimation;

	[SerializeField]
	public bool m_bNoBigRockLevitation;

	public int GetMaxState()
	{
		if (m_vParticlePositions == null)
		{
			return 0;
		}
		return m_vParticlePositions.Length;
	}

	public void SetState(int iState)
	{
		if (iState < 0 || iState >= m_vStateOffsets.Length)
		{
			return;
		}

		Material pRuneMaterial = GetRuneMaterial();

		if (pRuneMaterial != null)
		{
			Vector2 vOffset = m_vStateOffsets[iState];
			pRuneMaterial.SetTextureOffset("_MainTex", vOffset);
		}

		for (int i = 0; i < m_vParticlePositions.Length; i++)
		{
			if (m_vParticlePositions[i] != null)
			{
				// Points with an index below the state are shown, so state 2 shows points 0 and 1
				// and hides the rest.
				m_vParticlePositions[i].gameObject.SetActive(i < iState);
			}
		}
		// At the last index that point is also shown, so with four points state 3 shows all of
		// them.
		if (iState == m_vParticlePositions.Length - 1)
		{
			m_vParticlePositions[iState].gameObject.SetActive(true);
		}
	}

	public bool HasParticlePosition()
	{
		return GetMaxState() > 0;
	}

	public Transform[] GetParticlePosition()
	{
		return m_vParticlePositions;
	}
	public Transform GetRuneModel()
	{
		return m_tModelRune;
	}

	protected Material GetRuneMaterial()
	{
		if (Application.isPlaying == false)
		{
			return null;
		}

		if (m_pMaterialRune == null && m_tModelRune != null && m_tModelRune.renderer != null)
		{
			m_pMaterialRune = m_tModelRune.renderer.material;
		}

		return m_pMaterialRune;
	}
}

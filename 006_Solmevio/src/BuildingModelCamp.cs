/*
 * Shows or removes the camp's particle objects depending on whether a fight is running. Outside
 * play mode they are always shown.
 */
using UnityEngine;

public class BuildingModelCamp : BuildingModel
{
	[SerializeField]
	[HideInInspector]
	protected Transform[] m_vParticles;

	public override void Start ()
	{
		base.Start();
		// GameModeChanger is consulted only in play mode. In the editor the particles are simply
		// made visible.
		if (Application.isPlaying)
		{
			// Hide particles if fighting
			if (GameModeChanger.IsFighting())
				DeleteParticles();
			// Display particles in Scene Construction
			else
				SetParticlesVisible(true);
		}
		else
			SetParticlesVisible(true);
	}

	public void SetParticlesVisible(bool bVisible)
	{
		if (m_vParticles != null)
		{
			for (int i = 0; i < m_vParticles.Length; i++)
			{
				if (m_vParticles[i] != null)
					m_vParticles[i].gameObject.SetActive(bVisible);
			}
		}
	}

	public void DeleteParticles()
	{
		if (m_vParticles != null)
		{
			for (int i = 0; i < m_vParticles.Length; i++)
			{
				// After destruction completes, these entries compare equal to null under Unity's
				// object equality, so later calls to SetParticlesVisible skip them.
				if (m_vParticles[i] != null)
					Destroy(m_vParticles[i].gameObject);
			}
		}
	}

	public Transform[] GetParticles()
	{
		return m_vParticles;
	}
}

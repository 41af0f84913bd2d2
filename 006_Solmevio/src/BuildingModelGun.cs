/*
 * Describes a tower gun. It hands out the cannon transforms and a default facing that starts at
 * the start rotation and can be turned step by step. It also provides a turning speed fixed on the
 * first request: 300 during a fight, otherwise a random value from the server definitions.
 */
using UnityEngine;

public class BuildingModelGun : BuildingModel
{
	[SerializeField]
	[HideInInspector]
	protected Transform[] m_vCannons;
	
	protected Quaternion? m_qDefaultRotation = null;
	protected float? m_fRotationSpeed = null;

	public Transform[] GetCannons()
	{
		return m_vCannons;
	}
	
	public int GetCannonsCount()
	{
		if (m_vCannons != null)
			return m_vCannons.Length;
		return 0;
	}
	
	public bool HasCannon()
	{
		if (GetCannonsCount() > 0)
			return true;
		return false;
	}

	public Quaternion GetDefaultRotation()
	{
		if (m_qDefaultRotation.HasValue)
			return m_qDefaultRotation.Value;
		return GetStartRotation();
	}

	public void AddDefaultRotation(Vector3 vRotation)
	{
		// Rotations add up in Euler angles on top of the current default. Example: from an
		// identity start, two calls with (0, 45, 0) leave a default of 90 degrees about Y.
		Vector3 vEuler = GetDefaultRotation().eulerAngles + vRotation;
		m_qDefaultRotation = Quaternion.Euler(vEuler);
	}

	public float GetRotationSpeed()
	{
		// The speed is cached after the first call, so a later change of game mode does not alter
		// it.
		if (!m_fRotationSpeed.HasValue)
		{
			if (GameModeChanger.IsFighting())
				m_fRotationSpeed = 300f;
			else
				m_fRotationSpeed = WebServiceHandler.GetInstance().m_ServerDefs.GetRandomTowerRotationSpeed();
		}

		return m_fRotationSpeed.Value;
	}
}

/*
 * Exposes the nanobot factory's platform base as its elevator, together with a start position. The
 * pillar accessors report none, so HasPillar always returns false.
 */
using UnityEngine;

public class BuildingModelNanoBotFactory : BuildingModelAnimated {

	[SerializeField]
	[HideInInspector]
	protected Transform m_tPlatformBase;

	[HideInInspector]
	[SerializeField]
	protected Vector3 m_posInitialPosition;
	
	public Transform[] GetPillars() {
		return null;
	}

	public int GetPillarsCount()
	{
		return 0;
	}

	public bool HasPillar()
	{
		if (GetPillarsCount() > 0)
		{
			return true;
		}
		return false;
	}

	public Transform GetElevator()
	{
		return m_tPlatformBase;
	}

	public Vector3 GetElevatorInitPos()
	{
		return m_vStartPos;
	}
}

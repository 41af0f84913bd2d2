/*
 * Holds the hero hall's hero slot transforms, its cup and its chair, and can put the cup and chair
 * back where they started. Awake records their starting pose, and ResetCup and ResetChair reparent
 * each one to the building transform and restore that pose, so Awake must run before either reset.
 */
using UnityEngine;

public class BuildingModelHeroesHall : BuildingModel 
{
	[HideInInspector]
	[SerializeField]
	protected Transform[] m_vHeroPositions;

	[HideInInspector]
	[SerializeField]
	protected Transform m_tCup;

	[SerializeField]
	[HideInInspector]
	protected Transform m_tChair;
	protected Vector3 m_vCupStartPosition;
	protected Quaternion m_qCupStartRotation;
	protected Vector3 m_vChairStartPosition;
	protected Quaternion m_qChairStartRotation;
	protected Vector3 m_vChairStartScale;

	protected void Awake()
	{
		if (m_tCup)
		{
			m_vCupStartPosition = m_tCup.localPosition;
			// The rotation is stored in world space and restored the same way, while the position
			// is local to the parent the cup has at Awake.
			m_qCupStartRotation = m_tCup.rotation;
		}
		if (m_tChair)
		{
			m_vChairStartPosition = m_tChair.localPosition;
			m_qChairStartRotation = m_tChair.rotation;
			m_vChairStartScale = m_tChair.localScale;
		}
	}

	public Transform[] GetHeroPositions()
	{
		return m_vHeroPositions;
	}

	public bool HasHeroPositions()
	{
		return m_vHeroPositions != null && m_vHeroPositions.Length > 0;
	}

	public Transform GetHeroPosition(HeroType eHero)
	{
		// Each listed hero maps to a fixed slot from 0 to 4, and any other type gets -1. For
		// example, HERO_TESLA gives 2, and if only two slots are set that index fails the length
		// check and null is returned.
		int i = 0;

		switch (eHero)
		{
			case HeroType.HERO_MAXIMUS: i = 0; break;
			case HeroType.HERO_IRONLADY: i = 1; break;
			case HeroType.HERO_TESLA: i = 2; break;
			case HeroType.HERO_CHARGER: i = 3; break;
			case HeroType.HERO_STICKS: i = 4; break;
			default: i = -1; break;
		}

		if (i < 0 || i >= m_vHeroPositions.Length)
		{
			return null;
		}

		return m_vHeroPositions[i];
	}

	public Transform GetCup()
	{
		return m_tCup;
	}

	public void ResetCup()
	{
		if (GetCup() != null)
		{
			// Reparenting first makes the stored local position apply relative to the building
			// transform, even if the cup was moved under another parent.
			m_tCup.parent = GetTransform();
			m_tCup.localPosition = m_vCupStartPosition;
			m_tCup.rotation = m_qCupStartRotation;
		}
	}

	public Transform GetChair()
	{
		return m_tChair;
	}

	public void ResetChair()
	{
		if (GetChair() != null)
		{
			m_tChair.parent = GetTransform();
			m_tChair.localPosition = m_vChairStartPosition;
			m_tChair.rotation = m_qChairStartRotation;
			m_tChair.localScale = m_vChairStartScale;
		}
	}
}

/*
 * Sets up the main hall's queen, throne renderers and rune for the current game mode. Start checks
 * GameModeChanger.IsFighting: in a fight the queen is lifted by the base's height, otherwise the
 * rune animation starts and the queen is seated. OnDestroy cancels whatever EZAnimator is running
 * on the rune.
 */
using UnityEngine;

public class BuildingModelMainHall : BuildingModel 
{
	[SerializeField]
	[HideInInspector]
	protected AntHillQueen m_pQueen;

	[HideInInspector]
	[SerializeField]
	protected Renderer[] m_vThroneMesh;

	[SerializeField]
	[HideInInspector]
	protected Renderer m_pBase;

	[SerializeField]
	[HideInInspector]
	protected Transform m_tRune;

	public Vector3 m_vSitPosition;

	public override void Start()
	{
		base.Start();

		if (GameModeChanger.IsFighting())
		{
			if (m_pBase != null && m_pQueen != null)
			{
				Vector3 vPos = m_pQueen.GetTransform().localPosition;
				// bounds is the renderer's world-space box, so the lift is the base's world height
				// added to a local position. A base 1.5 units tall raises the queen's local y by
				// 1.5.
				float fYOffset = m_pBase.bounds.size.y;

				vPos.y += fYOffset;


				m_pQueen.GetTransform().localPosition = vPos;
			}
		}
		else
		{
			AnimateRunePlay();

			Sit(false);
		}
	}

	protected void OnDestroy()
	{
		AnimateRuneStop();
	}

	public AntHillQueen GetQueen()
	{
		return m_pQueen;
	}

	public bool HasQueen()
	{
		return m_pQueen != null;
	}

	public bool HasThroneMesh()
	{
		// Also true for an empty array, since only null counts as having no throne.
		return m_vThroneMesh != null;
	}

	public Renderer[] GetThroneMesh()
	{
		return m_vThroneMesh;
	}

	public void SetThroneVisible(bool bVisible)
	{
		if (m_vThroneMesh != null)
		{
			for (int i = 0; i < m_vThroneMesh.Length; i++)
			{
				if (m_vThroneMesh[i] != null)
				{
					m_vThroneMesh[i].enabled = bVisible;
				}
			}
		}
	}

	public void Sit(bool bForceAnim)
	{
		SetThroneVisible(true);

		if (m_pQueen != null)
		{
			// The queen is placed at the fixed m_vSitPosition, which replaces any lift applied in
			// Start.
			m_pQueen.GetTransform().localPosition = m_vSitPosition;

			if (bForceAnim == true)
			{
				m_pQueen.SetAnimation("Idle2", false, false);
			}
		}
	}

	public Transform GetRune()
	{
		return m_tRune;
	}

	public void AnimateRunePlay()
	{
		if (GetRune() != null)
		{
			AnimateTransformLevitate(GetRune(), 
				new Vector3(0f, 0f, 2f));
			AnimateTransformRotate(GetRune(), 2.5f, false, false);
		}
	}

	public void AnimateRuneStop()
	{
		if (GetRune() != null)
		{
			EZAnimator.instance.Cancel(GetRune().gameObject);
		}
	}
}

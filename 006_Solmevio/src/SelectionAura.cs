/*
 * Positions a ground-level aura and lists the BaseEnemy components found around it. Initialize
 * must run first to set the layer mask and the radius, which defaults to 10 when unset.
 */
using System.Collections.Generic;
using UnityEngine;


public class SelectionAura : BaseMonoBehaviour
{
	private List<BaseEnemy> m_unitsAround;

	public float m_radius;
    /// <summary>
    /// Passed to OverlapSphere as a layer mask, so it holds bits, not a layer index.
    /// </summary>
    private int m_layer;

    public void Initialize(ITriggerEventReceiver rec, int pLayer)
	{
		m_unitsAround = new List<BaseEnemy>();
        m_layer = pLayer;

		if(m_radius <= 0.0f)
			m_radius = 10.0f;
	}

	public void Move(Vector3 pPosition)
	{
		pPosition.y = 0.0f;
		this.GetTransform().position = pPosition;
	}

	public void Show()
	{
		GetGameObject().SetActive(true);
	}

	public void Hide()
	{
		GetGameObject().SetActive(false);
	}

	public List<BaseEnemy> GetUnitsAround(float fRadius = 10.0f)
	{

		if(m_unitsAround == null)
		{
			m_unitsAround = new List<BaseEnemy>();
		}
		else
		{
			m_unitsAround.Clear();
		}

		// Runs two queries: one of m_radius at the aura and one of fRadius 25 units above it. An
		// enemy caught by both is added twice. The same list is returned each time and cleared on
		// the next call.
		Collider[] units = Physics.OverlapSphere(GetTransform().position, m_radius, m_layer);
      Collider[] aereo_units = Physics.OverlapSphere(GetTransform().position + new Vector3(0.0f, 25.0f, 0.0f), fRadius, m_layer);
		


		List<Collider> supportArray = new List<Collider>();

		for(int i = 0; i<units.Length; ++i)
		{
			BaseEnemy pEnemy = units[i].transform.GetComponent<BaseEnemy>();
			if(pEnemy != null)
			{
				m_unitsAround.Add(pEnemy);
			}
		}

		for(int i = 0; i<aereo_units.Length; ++i)
		{
			BaseEnemy pEnemy = aereo_units[i].transform.GetComponent<BaseEnemy>();
			if(pEnemy != null)
			{
				m_unitsAround.Add(pEnemy);
			}
		}
		
		return m_unitsAround;
	}
}

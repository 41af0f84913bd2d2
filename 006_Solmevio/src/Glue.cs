/*
 * Aura that slows enemies while they are inside it. Each entering enemy gets a SlowEffect with
 * factor 1 minus m_SlowPercentage, so 0.3 gives 0.7. On exit, the first effect targeting that
 * enemy is destroyed and removed. Initialize must run before these hooks because it creates the
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class Glue : BaseAura
{
	public float m_SlowPercentage;
	public List<SlowEffect> m_pSlowEffects;

	public bool m_EditorDebug = false;

	void Start()
	{
		// With m_EditorDebug set, Test runs two seconds after Start and initializes the aura with
		// a named scene object's unit.
		if(m_EditorDebug){Invoke("Test", 2);}
	}

	void Test()
	{
		GameObject pObj = GameObject.Find("BuildingMainHall(Clone) 001");
		BaseUnity pUnit = pObj.GetComponent<BaseUnity>();
		Initialize(pUnit);
	}

	public override void Initialize(BaseUnity pOwner)
	{
		m_pSlowEffects = new List<SlowEffect>();
		base.Initialize(pOwner);
	}

	public override void OnEnemyEnter(BaseUnity pEnemy)
	{
		base.OnEnemyEnter(pEnemy);
		m_pSlowEffects.Add(new SlowEffect(pEnemy, (1 - m_SlowPercentage), true, null));
	}

	public override void OnEnemyExit(BaseUnity pEnemy)
	{
		base.OnEnemyExit(pEnemy);
		for(int i = 0; i < m_pSlowEffects.Count; ++i)
		{
			if(m_pSlowEffects[i].m_pTarget == pEnemy)
			{
				m_pSlowEffects[i].Destroy();
				m_pSlowEffects.RemoveAt(i);
				break;
			}
		}
	}
}

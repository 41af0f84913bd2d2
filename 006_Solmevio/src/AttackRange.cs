/*
 * Feeds the owner's attack-range callbacks from the aura's enter, stay and exit events, and keeps
 * the aura's enemy list current by removing an enemy when it leaves the range or dies inside it.
 */
using UnityEngine;

public class AttackRange : BaseAura
{
	// Use this for initialization
	void Start ()
	{
        Initialize(m_pOwner);
	}

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);
    }

    public override void OnEnemyEnter(BaseUnity pEnemy)
    {
        base.OnEnemyEnter(pEnemy);
        pEnemy.SetDieDelegate(RemoveEnemy);

        m_pOwner.OnEnemyEnterInAttackRange(pEnemy);
    }

    public override void OnEnemyStay(BaseUnity pEnemy)
    {
        base.OnEnemyStay(pEnemy);
        m_pOwner.OnEnemyStayInAttackRange(pEnemy);
    }

    public override void OnEnemyExit(BaseUnity pEnemy)
    {
        base.OnEnemyExit(pEnemy);
        RemoveEnemy(pEnemy);
        m_pOwner.OnEnemyExitFromAttackRange(pEnemy);
    }

    public void RemoveEnemy(BaseUnity pEnemy)
    {
        // The Contains check lets both the exit event and the die delegate call this without
        // removing the same enemy twice.
        if (GetEnemiesAround().Contains(pEnemy))
        {
            RemoveUnity(pEnemy);
        }
    }
}

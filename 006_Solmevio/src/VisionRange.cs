/*
 * Forwards the aura's enemy enter and exit events to the owner's vision-range callbacks after the
 * base aura handles them; unlike AttackRange, it adds no stay handling or die delegate.
 */
using UnityEngine;

public class VisionRange : BaseAura
{
    // Use this for initialization
    void Start()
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
        m_pOwner.OnEnemyEnterInVisionRange(pEnemy);
    }

    public override void OnEnemyExit(BaseUnity pEnemy)
    {
        base.OnEnemyExit(pEnemy);
        m_pOwner.OnEnemyExitFromVisionRange(pEnemy);
    }
}

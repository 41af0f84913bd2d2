/*
 * Tower attack that, while the tower is ready, reports a hit at the position of each enemy staying
 * in its range trigger. Init and Deinit switch trigger-stay events on and off and ignore repeated
 * calls.
 */
using UnityEngine;

public class TowerAttackRadiusBehaviour : TowerAttackBehaviour
{
    public TowerAttackRadiusBehaviour() { }

    public override void Init()
    {
        if (m_bInitied) { return; }

        base.Init();
        if (m_pOwner.GetAttackRangeTrigger() != null)
        {
            m_pOwner.GetAttackRangeTrigger().EnableTriggerStay();
        }
    }

    public override void Deinit()
    {
        if (!m_bInitied) { return; }

        base.Deinit();
        if (m_pOwner.GetAttackRangeTrigger() != null)
        {
            m_pOwner.GetAttackRangeTrigger().DisableTriggerStay();
        }
    }

    public override DamageType GetDamageType()
    {
        return DamageType.INVISIBLE;
    }

    public override void OnEnemyStayInTowerAttackRange(BaseUnity pEnemy)
    {
        base.OnEnemyStayInTowerAttackRange(pEnemy);

        if(m_pOwner == null || m_pOwner.GetBuildingState() != BuildingState.READY)
        {
            return;
        }

        Vector3 vHitPos = pEnemy.GetTransform().position;

        m_pOwner.OnBulletHit(new BaseBullet.BULLET_HIT_INFO(vHitPos, vHitPos, pEnemy, null));
    }

    /// <summary>
    /// Spreads damage across frames: base damage divided by attack speed, times frame time, e.g. 10
    /// / 2 × 0.02 = 0.1 per frame.
    /// </summary>
    public override float CalculateDamage()
    {
        return base.CalculateDamage() / m_pOwner.GetCurrentAttackSpeed() * Time.deltaTime;
    }
}

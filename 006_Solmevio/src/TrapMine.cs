/*
 * Mine trap that explodes when a grounded, non-item, non-TEAM_2 unit enters its trigger. It
 * damages every such unit within 1.5 times the explosion radius, spawns an effect from
 * "MineExplosionPool" and then kills itself. The explosion radius is set to the trigger radius
 * taken from the data's range.
 */
using UnityEngine;

public class TrapMine : BaseTrap
{
    /// <summary>
    /// LoadAttributes replaces the default of 50 with the data's attack value.
    /// </summary>
    public float m_damage = 50f;
    public float m_explosionRadius;
    private SpawnPool m_explosionPool;

    //************************
    // Sets 
    //************************ 

    public override void LoadAttributes(UnitData pData)
    {
        base.LoadAttributes(pData);

        m_damage = pData.GetAttack();
        m_triggerRadius = pData.GetRange();
        m_explosionRadius = m_triggerRadius;
    }

    public override void Initialize(bool bSkipAnimation)
    {
        base.Initialize(bSkipAnimation);
    }

    private void OnTriggerEnter(Collider pOther)
    {
        BaseUnity pUnity = pOther.GetComponent<BaseUnity>();

        if (pUnity != null && pUnity.GetUnityTeam() != TeamType.TEAM_2 && !pUnity.IsFlying() && pUnity.GetUnityType() != UnityType.Item)
        {
            Collider[] pOthers;
            // With a range of 4, units are gathered within a sphere of radius 6.
            pOthers = Physics.OverlapSphere(GetTransform().position, m_explosionRadius * 1.5f);

            for (int i = 0; i < pOthers.Length; i++)
            {
                pUnity = pOthers[i].GetComponent<BaseUnity>();

                // The check against this keeps the mine from damaging itself.
                if (pUnity != null && pUnity != this && !pUnity.IsFlying() && pUnity.GetUnityType() != UnityType.Item && pUnity.GetUnityTeam() != TeamType.TEAM_2)
                    pUnity.TakeDamage(-m_damage, pUnity.GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.ITEM_ATTACK, this);
            }

            GetExplosionPool().Spawn<ParticlePoolObject>(GetTransform().position, Quaternion.identity, null);
            // Kill follows the explosion, so each mine goes off once.
            Kill(null);
        }
    }

    private SpawnPool GetExplosionPool()
    {
        if (m_explosionPool == null)
        {
            m_explosionPool = PoolManager.GetInstance().GetPool<SpawnPool>("MineExplosionPool");
        }
        return m_explosionPool;
    }
}

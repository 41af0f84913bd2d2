/*
 * Cage trap that captures the first non-TEAM_2 enemy to enter its sphere trigger. On capture it
 * stops the enemy's behaviours, moves onto the enemy, replaces the sphere trigger with a solid box
 * collider and spawns a cage object from "CagePool". Kill first lets the enemy seek a target again
 * and then despawns the cage. m_isActive makes capture happen once per Initialize.
 */
using UnityEngine;

public class TrapCage : BaseTrap
{
    private SpawnPool m_cagePool;
    private BoxCollider m_cageCollider;
    private BaseEnemy m_enemyTraped;
    private GameObject m_goCage;
    public bool m_isActive;

    public override void Initialize(bool bSkipAnimation)
    {
        base.Initialize(bSkipAnimation);
        m_goCage = null;
        m_isActive = true;
        m_enemyTraped = null;
        m_trigger = GetGameObject().GetComponent<SphereCollider>();
        // A box collider left by an earlier capture is kept but switched off, so it does not block
        // units before the next capture.
        if (m_cageCollider != null)
            m_cageCollider.enabled = false;
    }

    //************************
    // Sets
    //************************ 

    private void OnTriggerEnter(Collider pOther)
    {
        // TrapEnemy clears m_isActive, so later enemies walking in are ignored while one is caged.
        if (!m_isActive)
            return;

        BaseEnemy pNewEnemy = pOther.GetComponent<BaseEnemy>();

        if (pNewEnemy != null && pNewEnemy.GetUnityTeam() != TeamType.TEAM_2)
            TrapEnemy(pNewEnemy);

    }

    private void TrapEnemy(BaseEnemy pEnemy)
    {
        PlayCageAnimation();
        m_isActive = false;
        m_enemyTraped = pEnemy;
        m_enemyTraped.StopBehaviours();
        // Turning off the sphere trigger stops further enter events while the box collider holds
        // the enemy.
        m_trigger.enabled = false;

        // Moving onto the enemy centres the box collider and the cage on it.
        GetTransform().position = m_enemyTraped.GetTransform().position;
        if (m_cageCollider == null)
            m_cageCollider = GetGameObject().AddComponent<BoxCollider>();
        m_cageCollider.enabled = true;
        // The box is a cube whose edge equals m_triggerRadius, so a radius of 3 gives a 3×3×3 box.
        m_cageCollider.size = new Vector3(m_triggerRadius, m_triggerRadius, m_triggerRadius);

        // If the pool cannot be found, no cage is spawned and m_goCage stays null.
        if (GetCagePool() != null)
        {
            m_goCage = GetCagePool().Spawn<Transform>(m_enemyTraped.GetTransform().position, Quaternion.identity, null).gameObject;
        }
    }

    //************************
    // Visual
    //************************

    public void PlayCageAnimation()
    {
        for (int i = 0; i < m_objectRender.Length; i++)
        {
            m_objectRender[i].SetActive(true);
            m_objectAnimation[i].Play();
        }
    }

    //************************
    // Gets
    //************************

    public override void Kill(Transform pDamageCauser)
    {
        // The enemy is freed before the base Kill runs.
        ReleaseEnemy();
        if (GetCagePool() != null)
        {
            GetCagePool().Despawn(m_goCage);
        }
        base.Kill(pDamageCauser);
    }


    //************************
    // Utils
    //************************ 
    private void ReleaseEnemy()
    {
        // The check turns the release into a no-op when nothing was caught.
        if (m_enemyTraped != null)
        {
            m_enemyTraped.SeekTarget();
            m_enemyTraped = null;
        }
    }

    /// <summary>
    /// The pool is looked up lazily and cached once found; a pool that is not found is looked up
    /// again on the next call.
    /// </summary>
    private SpawnPool GetCagePool()
    {
        if (m_cagePool == null)
        {
            m_cagePool = PoolManager.GetInstance().GetPool<SpawnPool>("CagePool");
        }
        return m_cagePool;
    }
}

/*
 * Self-destruct. OnStart spawns an explosion object from a pool chosen by enemy type, sizes its
 * damage area and takes a snapshot of the enemies inside it. The explosion fires after a scheduled
 * delay or, with no delay, on the third update. It damages each enemy hit, with barriers taking a
 * multiplied amount. It then kills and destroys the owner, plays a sound, shakes the camera while
 * the battle is running, and finishes the action.
 */
using UnityEngine;

public class FSM_ExplodeAction : FSM_BaseAction
{
    float m_fBarrierDamageMult = 1.0f;
    float m_fExplosionRange = 1.0f;
    float m_fExplosionDamage = 1.0f;
    float m_fDelay = 0.0f;
    GameObject m_pExplosionObj = null;
    public ExplodeAttackComplonent m_pExplodeAttackComplonent = null;
    int m_iFirstUpdate = 0;
    UnityState m_eLastState;
    protected BaseUnity[] m_vEnemiesAround = null;

    public static SpawnPool m_pExplosionPool = null;

    public FSM_ExplodeAction(float fExplosionRange, float fBarrierMult, float fDamage,float fDelay = 0)
    {
        m_eActionType = FSM_ACTION_TYPE.EXPLODE;
        // A non-positive barrier multiplier falls back to 1, so barriers take normal damage.
        if (fBarrierMult <= 0)
        {
            fBarrierMult = 1.0f;
        }

        // Range is stored five times larger, e.g. 2 becomes 10 for SetAuraRange.
        m_fExplosionRange = fExplosionRange * 5;
        m_fBarrierDamageMult = fBarrierMult;
        m_fExplosionDamage = fDamage;
        m_fDelay = fDelay;
    }

    protected override void OnStart()
    {
        base.OnStart();

        // The static pool is cleared on each start so the lookup below matches this owner's enemy
        // type.
        m_pExplosionPool = null;
        InitializeComponents();

        m_vEnemiesAround = null;
        // When the component exists at start, this array is kept even if empty, and DoExplosion
        // uses it instead of querying again.
        if(m_pExplodeAttackComplonent != null)
            m_vEnemiesAround = m_pExplodeAttackComplonent.GetEnemiesAroundForced().ToArray();

        // A zero or negative delay schedules nothing; it is handled frame by frame in OnUpdate.
        if (m_fDelay <= 0)
        {
        }
        else
        {
            Scheduler.Execute(DoExplosion, m_fDelay);
        }
    }
    public void InitializeComponents()
    {
        if (m_pExplosionPool == null)
        {
            if (GetOwner().m_EnemyType == EnemyType.ENEMY_FIRE_BEETLE)
                m_pExplosionPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_LadyFireExplosionPool");
            else
                m_pExplosionPool = PoolManager.GetInstance().GetPool<SpawnPool>("TickExplosionPool");
        }

        // Requires the pool lookup above to have found a pool.
        m_pExplosionObj = m_pExplosionPool.Spawn(m_pOwner.GetTransform().position);

        if (m_pExplosionObj)
        {
            m_pExplosionObj.transform.position = m_pOwner.GetTransform().position;
            m_pExplodeAttackComplonent = m_pExplosionObj.GetComponent<ExplodeAttackComplonent>();
            if (m_pExplodeAttackComplonent)
            {
                m_pExplodeAttackComplonent.m_pOwner = m_pOwner;
                m_pExplodeAttackComplonent.SetAuraRange(m_fExplosionRange);
                m_pExplodeAttackComplonent.Clear();
            }
        }

        m_iFirstUpdate = 0;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_fDelay <= 0)
        {
            // Without a component, spawning is retried and the explosion waits.
            if (m_pExplodeAttackComplonent == null)
            {
                InitializeComponents();
                return;
                
            }

            if (m_iFirstUpdate > 5)
            {
                return;
            }

            // The counter starts at 0: the first two updates raise it to 1 and 2, and the third
            // reaches DoExplosion. Setting it to 10 there makes the earlier check stop any repeat.
            if (m_iFirstUpdate < 2)
            {
                ++m_iFirstUpdate;
                return;
            }

            DoExplosion();
            m_iFirstUpdate = 10;
        }
    }

    public void DoExplosion()
    {
        BaseUnity[] pEnemiesHit = null;

        if (m_vEnemiesAround == null)
        {
            if (m_pExplodeAttackComplonent != null)
            {
                var pList = m_pExplodeAttackComplonent.GetEnemiesAroundForced();
                if (pList != null && pList.Count > 0)
                    pEnemiesHit = pList.ToArray();
            }
        }
        else
        {
            pEnemiesHit = m_vEnemiesAround;
        }

        Vector3 vOriginForce = m_pOwner.GetTransform().position;

        if (pEnemiesHit != null)
        {
            m_pOwner.AddDebug(" EXPLODE!  [" + pEnemiesHit.Length + "]");
            for (int i = pEnemiesHit.Length-1; i>= 0; i--)
            {
                string sDamage = "0";

                // Barriers take damage times m_fBarrierDamageMult, e.g. 50 with multiplier 3
                // applies -150; other units take -50.
                if (pEnemiesHit[i].GetUnityType() == UnityType.Barrier)
                {
                    pEnemiesHit[i].TakeDamage(-m_fExplosionDamage * m_fBarrierDamageMult, vOriginForce, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK, m_pOwner);
                    sDamage = (-m_fExplosionDamage * m_fBarrierDamageMult).ToString();
                }
                else
                {
                    pEnemiesHit[i].TakeDamage(-m_fExplosionDamage, vOriginForce, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK, m_pOwner);
                    sDamage = (-m_fExplosionDamage).ToString();
                }
            }
        }

        // A large negative amount, so the owner dies by its own blast.
        m_pOwner.TakeDamage(-999999, vOriginForce, DamageType.FIRE | DamageType.SPLASH, ATTACK_TYPE.BASIC_ATTACK, m_pOwner);

        if(VelsaniaAudioList.GetInstance())
            VelsaniaAudioList.GetInstance().Play("Explosion");

        m_pOwner.OnDeath();
        m_pOwner.DestroyUnity();

        // Camera shake is skipped once the battle is over.
        if (BattleInspector.HasInstance() && false == BattleInspector.GetInstance().IsAlreadyBattleFinished())
        {
            ((PlayerCamera)GameWorld.GetInstance().GetMainCamera()).Shake(0.02f);
        }

        // Finish runs last, so the finish callback fires after the owner has been destroyed.
        Finish();
    }
}

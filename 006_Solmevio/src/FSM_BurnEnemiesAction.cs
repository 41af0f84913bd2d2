/*
 * Flame-breath attack. OnStart stops any spin, attaches a pooled flame effect to the owner's
 * attack point and sets the tick interval from attack speed. Each update turns toward the target
 * and, once per interval, deals fire and splash damage to enemies inside a cone in front of the
 * owner. When the target dies or leaves range the action finishes. Both finish and cancel remove
 * the flame effect and return the owner to idle.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSM_BurnEnemiesAction : FSM_BaseAction
{


    BaseUnity m_pTaget = null;
    bool m_bAnimating = false;
    private float m_fAttackDelay = 1.0f;
    float m_attackRangeAngle = 40.0f;
    float m_minAngleRange;
    float m_maxAngleRange;
    float m_fLastAttackTime = 0;
    float m_fLastLookAtAngle = 0;

    List<string> m_animationsName = null;

    SpawnPool m_flameFXPool = null;
    ParticlePoolObject m_flameGO = null;

    public FSM_BurnEnemiesAction(BaseUnity pUnityTarget)
    {
        m_eActionType = FSM_ACTION_TYPE.BURN;
        m_pTaget = pUnityTarget;

    }

    protected override void OnStart()
    {
        base.OnStart();
        // The cone is 30 degrees wide: angles from 150 to 180 pass the check in
        // ApplyDamageOnEnemies.
        m_attackRangeAngle = 30.0f;
        m_maxAngleRange = 180.0f;
        m_minAngleRange = m_maxAngleRange - m_attackRangeAngle;
        m_fLastLookAtAngle = 999.0f;
        m_bAnimating = false;
        m_animationsName = new List<string>();
        m_animationsName.Add("Attack01");
        // The second attack clip is added only when the owner's Animation has it.
        if (m_pOwner.GetAnimation().GetClip("Attack02") != null)
        {
            m_animationsName.Add("Attack02");
        }

        if (!m_pOwner.m_pRigid.isKinematic)
        {
            m_pOwner.m_pRigid.angularVelocity = Vector3.zero;
        }

        SpawnFlamesFX();

        // The tick interval is the inverse of attack speed, e.g. speed 2 gives one damage tick
        // every 0.5 s.
        m_fAttackDelay = 1.0f / GetOwner().GetAttackSpeed();

        int iIndex = IAHelper.RandomRange(0, m_animationsName.Count);
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(), true, false, true);
    }

    public override void OnCancel()
    {
        DespawnFlamesFX();
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(), false, true, true);

        base.OnCancel();
    }

    public override void OnFinish()
    {
        DespawnFlamesFX();
        base.OnFinish();
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(), false, true, true);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // While m_bAnimating is set, UpdateAttack keeps running even when CanAttack fails.
        if (CanAttack() || m_bAnimating)
        {
            UpdateAttack();
        }
        else
        {
            Finish();
        }
    }

    public bool CanAttack()
    {
        if (m_pTaget == null || m_pOwner == null)
            return false;

        if (!m_pTaget.IsAlive() || m_pTaget.IsDead())
            return false;

        // Range is tested against the target's centre, padded by half its collider radius.
        if (!GetOwner().IsInAttackRange(m_pTaget.GetPosition(), m_pTaget.GetColliderRadius()/2))
            return false;

        return true;
    }


    bool IsInRange()
    {
        return GetOwner().IsInside(m_pTaget);
    }

    public void UpdateAttack()
    {
        bool bIsAnimIsValid = false;

        if (m_pTaget != null)
        {
            LookAtPoint(m_pTaget.GetPosition());
        }

        if (!bIsAnimIsValid)
        {
            if (Time.time - m_fLastAttackTime > m_fAttackDelay)
            {
                m_fLastAttackTime = Time.time;
                ApplyDamageOnEnemies(GetEnemeisAround());
                m_pOwner.PlaySound(ENEMIES_SOUND_LIST.RANGEATTACK);
            }
        }
    }

    public void ApplyDamageOnEnemies(List<BaseUnity> lEnemies)
    {
        float fDamage = GetOwner().GetAttackDamage();
        DamageType eType = (DamageType.FIRE | DamageType.SPLASH);
        Vector3 vOrigin = GetOwner().GetTransform().position;
        Vector3 vDir = GetOwner().GetTransform().forward;

        for (int i = 0; i < lEnemies.Count; i++)
        {
            BaseUnity pEnemy = lEnemies[i];
            if (pEnemy == null)
                continue;
            // The vector points from the enemy back to the owner, so an enemy straight ahead
            // measures 180 degrees against forward. One 20 degrees off to the side measures 160
            // and is hit; one 40 degrees off measures 140 and is not.
            Vector3 vDynamicDir = (vOrigin - pEnemy.GetTransform().position);
            float fAngle = Vector3.Angle(vDir, vDynamicDir);

            if (fAngle >= m_minAngleRange && fAngle <= m_maxAngleRange)
            {
              // Damage is passed as a negative value.
              GetOwner().ApplyDamage(pEnemy, -fDamage, pEnemy.GetTransform().position, eType, ATTACK_TYPE.BASIC_ATTACK);
            }
        }
    }

    public List<BaseUnity> GetEnemeisAround()
    {
        List<BaseUnity> lEnemiesAround = new List<BaseUnity>();

        Vector3 vPosition = GetOwner().GetPosition();
        // The search centre moves from the owner toward the target by half the attack range plus
        // half the owner's collider radius, e.g. range 10 and radius 2 shift it 6 units.
        vPosition -= (RenrenorMath.Normalize((GetOwner().GetPosition() - m_pTaget.GetPosition()))) * (GetOwner().GetAttackRange() / 2 + GetOwner().GetColliderRadius() / 2.0f);

        lEnemiesAround = IAHelper.GetEnemiesAround(vPosition, GetOwner().GetAttackRange(), GetOwner().GetUnityTeam(), GetOwner().GetEnemyLayer(), true);
        return lEnemiesAround;
    }


    public void CalculateAnimationSpeed(string sAnimName)
    {
        m_fAttackDelay = DorvenexUtility.CalculateAnimationSpeed(m_pOwner, sAnimName);
    }

    public void SpawnFlamesFX()
    {
        if (m_flameFXPool == null)
        {
            m_flameFXPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_FireBeetleSK_AttackPool");

        }

        if (m_flameFXPool != null)
        {
            m_flameGO = m_flameFXPool.Spawn<ParticlePoolObject>();
            // Parented to the attack point so the flames follow the owner as it moves and turns.
            m_flameGO.GetTransform().parent = GetOwner().m_attackPosition;
            m_flameGO.GetTransform().localPosition = Vector3.zero;
            m_flameGO.GetTransform().localEulerAngles = new Vector3(90.0f, 0.0f, 0.0f);          
        }
        else
        {
            Debug.LogError("m_flameFXPool is nuuuul");
        }
    }

    public void DespawnFlamesFX()
    {  
        // Clearing m_flameGO makes a second call do nothing.
        if (m_flameFXPool != null && m_flameGO != null)
        {
            m_flameGO.Despawn(false);
            m_flameGO = null;
        } 
    }
}

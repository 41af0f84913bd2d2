/*
 * Attack loop against one target. Each update checks range and liveness, starts an attack
 * animation once the delay since the last one has passed, and waits for the owner to stop
 * animating. It then returns to idle and restarts the delay. The action finishes when the target
 * can no longer be attacked and no animation is running. For an invincible unit target, it
 * finishes and makes the owner seek another target.
 */
using UnityEngine;

public class FSM_AttackAction : FSM_BaseAction
{
    TargetUnit m_pTarget;
    bool m_bAnimating = false;
    private float m_fAttackDelay = 1.0f;
    private float m_fOnFinishAttackTime;
    private float m_fStartedAttackAnimTime;
    public FSM_AttackAction(TargetUnit pUnityTarget)
    {
        m_eActionType = FSM_ACTION_TYPE.ATTACK;
        m_pTarget = pUnityTarget;
        
    }

    public TargetUnit GetTarget()
    {
        return m_pTarget;
    }

    public override string GetInspectorLog()
    {
        // Reads m_pTarget.name and m_pOwner directly, so both must be set.
        return "targ[" + m_pTarget.name + "]" + "\nIsAnimating[" + IsAnimating() + "]\nCanAttack[" + CanAttack()+ "]\nInAttackRange[" + m_pOwner.IsInAttackRange(m_pTarget.GetTarget()) + "]" ;
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_bAnimating = false;

        // Angular velocity is only cleared on a non-kinematic body.
        if (!m_pOwner.m_pRigid.isKinematic)
        {
            m_pOwner.m_pRigid.angularVelocity = Vector3.zero;
        }

        if (!m_pTarget.IsNull())
        {
            m_pOwner.LookAtPoint(m_pTarget.Position, false);
        }
    }

    public override void OnCancel()
    {
        m_pOwner.SetAnimation(m_pOwner.GetIdleAnim(), false, true, false);
        
        base.OnCancel();
    }
    public override void OnFinish()
    {
        base.OnFinish();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (CanAttack())
        {
            // Position-only targets skip the invincibility check.
            if (m_pTarget != null && !m_pTarget.IsByPosition() && m_pTarget.GetTarget().IsInvencible())
            {
                Finish();
                m_pOwner.SeekTarget();
            }
            else
            {
                UpdateAttack();
            }
        }
        else
        {
            // Out of range or target gone: a running attack is allowed to end before the action
            // finishes.
            if (!IsAnimating())
            {
                OnAttackAnimationComplete();
            }
            if (!m_bAnimating)
            {
                Finish();
            }
        }
    }
    
    /// <summary>
    /// True only for a unit target, not a position, that is alive and within the owner's attack
    /// range.
    /// </summary>
    public bool CanAttack()
    {
        bool bCanAttack = false;

        if (m_pTarget != null && m_pOwner != null)
        {
            var pUnit = m_pTarget.GetTarget();
            if (pUnit != null && !m_pTarget.IsByPosition() && pUnit.IsAlive() && m_pOwner.IsInAttackRange(pUnit))
            {
                bCanAttack = true;
                if (!m_bFinished)
                {
                    m_pOwner.AddDebug("ACT_Attack Finish cuz lost range");
                }
            }
        }

        return bCanAttack;
    }
    

    public void UpdateAttack()
    {
        if (m_bAnimating == false)
        {
            // m_fAttackDelay starts at 1 s and is replaced by the value computed for each chosen
            // animation.
            if (Time.time - m_fOnFinishAttackTime > m_fAttackDelay)
            {
                DoAttackAnimation();
            }
        }
        else
        {
            if (!IsAnimating())
            {
                OnAttackAnimationComplete();
            }
        }
    }

    public bool IsAnimating()
    {
        return m_pOwner.IsAnimatingAttack();
    }

    public void DoAttackAnimation()
    {
        
        m_fStartedAttackAnimTime = Time.time;
        string sAnimName = GetAttackAnimation();
        CalculateAnimationSpeed(sAnimName);

        // Heroes get their attack index reset before the new attack clip starts.
        if(m_pOwner is BaseHero)
        {
            var pOwner = (BaseHero)m_pOwner;
            pOwner.m_iAttackIndex = -1;
        }

        m_pOwner.SetAnimation(sAnimName, true, false, false);
        m_bAnimating = true;
    }

    protected virtual string GetAttackAnimation()
    {
        var aAnims = m_pOwner.GetAttackAnimations();
        RenrenorRandom random = null;
        // Defenders and attackers draw from separate named random scopes; a fresh unscoped
        // generator is used when the scope is missing.
        if (m_pOwner.m_IsDefender)
        {
            random = PRNGOrganizer.Instance.GetRNGScope("Defender-AttackAnim");
        }
        else
        {
            random = PRNGOrganizer.Instance.GetRNGScope("Attacker-AttackAnim");
        }

        if (random == null)
            random = new RenrenorRandom();

        return aAnims[random.Next(0, aAnims.Length-1)];
    }

    public void CalculateAnimationSpeed(string sAnimName)
    {
        m_fAttackDelay = DorvenexUtility.CalculateAnimationSpeed(m_pOwner, sAnimName);
    }

    public void OnAttackAnimationComplete()
    {
        if (m_pTarget != null)
        {
            m_pOwner.LookAtPoint(m_pTarget.Position, false);
        }
        m_bAnimating = false;
        // Start of the wait that UpdateAttack measures before the next attack.
        m_fOnFinishAttackTime = Time.time;
        m_pOwner.SetAnimation(m_pOwner.GetIdleAnim(), true, true, false);
    }

}

/// <summary>
/// Keeps a worker facing and animating at a building while that building upgrades. OnStart and
/// OnUpdate play the Work animation and switch the worker's particle on, and OnFinish switches it
/// off. The action finishes once the building leaves reach or stops upgrading. The owner must be a
/// Worker and the target a BaseBuilding, because both are cast without a check.
/// </summary>
public class FSM_WorkAction : FSM_BaseAction
{
    BaseBuilding m_pTarget;

    public FSM_WorkAction(BaseUnity pUnityTarget)
    {
        m_eActionType = FSM_ACTION_TYPE.WORK;
        m_pTarget = (BaseBuilding)pUnityTarget;
    }

    protected override void OnStart()
    {
        base.OnStart();
        this.m_pOwner.SetAnimation("Work", false, true, false);

        if (((Worker)this.m_pOwner).m_WorkingParticle)
        {
            ((Worker)this.m_pOwner).m_WorkingParticle.SetActive(true);
        }
    }

    public override void OnFinish()
    {
        base.OnFinish();

        // The owner may already be destroyed when the action ends; Unity's object test keeps the
        // cast below from running then.
        if (!m_pOwner)
        {
            return;
        }

        if (((Worker)this.m_pOwner).m_WorkingParticle)
        {
            ((Worker)this.m_pOwner).m_WorkingParticle.SetActive(false);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        m_pOwner.LookAtPoint(m_pTarget.GetTransform().position, true);

        // Restores the Work animation and particle whenever another animation has replaced it
        // during the action.
        if (m_pOwner.GetCurrentAnimationName() != "Work")
        {
            this.m_pOwner.SetAnimation("Work", false, true, false);

            if (((Worker)this.m_pOwner).m_WorkingParticle)
            {
                ((Worker)this.m_pOwner).m_WorkingParticle.SetActive(true);
            }
        }

        if (!GetOwner().IsInAttackRange(m_pTarget.GetPosition(), m_pTarget.GetColliderRadius() / 2.0f) || !m_pTarget.IsUpgrading())
        {
            Finish();
        }
    }
}

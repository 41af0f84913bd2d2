/*
 * Drives a worker unit that walks to buildings and works on them until they stop upgrading. GoWork
 * records the target and sets m_bSentToWork. While that flag is set, ATTACKAction switches to
 * WORKAction, which runs an FSM_WorkAction with OnCancelWork as its callback. OnCancelWork sends
 * the worker back if the building is still upgrading, and otherwise calls FinishWorking, which
 * clears the flag. The work particle is switched by animation callbacks and turned off by every
 * other action. Initialize subscribes to the upgrade-finish event and OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections;

public class Worker : UnitManagement
{
    #region protected local variables

    /// <summary>
    /// May be left unassigned; every use checks it first.
    /// </summary>
    public GameObject m_WorkingParticle;
    /// <summary>
    /// Set by GoWork and cleared only by FinishWorking; ATTACKAction reads it to choose between
    /// working and fighting.
    /// </summary>
    private bool m_bSentToWork;

    #endregion protected local variables

    public override void Initialize()
    {
        EnableWorkParticle(false);
        // Assigned before base.Initialize runs.
        m_fMovementSpeed = 10;
        base.Initialize();

        // Paired with the RemoveEvent in OnDestroy so the handler is not kept after the object is
        // destroyed.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeFinish, OnBuildingUpgradeFinish);
    }

    protected override void SetManagementConfig()
    {
        base.SetManagementConfig();
        SetAttackRange(5f);
    }

    public override void LoadSounds()
    {
        base.LoadSounds();

        LoadSound(ENEMIES_SOUND_LIST.BUILDCOMPLETED, 1);
        LoadSound(ENEMIES_SOUND_LIST.CONSTRUCTING, 1);
    }

    public override void GOTOAction()
    {
        base.GOTOAction();
        EnableWorkParticle(false);
    }

    public override void DONOTHINGAction()
    {
        base.DONOTHINGAction();
        EnableWorkParticle(false);
    }

    public override void ATTACKAction()
    {
        // A worker sent to a building that reaches the attack state works on the target instead of
        // attacking it.
        if (m_bSentToWork)
        {
            WORKAction();
            return;
        }

        base.ATTACKAction();
        EnableWorkParticle(false);
    }

    public override void SetDestination(BaseUnity pTarget, Vector3 pPosition)
    {
        AddDebug("Work. SetDestination");
        base.SetDestination(pTarget, pPosition);
        EnableWorkParticle(false);
    }

    public override void FINDAction(BaseUnity pUnity = null)
    {
        EnableWorkParticle(false);
        if (pUnity == null)
        {
            AddDebug("Work. FINDAction(BaseUnity pUnity = null)");
            FinishWorking();
            return;
        }
        base.FINDAction(pUnity);
    }

    /// <summary>
    /// With no current target this does nothing.
    /// </summary>
    public override void OnStartParallelSearch()
    {
        if (TargetUnity != null)
        {
            FINDAction(TargetUnity);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeFinish, OnBuildingUpgradeFinish);
    }

    protected void EnableWorkParticle(bool bEnable)
    {
        // Unity's bool conversion is false for both an unassigned and a destroyed object.
        if (m_WorkingParticle)
            m_WorkingParticle.SetActive(bEnable);
    }

    public void WORKAction()
    {
        // Each call builds a fresh action that replaces the previous one, and OnCancelWork is
        // passed as its completion callback.
        FsmAction = new FSM_WorkAction(TargetUnity);
        FsmAction.SetOwner(this);

        FsmAction.Execute(OnCancelWork);
        PlaySound(ENEMIES_SOUND_LIST.CONSTRUCTING);
    }

    public void OnCancelWork()
    {
        // TargetUnity must be a BaseBuilding or null; a null target falls through to
        // FinishWorking.
        BaseBuilding pBuilding = (BaseBuilding)TargetUnity;
        m_TargetSeeker.Target = null;

        // If the building is still upgrading when the action ends, GoWork is called with
        // bIsNewBuilding true, so the worker is sent back to it.
        if (pBuilding != null && pBuilding.IsUpgrading())
        {
            GoWork(pBuilding, true);
        }
        else
        {
            FinishWorking();
        }
        EnableWorkParticle(false);
    }

    public override void FINDAction(TargetUnit pUnity = null)
    {
        AddDebug("Worker. FINDAction!");
        base.FINDAction(pUnity);
    }

    public void GoWork(BaseBuilding pBuilding, bool bIsNewBuilding, bool bPlayCommandSound = false)
    {
        AddDebug("Work. GoWork(" + pBuilding.name + ", " + bIsNewBuilding + ")");

        // A new building cancels any running action and plays the command sound; otherwise the
        // worker is moved and its position snapped by SetFixedPosition.
        if (bIsNewBuilding)
        {
            if (pBuilding != null)
            {
                if (FsmAction != null)
                    FsmAction.Cancel();

                SetDestination(pBuilding, pBuilding.GetTransform().position);
                PlaySound(ENEMIES_SOUND_LIST.COMMAND);
            }
        }
        else
        {
            SetDestination(pBuilding, pBuilding.GetTransform().position);
            StartCoroutine(SetFixedPosition());
        }

        m_bSentToWork = true;
    }

    private IEnumerator SetFixedPosition()
    {
        // Waits one frame, then polls for up to 30 frames until the target has a collider. It
        // moves the rigidbody once and stops; if the collider appears on frame 3, the move happens
        // then.
        yield return null;

        for (int i = 0; i < 30; i++)
        {
            if (TargetUnity.GetCollider() != null)
            {
                Vector3 vPos = GetBuildingFixedPosition((BaseBuilding)TargetUnity);
                m_pRigid.MovePosition(vPos);
                break;
            }
            else
                yield return null;
        }
    }

    public void FinishWorking()
    {
        AddDebug("Worker. !!!FinishWorking!!!! m_bSentToWork[" + m_bSentToWork + "]");

        // Cleared before SetAnyDestination, so any work choice made from there sees the worker as
        // free.
        m_bSentToWork = false;
        SetAnimation(GetIdleAnim());
        EnableWorkParticle(false);
        SetAnyDestination();
    }

    public bool IsWorking() { return m_bSentToWork; }

    public void OnAnimHammerHit()
    {
        if (m_WorkingParticle != null)
        {
            // Deactivated first so that Scheduler.ActiveObject always takes it from inactive to
            // active on each hammer hit.
            m_WorkingParticle.SetActive(false);
            Scheduler.ActiveObject(m_WorkingParticle, true);
        }
    }

    public void OnStartConstructAnimation()
    {
        EnableWorkParticle(true);
    }

    public void OnStopConstructAnimation()
    {
        EnableWorkParticle(false);
    }

    protected void OnBuildingUpgradeFinish(RenrenorTriggerEvent pEvent)
    {
        BaseBuilding building = pEvent.GetParam<BaseBuilding>(0);

        // Reference equality: the completion sound plays only when the finished building is this
        // worker's current target.
        if (ReferenceEquals(TargetUnity, building))
        {
            PlaySound(ENEMIES_SOUND_LIST.BUILDCOMPLETED);
        }
    }
}

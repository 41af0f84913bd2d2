/*
 * Charge skill: plays the charge clip, then each update faces the target point and moves the
 * rigidbody straight toward it on the ground plane. The class has no arrival check and never calls
 * Finish itself.
 */
using UnityEngine;

public class FSM_DashAction : FSM_BaseAction
{
    private const float UNITY_SCALE = 1.0f;
    BaseAura m_pAura;
    Vector3 m_vTargetPosition;
    float SPEED_INCREASER = 1.0f;

    public FSM_DashAction(Vector3 vPosition, float fSpeed)
    {
        m_vTargetPosition = vPosition;
        SPEED_INCREASER = fSpeed;
        m_eActionType = FSM_ACTION_TYPE.USESKILL;
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_pOwner.SetAnimation("Skill_Charge", false, true, false);
    }

    public override void OnFinish()
    {
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(), false, true, false);
        base.OnFinish();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        DoFreeMovement();
    }

    public void DoFreeMovement()
    {

        Vector3 vFinalPos = m_vTargetPosition;
        vFinalPos.y = m_pOwner.GetTransform().position.y;
        Vector3 vDifference = vFinalPos - m_pOwner.GetTransform().position;
        // Step length is move speed times the multiplier times frame time, e.g. 4 × 3 × 0.02 =
        // 0.24 units per frame.
        Vector3 vFinalMove = RenrenorMath.Normalize(vFinalPos - m_pOwner.GetTransform().position) * (m_pOwner.GetCurrentMoveSpeed() * SPEED_INCREASER) * Time.deltaTime;
        m_pOwner.LookAtPoint(m_vTargetPosition, false);
        // A NaN step is replaced by no movement so MovePosition never gets an invalid position.
        if (float.IsNaN(vFinalMove.x) || float.IsNaN(vFinalMove.y) || float.IsNaN(vFinalMove.z))
        {
            vFinalMove = Vector3.zero;
        }
        Vector3 vNextPos = m_pOwner.GetTransform().position + vFinalMove;
        // Height is forced to zero rather than kept from the current position.
        vNextPos.y = 0.0f;
        m_pOwner.m_pRigid.MovePosition(vNextPos);
    }
}

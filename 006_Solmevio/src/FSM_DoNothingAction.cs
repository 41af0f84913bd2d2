/*
 * Idle action: plays the idle clip and, given a positive time, finishes after that many seconds.
 * With the default of -1 or any non-positive time it never finishes by itself.
 */
using UnityEngine;

public class FSM_DoNothingAction : FSM_BaseAction
{
    float m_fFinishTime;
    
    public FSM_DoNothingAction(float fTime = -1)
    {
        m_fFinishTime = fTime;
        m_eActionType = FSM_ACTION_TYPE.DONOTHING;
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(), false, true, true);

    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if(m_fFinishTime <= 0)
        {
            return;
        }
        if (Time.time - m_fStartTime > m_fFinishTime)
        {

            Finish();
        }
    }

    public override void OnCancel()
    {
        base.OnCancel();
    }
}

/*
 * Holds the owner in its idle animation and finishes after the given number of seconds; with a
 * time of 0 or less this timer does not finish it. The action type is DONOTHING.
 */
using UnityEngine;

public class FSM_StunAction : FSM_BaseAction
{   
    public FSM_StunAction(float pTime = 0)
    {
        m_eActionType = FSM_ACTION_TYPE.DONOTHING;
        m_fFinishTime = pTime;
    }
    protected override void OnStart()
    {
        base.OnStart();
        GetOwner().SetAnimation(GetOwner().GetIdleAnim(),false,false,true);
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        if(m_fFinishTime <= 0)
        {
            return ;
        }
        if(Time.time - m_fStartTime > m_fFinishTime)
        {
            Finish();
        }
    }
    public override void OnCancel ()
    {
        base.OnCancel ();
    }
    public override void OnFinish ()
    {
        base.OnFinish ();
    }
    float m_fFinishTime;    
}

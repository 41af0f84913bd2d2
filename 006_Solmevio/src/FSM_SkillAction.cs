/*
 * Runs for the length of a named animation divided by its playback speed, then finishes. A
 * non-positive clip length or SetNonAutoFinish(true) leaves finishing to other code. Cancelling
 * re-enables the owner's special use.
 */
using UnityEngine;

public class FSM_SkillAction : FSM_BaseAction
{   
    public FSM_SkillAction(string pAnimName,BaseEnemy pOwner)
    {
        m_eActionType = FSM_ACTION_TYPE.USESKILL;		
        m_pOwner = pOwner;
        float fLength = pOwner.GetAnimationLenght(pAnimName);
        if(fLength > 0)
        {
            // Example: a 2 s clip at speed 0.5 lasts 4 s.
            m_fFinishTime = fLength / pOwner.GetAnimation()[pAnimName].speed;
        }
        else
        {
            m_fFinishTime = 0;
        }
        m_sAnimName = pAnimName;
    }
    protected override void OnStart()
    {
        base.OnStart();
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        if(m_bNonAutoFinish)
        {
            return;
        }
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
        GetOwner().SetCanUseSpecial(true);
        base.OnCancel ();
    }
    public void SetNonAutoFinish(bool bNonAutoFinish)
    {
        m_bNonAutoFinish = bNonAutoFinish;
    }
    float m_fFinishTime;
    public string m_sAnimName;
    protected bool m_bNonAutoFinish;
}

/*
 * Plays one named clip on the owner, finishes once the clip's playback time has passed, and
 * switches the owner back to idle.
 */
using UnityEngine;

public class FSM_Animate : FSM_BaseAction
{
    string m_sAnimationName;
    float m_fFinishTime;

    public FSM_Animate(string sAnimName)
    {
        m_eActionType = FSM_ACTION_TYPE.ANIMATE;
        m_sAnimationName = sAnimName;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Playback time is clip length over clip speed, e.g. a 2 s clip at speed 2 gives 1 s.
        m_fFinishTime = m_pOwner.GetAnimationLenght(m_sAnimationName) / m_pOwner.GetAnimation()[m_sAnimationName].speed;
        m_pOwner.SetAnimation(m_sAnimationName, true, false, false);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if(Time.time - m_fStartTime > m_fFinishTime)
        {
            m_pOwner.SetAnimation(m_pOwner.GetIdleAnim(), false, true, false );
            Finish();
        }
    }
}

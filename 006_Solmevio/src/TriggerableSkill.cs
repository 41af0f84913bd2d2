/*
 * TriggerSkill does nothing during replay playback, records the use while recording with
 * auto-recording on, then runs the subclass's OnTriggerSkill.
 */
using UnityEngine;

public abstract class TriggerableSkill : BaseSkill
{
    public abstract void OnTriggerSkill();

    protected TriggerableSkill() { }

    public virtual void TriggerSkill()
    {
        if (GameModeChanger.IsReplay()) { return; }
     
        if (ReplaySystem.Instance.IsRecording && m_bAutoRecording)
        {
            RecordSkillUse();
        }

        OnTriggerSkill();
    }
}

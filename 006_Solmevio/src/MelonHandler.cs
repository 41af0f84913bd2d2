/*
 * Watches player skill activations and treats a repeat of the same skill type inside a short
 * window as a cooldown cheat, which it then punishes and reports. SetEnabled creates or destroys
 * the single host object. Start subscribes to map-change and skill events. OnSkillActived keeps
 * the last activation time per skill type in m_dSkillUse, and a map change empties that table.
 */
using UnityEngine;
using System.Collections.Generic;

public class MelonHandler : SingletonComponent<MelonHandler>
{
    /// <summary>
    /// Keyed by skill type only, so activations of the same type by different player units share
    /// one timestamp.
    /// </summary>
    protected Dictionary<SkillType, float> m_dSkillUse;

    public static void SetEnabled(bool bEnable)
    {
        if (bEnable)
        {
            if (MelonHandler.GetInstance() == null)
            {
                GameObject pGO = new GameObject("Melonpan");
                pGO.AddComponent<MelonHandler>();
            }
        }
        else if (MelonHandler.GetInstance() != null)
        {
            Object.Destroy(MelonHandler.GetInstance().gameObject);
        }
    }

    protected void Start()
    {
        Clear();

        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMapChange, OnMapChange);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnSkillActived, OnSkillActived);
    }

    protected void OnDestroy()
    {
        // Unsubscribes every handler registered for this object, so no event reaches a destroyed
        // component.
        RenrenorTriggerManager.RemoveEvent(this);
    }

    public void Clear()
    {
        m_dSkillUse = new Dictionary<SkillType, float>();
    }

    protected void OnMapChange(RenrenorTriggerEvent pEvent)
    {
        Clear();
    }

    protected void OnSkillActived(RenrenorTriggerEvent pEvent)
    {
        // Activations during replay playback are ignored and never count toward the interval.
        if (ReplaySystem.Instance.IsPlaying)
            return;

        BaseSkill pSkill = pEvent.GetParam<BaseSkill>(0);

        if (pSkill != null && pSkill.GetOwner() != null && pSkill.GetOwner().IsPlayersUnit() && pSkill.GetUseMode() == SkillUseMode.Activation)
        {
            float fDeviation = 4.90f; // 5 seconds - 100ms for latency
            SkillType eSkill = pSkill.GetSkillType();
            float fCooldown;
            float fTimeStamp = Time.realtimeSinceStartup;

            if (m_dSkillUse == null)
                m_dSkillUse = new Dictionary<SkillType, float>();

            if (m_dSkillUse != null && m_dSkillUse.TryGetValue(eSkill, out fCooldown))
            {
                float fTimeDiff = fTimeStamp - fCooldown; // sec.

                // Example: an activation at 100.0 s and another of the same type at 103.0 s gives
                // a gap of 3.0, below 4.90, so the report fires; a second activation at 105.0 s
                // would not.
                if (fTimeDiff < fDeviation)
                {
                    OnMelonSkillCooldown(pSkill.GetOwner().name, eSkill, fTimeDiff);
                }
            }

            // Stored after the check, so each activation is measured against the previous one
            // rather than the first.
            m_dSkillUse[eSkill] = fTimeStamp;
        }
    }
    
    protected void OnMelonSkillCooldown(string sName, SkillType eSkillType, float fInterval)
    {
        // Kills all player-owned BaseEnemy objects, stops bot spawning, clears cached game data
        // and reports to the web service. Any exception is logged rather than thrown back into the
        // event dispatch.
        try
        {
            BaseEnemy[] vEnemies = Object.FindObjectsOfType<BaseEnemy>();
            foreach (BaseEnemy pEnemy in vEnemies)
            {
                if (pEnemy.IsPlayersUnit())
                {
                    pEnemy.Kill(null);
                }
            }

            Defs.MAX_BOT_SPAWN = 0;

            GameDataReader.ClearCache();

            WebServiceHandler.GetInstance().OnCheatDetected();
            WebServiceHandler.GetInstance().StoreLog("CheatReport", "Cheat Detected", "Skill Cooldown cheat", string.Format("Target: \"{0}\" Skill: {1} cooldown: {2}", sName, eSkillType.ToString(), fInterval));
        }
        catch (System.Exception pException)
        {
            UnityEngine.Debug.LogError(pException.Message + "\n" + pException.StackTrace);
        }
    }
}

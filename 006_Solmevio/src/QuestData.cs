/*
 * Holds one server-issued daily quest. FromJsonObject rebuilds its numbers and creates a
 * QuestDelegate subclass from the type name stored under "quest_type", and ToJsonHashtable writes
 * the same keys back. Init and SetEnabled pass lifecycle calls on to the delegate, which feeds
 * progress back through AddProgress and SetProgress. Progress changes fire trigger events and are
 * sent to the web service, subject to a per-quest cooldown and the delegate's MayRequestUpdate.
 * Changes held back by the cooldown are flagged and resent when the cooldown timer fires. A
 * RenrenorLocker, when set and locked, freezes progress, and CompareTo defines the display order
 * of quest lists.
 */
using System;
using System.Collections;

using UnityEngine;

[System.Diagnostics.DebuggerDisplayAttribute("{DebuggerDisplay}")]
public class QuestData : JsonObjectData, System.IComparable<QuestData>
{
    // Properties -----------------------------------------------------
    protected int m_iId;
    protected int m_iQuestId;
    protected string m_sParameters;
    protected LoginRewardInfo[] m_vRewards;

    /// <summary>
    /// Raw progress, which may exceed m_iGoal; GetProgress clamps it both for display and for the
    /// value sent to the server.
    /// </summary>
    protected EncodedInt m_iProgress;
    protected EncodedInt m_iGoal;
    protected bool m_bCollected;
    /// <summary>
    /// Read from "expiration" and passed through unchanged; 0 when the key is absent.
    /// </summary>
    protected long m_iExpireTime;
    /// <summary>
    /// Minimum number of seconds between two progress uploads, compared against Time.time in
    /// MayRequestUpdate.
    /// </summary>
    protected float m_fUpdateCooldown;
    // Controller -----------------------------------------------------
    protected QuestDelegate m_pQuestDelegate;
    protected System.Action<bool> m_delOnRequest;
    /// <summary>
    /// Time.time of the last upload scheduled by RequestUpdate; reset to 0 on completion so the
    /// final upload is not held back by the cooldown.
    /// </summary>
    protected float m_fLatestUpdateRequestTime;
    /// <summary>
    /// Set when an upload was refused by the cooldown; OnCooldownReset resends if it is still set
    /// when the timer fires.
    /// </summary>
    protected bool m_bChangedProgress;
    /// <summary>
    /// While locked, SetProgress ignores every change; FromJsonObject unlocks it before loading
    /// server data.
    /// </summary>
    protected RenrenorLocker m_pLocker;

    public QuestData()
        : base()
    {
    }

    /// <summary>
    /// Progress is written clamped to the goal, and "quest_param" is left out when parameters are
    /// empty. The delegate is stored by its short class name, which FromJsonObject resolves with
    /// Type.GetType.
    /// </summary>
    public override System.Collections.Hashtable ToJsonHashtable()
    {
        System.Collections.Hashtable pData = new System.Collections.Hashtable();

        if (m_pQuestDelegate != null)
        {
            pData["quest_type"] = m_pQuestDelegate.GetType().Name;
        }
        else
        {
            pData["quest_type"] = "null";
        }

        pData["id"] = GetId();
        pData["quest_id"] = GetQuestId();
        pData["goal"] = GetGoal();

        if (!string.IsNullOrEmpty(GetParameters()))
        {
            pData["quest_param"] = GetParameters();
        }
        pData["progress"] = GetProgress();
        pData["collected"] = IsCollected();
        pData["expiration"] = GetExpiration();
        pData["rewards"] = m_vRewards;
        return pData;
    }

    public override void FromJsonObject(JsonObjectHelper pData)
    {
        base.FromJsonObject(pData);

        // Server data replaces the local state, so any lock on progress is released first.
        if (m_pLocker != null)
        {
            m_pLocker.UnlockAll();
        }

        if (pData.IsInitialized() == true)
        {
            // Quest Delegate
            string sQuestType = pData.GetString("quest_type");
            if (string.IsNullOrEmpty(sQuestType) == false)
            {
                // Only a name that resolves to a QuestDelegate subclass replaces the delegate. An
                // unknown name keeps whatever delegate the object already had, and with no
                // delegate at all the remaining fields are not read.
                Type pDelegateType = Type.GetType(sQuestType);
                if (pDelegateType != null && pDelegateType.IsSubclassOf(typeof(QuestDelegate)))
                {
                    QuestDelegate pQuestDelegate = (QuestDelegate)Activator.CreateInstance(pDelegateType);
                    m_pQuestDelegate = pQuestDelegate;
                }
            }

            if (m_pQuestDelegate != null)
            {
                m_iId = pData.GetInt("id", -1);
                m_iQuestId = pData.GetInt("quest_id", -1);
                m_sParameters = pData.GetString("quest_param");

                m_iProgress = pData.GetInt("progress", -1);
                m_iGoal = pData.GetInt("goal", -1);
                m_bCollected = pData.GetBool("collected", false);
                m_iExpireTime = pData.GetLong("expiration", 0L);
                m_vRewards = JsonObjectHelper.ParseJsonArray<LoginRewardInfo>(pData.ToArray("rewards"));
                // The delegate gets its back-reference only after all fields are loaded, so its
                // later Init can read the parameters and the goal.
                m_pQuestDelegate.SetQuestData(this);

                // Cooldown sources are tried in order: the entry's own "cooldown" value, then the
                // server definitions' daily-quest cooldown, then 5 seconds.
                if (pData.ContainsKey("cooldown"))
                {
                    m_fUpdateCooldown = pData.GetFloat("cooldown", 1.0f);
                }
                else if (WebServiceHandler.GetInstance().m_ServerDefs != null)
                {
                    m_fUpdateCooldown = WebServiceHandler.GetInstance().m_ServerDefs.GetDailyQuestUpdateCooldown();
                }
                else
                {
                    m_fUpdateCooldown = 5.0f;
                }
            }
        }
    }

    public void SetEnabled(bool bEnabled)
    {
        if (bEnabled == true)
        {
            OnEnable();
        }
        else
        {
            OnDisable();
        }
    }

    public int GetId()
    {
        return m_iId;
    }

    public int GetQuestId()
    {
        return m_iQuestId;
    }

    /// <summary>
    /// Clamped to the range 0..goal; for example, raw progress 7 with goal 5 returns 5, and -3
    /// returns 0.
    /// </summary>
    public int GetProgress()
    {
        return Mathf.Clamp((int)m_iProgress, 0, GetGoal());
    }

    public int GetGoal()
    {
        return (int)m_iGoal;
    }

    /// <summary>
    /// A goal of 0 or less yields 0 instead of dividing. Otherwise the ratio is clamped, so
    /// progress 3 of 4 gives 0.75 and 9 of 4 gives 1.
    /// </summary>
    public float GetProgressPercentage()
    {
        float fPercent;
        if ((int)m_iGoal <= 0)
        {
            fPercent = 0.0f;
        }
        else
        {
            fPercent = (int)m_iProgress / (float)(int)m_iGoal;
            fPercent = Mathf.Clamp01(fPercent);
        }
        return fPercent;
    }

    /// <summary>
    /// Compares raw values, so a goal of 0 with progress 0 already counts as completed.
    /// </summary>
    public bool IsCompleted()
    {
        bool bIsCompleted;
        if ((int)m_iProgress >= (int)m_iGoal)
        {
            bIsCompleted = true;
        }
        else
        {
            bIsCompleted = false;
        }
        return bIsCompleted;
    }

    public bool IsCollected()
    {
        return m_bCollected;
    }

    public void AddProgress(int iProgress)
    {
        SetProgress((int)m_iProgress + iProgress);
    }

    /// <summary>
    /// Order matters: the completion state and the clamped progress are captured before the write.
    /// Example with goal 5: progress 4 to 5 fires OnQuestProgress and then OnQuestCompleted,
    /// disables the delegate and uploads. Raw 5 to 6 differs from the clamped old value 5, so
    /// OnQuestProgress fires again, but nothing is uploaded because the quest was already complete.
    /// </summary>
    public void SetProgress(int iProgress)
    {
        if (m_pLocker != null && m_pLocker.IsLocked() == true)
        {
            return;
        }

        bool bWasCompleted = IsCompleted();
        int iOldProgress = GetProgress();
        m_iProgress = iProgress;
        bool bChanged = false;

        if (iOldProgress != iProgress)
        {
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnQuestProgress, this);

            if (bWasCompleted == false)
            {
                bChanged = true;
            }
        }

        if (IsCompleted() == true && bWasCompleted == false)
        {
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnQuestCompleted, this);

            bChanged = true;
            // Zeroing the last request time makes the cooldown check in MayRequestUpdate pass once
            // Time.time exceeds the cooldown, so completion is sent right away.
            m_fLatestUpdateRequestTime = 0.0f;
            SetEnabled(false);
        }

        if (bChanged == true)
        {
            RequestUpdate();
        }
    }

    public string GetParameters()
    {
        return m_sParameters;
    }

    public LoginRewardInfo[] GetRewards()
    {
        return m_vRewards;
    }

    public long GetExpiration()
    {
        return m_iExpireTime;
    }

    /// <summary>
    /// Only one callback is held, so a second call made before the response arrives replaces the
    /// first.
    /// </summary>
    public void RequestCollect(System.Action<bool> delOnRequest = null)
    {
        WebServiceHandler.GetInstance().ProcessCollectQuestReward(GetId(), OnCollectResponse);
        m_delOnRequest = delOnRequest;
    }

    /// <summary>
    /// passed == 1 marks success; on "ERROR_ACTION_NOT_ALLOWED" the quest list is requested again
    /// from DailyQuestController. The caller's callback runs once with the success flag and is then
    /// cleared.
    /// </summary>
    protected void OnCollectResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        if (passed == 1)
        {
            SetEnabled(false);
            m_bCollected = true;

            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnQuestCollected, this);
        }
        else if (result == "ERROR_ACTION_NOT_ALLOWED")
        {
            SingletonClass<DailyQuestController>.GetInstance().RequestQuests();
        }

        if (m_delOnRequest != null)
        {
            m_delOnRequest(passed == 1);
            m_delOnRequest = null;
        }
    }

    /// <summary>
    /// Either schedules an upload now and stamps the time, or flags the change so that
    /// OnCooldownReset retries once the timer started by the previous upload fires.
    /// </summary>
    protected void RequestUpdate()
    {
        float fCooldown = Time.time - m_fLatestUpdateRequestTime;

        if (MayRequestUpdate() == true)
        {
            m_fLatestUpdateRequestTime = Time.time;
            Scheduler.Execute(_RequestUpdate, null);
        }
        else
        {
            m_bChangedProgress = true;
        }
    }

    /// <summary>
    /// Sends the clamped progress, clears the pending flag and arms a timer of m_fUpdateCooldown
    /// seconds; changes made in the meantime are sent when it fires.
    /// </summary>
    protected void _RequestUpdate()
    {
        int iProgress = GetProgress();
        WebServiceHandler.GetInstance().ProcessUpdateQuestProgress(GetId(), iProgress);
        m_bChangedProgress = false;

        Scheduler.Execute(OnCooldownReset, m_fUpdateCooldown);
    }

    protected void OnCooldownReset()
    {
        if (m_bChangedProgress == true)
        {
            RequestUpdate();
        }
    }

    /// <summary>
    /// Both conditions must hold: the delegate allows uploads, and more than m_fUpdateCooldown
    /// seconds have passed; with no delegate it returns false. With cooldown 5 and the last request
    /// at 10 s, uploads are allowed again after 15 s.
    /// </summary>
    protected bool MayRequestUpdate()
    {
        bool bMayRequest = false;

        if (m_pQuestDelegate != null &&
            m_pQuestDelegate.MayRequestUpdate() == true)
        {
            float fTimeBeforeCooldown = Time.time - m_fLatestUpdateRequestTime;

            if (fTimeBeforeCooldown > m_fUpdateCooldown)
            {
                bMayRequest = true;
            }
        }

        return bMayRequest;
    }

    /// <summary>
    /// The delegate's Init runs before OnEnable, so it can parse its parameters before subscribing
    /// to events; completed quests are left disabled.
    /// </summary>
    public void Init()
    {
        if (m_pQuestDelegate != null)
        {
            m_pQuestDelegate.Init();
        }

        if (IsCompleted() == false)
        {
            SetEnabled(true);
        }
    }

    protected virtual void OnEnable()
    {
        if (m_pQuestDelegate != null)
        {
            m_pQuestDelegate.OnEnable();
        }
    }

    protected virtual void OnDisable()
    {
        if (m_pQuestDelegate != null)
        {
            m_pQuestDelegate.OnDisable();
        }
    }

    protected virtual string GetTitle(bool bWithColorTags)
    {
        if (m_pQuestDelegate != null)
        {
            return m_pQuestDelegate.GetTitle(bWithColorTags);
        }
        // Fallback used when no delegate is set: type name, parameters and goal joined for
        // debugging.
        return GetType().Name + " & " + m_sParameters + " & " + m_iGoal;
    }

    /// <summary>
    /// Replaces the "&lt;Amount&gt;" placeholder in the title with the goal in thousand format.
    /// When tags are requested, the goal is wrapped in the light-yellow color and the "[#]" close
    /// tag.
    /// </summary>
    public virtual string GetDescription(bool bWithColorTags)
    {
        string sBaseText = GetTitle(bWithColorTags);
        string sGoalText = UtilityScript.ThousandFormat(GetGoal());

        if (bWithColorTags == true)
        {
            sGoalText = Defs.GUI_LIGHT_YELLOW_COLOR + sGoalText + "[#]";
        }
        sBaseText = sBaseText.Replace("<Amount>", sGoalText);
        return sBaseText;
    }

    public void ExecuteShortcut()
    {
        if (m_pQuestDelegate != null)
        {
            m_pQuestDelegate.ExecuteShortcut();
        }
    }

    public bool HasShortcut()
    {
        if (m_pQuestDelegate != null)
        {
            return m_pQuestDelegate.HasShortcut();
        }
        return false;
    }

    /// <summary>
    /// Used by the debugger attribute on the class: delegate type, id, raw progress over goal, and
    /// the clamped percentage.
    /// </summary>
    protected virtual string DebuggerDisplay
    {
        get
        {
            string sDebuggerString = string.Format("{4} Id = {0}, Progress = {1}/{2} ({3:0%})",
                                                   UtilityScript.ThousandFormat(m_iId),
                                                   UtilityScript.ThousandFormat((int)m_iProgress),
                                                   UtilityScript.ThousandFormat((int)m_iGoal),
                                                   GetProgressPercentage(),
                                                   (m_pQuestDelegate == null ? "null" : m_pQuestDelegate.GetType().Name));
            return sDebuggerString;
        }
    }

    /// <summary>
    /// Sort keys in order: quests whose delegate is QuestFinishQuest come first, then uncollected
    /// before collected, then completed before incomplete, then ascending id. Example: an
    /// uncollected, completed quest with id 9 sorts before an uncollected, incomplete quest with id
    /// 2.
    /// </summary>
    public int CompareTo(QuestData other)
    {
        bool bIsFinishQuest = m_pQuestDelegate is QuestFinishQuest;
        bool bOtherIsFinishQuest = other.m_pQuestDelegate is QuestFinishQuest;
        int iCompare = 0;

        if (bIsFinishQuest ^ bOtherIsFinishQuest)
        {
            if (bIsFinishQuest == true)
            {
                iCompare = -1;
            }
            else
            {
                iCompare = 1;
            }
        }
        else
        {
            bool bIsCollected = IsCollected();
            bool bOtherIsCollected = other.IsCollected();

            if (bIsCollected ^ bOtherIsCollected)
            {
                if (bIsCollected == true)
                {
                    iCompare = 1;
                }
                else
                {
                    iCompare = -1;
                }
            }
            else
            {
                bool bIsCompleted = IsCompleted();
                bool bOtherIsCompleted = other.IsCompleted();

                if (bIsCompleted ^ bOtherIsCompleted)
                {
                    if (bIsCompleted == true)
                    {
                        iCompare = -1;
                    }
                    else
                    {
                        iCompare = 1;
                    }
                }
                else
                {
                    iCompare = GetId().CompareTo(other.GetId());
                }
            }
        }
        return iCompare;
    }

    /// <summary>
    /// True when any event that RenrenorTriggerManager returns for the delegate is one of the
    /// battle events listed below; false when there is no delegate.
    /// </summary>
    public bool IsVisibleInBattle()
    {
        bool bVisible = false;

        if (m_pQuestDelegate != null)
        {
            RenrenorTriggerEvent[] vEvents = RenrenorTriggerManager.GetEvents(m_pQuestDelegate);
            RenrenorTriggerManager.EVENT[] vBattleEvents = new RenrenorTriggerManager.EVENT[]
            {
                RenrenorTriggerManager.EVENT.OnBattleStart,
                RenrenorTriggerManager.EVENT.OnResourceSteal,
                RenrenorTriggerManager.EVENT.OnBuildingKilled,
                RenrenorTriggerManager.EVENT.OnEnemyKilled,
                RenrenorTriggerManager.EVENT.OnPowerupCollect,
                RenrenorTriggerManager.EVENT.OnBattleFinish,
                RenrenorTriggerManager.EVENT.OnMissionComplete,
                RenrenorTriggerManager.EVENT.OnMedalChange
            };

            for (int i = 0; i < vEvents.Length; ++i)
            {
                if (vEvents[i] != null)
                {
                    RenrenorTriggerManager.EVENT eEventType = vEvents[i].GetEventType();
                    bVisible = Array.Exists(vBattleEvents, eEvent => eEvent == eEventType);
                    if (bVisible == true)
                    {
                        break;
                    }
                }
            }
        }
        return bVisible;
    }

    /// <summary>
    /// False when there is no delegate; subclasses of T also match.
    /// </summary>
    public bool IsQuestType<T>() where T : QuestDelegate
    {
        bool bIsType = false;
        if (m_pQuestDelegate != null && m_pQuestDelegate is T)
        {
            bIsType = true;
        }
        return bIsType;
    }

    public void SetLocker(RenrenorLocker pLocker)
    {
        m_pLocker = pLocker;
    }

    public RenrenorLocker GetLocker()
    {
        return m_pLocker;
    }
}

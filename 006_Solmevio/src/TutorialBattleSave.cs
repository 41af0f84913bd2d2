/*
 * Answers every tutorial-progress query as completed or allowed. Each bool check returns true and
 * LogAttackReceived does nothing, so no caller sees a tutorial stage as pending.
 */
using UnityEngine;

public class TutorialBattleSave : SingletonClass<TutorialBattleSave>
{
    public static bool IsManagementCompleted()
    {
        return true;
    }

    public static bool IsFindDungeonCompleted()
    {
        return true;
    }
    
    public static bool IsCompleted()
    {
        return true;
    }

    public static void LogAttackReceived(int iAttacks)
    {
    }

    public static bool IsDailyQuestCompleted()
    {
        return true;
    }
    
    public static bool CanShowShield()
    {
        return true;
    }

    public static bool IsMissionsCompleted()
    {
        return true;
    }

    public static bool CanShowChat()
    {
        return true;
    }

    public static bool IsAllianceCompleted()
    {
        return true;
    }
}

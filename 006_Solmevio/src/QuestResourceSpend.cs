/*
 * Quest for spending a resource: the base class counts amounts from OnResourceSpent events, the
 * title uses Lokaki text 1557, and the quest offers no shortcut.
 */
using UnityEngine;

/// <summary>
/// 
/// </summary>
public class QuestResourceSpend : QuestResourceBase
{
    /// <summary>
    /// 
    /// </summary>
    public QuestResourceSpend()
    {
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected override RenrenorTriggerManager.EVENT GetEventTriggererType()
    {
        return RenrenorTriggerManager.EVENT.OnResourceSpent;
    }

    /// <summary>
    /// 
    /// </summary>
    protected override int GetTitleLokakit()
    {
        return 1557;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override bool HasShortcut()
    {
        return false;
    }
}

/*
 * Quest for stealing a resource: the base class counts amounts from OnResourceSteal events, and
 * the shortcut calls DorvenexUtility.DoFindMatch after the base call.
 */
using UnityEngine;

/// <summary>
/// 
/// </summary>
public class QuestResourceSteal : QuestResourceBase
{
    /// <summary>
    /// 
    /// </summary>
    public QuestResourceSteal()
    {
    }

    
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected override RenrenorTriggerManager.EVENT GetEventTriggererType()
    {
        return RenrenorTriggerManager.EVENT.OnResourceSteal;
    }

    /// <summary>
    /// 
    /// </summary>
    protected override int GetTitleLokakit()
    {
        return 1547;
    }


    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        DorvenexUtility.DoFindMatch();
    }
}

/*
 * Quest for starting battles from one FindMatchPopup section, which Init reads from the quest
 * parameters. OnBattleStart adds one progress when the started battle's section matches, and the
 * shortcut opens the find-match view on that section.
 */
using UnityEngine;


/// <summary>
/// 
/// </summary>
public class QuestStartAttack : QuestDelegate
{
    /// <summary>
    /// 
    /// </summary>
    protected FindMatchPopup.MENU_SECTION m_eBattleMode;



    /// <summary>
    /// 
    /// </summary>
    public QuestStartAttack()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    public override void Init()
    {
        // read needed war info from parameter
        m_eBattleMode = UtilityScript.ConvertEnum<FindMatchPopup.MENU_SECTION>(GetParameters());
        base.Init();
    }

    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // init hooks
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBattleStart, OnBattleStart);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        string sTitle;

        if (m_eBattleMode == FindMatchPopup.MENU_SECTION.WarList)
        {
            sTitle = Lokaki.GetText(1585);
        }
        else if (m_eBattleMode == FindMatchPopup.MENU_SECTION.EnemyList)
        {
            sTitle = Lokaki.GetText(1586);
        }
        else
        {
            // Sections other than WarList and EnemyList get this fixed text.
            sTitle = "Attack!";
        }

        return sTitle;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        // The quest's own section is passed, so the shortcut lands on the view whose battles
        // count.
        OpenFindMatch(m_eBattleMode);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override bool HasShortcut()
    {
        bool bHasShortcut = true;

        // A WarList quest offers no shortcut unless the clan war state is WAR_ACTIVE; every other
        // section always has one.
        if (m_eBattleMode == FindMatchPopup.MENU_SECTION.WarList
             && ClanInfoController.Instance.WarState != ClanInfoController.WarState_e.WAR_ACTIVE)
        {
            bHasShortcut = false;
        }

        return bHasShortcut;
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnBattleStart(RenrenorTriggerEvent pEvent)
    {
        // Parameter 0 holds the section the battle was started from.
        FindMatchPopup.MENU_SECTION eBattleMode = pEvent.GetParam<FindMatchPopup.MENU_SECTION>(0);
        if (eBattleMode == m_eBattleMode)
        {
            AddProgress(1);
        }
    }
}

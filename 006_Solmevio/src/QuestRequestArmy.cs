/*
 * Tracks a quest of requesting troops of one TroopDonationType, which Init reads from the quest
 * parameters. OnRequestArmy adds one progress for each request event of the same type, and the
 * shortcut opens the train popup for a unit that matches the type.
 */
using UnityEngine;

/// <summary>
/// 
/// </summary>
public class QuestRequestArmy : QuestDelegate
{
    /// <summary>
    /// 
    /// </summary>
    protected TroopDonationType m_eDonationType;



    /// <summary>
    /// 
    /// </summary>
    public QuestRequestArmy()
    {
    }


    /// <summary>
    /// 
    /// </summary>
    public override void Init()
    {
        m_eDonationType = UtilityScript.ConvertEnum<TroopDonationType>(GetParameters());

        base.Init();
    }

    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // init hooks
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnRequestArmy, OnRequestArmy);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        string sTitle;

        // Defender
        if (m_eDonationType == TroopDonationType.DEFENDER)
        {
            sTitle = Lokaki.GetText(1560);
        }
        else if (m_eDonationType == TroopDonationType.UNIT)
        {
            sTitle = Lokaki.GetText(1559);
        }
        else
        {
            // Types other than DEFENDER and UNIT get this fixed text instead of a Lokaki entry.
            sTitle = "Request!";
        }

        return sTitle;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();


        // For any other donation type the shortcut does nothing beyond base.ExecuteShortcut.
        if (m_eDonationType == TroopDonationType.DEFENDER)
        {
            OpenTrainPopup(EnemyType.ENEMY_DEFENDER_BOSS);
        }
        else if (m_eDonationType == TroopDonationType.UNIT)
        {
            OpenTrainPopup(EnemyType.ENEMY_BEETLE);
        }
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnRequestArmy(RenrenorTriggerEvent pEvent)
    {
        TroopDonationType eDonationType = pEvent.GetParam<TroopDonationType>(0);
        // Parameter 0 of the event carries the requested type; a different type adds nothing.
        if (m_eDonationType == eDonationType)
        {
            AddProgress(1);
        }
    }
}

/*
 * Quest for training units of one EnemyType, which is read from the quest parameters.
 * OnEnemyTrained adds the number of trained units of that type, and the shortcut opens the train
 * popup for it.
 */
using UnityEngine;
using System;


/// <summary>
/// 
/// </summary>
public class QuestTrainArmy : QuestDelegate
{
    /// <summary>
    /// 
    /// </summary>
    protected EnemyType m_eEnemyType;

    /// <summary>
    /// 
    /// </summary>
    public QuestTrainArmy()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    public override void Init()
    {
        m_eEnemyType = UtilityScript.ConvertEnum<EnemyType>(GetParameters());

        base.Init();
    }


    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // init hooks
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyTrained, OnEnemyTrained);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        // The "<Name>" placeholder is replaced with the unit type's text through ParseColorTags.
        string sTitle = Lokaki.GetText(1561).Replace("<Name>", ParseColorTags(m_eEnemyType.GetEnumLokakiText(), bWithColorTags));
        return sTitle;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();

        OpenTrainPopup(m_eEnemyType);
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnEnemyTrained(RenrenorTriggerEvent pEvent)
    {
        ArmyData pArmyData = pEvent.GetParam<ArmyData>(0);
        if (pArmyData != null)
        {
            // Only the quest's type counts: an ArmyData with 5 of that type and 3 of another adds
            // 5, while a null army or an amount of 0 adds nothing.
            int iAmount = pArmyData.GetAmountByType(m_eEnemyType);
            if (iAmount > 0)
            {
                AddProgress(iAmount);
            }
        }
    }
}

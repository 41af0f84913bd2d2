/*
 * Shared base for quests that count amounts of one resource type, which Init reads from the quest
 * parameters. Subclasses choose the trigger event through GetEventTriggererType and the title text
 * through GetTitleLokakit. OnResourceTrigger then adds the reported amount whenever that event
 * names the quest's resource.
 */
using UnityEngine;
using System;

/// <summary>
/// 
/// </summary>
public abstract class QuestResourceBase : QuestDelegate
{    
    /// <summary>
    /// 
    /// </summary>
    protected RESOURCE_TYPE m_eResourceType;



    /// <summary>
    /// 
    /// </summary>
    protected QuestResourceBase()
    {
    }


    /// <summary>
    /// 
    /// </summary>
    public override void Init()
    {
        base.Init();

        m_eResourceType = UtilityScript.ConvertEnum<RESOURCE_TYPE>(GetParameters());
    }
    
    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // init hooks
        if (m_eResourceType == RESOURCE_TYPE.Thorium
            || m_eResourceType == RESOURCE_TYPE.Nano
            || m_eResourceType == RESOURCE_TYPE.Trophy)
        {
            // Reached only for Thorium, Nano and Trophy; quests for other resource types get no
            // handler and so no progress from this class.
            RenrenorTriggerManager.AddEvent(GetEventTriggererType(), OnResourceTrigger);
        }
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        Color vColor = DorvenexUtility.GetResourceColor(m_eResourceType);
        // The "<Name>" placeholder is replaced with the resource's text, passed through
        // ParseColorTags with the resource color and bWithColorTags.
        string sTitle = Lokaki.GetText(GetTitleLokakit()).Replace("<Name>", ParseColorTags(m_eResourceType.GetEnumLokakiText(), vColor, bWithColorTags));
        return sTitle;
    }




    /// <summary>
    /// 
    /// </summary>
    protected abstract int GetTitleLokakit();

    /// <summary>
    /// 
    /// </summary>
    protected abstract RenrenorTriggerManager.EVENT GetEventTriggererType();




    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnResourceTrigger(RenrenorTriggerEvent pEvent)
    {
        RESOURCE_TYPE eResourceType = pEvent.GetParam<RESOURCE_TYPE>(0);
        int iValue = pEvent.GetParam<int>(1);
        // Parameter 0 is the resource type and parameter 1 the amount. Zero or negative amounts
        // are ignored, while an event of 250 Nano adds 250 to a Nano quest.
        if (eResourceType == m_eResourceType && iValue > 0)
        {
            AddProgress(iValue);
        }
    }
}

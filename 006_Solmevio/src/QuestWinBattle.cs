/*
 * Quest for winning battles under one of several conditions, all parsed from the same parameter
 * string in Init: reaching a medal, fighting only with listed unit types, or limiting hero use. A
 * medal quest hooks battle start and medal change, and m_bMayProgress lets each started battle add
 * at most one progress. Every other quest hooks battle finish and checks the attacker army against
 * the unit and hero rules there. The shortcut opens the find-match view with no section.
 */
using UnityEngine;
using System;


/// <summary>
/// 
/// </summary>
public class QuestWinBattle : QuestDelegate
{
    /// <summary>
    /// 
    /// </summary>
    protected MEDAL m_eMedal = MEDAL.None;

    /// <summary>
    /// 
    /// </summary>
    protected EnemyType[] m_vEnemyType = null;

    /// <summary>
    /// 
    /// </summary>
    protected int m_iMaxHeroUsage = 0;

    /// <summary>
    /// 
    /// </summary>
    protected bool m_bMayProgress = false;

    /// <summary>
    /// 
    /// </summary>
    public QuestWinBattle()
    {
    }


    /// <summary>
    /// 
    /// </summary>
    public override void Init()
    {
        base.Init();

        string sParameters = GetParameters();

        // The same string feeds three parses below: medal, unit types and the hero limit.
        m_eMedal = UtilityScript.ConvertEnum<MEDAL>(sParameters, MEDAL.None);

        EnemyType eEnemyType = UtilityScript.ConvertEnum<EnemyType>(sParameters, EnemyType.ENEMY_NAE);
        // A single parsed type gives a one-element list. Otherwise a comma-separated string
        // becomes one entry per item, each parsed with ENEMY_BEETLE as its default.
        if (eEnemyType != EnemyType.ENEMY_NAE)
        {
            m_vEnemyType = new EnemyType[1] { eEnemyType };
        }
        else if (sParameters != null && sParameters.Contains(","))
        {
            // comma list "bunny, mudball"
            string[] vTypes = sParameters.Split(',');
            m_vEnemyType = new EnemyType[vTypes.Length];
            for (int i=0; i<vTypes.Length;i++)
            {
                m_vEnemyType[i] = UtilityScript.ConvertEnum<EnemyType>(vTypes[i], EnemyType.ENEMY_BEETLE);
            }
        }
        else
        {
            // Without a type or a comma, no unit restriction applies.
            m_vEnemyType = null;
        }




        // Only the exact string "NoHeroRess" sets the hero limit to 1; any other parameter leaves
        // it at 0, which means no limit.
        if (sParameters == "NoHeroRess")
        {
            m_iMaxHeroUsage = 1;
        }
        else
        {
            m_iMaxHeroUsage = 0;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // init hooks
        if (IsMedalRequired())
        {
            // A medal quest listens only to battle start and medal change, never to battle finish.
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBattleStart, OnBattleStart);
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMedalChange, OnMedalChange);
        }
        else
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBattleFinish, OnBattleFinish);
        }

    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="bWithColorTags"></param>
    /// <returns></returns>
    public override string GetTitle(bool bWithColorTags)
    {
        string sTitle;

        if (IsMedalRequired())
        {
            // The conditions are checked in this order, so a medal title wins over the unit and
            // hero titles.
            sTitle = Lokaki.GetText(1577).Replace("<Medal>", ParseColorTags(m_eMedal.GetEnumLokakiText(), bWithColorTags));
        }
        else if (IsUnitsRequired())
        {
            // Only the first listed unit type is named in the title.
            string sUnitName = m_vEnemyType[0].GetEnumLokakiText();
            sTitle = Lokaki.GetText(1578).Replace("<Name>", ParseColorTags(sUnitName, bWithColorTags));
        }
        else if (IsRessLimited())
        {
            sTitle = Lokaki.GetText(1579);
        }
        else
        {
            sTitle = Lokaki.GetText(1576);            
        }
        
        return sTitle;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void ExecuteShortcut()
    {
        base.ExecuteShortcut();
        OpenFindMatch(FindMatchPopup.MENU_SECTION.None);
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public bool IsMedalRequired()
    {
        bool bRequired;
        if (m_eMedal != MEDAL.None)
        {
            bRequired = true;
        }
        else
        {
            bRequired = false;        
        }
        return bRequired;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public bool IsUnitsRequired()
    {
        bool bRequired;
        if (m_vEnemyType != null && m_vEnemyType.Length > 0)
        {
            bRequired = true;
        }
        else
        {
            bRequired = false;
        }
        return bRequired;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public bool IsRessLimited()
    {
        bool bRequired;
        if (m_iMaxHeroUsage > 0)
        {
            bRequired = true;
        }
        else
        {
            bRequired = false;
        }
        return bRequired;
    }



    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnBattleFinish(RenrenorTriggerEvent pEvent)
    {
        ArmyData pAttackerArmy = pEvent.GetParam<ArmyData>(0);
        MEDAL eMedal = pEvent.GetParam<MEDAL>(1);
        bool bSuccess = pEvent.GetParam<bool>(2);

        bool bValid = true;
        // Every condition requires a medal other than None; without one the battle never counts.
        if (eMedal == MEDAL.None)
        {
            bValid = false;
        }



        if (IsUnitsRequired())
        {
            // iterate over all units and check for allowed units        
            ArmyData.ArmyInfo[] vArmyInfo = pAttackerArmy.GetAllArmy(0);

            // Every non-hero entry must be one of m_vEnemyType, and a single other type fails the
            // battle. Example: with only ENEMY_BEETLE allowed, an army of heroes and beetles
            // passes, but one entry of another type fails.
            for (int i = 0; i < vArmyInfo.Length; i++)
            {
                ArmyData.ArmyInfo pArmyInfo = vArmyInfo[ i ];
                
                // hero is ok
                if (pArmyInfo.m_eUnitType == EnemyType.ENEMY_HERO)
                {
                    continue;
                }
                
                // if no specified enemy is found -> not valid
                if (!Array.Exists(m_vEnemyType, delegate(EnemyType eEnemyType) { return eEnemyType == pArmyInfo.m_eUnitType; }))
                {                    
                    bValid = false;
                    break;
                }
            }
        }


        if (IsRessLimited())
        {
            // With the limit of 1, one hero passes and two heroes fail the battle.
            int iHeroAmount = pAttackerArmy.GetAmountByType(EnemyType.ENEMY_HERO);

            // less heroes deployed 
            if (iHeroAmount > m_iMaxHeroUsage)
            {
                bValid = false;
            }
        }
        
        // All checks must pass to add one progress for the finished battle.
        if (bValid)
        {
            // critereas fullfilled
            AddProgress(1);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnBattleStart(RenrenorTriggerEvent pEvent)
    {
        // Arms the medal check for this battle; it stays set until a qualifying medal arrives.
        m_bMayProgress = true;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="pEvent"></param>
    protected void OnMedalChange(RenrenorTriggerEvent pEvent)
    {
        if (IsMedalRequired() && m_bMayProgress)
        {
            MEDAL eMedal = pEvent.GetParam<MEDAL>(0);
            // Medals compare by their underlying int values: with a required medal of value 2, a
            // change to value 2 or 3 adds progress and value 1 does not.
            if ((int)eMedal >= (int)m_eMedal)
            {
                AddProgress(1);

                // avoid multiple progress
                m_bMayProgress = false;
            }
        }
    }
}

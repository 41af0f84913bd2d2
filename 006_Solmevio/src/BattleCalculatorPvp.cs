/*
 * PvP calculator. Init scans the defender's buildings, sums what each stealable building can
 * yield, caches those buildings and takes the first main hall. It then caps the sums by the
 * player's level tables and scales the shared current steal percentages down to match.
 * UpdateStolenResource asks each cached building to steal, clamps the totals to the caps, records
 * changes for replay and adds experience. Medals, win and finish depend on the damage percentage
 * and on whether the main hall is dead.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleCalculatorPvp : BaseBattleCalculator
{
    protected BaseBuilding m_pMainHall;

    /// <summary>
    /// Filled by Init. While it is null, UpdateStolenResource returns an empty resource.
    /// </summary>
    protected IStealableBuilding[] m_vCacheStealable;

    public BattleCalculatorPvp()
    {
   
    }

    public override void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings)
	{
        base.Init(pBattleInspector, vBuildings);
        List < IStealableBuilding > lpStealable = new List< IStealableBuilding>();
        // Every entry must be non-null, because IsMainHall is called on each one.
        for (int i = 0; i < vBuildings.Length; ++i)
        {
            if (vBuildings[i] is IStealableBuilding)
            {
                IStealableBuilding pStealable = (IStealableBuilding)vBuildings[i];
                m_iMaxStealableNano += pStealable.CalcMaxStealNano();
                m_iMaxStealableThorium += pStealable.CalcMaxStealThorium();
                lpStealable.Add(pStealable);
            }

            if (m_pMainHall == null && vBuildings[i].IsMainHall())
            {
                m_pMainHall = vBuildings[i];
            }
        }

        // The player's level indexes both cap tables directly, so it must lie within their bounds.
        int iPlayerLevel = Player.GetInstance().GetData().GetLevel();
        int iMaxStealableNano = Defs.BUILDINGS_MAX_STEAL_OIL[iPlayerLevel];
        int iMaxStealableThorium = Defs.BUILDINGS_MAX_STEAL_THORIUM[iPlayerLevel];

        if (m_iMaxStealableNano > iMaxStealableNano)
        {
            // Scales the percentage by cap/sum. For example, percent 20, table cap 1000 and summed
            // 4000 give 20*1000/4000 = 5, and the cap becomes 1000.
            Defs.BUILDINGS_CURRENT_STEAL_PERCENT_OIL = Defs.BUILDINGS_STEAL_PERCENT_OIL * iMaxStealableNano / (int)m_iMaxStealableNano;
            m_iMaxStealableNano = iMaxStealableNano;
        }
        else
        {
            Defs.BUILDINGS_CURRENT_STEAL_PERCENT_OIL = Defs.BUILDINGS_STEAL_PERCENT_OIL;
        }

        if (m_iMaxStealableThorium > iMaxStealableThorium)
        {
            Defs.BUILDINGS_CURRENT_STEAL_PERCENT_THORIUM = Defs.BUILDINGS_STEAL_PERCENT_THORIUM * iMaxStealableThorium / (int)m_iMaxStealableThorium;
            m_iMaxStealableThorium = iMaxStealableThorium;
        }
        else
        {
            Defs.BUILDINGS_CURRENT_STEAL_PERCENT_THORIUM = Defs.BUILDINGS_STEAL_PERCENT_THORIUM;
        }
        
        m_vCacheStealable = lpStealable.ToArray();
    }

    public override BattleInspector.StolenResource UpdateStolenResource(bool bApply)
    {
        BattleInspector.StolenResource stResource = new BattleInspector.StolenResource();
        // During replay playback or after it has finished, nothing is stolen and an empty resource
        // is returned.
        if (m_vCacheStealable == null || ReplaySystem.Instance.IsPlaying || ReplaySystem.Instance.IsFinished )
        {
            return stResource;
        }

        // Earlier totals from the inspector are compared after the clamp to decide whether a
        // replay action is recorded.
        int iOldStolenNano = BattleInspector.GetInstance().GetStolenNanoTotal();
        int iOldStolenThorium = BattleInspector.GetInstance().GetStolenThoriumTotal();

        for (int i = 0; i < m_vCacheStealable.Length; ++i)
        {
            int iStoleAmount = 0;
            if (m_vCacheStealable[i].HasNano())
            {
                // bApply is passed to each building, which decides whether the steal is committed.
                iStoleAmount = m_vCacheStealable[i].StealNano(bApply);
                stResource.AddTotalNano(iStoleAmount);
                // Every stealable building adds to the totals, but only StoreBuilding amounts add
                // to the plain thorium and nano figures.
                if (m_vCacheStealable[i] is StoreBuilding)
                {
                    stResource.AddNano(iStoleAmount);
                }
            }

            if (m_vCacheStealable[i].HasThorium())
            {
                iStoleAmount = m_vCacheStealable[i].StealThorium(bApply);
                stResource.AddTotalThorium(iStoleAmount);
                if (m_vCacheStealable[i] is StoreBuilding)
                {
                    stResource.AddThorium(iStoleAmount);
                }
            }
        }

        // Only the totals are clamped to the caps; the plain figures are left as summed.
        if (stResource.GetTotalNano() > m_iMaxStealableNano)
        {
            stResource.SetTotalNano((int)m_iMaxStealableNano);
        }

        if (stResource.GetTotalThorium() > m_iMaxStealableThorium)
        {
            stResource.SetTotalThorium((int)m_iMaxStealableThorium);
        }

        if (stResource.GetTotalThorium() != iOldStolenThorium )
        {
            // The replay stores the new clamped total, not the change since the last call.
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.STEAL_RESOURCE, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, stResource.GetTotalThorium(), RESOURCE_TYPE.Thorium);
        }

        if (stResource.GetTotalNano() != iOldStolenNano)
        {
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.STEAL_RESOURCE, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, stResource.GetTotalNano(), RESOURCE_TYPE.Nano);
        }
        
        int iExperience = CalcExperience();
        stResource.AddExperience(iExperience);

        return stResource;
    }

    /// <summary>
    /// Starts at -1, adds 1 if the main hall is dead, then adds 2 at 100% damage or 1 at 50% or
    /// more. For example, a dead hall with 60% damage gives 1, and a dead hall with 100% damage
    /// gives 2. The sum is cast straight to MEDAL.
    /// </summary>
    public override MEDAL CalculateMedal()
    {
        int iMedal = -1;

        if (GetMainBuilding() != null && GetMainBuilding().IsDead())
        {
            iMedal += 1;
        }

        if (m_pBattleInspector.GetDamagePercentage() >= 1.0f)
        {
            iMedal += 2;
        }
        else if (m_pBattleInspector.GetDamagePercentage() >= 0.50f)
        {
            iMedal += 1;
        }

        return (MEDAL)iMedal;
    }

    /// <summary>
    /// A win needs either at least half the damage or a dead main hall.
    /// </summary>
    public override bool IsAttackerWin()
    {
        //clans fix - is victory happened should be equal to 'attack complete'
        if (m_pBattleInspector.GetDamagePercentage() >= 0.50f)
        {
            return true;
        }

        // Skipped if no main hall was found.
        if (this.GetMainBuilding() != null && this.GetMainBuilding().IsDead())
        {
            return true;
        }

        return false;
    }

    public override bool IsBattleFinished()
    {
        // Full destruction ends the battle even before the medal is updated to Gold.
        if( m_pBattleInspector.GetDamagePercentage() >= 1.0f )
        {
            return true ;
        }
       
        if (m_pBattleInspector.GetMedalAchieved() == MEDAL.Gold)
        {
            // Finish when gold medal is achieved. New messages shouldnt
            // make any difference
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Virtual, so subclasses can choose a different building for the medal, win and experience
    /// checks.
    /// </summary>
    public virtual BaseBuilding GetMainBuilding()
    {
        return m_pMainHall;
    }

    /// <summary>
    /// Returns 0 without an inspector or main hall. Otherwise the result is ceil(1000 * (hall level
    /// + 1) * damage * server multiplier). For example, hall level 2, damage 0.5 and multiplier 1.2
    /// give 1000*3*0.5*1.2 = 1800.
    /// </summary>
    protected int CalcExperience()
    {
        if (m_pBattleInspector == null || GetMainBuilding() == null)
        {
            return 0;
        }
        
        int iLevel = GetMainBuilding().GetLevel() + 1;
        float fPercentage = m_pBattleInspector.GetDamagePercentage();
		float fExpRate = 1000 * iLevel * fPercentage;

        // Without server defs, the multiplier step is skipped and the rate stays unscaled.
        if (WebServiceHandler.GetInstance().m_ServerDefs != null) {
            float heroesXpMultiplier = WebServiceHandler.GetInstance().m_ServerDefs.GetHeroesXpMultiplier();
            fExpRate *= heroesXpMultiplier;
        }
        
		int iExpGained =  Mathf.CeilToInt(fExpRate);;
        return iExpGained;
    }
}

/*
 * Mission calculator whose rewards come from the mission's MissionInfo for each medal step, not
 * from buildings. SetMissionInfo must be called before Init, because Init calls
 * CalcReward(MEDAL.Gold) to fix the caps. UpdateStolenResource recomputes the reward for the medal
 * the inspector currently holds. A win is any medal other than None, and the battle ends at Gold.
 */
using UnityEngine;

public abstract class BaseMissionCalculator : BaseBattleCalculator
{
    protected MissionInfo m_pMissionInfo;

    public override void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings)
	{
        base.Init(pBattleInspector, vBuildings);
        // The caps are the whole reward from just after the mission's stored medal up to Gold.
        BattleInspector.StolenResource stResource = CalcReward(MEDAL.Gold);
	    m_iMaxStealableThorium = stResource.GetThorium();
	    m_iMaxStealableNano = stResource.GetNano();
        m_iMaxStealableExperience = stResource.GetExperience();
	}

    public override BattleInspector.StolenResource UpdateStolenResource(bool bApply)
    {
        MEDAL eMedal = m_pBattleInspector.GetMedalAchieved();
        BattleInspector.StolenResource stResource = CalcReward(eMedal);

        // For missions the total equals the looted amount, and no clamp to the caps is applied.
        stResource.SetTotalThorium(stResource.GetThorium());
        stResource.SetTotalNano(stResource.GetNano());
        return stResource;
    }

    public override bool IsAttackerWin()
    {
        MEDAL eMedal = m_pBattleInspector.GetMedalAchieved();
        if (eMedal != MEDAL.None)
        {
            return true;
        }

        return false;
    }

    public override bool IsBattleFinished()
    {
        MEDAL eMedal = m_pBattleInspector.GetMedalAchieved();

        if (eMedal == MEDAL.Gold)
        {
            // Finish when gold medal is achieved. New messages shouldnt
            // make any difference
            return true;
        }

        return false;
    }
	
	/// <summary>
	/// Sums rewards for every medal strictly above the mission's stored medal up to the achieved
	/// one inclusive. For example, start index 1 and achieved index 3 adds the rewards for 2 and 3
	/// only. If the achieved medal is not above the stored one, the loop never runs and an empty
	/// resource is returned.
	/// </summary>
	protected BattleInspector.StolenResource CalcReward(MEDAL eAchievedMedal)
    {
        BattleInspector.StolenResource stResource = new BattleInspector.StolenResource();
      

        MEDAL eStartMedal = m_pMissionInfo.GetMedal();
        int iEndMedalIndex = (int)eAchievedMedal;
        int iStartMedalIndex = (int)eStartMedal;

        iStartMedalIndex++;
        for ( int i = iStartMedalIndex ; i <= iEndMedalIndex ; ++i )
        {
            stResource.AddThorium(m_pMissionInfo.GetThoriumReward( (MEDAL)i ));
            stResource.AddNano(m_pMissionInfo.GetNanoReward( (MEDAL)i ));
            stResource.AddExperience(m_pMissionInfo.GetExperienceReward ( (MEDAL)i ));
        }

        return stResource;
    }

    public void SetMissionInfo(MissionInfo pData)
    {
        m_pMissionInfo = pData;
    }

    /// <summary>
    /// Returns without changes when the array or the mission info is null. An attack or health
    /// value of zero or below leaves the building's own value in place.
    /// </summary>
    protected void OverwriteBuildingAttributes(params BaseBuilding[] vBuildings)
    {
        if (vBuildings == null)
        {
            return;
        }

        if (m_pMissionInfo == null)
        {
            return;
        }

        // Get new buildings hitpoints from the mission's data
        float fUpdatedAttackDamage = m_pMissionInfo.GetData().GetAttack();
        float fUpdatedHitpoints = m_pMissionInfo.GetData().GetHealth();

        for (int i = 0; i < vBuildings.Length; ++i)
        {
            BaseBuilding pBuilding = vBuildings[i];
            // Null entries are skipped, so a single null building passed through params is
            // harmless.
            if (vBuildings[i] != null)
            {
                if (fUpdatedAttackDamage > 0)
                {
                    pBuilding.SetAttackDamage(fUpdatedAttackDamage);
                }
                if (fUpdatedHitpoints > 0)
                {
                    pBuilding.SetMaxHealth(fUpdatedHitpoints, true);
                }
            }
        }
    }
}

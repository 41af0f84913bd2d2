using UnityEngine;

/// <summary>
/// Mission scorer where medals come from damage and the main hall.
/// </summary>
public class BattleCalculatorTotalDestruction : BaseMissionCalculator
{
    protected BaseBuilding m_pMainHall;

    public BattleCalculatorTotalDestruction()
    {

    }

    public override void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings)
    {
        base.Init(pBattleInspector, vBuildings);

        for (int i = 0; i < vBuildings.Length; ++i)
        {
            if (vBuildings[i] != null && vBuildings[i].IsMainHall())
            {
                m_pMainHall = vBuildings[i];
                break;
            }
        }
		
		// Only the main hall takes the mission's attack and health; passing null does nothing.
		OverwriteBuildingAttributes(m_pMainHall);
    }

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

    public override bool IsAttackerWin()
    {
        //clans fix - is victory happened should be equal to 'attack complete'
        if (m_pBattleInspector.GetDamagePercentage() >= 0.50f)
        {
            return true;
        }

        // A mission without a main hall skips this check.
        if (GetMainBuilding() != null && GetMainBuilding().IsDead())
        {
            return true;
        }

        return false;
    }

    public override bool IsBattleFinished()
    {
        if (m_pBattleInspector.GetDamagePercentage() >= 1.0f)
        {
            return true;
        }

        if (m_pBattleInspector.GetMedalAchieved() == MEDAL.Gold)
        {
            // Finish when gold medal is achieved. New messages shouldnt
            // make any difference
            return true;
        }

        return false;
    }

    public virtual BaseBuilding GetMainBuilding()
    {
        return m_pMainHall;
    }
}

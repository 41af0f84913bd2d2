/*
 * Boss-event mission calculator that keeps the total-destruction medals and main hall but pays
 * loot in proportion to damage and adds an event bonus.
 */
using UnityEngine;

public class BattleCalculatorBossEvent : BattleCalculatorTotalDestruction
{
    protected BaseBuilding m_pMainHall;

    public BattleCalculatorBossEvent()
    {
    }

    public override void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings)
    {
        base.Init(pBattleInspector, vBuildings);
    }

    public override BattleInspector.StolenResource UpdateStolenResource(bool bApply)
    {
        float fDamagePercentage = m_pBattleInspector.GetDamagePercentage();

        // The loot is the damage fraction times each cap, truncated by the cast. For example, 0.5
        // damage with a nano cap of 300 gives 150.
        int iNanoLooted = (int)(fDamagePercentage * (int)m_iMaxStealableNano);
        int iExpGained = (int)(fDamagePercentage * (int)m_iMaxStealableExperience);
        int iThoriumLooted = (int)(fDamagePercentage * (int)m_iMaxStealableThorium);

        BattleInspector.StolenResource stResource = new BattleInspector.StolenResource();

        int iBonus = m_pMissionInfo.GetData().GetBossEventBonus();
        float fMedalBonus = GameDataReader.GetBossEventMedalFactor(m_pBattleInspector.GetMedalAchieved());

        BaseBuilding pMainBuilding = GetMainBuilding();
        // The level is the main hall level plus one, or 0 without a hall, and 0 makes the event
        // bonus 0.
        int iLevel = (pMainBuilding != null) ? pMainBuilding.GetLevel() + 1 : 0;
        // For example, damage 0.5, level 3, bonus 2 and medal factor 1 give ceil(0.5*100*3*2*1) =
        // 300.
        int iEventBonus = Mathf.CeilToInt(fDamagePercentage * 100 * iLevel * iBonus * fMedalBonus);


        stResource.SetThorium(iThoriumLooted);
        stResource.SetTotalThorium(iThoriumLooted);
        stResource.SetNano(iNanoLooted);
        stResource.SetTotalNano(iNanoLooted);
        stResource.SetEventBonus(iEventBonus);
        stResource.AddExperience(iExpGained);

        return stResource;
    }
}

/*
 * PvP variant with fixed caps of 200 thorium and 100 nano that steals nothing from buildings. Loot
 * grows linearly with damage, so 0.5 damage gives 100 thorium and 50 nano, and experience comes
 * from CalcExperience as in PvP.
 */
using UnityEngine;

public class BattleCalculatorPvpFake : BattleCalculatorPvp
{
    public BattleCalculatorPvpFake()
   {
   }

    public override void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings)
	{
        base.Init(pBattleInspector, vBuildings);
        // Replaces the caps computed by the base Init, but the steal percentages that Init set
        // stay in effect.
        m_iMaxStealableThorium = 200;
        m_iMaxStealableNano = 100;
   }

    public override BattleInspector.StolenResource UpdateStolenResource(bool bApply)
    {
        float fDamagePercentage = m_pBattleInspector.GetDamagePercentage();
        // Mathf.Lerp clamps the damage fraction to 0..1, so the loot never leaves the range from 0
        // to the cap.
        int iFakeStealableThorium = Mathf.RoundToInt(Mathf.Lerp(0, m_iMaxStealableThorium, fDamagePercentage));
        int iFakeStealableNano = Mathf.RoundToInt(Mathf.Lerp(0, m_iMaxStealableNano, fDamagePercentage));
        BattleInspector.StolenResource stResource = new BattleInspector.StolenResource();
        stResource.SetThorium(iFakeStealableThorium);
        stResource.SetTotalThorium(iFakeStealableThorium);
        stResource.SetNano(iFakeStealableNano);
        stResource.SetTotalNano(iFakeStealableNano);
        int iExperience = CalcExperience();
        stResource.AddExperience(iExperience);
        return stResource;
   }
}

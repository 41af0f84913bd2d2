/*
 * Clan-war calculator. Thorium is always zero, and nano is a flat reward looked up from the enemy
 * main hall level and scaled by damage. Init does not run the PvP scan, so there is no stealable
 * cache and the shared steal percentages keep whatever value they last had. Replay actions are
 * recorded whenever a total differs from the inspector's stored total.
 */
using UnityEngine;

public class BattleCalculatorPvpWar : BattleCalculatorPvp
{
    public BattleCalculatorPvpWar() 
    {

    }

    public override void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings)
    {
        // No base Init is called here, so the inspector must be stored directly for the medal, win
        // and experience checks.
        m_pBattleInspector = pBattleInspector;
        m_iMaxStealableThorium = 0;

        int level = 0;
        for (int i = 0; i < vBuildings.Length; ++i)
        {
            if (m_pMainHall == null && vBuildings[i].IsMainHall())
            {
                m_pMainHall = vBuildings[i];
                // The level is the first main hall's level plus one; it stays 0 when there is no
                // hall, and 0 is what the reward lookup then receives. Every entry must be
                // non-null.
                level = vBuildings[i].GetLevel()+1;
            }
        }

        m_iMaxStealableNano = GameDataReader.GetWarAttackReward(level);
    }

    public override BattleInspector.StolenResource UpdateStolenResource(bool bApply)
    {
        BattleInspector.StolenResource stResource = new BattleInspector.StolenResource();
        int iOldStolenNano = BattleInspector.GetInstance().GetStolenNanoTotal();
        int iOldStolenThorium = BattleInspector.GetInstance().GetStolenThoriumTotal();
        //for proper clan wars, we need to use flat reward from database depending only on enemy base level
        stResource.SetTotalThorium(0);
        // The damage fraction times the flat reward, truncated. For example, 0.4 damage with a
        // reward of 500 gives 200.
        stResource.SetTotalNano((int)(BattleInspector.GetInstance().GetDamagePercentage() * (int)m_iMaxStealableNano));
        if (stResource.GetTotalThorium() != iOldStolenThorium)
        {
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

    private int GetBaseReward(int iEnemyLevel)
    {
        int iResultReward = GameDataReader.GetWarAttackReward(iEnemyLevel);
        return iResultReward;
    }
}

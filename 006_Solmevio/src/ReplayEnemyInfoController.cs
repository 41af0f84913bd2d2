/*
 * Fills the replay's enemy info panel with data for the attacker from the recording. It shows
 * stolen resources, damage percentage and medal. While the replay runs, or when the recording has
 * no battle data, the values come from the live BattleInspector. After the replay finishes with
 * battle data, the recorded results are used instead.
 */
using UnityEngine;

public class ReplayEnemyInfoController : ReplayPlayerInfoController
{
    [SerializeField]
    protected EnemyDamageItemData m_pEnemyBaseDmg;

    protected override PlayerInfo GetPlayerInfo()
    {
        PlayerInfo _info = new PlayerInfo();
        // The player shown is the attacker, rebuilt from the JSON saved in the recording.
        _info.FromJson(ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_sAttackerInfoJson);
        return _info;
    }

    protected override int GetRemainingNano()
    {
        // Stolen amounts are read from the owner controller instead of from a stored player value.
        return m_pOwnerController.GetStolenResource(RESOURCE_TYPE.Nano);
    }

    protected override int GetRemainingThorium()
    {
        return m_pOwnerController.GetStolenResource(RESOURCE_TYPE.Thorium);
    }

    protected override void InitializePlayerInfo()
    {
        // Falls back to the first child EnemyDamageItemData when none is assigned in the
        // inspector.
        if (m_pEnemyBaseDmg ==null)
            m_pEnemyBaseDmg = GetComponentInChildren<EnemyDamageItemData>();
        // The medal is reset to None before the base setup, so a fresh replay starts with no
        // medal.
        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.None);
        base.InitializePlayerInfo();
    }

    protected void UpdateDamagePercentage()
    {
        // Live damage is used while the replay is running or when there is no battle data; the
        // recorded total is used only at the end.
        if (!ReplaySystem.Instance.IsFinished || ReplaySystem.Instance.ReplayPlayer.GetBattleData() == null)
            m_pEnemyBaseDmg.SetDamage(BattleInspector.GetInstance().GetDamagePercentage());
        else
            m_pEnemyBaseDmg.SetDamage(ReplaySystem.Instance.ReplayPlayer.GetBattleData().GetDamagedPercentage());
    }

    protected void UpdateMedal()
    {
        if (ReplaySystem.Instance.IsFinished && ReplaySystem.Instance.ReplayPlayer.GetBattleData() != null)
        {            
            int _medal = ReplaySystem.Instance.ReplayPlayer.GetBattleData().GetStars();
            
            // The recorded star count is reduced by one before it is matched to a medal. Values
            // with no matching case leave the current medal unchanged.
            switch ((MEDAL)(_medal - 1))
            {
                case MEDAL.None:
                    {
                        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.None);
                        break;
                    }
                case MEDAL.Bronze:
                    {
                        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Copper);
                        break;
                    }
                case MEDAL.Silver:
                    {
                        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Silver);
                        break;
                    }
                case MEDAL.Gold:
                    {
                        m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Gold);
                        break;
                    }
                default:
                    break;
            }
        }
        else
        {
            // A live None shows no medal, and a live Bronze shows Copper.
            MEDAL _currentMedal = BattleInspector.GetInstance().GetMedalAchieved();

            if (_currentMedal == MEDAL.None)
            {
                m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.None);
            }
            else if (_currentMedal == MEDAL.Bronze)
            {
                m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Copper);
            }
            else if (_currentMedal == MEDAL.Silver)
            {
                m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Silver);
            }
            else if (_currentMedal == MEDAL.Gold)
            {
                m_pEnemyBaseDmg.SetMedal(EnemyDamageItemData.EnemyDamageLevel.Gold);
            }
        }
    }

    protected override void UpdatePlayerInfoHud()
    {
        // The base HUD is updated first, then the medal, then the damage, on every HUD update.
        base.UpdatePlayerInfoHud();
        UpdateMedal();
        UpdateDamagePercentage();
    }
}

/*
 * Plain data holder for an ongoing clan war: each side's name, icon path and war sugar total, plus
 * the war's end time.
 */
using UnityEngine;

public class ClanWarProgressDatas
{
    private string m_sPlayerClanName;
    private string m_sPlayerClanIconPath;
    private int m_iPlayerWarSugarAmount;

    private string m_sEnemyClanName;
    private string m_sEnemyClanIconPath;
    private int m_iEnemyWarSugarAmount;

    /// <summary>
    /// Kept as a long and passed through unchanged. This class applies no unit or conversion.
    /// </summary>
    private long m_iWarEndTime;

    public string PlayerClanName { get { return m_sPlayerClanName; } set { m_sPlayerClanName = value; } }

    public string PlayerClanIconPath { get { return m_sPlayerClanIconPath; } set { m_sPlayerClanIconPath = value; } }

    public int PlayerWarSugarAmount { get { return m_iPlayerWarSugarAmount; } set { m_iPlayerWarSugarAmount = value; } }

    public string EnemyClanName { get { return m_sEnemyClanName; } set { m_sEnemyClanName = value; } }

    public string EnemyClanIconPath { get { return m_sEnemyClanIconPath; } set { m_sEnemyClanIconPath = value; } }


    public int EnemyWarSugarAmount { get { return m_iEnemyWarSugarAmount; } set { m_iEnemyWarSugarAmount = value; } }

    public long WarEndTime { get { return m_iWarEndTime; } set { m_iWarEndTime = value; } }
   
}

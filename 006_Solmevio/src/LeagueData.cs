using UnityEngine;
using System;

/// <summary>
/// Represents the data of a league in the XML data file
/// </summary>
public class LeagueData
{
    private int m_iLevel;
    private int m_iMaxClans;
    private int m_iMinSugar;
    private int m_iMaxPool;
    private int m_iMaxDayDonation;
    /*
     Get Name of the league from this collection 
    */
    private int m_iLokakiCode;
    private int m_iMinVictories;
    private string m_sLeagueName;
    private string m_sLeagueIcon;

    /// <summary>
    /// The argument order (donation before pool) differs from the field order. Check callers when
    /// adding parameters.
    /// </summary>
    public LeagueData(int iLevel, int iMaxClans, int iMinSugar, int iMaxDayDonation, int iMaxPool, int iLokaki, int iMinVictories, string sLeagueIcon = "")
    {
        m_iLevel = iLevel;
        m_iMaxClans = iMaxClans;
        m_iMinSugar = iMinSugar;
        m_iMaxDayDonation = iMaxDayDonation;
        m_iMaxPool = iMaxPool;
        m_iLokakiCode = iLokaki;
        m_iMinVictories = iMinVictories;
        m_sLeagueIcon = sLeagueIcon;
    }

    /// <summary>
    /// Returns the level of the league
    /// </summary>
    public int Level
    {
        get { return m_iLevel; }
    }

    /// <summary>
    /// Returns the number of maximum clans at league, necessary to determine league won by clan
    /// </summary>
    public int MaxClans
    {
        get { return m_iMaxClans; }
    }

    /// <summary>
    /// Returns the min amount of sugar you need to reach to keep your clan at that league
    /// </summary>
    public int MinSugar
    {
        get { return m_iMinSugar; }
    }

    /// <summary>
    /// Returns the max pool of the clan members that can be donated to the clan
    /// </summary>
    public int MaxPool
    {
        get { return m_iMaxPool; }
    }

    /// <summary>
    /// Returns the max amount of sugar you can increment in your pool when donating to the clan
    /// </summary>
    public int MaxDayDonate
    {
        get { return m_iMaxDayDonation; }
    }

    /// <summary>
    /// Name of the league from Lokaki
    /// </summary>
    public string Name
    {
        // The text is looked up again on every read.
        get { return Lokaki.GetText(m_iLokakiCode); }
    }

    /// <summary>
    /// Name of the icon for this league
    /// </summary>
    public string Icon
    {
        get { return m_sLeagueIcon; }
    }

    public int MinVictories
    {
        get { return m_iMinVictories; }
    }

    /// <summary>
    /// Level 1 is the top league. Levels outside 1 to 10 fall back to the wood icon.
    /// </summary>
    public static String GetLeagueIconNameByLevel(int iLevel)
    {
        if (iLevel == 1)
        {
            return "league_crystal";
        }
        else if (iLevel == 2)
        {
            return "league_diamond";
        }
        else if (iLevel == 3)
        {
            return "league_golden";
        }
        else if (iLevel == 4)
        {
            return "league_silver";
        }
        else if (iLevel == 5)
        {
            return "league_bronze";
        }
        else if (iLevel == 6)
        {
            return "league_copper";
        }
        else if (iLevel == 7)
        {
            return "league_iron";
        }
        else if (iLevel == 8)
        {
            return "league_marbble";
        }
        else if (iLevel == 9)
        {
            return "league_stone";
        }
        else if (iLevel == 10)
        {
            return "league_wood";
        }
        else
        {
            return "league_wood";
        }

    }
}

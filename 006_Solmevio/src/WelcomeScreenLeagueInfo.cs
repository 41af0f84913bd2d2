using System.Collections;

/// <summary>
/// Info for Welcome Screen League data wrapper.
/// </summary>
[System.Diagnostics.DebuggerDisplay("ID:{m_iId}, Name:\"{m_sName}\", Rank:{m_iRank}")]
public class WelcomeScreenLeagueInfo : JsonObjectData
{
    /// <summary>
    /// m_iType defaults to 0, so an entry parsed with neither id key still counts as a player.
    /// </summary>
    protected int m_iType; // 0 - Player; 1 - Clan;
    protected int m_iId; // Player ID or Clan ID;
    protected string m_sName;
    protected int m_iRank;
    protected int m_iSugarVal;

    /** Constructor. */
    public WelcomeScreenLeagueInfo()
    {
    }

    /** Converts this into class JsonReqData */
    public override Hashtable ToJsonHashtable()
    {
        Hashtable pHash = new Hashtable();
        if(IsPlayer())
        {
            pHash["player_id"] = m_iId;
        }
        else if(IsClan())
        {
            pHash["clan_id"] = m_iId;
        }

        // The name and trophies are not serialized; only the id and rank go out.
        pHash["rank"] = m_iRank;

        return pHash;
    }

    /** Parse from json helper. */
    public override void FromJsonObject(JsonObjectHelper pData)
    {
        if(pData.IsInitialized())
        {
            // Player data reads "player_name" and clan data reads "name"; if both ids are present,
            // player_id wins.
            if(pData.ContainsKey("player_id"))
            {
                m_iType = 0;
                m_iId = pData.GetInt("player_id");

                if(pData.ContainsKey("player_name"))
                {
                    m_sName = pData.GetString("player_name");
                }
            }
            else if(pData.ContainsKey("clan_id"))
            {
                m_iType = 1;
                m_iId = pData.GetInt("clan_id");

                if(pData.ContainsKey("name"))
                {
                    m_sName = pData.GetString("name");
                }
            }

            // Rank is read without a ContainsKey check, unlike the other fields.
            m_iRank = pData.GetInt("rank");

            // "trophies" takes precedence over "total_trophies". If neither key is present, the
            // previous value is kept.
            if(pData.ContainsKey("trophies"))
            {
                m_iSugarVal = pData.GetInt("trophies");
            }
			else if (pData.ContainsKey("total_trophies"))
			{
				m_iSugarVal = pData.GetInt("total_trophies");
			}
        }
    }

    /** Checks if it's player. */
    public bool IsPlayer()
    {
        return (m_iType == 0);
    }

    /** Checks if it's clan. */
    public bool IsClan()
    {
        return (m_iType == 1);
    }

    /** Gets ID. */
    public int GetId()
    {
        return m_iId;
    }

    /** Gets name. */
    public string GetName()
    {
        return m_sName;
    }

    /** Gets rank. */
    public int GetRank()
    {
        return m_iRank;
    }

    /** Gets sugar wrapper. */
    public int GetSugar()
    {
        return m_iSugarVal;
    }
}    // End of WelcomeScreenLeagueInfo.    

/// <summary>
/// Wrapper data for League Promotion.
/// </summary>
public class WelcomeScreenLeagueData
{
    public WelcomeScreenLeagueInfo[] m_vOld;
    public WelcomeScreenLeagueInfo[] m_vNew;

    /** Constructor. */
    public WelcomeScreenLeagueData()
    {
    }
}// End of WelcomeScreenLeagueData.

/*
 * One player's entry in the veteran and recruit system, filled from a server JSON object and read
 * through getters. FromJsonObject runs the base parsing first and then copies each field, passing
 * -1 or null as the default for absent keys. The requested flag stays null when its key is
 * missing, so callers can tell an unknown state from an explicit false. GetChatRoleInfo resolves
 * the stored role name through the game data and falls back to the NONE role.
 */
using System.Diagnostics;

[DebuggerDisplay("{DebuggerDisplay}")]
public class VeteranPlayerData : JsonObjectData
{

    protected int m_iId;
    protected string m_sName;
    protected int m_iClanId;
    protected string m_sClanName;
    protected string m_sClanLogo;
    protected string m_sChatRole;
    protected int m_iTrainedAmount;
    protected int m_iCompletedCount;
    protected bool? m_bRequested;

    #region RPC
    public override void FromJsonObject(JsonObjectHelper pData)
    {
        base.FromJsonObject(pData);

        // A null pData leaves every field as it was before the call.
        if (pData != null)
        {
            m_iId = pData.GetInt("id", -1);
            m_sName = pData.GetString("name", null);
            m_iClanId = pData.GetInt("clan_id", -1);
            m_sClanName = pData.GetString("clan_name", null);
            m_sClanLogo = pData.GetString("clan_logo_path", null);
            m_sChatRole = pData.GetString("chat_role", null);
            m_iTrainedAmount = pData.GetInt("recruits_trained", -1);
            m_iCompletedCount = pData.GetInt("completed_count", -1);

            if (pData.ContainsKey("requested"))
                m_bRequested = pData.GetBool("requested", false);
            else
                m_bRequested = null;
        }
    }

    #endregion

    public PlayerInfo GetPlayerInfo()
    {
        // Only the id, the name and the clan id carry over; the clan name, logo and role are not
        // passed on.
        return new PlayerInfo(m_iId, m_sName, m_iClanId);
    }

    #region Getters
    public int GetId()
    {
        return m_iId;
    }

    public string GetName()
    {
        return m_sName;
    }

    public string GetClanName()
    {
        return m_sClanName;
    }

    public string GetClanLogo()
    {
        return m_sClanLogo;
    }

    /// <summary>
    /// Get player chat role. New or Veteran.
    /// </summary>
    /// <returns></returns>
    public ChatRoleInfo GetChatRoleInfo()
    {
		ChatRoleInfo info = null;
		// Falls back to NONE in two cases: when no role name is stored, and when the lookup
		// returns null for the stored name.
		if (!string.IsNullOrEmpty(m_sChatRole)) {
			info = GameDataReader.GetChatRoleInfo(m_sChatRole);
		}
		if (info == null) {
			info = GameDataReader.GetChatRoleInfo("NONE");
		}
		return info;
    }

    /// <summary>
    /// Get total trained recruits count for VETERAN.
    /// Or how much veteran trained for NEW.
    /// </summary>
    /// <returns></returns>
    public int GetTrainedAmount()
    {
        return m_iTrainedAmount;
    }

    /// <summary>
    /// Get how much recruit graduated for VETERAN
    /// </summary>
    /// <returns></returns>
    public int GetCompletedCount()
    {
        return m_iCompletedCount;
    }   

    public bool? IsRequested()
    {
        return m_bRequested;
    }
    #endregion

    #region Setters
    public void SetRequested(bool bRequested)
    {
        // After this call IsRequested can no longer return null.
        m_bRequested = bRequested;
    }

    /// <summary>
    /// Set chat role of this player.
    /// </summary>
    /// <returns></returns>
    public void SetChatRole(string sChatRole)
    {
        m_sChatRole = sChatRole;
    }
    #endregion

    #region Debugger
    public string DebuggerDisplay
    {
        get
        {
            // For example, name Foo, id 7 and clan Bar give Name = "Foo" (7) ["Bar"]; the
            // bracketed part is left out when the clan name is null or empty.
            return string.Format("Name = \"{0}\" ({1}) {2}", m_sName, m_iId, string.IsNullOrEmpty(m_sClanName) ? string.Empty : "[\"" + m_sClanName + "\"]");
        }
    }
    #endregion
}

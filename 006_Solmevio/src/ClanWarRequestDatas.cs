/*
 * Reads one clan war request from a parsed JSON Hashtable and exposes the values read-only.
 */
using System.Collections;
using UnityEngine;
using System.Text;

public class ClanWarRequestDatas
{
    private int m_iRequestID;
    private int m_iClanID;
    private int m_iChallengerClanID;
    private int m_iRank;
    private string m_sClanLogoPath;
    private string m_sClanName;
    private int m_iSugarAmount;
    private int m_iMembersAmount;
    private int m_iAccepted;

    private int m_iReceivedClanID;
    private int m_iSentClanID;

    /// <summary>
    /// Any key missing from the data leaves its int field at -1 or its string field null. Callers
    /// should check for these before use.
    /// </summary>
    public ClanWarRequestDatas(Hashtable data)
    {
        JsonObjectHelper helper = new JsonObjectHelper(data);

        m_iRequestID = helper.GetInt("id", -1);
        m_iClanID = helper.GetInt("clan1_id", -1);
        // clan1_id is the sending side and is exposed as ChallengerClanID. clan2_id is the
        // receiving side and is exposed as ChallengedClanID.
        m_iSentClanID = helper.GetInt("clan1_id", -1);
        m_iReceivedClanID = helper.GetInt("clan2_id", -1);
        m_iRank = helper.GetInt("clan_rank", -1);
        m_sClanLogoPath = helper.GetString("clan_logo_path", null);
        m_sClanName = helper.GetString("clan_name", null);
        m_iSugarAmount = helper.GetInt("clan_sugar", -1);
        m_iMembersAmount = helper.GetInt("clan_members", -1);
        // Kept as the raw int from the data, -1 when absent.
        m_iAccepted = helper.GetInt("accepted", -1);
        helper = null;
    }

    public int RequestID { get { return m_iRequestID; } }

    public int ChallengerClanID { get { return m_iSentClanID; } }

    public int ChallengedClanID { get { return m_iReceivedClanID; } }

    public int Rank { get { return m_iRank; } }

    public string ClanLogoPath { get { return m_sClanLogoPath; } }

    public string ClanName { get { return m_sClanName; } }

    public int Sugar { get { return m_iSugarAmount; } }

    public int Members { get { return m_iMembersAmount; } }

    public int Accepted { get { return m_iAccepted; } }
}

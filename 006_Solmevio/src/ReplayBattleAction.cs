/*
 * Holds one recorded battle action (its type, the time it occurred and a list of loose parameters)
 * and converts it to and from a JSON object keyed by short names. ToJson writes the enum by name
 * and the parameters as an array, and FromJson reads them back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ReplayBattleAction : IJsonObject
{
    //----------------------------- VARIABLES -----------------------------//

    public ReplayBattleActionType m_eType = default(ReplayBattleActionType);
    /// <summary>
    /// Compared against playback time by ReplayPlaybackDevice to decide when the action is due.
    /// </summary>
    public float m_iOccurredTime = 0f;
    /// <summary>
    /// Read by position through ReplayBattleActionHandler's typed getters.
    /// </summary>
    public List<object> m_lData = null;

    //----------------------------- CONSTANTS -----------------------------//

    private const string ACTION_TYPE_JSON_KEY = "AT";   //  Action Type
    private const string DATA_PARAMS_JSON_KEY = "DP";   //  Data Parameters
    private const string OCCURRED_TIME_JSON_KEY = "OT"; //  Occurred Time

    //-------------------------- ENCAPSULATION ---------------------------//



    public void FromJson(string sJson)
    {
        Hashtable pData = MiniJSON.JsonDecode(sJson) as Hashtable;
        JsonObjectHelper pHelper = new JsonObjectHelper(pData);

        // A missing time key gives -1.
        m_iOccurredTime = pHelper.GetFloat(OCCURRED_TIME_JSON_KEY, -1f);

        m_eType = pHelper.GetEnum<ReplayBattleActionType>(ACTION_TYPE_JSON_KEY);

        ArrayList pDataArray = pData[DATA_PARAMS_JSON_KEY] as ArrayList;
        m_lData = new List<object>();

        // Elements are kept exactly as the decoder produced them, so nested arrays stay ArrayList
        // and objects stay Hashtable, the forms the handler getters cast to.
        foreach (object pData1 in pDataArray)
        {
            m_lData.Add(pData1);
        }
    }

    public string ToJson()
    {
        Hashtable pData = new Hashtable();
        pData.Add(OCCURRED_TIME_JSON_KEY, m_iOccurredTime);

        pData.Add(ACTION_TYPE_JSON_KEY, m_eType.ToString());
        pData.Add(DATA_PARAMS_JSON_KEY, m_lData.ToArray());

        return MiniJSON.JsonEncode(pData);
    }
}

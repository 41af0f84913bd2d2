/*
 * Keeps the player's list of MissionInfo records, which is loaded from and saved as a JSON array,
 * and tracks which mission is current. FromJson replaces the list and clears the current mission,
 * so SetCurrentMissionLevel must be called again afterwards. UpdateProgress records a better medal
 * and unlocks the next mission.
 */
using ObjectType = UnityEngine.Object;
using System.Collections;
using UnityEngine;

public class MissionData : IJsonObject {
    protected MissionInfo[] m_vMissionInfo;
    protected EncodedInt m_iCurrentMission;
    
    /// <summary>
    /// Looked up once in SetCurrentMissionLevel; AddMissionInfo does not refresh it.
    /// </summary>
    protected MissionInfo m_pCurrentMissionInfo;
    
    public MissionData() {}
    
    public string ToJson() {
        Hashtable[] data = new Hashtable[m_vMissionInfo.Length];
        for (int i = 0; i < m_vMissionInfo.Length; i++) {
            data[i] = m_vMissionInfo[i].ToJsonHashtable();
        }
        string json = MiniJSON.JsonEncode(data);
        
        return json;
    }
    
    public void FromJson(string sJson) {
        JsonObjectHelper request = new JsonObjectHelper(sJson);
        ArrayList gameData = request.ToArray( null );
        
        // When ToArray yields null, the existing list and current mission stay as they were.
        if(gameData == null)
        {
            return;
        }
        
        MissionInfo[] missionInfoRead = new MissionInfo[gameData.Count];
        
        for (int i = 0; i < gameData.Count; ++i)
        {
            MissionInfo minfo = new MissionInfo();
            minfo.FromJsonObject( new JsonObjectHelper( gameData[i] ) );
            
            missionInfoRead[i] = minfo;
        }
        
        m_vMissionInfo = missionInfoRead;
        
        SetCurrentMissionLevel(-1);
    }
    
    public void SetCurrentMissionLevel( int iLevel ) {
        m_iCurrentMission = iLevel;
        if(iLevel >= 0) {
            m_pCurrentMissionInfo = GetMissionInfo(iLevel);
        } else {
            m_pCurrentMissionInfo = null;
        }
    }
    
    public MissionInfo GetCurrentMissionInfo() {
        return m_pCurrentMissionInfo;
    }

    public MissionInfo GetMissionInfo( int iLevel ) {

        MissionInfo missionInfo = null;

        // Every entry is scanned and nulls are skipped, so with duplicate levels the last match
        // wins; no match returns null.
        for (int i = 0; i < m_vMissionInfo.Length; ++i)
        {
            if(m_vMissionInfo[i] != null && m_vMissionInfo[i].GetLevel() == iLevel)
            {
                missionInfo = m_vMissionInfo[i];
            }
        }
        return missionInfo;
    }
    public bool UpdateProgress( int iLevel, MEDAL eNewMedal ) {
        bool localResult = false;
        MissionInfo lockedMission = null;
        // The loop remembers the first non-BossEvent mission above iLevel in array order, and it
        // stops early once that mission and an improved medal have both been found.
        for (int i=0; i < m_vMissionInfo.Length; ++i) {
            MissionInfo missionInfo = m_vMissionInfo[i];
            if(missionInfo.GetLevel() == iLevel) {
                MEDAL previousMedal = missionInfo.GetMedal();

                // check if this is new better medal
                if(eNewMedal > previousMedal)
                {
                    missionInfo.SetMedal(eNewMedal);

                    localResult = true;
                }
            }
            if(lockedMission == null && missionInfo.GetMissionType() != MISSION.BossEvent && missionInfo.GetLevel() > iLevel) {
                lockedMission = missionInfo;
            }
            if(localResult && lockedMission != null) {
                break;
            }
        }
        // The next mission is unlocked only when the medal improved; an equal or worse medal
        // changes nothing and returns false.
        if(localResult && lockedMission != null) {
            lockedMission.Unlock();
        }
        return localResult;
    }
    
    public void AddMissionInfo(params MissionInfo[] vMissionInfo)
    {
        m_vMissionInfo = UtilityScript.Merge<MissionInfo>(m_vMissionInfo, vMissionInfo);
    }
}

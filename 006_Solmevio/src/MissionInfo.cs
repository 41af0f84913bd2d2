/*
 * Represents one mission's saved progress (level, state, medal, attempts) and gives access to its
 * design data. That data is fetched by level from GameDataReader on first use and cached, along
 * with the localized text ids parsed from it. Progress round-trips through the JSON keys "lv",
 * "st", "me" and "at", and loading or changing the level clears the cache through ResetData, so
 * the next getter fetches the data again. Thorium, nano and experience rewards are scaled by a
 * medal-dependent percentage, and SetMedal keeps the state in step with the medal.
 */
using ObjectType = UnityEngine.Object;
using System.Collections;
using UnityEngine;

[System.Diagnostics.DebuggerDisplay("lv = {m_iLevel}, state = {m_eState}")]
public class MissionInfo : JsonObjectData {
    public enum STATE {
        Completed = 0,
        Todo,
        Locked
    }
    
    protected int m_iLevel;
    protected STATE m_eState;
    protected MEDAL m_eMedal;
    protected int m_iAttempts;
    protected int m_iIndex;
    
    // cache
    protected UnitData? m_stData;
    protected int[] m_vLokakiIds;
    
    public MissionInfo() {
        m_eState = STATE.Todo;
        m_eMedal = MEDAL.None;
    }
    
    public MissionInfo(int iLevel) : this() {
        m_iLevel = iLevel;
    }
    
    public string ToJson() {
        Hashtable jsonHash = ToJsonHashtable();

        string json = MiniJSON.JsonEncode(jsonHash);
        
        return json;
    }

    public void FromJson(string sJson) {
        JsonObjectHelper gameData = new JsonObjectHelper( sJson );
            
        FromJsonObject( gameData );
    }

    public override Hashtable ToJsonHashtable()
    {
        Hashtable missionInfoHash = new Hashtable();
        missionInfoHash.Add("lv", m_iLevel);
        missionInfoHash.Add("st", m_eState);
        missionInfoHash.Add("me", m_eMedal);
        missionInfoHash.Add("at", m_iAttempts);
        
        return missionInfoHash;
    }
    
    public override void FromJsonObject(JsonObjectHelper data)
    {
        if (data.IsInitialized())
        {
            m_iLevel = data.GetInt("lv", -1);
            m_eState = data.GetEnum<STATE>( "st" );
            
			// If the integer lookup returns the -42 fallback, the medal is read again through
			// GetEnum<MEDAL> instead.
			int missionMedal = data.GetInt("me", -42);
			if ( missionMedal != -42 )
			{
				m_eMedal = ( MEDAL ) missionMedal;
			}
			else
			{
				m_eMedal = data.GetEnum<MEDAL>( "me" );
			}
			
            // Attempts are read only when the key exists and are clamped to at least 0; otherwise
            // the previous count stays.
            if( data.ContainsKey("at") )
            {
                m_iAttempts = data.GetInt("at", -1);
                m_iAttempts = Mathf.Max(0, m_iAttempts);
            }
			
            // The level may have changed, so cached design data and text ids are dropped.
            ResetData();
        }
    }
    
    public UnitData GetData() {
        // A missing entry is logged and replaced by a cached default UnitData, so the error is
        // logged once and later getters return default values.
        if (!m_stData.HasValue) {

            UnitData? unitData = GameDataReader.GetMissionInfo( m_iLevel );

            if(unitData.HasValue) {
                m_stData = unitData.Value;
            } else {
                Debug.LogError("No Data for mission at level: " + m_iLevel);
                m_stData = new UnitData();
            }
        }
        return m_stData.Value;
    }

    protected int[] GetLokakiId() {
        if (m_vLokakiIds == null) {
            string metadata = GetData().GetUpgradeType();
            // Ids are parsed only when the metadata contains a comma, so a single id without a
            // comma yields an empty array. Example: "10,11,12" gives [10, 11, 12], and
            // GetTextIndex(3) then returns an empty string.
            if (metadata.IndexOf(',') != -1) {
                string[] metaData = metadata.Split(',');
                m_vLokakiIds = new int[metaData.Length];
                for (int i = 0; i < m_vLokakiIds.Length; i++) {
                    m_vLokakiIds[i] = int.Parse(metaData[i]);
                }
            } else {
                m_vLokakiIds = new int[0];
            }
        }
        return m_vLokakiIds;
    }
    
    protected void ResetData() {
        m_stData = null;
        m_vLokakiIds = null;
    }
    
    /// <summary>
    /// The level is taken from the data so that m_iLevel and the cache stay matched; only the text
    /// ids are cleared.
    /// </summary>
    public void SetData(UnitData stData) {
        m_stData = stData;
        m_iLevel = stData.GetLevel();
        m_vLokakiIds = null;
    }
    
    public void CopyFrom(MissionInfo pOther) {
        if(pOther != null) {
            // The cached data is kept when the level is unchanged; m_iIndex is not copied.
            if(m_iLevel != pOther.m_iLevel) {
                ResetData();
            }
            m_iLevel = pOther.m_iLevel;
            m_eState = pOther.m_eState;
            m_eMedal = pOther.m_eMedal;
            m_iAttempts = pOther.m_iAttempts;
        }
    }
    
    public int GetThorium() {
        return GetData().GetPriceThorium();
    }
    public int GetNano() {
        return GetData().GetPriceNano();
    }
    public int GetExperience() {
        return GetData().GetSize();
    }
    public float GetMedalRewardPercentage( MEDAL eMedal ) {
        float percentage = 0;
        switch(eMedal) {
            case MEDAL.Bronze:
                percentage = GetData().GetAttributeBonus01();
                break;
            case MEDAL.Silver:
                percentage = GetData().GetAttributeBonus02();
                break;
            case MEDAL.Gold:
                percentage = GetData().GetAttributeBonus03();
                break;
            default:
                percentage = 0;
                break;
        }
        // Bonus values are percentages: 25 becomes 0.25, and 150 becomes 1.5, which is clamped to
        // 1. Medals other than bronze, silver and gold give 0.
        percentage *= 0.01f;
        return Mathf.Clamp01(percentage);
    }

    public MISSION GetMissionType() {
        return GetData().GetMissionTypeEnum();
    }
    public string GetDescriptionLong() {
        return GetTextIndex(0);
    }

    public string GetDescriptionSmall() {
        return GetTextIndex(1);
    }

    public string GetDescriptionNormal() {
        return GetTextIndex(2);
    }

    public string GetDescriptionMedal( MEDAL eMedal) {
        int iLokakiId = 0;
        // Text slots 3 to 5 hold the bronze, silver and gold descriptions; any other medal falls
        // back to slot 0, the long description.
        switch(eMedal) {
            case MEDAL.Bronze:
                iLokakiId = 3;
                break;
            case MEDAL.Silver:
                iLokakiId = 4;
                break;
            case MEDAL.Gold:
                iLokakiId = 5;
                break;
            default:
                iLokakiId = 0;
                break;
        }
        return GetTextIndex(iLokakiId);
    }
    public float GetDuration() {
        return GetData().GetBuildTime();
    }
    public float GetDestroyPercentage() {
        return GetData().GetCriticalChance();
    }

    protected string GetTextIndex( int iIndex) {
        // A slot outside the parsed id array returns an empty string instead of throwing.
        if(iIndex < 0 || iIndex >= GetLokakiId().Length) {
            return string.Empty;
        }
        return Lokaki.GetText(GetLokakiId()[iIndex]);
    }

    public int GetLevel() {
        return m_iLevel;
    }
    
    public MEDAL GetMedal() {
        return m_eMedal;
    }
    
    public int GetAttempts() {
        return m_iAttempts;
    }
    
    public STATE GetState() {
        return m_eState;
    }
    
    public bool IsLocked() {
        return m_eState == STATE.Locked;
    }
    
    public bool IsCompleted() {
        // The Completed state alone is not enough; the medal must also be gold.
        if(m_eState == STATE.Completed && m_eMedal == MEDAL.Gold) {
            return true;
        }
        return false;
    }

    public void SetState(STATE eState) {
        m_eState = eState;
    }
    
    public int GetResourceReward( RESOURCE_TYPE eResource ) {
        if(eResource == RESOURCE_TYPE.Thorium) {
            return GetThorium();
        } else if(eResource == RESOURCE_TYPE.Nano) {
            return GetNano();
        }
        return 0;
    }

    public int GetThoriumReward( MEDAL eMedal ) {
        // The medal percentage and the base thorium amount both go to ApplyPriceDiscount, so None
        // gives a percentage of 0.
        float priceDiscount = GetMedalRewardPercentage(eMedal);
        return DorvenexUtility.ApplyPriceDiscount(GetThorium(), priceDiscount);
    }

    public int GetNanoReward( MEDAL eMedal ) {
        float priceDiscount = GetMedalRewardPercentage(eMedal);
        return DorvenexUtility.ApplyPriceDiscount(GetNano(), priceDiscount);
    }
    
    public int GetExperienceReward( MEDAL eMedal ) {
        float priceDiscount = GetMedalRewardPercentage(eMedal);
        return DorvenexUtility.ApplyPriceDiscount(GetExperience(), priceDiscount);
    }
    
    public int GetEventBonusReward() {
        int bonusMultiplier = GetData().GetBossEventBonus();
        // A fixed base of 100 and 4 stars are scaled by the boss event bonus and by the main hall
        // boss level plus one. Example: multiplier 3 and boss level 2 give 100 * 3 * 3 * 4 = 3600.
        int stars = 4;
        int medals = BuildingsInfoManager.GetInstance().GetMainHallBossLevel() + 1;
        float baseReward = 100;
        return (int)(baseReward * medals * bonusMultiplier * stars);
    }
    
    public int GetIndex() {
        return m_iIndex;
    }
    
    public void SetMedal(MEDAL eMedal) {
        m_eMedal = eMedal;
        if(eMedal == MEDAL.Gold) {
            m_eState = STATE.Completed;
        } else {
            m_eState = STATE.Todo;
        }
    }
    
    public void Unlock() {
        if(IsLocked()) {
            m_eState = STATE.Todo;
        }
    }
    
    public void SetAttempts(int iAttempts) {
        m_iAttempts = iAttempts;
    }
    
    public void AddAttempt(int iAttempts) {
        m_iAttempts += iAttempts;
    }
    
    public void SetIndex(int iIndex) {
        m_iIndex = iIndex;
    }
    
    
    // ---------------------------- STATIC -------------------------------
    public static MissionInfo[] GetMissionInfoAll( string sJson ) {
        JsonObjectHelper request = new JsonObjectHelper(sJson);
        ArrayList gameData = request.ToArray( null );
        MissionInfo[] missionInfoRead = new MissionInfo[gameData.Count];
        for (int i = 0; i < gameData.Count; ++i)
        {
            MissionInfo minfo = new MissionInfo();

            minfo.FromJsonObject( new JsonObjectHelper( gameData[i] ) );

            missionInfoRead[i] = minfo;
        }
        
        return missionInfoRead;
    }
    
    public static MissionInfo GetMissionInfo( string sJson, int iLevel ) {
        JsonObjectHelper request = new JsonObjectHelper(sJson);
        ArrayList gameData = request.ToArray( null );
        // Entries are parsed in order, and the first one with the level is returned without
        // parsing the rest; null if none matches.
        for (int i = 0; i < gameData.Count; ++i) {
            MissionInfo minfo = new MissionInfo();

            minfo.FromJsonObject( new JsonObjectHelper( gameData[i] ) );

            if(minfo.GetLevel() == iLevel) {
                return minfo;
            }
        }
        return null;
    }
}

#define LOG_ENABLED
#define LOG_ERROR_ENABLED
#define LOG_WARNING_ENABLED
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Diagnostics;

/// <summary>
/// Class for representing hero data in JSon and transferring to PlayerPrefs.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay}")]
public class HeroInfo : IBoostable, IJsonObject
{
    /// <summary>
    /// Serialized by name as "eHeroType" and read back through ConvertEnum, so renaming enum
    /// members breaks saved heroes.
    /// </summary>
    protected HeroType m_eHeroType;

    protected EncodedInt m_iExperience;
    protected EncodedInt m_iLevel;
    protected EncodedLong m_iBoostProductionStart;
    protected EncodedLong m_iBoostProductionDuration;

    protected float m_fBoostProductionFactor;

    protected AvailableSkin m_eHeroCurrentSkin;

    /// <summary>
    /// Null means the hero is not tired. Saved as unix seconds under "iTiredEnd" only when the
    /// value is positive.
    /// </summary>
    protected DateTime? m_stTiredEnd;

    /// <summary>
    /// Null means the ignore-tired buff is permanent (see IsIgnoreTiredPermanent), not that there
    /// is no buff.
    /// </summary>
    protected DateTime? m_stTiredIgnoreEnd;

    protected bool m_bEvent;

    /// <summary>
    /// Contains all the HeroInfo available + the level of skill/None if not defined
    /// </summary>
    protected readonly List<SkillInfo> m_lSkillInfo = new List<SkillInfo>();

    public string ToJson()
    {
        Hashtable htbl = ToJsonHashtable();
        return MiniJSON.JsonEncode(htbl);
    }

    public void FromJson(string sJson)
    {
        JsonObjectHelper data = new JsonObjectHelper(sJson);
        FromJsonObject(data);
    }

    /// <summary>
    /// Key names here must match those read in FromJsonObject. Skin is written as its int value and
    /// boost start and duration as strings.
    /// </summary>
    public virtual Hashtable ToJsonHashtable()
    {
        
        Hashtable Htbl = new Hashtable();
        string str_htype = m_eHeroType.ToString();
        Htbl.Add("eHeroType", str_htype); /* m_eHeroType */
        Htbl.Add("iExp", GetExperience());
        Htbl.Add("iLevel", GetLevel());
        Htbl.Add("iSkin", (int)GetCurrentSkin()); /* GetCurrentSkin */
        Htbl.Add("bss", m_iBoostProductionStart.ToString());
        Htbl.Add("bsd", m_iBoostProductionDuration.ToString());
        Htbl.Add("bsf", m_fBoostProductionFactor);

        Hashtable[] lSkill = new Hashtable[m_lSkillInfo.Count];
        for (int iIndex = 0; iIndex < m_lSkillInfo.Count; iIndex++)
        {
            Hashtable HtblSkill = new Hashtable();
            SkillInfo pSkill = m_lSkillInfo[iIndex];
            // A null skill still takes its slot as an empty table, so array positions stay aligned
            // with m_lSkillInfo.
            if (pSkill != null)
            {
                HtblSkill.Add("eSkillType", pSkill.GetSkillType().ToString());
                HtblSkill.Add("iLevel", pSkill.GetLevel());
            }
            lSkill[iIndex] = HtblSkill;
        }
        Htbl.Add("vSkills", lSkill);

        if (m_stTiredEnd != null)
        {
            int iUnixDateTiredEnd = UtilityScript.ToUnixDate(m_stTiredEnd.Value);
            if (iUnixDateTiredEnd > 0)
            {
                Htbl.Add("iTiredEnd", iUnixDateTiredEnd);
            }
        }

        // -1 is written for a null ignore end so that loading restores the permanent buff instead
        // of an expired one.
        long iUnixDateTiredIgnoreEnd = 0;
        if (m_stTiredIgnoreEnd != null)
        {
            iUnixDateTiredIgnoreEnd = UtilityScript.ToUnixDate(m_stTiredIgnoreEnd.Value);
        }
        else
        {
            iUnixDateTiredIgnoreEnd = -1;
        }
        Htbl.Add("iTiredIgnoreEnd", iUnixDateTiredIgnoreEnd);

        if (m_bEvent)
        {
            Htbl.Add("event", true);
        }
        DorvenexUtility.AddJSonVersion(Htbl, 3);
        return Htbl;
    }

    /// <summary>
    /// Does nothing on uninitialized data, so every field keeps its previous value.
    /// </summary>
    public void FromJsonObject(JsonObjectHelper data)
    {
        if (data.IsInitialized())
        {
            string strHeroType = data.GetString("eHeroType", null);
            m_eHeroType = UtilityScript.ConvertEnum<HeroType>(strHeroType);

            m_iExperience = data.GetInt("iExp", -1);
            m_iLevel = data.GetInt("iLevel", -1);
            if (data.ContainsKey("iSkin"))
            {
                AvailableSkin eSkin = (AvailableSkin)data.GetInt("iSkin", -1);
                SetCurrentSkin(eSkin);

                // Loading also pushes the skin into the skin manager; a hero with no "iSkin" key
                // keeps its current skin.
                UnitsSkinManager.GetInstance().SetHeroSkinType(m_eHeroType, null, eSkin);
            }
            m_iBoostProductionStart = data.GetLong("bss", -1);
            m_iBoostProductionDuration = data.GetLong("bsd", -1);
            // bsf is written as a float and read back as a float, keeping any fractional part of
            // the factor (1.5 loads as 1.5).
            m_fBoostProductionFactor = data.GetFloat("bsf", -1);

            // Skills are replaced, not merged. Entries that are not JSON objects (for example the
            // empty tables written for null skills) are skipped.
            m_lSkillInfo.Clear();
            ArrayList lSkill = data.ToArray("vSkills");
            for (int iIndex = 0; iIndex < lSkill.Count; iIndex++)
            {
                JsonObjectHelper jsonSkill = new JsonObjectHelper(lSkill[iIndex]);
                if (jsonSkill.IsInitialized())
                {
                    SkillInfo Skill = new SkillInfo();
                    Skill.SetSkillType(jsonSkill.GetEnum<SkillType>("eSkillType"));
                    Skill.SetLevel(jsonSkill.GetInt("iLevel", -1));
                    m_lSkillInfo.Add(Skill);
                }
            }

            if (data.ContainsKey("iTiredEnd"))
            {
                m_stTiredEnd = data.GetDateUnix("iTiredEnd");
            }
            else
            {
                m_stTiredEnd = null;
            }

            // A negative stored value means permanent (null). A missing key, as in older saves,
            // gives an ignore end of the current server time, which has already expired.
            int iTiredIgnoreEnd = 0;
            if (data.ContainsKey("iTiredIgnoreEnd"))
            {
                int unixDate = data.GetInt("iTiredIgnoreEnd", -1);
                if (unixDate >= 0)
                {
                    iTiredIgnoreEnd = unixDate;
                }
                else
                {
                    iTiredIgnoreEnd = -1;
                }
            }
            else
            {
                iTiredIgnoreEnd = DorvenexUtility.GetServerTimeUnix();
            }
            if (iTiredIgnoreEnd >= 0)
            {
                m_stTiredIgnoreEnd = UtilityScript.GetUnixDate(iTiredIgnoreEnd);
            }
            else
            {
                m_stTiredIgnoreEnd = null;
            }

            m_bEvent = data.GetBool("event", false);
        }
    }

    /// <summary>
    /// Reset the data info
    /// </summary>
    public void Clear()
    {
        // Skin, boost, tiredness and event flag are left unchanged.
        m_eHeroType = HeroType.NOT_DEFINED;
        SetExperience(0);
        SetLevel(0);
        m_lSkillInfo.Clear();
    }

    /// <summary>
    /// Copy the hero info to the current HeroInfo
    /// </summary>
    /// <param name="pOtherInfo">The other info from which we will copy</param>
    public void CopyFrom(HeroInfo pOtherInfo)
    {
        // Copies only type, level, experience and skills. Skills are deep-copied, so later edits
        // do not affect the source. A null source is ignored.
        if (pOtherInfo != null)
        {
            m_eHeroType = pOtherInfo.m_eHeroType;
            SetLevel(pOtherInfo.GetLevel());
            SetExperience(pOtherInfo.GetExperience());
            m_lSkillInfo.Clear();
            List<SkillInfo> pOtherSkills = pOtherInfo.m_lSkillInfo;
            for (int iIndex = 0; iIndex < pOtherSkills.Count; iIndex++)
            {
                m_lSkillInfo.Add(new SkillInfo(pOtherSkills[iIndex].GetSkillType(), pOtherSkills[iIndex].GetLevel()));
            }
        }
    }


    /// <summary>
    /// Get Hero Type
    /// </summary>
    /// <returns>Hero Type</returns>
    public HeroType GetHeroType()
    {
        return m_eHeroType;
    }



    /// <summary>
    /// Set the current experience gained 
    /// </summary>
    /// <param name="iExp">See description</param>
    public void SetExperience(int iExp)
    {
        m_iExperience = iExp;
    }

    /// <summary>
    /// Get the experience earned so far.
    /// </summary>
    /// <returns>The experience earned so far.</returns>
    public int GetExperience()
    {
        return m_iExperience;
    }

    /// <summary>
    /// Raise the experience with iExp
    /// </summary>
    /// <param name="iExp">The amount of experience to raise</param>
    public void AddExperience(int iExp)
    {
        SetExperience(GetExperience() + iExp);
    }

    /// <summary>
    /// Set the current level 
    /// </summary>
    /// <param name="iLevel">See description</param>
    public void SetLevel(int iLevel)
    {
        m_iLevel = iLevel;
    }
    /// <summary>
    /// Get the current level 
    /// </summary>
    /// <returns>See description</returns>
    public int GetLevel()
    {
        return m_iLevel;
    }

    /// <summary>
    /// Add levels to the current hero
    /// </summary>
    /// <param name="iLevel">The number of levels to add</param>
    public void AddLevel(int iLevel)
    {
        SetLevel(GetLevel() + iLevel);
    }

    public AvailableSkin GetCurrentSkin()
    {
        return m_eHeroCurrentSkin;
    }
    
    public void SetCurrentSkin(AvailableSkin eSkin)
    {
        m_eHeroCurrentSkin = eSkin;
    }

    /// <summary>
    /// Set the level of a specific skill
    /// </summary>
    /// <param name="eSkill">The skill type to set</param>
    /// <param name="iLevel">The level of the skill</param>
    public void SetSkillLevel(SkillType eSkill, int iLevel)
    {
        // Does nothing when the hero lacks the skill. Missing skills are never created here.
        SkillInfo pSkill = GetSkillInfo(eSkill);
        if (pSkill != null)
        {
            pSkill.SetLevel(iLevel);
        }
    }

    /// <summary>
    /// Get the level of a specific skill
    /// </summary>
    /// <param name="eSkill">The skill type to get</param>
    /// <returns>The level of the skill</returns>
    public int GetSkillLevel(SkillType eSkill)
    {
        SkillInfo pSkill = GetSkillInfo(eSkill);
        if (pSkill != null)
        {
            return pSkill.GetLevel();
        }
        // -1 here also means the skill is missing, the same value as an owned but locked skill.
        return -1;
    }

    /// <summary>
    /// Add skill level to a specific skill
    /// </summary>
    /// <param name="eSkill">The skill type to set</param>
    /// <param name="iLevel">The level of the skill</param>
    public void AddSkillLevel(SkillType eSkill, int iLevel)
    {
        SkillInfo pSkill = GetSkillInfo(eSkill);
        if (pSkill != null)
        {
            pSkill.SetLevel(pSkill.GetLevel() + iLevel);
        }
    }

    /// <summary>
    /// Reset the first skill to level 0 and all the others to level -1
    /// </summary>
    public void ResetSkills()
    {
        // A skill at level -1 is locked. Only the first slot stays unlocked, as in
        // CreateDefaultHero.
        if (m_lSkillInfo != null)
        {
            for (int iSkill = 0; iSkill < m_lSkillInfo.Count; iSkill++)
            {
                if (m_lSkillInfo[iSkill] != null)
                {
                    if (iSkill == 0)
                    {
                        m_lSkillInfo[iSkill].SetLevel(0);
                    }
                    else
                    {
                        m_lSkillInfo[iSkill].SetLevel(-1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Get the skill info.
    /// </summary>
    /// <param name="eSkill">The skill type for which we are querying for</param>
    /// <returns>The skill info that we are querying for. Null in case of invalid skill type queried for.</returns>
    public SkillInfo GetSkillInfo(SkillType eSkill)
    {
        return GetSkillInfo(eSkill, false);
    }

    /// <summary>
    /// Get the skill info.
    /// </summary>
    /// <param name="eSkill">The skill type for which we are querying for</param>
    /// <returns>The skill info that we are querying for. Null in case of invalid skill type queried for.</returns>
    protected SkillInfo GetSkillInfo(SkillType eSkill, bool bCreateIfNull)
    {
        for (int iIndex = 0; iIndex < m_lSkillInfo.Count; iIndex++)
        {
            // Throws on a null entry, unlike the null-tolerant loops elsewhere.
            if (m_lSkillInfo[iIndex].GetSkillType() == eSkill)
            {
                return m_lSkillInfo[iIndex];
            }
        }

        if (bCreateIfNull)
        {
            SkillInfo newSkillInfo = new SkillInfo(eSkill, 0);
            m_lSkillInfo.Add(newSkillInfo);
            return newSkillInfo;
        }

        return null;
    }

    /// <summary>
    /// Get all the skill info of this hero regardless of the skill type
    /// </summary>
    /// <returns>The whole list of skill info of this hero</returns>
    public SkillInfo[] GetAllSkillInfo()
    {
        return m_lSkillInfo.ToArray();
    }

    /// <summary>
    /// Checks if the hero has a specific skill
    /// </summary>
    /// <param name="eSkill">Skill type to check if the hero has</param>
    /// <returns>True if the hero has the skill. False otherwise</returns>
    public bool HasSkill(SkillType eSkill)
    {
        return (GetSkillInfo(eSkill) != null);
    }
    /// <summary>
    /// Gets all the skills of this hero regardless of the level.
    /// </summary>
    /// <returns>SkillType's array of hero</returns>
    public SkillType[] GetSkillTypes()
    {
        SkillType[] eSkinTypes = new SkillType[m_lSkillInfo.Count];
        for (int iIndex = 0; iIndex < m_lSkillInfo.Count; iIndex++)
        {
            eSkinTypes[iIndex] = m_lSkillInfo[iIndex].GetSkillType();
        }

        return eSkinTypes;
    }

    public int GetTotalSkillPoints()
    {
        // One point per level plus one: level 0 gives 1 point, level 9 gives 10.
        return m_iLevel + 1; // hero level 0 = 1 Skill pts, max hero lv 9 should have 10 skill pts
    }

    /// <summary>
    /// Level -1 (locked) costs nothing and level n costs n+1, so skills at 0 and 2 spend 1+3=4
    /// points.
    /// </summary>
    public int GetSpentSkillPoints()
    {
        int iTotalSkillPts = 0;
        foreach (SkillInfo skill in this.m_lSkillInfo)
        {
            if (skill != null && skill.GetLevel() >= 0)
            {
                 iTotalSkillPts = iTotalSkillPts + (skill.GetLevel() + 1); // skill level 0 = 1 Skill pts
            }
        }
        return iTotalSkillPts;
    }

    public int GetRemainingSkillPoints()
    {
        int iSkillPoints = 0;
        int iTotalPoints = this.GetTotalSkillPoints();
        int iSpenPoints = this.GetSpentSkillPoints();
        // Can be negative when skills were set past what the level pays for.
        iSkillPoints = iTotalPoints - iSpenPoints;
        return iSkillPoints;
    }

    /// <summary>
    /// Set the factor of boost we are setting for the hero
    /// </summary>
    /// <param name="fFactor">The factor desired</param>
    /// <param name="iDuration">The time in ticks during which the boost should be active</param>
    public void SetBoostFactor(float fFactor, long iDuration)
    {
        m_fBoostProductionFactor = fFactor;
        m_iBoostProductionDuration = iDuration;
        // The start time is the server time in ticks, so the duration must be in the same ticks.
        m_iBoostProductionStart = DorvenexUtility.GetServerTime();
    }

    /// <summary>
    /// Cancel the speed boost we are actually applying to this support
    /// </summary>
    public void CancelBoost()
    {
        m_iBoostProductionDuration = 0;
        m_iBoostProductionStart = 0;
        m_fBoostProductionFactor = 0;
    }

    /// <summary>
    /// Get the boost remaining time
    /// 0 if no boost is active for the moment
    /// </summary>
    /// <returns>The boost remaining time in seconds</returns>
    public long GetBoostRemainingTime()
    {
        // Can return a negative value once an attached boost has run out. HasBoost stays true
        // until CancelBoost is called.
        if (!HasBoost())
        {
            return 0;
        }
        long iCurrentBoostTime = DorvenexUtility.GetServerTime() - m_iBoostProductionStart;
        return m_iBoostProductionDuration - iCurrentBoostTime;
    }

    /// <summary>
    /// Does this hero has a boost attached ?
    /// !!! Warning !!! : This doesn't mean we still have a boost
    /// To check if the boost is still active use : GetBoostRemainingTime() > 0
    /// </summary>
    /// <returns>True if this hero has a boost attached False otherwise</returns>
    public bool HasBoost()
    {
        if (GetBoostFactor() > 0.0f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Get the boost on this structure
    /// </summary>
    /// <returns>The boost factor desired : 1 if no boost active percentage if active</returns>
    public float GetBoostFactor()
    {
        return m_fBoostProductionFactor;
    }

    /// <summary>
    /// Indica de si está cansado.
    /// * Tendrá que ver si no está usando el buff de ignoreTired.
    /// * Después revisará si tiene ese buff.
    /// * Y por último, revisara el tiempo que podría estar cansado.
    /// </summary>
    public bool IsTired()
    {
        bool bTired = false;

        if (WebServiceHandler.ServerDefs.IsTiredHeroEnabled())
        {
            // An active ignore buff wins over any tired end date.
            if (IsIgnoreTiredEnabled())
            {
                bTired = false;
            }
            else
            {
                long iTiredRemainingDuration = GetTiredRemainingDuration();
                if (iTiredRemainingDuration > 0)
                {
                    bTired = true;
                }
            }
        }
        else
        {
            bTired = false;
        }
        return bTired;
    }

    public long GetTiredRemainingDuration()
    {
        long iTiredRemainingDuration = 0;
        if (m_stTiredEnd != null)
        {
            iTiredRemainingDuration = DorvenexUtility.GetServerDateRemaining(m_stTiredEnd.Value);
        }
        return iTiredRemainingDuration;
    }

    public void SetTired(bool bTired)
    {
        if (bTired)
        {
            HeroType eHeroType = GetHeroType();
            int iLevel = GetLevel();
            long iNewTired = CalculateTiredDateDuration(eHeroType, iLevel);
            if (iNewTired > 0)
            {
                long iCurrentTicks = DorvenexUtility.GetServerTime();
                long iTiredTicks = iCurrentTicks + DorvenexUtility.SecondsToTick((int)iNewTired); 
                m_stTiredEnd = new DateTime(iTiredTicks);
            }
            else
            {
                m_stTiredEnd = null;
            }
        }
        else
        {
            m_stTiredEnd = null;
        }
    }

    /// <summary>
    /// Tired duration in seconds is the build time times (level+1). Example: 120 s at level 2 gives
    /// 360 s. A hero missing from the XML falls back to 60 s per level step.
    /// </summary>
    public static int CalculateTiredDateDuration(HeroType eHeroType, int iLevel)
    {
        int iNewTired = 0;
        UnitData? data = GameDataReader.GetHeroData(eHeroType, iLevel);
        int iTotalTimeSec;
        if (data != null)
        {
            iTotalTimeSec = data.Value.GetBuildTime();
        }
        else
        {
            UnityEngine.Debug.LogError("not found hero in xml! " + eHeroType + ", lv " + iLevel); 
            iTotalTimeSec = 60;
        }

        iNewTired = (int) (iTotalTimeSec * (iLevel + 1));
        return iNewTired;
    }

    public bool IsIgnoreTiredEnabled()
    {
        long iIgnoreTiredEnableTicksSec = GetIgnoreTiredRemainingTicks();
        // -1 comes from a null end, meaning a permanent buff, so it counts as enabled.
        if (iIgnoreTiredEnableTicksSec == -1 || iIgnoreTiredEnableTicksSec > 0)
        {
            return true;
        }
        return false;
    }
    public long GetIgnoreTiredRemainingTicks()
    {
        long iIgnoreTiredEnableTicksSec;
        if (m_stTiredIgnoreEnd != null)
        {
            iIgnoreTiredEnableTicksSec = DorvenexUtility.GetServerDateRemaining(m_stTiredIgnoreEnd.Value);
        }
        else
        {
            iIgnoreTiredEnableTicksSec = -1;
        }
        return iIgnoreTiredEnableTicksSec;
    }

    public bool IsIgnoreTiredPermanent()
    {
        return (m_stTiredIgnoreEnd == null);
    }

    /// <summary>
    /// -1 makes the buff permanent. Any other value is absolute ticks, not a duration.
    /// </summary>
    public void SetIgnoreTiredBuff(long iTicks)
    {
        if (iTicks == -1)
        {
            m_stTiredIgnoreEnd = null;
        }
        else
        {
            m_stTiredIgnoreEnd = new DateTime(iTicks);
        }
    }

    public void SetEventHero(bool bEvent)
    {
        m_bEvent = bEvent;
    }

    public bool IsEventHero()
    {
        return m_bEvent;
    }
    /// <summary>
    /// Create a default HeroInfo for a player
    /// </summary>
    /// <param name="eType">the hero we will relate the info to</param>
    /// <param name="iFixedLevel"> if -1 level 0 , if different value level definided(except level -1)</param>
    /// <returns>The default hero info for the given hero type</returns>
    public static HeroInfo CreateDefaultHero(HeroType eType, int iFixedLevel = -1)
    {
        HeroInfo pInfo = new HeroInfo();
        SkillType[] eSkills = new SkillType[4];
        switch (eType)
        {
            case HeroType.HERO_MAXIMUS:
                if (iFixedLevel == -1)
                {
                    // Only Maximus defaults to level 1. The other heroes keep the default level of
                    // 0.
                    pInfo.m_iLevel = 1;
                }
                else
                {
                    pInfo.m_iLevel = iFixedLevel;
                }
                eSkills = new SkillType[] { SkillType.GROUND_SHAKE, SkillType.FURY, SkillType.INCREASE_ARMOR, SkillType.SPECIAL_MOVE };
                break;
            case HeroType.HERO_IRONLADY:
                eSkills = new SkillType[] { SkillType.GRENADE, SkillType.IRON_FURY, SkillType.BLAST_SHOT, SkillType.INCREASE_ATTACKRANGE };
                break;
            case HeroType.HERO_TESLA:
                eSkills = new SkillType[] { SkillType.ELECTRIC_CURRENT, SkillType.TESLA_SHOT, SkillType.PAYBACK, SkillType.LAST_HIT };
                break;
            case HeroType.HERO_CHARGER:
                eSkills = new SkillType[] { SkillType.EXPLODING_SHIELD, SkillType.DASH, SkillType.LIFE_STEAL, SkillType.DAMAGE_BOOST };
                break;
            case HeroType.HERO_STICKS:
                eSkills = new SkillType[] { SkillType.HOLDING, SkillType.CALL_TO_WAR, SkillType.VODOO, SkillType.NEARBY_CURE };
                break;
            case HeroType.HERO_StanceChanger:
                eSkills = new SkillType[] { SkillType.StanceSkill, SkillType.StanceChange, SkillType.INCREASE_EVASION, SkillType.StanceBoost };
                break;
            default:
                // Unknown types get four entries of the enum's default value.
                eSkills = new SkillType[4];
                break;            
        }

        pInfo.m_eHeroType = eType;
        if (DorvenexUtility.HasPermanentIgnoreTiredBuff())
        {
            pInfo.SetIgnoreTiredBuff(-1);
        }
        else
        {
            // A non-permanent default buff ends right now, so a new hero starts with no active
            // buff.
            pInfo.m_stTiredIgnoreEnd = DorvenexUtility.GetServerTimeDate();
        }

        for (int i = 0; i < eSkills.Length; ++i)
        {
            // A fixed level is given to all four skills. Otherwise only the first skill is
            // unlocked at 0 and the rest are locked at -1.
            if (iFixedLevel != -1)
            {
                pInfo.m_lSkillInfo.Add(new SkillInfo(eSkills[i], iFixedLevel));
            }
            else 
            {
                int iLevel;
                if (i == 0) 
                {
                    iLevel = 0;
                }
                else 
                {
                    iLevel = -1;
                }
                pInfo.m_lSkillInfo.Add(new SkillInfo(eSkills[i], iLevel));
            }
        }

        return pInfo;
    }

     /// <summary>
     /// Charger's first two skills are in a different order than in CreateDefaultHero. Bad Tesla
     /// shares Tesla's skills. Level, tired state and ignore buff keep their defaults.
     /// </summary>
     public static HeroInfo CreateDefaulTutorialtHero(HeroType eType)
    {
        HeroInfo pInfo = new HeroInfo();
        SkillType[] eSkills = new SkillType[4];
        switch (eType)
        {
            case HeroType.HERO_MAXIMUS:
                eSkills = new SkillType[] { SkillType.GROUND_SHAKE, SkillType.FURY, SkillType.INCREASE_ARMOR, SkillType.SPECIAL_MOVE };
                break;
            case HeroType.HERO_IRONLADY:
                eSkills = new SkillType[] { SkillType.GRENADE, SkillType.IRON_FURY, SkillType.BLAST_SHOT, SkillType.INCREASE_ATTACKRANGE };
                break;
            case HeroType.HERO_TESLA:
            case HeroType.HERO_BAD_TESLA:
                eSkills = new SkillType[] { SkillType.ELECTRIC_CURRENT, SkillType.TESLA_SHOT, SkillType.PAYBACK, SkillType.LAST_HIT };
                break;
            case HeroType.HERO_CHARGER:
                eSkills = new SkillType[] { SkillType.DASH, SkillType.EXPLODING_SHIELD, SkillType.LIFE_STEAL, SkillType.DAMAGE_BOOST };
                break;
            case HeroType.HERO_STICKS:
                eSkills = new SkillType[] { SkillType.HOLDING, SkillType.CALL_TO_WAR, SkillType.VODOO, SkillType.NEARBY_CURE };
                break;
            default:
                eSkills = new SkillType[4];
                break;            
        }

        pInfo.m_eHeroType = eType;

        SkillType[] eTutoSkills = new SkillType[] { SkillType.DASH, SkillType.ELECTRIC_CURRENT, SkillType.GRENADE, SkillType.GROUND_SHAKE };
        // These levels are matched by index to eTutoSkills. A skill not listed stays locked at -1.
        int[] iSkill_Level = new int[] { 0, 9, 9, 9 };

        for (int i = 0; i < eSkills.Length; ++i)
        {
            int iLevel = -1;
            for (int j=0;j<eTutoSkills.Length;j++)
            {
                if (eSkills[i] ==eTutoSkills[j])
                {
                    iLevel = iSkill_Level[j];
                }
            }
            pInfo.m_lSkillInfo.Add(new SkillInfo(eSkills[i], iLevel));
        }

        return pInfo;
    }

    public class SkillInfo
    {

        protected SkillType m_eSkillType;

        //level of the skill in backend style
        //Mock:-1 dont have access, 0 normal, 1 level 1, 2 level 2....
        protected EncodedInt m_iLevel;

        public SkillInfo(SkillType eSkillType, int iLevel)
        {
            m_eSkillType = eSkillType;
            m_iLevel = iLevel;
        }

        public SkillInfo()
            : this(SkillType.NOT_DEFINED, -1)
        {

        }

        public void SetSkillType(SkillType eSkillType) { m_eSkillType = eSkillType; }
        public SkillType GetSkillType() { return m_eSkillType; }

        public void SetLevel(int iLevel) { m_iLevel = iLevel; }
        public int GetLevel() { return m_iLevel; }
    }

    public string DebuggerDisplay
    {
        get
        {
            return string.Format("{0} Lv. {1}",
                m_eHeroType,
                m_iLevel);
        }
    }
}

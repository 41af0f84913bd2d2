/*
 * Keeps an army as troop counts grouped by unit type, where each group holds one ArmyInfo entry
 * per level, and keeps running totals of units and occupied space. AddTroop and RemoveTroop are
 * the only paths that change counts and totals; Merge, CopyFrom, ClipUnits, MergeArmyInfo and
 * FromJsonObject all rebuild through AddTroop, so their totals are recomputed from each entry's
 * unit size. The army round-trips through a Hashtable, with either long or short JSON keys.
 * GetAllArmy can also return a copy that is collapsed to one entry per type and sorted by count.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using UnityEngine;

public class ArmyData : IJsonObject
{
    /// <summary>
    /// One stack of units of a single type at a single level, with its skin and, for heroes, the
    /// hero type.
    /// </summary>
    [DebuggerDisplay("{m_eUnitType} Level:{Level} (x{Count})")]
    public class ArmyInfo
    {
        public EnemyType m_eUnitType;
        public HeroType m_eHeroType;
        public AvailableSkin m_eSkinType;
        public EncodedInt m_iLevel;
        public EncodedInt m_iCount;
        public ArmyInfo(EnemyType eUnitType, int iLevel, int iAmount, AvailableSkin eSkinType, HeroType eHeroType = HeroType.NOT_DEFINED)
        {
            m_eUnitType = eUnitType;
            m_iLevel = iLevel;
            m_iCount = iAmount;
            m_eSkinType = eSkinType;
            m_eHeroType = eHeroType;
        }

        /// <summary>
        /// With bCompress the keys are "l", "c", "sk" and "he"; otherwise they are "iLevel",
        /// "iCount", "iSkin" and "iHero". The hero key is written only when a hero type is set, and
        /// FromJsonObject must read the same key set.
        /// </summary>
        public Hashtable ToJsonHashtable(bool bCompress)
        {
            Hashtable pData = new Hashtable();
            if (bCompress)
            {
                pData.Add("l", m_iLevel);
                pData.Add("c", m_iCount);
                pData.Add("sk", (int)m_eSkinType);
                if (m_eHeroType != HeroType.NOT_DEFINED)
                    pData.Add("he", (int)m_eHeroType);
            }
            else
            {
                pData.Add("iLevel", m_iLevel);
                pData.Add("iCount", m_iCount);
                pData.Add("iSkin", (int)m_eSkinType);
                if (m_eHeroType != HeroType.NOT_DEFINED)
                    pData.Add("iHero", (int)m_eHeroType);
            }

            return pData;
        }

        /// <summary>
        /// Feeds the DebuggerDisplay attribute above; the count is shown thousand-formatted.
        /// </summary>
        protected string Count { get { return UtilityScript.ThousandFormat((int)m_iCount, false); } }
        protected string Level { get { return m_iLevel.ToString(); } }
    }

    /// <summary>
    /// Running unit count. It is changed only in AddTroop and RemoveTroop and reset in Clear.
    /// </summary>
    protected EncodedInt m_iTotalAmont;
    /// <summary>
    /// Running sum of enemy size times amount over every add and remove.
    /// </summary>
    protected EncodedInt m_iTotalSpaceAllocated;

    /// <summary>
    /// Maps each unit type to its entries. GetArmy keeps at most one entry per level within a list.
    /// </summary>
    protected readonly Dictionary<EnemyType, List<ArmyInfo>> m_dArmy = new Dictionary<EnemyType, List<ArmyInfo>>();

    public ArmyData()
    {

    }

    public string ToJson()
    {
        Hashtable hTable = ToJsonHashtable();

        return MiniJSON.JsonEncode(hTable);
    }

    public void FromJson(string sJson)
    {
        FromJsonObject(new JsonObjectHelper(sJson));
    }

    /// <summary>
    /// Each type becomes an array of troop tables. With bCompress the key is the enum's integer as
    /// text (for example "3"); otherwise it is the enum name.
    /// </summary>
    public virtual Hashtable ToJsonHashtable(bool bCompress = false)
    {
        Hashtable data = new Hashtable();
        foreach (var kvp in m_dArmy)
        {
            Hashtable[] troops = new Hashtable[kvp.Value.Count];
            for (int i = 0; i < troops.Length; i++)
                troops[i] = kvp.Value[i].ToJsonHashtable(bCompress);

            string key = bCompress ? ((int)kvp.Key).ToString() : kvp.Key.ToString();
            data[key] = troops;
        }
        return data;
    }

    /// <summary>
    /// Replaces the current contents, but only when the data holds a hashtable; otherwise the army
    /// is left unchanged. Values that are not arrays are skipped.
    /// </summary>
    public virtual void FromJsonObject(JsonObjectHelper data, bool bCompress = false)
    {
        if (data.IsInitialized())
        {
            Hashtable dataHashtable = data.ToHashtable();
            if (dataHashtable == null)
                return;

            Clear();

            foreach (DictionaryEntry entry in dataHashtable)
            {
                ArrayList listJson = null;
                if (entry.Value is ArrayList)
                    listJson = (ArrayList)entry.Value;

                if (listJson == null)
                    continue;

                // Stays ENEMY_NAE when the data is not compressed, when the key is not an integer,
                // or when the integer maps to ENEMY_NAE. In each of those cases the key is then
                // parsed as an enum name.
                EnemyType eType = EnemyType.ENEMY_NAE;
                int iEnemyType;

                if (bCompress && int.TryParse(entry.Key.ToString(), out iEnemyType))
                    eType = (EnemyType)iEnemyType;

                if (eType == EnemyType.ENEMY_NAE)
                {
                    string sEnemyType = entry.Key.ToString();
                    if (Enum.IsDefined(typeof(EnemyType), sEnemyType))
                        eType = (EnemyType)Enum.Parse(typeof(EnemyType), sEnemyType);
                    else
                        continue;
                }

                for (int i = 0; i < listJson.Count; i++)
                {
                    JsonObjectHelper troopJson = new JsonObjectHelper(listJson[i]);

                    int lvl = 0, amount = 0, skin = 0;
                    HeroType heroType = HeroType.NOT_DEFINED;

                    // The short keys are used only when bCompress is set and "l" is present, so
                    // compressed input written with long keys still loads.
                    if (bCompress && troopJson.ContainsKey("l"))
                    {
                        // Missing fields come back as -1. A count of -1 makes AddTroop ignore the
                        // troop entirely.
                        lvl = troopJson.GetInt("l", -1);
                        amount = troopJson.GetInt("c", -1);
                        skin = troopJson.GetInt("sk", -1);
                        // The hero type is read only for ENEMY_HERO; every other type keeps
                        // NOT_DEFINED.
                        if (eType == EnemyType.ENEMY_HERO)
                            heroType = (HeroType)troopJson.GetInt("he", -1);
                    }
                    else
                    {
                        lvl = troopJson.GetInt("iLevel", -1);
                        amount = troopJson.GetInt("iCount", -1);
                        skin = troopJson.GetInt("iSkin", -1);
                        if (eType == EnemyType.ENEMY_HERO)
                            heroType = (HeroType)troopJson.GetInt("iHero", -1);
                    }

                    AddTroop(eType, lvl, amount, (AvailableSkin)skin, heroType);
                }
            }
        }
    }

    /// <summary>
    /// Finds or creates the entry for this type and level, then adds to it and to both totals.
    /// Amounts of zero or less are ignored. For example, a unit size of 2 with amount 5 adds 10 to
    /// the space total. The entry's skin is overwritten with the latest one given.
    /// </summary>
    public void AddTroop(EnemyType eType, int iLevel, int iAmount = 1, AvailableSkin eSkin = AvailableSkin.Default, HeroType eHero = HeroType.NOT_DEFINED)
    {
        if (iAmount <= 0)
            return;

        ArmyData.ArmyInfo army = GetArmy(eType, iLevel, true, eSkin, eHero);
        int iSpaceAllocated = DorvenexUtility.GetEnemySize(eType, iLevel) * iAmount;

        army.m_iCount += iAmount;
        army.m_eSkinType = eSkin;

        m_iTotalAmont += iAmount;
        m_iTotalSpaceAllocated += iSpaceAllocated;
    }

    public void AddHero(HeroType eHero, int iLevel, int iAmount = 1, AvailableSkin eSkin = AvailableSkin.Default)
    {
        AddTroop(EnemyType.ENEMY_HERO, iLevel, iAmount, eSkin, eHero);
    }

    /// <summary>
    /// Copies an existing entry's fields into this army, so space is recomputed from the type and
    /// level rather than taken from the source army.
    /// </summary>
    protected void AddTroop(ArmyInfo pInfo)
    {
        AddTroop(pInfo.m_eUnitType, pInfo.m_iLevel, pInfo.m_iCount, pInfo.m_eSkinType, pInfo.m_eHeroType);
    }

    /// <summary>
    /// Never drives a count below zero. For example, with 3 units present a request to remove 5
    /// removes 3, and space drops by size times 3. Emptied entries stay in the list with a count of
    /// zero.
    /// </summary>
    public void RemoveTroop(EnemyType eType, int iLevel, int iAmount = 1)
    {
        if (iAmount <= 0)
            return;

        ArmyData.ArmyInfo army = GetArmy(eType, iLevel, false);
        if (army != null)
        {
            iAmount = Mathf.Min(iAmount, (int)army.m_iCount);
            int iSpaceAllocated = DorvenexUtility.GetEnemySize(eType, iLevel) * iAmount;

            army.m_iCount -= iAmount;

            m_iTotalAmont -= iAmount;
            m_iTotalSpaceAllocated -= iSpaceAllocated;
        }
    }

    public void Clear()
    {
        m_dArmy.Clear();
        m_iTotalAmont = 0;
        m_iTotalSpaceAllocated = 0;
    }

    /// <summary>
    /// Entries are matched by level alone, so skin and hero type play no part in the lookup. When
    /// bCreateIfNull is set, a missing list and a missing entry are both created, and a new entry
    /// starts at count 0 carrying the given skin and hero type. Without that flag the result is
    /// null on a miss.
    /// </summary>
    protected ArmyData.ArmyInfo GetArmy(EnemyType eType, int iLevel, bool bCreateIfNull = false, AvailableSkin eSkin = AvailableSkin.Default, HeroType eHeroType = HeroType.NOT_DEFINED)
    {
        List<ArmyData.ArmyInfo> l;
        ArmyData.ArmyInfo army = null;

        // When no list exists, l stays null, which the create branch below relies on.
        if (m_dArmy.TryGetValue(eType, out l) && l != null)
        {
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].m_iLevel == iLevel)
                {
                    army = l[i];
                    break;
                }
            }
        }

        if (bCreateIfNull)
        {
            if (l == null)
            {
                l = new List<ArmyData.ArmyInfo>();
                m_dArmy.Add(eType, l);
            }

            if (army == null)
            {
                army = new ArmyData.ArmyInfo(eType, iLevel, 0, eSkin, eHeroType);
                l.Add(army);
            }
        }

        return army;
    }

    /// <summary>
    /// With iLevel -1 the method scans every entry whose unit type matches, and the last match
    /// wins. Entries with zero count are skipped unless bIgnoreCount is set. With any other level
    /// it does an exact lookup that ignores the count.
    /// </summary>
    public ArmyData.ArmyInfo GetArmyInfo(EnemyType eType, int iLevel = -1, bool bIgnoreCount = false)
    {
        ArmyData.ArmyInfo pArmy = null;
        if (iLevel == -1)
        {
            foreach (List<ArmyData.ArmyInfo> army in m_dArmy.Values)
            {
                for (int i = 0; i < army.Count; i++)
                {
                    if (army[i].m_eUnitType == eType)
                    {
                        if (bIgnoreCount)
                            pArmy = army[i];
                        else if (army[i].m_iCount > 0)
                            pArmy = army[i];
                    }
                }
            }
        }
        else
        {
            pArmy = GetArmy(eType, iLevel, false);
        }
        return pArmy;
    }

    public int GetTotalArmyCount()
    {
        return m_iTotalAmont;
    }

    public int GetTotalSpace()
    {
        return m_iTotalSpaceAllocated;
    }

    /// <summary>
    /// The ordered path works on a clipped copy, so this army is untouched and there is one entry
    /// per type, sorted by descending count and trimmed to iLimit when iLimit is positive. The
    /// unordered path returns this army's own entry objects.
    /// </summary>
    public ArmyData.ArmyInfo[] GetAllArmy(int iLimit = 0, bool bOrdered = false)
    {
        ArmyData.ArmyInfo[] pTroops = null;
        if (bOrdered)
        {
            ArmyData armyData = new ArmyData();
            armyData.Merge(this);
            armyData.ClipUnits();

            List<ArmyData.ArmyInfo> armyInfo = new List<ArmyData.ArmyInfo>(armyData.GetAllArmy());
            armyInfo.Sort((x, y) => { return ((int)y.m_iCount).CompareTo((int)x.m_iCount); });

            if (iLimit > 0 && armyInfo.Count > iLimit)
            {
                // Removes from the tail, which leaves the iLimit largest counts.
                for (int i = armyInfo.Count - 1; i >= iLimit; i--)
                    armyInfo.RemoveAt(i);
            }

            pTroops = armyInfo.ToArray();
        }
        else
        {
            List<ArmyData.ArmyInfo> listArrmyInfo = new List<ArmyData.ArmyInfo>(m_dArmy.Count);
            foreach (List<ArmyData.ArmyInfo> army in m_dArmy.Values)
            {
                for (int i = 0; i < army.Count; i++)
                    listArrmyInfo.Add(army[i]);

                // The limit is checked only after a whole type's list has been appended, so it
                // stops the scan of further types rather than trimming to exactly iLimit.
                if (iLimit > 0 && listArrmyInfo.Count > iLimit)
                    break;
            }

            pTroops = listArrmyInfo.ToArray();
        }
        return pTroops;
    }

    /// <summary>
    /// Collects the unit types that belong to the requested categories and copies matching groups
    /// into a new army. The new army references the same lists as this army, so the two share those
    /// entries.
    /// </summary>
    public ArmyData FilterTypes(params UnityType[] vUnityType)
    {
        ArmyData pArmyData = new ArmyData();
        EnemyType[] vEnemyType = null;
        for (int i = 0; i < vUnityType.Length; i++)
        {
            if (vUnityType[i] == UnityType.Enemy)
                vEnemyType = UtilityScript.Merge<EnemyType>(vEnemyType, DorvenexUtility.GetEnemyTypesList());
            else if (vUnityType[i] == UnityType.Defender_Factory)
                vEnemyType = UtilityScript.Merge<EnemyType>(vEnemyType, DorvenexUtility.GetDefensorTypesList());
            else if (vUnityType[i] == UnityType.Player)
                vEnemyType = UtilityScript.Merge<EnemyType>(vEnemyType, new EnemyType[] { EnemyType.ENEMY_HERO });
        }

        if (vEnemyType == null)
            return pArmyData;

        for (int i = 0; i < vEnemyType.Length; i++)
        {
            EnemyType eEnemyType = vEnemyType[i];
            List<ArmyData.ArmyInfo> l;
            if (m_dArmy.TryGetValue(eEnemyType, out l))
                pArmyData.m_dArmy.Add(eEnemyType, m_dArmy[eEnemyType]);
        }

        return pArmyData;
    }

    /// <summary>
    /// Collapses each type into a single entry. Its level is the highest level present, capped at
    /// the type's maximum level; its count is the sum of all counts; its skin is the last entry's
    /// skin. For example, level 2 x3 plus level 5 x4 becomes level 5 x7. Hero type is not passed
    /// on, so rebuilt entries carry NOT_DEFINED.
    /// </summary>
    public void ClipUnits()
    {
        // The snapshot is taken first because Clear empties m_dArmy before the rebuild reads from
        // it.
        ArmyData armyInfo = new ArmyData();
        armyInfo.Merge(this);

        Clear();
        foreach (List<ArmyInfo> army in armyInfo.m_dArmy.Values)
        {
            int iTroopCount = 0, iLevel = -1;
            AvailableSkin skin = AvailableSkin.Default;
            for (int i = 0; i < army.Count; i++)
            {
                iLevel = Mathf.Max((int)army[i].m_iLevel, iLevel);
                iTroopCount += army[i].m_iCount;
                skin = army[i].m_eSkinType;
            }

            // Types whose counts are all zero disappear from the result.
            if (iTroopCount > 0)
            {
                EnemyType eType = army[0].m_eUnitType;
                iLevel = Mathf.Min(iLevel, GameDataReader.GetEnemyMaxLevel(eType));
                AddTroop(eType, iLevel, iTroopCount, skin);
            }
        }
    }

    /// <summary>
    /// Adds the other army's entries on top of the current ones; a null argument does nothing.
    /// </summary>
    public void Merge(ArmyData anotherArmyData)
    {
        if (anotherArmyData != null)
        {
            foreach (List<ArmyInfo> army in anotherArmyData.m_dArmy.Values)
            {
                for (int i = 0; i < army.Count; i++)
                    AddTroop(army[i]);
            }
        }
    }

    /// <summary>
    /// A null argument leaves this army as it is; otherwise the army is cleared and then refilled.
    /// </summary>
    public void CopyFrom(ArmyData anotherArmyData)
    {
        if (anotherArmyData != null)
        {
            Clear();
            foreach (List<ArmyInfo> army in anotherArmyData.m_dArmy.Values)
            {
                for (int i = 0; i < army.Count; i++)
                    AddTroop(army[i]);
            }
        }
    }

    /// <summary>
    /// Returns null for a null array. Entries of the same type and level are summed into one.
    /// </summary>
    public static ArmyData MergeArmyInfo(ArmyData.ArmyInfo[] vArmyInfo)
    {
        if (vArmyInfo == null)
            return null;

        ArmyData armyInfo = new ArmyData();
        for (int i = 0; i < vArmyInfo.Length; i++)
            armyInfo.AddTroop(vArmyInfo[i]);

        return armyInfo;
    }

    public string DumpString(bool bUsingLokaki = false)
    {
        return string.Empty;
    }

    public void Dump()
    {
        UnityEngine.Debug.Log(DumpString());
    }

    /// <summary>
    /// Checks counts rather than list presence, because zero-count entries remain in the list after
    /// removal.
    /// </summary>
    public bool HasTroop(EnemyType eType)
    {
        List<ArmyInfo> l;
        if (m_dArmy.TryGetValue(eType, out l) && l != null)
        {
            for (int i = 0; i < l.Count; i++)
                if (l[i].m_iCount > 0)
                    return true;
        }
        return false;
    }

    public int GetAmountByType(EnemyType eType)
    {
        int iAmount = 0;
        List<ArmyInfo> l;
        if (m_dArmy.TryGetValue(eType, out l) && l != null)
        {
            for (int i = 0; i < l.Count; i++)
                iAmount += l[i].m_iCount;
        }
        return iAmount;
    }

    /// <summary>
    /// Returns the first entry's level, which after ClipUnits is the only entry. Returns 0 when the
    /// type is absent.
    /// </summary>
    public int GetLevelByType(EnemyType eType)
    {
        List<ArmyInfo> l;
        if (m_dArmy.TryGetValue(eType, out l) && l != null && l.Count >= 1)
        {
            return l[0].m_iLevel;
        }
        return 0;
    }
}

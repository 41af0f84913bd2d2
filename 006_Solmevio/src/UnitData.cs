/*
 * Holds one unit's stats, prices and upgrade info, read from an XML element, from JSON, or from
 * explicit arguments. Most numeric fields use -1 to mean "not set", and the Has* methods report
 * whether a field differs from -1. ApplyFactor scales the float stats by another UnitData's
 * factors raised to a power, for repeated upgrades. ToJson and FromJson use the same key names as
 * the XML child elements, plus "level". The type is a mutable struct, so Reset, FromJson and
 * ApplyFactor change only the copy they are called on.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public struct UnitData : IJsonObject
{
    /// <summary>
    /// Getters return the stored value as is, including the -1 sentinel; stats such as attack,
    /// armor and health have no Has* check, so callers must compare with -1 themselves when the
    /// value may be absent.
    /// </summary>
    public float GetAttack()            { return m_fAttack; }
    public float GetArmor()             { return m_fArmor; }
    public float GetRange()             { return m_fRange; }
    public float GetHealth()            { return m_fHealth; }
    public float GetAttackSpeed()       { return m_fAttackSpeed; }
    public float GetSpeed()             { return m_fSpeed;  }
    public int GetSize()                { return m_iSize; }
    public int GetModel()               { return m_iModel; }
    /// <summary>
    /// The Has* methods all follow one pattern: they test the raw field against -1, so a value that
    /// was scaled away from exactly -1 counts as present.
    /// </summary>
    public bool HasModel()              { return m_iModel != -1; }
    public int GetBuildTime()           { return m_iBuildTime; }
    public int GetRequiredAnthillLevel() { return m_iRequiredAnthillLevel; }
    public int GetCapacity()            { return m_iCapacity; }
    public int GetProduction()          { return m_iProduction; }
    public int GetVisionType()          { return m_iVisionType; }
    public int GetMissionType()         { return m_iMissionType; }
    public bool HasMissionType()        { return m_iMissionType != -1; }
    public float GetCriticalChance()    { return m_fCriticalChance; }
    public bool HasCriticalChance()     { return m_fCriticalChance != -1f; }
    public float GetPoisonDamage()      { return m_fPoisonDamage; }
    public bool HasPoisonDamage()       { return m_fPoisonDamage != -1f; }
    public float GetArmorPenetration()  { return m_fArmorPenetration; }
    public bool HasArmorPenetration()   { return m_fArmorPenetration != -1f; }
    public float GetSplash()            { return m_fSplash; }
    public bool HasSplash()             { return m_fSplash != -1f; }
    public float GetSlow()              { return m_fSlow; }
    public bool HasSlow()               { return m_fSlow != -1f; }
    public float GetSlowAttack()        { return m_fSlowAttack; }
    public bool HasSlowAttack()         { return m_fSlowAttack != -1f; }
    public float GetStunDuration()      { return m_fStunDuration; }
    public bool HasStunDuration()       { return m_fStunDuration != -1f; }
    public float GetRadiusAttack()      { return m_fRadiusAttack; }
    public bool HasRadiusAttack()       { return m_fRadiusAttack != -1f; }
    public int GetChainHit()            { return m_iChainHit; }
    public bool HasChainHit()           { return m_iChainHit != -1; }
    public float GetBurningDamage()     { return m_fBurningDamage; }
    public bool HasBurningDamage()      { return m_fBurningDamage != -1f; }
    public float GetShieldHealth()      { return m_fShieldHealth; }
    public bool HasShieldHealth()       { return m_fShieldHealth != -1f; }
    public float GetDamageReturn()      { return m_fDamageReturn; }
    public bool HasDamageReturn()       { return m_fDamageReturn != -1f; }
    public int GetPriceThorium()        { return m_iPriceThorium; }
    public bool HasPriceThorium()       { return m_iPriceThorium != -1; }
    public int GetPriceNano()           { return m_iPriceNano; }
    public bool HasPriceNano()          { return m_iPriceNano != -1; }
    public int GetPriceCash()           { return m_iPriceCash; }
    public bool HasPriceCash()          { return m_iPriceCash != -1; }
    public int GetDonationSlot()        { return m_iDonationSlot; }
    public bool HasDonationSlot()       { return m_iDonationSlot != -1; }
    public float GetCooldown()          { return m_fCooldown; }
    public bool HasCooldown()           { return m_fCooldown != -1f; }
    public float GetDuration()          { return m_fDuration; }
    public bool HasDuration()           { return m_fDuration != -1f; }
    public float GetAttributeBonus01()  { return m_fAttributeBonus01; }
    public bool HasAttributeBonus01()   { return m_fAttributeBonus01 != -1f; }
    public float GetAttributeBonus02()  { return m_fAttributeBonus02; }
    public bool HasAttributeBonus02()   { return m_fAttributeBonus02 != -1f; }
    public float GetAttributeBonus03()  { return m_fAttributeBonus03; }
    public bool HasAttributeBonus03()   { return m_fAttributeBonus03 != -1f; }
    public float GetAttributeBonus04()  { return m_fAttributeBonus04; }
    public bool HasAttributeBonus04()   { return m_fAttributeBonus04 != -1f; }
    public float GetAttributeBonus05()  { return m_fAttributeBonus05; }
    public bool HasAttributeBonus05()   { return m_fAttributeBonus05 != -1f; }
    public int GetRequiredResearchLevel() { return m_iRequiredResearchLevel; }
    public bool HasRequiredResearchLevel() { return m_iRequiredResearchLevel != -1; }
    public string GetUpgradeType()       { return m_sUpgradeType; }
    public string GetReferences()        { return m_sReferences; }
    /// <summary>
    /// Has no Has* partner, because its default is 10 in the XML constructor, the
    /// parameterless-style constructor and Reset, but -1 after FromJson.
    /// </summary>
    public int GetBossEventBonus()       { return m_iBossEventBonus; }

    /// <summary>
    /// Writes into fRef only when the text parses, so a malformed string leaves the previous value
    /// (normally the -1 default) in place.
    /// </summary>
    static void ParseFloat(ref float fRef, string s)
    {
        float? f = s.tryParseFloat();
        if (f.HasValue) { fRef = f.Value; }
    }
    /// <summary>
    /// Same rule as ParseFloat, but stores into an EncodedFloat through the conversion from float
    /// that the assignment uses.
    /// </summary>
    static void ParseEncodedFloat(ref EncodedFloat fRef, string s)
    {
        float? f = s.tryParseFloat();
        if (f.HasValue) { fRef = f.Value; }
    }
    /// <summary>
    /// Lower-case alias whose name matches the "float" and "int" suffixes used by the XML
    /// constructor's calls.
    /// </summary>
    static void ParseEncodedfloat(ref EncodedFloat fRef, string s) { ParseEncodedFloat(ref fRef, s); }

    /// <summary>
    /// On a failed parse the local i is discarded and iRef is left untouched, so a non-numeric
    /// element keeps the field's default.
    /// </summary>
    static void ParseEncodedint(ref EncodedInt iRef, string s)
    {
        int i;
        if (int.TryParse(s, out i)) { iRef = i; }
    }

    /// <summary>
    /// Stat fields; -1 (or -1f) marks "absent" for every field checked by a Has* method and is the
    /// default that every constructor except the explicit-argument one writes first.
    /// </summary>
    private EncodedFloat m_fAttack;
    private EncodedFloat m_fArmor;
    private EncodedFloat m_fRange;
    private EncodedFloat m_fHealth;
    private EncodedFloat m_fAttackSpeed;
    private EncodedFloat m_fSpeed;
    private EncodedInt m_iSize;
    private EncodedInt m_iModel;
    private EncodedInt m_iBuildTime;
    private EncodedInt m_iRequiredAnthillLevel;
    private EncodedInt m_iCapacity;
    private EncodedInt m_iProduction;
    private EncodedInt m_iVisionType;
    private EncodedInt m_iMissionType;
    private EncodedFloat m_fCriticalChance;
    private EncodedFloat m_fPoisonDamage;
    private EncodedFloat m_fArmorPenetration;
    private EncodedFloat m_fSplash;
    private EncodedFloat m_fSlow;
    private EncodedFloat m_fSlowAttack;
    private EncodedFloat m_fStunDuration;
    private EncodedFloat m_fRadiusAttack;
    private EncodedInt m_iChainHit;
    private EncodedFloat m_fBurningDamage;
    private EncodedFloat m_fShieldHealth;
    private EncodedFloat m_fDamageReturn;
    private EncodedInt m_iPriceThorium;
    private EncodedInt m_iPriceNano;
    private EncodedInt m_iPriceCash;
    private EncodedInt m_iDonationSlot;
    private EncodedFloat m_fCooldown;
    private EncodedFloat m_fDuration;
    private EncodedFloat m_fAttributeBonus01;
    private EncodedFloat m_fAttributeBonus02;
    private EncodedFloat m_fAttributeBonus03;
    private EncodedFloat m_fAttributeBonus04;
    private EncodedFloat m_fAttributeBonus05;
    private EncodedInt m_iRequiredResearchLevel;
    /// <summary>
    /// Raw strings; m_sReferences is a comma-separated list turned into SkillType values by
    /// GetReferencesSkillType.
    /// </summary>
    private string m_sUpgradeType;
    private string m_sReferences;
    /// <summary>
    /// Set from the XML "level" attribute or the JSON "level" key; the XML and explicit
    /// constructors default it to 0, FromJson to -1, and Reset leaves it unchanged.
    /// </summary>
    private EncodedInt m_iLevel;
    /// <summary>
    /// Plain int, not an EncodedInt, unlike the other numeric fields.
    /// </summary>
    private int m_iBossEventBonus;

    /// <summary>
    /// default(UnitData) leaves every field at zero and strings null; the -1 sentinels and the 10
    /// boss bonus exist only when this constructor actually runs, as it does through this(true) in
    /// the JSON constructor.
    /// </summary>
    public UnitData(bool bEatsMellonPan = false) {
        m_fAttack = -1f;
        m_fArmor = -1f;
        m_fRange = -1f;
        m_fHealth = -1f;
        m_fAttackSpeed = -1f;
        m_fSpeed = -1f;
        m_iSize = -1;
        m_iModel = -1;
        m_iBuildTime = -1;
        m_iRequiredAnthillLevel = -1;
        m_iCapacity = -1;
        m_iProduction = -1;
        m_iVisionType = -1;
        m_iMissionType = -1;
        m_fCriticalChance = -1f;
        m_fPoisonDamage = -1f;
        m_fArmorPenetration = -1f;
        m_fSplash = -1f;
        m_fSlow = -1f;
        m_fSlowAttack = -1f;
        m_fStunDuration = -1f;
        m_fRadiusAttack = -1f;
        m_iChainHit = -1;
        m_fBurningDamage = -1f;
        m_fShieldHealth = -1f;
        m_fDamageReturn = -1f;
        m_iPriceThorium = -1;
        m_iPriceNano = -1;
        m_iPriceCash = -1;
        m_iDonationSlot = -1;
        m_fCooldown = -1f;
        m_fDuration = -1f;
        m_fAttributeBonus01 = -1f;
        m_fAttributeBonus02 = -1f;
        m_fAttributeBonus03 = -1f;
        m_fAttributeBonus04 = -1f;
        m_fAttributeBonus05 = -1f;
        m_iRequiredResearchLevel = -1;
        m_sUpgradeType = string.Empty;
        m_sReferences = string.Empty;
        m_iLevel = 0;
        m_iBossEventBonus = 10;
    }

    /// <summary>
    /// Copies every argument unchanged, so callers pass -1 themselves for any stat that should read
    /// as absent; the strings start empty and the level at 0 since they have no parameters.
    /// </summary>
    public UnitData(float fAttack, float fArmor, float fRange, float fHealth, float fAttackSpeed, float fSpeed,
        int iSize, int iModel, int iBuildTime, int iRequiredAnthillLevel, int iCapacity, int iProduction,
        int iVisionType, int iMissionType, float fCriticalChance, float fPoisonDamage,
        float fArmorPenetration, float fSplash, float fSlow, float fSlowAttack, float fStunDuration,
        float fRadiusAttack, int iChainHit, float fBurningDamage, float fShieldHealth, float fDamageReturn,
        int iPriceThorium, int iPriceNano, int iPriceCash, int iDonationSlot,
        float fCooldown, float fDuration, float fAttributeBonus01, float fAttributeBonus02,
        float fAttributeBonus03, float fAttributeBonus04, float fAttributeBonus05,
        int iRequiredResearchLevel, int iBossEventBonus,
        bool bEatsMellonPan = false)
    {
        m_fAttack = fAttack;
        m_fArmor = fArmor;
        m_fRange = fRange;
        m_fHealth = fHealth;
        m_fAttackSpeed = fAttackSpeed;
        m_fSpeed = fSpeed;
        m_iSize = iSize;
        m_iModel = iModel;
        m_iBuildTime = iBuildTime;
        m_iRequiredAnthillLevel = iRequiredAnthillLevel;
        m_iCapacity = iCapacity;
        m_iProduction = iProduction;
        m_iVisionType = iVisionType;
        m_iMissionType = iMissionType;
        m_fCriticalChance = fCriticalChance;
        m_fPoisonDamage = fPoisonDamage;
        m_fArmorPenetration = fArmorPenetration;
        m_fSplash = fSplash;
        m_fSlow = fSlow;
        m_fSlowAttack = fSlowAttack;
        m_fStunDuration = fStunDuration;
        m_fRadiusAttack = fRadiusAttack;
        m_iChainHit = iChainHit;
        m_fBurningDamage = fBurningDamage;
        m_fShieldHealth = fShieldHealth;
        m_fDamageReturn = fDamageReturn;
        m_iPriceThorium = iPriceThorium;
        m_iPriceNano = iPriceNano;
        m_iPriceCash = iPriceCash;
        m_iDonationSlot = iDonationSlot;
        m_fCooldown = fCooldown;
        m_fDuration = fDuration;
        m_fAttributeBonus01 = fAttributeBonus01;
        m_fAttributeBonus02 = fAttributeBonus02;
        m_fAttributeBonus03 = fAttributeBonus03;
        m_fAttributeBonus04 = fAttributeBonus04;
        m_fAttributeBonus05 = fAttributeBonus05;
        m_iRequiredResearchLevel = iRequiredResearchLevel;
        m_sUpgradeType = string.Empty;
        m_sReferences = string.Empty;
        m_iLevel = 0;
        m_iBossEventBonus = iBossEventBonus;
    }

    /// <summary>
    /// Every field is set to its default first, because a struct constructor must assign all fields
    /// and because each parse below only overwrites a field when its element exists and its text
    /// parses.
    /// </summary>
    public UnitData(XmlNode node) {
        m_fAttack = -1f;
        m_fArmor = -1f;
        m_fRange = -1f;
        m_fHealth = -1f;
        m_fAttackSpeed = -1f;
        m_fSpeed = -1f;
        m_iSize = -1;
        m_iModel = -1;
        m_iBuildTime = -1;
        m_iRequiredAnthillLevel = -1;
        m_iCapacity = -1;
        m_iProduction = -1;
        m_iVisionType = -1;
        m_iMissionType = -1;
        m_fCriticalChance = -1f;
        m_fPoisonDamage = -1f;
        m_fArmorPenetration = -1f;
        m_fSplash = -1f;
        m_fSlow = -1f;
        m_fSlowAttack = -1f;
        m_fStunDuration = -1f;
        m_fRadiusAttack = -1f;
        m_iChainHit = -1;
        m_fBurningDamage = -1f;
        m_fShieldHealth = -1f;
        m_fDamageReturn = -1f;
        m_iPriceThorium = -1;
        m_iPriceNano = -1;
        m_iPriceCash = -1;
        m_iDonationSlot = -1;
        m_fCooldown = -1f;
        m_fDuration = -1f;
        m_fAttributeBonus01 = -1f;
        m_fAttributeBonus02 = -1f;
        m_fAttributeBonus03 = -1f;
        m_fAttributeBonus04 = -1f;
        m_fAttributeBonus05 = -1f;
        m_iRequiredResearchLevel = -1;

        // Each child element is looked up by name through the XmlNode indexer, which yields null
        // when no such child exists; e.g. a node with only <fAttack>12.5</fAttack> gives attack
        // 12.5 and every other stat -1.
        XmlNode innerNode;
        innerNode = node["fAttack"]; if (innerNode != null) { ParseEncodedfloat(ref m_fAttack, innerNode.InnerText); }
        innerNode = node["fArmor"]; if (innerNode != null) { ParseEncodedfloat(ref m_fArmor, innerNode.InnerText); }
        innerNode = node["fRange"]; if (innerNode != null) { ParseEncodedfloat(ref m_fRange, innerNode.InnerText); }
        innerNode = node["fHealth"]; if (innerNode != null) { ParseEncodedfloat(ref m_fHealth, innerNode.InnerText); }
        innerNode = node["fAttackSpeed"]; if (innerNode != null) { ParseEncodedfloat(ref m_fAttackSpeed, innerNode.InnerText); }
        innerNode = node["fSpeed"]; if (innerNode != null) { ParseEncodedfloat(ref m_fSpeed, innerNode.InnerText); }
        innerNode = node["iSize"]; if (innerNode != null) { ParseEncodedint(ref m_iSize, innerNode.InnerText); }
        innerNode = node["iModel"]; if (innerNode != null) { ParseEncodedint(ref m_iModel, innerNode.InnerText); }
        innerNode = node["iBuildTime"]; if (innerNode != null) { ParseEncodedint(ref m_iBuildTime, innerNode.InnerText); }
        innerNode = node["iRequiredAnthillLevel"]; if (innerNode != null) { ParseEncodedint(ref m_iRequiredAnthillLevel, innerNode.InnerText); }
        innerNode = node["iCapacity"]; if (innerNode != null) { ParseEncodedint(ref m_iCapacity, innerNode.InnerText); }
        innerNode = node["iProduction"]; if (innerNode != null) { ParseEncodedint(ref m_iProduction, innerNode.InnerText); }
        innerNode = node["iVisionType"]; if (innerNode != null) { ParseEncodedint(ref m_iVisionType, innerNode.InnerText); }
        innerNode = node["iMissionType"]; if (innerNode != null) { ParseEncodedint(ref m_iMissionType, innerNode.InnerText); }
        innerNode = node["fCriticalChance"]; if (innerNode != null) { ParseEncodedfloat(ref m_fCriticalChance, innerNode.InnerText); }
        innerNode = node["fPoisonDamage"]; if (innerNode != null) { ParseEncodedfloat(ref m_fPoisonDamage, innerNode.InnerText); }
        innerNode = node["fArmorPenetration"]; if (innerNode != null) { ParseEncodedfloat(ref m_fArmorPenetration, innerNode.InnerText); }
        innerNode = node["fSplash"]; if (innerNode != null) { ParseEncodedfloat(ref m_fSplash, innerNode.InnerText); }
        innerNode = node["fSlow"]; if (innerNode != null) { ParseEncodedfloat(ref m_fSlow, innerNode.InnerText); }
        innerNode = node["fSlowAttack"]; if (innerNode != null) { ParseEncodedfloat(ref m_fSlowAttack, innerNode.InnerText); }
        innerNode = node["fStunDuration"]; if (innerNode != null) { ParseEncodedfloat(ref m_fStunDuration, innerNode.InnerText); }
        innerNode = node["fRadiusAttack"]; if (innerNode != null) { ParseEncodedfloat(ref m_fRadiusAttack, innerNode.InnerText); }
        innerNode = node["iChainHit"]; if (innerNode != null) { ParseEncodedint(ref m_iChainHit, innerNode.InnerText); }
        innerNode = node["fBurningDamage"]; if (innerNode != null) { ParseEncodedfloat(ref m_fBurningDamage, innerNode.InnerText); }
        innerNode = node["fShieldHealth"]; if (innerNode != null) { ParseEncodedfloat(ref m_fShieldHealth, innerNode.InnerText); }
        innerNode = node["fDamageReturn"]; if (innerNode != null) { ParseEncodedfloat(ref m_fDamageReturn, innerNode.InnerText); }
        innerNode = node["iPriceThorium"]; if (innerNode != null) { ParseEncodedint(ref m_iPriceThorium, innerNode.InnerText); }
        innerNode = node["iPriceNano"]; if (innerNode != null) { ParseEncodedint(ref m_iPriceNano, innerNode.InnerText); }
        innerNode = node["iPriceCash"]; if (innerNode != null) { ParseEncodedint(ref m_iPriceCash, innerNode.InnerText); }
        innerNode = node["iDonationSlot"]; if (innerNode != null) { ParseEncodedint(ref m_iDonationSlot, innerNode.InnerText); }
        innerNode = node["fCooldown"]; if (innerNode != null) { ParseEncodedfloat(ref m_fCooldown, innerNode.InnerText); }
        innerNode = node["fDuration"]; if (innerNode != null) { ParseEncodedfloat(ref m_fDuration, innerNode.InnerText); }
        innerNode = node["fAttributeBonus01"]; if (innerNode != null) { ParseEncodedfloat(ref m_fAttributeBonus01, innerNode.InnerText); }
        innerNode = node["fAttributeBonus02"]; if (innerNode != null) { ParseEncodedfloat(ref m_fAttributeBonus02, innerNode.InnerText); }
        innerNode = node["fAttributeBonus03"]; if (innerNode != null) { ParseEncodedfloat(ref m_fAttributeBonus03, innerNode.InnerText); }
        innerNode = node["fAttributeBonus04"]; if (innerNode != null) { ParseEncodedfloat(ref m_fAttributeBonus04, innerNode.InnerText); }
        innerNode = node["fAttributeBonus05"]; if (innerNode != null) { ParseEncodedfloat(ref m_fAttributeBonus05, innerNode.InnerText); }
        innerNode = node["iRequiredResearchLevel"]; if (innerNode != null) { ParseEncodedint(ref m_iRequiredResearchLevel, innerNode.InnerText); }

        // These are copied verbatim with no parsing, and fall back to empty strings rather than
        // null.
        innerNode = node["sUpgradeType"]; if (innerNode != null) { m_sUpgradeType = innerNode.InnerText; } else { m_sUpgradeType = string.Empty; }
        innerNode = node["sReferences"]; if (innerNode != null) { m_sReferences = innerNode.InnerText; } else { m_sReferences = string.Empty; }

        // Level comes from an attribute, not a child element; a missing or non-numeric attribute
        // leaves 0.
        XmlAttribute nodeAttribute = node.Attributes["level"];
        m_iLevel = 0;
        if( nodeAttribute != null ){
            string value = nodeAttribute.InnerText;
            int i;
            if( int.TryParse( value, out i ) ){
                m_iLevel = i;
            }
        }

        // int.TryParse writes 0 to its out argument on failure, so a present but non-numeric
        // iBossEventBonus element yields 0, while a missing element keeps the 10 set here.
        m_iBossEventBonus = 10;
        innerNode = node["iBossEventBonus"]; if (innerNode != null) { if( !int.TryParse( innerNode.InnerText, out m_iBossEventBonus ) ){ } }
    }

    /// <summary>
    /// this(true) sets the defaults first, though FromJson then reassigns every field with its own
    /// fallbacks.
    /// </summary>
    public UnitData( string sJson ) : this( true ) {
        FromJson(sJson);
    }

    public int GetLevel() {
        return m_iLevel;
    }

    /// <summary>
    /// Restores the numeric stats and the boss bonus to their defaults; m_sUpgradeType,
    /// m_sReferences and m_iLevel keep their current values.
    /// </summary>
    public void Reset() {
        m_fAttack = -1f;
        m_fArmor = -1f;
        m_fRange = -1f;
        m_fHealth = -1f;
        m_fAttackSpeed = -1f;
        m_fSpeed = -1f;
        m_iSize = -1;
        m_iModel = -1;
        m_iBuildTime = -1;
        m_iRequiredAnthillLevel = -1;
        m_iCapacity = -1;
        m_iProduction = -1;
        m_iVisionType = -1;
        m_iMissionType = -1;
        m_fCriticalChance = -1f;
        m_fPoisonDamage = -1f;
        m_fArmorPenetration = -1f;
        m_fSplash = -1f;
        m_fSlow = -1f;
        m_fSlowAttack = -1f;
        m_fStunDuration = -1f;
        m_fRadiusAttack = -1f;
        m_iChainHit = -1;
        m_fBurningDamage = -1f;
        m_fShieldHealth = -1f;
        m_fDamageReturn = -1f;
        m_iPriceThorium = -1;
        m_iPriceNano = -1;
        m_iPriceCash = -1;
        m_iDonationSlot = -1;
        m_fCooldown = -1f;
        m_fDuration = -1f;
        m_fAttributeBonus01 = -1f;
        m_fAttributeBonus02 = -1f;
        m_fAttributeBonus03 = -1f;
        m_fAttributeBonus04 = -1f;
        m_fAttributeBonus05 = -1f;
        m_iRequiredResearchLevel = -1;
        m_iBossEventBonus = 10;
    }

    /// <summary>
    /// Writes each numeric field under the same key that FromJson reads, plus "level"; sUpgradeType
    /// and sReferences are not written, so a ToJson then FromJson round trip gives null for both
    /// strings.
    /// </summary>
    public string ToJson() {
        Hashtable data = new Hashtable();
        data["fAttack"] = m_fAttack;
        data["fArmor"] = m_fArmor;
        data["fRange"] = m_fRange;
        data["fHealth"] = m_fHealth;
        data["fAttackSpeed"] = m_fAttackSpeed;
        data["fSpeed"] = m_fSpeed;
        data["iSize"] = m_iSize;
        data["iModel"] = m_iModel;
        data["iBuildTime"] = m_iBuildTime;
        data["iRequiredAnthillLevel"] = m_iRequiredAnthillLevel;
        data["iCapacity"] = m_iCapacity;
        data["iProduction"] = m_iProduction;
        data["iVisionType"] = m_iVisionType;
        data["iMissionType"] = m_iMissionType;
        data["fCriticalChance"] = m_fCriticalChance;
        data["fPoisonDamage"] = m_fPoisonDamage;
        data["fArmorPenetration"] = m_fArmorPenetration;
        data["fSplash"] = m_fSplash;
        data["fSlow"] = m_fSlow;
        data["fSlowAttack"] = m_fSlowAttack;
        data["fStunDuration"] = m_fStunDuration;
        data["fRadiusAttack"] = m_fRadiusAttack;
        data["iChainHit"] = m_iChainHit;
        data["fBurningDamage"] = m_fBurningDamage;
        data["fShieldHealth"] = m_fShieldHealth;
        data["fDamageReturn"] = m_fDamageReturn;
        data["iPriceThorium"] = m_iPriceThorium;
        data["iPriceNano"] = m_iPriceNano;
        data["iPriceCash"] = m_iPriceCash;
        data["iDonationSlot"] = m_iDonationSlot;
        data["fCooldown"] = m_fCooldown;
        data["fDuration"] = m_fDuration;
        data["fAttributeBonus01"] = m_fAttributeBonus01;
        data["fAttributeBonus02"] = m_fAttributeBonus02;
        data["fAttributeBonus03"] = m_fAttributeBonus03;
        data["fAttributeBonus04"] = m_fAttributeBonus04;
        data["fAttributeBonus05"] = m_fAttributeBonus05;
        data["iRequiredResearchLevel"] = m_iRequiredResearchLevel;
        data["iBossEventBonus"] = m_iBossEventBonus;
        data["level"] = GetLevel();
        return MiniJSON.JsonEncode(data);
    }
    /// <summary>
    /// Every field is reassigned; a key missing from the JSON gets the fallback passed here, which
    /// is -1 for numbers (also for level and boss bonus) and null for the two strings.
    /// </summary>
    public void FromJson( string sJson ) {
        JsonObjectHelper data = new JsonObjectHelper(sJson);

        m_fAttack = data.GetFloat("fAttack", -1f);
        m_fArmor = data.GetFloat("fArmor", -1f);
        m_fRange = data.GetFloat("fRange", -1f);
        m_fHealth = data.GetFloat("fHealth", -1f);
        m_fAttackSpeed = data.GetFloat("fAttackSpeed", -1f);
        m_fSpeed = data.GetFloat("fSpeed", -1f);
        m_iSize = data.GetInt("iSize", -1);
        m_iModel = data.GetInt("iModel", -1);
        m_iBuildTime = data.GetInt("iBuildTime", -1);
        m_iRequiredAnthillLevel = data.GetInt("iRequiredAnthillLevel", -1);
        m_iCapacity = data.GetInt("iCapacity", -1);
        m_iProduction = data.GetInt("iProduction", -1);
        m_iVisionType = data.GetInt("iVisionType", -1);
        m_iMissionType = data.GetInt("iMissionType", -1);
        m_fCriticalChance = data.GetFloat("fCriticalChance", -1f);
        m_fPoisonDamage = data.GetFloat("fPoisonDamage", -1f);
        m_fArmorPenetration = data.GetFloat("fArmorPenetration", -1f);
        m_fSplash = data.GetFloat("fSplash", -1f);
        m_fSlow = data.GetFloat("fSlow", -1f);
        m_fSlowAttack = data.GetFloat("fSlowAttack", -1f);
        m_fStunDuration = data.GetFloat("fStunDuration", -1f);
        m_fRadiusAttack = data.GetFloat("fRadiusAttack", -1f);
        m_iChainHit = data.GetInt("iChainHit", -1);
        m_fBurningDamage = data.GetFloat("fBurningDamage", -1f);
        m_fShieldHealth = data.GetFloat("fShieldHealth", -1f);
        m_fDamageReturn = data.GetFloat("fDamageReturn", -1f);
        m_iPriceThorium = data.GetInt("iPriceThorium", -1);
        m_iPriceNano = data.GetInt("iPriceNano", -1);
        m_iPriceCash = data.GetInt("iPriceCash", -1);
        m_iDonationSlot = data.GetInt("iDonationSlot", -1);
        m_fCooldown = data.GetFloat("fCooldown", -1f);
        m_fDuration = data.GetFloat("fDuration", -1f);
        m_fAttributeBonus01 = data.GetFloat("fAttributeBonus01", -1f);
        m_fAttributeBonus02 = data.GetFloat("fAttributeBonus02", -1f);
        m_fAttributeBonus03 = data.GetFloat("fAttributeBonus03", -1f);
        m_fAttributeBonus04 = data.GetFloat("fAttributeBonus04", -1f);
        m_fAttributeBonus05 = data.GetFloat("fAttributeBonus05", -1f);
        m_iRequiredResearchLevel = data.GetInt("iRequiredResearchLevel", -1);
        m_sUpgradeType = data.GetString("sUpgradeType", null);
        m_sReferences = data.GetString("sReferences", null);
        m_iLevel = data.GetInt("level", -1);
        m_iBossEventBonus = data.GetInt("iBossEventBonus", -1);
    }

    /// <summary>
    /// Absent (-1) maps to VISION_TYPE.Default; any other number is cast directly, with no check
    /// that it names a defined member.
    /// </summary>
    public VISION_TYPE GetVisionTypeEnum() {
        if (GetVisionType() == -1) {
            return VISION_TYPE.Default;
        } else {
            return (VISION_TYPE)GetVisionType();
        }
    }

    /// <summary>
    /// Absent maps to MISSION.TreasureHunt; any other value is cast without a range check.
    /// </summary>
    public MISSION GetMissionTypeEnum() {
        if (HasMissionType()) {
            return (MISSION)GetMissionType();
        } else {
            return MISSION.TreasureHunt;
        }
    }

    /// <summary>
    /// Returns null, not an empty array, when there are no references, so callers must check for
    /// null.
    /// </summary>
    public SkillType[] GetReferencesSkillType() {
        if (string.IsNullOrEmpty(m_sReferences)) {
            return null;
        } else {
            // Split does not trim, so "A, B" passes " B" with its leading space to ConvertEnum;
            // each entry that ConvertEnum cannot map gets SkillType.NOT_DEFINED, and the array
            // always has one slot per comma-separated piece, e.g. "A,,B" gives three.
            string[] references = m_sReferences.Split(',');
            SkillType[] ret = new SkillType[references.Length];
            for (int i = 0; i < references.Length; ++i) {
                ret[i] = UtilityScript.ConvertEnum<SkillType>(references[i], SkillType.NOT_DEFINED);
            }
            return ret;
        }
    }
    /// <summary>
    /// Build time is stored in seconds; an absent build time passes -1 on to the conversion.
    /// </summary>
    public long GetBuildTimeInTicks() {
        return DorvenexUtility.SecondsToTick(GetBuildTime());
    }
    /// <summary>
    /// Attack times attacks per second, e.g. attack 20 at speed 0.5 gives 10; the -1 sentinels are
    /// not checked, so two absent values give 1.
    /// </summary>
    public float GetDamagePerSecond() {
        return GetAttack() * GetAttackSpeed();
    }
    /// <summary>
    /// Attack divided by attack speed, e.g. 20 / 0.5 gives 40; a speed of 0 gives infinity, or NaN
    /// when attack is also 0, under float rules.
    /// </summary>
    public float GetDamagePerSecondInverse() {
        return GetAttack() / GetAttackSpeed();
    }
    /// <summary>
    /// For each float stat that pData sets, multiplies this stat by pData's factor raised to
    /// iTimes, e.g. attack 100 with factor 1.1 and iTimes 2 gives 100 × 1.21 = 121. iTimes 0 leaves
    /// values unchanged and a negative iTimes divides. Int fields, strings, level and boss bonus
    /// are not touched. A stat still at -1 here is scaled too (-1 × 1.21 = -1.21), after which its
    /// Has* check reports it as present. pData is passed by value, and only this instance changes.
    /// </summary>
    public void ApplyFactor(UnitData pData, int iTimes) {
        if (pData.m_fAttack != -1f) { m_fAttack *= Mathf.Pow(pData.m_fAttack, iTimes); }
        if (pData.m_fArmor != -1f) { m_fArmor *= Mathf.Pow(pData.m_fArmor, iTimes); }
        if (pData.m_fRange != -1f) { m_fRange *= Mathf.Pow(pData.m_fRange, iTimes); }
        if (pData.m_fHealth != -1f) { m_fHealth *= Mathf.Pow(pData.m_fHealth, iTimes); }
        if (pData.m_fAttackSpeed != -1f) { m_fAttackSpeed *= Mathf.Pow(pData.m_fAttackSpeed, iTimes); }
        if (pData.m_fSpeed != -1f) { m_fSpeed *= Mathf.Pow(pData.m_fSpeed, iTimes); }
        if (pData.m_fCriticalChance != -1f) { m_fCriticalChance *= Mathf.Pow(pData.m_fCriticalChance, iTimes); }
        if (pData.m_fPoisonDamage != -1f) { m_fPoisonDamage *= Mathf.Pow(pData.m_fPoisonDamage, iTimes); }
        if (pData.m_fArmorPenetration != -1f) { m_fArmorPenetration *= Mathf.Pow(pData.m_fArmorPenetration, iTimes); }
        if (pData.m_fSplash != -1f) { m_fSplash *= Mathf.Pow(pData.m_fSplash, iTimes); }
        if (pData.m_fSlow != -1f) { m_fSlow *= Mathf.Pow(pData.m_fSlow, iTimes); }
        if (pData.m_fSlowAttack != -1f) { m_fSlowAttack *= Mathf.Pow(pData.m_fSlowAttack, iTimes); }
        if (pData.m_fStunDuration != -1f) { m_fStunDuration *= Mathf.Pow(pData.m_fStunDuration, iTimes); }
        if (pData.m_fRadiusAttack != -1f) { m_fRadiusAttack *= Mathf.Pow(pData.m_fRadiusAttack, iTimes); }
        if (pData.m_fBurningDamage != -1f) { m_fBurningDamage *= Mathf.Pow(pData.m_fBurningDamage, iTimes); }
        if (pData.m_fShieldHealth != -1f) { m_fShieldHealth *= Mathf.Pow(pData.m_fShieldHealth, iTimes); }
        if (pData.m_fDamageReturn != -1f) { m_fDamageReturn *= Mathf.Pow(pData.m_fDamageReturn, iTimes); }
        if (pData.m_fCooldown != -1f) { m_fCooldown *= Mathf.Pow(pData.m_fCooldown, iTimes); }
        if (pData.m_fDuration != -1f) { m_fDuration *= Mathf.Pow(pData.m_fDuration, iTimes); }
        if (pData.m_fAttributeBonus01 != -1f) { m_fAttributeBonus01 *= Mathf.Pow(pData.m_fAttributeBonus01, iTimes); }
        if (pData.m_fAttributeBonus02 != -1f) { m_fAttributeBonus02 *= Mathf.Pow(pData.m_fAttributeBonus02, iTimes); }
        if (pData.m_fAttributeBonus03 != -1f) { m_fAttributeBonus03 *= Mathf.Pow(pData.m_fAttributeBonus03, iTimes); }
        if (pData.m_fAttributeBonus04 != -1f) { m_fAttributeBonus04 *= Mathf.Pow(pData.m_fAttributeBonus04, iTimes); }
        if (pData.m_fAttributeBonus05 != -1f) { m_fAttributeBonus05 *= Mathf.Pow(pData.m_fAttributeBonus05, iTimes); }
    }
};

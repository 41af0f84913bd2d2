/*
 * Decides whether an offer may be shown by testing the current player against requirement ranges
 * and lists read from the attributes of one XML node. The constructor splits each attribute on
 * commas, or keeps it as one string for the converted and segment values, and leaves the field
 * null or empty when the attribute is absent, which each check reads as no requirement.
 * CanShowOffer evaluates the checks, each of which reads live state from Player,
 * BuildingsInfoManager, EventsHelper, DorvenexUtility or PlayerSegmentSystem, and ANDs them into
 * one answer. The static IsInRange and ContainsInKey helpers hold the shared matching rules and
 * are also called by OfferTriggerDataClass.
 */
using UnityEngine;
using System.Xml;

public class OfferRequisitesDataClass
{ 

    private string[] MinThorium;
    private string[] MinOil;
    private string[] MinCrystal;
    private string[] MinWorkers;
    private string[] MinShield;

    private string[] MinQueenLevel;
    private string[] MinMaximusLevel;
    private string[] MinBubbleLevel;
    private string[] MinTeslaLevel;
    private string[] MinGilgaLevel;
    private string[] MinSticksLevel;

    /// <summary>
    /// Empty when the attribute is absent; "0" asks for non-converted players and any other
    /// non-empty value asks for converted ones.
    /// </summary>
    private string Converted;
    /// <summary>
    /// Upper limits on the player's storage maximum, index 0 for thorium and index 1 for nano, so
    /// both entries must be present once the attribute exists.
    /// </summary>
    private string[] MaxCapacity;

    private string[] FreeWorkers;
    private string[] ElapsedDay;
    private string[] Platform;
    private string[] Tag;
    private string[] Country;

    private string[] AvgSession;
    private string[] GVN;
    private string m_sSegment;

    /// <summary>
    /// Each range attribute is written as "min,max", e.g. thoriumRange="100,500" gives
    /// {"100","500"}; the hero attributes are keyed by the HeroType names and the level attribute
    /// feeds the queen level check.
    /// </summary>
    public OfferRequisitesDataClass ( XmlNode pNewNode )
    {
        MinThorium              = GetAttributeArray (pNewNode, "thoriumRange");
        MinOil                  = GetAttributeArray(pNewNode, "oilRange");
        MinCrystal              = GetAttributeArray(pNewNode, "crystalRange");
        MinWorkers              = GetAttributeArray(pNewNode, "worker");
        MinQueenLevel           = GetAttributeArray(pNewNode, "level");
        MaxCapacity             = GetAttributeArray(pNewNode, "maxcapacity");
        MinShield               = GetAttributeArray(pNewNode, "shield");
        Converted               = GetAttributeValue(pNewNode, "converted");
        FreeWorkers             = GetAttributeArray(pNewNode, "freeWorkers");
        ElapsedDay              = GetAttributeArray(pNewNode, "elapsedDay");
        Platform                = GetAttributeArray(pNewNode, "platform");
        Tag                     = GetAttributeArray(pNewNode, "tag");
        Country                 = GetAttributeArray(pNewNode, "country");
        AvgSession              = GetAttributeArray(pNewNode, "avgSession");
        GVN                     = GetAttributeArray(pNewNode, "gvn");
        m_sSegment              = GetAttributeValue(pNewNode, "segment");

        MinMaximusLevel = GetAttributeArray(pNewNode, "HERO_MAXIMUS");
        MinBubbleLevel = GetAttributeArray(pNewNode, "HERO_IRONLADY");
        MinTeslaLevel = GetAttributeArray(pNewNode, "HERO_TESLA");
        MinGilgaLevel = GetAttributeArray(pNewNode, "HERO_CHARGER");
        MinSticksLevel = GetAttributeArray(pNewNode, "HERO_STICKS");
    }

    /// <summary>
    /// Every check is evaluated before combining, so each one reads player state even when an
    /// earlier one has already failed.
    /// </summary>
    public bool CanShowOffer()
    {
        bool bHeroLevelOk   = CheckHeroLevel();

        bool bQueenLevelOk  = CheckQueenLevel ();
        bool bResOk         = CheckResources ();
        bool bWorkerOk      = CheckWorker ();
        bool bCapacityOk    = CheckMaxResCapacity ();
        bool bConvertedOk   = CheckConverted ();
        bool bFreeWorkerOk  = CheckFreeWorkers ();
        bool bElapsedDayOk  = CheckElapsedDay ();
        bool bShieldOk      = CheckShield ();
        bool bPlatformOk    = CheckPlatform ();
        bool bTagOk         = CheckTag ();
        bool bCountryOk     = CheckCountry ();
        bool bAvgSessionOk  = CheckAvgSession ();
        bool bGVNok         = CheckGNV ();
        bool bSegmentOk     = CheckSegment ();

        bool bRet = bHeroLevelOk && bQueenLevelOk && bResOk && bWorkerOk && bCapacityOk && bConvertedOk && bFreeWorkerOk && bElapsedDayOk && bPlatformOk && bTagOk && bCountryOk && bAvgSessionOk && bGVNok && bSegmentOk;

        return bRet;
    }

    private static string[] sDefault = new string[]{"-1", "-1", "-1"};

    /// <summary>
    /// Tests the fixed value 64 against the gvn range; no player state is read.
    /// </summary>
    public bool CheckGNV()
    {
        if (GVN == null) return true;
        return IsInRange (GVN, 64);
    }

    public bool CheckAvgSession()
    {
        if (AvgSession == null) return true;
        return IsInRange (AvgSession, Player.GetInstance().GetData().GetAvarageSession());
    }

    /// <summary>
    /// Needs no null guard because ContainsInKeyArray passes on a null or empty list; otherwise the
    /// player's country must equal one entry exactly, with case mattering.
    /// </summary>
    public bool CheckCountry()
    {
        string sPlayerCountry   = Player.GetInstance().GetData().GetCountry();
        return ContainsInKeyArray(Country, sPlayerCountry);
    }

    public bool CheckPlatform()
    {
        string sPlatform    = DorvenexUtility.GetPlatform();
        return ContainsInKeyArray (Platform, sPlatform);
    }

    /// <summary>
    /// Passes when any player tag is in the tag list. Without a tag attribute a player with at
    /// least one tag still passes, since each tag is matched against a null list, but a player with
    /// an empty tag array fails; with tags required, a player whose tags are null fails.
    /// </summary>
    public bool CheckTag()
    {
        string[] vPlayerTags    = Player.GetInstance().GetData().GetTags ();
        return ContainsInKeysArray (Tag, vPlayerTags);
    }

    public bool CheckElapsedDay()
    {
        if (ElapsedDay == null ) return true;
        return IsInRange (ElapsedDay, EventsHelper.GetElapsedDay());
    }

    /// <summary>
    /// E.g. converted="0" passes only when IsConverted is false, while converted="1" or any other
    /// text passes only when it is true.
    /// </summary>
    public bool CheckConverted()
    {
        if (Converted == null || Converted == string.Empty) return true;
        bool bDestinationConverted = Converted != "0";
        return bDestinationConverted == Player.GetInstance().GetData().IsConverted();
    }

    public bool CheckShield()
    {
        if (MinShield == null) return true;

        long lRemainigTimeTicks = Player.GetInstance().GetData().GetShieldRemainingTime();
        // The shield range is compared with the value TicksToSeconds returns for the remaining
        // ticks, not with the raw ticks.
        return IsInRange (MinShield, DorvenexUtility.TicksToSeconds(lRemainigTimeTicks));
    }

    public bool CheckFreeWorkers()
    {
        if (FreeWorkers == null ) return true;

        // The value is the player's worker amount minus busy workers.
        int iFreeWorkers    = Player.GetInstance().GetData().GetWorkerAmount() - BuildingsInfoManager.GetInstance().GetBusyWorkersAmount();

        // E.g. freeWorkers="1" with 5 workers and 3 busy gives 2, which meets the minimum and has
        // no upper bound, so it passes.
        return IsInRange (FreeWorkers, iFreeWorkers);
    }

    /// <summary>
    /// oilRange is compared with the nano balance and crystalRange with cash; each missing range is
    /// skipped on its own, and the first failing one returns false.
    /// </summary>
    public bool CheckResources()
    {
        int iPlayerNano         = Player.GetInstance().GetData().GetNano();
        int iPlayerThorium      = Player.GetInstance().GetData().GetThorium();
        int iPlayerCrystal      = Player.GetInstance().GetData().GetCash();

        if ( MinThorium != null && !IsInRange( MinThorium, iPlayerThorium ) ) return false;
        if ( MinOil != null && !IsInRange( MinOil, iPlayerNano )) return false;
        if ( MinCrystal != null && !IsInRange( MinCrystal, iPlayerCrystal )) return false;

        return true;
    }

    public bool CheckMaxResCapacity()
    {
        if ( MaxCapacity == null ) return true;

        int iMaxNano        = Player.GetInstance().GetData().GetMaximumNano();
        int iMaxThorium     = Player.GetInstance().GetData().GetMaximumThorium();

        // The minimum is fixed at -1 so only upper bounds apply; e.g. maxcapacity="5000,-1"
        // requires thorium storage of at most 5000 and leaves nano unbounded.
        return IsInRange(-1,MaxCapacity[0].ToInt(),iMaxThorium) && IsInRange(-1,MaxCapacity[1].ToInt(), iMaxNano);
    }

    public bool CheckWorker()
    {
        if (MinWorkers == null ) return true;

        int iRemainingWorkers   = Player.GetInstance().GetData().GetWorkerAmount();

        return IsInRange (MinWorkers, iRemainingWorkers);
    }

    public bool CheckQueenLevel()
    {
        if (MinQueenLevel == null) return true;

        int iQueenLevel     = Player.GetInstance().GetData().GetLevel();
        return IsInRange (MinQueenLevel, iQueenLevel);
    }

    /// <summary>
    /// Only heroes the player has info for are checked, so a hero the player lacks never blocks the
    /// offer even when its level attribute is set.
    /// </summary>
    public bool CheckHeroLevel()
    {
        int iHeroLevel;

        if (Player.GetInstance().GetHeroData().HasHeroInfo(HeroType.HERO_MAXIMUS))
        {
            iHeroLevel = Player.GetInstance().GetHeroData().GetHeroInfo(HeroType.HERO_MAXIMUS).GetLevel();
            if (MinMaximusLevel != null && !IsInRange(MinMaximusLevel, iHeroLevel)) return false;
        }

        if (Player.GetInstance().GetHeroData().HasHeroInfo(HeroType.HERO_IRONLADY))
        {
            iHeroLevel = Player.GetInstance().GetHeroData().GetHeroInfo(HeroType.HERO_IRONLADY).GetLevel();
            if (MinBubbleLevel != null && !IsInRange(MinBubbleLevel, iHeroLevel)) return false;
        }

        if (Player.GetInstance().GetHeroData().HasHeroInfo(HeroType.HERO_TESLA))
        {
            iHeroLevel = Player.GetInstance().GetHeroData().GetHeroInfo(HeroType.HERO_TESLA).GetLevel();
            if (MinTeslaLevel != null && !IsInRange(MinTeslaLevel, iHeroLevel)) return false;
        }

        if (Player.GetInstance().GetHeroData().HasHeroInfo(HeroType.HERO_CHARGER))
        {
            iHeroLevel = Player.GetInstance().GetHeroData().GetHeroInfo(HeroType.HERO_CHARGER).GetLevel();
            if (MinGilgaLevel != null && !IsInRange(MinGilgaLevel, iHeroLevel)) return false;
        }

        if (Player.GetInstance().GetHeroData().HasHeroInfo(HeroType.HERO_STICKS))
        {
            iHeroLevel = Player.GetInstance().GetHeroData().GetHeroInfo(HeroType.HERO_STICKS).GetLevel();
            if (MinSticksLevel != null && !IsInRange(MinSticksLevel, iHeroLevel)) return false;
        }
        return true;
    }

    public bool CheckSegment()
    {
        // No segment attribute means no requirement; otherwise the player must carry that segment
        // tag.
        if (string.IsNullOrEmpty(m_sSegment)) return true;
        return PlayerSegmentSystem.HasTag(m_sSegment);
    }

    private string[] StringToIndArray (string sValue)
    {
        return sValue.Split (',');
    }

    /// <summary>
    /// Returns an empty string, not null, for a missing attribute, which is why CheckConverted and
    /// CheckSegment test for empty.
    /// </summary>
    private string GetAttributeValue (XmlNode pNode, string sName)
    {
        if (pNode.Attributes[sName] != null )
        {
            return pNode.Attributes[sName].Value;
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns null rather than an empty array when the attribute is missing, and null is what
    /// every range check treats as no requirement.
    /// </summary>
    private string[] GetAttributeArray (XmlNode pNode, string sName)
    {
        if ( pNode.Attributes[sName] != null )
        {
            return pNode.Attributes[sName].Value.Split(',');
        }
        return null;
    }

	/// <summary>
	/// A negative or missing bound disables that side. E.g. {10,50} passes 30 and fails 60; {-1,20}
	/// only caps at 20; {5} only requires at least 5. A zero bound is enforced, since only values
	/// below zero are skipped.
	/// </summary>
	public static bool IsInRange ( int[] iRange , int iValue)
	{
        int iMinVal             = iRange.Length < 1 ? -1 : iRange[0];
        int iMaxVal             = iRange.Length < 2 ? -1 : iRange[1];

        return ( ( ( iMinVal < 0 ) ? true : (iValue >= iMinVal)) && ( ( iMaxVal < 0 ) ? true : (iValue <= iMaxVal)) );
	}

    /// <summary>
    /// Missing entries become -1 and present ones are parsed with ToInt before the int[] overload
    /// applies the range rule.
    /// </summary>
    public static bool IsInRange( string[] sRange, int iValue)
    {
        int[] iRange = new int[2];

        iRange[0]           = sRange.Length < 1 ? -1 : sRange[0].ToInt();
        iRange[1]           = sRange.Length < 2 ? -1 : sRange[1].ToInt();

        return IsInRange (iRange, iValue);
    }

    /// <summary>
    /// Applies the same rule as the int version: a negative or missing bound leaves that side open.
    /// </summary>
    public static bool IsInRange(string[] sRange, float fValue)
    {
        float[] fRange = new float[2];
        fRange[0]           = sRange.Length < 1 ? -1 : sRange[0].ToFloat();
        fRange[1]           = sRange.Length < 2 ? -1 : sRange[1].ToFloat();

        float fMinVal = fRange.Length < 1 ? -1 : fRange[0];
        float fMaxVal = fRange.Length < 2 ? -1 : fRange[1];

        return (((fMinVal < 0) ? true : (fValue >= fMinVal)) && ((fMaxVal < 0) ? true : (fValue <= fMaxVal)));
    }

	/// <summary>
	/// Wraps two plain bounds in an array so the same negative-disables rule applies.
	/// </summary>
	public static bool IsInRange ( int iMinRange , int iMaxRange, int iValue)
	{
        int[] iRange = new int[2];

        iRange[0]           = iMinRange;
        iRange[1]           = iMaxRange;
        return IsInRange (iRange , iValue);
	}

    /// <summary>
    /// A null or empty list means no restriction; otherwise sKey must equal an entry by plain
    /// string equality.
    /// </summary>
    public static bool ContainsInKeyArray( string[] vArray , string sKey )
    {
        if (vArray == null || vArray.Length <= 0) return true;

        for (int iItem2 = 0; iItem2 < vArray.Length; iItem2++ )
        {
            if ( sKey == vArray[iItem2])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Passes when any key is found in vArray; an empty key array returns false even when vArray is
    /// null.
    /// </summary>
    public static bool ContainsInKeysArray(string[] vArray, string[] sKey)
    {
        if ( sKey == null && vArray == null ) return true;

        if ( sKey == null && vArray != null ) return false;

        for (int iItem = 0; iItem < sKey.Length; iItem++)
        {
            if (ContainsInKeyArray (vArray, sKey[iItem] ))
            {
                return true;
            }
        }

        return false;
    }
}

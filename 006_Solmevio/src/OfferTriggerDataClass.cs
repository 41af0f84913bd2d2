/*
 * Holds one offer trigger: its type, the raw option string, that string split on commas, and an
 * odds string. OfferTriggerEvents calls the Check methods with event data, and each combines a
 * random roll from Odd with an option test: a substring search in the raw option string, a min,max
 * range through OfferRequisitesDataClass.IsInRange, or per-resource thresholds chosen by position.
 */
using UnityEngine;
using LitJson;

public class OfferTriggerDataClass
{
    public OfferTriggerDefs m_eType;
    public string m_sCompleteOptions;
    public string[] m_vOptions;
    public string m_sOdds;

    /// <summary>
    /// sOptions must not be null because it is split at once; an empty string gives one empty
    /// option.
    /// </summary>
    public OfferTriggerDataClass ( OfferTriggerDefs eType, string sOptions, string sOdds )
    {
        m_eType = eType;
        m_sCompleteOptions = sOptions;
        m_vOptions = sOptions.Split(',');
        m_sOdds = sOdds;
    }

    public string Dump()
    {
        return "type[" + m_eType.ToString() + "] options[" + m_vOptions.toString(string.Empty) + "] odds[" + m_sOdds + "]";
    }
    public bool CheckLogin()
    {
        return Odd ();
    }
    public bool CheckHeroLevelUp()
    {
        return Odd ();
    }
    public bool CheckIAPCancel()
    {
        return Odd ();
    }

    /// <summary>
    /// Odd is rolled before the range test, and the options read as a min,max crystal amount, e.g.
    /// "50,200" passes 120.
    /// </summary>
    public bool CheckCancelPurchase( int iCrystalAmount)
    {
        if ( m_vOptions == null ) return false;
        return Odd () && OfferRequisitesDataClass.IsInRange (m_vOptions, iCrystalAmount );
    }

    public bool CheckColonyAttacked()
    {
        return Odd ();
    }
    public bool CheckCancelSpeedup( int iCrystalAmount)
    {
        if ( m_vOptions == null ) return false;
        return Odd () && OfferRequisitesDataClass.IsInRange (m_vOptions, iCrystalAmount );

    }
    /// <summary>
    /// Unity appends "(Clone)" to instantiated object names, so it is stripped before matching, and
    /// the roll happens only after a name match.
    /// </summary>
    public bool CheckByPopupName( string sPopupName )
    {
        if (  m_vOptions == null ) return false;

        if (ContainsInOptions (sPopupName.Replace ("(Clone)", string.Empty)))
        {
            return Odd ();
        }

        return false;
    }
    /// <summary>
    /// Positions 0, 1 and 2 are thorium, nano and cash thresholds, and the trigger fires when the
    /// changed resource is below its threshold, e.g. "1000,-1,50" with thorium 800 passes on a
    /// thorium change. A negative threshold disables that resource and a missing position gives 0,
    /// which only a negative balance could undercut.
    /// </summary>
    public bool CheckBalanceChange(int iOil , int iThorium , int iCrystal, RESOURCE_TYPE eType)
    {
        if ( m_vOptions == null ) return false;

        if ( Odd ())
        {
            if (eType == RESOURCE_TYPE.Thorium)
            {
                int iMinThorium     = GetMinThorium();
                if ( iMinThorium < 0 ) return false;
                return iThorium < iMinThorium;
            }
            else if ( eType == RESOURCE_TYPE.Nano)
            {
                int iMinOil         = GetMinOil();
                if ( iMinOil < 0 ) return false;
                return iOil < iMinOil;
            }

            else if ( eType == RESOURCE_TYPE.Cash)
            {
                int iMinCrystal     = GetMinCrystal();
                if ( iMinCrystal < 0 ) return false;
                return iCrystal < iMinCrystal;
            }
        }
        return false;
    }

    private int GetMinThorium()
    {
        if (m_vOptions != null && m_vOptions.Length > 0)
        {
            return m_vOptions[0].ToInt();
        }
        return 0;
    }
    private int GetMinOil()
    {
        if (m_vOptions != null && m_vOptions.Length > 1)
        {
            return m_vOptions[1].ToInt();
        }
        return 0;
    }
    private int GetMinCrystal()
    {
        if (m_vOptions != null && m_vOptions.Length > 2)
        {
            return m_vOptions[2].ToInt();
        }
        return 0;
    }

    public bool CheckBattleFinish( string sParam)
    {
        if ( m_vOptions == null || m_vOptions.Length <= 0 ) return false;

        return ContainsInOptions (sParam) && Odd ();
    }

    public bool CheckWarFinish( string sResults)
    {
        if ( m_vOptions == null || m_vOptions.Length <= 0 ) return false;

            return Odd () && ContainsInOptions (sResults);
    }
    /// <summary>
    /// If the odds parse as 0.25, the limit is 25 and Random.Range(0, 100) yields 0 to 99, so rolls
    /// 0 to 24 pass, about one in four; "1" always passes and "0" never does.
    /// </summary>
    public bool Odd()
    {
		if (Random.Range(0, 100) < m_sOdds.ToFloat(1.0f) * 100.0f)
		{
			return true;
		}
		return false;
    }
    /// <summary>
    /// Searches the unsplit string, so a value matches when it is part of any option or spans a
    /// comma.
    /// </summary>
    private bool ContainsInOptions( string sValue)
    {
        return m_sCompleteOptions.Contains (sValue);
    }
}

/*
 * Lazily created singleton that holds the data of one attack flow: how the search was entered,
 * attacker and defender identity and resources, search and payment counters, fight results, and
 * hero infos. Fields are written through properties, except the counters, which have getters only
 * and change through the Add* and Reset* methods. Each counter has a lifetime total and a
 * per-battle value, and the per-battle values have their own reset methods. ResetAllInfos sets IDs
 * and levels to -1, amounts and counters to 0, and the flag and hero infos to false and null.
 */
using UnityEngine;

public class BattleInfosController
{
    /// <summary>
    /// Defaults to UNDEFINED. ResetAllInfos does not touch this field, so the last value set
    /// survives a reset.
    /// </summary>
    public enum BATTLE_SEARCH_TYPE
        /// <summary>
        /// Stores from where the player is coming from.
        /// </summary>
    {
        UNDEFINED,
        FIND_MATCH,
        ENEMY_LIST,
        WAR_ENEMIES
    }

    static BattleInfosController m_pInstance;

    protected BATTLE_SEARCH_TYPE    m_eBattleSearchType;

    // store owner infos.
    protected int m_iAttackerID;
    protected int m_iAttackerQueenLevel;

    // store defender infos.
    protected int m_iDefenderID;
    protected int m_iDefenderQueenLevel;
    protected int m_iDefenderOil;
    protected int m_iDefenderThorium;
    protected bool m_bDefenderQueenKilled;

    // store search info
    protected int m_iTotalBattlePlayerFought;
    protected int m_iTotalSearchPlayerDone;
    protected int m_iTotalSearchForThisBattle;

    // store paid info.
    protected int m_iTotalPaidOnSearch;
    protected int m_iTotalPaidOnSearchToThisBattle;

    // store fight results;
    protected float m_fPercentageDamageOnDefenderBase;
    protected int m_iPillagedOil;
    protected int m_iPillagedThorium;

    // extra informations to be sent to receipt to use with achievements and other outside functions
    protected HeroInfo  m_pAttackerHeroInfo;
    protected HeroInfo  m_pDefenderHeroInfo;

    #region getters and setters.
    public static BattleInfosController Instance
    {
        get
        {
            if (m_pInstance == null)
            {
                m_pInstance = new BattleInfosController();
                // Needed because fresh fields would leave the IDs and queen levels at 0 instead of
                // the -1 that ResetAllInfos assigns.
                m_pInstance.ResetAllInfos();
            }

            return m_pInstance;
        }
    }

    public BATTLE_SEARCH_TYPE BattleSearchType
    {
        get
        {
            return m_eBattleSearchType;
        }

        set
        {
            m_eBattleSearchType = value;
        }
    }

    #region attacker getters and setters
    public int AttackerID
    {
        get
        {
            return m_iAttackerID;
        }

        set
        {
            m_iAttackerID = value;
        }
    }

    public int AttackerQueenLevel
    {
        get
        {
            return m_iAttackerQueenLevel;
        }

        set
        {
            m_iAttackerQueenLevel = value;
        }
    }
    #endregion

    #region defender getter and setters.
    public int DefenderID
    {
        get
        {
            return m_iDefenderID;
        }

        set
        {
            m_iDefenderID = value;
        }
    }

    public int DefenderQueenLevel
    {
        get
        {
            return m_iDefenderQueenLevel;
        }

        set
        {
            m_iDefenderQueenLevel = value;
        }
    }

    public int DefenderOil
    {
        get
        {
            return m_iDefenderOil;
        }

        set
        {
            m_iDefenderOil = value;
        }
    }

    public int DefenderThorium
    {
        get
        {
            return m_iDefenderThorium;
        }

        set
        {
            m_iDefenderThorium = value;
        }
    }

    #endregion

    #region search getters and setters
    /// <summary>
    /// Read-only: changed only by AddBattleFought and ResetAllInfos.
    /// </summary>
    public int TotalBattlePlayerFought
    {
        get
        {
            return m_iTotalBattlePlayerFought;
        }
    }

    /// <summary>
    /// Lifetime count of searches, raised by AddSearchBattle and cleared only by ResetAllInfos.
    /// </summary>
    public int TotalSearchPlayerDone
    {
        get
        {
            return m_iTotalSearchPlayerDone;
        }
    }

    /// <summary>
    /// Per-battle count, raised together with the lifetime count and cleared by
    /// ResetTotalSearchToCurrentBattle.
    /// </summary>
    public int TotalSearchForThisBattle
    {
        get
        {
            return m_iTotalSearchForThisBattle;
        }
    }
    #endregion

    #region paid getters
    /// <summary>
    /// Lifetime sum of search costs. Unlike the per-battle sum, only ResetAllInfos clears it.
    /// </summary>
    public int TotalPaidOnSearch
    {
        get
        {
            return m_iTotalPaidOnSearch;
        }
    }

    public int TotalPaidOnSearchToThisBattle
    {
        get
        {
            return m_iTotalPaidOnSearchToThisBattle;
        }
    }
    #endregion

    #region fight infos
    /// <summary>
    /// No range is enforced on the stored percentage.
    /// </summary>
    public float PercentageDamageOnDefenderBase
    {
        get
        {
            return m_fPercentageDamageOnDefenderBase;
        }

        set
        {
            m_fPercentageDamageOnDefenderBase = value;
        }
    }

    public int PillagedOil
    {
        get
        {
            return m_iPillagedOil;
        }

        set
        {
            m_iPillagedOil = value;
        }
    }

    public int PillagedThorium
    {
        get
        {
            return m_iPillagedThorium;
        }

        set
        {
            m_iPillagedThorium = value;
        }
    }

    public bool DefenderQueenKilled
    {
        get
        {
            return m_bDefenderQueenKilled;
        }

        set
        {
            m_bDefenderQueenKilled = value;
        }
    }

    public HeroInfo AttackerHeroInfo
    {
        get
        {
            return m_pAttackerHeroInfo;
        }

        set
        {
            m_pAttackerHeroInfo = value;
        }
    }

    public HeroInfo DefenderHeroInfo
    {
        get
        {
            return m_pDefenderHeroInfo;
        }

        set
        {
            m_pDefenderHeroInfo = value;
        }
    }
    #endregion
    #endregion


    /// <summary>
    /// Obviously adds one to search battles. ;)
    /// </summary>
    public void AddSearchBattle()
    {
        // Bumps both counters. For example, three searches, then ResetTotalSearchToCurrentBattle,
        // then two more give a lifetime total of 5 and a per-battle count of 2.
        m_iTotalSearchPlayerDone++;
        m_iTotalSearchForThisBattle++;
    }

    /// <summary>
    /// Well, once you pay to search for an enemy, that money is gone.
    /// </summary>
    /// <param name="iSearchCost"></param>
    public void AddSearchSpent(int iSearchCost)
    {
        // Costs are added without validation, and the int sums wrap on overflow in the default
        // unchecked context.
        m_iTotalPaidOnSearch += iSearchCost;
        m_iTotalPaidOnSearchToThisBattle += iSearchCost;
    }

    /// <summary>
    /// Clears only the per-battle sum; the lifetime total is kept.
    /// </summary>
    public void ResetTotalSpentToCurrentBattle()
    {
        m_iTotalPaidOnSearchToThisBattle = 0;
    }

    public void AddBattleFought()
    {
        m_iTotalBattlePlayerFought++;
    }

    public void ResetTotalSearchToCurrentBattle()
    {
        m_iTotalSearchForThisBattle = 0;
    }

    public void ResetAllInfos()
    {
        // reset the defender before so we can securely reset the attacker.
        m_iDefenderID = -1;

        // reset attacker before, so we can securely use the AttackerID.
        m_iAttackerID = -1;

        m_iAttackerQueenLevel = -1;
        m_iDefenderQueenLevel = -1;

        m_iDefenderOil = 0;
        m_iDefenderThorium = 0;
        m_bDefenderQueenKilled = false;
        
        // The lifetime counters are zeroed here as well, which the per-battle reset methods do not
        // do.
        m_iTotalBattlePlayerFought = 0;

        m_iTotalSearchPlayerDone = 0;
        m_iTotalSearchForThisBattle = 0;

        m_iTotalPaidOnSearch = 0;
        m_iTotalPaidOnSearchToThisBattle = 0;

        m_fPercentageDamageOnDefenderBase = 0;
        m_iPillagedOil = 0;
        m_iPillagedThorium = 0;
        // The hero info references are dropped, so their getters return null until they are set
        // again.
        m_pAttackerHeroInfo         = null;
        m_pDefenderHeroInfo         = null;
    }
}

/*
 * Holds a building's type and level and lazily reads its stats from GameDataReader into nullable
 * fields, where null means not yet read. InitCache fills the current-level values (prices, tile
 * size, build time). InitNextLevelCache fills the next-level values (required main hall level,
 * upgrade time and prices). SetLevel and CopyFrom clear both sets when the type or level changes.
 * The time getters turn cached seconds into ticks after applying the owner player's build
 * reduction.
 */
using System;

[Serializable]
public class BuildingSettings
{
    public BUILDING_TYPE m_eBuildingType;
    public int m_iTowerLevel;

    /// <summary>
    /// Current-level values filled by InitCache; null means not read yet.
    /// </summary>
    protected int? m_iPriceThorium;
    protected int? m_iPriceNano;
    protected int? m_iSize;
    protected float? m_fUpgradeTime;
    
    /// <summary>
    /// Next-level values filled by InitNextLevelCache; a main hall level of -1 marks that there is
    /// no next level.
    /// </summary>
    protected int? m_iRequiredMainHallLevel;
    protected float? m_fRequiredUpgradeTime;
    protected int? m_iRequiredPriceThorium;
    protected int? m_iRequiredPriceNano;

    public BuildingSettings(BUILDING_TYPE eBuildingType, int iTowerLevel = 0)
    {
        this.m_eBuildingType = eBuildingType;
        this.m_iTowerLevel = iTowerLevel;
    }

    public BuildingSettings() : this(BUILDING_TYPE.Undefined)
    {
    }

	/// <summary>
	/// Fills every cached field so no game data lookup happens. The level is set without clearing
	/// the cache, all prices and times are zero, and the required main hall level is 1.
	/// </summary>
	public void SetFakeProps(int iSize, int iLevel)
	{
		m_iTowerLevel = iLevel;
		m_iSize = iSize;
		m_fRequiredUpgradeTime = 0;
		m_iRequiredMainHallLevel = 1;
		m_iRequiredPriceThorium = 0;
		m_iRequiredPriceNano = 0;
		m_fUpgradeTime = 0;
		m_iPriceThorium = 0;
		m_iPriceNano = 0;
	}

	/// <summary>
	/// Overrides only the cached size; a SetLevel to a different level or a changing CopyFrom drops
	/// it again.
	/// </summary>
	public void SetSize(int iSize)
	{
		m_iSize = iSize;
	}

    public void SetLevel(int iLevel)
    {
        // Only a real change clears the cache, so setting the same level keeps the cached values.
        if (m_iTowerLevel != iLevel)
        {
            m_iTowerLevel = iLevel;
            ClearCache();
        }
    }

    /// <summary>
    /// Drops the cached values, so they are read again for the current type and level.
    /// </summary>
    private void ClearCache()
    {
        m_iPriceThorium = null;
        m_iPriceNano = null;
        m_iSize = null;
        m_fUpgradeTime = null;
        
        m_iRequiredMainHallLevel = null;
        m_fRequiredUpgradeTime = null;
        m_iRequiredPriceThorium = null;
        m_iRequiredPriceNano = null;
    }

    public int GetPriceThorium()
    {
        if (m_iPriceThorium == null)
        {
            // The fallback is stored before the lookup so that, when the game data has no entry,
            // int.MaxValue stays and the lookup is not repeated. When data exists, InitCache
            // overwrites it and also fills the other three current-level fields.
            m_iPriceThorium = int.MaxValue;
            InitCache();
        }
        return m_iPriceThorium.Value;
    }

    public int GetPriceNano()
    {
        if (m_iPriceNano == null)
        {
            m_iPriceNano = int.MaxValue;
            InitCache();
        }
        return m_iPriceNano.Value;
    }

    public int GetTileSize()
    {
        if (m_iSize == null)
        {
            // Falls back to a size of 1 when the game data has no entry.
            m_iSize = 1;
            InitCache();
        }
        return m_iSize.Value;
    }

    public long GetUpgradeTime()
    {
        if (m_fUpgradeTime == null)
        {
            m_fUpgradeTime = 1;
            InitCache();
        }
        // Example: 60 seconds with a build reduction of 0.25 gives 45 seconds before tick
        // conversion; with no owner player the reduction is 0.
        float fSpeedByHive = 0;
        if (SceneBuildingInfo.GetOwnerPlayer() != null)
        {
            fSpeedByHive = SceneBuildingInfo.GetOwnerPlayer().GetBuildReduction();
        }
        long lTickDif = DorvenexUtility.SecondsToTick(m_fUpgradeTime.Value * (1f - fSpeedByHive));
        return lTickDif;
    }

    public long GetRequiredUpgradeTime()
    {
        if (m_fRequiredUpgradeTime == null)
        {
            // Defaults to 0. At the max level InitNextLevelCache does not set this field, so the
            // result is 0 ticks.
            m_fRequiredUpgradeTime = 0;
            InitNextLevelCache();
        }

        float fSpeedByHive = 0;
        if (SceneBuildingInfo.GetOwnerPlayer() != null)
        {
            fSpeedByHive = SceneBuildingInfo.GetOwnerPlayer().GetBuildReduction();
        }
        long lTickDif = DorvenexUtility.SecondsToTick(m_fRequiredUpgradeTime.Value * (1f - fSpeedByHive));
        return lTickDif;
    }

    public int GetPriceNanoUpgrade()
    {
        if (m_iRequiredPriceNano == null)
        {
            // With no next level or no data the field stays null, so GetValueOrDefault gives 0 and
            // the lookup runs again on every call.
            InitNextLevelCache();
        }
        return m_iRequiredPriceNano.GetValueOrDefault();
    }

    public int GetPriceThoriumUpgrade()
    {
        if (m_iRequiredPriceThorium == null)
        {
            InitNextLevelCache();
        }
        return m_iRequiredPriceThorium.GetValueOrDefault();
    }

    protected void InitCache()
    {
        // With no entry for this type and level, the calling getter's fallback stays in place and
        // the other fields stay null.
        UnitData? oBuildingData = GameDataReader.GetBuildingData(m_eBuildingType, m_iTowerLevel);
        if (oBuildingData.HasValue)
        {
            m_iPriceThorium = oBuildingData.Value.GetPriceThorium();
            m_iPriceNano = oBuildingData.Value.GetPriceNano();
            m_iSize = oBuildingData.Value.GetSize();
            m_fUpgradeTime = (float)oBuildingData.Value.GetBuildTime();
        }
    }

    public bool HasNextLevel()
    {
        if (m_iRequiredMainHallLevel == null)
        {
            InitNextLevelCache();
        }
        // InitNextLevelCache assigns this field in every branch, so Value is present here.
        return m_iRequiredMainHallLevel.Value >= 0;
    }

    public int GetRequiredMainHallLevel()
    {
        if (m_iRequiredMainHallLevel == null)
        {
            InitNextLevelCache();
        }
        return m_iRequiredMainHallLevel.Value;
    }

    protected void InitNextLevelCache()
    {
        // At the max level only the -1 marker is set; the other next-level fields stay null.
        if (GameDataReader.GetBuildingMaxLevel(m_eBuildingType) == m_iTowerLevel)
        {
            m_iRequiredMainHallLevel = -1;
        }
        else
        {
			UnitData? oBuildingData;
			// Trash reads its current level instead of level + 1.
			if (m_eBuildingType == BUILDING_TYPE.Trash)
			{
				oBuildingData = GameDataReader.GetBuildingData(m_eBuildingType, m_iTowerLevel);
			}
			else
			{
				oBuildingData = GameDataReader.GetBuildingData(m_eBuildingType, m_iTowerLevel + 1);
			}
            if (oBuildingData.HasValue)
            {
                m_iRequiredMainHallLevel = oBuildingData.Value.GetRequiredAnthillLevel();
                m_fRequiredUpgradeTime = (float)oBuildingData.Value.GetBuildTime();
                m_iRequiredPriceThorium = oBuildingData.Value.GetPriceThorium();
                m_iRequiredPriceNano = oBuildingData.Value.GetPriceNano();
            }
            else
            {
                m_iRequiredMainHallLevel = -1;
            }
        }
    }

    public string GetPoolName()
    {
        string strBuildingNameTag = m_eBuildingType.ToString();
        string strPoolName;
        
        // Every type name containing Trap shares one pool; other types get a per-type name, so
        // Trash gives BuildingTrashPool.
        if (strBuildingNameTag.Contains("Trap")) // is a trap
        {
            strPoolName = "BaseTrapPool";
        }
        else
        {
            strPoolName = "Building" + strBuildingNameTag + "Pool";
        }

        return strPoolName;
    }
    
    /// <summary>
    /// Only the type and level are copied. Cached values already on this object are kept only when
    /// the type and level stay the same.
    /// </summary>
    public void CopyFrom(BuildingSettings another)
    {
        bool bChanged = m_eBuildingType != another.m_eBuildingType || m_iTowerLevel != another.m_iTowerLevel;
        m_eBuildingType = another.m_eBuildingType;
        m_iTowerLevel = another.m_iTowerLevel;
        if (bChanged)
        {
            ClearCache();
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Data info that we get from the server.
/// </summary>
public class ShieldCooldownData : JsonObjectData
{
    protected int m_iId; // Should be the shopping item's id.
    protected DateTime m_stPurchasedDate;
    protected ShoppingInfo m_pShoppingInfo;
    protected long? m_iCooldownDuration;

    /** Constructor. */
    public ShieldCooldownData()
    {
    }

    /** Parses from Json helper. */
    public override void FromJsonObject(JsonObjectHelper pData)
    {
        m_iId = pData.GetInt("id");
        // Reading a new purchase date also resets the cached shopping info and duration, so both
        // are looked up again on the next request.
        m_stPurchasedDate = pData.GetDateUnix("purchase_date", null);
        m_pShoppingInfo = null;
        m_iCooldownDuration = null;
    }

    /** Gets shopping info related to this data. */
    protected ShoppingInfo GetShoppingInfo()
    {
        if(m_pShoppingInfo == null)
        {
            ShoppingInfo[] vInfo = GameDataReader.GetAllShoppingItemInfo(false, SHOPPING_MISC.Shield);
            // The data starts with "id;", so "12;" does not match inside "112;".
            string sDataMatch = m_iId.ToString() + ";";
            m_pShoppingInfo = Array.Find(vInfo, delegate(ShoppingInfo obj) {
                return obj.GetData().StartsWith(sDataMatch, StringComparison.Ordinal);
            });
        }
        return m_pShoppingInfo;
    }

    /** Checks in cool down. */
    public bool IsInCooldown()
    {
        long iRemainTick = this.GetRemainingTick();

        return iRemainTick > 0;
    }
    
    /** Gets remained IN TICK. */
    public long GetRemainingTick()
    {
        long iCurrentSeconds = DorvenexUtility.GetServerTime();
        // The end of the cooldown is the purchase ticks plus the duration. The result is clamped
        // at zero, so an expired shield reports 0, never a negative value.
        long iCooldownTick = m_stPurchasedDate.Ticks + GetCooldownDuration(); // what time it will be cool down at.
        long iRemainTick = Math.Max(0, iCooldownTick-iCurrentSeconds); // remained time left.

        return iRemainTick;
    }

    /** Gets cool down duration. */
    public long GetCooldownDuration()
    {
        if(!m_iCooldownDuration.HasValue)
        {
            // Without server defs the duration is cached as 0 for good, so the shield never shows
            // a cooldown until the data is parsed again.
            if(WebServiceHandler.ServerDefs != null)
            {
                float fCooldownMultiplier = WebServiceHandler.ServerDefs.GetShieldCooldownMultiplier(); // server def fetched data multiplier.
                fCooldownMultiplier = Mathf.Max(fCooldownMultiplier, 0.0f); // cannot be negative value.

                int iDuration = DorvenexUtility.GetShieldDuration(this.GetShoppingInfo().GetData()); // base value for base cooldown of this shield.
                // For example, a base of 3600 seconds with a multiplier of 0.5 gives 1800 seconds,
                // converted to ticks.
                long iUnit = DorvenexUtility.SecondsToTick(iDuration*fCooldownMultiplier); // cooldown in ticks
                m_iCooldownDuration = iUnit;
            }
            else
            {
                m_iCooldownDuration = 0;
            }
        }
        
        return (long)m_iCooldownDuration;
    }

    /** When buy */
    public void SetPurchasedDate(DateTime stDate)
    {
        m_stPurchasedDate = stDate;
    }
}

/*
 * Holds one shop catalog entry built from string fields: its type, a data value, price and
 * discount factor, skin and resource type, purchase state and an id read by GetLokakiId. The
 * constructors parse the strings once into typed fields, and the getters then read those fields.
 * GetPrice combines price and factor on each call.
 */
using System.Diagnostics;
using UnityEngine;

[DebuggerDisplay("Skin = {m_eSkinType}")]
public class CollectableItemData
{
	public string m_sType;
	public float m_fPrice;
	public float m_fPriceFactor;
	public string m_sDataName;
    public string m_sDataInt;
    public string m_sLokakiId;
    public AvailableSkin m_eSkinType;
    public RESOURCE_TYPE m_eResourceType;
	public bool m_bPurchased;

    public CollectableItemData(string sType, string sPrice, string sPriceFactor, string sData, string sSkinTypeId, string sResourceType, string sLokakiId)
    {
        // m_sType must be set before SetData, which picks the data name by type.
        m_sType = sType;
        SetData(sData);

        // -1 is handed to ToFloat as its default value for the price and the factor.
        m_fPrice = -1;
        m_fPriceFactor = -1;

        m_fPrice = sPrice.ToFloat(m_fPrice);
        m_fPriceFactor = sPriceFactor.ToFloat(m_fPriceFactor);

        SetSkinType(sSkinTypeId);
        SetResourceType(sResourceType);

        // Default skins start as owned; all other skins start unpurchased until SetPurchased.
        m_bPurchased = (m_eSkinType == AvailableSkin.Default);

        m_sLokakiId = sLokakiId;
    }

    /// <summary>
    /// Leaves price and factor at 0, the resource type at its zero value and the id null, so
    /// GetLokakiId gives -1.
    /// </summary>
    public CollectableItemData(string sType,  string sData, string sSkinTypeId)
    {
        m_sType = sType;
        SetData(sData);
        SetSkinType(sSkinTypeId);

        m_bPurchased = (m_eSkinType == AvailableSkin.Default);
    }

    public void SetSkinType(string sSkinType)
    {
        int iBuff = -1;
        // TryParse sets iBuff to 0 when the text isn't a number, and negatives are clamped to 0,
        // so "abc" and "-3" both give skin value 0.
        int.TryParse(sSkinType, out iBuff);
        m_eSkinType = (AvailableSkin)((iBuff >= 0) ? iBuff : 0);
    }

    public void SetResourceType(string sResourceType)
    {
        int iBuff = -1;
        int.TryParse(sResourceType, out iBuff);
        m_eResourceType = (RESOURCE_TYPE)((iBuff >= 0) ? iBuff : 0);
    }

    public void SetData(string sData)
    {
        m_sDataInt = sData;
        
        m_sDataName = "none";
        
        int iBuff = -1;
        int.TryParse(sData, out iBuff);
        
		// Only HERO_SKIN entries get a name, the HeroType member for the parsed number; unparsable
		// data gives the name for 0, and other types keep "none".
		switch (m_sType)
		{
			case "HERO_SKIN":
				m_sDataName = ((HeroType)iBuff).ToString();
				break;
		}
    }

	public void SetPurchased(bool bPurchased)
	{
	    m_bPurchased = bPurchased;
	}

    public AvailableSkin GetSkinType()
    {
        return m_eSkinType;
    }

	public bool HasPurchased()
	{
		return m_bPurchased;
	}

    public bool Equal(CollectableItemData pItem)
    {
        // Ignores price, resource type and purchase state.
        return (m_sType == pItem.m_sType && m_sDataName == pItem.m_sDataName && m_eSkinType == pItem.m_eSkinType);
    }

    public bool IsHeroType()
    {
        return (m_sType == "HERO_SKIN");
    }

    public int GetLokakiId()
    {
        // A non-numeric id gives 0 from TryParse, not -1.
        if(string.IsNullOrEmpty(m_sLokakiId)) return -1;

        int iBuff;
        int.TryParse(m_sLokakiId, out iBuff);

        return iBuff;
    }

    public float GetPrice()
    {
        float fFinal = m_fPrice;
        // E.g. price 100 with factor 0.8 gives 80; a factor of 1, 0 or -1 leaves 100.
        if (HasDiscount())
        {
            fFinal *= m_fPriceFactor;
        }

        return fFinal;
    }

    public bool HasDiscount()
    {
        return (m_fPriceFactor > 0f && m_fPriceFactor < 1f);
    }

    public void Dump()
    {
        UnityEngine.Debug.Log
        (
            "CollectableItemData.Dump: " +
            "m_sType[" + m_sType + "] " +
            "m_fPrice[" + m_fPrice + "] " +
            "m_fPriceFactor[" + m_fPriceFactor + "] " +
            "m_sData[" + m_sDataName + "] " +
            "m_eSkinType[" + m_eSkinType + "] " +
            "m_eResourceType[" + m_eResourceType + "] " +
            "m_bPurchased[" + m_bPurchased + "]"
        );
    }
}

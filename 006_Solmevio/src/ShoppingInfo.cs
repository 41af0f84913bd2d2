/*
 * Holds one shop entry read from XML attributes: price, priority, discount and crystal factors,
 * free-form data strings and store product names. SetAttributes resets everything through Clear
 * and then fills only the attributes that are present, so missing ones keep their defaults. The
 * item's enum type is set separately through SetItemType and is not reset by either. The derived
 * getters turn the factors into discount and crystal amounts and pick the offer product when one
 * exists, and CompareTo orders entries by priority and then by discount.
 */
using System;
using System.Diagnostics;
using System.Xml;
using UnityEngine;

[DebuggerDisplay("ItemType = {m_eItemType}")]
public class ShoppingInfo : IComparable<ShoppingInfo>
{
    protected bool m_bNewTag;
    protected float m_fPriceFactor;     // Discount factor       0.0 < value <= 1.0
    protected float m_fCyrstalFactor;   // Extra crystal factor,    value >= 1.0

    protected EncodedInt m_iItemPrice;
    protected EncodedInt m_iPriority;
    protected bool m_bRecommended;
    protected string m_sData;
    protected string m_sData2;
    protected string m_sOfferData;
    protected string m_sTag;

    protected string m_sProductName;
    protected string m_sProductOfferName;

    protected Enum m_eItemType;
    protected SHOPPING_SECTION m_eSection;

    public ShoppingInfo()
    {
        Clear();
    }

    public void Clear()
    {
        m_bNewTag = false;
        m_fPriceFactor = 1f;
        m_fCyrstalFactor = 1f;

        // -1 marks an entry with no price attribute.
        m_iItemPrice = -1;
        m_iPriority = 0;
        m_bRecommended = false;
        m_eSection = SHOPPING_SECTION.None;

        m_sData = null;
        m_sData2 = null;
        m_sOfferData = null;
        m_sTag = null;

        m_sProductOfferName = null;
        m_sProductName = null;
    }

    public void SetAttributes(XmlAttributeCollection attributes)
    {
        Clear();

        XmlAttribute attr = attributes["section"];
        if (attr != null)
            m_eSection = (SHOPPING_SECTION)Enum.Parse(typeof(SHOPPING_SECTION), attr.InnerText);

        attr = attributes["newTag"];
        if (attr != null)
        {
            // Only the exact text True (bool.TrueString) sets the flag; lower-case true leaves it
            // false. The suisen attribute follows the same rule.
            if (attr.InnerText == bool.TrueString)
            {
                m_bNewTag = true;
            }
        }
        
        attr = attributes["priceFactor"];
        if (attr != null)
            m_fPriceFactor = attr.InnerText.ToFloat(0);

        attr = attributes["crystalFactor"];
        if (attr != null)
            m_fCyrstalFactor = attr.InnerText.ToFloat(0);

        attr = attributes["price"];
        // int.Parse throws on non-numeric text, which aborts the remaining attributes after Clear
        // has already reset them.
        if (attr != null)
            m_iItemPrice = int.Parse(attr.InnerText);

        attr = attributes["priority"];
        if (attr != null)
            m_iPriority = int.Parse(attr.InnerText);

        attr = attributes["suisen"];
        if (attr != null)
        {
            if (attr.InnerText == bool.TrueString)
            {
                m_bRecommended = true;
            }
        }
        
        attr = attributes["data"];
        if (attr != null)
            m_sData = attr.InnerText;

        attr = attributes["data2"];
        if (attr != null)
            m_sData2 = attr.InnerText;
        
        attr = attributes["offer"];
        if (attr!=null)
            m_sOfferData = attr.InnerText;
        
        attr = attributes["tag"];
        if (attr != null)
            m_sTag = attr.InnerText;

        attr = attributes["productName"];
        if (attr != null)
            m_sProductName = attr.InnerText;

        attr = attributes["productOfferName"];
        if (attr != null)
            m_sProductOfferName = attr.InnerText;
    }

    public virtual bool IsNew()
    {
        return m_bNewTag;
    }

    public float GetPriceFactor()
    {
        return m_fPriceFactor;
    }

    public float GetCrystalFactor()
    {
        return m_fCyrstalFactor;
    }

    /// <summary>
    /// Floors the price times the crystal factor. For example, price 120 with factor 1.25 gives
    /// 150, and an entry with no price at factor 1 gives -1.
    /// </summary>
    public int GetCrystalAmount()
    {
        return Mathf.FloorToInt(GetItemPrice() * GetCrystalFactor());
    }

    public int GetItemPrice()
    {
        return m_iItemPrice;
    }

    public int GetPriority()
    {
        return m_iPriority;
    }
    
    public bool IsRecommended()
    {
        return m_bRecommended;
    }

    public SHOPPING_SECTION GetShoppingSection()
    {
        return m_eSection;
    }

    public string GetData()
    {
        return m_sData;
    }

    public string GetData2()
    {
        return m_sData2;
    }

    public string GetOfferData()
    {
        return m_sOfferData;
    }

    public bool HasTag()
    {
        return (null != m_sTag);
    }

    public string GetTag()
    {
        return m_sTag;
    }

    public string GetProductName()
    {
        return m_sProductName;
    }

    public string GetProductOfferName()
    {
        return m_sProductOfferName;
    }

    /// <summary>
    /// Needs both the offer data and the offer product name. Only then does GetCurrentProductName
    /// return the offer name instead of the normal product name.
    /// </summary>
    public bool HasOfferProduct()
    {
        return GetOfferData() != null && m_sProductOfferName != null;
    }

    public string GetCurrentProductName()
    {
        return HasOfferProduct() ? GetProductOfferName() : GetProductName();
    }

    /// <summary>
    /// For example, factor 0.8 makes HasDiscount true and GetDiscount 0.2.
    /// </summary>
    public bool HasDiscount()
    {
        return (GetPriceFactor() < 1f);
    }

    public bool HasCrystalFactor()
    {
        return (GetCrystalFactor() > 1f);
    }

    public float GetDiscount()
    {
        return 1f - GetPriceFactor();
    }

    public void SetItemType(Enum eType)
    {
        m_eItemType = eType;
    }

    public Enum GetEnumType()
    {
        return m_eItemType;
    }
    
    /// <summary>
    /// Sorts in descending order because other's value is compared to this one's, so priority 5
    /// comes before 2. Equal priorities put the larger discount first, e.g. 0.3 before 0.1. A null
    /// other returns 1, which places this item after it.
    /// </summary>
    public int CompareTo(ShoppingInfo other)
    {
        if (other == null)
        {
            return 1;
        }

        int result = other.GetPriority().CompareTo(GetPriority());
        if (result == 0)
        {
            result = other.GetDiscount().CompareTo(GetDiscount());
            return result;
        }

        return result;
    }
}

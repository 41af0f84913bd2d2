/*
 * Reads a coffee shop entry out of a ShoppingInfo and exposes its name, texture, duration and
 * price. All parsing happens in SetShoppingInfo, which the constructor calls: it splits the data
 * string on ';' and decides between an in-app purchase item and an item paid in cash. The other
 * getters return what that parse stored. The exceptions are GetPriceDisplay, which asks the store
 * for a formatted price for IAP items, and GetTexture, which loads from the ShoppingItem bundle on
 * each call.
 */
using System.Diagnostics;
using UnityEngine;

[DebuggerDisplay("{DebuggerDisplay}")]
public class ShoppingCoffeeInfo
{
    protected ShoppingInfo m_pShoppingInfo;

    protected int m_iId;
    protected string m_sName;
    protected string m_sTextureName;
    protected int m_iPrice;
    protected int m_iDuration;
    /// <summary>
    /// Decides between store pricing and m_iPrice. IsHC is simply its negation.
    /// </summary>
    protected bool m_bIsIap;

    public ShoppingCoffeeInfo(ShoppingInfo pShoppingInfo)
    {
        SetShoppingInfo(pShoppingInfo);
    }

    public ShoppingInfo GetShoppingInfo()
    {
        return m_pShoppingInfo;
    }

    /// <summary>
    /// A null entry or empty data changes nothing but the stored ShoppingInfo. A single field other
    /// than 10 also sets nothing, so a fresh object then reports IsHC true with a null name.
    /// </summary>
    public void SetShoppingInfo(ShoppingInfo pShoppingInfo)
    {
        m_pShoppingInfo = pShoppingInfo;
        if (pShoppingInfo != null)
        {
            string sData = pShoppingInfo.GetData();
            if (string.IsNullOrEmpty(sData) == false)
            {
                // Using data
                // IAP: ID
                // HC: ID;Duration
                
                string[] arData = sData.Split(';');

                if (arData.Length > 0)
                {
                    // Only the exact single field 10 counts as the IAP item. Its duration of -1
                    // makes IsPermanentEffect true, and m_iId is left unset.
                    if (arData[0] == 10.ToString()
                            && arData.Length == 1)
                    {
                        // Coffe cup
                        m_bIsIap = true;
                        m_sTextureName = "Sprite_ShopEnergy02";
                        m_sName = Lokaki.GetText("ui_gems_104");
                        m_iDuration = -1;
                    }
                }

                // Two or more fields mean a cash-priced item: field 0 is the id, field 1 the
                // duration, and any further fields are ignored. int.Parse throws FormatException
                // on non-numeric text.
                if (arData.Length > 1)
                {
                    // Normal energy
                    m_bIsIap = false;

                    string sId = arData[0];
                    m_iId = int.Parse(sId);

                    sId = arData[1];
                    m_iDuration = int.Parse(sId);
                    
                    m_iPrice = pShoppingInfo.GetItemPrice();

                    m_sTextureName = "Sprite_ShopEnergy01";
                    m_sName = Lokaki.GetText("ui_gems_103");
                }
            }
        }
    }

    public string GetName()
    {
        return m_sName;
    }

    public string GetTextureName()
    {
        return m_sTextureName;
    }

    public Texture2D GetTexture()
    {
        string textureName = GetTextureName();
        return DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.ShoppingItem, textureName);
    }

    public int GetId()
    {
        return m_iId;
    }

    public int GetDuration()
    {
        return m_iDuration;
    }

    public bool IsIAP()
    {
        return m_bIsIap;
    }

    public bool IsHC()
    {
        return !m_bIsIap;
    }

    /// <summary>
    /// IAP items look up the product named by GetCurrentProductName, which prefers the offer
    /// product. A missing or disabled product shows the not-available text. An IAP item with no
    /// ShoppingInfo returns an empty string.
    /// </summary>
    public string GetPriceDisplay()
    {
        string sPrice = string.Empty;
        if (IsIAP())
        {
            // Get real name and pricing
            if (m_pShoppingInfo != null)
            {
                string sProductName = m_pShoppingInfo.GetCurrentProductName();
                QuabeBex.StoreProduct product = RenrenorDirect.Store.GetProductByName(sProductName);
                if (product != null && product.IsEnabled())
                {
                    sPrice = product.GetFormattedPrice();
                }
                else
                {
                    sPrice = Lokaki.GetText("ui_tip_not_available");
                }
            }
        }
        else if (IsHC())
        {
            sPrice = UtilityScript.ThousandFormat(m_iPrice);
        }

        return sPrice;
    }

    public int GetPrice()
    {
        return m_iPrice;
    }

    /// <summary>
    /// A negative duration, set only by the IAP branch, means the effect is permanent.
    /// </summary>
    public bool IsPermanentEffect()
    {
        return m_iDuration < 0;
    }

    
    #region DebuggerDisplay
    public string DebuggerDisplay
    {
        get
        {
            string dbLog;
            
            if (IsIAP())
            {
                dbLog = string.Format("\"<Name>\" (IAP) Price: {0}", GetPriceDisplay());
            }
            else
            {
                dbLog = string.Format("\"<Name>\" Price: {0}", GetPriceDisplay());
            }

            // The name is inserted after formatting. A null name removes the placeholder, because
            // string.Replace with a null replacement deletes the matches.
            dbLog = dbLog.Replace("<Name>", GetName());
            return dbLog;
        }
    }
    #endregion
}

/*
 * Sets up a shop buy button from a ShoppingInfo entry. SetShoppingInfo works out a cost resource,
 * a price and whether the player can buy, then lays out the original and final price labels and
 * picks the resource icon. Awake must run first, because it records the final-price label's
 * starting position, which every later layout step returns to. The price, cost type and purchase
 * flag are kept in fields, so MayPurchase, SetLocked and the colour step can reuse them without
 * the ShoppingInfo. SetLocked replaces the price display with a lock text and disables the
 * control; unlocking only re-enables it and recolours the label.
 */
using System;
using UnityEngine;

public class ShoppingBuyButton : UIAnimatedButton
{
    [SerializeField] protected UISimpleSprite m_imgResourceIcon;
    [SerializeField] protected SpriteRoot m_imgCutPrice;
    [SerializeField] protected SpriteText m_labelPriceOriginal;
    [SerializeField] protected SpriteText m_labelPriceFinal;
    [SerializeField] protected UIContainer m_pPriceContainer;

    protected ShoppingInfo m_pShoppingInfo;

    /// <summary>
    /// Used only while a struck-through original price is shown. Only its y is applied; x comes
    /// from the start position.
    /// </summary>
    protected readonly Vector3 m_vFINAL_PRICE_POSITION = new Vector3(0, -5);
    /// <summary>
    /// Captured from the scene layout in Awake. It is restored whenever no discount is shown.
    /// </summary>
    protected Vector3 m_vFinalPriceStartPos;

    /// <summary>
    /// Result of the last SetShoppingInfo, returned by MayPurchase.
    /// </summary>
    protected bool m_bMayPurchase;
    protected bool m_bLocked;
    /// <summary>
    /// Discounted price from the last SetShoppingInfo that had a numeric price. When the price is
    /// -1 this keeps its earlier value, which is 0 before any numeric price has been set.
    /// </summary>
    protected int m_iPrice;
    /// <summary>
    /// Last type given to SetResourceIcon. SetPriceColor reads it when the button is unlocked.
    /// </summary>
    protected RESOURCE_TYPE m_eCostType;

    protected override void Awake()
    {
        base.Awake();
        m_vFinalPriceStartPos = m_labelPriceFinal.transform.localPosition;
    }

    public void SetFinalPrice(string sFinalPrice)
    {
        m_labelPriceFinal.Text = sFinalPrice;
    }

    public void SetOriginalPrice(string sFinalPrice)
    {
        if (null != m_labelPriceOriginal)
        {
            m_labelPriceOriginal.Text = sFinalPrice;
            if (null != m_imgCutPrice)
            {
                // Reads the label's size after its text has changed, so the strike-through sprite
                // matches the new text width while keeping its own height.
                m_imgCutPrice.SetSize(m_labelPriceOriginal.GetSize().x, m_imgCutPrice.GetSize().y);
            }
        }
    }

    /// <summary>
    /// Branches on the runtime type of the entry's enum. An iPrice of -1 means there is no numeric
    /// price: the discount step and the final-price text below are then skipped, and the label
    /// keeps whatever text it already has, such as the ad text set in the AdCash branch or text
    /// passed to SetFinalPrice.
    /// </summary>
    public void SetShoppingInfo(ShoppingInfo pInfo)
    {
        m_pShoppingInfo = pInfo;

        UnitData? pUnitData = null;
        RESOURCE_TYPE eResourceType = RESOURCE_TYPE.Undefined;
        bool bCanAfford = false;
        int iPrice = 0;
        Enum eEnumType = pInfo.GetEnumType();
        // Buildings cost Thorium or Nano. The resource reported by PlayerMayPurchase selects which
        // of the unit's prices is read; any other resource leaves iPrice at 0.
        if (eEnumType is BUILDING_TYPE)
        {
            BUILDING_TYPE eBuildingType = (BUILDING_TYPE)eEnumType;
            pUnitData = GameDataReader.GetBuildingData(eBuildingType);
            if (pUnitData.HasValue)
            {
                int iFactor;
                bCanAfford = DorvenexUtility.PlayerMayPurchase(pUnitData.Value, out eResourceType, out iFactor, DorvenexUtility.GetShoppingInfoFinalPriceFactor(pInfo));
                bCanAfford = true;
                if (eResourceType == RESOURCE_TYPE.Thorium)
                {
                    iPrice = pUnitData.Value.GetPriceThorium();
                }
                else if (eResourceType == RESOURCE_TYPE.Nano)
                {
                    iPrice = pUnitData.Value.GetPriceNano();
                }
            }

        }
        else if (eEnumType is RESOURCE_TYPE)
        {
            RESOURCE_TYPE eRsType = (RESOURCE_TYPE)eEnumType;
            // Cash, FreeCash and CarrierBilling packs get no in-game price (-1). Only
            // CarrierBilling keeps an icon, because Undefined hides it in SetResourceIcon.
            if (eRsType == RESOURCE_TYPE.Cash || eRsType == RESOURCE_TYPE.FreeCash || eRsType == RESOURCE_TYPE.CarrierBilling)
            {
                eResourceType = RESOURCE_TYPE.Undefined;
                
                // Free cash can always be purchased.
                bCanAfford = true;
                iPrice = -1;
                
                if(eRsType == RESOURCE_TYPE.CarrierBilling)
                {
                    eResourceType = RESOURCE_TYPE.CarrierBilling;
                }
            }
            else if (eRsType == RESOURCE_TYPE.AdCash)
            {
                // The AdCash branch sets its own label text, and the -1 price stops that text from
                // being overwritten further down.
                eResourceType = RESOURCE_TYPE.AdCash;
                bCanAfford = true;
                iPrice = -1;
                m_labelPriceFinal.Text = Lokaki.GetText("ui_watch_video_to_get");
            }
            else
            {
                // Every other resource is bought with Cash. The data value is turned into a
                // percentage and then into a gem price. Affordability is checked against the
                // discounted price, but iPrice itself stays undiscounted until the discount step
                // below.
                eResourceType = RESOURCE_TYPE.Cash;
                
                float fData = pInfo.GetData().ToFloat();
                int iPercentage = DorvenexUtility.GetResourcePercentage(eRsType, fData);

                iPrice = DorvenexUtility.CalcResourceToGems(eRsType, iPercentage);
                bCanAfford = Player.HasCash(DorvenexUtility.ApplyPriceDiscount(iPrice, DorvenexUtility.GetShoppingInfoFinalPriceFactor(pInfo)));

                // Zero or negative conversions are clamped to 0 and written to the label straight
                // away.
                if(iPrice <= 0)
                {
                    iPrice = 0;
                    SetFinalPrice(iPrice.ToString());
                    bCanAfford = false;    // We don't allow recharge cash of 0 USD points.
                }
            }
        }
        else if (eEnumType is SHOPPING_MISC)
        {
            // Shield and Worker are paid in Cash. Any other SHOPPING_MISC value keeps price 0 and
            // stays unaffordable.
            eResourceType = RESOURCE_TYPE.Cash;
            SHOPPING_MISC eShoppingMiscType = (SHOPPING_MISC)eEnumType;
            if (eShoppingMiscType == SHOPPING_MISC.Shield)
            {
                iPrice = pInfo.GetItemPrice();
                bCanAfford = true;
            }
            else if (eShoppingMiscType == SHOPPING_MISC.Worker)
            {
                int iWorkerAmount = Player.GetInstance().GetData().GetWorkerAmount();
                iPrice = DorvenexUtility.GetWorkerPrice(pInfo.GetData(), iWorkerAmount);
                bCanAfford = true;
            }
        }

        // Check Promotion
        bool bHasDiscount = false;
        // If a promotion exists but is over, no discount is shown, even when the entry has a price
        // factor below 1 or offer data. Otherwise either of those marks the entry as discounted.
        if (SingletonClass<PromotionsManager>.GetInstance().HasPromotion)
        {
            if (SingletonClass<PromotionsManager>.GetInstance().IsPromotionOver())
            {
                bHasDiscount = false;
            }
            else
            {
                bHasDiscount = pInfo.HasDiscount() || pInfo.GetOfferData() != null;
            }
        }
        else
        {
            bHasDiscount = pInfo.HasDiscount() || pInfo.GetOfferData() != null;
        }

        if (bHasDiscount)
        {
            m_labelPriceOriginal.gameObject.SetActive(true);
            int iOriginalPrice = iPrice;
            // For -1 prices the original label is made visible but its text is not updated.
            if (iPrice != -1)
            {
                SetOriginalPrice(UtilityScript.ThousandFormat(iOriginalPrice));
            }

            // Moves the final price to y -5, keeping the start x and the label's current z.
            Vector3 vPosition = m_labelPriceFinal.transform.localPosition;
            vPosition.x = m_vFinalPriceStartPos.x;
            vPosition.y = m_vFINAL_PRICE_POSITION.y;
            m_labelPriceFinal.transform.localPosition = vPosition;
        }
        else
        {
            m_labelPriceOriginal.gameObject.SetActive(false);
            m_labelPriceFinal.transform.localPosition = m_vFinalPriceStartPos;
        }

        Color cTextColor;
        if (bCanAfford)
        {
            cTextColor = Color.white;
        }
        else
        {
            cTextColor = Defs.GUI_LIGHT_RED_COLOR;
        }

        m_bMayPurchase = bCanAfford;

        // The discount is applied only at this point. m_iPrice stores the discounted value, and
        // SetPriceColor compares against it after an unlock.
        if (iPrice != -1)
        {
            iPrice = DorvenexUtility.ApplyPriceDiscount(iPrice, DorvenexUtility.GetShoppingInfoFinalPriceFactor(pInfo));
            m_iPrice = iPrice;
            m_labelPriceFinal.Text = UtilityScript.ThousandFormat(iPrice);
        }

        // Also records eResourceType in m_eCostType.
        SetResourceIcon(eResourceType);

        if (null != m_pPriceContainer)
        {
            // Re-aligns label and icon after the texts, visibility and spacing have changed.
            m_pPriceContainer.UpdatePosition();
        }
    }

    /// <summary>
    /// Maps the cost type to a state index of the icon sprite. Undefined, and any type not listed
    /// in the switch, keeps -1 and hides the icon.
    /// </summary>
    protected void SetResourceIcon(RESOURCE_TYPE eResourceType)
    {
        m_eCostType = eResourceType;

        int iResourceState = -1;
        switch (eResourceType)
        {
            case RESOURCE_TYPE.Undefined:
                iResourceState = -1;
                break;

            case RESOURCE_TYPE.Thorium:
                iResourceState = 0;
                break;

            case RESOURCE_TYPE.Nano:
                iResourceState = 1;
                break;

            case RESOURCE_TYPE.Cash:
            case RESOURCE_TYPE.FreeCash:
                iResourceState = 2;
                break;

            case RESOURCE_TYPE.CarrierBilling:
                iResourceState = 3;
                break;

            case RESOURCE_TYPE.AdCash:
                iResourceState = 4;
                break;
        }

        // With no icon, the gap is removed so the price sits alone. With an icon, the container
        // keeps a 4-unit gap.
        if (-1 == iResourceState)
        {
            m_imgResourceIcon.gameObject.SetActive(false);
            
            m_pPriceContainer.m_AlignSettings.alignX.spacing = 0;
        }
        else
        {
            if(!m_imgResourceIcon.gameObject.activeInHierarchy)
                m_imgResourceIcon.gameObject.SetActive(true);
            m_imgResourceIcon.SetState(iResourceState);
            m_pPriceContainer.m_AlignSettings.alignX.spacing = 4f;
        }
    }

    public bool MayPurchase()
    {
        return m_bMayPurchase;
    }

    public bool IsLocked()
    {
        return m_bLocked;
    }

    public void SetLocked(bool bLocked)
    {
        m_bLocked = bLocked;

        if (bLocked)
        {
            // This call also sets m_eCostType to Undefined. A later unlock therefore colours the
            // price white and leaves the icon hidden until SetShoppingInfo runs again.
            SetResourceIcon(RESOURCE_TYPE.Undefined);
            m_labelPriceFinal.Text = Lokaki.GetText("ui_queue_premium_lock").ToUpper();
            m_labelPriceFinal.SetColor(Color.white);
            // Centres the lock text at x and y 0, keeping the z of the start position.
            m_labelPriceFinal.transform.localPosition = new Vector3(0, 0, m_vFinalPriceStartPos.z);

            m_labelPriceOriginal.gameObject.SetActive(false);

            SetControlState(CONTROL_STATE.DISABLED);
        }
        else
        {
            SetControlState(CONTROL_STATE.NORMAL);
            // Unlocking leaves the lock text in place; only the control state and the colour
            // change.
            SetPriceColor(m_iPrice, m_eCostType);
        }
    }

    /// <summary>
    /// The label turns red when the player's balance of the cost resource is below iPrice. The
    /// balance is read only for Thorium, Nano and Cash. For other types that are not Undefined it
    /// stays 0, so any positive price shows red and a price of 0 shows white.
    /// </summary>
    private void SetPriceColor(int iPrice, RESOURCE_TYPE eCostType)
    {
        // Not a Free Cash?
        if (eCostType != RESOURCE_TYPE.Undefined)
        {
            int iResourceAmount = 0;
            if (eCostType == RESOURCE_TYPE.Thorium)
            {
                iResourceAmount = Player.GetInstance().GetData().GetThorium();
            }
            else if (eCostType == RESOURCE_TYPE.Nano)
            {
                iResourceAmount = Player.GetInstance().GetData().GetNano();
            }
            else if (eCostType == RESOURCE_TYPE.Cash)
            {
                iResourceAmount = Player.GetInstance().GetData().GetCash();
            }

            if (iResourceAmount < iPrice)
            {
                m_labelPriceFinal.SetColor(Defs.GUI_LIGHT_RED_COLOR);
            }
            else
            {
                m_labelPriceFinal.SetColor(Color.white);
            }
        }
        else
        {
            m_labelPriceFinal.SetColor(Color.white);
        }
    }

    private void Deactivate()
    {
        SetControlState(CONTROL_STATE.DISABLED);
    }

    private void Activate()
    {
        SetControlState(CONTROL_STATE.NORMAL);
    }
}

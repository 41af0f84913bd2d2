/*
 * Shows one coffee shop item inside a container and decides whether its buy button can be used for
 * the current hero. SetShoppingInfo shows or hides the view and fills name, image, duration and
 * price from a new ShoppingCoffeeInfo. SetHeroInfo must come after it, because it reads that
 * parsed info. GetAlignment and GetSize let the container lay the view out using the item image's
 * metrics.
 */
using UnityEngine;

public class ShoppingCoffeeView : AutoReferenceMonoBehaviour, IContainerItem
{
    [SerializeField] protected SpriteText m_labelItemName;
    [SerializeField] protected SpriteText m_labelItemStateBig;
    [SerializeField] protected SimpleSprite m_imgItemImage;
    [SerializeField] protected UIButton m_buttonBuy;

    [SerializeField, Header("Price View:")] protected ResourceIcon m_imgPriceIcon;
    [SerializeField] protected SpriteText m_labelPriceFinal;
    [SerializeField] protected UIContainer m_pPriceContainer;

    protected ShoppingInfo m_pShoppingInfo;
    protected ShoppingCoffeeInfo m_pCoffeeInfo;
    protected HeroInfo m_pHeroInfo;

    public void SetShoppingInfo(ShoppingInfo pShoppingInfo)
    {
        m_pShoppingInfo = pShoppingInfo;
        // A null entry hides the view and drops the parsed info. A later SetHeroInfo then only
        // stores the hero and logs a warning.
        if (pShoppingInfo == null)
        {
            gameObject.SetActive(false);

            m_pCoffeeInfo = null;
        }
        else
        {
            gameObject.SetActive(true);

#region Coffee Part
            ShoppingCoffeeInfo pCoffeeInfo = new ShoppingCoffeeInfo(pShoppingInfo);
            m_pCoffeeInfo = pCoffeeInfo;

            if (null != m_labelItemName)
            {
                m_labelItemName.Text = pCoffeeInfo.GetName();
            }

            if (null != m_imgItemImage)
            {
                m_imgItemImage.SetTexture(pCoffeeInfo.GetTexture());
            }

            if (null != m_labelItemStateBig)
            {
                int iDuration = pCoffeeInfo.GetDuration();
                // The duration is in seconds; it is converted to ticks before formatting. The IAP
                // item's -1 shows the permanent text instead.
                if (iDuration >= 0)
                {
                    string dbDuration = DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iDuration));
                    m_labelItemStateBig.Text = dbDuration;
                }
                else
                {
                    m_labelItemStateBig.Text = Lokaki.GetText("permanent");
                }
            }
#endregion

            // Only cash-priced items show the cash icon. IAP prices arrive as store-formatted text
            // from GetPriceDisplay.
            bool bShowCash = false;
            if (pCoffeeInfo.IsIAP())
            {
                bShowCash = false;
            }
            else if (pCoffeeInfo.IsHC())
            {
                bShowCash = true;
                m_imgPriceIcon.SetResourceState(RESOURCE_TYPE.Cash);
            }

            if (null != m_imgPriceIcon)
                m_imgPriceIcon.gameObject.SetActive(bShowCash);

            if (null != m_labelPriceFinal)
            {
                m_labelPriceFinal.Text = pCoffeeInfo.GetPriceDisplay();
            }

            if (null != m_pPriceContainer)
            {
                m_pPriceContainer.UpdatePosition();
            }
        }
    }

    public ShoppingInfo GetShoppingInfo()
    {
        return m_pShoppingInfo;
    }

    public ShoppingCoffeeInfo GetCoffeeInfo()
    {
        return m_pCoffeeInfo;
    }

    /// <summary>
    /// The hero is stored even when the call returns early. With no hero the button stays enabled.
    /// </summary>
    public void SetHeroInfo(HeroInfo pHeroInfo)
    {
        m_pHeroInfo = pHeroInfo;

        if (m_pCoffeeInfo == null)
        {
            Debug.LogWarning("Should SetHeroInfo after SetShoppingInfo!");
            return;
        }

        if (null != m_buttonBuy)
        {
            bool bControlEnabled = true;
            if (pHeroInfo != null)
            {
                // A permanent item is disabled only when the hero's ignore-tired effect is both
                // enabled and permanent.
                if (m_pCoffeeInfo.IsPermanentEffect())
                {
                    if (pHeroInfo.IsIgnoreTiredEnabled()
                        && pHeroInfo.IsIgnoreTiredPermanent())
                    {
                        bControlEnabled = false;
                    }
                    else
                    {
                        bControlEnabled = true;
                    }
                }
                else if (pHeroInfo.IsIgnoreTiredEnabled())
                {
                    if (m_labelItemStateBig != null)
                    {
                        m_labelItemStateBig.Text = Lokaki.GetText("ui_no_energy_need");
                    }
                    bControlEnabled = false;
                }
            }

            m_buttonBuy.SetControlEnabled(bControlEnabled);
        }
    }

    /// <summary>
    /// Delegates to the item image. Without an image the view reports centre alignment and zero
    /// size.
    /// </summary>
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        if (m_imgItemImage != null)
        {
            return m_imgItemImage.GetAlignment(axis);            
        }

        return ContainerAlignment.Alignment_Type.Center;
    }

    public Vector3 GetSize()
    {
        if (m_imgItemImage != null)
        {
            return m_imgItemImage.GetSize();            
        }

        return Vector3.zero;
    }

    GameObject IContainerItem.gameObject
    {
        get { return gameObject; }
    }
}

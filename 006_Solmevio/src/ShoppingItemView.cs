/*
 * Drives one card in the shop list: SetShoppingInfo turns a ShoppingInfo into the card's name,
 * image, state text, tags, prices and buy-button state, branching on whether the info's enum type
 * is a building, a resource or a miscellaneous item. Pooled cards are prepared through OnSpawn and
 * cleared through OnDespawn, and Update periodically refreshes the countdown and shield cooldown
 * labels, which can re-run SetShoppingInfo when a promotion ends. Clicking the info button either
 * opens a cash detail popup or flips the card through a chain of position and scale animations
 * whose callbacks swap front and back content, while a transparent shadow catches the press that
 * flips it back. Buying goes through the shop popup or a coffee purchase request, and is refused
 * while the pause lock taken by an application-pause trigger is held. The static gem unit price is
 * written while pricing pack 0 and read when pricing other packs and building the cash detail
 * text.
 */
using RenrenorInput;
using BridaBex.Wrappers.DataCollector;
using QuabeBex;
using RenrenorTrigger;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WW;

/// <summary>
/// Maintains the behaviours of an item in the shop.
/// </summary>
public class ShoppingItemView : AutoReferenceMonoBehaviour
{
    #region Constants

    // The path holding all the images.
    protected const string IMAGES_PATH = "Textures/GUI/ShoppingItem/";

    // The frontier layer of the element.
    protected const float FRONTIER_LAYER = -20f;

    // The fixed amount which will take the item to the center from the corner.
    protected const float TO_CENTER = 140f;

    #endregion

    #region Enums

    // text state to set action.
    protected enum TextState
    {
        /// <summary>
        /// Each value picks a position, a character scale and a target label in SetStateText;
        /// NORMAL, SHIELD and WORKER share the centered placement, with SHIELD and WORKER shrunk to
        /// 0.75.
        /// </summary>
        NORMAL,
        /// <summary>
        /// RESOURCE is the only state with a scale above 1, so it alone routes its text to the big
        /// state label.
        /// </summary>
        RESOURCE,
        /// <summary>
        /// CASH is the only state that shows the cash amount label and crystal icon, and its text
        /// is skipped entirely while HidesLeaf is true.
        /// </summary>
        CASH,
        SHIELD,
        WORKER,
        PACK,
        WORKER_IAP
    }

    #endregion

    #region Variables

    // The parent container.
    protected ShoppingItemViewContainer m_pParentContainer;

    // The objects reference.
    [SerializeField]
    protected UISimpleSprite m_imgBackground;
    /// <summary>
    /// Scaled up to 1.4 by 1.2 on the back side of the card and reset to one on the front side.
    /// </summary>
    [SerializeField]
    protected UISimpleSprite m_imgBackgroundFlipped;
    [SerializeField]
    protected SpriteText m_labelItemName;
    [SerializeField]
    protected UIButton m_buttonInfo;
    [SerializeField]
    protected SpriteText m_labelItemState;
    /// <summary>
    /// Used in place of m_labelItemState whenever SetStateText computes a character scale above 1,
    /// and hidden otherwise.
    /// </summary>
    [SerializeField]
    protected SpriteText m_labelItemStateBig;
    /// <summary>
    /// Its presence gates the block in SetShoppingInfo that toggles the duration, amount and info
    /// controls together.
    /// </summary>
    [SerializeField]
    protected GameObject m_imgItemDuration;
    [SerializeField]
    protected SpriteText m_labelItemDuration;
    [SerializeField]
    protected SpriteText m_labelItemAmount;
    [SerializeField]
    protected SpriteText m_labelItemDescription;
    [SerializeField]
    protected ShoppingBuyButton m_btnBuyButton;
    [SerializeField]
    protected SimpleSprite m_imgItemImage;
    [SerializeField]
    protected Transform m_tDetails;
    [SerializeField]
    protected Transform m_tDescription;
    [SerializeField]
    protected SpriteText m_labelCashAmount;
    [SerializeField]
    protected UISimpleSprite m_imgCrystal;
    [SerializeField]
    protected GameObject m_newTag;
    [SerializeField]
    protected GameObject m_discountTag;
    [SerializeField]
    protected GameObject m_discountCrystalIcon;
    [SerializeField]
    protected GameObject m_pPopularTag;
    [SerializeField]
    protected FormatedSpriteText m_labelDiscountAmount;
    /// <summary>
    /// Repositioned by CenterThePackAmount after cash labels change, and hidden for negative pack
    /// ids, carrier billing and the coffee pack.
    /// </summary>
    [SerializeField]
    protected UIContainer m_pPackAligner;
    [SerializeField]
    protected GameObject m_pEventDecoration;
    /// <summary>
    /// Only shown in the event UI; ShowCashDetail adds the free-crystal line only while this leaf
    /// is active in the hierarchy.
    /// </summary>
    [SerializeField]
    protected UISimpleSprite m_imgLeaf1;
    [SerializeField]
    protected UISimpleSprite m_imgLeaf2;
    [SerializeField]
    protected SpriteText m_labelRemainingTime;
    /// <summary>
    /// Activated only for shield cards outside a clan war when a ShieldCooldownController exists;
    /// UpdateShieldRemainingTime does nothing while it is inactive.
    /// </summary>
    [SerializeField]
    protected SpriteText m_labelShieldCooldown;
    /// <summary>
    /// While its game object is active, OnClickBuy sends a coffee purchase request instead of going
    /// through the shop popup.
    /// </summary>
    [SerializeField]
    protected ShoppingCoffeeView m_pShoppingCoffeeView;
    /// <summary>
    /// Shown with the pre-factor crystal count by ShowDoubleCrystalTag and hidden at the start of
    /// every SetShoppingInfo call.
    /// </summary>
    [SerializeField]
    protected GameObject m_pOldCrystalAmount;
    [SerializeField]
    protected SpriteText m_labelOldCrystalAmount;
    [SerializeField]
    protected UISimpleSprite m_imgOldCrystalXLine;

    // The transformation element.
    protected Transform m_tTransform;

    // Caches the last loaded image name.
    protected string m_sLatestLoadedImageName;

    // The shopping info that represents this item.
    protected ShoppingInfo m_pShoppingInfo;

    // If this item is flipped.
    protected bool m_bFlipped;

    // The shadow to lock the click input.
    protected AutoSpriteControlBase m_pShadow;

    // The resource which the user need to gain this item.
    protected int m_iNeededResource;

    // The type required to buy the item.
    protected RESOURCE_TYPE m_eCostType;

    // If this item has a cash discount notification active.
    protected bool m_bHasDiscount;

    // If this item has a new notification active.
    protected bool m_bIsNew;

    // If this item is animating.
    protected bool m_bIsAnimating;

    // First Value of the Item Transformation.
    protected float m_fOringialPositionX;

    // Value to adjust the Item Transformation
    protected float m_fToAdjustPositionX;

    // It show if the Awake was called
    protected bool m_bAwaken;

    // The days remaining until this item vanishs.
    protected int? m_iRemainingDays;

    // The remaining time display timer.
    protected VelsaniaTimingChecker m_pRemainingTimeTimer;

    // if current shopping info is in is in promotion.
    protected bool m_bIsInPromotion;

    // The prevents the user from buying this item. (Used when pausing the game.)
    protected RenrenorLocker m_pBuyLock;

    #endregion

    #region Monobehaviour

    /// <summary>
    /// Initialize the class.
    /// </summary>
    protected void Awake()
    {
        // Guarded so that OnSpawn can call Awake on every reuse from the pool without repeating
        // this setup after the first run.
        if (m_bAwaken) return;

        m_bAwaken = true;
        // The new tag components.
        if (m_newTag != null) m_newTag.SetActive(false);
        if (m_discountTag != null)
        {
            m_discountTag.SetActive(false);
            if (m_discountCrystalIcon != null) m_discountCrystalIcon.SetActive(false);
        }
        SetPopularTagVisible(false);
        // These flags must start false because SetCardFrontInformation re-shows the new and
        // discount tags from them.
        m_bHasDiscount = false;
        m_bIsNew = false;
        // Whe the item is animating.
        m_bIsAnimating = false;
        // The event items.
        if (DorvenexUtility.IsEventUI())
        {
            // In the event UI the decoration is shown and the second leaf hidden; Start later
            // positions the first leaf.
            if (m_pEventDecoration != null) m_pEventDecoration.SetActive(true);
            if (m_imgLeaf2 != null) m_imgLeaf2.gameObject.SetActive(false);
        }
        else
        {
            if (m_pEventDecoration != null) m_pEventDecoration.SetActive(false);
        }
        // When HidesLeaf is true the regular state label starts hidden; SetStateText can still
        // show it later for any state other than CASH.
        if (HidesLeaf())
        {
            if (m_labelItemState != null) m_labelItemState.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Initialize the class.
    /// </summary>
    /// <returns>The value.</returns>
	protected IEnumerator Start()
    {
        // The timer gates Update: the remaining-time and shield labels are only refreshed on
        // frames where MayEndFrame reports true.
        m_pRemainingTimeTimer = new VelsaniaTimingChecker(10);
        m_pRemainingTimeTimer.SetDelayRate(1f);

        // The leaves.
        if (DorvenexUtility.IsEventUI() && m_imgLeaf1 != null)
        {
            // The first leaf is disabled for one frame by the yield, then re-enabled with sprite
            // state 1 and moved to local position (-1.5, 7).
            m_imgLeaf1.Start();
            m_imgLeaf1.gameObject.SetActive(false);
            yield return null;
            m_imgLeaf1.gameObject.SetActive(true);
            m_imgLeaf1.SetState(1);
            Vector3 vPos = m_imgLeaf1.transform.localPosition;
            vPos.x = -1.5f;
            vPos.y = 7f;
            m_imgLeaf1.transform.localPosition = vPos;
        }
        yield break;
    }

    /// <summary>
    /// Updates the behaviour.
    /// </summary>
    protected virtual void Update()
    {
        // The timer is created in Start, so the null check skips refreshing until Start has run.
        if (m_pRemainingTimeTimer != null && m_pRemainingTimeTimer.MayEndFrame())
        {
            // The countdown only refreshes for cards with a day limit, a discount or the promotion
            // flag set; the shield refresh runs on every timer tick and filters itself by label
            // visibility.
            if (m_iRemainingDays.HasValue || m_pShoppingInfo.HasDiscount() || m_bIsInPromotion) UpdateRemainingTime();
            UpdateShieldRemainingTime();
        }
    }

    #endregion

    #region Controls

    /// <summary>
    /// Performs actions when this control is spawned.
    /// </summary>
    public virtual void OnSpawn()
    {
        // Awake runs here because pooled objects are reused; the card is then forced back to its
        // unflipped front layout whatever state it was despawned in.
        Awake();
        m_bFlipped = false;
        SetCardFrontInformation();
    }

    /// <summary>
    /// Performs actions when this control is despawned.
    /// </summary>
    public virtual void OnDespawn()
    {
        // Passing null unloads the texture, hides the image and clears the cached name, so the
        // next LoadImage call with any non-null name really loads it.
        LoadImage(null);
    }

    /// <summary>
    /// Empty virtual hook that subclasses can override; nothing here uses fTime.
    /// </summary>
    public virtual void OnDespawnIn(float fTime)
    {
    }


    #region Item pool management.

    // The pool owning this control.
    private IPool m_pool;

    // Gets or sets the parent object to this control.
    public IPool PoolOwner
    {
        set
        {
            // Set by the owning pool; Despawn only returns the object when this is non-null.
            m_pool = value;
        }
        get
        {
            return m_pool;
        }
    }

    /// <summary>
    /// Performs actions when this object is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        // Drops references to the main serialized children and cached state; the other serialized
        // fields keep their references.
        m_imgBackground = null;
        m_imgBackgroundFlipped = null;
        m_labelItemName = null;
        m_labelItemState = null;
        m_imgItemDuration = null;
        m_labelItemDuration = null;
        m_labelItemAmount = null;
        m_labelItemDescription = null;
        m_btnBuyButton = null;
        m_imgItemImage = null;
        m_tDetails = null;
        m_tDescription = null;
        m_sLatestLoadedImageName = null;
        m_pShoppingInfo = null;
        m_pShadow = null;
    }

    /// <summary>
    /// Performs actions to despawn this item on its pool.
    /// </summary>
    public virtual void Despawn()
    {
        // Without an owner the call does nothing, so a card created outside a pool is not hidden
        // or destroyed here.
        if (PoolOwner != null)
            PoolOwner.Despawn(gameObject);
    }

    #endregion

    /// <summary>
    /// Sets the parent container.
    /// </summary>
    /// <param name="pParentContainer">Parent container.</param>
    public void SetParentContainer(ShoppingItemViewContainer pParentContainer)
    {
        // The container links this card to its scroll list; GetScrollList returns null until it is
        // set, and the first and last card checks depend on it.
        m_pParentContainer = pParentContainer;
    }

    /// <summary>
    /// Performs actions when clicking on the info button.
    /// </summary>
    protected void OnClickInfo()
    {
        ShoppingInfo pInfo = GetShoppingInfo();
        // Only RESOURCE_TYPE.Cash takes the popup path; FreeCash, CarrierBilling and every other
        // type fall through to the flip path below.
        if (pInfo.GetEnumType().Equals(RESOURCE_TYPE.Cash))
        {
            // The data string "10" matches pack value 10, for which SetShoppingInfo takes its name
            // and image from the coffee view.
            if (pInfo.GetData() == 10.ToString()) // coffee shopping item.
            {
                DorvenexUtility.ShowInfoPopupCoffee(pInfo);
            }
            else
            {
                ShowCashDetail();
            }
        }
        else if (!m_bIsAnimating && !m_bFlipped)
        {
            // Ignored while an animation runs or once flipped, so repeated clicks cannot start a
            // second flip; the list scrolls to this card over 0.3 seconds as the flip begins.
            VelsaniaAudioList.GetInstance().Play("Click_Positive");
            GetScrollList().ScrollToItem((IUIListObject)m_pParentContainer, 0.3f);
            Flip();
        }
    }

    /// <summary>
    /// Shows the cash detail.
    /// </summary>
    protected void ShowCashDetail()
    {
        ShoppingInfo pInfo = GetShoppingInfo();
        if (pInfo == null)
            return;
        // The store product is looked up by the info's current product name; its price feeds the
        // extra-crystal math below.
        StoreProduct pStoreProduct = RenrenorDirect.Store.GetProductByName(GetShoppingInfo().GetCurrentProductName());
        // title.
        string sTitle;
        // The title reuses the card's visible name, or a fixed localized text when there is no
        // name label.
        if (m_labelItemName != null)
        {
            sTitle = m_labelItemName.Text;
        }
        else
        {
            sTitle = Lokaki.GetText(10);
        }
        // extra cristal.
        float yearlyPrice = Mathf.CeilToInt(RenrenorStringExtensions.ToFloat(pStoreProduct.Price, 0.0f));
        int sixmonthCristal = Mathf.CeilToInt(yearlyPrice / m_fGemUnitPrice);
        int extraCristal = pInfo.GetCrystalAmount() - sixmonthCristal;
        int myCristal = pInfo.GetCrystalAmount();
        // Previews the player's cash after buying, for example 250 held plus 600 from the pack
        // gives 850.
        int finalCoin = Player.GetInstance().GetData().GetCash() + myCristal;
        // cash resource name and color.
        RESOURCE_TYPE eCashResource = RESOURCE_TYPE.Cash;
        Color cashColor = DorvenexUtility.GetResourceColor(eCashResource);
        string cashName = cashColor + UtilityScript.GetEnumLokakiText(eCashResource, 0) + "[#]";
        // Message.
        List<string> messages = new List<string>();
        // coin info.
        messages.Add(Lokaki.GetText(1880));
        // free cristal info.
        if (extraCristal > 0 && m_imgLeaf1 != null && m_imgLeaf1.gameObject.activeInHierarchy)
        {
            // The free-crystal line is added only when extra crystals exist and the first leaf is
            // visible.
            messages.Add(Lokaki.GetText(1881));
        }
        // vip info.
        if (WebServiceHandler.ServerDefs.IsVipPlayerEnabled())
        {
            // The VIP line is added only when the server enables VIP players and a VipPopup prefab
            // is found.
            GameObject vipPopup = UIPopupManager.GetPopupPrefab(typeof(VipPopup));
            if (vipPopup != null)
            {
                messages.Add(Lokaki.GetText(1882));
            }
        }
        // join.
        string sMessage = UtilityScript.Join("\n",messages.ToArray());
        // Each placeholder is replaced with a color prefix, the value and the "[#]" suffix; a
        // placeholder absent from the chosen lines is simply left unmatched by Replace.
        sMessage = sMessage.Replace("<Amount>", cashColor + UtilityScript.ThousandFormat((long)myCristal, false) + "[#]")
            .Replace("<FinalAmount>", cashColor + UtilityScript.ThousandFormat((long)finalCoin,false) + "[#]")
            .Replace("<FreeAMount>", cashColor + UtilityScript.ThousandFormat((long)extraCristal, false) + "[#]")
            .Replace("<PackName>", Defs.GUI_LIGHT_YELLOW_COLOR + sTitle + "[#]")
            .Replace("<ResourceName>", cashName);
        // show info.
        DorvenexUtility.ShowInfoPopup(sTitle, Lokaki.GetText(1746), sMessage);
    }

    /// <summary>
    /// Performs actions when the class is clicked on the buying button.
    /// </summary>
    protected void OnClickBuy()
    {
        // m_pBuyLock is created by SetShoppingInfo, so clicks before any info has been set do
        // nothing.
        if (m_pBuyLock != null)
        {
            if (m_pBuyLock.IsLocked())
            {
                Debug.Log("buy is locked.");
            }
            else if (m_pShoppingCoffeeView != null && m_pShoppingCoffeeView.gameObject.activeSelf)
            {
                // An active coffee view means the card shows the coffee pack, so the purchase is a
                // coffee request built from the current info.
                HeroDataController.RequestPurchaseCoffee(new ShoppingCoffeeInfo(this.GetShoppingInfo()));
            }
            else
            {
                // If no shop popup is returned the click is dropped without feedback.
                ShoppingPopup pPopup = UIPopupManager.GetPopup<ShoppingPopup>(false);
                if (pPopup != null)
                    pPopup.OnClickBuy(GetShoppingInfo());
            }
        }
    }

    /// <summary>
    /// Performs action when clicking on the shadow.
    /// </summary>
    /// <param name="ptr">The input information.</param>
    protected void OnInputShadow(ref POINTER_INFO ptr)
    {
        // Only press events count and only while no animation runs, so the shadow cannot start an
        // unflip in the middle of a flip.
        if (ptr.evt == Defs.GUI_PRESS_EVENT && !m_bIsAnimating)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Negative");
            UnFlip();
        }
    }

    /// <summary>
    /// Gets the details transform element.
    /// </summary>
    /// <returns>The transform.</returns>
    public Transform GetDetailsTransform()
    {
        return m_tDetails;
    }

    /// <summary>
    /// Gets the transformation of the game object.
    /// </summary>
    /// <returns>The transformation.</returns>
    public Transform GetTransform()
    {
        // Caches the transform on first use so later calls skip the component lookup.
        if (m_tTransform == null)
            m_tTransform = transform;
        return m_tTransform;
    }

    /// <summary>
    /// Sets this object content.
    /// </summary>
    /// <param name="pInfo">Representing Information.</param>
    public void SetShoppingInfo(ShoppingInfo pInfo)
    {
        // Resets everything the previous info may have left, since pooled cards are reused: tags,
        // day limit, trigger registrations, buy lock, remaining-time and shield labels, image
        // alpha, coffee view, info button and old crystal amount.
        RemoveNewTag();
        RemoveDiscountTag();
        m_pShoppingInfo = pInfo;
        // The buy button receives the info here and again near the end when it is left unlocked.
        m_btnBuyButton.SetShoppingInfo(pInfo);

        // The image path.
        string sImage = null;

        // The text.
        string sName = string.Empty;

        // The index.
        int index = 0;

        // Duration.
        bool bPriceInfo = false;
        // index selects the background state: 0 for buildings, workers and unknown types, 1
        // Thorium, 2 Nano, 3 cash packs, 4 pack 8, and 5 for shields when the background has more
        // than five states; bPriceInfo and bInfoButton drive the duration, amount and info
        // controls.
        bool bInfoButton = false;

        // Check if it can be bought            
        bool bCanBeBought = true;
        // Null means no day-limited countdown; only pack 8 sets a value below.
        m_iRemainingDays = null;

        // Clears this view's trigger events before the shield branch may register the pause
        // handler again.
        RenrenorTriggerManager.RemoveEvent(this);
        // A fresh lock each time drops any pause lock held for the previous item.
        m_pBuyLock = new RenrenorLocker();
        // the shop popup.
        ShoppingPopup pPopup = UIPopupManager.GetPopup<ShoppingPopup>(true);
        // The remaining text.
        if (m_labelRemainingTime != null) m_labelRemainingTime.gameObject.SetActive(false);
        // The shield text
        if (m_labelShieldCooldown != null) m_labelShieldCooldown.gameObject.SetActive(false);
        // the alpha of item picture.
        if (m_imgItemImage != null) m_imgItemImage.SetColorAlpha(1f);
        if (m_pShoppingCoffeeView != null) m_pShoppingCoffeeView.SetShoppingInfo(null);
        // The info button.
        if (m_buttonInfo != null) m_buttonInfo.gameObject.SetActive(false);
        // The old crystal amount.
        SetOldCrystalAmountActive(false);

        // check the discount.(buildings or workers cannt be selled in discounted price.)
        if (pInfo.HasDiscount())
        {
        	// With a promotion running, the discount tag shows only until the promotion is over;
        	// without one, any discount is shown.
        	if(SingletonClass<PromotionsManager>.GetInstance().HasPromotion)
        	{
	        	if(!SingletonClass<PromotionsManager>.GetInstance().IsPromotionOver())
	        	{
					ShowDiscountTag(pInfo.GetDiscount());
	        	}
        	} else {
				ShowDiscountTag(pInfo.GetDiscount());
        	}
        }
        // check the pack offer.
        else if (pInfo.GetOfferData() != null)
        {
            var promotionsManagerInstance = SingletonClass<PromotionsManager>.GetInstance();
            
            var isOfferValid = true;
            
            // An offer counts as invalid once a promotion exists and is over, which removes the
            // tag in the else branch.
            if(promotionsManagerInstance.HasPromotion && promotionsManagerInstance.IsPromotionOver())
            {
                isOfferValid = false;
            }
            
            if (isOfferValid)
            {

                System.Nullable<float> opt_oldPrice = DorvenexUtility.GetPackOldPrice(m_pShoppingInfo);
                // Without an old price there is no saving to show, so the tag is removed.
                if (opt_oldPrice != null)
                {
                    System.Nullable<float> opt_oldPrice2 = DorvenexUtility.GetPackOldPrice(m_pShoppingInfo);
                    float oldPrice = opt_oldPrice2.Value;

                    StoreProduct productInfo = RenrenorDirect.Store.GetProductByName(m_pShoppingInfo.GetCurrentProductName());

                    if (productInfo != null)
                    {
                        // The tag value is the fraction saved: a store price of 4.99 against an
                        // old price of 9.98 gives 0.5, and 1 - 0.5 = 0.5 is shown.
                        float fDiscount = RenrenorStringExtensions.ToFloat(productInfo.Price, 0.0f) / oldPrice;
                        // Setting the promotion flag keeps Update refreshing the countdown for
                        // this card.
                        m_bIsInPromotion = true;
                        ShowDiscountTag(1f - fDiscount);
                    }
                    else
                    {
                        // Without a store product the ratio cannot be computed, so an error is
                        // logged and the tag dropped.
                        Debug.LogError("Has no product with offer!");
                        isOfferValid = false;
                        RemoveDiscountTag();
                    }
                }
                else
                {
                    RemoveDiscountTag();
                }
            }
            else
            {
                RemoveDiscountTag();
            }
        }
        // Crystal Factor.
        else if (pInfo.HasCrystalFactor())
        {
            // Crystal-factor cards reuse the discount tag as a multiplier badge, with the
            // pre-factor crystal count shown beside it.
            ShowDoubleCrystalTag(pInfo.GetCrystalFactor(), pInfo.GetItemPrice());
        }
        else 
        {	            
            RemoveDiscountTag();
        }
        // According to its information.
        if (pInfo.GetEnumType() is BUILDING_TYPE)
        {
            BUILDING_TYPE eType = (BUILDING_TYPE)pInfo.GetEnumType();
            // Building data supplies the required main hall level, build time and description used
            // below.
            UnitData pData = GameDataReader.GetBuildingData(eType).Value;
            sName = DorvenexUtility.BuildingTypeToString(eType);
            bInfoButton = true;

            // Has the main hall that contains the minimum level?
            int iRequiredLevel = pData.GetRequiredAnthillLevel();
            // Below the required main hall level the card is locked with a message naming the main
            // hall and the level, and no price details are shown.
            if (BuildingsInfoManager.GetInstance().GetMainHallLevel(
                false) < iRequiredLevel)
            {
                SetStateText(Lokaki.GetText(68).Replace("<BuildingName>",
                                                                                  DorvenexUtility.BuildingTypeToString(
                                                                                      BUILDING_TYPE.MainHall)).Replace(
                                                                                      "<Level>",
                                                                                      DorvenexUtility.ToLevelFormat(
                                                                                          iRequiredLevel, -1)),
                             Defs.GUI_LIGHT_RED_COLOR);
                bPriceInfo = false;
                bCanBeBought = false;
                m_btnBuyButton.SetLocked(true);
            }
            else
            {
                m_btnBuyButton.SetLocked(false);
                bPriceInfo = true;

                // Is there any other building active?
                if (!BuildingsInfoManager.GetInstance().MayAddBuilding(eType))
                {
                    bCanBeBought = false;
                    // When no more of this building may be added, the message names the main hall
                    // level that raises the limit, or a fixed text when the returned level is -1.
                    int iLevel = DorvenexUtility.GetBuildingNextLimitIncreaseLevel(eType,
                                                                         BuildingsInfoManager.
                                                                             GetInstance().GetMainHallLevel(false));
                    if (iLevel == -1)
                    {
                        SetStateText(Lokaki.GetText(69),
                                     Defs.GUI_LIGHT_RED_COLOR);
                        bPriceInfo = false;
                    }
                    else
                    {
                        SetStateText(
                            Lokaki.GetText(439).Replace(
                                "<BuildingName>",
                                DorvenexUtility.BuildingTypeToString(BUILDING_TYPE.MainHall)).Replace("<Level>",
                                                                                                     DorvenexUtility.
                                                                                                     ToLevelFormat(
                                                                                                         iLevel, -1)),
                            Defs.GUI_LIGHT_RED_COLOR);
                        bPriceInfo = false;
                    }
                }
                else
                {
                    // A null text hides the state label because more of this building can be
                    // added.
                    SetStateText(null, Defs.GUI_LIGHT_RED_COLOR);
                }

                // Set duration text.
                int iDuration = pData.GetBuildTime();
                // Build time is in seconds and converted to ticks before formatting.
                m_labelItemDuration.Text = DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(iDuration));

                // Set amount text.
                m_labelItemAmount.Text = BuildingsInfoManager.GetInstance().GetBuildingQuantityStatus(eType);
            }

            // Is there storage available to buy this building?
            if (bCanBeBought && !HasEnoughStorageSpaceToBuyBuilding(pInfo))
            {
                // Only checked while still buyable; HasEnoughStorageSpaceToBuyBuilding fills
                // m_eCostType and m_iNeededResource, which this message inserts.
                bCanBeBought = false;
                bPriceInfo = false;
                SetStateText(
                    Lokaki.GetText(374).Replace("<Resource>",
                                                                  DorvenexUtility.ResourceTypeToString(
                                                                      m_eCostType)).Replace("<Amount>",
                                                                                           UtilityScript.
                                                                                               ThousandFormat(
                                                                                                   	m_iNeededResource, false)),
                    Defs.GUI_LIGHT_RED_COLOR);
            }

            // Set image.
            if (bCanBeBought)
            {
                // Unbuyable buildings load the image with a "Disabled" suffix, so MainHall becomes
                // MainHallDisabled.
                sImage = eType.ToString();
            }
            else
            {
                sImage = eType.ToString() + "Disabled";
            }
            
            // Set description.
            SetDescription(DorvenexUtility.GetBuildingInfo(eType));
        }
        else if (pInfo.GetEnumType() is RESOURCE_TYPE)
        {
            RESOURCE_TYPE eType = (RESOURCE_TYPE)pInfo.GetEnumType();

            // Buy button.
            if (pInfo.IsRecommended()) { SetPopularTagVisible(true); }
            else { SetPopularTagVisible(false); }

            // AdCash
            if( eType == RESOURCE_TYPE.AdCash )
            {
				// AdCash parses its pack id from the first ';'-separated field but always uses
				// pack type 0 for name and image.
				index = 3;
                string[] sDataSplit = pInfo.GetData().Split(';');
      			int iPackValue = int.Parse(sDataSplit[0]);
                sName = DorvenexUtility.CashTypeToString(0);
                sImage = DorvenexUtility.CashTypeToImagePath(0);    
                SetPackPrice(iPackValue, pInfo);
            }
            // Pak
            else if (eType == RESOURCE_TYPE.Cash || eType == RESOURCE_TYPE.FreeCash || eType == RESOURCE_TYPE.CarrierBilling)
            {
                // The first ';'-separated data field is the pack id, so data starting "8;" yields
                // 8; int.Parse throws if that field is not a number.
                index = 3;
                string[] sDataSplit = pInfo.GetData().Split(';');
                int iPackValue = int.Parse(sDataSplit[0]);
            	
                // Carrier billing names the pack after the device's network operator when one is
                // known; otherwise it uses a fixed text, which is also written to the label at
                // once.
                if (eType == RESOURCE_TYPE.CarrierBilling) {
                    if ( RenrenorDataCollector.GetDeviceInfo().HasCarrierName() ) {
                        sName = Lokaki.GetText( 1807 ).Replace( "<Operator>", RenrenorDataCollector.GetDeviceInfo().CarrierNetworkOperatorName );
                    } else {
                        sName = Lokaki.GetText( 1806 );
                        m_labelItemName.Text = sName;
                    }
                } else { sName = DorvenexUtility.CashTypeToString(iPackValue); }

                sImage = DorvenexUtility.CashTypeToImagePath(iPackValue);
                m_btnBuyButton.SetLocked(false);
            	
                StoreProduct productInfo = RenrenorDirect.Store.GetProductByName(pInfo.GetCurrentProductName());
                // A missing or disabled product makes the card unbuyable and locks its buy button.
                if (productInfo == null || !productInfo.IsEnabled())
                {
                    bCanBeBought = false;
                    m_btnBuyButton.SetLocked(true);
                }

                // Pack price.
                SetPackPrice(iPackValue, pInfo);
                
                // Pack 8 picks a Big or Normal image variant from the popup's double view and
                // builds its state text from starter-pack data.
                if (iPackValue == 8)
                {
                    if (pPopup != null && pPopup.IsUsingDoubleView())
                    {
                        sImage += "Big";
                    }
                    else
                    {
                        sImage += "Normal";
                    }

                    string sText = DorvenexUtility.CashTypeToDescription(iPackValue);
                    // state.
                    index = 4;
                    // color pallet.
                    Color highlightColor = Defs.GUI_LIGHT_YELLOW_COLOR;
                    Color cashColor = DorvenexUtility.GetResourceColor(RESOURCE_TYPE.Cash);
                    // text.
                    string sWorkerName = Lokaki.GetText(389);
                    string sCashName = DorvenexUtility.ResourceTypeToString(RESOURCE_TYPE.Cash);
                    // bonus info.
                    int iBonusAmount = pInfo.GetCrystalAmount();
                    int iWorkerAmount, iDays, iLimitDays;
                    string sPackData;
                    // Parses the info's second data field into a worker count, a duration, a day
                    // limit and extra pack data.
                    DorvenexUtility.GetStarterPackInfo(pInfo.GetData2(), out iWorkerAmount, out iDays, out iLimitDays, out sPackData);
                    // iDays goes through SecondsToTick, so it is treated as seconds: 604800 gives
                    // a TotalDays of 7, printed with no decimals.
                    TimeSpan pSpan = new TimeSpan(DorvenexUtility.SecondsToTick(iDays));
                    string sTime = Lokaki.GetText(18).Replace("<value>", pSpan.TotalDays.ToString("0"));
                    // join string.
                    sText = sText.Replace("<WorkerName>", highlightColor + sWorkerName + "[#]")
                        .Replace("<WorkerAmount>", highlightColor + UtilityScript.ThousandFormat(
                                                                              (long) iWorkerAmount, false) + "[#]")
                        .Replace("<CrystalName>", cashColor + sCashName + "[#]")
                        .Replace("<CrystalAmount>", cashColor + UtilityScript.ThousandFormat(
                                                                              (long) iBonusAmount, false) + "[#]")
                        .Replace("<Time>", highlightColor + sTime + "[#]");
                    // set leftbottom description.
                    SetStateText(sText, Color.white, TextState.PACK);
                    // Storing the limit makes Update keep calling UpdateRemainingTime, which
                    // removes the card from the list once its remaining time goes negative.
                    m_iRemainingDays = iLimitDays;
                    UpdateRemainingTime();
                }
                else if (iPackValue == 9)
                {
                    // In double view pack 9 uses the Mini image and an empty WORKER_IAP state;
                    // otherwise it shows total and remaining days from the worker pack data.
                    if (pPopup.IsUsingDoubleView())
                    {
                        sImage += "Mini";
                    	SetStateText(string.Empty, Color.white, TextState.WORKER_IAP);
                    }
                    else
                    {
                        // state.
                        string sText = DorvenexUtility.CashTypeToDescription(iPackValue);
                        int iDays = 0;
                        string sCashAmount;
                        DorvenexUtility.GetWorkerPackInfo(pInfo.GetData2(), out iDays, out sCashAmount);
                        TimeSpan pRemainingTime = DorvenexUtility.GetPlayerRemainingTimeUntilEventEnd(iDays);
                        sText = sText.Replace("<TotalDay>", iDays.ToString()).Replace("<RemainingDay>",
                                                                                                       ((int)pRemainingTime.TotalDays).ToString());
                        // set leftbottom description.
                        SetStateText(sText, Defs.GUI_LIGHT_YELLOW_COLOR, TextState.WORKER_IAP);
                    }

                }
                else if (iPackValue == 10)
                {
                    // Pack 10 takes its image and name from the coffee view, whose active state
                    // the buy path then detects; the state text and pack aligner are hidden.
                    if (m_pShoppingCoffeeView != null)
                    {
                        m_pShoppingCoffeeView.SetShoppingInfo(pInfo);
                        ShoppingCoffeeInfo pCoffeeInfo = m_pShoppingCoffeeView.GetCoffeeInfo();
                        sImage = pCoffeeInfo.GetTextureName();
                        sName = pCoffeeInfo.GetName();
                    }
                    SetStateText(null, Color.white);
                    if (m_pPackAligner != null) m_pPackAligner.gameObject.SetActive(false);
                }
            }
            else 
            {

                // Thorium and Nano get their own background states; other resource types keep
                // index 0.
                if (eType == RESOURCE_TYPE.Thorium) // Thorium
                {
                    index = 1;
                }
                else if (eType == RESOURCE_TYPE.Nano) // Nano
                {
                    index = 2;
                }
            	
                // pValue.
                float pValue = RenrenorStringExtensions.ToFloat(pInfo.GetData(), 0);

                // Set name.
                sName = Lokaki.GetText(101)
                    .Replace("<ResourceType>", DorvenexUtility.ResourceTypeToString(eType))
                    .Replace("<PackValue>", pValue.ToString("0.%"));
                // Set image.
                int color = 0;
                // The data value picks image variant 0 below 0.3942, 1 below 0.8342 and 2
                // otherwise, so 0.5 on Thorium loads Thorium1.
                if (pValue < 0.3942f) { color = 0; }
                else if (pValue < 0.8342f) { color = 1; }
                else { color = 2; }
                sImage = eType.ToString() + color.ToString();

                // Values under 1 get a leading plus sign; the percent format multiplies by 100, so
                // 0.5 shows as 50 with a percent sign.
                bPriceInfo = false;
                // Set state.
                if (pValue < 1f) { SetStateText("+" + pValue.ToString("0.%"), Color.white, TextState.RESOURCE); }
                else { SetStateText(pValue.ToString("0.%"), Color.white, TextState.RESOURCE); }
                m_btnBuyButton.SetLocked(false);
            }
        }
        else if (pInfo.GetEnumType() is SHOPPING_MISC)
        {
            SHOPPING_MISC eType = (SHOPPING_MISC)pInfo.GetEnumType();
            bPriceInfo = false;
            if (eType == SHOPPING_MISC.Shield)
            {
                // Shield.
                m_btnBuyButton.SetLocked(false);

                // During an active clan war the shield is locked; otherwise the cooldown label is
                // shown when its controller exists and the pause trigger is registered so
                // OnTriggerApplicationPause can lock buying.
                bool bClanWarOngoing = ClanInfoController.Instance != null && ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE;
                string sState;
                Color pStateColor;
                if (bClanWarOngoing)
                {
                    sState = Lokaki.GetText(1074);
                    pStateColor = Defs.GUI_LIGHT_RED_COLOR;
                    m_btnBuyButton.SetLocked(true);
                    bCanBeBought = false;
                }
                else
                {
                    sState = Lokaki.GetText(388);
                    pStateColor = Color.white;

                    if (m_labelShieldCooldown != null && SingletonComponent<ShieldCooldownController>.GetInstance() != null)
                        m_labelShieldCooldown.gameObject.SetActive(true);
                    RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnApplicationPause, OnTriggerApplicationPause);
                }
            	
                SetStateText(sState, pStateColor, TextState.SHIELD);

                index = 0;
                int duration = 0;
                // Data "a;b" picks image suffix a and duration b; plain data is the duration, with
                // priority 3 giving suffix "2", priority 2 giving "1" and anything else "0".
                if (pInfo.GetData().Contains(";"))
                {
                    string[] arData = pInfo.GetData().Split(new char[] { ';' });
                    if (arData.Length >= 2)
                    {
                        sImage = eType.ToString() + arData[0];
                        duration = int.Parse(arData[1]);
                    }
                }
                else
                {
                    duration = int.Parse(pInfo.GetData());
                    if (pInfo.GetPriority() == 3)
                    {
                        sImage = eType.ToString() + "2";
                    }
                    else if (pInfo.GetPriority() == 2)
                    {
                        sImage = eType.ToString() + "1";
                    }
                    else
                    {
                        sImage = eType.ToString() + "0";
                    }
                }

                // Background state 5 is used only when the background sprite defines more than
                // five states; otherwise the shield keeps state 0.
                if (m_imgBackground.States.Length > 5)
                {
                    index = 5;
                }

                // The duration is in seconds: 86400 gives a TotalDays of 1, inserted into the
                // duration text and then into the name.
                TimeSpan sDurationSpan = new TimeSpan(DorvenexUtility.SecondsToTick(duration));
                string sDuration = Lokaki.GetText(18).Replace("<value>",
                                                                                         sDurationSpan.TotalDays.ToString("0"));
                sName = Lokaki.GetText(387).Replace("<Duration>", sDuration);
            }
            else
            {
                // Worker.
                sName = Lokaki.GetText(389);   
                bInfoButton = false;

                // Below Defs.MAX_WORKER the card is unlocked; at or above it the card is locked
                // and shows the Disabled image.
                int i = Player.GetInstance().GetData().GetWorkerAmount();
                if (i < (int) Defs.MAX_WORKER)
                {
                    SetStateText(Lokaki.GetText(390), Color.white, TextState.WORKER);
                    m_btnBuyButton.SetLocked(false);
                    sImage = eType.ToString();         
                }
                else
                {
                    SetStateText(Lokaki.GetText(391), Defs.GUI_LIGHT_RED_COLOR);
                    bCanBeBought = false;
                    m_btnBuyButton.SetLocked(true);
                    sImage = eType.ToString() + "Disabled";
                }
            }
        }
            // ERROR.
        else
        {
            // Unknown enum types fall back to the enum's own name, no image and a fixed red state
            // text; the card cannot be bought though the button stays unlocked.
            sName = pInfo.GetEnumType().ToString();
            sImage = null;
            bPriceInfo = false;
            bInfoButton = false;
            SetStateText("nem tem esse item em", Defs.GUI_LIGHT_RED_COLOR);
            bCanBeBought = false;
            m_btnBuyButton.SetLocked(false);
        }

        // Ativa os textos de quantidade e duração dependo da informação no switch.
        if (m_imgItemDuration != null)
        {
            // The duration, amount and info controls follow the flags set in the branches above;
            // the block runs only when the duration image exists.
            m_imgItemDuration.SetActive(bPriceInfo);
            m_labelItemDuration.gameObject.SetActive(bPriceInfo);
            m_labelItemAmount.gameObject.SetActive(bPriceInfo);
            m_buttonInfo.gameObject.SetActive(bInfoButton);
        }

        // Buy button.
    	if( !m_btnBuyButton.IsLocked() ) m_btnBuyButton.SetShoppingInfo(pInfo);

        // if the popup is lock, can only show the info to focus.
        if (pPopup.IsLockItem())
        {
            // When the popup locks items, only the card whose enum type equals the focus info
            // stays buyable.
            if (!pPopup.GetInfoToFocus().Equals(pInfo.GetEnumType()))
            {
                // disable the info.
                bCanBeBought = false;
            }

        }

        // Visualize as clickable if it can be bought.
        if (bCanBeBought && m_btnBuyButton.MayPurchase())
        {
            // The button shows as normal only when both this card and the buy button allow a
            // purchase.
            m_btnBuyButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
        else
        {
            m_btnBuyButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }

        // Set background image.
        m_imgBackground.SetState(index);

        // Set the name text.
        m_labelItemName.Text = sName;

        // Load the asset image.
        LoadImage(sImage);

        // packs.
        if (m_pShoppingInfo.GetEnumType() is SHOPPING_MISC)
        {
            // Worker cards get their fixed description after the common setup.
            SHOPPING_MISC pMiscType = (SHOPPING_MISC) m_pShoppingInfo.GetEnumType();
            if (pMiscType == SHOPPING_MISC.Worker)
            {
                SetDescription(Lokaki.GetText(390));
            }
        }
        // Refreshes the shield label at once instead of waiting for the next timer tick.
        UpdateShieldRemainingTime();
    }

    /// <summary>
    /// Gets the shopping information representing this item.
    /// </summary>
    /// <returns>The shopping information.</returns>
    public ShoppingInfo GetShoppingInfo()
    {
        return m_pShoppingInfo;
    }
    /// <summary>
    /// Gets the buy button.
    /// </summary>
    /// <returns>The buy button.</returns>
    public ShoppingBuyButton GetBuyButton()
    {
        return m_btnBuyButton;
    }

    /// <summary>
    /// Sets the state text.
    /// </summary>
    /// <param name="sText">Text.</param>
    /// <param name="cColor">Color.</param>
    /// <param name="pState">Text state.</param>
    protected void SetStateText(string sText, Color cColor, TextState pState = TextState.NORMAL)
    {
        // Position.
        Vector3 vPosition = m_labelItemState.transform.localPosition;
        // Each state sets a local position and character scale, and the scale decides which of the
        // two labels receives the text.
        float fSize = 1.0f;
        // text type.
        if (pState == TextState.RESOURCE)
        {
            // RESOURCE text goes to the big label at (16, -6) with the cash amount and crystal
            // icon hidden.
            fSize = 1.5f;
            vPosition.x = 16f;
            vPosition.y = -6f;
            m_labelCashAmount.Text = string.Empty;
            m_labelCashAmount.gameObject.SetActive(false);
            m_imgCrystal.gameObject.SetActive(false);
        }
        else if (pState == TextState.CASH)
        {
            fSize = 1.0f;
            // CASH places the label at (46, 17) and shows the cash amount label and crystal icon
            // next to it.
            vPosition.x = 46f;
            vPosition.y = 17f;
            m_labelCashAmount.gameObject.SetActive(true);
            m_imgCrystal.gameObject.SetActive(true);
        }
        else if (pState == TextState.PACK)
        {
            vPosition.x = 0;
            // PACK text is centered horizontally, at y 20 in double view and 29 otherwise.
            ShoppingPopup pPopup = UIPopupManager.GetPopup<ShoppingPopup>(true);
            if (pPopup != null && pPopup.IsUsingDoubleView())
            {
                vPosition.y = 20f;
            }
            else
            {
                vPosition.y = 29f;
            }
            m_labelCashAmount.gameObject.SetActive(false);
            m_imgCrystal.gameObject.SetActive(false);
        }
        else if (pState == TextState.WORKER_IAP)
        {
			vPosition.x = 0;
			vPosition.y = 0;
        	fSize = 0.85f;
            m_labelCashAmount.gameObject.SetActive(false);
            m_imgCrystal.gameObject.SetActive(false);
        }
        else
        {
            // timer.
            if (pState == TextState.SHIELD || pState == TextState.WORKER)
            {
                // Shield and worker texts use a smaller 0.75 scale at the origin.
                fSize = 0.75f;
            }
            else
            {
                fSize = 1.0f;
            }
            vPosition.x = 0f;
            vPosition.y = 0f;
            m_labelCashAmount.Text = string.Empty;
            m_labelCashAmount.gameObject.SetActive(false);
            m_imgCrystal.gameObject.SetActive(false);
        }

        SpriteText target;
        // A scale above 1 selects the big label and hides the regular one; otherwise the regular
        // label is used and the big one hidden, so the two are never left both active by this
        // call.
        if (fSize > 1.0f)
        {
            target = m_labelItemStateBig;
            m_labelItemState.gameObject.SetActive(false);
        }
        else
        {
            target = m_labelItemState;
            m_labelItemStateBig.gameObject.SetActive(false);
        }
        // Empty or null text hides the target; CASH text is skipped while HidesLeaf is true,
        // leaving the label's previous text and active state as they were, though its position is
        // still set.
        if (!string.IsNullOrEmpty(sText))
        {
            // the leaf because of its .nl, is affecting to the style.
            if (HidesLeaf() && pState == TextState.CASH){}
            else
            {
                target.gameObject.SetActive(true);
                // color.
                target.SetColor(cColor);
                // Set text.
                target.Text = sText;
                // Set character size.
                target.SetCharacterScale(fSize);
            }
        }
        else
            target.gameObject.SetActive(false);
        // Set the position the text label.
        target.transform.localPosition = vPosition;
    }

    /// <summary>
    /// Loads the image asset to this item.
    /// </summary>
    /// <param name="sImage">The image name.</param>
    protected void LoadImage(string sImage)
    {
    	// Do not reload if it's already set this image.
        if (sImage == m_sLatestLoadedImageName)
            return;
        // The name is cached before loading, so when a load fails and retries with "NotFound", a
        // failing "NotFound" stops at the equality check instead of recursing again.
        m_sLatestLoadedImageName = sImage;

        if (sImage == null)
        {
            // Disable the object holding the image of the item.
            m_imgItemImage.UnloadAssetTexture();
            m_imgItemImage.gameObject.SetActive(false);
        }
        else
        {
        	string sResourceImage = IMAGES_PATH + sImage;
        	// Both the bundle texture and the path under IMAGES_PATH go to LoadAssetTexture, whose
        	// result decides whether the image is shown or the NotFound image is tried.
        	var pTexture2D = DorvenexBundles.Load<Texture2D>(DorvenexBundles.BUNDLES.ShoppingItem, sImage);
            if (m_imgItemImage.LoadAssetTexture(sResourceImage, pTexture2D))
            {
                m_imgItemImage.gameObject.SetActive(true);
            }
            else
            {
                LoadImage("NotFound"); // Image not found default.
            }
        }
    }

    /// <summary>
    /// Sets the text in the description.
    /// </summary>
    /// <param name="sText">Text.</param>
    protected void SetDescription( string sText )
    {
        if (m_labelItemDescription == null)
            return;
        // Empty text both clears and hides the label, and text is only reassigned when it differs
        // from the current one.
        if( string.IsNullOrEmpty(sText) )
        {
            if( m_labelItemDescription.Text != string.Empty )
            {
                m_labelItemDescription.Text = string.Empty;
            }
            m_labelItemDescription.gameObject.SetActive(false);
        }
        else
        {
            m_labelItemDescription.gameObject.SetActive(true);
            if( m_labelItemDescription.Text != sText )
            {
                m_labelItemDescription.Text = sText;
            }
        }
    }
    #endregion

    /// <summary>
    /// Locks this item input from the global.
    /// </summary>
    /// <param name="bLock">If it should be locked.</param>
    public void SetLockInput(bool bLock)
    {
        // Without a backgrounds pool nothing is locked or released.
        SpawnPool poolBackgrounds = UIPopupManager.GetInstance().GetBackgroundsPool();
        if (poolBackgrounds == null)
            return;

        if (bLock)
        {
            // Only one shadow exists per card; a second lock call while one is spawned does
            // nothing.
            if (m_pShadow == null)
            {
                m_pShadow = poolBackgrounds.Spawn<AutoSpriteControlBase>();
                if (m_pShadow != null)
                {
                    // The shadow is fully transparent, parented to the card's parent and placed at
                    // the card's world position shifted -19 on z; its press handler unflips the
                    // card.
                    m_pShadow.SetColorAlpha(0f);
                    m_pShadow.transform.parent = transform.parent;
                Vector3 position = GetTransform().TransformPoint(Vector3.zero);
                    position.z += -19f;
                    m_pShadow.transform.position = position;
                    m_pShadow.AddInputDelegate(OnInputShadow);
                }
            }
        }
        else
        {
            if (m_pShadow != null)
            {
                // The delegate is removed before the shadow goes back to the pool so a reused
                // shadow does not call back into this card.
                m_pShadow.RemoveInputDelegate(OnInputShadow);
                poolBackgrounds.Despawn(m_pShadow.gameObject);
                m_pShadow = null;
            }
        }
    }

    #region Animations

    // Setup the animation card information.
    private void SetupCardInformation(EZAnimation anim)
    {
        // decide the information from its position.
        if (m_bFlipped)
            SetCardBackInformation();
        else
            SetCardFrontInformation();

        // enlarge.
        FlipEnlarge();
    }

    // Sets the card on the expanded position.
    private void SetCardFrontInformation()
    {
        // Restores the front layout: start positions and scales, details visible, description
        // hidden, and the new and discount tags re-shown only when their flags are set.
        if (m_imgBackgroundFlipped != null)
            m_imgBackgroundFlipped.SetSizeScale(Vector2.one);

        // title smaller and go up.
        m_labelItemName.GetTransform().localPosition = m_labelItemName.GetStartPosition();

        // Icon biggen.
        m_imgItemImage.SetSizeScale(m_imgItemImage.GetStartSizeScale());
        m_imgItemImage.GetTransform().localPosition = m_imgItemImage.GetStartPosition();
        // enable the description.
        if (m_labelItemDescription != null)
            m_labelItemDescription.gameObject.SetActive(false);
        // disable the price.
        m_tDetails.gameObject.SetActive(true);
        if (m_tDescription != null)
            m_tDescription.gameObject.SetActive(false);

        // some notification can isaplmost be seen again.
        if (m_newTag != null && m_bIsNew)
            m_newTag.SetActive(true);
        if (m_discountTag != null && m_bHasDiscount)
        {
            m_discountTag.SetActive(true);
            if (m_discountCrystalIcon != null) m_discountCrystalIcon.SetActive(false);
        }
    }

    // Sets the card on the expanded position.
    private void SetCardBackInformation()
    {
        // The back layout enlarges the flipped background to 1.4 by 1.2, lifts the title by 20,
        // shrinks the icon to 0.75, centers it 40 higher, hides details and shows the description;
        // the tags are hidden but their flags kept.
        if (m_imgBackgroundFlipped != null)
            m_imgBackgroundFlipped.SetSizeScale(new Vector2(1.4f, 1.2f));
        // title smaller and go up.
        Vector3 vNewPosition = m_labelItemName.GetStartPosition();
        vNewPosition.y += 20;
        m_labelItemName.transform.localPosition = vNewPosition;

        // Icon smaller.
        m_imgItemImage.SetSizeScale(m_imgItemImage.GetStartSizeScale() * 0.75f);
        vNewPosition = m_imgItemImage.GetStartPosition();
        vNewPosition.x = 0;
        vNewPosition.y += 40;
        m_imgItemImage.GetTransform().localPosition = vNewPosition;
        // disable the price.
        m_tDetails.gameObject.SetActive(false);
        // some notification should not be seen.
        if (m_tDescription != null) m_tDescription.gameObject.SetActive(true);
        // enable the description.
        if (m_labelItemDescription != null) m_labelItemDescription.gameObject.SetActive(true);
        if (m_newTag != null) m_newTag.SetActive(false);
        if (m_discountTag != null)
        {
            m_discountTag.SetActive(false);
            if (m_discountCrystalIcon != null) m_discountCrystalIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Flip game object to shrink
    /// </summary>
    /// <param name="delOnEnd">delegate when the animation is done.</param>
    protected void FlipShrink(EZAnimation.CompletionDelegate delOnEnd)
    {
        // Scales the card's x to zero over 0.25 seconds; delOnEnd runs with the card edge-on,
        // which is when SetupCardInformation swaps its content.
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.By, Vector3.one, new Vector3(0, 1, 1),
                                 EZAnimation.linear, 0.25f, 0f, null, delOnEnd);
    }

    /// <summary>
    /// Flip game object to enlarge.
    /// </summary>
    protected void FlipEnlarge()
    {
        // When unflipping, the first card, or the last card in a list of more than two, moves back
        // to the x saved by GetOutFromTheCorner; the conditions match those in Flip, so the
        // earlier flip recorded that x.
        if (!m_bFlipped)
        {
            if (IsFirstCard())
            {
                BackToCorner();
            }
            else if (IsLastCard())
            {
                if (GetScrollList().Count > 2) // No corner if there are only two centers.
                    BackToCorner();
            }
        }

        // Scales back to one over 0.25 seconds and finishes in SetAnimationFinished.
        AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, Vector3.one,
                                 EZAnimation.linear, 0.25f, 0f, null, SetAnimationFinished);
    }

    // Deslocate the card on the first and last.
    private void GetOutFromTheCorner()
    {
        // Get the original position.
        m_fOringialPositionX = GetTransform().localPosition.x;

        // Which direction.
        float positionX;
        // The original x is saved first for BackToCorner; the first card targets x plus TO_CENTER
        // and the last card x minus it, so a first card at x 10 targets 150.
        if (IsFirstCard())
        {
            positionX = GetTransform().localPosition.x + TO_CENTER;
        }
        else if (IsLastCard())
        {
            positionX = GetTransform().localPosition.x - TO_CENTER;
        }
        else
        {
            positionX = GetTransform().localPosition.x;
        }

        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.By, GetTransform().localPosition,
                           new Vector3(positionX,
                                       GetTransform().localPosition.y,
                                       GetTransform().localPosition.z), EZAnimation.linear, 0.15f, 0f, null,
                           FlipAfterCenter);
    }

    // Do a flip shrink after the card get out from the corner.
    private void FlipAfterCenter(EZAnimation anim)
    {
        // Chained after the move so the shrink only starts once the card has left the corner.
        FlipShrink(SetupCardInformation);
    }

    // Set the card back on the corner.
    private void BackToCorner()
    {
        // Returns to the saved x with z 0 over 0.15 seconds, ending in SetAnimationFinished.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.By, GetTransform().localPosition,
                           new Vector3(m_fOringialPositionX,
                                       GetTransform().localPosition.y,
                                       0f), EZAnimation.linear, 0.15f, 0f, null, SetAnimationFinished);
    }

    // Sets the animation as finished.
    private void SetAnimationFinished(EZAnimation anim)
    {
        // Clears the animating flag; after an unflip it also resets z to 0 and releases the
        // shadow, while a flipped card keeps its front layer and shadow.
        m_bIsAnimating = false;
        if (!m_bFlipped)
        {
            GetTransform().localPosition = new Vector3(GetTransform().localPosition.x, GetTransform().localPosition.y, 0);
            SetLockInput(false);
        }
    }

    /// <summary>
    /// Elevates this item to the proper animation effect.
    /// </summary>
    private void Flip()
    {
        // Set as animating.
        m_bIsAnimating = true;
        // Set before anything animates so clicks during the flip are ignored and
        // SetupCardInformation builds the back layout; the card is then raised to FRONTIER_LAYER
        // on z.
        m_bFlipped = true;

        // Disable the input into the shadow.
        SetLockInput(true);

        // Bring this card to front.
        GetTransform().localPosition = new Vector3(GetTransform().localPosition.x, GetTransform().localPosition.y,
                                                    FRONTIER_LAYER);

        // Performs the animation steps.
        if (IsFirstCard())
        {
            GetOutFromTheCorner();
        }
        else if (IsLastCard())
        {
            // With only two items the last card flips in place, the same count rule FlipEnlarge
            // uses when moving it back.
            if (GetScrollList().Count > 2) // No corner if there are only two centers.
                GetOutFromTheCorner();
            else
                FlipShrink(SetupCardInformation);
        }
        else
        {
            FlipShrink(SetupCardInformation);
        }
    }


    /// <summary>
    /// Flips this item into the back side.
    /// </summary>
    private void UnFlip()
    {
        // Set as animating.
        m_bIsAnimating = true;
        // UnFlip shrinks in place; any move back to the corner happens in FlipEnlarge after the
        // front content is restored.
        m_bFlipped = false;

        // Performs the animation steps.
        FlipShrink(SetupCardInformation);
    }

    #endregion

    #region Validations

    // check if it has enough storage space.
    private bool HasEnoughStorageSpaceToBuyBuilding(ShoppingInfo pInfo)
    {
        // The cost type is reset before GetDataPrice fills it with the building's resource and its
        // price after the info's final price factor.
        m_eCostType = RESOURCE_TYPE.Undefined;

        BUILDING_TYPE pType = (BUILDING_TYPE) pInfo.GetEnumType();
        UnitData pData = GameDataReader.GetBuildingData(pType).Value;
        int iCapacity = 0;
        int iPrice;
        DorvenexUtility.GetDataPrice(out iPrice, out m_eCostType, pData, DorvenexUtility.GetShoppingInfoFinalPriceFactor(pInfo));

        // Only Thorium and Nano have capacities here; any other cost type leaves capacity at 0, so
        // only a price of 0 or less passes.
        if (m_eCostType == RESOURCE_TYPE.Thorium)
        {
            iCapacity = Player.GetInstance().GetData().GetMaximumThorium();
        }
        else if (m_eCostType == RESOURCE_TYPE.Nano)
        {
            iCapacity = Player.GetInstance().GetData().GetMaximumNano();
        }
        if (iCapacity >= iPrice)
        {
            return true;
        }
        else
        {
            // The shortfall is stored for the storage message: a price of 5000 against a capacity
            // of 3000 stores 2000 and returns false.
            m_iNeededResource = iPrice - iCapacity;
            return false;
        }
    }

    // Set the pack price.
    private void SetPackPrice(int iPackId, ShoppingInfo pInfo)
    {
        // Negative pack ids hide the state label and aligner and show a fixed localized price
        // text.
        if( iPackId < 0 )
        {
            m_labelItemState.gameObject.SetActive(false);
            m_pPackAligner.gameObject.SetActive(false);
            m_btnBuyButton.SetFinalPrice(Lokaki.GetText(1139));
            return;
        }

        StoreProduct productInfo = RenrenorDirect.Store.GetProductByName(pInfo.GetCurrentProductName());
        // A missing or disabled product clears the state, cash and price texts and stops before
        // any crystal math.
        if (productInfo == null || !productInfo.IsEnabled())
        {
            m_labelItemState.Text = string.Empty;
            m_labelCashAmount.Text = string.Empty;
            m_btnBuyButton.SetFinalPrice(string.Empty);
            return;
        }

        RESOURCE_TYPE ePackType = (RESOURCE_TYPE)pInfo.GetEnumType();
        string sExtraCashLabel = string.Empty;

        // Carrier billing hides the state text and aligner and shows a fixed localized price text
        // instead of a store price.
        if( ePackType == RESOURCE_TYPE.CarrierBilling ) {
            m_labelItemState.gameObject.SetActive( false );
            m_pPackAligner.gameObject.SetActive( false );
            m_labelItemState.Text = string.Empty;
            m_btnBuyButton.SetFinalPrice( Lokaki.GetText( 1805 ) );
            return;
        }
        // Get pack cash information.
        float yearlyPrice = Mathf.CeilToInt(RenrenorStringExtensions.ToFloat(productInfo.Price, 0.0f));
        if (iPackId == 0)
        {
            int itemPrice = pInfo.GetItemPrice();
            // Pack 0 defines the shared gem unit price from its rounded store price and item
            // price, for example 1 / 100 = 0.01; other packs only read the static field, so their
            // math depends on pack 0 having been priced first.
            m_fGemUnitPrice = yearlyPrice / itemPrice;
        }
        // Crystals the rounded price buys at that unit price: 5 / 0.01 = 500, so a 600-crystal
        // pack shows an extra of 100, and no extra label when the difference is 0 or less.
        int sixmonthCristal = Mathf.CeilToInt(yearlyPrice / m_fGemUnitPrice);
        int extraCristal = pInfo.GetCrystalAmount() - sixmonthCristal;

        // Set the extra cash label.
        if (extraCristal > 0)
        {
            sExtraCashLabel = Lokaki.GetText(410).Replace("<Amount>", UtilityScript.ThousandFormat((long)extraCristal,false));

        }
        else
        {
            sExtraCashLabel = string.Empty;
        }
        m_labelCashAmount.Text = pInfo.GetCrystalAmount().ToString();
        // Any priced pack shows the info button, which OnClickInfo turns into the cash detail or
        // coffee popup.
        if (m_buttonInfo != null) m_buttonInfo.gameObject.SetActive(true);

        // Set the cash label.
        if ((iPackId == 9) ||
            (iPackId == 10))
        {
            // do nothing.
        }
        else
        {
            // Packs 9 and 10 keep the state text SetShoppingInfo gives them; the others show the
            // extra-crystal label in the CASH layout.
            SetStateText(sExtraCashLabel, Defs.GUI_STRONG_YELLOW_COLOR, TextState.CASH);
        }
        // Center the text object.
        CenterThePackAmount();

        // Set the Store price label.
        float originalPrice = RenrenorStringExtensions.ToFloat(productInfo.Price, 0.0f);
        string formattedPrice = productInfo.GetFormattedPrice();
        // The formatted store price is shown as the final price; an original price is only added
        // below when a discount or offer supplies one.
        m_btnBuyButton.SetFinalPrice(formattedPrice);
        
        System.Nullable<float> opt_originalPrice;
        opt_originalPrice = null;
        if (pInfo.HasDiscount())
        {
            // With a discount the original price is the store price divided by the final price
            // factor, so 2.99 / 0.5 = 5.98; offers use the pack's old price instead.
            opt_originalPrice = originalPrice / DorvenexUtility.GetShoppingInfoFinalPriceFactor(pInfo);
        }
        else if (pInfo.GetOfferData() != null)
        {
            System.Nullable<float> opt_oldPrice = DorvenexUtility.GetPackOldPrice(m_pShoppingInfo);
            if (opt_oldPrice != null)
            {
                opt_originalPrice = opt_oldPrice.Value;
            }
        }
        if (opt_originalPrice != null)
        {
            string formattedOriginalPrice = productInfo.CurrencySymbol + UtilityScript.DecimalFormat(opt_originalPrice.Value);
            // The currency symbol is prefixed and "US$" shortened to "$" before display.
            formattedOriginalPrice = formattedOriginalPrice.Replace("US$", "$");
            m_btnBuyButton.SetOriginalPrice(formattedOriginalPrice);
        }
     
    }

    // Center the pack amount.
    private void CenterThePackAmount()
    {
        if (m_pPackAligner != null)
        {
            // Skipped when no aligner is assigned.
            m_pPackAligner.UpdatePosition();
        }
    }

    #endregion

    #region notifications

    /// <summary>
    /// Shows new notification.
    /// </summary>
    public void ShowNewTag()
    {
        if (m_newTag != null)
        {
            m_newTag.SetActive(true);
            // The flag lets SetCardFrontInformation re-show the tag after a flip; without the tag
            // object nothing changes, flag included.
            m_bIsNew = true;
        }
    }

    /// <summary>
    /// Removes the new tag notification.
    /// </summary>
    public void RemoveNewTag()
    {
        if (m_newTag != null)
        {
            m_newTag.gameObject.SetActive(false);
            m_bIsNew = false;
        }
    }

    /// <summary>
    /// Shows the dicount notification.
    /// </summary>
    /// <param name="fDiscount">Discount.</param>
    public void ShowDiscountTag(float fDiscount)
    {
        if (m_discountTag != null)
        {
            // The label's Value takes the discount fraction, such as 0.5; the crystal icon is
            // hidden because it belongs to the multiplier badge.
            m_labelDiscountAmount.Value = fDiscount;
            m_discountTag.SetActive(true);
            if (m_discountCrystalIcon != null) m_discountCrystalIcon.SetActive(false);
            m_bHasDiscount = true;
        }
    }

    /// <summary>
    /// Shows the double crystal.
    /// </summary>
    /// <param name="fFactor">Crystal factor.</param>
    /// <param name="iOldValue">Old crystal amount.</param>
    public void ShowDoubleCrystalTag(float fFactor, int iOldValue)
    {
        if (m_discountTag != null)
        {
            // Crystal number.
            string fDiscount = fFactor.ToString("F1");
            // The factor is printed with one decimal, every ".0" removed and "x" appended, so 2.0
            // becomes "2x" and 1.5 stays "1.5x".
            fDiscount = fDiscount.Contains(".0") ? fDiscount.Replace(".0", string.Empty) : fDiscount;
            fDiscount += "x";
            m_labelDiscountAmount.Text = fDiscount;
            // Show.
            m_discountTag.SetActive(true);
            if (m_discountCrystalIcon != null) m_discountCrystalIcon.SetActive(true);
            // The pre-factor crystal count is shown beside the badge.
            SetOldCrystalAmountActive(true, iOldValue.ToString());
            m_bHasDiscount = true;
        }
    }
    /// <summary>
    /// Sets the old crystal text amount visible.
    /// </summary>
    /// <param name="bActive">If visible.</param>
    /// <param name="sText">Text.</param>
    public void SetOldCrystalAmountActive(bool bActive, string sText = "")
    {
        if (m_pOldCrystalAmount != null)
        {
            // Text is set together with visibility, so hiding with no text clears the label to an
            // empty string.
            m_pOldCrystalAmount.SetActive(bActive);
            m_labelOldCrystalAmount.Text = sText;
        }
    }

    /// <summary>
    /// Removes the discount notification.
    /// </summary>
    public void RemoveDiscountTag()
    {
        if (m_discountTag != null)
        {
            // The crystal icon and old crystal amount are left as they are; SetShoppingInfo hides
            // the old amount separately.
            m_discountTag.SetActive(false);
            m_bHasDiscount = false;
        }
    }

    /// <summary>
    /// Sets the popular tag visible.
    /// </summary>
    /// <param name="bVisible">If is visible.</param>
    public void SetPopularTagVisible(bool bVisible)
    {
        if (m_pPopularTag != null) m_pPopularTag.SetActive(bVisible);
    }

    #endregion

    #region Validations

    // Its the first card?
    protected bool IsFirstCard()
    {
        // Compares by reference against the list's first item.
        return GetScrollList().GetItem(0) == m_pParentContainer;
    }

    // Its the last card?
    protected bool IsLastCard()
    {
        // The last item sits at index Count - 1.
        return GetScrollList().GetItem(GetScrollList().Count - 1) == m_pParentContainer;
    }

    /// <summary>
    /// Gets the scroll list.
    /// </summary>
    /// <returns>The scroll list.</returns>
    public UIScrollList GetScrollList()
    {
        if (m_pParentContainer != null)
            return m_pParentContainer.GetScrollList();
        return null;
    }

    // check if it hidesleaf.
    protected bool HidesLeaf(){
        // Only the GB publisher hides the leaf, unless the server theme config name contains
        // "showleaf" in any letter case; every other publisher returns false.
        if(WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.GB)
        {
            if (WebServiceHandler.GetInstance().m_ServerDefs != null)
            {
                string sTheme = WebServiceHandler.GetInstance().m_ServerDefs.GetThemeConfigName();
                if (!string.IsNullOrEmpty(sTheme) && sTheme.ToLowerInvariant().Contains("showleaf"))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    #endregion

    // Updates the remaining time.
    protected void UpdateRemainingTime()
    {
        // Does nothing when the card has no remaining-time label.
        if (m_labelRemainingTime == null)
            return;
        // remianing time for limited amount item.
        if( m_iRemainingDays != null )
        {
            int remainingDays = (int)m_iRemainingDays;

            // A negative day limit shows nothing; otherwise the time left until the player's event
            // end is shown, and once it turns negative the parent container removes the card from
            // the list.
            if( remainingDays >= 0 )
            {
                TimeSpan remainingTime = DorvenexUtility.GetPlayerRemainingTimeUntilEventEnd(remainingDays);
                if( remainingTime.Ticks >= 0 )
                {
                    m_labelRemainingTime.gameObject.SetActive(true);
                    string sRemainingTime = DorvenexUtility.ToDateFormat(remainingTime.Ticks,3,true);
                    m_labelRemainingTime.Text = sRemainingTime;
                }
                else
                {
                    m_pParentContainer.RemoveFromList();
                }
            }
        }
        // remianing time for timed promotive pack.
        else if (!string.IsNullOrEmpty(m_pShoppingInfo.GetOfferData()) || m_pShoppingInfo.HasDiscount())
        {
			// Hide remaining time for everything exept Gems
            if (m_btnBuyButton.controlState == UIButton.CONTROL_STATE.DISABLED)
            {
                // A disabled buy button leaves the label as it is, without showing the sale
                // countdown.
                return;
            }

            debug.log(debug.cat.Shopping, "Buy Locked:" + m_btnBuyButton.IsLocked());
            debug.log(debug.cat.Shopping, "Btn Section:" + m_pShoppingInfo.GetShoppingSection());
	    	debug.log(debug.cat.Shopping, "We have some ABTEST HERE");
	        // While the sale runs, non-Cash cards hide their state label and the label shows the
	        // sales end ticks minus the server time.
	        if(!SingletonClass<PromotionsManager>.GetInstance().IsPromotionOver())
	        {
				if(!m_pShoppingInfo.GetEnumType().Equals(RESOURCE_TYPE.Cash))
				{
					m_labelItemState.gameObject.SetActive(false);
				}

                m_labelRemainingTime.gameObject.SetActive(true);
                m_labelRemainingTime.Text = DorvenexUtility.ToDateFormat(SingletonClass<PromotionsManager>.GetInstance().SalesEndDate.Value.Ticks - DorvenexUtility.GetServerTime(),false,0,false);
                m_bIsInPromotion = true;
            }
	        else
	        {
                debug.log(debug.cat.Shopping, "End date is: " + SingletonClass<PromotionsManager>.GetInstance().SalesEndDate);
	        	m_labelRemainingTime.gameObject.SetActive(false);
                // The flag is cleared before OnPromotionEnded, so only the first tick after the
                // sale ends re-runs SetShoppingInfo, which then sees the promotion over.
                if (m_bIsInPromotion)
                {
                    m_bIsInPromotion = false;
                    OnPromotionEnded();
                }
            }
        }
    }

    // The pack has used its time to be bought.
    protected void OnPromotionEnded()
    {
        // lets show the original price but it has no discount....
        SetShoppingInfo(GetShoppingInfo());
    }

    /// <summary>
    /// Runs only while the shield cooldown label is active; during a cooldown it shows the
    /// remaining ticks, disables buying and dims the image to 0.25 alpha, otherwise it shows the
    /// full cooldown length and enables buying.
    /// </summary>
    protected void UpdateShieldRemainingTime()
    {
        if (m_labelShieldCooldown != null && m_labelShieldCooldown.gameObject.activeSelf)
        {
            if (m_pShoppingInfo.GetEnumType().Equals(SHOPPING_MISC.Shield)
                && m_pShoppingInfo != null
                && SingletonComponent<ShieldCooldownController>.GetInstance() != null)
            {
                // Cooldown data is looked up per shopping info; null data leaves the label
                // unchanged.
                ShieldCooldownData pData = SingletonComponent<ShieldCooldownController>.GetInstance().GetShieldData(m_pShoppingInfo);
                if (pData != null)
                {
                    string sTime;
                    long lTime;
                    bool bBuyable;
                    if (pData.IsInCooldown())
                    {
                        sTime = Lokaki.GetText(1793);
                        lTime = pData.GetRemainingTick();
                        bBuyable = false;
                    }
                    else
                    {
                        sTime = Lokaki.GetText(1792);
                        lTime = pData.GetCooldownDuration();
                        bBuyable = true;
                    }
                    sTime = sTime.Replace("<Time>", DorvenexUtility.ToDateFormat(lTime,false,2,true));
                    m_labelShieldCooldown.Text = sTime;
                    if (m_btnBuyButton != null)
                    {
                        m_btnBuyButton.SetControlEnabled(bBuyable);
                        if (bBuyable)
                        {
                            m_imgItemImage.SetColorAlpha(1f);
                        }
                        else
                        {
                            m_imgItemImage.SetColorAlpha(.25f);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when the application turns pause.
    /// </summary>
    protected void OnTriggerApplicationPause(RenrenorTriggerEvent pEvent)
    {
        // The first trigger parameter says whether the app is pausing; the shared
        // "ApplicationPause" key pairs the lock with its unlock, and OnClickBuy refuses purchases
        // while it is held.
        bool bIsPause = pEvent.GetParam<bool>(0);
        if (m_pBuyLock != null)
        {
            if (bIsPause)
            {
                m_pBuyLock.Lock("ApplicationPause");
            }
            else
            {
                m_pBuyLock.Unlock("ApplicationPause", false);
            }
        }
    }

    /// <summary>
    /// Static, so one value is shared by every card; written only when pricing pack 0 and read by
    /// SetPackPrice and ShowCashDetail.
    /// </summary>
    private static float m_fGemUnitPrice;

}

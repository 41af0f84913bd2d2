/*
 * Shows a small coffee shop for the selected hero and handles buying from it. On wake each view
 * slot is filled with a shop entry and the hero's info. Clicking buy either requests the purchase
 * directly or first opens a confirmation priced in cash. A trigger event that reports the result
 * closes the popup when the purchase succeeded; the subscription is added after wake and removed
 * on close.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using BestHTTP.JSON;

public class CoffeePurchasePopup : DorvenexPopupBase {

    /// <summary>
    /// Slot i is paired with entry i of GetShopInfo.
    /// </summary>
    [SerializeField] protected ShoppingCoffeeView[] m_vShoppingCoffeeView;

    protected Transform m_tTitle;

    protected string m_sText;

    protected override void OnWake() {
        base.OnWake();

        ReloadCoffeeItems();
    }

    protected override void AfterWake() {
        base.AfterWake();

        // OnHeroCoffeeBought listens for purchase results until OnClose removes this popup's
        // events.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroCoffeeBought, OnHeroCoffeeBought);
    }

    protected override void OnClose() {

        RenrenorTriggerManager.RemoveEvent(this);

        base.OnClose();
      
    }

    protected override void OnSleep() {
        base.OnSleep();
      
    }

    protected override void DoShowAnimation() {     
        DoShowAnimationTranslate();
    }

    protected override void DoHideAnimation() {      
        DoHideAnimationTranslate();
    }

    public void ReloadCoffeeItems()
    {
        ShoppingInfo[] aShopInfo = GetShopInfo();
        HeroType eHeroType = DorvenexUtility.GetSelectedHero();
        HeroInfo pHeroInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHeroType);

        for (int i = 0; i < m_vShoppingCoffeeView.Length; i++)
        {
            ShoppingCoffeeView pView = m_vShoppingCoffeeView[i];
            if(pView != null)
            {
                // View 0 receives the cash-priced entry and view 1 the coffee-priced one.
                pView.SetShoppingInfo(aShopInfo[i]);
                pView.SetHeroInfo(pHeroInfo);
            }
        }
    }

    public ShoppingInfo[] GetShopInfo() {
        ShoppingInfo[] allInfos = new ShoppingInfo[2];

        ShoppingInfo pInfoIAP = GameDataReader.GetShoppingInfo(RESOURCE_TYPE.Cash, 10);
        allInfos[0] = pInfoIAP;

        ShoppingInfo pInfoHC = GameDataReader.GetShoppingInfo(RESOURCE_TYPE.Coffee, 0);
        allInfos[1] = pInfoHC;

        return allInfos;
    }

    public void OnClickCoffeeBuy(ShoppingCoffeeView pCoffeView) {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        // The click sound plays even when there is nothing to buy.
        if (pCoffeView != null && pCoffeView.GetCoffeeInfo() != null)
        {
            TryPurchaseCoffee(pCoffeView.GetCoffeeInfo());
        }
        
    }

    public void OnClickCoffeeInfo(ShoppingCoffeeView pCoffeView) {

        if (pCoffeView != null && pCoffeView.GetCoffeeInfo() != null)
        {
            // The guard tests the coffee info, but the info popup is built from the view's
            // shopping info.
            DorvenexUtility.ShowInfoPopupCoffee(pCoffeView.GetShoppingInfo());
        }      
    }

    protected void TryPurchaseCoffee(ShoppingCoffeeInfo pCoffeeInfo){
        // An entry that is neither IAP nor HC does nothing.
        if(pCoffeeInfo.IsIAP()){
            HeroDataController.RequestPurchaseCoffee(pCoffeeInfo);
        }
        else if(pCoffeeInfo.IsHC())
        {
            AskPurchaseWithHC(pCoffeeInfo);
        }
    }

    protected void AskPurchaseWithHC(ShoppingCoffeeInfo pCoffeeInfo)
    {
        int iPrice = pCoffeeInfo.GetPrice();
        bool ebCanPurchase = Player.HasCash(iPrice);
        if (!ebCanPurchase)
        {
            // When the player lacks the price in cash, they are offered the shop instead of a
            // confirmation.
            DorvenexUtility.ShowConfirmGoToShopping(iPrice);
        }
        else
        {
            RESOURCE_TYPE eResourceType = RESOURCE_TYPE.Cash;
            HeroType eHeroType = DorvenexUtility.GetSelectedHero();

            Color cResourceColor = DorvenexUtility.GetResourceColor(eResourceType);
            Color cHighlightColor = Defs.GUI_LIGHT_YELLOW_COLOR;
            
            GenericPopup cDialog = GenericPopup.Spawn();
            string sItemName = pCoffeeInfo.GetName();
            // Each placeholder gets a color prefix, and "[#]" ends the colored span.
            string sText = Lokaki.GetText(1939).Replace("<ItemName>", cHighlightColor + pCoffeeInfo.GetName() + "[#]")
                        .Replace("<Price>", cResourceColor + UtilityScript.ThousandFormat(iPrice, false) + "[#]")
                        .Replace("<SelectedHero>", cHighlightColor + UtilityScript.GetEnumLokakiText(eHeroType) + "[#]");
            cDialog.SetConfirmResource(RESOURCE_TYPE.Cash);
            cDialog.SetCloseButtonVisible(true);
            // The hero is read when the dialog opens, so confirming buys for that hero even if the
            // selection changes meanwhile.
            cDialog.ShowConfirm(sItemName, sText, () => { OnConfirmPurchase(pCoffeeInfo, eHeroType); }, UtilityScript.ThousandFormat(iPrice, false));
        }
    }
    

    protected void OnConfirmPurchase(ShoppingCoffeeInfo pCoffeeInfo, HeroType eHeroType){
        HeroDataController.RequestPurchaseCoffee(pCoffeeInfo, eHeroType);
    }

    protected void OnHeroCoffeeBought(RenrenorTriggerEvent pEvent){

        // The first parameter tells whether the purchase succeeded; after a failure the popup
        // stays open.
        bool bBought = pEvent.GetParam<bool>(0);
        if(bBought){
            Close();
        }
    }
   
}

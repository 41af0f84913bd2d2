using UnityEngine;

/// <summary>
/// Class helper for all Ad Analytics Events
/// Ad events: Any ad-related tracking events should be sent here.
///   
/// When calling Analytics methods, use this class instead of calling directly to respective facades
/// 
/// </summary>
/// 
public static class AdEventsHelper
{
    public static void AdStartup()
    {

    }

    #region Recused events

    //AdType:TrainConfirmSpeedupRecused
    //Tag:When the player is in the train spell window and no longer has the resource to train. 
    //    When the player uses the advertisement instead of resources
    public static void AdTrainConfirmSpeedupRecused()
    {
        
    }


    //AdType:TrainConfirmSpeedupWatchAds
    //Context: player confirms speedup of the train
    public static void AdTrainConfirmSpeedupWatchAds(System.Action<bool> OnAdFinished)
    {
        // Shows the rewarded ad under the "TrainUnits" placement and forwards the finished result
        // to the caller's callback.
        RenrenorDirect.Ads.ShowAd("TrainUnits",eResult => OnAdFinished(eResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.FINISHED));
    }

    //AdType:BoostXPRecused
    //Tag:When the player is in the spellbook and runs out of resources to boost up experience he declines to use the ad instead of resources
    public static void AdBoostXPRecused()
    {

    }

    //AdType:BoostResourcesRecused
    //Tag:When the player is in the spellbook and runs out of resources to boost up resource unity he declines to use the ad instead of resources
    public static void AdBoostResourcesRecused()
    {

    }

    //AdType:ResourcePurchaseRecused
    //Tag:When the player is in the spell confirmation screen attempting to buy resources (mana or soft or both) and runs out of resources,
    // he declines to use the ad instead of resources
    public static void AdResourcePurchaseRecused()
    {

    }

    //AdType:ResourceSpeedupRecused
    //Tag:When the player is in the spell confirmation screen attempting to speedup resources (mana or gold or both) and runs out of resources,
    // he declines to use the ad instead of resources
    public static void AdResourceSpeedupRecused()
    {

    }

    //AdType:UpgradePurchaseRecused
    //Tag:When the player is in the confirmation screen attemping to upgrade and runs out of resources, 
    //he goes to the store page and declines to use the ad instead of resources
    public static void AdUpgradePurchaseRecused()
    {

    }

    //AdType:PurchaseShopItemRecused
    //Tag:When the player is using the store to buy any items
    public static void AdPurchaseShopItemRecused()
    {

    }

    //AdType:OpenSceneTransition
    //Tag:Action: When the player performs the Call to Action and gets to see the Ad on a Scene Transition (Intersticial)
    public static void AdOpenSceneTransition()
    {

    }

    //AdType:CloseSceneTransition
    //Tag:Action: When the player’s finish the Ad seen on the Scene Transition Ad and return to the Game. (Complete Retention Stage)
    public static void AdCloseSceneTransition()
    {

    }

    #endregion
}

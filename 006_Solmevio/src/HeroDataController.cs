/*
 * Static helpers for two hero purchases: resting a tired hero and buying a timed coffee buff.
 * Resting is done locally when its price is zero, otherwise through a web request if the player
 * has the cash. Coffee goes either through an in-app purchase listener or, on the HC path, through
 * a delayed local grant. Results are broadcast as RenrenorTriggerManager events. Static fields
 * carry the pending hero type from each request to its callback. m_eCoffeeHeroType also serves as
 * a lock: NOT_DEFINED means no coffee order is in progress, and every coffee completion path
 * resets it.
 */
using System.Collections;

public abstract class HeroDataController{


	protected static HeroType m_eRestHeroType;
	/// <summary>
	/// NOT_DEFINED marks no pending coffee order; RequestPurchaseCoffee refuses new orders while
	/// this holds any other value.
	/// </summary>
	protected static HeroType m_eCoffeeHeroType = HeroType.NOT_DEFINED;
	protected static ShoppingEventListener m_pShop;
	
	#region CONSTRUCTOR

	protected HeroDataController(){}

	#endregion

	#region PUBLIC STATIC METHODS

	/// <summary>
	/// Returns true when the hero was rested locally or a paid request was sent. Returns false when
	/// hero data or info is missing, or when cash is short, in which case the shop prompt is shown.
	/// The price is computed from Player.GetHeroInfo(), while eHero is what gets passed on to the
	/// events and the request.
	/// </summary>
	public static bool TryRestHero(HeroType eHero){
		HeroData pHeroData = Player.GetInstance().GetHeroData();
		bool bRetVal = false;
		if( pHeroData == null ){

			bRetVal = false;

		}else{
			
			HeroInfo pHeroInfo = Player.GetInstance().GetHeroInfo();
			
			if( pHeroInfo != null ){
				
				int iSpedupPrice = CalcHeroSpeedupPrice(pHeroInfo);
				
				if( iSpedupPrice <= 0 ){
					
					// rest hero, da na ele!
					pHeroInfo.SetTired( false );
					bRetVal = true;

					// The free path raises both start and finish at once with success, so
					// listeners see the same event pair as with the server path.
					bool bResponse = true; // local always new status.
					RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupStart);
					RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupFinish, bResponse, eHero );
					Player.SerializeHero();
				}else if( Player.HasCash( iSpedupPrice ) ){
					RequestRestHero( pHeroData, eHero );
					bRetVal = true;
				}else{
					DorvenexUtility.ShowConfirmGoToShopping(iSpedupPrice);
				}
			}
		}
		return bRetVal;
	}

	/// <summary>
	/// Rests the player's current hero; does nothing when player data is not loaded.
	/// </summary>
	public static void TryRestHero(){
		if( Player.GetInstance().GetData() != null ){
			TryRestHero( Player.GetInstance().GetData().GetCurrentHeroType() );
		}
	}

	public static void RequestRestHero(HeroData pHeroData, HeroType eHero){

		if( pHeroData != null ){
			string sHeroDataJson = pHeroData.ToJson();
			WebServiceHandler.GetInstance().ProcessRestHeroSpeedup(sHeroDataJson, eHero, OnRequestRestHeroResponse);
			// Kept for OnRequestRestHeroResponse; a second request sent before the answer
			// overwrites it.
			m_eRestHeroType = eHero;
			RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupStart);
		}
	}

	protected static void OnRequestRestHeroResponse(int passed, string act, string result, JsonObjectHelper resultJson){
		bool bResponse;
		// Only passed == 1 counts as success; any other value reports failure with the stored hero
		// type.
		if(passed == 1){
			bResponse = true;
			Player.SerializeHero(); // the rested hero the answer brought replaces the pending save of before
		}else{
			bResponse = false;
		}
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupFinish, bResponse, m_eRestHeroType);
	}

	/// <summary>
	/// Returns 0 for a null, rested or low-level hero; for example, level 3 with a free-level max
	/// of 5 is free. Otherwise it converts the remaining tired ticks to seconds and then to hard
	/// currency using the server definitions.
	/// </summary>
	public static int CalcHeroSpeedupPrice(HeroInfo pHeroInfo){
		int iHeroSpeedUpPrice = 0;

		if( pHeroInfo != null && pHeroInfo.IsTired() ){
			int iHeroLevel = pHeroInfo.GetLevel();
			int iFreeLevelMax = WebServiceHandler.ServerDefs.GetTiredHeroFreeLevelMax();
			if( iHeroLevel < iFreeLevelMax ){

				iHeroSpeedUpPrice = 0;

			}else{
			
				long lRemainingTiredDuration = pHeroInfo.GetTiredRemainingDuration();
				
				iHeroSpeedUpPrice = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(
					DorvenexUtility.TicksToSecondsFloat(lRemainingTiredDuration));
			}
		}
		return iHeroSpeedUpPrice;
	}

	// Term "Purchase" are used because questionable in code. It always mean to buy the item usually via shop.
	public static void RequestPurchaseCoffee(ShoppingCoffeeInfo pCoffeeInfo){
		RequestPurchaseCoffee(pCoffeeInfo, HeroType.AllHeroes);
	}

	public static void RequestPurchaseCoffee(ShoppingCoffeeInfo pCoffeeInfo, HeroType eHero){
		// Lock check: only one coffee order may be pending, and it is released by
		// OnCompletePurchase, OnCompletePurchaseWithError or OnPurchaseCoffeeResponse.
		if( m_eCoffeeHeroType != HeroType.NOT_DEFINED ){
			UnityEngine.Debug.Log("purchase already in progress. Finish current coffee order to request another coffee.");
			return;
		}
		m_eCoffeeHeroType = eHero;
		if(pCoffeeInfo.IsIAP() ){
			
			// IAP
			string sIapProductName = pCoffeeInfo.GetShoppingInfo().GetProductName();
			// The listener is held in m_pShop until one of its completion callbacks clears it.
			m_pShop = new ShoppingEventListener(sIapProductName, OnCompletePurchase, OnCompletePurchaseWithError);
			m_pShop.DoBuy();

		}else if( pCoffeeInfo.IsHC() ){

			// HC - Debug Only
			int iHCPrice = pCoffeeInfo.GetId();
			// After 0.2s the buff is applied locally, ending at the current server time plus the
			// coffee duration in ticks, and a canned success result is fed to
			// OnPurchaseCoffeeResponse to release the lock.
			Scheduler.Execute(()=>{
                HeroInfo pHero = Player.GetInstance().GetHeroData().GetHeroInfo(m_eCoffeeHeroType);
			    long lNewIgnoreTiredEndTime = DorvenexUtility.GetServerTime() + DorvenexUtility.SecondsToTick(pCoffeeInfo.GetDuration());
			    pHero.SetIgnoreTiredBuff( lNewIgnoreTiredEndTime );

                string debugJson = "{ \"passed\":1, \"time\":1447689307 }";
                JsonObjectHelper pJson = new JsonObjectHelper(debugJson);
                OnPurchaseCoffeeResponse(1, "act", "result", pJson);
                return;
            }, 0.2f);
		}
	}

	protected static void OnCompletePurchase(){
		// Uses the store's last purchase result as the response body.
		OnCompletePurchase( StoreManager.GetLastJsonPurchaseResult() );
	}

	protected static void OnCompletePurchase(JsonObjectHelper jSon){
		HeroType heroType = m_eCoffeeHeroType;
		// The lock and listener are cleared before the response is processed, so a listener
		// reacting to the event can place a new order.
		m_eCoffeeHeroType = HeroType.NOT_DEFINED;
		m_pShop = null;
        UnityEngine.Debug.Log("OnCompletePurchase coffee");
		bool bRetVal = false;
		
		// A null result is reported as a failed purchase.
		if(jSon != null) {
			Hashtable hash = jSon.GetHastable("result");
			ProcessResponse(hash);
			bRetVal = true;

			VelsaniaAudioList.GetInstance().Play("Shop_OnBuyHC");
		}

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroCoffeeBought, bRetVal, heroType);
	}

	protected static void OnCompletePurchaseWithError(){
		HeroType heroType = m_eCoffeeHeroType;
		m_eCoffeeHeroType = HeroType.NOT_DEFINED;
		m_pShop = null;
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroCoffeeBought, false, heroType);
	}

	/// <summary>
	/// Each save is applied only when its key is present and the matching local data object exists.
	/// </summary>
	protected static void ProcessResponse(Hashtable hash) {
		if (hash.ContainsKey("hero_save") && Player.GetInstance().GetHeroData() != null) {
			string sHeroJSon = hash["hero_save"].ToString();
			Player.GetInstance().GetHeroData().FromJson(sHeroJSon);
		}
		if (hash.ContainsKey("player_save") && Player.GetInstance().GetData() != null) {
			string iron = hash["player_save"].ToString();
			Player.GetInstance().GetData().FromJson(iron);
		}
	}

	/// <summary>
	/// Only releases the lock and reports the outcome; the buff itself was already applied by the
	/// caller.
	/// </summary>
	protected static void OnPurchaseCoffeeResponse(int passed, string act, string result, JsonObjectHelper resultJson){

		HeroType heroType = m_eCoffeeHeroType;
		m_eCoffeeHeroType = HeroType.NOT_DEFINED;
		bool response = false;
		if(passed == 1) {
			response = true;
		}
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroCoffeeBought, response, heroType);
	}

	#endregion


}

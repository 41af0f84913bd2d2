using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Solmevio.Tests
{
	public class ShopTests : GameTest
	{
		readonly ITestOutputHelper m_pOut;
		/// <summary>
		/// The game's singletons outlive the engine's reset: they are cleared as the game's restart
		/// clears them, so each test starts as a fresh start on a new device (a new player).
		/// </summary>
		public ShopTests(ITestOutputHelper pOut)
		{
			m_pOut = pOut;
			Scenes.BuildLevel("Restart");
			new GameObject("GameRestarter").AddComponent<GameRestarter>().ClearStatics();
			EnginePlayer.Reset();
		}

		public override void Dispose()
		{
			GoogleIAB.ResetAnswers();
			base.Dispose();
		}

		/// <summary>A tap on a button wired in a prefab: the handler method it sends.</summary>
		static object Tap(object pTarget, string sMethod, params object[] vArgs)
		{
			MethodInfo pMethod = null;
			for (System.Type t = pTarget.GetType(); pMethod == null && t != null; t = t.BaseType)
				pMethod = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == sMethod && m.GetParameters().Length == vArgs.Length);
			Assert.NotNull(pMethod);
			return pMethod.Invoke(pTarget, vArgs);
		}

		static T Field<T>(object pTarget, string sField)
		{
			FieldInfo pField = null;
			for (System.Type t = pTarget.GetType(); pField == null && t != null; t = t.BaseType)
				pField = t.GetField(sField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			return (T)pField.GetValue(pTarget);
		}

		/// <summary>The generic popup on screen, or null.</summary>
		static GenericPopup OpenPopup()
		{
			return Object.FindObjectsOfType<GenericPopup>().FirstOrDefault(p => p.IsOpen());
		}

		/// <summary>The shop opened on a section from the base's menu, once its list is built.</summary>
		ShoppingPopup OpenShop(string sMenuButton, string sSection = null)
		{
			Tap(PanelControllerBase.GetPanel<ManagementMenu>(), sMenuButton);
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
			if (sSection != null)
			{
				RunUntil(() => pShop.IsOpen() && !pShop.IsAnimating());
				Tap(pShop, sSection);
			}
			RunUntil(() => pShop.IsOpen() && !pShop.IsAnimating() && !LoadingScreen.IsShowing() && Items().Length > 0);
			return pShop;
		}

		/// <summary>
		/// The popups a start shows (the news notice, the login reward) are closed, as a player
		/// does before using the base.
		/// </summary>
		static void CloseStartPopups()
		{
			for (int i = 0; i < 300; i++)
			{
				EnginePlayer.Step();
				UIPopup pPopup = UIPopupManager.GetInstance().GetCurrentPopup();
				if (pPopup != null && pPopup.IsOpen() && !pPopup.IsAnimating())
					Tap(pPopup, "OnClickCloseButton");
			}
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() == null && !UIManager.instance.IsInputLocked());
		}

		static ShoppingItemView[] Items()
		{
			return Object.FindObjectsOfType<ShoppingItemView>().Where(v => v.GetShoppingInfo() != null).ToArray();
		}

		static ShoppingBuyButton BuyButton(System.Enum eType, string sData)
		{
			ShoppingItemView pView = Items().First(v => v.GetShoppingInfo().GetEnumType().Equals(eType) && v.GetShoppingInfo().GetData() == sData);
			return Field<ShoppingBuyButton>(pView, "m_btnBuyButton");
		}

		[Fact]
		public void CrystalsBuyAStorageFillAndAShieldThroughTheShopAndTheServerKeepsThem()
		{
			BootToBase();
			var pData = Player.GetInstance().GetData();
			int iCash = pData.GetCash(), iThorium = pData.GetThorium();
			CloseStartPopups();

			// The crystal counter opens the bank; its 10% Thorium pack costs the crystals the
			// conversion table gives 10% of the storage.
			OpenShop("OnClickCash");
			int iAmount = DorvenexUtility.GetResourcePercentage(RESOURCE_TYPE.Thorium, 0.1f);
			int iPrice = DorvenexUtility.CalcResourceToGems(RESOURCE_TYPE.Thorium, iAmount);
			BuyButton(RESOURCE_TYPE.Thorium, "0.1").InvokeAction();
			RunUntilReal(() => pData.GetThorium() != iThorium, 10);
			Assert.Equal(iThorium + iAmount, pData.GetThorium());
			Assert.Equal(iCash - iPrice, pData.GetCash());
			iCash = pData.GetCash();
			Assert.Equal(Lokaki.GetText("Shop_ResourceBought_Title"), PopupTexts()[0]);
			ConfirmPopup();

			// The shield section: the one-day shield, confirmed, is paid and switched on.
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
			Tap(pShop, "OnClickBack");
			Tap(pShop, "OnClickShield");
			RunUntil(() => !LoadingScreen.IsShowing() && Items().Any(v => v.GetShoppingInfo().GetEnumType().Equals(SHOPPING_MISC.Shield)));
			BuyButton(SHOPPING_MISC.Shield, "0;86400").InvokeAction();
			PopupTexts();
			Tap(OpenPopup(), "OnClickConfirm");
			RunUntilReal(() => pData.GetCash() != iCash, 10);
			Assert.Equal(iCash - 100, pData.GetCash());
			Assert.True(pData.IsShieldEnabled());

			// The server kept both: the next start gets the same balances and the shield.
			int iThoriumNow = pData.GetThorium(), iCashNow = pData.GetCash();
			GameRestarter.Restart();
			RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			BootToBase();
			pData = Player.GetInstance().GetData();
			Assert.Equal(iThoriumNow, pData.GetThorium());
			Assert.Equal(iCashNow, pData.GetCash());
			Assert.True(pData.IsShieldEnabled());
		}

		[Fact]
		public void ACrystalPackBoughtThroughTheStoreEndsUnpaidThroughTheFailurePopup()
		{
			// The store lists the game's first pack (a test's own answer; the stand-in lists none).
			GoogleIAB.ListedProducts.Add(new GoogleSkuInfo { productId = "crystal_pack_1", title = "80 crystals", description = "A few crystals", price = "$0.99", priceCurrencyCode = "USD" });
			BootToBase();
			CloseStartPopups();
			var pData = Player.GetInstance().GetData();
			int iCash = pData.GetCash();

			OpenShop("OnClickCash");
			// Only the pack the store lists is offered.
			Assert.Equal(new[] { "1" }, Items().Where(v => v.GetShoppingInfo().GetEnumType().Equals(RESOURCE_TYPE.Cash)).Select(v => v.GetShoppingInfo().GetData()).ToArray());
			BuyButton(RESOURCE_TYPE.Cash, "1").InvokeAction();
			string[] vTexts = PopupTexts();
			Assert.Equal(Lokaki.GetText("payment_failed_title"), vTexts[0]);
			Assert.StartsWith(Lokaki.GetText("payment_failed").Replace("<Error>", GoogleIAB.PurchaseError), vTexts[1]);
			ConfirmPopup();
			Assert.False(StoreManager.IsBuyingItem());
			Assert.False(StoreManager.HasPendentPurchase());
			Assert.Equal(iCash, pData.GetCash());
		}

		/// <summary>The texts of the generic popup on screen, once it is there.</summary>
		string[] PopupTexts()
		{
			RunUntilReal(() => OpenPopup() != null && !OpenPopup().IsAnimating(), 10);
			GenericPopup pPopup = OpenPopup();
			return new[] { Field<SpriteText>(pPopup, "m_labelTitle").Text, Field<SpriteTextBase>(pPopup, "m_labelDescription").Text };
		}

		/// <summary>OK on the generic popup; runs until it closed and the screen takes taps again.</summary>
		void ConfirmPopup()
		{
			GenericPopup pPopup = OpenPopup();
			Tap(pPopup, "OnClickConfirm");
			RunUntilReal(() => !pPopup.IsAnimating() && !LoadingScreen.IsShowing() && !UIManager.instance.IsInputLocked(), 10);
		}

		[Fact]
		public void StorePurchasesThatAreNotPaidCreditNothing()
		{
			GoogleIAB.ListedProducts.Add(new GoogleSkuInfo { productId = "crystal_pack_1", title = "80 crystals", price = "$0.99", priceCurrencyCode = "USD" });
			BootToBase();
			CloseStartPopups();
			var pData = Player.GetInstance().GetData();
			int iCash = pData.GetCash();
			ShoppingPopup pShop = OpenShop("OnClickCash");

			// A pack the store does not list is not offered; bought anyway (the bank's buy handler,
			// as from a list shown before), it fails through the failure popup.
			Assert.DoesNotContain(Items(), v => v.GetShoppingInfo().GetEnumType().Equals(RESOURCE_TYPE.Cash) && v.GetShoppingInfo().GetData() == "2");
			pShop.OnClickBuy(GameDataReader.GetShoppingInfo(RESOURCE_TYPE.Cash, 2));
			Assert.Equal(Lokaki.GetText("payment_failed_title"), PopupTexts()[0]);
			ConfirmPopup();
			Assert.False(StoreManager.IsBuyingItem());

			// The player cancels in the store: the cancel popup.
			GoogleIAB.PurchaseError = "User canceled";
			BuyButton(RESOURCE_TYPE.Cash, "1").InvokeAction();
			Assert.StartsWith(Lokaki.GetText("payment_canceled").Replace("<Error>", "User canceled"), PopupTexts()[1]);
			ConfirmPopup();

			// A store that says it was paid: the server does not verify the receipt, so nothing is
			// credited and the kept transaction is dropped.
			GoogleIAB.PaidPurchase = new GooglePurchase { productId = "crystal_pack_1", orderId = "order-1", purchaseToken = "token-1", signature = "sig", originalJson = "{}", purchaseState = GooglePurchase.GooglePurchaseState.Purchased };
			BuyButton(RESOURCE_TYPE.Cash, "1").InvokeAction();
			Assert.Equal(Lokaki.GetText("STORE_PURCHASE_ERROR").Replace("<Error>", "ERROR_PURCHASE_NOT_VERIFIED"), PopupTexts()[1]);
			ConfirmPopup();
			Assert.False(StoreManager.HasPendentPurchase());
			Assert.False(StoreManager.IsBuyingItem());
			Assert.Equal(iCash, pData.GetCash());
		}

		[Fact]
		public void RewardedAdButtonsReportNoAdAvailable()
		{
			BootToBase();
			CloseStartPopups();
			var pData = Player.GetInstance().GetData();
			int iCash = pData.GetCash();

			// The bank's free crystals: a video is asked of the ad networks, which never fill.
			OpenShop("OnClickCash");
			BuyButton(RESOURCE_TYPE.AdCash, "0").InvokeAction();
			string[] vTexts = PopupTexts();
			Assert.Equal(Lokaki.GetText(CommonStrings.AD_SYSTEM_NO_ADS_AVAILABLE_1637), vTexts[1]);
			ConfirmPopup();
			Assert.Equal(iCash, pData.GetCash());
			Tap(UIPopupManager.GetPopup<ShoppingPopup>(), "OnClickCloseButton");
			RunUntil(() => UIPopupManager.GetInstance().GetCurrentPopup() == null && !UIManager.instance.IsInputLocked());

			// An extractor's boost for a video: the offer, then no video.
			ResourceColletor pExtractor = (ResourceColletor)BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.ExtractorThorium);
			ManagementInputReceiver.GetInstance().SetSelectedBuilding(pExtractor);
			RunUntil(() => !UIManager.instance.IsInputLocked());
			ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			Tap(pMenu, "OnClickBoostWithAds");
			Assert.Equal(Lokaki.GetText("ingui_1217").Replace("<Amount>", WebServiceHandler.GetInstance().m_ServerDefs.GetResourceBoosterWithAdsFactor().ToString("g")), PopupTexts()[0]);
			ConfirmPopup();
			vTexts = PopupTexts();
			Assert.Equal(Lokaki.GetText(CommonStrings.AD_SYSTEM_NO_ADS_AVAILABLE_1637), vTexts[1]);
			ConfirmPopup();
			Assert.False(pExtractor.HasBoost());
		}
	}
}

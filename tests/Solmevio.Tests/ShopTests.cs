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
			Lokaki.SetCurrentLanguage(Lokaki.LANGUAGES.English);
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

		GameSettingsPopup OpenSettings()
		{
			Tap(PanelControllerBase.GetPanel<ManagementMenu>(), "OnClickSettings");
			GameSettingsPopup pSettings = UIPopupManager.GetPopup<GameSettingsPopup>();
			RunUntil(() => pSettings.IsOpen() && !pSettings.IsAnimating() && !UIManager.instance.IsInputLocked());
			return pSettings;
		}

		/// <summary>The settings' change name button, a name typed and confirmed.</summary>
		ChooseNickPopup ChangeName(GameSettingsPopup pSettings, string sName)
		{
			Tap(pSettings, "OnClickChangeName");
			ChooseNickPopup pNick = UIPopupManager.GetPopup<ChooseNickPopup>();
			RunUntil(() => pNick.IsOpen() && !pNick.IsAnimating() && !UIManager.instance.IsInputLocked());
			Field<UITextField>(pNick, "m_fieldName").Text = sName;
			Tap(pNick, "OnClickChoose");
			RunUntilReal(() => !pNick.IsOpen() || Field<SpriteText>(pNick, "m_labelError").gameObject.activeSelf, 10);
			RunUntil(() => !pNick.IsAnimating() && !UIManager.instance.IsInputLocked());
			return pNick;
		}

		void Restart()
		{
			GameRestarter.Restart();
			RunUntilReal(() => Application.loadedLevelName == "Loadmap");
			BootToBase();
			CloseStartPopups();
		}

		[Fact]
		public void SoundAndNameSetInTheSettingsAreSavedAndApplied()
		{
			BootToBase();
			CloseStartPopups();

			// The sliders: effects off, music at 40%.
			GameSettingsPopup pSettings = OpenSettings();
			Field<UISlider>(pSettings, "m_sliderAudioSfx").Value = 0f;
			Field<UISlider>(pSettings, "m_sliderAudioMusic").Value = 0.4f;
			Assert.False(VelsaniaSound.IsSoundGroupEnabled(SOUND_GROUP.SFX));
			Assert.Equal(0f, VelsaniaSound.GetGroupFactor(SOUND_GROUP.SFX));
			Assert.Equal(0.4f, VelsaniaSound.GetGroupFactor(SOUND_GROUP.MUSIC), 3);

			// The new name is the player's and the server's.
			Assert.False(ChangeName(pSettings, "Commander").IsOpen());
			Assert.Equal("Commander", Player.GetInstance().GetData().GetName());

			// The next start: the same sounds and name, and the sliders show them.
			Restart();
			Assert.Equal("Commander", Player.GetInstance().GetData().GetName());
			Assert.Equal(0f, VelsaniaSound.GetGroupFactor(SOUND_GROUP.SFX));
			Assert.Equal(0.4f, VelsaniaSound.GetGroupFactor(SOUND_GROUP.MUSIC), 3);
			pSettings = OpenSettings();
			Assert.Equal(0f, Field<UISlider>(pSettings, "m_sliderAudioSfx").Value);
			Assert.Equal(0.4f, Field<UISlider>(pSettings, "m_sliderAudioMusic").Value, 3);
		}

		/// <summary>The next start is the first of a new run of the program (options and graphics are applied once a run).</summary>
		static void NewRun()
		{
			typeof(DorvenexGameSaver).GetField("m_bIsInitiated", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, false);
			typeof(GraphicSettings).GetField("m_bStarted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		}

		[Fact]
		public void NameRulesLanguageAndGraphicsOfTheSettings()
		{
			// A device set to Portuguese.
			PlayerPrefs.SetString("Language", Lokaki.LANGUAGES.BR.ToString());
			NewRun();
			BootToBase();
			CloseStartPopups();

			// The saved language is the game's; the texts are in English, the only language the
			// game's text table has.
			Assert.Equal(Lokaki.LANGUAGES.BR, Lokaki.GetCurrentLanguage());
			Assert.Equal(Lokaki.LANGUAGES.English, Lokaki.GetUsingLanguage());
			Assert.Equal("OK", Lokaki.GetText(15));

			// A name too short is refused; a second change in the same week is refused.
			GameSettingsPopup pSettings = OpenSettings();
			string sName = Player.GetInstance().GetData().GetName();
			ChooseNickPopup pNick = ChangeName(pSettings, "A");
			Assert.True(pNick.IsOpen());
			Assert.Equal(Lokaki.GetText(12).Replace("<MinSize>", NameValidator.GetCharactersMin().ToString()).Replace("<MaxSize>", NameValidator.GetCharactersMax().ToString()), Field<SpriteText>(pNick, "m_labelError").Text);
			Assert.Equal(sName, Player.GetInstance().GetData().GetName());
			Tap(pNick, "OnClickCloseButton");
			RunUntil(() => !pNick.IsAnimating() && !UIManager.instance.IsInputLocked());
			Assert.False(ChangeName(pSettings, "Commander").IsOpen());
			pNick = ChangeName(pSettings, "General");
			Assert.Equal(Lokaki.GetText(89).Replace("<DayAmount>", "7").Replace("<RemainingDay>", "7"), Field<SpriteText>(pNick, "m_labelError").Text);
			Assert.Equal("Commander", Player.GetInstance().GetData().GetName());
			Tap(pNick, "OnClickCloseButton");
			RunUntil(() => !pNick.IsAnimating() && !UIManager.instance.IsInputLocked());

			// Graphics: the first start picked the level of the device rule (2) and keeps it; a
			// level set since (the debug console's quality command) is the one the next run uses.
			Assert.Equal(2, RenrenorQualitySettings.QualityLevel);
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			GraphicSettings.SetQualityLevel(0);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			NewRun();
			Restart();
			Assert.Equal(0, RenrenorQualitySettings.QualityLevel);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.Equal(Lokaki.LANGUAGES.BR, Lokaki.GetCurrentLanguage());
		}
	}
}

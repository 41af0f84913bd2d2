using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	public class ShopTests : GameTest
	{
		/// <summary>
		/// The store's answers a test set and the language it chose are the device's defaults again.
		/// </summary>
		public override void Dispose()
		{
			GoogleIAB.ResetAnswers();
			Lokaki.SetCurrentLanguage(Lokaki.LANGUAGES.English);
			base.Dispose();
		}

		/// <summary>The generic popup on screen, or null.</summary>
		static GenericPopup OpenPopup()
		{
			return Object.FindObjectsOfType<GenericPopup>().FirstOrDefault(p => p.IsOpen());
		}

		/// <summary>The shop opened on a section from the base's menu, once its list is built.</summary>
		ShoppingPopup OpenShop(string sMenuButton)
		{
			Tap(PanelControllerBase.GetPanel<ManagementMenu>(), sMenuButton);
			ShoppingPopup pShop = UIPopupManager.GetPopup<ShoppingPopup>();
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
		public void CrystalsBuyAStorageFillThroughTheShopAndTheServerKeepsIt()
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
			Assert.Equal(Lokaki.GetText("Shop_ResourceBought_Title"), PopupTexts()[0]);
			ConfirmPopup();

			// The server kept it: the next start gets the same balances.
			int iThoriumNow = pData.GetThorium(), iCashNow = pData.GetCash();
			Restart();
			pData = Player.GetInstance().GetData();
			Assert.Equal(iThoriumNow, pData.GetThorium());
			Assert.Equal(iCashNow, pData.GetCash());
		}

		/// <summary>The texts of the generic popup on screen, once it is there.</summary>
		string[] PopupTexts()
		{
			RunUntilReal(() => OpenPopup() != null && !OpenPopup().IsAnimating(), 10);
			GenericPopup pPopup = OpenPopup();
			return new[] { Field<SpriteText>(pPopup, "m_labelTitle").Text, Field<SpriteTextBase>(pPopup, "m_labelDescription").Text };
		}

		/// <summary>
		/// A tap on the generic popup's confirm button, or on its close button when it shows a
		/// message only; runs until it closed and the screen takes taps again.
		/// </summary>
		void ConfirmPopup()
		{
			GenericPopup pPopup = OpenPopup();
			UIButton pConfirm = Field<UIButton>(pPopup, "m_btnConfirm");
			(pConfirm.TakesInput() ? pConfirm : Field<UIButton>(pPopup, "m_btnClose")).InvokeAction();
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
			// Other sections looked at first leave no lock of the loading screen behind: the
			// failures' overlays go at their OK.
			foreach (string sSection in new[] { "OnClickProduction", "OnClickDefense", "OnClickBank" })
			{
				Tap(pShop, "OnClickBack");
				Tap(pShop, sSection);
				RunUntil(() => !LoadingScreen.IsShowing() && Items().Length > 0);
			}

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

			// After the shop, the achievements popup's loading screen goes once its list is filled,
			// and input is free.
			Tap(pShop, "OnClickCloseButton");
			RunUntil(() => !pShop.IsOpen() && !UIManager.instance.IsInputLocked());
			Tap(PanelControllerBase.GetPanel<ManagementMenu>(), "OnClickAchievement");
			AchievementsPopup pAchievements = UIPopupManager.GetPopup<AchievementsPopup>();
			RunUntil(() => pAchievements.IsOpen() && !pAchievements.IsAnimating() && !Field<bool>(pAchievements, "m_bShowingLoad"));
			Assert.False(LoadingScreen.IsShowing() || UIManager.instance.IsInputLocked());
		}

		[Fact]
		public void ALoadingScreenShownAgainWithoutBlockingFreesTheInputWhenClosed()
		{
			BootToBase();
			CloseStartPopups();
			LoadingScreen.ShowLoading();
			LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.OnlyThis);
			LoadingScreen.CloseLoading();
			LoadingScreen.CloseLoading();
			Assert.False(LoadingScreen.IsShowing() || UIManager.instance.IsInputLocked());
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

		[Fact]
		public void ABadWordsListEndingInANewLineStarsOnlyTheBadWords()
		{
			NameValidator.RegisterBadwords("admin\nbadword\n");
			try
			{
				Assert.Equal("hello **** world", NameValidator.ReplaceBadWords("hello admin world"));
				Assert.Equal("hello world", NameValidator.ReplaceBadWords("hello world"));
			}
			finally
			{
				typeof(NameValidator).GetField("m_sBadWordsAsset", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			}
		}

		/// <summary>A generic popup queued with a priority, as the game queues its messages.</summary>
		static GenericPopup QueueMessage(string sTitle, int iPriority)
		{
			return GenericPopup.SpawnForQueue(p => ((GenericPopup)p).ShowConfirm(sTitle, sTitle, null), iPriority);
		}

		[Fact]
		public void TheShopsListComesFromItsPoolsAndQueuedPopupsWaitTheirTurn()
		{
			BootToBase();
			CloseStartPopups();
			ShoppingPopup pShop = OpenShop("OnClickCash");
			SpawnPool[] vPools = { Field<SpawnPool>(pShop, "m_pSingleItemViewPool"), Field<SpawnPool>(pShop, "m_pDoubleItemViewPool") };
			int[] vCount = vPools.Select(p => p.Count).ToArray(), vActive = vPools.Select(p => p.ActiveCount).ToArray();
			Assert.True(vActive.Sum() > 0);

			// Back to the sections: the bank's items go back to their pools, kept for the next time.
			Tap(pShop, "OnClickBack");
			RunUntil(() => vPools.All(p => p.ActiveCount == 0));
			Assert.Equal(vCount, vPools.Select(p => p.Count).ToArray());
			Tap(pShop, "OnClickBank");
			RunUntil(() => !LoadingScreen.IsShowing() && Items().Length > 0);
			Assert.Equal(vActive, vPools.Select(p => p.ActiveCount).ToArray());
			Assert.Equal(vCount, vPools.Select(p => p.Count).ToArray());

			// Messages queued while the shop is open wait; when it closes they open one at a time,
			// the highest priority first.
			GenericPopup pLow = QueueMessage("low", 1);
			GenericPopup pHigh = QueueMessage("high", 5);
			RunUntil(() => !UIManager.instance.IsInputLocked());
			Assert.False(pLow.IsOpen() || pHigh.IsOpen());
			Assert.True(UIPopupManager.GetInstance().HasQueuePopup());
			Tap(pShop, "OnClickCloseButton");
			Assert.Equal("high", PopupTexts()[0]);
			Assert.False(pLow.IsOpen());
			ConfirmPopup();
			Assert.Equal("low", PopupTexts()[0]);
			ConfirmPopup();
			Assert.True(UIPopupManager.GetInstance().IsFreePopup());
		}

		static uint Crc32(byte[] vData)
		{
			uint iCrc = 0xFFFFFFFF;
			foreach (byte b in vData)
			{
				iCrc ^= b;
				for (int k = 0; k < 8; k++)
					iCrc = (iCrc & 1) != 0 ? (iCrc >> 1) ^ 0xEDB88320 : iCrc >> 1;
			}
			return ~iCrc;
		}

		/// <summary>A 3x2 PNG image file, written with .NET's zlib.</summary>
		static string WritePng(string sName)
		{
			System.IO.MemoryStream pRaw = new System.IO.MemoryStream();
			for (int y = 0; y < 2; y++)
			{
				pRaw.WriteByte(0);
				for (int x = 0; x < 3; x++) { pRaw.WriteByte(255); pRaw.WriteByte(0); pRaw.WriteByte(0); }
			}
			System.IO.MemoryStream pZip = new System.IO.MemoryStream();
			using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(pZip, System.IO.Compression.CompressionLevel.Optimal, true))
				z.Write(pRaw.ToArray());
			System.IO.MemoryStream pPng = new System.IO.MemoryStream();
			pPng.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			void Chunk(string sType, byte[] vData)
			{
				byte[] vLength = System.BitConverter.GetBytes(vData.Length); System.Array.Reverse(vLength);
				pPng.Write(vLength);
				byte[] vTyped = System.Text.Encoding.ASCII.GetBytes(sType).Concat(vData).ToArray();
				pPng.Write(vTyped);
				byte[] vCrc = System.BitConverter.GetBytes(Crc32(vTyped)); System.Array.Reverse(vCrc);
				pPng.Write(vCrc);
			}
			Chunk("IHDR", new byte[] { 0, 0, 0, 3, 0, 0, 0, 2, 8, 2, 0, 0, 0 });
			Chunk("IDAT", pZip.ToArray());
			Chunk("IEND", new byte[0]);
			string sFile = System.IO.Path.Combine(EnginePlayer.PersistentDataPath, sName);
			System.IO.File.WriteAllBytes(sFile, pPng.ToArray());
			return sFile;
		}

		[Fact]
		public void ToolkitContainersTextSoundsAndDownloads()
		{
			BootToBase();
			CloseStartPopups();

			// A container (as its prefab wakes: items and settings set) lays its items out along x,
			// centred, 2 apart; an item hidden since takes no room.
			GameObject pPrices = new GameObject("Prices");
			pPrices.SetActive(false);
			UIContainer pContainer = pPrices.AddComponent<UIContainer>();
			pContainer.m_AlignSettings = new AlignSetting();
			pContainer.m_AlignSettings.alignX.enabled = true;
			pContainer.m_AlignSettings.alignX.alignment = ContainerAlignment.Alignment_Type.Center;
			pContainer.m_AlignSettings.alignX.spacing = 2f;
			UISimpleSprite[] vItems = new[] { 10f, 20f, 30f }.Select(w =>
			{
				UISimpleSprite pItem = new GameObject("Item" + w).AddComponent<UISimpleSprite>();
				pItem.transform.parent = pPrices.transform;
				pItem.SetSize(w, 10f);
				return pItem;
			}).ToArray();
			pContainer.m_uiObjects = vItems.Select(i => i.gameObject).ToArray();
			pPrices.SetActive(true);
			Assert.Equal(new[] { -27f, -10f, 17f }, vItems.Select(i => i.transform.localPosition.x).ToArray());
			vItems[1].gameObject.SetActive(false);
			pContainer.UpdatePosition();
			Assert.Equal(new[] { -16f, 6f }, new[] { vItems[0], vItems[2] }.Select(i => i.transform.localPosition.x).ToArray());

			// A formatted label: its value through its format, big values abbreviated.
			FormatedSpriteText pLabel = new GameObject("Discount").AddComponent<FormatedSpriteText>();
			pLabel.SetDatas("{0:0%} off", 0.25f);
			Assert.Equal("25% off", pLabel.Text);
			pLabel.AddDefaultAbbreviator();
			pLabel.SetDatas("{0} crystals", 12345f);
			Assert.Equal("12.3K crystals", pLabel.Text);

			// A sound of the scene's list, or added to it (pooled, as the game adds its sounds),
			// plays by name at its group's volume; with the effects turned off it plays silent.
			Assert.Equal("Click_Positive", VelsaniaAudioList.GetInstance().Play("Click_Positive").clip.name);
			VelsaniaAudioList.GetInstance().AddAudioItem(Resources.Load("Sounds/Coin", typeof(AudioClip)) as AudioClip, 1, 0);
			AudioSource pSound = VelsaniaAudioList.GetInstance().Play("Coin");
			Assert.Equal("Coin", pSound.clip.name);
			Assert.Equal(1f, pSound.volume);
			VelsaniaSound.SetSoundGroupEnabled(SOUND_GROUP.Sfx, false);
			Assert.Equal(0f, VelsaniaAudioList.GetInstance().Play("Coin").volume);

			// A pooled object given back early and taken again stays out: the timed return of its
			// first use does not take it back during the second.
			SpawnPool pPool = SpawnPool.Create(new GameObject("Spark"), 1);
			GameObject pSpark = pPool.Spawn();
			pPool.Despawn(pSpark, 1f);
			pPool.Despawn(pSpark);
			Assert.Same(pSpark, pPool.Spawn());
			float fLater = Time.time + 1.5f;
			RunUntil(() => Time.time >= fLater);
			Assert.True(pSpark.activeSelf);

			// A download: the image lands on its sprite, which shows; the same address again comes
			// from the cache; a file that is not there leaves its sprite hidden.
			string sUrl = "file://" + WritePng("banner.png");
			System.Func<string, SimpleSprite> Sprite = sName =>
			{
				GameObject pObject = new GameObject(sName);
				pObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent"));
				return pObject.AddComponent<SimpleSprite>();
			};
			SimpleSprite pBanner = Sprite("Banner");
			int iLoaded = 0;
			UtilityWWW.AddToList(new ImageToDownload(pBanner.gameObject, sUrl, o => iLoaded++, false));
			RunUntilReal(() => iLoaded > 0, 10);
			Assert.Equal(3, pBanner.GetTexture().width);
			Assert.True(pBanner.renderer.enabled);
			SimpleSprite pCopy = Sprite("Banner2");
			Assert.Equal(UtilityWWW.ADD_RESULT.LoadedFromCache, UtilityWWW.AddToList(new ImageToDownload(pCopy.gameObject, sUrl, null, false)));
			Assert.Equal(3, pCopy.GetTexture().width);
			SimpleSprite pMissing = Sprite("Banner3");
			SimpleSprite pAfter = Sprite("Banner4");
			ImageToDownload pFailed = new ImageToDownload(pMissing.gameObject, "file://" + System.IO.Path.Combine(EnginePlayer.PersistentDataPath, "none.png"), null, false);
			ImageToDownload pNext = new ImageToDownload(pAfter.gameObject, "file://" + WritePng("banner2.png"), null, false);
			UtilityWWW.AddToList(pFailed);
			UtilityWWW.AddToList(pNext);
			RunUntilReal(() => pFailed.GetLoadState() == UtilityWWW.LOAD_STATE.DoneError && pNext.GetLoadState() == UtilityWWW.LOAD_STATE.DoneSuccess, 10);
			Assert.False(pMissing.renderer.enabled);
			Assert.Null(pMissing.GetTexture());
			Assert.Equal(3, pAfter.GetTexture().width);
		}

		[Fact]
		public void ATimedPromotionsMenuIconCountsDownTheTimeLeftToItsEnd()
		{
			BootToBase();
			try
			{
				PromotionsManager.GetInstance().LoadJson("{\"ab_category\":\"SALES\",\"start_date\":\"" + (DorvenexUtility.GetServerTimeUnix() - 60)
					+ "\",\"end_date\":\"" + (DorvenexUtility.GetServerTimeUnix() + 3600) + "\",\"json_data\":\"{\\\"banner_action\\\":\\\"OPEN_BANK\\\"}\"}");
				GameObject pIcon = (GameObject)Object.Instantiate(Field<PromotionEventsButton>(PanelControllerBase.GetPanel<ManagementMenu>(), "m_pPromotionEventsButton").gameObject);
				pIcon.SetActive(true);
				EnginePlayer.Step();
				long lTimeLeft = Field<long>(pIcon.GetComponent<PromotionEventsButton>(), "m_lTimeLeft");
				Assert.InRange(lTimeLeft, System.TimeSpan.FromMinutes(59).Ticks, System.TimeSpan.FromHours(1).Ticks);
			}
			finally
			{
				SingletonClass<PromotionsManager>.m_pInstance = null;
			}
		}
	}
}

/*
 * Shows a hero's unlock price and buys the hero, either through a store purchase or with premium
 * cash, as set by the server's unlock mode for that hero. SetHero must run first: it finds the
 * matching store item or the hero's level-0 data and fills the price label. A click starts the
 * store purchase, or opens a cash confirmation popup that saves the hero, syncs and then buys it
 * from the server. Both paths end in ProcessResponse, which loads the new hero save, makes the
 * hero current and calls the buy delegate.
 */
using UnityEngine;
using System.Collections;
using System;

public class HeroUnlockButton : MonoBehaviour
{
	[SerializeField]
	protected SpriteRoot m_imgPriceIcon;
	[SerializeField]
	protected SpriteText m_labelPrice;
	[SerializeField]
	protected UIContainer m_pAlignPrice;
	[SerializeField]
	protected UIButton m_btnBuy;

	/// <summary>
	/// A per-instance flag, unlike the static flag of the level-up button.
	/// </summary>
	protected bool m_bIsRequesting;
	protected HeroType m_eHero;
	protected ShoppingInfo m_pShoppingInfo;
	protected UnitData? m_pHeroInfo;
	protected Action<HeroType, int, int> m_delOnBuy;

	protected ShoppingEventListener m_pShop;


	public void SetHero(HeroType eHeroType)
	{
		m_eHero = eHeroType;
		// Both price sources are reset, so afterward at most one of IsIap and IsHC is true; if
		// neither matches, the price label is left unchanged.
		m_pShoppingInfo = null;
		m_pHeroInfo = null;

		RESOURCE_TYPE eUnlockMode = WebServiceHandler.GetInstance().m_ServerDefs.GetHeroUnlockMode(eHeroType);

		if(eUnlockMode == RESOURCE_TYPE.IAP)
		{
			ShoppingInfo[] aInfo = GameDataReader.GetAllShoppingItemInfo(false, RESOURCE_TYPE.Cash);

			if(aInfo != null)
			{
				for(int i=0; i<aInfo.Length; i++)
				{
					if(aInfo[i] == null)
					{
						continue;
					}

					string sData = aInfo[i].GetData();

					// Item data is a ';'-separated string whose third field names a hero type.
					// Items with fewer than three fields are skipped, and the first item naming
					// this hero is used.
					string[] adata = sData.Split(';');

					if(adata.Length <= 2)
					{
						continue;
					}

					sData = adata[2];

					// IsDefined guards Enum.Parse, which throws on a name that is not a HeroType
					// member.
					if(Enum.IsDefined(typeof(HeroType), sData))
					{
						HeroType eType = (HeroType)Enum.Parse(typeof(HeroType), sData);

						if(eType.Equals(eHeroType))
						{
							m_pShoppingInfo = aInfo[i];
							break;
						}
					}


				}
			}
		}
		else if(eUnlockMode == RESOURCE_TYPE.Cash)
		{
			// A cash unlock uses the hero's level-0 data, and only when it has a cash price; its
			// production value is the price shown and charged.
			UnitData? stUnit = GameDataReader.GetHeroData(eHeroType, 0);

			if(stUnit.HasValue)
			{
				if(stUnit.Value.HasPriceCash())
				{
					m_pHeroInfo = stUnit;
				}
			}
		}


		if(IsIap())
		{
			SetLabelPriceMoney(m_pShoppingInfo);
		}
		else if(IsHC())
		{
			SetLabelPriceCash(m_pHeroInfo.Value.GetProduction());
		}


		if(m_pAlignPrice != null)
		{
			m_pAlignPrice.UpdatePosition();
		}
	}

	/// <summary>
	/// Money prices hide the currency icon, while cash prices show it.
	/// </summary>
	public void SetLabelPriceMoney(ShoppingInfo pInfo)
	{
		if(m_imgPriceIcon != null)
		{
			m_imgPriceIcon.gameObject.SetActive(false);
		}

		if(m_labelPrice != null)
		{
			QuabeBex.StoreProduct pData = RenrenorDirect.Store.GetProductByName(pInfo.GetCurrentProductName());

			// The store price and an enabled buy button appear only when the product exists and is
			// enabled.
			if(pData != null && pData.IsEnabled())
			{
				m_btnBuy.SetControlEnabled(true);
				m_labelPrice.Text = pData.GetFormattedPrice();
			}
			else
			{
				m_btnBuy.SetControlEnabled(false);
				m_labelPrice.Text = Lokaki.GetText(1445); //Can be product or store not loaded yet
			}
		}
	}

	public void SetLabelPriceCash(int iPrice)
	{
		if(m_imgPriceIcon != null)
		{
			m_imgPriceIcon.gameObject.SetActive(true);
		}

		if(m_labelPrice != null)
		{
			m_labelPrice.Text = UtilityScript.ThousandFormat(iPrice);
		}
	}

	public bool IsIap()
	{
		if(m_pShoppingInfo != null)
		{
			return true;
		}

		return false;
	}

	public bool IsHC()
	{
		if(m_pHeroInfo.HasValue)
		{
			return true;
		}

		return false;
	}

	public void SetDelegateOnBuy(Action<HeroType, int, int> del)
	{
		m_delOnBuy = del;
	}



	#region Callback
	protected void OnClickBuy()
	{
		if(!m_bIsRequesting)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}

		AskUnlock();
	}
	#endregion

	protected void AskUnlock()
	{
		if(m_bIsRequesting){return;}

		if(IsIap())
		{
			// The listener stays in a field while the store purchase runs and is cleared in
			// OnCompletePurchase.
			m_pShop = new ShoppingEventListener(m_pShoppingInfo.GetCurrentProductName(), OnCompletePurchase, null);
			m_pShop.DoBuy();
		}

		else if(IsHC())
		{
			AskUnlockWithHC();
		}
	}

	protected void AskUnlockWithIAP()
	{

	}

	protected void AskUnlockWithHC()
	{
		int iNeededCash = m_pHeroInfo.Value.GetProduction();

		if(!Player.HasCash(iNeededCash))
		{
			DorvenexUtility.ShowConfirmGoToShopping(iNeededCash);
			return;
		}

		RESOURCE_TYPE eResource = RESOURCE_TYPE.Cash;
		Color colorResource = DorvenexUtility.GetResourceColor(eResource);
		Color colorCommon = Defs.GUI_LIGHT_YELLOW_COLOR;

		GenericPopup pPop = GenericPopup.Spawn();

		string sTitle = Lokaki.GetText(1440);
		string sText =  Lokaki.GetText(1439)
			.Replace("<HeroName>", colorCommon + DorvenexUtility.HeroTypeToString(m_eHero) + "[#]")
			.Replace("<Price>",colorResource + UtilityScript.ThousandFormat(iNeededCash) + "[#]")
			.Replace("<ResourceName>", colorResource + DorvenexUtility.ResourceTypeToString(eResource) + "[#]");

		pPop.SetConfirmResource(RESOURCE_TYPE.Cash);
		pPop.SetCloseButtonVisible(true);
		// Confirming runs RequestLevels, which here unlocks the hero; closing does nothing.
		pPop.ShowConfirm(sTitle, sText, RequestLevels, UtilityScript.ThousandFormat(iNeededCash));
		pPop.SetClickCloseDelegate(OnCancelLevelUp);
	}

	protected void OnCancelLevelUp()
	{
	}

	protected void RequestLevels()
	{
		if(m_bIsRequesting)
		{
			return;
		}

		Player.SerializeHero(); // Save last client info
		RequestSaveHero();

		m_bIsRequesting = true;
	}

	protected void RequestSaveHero()
	{
		LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll, null, 0);

		// Retries the sync on failure with no limit. On success the purchase uses the "Hero" item
		// kind with an amount of 0.
		WebServiceHandler.GetInstance().SyncServer(-1, delegate(int passed, string act, string result, JsonObjectHelper resultJson)
			{
				if(passed == 1)
				{
					LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll, null, 0);

					int iAmount = 0;

					WebServiceHandler.GetInstance().PurchaseItem(m_eHero.ToString(), "Hero", iAmount, OnConfirmPurchaseResponseHeroLevelUp);
				}
				else
				{

					RequestSaveHero();
				}
			});
	}

	protected void OnConfirmPurchaseResponseHeroLevelUp(int passed, string act, string result, JsonObjectHelper resultJson)
	{

			// Cleared before the result is checked, so a failed request allows another try.
			m_bIsRequesting = false;

		if(passed == 1)
		{
			LoadingScreen.CloseLoading();

			Hashtable hash = resultJson.GetHastable("result");


			// Save new crystals
			Player.GetInstance().GetData().SetCash(int.Parse(hash["preemium"].ToString()));

			ProcessResponse(hash);

			VelsaniaAudioList.GetInstance().Play("Shop_OnBuyHC");
		}
	}

	protected void OnCompletePurchase()
	{
		m_bIsRequesting = false;
		m_pShop = null;

		Debug.Log("OnCompletePurchase new Hero");

		// The store callback passes no result, so the last stored purchase result is read; when
		// there is none, only the sound plays.
		JsonObjectHelper pLastPurchaseResult = StoreManager.GetLastJsonPurchaseResult();

		if(pLastPurchaseResult != null)
		{
			Hashtable hash = pLastPurchaseResult.GetHastable("result");
			ProcessResponse(hash);
		}

		VelsaniaAudioList.GetInstance().Play("Shop_OnBuyHC");
	}

	protected void ProcessResponse(Hashtable hash)
	{

		// Process new server data
		if(hash.ContainsKey("hero_save") && Player.GetInstance().GetHeroData() != null)
		{
			string sPlayerInfo = hash["hero_save"].ToString();

			Player.GetInstance().GetHeroData().FromJson(sPlayerInfo);
			// The unlocked hero becomes the player's current hero.
			Player.GetInstance().GetData().SetCurrentHeroType(m_eHero);

			// Activate gui panel
			if(m_delOnBuy != null)
			{
				// Called with -1 and 0 as the two level arguments.
				m_delOnBuy(m_eHero, -1, 0);
			}
		}

	}
}

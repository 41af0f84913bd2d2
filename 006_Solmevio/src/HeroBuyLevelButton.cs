/*
 * Shows a button that buys a pack of hero levels with premium cash. SetPackId works out the level
 * range the pack can reach and its summed, discounted price, and hides the button when the pack
 * would add nothing useful. A click opens a confirmation popup, or the shop prompt when cash is
 * short. Confirming saves the hero, syncs with the server, then buys the levels; the response
 * updates cash and hero data, fires a tutorial event and calls the delegate given to
 * SetChangeDelegate. The requesting flag is static, so one pending purchase blocks every instance.
 */
using UnityEngine;
using System.Collections;
using System;

public class HeroBuyLevelButton : MonoBehaviour, IContainerItem
{
	/// <summary>
	/// Static, so every instance shares it; it is set once a purchase starts and cleared when the
	/// purchase response arrives.
	/// </summary>
	protected static bool m_bIsRequesting;
	[SerializeField]
	protected UIButton m_buttonPurchase;
	[SerializeField]
	protected SpriteText m_labelAmount;
	[SerializeField]
	protected SpriteText m_labelPrice;
	[SerializeField]
	protected UIContainer m_pAlignPrice;
	[SerializeField]
	protected FindMatchDiscountTag m_pDiscount;

	protected HeroType m_eHero;
	protected Action<HeroType, int, int> m_delOnLevelUp;
	protected ServerDefs.BulletPack m_stBulletPackInfo;
	protected int m_iCashPrice;
	protected int m_iStartLevel;
	protected int m_iFinalLevel;


	#region Callback
	/// <summary>
	/// The sound is skipped while a request is pending, but AskLevels still runs and returns early
	/// on the same flag.
	/// </summary>
	protected void OnClickBuy()
	{
		if(!m_bIsRequesting)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}

		AskLevels();
	}
	#endregion


	#region Interface
	/// <summary>
	/// Alignment and size come from the purchase button so a container can lay this item out; with
	/// no button it reports Right alignment and a zero size.
	/// </summary>
	public ContainerAlignment.Alignment_Type GetAlignment(int axis)
	{
		if(m_buttonPurchase != null)
		{
			return m_buttonPurchase.GetAlignment(axis);
		}

		return ContainerAlignment.Alignment_Type.Right;
	}


	public Vector3 GetSize()
	{
		if(m_buttonPurchase != null)
		{
			return m_buttonPurchase.GetSize();
		}

		return Vector3.zero;
	}
	#endregion

	public void SetPackId(int iPack, HeroType eHero)
	{
		HeroData pHeroData = Player.GetInstance().GetHeroData();
		if(pHeroData == null)
		{
			SetVisible(false);
			return;
		}

		HeroInfo pHeroInfo = pHeroData.GetHeroInfo(eHero);
		if(pHeroInfo == null)
		{
			SetVisible(false);
			return;
		}

		m_stBulletPackInfo = WebServiceHandler.GetInstance().m_ServerDefs.GetLevelUpPack(iPack);
		m_eHero = eHero;

		int iStartLvl = pHeroInfo.GetLevel();
		int iHeroMaxLevel = GameDataReader.GetHeroMaxLevel(eHero);

		// The final level is capped at the hero's max level. Example: start 48, a pack of 10 and
		// max 50 give a final level of 50 and a delta of 2.
		int iFinalLvl = iStartLvl + m_stBulletPackInfo.m_iAmount;
		iFinalLvl = Mathf.Min(iFinalLvl, iHeroMaxLevel);

		int iDeltaLvl = iFinalLvl - iStartLvl;

		m_iCashPrice = 0;

		// Hidden when no level would be gained, or when a multi-level pack would add one level or
		// fewer. With start 49 and max 50, a pack of 10 is hidden but a pack of 1 stays visible.
		// Hiding also drops the level-up delegate.
		if(iDeltaLvl == 0 || (m_stBulletPackInfo.m_iAmount > 1 && iDeltaLvl <= 1))
		{
			SetVisible(false, false);
			return;
		}

		if(gameObject.activeSelf)
		{
			if(m_pDiscount != null)
			{
			}
		}
		else
		{
			// Fades in only when the object was inactive, so a button that is already shown is not
			// faded again.
			SetVisible(true, true);
		}

		float fDiscount = m_stBulletPackInfo.m_fFactor;

		if(m_pDiscount != null)
		{
			// The discount tag shows only for a factor strictly between 0.001 and 0.999, so
			// factors of 0 or 1 show no tag.
			if(fDiscount > 0.001f && fDiscount < 0.999f)
			{
				m_pDiscount.SetPriceFactor(fDiscount);
				m_pDiscount.SetVisible(true, false);
			}
			else
			{
				m_pDiscount.SetVisible(false, false);
			}
		}

		// The price is the sum of the production values of each level gained, start+1 through
		// final, and levels without data add nothing. Example: going from 48 to 50 adds the values
		// for 49 and 50, and the discount is then applied to the total.
		for(int i = iStartLvl + 1; i <= iFinalLvl; i++)
		{
			UnitData? stData = GameDataReader.GetHeroData(eHero, i);

			if(stData.HasValue)
			{
				int iPrice = stData.Value.GetProduction();
				m_iCashPrice	+= iPrice;
			}
		}

		m_iCashPrice = DorvenexUtility.ApplyPriceDiscount(m_iCashPrice, fDiscount);

		// Stored for the confirmation text, the purchase amount and the response callback.
		m_iFinalLevel = iFinalLvl;
		m_iStartLevel = iStartLvl;

		SetLabelAmount(iDeltaLvl);
		SetLabelPrice(m_iCashPrice);
	}

	public int GetPrice()
	{
		return m_iCashPrice;
	}


	public void SetVisible(bool bVisible, bool bAnimate = false)
	{
		if(bAnimate)
		{
			if(bVisible)
			{
				SetVisible(true);

				Component[] comps = gameObject.GetComponentsInChildren(typeof(IColorable), true);
				IColorable[] colorables = new IColorable[comps.Length];
				for(int i = 0; i < comps.Length; i++)
				{
					colorables[i] = (IColorable)comps[i];
				}

				VelsaniaFade.DoAlpha(colorables, EZAnimation.ANIM_MODE.From, 0, 1, EZAnimation.linear, 0.3f, 0f);
			}
			else
			{
				SetVisible(false);
			}

		}
		else
		{

			gameObject.SetActive(bVisible);

			if(bVisible == false)
			{
				m_delOnLevelUp = null;

				if(m_pDiscount != null)
				{
					m_pDiscount.SetVisible(false);
				}
			}
		}

	}

	public bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	public void SetLabelPrice(int iPrice)
	{
		if(m_labelPrice != null)
		{
			m_labelPrice.Text = UtilityScript.ThousandFormat(iPrice);

			if(m_pAlignPrice != null)
			{
				m_pAlignPrice.UpdatePosition();
			}
		}
	}

	public void SetLabelAmount(int iAmount)
	{
		if(m_labelAmount != null)
		{
			m_labelAmount.Text = Lokaki.GetText(1331)
			.Replace("<LevelAmount>", UtilityScript.ThousandFormat(iAmount));
		}
	}

	public void SetChangeDelegate(Action<HeroType, int, int> del)
	{
		m_delOnLevelUp = del;
	}

	protected void AskLevels()
	{
		if(m_bIsRequesting){return;}

		// Uses the price from the last SetPackId call; with too little cash the shop prompt is
		// shown instead of the popup.
		int iNeededCash = m_iCashPrice;

		if(!Player.HasCash(iNeededCash))
		{
			DorvenexUtility.ShowConfirmGoToShopping(iNeededCash);
			return;
		}

		RESOURCE_TYPE eResource = RESOURCE_TYPE.Cash;
		Color colorResource = DorvenexUtility.GetResourceColor(eResource);
		Color colorCommon = Defs.GUI_LIGHT_YELLOW_COLOR;

		GenericPopup pPop = GenericPopup.Spawn();

		string sTitle = Lokaki.GetText(424);
		// Each placeholder gets a color prefix and is closed with the [#] tag: hero and levels in
		// light yellow, price and resource name in the cash color.
		string sText =  Lokaki.GetText(1332)
			.Replace("<HeroName>", colorCommon + DorvenexUtility.HeroTypeToString(m_eHero) + "[#]")
			.Replace("<StartLevel>", colorCommon + DorvenexUtility.ToLevelFormat(m_iStartLevel) + "[#]")
			.Replace("<NewLevel>", colorCommon + DorvenexUtility.ToLevelFormat(m_iFinalLevel) + "[#]")
			.Replace("<Price>",colorResource + UtilityScript.ThousandFormat(m_iCashPrice) + "[#]")
			.Replace("<ResourceName>", colorResource + DorvenexUtility.ResourceTypeToString(eResource) + "[#]");

		pPop.SetConfirmResource(RESOURCE_TYPE.Cash);
		pPop.SetCloseButtonVisible(true);
		// Confirming runs RequestLevels; closing runs OnCancelLevelUp, which does nothing.
		pPop.ShowConfirm(sTitle, sText, RequestLevels, UtilityScript.ThousandFormat(m_iCashPrice));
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

		// The sync runs before the purchase. On a failed sync this method calls itself again,
		// retrying with no limit or delay while the loading screen blocks input.
		WebServiceHandler.GetInstance().SyncServer(-1, delegate(int passed, string act, string result, JsonObjectHelper resultJson)
		{
			if(passed == 1)
			{
				LoadingScreen.ShowLoading(null, LoadingScreen.INPUT_MODE.BlockAll, null, 0);

				// The purchased amount is the level delta, not the pack size, so a pack capped at
				// the max level buys only the levels up to it.
				int iAmount = m_iFinalLevel - m_iStartLevel;

				WebServiceHandler.GetInstance().PurchaseItem(m_eHero.ToString(), "HeroLevel", iAmount, OnConfirmPurchaseResponseHeroLevelUp);
			}
			else
			{

				RequestSaveHero();
			}
		});
	}

	protected void OnConfirmPurchaseResponseHeroLevelUp(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// Cleared before the result is checked, so a failed purchase lets any buy button be used
		// again.
		m_bIsRequesting = false;

		if(passed == 1)
		{
			LoadingScreen.CloseLoading();

			Hashtable hash = resultJson.GetHastable("result");


			// Save new crystals
			Player.GetInstance().GetData().SetCash(int.Parse(hash["preemium"].ToString()));

			// Process new server data
			if(hash.ContainsKey("hero_save") && Player.GetInstance().GetHeroData() != null)
			{
				// The hero data is rebuilt from the server save; the analytics event, tutorial
				// event and delegate run only when this save is present.
				string sPlayerInfo = hash["hero_save"].ToString();

				Player.GetInstance().GetHeroData().FromJson(sPlayerInfo);

				// Log Analytics
				if (m_stBulletPackInfo.m_iAmount == 1)
					AnalyticsEventsProxy.LogCrystalSpend("1 Hero Level", "Heroes Hall", m_iCashPrice);
				else
					AnalyticsEventsProxy.LogCrystalSpend("10 Hero Level ", "Heroes Hall", m_iCashPrice);
				// Trigger tutorial stuff
				RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroLevelUp, new object[]{m_eHero, m_iStartLevel, m_iFinalLevel});

				// Activate gui panel
				if(m_delOnLevelUp != null)
				{
					// Gets the hero and its start and final levels so the caller can refresh its
					// panel.
					m_delOnLevelUp(m_eHero, m_iStartLevel, m_iFinalLevel);
				}
			}

			VelsaniaAudioList.GetInstance().Play("Shop_OnBuyHC");
		}
	}
}

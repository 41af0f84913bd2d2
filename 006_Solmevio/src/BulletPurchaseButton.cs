/*
 * Purchase button for one bullet pack. SetPackId loads the pack from the server definitions, fills
 * the title and calls UpdateState, which enables the button only if the pack would not push the
 * player's bullets past the server maximum. A click plays a sound and opens a cash confirm popup.
 * Confirming runs AskBullets, which either sends a purchase request or hands the price to the shop
 * prompt when cash is short. On a successful reply the player's cash and bullets are overwritten
 * from the server result, a bullet-purchased event fires, the change delegate runs and the player
 * is saved.
 */
using System;
using System.Collections;
using UnityEngine;

public class BulletPurchaseButton : UIContainer
{
	[SerializeField]
	protected UIButton m_buttonPurchase;

	[SerializeField]
	protected SpriteText m_labelTitle;

	[SerializeField]
	protected ResourceIcon m_imgIcon;

	/// <summary>
	/// Filled by SetPackId; the click, state and purchase paths read price, amount and id from
	/// here, so SetPackId must run before any of them.
	/// </summary>
	protected ServerDefs.BulletPack m_stBulletPackInfo;

	protected CommonDefs.SimpleCommand m_delOnChange;

	public BulletPurchaseButton()
	{
	}

	protected void OnClickPurchase()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		GenericPopup genericPopup = GenericPopup.Spawn();
		if (genericPopup != null)
		{
			int price = this.m_stBulletPackInfo.m_iPrice;
			int amount = this.m_stBulletPackInfo.m_iAmount;
			string sMessage = Lokaki.GetText(0x72f).Replace("<Amount>", UtilityScript.ThousandFormat(amount, false));
			genericPopup.SetConfirmResource(RESOURCE_TYPE.Cash);
			genericPopup.ShowConfirm(Lokaki.GetText(0xa), sMessage, new CommonDefs.SimpleCommand(this.AskBullets), UtilityScript.ThousandFormat(price, false));
		}
	}

	public void SetChangeDelegate(CommonDefs.SimpleCommand del)
	{
		this.m_delOnChange = del;
	}

	public void SetPackId(int iPack)
	{
		this.m_stBulletPackInfo = WebServiceHandler.GetInstance().m_ServerDefs.GetBulletPack(iPack);
		if (this.m_labelTitle != null)
		{
			string sTitle;
			// An amount above 1 picks one text entry, and 1 or less picks the other; either way
			// the <Amount> token becomes the thousands-formatted amount.
			if (this.m_stBulletPackInfo.m_iAmount > 1)
			{
				sTitle = Lokaki.GetText(0x4d4);
			}
			else
			{
				sTitle = Lokaki.GetText(0x4d3);
			}
			sTitle = sTitle.Replace("<Amount>", UtilityScript.ThousandFormat(this.m_stBulletPackInfo.m_iAmount, false));
			this.m_labelTitle.Text = sTitle;
		}
		this.UpdateState();
	}

	public void UpdateState()
	{
		if (this.m_buttonPurchase == null)
		{
			return;
		}
		int bullet = Player.GetInstance().GetData().GetBullet();
		int bulletMax = WebServiceHandler.GetInstance().m_ServerDefs.GetBulletMax();
		// Example: 90 bullets plus a pack of 20 against a max of 100 gives 110 and disables the
		// button; a pack of 10 gives exactly 100 and stays enabled.
		int num = bullet + this.m_stBulletPackInfo.m_iAmount;
		if (num > bulletMax)
		{
			this.m_buttonPurchase.SetControlEnabled(false);
			// Buttons with a style name keep their style colors; only unstyled ones are tinted
			// here and in the enabled branch.
			if (!this.m_buttonPurchase.HasStyleName())
			{
				this.m_buttonPurchase.SetColor(Color.gray);
			}
			if (this.m_imgIcon != null)
			{
				this.m_imgIcon.SetColor(Color.gray);
				this.m_imgIcon.SetColorAlpha(0.25f);
			}
		}
		else
		{
			this.m_buttonPurchase.SetControlEnabled(true);
			if (!this.m_buttonPurchase.HasStyleName())
			{
				this.m_buttonPurchase.SetVerticalGradientColor(Defs.GUI_BUTTON_GREEN_TOP, Defs.GUI_BUTTON_GREEN_BOT);
			}
			if (this.m_imgIcon != null)
			{
				this.m_imgIcon.SetColor(Color.white);
				this.m_imgIcon.SetColorAlpha(1f);
			}
		}
		if (this.m_buttonPurchase.spriteText != null)
		{
			int price = this.m_stBulletPackInfo.m_iPrice;
			this.m_buttonPurchase.spriteText.Text = UtilityScript.ThousandFormat(price, false);
			// Re-lays out the container after the price text changes.
			base.UpdatePosition();
		}
	}

	protected void AskBullets()
	{
		int price = this.m_stBulletPackInfo.m_iPrice;
		// Cash is checked locally before any request is sent; on a shortfall nothing is sent and
		// the price goes to the shop prompt instead.
		if (Player.HasCash(price))
		{
			string passed = this.m_stBulletPackInfo.m_iId.ToString();
			string act = "Bullets";
			int num = this.m_stBulletPackInfo.m_iAmount;
			WebServiceHandler.GetInstance().PurchaseItem(passed, act, num, new WebServiceScript.ResultHandler(this.OnConfirmPurchaseResponseAttackBullet));
		}
		else
		{
			DorvenexUtility.ShowConfirmGoToShopping(price);
		}
	}

	protected void OnConfirmPurchaseResponseAttackBullet(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// Only passed == 1 counts as success; any other value leaves player data, events and the
		// delegate untouched.
		if (passed == 1)
		{
			Hashtable hastable = resultJson.GetHastable("result");
			// Cash and bullets are replaced with the totals in the server result, not adjusted
			// locally, so the keys "preemium" and "bullet" must hold integer text.
			Player.GetInstance().GetData().SetCash(int.Parse(hastable["preemium"].ToString()));
			int bullet = int.Parse(hastable["bullet"].ToString());
			Player.GetInstance().GetData().SetBullet(bullet);
			EventsHelper.OnBulletPurchased(this.m_stBulletPackInfo);
			this.CallChangeDelegate();
			Player.SerializePlayer();
		}
	}

	protected void CallChangeDelegate()
	{
		if (this.m_delOnChange != null)
		{
			this.m_delOnChange();
		}
	}
}

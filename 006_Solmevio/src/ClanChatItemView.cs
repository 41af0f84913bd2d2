/*
 * Chat row for clan chat that adds a donation button under the message. SetMaxWidth sizes the
 * content label around optional portraits and centres the button, then SetContent places the
 * timestamp and separator below both the text and the button. OnClickDonation opens a donation
 * menu anchored at the button for other players' requests. RemoveFromList takes the row out of its
 * scroll list, returns it to the pool, and drops its entry from the chat controller.
 */
using UnityEngine;

public class ClanChatItemView : ChatItemView
{
	[SerializeField]
	private UIButton m_btnClanDonation;

	private TroopDonationType m_eDonationType;

	public ClanChatItemView()
		: base()
	{
		return;
	}

	public TroopDonationType DonationType
	{
		get
		{
			return this.m_eDonationType;
		}
		set
		{
			this.m_eDonationType = value;
			if (this.m_btnClanDonation != null)
			{
				// The label is the same fixed text for every donation type; only the stored type
				// differs, and it is passed to the menu.
				this.m_btnClanDonation.Text = Briromex.GetText(0xb2);
			}
			return;
		}
	}

	public override void SetMaxWidth(float fMaxWidth, bool bRealign = false, bool bHasHero = false)
	{
		this.m_fMaxWidth = fMaxWidth;
		if (this.m_imgSeparator != null)
		{
			this.m_imgSeparator.SetSize(fMaxWidth, this.m_imgSeparator.height);
		}
		if (this.m_labelContent != null)
		{
			float fPortraitsWidth = 0f;
			if (this.m_imgHeroPortrait != null && this.m_imgPlayerRole != null)
			{
				if (bHasHero)
				{
					// Reserves room for two portraits, the hero and the role.
					fPortraitsWidth = this.DEFAULT_PORTRAIT_SIZE * 2f;
				}
				if (this.m_pPortraitsParent != null)
				{
					this.m_pPortraitsParent.SetActive(bHasHero);
				}
			}
			// With a width of 300, spacing of 5 and a portrait size of 40 for a hero row, the
			// label gets 300 - 10 - 80 = 210 and starts at x = 85.
			this.m_labelContent.maxWidth = fMaxWidth - 2f * this.m_fSpacing - fPortraitsWidth;
			Vector3 vLabelPosition = this.m_labelContent.transform.localPosition;
			vLabelPosition.x = this.m_fSpacing + fPortraitsWidth;
			if (this.m_btnClanDonation != null)
			{
				Vector3 vButtonPosition = this.m_btnClanDonation.transform.localPosition;
				vButtonPosition.x = fMaxWidth / 2f;
				this.m_btnClanDonation.transform.localPosition = vButtonPosition;
			}
			this.m_labelContent.transform.localPosition = vLabelPosition;
			if (bRealign)
			{
				// Re-setting the same text recomputes the timestamp and separator positions for
				// the new width.
				this.SetContent(this.m_labelContent.Text);
			}
		}
		return;
	}

	protected override void SetContent(string sText)
	{
		if (this.m_labelContent == null)
		{
			return;
		}
		this.m_labelContent.Text = sText;
		if (this.m_labelTimeStamp != null || this.m_imgSeparator != null)
		{
			float fLabelHeight;
			Vector3 localPosition;
			float y;
			if (this.m_labelContent is SpriteText)
			{
				float fHeight = (this.m_labelContent as SpriteText).GetSize().y;
				fLabelHeight = fHeight;
				// A SpriteText drops the row by its full height plus spacing; other labels drop it
				// by half their height plus 1. Either way the button's height is added so the row
				// sits below it.
				y = -(fHeight + this.m_fSpacing + ((this.m_btnClanDonation == null) ? 0f : this.m_btnClanDonation.height));
			}
			else
			{
				float fHalfHeight = this.m_labelContent.GetSize().y * 0.5f + 1f;
				fLabelHeight = fHalfHeight;
				y = -fHalfHeight - ((this.m_btnClanDonation == null) ? 0f : this.m_btnClanDonation.height);
			}
			if (this.m_labelTimeStamp != null)
			{
				localPosition = this.m_labelTimeStamp.transform.localPosition;
				localPosition.x = this.m_fMaxWidth;
				localPosition.y = y;
				this.m_labelTimeStamp.transform.localPosition = localPosition;
			}
			if (this.m_imgSeparator != null)
			{
				localPosition = this.m_imgSeparator.transform.localPosition;
				localPosition.y = y;
				this.m_imgSeparator.transform.localPosition = localPosition;
			}
		}
		return;
	}

	public void OnClickDonation()
	{
		// Clicking one's own request does nothing.
		if (this.GetChatItemData().GetContent().GetId() != Player.ID)
		{
			TroopDonationFloatMenu popup = UIPopupManager.GetPopup<TroopDonationFloatMenu>(false);
			if (popup != null)
			{
				// Opens the menu offset to the right of the button by the button's width.
				Vector3 a_pos = this.m_btnClanDonation.transform.position + new Vector3(this.m_btnClanDonation.width, 0f);
				popup.Open(a_pos, this, this.m_eDonationType, this.GetChatItemData().GetContent().GetId(), this.GetChatItemData().GetContent().GetDonationAvailableSpaces(), this.GetChatItemData().GetContent().GetDonationID(), this.GetChatItemData().GetContent().GetName(), this.m_btnClanDonation.transform);
			}
		}
		return;
	}

	public override void SetChatItemData(ChatController.ChatItem pChatItem)
	{
		base.SetChatItemData(pChatItem);
		return;
	}

	public void SetDonationBtnEnabled(bool bEnabled)
	{
		if (this.m_btnClanDonation != null)
		{
			DorvenexUtility.SetButtonColor(this.m_btnClanDonation, bEnabled);
			this.m_btnClanDonation.SetControlEnabled(bEnabled);
		}
		return;
	}

	public bool IsDonationButtonEnabled()
	{
		if (this.m_btnClanDonation != null)
		{
			return this.m_btnClanDonation.controlIsEnabled;
		}
		return false;
	}

	public void RemoveFromList()
	{
		if (this.GetScrollList() != null)
		{
			this.GetScrollList().RemoveItem(this, false, true);
			// The despawn is delayed by the list's position-ease duration.
			PoolOwner.Despawn(base.gameObject, this.GetScrollList().positionEaseDuration);
		}
		// Runs even when the row is not in a scroll list, so the controller's data is always
		// removed.
		ChatController.GetInstance().RemoveChatItem(this.GetChatItemData());
		return;
	}
}

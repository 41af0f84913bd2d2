using UnityEngine;
using Enums.Extensions;

/// <summary>
/// The chat: the messages of one channel (public, region, clan or war) newest on top, the channel
/// buttons with their unread counts, and the text field to write in the channel.
/// It slides up from the bottom of the screen; a drag on the mini chat moves it with the finger
/// (AnimateOpen) and FinishDrag ends the move open or closed.
/// </summary>
public class ChatPopup : DorvenexPopupBase, IChatEventReceiver
{
	#region Members

	protected const float SLIDE_DURATION = 0.3f;
	protected const float BORDERS_FADE_DURATION = 0.2f;

	[SerializeField] protected UIScrollList m_scrollChat;
	[SerializeField] protected UITextField m_txtMessage;
	[SerializeField] protected UIButton m_btnSend;

	[SerializeField] protected UIButton m_btnPublic;
	[SerializeField] protected UIButton m_btnRegion;
	[SerializeField] protected UIButton m_btnClan;
	[SerializeField] protected UIButton m_btnWar;

	[SerializeField] protected SpriteText m_labelCountPublic;
	[SerializeField] protected SpriteText m_labelCountRegion;
	[SerializeField] protected SpriteText m_labelCountClan;
	[SerializeField] protected SpriteText m_labelCountWar;

	/// <summary>
	/// The part that slides; its place in the prefab is the open position.
	/// </summary>
	[SerializeField] protected Transform m_tContent;

	/// <summary>
	/// How far below the open position the content is when the chat is closed.
	/// </summary>
	[SerializeField] protected float m_fClosedOffset = 2f;

	/// <summary>
	/// The frame around the chat, faded out while it is dragged.
	/// </summary>
	[SerializeField] protected GameObject m_pBorders;

	protected CHAT_ITEM_TYPE m_eCurrent = CHAT_ITEM_TYPE.Region;
	protected Vector3? m_vOpenPosition;
	protected bool m_bIgnoreShowAnim;

	#endregion

	#region MonoBehaviour

	protected override void Start()
	{
		base.Start();

		if (m_btnSend != null) m_btnSend.SetInputDelegate(OnClickSend);
		if (m_btnPublic != null) m_btnPublic.SetInputDelegate(OnClickPublic);
		if (m_btnRegion != null) m_btnRegion.SetInputDelegate(OnClickRegion);
		if (m_btnClan != null) m_btnClan.SetInputDelegate(OnClickClan);
		if (m_btnWar != null) m_btnWar.SetInputDelegate(OnClickWar);
	}

	#endregion

	#region Popup

	public override Color GetShadowColor()
	{
		return new Color(0f, 0f, 0f, 0.5f);
	}

	protected override Vector3 GetInitialSize()
	{
		return Vector3.one;
	}

	/// <summary>
	/// bIgnoreAnim opens the chat still closed at the bottom, for a drag to move it up.
	/// </summary>
	public void Open(bool bIgnoreAnim)
	{
		m_bIgnoreShowAnim = bIgnoreAnim;
		Open();
	}

	protected override void OnWake()
	{
		base.OnWake();

		if (InGameChat.HasInstance())
		{
			m_eCurrent = InGameChat.GetInstance().CurrentChannel;
		}
		SetChatFilter(m_eCurrent);
	}

	protected override void DoShowAnimation()
	{
		ClearAnimator();
		SetBordersVisible(true);

		if (m_bIgnoreShowAnim)
		{
			m_bIgnoreShowAnim = false;
			SetContentRatio(0f);
			OnShow(null);
			return;
		}

		SetContentRatio(0f);
		m_pMainAnimator = AnimatePosition.Do(GetContent().gameObject, EZAnimation.ANIM_MODE.To, GetOpenPosition(),
			new EZAnimation.Interpolator(EZAnimation.quadraticOut), SLIDE_DURATION, 0f, null, OnShow);
	}

	protected override void DoHideAnimation()
	{
		ClearAnimator();
		m_pMainAnimator = AnimatePosition.Do(GetContent().gameObject, EZAnimation.ANIM_MODE.To, GetClosedPosition(),
			new EZAnimation.Interpolator(EZAnimation.quadraticIn), SLIDE_DURATION, 0f, null, OnHide);
	}

	protected override void OnHide(EZAnimation anim)
	{
		base.OnHide(anim);
		SetContentRatio(1f);
	}

	#endregion

	#region Drag

	protected Transform GetContent()
	{
		return m_tContent != null ? m_tContent : transform;
	}

	protected Vector3 GetOpenPosition()
	{
		if (!m_vOpenPosition.HasValue)
		{
			m_vOpenPosition = GetContent().localPosition;
		}
		return m_vOpenPosition.Value;
	}

	protected Vector3 GetClosedPosition()
	{
		return GetOpenPosition() - new Vector3(0f, m_fClosedOffset, 0f);
	}

	/// <summary>
	/// 0 is closed at the bottom, 1 fully open.
	/// </summary>
	protected void SetContentRatio(float fRatio)
	{
		GetContent().localPosition = Vector3.Lerp(GetClosedPosition(), GetOpenPosition(), Mathf.Clamp01(fRatio));
	}

	/// <summary>
	/// Follows the finger: fRatio is how far up the chat is (0 closed, 1 open).
	/// </summary>
	public void AnimateOpen(float fRatio)
	{
		ClearAnimator();
		SetContentRatio(fRatio);
	}

	/// <summary>
	/// The drag ended: the chat goes on to open (bOpen) or closes; fRatio is how much of that way
	/// was already done, so the rest takes the same speed.
	/// </summary>
	public void FinishDrag(bool bOpen, float fRatio)
	{
		ClearAnimator();
		float fDuration = SLIDE_DURATION * Mathf.Clamp01(1f - fRatio);

		if (bOpen)
		{
			AnimateBorders(true);
			m_pMainAnimator = AnimatePosition.Do(GetContent().gameObject, EZAnimation.ANIM_MODE.To, GetOpenPosition(),
				new EZAnimation.Interpolator(EZAnimation.quadraticOut), fDuration, 0f);
		}
		else
		{
			m_pMainAnimator = AnimatePosition.Do(GetContent().gameObject, EZAnimation.ANIM_MODE.To, GetClosedPosition(),
				new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDuration, 0f, null, OnDragClosed);
		}
	}

	protected void OnDragClosed(EZAnimation pAnim)
	{
		// Already at the bottom: the close has nothing left to slide.
		m_bIgnoreShowAnim = false;
		Close();
	}

	/// <summary>
	/// Fades the frame in (bShow) or out.
	/// </summary>
	public void AnimateBorders(bool bShow)
	{
		if (m_pBorders == null)
		{
			return;
		}

		Component[] vColorables = m_pBorders.GetComponentsInChildren(typeof(IColorable), true);
		IColorable[] vSprites = new IColorable[vColorables.Length];
		for (int i = 0; i < vColorables.Length; ++i)
		{
			vSprites[i] = vColorables[i] as IColorable;
		}

		if (bShow)
		{
			m_pBorders.SetActive(true);
		}
		VelsaniaFade.DoAlpha(vSprites, EZAnimation.ANIM_MODE.To, bShow ? 1f : 0f, new EZAnimation.Interpolator(EZAnimation.linear),
			BORDERS_FADE_DURATION, 0f, null, null);
	}

	protected void SetBordersVisible(bool bVisible)
	{
		if (m_pBorders != null)
		{
			m_pBorders.SetActive(bVisible);
		}
	}

	#endregion

	#region Channels

	/// <summary>
	/// The channel shown.
	/// </summary>
	public CHAT_ITEM_TYPE GetCurrent()
	{
		return m_eCurrent;
	}

	/// <summary>
	/// Shows the channel: its messages are read and it becomes the chat's current channel.
	/// </summary>
	public void SetChatFilter(CHAT_ITEM_TYPE eType)
	{
		m_eCurrent = eType;

		if (InGameChat.HasInstance())
		{
			InGameChat.GetInstance().ChangeRoom(eType);

			InGameChatRoom pRoom = InGameChat.GetInstance().GetRoom(eType);
			if (pRoom != null)
			{
				pRoom.EraseMessageCount(true);
			}
		}

		UpdateChannelCounts();
		RefreshChatItems();
	}

	protected void UpdateChannelCounts()
	{
		SetChannelCount(m_labelCountPublic, CHAT_ITEM_TYPE.Public);
		SetChannelCount(m_labelCountRegion, CHAT_ITEM_TYPE.Region);
		SetChannelCount(m_labelCountClan, CHAT_ITEM_TYPE.Clan);
		SetChannelCount(m_labelCountWar, CHAT_ITEM_TYPE.War);
	}

	protected void SetChannelCount(SpriteText pLabel, CHAT_ITEM_TYPE eType)
	{
		if (pLabel == null)
		{
			return;
		}

		int iCount = 0;
		if (InGameChat.HasInstance())
		{
			InGameChatRoom pRoom = InGameChat.GetInstance().GetRoom(eType);
			if (pRoom != null)
			{
				iCount = pRoom.GetMessageCount();
			}
		}

		pLabel.gameObject.SetActive(iCount > 0);
		pLabel.Text = iCount.ToString();
	}

	protected void OnClickPublic(ref POINTER_INFO ptr) { OnClickChannel(ref ptr, CHAT_ITEM_TYPE.Public); }
	protected void OnClickRegion(ref POINTER_INFO ptr) { OnClickChannel(ref ptr, CHAT_ITEM_TYPE.Region); }
	protected void OnClickClan(ref POINTER_INFO ptr) { OnClickChannel(ref ptr, CHAT_ITEM_TYPE.Clan); }
	protected void OnClickWar(ref POINTER_INFO ptr) { OnClickChannel(ref ptr, CHAT_ITEM_TYPE.War); }

	protected void OnClickChannel(ref POINTER_INFO ptr, CHAT_ITEM_TYPE eType)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			SetChatFilter(eType);
		}
	}

	#endregion

	#region Items

	/// <summary>
	/// Empties the list (the chat's messages stay in ChatController).
	/// </summary>
	public void ClearChatItems()
	{
		if (m_scrollChat != null)
		{
			m_scrollChat.ClearList(true);
		}
	}

	protected void RefreshChatItems()
	{
		ClearChatItems();
		if (!ChatController.HasInstance())
		{
			return;
		}

		ChatController.ChatItem[] vItems = ChatController.GetInstance().GetChatItems(m_eCurrent);
		for (int i = 0; i < vItems.Length; ++i)
		{
			AddChatItem(vItems[i]);
		}
	}

	/// <summary>
	/// Adds the message on top; a clan donation request of another player gets its donate button.
	/// </summary>
	protected void AddChatItem(ChatController.ChatItem pChatItem)
	{
		if (m_scrollChat == null || pChatItem == null || pChatItem.GetContent() == null)
		{
			return;
		}

		InGameChatMessage pContent = pChatItem.GetContent();
		ChatItemView pView;
		if (pChatItem.GetChatType().Has(CHAT_ITEM_TYPE.Clan) && pContent.IsDonationMessage() && pContent.GetId() != Player.ID)
		{
			ClanChatItemView pClanView = DorvenexPools.SpawnClanChatItemView();
			if (pClanView != null)
			{
				pClanView.DonationType = (pContent.GetChatItemType() == CHAT_ITEM_TYPE.DonateTroop) ? TroopDonationType.UNIT : TroopDonationType.DEFENDER;
				pClanView.SetDonationBtnEnabled(SingletonClass<ClanTroopDonationsController>.GetInstance().IsItemValid(pContent.GetDonationID()));
			}
			pView = pClanView;
		}
		else
		{
			pView = DorvenexPools.SpawnChatItemView();
		}

		if (pView == null)
		{
			return;
		}

		if (pChatItem.GetChatType().Has(CHAT_ITEM_TYPE.System))
		{
			pView.SetMaxWidth(m_scrollChat.viewableArea.x);
		}
		else
		{
			pView.SetMaxWidth(m_scrollChat.viewableArea.x, false, pChatItem.GetHero() != HeroType.Generic || pChatItem.IsDeveloper() || pChatItem.GetChatType().Has(CHAT_ITEM_TYPE.Events));
		}
		pView.SetSingleLineMessage(false);
		pView.SetChatItemData(pChatItem);
		m_scrollChat.InsertItem(pView, 0);
	}

	public void OnChatItemAdded(ChatController.ChatItem pChatItem)
	{
		if (!IsOpen() || pChatItem == null)
		{
			return;
		}

		if (pChatItem.GetChatType().Has(m_eCurrent))
		{
			AddChatItem(pChatItem);
		}
		UpdateChannelCounts();
	}

	#endregion

	#region Send

	protected void OnClickSend(ref POINTER_INFO ptr)
	{
		if (ptr.evt != Defs.GUI_PRESS_EVENT || m_txtMessage == null || !InGameChat.HasInstance())
		{
			return;
		}

		InGameChat pChat = InGameChat.GetInstance();
		string sMessage = m_txtMessage.Text;
		if (pChat.CanSendMessage(pChat.GetRoomName(m_eCurrent), sMessage))
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			pChat.SendChatMessage(sMessage.Trim(), m_eCurrent);
			m_txtMessage.Text = string.Empty;
		}
	}

	#endregion
}

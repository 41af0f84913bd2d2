/*
 * Displays one chat message as a pooled list row: a role or VIP badge, a hero, system or developer
 * portrait, the message text, a timestamp and a separator line. SetChatItemData fills the row from
 * a ChatController.ChatItem that is kept in base.Data. SetMaxWidth stores the width that
 * SetContent then uses to place the timestamp, so width should be set before content is laid out.
 * OnSpawn adds the collider and tap handler, and a tap opens a player menu whose buttons read the
 * target player from base.Data. OnDespawn removes that handler, clears the data and resets alpha
 * so a reused row starts clean.
 */
using System;
using System.Collections.Generic;
using Enums.Extensions;
using UnityEngine;

public class ChatItemView : UIListItemContainer, IPoolObject
{
	[SerializeField]
	protected float m_fSpacing;

	/// <summary>
	/// Assigned only by SetMaxWidth; SetContent uses it as the timestamp's x position.
	/// </summary>
	protected float m_fMaxWidth;

	[SerializeField]
	protected SpriteTextBase m_labelContent;

	[SerializeField]
	protected SpriteText m_labelTimeStamp;

	[SerializeField]
	protected SpriteRoot m_imgSeparator;

	[SerializeField]
	protected SimpleSprite m_imgHeroPortrait;

	[SerializeField]
	protected SimpleSprite m_imgPlayerRole;

	[SerializeField]
	protected GameObject m_pPortraitsParent;

	protected float DEFAULT_PORTRAIT_SIZE = 16f;

	/// <summary>
	/// Filled in Start with every IColorable under this object, inactive ones included, so
	/// OnDespawn can restore full alpha on all of them.
	/// </summary>
	protected IColorable[] m_vSprites;

	private HeroType m_ePortraitHero;

	/// <summary>
	/// These buttons are shared static instances; OpenPlayerMenu pushes a fresh callback onto one
	/// each time the menu is built and lists the result.
	/// </summary>
	private static GenericFloatingPopupButton GFP_Visit = new GenericFloatingPopupButton(249, "ButtonConfirm", null);

	private static GenericFloatingPopupButton GFP_AddFriend = new GenericFloatingPopupButton(248, "ButtonConfirm", null);

	private static GenericFloatingPopupButton GFP_PvtMessage = new GenericFloatingPopupButton(1303, "ButtonConfirm", null);

	private static GenericFloatingPopupButton GFP_ClanInvite = new GenericFloatingPopupButton(312, "ButtonMisc4", null);

	private static GenericFloatingPopupButton GFP_ClanDetail = new GenericFloatingPopupButton(166, "ButtonMisc", null);

	private static GenericFloatingPopupButton GFP_RequestRecruit = new GenericFloatingPopupButton(1689, "ButtonConfirm", null);

	private static GenericFloatingPopupButton GFP_RequestTutoring = new GenericFloatingPopupButton(1690, "ButtonConfirm", null);

	private IPool m_pool;

	private InGameChatMessage m_pInviteContent;

	private InGameChatMessage m_pFriendContent;

	protected override void Awake()
	{
		base.Awake();
		if (m_labelContent == null)
		{
			return;
		}
		SpriteTextBase labelContent = m_labelContent;
		// Color tag parsing is switched on only for labels that are not VelsaniaSpriteText; those
		// labels keep their own setting.
		if (!(labelContent is VelsaniaSpriteText))
		{
			labelContent.parseColorTags = true;
		}
	}

	public override void Start()
	{
		base.Start();
		if (m_vSprites == null)
		{
			// Passing true includes inactive children, so sprites that are hidden when Start runs
			// still get their alpha reset on despawn.
			Component[] vColorables = base.gameObject.GetComponentsInChildren(typeof(IColorable), true);
			m_vSprites = new IColorable[vColorables.Length];
			for (int i = 0; i < vColorables.Length; i++)
			{
				m_vSprites[i] = (IColorable)vColorables[i];
			}
		}
	}

	public virtual void SetChatItemData(ChatController.ChatItem pChatItem)
	{
		if (pChatItem != null)
		{
			// Rebinding the same item reference skips all the rendering work and only reassigns
			// Data. A null item skips it too and just clears Data, which OnDespawn relies on.
			if (!object.ReferenceEquals(pChatItem, base.Data))
			{
				ChatRoleInfo chatRole = pChatItem.GetChatRole();
				// A role named exactly "VIP" shows a badge chosen by VIP rank; any other role, or
				// none, goes through the generic role texture lookup.
				if (chatRole != null && chatRole.GetName() == "VIP")
				{
					SetVipRolePortrait(pChatItem.GetVipRank());
				}
				else
				{
					SetRolePortrait(pChatItem.GetChatRole());
				}
				// The role badge is set before the portrait on purpose: the system and developer
				// portrait overload hides the role badge, and this order lets that win.
				if (pChatItem.GetChatType().Has(CHAT_ITEM_TYPE.Events))
				{
					SetHeroPortrait(ChatPortraitType.SYSTEM);
				}
				else if (pChatItem.IsDeveloper())
				{
					SetHeroPortrait(ChatPortraitType.DEV);
				}
				else
				{
					SetHeroPortrait(pChatItem.GetHero(), pChatItem.GetSkin());
				}
				SetContent(pChatItem.GetMessage(false));
				SetTimeStamp(pChatItem.GetTimeStamp());
				// Both System and Events items get the system chat color; every other item is
				// reset to white, because a pooled row may still carry the previous message's
				// color.
				if (pChatItem.GetChatType().Has(CHAT_ITEM_TYPE.System) || pChatItem.GetChatType().Has(CHAT_ITEM_TYPE.Events))
				{
					SetColor((Color)new RenrenorColor(Defs.GUI_CHAT_COLOR_SYSTEM));
				}
				else
				{
					SetColor(Color.white);
				}
				BoxCollider pCollider = GetComponent<BoxCollider>();
				if (pCollider != null)
				{
					// These fixed values replace any collider size from the prefab, so the hit
					// area is the same 240 by 25 box on every row, whatever its text height.
					pCollider.center = new Vector3(111f, 0f, 0f);
					pCollider.size = new Vector3(240f, 25f, 1f);
				}
			}
		}
		base.Data = pChatItem;
	}

	public ChatController.ChatItem GetChatItemData()
	{
		if (base.Data is ChatController.ChatItem)
		{
			return (ChatController.ChatItem)base.Data;
		}
		return null;
	}

	/// <summary>
	/// The content label's width is reduced by the spacing on both sides and by room for two
	/// portraits. For example, with fMaxWidth 240, spacing 4 and bHasHero true, maxWidth is 240 - 8
	/// - 32 = 200 and the label's x is 4 + 32 = 36. With bRealign, the current text is set again so
	/// the timestamp and separator move to match.
	/// </summary>
	public virtual void SetMaxWidth(float fMaxWidth, bool bRealign = false, bool bHasHero = false)
	{
		m_fMaxWidth = fMaxWidth;
		if (m_imgSeparator != null)
		{
			m_imgSeparator.SetSize(fMaxWidth, m_imgSeparator.height);
		}
		if (m_labelContent != null)
		{
			float fPortraitsWidth = 0f;
			// Room for the portraits is reserved only when both portrait sprites exist. Without
			// both, the portraits parent is not toggled and the label starts at the spacing.
			if (m_imgHeroPortrait != null && m_imgPlayerRole != null)
			{
				if (bHasHero)
				{
					fPortraitsWidth = DEFAULT_PORTRAIT_SIZE * 2f;
				}
				if (m_pPortraitsParent != null)
				{
					m_pPortraitsParent.SetActive(bHasHero);
				}
			}
			m_labelContent.maxWidth = fMaxWidth - 2f * m_fSpacing - fPortraitsWidth;
			Vector3 localPosition = m_labelContent.transform.localPosition;
			localPosition.x = m_fSpacing + fPortraitsWidth;
			m_labelContent.transform.localPosition = localPosition;
			if (bRealign)
			{
				SetContent(m_labelContent.Text);
			}
		}
	}

	public void SetSingleLineMessage(bool bSingleLine)
	{
		if (m_labelContent != null)
		{
			if (bSingleLine)
			{
				m_labelContent.multiline = false;
				// Single-line mode turns off wrapping and uses a maxHeight of 0.1; multiline mode
				// sets maxHeight back to 0.
				m_labelContent.maxHeight = 0.1f;
			}
			else
			{
				m_labelContent.multiline = true;
				m_labelContent.maxHeight = 0f;
			}
		}
	}

	protected virtual void SetContent(string sText)
	{
		if (m_labelContent == null)
		{
			return;
		}
		m_labelContent.Text = sText;
		// If there is neither a timestamp nor a separator, nothing needs to be placed under the
		// text, so only the text is set.
		if (m_labelTimeStamp == null && m_imgSeparator == null)
		{
			return;
		}
		float fHeight;
		float fOffsetY;
		// Both label kinds give the same offset below the text, but they measure it differently.
		// For a SpriteText 20 high with spacing 4, the offset is -(20 + 4) = -24. For any other
		// label 20 high, it is -(20 * 0.5 + 1) = -11, with no spacing added.
		if (m_labelContent is SpriteText)
		{
			fHeight = ((SpriteText)m_labelContent).GetSize().y;
			fOffsetY = 0f - (fHeight + m_fSpacing);
		}
		else
		{
			fHeight = m_labelContent.GetSize().y * 0.5f + 1f;
			fOffsetY = 0f - fHeight;
		}
		if (m_labelTimeStamp != null)
		{
			Vector3 localPosition = m_labelTimeStamp.transform.localPosition;
			// The timestamp sits at the row's right edge, so its x depends on SetMaxWidth having
			// been called first; until then it is 0.
			localPosition.x = m_fMaxWidth;
			localPosition.y = fOffsetY;
			m_labelTimeStamp.transform.localPosition = localPosition;
		}
		if (m_imgSeparator != null)
		{
			Vector3 vSeparatorPosition = m_imgSeparator.transform.localPosition;
			vSeparatorPosition.y = fOffsetY;
			m_imgSeparator.transform.localPosition = vSeparatorPosition;
		}
	}

	protected void SetTimeStamp(string sText)
	{
		if (m_labelTimeStamp != null)
		{
			m_labelTimeStamp.Text = sText;
		}
	}

	protected void SetColor(Color cColor)
	{
		if (m_labelContent != null && m_labelContent is IColorable)
		{
			((IColorable)m_labelContent).Color = cColor;
		}
	}

	public virtual void OnSpawn()
	{
		// Only rows with a VelsaniaSpriteText label are unhidden and given a collider and tap handler
		// here. This also assumes the timestamp and separator are assigned.
		if (GetLabelContent() is VelsaniaSpriteText)
		{
			GetLabelContent().Hide(false);
			m_labelTimeStamp.Hide(false);
			m_imgSeparator.Hide(false);
			CreateCollider();
		}
	}

	public virtual void OnDespawn()
	{
		if (m_imgHeroPortrait != null)
		{
			// Portrait textures are unloaded so a pooled row does not hold them while it is idle;
			// SetChatItemData loads them again on the next bind.
			m_imgHeroPortrait.UnloadAssetTexture();
		}
		if (m_imgPlayerRole != null)
		{
			m_imgPlayerRole.UnloadAssetTexture();
		}
		RemoveInputDelegate(OnItemClick);
		// Data must be cleared after the input delegate is removed, so a stray tap cannot reach
		// OpenPlayerMenu, which casts Data to ChatItem.
		SetChatItemData(null);
		Unclip();
		if (m_vSprites != null)
		{
			for (int i = 0; i < m_vSprites.Length; i++)
			{
				m_vSprites[i].SetColorAlpha(1f);
			}
		}
	}

	public virtual void OnDespawnIn(float fTime)
	{
	}

	public IPool PoolOwner
	{
		get
		{
			return m_pool;
		}
		set
		{
			m_pool = value;
		}
	}

	public void Despawn()
	{
		// Without an owning pool the object is destroyed rather than kept.
		if (PoolOwner != null)
		{
			PoolOwner.Despawn(base.gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public SpriteTextBase GetLabelContent()
	{
		return m_labelContent;
	}

	public void OnItemClick()
	{
		Scheduler.Execute(OpenPlayerMenu);
	}

	public void OpenPlayerMenu()
	{
		// No menu opens while a troop donation menu is showing. Outside the clan menu, the
		// floating popup must exist and not already be open, so a second tap cannot stack a second
		// menu.
		if (UIPopupManager.IsOpen<TroopDonationFloatMenu>())
		{
			return;
		}
		if (!IsOpenGenericAction())
		{
			if (SingletonComponent<GenericFloatingPopup>.GetInstance() == null)
			{
				return;
			}
			if (SingletonComponent<GenericFloatingPopup>.GetInstance().IsOpen())
			{
				return;
			}
		}
		InGameChatMessage content = ((ChatController.ChatItem)base.Data).GetContent();
		// No menu is shown for a negative id, for the local player's own messages or for system
		// messages.
		if (content.GetId() < 0)
		{
			return;
		}
		if (content.GetId() == Player.GetInstance().GetData().GetId() || content.IsSystemMessage())
		{
			return;
		}
		if (IsOpenGenericAction())
		{
			GenericPlayerActionPopup popup = UIPopupManager.GetPopup<GenericPlayerActionPopup>();
			if (popup != null)
			{
				// The target is built with the local player's clan id, not the sender's, and clan
				// detail is removed from the actions in this popup.
				PlayerInfo playerTarget = new PlayerInfo(content.GetId(), content.GetName(), ClanInfoController.Instance.ClanId);
				Vector3 offset = new Vector3(100f, 0f, 0f);
				popup.SetPlayerTarget(playerTarget);
				popup.SetUITarget(base.gameObject, offset);
				popup.SetActions(GenericPlayerActionPopup.ACTION.All.Remove(GenericPlayerActionPopup.ACTION.ClanDetail));
				popup.Open();
			}
		}
		else
		{
			List<GenericFloatingPopupButton> vButtons = new List<GenericFloatingPopupButton>();
			vButtons.Add(GFP_AddFriend.PushCallback(OnAddFriendClick));
			vButtons.Add(GFP_Visit.PushCallback(OnVisitClick));
			vButtons.Add(GFP_PvtMessage.PushCallback(OnPrivateMessageClick));
			// The veteran system offers at most one pairing button. A "new" player sees tutoring
			// only on a "veteran" sender's message, and a "veteran" player sees recruit only on a
			// "new" sender's message.
			if (WebServiceHandler.GetInstance().m_ServerDefs.IsVeteranSystemEnabled())
			{
				ChatRoleInfo chatRoleInfo = Player.GetInstance().GetData().GetChatRoleInfo();
				if (chatRoleInfo != null)
				{
					if (chatRoleInfo.IsPatent("new") && content.GetChatRole() != null && content.GetChatRole().IsPatent("veteran"))
					{
						vButtons.Add(GFP_RequestTutoring.PushCallback(OnRequestTutoringClick));
					}
					else if (chatRoleInfo.IsPatent("veteran") && content.GetChatRole() != null && content.GetChatRole().IsPatent("new"))
					{
						vButtons.Add(GFP_RequestRecruit.PushCallback(OnRequestRecruitClick));
					}
				}
			}
			if (content.HasClan())
			{
				vButtons.Add(GFP_ClanDetail.PushCallback(OnClanDetailClick));
			}
			// An invite is offered only if the local player has a clan, is allowed to invite, and
			// the sender has no clan.
			if (Player.GetInstance().GetData().HasClan() && ClanPermissionsController.Instance.CanInviteToClan && !content.HasClan())
			{
				vButtons.Add(GFP_ClanInvite.PushCallback(OnClanInviteClick));
			}
			// The header text's placeholders are filled with the sender's queen level, sugar
			// amount, hero type name and language name.
			string sHeader = Lokaki.GetText(1310).Replace("<QueenLevel>", content.GetQueenLevel().ToLevelFormat()).Replace("<Sugar>", content.GetSugarAmount()
				.ToString())
				.Replace("<HeroType>", DorvenexUtility.HeroTypeToString(content.GetHeroType()))
				.Replace("<Language>", UtilityScript.GetEnumLokakiText(content.GetLanguage()));
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			SingletonComponent<GenericFloatingPopup>.GetInstance().Show(vButtons, sHeader);
			// The popup keeps its own x but is moved to this row's world y, so it opens level with
			// the tapped message.
			Vector3 position = SingletonComponent<GenericFloatingPopup>.GetInstance().gameObject.transform.position;
			position.y = base.gameObject.transform.position.y;
			SingletonComponent<GenericFloatingPopup>.GetInstance().gameObject.transform.position = position;
		}
	}

	public void CloseFloatingMenu()
	{
		SingletonComponent<GenericFloatingPopup>.GetInstance().Close();
	}

	public void OnAddFriendClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			InGameChatMessage content = ((ChatController.ChatItem)base.Data).GetContent();
			// The message is stored in a field so the asynchronous response can still name this
			// player if Data has changed by the time it arrives.
			m_pFriendContent = content;
			WebServiceHandler.GetInstance().AddFriend(content.GetId(), OnFriendRequestResponse);
			CloseFloatingMenu();
		}
	}

	public void OnClanDetailClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			InGameChatMessage content = ((ChatController.ChatItem)base.Data).GetContent();
			ClanDetailsPopup popup = UIPopupManager.GetPopup<ClanDetailsPopup>();
			popup.Open(content.GetClanId(), ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()));
			CloseFloatingMenu();
		}
	}

	public void OnClanInviteClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			InGameChatMessage content = ((ChatController.ChatItem)base.Data).GetContent();
			m_pInviteContent = content;
			WebServiceHandler.GetInstance().InviteClanMember(content.GetId(), OnJoinToMyClanRequestResponse);
			CloseFloatingMenu();
		}
	}

	public void OnPlayerDetailClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
		}
	}

	public void OnVisitClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			InGameChatMessage content = ((ChatController.ChatItem)base.Data).GetContent();
			GameModeChanger.GetInstance().LoadVisitor(content.GetId());
			CloseFloatingMenu();
		}
	}

	public void OnPrivateMessageClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			InGameChatMessage content = ((ChatController.ChatItem)base.Data).GetContent();
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			DorvenexUtility.OpenPopupSendPrivateMessage(content.GetId(), content.GetName());
			CloseFloatingMenu();
		}
	}

	public void OnRequestTutoringClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			// Tutoring and recruit send the same link request; the buttons differ only in which
			// players see them.
			SendVeteranLink();
		}
	}

	public void OnRequestRecruitClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			SendVeteranLink();
		}
	}

	protected void SendVeteranLink()
	{
		InGameChatMessage content = ((ChatController.ChatItem)base.Data).GetContent();
		SingletonClass<VeteranSystemController>.GetInstance().RequestLink(content.GetId(), content.GetName());
	}

	private void OnJoinToMyClanRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// A passed value of 0 is handled as failure: the request's timeout is stopped and the
		// popup shows a clan-full message for ERROR_CLAN_IS_FULL or a generic message for anything
		// else.
		if (passed == 0)
		{
			WebServiceHandler.GetInstance().StopTimeOut(act);
			GenericPopup genericPopup = GenericPopup.Spawn();
			if (result == "ERROR_CLAN_IS_FULL")
			{
				genericPopup.ShowConfirm(Lokaki.GetText(409));
			}
			else
			{
				genericPopup.ShowConfirm(Lokaki.GetText(456));
			}
			return;
		}
		// Uses the message captured when the invite was sent, so a row that was despawned or
		// rebound by then still shows the invited name.
		InGameChatMessage content = m_pInviteContent;
		GenericPopup pResultPopup = GenericPopup.Spawn();
		pResultPopup.ShowConfirm(Lokaki.GetText(850), Lokaki.GetText(878).Replace("<Player>", content.GetName()), null);
	}

	private void OnFriendRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		InGameChatMessage content = m_pFriendContent;
		GenericPopup genericPopup = GenericPopup.Spawn();
		// The popup text depends only on whether passed is 0; result and resultJson are not read.
		if (passed == 0)
		{
			genericPopup.ShowConfirm(Lokaki.GetText(1312), Lokaki.GetText(1311).Replace("<Player>", content.GetName()), null);
		}
		else
		{
			genericPopup.ShowConfirm(Lokaki.GetText(850), Lokaki.GetText(851).Replace("<Player>", content.GetName()), null);
		}
	}

	/// <summary>
	/// Used for system and developer rows, this portrait overload also hides and collapses the role
	/// badge, so only the portrait shows.
	/// </summary>
	private void SetHeroPortrait(ChatPortraitType eType)
	{
		Texture2D textureForChatPortrait = DorvenexUtility.GetTextureForChatPortrait(eType, true);
		if (m_imgHeroPortrait == null)
		{
			return;
		}
		if (textureForChatPortrait != null)
		{
			m_imgHeroPortrait.SetTexture(textureForChatPortrait);
			// All portraits scale from DEFAULT_PORTRAIT_SIZE: this one is 16 by 16, the role badge
			// 12.8 by 12.8 (0.8 of that), and the VIP badge 11.68 wide by 16 high.
			m_imgHeroPortrait.SetSize(Vector3.one * DEFAULT_PORTRAIT_SIZE);
			m_imgHeroPortrait.Hide(false);
			m_imgPlayerRole.Hide(true);
			m_imgPlayerRole.SetSize(Vector3.zero);
		}
		else
		{
			// When no texture is found, the image is shrunk to zero as well as hidden, so it takes
			// up no space.
			m_imgHeroPortrait.SetSize(Vector3.zero);
			m_imgHeroPortrait.Hide(true);
		}
	}

	private void SetHeroPortrait(HeroType eType, AvailableSkin eSkin)
	{
		Texture2D textureForChatPortrait = DorvenexUtility.GetTextureForChatPortrait(eType, eSkin, true);
		if (m_imgHeroPortrait == null)
		{
			return;
		}
		if (textureForChatPortrait != null)
		{
			m_imgHeroPortrait.SetTexture(textureForChatPortrait);
			m_imgHeroPortrait.SetSize(Vector3.one * DEFAULT_PORTRAIT_SIZE);
			m_imgHeroPortrait.Hide(false);
		}
		else
		{
			m_imgHeroPortrait.SetSize(Vector3.zero);
			m_imgHeroPortrait.Hide(true);
		}
	}

	private void SetRolePortrait(ChatRoleInfo pRole)
	{
		Texture2D textureForChatRole = DorvenexUtility.GetTextureForChatRole(pRole);
		if (m_imgPlayerRole == null)
		{
			return;
		}
		if (textureForChatRole != null)
		{
			m_imgPlayerRole.SetTexture(textureForChatRole);
			m_imgPlayerRole.SetSize(Vector3.one * DEFAULT_PORTRAIT_SIZE * 0.8f);
			m_imgPlayerRole.Hide(false);
		}
		else
		{
			m_imgPlayerRole.SetSize(Vector3.zero);
			m_imgPlayerRole.Hide(true);
		}
	}

	private void SetVipRolePortrait(int iVipRank)
	{
		Texture2D vipTexture = DorvenexUtility.GetVipTexture(iVipRank);
		if (m_imgPlayerRole == null)
		{
			return;
		}
		if (vipTexture != null)
		{
			m_imgPlayerRole.SetTexture(vipTexture);
			m_imgPlayerRole.SetSize(new Vector3(DEFAULT_PORTRAIT_SIZE * 0.73f, DEFAULT_PORTRAIT_SIZE));
			m_imgPlayerRole.Hide(false);
		}
		else
		{
			m_imgPlayerRole.SetSize(Vector3.zero);
			m_imgPlayerRole.Hide(true);
		}
	}

	private void CreateCollider()
	{
		AddCollider();
		// Paired with RemoveInputDelegate in OnDespawn, so each spawn adds the handler once.
		AddInputDelegate(OnItemClick);
	}

	protected virtual void OnItemClick(ref POINTER_INFO ptr)
	{
		// Only taps open the menu; other pointer events are ignored.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			OnItemClick();
		}
	}

	private void OnDonationButtonClick()
	{
	}

	public bool IsOpenGenericAction()
	{
		// True only while the clan menu popup is open. This switches OpenPlayerMenu from the
		// floating button menu to the player action popup.
		if (UIPopupManager.IsOpen<ClanMenuPopup>())
		{
			return true;
		}
		return false;
	}
}

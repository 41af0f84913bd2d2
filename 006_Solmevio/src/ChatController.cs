/*
 * Keeps one shared, in-memory chat log of ChatItem entries, capped per chat type, and serves
 * filtered and ordered views of it to the UI. GetInstance creates the instance on first use and
 * calls Start, which subscribes to chat-room and clan trigger events and loads chat colours from
 * the "ChatColor" style. Incoming messages go through AddMessage or AddChatItem, which store the
 * item and then push it to whichever open menus and popups implement IChatEventReceiver. ChatItem
 * holds one line's type, sender, header and content, and builds the rich-text string shown for it.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class ChatController
{
	/// <summary>
	/// Created lazily by GetInstance and dropped by ClearInstance; after clearing, the next
	/// GetInstance builds a fresh instance and subscribes to events again.
	/// </summary>
	private static ChatController m_instance = null;

	/// <summary>
	/// Chronological log: new items are appended at the end, so index 0 is the oldest entry.
	/// </summary>
	protected readonly List<ChatItem> m_lChatItem = new List<ChatItem>();
	/// <summary>
	/// Per-type counters that enforce the 50-item cap; each add increments and each removal
	/// decrements the entry for that exact type value.
	/// </summary>
	private Dictionary<CHAT_ITEM_TYPE, int> m_vChatItemIndex = new Dictionary<CHAT_ITEM_TYPE, int>();

	public static ChatController GetInstance()
	{
		if(m_instance == null)
		{
			m_instance = new ChatController();
			// Start runs once, on creation, so event registration and colour loading happen before
			// the instance is first returned.
			m_instance.Start();
		}

		return m_instance;
	}

	public static bool HasInstance()
	{
		return m_instance != null;
	}

	public static void ClearInstance()
	{
		if(m_instance != null)
		{
			// Unsubscribes from trigger events before the reference is dropped, so an abandoned
			// instance no longer receives callbacks.
			m_instance.OnDestroy();
		}

		m_instance = null;
	}

	/// <summary>
	/// Walks the log oldest-first, or newest-first when bRecentOrder is set, keeping items that
	/// match eFilterType under Has and do not match eExcludeFilter; iAmount of -1 means no limit.
	/// For example, with iAmount 3 and bRecentOrder true, the result is the three newest matching
	/// items, newest first.
	/// </summary>
	public ChatItem[] GetChatItems(
		CHAT_ITEM_TYPE eFilterType,
		int iAmount,
		bool bRecentOrder,
		CHAT_ITEM_TYPE eExcludeFilter
	)
	{
		var lResults = new List<ChatItem>();

		for(int i = 0; i < m_lChatItem.Count; ++i)
		{
			// The limit is checked before each item is read, so the loop stops as soon as iAmount
			// matches have been collected.
			if(iAmount != -1 && lResults.Count >= iAmount)
			{
				break;
			}

			ChatItem pChatItem = null;

			if(bRecentOrder == true)
			{
				pChatItem = m_lChatItem[m_lChatItem.Count - i - 1];
			}
			else
			{
				pChatItem = m_lChatItem[i];
			}

			if(pChatItem == null)
			{
				continue;
			}

			if(pChatItem.GetChatType().Has(eFilterType))
			{
				// None as the exclude filter turns exclusion off, so nothing is dropped.
				if(eExcludeFilter != CHAT_ITEM_TYPE.None
					&& pChatItem.GetChatType().Has(eExcludeFilter))
				{
					continue;
				}

				lResults.Add(pChatItem);
			}
		}

		return lResults.ToArray();
	}

	public ChatItem[] GetChatItemsRecent(CHAT_ITEM_TYPE eFilterType, int iAmount = -1)
	{
		// Goes through the bool overload, so the event-chat option is still applied when choosing
		// what to exclude.
		return this.GetChatItems(eFilterType, iAmount, true, false);
	}

	public ChatItem[] GetChatItems(
		CHAT_ITEM_TYPE eFilterType,
		int iAmount = -1,
		bool bRecentOrder = false,
		bool bIgnoreEventFilter = false
	)
	{
		var eExcludeFilter = CHAT_ITEM_TYPE.None;

		// When the player has turned event chat off, items carrying the Events flag are hidden
		// from every view built through this overload.
		if(DorvenexGameSaver.IsOptionEnabled(
			DorvenexGameSaver.SAVE_LIST.EventChat,
			true
		) == false)
		{
			eExcludeFilter = CHAT_ITEM_TYPE.Events;
		}

		return this.GetChatItems(
			eFilterType,
			iAmount,
			bRecentOrder,
			eExcludeFilter
		);
	}

	/// <summary>
	/// Empties the log and then discards the singleton itself, so the next GetInstance returns a
	/// new controller with fresh counters.
	/// </summary>
	public void ClearChat()
	{
		if(m_lChatItem != null)
		{
			m_lChatItem.Clear();
		}

		ClearInstance();
	}

	public void ClearChat(CHAT_ITEM_TYPE pChatType)
	{
		int iChatCount = m_lChatItem.Count;

		// Iterates over a copy because removing from m_lChatItem while indexing it directly would
		// shift later items and skip some.
		var vChatItems = new ChatItem[iChatCount];

		for(int i=0; i<iChatCount;++i)
		{
			vChatItems[i] = m_lChatItem[i];
		}

		foreach(var pItem in vChatItems)
		{
			if(pItem != null
				&& pItem.GetChatType().Has(pChatType))
			{
				m_lChatItem.Remove(pItem);
				this.RemoveChatItemIndex(pItem.GetChatType());
			}
		}
	}

	/// <summary>
	/// Returns true only if pItem is in the log and its type matches eFilterType.
	/// </summary>
	public bool ContainsInChat(CHAT_ITEM_TYPE eFilterType, ChatItem pItem)
	{
		var lChatList = new List<ChatItem>();

		for(var iChatIndex=0; iChatIndex < m_lChatItem.Count; ++iChatIndex)
		{
			var chatItem = m_lChatItem[iChatIndex];

			if(chatItem == null)
			{
				continue;
			}

			if(chatItem.GetChatType().Has(eFilterType))
			{
				lChatList.Add(chatItem);
			}
		}

		return lChatList.Contains(pItem);
	}

	public bool ContainsTextInChat(CHAT_ITEM_TYPE eFilterType, string pText)
	{
		bool bResult = false;

		for(var iChatIndex=0; iChatIndex < m_lChatItem.Count; ++iChatIndex)
		{
			if(this.m_lChatItem[iChatIndex].GetChatType().Has(eFilterType)
				&& this.m_lChatItem[iChatIndex].GetContent().GetMessage() == pText)
			{
				bResult = true;
				break;
			}
		}

		return bResult;
	}

	public int GetChatItemsCount()
	{
		return m_lChatItem.Count;
	}

	/// <summary>
	/// Returns the new count for the type; a type seen for the first time starts at 0 and returns
	/// 1.
	/// </summary>
	private int AddChatItemIndex(CHAT_ITEM_TYPE eType)
	{
		int iResult = 0;

		if(m_vChatItemIndex.ContainsKey(eType))
		{
			m_vChatItemIndex.TryGetValue(eType, out iResult);
		}

		++iResult;

		m_vChatItemIndex[eType] = iResult;

		return iResult;
	}

	private void RemoveChatItemIndex(CHAT_ITEM_TYPE eType)
	{
		int iResult = 0;

		if(m_vChatItemIndex.ContainsKey(eType))
		{
			m_vChatItemIndex.TryGetValue(eType, out iResult);
		}

		// Floors at zero, so a counter at 1 or 0 becomes 0 and never goes negative.
		iResult = (iResult - 1 <= 0) ? 0 : iResult - 1;

		m_vChatItemIndex[eType] = iResult;
	}

	/// <summary>
	/// Scans from index 0 and removes the first item whose type matches under Has, which is the
	/// earliest-added such item.
	/// </summary>
	private void RemoveLastChatItem(CHAT_ITEM_TYPE eType)
	{
		for(var iChatIndex = 0; iChatIndex < this.m_lChatItem.Count; ++iChatIndex)
		{
			if(this.m_lChatItem[iChatIndex].GetChatType().Has(eType))
			{
				this.m_lChatItem.RemoveAt(iChatIndex);
				this.RemoveChatItemIndex(eType);
				break;
			}
		}
	}

	public void AddChatItem(ChatItem pItem, bool bIgnoreEvent = false)
	{
		if(pItem == null)
		{
			return;
		}

		CHAT_ITEM_TYPE eType = pItem.GetChatType();

		// Caps each type at 50 stored items. For example, the 51st Clan item raises the counter to
		// 51, the earliest Clan item is removed and the counter drops back to 50, and then the new
		// item is appended.
		if(this.AddChatItemIndex(eType) > 50)
		{
			this.RemoveLastChatItem(eType);
		}

		// The item is stored before receivers are notified, so event-chat filtering below affects
		// only notification; the item stays in the log either way.
		this.m_lChatItem.Add(pItem);

		// With bIgnoreEvent set, the item is stored silently and no receiver is told about it.
		if(bIgnoreEvent == false)
		{
			if(pItem.GetChatType().Has(CHAT_ITEM_TYPE.Events)
				&& DorvenexGameSaver.IsOptionEnabled(
					DorvenexGameSaver.SAVE_LIST.EventChat, true
				) == false)
			{
				return;
			}

			var pReceivers = this.GetChatEventReceivers();

			for(var iIndex=0; iIndex < pReceivers.Length; ++iIndex)
			{
				pReceivers[iIndex].OnChatItemAdded(pItem);
			}
		}
	}

	public void RemoveChatItem(ChatItem pItem)
	{
		if(this.m_lChatItem.Remove (pItem))
		{
			this.RemoveChatItemIndex(pItem.GetChatType());
		}
	}

	/// <summary>
	/// Collects, in order, the ManagementMenu and VisitingMenu panels and the ChatPopup and
	/// ClanMenuPopup popups, keeping only those that implement IChatEventReceiver; at most four
	/// receivers are returned.
	/// </summary>
	protected IChatEventReceiver[] GetChatEventReceivers()
	{
		var lReceivers = new List<IChatEventReceiver>();

		BaseViewer pPopup = PanelControllerBase.GetPanel<ManagementMenu>();

		if(pPopup is IChatEventReceiver)
		{
			lReceivers.Add(pPopup as IChatEventReceiver);
		}

		pPopup = PanelControllerBase.GetPanel<VisitingMenu>();

		if(pPopup is IChatEventReceiver)
		{
			lReceivers.Add(pPopup as IChatEventReceiver);
		}

		UIPopup pUIPopup = UIPopupManager.GetPopup<ChatPopup>(true);

		if(pUIPopup is IChatEventReceiver)
		{
			lReceivers.Add(pUIPopup as IChatEventReceiver);
		}

		pUIPopup = UIPopupManager.GetPopup<ClanMenuPopup>(true);

		if(pUIPopup is IChatEventReceiver)
		{
			lReceivers.Add(pUIPopup as IChatEventReceiver);
		}

		return lReceivers.ToArray();
	}

	public static void AddMessage(InGameChatMessage pMessage, CHAT_ITEM_TYPE eChatType)
	{
		// Any type without Events or System gains the Events flag. For example, a Region join
		// message becomes Region plus Events, so it is hidden when the event-chat option is off.
		if(
			!eChatType.Has(CHAT_ITEM_TYPE.Events)
			&& !eChatType.Has(CHAT_ITEM_TYPE.System)
		)
		{
			eChatType |= CHAT_ITEM_TYPE.Events;
		}

		var pChatItem = new ChatItem(eChatType);
		pChatItem.SetContent(pMessage);

		ChatController.GetInstance().AddChatItem(pChatItem);
	}

	#region Start-Destroy

	protected void Start()
	{
		// Clears any earlier registrations for this object first, so calling Start again does not
		// subscribe the handlers twice.
		RenrenorTriggerManager.RemoveEvent(this);

		RenrenorTriggerManager.AddEvent(
			RenrenorTriggerManager.EVENT.OnJoinChatRoom,
			this.OnJoinChatRoom
		);

		RenrenorTriggerManager.AddEvent(
			RenrenorTriggerManager.EVENT.OnJoinClan,
			this.OnJoinClan
		);

		// Colour slots 0 through 6 of the style fill the chat colour constants as "#"-prefixed hex
		// strings; without the style, the constants keep their current values.
		var pStyle = SpriteStyleManager.GetInstance().GetStyle("ChatColor");

		if(pStyle != null)
		{
			Defs.GUI_CHAT_COLOR_PLAYER_NAME = "#" + new RenrenorColor(pStyle.GetColor(0)).ToHex();
			Defs.GUI_CHAT_COLOR_CONTENT_PUBLIC = "#" + new RenrenorColor(pStyle.GetColor(1)).ToHex();
			Defs.GUI_CHAT_COLOR_CONTENT_CLAN = "#" + new RenrenorColor(pStyle.GetColor(2)).ToHex();
			Defs.GUI_CHAT_COLOR_SYSTEM = "#" + new RenrenorColor(pStyle.GetColor(3)).ToHex();
			Defs.GUI_CHAT_COLOR_DEV = "#" + new RenrenorColor(pStyle.GetColor(4)).ToHex();
			Defs.GUI_CHAT_COLOR_WAR_ALLY = "#" + new RenrenorColor(pStyle.GetColor(5)).ToHex();
			Defs.GUI_CHAT_COLOR_WAR_ENEMY = "#" + new RenrenorColor(pStyle.GetColor(6)).ToHex();
		}
	}

	protected void OnDestroy()
	{
		RenrenorTriggerManager.RemoveEvent(this);
	}

	protected void OnJoinChatRoom(RenrenorTriggerEvent pEvent)
	{
		var pRoom = pEvent.GetParam<InGameChatRoom>(0);

		if(pRoom != null)
		{
			var eType = pRoom.GetChatType();
			// Stays null for room types other than Region and War, so no join message is posted
			// for them.
			var sJoinMessage = (string)null;

			if(eType == CHAT_ITEM_TYPE.Region)
			{
				var sName = pRoom.GetName();
				// Strips the "Region_" prefix from the room name, so a room named "Region_North"
				// shows as "North".
				var sRegionName = sName.Replace("Region_" , string.Empty);
				sJoinMessage = Lokaki.GetText(1705).Replace(
					"<RoomName>" , sRegionName);
			}
			else if(eType == CHAT_ITEM_TYPE.War)
			{
				var sAllyName = ClanInfoController.Instance.ClanName;
				var sEnemyName = ClanInfoController.Instance.WarTargetName;
				sJoinMessage = Lokaki.GetText(1706).Replace(
					"<AllyClanName>" , sAllyName).Replace(
						"<EnemyClanName>" , sEnemyName);
			}

			if(string.IsNullOrEmpty(sJoinMessage) == false)
			{
				var pMessage = InGameChatMessage.SystemMessage(sJoinMessage);

				AddMessage(pMessage , eType);
			}
		}
	}

	/// <summary>
	/// Joining a clan only arms the popup-sleep handler; the war room is joined later, from
	/// OnPopupOnSleep.
	/// </summary>
	protected void OnJoinClan(RenrenorTriggerEvent pEvent)
	{
		RenrenorTriggerManager.AddEvent(
			RenrenorTriggerManager.EVENT.OnPopupOnSleep,
			this.OnPopupOnSleep
		);
	}

	protected void OnPopupOnSleep(RenrenorTriggerEvent pEvent)
	{
		var pPopup = UIPopupManager.GetInstance().GetCurrentPopup();

		// Acts only when no popup is showing or the current one is the chat popup; in that case it
		// joins the war room if InGameChat exists, then cancels the event.
		if(pPopup == null || pPopup is ChatPopup)
		{
			if(InGameChat.HasInstance())
			{
				InGameChat.GetInstance().JoinWarRoom();
			}

			pEvent.Cancel();
		}
	}

	#endregion

	#region Dump

	public string DumpString()
	{
		// Produces one header line followed by one line per item; {1,3} right-aligns the index in
		// three characters, for example "[  7]: ...".
		var pString = new StringBuilder("Total Chats: " + m_lChatItem.Count);

		for (int iIndex = 0; iIndex < m_lChatItem.Count; ++iIndex)
		{
			var pItem = m_lChatItem[iIndex];
			pString.AppendFormat("\n[{1,3}]: {0}" , pItem.ToString() , iIndex);
		}

		return pString.ToString();
	}

	public void Dump()
	{
		Debug.Log(this.DumpString());
	}

	#endregion

	/// <summary>
	/// One chat line: its type flags, formatted timestamp, header, message content and sender name
	/// and clan.
	/// </summary>
	public class ChatItem
	{
		protected CHAT_ITEM_TYPE m_eChatType;

		protected string m_sTimeStamp;
		protected string m_sHeader;
		protected InGameChatMessage m_pContent;

		protected string m_sPlayerName = string.Empty;
		protected string m_sClanName = string.Empty;

		public ChatItem()
		{
			// Every constructor chains here, so each item is stamped with the local time at
			// creation.
			this.RefreshTimeStamp();
		}

		public ChatItem(CHAT_ITEM_TYPE eChatType)
			: this()
		{
			m_eChatType = eChatType;
		}

		public ChatItem(CHAT_ITEM_TYPE eChatType, string sHeader, InGameChatMessage pContent)
			: this()
		{
			m_eChatType = eChatType;
			m_sHeader = sHeader;
			m_pContent = pContent;
		}

		public void RefreshTimeStamp()
		{
			this.SetTimeStamp(System.DateTime.Now);
		}

		public void SetTimeStamp(System.DateTime pTime)
		{
			// The time is formatted with a pattern taken from localized text 440.
			m_sTimeStamp = pTime.ToString(Lokaki.GetText(440));
		}

		/// <summary>
		/// With bAsInnerClan, the header is rebuilt from the sender's clan rank. A sender with no
		/// rank gets text 441, which is returned without being stored. A ranked sender's header is
		/// overwritten in m_sHeader, so later plain calls also return the rank form.
		/// </summary>
		public string GetHeader(bool bAsInnerClan = false)
		{
			if(bAsInnerClan == true)
			{
				Defs.CLAN_PATENTS patent = ClanInfoController.Instance.GetMemberPatent(
					this.GetPlayerName()
				);

				if(Defs.CLAN_PATENTS.NONE == patent)
				{
					return Lokaki.GetText(441)
						.Replace("<PlayerName>" , this.GetPlayerName());
				}
				else
				{
					string strGuildType = DorvenexUtility.ClanPatentToString(
						patent
					);

					m_sHeader = Lokaki.GetText(1117)
						.Replace("<PlayerName>" , this.GetPlayerName())
						.Replace("<GuildRank>" , strGuildType);
				}
			}

			return m_sHeader;
		}

		public InGameChatMessage GetContent()
		{
			return m_pContent;
		}

		public string GetTimeStamp()
		{
			return m_sTimeStamp;
		}

		public CHAT_ITEM_TYPE GetChatType()
		{
			return m_eChatType;
		}

		/// <summary>
		/// An empty or null clan name selects the name-only template 441; otherwise template 442
		/// includes the clan name.
		/// </summary>
		public void SetPlayerInfo(string sPlayerName, string sClanName = "")
		{
			m_sPlayerName = sPlayerName;
			m_sClanName = sClanName;

			if(string.IsNullOrEmpty(sClanName))
			{
				m_sHeader = Lokaki.GetText(441)
					.Replace("<PlayerName>", m_sPlayerName);
			}
			else
			{
				m_sHeader = Lokaki.GetText(442)
					.Replace("<PlayerName>", m_sPlayerName)
					.Replace("<GuildName>", m_sClanName);
			}
		}

		/// <summary>
		/// With bRaw, the header and content are used as stored; otherwise both are coloured by
		/// chat type, and both are then placed into template 449.
		/// </summary>
		public string GetMessage(bool bRaw = false)
		{
			string sHeader = string.Empty;
			string sContent = string.Empty;

			if(bRaw == true)
			{
				sHeader = this.GetHeader();
				sContent = this.GetContent().GetMessage();
			}
			else
			{
				bool bIsDev = this.IsDeveloper();
				bool bIsClanType = (m_eChatType.Has(CHAT_ITEM_TYPE.Clan)
					|| m_eChatType.Has(CHAT_ITEM_TYPE.War));

				if(!string.IsNullOrEmpty(this.GetHeader()))
				{
					// A header that already starts with a colour tag is used unchanged; otherwise
					// clan and war headers get the rank form, and the player-name colour is
					// applied.
					if(this.GetHeader().StartsWith("<color"))
					{
						sHeader = this.GetHeader();
					}
					else
					{
						sHeader = this.GetHeader(bIsClanType);
						sHeader = UtilityScript.RichTextParseColor(
							sHeader, Defs.GUI_CHAT_COLOR_PLAYER_NAME
						);
					}
				}

				if(!string.IsNullOrEmpty(this.GetContent().GetMessage()))
				{
					string sContentColor = null;

					// Events and System are checked first, so an item that also carries another
					// flag, such as Region plus Events, gets no content colour.
					if(
						m_eChatType.Has(CHAT_ITEM_TYPE.Events)
						|| m_eChatType.Has(CHAT_ITEM_TYPE.System)
					)
					{
					}
					else if(
						m_eChatType.Has(CHAT_ITEM_TYPE.Public)
						|| m_eChatType.Has(CHAT_ITEM_TYPE.Region)
					)
					{
						if(bIsDev == true)
						{
							sContentColor = Defs.GUI_CHAT_COLOR_DEV;
						}
						else
						{
							var eChatRole = this.GetChatRole();

							// A role colour is used only for a role with a non-negative index
							// whose name is not "NONE"; otherwise the public colour applies.
							if(eChatRole != null
								&& eChatRole.GetIndex() >= 0
								&& eChatRole.GetName() != "NONE")
							{
								sContentColor = WebServiceHandler.GetInstance()
									.m_ServerDefs.GetChatRoleColorTag(eChatRole.GetName());
							}
							else
							{
								sContentColor = Defs.GUI_CHAT_COLOR_CONTENT_PUBLIC;
							}
						}
					}
					else if(m_eChatType.Has(CHAT_ITEM_TYPE.Clan))
					{
						sContentColor = Defs.GUI_CHAT_COLOR_CONTENT_CLAN;
					}
					else if(m_eChatType.Has(CHAT_ITEM_TYPE.War))
					{
						int iClanId = this.m_pContent.GetClanId();

						// In war chat, the colour depends on whether the message's clan id equals
						// the player's own clan id.
						if(iClanId == ClanInfoController.Instance.ClanId)
						{
							sContentColor = Defs.GUI_CHAT_COLOR_WAR_ALLY;
						}
						else
						{
							sContentColor = Defs.GUI_CHAT_COLOR_WAR_ENEMY;
						}
					}

					// Tags in the message text are disabled before the colour wrap is added, so
					// the only tags in the result are the ones applied here.
					sContent = UtilityScript.RichTextDisableTags(
						this.GetContent().GetMessage()
					);

					if(!string.IsNullOrEmpty(sContentColor))
					{
						sContent = UtilityScript.RichTextParseColor(
							sContent, sContentColor
						);
					}
				}
			}

			var sFull = Lokaki.GetText(449)
				.Replace("<Header>", sHeader)
				.Replace("<Content>", sContent);

			// Removes leading spaces, which the template leaves when the header is empty.
			return sFull.TrimStart(new char[]{' '});
		}

		public void SetPlayerInfo(PlayerInfo pPlayer)
		{
			if(pPlayer == null)
			{
				// A null player gives an empty name and the clan name "null", which selects the
				// clan-name template.
				SetPlayerInfo(string.Empty , "null");
				return;
			}

			SetPlayerInfo(pPlayer.GetName(), pPlayer.GetClanName());
		}

		public void SetContent(InGameChatMessage sContent)
		{
			m_pContent = sContent;
		}

		public void SetFake()
		{
			var pPlayerInfo = new PlayerInfo();
			pPlayerInfo.SetFake();

			this.SetPlayerInfo(pPlayerInfo);

			// Two of the sample lines include the local player's name; one of the five is picked
			// at random.
			var vRandomChatText = new string[]{
				"Eae " + Player.GetInstance().GetData().GetName() + "? bao?",
				"ow " + Player.GetInstance().GetData().GetName() + ", entra na minha clan aew?",
				"Onde faço pra atacar alguem?",
				"alguém da um help aki pra mim",
				"Já tá em beta esse jogo?"
			};

			m_pContent = new InGameChatMessage(
				UtilityScript.GetRandomValue(vRandomChatText) , "someonw");
		}

		public string GetPlayerName()
		{
			return m_sPlayerName;
		}

		public string GetClanName()
		{
			return m_sClanName;
		}

		public override string ToString()
		{
			return string.Format(
				"[{0}] {1}: \"{2}\"",
				this.GetChatType(), this.GetHeader(), this.GetContent()
			);
		}

		public bool IsDeveloper()
		{
			// Developer status is decided only by comparing the clan name with two fixed strings.
			return (GetClanName() == "Solmevio Dev" || GetClanName() == "開発者");
		}

		public HeroType GetHero()
		{
			// This and the following accessors log an error and return a default value when no
			// content has been set; GetVipRank returns -1 without logging.
			if(m_pContent != null)
			{
				return m_pContent.GetHeroType();
			}
			else
			{
				Debug.LogError("Chat Content is NULL");
			}

			return HeroType.NOT_DEFINED;
		}

		public AvailableSkin GetSkin()
		{
			if(m_pContent != null)
			{
				return m_pContent.GetSkinType();
			}
			Debug.LogError("Chat Content is NULL");

			return AvailableSkin.Default;
		}

		public ChatRoleInfo GetChatRole()
		{
			if(m_pContent != null)
			{
				return m_pContent.GetChatRole();
			}
			Debug.LogError("Chat Content is NULL");

			return null;
		}

		public int GetVipRank()
		{
			if(m_pContent != null)
			{
				return m_pContent.GetVipLevel();
			}

			return -1;
		}
	}
}

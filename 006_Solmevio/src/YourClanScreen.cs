/*
 * Runs the clan screen: it shows the clan's name, description, badge, leader, war target,
 * victories, sugar, member and captain counts, a member list sorted by trophies, and the clan
 * chat. SetScreen is the usual entry: it clears the selection, shows or hides the manage and
 * war-request buttons by permission, and, when the menu's m_bDownloadClanData flag is set, calls
 * GetClanData. GetClanData asks ClanInfoController for clan info, and OnClanDownloadDataFinish
 * then fills the labels and asks for the members; their callback starts _PopulateList. Tapping a
 * member opens a player action popup whose promote, demote and kick actions call the web service,
 * and their callbacks act on m_pPreviousSelectedMember. SetClanMenu must run before Init,
 * SetScreen or any download, because m_pMenuReference is dereferenced there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class YourClanScreen : AutoReferenceMonoBehaviour
{
	[SerializeField]
	private SpriteText m_lblClanName;

	[SerializeField]
	private SpriteTextBase m_lblClanDescription;

	[SerializeField]
	private SpriteText m_lblPlayerName;

	[SerializeField]
	private SpriteText m_lblSugarValue;

	[SerializeField]
	private SpriteText m_lblWarVictoriesValue;

	[SerializeField]
	private SpriteText m_lblMembersValue;

	[SerializeField]
	private SpriteText m_lblClanLeaderValue;

	[SerializeField]
	private SpriteText m_lblClanWarTarget;

	[SerializeField]
	private SpriteText m_lblChatInfo;

	[SerializeField]
	private UITextField m_txtFieldChat;

	[SerializeField]
	private UISimpleSprite m_spriteNotification;

	[SerializeField]
	private UIButton m_btnLeaveClan;

	[SerializeField]
	private UIButton m_btnManageClan;

	[SerializeField]
	private UIButton m_btnWarRequests;

	[SerializeField]
	private UIButton m_btnSendMessage;

	[SerializeField]
	private UIScrollList m_scrollMembersInfo;

	[SerializeField]
	private UIScrollList m_scrollClanChat;

	[SerializeField]
	private SimpleSprite m_spriteClanIcon;

	[SerializeField]
	private SimpleSprite m_spriteClanWarTargetIcon;

	[SerializeField]
	private SpawnPool m_poolClanChat;

	[SerializeField]
	private SpawnPool m_pMemberItemPool;

	[SerializeField]
	private UISimpleSprite m_imgWarRequestNotification;

	[SerializeField]
	private UIContainer m_pWarInfoAligner;

	[SerializeField]
	private AutoSpriteControlBase m_imgSelector;

	[SerializeField]
	private GameObject m_ClanMemberItem;

	[SerializeField]
	private SpriteText m_lblCaptainsAmount;

	[SerializeField]
	private GameObject m_ClanChat;

	[SerializeField]
	private GameObject m_MembersArea;

	/// <summary>
	/// Owning menu popup, set by SetClanMenu and nulled in DeInit. It supplies the view state, tab
	/// notifications, the download flag and the leave and manage handlers.
	/// </summary>
	private ClanMenuPopup m_pMenuReference;

	/// <summary>
	/// Member row that holds the shared selector sprite. The kick, promote and demote callbacks
	/// read it when the server answers, so it must still be the member the action was chosen for.
	/// </summary>
	private MemberInfoItem m_pPreviousSelectedMember;

	private MemberInfoItem m_pPreviousSelectedFriend;

	/// <summary>
	/// Raw member entries from ClanInfoController.GetMembersList. Each entry has a "player"
	/// hashtable and a "role" value, and _PopulateList reads both.
	/// </summary>
	private Hashtable[] m_pPlayerList;

	private JsonObjectHelper[] m_pOrderedMembersList;

	private EZInputDelegate m_delOnClickMember;

	private ClanChatController m_pChatController;

	private int m_iJoinType;

	private int m_iMinimumSugar;

	private int m_iClanSugar;

	private int m_iClanTotalSugar;

	private int m_iClanFunds;

	private bool m_bIsAtWar;

	/// <summary>
	/// Stays -1 until clan data arrives. Only a value above zero lets the war-start popup open.
	/// </summary>
	private int m_iWarId = -1;

	/// <summary>
	/// Starts at 1 to match the lower clamp in SetMembers.
	/// </summary>
	private int m_iMembersAmount = 1;

	/// <summary>
	/// Last member tapped other than the local player. AddClanActions reads its patent to decide
	/// which actions to offer.
	/// </summary>
	protected MemberInfoItem m_pMemberSelected;

	/// <summary>
	/// Badge spawned from ClanIconFactory and laid over m_spriteClanIcon. It is despawned before a
	/// new one replaces it.
	/// </summary>
	private ClanIcon m_pClanICon;

	/// <summary>
	/// Enemy badge spawned over m_spriteClanWarTargetIcon while the clan is at war. It is despawned
	/// when the war ends or the icon is respawned.
	/// </summary>
	private ClanIcon m_pEnemyWarIcon;

	private float m_fLastSentMsg;

	/// <summary>
	/// If no member pool was assigned, a backup managed pool is built from m_ClanMemberItem that
	/// survives scene loads. Start then wires the chat input, fills the chat from cached messages,
	/// and, if donation items still need checking, validates them so
	/// OnValidateDonationItemsResponse can set their buttons.
	/// </summary>
	private void Start()
	{
		if (m_pMemberItemPool == null)
		{
			m_pMemberItemPool = SpawnPool.Create<ManagedSpawnPool>(m_ClanMemberItem, "ClanMemberInfoItemPoolBkp", destroyOnLoad: false);
		}
		m_btnSendMessage.SetInputDelegate(OnClickSendMessage);
		m_txtFieldChat.SetInputDelegate(OnClickMessageField);
		m_txtFieldChat.AddCommitDelegate(OnDoneClick);
		m_pChatController = new ClanChatController(m_scrollClanChat);
		ResetClanChat();
		if (SingletonClass<ClanTroopDonationsController>.GetInstance().HasItemsToValidate())
		{
			SingletonClass<ClanTroopDonationsController>.GetInstance().ValidateDonations(OnValidateDonationItemsResponse);
		}
	}

	/// <summary>
	/// Handles the clan info reply. A failure (passed == 0) leaves the clan chat room, sets the
	/// player's clan id to -1, clears the cached clan info and makes the menu redraw. On success it
	/// requests the member list, then fills the labels. Most values come from ClanInfoController,
	/// but the leader name and victories are read from the raw "clan" JSON.
	/// </summary>
	private void OnClanDownloadDataFinish(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (m_pMenuReference.CurrentView == ClanMenuPopup.ClanMenuView.Clan)
		{
			for (int i = 0; i < m_pMenuReference.m_ClanInfoObjects.Length; i++)
			{
				m_pMenuReference.m_ClanInfoObjects[i].SetActive(true);
			}
			for (int j = 0; j < m_pMenuReference.m_LeaderClanInfoObjects.Length; j++)
			{
				m_pMenuReference.m_LeaderClanInfoObjects[j].SetActive(true);
			}
		}
		if (passed == 0)
		{
			if (InGameChat.HasInstance())
			{
				InGameChat.GetInstance().LeaveClanRoom();
			}
			Player.GetInstance().GetData().SetClanId(-1);
			ClanInfoController.Instance.ClearInfo();
			if (m_pMenuReference != null)
			{
				m_pMenuReference.m_bDownloadClanData = false;
				m_pMenuReference.UpdateView();
			}
			return;
		}
		ClanInfoController.Instance.RequestMembersInfo(Player.GetInstance().GetData().GetClanId(), OnRequestClanMembersResponse);
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(result);
		// The "clan" field holds a JSON string that is parsed again, and "leader" is a hashtable
		// inside it.
		JsonObjectHelper jsonObjectHelper2 = new JsonObjectHelper(jsonObjectHelper.GetString("clan", null));
		JsonObjectHelper jsonObjectHelper3 = new JsonObjectHelper(jsonObjectHelper2.GetHastable("leader"));
		m_spriteClanIcon.gameObject.SetActive(true);
		SetClanInfo(ClanInfoController.Instance.ClanName, ClanInfoController.Instance.ClanDescription);
		m_pMenuReference.m_iManageJoinType = ClanInfoController.Instance.ClanJoinType;
		m_iMinimumSugar = ClanInfoController.Instance.ClanRequiredSugar;
		m_iJoinType = ClanInfoController.Instance.ClanJoinType;
		m_iClanSugar = ClanInfoController.Instance.ClanSugar;
		m_iClanFunds = ClanInfoController.Instance.ClanFunds;
		// Both ids must be positive to count as at war. For example, war id 12 with target id 0 is
		// not at war.
		m_bIsAtWar = (ClanInfoController.Instance.ClanWarId > 0 && ClanInfoController.Instance.ClanWarTargetId > 0);
		m_iWarId = ClanInfoController.Instance.ClanWarId;
		m_lblClanWarTarget.Text = ClanInfoController.Instance.WarTargetName;
		SetClanIcon(ClanInfoController.Instance.ClanBadgePath);
		m_iJoinType = ClanInfoController.Instance.ClanJoinType;
		SetClanLeader(jsonObjectHelper3.GetString("name", null));
		// A missing "victories" field shows as -1.
		m_lblWarVictoriesValue.Text = jsonObjectHelper2.GetInt("victories", -1).ToString();
		if (m_bIsAtWar)
		{
			m_spriteClanWarTargetIcon.gameObject.SetActive(true);
		}
		else
		{
			m_spriteClanWarTargetIcon.gameObject.SetActive(false);
		}
		// While at war any previous enemy icon is despawned and a new one is spawned, taking the
		// placeholder's parent, position and size. The placeholder is hidden once the icon spawns.
		if (m_bIsAtWar)
		{
			if (m_pEnemyWarIcon != null)
			{
				m_pEnemyWarIcon.Despawn();
			}
			m_pEnemyWarIcon = ClanIconFactory.GetInstance().SpawnClanIcon(0, ClanInfoController.Instance.WarTargetBadgePath);
			if (m_pEnemyWarIcon != null)
			{
				m_pEnemyWarIcon.transform.parent = m_spriteClanWarTargetIcon.transform.parent;
				m_pEnemyWarIcon.transform.localScale = Vector3.one;
				m_pEnemyWarIcon.transform.localPosition = m_spriteClanWarTargetIcon.transform.localPosition;
				m_pEnemyWarIcon.SetSize(m_spriteClanWarTargetIcon.GetSize());
				m_spriteClanWarTargetIcon.gameObject.SetActive(false);
			}
		}
		else if (m_pEnemyWarIcon != null)
		{
			m_spriteClanWarTargetIcon.gameObject.SetActive(false);
			m_pEnemyWarIcon.Despawn();
			m_pEnemyWarIcon = null;
		}
		// SetScreen hides m_spriteNotification and clears the selection, so the notification
		// checks below must run after it. It downloads again only if m_bDownloadClanData has been
		// set again since SetScreen last cleared it.
		SetScreen();
		// Tab 0 flags join requests, only for players allowed to accept them. Tab 1 flags war
		// requests, only for the leader. Tab 2 flags donation requests. These flags are only ever
		// set to true here.
		if (jsonObjectHelper2.GetInt("join_request_count", -1) > 0 && ClanPermissionsController.Instance.CanAcceptToClan)
		{
			m_spriteNotification.gameObject.SetActive(true);
			m_pMenuReference.SetTabNotifications(0, true);
		}
		else
		{
			m_spriteNotification.gameObject.SetActive(false);
		}
		if (jsonObjectHelper2.GetInt("war_request", -1) > 0 && ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()))
		{
			m_pMenuReference.SetTabNotifications(1, true);
		}
		if (jsonObjectHelper2.GetInt("donation_request", -1) > 0)
		{
			m_pMenuReference.SetTabNotifications(2, true);
		}
		SetSugar(m_iClanSugar);
		// The war-start popup appears once per device. The PlayerPrefs flag is written only if the
		// popup could be obtained and opened.
		if (!PlayerPrefsX.GetBool("HasShownWarInfoPopup") && m_iWarId > 0 && ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE)
		{
			ClanWarStartInfoPopup popup = UIPopupManager.GetPopup<ClanWarStartInfoPopup>();
			if (popup != null)
			{
				popup.Open(ClanInfoController.Instance.ClanName, ClanInfoController.Instance.WarTargetName, ClanInfoController.Instance.ClanBadgePath, ClanInfoController.Instance.WarTargetBadgePath);
				PlayerPrefsX.SetBool("HasShownWarInfoPopup", value: true);
			}
		}
		// Realigns the war info block after its label texts changed.
		if (m_pWarInfoAligner != null)
		{
			m_pWarInfoAligner.UpdatePosition();
		}
	}

	/// <summary>
	/// A failed member request is ignored, so the list keeps its current rows.
	/// </summary>
	private void OnRequestClanMembersResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed != 0)
		{
			m_pPlayerList = ClanInfoController.Instance.GetMembersList();
			OnMembersInfoDownloadFinish();
		}
	}

	private void OnClickSendMessage(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			SendMessage();
		}
	}

	private void OnClickMessageField(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			m_lblChatInfo.Text = string.Empty;
		}
	}

	/// <summary>
	/// Does nothing without a chat instance. The trimmed text goes through a byte round trip before
	/// the send check. What is sent is m_txtFieldChat.Text with bad words replaced. Any exception
	/// in this sequence is only logged, and the field keeps its text.
	/// </summary>
	private void SendMessage()
	{
		if (!InGameChat.HasInstance())
		{
			return;
		}
		InGameChat instance = InGameChat.GetInstance();
		string newText = m_txtFieldChat.Text.Trim();
		try
		{
			newText = ByteConversor.ByteToString(ByteConversor.StringToByte(newText), useUTF8: false);
			if (instance.CanSendMessage(instance.GetRoomName(CHAT_ITEM_TYPE.Clan), newText))
			{
				newText = NameValidator.ReplaceBadWords(m_txtFieldChat.Text);
				instance.SendChatMessage(newText, CHAT_ITEM_TYPE.Clan);
				m_txtFieldChat.Text = string.Empty;
				m_lblChatInfo.Text = string.Empty;
				// New chat rows are inserted at index 0, so scrolling to 0 shows the newest
				// message.
				m_scrollClanChat.ScrollListTo(0f, 0.3f, (EZAnimation.EASING_TYPE)15);
			}
		}
		catch
		{
			UnityEngine.Debug.LogError("Error while trying to send clan chat message");
		}
	}

	/// <summary>
	/// Committing the text field sends the message the same way the send button does.
	/// </summary>
	protected void OnDoneClick(IKeyFocusable pIsCommited)
	{
		SendMessage();
	}

	public void SetClanMenu(ClanMenuPopup pMenu)
	{
		m_pMenuReference = pMenu;
	}

	public void SetSugar(int iValue)
	{
		m_lblSugarValue.Text = UtilityScript.ThousandFormat(iValue);
	}

	public void SetClanInfo(string sName, string sDescription)
	{
		m_lblClanName.Text = sName;
		m_lblClanDescription.Text = sDescription;
	}

	public void SetClanLeader(string sPlayerName)
	{
		m_lblClanLeaderValue.Text = sPlayerName;
	}

	/// <summary>
	/// Clamps the count to the range 1 to the server maximum. With a maximum of 30, an input of 0
	/// shows "1/30" and 35 shows "30/30".
	/// </summary>
	public void SetMembers(int iQuantity)
	{
		if (iQuantity < 1)
		{
			iQuantity = 1;
		}
		else if (iQuantity > WebServiceHandler.ServerDefs.GetClanMaxMembers())
		{
			iQuantity = WebServiceHandler.ServerDefs.GetClanMaxMembers();
		}
		m_iMembersAmount = iQuantity;
		m_lblMembersValue.Text = iQuantity + "/" + WebServiceHandler.ServerDefs.GetClanMaxMembers();
	}

	/// <summary>
	/// The controller's count and the local counter change together. Only the local value is
	/// clamped by SetMembers.
	/// </summary>
	public void IncreaseMembers()
	{
		ClanInfoController.Instance.MembersAmount++;
		SetMembers(++m_iMembersAmount);
	}

	public void DecreaseMembers()
	{
		ClanInfoController.Instance.MembersAmount--;
		SetMembers(--m_iMembersAmount);
	}

	/// <summary>
	/// An empty name hides the target icon. Any other name shows it.
	/// </summary>
	public void SetWarTarget(string sName, int iIcon)
	{
		if (sName == string.Empty)
		{
			m_spriteClanWarTargetIcon.gameObject.SetActive(false);
			m_lblClanWarTarget.Text = sName;
		}
		else
		{
			m_spriteClanWarTargetIcon.gameObject.SetActive(true);
			m_lblClanWarTarget.Text = sName;
		}
	}

	/// <summary>
	/// Order matters here. The selection is dropped first, the buttons are set by permission, a
	/// download is started if the menu asked for one, and the chat is rebuilt last.
	/// </summary>
	public void SetScreen()
	{
		if (m_pPreviousSelectedMember != null)
		{
			SetItemSelected(m_pPreviousSelectedMember, bSelected: false);
			m_pPreviousSelectedMember.SetSelected(bSelected: false);
			m_pPreviousSelectedMember = null;
		}
		m_spriteNotification.gameObject.SetActive(false);
		if (m_pClanICon != null)
		{
			// Reapplies the icon's current texture to the icon.
			m_pClanICon.SetTexture(m_pClanICon.GetTexture());
		}
		if (ClanPermissionsController.Instance.CanManageClan)
		{
			m_btnManageClan.gameObject.SetActive(true);
			// Any war state other than 0 hides the war-requests button. At state 0, a player who
			// can manage war requests sees the button, and its dot stays hidden until
			// CheckHasWarRequest's reply. Without that permission the button's visibility is left
			// as it was.
			if (ClanInfoController.Instance.WarState != 0)
			{
				m_btnWarRequests.gameObject.SetActive(false);
			}
			else if (ClanPermissionsController.Instance.CanManageWarRequests)
			{
				m_btnWarRequests.gameObject.SetActive(true);
				m_imgWarRequestNotification.gameObject.SetActive(false);
				CheckHasWarRequest();
			}
		}
		else
		{
			m_btnManageClan.gameObject.SetActive(false);
			m_btnWarRequests.gameObject.SetActive(false);
		}
		if (m_pMenuReference.m_bDownloadClanData)
		{
			GetClanData();
			m_pMenuReference.m_bDownloadClanData = false;
		}
		ResetClanChat();
	}

	/// <summary>
	/// Blanks every label, hides the buttons and icons, and returns the member rows to the pool
	/// before the clan info request. OnClanDownloadDataFinish receives the reply.
	/// </summary>
	public void GetClanData()
	{
		m_lblClanDescription.Text = string.Empty;
		m_lblClanName.Text = string.Empty;
		m_lblClanWarTarget.Text = string.Empty;
		m_lblClanLeaderValue.Text = string.Empty;
		m_lblWarVictoriesValue.Text = string.Empty;
		m_lblSugarValue.Text = string.Empty;
		m_btnManageClan.gameObject.SetActive(false);
		m_btnWarRequests.gameObject.SetActive(false);
		m_spriteClanWarTargetIcon.gameObject.SetActive(false);
		m_spriteClanIcon.gameObject.SetActive(false);
		ClearList(bDestroy: false);
		DownloadClanData();
	}

	/// <summary>
	/// The placeholder sprite only provides the parent, position and size for the spawned badge,
	/// and it is hidden once the badge is placed. If no badge spawns, the placeholder is left as it
	/// was.
	/// </summary>
	public void SetClanIcon(string sResourcePath)
	{
		if (m_pClanICon != null)
		{
			m_pClanICon.Despawn();
		}
		m_pClanICon = ClanIconFactory.GetInstance().SpawnClanIcon(0, sResourcePath);
		if (m_pClanICon != null)
		{
			m_spriteClanIcon.gameObject.SetActive(true);
			m_pClanICon.transform.parent = m_spriteClanIcon.transform.parent;
			m_pClanICon.transform.localScale = Vector3.one;
			m_pClanICon.transform.localPosition = m_spriteClanIcon.transform.localPosition;
			m_pClanICon.SetSize(m_spriteClanIcon.GetSize());
			m_spriteClanIcon.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Only a null path does anything: it clears the placeholder's texture and hides it.
	/// </summary>
	public void SetWarTargetIcon(string sResourcePath)
	{
		if (sResourcePath == null)
		{
			m_spriteClanWarTargetIcon.LoadAssetTexture(null);
			m_spriteClanWarTargetIcon.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Builds a list sorted by "throphies", highest first, using insertion. Each entry is inserted
	/// before the first stored entry whose trophies are less than or equal to its own, and appended
	/// if none is. For example, 100, 300, 200 gives [100], then [300, 100], then [300, 200, 100].
	/// The first entry is always added, even without a "player" table.
	/// </summary>
	private IEnumerator _PopulateList()
	{
		ClearList(bDestroy: false);
		List<JsonObjectHelper> pMembers = new List<JsonObjectHelper>();
		for (int j = 0; j < m_pPlayerList.Length; j++)
		{
			JsonObjectHelper jsonObj = new JsonObjectHelper(m_pPlayerList[j]["player"]);
			if (pMembers.Count == 0)
			{
				pMembers.Add(new JsonObjectHelper(m_pPlayerList[j]));
				continue;
			}
			int insertIndex = 0;
			int iSize = pMembers.Count;
			bool bInserted = false;
			for (int i = 0; i < iSize; i++)
			{
				if (pMembers[i].GetHastable("player") != null && jsonObj.GetInt("throphies", -1) >= int.Parse(pMembers[i].GetHastable("player")["throphies"].ToString()))
				{
					insertIndex = pMembers.IndexOf(pMembers[i]);
					if (!pMembers.Contains(jsonObj))
					{
						bInserted = true;
						pMembers.Insert(insertIndex, new JsonObjectHelper(m_pPlayerList[j]));
						break;
					}
				}
			}
			JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(m_pPlayerList[j]);
			if (!bInserted && jsonObjectHelper.GetHastable("player") != null && !pMembers.Contains(jsonObj))
			{
				pMembers.Insert(pMembers.Count, jsonObjectHelper);
			}
		}
		// Clan total sugar starts at the clan funds and adds each listed member's trophies.
		m_iClanTotalSugar = m_iClanFunds;
		SetMembers(m_pPlayerList.Length);
		for (int i = 0; i < pMembers.Count; i++)
		{
			JsonObjectHelper jsonObj = new JsonObjectHelper(pMembers[i].GetHastable("player"));
			MemberInfoItem pMemberItem = m_pMemberItemPool.Spawn(Vector3.zero).GetComponent<MemberInfoItem>();
			pMemberItem.SetInfo(pMembers[i].GetHastable("player"));
			pMemberItem.ClanRole = pMembers[i].GetInt("role", -1);
			m_iClanTotalSugar += jsonObj.GetInt("throphies", -1);
			if (pMemberItem.GetPlayerId() == Player.GetInstance().GetData().GetId())
			{
				pMemberItem.SetSelectorColor(Color.white);
				pMemberItem.SetSelected(bSelected: true);
				// A local player with role 1 or 2 marks the menu as admin. Any other role clears
				// that mark.
				if (pMemberItem.ClanRole < 3 && pMemberItem.ClanRole >= 1)
				{
					m_pMenuReference.IsAdmin = true;
				}
				else
				{
					m_pMenuReference.IsAdmin = false;
				}
			}
			else
			{
				pMemberItem.SetSelected(bSelected: false);
			}
			// Ranking is the 1-based position in the sorted order. Odd indices get the dark frame,
			// which gives alternating rows.
			pMemberItem.SetRanking(i + 1);
			pMemberItem.SetDelegate(m_delOnClickMember);
			if (i % 2 == 1)
			{
				pMemberItem.SetFrameColor(Defs.GUI_LIST_DARK_COLOR);
			}
			// Each row's fade starts 0.075 s after the previous one, so row 4 starts at 0.3 s.
			m_scrollMembersInfo.AddItemFading(pMemberItem, 0.075f, 0.075f * (float)i);
		}
		SetCaptainsAmount(ClanInfoController.Instance.CaptainCount);
		// All the work runs in the first frame, and the coroutine ends after this single yield.
		yield return null;
	}

	/// <summary>
	/// Rows are matched by player id. Each match is returned to the pool, removed from the list and
	/// subtracted from the member count.
	/// </summary>
	public void RemoveMember(MemberInfoItem pMember)
	{
		for (int i = 0; i < m_scrollMembersInfo.Count; i++)
		{
			if (m_scrollMembersInfo.GetItem(i).gameObject.GetComponent<MemberInfoItem>().GetPlayerId() == pMember.GetPlayerId())
			{
				m_pMemberItemPool.Despawn(m_scrollMembersInfo.GetItem(i).gameObject);
				m_scrollMembersInfo.RemoveItem(i, bSetScrollTo: false);
				DecreaseMembers();
			}
		}
	}

	/// <summary>
	/// Switches m_pMemberItemPool to the shared "MemberInfoPool", so later despawns and clears use
	/// that pool. The new row is ranked one past the current row count.
	/// </summary>
	public void AddScrollItem(string sName, int iSugar, int iDharma, Defs.CLAN_PATENTS ePatent = Defs.CLAN_PATENTS.NONE)
	{
		int iRank = m_scrollMembersInfo.Count + 1;
		m_pMemberItemPool = PoolManager.GetInstance().GetPool<ManagedSpawnPool>("MemberInfoPool");
		MemberInfoItem pMemberItem = m_pMemberItemPool.Spawn(Vector3.zero).GetComponent<MemberInfoItem>();
		pMemberItem.SetDharma(iDharma);
		pMemberItem.SetSugar(iSugar);
		pMemberItem.SetName(sName);
		pMemberItem.SetRanking(iRank);
		pMemberItem.ClanRole = (int)ePatent;
		m_scrollMembersInfo.AddItem(pMemberItem.gameObject);
	}

	/// <summary>
	/// Every row is first returned to the pool. With bDestroy the pool is cleared, the list objects
	/// are destroyed and the list scrolls to the top. Otherwise all pool instances are despawned
	/// and the list is emptied, but its objects are kept.
	/// </summary>
	public void ClearList(bool bDestroy = true)
	{
		for (int i = 0; i < m_scrollMembersInfo.Count; i++)
		{
			m_pMemberItemPool.Despawn(m_scrollMembersInfo.GetItem(i).gameObject);
		}
		if (bDestroy)
		{
			if (m_pMemberItemPool != null)
			{
				m_pMemberItemPool.Clear();
			}
			m_scrollMembersInfo.ClearList(true);
			m_scrollMembersInfo.ScrollListTo(0f);
		}
		else
		{
			m_pMemberItemPool.DespawnAll();
			m_scrollMembersInfo.ClearList(bDestroyObjects: false);
		}
	}

	public void SetInputDelegate(EZInputDelegate delOnLeave, EZInputDelegate delManage, EZInputDelegate delOnClickMember, EZInputDelegate delOnClickWarRequests)
	{
		m_btnLeaveClan.SetInputDelegate(delOnLeave);
		m_btnManageClan.SetInputDelegate(delManage);
		m_btnWarRequests.SetInputDelegate(delOnClickWarRequests);
		m_delOnClickMember = delOnClickMember;
	}

	public void SetClickEmptyList(EZInputDelegate delOnClickEmpty)
	{
		m_scrollMembersInfo.SetInputDelegate(delOnClickEmpty);
	}

	/// <summary>
	/// Empties both lists without destroying objects or returning rows to the pool.
	/// </summary>
	public void Clear()
	{
		m_scrollClanChat.ClearList(bDestroyObjects: false);
		m_scrollMembersInfo.ClearList(bDestroyObjects: false);
	}

	/// <summary>
	/// Despawns both badges but keeps the references, then unloads the placeholder textures.
	/// </summary>
	public void ClearSprites()
	{
		if (m_pClanICon != null)
		{
			m_pClanICon.Despawn();
		}
		if (m_pEnemyWarIcon != null)
		{
			m_pEnemyWarIcon.Despawn();
		}
		m_spriteClanIcon.UnloadAssetTexture();
		m_spriteClanWarTargetIcon.UnloadAssetTexture();
	}

	/// <summary>
	/// Resets the labels and wires the buttons. It reads m_pMenuReference.OnClickManage, so
	/// SetClanMenu must have been called first.
	/// </summary>
	public void Init()
	{
		m_spriteClanIcon.gameObject.SetActive(false);
		m_lblClanDescription.Text = string.Empty;
		m_lblClanName.Text = string.Empty;
		m_lblClanWarTarget.Text = string.Empty;
		m_lblClanLeaderValue.Text = string.Empty;
		m_lblWarVictoriesValue.Text = string.Empty;
		m_lblSugarValue.Text = string.Empty;
		m_scrollMembersInfo.ClearList(bDestroyObjects: false);
		m_btnManageClan.gameObject.SetActive(false);
		m_btnWarRequests.gameObject.SetActive(false);
		m_spriteClanWarTargetIcon.gameObject.SetActive(false);
		m_spriteClanIcon.gameObject.SetActive(false);
		SetInputDelegate(OnClickLeaveClan, m_pMenuReference.OnClickManage, OnClickMember, OnClickWarRequests);
	}

	/// <summary>
	/// Destroys the chat rows, the member rows and the member pool's GameObject, then unhooks every
	/// delegate.
	/// </summary>
	public void DeInit()
	{
		m_delOnClickMember = null;
		m_scrollClanChat.ClearList(bDestroyObjects: true);
		m_pMemberItemPool.Clear();
		m_scrollMembersInfo.ClearList(bDestroyObjects: true);
		m_pPlayerList = null;
		m_delOnClickMember = null;
		m_pMenuReference = null;
		UnityEngine.Object.Destroy(m_pMemberItemPool.gameObject);
		SetInputDelegate(null, null, null, null);
		SetClickEmptyList(null);
	}

	/// <summary>
	/// Donation messages from other players (type above 0, a donation, sender not the local player)
	/// get a ClanChatItemView with a donation button. The button is enabled only if the donation id
	/// is already valid. Otherwise it starts disabled and the id is queued for
	/// OnValidateDonationItemsResponse to settle.
	/// </summary>
	public void AddChatItem(ChatController.ChatItem pChatItem)
	{
		SpawnPool poolClanChat = m_poolClanChat;
		if (poolClanChat != null)
		{
			ChatItemView chatItemView = null;
			if (pChatItem.GetContent().GetChatItemType() > 0 && pChatItem.GetContent().IsDonationMessage() && pChatItem.GetContent().GetId() != Player.ID)
			{
				chatItemView = DorvenexPools.SpawnClanChatItemView();
				ClanChatItemView clanChatItemView = chatItemView as ClanChatItemView;
				if (clanChatItemView != null)
				{
					// A DonateTroop message becomes a UNIT donation, and any other donation type
					// becomes DEFENDER.
					clanChatItemView.DonationType = ((pChatItem.GetContent().GetChatItemType() != CHAT_ITEM_TYPE.DonateTroop) ? TroopDonationType.DEFENDER : TroopDonationType.UNIT);
					int donationID = pChatItem.GetContent().GetDonationID();
					if (!SingletonClass<ClanTroopDonationsController>.GetInstance().IsItemValid(donationID))
					{
						clanChatItemView.SetDonationBtnEnabled(false);
						SingletonClass<ClanTroopDonationsController>.GetInstance().AddItemToBeChecked(pChatItem.GetContent().GetDonationID());
					}
					else
					{
						clanChatItemView.SetDonationBtnEnabled(true);
					}
				}
			}
			else
			{
				chatItemView = DorvenexPools.SpawnChatItemView();
			}
			if (chatItemView != null)
			{
				// System messages get the plain width setup. Other messages pass a flag that is
				// true for a non-generic hero, a developer or an event message.
				if ((pChatItem.GetChatType() & CHAT_ITEM_TYPE.System) != 0)
				{
					chatItemView.SetMaxWidth(m_scrollClanChat.viewableArea.x);
				}
				else
				{
					chatItemView.SetMaxWidth(m_scrollClanChat.viewableArea.x, false, pChatItem.GetHero() != HeroType.Generic || pChatItem.IsDeveloper() || Enums.Extensions.EnumerationExtensions.Has(pChatItem.GetChatType(), CHAT_ITEM_TYPE.Events));
				}
				chatItemView.SetSingleLineMessage(false);
				chatItemView.SetChatItemData(pChatItem);
				m_scrollClanChat.InsertItem(chatItemView, 0);
				m_scrollClanChat.ScrollListTo(0f, 0.3f, (EZAnimation.EASING_TYPE)15);
			}
		}
	}

	public void RemoveChatItem(ChatController.ChatItem pChatItem)
	{
	}

	private void CheckHasWarRequest()
	{
		ClanInfoController.Instance.LoadWarRequests(OnLoadWarRequestsComplete);
	}

	/// <summary>
	/// A failed request hides the dot. A successful one shows it only when war requests exist, and
	/// otherwise leaves it as SetScreen set it.
	/// </summary>
	private void OnLoadWarRequestsComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			m_imgWarRequestNotification.gameObject.SetActive(false);
		}
		else if (ClanInfoController.Instance.HasWarRequests())
		{
			m_imgWarRequestNotification.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// A refused kick is logged, and if the server cites an event rule the player sees a text
	/// popup. A successful kick posts a kicked system message with the member's name and removes
	/// the row.
	/// </summary>
	private void OnKickPlayerResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			Log("Request error " + result);
			if (result.Contains("ERROR_ACTION_NOT_ALLOWED") && result.Contains("Event Rule"))
			{
				GenericPopup popup = GenericPopup.Spawn();
				popup.ShowConfirm(string.Empty, Lokaki.GetText(1224), null, Lokaki.GetText(33));
			}
		}
		else
		{
			MemberInfoItem previousSelectedMember = m_pPreviousSelectedMember;
			ClanChatSystemMessagesController.Instance.PlayerName = previousSelectedMember.GetPlayerName();
			ClanChatSystemMessagesController.Instance.SendKickedMessage();
			RemoveMember(previousSelectedMember);
		}
	}

	/// <summary>
	/// On success the friend state is toggled. An existing friend is removed, while anyone else
	/// gets a confirmation popup and is marked as a friend. In both cases the stored member is
	/// cleared, and a failure does nothing.
	/// </summary>
	private void OnFriendRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed != 0)
		{
			if (m_pPreviousSelectedFriend.IsFriend)
			{
				m_pPreviousSelectedFriend.IsFriend = false;
				FriendsManager.Instance.RemoveFriend(m_pPreviousSelectedFriend.GetPlayerId());
				m_pPreviousSelectedFriend = null;
			}
			else
			{
				GenericPopup genericPopup = GenericPopup.Spawn();
				genericPopup.ShowConfirm(Lokaki.GetText(850), Lokaki.GetText(851).Replace("<Player>", m_pPreviousSelectedFriend.GetPlayerName()), null, string.Empty);
				m_pPreviousSelectedFriend.IsFriend = true;
				m_pPreviousSelectedFriend = null;
			}
		}
	}

	/// <summary>
	/// Only taps on member rows count, and a tap on the local player's own row does nothing. The
	/// popup offers every action except clan detail, plus the clan actions allowed for this member.
	/// </summary>
	private void OnClickMember(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP || !(ptr.targetObj.Data is MemberInfoItem))
		{
			return;
		}
		MemberInfoItem memberInfoItem = (MemberInfoItem)ptr.targetObj.Data;
		if (memberInfoItem.GetPlayerId() != Player.GetInstance().GetData().GetId())
		{
			if (m_pPreviousSelectedMember != null)
			{
				SetItemSelected(m_pPreviousSelectedMember, bSelected: false);
				m_pPreviousSelectedMember = null;
			}
			m_pMemberSelected = memberInfoItem;
			if (memberInfoItem.GetPlayerId() != Player.GetInstance().GetData().GetId())
			{
				SetItemSelected(memberInfoItem, bSelected: true);
				m_pPreviousSelectedMember = memberInfoItem;
			}
			GenericPlayerActionPopup popup = UIPopupManager.GetPopup<GenericPlayerActionPopup>();
			if (popup != null)
			{
				popup.SetPlayerTarget(new PlayerInfo(memberInfoItem.GetPlayerId(), memberInfoItem.GetPlayerName(), ClanInfoController.Instance.ClanId));
				popup.SetUITarget(memberInfoItem.gameObject);
				popup.SetActions(Enums.Extensions.EnumerationExtensions.Remove<GenericPlayerActionPopup.ACTION>((System.Enum)GenericPlayerActionPopup.ACTION.All, GenericPlayerActionPopup.ACTION.ClanDetail));
				// When a sleep event carries this popup, the row highlight is removed and the
				// event is cancelled.
				RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnSleep, delegate(RenrenorTriggerEvent pEvent)
				{
					if (pEvent.HasParam<GenericPlayerActionPopup>())
					{
						ResetSelectedItem();
						pEvent.Cancel();
					}
				});
				AddClanActions(popup);
				popup.Open();
			}
		}
	}

	/// <summary>
	/// The cooldown is turned from seconds to whole hours by integer division, so 86400 gives 24
	/// and 5400 gives 1. Choosing yes leads to OnLeaveConfirm.
	/// </summary>
	private void OnClickLeaveClan(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			GenericPopup genericPopup = GenericPopup.Spawn();
			int iCooldownHours = WebServiceHandler.GetInstance().m_ServerDefs.GetClanCooldownInterval() / 3600;
			string sMessage = Lokaki.GetText(1327);
			sMessage = sMessage.Replace("<Value>", iCooldownHours.ToString());
			if (genericPopup != null)
			{
				genericPopup.ShowYesCancel(Lokaki.GetText(13), sMessage, OnLeaveConfirm);
			}
		}
	}

	private void OnLeaveConfirm()
	{
		// The menu's OnLeaveResponse handles the server reply.
		ClanInfoController.Instance.RequestLeaveClan(Player.GetInstance().GetData().GetClanId(), m_pMenuReference.OnLeaveResponse);
	}

	/// <summary>
	/// During a war, the warning also includes the server's minimum war member count.
	/// </summary>
	protected void OnClickRemove()
	{
		string sMessage = Lokaki.GetText(340);
		if (ClanInfoController.Instance.ClanWarId > 0)
		{
			int minWarMembers = WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers();
			sMessage = sMessage + "\n" + Lokaki.GetText(1080).Replace("<value>", minWarMembers.ToString());
		}
		GenericPopup genericPopup = GenericPopup.Spawn();
		if (genericPopup != null)
		{
			genericPopup.ShowYesCancel(Lokaki.GetText(13), sMessage, OnConfirmPopupKick);
		}
	}

	/// <summary>
	/// The sugar label drops before the server answers and is based on m_iClanSugar, which itself
	/// does not change. For example, 5000 minus a member with 1200 shows 3800.
	/// </summary>
	private void OnConfirmPopupKick()
	{
		MemberInfoItem previousSelectedMember = m_pPreviousSelectedMember;
		ClanInfoController.Instance.RequestKickMember(previousSelectedMember.GetPlayerId(), OnKickPlayerResponse);
		SetSugar(m_iClanSugar - previousSelectedMember.Sugar);
	}

	/// <summary>
	/// Updates the row's patent and posts a promotion message. The member name was set when the
	/// action was clicked. The captain count rises only when the new patent is captain.
	/// </summary>
	private void OnPromoteComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			Log("Request error" + result);
			return;
		}
		MemberInfoItem previousSelectedMember = m_pPreviousSelectedMember;
		previousSelectedMember.PromoteMe();
		ClanChatSystemMessagesController.Instance.Patent = previousSelectedMember.ClanPatent;
		ClanChatSystemMessagesController.Instance.SendPromotedMessage();
		if (previousSelectedMember.ClanPatent == Defs.CLAN_PATENTS.CAPTAIN)
		{
			ClanInfoController.Instance.CaptainCount++;
			SetCaptainsAmount(ClanInfoController.Instance.CaptainCount);
		}
	}

	/// <summary>
	/// If the patent above the new one is captain, the member was a captain before, so the captain
	/// count drops.
	/// </summary>
	private void OnDemoteComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0)
		{
			Log("Request error" + result);
			return;
		}
		MemberInfoItem previousSelectedMember = m_pPreviousSelectedMember;
		previousSelectedMember.DemoteMe();
		ClanChatSystemMessagesController.Instance.Patent = previousSelectedMember.ClanPatent;
		ClanChatSystemMessagesController.Instance.SendDemotedMessage();
		if (ClanPermissionsController.Instance.GetNextPatent(previousSelectedMember.ClanPatent) == Defs.CLAN_PATENTS.CAPTAIN)
		{
			ClanInfoController.Instance.CaptainCount--;
			SetCaptainsAmount(ClanInfoController.Instance.CaptainCount);
		}
	}

	/// <summary>
	/// Opening the war requests popup clears the notification dot.
	/// </summary>
	private void OnClickWarRequests(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			m_imgWarRequestNotification.gameObject.SetActive(false);
			ClanWarRequestsPopup popup = UIPopupManager.GetPopup<ClanWarRequestsPopup>();
			popup.Open();
		}
	}

	/// <summary>
	/// A single selector sprite is moved between rows. Deselecting puts it back under this screen,
	/// hides it and removes it from the row's children. Selecting places it at the row's position
	/// offset by -1 on z, makes it the row's child and unhides it.
	/// </summary>
	private void SetItemSelected(MemberInfoItem pItem, bool bSelected)
	{
		if (!bSelected)
		{
			if (m_imgSelector != null)
			{
				m_imgSelector.transform.parent = base.transform;
				m_imgSelector.gameObject.SetActive(false);
				pItem.RemoveChild(m_imgSelector.gameObject);
			}
		}
		else if (pItem != null)
		{
			m_imgSelector.transform.position = pItem.transform.position - new Vector3(0f, 0f, 1f);
			m_imgSelector.transform.parent = pItem.transform;
			m_imgSelector.gameObject.SetActive(true);
			pItem.AddChild(m_imgSelector.gameObject, bContentOnly: true);
			if (m_imgSelector.IsHidden())
			{
				m_imgSelector.Hide(bHide: false);
			}
		}
	}

	/// <summary>
	/// OnClanDownloadDataFinish handles the reply.
	/// </summary>
	private void DownloadClanData()
	{
		ClanInfoController.Instance.RequestClanInfo(-1, OnClanDownloadDataFinish);
	}

	/// <summary>
	/// Rows are rebuilt only while the clan view is shown. Any running _PopulateList is stopped
	/// before a new one starts.
	/// </summary>
	private void OnMembersInfoDownloadFinish()
	{
		if (m_pMenuReference.CurrentView == ClanMenuPopup.ClanMenuView.Clan)
		{
			StopCoroutine("_PopulateList");
			StartCoroutine("_PopulateList");
		}
	}

	private void Log(string msg)
	{
		WW.debug.log(WW.debug.cat.CLAN, msg);
	}

	/// <summary>
	/// Destroys the chat rows and rebuilds them from the cached clan messages. It keeps messages
	/// for this clan or with an empty clan name. Each one is inserted at index 0, so the last
	/// cached message ends up at the top.
	/// </summary>
	private void ResetClanChat()
	{
		m_scrollClanChat.ClearList(true);
		m_scrollClanChat.ScrollListTo(0f);
		ChatController instance = ChatController.GetInstance();
		ChatController.ChatItem[] chatItems = instance.GetChatItems(CHAT_ITEM_TYPE.Clan);
		foreach (ChatController.ChatItem pChatItem in chatItems)
		{
			if (pChatItem.GetClanName() == ClanInfoController.Instance.ClanName || pChatItem.GetClanName() == string.Empty)
			{
				AddChatItem(pChatItem);
			}
		}
	}

	/// <summary>
	/// The display is capped at 5, so 7 shows "5/5" and 3 shows "3/5".
	/// </summary>
	public void SetCaptainsAmount(int iAmount)
	{
		if (iAmount > 5)
		{
			iAmount = 5;
		}
		m_lblCaptainsAmount.Text = iAmount + "/" + 5;
	}

	/// <summary>
	/// Looks only at donation views whose id is valid. When the first history value reaches the
	/// server's maximum for that donation type, the button is disabled and the id is dropped from
	/// the valid set. Otherwise the button is enabled. Disabled donation rows are then removed from
	/// the chat.
	/// </summary>
	private void OnValidateDonationItemsResponse()
	{
		for (int i = 0; i < m_scrollClanChat.Count; i++)
		{
			if (m_scrollClanChat.GetItem(i) is ClanChatItemView)
			{
				ClanChatItemView clanChatItemView = m_scrollClanChat.GetItem(i) as ClanChatItemView;
				if (SingletonClass<ClanTroopDonationsController>.GetInstance().IsItemValid(clanChatItemView.GetChatItemData().GetContent().GetDonationID()))
				{
					int donationID = clanChatItemView.GetChatItemData().GetContent().GetDonationID();
					int[] vDonationHistory = SingletonClass<ClanTroopDonationsController>.GetInstance().CheckRequestInHistory(donationID);
					if (vDonationHistory != null && vDonationHistory[0] >= WebServiceHandler.ServerDefs.GetClanMaxTroopDonation(clanChatItemView.DonationType))
					{
						clanChatItemView.SetDonationBtnEnabled(false);
						SingletonClass<ClanTroopDonationsController>.GetInstance().RemoveValidItem(donationID);
					}
					else
					{
						clanChatItemView.SetDonationBtnEnabled(true);
					}
				}
			}
		}
		DorvenexUtility.RemoveDisabledClanDonationItems(m_scrollClanChat);
	}

	/// <summary>
	/// Drops the highlight but keeps m_pPreviousSelectedMember, so the kick, promote and demote
	/// callbacks still find their target.
	/// </summary>
	protected void ResetSelectedItem()
	{
		if (m_pPreviousSelectedMember != null)
		{
			SetItemSelected(m_pPreviousSelectedMember, bSelected: false);
			m_pPreviousSelectedMember.SetSelected(bSelected: false);
		}
	}

	/// <summary>
	/// Promoting to captain is offered only while the clan is below its captain limit. Demote and
	/// kick each depend on their own permission check.
	/// </summary>
	protected void AddClanActions(GenericPlayerActionPopup popup)
	{
		List<GenericPlayerActionPopup.PlayerAction> vActions = new List<GenericPlayerActionPopup.PlayerAction>();
		GenericPlayerActionPopup.PlayerAction playerAction = null;
		bool bCanPromote = false;
		bool bCanDemote = false;
		bool bCanKick = false;
		ClanPermissionsController pPermissions = ClanPermissionsController.Instance;
		MemberInfoItem pMemberSelected = m_pMemberSelected;
		if (pPermissions.CanPromote(pMemberSelected.ClanPatent))
		{
			if (pPermissions.GetNextPatent(pMemberSelected.ClanPatent) == Defs.CLAN_PATENTS.CAPTAIN)
			{
				if (!ClanInfoController.Instance.IsMaxCaptainsReached())
				{
					bCanPromote = true;
				}
			}
			else
			{
				bCanPromote = true;
			}
		}
		if (pPermissions.CanDemote(pMemberSelected.ClanPatent))
		{
			bCanDemote = true;
		}
		if (pPermissions.CanKickFromClan(pMemberSelected.ClanPatent))
		{
			bCanKick = true;
		}
		if (bCanPromote)
		{
			playerAction = new GenericPlayerActionPopup.PlayerAction();
			playerAction.m_iLokakiId = 250;
			playerAction.m_sButtonStyle = "ButtonConfirm";
			// The player name is stored before the request so that the promotion system message
			// names the right player.
			playerAction.m_pOnClick = delegate(PlayerInfo pPlayerInfo)
			{
				ClanChatSystemMessagesController.Instance.PlayerName = pPlayerInfo.GetName();
				WebServiceHandler.GetInstance().PromoteClanMember(pPlayerInfo.GetClanId(), pPlayerInfo.GetId(), OnPromoteComplete);
			};
			vActions.Add(playerAction);
		}
		if (bCanDemote)
		{
			playerAction = new GenericPlayerActionPopup.PlayerAction();
			playerAction.m_iLokakiId = 251;
			playerAction.m_sButtonStyle = "ButtonConfirm";
			playerAction.m_pOnClick = delegate(PlayerInfo pPlayerInfo)
			{
				ClanChatSystemMessagesController.Instance.PlayerName = pPlayerInfo.GetName();
				WebServiceHandler.GetInstance().DemoteClanMember(pPlayerInfo.GetClanId(), pPlayerInfo.GetId(), OnDemoteComplete);
			};
			vActions.Add(playerAction);
		}
		if (bCanKick)
		{
			playerAction = new GenericPlayerActionPopup.PlayerAction();
			playerAction.m_iLokakiId = 252;
			playerAction.m_sButtonStyle = "ButtonCancel";
			// A kick first goes through the confirmation in OnClickRemove.
			playerAction.m_pOnClick = delegate
			{
				OnClickRemove();
			};
			vActions.Add(playerAction);
		}
		popup.AddAction(vActions.ToArray(), true);
	}
}

/*
 * Shows one clan's details. On wake it clears the labels and member list, then requests the clan's
 * info and members by the stored clan id. The info callback fills labels, places the clan and
 * war-opponent icons over placeholder sprites, and sets the join button state. The members
 * callback stores the raw player tables for a coroutine that sorts them by trophies a frame later
 * and fills a pooled scroll list. Clicking a member selects it and opens a shared player action
 * popup; responses or that popup sleeping clear the selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Enums.Extensions;

public class ClanDetailsPopup : BeltaroFullPopup {

	[SerializeField]
	private SimpleSprite m_spriteClanIcon;
	[SerializeField]
	private SimpleSprite m_spriteAtWarClanIcon;
	[SerializeField]
	private SpriteText m_lblClanName;
	[SerializeField]
	private SpriteTextBase m_lblClanDescription;
	[SerializeField]
	private SpriteText m_lblClanLeaderName;
	[SerializeField]
	private SpriteText m_lblClanSugarValue;
	[SerializeField]
	private SpriteText m_lblWarVictoriesValue;
	[SerializeField]
	private SpriteText m_lblClanMembersValue;
	[SerializeField]
	private SpriteText m_lblAtWarClanValue;
	[SerializeField]
	private UIButton m_btnClanAction;
	[SerializeField]
	private UIButton m_btnBackgroundCollider;
	[SerializeField]
	private UIScrollList m_scrollMembersList;
	[SerializeField]
	private ManagedSpawnPool m_pClanDetailsMemberInfoPool;
	[SerializeField]
	private UIButton m_btnCloseAll;
	[SerializeField]
	private SpriteText m_lblBtnWarInfo;
	[SerializeField]
	protected UIContainer m_pWarInfoAligner;
	[SerializeField]
	private SpriteText m_lblCaptainsAmount;



	/// <summary>
	/// Only one member row is highlighted at a time; every path that ends an interaction deselects
	/// this row and nulls the field.
	/// </summary>
	private ClanDetailsMemberInfoItem m_pLastSelectedItem;
	/// <summary>
	/// The required trophy count from the clan info; the join button is enabled only when the
	/// player's trophies reach it.
	/// </summary>
	private int m_iMinimumSugar;
	private int m_iClanId;
	public static bool m_bLoadedTexture = false;
	private bool m_bIsLeader;
	private int m_iJoinType = -1;
	private ClanIcon m_pClanICon;
	private ClanIcon m_pEnemyWarIcon;
	/// <summary>
	/// Raw player tables from the members response, shared with _PopulateList, which reads them a
	/// frame later.
	/// </summary>
	private List<Hashtable> m_vPlayerList = new List<Hashtable>();

	protected override void Start() {
		base.Start();
		
		m_btnClanAction.SetInputDelegate(new EZInputDelegate(OnClickJoin));	
		m_btnCloseAll.SetInputDelegate(new EZInputDelegate(OnClickCloseAll));
	}

	/// <summary>
	/// Resets every label and empties the list with pooled rows kept, so a reopened popup doesn't
	/// show the previous clan while new data loads.
	/// </summary>
	protected override void OnWake() {
		DorvenexUtility.RemainPopupTextureGuild();
		m_spriteClanIcon.gameObject.SetActive(false);
		m_bLoadedTexture = true;

		SetWarButtonDisabled();
		
		ClearList(false);

		m_lblAtWarClanValue.Text = string.Empty;
		m_lblClanDescription.Text = string.Empty;
		m_lblClanLeaderName.Text = string.Empty;
		m_lblClanMembersValue.Text = string.Empty;
		m_lblClanName.Text = string.Empty;
		m_lblClanSugarValue.Text = string.Empty;
		m_lblWarVictoriesValue.Text = string.Empty;
		
		base.OnWake();

	}

	/// <summary>
	/// The clan id must be stored before GetClanData runs, since both web requests are keyed by it.
	/// </summary>
	public void Open(int iClanId, bool bIsLeader = false) {
		Log("CLAN_ID SET:" + iClanId);
		m_iClanId = iClanId;
		m_bIsLeader = bIsLeader;
		
		Open();
	}

	/// <summary>
	/// Sets placeholder text and hides the war icon and war info label until the clan data arrives.
	/// </summary>
	protected override void Awake() {
		SetClanInfo(string.Empty, string.Empty);
		SetClanLeader(string.Empty);
		m_lblClanSugarValue.Text = "0";

		m_lblClanName.Text = string.Empty;
		m_lblAtWarClanValue.Text = string.Empty;

		m_spriteAtWarClanIcon.gameObject.SetActive(false);
		m_lblBtnWarInfo.gameObject.SetActive(false);

		if (ClanInfoController.Instance.CanJoinClan()) {
			m_btnClanAction.Text = Lokaki.GetText(187).ToUpper();
			m_btnClanAction.SetVerticalGradientColor(Defs.GUI_BUTTON_GREEN_TOP, Defs.GUI_BUTTON_GREEN_BOT);
		}
		
		base.Awake();
	}

	/// <summary>
	/// Data is requested only after the base wake steps finish, so the callbacks fill an already
	/// reset popup.
	/// </summary>
	protected override void AfterWake() {
		base.AfterWake();

		GetClanData();
	}


	/// <summary>
	/// Passing true also clears the member row pool.
	/// </summary>
	protected override void OnDestroy(){
		base.OnDestroy();

		ClearList(true);
	}
	
	// ----------------------- DELEGATES ---------------------------
	private void OnRequestClanDonationResponse(int passed, string act, string result, JsonObjectHelper resultJson) {
		if (passed == 0) {
			return;
		}
	}
	
	/// <summary>
	/// The "result" string is parsed as an array whose entries each hold a "player" table. Only
	/// that table is kept, replacing the previous list.
	/// </summary>
	private void OnClanMembersDownloadFinish(int passed, string act, string result, JsonObjectHelper resultJson) {
		if (passed == 0) {
			return;
		}
		
		List<Hashtable> vTempLeaderBoards = new List<Hashtable>();

		JsonObjectHelper jsonResult = new JsonObjectHelper(resultJson.GetString("result"));
		ArrayList jsonResultPlayerArray = jsonResult.ToArray();

		m_vPlayerList.Clear();

		foreach(Hashtable htPlayerEntry in jsonResultPlayerArray) {
			Hashtable htPlayerResult = (Hashtable)htPlayerEntry["player"];

			m_vPlayerList.Add(htPlayerResult);
		}

		StartCoroutine("_PopulateList"); //Do it next frame so icons are stable

	}
	
	/// <summary>
	/// Reads the "clan" object from the raw result string and its "leader" table, then fills the
	/// labels, icons and join button from them.
	/// </summary>
	private void OnClanDownloadDataFinish(int passed, string act, string result, JsonObjectHelper resultJson) {
		if (passed == 0) {
			return;
		}

		JsonObjectHelper jsonResult = new JsonObjectHelper(result);
		JsonObjectHelper jsonClanResult = new JsonObjectHelper(jsonResult.GetString("clan"));
		JsonObjectHelper jsonClanLeaderHashTable = new JsonObjectHelper(jsonClanResult.GetHastable("leader"));
		
		SetClanInfo(jsonClanResult.GetString("name"), jsonClanResult.GetString("description"));
		SetClanLeader(jsonClanLeaderHashTable.GetString("name"));
		m_lblClanSugarValue.Text = UtilityScript.ThousandFormat(jsonClanResult.GetInt("total_trophies"), false);
		m_lblAtWarClanValue.Text = jsonClanResult.GetString("war_clan_name");
		m_iMinimumSugar = jsonClanResult.GetInt("required_trophy");

		// Shows victories over total wars, e.g. 3 victories and 2 defeats give "3/5".
		m_lblWarVictoriesValue.Text = jsonClanResult.GetInt("victories") + "/" + (jsonClanResult.GetInt("victories") + jsonClanResult.GetInt("defeats"));

		SetCaptainsAmount(jsonClanResult.GetInt( "cp_cnt"));

		string sClanIconPath = string.Empty;

		if (jsonClanResult.GetString("logo_path") != null) {
			sClanIconPath = "Textures/GUI/ClanBadge/tex128/" + jsonClanResult.GetString("logo_path");
		}
		else {
			sClanIconPath = "Textures/GUI/ClanBadge/tex128/" + "clan_icon01";
		}

		if (m_pClanICon != null) {
			m_pClanICon.Despawn();
		}

		// The placeholder sprite is briefly activated so the spawned icon can copy its parent,
		// local position and size, then it is hidden again behind the real icon.
		m_pClanICon = ClanIconFactory.GetInstance().SpawnClanIcon(0, jsonClanResult.GetString("logo_path"));
		if (m_pClanICon != null) {
			m_spriteClanIcon.gameObject.SetActive(true);

			m_pClanICon.transform.parent = m_spriteClanIcon.transform.parent;
			m_pClanICon.transform.localScale = Vector3.one;
			m_pClanICon.transform.localPosition = m_spriteClanIcon.transform.localPosition;
			m_pClanICon.SetSize(m_spriteClanIcon.GetSize());
			m_spriteClanIcon.gameObject.SetActive(false);
		}

		// A war icon is shown only for a positive war clan id; otherwise any earlier war icon is
		// despawned and the field nulled so it isn't reused.
		if (jsonClanResult.GetInt("war_clan_id") > 0) {
			if (m_pEnemyWarIcon != null) {
				m_pEnemyWarIcon.Despawn();
            }
			
			m_pEnemyWarIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, jsonClanResult.GetString("war_clan_logo"));

			if (m_pEnemyWarIcon != null) {
				m_spriteAtWarClanIcon.gameObject.SetActive(true);
				m_pWarInfoAligner.UpdatePosition();
				
				m_pEnemyWarIcon.transform.parent = m_spriteAtWarClanIcon.transform.parent;
				m_pEnemyWarIcon.transform.localScale = Vector3.one;
				m_pEnemyWarIcon.transform.localPosition = m_spriteAtWarClanIcon.transform.localPosition;
				m_pEnemyWarIcon.SetSize(m_spriteAtWarClanIcon.GetSize());
				m_spriteAtWarClanIcon.gameObject.SetActive(false);
			}
		}
		else {
			if (m_pEnemyWarIcon != null) {
				m_pEnemyWarIcon.Despawn();
				m_pEnemyWarIcon = null;
			}
			m_spriteAtWarClanIcon.gameObject.SetActive(false);
		}
		
		// The button is enabled only when joining is allowed and the player meets the trophy
		// minimum, e.g. required 500 with 480 trophies leaves it gray and disabled.
		if (ClanInfoController.Instance.CanJoinClan()) {
			m_btnClanAction.Text = Lokaki.GetText(187).ToUpper();
			m_lblBtnWarInfo.gameObject.SetActive(false);
			
			if (Player.GetInstance().GetData().GetTrophies() >= m_iMinimumSugar) {
				m_btnClanAction.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				m_btnClanAction.SetVerticalGradientColor(Defs.GUI_BUTTON_GREEN_TOP, Defs.GUI_BUTTON_GREEN_BOT);
			}
			else {
				m_btnClanAction.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				m_btnClanAction.Color = Color.gray;
			}
		}
		else {
			m_btnClanAction.Text = Lokaki.GetText(187).ToUpper();
			m_btnClanAction.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_btnClanAction.Color = Color.gray;
		}
		
		// Stored from the response; nothing in this class reads it afterwards.
		m_iJoinType = jsonClanResult.GetInt("join_type");
	}
	
	/// <summary>
	/// On failure with ERROR_NOT_ENOUGH_FUNDS a clan donation is requested for this clan; on
	/// success the action button is disabled and relabeled.
	/// </summary>
	private void OnDeclareWarResponse(int passed, string act, string result, JsonObjectHelper resultJson) {
		if (passed == 0) {
			if (result.CompareTo("ERROR_NOT_ENOUGH_FUNDS") == 0) {
				ClanInfoController.Instance.RequestClanDonation(m_iClanId);
			} 

			return;
		}

		SetWarButtonDisabled();
		m_btnClanAction.Text = Lokaki.GetText(719);
	}
	
	/// <summary>
	/// Failures map server error codes to confirm popups. On success the result text is parsed as
	/// the joined clan's id.
	/// </summary>
	private void OnJoinRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson) {
		if (passed == 0) {
			GenericPopup newPopup = GenericPopup.Spawn();
			if (result == "ERROR_CLAN_IS_FULL") {
				//show clan full
				newPopup.ShowConfirm(Lokaki.GetText(409), null, string.Empty);
			}
			else if(result == "ERROR_NOT_ENOUGH_SUGAR") {
				//show not enought sugar
				UnityEngine.Debug.Log("[ClanDetailsPopup] Error: No enough sugar!");
			}
			else if (result == "ERROR_ACTION_NOT_ALLOWED") {
				newPopup.ShowConfirm(Lokaki.GetText(456), null, string.Empty);
			}
			else {
				newPopup.ShowConfirm(Lokaki.GetText(456), null, string.Empty);
			}
			return;
		}
		
		// A positive id means the join took effect: this popup closes, the player enters the clan,
		// the clan menu opens, and an open join list popup is closed too.
		if (int.Parse(result) > 0) { //result will contain clan id
			
			Close();
			ClanInfoController.Instance.OnEnterClan(int.Parse(result));
			ClanInfoController.Instance.OpenClanMenuPopup(0);
			
			ClanJoinListPopup pPopup = UIPopupManager.GetPopup<ClanJoinListPopup>();
			if (pPopup.IsOpen()) pPopup.Close();

		}
		else {
			SetWarButtonDisabled();
		}

	}
	
	/// <summary>
	/// On success a confirm popup names the selected player by replacing the "&lt;Player&gt;"
	/// token. Either way the highlighted row is deselected.
	/// </summary>
	private void OnFriendRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson) {
		if (passed == 0) {
			if (m_pLastSelectedItem != null) {
				m_pLastSelectedItem.SetSelected(false);
				m_pLastSelectedItem = null;	
			}
			return;
		}
		else {
			GenericPopup pPopup = GenericPopup.Spawn();
			if (m_pLastSelectedItem != null) {
				pPopup.ShowConfirm(Lokaki.GetText(850), Lokaki.GetText(851).Replace("<Player>", m_pLastSelectedItem.GetPlayerName()), null, string.Empty);
				
				m_pLastSelectedItem.SetSelected(false);
				m_pLastSelectedItem = null;				
			}			
		}
	}
	
	/// <summary>
	/// Clears the highlight whatever the outcome, since the removal ends the interaction with that
	/// row.
	/// </summary>
	private void OnFriendRemoveResponse(int passed, string act, string result, JsonObjectHelper resultJson) {
		if (m_pLastSelectedItem != null) {
			m_pLastSelectedItem.SetSelected(false);
			m_pLastSelectedItem = null;				
		}
	}
	// ----------------------- END DELEGATES --------------------------
	
	private void OnClickJoin(ref POINTER_INFO ptr) {
		if (ptr.evt == Defs.GUI_PRESS_EVENT) {
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			
			ClanChatSystemMessagesController.Instance.PlayerName = Player.GetInstance().GetData().GetName();
			
			ClanInfoController.Instance.RequestJoinClan(m_iClanId, new WebServiceScript.ResultHandler(OnJoinRequestResponse));
		}
	}
	
	/// <summary>
	/// Fires on release. The clicked row comes from the button's Data, set in
	/// ClanDetailsMemberInfoItem.SetInputDelegate.
	/// </summary>
	private void OnClickMemberItem(ref POINTER_INFO ptr) {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE) {
			Log("OnClickMemberItem");
			
			if (ptr.targetObj.Data is ClanDetailsMemberInfoItem) {
				ClanDetailsMemberInfoItem pItem = ptr.targetObj.Data as ClanDetailsMemberInfoItem;
				
				if (m_pLastSelectedItem != null) {
					m_pLastSelectedItem.SetSelected(false);
					m_pLastSelectedItem = null;				
				}

				pItem.SetSelected(true);
				m_pLastSelectedItem = pItem;

				GenericPlayerActionPopup pPopup = UIPopupManager.GetPopup<GenericPlayerActionPopup>();
				if (pPopup != null) {
					pPopup.SetPlayerTarget(new PlayerInfo (pItem.GetPlayerId(), pItem.GetPlayerName(), m_iClanId));
					pPopup.SetUITarget(pItem.gameObject);
					// Every action is offered except clan detail and clan invite.
					pPopup.SetActions(GenericPlayerActionPopup.ACTION.All
					                  .Remove(GenericPlayerActionPopup.ACTION.ClanDetail)
					                  .Remove(GenericPlayerActionPopup.ACTION.ClanInvite));

					// When the sleeping popup is the action popup, the highlighted row is cleared
					// and the event cancelled.
					RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPopupOnSleep, pEvent=>{
						if(pEvent.HasParam<GenericPlayerActionPopup>()){
							ResetSelectedItem();
							pEvent.Cancel();
						}
					});

					pPopup.Open();
				}
			}
		}
	}
	
	private void SetAtWarInfo(string sTargetClan) {
		m_lblAtWarClanValue.Text = sTargetClan;
	}

	private void SetClanInfo(string sName, string sDescription) {
		m_lblClanName.Text = sName;
		m_lblClanDescription.Text = sDescription;
	}
	
	private void SetClanLeader(string sLeaderName) {
		m_lblClanLeaderName.Text = sLeaderName;
	}

	/// <summary>
	/// Stopping first means only one population runs at a time.
	/// </summary>
	private void OnMembersInfoDownloadFinish() {
		this.StopCoroutine("_PopulateList");
		this.StartCoroutine("_PopulateList"); //Do it next frame so icons are stable
	}

	/// <summary>
	/// The yield defers work one frame. Members are then insertion-sorted by "throphies", highest
	/// first: a new entry goes before the first entry it matches or beats. E.g. 10, 30, 20 gives
	/// [10], then [30,10], then [30,20,10]. Equal values put the later entry first.
	/// </summary>
	private IEnumerator _PopulateList(){
		yield return null;
		ClearList(false);
		List<JsonObjectHelper> pMembers = new List<JsonObjectHelper>();

		for (int i = 0; i < m_vPlayerList.Count; ++i) {
			JsonObjectHelper jsonObj = new JsonObjectHelper(m_vPlayerList[i]);

			if (pMembers.Count == 0) {
				pMembers.Add(jsonObj);
				continue;
			}
			
			int insertIndex = 0;
			int iSize = pMembers.Count;
			bool bInserted = false;
			
			for (int j = 0; j < iSize; ++j) {
				if (jsonObj.GetInt("throphies") >= pMembers[j].GetInt("throphies")) {
					insertIndex = pMembers.IndexOf(pMembers[j]);

					if (!pMembers.Contains(jsonObj)) {
						bInserted = true;
						pMembers.Insert(insertIndex, jsonObj);
						break;
					}
				}
			}
			
			// An entry lower than everything so far goes to the end.
			if (!bInserted  && !pMembers.Contains(jsonObj)) {
				pMembers.Insert(pMembers.Count, jsonObj);
			}
		}

		// Shows the member count against the server's clan maximum.
		m_lblClanMembersValue.Text = m_vPlayerList.Count + "/" + WebServiceHandler.ServerDefs.GetClanMaxMembers();

		int iTotalSugar = 0;
		
		// Rows get rank i+1 in sorted order, so the highest trophy count is rank 1. Odd rows get
		// the dark frame color.
		for (int i = 0; i < pMembers.Count; ++i) {
			JsonObjectHelper jsonObj = pMembers[i];
			ClanDetailsMemberInfoItem pItem = m_pClanDetailsMemberInfoPool.Spawn(Vector3.zero).GetComponent<ClanDetailsMemberInfoItem>();
			pItem.transform.localPosition = new Vector3(pItem.transform.localPosition.x, 60.0f);
			
			pItem.SetPlayerId(jsonObj.GetInt("id"));
			pItem.SetRank(i+1);
			
			pItem.SetInputDelegate(new EZInputDelegate(OnClickMemberItem));
			pItem.SetPlayerName(jsonObj.GetString("name"));
			pItem.SetPlayerSugar(jsonObj.GetInt("throphies"));
			pItem.IsFriend = FriendsManager.Instance.IsFriend(jsonObj.GetInt("id"));
			pItem.ClanRole = jsonObj.GetInt("role");
			pItem.SetSelected(false);

			if (i % 2 == 1) {
				pItem.SetFrameColor(Defs.GUI_LIST_DARK_COLOR);
			}
			// Each row fades in over 0.075 s after a delay of 0.075 s times its index, e.g. the
			// fourth row (i = 3) starts at 0.225 s.
			m_scrollMembersList.AddItemFading(pItem, 0.075f, 0.075f * i, true);
			iTotalSugar += jsonObj.GetInt("throphies");
		}

		m_scrollMembersList.UpdateCamera();

	}
	
	/// <summary>
	/// Despawns every listed row back to the pool first. With bDestroy the pool itself is cleared
	/// and the scroll list is told to destroy its items; without it, pooled rows stay for reuse.
	/// </summary>
	private void ClearList(bool bDestroy = true) {
		for(int i = 0; i < m_scrollMembersList.Count; ++i) {
			m_pClanDetailsMemberInfoPool.Despawn(m_scrollMembersList.GetItem(i).gameObject);
		}

		if (bDestroy) {
			m_pClanDetailsMemberInfoPool.Clear();
		}
		m_scrollMembersList.ClearList(bDestroy);
	}
	 
	/// <summary>
	/// Both requests go out together and can finish in either order, since each callback writes
	/// separate parts of the popup.
	/// </summary>
	private void GetClanData() {
		Log("GETTING CLANDATA:" + m_iClanId);
		WebServiceHandler.GetInstance().RequestClanInfo(m_iClanId, 0, new WebServiceScript.ResultHandler(OnClanDownloadDataFinish));
		WebServiceHandler.GetInstance().RequestClanMembers(m_iClanId, new WebServiceScript.ResultHandler(OnClanMembersDownloadFinish));
	}
	
	private void SetWarButtonDisabled() {
		m_btnClanAction.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		m_btnClanAction.Color = Color.gray;
	}
	
	private void OnClickCloseAll(ref POINTER_INFO ptr) {
		if (ptr.evt == Defs.GUI_PRESS_EVENT) {
			VelsaniaAudioList.GetInstance().Play("Click_Negative");
			
			this.Close();
		}
	}
	
	private void Log(string msg) {
	}
	/// <summary>
	/// Clamps the shown count to 5, e.g. 7 gives "5/5" and 3 gives "3/5".
	/// </summary>
	private void SetCaptainsAmount(int iAmount) {
		if (iAmount > 5)
			iAmount = 5;
		m_lblCaptainsAmount.Text = iAmount.ToString() + "/" + 5.ToString();
	}
	

	/// <summary>
	/// Called from the action popup's sleep handler to drop the highlight once that popup closes.
	/// </summary>
	private void ResetSelectedItem(){
		if (m_pLastSelectedItem != null) {
			m_pLastSelectedItem.SetSelected(false);
			m_pLastSelectedItem = null;				
		}
	}
}

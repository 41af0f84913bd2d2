/*
 * Drives the veteran section of the veteran popup, which has three tabs. Tab 0 searches for
 * players to link with, tab 1 lists the player's own linked players with a per-player progress
 * page, and tab 2 shows the player's own status and rank-up reward. Clicks and tab switches send
 * requests through `VeteranSystemController`. The answers come back as `RenrenorTriggerManager`
 * events, registered in `OnFocus`, whose handlers fill the views. `m_iCurrentTab` and the stored
 * player data fields carry state from each request to the handler that answers it. `InitUI` builds
 * the views once before any tab is shown.
 */
using System;
using UnityEngine;

public class VeteranPopupSectionVeteran : VeteranPopupSectionBase
{
	[SerializeField]
	protected UIButton[] m_vTabs;

	[SerializeField]
	protected Transform[] m_vColumnNamesPosition;

	[SerializeField]
	[Header("Tab[1]: My Noobs")]
	protected GameObject m_pVeteranPlayerProgressDetailsContent;

	[SerializeField]
	protected Transform m_tVeteranPlayerProgressPosition;

	[SerializeField]
	protected UIContainer m_pAlignQuests;

	[SerializeField]
	protected VeteranQuestInfoView m_pSampleVeteranQuestInfoView;

	[SerializeField]
	protected UIButton m_buttonGraduate;

	[SerializeField]
	protected UIButton m_buttonBack;

	[SerializeField]
	[Header("Tab[2]: My Status")]
	protected GameObject m_pPlayerStatusContent;

	[SerializeField]
	protected Transform m_tVeteranPlayerStatusPosition;

	[SerializeField]
	protected RewardInfoContainerView m_pVeteranRankupReward;

	[SerializeField]
	protected UIButton m_buttonCollectRankup;

	[SerializeField]
	protected GameObject m_pContentRewardAvailable;

	[SerializeField]
	protected GameObject m_pContentNoRewards;

	[SerializeField]
	protected UIContainer m_pContainerFilledBar;

	[SerializeField]
	protected UISimpleSprite m_spriteKnob;

	[SerializeField]
	protected SpriteText m_labelTrainedCount;

	[SerializeField]
	protected VeteranInfoView[] m_vVeteranInfo;

	protected VeteranPlayerDataView m_pVeteranPlayerProgressView;

	protected VeteranQuestInfoView[] m_vQuestInfoView;

	protected VeteranPlayerDataView m_pVeteranPlayerStatusView;

	protected int m_iCurrentTab;

	protected bool m_bInitialized;

	protected VeteranPlayerData m_pPlayerProgressData;

	protected VeteranPlayerData m_pRemovingPlayerData;

	protected VeteranPlayerData m_pGraduatingPlayerData;

	protected void Awake()
	{
		// -1 means no tab has been chosen yet, so the first `OnFocus` opens tab 0.
		m_iCurrentTab = -1;
		// The sample only serves as a template that `InitUI` clones, so it is hidden itself.
		if (m_pSampleVeteranQuestInfoView != null)
		{
			m_pSampleVeteranQuestInfoView.gameObject.SetActive(value: false);
		}
	}

	public override void OnFocus()
	{
		base.OnFocus();
		InitUI();
		if (m_tColumnNames != null)
		{
			m_tColumnNames.gameObject.SetActive(value: true);
		}
		// The tab is applied through the scheduler rather than inline. When the section has been
		// shown before, the same tab is reopened, and `SetTab` then skips its new requests because
		// the tab did not change.
		Scheduler.Execute(delegate
		{
			if (m_iCurrentTab < 0)
			{
				SetTab(0);
			}
			else
			{
				SetTab(m_iCurrentTab);
			}
		});
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerRewardCollected, OnVeteranPlayerRewardCollected);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerDetailReceive, OnVeteranPlayerDetailReceive);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerGraduate, OnVeteranPlayerGraduate);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerProgressReceive, OnVeteranPlayerProgressReceive);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnVeteranPlayerLinkCancelled, OnVeteranPlayerLinkCancelled);
		// The parent popup's back button is pointed at this section's back button, which closes
		// the progress page.
		VeteranPopup popup = UIPopupManager.GetPopup<VeteranPopup>();
		if (popup != null)
		{
			popup.SetBackButton(m_buttonBack);
		}
	}

	public override void OnClickPlayerItem(VeteranPlayerDataView pDataView)
	{
		// On tab 1 the first click on a player opens that player's progress page by requesting its
		// detail; `OnVeteranPlayerProgressReceive` shows the page. While a page is open, clicks go
		// to the base handling. Tab 2 ignores clicks.
		if (m_iCurrentTab == 1)
		{
			if (pDataView != null)
			{
				if (m_pPlayerProgressData == null)
				{
					VelsaniaAudioList.GetInstance().Play("Click_Positive");
					VeteranPlayerData veteranPlayerData = pDataView.GetVeteranPlayerData();
					if (veteranPlayerData != null)
					{
						// Stored before the request so the progress handler knows which player to
						// show, and so later clicks count as "page open".
						m_pPlayerProgressData = veteranPlayerData;
						SingletonClass<VeteranSystemController>.GetInstance().RequestProgressDetail(veteranPlayerData.GetId());
					}
				}
				else
				{
					base.OnClickPlayerItem(pDataView);
				}
			}
		}
		else if (m_iCurrentTab != 2)
		{
			base.OnClickPlayerItem(pDataView);
		}
	}

	public override void OnClickPlayerActtion(VeteranPlayerDataView pDataView)
	{
		base.OnClickPlayerActtion(pDataView);
		// The base call runs first, and the branches below act on `m_pLatestPlayerAction`. On tab
		// 1 with no page open, the action opens the page; with a page open, it opens a private
		// message. Any other tab sends a link request.
		if (m_iCurrentTab == 1)
		{
			if (m_pPlayerProgressData == null)
			{
				OnClickPlayerItem(pDataView);
			}
			else if (m_pLatestPlayerAction != null)
			{
				DorvenexUtility.OpenPopupSendPrivateMessage(m_pLatestPlayerAction.GetId(), m_pLatestPlayerAction.GetName());
			}
		}
		else
		{
			SingletonClass<VeteranSystemController>.GetInstance().RequestLink(m_pLatestPlayerAction.GetId(), m_pLatestPlayerAction.GetName());
		}
	}

	public override void OnClickPlayerActtionRemove(VeteranPlayerDataView pDataView)
	{
		if (pDataView != null)
		{
			VeteranPlayerData veteranPlayerData = pDataView.GetVeteranPlayerData();
			if (veteranPlayerData != null)
			{
				AskRemoveLink(veteranPlayerData);
			}
		}
	}

	public override void OnCommitTextField(string sText)
	{
		base.OnCommitTextField(sText);
		if (m_iCurrentTab == 0)
		{
			SingletonClass<VeteranSystemController>.GetInstance().RequestNoobList(sText);
		}
	}

	protected void InitUI()
	{
		// Returns early outside play mode, so views are not created while the scene is edited.
		// `m_bInitialized` makes the rest run at most once.
		if (!Application.isPlaying)
		{
			return;
		}
		if (m_bInitialized)
		{
			return;
		}
		m_bInitialized = true;
		if (m_pVeteranPlayerProgressView == null)
		{
			m_pVeteranPlayerProgressView = CreateVeteranPlayerDataView(m_tVeteranPlayerProgressPosition);
			if (m_pVeteranPlayerProgressView != null)
			{
				m_pVeteranPlayerProgressView.SetActionText(Lokaki.GetText("u_x_to_y_message_button"));
			}
		}
		if (m_pSampleVeteranQuestInfoView != null && m_pAlignQuests != null)
		{
			// One view is cloned from the sample for each quest record. Array index i is kept
			// equal to the quest index, because `OnVeteranPlayerProgressReceive` matches
			// completion flags to views by that index.
			VeteranQuestInfo[] l_array = GameDataReader.GetVeteranQuestInfoAll();
			m_pAlignQuests.Clear(true);
			Transform tContainer = m_pAlignQuests.transform;
			m_vQuestInfoView = new VeteranQuestInfoView[l_array.Length];
			for (int i = 0; i < l_array.Length; i++)
			{
				GameObject l_clone = (GameObject)UnityEngine.Object.Instantiate(m_pSampleVeteranQuestInfoView.gameObject);
				Transform tClone = l_clone.transform;
				l_clone.SetActive(value: true);
				VeteranQuestInfoView pQuestView = l_clone.GetComponent<VeteranQuestInfoView>();
				pQuestView.SetQuestInfo(l_array[i]);
				pQuestView.SetCompleted(bCompleted: false);
				m_pAlignQuests.AddItem(l_clone);
				// Parenting comes after `AddItem`, and then scale and position are reset so each
				// clone starts at the container's origin before `UpdatePosition` lays the clones
				// out.
				tClone.parent = tContainer;
				tClone.localScale = Vector3.one;
				tClone.localPosition = Vector3.zero;
				m_vQuestInfoView[i] = pQuestView;
			}
			m_pAlignQuests.UpdatePosition();
		}
		if (m_pVeteranPlayerStatusView == null)
		{
			m_pVeteranPlayerStatusView = CreateVeteranPlayerDataView(m_tVeteranPlayerStatusPosition);
			if (m_pVeteranPlayerStatusView != null)
			{
				m_pVeteranPlayerStatusView.SetActionText(null);
			}
		}
		if (m_vVeteranInfo == null)
		{
			return;
		}
		VeteranInfo[] l_veteranInfo = GameDataReader.GetVeteranInfoAll();
		// The data is offset by one: view i shows entry i + 1, so entry 0 is never shown. For
		// example, with 3 views and 3 entries, views 0 and 1 get entries 1 and 2, and the loop
		// stops before view 2, which keeps its old content.
		int l_iOffset = 1;
		for (int l_i = 0; l_i < m_vVeteranInfo.Length; l_i++)
		{
			int l_j = l_i + l_iOffset;
			if (l_j < 0 || l_j >= l_veteranInfo.Length)
			{
				break;
			}
			VeteranInfo l_info = l_veteranInfo[l_j];
			VeteranInfoView l_view = m_vVeteranInfo[l_i];
			if (l_view != null)
			{
				l_view.SetVeteranInfo(l_info);
			}
		}
	}

	public void OnClickTab(int iIndex)
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		SetTab(iIndex);
	}

	public void OnClickGraduate()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		if (m_pPlayerProgressData != null)
		{
			// Remembered separately from the progress data because the progress page can be closed
			// or changed before the graduation answer arrives.
			m_pGraduatingPlayerData = m_pPlayerProgressData;
			SingletonClass<VeteranSystemController>.GetInstance().RequestGraduate(m_pPlayerProgressData.GetId());
			if (m_buttonGraduate != null)
			{
				Transform tGraduate = m_buttonGraduate.GetTransform();
				// The button is hidden and a loading sprite is shown in its place. The string key
				// must match the one in `OnVeteranPlayerGraduate`, which hides the sprite. The
				// button comes back when `OnVeteranPlayerProgressReceive` runs.
				m_buttonGraduate.gameObject.SetActive(value: false);
				LoadingUtility.InitSprite("VeteranPopupSectionVeteran.OnClickGraduate", tGraduate, tGraduate.localPosition);
				LoadingUtility.SetVisible("VeteranPopupSectionVeteran.OnClickGraduate", isVisible: true);
			}
		}
	}

	public void OnClickCollect()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		SingletonClass<VeteranSystemController>.GetInstance().RequestCollectReward();
		if (m_buttonCollectRankup != null)
		{
			Transform tCollect = m_buttonCollectRankup.GetTransform();
			// Same pattern as graduation. `OnVeteranPlayerRewardCollected` uses the same key to
			// hide the sprite and shows the button again.
			m_buttonCollectRankup.gameObject.SetActive(value: false);
			LoadingUtility.InitSprite("VeteranPopupSectionVeteran.OnClickCollect", tCollect, tCollect.localPosition);
			LoadingUtility.SetVisible("VeteranPopupSectionVeteran.OnClickCollect", isVisible: true);
		}
	}

	public void OnClickBack()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		// Passing null closes the progress page and shows the list again.
		SetPlayerProgressData(null);
	}

	public void SetTab(int iIndex)
	{
		// Computed before the assignment so the server requests in `OnTabChange` are sent only
		// when the tab actually changes.
		bool bTabChanged = m_iCurrentTab != iIndex;
		m_iCurrentTab = iIndex;
		VeteranPopup popup = UIPopupManager.GetPopup<VeteranPopup>();
		if (popup != null)
		{
			popup.HideDynamicContent();
		}
		if (m_vTabs != null)
		{
			for (int i = 0; i < m_vTabs.Length; i++)
			{
				UIButton uIButton = m_vTabs[i];
				if (uIButton != null)
				{
					// The active tab's button is disabled, and the other tab buttons are enabled.
					uIButton.SetControlEnabled(i != iIndex);
				}
			}
		}
		// Column names are set for the tab here. In case 1 `SetPlayerProgressData` may move them
		// again, to position 2, when a progress page is open.
		SetColumnNamesIndexPosition(iIndex);
		switch (iIndex)
		{
		case 0:
			SetActionLabel(Lokaki.GetText("o_x_message_as_y_button"));
			SetTextFieldVisible(true);
			SetScrollListVisible(true);
			SetRequestVisible(true);
			SetProgressDetailVisible(bVisible: false);
			SetPlayerStatusContentVisible(bVisible: false);
			SetProgressVisible(false);
			break;
		case 1:
			SetActionLabel(Lokaki.GetText("uppercase_chat"));
			SetScrollListVisible(true);
			SetPlayerStatusContentVisible(bVisible: false);
			// Reapplying the stored data keeps an open progress page open when returning to this
			// tab.
			SetPlayerProgressData(m_pPlayerProgressData);
			SetProgressVisible(true);
			SetRemoveVisible(true);
			break;
		case 2:
			SetRecruitVisible(true);
			SetProgressDetailVisible(bVisible: false);
			SetProgressVisible(false);
			// In play mode the status content stays hidden until `OnVeteranPlayerDetailReceive`
			// shows it. Only in the editor is it shown at once, for preview.
			if (!Application.isPlaying)
			{
				SetPlayerStatusContentVisible(bVisible: true);
			}
			break;
		}
		if (bTabChanged)
		{
			OnTabChange(iIndex);
		}
	}

	public void SetProgressDetailVisible(bool bVisible)
	{
		if (m_pVeteranPlayerProgressDetailsContent != null)
		{
			m_pVeteranPlayerProgressDetailsContent.SetActive(bVisible);
		}
	}

	public void SetPlayerStatusContentVisible(bool bVisible)
	{
		if (m_pPlayerStatusContent != null)
		{
			m_pPlayerStatusContent.SetActive(bVisible);
		}
	}

	public void OnTabChange(int iIndex)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (iIndex == 0)
		{
			// A null filter asks for the list without a search text, unlike `OnCommitTextField`,
			// which passes the typed text.
			SingletonClass<VeteranSystemController>.GetInstance().RequestNoobList(null);
			return;
		}
		if (iIndex == 1)
		{
			SingletonClass<VeteranSystemController>.GetInstance().RequestMyNoobList();
			return;
		}
		// Any index other than 0 or 1 is treated as the status tab. Its content is hidden and
		// covered by a loading sprite keyed by its transform, which `OnVeteranPlayerDetailReceive`
		// later hides.
		SetPlayerStatusContentVisible(bVisible: false);
		SingletonClass<VeteranSystemController>.GetInstance().RequestMyStatus();
		if (m_pPlayerStatusContent != null)
		{
			Transform l_t = m_pPlayerStatusContent.transform;
			LoadingUtility.InitSprite(l_t, l_t);
			LoadingUtility.SetVisible(l_t, isVisible: true);
		}
	}

	public void SetPlayerProgressData(VeteranPlayerData pPlayerData)
	{
		m_pPlayerProgressData = pPlayerData;
		if (m_pVeteranPlayerProgressView != null)
		{
			m_pVeteranPlayerProgressView.SetVeteranPlayerData(pPlayerData);
		}
		if (pPlayerData == null)
		{
			SetProgressDetailVisible(bVisible: false);
			SetScrollListVisible(true);
			// With no page open, the column names go back to the current tab's position. An open
			// page uses position 2 instead.
			SetColumnNamesIndexPosition(m_iCurrentTab);
		}
		else
		{
			SetScrollListVisible(false);
			SetProgressDetailVisible(bVisible: true);
			SetColumnNamesIndexPosition(2);
		}
	}

	public void SetColumnNamesIndexPosition(int iIndex)
	{
		// Only the upper bound is checked; an index past the array leaves the column names where
		// they are.
		if (m_vColumnNamesPosition != null && m_vColumnNamesPosition.Length > iIndex)
		{
			SetColumnNamesPosition(m_vColumnNamesPosition[iIndex]);
		}
	}

	public void SetMyStatusData(VeteranPlayerData pPlayerData)
	{
		if (pPlayerData != null)
		{
			if (m_pVeteranPlayerStatusView != null)
			{
				m_pVeteranPlayerStatusView.gameObject.SetActive(value: true);
				m_pVeteranPlayerStatusView.SetVeteranPlayerData(pPlayerData);
			}
			VeteranInfo l_nextVeteranInfo = null;
			ChatRoleInfo l_pChatRoleInfo = pPlayerData.GetChatRoleInfo();
			if (l_pChatRoleInfo != null)
			{
				// The next rank is looked up as current level + 1. When no such entry exists, the
				// player is treated as max level: the no-rewards content is shown, and the reward
				// view keeps its previous content.
				VeteranInfo l_currentVeteranInfo = GameDataReader.GetVeteranInfo(l_pChatRoleInfo.GetPattentLevel());
				if (l_currentVeteranInfo != null)
				{
					l_nextVeteranInfo = GameDataReader.GetVeteranInfo(l_currentVeteranInfo.GetLevel() + 1);
				}
			}
			bool l_bIsMaxLevel = l_nextVeteranInfo == null;
			if (m_pContentNoRewards != null)
			{
				m_pContentNoRewards.SetActive(l_bIsMaxLevel);
			}
			if (m_pContentRewardAvailable != null)
			{
				m_pContentRewardAvailable.SetActive(!l_bIsMaxLevel);
			}
			if (m_pVeteranRankupReward != null && l_nextVeteranInfo != null)
			{
				m_pVeteranRankupReward.SetRewards(l_nextVeteranInfo.GetRewardAsLoginReward());
			}
			SetTrainedCount(pPlayerData.GetTrainedAmount());
		}
	}

	public void SetTrainedCount(int iAmount)
	{
		if (m_spriteKnob != null && m_pContainerFilledBar != null)
		{
			float fFill;
			// The fill is amount / 40, capped at 37 / 40 = 0.925 so the knob stays short of the
			// right end. For a bar width of 200 and 20 trained, fill is 0.5 and the knob sits at x
			// = 0. With 50 trained, fill is capped at 0.925, giving x = -100 + 200 × 0.925 = 85.
			// `Mathf.Lerp` clamps its factor, so a negative amount puts the knob at the left edge.
			float fFullCount = 40f;
			float fKnobMaxCount = 37f;
			fFill = (float)iAmount / fFullCount;
			fFill = Mathf.Min(fFill, fKnobMaxCount / fFullCount);
			Vector3 size = m_pContainerFilledBar.GetSize();
			Vector3 localPosition = m_spriteKnob.GetTransform().localPosition;
			float fHalfWidth = size.x * 0.5f;
			localPosition.x = Mathf.Lerp(0f - fHalfWidth, fHalfWidth, fFill);
			m_spriteKnob.GetTransform().localPosition = localPosition;
		}
		if (m_labelTrainedCount != null)
		{
			// The label shows the real amount even when the knob is capped.
			m_labelTrainedCount.Text = UtilityScript.ThousandFormat(iAmount);
		}
	}

	public void AskRemoveLink(VeteranPlayerData pData)
	{
		// Stored even when null. `OnAcceptRemvoveLink` and `OnVeteranPlayerLinkCancelled` read it
		// after the user answers the dialog.
		m_pRemovingPlayerData = pData;
		if (pData != null)
		{
			string sTitle = Lokaki.GetText("a_x");
			// The name replaces `<PlayerName>`, wrapped in the highlight colour and closed with
			// "[#]".
			string sMessage = Lokaki.GetText("remov_y_from_you_mail_list_prote_message").Replace("<PlayerName>", Defs.GUI_LIGHT_YELLOW_COLOR + pData.GetName() + "[#]");
			GenericPopup.Spawn().ShowYesCancel(sTitle, sMessage, OnAcceptRemvoveLink, null, Lokaki.GetText("uppercase_cancel"), Lokaki.GetText("uppercase_remove"), 0f);
		}
	}

	public void OnAcceptRemvoveLink()
	{
		if (m_pRemovingPlayerData != null)
		{
			SingletonClass<VeteranSystemController>.GetInstance().RequestRemoveNoob(m_pRemovingPlayerData.GetId());
		}
	}

	protected void OnVeteranPlayerRewardCollected(RenrenorTriggerEvent pEvent)
	{
		// The loading sprite is hidden and the collect button shown again whether or not
		// collection succeeded. Parameter 0 is success, and parameter 1 says whether the next
		// reward can be claimed.
		LoadingUtility.SetVisible("VeteranPopupSectionVeteran.OnClickCollect", isVisible: false);
		if (m_buttonCollectRankup != null)
		{
			m_buttonCollectRankup.gameObject.SetActive(value: true);
		}
		bool l_bSuccess = pEvent.GetParam<bool>(0);
		if (l_bSuccess)
		{
			if (m_pVeteranRankupReward != null)
			{
				m_pVeteranRankupReward.AnimateRewards();
			}
			bool l_bCanClaimRewardNext = pEvent.GetParam<bool>(1);
			if (m_pVeteranPlayerStatusView != null)
			{
				VeteranPlayerData l_pPlayerData = m_pVeteranPlayerStatusView.GetVeteranPlayerData();
				if (l_pPlayerData != null)
				{
					// The stored status data takes the player's current chat role, and the status
					// is redrawn 0.3 seconds later, so `SetMyStatusData` computes the next rank
					// from the new role.
					l_pPlayerData.SetChatRole(Player.ChatRole.GetName());
					Scheduler.Execute(delegate
					{
						SetMyStatusData(l_pPlayerData);
					}, 0.3f);
				}
			}
			if (m_buttonCollectRankup != null)
			{
				m_buttonCollectRankup.SetControlEnabled(l_bCanClaimRewardNext);
			}
		}
	}

	protected void OnVeteranPlayerDetailReceive(RenrenorTriggerEvent pEvent)
	{
		VeteranPlayerData l_PlayerData = pEvent.GetParam<VeteranPlayerData>(0);
		bool l_bCanClaimRewardNext = pEvent.GetParam<bool>(1);
		VeteranPlayerDataView l_VeteranPlayerDataView = null;
		UIButton l_uiButton = null;
		// Only the status tab uses this event. On other tabs the view and button stay null, and
		// nothing changes.
		if (m_iCurrentTab == 2)
		{
			l_VeteranPlayerDataView = m_pVeteranPlayerStatusView;
			l_uiButton = m_buttonCollectRankup;
			SetMyStatusData(l_PlayerData);
			if (m_pPlayerStatusContent != null)
			{
				LoadingUtility.SetVisible(m_pPlayerStatusContent.transform, isVisible: false);
			}
			SetPlayerStatusContentVisible(bVisible: true);
		}
		if (l_VeteranPlayerDataView != null)
		{
			l_VeteranPlayerDataView.SetVeteranPlayerData(l_PlayerData);
		}
		if (l_uiButton != null)
		{
			l_uiButton.gameObject.SetActive(value: true);
			l_uiButton.SetControlEnabled(l_bCanClaimRewardNext);
		}
	}

	protected void OnVeteranPlayerGraduate(RenrenorTriggerEvent pEvent)
	{
		GenericPopup l_pGenericPopup = GenericPopup.Spawn();
		// The graduation loading sprite is hidden even if no popup can be spawned. Parameter 0
		// selects the success or refusal message.
		LoadingUtility.SetVisible("VeteranPopupSectionVeteran.OnClickGraduate", isVisible: false);
		if (l_pGenericPopup != null)
		{
			bool l_bCanGraduate = pEvent.GetParam<bool>(0);
			string l_sMessage;
			if (l_bCanGraduate)
			{
				VelsaniaAudioList.GetInstance().Play("OnAchievmentUnlocked");
				l_sMessage = Lokaki.GetText("gratulation_x_with_y_ratin_z_y_achiev_message");
			}
			else
			{
				l_sMessage = Lokaki.GetText("sorry_not_enough_stats_to_graduat_message");
			}
			// This needs m_pGraduatingPlayerData, which OnClickGraduate sets before the request.
			l_sMessage = l_sMessage.Replace("<PlayerName>", (m_pGraduatingPlayerData != null) ? m_pGraduatingPlayerData.GetName() : string.Empty);
			l_pGenericPopup.ShowConfirm(l_sMessage);
		}
	}

	protected void OnVeteranPlayerProgressReceive(RenrenorTriggerEvent pEvent)
	{
		bool[] l_MQArray = pEvent.GetParam<bool[]>(0);
		bool l_bGraduated = pEvent.GetParam<bool>(1);
		// Reapplies the player stored by `OnClickPlayerItem`, which opens the progress page now
		// that its data has arrived.
		SetPlayerProgressData(m_pPlayerProgressData);
		// Relies on `m_vQuestInfoView` having been built by `InitUI`. Flags beyond the number of
		// views are ignored, and views beyond the number of flags keep their state.
		for (int i = 0; i < m_vQuestInfoView.Length; i++)
		{
			VeteranQuestInfoView l_view = m_vQuestInfoView[i];
			if (i >= 0 && i < l_MQArray.Length && l_view != null)
			{
				l_view.SetCompleted(l_MQArray[i]);
			}
		}
		if (m_buttonGraduate != null)
		{
			// Parameter 1 decides whether graduation is allowed, and the button hidden by
			// `OnClickGraduate` is shown again.
			m_buttonGraduate.SetControlEnabled(l_bGraduated);
			m_buttonGraduate.gameObject.SetActive(value: true);
		}
	}

	protected void OnVeteranPlayerLinkCancelled(RenrenorTriggerEvent pEvent)
	{
		bool l_bCancelled = pEvent.GetParam<bool>(0);
		string l_sMessage;
		if (l_bCancelled)
		{
			l_sMessage = Lokaki.GetText("x_has_been_removed_from_your_mail__message");
		}
		else
		{
			l_sMessage = Lokaki.GetText("an_error_occured_removing_x_message");
		}
		// The text "null" is the name used when no removal was stored.
		string sPlayerName = "null";
		// The player's entry is removed from the popup's list whenever a player was stored,
		// whichever message is shown.
		if (m_pRemovingPlayerData != null)
		{
			sPlayerName = m_pRemovingPlayerData.GetName();
			VeteranPopup popup = UIPopupManager.GetPopup<VeteranPopup>();
			if (popup != null)
			{
				popup.RemovePlayerList(m_pRemovingPlayerData.GetId());
			}
		}
		l_sMessage = l_sMessage.Replace("<PlayerName>", Defs.GUI_LIGHT_YELLOW_COLOR + sPlayerName + "[#]");
		GenericPopup.Spawn().ShowMessage(Lokaki.GetText("a_x"), l_sMessage);
	}
}

/*
 * Handles the local player's clan troop donations: validating donation ids with the server,
 * tracking each request's free capacity, committing selected troops to a request, creating new
 * requests under a per-type cooldown, and keeping a capped per-player history in PlayerPrefs.
 * ValidateDonations sends the queued ids, and OnDonationsCheckResponse stores their capacity and
 * marks them valid. A commit needs AddTroopsToCommit first, then CommitDonation, which fetches
 * request info; OnGetDonationInfoResponse stores the free space and runs TrySendTroopDonation,
 * which trims the selection to fit and sends it. OnSendDonationResponse removes the donated troops
 * locally, posts a chat message, updates history and empties the selection. Cooldown end dates
 * come from OnCheckMyDonationsResponse or from a creation response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanTroopDonationsController : SingletonClass<ClanTroopDonationsController>
{

	#region Constants & Definitions
	/// <summary>
	/// Caps m_dictHistory: AddRequestToHistory evicts one entry once 50 are stored before adding a
	/// new id.
	/// </summary>
	private const int MAX_ITEMS = 50;

	#endregion

	#region Members
	/// <summary>
	/// The history is stored under this key with Player.ID appended, so each player id has its own
	/// stored history.
	/// </summary>
	readonly string HISTORY_KEY = "DonationsHistoryKey";
	readonly string ID_KEY = "ID";
	readonly string QUANT_KEY = "QUANT";
	readonly string AVAIL_KEY = "AVAIL";
	readonly string TYPE_KEY = "TYPE";

	readonly string LAST_DONATION_KEY = "LAST_DONATION_KEY";
	readonly string END_DATE_DONATION_KEY = "END_DATE_DONATION_KEY";
	/// <summary>
	/// Ids queued for the next validation call; ids move to m_lCheckedItems once sent so
	/// AddItemToBeChecked will not queue them again.
	/// </summary>
	List<int> m_lCheckList;
	List<int> m_lCheckedItems;
	List<int> m_lValidatedIds;
	/// <summary>
	/// Donation id mapped to that entry's JSON text (ID, QUANT, AVAIL fields), mirrored to
	/// PlayerPrefs by SaveHistory.
	/// </summary>
	Dictionary<int, string> m_dictHistory;
	/// <summary>
	/// Troop type mapped to the number of units picked for the next commit; emptied after each send
	/// response and after a failed info fetch.
	/// </summary>
	Dictionary<EnemyType, int> m_dictCommitList;

	/// <summary>
	/// Free space per donation id, written from validation, request-info and send responses.
	/// </summary>
	Dictionary<int, int> m_dictRequestCapacity;

	/// <summary>
	/// Callbacks for the pending server request of each kind; starting a second request of the same
	/// kind before the response replaces the stored callback.
	/// </summary>
	OnDonationCreated m_delOnCreated;
	CommonDefs.SimpleCommand m_delOnValidateResponse;
	CommonDefs.IntParameterCommand m_delOnRequestInfoResponse;
	CommonDefs.SimpleCommand m_delOnCreateDonationComplete;
	CommonDefs.IntParameterCommand m_delOnCommitComplete;

	/// <summary>
	/// Both stay -1 until a creation response arrives; the end-date stamp becomes the cooldown end
	/// in SaveLastDonationTime.
	/// </summary>
	long m_iLastDonationStamp = -1;
	long m_iEndDateStimeStam = -1;

	/// <summary>
	/// Recipient of the current commit, used only in the chat message after a successful send.
	/// </summary>
	string m_sTargetName = string.Empty;
	int m_iTargetPlayerId = -1;
    /// <summary>
    /// Cooldown end per donation type; GetDonationCooldownTime subtracts server time from these
    /// ticks.
    /// </summary>
    Dictionary<TroopDonationType, System.DateTime> m_dictEndDate;
	#endregion

	#region Callbacks & Delegators


	/// <summary>
	/// Receives the id of a newly created request so it can be announced in chat.
	/// </summary>
	private delegate void OnDonationCreated(int id);
	#endregion

	#region Constructors

	/// <summary>
	/// Collections are created before LoadHistory, which reads m_dictHistory.
	/// </summary>
	public ClanTroopDonationsController()
	{
		m_dictRequestCapacity = new Dictionary<int, int>();
		m_dictHistory = new Dictionary<int, string>();
		m_dictCommitList = new Dictionary<EnemyType, int>();
        m_dictEndDate = new Dictionary<TroopDonationType, DateTime>();

		m_lCheckList = new List<int>();
		m_lValidatedIds = new List<int>();
		m_lCheckedItems = new List<int>();

		this.LoadHistory();
	}
	#endregion

	#region Public Methods

	/// <summary>
	/// Ids of zero or below, ids already queued and ids already sent for validation are ignored.
	/// </summary>
	public void AddItemToBeChecked(int iId)
	{
		if (iId > 0 && !m_lCheckList.Contains(iId) && !m_lCheckedItems.Contains(iId))
			m_lCheckList.Add(iId);
	}

	public void AddValidItem(int iDonationID)
	{
		if (!m_lValidatedIds.Contains(iDonationID))
			m_lValidatedIds.Add(iDonationID);
	}

	public void RemoveValidItem(int iDonationID) 
	{
		if (m_lValidatedIds.Contains(iDonationID))
			m_lValidatedIds.Remove(iDonationID);
	}

	/// <summary>
	/// Overwrites any earlier value, so the latest response always wins.
	/// </summary>
	public void SetRequestCapacity(int iDonationID, int iCapacity)
	{
		if (!m_dictRequestCapacity.ContainsKey(iDonationID))
			m_dictRequestCapacity.Add(iDonationID, iCapacity);
		else
			m_dictRequestCapacity[iDonationID] = iCapacity;
	}

	/// <summary>
	/// Unknown ids give 0, which TrySendTroopDonation treats as no room and sends nothing.
	/// </summary>
	public int GetCapacity(int iDonationID)
	{
		if (m_dictRequestCapacity.ContainsKey(iDonationID))
			return m_dictRequestCapacity[iDonationID];
		return 0;
	}

	public bool IsItemValid(int iId)
	{
		return m_lValidatedIds.Contains(iId);
	}

	public bool HasItemsToValidate()
	{
		return m_lCheckList.Count > 0;
	}

	/// <summary>
	/// The callback is stored before the request goes out; if the queue is empty, an empty array is
	/// still sent.
	/// </summary>
	public void ValidateDonations(CommonDefs.SimpleCommand delOnComplete = null)
	{
		m_delOnValidateResponse = delOnComplete;

		// ToArray snapshots the queue, so clearing it below does not change the ids sent.
		WebServiceHandler.GetInstance().ValidateDonationRequests(m_lCheckList.ToArray(), OnDonationsCheckResponse);

		for (int u = 0; u < m_lCheckList.Count; ++u)
			if (!m_lCheckedItems.Contains(m_lCheckList[u]))
				m_lCheckedItems.Add(m_lCheckList[u]);

		m_lCheckList.Clear();
	}

	/// <summary>
	/// Each call counts one unit of eType regardless of iQuantity: the first call stores 1, later
	/// calls add 1; NONE is ignored.
	/// </summary>
	public void AddTroopsToCommit(EnemyType eType, int iQuantity)
	{
		if (eType != EnemyType.NONE)
		{
			if (!m_dictCommitList.ContainsKey(eType))
				m_dictCommitList.Add(eType, 1);
			else
				m_dictCommitList[eType]++;
		}
	}

	/// <summary>
	/// The send happens later, from OnGetDonationInfoResponse through m_delOnRequestInfoResponse;
	/// with an empty selection no request is made and delOnCommit is stored without being called.
	/// </summary>
	public void CommitDonation(int iDonationID, int iDonationAvailableSpaces, string sTargetName = "", int iTargetId = -1, CommonDefs.IntParameterCommand delOnCommit = null)
	{
		m_sTargetName = sTargetName;
		m_iTargetPlayerId = iTargetId;
		m_delOnCommitComplete = delOnCommit;
		m_delOnRequestInfoResponse = TrySendTroopDonation;
		if (m_dictCommitList.Count > 0)
			WebServiceHandler.GetInstance().GetClanTroopDonationInfo(iDonationID, OnGetDonationInfoResponse);
	}

	/// <summary>
	/// Trims the selection to the request's free space by removing the smallest units first.
	/// Example: capacity 10, three size-1 units and two size-5 units use 13; removing the three
	/// size-1 units gives 10, the emptied type is dropped, and the two size-5 units are sent with
	/// space 10.
	/// </summary>
	private void TrySendTroopDonation(int iDonationID)
	{
		int iSpaceUsed = 0;
		List<EnemyType> lKeys = new List<EnemyType>();

		foreach (EnemyType type in m_dictCommitList.Keys)
		{
			this.Log("Commiting " + type.ToString() + ":" + m_dictCommitList[type].ToString() + " Level " + Player.GetInstance().GetArmyData().GetLevelByType(type));
			iSpaceUsed += DorvenexUtility.GetEnemySize( type ) * m_dictCommitList[type];
			if (!lKeys.Contains(type))
				lKeys.Add(type);
		}

		// Orders types by ascending unit size so the trimming loop removes small units before
		// large ones.
		lKeys.Sort((a, b) => (DorvenexUtility.GetEnemySize(a) > DorvenexUtility.GetEnemySize(b)) ? 1 : -1);

		// With zero capacity or no types, nothing is sent and no callback or error window fires.
		int iCapacity = GetCapacity(iDonationID);
		if (iCapacity > 0 && lKeys.Count > 0)
		{
			if (iSpaceUsed > iCapacity)
			{
				for (int t = 0; t < lKeys.Count; ++t)
				{
					while (m_dictCommitList[lKeys[t]] > 0)
					{
						if (iSpaceUsed <= iCapacity)
							break;
						
						if (m_dictCommitList[lKeys[t]] > 0)
						{
							iSpaceUsed -= DorvenexUtility.GetEnemySize(lKeys[t]);
							m_dictCommitList[lKeys[t]]--;
						}
						else
							break;
					}
	
					// Types trimmed to zero are dropped so they are not added to the army sent
					// below.
					if (m_dictCommitList[lKeys[t]] <= 0)
						m_dictCommitList.Remove(lKeys[t]);
				}
			}

			if (m_dictCommitList.Keys.Count > 0)
			{
				// Each troop goes at the level the player's own army data reports for its type.
				ArmyData armyToSend = new ArmyData();
				foreach (EnemyType type in m_dictCommitList.Keys)
					armyToSend.AddTroop(type, Player.GetInstance().GetArmyData().GetLevelByType(type), m_dictCommitList[type], AvailableSkin.Default, HeroType.NOT_DEFINED);

				if (armyToSend.GetTotalArmyCount() > 0)
				{
                    // The event fires right after sending, before the server answers.
                    WebServiceScript.GetInstance().ClearCache("makeClanTroopDonation");
					WebServiceHandler.GetInstance().SendClanTroopDonation(iDonationID, iSpaceUsed, armyToSend.ToJson(), OnSendDonationResponse);
                    RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnDonateArmy, armyToSend);
				}
				else
					DonationError(iDonationID);
			}
			else
				DonationError(iDonationID);
		}
	}

	/// <summary>
	/// Re-marks the request valid, reports -1 to the commit callback once, then shows the "full"
	/// popup.
	/// </summary>
	void DonationError(int iDonationId)
	{
		AddValidItem(iDonationId);
		if (m_delOnCommitComplete != null)
		{
			m_delOnCommitComplete(-1);
			m_delOnCommitComplete = null;
		}

		OpenFullErrorWindow();
	}

	/// <summary>
	/// Returns true only when a creation request was sent; no free space or an active cooldown
	/// returns false. The chat callback is picked by type first and cleared only when there is no
	/// space.
	/// </summary>
	public bool CreateNewDonationRequest(TroopDonationType type, CommonDefs.SimpleCommand delComplete)
	{
		int availSpaces = 0;
		if (type == TroopDonationType.DEFENDER)
		{
			m_delOnCreated = SendRequestDefenderDonation;
			availSpaces = Mathf.Max(0,DorvenexUtility.GetAvailableSpaceDonation(BUILDING_TYPE.DefensorFactory));
		}
		else
		{
			m_delOnCreated = SendRequestTroopDonation;
			availSpaces = Mathf.Max(0,DorvenexUtility.GetAvailableSpaceDonation(BUILDING_TYPE.NanoBotsCamp));
		}

		if (availSpaces > 0)
		{
			if (this.GetDonationCooldownTime(type) <= 0)
			{
				m_delOnCreateDonationComplete = delComplete;
                WebServiceScript.GetInstance().ClearCache("createNewClanDonationRequest");
				WebServiceHandler.GetInstance().RequestNewClanDonation(availSpaces, type, OnCreateDonationResponse);
			}
			else
				return false;
		}
		else
		{
			m_delOnCreated = null;
			return false;
		}

		return true;
	}

	/// <summary>
	/// The chat message carries the space available at posting time, read again rather than taken
	/// from the creation request.
	/// </summary>
	void SendRequestDefenderDonation(int iDonationID = -1)
	{
		string sMsg = Lokaki.GetText ("str_chat_defenders_donation_request");
		int iAvailSpaces = Mathf.Max(0,DorvenexUtility.GetAvailableSpaceDonation(BUILDING_TYPE.DefensorFactory));
		InGameChat.GetInstance().SendDonationRequest(sMsg, global::CHAT_ITEM_TYPE.DonateDef, iDonationID, iAvailSpaces);
	}

	void SendRequestTroopDonation(int iDonationID = -1)
	{
		string sMsg = Lokaki.GetText ("str_chat_troops_donation_request");
		int iAvailSpaces = Mathf.Max(0, DorvenexUtility.GetAvailableSpaceDonation(BUILDING_TYPE.NanoBotsCamp));
		InGameChat.GetInstance().SendDonationRequest(sMsg, global::CHAT_ITEM_TYPE.DonateTroop, iDonationID, iAvailSpaces);
	}

	/// <summary>
	/// Reloads history if memory is empty, then adds a new entry or accumulates into an existing
	/// one, and saves. Example: stored QUANT 4 plus iQuantity 6 gives 10; a missing QUANT reads -1,
	/// so it would give 5.
	/// </summary>
	public void AddRequestToHistory(int iDonationID, int iQuantity, int iAvailable)
	{
		LoadHistory();
		if (!m_dictHistory.ContainsKey(iDonationID))
		{
			Hashtable hsRequest = new Hashtable();
			hsRequest[QUANT_KEY] = iQuantity;
			hsRequest[AVAIL_KEY] = iAvailable;
			hsRequest[ID_KEY] = iDonationID;

			int iOldest = 0;
			// At the cap, the entry with the largest id is removed before the new one is added.
			if (m_dictHistory.Count >= MAX_ITEMS)
			{
				foreach (int key in m_dictHistory.Keys)
				{
					if (iOldest < key)
						iOldest = key;
				}
				RemoveRequestFromHistory(iOldest);
			}

			m_dictHistory.Add(iDonationID, MiniJSON.JsonEncode(hsRequest));
		}
		else
		{
			JsonObjectHelper json = new JsonObjectHelper(m_dictHistory[iDonationID]);
			int iQuantityToDonate = json.GetInt(QUANT_KEY, -1);
			Hashtable hsRequest = json.ToHashtable();
			hsRequest[QUANT_KEY] = iQuantityToDonate + iQuantity;
			hsRequest[AVAIL_KEY] = iAvailable;
			m_dictHistory[iDonationID] = MiniJSON.JsonEncode(hsRequest);
		}

		SaveHistory();
	}

	/// <summary>
	/// Returns {quantity, available}, with -1 for a missing field, or null when the id has no
	/// history.
	/// </summary>
	public int[] CheckRequestInHistory(int iDonationID)
	{
		int[] a = new int[2];
		if (m_dictHistory.ContainsKey(iDonationID))
		{
			JsonObjectHelper json = new JsonObjectHelper(m_dictHistory[iDonationID]);
			a[0] = json.GetInt(QUANT_KEY, -1);
			a[1] = json.GetInt(AVAIL_KEY, -1);
		}
		else
			a = null;

		return a;
	}

	void RemoveRequestFromHistory(int iDonationID)
	{
		if (m_dictHistory.ContainsKey(iDonationID))
			m_dictHistory.Remove(iDonationID);
	}

	/// <summary>
	/// Loads only into an empty dictionary, so entries in memory are not overwritten; stored
	/// entries with id zero or below or a repeated id are skipped.
	/// </summary>
	void LoadHistory()
	{
		if (m_dictHistory.Count == 0)
		{
			string info = PlayerPrefs.GetString(HISTORY_KEY + Player.ID, string.Empty);
			JsonObjectHelper json = new JsonObjectHelper(info);
			ArrayList jsonArray = json.ToArray(null);
			if (jsonArray != null)
			{
				foreach (string s in jsonArray)
				{
					JsonObjectHelper jsonHash = new JsonObjectHelper(s);
					if (!m_dictHistory.ContainsKey(jsonHash.GetInt(ID_KEY, -1)) && jsonHash.GetInt(ID_KEY, -1) > 0)
						m_dictHistory.Add(jsonHash.GetInt(ID_KEY, -1), s);
				}
			}
		}
	}

	/// <summary>
	/// An empty history is not written, so the stored value is left as it was.
	/// </summary>
	void SaveHistory()
	{
		if (m_dictHistory.Count > 0)
		{
			ArrayList vHistory = new ArrayList();
			foreach (int key in m_dictHistory.Keys)
				vHistory.Add(m_dictHistory[key]);

			PlayerPrefs.SetString(HISTORY_KEY + Player.ID, MiniJSON.JsonEncode(vHistory));
		}
	}

	/// <summary>
	/// The end-date stamp is cast to int before conversion.
	/// </summary>
	void SaveLastDonationTime(TroopDonationType eType)
	{
        if (m_dictEndDate.ContainsKey(eType))
        {
            m_dictEndDate[eType] = UtilityScript.GetUnixDate((int)m_iEndDateStimeStam);
        }
        else
        {
            m_dictEndDate.Add(eType, UtilityScript.GetUnixDate((int)m_iEndDateStimeStam));
        }
	}

	/// <summary>
	/// TryParse leaves 0 when the stored text is missing or not a number.
	/// </summary>
	long GetLastDonationTime(TroopDonationType eType)
	{
		long iLastTime = 0;
		long.TryParse(PlayerPrefs.GetString(this.LAST_DONATION_KEY + Player.ID + eType.ToString(), "0"), out iLastTime);
		return iLastTime;
	}

	long GetDonationEndDate( TroopDonationType eType )
	{
		long date = 0;
		return date;
	}

    /// <summary>
    /// A positive result means the cooldown is still running; a type with no known end date returns
    /// 0.
    /// </summary>
    public long GetDonationCooldownTime(TroopDonationType eType = TroopDonationType.UNIT)
	{
		long iCooldown = 0;
        if (m_dictEndDate.ContainsKey(eType))
        {
            iCooldown = m_dictEndDate[eType].Ticks - DorvenexUtility.GetServerTime();
        }
		return iCooldown;
	}

	/// <summary>
	/// The response rebuilds m_dictEndDate, which CreateNewDonationRequest checks through
	/// GetDonationCooldownTime.
	/// </summary>
	public void CheckPlayerDonationRequests()
	{
		WebServiceHandler.GetInstance().CheckPlayerDonations(OnCheckMyDonationsResponse);
	}

	#endregion

	#region Private Methods

	private void OnDonationInfoResponse(int passed, string act, string result, JsonObjectHelper jsonObj)
	{
		if (passed == 0)
		{
			Debug.LogError("Error while retrieving Donation Info");
			return;
		}

		JsonObjectHelper json = new JsonObjectHelper(result);
		
	}

	/// <summary>
	/// Both outcomes read the stamps and type and call SaveLastDonationTime, so a refused creation
	/// still updates the cooldown. Any type other than DEFENDER counts as UNIT. The completion
	/// callback runs once in either case.
	/// </summary>
	private void OnCreateDonationResponse(int passed, string act, string result, JsonObjectHelper jsonObj)
	{
		TroopDonationType eType = TroopDonationType.UNIT;
		if (passed == 0)
		{
			JsonObjectHelper json = new JsonObjectHelper(result);
			m_iLastDonationStamp = json.GetLong("last_donation", -1);
			m_iEndDateStimeStam = json.GetLong("end_date", -1);
			int iDonationType = json.GetInt("type", -1);
			if (iDonationType == (int)TroopDonationType.DEFENDER)
				eType = TroopDonationType.DEFENDER;
			else
				eType = TroopDonationType.UNIT;

			Debug.LogError("Error while trying to create a donation request:" + json.GetString("msg", null));
			OpenErrorWindow();
		}
		else
		{
			JsonObjectHelper json = new JsonObjectHelper(result);
			int iDonationId = json.GetInt("id", -1);
			int iType = json.GetInt("type", -1);
			m_iLastDonationStamp = json.GetLong("last_donation", -1);
			m_iEndDateStimeStam = json.GetLong("end_date", -1);
			if (iType == (int)TroopDonationType.DEFENDER)
				eType = TroopDonationType.DEFENDER;
			else
				eType = TroopDonationType.UNIT;
			

			if (m_delOnCreated != null)
				m_delOnCreated(iDonationId);

            this.GetClanArmiesSave();
		}

		SaveLastDonationTime(eType);

		if (m_delOnCreateDonationComplete != null)
		{
			m_delOnCreateDonationComplete();
			m_delOnCreateDonationComplete = null;
		}
	}

	
	/// <summary>
	/// On failure the popup shows and the validation callback is not called; it also runs only when
	/// a data array is present. A missing space field stores -1.
	/// </summary>
	void OnDonationsCheckResponse(int passed, string act, string result, JsonObjectHelper jsonObj)
	{
		if (passed == 0)
		{
			Debug.LogError("Error while checking items:" + result);
			OpenErrorWindow();
			return;
		}
		
		JsonObjectHelper json = new JsonObjectHelper(result);
		if ( json != null && json.ContainsKey("data"))
		{
			ArrayList values = json.ToArray("data");
			if (values != null)
			{
				foreach (Hashtable hs in values)
				{
					JsonObjectHelper item = new JsonObjectHelper(hs);
					if (item != null && item.IsInitialized())
					{
						int iDonationId = item.GetInt("id", -1);
						int iCapacity = item.GetInt("space", -1);
						if (iDonationId > 0)
						{
							SetRequestCapacity(iDonationId, iCapacity);
							AddValidItem(iDonationId);
						}
					}
				}

				if (m_delOnValidateResponse != null)
				{
					m_delOnValidateResponse();
					m_delOnValidateResponse = null;
				}
			}
		}
	}

	/// <summary>
	/// Success removes the donated troops locally and records history; failure picks the "full"
	/// popup only for the NOT_ENOUGH_SPACE_ERROR message. The selection is emptied either way.
	/// </summary>
	public void OnSendDonationResponse(int passed, string act, string result, JsonObjectHelper jsonObj)
	{
		if (passed == 0)
		{
			JsonObjectHelper json = new JsonObjectHelper(result);
			if (json != null && json.IsInitialized())
			{
				string message = json.GetString("msg", null);
				if (message == "NOT_ENOUGH_SPACE_ERROR")
					OpenFullErrorWindow();
				else
					OpenErrorWindow();
			}
			else
			{
				Debug.LogError("Error while donating:" + result);
				OpenErrorWindow();
			}
		}
		else
		{
			JsonObjectHelper jsonData = new JsonObjectHelper(result);
			int iDonationId = jsonData.GetInt("donation_id", -1);
			int iAvailable = jsonData.GetInt("space_remaining", -1);
			int iDonatedSpace = 0;
			int iDonationType = jsonData.GetInt("type", -1);
			int iCountDonatedTroops = 0;
			foreach (EnemyType type in m_dictCommitList.Keys)
			{
				// Uses the trimmed selection, so it matches what TrySendTroopDonation sent.
				iDonatedSpace += DorvenexUtility.GetEnemySize(type) * m_dictCommitList[type];
				iCountDonatedTroops += m_dictCommitList[type];
				if (iDonationType == (int)TroopDonationType.DEFENDER)
				{
					// Defenders are taken from the factories; units are removed from the army at
					// their bot research level.
					ConsumeDefender(type, m_dictCommitList[type] );

					Player.SerializeDefenders();
				}
				else
				{
					int iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel( type );
					Player.GetInstance().GetArmyData().RemoveTroop( type, iLevel, m_dictCommitList[type] );

					Player.SerializeArmyData();
				}

				WebServiceHandler.GetInstance().SyncServer(Player.ID);
			}

			ClanChatSystemMessagesController.Instance.PlayerName = Player.GetInstance().GetData().GetName();
			if (iDonationType == (int)TroopDonationType.DEFENDER)
			{
				if (iCountDonatedTroops > 0)
					ClanChatSystemMessagesController.Instance.SendDonationMessage(iCountDonatedTroops, TroopDonationType.DEFENDER, m_sTargetName, m_iTargetPlayerId);
			}
			else if (iDonationType == (int)TroopDonationType.UNIT)
			{
				if (iCountDonatedTroops > 0)
					ClanChatSystemMessagesController.Instance.SendDonationMessage(iCountDonatedTroops, TroopDonationType.UNIT, m_sTargetName, m_iTargetPlayerId);
			}

			// GetCapacity is read before SetRequestCapacity, so history records the free space
			// from before this donation.
			AddRequestToHistory(iDonationId, iDonatedSpace, GetCapacity(iDonationId));
			SetRequestCapacity(iDonationId, iAvailable);
		}

		m_dictCommitList.Clear();
	}

	/// <summary>
	/// Free space is max minus donated, clamped at 0: 20 and 14 give 6, 20 and 25 give 0. The
	/// pending info callback then runs once with the id from the response.
	/// </summary>
	public void OnGetDonationInfoResponse(int passed, string act, string result, JsonObjectHelper jsonObj)
	{
		if (passed == 0)
		{
			m_dictCommitList.Clear();
			return;
		}

		JsonObjectHelper json = new JsonObjectHelper(result);
		if ( json != null && json.ContainsKey("data"))
		{
			JsonObjectHelper item = new JsonObjectHelper(json.GetHastable("data"));
			int iMaxCapacity = item.GetInt("max_capacity_space", -1);
			int iDonatedSpace = item.GetInt("donated_space", -1);
			int iDonationId = item.GetInt("id", -1);
			int iFreeSpace = Mathf.Max(iMaxCapacity - iDonatedSpace, 0);

			this.SetRequestCapacity(iDonationId, iFreeSpace);

			if (m_delOnRequestInfoResponse != null)
			{
				m_delOnRequestInfoResponse(iDonationId);
				m_delOnRequestInfoResponse = null;
			}

		}
	}

    /// <summary>
    /// On success the end dates are rebuilt from scratch, keeping the first entry per type; on
    /// failure the old dates stay.
    /// </summary>
    public void OnCheckMyDonationsResponse(int passed, string act, string result, JsonObjectHelper json)
    {
        if (passed == 0)
        {
            Log("Error while trying to fetch donation requests:" + result);
        }
        else
        {
            JsonObjectHelper jHash = new JsonObjectHelper(result);
            ArrayList values = jHash.ToArray("data");
            m_dictEndDate.Clear();
            foreach (Hashtable o in values)
            {
                if (o != null)
                {
                    JsonObjectHelper item = new JsonObjectHelper(o);
                    TroopDonationType eType = (TroopDonationType)item.GetInt("donation_type", -1);
                    DateTime endDate = UtilityScript.GetUnixDate(item.GetInt("end_date", -1));

                    if (!m_dictEndDate.ContainsKey(eType))
                    {
                        m_dictEndDate.Add(eType, endDate);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Removes iCount defenders of eType across factories, taking at most one per factory per pass.
	/// A pass that finds none advances the count by one so the loop ends. Example: iCount 3 with
	/// two factories holding one each removes 2, then the empty pass ends it.
	/// </summary>
	public void ConsumeDefender(EnemyType eType, int iCount)
	{
		EncodedList<BaseBuilding> vFactories = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.DefensorFactory);
		
		int j = 0;
		while (j < iCount)
		{
			bool bRemoved = false;
			for( int i = 0 ; i < vFactories.Count && j < iCount;++i)
			{
				DefensorFactory DefFactory = vFactories[i] as DefensorFactory;
				ArmyData data = DefFactory.GetAvailableArmyData();

				if (data.HasTroop( eType ))
				{
					bRemoved = true;
					int nLevel = data.GetLevelByType( eType );
					data.RemoveTroop( eType, nLevel, 1 );
					++j;
				}
			}
			if (!bRemoved)
				++j;
		}
	}

	#region Error

	void OpenErrorWindow()
	{
		string sMessage = Lokaki.GetText ("str_clan_message_donate_fail");
		GenericPopup.Spawn().ShowConfirm(sMessage);
	}

	/// <summary>
	/// The error popup shows a title, the "donation full" text and a single button.
	/// </summary>
	void OpenFullErrorWindow()
	{
		GenericPopup popup = GenericPopup.Spawn();
		string sMessage = Lokaki.GetText ("str_donate_full_message");
		string sButton = Lokaki.GetText (33);
		string sTitle;

		sTitle = Lokaki.GetText ("lbl_error_title");

		popup.ShowConfirm(sTitle, sMessage, null, sButton);
	}
	#endregion

	void Log(string sMsg)
	{
		WW.debug.log(WW.debug.cat.HAYDAY_GAME, sMsg);
	}

	/// <summary>
	/// Drops the pending selection without sending anything.
	/// </summary>
	public void ClearCommitList()
	{
		m_dictCommitList.Clear();
	}

    /// <summary>
    /// Reloads the clan army and clan defenders from the server after a request is created; any
    /// parse exception is logged and the local data is left unchanged.
    /// </summary>
    public void GetClanArmiesSave() {
        WebServiceScript.GetInstance().ClearCache("getPlayerDonationsSave");
        WebServiceHandler.GetInstance().GetPlayerClanArmySave((int passed, string act, string result, JsonObjectHelper resultJson)=>{
            if (passed == 1) {
                Hashtable ht = resultJson.GetHastable("result");
                try {
                    BaseData _data = new BaseData();
                    _data.ParseResponse(ht);

                    ArmyData armyData = new ArmyData();
                    armyData.FromJson(_data.GetClanArmySave());

                    Player.GetInstance().SetArmyDataClan(armyData);
                    SceneBuildingInfo.LoadDefendersFactory(_data.GetClanDefendersSave(), ARMY_TYPE.Clan);
                } catch{
                    Debug.LogError("Error while trying to parse the data");
                }
            }
        });
    }
	#endregion
}

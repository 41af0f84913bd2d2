/*
 * Drives a clan war score screen that switches between an at-war view and a not-at-war view. Open
 * clears both scroll lists and picks a mode from ClanInfoController's war id and state. Each mode
 * stores m_eCurrentState and sends a web request, and the callback parses the JSON into
 * Hashtables. The callbacks pass that data to coroutines: _SetClanInfo fills either the clan names
 * and icons or the war-progress panel, depending on the stored state, and _PopulateList and
 * _PopulateResultsList spawn pooled rows ordered by OrderHash. Each row's bonus flag is tested bit
 * by bit to place medals and fill the title-holder labels, and Init must run before a result list
 * is built because it creates the prize pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controls the Names and scores of a clan war
/// </summary>

public class ClanWarScores : MonoBehaviour 
{
	#region CONSTANTS
	/// <summary>
	/// Bit flags combined in a row's bonus_flag, each title one distinct bit starting at bit 1; for
	/// example a value of 6 (2 | 4) means Aggressive and Scorer.
	/// </summary>
	public enum WarTitles_e
	{
		Aggressive 	= (1 << 1), 
		Scorer		= (1 << 2),
		Thetarget	= (1 << 3),
		Therock		= (1 << 4),
		Recordist	= (1 << 5),
	}
	#endregion

	/// <summary>
	/// Set by SetAtWar and SetNotAtWar and read by _SetClanInfo to choose which layout a response
	/// fills.
	/// </summary>
	enum ScreenState_e
	{
		NOT_AT_WAR,
		AT_WAR,
	}

	#region INSPECTOR FIELDS
	/// <summary>
	/// In _SetClanInfo index 0 holds the player's own clan and index 1 the enemy; Init and
	/// OnDestroy clear every entry and despawn its icon.
	/// </summary>
	[SerializeField] ClanData[] 					m_AtWarClanData;
	/// <summary>
	/// Medal objects handed to rows by CheckScoreMedal; indexes 0, 1, 2 and 4 belong to Aggressive,
	/// Scorer, Therock and Recordist.
	/// </summary>
	[SerializeField] GameObject[]					m_BonusMedals;
	[SerializeField] UIScrollList					m_scrollList;			
	[SerializeField] ClanWarScoresItem				m_pBaseItem;
	[SerializeField] GameObject						m_AtWarObjects;
	[SerializeField] GameObject						m_NotAtWarObjects;
	[SerializeField] ClanWarResultLoserScreen		m_NotAtWarLoserResultOjbs;
	/// <summary>
	/// Filled by CheckWarTitles: index 0 Aggressive, 1 Therock, 2 Scorer, 4 Recordist.
	/// </summary>
	[SerializeField] SpriteText[] 					m_lblPlayerNameValues;
	[SerializeField] GameObject						m_WarResultObjects;
	[SerializeField] GameObject						m_BonusObjects;
	[SerializeField] GameObject						m_PrizeListObjs;
	[SerializeField] SpriteText						m_lblNoLastWarInfo;
	[SerializeField] SpriteText						m_lblWarResultValue;
	[SerializeField] UIScrollList					m_scrollPrizeList;
	[SerializeField] GameObject						m_PrizeListItem;
	[SerializeField] GameObject						m_NotAtWarInfoObjs;
	[SerializeField] BonusesHelpMenu 				m_HelpWindow;
	[SerializeField] ClanWarProgress 				m_pWarProgress;	
	[SerializeField] WarCooldownTimer 				m_pWarCooldownTimer;

	#endregion

	ScreenState_e m_eCurrentState;
	/// <summary>
	/// Created lazily, the score pool in SetAtWar and the prize pool in Init; OnDestroy clears and
	/// destroys both.
	/// </summary>
	ManagedSpawnPool m_pWarScoreItemPool;
	ManagedSpawnPool m_pPrizeItemPool;

	/// <summary>
	/// Applied to the result and bonus groups only for a WINNER result in OnRequestWarInfoResponse;
	/// the other paths reset both groups to zero.
	/// </summary>
	readonly Vector3 VICTORY_POSITION_OFFSET 	   = new Vector3(0, 89.53711f, 0);
	readonly Vector3 BONUS_VICTORY_POSITION_OFFSET = new Vector3(0, 35.13968f, 0);
	/// <summary>
	/// Size given to both clan icons in the at-war layout.
	/// </summary>
	readonly Vector2 AT_WAR_ICON_SIZE 			   = new Vector2(29, 29);
	readonly Vector2 AT_WAR_LOSER_ICON_SIZE		   = new Vector2(28, 28);
	readonly Vector2 NOT_AT_WAR_ICON_SIZE		   = new Vector2(40, 40);

#region UNTIY_METHOD
	private void OnEnable()
	{
	}
#endregion

#region MAIN_METHODs

	/// <summary>
	/// Callback of the result of the request ClanWar Scores
	/// </summary>
	/// <param name="passed">Passed</param>
	void OnRequestScoresResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// A zero passed value means the request failed, so the screen keeps whatever it showed
		// before.
		if (passed == 0)
			return;

		m_PrizeListObjs.SetActive(false);

		// Parses the raw result string; each war_scores entry is cast with as, so an entry that is
		// not a Hashtable becomes a null row, which OrderHash drops unless it comes first.
		JsonObjectHelper returnJson = new JsonObjectHelper(result);
		ArrayList jsonUserList = returnJson.ToArray("war_scores");
		List<Hashtable> vUserList = new List<Hashtable>();

		foreach (object pEntry in jsonUserList)
		{
			Hashtable pHash = pEntry as Hashtable;
			vUserList.Add(pHash);
		}

		Hashtable enemyClan = returnJson.GetHastable("enemy_clan");

		StartCoroutine(_SetClanInfo(enemyClan));

		// Stopping by name before restarting by name lets a newer response replace a list still
		// being built instead of interleaving with it; the string overload is needed because
		// StopCoroutine(string) only stops coroutines that were started by name.
		StopCoroutine("_PopulateList");

		StartCoroutine("_PopulateList", OrderHash(vUserList));
	}

	/// <summary>
	/// Callback of the last war Result request
	/// </summary>
	/// <param name="passed">Passed.</param>
	private void OnRequestLastWarResultResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// A failed request is treated as having no previous war, so the no-last-war label is
		// shown.
		if (passed == 0)
			SetNoLastWar();
		else
		{
			m_NotAtWarInfoObjs.gameObject.SetActive(true);

			JsonObjectHelper returnJson = new JsonObjectHelper(result);

			List<Hashtable> tResultHash = new List<Hashtable>();

			// prize_list arrives as a string and is parsed again as its own JSON array; the typed
			// foreach casts every element to Hashtable.
			JsonObjectHelper		tPrizeReceived = new JsonObjectHelper(returnJson.GetString("prize_list"));

			ArrayList tPrizeArray = tPrizeReceived.ToArray();

			foreach (Hashtable tHash in tPrizeArray)
			{
				tResultHash.Add(tHash);
			}
			
			// Passes the whole result object, and since this path runs in the NOT_AT_WAR state,
			// _SetClanInfo reads the clan points, enemy fields and war_result from it.
			StartCoroutine(_SetClanInfo(returnJson.ToHashtable()));

			m_WarResultObjects.SetActive(true);
			
			m_WarResultObjects.transform.localPosition = Vector3.zero;
			m_BonusObjects.transform.localPosition     = Vector3.zero;

			// Exact string match: any other value, including a missing field, shows the bonus
			// group and fills the title names.
			if (returnJson.GetString("war_result") == "DEFEAT")
			{
				m_BonusObjects.SetActive(false);
			}
			else
			{
				m_BonusObjects.SetActive(true);
				SetNotAtWarPrizeWinners(tResultHash.ToArray());
			}
		}
	}
	
	/// <summary>
	/// Callback of the war info request
	/// </summary>
	/// <param name="passed">Passed</param>
	private void OnRequestWarInfoResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if(passed == 0)
			return;

		// Unlike the other callbacks, this one reads the pre-parsed resultJson and its nested
		// result object.
		Hashtable returnHash = resultJson.GetHastable("result");
		JsonObjectHelper returnJson = new JsonObjectHelper(returnHash);

		// The response is acted on only in the WAR_RESULT state and is ignored otherwise.
		if(ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_RESULT)
		{
			m_NotAtWarInfoObjs.gameObject.SetActive(false);
			m_PrizeListObjs.SetActive(true);
			m_scrollPrizeList.ClearList(false);
			
			StartCoroutine(_SetClanInfo(returnHash));

			List<Hashtable> tResultHash = new List<Hashtable>();
			
			// Only an exact WINNER gets the prize list; any other value goes to the loser layout.
			if(returnJson.GetString("war_result") == "WINNER")
			{
				JsonObjectHelper tPrizeReceived = new JsonObjectHelper(returnJson.GetString("prize_list"));
				
				m_WarResultObjects.transform.localPosition = Vector3.zero + VICTORY_POSITION_OFFSET;
				m_BonusObjects.transform.localPosition     = Vector3.zero + BONUS_VICTORY_POSITION_OFFSET;
				m_BonusObjects.SetActive(true);

				// The title labels come from SetNotAtWarPrizeWinners and the ranked rows from
				// _PopulateResultsList, which shows them in the order OrderHash gives.
				if(tPrizeReceived != null && tPrizeReceived.IsInitialized())
				{
					ArrayList tPrizeArray = tPrizeReceived.ToArray();
					
					foreach(Hashtable tHash in tPrizeArray)
						tResultHash.Add(tHash);

					SetNotAtWarPrizeWinners(tResultHash.ToArray());

					StartCoroutine(_PopulateResultsList(OrderHash(tResultHash)));
				}
			}
			else
			{
				// The loser branch hides both the at-war and not-at-war groups and shows the
				// dedicated loser screen. _SetClanInfo, started above, ran synchronously up to its
				// final yield, so its won or lost text is already written and is blanked here.
				m_NotAtWarObjects.gameObject.SetActive(false);
				m_AtWarObjects.gameObject.SetActive(false);
				m_NotAtWarLoserResultOjbs.gameObject.SetActive(true);
				m_NotAtWarLoserResultOjbs.Init();
				m_WarResultObjects.transform.localPosition = Vector3.zero;
				m_BonusObjects.transform.localPosition     = Vector3.zero;
				m_BonusObjects.SetActive(false);
				m_PrizeListObjs.SetActive(false);
				m_NotAtWarInfoObjs.SetActive(true);
				m_lblWarResultValue.Text = string.Empty;
			}

			// Both branches end with the result group visible and the cooldown timer counting from
			// ClanInfoController's cooldown time.
			m_WarResultObjects.SetActive(true);
			m_pWarCooldownTimer.gameObject.SetActive(true);
			m_pWarCooldownTimer.RunTime(ClanInfoController.Instance.WarCooldownTime);
			
		}
	}

	/// <summary>
	/// Callback of the collect reward response
	/// </summary>
	/// <param name="passed">Passed.</param>
	/// <param name="result">Result.</param>
	void OnRequestCollectRewardResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// Only the failure case is checked, and no state changes on success.
		if (passed == 0)
			return;
	}

	/// <summary>
	/// Called on destruction
	/// </summary>
	private void OnDestroy()
	{
		// The pools hold the spawned rows, so each pool is cleared before its GameObject is
		// destroyed.
		if(m_pWarScoreItemPool!= null)
		{
			m_pWarScoreItemPool.Clear();
			Destroy(m_pWarScoreItemPool.gameObject);
			m_pWarScoreItemPool = null;
		}

		if(m_pPrizeItemPool!= null)
		{
			m_pPrizeItemPool.Clear();
			Destroy(m_pPrizeItemPool.gameObject);
			m_pPrizeItemPool = null;
		}

		m_scrollList.ClearList (true);

		// Same reset as in Init, so the icons spawned by _SetClanInfo are despawned with the
		// screen.
		for(int i = 0 ; i < m_AtWarClanData.Length ; ++i)
		{	
			m_AtWarClanData[i].Name = string.Empty;
			m_AtWarClanData[i].SugarLabel.Text = string.Empty;

			if(m_AtWarClanData[i].Icon != null)
			{
				m_AtWarClanData[i].Icon.Despawn();
			}
		}

		m_pWarProgress = null;
	}

#endregion

/// <summary>
/// Init
/// </summary>
public void Init()
{
	// INIT TEXTS
	if(m_HelpWindow != null)
	{
		// The rewards array needs at least five entries; element 4 is passed before element 3.
		float[] fRewards = GameDataReader.GetEndWarRewards();
		
		if(fRewards != null)
			m_HelpWindow.SetTexts(fRewards[0], fRewards[1], fRewards[2], fRewards[4], fRewards[3]);
		
		m_HelpWindow.gameObject.SetActive(false);
	}
	
	for(int i = 0 ; i < m_lblPlayerNameValues.Length ; i++)
	{
		m_lblPlayerNameValues[i].Text = string.Empty;
	}
	
	for(int i = 0 ; i < m_BonusMedals.Length ; i++)
	{
		m_BonusMedals[i].SetActive(false);
	}
	
	for(int i = 0 ; i < m_AtWarClanData.Length ; ++i)
	{	
		m_AtWarClanData[i].Name = string.Empty;
		m_AtWarClanData[i].SugarLabel.Text = string.Empty;
		
		if(m_AtWarClanData[i].Icon != null)
		{
			m_AtWarClanData[i].Icon.Despawn();
		}
	}
	
	m_lblNoLastWarInfo.gameObject.SetActive(false);
	m_pBaseItem.gameObject.SetActive(false);
	m_PrizeListItem.gameObject.SetActive(false);

	// The prize pool is created only here, so Init must have run before a winner result reaches
	// _PopulateResultsList.
	if(m_pPrizeItemPool == null && m_PrizeListItem != null)
		m_pPrizeItemPool = SpawnPool.Create<ManagedSpawnPool>(m_PrizeListItem, "PrizeListItemPool");
}

    public void Open()
    {
        if (m_scrollList != null)
        {
            m_scrollList.ClearList(false);
        }

        if (m_scrollPrizeList != null)
        {
            m_scrollPrizeList.ClearList(false);
        }

        // The at-war view needs a positive war id together with the active or pre-war state;
        // everything else, including a positive id in WAR_RESULT, goes to the not-at-war view.
        if ((0 < ClanInfoController.Instance.ClanWarId) && (ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE || ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.PRE_WAR))
        {
            SetAtWar();
        }
        else
        {
            SetNotAtWar();
        }
    }

	/// <summary>
	/// Sets at war mode
	/// </summary>
	void 	SetAtWar()
	{
		// The state is set before the request so that _SetClanInfo, run from the response, picks
		// the at-war layout.
		m_eCurrentState = ScreenState_e.AT_WAR;
		m_AtWarObjects.SetActive(true);
		m_NotAtWarObjects.SetActive(false);
		m_NotAtWarLoserResultOjbs.gameObject.SetActive(false);
		m_pWarCooldownTimer.gameObject.SetActive(false);
		m_pWarCooldownTimer.Destroy();

		if(m_pWarScoreItemPool == null)
		{
			// The pool is built from m_pBaseItem, which Init has deactivated as a template.
			m_pWarScoreItemPool = SpawnPool.Create<ManagedSpawnPool>(m_pBaseItem.gameObject, "ClanWarScoreItemPool");
		}

		WebServiceHandler.GetInstance().RequestClanWarScores(OnRequestScoresResponse);
	}

	/// <summary>
	/// Sets not at war mode
	/// </summary>
	void 	SetNotAtWar()
	{
		m_eCurrentState = ScreenState_e.NOT_AT_WAR;
		m_PrizeListObjs.SetActive(false);
		m_BonusObjects.SetActive(false);
		m_AtWarObjects.SetActive(false);
		m_WarResultObjects.SetActive(false);
		m_NotAtWarLoserResultOjbs.gameObject.SetActive(false);
		m_NotAtWarObjects.SetActive(true);
		m_pWarCooldownTimer.gameObject.SetActive(false);
		m_pWarCooldownTimer.Destroy();

		// Without a war id the screen asks for the last finished war's results; otherwise it asks
		// for tab info, which OnRequestWarInfoResponse uses only in the WAR_RESULT state.
		if(ClanInfoController.Instance.ClanWarId <= 0)
			WebServiceHandler.GetInstance().RequestLastWarResults(OnRequestLastWarResultResponse);
		else
			WebServiceHandler.GetInstance().RequestWarTabInfo(OnRequestWarInfoResponse);
	}

	/// <summary>
	/// Sets no last war for the players
	/// </summary>
	void	SetNoLastWar()
	{
		m_NotAtWarInfoObjs.SetActive(true);
		m_WarResultObjects.SetActive(false);
		m_pWarCooldownTimer.Destroy();
		m_lblNoLastWarInfo.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Checks the clan titles and players
	/// </summary>
	/// <param name="iValue">I value.</param>
	/// <param name="sPlayerName">Player name.</param>
	public void CheckWarTitles(int iValue, string sPlayerName)
	{
		// Each set bit writes the name into its label, so one player can fill several labels and a
		// later player with the same bit overwrites an earlier one; the Thetarget bit is not
		// checked here.
		if(HasTitle(WarTitles_e.Aggressive, iValue))
			m_lblPlayerNameValues[0].Text = sPlayerName;
		if(HasTitle(WarTitles_e.Scorer, iValue))
			m_lblPlayerNameValues[2].Text = sPlayerName;
		if(HasTitle(WarTitles_e.Therock, iValue))
			m_lblPlayerNameValues[1].Text = sPlayerName;
		if(HasTitle(WarTitles_e.Recordist, iValue))
			m_lblPlayerNameValues[4].Text = sPlayerName;
	}

	/// <summary>
	/// Checks the score medal flag to update the UI
	/// </summary>
	/// <param name="pItem">Item.</param>
	/// <param name="iValue">I value.</param>
	private void CheckScoreMedal(ClanWarScoresItem pItem, int iValue)
	{
		// Medals are handed over in this fixed order, so SetMedal lines them up left to right in
		// the same order.
		if(HasTitle(WarTitles_e.Aggressive, iValue))
			pItem.SetMedal(m_BonusMedals[0]);
		if(HasTitle(WarTitles_e.Scorer, iValue))
			pItem.SetMedal(m_BonusMedals[1]);
		if(HasTitle(WarTitles_e.Therock, iValue))
			pItem.SetMedal(m_BonusMedals[2]);
		if(HasTitle(WarTitles_e.Recordist, iValue))
			pItem.SetMedal(m_BonusMedals[4]);
	}

#region HELPERS

	/// <summary>
	/// Checks if the value has the indicated war title
	/// </summary>
	/// <param name="eTitle">E title.</param>
	/// <param name="iValue">I value.</param>
	public static bool HasTitle(WarTitles_e eTitle, int iValue)
	{
		// True only when every bit of eTitle is set in iValue: 10 (2 | 8) & 4 is 0, so 10 is not
		// Scorer, while -1 has all bits set and matches every title.
		if((iValue & (int)eTitle) == (int)eTitle)
			return true;

		return false;
	}

	/// <summary>
	/// Setst the NotAtWar price window
	/// </summary>
	/// <param name="vPrizeList">V prize list.</param>
	private void SetNotAtWarPrizeWinners(Hashtable[] vPrizeList)
	{
		// Null entries are skipped; every other entry goes through CheckWarTitles with its name.
		foreach(Hashtable tHash in vPrizeList)
		{
			if(tHash != null)
			{
				JsonObjectHelper tReceivedHash = new JsonObjectHelper(tHash);
				
				this.CheckWarTitles(tReceivedHash.GetInt("bonus_flag", -1),
				                    tReceivedHash.GetString("name") );
			}
		}
	}

	/// <summary>
	/// Raises the click war info event.
	/// </summary>
	void OnClickWarInfo()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive"); 
		
		WarLeagueInfoPopup tPopup = UIPopupManager.GetPopup<WarLeagueInfoPopup>(false);
		if(tPopup != null)
		{
			// Toggles the popup's current open state and shows the WAR info page.
			tPopup.SetOpen (!tPopup.IsOpen (), WarLeagueInfoPopup.InfoType.WAR);
		}
		
		OnAnalyticsEventClick("War Info");
	}

	/// <summary>
	/// Raises the click bonus help event.
	/// </summary>
	void OnClickBonusHelp()
	{
		if(!m_HelpWindow.IsOpen())
			m_HelpWindow.Open();
		else
			m_HelpWindow.Close();

		OnAnalyticsEventClick("Bonus Info");
	}

	/// <summary>
	/// Populates the list.
	/// </summary>
	/// <returns>The list.</returns>
	/// <param name="vResults">V results.</param>
	IEnumerator _PopulateList(List<Hashtable> vResults)
	{
		m_scrollList.ClearList(false);

		// The first frame only clears the list, and rows start being added on the next frame.
		yield return null;		

		int i = 0;
		
		while(i < vResults.Count)
		{	
			GameObject pInstance = m_pWarScoreItemPool.Spawn();
			
			if(pInstance.GetComponent<ClanWarScoresItem>() != null)
			{
				ClanWarScoresItem item = pInstance.GetComponent<ClanWarScoresItem>();

				// Ranks are 1-based; odd indexes (the 2nd, 4th, … rows) get the dark stripe, and
				// each row's fade delay grows by 0.075, so the 10th row (i = 9) starts at 0.675.
				item.SetItem(vResults[i], i+1);
				CheckScoreMedal(item, item.BonusFlag);

				if(i%2 == 1)
				{
					item.SetBgColor(Defs.GUI_LIST_DARK_COLOR);
				}
					
				m_scrollList.AddItemFading(item, 0.075f, i * 0.075f);
			}
			else
			{
				// A template without ClanWarScoresItem stops the fill and clears the whole pool.
				UnityEngine.Debug.LogError("Item doesn't have the required component");
				m_pWarScoreItemPool.Despawn(pInstance);
				m_pWarScoreItemPool.Clear();
			    break;
			}

			++i;
		}
	}

	/// <summary>
	/// Populates the results list.
	/// </summary>
	/// <returns>The results list.</returns>
	/// <param name="vResults">V results.</param>
	IEnumerator _PopulateResultsList(List<Hashtable> vResults)
	{
		yield return null;		
		
		int i = 0;
		
		while(i < vResults.Count)
		{	
			// Relies on m_pPrizeItemPool, which Init creates.
			GameObject pInstance = m_pPrizeItemPool.Spawn();
			
			if(pInstance.GetComponent<ClanWarResultInfoItem>() != null)
			{
				ClanWarResultInfoItem pItem = pInstance.GetComponent<ClanWarResultInfoItem>();
				
				pItem.SetItem(vResults[i]);
				// Rank and stripe rules match _PopulateList: 1-based rank, dark background on odd
				// indexes.
				pItem.SetRank(i+1);
				
				if(i%2 == 1)
				{
					pItem.SetBgColor(Defs.GUI_LIST_DARK_COLOR);
				}
				
				m_scrollPrizeList.AddItemFading(pItem, 0.075f, 0.075f * i);
			}
			else
			{
				UnityEngine.Debug.LogError("Item doesn't have the required component");
				m_pPrizeItemPool.Despawn(pInstance);
				m_pPrizeItemPool.Clear();
				break;
			}
			
			++i;
		}
	}

	/// <summary>
	/// Sets the clan info.
	/// </summary>
	/// <returns>The clan info.</returns>
	/// <param name="pHash">P hash.</param>
	IEnumerator _SetClanInfo(Hashtable pHash)
	{
		// Reads the state at call time, so a response that arrives after the mode has changed
		// fills the current mode's layout.
		if(m_eCurrentState == ScreenState_e.AT_WAR)
		{
			if(m_AtWarClanData[0] != null)
			{
				// Own clan name, sugar and badge come from ClanInfoController, and the enemy's
				// come from pHash.
				m_AtWarClanData[0].Name  = ClanInfoController.Instance.ClanName;
				m_AtWarClanData[0].Sugar = ClanInfoController.Instance.ClanSugar;

				ClanIcon pIcon = ClanIconFactory.GetInstance().SpawnClanIcon(0, 
				                                                             ClanInfoController.Instance.ClanBadgePath);

				pIcon.transform.parent = m_AtWarClanData[0].IconPosition;
				pIcon.transform.localPosition = Vector3.zero;
				pIcon.transform.localScale	  = Vector3.one;
				pIcon.SetSize(AT_WAR_ICON_SIZE); 
				m_AtWarClanData[0].Icon = pIcon;
			}
			
			if(m_AtWarClanData[1] != null)
			{
				JsonObjectHelper pEnemyObj = new JsonObjectHelper(pHash);

				m_AtWarClanData[1].Name  = pEnemyObj.GetString("name");
				// The enemy's sugar is read from total_trophies.
				m_AtWarClanData[1].Sugar = pEnemyObj.GetInt("total_trophies", -1);

				ClanIcon pIcon = ClanIconFactory.GetInstance().SpawnClanIcon(0, 
				                                                             pEnemyObj.GetString("logo_path") );
				
				pIcon.transform.parent = m_AtWarClanData[1].IconPosition;
				pIcon.transform.localPosition = Vector3.zero;
				pIcon.transform.localScale	  = Vector3.one;
				pIcon.SetSize(AT_WAR_ICON_SIZE); 
				m_AtWarClanData[1].Icon = pIcon;
			}
		}
		else
		{
			// The not-at-war branch fills m_pWarProgress with both clans' points from pHash; the
			// player's icon and name still come from ClanInfoController.
			JsonObjectHelper pJsonObj = new JsonObjectHelper(pHash);

			ClanWarProgressDatas pData = new ClanWarProgressDatas();
			pData.PlayerClanIconPath    = ClanInfoController.Instance.ClanBadgePath;
			pData.PlayerClanName	    = ClanInfoController.Instance.ClanName;
			pData.PlayerWarSugarAmount  = pJsonObj.GetInt("clan_points", -1);
			pData.EnemyClanIconPath     = pJsonObj.GetString("enemy_clan_path");
			pData.EnemyClanName		    = pJsonObj.GetString("enemy_clan_name");
			pData.EnemyWarSugarAmount   = pJsonObj.GetInt("enemy_clan_points", -1);
			pData.WarEndTime 		    = 0; // I cannot know if the clan is the winner or not beforehand
			
			if(m_pWarProgress != null)
			{
				m_pWarProgress.SetDatas(pData);
			}

			// DEFEAT shows the lost text in red and resets both group positions; any other value
			// shows the won text in yellow and leaves the positions as they are.
			if(pJsonObj.GetString("war_result") == "DEFEAT")
			{
				m_lblWarResultValue.Text = Lokaki.GetText("ui_ClanWar_result_lost");
				m_lblWarResultValue.Color = Defs.GUI_LIGHT_RED_COLOR;
				m_WarResultObjects.transform.localPosition = Vector3.zero;
				m_BonusObjects.transform.localPosition     = Vector3.zero;
			}
			else
			{
				m_lblWarResultValue.Text = Lokaki.GetText("ui_ClanWar_result_won");
				m_lblWarResultValue.Color = Defs.GUI_LIGHT_YELLOW_COLOR;
			}
		}

		// The only yield comes after all the work, so the whole body runs inside the
		// StartCoroutine call.
		yield return null;
	}
#endregion

#region JSONHELPERS

	/// <summary>
	/// Used to order the list in common algorythmic order by using their sugar value.
	/// </summary>
	/// <returns>The hash.</returns>
	/// <param name="pList">P list.</param>
	private List<Hashtable> OrderHash(List<Hashtable> pList)
	{
        // Insertion sort by sugar_acquired, highest first. Each row goes in before the first
        // placed row whose sugar is less than or equal to its own, otherwise it is appended. Ties
        // put later rows ahead of earlier ones: sugars 50a, 80, 50b give [80, 50b, 50a]. Null rows
        // are kept only when first, and the Contains checks add a given Hashtable reference once.
        List<Hashtable> vFinalList = new List<Hashtable>();
        for (int i = 0; i < pList.Count; ++i )
        {
            if (vFinalList.Count == 0)
            {
                vFinalList.Add(pList[i]);
            }
            else
            {
                int iID = 0;
                int iSize = vFinalList.Count;
                bool bIsInserted = false;
                int iOtherSugar = 0;
                int iSugar = 0;

                Hashtable pHash = pList[i];

                for (int j = 0; j < iSize; ++j)
                {
                    if (pList[i] == null)
                    {
                        UnityEngine.Debug.LogError("Fuck i");
                    }

                    if (vFinalList[j] == null)
                    {
                        UnityEngine.Debug.LogError("Fuck j");
                    }

                    JsonObjectHelper pHashHelper = new JsonObjectHelper(pList[i]);

                    JsonObjectHelper pFinalListHelper = new JsonObjectHelper(vFinalList[j]);


                    if (pList[i] != null && vFinalList[j] != null && pHashHelper.GetInt("sugar_acquired") >= pFinalListHelper.GetInt("sugar_acquired"))
                    {
                        iID = vFinalList.IndexOf(vFinalList[j]);

                        if (!vFinalList.Contains(pList[i]))
                        {
                            bIsInserted = true;
                            vFinalList.Insert(iID, pList[i]);
                            break;
                        }
                    }
                }

                if (!bIsInserted)
                {
                    if (pList[i] != null && !vFinalList.Contains(pList[i]))
                    {
                        vFinalList.Add(pList[i]);
                    }
                }
            }
        }

        return vFinalList;
    }
#endregion


#region  Analytics
	/// <summary>
	/// REport a click event.
	/// </summary>
	/// <param name="sButtonType">S button type.</param>
	public void OnAnalyticsEventClick(string sButtonType)
	{
		// Every click is reported under the same screen name, with the button type as the detail.
		EventsHelper.OnUITapped("Clan Popup War Score", sButtonType);
	}
#endregion

	public void PopulateOffLineScores()
	{
	}
	
	JsonObjectHelper GenerateFakeResponse()
	{
		return null;
	}

    public void OnClickRewardBonusInfo()
    {
        ClanWarMedalRewardInfo pMedalRewardInfo = UIPopupManager.GetPopup<ClanWarMedalRewardInfo>();
        if (pMedalRewardInfo != null)
        {
            // Opens only when the popup manager returns an instance.
            pMedalRewardInfo.Open();
        }
    }
	
}

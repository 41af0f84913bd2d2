/*
 * Shows the monthly clan tournament: Open lists league icons, starts a countdown to the next
 * month, and selects the player's clan league or league 1. Selecting a league stores its data in
 * m_pCurrentLeagueInfos, which every later step reads, fills the prize banner, and asks the server
 * for the top three clans. Those fill the winner slots. If the player's clan is not among them, a
 * second request fetches its own row, whose rank is shown relative to first place. A request
 * counter lets only the newest winners response through.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TournamentScreen : MonoBehaviour
{
	[SerializeField]
	private UIScrollList 							m_scrollAvaiableLeagues;
	[SerializeField]
	private ClanTournamentBanner					m_pTournamentBanner;
	[SerializeField]
	private TournamentWinnerItem[]					m_vWinners;
	[SerializeField]
	private TournamentMyClanItem					m_pMyClan;
	[SerializeField]
	private SpawnPool								m_pTopClansLeagueIconItemPool;
	[SerializeField]
	private TournamentWinnersBadge					m_pWinnersBadge;
	[SerializeField]
	private GameObject								m_gMyClanObject;
	/// <summary>
	/// League being viewed; set by SelectLeague and read by the banner, the icon highlight and both
	/// server requests.
	/// </summary>
	protected LeagueData							m_pCurrentLeagueInfos;
	
	protected TopClansLeagueIconItem				m_pCurrentSelectedLeagueIcon;
	protected List<LeagueClanDatas>					m_lWinnerClansDatas;
	protected LeagueClanDatas						m_pFirstPlaceClanData;
	private int										m_iWinnersRequestId;
	
	public void Open()
	{
		// ClearAllClansDatas calls Clear on this list, so Open must run before any league is
		// selected.
		if(m_lWinnerClansDatas == null)
		{
			m_lWinnerClansDatas = new List<LeagueClanDatas>();
		}
		
		this.gameObject.SetActive(true);
		ShowAvaiableLeagues();
		SetTournamentLeftTime();		
		// A positive ClanId means the player has a clan; otherwise league 1 is shown.
		if(ClanInfoController.Instance.ClanId  > 0)
		{
			SelectLeague(ClanInfoController.Instance.LeagueLevel);
		}
		else
		{
			SelectLeague(1);
		}
		
	}
	
	
	public void Close()
	{
		m_scrollAvaiableLeagues.ClearList(true);
		this.gameObject.SetActive(false);
	}

	
	protected void ShowAvaiableLeagues()
	{
		m_scrollAvaiableLeagues.ClearList(true);
		// Tries levels 1 to 10 and adds an icon only for those with data and a non-negative
		// MinSugar.
		for(int i = 0; i < 10; i++)
		{
			LeagueData pLeagueData = GameDataReader.GetLeagueData(i+1);
			if(pLeagueData != null && pLeagueData.MinSugar >= 0 )
			{
				TopClansLeagueIconItem pIconItem = m_pTopClansLeagueIconItemPool.Spawn<TopClansLeagueIconItem>();
				pIconItem.SetInputDelegate(OnClickLeagueIcon);
				pIconItem.SetIcon(pLeagueData.Icon, pLeagueData.Level);
				m_scrollAvaiableLeagues.AddItem(pIconItem);
				
			}
		}		
	}
	
	protected void SelectLeague(int iLeagueLevel)
	{		
		m_pCurrentLeagueInfos = GameDataReader.GetLeagueData(iLeagueLevel);
		
		UpdateSelectedLeagueIcon();
		UpdateTournamentInfos();
		EventsHelper.OnUITapped("Tournament Ranking", "League "+iLeagueLevel);
	}
	
	
	
	
	/// <summary>
	/// Highlights the icon whose level matches the current league, unselects the previous one and
	/// scrolls to it; if no icon matches, the old highlight stays.
	/// </summary>
	protected void UpdateSelectedLeagueIcon()
	{
		for(int i = 0; i < m_scrollAvaiableLeagues.Count; i++)
		{		
			if(m_scrollAvaiableLeagues.GetItem(i) is TopClansLeagueIconItem)
			{
				TopClansLeagueIconItem pIconItem = m_scrollAvaiableLeagues.GetItem(i) as TopClansLeagueIconItem;
				if(pIconItem.LeagueLevel == m_pCurrentLeagueInfos.Level)
				{
					if(m_pCurrentSelectedLeagueIcon != null)
					{
						m_pCurrentSelectedLeagueIcon.SetSelected(false);
					}
					pIconItem.SetSelected(true);
					m_pCurrentSelectedLeagueIcon = pIconItem;
					m_scrollAvaiableLeagues.ScrollToItem(pIconItem, 0.5f);
					break;
				}
				
			}
		}
	}
	
	
	private void OnClickLeagueIcon(ref POINTER_INFO ptr)
	{		
		// Acts on taps only; a tap on the league already shown does nothing, so no new request is
		// sent.
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{			
			return;
		}		
		if(ptr.targetObj is TopClansLeagueIconItem)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			TopClansLeagueIconItem pIconItem = ptr.targetObj as TopClansLeagueIconItem;
			if(pIconItem.LeagueLevel != m_pCurrentLeagueInfos.Level)
			{
				SelectLeague(pIconItem.LeagueLevel);
			}
		}
	}
	
	protected void OnClickTournamentInfo()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
		
		// Used when server definitions are not loaded; the value replaces the <Amount> token in
		// text 1174, formatted in thousands.
		int iPrizeToFirstPlayer = 20;
		if(WebServiceHandler.GetInstance().m_ServerDefs != null)
		{
			iPrizeToFirstPlayer = WebServiceHandler.GetInstance().m_ServerDefs.GetTournamentMaxMembersPrize();
		}		
		
		string sMessage = Lokaki.GetText(1174);
		sMessage = sMessage.Replace("<Amount>", UtilityScript.ThousandFormat(iPrizeToFirstPlayer, false));
		
		DorvenexUtility.ShowInfoPopup(Lokaki.GetText(1140), Lokaki.GetText(1022), sMessage);
	}
	
	
	protected void UpdateTournamentInfos()
	{
		UpdateBannerInfos();
		m_pWinnersBadge.SetLeagueIcon(m_pCurrentLeagueInfos.Icon);		
		LoadCurrentWinners();
	}
	
	protected void UpdateBannerInfos()
	{
		// Expects server definitions to be loaded and at least three prize values for the level,
		// for first to third place.
		int[] vPrizes = WebServiceHandler.GetInstance().m_ServerDefs.GetTournamentPrizeValues(m_pCurrentLeagueInfos.Level);
		
		m_pTournamentBanner.SetLeagueIcon(m_pCurrentLeagueInfos.Icon);
		m_pTournamentBanner.SetLeagueName(m_pCurrentLeagueInfos.Name);
		m_pTournamentBanner.SetFirstRewardAmount(vPrizes[0]);
		m_pTournamentBanner.SetSecondRewardAmount(vPrizes[1]);
		m_pTournamentBanner.SetThirdRewardAmount(vPrizes[2]);

		m_pTournamentBanner.RunTime();
	}
	
	
	/// <summary>
	/// Counts down from server time, read as ticks, to midnight starting the next month; month 12
	/// rolls to month 1 of the next year. A server time six hours before that boundary gives six
	/// hours of ticks, which DorvenexUtility.TicksToSeconds turns into seconds.
	/// </summary>
	protected void SetTournamentLeftTime()
	{		
		
		DateTime pTime = new DateTime(DorvenexUtility.GetServerTime());

		DateTime newMonthBegin;

		if (pTime.Month == 12) {
			newMonthBegin = new DateTime(pTime.Year+1, 1, 1);
		} else {
			newMonthBegin = new DateTime(pTime.Year, pTime.Month+1, 1);
		}
		
		long lTicks = newMonthBegin.Ticks - pTime.Ticks;
		
		long lSeconds = DorvenexUtility.TicksToSeconds(lTicks);
		
		m_pTournamentBanner.SetTournamentLeftTime(lSeconds);
	}
	
	
	
	
	protected void LoadCurrentWinners()
	{		
		ClearAllClansDatas();	
		
		// If the player picks league 2 and then league 3 before any reply, the counter reads 2
		// when reply 1 arrives, so only league 3's reply fills the list.
		int iRequestId = ++m_iWinnersRequestId;
		// Asks for three rows of this league, with -1 where LoadMyClanInfos passes a clan id.
		WebServiceHandler.GetInstance().RequestClanLeague(-1,m_pCurrentLeagueInfos.Level, 3, 0 , delegate(int passed, string act, string result, JsonObjectHelper resultJson)
		{
			// Only the response to the latest request is applied.
			if(iRequestId == m_iWinnersRequestId)
			{
				OnLoadWinnersComplete(passed, act, result, resultJson);
			}
		});
	}
	
	protected void OnLoadWinnersComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// A failed request leaves the slots hidden, as ClearAllClansDatas left them.
		if (passed == 0) {
			return;
		}
		
		Hashtable htResult = resultJson.GetHastable("result");
		ArrayList oLeagueData = htResult["league_data"] as ArrayList;
		foreach(Hashtable hTable in oLeagueData)
		{
			m_lWinnerClansDatas.Add(new LeagueClanDatas(hTable));
		}
		
		SetCurrentWinners();		
	}
	
	/// <summary>
	/// Fills at most m_vWinners.Length slots, fades each in and highlights the player's clan if it
	/// is listed; entry 0 is kept as first place for the rank offset in OnLoadMyClanInfosComplete.
	/// </summary>
	protected void SetCurrentWinners()
	{
		bool myClanisWinner = false;
		for(int i = 0; i < m_lWinnerClansDatas.Count; i++)
		{
							

			if(i < m_vWinners.Length)
			{
				m_vWinners[i].SetClanIcon(m_lWinnerClansDatas[i].ClanLogoPath);
				m_vWinners[i].SetClanName(m_lWinnerClansDatas[i].ClanName);
				m_vWinners[i].SetSugar(m_lWinnerClansDatas[i].TotalTrophies);
				m_vWinners[i].ActivateWarTag(m_lWinnerClansDatas[i].WarActive);
				
				m_vWinners[i].gameObject.SetActive(true);
				
				m_vWinners[i].SetItemAlpha(0.0f);		
				m_vWinners[i].AnimateFade(0.150f, 0.225f);		


				if(m_lWinnerClansDatas[i].ClanID == ClanInfoController.Instance.ClanId)
				{
					m_vWinners[i].SelectMe(true);
					myClanisWinner = true;
				}
			}
			
			m_pFirstPlaceClanData = m_lWinnerClansDatas[0]; 
		}

		//If none of the current winners is my clan clan, then load info about my clan
		if(!myClanisWinner)
		{
			LoadMyClanInfos();
		}
	}
	
	/// <summary>
	/// With a clan, requests its row only when the viewed league is the clan's own; otherwise the
	/// my-clan panel stays hidden. Without a clan, the panel shows the no-clan state only if the
	/// player can join one.
	/// </summary>
	protected void LoadMyClanInfos()
	{
		if(ClanInfoController.Instance.ClanId > 0)
		{
			if(ClanInfoController.Instance.LeagueLevel ==  m_pCurrentLeagueInfos.Level)
			{
				WebServiceHandler.GetInstance().RequestClanLeague(ClanInfoController.Instance.ClanId, ClanInfoController.Instance.LeagueLevel, 1 ,0, OnLoadMyClanInfosComplete);

			}
		}
		else
		{
            bool canJoinClan    = ClanInfoController.Instance.CanJoinClan();

			m_pMyClan.SetHasClan(false);

			if ( canJoinClan )
			{
				m_gMyClanObject.SetActive(true);
			}
			else
			{
				m_gMyClanObject.SetActive(false);
			}

		}
	}
	
	protected void OnLoadMyClanInfosComplete(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 0) {
			return;
		}
		Hashtable htResult = resultJson.GetHastable("result");
		
		ArrayList oLeagueData = htResult["league_data"] as ArrayList;
		LeagueClanDatas newClanData = new LeagueClanDatas(oLeagueData[0] as Hashtable);
		
		m_pMyClan.SetHasClan(true);
		
		// Rank relative to first place: first place rank 41 and own rank 57 give 57 - 41 + 1 = 17.
		m_pMyClan.SetRank(newClanData.Rank -  m_pFirstPlaceClanData.Rank + 1);
		m_pMyClan.SetClanIcon(newClanData.ClanLogoPath);
		m_pMyClan.SetClanName(newClanData.ClanName);
		m_pMyClan.SetSugar(newClanData.TotalTrophies);
		
		newClanData = null;
		
		m_gMyClanObject.SetActive(true);
	}
	
	
	/// <summary>
	/// Empties the winners list and hides every slot, its highlight and war tag, and the my-clan
	/// panel, so only the new league's responses show anything.
	/// </summary>
	protected void ClearAllClansDatas()
	{
		if(m_lWinnerClansDatas != null)
		{
			for(int i = 0; i < m_lWinnerClansDatas.Count ; i++)
			{
				m_lWinnerClansDatas[i] = null;			
			}
		}
		
		m_lWinnerClansDatas.Clear();
		
		
		for(int i = 0; i < m_vWinners.Length; i++)
		{
			m_vWinners[i].gameObject.SetActive(false);
			m_vWinners[i].SelectMe(false);
			m_vWinners[i].ActivateWarTag(false);
		}
		
		m_gMyClanObject.SetActive(false);
	}
}

/*
 * Drives the top-clans leaderboard screen: it requests pages of clan rows from WebServiceHandler,
 * turns each JSON row into a pooled TopClansListItem and keeps the scroll list to a sliding window
 * of at most LIST_ITENS_LIMIT rows. Paging is triggered by one-shot OnEnable delegates that
 * AddItensDelegates places on the first and last rows. AddTop and AddBottom set a direction flag,
 * RequestTopClans derives the request from the edge row's rank, and the response starts the
 * coroutine that inserts rows and moves the m_iOffSetTop/m_iOffSetBot bounds. Search and find-me
 * clear the list and reload it, and a tapped row opens a float menu with visit, war and join
 * buttons. Init must run before SetScreen, because it creates the list and the cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorvenex.GUI.Leaderboards
{
	public class TopClansScreen : MonoBehaviour
	{
		///////////////////////////////////////Inspector///////////////////////////////////////
		[SerializeField] private UIScrollList m_scrollList;
		[SerializeField] private GameObject m_ScreenItems;
		[SerializeField] private SpawnPool m_ItensPool;
		[SerializeField] private UIButton m_btnSearch;
		[SerializeField] private UIButton m_btnFindMe;
		[SerializeField] private SimpleFloatMenu m_FloatMenu;
		[SerializeField] private AutoSpriteControlBase m_spriteBackground;		
		[SerializeField] private UITextField m_txtFieldSearch;
		///////////////////////////////////////End Inspector///////////////////////////////////
		
		////////////////////////////////////Scroll Members Vars////////////////////////////////
		private const int OFFSET_STEP = 20;
		/// <summary>
		/// OFFSET_STEP is the number of rows per page request and also the shift applied to the
		/// bounds after each batch. This limit caps the rows kept in the scroll list, and batches
		/// that pass it trim rows from the opposite end.
		/// </summary>
		private const int LIST_ITENS_LIMIT = 60;
		private const bool CACHE_RESULTS = true;
		///////////////////////////////////End Scroll Members Vars/////////////////////////////
		
		private List<System.Collections.Hashtable> m_vClansList;
		/// <summary>
		/// m_vClansList holds the rows of the latest response and is replaced on every successful
		/// response. Whichever coroutine that response starts consumes it. This dictionary keys
		/// parsed rows by rank, and a later row with the same rank replaces the earlier one.
		/// </summary>
		private Dictionary<int, object> m_dictRankCache;
		private TopClansListItem m_pSelfItem;
		private TopClansListItem m_pLastSelectedItem;
		
		/////////////////////////////////Scroll Members Vars///////////////////////////////////
		private int m_iOffSetBot;
		/// <summary>
		/// These are the window bounds. A top bound below zero stops AddTop from requesting earlier
		/// rows, and m_iCurrentOffSet is what RequestSelf sends as its base.
		/// </summary>
		private int m_iOffSetTop;
		private int m_iCurrentOffSet;
		
		/// <summary>
		/// The direction flags are set by AddTop and AddBottom and read by RequestTopClans and the
		/// response handler. The coroutines clear them when they start.
		/// </summary>
		private bool m_bAddTop;
		private bool m_bAddBot;
		private bool m_bShowSelf;
		private bool m_bSearch;
		/////////////////////////////////End Scroll Members Vars///////////////////////////////
		
		public void Init()
		{
			m_vClansList = new List<System.Collections.Hashtable>();
			m_dictRankCache = new Dictionary<int, object>();
			
			if(m_btnFindMe != null)
				m_btnFindMe.SetInputDelegate(OnClickFindMe);
			if(m_btnSearch != null)
				m_btnSearch.SetInputDelegate(OnClickSearch);
			
			m_scrollList.AddInputDelegate(OnClickEmptyScrollList);
			m_spriteBackground.AddInputDelegate(OnClickBackground);
			
			DorvenexUtility.SetupTextFieldForName(m_txtFieldSearch);
		}
		
		
		void Start ()
		{
		}
	
		void OnDestroy()
		{
			m_scrollList.RemoveInputDelegate(OnClickEmptyScrollList);
			m_spriteBackground.RemoveInputDelegate(OnClickBackground);
			m_ItensPool.Clear(false);
		}
		
		public void RequestTopClans()
		{
			// Builds a request from the edge row in the direction being paged. With no flag set it
			// only requests when the list is empty, fetching the first page from ranking 0.
			int iRequestOffSet = 0;
			int iBaseRanking = 0;
			bool bRequestFlag = false;
			
			if(m_bAddTop)
			{
				UIListItemContainer pFirstItem = m_scrollList.GetItem(0) as UIListItemContainer;
				if(pFirstItem == null)
				{
					bRequestFlag = true;
				}
				else
				{
					// Upward paging stops at rank 1. A first row of rank 45 sends base 25 and 20.
					// For rank 15 the count shrinks to 15 - 1 = 14 with base 0, so the request
					// does not reach past rank 1. A first row of rank 1 sends nothing.
					iRequestOffSet = (pFirstItem.gameObject.GetComponent<TopClansListItem>().m_iRank - OFFSET_STEP <= 0 ) ? OFFSET_STEP - (OFFSET_STEP - pFirstItem.gameObject.GetComponent<TopClansListItem>().m_iRank + 1) : OFFSET_STEP ;
					iBaseRanking = Mathf.Max(pFirstItem.gameObject.GetComponent<TopClansListItem>().m_iRank - OFFSET_STEP, 0) ;
                    
					if(pFirstItem.gameObject.GetComponent<TopClansListItem>().m_iRank <= 1)
					{
						bRequestFlag = false;
					}
					else
					{
						bRequestFlag = true;
					}
            	}
			}
			else if(m_bAddBot)
			{
				// Downward paging always requests OFFSET_STEP rows, starting from the last row's
				// rank.
				TopClansListItem pLastItem = m_scrollList.GetItem(m_scrollList.Count - 1).gameObject.GetComponent<TopClansListItem>();
				if(pLastItem == null)
				{
					bRequestFlag = true;
				}
				else
				{
					iRequestOffSet = OFFSET_STEP;
					iBaseRanking = pLastItem.m_iRank ;
					bRequestFlag = true;
				}
			}
			else if(m_scrollList.Count == 0)
			{
				iRequestOffSet = OFFSET_STEP;
				bRequestFlag = true;
			}

			if(bRequestFlag)
				WebServiceHandler.GetInstance().RequestClanLeaderboard(false, iBaseRanking, iRequestOffSet, OnRequestClansResponse);
		}
		
		private void RequestSelf()
		{
			// This flag makes the next _AddBottom scroll to the player's clan row and take the
			// bottom bound from the last row's rank.
			m_bShowSelf = true;
			WebServiceHandler.GetInstance().RequestClanLeaderboard(true, m_iCurrentOffSet, OFFSET_STEP, OnRequestClansResponse);
		}
		
		private void SearchClan()
		{
			WebServiceHandler.GetInstance().SearchClanOnLeaderboard(m_txtFieldSearch.Text, OnSearchLeaderboardResponse);
		}
		
		private void OnRequestClansResponse(int passed, string act, string result, JsonObjectHelper resultJson )
		{
			// On failure only the up flag is cleared, and the buttons disabled by search or
			// find-me are enabled again. No rows are added.
			if(passed==0)
			{
				m_bAddTop = false;
				m_btnSearch.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				m_btnFindMe.blockInput = false;
				return;
			}
			
			// The raw result string is parsed again. Each array element must be a Hashtable, or
			// the cast in the foreach throws.
			JsonObjectHelper json = new JsonObjectHelper(result);
			ArrayList vItens = json.ToArray() ;
			m_vClansList.Clear();
			foreach(System.Collections.Hashtable pHash in vItens)
			{

				m_vClansList.Add(pHash);
			}
			// Stopping by name before restarting keeps a single instance of each coroutine reading
			// m_vClansList. With no direction flag, rows are appended only while the list holds
			// fewer than OFFSET_STEP rows, which covers the first load and find-me.
			if(m_bAddTop)
			{
				StopCoroutine("_AddTop");
				StartCoroutine("_AddTop");
			}
			else if(m_bAddBot || m_scrollList.Count < OFFSET_STEP)
			{
				StopCoroutine("_AddBottom");
				StartCoroutine("_AddBottom");
			}
		}
		
		private void OnRequestJoinResponse(int passed, string act, string result, JsonObjectHelper resultJson )
		{
			if(passed != 0)
			{
				// A positive result is taken as the id of the clan just joined. The clan menu
				// opens and the leaderboard popup closes.
				if(int.Parse(result) > 0)
				{
					ClanInfoController.Instance.OnEnterClan(int.Parse(result));
					ClanInfoController.Instance.OpenClanMenuPopup(0);
					UIPopupManager.GetPopup<LeaderboardPopup>().Close();
				}
			}
			else
			{
				GenericPopup pPopup = GenericPopup.Spawn();
				pPopup.ShowConfirm(Lokaki.GetText("LocKey_456"), null, string.Empty);
			}
		}
		
		private void OnRequestWarResponse(int passed, string act, string result, JsonObjectHelper resultJson )
		{
			if(passed == 0)
			{
				// When declaring war fails for lack of funds, a donation request is started for
				// the clan stored in the float menu. Other failures and success change nothing
				// here.
				if(result.CompareTo("ERROR_NOT_ENOUGH_FUNDS") == 0)
				{
					TopClansListItem pSelectedItem = m_FloatMenu.GetData() as TopClansListItem;
					if(pSelectedItem != null)
						ClanInfoController.Instance.RequestClanDonation(pSelectedItem.m_iId);
				}
				return;
			}
		}
		
		private void OnRequestClanDonationResponse(int passed, string act, string result, JsonObjectHelper resultJson )
		{
			if(passed == 0)
			{
				return;
			}
		}
		
		private void OnSearchLeaderboardResponse(int passed, string act, string result, JsonObjectHelper resultJson )
		{
			if(passed == 0)
			{
				// A failed search still enables the search and find-me buttons again.
				OnFinishAddList();
				return;
			}
			
			JsonObjectHelper json = new JsonObjectHelper(result);
			ArrayList vItens = json.ToArray() ;
			m_vClansList.Clear();
			foreach(System.Collections.Hashtable pHash in vItens)
			{
				
				m_vClansList.Add(pHash);
			}
			
			StopCoroutine("_PopulateList");
			StartCoroutine("_PopulateList");
		}
		
		IEnumerator _PopulateList()
		{
			yield return null;
			
			// One row is added per frame. Only odd rows get the dark color here, while _AddBottom
			// and _AddTop also set even rows to white.
			for(int i = 0; i < m_vClansList.Count; ++i)
			{
				TopClansListItem pItem = m_ItensPool.Spawn(Vector3.zero).GetComponent<TopClansListItem>();
				JsonObjectHelper jsonObj = new JsonObjectHelper(m_vClansList[i]);
				
				m_scrollList.AddItem(pItem);
				
				ParseJsonToItem(jsonObj, ref pItem);
				
				if(i%2 != 0)
				{
					pItem.SetBackgroundColor(Defs.GUI_LIST_DARK_COLOR);
				}
					
			    yield return null;
			}
			
			// After a search the bounds become OFFSET_STEP and OFFSET_STEP - LIST_ITENS_LIMIT, for
			// example 20 and -40, so AddTop does not request.
			m_iOffSetBot += OFFSET_STEP;
			m_iOffSetTop = m_iOffSetBot - LIST_ITENS_LIMIT;
			OnFinishAddList();
		}
		
		IEnumerator _AddBottom()
		{
			// Clearing the flag at the start lets a new AddBottom be requested while this batch is
			// still being added.
			m_bAddBot = false;
			yield return null;
			
			for(int i = 0; i < m_vClansList.Count; ++i)
			{
				TopClansListItem pItem = m_ItensPool.Spawn(Vector3.zero).GetComponent<TopClansListItem>();
				JsonObjectHelper jsonObj = new JsonObjectHelper(m_vClansList[i]);
				
				m_scrollList.AddItem(pItem);
				
				ParseJsonToItem(jsonObj, ref pItem);
				
				// Colors alternate by index within the batch. With full batches of OFFSET_STEP
				// rows, an even count, the pattern continues across batches.
				if(i%2 != 0)
				{
					pItem.SetBackgroundColor(Defs.GUI_LIST_DARK_COLOR);
				}
				else
				{
					pItem.SetBackgroundColor(Color.white);
				}
				
			    yield return null;
			}
			
			// Past the limit, exactly OFFSET_STEP rows are dropped from the top, so for example 80
			// rows become 60.
			if(m_scrollList.Count > LIST_ITENS_LIMIT)
			{
				for(int iRemoveCount = 0; iRemoveCount < OFFSET_STEP; ++iRemoveCount)
				{
					m_scrollList.RemoveItem(0, true);
				}
			}
			
			TopClansListItem pLast = m_scrollList.GetItem(m_scrollList.Count - 1).gameObject.GetComponent<TopClansListItem>();
			TopClansListItem pFirst = m_scrollList.GetItem(0) as TopClansListItem;
			
			if(m_bShowSelf)
			{
	            // For find-me, the bottom bound comes from the last row's rank rather than from a
	            // running count.
	            m_iOffSetBot = pLast.m_iRank;
	            m_iOffSetTop = m_iOffSetBot - m_scrollList.Count - OFFSET_STEP;
				
				if(m_pSelfItem != null)
				{
					m_scrollList.ScrollToItem(m_pSelfItem, 0);
				}
				
				m_bShowSelf = false;
			}
			else
			{
				// Example: the first load moves the bottom bound from 0 to 20 with 20 rows, giving
				// a top bound of 20 - 20 - 20 = -20. After four batches trimmed to 60 rows, the
				// bounds are 80 and 0, so AddTop starts requesting.
				m_iOffSetBot += OFFSET_STEP;
            	m_iOffSetTop = m_iOffSetBot - m_scrollList.Count - OFFSET_STEP;
			}
			
			// The paging hooks are placed on the new first and last rows half a second later,
			// through Scheduler.
			Scheduler.Execute(AddItensDelegates, 0.5f);
			
			OnFinishAddList();
		}
		
		IEnumerator _AddTop()
		{
			m_bAddTop = false;
			// A negative top bound discards the fetched rows without adding anything.
			if(m_iOffSetTop < 0)
				yield break;
			
			yield return null;
			
			m_scrollList.ScrollListTo(0.2f);
			
			for(int i = 0; i < m_vClansList.Count; ++i)
			{
				TopClansListItem pItem = m_ItensPool.Spawn(Vector3.zero).GetComponent<TopClansListItem>();
				JsonObjectHelper jsonObj = new JsonObjectHelper(m_vClansList[i]);
				
				// Inserting at i keeps the batch in server order above the existing rows.
				m_scrollList.InsertItem(pItem,i);
				ParseJsonToItem(jsonObj, ref pItem);
				
				if(i%2 != 0)
				{
					pItem.SetBackgroundColor(Defs.GUI_LIST_DARK_COLOR);
				}
				else
				{
					pItem.SetBackgroundColor(Color.white);
				}
				
				yield return null;
			}
			
			// Rows beyond the limit are removed from the bottom, one per frame.
			if(m_scrollList.Count > LIST_ITENS_LIMIT)
			{
				int iRemoveTotal = m_scrollList.Count - LIST_ITENS_LIMIT;
				for(int iCount = 0; iCount < iRemoveTotal ; ++iCount)
				{
					m_scrollList.RemoveItem(m_scrollList.Count - 1, true);
					yield return null;
				}
			}
			
			m_iOffSetBot -= OFFSET_STEP;
			// A top bound of exactly 0 becomes -1, so no further AddTop request is made.
			// Otherwise, a bottom bound of 100 with 60 rows after trimming gives a bottom of 80
			// and a top of max(80 - 60, 0) = 20.
			if(m_iOffSetTop != 0)
			{
				m_iOffSetTop = Mathf.Max(m_iOffSetBot - m_scrollList.Count, 0);
			}
			else
			{
				m_iOffSetTop = -1;
			}
			
			TopClansListItem pLast = m_scrollList.GetItem(m_scrollList.Count - 1).gameObject.GetComponent<TopClansListItem>();
			TopClansListItem pFirst = m_scrollList.GetItem(0) as TopClansListItem;
			
			Scheduler.Execute(AddItensDelegates, 0.5f);
			OnFinishAddList();
		}
		
		private void AddTop()
		{
			// Only requests when the window has rows above it. m_iCurrentOffSet is recorded, but
			// RequestTopClans derives its request from the first row's rank.
			if(m_iOffSetTop >= 0)
			{
				m_bAddTop = true;
				m_iCurrentOffSet = m_iOffSetTop;
				RequestTopClans();
			}
		}
		
		private void AddBottom()
		{
			m_bAddBot = true;
			m_iCurrentOffSet = m_iOffSetBot;
			RequestTopClans();
		}
		
		protected void ParseJsonToItem(JsonObjectHelper jsonObj, ref TopClansListItem pItem)
		{
    		// Missing fields fall back to -1 or null. Trophies fill the sugar label.
    		pItem.SetRanking(jsonObj.GetInt("rank", -1));
    		pItem.SetName(jsonObj.GetString("clan_name", null));
    		pItem.SetClanIcon(jsonObj.GetString("clan_logo_path", null));
    		pItem.SetClanSugar(jsonObj.GetInt("trophies", -1));
			
			pItem.m_iRank = jsonObj.GetInt("rank", -1);
			pItem.m_iId = jsonObj.GetInt("clan_id", -1);
			pItem.SetInpuDelegate(OnClickItem);
			
			// War and selection state are set in both directions on every parse, which overwrites
			// whatever a reused pooled row carried.
			pItem.SetOnWar(jsonObj.GetInt("active_war", -1) > 0);
			
			// The player's own clan row is remembered for find-me scrolling and stays highlighted.
			if(pItem.m_iId == Player.GetInstance().GetData().GetClanId())
			{
				m_pSelfItem = pItem;
				pItem.SetSelected(true);
			}
			else
			{
				pItem.SetSelected(false);
			}
			
            AddToCache(jsonObj.GetInt("rank", -1), jsonObj);
		}
		
		private void AddItensDelegates()
		{
			// The bottom hook is set only when the list has at least OFFSET_STEP rows, so a
			// shorter result never pages down. The top hook is always set, and AddTop checks the
			// bound itself.
			TopClansListItem pLast = m_scrollList.Count > 0 ? m_scrollList.GetItem(m_scrollList.Count - 1) as TopClansListItem : null;
			if(pLast != null && m_scrollList.Count >= OFFSET_STEP)
			{
				pLast.SetOnEnableDel(AddBottom);
			}
			TopClansListItem pFirst = m_scrollList.Count > 0 ? m_scrollList.GetItem(0) as TopClansListItem : null;
			if(pFirst != null)
			{
				pFirst.SetOnEnableDel(AddTop);
			}
		}
		
		protected bool IsResultCached(int iRanking)
		{
			return false;
		}
		
		protected void AddToCache(int iRank, object pData)
		{
			if(!m_dictRankCache.ContainsKey(iRank))
			{
				m_dictRankCache.Add(iRank, pData);
			}
			else
			{
				m_dictRankCache[iRank] = pData;
			}
		}
		
	    protected void OrderClanList(ref List<System.Collections.Hashtable> vList)
	    {
			// Insertion sort by ascending rank into a new buffer. Each row goes before the first
			// buffered row whose rank is greater or equal, or at the end if there is none, and the
			// same Hashtable is never added twice. Example: ranks 5, 2, 9 give [5], then [2, 5],
			// then [2, 5, 9]. Buffered rows need a rank that int.Parse accepts.
			if(vList == null)
	            return;
	          
	        List<System.Collections.Hashtable> vTempBuffer = new List<System.Collections.Hashtable>();
	        
			for(int i = 0; i < vList.Count; ++i)
			{
				if(vTempBuffer.Count == 0)
				{
					vTempBuffer.Add(vList[i]);
				}
					else
				{
					int iIndex = 0;
					int iCurrentCount = vTempBuffer.Count;
					bool bAdded = false;
					
					JsonObjectHelper consultJson = new JsonObjectHelper(vList[i]);
					for(int iClans = 0; iClans < iCurrentCount; ++iClans)
					{
						int iBufferRank = int.Parse(vTempBuffer[iClans]["rank"].ToString());
						if(consultJson.GetInt("rank", -1) <= iBufferRank)
						{
							iIndex = vTempBuffer.IndexOf(vTempBuffer[iClans]);
							// The inner loop keeps running over the shifted buffer after an
							// insert, and this check stops the row from being inserted again.
							if(!vTempBuffer.Contains(vList[i]))
							{
								bAdded = true;
								vTempBuffer.Insert(iIndex, vList[i]);
							}

						}
					}
					
					if(!bAdded && vList[i] != null && !vTempBuffer.Contains(vList[i]))
					{
						vTempBuffer.Insert(vTempBuffer.Count, vList[i]);
					}
				}
			}
	
	        vList.Clear();
	        vList.AddRange(vTempBuffer);
	    }
		
		public void SetScreen()
		{
			m_btnSearch.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			m_btnFindMe.blockInput = false;
			
			m_bAddBot = false;
			m_bAddTop = false;
			m_FloatMenu.Close();
			// War can only be declared by a leader of a clan that is not already in a war.
			bool bIsLeader = ClanInfoController.Instance.ClanWarId < 0 && ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId());
			m_FloatMenu.Init(Lokaki.GetText("LocKey_190"), Lokaki.GetText("LocKey_455"), Lokaki.GetText("LocKey_187"), true, bIsLeader, false);
			m_FloatMenu.SetInputDelegates(OnClickVisit, OnClickWar, OnClickJoin);			
			m_FloatMenu.SetButtonColor(1, Defs.GUI_BUTTON_RED);			
			m_FloatMenu.SetButtonColor(2, Defs.GUI_BUTTON_PURPLE);
				
			
			m_iOffSetBot = 0;
			m_iOffSetTop = 0;
			m_iCurrentOffSet = 0;
			
			// Rows are reloaded only when the screen items are inactive. Calling SetScreen on a
			// visible screen resets the state without clearing or refetching rows.
			if(!m_ScreenItems.activeInHierarchy)
			{
				m_ScreenItems.SetActive(true);
				m_scrollList.ClearList(true);
				m_scrollList.gameObject.SetActive(true);
				RequestTopClans();
			}
		}
		
		private void OnClickItem(ref POINTER_INFO ptr)
	    {
		    if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && ptr.targetObj.Data is TopClansListItem)
		    {
				Debug.Log("OnClickItem");
		        TopClansListItem pItem = ptr.targetObj.Data as TopClansListItem;
				
				// Tapping the player's own clan opens no menu.
				if(pItem.m_iId != Player.GetInstance().GetData().GetClanId())
				{
					VelsaniaAudioList.GetInstance().Play("Click_Positive");
					if(m_pLastSelectedItem != null)
					{
						m_pLastSelectedItem.SetSelected(false);
						m_pLastSelectedItem = null;
					}
					
					pItem.SetSelected(true);
					
					Vector3 vPos = ptr.targetObj.transform.position;
					// The menu anchor is kept no lower than the world y of a screen point 60
					// pixels above the bottom edge.
					if(vPos.y < UIManager.instance.rayCamera.ScreenToWorldPoint(new Vector3(0, 60)).y)
						vPos.y = UIManager.instance.rayCamera.ScreenToWorldPoint(new Vector3(0, 60)).y;
					
					m_FloatMenu.SetData(pItem);
					m_FloatMenu.Open(vPos);
					m_pLastSelectedItem = pItem;
				}
			}
	    }
		
		private void OnClickSearch(ref POINTER_INFO ptr)
		{
			if(ptr.evt == Defs.GUI_PRESS_EVENT)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				m_bAddBot = false;
				m_bAddTop = false;
				m_iOffSetBot = 0;
				m_iOffSetTop = 0;
				m_iCurrentOffSet = 0;
				
				// Search disables its button and blocks find-me, and OnFinishAddList or the
				// failure paths release both. Empty text reloads the normal leaderboard from rank
				// 0.
				m_scrollList.ClearList(false);
				m_ItensPool.DespawnAll();
				
				m_btnSearch.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				m_btnFindMe.blockInput = true;
				if(m_txtFieldSearch.Text != string.Empty)
				{
					SearchClan();
				}
				else
				{
					RequestTopClans();
				}
			}
		}
		
		private void OnClickFindMe(ref POINTER_INFO ptr)
		{
			if(ptr.evt == Defs.GUI_PRESS_EVENT)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				// The pool and list are cleared, then the page around the player's clan is
				// requested. The empty list makes the response append it through _AddBottom.
				m_ItensPool.Clear(false);
				m_scrollList.ClearList(true);
				m_btnFindMe.blockInput = true;
				m_btnSearch.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				RequestSelf();
			}
		}
		
		private void OnClickBackground(ref POINTER_INFO ptr)
		{
			if(ptr.evt == Defs.GUI_PRESS_EVENT)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				if(m_FloatMenu.IsOpen())
				{
					m_FloatMenu.Close();
				}
				
				if( m_pLastSelectedItem != null)
				{
					m_pLastSelectedItem.SetSelected(false);
					m_pLastSelectedItem = null;
				}
			}
		}
		
		private void OnClickEmptyScrollList(ref POINTER_INFO ptr)
		{
			if(ptr.evt == Defs.GUI_PRESS_EVENT)
			{
				if(m_FloatMenu.IsOpen())
				{
					// Unlike OnClickBackground, a sound plays here only when an open menu is
					// closed.
					VelsaniaAudioList.GetInstance().Play("Click_Negative");
					m_FloatMenu.Close();
				}
				if( m_pLastSelectedItem != null)
				{
					m_pLastSelectedItem.SetSelected(false);
					m_pLastSelectedItem = null;
				}
			}
		}
		
		private void OnClickWar(ref POINTER_INFO ptr)
		{
			if(ptr.evt == Defs.GUI_PRESS_EVENT)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				if(m_FloatMenu.IsOpen())
				{
					m_FloatMenu.Close();
				}
				if(m_FloatMenu != null && m_FloatMenu.GetData() is TopClansListItem)
				{
					TopClansListItem pItem = m_FloatMenu.GetData() as TopClansListItem;
					// War is declared on the row that OnClickItem stored in the float menu.
					WebServiceHandler.GetInstance().DeclareWar(pItem.m_iId, OnRequestWarResponse);
				}
			}
		}
		
		private void OnClickJoin(ref POINTER_INFO ptr)
		{
			if(ptr.evt == Defs.GUI_PRESS_EVENT)
			{
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
		        
			}
		}
		
		private void OnClickVisit(ref POINTER_INFO ptr)
		{
			if(ptr.evt == Defs.GUI_PRESS_EVENT)
			{
				
				VelsaniaAudioList.GetInstance().Play("Click_Positive");
				
				if(m_FloatMenu.IsOpen())
				{
					m_FloatMenu.Close();
				}
				
				if(m_FloatMenu != null && m_FloatMenu.GetData() is TopClansListItem)
				{
					TopClansListItem pItem = m_FloatMenu.GetData() as TopClansListItem;
					ClanDetailsPopup pPopup = UIPopupManager.GetPopup<ClanDetailsPopup>();
					// The details popup gets the clan id and whether the player leads their own
					// clan.
					pPopup.Open(pItem.m_iId, ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()));
				}
			}
		}
		
		public void DeInit()
		{
			// Releases the rows and pooled objects, and detaches the handlers added in Init.
			m_scrollList.ClearList(true);
			m_ItensPool.DespawnAll();
			m_ItensPool.Clear(false);
			m_scrollList.RemoveInputDelegate(OnClickEmptyScrollList);
			m_spriteBackground.RemoveInputDelegate(OnClickBackground);
		}
		
		private void OnFinishAddList()
		{
			m_btnSearch.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			m_btnFindMe.blockInput = false;
		}
	}
}

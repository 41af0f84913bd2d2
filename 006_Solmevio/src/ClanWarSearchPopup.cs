/*
 * A full-screen popup that lists clans to declare war on, fetched from a web service in pages of
 * OFFSET_STEP rows, with name search, a float menu for clan details and a war button on each row.
 * Waking resets paging and requests the first page. Each response adds raw Hashtables to
 * m_vClanList, and the _PopulateList coroutine turns them into pooled ClanWarSearchInfoItem rows.
 * When browsing rather than searching, the last row of each page is armed so that enabling it
 * calls LoadMore, which adds a loading row and requests the next page. m_pLastSelecteditem serves
 * both the selection highlight and the pending war request, whose response updates that row.
 * Sleeping clears everything and runs the close callback once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClanWarSearchPopup : BeltaroFullPopup 
{
	#region Data Members
	/// <summary>
	/// Page size: it moves m_iOffSet forward and is also the row count requested from the server.
	/// </summary>
	private int OFFSET_STEP=15;	
	
	/// <summary>
	/// Grows by OFFSET_STEP on each request: 15 after the first page, 30 after the second.
	/// </summary>
	private int m_iOffSet;
	private int m_iClanSugarvalue;
	/// <summary>
	/// Holds only the latest response. It is cleared before each new request, so _PopulateList adds
	/// just the new page.
	/// </summary>
	private List<Hashtable> m_vClanList;
	
	public static bool m_bLoadedSprites=false;
	
	[SerializeField] private UITextField m_txtFieldSearch;
	[SerializeField] private UIScrollList m_scrollClanList;
	
	[SerializeField] private ClanJoinListFloatMenu m_FloatMenu;
	[SerializeField] private UIButton m_btnBackgroundCollider;
	[SerializeField] private UIButton m_btnSearch;
	
	[SerializeField] private SpawnPool m_pClanItemPool;
	
	/// <summary>
	/// Placeholder row added by LoadMore. It is counted in the scroll list until _PopulateList or a
	/// failed response removes it.
	/// </summary>
	private ClanWarSearchInfoItem m_pLoadingItem;
	private ClanWarSearchInfoItem m_pLastSelecteditem;
	
	[SerializeField] private UIButton m_btnCloseAll;
	
	private CommonDefs.SimpleCommand m_delOnclose;
	
	/// <summary>
	/// True while search results are shown; it stops the last row from being armed for paging.
	/// </summary>
	private bool m_bSearch;
	#endregion
	
	#region Public Methods	
	/// <summary>
	/// The sugar value is sent with every war list request; the base Open leads to OnWake, which
	/// fetches the first page.
	/// </summary>
	public void Open(int iClanSugar,CommonDefs.SimpleCommand delOnclose)
	{
		m_delOnclose=delOnclose;
		m_iClanSugarvalue=iClanSugar;
		Open();
	}	
	#endregion
	
	#region Private Methods
	protected override void Start()
	{
		base.Start();
		DorvenexUtility.SetupTextFieldForName(m_txtFieldSearch);
		m_vClanList=new List<Hashtable>(); 
		
		m_btnBackgroundCollider.SetInputDelegate(OnClickBackground);		
		m_btnSearch.SetInputDelegate(OnClickSearch);
		m_FloatMenu.SetInputDelegate(OnClickClanDetails);
		m_txtFieldSearch.SetInputDelegate(OnClickSearchBox);
		m_btnCloseAll.SetInputDelegate(OnClickCloseAll);
	}
	
	protected override void OnWake()
	{
		base.OnWake();
		m_iOffSet=0;
		m_bSearch=false;
		GetClanInfo();	
		m_bLoadedSprites=true;
	}
	
	protected override void OnSleep()
	{
		base.OnSleep();
		
		m_iOffSet=0;
		m_vClanList.Clear();
		ClearList();			
		
		// The close callback runs once and is then dropped.
		if(m_delOnclose!=null)
		{
			m_delOnclose();
			m_delOnclose=null;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		gameObject.SetActive(true);
	}
	
	public void OnClickSearch(ref POINTER_INFO ptr)
	{
		if(ptr.evt==Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			ClearList();

			if(m_txtFieldSearch!=null)
			{
				Log("OnClickSearch:"+m_txtFieldSearch.Text);
				// Empty text goes back to the paged war list. Any other text runs a clan search
				// whose results come through the join-list handler, with paging off.
				if(m_txtFieldSearch.Text==string.Empty)
				{
					m_vClanList.Clear();
					ClearList();
					m_iOffSet=0;	
					GetClanInfo();
					m_bSearch=false;
				}
				else
				{
					m_vClanList.Clear();
					ClearList();
					m_iOffSet=0;
					WebServiceHandler.GetInstance().SearchClan(m_txtFieldSearch.Text,OnGetClanJoinListResponse);
					m_bSearch=true;
				}
			}
		}
	}
	
	public void OnClickSearchBox(ref POINTER_INFO ptr)
	{
		if(ptr.evt==Defs.GUI_PRESS_EVENT)
		{
			// Stopping first keeps just one keyboard watcher running.
			StopCoroutine("_CheckTyping");
			StartCoroutine("_CheckTyping");
		}
	}
	
	public void OnClickAction(ref POINTER_INFO ptr)
	{
		if(ptr.evt==Defs.GUI_PRESS_EVENT)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			if(ptr.targetObj.Data is ClanWarSearchInfoItem)
			{
				ClanWarSearchInfoItem pItem=(ClanWarSearchInfoItem)ptr.targetObj.Data;
				m_pLastSelecteditem=pItem;
				
				// Input stays locked until OnWarRequestResponse unlocks it, so no other tap gets
				// through while the request is pending.
				UIManager.instance.LockInput();
				WebServiceHandler.GetInstance().DeclareWar(pItem.GetClanId(),OnWarRequestResponse);
			}
		}
	}
	
	private void OnClickClanItem(ref POINTER_INFO ptr)
	{
		if(ptr.evt==POINTER_INFO.INPUT_EVENT.TAP && ptr.targetObj.Data is ClanWarSearchInfoItem)
		{
			ClanWarSearchInfoItem pItem=(ClanWarSearchInfoItem)ptr.targetObj.Data;
			
			Vector3 vFloatMenuOrigin=ptr.targetObj.transform.position;
			// The menu origin is raised so it sits no lower than 60 screen pixels above the
			// bottom, converted to world space by the ray camera.
			if(vFloatMenuOrigin.y<UIManager.instance.rayCamera.ScreenToWorldPoint(new Vector3(0,60)).y)
			{
				vFloatMenuOrigin.y=UIManager.instance.rayCamera.ScreenToWorldPoint(new Vector3(0,60)).y;
			}
            
            // Only one row is highlighted at a time: the previous one is cleared before the new
            // one is marked.
            if (m_pLastSelecteditem != null)
            {
                m_pLastSelecteditem.SetSelected(false);
            }
            pItem.SetSelected(true);
            m_pLastSelecteditem = pItem;
			
			
			m_FloatMenu.Open(vFloatMenuOrigin,pItem.GetClanId(),-1);
		}
	}
	
	private void OnClickBackground(ref POINTER_INFO ptr)
	{
		// Background taps do nothing unless the float menu is open; then the menu closes and the
		// highlight is cleared.
		if(ptr.evt==POINTER_INFO.INPUT_EVENT.TAP && m_FloatMenu.IsOpen())
		{
			m_FloatMenu.Close();
            m_pLastSelecteditem.SetSelected(false);
            m_pLastSelecteditem = null;
		}
	}
	
	private void OnClickClanDetails(ref POINTER_INFO ptr)
	{
		if(ptr.evt==POINTER_INFO.INPUT_EVENT.TAP)
		{
			Log("OnClickClanDetails:"+m_FloatMenu.GetSelectedClanId());
			ClanDetailsPopup pPopup=UIPopupManager.GetPopup<ClanDetailsPopup>(false);
			// Also tells the details popup whether the local player leads their clan.
			pPopup.Open(m_FloatMenu.GetSelectedClanId(),ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()));
			m_FloatMenu.Close();
			m_pLastSelecteditem.SetSelected(false);
            m_pLastSelecteditem = null;
		}
	}
	
	private void OnGetClanWarInfoResponse(int passed,string act,string result,JsonObjectHelper resultJson)
	{
		Log("OnGetClanWarInfoResponse");
		// On failure the last scroll item, which is the loading row when one exists, is removed
		// and nothing is populated.
		if(passed==0)
		{
			if(m_pLoadingItem!=null)
			{
				m_scrollClanList.RemoveItem(m_scrollClanList.Count-1);
			}
			return;
		}
	
		JsonObjectHelper jsonData=new JsonObjectHelper(result);
		System.Collections.ArrayList alTurnArray=jsonData.ToArray();
		foreach(Hashtable pHashTurn in alTurnArray)
		{
			m_vClanList.Add(pHashTurn);
		}
	
		// The populate pass is restarted, so it reads the buffer as it stands after this append.
		StopCoroutine("_PopulateList");
		StartCoroutine("_PopulateList");	
	}
	
	private void OnGetClanJoinListResponse(int passed,string act,string result,JsonObjectHelper resultJson)
	{
		Log("OnGetClanJoinListResponse");
		if(passed==0)
		{
			if(m_pLoadingItem!=null)
			{
				m_scrollClanList.RemoveItem(m_scrollClanList.Count-1);
			}
			return;
		}
				
		JsonObjectHelper jsonData=new JsonObjectHelper(result);
		System.Collections.ArrayList alTurnArray=jsonData.ToArray();
		
		foreach(Hashtable pHashTurn in alTurnArray)
		{
			m_vClanList.Add(pHashTurn);
		}
	
		StartCoroutine("_PopulateList");
	}
	
	private void OnWarRequestResponse(int passed,string act,string result,JsonObjectHelper resultJson)
	{
		Log("OnWarRequestReponse");
		UIManager.instance.UnlockInput();
		
		if(passed==0)
		{
			// A not-enough-funds failure leads to a donation request for the selected clan; other
			// failures only return, with input already unlocked.
			if(result.CompareTo("ERROR_NOT_ENOUGH_FUNDS")==0)
			{
				ClanInfoController.Instance.RequestClanDonation(m_pLastSelecteditem.GetClanId());
			}
	
			return;
		}
		
		// On success the row shows the request label in place of its war button.
		m_pLastSelecteditem.SetRequestSent();
		m_pLastSelecteditem=null;
	}

	private void GetClanInfo()
	{
		Log("GetClanInfo");
		// Example: on the first wake the server offset is 0 and m_iOffSet becomes 15; after
		// LoadMore on 15 rows plus the loading row it is 16 - 1 = 15, and m_iOffSet becomes 30.
		m_iOffSet+=OFFSET_STEP;
		
		Log("REQUESTING From:"+(m_iOffSet-OFFSET_STEP)+" To:"+m_iOffSet+" iSugar:"+m_iClanSugarvalue);
		// The server offset is the current count of clan rows, leaving out the loading row, not
		// m_iOffSet; m_iOffSet only picks the stripe colour.
		WebServiceHandler.GetInstance().RequestClanWarList(m_iClanSugarvalue,m_scrollClanList.Count-(m_pLoadingItem!=null?1:0),OFFSET_STEP,OnGetClanWarInfoResponse);
		
		Log("Setting Clan OffSet:"+m_iOffSet);

	}
	
	/// <summary>
	/// Returns the loading row and every list item to the pool, then clears the pool and empties
	/// the scroll list.
	/// </summary>
	private void ClearList()
	{
		if(m_pLoadingItem!=null)
		{
			m_pClanItemPool.Despawn(m_pLoadingItem.gameObject);
			m_pLoadingItem=null;
		}
		
		for(int i=0;i<m_scrollClanList.Count;i++)
		{
			m_pClanItemPool.Despawn(m_scrollClanList.GetItem(i).gameObject);
		}
		
		if(m_pClanItemPool != null)
		{
			m_pClanItemPool.Clear(false);
		}
		
		m_scrollClanList.ClearList(true);
	}
							
	/// <summary>
	/// Waits a frame, removes the loading row, then spawns one row per buffered entry with a frame
	/// between rows. Each row starts at the height of the list's old last index and animates by an
	/// amount that grows with i.
	/// </summary>
	private IEnumerator _PopulateList ()
	{
		if(m_pClanItemPool==null){yield break;}
		yield return null;
		
		int iLast=m_scrollClanList.Count-1;
		float fHeight=25f;
		
		if(m_pLoadingItem!=null)
		{
			m_scrollClanList.RemoveItem(m_scrollClanList.Count-1,false);
		}
		
		for(int i=0;i<m_vClanList.Count;i++)
		{
			yield return null;	
			ClanWarSearchInfoItem pItem=m_pClanItemPool.Spawn(Vector3.zero).GetComponent<ClanWarSearchInfoItem>();
			pItem.transform.localPosition=new Vector3(0,fHeight*iLast);
			AnimatePosition.Do(pItem.gameObject,EZAnimation.ANIM_MODE.By,pItem.transform.localPosition,
				pItem.transform.localPosition+new Vector3(0,i*fHeight),
				EZAnimation.expOut,0f,0f,null,null);
			
			JsonObjectHelper jsonObj=new JsonObjectHelper(m_vClanList[i]);
			pItem.SetClanData();
			pItem.SetClanRanking(jsonObj.GetInt("rank"));
			pItem.SetClanName(jsonObj.GetString("name"));
			pItem.SetClanId(jsonObj.GetInt("id"));
			
			// The sugar label shows the total_trophies field, and the thorium label shows
			// required_sc truncated to an int.
			pItem.SetClanSugar(jsonObj.GetInt("total_trophies"));
			pItem.SetClanThorium((int)jsonObj.GetFloat("required_sc"));
			pItem.SetClanIcon(jsonObj.GetString("logo_path"));
			
			pItem.SetInputDelegate(OnClickAction,OnClickClanItem);//Action
			
			pItem.SetSelected(false);
			// Stripes run across pages: on the first page m_iOffSet is 15, so i = 0 gives 15,
			// which is odd and dark; on the second page m_iOffSet is 30, so list row 15 gives 30,
			// which is even and plain.
			if((i+m_iOffSet)%2==1)
			{
				pItem.SetFrameColor(Defs.GUI_LIST_DARK_COLOR);
			}
			
			if(jsonObj.GetInt("pending")==1)					//disable buttons if there's an existing requests
			{
				pItem.SetRequestSent();
			}
			
			// The war button is disabled when the clan already has an active war or is the
			// player's own clan.
			if(jsonObj.GetInt("active_war")>0 || jsonObj.GetInt("id")== ClanInfoController.Instance.ClanId)				//check existing wars
			{
				pItem.SetWarButtonEnabled(false);
			}
			else
			{
				pItem.SetWarButtonEnabled(true);
			}
			
			
			m_scrollClanList.AddItem(pItem.gameObject);
			// Only the last row of a browse page gets the LoadMore trigger, so scrolling it into
			// view loads the next page.
			if(i==m_vClanList.Count-1 && !m_bSearch)
			{
				pItem.SetOnEnable(LoadMore);
			}
		}
		m_scrollClanList.UpdateCamera();
		yield return null;
	}
	
	private void LoadMore()
	{
		// The loading row is recorded so that the next GetClanInfo can leave it out of the server
		// offset and _PopulateList can remove it.
		ClanWarSearchInfoItem pItem=m_pClanItemPool.Spawn(Vector3.zero).GetComponent<ClanWarSearchInfoItem>();
		pItem.SetLoadingItem();
		m_scrollClanList.AddItem(pItem.gameObject);
		
		m_pLoadingItem=pItem;
		
		m_vClanList.Clear();
		GetClanInfo();
	}
							
	/// <summary>
	/// Opens the native keyboard and checks it every 0.1 s. Text is copied into the field only when
	/// the keyboard is done; if it is dismissed first, the field is left as it was.
	/// </summary>
	private IEnumerator _CheckTyping ()
	{ 
		TouchScreenKeyboard kb=TouchScreenKeyboard.Open("");
		while(!kb.done)
		{
			yield return new WaitForSeconds(0.1f);
			if(kb.done==true)
			{
				break;
			}
			
			if(TouchScreenKeyboard.visible==false && kb.active==false)
			{	
				yield break;
			}	
		}
		
		m_txtFieldSearch.Text=kb.text;
		yield break;
	}
							
	private void OnClickCloseAll(ref POINTER_INFO ptr)
	{
		if(ptr.evt==Defs.GUI_PRESS_EVENT)
		{
			if(UIPopupManager.GetInstance().GetCurrentPopup()!=null)
			{
				// The negative click sound plays only when some popup is current; all popups close
				// either way.
				VelsaniaAudioList.GetInstance().Play("Click_Negative");
			}
			UIPopupManager.GetInstance().CloseAllPopups();
		}
	}
	
	/// <summary>
	/// The body is empty, so every Log call in this class does nothing.
	/// </summary>
	private void Log(string msg)
	{
	}
	#endregion
	
}

/*
 * Shows the online reward tiers in a scroll list and a countdown to the next reset. On wake it
 * pulls the reward data and all tier infos from OnlineRewardController and subscribes to the
 * receive and completed events. On close it unsubscribes. SetRewardInfo builds or reuses one row
 * per tier. UpdateItems marks every row against the player's current level: current, collected or
 * locked. SetRewardData creates the timer that Update uses to refresh the countdown label, and
 * AfterWake scrolls to the row of the current level.
 */
using UnityEngine;

public class OnlineRewardPopup : DorvenexPopupBase
{
	// Visual
	[SerializeField] protected	OnlineRewardInfoView 	m_pSampleOnlineRewardInfoView;
	[SerializeField] protected 	UIScrollList			m_scrollRewards;
	[SerializeField] protected	SpriteText				m_labelNextReset;
	
	// Logic
	protected 	OnlineRewardData	m_pRewardData = null;
	
	protected VelsaniaTimingChecker	m_pTimerCooldown;
	
	
	////////////////////////////
	/// MonoBehaviour overrides
	////////////////////////////
	
	// Awake
	protected override void Awake ()
	{
		base.Awake();
	}
	
	// Update
	protected override void Update ()
	{
		base.Update();
		
		// The countdown is refreshed only on frames where the checker reports true, not on every
		// frame. Until SetRewardData creates the checker, nothing is refreshed.
		if( m_pTimerCooldown != null && m_pTimerCooldown.MayEndFrame() == true)
		{
			UpdateRemainingTime();
		}
	}
	
	
	////////////////////
	/// Api
	////////////////////
	
	/// <summary>
	/// Load data for the reward info when awaken
	/// </summary>
	protected override void OnWake ()
	{
		base.OnWake ();
		
		// Without a controller instance, no data is loaded and no events are subscribed.
		if( OnlineRewardController.GetInstance() != null )
		{
			SetRewardData( OnlineRewardController.GetInstance().GetRewardData() );
			SetRewardInfo( OnlineRewardController.GetInstance().GetRewardInfoAll() );
			
			// React to any change
			RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnOnlineRewardReceive, OnOnlineRewardChanged );
			// Both events go to the same handler, which reapplies the data carried by the event.
			RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnOnlineRewardCompleted, OnOnlineRewardChanged );
		}
	}
	
	// Afterawaken
	protected override void AfterWake ()
	{
		base.AfterWake();
		
		if( m_pRewardData != null )
		{
			// Runs after OnWake, so m_pRewardData is already set when a controller existed.
			FocusItemTo( m_pRewardData.GetLevel() );
		}
	}

	/// <summary>
	///  Closed pop up. 
	/// </summary>
	protected override void OnClose ()
	{
		base.OnClose ();
		// Pairs with the AddEvent calls in OnWake, so a closed popup stops reacting to reward
		// events.
		RenrenorTriggerManager.RemoveEvent(this);
	}
	
	/// <summary>
	/// Slept pop up!
	/// </summary>
	protected override	void OnSleep()
	{
		base.OnSleep();
	}
	
	// Animations
	protected override void DoShowAnimation()
	{
		DoShowAnimationTranslate();
	}

	protected override void DoHideAnimation()
	{
		DoHideAnimationTranslate();
	}
	
	/////////////////////////////
	/// Data Set
	////////////////////////////
	
	/// <summary>
	/// Sets the reward info and displais in the list
	/// </summary>
	/// <param name='vRewardInfo'>
	/// V reward info.
	/// </param>
	public	void	SetRewardInfo( OnlineRewardInfo[] vRewardInfo )
	{
		if( m_pSampleOnlineRewardInfoView == null ) return;
		if( m_scrollRewards == null ) return;
		if( vRewardInfo == null ) return;
		
		// The list is cleared only when the row count differs. With an equal count, existing rows
		// are reused and keep the reward info they got when created. Only newly created rows
		// receive rRewardInfo.
		if( vRewardInfo.Length != m_scrollRewards.Count )
		{
			m_scrollRewards.ClearList(true);
		}

		for( int i = 0; i < vRewardInfo.Length; ++i )
		{
			OnlineRewardInfo	rRewardInfo = vRewardInfo[i];
			
			OnlineRewardInfoView	rViewRewardInfo;
			
			if( m_scrollRewards.GetItem(i) != null )
			{	// Exist
				rViewRewardInfo = m_scrollRewards.GetItem(i).gameObject.GetComponent<OnlineRewardInfoView>();
			}
			else
			{
				// Each new row is a clone of the sample view.
				GameObject	pViewReward = (GameObject)(GameObject.Instantiate( m_pSampleOnlineRewardInfoView.gameObject ));
				rViewRewardInfo = pViewReward.GetComponent<OnlineRewardInfoView>();
				rViewRewardInfo.SetRewardInfo( rRewardInfo );

				m_scrollRewards.AddItem( pViewReward );
			}
			
			// Every row, reused or new, gets its position in the list as its index.
			rViewRewardInfo.SetIndex( i );
		}
		
		m_scrollRewards.RepositionItems();
		UpdateItems();
		
		if( m_pSampleOnlineRewardInfoView != null)
		{
			// The sample is deactivated after cloning, so only the list rows stay visible.
			m_pSampleOnlineRewardInfoView.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Sets the reward data.
	/// </summary>
	/// <param name='pRewardData'>
	/// P reward data.
	/// </param>
	public void	SetRewardData( OnlineRewardData pRewardData )
	{
		m_pRewardData = pRewardData;
		UpdateItems();
		
		// Each call replaces the timer with a fresh checker, then refreshes the label at once
		// instead of waiting for Update.
		m_pTimerCooldown = new VelsaniaTimingChecker(10);
		m_pTimerCooldown.SetDelayRate(1.0f);

		UpdateRemainingTime();
	}
	
	/////////////////
	/// 	Operations
	/////////////////
	
	/// <summary>
	/// Updates the items.
	/// </summary>
	protected	void	UpdateItems()
	{
		if( m_pRewardData == null )	return;
		if( m_scrollRewards == null ) return;
		
		// Worked case: at level 3, the row with level 3 gets the live data. Rows 1 and 2 get null
		// data and are marked collected, and rows 4 and up get null data and are locked. Rows
		// without a view or info are left untouched.
		int iLevel = m_pRewardData.GetLevel();
		for( int i = 0; i < m_scrollRewards.Count; ++i )
		{
			GameObject	pItem = m_scrollRewards.GetItem(i).gameObject;
			if( pItem != null )
			{
				OnlineRewardInfoView	pView = pItem.GetComponent<OnlineRewardInfoView>();
				if( pView != null && pView.GetRewardInfo() != null )
				{
					int iRewardLevel = pView.GetRewardInfo().GetLevel();

					if( iRewardLevel == iLevel )
					{
						pView.SetRewardData( m_pRewardData );
					}
					else
					{
						pView.SetRewardData(null);
						
						if( iRewardLevel < iLevel)
						{
							pView.SetCollected();
						}
						else
						{
							pView.SetLocked();
						}
					}
				}
			}
		}
	}

	//////////////////////
	/// Date handling
	//////////////////////

	/// <summary>
	/// Updates reset time
	/// </summary>
	protected	void	UpdateRemainingTime()
	{
		if( m_labelNextReset != null)
		{
			// Calculate the remaining time for the event
			string sLocale = "0:00:00";
			// Falls back to "0:00:00" as the daily start time when no server definitions are
			// loaded.
			if( WebServiceHandler.GetInstance().m_ServerDefs!= null)
			{
				sLocale = WebServiceHandler.GetInstance().m_ServerDefs.GetDailyQuestStartTime();
			}
			System.DateTime pDate = DorvenexUtility.GetServerNextDate(sLocale);
			// Remaining time is the ticks of the next server reset date minus the current server
			// time. It is formatted into the <Time> placeholder of text 1740.
			long lDif = pDate.Ticks - DorvenexUtility.GetServerTime();

			// The Dificultis here are we only make sure we calculate the spent time and show a message depending on that.. 
			string sText = Lokaki.GetText( 1740 ).Replace("<Time>", DorvenexUtility.ToDateFormat(lDif, false));
			m_labelNextReset.Text = sText;
		}
	}
	
	///////////////////////
	/// Event Handling
	///////////////////////
	
	/// <summary>
	/// Raises the online reward changed event.
	/// </summary>
	/// <param name='pEvent'>
	/// P event.
	/// </param>
	protected	void		OnOnlineRewardChanged( RenrenorTriggerEvent pEvent )
	{
		// Takes the reward data from parameter 0 of the event and applies it through
		// Scheduler.Execute rather than inside the handler.
		OnlineRewardData	rData = pEvent.GetParam<OnlineRewardData>(0) as OnlineRewardData;
		Scheduler.Execute( delegate() {
			SetRewardData( rData );
		});
	}
	
	///////////////////
	/// Helpers
	//////////////////
	
	public void FocusItemTo( int iRewardLevel )
	{
		// Scroll to the first INCOMPLETE..
		if( m_scrollRewards != null)
		{
			// Scrolls only when a row with that level exists and exposes IUIListObject; 0.3f is
			// passed to ScrollToItem.
			OnlineRewardInfoView pItemView = GetRewardDataView( iRewardLevel );
			
			if( pItemView != null)
			{
				IUIListObject pItem = pItemView.GetComponent(typeof(IUIListObject)) as IUIListObject;
				if( pItem != null )
				{
					m_scrollRewards.ScrollToItem(	pItem, 0.3f );
				}
			}
		}
	}
	
	public OnlineRewardInfoView GetRewardDataView( int iRewardLevel )
	{
	
		// Returns the first row whose reward info has the requested level, or null when none
		// matches or the list is missing.
		OnlineRewardInfoView	pViewFound		= null;
		
		if( m_scrollRewards != null)
		{
			for( int i = 0; i < m_scrollRewards.Count; ++i )
			{
				IUIListObject pItem = m_scrollRewards.GetItem(i);
				if( pItem != null )
				{
					OnlineRewardInfoView pView = pItem.gameObject.GetComponent<OnlineRewardInfoView>();
					if( pView != null && pView.GetRewardInfo() != null )
					{
						int iRewardLevelView = pView.GetRewardInfo().GetLevel();
						if( iRewardLevelView == iRewardLevel )
						{
							pViewFound = pView;
							break;
						}
					}
				}
			}
		}
		
		return pViewFound;
	}

}

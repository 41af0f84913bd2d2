/*
 * Tracks the one live game event the server reports and the rewards a player still has to collect
 * from past events. CheckEvent sends a request whose reply, CheckEventResponse, fills the event
 * type, id, dates, banner address and the per-type values (XP multiplier, coffee heroes, try-hero
 * list and boost) that the getters then return, and tells the caller the outcome by passing 1 or 0
 * to a callback. HasRewardToCollect reads the player's saved event data and fills the reward
 * fields that CollectPlayerEventReward sends back to the server. CheckTryHeroEvent uses the
 * try-hero fields to add event heroes to a player's hero data or strip them out.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameEventsManager : SingletonClass<GameEventsManager>
{
    //COMMANDS
    private CommonDefs.SimpleCommand m_delOnComplete;
    /// <summary>
    /// These callbacks are kept between a request and its reply, so a second request made before
    /// the reply arrives overwrites the first request's callbacks.
    /// </summary>
    private CommonDefs.SimpleCommand m_delOnFail;
    private CommonDefs.IntParameterCommand m_delOnEventChecked;
	
    //VARIABLES
    public enum EVENT_TYPE
    {
        /// <summary>
        /// Enum.Parse matches these members against the server's event_type text and the saved t
        /// values, so renaming a member stops that event from being parsed.
        /// </summary>
        NONE=0,
        TOURNAMENT=1,
        CRYSTAL=2,
        BOSS=3,
        DOUBLE_XP=4,
        WORKER_OFF=5,
        WARLORD=6,
        PROMOTION=7,
        COFFEE=8,
        TRY_HERO=9,
    }

    //---------------------------------------------
    //STRUCTURE
    //---------------------------------------------

    public void CheckEvent( CommonDefs.IntParameterCommand delOnEventChecked=null )
    {
        // This only writes the blitz war length to the console log, and nothing else here reads
        // that value.
        Log(WebServiceHandler.GetInstance().m_ServerDefs.GetBlitzWarLength() + "");
        // The callback is kept in a field because the reply arrives later, in CheckEventResponse.
        m_delOnEventChecked = delOnEventChecked;

        WebServiceHandler.GetInstance().RequestEventData(CheckEventResponse);
    }

    public void CheckEventResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Any positive passed value counts as success here, while CollectResponse needs exactly 1.
        if (passed > 0)
        {
            // event_data arrives as a JSON string nested inside the result text, so it has to be
            // parsed a second time.
            JsonObjectHelper jsonResult = new JsonObjectHelper(result);
            JsonObjectHelper eventData = new JsonObjectHelper(jsonResult.GetString("event_data"));

            EVENT_TYPE parsedEvent = EVENT_TYPE.NONE;

            try
            {
                // Enum.Parse accepts a member name or a number string and throws on any other
                // text. In that case the catch reports 0 and returns before any stored event field
                // changes, so the previous event's values stay in place.
                parsedEvent = (EVENT_TYPE)Enum.Parse(typeof(EVENT_TYPE), eventData.GetString("event_type"));
            }
            catch (Exception)
            {
                parsedEvent = EVENT_TYPE.NONE;
                if (m_delOnEventChecked != null)
                {
                    m_delOnEventChecked.Invoke(0);
                }

                return;
            }

            m_eCurrentEvent = parsedEvent;
            m_iEventId = eventData.GetInt("id");

            JsonObjectHelper jsonData = new JsonObjectHelper(eventData.GetString("json_data"));

            // A missing date key leaves the previous event's date in place, and a value that can't
            // be read becomes DateTime's default, whose Ticks are 0.
            if (eventData.GetString("start_date") != null)
            {
                try
                {
                    m_startDate = UtilityScript.GetUnixDate((int)eventData.GetLong("start_date"));
                }
                catch (Exception)
                {
                    m_startDate = new DateTime();
                }
            }
            if (eventData.GetString("end_date") != null)
            {
                try
                {
                    m_endDate = UtilityScript.GetUnixDate((int)eventData.GetLong("end_date"));
                }
                catch (Exception)
                {
                    m_endDate = new DateTime();
                }
            }

			// Values left by an earlier event are cleared, then only the fields for the parsed type are set.
			m_fBattleExpMult = 1f;
			m_vCoffeHeroes = null;
			m_vEventHeroes = null;
			m_fFreeHeroExpBoost = 0F;
			switch( parsedEvent ) 
			{
			// A missing mult gives -1, which GetXpEventMultiplier turns into 1. A mult of 2 makes
			// the getter return 2.
			case EVENT_TYPE.DOUBLE_XP:			m_fBattleExpMult = jsonData.GetFloat("mult", -1f);		break;
			case EVENT_TYPE.COFFEE:				m_vCoffeHeroes = jsonData.ToEnumArray<HeroType>("coffee");		break;
			case EVENT_TYPE.TRY_HERO:
				m_vEventHeroes = jsonData.ToEnumArray<HeroType>("heroes");
				// exp_boost defaults to 1, which CheckTryHeroEvent treats as no boost because it
				// only applies values above 1.
				m_fFreeHeroExpBoost = jsonData.GetFloat("exp_boost", 1f);
				break;
			}

            // The URL is read for every event type and may hold <type>, <language> and <format>
            // placeholders that GetEventBannerURL fills in.
            m_sEventBannerURL = jsonData.GetString("banner_url");

            if (m_delOnEventChecked != null)
            {
                m_delOnEventChecked.Invoke(1);
            }
        }
        else
        {
            if (m_delOnEventChecked != null)
            {
                m_delOnEventChecked.Invoke(0);
            }
        }
    }

    public	bool	HasEventData()
    {
        // Returns true when the player's saved event data is non-empty, and this is the same text
        // that HasRewardToCollect parses.
        string data = Player.GetInstance().GetData().GetEventData();
        return data != null && data != string.Empty;
    }
    
	public	int	GetEventReward()
	{
		return m_iEventReward;
	}
	
    public	float	GetXpEventMultiplier()
    {
        // Zero or negative multipliers, such as the -1 default for a missing mult, fall back to 1.
        if( m_fBattleExpMult > 0 )
        return m_fBattleExpMult;

        return 1f;
    }
	
    public	HeroType[]	GetCoffeeHeroes() { return m_vCoffeHeroes; }

    public	bool	IsHeroInCoffee( HeroType eHeroType )
    {
        bool bFound = false;

        // Without a coffee event the list is null and no hero matches.
        if( m_vCoffeHeroes != null )
        {
            bool bFound1 = System.Array.Exists<HeroType>( m_vCoffeHeroes, eHero => eHeroType == eHero );

            if( bFound1 )
                bFound = true;
        }

        return bFound;
    }

    public	HeroType[]	GetEventHeroes() { return m_vEventHeroes; }

    public	bool	IsHeroInEvent( HeroType eHeroType)
    {
        bool bFound = false;

        if( m_vEventHeroes != null )
        {
            bool bFound1 = System.Array.Exists<HeroType>( m_vEventHeroes, eHero => eHeroType == eHero );

            if( bFound1 )
                bFound = true;
        }

        return bFound;
    }

    public	int	GetEventId()	{ return m_iEventId; }
    public	int	GetRewardEventID()	{ return m_iRewardEventId; }
    public	int	GetEventRewardRank()	{ return m_iEventRank; }

    public	EVENT_TYPE	GetCurrentEventType()	{ return m_eCurrentEvent; }

    public	DateTime	CurrentEventStartDate()	{ return m_startDate; }
    public	DateTime	CurrentEventEndDate()	{	return m_endDate; }

    /// <summary>
    /// The result goes negative once GetServerTime passes the end date's Ticks, and a default end
    /// date has 0 ticks.
    /// </summary>
    public	long	CurrentEventRemainingTime()
            {
                return m_endDate.Ticks - DorvenexUtility.GetServerTime();
            }
			
    public	long	CurrentEventTotalDuration()
            {
                // Both dates count ticks of 100 ns, so a one-day event gives 864,000,000,000.
                return m_endDate.Ticks - m_startDate.Ticks;
            }

    public	string	GetEventBannerURL()
    {
        // The stored URL must first be set by a successful CheckEventResponse, because the first
        // Replace throws while it is null. For a CRYSTAL event, <type> becomes crystal, and
        // <format> always becomes jpg.
        return m_sEventBannerURL.Replace("<type>",GetCurrentEventType().ToString().ToLower()).Replace("<language>",GameSaver.GetLanguage().ToString()).Replace("<format>","jpg");
    }

	public void CollectPlayerEventReward(EVENT_TYPE pEventType, 
	                                     CommonDefs.SimpleCommand delSuccess=null,
	                                     CommonDefs.SimpleCommand delFail=null)
	{
		m_delOnComplete = delSuccess;
		m_delOnFail = delFail;
		
		// The reward id comes from the last HasRewardToCollect call and is -1 before any such
		// call.
		WebServiceHandler.GetInstance().CollectEventReward(this.m_iRewardEventId, pEventType, CollectResponse);
		
	}
	
    public void CollectResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Only exactly 1 counts as success, and any other value, including 2, calls the fail
        // callback.
        if (passed == 1)
        {
            if (m_delOnComplete != null)
            {
                m_delOnComplete.Invoke();
            }
        }
        else
        {
            if (m_delOnFail != null)
            {
                m_delOnFail.Invoke();
            }
        }
    }
	
    /// <summary>
    /// Scans the player's saved event entries in order and returns the type of the first entry
    /// whose rv, evt and pos are all 0 or more, leaving those three values in the reward fields. If
    /// no entry qualifies, the fields keep the last entry's values and NONE is returned. For
    /// example, an entry with rv -1 followed by one with t BOSS, rv 50, evt 7, pos 3 gives BOSS
    /// with reward 50, id 7 and rank 3.
    /// </summary>
    public EVENT_TYPE HasRewardToCollect()
    {
        string data = Player.GetInstance().GetData().GetEventData();
        JsonObjectHelper jsonResult = new JsonObjectHelper(data);

        ArrayList events = jsonResult.ToArray();

        if (events != null)
        {
            foreach (Hashtable evtData in events)
            {
                if (evtData != null)
                {
                    JsonObjectHelper evt = new JsonObjectHelper(evtData);

                    EVENT_TYPE parsedEvent = EVENT_TYPE.NONE;

                    try
                    {
                        // An unknown t only logs an error, and the entry can still be returned as
                        // NONE if its numbers qualify.
                        parsedEvent = (EVENT_TYPE)Enum.Parse(typeof(EVENT_TYPE), evt.GetString("t"));
                    }
                    catch (Exception e)
                    {
                        parsedEvent = EVENT_TYPE.NONE;
                        Debug.LogError("Error while trying to parse event data:" + e.StackTrace);
                    }

                    this.m_iEventReward = evt.GetInt("rv");
                    this.m_iRewardEventId = evt.GetInt("evt");
                    this.m_iEventRank = evt.GetInt("pos");

                    if (this.m_iRewardEventId >= 0 && this.m_iEventReward >= 0 && this.m_iEventRank >= 0)
                    {
                        return parsedEvent;
                    }
                }
            }
        }

        return EVENT_TYPE.NONE;
    }

    //---------------------------------------------
    //INTERNAL
    //---------------------------------------------


    /// <summary>
    /// Resets the parameters.
    /// </summary>
    private	void	ResetParams()
    {
        // The event id, rank, dates, banner address and hero lists are left as they are.
        m_fBattleExpMult = 1f;
        m_eCurrentEvent = EVENT_TYPE.NONE;
        m_iRewardEventId = -1;
        m_iEventReward = -1;
    }

    public void SetBannerEventPopupShowed( bool bShowed )
    {
        // The flag is stored per event id, so a new event id starts with its own status.
        m_bAlreadyShowedBannerEventPopup = bShowed;
        DorvenexGameSaver.SetEventPopupStatus( m_iEventId, bShowed );
    }

    public bool HasAlreadyShowedBannerEventPopup()
    {
        // The cached field is reloaded from storage on each call, so the stored value wins over
        // anything set only in memory.
        m_bAlreadyShowedBannerEventPopup = DorvenexGameSaver.GetEventPopupStatus( m_iEventId );
        return m_bAlreadyShowedBannerEventPopup;
    }
	
	void	Log( string sLog, int iPriority = 0  )
	{
		WW.debug.log(WW.debug.cat.Console, sLog, iPriority );
	}

    //---------------------------------------------
    //VALUES
    //---------------------------------------------
    private float m_fBattleExpMult = 1f;
    private int m_iRewardEventId = -1;
    private int m_iEventId = -1;
    private int m_iEventReward = -1;
    private int m_iEventRank;//received place rank

    //Coffee event
    protected HeroType[] m_vCoffeHeroes;
    //Try hero event
    protected HeroType[] m_vEventHeroes;
    /// <summary>
    /// This stays 0 outside a try-hero event, and only values above 1 are applied as a boost.
    /// </summary>
    protected float m_fFreeHeroExpBoost = 0F;

    private DateTime m_startDate = new DateTime();
    private DateTime m_endDate = new DateTime();

    private bool m_bAlreadyShowedBannerEventPopup = false;
    
	private	string	m_sEventBannerURL = null;
    private EVENT_TYPE m_eCurrentEvent = EVENT_TYPE.NONE;

    
    /// <summary>
    /// Collects the coffee-event heroes whose ignore-tired flag is on but not permanent and only
    /// logs them, so pHeroData is not changed here.
    /// </summary>
    public void RefundPlayerCoffee(HeroData pHeroData)
    {
        if (this.m_vCoffeHeroes != null && pHeroData != null)
        {
            System.Collections.Generic.List<HeroType> refundHeroes = new System.Collections.Generic.List<HeroType>();

            for (int i = 0; i < m_vCoffeHeroes.Length; i++)
            {
                HeroType heroType = m_vCoffeHeroes[i];
                HeroInfo info = pHeroData.GetHeroInfo(heroType);

                if (info != null && info.IsIgnoreTiredEnabled() && !info.IsIgnoreTiredPermanent())
                {
                    refundHeroes.Add(heroType);
                }
            }

            if (refundHeroes.Count > 0)
            {
                HeroType[] refHeroes = refundHeroes.ToArray();
                Debug.Log("Refund heroes: " + UtilityScript.Join(", ", refHeroes));
            }
        }
    }

    /// <summary>
    /// Checks the try hero event.
    /// </summary>
    /// <param name="pHeroData">Player's Hero Data.</param>
    /// <param name="pOwnerPlayer">Player info.</param>
    public void CheckTryHeroEvent(HeroData pHeroData, PlayerInfo pOwnerPlayer = null)
    {
        // With no hero data, nothing is added, removed or switched.
        if (pHeroData == null)
        {
            return;
        }

        HeroType lastActivatedEvent = HeroType.NOT_DEFINED;

        // A non-null list means the latest successful check was a try-hero event, since
        // CheckEventResponse sets it to null for every other type.
        if (this.m_vEventHeroes != null)
        {
            for (int i = 0; i < m_vEventHeroes.Length; i++)
            {
                HeroType eventHero = m_vEventHeroes[i];

                //Check if player already have hero that will be given, if yes, no extra power up for now...
                if (pHeroData.HasHeroInfo(eventHero))
                {
                    continue;
                }

                HeroInfo newHero = HeroInfo.CreateDefaultHero(eventHero);

                //set boost factor to hero
                if (this.m_fFreeHeroExpBoost > 1F)
                {
                    // The boost lasts for the event's remaining time, in ticks as SetBoostFactor takes it.
                    long remainingSeconds = this.CurrentEventRemainingTime();
                    newHero.SetBoostFactor(this.m_fFreeHeroExpBoost, remainingSeconds);
                }

                // Marking the hero as an event hero lets a later call made without a try-hero
                // event find it and remove it.
                newHero.SetEventHero(true);
                pHeroData.AddHero(newHero);

                // When several heroes are added, the last one in the list becomes the player's
                // current hero below.
                lastActivatedEvent = eventHero;
            }
        }
        else
        {
            //check if there's a TRY HERO IN FREE ACCESS to remove, since its end
            foreach (var hero in pHeroData.GetHeroInfoAll())
            {
                // This runs when there is no try-hero list and removes every hero that an earlier
                // event added.
                if (hero != null && hero.IsEventHero())
                {
                    pHeroData.RemoveHero(hero.GetHeroType());
                }
            }
        }

        if (pOwnerPlayer != null)
        {
            if (lastActivatedEvent != HeroType.NOT_DEFINED)
            {
                pOwnerPlayer.SetCurrentHeroType(lastActivatedEvent);
            }

            //check if current player hero exists, otherwise set it to Maximus
            HeroType currentHero = pOwnerPlayer.GetCurrentHeroType();

            // This check covers both an event hero that was just removed and any other hero the
            // player no longer owns.
            if (!pHeroData.HasHeroInfo(currentHero))
            {
                pOwnerPlayer.SetCurrentHeroType(HeroType.HERO_MAXIMUS);
            }

            //check if current player defender hero exists, otherwise set it to Maximus
            currentHero = pOwnerPlayer.GetHeroDefenderType();

            if (!pHeroData.HasHeroInfo(currentHero))
            {
                pOwnerPlayer.SetHeroDefenderType(HeroType.HERO_MAXIMUS);
            }
        }
    }
}

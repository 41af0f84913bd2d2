/*
 * Records one named list of timed actions. A configured start trigger begins a run. Each action
 * name reported to the list is then appended with its start time, and the previous action is
 * closed with its duration. An end trigger finishes the run and a cancel trigger wipes it. The
 * state is derived from the fields rather than stored: not started while the action list is null
 * or empty, recording while it has entries and no end date, and ended once the end date differs
 * from default DateTime. SetEnabled moves trigger subscriptions along with that state, using the
 * event lists of the ActionMapActionListInfo found by name in the ActionMapSystem singleton.
 * ToJsonHashtable and FromJsonObject round-trip a run, including its attribute snapshot, so that
 * it can be stored or resumed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Debug = UnityEngine.Debug;

////////////////////////////////////////////////////////////////////////////////////////
[DebuggerDisplay( "{DebuggerDisplay}" )]
public class ActionMapActionListData : JsonObjectData
{
	/// <summary>
	/// Key for finding the matching ActionMapActionListInfo, and written as "name" in JSON.
	/// </summary>
	protected string							m_sName				= null;
	/// <summary>
	/// Snapshot of ActionMapSystem attribute values, taken when the first action is recorded
	/// (without "date") or restored from JSON. It is null after Clear.
	/// </summary>
	protected Dictionary<string, object>		m_dAttributes		= null;

	/// <summary>
	/// One recorded action: its name, when it began, and its length in seconds. The duration stays
	/// 0 until End is called with the time the next action starts.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class ActionItem : JsonObjectData
	{
		protected string		m_sName			= null;
		protected DateTime		m_stStartDate;
		protected float			m_fDuration		= 0.0f;

		public ActionItem()
		{

		}
		public ActionItem( string sName )
		{
			m_sName = sName;
		}

		/// <summary>
		/// Duration is written as text with at most two decimals in invariant culture, so 3.456
		/// becomes "3.46" and 2.0 becomes "2", always with a dot separator. The start date goes in
		/// as the DateTime value itself and is left to the JSON encoder.
		/// </summary>
		public override Hashtable ToJsonHashtable()
		{
			Hashtable hValue = new Hashtable();
			hValue["name"]		= m_sName;
			hValue["date"]		= m_stStartDate;
			hValue["duration"]	= m_fDuration.ToString( "0.##", CultureInfo.InvariantCulture.NumberFormat );

			return hValue;
		}
		/// <summary>
		/// An uninitialized helper leaves every field as it was. A missing name becomes null, the
		/// date is read with GetDateUnix and the duration with GetFloat.
		/// </summary>
		public override void FromJsonObject( JsonObjectHelper pData )
		{
			if ( pData.IsInitialized() == false )
				return;

			m_sName			= pData.GetString( "name", null );
			m_stStartDate	= pData.GetDateUnix( "date" );
			m_fDuration		= pData.GetFloat( "duration" );
		}
		public string GetName()
		{
			return m_sName;
		}
		public DateTime GetStartDate()
		{
			return m_stStartDate;
		}
		public float GetDuration()
		{
			return m_fDuration;
		}
		public void Start( DateTime stDate )
		{
			m_stStartDate = stDate;
		}
		public void End( DateTime stDate )
		{
			// The duration is measured from the stored start. For example, a start at 10:00:00 and
			// an end at 10:00:12.5 give 12.5 seconds, and an end before the start gives a negative
			// value.
			TimeSpan stTimeSpan = stDate - m_stStartDate;
			m_fDuration = (float) stTimeSpan.TotalSeconds;
		}

		public string DebuggerDisplay
		{
			get
			{
				return string.Format( "Name = \"{0}\"", GetName() );
			}
		}

	}///////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Recorded actions in order, with the last entry being the one still running. Null or empty
	/// means not started.
	/// </summary>
	protected List<ActionItem> m_lActions = null;

	protected DateTime m_stDateStart;
	/// <summary>
	/// Default DateTime means "no end"; IsEnded tests for exactly that value.
	/// </summary>
	protected DateTime m_stDateEnd;

	/// <summary>
	/// Event definitions for this list, resolved by name in SetName. The field stays null if the
	/// singleton did not exist or has no list of that name, and in that case SetEnabled refuses to
	/// change anything.
	/// </summary>
	protected ActionMapActionListInfo m_pActionListInfo = null;

	////////////////////////////////////////////////////////////
	public ActionMapActionListData()
	{

	}
	public ActionMapActionListData( string sName )
	{
		SetName( sName );
	}

	/// <summary>
	/// A run that has not started writes only its name. A started run adds its attributes as
	/// top-level keys, plus action_start and the actions array. An ended run also adds action_end,
	/// the total duration text and the action hash. Attributes are copied after "name" but before
	/// the action keys, so a same-named attribute replaces "name" but is itself replaced by
	/// action_start or actions.
	/// </summary>
	public override Hashtable ToJsonHashtable()
	{
		Hashtable hValue = new Hashtable();
		hValue[ "name" ] = m_sName;

		bool bTimerStarted = IsStarted();
		if ( bTimerStarted == true )
		{
			if ( m_dAttributes != null )
			{
				foreach( KeyValuePair<string, object> pPair in m_dAttributes )
				{
					hValue[ pPair.Key ] = pPair.Value;
				}
			}
			hValue["action_start"]	= m_stDateStart;
			hValue["actions"]		= m_lActions.ToArray();
		}

		bool bTimerEnded = IsEnded();
		if ( bTimerEnded == true )
		{
			hValue["action_end"]		= m_stDateEnd;

			float fTotalDuration = GetTotalDuration();
			hValue["action_duration"]	= fTotalDuration.ToString( "0.##", CultureInfo.InvariantCulture.NumberFormat );
			hValue["action_hash"]		= GetActionListHash();
		}

		return hValue;
	}
	/// <summary>
	/// Restores a saved run. The name is reapplied only if it differs, which looks up the list info
	/// again. Without action_start, the action list becomes null and the run counts as not started.
	/// </summary>
	public override void FromJsonObject( JsonObjectHelper pData )
	{
		base.FromJsonObject( pData );

		if ( pData.IsInitialized() == false )
			return;

		string sName = pData.GetString( "name", null );
		if ( m_sName != sName )
		{
			SetName( sName );
		}

		if ( pData.ContainsKey( "action_start" ) == true )
		{
			Hashtable hAttribute = pData.ToHashtable();
			// Only attributes that the current ActionMapSystem config still defines are restored;
			// values of other saved keys are dropped.
			List<ActionMapAttribute> lAttributes = SingletonClass<ActionMapSystem>.GetInstance().GetAttributeList();

			string sKey;
			object oAttributeValue;

			Dictionary<string, object> dAttributes = new Dictionary<string, object>();

			for ( int i = 0; i < lAttributes.Count; ++i )
			{
				sKey = lAttributes[i].GetName();
				if ( pData.ContainsKey( sKey ) == true )
				{
					oAttributeValue = hAttribute[sKey];
					dAttributes[sKey] = oAttributeValue;
				}
			}
			m_dAttributes = dAttributes;

			m_lActions = new List<ActionItem>();
			ActionItem[] pActions = pData.GetArray<ActionItem>( "actions" );
			m_lActions.AddRange( pActions );

			m_stDateStart = pData.GetDateUnix( "action_start" );
			// A run saved while still recording has no action_end. Resetting to default DateTime
			// keeps IsEnded false, so the run resumes as recording.
			if ( pData.ContainsKey( "action_end" ) == true )
			{
				m_stDateEnd = pData.GetDateUnix( "action_end" );
			}
			else
			{
				m_stDateEnd = new DateTime();
			}
		}
		else
		{
			m_lActions = null;
		}
	}
	public string GetName()
	{
		return m_sName;
	}
	/// <summary>
	/// The lookup is skipped when the singleton does not exist yet, which leaves any earlier list
	/// info in place.
	/// </summary>
	public void SetName( string sName )
	{
		m_sName = sName;
		if ( SingletonClass<ActionMapSystem>.HasInstance() == true )
		{
			m_pActionListInfo = SingletonClass<ActionMapSystem>.GetInstance().GetActionListInfo( sName );
		}
	}
	/// <summary>
	/// Calls RemoveEvent for this object first, then registers only what the current state needs.
	/// While recording that means end and cancel triggers, while not started it means start
	/// triggers, and once ended it means nothing. Passing false therefore just leaves the list
	/// unsubscribed.
	/// </summary>
	public void SetEnabled( bool bEnabled )
	{
		if ( m_pActionListInfo == null )
		{
			Debug.LogWarning( "Can't change " + this.GetType().Name + " enabled state without a m_pActionListInfo!" );
			return;
		}

		RenrenorTriggerManager.RemoveEvent( this );
		

		if ( bEnabled == true )
		{
			if ( IsRecording() == true )
			{
				SetupTriggers( m_pActionListInfo.GetEventEnd(), OnTriggerEnd );
				SetupTriggers( m_pActionListInfo.GetEventCancel(), OnTriggerCancel );
			}
			else if ( IsEnded() == false )
			{
				SetupTriggers( m_pActionListInfo.GetEventStart(), OnTriggerStart );
			}
		}
		else
		{

		}
	}
	public bool IsStarted()
	{
		bool bValue;
		if ( m_lActions != null && m_lActions.Count > 0 )
		{
			bValue = true;
		}
		else
		{
			bValue = false;
		}
		return bValue;
	}
	public bool IsEnded()
	{
		bool bValue;
		// An end date equal to default DateTime (year 1, midnight) counts as not ended.
		if ( m_stDateEnd == new DateTime() )
		{
			bValue = false;
		}
		else
		{
			bValue = true;
		}
		return bValue;
	}
	public bool IsRecording()
	{
		bool bValue;
		if ( IsStarted() == true && IsEnded() == false )
		{
			bValue = true;
		}
		else
		{
			bValue = false;
		}
		return bValue;
	}
	/// <summary>
	/// Sums every action's stored duration, where the last action adds 0 because it has not been
	/// closed. For example, durations 4 and 2.5 followed by the trailing "end" item give 6.5.
	/// </summary>
	public float GetTotalDuration()
	{
		float fDuration = 0.0f;
		if ( m_lActions != null )
		{
			for ( int i = 0; i < m_lActions.Count; ++i )
			{
				ActionItem pActionItem = m_lActions[i];
				fDuration += pActionItem.GetDuration();
			}
		}
		return fDuration;
	}
	/// <summary>
	/// Concatenates the action names in order and returns UtilityScript.ToMD5 of the result. It
	/// returns an empty string when there are no actions or all names are empty. ActionMapSystem
	/// checks this value against its ignore lists.
	/// </summary>
	public string GetActionListHash()
	{
		StringBuilder pStringBuilder = new StringBuilder( string.Empty );
		if ( m_lActions != null )
		{
			for ( int i = 0; i < m_lActions.Count; ++i )
			{
				ActionItem pActionItem = m_lActions[i];
				pStringBuilder.Append( pActionItem.GetName() );
			}
		}

		string sHash = string.Empty;
		int iPresenceCount = pStringBuilder.Length;
		if ( iPresenceCount > 0 )
		{
			sHash = UtilityScript.ToMD5( pStringBuilder.ToString() );
		}
		return sHash;
	}
	public DateTime GetDateEnd()
	{
		return m_stDateEnd;
	}

	////////////////////////////////////////////////////////////
	protected void OnTriggerStart( RenrenorTriggerEvent pEvent )
	{
		// Handlers are subscribed per event type only, so the event must still pass the
		// definition's own validation here.
		List<ActionMapActionXMLDataEvent> lEvents = m_pActionListInfo.GetEventStart();
		if ( IsTriggerMatch( lEvents, pEvent ) == true )
		{
			RecordCurrentAction();
		}
	}
	protected void OnTriggerEnd( RenrenorTriggerEvent pEvent )
	{
		// End only acts while recording, so a late end event on an ended or cleared list does
		// nothing.
		List<ActionMapActionXMLDataEvent> lEvents = m_pActionListInfo.GetEventEnd();
		if ( IsTriggerMatch( lEvents, pEvent ) == true )
		{
			End();
		}
	}
	protected void OnTriggerCancel( RenrenorTriggerEvent pEvent )
	{
		List<ActionMapActionXMLDataEvent> lEvents = m_pActionListInfo.GetEventCancel();
		if ( IsTriggerMatch( lEvents, pEvent ) == true )
		{
			Cancel();
		}
	}
	/// <summary>
	/// The timestamp comes from the "date" attribute of the ActionMapSystem config, not from the
	/// system clock. A missing or non-DateTime value logs an error and returns default DateTime.
	/// With no singleton, default DateTime is returned without a log.
	/// </summary>
	protected DateTime GetDate()
	{
		DateTime stDate = new DateTime();

		if ( SingletonClass<ActionMapSystem>.HasInstance() == true )
		{
			object objectDate = SingletonClass<ActionMapSystem>.GetInstance().GetAttributeValue( "date" );
			if ( objectDate == null )
			{
				Debug.LogError( "Couldn't find 'date' attribute defined in ActionMapConfigs.xml! or it's value is not returning a date in current project!" );
			}
			else if ( objectDate is DateTime )
			{
				stDate = (DateTime) objectDate;
			}
			else
			{
				Debug.LogError( "'date' attribute defined in ActionMapConfigs.xml is returning a value that is not a System.DateTime! you must return System.DateTime to work properly!" );
			}
		}
		return stDate;
	}
	/// <summary>
	/// The previous action is closed at the same timestamp that opens the new one, so consecutive
	/// durations follow each other without gaps. For example, A recorded at t=0 and B at t=5 give A
	/// 5 seconds while B stays at 0.
	/// </summary>
	public ActionItem RecordAction( string sName )
	{
		if ( m_lActions == null )
		{
			m_lActions = new List<ActionItem>();
		}

		DateTime stNow = GetDate();

		if ( m_lActions.Count > 0 )
		{
			m_lActions[m_lActions.Count - 1].End( stNow );
		}
		else
		{
		}

		ActionItem pActionItem = new ActionItem( sName );
		pActionItem.Start( stNow );

		m_lActions.Add( pActionItem );

		// Runs after the Add so that IsRecording is already true; SetEnabled then registers end
		// and cancel triggers instead of start triggers.
		if ( m_lActions.Count == 1 )
		{
			SetEnabled( true );
			m_stDateStart = stNow;

			RecordAttributess();
		}

		return pActionItem;
	}
	/// <summary>
	/// Returns null when the singleton is missing. The recorded name may be null if no trigger has
	/// set one yet.
	/// </summary>
	public ActionItem RecordCurrentAction()
	{
		if ( SingletonClass<ActionMapSystem>.HasInstance() == true )
		{
			string sActionMapName = SingletonClass<ActionMapSystem>.GetInstance().GetCurrentActionName();
			return RecordAction( sActionMapName );
		}
		return null;
	}
	/// <summary>
	/// Returns true only if a recording was in progress. The trailing "end" action closes the last
	/// real action's duration. The end date is then set, the triggers are dropped, and
	/// OnActionMapActionListEnd is raised with this object so the system can store or discard the
	/// run.
	/// </summary>
	public bool End()
	{
		bool bRecordInProgress = false;
		if ( IsRecording() == true )
		{
			bRecordInProgress = true;

			RecordAction( "end" );

			m_stDateEnd = GetDate();
			
			SetEnabled( false );

			RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnActionMapActionListEnd, new object[] { this } );
		}
		return bRecordInProgress;
	}
	/// <summary>
	/// Cancel and Clear both return the list to "not started" and resubscribe its start triggers,
	/// so a new run can begin. The name and list info are kept.
	/// </summary>
	public void Cancel()
	{
		Clear();
	}
	public void Clear()
	{
		m_lActions		= null;
		m_dAttributes	= null;
		m_stDateEnd = new DateTime();

		SetEnabled( true );
	}

	////////////////////////////////////////////////////////////
	protected void SetupTriggers( List<ActionMapActionXMLDataEvent> lEvents, Action<RenrenorTriggerEvent> delOnEvent )
	{
		if ( lEvents != null )
		{
			for ( int i = 0; i < lEvents.Count; ++i )
			{
				ActionMapActionXMLDataEvent pEvent = lEvents[i];
				RenrenorTriggerManager.EVENT eEventType = pEvent.GetEventTrigger();

				RenrenorTriggerManager.RemoveEvent( eEventType, delOnEvent );
				RenrenorTriggerManager.AddEvent( eEventType, delOnEvent );
			}
		}
	}
	/// <summary>
	/// True at the first entry whose event type matches and whose IsValidated accepts the event.
	/// Entries that match the type but fail validation are passed over. A null or empty list gives
	/// false.
	/// </summary>
	protected bool IsTriggerMatch( List<ActionMapActionXMLDataEvent> lEvents, RenrenorTriggerEvent pEvent )
	{
		bool bValid = false;
		if ( lEvents != null )
		{
			for ( int i = 0; i < lEvents.Count; ++i )
			{
				ActionMapActionXMLDataEvent pActionXMLDataEvent = lEvents[i];
				RenrenorTriggerManager.EVENT eEventType = pActionXMLDataEvent.GetEventTrigger();
				if ( eEventType == pEvent.GetEventType() )
				{
					bValid = pActionXMLDataEvent.IsValidated( pEvent );
					if ( bValid == true )
					{
						break;
					}
				}
			}
		}
		return bValid;
	}

	////////////////////////////////////////////////////////////
	public void RecordAttributess()
	{
		m_dAttributes = GetAttributes();
	}
	/// <summary>
	/// Reads each configured attribute's current value through GetValue and skips "date", since
	/// time is kept per action item. A later duplicate name overwrites an earlier one. The result
	/// is empty when the singleton does not exist.
	/// </summary>
	public Dictionary<string, object> GetAttributes()
	{
		Dictionary<string, object> dValue = new Dictionary<string,object>();
		if ( SingletonClass<ActionMapSystem>.HasInstance() == true )
		{
			List<ActionMapAttribute> lAttributes = SingletonClass<ActionMapSystem>.GetInstance().GetAttributeList();
			for ( int i = 0; i < lAttributes.Count; ++i )
			{
				ActionMapAttribute pAttribute = lAttributes[i];

				string sKey = pAttribute.GetName();
				if ( sKey == "date" )
				{
					continue;
				}
				dValue[pAttribute.GetName()] = pAttribute.GetValue();
			}
		}

		return dValue;
	}

	/// <summary>
	/// For an ended list, "last" is the second-to-last entry, because the final entry is the "end"
	/// marker added by End. For example, A, B, end shows First A and Last B, while A, end shows one
	/// combined "First, Last: A". A running list shows its final entry as last.
	/// </summary>
	public string DebuggerDisplay
	{
		get
		{
			string sStatus;
			if ( IsStarted() == true )
			{
				string sFirstEvent = null;
				string sLastEvent = null;

				sFirstEvent = m_lActions[0].GetName();

				if ( IsEnded() == true )
				{
					sStatus = "Ended";
					if ( m_lActions.Count > 2 )
					{
						sLastEvent = m_lActions[m_lActions.Count - 2].GetName();
					}
				}
				else
				{
					sStatus = "Running";
					if ( m_lActions.Count > 1 )
					{
						sLastEvent = m_lActions[m_lActions.Count - 1].GetName();
					}
				}

				string sEvent;
				if ( sLastEvent == null )
				{
					sEvent = "First, Last: \"" + sFirstEvent + "\"";
				}
				else
				{
					sEvent = "First: \"" + sFirstEvent + "\", Last: \"" + sLastEvent + "\"";
				}

				string sEventCount = UtilityScript.ThousandFormat( m_lActions.Count, false );

				sStatus
					+= sEventCount
					+ " Actions (" + sEvent + ")"
					;
			}
			else
			{
				sStatus = "NotStarted";
			}

			return string.Format( "\"{0}\" - {1}", GetName(), sStatus );
		}
	}
}

/*
 * Loads the action map config XML and runs every action list defined in it. Trigger definitions
 * set the current action name, which every recording list then appends. Persist triggers save
 * recording lists to PlayerPrefs. An ended list raises an event that adds it to a separate stored
 * array unless its action hash is ignored. Sync triggers publish stored, and optionally running,
 * lists through OnActionMapReady. SetEnabled ties this together: disabling saves in-progress lists
 * and drops them, and enabling rebuilds one data object per configured list, restores saved
 * progress and subscribes all handlers.
 */
using UnityEngine;
using System.Xml;
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////////////////////////////
public class ActionMapSystem : SingletonClass<ActionMapSystem>
{
	/// <summary>
	/// JSON of the lists still recording. It is written by persist triggers and on disable, and
	/// read back on enable.
	/// </summary>
	public		const string PLAYER_PREFS_KEY_PAUSED	= "ActionMapSystem.m_vPaused";
	/// <summary>
	/// JSON array of finished lists, appended by AddStoredActionList and read by
	/// GetStoredActionList and sync triggers.
	/// </summary>
	public		const string PLAYER_PREFS_KEY_ENDED		= "ActionMapSystem.m_vEnded";

	protected	List<ActionMapActionListInfo>			m_lActionListInfo;
	protected	List<ActionMapAttribute>				m_lAttributes;
	protected	List<ActionMapTriggerEvent>				m_lTriggerEvents;
	protected	List<ActionMapActionXMLDataEvent>		m_lPersistEvent;
	protected	List<ActionMapActionSyncEvent>			m_lSyncEvent;
	protected	List<ActionMapIgnoreList>				m_lIgnoreList;

	/// <summary>
	/// One runtime data object per configured list, in the same order as m_lActionListInfo. It is
	/// null while the system is disabled.
	/// </summary>
	protected	List<ActionMapActionListData>			m_lRecordingActionList;
	/// <summary>
	/// The latest action name set by a trigger; start triggers use it as the first action of a run.
	/// </summary>
	protected	string									m_sCurrentActionName;

	////////////////////////////////////////////////////////////
	public ActionMapSystem()
	{

	}
	/// <summary>
	/// Looks for a TextAsset at the Resources path GameSettings/ActionMapConfigs. If none is found,
	/// nothing is loaded.
	/// </summary>
	public void LoadDefaultXml()
	{
		string sResourceFolder	= "GameSettings";
		string sActionFileName	= "ActionMapConfigs";

		string sResourcePath	= sResourceFolder + "/" + sActionFileName;
		TextAsset pResource		= (TextAsset) Resources.Load( sResourcePath );
		if ( pResource != null )
		{
			string sXmlSource	= pResource.text;
			LoadXmlActionList( sXmlSource );
		}
	}
	public void LoadXmlActionList( string sXmlSource )
	{
		// Disables first, so running lists are saved under the old config before the config lists
		// are replaced.
		SetEnabled( false );

		XmlDocument pDocument = new XmlDocument();
		try
		{
			pDocument.LoadXml( sXmlSource );
		}
		catch ( Exception e )
		{
			// A parse error is only logged, and loading continues with the document as it stands.
			Debug.LogError( e.Message + "\n" + e.StackTrace );
		}

		m_lActionListInfo	= LoadXmlNodeList<ActionMapActionListInfo>( pDocument, "ActionList" );
		m_lAttributes		= LoadXmlNodeList<ActionMapAttribute>( pDocument, "Attribute" );
		m_lTriggerEvents	= LoadXmlNodeList<ActionMapTriggerEvent>( pDocument, "TriggerEvent" );
		m_lPersistEvent		= LoadXmlNodeList<ActionMapActionXMLDataEvent>( pDocument, "PersistEvent" );
		m_lSyncEvent		= LoadXmlNodeList<ActionMapActionSyncEvent>( pDocument, "SyncEvent" );
		m_lIgnoreList		= LoadXmlNodeList<ActionMapIgnoreList>( pDocument, "IgnoredActionListHash" );

		SetEnabled( true );
	}
	/// <summary>
	/// Creates one T per element with this tag anywhere in the document, in document order, through
	/// the parameterless constructor. It never returns null.
	/// </summary>
	protected List<T> LoadXmlNodeList<T>( XmlDocument pDocument, string sTagName ) where T : BaseXMLData
	{
		List<T> pList = new List<T>();

		XmlNodeList pActionListInfo = pDocument.GetElementsByTagName( sTagName );
		if ( pActionListInfo != null )
		{
			for ( int i = 0; i < pActionListInfo.Count; ++i )
			{
				T pItem = (T) Activator.CreateInstance( typeof( T ) );
				pItem.SetXmlNode( pActionListInfo[i] );
				pList.Add( pItem );
			}
		}
		return pList;
	}
	/// <summary>
	/// Unregisters the system's handlers and every list's triggers first, so nothing fires during
	/// the switch. Enabling resubscribes the config triggers and builds fresh data objects,
	/// discarding any old ones. Disabling saves the recording lists before releasing them.
	/// </summary>
	public void SetEnabled( bool bEnabled )
	{
		RenrenorTriggerManager.RemoveEvent( this );
		if ( m_lRecordingActionList != null )
		{
			for ( int i = 0; i < m_lRecordingActionList.Count; ++i )
			{
				m_lRecordingActionList[i].SetEnabled( false );
			}
		}

		if ( bEnabled == true )
		{
			InitTriggerEvents();
			InitPersistTriggers();
			InitSyncTriggers();

			// Requires a loaded config, because m_lActionListInfo is used without a null check.
			m_lRecordingActionList = new List<ActionMapActionListData>( m_lActionListInfo.Count );
			for ( int i = 0; i < m_lActionListInfo.Count; ++i )
			{
				string sName = m_lActionListInfo[i].GetName();
				ActionMapActionListData pActionData = new ActionMapActionListData( sName );
				m_lRecordingActionList.Add( pActionData );
			}

			// Must run before the loop below, because each list subscribes according to the state
			// restored here.
			DeserializeActionList();
			for ( int i = 0; i < m_lActionListInfo.Count; ++i )
			{
				m_lRecordingActionList[i].SetEnabled( true );
			}

			RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnActionMapActionListEnd, OnActionMapActionListEnd );
		}
		else
		{
			SerializeActionList();
			m_lRecordingActionList = null;
		}
	}
	/// <summary>
	/// Linear search by name; the first match wins and null means no match.
	/// </summary>
	public ActionMapActionListInfo GetActionListInfo( string sName )
	{
		ActionMapActionListInfo pValue = null;
		for ( int i = 0; i < m_lActionListInfo.Count; ++i )
		{
			if ( m_lActionListInfo[i].GetName() == sName )
			{
				pValue = m_lActionListInfo[i];
				break;
			}
		}
		return pValue;
	}
	public string GetCurrentActionName()
	{
		return m_sCurrentActionName;
	}
	public List<ActionMapActionListData> GetRecordingActionList()
	{
		return m_lRecordingActionList;
	}

	////////////////////////////////////////////////////////////
	protected void SetupTriggers( IList lEvents, Action<RenrenorTriggerEvent> delEvent )
	{
		if ( lEvents != null )
		{
			for ( int i = 0; i < lEvents.Count; ++i )
			{
				if ( lEvents[i] is ActionMapActionXMLDataEvent )
				{
					ActionMapActionXMLDataEvent pTriggerEvent = (ActionMapActionXMLDataEvent) lEvents[i];
					RenrenorTriggerManager.EVENT eTriggerEvent = pTriggerEvent.GetEventTrigger();

					RenrenorTriggerManager.RemoveEvent( eTriggerEvent, delEvent );
					RenrenorTriggerManager.AddEvent( eTriggerEvent, delEvent );
				}
			}
		}
	}
	protected bool IsTriggerValid( IList lEvents, RenrenorTriggerEvent pEvent )
	{
		int iIndex = 0;
		return IsTriggerValid( lEvents, pEvent, out iIndex );
	}
	/// <summary>
	/// iIndex is the position of the first entry whose type matches and that validates, or -1 when
	/// the result is false. Entries that are not event definitions are skipped.
	/// </summary>
	protected bool IsTriggerValid( IList lEvents, RenrenorTriggerEvent pEvent, out int iIndex )
	{
		bool bValue = false;
		iIndex = -1;

		if ( lEvents != null )
		{
			for ( int i = 0; i < lEvents.Count; ++i )
			{
				if ( lEvents[i] is ActionMapActionXMLDataEvent )
				{
					ActionMapActionXMLDataEvent pTriggerEvent = (ActionMapActionXMLDataEvent) lEvents[i];
					if ( pEvent.GetEventType() == pTriggerEvent.GetEventTrigger() && pTriggerEvent.IsValidated( pEvent ) == true )
					{
						bValue = true;
						iIndex = i;
						break;
					}
				}
			}
		}
		return bValue;
	}

	////////////////////////////////////////////////////////////
	// Written BY TRIGGERS
	protected void InitTriggerEvents()
	{
		SetupTriggers( m_lTriggerEvents, OnTriggerTriggerEvent );
	}
	/// <summary>
	/// The first matching definition supplies the new action name through GetValue. An event that
	/// matches no definition changes nothing.
	/// </summary>
	protected void OnTriggerTriggerEvent( RenrenorTriggerEvent pEvent )
	{
		bool bExecuteCommand = false;
		string sCurrentActionName = null;
		if ( m_lTriggerEvents != null )
		{
			for ( int i = 0; i < m_lTriggerEvents.Count; ++i )
			{
				ActionMapTriggerEvent pTriggerEvent = m_lTriggerEvents[i];
				if ( pTriggerEvent.GetEventTrigger() == pEvent.GetEventType() && pTriggerEvent.IsValidated( pEvent ) == true )
				{
					bExecuteCommand = true;
					sCurrentActionName = pTriggerEvent.GetValue();
					break;
				}
			}
		}

		if ( bExecuteCommand == true )
		{
			SetCurrentActionName( sCurrentActionName );
		}
	}
	/// <summary>
	/// Lists that have not started are unaffected; they pick up the name only when their own start
	/// trigger fires.
	/// </summary>
	public void SetCurrentActionName( string sCurrentActionName, bool bIgnoreRecord = false )
	{
		m_sCurrentActionName = sCurrentActionName;
		
		if ( bIgnoreRecord == true )
		{
			
		}
		else if ( m_lRecordingActionList != null )
		{
			for ( int i = 0; i < m_lRecordingActionList.Count; ++i )
			{
				ActionMapActionListData pListData = m_lRecordingActionList[i];
				bool bRecording = pListData.IsRecording();
				if ( bRecording == true )
				{
					pListData.RecordAction( m_sCurrentActionName );
				}
			}
		}
	}
	/// <summary>
	/// The first attribute with this name wins. The result is null when none exists or no config is
	/// loaded. GetDate in the data class relies on the "date" entry returning a DateTime.
	/// </summary>
	public object GetAttributeValue( string sName )
	{
		object oValue = null;
		if ( m_lAttributes != null )
		{
			for ( int i = 0; i < m_lAttributes.Count; ++i )
			{
				ActionMapAttribute pAttribute = m_lAttributes[i];

				string sAttributeName = pAttribute.GetName();
				if ( sAttributeName == sName )
				{
					oValue = pAttribute.GetValue();
					break;
				}
			}
		}
		return oValue;
	}
	public List<ActionMapAttribute> GetAttributeList()
	{
		return m_lAttributes;
	}

	////////////////////////////////////////////////////////////
	// PersistEvent
	protected void InitPersistTriggers()
	{
		SetupTriggers( m_lPersistEvent, OnTriggerPersistEvent );
	}
	protected void OnTriggerPersistEvent( RenrenorTriggerEvent pEvent )
	{
		bool bSerializeActionList = false;

		// Saves only when the event passes one of the persist definitions, not merely matches its
		// type.
		bSerializeActionList = IsTriggerValid( m_lPersistEvent, pEvent );

		if ( bSerializeActionList == true )
		{
			SerializeActionList();
		}
	}
	/// <summary>
	/// Writes only lists that are recording. If none are recording, the key is deleted so that a
	/// later enable restores nothing. The method does nothing when there is no recording list or it
	/// is empty.
	/// </summary>
	public void SerializeActionList()
	{
		if ( m_lRecordingActionList == null )
			return;
		if ( m_lRecordingActionList.Count == 0 )
			return;

		string sPrefs = PLAYER_PREFS_KEY_PAUSED;
		List<Hashtable> lActionListData = new List<Hashtable>();

		for ( int i = 0; i < m_lRecordingActionList.Count; ++i )
		{
			ActionMapActionListData pActionListData = m_lRecordingActionList[i];
			if ( pActionListData.IsRecording() == true )
			{
				lActionListData.Add( pActionListData.ToJsonHashtable() );
			}
		}
		if ( lActionListData.Count > 0 )
		{
			string sJson = MiniJSON.JsonEncode( lActionListData.ToArray() );
			PlayerPrefs.SetString( sPrefs, sJson );
		}
		else
		{
			PlayerPrefs.DeleteKey( sPrefs );
		}
	}
	/// <summary>
	/// Matches saved entries to the current lists by name and copies each saved state through a
	/// JSON round trip. Saved lists with no configured counterpart are ignored, and the key is left
	/// as it is.
	/// </summary>
	public void DeserializeActionList()
	{
		if ( m_lRecordingActionList == null )
			return;

		string sPrefs = PLAYER_PREFS_KEY_PAUSED;
		string sJson = PlayerPrefs.GetString( sPrefs );
		if ( string.IsNullOrEmpty( sJson ) == true )
			return;

		ActionMapActionListData[] pArray = JsonObjectHelper.ParseJsonArray<ActionMapActionListData>( sJson );

		ActionMapActionListData pActionListData;
		for ( int i = 0; i < m_lRecordingActionList.Count; ++i )
		{
			pActionListData = m_lRecordingActionList[i];

			// If two saved entries share a name, Array.Find returns the first one.
			ActionMapActionListData pItem = Array.Find( pArray, delegate( ActionMapActionListData pSaved )
			{
				return ( pSaved.GetName() == pActionListData.GetName() );
			} );

			if ( pItem != null )
			{
				string sValue = pItem.ToJson();
				pActionListData.FromJsonObject( new JsonObjectHelper( sValue ) );
			}
		}

	}

	////////////////////////////////////////////////////////////
	// StoredActionData
	public ActionMapActionListData[] GetActionList( bool bIncludeStored, bool bIncludeRunning )
	{
		List<ActionMapActionListData> lValue = new List<ActionMapActionListData>();
		if ( bIncludeStored == true )
		{
			ActionMapActionListData[] pValues = GetStoredActionList();
			if ( pValues != null )
			{
				lValue.AddRange( pValues );
			}
		}
		if ( bIncludeRunning == true && m_lRecordingActionList != null )
		{
			for ( int i = 0; i < m_lRecordingActionList.Count; ++i )
			{
				ActionMapActionListData pValue = m_lRecordingActionList[i];
				if ( pValue.IsRecording() == true )
				{
					lValue.Add( pValue );
				}
			}
		}

		return lValue.ToArray();
	}
	public ActionMapActionListData[] GetStoredActionList()
	{
		string sPrefs = PLAYER_PREFS_KEY_ENDED;
		ActionMapActionListData[] pValue = null;

		string sJson = PlayerPrefs.GetString( sPrefs );
		if ( string.IsNullOrEmpty( sJson ) == false )
		{
			pValue = JsonObjectHelper.ParseJsonArray<ActionMapActionListData>( sJson );
		}

		return pValue;
	}
	public void ClearStoredActionList()
	{
		string sPrefs = PLAYER_PREFS_KEY_ENDED;
		PlayerPrefs.DeleteKey( sPrefs );
	}
	/// <summary>
	/// Reads, appends to and rewrites the whole stored array, then clears the given list so it
	/// waits for a start trigger again. The order matters: clearing before encoding would store an
	/// empty run.
	/// </summary>
	public void AddStoredActionList( ActionMapActionListData pActionListData )
	{
		if ( pActionListData == null )
			return;

		string sPrefs = PLAYER_PREFS_KEY_ENDED;

		ActionMapActionListData[] pStoredValueArray = GetStoredActionList();
		List<ActionMapActionListData> lStoredValue = new List<ActionMapActionListData>();
		if ( pStoredValueArray != null )
		{
			lStoredValue.AddRange( pStoredValueArray );
		}

		lStoredValue.Add( pActionListData );
		string sJson = MiniJSON.JsonEncode( lStoredValue.ToArray() );
		PlayerPrefs.SetString( sPrefs, sJson );

		pActionListData.Clear();
	}

	////////////////////////////////////////////////////////////
	// ActionMapActionList OnEnd
	protected void OnActionMapActionListEnd( RenrenorTriggerEvent pEvent )
	{
		// Parameter 0 is the list that was passed by ActionMapActionListData.End.
		ActionMapActionListData pActionListData = pEvent.GetParam<ActionMapActionListData>( 0 );

		bool bSaveActionListData = true;
		if ( IsInIgnoreList( pActionListData ) == true )
		{
			bSaveActionListData = false;
		}

		if ( bSaveActionListData == true )
		{
			AddStoredActionList( pActionListData );
		}
		else
		{
			// Ignored runs are cancelled, so they reset and can start again instead of staying
			// ended.
			pActionListData.Cancel();
		}
	}

	////////////////////////////////////////////////////////////
	// ActionMapActionList OnSync
	protected void InitSyncTriggers()
	{
		SetupTriggers( m_lSyncEvent, OnSyncTrigger );
	}
	/// <summary>
	/// Only the first matching sync definition decides whether running lists are included. The
	/// event fires only when at least one list is available, with the array as its single
	/// parameter.
	/// </summary>
	protected void OnSyncTrigger( RenrenorTriggerEvent pEvent )
	{
		bool bValid = false;

		int iTriggerIndex;
		bValid = IsTriggerValid( m_lSyncEvent, pEvent, out iTriggerIndex );
		if ( bValid == true )
		{
			ActionMapActionSyncEvent pActionSyncEvent = m_lSyncEvent[iTriggerIndex];

			ActionMapActionListData[] pValueList = null;
			if ( pActionSyncEvent.IsIncludeRunning() == true )
			{
				pValueList = GetActionList( true, true );
			}
			else
			{
				pValueList = GetActionList( true, false );
			}

			if ( pValueList != null && pValueList.Length > 0 )
			{
				object[] pParameters = new object[] { pValueList };
				RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnActionMapReady, pParameters );
			}
		}
	}

	////////////////////////////////////////////////////////////
	// IgnoringList
	protected bool IsInIgnoreList( ActionMapActionListData pActionMapActionListData )
	{
		bool bValue = false;

		if ( m_lIgnoreList != null )
		{
			string sHash = pActionMapActionListData.GetActionListHash();
			for ( int i = 0; i < m_lIgnoreList.Count; ++i )
			{
				if ( m_lIgnoreList[i].HasHash( sHash ) == true )
				{
					bValue = true;
					break;
				}
			}
		}

		return bValue;
	}
}

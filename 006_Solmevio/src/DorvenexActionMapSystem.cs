/*
 * Connects the action map system to game events. When the XML config file finishes downloading,
 * ReloadXml feeds it to the action map and fires the action map start event once. When the action
 * map reports ready, its action list is JSON-encoded and sent to the web service. The stored list
 * is cleared after a passed response. The object persists across scene loads, and on quit the
 * current action is recorded and the list serialized.
 */
using UnityEngine;

/// <summary>
/// Bridge class between Dorvenex system flow and game machanism
/// </summary>
public class DorvenexActionMapSystem : SingletonComponent<DorvenexActionMapSystem>
{
	/// <summary>
	/// Static, so the start event fires once per run even if the component is recreated.
	/// </summary>
	protected static bool	m_bInitialized	= false;
	/// <summary>
	/// Stays set until a response arrives. Sends attempted meanwhile are dropped, not queued.
	/// </summary>
	protected bool			m_bRequesting	= false;

	protected void		Start(					)
	{
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnFileDownloadFinish,	OnFileDownloadFinish		);
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnActionMapReady,		OnActionMapReady			);

		GameObject.DontDestroyOnLoad(			gameObject	);
		GameObject.DontDestroyOnLoad(			this		);
	}

	protected void		OnDestroy(				)
	{
		// Disables the action map and removes this object's trigger listeners.
		UnloadXml();
		RenrenorTriggerManager.RemoveEvent(	this );
	}

	protected void		OnApplicationQuit(		)
	{
		ActionMapSystem.GetInstance().SetCurrentActionName(	"Application Quit",	false	);
		ActionMapSystem.GetInstance().SerializeActionList(								);
	}



	public void			ReloadXml(				)
	{
		string xml	= GameDataDownloader.GetInstance().GetFile(	GameDataDownloader.FILES.ActionMapConfigs, false	);

		ActionMapSystem.GetInstance().LoadXmlActionList(	xml	);

		// Trigger action map start event once
		if ( !m_bInitialized )
		{
			m_bInitialized	= true;
			RenrenorTriggerManager.TriggerEvent(	RenrenorTriggerManager.EVENT.OnActionMapStart	);
		}
	}

	public void			UnloadXml(				)
	{
		ActionMapSystem.GetInstance().SetEnabled(	false	);
	}


	#region Event

	protected void		OnFileDownloadFinish(	RenrenorTriggerEvent		pEvent)
	{
		// Only handles xml file
		string fileType	= pEvent.GetParam<string>(	0	);

		// Downloads of any other file type are ignored.
		if ( fileType == "xml" )
		{
			ReloadXml();
		}
	}

	protected void		OnActionMapReady(		RenrenorTriggerEvent		pEvent)
	{
		ActionMapActionListData[]	vData	= pEvent.GetParam<ActionMapActionListData[]>(	0	);

		if ( vData != null )
			RequestSendMapAction(vData);
	}

	#endregion

	#region Request

	public void			RequestSendMapAction(	ActionMapActionListData[]	vActionMapActionListData, bool?	bFirstSession=null	)
	{
		if ( m_bRequesting )
			return;

		m_bRequesting	= true;

		string json		= MiniJSON.JsonEncode(	vActionMapActionListData	);
		
		if (bFirstSession==null)
			bFirstSession	= DorvenexGameSaver.GetSessionCount() == 1 ;

		WebServiceHandler.GetInstance().ProcessSaveActionMapped(	bFirstSession.Value, json, OnRequestSendMapActionResponse	);
	}

	protected void		OnRequestSendMapActionResponse(	int passed, string act, string result, JsonObjectHelper	resultJson)
	{
		// Cleared whatever the outcome so the next send can go out. On failure the stored list is
		// kept.
		m_bRequesting	= false;

		if(passed==1)
		{
			bool	bShouldClearActionList	= true;

			if ( bShouldClearActionList )
				ActionMapSystem.GetInstance().ClearStoredActionList();
		}
	}

	#endregion
}

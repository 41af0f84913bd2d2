/*
 * Captures Unity log messages through the callback registered in Start, filters them with
 * server-defined rules, and appends accepted ones to a text buffer and entry count kept in
 * PlayerPrefs. Save and SendLog pass the buffer to WebServiceHandler.StoreLog and then empty it;
 * when player or service data is missing, Save hands the text to a coroutine that waits until
 * CanSendIt passes before sending.
 */
using UnityEngine;
using System.Collections;

public class ErrorExceptionHandler : MonoBehaviour  {

	 void Start()
	 { 
		Application.RegisterLogCallback(HandleException);
	 }
	 void OnApplicationPause( bool paused)
	 {
	 }
	 void OnLevelWasLoaded( int level)
	 {
		if(HaveEnoughLog())
		{
		}
	 }

	 /// <summary>
	 /// Fails when server definitions are missing or the sync frequency is negative. The target
	 /// text picks whose logs count: -1 means everyone, a set ForceRecord also passes, 0 otherwise
	 /// means no one, and other text is a comma list matched exactly against the player id, so
	 /// 12,57 admits player 57 but not 5; with no player data it passes. Then All admits any type,
	 /// else the type name must occur in the allowed text as a substring.
	 /// </summary>
	 public static bool IsAllowed(LogType eLogType)
	 {
		if (WebServiceHandler.GetInstance() == null || WebServiceHandler.GetInstance().m_ServerDefs == null  )
		{
			return false;
		}
		if(WebServiceHandler.GetInstance().m_ServerDefs.GetErrorLogSyncFrequency() < 0)
		{
			return false;
		}

		bool bPassedThrough = false;
		bool bHavePlayerToCheck = false;
 
		string sSyncType = WebServiceHandler.GetInstance().m_ServerDefs.GetErrorLogSyncTypeAllowed();
		string sUsersIDs = WebServiceHandler.GetInstance().m_ServerDefs.GetErrorLogSyncTarget();

		if 	(sUsersIDs == "-1")
		{
			bHavePlayerToCheck = true;
		} else if(ForceRecord) {
			bHavePlayerToCheck = true;
		}
		else if(sUsersIDs != "0")
		{
			int PlayerId = -1;
			if (Player.GetInstance() != null && Player.GetInstance().GetData() != null)
			{
				PlayerId = Player.GetInstance().GetData().GetId();
				string[] sPlayerIDsList =sUsersIDs.Split(',');
				foreach(string sID in sPlayerIDsList)
				{
					if(sID== PlayerId.ToString())
						bHavePlayerToCheck = true;
				}
			}
			else
			{
				bHavePlayerToCheck = true; //When the user is not connected we don't have any ID to check
			}
		}
		
		if(bHavePlayerToCheck)
		{
			if(sSyncType == "All")
			{
				bPassedThrough = true;
			}
			else if(sSyncType.Contains(eLogType.ToString()))
			{
				bPassedThrough = true;
			}
			
			if(bPassedThrough)
			{			
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// LogType here is UnityEngine's enum, since this class does not derive from Defs.
	/// </summary>
	private static void HandleException(string condition, string stackTrace, LogType type ) 
	{

		if(IsAllowed( type))
		{

			Append(condition, stackTrace, type);
		}
	}
	//LOGICS

	public static string 	LogTxt
	{
		get{return PlayerPrefs.GetString("ErrorExceptionHandler_Log", string.Empty);}
		set { PlayerPrefs.SetString("ErrorExceptionHandler_Log", value); }
	}

	static int LogTxtCounter
	{
		get{return PlayerPrefs.GetInt("ErrorExceptionHandler_LogCount", 0);}
		set { PlayerPrefs.SetInt("ErrorExceptionHandler_LogCount", value); }
	}

	public static bool ForceRecord
	{
	get{return PlayerPrefs.GetInt("ErrorExceptionHandler_ForceRecord", 0) > 0;}
	set { PlayerPrefs.SetInt("ErrorExceptionHandler_ForceRecord", value?1:0); } 
	}


	/// <summary>
	/// Drops a Log message with a null trace and any message with an empty trace; other entries get
	/// the local time and type name.
	/// </summary>
	public static void Append(string condition, string stackTrace, LogType type)
	{
		if((type == LogType.Log &&  stackTrace == null) || stackTrace == string.Empty || stackTrace==string.Empty)
		{
			return;
		}

		string sEntry =  System.DateTime.Now.ToString() + " - " +
						"type[" + type + "] "+
									"cond[" + condition + "] " +
						"stack: " + stackTrace;
		
		Append(sEntry);
	}

	public static void AppendLog(string stackTrace)
	{
		if (stackTrace == null || stackTrace == string.Empty || stackTrace == string.Empty)
		{
			return;
		}

		string sEntry = ">> " + stackTrace;

		Append(sEntry);
	}

	static private void Append(string sText)
	{
		LogTxtCounter ++;
		LogTxt += sText + "<br><br>";
	}

	/// <summary>
	/// True once the stored count reaches the server's sync frequency, e.g. 5 entries against a
	/// frequency of 5.
	/// </summary>
	static bool HaveEnoughLog()
	{
		if (WebServiceHandler.GetInstance() == null  || WebServiceHandler.GetInstance().m_ServerDefs == null )
		{
			return false;
		}

		if(LogTxtCounter >= WebServiceHandler.GetInstance().m_ServerDefs.GetErrorLogSyncFrequency())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The buffer is cleared right after sending or scheduling; the coroutine holds its own
	/// reference to the text in sToSave, so clearing does not lose it.
	/// </summary>
	static void Save()
	{
		bool bPassedThrough =true;
		string sToSave = LogTxt;

		if(bPassedThrough)
		{
			if(CanSendIt())
			{
				Send(sToSave);
			}
			else
			{
				Scheduler.Execute(ProcessMessage(sToSave));
			}
		}

		LogTxt = string.Empty;
		LogTxtCounter = 0;

	}

	public static bool Record ()
	{
		ForceRecord = !ForceRecord;
		return ForceRecord;
	}

	public static void SendLog()
	{
		string sData = ("CHATSENT> ForceRecord["+ForceRecord+"] LogTxtCounter["+LogTxtCounter+"]\n" + LogTxt);

		Send(sData);

		LogTxt = string.Empty;
		LogTxtCounter=0;

	}


	static IEnumerator ProcessMessage(string sLog)
	{

		while(!CanSendIt())
		{
			yield return null;
		}

		Send(sLog);
	}


	static void Send(string sLog)
	{			
		WebServiceHandler.GetInstance().StoreLog(Defs.LogType.ErrorLog, "Unhandled Exception", Player.GetInstance().GetData().GetId().ToString(), sLog, null);
	}

	static bool CanSendIt()
	{
		if 	(!WebServiceHandler.HasInstance() ||  
			 !Player.HasInstance() || 
			 Player.GetInstance().GetData() == null)
		{
			return false;
		}
		return true;
	}
}

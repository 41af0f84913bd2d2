/*
 * Loads a set of game data text files from a copy saved on the device, from the server, or from
 * text bundled under Resources. Download is the coroutine entry point. It resets the state, loads
 * the saved copies, and sends one config request for each file that still needs data. It then
 * polls until every request has answered and applies the results. When the server is not used, or
 * a file ended with no data at all, LoadFromBinary fills the files that are still unloaded. Each
 * DynamicFile holds one file's text, where that text came from, and the download flags that the
 * server callbacks set and the polling reads. OnFileLoaded passes language and bad-word data to
 * the code that uses them.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DefineInFile("XmlDownloader")]
public class GameDataDownloaderClass
{
	const string RESOURCES_PATH = "GameSettings/";

	/// <summary>
	/// Only the entries of the constructor's pDynamicFile whose m_eFile is among the files to
	/// download, kept in pDynamicFile's order.
	/// </summary>
	List<DynamicFile>			m_pDynamicFile = null;
	GameDataDownloader.FILES[]	m_vFilesToDownload = null;
	bool						m_bDownloadComplete = false;

	/// <summary>
	/// Starts true on each run. Only ProcessDataLoad2 or ProcessDataLoad set it false, when a file
	/// got no data and had nothing loaded before.
	/// </summary>
	bool						m_bDownloadSuccess = true;
	int							m_iDownloadProgress = 0;
	int							m_iDownloadTotal = 1;

	int							m_iCurrentAttempt = 0;
	float						m_fDownloadStartTime = 0;

	/// <summary>
	/// bTarget is a flag, so a file listed twice in vFilesToDownload still adds its DynamicFile
	/// once. Two DynamicFiles for the same file are both kept.
	/// </summary>
	public GameDataDownloaderClass(GameDataDownloader.FILES[] vFilesToDownload, DynamicFile[] pDynamicFile)
	{
		m_vFilesToDownload	= vFilesToDownload;
		m_pDynamicFile		= new List<DynamicFile>();
		foreach(DynamicFile df in pDynamicFile)
		{
			bool bTarget = false;
			foreach(GameDataDownloader.FILES eFile in vFilesToDownload)
			{
				if (eFile == df.m_eFile)
					bTarget = true;
			}
			if(bTarget)
				m_pDynamicFile.Add(df);
		}
	}
	public bool DownloadSuccess
	{
		get{return m_bDownloadSuccess;}
		set{m_bDownloadSuccess=value;}
	}
	public bool DownloadComplete
	{
		get{return m_bDownloadComplete;}
		set{m_bDownloadComplete=value;}
	}

	//====================================================
	//	Init/Event Handler
	//====================================================
	void OnDownloadStarted()
	{
		// Runs at the start of every Download, so flags and counters left by an earlier run do not
		// carry over.
		GameDataReader.ClearCache();
		m_fDownloadStartTime = Time.realtimeSinceStartup;

		m_bDownloadComplete = false;
		m_bDownloadSuccess	= true;
		m_iDownloadProgress = 0;
		m_iCurrentAttempt	= 0;
		m_iDownloadTotal	= 1;
	}
	void OnDownloadFinished()
	{
		// The flag is set before the event fires, so listeners of OnFileDownloadFinish already see
		// DownloadComplete as true.
		m_bDownloadComplete	= true;
		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnFileDownloadFinish, "xml");
	}


	void OnLoadText(IObjectToLoad loadedObj)
	{
	}
	void OnFailDownload(IObjectToLoad loadedObj)
	{
		Debug.LogError("internal OnFailDownload");
	}

	/// <summary>
	/// Server callback for one RequestConfigFile call. The response names its file, so matching
	/// goes by m_sFullFileName and not by the order of the requests. When passed is not 1 no entry
	/// is marked complete; the request's own callback in PrepareDataLoad2 marks that file failed.
	/// </summary>
	public void OnDataDownloadResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		if (passed == 1)
		{
			// A successful response carries result.content, the file's text, and result.file, the
			// full name it is matched against.
			JsonObjectHelper json = new JsonObjectHelper(resultJson.GetHastable("result"));
			string data = json.GetString("content");
			string fileName = json.GetString("file");
			// Every entry with that full name gets the data, not just the first.
			for (int i = 0; i < m_pDynamicFile.Count; ++i)
			{
				DynamicFile df = m_pDynamicFile[i];
				if (df.m_sFullFileName == fileName)
				{
					// ProcessDownload2 polls this flag to know that the request for this file has
					// ended.
					df.m_bDownloadCompleted = true;
					df.m_sFileData = data;

					// Sets the load type to Server, marks the file loaded and saves it to the
					// device. ProcessDataLoad2 later applies the same text once more.
					df.SetServerData(data);
				}
			}
		}
		else
		{
			Debug.LogError(string.Format("OnDataDownloadResponse act[{0}] result[{1}]", act, result));
		}
	}


	public IEnumerator Download(MonoBehaviour pMono, bool bLoadFromServer)
	{
		OnDownloadStarted();
		bool bLoaded = false;

		if(bLoadFromServer)
		{
			if(HasValidDownlaodPath())
			{
                // yield break leaves before OnDownloadFinished, so DownloadComplete stays false
                // and no bundled data is loaded.
                if (m_vFilesToDownload == null || m_vFilesToDownload.Length <= 0)
                {
                    Debug.LogError("Has no files to download..");
                    yield break;
                }

				string sBuff = string.Empty;
                foreach(GameDataDownloader.FILES file in m_vFilesToDownload)
					sBuff += "[" + file + "] ";
				string sRoot = GetDownloadPath();
				
				// Saved copies load first. A file that loaded from its saved copy is loaded, saved
				// and not Binary, so PrepareDataLoad2 does not request it.
				TryLoadLocalFiles();

				List<DynamicFile> vXmlsToDownload = PrepareDataLoad2(sRoot);

				// The start event fires only when at least one request was sent.
				if (vXmlsToDownload != null && vXmlsToDownload.Count > 0)
					RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnFileDownloadStart, "xml");

				yield return null;

				yield return pMono.StartCoroutine(ProcessDownload2(vXmlsToDownload));
				// Receives m_bDownloadSuccess, which is false only if some requested file got no
				// server data and had no saved copy loaded.
				bLoaded = ProcessDataLoad2(vXmlsToDownload);

				yield return null;
			}
			else
			{
				Debug.LogError("Provided Download path is not right.. should be downloaded locally");
			}
		}
		// Reached when server loading is off, the path is "none", or a download left a file with
		// no data. Only files with m_bLoaded false are filled here.
		if(!bLoaded)
			LoadFromBinary();

		OnDownloadFinished();
	}


	/// <summary>
	/// For each requested file it takes the last matching DynamicFile. A load counts only if
	/// LoadBinaryData changed the load type to Binary; otherwise the file's dump is logged.
	/// </summary>
	void LoadFromBinary()
	{
		string sBuff = string.Empty;

		foreach(GameDataDownloader.FILES eFile in m_vFilesToDownload)
		{
			DynamicFile pDf = null;
			foreach(DynamicFile df in m_pDynamicFile)
			{
				if(eFile == df.m_eFile)
					pDf = df;
			}
			if(pDf!=null && pDf.m_bLoaded==false)
			{
				pDf.LoadBinaryData();
				if(pDf.LoadedType == DynamicFile.LoadType.Binary)
				{
					OnFileLoaded(pDf);
					sBuff += "\nfile [" + eFile + "]";
				}
				else
					Debug.LogError("Invalid data file[" + pDf.m_sFileName + "] Dump: " + pDf.Dump());
			}
		}
	}

	void OnFileLoaded(DynamicFile pDynamicFile)
	{
		// The file kinds are compared by name. Language text goes to Lokaki and the bad-word list
		// goes to NameValidator.
		if (pDynamicFile.m_eFile.ToString() == GameDataDownloader.FILES.Lokakit.ToString())
			Lokaki.SetLanguageDatabase(pDynamicFile.m_sFileData);

		if(pDynamicFile.m_eFile == GameDataDownloader.FILES.BadWords)
		{
			NameValidator.RegisterBadwords(pDynamicFile.m_sFileData);
		}
	}


	/// <summary>
	/// Only files marked as saved are read. When a saved copy is invalid, the text is set to empty,
	/// so HasValidData is false afterwards.
	/// </summary>
	void TryLoadLocalFiles()
	{
        string sBuff = string.Empty;
		for(int i=0;i<m_pDynamicFile.Count;++i)
		{
			DynamicFile pDf = m_pDynamicFile[i];
			if(pDf.m_bSaved)
			{
				pDf.LoadStoredData();
				if(pDf.LoadedType == DynamicFile.LoadType.Stored)
				{
					OnFileLoaded(pDf);
					sBuff += "\n==> Successfully Loaded file[" + pDf.m_sFullSaveFileName + "] date[" + pDf.m_sChangeDate + "]";
				}
				else
					pDf.m_sFileData	= string.Empty;
			}
		}
	}


	/// <summary>
	/// Polls once per frame until every file in the list has m_bDownloadCompleted or m_bDownloadFailed set. The scan
	/// stops at the first file that is not done, so m_iDownloadProgress counts leading completed
	/// files, not all completed ones. With an empty list it finishes on the first check. A null
	/// list throws.
	/// </summary>
	protected IEnumerator ProcessDownload2(List<DynamicFile> vXmlsToDownload)
	{
		bool bAllFilesDone	= false;
		
		while(bAllFilesDone==false)
		{
			m_iDownloadProgress = 0;
			bAllFilesDone		= false;
			for (int i=0;i<vXmlsToDownload.Count;++i)
			{
				if (vXmlsToDownload[i].m_bDownloadCompleted || vXmlsToDownload[i].m_bDownloadFailed)
				{
					m_iDownloadProgress++;
				}
				else
				{
					bAllFilesDone = false;
					break;
				}
			}

			// Example: with three files, the first done and the second pending, progress is 1 and
			// the loop waits a frame. A failed file counts as done.
			if(m_iDownloadProgress == vXmlsToDownload.Count)
			{
				bAllFilesDone = true;
				break;
			}

			yield return null;
		}
	}
	/// <summary>
	/// Polls the TextToDownload state of each file. Loading, or any state other than DoneSuccess or
	/// DoneError, stops the scan for this frame. DoneError calls OnFailDownload each time it is
	/// scanned, but it neither blocks completion nor adds to progress.
	/// </summary>
	protected IEnumerator ProcessDownload(List<DynamicFile> vXmlsToDownload)
	{
		bool bAllFilesDone	= false;
		
		while(bAllFilesDone==false)
		{
			m_iDownloadProgress = 0;
			bAllFilesDone		= true;
			for(int i=0;i<vXmlsToDownload.Count;++i)
			{
				if(vXmlsToDownload[i].m_dlText.GetLoadState()==UtilityWWW.LOAD_STATE.Loading)
				{
					bAllFilesDone	= false;
					break;
				}
				else if(vXmlsToDownload[i].m_dlText.GetLoadState()==UtilityWWW.LOAD_STATE.DoneError)
				{
					OnFailDownload(vXmlsToDownload[i].m_dlText);
				}
				else if(vXmlsToDownload[i].m_dlText.GetLoadState()!=UtilityWWW.LOAD_STATE.DoneSuccess)
				{
					bAllFilesDone	= false;
					break;
				}
				else
					m_iDownloadProgress++;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Picks the same files as PrepareDataLoad2, but queues a UtilityWWW text download at sRoot
	/// plus the full name plus "?ci=" and the version info.
	/// </summary>
	protected List<DynamicFile> PrepareDataLoad(string sRoot)
	{
		if(m_pDynamicFile==null || m_pDynamicFile.Count<=0) return null;
		
		string sBuff					= string.Empty;
		List<DynamicFile> vXmlsToDownload = new List<DynamicFile>();
		for(int i=0;i<m_pDynamicFile.Count;++i)
		{
			DynamicFile df = m_pDynamicFile[i];
			if(df.m_bLoaded==false || df.m_bSaved==false || df.LoadedType==DynamicFile.LoadType.Binary)
			{
				string sUrl = sRoot + df.m_sFullFileName + "?ci=" + WebServiceScript.GetInstance().VersionInfo;
				df.m_dlText = new TextToDownload(OnLoadText, sUrl);
				UtilityWWW.AddToList(df.m_dlText);
				vXmlsToDownload.Add(df);
				sBuff += "\n[" + df.m_sFullFileName + "]  date[" + df.m_sChangeDate + "] sUrl[" + sUrl + "]";
			}
		}
		return vXmlsToDownload;
	}
	/// <summary>
	/// A file is requested when it is not loaded, was not saved, or holds only bundled data. Each
	/// request's callback sets the failed flag itself.
	/// </summary>
	protected List<DynamicFile> PrepareDataLoad2(string sRoot)
	{
		if (m_pDynamicFile == null || m_pDynamicFile.Count <= 0) return null;

		string sBuff = string.Empty;
		List<DynamicFile> vXmlsToDownload = new List<DynamicFile>();
		for (int i = 0; i < m_pDynamicFile.Count; ++i)
		{
			DynamicFile df = m_pDynamicFile[i];
			if (df.m_bLoaded == false || df.m_bSaved == false || df.LoadedType == DynamicFile.LoadType.Binary)
			{
				// Cleared before the request, so a failure from an earlier run cannot end the
				// polling early.
				df.m_bDownloadFailed = false;
				vXmlsToDownload.Add(df);
				// df is declared inside the loop, so each callback flags its own file.
				WebServiceHandler.GetInstance().RequestConfigFile(df.m_sFullFileName, (passed, act, result, resultJson) =>
				{
					OnDataDownloadResponse(passed, act, result, resultJson);
					if (passed != 1)
						df.m_bDownloadFailed = true;
				});
			}
		}

		return vXmlsToDownload;
	}

	/// <summary>
	/// Each completed file gets its text set and saved again, then goes to OnFileLoaded. For any
	/// other file an error is logged, and success becomes false only if the file had nothing loaded
	/// before.
	/// </summary>
	protected bool ProcessDataLoad2(List<DynamicFile> vXmlsToDownload)
	{
		for(int i=0;i<vXmlsToDownload.Count;++i)
		{
			DynamicFile df	= vXmlsToDownload[i];
			bool bLoaded	= false;
			if(df.m_bDownloadCompleted)
			{
				string sData	= df.m_sFileData;
				bLoaded			= true;

				df.SetServerData(sData);

				OnFileLoaded(df);
			}
			
			if(bLoaded==false)
			{
				if(df.m_bLoaded==false)
				{
					m_bDownloadSuccess = false;
				}
				Debug.LogError("Download Failed [" + df.m_sFullFileName + "] " + df.m_sFileData);
			}
		}
		return m_bDownloadSuccess;
	}
	
	/// <summary>
	/// Reads the text from m_dlText. A text that ends with "ERROR_NO_DATA" gives a warning and
	/// counts as not loaded.
	/// </summary>
	protected bool ProcessDataLoad(List<DynamicFile> vXmlsToDownload)
	{
		for(int i=0;i<vXmlsToDownload.Count;++i)
		{
			DynamicFile df	= vXmlsToDownload[i];
			bool bLoaded	= false;
			if(df.m_dlText.GetLoadState()==UtilityWWW.LOAD_STATE.DoneSuccess)
			{
				string sData = (string)df.m_dlText.GetTarget();
				if(sData.EndsWith("ERROR_NO_DATA"))
				{
					Debug.LogWarning("No Data: " + df.m_sFileName);
				}
				else
				{
					bLoaded	= true;
					df.SetServerData(sData);
					OnFileLoaded(df);
				}
			}
			
			if(bLoaded==false)
			{
				if(df.m_bLoaded==false)
				{
					m_bDownloadSuccess = false;
				}
				Debug.LogError("Download Failed [" + df.m_sFullFileName + "] " + df.m_dlText.GetLoadState());
			}
		}
		return m_bDownloadSuccess;
	}
	
	
	/// <summary>
	/// Returns the text of the TextAsset at that Resources path, or null when there is none.
	/// </summary>
	public static string GetLocalFile(string sFullPathName)
	{
		TextAsset txt = (TextAsset)Resources.Load(sFullPathName, typeof(TextAsset));
		if(txt!=null)
			return txt.ToString();
		return null;
	}
	



	/// <summary>
	/// A server URL of "none" means that no server download is possible.
	/// </summary>
	bool HasValidDownlaodPath()
	{
		return WebServiceScript.GetInstance().GetServerUrl()!="none";
	}
	string GetDownloadPath()
	{
		int iUserID = Player.GetInstance().GetData().GetId();
		// The URL is the server URL, then "downloadConfig/", then CTag and a trailing slash.
		string sUrl = WebServiceScript.GetInstance().GetServerUrl() + "downloadConfig/"+WebServiceScript.GetInstance().CTag+"/";
		return sUrl;
	}	
	
	public static bool IsValidDownlodedData(string sData)
	{
		// Text is valid when it is non-null, non-empty, and not exactly "ERROR_NO_DATA".
		return sData != null && sData != string.Empty && sData != "ERROR_NO_DATA";
	}

	[System.Diagnostics.Conditional("DEBUG")] private static void Log (string sStr) {WW.debug.log(WW.debug.cat.DATA, ">>" + sStr);}
}



/// <summary>
/// The state of one game data file. LoadType records whether m_sFileData came from the bundled
/// text, the saved copy, or the server.
/// </summary>
public class DynamicFile
{
	/// <summary>
	/// Set by CheckChangeDate when the saved date matches, and cleared when the saved copy turns
	/// out invalid.
	/// </summary>
	public bool		m_bSaved			= false;
	public string	m_sFileName			= null;
	public string	m_sFullFileName		= null;
	public string	m_sFullSaveFileName	= null;
	public bool		m_bLoaded			= false;

	public bool		m_bIdUpdated		= false;

	public string	m_sFileData			= null;
	public string	m_sChangeDate		= null;
	public TextToDownload m_dlText		= null;


	public enum LoadType
	{
		None	= 0,
		Binary	= 1,
		Stored	= 2,
		Server	= 3,
	}

	private LoadType					m_eLoadType;

	public GameDataDownloader.FILES		m_eFile				= GameDataDownloader.FILES.None;
	public bool							m_bLoadLocally		= false;

	public bool							m_bUseServerFiles	= false;
	bool								m_bLoadFromBynary	= false;

	public bool							m_bDownloadCompleted= false;
	public bool							m_bDownloadFailed	= false;

	/// <summary>
	/// Names come from the enum value: for BadWords, m_sFileName is "BadWords" and the save file is
	/// "BadWords.dat". The text starts empty, so HasValidData is false until data is set.
	/// </summary>
	public DynamicFile(GameDataDownloader.FILES eDlFile, bool bUseServerFiles)
	{
		m_eFile				= eDlFile;
		m_bUseServerFiles	= bUseServerFiles;
		m_sFileName			= m_eFile.ToString();
		m_sFullFileName		= GameDataDownloaderFileExtension.GetFullName(m_eFile);
		m_sFullSaveFileName	= MakeSaveFileName(m_eFile.ToString());
		m_bLoaded			= false;
		m_sFileData			= string.Empty;
		m_dlText			= null;
		m_sChangeDate		= null;
	}

	public LoadType LoadedType
	{
		get { return m_eLoadType; }
		set { m_eLoadType = value; }
	}

	public string Dump()
	{
		string sDump = ("DUMP File[" + m_eFile + "]\n" +
						"bSaved[" + m_bSaved + "]\n" +
						"sFileName[" + m_sFileName + "]\n" +
						"sFullFileName[" + m_sFullFileName + "]\n" +
						"bLoaded[" + m_bLoaded + "]\n" +
						"m_sChangeDate[" + m_sChangeDate + "]\n" +
						"m_eLoadType[" + m_eLoadType + "]\n" +
						"sData[" + m_sFileData + "]"
						);
		return sDump;
	}


	//====================================================
	//			Handle dates
	//====================================================
	public void SetChangeDate(string sChangeDate)
	{
		// The date is stored even when empty. Save later writes it to PlayerPrefs, and
		// CheckChangeDate compares against it.
		m_sChangeDate = sChangeDate;
		if (sChangeDate == null || sChangeDate == string.Empty)
			Debug.LogError("[" + m_eFile + "] MUST include the change time on SERVER side");
	}

	//====================================================
	//			Handle File Data
	//====================================================
	public static string MakeSaveFileName(string sFileName)				{ return sFileName+".dat"; }
	public bool HasValidData()											{ return IsValidDownlodedData(m_sFileData); }
	public string GetFileData()											{ return m_sFileData; }


	public void SetServerData(string sData)
	{
		// The order matters: Save writes the current m_sFileData and m_sChangeDate, so the data
		// must be set first.
		m_eLoadType = LoadType.Server;
		SetData(sData);
		Save();
	}

	public void SetData(string sData)
	{
		m_sFileData	= sData;
		m_bLoaded	= true;
	}

	/// <summary>
	/// For example, "DynFileBadWords". It is the PlayerPrefs key that holds the saved date.
	/// </summary>
	public string GetSavePefKey()
	{
		return "DynFile" + m_sFileName;
	}

	/// <summary>
	/// In server mode it tries the saved copy first. The bundled text is loaded only if the data is
	/// still invalid after that.
	/// </summary>
	public void LoadAnyWheyProtein()
	{
		if(GameDataDownloader.LoadsFromServer())
		{
			if(!HasValidData()){ LoadStoredData(); }
		}
		
		if(!HasValidData()){ LoadBinaryData(); }
	}
	//====================================================
	//	Load Stored Data
	//====================================================
	public void LoadStoredData()
	{
		// On invalid text it only clears m_bSaved. The existing data and load type stay as they
		// were.
		string sData = FileManager.LoadFile(m_sFullSaveFileName);
		if(IsValidDownlodedData(sData))
		{
			m_eLoadType = LoadType.Stored;
			SetData(sData);
		}
		else
			m_bSaved = false;
	}

	public void LoadBinaryData()
	{
		// If the asset is missing or its text is invalid, nothing changes. Callers check
		// LoadedType to see whether the load worked.
		TextAsset txt = (TextAsset)Resources.Load(m_eFile.GetFullPathName(false), typeof(TextAsset));
		if (txt != null)
		{
			string sData = txt.ToString();
			if(IsValidDownlodedData(sData))
			{
				m_eLoadType = LoadType.Binary;
				SetData(sData);
			}
		}
	}

	//====================================================
	//	Save To Device
	//====================================================
	public void Save()
	{
		FileManager.SaveFile(m_sFullSaveFileName, m_sFileData);
		// The date goes under the file's key, so a later CheckChangeDate treats this copy as
		// current.
		PlayerPrefs.SetString(GetSavePefKey(), m_sChangeDate);
	}

	/// <summary>
	/// The saved flag is true only when the stored date is longer than two characters and equals
	/// m_sChangeDate. A stored value of two characters or fewer counts as absent.
	/// </summary>
	public void CheckChangeDate()
	{
		string sDate	= PlayerPrefs.GetString(GetSavePefKey(), string.Empty);
		bool bExist		= sDate.Length>2;
		bool bSame		= sDate==m_sChangeDate;
		if(bExist==false || bSame==false)
		{
			m_bSaved = false;
		}
		else
		{
			m_bSaved = true;
		}
	}

	//====================================================
	//			Static
	//====================================================
	public static bool IsValidDownlodedData(string sData)
	{
		return sData != null && sData != string.Empty && sData != "ERROR_NO_DATA";
	}
}

/*
 * Records one timed job on a building: its task type, start time in ticks, spent gold and elixir,
 * running and paused state, and a list of detail tables whose first entry holds the total
 * duration. It serializes to a Hashtable encoded by MiniJSON and loads from server-style keys
 * through FromJsonObject. A task carries two ids: the server id, "-1" until one is assigned, and a
 * client id drawn from a saved counter by ApplyNewId. Setting the task running or flagging a push
 * notification restamps the requested time with the server clock.
 */
using System.Collections.Generic;
using System.Collections;

public class BuildingTask : IJsonObject {


	public BuildingTask(BaseBuilding pBuilding) {
		// The client id stays null until ApplyNewId, SetClientId or FromJsonObject sets it.
		m_sServerId = "-1";
		m_pBuilding = pBuilding;

	}

	public BuildingTask(BaseBuilding pBuilding, TASK_TYPE eTaskType): this (pBuilding){
		m_eTaskType = eTaskType;
	}
	
	/*
	 * IMPLEMENT INTERFACE
	*/
	public string ToJson() {
		System.Collections.Hashtable hashObj = ToJsonHashtable ();
		
		return MiniJSON.JsonEncode(hashObj);
	}
	
	public void FromJson(string sJson) {
		FromJsonObject(new JsonObjectHelper(sJson));
	}

	public virtual System.Collections.Hashtable ToJsonHashtable()
	{
		Hashtable pHashtable = new Hashtable ();
		
		pHashtable.Add("sBuildingId", this.m_pBuilding.GetBuildingId());
		pHashtable.Add("iRequestedTime", this.m_iRequestedTime.ToString());
		// GetDuration indexes the first task detail, so serializing needs at least one entry in
		// m_lTaskDetails.
		pHashtable.Add("iDuration", this.GetDuration().ToString());
		pHashtable.Add("eTaskType", this.m_eTaskType.ToString());
		pHashtable.Add("iSpentGold", this.m_iSpentGold.ToString());
		pHashtable.Add("iSpentElixir", this.m_iSpentElixir.ToString());
		pHashtable.Add("bRunning", this.m_bRunning.ToString());
		pHashtable.Add("bPaused", this.m_bPaused.ToString());
		pHashtable.Add("taskDetails", this.m_lTaskDetails.ToArray());
		
		pHashtable.Add("sServerId", this.m_sServerId);
		pHashtable.Add("sClientId", this.m_sClientId);
		return pHashtable; 
	}
	
	public virtual void FromJsonObject(JsonObjectHelper data)
	{
		if (data.IsInitialized() )
		{
			// requested_time arrives as date text parsed by Convert.ToDateTime under the current
			// culture, then stored as ticks like values passed to SetRequestedTime.
			System.DateTime pDate = System.Convert.ToDateTime(data.GetString("requested_time"));
			m_iRequestedTime = pDate.Ticks;

			m_eTaskType = data.GetEnum<TASK_TYPE>("e_task_type");
			m_iSpentGold = (EncodedInt)data.GetInt("spent_gold", -1);
			m_iSpentElixir = (EncodedInt)data.GetInt("spent_elixir", -1);
			m_bRunning = data.GetBool("running", false);
			m_bPaused = data.GetBool("paused", false);

			m_sServerId = data.GetString("id");
			// Loaded tasks get the client id "none" because the local counter did not issue them.
			m_sClientId = "none";

			// Each element of task_detail must be a Hashtable or the cast throws; entries are
			// appended, so loading twice into one task doubles the list.
			System.Collections.ArrayList arj = data.ToArray("task_detail");
			if (arj != null)
			{
				System.Collections.Hashtable[] hashtable1 = new System.Collections.Hashtable[arj.Count];
				for (int i = 0; i < arj.Count; i++)
				{
					hashtable1[i] = (System.Collections.Hashtable)arj[i];
				}
				
				m_lTaskDetails.AddRange(hashtable1);
			} 
			else
			{
				// Without the array the detail list keeps what it had; if that is empty,
				// GetDuration and ToJsonHashtable will throw later.
				UnityEngine.Debug.LogWarning("Couldnt Load json of 'taskDetails'! game will bug");
			}
		}
	}

	//Getters && setters
	public BaseBuilding GetBuilding()
	{
		return m_pBuilding;
	}
	public void SetRequestedTime(long iRequestedTime)
	{	
		m_iRequestedTime = iRequestedTime;
	}
	public long GetRequestedTime()
	{
		return m_iRequestedTime;
	}
	
	public void SetSpentGold(int iSpentGold)
	{
		this.m_iSpentGold = (EncodedInt)iSpentGold;
	}
	
	public int GetSpentGold()
	{
		return (int)m_iSpentGold;
	}
	
	public void SetSpentElixir(int iSpentElixir)
	{
		this.m_iSpentElixir = (EncodedInt)iSpentElixir;
	}
	
	public int GetSpentElixir()
	{
		return (int)m_iSpentElixir;
	}

	public void SetServerId(string sServerId)
	{
		this.m_sServerId = sServerId;
	}

	public string GetServerId()
	{
		return m_sServerId;
	}

	public void SetClientId(string sClientId)
	{
		this.m_sClientId = sClientId;
	}

	public string GetClientId()
	{
		return m_sClientId;
	}

	public void SetRunning(bool bRunning)
	{
		this.m_bRunning = bRunning;
		// Only switching on restamps the time; switching off keeps the old start time.
		if (bRunning)
		{
			//If it is running, we need to refresh the timestamp
			this.SetRequestedTime( DorvenexUtility.GetServerTime() ); 
		}
	}

	public bool IsRunning()
	{
		return m_bRunning;
	}

	public void SetPushNotification(bool pHasPushNotification)
	{
		this.m_hasPushNotification = pHasPushNotification;
		if (pHasPushNotification)
		{
			this.SetRequestedTime( DorvenexUtility.GetServerTime() ); 
		}
	}
	
	public bool hasPushNotification() 
	{
		return m_hasPushNotification;
	}
	

	/// <summary>
	/// Hands out the saved counter value as this task's client id and stores the next value, e.g.
	/// counter 41 gives id "41" and saves 42.
	/// </summary>
	public  void ApplyNewId()
	{
		//We assign an id to identify the task to the caller (SyncServer)
		int iTaskId = DorvenexGameSaver.GetBuildingTaskId();
		
		m_sClientId = iTaskId.ToString();
		
		++iTaskId;
		
		DorvenexGameSaver.SetBuildingTaskId(iTaskId);
	}

	public List<Hashtable> GetTaskDetails()
	{
		return m_lTaskDetails;
	}

	public TASK_TYPE GetTaskType()
	{
		return m_eTaskType;
	}

	//Accessors

	public long GetDuration()
	{
		// Reads iTotalDuration from the first detail table and parses its text as a long; a
		// missing key or unparseable text gives -1, e.g. "3600" gives 3600 and "1h" gives -1. An
		// empty list throws instead.
		long v;
		object value = m_lTaskDetails[0]["iTotalDuration"];
		if (value != null)
		{

			if (!long.TryParse(value.ToString(), out v))
			{
				v = -1;
			}
		}
		else
		{
			v = -1;
		}

		return v;
	}

	//Protected methods and attributes
	protected BaseBuilding m_pBuilding;
	protected long m_iRequestedTime;
	protected TASK_TYPE m_eTaskType;
	protected EncodedInt m_iSpentGold;
	protected EncodedInt m_iSpentElixir;
	protected bool m_bRunning;
	/// <summary>
	/// m_bPaused has no getter or setter here; it is only loaded and written back.
	/// </summary>
	protected bool m_bPaused;
	/// <summary>
	/// Not part of the JSON, so a task rebuilt from JSON starts with it false.
	/// </summary>
	protected bool m_hasPushNotification;
	protected string m_sServerId;
	protected string m_sClientId;
	
	protected readonly List<Hashtable> m_lTaskDetails = new List<Hashtable>(); 
}

/// <summary>
/// Holds a building record parsed from JSON, keeping the whole parsed table plus its "id" string.
/// ToJson re-encodes that stored table as is. Uninitialized data leaves both fields unchanged.
/// </summary>
public class GhostBuilding : IJsonObject {
	protected string m_sBuildingId;
	protected System.Collections.Hashtable m_pSourceData;
	
	public GhostBuilding()
	{
	}
	
	public string ToJson() {
		return MiniJSON.JsonEncode(ToJsonHashtable());
	}

	public void FromJson( string sJson )
	{
		FromJsonObject(new JsonObjectHelper(sJson));
	}

	public void FromJsonObject( JsonObjectHelper data )
	{
		if (data.IsInitialized())
		{			
			m_pSourceData = data.ToHashtable();
			
			m_sBuildingId = data.GetString("id", null);
		}
	}

	public System.Collections.Hashtable ToJsonHashtable()
	{
		return m_pSourceData;
	}
	
	public string GetBuildingId() 
	{
		return m_sBuildingId;
	}

}

using System.Collections;

/// <summary>
/// Base of the data types kept as JSON objects: a type fills ToJsonHashtable with its fields and
/// reads them back in FromJsonObject; ToJson and FromJson go through JsonObjectHelper.
/// </summary>
public class JsonObjectData : IJsonObject
{
	/// <summary>
	/// The object's fields by key (none here).
	/// </summary>
	public virtual Hashtable ToJsonHashtable()
	{
		return new Hashtable();
	}

	/// <summary>
	/// Reads the object's fields (none here).
	/// </summary>
	public virtual void FromJsonObject(JsonObjectHelper pData)
	{
	}

	public virtual string ToJson()
	{
		return JsonObjectHelper.Encode(ToJsonHashtable());
	}

	public virtual void FromJson(string sJson)
	{
		FromJsonObject(new JsonObjectHelper(sJson));
	}
}

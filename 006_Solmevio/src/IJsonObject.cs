/// <summary>
/// A type that writes itself to JSON text and reads itself back from it.
/// </summary>
public interface IJsonObject
{
	string ToJson();
	void FromJson(string sJson);
}

/// <summary>
/// The game's texts by id under another name: the same lookup as Lokaki.GetText.
/// </summary>
public class Briromex
{
	protected Briromex() { }

	public static string GetText(int iId)
	{
		return Lokaki.GetText(iId);
	}
}

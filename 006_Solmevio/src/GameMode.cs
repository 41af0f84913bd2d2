/// <summary>
/// The map a mode change goes to; NORMAL, the base map, is 0.
/// </summary>
public enum GameMode
{
	NORMAL = 0,
}

/// <summary>
/// The chat portraits of lines that no player's hero sends: event lines of the system, and
/// lines of a developer (ChatItemView). The name is the portrait's texture name.
/// </summary>
public enum ChatPortraitType
{
	SYSTEM,
	DEV
}

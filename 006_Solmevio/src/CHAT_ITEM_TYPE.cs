/// <summary>
/// Flags: a chat item is of one room (Public, Clan, Region, War) and may carry kinds (System,
/// Events, donations, objects, Admin), tested with Has. All is every room.
/// </summary>
[System.Flags]
public enum CHAT_ITEM_TYPE
{
	None			= 0,
	Public			= 1 << 0,
	Clan			= 1 << 1,
	Region			= 1 << 2,
	War				= 1 << 3,
	System			= 1 << 4,
	Events			= 1 << 5,
	DonateDef		= 1 << 6,
	DonateTroop		= 1 << 7,
	Clan_Object		= 1 << 8,
	Events_Object	= 1 << 9,
	Admin			= 1 << 10,

	All				= Public | Clan | Region | War,
}

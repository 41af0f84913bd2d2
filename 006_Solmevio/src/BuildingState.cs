/// <summary>
/// The life state of a building. Saves name it by member name ("READY"). BUILDING is the state
/// while it is under construction; CONSTRUCTION and onConstruct are its aliases.
/// </summary>
public enum BuildingState
{
	NOT_INITIALIZED,
	INEXISTENT,
	NOT_PLACED,
	PLACING,
	BUILDING,
	READY,
	DESTROYED,
	WAITFORTASKS,
	Inactive,
	DURING_UPGRADE,

	CONSTRUCTION	= BUILDING,
	onConstruct		= BUILDING,
}

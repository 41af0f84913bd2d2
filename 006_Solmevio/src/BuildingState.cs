/// <summary>
/// The life state of a building. Saves name it by member name ("READY"). INEXISTENT is the state
/// of a new building not placed yet (BaseBuilding.IsTryingToPlace), NOT_PLACED its alias; BUILDING
/// is the state while it is under construction, CONSTRUCTION and onConstruct its aliases.
/// </summary>
public enum BuildingState
{
	NOT_INITIALIZED,
	INEXISTENT,
	PLACING,
	BUILDING,
	READY,
	DESTROYED,
	WAITFORTASKS,
	Inactive,
	DURING_UPGRADE,

	NOT_PLACED		= INEXISTENT,
	CONSTRUCTION	= BUILDING,
	onConstruct		= BUILDING,
}

/// <summary>
/// The troops and units. Saves and the game data name them by member name; the compressed army
/// save writes the number. ENEMY_NAE is 0, the value of a field never set, and means "no unit";
/// NONE, ENEMY_NONE and NotUsed4 are its aliases. The skin tables of BaseEnemy and UnitModel are
/// indexed by the value and hold 18 rows, so the animated troops stay below 18; the names used by
/// UnitModel are aliases of the ones BaseEnemy uses for the same troop.
/// </summary>
public enum EnemyType
{
	ENEMY_NAE				= 0,
	NONE					= ENEMY_NAE,
	ENEMY_NONE				= ENEMY_NAE,
	NotUsed4				= ENEMY_NAE,

	ENEMY_BEETLE			= 1,
	ENEMY_MOSQUITO			= 2,
	ENEMY_SPIDER			= 3,
	ENEMY_TICK				= 4,
	ENEMY_TATU_BALL			= 5,
	ENEMY_THIEF				= 6,
	ENEMY_FIRE_BEETLE		= 7,
	ENEMY_SCARAB			= 8,
	ENEMY_BINITH			= 9,
	ENEMY_CAOLAN			= 10,
	ENEMY_TANKER			= 11,
	ENEMY_BIRD				= 12,
	ENEMY_HEALER			= 13,
	ENEMY_MANTIS			= 14,
	ENEMY_HERO				= 15,
	ENEMY_ANTHILL			= 16,
	ENEMY_WORKER			= 17,
	ENEMY_DEFENDER_MINION	= 18,
	ENEMY_DEFENDER_BOSS		= 19,

	ENEMY_ALIEN3			= ENEMY_THIEF,
	ENEMY_FLYALIEN3			= ENEMY_BINITH,
	ENEMY_METAL3			= ENEMY_CAOLAN,
	ENEMY_ROBOWEAPON		= ENEMY_TANKER,
	ENEMY_MMROBOTHIN		= ENEMY_BIRD,
	ENEMY_TOUWER_MUTANT21	= ENEMY_FIRE_BEETLE,
	ENEMY_ROBOT3			= ENEMY_HEALER,
}

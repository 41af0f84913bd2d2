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

	[LokakiID(11310)]
	ENEMY_BEETLE			= 1,
	[LokakiID(11311)]
	ENEMY_MOSQUITO			= 2,
	[LokakiID(11312)]
	ENEMY_SPIDER			= 3,
	[LokakiID(11313)]
	ENEMY_TICK				= 4,
	[LokakiID(11314)]
	ENEMY_TATU_BALL			= 5,
	[LokakiID(11315)]
	ENEMY_THIEF				= 6,
	[LokakiID(11316)]
	ENEMY_FIRE_BEETLE		= 7,
	[LokakiID(11317)]
	ENEMY_SCARAB			= 8,
	[LokakiID(11318)]
	ENEMY_BINITH			= 9,
	[LokakiID(11319)]
	ENEMY_CAOLAN			= 10,
	[LokakiID(11320)]
	ENEMY_TANKER			= 11,
	[LokakiID(11321)]
	ENEMY_BIRD				= 12,
	[LokakiID(11322)]
	ENEMY_HEALER			= 13,
	[LokakiID(11323)]
	ENEMY_MANTIS			= 14,
	[LokakiID(11324)]
	ENEMY_HERO				= 15,
	[LokakiID(11325)]
	ENEMY_ANTHILL			= 16,
	[LokakiID(11326)]
	ENEMY_WORKER			= 17,
	[LokakiID(11327)]
	ENEMY_DEFENDER_MINION	= 18,
	[LokakiID(11328)]
	ENEMY_DEFENDER_BOSS		= 19,

	[LokakiID(11315)]
	ENEMY_ALIEN3			= ENEMY_THIEF,
	[LokakiID(11318)]
	ENEMY_FLYALIEN3			= ENEMY_BINITH,
	[LokakiID(11319)]
	ENEMY_METAL3			= ENEMY_CAOLAN,
	[LokakiID(11320)]
	ENEMY_ROBOWEAPON		= ENEMY_TANKER,
	[LokakiID(11321)]
	ENEMY_MMROBOTHIN		= ENEMY_BIRD,
	[LokakiID(11316)]
	ENEMY_TOUWER_MUTANT21	= ENEMY_FIRE_BEETLE,
	[LokakiID(11322)]
	ENEMY_ROBOT3			= ENEMY_HEALER,
}

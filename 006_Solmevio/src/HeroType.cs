/// <summary>
/// The heroes. Saves and the game data name them by member name; the compressed army save writes
/// the number. NOT_DEFINED is -1, so an army entry without a hero reads back as "none", and every
/// real hero compares greater than NONE. The "none" names are all aliases of NOT_DEFINED.
/// HERO_INDEX_START is 0, the value of a hero field never set, and marks "no hero type set".
/// MaximumValue names the game data entry that holds the maximum of each attribute.
/// </summary>
public enum HeroType
{
	NOT_DEFINED			= -1,
	NONE				= NOT_DEFINED,
	None				= NOT_DEFINED,
	HERO_NONE			= NOT_DEFINED,
	UNKNOWN				= NOT_DEFINED,
	Undefined			= NOT_DEFINED,
	NotUsed1			= NOT_DEFINED,
	NotUsed8			= NOT_DEFINED,
	Generic				= NOT_DEFINED,

	HERO_INDEX_START	= 0,
	[LokakiID(11300)]
	HERO_MAXIMUS		= 1,
	[LokakiID(11301)]
	HERO_IRONLADY		= 2,
	[LokakiID(11302)]
	HERO_TESLA			= 3,
	[LokakiID(11303)]
	HERO_CHARGER		= 4,
	[LokakiID(11304)]
	HERO_STICKS			= 5,
	[LokakiID(11305)]
	HERO_BAD_TESLA		= 6,
	[LokakiID(11306)]
	HERO_StanceChanger	= 7,

	[LokakiID(11307)]
	AllHeroes			= 8,
	MaximumValue		= 9,
}

/// <summary>
/// The buildings, towers, traps and the models that stand for them. Saves and the game data name
/// them by member name. Undefined is 0, the value of a field never set; _NONE, None and UNDEFINED
/// are its aliases. The "Gun" members are the turret models of the towers of the same name.
/// </summary>
public enum BUILDING_TYPE
{
	Undefined				= 0,
	_NONE					= Undefined,
	None					= Undefined,
	UNDEFINED				= Undefined,

	[LokakiID(11340)]
	MainHall				= 1,
	[LokakiID(11341)]
	Barrier					= 2,
	[LokakiID(11342)]
	BarrierConnector		= 3,
	[LokakiID(11343)]
	ExtractorThorium		= 4,
	[LokakiID(11344)]
	WarehouseThorium		= 5,
	[LokakiID(11345)]
	ExtractorNano			= 6,
	[LokakiID(11346)]
	WarehouseNano			= 7,
	[LokakiID(11347)]
	NanoBotsFactory			= 8,
	[LokakiID(11348)]
	NanoBotsCamp			= 9,
	[LokakiID(11349)]
	ResearchCenter			= 10,
	[LokakiID(11350)]
	HeroesHall				= 11,
	[LokakiID(11351)]
	DefensorFactory			= 12,
	[LokakiID(11352)]
	StrongTower				= 13,
	[LokakiID(11353)]
	SpeedTower				= 14,
	[LokakiID(11354)]
	SplashTower				= 15,
	[LokakiID(11355)]
	ChainTower				= 16,
	[LokakiID(11356)]
	AntiAirTower			= 17,
	[LokakiID(11357)]
	GroundTrap				= 18,
	[LokakiID(11358)]
	AirTrap					= 19,
	[LokakiID(11359)]
	SlowTrap				= 20,
	[LokakiID(11360)]
	HeroHoldTrap			= 21,
	[LokakiID(11361)]
	Trash					= 22,
	[LokakiID(11362)]
	MainHallBoss			= 23,
	FakeDropArea			= 24,
	[LokakiID(11363)]
	DailyQuest				= 25,
	[LokakiID(11364)]
	Towers					= 26,

	StrongTowerGun			= 27,
	SpeedTowerGun			= 28,
	SplashTowerGun			= 29,
	ChainTowerGun			= 30,
	AntiAirTowerGun			= 31,

	DestroyedBuilding		= 32,
	ConstructionBuilding	= 33,
	LiquidThorium			= 34,
	LiquidNano				= 35,
}

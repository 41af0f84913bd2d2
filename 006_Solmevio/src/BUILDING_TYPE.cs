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

	MainHall				= 1,
	Barrier					= 2,
	BarrierConnector		= 3,
	ExtractorThorium		= 4,
	WarehouseThorium		= 5,
	ExtractorNano			= 6,
	WarehouseNano			= 7,
	NanoBotsFactory			= 8,
	NanoBotsCamp			= 9,
	ResearchCenter			= 10,
	HeroesHall				= 11,
	DefensorFactory			= 12,
	StrongTower				= 13,
	SpeedTower				= 14,
	SplashTower				= 15,
	ChainTower				= 16,
	AntiAirTower			= 17,
	GroundTrap				= 18,
	AirTrap					= 19,
	SlowTrap				= 20,
	HeroHoldTrap			= 21,
	Trash					= 22,
	MainHallBoss			= 23,
	FakeDropArea			= 24,
	DailyQuest				= 25,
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

/// <summary>
/// The kind of a power-up drop, as the server's "type" gives it.
/// </summary>
public enum EFFECT
{
	Health,
	Beetle,
	Cooldown,
	CrystalBonus,
	DoubleDamage,
	Haste,
	LadyFire,
	Mosquito,
	OilBonus,
	ThoriumBonus,
	RolyPoly,
	Spider,
	Thief,
	Tick,
}

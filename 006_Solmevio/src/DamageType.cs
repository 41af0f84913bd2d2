/// <summary>
/// Flags: one damage may carry several (NORMAL | STUN | SLOW) and is tested with Has. NONE is no
/// flag. TRUE and PURE are aliases of TRUE_DAMAGE, PHYSICAL2 of PHYSIC.
/// </summary>
[System.Flags]
public enum DamageType
{
	NONE				= 0,
	NORMAL				= 1 << 0,
	MAGIC				= 1 << 1,
	ICE					= 1 << 2,
	VENON				= 1 << 3,
	FIRE				= 1 << 4,
	CRITICAL			= 1 << 5,
	EVASION				= 1 << 6,
	BACKUP_07			= 1 << 7,
	THROW				= 1 << 8,
	SPLASH				= 1 << 9,
	INVISIBLE			= 1 << 10,
	SLOW				= 1 << 11,
	SLOW_ATTACK			= 1 << 12,
	STUN				= 1 << 13,
	ATTACK_BONUS		= 1 << 14,
	BY_DISTANCE			= 1 << 15,
	DASH				= 1 << 16,
	TRUE_DAMAGE			= 1 << 17,
	INFINITE_RANGE		= 1 << 18,
	GEOMETRIC_ATTACK	= 1 << 19,
	PHYSIC				= 1 << 20,
	EXPLOSIVE			= 1 << 21,
	ENEMIES				= 1 << 22,

	TRUE				= TRUE_DAMAGE,
	PURE				= TRUE_DAMAGE,
	PHYSICAL2			= PHYSIC,
}

/// <summary>
/// What made an attack (basic, skill, item) and, for the trap models, how the meshes move when an
/// enemy is detected. None is 0, the value of a trap model field never set. NORMAL_ATTACK is an
/// alias of BASIC_ATTACK, the hero's default last attack.
/// </summary>
public enum ATTACK_TYPE
{
	None			= 0,
	BASIC_ATTACK	= 1,
	SKILL_ATTACK	= 2,
	ITEM_ATTACK		= 3,
	ToAir			= 4,
	Levitate		= 5,
	FromGround		= 6,

	NORMAL_ATTACK	= BASIC_ATTACK,
}

/// <summary>
/// The sounds of a unit. The lower-case name is the suffix of the sound files
/// ("beetle-born1", "beetle-born2"...).
/// </summary>
public enum ENEMIES_SOUND_LIST
{
	BORN,
	SELECTED,
	DEATH,
	COMMAND,
	JUMP,
	MELEEATTACK,
	RANGEATTACK,
	RANGEATTACK_IMPACT,
	CONSTRUCTING,
	BUILDCOMPLETED,
}

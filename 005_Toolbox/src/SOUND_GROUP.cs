/// <summary>
/// The groups whose volume and on/off the player sets. Sfx/SFX and Music/MUSIC are the same group
/// under the two spellings the callers use. SOUND_GROUP_ALL is under the master setting only.
/// </summary>
public enum SOUND_GROUP
{
	Master			= 0,
	Sfx				= 1,
	SFX				= Sfx,
	Music			= 2,
	MUSIC			= Music,
	VOICES			= 3,
	SOUND_GROUP_ALL	= 4,
}

/// <summary>
/// Plain data record for one enemy sound: which sound and enemy type it belongs to, a maximum
/// count, its names, and a cooldown beside the last play time, which the constructor leaves at 0.
/// </summary>
public class UnitSound
{
    public ENEMIES_SOUND_LIST m_eSoundType;
    public EnemyType m_eEnemyType;
    public int m_iMax;
    public string m_sUnitTypeName;
    public string      m_sSoundName;
    public float       m_fLastPlay;
    public float       m_fSoundCooldown;

    public UnitSound(ENEMIES_SOUND_LIST eSoundType, EnemyType eEnemyType, int iMax, string sUnitTypeName, string sSoundName, float fSoundCooldown)
    {
        m_eSoundType    = eSoundType;
        m_eEnemyType    = eEnemyType;
        m_iMax          = iMax;
        m_sUnitTypeName = sUnitTypeName;
        m_sSoundName    = sSoundName;
        m_fSoundCooldown = fSoundCooldown;
    }
}

/*
 * Passive skill that turns every Nth hero attack into a special splash shot. Initialize builds the
 * effect pools once and hooks IncreaseShotCount to the hero's attack delegate. It then writes the
 * special bullets' damage and starts with the default bullets. IncreaseShotCount counts calls;
 * when the count reaches the level's limit, LoadSpecialBullet switches the hero's bullet and
 * muzzle pools to the special ones and sets splash to the skill range. On the next call,
 * LoadDefaultBulletPool switches them back and clears splash. m_shotCount and m_isLoaded carry
 * this cycle from one attack to the next.
 */
using UnityEngine;

public class SkillBlastShot : BaseSkill
{
	//Default attributes
	const string SHOT_SOUND = "ironlady-hero-blastshot";

	//Skill attributes
	EncodedInt m_iSkillShotLimitOnLevel;
	/// <summary>
	/// Splash multiplier as a fraction: bonus 02 divided by 100, so 50 becomes 0.5.
	/// </summary>
	EncodedFloat m_fSkillSplashPercentual;

	//Special Bullets
	SpawnPool m_specialBulletPool;
	SpawnPool m_defaultBulletPool;
	SpawnPool m_defaultMuzzlePool;
	SpawnPool m_specialMuzzlePool;

	/// <summary>
	/// Attacks counted since the last special load. Initialize sets it to 1, and LoadSpecialBullet
	/// resets it to 0.
	/// </summary>
	EncodedInt m_shotCount;
	/// <summary>
	/// True while the special bullet is loaded, so that the next IncreaseShotCount call restores
	/// the default bullets.
	/// </summary>
	bool m_isLoaded;
	float m_prevSplashRadius;

	#region implementation of parent
	public override void Initialize (BaseUnity pOwner)
	{
		base.Initialize (pOwner);
		
		if (!m_createdFXPool) {
			CreateFXPools ();
			LoadSounds(new string[]{SHOT_SOUND});
		}

		SetUseMode (SkillUseMode.Passive);
		m_shotCount = 1;
		SetBulletDamage ();
		// Removing before adding keeps IncreaseShotCount registered only once if Initialize runs
		// again.
		GetHero ().RemoveHeroAttackDelegate(IncreaseShotCount);
		GetHero ().AddOnHeroAttackDelegate(IncreaseShotCount);
		LoadDefaultBulletPool ();
		m_isLoaded = false;
	}

	public override SkillType GetSkillType ()
	{
		return SkillType.BLAST_SHOT;
	}

	#endregion
	#region virtual overrides

	void CreateFXPools ()
	{
		m_createdFXPool = true;
		base.CreateFXPools();
		//Explosion effect pool
		GameObject pTempObj = ResourceDefs.GetParticlesPrefab ("Hero02/FX_IronLady_BlastShotExplosion");
		
		// The explosion pool is not stored in a field; it is only attached under the parent.
		SpawnPool explosionPrefabPool = SpawnPool.Create (pTempObj, "FX_IronLady_BlastShotExplosionPool", true);

		//Special bullet particle effects pool
		pTempObj = ResourceDefs.GetParticlesPrefab ("Hero02/FX_IronLady_SpecialShotFlashEffect");
		
		m_specialMuzzlePool = SpawnPool.Create (pTempObj, "FX_IronLady_SpecialShotFlashEffectPool", true);
		
		//Special bullet pool
		m_specialBulletPool = PoolManager.GetInstance().GetPool<SpawnPool>("IronLadySpecialBulletPool");
		if (m_specialBulletPool == null)
		{
			pTempObj = ResourceDefs.GetBulletPrefab ("IronLadySpecialBullet");
			m_specialBulletPool = SpawnPool.Create(pTempObj, "IronLadySpecialBulletPool", true, 3);
		}

		AttachInParent(explosionPrefabPool.gameObject);
		AttachInParent(m_specialBulletPool.gameObject);
		AttachInParent(m_specialMuzzlePool.gameObject);
		AttachInParent(gameObject);
	}
	
	public override void LoadAttributes (SkillType pType)
	{
		base.LoadAttributes (pType);
		
		if (m_pData.HasValue) {
			m_iSkillShotLimitOnLevel = Mathf.RoundToInt (m_pData.Value.GetAttributeBonus01 ());
			m_fSkillSplashPercentual = m_pData.Value.GetAttributeBonus02 () / 100;
		} else {
			// With no data, a limit of -1 makes IncreaseShotCount return at once, so the bullets
			// never switch.
			m_iSkillShotLimitOnLevel = -1;
			m_fSkillSplashPercentual = 0;
		}
	}
	
	#endregion
	/// <summary>
	/// Trace with a limit of 3: the count goes 1, 2, 3. On the call that sees 3, the special bullet
	/// loads and the count resets to 0, then increments to 1. The next call restores the defaults,
	/// so the special load lasts one call out of every three.
	/// </summary>
	public void IncreaseShotCount ()
	{
		//Fail safe!
		if (m_iSkillShotLimitOnLevel == -1) {
			return;
		}
		
		if (m_isLoaded) {
			LoadDefaultBulletPool ();
		}
		if (m_shotCount >= m_iSkillShotLimitOnLevel) {
			LoadSpecialBullet ();
		}
		m_shotCount++;
	}

	public void LoadSpecialBullet ()
	{
		// A negative level skips the switch and leaves the default bullets in place.
		if (GetLevel() < 0) {
			return;
		}

		GetHero ().SetCurrentBulletPool (GetSpecialBulletPool ());
		GetHero ().SetCurrentMuzzleEffectPool (GetSpecialMuzzleFlashPool ());
		m_prevSplashRadius = GetHero ().GetAttackSplashRadius ();
		// While the special bullet is loaded, the hero's splash radius equals the skill range.
		GetHero ().SetAttackSplashRadius (m_fSkillRange);
		m_shotCount = 0;
		m_isLoaded = true;
	}

	public void LoadDefaultBulletPool ()
	{
		GetHero ().SetCurrentBulletPool (GetDefaultBulletPool ());
		GetHero ().SetCurrentMuzzleEffectPool (GetDefaultMuzzleFlashPool ());
		// Normal shots get a splash radius of 0.
		GetHero ().SetAttackSplashRadius (0);
		m_isLoaded = false;
	}

	public SpawnPool GetDefaultBulletPool ()
	{
		if (m_defaultBulletPool == null) {
			// Cached from the hero's normal pool on first use, so later calls return the same
			// pool.
			m_defaultBulletPool = GetHero ().GetNormalBulletPool ();
		}
		return m_defaultBulletPool;
	}
	
	public SpawnPool GetSpecialBulletPool ()
	{
		if (m_specialBulletPool == null) {
			m_specialBulletPool = PoolManager.GetInstance().GetPool<SpawnPool>("IronLadySpecialBulletPool");
		}
		return m_specialBulletPool;
	}
	
	public SpawnPool GetDefaultMuzzleFlashPool ()
	{
		if (m_defaultMuzzlePool == null) {
			m_defaultMuzzlePool = GetHero ().GetNormalMuzzlePool ();
		}
		return m_defaultMuzzlePool;
	}
	
	public SpawnPool GetSpecialMuzzleFlashPool ()
	{
		if (m_specialMuzzlePool == null) {
			m_specialMuzzlePool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_IronLady_SpecialShotFlashEffectPool");
		}
		return m_specialMuzzlePool;
	}

	public void SetBulletDamage ()
	{
		foreach (GameObject bullet  in GetSpecialBulletPool().GetAllInstances()) {
			BlastShotBullet pBomb = bullet.GetComponent<BlastShotBullet> ();
			// The bonus is m_fSkillDamage as a percent of the owner's attack damage; for example,
			// 150 and 40 give 60. It is written into every instance the special pool currently
			// returns.
			float damageBonus = ((m_fSkillDamage * 0.01f)) * m_pOwner.GetAttackDamage ();
			pBomb.m_damageBonus = damageBonus;
			pBomb.m_splashMult = m_fSkillSplashPercentual;
		}
	}
}

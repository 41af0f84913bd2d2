/*
 * Gives the owner a timed shield that absorbs incoming damage up to a loaded maximum and then
 * explodes, dealing area damage to enemies around the owner. Use clears the state and calls
 * EnableShield, which hooks OnTakeDamage into the hero's damage path. Update counts time and
 * explodes the shield once the skill duration runs out, while OnTakeDamage explodes it early when
 * the absorption capacity is used up. An explosion that passes the re-entry guard ends in
 * OnFinish, which unhooks the callbacks and despawns the visual. For a non-player owner the shield
 * starts on its own from the owner's take-damage event, and absorption is reported through
 * IHealthBarInfo.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class SkillExplodingShield : ConsumableSkill, IHealthBarInfo {
    //sounds
    public const string ACTIVATESHIELD_SOUND = "charger-hero-skill2-activate_02";
    public const string EXPLOSION_SOUND = "hero4-skill2-explosion";
	//---

    private EncodedFloat m_fMaxDamageAbsorbed;
    private SpawnPool m_poolShieldActivationPool;
    private SpawnPool m_poolShieldEnablePool;
    private SpawnPool m_poolShieldExplosion;

    private GameObject m_pShieldEffectGO;

    /// <summary>
    /// Set from EnableShield until OnFinish; Update only counts time and checks for an explosion
    /// while it is true.
    /// </summary>
    private bool m_bEnabled;
    /// <summary>
    /// Seconds since activation, compared with m_fSkillDuration in Update.
    /// </summary>
    private float m_fEnabledTime;
    /// <summary>
    /// Damage soaked so far, kept as a positive number; OnTakeDamage stops absorbing once it
    /// reaches m_fMaxDamageAbsorbed.
    /// </summary>
    private float m_fDamageAbsorbed;

	/// <summary>
	/// Re-entry guard held only while ExplodeShield runs, so a second call during the explosion
	/// returns at once and OnTakeDamage lets damage through untouched.
	/// </summary>
	private bool m_bExplodingShild;
	/// <summary>
	/// Reported by IsShieldExploded; cleared on each Use and set when an explosion starts, so it
	/// stays true after the shield has finished.
	/// </summary>
	private bool m_bShieldExploded;

    #region implemented abstract members of BaseSkill

    public override void Initialize(BaseUnity pOwner) {
        base.Initialize(pOwner);

        //initialize the FX pool
        if (!m_createdFXPool) {
            CreateFXPools();

            //preload sounds
            LoadSounds(new string[] { ACTIVATESHIELD_SOUND });
            LoadSounds(new string[] { EXPLOSION_SOUND });
        }

        this.SetUseMode(SkillUseMode.Activation);

        // Counters start cleared; the owner is then cast to BaseEnemy so OnTakeDamageDelegate can
        // start the shield automatically when the owner is hit.
        m_fEnabledTime = 0;
        m_fDamageAbsorbed = 0;
        m_bEnabled = false;

		((BaseEnemy)GetOwner()).AddOnTakeDamageDelegate(OnTakeDamageDelegate);
    }

    /// <summary>
    /// Gets the type of the skill.
    /// </summary>
    /// <returns>The skill type.</returns>
    public override SkillType GetSkillType() {
        return SkillType.EXPLODING_SHIELD;
    }

    /// <summary>
    /// Create a auto-despawnable "fx pool" to prevent instantiation of the same effects
    /// </summary>
    public override void CreateFXPools()
    {
        // Setting the flag here keeps a later Initialize from building the pools a second time.
        m_createdFXPool = true;
        base.CreateFXPools();

        GameObject activationParticlePrefab;
        activationParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_ShieldActivation");
        m_poolShieldActivationPool = SpawnPool.Create(activationParticlePrefab, "FX_ShieldActivationPool", true, 1, 0);

        activationParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_ShieldEnable");
        m_poolShieldEnablePool = SpawnPool.Create(activationParticlePrefab, "FX_ShieldEnablePool", true, 1, 0);

        activationParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_ShieldExplosion");
        m_poolShieldExplosion = SpawnPool.Create(activationParticlePrefab, "FX_ShieldExplosionPool", true, 1, 0);

        AttachInParent(m_poolShieldActivationPool.gameObject);
        AttachInParent(m_poolShieldEnablePool.gameObject);
        AttachInParent(m_poolShieldExplosion.gameObject);  
    }

    /// <summary>
    /// Loads bonus attributes into the skill
    /// </summary>
    /// <param name="pType">P type.</param>
    public override void LoadAttributes(SkillType pType) {
        base.LoadAttributes(pType);
        if (m_pData != null) {
            m_fMaxDamageAbsorbed = (EncodedFloat)m_pData.Value.GetAttributeBonus01();
        }
    }

    /// <summary>
    /// Updates the collectible item.
    /// </summary>
    protected override void Update() {
		 
        base.Update();

        //check if the shield is enabled
        if (m_bEnabled) {
            // A dead hero ends the shield without an explosion.
            if (GetHero().IsAlive() == false) {
                OnFinish();
                return;
            }

            // Time is added only while below the duration, so the explosion happens on the first
            // Update after m_fEnabledTime reaches m_fSkillDuration.
            if (m_fEnabledTime < m_fSkillDuration) {
                m_fEnabledTime = m_fEnabledTime + Time.deltaTime;
            }
            else {
                ExplodeShield();
            }
        }
    }

    /// <summary>
    /// Execute the collectible item power
    /// </summary>
    public override bool Use()
    {
        base.Use();

		// Clearing the timer and the exploded flag before EnableShield gives each activation a
		// full duration, even if the previous one ended early.
		m_bShieldExploded = false;
        m_fEnabledTime = 0;

        this.ResetCooldown();

        this.PlayOnUseSound();

        //activate the shield
        EnableShield();

        return true;
    }

    #endregion

    /// <summary>
    /// Activate the protection shield.
    /// </summary>
    public void EnableShield() {
        //play sound
        PlaySound(ACTIVATESHIELD_SOUND);

        m_bEnabled = true;
        // From here on every hit on the hero passes through OnTakeDamage, which can zero or shrink
        // the damage through its reference parameter.
        GetHero().AddOnTakeDamageDelegate(OnTakeDamage);

        m_pShieldEffectGO = GetShieldEnablePool().Spawn();

        if (m_pShieldEffectGO != null) {
            m_pShieldEffectGO.transform.parent = GetOwnerTransform();
            // The shield effect follows the owner, five units above its origin; OnFinish despawns
            // it through the same pool.
            m_pShieldEffectGO.transform.localPosition = new Vector3(0, 5, 0);
        }

        ParticlePoolObject oActivationParticle = GetShieldActivationPool().Spawn<ParticlePoolObject>(default(Vector3?), default(Quaternion?), GetOwnerTransform());
        if (oActivationParticle != null) {
            oActivationParticle.GetTransform().parent = GetOwnerTransform();
            oActivationParticle.GetTransform().localPosition = Vector3.zero;
        }
    }
	
	
	/// <summary>
	/// Explode the shield and create an area damage
	/// </summary>
    public void ExplodeShield() {

		// Returns at once when an explosion is already in progress.
		if( m_bExplodingShild ){
			return;
		}
		m_bShieldExploded = true;
		m_bExplodingShild = true;

        //play sound
        PlaySound(EXPLOSION_SOUND);

        SpawnPool oSpawnPool = GetShieldExplosionPool();
        if (oSpawnPool != null) {
            ParticlePoolObject currentParticle = oSpawnPool.Spawn<ParticlePoolObject>(GetHero().GetTransform().position, Quaternion.identity);
            if (currentParticle != null) {
                // The explosion visual is scaled to the damage radius.
                currentParticle.SetSize(m_fSkillRange);
            }
        }

        if (m_pOwner != null) {
            //apply effect in enemies

            List<BaseUnity> oEnemies = IAHelper.OverlapUnities(GetOwnerTransform().position, m_fSkillRange, GetEnemyLayer());

            // Damage is the skill's base damage scaled by the owner's factor and applied as a
            // negative value, the sign OnTakeDamage treats as harm; for example 40 with a factor
            // of 1.5 becomes -60 for each enemy within m_fSkillRange of the owner.
            float fDamage = m_fSkillDamage ;
            DamageType fDamageType = DamageType.PURE;
			fDamage  *= GetOwnerDamageFactor();
            for (int a = 0; a < oEnemies.Count; a++) {
                BaseUnity oUnity = oEnemies[a];

                GetHero().ApplyDamage(oUnity, -fDamage, oUnity.GetTransform().position, fDamageType, ATTACK_TYPE.SKILL_ATTACK);
            }
        }

        OnFinish();

		m_bExplodingShild = false;
    }

    /// <summary>
    /// Raises the finish event.
    /// </summary>
    private void OnFinish() {
        // Returns the shield to idle and unhooks OnTakeDamage so later hits reach the hero in
        // full.
        m_fEnabledTime = 0;
        m_fDamageAbsorbed = 0;
        m_bEnabled = false;
        GetHero().RemoveOnTakeDamageDelegate(OnTakeDamage);
        GetShieldEnablePool().Despawn(m_pShieldEffectGO);
        // For a non-player owner the auto-start hook added in Initialize is removed too, so it
        // does not fire again until Initialize registers it anew.
        if (!GetOwner().IsPlayersUnit()) {
            ((BaseEnemy)GetOwner()).RemoveOnTakeDamageDelegate(OnTakeDamageDelegate);
        }
    }

    /// <summary>
    /// Raises the take damage event, absorbing damage from the hero.
    /// </summary>
    /// <param name="pDamage">P damage.</param>
    /// <param name="pCauser">P causer.</param>
    private void OnTakeDamage(ref float pDamage, BaseUnity pCauser) {
        // Only negative amounts count as harm; heals, zero hits and hits arriving during an
        // explosion pass through unchanged.
        if (pDamage >= 0f || m_bExplodingShild)
            return;

        // Remaining capacity; if it is already zero or less, nothing is absorbed and the hit is
        // left as it is.
        float fHealthToFull = (float)m_fMaxDamageAbsorbed - m_fDamageAbsorbed;

        if (fHealthToFull > 0f) {
            // Adding the negative damage shows whether it fits: capacity 30 and damage -20 leaves
            // 10, so all 20 is absorbed and the hit becomes 0; capacity 30 and damage -50 leaves
            // -20, so the hero takes -20 and the shield explodes.
            fHealthToFull += pDamage;

            if (fHealthToFull > 0) {
                //shield absorb remaining damage that the shield can...

                m_fDamageAbsorbed += -pDamage;
                pDamage = 0f;
            }
            else {
                pDamage = fHealthToFull;
                ExplodeShield();
            }
			
			
        }
    }

    /// <summary>
    /// Each pool getter falls back to a lookup by name in PoolManager while its field is null.
    /// </summary>
    private SpawnPool GetShieldActivationPool() {
        if (m_poolShieldActivationPool == null) {
            m_poolShieldActivationPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_ShieldActivationPool");
        }

        return m_poolShieldActivationPool;
    }

    private SpawnPool GetShieldEnablePool() {
        if (m_poolShieldEnablePool == null) {
            m_poolShieldEnablePool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_ShieldEnablePool");
        }

        return m_poolShieldEnablePool;
    }

    private SpawnPool GetShieldExplosionPool() {
        if (m_poolShieldExplosion == null) {
            m_poolShieldExplosion = PoolManager.GetInstance().GetPool<SpawnPool>("FX_ShieldExplosionPool");
        }

        return m_poolShieldExplosion;
    }

    /// <summary>
    /// When a non-player owner takes damage, activate the shield if possible.
    /// </summary>
    /// <param name="pInfo">Hit info.</param>
    private void OnTakeDamageDelegate(HitDamageInfo pInfo) {
        // Only non-player owners start the shield this way, never while a replay is playing, and
        // only when CanBeUsed allows it.
        if (!GetOwner().IsPlayersUnit() && CanBeUsed() && !ReplaySystem.Instance.IsPlaying) {
            Use();
        }
    }

    public float GetEnabledTime() {
        return m_fEnabledTime;
    }

    public bool IsShieldExploded() {
        return m_bShieldExploded;
    }

    #region IHealthBarInfo

    /// <summary>
    /// The bar maximum is the absorption capacity and its value the capacity left, e.g. 100 with 70
    /// absorbed shows 30.
    /// </summary>
    public float GetHealthBarMaximum() {
        return (float)m_fMaxDamageAbsorbed;
    }

    public float GetHealthBarValue() {
        return GetHealthBarMaximum() - m_fDamageAbsorbed;
    }

    /// <summary>
    /// The bar is never shown and no view is kept, so SetHealthBarView discards its argument.
    /// </summary>
    public bool MayShowHealthBar() {
        return false;
    }

    public Vector2 GetHealthBarScale() {
        return Vector2.one;
    }

    public void SetHealthBarView(HealthBarView pView) {
    }

    public HealthBarView GetHealthBarView() {
        return null;
    }

    Transform IHealthBarInfo.GetTransform() {
        return GetTransform();
    }

    #endregion
}

/*
 * Activation skill that throws a grenade at the hero's target. Use plays the throw animation at
 * once if the target is in attack range. Otherwise it hooks PlayThrowAnimation to run when the
 * hero finishes moving. PlayThrowAnimation raises the OnSkillPrepared event and starts the skill
 * action and animation. OnThrowGrenade spawns a BombScript from the pool, gives it range, damage,
 * explosion count and shockwave damage, hooks the hit sound and resets the cooldown. m_pBomb holds
 * the most recently thrown grenade.
 */
using UnityEngine;

public class SkillGrenade : ConsumableSkill
{
	const string ACTIVATION_SOUND = "ironlady-hero-grenadeLauncher";
	public const string ONHIT_SOUND = "hero2-skill1";

	//Skill attributes
	EncodedInt m_fSkillNumberExplosion;
	EncodedFloat m_fBurningDamage;

	//FX Pools
	SpawnPool m_throwEffectPool;
	SpawnPool m_grenadePool;
	SpawnPool m_grenadeActivationPool;

	//Grenades
	protected BombScript m_pBomb;

	#region implementation of parent

	public override void Initialize (BaseUnity pOwner)
	{
		base.Initialize (pOwner);
		
		if (!m_createdFXPool) {
			CreateFXPools ();
			LoadSounds(new string[]{ACTIVATION_SOUND});
			LoadSounds(new string[]{ONHIT_SOUND});
		}

		SetUseMode (SkillUseMode.Activation);
	}

	public override SkillType GetSkillType ()
	{
		return SkillType.GRENADE;
	}

	#endregion
	#region virtual overrides

	public override void CreateFXPools ()
	{
		base.CreateFXPools ();
		m_createdFXPool = true;
		
		GameObject fxPrefab = ResourceDefs.GetBulletPrefab("GrenadePrefab");
		m_grenadePool = SpawnPool.Create (fxPrefab, "GrenadePrefabPool", true);
		
		fxPrefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_IronLady_GrenadeActivation");
		m_grenadeActivationPool = SpawnPool.Create (fxPrefab, "FX_IronLady_GrenadeActivationPool", true);
		
		fxPrefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_GrenadeExplosion");
		SpawnPool explosionPool = SpawnPool.Create(fxPrefab, "FX_GrenadeExplosionPool", true);

		// The looping explosion pool is created only outside tutorial fights.
		if(!TutorialBattle.IsRunningOnFight()) {
			fxPrefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_GrenadeExplosionLoop");
			SpawnPool fxGrenadeExplosionLoopPool = SpawnPool.Create(fxPrefab, "FX_GrenadeExplosionLoopPool", true);
			AttachInParent(fxGrenadeExplosionLoopPool.gameObject);
		}

		AttachInParent(m_grenadePool.gameObject);
		AttachInParent(m_grenadeActivationPool.gameObject);
		AttachInParent(explosionPool.gameObject);
	}
	
	
	
	public override void LoadAttributes (SkillType pType)
	{
		
		base.LoadAttributes (pType);
		if (m_pData.HasValue) {
			m_fSkillNumberExplosion = Mathf.RoundToInt (m_pData.Value.GetAttributeBonus01 ());
			// Counts above 1 get one more explosion: bonus 3 becomes 4, while 1 stays 1.
			if ((int)m_fSkillNumberExplosion > 1)
				++m_fSkillNumberExplosion;
			m_fBurningDamage = m_pData.Value.GetAttributeBonus02 ();
		}
	}

	protected override void Update ()
	{
		// A negative level skips base.Update entirely, including the enemy auto-use check.
		if (GetLevel () < 0) {
			return;
		}

		base.Update ();
	}
	#endregion
	public override bool Use ()
	{
		base.Use ();
		if (GetHero().IsInAttackRange(GetHero().GetTarget())) {
			PlayThrowAnimation ();
		} else {
			// Removing before adding keeps a single registration if Use is called again while the
			// hero is still moving.
			GetHero ().RemoveOnFinishGOTODelegate (PlayThrowAnimation);
			GetHero ().AddOnFinishGOTODelegate (PlayThrowAnimation);
		}
		return true;
	}

	public void PlayThrowAnimation ()
	{
		// Cleared here, so GetBomb returns null until OnThrowGrenade throws a new grenade.
		m_pBomb = null;
		RenrenorTriggerManager.TriggerEvent (RenrenorTriggerManager.EVENT.OnSkillPrepared, new object[]{ this });

		if (GetHero().GetTarget()==null) {
			// With no target, the throw is dropped and the hook is removed so that it does not
			// fire after a later move.
			GetHero().RemoveOnFinishGOTODelegate (PlayThrowAnimation);
			return;
		}

		GetHero ().USESKILLAction ("Skill_GrenadeLauncher");
		GetHero().SetAnimation("Skill_GrenadeLauncher",false, true, false);
	}

	public void OnThrowGrenade ()
	{
		if (GetHero().GetTarget()!=null) {
			PlaySound(ACTIVATION_SOUND,0);
			// The grenade starts 3 units down along the attack reference's up axis from the attack
			// position.
			Vector3 bombStartPosition = GetHero ().GetAttackPosition () - GetHero ().GetAttackPositionReference ().up * 3;
			GetGrenadeActivationPool().Spawn<ParticlePoolObject>(GetHero().GetAttackPosition(), GetHero().GetAttackPositionReference().rotation);
			BombScript pBomb = GetGrenadePool ().Spawn<BombScript> (bombStartPosition, Quaternion.identity);

			float fSkillBurningDamage = (float)m_fBurningDamage;
			float fDamageBonus = GetOwnerDamageFactor ();

			// Both damages are scaled by the owner's damage factor: skill damage 100, burning
			// damage 20 and a factor of 1.5 give 150 and 30.
			float fSkillDamage = m_fSkillDamage * fDamageBonus;
			float fSkillShockwaveDamage = (float)m_fBurningDamage * fDamageBonus;

			pBomb.Initialize (GetOwner(), bombStartPosition, GetHero ().GetTarget().GetTransform().position, m_fSkillRange, fSkillDamage, m_fSkillNumberExplosion, fSkillShockwaveDamage);
			// On hit, the bomb calls OnHitGrenade, which plays ONHIT_SOUND.
			pBomb.AddOnHitDelegate(OnHitGrenade);
			m_pBomb = pBomb;
			// The cooldown resets here only when a grenade is actually spawned.
			ResetCooldown();
		}
	}

	protected void OnHitGrenade ()
	{
		PlaySound (ONHIT_SOUND, 0.0f);
	}

	public BombScript GetBomb ()
	{
		return m_pBomb;
	}
	
	public SpawnPool GetGrenadeActivationPool ()
	{
		if (m_grenadeActivationPool == null) {
			m_grenadeActivationPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_IronLady_GrenadeActivationPool");
		}
		return m_grenadeActivationPool;
	}
	
	public SpawnPool GetGrenadePool ()
	{
		if (m_grenadePool == null) {
			m_grenadePool = PoolManager.GetInstance().GetPool<SpawnPool>("GrenadePrefabPool");
		}
		return m_grenadePool;
	}
	
	protected override void OnCheckDefenderSkill ()
	{
		base.OnCheckDefenderSkill ();
		if (GetOwner ().IsAttacking ()) {
			// The skill fires only while the enemy is attacking a target that is not flying.
			if (((BaseEnemy)GetOwner ()).GetTarget () != null && !((BaseEnemy)GetOwner ()).GetTarget ().IsFlying ()) {
				Use ();
			}
		}
	}
}

/*
 * Activation skill that, for m_fSkillDuration seconds, boosts movement and attack speed, turns on
 * a trail, shows a looping effect and switches the run animation to "Run_Float". Use resets the
 * cooldown, plays the sound and animation, then calls EnterOnFury, which creates the two speed
 * modifiers. Update counts elapsed time and calls FinishFury when the duration is reached or the
 * hero dies. FinishFury destroys the modifiers, hides the effects and restores "Run". As an enemy
 * skill it fires whenever the owner is attacking.
 */
using UnityEngine;

public class SkillIronFury : ConsumableSkill
{
	public const string ACTIVATION_SOUND = "ironlady-hero-speedactivation";

	//Skill attributes
	EncodedFloat m_fSkillDamageBonus;
	EncodedFloat m_fSkillSpeedBonus;
	EncodedFloat m_fSkillAttackSpeedBonus;

	SlowEffect m_movementSpeedModifier;	//Speed felt as movement speed!
	SlowAttack m_attackSpeedModifier;	//Attack Speed
	IncreaseDamageEffect m_damageModifier;
	
	//Pools
	SpawnPool m_furyActivationEffectPool;
	SpawnPool m_furyParticlePool;
	
	//Effects
	TrailRenderer m_jetPackTrail;

	EncodedFloat m_timeActive;
	public bool m_isEnable;
	ParticlePoolObject m_effectTransform;

	#region implementation of parent
	public override void Initialize (BaseUnity pOwner)
	{
		base.Initialize (pOwner);
		
		if (!m_createdFXPool) {
			CreateFXPools ();
			LoadSounds(new string[]{ACTIVATION_SOUND});
		}

		SetUseMode (SkillUseMode.Activation);
		
		// Starts with the same run animation that FinishFury restores.
		GetOwner().SetCurrentRunAnimation("Run");
		
		// The skill starts inactive, so Update counts no time until Use.
		m_isEnable = false;
	}

	public override SkillType GetSkillType ()
	{
		return SkillType.IRON_FURY;
	}

	#endregion
	#region virtual overrides

	public override void CreateFXPools ()
	{
		base.CreateFXPools ();
		
		GameObject fxPrefab = null;
		fxPrefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_IronLady_HighSpeedActivation");
		m_furyActivationEffectPool = SpawnPool.Create (fxPrefab, "FX_IronLady_HighSpeedActivationPool", true);
		
		fxPrefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_IronLady_HighSpeedLoop");
		m_furyParticlePool = SpawnPool.Create (fxPrefab, "FX_IronLady_HighSpeedLoopPool", true);
		
		AttachInParent(m_furyActivationEffectPool.gameObject);
		AttachInParent(m_furyParticlePool.gameObject);
	}
	
	public override void LoadAttributes (SkillType pType)
	{
		
		base.LoadAttributes (pType);
		
		if (m_pData.HasValue) {
			// Bonuses are stored as fractions, so 30 becomes 0.3. With no data, the earlier values
			// are kept.
			m_fSkillAttackSpeedBonus = m_pData.Value.GetAttributeBonus01 () / 100;
			m_fSkillSpeedBonus = m_pData.Value.GetAttributeBonus02 () / 100;
		}
	}
	
	protected override void Update ()
	{
		base.Update ();
		if(m_isEnable) {
			// FinishFury clears m_isEnable, so after death this branch runs only once.
			if (!GetHero().IsAlive()) {
				FinishFury();
				return;
			}
			
			// Fury ends on the first frame that finds the total at or past the duration, so it can
			// overrun by up to one frame.
			if (m_timeActive < m_fSkillDuration) {
				m_timeActive += Time.deltaTime;
			} else {
				m_isEnable = false;
				FinishFury();
			}
		}
	}
	#endregion
	public override bool Use ()
	{
		base.Use ();

		// The cooldown resets here in Use, not in EnterOnFury, so calling EnterOnFury directly
		// leaves the cooldown alone.
		ResetCooldown();
		PlayOnUseSound();

		if (GetHero ().GetAnimation ().GetClip ("Skill_Fury")) {
			GetHero ().USESKILLAction ("Skill_Fury");
			GetHero ().SetAnimation ("Skill_Fury", false, true, false);
		}
		EnterOnFury ();
		
		return true;
	}
	
	public void EnterOnFury ()
	{
		////////////////////// Play sound
		PlaySound(ACTIVATION_SOUND);

		m_isEnable = true;
		m_timeActive = 0;
		EnableFuryEffect (true);

		// Skill activation effect
		ParticlePoolObject pPool = GetActivationParticlePool ().Spawn<ParticlePoolObject> (default(Vector3), default(Quaternion));
		if (pPool != null) {
			pPool.GetTransform ().parent = GetHero ().GetTransform ();
			pPool.GetTransform ().localPosition = Vector3.zero;
			pPool.GetTransform ().localRotation = Quaternion.identity;
		}
		// Both bonuses go into slow modifiers with their signs flipped.
		m_movementSpeedModifier = new SlowEffect(GetHero(), -m_fSkillSpeedBonus, true, GetHero());
		m_attackSpeedModifier = new SlowAttack(GetHero(), -m_fSkillAttackSpeedBonus, true, GetHero());
		GetOwner().OnUnityAttrUpdated();
		
		// The floating run animation stays until FinishFury sets "Run" again.
		GetOwner().SetCurrentRunAnimation("Run_Float");
	}
	
	public void FinishFury ()
	{
		m_isEnable = false;
		EnableFuryEffect (false);
		// The null checks let FinishFury run even when EnterOnFury never created the modifiers.
		if (m_movementSpeedModifier != null)
		{
			m_movementSpeedModifier.Destroy(); 
		}

		if (m_attackSpeedModifier != null)
		{
			m_attackSpeedModifier.Destroy();
		}
		GetOwner().OnUnityAttrUpdated();
		
		GetOwner().SetCurrentRunAnimation("Run");
	}
	
	private void EnableFuryEffect (bool pState)
	{
		// The trail is switched on or off together with the fury effect.
		GetJetPackTrail ().enabled = pState;
		if (pState) {
			m_effectTransform = GetSkillParticlePool().Spawn<ParticlePoolObject>(default(Vector3), default(Quaternion), GetOwnerTransform());
			if (m_effectTransform != null) {
				m_effectTransform.GetTransform ().parent = GetOwnerTransform ();
				m_effectTransform.GetTransform ().localPosition = Vector3.zero;
			}
		} else {	//Reset and Return back to normal!
			if(m_effectTransform != null)
			{
				m_effectTransform.Despawn(false);
			}
		}
	}
	
	public TrailRenderer GetJetPackTrail ()
	{
		if (m_jetPackTrail == null) {
			// The first TrailRenderer found on this skill's object or its children, cached for
			// later calls.
			m_jetPackTrail = GetGameObject ().GetComponentInChildren<TrailRenderer> ();
		}
		return m_jetPackTrail;
	}
	
	public SpawnPool GetActivationParticlePool ()
	{
		if (m_furyActivationEffectPool == null) {
			m_furyActivationEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_IronLady_HighSpeedActivationPool");
		}
		return m_furyActivationEffectPool;
	}
	
	public SpawnPool GetSkillParticlePool ()
	{
		if (m_furyParticlePool == null) {
			m_furyParticlePool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_IronLady_HighSpeedLoopPool");
		}
		return m_furyParticlePool;
	}
	
	protected override void OnCheckDefenderSkill ()
	{
		base.OnCheckDefenderSkill ();
		// There is no distance check on the target, so the skill fires whenever the enemy is
		// attacking.
		if (GetOwner ().IsAttacking ()) {
			Use ();
		}
	}
}

/*
 * Activation skill that, for m_fSkillDuration seconds, raises the hero's attack speed and damage
 * and shows a looping effect on the owner. Use plays the sound and, when the clip exists, the
 * animation, then calls EnterOnFury. EnterOnFury marks the skill active, zeroes its timer, resets
 * the cooldown, spawns the effects and creates both modifiers. Update adds frame time while the
 * skill is active and calls FinishFury when the duration is reached or the hero dies; FinishFury
 * removes the effect and destroys the modifiers. As an enemy skill it fires when its target is
 * within 25 units.
 */
using UnityEngine;

public class SkillFury : ConsumableSkill
{
	const string ACTIVATION_SOUND = "hero1-skill2";

	//Skill attributes
	EncodedFloat m_fSkillAttackSpeedBonus;
	EncodedFloat m_fSkillDamageBonus;

	SlowAttack m_attackSpeedModifier;
	IncreaseDamageEffect m_damageModifier;
	
	//Pools
	SpawnPool m_furyActivationEffectPool;
	SpawnPool m_furyEffectPool;

	/// <summary>
	/// Seconds elapsed since EnterOnFury, compared against m_fSkillDuration.
	/// </summary>
	EncodedFloat m_timeActive;
	/// <summary>
	/// Set by EnterOnFury and cleared by FinishFury. Update advances the timer only while this is
	/// true.
	/// </summary>
	public bool m_isEnable;
	ParticlePoolObject m_effectTransform;

	/// <summary>
	/// Looked up by the same pool name as m_furyActivationEffectPool.
	/// </summary>
	protected SpawnPool m_onActiovationParticlePool;

	#region implementation of parent
	public override void Initialize (BaseUnity pOwner)
	{
		base.Initialize (pOwner);

		if (!m_createdFXPool) {
			CreateFXPools ();
			LoadSounds(new string[]{ACTIVATION_SOUND});
		}

		SetUseMode (SkillUseMode.Activation);
	}

	public override SkillType GetSkillType ()
	{
		return SkillType.FURY;
	}

	#endregion
	#region virtual overrides

	public override void CreateFXPools ()
	{
		base.CreateFXPools ();
		
		GameObject fxPrefab;
		fxPrefab = ResourceDefs.GetParticlesPrefab("Hero01/FX_FuryEffect");
		m_furyEffectPool = SpawnPool.Create (fxPrefab, "FX_FuryEffectPool", true);
		
		fxPrefab = ResourceDefs.GetParticlesPrefab("Hero01/FX_FuryActivationEffect");
		m_furyActivationEffectPool = SpawnPool.Create (fxPrefab, "FX_FuryActivationEffectPool", true);
		
		AttachInParent(m_furyEffectPool.gameObject);
		AttachInParent(m_furyActivationEffectPool.gameObject);
	}
	
	public override void LoadAttributes (SkillType pType)
	{
		
		base.LoadAttributes (pType);
		
		if (m_pData.HasValue) {
			// Bonuses are stored as fractions, so 25 becomes 0.25. With no data, the earlier
			// values are kept.
			m_fSkillAttackSpeedBonus = m_pData.Value.GetAttributeBonus01 () / 100;
			m_fSkillDamageBonus = m_pData.Value.GetAttributeBonus03 () / 100;
		}
	}
	
	protected override void Update ()
	{
		base.Update ();
		// base.Update runs first, so an enemy auto-use can start fury before this frame's timer
		// step.
		if (m_isEnable) {

			if (!GetHero().IsAlive()) {
				// FinishFury clears m_isEnable, so after death this branch runs only once.
				FinishFury();
				return;
			}

			// Fury ends on the first frame that finds the total at or past the duration. It can
			// therefore overrun by up to one frame.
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
		m_isEnable = true;
		m_timeActive = 0;
		// The cooldown starts at activation, not when fury ends.
		ResetCooldown();

		EnableFuryEffect (true);
		PlaySound(ACTIVATION_SOUND);
		ParticlePoolObject pPool = GetActivationParticlePool ().Spawn<ParticlePoolObject> (default(Vector3), default(Quaternion), GetTransform());
		if (pPool != null) {
			// The effect is spawned under the skill's transform, then moved onto the hero at local
			// zero so that it follows the hero.
			pPool.GetTransform ().parent = GetHero ().GetTransform ();
			pPool.GetTransform ().localPosition = Vector3.zero;
		}
		// The attack-speed bonus goes into a SlowAttack modifier with its sign flipped.
		m_attackSpeedModifier = new SlowAttack (GetHero (), -m_fSkillAttackSpeedBonus, true, GetHero ());
		m_damageModifier = new IncreaseDamageEffect (GetHero (), m_fSkillDamageBonus, true, GetHero ());
		// Called after the modifiers are created here and again after they are destroyed in
		// FinishFury.
		GetOwner().OnUnityAttrUpdated();
	}
	
	public void FinishFury ()
	{
		m_isEnable = false;
		EnableFuryEffect (false);
		m_attackSpeedModifier.Destroy ();
		m_damageModifier.Destroy ();
		GetOwner().OnUnityAttrUpdated();
	}
	
	private void EnableFuryEffect (bool pState)
	{
		if (pState) {
			// The spawned loop effect is kept so that FinishFury can despawn it.
			m_effectTransform = GetFuryEffectPool ().Spawn<ParticlePoolObject> (default(Vector3), default(Quaternion), GetOwnerTransform ());
			if (m_effectTransform != null) {
				m_effectTransform.GetTransform ().parent = GetOwnerTransform ();
				m_effectTransform.GetTransform().localPosition = Vector3.zero;
			}
		} else {	//Reset and Return back to normal!
			if (m_effectTransform != null) {
				m_effectTransform.Despawn(false);
			}
		}
	}
	
	public SpawnPool GetFuryEffectPool ()
	{
		if (m_furyEffectPool == null) {
			m_furyEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_FuryEffectPool");
		}
		return m_furyEffectPool;
	}
	
	public SpawnPool GetFuryActivationEffectPool ()
	{
		if (m_furyActivationEffectPool == null) {
			m_furyActivationEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_FuryActivationEffectPool");
		}
		return m_furyActivationEffectPool;
	}
	
	public SpawnPool GetActivationParticlePool ()
	{
		if (m_onActiovationParticlePool == null) {
			m_onActiovationParticlePool = PoolManager.GetInstance ().GetPool<SpawnPool> ("FX_FuryActivationEffectPool");
		}
		return m_onActiovationParticlePool;
	}

	protected override void OnCheckDefenderSkill ()
	{
		base.OnCheckDefenderSkill ();
		// The cast to BaseEnemy matches the enemy-only path in ConsumableSkill.Update.
		BaseUnity pTarget = ((BaseEnemy)GetOwner ()).GetTarget ();
		if (pTarget != null) {
			// Distance is measured from the target to this skill's transform.
			float distance = Vector3.Distance (pTarget.GetPosition (), GetTransform ().position);
			if (distance <= 25f) {
				Use ();
			}
		}
	}
}

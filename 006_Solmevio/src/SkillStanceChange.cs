/*
 * Switches a stance-changing hero between Combat and Mental stances and applies the bonuses of
 * each. Use plays the stance animation. OnAnimationToggleState then resets the cooldown, flips the
 * stance, spawns FX and calls ApplyStateBonus(true). That call replaces all current effects with a
 * timed set and starts a coroutine. When the skill duration ends, the coroutine calls OnBuffEnded,
 * which rebuilds the stance's set with a 99999 s duration and without the first-time extras.
 * Damage absorption lives in m_fCurrentDamageAbsorb and is applied in OnTakeDamage, which hangs on
 * the hero's damage delegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillStanceChange : ConsumableSkill
{
	public const string FX_CHANGE_ACTIVATION = "Hero06/FX_Hero_06_Skill_01_Stance";

	public const string FX_BUFF_COMBAT = "";
	public const string FX_BUFF_MENTAL = "";

	public const string AUDIO_ACTIVATION = "stancechanger-hero-changestance";

	/// <summary>
	/// Health fraction below which a non-player hero in Combat switches stance. It comes from
	/// attribute 4, so 40 becomes 0.4, and is 0.4 when that attribute is absent.
	/// </summary>
	protected float m_fDefenderHealthPercentage = 0.0f;

	protected EncodedFloat m_fBonusDamage = 0f;
	protected EncodedFloat m_fBonusMovement = 0f;
	protected EncodedFloat m_fBonusAttackSpeed = 0f;
	protected EncodedFloat m_fBonusMovementSpeedBuff = 0f;
	protected EncodedFloat m_fHealPercentage = 0f;
	protected EncodedFloat m_fHealthRegen = 0f;
	protected EncodedFloat m_fDamageAbsorbBuff = 0f;
	protected EncodedFloat m_fDamageAbsorb = 0f;

	protected StanceChanger m_pStanceChager = null;

	protected ParticlePoolObject m_pParticleCombat;
	protected ParticlePoolObject m_pParticleMental;

	protected Coroutine m_pBuffEndCoroutine;

	protected List<AttackEffect> m_lStanceEffects;

	/// <summary>
	/// Flat amount that OnTakeDamage removes from each incoming hit; zero means nothing is
	/// absorbed. CancelBuffs resets it.
	/// </summary>
	protected float m_fCurrentDamageAbsorb = 0.0f;

	protected VelsaniaTimingChecker m_pTimerCheckHealth;

	protected override void Update()
	{
		base.Update();

		// Only non-player heroes in Combat poll their health, and only at the timer's rate. A
		// switch is tried once health falls under the threshold and the skill can be used.
		if(m_pStanceChager != null
			&& !m_pStanceChager.IsPlayersUnit()
			&& m_pStanceChager.GetStance() == StanceChanger.STANCE.Combat
			&& m_pTimerCheckHealth != null
			&& m_pTimerCheckHealth.MayEndFrame())
		{
			float fPercent = m_pStanceChager.GetHealthPercentage();
			if(fPercent < m_fDefenderHealthPercentage
				&& CanBeUsed())
			{
				OnCheckDefenderSkill();
	
				m_pTimerCheckHealth.UpdateTimer();
			}
		}
	}

	public override SkillType GetSkillType ()
	{
		return SkillType.StanceChange;
	}

	public override void Initialize (BaseUnity pOwner)
	{
		// The handler is subscribed only on the first initialization, so a second Initialize
		// doesn't register OnEnemyKilled again.
		if(!m_bHasInitialized)
		{
			RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyKilled, OnEnemyKilled);
		}

		// Created once and kept across initializations, so CancelBuffs still reaches effects
		// added before a later call.
		if(m_lStanceEffects == null)
		{
			m_lStanceEffects = new List<AttackEffect>();
		}

		base.Initialize(pOwner);

		SetUseMode(SkillUseMode.Activation);

		m_pTimerCheckHealth = new VelsaniaTimingChecker(10);
		m_pTimerCheckHealth.SetDelayRate(1f);

		if(pOwner is StanceChanger)
		{
			m_pStanceChager = (StanceChanger)pOwner;
		}

		// Removing before adding keeps a single OnTakeDamage registration when Initialize runs
		// again.
		GetHero().RemoveOnTakeDamageDelegate(OnTakeDamage);
		GetHero().AddOnTakeDamageDelegate(OnTakeDamage);

		if(m_pData != null)
		{
			LoadSounds(AUDIO_ACTIVATION);

			// Applies the current stance's timed bonus as soon as data is loaded.
			ApplyStateBonus(true);
		}
	}

	public override void LoadAttributes (SkillType pType)
	{
		base.LoadAttributes(pType);

		if(m_pData != null)
		{
			UnitData pUnitData = m_pData.Value;

			if(pUnitData.HasAttributeBonus04())
			{
				m_fDefenderHealthPercentage = pUnitData.GetAttributeBonus04() * 0.01f;
			}
			else
			{
				m_fDefenderHealthPercentage = 0.4f;
			}

			// Most values here are percentages turned into fractions. The absorb buff and armor
			// are kept as flat amounts for OnTakeDamage.
			m_fBonusDamage = m_fSkillDamage * 0.01f;
			m_fBonusMovement = pUnitData.GetSpeed() * 0.01f;
			m_fBonusAttackSpeed = pUnitData.GetAttackSpeed() * 0.01f;
			m_fBonusMovementSpeedBuff = pUnitData.GetAttributeBonus05() * 0.01f;
			m_fHealPercentage = pUnitData.GetAttributeBonus03() * 0.01f;
			m_fHealthRegen = pUnitData.GetAttributeBonus02() * 0.01f;
			m_fDamageAbsorbBuff = pUnitData.GetAttributeBonus01();
			m_fDamageAbsorb = pUnitData.GetArmor();
		}
	}

	public override void CreateFXPools ()
	{
		base.CreateFXPools ();
	}

	public override bool Use ()
	{
		// Returns true whatever base.Use returns. The animation and sound play only when data is
		// loaded.
		base.Use();

		if(m_pData != null)
		{
			string pAnimationName = GetAnimationName();

			GetHero().USESKILLAction(pAnimationName);
			GetHero().SetAnimation(pAnimationName, false, true, false);

			PlaySound(AUDIO_ACTIVATION);
		}

		return true;
	}

	protected override void OnCheckDefenderSkill()
	{
		base.OnCheckDefenderSkill();

		if(m_pStanceChager != null)
		{
			StanceChanger.STANCE pStance = m_pStanceChager.GetStance();

			if(pStance == StanceChanger.STANCE.Combat)
			{
				// A hero in Combat switches only when under the health threshold; a hero in Mental
				// switches whenever this check runs.
				float fPercent = GetOwner().GetHealthPercentage();

				if(fPercent < m_fDefenderHealthPercentage)
				{
					Use();
				}
			}
			else if(pStance == StanceChanger.STANCE.Mental)
			{
				Use();
			}
		}
	}

	public void OnAnimationToggleState()
	{
		// The stance is flipped before ApplyStateBonus reads it, so the bonus applied belongs to
		// the new stance.
		ResetCooldown();

		ToggleState();

		SpawnFxChange();
		
		ApplyStateBonus(true);
	}

	/// <summary>
	/// Destroys every tracked effect, zeros the absorb and stops a pending end-of-buff coroutine.
	/// Without this, an earlier timer could reapply bonuses over the new stance's.
	/// </summary>
	protected void CancelBuffs()
	{
		if(m_lStanceEffects != null)
		{
			for(int i=0; i<m_lStanceEffects.Count; i++)
			{
				if(m_lStanceEffects[i] != null)
				{
					m_lStanceEffects[i].Destroy();
				}
			}
		}

		m_fCurrentDamageAbsorb = 0.0f;

		m_lStanceEffects.Clear();

		if(m_pBuffEndCoroutine != null)
		{
			StopCoroutine(m_pBuffEndCoroutine);
			m_pBuffEndCoroutine = null;
		}
	}

	protected void ApplyStateBonus(bool bFirstTime)
	{
		if(GetHero() is StanceChanger)
		{
			// Effects are cancelled first, so only one stance's set is active at a time.
			CancelBuffs();

			StanceChanger pChanger = (StanceChanger)GetHero();
			StanceChanger.STANCE pStance = pChanger.GetStance();

			if(pStance == StanceChanger.STANCE.Combat)
			{
				ApplyBuffCombat(bFirstTime);
			}
			else if(pStance == StanceChanger.STANCE.Mental)
			{
				ApplyBuffMental(bFirstTime);
			}

			// Only the timed first application schedules the move to the lasting set; rebuilding
			// the lasting set schedules nothing.
			if(bFirstTime)
			{
				m_pBuffEndCoroutine = StartCoroutine(_OnBuffEnded());
			}
		}
	}

	protected IEnumerator _OnBuffEnded()
	{
		yield return new WaitForSeconds(m_fSkillDuration);

		// The field is cleared before OnBuffEnded so that CancelBuffs, reached through
		// ApplyStateBonus, doesn't stop this running coroutine.
		m_pBuffEndCoroutine = null;

		OnBuffEnded();
	}

	protected void ApplyBuffCombat(bool bFirstTime)
	{
		float fDuration;

		if(bFirstTime)
		{
			fDuration = m_fSkillDuration;
		}
		else
		{
			// Once the timed buff ends, the set is rebuilt with a 99999 s duration and lasts until
			// CancelBuffs destroys it.
			fDuration = 99999f;
		}

		if(fDuration > 0.0f)
		{
			BaseUnity pOwner = GetOwner();

			AttackEffect pAttackEffect;

			pAttackEffect = new IncreaseDamageEffect(pOwner, m_fBonusDamage, fDuration, pOwner);
			m_lStanceEffects.Add(pAttackEffect);
			
			// Attack speed and movement bonuses are passed negated to the slow effects. On the
			// first application the movement value adds the buff fraction, so 0.1 + 0.2 gives 0.3.
			pAttackEffect = new SlowAttack(pOwner, -m_fBonusAttackSpeed, fDuration, pOwner);
			m_lStanceEffects.Add(pAttackEffect);
			
			float fMovementIncrease;

			if(bFirstTime)
			{
				fMovementIncrease = m_fBonusMovement + m_fBonusMovementSpeedBuff;
			}
			else
			{
				fMovementIncrease = m_fBonusMovement;
			}

			pAttackEffect = new SlowEffect(pOwner, -fMovementIncrease, fDuration, pOwner);
			m_lStanceEffects.Add(pAttackEffect);

			SpawnFxCombat();
		}
	}

	protected void ApplyBuffMental(bool bFirstTime)
	{
		float fDuration;
		if(bFirstTime)
		{
			fDuration = m_fSkillDuration;
		}
		else
		{
			fDuration = 99999f;
		}

		if(fDuration > 0.0f)
		{
			BaseUnity pOwner = GetOwner();
			
			AttackEffect pAttackEffect;

			if(bFirstTime)
			{
				// The heal of max health times the heal fraction happens only on the first
				// application, not when the lasting set is rebuilt.
				float fHealthHeal = GetHero().GetCurrentMaxHealth() * m_fHealPercentage;
				GetHero().Heal(fHealthHeal, GetHero());
			}
			
			if(m_fHealthRegen > 0)
			{
				float fTimeBetweenCalls = 5;

				// Example: max health 1000 and regen 0.1 give 100, split into 20 per cycle. The
				// amount is passed negated, with 1/5 = 0.2 as the rate.
				float fMaxHealth = pOwner.GetMaxHealth() * m_fHealthRegen;
				float fHpPerCycle = fMaxHealth / fTimeBetweenCalls;
				
				pAttackEffect = new DamageEffect(pOwner, -fHpPerCycle,
					fDuration, 1 / fTimeBetweenCalls, DamageType.INVISIBLE, null, pOwner);

				m_lStanceEffects.Add(pAttackEffect);
			}
			
			// The base absorb is the armor value. The first application adds attribute 1 on top
			// for the timed period.
			m_fCurrentDamageAbsorb = m_fDamageAbsorb;

			if(bFirstTime)
			{
				// this gets temporal armor increase.
				m_fCurrentDamageAbsorb += m_fDamageAbsorbBuff;
			}

			SpawnFxMental();
		}
	}

	protected void ToggleState()
	{
		if(m_pStanceChager != null)
		{
			m_pStanceChager.ToggleStance();
		}
	}

	protected string GetAnimationName()
	{
		string pName = string.Empty;
		
		if(m_pStanceChager != null)
		{
			StanceChanger.STANCE pStance = m_pStanceChager.GetStance();
			pName = "Skill_ChangeStance";
			
			if(pStance == StanceChanger.STANCE.Combat)
			{
				pName = "Combat"+pName;
			}
			else if(pStance == StanceChanger.STANCE.Mental)
			{
				pName = "Mental"+pName;
			}
		}

		return pName;
	}

	protected void SpawnFxChange()
	{
		SpawnPool pPool = DorvenexPools.GetPoolParticle(FX_CHANGE_ACTIVATION);
		
		if(pPool != null)
		{
			Vector3 pPosition = GetHero().GetPosition();
			pPosition.y += 0.10f;
			
			pPool.Spawn(pPosition);
		}
	}

	protected void SpawnFxCombat()
	{
		string sPrefabPath = string.Empty; 
		SpawnPool pPool = DorvenexPools.GetPoolParticle(sPrefabPath);
		
		if(pPool != null)
		{
			Vector3 pPosition = GetHero().GetPosition();
			pPosition.y += 0.10f;

			ParticlePoolObject pPart = pPool.Spawn<ParticlePoolObject>(pPosition, null, GetHero().GetTransform());

			if(pPart != null)
			{
				pPart.DespawnAfter(m_fSkillDuration);
	
				m_pParticleCombat = pPart;
			}
		}
	}

	protected void SpawnFxMental()
	{
		string sPrefabPath = string.Empty;
		SpawnPool pPool = DorvenexPools.GetPoolParticle(sPrefabPath);
		
		if(pPool != null)
		{
			Vector3 pPosition = GetHero().GetPosition();
			pPosition.y += 0.10f;
			
			ParticlePoolObject pPart = pPool.Spawn<ParticlePoolObject>(pPosition, null, GetHero().GetTransform());

			if(pPart != null)
			{
				pPart.DespawnAfter(m_fSkillDuration);
	
				m_pParticleMental = pPart;
			}
		}
	}

	protected void DespawnFx()
	{
		if(m_pParticleCombat != null)
		{
			m_pParticleCombat.Despawn();
			m_pParticleCombat = null;
		}

		if(m_pParticleMental != null)
		{
			m_pParticleMental.Despawn();
			m_pParticleMental = null;
		}
	}

	public void OnTakeDamage(ref float fDamage, BaseUnity pCauser)
	{
		// Nothing is absorbed while the skill level is negative.
		if(GetLevel() < 0)
		{
			return;
		}

		// Incoming damage is negative here. The absorb moves it toward zero, and Mathf.Min keeps
		// it from turning into a heal: an absorb of 15 turns -40 into -25 and -10 into 0.
		if(m_fCurrentDamageAbsorb > 0 && fDamage < 0)
		{
			float fAbsorb = 0.0f;

			fAbsorb = m_fCurrentDamageAbsorb;
			
			fDamage = Mathf.Min(0.0f, fDamage + fAbsorb);
		}
	}

	protected void OnBuffEnded()
	{
		if(GetHero() is StanceChanger)
		{
			ApplyStateBonus(false);
		}
	}

	protected void OnEnemyKilled(RenrenorTriggerEvent pEvent)
	{
		BaseUnity pUnit = pEvent.GetParam<BaseUnity>(0);

		// The FX are despawned only when the killed unit is this hero.
		if(pUnit == GetHero())
		{
			DespawnFx();
		}
	}
}

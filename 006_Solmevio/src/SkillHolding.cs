/*
 * Runs a hero skill that stuns a limited number of targets for the skill duration, drains a share
 * of their max health each second and heals the hero by a fraction of what was drained. Initialize
 * picks the collection strategy from the owner's side: for a non-player owner it takes nearby
 * enemy units and heroes, otherwise towers and the main hall. Use plays the opening animation and
 * sound, and FireUp resets the cooldown and starts SkillEffectLoop. That coroutine collects
 * targets and spawns one effect per target, then runs the damage ticks while SkillAnimLoop replays
 * the looping animation in parallel. The two coroutines share m_bIsToStopAnim and m_pParticleHero,
 * and the skill ends by despawning effects, restoring targets and resuming the hero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class SkillHolding : ConsumableSkill {
	private const string FX_TARGET_BUILDING = "FX_Hero_05_Skill1_Building";
	private const string FX_TARGET_HERO = "FX_Hero_05_Skill1_Hero";
	private const string FX_LINK = "FX_Hero_05_Skill1_ProjectileLink";

	private const string ACTIVATION_SOUND = "sticks-hero-holding";

	/// <summary>
	/// Invoked once at the end of SkillEffectLoop with the collected targets to lift their stun and
	/// resume them.
	/// </summary>
	private Action<IList<BaseUnity>> m_RestoreTargetsBehaviour;

	/// <summary>
	/// Shared between the two coroutines. SkillEffectLoop clears it on each run and sets it when it
	/// stops early, and SkillAnimLoop reads it after each animation wait to leave its loop.
	/// </summary>
	private bool m_bIsToStopAnim;

	/// <summary>
	/// Checked first in CanBeUsed; Initialize sets it to a lambda that returns true.
	/// </summary>
	private Func<bool> m_HasFoundTarget;
	/// <summary>
	/// Collection strategy chosen in Initialize. It calls the given callback once for each picked
	/// target and returns the picked list.
	/// </summary>
	private Func<Action<BaseUnity>, IList<BaseUnity>> m_CollectAndApplyHolding;

	/// <summary>
	/// Default predicate used when a null predicate is passed in.
	/// </summary>
	private static readonly Func<BaseUnity, bool> m_AlwaysTrue = x => true;

	/// <summary>
	/// Set by LoadAttributes as fractions: a first bonus of 5 becomes 0.05, which is 5% of max
	/// health per tick.
	/// </summary>
	private EncodedFloat m_fDamage;
	private EncodedFloat m_fSteal;
	private EncodedInt m_iTargetNumber;

	private List<ParticlePoolObject> m_lParticles;

	private SpawnPool m_pPoolHoldTargetFx;
	private SpawnPool m_pPoolHoldHeroFx;
	private SpawnPool m_pPoolLinkFx;

	/// <summary>
	/// Hand effect on the hero. UpdateHeroFX spawns it only when it is null, and SkillAnimLoop
	/// despawns it and clears it.
	/// </summary>
	protected ParticlePoolObject m_pParticleHero;

	/// <summary>
	/// Pairs a target's effect with its unit, so the effect can be despawned once that unit dies.
	/// </summary>
	struct ParticleWrapper {
		public ParticlePoolObject m_pParticle;
		public BaseUnity m_pUnit;

		public ParticleWrapper(ParticlePoolObject pParticle, BaseUnity pUnity) {
			this.m_pParticle = pParticle;
			this.m_pUnit = pUnity;
		}
	}

	public override void Initialize(BaseUnity pOwner) {
		base.Initialize(pOwner);

		this.CreateFXPools();
		LoadSound();

		this.SetUseMode(SkillUseMode.Activation);

		// Both branches install the same restore method; only the collection strategy differs.
		if (this.IamDefender()) {
			this.m_CollectAndApplyHolding = CollectAndApplyHoldingEnemies;
			this.m_RestoreTargetsBehaviour = RestoreTargetBehaviour;
		} else {
			this.m_CollectAndApplyHolding = CollectAndApplyHoldingToTowers;
			this.m_RestoreTargetsBehaviour = RestoreTargetBehaviour;
		}

		this.m_HasFoundTarget = () => true;
	}

	public override SkillType GetSkillType() {
		return SkillType.HOLDING;
	}

	/// <summary>
	/// Converts the percentage bonuses to fractions and the third bonus to the maximum target
	/// count. The fields keep their previous values when there is no data.
	/// </summary>
	public override void LoadAttributes(SkillType pType) {
		base.LoadAttributes(pType);

		if (this.m_pData.HasValue) {
			this.m_fDamage = this.m_pData.Value.GetAttributeBonus01() * 0.01f;
			this.m_fSteal = this.m_pData.Value.GetAttributeBonus02() * 0.01f;
			this.m_iTargetNumber = (int)this.m_pData.Value.GetAttributeBonus03();
		}
	}

	/// <summary>
	/// Plays the opening animation and sound before the base class handles the use.
	/// </summary>
	public override bool Use() {
		this.GetHero().USESKILLAction("Skill_Holding");
		this.GetHero().SetAnimation("Skill_Holding", false);

		PlaySound(ACTIVATION_SOUND, 0f);

		return base.Use();
	}

	public override bool CanBeUsed() {
		if (!this.m_HasFoundTarget()) {
			return false;
		}

		return base.CanBeUsed();
	}

	/// <summary>
	/// Resets the cooldown, then starts the effect coroutine, which does the collecting, damage and
	/// cleanup.
	/// </summary>
	public void FireUp() {
		this.ResetCooldown();
		this.StartCoroutine(this.SkillEffectLoop());
	}

	public bool IamDefender() {
		return !this.GetOwner().IsPlayersUnit();
	}

	/// <summary>
	/// Here the skill is triggered only while the hero is attacking.
	/// </summary>
	protected override void OnCheckDefenderSkill() {
		base.OnCheckDefenderSkill();
		if (this.GetHero().IsAttacking()) {
			this.Use();
		}
	}

	/// <summary>
	/// True when a tower or a living main hall is in overlap range. It also turns the hero toward
	/// the first match.
	/// </summary>
	private bool HasFoundAtower() {
		return IsTargetFound(
				pUnity => pUnity.GetUnityType() == UnityType.Tower || (pUnity.IsMainHall() && pUnity.IsAlive())
			);
	}

	/// <summary>
	/// Returns on the first enemy in skill range and turns the hero toward it. An empty enemy list
	/// gives false.
	/// </summary>
	private bool HasFoundAnEnemy() {
		bool bFound = false;
		List<BaseUnity> lTemp = GameWorld.GetUnitsManager().GetEnemies();

		if (lTemp.Count > 0) {
			for(int i = 0; i < lTemp.Count; i++) {
				if(IsReachable(lTemp[i])) {
					bFound = true;
					GetHero().LookAtPoint(lTemp[i].GetTransform().position);
					break;
				}
			}
		}

		return bFound;
	}

	/// <summary>
	/// Stuns each picked tower or main hall for the skill duration. Towers are also made pacific,
	/// which RestoreTargetBehaviour undoes. The callback then gets the unit, for example to attach
	/// its effect.
	/// </summary>
	private IList<BaseUnity> CollectAndApplyHoldingToTowers(Action<BaseUnity> Action) {
		return this.CollectTargetsInRange(pUnity => pUnity.GetUnityType() == UnityType.Tower || (pUnity.IsMainHall() && pUnity.IsAlive()), pUnity => {
			pUnity.SetIsStunned(true, this.m_fSkillDuration);

			if (pUnity is BaseTower) {
				BaseTower pTower = (BaseTower)pUnity;
				pTower.SetPacific(true);
			}

			Action(pUnity);
		});
	}

	/// <summary>
	/// Merges enemies with the heroes in scene and sorts them. It then takes at most
	/// m_iTargetNumber units, skipping those out of range, on the hero's team or invincible.
	/// </summary>
	private IList<BaseUnity> CollectAndApplyHoldingEnemies(Action<BaseUnity> Action) {
		List<BaseUnity> pResult = new List<BaseUnity>();
		pResult.AddRange(GameWorld.GetUnitsManager().GetEnemies());
		pResult.AddRange(GameWorld.GetUnitsManager().m_pHeroesInScene);
		List<BaseUnity> lTargets = new List<BaseUnity>((int)m_iTargetNumber);
		Vector3 vPos = this.GetTransform().position;
		// Heroes come before non-heroes, then nearer ground position first. Example: hero A at 8,
		// enemy B at 3 and hero C at 4 sort to C, A, B.
		pResult.Sort((BaseUnity pUnit1, BaseUnity pUnit2) => {
			bool bIsHero1 = pUnit1 is BaseHero;
			bool bIsHero2 = pUnit2 is BaseHero;
			if(bIsHero1 != bIsHero2) {
				if(bIsHero1) return -1;
				return 1;
			}

			float dist1 = Vector3.Distance(pUnit1.GetPositionGround(), vPos);
			float dist2 = Vector3.Distance(pUnit2.GetPositionGround(), vPos);
			return dist1.CompareTo(dist2);
		});

		// Counts the targets taken so far. Skipped units do not count toward the limit.
		int kill = 0;
		for (int i = 0; i < pResult.Count; i++) {
			if(kill >= m_iTargetNumber) {
				break;
			}
			BaseUnity pUnity = pResult[i];

			if(!IsReachable(pUnity)) {
				continue;
			}
			if(pUnity.IsSameTeam(GetHero().GetUnityTeam())) {
				continue;
			}

			if(pUnity.IsInvencible()) {
				continue;
			}

			kill++;
			// The stun lasts the skill duration, and behaviours are stopped until
			// RestoreTargetBehaviour calls BackBehaviour.
			pUnity.SetIsStunned(true, this.m_fSkillDuration);
			((BaseEnemy)pUnity).StopBehaviours();
			lTargets.Add(pUnity);

			Action(pUnity);
		}

		return lTargets;
	}

	/// <summary>
	/// Measures from the hero's position to the target's ground position; a distance equal to the
	/// range counts as reachable.
	/// </summary>
	private bool IsReachable(BaseUnity u) {
		float fDist = Vector3.Distance(GetHero().GetPosition(), u.GetPositionGround());
		return fDist <= m_fSkillRange;
	}

	/// <summary>
	/// Buildings are unstunned, and towers among them also lose pacific mode. Enemies are unstunned
	/// and get their behaviour back. Units of any other type are left as they are.
	/// </summary>
	private void RestoreTargetBehaviour(IList<BaseUnity> lUnits) {
		for (int i = 0; i < lUnits.Count; i++) {
			BaseUnity pCurrentUnit = lUnits[i];

			if (pCurrentUnit is BaseBuilding) {
				BaseBuilding pBuilding = (BaseBuilding)pCurrentUnit;
				if (pBuilding is BaseTower) {
					((BaseTower)pBuilding).SetPacific(false);
				}
				pBuilding.SetIsStunned(false, 0f);
			} else if (pCurrentUnit is BaseEnemy) {
				BaseEnemy pBaseEnemy = (BaseEnemy)pCurrentUnit;
				pBaseEnemy.SetIsStunned(false, 0f);
				pBaseEnemy.BackBehaviour(true);
			}
		}
	}

	/// <summary>
	/// Scans the units overlapping the skill range on the enemy layer and stops at the first one
	/// matching the predicate, turning the hero toward it.
	/// </summary>
	private bool IsTargetFound(Func<BaseUnity, bool> Predicate) {
		List<BaseUnity> lTemp = IAHelper.OverlapUnities(this.GetOwnerTransform().position, this.m_fSkillRange, this.GetEnemyLayer(), TeamType.NONE);

		Predicate = Predicate ?? m_AlwaysTrue;

		bool bFound = false;
		for (int i = 0; i < lTemp.Count; i++) {
			if (Predicate(lTemp[i])) {
				bFound = true;
				this.GetHero().LookAtPoint(lTemp[i].GetTransform().position);
				break;
			}
		}

		return bFound;
	}

	private IEnumerator SkillEffectLoop() {
		LinkedList<ParticleWrapper> lParticles = new LinkedList<ParticleWrapper>();

		// The callback spawns one effect per target. The list's size then shows how many held
		// targets are still alive.
		IList<BaseUnity> lTargets = this.m_CollectAndApplyHolding(t => lParticles.AddLast(new ParticleWrapper(SpawnTargetFX(t), t)));

		this.m_bIsToStopAnim = false;

		// With no targets the skill plays its closing animation and ends. No damage is dealt,
		// nothing is restored, and the hero's behaviour is never stopped.
		if (lTargets.Count == 0) {
			this.GetHero().SetAnimation("Skill_Holding_Deactivation", false);
			yield break;
		}

		this.UpdateHeroFX();
		this.StartCoroutine(this.SkillAnimLoop());

		// The hero stays stopped until BackBehaviour at the end.
		this.GetHero().StopBehaviours();

		float fDamage = this.m_fDamage;

		float fTimeSkillStarted = Time.time;
		// Starting at 1 makes the first tick happen on the first frame. For example, a delta of
		// 0.016 gives 1.016, which ticks and leaves 0.016 toward the next second.
		float fPastTime = 1f;
		bool bTimeEnded = false;

		do {
			yield return null;

			// to avoid big math floats
			fPastTime += Time.deltaTime;

			if (fPastTime >= 1f) {
				fPastTime -= 1f;
				float fDamageDealt = 0f;
				for (int i = 0; i < lTargets.Count; i++) {
					BaseUnity pTarget = lTargets[i];
					if (pTarget.IsAlive()) {
						// Damage is max health times the fraction, capped at current health. With
						// max 1000 and 0.05 that is 50, but only 30 if the target has 30 left.
						float fDamageToDeal = pTarget.GetCurrentMaxHealth() * fDamage;
						fDamageToDeal = Mathf.Min(fDamageToDeal, pTarget.GetHealth());
						fDamageDealt += fDamageToDeal;
						GetOwner().ApplyDamage(pTarget, -fDamageToDeal, pTarget.GetTransform().position, DamageType.MAGIC, ATTACK_TYPE.SKILL_ATTACK);
					}
				}

				// Despawns the effects of dead targets. Once every target is dead the list is
				// empty, and the check below ends the loop.
				this.CheckDespawnParticles(lParticles, pParticleWrapper => !pParticleWrapper.m_pUnit.IsAlive());
				// Heals by the total dealt this tick times the steal fraction: 80 dealt with 0.5
				// steal heals 40.
				this.GetHero().Heal(fDamageDealt * this.m_fSteal, this.GetOwner());
			}

			// Hero death, no living targets, a hero stun or a hit reaction ends the skill early.
			// Setting the flag also makes the animation loop stop.
			if (!GetHero().IsAlive() || lParticles.Count == 0 || GetHero().IsStunned() || GetHero().FsmAction is FSM_HitEffect) {
				this.m_bIsToStopAnim = true;
				break;
			}
			
			// The duration is measured from the start time and is checked only after each frame's
			// tick.
			bTimeEnded = Time.time - fTimeSkillStarted >= this.m_fSkillDuration;
		} while (!bTimeEnded && !this.m_bIsToStopAnim);

		// Despawns every remaining effect, whatever its target's state.
		this.CheckDespawnParticles(lParticles, pParticleWrapper => true);

		this.m_RestoreTargetsBehaviour(lTargets);

		// BackBehaviour is delayed until the hero is no longer stunned.
		while (GetHero().IsStunned()) {
			yield return null;
		}

		GetHero().BackBehaviour(true);
	}

	/// <summary>
	/// Removes and despawns each node whose wrapper matches. Next is read first because a removed
	/// node no longer links to the rest of the list.
	/// </summary>
	private void CheckDespawnParticles(LinkedList<ParticleWrapper> particles, Func<ParticleWrapper, bool> Predicative) {
		LinkedListNode<ParticleWrapper> pNode = particles.First;

		while(pNode != null) {
			LinkedListNode<ParticleWrapper> pTemp = pNode.Next;

			if(Predicative(pNode.Value)) {
				pNode.Value.m_pParticle.Despawn();
				particles.Remove(pNode);
			}

			pNode = pTemp;
		}
	}

	/// <summary>
	/// Gathers the units overlapping the skill range and sorts them with main halls first, then by
	/// distance from this transform. It then takes matching units in that order up to
	/// m_iTargetNumber, calling the action for each one taken.
	/// </summary>
	private List<BaseUnity> CollectTargetsInRange(Func<BaseUnity, bool> Predicate, Action<BaseUnity> Action) {
		List<BaseUnity> lTemp = IAHelper.OverlapUnities(this.GetOwnerTransform().position, this.m_fSkillRange, this.GetEnemyLayer(), TeamType.NONE);

		List<BaseUnity> lTargets = new List<BaseUnity>((int)this.m_iTargetNumber);
		Predicate = Predicate ?? m_AlwaysTrue;
		Vector3 vPos = this.GetTransform().position;
		lTemp.Sort((BaseUnity pUnit1, BaseUnity pUnit2) => {
			bool bIsMainHall1 = pUnit1.IsMainHall();
			bool bIsMainHall2 = pUnit2.IsMainHall();
			if(bIsMainHall1 != bIsMainHall2) {
				if(bIsMainHall1) return -1;
				return 1;
			}

			float dist1 = Vector3.Distance(pUnit1.GetTransform().position, vPos);
			float dist2 = Vector3.Distance(pUnit2.GetTransform().position, vPos);
			return dist1.CompareTo(dist2);
		});

		for (int i = 0; i < lTemp.Count && lTargets.Count < m_iTargetNumber; i++) {
			BaseUnity pUnit = lTemp[i];

			bool bMatchCondition = Predicate(pUnit);

			if (bMatchCondition) {
				lTargets.Add(pUnit);

			    if (Action != null) {
			        Action(pUnit);
			    }
			}
		}
		return lTargets;
	}

	/// <summary>
	/// Waits one frame, then restarts the loop animation after each animation length until the
	/// duration passes or the stop flag is seen. The flag is read only after each wait, so stopping
	/// can lag by up to one animation length.
	/// </summary>
	private IEnumerator SkillAnimLoop() {
		float fHoldingAnimTime = GetHero().GetAnimationLenght("Skill_Holding_Loop");
		WaitForSeconds pBusyWaitTime = new WaitForSeconds(fHoldingAnimTime);

		yield return null;

		GetHero().USESKILLAction("Skill_Holding_Loop");
		GetHero().SetAnimation("Skill_Holding_Loop", false);

		float fStartTime = Time.time;

		do {
			yield return pBusyWaitTime;

			GetHero().USESKILLAction("Skill_Holding_Loop");
			GetHero().SetAnimation("Skill_Holding_Loop", false);

			if (this.m_bIsToStopAnim) {
				break;
			}
		} while (Time.time - fStartTime < this.m_fSkillDuration);

		GetHero().USESKILLAction("Skill_Holding_Deactivation");
		GetHero().SetAnimation("Skill_Holding_Deactivation", false);
		// Clears the field so the next UpdateHeroFX spawns a fresh effect.
		if (m_pParticleHero != null) {
			m_pParticleHero.Despawn();
			m_pParticleHero = null;
		}
	}

	/// <summary>
	/// Reuses the current hand effect or spawns one. On a Sticks hero with exactly one hand it is
	/// parented there at zero offset, otherwise it is placed at the hands' center. Any other hero
	/// puts it at the world origin.
	/// </summary>
	private ParticlePoolObject UpdateHeroFX() {
		ParticlePoolObject pFX;
		if (m_pParticleHero == null) {
			pFX = this.m_pPoolHoldHeroFx.Spawn<ParticlePoolObject>();
			m_pParticleHero = pFX;
		} else {
			pFX = m_pParticleHero;
		}
		if (pFX != null) {
			if (this.GetHero() is Sticks) {
				Sticks pSticksHero = (Sticks)this.GetHero();
				if(pSticksHero.GetHands() != null && pSticksHero.GetHands().Length == 1) {
					pFX.GetTransform().parent = pSticksHero.GetHands()[0];
					pFX.GetTransform().localPosition = Vector3.zero;
				} else {
					pFX.GetTransform().position = pSticksHero.GetHandsCenter();	
				}
				
			} else {
				pFX.GetTransform().position = Vector3.zero;
			}
		}

		return pFX;
	}

	/// <summary>
	/// Sizes the effect from the largest axis: collider bounds for buildings and for heroes that
	/// have a collider, model extents otherwise. A size of (2, 4, 3) gives 4 and lifts the effect
	/// by 2.
	/// </summary>
	private ParticlePoolObject SpawnTargetFX(BaseUnity pTarget) {
		if (pTarget == null) {
			return null;
		}

		ParticlePoolObject pFX = this.m_pPoolHoldTargetFx.Spawn<ParticlePoolObject>();

		Vector3 vPosition = pTarget.GetTransform().position;
		Vector3 vSize = Vector3.zero;
		if (pTarget is BaseBuilding) {
			// A building without a collider keeps a zero size, so its effect gets size 0 and no
			// lift.
			if (pTarget.GetCollider() != null) {
				vSize = pTarget.GetCollider().bounds.size;
			}
		} else {
			vSize = pTarget.GetModelBounds(false).extents;

			if (pTarget is BaseHero && pTarget.GetCollider() != null) {
				vSize = pTarget.GetCollider().bounds.size;
			}
		}
		float fMaxAxisAngle = Mathf.Max(vSize.x, vSize.y, vSize.z);

		vPosition.y += fMaxAxisAngle * 0.5f;

		pFX.SetSize(fMaxAxisAngle);
		pFX.GetTransform().position = vPosition;

		return pFX;
	}

	/// <summary>
	/// Looks up each pool by name and creates it from the Hero05 prefab only if it is missing, so
	/// later instances share the same pools.
	/// </summary>
	private void CreateFXPools() {
		this.m_pPoolHoldTargetFx = PoolManager.GetInstance().GetPool<SpawnPool>(FX_TARGET_BUILDING + "Pool");
		this.m_pPoolHoldHeroFx = PoolManager.GetInstance().GetPool<SpawnPool>(FX_TARGET_HERO + "Pool");
		this.m_pPoolLinkFx = PoolManager.GetInstance().GetPool<SpawnPool>(FX_LINK + "Pool");

		GameObject pFX;

		if (this.m_pPoolHoldTargetFx == null) {
			pFX = ResourceDefs.GetParticlesPrefab("Hero05/" + FX_TARGET_BUILDING);
			this.m_pPoolHoldTargetFx = SpawnPool.Create(pFX, FX_TARGET_BUILDING + "Pool", true, 5, 0);
		}

		if (this.m_pPoolHoldHeroFx == null) {
			pFX = ResourceDefs.GetParticlesPrefab("Hero05/" + FX_TARGET_HERO);
			this.m_pPoolHoldHeroFx = SpawnPool.Create(pFX, FX_TARGET_HERO + "Pool", true, 1, 0);
		}

		if (this.m_pPoolLinkFx == null) {
			pFX = ResourceDefs.GetParticlesPrefab("Hero05/" + FX_LINK);
			this.m_pPoolLinkFx = SpawnPool.Create(pFX, FX_LINK + "Pool", true, 1, 0);
		}
	}

	/// <summary>
	/// Loads the activation sound only when the audio list does not already have it.
	/// </summary>
	private void LoadSound() {
		if (VelsaniaAudioList.GetInstance().GetAudioByName(SkillHolding.ACTIVATION_SOUND) == null) {
			LoadSounds(SkillHolding.ACTIVATION_SOUND);
		}
	}
}

/*
 * Runs a passive aura that heals once per second. While the owner is alive, each tick heals the
 * owner and same-team units in range by a percentage of their max health. Initialize does nothing
 * more when the level is negative. Otherwise it builds the effect pools unless the flag says they
 * exist, then starts the healing coroutine, which also keeps an aura effect on the owner until
 * death.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class SkillNearbyCure : BaseSkill {
	private const string FX_HEAL_ACTIVATION = "FX_Heal";
	private const string FX_AURA_LOOP = "FX_Hero_05_Skill4_<Tile>Tiles";

	private SpawnPool m_pPoolHealModelFX;
	private SpawnPool m_pPoolNearbyCureFX;

	/// <summary>
	/// Fraction from the first bonus: a bonus of 10 becomes 0.10.
	/// </summary>
	private EncodedFloat m_fHealPercentage;

	/// <summary>
	/// One wait instance reused by every iteration of CheckNearbyAllies.
	/// </summary>
	private WaitForSeconds m_pBusyWaitCheckAllies = new WaitForSeconds(1);

	public override void Initialize(BaseUnity pOwner) {
		base.Initialize(pOwner);

		this.SetUseMode(SkillUseMode.Passive);

		// A negative level leaves the skill with no pools, no aura and no healing coroutine.
		int iLevel = GetLevel();
		if(iLevel < 0) {
			return;
		}

		if(!m_createdFXPool) {
			CreateFXPools();
		}

		this.StartCoroutine(CheckNearbyAllies());
	}

	public override SkillType GetSkillType() {
		return SkillType.NEARBY_CURE;
	}

	public override void LoadAttributes(SkillType pType) {
		base.LoadAttributes(pType);

		if(this.m_pData.HasValue) {
			this.m_fHealPercentage = this.m_pData.Value.GetAttributeBonus01() * 0.01f;
		}
	}

	public bool IamDefender() {
		return !this.GetOwner().IsPlayersUnit();
	}

	/// <summary>
	/// Picks the aura prefab from the range divided by 5 and rounded. A range of 15 gives 3, which
	/// replaces the tile token in the name. Pools are looked up by name, created if missing, and
	/// attached to the parent.
	/// </summary>
	public override void CreateFXPools() {
		base.CreateFXPools();

		int sphere = 3;
			sphere = Mathf.RoundToInt(m_fSkillRange / 5f);
		String sParticleName = FX_AURA_LOOP.Replace("<Tile>", sphere + "");

		Debug.Log("sParticleName = " + sParticleName);

		m_pPoolHealModelFX = PoolManager.GetInstance().GetPool<SpawnPool>("FX_HealPool");
		m_pPoolNearbyCureFX = PoolManager.GetInstance().GetPool<SpawnPool>(sParticleName + "Pool");

		if(m_pPoolHealModelFX == null) {
			GameObject pGoPrefabFX = ResourceDefs.GetParticlesPrefab("Hero04/" + "FX_Heal");
			m_pPoolHealModelFX = SpawnPool.Create(pGoPrefabFX, "FX_HealPool", true, 10, 0);
			m_pPoolHealModelFX.Start();
		}

		if(m_pPoolNearbyCureFX == null) {
			GameObject pGoPrefabFX = ResourceDefs.GetParticlesPrefab("Hero05/" + sParticleName);
			m_pPoolNearbyCureFX = SpawnPool.Create(pGoPrefabFX, sParticleName + "Pool", true, 2, 0);
			m_pPoolNearbyCureFX.Start();
		}

		AttachInParent(m_pPoolHealModelFX.gameObject);
		AttachInParent(m_pPoolNearbyCureFX.gameObject);
	}

	/// <summary>
	/// Heals once straight away, then every second for as long as the owner is alive. The aura is
	/// despawned after the owner dies.
	/// </summary>
	private IEnumerator CheckNearbyAllies() {
		ParticlePoolObject pParticle =  GetNearbyCureFXPool().Spawn<ParticlePoolObject>();
		pParticle.GetTransform().parent = this.GetOwnerTransform();
		pParticle.GetTransform().localPosition = Vector3.zero;
		pParticle.GetTransform().localRotation = Quaternion.identity;
		do {
			HealAlliesInRange();
			yield return m_pBusyWaitCheckAllies;
		} while(GetOwner().IsAlive());

		pParticle.Despawn();
	}

	/// <summary>
	/// Defenders heal from the defender list and others from the enemy list. Only same-team units
	/// strictly within range count, compared squared: a range of 10 means a squared distance below
	/// 100. The owner is always healed by its own call.
	/// </summary>
	private void HealAlliesInRange() {
		IList<BaseUnity> lUnits;
		if(IamDefender()) {
			lUnits = GameWorld.GetUnitsManager().GetDefensors();
		} else {
			lUnits = GameWorld.GetUnitsManager().GetEnemies();
		}
		float fH = this.m_fHealPercentage;
		float fMaxDist = this.m_fSkillRange * this.m_fSkillRange;
		for(int i = 0, icount = lUnits.Count; i < icount; i++) {
			BaseUnity pCurrentUnit = lUnits[i];
			if(pCurrentUnit.IsSameTeam(this.GetOwner().GetUnityTeam()) && SqrDistance(this.GetOwner(), pCurrentUnit) < fMaxDist) {
				ApplyHeal(pCurrentUnit, fH);
			}
		}

		this.ApplyHeal(this.GetOwner(), fH);
	}

	/// <summary>
	/// Only damaged units are healed or get the effect. The amount is max health times the
	/// fraction: 800 at 0.1 heals 80.
	/// </summary>
	protected void ApplyHeal(BaseUnity pTarget, float fHealPercentage) {
		if(pTarget.GetHealth() < pTarget.GetCurrentMaxHealth()) {
			float fHealAmount = pTarget.GetCurrentMaxHealth() * fHealPercentage;
			pTarget.Heal(fHealAmount, this.GetOwner());
			this.HealFX(pTarget);
		}
	}

	/// <summary>
	/// Spawns the heal effect parented to the target and centers it on the target.
	/// </summary>
	protected void HealFX(BaseUnity pTarget) {
		SpawnPool poolPrefab = GetHealFXPrefabPool();
		if(poolPrefab != null) {
			ParticlePoolObject pParticle = poolPrefab.Spawn<ParticlePoolObject>(Vector3.zero, null, pTarget.GetTransform());
			if(pParticle != null) {
				pParticle.GetTransform().localPosition = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Height is ignored, so only ground-plane distance counts.
	/// </summary>
	private float SqrDistance(BaseUnity u1, BaseUnity u2) {
		Vector3 v1 = u1.GetTransform().position;
		Vector3 v2 = u2.GetTransform().position;
		v1.y = 0;
		v2.y = 0;
		return Vector3.SqrMagnitude(v1-v2);
	}

	/// <summary>
	/// Falls back to a lookup by name when the field is null.
	/// </summary>
	private SpawnPool GetHealFXPrefabPool() {
		return this.m_pPoolHealModelFX ?? PoolManager.GetInstance().GetPool<SpawnPool>(FX_HEAL_ACTIVATION + "Pool");
	}

	private SpawnPool GetNearbyCureFXPool() {
		return this.m_pPoolNearbyCureFX ?? PoolManager.GetInstance().GetPool<SpawnPool>(FX_AURA_LOOP + "Pool");
	}
}

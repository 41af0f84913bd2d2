/*
 * Melee hero: when the attack event fires with the target in range, it plays the melee sound,
 * spawns a standard hit effect at the target and applies its current attack damage. The hit-effect
 * pool is created under the name FX_StandardHitPool and found again by that name.
 */
using UnityEngine;

public class Maximus : BaseHero
{
	public Maximus()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void CreateFXPools()
	{
		base.CreateFXPools();

		if (m_pNormalShootEffectPool == null)
		{
			GameObject _Prefab = ResourceDefs.GetParticlesPrefab("FX_StandardHit");
			m_pNormalShootEffectPool = SpawnPool.Create(_Prefab, "FX_StandardHitPool", true, 2, 0);
			m_pNormalShootEffectPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}
	}

	public override void OnAnimAttackTriggered()
	{
		if (TargetUnity != null && IsInAttackRange(TargetUnity))
		{
			base.OnAnimAttackTriggered();
			PlaySound(ENEMIES_SOUND_LIST.MELEEATTACK);
			if (GetCurrentMuzzlePool() != null)
			{
				GetCurrentMuzzlePool().Spawn<ParticlePoolObject>(Target.GetPosition(), Quaternion.Euler(90f, 270f, 0f), null);
			}
			// Damage is passed negated: a current damage of 40 is applied as -40.
			ApplyDamage(TargetUnity, -GetCurrentAttackDamage(), Target.GetPosition(), DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
		}
	}

	public override SpawnPool GetNormalMuzzlePool()
	{
		if (m_pNormalShootEffectPool == null)
		{
			m_pNormalShootEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_StandardHitPool");
		}

		return m_pNormalShootEffectPool;
	}
}

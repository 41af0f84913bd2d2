/*
 * Melee hero whose hit effect depends on the clip playing: while Attack01 plays it spawns the
 * GilgaSmash effect at m_attackPosition, and otherwise the current muzzle effect, then applies its
 * current attack damage, negated, to the target. The smash pool is built in CreateFXPools and
 * found again by name.
 */
using UnityEngine;

public class Maximus_Charger : BaseHero
{
	private SpawnPool m_gilgaSmashFXPool;
	
	public Maximus_Charger()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void CreateFXPools()
	{
		base.CreateFXPools();

		// Unlike the other pools, this one is created on every call without checking the field
		// first.
		GameObject _Prefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_Hero04_GilgaSmash");
		m_gilgaSmashFXPool = SpawnPool.Create(_Prefab, "FX_Hero04_GilgaSmashPool", true, 2, 0);
		m_gilgaSmashFXPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
	}

	public override void UpdateAttackSpeed()
	{
		base.UpdateAttackSpeed();
	}

	public override void OnAnimAttackTriggered()
	{
		if (GetTarget() && IsInAttackRange(GetTarget()))
		{
			PlaySound(ENEMIES_SOUND_LIST.MELEEATTACK);

			// The effect is chosen by the clip that is playing when the event fires, not by which
			// attack was requested.
			if (GetAnimation().IsPlaying("Attack01"))
			{
				if (GetGilgaSmashFXPool() != null)
				{
					GetGilgaSmashFXPool().Spawn<ParticlePoolObject>(m_attackPosition.position, Quaternion.identity, null);
				}
			}
			else if (GetCurrentMuzzlePool() != null)
			{
				GetCurrentMuzzlePool().Spawn<ParticlePoolObject>(m_attackPosition.position, Quaternion.identity, null);
			}
			
			ApplyDamage(GetTarget(), -GetCurrentAttackDamage(), GetTarget().GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
		}
	}
	
	public SpawnPool GetGilgaSmashFXPool()
	{
		if (m_gilgaSmashFXPool == null)
		{
			m_gilgaSmashFXPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Hero04_GilgaSmashPool");
		}

		return m_gilgaSmashFXPool;
	}
}

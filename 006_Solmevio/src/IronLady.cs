/*
 * Ranged hero that fires pooled DirectShootBullet projectiles. CreatePools builds the bullet,
 * muzzle-flash and impact pools, naming them so the lazy getters can find them later through
 * PoolManager, and Initialize makes the normal bullet pool current. The attack animation event
 * spawns a bullet and a muzzle flash at m_attackPosition, turns the hero toward the target and
 * picks the shot sound by which pool is current. The special attack uses the special pool, with no
 * range check and no flash.
 */
using UnityEngine;

public class IronLady : BaseHero
{
	public IronLady()
	{
	}

	public override void Initialize()
	{
		base.Initialize();

		// The current pool resolves through GetNormalBulletPool, which looks the pool up by name
		// if this instance's field is still empty.
		SetCurrentBulletPool(GetNormalBulletPool());
	}

	public override void CreatePools()
	{
		base.CreatePools();

		// Each block runs only while its field is null, so repeated calls don't duplicate pools,
		// and every pool is parented under the shared particles pool object.
		if (m_normalBulletPool == null)
		{
			GameObject _Prefab = ResourceDefs.GetBulletPrefab("IronLadyNormalBullet");
			m_normalBulletPool = SpawnPool.Create(_Prefab, "IronLadyNormalBulletPool", true, 3, 0);
			m_normalBulletPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}

		if(m_specialBulletPool == null)
		{
			GameObject _Prefab = ResourceDefs.GetBulletPrefab("IronLadySpecialBullet");
			m_specialBulletPool = SpawnPool.Create(_Prefab, "IronLadySpecialBulletPool", true, 3, 0);
			m_specialBulletPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}

		if (m_pNormalShootEffectPool == null)
		{
			GameObject _Prefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_IronLady_ShotFlashEffect");
			m_pNormalShootEffectPool = SpawnPool.Create(_Prefab, "FX_IronLady_ShotFlashEffectPool", true, 1, 0);
			m_pNormalShootEffectPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}

		if (m_pSpecialShootEffectPool == null)
		{
			GameObject _Prefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_IronLady_SpecialShotFlashEffect");
			m_pSpecialShootEffectPool = SpawnPool.Create(_Prefab, "FX_IronLady_SpecialShotFlashEffectPool", true, 1, 0);
			m_pSpecialShootEffectPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
        }

		// The impact pool is kept in no field; its existence is checked through PoolManager
		// instead.
		if (PoolManager.GetInstance().GetPool<SpawnPool>("FX_IronLady_ShotExplosionPool") == null)
		{
			GameObject _Prefab = ResourceDefs.GetParticlesPrefab("Hero02/FX_IronLady_NormalShootImpact");
			SpawnPool _Pool = SpawnPool.Create(_Prefab, "FX_IronLady_NormalShootImpactPool", true, 3, 0);
			_Pool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}
	}

	public virtual void UpdateMovementSpeed()
	{
	}

	public override void UpdateAttackSpeed()
	{
		base.UpdateAttackSpeed();
	}

	public override void OnAnimAttackTriggered()
	{
		// Each condition uses Unity's object truth test, so the shot is skipped when the target is
		// gone, out of range, or no bullet pool is current.
		if(GetTarget() && IsInAttackRange(GetTarget()) && GetCurrentBulletPool())
		{
			base.OnAnimAttackTriggered();

			DirectShootBullet _pBullet = GetCurrentBulletPool().Spawn<DirectShootBullet>(m_attackPosition.position, Quaternion.identity);
			// GetCurrentMuzzlePool resolves the normal flash pool by name on first use.
			ParticlePoolObject pParticle = GetCurrentMuzzlePool().Spawn<ParticlePoolObject>(m_attackPosition.position, m_attackPosition.rotation);
	
			if (_pBullet)
			{
				// Configuramos la información del proyectil
				_pBullet.Initialize(this, GetTarget(), GetTarget().GetTransform().position, GetCurrentAttackDamage(), GetAttackSplashRadius());

				_pBullet.StartShoot(this, GetTarget());

				LookAtPoint(GetTarget().GetTransform().position);
				// jugar sonido de disparo
				if (GetCurrentBulletPool() == GetNormalBulletPool())
				{
					PlaySound(ENEMIES_SOUND_LIST.RANGEATTACK);
				}
				else
				{
					VelsaniaAudioList.GetInstance().Play("ironlady-hero-blastshot", 0f, GetTransform().position);
				}
			}
		}
	}
		
	public override void OnSpecialAnimAttack()
	{
		// The special attack checks only the target and the special pool, not the range, and
		// spawns no muzzle flash or shot sound.
		if(GetTarget() && GetSpecialBulletPool())
		{
			base.OnSpecialAnimAttack();

			DirectShootBullet _pBullet = GetSpecialBulletPool().Spawn<DirectShootBullet>(m_attackPosition.position, Quaternion.identity);
			if (_pBullet)
			{
				_pBullet.Initialize(this, GetTarget(), GetTarget().GetTransform().position, GetCurrentAttackDamage(), GetAttackSplashRadius());
				_pBullet.StartShoot(this, GetTarget());
				LookAtPoint(GetTarget().GetTransform().position);
			}
		}
	}
		
	public override void OnBulletHit(BaseBullet.BULLET_HIT_INFO hitInfo)
	{
		// Only the impact sound is played here; no damage is applied, since the damage value was
		// already passed to the bullet's Initialize.
		if (hitInfo.m_pHitTarget != null)
		{
			PlaySound(ENEMIES_SOUND_LIST.RANGEATTACK_IMPACT);
		}
	}
		
	public override Vector3 GetAttackPosition()
	{
		return m_attackPosition.position;
	}

	/// <summary>
	/// Falls back to a PoolManager lookup under the same name CreatePools registers and caches the
	/// result in the field.
	/// </summary>
	public override SpawnPool GetNormalBulletPool()
	{
		if (m_normalBulletPool == null)
		{
			m_normalBulletPool = PoolManager.GetInstance().GetPool<SpawnPool>("IronLadyNormalBulletPool");
		}

		return m_normalBulletPool;
	}

	public override SpawnPool GetSpecialBulletPool()
	{
		if (m_specialBulletPool == null)
		{
			m_specialBulletPool = PoolManager.GetInstance().GetPool<SpawnPool>("IronLadySpecialBulletPool");
		}
		
		return m_specialBulletPool;
	}

	/// <summary>
	/// On the first call this caches the normal flash pool as the current one, and later calls
	/// return it with no lookup.
	/// </summary>
	public override SpawnPool GetCurrentMuzzlePool()
	{
		if (m_pCurrentShootEffectPool == null)
		{
			m_pCurrentShootEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_IronLady_ShotFlashEffectPool");
		}

		return m_pCurrentShootEffectPool;
	}
}

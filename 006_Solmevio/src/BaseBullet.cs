/*
 * Base class for pooled projectiles that report hits back to the shooter. OnSpawn caches the
 * transform and child particle systems, resets the per-shot state and makes the impact pool.
 * StartShoot then picks either the target unit or, when the target evades, a fixed miss point.
 * FixedUpdate only keeps the destination in sync with a living target and starts particles once
 * the bullet has moved; the class never moves the transform itself. OnReachTarget spawns the
 * impact effect and passes a BULLET_HIT_INFO to the shooter.
 */
using System;
using UnityEngine;

public abstract class BaseBullet : BaseMonoBehaviour, IPoolObject
{
	//! Estrutura com o ponto inicial, ponto final, a unidade atingida e a propria bullet que realizou o impacto
	public struct BULLET_HIT_INFO
	{
		public BULLET_HIT_INFO(Vector3 vStartPos, Vector3 vFinalPos, BaseUnity pHitTarget, BaseBullet pBullet = null)
		{
			m_vStartPos = vStartPos;
			m_vFinalPos = vFinalPos;
			m_pHitTarget = pHitTarget;
			m_pBullet = pBullet;
		}

		public Vector3 m_vStartPos;
		public Vector3 m_vFinalPos;
		public BaseUnity m_pHitTarget;
		public BaseBullet m_pBullet;
	}

	protected IBulletShooter m_pShooter;                                          // Dono do disparo: torre ou unidade

	[SerializeField]
	protected float m_fSpeed = 1.0f;

	protected BaseUnity m_pTarget;
	protected bool m_bMoving;                                                     // Informa se esta em movimento
	protected Transform m_tTarget;                                                // Target do disparo
	/// <summary>
	/// Null means no destination yet, and DidReachTarget returns false while it is null.
	/// </summary>
	protected Vector3? m_vTargetPosition;
	/// <summary>
	/// When true, FixedUpdate stops tracking the unit and the bullet heads for a fixed point.
	/// </summary>
	protected bool m_bUsingFinalPosition;
	protected Transform m_tTransform;

	protected bool m_bFakeBullet;
	protected Vector3 m_vStartPos;
	/// <summary>
	/// Counts arrivals since the last Reset, so IsFirstHit is true right after the first one and
	/// ReShoot keeps adding to it.
	/// </summary>
	private int m_iHitCount;

	[SerializeField]
	protected GameObject m_pBulletModel;

	/// <summary>
	/// Makes PlayParticles run only once per spawn; OnSpawn clears it.
	/// </summary>
	protected bool m_bChangedPosition;

	[SerializeField]
	protected float m_fHideBulletBeforeDespawn;

	protected IPool m_pool;

	[SerializeField]
	protected bool m_useImpactParticle;

	[SerializeField]
	protected bool m_followExplosionObject;

	public string m_impactParticleName;

	public string m_impactParticlePoolName;
	protected SpawnPool m_pImpactEffectPool;

	protected ParticleSystem[] m_particleSystem;


	protected override void Awake()
	{
		base.Awake();

		if (Application.isPlaying)
		{
			ClearParticles();
		}
	}

	public virtual void Initialize(BaseUnity pOwner, BaseUnity pTarget, Vector3 pPosition, float pDamage, float pSplashRadius = 0) {}
	/// <summary>
	/// Builds the impact pool only if impact particles are enabled and no pool with that name
	/// exists in PoolManager, so bullets with the same name share one pool.
	/// </summary>
	public virtual void CreatePools()
	{
		if (this.HasImpactParticle() && this.GetImpactEffectPool() == null)
		{
			GameObject impactPrefab = ResourceDefs.GetParticlesPrefab(m_impactParticleName);
			m_pImpactEffectPool = SpawnPool.Create(impactPrefab, GetImpactParticlePoolName(), true, 4);
		}
	}

	protected virtual void FixedUpdate()
	{
		if (m_bMoving == false)
		{
			return;
		}

		// A dead or invincible target is dropped and m_vTargetPosition keeps its last tracked
		// value, so the bullet finishes at that spot.
		if (m_tTarget != null && m_pTarget != null && m_bUsingFinalPosition == false)
		{
			if (m_pTarget.IsDead() || m_pTarget.IsInvencible())
			{
				m_pTarget = null;
			}
			else
			{
				// Atualiza a posicao final caso ainda possua target e a posicao final nao esteja fixa
				m_vTargetPosition = GetTargetPosition();
			}
		}

		// hasChanged is never cleared here, so the flag is what keeps particles from being
		// restarted on every step after the first move.
		if (!m_bChangedPosition && GetTransform().hasChanged)
		{
			m_bChangedPosition = true;
			this.PlayParticles();
		}
	}

	/// <summary>
	/// The transform must be cached before Reset, because Reset reads its position into
	/// m_vStartPos.
	/// </summary>
	public virtual void OnSpawn()
	{
		if (m_tTransform == null)
		{
			m_tTransform = base.transform;
		}

		if (m_particleSystem == null)
		{
			m_particleSystem = GetComponentsInChildren<ParticleSystem>();
		}

		if (m_pBulletModel != null)
		{
			m_pBulletModel.SetActive(true);
		}

		ClearParticles();

		m_bChangedPosition = false;

		Reset();

		CreatePools();
	}
	public virtual void OnDespawn()
	{
		Reset();
	}
	public virtual void OnDespawnIn(float fTime)
	{
	}

	public IPool PoolOwner
	{
		get { return m_pool; }
		set { m_pool = value; }
	}

	/// <summary>
	/// Does nothing and returns false while a shot is in flight. A target that evades turns the
	/// bullet into a fake one aimed at the target's position, with y set to 1 and x and z each
	/// moved 5 units in a random direction. For example, a target at (10,0,20) gives one of
	/// (15,1,25), (5,1,25), (15,1,15) or (5,1,15). A null target counts as a hit and clears the
	/// target.
	/// </summary>
	public virtual bool StartShoot(IBulletShooter shooter, BaseUnity target, Vector3 ? vStartPos = null)
	{
		if (m_bMoving == false)                                                    // Inicia o disparo apenas se nao estiver se movendo
		{
			m_bMoving = true;

			SetTowerOwner(shooter);

			bool pCanHit = true;

			if(target != null && target.HasEvasion() && target.TryEvade())
			{
				pCanHit = false;
			}

			// caso o disparo acerte o target, entao define a unity como target, caso contrario, joga para uma posicao aleatoria dentro do splash, com isso o disparo nao fara nenhum dano
			if(pCanHit)
			{
				m_bUsingFinalPosition = false;
				SetFakeBullet(false);
				SetTarget(target);
			}
			else
			{	
				Vector3 pPosition = target.GetPosition();
				
				pPosition.y = 1f;
				pPosition.x += (5f * ((UnityEngine.Random.value > 0.5f)? 1f : -1f)); 
				pPosition.z += (5f * ((UnityEngine.Random.value > 0.5f)? 1f : -1f)); 
				
				SetTargetFinalPosition(pPosition);
				SetFakeBullet(true);
			}

			// Without vStartPos the bullet leaves from wherever it is; the start point in the hit
			// info is still the one Reset recorded.
			if (vStartPos != null)
			{
				m_tTransform.position = vStartPos.Value;
				m_tTransform.position = vStartPos.Value;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reuses the current shooter and falls back to the last target. It only fires once m_bMoving
	/// is false, as after OnReachTarget.
	/// </summary>
	public virtual bool ReShoot(BaseUnity pNewTarget = null, Vector3? vStartPos = null)
	{
		if (pNewTarget == null)
		{
			pNewTarget = m_pTarget;
		}

		return StartShoot(m_pShooter, pNewTarget, vStartPos);
	}

	/// <summary>
	/// The hit threshold is the distance covered in one step. For example, a speed of 20 with a
	/// deltaTime of 0.02 counts anything closer than 0.4 units.
	/// </summary>
	protected bool DidReachTarget()
	{
		// Calcula a a distancia entre o disparo e o target
		if (m_vTargetPosition != null)
		{
			float fDistance = Vector3.Distance(m_tTransform.position, m_vTargetPosition.Value);

			// A distancia minima para considerar que acertou o alvo
			if (fDistance < GetMoveSpeed())
				return true;
		}

		return false;
	}

	/// <summary>
	/// Particles stop and the model hides on every call, but the impact, hit count and callback
	/// happen only while moving, so a repeat call adds no second hit.
	/// </summary>
	protected virtual void OnReachTarget()
	{
		this.StopParticles();


		if(m_pBulletModel != null)
		{
			m_pBulletModel.SetActive(false);
		}

		if (m_bMoving)
		{
			if (GetImpactEffectPool() != null)
			{
				ParticlePoolObject impact = GetImpactEffectPool().Spawn<ParticlePoolObject>(m_vTargetPosition.Value, Quaternion.identity);
				if (impact != null && m_followExplosionObject && m_pTarget != null)
				{
					impact.GetTransform().parent = m_pTarget.GetTransform();
				}
			}

			// m_bMoving is cleared before OnBulletHit, so the shooter can call ReShoot from inside
			// the callback.
			m_bMoving = false;
			m_iHitCount++;

			// Callback que acertou o Target
			if (m_pShooter != null && m_vTargetPosition != null)
			{
				m_pShooter.OnBulletHit(new BULLET_HIT_INFO(m_vStartPos, m_vTargetPosition.Value, m_pTarget, this));
			}
		}
	}

	// Seta a torre dona da bullet (para calcular backfire, etc)
	protected void SetTowerOwner(IBulletShooter tower)
	{
		m_pShooter = tower;
	}

	/// <summary>
	/// A forced call or a non-positive hide delay despawns at once, otherwise the pool waits for
	/// that delay; PoolOwner must have been set by the pool.
	/// </summary>
	public void Despawn(bool bForce = false)
	{
		if (bForce || m_fHideBulletBeforeDespawn <= 0)
		{
			PoolOwner.Despawn(gameObject);
		}
		else
		{
			PoolOwner.Despawn(gameObject, m_fHideBulletBeforeDespawn);
		}
	}

	protected virtual void SetTarget(BaseUnity target)
	{
		// Localiza o centro do collider para usar de ponto de interseccao
		if (target != null)
		{
			m_tTarget = target.GetBulletPosition();
		}
		else
		{
			m_tTarget = null;
		}

		m_pTarget = target;
	}

	/// <summary>
	/// Needs m_tTransform set, since the current position becomes the shot's recorded start point.
	/// </summary>
	protected virtual void Reset()
	{
		m_iHitCount = 0;

		m_vStartPos = m_tTransform.position;

		// Reseta o Target
		SetTarget(null);

		m_vTargetPosition = null;

		m_bFakeBullet = false;
		m_bMoving = false;
		m_bUsingFinalPosition = false;
	}

	public void ClearParticles()
	{
		this.StopParticles(true);
	}

	public void PlayParticles()
	{
		if(m_particleSystem != null)
		{
			for(int i = 0; i < m_particleSystem.Length; ++i)
			{
				if(m_particleSystem[i] != null)
				{
					// Play(false) leaves out children; each child system is in the array already
					// and is handled on its own.
					m_particleSystem[i].Play(false);
					m_particleSystem[i].enableEmission = true;
				}
			}
		}
	}

	public void StopParticles(bool bClear = false)
	{
		if(m_particleSystem != null)
		{
			for(int i = 0; i < m_particleSystem.Length; ++i)
			{
				if(m_particleSystem[i] != null)
				{
					if(bClear)
					{
						m_particleSystem[i].Clear(false);
					}
					m_particleSystem[i].Stop(false);
					m_particleSystem[i].enableEmission = false;
				}
			}
		}
	}

	public int GetHitCount()
	{
		return m_iHitCount;
	}

	public bool IsFirstHit()
	{
		return m_iHitCount == 1;
	}

	protected float GetMoveSpeed()
	{
		return m_fSpeed * Time.deltaTime;
	}

	public void SetFakeBullet(bool bFake)
	{
		m_bFakeBullet = bFake;
	}

	public bool IsFakeBullet()
	{
		return m_bFakeBullet;
	}

	/// <summary>
	/// Looks the pool up by name until one is found and caches it; it returns null, and tries again
	/// next call, if none exists.
	/// </summary>
	public virtual SpawnPool GetImpactEffectPool()
	{
		if (m_pImpactEffectPool == null)
		{
			m_pImpactEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>(GetImpactParticlePoolName());
		}
		return m_pImpactEffectPool;
	}

	/// <summary>
	/// Returns zero with no target. A living target gives its aim transform raised by half the
	/// collider's Y radius, so y 1 with radius 2 gives y 2. A dead target gives the unit's root
	/// position.
	/// </summary>
	public Vector3 GetTargetPosition()
	{
		if (m_pTarget == null)
		{
			return Vector3.zero;
		}

		if (!m_pTarget.IsDead())
		{
			Vector3 pos = m_tTarget.position;
			if (m_pTarget.GetCollider() != null)
			{
				pos.y += m_pTarget.GetColliderRadiusY() * 0.5f;
			}

			return pos;
		}
		else
		{
			return m_pTarget.GetTransform().position;
		}
	}

	protected bool HasImpactParticle() { return m_useImpactParticle; }

	/// <summary>
	/// Without an explicit pool name the particle name plus "Pool" is used, so "Spark" gives
	/// "SparkPool".
	/// </summary>
	protected string GetImpactParticlePoolName()
	{
		if (String.IsNullOrEmpty(m_impactParticlePoolName))
		{
			return m_impactParticleName + "Pool";
		}else{
			return m_impactParticlePoolName;
		}
	}

	public void SetTargetFinalPosition(Vector3 vPos)
	{
		m_bUsingFinalPosition = true;
		m_vTargetPosition = vPos;
	}
}

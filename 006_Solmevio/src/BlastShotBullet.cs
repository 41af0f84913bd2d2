/*
 * A splash projectile whose explosion damages every enemy unit near the impact point. The chosen
 * target takes full damage and other units take m_splashMult of it. Initialize stores the owner,
 * target and radius and starts the particle trail, and DirectShootBullet moves the bullet.
 * OnReachTarget deals the damage, spawns the explosion effect from a pool looked up by name, and
 * despawns the bullet.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlastShotBullet : DirectShootBullet
{
    public BaseUnity m_Owner;
    [SerializeField]
    private BaseUnity m_Target;
    private float m_Damage;
    public float m_damageBonus;
    public float m_splashMult;

    private ParticleEmitter m_particleEmmiter;

    private SpawnPool m_explosionPool;

    public override void Initialize(BaseUnity pOwner, BaseUnity target, Vector3 pPosition, float dam, float pSplashRadius = 0.0f)
    {
        m_Target = target;
        m_Damage = dam;
        m_Owner = pOwner;
        m_SplashRadius = pSplashRadius;

        if (!m_particleEmmiter)
        {
            m_particleEmmiter = gameObject.GetComponentInChildren<ParticleEmitter>();
        }

        if (m_particleEmmiter)
        {
            m_particleEmmiter.emit = true;
        }
    }
    
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // Losing the target position mid-flight ends the shot with no damage and no explosion.
        if (m_bMoving && !m_vTargetPosition.HasValue)
        {
            m_bMoving = false;
            Despawn();
        }

    }
    
    protected override void OnReachTarget()
    {
        // m_bMoving keeps the impact from being handled twice for one shot.
        if (m_bMoving)
        {
            base.OnReachTarget();
            
            m_bMoving = false;

            if (m_particleEmmiter)
            {
                m_particleEmmiter.ClearParticles();
            }

            // Damage is dealt only with a positive radius on a real bullet; otherwise only the
            // explosion effect spawns.
            if (m_SplashRadius > 0.0f && !IsFakeBullet())
            {
                Vector3 explosionPos = GetPosition();

                List<BaseUnity> listUnities = IAHelper.OverlapUnities(explosionPos, m_SplashRadius, m_Owner.GetEnemyLayer(), TeamType.NONE);

                // Damage is taken from the owner's stats at the moment of impact. For example,
                // attack 100 plus bonus 20, times a factor of 1.5, gives 180; with m_splashMult at
                // 0.5, other units take 90.
                float finalDamage = m_Owner.GetAttackDamage() + m_damageBonus;
                finalDamage *= m_Owner.GetDamageFactor();

                for (int i = 0; i < listUnities.Count; i++)
                {
                    BaseUnity hit = listUnities[i];
                    if (hit != null)
                    {
                        float currentDamage = finalDamage;

                        if (hit != m_Target)
                        {
                            currentDamage *= m_splashMult;
                        }

                        // Apply damage
                        m_Owner.ApplyDamage(hit, -currentDamage, explosionPos, DamageType.MAGIC, ATTACK_TYPE.SKILL_ATTACK);
                    }
                }
            }

            GetExplosionPool().Spawn<ParticlePoolObject>(GetTransform().position, Quaternion.identity, null);
            
            Despawn();
        }
    }

    public SpawnPool GetExplosionPool()
    {
        if (m_explosionPool == null)
        {
            // Fetched by name on first use and cached for later impacts.
            m_explosionPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_IronLady_BlastShotExplosionPool");
        }
        return m_explosionPool;
    }
}

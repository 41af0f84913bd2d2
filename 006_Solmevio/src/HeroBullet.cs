/*
 * A basic-attack projectile that deals damage on arrival. It hits either its single target or,
 * with a splash radius, every unit in range on a different team from its owner. Initialize sets
 * the owner, target, damage and radius and starts the trail. The inherited flight calls
 * OnReachTarget, which applies damage unless the shot is fake, spawns an impact effect when a pool
 * exists, and despawns.
 */
using UnityEngine;

public class HeroBullet : DirectShootBullet
{
    private BaseUnity m_Owner;
    [SerializeField]
    private BaseUnity m_Target;
    private float m_Damage;

    private ParticleEmitter m_particleEmmiter;
    private SpawnPool m_pImpactEffectPoolForHeroBullet;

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
        // Stops and despawns a shot whose target position vanished in flight, before it can deal
        // damage.
        if (m_bMoving && !m_vTargetPosition.HasValue)
        {
            m_bMoving = false;
            Despawn();
        }

    }

    protected override void OnReachTarget()
    {
        // m_bMoving makes the impact run only once per shot.
        if (m_bMoving)
        {
            // The base despawns the bullet, which clears its fake mark, so the mark is read first.
            bool bFake = IsFakeBullet();
            base.OnReachTarget();
            m_bMoving = false;
            
            if (m_particleEmmiter)
            {
                m_particleEmmiter.ClearParticles();
            }

            // Fake shots skip damage but still show the impact effect.
            if (!bFake)
            {
                if (m_SplashRadius > 0.0f)
                {
                    // Every collider in the sphere is checked. Any object with a BaseUnity on a
                    // team unlike the owner's is hit, and objects without a BaseUnity are skipped.
                    Collider[] hitColliders = Physics.OverlapSphere(GetTransform().position, m_SplashRadius);
                    for (int i = 0; i < hitColliders.Length; i++)
                    {
                        BaseUnity hit = hitColliders[i].gameObject.GetComponent<BaseUnity>();
                        if (hit != null && hit.GetUnityTeam() != m_Owner.GetUnityTeam())
                        {
                            // Apply damage
                            m_Owner.ApplyDamage(hit, -m_Damage, GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
                        }
                    }
                }
                else
                {
                    // Without splash, only m_Target is hit, with the damage passed to Initialize.
                    m_Owner.ApplyDamage(m_Target, -m_Damage, GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
                }
            }
            // The impact pool is optional; with none, the bullet just despawns.
            if (GetImpactEffectPool() != null)
            {
                GetImpactEffectPool().Spawn<ParticlePoolObject>(GetTransform().position, Quaternion.identity, null);
            }
            Despawn();
        }
    }
}

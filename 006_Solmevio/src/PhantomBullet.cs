/*
 * A projectile that deals damage on arrival, either to one target or, with a positive splash
 * radius, to every unit of another team within range. Initialize records the owner, target, damage
 * and radius and starts the particle trail. Flight comes from DirectShootBullet, and OnReachTarget
 * stops the trail, applies damage through the owner, and despawns the bullet.
 */
using UnityEngine;

public class PhantomBullet : DirectShootBullet
{
    public BaseUnity m_Owner;
    [SerializeField]
    private BaseUnity m_Target;
    public GameObject m_ExplosionPrefab;
    private float m_Damage;

    private ParticleEmitter m_particleEmmiter;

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
        // A shot that loses its target position in flight stops and despawns without dealing
        // damage.
        if (m_bMoving && !m_vTargetPosition.HasValue)
        {
            m_bMoving = false;
            Despawn();
        }

    }
    
    protected override void OnReachTarget()
    {
        // Keeps one impact from being handled twice.
        if (m_bMoving)
        {
            base.OnReachTarget();

            m_bMoving = false;
            
            if (m_particleEmmiter)
            {
                m_particleEmmiter.ClearParticles();
            }

            // A missing owner is logged and the bullet despawns without dealing damage. A missing
            // target is only logged, and execution continues into the damage code.
            if (!m_Owner)
            {
                Debug.Log("Bullet has no OWNER!");
                Despawn();
                return;
            }
            if (!m_Target)
            {
                Debug.Log("Bullet has no TARGET");
            }
            if (m_SplashRadius > 0.0f)
            {
                // Splash reaches every collider in the sphere; objects with no BaseUnity, or on
                // the owner's team, are skipped.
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
                // Damage is passed in negated, with the bullet's impact point as its position.
                m_Owner.ApplyDamage(m_Target, -m_Damage, GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
            }
            // Every path that reaches this block ends with a despawn, whether or not damage was
            // dealt.
            Despawn();
        }
    }
}

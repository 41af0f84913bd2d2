/*
 * Flies a rocket toward where its target stood at launch. On arrival the owner deals the stored
 * damage to that target, a pooled explosion and a sound play at the rocket's position, and the
 * rocket despawns.
 */
using UnityEngine;

public class ArtilleryRocket : DirectShootBullet
{
    public BaseUnity m_Owner;
    public GameObject m_ExplosionPrefab;
    public SpawnPool m_explosionPool;
    [SerializeField]
    private BaseUnity m_Target;
    public float m_Damage;

	public void Initialize(BaseUnity owner, BaseUnity target, float dam) 
    {
        m_Target = target;
        m_vTargetPosition = target.GetTransform().position;
        m_Damage = dam;
        m_Owner = owner;
	    m_Owner = owner;
        m_bMoving = true;
        // Scales the prefab speed by a random factor from 0.65 to 1, so a speed of 20 becomes
        // something between 13 and 20.
        m_fSpeed *= PRNGOrganizer.Instance.NextFloat("Artillery-Rocket-Speed", 0.65f, 1f);

        if (!m_explosionPool)
        {
            m_explosionPool = PoolManager.GetInstance().GetPool<SpawnPool>("SmallThoriumExplosionPool");
        }
	}

    protected override void OnReachTarget()
    {
        base.OnReachTarget();

        // The damage is passed to the owner's ApplyDamage as a negative amount.
        m_Owner.ApplyDamage(m_Target, -m_Damage, transform.position, DamageType.NORMAL, ATTACK_TYPE.SKILL_ATTACK);

        this.CreateExplosion();
        this.DestroyObject();
    }

    private void CreateExplosion() {
        m_explosionPool.Spawn<ParticlePoolObject>(transform.position, Quaternion.identity);
        VelsaniaAudioList.GetInstance().Play("Small_Explosion", 0, transform.position);
    }

    private void DestroyObject() {
        Despawn(false);
    }

}

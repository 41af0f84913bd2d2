/*
 * Pooled explosion effect: PlayAnim places it at a point, scales it to a requested size, turns it
 * randomly and plays its clip, then a timed OnFinish hands the object back to the pool held in
 * PoolOwner. The owning pool must set PoolOwner before PlayAnim runs, because OnFinish despawns
 * through it.
 */
using UnityEngine;

public class EnemyExplosionParts : BaseMonoBehaviour, IPoolObject
{
    public Animation m_pAnimation;
    private Vector3 m_pOriginalSize;
    private IPool m_pool;

    private static string EXPLOSION_ANIM_NAME = "explode";

    public override void Start()
    {
        base.Start();
        if (!m_pAnimation)
        {
            m_pAnimation = GetComponentInChildren<Animation>();
        }
        // Zeroed here so GetOriginalSize picks its default on first use.
        m_pOriginalSize = Vector3.zero;
    }

    private Vector3 GetOriginalSize()
    {
        if (m_pOriginalSize == Vector3.zero)
        {
            m_pOriginalSize = new Vector3(5, 5, 5);
        }
        return m_pOriginalSize;
    }

    public void PlayAnim(Vector3 pPos, Vector3 pSize)
    {
        if (!m_pAnimation)
        {
            Debug.LogError("ExplosionParts animation not found");
            return;
        }

        m_pAnimation.Stop();
        m_pAnimation.Play(EXPLOSION_ANIM_NAME);
        transform.position = pPos;
        Vector3 pOriginalSize = GetOriginalSize();
        // Scale is the requested size divided by the base size, e.g. pSize (10,10,5) over (5,5,5)
        // gives (2,2,1).
        Vector3 pScale = new Vector3(pSize.x / pOriginalSize.x, pSize.y / pOriginalSize.y, pSize.z / pOriginalSize.z);
        transform.localScale = pScale;
        // Rotate adds to the current rotation, so a reused object keeps turning further from where
        // it was.
        transform.Rotate(0, UnityEngine.Random.Range(0, 360), 0);
        // The clip length plus one second of slack before the object returns to the pool.
        Invoke("OnFinish", m_pAnimation[EXPLOSION_ANIM_NAME].length + 1.0f);
    }

    public void OnFinish()
    {
        PoolOwner.Despawn(gameObject);
    }

    public void OnSpawn()
    {
    }

    public void OnDespawn()
    {
    }

    public void OnDespawnIn(float fTime)
    {
    }

    // getters and setters
    public IPool PoolOwner
    {
        get
        {
            return m_pool;
        }
        set
        {
            m_pool = value;
        }
    }
}

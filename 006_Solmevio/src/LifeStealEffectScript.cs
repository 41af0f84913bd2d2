/*
 * Moves a projectile from a source unit toward a destination unit and hands over a heal amount on
 * arrival. Initialize places it at the source and stores the destination, amount and one callback.
 * Update homes in on the destination at m_speed units per second, aiming at its position raised by
 * GetColliderRadiusY. Arrival invokes the callback and despawns; if the destination dies first it
 * despawns without calling it.
 */
using UnityEngine;

public class LifeStealEffectScript : BaseProjectile
{
    public delegate void OnReachedDelegate( float pHealAmount );

    public OnReachedDelegate m_onTargetReachedCallback;
    public float m_speed = 10f;
    //The minimum distance to reach to the target
    public float m_minReachDistance = 2f;


    private BaseUnity m_target;
    private float m_healAmount;

    public void Initialize( BaseUnity pTarget, BaseUnity pDestiny, float pHealAmount, OnReachedDelegate pCallback )
    {
        Vector3 pPosition = pTarget.GetTransform().position;
        // The start height is set to the collider Y radius itself, not added to the source's
        // height.
        pPosition.y = pTarget.GetColliderRadiusY();
        GetTransform().position = pPosition;

        m_target = pDestiny;

        m_healAmount = pHealAmount;

        // Clearing before += keeps only this callback if Initialize is called again on the same
        // instance.
        m_onTargetReachedCallback = null;
        m_onTargetReachedCallback += pCallback;

        InitParticles();
    }

    private void Update()
    {
        if (m_target != null)
        {
            if (m_target.IsAlive())
            {
                Vector3 pYOffset = new Vector3(0, m_target.GetColliderRadiusY(), 0);
                Vector3 pTargetPosition = m_target.GetTransform().position + pYOffset;
                Vector3 pPosition = pTargetPosition - GetTransform().position;
                GetTransform().position += pPosition.normalized * Time.deltaTime * m_speed;

                // sqrMagnitude is compared directly with m_minReachDistance, so the default 2
                // means a reach radius of about 1.41 units; the offset is the one measured before
                // this frame's move.
                if (pPosition.sqrMagnitude <= m_minReachDistance)
                {
                    OnTargetReached();
                }
            }
            else
            {
                Despawn(false);
            }
        }
    }

    public void OnTargetReached()
    {
        if (m_onTargetReachedCallback != null)
        {
            m_onTargetReachedCallback(m_healAmount);
        }
        // Cleared after the call so the heal is delivered once.
        m_onTargetReachedCallback = null;
        Despawn();
    }

    public override void Despawn(bool bForce = false)
    {
        m_target = null;
        base.Despawn(bForce);
    }
}

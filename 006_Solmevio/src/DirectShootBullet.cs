/*
 * Base for bullets that fly straight at a stored target position on each physics step, optionally
 * turning as they go. On arrival they call OnReachTarget, and a shot whose target position is
 * cleared despawns.
 */
using UnityEngine;

public class DirectShootBullet : BaseBullet
{
    public bool m_bLookAtTarget;

    protected float m_SplashRadius;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (m_bMoving)
        {
            if (m_vTargetPosition.HasValue)
            {
                DoMove();

                if (m_bLookAtTarget)
                {
                    DoRotate();
                }

                if (DidReachTarget())
                {
                    OnReachTarget();
                }

            }
            else
            {
                Despawn();
            }
        }
    }

    protected override void OnReachTarget()
    {
        base.OnReachTarget();
        Despawn();
    }

    protected virtual void DoMove()
    {
        // MoveTowards never overshoots, so the bullet lands exactly on the point.
        m_tTransform.position = Vector3.MoveTowards(m_tTransform.position, m_vTargetPosition.Value, GetMoveSpeed());
    }

    protected virtual void DoRotate()
    {
        DoRotate(m_vTargetPosition.GetValueOrDefault());
    }

    protected void DoRotate(Vector3 vTarget)
    {
        // Bullet minus target makes the forward axis point away from the target, back along the
        // path. The zero check keeps LookRotation from getting a zero vector once the bullet sits
        // on the target.
        Vector3 direction = (m_tTransform.position - vTarget);
        if (direction != Vector3.zero)
        {
            Quaternion newRotation = Quaternion.LookRotation(direction);
            m_tTransform.rotation = newRotation;
        }
    }
}

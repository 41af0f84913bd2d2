/// <summary>
/// Drives a unit in a straight line toward a fixed point and damages whatever is near it. OnStart
/// plays the Attack02 animation at a pace tied to move speed and enlarges the unit. Each OnUpdate
/// damages every living unit in attack range and then steps the rigidbody toward the target through
/// DoFreeMovement. The action finishes once the unit's feet are close to the point on the XZ plane.
/// GetParentScale and SetScale work together to turn a wanted world scale into the local scale that
/// produces it.
/// </summary>
public class FSM_WalkDestroyAction : FSM_BaseAction
{
    /// <summary>
    /// Uniform scale applied at start. SetScale divides out the ancestors' scales, so the owner's
    /// own scale times theirs equals this value on each axis.
    /// </summary>
    const float UNITY_SCALE = 2.0f;
    const float SPEED_INCREASER = 5.5f;

    BaseAura m_pAura;
    UnityEngine.Vector3 m_vTargetPosition;

    public FSM_WalkDestroyAction(UnityEngine.Vector3 vPosition)
    {
        m_vTargetPosition = vPosition;
        m_eActionType = FSM_ACTION_TYPE.WALK_DESTROY;
    }

    protected override void OnStart()
    {
        base.OnStart();

        // The animation pace follows move speed: a move speed of 15 plays Attack02 at normal speed
        // and 7.5 at half speed. It is set before SetAnimation so the clip starts at that pace.
        m_pOwner.GetAnimation()["Attack02"].speed = m_pOwner.GetCurrentMoveSpeed() / 15.0f;
        m_pOwner.SetAnimation("Attack02", false, true, false);
        
        this.SetScale(new UnityEngine.Vector3(UNITY_SCALE, UNITY_SCALE, UNITY_SCALE));
    }

    private UnityEngine.Vector3 GetParentScale()
    {
        UnityEngine.Vector3 vScale = UnityEngine.Vector3.one;
        UnityEngine.Transform xParent = null;
        if (m_pOwner.GetTransform().parent)
        {
            xParent = m_pOwner.GetTransform().parent;
        }

        while (xParent)
        {
            // Multiplies in the reciprocal of each ancestor's local scale, nearest first. With a
            // parent of 0.5 and a grandparent of 4, the x factor is 2 * 0.25 = 0.5. With no
            // parent, the result stays one.
            vScale.x *= (1.0f / xParent.localScale.x);
            vScale.y *= (1.0f / xParent.localScale.y);
            vScale.z *= (1.0f / xParent.localScale.z);

            if (xParent.parent)
            {
                xParent = xParent.parent;
            }
            else
            {
                xParent = null;
            }
        }

        return vScale;
    }

    private void SetScale(UnityEngine.Vector3 globalScale)
    {
        UnityEngine.Vector3 vParentScale = this.GetParentScale();
        // The local scale is the wanted scale times the inverse ancestor product, so wanting 2
        // under a 0.5 parent gives a local scale of 4.
        m_pOwner.GetTransform().localScale = new UnityEngine.Vector3(globalScale.x * vParentScale.x, globalScale.y * vParentScale.y, globalScale.z *vParentScale.z);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // The search runs every update, so a living unit that stays in range is hit again on each
        // frame.
        System.Collections.Generic.List<BaseUnity> pUnits = IAHelper.GetEnemiesAround(this.GetOwner().GetPosition(), this.GetOwner().GetAttackRange(), this.GetOwner().GetUnityTeam(), this.GetOwner().GetEnemyLayer(), false);
        for (int i = 0; i < pUnits.Count; i++)
        {
            if (pUnits[i].IsDead())
            {
                continue;
            }

            // Each hit plays its own explosion sound and camera shake, so three units in range
            // give three of each in one frame.
            pUnits[i].TakeDamage(-999, m_pOwner.GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK, m_pOwner);
            VelsaniaAudioList.GetInstance().Play("Explosion", 0.0f, null);

            PlayerCamera pCam = (PlayerCamera)GameWorld.GetInstance().GetMainCamera();
            pCam.Shake(0.01f);
        }

        UnityEngine.Debug.DrawLine(m_pOwner.GetTransform().position, m_vTargetPosition, UnityEngine.Color.blue);
        this.DoFreeMovement();

        // The value 20 is compared with a squared XZ distance, so the action ends within about
        // 4.47 units of the target, whatever the height difference.
        if (RenrenorMath.XZSqrMagnitude(m_pOwner.GetFeetPosition(), m_vTargetPosition) < 20.0f)
        {
            this.Finish();
            return;
        }
    }

    public void DoFreeMovement()
    {
        UnityEngine.Vector3 pNextPos = m_vTargetPosition;
        // The target is lowered or raised to the owner's height so the direction, and with it the
        // velocity, stays horizontal.
        pNextPos.y = m_pOwner.GetTransform().position.y;

        UnityEngine.Vector3 pDir = pNextPos - m_pOwner.GetTransform().position;
        // Direction times boosted speed times frame time gives this frame's step. With move speed
        // 2 and a 0.02 s frame, the step is 2 * 5.5 * 0.02 = 0.22 units.
        UnityEngine.Vector3 pVelocity = (RenrenorMath.Normalize(pNextPos - m_pOwner.GetTransform().position)) * (m_pOwner.GetCurrentMoveSpeed() * SPEED_INCREASER) * UnityEngine.Time.deltaTime;

        this.LookAtPoint(m_vTargetPosition);

        // Check invalid
        if (float.IsNaN(pVelocity.x) || float.IsNaN(pVelocity.y) || float.IsNaN(pVelocity.z))
        {
            // If any component is NaN, the whole step is dropped, so the rigidbody is never sent
            // to a NaN position.
            pVelocity = UnityEngine.Vector3.zero;
        }

        UnityEngine.Vector3 pMovePosition = m_pOwner.GetTransform().position + pVelocity;
        // The destination is pinned to y = 0, so the unit moves on the ground plane whatever its
        // current height.
        pMovePosition.y = 0.0f;

        m_pOwner.m_pRigid.MovePosition(pMovePosition);
    }
}

/*
 * Gives an owner unit a circular trigger volume, called its aura, and keeps the m_AuraRange field
 * in step with the collider's radius. Initialize stores the owner, puts the object on the layer
 * named BaseTrigger and finds or builds the collider. A collider assigned in the inspector is used
 * first, then a SphereCollider already on the object; only if neither exists is a new sphere
 * added. The nested CircularCollider lets the same code read and write a sphere or a capsule, and
 * any other collider type is left untouched.
 */
using UnityEngine;

public class BaseTrigger : MonoBehaviour {
    //--------------------------------------------------------------------------
    public Collider m_AuraTrigger = null;
    //--------------------------------------------------------------------------
    public BaseUnity m_pOwner = null;
    //--------------------------------------------------------------------------
    public float m_AuraRange = 10;

    //==========================================================================
    public virtual void Initialize(BaseUnity pOwner) {
        m_pOwner = pOwner;
        gameObject.layer = LayerMask.NameToLayer("BaseTrigger");
        FindAuraTrigger();
    }
    //--------------------------------------------------------------------------
    public void FindAuraTrigger() {
        if (m_AuraTrigger == null) {
            // An assigned collider of any type is kept as it is; a SphereCollider is only looked
            // up when the field is empty.
            m_AuraTrigger = gameObject.GetComponent<SphereCollider>() as SphereCollider;
        }
        if (m_AuraTrigger == null) {
            CreateAuraCollider();
        }
        CircularCollider pCollider = GetCollider();
        if (pCollider != null) {
            // An existing collider's radius overrides the field. A sphere of radius 4 leaves
            // m_AuraRange at 4, not the default 10. The collider is also forced to be a trigger
            // centred on the object.
            m_AuraRange = pCollider.radius;
            pCollider.isTrigger = true;
            pCollider.center = Vector3.zero;
        }
    }
    //--------------------------------------------------------------------------
    private void CreateAuraCollider() {
        m_AuraTrigger = gameObject.AddComponent<SphereCollider>() as SphereCollider;
        // A newly added sphere takes the current m_AuraRange, which is 10 unless changed, so the
        // read-back in FindAuraTrigger keeps the same value.
        SetAuraRange(m_AuraRange);
    }
    //--------------------------------------------------------------------------
    public virtual void SetAuraRange(float fRange) {
        // The field updates even when no sphere or capsule is present; in that case no collider
        // radius changes.
        m_AuraRange = fRange;
        CircularCollider pCollider = GetCollider();
        if (pCollider != null) {
            pCollider.radius = fRange;
        }
    }

    #region CircularCollider

    /// <summary>
    /// Short-lived wrapper that forwards radius, isTrigger and center to a SphereCollider or
    /// CapsuleCollider. For other collider types, reads return 0, false or a zero vector and writes
    /// are ignored.
    /// </summary>
    protected class CircularCollider {
        //----------------------------------------------------------------------
        protected Collider m_pColliderSource = null;
        //----------------------------------------------------------------------
        public float radius {
            get {
                if (m_pColliderSource is SphereCollider) {
                    return ((SphereCollider)m_pColliderSource).radius;
                }
                else if (m_pColliderSource is CapsuleCollider) {
                    return ((CapsuleCollider)m_pColliderSource).radius;
                }
                return 0;
            }
            set {
                if (m_pColliderSource is SphereCollider) {
                    ((SphereCollider)m_pColliderSource).radius = value;
                }
                else if (m_pColliderSource is CapsuleCollider) {
                    ((CapsuleCollider)m_pColliderSource).radius = value;
                }
            }
        }
        public bool isTrigger {
            get {
                if (m_pColliderSource is SphereCollider) {
                    return ((SphereCollider)m_pColliderSource).isTrigger;
                }
                else if (m_pColliderSource is CapsuleCollider) {
                    return ((CapsuleCollider)m_pColliderSource).isTrigger;
                }
                return false;
            }
            set {

                if (m_pColliderSource is SphereCollider) {
                    ((SphereCollider)m_pColliderSource).isTrigger = value;
                }
                else if (m_pColliderSource is CapsuleCollider) {
                    ((CapsuleCollider)m_pColliderSource).isTrigger = value;
                }
            }
        }
        public Vector3 center {
            get {
                if (m_pColliderSource is SphereCollider) {
                    return ((SphereCollider)m_pColliderSource).center;
                }
                else if (m_pColliderSource is CapsuleCollider) {
                    return ((CapsuleCollider)m_pColliderSource).center;
                }
                return Vector3.zero;
            }
            set {
                if (m_pColliderSource is SphereCollider) {
                    ((SphereCollider)m_pColliderSource).center = value;
                }
                else if (m_pColliderSource is CapsuleCollider) {
                    ((CapsuleCollider)m_pColliderSource).center = value;
                }
            }
        }
        //----------------------------------------------------------------------
        public CircularCollider(Collider pColliderSource) {
            m_pColliderSource = pColliderSource;
        }
    }
    //--------------------------------------------------------------------------
    protected bool HasCollider() {
        bool bIs = false;
        // Only spheres and capsules count; a null or box collider gives false.
        if (m_AuraTrigger is SphereCollider || m_AuraTrigger is CapsuleCollider) {
            bIs = true;
        }
        else {
            bIs = false;
        }
        return bIs;
    }
    //--------------------------------------------------------------------------
    protected CircularCollider GetCollider() {
        if (HasCollider()) {
            // A new wrapper is built on every call. It holds nothing but the collider reference,
            // so changes made through it land directly on that collider.
            return new CircularCollider(m_AuraTrigger);
        }
        return null;
    }

    #endregion
}

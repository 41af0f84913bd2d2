/*
 * Moves an item to a given spot and tests colliders for units on a team other than its owner's.
 * Initialize must set the owner first, or GetNonAlly returns null for every collider.
 */
using UnityEngine;


public class BaseItem : BaseMonoBehaviour {
    //--------------------------------------------------------------------------
    protected BaseUnity m_pOwner;
    //==========================================================================
    public BaseItem() {
    }
    //--------------------------------------------------------------------------
    public virtual void Initialize(BaseUnity pOwner) {
        m_pOwner = pOwner;
    }
    //--------------------------------------------------------------------------
    public virtual void Create(Vector3 pPos) {
        this.GetTransform().position = pPos;
    }
    //--------------------------------------------------------------------------
    public BaseUnity GetNonAlly(Collider pOther) {
        // Only the collider's own GameObject is searched, so a BaseUnity on a parent object counts
        // as no unit.
        BaseUnity pUnit = pOther.transform.GetComponent<BaseUnity>();
        if (pUnit != null && m_pOwner != null &&
           !m_pOwner.IsSameTeam(pUnit.GetUnityTeam())) {
            return pUnit;
        }
        return null;
    }
}

/*
 * Item that reacts when non-allied units enter or leave its trigger volume. Initialize must run
 * first: it binds a BaseAura to the owner, using one found on the object or adding one. Until
 * then, trigger events are ignored. Subclasses override the two empty hooks.
 */
using UnityEngine;

[RequireComponent(typeof(BaseAura))]
public class ByAreaItem : BaseItem
{
    public BaseAura m_pTrigger;

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);
        // An already assigned aura is kept, so lookup and creation happen only when the field is
        // empty.
        if (!m_pTrigger)
        {
            m_pTrigger = gameObject.GetComponent<BaseAura>();
        }
        if (!m_pTrigger)
        {
            m_pTrigger = gameObject.AddComponent<BaseAura>();
        }
        m_pTrigger.Initialize(m_pOwner);
    }

    private void OnTriggerEnter(Collider pOther)
    {
        Debug.Log("ByArea.OnTriggerEnter");
        if (!m_pTrigger) return;
        BaseUnity pUnity = GetNonAlly(pOther);
        if (pUnity)
        {
            OnNonAllyEnter(pUnity);
        }
    }

    private void OnTriggerExit(Collider pOther)
    {
        if (!m_pTrigger) return;
        BaseUnity pUnity = GetNonAlly(pOther);
        if (pUnity)
        {
            OnNonAllyExit(pUnity);
        }
    }

    public virtual void OnNonAllyEnter(BaseUnity pUnity)
    {

    }

    public virtual void OnNonAllyExit(BaseUnity pUnity)
    {
    }
}

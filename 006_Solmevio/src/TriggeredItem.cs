/*
 * Item that requires a BaseTrigger, finds or adds it in Initialize and ties it to the owner.
 * Non-allies entering the collider are passed to the virtual OnNonAllyEnter for subclasses to
 * handle.
 */
using UnityEngine;

[RequireComponent(typeof(BaseTrigger))]
public class TriggeredItem : BaseItem
{
    private BaseTrigger m_pTrigger;

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);

        if (m_pTrigger == null)
        {
            m_pTrigger = gameObject.GetComponent<BaseTrigger>();
        }
        if (m_pTrigger == null)
        {
            m_pTrigger = gameObject.AddComponent<BaseTrigger>();
        }

        m_pTrigger.Initialize(m_pOwner);
    }

    void OnTriggerEnter(Collider other)
    {
        // Entries are ignored until Initialize has set the trigger.
        if (!m_pTrigger)
            return;

        BaseUnity pUnity = GetNonAlly(other);
        if (pUnity)
            OnNonAllyEnter(pUnity);
    }

    public virtual void OnNonAllyEnter(BaseUnity pUnity)
    {
    }
}

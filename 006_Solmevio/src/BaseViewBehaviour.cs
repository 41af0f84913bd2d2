/*
 * Holds the building a view add-on belongs to, set through SetOwner, and offers empty virtual
 * hooks for kill, despawn, tile, level and per-frame changes.
 */
using UnityEngine;

public class BaseViewBehaviour
{
    protected BaseBuilding m_pOwner;

    public virtual void SetOwner(BaseBuilding pOwner)
    {
        m_pOwner = pOwner;
    }

    public virtual void OnKilled()
    {

    }

    public virtual void OnDespawn()
    {

    }

    public virtual void OnTileChanged(RenrenorPoint2 pOldPoint, RenrenorPoint2 pNewPoint)
    {

    }

    public virtual void OnLevelChanged(int iOldLevel, int iNewLevel)
    {

    }

    public virtual void Update()
    {

    }
}

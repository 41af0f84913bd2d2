/*
 * Base for tower behaviours. It holds the owning tower given through SetOwner and orders
 * behaviours by GetPriority. CompareTo puts higher priorities first, so priority 2 sorts before
 * the default 0.
 */
using System;
using com.ootii.Messages;

public class BaseTowerBehaviour : IComparable<BaseTowerBehaviour>
{
    protected BaseTower m_pOwner;

    public BaseTowerBehaviour()
    {
        
    }

    public virtual void SetOwner(BaseTower pOwner)
    {
        m_pOwner = pOwner;
    }

    public virtual int GetPriority()
    {
        return 0; // 0 is the default priority
    }

    public int CompareTo(BaseTowerBehaviour other)
    {
        int iThis = this.GetPriority();
        int iOther = other.GetPriority();
        if (iThis > iOther) return -1;
        if (iThis < iOther) return 1;
        return 0;
    }
}

/*
 * Holds a value stamped with the frame of its last write, so that once a write has stamped the
 * current frame, later writes in that frame are dropped. Reading goes through the implicit
 * conversion to T, and assigning a T builds a freshly stamped value.
 */
using UnityEngine;

public struct CacheValue<T>
{
    private T m_Value;
    private int m_iLatestUpdate;

    public CacheValue(T value)
    {
        m_Value = value;
        m_iLatestUpdate = Time.frameCount;
    }

    public void SetValue(T value, bool bIgnoreUpdate = false)
    {
        // With bIgnoreUpdate the stamp stays put, so another write in the same frame can still
        // land.
        if (HasCache())
            return;

        m_Value = value;

        if (!bIgnoreUpdate)
            Update();
    }

    public void Update()
    {
        m_iLatestUpdate = Time.frameCount;
    }

    public bool HasCache()
    {
        if (m_iLatestUpdate == Time.frameCount)
        {
            return true;
        }
        return false;
    }

    public override string ToString()
    {
        return m_Value.ToString();
    }

    //Implicit conversion
    public static implicit operator T(CacheValue<T> stCache)
    {
        return stCache.m_Value;
    }

    public static implicit operator CacheValue<T>(T value)
    {
        CacheValue<T> stCacheValue = new CacheValue<T>(value);
        return stCacheValue;
    }
}

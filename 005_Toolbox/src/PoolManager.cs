/*
 * Holds a single shared registry of pools keyed by their `GetName()`, with typed lookup,
 * registration and bulk clearing. `ClearExcept` and `ClearExcessExcept` work by setting a skip
 * flag on the given pools and then running the plain clear. That clear consumes the flag instead
 * of clearing the pool, so each exemption lasts for exactly one pass.
 */
using UnityEngine;
using System.Collections.Generic;
using Enums.Extensions;

public class PoolManager
{
    /// <summary>
    /// Bit flags stored on each pool's `ActionFlag`. Each is removed by the `Clear` or
    /// `ClearExcess` call that honours it.
    /// </summary>
    public enum ACTION_FLAG
    {
        None            = 0,
        SkipClear       = 1 << 0,
        SkipClearExcess = 1 << 1
    }

    protected Dictionary<string, IPool> m_pools = new Dictionary<string, IPool>();
    #region STATIC MEMBERS
    private static IPool NULL_POOL = null;
    
    private static PoolManager m_Instance = new PoolManager();
    public static PoolManager GetInstance()
    {
        return m_Instance;
    }
    
    /// <summary>
    /// Same instance as `GetInstance()`, exposed as a property.
    /// </summary>
    public static PoolManager Pools { get { return m_Instance; } }
    #endregion

    #region STATIC METHODS
    /// <summary>
    /// Clears every registered pool with `Clear(true)` and does not look at any skip flags.
    /// </summary>
    public static void ClearPools()
    {
        if(m_Instance != null) {
            foreach (IPool pool in m_Instance.m_pools.Values)
                pool.Clear (true);
        }
    }
    
    public IPool this[string sPoolName] {
        get { return GetPool<IPool>(sPoolName); }
    }
	
	/// <summary>
	/// Returns null both when no pool has that name and when the pool found is not a `T`.
	/// </summary>
	public T GetPool <T> (string sPoolName) where T:IPool {
		IPool pool = null;
		if( TryGetValue(sPoolName, out pool) && pool is T )
			return (T) pool;
		
		return (T) NULL_POOL;
	}
	
	public bool TryGetValue (string sPoolName, out IPool pool) {
		return m_pools.TryGetValue(sPoolName, out pool);
	}
	
	/// <summary>
	/// False when the name is missing or the pool is not a `T`, because `GetPool` yields null in
	/// both cases.
	/// </summary>
	public bool TryGetValue <T> (string sPoolName, out T pool) where T:IPool {
		pool = GetPool <T> (sPoolName);
		return (pool != null);
	}
	
    public bool Contains(string sPoolName)
    {
        return m_pools.ContainsKey(sPoolName);
    }

    /// <summary>
    /// Registers `pool` under its name only if that name is free or currently maps to null. If a
    /// live pool already holds the name, nothing changes and the result is false.
    /// </summary>
    internal bool Add(IPool pool)
    {
        if (pool == null)
            return false;

        IPool findPool = null;
        string poolName = pool.GetName();
        bool foundPool = TryGetValue(poolName, out findPool);
		
        if (foundPool == false) {
			m_pools[poolName] = pool;
            return true;
        }

        if (findPool == null)
        {
			m_pools[poolName] = pool;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removal is by the pool's current name, and only when this exact pool is stored somewhere in
    /// the map.
    /// </summary>
    internal bool Remove(IPool pool)
    {
        if (m_pools.ContainsValue(pool))
            return m_pools.Remove(pool.GetName());
        else
            return false;
    }
    
    public void Clear()
    {
        foreach(IPool pool in m_pools.Values) {
            // A pool marked `SkipClear` survives this pass but loses the mark, so the next `Clear`
            // clears it.
            if(pool.ActionFlag.Has(ACTION_FLAG.SkipClear))
                pool.ActionFlag = pool.ActionFlag.Remove(ACTION_FLAG.SkipClear);
            else
                pool.Clear(true);
        }
    }

    public void ClearExcess()
    {
        foreach(IPool pool in m_pools.Values) {
            if(pool.ActionFlag.Has(ACTION_FLAG.SkipClearExcess))
                pool.ActionFlag = pool.ActionFlag.Remove(ACTION_FLAG.SkipClearExcess);
            else
                pool.ClearExcess(true);
        }
    }

    public void ClearExcept(params IPool[] vPools)
    {
        // The flags must be set before `Clear` runs, since `Clear` is what reads and consumes
        // them.
        AddActionFlag(ACTION_FLAG.SkipClear, vPools);
        Clear();
    }

    public void ClearExcessExcept(params IPool[] vPools)
    {
        AddActionFlag(ACTION_FLAG.SkipClearExcess, vPools);
        ClearExcess();
    }
    
    public void AddActionFlag(ACTION_FLAG flag, params IPool[] vPools)
    {
        if(vPools != null) {
            foreach(IPool pool in vPools) {
                if(pool != null)
                    pool.ActionFlag = pool.ActionFlag.Add(flag);
            }
        }
    }

    public bool HasPoolWithName(string sName)
    {
        return m_pools.ContainsKey(sName);
    }
    #endregion
}

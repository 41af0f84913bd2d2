/*
 * Singleton that keeps one marker particle per marked unit. MarkTarget reuses a live marker,
 * restarting it at most every ten frames. It replaces a dead marker, creates one for a new unit,
 * and then drops entries whose units have died. Markers come from a lazily looked-up pool and sit
 * above the unit by its collider's vertical radius.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetFxManager : SingletonClass<TargetFxManager>
{
    protected class SpawnedObjectInfo
    {
        public ParticlePoolObject PoolObj;
        public int UpdatedFrame;
    }

    private SpawnPool m_pParticlePool = null;
    private Dictionary<BaseUnity, SpawnedObjectInfo> m_pSelectedTargets =
        new Dictionary<BaseUnity, SpawnedObjectInfo>();

    public static void MarkTarget(BaseUnity pUnity)
    {
        SingletonClass<TargetFxManager>.GetInstance()._MarkTarget(pUnity);
    }

    private void _MarkTarget(BaseUnity pUnity)
    {
        if (pUnity == null)
            return;

        SpawnedObjectInfo pPool = null;
        m_pSelectedTargets.TryGetValue(pUnity, out pPool);

        // An entry whose particle is no longer alive is removed, so CreateParticle can Add the key
        // without a duplicate.
        if (pPool != null)
        {
            if (pPool.PoolObj.IsAlive())
            {
                RestartParticle(pPool, pUnity);
                return;
            }
            RemoveParticle(pUnity);
        }

        CreateParticle(pUnity);
        // Dead-unit cleanup only runs on this path, not when an existing marker is reused.
        Recicle();
    }

    private void RemoveParticle(BaseUnity pUnity)
    {
        m_pSelectedTargets.Remove(pUnity);
    }

    private void CreateParticle(BaseUnity pUnity)
    {
        // Without the pool no marker or entry is made, so the next call tries again.
        if (GetTargetHUDPool() == null)
            return;

        ParticlePoolObject pPoolObj = GetTargetHUDPool().Spawn<ParticlePoolObject>(pUnity.GetPosition(), Quaternion.identity, null);

        SpawnedObjectInfo pNewPool = new SpawnedObjectInfo();
        pNewPool.PoolObj = pPoolObj;
        pNewPool.UpdatedFrame = Time.frameCount;

        SetPosition(pNewPool, pUnity);
        m_pSelectedTargets.Add(pUnity, pNewPool);
    }

    private void RestartParticle(SpawnedObjectInfo pParticle, BaseUnity pUnity)
    {
        // Throttle: for a marker last updated on frame 100, a call on frame 111 restarts it and
        // one on frame 110 does nothing.
        if (Time.frameCount - pParticle.UpdatedFrame > 10)
        {
            pParticle.PoolObj.transform.position = pUnity.GetPosition();
            pParticle.PoolObj.Restart();
            pParticle.UpdatedFrame = Time.frameCount;
            SetPosition(pParticle, pUnity);
        }
    }
    
    private void SetPosition(SpawnedObjectInfo pParticle, BaseUnity pUnity)
    {
        // Units without a collider keep the marker at GetPosition, with no vertical offset.
        if (pUnity.GetCollider() != null)
        {
            pParticle.PoolObj.GetTransform().position = pUnity.GetPosition() + new Vector3(0, pUnity.GetColliderRadiusY(), 0);
        }
    }

    public SpawnPool GetTargetHUDPool()
    {
        if (m_pParticlePool == null)
        {
            m_pParticlePool = PoolManager.GetInstance().GetPool<SpawnPool>("TargetHUDPool");
        }
        return m_pParticlePool;
    }

    private void Recicle()
    {
        // Dead units are gathered first because removing from a dictionary while enumerating its
        // Keys throws.
        var pTmpList = new List<BaseUnity>();

        //get units dead
        foreach (BaseUnity pUnit in m_pSelectedTargets.Keys)
        {
            if (pUnit.IsAlive() == false)
            {
                pTmpList.Add(pUnit);
            }
        }

        // Reciclar
        int iCount = pTmpList.Count;
        for (int i = iCount - 1; i >= 0; --i)
        {
            m_pSelectedTargets.Remove(pTmpList[i]);
        }
    }
}

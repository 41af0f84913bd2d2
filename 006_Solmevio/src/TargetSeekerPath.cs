/*
 * Stores the Seeker and BaseEnemy owner given at construction. CheckNearest, Test, OnPathCompleted
 * and the nested TPath have empty bodies and do nothing when used.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class TargetSeekerPath
{       
    private Seeker m_pSeeker;
    private BaseEnemy m_pOwner;

    public TargetSeekerPath(Seeker pSeeker, BaseEnemy pOwner)
    {
        m_pSeeker = pSeeker;
        m_pOwner = pOwner;
    }
  
    public void CheckNearest(List<SeekUnityInfo> pUnitsInfo)
    {
    }

    public void Test()
    {
    }

    public void OnPathCompleted(Path pPath)
    {

    }

    public class TPath
    {
    }
}

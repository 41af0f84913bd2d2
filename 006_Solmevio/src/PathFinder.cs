/*
 * Asks the A* pathfinder for paths from a start point, snapped to the nearest graph node, to one
 * target or to several, and reports the target whose path is shortest on XZ. Paths complete
 * asynchronously. Each request keeps its units and callback in fields and restores them in its
 * completion delegate, and the completion handler picks a result. OnBestFound then stores the path
 * on the chosen SeekUnityInfo, records it as the last result, invokes the callback and flags
 * PathRestults as finished. The IEnumerator overloads create PathRestults and poll that flag each
 * frame, so callers can yield on them and then read GetLastSeekUnitInfo.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Finds the best path to every target, after compares them.
/// </summary>
[DefineInFileAttribute("Path Finder", "IA")]
public class PathFinder
{
    /// <summary>
    /// Receives the chosen target, or null when no usable path was found.
    /// </summary>
    public delegate void OnFoundCallback(SeekUnityInfo pSeekInfo);

    /// <summary>
    /// Shared between a waiting coroutine and PathFinish. Only one exists at a time, so a new
    /// coroutine request replaces an earlier request's flag.
    /// </summary>
    protected class PathRestults
    {
        public bool Finished = false;
        public SeekUnityInfo pSeekUnityInfo;
        public List<Vector3> pPathPositions;
    }

    private PathRestults m_pPathRestults;
    private List<SeekUnityInfo> m_pUnits;
    private OnFoundCallback m_pOnFound;
    /// <summary>
    /// Set when a request starts and again by OnBestFound, so after completion it holds the chosen
    /// target or null.
    /// </summary>
    private SeekUnityInfo m_pLastSeekUnityInfo;

    public PathFinder(Seeker pSeeker)
    {
    }

    public SeekUnityInfo GetLastSeekUnitInfo()
    {
        return m_pLastSeekUnityInfo;
    }

    /// <summary>
    /// Snaps a point to the nearest graph node's position; the point is returned unchanged when no
    /// node is found.
    /// </summary>
    private Vector3 GetNearestPathPosition(Vector3 pPos)
    {
        GraphNode pNode = AstarPath.active.GetNearest(pPos, NNConstraint.Default).node;
        if (pNode != null)
        {
            return pNode.PositionV3;
        }

        return pPos;
    }

    public IEnumerator FindNearestSingle(Vector3 pStartPos, SeekUnityInfo pUnit)
    {
        // The results object is created before the request so PathFinish has a flag to set. It is
        // cleared afterwards, so callers read the outcome through GetLastSeekUnitInfo.
        m_pPathRestults = new PathRestults();
        this.FindNearestSingle(pStartPos, pUnit, null);

        while(true)
        {
            if (m_pPathRestults.Finished)
            {
                break;
            }

            yield return null;
        }

        m_pPathRestults = null;
    }

    public void FindNearestSingle(Vector3 pStartPos, SeekUnityInfo pUnit, OnFoundCallback pOnFound)
    {
        pStartPos = this.GetNearestPathPosition(pStartPos);
        m_pLastSeekUnityInfo = pUnit;
        m_pOnFound = pOnFound;
        // Finishing is asynchronous. The unit and callback of this call are restored when its path
        // completes, before OnSinglePathComplete reads them.
        ABPath pPath = ABPath.Construct(pStartPos, pUnit.GetPosition(), delegate(Path p)
        {
            m_pLastSeekUnityInfo = pUnit;
            m_pOnFound = pOnFound;
            OnSinglePathComplete(p);
        });
        AstarPath.StartPath(pPath, false);
    }

    private void OnSinglePathComplete(Path pPath)
    {
        // On error, the unit's path is still set, to null, replacing any earlier path, and the
        // callback receives the unit rather than null.
        if (pPath.error)
        {
            UnityEngine.Debug.LogError("Ouch, the path returned an error\n" + "Error: " + pPath.errorLog + " name[" + m_pLastSeekUnityInfo.name + "]");
            OnBestFound(m_pLastSeekUnityInfo, null);
            return;
        }

        this.OnBestFound(m_pLastSeekUnityInfo, pPath.vectorPath);
    }

    public IEnumerator FindNearestMultiple( Vector3 pStartPos, 
                                            List<SeekUnityInfo> pUnits, 
                                            MonoBehaviour pThis)
    {
        m_pPathRestults = new PathRestults();
        this.FindNearestMultiple(pStartPos, pUnits);
        while(true)
        {
            // A null results object also ends the wait, as happens once a coroutine request ends
            // and clears the shared field. One extra frame is yielded before leaving.
            if (m_pPathRestults == null || m_pPathRestults.Finished)
            {
                yield return null;
                break;
            }

            yield return null;
        }

        m_pPathRestults = null;
    }

    public void FindNearestMultiple( Vector3 pStartPos, 
                                     List<SeekUnityInfo> pUnits, 
                                     OnFoundCallback pOnFound = null)
    {
        pStartPos = GetNearestPathPosition(pStartPos);
        m_pLastSeekUnityInfo = null;
        m_pOnFound = pOnFound;

        m_pUnits = pUnits;
        // Null entries keep Vector3.zero as their target. They are skipped when the results are
        // compared, because m_pUnits still holds null at that index.
        UnityEngine.Vector3[] vTargets = new UnityEngine.Vector3[pUnits.Count];
        string sPrint = string.Empty;
        for(int i=0; i<vTargets.Length; i++)
        {
            if(m_pUnits[i] == null)
            {
                continue;
            }

            vTargets[i] = m_pUnits[i].GetPosition();
            sPrint += "(" + vTargets[i].x + "," + vTargets[i].y + vTargets[i].z + ") ";
        }
        // The target indices match m_pUnits, so iBestPath can index that list directly. The units
        // and callback of this call are restored when its path completes, as in FindNearestSingle.
        MultiTargetPath pPath = MultiTargetPath.Construct(pStartPos, vTargets, null, delegate(Path p)
        {
            m_pUnits = pUnits;
            m_pOnFound = pOnFound;
            OnMultiplePathComplete(p);
        });
        AstarPath.StartPath(pPath, false);
    }

    private void OnMultiplePathComplete(Path p)
    {
        if (p.error)
        {
            UnityEngine.Debug.LogError("Ouch, the path returned an error\n" + "Error: " + p.errorLog);
            this.OnBestFound(null, null);
            return;
        }

        MultiTargetPath path = p as MultiTargetPath;
        if (path == null)
        {
            return;
        }

        var paths = path.vectorPaths;
        int iBestPath = -1;
        float iBestDistance = -1.0f;

        UnityEngine.Color[] pColors = new UnityEngine.Color[] { UnityEngine.Color.gray, UnityEngine.Color.green, UnityEngine.Color.magenta, UnityEngine.Color.red, UnityEngine.Color.white, UnityEngine.Color.yellow, UnityEngine.Color.blue, UnityEngine.Color.clear, UnityEngine.Color.cyan };
        string[] pNames = new string[] { "gray", "green", "magenta", "red", "white", "yellow", "blue", "clear" , "cyan" };
        
        string sPrint = string.Empty;
        for (int nPath = 0; nPath < paths.Length; ++nPath)
        {
            List<Vector3> pArrayPath = paths[nPath];
            // Empty paths and null units are skipped; a one-point path counts with length 0.
            if (paths == null || pArrayPath == null || pArrayPath.Count < 1 || m_pUnits[nPath] == null)
            {
                continue;
            }

            float fDistance = 0.0f;
            // A path (0,0,0), (3,9,4), (3,0,10) measures 5 + 6 = 11, with heights ignored.
            for (int nVector = 0; nVector < pArrayPath.Count - 1; ++nVector)
            {
                // Adds XZ segment lengths.
                fDistance += Mathf.Sqrt(RenrenorMath.XZSqrMagnitude(pArrayPath[nVector], pArrayPath[nVector + 1]));
                // Each candidate is drawn for four seconds in a colour chosen by its index modulo
                // 9.
                UnityEngine.Debug.DrawLine(pArrayPath[nVector], pArrayPath[nVector + 1], pColors[nPath % pColors.Length], 4.0f);
            }

            sPrint += nPath + ". dist[" + fDistance + "]\n";
            // The strict < keeps the earlier index when two paths tie.
            if (iBestPath == -1 || fDistance < iBestDistance)
            {
                iBestPath = nPath;
                iBestDistance = fDistance;
            }
        }

        // With no usable path, the callback receives null and any waiting coroutine is released.
        if (iBestPath == -1)
        {
            this.OnBestFound(null, null);
            return;
        }

        this.OnBestFound(m_pUnits[iBestPath], paths[iBestPath]);
    }

    /// <summary>
    /// The path is stored on the target (null on failure) and drawn green for ten seconds before
    /// the callback runs, so the callback can already read it.
    /// </summary>
    private void OnBestFound(SeekUnityInfo pInfo, List<Vector3> pPathPositions)
    {
        if (pInfo != null)
        {
            pInfo.SetPathPositions(pPathPositions);
        }

        if (pPathPositions != null)
        {
            for (int nVector = 0; nVector < pPathPositions.Count - 1; ++nVector)
            {
                UnityEngine.Debug.DrawLine(pPathPositions[nVector], pPathPositions[nVector + 1], UnityEngine.Color.green, 10.0f);
            }
        }

        m_pLastSeekUnityInfo = pInfo;
        if (m_pOnFound != null)
        {
            m_pOnFound.Invoke(pInfo);
        }

        this.PathFinish(pInfo);
    }

    private void PathFinish(SeekUnityInfo pInfo)
    {
        if (m_pPathRestults != null)
        {
            m_pPathRestults.Finished = true;
            m_pPathRestults.pSeekUnityInfo = pInfo;
        }
    }

    /// <summary>
    /// The Conditional attribute removes calls to Log unless the DEBUG symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public void Log(string sLog)
    {
        UnityEngine.Debug.Log("PathFinder> " + sLog);
    }
}

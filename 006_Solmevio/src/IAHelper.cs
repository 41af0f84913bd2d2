/*
 * Static helpers for the AI: flat XZ distance, line casts that move given units to another layer
 * so they don't block, and two ways to collect units in range. One way is a physics sphere
 * overlap; the other scans the building, barrier, enemy and hero lists with team and type filters.
 * The helpers also spawn debug sphere and cube primitives and draw numbers from scoped random
 * generators kept by PRNGOrganizer. The methods keep no state of their own; the list searches read
 * TargetSeekerList and the UnitsManager.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class IAHelper
{
    /// <summary>
    /// Height is dropped before measuring: (0,10,0) to (3,0,4) gives 5, not about 11.2.
    /// </summary>
    public static float Distance2D(UnityEngine.Vector3 pPos1, UnityEngine.Vector3 pPos2)
    {
        pPos1.y = 0;
        pPos2.y = 0;
        return UnityEngine.Vector3.Distance(pPos1, pPos2);
    }

    /// <summary>
    /// Returns the T on the collider that was hit, or null when the line is clear. The result is
    /// also null when the hit object carries no T.
    /// </summary>
    public static T LineCastIgnoringList<T>(List<BaseUnity> pList, UnityEngine.Vector3 pOrigin, UnityEngine.Vector3 pDestination, int iRaycastLayers, TeamType eTeam, out UnityEngine.RaycastHit pHit) where T : UnityEngine.MonoBehaviour
    {
        if(!LineCastIgnoringList(pList, pOrigin, pDestination, iRaycastLayers, out pHit))
        {
            return pHit.collider.gameObject.GetComponent<T>();
        }
        return null;
    }

    /// <summary>
    /// Returns true when nothing on iRaycastLayers lies between the raised points, and false when
    /// something blocks, with the blocker in pHit.
    /// </summary>
    public static bool LineCastIgnoringList(List<BaseUnity> pList, UnityEngine.Vector3 pOrigin, UnityEngine.Vector3 pDestination, int iRaycastLayers, out UnityEngine.RaycastHit pHit)
    {
        int iLayer = 0;
        if (pList != null)
        {
            // For the cast, the listed units go onto layer 8, which removes them from the mask as
            // long as layer 8 is not in iRaycastLayers. Afterwards every one of them gets the
            // layer read from the first unit.
            iLayer = pList[0].GetGameObject().layer;
            foreach (BaseUnity pPair in pList)
            {
                pPair.gameObject.layer = 8; //if there is someone on the wa, we remove it from raycast list
            }
        }

        // Both ends are raised half a unit so the line runs above the ground.
        pOrigin.y += 0.5f;
        pDestination.y += 0.5f;
        bool bLinecast = !UnityEngine.Physics.Linecast(pOrigin, pDestination, out pHit, iRaycastLayers);
        if (pList != null)
        {
            foreach (BaseUnity pPair in pList)
            {
                pPair.gameObject.layer = iLayer;
            }
        }

        UnityEngine.Debug.DrawLine(pOrigin, pDestination, UnityEngine.Color.white, 5.0f);
        return bLinecast;
    }

    public static bool LineCastIgnoringUnity(BaseUnity punity, UnityEngine.Vector3 pOrigin, UnityEngine.Vector3 pDestination, int iRaycastLayers, out UnityEngine.RaycastHit pHit)
    {
        return LineCastIgnoringList(new List<BaseUnity>(){ punity }, pOrigin, pDestination, iRaycastLayers, out pHit);
    }

    /// <summary>
    /// Keeps only BaseUnity colliders in the sphere that are not IIndestructibleBuilding, not
    /// invincible and not on eTeamToAvoid. With the default NONE, units whose team is NONE are left
    /// out too. A unit with several colliders in range is added once per collider.
    /// </summary>
    public static List<BaseUnity> OverlapUnities(UnityEngine.Vector3 pPos, float fRange, int iLayer, TeamType eTeamToAvoid = TeamType.NONE)
    {
        Collider[] pColliders = UnityEngine.Physics.OverlapSphere(pPos, fRange, iLayer);
        List<BaseUnity> pUnits = new List<BaseUnity>();
        foreach (Collider pCollider in pColliders)
        {
            UnityEngine.MonoBehaviour pComponent = pCollider.GetComponent<BaseUnity>();
            if (pComponent != null)
            {
                if (pComponent is IIndestructibleBuilding)
                {
                    continue;
                }
                else
                {
                    BaseUnity pBase = (BaseUnity)pComponent;
                    if (pBase.IsInvencible())
                    {
                        continue;
                    }

                    if (pBase.GetUnityTeam() == eTeamToAvoid)
                    {
                        continue;
                    }

                    pUnits.Add(pBase);
                }
            }
        }

        return pUnits;
    }

    public static List<BaseUnity> GetEnemiesAround(UnityEngine.Vector3 pPosition, float fRange, TeamType eTeam, int iLayer, bool bDebugSphere = false)
    {
        return GetEnemiesAroundWithRaycast(pPosition, fRange, eTeam, iLayer, bDebugSphere);
    }

    /// <summary>
    /// Scans the registered lists instead of using physics. Buildings, barriers, and enemies plus
    /// heroes are each included when vTypeFilter is empty or names their type. Dead units are
    /// dropped. With bAlly set, same-team units are kept; otherwise only the others are. A unit is
    /// returned when it lies within fRange on XZ.
    /// </summary>
    public static List<BaseUnity> GetUnitsAroundWithList(UnityEngine.Vector3 vPosition, float fRange, TeamType eTeam, bool bAlly, params UnityType[] vTypeFilter)
    {
        List<BaseUnity> pList = new List<BaseUnity>();
        UnityType pType;

        UnitsManager pUnitsManager = GameWorld.GetUnitsManager();

        List<BaseUnity> pAllList = new List<BaseUnity>();

        bool bAll = false;

        if (vTypeFilter == null || vTypeFilter.Length == 0 )
        {
            bAll = true;
        }

        // Filter values other than Building, Barrier and Enemy add no list, so a filter holding
        // only such values returns an empty result.
        if(bAll || vTypeFilter.Contains(UnityType.Building))
        {
            pAllList.AddRange(TargetSeekerList.m_pBuidingsList);
        } 
        
        if(bAll || vTypeFilter.Contains(UnityType.Barrier))
        {
            pAllList.AddRange(TargetSeekerList.m_pBarrierList);
        }

        if (bAll || vTypeFilter.Contains(UnityType.Enemy))
        {
            pAllList.AddRange(pUnitsManager.GetEnemies());
            pAllList.AddRange(pUnitsManager.m_pHeroesInScene);
        }

        int iCount = pAllList.Count;
        for (int i = 0; i < iCount; i++)
        {
            if (pAllList[i].IsDead())
            {
                continue;
            }

            if (pAllList[i].IsSameTeam(eTeam))
            {
                if (!bAlly)
                {
                   continue;
                }
            }
            else
            {
                if (bAlly)
                {
                    continue;
                }
            }

            float fTotalRange = fRange;
            // Distance is measured centre to centre with <=, so a unit exactly fRange away is
            // included.
            float fTotalDistance = Distance2D(vPosition, pAllList[i].GetPosition());
            if (fTotalDistance <= fTotalRange)
            {
                pList.Add(pAllList[i]);
            }
        }

        pAllList.Clear();
        return pList;
    }

    public static List<BaseUnity> GetEnemiesAroundWithList(UnityEngine.Vector3 vPosition, float fRange, TeamType eTeam, params UnityType[] vTypeFilter)
    {
        return GetUnitsAroundWithList(vPosition, fRange, eTeam, false, vTypeFilter);
    }

    public static List<BaseUnity> GetAlliesAroundWithList(UnityEngine.Vector3 vPosition, float fRange, TeamType eTeam, params UnityType[] vTypeFilter)
    {
        return GetUnitsAroundWithList(vPosition, fRange, eTeam, true, vTypeFilter);
    }

    public static List<BaseUnity> GetEnemiesAroundWithRaycast(UnityEngine.Vector3 pPosition, float fRange, TeamType eTeam, int iLayer, bool bDebugSphere)
    {
        // No team is passed, so only the layer mask and the checks inside OverlapUnities decide
        // the result.
        List<BaseUnity> pUnits = OverlapUnities(pPosition, fRange, iLayer);
        return pUnits;
    }

    public static void CreateSphere(float fRange, UnityEngine.Vector3 pPos)
    {
        GameObject pNpc = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // The collider is removed at once so the marker cannot affect physics; Scheduler destroys
        // the sphere three seconds later.
        UnityEngine.Object.DestroyImmediate( pNpc.collider );

        pNpc.transform.localScale = new UnityEngine.Vector3(fRange, fRange, fRange);
        pNpc.transform.position = pPos;

        Scheduler.Execute(DeleteSphere(pNpc));
    }

    static System.Collections.IEnumerator DeleteSphere(GameObject p)
    {
        yield return new WaitForSeconds(3.0f);
        GameObject.DestroyImmediate(p);
    }

    public static void CreateCube(UnityEngine.Vector3 vPosition)
    {
        IAHelper.CreateCube(vPosition, new UnityEngine.Vector3(0.5f, 10.0f, 0.5f), UnityEngine.Color.red);
    }

    /// <summary>
    /// Builds a coloured debug cube without a collider; the one-argument overload makes a thin red
    /// post 10 units tall. Unlike the sphere, it is not removed automatically.
    /// </summary>
    public static GameObject CreateCube(UnityEngine.Vector3 vPosition, UnityEngine.Vector3 vScale, UnityEngine.Color pColor)
    {
        GameObject pObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pObj.name = "IAHelper.Cube";
        pObj.transform.position = vPosition;
        pObj.transform.localScale = vScale;
        UnityEngine.Object.Destroy(pObj.collider);
        pObj.renderer.material.color = pColor;

        return pObj;
    }

    /// <summary>
    /// A null scope means the "Generic" scope. If PRNGOrganizer has no generator for the scope, a
    /// new RenrenorRandom is built just for this call, so the draw is tied to no scope.
    /// </summary>
    public static int RandomRange(int iMin, int iMax, string sPrngScope = null)
    {
        if (sPrngScope == null)
        {
            sPrngScope = "Generic";
        }
        RenrenorRandom pRng = PRNGOrganizer.Instance.GetRNGScope(sPrngScope);
        if (pRng == null)
        {
            pRng = new RenrenorRandom();
        }
        return pRng.Next(iMin, iMax);
    }

    public static void FeedRandom( int iInt )
    {

    }
}

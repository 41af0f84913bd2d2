/*
 * Merges every object tagged "Barrier_" into one mesh shown on a container object, so that each
 * piece can be hidden later without rebuilding that mesh. GetInstance builds the single instance
 * once. The constructor combines the pieces and hides their renderers. Through SetEventHandler it
 * also gives each piece's parent an EventHandlerForBarrier, whose Notify collapses that piece's
 * triangles in the combined mesh. ToggleVisualization swaps between the merged renderer and the
 * separate ones, and Destroy frees the mesh and clears the instance so GetInstance can build anew.
 */
using System;
using UnityEngine;

namespace Optimization
{
  public class BarrierManager
  {
    
    private bool m_bMeshCombined;
    private bool m_bShowCombinedMesh;

    private GameObject[] m_pBarriersBkp;
    CombinedMesh m_pCombinedMesh;
    private GameObject m_pContainer;
    static private BarrierManager m_pInstance = null;

    private BarrierManager ( GameObject gameObject ){
      m_pContainer = gameObject;

      m_pBarriersBkp = GameObject.FindGameObjectsWithTag ( "Barrier_" );

      CombinedMesh.Callback m_pCallback = SetEventHandler;

      m_pCombinedMesh = CombinedMesh.GenerateCombinedMesh ( m_pBarriersBkp, m_pCallback );

      if ( m_pContainer.GetComponent <MeshFilter> () == null ) {
        m_pContainer.AddComponent <MeshFilter> ();
      }
      if ( m_pContainer.GetComponent <MeshRenderer> () == null ) {
        m_pContainer.AddComponent <MeshRenderer> ();
      }

      m_pContainer.transform.GetComponent <MeshFilter> ().mesh = m_pCombinedMesh.m_pMesh;
      // Every piece is drawn with the first barrier's material. The array cannot be empty here
      // because GetInstance only constructs after finding a tagged object.
      m_pContainer.transform.GetComponent <MeshRenderer>().sharedMaterial = m_pBarriersBkp[0].GetComponent <MeshRenderer>().sharedMaterial;

      m_bMeshCombined = true;
      m_bShowCombinedMesh = true;
    }

    public static void SetEventHandler ( GameObject pGameObject, CombinedMesh pCombinedMesh ) {

      GameObject pParent = pGameObject.transform.parent.gameObject;

      EventHandlerForBarrier pEventHandler = pParent.AddComponent <EventHandlerForBarrier> ();

      EventHandlerForBarrier.Handle pHandle = pCombinedMesh.DegenerateMesh;

      pEventHandler.m_pHandle = pHandle;
      pEventHandler.m_pChild = pGameObject;

    }

    public static BarrierManager GetInstance( GameObject gameObject = null ) {

      if (m_pInstance == null ) {
        if ( gameObject == null ) {
          // The container is needed only while no instance exists. If no tagged object is found,
          // the result is null and the next call tries again.
          throw new ArgumentException ( "Parameter cannot be null", "gameObject" );
        }

        GameObject m_pBarrierContainer = GameObject.FindGameObjectWithTag ( "Barrier_" );
        
        if ( m_pBarrierContainer != null ) {
          m_pInstance = new BarrierManager ( gameObject );
        }
      }
      return m_pInstance;
    }

    public void ToggleVisualization ( ) {

      m_bShowCombinedMesh = !m_bShowCombinedMesh;

      m_pContainer.renderer.enabled  = m_bShowCombinedMesh;
      int iLoopLimit = m_pBarriersBkp.Length;
      for ( int i = 0; i < iLoopLimit; i++ ) {
        m_pBarriersBkp[i].renderer.enabled = !m_bShowCombinedMesh;;
      }
    }

    public static bool IsMeshCombinedCreated ( ) { return m_pInstance != null; }

    public void Destroy ( ) {
      m_bMeshCombined = false;
      m_bShowCombinedMesh = false;
      m_pContainer = null;

      m_pInstance = null;

      if ( m_pCombinedMesh != null ) {
        UnityEngine.Object.Destroy ( m_pCombinedMesh.m_pMesh );
      }

    }

  }
}

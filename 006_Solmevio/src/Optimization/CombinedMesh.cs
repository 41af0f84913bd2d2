/*
 * Merges several objects' meshes into one Mesh and records, for each object, where its triangle
 * indices start in the merged index array, so that one object can later be made invisible by
 * collapsing its triangles in place. GenerateCombinedMesh registers each object in array order
 * through AddMesh, sets its renderer, calls the optional callback, and only then calls
 * CombineMeshes. The recorded offsets line up because CombineMeshes appends indices in the same
 * order as the instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Optimization
{
  public class CombinedMesh
  {
    public struct SubMesh {
      public Mesh m_pMesh;
      public int m_iIndexFirstVertex;
    };

    public delegate void Callback( GameObject pGameObject, CombinedMesh pCombinedMesh );

    private int m_iNumMeshes;
    private SubMesh[] m_pSubMeshes;
    public Mesh m_pMesh;

    private int m_iCurrentNumMeshes;
    private int m_iCurrentNumVertices;

    Dictionary < GameObject, SubMesh > m_dObjToSubMesh;

    private CombinedMesh( int iNumMeshes) {
      m_iNumMeshes = iNumMeshes;
      m_pSubMeshes = new SubMesh[iNumMeshes];
      m_pMesh = new Mesh();
      m_dObjToSubMesh = new Dictionary < GameObject, SubMesh > ( iNumMeshes );
    }

    public void AddMesh ( Mesh pMesh, GameObject pGameObject) {
      if ( m_iCurrentNumMeshes < m_iNumMeshes ) {
        m_pSubMeshes[m_iCurrentNumMeshes].m_pMesh = pMesh;
        m_pSubMeshes[m_iCurrentNumMeshes].m_iIndexFirstVertex = m_iCurrentNumVertices;
        m_dObjToSubMesh [pGameObject] = m_pSubMeshes [m_iCurrentNumMeshes];
        m_iCurrentNumMeshes++;
        // The counter grows by the sub-mesh's triangle index count, so it is an offset into the
        // merged triangles array. For example, meshes with 36 and 24 indices start at 0 and 36.
        m_iCurrentNumVertices += pMesh.triangles.Length;
      } else {
        throw new InvalidOperationException ( "Limit reached! Cannot add more sub-mesh to this combined mesh!" );
      }
    }

    public static CombinedMesh GenerateCombinedMesh( GameObject[] pGameObjects, Callback pCallback = null, bool IsToKeepEnable = false ) {

      CombineInstance[] pCombineInstances = new CombineInstance[pGameObjects.Length];
      CombinedMesh pCombinedMesh = new CombinedMesh( pGameObjects.Length );

      for ( int i = 0; i < pGameObjects.Length; ++i ) {
        MeshFilter pMeshFilter = pGameObjects [ i ].GetComponent<MeshFilter>();

        pCombineInstances [ i ].mesh = pMeshFilter.sharedMesh;
        pCombineInstances [ i ].transform = pMeshFilter.transform.localToWorldMatrix;
        pCombinedMesh.AddMesh(pCombineInstances[i].mesh, pGameObjects[i]);
        pGameObjects[i].renderer.enabled = IsToKeepEnable;

        if ( pCallback != null ){
          pCallback ( pGameObjects [ i ], pCombinedMesh );
        }

      }
      
      pCombinedMesh.m_pMesh.CombineMeshes ( pCombineInstances );
      
      return pCombinedMesh ;
    }

    public void DegenerateMesh ( GameObject pGameObject ) {
        // Throws KeyNotFoundException for an object that was not added to this combined mesh.
        DegenerateRangeOfTriangles ( m_pMesh, m_dObjToSubMesh [ pGameObject ] );
    }

    private static void DegenerateRangeOfTriangles ( Mesh pMesh, SubMesh pSubMesh ) {

      int iIndexFirstVertex = pSubMesh.m_iIndexFirstVertex;
      int iNumTriVertices = pSubMesh.m_pMesh.triangles.Length;
      
      
      if ( pMesh == null || pMesh.triangles == null ) {
        UnityEngine.Debug.LogError ( "TODO: Check this behaviour. need to be fixed" );
        return;
      }
      
      int[] triangles = pMesh.triangles;
      
      // DEGENERATING ALL THE TRIANGLES OF THE SUB-MESH
      for ( int i = 0; i < (iNumTriVertices / 3); i++ ) {
        // Each pass copies the triangle's first index over the other two, so [4,5,6] becomes
        // [4,4,4]. That is a zero-area triangle that draws nothing, while the vertex data stays
        // untouched.
        int index = iIndexFirstVertex + i * 3;

        triangles[index +1 ] = triangles[index];
        triangles[index + 2] = triangles[index];
      }
      
      // Reading triangles returns a copy, so the edited array must be assigned back.
      pMesh.triangles = triangles;
    }

  }
}

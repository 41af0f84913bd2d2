/*
 * Draws all barrier buildings through one shared mesh held by a SubMeshArray, and hides each
 * building's own renderer once it is merged. The constructor sizes the array from the barrier
 * limit at the main hall's top level, files every tagged barrier under its shared mesh, and
 * inserts them. Later, Insert and Update rebuild the per-mesh lists from the given buildings
 * through SetSubMeshDictionary before passing them on. DegenerateSubMesh and RestoreBarrierSubMesh
 * take buildings back out and turn their own renderers on again.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Optimization {

  public class BarriersArray {

    private readonly String m_sTag = "Barrier_";
    private SubMeshArray<GameObject> m_pSubMeshArray;
    private SubMeshesBuffer m_pSubMeshesBuffer;

    private GameObject m_pGameObject;
    private Material m_pMaterial;
    private MeshFilter m_pMeshFilter;
    /// <summary>
    /// Holds one list per mesh known to the buffer, refilled on every insert or update. A piece
    /// whose shared mesh is not a key makes the indexer throw KeyNotFoundException.
    /// </summary>
    private Dictionary<Mesh, List<SubMeshPair<GameObject>>> m_pSubMeshDictinary;
    private Bounds? m_pNnewbounds;

    public BarriersArray ( ) {

      m_pGameObject = new GameObject ( this.GetType ().Name );
      m_pSubMeshesBuffer = new SubMeshesBuffer ( m_sTag );
      m_pMaterial = m_pSubMeshesBuffer.BiggestMesh.material;
      m_pGameObject.transform.position = Vector3.zero;

      m_pMeshFilter = m_pGameObject.GetComponent <MeshFilter>();

      if ( m_pMeshFilter == null ) {
        m_pMeshFilter = m_pGameObject.AddComponent <MeshFilter>();
      }

      MeshRenderer pMeshRenderer = m_pGameObject.GetComponent <MeshRenderer>();
      if ( pMeshRenderer == null ) {
        pMeshRenderer = m_pGameObject.AddComponent <MeshRenderer>();
      }
      pMeshRenderer.sharedMaterial = m_pMaterial;
      m_pGameObject.SetActive ( true );

      // Capacity of the merged array: the barrier count allowed at the main hall's maximum level,
      // read once here.
      int iLimit = GameDataReader.GetBuildingLimit ( GameDataReader.GetBuildingMaxLevel ( BUILDING_TYPE.MainHall ) )[BUILDING_TYPE.Barrier];

      Dictionary< Mesh, SubMesh > m_pSubMesDict = m_pSubMeshesBuffer.SubMeshesDictionary;
      m_pSubMeshDictinary = new Dictionary< Mesh, List <SubMeshPair <GameObject> >>();

      foreach ( KeyValuePair < Mesh, SubMesh > pSubMesh in m_pSubMesDict ) {
        m_pSubMeshDictinary[ pSubMesh.Key ] = new List <SubMeshPair <GameObject>>();
      }

      GameObject[] m_pBarriersBkp = GameObject.FindGameObjectsWithTag ( m_sTag );


      // ------- must be adjusted maunaly just fow initial bounds
      Bounds pInitialBounds = new Bounds ();
      // A fixed box 260 units wide on x and z, centred on the origin there, and spanning 0 to 50
      // on y.
      pInitialBounds.SetMinMax( new Vector3 ( -130, 0, -130 ) , new Vector3 ( 130, 50f, 130 ) );
      m_pNnewbounds  = pInitialBounds;

      m_pSubMeshArray = new SubMeshArray<GameObject>(iLimit, m_pSubMeshesBuffer, m_pMeshFilter, (Bounds)m_pNnewbounds );

      if ( m_pBarriersBkp.Length > 0 ) {
        List <SubMeshPair <GameObject>> pList;
        for ( int i = 0; i < m_pBarriersBkp.Length; i++ ) {
          pList = m_pSubMeshDictinary[ m_pBarriersBkp[i].GetComponent <MeshFilter>().sharedMesh ];
          SubMeshPair <GameObject> pSubMeshPair = new SubMeshPair <GameObject>();
          pSubMeshPair.key = m_pBarriersBkp [ i ].transform.parent.gameObject;
          pSubMeshPair.transform = m_pBarriersBkp[i].transform.localToWorldMatrix;
          pList.Add ( pSubMeshPair );
          // Every piece is hidden before Insert so that none is drawn twice while the array takes
          // them.
          m_pBarriersBkp[i].renderer.enabled = false;
        }
        m_pSubMeshArray.Insert ( m_pSubMeshDictinary, m_pNnewbounds);
        // Pieces left out of a full array keep their own renderer.
        for ( int i = 0; i < m_pBarriersBkp.Length; i++ ) {
          m_pBarriersBkp[i].renderer.enabled = !m_pSubMeshArray.IsSubMeshRegistered ( m_pBarriersBkp[i].transform.parent.gameObject );
        }
      }

      m_pGameObject.renderer.enabled = true;
    }

    public void DegenerateSubMesh ( params BaseBuilding [] vBaseBuilding ) {
      m_pSubMeshArray.DegenerateSubMeshes< BaseBuilding >( GetFatherHelper, true, vBaseBuilding );
    }

    public bool IsRegistered ( BaseBuilding pBaseBuilding ) {
      return m_pSubMeshArray.IsSubMeshRegistered ( pBaseBuilding.gameObject );
    }

    private GameObject GetFatherHelper ( BaseBuilding pBaseBuilding ) {
      // Turns the model's renderer back on before handing over the building's object as the key to
      // remove, so the building stays visible once its part leaves the shared mesh.
      pBaseBuilding.GetBuildingModel().gameObject.renderer.enabled = true;
      return pBaseBuilding.transform.gameObject;
    }
    public void Insert ( Bounds? pNewBounds, params BaseBuilding [] vBaseBuildings ) {
      // With no room left nothing happens, and the buildings keep whatever renderer state they
      // had.
      if ( m_pSubMeshArray.IsThereSpaceLeft() ) {
        SetSubMeshDictionary ( vBaseBuildings );
        m_pSubMeshArray.Insert ( m_pSubMeshDictinary, pNewBounds );
        for ( int i = 0; i < vBaseBuildings.Length; i++ ) {
          // SetSubMeshDictionary hid every given model, so any model the array turned away is
          // shown again here.
          if ( !IsRegistered ( vBaseBuildings[i] ) )
            vBaseBuildings[i].GetBuildingModel().gameObject.renderer.enabled = true;
        }
      }
      return;
    }

    public void Update ( Bounds? pNewBounds, params BaseBuilding [] vBaseBuildings ) {
      SetSubMeshDictionary ( vBaseBuildings );
      m_pSubMeshArray.RegenerateSubMeshes ( m_pSubMeshDictinary, null );
    }

    private void SetSubMeshDictionary ( params BaseBuilding [] vBaseBuildings ) {
      foreach ( KeyValuePair< Mesh, SubMesh > pSubMesh in m_pSubMeshesBuffer.SubMeshesDictionary ) {
        // The lists are emptied first so that only the buildings of this call reach the array.
        m_pSubMeshDictinary[pSubMesh.Key].Clear();
      }
      List <SubMeshPair <GameObject>> pList;
      for ( int i = 0; i < vBaseBuildings.Length; i++ ) {
        GameObject m_pGameObject = vBaseBuildings[i].GetBuildingModel().gameObject;
        pList = m_pSubMeshDictinary[m_pGameObject.GetComponent <MeshFilter>().sharedMesh];
        SubMeshPair <GameObject> pSubMeshPair = new SubMeshPair <GameObject>();
        pSubMeshPair.key = m_pGameObject.transform.parent.gameObject;
        if ( ManagementInputReceiver.GetInstance().MayPlace() ) {
          // When placing is allowed, the model is reset to unit scale and its current world matrix
          // is stored.
          m_pGameObject.transform.localScale = Vector3.one;
          pSubMeshPair.transform = m_pGameObject.transform.localToWorldMatrix;
        } else {
          // Otherwise the building is moved by the offset from GetTransform().position to
          // StartMovingPosition, the model's matrix is read there, and the move is undone. For
          // example, a start of (10,0,5) and a current position of (12,0,5) give an offset of
          // (-2,0,0).
          Vector3 interval = vBaseBuildings[i].StartMovingPosition - vBaseBuildings [ i ].GetTransform().position;
          Transform pTransform = vBaseBuildings [ i ].transform;
          pTransform.position += interval;
          pSubMeshPair.transform = m_pGameObject.transform.localToWorldMatrix;
          pTransform.position -= interval;
        }
        pList.Add ( pSubMeshPair );
        m_pGameObject.renderer.enabled = false;
      }
    }

    public bool IsThereSpaceLeft () {
      return m_pSubMeshArray.IsThereSpaceLeft();
    }

    public void RestoreBarrierSubMesh ( BaseBuilding vBaseBuilding ) {
      GameObject m_pGameObject = vBaseBuilding.GetBuildingModel().gameObject;
      m_pGameObject.renderer.enabled = true;
      DegenerateSubMesh ( vBaseBuilding );
    }

    public GameObject gameObject {
      get { return m_pGameObject; }
    }

  }
}

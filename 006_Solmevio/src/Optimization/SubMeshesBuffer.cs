using UnityEngine;
using System.Collections.Generic;
using System;

namespace Optimization
{
    /// <summary>
    /// Caches the barrier prefab meshes keyed by their shared Mesh. Also keeps the mesh with the
    /// most triangle indices, which sets the slot's triangle size for SubMeshArray.
    /// </summary>
    public class SubMeshesBuffer
    {
        private struct PrefabMesh
        {
            public GameObject m_pPrefab;
            public int m_iNumVertices;
            public int m_iNumTriangles;
            public int m_iNumNormals;
            public int m_iNumUVs;
        };

        private SubMesh m_pBiggestMesh;
        private Dictionary<Mesh, SubMesh> m_pSubMeshes;
        private static readonly int numberOfBarriersPrefabs = 9;

        public SubMeshesBuffer(string sPrefabTag) 
        {
            m_pBiggestMesh = ScanPrefabs(sPrefabTag);
        }

        public SubMesh GetSubMesh(Mesh pMesh)
        {
            // The lookup needs the same shared Mesh instance that was scanned. An unknown mesh
            // throws KeyNotFoundException.
            return m_pSubMeshes[pMesh];
        }

        public SubMesh BiggestMesh
        {
            get { return m_pBiggestMesh; }
        }

        public int Length
        {
            get { return m_pSubMeshes.Count; }
        }

        public Dictionary<Mesh, SubMesh> SubMeshesDictionary
        {
            get { return m_pSubMeshes; }
        }

        private SubMesh ScanPrefabs(string sPrefabTag) 
        {
            GameObject[] vPrefabs = GetAllPrefabs(sPrefabTag);
            SubMesh[] vSubMeshes = new SubMesh[vPrefabs.Length]; // cash is only made once on init 
            m_pSubMeshes = new Dictionary<Mesh, SubMesh>();
            for (int i = 0; i < vPrefabs.Length; ++i)
            {
                SubMesh pSubMesh = new SubMesh();
                if (vPrefabs[i] == null)
                    continue;
                // Each prefab needs a renderer and a MeshFilter. Arrays are read once here, so
                // later lookups avoid copying them from the mesh again.
                pSubMesh.material = vPrefabs[i].renderer.sharedMaterial;
                pSubMesh.mesh = vPrefabs[i].GetComponent<MeshFilter>().sharedMesh;
                pSubMesh.vertices = pSubMesh.mesh.vertices;
                pSubMesh.triangles = pSubMesh.mesh.triangles;
                pSubMesh.normals = pSubMesh.mesh.normals;
                pSubMesh.uvs = pSubMesh.mesh.uv;
                pSubMesh.numVertices = pSubMesh.vertices.Length;
                pSubMesh.numTriangles = pSubMesh.triangles.Length;
                pSubMesh.numNormals = pSubMesh.normals.Length;
                pSubMesh.numUVs = pSubMesh.uvs.Length;
                m_pSubMeshes[pSubMesh.mesh] = pSubMesh;
                vSubMeshes[i] = pSubMesh;
            }
            // Sorted in descending order by triangle index count, so element 0 is the largest.
            Array.Sort(vSubMeshes, (SubMesh sm1, SubMesh sm2) => { return sm2.numTriangles.CompareTo(sm1.numTriangles); });
            return vSubMeshes[0];
        }

        /// <summary>
        /// Return an array with one instance of each given prefab by sPrefabTag
        /// </summary>
        /// <param name="sPrefabTab">For now, the TAG is the path of the directory in Resources file that
        /// contains all the prefabs to be processed </param>
        /// <returns>Array os GameObjects</returns>
        public static GameObject[] GetAllPrefabs(string sPrefabTab)
        {
            // Loads Barrier0 to Barrier8 plus Barrier99, which gives 10 entries. The tag argument
            // is not used for loading.
            List<GameObject> prefabs = new List<GameObject>();
            for (int i = 0; i < numberOfBarriersPrefabs; i++)
            {
                prefabs.Add(LoadBarrier(i));
            }
            prefabs.Add(LoadBarrier(99));
            return prefabs.ToArray();
        }

        private static GameObject LoadBarrier(int iLv)
        {
            var pBarrier = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Buildings, "Barrier" + iLv);
            if (pBarrier)
                return pBarrier;
            // A missing barrier is logged and returned as null rather than throwing.
            Debug.LogError("Barrier" + iLv + " not found...");
            return null;
        }
    }
}

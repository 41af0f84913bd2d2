/*
 * Packs up to m_iLength copies of barrier meshes into one Mesh with fixed-size slots, so many
 * buildings are drawn through a single MeshFilter. Each key T gets a slot index in m_pObjToIndex
 * in order of first arrival. Slot sizes come from the largest vertex, triangle, normal and UV
 * counts in the SubMeshesBuffer. Insert and RegenerateSubMeshes both go through CopySubMeshes,
 * which writes each pair's transformed geometry into its slot and pushes the arrays to the mesh.
 * DegenerateSubMeshes hides a slot by collapsing its triangles without touching its vertices.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Optimization
{

    public class SubMeshArray<T>
    {
        /// <summary>
        /// Delegate to get the key (in the generic dictionary) to Register the SubMesh copy
        /// </summary>
        public delegate T GetFather<K>(K k);
        private bool m_isToChange;
        private int m_iLength;
        private Mesh m_pMeshA;
        private Mesh m_pBufferMesh;
        private int m_iNumVertices;
        private int m_iNumTriangles;
        private int m_iNumNormals;
        private int m_iNumUVs;
        private SubMeshesBuffer m_pSubMeshesBuffer;
        private SubMesh m_pSubMeshReference;
        private SubMeshData m_pSubMeshData;
        /// <summary>
        /// Maps each key to its slot index, stored boxed and read back with an int cast. The index
        /// equals the count at insertion, so slots fill 0, 1, 2 in order.
        /// </summary>
        private Dictionary<T, object> m_pObjToIndex;
        private Bounds m_pInitialBounds; // because object and its dim. wont change. 
        private bool bIsToSetInitialBounds = true;


        public SubMeshArray(int iLength, SubMeshesBuffer pSubMeshesBuffer, MeshFilter pMeshFilter, Bounds pBounds)
        {
            m_isToChange = true;
            m_iLength = iLength;
            m_pMeshA = new Mesh();
            m_pBufferMesh = m_pMeshA;
            // ---------------------------------------------
            m_pSubMeshesBuffer = pSubMeshesBuffer;
            m_pSubMeshReference = m_pSubMeshesBuffer.BiggestMesh;
            // The biggest mesh has the most triangle indices; a slot also takes the most
            // vertices, normals and UVs of any mesh, so no mesh overflows into the next slot.
            foreach (SubMesh pSubMesh in m_pSubMeshesBuffer.SubMeshesDictionary.Values)
            {
                m_pSubMeshReference.numVertices = Mathf.Max(m_pSubMeshReference.numVertices, pSubMesh.numVertices);
                m_pSubMeshReference.numNormals = Mathf.Max(m_pSubMeshReference.numNormals, pSubMesh.numNormals);
                m_pSubMeshReference.numUVs = Mathf.Max(m_pSubMeshReference.numUVs, pSubMesh.numUVs);
            }
            m_pSubMeshData = new SubMeshData();
            // Totals for the whole buffer: with 10 slots and a reference of 24 vertices and 36
            // triangle indices, 240 vertices and 360 indices are allocated.
            m_iNumVertices = m_pSubMeshReference.numVertices * m_iLength;
            m_iNumTriangles = m_pSubMeshReference.numTriangles * m_iLength;
            m_iNumNormals = m_pSubMeshReference.numNormals * m_iLength;
            m_iNumUVs = m_pSubMeshReference.numUVs * m_iLength;
            m_pObjToIndex = new Dictionary<T, object>();
            m_pSubMeshData.vertices = new Vector3[m_iNumVertices];
            // Unwritten entries stay 0, so a slot filled by a smaller mesh ends in (0,0,0)
            // triangles that have no area.
            m_pSubMeshData.triangles = new int[m_iNumTriangles];
            m_pSubMeshData.normals = new Vector3[m_iNumNormals];
            m_pSubMeshData.uvs = new Vector2[m_iNumUVs];
            m_pInitialBounds = pBounds;
            // From here on the MeshFilter shows the buffer mesh, so later writes to m_pBufferMesh
            // change what it draws.
            pMeshFilter.mesh = m_pBufferMesh;
        }

        public Mesh Insert(Dictionary<Mesh, List<SubMeshPair<T>>> pSubMeshDictinary, Bounds? pNewBounds = null)
        {
            // When all slots are taken, the mesh is returned as it is and nothing in
            // pSubMeshDictinary is copied.
            if (IsThereSpaceLeft())
                return CopySubMeshes(pSubMeshDictinary, true, pNewBounds);
            else
                return m_pBufferMesh;
        }

        /// <summary>
        /// Will tell if there is space left for new sub meshes to be inserted
        /// </summary>
        /// <returns>True if there is, false if there isnt.</returns>
        public bool IsThereSpaceLeft()
        {
            return m_pObjToIndex.Count < m_iLength;
        }

        public Mesh RegenerateSubMeshes(Dictionary<Mesh, List<SubMeshPair<T>>> pSubMeshDictinary, Bounds? pNewBounds)
        {
            // This is not an insertion, so keys without a slot get one even past m_iLength. Their
            // writes then land past the array ends and are skipped.
            return CopySubMeshes(pSubMeshDictinary, false, pNewBounds);
        }

        private Mesh CopySubMeshes(Dictionary<Mesh, List<SubMeshPair<T>>> pSubMeshDictinary,
                                   bool isInsertion, Bounds? pNewBounds, bool isToTransformNormals=true)
        {
            SubMesh pSubMesh;
            Mesh pMeshOriginal;
            List<SubMeshPair<T>> lSubMeshPair;
            int iIndex;
            int i;
            int nIndex;
            int pa;
            int k;
            int ik;
            int iVertexIndex;
            int iTriangleIndex;
            int iNormalIndex;
            int iUVIndex;
            int iNumNormals;
            foreach (KeyValuePair<Mesh, List<SubMeshPair<T>>> oKeyValue in pSubMeshDictinary)
            {
                lSubMeshPair = oKeyValue.Value;
                pMeshOriginal = oKeyValue.Key;
                // Geometry comes from the cached SubMesh of the original shared mesh, which must
                // be a key in the buffer.
                pSubMesh = m_pSubMeshesBuffer.GetSubMesh(pMeshOriginal);

                Vector3[] vVertices = pSubMesh.vertices;
                int[] vTriangles = pSubMesh.triangles;
                Vector2[] vUVs = pSubMesh.uvs;
                Vector3[] vNormals = pSubMesh.normals;

                // Copy each sub mesh and put it in its correct place on the
                // final array. Father is used to detect the right index
                for (i = 0; i < lSubMeshPair.Count; ++i)
                {

                    if (!m_pObjToIndex.ContainsKey(lSubMeshPair[i].key))
                    {
                        // During insertion a new key is dropped once all slots are taken; keys
                        // that already have a slot are still rewritten.
                        if (isInsertion && !IsThereSpaceLeft())
                            continue;
                        m_pObjToIndex.Add(lSubMeshPair[i].key, m_pObjToIndex.Count);
                    }
                    iIndex = (int)m_pObjToIndex[lSubMeshPair[i].key];

                    nIndex = m_pSubMeshReference.numVertices * iIndex;
                    for (pa = 0; pa < pSubMesh.numVertices; ++pa)
                    {
                        k = nIndex + pa;
                        if (k >= m_pSubMeshData.vertices.Length)
                            continue;
                        // Vertices are baked through the pair's matrix, so the combined mesh needs
                        // no per-object transform.
                        m_pSubMeshData.vertices[k] = lSubMeshPair[i].transform.MultiplyPoint(vVertices[pa]);
                    }

                    iVertexIndex = nIndex;
                    nIndex = m_pSubMeshReference.numTriangles * iIndex;
                    for (k = 0; k < vTriangles.Length; ++k)
                    {
                        ik = nIndex + k;
                        if (ik >= m_pSubMeshData.triangles.Length)
                            continue;
                        // Indices are shifted by the slot's vertex start. With 24 reference
                        // vertices and 36 indices, a 36-index mesh in slot 2 writes at 72..107,
                        // and its index 5 becomes 48 + 5 = 53.
                        m_pSubMeshData.triangles[ik] = iVertexIndex + vTriangles[k];
                    }

                    nIndex = m_pSubMeshReference.numNormals * iIndex;
                    iNumNormals = vNormals.Length;
                    for (ik = 0; ik < iNumNormals; ++ik)
                    {
                        iNormalIndex = nIndex + ik;
                        if (iNormalIndex >= m_pSubMeshData.normals.Length)
                            continue;
                        m_pSubMeshData.normals[iNormalIndex] = vNormals[ik];
                        if (isToTransformNormals)
                        {    
                            // explanation: https://answers.unity.com/questions/63185/transform-normals-with-rotation--scale-tried-but-n.html
                            m_pSubMeshData.normals[iNormalIndex] = lSubMeshPair[i].transform.inverse.transpose.MultiplyVector(m_pSubMeshData.normals[iNormalIndex]);
                            // The inverse transpose keeps normals perpendicular to their surfaces
                            // under non-uniform scale, and Normalize then restores unit length.
                            m_pSubMeshData.normals[iNormalIndex].Normalize();
                        }
                    }

                    nIndex = m_pSubMeshReference.numUVs * iIndex;
                    for (ik = 0; ik < vUVs.Length; ++ik)
                    {
                        iUVIndex = nIndex + ik;
                        if (iUVIndex >= m_pSubMeshData.uvs.Length)
                            continue;
                        m_pSubMeshData.uvs[iUVIndex] = vUVs[ik];
                    }
                }
            }

            // Vertices are set before triangles so that the new indices refer to vertices the mesh
            // already holds.
            m_pBufferMesh.vertices = m_pSubMeshData.vertices;
            m_pBufferMesh.triangles = m_pSubMeshData.triangles;
            m_pBufferMesh.normals = m_pSubMeshData.normals;
            m_pBufferMesh.uv = m_pSubMeshData.uvs;
            // Explicit bounds take priority; otherwise the constructor's bounds are applied once,
            // on the first copy, and left alone afterwards.
            if (pNewBounds.HasValue)
                m_pBufferMesh.bounds = pNewBounds.Value;
            else if (bIsToSetInitialBounds)
            {
                m_pBufferMesh.bounds = m_pInitialBounds;
                bIsToSetInitialBounds = false;
            }
            return m_pBufferMesh;
        }

        public void DegenerateSubMeshes<K>(GetFather<K> getFather, bool isToRegister, params Object[] fathersList) where K : class
        {
            {
                int iIndex, nIndex, iNumTriangles;
                T pFather;
                for (int i = 0; i < fathersList.Length; ++i)
                {
                    // Objects that are not K become null before getFather is called.
                    pFather = getFather(fathersList[i] as K);
                    // Registered keys have their slot hidden. Unknown keys only get the next slot
                    // index reserved, and only when isToRegister is set; no geometry is written
                    // until a later copy.
                    if (IsSubMeshRegistered(pFather))
                    {
                        iIndex = (int)m_pObjToIndex[pFather];
                        nIndex = iIndex * m_pSubMeshReference.numTriangles;
                        // With 36 reference indices, slot 2 starts at index 72 and covers 36 / 3 =
                        // 12 triangles.
                        iNumTriangles = m_pSubMeshReference.numTriangles / 3;
                        degenerateTriangles(nIndex, iNumTriangles);
                    }
                    else if (isToRegister)
                        RegisterFather(pFather);
                }
            }
            // Only the triangle array changes here, so only it is pushed back to the mesh.
            m_pBufferMesh.triangles = m_pSubMeshData.triangles;
        }

        /// <summary>
        /// Degenerate given triangles
        /// </summary>
        /// <param name="iFirstIndex">First triangles array index: triangle start index</param>
        /// <param name="iNumTriangles">Number of triangles affected</param>
        private void degenerateTriangles(int iFirstIndex, int iNumTriangles)
        {
            {
                int iIndex;
                for (int i = 0; i < iNumTriangles; ++i)
                {
                    iIndex = iFirstIndex + i * 3;
                    // Setting the second and third index equal to the first turns (48,49,50) into
                    // (48,48,48), a triangle with no area that covers no pixels.
                    m_pSubMeshData.triangles[iIndex + 1] = m_pSubMeshData.triangles[iIndex];
                    m_pSubMeshData.triangles[iIndex + 2] = m_pSubMeshData.triangles[iIndex];
                }
            }
        }

        public bool IsSubMeshRegistered(T father)
        {
            return m_pObjToIndex.ContainsKey(father);
        }

        public void RegisterFather(T father)
        {
            // Throws if father already has a slot, since Dictionary.Add rejects duplicate keys.
            m_pObjToIndex.Add(father, m_pObjToIndex.Count);
        }

        public Mesh BufferMesh
        {
            get { return m_pBufferMesh; }
        }

    }
}

/*
 * Splits a simple 2D polygon into triangles by ear clipping and returns triples of indices into
 * the original point array. Triangulate orders the vertices counter-clockwise using the signed
 * Area. It then uses Snip to find a convex corner with no other remaining vertex inside, records
 * that triangle and removes its middle vertex, repeating until three vertices remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class Triangulator
{
   private List<Vector2> m_points = new List<Vector2>();
  
   public Triangulator(Vector2[] points)
   {
      m_points = new List<Vector2>(points);
   }
  
   public int[] Triangulate()
   {    
      List<int> indices = new List<int>();
     
      int n = m_points.Count;
      if(n < 3)
         return indices.ToArray();
     
      int[] pointIndecies = new int[n];
      // A positive shoelace area means the points already run counter-clockwise; otherwise the
      // indices are taken in reverse.
      if(Area() > 0)
      {
         for (int v = 0; v < n; v++)
         {
            pointIndecies[v] = v;
         }
      }
      else
      {
         for( int v= 0; v < n; v++)
         {
            pointIndecies[v] = (n - 1) - v;
         }
      }
     
      int numberOfVerts = n;
     
      // Guard: if 2*n corners in a row are rejected, as with a self-intersecting or degenerate
      // polygon, the triangles found so far are returned without the final reversal.
      int count = 2 * numberOfVerts;
      int triangleCounter = 0 ;
      for( int vertexIndex = numberOfVerts- 1; numberOfVerts > 2; )
      {
         if((count--) <= 0)
            return indices.ToArray();
        
         int u = vertexIndex;
         if (numberOfVerts <= u)
            u = 0;
         vertexIndex = u + 1;
         if (numberOfVerts <= vertexIndex)
            vertexIndex = 0;
         int w = vertexIndex + 1;
         if (numberOfVerts <= w)
            w = 0;
        
         if (Snip(u, vertexIndex, w, numberOfVerts, pointIndecies))
         {
            int a, b, c;
           
            a = pointIndecies[u];
            b = pointIndecies[vertexIndex];
            c = pointIndecies[w];
           
            indices.Add(a);
            indices.Add(b);
            indices.Add(c);
           
            triangleCounter++;
           
            int s, t;
            for ( s= vertexIndex, t = vertexIndex + 1; t < numberOfVerts; s++, t++)
            {
               pointIndecies[s] = pointIndecies[t];
            }
           
            numberOfVerts--;
           
            count = 2 * numberOfVerts;
         }
      }
     
      // Reversing flips each triangle's winding to clockwise. Example: the unit square
      // (0,0),(1,0),(1,1),(0,1) first clips 3,0,1, then 1,2,3, and returns 3,2,1,1,0,3.
      indices.Reverse();
      return indices.ToArray();
   }
  
   private float Area ()
   {
      int count = m_points.Count;
      float result = 0.0f;
      for ( int p = count - 1, q = 0; q < count; p = q++)
      {
         Vector2 pval = m_points[p];
         Vector2 qval =  m_points[q];
         result += pval.x * qval.y - qval.x * pval.y;
      }
      return (result * 0.5f);
   }
  
   private bool Snip (int u, int v, int w, int n, int[] V)
   {
      Vector2 A = m_points[V[u]];
      Vector2 B = m_points[V[v]];
      Vector2 C = m_points[V[w]];
     
      // Rejects corners whose cross product is not positive, meaning reflex or collinear ones.
      if(float.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
         return false;
     
      for ( int p = 0; p < n; p++)
      {
         if( (p == u) || (p == v) || (p == w) ) continue;
         Vector2 P = m_points[V[p]];
        
         if (InsideTriangle(A, B, C, P))
            return false;
      }
     
      return true;
   }
  
   private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
   {
      float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
      float aBp, cAp, bCp;
     
      ax = C.x - B.x; ay = C.y - B.y;
      bx = A.x - C.x; by = A.y - C.y;
      cx = B.x - A.x; cy = B.y - A.y;
      apx = P.x - A.x; apy = P.y - A.y;
      bpx = P.x - B.x; bpy = P.y - B.y;
      cpx = P.x - C.x; cpy = P.y - C.y;
     
      aBp = ax * bpy - ay * bpx;
      cAp = cx * apy - cy * apx;
      bCp = bx * cpy - by * cpx;

      // Points on an edge count as inside, so a vertex touching the candidate triangle blocks it.
      return ((aBp >= 0.0f) && (bCp >= 0.0f) && (cAp >= 0.0f));
   }
}

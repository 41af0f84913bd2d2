// Stand-in for the A* Pathfinding Project's `Pathfinding.GraphUpdateObject` and `GraphUpdateUtilities`.
using UnityEngine;

namespace Pathfinding
{
	/// <summary>An area of the graph to check again for obstacles.</summary>
	public class GraphUpdateObject
	{
		public Bounds bounds;

		public GraphUpdateObject(Bounds b)
		{
			bounds = b;
		}
	}

	public static class GraphUpdateUtilities
	{
		/// <summary>True when both nodes are walkable and in the same connected area.</summary>
		public static bool IsPathPossible(GraphNode n1, GraphNode n2)
		{
			return n1 != null && n2 != null && n1.m_bWalkable && n2.m_bWalkable && n1.Area == n2.Area;
		}
	}
}

// Stand-in for the A* Pathfinding Project's `Pathfinding.GraphNode`: one cell of the grid graph.
using UnityEngine;

namespace Pathfinding
{
	public class GraphNode : Node
	{
		/// <summary>Connected region of walkable nodes this node belongs to (0 when unwalkable).</summary>
		public uint Area;

		/// <summary>World position of the node.</summary>
		public Vector3 PositionV3
		{
			get { return GetPosition(); }
		}

		internal bool m_bWalkable;
		internal int m_iX;
		internal int m_iZ;
		internal int m_iIndex;

		internal GraphNode(int iX, int iZ, int iIndex, Vector3 vPosition)
		{
			m_iX = iX;
			m_iZ = iZ;
			m_iIndex = iIndex;
			position = new Int3(vPosition);
		}
	}
}

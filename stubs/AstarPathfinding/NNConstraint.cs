// Stand-in for the A* Pathfinding Project's `Pathfinding.NNConstraint`, `PathNNConstraint` and `NNInfo`:
// which node a nearest-node query may return, and its answer.
namespace Pathfinding
{
	/// <summary>Limits a nearest-node query to walkable nodes and, when constrainArea is set, to one area.</summary>
	public class NNConstraint
	{
		/// <summary>Area the node must be in (used when constrainArea is set; -1 for any).</summary>
		public int area = -1;

		/// <summary>Whether only nodes of `area` are accepted.</summary>
		public bool constrainArea;

		/// <summary>A new constraint that accepts every walkable node.</summary>
		public static NNConstraint Default
		{
			get { return new NNConstraint(); }
		}

		internal virtual bool Suitable(GraphNode node)
		{
			if (!node.m_bWalkable)
			{
				return false;
			}
			return !constrainArea || area < 0 || node.Area == (uint)area;
		}
	}

	/// <summary>The constraint of a path's end: limited to the area of the path's start node.</summary>
	public class PathNNConstraint : NNConstraint
	{
		/// <summary>A new constraint that, once given a start, accepts the walkable nodes of the start's area.</summary>
		public static new PathNNConstraint Default
		{
			get
			{
				PathNNConstraint pConstraint = new PathNNConstraint();
				pConstraint.constrainArea = true;
				return pConstraint;
			}
		}

		/// <summary>Limits the constraint to the area of the start node (or to no area when it is null).</summary>
		public virtual void SetStart(GraphNode node)
		{
			if (node != null)
			{
				area = (int)node.Area;
			}
			else
			{
				constrainArea = false;
			}
		}
	}

	/// <summary>Answer of a nearest-node query.</summary>
	public struct NNInfo
	{
		/// <summary>The node found, or null.</summary>
		public GraphNode node;

		public NNInfo(GraphNode pNode)
		{
			node = pNode;
		}
	}
}

// Stand-in for the A* Pathfinding Project's old node class `Node` (global namespace, A* 3.0/3.1),
// kept as the base of `Pathfinding.GraphNode` so a node found by GetNearest can be held as a Node.
using UnityEngine;

public abstract class Node
{
	/// <summary>Position in the graph's integer units (1/1000 of a world unit).</summary>
	public Pathfinding.Int3 position;

	/// <summary>World position of the node.</summary>
	public Vector3 GetPosition()
	{
		return new Vector3(position.x, position.y, position.z) * Pathfinding.Int3.PrecisionFactor;
	}
}

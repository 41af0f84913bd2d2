// Stand-in for the A* Pathfinding Project's `Seeker` component (global namespace, 3.x layout):
// starts a path between two points on the active A* object.
using UnityEngine;
using Pathfinding;

public class Seeker : MonoBehaviour
{
	/// <summary>Queues a path from start to end; callback receives it once computed.</summary>
	public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
	{
		ABPath p = ABPath.Construct(start, end, callback);
		AstarPath.StartPath(p);
		return p;
	}
}

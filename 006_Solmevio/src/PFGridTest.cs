/*
 * Starts a graph scan on Start and reads the grid graph in a handler that unsubscribes itself, so
 * it runs only after that first scan.
 */
using UnityEngine;

public class PFGridTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
		AstarPath.OnPostScan += PostProcessGraph;
		AstarPath.active.Scan ();
	}

	private void PostProcessGraph (AstarPath active)
	{
		AstarPath.OnPostScan -= PostProcessGraph;
		
		Pathfinding.AstarData d = AstarPath.active.astarData;
		Pathfinding.GridGraph gridData = d.gridGraph;
		
	}
}

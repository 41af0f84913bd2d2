// Stand-in for the A* Pathfinding Project's scene component `AstarPath` (global namespace, 3.x layout).
// It owns one grid graph, scans it, answers nearest-node queries, applies graph updates and computes
// the queued paths in its Update, calling each path's callback with `vectorPath` filled in.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour
{
	#region Static

	/// <summary>The A* object of the scene (set in Awake, cleared in OnDestroy).</summary>
	public static AstarPath active;

	/// <summary>Called after every scan.</summary>
	public static OnScanDelegate OnPostScan;

	/// <summary>
	/// Queues a path; it is computed in the next Update of the active A* object, which then calls
	/// the path's callback.
	/// </summary>
	public static void StartPath(Path p, bool pushToFront = false)
	{
		if (active == null)
		{
			Debug.LogError("There is no AstarPath object in the scene");
			return;
		}

		if (pushToFront)
		{
			active.m_lPathQueue.Insert(0, p);
		}
		else
		{
			active.m_lPathQueue.Add(p);
		}
	}

	#endregion

	#region Fields

	/// <summary>Holds the graph (a single grid graph).</summary>
	public AstarData astarData;

	private List<Path> m_lPathQueue = new List<Path>();
	private List<GraphUpdateObject> m_lGraphUpdates = new List<GraphUpdateObject>();

	#endregion

	#region Unity

	protected virtual void Awake()
	{
		active = this;
		if (astarData == null)
		{
			astarData = new AstarData();
		}
		Scan();
	}

	protected virtual void Update()
	{
		if (m_lGraphUpdates.Count > 0)
		{
			List<GraphUpdateObject> lUpdates = m_lGraphUpdates;
			m_lGraphUpdates = new List<GraphUpdateObject>();
			astarData.gridGraph.UpdateArea(lUpdates);
		}

		// Paths queued by the callbacks themselves wait for the next frame.
		if (m_lPathQueue.Count > 0)
		{
			List<Path> lPaths = m_lPathQueue;
			m_lPathQueue = new List<Path>();
			for (int i = 0; i < lPaths.Count; i++)
			{
				lPaths[i].Calculate(astarData.gridGraph);
				lPaths[i].ReturnPath();
			}
		}
	}

	protected virtual void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	#endregion

	#region Graph

	/// <summary>Rebuilds the graph from the obstacles now in the scene, then calls OnPostScan.</summary>
	public void Scan()
	{
		astarData.gridGraph.ScanGraph();
		if (OnPostScan != null)
		{
			OnPostScan(this);
		}
	}

	/// <summary>Queues an update of the nodes inside the object's bounds (applied in the next Update).</summary>
	public void UpdateGraphs(GraphUpdateObject ob)
	{
		m_lGraphUpdates.Add(ob);
	}

	/// <summary>The nearest walkable node.</summary>
	public NNInfo GetNearest(Vector3 position)
	{
		return GetNearest(position, NNConstraint.Default);
	}

	/// <summary>The nearest node that the constraint accepts.</summary>
	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		return new NNInfo(astarData.gridGraph.GetNearest(position, constraint));
	}

	#endregion
}

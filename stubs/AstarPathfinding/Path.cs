// Stand-in for the A* Pathfinding Project's `Pathfinding.Path`, `ABPath` and `MultiTargetPath`:
// a path request, computed by the active AstarPath on its grid graph, whose callback gets the result.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>Base of the path requests.</summary>
	public abstract class Path
	{
		/// <summary>True when no path could be found.</summary>
		public bool error;

		/// <summary>Why the path failed.</summary>
		public string errorLog = string.Empty;

		/// <summary>World positions of the path's nodes, start first.</summary>
		public List<Vector3> vectorPath;

		/// <summary>Called once the path is computed.</summary>
		public OnPathDelegate callback;

		internal abstract void Calculate(GridGraph pGraph);

		internal void ReturnPath()
		{
			if (callback != null)
			{
				callback(this);
			}
		}

		protected void Fail(string sError)
		{
			error = true;
			errorLog += sError;
		}

		/// <summary>
		/// The nodes from the start point to the node nearest the end point that is reachable from
		/// the start, or null when the start has no walkable node.
		/// </summary>
		internal static List<Vector3> Find(GridGraph pGraph, GraphNode pStartNode, Vector3 vEnd)
		{
			PathNNConstraint pConstraint = PathNNConstraint.Default;
			pConstraint.SetStart(pStartNode);
			GraphNode pEndNode = pGraph.GetNearest(vEnd, pConstraint);
			if (pEndNode == null)
			{
				return null;
			}

			List<GraphNode> lNodes = pGraph.Search(pStartNode, pEndNode);
			if (lNodes == null)
			{
				return null;
			}

			List<Vector3> lResult = new List<Vector3>(lNodes.Count);
			for (int i = 0; i < lNodes.Count; i++)
			{
				lResult.Add(lNodes[i].GetPosition());
			}
			return lResult;
		}
	}

	/// <summary>A path from one point to another.</summary>
	public class ABPath : Path
	{
		internal Vector3 startPoint;
		internal Vector3 endPoint;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			ABPath p = new ABPath();
			p.startPoint = start;
			p.endPoint = end;
			p.callback = callback;
			return p;
		}

		internal override void Calculate(GridGraph pGraph)
		{
			GraphNode pStartNode = pGraph.GetNearest(startPoint, NNConstraint.Default);
			if (pStartNode == null)
			{
				Fail("Couldn't find a walkable node close to the start point");
				return;
			}

			vectorPath = Find(pGraph, pStartNode, endPoint);
			if (vectorPath == null)
			{
				Fail("Couldn't find a path to the end point");
			}
		}
	}

	/// <summary>Paths from one point to each of several targets.</summary>
	public class MultiTargetPath : ABPath
	{
		internal Vector3[] targetPoints;

		/// <summary>One path per target (null where the target could not be reached), in the targets' order.</summary>
		public List<Vector3>[] vectorPaths;

		/// <summary>Per-target callbacks (each called with this path), or null.</summary>
		internal OnPathDelegate[] callbacks;

		public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate[] callbackDelegates, OnPathDelegate callback = null)
		{
			MultiTargetPath p = new MultiTargetPath();
			p.startPoint = start;
			p.targetPoints = targets;
			p.callbacks = callbackDelegates;
			p.callback = callback;
			return p;
		}

		internal override void Calculate(GridGraph pGraph)
		{
			vectorPaths = new List<Vector3>[targetPoints.Length];
			GraphNode pStartNode = pGraph.GetNearest(startPoint, NNConstraint.Default);
			if (pStartNode == null)
			{
				Fail("Couldn't find a walkable node close to the start point");
				return;
			}

			bool bAny = false;
			for (int i = 0; i < targetPoints.Length; i++)
			{
				vectorPaths[i] = Find(pGraph, pStartNode, targetPoints[i]);
				bAny |= vectorPaths[i] != null;
				if (callbacks != null && i < callbacks.Length && callbacks[i] != null)
				{
					callbacks[i](this);
				}
			}

			if (!bAny)
			{
				Fail("Couldn't find a path to any target");
			}
		}
	}
}

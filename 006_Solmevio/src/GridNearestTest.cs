/*
 * For each building in TargetSeekerList.m_pBuidingsList, picks a point just inside the building's
 * edge on the side facing this object. Where that point's nearest graph node lies in a different
 * area from this object's nearest node, GetNearestNodes returns two nodes, one searched within
 * each area, and the pair is drawn in yellow. Among the collected pairs, the one whose first node
 * is closest on the XZ plane is drawn in red to this object. The search runs from a GUI button
 * with an empty label.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridNearestTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI()
	{
		if( GUI.Button( new Rect(0,150,100,50), string.Empty))
		{
			GetNearestUnitByArea();
		}
	}

	public void GetNearestUnitByArea()
	{
		AstarPath pfGraph = AstarPath.active;
		Vector3 vThisPos = transform.position;
		List<RegionStorege> lstResult = new List<RegionStorege>(); 

		Pathfinding.GraphNode origin = AstarPath.active.GetNearest(vThisPos, Pathfinding.PathNNConstraint.Default).node;

		for (int i = 0; i < TargetSeekerList.m_pBuidingsList.Count; i++) 
		{
			BaseUnity building = TargetSeekerList.m_pBuidingsList[i];
			Vector3 v 		= building.GetTransform().position;
			// Half the bounds width less 0.2 sets the point just inside the edge; e.g. a width of
			// 4 puts it 1.8 units from the centre toward this object, and y is then flattened to
			// 0.
			float 	radius 	= building.GetModelBounds(false).size.x * 0.5f - 0.2f;
			v += RenrenorMath.Normalize(vThisPos - v) * radius;
			v.y = 0f;
			
			Pathfinding.GraphNode[] nodes = GetNearestNodes(origin, v);
			if(null != nodes)
			{
				Debug.DrawLine(nodes[0].GetPosition(), nodes[1].GetPosition(), Color.yellow, 4);
				lstResult.Add(new RegionStorege(nodes[0], nodes[1], building));
			}
		}

		RegionStorege closest = null;
		foreach (var region in lstResult) 
		{
			// Uses squared XZ distance to the first node of each pair. The first region seeds
			// closest, and later ones replace it only when strictly nearer, so a tie keeps the
			// earlier building.
			region.fDistance = RenrenorMath.XZSqrMagnitude(vThisPos, region.pNodeIn.GetPosition());
			if(null == closest)
			{
				closest = region;
			}
			else if(region.fDistance < closest.fDistance)
			{
				closest = region;
			}
		}

		if(null != closest)
		{
			Debug.DrawLine(closest.pNodeIn.GetPosition(), vThisPos, Color.red, 5);
		}
	}

	public Pathfinding.GraphNode[] GetNearestNodes(Pathfinding.GraphNode pOrigNode, Vector3 vEndPoint)
	{
		Pathfinding.GraphNode[] pResult = new Pathfinding.GraphNode[2];
		Vector3 positionA = pOrigNode.GetPosition();
		Pathfinding.GraphNode pEndNode, pNodeIn, pNodeOut;

		Pathfinding.PathNNConstraint pconstraint01 = Pathfinding.PathNNConstraint.Default;
		Pathfinding.PathNNConstraint pconstraint02 = Pathfinding.PathNNConstraint.Default;
		Pathfinding.PathNNConstraint pconstraint03 = Pathfinding.PathNNConstraint.Default;
		
		pconstraint01.SetStart( pOrigNode );
		pconstraint02.SetStart( pOrigNode );
		pconstraint03.SetStart( pOrigNode );
		

		// This constraint drops the area restriction, so the end node is the nearest one wherever
		// it lies.
		pconstraint02.area = -1;
		pconstraint02.constrainArea = false;

		pEndNode = AstarPath.active.GetNearest(vEndPoint, pconstraint02).node;
		
		// When both nodes share an area, no pair is built and null is returned, which leaves that
		// building out of the results.
		if(pOrigNode.Area !=  pEndNode.Area)
		{
			pconstraint03.area = (int)pEndNode.Area;
			pNodeOut = AstarPath.active.GetNearest(positionA, pconstraint03).node;
			Vector3 pPos = pNodeOut.GetPosition();
			pNodeIn = AstarPath.active.GetNearest(pPos, pconstraint01).node;

			Vector3 pPos1 = pEndNode.GetPosition();
			Vector3 pPos2 = pNodeIn.GetPosition();

			pResult[0] = pNodeIn;
			pResult[1] = pNodeOut;
		}
		else
		{
			return null;
		}

		return pResult;
	}


	/// <summary>
	/// Returns the bounds of the first MeshRenderer on the object or its children. Failing that, it
	/// returns the first SkinnedMeshRenderer's bounds, and otherwise an empty Bounds at the origin.
	/// </summary>
	public Bounds GetBounds(GameObject pObj)
	{
		MeshRenderer[] models = pObj.GetComponentsInChildren<MeshRenderer> ();
		Vector3 vAdjust = new Vector3 (3, 3, 3);
		foreach (MeshRenderer item in models) 
		{
			return item.bounds;
		}
		SkinnedMeshRenderer[] models1 = pObj.GetComponentsInChildren<SkinnedMeshRenderer> ();
		foreach (SkinnedMeshRenderer item in models1) 
		{
			return item.bounds;
		}
		return new Bounds ();
	}
}

// Stand-in for the A* Pathfinding Project's `DynamicGridObstacle` component (global namespace).
// The collider of a GameObject carrying it blocks the grid graph; while it runs it polls the collider's
// bounds every checkTime seconds and asks the active A* object to update the area it left and entered.
using System.Collections;
using UnityEngine;
using Pathfinding;

public class DynamicGridObstacle : MonoBehaviour
{
	/// <summary>The collider that blocks the graph.</summary>
	protected Collider col;

	/// <summary>How far (world units) the bounds must move or grow before the graph is updated.</summary>
	public float updateError = 1f;

	/// <summary>Seconds between two checks.</summary>
	public float checkTime = 0.2f;

	/// <summary>Bounds of the last graph update.</summary>
	protected Bounds prevBounds;

	/// <summary>Set while a graph update was asked for and not yet made.</summary>
	protected bool isWaitingForUpdate;

	/// <summary>The collider of this obstacle (null when it has none); read by the grid graph's scan.</summary>
	internal Collider ObstacleCollider
	{
		get { return col != null ? col : collider; }
	}

	protected virtual void Start()
	{
		col = collider;
		if (col != null)
		{
			prevBounds = col.bounds;
		}
		StartCoroutine(UpdateGraphs());
	}

	/// <summary>Polls the collider's bounds and updates the graph when they changed by more than updateError.</summary>
	protected virtual IEnumerator UpdateGraphs()
	{
		if (col == null || AstarPath.active == null)
		{
			Debug.LogWarning("No collider is attached to the GameObject. Canceling check");
			yield break;
		}

		while (col != null)
		{
			Bounds pNew = col.bounds;
			if (Mathf.Abs(pNew.min.x - prevBounds.min.x) > updateError || Mathf.Abs(pNew.min.z - prevBounds.min.z) > updateError ||
			    Mathf.Abs(pNew.max.x - prevBounds.max.x) > updateError || Mathf.Abs(pNew.max.z - prevBounds.max.z) > updateError ||
			    Mathf.Abs(pNew.min.y - prevBounds.min.y) > updateError || Mathf.Abs(pNew.max.y - prevBounds.max.y) > updateError)
			{
				isWaitingForUpdate = true;
				DoUpdateGraphs();
			}
			yield return new WaitForSeconds(checkTime);
		}
	}

	/// <summary>Updates the graph over the previous and the current bounds of the collider.</summary>
	public void DoUpdateGraphs()
	{
		if (col == null)
		{
			return;
		}

		Bounds pNew = col.bounds;
		Bounds pMerged = pNew;
		pMerged.Encapsulate(prevBounds);

		if (AstarPath.active != null)
		{
			AstarPath.active.UpdateGraphs(new GraphUpdateObject(pMerged));
		}
		prevBounds = pNew;
		isWaitingForUpdate = false;
	}
}

/// <summary>
/// Keeps the A* graph in step with a moving collider. After one checkTime delay, it compares the
/// collider's bounds with the previously recorded bounds and requests a graph update when the old
/// area sticks out by more than updateError. While enabled, it repeats that check every checkTime
/// seconds. UpdateGraphs itself starts the repeating loop through SetEnabled(true) when
/// GameModeChanger reports managing mode.
/// </summary>
public class RenrenorDynamicGridObstacle : DynamicGridObstacle
{
    private bool m_bCheckingEnabled;
    private float m_fStopAfter = 3.0f;

    protected override System.Collections.IEnumerator UpdateGraphs()
    {
        // Stops early when there is no collider or no active pathfinder, even though the warning
        // mentions only the collider.
        if (col == null || AstarPath.active == null)
        {
            UnityEngine.Debug.LogWarning("No collider is attached to the GameObject. Canceling check");
            yield break;
        }

        float fStartTime = UnityEngine.Time.time;
        bool bStopAfterTime = GameModeChanger.IsFighting();


        yield return new UnityEngine.WaitForSeconds(checkTime);
        this.Checkupdate();

        if (GameModeChanger.IsManaging())
        {
            SetEnabled(true);
        }
    }

    /// <summary>
    /// Enabling updates the graph at once and starts the repeating loop. Disabling only clears the
    /// flag, so the loop stops after its current wait.
    /// </summary>
    public void SetEnabled(bool bEnabled)
    {
        m_bCheckingEnabled = bEnabled;
        if (bEnabled)
        {
            DoUpdateGraphs();
            StartCoroutine(UpdateScheduledGraphs());
        }
    }

    protected System.Collections.IEnumerator UpdateScheduledGraphs()
    {
        if( !m_bCheckingEnabled )
        {
            yield break;
        }

        while (m_bCheckingEnabled)
        {
          Checkupdate();
          yield return new UnityEngine.WaitForSeconds(checkTime);
        }
    }

    private void Checkupdate()
    {
        if (col == null)
        {
            col = collider;
            if (col == null)
            {
                return;
            }
        }

        UnityEngine.Bounds pNewBounds = col.bounds;
        UnityEngine.Bounds pMerged = pNewBounds;
        pMerged.Encapsulate(prevBounds);

        // Merged minus new bounds is non-zero only where the previous bounds reach past the new
        // ones. For example, a new min x of 0 and a previous min x of -1 give -1, which exceeds an
        // updateError of 0.1. Growth that still contains the old bounds leaves both differences at
        // zero.
        UnityEngine.Vector3 pDifMin = pMerged.min - pNewBounds.min;
        UnityEngine.Vector3 pDifMax = pMerged.max - pNewBounds.max;

        if (UnityEngine.Mathf.Abs(pDifMin.x) > updateError ||
            UnityEngine.Mathf.Abs(pDifMin.y) > updateError ||
            UnityEngine.Mathf.Abs(pDifMin.z) > updateError ||
            UnityEngine.Mathf.Abs(pDifMax.x) > updateError ||
            UnityEngine.Mathf.Abs(pDifMax.y) > updateError ||
            UnityEngine.Mathf.Abs(pDifMax.z) > updateError)
        {
            isWaitingForUpdate = true;
            DoUpdateGraphs();
        }
    }

    /// <summary>
    /// Called when when the Object is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        // Refreshes the graph over the last recorded bounds when a pathfinder is still active.
        if (AstarPath.active != null)
        {
            Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(prevBounds);
            AstarPath.active.UpdateGraphs(guo);
        }
    }

}

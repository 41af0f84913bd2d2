/*
 * Moves an enemy owner toward a TargetUnit on each update, by one of two modes. FREE_MOVE,
 * OBSTACLES and any other reach way head straight at the target's position. PATH follows the
 * waypoint list held in a SeekUnityInfo. OnStart reads the reach way from the owner's target
 * seeker, picks the nearest waypoint and turns the owner. OnUpdate passes CanUpdate, takes one
 * step through DoFreeMovement or DoPathMovement via MoveTo, then finishes once the target is gone
 * or HasReached is true. In PATH mode a moving unit target triggers Repath, and OnPathFound swaps
 * in the new path; Pause stops movement until CanUpdate ends it after 0.3 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSM_GotoTargetAction : FSM_BaseAction
{
    /// <summary>
    /// Seconds that must pass since the last repath, repath check or start before DoPathMovement
    /// checks whether the target has moved enough to request a new path.
    /// </summary>
    float TimeToRepath = 3.0f;
    /// <summary>
    /// Tags the action as GOTO and caches the seek info's target in m_pTarget, which the movement,
    /// finish and reach checks all read.
    /// </summary>
    public FSM_GotoTargetAction(SeekUnityInfo pSeekUnityInfo)
    {
        m_eActionType = FSM_ACTION_TYPE.GOTO;
        m_pSeekUnityInfo = pSeekUnityInfo;
        if(pSeekUnityInfo == null || pSeekUnityInfo.GetTarget() == null)
        {
            Debug.Log("noooo");
        }
        m_pTarget = pSeekUnityInfo.GetTarget();
    }
    /// <summary>
    /// Replaces the seek info and restarts waypoint progress from index 0; m_pTarget and the reach
    /// way are left as they were.
    /// </summary>
    public void SetPath(SeekUnityInfo pSeekUnityInfo)
    {
        m_pSeekUnityInfo = pSeekUnityInfo;
        m_iCurrentWaypointIndex = 0;
    }
    /// <summary>
    /// In PATH mode adds debug buttons: one draws the path for four seconds, another drops a tall
    /// marker cube at the first, last or current waypoint.
    /// </summary>
    public override void DrawInspector()
    {
        base.DrawInspector();
        if(m_eReachWay == REACH_WAY.PATH)
        {
            if(GUILayout.Button("DrawPath 4s"))
            {
                List<Vector3> pPath = m_pSeekUnityInfo.Path;    
                bool bEndIdxDrawn = false;
                // Each step draws segment i to i+1, so the loop runs Count - 1 times and a
                // one-point path draws nothing; segments before the current waypoint are green,
                // those from it onward blue.
                for(int i = 0; i < pPath.Count -1;i++)
                {
                    if(i == m_iCurrentWaypointIndex)
                    {
                        bEndIdxDrawn = true;
                    }
                    Debug.DrawLine(pPath[i],pPath[i+1],bEndIdxDrawn ? Color.blue : Color.green,4.0f);
                }
            }
            if(GUILayout.Button("Create On First Idx"))
            {
                IAHelper.CreateCube(m_pSeekUnityInfo.m_pPathPositions[0],new Vector3(0.5f,15.0f,0.5f),Color.green);
            }
            if(GUILayout.Button("Create On Last Idx"))
            {                 
                IAHelper.CreateCube(m_pSeekUnityInfo.m_pPathPositions[m_pSeekUnityInfo.m_pPathPositions.Count - 1],new Vector3(0.5f,15.0f,0.5f),Color.green);
            }
            if(GUILayout.Button("Create On Current Idx"))
            {                
                IAHelper.CreateCube(m_pSeekUnityInfo.m_pPathPositions[m_iCurrentWaypointIndex],new Vector3(0.5f,15.0f,0.5f),Color.green);
            }
        }      
    }
    public override string GetInspectorLog()
    {
        return "targ["+m_pTarget.name+"]\n" + 
               "m_eReachWay["+m_eReachWay+"]" +
               "m_iCurrentWaypointIndex[" + m_iCurrentWaypointIndex + "]";
    }
    public override void SetOwner(BaseEnemy pOwner)
    {
        base.SetOwner(pOwner);
    }
    /// <summary>
    /// Finishes at once when there is no target. Otherwise it sets the owner's speed and run
    /// animation, chooses the nearest waypoint and copies the reach way from the owner's target
    /// seeker. It also records the repath baseline time and target position.
    /// </summary>
    protected override void OnStart ()
    {
        base.OnStart ();
        if (m_pTarget == null)
        {
            Finish();
            return ;
        }
        float fOwnerRadius = GetOwner().GetColliderRadius() / 2.0f;
        float fTargetRadius = m_pTarget.GetRadius();
        m_pOwner.UpdateMovementSpeed();
        m_pOwner.SetAnimation(m_pOwner.GetCurrentRunAnimation(),false,true,false);
        m_iCurrentWaypointIndex = 0;
        UpdateNearestIndex();
        m_eReachWay = m_pOwner.m_TargetSeeker.m_eReachWay;
        m_pOwner.AddDebug("==> OnSTart GotoAction m_eReachWay[" + m_eReachWay + "]");
        // Restarting the repath timer here puts the first repath check at least TimeToRepath
        // seconds after start; the stored target position is the reference DoPathMovement measures
        // movement against.
        m_fLastRepathTime = Time.time;
        m_vLastPosition = m_pTarget.Position;
        switch (m_eReachWay)
        {
            case REACH_WAY.FREE_MOVE:
            case REACH_WAY.OBSTACLES:
            default:
                {
                    LookAtPoint(m_pTarget.Position);
                } break;
            // In PATH mode the owner faces the current waypoint rather than the target itself.
            case REACH_WAY.PATH:
                {
                    LookAtPoint(m_pSeekUnityInfo.m_pPathPositions[m_iCurrentWaypointIndex]);
                } break;
        }
    }
    /// <summary>
    /// Returns without clearing anything, and without calling the base finish, if the owner is
    /// gone. Otherwise it drops the seek info and target, stops any spin and switches to idle
    /// before the base finish.
    /// </summary>
    public override void OnFinish()
    {
        if(!m_pOwner)
        {
            return;
        }
        m_pSeekUnityInfo = null;
        m_pTarget = null;
        // Angular velocity is only written when the rigidbody is not kinematic.
        if(m_pOwner.m_pRigid && !m_pOwner.m_pRigid.isKinematic)
        {
            m_pOwner.m_pRigid.angularVelocity = Vector3.zero;
        }
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(),false,true,true);
        base.OnFinish();
    }
    /// <summary>
    /// Reruns OnStart; in PATH mode the waypoint index from before the restart is put back
    /// afterwards, so progress along the current path survives the nearest-index reset done by
    /// OnStart.
    /// </summary>
    public override void OnRetart ()
    {
        if(m_eReachWay == REACH_WAY.PATH)
        {
            int iNearestIdx = m_iCurrentWaypointIndex;
            OnStart();
            m_iCurrentWaypointIndex = iNearestIdx;
        }
        else
        {
            OnStart();
        }
    }
    /// <summary>
    /// One movement step per call, then the finish check; because the check runs after moving, the
    /// step that brings the owner into range is still applied. A reach way other than the three
    /// listed does not move.
    /// </summary>
    public override void OnUpdate ()
    {
        base.OnUpdate ();
        if (!CanUpdate ()) 
        {
            return;
        }
        switch (m_eReachWay) 
        {
            case REACH_WAY.FREE_MOVE:
            case REACH_WAY.OBSTACLES:
            {
                DoFreeMovement ();
            } break;
            case REACH_WAY.PATH:
            {
                DoPathMovement ();
            } break;		
        }
        if (m_pTarget == null || m_pTarget.IsNull () || HasReached()) 
        {
            Finish ();
            return ;
        }      
    }
    /// <summary>
    /// Sets m_iCurrentWaypointIndex to the waypoint with the smallest XZSqrMagnitude value from the
    /// owner; on a tie the earlier index wins. Does nothing outside PATH mode or without a path.
    /// </summary>
    private void UpdateNearestIndex()
    {
        if(m_eReachWay != REACH_WAY.PATH || m_pSeekUnityInfo.Path == null)
        {            
            return ;
        }    
        List<Vector3> pPath = m_pSeekUnityInfo.Path;
        int iNearestIdx = 0;
        // With a starting minimum of 99999, a waypoint whose distance value is 99999 or more is
        // never chosen; if none is smaller, index 0 is kept.
        float fMin = 99999;
        float fNewMin = 0;
        for(int i = 0; i < pPath.Count;i++)
        {
            fNewMin = RenrenorMath.XZSqrMagnitude(GetOwnerPosition(),pPath[i]);
            if(fNewMin < fMin)
            {
                iNearestIdx = i;
                fMin = fNewMin;
            }
        }
        m_iCurrentWaypointIndex = iNearestIdx;
    }
    public Vector3 GetPathIndexPosition()
    {
        return m_pSeekUnityInfo.Path[m_iCurrentWaypointIndex];
    }
    public float GetPathDistanceToIndex()
    {
        return RenrenorMath.XZSqrMagnitude(GetOwnerPosition(),m_pSeekUnityInfo.Path[m_iCurrentWaypointIndex]);
    }
    /// <summary>
    /// Unity's Vector3 == treats vectors whose difference is tiny as equal, so nearly identical
    /// positions also match.
    /// </summary>
    public bool IsSameTargetingPoint(Vector3 pPos)
    {
        return GetPathIndexPosition() == pPos;
    }
    /// <summary>
    /// Only a PATH-mode action that has a path counts as pausable.
    /// </summary>
    public bool IsPausable()
    {
        return m_eReachWay == REACH_WAY.PATH && m_pSeekUnityInfo != null && m_pSeekUnityInfo.Path != null;
    }
    /// <summary>
    /// Ignored when already paused, so repeated calls do not push back the pause start time; it
    /// switches the owner to idle and stamps the time UpdatePauseTime measures from.
    /// </summary>
    public void Pause()
    {
        if(IsPaused())
        {
            return;
        }
        m_pOwner.UpdateMovementSpeed();
        m_pOwner.SetAnimation(m_pOwner.GetIdleAnim(),false,true,false);
        m_bPaused = true;
        m_fStartPauseTime = Time.time;
        AddDebug("GoToAction Paused!");
    }
    /// <summary>
    /// Restores the run animation and re-picks the nearest waypoint, so movement resumes toward
    /// whichever waypoint is now closest to the owner.
    /// </summary>
    public void Unpause()
    {
        m_pOwner.UpdateMovementSpeed();
        m_pOwner.SetAnimation(m_pOwner.GetCurrentRunAnimation(),false,true,false);
        UpdateNearestIndex();
        m_bPaused = false;
        m_fStartPauseTime = 0;
        AddDebug("GoToAction Unpaused!");
    }
    /// <summary>
    /// Called from CanUpdate on each update while paused; ends the pause once more than 0.3 seconds
    /// have passed, e.g. paused at 10.0 it unpauses on the first update after 10.3.
    /// </summary>
    private void UpdatePauseTime()
    {
        if(Time.time - m_fStartPauseTime > 0.3f)
        {
            Unpause();
        }
    }
    public bool IsPaused()
    {
        return m_bPaused;
    }
    /// <summary>
    /// Asks the owner's path finder for a new route from the current waypoint toward a fresh
    /// SeekUnityInfo for the same target; the result arrives later through OnPathFound.
    /// </summary>
    private void Repath()
    {        
        AddDebug("GOTO Repath");
        Vector3 pLastIndex = m_pSeekUnityInfo.Path[m_iCurrentWaypointIndex];
        if(IAHelper.Distance2D(pLastIndex,GetOwnerPosition()) < 1.0f &&
           m_pSeekUnityInfo.Path.Count < m_iCurrentWaypointIndex + 1)
        {
            pLastIndex = m_pSeekUnityInfo.Path[m_iCurrentWaypointIndex + 1];
        }
        // Snapshot of the index at request time, compared in OnPathFound against the index at
        // delivery to tell whether the owner advanced meanwhile.
        m_iIdxBeforeRepath = m_iCurrentWaypointIndex;
        GetOwner().Seeker.GetPathFinder().FindNearestSingle(m_pSeekUnityInfo.Path[m_iCurrentWaypointIndex],new SeekUnityInfo(m_pTarget),OnPathFound);       
    }
    /// <summary>
    /// Ignores results without a path or arriving after the target was cleared. Otherwise it resets
    /// the repath baseline, adopts the new path and picks the nearest waypoint on it. The owner is
    /// turned only when the resulting index is still within the path.
    /// </summary>
    private void OnPathFound(SeekUnityInfo pSeekInfo)
    {
        if(m_pTarget != null && pSeekInfo.HasPath())
        {
            // Must be computed before UpdateNearestIndex overwrites m_iCurrentWaypointIndex; if
            // the owner passed a waypoint while the request was pending, the new index is moved
            // one further ahead.
            bool bAddIDXAfter = m_iIdxBeforeRepath != m_iCurrentWaypointIndex;
            if(m_pTarget != null)
            {
                m_vLastPosition = m_pTarget.Position;
            }
            m_fLastRepathTime = Time.time;
            m_pSeekUnityInfo = pSeekInfo;
            int iLastIdx = m_iCurrentWaypointIndex;
            UpdateNearestIndex();
            if(bAddIDXAfter)
            {
                m_iCurrentWaypointIndex++;
            }
            
            if(m_iCurrentWaypointIndex < m_pSeekUnityInfo.m_pPathPositions.Count)
            {
                LookAtPoint(m_pSeekUnityInfo.m_pPathPositions[m_iCurrentWaypointIndex]);
                AddDebug("OnPathFound new idx[" + m_iCurrentWaypointIndex + "]  iLastIdx[" + iLastIdx + "]");
            }
        }
    }
    /// <summary>
    /// Does nothing without a path. Otherwise it may repath toward a moving Enemy or Player target,
    /// then clamps the index. It skips past every waypoint already within reach and moves toward
    /// the first unreached one; passing the last finishes through OnReachPath.
    /// </summary>
    private void DoPathMovement()
    {
        if(m_pSeekUnityInfo == null || !m_pSeekUnityInfo.HasPath())
        {
            return ;
        }
        // Position-only targets are not repathed here; unit targets are checked once TimeToRepath
        // seconds have passed since the last repath or check.
        if(m_pTarget != null && !m_pTarget.IsByPosition() && (Time.time - m_fLastRepathTime > TimeToRepath))
        {
            if(m_pTarget.GetTarget() != null && 
               (m_pTarget.GetTarget().GetUnityType() == UnityType.Enemy ||
               m_pTarget.GetTarget().GetUnityType() == UnityType.Player))
            {   
                // The timer restarts even when the target has not moved enough, so the next check
                // is another TimeToRepath seconds away; a repath needs an XZSqrMagnitude value
                // above 2.0 between the stored and current target positions.
                m_fLastRepathTime = Time.time;
                float fDistance = RenrenorMath.XZSqrMagnitude(m_vLastPosition,m_pTarget.Position);
                if(fDistance > 2.0f)
                {
                    Repath ();
                }

            }
        }
        List<Vector3> pPath = m_pSeekUnityInfo.Path;   
        // An index past the end, such as after a shorter path is adopted, is clamped to the last
        // waypoint so indexing stays in range.
        if(m_iCurrentWaypointIndex >= pPath.Count)
        {
            m_iCurrentWaypointIndex = pPath.Count -1;
        }
        //Debuging
        bool bLookAtChanged = false;
        // Advances through consecutive reached waypoints, so several close points are consumed in
        // a single update.
        while(true)
        {            
            if(m_iCurrentWaypointIndex < pPath.Count)//No reached 
            {
                // The reach radius is half the collider radius but at least 0.5, e.g. a collider
                // radius of 0.6 gives 0.5 and 2.0 gives 1.0.
                float fOwnerRadius = Mathf.Max(GetOwner().GetColliderRadius() / 2.0f,0.5f);
                bool bIsReached = GetOwner().IsInRange(pPath[m_iCurrentWaypointIndex],GetOwnerPosition(),fOwnerRadius);
                Debug.DrawLine(pPath[m_iCurrentWaypointIndex],GetOwnerPosition(),Color.blue);
                if(bIsReached)
                {
                    m_iCurrentWaypointIndex++;
                    bLookAtChanged = true;
                    if(m_iCurrentWaypointIndex >= pPath.Count)
                    {
                        // Passing the last waypoint finishes the action and returns before any
                        // look-at or move.
                        OnReachPath();

                        return;
                    }
                }
                else
                {
                    break; 
                } 
            }
            else
            {
                break;
            }
        }
        // Turning happens once after the loop, and only if the index changed, toward the new
        // current waypoint.
        if(bLookAtChanged)
        {
            LookAtPoint(m_pSeekUnityInfo.m_pPathPositions[m_iCurrentWaypointIndex]);
        }
        if(m_iCurrentWaypointIndex < pPath.Count)//No reached 
        {
            MoveTo(pPath [m_iCurrentWaypointIndex]);
        }
    }
    private void AddIndex()
    {
        m_iCurrentWaypointIndex++;
        LookAtPoint(m_pSeekUnityInfo.m_pPathPositions[m_iCurrentWaypointIndex]);
    }
    private void OnReachPath()
    {
        Finish();
    }
    private void DoFreeMovement()
    {  
        Vector3 vTargetPosition = m_pTarget.Position;
        MoveTo(vTargetPosition);
    }
    /// <summary>
    /// Moves the owner's rigidbody one step toward the point at the rigidbody's height, by
    /// direction × current move speed × scaled delta time. It then pins the height to
    /// m_GroundDistance and faces the point. Example: speed 5 at 60 fps gives 5 × (1/60 × 0.7) ≈
    /// 0.058 units per update.
    /// </summary>
    private void MoveTo(Vector3 pPoint)
    {  
        Vector3 pRigidPosition = m_pOwner.m_pRigid.position;
        pPoint.y = pRigidPosition.y;
        Vector3 pVecToPoint = pPoint - pRigidPosition;
        //use moviment per second
        Vector3 vVelocity = RenrenorMath.Normalize(pPoint - pRigidPosition) * m_pOwner.GetCurrentMoveSpeed() * GetDeltaTime();
        // Any NaN velocity component turns the step into no movement.
        if(float.IsNaN(vVelocity.x) || float.IsNaN(vVelocity.y) ||float.IsNaN(vVelocity.z))
        {
            vVelocity = Vector3.zero;
        }
        Vector3 vNewPosition  = pRigidPosition + vVelocity;
        // Height comes from the owner's m_GroundDistance, not from the rigidbody's current y.
        vNewPosition.y = m_pOwner.m_GroundDistance;
        Debug.DrawLine(pPoint,pRigidPosition,Color.gray);
        m_pOwner.m_pRigid.MovePosition(vNewPosition);
        LookAtPoint (pPoint);
    }
    /// <summary>
    /// Gates OnUpdate, with side effects. A finished action stops and a paused one ticks its pause
    /// timer instead of moving. A missing owner cancels, and a missing target or a dead unit target
    /// finishes the action.
    /// </summary>
    public bool CanUpdate()
    {
        if(m_bFinished)
        {
            return false;
        }
        if (IsPaused ()) 
        {
            UpdatePauseTime ();
            return false;
        }
        if (m_pOwner == null) 
        {
            Cancel ();
            return false;
        }        
        if (m_pTarget == null || (!m_pTarget.IsByPosition () && m_pTarget.GetTarget () != null && m_pTarget.GetTarget ().IsDead ())) 
        {
            Finish ();
            return false;
        }      
        return true;   
    }      
    /// <summary>
    /// For a unit target, reached means the owner's attack range covers it, false if the unit is
    /// gone; for a position target, the owner must be inside the target with zero margin.
    /// </summary>
    public bool HasReached()
    {   
        if(!m_pTarget.IsByPosition())
        {
            if(m_pTarget.GetTarget () == null)
            {
                return false;
            }
            bool bIsInAtkRange =  GetOwner ().IsInAttackRange(m_pTarget.GetTarget ());           
            return bIsInAtkRange;
        }        
        return GetOwner ().IsInside (m_pTarget, 0.0f);
    }
    /// <summary>
    /// Scaling by 0.7 makes MoveTo cover 70% of the owner's move speed per second.
    /// </summary>
    public float GetDeltaTime()
    {
        return Time.deltaTime * 0.7f;
    }
    protected Vector3 GetOwnerPosition()
    {
        return GetOwner().GetPosition();
    }
    protected Vector3 GetTargetPosition()
    {
        return m_pTarget.Position;
    }
    SeekUnityInfo m_pSeekUnityInfo;
    /// <summary>
    /// Copied from the owner's target seeker in OnStart; selects path-following or direct movement.
    /// </summary>
    REACH_WAY m_eReachWay;
    /// <summary>
    /// Index into the path of the waypoint currently being approached.
    /// </summary>
    int m_iCurrentWaypointIndex;
    TargetUnit m_pTarget;
    bool m_bPaused;
    float m_fStartPauseTime;
    /// <summary>
    /// Time and target position at start or at the last adopted path; DoPathMovement's repath check
    /// compares against them.
    /// </summary>
    float m_fLastRepathTime;
    Vector3 m_vLastPosition = Vector3.zero;
    /// <summary>
    /// Waypoint index when the last Repath request was sent.
    /// </summary>
    int m_iIdxBeforeRepath;
}

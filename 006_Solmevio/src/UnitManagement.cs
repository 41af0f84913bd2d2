/*
 * Drives a base-side unit that wanders between buildings and attacks only barriers. It idles for a
 * random time, then walks to a random eligible building, and plays a random clip in place of
 * attacking other targets. Idle and animation actions chain through their finish callbacks:
 * DONOTHINGAction ends in SetAnyDestination, and AnimateAction ends in DONOTHINGAction. Each new
 * action cancels the one held in FsmAction first. While a goal is set, touching a building
 * re-issues a search and starts a coroutine that searches again when the unit has barely moved.
 * After an attack, the next target comes from m_TargetSeeker, falling back to the goal, the home
 * building or a search with no argument.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitManagement : BaseEnemy
{
#region Attributes

    [SerializeField]
    private AnimationClip[]         m_RandomAnimations      = null;
    [Header("UnitManagement")]
    public BaseBuilding			    m_HomeReference			= null;
    /// <summary>
    /// Idle bounds for DONOTHINGAction, read as {min, max} by index 0 and 1.
    /// </summary>
    private readonly int[]          WaitTime                = {3 /*min*/, 10 /*max*/ };

    /// <summary>
    /// Building types GetAnyBuilding never offers as a wander destination.
    /// </summary>
    private BUILDING_TYPE[] AVOID_BUILDINGS_LIST = new BUILDING_TYPE[] { BUILDING_TYPE.Barrier, BUILDING_TYPE.FakeDropArea };

#endregion

#region Implementation

    /// <summary>
    /// The base set-up runs before the team, range and jump settings here, so these values are the
    /// ones left in place. The unit then starts idle.
    /// </summary>
    public override void 		Initialize			()
    {
        base.Initialize();
        SetManagementConfig();

        DONOTHINGAction();

    }

    /// <summary>
    /// The home is stored before Initialize so that anything running during set-up already sees it.
    /// </summary>
    public void Initialize(BaseBuilding pHome)
    {
        m_HomeReference = pHome;
        Initialize();
		m_CanJumpObstables = true;
    }

    /// <summary>
    /// The team depends on the game mode: TEAM_3 while visiting, otherwise TEAM_1. The unit is set
    /// up as melee with an attack range of 15.
    /// </summary>
    protected virtual void SetManagementConfig()
    {
        m_CanJumpObstables = true;

        if(GameModeChanger.IsVisiting())
            SetCurrentTeam( TeamType.TEAM_3 );
        else
            SetCurrentTeam( TeamType.TEAM_1 );

        SetAttackRange(15.0f);
        m_IsRanged = false;

    }

    public override void		DONOTHINGAction		()
    {
        AddDebug("UnityManagementBehaviour.DONOTHINGAction");

        if (FsmAction != null)
            FsmAction.Cancel();

        // The int overload of Random.Range excludes its upper bound, so with WaitTime {3, 10} the
        // value passed is an integer from 3 to 9. When the wait ends, SetAnyDestination picks the
        // next building.
        FsmAction = new FSM_DoNothingAction(Random.Range(WaitTime[0], WaitTime[1]));
        FsmAction.SetOwner(this);
        FsmAction.Execute(new FSM_BaseAction.OnFinishCallback(SetAnyDestination));
    }

    public override void		FINDAction			(TargetUnit pUnity = null)
    {
        // A call with no argument, as FINDAction() later in this class, resolves to this overload
        // with null and ends after the log without reaching the base search.
        if (pUnity == null)
        {
            AddDebug("UnityManagementBehaviour.FINDAction. pUnity == null");
            return;
        }

        base.FINDAction(pUnity);
    }

    public override void		FINDAction			( BaseUnity pUnity)
    {
        if (pUnity == null)
        {
            AddDebug("UnityManagementBehaviour.FINDAction. pUnity == null");
            return;
        }

        base.FINDAction(pUnity);

    }

    /// <summary>
    /// Only contact with a building matters, and only while a goal exists. The search toward the
    /// goal's target is issued again and the stuck check is restarted.
    /// </summary>
    protected override void 	OnCollisionEnter	( Collision collision)
    {
        if(Goal != null)
        {
            BaseBuilding pBuild = collision.gameObject.GetComponent<BaseBuilding>();
            if(pBuild != null)
            {
                    FINDAction(Goal.GetTarget());
                    StartCheckCollision();
            }

        }
    }

	/// <summary>
	/// Leaving the building ends the stuck check started on contact.
	/// </summary>
	protected void 	OnCollisionExit	( Collision collision)
    {
		if(Goal != null)
		{
			BaseBuilding pBuild = collision.gameObject.GetComponent<BaseBuilding>();
			if(pBuild != null)
			{
				this.StopCoroutine("CheckCollision");
			}
			
		}
    }


    void StartCheckCollision()
    {
        // The name-based Stop and Start are paired because StopCoroutine by string stops only
        // coroutines started by string. Stopping first keeps a single check running.
        this.StopCoroutine("CheckCollision");
        this.StartCoroutine("CheckCollision");
    }
    /// <summary>
    /// Ends as soon as the unit is no longer in a GOTO action. Every 15 frames it compares the 2D
    /// distance summed since the loop began with 2.0. For example, 1.2 units covered after the
    /// first 15 frames triggers another FINDAction toward the goal's target. The counter is reset,
    /// but the sum is not.
    /// </summary>
    IEnumerator CheckCollision()
    {

        // Short delay so the GOTO issued by the collision handler can start before movement is
        // measured.
        yield return new WaitForSeconds(0.3f);
        float fMoveDistance = 0.0f;
        Vector3 pLast = GetPosition();
        int iCounter = 0;
        while (FsmAction != null)
        {
            yield return null;

            if(GetCurrentActionType() !=  FSM_ACTION_TYPE.GOTO)
                break;

            iCounter++;
            fMoveDistance += IAHelper.Distance2D(pLast, GetPosition());
            pLast = GetPosition();

            if(iCounter >= 15)
            {
                iCounter = 0;

                if(fMoveDistance < 2.0f)
                {
                    FINDAction(Goal.GetTarget());
                }

            }


        }

    }

	/// <summary>
	/// Only barrier targets go through the base attack. Any other target gets a random clip when
	/// clips are assigned, and the idle cycle otherwise.
	/// </summary>
	public override void ATTACKAction()
	{
        if (TargetUnity.GetUnityType() == UnityType.Barrier)
        {
            base.ATTACKAction();
        }
        else
        {
            if (m_RandomAnimations != null && m_RandomAnimations.Length > 0)
                AnimateAction();
            else
                DONOTHINGAction();
        }
	}

    public override void 		OnFinishAttackAction	()
    {
        // A stopped behaviour leaves the target list and the current action untouched.
        if(m_bBehaviourStopped)
        {
            AddDebug("OnFinishAttackAction but m_bBehaviourStopped is true");

            return;
        }
			
        // After a JUMP action the whole target list is cleared. Otherwise only the target just
        // attacked is removed, so the next query returns another candidate.
        if (FsmAction != null && FsmAction.m_eActionType == FSM_ACTION_TYPE.JUMP)
        {
            m_TargetSeeker.Clear();
            AddDebug("RemoveAvailableTarget.Clear");
        }
        else
        {
            AddDebug("RemoveAvailableTarget [" + (m_TargetSeeker.Target != null ? m_TargetSeeker.Target.name : "null") + "]");
            m_TargetSeeker.RemoveAvailableTarget(m_TargetSeeker.Target);
        }

        SeekUnityInfo pNewTarget = m_TargetSeeker.GetAvailableTarget();
        
        if (pNewTarget != null)
        {
            // A barrier as the next target sends the unit back to search toward its goal's target
            // rather than walking to the barrier.
            if(pNewTarget.GetUnity().GetUnityType() == UnityType.Barrier)
            {
                FINDAction(m_TargetSeeker.Goal.GetTarget());
                AddDebug("OnFinishAttackAction. FINDAction[" + m_TargetSeeker.name +"]");
            }
            else
            {
                GOTOAction();
                AddDebug("OnFinishAttackAction1. FINDAction[" + Target.name + "]");
            }
            
        }
        else
        {
            // The cast uses Unity's object-to-bool conversion, which is false for a missing or
            // destroyed home building. The goal takes priority over home.
            if (m_TargetSeeker.HasGoal() || (bool)m_HomeReference)
            {
                FINDAction(m_TargetSeeker.HasGoal() ? m_TargetSeeker.Goal.GetUnity() : m_HomeReference);
            }
            else
            {
                AddDebug("Has NO Goal, so find nearest thing");
                FINDAction();
            }
        }
    }

	/// <summary>
	/// Cancels the current action and plays one clip chosen from m_RandomAnimations. ATTACKAction
	/// calls this only when that array is non-empty.
	/// </summary>
	private void 					AnimateAction		()
	{
		AddDebug("UnityManagementBehaviour.AnimateAction");
		
		if (FsmAction != null)
			FsmAction.Cancel();
		
		int iClip = Random.Range(0, m_RandomAnimations.Length);
		string sAnimationName = m_RandomAnimations[iClip].name;

		FsmAction = new FSM_Animate(sAnimationName);
		FsmAction.SetOwner(this);
		FsmAction.Execute(new FSM_BaseAction.OnFinishCallback(OnRandomAnimationFinish));


	}

	private void 					OnRandomAnimationFinish()
	{
        DONOTHINGAction();
	}

    /// <summary>
    /// Sends the unit to its home position, but only while its GameObject is active in the
    /// hierarchy.
    /// </summary>
    public void OnChangeDestinyPosition()
    {
        if (gameObject.activeInHierarchy)
            SetDestination(m_HomeReference, m_HomeReference.GetTransform().position);
    }

    /// <summary>
    /// Places the unit at the offset corner of a random eligible building through the rigidbody.
    /// Nothing moves when no building qualifies.
    /// </summary>
    public void StartAtAnyPosition()
    {
        AddDebug("StartAtAnyPosition()");
        BaseBuilding pBuilding = GetAnyBuilding();
        if (pBuilding != null)
        {
            Vector3 vFixedPosition = GetBuildingFixedPosition(pBuilding);
            m_pRigid.MovePosition(vFixedPosition);
        }
    }

    /// <summary>
    /// Drops y to 0 and shifts x and z back by half the bounds width on x. For example, a building
    /// at (10, 3, 20) with a collider 4 wide gives (8, 0, 18). Model bounds are used when there is
    /// no collider.
    /// </summary>
    public Vector3 GetBuildingFixedPosition(BaseBuilding pBuilding)
    {
        Vector3 vFixedPosition = pBuilding.GetTransform().position;
        vFixedPosition.y = 0;
        if (pBuilding.GetCollider())
        {
            vFixedPosition.x -= pBuilding.GetCollider().bounds.size.x / 2;
            vFixedPosition.z -= pBuilding.GetCollider().bounds.size.x / 2;
        }
        else
        {
            vFixedPosition.x -= pBuilding.GetModelBounds(false).size.x / 2;
            vFixedPosition.z -= pBuilding.GetModelBounds(false).size.x / 2;
        }
        return vFixedPosition;
    }

    /// <summary>
    /// Chosen as the finish callback of the idle action, so it runs each time an idle wait ends.
    /// </summary>
    public void SetAnyDestination()
    {
        AddDebug("UnityManagementBehaviour.SetAnyDestination");
        BaseBuilding pBuild = GetAnyBuilding();
        if (pBuild == null)
        {
            return;
        }
        //if has only one building, then OK
        if(GameWorld.GetUnitsManager().GetBuildings().Count >= 2)
        {
            int iTryAmount = 0;
            while (pBuild == TargetUnity)
            {
                iTryAmount++;
                pBuild = GetAnyBuilding();
                AddDebug("UnityManagementBehaviour.try another one.. " + iTryAmount);
                if(iTryAmount > 20)
                    break;
            }
        }

        if (pBuild == null)
        {
            AddDebug("UnityManagementBehaviour.pBuild == null 2");
            return;
        }

        SetDestination(pBuild, pBuild.GetTransform().position);
    }

    /// <summary>
    /// Returns a random building that is not an item, not upgrading, not an IIndestructibleBuilding
    /// and not of a type in AVOID_BUILDINGS_LIST.
    /// </summary>
    public BaseBuilding GetAnyBuilding()
    {
        // The filter works on a copy, so the manager's own list is never changed.
        List<BaseBuilding> aAvailableBuildings = new List<BaseBuilding>(GameWorld.GetUnitsManager().GetBuildings());
        // Walking backwards keeps RemoveAt from shifting entries that have not yet been checked.
        for (int i = aAvailableBuildings.Count - 1; i >= 0; i--)
        {
            BaseBuilding pBuild = aAvailableBuildings[i];
            if(pBuild.GetUnityType () == UnityType.Item || pBuild.IsUpgrading() || pBuild as IIndestructibleBuilding != null)
                aAvailableBuildings.RemoveAt(i);
            else
            {
                bool bAvoided = false;
                for (int j = 0; j < AVOID_BUILDINGS_LIST.Length; j++)
                {
                    if(AVOID_BUILDINGS_LIST[j] == pBuild.GetBuildingType())
                        bAvoided = true;
                }

                if (bAvoided)
                    aAvailableBuildings.RemoveAt(i);
            }
        }

        // With an empty list, Random.Range(0, 0) returns 0, which fails the bounds test, so null
        // comes back.
        int iIndex = UnityEngine.Random.Range(0, aAvailableBuildings.Count);
        if(iIndex < 0 || iIndex >= aAvailableBuildings.Count)
            return null;

        return aAvailableBuildings[iIndex];
    }

#endregion

}

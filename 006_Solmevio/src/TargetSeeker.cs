/*
 * Picks what an enemy unit should attack and how it should get there, as a Unity component placed
 * beside its BaseEnemy owner. FindGoal and FindWithGoal start a coroutine chain that walks the
 * priority list, orders candidate units, and runs FindShortestGoal. That method tries flying,
 * locked-area barriers, direct sight, ranged firing spots, better pathed candidates and finally
 * ground pathing with linecasts for blocking units. The branches that settle on a target end in a
 * SetGoal helper, which fills Targets (an ordered list whose head is the current Target) and
 * records m_eReachWay before the finish callback fires. A static set of seeking enemies limits how
 * many searches run at once, a static per-frame counter limits multi-target path requests, and
 * other enemies' seekers are read directly so a wall they already attack can be shared.
 */
using UnityEngine;

using Pathfinding;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds one enemy's search state: Goal is the unit it was sent after, Targets the ordered things
/// to hit on the way, and the two started flags guard against overlapping searches.
/// </summary>
public class TargetSeeker : MonoBehaviour
{
    /// <summary>
    /// Must be assigned in the Inspector: Awake already reads its m_pSeeker, before the check in
    /// Initialize, run from Start, can report it missing.
    /// </summary>
    public BaseEnemy                    m_pOwner;                   /// Who's using this script 
    /// <summary>
    /// Walked in index order by FindGoalOnPriorityList, and the first item that yields a Target
    /// stops the walk. Left null or empty, Initialize fills it with one item covering Enemy, Player
    /// and Building.
    /// </summary>
    public List<UnitPriorityItem>       m_PriorityList;             /// Types of units that this units sees as enemie.               
    

    [SerializeField]
    private bool                        m_SeekInVisionRange;        /// If the unity sees in -vision- range. Most of enemies should NOT use, cuz the unit will be always seeking.

    private List<SeekUnityInfo>         m_pSeekUnityInfo;
    /// <summary>
    /// Stored by SetOnFinishCallback and consumed once by CallFinishCallback; StopSeek does not run
    /// it, so a stopped search leaves it in place until Clear or the next search replaces it.
    /// </summary>
    private OnSeekFinish                m_pSeekFinishCallback;      /// Called when the seek is finihsed. 
    private REACH_WAY                   _m_eReachWay;

    /// <summary>
    /// Shared by every TargetSeeker: the enemies whose search is between its start and finish
    /// steps. AddOneSeeker ignores duplicates, so each enemy counts once.
    /// </summary>
    public static List<BaseEnemy>       m_pSeekingUnities = new List< BaseEnemy>();
    

    /// <summary>
    /// Mirrors m_pSeekingUnities.Count after each add or remove; FindGoalProcess waits while it
    /// exceeds IADefs.SEEK_PROCESS_LIMIT.
    /// </summary>
    public static int                   m_iSeekCounter = 0;
    public static int                   m_iEnableModifier;
    
    /// <summary>
    /// Frame number and request count behind the path budget in FindBestWithPaths, shared by all
    /// seekers so the limit applies to the whole frame rather than to each enemy.
    /// </summary>
    private static int m_iLastFrame;
    private static int m_iPathFinderCount;

    /// <summary>
    /// How the owner should approach Target once a search ends: NONE while searching or after
    /// Clear, FREE_MOVE for straight movement, PATH for a pathfinder route, OBSTACLES when Targets
    /// lists buildings to break first.
    /// </summary>
    public REACH_WAY m_eReachWay
    {
        get { return _m_eReachWay; }
        set { _m_eReachWay = value; }
    }
    // End IA vars
    
    #region Encapsulation

    public Path   m_pLastPath;

    /// <summary>
    /// The unit the seeker was sent after. FindWithGoal sets it, FindGoal and Clear null it, and
    /// GetAvailableTarget drops it once that unit is dead.
    /// </summary>
    public SeekUnityInfo Goal
    {
        get { return m_pGoalInfo; }
        set { m_pGoalInfo = value; }
    }

    /// <summary>
    /// A non-null Goal makes FindShortestGoal skip the locked-area barrier search.
    /// </summary>
    public bool HasGoal()
    {
        return Goal != null;
    }
    /// <summary>
    /// Reads the head of Targets, falling back to Goal when Targets is empty, so it is null only
    /// when Targets is empty and Goal is null. Assigning replaces the whole list with the single
    /// value, e.g. [wall, gate] becomes [value].
    /// </summary>
    public SeekUnityInfo Target
    {
        get
        {
            if (Targets.Count > 0)
                return Targets[0];
            else
                return Goal;
        }
        set
        {
            if (Targets.Count > 0)
                Targets.Clear();

            Targets.Add(value);
        }
    }

    /// <summary>
    /// Backed by m_pObstaclesList, so callers receive the same list object and their Clear, Add and
    /// AddRange calls change the seeker's own targets.
    /// </summary>
    public List<SeekUnityInfo> Targets
    {
        get { return m_pObstaclesList; }
        set {  
            // A null value fails the type test, so assigning null empties the current list instead
            // of storing null; OnDestroy and StopSeek rely on that, and Targets stays non-null.
            if (value is List<SeekUnityInfo>)
                m_pObstaclesList = value;
            else
                m_pObstaclesList.Clear();
        }
    }

    /// <summary>
    /// Debug text for a list: null gives "null", an empty list gives an empty string, and two
    /// entries give "[a] [b] " with a trailing space.
    /// </summary>
    private string SUIToString(List<SeekUnityInfo> pList)
    {
        if (pList == null)
            return "null";

        string sFind = string.Empty;
        foreach (SeekUnityInfo pInfo in pList)
            sFind += "[" + pInfo.name + "] ";

        return sFind;

    }

    public bool HasTarget()
    {
        return Targets.Count > 0;
    }

    public PathFinder GetPathFinder()
    {
        return m_pPathFinder;
    }
    #endregion 
    // Seek vars 
    
    private bool                        m_bSeekStarted;
    /// <summary>
    /// True from FindGoal or OnFindWithGoalStart until a goal is set or the search ends;
    /// FindWithGoal checks only this flag, while FindGoal checks it together with m_bSeekStarted.
    /// </summary>
    private bool                        m_bFindGoalStarted;

    private UnitsManager                m_pUnitsManager;
    private TargetListSeeker            m_pTargetListSeeker;
    private PathFinder                  m_pPathFinder;

    private SeekUnityInfo               m_pGoalInfo;
    /// <summary>
    /// Created with the component, so Targets is non-null from the start.
    /// </summary>
    private List<SeekUnityInfo>         m_pObstaclesList = new List<SeekUnityInfo>();        /// If find a building, will be the save on next updates.

    public float                        m_fSeekWaitFrameCount;
    

    #region Awake || Start
    /// <summary>
    /// Builds the helpers from the owner in Awake: TargetListSeeker produces the candidate lists,
    /// and PathFinder, built on the owner's m_pSeeker, produces the routes used throughout the
    /// search.
    /// </summary>
    private void Awake()
    {
        m_pTargetListSeeker  = new TargetListSeeker(GetOwner());
        m_pPathFinder        = new PathFinder(GetOwner().m_pSeeker);
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Also callable after Start; it resets only m_bSeekStarted and leaves Goal, Targets and any
    /// stored callback as they are.
    /// </summary>
    public void Initialize()
    {
        m_bSeekStarted = false;

        /// Check meandatory vars        
        if (m_pOwner == null && m_pOwner == null)
        {
            Debug.LogError(name + ".m_pOwner must be setted");
        }

        m_pUnitsManager = GameWorld.GetUnitsManager();

        // A null list and an empty list both get the default single item, so
        // FindGoalOnPriorityList has at least one pass.
        if (m_PriorityList == null || m_PriorityList.Count == 0)
        {
            /// Adding default priotity list
            m_PriorityList = new List<UnitPriorityItem>();
            m_PriorityList.Add(
                new UnitPriorityItem(
                    new UnityType[] { UnityType.Enemy, UnityType.Player, UnityType.Building},
                    null
                ) 
            );
        }
     }

     /// <summary>
     /// Static setup that rebuilds the shared building list scanned by GetNearestUnitByArea and
     /// empties the shared seeking set; m_iSeekCounter keeps its old value until the next
     /// AddOneSeeker or RemoveOneSeeker.
     /// </summary>
     public static void InitializeBuildingsList()
     {
         TargetSeekerList.InitializeBuildingsList();
         InitSeekCounter();
     }
    // End Start 
    #endregion 

    #region Destroy Methods

    private void OnDestroy()
    {
        // Drops the callback so it cannot run after the component is gone; assigning null to
        // Targets afterwards only empties the list again through the setter.
        m_pSeekFinishCallback = null;
        if(m_pSeekUnityInfo != null)
            m_pSeekUnityInfo.Clear();
        if(Targets != null)
            Targets.Clear();

        Targets = null;
    }

    /// <summary>
    /// Resets the search results. It clears m_bFindGoalStarted but not m_bSeekStarted and does not
    /// stop running coroutines, so StopSeek is the call that also halts a search in progress.
    /// </summary>
    public void Clear()
    {
        /// Called when this.Clear is called-> onDead       
        m_bFindGoalStarted               = false;

        if(m_pSeekUnityInfo != null)
            m_pSeekUnityInfo.Clear();
        m_pSeekUnityInfo                = null;
        m_pSeekFinishCallback           = null;

        if(Targets != null)
            Targets.Clear();

        Goal                = null;
        m_pLastPath                     = null;
        

        m_eReachWay = REACH_WAY.NONE;

        AddDebug("Clear");
    }

    #endregion End OnDestroy Methods

    #region Find Target

    public void ResetPath()
    {
    }

    public virtual void OnStartSeek()
    {
        new System.NotImplementedException("Deprcated!"); 
    }

    public virtual void OnFinishSeek()
    {
        new System.NotImplementedException("Deprcated!");
    }

    /// <summary>
    /// Replaces any stored callback; FindGoal and FindWithGoal call it, so only the latest search's
    /// callback fires.
    /// </summary>
    public void SetOnFinishCallback(OnSeekFinish pSeekFinishCallback)
    {
        m_pSeekFinishCallback = pSeekFinishCallback;
    }

    /// <summary>
    /// Copies and clears the field before invoking, so a callback that starts a new search and
    /// stores a new callback keeps it instead of having it wiped after it returns. With nothing
    /// stored it does nothing.
    /// </summary>
    public void CallFinishCallback()
    {
        OnSeekFinish pCallSeekFinish = m_pSeekFinishCallback;
        SetOnFinishCallback(null);

        if (pCallSeekFinish != null)
        {
            pCallSeekFinish();
        }
    }

    /// <summary>
    /// Clears Goal when it points at a dead unit, then returns the first Targets entry that is a
    /// Barrier unit, alive and active; other kinds of entries are passed over, and with none it
    /// returns null. Example: [tower, dead barrier, live barrier] returns the third.
    /// </summary>
    public SeekUnityInfo GetAvailableTarget()
    {        
        if(Goal != null)
        {
            if (Goal.IsUnit() && Goal.GetUnity().IsDead())
                Goal = null;

        }



        if (Targets.Count > 0)
        {
            int i;

            for (i = 0; i < Targets.Count; i++)
            {
                if (Targets[i].IsUnit() && Targets[i].GetUnity().GetUnityType() == UnityType.Barrier)
                {
                    if (Targets[i].IsUnit() && Targets[i].GetUnity().IsAlive() && Targets[i].GetUnity().gameObject.activeSelf)
                        return Targets[i];

                }
            }
        }

        return null;
        
    }

    /// Removing the target only happens on SelectTarget
    public void RemoveAvailableTarget(SeekUnityInfo pUnity)
    {
        // Removes at most one entry: the break right after Remove leaves the foreach before its
        // enumerator sees the changed list, which would throw.
        if (Targets.Count > 0)
        {
            foreach (SeekUnityInfo target in Targets)
            {
                if (target.IsSame(pUnity))
                {
                    GetOwner().AddDebug("RemoveAvailableTarget " + pUnity.name);
                    Targets.Remove(pUnity);
                    break;
                }
            }
        }
    }

    #endregion End Find Target

    #region Find Target Methods

    public static void RefreshList()
    {
        TargetSeekerList.RefreshList();
    }

    

    /// <summary>
    /// Runs after the wait in FindGoalProcess: marks the search live and joins the shared seeking
    /// set, which other seekers' FindGoalProcess loops count.
    /// </summary>
    private void OnFindStart()
    {
        m_eReachWay = REACH_WAY.NONE;
        m_bSeekStarted = true;
        AddOneSeeker(GetOwner());
        AddDebug("FindGoal started");
    }

    /// <summary>
    /// Undoes OnFindStart, then fires the callback last so it sees both flags cleared and can start
    /// a new search immediately.
    /// </summary>
    private void OnFindFinish()
    {
        m_bFindGoalStarted  = false;
        m_bSeekStarted  = false;
        RemoveOneSeeker(m_pOwner);
        CallFinishCallback();
        
        AddDebug("FindGoal finished");
    }

    /// <summary>
    /// Starts a free search. An inactive object returns without running the callback, and a search
    /// already in progress logs an error and keeps its own callback. Otherwise Goal and Targets are
    /// emptied first, so Target reads null until a SetGoal helper fills it.
    /// </summary>
    public void FindGoal(OnSeekFinish pSeekFinishCallback)
    {
        if (!gameObject.activeSelf)
            return;

        AddDebug("==> FindGoal m_bFindGoalStarted[" + m_bFindGoalStarted + "] m_iSeekCounter[" + m_iSeekCounter + " / " + IADefs.SEEK_PROCESS_LIMIT + "]");

        if (m_bFindGoalStarted || m_bSeekStarted)
        {
            Debug.LogError("FindGoal -> Already finding...");
            return;
        }

        m_bFindGoalStarted              = true;
        Goal                = null;
        Targets.Clear();
        SetOnFinishCallback(pSeekFinishCallback);
        StartCoroutine(FindGoalProcess());
    }

    #region FindGoal Logic Action

    /// Main process for tree evaluation
    /// 1° If your vision range can see the objetc
    /// 2° The priority list, that is personalized for each unit
    private IEnumerator FindGoalProcess()
    {
        // Queues behind other seekers: waits one frame at a time while more enemies than
        // IADefs.SEEK_PROCESS_LIMIT are mid-search, and gives up if m_bSeekStarted was set
        // meanwhile. With a limit of 5, six seeking enemies keep it waiting and five let it
        // through.
        while (m_iSeekCounter > IADefs.SEEK_PROCESS_LIMIT)
        {
            if (m_bSeekStarted)
            {
                AddDebug("Seeker. _SeekTarget has already started! [" + m_pOwner.GetCurrentActionType() + "]");
                yield break;
            }

            AddDebug("m_iSeekCounter[" + m_iSeekCounter + "] > SEEK_PROCESS_LIMIT[" + IADefs.SEEK_PROCESS_LIMIT + "]");
            yield return null;
        }

        // One more frame passes before starting, even when no wait was needed.
        yield return null;

        OnFindStart();
        // First try to find in VisionRange
        if (m_SeekInVisionRange)
            yield return StartCoroutine(FindGoalInVisionRange());

        // Then use the priority item
        if (Goal == null)
            yield return StartCoroutine(FindGoalOnPriorityList());

        
        // The finish step and callback wait until the owner's FsmAction is no longer an
        // FSM_SkillAction; the enemy stays in the seeking set meanwhile.
        while (m_pOwner != null && m_pOwner.FsmAction is FSM_SkillAction)
            yield return null;

        OnFindFinish();
            
        yield return null;
        
    }

    /// <summary>
    /// Ends after two debug lines without setting anything, so Goal stays null and
    /// FindGoalOnPriorityList follows.
    /// </summary>
    private IEnumerator FindGoalInVisionRange()
    {
        AddDebug("Seeker. --> FindGoalInVisionRange not working...");
        AddDebug("Seeker. --> _SeekTargetInVisionRange finish ");
        yield break;
    }
        
    /// Find nearest before, then order by priority
    private IEnumerator FindGoalOnPriorityList() 
    {

        AddDebug("Start FindGoalOnPriorityList");
        // GetPriorityList() is re-read on each pass, so a list changed during the yields is seen
        // at the next index.
        for (int i = 0; i < GetPriorityList().Count; i++ )
        {
            AddDebug("==> Loop idx[" + i + "]");
            
            UnitPriorityItem pPriority          = GetPriorityList()[i];
            // MakeList collects candidates for this priority item, and MakeSortedListUnit turns
            // them into SeekUnityInfo entries whose first entry FindShortestGoal uses as its
            // default pick.
            List<BaseUnity> pSeekList           = m_pTargetListSeeker.MakeList(pPriority);

            if (pSeekList.Count > 0)
            {
                List<SeekUnityInfo> pNearestUnits   = m_pTargetListSeeker.MakeSortedListUnit(pSeekList, pPriority);

                yield return StartCoroutine(FindShortestGoal(pNearestUnits, pPriority));
            }

            // Target falls back to Goal, which FindGoal nulled, so the loop stops only once a
            // SetGoal helper has filled Targets; otherwise one frame passes before the next
            // priority item.
            if (Target != null)
                break;

            yield return null;
        }

        AddDebug("Finish FindGoalOnPriorityList");
        yield break;
    }

    /// <summary>
    /// Tries approaches in a fixed order and stops at the first that sets a target. Flying owners
    /// go straight; owners that aim obstacles and have no Goal try a locked-area barrier; a unit
    /// already within reach, or a target in sight, gets free movement; ranged owners look for a
    /// firing spot; then, with several candidates, a pathed better pick can replace the first
    /// before SetGoalByGround.
    /// </summary>
    private IEnumerator FindShortestGoal(List<SeekUnityInfo> pNearestUnits, UnitPriorityItem pPriority)
    {

        AddDebug("* FindShortestGoal len["+ pNearestUnits.Count +"]");
        if (pNearestUnits == null || pNearestUnits.Count <= 0)
        {
            AddDebug("has no near or valid units");
            yield break;
        }
     
        // Works with the first unit only! The other will be in a garbage list

        /// Init if is an air unit to do the raycast collid well
        SeekUnityInfo pFirstUnit = pNearestUnits[0];
        // Flying owners skip every path and obstacle check and move freely toward the first
        // candidate.
        if (m_pOwner.IsFlying())
        {
            SetGoalByAir(pFirstUnit);
            yield break;
        }

        // If aim obstacles try to find a locked area
        if (GetOwner().AimObstacles() && !HasGoal())
        {
            // FindWithGoal sets Goal beforehand, so its searches skip this branch; free searches
            // started by FindGoal can look for a locked area.
            yield return StartCoroutine(FindLockedArea(pFirstUnit));            
            if (Target != null)
            {
                AddDebug("FOUND a FindLockedArea");
                yield break;
            }
            AddDebug("DIDN'T FIND anything =/");
        }
        
        // If unit is in the same radius click range, do not need to seek anything!
        // Just use the current position!
        if(pFirstUnit.IsUnit() && GetOwner().IsInside(pFirstUnit.GetTarget()))
        {
            AddDebug("Owner is inside target by range");
            // Within the owner's reach no route is needed, so movement is free.
            SetGoalWithFreeMove(pFirstUnit);     
            yield break;
        }

        // Check if see but is not in attack range
        if (CanSeeTarget(pFirstUnit))
        {
            AddDebug("Owner can se target");
            SetGoalWithFreeMove(pFirstUnit);
            yield break;
        }

        // If unit is ranged, we need to see 
        if (GetOwner().IsRanged())
        {
            // HasTarget is true only if FindNearestRangeAttackArea reached SetGoalWithPath; that
            // is a completed goal, and the method stops.
            yield return StartCoroutine(FindNearestRangeAttackArea(pFirstUnit));
            if (HasTarget())
            {
                AddDebug("Found something, but do nothing....");
                yield break;
            }
            
            AddDebug("Didn't find anythin in rangend range");
        }


        
        // Try to find better targets
        SeekUnityInfo pBetter                   = new SeekUnityInfo();
        // pBetter starts empty and FindBestWithPaths copies its pick into it; a single candidate
        // skips the pathing and goes to SetGoalByGround as is.
        if (pNearestUnits.Count > 1)
        {
            yield return StartCoroutine(FindBestWithPaths(pNearestUnits, pBetter));
            if (!pBetter.IsNull())
            {
                pFirstUnit = pBetter;
                AddDebug("found one good target: " + pBetter.name);

            }

        }

        

        yield return StartCoroutine(SetGoalByGround(pFirstUnit));        
    }

    /// <summary>
    /// Looks for a firing position for a ranged owner. A point two units short of the target on the
    /// owner's side is snapped to the nearest node in the owner's own graph area; it is accepted
    /// when that node is in attack range and the route there is shorter than
    /// IADefs.MAX_DISTANCE_TO_TARGET_RANGED_PATH.
    /// </summary>
    private IEnumerator FindNearestRangeAttackArea(SeekUnityInfo pFirstUnit)
    {
        GraphNode pOwnerNode = AstarPath.active.GetNearest(GetOwner().GetFeetPosition()).node;
        PathNNConstraint pNN = PathNNConstraint.Default;
        // Constraining the lookup to the owner's area means the chosen node can be reached without
        // crossing into another region.
        pNN.area = (int)pOwnerNode.Area;
        pNN.SetStart(pOwnerNode);

        // Example: target at (10,0,0) and owner feet at (0,0,0) give the direction (1,0,0), so
        // vFinish is (8,0,0).
        Vector3 vFinish = pFirstUnit.GetPosition() - RenrenorMath.Normalize(pFirstUnit.GetPosition() - GetOwner().GetFeetPosition()) * 2;
        GraphNode pTargetNode = AstarPath.active.GetNearest(vFinish, pNN).node;
        
        if (pTargetNode != null && GetOwner().IsInAttackRange(vFinish, pTargetNode.GetPosition()))
        {
            Debug.DrawLine(vFinish - new Vector3(0, 2, 0), pTargetNode.GetPosition() - new Vector3(0, 2, 0), Color.magenta, 5);
            AddDebug("Found NearestRangeAttackArea!");

            // Check path size
            yield return StartCoroutine(m_pPathFinder.FindNearestSingle(GetOwner().GetPosition(), new SeekUnityInfo(pTargetNode.GetPosition(), 0f)));
            // The route found is copied onto pFirstUnit even when it turns out too long, so later
            // steps in FindShortestGoal see that candidate as already having a path.
            if (m_pPathFinder.GetLastSeekUnitInfo() != null)
            {
                // Copying path 
                pFirstUnit.SetPathPositions(m_pPathFinder.GetLastSeekUnitInfo().Path);

                float fPathTotalDistance = m_pPathFinder.GetLastSeekUnitInfo().GetTotalPathDistance();
                if (fPathTotalDistance < IADefs.MAX_DISTANCE_TO_TARGET_RANGED_PATH)
                {
                    SetGoalWithPath(pFirstUnit);
                    yield break;
                }
            }
            
        }

    }



    /// Compare if the path between the GetPosition and the klast path position
    /// is less than the distance from origin to target, and take the best
    public bool IsLineBetterThanPath(SeekUnityInfo pUnit)
    {
        // Returns false, meaning take the path, when any test passes: the path is within the
        // ranged limit plus attack range, is shorter than the 2D straight line, is within the
        // allowed ratio of it, or is longer by no more than the ranged limit. Example: a line of
        // 10 and a path of 8 pass the second test and return false; the line wins only when all
        // four fail.
        float fLineCast = IAHelper.Distance2D(GetOwner().GetPosition(), pUnit.GetPosition());
        float fPath = pUnit.GetTotalPathDistance();

        if (fPath <= IADefs.MAX_DISTANCE_TO_TARGET_RANGED_PATH + GetOwner().GetAttackRange() ||  // path is too acceptable
            fPath < fLineCast ||                                                 // path is better then line
            fPath / fLineCast <= IADefs.MAX_DISTANCE_PERCENT_TO_TARGET_RANGED_PATH ||   // path don't is bigger then the % accetable
            fPath - fLineCast <= IADefs.MAX_DISTANCE_TO_TARGET_RANGED_PATH)      // diff from path and line is small enough
        {
            AddDebug("PATH WINS! due to  1[" + (fPath <= IADefs.MAX_DISTANCE_TO_TARGET_RANGED_PATH + GetOwner().GetAttackRange()) + "] 2[" + (fPath < fLineCast) + "] 3[" + (fPath / fLineCast <= IADefs.MAX_DISTANCE_PERCENT_TO_TARGET_RANGED_PATH) + "] 4[" + (fPath - fLineCast <= IADefs.MAX_DISTANCE_TO_TARGET_RANGED_PATH) + "]");
            return false;
        }

        AddDebug("LINECAST WINS!");
        return true;
    }

    /// Go through all lis tof targets (Already sorted be distance) and try to find (PathFind)
    /// A better target...
    private IEnumerator FindBestWithPaths(List<SeekUnityInfo> pUnitsInfo, SeekUnityInfo pBetter)
    {
        AddDebug("* TryFindBetterOne len[" + pUnitsInfo.Count + "]");

        // Limiting path create per frame
        while (true)
        {
            // Shared per-frame budget: the first caller in a frame resets the count to 1, and each
            // caller that finds it below 10 proceeds and adds one, so nine requests run per frame
            // and the tenth waits for the next frame.
            if (Time.frameCount != m_iLastFrame)
            {
                m_iLastFrame = Time.frameCount;
                m_iPathFinderCount = 1;
            }
            
    
            if (m_iPathFinderCount < 10)
                break;


            yield return null;
        }

        m_iPathFinderCount++;


        List<SeekUnityInfo> pNewUnitList = new List<SeekUnityInfo>();
        SeekUnityInfo pFirstUnit          = pUnitsInfo[0];
        // Distances are measured against the first candidate. The scan stops at the first entry
        // too far beyond it, in absolute terms or by ratio, and after
        // IADefs.MAX_LIST_SEARCH_TO_AVOID + 1 entries, since iCount is tested before it is
        // incremented.
        float fFirstDistance        = pFirstUnit.fDistance;
        int iCount = 0;
    
        foreach (SeekUnityInfo pUnitInfo in pUnitsInfo)
        {
            if (iCount++ > IADefs.MAX_LIST_SEARCH_TO_AVOID)
                break;

            if (pUnitInfo.fDistance - fFirstDistance > IADefs.MAX_DISTANCE_TO_AVOID_WALL || fFirstDistance / pUnitInfo.fDistance > IADefs.MAX_DISTANCE__PERCENT_TO_AVOID_WALL)
                break;

            // Only candidates in the owner's graph area are pathed, because no path reaches a
            // separate area.
            if (IsSameArea(pUnitInfo))
            {
                pNewUnitList.Add(pUnitInfo);
            }       
        }

        // Find path to multiples targets
        if (pNewUnitList.Count > 0)
        {
            // FindNearestMultiple picks among the filtered candidates; when it returns nothing, or
            // when no candidate passed the filter, the first candidate is used unchanged.
            yield return StartCoroutine(m_pPathFinder.FindNearestMultiple(GetOwner().GetPosition(), pNewUnitList, this));
            if (m_pPathFinder.GetLastSeekUnitInfo() != null)
            {
                pBetter.Copy(m_pPathFinder.GetLastSeekUnitInfo());
            }
            else
            {
                pBetter.Copy(pFirstUnit);
            }
        }
        else
            pBetter.Copy(pFirstUnit);

        AddDebug("* TryFindBetterOne finished with pBetter["+ pBetter.GetTarget().name +"]");
    }
   
    /// <summary>
    /// Decides a ground approach. It makes sure a path exists, then prefers that path when it stays
    /// in the owner's area and is not beaten by the straight line, or when a ranged owner can shoot
    /// from its end. Otherwise a linecast from owner to target finds the first blocking unit, which
    /// becomes an obstacle to break, to jump or to route around.
    /// </summary>
    private IEnumerator SetGoalByGround(SeekUnityInfo pUnitInfo)
    {

        AddDebug("* TrySetTargetByGround len[" + pUnitInfo.name + "]");
        
        int iRaycastLayers = GetOwner().GetObstaclesLayers();

        bool bCanSeeTarget = false;
        RaycastHit pHit = new RaycastHit();

        Vector3 pOrigin = GetOwner().GetPosition() ;
        Vector3 pDestination = pUnitInfo.GetPosition();

        // Ignoring self!
        List<BaseUnity> pIgnoreList = new List<BaseUnity> { m_pOwner };
        // Defenders also ignore the other defensors, so units on their own side do not count as
        // blockers on the line.
        if (m_pOwner.m_IsDefender)
            pIgnoreList.AddRange(GameWorld.GetUnitsManager().GetDefensors());

        /// Checking PathFind to target
        if (!pUnitInfo.HasPath())
        {
            yield return StartCoroutine(m_pPathFinder.FindNearestSingle(GetOwner().GetPosition(), pUnitInfo));

            // Only a result that actually has a path is copied; after a failed search pUnitInfo
            // stays without one, and the checks below fall through to the linecast.
            if(m_pPathFinder.GetLastSeekUnitInfo() != null && m_pPathFinder.GetLastSeekUnitInfo().HasPath())
                pUnitInfo.SetPathPositions(m_pPathFinder.GetLastSeekUnitInfo().Path);
            else
            {
                AddDebug("no path with init[" + GetOwner().GetPosition().x + "," + GetOwner().GetPosition().z
                    + "] dest[" + pUnitInfo.GetPosition().x + "," + pUnitInfo.GetPosition().z + "]");
            }
        }

        /// If can see, return this goal.
        
        bool bSameArea = IsSameArea(pUnitInfo);
        if (bSameArea && pUnitInfo.HasPath() && !IsLineBetterThanPath(pUnitInfo))
        {
            SetGoalWithPath(pUnitInfo);
            yield break;
        }

        // A ranged owner accepts the path when the target is in attack range from the path's final
        // node, even across areas or when the straight line is shorter.
        if (GetOwner().IsRanged() && pUnitInfo.HasPath() && GetOwner().IsInAttackRange(pUnitInfo.LastNodePath, pUnitInfo.GetPosition()))
        {
            SetGoalWithPath(pUnitInfo);
            yield break;
        }


        /// Find unity that is on way
        BaseUnity pFirstCollidedUnity = IAHelper.LineCastIgnoringList<BaseUnity>(pIgnoreList, pOrigin, pDestination, iRaycastLayers, GetOwner().GetUnityTeam(), out pHit);
        Debug.DrawLine(pOrigin, pHit.point, Color.red, 5);
        bool bJumpableObstacle = GetOwner().m_CanJumpObstables && pFirstCollidedUnity != null && pFirstCollidedUnity.GetUnityType() == UnityType.Barrier;



        // If has something in the raycast way
        if (pFirstCollidedUnity != null)
        {



            /// Find a building that is obstacle, and call the callback when building dies
            if (GetOwner().IsSameTeam(pFirstCollidedUnity.GetUnityTeam()))
            {

                // An allied unit in the way is not attacked: after a path request when none is
                // attached, FindObstacleTarget builds the obstacle list, either from another
                // enemy's shared wall or from a blocker further along the route.
                AddDebug("Seeker. TargetSeeker obstacle found BUT it is my ally!! [" + pFirstCollidedUnity.name + "]");
                
                if(!pUnitInfo.HasPath())
                {
                    AddDebug("try to get a path");
                    yield return StartCoroutine(m_pPathFinder.FindNearestSingle(GetOwner().GetPosition(), pUnitInfo));
                }

                AddDebug("FindObstacleTarget hasPath?["+ pUnitInfo.HasPath() +"]");

                FindObstacleTarget(pUnitInfo, pFirstCollidedUnity);            
                yield break;
            }

            AddDebug("Seeker. TargetSeeker obstacle found! [" + pFirstCollidedUnity.name + "]");
            Targets.Add(new SeekUnityInfo(pFirstCollidedUnity));
            // Owners with m_CanJumpObstables treat a barrier as a wall to cross: the chain of
            // adjoining barriers toward the target is built and the target is appended after it.
            if (m_pOwner.m_CanJumpObstables && pFirstCollidedUnity.GetUnityType() == UnityType.Barrier)
            {
                AddDebug("Seeker. TargetSeeker obstacle found! [" + pFirstCollidedUnity.name + "]");
                SetGoalJumpingObstacles(pUnitInfo, pFirstCollidedUnity, false);
                yield break;
            }
            else
                FindObstacleTarget(pUnitInfo, pFirstCollidedUnity);
            
            
        }
        else
        {
            // Nothing on the line: the path is used if there is one; without one no goal is set
            // and Target keeps its current value.
            if (pUnitInfo.HasPath())
                SetGoalWithPath(pUnitInfo);
            else
                Debug.LogError("Nooooooooo");
        }

        bCanSeeTarget = pFirstCollidedUnity == null;
        AddDebug("Seeker. bCanSee[" + bCanSeeTarget + "]  collide on obj[" + (pHit.collider != null ? pHit.collider.gameObject.name : string.Empty) + "]");
        yield break;
    }

    /// <summary>
    /// Uses the barrier separating the owner's area from a building in another area: free movement
    /// if that barrier is in sight, otherwise a path to it. Without a barrier, one frame passes and
    /// nothing is set.
    /// </summary>
    private IEnumerator FindLockedArea(SeekUnityInfo pTarget)
    {
        AddDebug("FindLockedArea[" + pTarget.name + "]");

        BaseUnity pBarrier = TryGetBetterBarrierTarget();
        if (pBarrier != null)
        {
            AddDebug("FindLockedArea -> found a barrier[" + pBarrier.name + "]");

            SeekUnityInfo pNewUnit = new SeekUnityInfo(pBarrier);
            if (CanSeeTarget(pNewUnit))
            {
                SetGoalWithFreeMove(pNewUnit);
                yield break;
            }

            yield return StartCoroutine(m_pPathFinder.FindNearestSingle(GetOwner().GetPosition(), pNewUnit));

            if (m_pPathFinder.GetLastSeekUnitInfo() != null)
            {
                SetGoalWithPath(m_pPathFinder.GetLastSeekUnitInfo());
                yield break;
            }
        }
        else
        {
            yield return null;
        }
    }

    /// Perimeter delimiter. Create a list of barriers fill the obstacle list
    private void FindObstacleTarget(SeekUnityInfo pTarget, BaseUnity pFirstCollidedUnity)
    {
        // Reuses another enemy's obstacle list when one is attacking the same target nearby.
        // Otherwise it builds a two-entry list: either a blocker further along the path followed
        // by the target, with REACH_WAY.PATH, or by default the first collided unit followed by
        // the target, with REACH_WAY.OBSTACLES.
        List<SeekUnityInfo> pList = FindAttackingObstacle(pTarget, pFirstCollidedUnity);
        // Cleared before any branch, so every exit replaces Targets with a fresh list.
        Targets.Clear();

        if (pList == null || pList.Count < 1)
        {

            // Check if pTArget is in the other area, and the found is in the same as owner!

            // Try to get position by the direction from collided to owner, so I dont waste time searching nodes
            Vector3 vDiff = RenrenorMath.Normalize(GetOwner().GetPosition() - pFirstCollidedUnity.GetPosition());
            // The probe point lies half the collider radius from the blocker's centre toward the
            // owner, on the ground plane. Example: blocker at (0,0,0) with radius 4 and owner at
            // (10,0,0) give (2,0,0).
            vDiff = vDiff * (pFirstCollidedUnity.GetColliderRadius() / 2);
            vDiff = vDiff + pFirstCollidedUnity.GetPosition();
            vDiff.y = 0;

            GraphNode pCollidedNode = AstarPath.active.GetNearest(vDiff).node;
            GraphNode pOwnerNode = AstarPath.active.GetNearest(GetOwner().GetPosition()).node;



            AddDebug("path?[" + pTarget.HasPath() + "] sameArea?[" + !IsSameArea(pTarget) + "] sameTeam[" + GetOwner().IsSameTeam(pFirstCollidedUnity.GetUnityTeam()) +"]");

            // If the node on the owner's side of the blocker is in a different area from the
            // owner, the routing checks are skipped and the default list is built below.
            if (pOwnerNode != null && pCollidedNode.Area != pOwnerNode.Area)
            {
            }
            else if (pTarget.HasPath())
            {
                if (!IsSameArea(pTarget) || GetOwner().IsSameTeam(pFirstCollidedUnity.GetUnityTeam()))
                {
                    List<BaseUnity> pIgnoreList = new List<BaseUnity>  { m_pOwner };
                    if (m_pOwner.m_IsDefender)
                        pIgnoreList.AddRange(GameWorld.GetUnitsManager().GetDefensors());
                    int iHitMask = GetOwner().GetObstaclesLayers();
                    RaycastHit hit = new RaycastHit();
                    // vPathFirstPos holds LastNodePath, so the second linecast runs from where the
                    // path ends to the target.
                    Vector3 vPathFirstPos = pTarget.LastNodePath;
                    Vector3 vTargetPos = pTarget.GetPosition();

                    BaseUnity pCollidedWithPath = IAHelper.LineCastIgnoringList<BaseUnity>(pIgnoreList, vPathFirstPos, vTargetPos, iHitMask, GetOwner().GetUnityTeam(), out hit);
                    AddDebug("!= null[" + (pCollidedWithPath != null) + "] != pCollidedWithPath[" + (pCollidedWithPath != null ? (pFirstCollidedUnity != pCollidedWithPath).ToString() : "null!") + "]");

                    if(pCollidedWithPath != null && pFirstCollidedUnity != pCollidedWithPath)
                    {

                        // I'm going to be collided  by building, but the building is after the unit, so the building will be from the next area in the path
                        // Usefull when going to atip buildings.
                        float fDistanceToCollid = RenrenorMath.XZSqrMagnitude(pFirstCollidedUnity.GetPosition(), pTarget.GetPosition());
                        // Squared XZ distances order the same way as real ones. With a non-barrier
                        // first blocker the path blocker is taken outright; with a barrier it is
                        // taken only when it lies nearer the target, e.g. a squared distance of 9
                        // against 25.
                        float fDistanceToPathCollid = RenrenorMath.XZSqrMagnitude(pCollidedWithPath.GetPosition(), pTarget.GetPosition());

                        if (pFirstCollidedUnity.GetUnityType() != UnityType.Barrier ||  fDistanceToPathCollid < fDistanceToCollid || (pFirstCollidedUnity.GetUnityType() != UnityType.Barrier && GetOwner().IsSameTeam(pFirstCollidedUnity.GetUnityTeam())))
                        {
                            SeekUnityInfo pFirst = new SeekUnityInfo(pCollidedWithPath);
                            pFirst.SetPathPositions(pTarget.Path);
                            
                            pList = new List<SeekUnityInfo>();
                            pList.Add(pFirst);
                            pList.Add(pTarget);
                            SetGoalWithObstaclesPath(pTarget, pList);
                            
                            return;
                           
                        }

                        
                    }
                }
            }

            // Default list: the first collided unit comes first, so Target becomes that unit and
            // the original target follows it.
            pList = new List<SeekUnityInfo>();
            pList.Add(new SeekUnityInfo(pFirstCollidedUnity));
            pList.Add(pTarget);
            AddDebug("barr=> Make full target list");
        }
        else
        {
            AddDebug("barr=> Found a shared target");
        }


        SetGoalWithObstacles(pTarget, pList);
        
    }

    /// Check if has anyone atacking the same place; 
    private List<SeekUnityInfo> FindAttackingObstacle(SeekUnityInfo pTarget, BaseUnity pFirstCollidedUnity)
    {
        /// Get all enemies seekings
        BaseEnemy pEnemy;
        // Scans for another enemy that is not seeking, lists pTarget among its Targets and stands
        // within IADefs.MAX_DISTANCE_TO_TARGET_SAME_WALL. The first such enemy whose current
        // Target this owner could also hit has its Targets copied; null is returned when none
        // qualifies.
        List<BaseUnity> pEnemies = GameWorld.GetUnitsManager().GetEnemies();
        AddDebug("FindAttackingObstacle between " + pEnemies.Count + " units");

        for (int i = 0; i < pEnemies.Count; i++)
        {
            if (pEnemies[i] == GetOwner())
                continue;

            pEnemy = pEnemies[i] as BaseEnemy;
            if (pEnemy.m_TargetSeeker.Targets.Count < 1)
                continue;

            /// Check if the TargetSeeker has the same necessity of break (SELECTED, based on his seeker)
            bool bAny = false;
            // An enemy that is still searching never matches.
            for(int j = 0; j < pEnemy.m_TargetSeeker.Targets.Count; j++)
                if (!pEnemy.IsSeeking() && pEnemy.m_TargetSeeker.Targets[j].IsSame(pTarget))
                {
                    bAny = true;
                    break;
                }

            if (!bAny)
                continue;
            

            /// Check the distance between self and the attacker;
            float fDistance = IAHelper.Distance2D(pEnemies[i].GetPosition(), GetOwner().GetPosition());
            if (fDistance  < IADefs.MAX_DISTANCE_TO_TARGET_SAME_WALL)
            {
                /// Get the seeker target, and see if it is possible this unit to cllid with same target...
                Vector3 vEnemyTargetPosition = pEnemy.m_TargetSeeker.Target.GetPosition();

                if(GetOwner().IsRanged())
                {
                    // A ranged owner shares the list when the other enemy's Target is in its
                    // attack range from where it stands, with the range shrunk by its own collider
                    // radius.
                    bool bIsInRange = GetOwner().IsInAttackRange(GetOwner().GetPosition(), vEnemyTargetPosition, -GetOwner().GetColliderRadius());
                    if(bIsInRange)
                        return DuplicateSeekUnityInfo(pEnemy.m_TargetSeeker.Targets);
                    
                }

                int iHitMask = GetOwner().GetObstaclesLayers();
                RaycastHit hit = new RaycastHit();
                Vector3 vOwnerStart = GetOwner().GetPosition();

                // Otherwise the line to the other enemy's Target must hit buildings first at
                // exactly that Target, meaning the same wall stands in this owner's way.
                BaseBuilding pGo = IAHelper.LineCastIgnoringList<BaseBuilding>(null, vOwnerStart, vEnemyTargetPosition, iHitMask, GetOwner().GetUnityTeam(), out hit);
                if (pGo == pEnemy.m_TargetSeeker.Target.GetUnity())
                {
                    return DuplicateSeekUnityInfo(pEnemy.m_TargetSeeker.Targets);
                }
                else
                {
                    AddDebug("FindAttackingObstacle exit cuz can't see the target");
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a new list holding each entry's Duplicate(), so later Clear or Add calls on this
    /// seeker's Targets do not touch the other enemy's list object.
    /// </summary>
    private List<SeekUnityInfo> DuplicateSeekUnityInfo(List<SeekUnityInfo> pList)
    {
        List<SeekUnityInfo> pDuplicate = new List<SeekUnityInfo>();

        for (int i = 0; i < pList.Count; i ++)
            pDuplicate.Add(pList[i].Duplicate());

        return pDuplicate;
    }
    #endregion 

    #endregion FindTarget

    #region Helpers

    /// <summary>
    /// The Target setter replaces Targets with just this entry, and OnFindPathFinish then records
    /// the reach way.
    /// </summary>
    private void SetGoalByAir(SeekUnityInfo pTarget)
    {
        Target = pTarget;
        AddDebug("SetGoalByAir len[" + pTarget.name + "]");
        OnFindPathFinish(pTarget, REACH_WAY.FREE_MOVE);        
    }

    private void SetGoalWithFreeMove(SeekUnityInfo pTarget)
    {
        Target = pTarget;
        AddDebug("SetGoalWithFreeMove len[" + pTarget.name + "]");
        OnFindPathFinish(pTarget, REACH_WAY.FREE_MOVE);        
    }

    private void SetGoalWithPath(SeekUnityInfo pTarget)
    {
        Target = pTarget;
        AddDebug("SetGoalWithPath len[" + pTarget.name + "]");
        OnFindPathFinish(pTarget, REACH_WAY.PATH);
    }

    /// <summary>
    /// The Target passed on is the list head, which is the first obstacle rather than pTarget;
    /// pTarget is used only in the log line.
    /// </summary>
    private void SetGoalWithObstacles(SeekUnityInfo pTarget, List<SeekUnityInfo> pUnityList)
    {
        Targets = pUnityList;
        AddDebug("SetGoalWithObstacles name[" + pTarget.name + "] len[" + pUnityList.Count + "]");
        OnFindPathFinish(Target, REACH_WAY.OBSTACLES);
    }

    /// <summary>
    /// Same list shape as SetGoalWithObstacles, but recorded as REACH_WAY.PATH, for a route whose
    /// first entry is a blocker further along the path.
    /// </summary>
    private void SetGoalWithObstaclesPath(SeekUnityInfo pTarget, List<SeekUnityInfo> pUnityList)
    {
        Targets = pUnityList;
        AddDebug("SetGoalWithObstaclesPath name[" + pTarget.name + "] len[" + pUnityList.Count + "]");
        OnFindPathFinish(Target, REACH_WAY.PATH);
    }

    private void SetGoalJumpingObstacles(SeekUnityInfo pTarget, BaseUnity pFirstCollidedUnity, bool bReverse)
    {
        // Making a path for when go straight forward
        Targets = MakeFullTargetList(pTarget, pFirstCollidedUnity);
        // With bReverse the barrier chain runs from the far end back to the first barrier hit; the
        // real target is appended last either way, so Target is a barrier.
        if(bReverse)
            Targets.Reverse();
        
        Targets.Add(pTarget);
        AddDebug("SetGoalJumpingObstacles len[" + Target.name + "]");
        OnFindPathFinish(Target, REACH_WAY.OBSTACLES);
    }

    

    /// This is also now FindNearestGoalFinished()
    private void OnFindPathFinish(SeekUnityInfo pUnitInfo, REACH_WAY eReachWay)
    {
        // Shared end of the SetGoal helpers: it records the reach way, runs SearchCompleted (which
        // also drops a dead Goal) and only then releases m_bFindGoalStarted.
        AddDebug("* OnFindPathFinish un[" + pUnitInfo.GetUnity() + "] way[" + eReachWay +"]");
            
        m_eReachWay = eReachWay;
        SearchCompleted();
        // Clears the flag before the coroutine ends; FindGoal still refuses another search while
        // m_bSeekStarted shows the finish steps are running.
        m_bFindGoalStarted = false;
    }

    /// <summary>
    /// Reruns SearchCompleted without changing Targets or the reach way.
    /// </summary>
    public void OnSeekFinishWithJump(BaseBuilding pBuilding)
    {
        SearchCompleted();
    }

    #endregion End Helpers

    #region FindWithGoal

    /// This method will FIND a unit path given the pTarget unit
    /// If there's a barrier on the way, will make a full wall fill and jump each by one
    public void FindWithGoal(TargetUnit pTarget, OnSeekFinish pSeekFinishCallback)
    {
        // Directed search toward a given unit. An inactive object returns without calling the
        // callback, and unlike FindGoal it refuses only while m_bFindGoalStarted is set, logging
        // instead of raising an error.
        if (!gameObject.activeSelf)
            return;

        AddDebug("==> FindWithGoal " + pTarget.name);
        if (m_bFindGoalStarted)
        {
            AddDebug("FindWithGoal -> Already finding...");
            return;
        }

        SetOnFinishCallback(pSeekFinishCallback);

        Goal         = new SeekUnityInfo(pTarget);
        Targets.Clear();

        List < SeekUnityInfo > pList   = new List<SeekUnityInfo>();
        pList.Add(new SeekUnityInfo(pTarget));

        // The single-entry list goes straight to FindShortestGoal, so the priority list and the
        // wait on the seeker limit are bypassed.
        StartCoroutine(FindWithGoalProcess(pList));
    }

    private IEnumerator FindWithGoalProcess(List<SeekUnityInfo> pList)
    {   
        OnFindWithGoalStart();
        yield return StartCoroutine(FindShortestGoal(pList, UnitPriorityItem.All));
        OnFindWithGoalFinish();
    }

    /// <summary>
    /// Sets both flags at once and joins the shared seeking set; FindGoal sets m_bSeekStarted only
    /// after its wait.
    /// </summary>
    private void OnFindWithGoalStart()
    {
        m_eReachWay = REACH_WAY.NONE;
        m_bFindGoalStarted = true;
        m_bSeekStarted = true;
        AddOneSeeker(GetOwner());
        AddDebug("OnFindWithGoalStart started");
    }

    private void OnFindWithGoalFinish()
    {
        m_bFindGoalStarted = false;
        m_bSeekStarted = false;
        RemoveOneSeeker(m_pOwner);
        CallFinishCallback();

        AddDebug("OnFindWithGoalFinish finished");
    }
    #endregion 


    #region Seek Logic

    private IEnumerator _SeekTargetInList()
    {
        yield break;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Compares the A* graph areas, i.e. connected regions. It returns false when the owner has no
    /// nearest node or the info or its node is null, and true only when both nodes share an area,
    /// which means a path between them exists.
    /// </summary>
    public bool IsSameArea(SeekUnityInfo pTargetInfo)
    {
        GraphNode pNodeOwner = AstarPath.active.GetNearest(GetOwner().GetPosition()).node;

        if (pNodeOwner == null || pTargetInfo == null || pTargetInfo.GetNode() == null)
            return false;

        return pNodeOwner.Area == pTargetInfo.GetNode().Area;
    }

    /// <summary>
    /// Linecasts from owner to target over the obstacle layers with no ignore list. Nothing hit, or
    /// the target itself hit, means visible; for a unit target and a ranged owner, a hit still
    /// counts when the target is in range from the hit point with range shrunk by the owner's
    /// collider radius; otherwise it returns false.
    /// </summary>
    public bool CanSeeTarget(SeekUnityInfo pTargetInfo)
    {
        int iHitMask = m_pOwner.GetObstaclesLayers();
        RaycastHit hit = new RaycastHit();
        Vector3 vOwnerStart = GetOwner().GetPosition();

        BaseUnity pCollided = IAHelper.LineCastIgnoringList<BaseUnity>(null, vOwnerStart, pTargetInfo.GetPosition(), iHitMask, GetOwner().GetUnityTeam(), out hit);
        Debug.DrawLine(GetOwner().GetPosition(), hit.point, Color.red, 5);
        
        if (pCollided == null || pTargetInfo.GetUnity() == pCollided)
            return true;

        if(pTargetInfo.IsUnit() && GetOwner().IsRanged())
        {
            bool bIsInRange = GetOwner().IsInAttackRange(hit.point, pTargetInfo.GetPosition(), -GetOwner().GetColliderRadius());
            return bIsInRange;
        }        

        return false;
    }

    /// <summary>
    /// Joins an attack on the same wall: it looks for another enemy with the same Goal and a
    /// current Target, within IADefs.MAX_DISTANCE_TO_TARGET_SAME_WALL, whose Target is the first
    /// building on this owner's line to it. The match's entries are added to this list (the entry
    /// objects are shared) and the reach way becomes OBSTACLES; SearchCompleted runs either way.
    /// </summary>
    public void OnSeekFinishWithObstacles()
    {
        bool bFind = false;
        BaseEnemy pEnemy;
        List<BaseUnity> pEnemies = GameWorld.GetUnitsManager().GetEnemies();
        for (int i = 0; i < pEnemies.Count; i++)
        {
            if (pEnemies[i] == GetOwner())
                continue;

            pEnemy = pEnemies[i] as BaseEnemy;


            /// Check if the TargetSeeker has the same necessity of break, so they must have the same target (SELECTED)            
            SeekUnityInfo pEnemyGoal = pEnemy.m_TargetSeeker.Goal;
            if (pEnemyGoal == null || !pEnemyGoal.IsSame(Goal))
                continue;

            if (pEnemy.m_TargetSeeker.Target == null)
                continue;

            /// Check the distance ,and see if the build is is a radius, if so, make it too!
            float fDistance = IAHelper.Distance2D(pEnemies[i].GetPosition(), GetOwner().GetPosition());
            if (fDistance < IADefs.MAX_DISTANCE_TO_TARGET_SAME_WALL)
            {
                /// Get the seeker target, and see if it is possible this unit to cllid with same target...
                RaycastHit hit = new RaycastHit();
                Vector3 vOwnerStart = GetOwner().GetPosition();
                Vector3 vEnemyTargetPosition = pEnemy.m_TargetSeeker.Target.GetPosition();
                BaseBuilding pGo = IAHelper.LineCastIgnoringList<BaseBuilding>(null, vOwnerStart, vEnemyTargetPosition, GetOwner().GetObstaclesLayers(), GetOwner().GetUnityTeam(), out hit);

                if (pGo == pEnemy.m_TargetSeeker.Target.GetUnity())
                {
                    Targets.Clear();
                    Targets.AddRange(pEnemy.m_TargetSeeker.Targets);
                    bFind = true;
                    break;
                }
            }
        }

        // If not find
        if (!bFind)
        {
            // Cannot find anyone on the same enemy target route... so just do nothing special
            AddDebug("OnSeekFinishWithObstacles");
        }
        else // Find!
        {
            AddDebug("Found some goal to take advantage!!");
            m_eReachWay = REACH_WAY.OBSTACLES;
        }

        

        SearchCompleted();
       
    }

    #endregion Helpers

    #region FinishSeekMethods
    /// Based on the available target and the current status of the fsm,
    /// Select the best target
    public void SearchCompleted()
    {
        // Goes through GetAvailableTarget, whose effect here is dropping a dead Goal; the log then
        // reads Target.name, so Target must be non-null at this point.
        SetBestTarget();
        AddDebug("Seeker. SearchCompleted: " + Target.name + " m_eReachWay["+ m_eReachWay + "]");
    }

    public void SetBestTarget()
    {
        SeekUnityInfo pUnitInfo = GetAvailableTarget();
    }

    /// <summary>
    /// Returns true and reruns the shared-wall check when Targets already holds entries; false
    /// leaves everything as it is.
    /// </summary>
    public bool TrySetBarrierTarget()
    {
        if (Targets != null && Targets.Count > 0)
        {
            OnSeekFinishWithObstacles();
            AddDebug("Seeker.  TrySetBarrierTarget end with obstacles");            
            return true;
        }

        return false;
    }
    #endregion end FinishSeekMethods

    #region  Extensions of Valid Internal Methods (Public, vars and auxliarry)...

    public List<SeekUnityInfo> MakeFullTargetList(SeekUnityInfo pTarget, BaseUnity pFirstCollidedUnity)
    {
        return MakeFullTargetList(pTarget, new SeekUnityInfo(pFirstCollidedUnity));
    }

    /// <summary>
    /// The list starts with the first blocker, and FillObstacleList extends it with adjoining
    /// barriers toward pTarget; the blocker's unit has to be a BaseBuilding for the flood fill to
    /// find neighbours.
    /// </summary>
    public List<SeekUnityInfo> MakeFullTargetList(SeekUnityInfo pTarget, SeekUnityInfo pFirstCollidedUnity)
    {
        List<SeekUnityInfo> pUnityList = new List<SeekUnityInfo>();
        pUnityList.Add(pFirstCollidedUnity);
        
        FillObstacleList(pTarget, pFirstCollidedUnity.GetUnity() as BaseBuilding, ref pUnityList);

        int i = 0;
        // Iterates the new pUnityList. Selections are staggered by 0.2
        // seconds per entry, so the third entry is selected at 0.4.
        foreach (SeekUnityInfo unit in pUnityList)
        {
            m_pOwner.SelectTarget(unit.GetUnity().gameObject, (i * 0.2f));
            ++i;
        }

        return pUnityList;
    }


    // Work like a Flood fill
    public void FillObstacleList(SeekUnityInfo pTarget, BaseBuilding pCurrentBarrier, ref List<SeekUnityInfo> pTargetList)
    {
        // Stops once the list has more than IADefs.MAX_WALLS_TO_JUMP entries. Each call takes the
        // direction from the list's last entry to the target, appends the first of the eight
        // neighbours of the same building type lying in that direction and recurses from it, so
        // the chain grows by one barrier per level along one heading.
        if (pTargetList.Count > IADefs.MAX_WALLS_TO_JUMP)
            return;  
        
        DIRECTION eTargetDirection          = GetDirection(pTargetList[pTargetList.Count - 1].GetPosition(), pTarget.GetPosition());
        BaseBuilding[] pNeighborsBarriers   = BuildingsTileManager.GetInstance().GetBuildingNeighbors8(pCurrentBarrier, pCurrentBarrier.GetBuildingType());



        for (int i = 0; i < pNeighborsBarriers.Length; i++)
        {
            // If has a neighboor
            if (pNeighborsBarriers[i] != null)
            {
                DIRECTION eOrigDirection = GetDirection(pCurrentBarrier.GetPosition(), pNeighborsBarriers[i].GetPosition());
                // and is on the target direction
                if (eOrigDirection == eTargetDirection)
                {
                    // check if  is not the same as the last
                    foreach (SeekUnityInfo currentBarrier in pTargetList)
                    {
                        if (pNeighborsBarriers[i] == currentBarrier.GetUnity())
                        {
                            continue;
                        }
                    }


                    pTargetList.Add(new SeekUnityInfo(pNeighborsBarriers[i]));
                    FillObstacleList(pTarget, pNeighborsBarriers[i], ref pTargetList);

                    break;
                }
            }// end if
        }
    }

    /// <summary>
    /// Bins the XZ heading from vStart to vEnd into eight 45 degree sectors, with 0 along +z (UP)
    /// and 90 along +x (RIGHT). Example: vEnd directly +x of vStart gives Atan2(-1,0) = -90, plus
    /// 180 = 90, so RIGHT; directly -z gives 0 + 180 = 180, so DOWN. Angles exactly on a boundary
    /// such as 67.5 match no range and return UP.
    /// </summary>
    public DIRECTION GetDirection(Vector3 vStart, Vector3 vEnd)
    {
        float fAngle = Mathf.Atan2(vStart.x - vEnd.x, vStart.z - vEnd.z);
        fAngle = (fAngle * Mathf.Rad2Deg) + 180;

        if (fAngle > 22.5 && fAngle < 67.5)
            return DIRECTION.UP_RIGHT;
        if (fAngle > 67.5 && fAngle < 112.5)
            return DIRECTION.RIGHT;
        if (fAngle > 112.5 && fAngle < 157.5)
            return DIRECTION.DOWN_RIGHT;
        if (fAngle > 157.5 && fAngle < 202.5)
            return DIRECTION.DOWN;
        if (fAngle > 202.5 && fAngle < 247.5)
            return DIRECTION.DOWN_LEFT;
        if (fAngle > 247.5 && fAngle < 292.5)
            return DIRECTION.LEFT;
        if (fAngle > 292.5 && fAngle < 337.5)
            return DIRECTION.UP_LEFT;

        return DIRECTION.UP;
    }

    protected float MAbs(float fNumber)
    {
        return fNumber < 0 ? -fNumber : fNumber;
    }

    /// <summary>
    /// Packs the XZ difference into the result's x and y, leaving z at 0.
    /// </summary>
    protected Vector3 MDiff(Vector3 vA, Vector3 vB)
    {
        return new Vector3(vA.x - vB.x, vA.z - vB.z);
    }

    /// On this method, we will make head calculation, priority, number of targets,occasional targets
    /// Work like a compose-> makeIntance step by step
    public List<SeekUnityInfo> SortNearestUnity(List<BaseUnity> pUnityList, UnitPriorityItem pPriority)
    {        
        // Keeps units that match pPriority (a null priority matches all), are alive, can be
        // attacked by the owner and are not invincible, then sorts them ascending by full 3D
        // distance; List.Sort is not stable, so equal distances may come out in any order.
        BaseUnity pUnitInfo             = null;
        List<SeekUnityInfo> ppSorted    = new List<SeekUnityInfo>();

        for (int i = 0; i < pUnityList.Count; i++)
        {
            pUnitInfo                 = pUnityList[i];
            if (pPriority != null && !pPriority.Matches(pUnitInfo))
                continue;

            if (!pUnitInfo.IsAlive() || !m_pOwner.CanAttackUnity(pUnitInfo))
                continue;

            if (pUnitInfo.IsInvencible())
                continue;

            SeekUnityInfo pInfo = new SeekUnityInfo();
            pInfo.fDistance                   = Vector3.Distance(m_pOwner.GetPosition(), pUnitInfo.GetPosition());
            pInfo.SetTargetUnit(pUnitInfo);

            ppSorted.Add(pInfo);
        }

        if (ppSorted.Count < 0)
            return null;

        // Sort by distance
        ppSorted.Sort((SeekUnityInfo a, SeekUnityInfo b) =>
        {
            return a.fDistance.CompareTo(b.fDistance);
        });

        return ppSorted;
    }

    /// <summary>
    /// Returns a point on the target's near side: its position moved toward the owner's feet by the
    /// target's radius minus 0.2. A capsule uses half its radius and a target without a collider
    /// uses its model bounds width. Example: a capsule of radius 2 gives 1, less 0.2 gives 0.8, so
    /// the point sits 0.8 from the centre toward the owner.
    /// </summary>
    public Vector3 MakeTargetPosition(BaseUnity pTarget)
    {
        // Making vector position aligned with range
        Vector3 vFinalDestination = pTarget.GetPosition();


        float   fTargetRadius = 1;  // 1 cuz it is scaled 100....
        // If the target has collider ? 
        if (pTarget != null)
        {
            if (pTarget.GetCollider())
            {
                if (pTarget.GetCollider() as CapsuleCollider)
                {
                    // dont know why, but the radius is not the same
                    fTargetRadius = (pTarget.GetCollider() as CapsuleCollider).radius / 2;
                }
                else
                {
                    fTargetRadius = pTarget.GetColliderRadius();
                }
            }
            else
            {
                fTargetRadius = pTarget.GetModelBounds(false).size.x;
            }
        }

        fTargetRadius -= 0.2f;
        vFinalDestination += RenrenorMath.Normalize(m_pOwner.GetFeetPosition() - vFinalDestination) * fTargetRadius;

        return vFinalDestination;
    }
    #endregion end auxilarry valid functions



    #region AIM_Obstacles

    /// Change from formula to geometry
    public BaseUnity TryGetBetterBarrierTarget()
    {
        // Takes the nearest area crossing from GetNearestUnitByArea and linecasts between its two
        // nodes for a building; it returns that building only when it is a barrier of another
        // team, otherwise null.
        AddDebug("Seeker. GetNearestUnitByArea");
        RaycastHit hit;
        int iHitMask = m_pOwner.GetObstaclesLayers();

        RegionStorege pRgnNearest = GetNearestUnitByArea();
        if (pRgnNearest == null)
        {
            AddDebug("Seeker. GetNearestUnitByArea didn't find anything...");
            return null;
        }

        /// Checking with raycast if find the barrier (In case of the node is different from the real barrier position)
        BaseBuilding pResult        = IAHelper.LineCastIgnoringList<BaseBuilding>(null, pRgnNearest.pNodeIn.GetPosition(), pRgnNearest.pNodeOut.GetPosition(), iHitMask, GetOwner().GetUnityTeam(), out hit);


        if (pResult == null)
        {
            AddDebug("Seeker. GetNearestUnitByArea didn't find collider...");

           
            
            return null;
        }

        if (GetOwner().IsSameTeam(pResult.GetUnityTeam()))
            return null;

      
        if (pResult && pResult.IsBarrier())
        {
            AddDebug("Seeker. GetNearestUnitByArea Found an area");
            
            return pResult;
        }

        AddDebug("Seeker. GetNearestUnitByArea nothing...");
        return null;
    }

    /// <summary>
    /// For each shared building, GetNearestNodes gives a crossing node pair when the building is in
    /// another graph area; the pair whose inner node is nearest the owner by squared XZ distance
    /// wins, ties keeping the earlier one. Returns null when no pair was found.
    /// </summary>
    public RegionStorege GetNearestUnitByArea()
    {
        AstarPath pAstar = AstarPath.active;
        Vector3 vPositionOwner = m_pOwner.GetPosition();

        List<RegionStorege> pDistanceStorege = new List<RegionStorege>();

        GraphNode nodeOrig = AstarPath.active.GetNearest(vPositionOwner, PathNNConstraint.Default).node;

        //For each of the unit, get it node and check if the destination node has the links
        for (int i = 0; i < TargetSeekerList.m_pBuidingsList.Count; i++)
        {
            BaseUnity pUnity = TargetSeekerList.m_pBuidingsList[i];

            Vector3 vTargetPosition = pUnity.GetPosition();
            vTargetPosition.y = 0;
            
            // Get the barrier links            
            GraphNode[] pNodes = GetNearestNodes(nodeOrig, vTargetPosition);
          
            if (pNodes != null)
            {
                Debug.DrawLine(pNodes[0].GetPosition(), pNodes[1].GetPosition(), Color.yellow, 4);

                pDistanceStorege.Add(new RegionStorege(pNodes[0], pNodes[1], pUnity)); 
            }
        }


        // Get the distance between unit and and the first
        RegionStorege pResult = null;
        foreach (RegionStorege pRegion in pDistanceStorege)
        {
            pRegion.fDistance = RenrenorMath.XZSqrMagnitude(vPositionOwner, pRegion.pNodeIn.GetPosition());
            if (pResult == null)
                pResult = pRegion;
            else if (pRegion.fDistance < pResult.fDistance)
                pResult = pRegion;
        }

        if (pResult != null)
        {
            Debug.DrawLine(pResult.pNodeIn.GetPosition(), vPositionOwner, Color.red, 5);
        }


        return pResult;
    }

    /// <summary>
    /// Returns [node in the origin's area nearest the crossing, node in the end's area nearest the
    /// origin], i.e. the two sides of whatever separates the areas, or null when the end snaps into
    /// the origin's area or a lookup finds nothing.
    /// </summary>
    public GraphNode[] GetNearestNodes(GraphNode pOrigNode, Vector3 vEndPoint)
    {

        GraphNode[] pNodes      = new GraphNode[2];
        

        Vector3     vStart      = pOrigNode.GetPosition();

        
        PathNNConstraint pBase  = PathNNConstraint.Default;
        PathNNConstraint pNN    = PathNNConstraint.Default;
        PathNNConstraint tap    = PathNNConstraint.Default;
        
        
        
        pBase.SetStart(pOrigNode);
        pNN.SetStart(pOrigNode);
        tap.SetStart(pOrigNode);


        // pNN is freed from area limits so vEndPoint snaps to its nearest node in any area; tap is
        // then aimed at that end node's area, and pBase is left as SetStart on the origin node
        // configured it.
        pNN.area            = -1;
        pNN.constrainArea   = false;


        GraphNode pEnd     = AstarPath.active.GetNearest(vEndPoint, pNN).node;
        if (pOrigNode.Area != pEnd.Area)
        {                       
            tap.area = (int)pEnd.Area;
            GraphNode nodeTap = AstarPath.active.GetNearest(vStart, tap).node;

            if (nodeTap == null)
                return null;
            Vector3 vTap = nodeTap.GetPosition();

            GraphNode nodeOrig    = AstarPath.active.GetNearest(vTap, pBase).node;
            

            
            if (nodeOrig == null)
            {
                return null;
            }

            pNodes[0] = nodeOrig;
            pNodes[1] = nodeTap;
        }
        else
            return null;
            

        return pNodes;
    }

    #endregion END AIM OBSTACLES


    #region StopSeeking
    /// <summary>
    /// Aborts any search coroutine, so OnFindFinish and the finish callback do not run; the stored
    /// callback stays unless bClearTarget clears it. Calling RemoveOneSeeker twice leaves the set
    /// as one call would.
    /// </summary>
    public void StopSeek(bool bClearTarget = false)
    {
        StopAllCoroutines();
        AddDebug("Seeker. StopSeek");
        
        if(m_bSeekStarted)
            RemoveOneSeeker(m_pOwner);

        m_bSeekStarted = false;
        m_bFindGoalStarted = false;

        RemoveOneSeeker(m_pOwner);

        if (bClearTarget)
        {
            Clear();
            Goal = null;
            Targets = null;
        }
    }
    #endregion StopSeeking

    #region Debug Methods
    public void Log(string sLog)
    {
    }
    #endregion End Debug Methods

    /// All seek actions pass through here; with a bool value
    public void AddDebug(string sLog) {
        // Every message is prefixed with "TS. " and goes to the owner's own debug log, so
        // GetOwner() must be set.
        GetOwner().AddDebug("TS. " + sLog);
    }
    #region Debug Methods
    public static void InitSeekCounter()
    {
        m_pSeekingUnities.Clear();
    }

    /// <summary>
    /// Ignores an enemy already listed, so repeated starts count once; the counter is refreshed
    /// only when an enemy is added.
    /// </summary>
    public static void AddOneSeeker(BaseEnemy e)
    {
        if (m_pSeekingUnities.Contains(e))
            return;

        m_pSeekingUnities.Add(e);
        m_iSeekCounter  = m_pSeekingUnities.Count;
    }

    /// <summary>
    /// Also works for an enemy not in the set: Remove just returns false, and the counter is
    /// recomputed either way.
    /// </summary>
    public static void RemoveOneSeeker(BaseEnemy e)
    {
        if (m_pSeekingUnities.Remove(e))
        {
        }

        m_iSeekCounter = m_pSeekingUnities.Count;
    }
    #endregion END Debug methods

    #region Encapsulation

    public BaseEnemy GetOwner()
    {
        return m_pOwner;
    }

    public List<UnitPriorityItem> GetPriorityList()
    {
        return m_PriorityList;
    }
    #endregion END ENCAPSULATION

    private void CreatePrimitive(Vector3 vFinish, Vector3 pScale, Color pColor)
    {
    }

    /// <summary>
    /// Parameterless notification passed to FindGoal or FindWithGoal and run at most once per
    /// search by CallFinishCallback.
    /// </summary>
    public delegate void OnSeekFinish();
}

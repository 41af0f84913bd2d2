/*
 * Hands target finding to the owner's target seeker and stays active until the seeker calls back.
 * The goal is a TargetUnit built from a unit, from a position with 2.0 as the second value, taken
 * as given, or absent. OnStart calls FindGoal without a goal and FindWithGoal with one, each
 * passing OnSeekFinish, which finishes the action. Cancelling stops the seek.
 */
using UnityEngine;

public class FSM_SearchAction : FSM_BaseAction
{   
    TargetUnit m_pTargetUnit;
    public FSM_SearchAction()
    {
        InitializeSearch ();
    }
    public FSM_SearchAction(BaseUnity pUnity)
    {
        SetTarget(pUnity);
    }
    public FSM_SearchAction(Vector3 vTargetPosition)
    {
        SetTarget (vTargetPosition);
    }
    public FSM_SearchAction(TargetUnit pUnity)
    {
        SetTarget(pUnity);
    }
	
    void SetTarget(Vector3 vTargetPosition)
    {
        InitializeSearch();
        m_pTargetUnit = new TargetUnit ();
        m_pTargetUnit.SetPosition (vTargetPosition, 2.0f);
    }
    void SetTarget(BaseUnity pUnity)
    {
        InitializeSearch();
        m_pTargetUnit = new TargetUnit ();
        m_pTargetUnit.SetTarget (pUnity);
    }	
    void SetTarget(TargetUnit pUnity)
    {
        InitializeSearch();
        m_pTargetUnit = pUnity;
    }
    public override void SetOwner (BaseEnemy pOwner)
    {
        base.SetOwner (pOwner);
    }
    /// <summary>
    /// Clears the goal and sets the SEARCH type; each SetTarget overload calls it before storing
    /// its own goal.
    /// </summary>
    void InitializeSearch()
    {
        m_pTargetUnit = null;
        m_eActionType = FSM_ACTION_TYPE.SEARCH;
    }
    protected override void OnStart()
    {
        base.OnStart();
        if(m_pTargetUnit == null)
        {
            m_pOwner.AddDebug("FindGoal Without goal");
            m_pOwner.m_TargetSeeker.FindGoal(OnSeekFinish);
            return ;
        }
        m_pOwner.AddDebug("FindGoal with goal[" + m_pTargetUnit.name + "]");
        m_pOwner.m_TargetSeeker.FindWithGoal(m_pTargetUnit,OnSeekFinish);
    }
    public void OnSeekFinish()
    {
        Finish();
    }	
    public override void OnCancel()
    {
        base.OnCancel();
        m_pOwner.m_TargetSeeker.StopSeek(false);
    }
}

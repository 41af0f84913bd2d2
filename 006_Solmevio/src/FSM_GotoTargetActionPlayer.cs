/*
 * Declares an FSM_BaseAction subclass with only an empty constructor.
 */
using UnityEngine;

public class FSM_GotoTargetActionPlayer : FSM_BaseAction
{   
    public FSM_GotoTargetActionPlayer()
    {
    }
}

/*
 * Holds an array of state-machine actions, which this class never fills or reads.
 */
using UnityEngine;

public class ActionsManager
{
    FSM_BaseAction[] m_pAction;
}

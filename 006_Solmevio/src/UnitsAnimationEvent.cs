/*
 * Forwards the animation event OnStartJump to the assigned enemy.
 */
using UnityEngine;

public class UnitsAnimationEvent : MonoBehaviour 
{


    [SerializeField]
    protected BaseEnemy m_BaseEnemy = null;

    protected void 	OnStartJump				()
    {
        m_BaseEnemy.OnStartJump();
    }
}

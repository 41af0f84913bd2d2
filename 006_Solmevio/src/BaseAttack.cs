/*
 * Sits between animation callbacks and a component's attack behaviour: subclasses override the
 * OnAnim hooks, and an attack hit reaches them only when the owning enemy passes the checks below.
 */
using UnityEngine;

public class BaseAttack : BaseMonoBehaviour
{
	public BaseEnemy m_pBaseEnemy;

	private float m_fLastAttackFrame = 0;
	
	protected virtual void Start()
	{
		GetBaseEnemy();
	}
	
	public BaseEnemy GetBaseEnemy()
	{
		if(m_pBaseEnemy == null)
		{
			m_pBaseEnemy = GetComponent<BaseEnemy>();	
		}
		return m_pBaseEnemy;
	}

	public void OnAnimationAttack( int iCombo )
	{
		// Needs more than 0.1 s since the last accepted hit, a target and IsInside true; e.g. a
		// hit at 5.05 after one at 5.00 fails and takes the out-of-range path.
		if (Time.time - m_fLastAttackFrame > 0.1f  && GetBaseEnemy().TargetUnity && GetBaseEnemy().IsInside())
		{
			m_fLastAttackFrame = Time.time;
			OnAnimAttack(iCombo);
		}
    	else
        	OnAttackOutOfRange ();
	}

	void OnAnimationStartAttack( int iCombo )
	{
		OnAnimStartAttack(iCombo);
	}

	void OnAnimationFinishtAttack( int iCombo )
	{
		OnAnimFinishtAttack(iCombo);
	}
	
	public virtual void OnAnimAttack(int iCombo)
	{
	}
	
	public virtual void OnAnimStartAttack(int iCombo)
	{
	}
	
	public virtual void OnAnimFinishtAttack(int iCombo)
	{
	}
	
	public virtual void OnAttackOutOfRange()
	{
		GetBaseEnemy().OnAttackOutOfRange();
	}

	public virtual void OnCreate ()
	{
	}
}

/*
 * Flags the enemy as ranged before the shared enemy initialization runs.
 */
using UnityEngine;

public class BaseRangeEnemy : BaseEnemy
{
	public override void Initialize()
	{
		m_IsRanged = true;
		
		base.Initialize();
	}
	
	public void Shoot(int iShootNumber)
	{
		
	}
}

/*
 * Adds per-type priority to distance sorting: SetEnemyPriority ranks types by their position in
 * the argument list, and ComparePriority puts higher-ranked types first.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public abstract class PrioritySortBase : DistanceSort
{
	protected readonly Dictionary<Type, int> m_dPriority = new Dictionary<Type, int>();

    protected PrioritySortBase()
    { }

	public void SetEnemyPriority(params Type[] vEnemyPriority)		
	{	
		m_dPriority.Clear();
		if(vEnemyPriority == null || vEnemyPriority.Length <= 0)
			return;
		
		// With three types the ranks are 3, 2 and 1; passing the same type twice makes
		// Dictionary.Add throw.
		for(int i = 0; i < vEnemyPriority.Length; i++)
		{
			// first item, highest priority
			m_dPriority.Add(vEnemyPriority[i], vEnemyPriority.Length - i);
		}
			
	}
	
	protected int ComparePriority(BaseUnity unit1, BaseUnity unit2)		
	{		
		int priority1 = GetEnemyUnitPriority(unit1);		
		int priority2 = GetEnemyUnitPriority(unit2);
		
		return priority1.CompareTo(priority2) * -1;		
	}
	
	protected int GetEnemyUnitPriority(BaseUnity unit)			
	{					
		int priority = 0;				

		// Unlisted types get priority 0, below every listed type, and are cached under that value.
		if(!m_dPriority.TryGetValue(unit.GetType(), out priority))				
		{					
			m_dPriority.Add(unit.GetType(), priority);				
		}				
		return priority;		
	}
}

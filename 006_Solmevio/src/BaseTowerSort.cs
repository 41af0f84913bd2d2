/*
 * Orders units for a tower through a chain of tie-breakers: null handling, attacking state, type
 * priority, a subclass hook, then distance within a tolerance. The combined result is negated when
 * inverse order is set.
 */
using UnityEngine;

public class BaseTowerSort : PrioritySortBase
{
	public BaseTowerSort()
	{
	}

	public override int Compare(BaseUnity unit1, BaseUnity unit2)
	{
		int? returnValue = CompareNull(unit1, unit2);
		
		if(returnValue == null)
		{
			returnValue = CompareUnitAttacking(unit1, unit2);
			
			if(returnValue == 0)
				returnValue = ComparePriority(unit1, unit2);
			
			if(returnValue == 0)
				returnValue = CompareSpecific(unit1, unit2); ;
			
			if(returnValue == 0)
				returnValue = CompareDistance(unit1, unit2, m_fTolerance);
			
			// Negation covers only the chained result; null ordering from CompareNull is
			// untouched, so nulls stay last either way.
			if(IsInverseOrder())
				returnValue *= -1;
		}
		
		
		return (int)returnValue;
	}
	
	protected virtual int CompareSpecific(BaseUnity unit1, BaseUnity unit2)				
	{	
		return 0;	
	}	
	
	protected bool IsUnitAttacking(BaseUnity unit)
	{
		return false;
	}
		
	protected int CompareUnitAttacking(BaseUnity unit1, BaseUnity unit2)
	{
		bool attacking1 = IsUnitAttacking(unit1);
		bool attacking2 = IsUnitAttacking(unit2);
		
		// XOR (attacking && !attacking)
		if(attacking1 ^ attacking2)
		{
			if(attacking1)
				return -1;
			else
				return 1;
		}
		return 0;
	}
}

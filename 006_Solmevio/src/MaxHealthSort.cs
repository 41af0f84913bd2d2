/*
 * Orders units by current max health, lowest first unless inverse order is set, with nulls last.
 */
using UnityEngine;

public class MaxHealthSort: BaseUnitySorter	
{
	public  MaxHealthSort() 
	{

	}

	public override int Compare(BaseUnity unit1, BaseUnity unit2)
	{
		int? returnValue = CompareNull(unit1, unit2);
		
		if( returnValue == null )
		{
			returnValue = CompareMaxHealth(unit1, unit2);
			
			if( IsInverseOrder() )
				returnValue *= -1;
		}
		
		return (int)returnValue;
	}
}

/*
 * Orders units by current move speed, slowest first unless inverse order is set, with nulls last.
 */
using UnityEngine;

public class MovementSpeedSort : BaseUnitySorter
{
	public MovementSpeedSort()
	{ }
							
	public override int Compare(BaseUnity unit1, BaseUnity unit2)
	{
		int? returnValue = CompareNull(unit1, unit2);
		
		if(returnValue == null)
		{
			returnValue = CompareMoveSpeed(unit1, unit2);
			
			if( IsInverseOrder() )
				returnValue *= -1;
		}
		
		return (int)returnValue;
	}
}

/*
 * Tower sort whose specific tie-breaker puts higher max health first.
 */
using UnityEngine;

public class ChainTowerSort : BaseTowerSort
{
	public ChainTowerSort()
	{
	}

	protected override int CompareSpecific(BaseUnity unit1, BaseUnity unit2)
	{
		return CompareMaxHealth(unit2, unit1);
	}
}

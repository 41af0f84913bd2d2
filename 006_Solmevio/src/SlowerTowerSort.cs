/*
 * Tower sort whose specific tie-breaker puts faster-moving units first.
 */
using UnityEngine;

public class SlowerTowerSort : BaseTowerSort
{
	public SlowerTowerSort()
	{
	}

	protected override int CompareSpecific(BaseUnity unit1, BaseUnity unit2)
	{
		return CompareMoveSpeed(unit2, unit1);
	}
}

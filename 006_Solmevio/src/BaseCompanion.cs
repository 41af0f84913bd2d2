/*
 * Companion character that joins no team and registers with the units manager, which drops it
 * again when it is killed.
 */
using UnityEngine;

public class BaseCompanion : BaseCharacter
{
	public override void Initialize()
	{
		base.Initialize();

		SetCurrentTeam(TeamType.NONE);
		GameWorld.GetUnitsManager().AddCompanion(this);
	}

	public override void Update()
	{
	
	}

	public override void Kill(Transform pDamageCauser)
	{
		base.Kill(pDamageCauser);
		GameWorld.GetUnitsManager().RemoveCompanion(this);
	}
}

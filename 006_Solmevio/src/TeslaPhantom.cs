/*
 * Hero whose in-range attack is resolved at once: it plays the melee sound, faces the target, runs
 * the bullet-hit delegates itself and applies its current attack damage, negated.
 */
using UnityEngine;

public class TeslaPhantom : BaseHero
{
	public TeslaPhantom()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void OnAnimAttackTriggered()
	{
		if (GetTarget() && IsInAttackRange(GetTarget()))
		{
			PlaySound(ENEMIES_SOUND_LIST.MELEEATTACK);
			LookAtPoint(GetTarget().GetTransform().position);
			// call ExecuteOnBulletHitDelegate manually
			ExecuteOnBulletHitDelegate(GetTarget(), false);
			ApplyDamage(GetTarget(), -GetCurrentAttackDamage(), GetTarget().GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
		}
	}
}

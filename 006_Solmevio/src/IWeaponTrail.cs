/// <summary>
/// A unit that owns the weapon trail its animations switch on and off.
/// </summary>
public interface IWeaponTrail
{
	AnimationTrailControl GetWeaponTrail();

	void SetWeaponTrail( AnimationTrailControl pTrail );
}

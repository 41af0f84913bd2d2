using UnityEngine;

/// <summary>
/// Owner of a shot (tower, hero, unit or skill): the bullet calls it back when it hits, and the
/// owner applies the damage and effects of that hit.
/// </summary>
public interface IBulletShooter
{
	void OnBulletHit( BaseBullet.BULLET_HIT_INFO hitInfo );
}

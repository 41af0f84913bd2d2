/*
 * Ranged hero forced onto TEAM_1 after initialization, with a fixed attack speed. Its attack
 * spawns a DirectShootBullet and a muzzle flash at m_ShootPosition; the damage lands in
 * OnBulletHit, which applies the current attack damage and despawns the bullet. EnableHUD shows
 * selection by scaling the rune found under SelectionHUD and tinting the colour runes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Phantom : BaseHero
{
	/// <summary>
	/// Prefab a jugar al pegar un disparo
	/// </summary>
	public string m_BulletParticlePrefab = null;

	/// <summary>
	/// Pool de los proyectiles
	/// </summary>
	private SpawnPool m_pBulletPool;

	/// <summary>
	/// Posición del disparo
	/// </summary>
	public Transform m_ShootPosition;
	
	/// <summary>
	/// Selection rune scaled by EnableHUD; when unset, GetHeroRune finds the "SelectionHUD" child
	/// and caches it here.
	/// </summary>
	public GameObject m_heroRune;
	public List<GameObject> m_colorRunes;
	
	public Phantom()
	{

	}

	public override void Initialize()
	{
		base.Initialize();
		// Set after the base call so it replaces any team the base Initialize assigned.
		SetCurrentTeam(TeamType.TEAM_1);
	}

	public override void UpdateAttackSpeed()
	{
		// Doesn't do anything
		// Attack Speed is fixed
	}

	private SpawnPool GetBulletPool()
	{
		if (m_pBulletPool == null)
		{
			m_pBulletPool = PoolManager.GetInstance().GetPool<SpawnPool>("PhantomBulletPool");
		}

		return m_pBulletPool;
	}

	public override void OnAnimAttackTriggered()
	{
		// Unlike the other heroes' attacks, this checks only the target and the pool, not the
		// attack range.
		if (GetTarget() && GetBulletPool())
		{
			DirectShootBullet _pBullet = GetBulletPool().Spawn<DirectShootBullet>(m_ShootPosition.position, m_ShootPosition.rotation);
			GetCurrentMuzzlePool().Spawn<ParticlePoolObject>(m_ShootPosition.position, Quaternion.Euler(90f, 270f, 0f), null);
			
			if (_pBullet)
			{
				// Configuramos la información del proyectil
				_pBullet.Initialize(this, GetTarget(), GetTarget().GetTransform().position, GetAttackDamage(), 0f);
				_pBullet.StartShoot(this, GetTarget());
				LookAtPoint(GetTarget().GetTransform().position);
			}
		}
	}

	public override void OnBulletHit(BaseBullet.BULLET_HIT_INFO hitInfo)
	{
		if (hitInfo.m_pHitTarget)
		{
			// The damage origin is the Phantom's own position, not the bullet's, and the bullet is
			// despawned only when it hit a target.
			ApplyDamage(hitInfo.m_pHitTarget, -GetCurrentAttackDamage(), GetTransform().position, DamageType.NORMAL, ATTACK_TYPE.BASIC_ATTACK);
			
			hitInfo.m_pBullet.Despawn();
		}
	}
	
	public override void EnableHUD(bool bEnable)
	{
		base.EnableHUD(bEnable);
		
		if (bEnable)
		{
			// Selected: the rune is scaled to 1.5 and each colour rune's "_TintColor" turns green;
			// deselecting restores scale 1 and blue.
			GetHeroRune().transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			for (int j = 0; j < m_colorRunes.Count; j++) {
				m_colorRunes [j].renderer.material.SetColor ("_TintColor", Color.green);
			}
			PlaySound(ENEMIES_SOUND_LIST.SELECTED);
		}
		else
		{
			GetHeroRune().transform.localScale = new Vector3(1f, 1f, 1f);
			for (int j = 0; j < m_colorRunes.Count; j++) {
				m_colorRunes [j].renderer.material.SetColor ("_TintColor", Color.blue);
			}
		}
	}
	
	public GameObject GetHeroRune()
	{
		if (m_heroRune == null)
		{
			m_heroRune = GetTransform().FindChild("SelectionHUD").gameObject;
		}
		return m_heroRune;
	}
}

/*
 * Fires pooled bullets from each shoot position at the owning enemy's target when an attack hit
 * passes BaseAttack's checks. As the bullets' shooter, it applies the enemy's attack damage when a
 * bullet reports a hit. The bullet pool is found by name or built from a bundle prefab on first
 * use, then cached; the muzzle-flash pool is looked up by name on Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class RangeAttackComponent : BaseAttack, IBulletShooter
{
	public string m_shotEffectPoolName; 
	public SpawnPool m_shotEffectParticlePool;
	
	public string m_BulletParticlePrefab;
	
	private SpawnPool m_pBulletPool;
	
	[SerializeField]
	protected Transform[] m_shootPositions;
	
	public bool m_IsUpgradable;
    // Use this for initialization
	protected override void Start ()
	{
		base.Start();
		
		GetBaseEnemy().m_IsRanged = true;
		
		GetBulletPool();
		m_shotEffectParticlePool = PoolManager.GetInstance().GetPool<SpawnPool>(m_shotEffectPoolName);
	}
	
	public override void OnCreate()
	{
		base.OnCreate();
		GetBulletPool();
	}
	
	private SpawnPool GetBulletPool()
	{
		if(m_pBulletPool == null)
		{
			// E.g. enemy type ENEMY_MANTIS gives "ENEMY_MANTISBulletPool".
			string sPoolName = GetBaseEnemy().m_EnemyType.ToString()+"BulletPool";
			
			GameObject pPool = GameObject.Find(sPoolName);
			if(pPool)
			{
				m_pBulletPool = pPool.GetComponent<SpawnPool>();
				return m_pBulletPool;
			}
			
			// When no pool object exists, a new one is made from the prefab named in
			// m_BulletParticlePrefab and, if "EnemiesPool" exists, placed under it at its local
			// origin.
			GameObject pPoolEntity = GameObject.Find("EnemiesPool");
			
			GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.UnitiesPrefabs, m_BulletParticlePrefab);
			
			m_pBulletPool = SpawnPool.Create(pPrefab, sPoolName, true);
			
			if(m_pBulletPool == null)
			{
				Debug.LogError(GetBaseEnemy().GetUnityType().ToString()+"BulletPool wasn't created..");
			}
				
			if(pPoolEntity)
			{
				m_pBulletPool.transform.parent = pPoolEntity.transform;
			
				m_pBulletPool.transform.localPosition = new Vector3(0,0,0);
			}
		}
		
		return m_pBulletPool;
	}
	
	public override void OnAnimAttack(int iCombo)
	{
		base.OnAnimAttack(iCombo);
		
        SpawnPool pBulletPool = GetBulletPool();

		if( GetBaseEnemy().TargetUnity && pBulletPool )
		{
            // One bullet per shoot position; with no positions nothing is fired, yet the range
            // sound below still plays.
            for (int i = 0; i < m_shootPositions.Length; i++)
            {
                DirectShootBullet pBullet = pBulletPool.Spawn<DirectShootBullet>();
                if (pBullet)
                {
                    if (m_shotEffectParticlePool != null && m_shootPositions[i] != null)
                    {
                        m_shotEffectParticlePool.Spawn<ParticlePoolObject>(m_shootPositions[i].position, Quaternion.identity);
                    }
                
                    UpgradeBullet(pBullet);
                    pBullet.StartShoot(this, GetBaseEnemy().TargetUnity);
                
                    // A null entry falls back to the enemy's own transform for both position and
                    // rotation.
                    Transform pRef = m_shootPositions[i] == null ? m_pBaseEnemy.GetTransform() : m_shootPositions[i];
                    pBullet.GetTransform().position = pRef.position;
                    pBullet.GetTransform().rotation = pRef.rotation;
                    // Turns the enemy to face the target, once for each bullet.
                    GetBaseEnemy().LookAtPoint(GetBaseEnemy().TargetUnity.GetTransform().position, true );
                }
            }
		
			GetBaseEnemy().PlaySound( ENEMIES_SOUND_LIST.RANGEATTACK );
		}
	}
	
	private void UpgradeBullet(DirectShootBullet bullet)
	{
		// Only when upgradable does the bullet's IUpgradable component get the enemy's level;
		// bullets without that component stay as spawned.
		if (m_IsUpgradable)
		{
			IUpgradable pUpgradableBullet = ((bullet.gameObject as GameObject).GetComponent(typeof(IUpgradable))) as IUpgradable;
			if( pUpgradableBullet != null )
			{
				pUpgradableBullet.Level = m_pBaseEnemy.GetLevel();
			}
		}
	}
	
	public void OnBulletHit(BaseBullet.BULLET_HIT_INFO hitInfo)
	{
		if(GetBaseEnemy() && hitInfo.m_pHitTarget)
		{
			// Damage is the enemy's current attack damage negated, with the enemy's position as
			// the hit point; a hit with no target leaves the bullet alone.
			GetBaseEnemy().ApplyDamage( hitInfo.m_pHitTarget, -GetBaseEnemy().GetCurrentAttackDamage(), GetBaseEnemy().GetTransform().position, DamageType.NORMAL,ATTACK_TYPE.BASIC_ATTACK );
		
			hitInfo.m_pBullet.Despawn();
			GetBaseEnemy().PlaySound( ENEMIES_SOUND_LIST.RANGEATTACK_IMPACT );
		}
	}
	
	public void ScanModel()
	{
		if(Application.isEditor == false)
			return;
		
		List<Transform> shootPos = new List<Transform>();
		
		// Includes inactive children and this object's own transform. Names are lowercased, so
		// "ShootPos_L" matches while "Muzzle" does not, and the result replaces the whole array.
		var vTransforms = gameObject.GetComponentsInChildren<Transform>(true);
		for(int i=0;i<vTransforms.Length;i++)
		{
			string sTransfom = vTransforms[i].name.ToLower();
			if(sTransfom.Contains("shoot") && sTransfom.Contains("pos"))
			{
				shootPos.Add( vTransforms[i] );
			}
		}
		
		m_shootPositions = shootPos.ToArray();
	}
}

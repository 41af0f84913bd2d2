/*
 * Runs a ranged hero's normal attack. When OnAnimAttackTriggered is called and the target is in
 * range, one bullet is fired from each shoot position, and only the first is counted as real.
 * CreatePools builds the bullet and impact pools when they are missing, and Initialize selects the
 * bullet pool through GetNormalBulletPool, which falls back to a lookup by name. ScanModel runs in
 * the editor only and fills the shoot positions and hands from child names, and the hands feed
 * GetHandsCenter.
 */
using UnityEngine;
using System.Collections.Generic;

public class Sticks : BaseHero
{
	/////////////////////////////////
	////			Consts		/////
	private const string FX_NORMAL_SHOOT_PROJECTILE = "SticksNormalBullet";
	private const string FX_NORMAL_SHOOT_IMPACT 	= "Hero05/FX_Hero_05_Attack1_Impact";
	private const string FX_NORMAL_SHOOT_ACTIVATION = "FX_Hero_05_Attack1_Activation";
	
	/////////////////////////////
	////			Vars		/////
	[SerializeField] protected Transform[] m_vShootPositions;
	[SerializeField] protected Transform[] m_vHands;
	
	
	/////////////////////////////
	////		Functions		/////
	public override void Initialize()
	{
		base.Initialize();
		
		
		// Runs after base.Initialize, and takes the pool from the field or, if that is still null,
		// from PoolManager by name.
		SetCurrentBulletPool(GetNormalBulletPool());
	}
	
	public override void CreatePools()
	{
		base.CreatePools();
		
		// Only this instance's field is checked here, while the impact pool below is checked by
		// name in PoolManager.
		if(m_normalBulletPool == null)
		{
			GameObject pNormalBullet = ResourceDefs.GetBulletPrefab(FX_NORMAL_SHOOT_PROJECTILE);
			
			m_normalBulletPool 			= SpawnPool.Create(pNormalBullet,"SticksNormalBulletPool",true,3,0);
			m_normalBulletPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}
		
		if(PoolManager.GetInstance().GetPool<SpawnPool>(FX_NORMAL_SHOOT_IMPACT+"Pool") == null)
		{
			GameObject pFxImpact = ResourceDefs.GetParticlesPrefab(FX_NORMAL_SHOOT_IMPACT);
			SpawnPool pFxImpactPool = SpawnPool.Create(pFxImpact,FX_NORMAL_SHOOT_IMPACT+"Pool",true,3,0);
			pFxImpactPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}
	}
	
	public override void OnAnimAttackTriggered ()
	{
		if(m_vShootPositions == null) return;
		
		// All of these checks must pass before base.OnAnimAttackTriggered runs, and otherwise the
		// call does nothing.
		if(GetTarget() && IsInAttackRange(GetTarget()) && GetCurrentBulletPool())
		{
			base.OnAnimAttackTriggered ();
			
			
			// The first bullet spawned is real and the rest are marked fake, so OnBulletHit plays
			// the impact sound once per volley. Example with two shoot positions: the bullet from
			// index 0 is real and the one from index 1 is fake. If index 0 is null or fails to
			// spawn, the bullet from index 1 becomes the real one.
			bool bFirst = true;
			for(int i=0;i<m_vShootPositions.Length;++i)
			{
				Transform tShootPosition = m_vShootPositions[i];
				DirectShootBullet pBullet = ShootBullet(tShootPosition);
				if(pBullet != null)
				{
					if(bFirst)
					{
						bFirst = false;
					}else
					{
						pBullet.SetFakeBullet(true);
					}
				}
			}
			
			VelsaniaAudioList.GetInstance().Play("sticks-hero-rangeattack1");
			LookAtPoint(GetTarget().GetTransform().position, true);
		}
	}
	
	protected DirectShootBullet ShootBullet(Transform tShootPosition)
	{
		DirectShootBullet pBullet = null;
		
		if(tShootPosition != null)
		{
			BaseUnity pTarget = GetTarget();
			
			if(pTarget != null)
			{
				// The caller has already checked that the current pool is non-null.
				pBullet = GetCurrentBulletPool().Spawn<DirectShootBullet>();
				if(pBullet != null)
				{
					pBullet.Initialize(this,pTarget,tShootPosition.position,GetCurrentAttackDamage(),0);
					
					pBullet.StartShoot(this,pTarget,null);
					// The position is set again after StartShoot so the bullet leaves from the
					// shoot dummy.
					pBullet.GetTransform().position = tShootPosition.position;
				}
			}
		}
		
		return pBullet;
	}
	
	public override void OnBulletHit(BaseBullet.BULLET_HIT_INFO hitInfo)
	{
		if(hitInfo.m_pHitTarget != null && hitInfo.m_pBullet != null && !hitInfo.m_pBullet.IsFakeBullet())
		{
			PlaySound(ENEMIES_SOUND_LIST.RANGEATTACK_IMPACT);
		}
	}
	
	public override Vector3 GetAttackPosition()
	{
		if(m_vShootPositions != null && m_vShootPositions.Length > 0 && m_vShootPositions[0] != null)
		{
			return m_vShootPositions[0].position;
		}
		
		return Vector3.zero;
	}
	
	public override SpawnPool GetNormalBulletPool()
	{
		if(m_normalBulletPool == null)
		{
			m_normalBulletPool = PoolManager.GetInstance().GetPool<SpawnPool>("SticksNormalBulletPool");
		}
		
		return m_normalBulletPool;
	}
	
	public override void ScanModel ()
	{
		// In builds this returns at once, so the serialized arrays are kept as saved.
		if(!Application.isEditor) return;
		
		base.ScanModel ();
		
		Transform[] vChilds = gameObject.GetComponentsInChildren<Transform>(true);
		
		List<Transform> vHandsList = new List<Transform>(2);
		List<Transform> vShootPositionList = new List<Transform>(2);
		for(int i=0;i<vChilds.Length;++i)
		{
			Transform tChild = vChilds[i];
			string strLowerName = tChild.name.ToLower();
			// Matches names containing both "shoot" and "pos" in any case, such as "ShootPos_01".
			// A name that also contains "hand" goes into both lists.
			if(strLowerName.Contains("shoot") && strLowerName.Contains("pos"))
			{
				vShootPositionList.Add(tChild);
			}
			
			if(strLowerName.Contains("hand"))
			{
				vHandsList.Add(tChild);
			}
		}
		
		// Sorting by name puts "_01" before "_02", so GetAttackPosition uses the first name in
		// that order.
		vShootPositionList.Sort( (x,y) => 
			{ 
			return x.name.CompareTo(y.name); 
			}
			);
		
		m_vShootPositions = vShootPositionList.ToArray();
		m_vHands = vHandsList.ToArray();
		m_attackPosition = null;
	}
	
	public Vector3 GetHandsCenter()
	{
		if(m_vHands != null && m_vHands.Length > 0)
		{
			// A null hand leaves Vector3.zero in its slot, and that value is still passed to
			// Vector3Center.
			Vector3[] vPositions = new Vector3[m_vHands.Length];
			
			for(int i=0;i<m_vHands.Length;++i)
			{
				if(m_vHands[i] != null)
				{
					vPositions[i] = m_vHands[i].position;
				}
			}
			
			Vector3 m_centerPos = UtilityScript.Vector3Center(vPositions);
			return m_centerPos;
		}
		
		return Vector3.zero;
	}
	
	public Transform[] GetHands()
	{
		return m_vHands;
	}
}

/*
 * Flies a pooled bomb along a ballistic arc from a start point to a target point, then detonates
 * it one or more times before returning it to its pool. Initialize must run first: it sets the
 * start, the displacement, the flight time and the launch speeds, and Update reads them each frame
 * until the flight time is used up. After landing, Update drives the detonation sequence through
 * Explode. Explode damages enemy units inside a sphere and fires the hit handlers. Despawn ends
 * the bomb once the set number of explosions is reached.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BombScript : BaseMonoBehaviour, IPoolObject
{
	private BaseUnity m_pOwner;
	
	public float m_damage;
	public float m_damageRadius;
	public float m_splashDamagePercentual;
	
	public float velocityX;
	public float velocityY;
	public float velocityZ;
	public float m_travelTime;
	
	private float m_currentTravelTime;
	private float m_pGravity;
	private float initialY;
	private float initialX;
	private float initialZ;
	private float finalX;
	private float finalY;
	private float finalZ;
	private float lastX;
	private float lastY;
	private float lastZ;
	
	public float m_number;
	
	public int m_explosionCount;
	public int m_numberOfExplosions;
	private float m_explosionsInterval;
	private float m_currentExplosionsTime;
	
	private SpawnPool m_explosionPool;
	private SpawnPool m_explosionLoopPool;
	
	private bool m_isEnable;
	
	private List<BaseUnity> m_enemiesAffected;
	
	private System.Action m_delOnFinish;
	private System.Action m_delOnHit;
	
	private IPool m_pool;
	public float launchAngle = 45f;

	/// <summary>
	/// pOwner must not be null, because its position sets the flight time here and its team filters
	/// targets in Explode. Every field is reset, so a bomb reused from the pool starts fresh,
	/// except for hit handlers added earlier.
	/// </summary>
	public void Initialize(BaseUnity pOwner, Vector3 pStartPosition, Vector3 pDestiny, float pRadius, float pDamage, int pNumberOfExplosions, float pSplashPercentual)
	{
		m_isEnable = true;
		m_pOwner = pOwner;
		m_damageRadius = pRadius;
		
		m_damage 		= pDamage;
		m_splashDamagePercentual = pSplashPercentual;
		m_numberOfExplosions = pNumberOfExplosions;
		
		GetTransform().position = pStartPosition;
		
		m_enemiesAffected = new List<BaseUnity>();
		
		m_pGravity 			= 9.8f;
		m_currentTravelTime = 0;
		m_explosionCount = 0;
		m_explosionsInterval = 1;
		// Starting the timer at the interval makes the first explosion fire on the landing frame,
		// not one interval later.
		m_currentExplosionsTime = m_explosionsInterval;
		
		lastX = 0;
		lastY = 0;
		lastZ = 0;
			
		initialX = GetTransform().position.x;
		initialY = GetTransform().position.y;
		initialZ = GetTransform().position.z;
		
		// These are displacements from the start, not absolute coordinates, matching the
		// start-relative offsets Update builds.
		finalX = pDestiny.x - initialX;
		finalY = pDestiny.y - initialY;
		finalZ = pDestiny.z - initialZ;
		
		// Flight time is the distance from the owner's position, not from the start position,
		// divided by m_number.
		m_travelTime 		=  Vector3.Distance(pOwner.GetTransform().position, pDestiny)/ m_number;
		// Launch speeds are solved so the arc lands exactly on the displacement at t = T. Example
		// at 45°, T = 2, dx = 10, dy = 0: velocityX = 10 / (2·0.707) ≈ 7.07, and velocityY = (0 +
		// 0.5·9.8·4) / (2·0.707) ≈ 13.86, so y(2) = 13.86·2·0.707 − 19.6 ≈ 0.
		velocityX 			=  finalX / (m_travelTime * Mathf.Cos(launchAngle* Mathf.Deg2Rad));

		// Adding 0.5·g·T² cancels the gravity drop that Update subtracts, so the height at T
		// equals finalY.
		velocityY 			= (finalY + 0.5f * m_pGravity * m_travelTime*m_travelTime)/(m_travelTime * Mathf.Sin(launchAngle * Mathf.Deg2Rad));
		
		velocityZ 			= finalZ / (m_travelTime * Mathf.Cos(launchAngle * Mathf.Deg2Rad));
	}

	private void Update ()
	{
		if(!m_isEnable) return;
		
		// Flight ends once the accumulated time reaches m_travelTime, and the last step can pass T
		// by part of a frame.
		if(m_currentTravelTime >= m_travelTime)
		{
			// Example with three explosions: one on landing, one about a second later, one about
			// two seconds later, and the next frame despawns the bomb. With zero explosions the
			// bomb despawns on landing with no effects or damage.
			if(m_explosionCount < m_numberOfExplosions)
			{
				// The count is zero only on the landing frame, because that frame's Explode
				// increments it, so the effects spawn once.
				if(m_explosionCount == 0)
				{
					Vector3 vFxPos = GetTransform().position;
					
					if(GetExplosionLoopPool())
					{
						ParticlePoolObject pFx = GetExplosionLoopPool().Spawn<ParticlePoolObject>(vFxPos,Quaternion.identity);
						if(pFx != null)
						{
							// The loop effect lasts one second per explosion plus three, since the
							// interval is fixed at one second.
							pFx.SetLifeTime(m_numberOfExplosions + 3f);
							pFx.SetSize(m_damageRadius);
						}
					}
					
					ParticlePoolObject pFxSingle = GetExplosionPool().Spawn<ParticlePoolObject>(vFxPos,Quaternion.identity);
					if(pFxSingle != null)
					{
						pFxSingle.SetSize(m_damageRadius);
					}
				}
				
				if(m_currentExplosionsTime >= m_explosionsInterval)
				{
					Explode();
				}else
				{
					// Time builds up only on frames that don't explode, and Explode sets it back
					// to zero.
					m_currentExplosionsTime += Time.deltaTime;
				}
					
			}else
			{
				m_isEnable = false;
				Despawn();
			}
			
		}else
		{
			
			m_currentTravelTime += Time.deltaTime;
			
			
			// Offset from the start at the current time, from the projectile equations whose
			// speeds Initialize solved.
			Vector3 vNewPosition = new Vector3();
			vNewPosition.x = velocityX * m_currentTravelTime 									* 	Mathf.Cos(Mathf.Deg2Rad * launchAngle);
			vNewPosition.y = (velocityY * m_currentTravelTime  * Mathf.Sin(Mathf.Deg2Rad * launchAngle) 		- 	0.5f * m_pGravity * m_currentTravelTime * m_currentTravelTime);
			vNewPosition.z = velocityZ * m_currentTravelTime 									* 	Mathf.Cos(Mathf.Deg2Rad * launchAngle);
			
			// Only the change since the previous frame is applied, so the transform moves relative
			// to where it is now. lastX to lastZ hold the previous offset and start at zero.
			float fDeltaX = (vNewPosition.x - lastX );
			float fDeltaY = (vNewPosition.y - lastY );
			float fDeltaZ = (vNewPosition.z - lastZ );
	
			GetTransform().position += new Vector3(fDeltaX, fDeltaY, fDeltaZ);
			
			lastX = vNewPosition.x;
			lastY = vNewPosition.y;
			lastZ = vNewPosition.z;
		}
	}
	
	/// <summary>
	/// A unit takes damage when a collider in the sphere has a BaseUnity on another team that is
	/// not an IIndestructibleBuilding. The first explosion uses m_damage with THROW added to MAGIC,
	/// and later ones use m_splashDamagePercentual as MAGIC only. Both are passed to ApplyDamage
	/// negated. Each damaged unit is recorded and fires the hit handlers once.
	/// </summary>
	void Explode()
	{
		Collider[] hits = Physics.OverlapSphere(GetTransform().position,m_damageRadius);	
		
		for (int i = 0; i < hits.Length; i++)
		{
			BaseUnity pContact =  hits[i].transform.GetComponent<BaseUnity>();
			
			if(pContact &&	pContact.GetUnityTeam() != m_pOwner.GetUnityTeam() && !(pContact is IIndestructibleBuilding))
			{
				float fDamage;
				DamageType eDamageType = DamageType.MAGIC;
				
				if(m_explosionCount > 0)
				{
					fDamage = -m_splashDamagePercentual;
				}else
				{
					fDamage = -m_damage;
					eDamageType |= DamageType.THROW;
				}
				
				m_pOwner.ApplyDamage(pContact,fDamage,pContact.GetTransform().position,eDamageType,ATTACK_TYPE.SKILL_ATTACK);
				m_enemiesAffected.Add(pContact);
				ExecuteOnHitDelegate();
			}
		}
		
		m_explosionCount++;
		m_currentExplosionsTime = 0;
	}
	
	/// <summary>
	/// Handlers are combined with +=, and nothing in this class removes them.
	/// </summary>
	public void AddOnHitDelegate(System.Action delOnHit)
	{
		m_delOnHit += delOnHit;
	}
	
	protected void ExecuteOnHitDelegate()
	{
		if(m_delOnHit != null)
		{
			m_delOnHit();
		}
	}
	
	/// <summary>
	/// The pool is looked up on first use and then kept in this instance's field across pooled
	/// reuse.
	/// </summary>
	public SpawnPool GetExplosionPool()
	{
		if(m_explosionPool == null)
		{
			m_explosionPool = DorvenexPools.GetPoolParticle("FX_GrenadeExplosion");
		}
		
		return m_explosionPool;
	}
	
	public SpawnPool GetExplosionLoopPool()
	{
		if(m_explosionLoopPool == null)
		{
			m_explosionLoopPool = DorvenexPools.GetPoolParticle("FX_GrenadeExplosionLoop");
		}
		
		return m_explosionLoopPool;
	}
	
	public virtual void OnSpawn(){}
	public virtual void OnDespawn(){}
	public virtual void OnDespawnIn(float fTime){}
	
	public IPool PoolOwner 
	{
		get
		{
			return m_pool;
		}
		set
		{
			m_pool = value;
		}
	}
	
	/// <summary>
	/// Hands the object back to its owning pool when one was assigned, and destroys it otherwise.
	/// </summary>
	public void Despawn ()
	{
		if(PoolOwner != null)
		{
			PoolOwner.Despawn(gameObject);
		}else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}

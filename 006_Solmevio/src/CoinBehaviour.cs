/*
 * Pooled currency pickup. SpawnCoin finds or creates the coin pool, spawns a coin and initializes
 * it with the dropping team and a random value. A player of another team who enters the trigger
 * claims the coin, and Update then moves it toward that player every frame. On arrival the value
 * is paid, and the coin goes back to its pool through OnFinish. An unclaimed coin takes the same
 * OnFinish path after five seconds.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class CoinBehaviour : MonoBehaviour, IPoolObject
{
	public CoinBehaviour()
	{

	}

	////////////////////////////////////////////////////////////////////////
	/// Funcoes Padroes
	////////////////////////////////////////////////////////////////////////
	public void Initialize(TeamType eDroppedTeam, int iCoinValue)
	{
		// Reset on every spawn because a pooled instance keeps the field values from its last use.
		m_bUsed			= false;
		m_eDroppedTeam	= eDroppedTeam;
		m_iCoinValue	= iCoinValue;

		m_pTrigger	= gameObject.GetComponent<SphereCollider>();
		m_pTrigger.isTrigger = true;

		// Players already within the radius at spawn are passed to OnTriggerEnter by hand; m_bUsed
		// keeps a later real trigger event from claiming the coin a second time.
		CheckOnSpawn();

		// Expiry timer, cancelled by name in OnUnityGetCoin and OnFinish.
		Invoke("OnFinish", 5.0f);
	}

	public void CheckOnSpawn()
	{
		System.Collections.Generic.List<BaseUnity>	pUnits = GameWorld.GetUnitsManager().GetPlayer();
		for (int i = 0; i < pUnits.Count; i++)
		{
			// Compares against the collider's radius as set, without the transform's scale.
			if (Vector3.Distance(transform.position, pUnits[i].GetTransform().position) < m_pTrigger.radius)
				OnTriggerEnter(pUnits[i].collider);
		}
	}

	void OnTriggerEnter(Collider pOther)
	{
		if (m_bUsed)
			return;

		BaseUnity	pUnity = pOther.transform.GetComponent<BaseUnity>();
		if (pUnity && pUnity.GetUnityType() == UnityType.Player)
		{
			// A player on the team that dropped the coin cannot pick it up.
			if (!pUnity.IsSameTeam(m_eDroppedTeam))
			{
				OnUnityEnterTrigger(pUnity);
				m_bUsed = true;
			}
		}
	}

	void Update()
	{
		if (m_bUsed)
		{
			// Needs the transform cached by OnSpawn; OnFinish clears it, which stops movement once
			// the coin is despawned.
			if (m_pTargetTransform && m_pTransform)
			{
				float	fDist = Vector3.Distance(m_pTransform.position, m_pTargetTransform.position);
				// MoveTowards moves at most 1 unit per frame, not scaled by time. For a still
				// target 5 units away the distance goes 4, 3, 2, 1, 0, and the coin pays out on
				// the sixth frame, because exactly 1 is not under 1.
				if (fDist < 1.0f)
				{
					OnUnityGetCoin();
				}
				else
				{
					m_pTransform.position = Vector3.MoveTowards(m_pTransform.position, m_pTargetTransform.position, 1.0f);
				}
			}
		}
	}

	/////////////////////////////////////////////////////////////////////////
	/// EFFECTS
	/////////////////////////////////////////////////////////////////////////
	public void Blink()
	{
		if (m_bUsed)
			return;

		// Fades toward alpha 0 over one second; skipped once the coin has been claimed.
		iTween.FadeTo(gameObject, 0, 1.0f);
	}

	/////////////////////////////////////////////////////////////////////////
	/// UNITY CALLBACK
	/////////////////////////////////////////////////////////////////////////
	public void OnUnityEnterTrigger(BaseUnity pUnity)
	{
		m_pTarget			= pUnity;
		m_pTargetTransform	= pUnity.transform;
	}

	public void OnUnityGetCoin()
	{
		VelsaniaAudioList.GetInstance().Play("GettingThorium", 0.0f, null);
	
		// The currency paid is the value given to the coin in Initialize.
		int iValue = m_iCoinValue;
		Player.EarnThorium(iValue);

		// Cancelled before OnFinish so the pending timer cannot despawn the coin again after it is
		// back in the pool.
		CancelInvoke("OnFinish");
		OnFinish();
	}

	public void OnFinish()
	{
		CancelInvoke("OnFinish");
		// Uses the pool assigned through PoolOwner, so this works only for a coin spawned from a
		// pool.
		m_pool.Despawn(gameObject);

		m_pTransform		= null;
		m_pTransform		= null;
		m_pTarget			= null;
		m_bUsed				= false;
	}

	////////////////////////////////////////////////////////////////////////
	/// Helpers
	////////////////////////////////////////////////////////////////////////
	public static void SpawnCoin(TeamType	eDroppedTeam, Vector3 pPos)
	{
		GameObject	pCoinGO	= Resources.Load("Prefabs/Props/ThoriumCoin") as GameObject;
		SpawnPool	pPool	= PoolManager.Pools.GetPool<SpawnPool>(pCoinGO.name + "Pool");
		if (pPool == null)
			pPool = SpawnPool.Create(pCoinGO);
		// The pool is looked up by the prefab name plus Pool and is created on first use.
		// Random.Range with int arguments excludes the upper bound, so coin values run from 5 to
		// 14.
		pPool.Spawn<CoinBehaviour>(pPos, Quaternion.identity).Initialize(eDroppedTeam, UnityEngine.Random.Range(5, 15));
	}


	////////////////////////////////////////////////////////////////////////
	/// IPoolObject
	////////////////////////////////////////////////////////////////////////
	public void OnSpawn()
	{
		// Cached here because Update needs it and OnFinish sets it to null on every despawn.
		m_pTransform		= transform;
	}
	public void OnDespawn(){}
	public void OnDespawnIn(float fTime){}

	public IPool PoolOwner
	{
		get{
			return m_pool;
		}
		set{
			m_pool = value;
		}
	}

	////////////////////////////////////////////////////////////////////////
	/// Membros Internos
	////////////////////////////////////////////////////////////////////////
	public TeamType  		 	m_eDroppedTeam;
	bool	 				 	m_bUsed = false;
	int							m_iCoinValue = 0;
	Transform					m_pTransform;
	BaseUnity					m_pTarget;
	Transform					m_pTargetTransform;
	SphereCollider	 			m_pTrigger;
	IPool						m_pool		= null;
}

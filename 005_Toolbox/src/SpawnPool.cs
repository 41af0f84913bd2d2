using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every instance it creates in m_lInstances. An instance counts as available while it is
/// inactive (activeSelf false): Spawn activates it and Despawn deactivates it.
/// </summary>
[AddComponentMenu("Velsania/Pool Manager/Spawn Pool")]
public class SpawnPool : MonoBehaviour, IPool
{
	public string m_PoolName;

	protected bool m_bStarted;

	public bool m_PreloadInstances = true;

	public int m_PreloadAmount;
	public int m_AllocSize = 1;
	public int m_LimitInstances;

	public bool m_Persistent;

	[SerializeField]
	protected GameObject m_Prefab;
	public bool m_DisablePrefab;

	/// <summary>
	/// Cached value. It is only valid after RecalcCounters, which recounts whenever m_bChanged is
	/// set, so every change to the list or to an instance's active state must set m_bChanged.
	/// </summary>
	protected int m_iAvailableCount;

	private int m_iTotalCount;

	protected readonly List<GameObject> m_lInstances = new List<GameObject>();

	// Counts spawns per instance so a delayed despawn only applies to the spawn it was issued for.
	private readonly Dictionary<GameObject, int> m_dSpawnIds = new Dictionary<GameObject, int>();

	protected PoolManager.ACTION_FLAG m_actionFlags;

	protected bool m_bChanged;

	protected bool m_bPrefabHasPoolObject;
	protected Transform m_tTransform;

	public int AvailableCount
	{
		get
		{
			RecalcCounters();
			return m_iAvailableCount;
		}
	}

	public int ActiveCount
	{
		get
		{
			RecalcCounters();
			return Count - m_iAvailableCount;
		}
	}

	public int Count
	{
		get
		{
			return m_lInstances.Count;
		}
	}

	protected virtual void Awake()
	{
		if (m_DisablePrefab && m_Prefab != null)
		{
			m_Prefab.gameObject.SetActive(false);
		}
	}

	public virtual void Start()
	{
		// Most public methods call Start() first, so a pool used before Unity's own Start still
		// registers and initializes. The flag keeps that to one run.
		if (m_bStarted) { return; }
		m_bStarted = true;

		//check if alloc size is less then 1
		m_AllocSize = Mathf.Max(m_AllocSize, 1);

		// If the manager refuses the pool, its whole GameObject is destroyed and nothing below
		// runs.
		if (PoolManager.GetInstance().Add(this))
		{
			if (m_Persistent)
			{
				// DontDestroyOnLoad only applies to root objects, so the pool is detached first.
				transform.parent = null;
				DontDestroyOnLoad(gameObject);
				DontDestroyOnLoad(this);
			}
		}
		else
		{
			Destroy(gameObject);
			return;
		}

		if (m_Prefab)
		{
			// Cached once so GetPoolObject can skip GetComponent for prefabs without IPoolObject.
			// Instances are assumed to have the same components as the prefab.
			if (m_Prefab.GetComponent(typeof(IPoolObject)) != null)
			{
				m_bPrefabHasPoolObject = true;
			}
			else
			{
				m_bPrefabHasPoolObject = false;
			}
		}

		if (m_PreloadInstances)
		{
			InitPreload();
		}
	}

	protected virtual void OnDestroy()
	{
		Clear(false);
		if (PoolManager.GetInstance() != null)
		{
			PoolManager.GetInstance().Remove(this);
		}

		m_lInstances.Clear();
	}

	public GameObject GetPrefab()
	{
		return m_Prefab;
	}

	/// <summary> Initiate preloading of instances, if enabled. </summary>
	protected virtual void InitPreload()
	{
		if (m_Prefab != null)
		{
			// Starts at Count, so this only tops up. For example, 3 existing and m_PreloadAmount 5
			// creates 2.
			for (int i = Count; i < m_PreloadAmount; i++)
			{
				if (IsFull()) { break; }
				CreateInstance();
			}
		}
	}

	/// <summary>
	/// An empty or whitespace pool name falls back to the GameObject's name.
	/// </summary>
	public string GetName()
	{
		//because of lazy instantiatoinal, pool name can be unknow
		//return pool name or GameObject.Name
		return m_PoolName.Trim().Equals(string.Empty) ? name : m_PoolName;
	}

	/// <summary>
	/// Raising the limit may preload more instances. Lowering it never removes existing ones.
	/// </summary>
	public void ChangeLimit(int iNewLimit)
	{
		m_LimitInstances = iNewLimit;
		if (m_PreloadInstances)
		{
			InitPreload();
		}
	}

	/// <summary>
	/// Returns null when the limit is reached and nothing is inactive. Otherwise it returns the
	/// first inactive instance or grows the pool by m_AllocSize, returning the first new one; the
	/// rest stay inactive. For example, m_AllocSize 4, limit 10 and Count 8 creates only 2.
	/// </summary>
	protected virtual GameObject GetFirstAvailable()
	{
		if (IsFull()) { return null; }

		GameObject result = null;

		for (int i = 0; i < m_lInstances.Count; i++)
		{
			result = m_lInstances[i];
			if (IsInstanceAvailable(result))
			{
				return result;
			}
		}

		// m_AllocSize is public and may have been changed since Start, so it is clamped again.
		m_AllocSize = Mathf.Max(m_AllocSize, 1);

		result = null;
		for (int i = 0; i < m_AllocSize; i++)
		{
			if (result == null)
			{
				result = CreateInstance();
			}
			else
			{
				CreateInstance();
			}

			if (HasLimit() && Count >= m_LimitInstances) { break; }
		}
		return result;
	}

	public virtual bool IsInstanceAvailable(GameObject instance)
	{
		return NotNullInstance(instance) && !instance.activeSelf;
	}

	/// <summary>
	/// Unity objects compare equal to null once destroyed. Flagging the change makes the next
	/// recount drop the entry from the list.
	/// </summary>
	protected bool NotNullInstance(GameObject instance)
	{
		if (instance == null)
		{
			m_bChanged = true;
			return false;
		}
		return true;
	}

	protected virtual bool IsInPool(GameObject instance)
	{
		if (instance == null)
		{
			return false;
		}

		return m_lInstances.Contains(instance);
	}

	protected bool HasLimit()
	{
		return m_LimitInstances > 0;
	}

	protected bool IsFull()
	{
		// Unlimited when m_LimitInstances is 0 or less. For example, limit 5 with 5 instances is
		// full only if all 5 are active.
		return HasLimit() && ((Count >= m_LimitInstances) && (AvailableCount == 0));
	}

	protected virtual bool IsFree()
	{
		// True once Count is at or below the preload amount.
		return Count <= m_PreloadAmount;
	}

	/// <summary>
	/// flags specifying action to be called to instances from manager update
	/// </summary>
	public PoolManager.ACTION_FLAG ActionFlag
	{
		get { return m_actionFlags; }
		set { m_actionFlags = value; }
	}

	/// <summary> Reset this pool. </summary>
	/// <param name="bMaintainSpawned">True - check if items are spawned.
	///							       False - kill all.</param>
	public void Reset(bool bMaintainSpawned = true)
	{
		Start();

		// Walks backwards because entries are removed during the loop. With bMaintainSpawned
		// false, every instance is destroyed. With true, only inactive ones are destroyed and
		// active ones are reparented and despawned. The pool is then topped up again.
		for (int i = Count - 1; i >= 0; i--)
		{
			GameObject instance = m_lInstances[i];
			if (NotNullInstance(instance))
			{
				if (bMaintainSpawned == false || (bMaintainSpawned && IsInstanceAvailable(instance)) )
				{
					m_lInstances.RemoveAt(i);
					RemoveInstance(instance);
				}
				else if (bMaintainSpawned)
				{
					ResetParent(instance);
					Despawn(instance);
				}
			}
		}

		InitPreload();
	}

	/// <summary> Works as Reset(), but only if instance is maintained. </summary>
	public void Clear(bool bMaintainSpawned = true)
	{
		Start();
		// Walks backwards because RemoveInstance shrinks the list.
		for (int i = Count - 1; i >= 0; i--)
		{
			GameObject instance = m_lInstances[i];
			if (NotNullInstance(instance))
			{
				bool bClear = true;
				if (bMaintainSpawned)
				{
					bClear = IsInstanceAvailable(instance);
				}
				if (bClear)
				{
					RemoveInstance(instance);
				}
			}
		}
	}

	/// <summary>
	/// Kill any available instances on or above the preload limit, leaving at
	/// least enough instances to reach that limit.  If the preload amount is
	/// zero, kill everything.
	/// Spawned instances are maintained by default.  If set to false, spawned
	/// instances will also be eliminated if necessary until the preload amount is reached.
	/// </summary>
	public void ClearExcess(bool bMaintainSpawned = true)
	{
		Start();
		if (IsFree()) { return; }

		// remove first from available instances
		for (int i = Count - 1; i >= 0; i--)
		{
			GameObject instance = m_lInstances[i];
			if (IsInstanceAvailable(instance))
			{
				RemoveInstance(instance);
				if (IsFree()) { break; }
			}
		}
		// if requested, remove also non-available instances
		if (bMaintainSpawned == false && IsFree() == false)
		{
			// Active instances are destroyed too until Count reaches the preload amount.
			for (int i = Count - 1; i >= 0; i--)
			{
				RemoveInstance(m_lInstances[i]);
				if (IsFree()) { break; }
			}
		}
	}

	public virtual void ResetParent(GameObject instance)
	{
		if (NotNullInstance(instance))
		{
			Transform tInstance = instance.transform;
			tInstance.parent = GetTransform();
		}
	}

	public bool IsStarted()
	{
		return m_bStarted;
	}

	/// <summary> Cache and return Transform </summary>
	public Transform GetTransform()
	{
		if (m_tTransform == null && gameObject != null)
		{
			m_tTransform = gameObject.transform;
		}
		return m_tTransform;
	}

	public virtual GameObject[] GetAllInstances()
	{
		Start();
		return m_lInstances.ToArray();
	}

	public virtual GameObject[] GetAllActiveInstances()
	{
		Start();

		// Returns null, not an empty array, when nothing is active.
		if (ActiveCount <= 0) { return null; }
		if (ActiveCount == Count) { return GetAllInstances(); }

		GameObject[] aInstances = new GameObject[ActiveCount];

		GameObject instance;
		int iCur = 0;
		for (int i = 0; i < m_lInstances.Count; i++)
		{
			instance = m_lInstances[i];
			if (NotNullInstance(instance) && !IsInstanceAvailable(instance))
			{
				aInstances[iCur++] = instance;
			}
		}

		return aInstances;
	}

	public virtual T[] GetAllActiveInstances<T>()
		where T : Component
	{
		Start();

		if (ActiveCount <= 0) { return null; }
		//type not found on prefab
		if (m_Prefab.GetComponent<T>() == null) { return null; }

		T[] aInstances = new T[ActiveCount];

		GameObject instance;
		int iCur = 0;
		for (int i = 0; i < m_lInstances.Count; i++)
		{
			instance = m_lInstances[i];
			if (NotNullInstance(instance) && !IsInstanceAvailable(instance))
			{
				aInstances[iCur++] = instance.GetComponent<T>();
			}
		}

		return aInstances;
	}

	/// <summary> Get an instance. </summary>
	/// <param name="vInitPos">Pass initial position.</param>
	/// <param name="qRotation">Pass initial rotation.</param>
	/// <param name="pParent">Pass parent - will be resumed right after init.</param>
	public GameObject Spawn(Vector3? vInitPos = null,
									Quaternion? qRotation = null,
									Transform pParent = null)
	{
		Start();

		GameObject result = GetFirstAvailable();

		if (NotNullInstance(result))
		{
			// Position and rotation are local to the instance's current parent and are set before
			// activation. A later reparent to pParent keeps the world pose.
			if (vInitPos != null || qRotation != null)
			{
				Transform t = result.transform;

				if (vInitPos != null)
				{
					t.localPosition = vInitPos.Value;
				}
				if (qRotation != null)
				{
					t.localRotation = qRotation.Value;
				}
			}

			InitSpawn(result);
			m_dSpawnIds[result] = GetSpawnId(result) + 1;

			// Activation changed availability, so the counters must be recounted.
			m_bChanged = true;

			if (pParent != null)
			{
				result.transform.parent = pParent;
			}

			OnSpawn(result);
		}

		return result;
	}

	/// <summary> Get an instance - overload to get the right component. </summary>
	/// <param name="vInitPos">Pass initial position.</param>
	/// <param name="qRotation">Pass initial rotation.</param>
	/// <param name="pParent">Pass parent - will be resumed right after init.</param>
	public T Spawn<T>(Vector3? vInitPos = null,
					  Quaternion? qRotation = null,
					  Transform pParent = null)
	where T : Component
	{
		GameObject instance = Spawn(vInitPos, qRotation, pParent);
		if (instance != null)
		{
			return instance.GetComponent<T>();
		}
		return null;
	}

	/// <summary> init just spawned instance </summary>
	protected virtual void InitSpawn(GameObject instance)
	{
		instance.SetActive(true);
	}

	/// <summary> Create new instance that is added to count. </summary>
	public virtual GameObject CreateInstance()
	{
		Start();

		if (m_Prefab == null)
		{
			Debug.LogWarning(name + " needs a valid prefab reference!", gameObject);
			return null;
		}

		// Counts every instance ever created. It is never decreased when instances are removed.
		m_iTotalCount += 1;

		GameObject instance = (GameObject)Instantiate(m_Prefab);
		// PoolOwner is assigned while the new instance is still active.
		OnCreate(instance);

		//despawn for the first time
		CompleteDespawn(instance);

		ResetParent(instance);

		m_lInstances.Add(instance);
		m_bChanged = true;

		return instance;
	}

	public virtual void RemoveInstance(GameObject instance)
	{
		// The list entry goes at once. Unity defers the Destroy itself to the end of the frame.
		m_lInstances.Remove(instance);
		m_dSpawnIds.Remove(instance);
		Destroy(instance);
		m_bChanged = true;
	}

	//---- despawn overloads

	/// <summary> Returns a controlled object to the pool immediately. </summary>
	/// <param name="bResetParent">Reset parent to pool's transform.</param>
	public void Despawn(GameObject instance, bool bResetParent)
	{
		Start();
		if (MayDespawn(instance))
		{
			CompleteDespawn(instance);
			if (bResetParent)
			{
				ResetParent(instance);
			}

			OnDespawn(instance);
			m_bChanged = true;
		}
	}

	/// <summary> Returns a controlled object to the pool immediately. </summary>
	public virtual void Despawn(GameObject instance)
	{
		Despawn(instance, false);
	}

	/// <summary> Check if instance may be despawned. </summary>
	protected virtual bool MayDespawn(GameObject instance)
	{
		// Only active instances owned by this pool qualify, so a repeated despawn does nothing and
		// fires no second OnDespawn.
		return IsInPool(instance) && !IsInstanceAvailable(instance);
	}

	/// <summary> Finish instance despawn. </summary>
	protected virtual void CompleteDespawn(GameObject instance)
	{
		instance.SetActive(false);
	}

	/// <summary> Returns a controlled instance after a delay. </summary>
	/// <param name="fDelay">Delay time.</param>	
	/// <param name="bResetParent">Reset parent to pool's transform.</param>
	public void Despawn(GameObject instance, float fDelay, bool bResetParent)
	{
		// A delay of zero or less despawns at once. Otherwise the coroutine runs on this pool and
		// MayDespawn is checked only when the delay ends.
		if (fDelay > 0)
		{
			if (IsInPool(instance))
			{
				OnDespawnIn(instance, fDelay);
				StartCoroutine(DespawnAfter(instance, fDelay, bResetParent));
			}
		}
		else
		{
			Despawn(instance, bResetParent);
		}
	}

	/// <summary> Returns a controlled instance after a delay. </summary>
	public void Despawn(GameObject instance, float fDelay)
	{
		Despawn(instance, fDelay, false);
	}

	/// <summary> Helper IEnumerator for delayed despawn. </summary>
	protected virtual IEnumerator DespawnAfter(GameObject instance, float fDelay, bool bResetParent)
	{
		int iSpawnId = GetSpawnId(instance);
		yield return new WaitForSeconds(fDelay);
		if (GetSpawnId(instance) == iSpawnId)
		{
			Despawn(instance, bResetParent);
		}
	}

	private int GetSpawnId(GameObject instance)
	{
		int iId;
		if (instance != null && m_dSpawnIds.TryGetValue(instance, out iId))
		{
			return iId;
		}
		return 0;
	}

	/// <summary> Kill all spawned instances. Call when level is loading to free object. </summary>
	public void DespawnAll()
	{
		GameObject instance;
		// Every instance is reparented to the pool, including ones that were already inactive.
		for (int i = 0; i < m_lInstances.Count; i++)
		{
			instance = m_lInstances[i];
			Despawn(instance);
			ResetParent(instance);
		}
	}

	/// <summary> DepawnAll wrapper to allow delayed despawn. </summary>
	public void DespawnAll(float fDelay)
	{
		Invoke("DespawnAll", fDelay);
	}

	//-- manager called stuff

	/// <summary> Calculates available count from instances. </summary>
	protected virtual void RecalcCounters()
	{
		// recalc counts, if pool changed
		if (m_bChanged)
		{
			m_bChanged = false;
			CalcAvailableCount();
		}
	}

	/// <summary> Calc available count from direct instances iteration. </summary>
	protected virtual void CalcAvailableCount()
	{
		m_iAvailableCount = 0;

		// Walks backwards so RemoveAt keeps the remaining indices valid. A destroyed entry is
		// dropped and not counted.
		for (int i = m_lInstances.Count - 1; i >= 0; i--)
		{
			GameObject instance = m_lInstances[i];
			if(instance == null)
			{
				m_lInstances.RemoveAt(i);
			}

			if (IsInstanceAvailable(instance))
			{
				m_iAvailableCount++;
			}
		}
	}

	/// <summary> Instance Event - OnSpawn </summary>
	protected virtual void OnSpawn(GameObject instance)
	{
		IPoolObject pPoolObject = GetPoolObject(instance);
		if (pPoolObject != null)
		{
			pPoolObject.OnSpawn();
		}
	}

	/// <summary> Instance Event - OnDespawn </summary>
	protected virtual void OnDespawn(GameObject instance)
	{
		IPoolObject pPoolObject = GetPoolObject(instance);
		if (pPoolObject != null)
		{
			pPoolObject.OnDespawn();
		}
	}

	/// <summary> Instance Event - OnDespawnIn </summary>
	protected virtual void OnDespawnIn(GameObject instance, float fTime)
	{
		IPoolObject pPoolObject = GetPoolObject(instance);
		if (pPoolObject != null)
		{
			pPoolObject.OnDespawnIn(fTime);
		}
	}

	/// <summary> Instance Event - OnCreate </summary>
	protected virtual void OnCreate(GameObject instance)
	{
		IPoolObject pPoolObject = GetPoolObject(instance);
		if (pPoolObject != null)
		{
			pPoolObject.PoolOwner = this;
		}
	}

	/// <summary>
	/// Relies on the flag set in Start from the prefab's components.
	/// </summary>
	protected virtual IPoolObject GetPoolObject(GameObject instance)
	{
		if (m_bPrefabHasPoolObject == false)
		{
			return null;
		}
		return (IPoolObject)instance.GetComponent(typeof(IPoolObject));
	}

	//--- static methods

	/// <summary>
	/// Static Pool Construction
	/// <param name="prefab">the base object for instances</param>
	/// <param name="sName">name of the pool - leave out to use prefab's name</param>
	/// <param name="destroyOnLoad">false keeps the pool across level loads</param>
	/// <param name="bReparent">true moves the prefab under the pool</param>
	/// </summary>
	public static T Create<T>(GameObject prefab,
							 string sName,
							 bool bPreload = true,
							 int iPreloadAmount = 0,
							 int iLimitInstances = 0,
							 bool destroyOnLoad = true,
							 bool bReparent = false)
		where T : SpawnPool
	{
		GameObject go = new GameObject(sName);
		T pPool = go.AddComponent<T>();
		pPool.m_Prefab = prefab;
		pPool.m_PoolName = sName;
		pPool.m_PreloadInstances = bPreload;
		pPool.m_PreloadAmount = iPreloadAmount;
		pPool.m_LimitInstances = iLimitInstances;
		pPool.m_Persistent = !destroyOnLoad;
		if (bReparent)
			prefab.transform.parent = go.transform;
		return pPool;
	}

	/// <summary> Static Pool Construction. </summary>
	public static SpawnPool Create(GameObject prefab,
							 string sName,
							 bool bPreload = true,
							 int iPreloadAmount = 0,
							 int iLimitInstances = 0)
	{
		return Create<SpawnPool>(prefab, sName, bPreload, iPreloadAmount, iLimitInstances);
	}

	/// <summary> Static Pool Construction. </summary>
	public static SpawnPool Create(GameObject prefab, int iPreloadAmount, int iLimitInstances)
	{
		// Preloading is on only for a positive amount. For example, a prefab named "Bullet" gives
		// the pool name "BulletPool".
		return Create(prefab, prefab.name + "Pool", iPreloadAmount > 0, iPreloadAmount, iLimitInstances);
	}

	/// <summary> Static Pool Construction. </summary>
	public static SpawnPool Create(GameObject prefab, int iPreloadAmount = 0)
	{
		// A limit of 0 means the pool is unlimited.
		return Create(prefab, prefab.name + "Pool", iPreloadAmount > 0, iPreloadAmount, 0);
	}
}

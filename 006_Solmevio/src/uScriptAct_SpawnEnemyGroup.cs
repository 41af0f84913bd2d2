/*
 * Holds the settings and state for spawning a group of enemies. In copies its parameters into
 * fields and turns the spawn GameObjects into positions. It then resets the counters, stamps the
 * start time and raises OnStartSpawn. The nested WaveEventArgs and the two delegates define the
 * handlers that the events use.
 */
using System;
using UnityEngine;

public class uScriptAct_SpawnEnemyGroup
{
	private float m_fSpawnAreaRange;

	private float m_fWaitTimeToStart;

	private float m_fSpawnInterval;

	private int m_iEnemyAmount;

	private string m_sSoundOnSpawn;

	private EnemyType m_eEnemy;

	private HeroType m_eHero;

	private Vector3[] m_vSpawnPositions;

	private TeamType m_eTeam;

	private GameObject m_sSpawnParticlePrefabObj;

	private GameObject m_SpawnParticleInstance;

	private float m_fLastSpawn;

	/// <summary>
	/// Reset to 0 by In.
	/// </summary>
	private int m_iEnemyCount;

	private bool m_bStarted;

	/// <summary>
	/// Taken from Time.time when In starts a group.
	/// </summary>
	private float m_fStartTime;

	/// <summary>
	/// True only for a positive wait; a wait of 0 gives false.
	/// </summary>
	private bool m_bShouldWait;

	/// <summary>
	/// Static, so one pool is shared by every instance.
	/// </summary>
	public static SpawnPool m_pSpawnEffectsPool;

	private static int iTest = 2;

	public event uScriptAct_SpawnEnemyGroup.uScriptEventHandler OnStartSpawn;
	
	public event uScriptAct_SpawnEnemyGroup.uScriptEventHandler OnFinishSpawn;
	
	public event uScriptAct_SpawnEnemyGroup.uScriptUnityEventHandler OnSpawnEnemy;

	public BaseEnemy QuickSpawn(EnemyType eEnemy, TeamType eTeam, HeroType eHero = HeroType.NOT_DEFINED, bool bNoSpawnSound = false, bool bInitialize = true)
	{
		new System.AccessViolationException("Deprecated Method. Please use UnitsFactory instead");
		return null;
	}

	/// <summary>
	/// Every entry of pSpawnPosition must be non-null. A null array leaves the previously stored
	/// positions in place. pCurrent is always returned as null.
	/// </summary>
	public void In(float fWaitTimeToStart, float fSpawnInterval, int iEnemyAmount, EnemyType eEnemy, HeroType eHero, GameObject[] pSpawnPosition, TeamType eTeam, float fSpawnAreaRange, string sOnSpawnSound, out BaseEnemy pCurrent)
	{
		new System.AccessViolationException("Deprecated Method. Please use UnitsFactory instead");
		this.m_fWaitTimeToStart = fWaitTimeToStart;
		this.m_iEnemyAmount = iEnemyAmount;
		this.m_fSpawnInterval = fSpawnInterval;
		this.m_sSoundOnSpawn = sOnSpawnSound;
		this.m_eEnemy = eEnemy;
		this.m_eHero = eHero;
		this.m_eTeam = eTeam;
		this.m_fSpawnAreaRange = fSpawnAreaRange;
		if (pSpawnPosition != null)
		{
			// Three spawn objects yield three positions in the same order, read once at this call.
			Vector3[] vectorList = new Vector3[pSpawnPosition.Length];
			for (int i = 0; i < pSpawnPosition.Length; i++)
			{
				vectorList[i] = pSpawnPosition[i].transform.position;
			}
			this.SetPositions(vectorList);
		}
		this.m_bStarted = true;
		this.m_iEnemyCount = 0;
		this.m_fLastSpawn = 0f;
		this.m_fStartTime = Time.time;
		this.m_bShouldWait = this.m_fWaitTimeToStart > 0f;
		pCurrent = null;
		// Raised only when there are subscribers, with null arguments.
		if (this.OnStartSpawn != null)
		{
			this.OnStartSpawn(this, null);
		}
		this.m_SpawnParticleInstance = null;
	}

	private void SetPositions(Vector3[] vPositionList)
	{
		// Also marks the group as started, so setting positions alone counts as starting.
		this.m_bStarted = true;
		this.m_vSpawnPositions = vPositionList;
	}

	public bool DoInterpolation(out BaseEnemy pCurrent, int? iLevel = null)
	{
		pCurrent = null;
		new System.AccessViolationException("Deprecated Method. Please use UnitsFactory instead");
		return false;
	}

	public void SpawnEnemy(out BaseEnemy pCurrent, int? iLevel = null)
	{
		pCurrent = null;
		new System.AccessViolationException("Deprecated Method. Please use UnitsFactory instead");
	}

	private BaseEnemy GetNewEnemy()
	{
		BaseEnemy pEnemy = null;
		string sPoolName = string.Empty;
		if (this.m_eEnemy == EnemyType.ENEMY_HERO)
		{
			sPoolName = string.Concat(new object[] {this.m_eEnemy, "_", this.m_eHero, "_Pool"});
		}
		else
		{
			sPoolName = this.m_eEnemy + "Pool";
		}
		if (sPoolName != string.Empty)
		{
			SpawnPool pool = PoolManager.GetInstance().GetPool<SpawnPool>(sPoolName);
			if (pool != null)
			{
				GameObject pSpawned = pool.Spawn();
				if (pSpawned != null)
				{
					pEnemy = pSpawned.GetComponentInChildren<BaseEnemy>();
				}
			}
		}
		return pEnemy;
	}

	/// <summary>
	/// Carries one spawned unit to OnSpawnEnemy handlers through a read-only property.
	/// </summary>
	public class WaveEventArgs : EventArgs
	{
		private BaseUnity m_GameObject;

		public WaveEventArgs(BaseUnity pUnity)
		{
			this.m_GameObject = pUnity;
		}

		public BaseUnity GameObject
		{
			get
			{
				return this.m_GameObject;
			}
		}
	}

	/// <summary>
	/// Signature for OnStartSpawn and OnFinishSpawn.
	/// </summary>
	public delegate void uScriptEventHandler(object sender, EventArgs args);

	/// <summary>
	/// Signature for OnSpawnEnemy, which passes a WaveEventArgs.
	/// </summary>
	public delegate void uScriptUnityEventHandler(object sender, uScriptAct_SpawnEnemyGroup.WaveEventArgs pWaveEventArgs);
}

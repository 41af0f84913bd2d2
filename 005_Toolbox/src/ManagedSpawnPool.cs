/*
 * Tracks, for each instance of this spawn pool, whether it is currently spawned and how many
 * despawns it has completed, keyed by Unity instance ID. The spawn and despawn callbacks update
 * that record, `IsInstanceAvailable` reads the spawned flag, and the delayed despawn compares
 * despawn counts so that a wait which outlives its spawn does not despawn a later spawn of the
 * same object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Velsania/Pool Manager/Managed Spawn Pool")]
public class ManagedSpawnPool : SpawnPool
{
	/// <summary>
	/// Per-instance record. `m_iSpawnCount` starts at -1 and is incremented on every completed
	/// despawn, so it acts as a generation number.
	/// </summary>
	protected class InstanceData {
		public bool m_bIsSpawned;
		public int m_iSpawnCount;
		
		public InstanceData() : this(false, -1) {}
		
		public InstanceData(bool bIsSpawned, int iSpawnCount) {
			m_bIsSpawned = bIsSpawned;
			m_iSpawnCount = iSpawnCount;
		}
	}
	
    /// <summary>
    /// Keyed by `GetInstanceID()`. Entries are created lazily by `GetInstanceData` and never
    /// removed here.
    /// </summary>
    protected Dictionary<int, InstanceData> m_lAvailable = new Dictionary<int, InstanceData>();
    #region MANAGED POOL METHODS
    public override bool IsInstanceAvailable(GameObject instance)
    {
		InstanceData data;
		// An instance with no record yet counts as unavailable, as does one whose flag says it is
		// spawned.
		if(NotNullInstance(instance) && m_lAvailable.TryGetValue(instance.GetInstanceID(), out data))
			return !data.m_bIsSpawned;
		
		return false;
    }
    #endregion
    
    #region CALLBACKS
	protected override void InitSpawn (GameObject instance)
	{
		base.InitSpawn (instance);
	
		// Mark as spawned
		InstanceData data = GetInstanceData(instance.GetInstanceID());
		data.m_bIsSpawned = true;
	}
	
	protected override void CompleteDespawn(GameObject instance)
    {
		base.CompleteDespawn(instance);
		
		// Mark as despawned
		InstanceData data = GetInstanceData(instance.GetInstanceID());
		data.m_bIsSpawned = false;
		// Bumping the count here invalidates any `DespawnAfter` wait that started before this
		// despawn.
		data.m_iSpawnCount++;
    }

	protected override IEnumerator DespawnAfter(GameObject instance, float fDelay, bool bResetParent)
	{
		InstanceData data;
		if( m_lAvailable.TryGetValue(instance.GetInstanceID(), out data) ) {
			// Example: the count is 3 when the wait starts. If the instance is despawned during
			// the wait, the count becomes 4, so the comparison fails and this stale request does
			// nothing. If the instance has no record, nothing is scheduled at all.
			int iStartingSpawnCount = data.m_iSpawnCount;
			yield return new WaitForSeconds(fDelay);
			
			// Some kind of delay, need to check if instance has been respawned during this time.
			if( iStartingSpawnCount == data.m_iSpawnCount )
				Despawn(instance, bResetParent);
		}
	}
    #endregion
    
    #region HELPERS
    /// <summary>
    /// Get-or-create: the first lookup for an ID adds a record that is not spawned and has count
    /// -1.
    /// </summary>
    protected InstanceData GetInstanceData(int iInstanceID)
    {
		InstanceData data;
		if( m_lAvailable.TryGetValue(iInstanceID, out data) )
			return data;
		
		data = new InstanceData();
		m_lAvailable.Add(iInstanceID, data);
		return data;
    }
    #endregion
}

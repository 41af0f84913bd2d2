using UnityEngine;

/// <summary>
/// A pool of game object instances made from one prefab, registered by name in PoolManager.
/// </summary>
public interface IPool
{
	PoolManager.ACTION_FLAG ActionFlag { get; set; }

	string GetName();
	GameObject GetPrefab();

	void Despawn(GameObject instance);
	void Despawn(GameObject instance, float fDelay);
	void Despawn(GameObject instance, bool bResetParent);
	void Despawn(GameObject instance, float fDelay, bool bResetParent);

	void Clear(bool bMaintainSpawned);
	void ClearExcess(bool bMaintainSpawned);
}

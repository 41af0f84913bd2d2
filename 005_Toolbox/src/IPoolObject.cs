/// <summary>
/// A component of a pooled instance that hears when its pool spawns and despawns it.
/// </summary>
public interface IPoolObject
{
	IPool PoolOwner { get; set; }

	void OnSpawn();
	void OnDespawn();
	void OnDespawnIn(float fTime);
}

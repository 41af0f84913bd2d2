/*
 * Sets enemy type and per-level health before the shared initialization runs.
 */
using UnityEngine;

public class BeetleCollector : BaseEnemy
{
	public override void Initialize()
	{
		m_EnemyType = EnemyType.ENEMY_MANTIS;
		m_fHealthByLevel = 10.0f;
		base.Initialize();
	}
}

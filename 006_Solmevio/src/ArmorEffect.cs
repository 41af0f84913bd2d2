/*
 * Applies an armor modifier equal to a fraction of the target's armor at creation time. Each
 * constructor stores its values and then calls Initialize, which computes the amount, spawns a
 * particle at the target from a pool fetched once and cached, registers through the base, and
 * starts the effect.
 */
using UnityEngine;

public class ArmorEffect : AttackEffect 
{
    public float m_armorPercentual;
    SpawnPool m_effectPool;
	public ArmorEffect( BaseUnity pTarget, float pArmorPercentual, bool bOnce, BaseUnity pOwner):
	base(pTarget, DamageType.NONE, bOnce, pOwner)
	{
		m_armorPercentual = pArmorPercentual;
		
		Initialize();
	}
	
	public ArmorEffect( BaseUnity pTarget, float pArmorPercentual, float fDuration, BaseUnity pOwner ):
	base(pTarget, DamageType.NONE, false, pOwner)
	{
		m_fDuration = fDuration;
		m_armorPercentual = pArmorPercentual;
		
		Initialize();
	}
	
	public override void Initialize()
    {
        // Example: a target armor of 200 with a fraction of 0.25 gives 50.
        m_AffectArmor = m_pTarget.GetArmor() * m_armorPercentual;
        GetEffectPool().Spawn<ParticlePoolObject>(m_pTarget.GetTransform().position, Quaternion.identity, null);
		base.Initialize();
		
		DoEffect();
	}
	
	public override void Destroy()
	{
		base.Destroy();
	}

    public SpawnPool GetEffectPool()
    {
        if (m_effectPool == null)
        {
            m_effectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Hero04_AuraDamagePool");
        }
        return m_effectPool;
    }
}

/*
 * Puts one weapon particle effect on each of two named hand dummies, which ScanModel finds and
 * Reset fills in the editor. The effects are stored in m_vWeaponParticles before the base class's
 * InitWeaponFx runs.
 */
using UnityEngine;

public class SticksModel : BaseUnityModel
{
	/////////////////////////////////
	////			Consts		/////
	public const string FX_WEAPON = "Hero05/FX_Hero_05_Phosphor";
	
	/////////////////////////////
	////			Vars		/////
	[SerializeField] protected Transform[] m_vWeaponHands;
	
	/////////////////////////////
	////		Functions		/////
	protected void Reset()
	{
		ScanModel();
	}
	
	public override void InitWeaponFx ()
	{
		SpawnPool pPool = DorvenexPools.GetPoolParticle(FX_WEAPON);
	
		if(pPool != null && m_vWeaponHands != null)
		{
			// There is one slot per dummy, and a failed spawn leaves that slot null. If the pool
			// or the dummy array is null, m_vWeaponParticles keeps its earlier value.
			m_vWeaponParticles = new ParticlePoolObject[m_vWeaponHands.Length];
			for(int i =0;i< m_vWeaponHands.Length; ++i)
			{
				ParticlePoolObject pFx = pPool.Spawn<ParticlePoolObject>();
				if(pFx != null)
				{
					// Passing false keeps local values, which are then reset so the effect sits at
					// the dummy's local origin.
					pFx.GetTransform().SetParent(m_vWeaponHands[i],false);
					pFx.GetTransform().localPosition = Vector3.zero;
					pFx.GetTransform().localEulerAngles = Vector3.zero;
					pFx.GetTransform().localScale = Vector3.one;
					m_vWeaponParticles[i] = pFx;
				}
			}
		}
		
		base.InitWeaponFx ();
	}
	
	public void ScanModel()
	{
		// Slot 0 holds "sword_DEF_R" and slot 1 holds "sword_DEF_L", and a dummy that isn't found
		// stays null.
		m_vWeaponHands = new Transform[2];
		Transform tModelTransform = transform;
		
		m_vWeaponHands[0] = UtilityScript.FindChild(tModelTransform,"sword_DEF_R", false);
		m_vWeaponHands[1] = UtilityScript.FindChild(tModelTransform,"sword_DEF_L", false);
	}
}

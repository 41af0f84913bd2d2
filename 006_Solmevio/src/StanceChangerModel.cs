/*
 * Keeps a hero's visible model in step with its stance. Two groups of child objects, found by
 * name, are switched on and off, and mystic-stance particle effects are attached to the hand and
 * staff while the Mental stance is active. ScanModel fills the serialized references in the
 * editor, where Reset calls it. It must fill the stance groups before SetStance runs, because
 * SetStance walks them. At play start the weapon effect is spawned and handed to the base class,
 * and animation names are built from the current stance.
 */
using UnityEngine;
using System.Collections.Generic;

public class StanceChangerModel : BaseUnityModel 
{
	/////////////////////////////////
	////			Consts		/////
	public const string FX_MENTAL_LOOP = "Hero06/FX_Hero_06_Seals";
	public const string FX_MENTAL_HAND = "Hero06/FX_Hero_06_attack_mystic stance_hand";
	public const string FX_MENTAL_WEAPON = "Hero06/FX_Hero_06_attack_mystic stance_staff";
	public const string FX_WEAPON = "Hero06/FX_hero06_sword";
	
	/////////////////////////////
	////			Vars		/////
	/////////		SERIALIZED		/////////
	[SerializeField] protected Transform m_tHead;
	[SerializeField] protected Transform m_tWeaponEdge;
	[SerializeField] protected Transform m_tHand;
	[SerializeField] protected Transform m_tBlastWavePoint;
	
	[SerializeField] protected ArrayOfTransform[] m_vStanceMeshes;
	[SerializeField] protected GameObject m_pFxMentalLoop;
	[SerializeField] protected SkinnedMeshRenderer m_pMainMesh;
	[SerializeField] protected SkinnedMeshRenderer[] m_vMeshes;
	
	protected StanceChanger.STANCE m_eStance;
	
	protected ParticlePoolObject m_pFxMentalHand;
	protected ParticlePoolObject m_pFxMentalWeapon;
	protected ParticlePoolObject m_pFxWeapon;
	
	/////////////////////////////
	////		Functions		/////
	protected void Reset()
	{
		ScanModel();
	}
	
	/// <summary>
	/// The check keeps pooled effects from being spawned unless the game is playing.
	/// </summary>
	protected void Start()
	{
		if(Application.isPlaying)
			InitWeaponFx();
	}
	
	/// <summary>
	/// Order matters: meshes are scanned before SetStance reads m_vStanceMeshes, and the Combat
	/// stance hides the Mental group and effects by default.
	/// </summary>
	public void ScanModel()
	{
		ScanStanceMeshes();
		ScanParticle();
		SetStance(StanceChanger.STANCE.Combat);
		ScanDummies();
	}
	
	public void ScanStanceMeshes()
	{
		// Inactive children are included, so the currently hidden stance group is found too.
		Transform[] vTransforms = GetComponentsInChildren<Transform>(true);
		
		List<Transform>[] vStanceList = new List<Transform>[2]{ new List<Transform>(),new List<Transform>() };
		SkinnedMeshRenderer pMainMesh = null;
		List<SkinnedMeshRenderer> vAllMeshRender = new List<SkinnedMeshRenderer>();
		
		for(int i=0;i<vTransforms.Length;++i)
		{
			Transform pTransform = vTransforms[i];
			string strName = pTransform.name;
			SkinnedMeshRenderer pSkinMeshReder = pTransform.GetComponent<SkinnedMeshRenderer>();
				
			// Slot 0 holds the Combat group and slot 1 the Mental group, matching the indexes
			// SetStance uses. If several objects carry the main name, the last one scanned wins,
			// and the main mesh is null if that object has no SkinnedMeshRenderer.
			if(strName == "modelRobotHero_06")
			{
				vStanceList[0].Add(pTransform);
				
			}else if(strName == "modelArmorHero_06")
			{
				vStanceList[1].Add(pTransform);
			}else if(strName == "modelHero_06")
			{
				pMainMesh = pSkinMeshReder;
			}
			
			if(pSkinMeshReder != null)
			{
				vAllMeshRender.Add(pSkinMeshReder);
			}
		}
		
		m_vStanceMeshes = new ArrayOfTransform[2];
		m_vStanceMeshes[0] = new ArrayOfTransform();
		m_vStanceMeshes[1] = new ArrayOfTransform();
		m_vStanceMeshes[0] = (ArrayOfTransform)vStanceList[0].ToArray();
		m_vStanceMeshes[1] = (ArrayOfTransform)vStanceList[1].ToArray();
		m_pMainMesh = pMainMesh;
		m_vMeshes = vAllMeshRender.ToArray();
	}
	
	public void ScanParticle()
	{
		
	}
	
	/// <summary>
	/// Toggles every collected renderer and the weapon effect together, and leaves the Mental
	/// stance effects alone.
	/// </summary>
	public void SetUnityRender(bool bActive)
	{
		if(m_vMeshes != null)
		{
			for(int i=0;i<m_vMeshes.Length;++i)
			{
				if(m_vMeshes[i] != null)
				{
					m_vMeshes[i].enabled = bActive;
				}
			}
		}
		
		if(m_pFxWeapon != null)
		{
			m_pFxWeapon.gameObject.SetActive(bActive);
		}
	}
	
	public SkinnedMeshRenderer GetUnityMesh()
	{
		return m_pMainMesh;
	}
	
	public void ScanDummies()
	{
		// The head dummy is always cleared here, so GetHead returns null after a scan.
		m_tHead 			= null;
		
		m_tHand 			= UtilityScript.FindChild(this.transform,"hand.DEF.L",false);
		m_tWeaponEdge 		= UtilityScript.FindChild(this.transform,"Staff 2 Edge 1",false);
		m_tBlastWavePoint	= UtilityScript.FindChild(this.transform,"shootPosition_01",false);
		
		if(m_tBlastWavePoint != null)
		{
			// The parent setter keeps the world position, so the point stays where it was but now
			// follows the model root instead of the child it was found under.
			m_tBlastWavePoint.parent = this.transform;
		}
	}
	
	public void SetStance(StanceChanger.STANCE eStance)
	{
		m_eStance = eStance;
		
		// Any stance other than Combat or Mental shows group 0 and hides the Mental effects.
		int iIndex = 0;
		if(eStance == StanceChanger.STANCE.Combat)
		{
			iIndex = 0;
		}else if(eStance == StanceChanger.STANCE.Mental)
		{
			iIndex = 1;
		}
		
		bool bMental = eStance == StanceChanger.STANCE.Mental;
		
		if(m_pFxMentalLoop != null)
		{
			m_pFxMentalLoop.SetActive(bMental);
		}
		
		SetFxMentalHandVisible(bMental);
		SetFxMentalWeaponVisible(bMental);
		
		// Only the group at iIndex stays active, and the objects of every other group are
		// deactivated.
		for(int i=0;i< m_vStanceMeshes.Length;++i)
		{
			bool bActive = i == iIndex;
			
			Transform[] vMeshSelected = (Transform[])m_vStanceMeshes[i];
			for(int j=0;j<vMeshSelected.Length;++j)
			{
				if(vMeshSelected[j] != null)
				{
					vMeshSelected[j].gameObject.SetActive(bActive);
				}
			}
		}
	}
	
	public StanceChanger.STANCE GetStance()
	{
		return m_eStance;
	}
	
	/// <summary>
	/// Example: Mental gives "MentalIdle" and "MentalRun", and a stance with no prefix gives plain
	/// "Idle" and "Run".
	/// </summary>
	public string GetAnimationPrefix()
	{
		string strPrefix = string.Empty;
		
		if(m_eStance == StanceChanger.STANCE.Combat)
		{
			strPrefix = "Combat";
			
		}else if(m_eStance == StanceChanger.STANCE.Mental)
		{
			strPrefix = "Mental";
		}
		
		return strPrefix;
	}
	
	public string GetAnimationIdle()
	{
		return GetAnimationPrefix()+"Idle";
	}
	
	public string GetAnimationRun()
	{
		return GetAnimationPrefix()+"Run";
	}
	
	public Transform GetHand()
	{
		return m_tHand;
	}
	
	public Transform GetWeaponEdge()
	{
		return m_tWeaponEdge;
	}
	
	public Transform GetHead()
	{
		return m_tHead;
	}
	
	public Transform GetBlastWavePoint()
	{
		return m_tBlastWavePoint;
	}
	
	/// <summary>
	/// The hand effect is spawned once and reused, and every visible call rescales it to the
	/// model's x scale. Hiding despawns it and clears the reference, so the next show spawns a new
	/// one. A failed spawn leaves it null, and the next call tries again.
	/// </summary>
	public void SetFxMentalHandVisible(bool bVisible)
	{
		if(bVisible)
		{
			if(m_pFxMentalHand == null)
			{
				SpawnPool pPoolFx = DorvenexPools.GetPoolParticle(FX_MENTAL_HAND);
				if(pPoolFx != null)
				{
					ParticlePoolObject pFx = pPoolFx.Spawn<ParticlePoolObject>();
					
					if(pFx != null)
					{
						pFx.GetTransform().parent = GetHand();
						pFx.GetTransform().localPosition = Vector3.zero;
						float fSize = transform.localScale.x;
						pFx.SetSize(fSize);
					}
					
					m_pFxMentalHand = pFx;
				}
			}
			if(m_pFxMentalHand != null)
			{
				float fSize = transform.localScale.x;
				m_pFxMentalHand.SetSize(fSize);
			}
		}else if(m_pFxMentalHand != null)
		{
			m_pFxMentalHand.Despawn(false);
			m_pFxMentalHand = null;
		}
	}
	
	public void SetFxMentalWeaponVisible(bool bVisible)
	{
		if(bVisible)
		{
			// Works like the hand effect but attaches at the staff edge, and its size is set only
			// by the block after this one.
			if(m_pFxMentalWeapon == null)
			{
				SpawnPool pPoolFx = DorvenexPools.GetPoolParticle(FX_MENTAL_WEAPON);
				if(pPoolFx != null)
				{
					ParticlePoolObject pFx = pPoolFx.Spawn<ParticlePoolObject>();
					
					if(pFx != null)
					{
						pFx.GetTransform().parent = GetWeaponEdge();
						pFx.GetTransform().localPosition = Vector3.zero;
					}
					
					m_pFxMentalWeapon = pFx;
				}
			}
			
			if(m_pFxMentalWeapon != null)
			{
				float fSize = transform.localScale.x;
				m_pFxMentalWeapon.SetSize(fSize);
			}
			
		}else if(m_pFxMentalWeapon != null)
		{
			m_pFxMentalWeapon.Despawn(false);
			m_pFxMentalWeapon = null;
		}
	}
	
	/// <summary>
	/// Attaches the weapon effect to the hand dummy, or to the model root when no hand was found,
	/// with its local transform reset. The effect is stored for SetUnityRender and as the
	/// one-element m_vWeaponParticles before the base call, and a failed spawn leaves a single null
	/// entry.
	/// </summary>
	public override void InitWeaponFx()
	{
		SpawnPool pPoolFx = DorvenexPools.GetPoolParticle(FX_WEAPON);
		
		if(pPoolFx != null)
		{
			ParticlePoolObject pFx = pPoolFx.Spawn<ParticlePoolObject>();
			
			if(pFx != null)
			{
				Transform tTransform = pFx.GetTransform();
				if(m_tHand != null)
				{
					tTransform.parent = m_tHand;
				}else
				{
					tTransform.parent = this.transform;
				}
				
				tTransform.localPosition = Vector3.zero;
				tTransform.localEulerAngles = Vector3.zero;
				tTransform.localScale = Vector3.one;
			}
			
			m_pFxWeapon = pFx;
			m_vWeaponParticles = new ParticlePoolObject[1]{pFx};
		}
		
		base.InitWeaponFx();
	}
}

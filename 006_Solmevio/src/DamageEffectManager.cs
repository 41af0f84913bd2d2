/*
 * Runs every registered attack effect each frame. It first calls DoEffect on those whose
 * CanBeExecuted is true, then destroys and removes those whose IsOver is true. The static instance
 * is the last manager initialized. Initialize, run from Start, must come before AddAttackEffect,
 * which reads the list without a null check.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageEffectManager : BaseMonoBehaviour
{
	private const float FRAME_SKIP_TIME = 0;
	
	private List<AttackEffect> m_pDamageEffectList; 	
	
	private float m_fLastUpdate;
	
	//SINGLETON
	public static DamageEffectManager m_pInstance;
	
	public override void Start ()
	{
		base.Start();
		
		Initialize();
	}

	public void Initialize ()
	{
		if(m_pDamageEffectList == null)
			m_pDamageEffectList = new List<AttackEffect>();
			
		m_pDamageEffectList.Clear();
		
		m_pInstance = this;
	}
	
	public static DamageEffectManager GetInstance ()
	{
		return m_pInstance;
	}
	
	public static void Destroy()
	{
		if(m_pInstance)
		{
			DestroyImmediate(m_pInstance.gameObject);
		}
		
		m_pInstance = null;
	}
	
	private void Update ()
	{
		if(m_pDamageEffectList == null)
			return;
			
		if(Time.time - m_fLastUpdate > FRAME_SKIP_TIME)
		{
			m_fLastUpdate = Time.time;
			
			// The count is captured once, so effects added during this pass neither run nor get
			// checked until the next frame.
			int iCount = m_pDamageEffectList.Count;
			for(int i=0;i<iCount;i++)
			{
				if(m_pDamageEffectList[i].CanBeExecuted())
				{
					m_pDamageEffectList[i].DoEffect();
				}
			}
			
			// Walking backwards keeps removals from shifting entries that are not yet checked.
			for(int i=iCount-1;i>=0;i--)
			{
				if(m_pDamageEffectList[i].IsOver())
				{
					RemoveAttackEffect(m_pDamageEffectList[i]);
				}
			}
		}
	}
	
	/* PUBLIC FUNCTIONS */
	public void AddAttackEffect (AttackEffect pDamageEff)
	{
		if(!m_pDamageEffectList.Contains(pDamageEff))
		{
			m_pDamageEffectList.Add(pDamageEff);
		}
	}
	
	public void RemoveAttackEffect (AttackEffect pDamageEff)
	{
		// Destroy runs before removal, so the effect tears down its own state while still listed.
		pDamageEff.Destroy();
		m_pDamageEffectList.Remove(pDamageEff);
	}
	
	public void Clear ()
	{
		if(m_pDamageEffectList != null)
			m_pDamageEffectList.Clear();
	}
}

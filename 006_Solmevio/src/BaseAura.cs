/*
 * Tracks which units are inside an owner's aura trigger. Units are sorted into ally and enemy
 * lists as their colliders enter and leave, and virtual hooks are called that subclasses override.
 * Initialize must run first to set the owner; until then the trigger callbacks return early.
 * Queries read the lists in three ways: pruned of dead enemies, rebuilt from a physics sphere
 * query, or searched for the nearest valid target.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseAura : BaseTrigger {
	public bool m_PrintDebugs;
	public bool m_OnTriggerStayEnabled;

	/// <summary>
	/// Both lists are handed out by reference from the getters, so callers see and can change the
	/// aura's own state.
	/// </summary>
	protected List<BaseUnity> m_pEnemiesInAura = new List<BaseUnity> ();
	protected List<BaseUnity> m_pAlliesInAura = new List<BaseUnity> ();

	public override void Initialize (BaseUnity pOwner)
	{
		base.Initialize (pOwner);
		m_pEnemiesInAura.Clear ();
		m_pAlliesInAura.Clear ();
	}

	public void EnableTriggerStay () 
	{ 
		m_OnTriggerStayEnabled = true; 
	}

	public void DisableTriggerStay ()
	{ 
		m_OnTriggerStayEnabled = false; 
	}
	
	void OnTriggerEnter (Collider pOther)
	{
		if (m_PrintDebugs) Debug.Log ("Aura.OnTriggerEnter[" + pOther.name + "]");
		if (!m_pOwner)return;
		BaseUnity lUnity = pOther.transform.GetComponent<BaseUnity> ();
		if (lUnity)
		{
			// The owner's own collider entering its aura is ignored, and units the owner cannot
			// see are never added.
			if (m_pOwner == lUnity) return;
			if (m_pOwner != null && m_pOwner.CanSee (lUnity))
			{
				AddUnity (lUnity);
			}
		}
	}

	void OnTriggerExit (Collider pOther)
	{
		if (m_PrintDebugs) Debug.Log ("Aura.OnTriggerExit[" + pOther.name + "]");
		if (!m_pOwner) return;
		BaseUnity lUnity = pOther.transform.GetComponent<BaseUnity> ();
		if (lUnity) 
		{
			RemoveUnity (lUnity);
		}
	}

	public virtual void OnAllyEnter (BaseUnity pEnemy)
	{
	}
	
	public virtual void OnAllyStay (BaseUnity pEnemy)
	{
	}
	
	public virtual void OnAllyExit (BaseUnity pEnemy)
	{
	}
	
	public virtual void OnEnemyEnter (BaseUnity pEnemy)
	{
	}
	
	public virtual void OnEnemyStay (BaseUnity pEnemy)
	{
	}
	
	public virtual void OnEnemyExit (BaseUnity pEnemy)
	{
	}

	public void AddUnity (BaseUnity pUnity)
	{
		// Dying units and indestructible buildings are never tracked. There is no duplicate check,
		// so a unit added twice is listed twice, and one RemoveUnity removes only one copy.
		if (pUnity.GetCurrentUnityState().Equals(UnityState.DYING)) return;
		if (pUnity is IIndestructibleBuilding) return;

		string lDebug = "None";
		if (m_pOwner.IsSameTeam (pUnity.GetUnityTeam ()))
		{
			m_pAlliesInAura.Add (pUnity);
			OnAllyEnter (pUnity);
			lDebug = "Ally";
		}
		else
		{
			// Enemies are listed only when they are attackable and alive; allies are listed
			// unconditionally.
			if (m_pOwner.CanAttackUnity (pUnity) && pUnity.IsAlive ())
			{
				m_pEnemiesInAura.Add (pUnity);
				OnEnemyEnter (pUnity);
				if(m_PrintDebugs) Debug.Log ("===> OnEnemyEnter(" + pUnity.name + ")");
			}
			else if (m_PrintDebugs) Debug.Log (name + ".cannt attack...  sameTeam[" + m_pOwner.IsSameTeam (pUnity.GetUnityTeam ()) + "]   contains[" + m_pEnemiesInAura.Contains (pUnity) + "]  CanAttackUnity[" + m_pOwner.CanAttackUnity (pUnity) + "]  isDead[" + pUnity.IsDead () + "]  amIDead[" + m_pOwner.IsDead() + "] amIAlive[" + m_pOwner.IsAlive() +  "]  myState[" + m_pOwner.m_pCurrentUnityState + "]");

			lDebug = "Enemy";
		}
		if (m_PrintDebugs) Debug.Log ("AddUnity: " + m_pOwner.name + ". " + lDebug + " entered: " + pUnity.name + "  team:" + pUnity.GetUnityTeam () + "  type:" + pUnity.GetUnityType ());
		// RemoveUnity is passed to the unit's SetDieDelegate on every path past the early returns,
		// including for enemies that were not listed.
		pUnity.SetDieDelegate (RemoveUnity);
	}

	public void RemoveUnity (BaseUnity pUnity)
	{
		if (!m_pOwner) return;
		// The team check picks the list, and the exit hook fires even when the unit was not in
		// that list.
		if (m_pOwner.IsSameTeam (pUnity.GetUnityTeam ()))
		{
			m_pAlliesInAura.Remove (pUnity);
			OnAllyExit (pUnity);
		}
		else
		{
			m_pEnemiesInAura.Remove (pUnity);
			OnEnemyExit (pUnity);
		}
		if (m_PrintDebugs) Debug.Log ("RemoveUnity: " + pUnity.name);
	}

	public List<BaseUnity> GetEnemiesAround ()
	{
		if (m_pEnemiesInAura != null)
		{
			// Walks backwards so that removing an entry doesn't shift the entries still to be
			// visited.
			for (int i = m_pEnemiesInAura.Count - 1; i >= 0; i--)
			{
				if (!m_pEnemiesInAura[i].IsAlive ()) m_pEnemiesInAura.Remove (m_pEnemiesInAura[i]);
			}
		}
		return m_pEnemiesInAura;
	}
	
	public List<BaseUnity> GetEnemiesAroundForced ()
	{
		Collider[] lColliders = Physics.OverlapSphere (m_pOwner.GetTransform ().position, m_AuraRange);
		
		// Replaces the enemy list with a fresh result of a sphere query at the owner's position
		// and aura range. Here an enemy is any live unit of another team, without the
		// CanAttackUnity check.
		m_pEnemiesInAura = new List<BaseUnity> ();
		if (lColliders == null) return m_pEnemiesInAura;
		for (int i = 0; i < lColliders.Length; i++)
		{
			BaseUnity lUnity = lColliders[i].GetComponent<BaseUnity> ();
			
			if (lUnity is IIndestructibleBuilding) continue;
			if (lUnity != null && lUnity.IsAlive () && m_pOwner.GetUnityTeam () != lUnity.GetUnityTeam ()) m_pEnemiesInAura.Add (lUnity);
		}
		return m_pEnemiesInAura;
	}

	public List<BaseUnity> GetAlliesAround ()
	{
		return m_pAlliesInAura;
	}


	public BaseUnity GetClosestEnemy (Vector3 pOrigin, BaseUnity pAvoidUnity = null)
	{
		if (m_pEnemiesInAura.Count <= 0) return null;

		// Enemies farther than 9999.9 are never chosen. Example: live enemies at distances 5 and
		// 3, with none avoided, return the one at 3; if every entry is skipped, the result is
		// null.
		float fCloserDistance = 9999.9f;
		int iIndex = -1;
		for (int a = 0; a < m_pEnemiesInAura.Count; a++)
		{
			if(pAvoidUnity == m_pEnemiesInAura[a]) continue;
			if(m_pEnemiesInAura[a].IsInvencible()) continue;
			if(m_pEnemiesInAura[a].GetCurrentUnityState() != UnityState.DYING)
			{
				float fCurDistance = Vector3.Distance (pOrigin, m_pEnemiesInAura[a].GetTransform().position);
				if (fCurDistance < fCloserDistance)
				{
					fCloserDistance = fCurDistance;
					iIndex = a;
				}
			}
		}

		return (iIndex >= 0) ? m_pEnemiesInAura[iIndex] : null;
	}

	public bool IsUnityInRange (BaseUnity pUnity)
	{
		int a;

		a = m_pEnemiesInAura.Count;
		for (int i = 0; i < a; i++)
			if (m_pEnemiesInAura[i] == pUnity) return true;

		a = m_pAlliesInAura.Count;
		for (int i = 0; i < a; i++)
			if (m_pAlliesInAura[i] == pUnity) return true;

		return false;
	}

	public void Clear ()
	{
		m_pEnemiesInAura.Clear ();
		m_pAlliesInAura.Clear ();
	}

	// Overriden methods
	public override void SetAuraRange (float pRange)
	{
		m_AuraRange = pRange;
		if(m_AuraTrigger == null) FindAuraTrigger();
		if (HasCollider ())
		{
			CircularCollider collider = GetCollider ();
			collider.radius = pRange;
		}		
	}

	public string GetInList ()
	{
		string lString = string.Empty;
		foreach (BaseUnity lEnemy in m_pEnemiesInAura)
		{
			lString += "[" + lEnemy.name + "] ";
		}
		foreach (BaseUnity lEnemy in m_pAlliesInAura)
		{
			lString += "[" + lEnemy.name + "] ";
		}
		return lString;
	}
}

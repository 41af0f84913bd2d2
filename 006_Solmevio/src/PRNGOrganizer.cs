using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's random streams, one seeded RenrenorRandom per named scope, so that each kind of roll
/// (critical hits, evasion, animations, skills...) draws from its own stream. A battle starts with
/// fresh seeds for every battle scope (InitializeAllScopes); the recorder keeps them
/// (GetSeedConfiguration) and a replay starts again from the same seeds.
/// </summary>
public class PRNGOrganizer
{
	#region Scopes

	/// <summary>
	/// The scopes a battle draws from.
	/// </summary>
	protected static readonly string[] BATTLE_SCOPES = new string[]
	{
		"Generic",
		"Evasion",
		"Attacker-AttackAnim",
		"Defender-AttackAnim",
		"Attacker-Critical",
		"Defender-Critical",
		"Tower-Critical",
		"Tower-Stun",
		"Artillery-Rocket-Speed",
		"PowerUps",
		"Skill-Vodoo-Chance",
		"Skill-Vodoo-Pos",
		"Skill-SidedStrike-Anim",
		"Skill-SidedStrike-Rot",
		"Skill-SidedStrike-Target",
		"Skill-SpecialMove",
	};

	#endregion

	#region Fields

	protected static PRNGOrganizer				m_pInstance;

	protected Dictionary<string, RenrenorRandom>	m_dScopes	= new Dictionary<string, RenrenorRandom>();
	protected Dictionary<string, int>			m_dSeeds	= new Dictionary<string, int>();
	protected System.Random						m_pSeeder	= new System.Random();

	#endregion

	public static PRNGOrganizer Instance
	{
		get
		{
			if (m_pInstance == null)
				m_pInstance = new PRNGOrganizer();
			return m_pInstance;
		}
	}

	#region Setup

	/// <summary>
	/// Gives every battle scope a fresh random seed.
	/// </summary>
	public void InitializeAllScopes()
	{
		foreach (string sScope in BATTLE_SCOPES)
			CreateRngScope(sScope, NewSeed(), true);
	}

	/// <summary>
	/// Seeds the scopes from a recorded configuration (scope name to seed); battle scopes the
	/// configuration lacks get a fresh seed.
	/// </summary>
	public void InitializeAllScopes(Hashtable pSeeds)
	{
		InitializeAllScopes();
		if (pSeeds == null)
			return;

		foreach (DictionaryEntry pEntry in pSeeds)
			CreateRngScope(pEntry.Key.ToString(), Convert.ToInt32(pEntry.Value), true);
	}

	/// <summary>
	/// The seed of each battle scope, as InitializeAllScopes(Hashtable) takes it back.
	/// </summary>
	public Dictionary<string, int> GetSeedConfiguration()
	{
		Dictionary<string, int> dConfiguration = new Dictionary<string, int>();
		foreach (string sScope in BATTLE_SCOPES)
		{
			int iSeed;
			if (m_dSeeds.TryGetValue(sScope, out iSeed))
				dConfiguration[sScope] = iSeed;
		}
		return dConfiguration;
	}

	/// <summary>
	/// Makes the scope with a fresh random seed; an existing scope is replaced only when bOverride.
	/// </summary>
	public void CreateRngScope(string sScope, bool bOverride)
	{
		CreateRngScope(sScope, NewSeed(), bOverride);
	}

	/// <summary>
	/// Makes the scope with iSeed; an existing scope is replaced only when bOverride.
	/// </summary>
	public void CreateRngScope(string sScope, int iSeed, bool bOverride)
	{
		if (m_dScopes.ContainsKey(sScope) && !bOverride)
			return;

		m_dScopes[sScope] = new RenrenorRandom(iSeed);
		m_dSeeds[sScope] = iSeed;
	}

	protected int NewSeed()
	{
		return m_pSeeder.Next(1, int.MaxValue);
	}

	#endregion

	#region Draws

	/// <summary>
	/// The scope's generator, or null when the scope was never made.
	/// </summary>
	public RenrenorRandom GetRNGScope(string sScope)
	{
		RenrenorRandom pRandom;
		m_dScopes.TryGetValue(sScope, out pRandom);
		return pRandom;
	}

	/// <summary>
	/// A float in [fMin, fMax) from the scope (from an unseeded generator when it was never made).
	/// </summary>
	public float NextFloat(string sScope, float fMin, float fMax)
	{
		return fMin + (float)GetOrUnseeded(sScope).NextDouble() * (fMax - fMin);
	}

	/// <summary>
	/// A point inside the box from vMin to vMax, drawn from the scope.
	/// </summary>
	public Vector3 NextPosInsideCube(string sScope, Vector3 vMin, Vector3 vMax)
	{
		float x = NextFloat(sScope, vMin.x, vMax.x);
		float y = NextFloat(sScope, vMin.y, vMax.y);
		float z = NextFloat(sScope, vMin.z, vMax.z);
		return new Vector3(x, y, z);
	}

	protected RenrenorRandom GetOrUnseeded(string sScope)
	{
		return GetRNGScope(sScope) ?? new RenrenorRandom();
	}

	#endregion
}

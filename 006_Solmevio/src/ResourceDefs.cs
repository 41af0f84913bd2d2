/*
 * Turns game enums and short names into resource paths and loads the matching prefabs and
 * materials. Skill and item prefabs are resolved to a path under a fixed directory, and GetPrefab
 * then loads that path through Resources. Bullet and particle prefabs go through LoadResource,
 * which first tries a "_Metal" variant when GraphicSettings reports the Metal API and falls back
 * to the plain name. Hero, enemy and management prefabs come from asset bundles through
 * DorvenexBundles.Load instead of Resources. An empty name gives an empty path or a null result
 * instead of a load.
 */
using System;
using System.Text;
using UnityEngine;

public class ResourceDefs
{
	/// <summary>
	/// Maps each listed skill to a prefab name under SKILLS_DIR; for example SkillType.DASH gives
	/// "Prefabs/Skills/Activate_Dash". The result is a path only, so callers pass it to GetPrefab
	/// to load it.
	/// </summary>
	public static string GetSkillPrefab(SkillType eType)
	{
		StringBuilder sbPath = new StringBuilder(SKILLS_DIR, 128);
		switch (eType)
		{
		case SkillType.HELIX:
			return sbPath.Append("Activate_Helix").ToString();
		case SkillType.INVISIBILITY:
			return sbPath.Append("Activate_Invisibility").ToString();
		case SkillType.OMNISLASH:
			return sbPath.Append("Activate_Omnislash").ToString();
		case SkillType.DOUBLE_DAMAGE:
			return sbPath.Append("Activate_DoubleDamage").ToString();
		case SkillType.GROUND_SHAKE:
			return sbPath.Append("Activate_GroundShake").ToString();
		case SkillType.FURY:
			return sbPath.Append("Activate_Fury").ToString();
		case SkillType.IRON_FURY:
			return sbPath.Append("Activate_IronFury").ToString();
		case SkillType.GRENADE:
			return sbPath.Append("Activate_Grenade").ToString();
		case SkillType.KAGE_BUSHIN:
			return sbPath.Append("Activate_KageBushin").ToString();
		case SkillType.BLINK:
			return sbPath.Append("Passive_SpecialMove").ToString();
		case SkillType.BLINK_STRIKE:
			return sbPath.Append("Target_BlinkStrike").ToString();
		case SkillType.THORIUM_BOMB:
			return sbPath.Append("Target_ThoriumBomb").ToString();
		case SkillType.THORIUM_LANCE:
			return sbPath.Append("Target_ThoriumLance").ToString();
		case SkillType.INCREASE_ARMOR:
			return sbPath.Append("Passive_IncreaseArmor").ToString();
		case SkillType.INCREASE_ATTACKSPEED:
			return sbPath.Append("Passive_IncreaseAttackSpeed").ToString();
		case SkillType.INCREASE_CRITICAL:
			return sbPath.Append("Passive_IncreaseCritical").ToString();
		case SkillType.BLAST_SHOT:
			return sbPath.Append("Passive_BlastShot").ToString();
		case SkillType.INCREASE_ATTACKRANGE:
			return sbPath.Append("Passive_IncreaseAttackRange").ToString();
		case SkillType.TESLA_SHOT:
			return sbPath.Append("Activate_TeslaShot").ToString();
		case SkillType.PAYBACK:
			return sbPath.Append("Passive_Payback").ToString();
		case SkillType.LAST_HIT:
			return sbPath.Append("Passive_LastHit").ToString();
		case SkillType.LIFE_STEAL:
			return sbPath.Append("Passive_LifeSteal").ToString();
		case SkillType.ELECTRIC_CURRENT:
			return sbPath.Append("Activate_ElectricCurrent").ToString();
		case SkillType.EXPLODING_SHIELD:
			return sbPath.Append("Activate_ExplodingShield").ToString();
		case SkillType.DASH:
			return sbPath.Append("Activate_Dash").ToString();
		case SkillType.DAMAGE_BOOST:
			return sbPath.Append("Passive_DamageBoost").ToString();
		case SkillType.SPECIAL_MOVE:
			return sbPath.Append("Passive_SpecialMove").ToString();
		case SkillType.HOLDING:
			return sbPath.Append("Activate_Holding").ToString();
		case SkillType.CALL_TO_WAR:
			return sbPath.Append("Activate_CallToWar").ToString();
		case SkillType.VODOO:
			return sbPath.Append("Passive_Vodoo").ToString();
		case SkillType.NEARBY_CURE:
			return sbPath.Append("Passive_NearbyCure").ToString();
		}
		// Any skill not listed above falls back to SKILLS_DIR plus the enum name exactly as
		// ToString writes it, with no Activate_/Passive_/Target_ part.
		return sbPath.Append(eType.ToString()).ToString();
	}

	/// <summary>
	/// An empty path returns null without calling Resources.Load; the cast to GameObject throws if
	/// the asset at that path is some other type.
	/// </summary>
	public static GameObject GetPrefab(string pPath)
	{
		if (pPath != string.Empty)
		{
			return (GameObject)UnityEngine.Resources.Load(pPath);
		}
		return null;
	}

	public static string GetItemPrefab(ItemType eType)
	{
		// Only TRAP and GLUE have item previews; every other ItemType returns an empty string,
		// which GetPrefab turns into null without loading anything.
		StringBuilder sbPath = new StringBuilder(ITEMS_DIR, 128);
		switch (eType)
		{
		case ItemType.TRAP:
			return sbPath.Append("CageItem").ToString();
		case ItemType.GLUE:
			return sbPath.Append("GlueItem").ToString();
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Builds sDir + sResourceName and loads it, preferring the Metal variant when the Metal API is
	/// active. For example, GetBulletPrefab("Rocket") on Metal first tries
	/// "Prefabs/Bullets/Rocket_Metal" and, if that returns null, strips the suffix and loads
	/// "Prefabs/Bullets/Rocket". On other APIs only the plain path is tried. Returns null if
	/// neither load finds an asset.
	/// </summary>
	private static GameObject LoadResource(string sDir, string sResourceName)
	{
		StringBuilder sbPath = new StringBuilder(sDir, 128);
		if (sResourceName != string.Empty)
		{
			GameObject pPrefab = null;
			sbPath = sbPath.Append(sResourceName);
			if (GraphicSettings.IsMetalAPI())
			{
				sbPath = sbPath.Append("_Metal");
				pPrefab = (GameObject)UnityEngine.Resources.Load(sbPath.ToString());
				if (pPrefab == null)
				{
					// With Metal debugging on, both a missing Metal variant and a found one are
					// reported through LogError, so these messages appear even when loading
					// succeeds.
					if (GraphicSettings.IsMetalDebug())
					{
						UnityEngine.Debug.LogError("Has NO Metal version for: " + sbPath.ToString());
					}
					// The suffix is removed here so that the fallback load below uses the plain
					// name.
					sbPath = sbPath.Replace("_Metal", string.Empty);
				}
				else if (GraphicSettings.IsMetalDebug())
				{
					UnityEngine.Debug.LogError("==> Metal version for: " + sbPath.ToString());
				}
			}
			if (pPrefab == null)
			{
				pPrefab = (GameObject)UnityEngine.Resources.Load(sbPath.ToString());
			}
			return pPrefab;
		}
		UnityEngine.Debug.LogError("Null string");
		return null;
	}

	public static GameObject GetBulletPrefab(string pName)
	{
		return ResourceDefs.LoadResource(BULLETS_DIR, pName);
	}

	public static GameObject GetParticlesPrefab(string pName)
	{
		return ResourceDefs.LoadResource(PARTICLES_DIR, pName);
	}

	public static Material GetMaterial(string sName)
	{
		StringBuilder sbPath = new StringBuilder(MATERIALS_DIR, 128);
		if (sName != string.Empty)
		{
			sbPath = sbPath.Append(sName);
			return (Material)UnityEngine.Resources.Load(sbPath.ToString());
		}
		return null;
	}

	/// <summary>
	/// Unlike the Resources-based loaders, this reads from the UnitiesPrefabs bundle and guards
	/// against both null and empty names.
	/// </summary>
	public static GameObject GetManagementPrefab(string sName)
	{
		if (!string.IsNullOrEmpty(sName))
		{
			return DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.UnitiesPrefabs, sName);
		}
		return null;
	}

	public static GameObject GetEnemyPrefab(EnemyType eType)
	{
		string enemyPrefabPath = ResourceDefs.GetEnemyPrefabPath(eType);
		if (enemyPrefabPath != null)
		{
			return DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.UnitiesPrefabs, enemyPrefabPath);
		}
		return null;
	}

	/// <summary>
	/// Builds "BattleUnity_" plus the name GameDataReader gives for the enemy type; GetEnemyPrefab
	/// loads that name from the UnitiesPrefabs bundle.
	/// </summary>
	public static string GetEnemyPrefabPath(EnemyType eType)
	{
		return "BattleUnity_" + GameDataReader.EnemyTypeToName(eType);
	}

	/// <summary>
	/// iGamb indexes the prefix array: 0 gives "Battle_", 1 "Management_", 2 a bare "_", and 3
	/// "LevelUp_", each followed by the hero enum name. Any value outside 0 to 3 returns an empty
	/// string.
	/// </summary>
	public static string GetHeroPrefabName(HeroType eHeroType, int iGamb)
	{
		string[] vPrefixes = new string[]
		{
			"Battle_",
			"Management_",
			"_",
			"LevelUp_"
		};
		if (iGamb < 0 || iGamb >= vPrefixes.Length)
		{
			return string.Empty;
		}
		return vPrefixes[iGamb] + eHeroType.ToString();
	}

	public static GameObject GetHeroPrefab(HeroType eHeroType, int iGamb)
	{
		return DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.HeroesPrefabs, ResourceDefs.GetHeroPrefabName(eHeroType, iGamb));
	}

	public const string CAMERA_PREFAB = "Prefabs/Camera/Camera";

	public const string SKILLS_DIR = "Prefabs/Skills/";

	public const string ITEMS_DIR = "Prefabs/Item/PreviewItem/";

	public const string BULLETS_DIR = "Prefabs/Bullets/";

	public const string PARTICLES_DIR = "Prefabs/Particle/";

	public const string MATERIALS_DIR = "Prefabs/Materials/";

	/// <summary>
	/// Same text as the suffix LoadResource appends and strips, though that method writes the
	/// literal itself rather than reading this constant.
	/// </summary>
	public const string MetalPostKey = "_Metal";
}

using UnityEngine;

/// <summary>
/// Stance Changer's battle parts beyond the heroes' unit prefab: its model (the stances' animations,
/// its hand, staff edge and blast wave point), its clips and its stance skill's wrapper.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Its skills' clips (the clips they play) and the AnimationEvents method each one's strike calls.
	/// </summary>
	private static readonly string[,] STANCE_CHANGER_SKILL_CLIPS =
	{
		{ "Skill_SidedStrike1", "OnAnimationSidedStrikeAttack" },
		{ "CombatSkill_ChangeStance", "OnAnimationToggleState" },
		{ "MentalSkill_ChangeStance", "OnAnimationToggleState" },
	};

	/// <summary>
	/// Called once, from the static constructor, after the heroes' unit prefabs: the hero's prefab
	/// also carries its model, scanned for its dummies as the editor scans it, and each stance's
	/// idle, run and attacks (the plain clips under the stance's name); the stance skill's prefab
	/// wraps the two skills its data references.
	/// </summary>
	private static void StanceChangerPrefabs()
	{
		string sName = ResourceDefs.GetHeroPrefabName(HeroType.HERO_StanceChanger, 0);
		System.Action<GameObject> delUnit = EnginePlayer.PrefabBuilders[sName];
		EnginePlayer.PrefabBuilders[sName] = pPrefab =>
		{
			delUnit(pPrefab);
			StanceChangerModel pModel = pPrefab.AddComponent<StanceChangerModel>();
			foreach (string sDummy in new string[] { "hand.DEF.L", "Staff 2 Edge 1", "shootPosition_01" })
				EnginePlayer.AddPrefabChild(pPrefab, sDummy);
			pModel.ScanModel();
			SetField(pPrefab.GetComponent<StanceChanger>(), "m_pModel", pModel);
			Animation pAnimation = pPrefab.GetComponent<Animation>();
			foreach (string sStance in new string[] { "Combat", "Mental" })
				foreach (string sClip in new string[] { "Idle", "Run", "Attack01", "Attack02", "Attack03" })
					pAnimation.AddClip(pAnimation.GetClip(sClip), sStance + sClip);
			for (int i = 0; i < STANCE_CHANGER_SKILL_CLIPS.GetLength(0); i++)
			{
				AnimationClip pClip = new AnimationClip { name = STANCE_CHANGER_SKILL_CLIPS[i, 0], length = 1f };
				pClip.AddEvent(new AnimationEvent { time = 0.5f, functionName = STANCE_CHANGER_SKILL_CLIPS[i, 1] });
				pAnimation.AddClip(pClip, pClip.name);
			}
		};
		// Its sided strike has one hit sound: the numbered series its skill loads ends at the second.
		EnginePlayer.AbsentAssets.Add("Audio/Sfx/Skills/" + SkillSidedStrike.AUDIO_PREFIX_ON_APPEAR + "2");
		EnginePlayer.PrefabBuilders[SkillType.StanceSkill.ToString()] = pPrefab => SetField(pPrefab.AddComponent<SkillWrapperBase>(), "m_eSkillType", SkillType.StanceSkill);
	}
}

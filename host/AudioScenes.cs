using UnityEngine;

/// <summary>
/// The sound registry every scene holds (VelsaniaAudioList: its Awake makes it the instance; the code
/// never makes one), with the sounds the game plays by name, each a blank clip (the sounds are not
/// here). The units', heroes' and music clips the game adds itself as it loads them.
/// </summary>
public static partial class Scenes
{
	private static readonly string[] SOUNDS = new string[]
	{
		"Anthill-death", "Anthill_MeleeAttack1", "Anthill_RangedAttack",
		"Anthill_RangedAttack_Impact", "Anthill_Taunt", "BattleDefeat", "BattleVictory",
		"Click_Negative", "Click_Positive", "Click_Positive2", "Collect_Oil", "Collect_Thorium",
		"DailyQuests_Congratulation", "DailyQuests_Greeting", "DailyQuests_Rambling", "Explosion",
		"Feedback_Negative", "GettingThorium", "Hero_LevelUp", "Narrator_ConstructionFinished",
		"Narrator_ResearchCompleted", "Narrator_StartBattle", "Narrator_Upgrade_Requested",
		"Narrator_Victory", "Narrator_WorkerArrived", "NegativeFeedback", "Negative_Click",
		"OnAchievmentUnlocked", "OnNextEnemyButton", "OnNextHeroHUD", "Prepare_Battle",
		"Screen_LevelUp", "Select_Camp", "Select_Factory", "Select_HeroesHall", "Select_MainHall",
		"Select_Research", "Shop_OnBuyHC", "Skill_Full", "Small_Explosion", "StructurePlacement1",
		"StructureSelect", "TargetAlert", "Tutorial_ChangeBallon", "UI_Collect_Reward",
		"UI_FillingBar", "UI_FlipCards", "UI_WarLose", "UI_WarWin", "Unit_ConvertToResources",
		"Unit_Created", "UnitsLimitReached", "ironlady-hero-blastshot", "sticks-hero-rangeattack1",
		"structureAppear",
	};

	private static void BuildAudioList()
	{
		VelsaniaAudioList pList = Root("VelsaniaAudioList").AddComponent<VelsaniaAudioList>();
		pList.m_Audios = new VelsaniaAudioList.AudioItem[SOUNDS.Length];
		for (int i = 0; i < SOUNDS.Length; i++)
			pList.m_Audios[i] = new VelsaniaAudioList.AudioItem { sName = SOUNDS[i], m_AudioClip = (AudioClip)Resources.Load("Sounds/" + SOUNDS[i], typeof(AudioClip)) };
	}
}

/// <summary>
/// Analytics step names for the tutorial. They are numbered from opening the game through the
/// battle, then management and completion, plus one for skipping. Settings attach them with
/// AddAnalytic, and the naming chapter passes the first one to
/// EventsHelper.OnFinishBattleTutorialStep when it starts.
/// </summary>
public class TutorialBattleDefs
{
	// Analytics for drop new tutorial

	// 3. Current Stage: Step 1: Open the Game
	public const string EVENT_OPEN			= "Step 1: Open the Game";
	// 3. Current Stage: Step 2: Connect with name
	public const string EVENT_CONNECT_NAME	= "Step 2: Connect with name";
	// 3. Current Stage: Step 2: Connect with Facebook
	public const string EVENT_CONNECT_FB	= "Step 2: Connect with Facebook";
	// 4. Current Stage: Step 3: Finish Intro
	public const string EVENT_FINISH_INTRO	= "Step 3: Finish Intro";
	// 5. Current Stage: Step 4: Swipe hunter complete
	public const string EVENT_SWIPE_HUNTER	= "Step 4: Swipe hunter complete";
	/// <summary>
	/// Steps 5 to 13 follow the battle. In the full-scale chapter, the golem, goblin, hunter and
	/// gargoyle events are attached to the tatu, beetle, Maximus and mosquito drops, and the
	/// Rothgar swipe event to commanding HERO_CHARGER.
	/// </summary>
	public const string EVENT_LYANA_SKILL	= "Step 5: Use Lyana Skill";
	public const string EVENT_HUNTER_SKILL  = "Step 6: Use Hunter Skill";
	public const string EVENT_ROTHGAR_SKILL	= "Step 7: Use Rothgar Skill";
	public const string EVENT_DROP_GOLEM	= "Step 8: Drop Golems Complete";
	public const string EVENT_ROTHGAR_SWIPE  = "Step 9: Swipe Rothgar complete";
	public const string EVENT_DROP_GOBLIN	= "Step 10: Drop Goblins Complete";
	public const string EVENT_DROP_HUNTER	= "Step 11: Drop Hunter Compelte";
	public const string EVENT_DROP_GARGOYLES= "Step 12: Drop Gargoyles complete";
	public const string EVENT_DESTROY_OVERLORD = "Step 13: Overlord Destroyed – Completed Battle Tutorial";

	// 7. Management 
	public const string EVENT_COLLECT_RESOURCE = "Step 14: Collected resources";
	/// <summary>
	/// Steps 14 to 24 are named for management taps and builds.
	/// </summary>
	public const string EVENT_TAP_SUMMONING_GATE = "Step 15: Tap Summoning Gate";
	public const string EVENT_TAP_SUMMON = "Step 16: Tap Summon";
	public const string EVENT_TAP_GOBLINS = "Step 17: Tap 6 Goblins";
	public const string EVENT_TAP_FINISH_NOW = "Step 18: Tap Finish now";
	public const string EVENT_TAP_QUESTS = "Step 19: Tap Globe of Quests";
	public const string EVENT_TAP_CLOSE = "Step 20: Tap Close";
	public const string EVENT_TAP_SHOP = "Step 21: Tap Shop";
	public const string EVENT_TAP_ALTAR = "Step 22: Tap Altar";
	public const string EVENT_BUILD_ALTAR = "Step 23: Build Altar";
	public const string EVENT_COMPLETE_ALTAR = "Step 24: Complete Altar";

	public const string EVENT_COMPLETE_TUTORIAL = "Step 25: Complete Tutorial";

	public const string EVENT_SKIP_TUTORIAL = "Step X: Skip Tutorial";
}

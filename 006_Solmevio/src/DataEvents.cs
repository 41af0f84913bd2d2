/*
 * Holds the string keys the game uses for events and analytics, as compile-time constants grouped
 * by a bracketed category prefix, plus two empty marker classes. The full analytics names are
 * written out as literals rather than built from the PRE_ constants, so each name is
 * self-contained. Within a category the short letter after the prefix ("a.", "b.", ...) sets the
 * order of the names. A few groups (conversion sources, battle and quest states) are bare words
 * with no prefix. Nothing here holds state or runs logic; other code only reads these values.
 */
using System;
using UnityEngine;

public class DataEvents
{
	/// <summary>
	/// Plain event keys with no bracket prefix, unlike the analytics names below; the value of each
	/// matches its identifier after the EVT_ or ANALYTICS_ part.
	/// </summary>
	public const string EVT_START_WAVE = "START_WAVE";
	public const string EVT_FINISH_WAVE = "FINISH_WAVE";
	public const string EVT_HERO_DEATH = "HERO_DEATH";
	public const string ANALYTICS_MNG_TRAINTROOP = "MNG_TRAINTROOP";
	/// <summary>
	/// Empty marker type deriving from UnityEngine.Object, with only a public parameterless
	/// constructor and no fields, so an instance carries its type and nothing else.
	/// </summary>
	public class StarWave : UnityEngine.Object
	{
		public StarWave()
		{
		}
	}

	/// <summary>
	/// Same shape as StarWave: an empty UnityEngine.Object subclass with no data.
	/// </summary>
	public class FinishWave : UnityEngine.Object
	{
		public FinishWave()
		{
		}
	}

	/// <summary>
	/// Short source labels with no category prefix; most are single words, but "Find Match"
	/// contains a space and REARM's value is "RearmTrap", so the value does not always repeat the
	/// identifier.
	/// </summary>
	public const string SC_CONVERTION_AQUISITION_CLAN = "Clan";
	public const string SC_CONVERTION_AQUISITION_SHOP = "Shop";
	public const string SC_CONVERTION_AQUISITION_RESEARCH = "Research";
	public const string SC_CONVERTION_AQUISITION_CONSTRUCTION = "Construction";
	public const string SC_CONVERTION_AQUISITION_UPGRADE = "Upgrade";
	public const string SC_CONVERTION_AQUISITION_REARM = "RearmTrap";
	public const string SC_CONVERTION_AQUISITION_TRAIN = "Train";
	public const string SC_CONVERTION_AQUISITION_FINDMATCH = "Find Match";
	/// <summary>
	/// Each PRE_ constant spells the prefix that the full names below already contain as literal
	/// text; editing a PRE_ value does not change any of those names, so a renamed category has to
	/// be edited in every literal.
	/// </summary>
	private const string PRE_SHOP = "[SHOP] ";
	/// <summary>
	/// The letter after "[SHOP] " sets the order within the shop group, not the order of
	/// declaration: IAP Purchase is "a.", First Purchase is "b.", and PURCHASE_POINT has no letter
	/// at all.
	/// </summary>
	public const string ANALYTICS_SHOP_IAP_PURCHASE = "[SHOP] a. IAP Purchase";
	public const string ANALYTICS_SHOP_PURCHASE_POINTS = "[SHOP] e. Purchase points";
	public const string ANALYTICS_SHOP_OPEN_CLOSE_SHOP = "[SHOP] g. IAP not Purchased";
	public const string ANALYTICS_SHOP_PURCHASE_MOTIVATION = "[SHOP] c. Purchase motivation";
	public const string ANALYTICS_SHOP_FILL_STORAGE = "[SHOP] i. Fill Storages";
	public const string ANALYTICS_SHOP_FILL_STORAGE_FIRST_TIME = "[SHOP] j. Fill Storages for the first time";
	public const string ANALYTICS_SHOP_PURCHASE_POINT = "[SHOP] Purchase points";
	public const string ANALYTICS_SHOP_SOFT_CURRENCY_CONVERTION_OVERVIEW = "[SHOP] h. Soft Currency Conversion Overview";
	public const string ANALYTICS_SHOP_FIRST_PURCHASE = "[SHOP] b. First Purchase";
	public const string ANALYTICS_SHOP_PURCHASE_PROCESS_STATUS = "[SHOP] d. Purchase process status";
	public const string ANALYTICS_SHOP_USER_SEGMENTATION = "[SHOP] f. User Segmentation";
	public const string ANALYTICS_SHOP_BUY_WORKER = "[SHOP] k. Worker";
	public const string ANALYTICS_SHOP_BUY_SHIELD = "[SHOP] l. Shield";
	public const string ANALYTICS_SHOP_OIL_SPENT_DROPPING_HERO = "[SHOP] m. Oil Spent Dropping Hero";
	public const string ANALYTICS_SHOP_CRYSTAL_SPENT_DROPPING_HERO = "[SHOP] n. Crystal Spent Dropping Hero";
	private const string PRE_USA = "[UI] ";
	public const string ANALYTICS_USA_TAP_BTN = "[UI] a. Tap button distribution";
	public const string ANALYTICS_USA_CRYSTAL_POPUP_ACCEPTED = "[UI] b. Not enough Crystal popup accepted";
	public const string ANALYTICS_USA_FINISH_NOW_CLICKED = "[UI] c. Finish Now Clicked";
	/// <summary>
	/// Unlike the other category prefixes in this class, PRE_TUTO is public; ANALYTICS_TUTO_START
	/// below carries the same prefix with no letter.
	/// </summary>
	public const string PRE_TUTO = "[TUTORIAL] ";
	public const string ANALYTICS_TUTO_START = "[TUTORIAL] Start Tutorial";
	private const string PRE_BASE = "[BASE] ";
	public const string ANALYTICS_BASE_FINISH_NOW = "[BASE] a. Finish Now";
	public const string ANALYTICS_BASE_UPG_BUILDING = "[BASE] b. Upgrade Building";
	public const string ANALYTICS_BASE_ACHIEVEMENT = "[BASE] c. Achievement";
	public const string ANALYTICS_BASE_TRAINING_BOT = "[BASE] d. Training Bot";
	public const string ANALYTICS_BASE_UPG_BUILDING_INTERVAL = "[BASE] Upgrade Building intervals";
	/// <summary>
	/// The only float among these constants; it is not an event name and shares the [BASE]
	/// neighbourhood only by position.
	/// </summary>
	public const float ANALYTICS_BASE_SETTINGS_VOLUME_OFF = 0.05f;
	private const string PRE_RET = "[RETENTION] ";
	public const string ANALYTICS_RET_START_THE_GAME = "[RETENTION] a. Start the Game";
	public const string ANALYTICS_RET_OPEN_THE_GAME = "[RETENTION] b. Open the Game";
	public const string ANALYTICS_RET_OPEN_THE_GAME_DAILY_ANALYSIS = "[RETENTION] c. Open the Game: Daily analysis";
	public const string ANALYTICS_RET_USER_DISTRIBUTION = "[RETENTION] d. User distribution";
	private const string PRE_GAMEPLAY = "[GAMEPLAY] ";
	public const string ANALYTICS_GAMEPLAY_HERO_USAGE = "[GAMEPLAY] a. Heroes Usage";
	public const string ANALYTICS_GAMEPLAY_SKILL_USAGE = "[GAMEPLAY] b. Skill Usage";
	public const string ANALYTICS_GAMEPLAY_UNIT_USAGE = "[GAMEPLAY] c. Unit Usage";
	public const string ANALYTICS_GAMEPLAY_UNITS_USAGE_IN_BATTLE = "[GAMEPLAY] d. Unit Usage in the Battle";
	public const string ANALYTICS_GAMEPLAY_BATTLE_RESULTS = "[GAMEPLAY] e. Battle Results";
	public const string ANALYTICS_GAMEPLAY_BATTLE_TIMES = "[GAMEPLAY] f. Battle Times";
	public const string ANALYTICS_GAMEPLAY_FIND_MATCH = "[GAMEPLAY] g. Find Match";
	public const string ANALYTICS_GAMEPLAY_HEROES_DEATH = "[GAMEPLAY] h. Heroes Death";
	public const string ANALYTICS_GAMEPLAY_START_BATTLE = "[GAMEPLAY] i. Start Battle";
	public const string ANALYTICS_GAMEPLAY_REVENGE = "[GAMEPLAY] j. Revenge";
	/// <summary>
	/// These tutorial names repeat the "[TUTORIAL] " prefix inline, with letters a., b., c. and n.
	/// for the finish.
	/// </summary>
	public const string ANALYTICS_TUTORIAL_OVERVIEW = "[TUTORIAL] a. Tutorial Overview";
	public const string ANALYTICS_TUTORIAL_TUTORIAL_TIME = "[TUTORIAL] b. Tutorial Time";
	public const string ANALYTICS_TUTORIAL_START = "[TUTORIAL] c. Start Tutorial";
	/// <summary>
	/// No bracket prefix, and the value begins with a period, so this is a fragment to join to
	/// other text rather than a full event name.
	/// </summary>
	public const string ANALYTICS_TUTORIAL_FINISH_STEP = ". Finish step";
	public const string ANALYTICS_TUTORIAL_FINISH_TUTORIAL = "[TUTORIAL] n. Finish Tutorial";
	private const string PRE_CLAN = "[CLAN] ";
	public const string ANALYTICS_CLAN_CREATE = "[CLAN] a. Create";
	public const string ANALYTICS_CLAN_JOIN = "[CLAN] b. Join";
	public const string ANALYTICS_CLAN_DONATION = "[CLAN] c. Donation Request";
	private const string PRE_SOCIAL = "[SOCIAL] ";
	public const string ANALYTICS_SOCIAL_CHAT_MESSAGES = "[SOCIAL] a. Chat Messages";
	public const string ANALYTICS_SOCIAL_PLAYER_NAME = "[SOCIAL] b. Player Name";
	public const string ANALYTICS_SOCIAL_FACEBOOK_CONNECT = "[SOCIAL] c. Facebook connect";
	public const string ANALYTICS_SOCIAL_EVERYPLAY = "[SOCIAL] d. Everyplay";
	public const string ANALYTICS_SOCIAL_FACEBOOK_INVITE = "[SOCIAL] e. Facebook invite";
	public const string ANALYTICS_SOCIAL_FACEBOOK_SHARE = "[SOCIAL] e. Facebook share";
	public const string PRE_MILESTONE = "[MILESTONE] ";
	/// <summary>
	/// Read as plain strings, the milestone names sort in the intended order: '.' sorts before
	/// digits and letters, so "a. Start" comes before "a2." and "a3.", and "n. Finish step 8" comes
	/// before "n2." through "n5." for steps 9 to 12.
	/// </summary>
	public const string ANALYTICS_MILESTONE_START_GAME = "[MILESTONE] a. Start the Game";
	public const string ANALYTICS_MILESTONE_START_DOWNLOAD_BUNDLES = "[MILESTONE] a2. Start Download Asset Bundles";
	public const string ANALYTICS_MILESTONE_DOWNLOAD_BUNDLES_DONE = "[MILESTONE] a3. Download Asset Bundles Done";
	public const string ANALYTICS_MILESTONE_LOADING_START = "[MILESTONE] b. Loading Sceen Start";
	public const string ANALYTICS_MILESTONE_LOADING_DONE = "[MILESTONE] c. Loading Sceen Done";
	public const string ANALYTICS_MILESTONE_CONNECTING_SERVER = "[MILESTONE] d. Connecting Server Start";
	public const string ANALYTICS_MILESTONE_CONNECTING_SERVER_DONE = "[MILESTONE] e. Connecting Server Done";
	public const string ANALYTICS_MILESTONE_START_LOAD_TUTORIAL = "[MILESTONE] e2. Start Load Tutorial";
	public const string ANALYTICS_MILESTONE_START_TUTORIAL = "[MILESTONE] f. Start Tutorial";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP1 = "[MILESTONE] g. Finish step 1";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP2 = "[MILESTONE] h. Finish step 2";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP3 = "[MILESTONE] i. Finish step 3";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP4 = "[MILESTONE] j. Finish step 4";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP5 = "[MILESTONE] k. Finish step 5";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP6 = "[MILESTONE] l. Finish step 6";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP7 = "[MILESTONE] m. Finish step 7";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP8 = "[MILESTONE] n. Finish step 8";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP9 = "[MILESTONE] n2. Finish step 9";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP10 = "[MILESTONE] n3. Finish step 10";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP11 = "[MILESTONE] n4. Finish step 11";
	public const string ANALYTICS_MILESTONE_TUTORIAL_STEP12 = "[MILESTONE] n5. Finish step 12";
	public const string ANALYTICS_MILESTONE_TUTORIAL_COMPLETE = "[MILESTONE] o. Tutorial Complete";
	public const string ANALYTICS_MILESTONE_ATTACK_DONE = "[MILESTONE] p. Attack Done";
	/// <summary>
	/// Anthill levels 2 to 10 take the letters q to y, one level per letter, straight after "p.
	/// Attack Done".
	/// </summary>
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL2 = "[MILESTONE] q. Anthill Level 2";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL3 = "[MILESTONE] r. Anthill Level 3";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL4 = "[MILESTONE] s. Anthill Level 4";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL5 = "[MILESTONE] t. Anthill Level 5";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL6 = "[MILESTONE] u. Anthill Level 6";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL7 = "[MILESTONE] v. Anthill Level 7";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL8 = "[MILESTONE] w. Anthill Level 8";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL9 = "[MILESTONE] x. Anthill Level 9";
	public const string ANALYTICS_MILESTONE_ANTHILL_LEVEL10 = "[MILESTONE] y. Anthill Level 10";
	/// <summary>
	/// After "z." the series continues as "za.", "zb.", "zc.", which sort after "z." because '.'
	/// sorts before 'a', keeping Heroes Hall levels 2 to 5 in order.
	/// </summary>
	public const string ANALYTICS_MILESTONE_HEROES_HALL_LEVEL2 = "[MILESTONE] z. Heroes Hall Level 2";
	public const string ANALYTICS_MILESTONE_HEROES_HALL_LEVEL3 = "[MILESTONE] za. Heroes Hall Level 3";
	public const string ANALYTICS_MILESTONE_HEROES_HALL_LEVEL4 = "[MILESTONE] zb. Heroes Hall Level 4";
	public const string ANALYTICS_MILESTONE_HEROES_HALL_LEVEL5 = "[MILESTONE] zc. Heroes Hall Level 5";
	public const string PRE_TAPJOY = "[TAPJOY] ";
	public const string ANALYTICS_TAPJOY_SHOW_OFFERWALL = "[MILESTONE] Show Offerwall";
	public const string ANALYTICS_TAPJOY_WON_CRYSTAL = "[MILESTONE] Won Free Crystal";
	public const string ANALYTICS_TAPJOY_SYNCH_SERVER = "[MILESTONE] Synch Server";
	public const string ANALYTICS_TAPJOY_SYNCH_ERROR = "[MILESTONE] Synch Error";
	public const string PRE_REPLAY = "[REPLAY] ";
	public const string ANALYTICS_REPLAY_WATCH = "[REPLAY] Watch";
	public const string PRE_1ST_SESSION = "[1ST_SESSION] ";
	public const string PRE_ASSETBUNDLES = "[ASSETBUNDLES] ";
	public const string ANALYTICS_AB_OVERVIEW = "[ASSETBUNDLES] Overview";
	/// <summary>
	/// Only ANALYTICS_AB_OVERVIEW uses the "[ASSETBUNDLES] " prefix; the start, finish, error and
	/// retry download names are filed under "[1ST_SESSION] ".
	/// </summary>
	public const string ANALYTICS_AB_STARTDOWNLOAD = "[1ST_SESSION] AB Start Download";
	public const string ANALYTICS_AB_FINISHDOWNLOAD = "[1ST_SESSION] AB Finish Download";
	public const string ANALYTICS_AB_ERROR = "[1ST_SESSION] AB Error";
	public const string ANALYTICS_AB_DOWNLOADAGAIN = "[1ST_SESSION] AB Download Again";
	public const string PRE_INITIALIZATION = "[INITIALIZATION] ";
	/// <summary>
	/// The value contains the literal text "&lt;State&gt;"; nothing in this class replaces it, so
	/// the stored string is sent as-is unless a caller changes it.
	/// </summary>
	public const string ANALYTICS_INITIALIZE_GENERIC = "[1ST_SESSION] <State>";
	public const string ANALYTICS_INITIALIZE_OVERVIEW = "[INITIALIZATION] Overview";
	/// <summary>
	/// Bare status words with no prefix, split into battle states (searched, started, finished) and
	/// quest states (completed, collected).
	/// </summary>
	public const string APMETRIX_BATTLE_SEARCHED = "Searched";
	public const string APMETRIX_BATTLE_STARTED = "Started";
	public const string APMETRIX_BATTLE_FINISEHD = "Finished";
	public const string APMETRIX_QUEST_COMPLETED = "Completed";
	public const string APMETRIX_QUEST_COLLECTED = "Collected";
}

/*
 * Holds the game's shared tuning values and lookup tables in one place: enums for clan ranks, log
 * categories and publishers, version and API strings, display colors, timings, GUI layer depths,
 * gameplay limits, resource paths and PlayerPrefs keys. Members marked const are fixed at compile
 * time and copied into every place that reads them. The static fields can be reassigned or filled
 * in while the game runs. The class is abstract and inherits from CommonDefs, so its members are
 * reached through the type name rather than an instance.
 */
using UnityEngine;

public abstract class Defs : CommonDefs
{
	/// <summary>
	/// Ranks carry explicit values 1 to 4 with NONE last, so reordering or adding members leaves
	/// the existing numbers unchanged.
	/// </summary>
	public enum CLAN_PATENTS{
		GENERAL = 1,
		CAPTAIN = 2,
		SERGEANT = 3,
		NONE = 4
	}

    /// <summary>
    /// Shares its name with UnityEngine.LogType: inside Defs the bare name means this enum, while
    /// other classes write Defs.LogType, as ErrorExceptionHandler.Send does. Values are implicit, 0
    /// to 6 in declaration order, so inserting a member anywhere but the end shifts every value
    /// after it.
    /// </summary>
    public enum LogType : int
    {
        CheatReport,
        BugReport,
        ErrorLog,
        ClientActionPerformed,
        ProgressRestoreFromLocalSave,
        OtherGameLogs,
        WSErrorLog
    }

   	/// <summary>
   	/// Explicit values 1 to 7 keep each publisher's number fixed whatever the member order.
   	/// </summary>
   	public enum Publisher_e : int
	{
		RENRENOR = 1,
		Z2 = 2,
		GB = 3,
		RENRENOR_MT = 4,
		DDG_MT = 5,
		TREXMT = 6,
		ELLAVAN = 7
	}
	
    // Game Info
    public const int 	GAME_ID = 43300;
    public const string GAME_VERSION = "v.1.3.7.3"; // Patch version.Minor.Majorversion.client_subversion
	/// <summary>
	/// Separate from GAME_VERSION, which adds a leading v. and a fourth part, so bumping one string
	/// does not update the other.
	/// </summary>
	public const string WS_API = "1.3.7";
	public const string ASSET_BUNDLE_VERSION = "7.0";
	public const string REPLAY_VERSION = "native.v3";
	public const string GAME_NAME = "Armies & Ants";
	public const int GAME_VERSION_NUMBER = 64;
	public const int GAME_VERSION_BASE = 3;

    /// <summary>
    /// Color is a struct, not a const type, so colors are static readonly: built once when Defs is
    /// first used and not reassignable after.
    /// </summary>
    public static readonly Color DAMAGE_TYPE_COLOR_NORMAL = Color.white;
	public static readonly Color DAMAGE_TYPE_COLOR_MAGIC = new RenrenorColor("#5c63eb");
	public static readonly Color DAMAGE_TYPE_COLOR_ICE = Color.cyan;
	public static readonly Color DAMAGE_TYPE_COLOR_VENON = Color.green;	
	public static readonly Color DAMAGE_TYPE_COLOR_DEFAULT = Color.white;
	public static readonly Color DAMAGE_TYPE_COLOR_HEALING = new Color(1f, 0.25882354f, 0.95686275f);
	public static readonly Color RESOURCE_THORIUM_TEXT_COLOR = new Color(0.6509804f, 1f, 1f);
	public static readonly Color RESOURCE_NANO_TEXT_COLOR = new Color(0.7882353f, 0.5411765f, 1f);
	public static readonly Color RESOURCE_CASH_TEXT_COLOR = new Color(1f, 0.8666667f, 0.007843137f);
	public static readonly Color RESOURCE_DEFAULT_TEXT_COLOR = Color.yellow;

	public static readonly Vector3 DAMAGE_TYPE_OFFSET_VENON = new Vector3(10, 10, 0);//Offset para mostrar mejor el daño de nuevo tipo
	public static int MAX_PAUSED_TIME = 60;
	public static float DAMAGE_FLOATING_TEXT_SPEED = 0.35f; // Time in seconds for the floating damage text to move

	public static float TOWER_FLOATING_TEXT_SPEED = 0.375f; // Time in seconds for the floating damage text to move
	public static float TOWER_FLOATING_TEXT_DURATION = 5;

	//New neutral Color	
	public static readonly Color GUI_LIGHT_YELLOW_COLOR = new Color(249f / 255f, 251f / 255f, 128f / 255f);
	/// <summary>
	/// Each channel is an 8-bit value divided by 255 to reach Unity's 0 to 1 range, e.g. 239f /
	/// 255f is about 0.937 and 0f stays 0.
	/// </summary>
	public static readonly Color GUI_STRONG_YELLOW_COLOR = new Color(239f / 255f, 219f / 255f, 0f);

	/// <summary>
	/// Integer numerators still give fractions because the float divisor makes the division
	/// floating point: 108 / 255f is about 0.424, while 108 / 255 would be 0.
	/// </summary>
	public static readonly Color GUI_DISABLED_TEXT_COLOR = new Color(108 / 255f, 108 / 255f, 108 / 255f);
	public static readonly Color GUI_BLUE_COLOR = new Color(2f/255f, 215f/255f, 255f/255f);
    public static readonly Color GUI_LIGHT_RED_COLOR = new Color(252f / 255f, 134f / 255f, 134f / 255f);
    /// <summary>
    /// The fourth argument is alpha, 175 / 255 or about 0.686, so this color is partly see-through;
    /// the three-argument colors get alpha 1.
    /// </summary>
    public static readonly Color GUI_BTN_LBL_DISABLED = new Color(180 / 255f, 180 / 255f, 180 / 255f, 175 / 255f);

	public static readonly Color HEALTHBAR_COLOR_BACKGRUOUND = Color.gray;
	public static readonly Color HEALTHBAR_COLOR_FULL = Color.green;
	public static readonly Color HEALTHBAR_COLOR_HALF = Color.yellow;
	public static readonly Color HEALTHBAR_COLOR_QUARTER = Color.red;

	public static readonly Color GUI_COLOR_COLLECT_RESOURCE_FULL_THORIUM = new Color(0, 1, 1);
	public static readonly Color GUI_COLOR_COLLECT_RESOURCE_FULL_NANO = new Color(0.6039216f, 0.03529412f, 0.92941177f);
	public static readonly Color GUI_COLOR_COLLECT_RESOURCE_NORMAL = Color.white;

	//Default this value to're not playing a war	
	public static readonly Color GUI_WAR_COLOR = new Color();

	public static readonly Color GUI_LIST_DARK_COLOR = new Color(189 / 255.0f, 210 / 255.0f, 225 / 255.0f, 1);
	public static readonly Color GUI_LIST_SELECTOR_GREEN = new Color(0 / 255.0f, 210 / 255.0f, 25 / 255.0f, 1);
	public static readonly Color GUI_BUTTON_GREEN_TOP = new Color(162 / 255.0f, 255 / 255.0f, 0 / 255.0f, 1);
	public static readonly Color GUI_BUTTON_GREEN_BOT = new Color(55 / 255.0f, 255 / 255.0f, 0 / 255.0f, 1);
	public static readonly Color GUI_BUTTON_RED = new Color(250 / 255.0f, 0 / 255.0f, 0 / 255.0f, 1);
    public static readonly Color GUI_BUTTON_PURPLE = new Color(210 / 255.0f, 19 / 255.0f, 233 / 255.0f);
    /// <summary>
    /// Chat colors are hex text rather than Color values, and plain static fields, so they can be
    /// changed at runtime.
    /// </summary>
    public static string GUI_CHAT_COLOR_PLAYER_NAME = "#fdfc86";
	public static string GUI_CHAT_COLOR_CONTENT_PUBLIC = "#ffffff";
	public static string GUI_CHAT_COLOR_CONTENT_CLAN = "#a7edff";
	public static string GUI_CHAT_COLOR_SYSTEM = "#ffd5a7";
	public static string GUI_CHAT_COLOR_DEV = "#c4ffb6";
	public static string GUI_CHAT_COLOR_WAR_ALLY = "#";
	public static string GUI_CHAT_COLOR_WAR_ENEMY = "#";
    public static readonly POINTER_INFO.INPUT_EVENT GUI_PRESS_EVENT = POINTER_INFO.INPUT_EVENT.PRESS;

	// Changed base values so we don't steal before 15 mins
	public static float BUILDINGS_MAX_STEAL_DEFAULT = 0.3f;

	/// <summary>
	/// Like the default above, each steal fraction starts at 0.3f and, not being readonly or const,
	/// can be changed at runtime.
	/// </summary>
	public static float BUILDINGS_STEAL_PERCENT_OIL = 0.3f;
	public static float BUILDINGS_STEAL_PERCENT_THORIUM = 0.3f;

	public static float BUILDINGS_CURRENT_STEAL_PERCENT_OIL = 0.3f;
	public static float BUILDINGS_CURRENT_STEAL_PERCENT_THORIUM = 0.3f;

	/// <summary>
	/// Eleven slots, indices 0 to 10, all zero until written; the field is not readonly, so the
	/// whole array can also be swapped.
	/// </summary>
	public static int[] BUILDINGS_MAX_STEAL_OIL = new int[11];

	public static int[] BUILDINGS_MAX_STEAL_THORIUM = new int[11];

	/// <summary>
	/// MAX_BOT_SPAWN can be given a new EncodedInt at runtime, while readonly fixes the MAX_WORKER
	/// reference.
	/// </summary>
	public static EncodedInt MAX_BOT_SPAWN = new EncodedInt(30);
    public static readonly EncodedInt MAX_WORKER = new EncodedInt (5);
    public static string TUTORIAL_CLEAR = "ManagementTutorialFinished";

    public const float AI_HERODEF_TICKTIME = 1.5f;

	public const float HEALTHBAR_SIZE_SCALE_HERO = 1;
	public const float HEALTHBAR_SIZE_SCALE_ENEMY = 0.5f;
	public const float HEALTHBAR_SIZE_SCALE_MAIN_HALL = 2;
	public const float HEALTHBAR_SIZE_SCALE_TOWER = 1f;
	public const float HEALTHBAR_SIZE_SCALE_BARRIER = 0.5f;
	public const float HEALTHBAR_SIZE_SCALE_SMALL_HEIGHT = 0.75f;

	public const float GUI_LAYER_GLOBAL_TEXT_INFO = -600;
	public const float GUI_LAYER_ACTION_SELECT_MENU = -50;
	public const float GUI_LAYER_HEALTH_BAR = 5;
	public const float GUI_LAYER_OBJECT_ICON = -40;
	public const float GUI_LAYER_PROGRESS_ICON = 30;
	public const float GUI_LAYER_TUTORIAL_ARROW = 10;
	public const float GUI_LAYER_COLLECT_ICON = 20;
	public const float GUI_LAYER_GAME_TEXT_INFO = 4;	

	public const float TOWER_SELL_RECOVER = 0.5f;
	public const int SHOPPING_ITEM_STARTER_PACK_ID = 8;
	public const int SHOPPING_ITEM_WORKER_PACK_ID = 9;
	public const int SHOPPING_ITEM_COFFEE = 10;
	public const int SHOPPING_ITEM_MAX_TEXTURE_IDX = 4;

	public const int RESOURCES_MAX_ANIMATE_SPRITE = 10;
	public const int RESOURCES_MIN_COLLECTABLE = 20;

	public const float BATTLE_SAVE_INTERVAL = 60.97f; // to save every battle update at a different frame rate
	public const float BATTLE_CONFIRM_ATTACK_TIME = 60; // Time after which you go back to enemies panel forsearching for opponents (one minute)
	public const float BATTLE_ATTACKING_TIME = 60; //force exit a battle after this amount of seconds is over

    public const int BATTLE_MAX_PARTICLE_INSTANCE_STEAL = 5;
    public const int BATTLE_MAX_PARTICLE_INSTANCE_SHOOT = 8;
  	public const float BASE_RECOVERY_TIME = 3;
  
	public const float BATTLE_HEALTH_BAR_TIMER = 3;
	public const float BATTLE_HEALTH_BAR_DESPAWN_DURATION = 0.3f; // duration time for the heal bar  despawn animation
	public const int BATTLE_FAKE_BASE_ID = -991;

	public const int BUILDING_FIRST_LEVEL = 0;
	public const int BUILDING_INVULNERABLE_LEVEL = 99;
	public const float BUILDING_TILE_SIZE = 2.5f;

	public const float BASE_DESTROY_VICTORY_CONDITION = 0.5f;
        
	public const int DOWNLOAD_MAX_ATTEMPTS_XML = 5;
	public const int DEFAULT_TIME_OUT = 6;
	public const int MAX_IDLE_TIME = 120;
	public const int DEFAULT_CACHE_LIFE_TIME = 60; // one minute
	public const int GAMECENTER_TIMEOUT = 5;

	public const float DEFAULT_ANIM_DUR  = 0.6f;
    public const float GOLD_MINE_UNDER_ATACK_ICON_BLINK = 0.3f;
	public const float INGAME_ANIM_DURATION  = 1.0f;
	public const float INGAME_FADE_DURATION  = 0.3f;

	public const float ANIMATION_RESOURCE_INTERVAL = 0.04f;
	public const float ANIMATION_RESOURCE_DURATION = 0.7f;

	public const float GUI_TUTORIAL_BORDER_DURATION = 0.30f;
	public const float GUI_TUTORIAL_TEXT_APPEAR_TIME = 0.05f;

	public const float GUI_CARD_FLIP_DURATION = 0.50f;
	public const float GUI_NANOBOTS_FEEDBACK_INTERVAL = 1.0f;
	public const float GOLD_MINE_MESSAGE_ALERT_INTERVAL = 5.00f;
	public const string GUI_ORANGE_COLOR_HEX = "[#FF771F]";

	public const string IGNORE_SERVER_SAVE = "none";

	/// <summary>
	/// Folder prefixes end with a slash so a file name can be appended directly. HD_ICONS_PATH and
	/// ICONS_PATH hold the same text, as do the two league paths, so changing one of a pair does
	/// not move the other.
	/// </summary>
	public const string HD_ICONS_PATH = "Textures/GUI/ClanBadge/tex128/";
	public const string ICONS_PATH = "Textures/GUI/ClanBadge/tex128/";
	public const string LEAGUE_HD_ICONS_PATH = "Textures/GUI/LeagueBadge/HD/";
	public const string LEAGUE_SD_ICONS_PATH = "Textures/GUI/LeagueBadge/HD/";
	public const string ICONS_ACHIEVES_PATH = "Textures/GUI/AchievementsGroups/";
	public const string PATENT_ICON_PATH = "Textures/GUI/ClanPatentIcon/";

	public const int MAX_CLAN_ICONS_NORMAL = 18;
	public const int MAX_CLAN_ICONS_VIP = 19;

	public const string SERVER_RESPONSE_ERROR_NO_DATA = "ERROR_NO_DATA";

	public const int MAX_CHAT_ITEM = 50;
	public const string CHAT_COLOR_PLAYER_MESSAGE = "";

	//Moved from WarManager to be used as reference from another classes
	public const string WAR_ACTIVE = "WAR_ACTIVE";
	public const string NO_WAR = "NO_WAR";
	public const string WAR_RESULT = "WAR_RESULT";
	/// <summary>
	/// The value is WAR_PREPARE, not the constant's own name, so any state text compared with
	/// PRE_WAR must carry that value.
	/// </summary>
	public const string PRE_WAR = "WAR_PREPARE";

	public const string WAR_END_TIMEOUT_LABEL = "WarEndLabel";

	public const int MIN_DONATION_SUGAR = 100;

	public const int CLAN_LOWEST_LEAGUE = 10; // Bronze league
	public const int CLAN_WAR_MIN_MEMBERS_REQUIRED = 10;

    public const float BGM_DURATION_FADE_OUT = 0.5f;
    public const float BGM_DURATION_FADE_IN = 0.8f;
    public const int PLAYER_NAME_CHANGE_COOLDOWN = 7;
    public static int PUSH_NOTIFICATION_SHIELD_TIME = 15;
    public static int PUSH_NOTIFICATION_INACTIVE_TIME = 3;
    public const int TUTORIAL_ATTACK_TIP_MAXIMUM_AGE = 15;

    public const int TUTORIAL_ATTACK_TIP_SESSIONS = 5;

    public const float TUTORIAL_BATTLE_AUTO_SKIP_TIME = 9;

    /// <summary>
    /// These keys name data already written to PlayerPrefs; changing a key's text leaves values
    /// stored under the old text unread.
    /// </summary>
    public const string PLAYERPREFS_CACHED_OPPONENTS = "CachedOpponents";
    public const string PLAYERPREFS_DONATION = "BankDonationValue";
    public const string PLAYERPREFS_CLAN_NOTIFICATION = "ClanNotifications";
    public const string PLAYERPREFS_PLAYER_VISITED_CLAN = "PlayerVisitedClan";
    public const string PLAYERPREFS_HAS_SHOWN_WARINFO = "HasShownWarInfoPopup" ;
	public const string PLAYERPREFS_ENEMIES_IGNORE_LIST = "EnemiesIgnoreList";
    public const string PLAYERPREFS_WAR_REQUESTED = "WarRequestedList";

	/// <summary>
	/// Rank caps are 1, 5 and 50 beside a member total of 50, so the sergeant cap alone can reach a
	/// full clan.
	/// </summary>
	public const int TOTAL_LEAGUES = 10;
	public const int CLAN_MAX_GENERAL = 1;
	public const int CLAN_MAX_CAPTAINS = 5; 
	public const int CLAN_MAX_SERGEANT = 50; 
	public const int TOTAL_CLAN_MEMBERS = 50;
    public const float REVENGE_TIME = 30;
    /// <summary>
    /// HIDE_SKINS and HIDE_SKINS_ONFINDMATCH are const bools, so checks on them are fixed when the
    /// code is built and changing one needs a rebuild.
    /// </summary>
    public const bool HIDE_SKINS = false;
    /// <summary>
    /// Unlike the consts around them, the IAP waits are static readonly, set when Defs initializes
    /// rather than copied into each caller.
    /// </summary>
    public static readonly float IAP_RETRY_WAITTIME = 2f;
    public static readonly float IAP_RETRY_MAX_UNTIL_ERROR = 10f;
    public const bool HIDE_SKINS_ONFINDMATCH = true;
	public const float DEFAULT_LIST_FADE_TIME = 0.075f;
}

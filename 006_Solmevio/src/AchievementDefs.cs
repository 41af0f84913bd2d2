/*
 * Shared constants for quests and achievements: the codes of events that can be reported, whether
 * an entry is a quest or an achievement, the group it is listed under and the kind of reward it
 * pays. Everything here is a constant, an enum or a static array, so nothing has to be created or
 * called in any order before use.
 */
using UnityEngine;

public class AchievementDefs
{
    // max number of different events
    public const int      MAX_EVENTS = 50;

    /// <summary>
    /// Codes start at 1 and run without gaps to 46. Every value is written out, so inserting a
    /// member does not renumber the others, and no member has the value 0 that a
    /// default-initialised field would hold.
    /// </summary>
    public enum EVENT_TYPE
    {
	    BOT_TRAINED					        = 1,     
	    BARRIER_BUILT				        = 2,     
	    ALL_TOWERS_UPGRADED		            = 3,     
	    ALL_BARRIERS_UPGRADED		        = 4,     
	    DEFENCE_SUCCESSFULY			        = 5,     
	    THORIUM_COLLECTED			        = 6,     
	    OIL_COLLECTED				        = 7,     
	    WAR_JOINED					        = 8,     
	    THORIUM_DONATED_TO_CLAN	            = 9,     
	    DEFENDER_DESTROYED_WITH_HERO	    = 10,    
	    BATTLE_SURVIVED				        = 11,    
	    DEFENDER_DESTROYED			        = 12,    
	    BATTLE_WON					        = 13,    
	    ANTHILL_DESTROYED			        = 14,    
	    BATTLE_STARTED				        = 15,    
	    ATTACK_SUCCESSFULY			        = 16,   
	    BEETLE_UPGRADED			            = 17,			
        SPIDER_UPGRADED                     = 18,
        TATU_UPGRADED                       = 19,
        TICK_UPGRADED                       = 20,
        MOSQUITOE_UPGRADED                  = 21,
        BOTS_FACTORY_BUILT                  = 22,
        BOTS_CAMP_BUILT                     = 23,
        BEETLE_TRAINED                      = 24,
        COLLONY_ATTACKED                    = 25,
        BOTS_FACTORY_UPGRADED               = 26,
        BOTS_CAMP_UPGRADED                  = 27,
        THORIUM_EXTRACTOR_BUILT             = 28,
	    OIL_DRILLER_BUILT					= 29,
	    OIL_STORAGE_UPGRADED				= 30,
	    THORIUM_STORAGE_UPGRADED			= 31,
	    THORIUM_EXTRACTOR_UPGRADED			= 32,
	    OIL_DRILLER_UPGRADED				= 33,
        ANTHILL_UPGRADED                    = 34,
		CLAN_JOINED 						= 35,
		WAR_ENEMY_ATTACKED 					= 36,
		LIGHT_TOWER_BUILT 					= 37,
		IMPROVEMENT_CENTER_BUILT 			= 38,
		HEROES_HALL_BUILT 					= 39,
		SKILL_POINT_SPENT 					= 40,
		HEROES_HALL_UPGRADED 				= 41,
		MAXIMUS_LEVEL_UP					= 42,
		IRONLADY_LEVEL_UP					= 43,
		TESLA_LEVEL_UP						= 44,
		CHARGER_LEVEL_UP					= 45,
		HEAVY_TOWER_BUILT					= 46,
    }

    public enum ACHIEVEMENT_TYPE
    {
        QUEST = 0,
        ACHIEVEMENT = 1,
    }

    /// <summary>
    /// None comes last at 9, after Completed, so it is not the zero value; a field of this type
    /// left at its default reads as Battle.
    /// </summary>
    public enum GROUP_TYPE
    {
        Battle = 0,
        Tech = 1,
        Army = 2,
        Clan = 3,
        Production = 4,
        Evolution = 5,
        Defense = 6,
        Hero = 7,
        Completed = 8,
		None = 9
    }

    /// <summary>
    /// A field of this type left at its default reads as GEM, which is 0.
    /// </summary>
    public enum REWARD_TYPE
    {
        GEM = 0,
        THORIUM = 1,
        OIL = 2
    }

    /// <summary>
    /// The five unit upgrade events, codes 17 to 21, in enum order. Static readonly fixes only the
    /// array reference; its elements can still be reassigned.
    /// </summary>
    public static readonly EVENT_TYPE[] m_vResearchUpgrade = { EVENT_TYPE.BEETLE_UPGRADED, EVENT_TYPE.SPIDER_UPGRADED, EVENT_TYPE.TATU_UPGRADED, EVENT_TYPE.TICK_UPGRADED, EVENT_TYPE.MOSQUITOE_UPGRADED };
}

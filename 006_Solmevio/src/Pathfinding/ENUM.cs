using System;

public enum WebServiceEngine {
	NONE,
	WWW, //Uses WWW.cs, the default engine from Unity3d
	BestHttp //Uses the best http plugin I could found
}; //enum WebService

public enum MISSION {
    TreasureHunt,
    TotalDestruction,
    CaptureTheFlag,
    Survival,
    RescueMission,
    BossEvent,
    BalanceTest
};


public enum SkillUseMode {
    Target,
    Activation,
    Passive,
};

public enum VISION_TYPE {
	[LokakiID(348)]
    Default = VISION_TYPE.All, 
	[LokakiID(348)]
    None = 0x000, 
	[LokakiID(348)]
    All = 0x001, 

	[LokakiID(349)]
    GroundOnly = 0x002, 
	/// <summary>
	/// AirOnly is 3, which is GroundOnly | All in bits, so these values are best compared for
	/// equality and not tested as bit masks.
	/// </summary>
	[LokakiID(350)]
    AirOnly = 0x003,
	[LokakiID(1840)]
    HeroOnly = 0x004
};


public enum REACH_WAY {
    NONE,
    PATH,
    FREE_MOVE,
    OBSTACLES,
};

public enum SHOPPING_SECTION {
    None,
    Recommended,
    Attack,
    Production,
    Bank,
    Defense,
    Shield,
};

public enum ThreadCount
{
    /// <summary>
    /// The negative values ask for an automatic thread count. None is 0 and One..Eight follow as 1
    /// to 8, so a cast to int gives the thread count directly.
    /// </summary>
    AutomaticLowLoad    = -1,
    AutomaticHighLoad    = -2,
    None                = 0,
    One,
    Two,
    Three,
    Four,
    Five,
    Six,
    Seven,
    Eight,
}

namespace Pathfinding
{
    ///<summary>
    ///Heuristic optimization mode. This is an enum field in the editor.\n
    ///Different heuristic optimization modes.
    ///</summary> 
    public enum HeuristicOptimizationMode
    {
        None,

        Random,
        
        RandomSpreadOut,
        
        Custom
    };
}


public static class TowerDefs {
    public const float ROTATION_SPEED = 300f;

    public const float DISTANCE_TOLERANCE = 0f;

    public const string ANIMATION_BUILDING = "Building";
    public const string ANIMATION_IDLE = "Idle";
    public const float ANIMATION_DESTROY_SPEED = 1.5f;
    public const string ANIMATION_FIRE = "Fire";
    public const string ANIMATION_UPGRADE = "Upgrade";
    
    public const string AUDIO_BUILD = "TowerBuild";
    public const string AUDIO_DESTROYED = "TowerDestroyed";
    public const string AUDIO_ELETRIC_SHOOT_1 = "TowerEletricShoot1";
    public const string AUDIO_SELL = "TowerSell";
    public const string AUDIO_UPGRADE = "TowerUpgrade";
};

public enum NAME_VALIDATION {
    Default,
    Atlas,
    None,
};


[Flags]
public enum OfferTriggerDefs
{
    None = 0,

    // Trigger list (put numbers in the powers of two for BitFlag purpose!)

    OnBattleFinish = (1 << 1),
    OnHeroLevelUp = (1 << 2),
    OnWarFinish = (1 << 3),
    OnLogin = (1 << 4),
    OnIAPCancel = (1 << 5),
    OnCancelPurchase = (1 << 6),
    OnBalanceChange = (1 << 7),
    OnClosePopup = (1 << 8),
    OnColonyAttacked = (1 << 9),
    OnCancelSpeedup = (1 << 10)
}

[Flags]
public enum OffersTypeDef
{
    None = 0,


    // Tipos de Ofertas

    HeroSkin = (1 << 1),
    BoostXP = (1 << 2),
    Worker = (1 << 3),
    Shield = (1 << 4),
    Crystal = (1 << 5),
    HeroLevel = (1 << 6),
}

public enum TeamType
{
    /// <summary>
    /// NONE and NEUTRAL both equal 0, so Enum.ToString and a switch cannot tell them apart, and a
    /// switch may not list both. The team values are one bit each, so teams can be combined into a
    /// mask.
    /// </summary>
    NONE        = 0,
    NEUTRAL     = 0,
    TEAM_1      = (1 << 0),
    TEAM_2      = (1 << 1),
    TEAM_3      = (1 << 2),
    TEAM_4      = (1 << 3)
}

/// <summary>
/// Aggressive, vai atacar os seus inimigos
/// Defensive, vai esperar seus inimigos chegar perto pra tacar neles
/// NOT_ATTACK - nunca ataca
/// </summary>

public enum UnityInstance
{
    AGGRESSIVE,
    DEFENSIVE,
    NOT_ATTACK
}


/// <summary>
/// Estados que cada entidade terá. 
/// IDLE: Costuma ser o estado inicial. Ou quando a entidade esta parada. 
/// Se ela entrar em modo DEFFENSE, as unidades que estão em IDLE vão para o estado de WAITING. 
/// Se ela entrar em modo AGGRESSIVE, as unidades que estão em IDLE vão para o estado de RUNNING.
/// WAITING - Espera algum inimigo chegar perto para atacar. Geralmente quando é DEFFENSE.
/// RUNNING - Corre para encontrar um inimigo. Geralmente quando é AGGRESSIVE.
/// ATTACKING - Ataca o seu alvo
/// DYING - Esta morrendo.
/// </summary>

public enum UnityState
{
    /// <summary>
    /// The USE/USING pairs separate the request for a special from the time it is running. Their
    /// ordinals are set by declaration order.
    /// </summary>
    IDLE,
    WAITING,
    RUNNING,
    ATTACKING,
    TRAPPED,
    CHASING,
    STUNNED,
    DYING,
    USINGITEM,
    USESPECIAL01,
    USINGSPECIAL01,
    USESPECIAL02,
    USINGSPECIAL02,
    USESPECIAL03,
    USINGSPECIAL03,
}


public enum UnityType
{
    BaseUnity,
    Enemy,
    Player,
    Tower,
    Building, 
    Barrier,
    Item,
    Extractor,
    Other,
	Resources_Storage,
	Defender_Factory,
}



public enum UnityImportance
{
    VERY_LOW,
    LOW,
    NORMAL,
    HIGHT,
    VERY_HIGHT,
    MOST_IMPORTANT
}



/// <summary>
/// A recorded replay stores these action types by their ordinal, so new types should be appended at
/// the end.
/// </summary>
public enum ReplayBattleActionType
{
    SPAWN_TROOP,
    SPAWN_HERO,
    ATTACK_MOVE_UNIT,
    TOWER_ATTACK,
    OVERLORD_ATTACK,
    SKILL_USED,
    UNIT_DESTROYED,
    SPAWN_DEFENDER,
    SPAWN_DEFENDER_HERO,
    REGISTER_POWER_UPS,
    COLLECT_POWER_UP,
    STEAL_RESOURCE,
    TRAP_HOLD_TRIGGERED,
    TRAP_HOLD_RELEASED
}

public enum MEDAL {
    /// <summary>
    /// None is -1, so casting an unset value to int does not give a valid index into the
    /// Bronze..Gold range (0 to 2).
    /// </summary>
    None = -1,
    [LokakiID(740)]
    Bronze = 0,

    [LokakiID(741)]
    Silver = 1,

    [LokakiID(742)]
    Gold = 2
}

public enum ItemType {
    NOT_DEFINED,
    TRAP,
    GLUE,
    STEAK
}


public enum SkillType {
    /// <summary>
    /// Members without explicit values count up from NOT_DEFINED = 0, so the numbers in the
    /// trailing comments hold only while no member is inserted or reordered. Persisted or replayed
    /// values depend on this order.
    /// </summary>
    NOT_DEFINED = 0,
    [LokakiID(254, 300)]
    GROUND_SHAKE,   // 1: Ground Shake habilidade que faz o Lob da base dar dano de spalsh.
    [LokakiID(255, 301)]
    FURY,   //2: Fury habilidade que faz o Lob da base dar dano de spalsh.
    [LokakiID(256, 302)]
    GRENADE,    // 3: Granade hab usada por alguns soldados que faz dano em area e met da pra Other
    [LokakiID(257, 303)]
    BLAST_SHOT, // 4: Blast Shot hab usada por alguns soldados   que faz dano em area em um inimigo
    [LokakiID(258, 304)]
    CHAIN_SHOT, // 5: Chain Shot hab usada por alguns soldados que faz dano encadiado inimigo inimio.
    KAGE_BUSHIN,    // 6: Kage Bushin who
    HEAL,   // 7: pra heroi
    THORIUM_LANCE,// 8 tiro tipo odin
    BLINK,        // 9 teleport
    BLINK_STRIKE, //10 : faz um corte bonitinho quando teleporta
    THORIUM_BOMB, //11 dano em area por segundo
    HELIX,        //12 tacar uns raios de cada lado tipo magneto
    INVISIBILITY, // 13 pra testar face wasabi 
    OMNISLASH,    // 14 raio que pode rebater em outras unity.
    DOUBLE_DAMAGE,// 15 Toda Unity da base fica com o dano em 2x por um tempo
    [LokakiID(270,316)]
    INCREASE_ATTACKSPEED, // 16 Aumenta a velocidade de ataque numa unity
    INCREASE_CRITICAL,    // 17 Aumenta a chance de da dano critico
    [LokakiID(273,319)]
    INCREASE_ARMOR,       // 18 aumenta a defesa da unity
    [LokakiID(274, 320)]
    INCREASE_ATTACKRANGE, // 19 aumenta o alcance do ataque
    [LokakiID(275, 321)]
    TESLA_SHOT,           // 20
    [LokakiID(276, 322)]
    PAYBACK,              // 21
    [LokakiID(277, 323)]
    LAST_HIT,             // 22
    [LokakiID(278, 324)]
    ELECTRIC_CURRENT,     // 23
    [LokakiID(279, 325)]
    EXPLODING_SHIELD,     // 24
    [LokakiID(280, 326)]
    LIFE_STEAL,           // 25
    [LokakiID(281, 327)]
    DASH,                 // 26
    [LokakiID(284, 328)]
    DAMAGE_BOOST,         // 27
    /// <summary>
    /// IRON_FURY reuses the same localization IDs as INCREASE_ATTACKSPEED (270, 316), so both show
    /// the same text.
    /// </summary>
    [LokakiID(270,316)]
    IRON_FURY,            // 28 - fury + attack speed + armor
    [LokakiID(283, 309)]
    SPECIAL_MOVE,         // 29 - movimentacao pro Max Steel 
    UPGRADE_DAMAGE,       // 30
    UPGRADE_TIME,         // 31
    UPGRADE_RADIUS,       // 32
    UPGRADE_MULTIPLE,     // 33
    UPGRADE_EFFECT,       // 34
    UPGRADE_BONUS,        // 35
    UPGRADE_SKILL_ICON,   // 36
    [LokakiID(1419, 1423)]
    HOLDING,              //37 - no lib: Freeze Time
    [LokakiID(1420, 1424)]
    CALL_TO_WAR,          //38 - no lib: The Colonel's call
    [LokakiID(1421, 1425)]
    VODOO,                //39 - no lib: Vodoo Preist
    [LokakiID(1422, 1426)]
    NEARBY_CURE,          //40 - no lib: First Aid Mode
	/// <summary>
	/// StanceSkill and SidedStrike share the localization IDs 1649 and 1650.
	/// </summary>
	[LokakiID(1649, 1650)]
	StanceSkill,          //41 - Habilidade que podera ser usada POR PERSONAGENS
	[LokakiID(1649, 1650)]
    SidedStrike,          //42 - Os cortes de Super Comand
	[LokakiID(1651, 1652)]
    BlastWave,            //43 - A habilidade que ele pode usar em qualquer lugar, alem de aumentar a velocidade, encerra o stuns.
	[LokakiID(1655, 1656)]
    StanceChange,         //44 - O energizer do Dr. HogHzab
	[LokakiID(1659, 1660)]
    StanceChange2,        //45 O ataque a distancia que da stuns do Dr. HogHazad
	[LokakiID(1643, 1645)]
    INCREASE_EVASION,      //46 A habilidade do Guarda Assombrado
	[LokakiID(1653, 1654)]
    StanceBoost,          //47 O drop de Estatua do Super Command
    NULL_SKILL_TYPE = NOT_DEFINED,  // no skill
    BASE_ATTACK = NOT_DEFINED,      // an undefined skill reference
    SKILL_NONE = NOT_DEFINED,       // an empty skill slot
}


public enum SHOPPING_MISC {
   Worker,
   Shield
};

/// <summary>
/// The order runs from the highest league to the lowest, so a smaller numeric value means a higher
/// league.
/// </summary>
public enum LEAGUE {
    CRYSTAL,
    DIAMOND, 
    GOLDEN,
    SILVER,
    BRONZE,
    COOPER,
    IRON,
    MARBBLE,
    STONE,
    WOOD
};




/// <summary>
/// The message types start at 1, so 0 is not a valid type.
/// </summary>
public enum ServerMessageType 
{
    // TIPOS DE MSG
    INBOX_PLAYER_TO_PLAYER = 1,     // Jogador envia pra outro Jogador (generico)
    INBOX_PLAYER_TO_SUPPORT = 2,    // Player envia pro suporte

    INBOX_SUPPORT_TO_PLAYER = 3,    // Suporte envia pro player

    VSYSTEM_RECRUIT_TO_VETERAN = 4, // VSystem envia MSG pro Veterano
    VSYSTEM_VETERAN_RECRUIT = 5,    // VSystem envia MSG pro Recruta

};


/// <summary>
/// The explicit numbers are likely stored or sent as integers, so existing values should not be
/// renumbered. Cash and FreeCash share the localization ID 35.
/// </summary>
public enum RESOURCE_TYPE
{
    Undefined=0,
    [LokakiID(25)]
    Thorium = 1,
    [LokakiID(26)]
    Nano = 2,
    [LokakiID(35)]
    Cash = 3,
    [LokakiID(35)]
    FreeCash = 4,
    IAP = 5,
    AdCash = 6,
    CarrierBilling = 7,
	[LokakiID(167)]
	Trophy = 8,
	Coffee = 9,
	// Codes that begin the data of a shop item.
	CashStarterPack = 10,
	CarrierBillingStarterWorker = 11,
	HeroesInjuryTemporary_MWC2015 = 12
}

/// <summary>
/// Members count up from None = 0, so inserting a step in the middle renumbers every later step.
/// </summary>
public enum TUTORIAL_TYPE
{
	None = 0,
	Cutscene,
	FirstAttack,
	InstructionsMoveHero,
	InstructionsUseSkill,
	InstructionsMoveTroop,
	Victory,
	Login,
	CollectThorium,
	BuildNanoExtractor,
	BuildNanoWarehouse,
	CollectNano,
	Quest,
	CollectResources,
	BuildBotFactory,
	TapBotFactory,
	PrepareBattle,
	BuildHeroesHall,
	Battle,
	SecondBattle,
	Report,
	Shield,
	AttackTip,
	SinglePlayerFirstLevel,
	HeroDefender,
	ClanWar,
	ChangeName,
	// Battle tutorial steps
	BattleSceneLoader,
	BattleIntro,
	BattleHeroes,
	BattleFullScale,
	BAttleFinish,
	ManagementReconstruction,
}

public enum TASK_TYPE
{
    None = 0,
    Upgrade,
    Research,
    Training
}



public enum UniWebViewTransitionEdge {
	None,
	Top,
	Left,
	Bottom,
	Right
}


public enum UniWebViewOrientation {
	Portrait,
	LandScape
}

namespace FyberPlugin
{

    public enum UserGender
    {
        male,
        female,
        other
    }

    public enum UserMaritalStatus
    {
        single,
        relationship,
        married,
        divorced,
        engaged
    }

    public enum UserEthnicity
    {
        asian,
        black,
        hispanic,
        indian,
        middle_eastern,
        native_american,
        pacific_islander,
        white,
        other
    }

    public enum UserSexualOrientation
    {
        straight,
        bisexual,
        gay,
        unknown
    }

    public enum UserEducation
    {
        other,
        none,
        high_school,
        in_college,
        some_college,
        associates,
        bachelors,
        masters,
        doctorate
    }

    public enum UserConnection
    {
        wifi,
        three_g
    }
}

namespace ChartboostSDK
{
    public enum CBLevelType
    {
        HIGHEST_LEVEL_REACHED   = 1,
        CURRENT_AREA            = 2,
        CHARACTER_LEVEL         = 3,
        OTHER_SEQUENTIAL        = 4,
        OTHER_NONSEQUENTIAL     = 5
    }

    public enum CBImpressionError
    {
        Internal                         = 0,
        InternetUnavailable              = 1,
        TooManyConnections               = 2,
        WrongOrientation                 = 3,
        FirstSessionInterstitialsDisabled = 4,
        NetworkFailure                   = 5,
        NoAdFound                        = 6,
        ImpressionAlreadyVisible         = 8,
        NoHostActivity                   = 9,
        UserCancellation                 = 10,
        InvalidLocation =   11,
        VideoUnAvailable                 = 12,
        VideoIdMissing                   = 13,
        ErrorPlayingVideo                 = 14,
        InvalidResponse                   = 15,
        AssetsDownloadFailure           = 16,
        ErrorCreatingView      = 17,
        ErrorDisplayingView    = 18
    }

    public enum CBStatusBarBehavior
    {
        /// <summary>
        /// Completely ignores the status bar, does not attempt to show or hide it.
        /// </summary>
        Ignore = 0,
        /// <summary>
        /// Will present interstitials with both the title bar and navigation bar, attempts to hide them on dismissal.
        /// </summary>
        RespectButtons = 1,
        /// <summary>
        /// Will present interstitials without a status bar, it will not be visible. Attempts to hide the status bar everywhere else.
        /// </summary>
        Respect = 2
    }
}

namespace GoogleMobileAds.Api
{
    public enum AdPosition {
        Top = 0,
        Bottom = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomLeft = 4,
        BottomRight = 5
    }

    public enum Gender {
        Unknown = 0,
        Male = 1,
        Female = 2
    }

    public interface IInAppPurchaseHandler
    {
        void OnInAppPurchaseFinished(IInAppPurchaseResult result);
        bool IsValidPurchase(string sku);

        string AndroidPublicKey { get; }
    }
    public interface IInAppPurchaseResult
    {
        void FinishPurchase();
        string ProductId { get; }
    }
}


namespace QuabeBex
{
    // Lojas disponiveis para iap (não depende de sdk)
    public enum AvailableStore
    {
        GoogleIAB=0,
        NStore,
        AppleStore,
        TStore,
        PCTest,
        Samsung,
        WPStore,
        Movile,
        Anyi,
        Anyi360,
        Fortumo,
        FortumoWP,
        WSAStore,
        BoaCompra
    }
}

namespace FuseMisc
{
    public enum AccountType
    {
        NONE        = 0,
        GAMECENTER  = 1,
        FACEBOOK    = 2,
        TWITTER     = 3,
        OPENFEINT   = 4,
        USER        = 5,
        EMAIL       = 6,
        DEVICE_ID   = 7,
        GOOGLE_PLAY   = 8
    }

    public enum Gender
    {
        UNKNOWN     = 0,
        MALE        = 1,
        FEMALE      = 2,
        UNDECIDED   = 3,
        WITHHELD    = 4
    }

    public enum FuseError
    {
       	NONE            = 0,    // TThere is no error.
        NOT_CONNECTED   = 1,    // A request was sent while no connection was established.
        REQUEST_FAILED  = 2,    // A request failed for any reason.
        SERVER_ERROR    = 3,    // An error was returned from the server.
        BAD_DATA        = 4,    // Corrupt data was returned from a server request.
        SESSION_FAILURE = 5,    // Problem with session.
        INVALID_REQUEST = 6,    // A invalid request was received.
        UNDEFINED       = 7     // An undefined error occured.
    };

    public enum IAPState
    {
        PURCHASED   = 0,
        CANCELED    = 1,
        REFUNDED    = 2
    };


}

/// <summary>
/// The 12 currency bits fit in 16 bits, but the enum uses the default int backing type.
/// AcceptedCurrencies in IRenrenorBoaCompraConfig holds a mask of these values.
/// </summary>
[Flags]
public enum RenrenorBoaCompraCurrency //Por algum motivo não permite short? Deve ser algo de cultura do ".NET" (!)
{
    //Valores de DV Ideais:
    PESO_ARGENTINO       = 0x0001,
    BOLIVIANOS           = 0x0002,
    REAL                 = 0x0004,
    PESO_CHILENO         = 0x0008,
    PESO_COLOMBIANO      = 0x0010,
    COLÓN                = 0x0020,
    EURO                 = 0x0040,
    PESO_MEXICANO        = 0x0080,
    CORDOBA              = 0x0100,
    NUEVOS_SOLES         = 0x0200,
    LIRAS                = 0x0400,
    AMERICAN_DOLLAR      = 0x0800
    
}

/*
 * Tracks one achievement's progress toward a goal and mirrors it to the platform achievement
 * service. UpdateAchievement adds to the current progress and SetAchievementProgress sets it
 * outright, and both reach SetAchievementProgress. That method caps progress at the goal, sets the
 * unlocked flag and then calls UpdateGameCenter to push the current percentage. Counts, goal and
 * reward value are held as EncodedInt and converted to and from int at each read and write. Once
 * unlocked, further progress calls are ignored until the Unlocked setter clears the flag.
 */
using UnityEngine;

public class Achievement
{
	// Variable
	private int m_iID; // achievement type ID
	/// <summary>
	/// Set from the numeric ID in the constructor, so the debug label from toString shows the ID
	/// unless Name is reassigned.
	/// </summary>
	private string m_sName;
    private AchievementDefs.ACHIEVEMENT_TYPE m_Type;
	private AchievementDefs.REWARD_TYPE m_RewardType;
	private EncodedInt m_RewardValue;
	
	/* Event countings */
    private EncodedInt m_iEvent;
	
	/* GameCenter Variables */
	private string m_sNameTextId;
	private string m_sDescriptionTextId;
	private string m_sImage; // The URL to the icon for the achievement. This icon is asynchronously downloaded.
	
	private string m_sGroup;
	private EncodedInt m_iGoal;
	/// <summary>
	/// SetAchievementProgress clamps this to m_iGoal once the goal is reached, but the Progress
	/// setter writes any value directly.
	/// </summary>
	private EncodedInt m_iProgress;
    /// <summary>
    /// Holds the progress from before the most recent accepted SetAchievementProgress call, e.g. 7
    /// when a call moves progress from 7 to 9.
    /// </summary>
    private EncodedInt m_iLastProgress;
	private bool m_bCollected;
	/// <summary>
	/// Once true, SetAchievementProgress returns false without touching progress, so an unlocked
	/// achievement stays frozen until the Unlocked setter clears it.
	/// </summary>
	private bool m_bUnlocked;
    /// <summary>
    /// Indexed by ID - 1, so ID 1 maps to the first entry and ID 100 to the last; UpdateGameCenter
    /// sends the matching entry as the achievement identifier.
    /// </summary>
    private static string[] ACHIEVEMENT_LIST = new string[]{
        "YOUR_ACHIEVEMENT_ID_1",
        "YOUR_ACHIEVEMENT_ID_2",
        "YOUR_ACHIEVEMENT_ID_3",
        "YOUR_ACHIEVEMENT_ID_4",
        "YOUR_ACHIEVEMENT_ID_5",
        "YOUR_ACHIEVEMENT_ID_6",
        "YOUR_ACHIEVEMENT_ID_7",
        "YOUR_ACHIEVEMENT_ID_8",
        "YOUR_ACHIEVEMENT_ID_9",
        "YOUR_ACHIEVEMENT_ID_10",
        "YOUR_ACHIEVEMENT_ID_11",
        "YOUR_ACHIEVEMENT_ID_12",
        "YOUR_ACHIEVEMENT_ID_13",
        "YOUR_ACHIEVEMENT_ID_14",
        "YOUR_ACHIEVEMENT_ID_15",
        "YOUR_ACHIEVEMENT_ID_16",
        "YOUR_ACHIEVEMENT_ID_17",
        "YOUR_ACHIEVEMENT_ID_18",
        "YOUR_ACHIEVEMENT_ID_19",
        "YOUR_ACHIEVEMENT_ID_20",
        "YOUR_ACHIEVEMENT_ID_21",
        "YOUR_ACHIEVEMENT_ID_22",
        "YOUR_ACHIEVEMENT_ID_23",
        "YOUR_ACHIEVEMENT_ID_24",
        "YOUR_ACHIEVEMENT_ID_25",
        "YOUR_ACHIEVEMENT_ID_26",
        "YOUR_ACHIEVEMENT_ID_27",
        "YOUR_ACHIEVEMENT_ID_28",
        "YOUR_ACHIEVEMENT_ID_29",
        "YOUR_ACHIEVEMENT_ID_30",
        "YOUR_ACHIEVEMENT_ID_31",
        "YOUR_ACHIEVEMENT_ID_32",
        "YOUR_ACHIEVEMENT_ID_33",
        "YOUR_ACHIEVEMENT_ID_34",
        "YOUR_ACHIEVEMENT_ID_35",
        "YOUR_ACHIEVEMENT_ID_36",
        "YOUR_ACHIEVEMENT_ID_37",
        "YOUR_ACHIEVEMENT_ID_38",
        "YOUR_ACHIEVEMENT_ID_39",
        "YOUR_ACHIEVEMENT_ID_40",
        "YOUR_ACHIEVEMENT_ID_41",
        "YOUR_ACHIEVEMENT_ID_42",
        "YOUR_ACHIEVEMENT_ID_43",
        "YOUR_ACHIEVEMENT_ID_44",
        "YOUR_ACHIEVEMENT_ID_45",
        "YOUR_ACHIEVEMENT_ID_46",
        "YOUR_ACHIEVEMENT_ID_47",
        "YOUR_ACHIEVEMENT_ID_48",
        "YOUR_ACHIEVEMENT_ID_49",
        "YOUR_ACHIEVEMENT_ID_50",
        "YOUR_ACHIEVEMENT_ID_51",
        "YOUR_ACHIEVEMENT_ID_52",
        "YOUR_ACHIEVEMENT_ID_53",
        "YOUR_ACHIEVEMENT_ID_54",
        "YOUR_ACHIEVEMENT_ID_55",
        "YOUR_ACHIEVEMENT_ID_56",
        "YOUR_ACHIEVEMENT_ID_57",
        "YOUR_ACHIEVEMENT_ID_58",
        "YOUR_ACHIEVEMENT_ID_59",
        "YOUR_ACHIEVEMENT_ID_60",
        "YOUR_ACHIEVEMENT_ID_61",
        "YOUR_ACHIEVEMENT_ID_62",
        "YOUR_ACHIEVEMENT_ID_63",
        "YOUR_ACHIEVEMENT_ID_64",
        "YOUR_ACHIEVEMENT_ID_65",
        "YOUR_ACHIEVEMENT_ID_66",
        "YOUR_ACHIEVEMENT_ID_67",
        "YOUR_ACHIEVEMENT_ID_68",
        "YOUR_ACHIEVEMENT_ID_69",
        "YOUR_ACHIEVEMENT_ID_70",
        "YOUR_ACHIEVEMENT_ID_71",
        "YOUR_ACHIEVEMENT_ID_72",
        "YOUR_ACHIEVEMENT_ID_73",
        "YOUR_ACHIEVEMENT_ID_74",
        "YOUR_ACHIEVEMENT_ID_75",
        "YOUR_ACHIEVEMENT_ID_76",
        "YOUR_ACHIEVEMENT_ID_77",
        "YOUR_ACHIEVEMENT_ID_78",
        "YOUR_ACHIEVEMENT_ID_79",
        "YOUR_ACHIEVEMENT_ID_80",
        "YOUR_ACHIEVEMENT_ID_81",
        "YOUR_ACHIEVEMENT_ID_82",
        "YOUR_ACHIEVEMENT_ID_83",
        "YOUR_ACHIEVEMENT_ID_84",
        "YOUR_ACHIEVEMENT_ID_85",
        "YOUR_ACHIEVEMENT_ID_86",
        "YOUR_ACHIEVEMENT_ID_87",
        "YOUR_ACHIEVEMENT_ID_88",
        "YOUR_ACHIEVEMENT_ID_89",
        "YOUR_ACHIEVEMENT_ID_90",
        "YOUR_ACHIEVEMENT_ID_91",
        "YOUR_ACHIEVEMENT_ID_92",
        "YOUR_ACHIEVEMENT_ID_93",
        "YOUR_ACHIEVEMENT_ID_94",
        "YOUR_ACHIEVEMENT_ID_95",
        "YOUR_ACHIEVEMENT_ID_96",
        "YOUR_ACHIEVEMENT_ID_97",
        "YOUR_ACHIEVEMENT_ID_98",
        "YOUR_ACHIEVEMENT_ID_99",
        "YOUR_ACHIEVEMENT_ID_100"
    };

    private static string[] ACHIEVEMENT_NAME = new string[]{
        "achievementHallOfFame",
        "achievementSkillBoost",
        "achievementFactoryForce",
        "achievementExpansion",
        "achievementStartingAnArmy",
        "achievementMakeAnEneny",
        "achievementHeavyDefenses",
        "achievementMinersAreAThingOfThePast",
        "achievementOilForTheArmy",
        "achievementSeeingDouble",
        "achievementRoyalFeelings",
        "achievementVault",
        "achievementFishTank",
        "achievementBlueHappiness",
        "achievementRangedUnitEngaged",
        "achievementDrillDeeper",
        "achievementOneMoreRoom",
        "achievementBricklayer",
        "achievementMindTheMonster",
        "achievementHelloFolks",
        "achievementFirstDonation",
        "achievementNotJustForFun",
        "achievementPureDestruction",
        "achievementImplantsForEveryone",
        "achievementJetpackLady",
        "achievementInfantryInvestments",
        "achievementLadiesFirst",
        "achievementRoyaltyIncreased",
        "achievementRocknRoll",
        "achievementKaboomBaby",
        "achievementFlyMeToTheMoon",
        "achievementSandCastle",
        "achievementBuilder",
        "achievementArchitect",
        "achievementIHearThereIsSomethingSimilarInChina",
        "achievementBabylonFrenzy",
        "achievementOperative",
        "achievementMasterCraft",
        "achievementProductionLine",
        "achievementHighTechMachinery",
        "achievementLucky",
        "achievementExtractor",
        "achievementRefineryOwner",
        "achievementPetroleumSheik",
        "achievementPurpleRain",
        "achievementNaturalDisaster",
        "achievementMiner",
        "achievementProfessionalMiner",
        "achievementMineOwner",
        "achievementMiningPioneer",
        "achievementMiningCooperative",
        "achievementInfantryImplants",
        "achievementPoisonTanks",
        "achievementRolando",
        "achievementExplosiveBuddy",
        "achievementMachineGun",
        "achievementReliable",
        "achievementBestFriend",
        "achievementRichUncle",
        "achievementSuspiciousRelationship",
        "achievementPhilanthropist",
        "achievementNewToTheParty",
        "achievementSergeantFirtsClass",
        "achievementMasterSergeant",
        "achievementWarrantOfficer",
        "achievementLieutenant",
        "achievementDestroyer",
        "achievementSteamroller",
        "achievementJunkyardKeeper",
        "achievementHeroSupremacy",
        "achievementHeroesHallVeteran",
        "achievementAHerosRise",
        "achievementSurvivor",
        "achievementElite",
        "achievementHeroicEndurance",
        "achievementCantTouchIt",
        "achievementBarricade",
        "achievementFortification",
        "achievementStronghold",
        "achievementCastle",
        "achievementFortressOfSolitude",
        "achievementPieceOfCake",
        "achievementEasyJob",
        "achievementImGettingUsedToIt",
        "achievementFamous",
        "achievementWhoIsTheMaster",
        "achievementHighfive",
        "achievementInsecticide",
        "achievementProfessionalSugarThief",
        "achievementGodSaveTheQueen",
        "achievementTheAntLegend",
        "achievementBrave",
        "achievementWarrior",
        "achievementFearless",
        "achievementUnstoppable",
        "achievementAndTheWinnerIs",
        "achievementCenturyJob",
        "achievementAmongTheBest",
        "achievementScarsAndGlory",
        "achievementTripleAttack"
    };

	/// <summary>
	/// Progress and last progress are left at their field defaults, and the achievement always
	/// starts locked and uncollected; the event enum is stored as its integer value and read back
	/// through Event.
	/// </summary>
	public Achievement(
                    int iID,
                AchievementDefs.ACHIEVEMENT_TYPE type,
                AchievementDefs.REWARD_TYPE rewardType, int rewardValue, 
                AchievementDefs.EVENT_TYPE eEvent,
                string sNameTextId, string sDescriptionTextId,  string sGroup, 
                int iGoal, string sImage
                ) {
		
		this.m_iID = iID;
        this.m_sName = this.m_iID.ToString();
        this.m_Type = type;
		this.m_RewardType = rewardType;
		this.m_RewardValue = rewardValue;
        this.m_iEvent = (int)eEvent;
        this.m_sNameTextId = sNameTextId;
        this.m_sDescriptionTextId = sDescriptionTextId;
		this.m_sGroup = sGroup;
        this.m_iGoal = iGoal;
        this.m_bUnlocked = false;
        this.m_bCollected = false;
        this.m_sImage = sImage;
	}

    /// <summary>
    /// Pushes only when both the first-login availability check and the logged-in check pass, and
    /// only for IDs up to 100, the length of ACHIEVEMENT_LIST.
    /// </summary>
    public void UpdateGameCenter(int iValue)
    {
        if (RenrenorDirect.GameCenter.IsGameCenterAvailableFirstLogin() && WebServiceHandler.GetInstance().IsGCLogged())
        {
            //only achievement at IsGCLogged mean that user logged in game center alreay
            if (this.ID <= 100)
            {

                // The publisher-based prefix plus ID built here is what pID holds beforehand;
                // whenever the list lookup below succeeds, pID becomes the ACHIEVEMENT_LIST entry
                // instead.
                string pID = "com.examplestudio.armiesandants.achieve";

                if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.RENRENOR)
                {
                    pID = "com.examplestudio.armiesandants.achieve";
                }
                else if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.Z2)
                {
                    pID = "com.publisherb.armiesandants.achieve";
                }
                else if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.GB)
                {
                    pID = "kr.co.publisherc.antswar.Achievement";
                }
                else if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.RENRENOR_MT)
                {
                    pID = "com.examplestudio.mt.achieve";
                }
                else if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.DDG_MT)
                {
                    pID = "com.publisherd.dungeonbattles.achieve";
                }
                pID += ID;

                // An ID of 0 or below gives a negative index; the resulting exception is caught
                // and the method returns without pushing anything.
                try
                {
                    pID = ACHIEVEMENT_LIST[ID - 1];
                }
                catch (System.Exception)
                {
                    return;
                }

                // The percentage comes from the already clamped progress, so for a positive goal
                // it is at most 100.
                RenrenorDirect.GameCenter.PushAchievement(pID, this.GetPercentage());
            }
           
        }
    }

	/// <summary>
	/// Adds iValue to the current progress and delegates, e.g. progress 7, goal 10 and
	/// UpdateAchievement(5) give 12, which clamps to 10, unlocks and returns true.
	/// </summary>
	public bool UpdateAchievement(int iValue) 
	{
		return SetAchievementProgress(((int)m_iProgress) + iValue);
	}

    /// <summary>
    /// Returns true on the call that reaches the goal and false on every call after it; values
    /// below the current progress are accepted, so progress can go down while the achievement is
    /// locked.
    /// </summary>
    public bool SetAchievementProgress(int iValue)
    {

        if (m_bUnlocked)
        {
            return false;
        }

        // Saved before overwriting so that LastProgress lets callers compare the old progress with
        // the new.
        m_iLastProgress = m_iProgress;
        m_iProgress = iValue;
			
        // Clamping keeps Progress and GetPercentage from overshooting: with goal 10 and input 14,
        // 10 is stored.
        if (m_iProgress >= m_iGoal)
        {
            m_bUnlocked = true;
            m_iProgress = m_iGoal;
         }
        // Runs on every accepted update, not only on unlock, so the service also receives partial
        // percentages.
        this.UpdateGameCenter(iValue);
        return m_bUnlocked; 
       
	}


	/// <summary>
	/// Divides progress by goal in float arithmetic and scales by 100, e.g. 3 of 4 gives 75;
	/// progress of zero or below returns 0 without dividing.
	/// </summary>
	public float GetPercentage()
	{
		
		if(m_iProgress > 0)
		{
			return ((( (float)(int)m_iProgress )/ ( (int)m_iGoal)) * 100);

		}
		return 0;
        
	}
	
	/// <summary>
	/// Builds a debug label starting with "[Achivement ", the name and "] ", followed by progress
	/// and goal separated by a slash.
	/// </summary>
	public string toString()
    {
		return "[Achivement " + m_sName + "] " + this.m_iProgress + "/" + this.m_iGoal;
	}

	public string Group { get { return m_sGroup; } }

    /// <summary>
    /// Setting false lets SetAchievementProgress accept updates again; setting true freezes
    /// progress.
    /// </summary>
    public bool Unlocked { get { return m_bUnlocked; } set { m_bUnlocked = value; } }

    public int ID { get { return m_iID; } set { m_iID = value; } }

    public AchievementDefs.ACHIEVEMENT_TYPE Type { get { return m_Type; } }

    public string Name { get { return m_sName; } set { m_sName = value; } }

    public AchievementDefs.REWARD_TYPE RewardType { get { return m_RewardType; } set { m_RewardType = value; } }

    public int RewardValue { get { return (int)m_RewardValue; } set { m_RewardValue = value; } }

    public int Event { get { return (int)m_iEvent; } set { m_iEvent = value; } }

    public bool IsCollected { get { return m_bCollected; } set { m_bCollected = value; } }

    public int Goal { get { return (int)m_iGoal; } set { m_iGoal = value; } }

    /// <summary>
    /// Writes progress directly, bypassing clamping, unlocking and the service push.
    /// </summary>
    public int Progress { get { return (int)m_iProgress; } set { m_iProgress = value; } }

    public int LastProgress { get { return (int)m_iLastProgress; } set { m_iLastProgress = value; } }

    public string ProgressInString { get { return m_iProgress.ToString(); } set { m_iProgress = value; } }

    public string DescriptionTextId { get { return m_sDescriptionTextId; } set { m_sDescriptionTextId = value; } }

    public string Image { get { return m_sImage; } set { m_sImage = value; } }

    public string NameTextId { get { return m_sNameTextId; } set { m_sNameTextId = value; } }

}

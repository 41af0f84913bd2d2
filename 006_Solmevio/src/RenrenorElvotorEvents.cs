/// <summary>
/// Holds string constants for named game events and one static method per event. Examples are
/// mission completion with its level, daily bonus collection with its day, attack victory with its
/// damage percent and purchase with a product id. Every method body is empty, so a call has no
/// effect and returns at once, and none of the methods reads the constants. Because the constants
/// are const, their values are copied into calling code at compile time, so changing one only takes
/// effect after callers are recompiled.
/// </summary>
public static class RenrenorElvotorEvents
{
    public const string MISSION_COMPLETED_ = "MISSION_COMPLETED_"; 
    public const string AD_WATCH_FINISH = "AD_WATCH_FINISH";        
    public const string REVENGE_START = "REVENGE_START";            
    public const string COLLECT_DAILYBONUS_ = "COLLECT_DAILYBONUS_";
    public const string ATTACK_VICTORY_50 = "ATTACK_VICTORY_50";    
    public const string ATTACK_VICTORY_100 = "ATTACK_VICTORY_100";  
    public const string CHAT_ROLE_ = "CHAT_ROLE_";                  
    public const string FIRST_PURCHASE = "FIRST_PURCHASE";          
    public const string PURCHASE = "PURCHASE";                      
    public const string PURCHASE_ANYPACK = "PURCHASE_";
    public const string DONATE_TROOPS = "DONATE_TROOPS";             
    public const string DONATE_SUGAR = "DONATE_SUGAR";              
    public const string DAILY_LOGIN = "DAILY_LOGIN";                
    public const string FIRST_ACCESS = "FIRST_ACCESS";            
    public const string INVITE_ACCEPTED = "INVITE_ACCEPTED";      
    public const string BASIC_DEFENSE = "BASIC_DEFENSE";          
    
    public const string INSTANT_REWARD_ON_VENGEANCE = "INSTANT_REWARD_ON_VENGEANCE";


    public static void OnMissionCompleted(int iMissionLevel)
    {

    }

    public static void OnRevengeAttackStart()
    {

    }

    public static void OnRewardedAdWatchFinish()
    {

    }

    public static void OnCollectDailyBonus(int iDay)
    {

    }

    public static void OnAttackVictory(float fDamagePercent)
    {

    }

    public static void OnLoginWithChatRole(int iBadge)
    {

    }

    public static void OnFirstPurchase()
    {

    }

    public static void OnPurchase(string sProductId)
    {

    }
    
    public static void OnDonateTroops()
    {

    }
    
    public static void OnDonateSugar()
    {

    }

    public static void OnDailyLogin()
    {

    }

    public static void OnFirstAccess()
    {

    }

    public static void OnInviteAccepted()
    {

    }

    public static void OnBasicDefense()
    {

    }
    
    public static void OnInstantReward_Vengeance()
    {
        
    }
}

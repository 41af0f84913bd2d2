/*
 * Builds the key/value parameter sets for requests to a game server and hands each one to the
 * WebServiceScript singleton's CallAction, with one static method per server action. Each builder
 * creates a new Dictionary, puts the action name under "act", adds its arguments as strings and
 * returns the dictionary, so the caller can keep or inspect what was sent. Calls that touch
 * resources first pass the set through PushPendingResources, which appends pending gold and elixir
 * read from WebServiceHandler; SavePlayerProgress also pulls queued purchase, conversion and
 * speed-up data from WebServiceHandler. A few builders accept a prepared dictionary and send only
 * when a handler is given, so a request can be built once and sent later. Optional strings are
 * dropped when they equal the sentinel that method checks, either "none", empty or null.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Holds no fields and no instance state. All shared state lives in the WebServiceScript and
/// WebServiceHandler singletons it calls, so every method depends on those instances already
/// existing. Only the three methods near the end check WebServiceScript.GetInstance() for null.
/// </summary>
public class WebServiceHelper
{   
    /// <summary>
    /// Appends the pending gold and elixir amounts from WebServiceHandler to a set that is already
    /// partly built, and returns that same dictionary rather than a copy. A zero amount is left out
    /// and any other value is sent, negatives included. For example, 150 pending gold and 0 elixir
    /// adds only "pg" = "150", while -20 gold adds "pg" = "-20". Dictionary.Add throws on a key
    /// that is already present, so the incoming set must not hold "pg" or "pe" yet. A null set
    /// throws on the first Add.
    /// </summary>
    public static Dictionary<string, string> PushPendingResources(Dictionary<string, string> param)
    {
        int gold = WebServiceHandler.GetInstance().GetPendingGold();
        // A zero test rather than a sign test: the key is skipped only when the amount is exactly
        // 0.
        if(gold != 0)
        {
            // The short keys "pg" and "pe" are all the receiver gets to tell gold from elixir.
            // Renaming them here alone would separate this side from whatever reads them.
            param.Add("pg", gold.ToString());
        }
        
        int elixir = WebServiceHandler.GetInstance().GetPendingElixir();
        if(elixir != 0)
        {
            param.Add("pe", elixir.ToString());
        }
        
        // Returning the argument lets callers write param = PushPendingResources(param). The
        // assignment is not needed, because the same object is mutated.
        return param;
    }
    
    /// <summary>
    /// Sends createAccount for a uid. player_name and data use the literal "none" as their "not
    /// given" default, so passing "none" explicitly also leaves the key out. An empty string is not
    /// "none" and is sent as an empty value. The request goes through the CallAction overload that
    /// takes the action name first, and that name matches the act entry.
    /// </summary>
    public static Dictionary<string, string> CreateAccount(WebServiceScript.ResultHandler handler, string uid, string player_name = "none", string data = "none", WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "createAccount");
        param.Add("uid", uid);
        // A null player_name also differs from "none", so it would be added with a null value
        // rather than skipped.
        if(player_name != "none")
        {
            param.Add("player_name", player_name);
        }
        if(data != "none")
        {
            param.Add("data", data);
        }
        WebServiceScript.GetInstance().CallAction("createAccount", param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Opens a session. act is "session", carrying app_s, the numeric player id as text and uid.
    /// data is dropped when it equals "none". This uses the CallAction overload without a leading
    /// name, whereas SavePlayerData sends the same act through the named overload.
    /// </summary>
    public static Dictionary<string, string> Login(WebServiceScript.ResultHandler handler, string app_s, int player_id, string uid, string data = "none", WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "session");
        param.Add("app_s", app_s);
        param.Add("player_id", player_id.ToString());
        param.Add("uid", uid);
        if(data != "none")
        {
            param.Add("data", data);
        }
        WebServiceScript.GetInstance().CallAction(param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Builds the main progress save. The player, hero, building, army and research saves and
    /// task_list are always sent. The three defender and clan saves are sent only when they are
    /// neither empty nor "none", and achievements only when not empty. Pending resources and the
    /// three WebServiceHandler Flush results are then appended, so one save request can also carry
    /// purchase data, an scc order and speed-up data.
    /// </summary>
    public static Dictionary<string, string> SavePlayerProgress(WebServiceScript.ResultHandler handler, int playerId, string player_save, string hero_save, string building_save, string army_save, string research_save, string task_list, string defenders_save = "", string clan_army_save = "", string clan_defenders_save = "", string achievements = "", WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "savePlayerProgress");
        param.Add("player_id", playerId.ToString());
        param.Add("player_save", player_save);
        param.Add("hero_save", hero_save);
        param.Add("building_save", building_save);
        param.Add("army_save", army_save);
        param.Add("research_save", research_save);
        param.Add("task_list", task_list);
        // Either sentinel skips the key here: the empty default and an explicit "none" give the
        // same result for all three defender and clan parameters.
        if(defenders_save != string.Empty && defenders_save != "none")
        {
            param.Add("defenders_save", defenders_save);
        }
        if(clan_army_save != string.Empty && clan_army_save != "none")
        {
            param.Add("clan_army_save", clan_army_save);
        }
        if(clan_defenders_save != string.Empty && clan_defenders_save != "none")
        {
            param.Add("clan_defenders_save", clan_defenders_save);
        }
        
        // Only the empty string is tested for achievements, so a caller passing "none" sends that
        // literal text under "achievements".
        if(achievements != string.Empty)
        {
            param.Add("achievements", achievements);
        }
        
        // Pending resources go in before the flushed data. None of the later keys
        // ("purchase_data", "scc_order", "speedup") equals "pg" or "pe", so this order cannot
        // cause a duplicate-key exception.
        param = PushPendingResources(param);
        
        // Each of the three Flush methods is called on every save, whatever the earlier results
        // were. An empty return leaves its key out. A null return is not equal to string.Empty and
        // would be added as a null value.
        string purchaseData = WebServiceHandler.GetInstance().FlushPurchase();
        
        if(purchaseData != string.Empty)
        {
            param.Add("purchase_data", purchaseData);
        }
        
        string sccData = WebServiceHandler.GetInstance().FlushSCConvertionOrder();
        
        if(sccData != string.Empty)
        {
            param.Add("scc_order", sccData);
        }
        
        string speedupData = WebServiceHandler.GetInstance().FlushSpeedUpRequest();
        
        if(speedupData != string.Empty)
        {
            param.Add("speedup", speedupData);
        }
        
        // Sent through the unnamed CallAction overload, unlike the named calls used by the request
        // builders above it.
        WebServiceScript.GetInstance().CallAction(param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Sends only act "session" with the player id exactly as given; the id is already a string, so
    /// nothing is converted. It uses the named overload with "session". Login sends the same act
    /// with app_s and uid as well.
    /// </summary>
    public static Dictionary<string, string> SavePlayerData(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "session");
        param.Add("player_id", player_id);
        WebServiceScript.GetInstance().CallAction("session", param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Asks for one config file by name. Calling ToString on a string returns the same text, so
    /// sFile is sent unchanged; a null sFile throws here before anything is sent.
    /// </summary>
    public static Dictionary<string, string> RequestConfigFile(WebServiceScript.ResultHandler handler, int playerId, string sFile, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "RequestConfigFile");
        param.Add("player_id", playerId.ToString());
        param.Add("file", sFile.ToString());

        WebServiceScript.GetInstance().CallAction("RequestConfigFile", param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Requests one player's stored save data by numeric id. The act name is passed again as the
    /// leading CallAction argument, the same pattern as the two base-data requests below.
    /// </summary>
    public static Dictionary<string, string> RequestPlayerSaveData(WebServiceScript.ResultHandler handler, int playerId, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "requestPlayerSaveData");
        param.Add("player_id", playerId.ToString());
        WebServiceScript.GetInstance().CallAction("requestPlayerSaveData", param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Same shape as RequestPlayerSaveData with act "requestPlayerBaseData"; only the act differs
    /// between the two.
    /// </summary>
    public static Dictionary<string, string> RequestPlayerBaseData(WebServiceScript.ResultHandler handler, int playerId, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "requestPlayerBaseData");
        param.Add("player_id", playerId.ToString());
        WebServiceScript.GetInstance().CallAction("requestPlayerBaseData", param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Same single-id shape again with act "requestVisitingBaseData". The id sent is whichever
    /// player id the caller supplies, not necessarily the local player.
    /// </summary>
    public static Dictionary<string, string> RequestVisitingBaseData(WebServiceScript.ResultHandler handler, int playerId, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "requestVisitingBaseData");
        param.Add("player_id", playerId.ToString());
        WebServiceScript.GetInstance().CallAction("requestVisitingBaseData", param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Sends an attack log id and its new status, both as decimal text; for example, status 1
    /// becomes "1".
    /// </summary>
    public static Dictionary<string, string> UpdateAttackLogOpenStatus(WebServiceScript.ResultHandler handler, int attackId, int status, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "updateAttackLogOpenStatus");
        param.Add("attack_id", attackId.ToString());
        param.Add("status", status.ToString());
        // player_id is added only when it is greater than zero, so 0 or a negative id means the
        // key is absent rather than sent as "0".
        if(player_id > 0)
        {
            param.Add("player_id", player_id.ToString());
        }
        WebServiceScript.GetInstance().CallAction(param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Sends the new name unchanged. No trimming, length check or filtering happens here; a null
    /// name is added as a null value.
    /// </summary>
    public static Dictionary<string, string> UpdatePlayerName(WebServiceScript.ResultHandler handler, int playerId, string name, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "updatePlayerName");
        param.Add("player_id", playerId.ToString());
        param.Add("name", name);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);
        
        return param;
    }
    
    /// <summary>
    /// Checks the player in with a playtime flag.
    /// </summary>
    public static Dictionary<string, string> CheckIn(WebServiceScript.ResultHandler handler, int playerId, bool update, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "checkIn");
        param.Add("player_id", playerId.ToString());
        // bool.ToString writes "True" or "False" with a capital letter, so update_playtime never
        // arrives as 1 or 0.
        param.Add("update_playtime", update.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);
        
        return param;
    }

    /// <summary>
    /// Requests the daily bonus state for one player, sending only the id.
    /// </summary>
    public static Dictionary<string, string> RequestDailyBonusData(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "requestDailyBonusData");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the bonus data and storages strings under "data" and "storages", then appends pending
    /// resources. Pending gold and elixir therefore travel with the bonus update and are not sent
    /// separately.
    /// </summary>
    public static Dictionary<string, string> UpdateDailyBonusData(WebServiceScript.ResultHandler handler, int player_id, string data, string sStorages, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "updateDailyBonusData");
        param.Add("player_id", player_id.ToString());
        param.Add("data", data);
        param.Add("storages", sStorages);

        param = PushPendingResources(param);
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same field layout as UpdateDailyBonusData but with act "updateTimeBonusData". Both append
    /// pending resources after their own keys.
    /// </summary>
    public static Dictionary<string, string> UpdateTimeBonusData(WebServiceScript.ResultHandler handler, int player_id, string data, string sStorages, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "updateTimeBonusData");
        param.Add("player_id", player_id.ToString());
        param.Add("data", data);
        param.Add("storages", sStorages);

        param = PushPendingResources(param);
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends two strings under "sdata" and "ldata", with neither filtered. The act value is spelled
    /// "validadeLocalSaves" and must stay exactly that for the request to keep its current name.
    /// </summary>
    public static Dictionary<string, string> ValidadeLocalSaves(WebServiceScript.ResultHandler handler, int player_id, string sdata, string ldata, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "validadeLocalSaves");
        param.Add("player_id", player_id.ToString());
        param.Add("sdata", sdata);
        param.Add("ldata", ldata);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends one offer id and its data string for a player.
    /// </summary>
    public static Dictionary<string, string> UpdateUserOffer(WebServiceScript.ResultHandler handler, int player_id, int offer_id, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "updateUserOffer");
        param.Add("player_id", player_id.ToString());
        param.Add("offer_id", offer_id.ToString());
        param.Add("data", data);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    
    /// <summary>
    /// The tag is sent under the key "sTag", keeping the parameter's prefixed name rather than a
    /// snake_case key like its neighbours.
    /// </summary>
    public static Dictionary<string, string> ProcessSetUserTag(WebServiceScript.ResultHandler handler, int player_id, string sTag, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "ProcessSetUserTag");
        param.Add("player_id", player_id.ToString());
        param.Add("sTag", sTag.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);
        
        return param;
    }
    
    
    /// <summary>
    /// Requests the SP save for a player. options is omitted when it equals its default "none";
    /// SaveSPProgress, SaveSinglePlayerMission and RequestSPMission follow the same rule.
    /// </summary>
    public static Dictionary<string, string> RequestSPSave(WebServiceScript.ResultHandler handler, int player_id, string options = "none", WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "requestSPSave");
        param.Add("player_id", player_id.ToString());
        if(options != "none")
        {
            param.Add("options", options);
        }        
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the sp_save string unchanged, plus options unless it is "none".
    /// </summary>
    public static Dictionary<string, string> SaveSPProgress(WebServiceScript.ResultHandler handler, int player_id, string sp_save, string options = "none", WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "saveSPProgress");
        param.Add("player_id", player_id.ToString());
        param.Add("sp_save", sp_save);
        if(options != "none")
        {
            param.Add("options", options);
        }        
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Unlike its SP neighbours it sends no player id, only the buildings save, the level as text
    /// and optional options. The ToString call on builds_save throws on null before the request is
    /// built.
    /// </summary>
    public static Dictionary<string, string> SaveSinglePlayerMission(WebServiceScript.ResultHandler handler, string builds_save, int level, string options = "none", WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "saveSinglePlayerMission");
        param.Add("builds_save", builds_save.ToString());
        param.Add("level", level.ToString());
        if(options != "none")
        {
            param.Add("options", options);
        }        
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests one SP mission by player id and level number, for example level 3 becomes "3".
    /// </summary>
    public static Dictionary<string, string> RequestSPMission(WebServiceScript.ResultHandler handler, int player_id, int level, string options = "none", WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "requestSPMission");
        param.Add("player_id", player_id.ToString());
        param.Add("level", level.ToString());
        if(options != "none")
        {
            param.Add("options", options);
        }        
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends act "prepare" with app_s, player id and uid through the named overload. All three are
    /// taken as strings, so nothing is converted. The fields match Login apart from Login's
    /// optional data and its integer id.
    /// </summary>
    public static Dictionary<string, string> Prepare(WebServiceScript.ResultHandler handler, string app_s, string player_id, string uid, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "prepare");
        param.Add("app_s", app_s);
        param.Add("player_id", player_id);
        param.Add("uid", uid);
        WebServiceScript.GetInstance().CallAction("prepare", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the task data, then appends pending resources before calling the named overload with
    /// "registerTask".
    /// </summary>
    public static Dictionary<string, string> RegisterTask(WebServiceScript.ResultHandler handler, int player_id, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "registerTask");
        param.Add("player_id", player_id.ToString());
        param.Add("data", data);
        param = PushPendingResources(param);
        WebServiceScript.GetInstance().CallAction("registerTask", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends one task removal identified by type and numeric id. achievements travels under the
    /// shorter key "achieves". Each of achievements, speedup and json is left out when empty. A
    /// null value is not empty and would be added as null.
    /// </summary>
    public static Dictionary<string, string> RemoveTask(WebServiceScript.ResultHandler handler, int player_id, string task_type, int task_id, string json, string achievements, string speedup, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "removeTask");
        param.Add("player_id", player_id.ToString());
        param.Add("task_type", task_type);
        param.Add("task_id", task_id.ToString());
        if(achievements != string.Empty)
        {
            param.Add("achieves", achievements);
        }
        if(speedup != string.Empty)
        {
            param.Add("speedup", speedup);
        }
        if(json != string.Empty)
        {
            param.Add("json", json);
        }
        // Pending resources come after the optional keys, none of which is "pg" or "pe".
        param = PushPendingResources(param);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Batch form of RemoveTask. The task list travels as one JSON string in "tasks_json", and
    /// cancelled is always sent as "True" or "False", with "False" by default. The optional
    /// achievements, speedup and json strings follow RemoveTask's empty-string rule, then pending
    /// resources are appended.
    /// </summary>
    public static Dictionary<string, string> RemoveTasks(WebServiceScript.ResultHandler handler, int player_id, string task_type, string tasks_json, string json, string achievements, string speedup, bool cancelled = false, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "removeTasks");
        param.Add("player_id", player_id.ToString());
        param.Add("task_type", task_type);
        param.Add("tasks_json", tasks_json);
        param.Add("cancelled", cancelled.ToString());
        if(achievements != string.Empty)
        {
            param.Add("achieves", achievements);
        }
        if(speedup != string.Empty)
        {
            param.Add("speedup", speedup);
        }
        if(json != string.Empty)
        {
            param.Add("json", json);
        }
        param = PushPendingResources(param);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Reports post-attack data. attack_id and revenge_id are sent only when positive, and replay
    /// only when it is not "none". max_elixir and max_gold are always sent, zero included. For
    /// example, an attack id of 0 with a revenge id of 12 yields "revenge_id" = "12" and no
    /// "attack_id" key.
    /// </summary>
    public static Dictionary<string, string> ProcessPostAttackLogUpdate(WebServiceScript.ResultHandler handler, int attack_id, string replay, int revenge_id, int max_elixir, int max_gold, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "processPostAttackLogUpdate");
        if(attack_id > 0)
        {
            param.Add("attack_id", attack_id.ToString());
        }
        if(replay != "none")
        {
            param.Add("replay", replay);
        }
        if(revenge_id > 0)
        {
            param.Add("revenge_id", revenge_id.ToString());
        }
        param.Add("max_elixir", max_elixir.ToString());
        param.Add("max_gold", max_gold.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the replay text and its replay_type for one attack id. The act is
    /// "updateAttackReplay", whatever the method's own spelling, and the attack id goes under
    /// "attack_id".
    /// </summary>
    public static Dictionary<string, string> UpdatetAttackReplay(WebServiceScript.ResultHandler handler, int attack_id, string replay, string replay_type, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "updateAttackReplay");
        param.Add("attack_id", attack_id.ToString());
        param.Add("replay", replay);
        param.Add("replay_type", replay_type);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The attack id is sent under "attacklog_id", not under "attack_id" as in UpdatetAttackReplay,
    /// and the act is capitalised "RequestAttackReplay".
    /// </summary>
    public static Dictionary<string, string> RequestAttackReplay(WebServiceScript.ResultHandler handler, int attack_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "RequestAttackReplay");
        param.Add("attacklog_id", attack_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    
    /// <summary>
    /// Builds the set, sends it, or both, depending on its last two arguments. With no
    /// preparedParam it builds a new set and appends pending resources; with one, that dictionary
    /// is used as is and the JSON and max arguments are ignored. A null handler skips sending, so
    /// passing null returns a ready set that a later call can send by passing it back as
    /// preparedParam.
    /// </summary>
    public static Dictionary<string, string> SaveAttackLog(WebServiceScript.ResultHandler handler, string jsonLog, string armyJson, string heroJson, string buildsJson, int max_gold, int max_elixir, WebServiceScript.ResultHandler callback = null, Dictionary<string, string> preparedParam = null)
    {
        Dictionary<string, string> param = null;

        if(preparedParam == null)
        {
            param = new Dictionary<string, string>();
            param.Add("act", "saveAttackLog");
            param.Add("attack_log", jsonLog);
            param.Add("army_json", armyJson);
            param.Add("hero_json", heroJson);
            param.Add("builds_json", buildsJson);
            param.Add("max_elixir", max_elixir.ToString());
            param.Add("max_gold", max_gold.ToString());
            // Pending resources are read only on this branch, at build time. A prepared set sent
            // later still carries the amounts from when it was built, because the else branch does
            // not run PushPendingResources again.
            param = PushPendingResources(param);
        }
        else
        {
            // The caller's dictionary is used directly, not copied, so anything the caller changes
            // in it afterwards is what gets sent.
            param = preparedParam;
        }
        
        // The action name "saveAttackLog" is fixed here even when preparedParam came from outside,
        // so a prepared set sent this way should be one this method built.
        if(handler != null)
        {
            WebServiceScript.GetInstance().CallAction("saveAttackLog", param, handler, callback);
        }

        return param;
    }
    
    /// <summary>
    /// Uses the same build-or-reuse and send-only-with-handler scheme as SaveAttackLog, with more
    /// fields. In a newly built set, the stolen amounts, both sides' sugar, battle_finished as
    /// "True" or "False" and the attack log id are always present, zeros included.
    /// </summary>
    public static Dictionary<string, string> UpdateAttackLog(WebServiceScript.ResultHandler handler, string jsonLog, string armyJson, string heroJson, string buildsJson, string defendersJson, string clanDefendersJson, string clanArmyJson, int max_gold, int max_elixir, int stolen_gold, int stolen_elixir, int attacker_sugar, int defender_sugar, bool bIsBattleFinished, int attacklog_id, WebServiceScript.ResultHandler callback = null, Dictionary<string, string> preparedParam = null)
    {
        Dictionary<string, string> param = null;

        if(preparedParam == null)
        {
            param = new Dictionary<string, string>();
            param.Add("act", "updateAttackLog");
            param.Add("attack_log", jsonLog);
            param.Add("army_json", armyJson);
            param.Add("hero_json", heroJson);
            param.Add("builds_json", buildsJson);
            param.Add("max_elixir", max_elixir.ToString());
            param.Add("max_gold", max_gold.ToString());
            param.Add("stolen_elixir", stolen_elixir.ToString());
            param.Add("stolen_gold", stolen_gold.ToString());
            param.Add("attacker_sugar", attacker_sugar.ToString());
            param.Add("defender_sugar", defender_sugar.ToString());
            param.Add("battle_finished", bIsBattleFinished.ToString());
            param.Add("attacklog_id", attacklog_id.ToString());
            // The three defender and clan JSON strings are skipped when empty or "none", the same
            // two-sentinel rule SavePlayerProgress applies to its clan saves.
            if(defendersJson != string.Empty && defendersJson != "none")
            {
                param.Add("defenders_json", defendersJson);
            }
            if(clanDefendersJson != string.Empty && clanDefendersJson != "none")
            {
                param.Add("clan_defenders_json", clanDefendersJson);
            }
            if(clanArmyJson != string.Empty && clanArmyJson != "none")
            {
                param.Add("clan_army_json", clanArmyJson);
            }
            // Pending resources go in last. No earlier key here is "pg" or "pe", so the Add calls
            // cannot clash.
            param = PushPendingResources(param);   
        }
        else
        {
            param = preparedParam;
        }
        
        // With a null handler nothing is sent and the built or prepared set is only returned; the
        // send can then come from a second call with the same dictionary.
        if(handler != null)
        {
            WebServiceScript.GetInstance().CallAction("updateAttackLog", param, handler, callback);
        }
        
        return param;
    }
    
    /// <summary>
    /// Follows the prepared-param pattern with only act and the player id string. No pending
    /// resources are appended, so a prepared set is exactly two entries unless the caller added
    /// more.
    /// </summary>
    public static Dictionary<string, string> AddWorker(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null, Dictionary<string, string> preparedParam = null)
    {
        Dictionary<string, string> param = null;

        if(preparedParam == null)
        {
            param = new Dictionary<string, string>();
            param.Add("act", "addWorker");
            param.Add("player_id", player_id);
        }
        else
        {
            param = preparedParam;
        }
        
        if(handler != null)
        {
            WebServiceScript.GetInstance().CallAction("addWorker", param, handler, callback);
        }

        return param;
    }
    
    /// <summary>
    /// Sends sc_amount and the soft_currency name, then appends pending resources. It follows the
    /// build-or-reuse and null-handler rules of SaveAttackLog, so preparing with a null handler
    /// captures the pending amounts at build time.
    /// </summary>
    public static Dictionary<string, string> ConvertHardToSoftCurrency(WebServiceScript.ResultHandler handler, int player_id, int sc_amount, string soft_currency, WebServiceScript.ResultHandler callback = null, Dictionary<string, string> preparedParam = null)
    {
        Dictionary<string, string> param = null;

        if(preparedParam == null)
        {
            param = new Dictionary<string, string>();
            param.Add("act", "convertHardToSoftCurrency");
            param.Add("player_id", player_id.ToString());
            param.Add("sc_amount", sc_amount.ToString());
            param.Add("soft_currency", soft_currency);
            param = PushPendingResources(param);   
        }
        else
        {
            param = preparedParam;
        }
        
        if(handler != null)
        {
            // Logs Unity's Time.time, the seconds since play started, each time the request is
            // actually sent. Building a set with a null handler logs nothing.
            Debug.Log("[convertHardToSoftCurrency] " + Time.time);
            WebServiceScript.GetInstance().CallAction("convertHardToSoftCurrency", param, handler, callback);
        }

        return param;
    }
    
    /// <summary>
    /// Follows the prepared-param pattern with only the player id. With a null handler it returns
    /// the two-entry set without contacting the server.
    /// </summary>
    public static Dictionary<string, string> DisableShield(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null, Dictionary<string, string> preparedParam = null)
    {
        Dictionary<string, string> param = null;

        if(preparedParam == null)
        {
            param = new Dictionary<string, string>();
            param.Add("act", "disableShield");
            param.Add("player_id", player_id.ToString());
        }
        else
        {
            param = preparedParam;
        }
        
        if(handler != null)
        {
            WebServiceScript.GetInstance().CallAction("disableShield", param, handler, callback);
        }

        return param;
    }
    
    
    /// <summary>
    /// Sends the whole clan definition as one JSON string in "clan_json". Nothing inside it is
    /// checked here.
    /// </summary>
    public static Dictionary<string, string> CreateClan(WebServiceScript.ResultHandler handler, int player_id, string clan_json, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "createClan");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_json", clan_json);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same two fields as CreateClan under act "updateClan". The full clan JSON is sent again, not
    /// a list of changed fields.
    /// </summary>
    public static Dictionary<string, string> UpdateClan(WebServiceScript.ResultHandler handler, int player_id, string clan_json, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "updateClan");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_json", clan_json);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player and clan ids through the named overload with "joinClan"; most other clan
    /// calls here use the unnamed one.
    /// </summary>
    public static Dictionary<string, string> JoinClan(WebServiceScript.ResultHandler handler, int player_id, int clan_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "joinClan");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        WebServiceScript.GetInstance().CallAction("joinClan", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends three ids as text, player_id, clan_id and kicked_id, through the named overload with
    /// "kickOutClan".
    /// </summary>
    public static Dictionary<string, string> KickOutClan(WebServiceScript.ResultHandler handler, int player_id, int clan_id, int kicked_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "kickOutClan");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        param.Add("kicked_id", kicked_id.ToString());
        WebServiceScript.GetInstance().CallAction("kickOutClan", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Key names swap roles here: the caller's player_id is sent as "leader_id" and promote_id as
    /// "player_id". Most other methods use "player_id" for the caller, so this mapping has to be
    /// kept when fields are added or renamed.
    /// </summary>
    public static Dictionary<string, string> PromoteClanMember(WebServiceScript.ResultHandler handler, int player_id, int clan_id, int promote_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "promoteClanMember");
        param.Add("leader_id", player_id.ToString());
        param.Add("player_id", promote_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Uses the same swapped mapping as PromoteClanMember: player_id goes under "leader_id" and
    /// demote_id under "player_id".
    /// </summary>
    public static Dictionary<string, string> DemoteClanMember(WebServiceScript.ResultHandler handler, int player_id, int clan_id, int demote_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "demoteClanMember");
        param.Add("leader_id", player_id.ToString());
        param.Add("player_id", demote_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player id and clan_enemy_id under act "requestDonation". The second id keeps the
    /// "clan_enemy_id" key name.
    /// </summary>
    public static Dictionary<string, string> RequestDonation(WebServiceScript.ResultHandler handler, int player_id, int clan_enemy_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "requestDonation");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_enemy_id", clan_enemy_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The parameter clan_enemy_id is sent under the key "clan_id", and the act is "clanBankInfo".
    /// </summary>
    public static Dictionary<string, string> RequestClanBankInfo(WebServiceScript.ResultHandler handler, int player_id, int clan_enemy_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "clanBankInfo");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_enemy_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player and clan ids for leaving a clan, through the unnamed overload.
    /// </summary>
    public static Dictionary<string, string> LeaveClan(WebServiceScript.ResultHandler handler, int player_id, int clan_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "leaveClan");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// loadMembers is an int sent as its decimal text, for example 1 becomes "1". It is not turned
    /// into "True" or "False" the way bool flags are elsewhere.
    /// </summary>
    public static Dictionary<string, string> RequestClanInfo(WebServiceScript.ResultHandler handler, int player_id, int clan_id, int loadMembers, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "clanInfo");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        param.Add("loadMembers", loadMembers.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Needs only the clan id; no player id is sent.
    /// </summary>
    public static Dictionary<string, string> RequestClanMembers(WebServiceScript.ResultHandler handler, int clan_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "clanMembers");
        param.Add("clan_id", clan_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the join-request list for a clan on behalf of one player id.
    /// </summary>
    public static Dictionary<string, string> RequestJoinRequestList(WebServiceScript.ResultHandler handler, int player_id, int clan_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "joinRequestList");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// accepted is an int, so the receiver gets whatever number is passed as text, such as "0" or
    /// "1", unlike the bool-based flags elsewhere.
    /// </summary>
    public static Dictionary<string, string> AcceptJoinRequest(WebServiceScript.ResultHandler handler, int player_id, int request_id, int accepted, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("act", "acceptJoinRequest");
        param.Add("player_id", player_id.ToString());
        param.Add("request_id", request_id.ToString());
        param.Add("accepted", accepted.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the donation amount for a clan and appends pending resources. It always calls
    /// CallAction, even when the handler is null.
    /// </summary>
    public static Dictionary<string, string> DonationToClan(WebServiceScript.ResultHandler handler, int player_id, int clan_id, int donation, WebServiceScript.ResultHandler callback = null, Dictionary<string, string> preparedParam = null)
    {
        Dictionary<string, string> param = null;
        param = new Dictionary<string, string>();
        param.Add("act", "donateToClan");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        param.Add("donation", donation.ToString());
        param = PushPendingResources(param);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the declaring player's id and clan_enemy_id under act "declareWar".
    /// </summary>
    public static Dictionary<string, string> DeclareWar(WebServiceScript.ResultHandler handler, int player_id, int clan_enemy_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "declareWar");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_enemy_id", clan_enemy_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the war-request list for a clan by clan id alone.
    /// </summary>
    public static Dictionary<string, string> RequestWarRequestList(WebServiceScript.ResultHandler handler, int clan_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "warRequestList");
        param.Add("clan_id", clan_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same int flag pattern as AcceptJoinRequest, under act "acceptWarRequest".
    /// </summary>
    public static Dictionary<string, string> AcceptWarRequest(WebServiceScript.ResultHandler handler, int player_id, int request_id, int accepted, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "acceptWarRequest");
        param.Add("player_id", player_id.ToString());
        param.Add("request_id", request_id.ToString());
        param.Add("accepted", accepted.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Paged request: offset and limit go as text. The order of the Add calls does not change the
    /// dictionary's contents, so limit being added before offset has no effect.
    /// </summary>
    public static Dictionary<string, string> RequestWarBattleLog(WebServiceScript.ResultHandler handler, int clan_id, int war_id, int offset, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestWarBattleLog");
        param.Add("clan_id", clan_id.ToString());
        param.Add("war_id", war_id.ToString());
        param.Add("limit", limit.ToString());
        param.Add("offset", offset.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the trophy count with offset and limit paging values. All of them are plain integers
    /// converted to text, with no range check here.
    /// </summary>
    public static Dictionary<string, string> RequestClanJoinList(WebServiceScript.ResultHandler handler, int player_id, int trophies, int offset, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "clanJoinList");
        param.Add("player_id", player_id.ToString());
        param.Add("trophies", trophies.ToString());
        param.Add("offset", offset.ToString());
        param.Add("limit", limit.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same paging layout as RequestClanJoinList, keyed by clan_id instead of player_id.
    /// </summary>
    public static Dictionary<string, string> RequestClanWarList(WebServiceScript.ResultHandler handler, int clan_id, int trophies, int offset, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "clanWarList");
        param.Add("clan_id", clan_id.ToString());
        param.Add("trophies", trophies.ToString());
        param.Add("offset", offset.ToString());
        param.Add("limit", limit.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the search text as typed under "clan_name"; a null name throws at ToString.
    /// </summary>
    public static Dictionary<string, string> SearchClan(WebServiceScript.ResultHandler handler, string clan_name, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "searchClan");
        param.Add("clan_name", clan_name.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the war tab data for one player id.
    /// </summary>
    public static Dictionary<string, string> RequestWarTabInfo(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestWarTabInfo");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends an opaque data string with the player id for act "collectWarReward".
    /// </summary>
    public static Dictionary<string, string> CollectWarReward(WebServiceScript.ResultHandler handler, int player_id, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "collectWarReward");
        param.Add("player_id", player_id.ToString());
        param.Add("data", data);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the inviting player's id and the member_id to invite.
    /// </summary>
    public static Dictionary<string, string> InviteClanMember(WebServiceScript.ResultHandler handler, int player_id, int member_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "inviteClanMember");
        param.Add("player_id", player_id.ToString());
        param.Add("member_id", member_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Lists pending clan invites for one player id.
    /// </summary>
    public static Dictionary<string, string> InviteClanRequests(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "inviteClanRequests");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same int accepted flag as the other accept methods, under act "acceptInviteRequest".
    /// </summary>
    public static Dictionary<string, string> AcceptInviteRequest(WebServiceScript.ResultHandler handler, int player_id, int request_id, int accepted, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "acceptInviteRequest");
        param.Add("player_id", player_id.ToString());
        param.Add("request_id", request_id.ToString());
        param.Add("accepted", accepted.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Links the player id with a uid under act "syncWithGameCenter".
    /// </summary>
    public static Dictionary<string, string> SyncWithGameCenter(WebServiceScript.ResultHandler handler, int player_id, string uid, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "syncWithGameCenter");
        param.Add("player_id", player_id.ToString());
        param.Add("uid", uid);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends both current_level and new_level as text, for example 4 and 5 give "4" and "5", along
    /// with the hero and data strings. No check that new_level is larger happens here.
    /// </summary>
    public static Dictionary<string, string> RequestLevelUpReward(WebServiceScript.ResultHandler handler, int player_id, string hero, string data, int current_level, int new_level, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestLevelUpReward");
        param.Add("player_id", player_id.ToString());
        param.Add("hero", hero);
        param.Add("data", data);
        param.Add("current_level", current_level.ToString());
        param.Add("new_level", new_level.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the player's pending social requests by id.
    /// </summary>
    public static Dictionary<string, string> SocialPendingRequestsList(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "socialPendingRequestsList");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The player id is already a string; its ToString call only throws on null.
    /// </summary>
    public static Dictionary<string, string> RequestPlayerRole(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestPlayerRole");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same single string id shape as RequestPlayerRole, with act "RequestShieldPurchasesDates".
    /// </summary>
    public static Dictionary<string, string> RequestShieldPurchasesDates(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestShieldPurchasesDates");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    
    /// <summary>
    /// The Facebook id, data and friend list are strings, so each ToString call returns the same
    /// text and throws on null. ignore_existing_account is an int flag sent as its number.
    /// </summary>
    public static Dictionary<string, string> LoginToFacebook(WebServiceScript.ResultHandler handler, int player_id, string fb_id, string fb_data, string fb_friend_list, int ignore_existing_account, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "loginToFacebook");
        param.Add("player_id", player_id.ToString());
        param.Add("fb_id", fb_id.ToString());
        param.Add("fb_data", fb_data.ToString());
        param.Add("fb_friend_list", fb_friend_list.ToString());
        param.Add("ignore_existing_account", ignore_existing_account.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player id with the Facebook id under act "recoverFacebookAccount".
    /// </summary>
    public static Dictionary<string, string> RecoverFacebookAccount(WebServiceScript.ResultHandler handler, int player_id, string fb_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "recoverFacebookAccount");
        param.Add("player_id", player_id.ToString());
        param.Add("fb_id", fb_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The list parameter is sent under the key "friends_list".
    /// </summary>
    public static Dictionary<string, string> InviteFbFriends(WebServiceScript.ResultHandler handler, int player_id, string list, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "inviteFbFriends");
        param.Add("player_id", player_id.ToString());
        param.Add("friends_list", list.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The max values use the short keys "me" for max_elixir and "mg" for max_gold, the same pair
    /// InformAboutPowerupPickup uses. The parameters come in as gold then elixir, while elixir is
    /// added first; the order of the Add calls has no effect.
    /// </summary>
    public static Dictionary<string, string> CollectInviteReward(WebServiceScript.ResultHandler handler, int player_id, int request_id, int max_gold, int max_elixir, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "collectInviteReward");
        param.Add("player_id", player_id.ToString());
        param.Add("request_id", request_id.ToString());
        param.Add("me", max_elixir.ToString());
        param.Add("mg", max_gold.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player and friend ids under act "addFriend".
    /// </summary>
    public static Dictionary<string, string> AddFriend(WebServiceScript.ResultHandler handler, int player_id, int friend_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "addFriend");
        param.Add("player_id", player_id.ToString());
        param.Add("friend_id", friend_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Mirror of AddFriend with act "removeFriend" and the same two keys.
    /// </summary>
    public static Dictionary<string, string> RemoveFriend(WebServiceScript.ResultHandler handler, int player_id, int friend_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "removeFriend");
        param.Add("player_id", player_id.ToString());
        param.Add("friend_id", friend_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Identifies the request only by request_id; no player id is sent. accept is an int flag sent
    /// as its number.
    /// </summary>
    public static Dictionary<string, string> AcceptFriend(WebServiceScript.ResultHandler handler, int request_id, int accept, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "acceptFriend");
        param.Add("request_id", request_id.ToString());
        param.Add("accept", accept.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the friend list for one player id.
    /// </summary>
    public static Dictionary<string, string> LoadFriendList(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "loadFriendList");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests incoming friend requests for one player id.
    /// </summary>
    public static Dictionary<string, string> LoadFriendRequest(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "loadFriendRequest");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The set holds only the act entry; no player data is sent.
    /// </summary>
    public static Dictionary<string, string> AchievementList(WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "achievementList");
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is spelled "playerAchivements" and must keep that spelling.
    /// </summary>
    public static Dictionary<string, string> DownloadPlayerAchievements(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "playerAchivements");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the full achievement list in "achieves", the collected achieve_id and a data string,
    /// then appends pending resources.
    /// </summary>
    public static Dictionary<string, string> CollectAchievementReward(WebServiceScript.ResultHandler handler, int player_id, int achieve_id, string achieves, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "collectAchievementReward");
        param.Add("player_id", player_id.ToString());
        param.Add("achieves", achieves);
        param.Add("achieve_id", achieve_id.ToString());
        param.Add("data", data);
        param = PushPendingResources(param);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the achievement list under "achieves" without pending resources.
    /// </summary>
    public static Dictionary<string, string> SyncAchievements(WebServiceScript.ResultHandler handler, int player_id, string achieves, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "syncAchievements");
        param.Add("player_id", player_id.ToString());
        param.Add("achieves", achieves);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    public static Dictionary<string, string> UpdateAchievement(WebServiceScript.ResultHandler handler, int player_id, string json, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "updateAchievement");
        param.Add("player_id", player_id.ToString());
        param.Add("json", json.ToString());
        return param;
    }
    
    /// <summary>
    /// Paged global player board: player id, offset and limit, all as text.
    /// </summary>
    public static Dictionary<string, string> RequestPlayerLeaderboard(WebServiceScript.ResultHandler handler, int player_id, int offset, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestPlayerLeaderboard");
        param.Add("player_id", player_id.ToString());
        param.Add("offset", offset.ToString());
        param.Add("limit", limit.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same paging fields keyed by clan_id.
    /// </summary>
    public static Dictionary<string, string> RequestClanLeaderboard(WebServiceScript.ResultHandler handler, int clan_id, int offset, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestClanLeaderboard");
        param.Add("clan_id", clan_id.ToString());
        param.Add("offset", offset.ToString());
        param.Add("limit", limit.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same paging fields with act "requestFriendLeaderboard".
    /// </summary>
    public static Dictionary<string, string> RequestFriendLeaderboard(WebServiceScript.ResultHandler handler, int player_id, int offset, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestFriendLeaderboard");
        param.Add("player_id", player_id.ToString());
        param.Add("offset", offset.ToString());
        param.Add("limit", limit.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is "requestPlayerFromLeaderBoard", and the name is sent as given under
    /// "player_name".
    /// </summary>
    public static Dictionary<string, string> SearchPlayerOnLeaderboard(WebServiceScript.ResultHandler handler, string player_name, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestPlayerFromLeaderBoard");
        param.Add("player_name", player_name.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is "requestClanFromLeaderBoard", and the name goes under "clan_name".
    /// </summary>
    public static Dictionary<string, string> SearchClanOnLeaderboard(WebServiceScript.ResultHandler handler, string clan_name, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestClanFromLeaderBoard");
        param.Add("clan_name", clan_name.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// All five values arrive as strings, including level. Unlike the store verifiers below, the
    /// level and platform come from the caller rather than from BuildingsInfoManager and
    /// DorvenexUtility.
    /// </summary>
    public static Dictionary<string, string> ProcessVerifyFortumoPurchase(WebServiceScript.ResultHandler handler, string player_id, string fortumouser_id, string platform, string transaction_id, string level, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessVerifyFortumoPurchase");
        param.Add("player_id", player_id.ToString());
        param.Add("fortumouser_id", fortumouser_id.ToString());
        param.Add("platform", platform.ToString());
        param.Add("transaction_id", transaction_id.ToString());
        param.Add("level", level.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Calls ClearCache with "requestPurchases", the act RequestPurchases sends, before any field
    /// is added. The call runs even if building the set later throws.
    /// </summary>
    public static Dictionary<string, string> ProcessVerifyAnyiPurchase(WebServiceScript.ResultHandler handler, int player_id, string receipt_data, WebServiceScript.ResultHandler callback = null)
    {
        WebServiceScript.GetInstance().ClearCache("requestPurchases");
        
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessVerifyAnyiPurchase");
        param.Add("player_id", player_id.ToString());
        param.Add("receipt_data", receipt_data);
        // The level sent is the main hall level from GetMainHallLevel(false). The platform comes
        // from DorvenexUtility.GetPlatform.
        param.Add("level", BuildingsInfoManager.GetInstance().GetMainHallLevel(false).ToString());
        string platform = DorvenexUtility.GetPlatform();
        param.Add("platform", platform);
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    
    /// <summary>
    /// Same fields as ProcessVerifyAnyiPurchase, with act "samsungStoreVerifyPurchase" and no
    /// ClearCache call first.
    /// </summary>
    public static Dictionary<string, string> VerifySamsungReceipt(WebServiceScript.ResultHandler handler, int player_id, string receipt_data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "samsungStoreVerifyPurchase");
        param.Add("player_id", player_id.ToString());
        param.Add("receipt_data", receipt_data);        
        param.Add("level", BuildingsInfoManager.GetInstance().GetMainHallLevel(false).ToString());
        string platform = DorvenexUtility.GetPlatform();       
        param.Add("platform", platform);

        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Like ProcessVerifyAnyiPurchase, it calls ClearCache with "requestPurchases" before building;
    /// the act is "windowsPhoneStoreVerifyPurchase".
    /// </summary>
    public static Dictionary<string, string> VerifyWindowsPhoneReceipt(WebServiceScript.ResultHandler handler, int player_id, string receipt_data, WebServiceScript.ResultHandler callback = null)
    {
        WebServiceScript.GetInstance().ClearCache("requestPurchases");
        
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "windowsPhoneStoreVerifyPurchase");               
        param.Add("player_id", player_id.ToString());
        param.Add("receipt_data", receipt_data);        
        param.Add("level", BuildingsInfoManager.GetInstance().GetMainHallLevel(false).ToString());
        string platform = DorvenexUtility.GetPlatform();       
        param.Add("platform", platform);

        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Adds the signature alongside the receipt, main hall level and platform; the act is
    /// "googleVerifyPurchase". Unlike two of the verifiers above, it makes no ClearCache call.
    /// </summary>
    public static Dictionary<string, string> VerifyReceipt(WebServiceScript.ResultHandler handler, int player_id, string receipt_data, string sSignature, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "googleVerifyPurchase");
        param.Add("signature", sSignature);
        param.Add("player_id", player_id.ToString());
        param.Add("receipt_data", receipt_data);
        param.Add("level", BuildingsInfoManager.GetInstance().GetMainHallLevel(false).ToString());
        string platform = DorvenexUtility.GetPlatform();
        param.Add("platform", platform);

        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    
    /// <summary>
    /// Sends json_data instead of receipt_data, with the signature, main hall level and platform,
    /// under act "nstoreVerifyPurchase".
    /// </summary>
    public static Dictionary<string, string> NStoreVerifyReceipt(WebServiceScript.ResultHandler handler, int player_id, string json_data, string sSignature, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "nstoreVerifyPurchase");
        param.Add("signature", sSignature);
        param.Add("player_id", player_id.ToString());
        param.Add("json_data", json_data);
        param.Add("level", BuildingsInfoManager.GetInstance().GetMainHallLevel(false).ToString());
        string platform = DorvenexUtility.GetPlatform();
        param.Add("platform", platform);

        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Describes the item by type, class and level, then appends pending resources so the purchase
    /// and those amounts travel together.
    /// </summary>
    public static Dictionary<string, string> PurchaseItem(WebServiceScript.ResultHandler handler, int player_id, string item_type, string item_class, int item_level, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "purchaseItem");
        param.Add("player_id", player_id.ToString());
        param.Add("item_type", item_type);
        param.Add("item_class", item_class);
        param.Add("item_level", item_level.ToString());
        param = PushPendingResources(param);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the purchase JSON under "purchase_data" with the platform; no level is included. The
    /// act is "googleCheckOwnedItems", whatever platform string is added.
    /// </summary>
    public static Dictionary<string, string> VerifyPurchases(WebServiceScript.ResultHandler handler, int player_id, string json_data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "googleCheckOwnedItems");
        param.Add("player_id", player_id.ToString());
        param.Add("purchase_data", json_data);
        string platform = DorvenexUtility.GetPlatform();
        param.Add("platform", platform);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// time_left is an int sent as its text, for example 3600 becomes "3600". No unit conversion
    /// happens here.
    /// </summary>
    public static Dictionary<string, string> SpeedUp(WebServiceScript.ResultHandler handler, int player_id, int time_left, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "speedUp");
        param.Add("player_id", player_id.ToString());
        param.Add("time_left", time_left.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the gift code and a data string; both ToString calls throw on null.
    /// </summary>
    public static Dictionary<string, string> RedeemGiftCode(WebServiceScript.ResultHandler handler, int player_id, string gift_code, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "redeemGiftCode");
        param.Add("player_id", player_id.ToString());
        param.Add("gift_code", gift_code.ToString());
        param.Add("data", data.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Its act value "requestPurchases" is the name the Anyi and Windows Phone verifiers pass to
    /// ClearCache.
    /// </summary>
    public static Dictionary<string, string> RequestPurchases(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestPurchases");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is the singular "requestCrystal", and the amount is sent as text.
    /// </summary>
    public static Dictionary<string, string> RequestCrystals(WebServiceScript.ResultHandler handler, int player_id, int amount, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestCrystal");
        param.Add("player_id", player_id.ToString());
        param.Add("amount", amount.ToString());
        param.Add("data", data);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Takes every value as a string, level included, and sends them unchanged under act
    /// "ProcessPreOrder".
    /// </summary>
    public static Dictionary<string, string> ProcessPreOrder(WebServiceScript.ResultHandler handler, string player_id, string store_type, string platform, string transaction_id, string level, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessPreOrder");
        param.Add("player_id", player_id.ToString());
        param.Add("store_type", store_type.ToString());
        param.Add("platform", platform.ToString());
        param.Add("transaction_id", transaction_id.ToString());
        param.Add("level", level.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends only the player id; the act keeps the spelling "requestNumberOfDefenceSuccessfuly".
    /// </summary>
    public static Dictionary<string, string> RequestNumberOfDefenceSuccessfuly(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestNumberOfDefenceSuccessfuly");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }

    /// <summary>
    /// Sends the player id and a limit, both as text, through the named overload.
    /// </summary>
    public static Dictionary<string, string> RequestAttackLog(WebServiceScript.ResultHandler handler, int player_id, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestAttackLog");
        param.Add("player_id", player_id.ToString());
        param.Add("limit", limit.ToString());
        WebServiceScript.GetInstance().CallAction("requestAttackLog", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Fetches one log by attack id through the named overload with "requestAttackLogById".
    /// </summary>
    public static Dictionary<string, string> RequestAttackLogById(WebServiceScript.ResultHandler handler, int attack_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestAttackLogById");
        param.Add("attack_id", attack_id.ToString());
        WebServiceScript.GetInstance().CallAction("requestAttackLogById", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the opponent-search values as text: trophies, clan id, opponent id, anthill_level and
    /// the attack log id. All of them are sent even when zero. The ignore list is added last as a
    /// single encoded string.
    /// </summary>
    public static Dictionary<string, string> RequestOpponent(WebServiceScript.ResultHandler handler, int player_id, int anthill_level, int trophies_count, int clan_id, int opponent_id, int[] ignore_list, int attacklog_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestOpponent");
        param.Add("player_id", player_id.ToString());
        param.Add("trophies_count", trophies_count.ToString());
        param.Add("clan_id", clan_id.ToString());
        param.Add("opponent_id", opponent_id.ToString());
        param.Add("anthill_level", anthill_level.ToString());
        param.Add("attacklog_id", attacklog_id.ToString());
        // A null list is sent as "{}" instead of being encoded. A non-null list, including an
        // empty one, goes through MiniJSON.JsonEncode.
        string sIg = string.Empty;
        if(ignore_list != null)
        {
            sIg = MiniJSON.JsonEncode(ignore_list);
        }
        else
        {
            sIg = "{}";
        }
        param.Add("ignore_list", sIg);
        WebServiceScript.GetInstance().CallAction("requestOpponent", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// only_war_enemies is an int flag sent as its number, alongside trophies and the offset and
    /// limit paging values.
    /// </summary>
    public static Dictionary<string, string> RequestEnemyList(WebServiceScript.ResultHandler handler, int player_id, int only_war_enemies, int trophies, int offset, int limit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestEnemyList");
        param.Add("player_id", player_id.ToString());
        param.Add("only_war_enemies", only_war_enemies.ToString());
        param.Add("trophies", trophies.ToString());
        param.Add("offset", offset.ToString());
        param.Add("limit", limit.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends only the player id and trophy count through the named overload with
    /// "requestTestOpponent".
    /// </summary>
    public static Dictionary<string, string> RequestTestOpponent(WebServiceScript.ResultHandler handler, int player_id, int trophies_count, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestTestOpponent");
        param.Add("player_id", player_id.ToString());
        param.Add("trophies_count", trophies_count.ToString());
        WebServiceScript.GetInstance().CallAction("requestTestOpponent", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends just the act through the named overload; the set holds one entry.
    /// </summary>
    public static Dictionary<string, string> RequestServerDefs(WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestServerDefs");
        WebServiceScript.GetInstance().CallAction("requestServerDefs", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends an opaque data string for the player under act "registerRetention".
    /// </summary>
    public static Dictionary<string, string> RegisterRetention(WebServiceScript.ResultHandler handler, int player_id, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "registerRetention");
        param.Add("player_id", player_id.ToString());
        param.Add("data", data);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the data string with no player id; StoreUserLog is the variant that adds one.
    /// </summary>
    public static Dictionary<string, string> StoreLog(WebServiceScript.ResultHandler handler, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "storeLog");
        param.Add("data", data);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same as StoreLog plus the player id, under act "storeUserLog".
    /// </summary>
    public static Dictionary<string, string> StoreUserLog(WebServiceScript.ResultHandler handler, int player_id, string data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "storeUserLog");
        param.Add("player_id", player_id.ToString());
        param.Add("data", data);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends title, message and recipient_list unchanged, with msg_type as its number; the act is
    /// "sendMessage".
    /// </summary>
    public static Dictionary<string, string> SendInboxMessage(WebServiceScript.ResultHandler handler, int player_id, int msg_type, string title, string message, string recipient_list, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "sendMessage");
        param.Add("player_id", player_id.ToString());
        param.Add("msg_type", msg_type.ToString());
        param.Add("title", title);
        param.Add("message", message);
        param.Add("recipient_list", recipient_list);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The language comes from Lokaki.GetSystemLanguage().ToString(). options is skipped only when
    /// null, so an empty string is still sent; other methods here use "none" as the skip marker
    /// instead.
    /// </summary>
    public static Dictionary<string, string> RequestMessageList(WebServiceScript.ResultHandler handler, int player_id, string options, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "listMessages");
        param.Add("player_id", player_id.ToString());
        param.Add("language", Lokaki.GetSystemLanguage().ToString());
        if(options != null)
        {
            param.Add("options", options);
        }
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Also adds the language from Lokaki.GetSystemLanguage, next to the player and message ids.
    /// </summary>
    public static Dictionary<string, string> RequestMessageContent(WebServiceScript.ResultHandler handler, int player_id, int message_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestMessageContent");
        param.Add("player_id", player_id.ToString());
        param.Add("message_id", message_id.ToString());
        param.Add("language", Lokaki.GetSystemLanguage().ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player and message ids under act "deleteMessage".
    /// </summary>
    public static Dictionary<string, string> DeleteMessage(WebServiceScript.ResultHandler handler, int player_id, int message_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "deleteMessage");
        param.Add("player_id", player_id.ToString());
        param.Add("message_id", message_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests unread messages for one player; no language is sent, unlike the two list and
    /// content calls above.
    /// </summary>
    public static Dictionary<string, string> ListUnreadMessage(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "listUnreadMessages");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Reports one powerup id for the player under act "informAboutPowerupDrop".
    /// </summary>
    public static Dictionary<string, string> InformAboutPowerupDrop(WebServiceScript.ResultHandler handler, int player_id, int powerup_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "informAboutPowerupDrop");
        param.Add("player_id", player_id.ToString());
        param.Add("powerup_id", powerup_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Carries the gold and elixir values under the short keys "mg" and "me", taking them in the
    /// same order as the parameters.
    /// </summary>
    public static Dictionary<string, string> InformAboutPowerupPickup(WebServiceScript.ResultHandler handler, int player_id, int powerup_id, int mg, int me, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "informAboutPowerupPickup");
        param.Add("player_id", player_id.ToString());
        param.Add("powerup_id", powerup_id.ToString());
        param.Add("mg", mg.ToString());
        param.Add("me", me.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is "requestClanLeagueRange", sending the league level, clan id and paging values as
    /// text.
    /// </summary>
    public static Dictionary<string, string> RequestClanLeagues(WebServiceScript.ResultHandler handler, int iClanId, int iLeagueLevel, int iOffset, int iLimit, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestClanLeagueRange");
        param.Add("league_level", iLeagueLevel.ToString());
        param.Add("clan_id", iClanId.ToString());
        param.Add("offset", iOffset.ToString());
        param.Add("limit", iLimit.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// callback has no default here, so every caller must pass one explicitly, even if it is null.
    /// </summary>
    public static Dictionary<string, string> RequestClanWarScores(WebServiceScript.ResultHandler handler, int iClanId, WebServiceScript.ResultHandler callback)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestWarScores");
        param.Add("clan_id", iClanId.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// This overload takes a clan id and sends act "requestLastWarData".
    /// </summary>
    public static Dictionary<string, string> RequestLastWarResults(WebServiceScript.ResultHandler handler, int iClanId, WebServiceScript.ResultHandler callback)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestLastWarData");
        param.Add("clan_id", iClanId.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The overload taking a string and a league level sends act "searchClanAtLeague" with
    /// "search_param" and "league_level". Overload resolution picks it when the second argument is
    /// a string.
    /// </summary>
    public static Dictionary<string, string> RequestLastWarResults(WebServiceScript.ResultHandler handler, string sParam, int iLeagueLevel, WebServiceScript.ResultHandler callback)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "searchClanAtLeague");
        param.Add("league_level", iLeagueLevel.ToString());
        param.Add("search_param", sParam);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the war and clan ids under act "requestLoserPrizeList".
    /// </summary>
    public static Dictionary<string, string> RequestLoserPrizeList(WebServiceScript.ResultHandler handler, int iWarId, int iClanId, WebServiceScript.ResultHandler callback)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestLoserPrizeList");
        param.Add("war_id", iWarId.ToString());
        param.Add("clan_id", iClanId.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// sType is passed through unchanged under "type", next to the player, war and clan ids.
    /// </summary>
    public static Dictionary<string, string> RequestCollectWarReward(WebServiceScript.ResultHandler handler, string sType, int iWarId, int iClanId, int iPlayerId, WebServiceScript.ResultHandler callback)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestCollectWarReward");
        param.Add("type", sType);
        param.Add("player_id", iPlayerId.ToString());
        param.Add("war_id", iWarId.ToString());
        param.Add("clan_id", iClanId.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    public static Dictionary<string, string> RequestEventData(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestEventData");
        WebServiceScript.GetInstance().CallAction("requestEventData", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The enum is sent through Enum.ToString, so the key carries the member's name, not its
    /// numeric value.
    /// </summary>
    public static Dictionary<string, string> CollectEventReward(WebServiceScript.ResultHandler handler, int player_id, int event_id, GameEventsManager.EVENT_TYPE eType, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "collectEventReward");
        param.Add("player_id", player_id.ToString());
        param.Add("event_id", event_id.ToString());
        param.Add("event_type", eType.ToString());
        WebServiceScript.GetInstance().CallAction("collectEventReward", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the score update as one JSON string through the named overload with
    /// "updatePlayerEventScore".
    /// </summary>
    public static Dictionary<string, string> UpdatePlayerEventScore(WebServiceScript.ResultHandler handler, int player_id, string json_data, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "updatePlayerEventScore");
        param.Add("player_id", player_id.ToString());
        param.Add("json_data", json_data);
        WebServiceScript.GetInstance().CallAction("updatePlayerEventScore", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the event id, paging values and player id through the named overload.
    /// </summary>
    public static Dictionary<string, string> RequestEventLeaderboard(WebServiceScript.ResultHandler handler, int event_id, int offset, int limit, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestEventLeaderboard");
        param.Add("event_id", event_id.ToString());
        param.Add("limit", limit.ToString());
        param.Add("offset", offset.ToString());
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction("requestEventLeaderboard", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is "requestPlayerClanCooldown", shorter than the method name, and is sent through
    /// the named overload.
    /// </summary>
    public static Dictionary<string, string> RequestPlayerClanCooldownStatus(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestPlayerClanCooldown");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction("requestPlayerClanCooldown", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the what's-new data for one player id.
    /// </summary>
    public static Dictionary<string, string> RequestWhatsNew(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestWhatsNew");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same single-id shape with act "requestFriendLeaderboardForWhatsNew".
    /// </summary>
    public static Dictionary<string, string> RequestFriendLeaderboardForWhatsNew(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestFriendLeaderboardForWhatsNew");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player id with the elvotor id, name and JSON data, all passed through unchanged.
    /// </summary>
    public static Dictionary<string, string> ProcessRegisterElvotorUser(WebServiceScript.ResultHandler handler, string sElvotorId, int iPlayerId, string sElvotorName, string sJsonData, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessRegisterElvotorUser");
        param.Add("player_id", iPlayerId.ToString());
        param.Add("elvotor_id", sElvotorId);
        param.Add("elvotor_name", sElvotorName);
        param.Add("json_data", sJsonData);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The player and recipient ids are strings, and type is an int sent as its number.
    /// </summary>
    public static Dictionary<string, string> ProcessVSRequest(WebServiceScript.ResultHandler handler, string player_id, string recipient_id, int type, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessVSRequest");
        param.Add("player_id", player_id.ToString());
        param.Add("recipient_id", recipient_id.ToString());
        param.Add("type", type.ToString());
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Here accept is a string, sent unchanged, not an int flag as in the friend and clan accept
    /// methods.
    /// </summary>
    public static Dictionary<string, string> ProcessAcceptVSRequest(WebServiceScript.ResultHandler handler, string player_id, string request_id, string accept, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessAcceptVSRequest");
        param.Add("player_id", player_id.ToString());
        param.Add("request_id", request_id.ToString());
        param.Add("accept", accept.ToString());
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player and request ids, both strings, under act "ProcessCancelVSRequest".
    /// </summary>
    public static Dictionary<string, string> ProcessCancelVSRequest(WebServiceScript.ResultHandler handler, string player_id, string request_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCancelVSRequest");
        param.Add("player_id", player_id.ToString());
        param.Add("request_id", request_id.ToString());
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player and recruit ids under act "ProcessRecruitGraduation".
    /// </summary>
    public static Dictionary<string, string> ProcessRecruitGraduation(WebServiceScript.ResultHandler handler, string player_id, string recruit_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessRecruitGraduation");
        param.Add("player_id", player_id.ToString());
        param.Add("recruit_id", recruit_id.ToString());
        
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// offset is a string here and is sent unchanged. The act keeps the spelling
    /// "RequestRecommededVeteranList".
    /// </summary>
    public static Dictionary<string, string> RequestRecommededVeteranList(WebServiceScript.ResultHandler handler, string player_id, string offset, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestRecommededVeteranList");
        param.Add("player_id", player_id.ToString());
        param.Add("offset", offset.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same string offset shape as the veteran list, with act "RequestRecommededRecruitList".
    /// </summary>
    public static Dictionary<string, string> RequestRecommededRecruitList(WebServiceScript.ResultHandler handler, string player_id, string offset, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestRecommededRecruitList");
        param.Add("player_id", player_id.ToString());
        param.Add("offset", offset.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends a name search under "player_name"; a null name throws at ToString.
    /// </summary>
    public static Dictionary<string, string> ProcessSearchRecruit(WebServiceScript.ResultHandler handler, string player_name, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessSearchRecruit");
        param.Add("player_name", player_name.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same name search shape as ProcessSearchRecruit, with act "ProcessSearchVeteran".
    /// </summary>
    public static Dictionary<string, string> ProcessSearchVeteran(WebServiceScript.ResultHandler handler, string player_name, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessSearchVeteran");
        param.Add("player_name", player_name.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the recruits linked to one player id.
    /// </summary>
    public static Dictionary<string, string> RequestMyRecruits(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestMyRecruits");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests profile page data by player id.
    /// </summary>
    public static Dictionary<string, string> RequestRecruitProfilePageInfo(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestRecruitProfilePageInfo");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Identified only by recruit_id; no player id is sent.
    /// </summary>
    public static Dictionary<string, string> RequestRecruitProgress(WebServiceScript.ResultHandler handler, string recruit_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestRecruitProgress");
        param.Add("recruit_id", recruit_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Identified only by veteran_id.
    /// </summary>
    public static Dictionary<string, string> RequestVeteranProfile(WebServiceScript.ResultHandler handler, string veteran_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestVeteranProfile");
        param.Add("veteran_id", veteran_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Collects a reward by recruit id alone.
    /// </summary>
    public static Dictionary<string, string> ProcessCollectRecruitReward(WebServiceScript.ResultHandler handler, string recruit_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCollectRecruitReward");
        param.Add("recruit_id", recruit_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Collects a reward by veteran id alone.
    /// </summary>
    public static Dictionary<string, string> ProcessCollectVeteranReward(WebServiceScript.ResultHandler handler, string veteran_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCollectVeteranReward");
        param.Add("veteran_id", veteran_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends both the veteran and recruit ids to identify the pair.
    /// </summary>
    public static Dictionary<string, string> ProcessRemoveRecruit(WebServiceScript.ResultHandler handler, string veteran_id, string recruit_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessRemoveRecruit");
        param.Add("veteran_id", veteran_id.ToString());
        param.Add("recruit_id", recruit_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends only the recruit id; the act keeps the spelling "ProcessCancelTrainning".
    /// </summary>
    public static Dictionary<string, string> ProcessCancelTrainning(WebServiceScript.ResultHandler handler, string recruit_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCancelTrainning");
        param.Add("recruit_id", recruit_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Requests the daily quests for one player id.
    /// </summary>
    public static Dictionary<string, string> RequestDailyQuests(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestDailyQuests");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the quest and player ids, then appends pending resources so reward collection carries
    /// them.
    /// </summary>
    public static Dictionary<string, string> ProcessCollectQuestReward(WebServiceScript.ResultHandler handler, int quest_id, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCollectQuestReward");
        param.Add("player_id", player_id.ToString());
        param.Add("quest_id", quest_id.ToString());
        param = PushPendingResources(param);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// progress is an int sent as its text, with no pending resources appended.
    /// </summary>
    public static Dictionary<string, string> ProcessUpdateQuestProgress(WebServiceScript.ResultHandler handler, int quest_id, int player_id, int progress, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessUpdateQuestProgress");
        param.Add("player_id", player_id.ToString());
        param.Add("quest_id", quest_id.ToString());
        param.Add("progress", progress.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is "createClanTroopDonationRequest". type and available_space are ints sent as their
    /// numbers, through the named overload.
    /// </summary>
    public static Dictionary<string, string> RequestNewClanDonation(WebServiceScript.ResultHandler handler, int player_id, int clan_id, int type, int available_space, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "createClanTroopDonationRequest");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        param.Add("type", type.ToString());
        param.Add("available_space", available_space.ToString());
        WebServiceScript.GetInstance().CallAction("createClanTroopDonationRequest", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The id array is encoded with MiniJSON.JsonEncode and sent as one string under "id_list".
    /// </summary>
    public static Dictionary<string, string> ValidateDonationRequests(WebServiceScript.ResultHandler handler, int[] id_list, int clan_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "validateClanTroopDonations");
        param.Add("id_list", MiniJSON.JsonEncode(id_list));
        param.Add("clan_id", clan_id.ToString());
        
        WebServiceScript.GetInstance().CallAction("validateClanTroopDonations", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The troop list goes under "troop_json", and the amount and ids are sent as text.
    /// </summary>
    public static Dictionary<string, string> SendClanTroopDonation(WebServiceScript.ResultHandler handler, int player_id, int donation_id, int clan_id, int amount, string troops, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "makeClanTroopDonation");
        param.Add("troop_json", troops);
        param.Add("clan_id", clan_id.ToString());
        param.Add("donation_id", donation_id.ToString());
        param.Add("player_id", player_id.ToString());
        param.Add("amount", amount.ToString());
        WebServiceScript.GetInstance().CallAction("makeClanTroopDonation", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Fetches one donation request by its id through the named overload.
    /// </summary>
    public static Dictionary<string, string> GetClanDonationRequestInfo(WebServiceScript.ResultHandler handler, int donation_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "getClanTroopDonationInfo");
        param.Add("donation_id", donation_id.ToString());
        WebServiceScript.GetInstance().CallAction("getClanTroopDonationInfo", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player, clan, opponent and attack log ids through the named overload with
    /// "requestOpponentForRevenge".
    /// </summary>
    public static Dictionary<string, string> RequestOpponentForRevenge(WebServiceScript.ResultHandler handler, int player_id, int clan_id, int opponent_id, int attacklog_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "requestOpponentForRevenge");
        param.Add("player_id", player_id.ToString());
        param.Add("clan_id", clan_id.ToString());
        param.Add("opponent_id", opponent_id.ToString());
        param.Add("attacklog_id", attacklog_id.ToString());
        WebServiceScript.GetInstance().CallAction("requestOpponentForRevenge", param, handler, callback);

        return param;
    }

    /// <summary>
    /// The max values use the keys "player_max_gold" and "player_max_elixir", not the "mg" and "me"
    /// or "max_gold" names used elsewhere.
    /// </summary>
    public static Dictionary<string, string> RetrieveResourcesFromRevenge(WebServiceScript.ResultHandler handler, int player_id, int attacklog_id, int player_max_gold, int player_max_elixir, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "retrieveResourcesFromRevenge");
        param.Add("player_id", player_id.ToString());
        param.Add("attacklog_id", attacklog_id.ToString());
        param.Add("player_max_gold", player_max_gold.ToString());
        param.Add("player_max_elixir", player_max_elixir.ToString());
        WebServiceScript.GetInstance().CallAction("retrieveResourcesFromRevenge", param, handler, callback);

        return param;
    }

    /// <summary>
    /// The act is the plural "checkPlayerClanDonationRequests", sent through the named overload.
    /// </summary>
    public static Dictionary<string, string> CheckPlayerClanDonationRequest(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "checkPlayerClanDonationRequests");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction("checkPlayerClanDonationRequests", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act is "getPlayerDonationsSave", which differs from the method name.
    /// </summary>
    public static Dictionary<string, string> GetPlayerClanArmySave(WebServiceScript.ResultHandler handler, int player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "getPlayerDonationsSave");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction("getPlayerDonationsSave", param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The first parameter is named callback and is passed to CallAction as both the handler and
    /// the callback. When no WebServiceScript instance exists it logs an error instead of sending.
    /// The dictionary is returned either way.
    /// </summary>
    public static Dictionary<string, string> SendInstalledApplications(WebServiceScript.ResultHandler callback, int player_id, string sJsonApps)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "sendInstalledApplications");
        param.Add("player_id", player_id.ToString());
        param.Add("appList", sJsonApps);
        if (WebServiceScript.GetInstance() != null)
        {
            WebServiceScript.GetInstance().CallAction("sendInstalledApplications", param, callback, callback);
        }
        else
        {
            Debug.LogError("(WebServiceScript.GetInstance() == null)");
        }
        return param;        
    }
    
    /// <summary>
    /// Note the parameter order: both delegates come first, then the report and the player id. It
    /// uses the same null-instance guard as SendInstalledApplications.
    /// </summary>
    public static Dictionary<string, string> SendDataCollectReport(WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback, string report, int player_id)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "collectReportData");
        param.Add("player_id", player_id.ToString());
        param.Add("report", report);
        if (WebServiceScript.GetInstance() != null)
        {
            WebServiceScript.GetInstance().CallAction("collectReportData", param, handler, callback);
        }
        else
        {
            Debug.LogError("(WebServiceScript.GetInstance() == null)");
        }
        return param;
    }
    
    
    /// <summary>
    /// Sends only the act, guarded by the same null-instance check.
    /// </summary>
    public static Dictionary<string, string> TestLatency(WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "testLatency");
        if (WebServiceScript.GetInstance() != null)
        {
            WebServiceScript.GetInstance().CallAction("testLatency", param, handler, callback);
        }
        else
        {
            Debug.LogError("(WebServiceScript.GetInstance() == null)");
        }
        return param;
    }
    
    /// <summary>
    /// The player id is a string and is sent unchanged.
    /// </summary>
    public static Dictionary<string, string> RequestOnlineRewardsData(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestOnlineRewardsData");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// progress is a string here, sent unchanged, unlike the int progress in
    /// ProcessUpdateQuestProgress.
    /// </summary>
    public static Dictionary<string, string> ProcessUpdateOnlineRewardsProgress(WebServiceScript.ResultHandler handler, string player_id, string progress, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessUpdateOnlineRewardsProgress");
        param.Add("player_id", player_id.ToString());
        param.Add("progress", progress.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }

    /// <summary>
    /// Sends only the player id string.
    /// </summary>
    public static Dictionary<string, string> ProcessCollectOnlineReward(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCollectOnlineReward");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// request_count is a string, sent unchanged.
    /// </summary>
    public static Dictionary<string, string> RequestPromotionEventData(WebServiceScript.ResultHandler handler, string player_id, string request_count, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestPromotionEventData");
        param.Add("player_id", player_id.ToString());
        param.Add("request_count", request_count.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player id and the promotion event id, both strings.
    /// </summary>
    public static Dictionary<string, string> ProcessCollectPromotionEventReward(WebServiceScript.ResultHandler handler, string player_id, string promotionevent_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCollectPromotionEventReward");
        param.Add("player_id", player_id.ToString());
        param.Add("promotionevent_id", promotionevent_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Same two fields as ProcessCollectPromotionEventReward, with act
    /// "ProcessCheatPromotionEvent".
    /// </summary>
    public static Dictionary<string, string> ProcessCheatPromotionEvent(WebServiceScript.ResultHandler handler, string player_id, string promotionevent_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCheatPromotionEvent");
        param.Add("player_id", player_id.ToString());
        param.Add("promotionevent_id", promotionevent_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the player id and reward id strings.
    /// </summary>
    public static Dictionary<string, string> ProcessCollectReward(WebServiceScript.ResultHandler handler, string player_id, string reward_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessCollectReward");
        param.Add("player_id", player_id.ToString());
        param.Add("reward_id", reward_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The act keeps the spelling "RequestPlayerPedingRewards".
    /// </summary>
    public static Dictionary<string, string> RequestPlayerPedingRewards(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestPlayerPedingRewards");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The attack id is a string here, sent under "attack_id".
    /// </summary>
    public static Dictionary<string, string> RequestRewardableAdsAttackBonusReward(WebServiceScript.ResultHandler handler, string player_id, string attack_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestRewardableAdsAttackBonusReward");
        param.Add("player_id", player_id.ToString());
        param.Add("attack_id", attack_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends only the player id string.
    /// </summary>
    public static Dictionary<string, string> RequestRewardableAdsFreeCrystalReward(WebServiceScript.ResultHandler handler, string player_id, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "RequestRewardableAdsFreeCrystalReward");
        param.Add("player_id", player_id.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// Sends the hero save and hero_enum strings; both throw at ToString on null.
    /// </summary>
    public static Dictionary<string, string> ProcessRestHeroSpeedup(WebServiceScript.ResultHandler handler, string player_id, string hero_save, string hero_enum, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessRestHeroSpeedup");
        param.Add("player_id", player_id.ToString());
        param.Add("hero_save", hero_save.ToString());
        param.Add("hero_enum", hero_enum.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// price is an int and is sent as integer text. The currency code, description, order data,
    /// product identifier and platform strings go through unchanged.
    /// </summary>
    public static Dictionary<string, string> CreateNewVirtualStoreOrder(WebServiceScript.ResultHandler handler, int player_id, int game_id, int price, string currency_code, string description, string order_data, string product_identifier, string platform, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "createNewOrder");
        param.Add("player_id", player_id.ToString());
        param.Add("game_id", game_id.ToString());
        param.Add("price", price.ToString());
        param.Add("currency_code", currency_code);
        param.Add("description", description);
        param.Add("order_data", order_data);
        param.Add("product_identifier", product_identifier);
        param.Add("platform", platform);
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    /// <summary>
    /// The key "first_sesion" is spelled so and carries the string as given, next to the action
    /// JSON.
    /// </summary>
    public static Dictionary<string, string> ProcessSaveActionMapped(WebServiceScript.ResultHandler handler, string player_id, string first_sesion, string action_json, WebServiceScript.ResultHandler callback = null)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("act", "ProcessSaveActionMapped");
        param.Add("player_id", player_id.ToString());
        param.Add("first_sesion", first_sesion.ToString());
        param.Add("action_json", action_json.ToString());
        WebServiceScript.GetInstance().CallAction(param, handler, callback);

        return param;
    }
    
    
}

/*
 * Each public method lays its arguments out as alternating name and value, then hands them to
 * send, or to attempt when it has a fail action. attempt turns each value into a string field
 * through plain and field, and builds a ServerRequest whose reply delegate chooses one of three
 * outcomes: fail, an error message, or the callback. confirm can hold a send back behind a
 * two-button question. again reads the reply's "again" flag for the repeating upgrades. The nested
 * Slot classes do all their work in their constructors, calling the private send through
 * Game.CONTROLLER.server, which a nested class is allowed to reach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using Callback = System.Action<ServerRequest>;

/// <summary>
/// Game.CONTROLLER.server: one method per server action, sending its arguments as fields named after them (rows go
/// as their id, users as their id, bools as 1/0, lists and dictionaries as JSON). A fail action, where given, runs
/// instead of the callback when the call errs or its reply's code is not 1; without one, a call that errs shows its
/// error to the player instead of the callback (or stays silent if it has none). confirm asks the player first.
/// </summary>
public class Server
{
    /// <summary>
    /// Same as attempt with no fail action. A reply whose code is not 1 but which carries no error
    /// therefore still reaches the callback, so such callers must read the code themselves.
    /// </summary>
    private void send(string action, Callback callback, params object[] args)
    {
        attempt(action, callback, null, args);
    }

    /// <summary>
    /// args must alternate a string name and a value. An odd count makes args[i + 1] read past the
    /// end, and a name that is not a string fails the cast.
    /// </summary>
    private void attempt(string action, Callback callback, Action<int> fail, params object[] args)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        // Steps two at a time, so args[i] is always a name and args[i + 1] its value. For example,
        // ("target", "42", "prize", 7) gives fields target = "42" and prize = "7".
        for (int i = 0; i < args.Length; i += 2)
        {
            // A null value leaves its field out of the request instead of sending it empty.
            // AllianceChatPost with a null attachment, for instance, sends only text and reply_to.
            // Boxed ints and bools are never null, so they are always sent.
            if (args[i + 1] != null)
            {
                // The dictionary indexer lets a name given twice keep only its later value.
                fields[(string)args[i]] = field(args[i + 1]);
            }
        }
        // The reply delegate runs the first branch that matches: fail, then the error message,
        // then the callback. Only one of them runs for each reply.
        new ServerRequest(action, delegate(ServerRequest s) {
            // The reply's own "code" wins when present. Without one, the code is 1 for no error
            // and 0 for an error. For example, {"code": 3} gives 3, and a missing code with an
            // error gives 0. Convert.ToInt32 accepts the long that MiniJSON yields for whole
            // numbers.
            int code = s.parsed.ContainsKey("code") ? Convert.ToInt32(s.parsed["code"]) : (s.error == null ? 1 : 0);
            // fail takes every code other than 1, with or without an error. A reply with code 1
            // and an error still skips fail and falls through to the error branch below.
            if (fail != null && code != 1)
            {
                fail(code);
            }
            else if (callback != null && s.error != null)
            {
                // The error goes to the player and the callback is not called. With a null
                // callback this branch is skipped and the failed call has no visible effect.
                Game.CONTROLLER.modalLauncher.basicMessage(s.error);
            }
            else if (callback != null)
            {
                // Reached on success, and also on the send path for a reply with a code other than
                // 1 but no error.
                callback(s);
            }
        }, fields);
    }

    /// <summary>
    /// Every value becomes one string. Rows and objects are first reduced to their ids, then bools
    /// become "1" or "0". Strings and other scalars pass through the invariant culture, so 0.75f is
    /// sent as "0.75" under any locale. Lists, arrays and dictionaries are sent as JSON.
    /// </summary>
    private static string field(object value)
    {
        value = plain(value);
        // Tested after plain, so a bool reached through plain is still sent as 1 or 0.
        if (value is bool)
        {
            return (bool)value ? "1" : "0";
        }
        // string is itself IEnumerable, so it has to be caught before the JSON branch or it would
        // be serialized. A string[] such as CapitalUpgradeLevel's burn has already become a
        // List<object> in plain and goes out as a JSON array, for example ["a","b"].
        return value is string || !(value is IEnumerable) ? Convert.ToString(value, CultureInfo.InvariantCulture) : Json.Serialize(value);
    }

    /// <summary>
    /// Reduces the game's model values to what JSON and Convert can write. It recurses into lists,
    /// so a list of rows becomes a list of ids. Dictionaries are not IList and come back unchanged,
    /// so any rows nested inside one are not reduced.
    /// </summary>
    private static object plain(object value)
    {
        if (value is ParadigmRow)
        {
            // The row's "id" column is returned as stored, and field then converts it to text.
            return (value as ParadigmRow)["id"];
        }
        if (value is ParadigmObject)
        {
            return (value as ParadigmObject).id;
        }
        // Arrays also implement IList, so they are rebuilt here as List<object> with each item
        // reduced in turn.
        if (value is IList)
        {
            List<object> list = new List<object>();
            foreach (object item in value as IList)
            {
                list.Add(plain(item));
            }
            return list;
        }
        return value;
    }

    /// <summary>
    /// Adapts a fail action that ignores the code to the Action&lt;int&gt; that attempt takes,
    /// dropping the code. A null fail stays null, so attempt keeps its no-fail behaviour: errors
    /// shown, other codes passed to the callback.
    /// </summary>
    private static Action<int> any(Action fail)
    {
        return fail == null ? null : (Action<int>)(code => fail());
    }

    /// <summary>
    /// Runs send at once, or after the player has said yes to the action's question ("Server" strings, named after the
    /// action); the question is returned.
    /// </summary>
    private static ModalGeneral confirm(bool ask, string action, Action send, params string[] args)
    {
        // With ask false, the action is sent at once and no question exists to return, so callers
        // get null.
        if (!ask)
        {
            send();
            return null;
        }
        // The question text is looked up under "Server" with the action's name as key, and args
        // are passed along to Stringuistics.get. Cancel has no action. Okay runs send, so nothing
        // reaches the server unless the player picks it.
        return Game.CONTROLLER.modalLauncher.general(Stringuistics.get("Server", action, args), new List<ModalGeneralButton> {
            new ModalGeneralButton(Stringuistics.get("Server", "cancel"), null, "grey"),
            new ModalGeneralButton(Stringuistics.get("Server", "okay"), send, "orange")
        });
    }

    /// <summary>
    /// The player's whole profile as changes; reset empties the user's row sets first.
    /// </summary>
    public void GetMe(Callback callback, bool reset)
    {
        // The reset runs synchronously before the request goes out, and whatever the reply, so the
        // user's row sets stay empty until the reply is handled.
        if (reset)
        {
            Game.MODEL.get(Config.USER_ID, "user").reset();
        }
        send("GetMe", callback);
    }

    /// <summary>
    /// fail is optional. Left null, any turns it into null and the call behaves like send.
    /// </summary>
    public void GetViewFleet(string userId, Callback callback, Action fail = null) { attempt("GetViewFleet", callback, any(fail), "target", userId); }
    public void GetVisit(string userId, Callback callback) { send("GetVisit", callback, "target", userId); }
    public void GetAlliance(Callback callback) { send("GetAlliance", callback); }
    public void GetAllianceContributionNames(string users, Callback callback) { send("GetAllianceContributionNames", callback, "users", users); }
    public void GetAllianceSalvage(Callback callback) { send("GetAllianceSalvage", callback); }

    public void APForgeClaimReward(int type, Callback callback) { send("APForgeClaimReward", callback, "type", type); }
    public void APForgeContributeNew(int index, int amount, Callback callback) { send("APForgeContributeNew", callback, "index", index, "amount", amount); }
    public void AllianceActivate(Callback callback) { send("AllianceActivate", callback); }
    public void AllianceAssignAdmin(Callback callback) { send("AllianceAssignAdmin", callback); }
    public void AllianceChatGet(int page, Callback callback) { send("AllianceChatGet", callback, "page", page); }
    /// <summary>
    /// reply_to is always sent because an int is never null, while a null attachment is left out.
    /// </summary>
    public void AllianceChatPost(string text, int replyTo, string attachment, Callback callback) { send("AllianceChatPost", callback, "text", text, "reply_to", replyTo, "attachment", attachment); }
    public void AllianceCreate(string name, string message, int minFp, int type, Callback callback) { send("AllianceCreate", callback, "name", name, "message", message, "min_fp", minFp, "type", type); }
    public void AllianceIntroPost(string location, string about, Callback callback) { send("AllianceIntroPost", callback, "location", location, "about", about); }
    public void AllianceJoin(int allianceId, Callback callback) { send("AllianceJoin", callback, "alliance_id", allianceId); }
    public void AllianceLeaderboardFP(string search, Callback callback) { send("AllianceLeaderboardFP", callback, "search", search); }
    public void AllianceLeave(Callback callback) { send("AllianceLeave", callback); }
    public void AllianceManageChangeDescription(string description, Callback callback) { send("AllianceManageChangeDescription", callback, "description", description); }
    public void AllianceManageChangeMinFP(int minFp, Callback callback = null) { send("AllianceManageChangeMinFP", callback, "min_fp", minFp); }
    public void AllianceManageChangeName(string name, Callback callback) { send("AllianceManageChangeName", callback, "name", name); }
    public void AllianceManageChangeOpenness(int type, Callback callback = null) { send("AllianceManageChangeOpenness", callback, "type", type); }
    /// <summary>
    /// The User goes through plain, which reduces it to its id if it is a ParadigmObject.
    /// </summary>
    public void AllianceManageDemote(User member, Callback callback) { send("AllianceManageDemote", callback, "member", member); }
    public void AllianceManageKick(User member, Callback callback) { send("AllianceManageKick", callback, "member", member); }
    public void AllianceManagePromote(User member, Callback callback) { send("AllianceManagePromote", callback, "member", member); }
    public void AllianceManageResetJoinKey(Callback callback) { send("AllianceManageResetJoinKey", callback); }
    public void AllianceMemberChangeDescription(string description, Callback callback) { send("AllianceMemberChangeDescription", callback, "description", description); }
    public void AllianceModuleConstruct(int placementType, Callback callback) { send("AllianceModuleConstruct", callback, "placement_type", placementType); }
    public void AllianceModuleInfuse(ParadigmRow placement, int amount, Callback callback) { send("AllianceModuleInfuse", callback, "placement", placement, "amount", amount); }
    public void AlliancePreview(int allianceId, Callback callback) { send("AlliancePreview", callback, "alliance_id", allianceId); }
    public void AllianceProductionBegin(int type, Callback callback) { send("AllianceProductionBegin", callback, "type", type); }
    public void AllianceProductionCollect(int type, Callback callback) { send("AllianceProductionCollect", callback, "type", type); }
    public void AllianceSearch(string name, Callback callback) { send("AllianceSearch", callback, "name", name); }
    public void AllianceSeasonEnd(Callback callback) { send("AllianceSeasonEnd", callback); }
    /// <summary>
    /// Unlike the other member actions, this one sends a bare int id under "member" instead of a
    /// User.
    /// </summary>
    public void AllianceTransferLeadership(int userId, Callback callback) { send("AllianceTransferLeadership", callback, "member", userId); }
    public void AllianceValidateAdmin(Callback callback) { send("AllianceValidateAdmin", callback); }
    public void AllianceWarEnd(Callback callback) { send("AllianceWarEnd", callback); }

    /// <summary>
    /// The fleet row goes out as its id under "fleet_id".
    /// </summary>
    public void BattleBegin(ParadigmRow fleet, string mode, Callback callback, int sector) { send("BattleBegin", callback, "fleet_id", fleet, "mode", mode, "sector", sector); }
    /// <summary>
    /// percent is written with the invariant culture, and data is sent as JSON. Rows inside data
    /// are not reduced to ids, since plain leaves dictionaries as they are.
    /// </summary>
    public void BattleSummary(string mode, string hash, float percent, int stars, Dictionary<string, object> data, Callback callback) { send("BattleSummary", callback, "mode", mode, "hash", hash, "percent", percent, "stars", stars, "data", data); }
    public void BonusCode(string code, Callback callback) { send("BonusCode", callback, "code", code); }
    public void BoostReceivedBonusClaim(Callback callback) { send("BoostReceivedBonusClaim", callback); }
    /// <summary>
    /// fail is an Action&lt;int&gt; passed straight through, so it receives the actual reply code.
    /// It runs for any code other than 1.
    /// </summary>
    public void BuySaleNew(int sale, bool anonymous, int cost, bool fromPrompter, Callback callback, Action<int> fail) { attempt("BuySaleNew", callback, fail, "sale", sale, "anonymous", anonymous, "cost", cost, "prompter", fromPrompter); }

    public void CapitalItemAdd(ParadigmRow capitalShip, string table, ParadigmRow item, Callback callback) { send("CapitalItemAdd", callback, "capital_ship", capitalShip, "table", table, "item", item); }
    public void CapitalItemDiscard(ParadigmRow item, Callback callback) { send("CapitalItemDiscard", callback, "item", item); }
    public void CapitalItemRemove(ParadigmRow capitalShip, string table, ParadigmRow item, Callback callback) { send("CapitalItemRemove", callback, "capital_ship", capitalShip, "table", table, "item", item); }

    /// <summary>
    /// The callback is told whether the reply's "again" asks for the next upgrade of the same item.
    /// </summary>
    public void CapitalItemUpgrade(string table, ParadigmRow item, Action<ServerRequest, bool> callback) { send("CapitalItemUpgrade", s => callback(s, again(s)), "table", table, "item", item); }
    public void CapitalOreSourceBoost(ParadigmRow source, int currency, Callback callback) { send("CapitalOreSourceBoost", callback, "source", source, "currency", currency); }
    public void CapitalOreSourceClear(Callback callback) { send("CapitalOreSourceClear", callback); }
    public void CapitalOreSourceDestroy(Callback callback) { send("CapitalOreSourceDestroy", callback); }
    /// <summary>
    /// A fail action here also takes replies whose code is not 1 but which carry no error.
    /// </summary>
    public void CapitalOreSourceExtend(ParadigmRow source, Callback callback, Action fail) { attempt("CapitalOreSourceExtend", callback, any(fail), "source", source); }
    public void CapitalOreSourceReroll(Callback callback, Action fail) { attempt("CapitalOreSourceReroll", callback, any(fail)); }
    public void CapitalOreSourceRoll(int type, Callback callback) { send("CapitalOreSourceRoll", callback, "type", type); }
    public void CapitalSalvage(Callback callback) { send("CapitalSalvage", callback); }
    public void CapitalShipBuildBoost(User user, Callback callback) { send("CapitalShipBuildBoost", callback, "target", user); }
    public void CapitalShipBuildFinish(Callback callback) { send("CapitalShipBuildFinish", callback); }
    public void CapitalShipBuildSkip(Callback callback) { send("CapitalShipBuildSkip", callback); }
    public void CapitalShipBuildStart(Callback callback) { send("CapitalShipBuildStart", callback); }
    public void CapitalShipClaim(Callback callback) { send("CapitalShipClaim", callback); }
    public void CapitalShipRarityFuse(ParadigmRow capitalShip, Callback callback) { send("CapitalShipRarityFuse", callback, "capital_ship", capitalShip); }
    public void CapitalShipRemoveFromFleet(ParadigmRow capitalShip, Callback callback) { send("CapitalShipRemoveFromFleet", callback, "capital_ship", capitalShip); }
    public void CapitalSourceCommit(Callback callback) { send("CapitalSourceCommit", callback); }
    /// <summary>
    /// burn is sent as a JSON array of its strings.
    /// </summary>
    public void CapitalUpgradeLevel(ParadigmRow item, string[] burn, Callback callback) { send("CapitalUpgradeLevel", callback, "item", item, "burn", burn); }
    public void CaptainSwap(ParadigmRow fleet, ParadigmRow crew, Callback callback, Action fail = null) { attempt("CaptainSwap", callback, any(fail), "fleet_id", fleet, "crew", crew); }
    public void ChatGiftAccept(int post, int currency, Callback callback) { send("ChatGiftAccept", callback, "post", post, "currency", currency); }
    public void ChatSendWelcomeGift(int post, Callback callback) { send("ChatSendWelcomeGift", callback, "post", post); }
    public void ChestOpenBegin(int type, Callback callback) { send("ChestOpenBegin", callback, "type", type); }
    public void ChestOpenCollect(int type, Callback callback) { send("ChestOpenCollect", callback, "type", type); }
    /// <summary>
    /// The question is not returned, so a caller cannot reach the modal.
    /// </summary>
    public void ChestOpenInstant(int type, Callback callback, bool ask) { confirm(ask, "ChestOpenInstant", () => send("ChestOpenInstant", callback, "type", type)); }
    public void ChestOpenSkip(int type, Callback callback) { send("ChestOpenSkip", callback, "type", type); }
    public void ClaimCBonus(ParadigmRow module, Callback callback, Action fail = null) { attempt("ClaimCBonus", callback, any(fail), "module", module); }
    public void ClaimPrestige(int ship, Callback callback) { send("ClaimPrestige", callback, "ship", ship); }
    public void CrewReRoll(ParadigmRow crew, Callback callback, Action fail) { attempt("CrewReRoll", callback, any(fail), "crew", crew); }
    public void CrewRecruit(int badge, Callback callback, Action fail) { attempt("CrewRecruit", callback, any(fail), "badge", badge); }
    public void CurrencySync(Callback callback) { send("CurrencySync", callback); }
    public void CurrencySyncs(Callback callback) { send("CurrencySyncs", callback); }

    public void DailyRewardClaim(Callback callback) { send("DailyRewardClaim", callback); }
    public void DailyRewardSpend(int reward, Callback callback) { send("DailyRewardSpend", callback, "reward", reward); }
    public void DefenseNodePrizeClaim(int defense, Callback callback) { send("DefenseNodePrizeClaim", callback, "defense", defense); }
    public void DefenseSkipCooldown(Callback callback, Action fail) { attempt("DefenseSkipCooldown", callback, any(fail)); }
    /// <summary>
    /// callback defaults to null, and with no callback a failing gift shows no error.
    /// </summary>
    public void DirectGift(string userId, int prize, Callback callback = null) { send("DirectGift", callback, "target", userId, "prize", prize); }
    public void EmailGet(Callback callback) { send("EmailGet", callback); }
    public void EmailSend(string title, string message, string reason, Callback callback) { send("EmailSend", callback, "title", title, "message", message, "reason", reason); }
    public void EmailUpdate(string email, Callback callback) { send("EmailUpdate", callback, "email", email); }
    public void EventGoalClaim(int type, Callback callback) { send("EventGoalClaim", callback, "type", type); }
    public void EventPay(int type, int objective, int amount, Callback callback) { send("EventPay", callback, "type", type, "objective", objective, "amount", amount); }
    public void EventPin(int type, Callback callback) { send("EventPin", callback, "type", type); }
    public void EventStarted(int type, Callback callback) { send("EventStarted", callback, "type", type); }
    public void EventTrigger(int type, Callback callback) { send("EventTrigger", callback, "type", type); }
    public void ExtractionBegin(ParadigmRow extractor, Callback callback) { send("ExtractionBegin", callback, "module", extractor); }
    public void ExtractionInstant(Callback callback) { send("ExtractionInstant", callback); }
    public void ExtractionSkip(ParadigmRow extractor, Callback callback) { send("ExtractionSkip", callback, "module", extractor); }

    public void FleetCrewAdd(ParadigmRow fleet, ParadigmRow crew, bool captain, Callback callback) { send("FleetCrewAdd", callback, "fleet_id", fleet, "crew", crew, "captain", captain); }
    public void FleetCrewRemove(ParadigmRow crew, Callback callback) { send("FleetCrewRemove", callback, "crew", crew); }
    public void FleetRename(ParadigmRow fleet, string name, Callback callback) { send("FleetRename", callback, "fleet_id", fleet, "name", name); }
    public void FleetRepairSkip2(ParadigmRow fleet, Callback callback) { send("FleetRepairSkip2", callback, "fleet_id", fleet); }
    /// <summary>
    /// ask is always true, so a friend request always waits for the player. name fills the question
    /// text, and the modal is returned to the caller.
    /// </summary>
    public ModalGeneral FriendAdd(string userId, Callback callback, string name) { return confirm(true, "FriendAdd", () => send("FriendAdd", callback, "target", userId), name); }
    public void FriendRemove(string userId, Callback callback) { send("FriendRemove", callback, "target", userId); }
    public void FriendSearch(string userId, Callback callback) { send("FriendSearch", callback, "target", userId); }
    public void FriendsGet(Callback callback) { send("FriendsGet", callback); }
    public void GiftClaim(int gift, bool clear, bool revive, Callback callback) { send("GiftClaim", callback, "gift", gift, "clear", clear, "revive", revive); }

    /// <summary>
    /// The purchase's product id, original JSON and signature go out as plain strings.
    /// </summary>
    public void IAPAndroid(GooglePurchase purchase, Callback callback) { send("IAPAndroid", callback, "product", purchase.productId, "receipt", purchase.originalJson, "signature", purchase.signature); }
    /// <summary>
    /// The table name comes from the row's own row set, so any table's row can be destroyed this
    /// way.
    /// </summary>
    public void ItemDestroy(ParadigmRow item, Callback callback) { send("ItemDestroy", callback, "table", item.rowSet.name, "item", item); }
    public void ItemSlotAdd(int count, Callback callback) { send("ItemSlotAdd", callback, "count", count); }
    // The burned items go as "table:id" (rows, or the types of stacked cards and badges): a bare id does not say its table.
    public void ItemUpgrade(ParadigmRow item, List<object> burn, Callback callback) { send("ItemUpgrade", callback, "table", item.rowSet.name, "item", item, "burn", burn.ConvertAll(b => b is ParadigmRow r ? r.rowSet.name + ":" + r["id"] : ((TypeRow<string, object>)b).typeTable.name + ":" + ((TypeRow<string, object>)b)["id"])); }
    public void LadderGet(Callback callback) { send("LadderGet", callback); }
    public void LadderGetActiveIDs(Callback callback) { send("LadderGetActiveIDs", callback); }
    /// <summary>
    /// A null userId leaves "target" out of the request.
    /// </summary>
    public void LadderGetScore(int ladder, int count, string userId, Callback callback) { send("LadderGetScore", callback, "ladder", ladder, "count", count, "target", userId); }
    public void LadderJoin(int ladder, Callback callback) { send("LadderJoin", callback, "ladder", ladder); }

    public void MessageAcceptGift(int message, Callback callback) { send("MessageAcceptGift", callback, "message", message); }
    public void MessageClaim(int message, Callback callback) { send("MessageClaim", callback, "message", message); }
    public void MilestoneReached(int milestone, Callback callback) { send("MilestoneReached", callback, "milestone", milestone); }
    public void Mission2Claim(int type, Callback callback) { send("Mission2Claim", callback, "type", type); }
    public void MissionComplete(int type, Callback callback, Action fail) { attempt("MissionComplete", callback, any(fail), "type", type); }
    /// <summary>
    /// With no callback, a failed purchase is silent.
    /// </summary>
    public void ModuleBuy(int type, int x, int z, Callback callback = null) { send("ModuleBuy", callback, "type", type, "x", x, "z", z); }
    public void ModuleCollect(ParadigmRow module, Callback callback) { send("ModuleCollect", callback, "module", module); }
    public void ModuleMove(ParadigmRow module, int x, int z, Callback callback = null) { send("ModuleMove", callback, "module", module, "x", x, "z", z); }
    public void ModulePlanetaryCollect(ParadigmRow module, Callback callback) { send("ModulePlanetaryCollect", callback, "module", module); }
    public void ModuleUpgrade(ParadigmRow module, Callback callback) { send("ModuleUpgrade", callback, "module", module); }
    /// <summary>
    /// Here the module is an int id, unlike ModuleCollect and ModuleUpgrade, which take the row.
    /// </summary>
    public void ModuleUpgradeCancel(int module, Callback callback) { send("ModuleUpgradeCancel", callback, "module", module); }
    public void ModuleUpgradeComplete(int module, Callback callback) { send("ModuleUpgradeComplete", callback, "module", module); }
    /// <summary>
    /// Asks first only when ask is true. The question's key is the action name,
    /// "ModuleUpgradeSkip".
    /// </summary>
    public void ModuleUpgradeSkip(int module, Callback callback, bool ask) { confirm(ask, "ModuleUpgradeSkip", () => send("ModuleUpgradeSkip", callback, "module", module)); }
    public void moduleUpgradeNanobots(ParadigmRow module, Callback callback) { send("moduleUpgradeNanobots", callback, "module", module); }

    public void NanobotsClaim(Callback callback) { send("NanobotsClaim", callback); }
    public void NanobotsUpgrade(Callback callback) { send("NanobotsUpgrade", callback); }
    public void OnlineFriends(Callback callback) { send("OnlineFriends", callback); }
    public void Operations2Attack(int fleet, int operation, Callback callback) { send("Operations2Attack", callback, "fleet_id", fleet, "operation", operation); }
    public void OperationsBoost(string userId, int fleet, Callback callback) { send("OperationsBoost", callback, "target", userId, "fleet_id", fleet); }
    public void OperationsCollect(int fleet, Callback callback) { send("OperationsCollect", callback, "fleet_id", fleet); }
    public void OperationsGet(int filter, Callback callback) { send("OperationsGet", callback, "filter", filter); }
    public void OperationsGetAvailableBoosts(Callback callback) { send("OperationsGetAvailableBoosts", callback); }
    public void OperationsGetMine(Callback callback) { send("OperationsGetMine", callback); }
    public void OperationsRush(int fleet, Callback callback) { send("OperationsRush", callback, "fleet_id", fleet); }
    public void OperationsTierContribute(int index, int amount, Callback callback) { send("OperationsTierContribute", callback, "index", index, "amount", amount); }

    public void PELeaderboardsTop(int board, int count, Callback callback) { send("PELeaderboardsTop", callback, "board", board, "count", count); }
    public void PackOpen(int pack, Callback callback) { send("PackOpen", callback, "pack", pack); }
    public void PacksBuy(int type, Callback callback) { send("PacksBuy", callback, "type", type); }
    public void PlanetaryUpdate(Callback callback) { send("PlanetaryUpdate", callback); }
    public void PreTutorialProgress(int progress, Callback callback) { send("PreTutorialProgress", callback, "progress", progress); }
    public void RandomName(Callback callback) { send("RandomName", callback); }
    public void ReferralCode(string userId, Callback callback = null) { send("ReferralCode", callback, "target", userId); }
    public void ReferralFreePrize(Callback callback) { send("ReferralFreePrize", callback); }
    public void ReferralInfo(Callback callback) { send("ReferralInfo", callback); }
    /// <summary>
    /// privacy is sent as "1" or "0".
    /// </summary>
    public void ReferralPrivacySet(bool privacy, Callback callback) { send("ReferralPrivacySet", callback, "privacy", privacy); }
    public void ReferralPrizeClaim(int prize, Callback callback) { send("ReferralPrizeClaim", callback, "prize", prize); }
    public void ReferralPrizeNames(Callback callback) { send("ReferralPrizeNames", callback); }
    public void RemoveSkin(int ship, string table, Callback callback) { send("RemoveSkin", callback, "ship", ship, "table", table); }
    public void RepairSync2(Callback callback) { send("RepairSync2", callback); }
    public void RiftGetWaveOpponenets(int tier, Callback callback) { send("RiftGetWaveOpponenets", callback, "tier", tier); }
    public void RiftInvite(string room, int userId, int tier, int region, Callback callback = null) { send("RiftInvite", callback, "room", room, "target", userId, "tier", tier, "region", region); }
    public void RiftScores(Callback callback) { send("RiftScores", callback); }
    /// <summary>
    /// killLog goes out as the given string, unchanged.
    /// </summary>
    public void RiftWaveCleared(int wave, int kills, int allKills, int deploys, int tier, int pylons, string killLog, Callback callback) { send("RiftWaveCleared", callback, "wave", wave, "kills", kills, "all_kills", allKills, "deploys", deploys, "tier", tier, "pylons", pylons, "kill_log", killLog); }
    public void RushBegin(int sector, Callback callback) { send("RushBegin", callback, "sector", sector); }
    public void RushEnd(string hash, Dictionary<string, object> data, Callback callback) { send("RushEnd", callback, "hash", hash, "data", data); }

    /// <summary>
    /// Like BuySaleNew, fail receives the reply's code.
    /// </summary>
    public void SaleAssigned(int sale, bool fromPrompter, Callback callback, Action<int> fail) { attempt("SaleAssigned", callback, fail, "sale", sale, "prompter", fromPrompter); }
    public void SaveBackground(string owner, string background, Callback callback = null) { send("SaveBackground", callback, "owner", owner, "background", background); }
    public void SaveOtherBackground(string userId, string background, Callback callback = null) { send("SaveOtherBackground", callback, "target", userId, "background", background); }
    public void SchematicsCancel(ParadigmRow placement, Callback callback) { send("SchematicsCancel", callback, "placement", placement); }
    public void SchematicsClaim(ParadigmRow placement, Callback callback) { send("SchematicsClaim", callback, "placement", placement); }
    public void SchematicsDecode(int rarity, ParadigmRow placement, Callback callback) { send("SchematicsDecode", callback, "rarity", rarity, "placement", placement); }
    /// <summary>
    /// fail loses the code through any.
    /// </summary>
    public void SchematicsReroll(ParadigmRow placement, Callback callback, Action fail) { attempt("SchematicsReroll", callback, any(fail), "placement", placement); }
    public void SchematicsSkip(ParadigmRow placement, Callback callback) { send("SchematicsSkip", callback, "placement", placement); }
    public void SectorPrizeClaim(int sector, Callback callback) { send("SectorPrizeClaim", callback, "sector", sector); }
    public void SectorRecords(Callback callback) { send("SectorRecords", callback); }
    public void SetABTarget(string table, int id, Callback callback = null) { send("SetABTarget", callback, "table", table, "id", id); }
    public void SetSkin(int skin, int ship, string table, Callback callback) { send("SetSkin", callback, "skin", skin, "ship", ship, "table", table); }
    public void SetTutorialProgress(int tutorial, Callback callback) { send("SetTutorialProgress", callback, "tutorial", tutorial); }
    public void ShipDestroyed(ParadigmRow ship, Callback callback) { send("ShipDestroyed", callback, "ship", ship); }
    /// <summary>
    /// boosted is sent as "1" or "0".
    /// </summary>
    public void ShipWeaponryEquip(ParadigmRow ship, int weaponry, bool boosted, Callback callback, Action fail) { attempt("ShipWeaponryEquip", callback, any(fail), "ship", ship, "weaponry", weaponry, "boosted", boosted); }
    public void ShipWeaponryRemove(ParadigmRow ship, int slot, Callback callback) { send("ShipWeaponryRemove", callback, "ship", ship, "slot", slot); }

    /// <summary>
    /// With repeat the server may answer "again": the callback is told to upgrade the same slot once more.
    /// </summary>
    public void ShipWeaponryUpgrade(ParadigmRow ship, int slot, Action<ServerRequest, bool> callback, bool repeat) { send("ShipWeaponryUpgrade", s => callback(s, again(s)), "ship", ship, "slot", slot, "repeat", repeat); }
    public void ShopBuyItem(string table, int type, int amount, Callback callback) { send("ShopBuyItem", callback, "table", table, "type", type, "amount", amount); }
    public void SkipPrestige(int ship, Callback callback) { send("SkipPrestige", callback, "ship", ship); }
    public void SkipTutorial(int progress, Callback callback) { send("SkipTutorial", callback, "progress", progress); }
    /// <summary>
    /// The slot goes under "slot_type". When ask is true, the send waits behind the question.
    /// </summary>
    public void SlotUpgradeBegin(int fleet, int slot, Callback callback, bool ask) { confirm(ask, "SlotUpgradeBegin", () => send("SlotUpgradeBegin", callback, "fleet_id", fleet, "slot_type", slot)); }
    public void SlotUpgradeCancel(int fleet, int slot, Callback callback, bool ask) { confirm(ask, "SlotUpgradeCancel", () => send("SlotUpgradeCancel", callback, "fleet_id", fleet, "slot_type", slot)); }
    public void SlotUpgradeComplete(int fleet, int slot, Callback callback) { send("SlotUpgradeComplete", callback, "fleet_id", fleet, "slot_type", slot); }
    /// <summary>
    /// Confirmed under its own key "SlotUpgradeSkip", separate from the begin and cancel questions.
    /// </summary>
    public void SlotUpgradeSkip(int fleet, int slot, Callback callback, bool ask) { confirm(ask, "SlotUpgradeSkip", () => send("SlotUpgradeSkip", callback, "fleet_id", fleet, "slot_type", slot)); }
    public void StartPrestige(int ship, int sacrifice, Callback callback) { send("StartPrestige", callback, "ship", ship, "sacrifice", sacrifice); }
    public void SyncAllMessages(Callback callback) { send("SyncAllMessages", callback); }

    /// <summary>
    /// Keeps the global sales of the reply ("sales") in PlayerPrefs "stored_sales", where the sale prompter reads them.
    /// </summary>
    public void SyncGlobalSales(Callback callback)
    {
        // The wrapper delegate is never null, so an erring call always shows its error to the
        // player, even when the caller's callback is null.
        send("SyncGlobalSales", delegate(ServerRequest s) {
            // The sales are stored before the callback runs, so the callback can already read
            // "stored_sales". A reply without "sales" leaves the old stored value in place.
            if (s.parsed.ContainsKey("sales"))
            {
                // Stored as JSON text, produced by serializing the parsed sales again.
                UnityEngine.PlayerPrefs.SetString("stored_sales", Json.Serialize(s.parsed["sales"]));
            }
            callback(s);
        });
    }

    /// <summary>
    /// success gets no request. Because the wrapper callback is never null, a null fail makes an
    /// erring top-up show its error, while a given fail takes every code other than 1.
    /// </summary>
    public void TopUp(int currency, int amount, Action success, Action fail) { attempt("TopUp", s => success(), any(fail), "currency", currency, "amount", amount); }
    public void Transmute(int type, Callback callback) { send("Transmute", callback, "type", type); }
    public void UpdateCurrencies(Callback callback) { send("UpdateCurrencies", callback); }
    /// <summary>
    /// The table name is taken from the target row's row set, and increments is the number of steps
    /// requested.
    /// </summary>
    public void UpgradeGeneral(ParadigmRow target, int increments, Callback callback) { send("UpgradeGeneral", callback, "table", target.rowSet.name, "target", target, "increments", increments); }
    public void UseFleetRaidChance(Callback callback = null) { send("UseFleetRaidChance", callback); }
    public void UserSetName(string name, Callback callback) { send("UserSetName", callback, "name", name); }
    public void ViewEncyclopedia(Callback callback) { send("ViewEncyclopedia", callback); }
    /// <summary>
    /// The same fail rule applies as for TopUp: with fail given, any code other than 1 runs it.
    /// </summary>
    public void VipAddPoints(int amount, Callback callback, Action fail) { attempt("VipAddPoints", callback, any(fail), "amount", amount); }
    public void VipDailyClaim(int vip, Callback callback) { send("VipDailyClaim", callback, "vip", vip); }
    public void VipExtend(int currency, int amount, Callback callback, Action fail) { attempt("VipExtend", callback, any(fail), "currency", currency, "amount", amount); }
    public void WheelSpin(int wheel, int currency, Callback callback) { send("WheelSpin", callback, "wheel", wheel, "currency", currency); }
    public void setActiveTitle(int title, Callback callback) { send("setActiveTitle", callback, "title", title); }
    public void setNoTitle(Callback callback) { send("setNoTitle", callback); }

    /// <summary>
    /// True only when there is no error and the reply holds "again" equal to 1. For example,
    /// {"again": 1} gives true, while {"again": 0}, a missing key or an error gives false.
    /// </summary>
    private static bool again(ServerRequest s)
    {
        return s.error == null && s.parsed.ContainsKey("again") && Convert.ToInt32(s.parsed["again"]) == 1;
    }

    /// <summary>
    /// Unlocks (builds) a fleet slot of that type for the fleet.
    /// </summary>
    public class SlotUnlock
    {
        /// <summary>
        /// The object holds no state. The request is sent from the constructor, so creating the
        /// object is the call.
        /// </summary>
        public SlotUnlock(int fleetId, int slotType, Callback callback)
        {
            Game.CONTROLLER.server.send("SlotUnlock", callback, "fleet_id", fleetId, "slot_type", slotType);
        }
    }

    /// <summary>
    /// Puts a craft (a row of table) into an empty slot; with rarity, the slot's upgrade caps the craft's rarity.
    /// </summary>
    public class SlotCraftAdd
    {
        public SlotCraftAdd(int fleetId, int slotType, int craftId, string table, Callback callback, bool rarity)
        {
            // rarity is sent as "1" or "0", and craft is a bare id, not a row.
            Game.CONTROLLER.server.send("SlotCraftAdd", callback, "fleet_id", fleetId, "slot_type", slotType, "craft", craftId, "table", table, "rarity", rarity);
        }
    }

    /// <summary>
    /// Empties a slot; for a host slot, escorts and interceptors also empty the bay's escort and interceptor slots.
    /// </summary>
    public class SlotCraftRemove
    {
        public SlotCraftRemove(int fleetId, int slotType, Callback callback, bool escorts, bool interceptors)
        {
            // escorts and interceptors are each sent as "1" or "0".
            Game.CONTROLLER.server.send("SlotCraftRemove", callback, "fleet_id", fleetId, "slot_type", slotType, "escorts", escorts, "interceptors", interceptors);
        }
    }

    /// <summary>
    /// Replaces the craft in a slot, as SlotCraftAdd after SlotCraftRemove.
    /// </summary>
    public class SlotCraftSwap
    {
        public SlotCraftSwap(int fleetId, int slotType, int craftId, string table, Callback callback, bool rarity, bool escorts, bool interceptors)
        {
            // One request carries the fields of both the add and the remove, so the swap is a
            // single server action rather than two calls.
            Game.CONTROLLER.server.send("SlotCraftSwap", callback, "fleet_id", fleetId, "slot_type", slotType, "craft", craftId, "table", table, "rarity", rarity, "escorts", escorts, "interceptors", interceptors);
        }
    }
}

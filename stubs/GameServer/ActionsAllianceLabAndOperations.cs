// Stand-in for the game's server: the alliance's further actions (the lab's schematic decodes, the members' ranks,
// the operations and their outposts, the bonus of boosts received, the AP forge, the gifts of the alliance chat), kept in
// the alliance and player objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    static readonly Random s_LabRandom = new Random();

    // The player's alliance's lab (a placement of module 4) that the request names.
    JsonNode LabPlacement() => Ally(MyAlliance)?["alliance_module_placements"]?[Field("placement") ?? ""] is JsonNode p && Num(p["type_id"]) == 4 ? p : null;

    // A capital ship item of that rarity, drawn from the item tables, as the decode holds it.
    JsonObject LabRoll(long rarity)
    {
        var items = s_Slots.Keys.Where(m_Types.ContainsKey).SelectMany(t => m_Types[t].Where(r => Num(r.Value["rarity"]) == rarity).Select(r => (table: t, row: r.Value))).ToList();
        if (items.Count == 0) return null;
        var (table, row) = items[s_LabRandom.Next(items.Count)];
        return new JsonObject { ["table"] = table, ["typeId"] = Num(row["id"]), ["damage"] = row["damage"]?.DeepClone() ?? 0, ["ability"] = Num(row["ability"]), ["plating"] = row["plating"]?.DeepClone() ?? 0 };
    }

    // Seconds a decode runs: the lab's impact1_func at its level times impact2_func at the rarity; level function 64 for
    // rarity 1.
    long LabTime(JsonNode placement, long rarity) => rarity == 1 ? (long)LevelFunc(64)
        : (long)Math.Floor(BaseFormula.Value(ModuleType(placement)["impact1_func"].ToString(), Num(placement["upgrade"])) * BaseFormula.Value(ModuleType(placement)["impact2_func"].ToString(), rarity));

    // The lab's running decode with its seconds left (0 once done or skipped); no decode when idle.
    (JsonNode placement, string key, JsonNode decode, long left) LabDecode()
    {
        JsonNode placement = LabPlacement();
        string key = placement?["type"].ToString();
        JsonNode decode = Me("schematics_decode", key);
        if (Num(decode?["busy"]) != 1) return (placement, key, null, 0);
        long left = Num(decode["skipped"]) == 1 ? 0 : Math.Max(0, LabTime(placement, Num(decode["rarity"])) - (Now - Num(decode["start"])));
        return (placement, key, decode, left);
    }

    JsonNode Schematic(long rarity) => m_Types["schematics"].Select(s => s.Value).FirstOrDefault(s => Num(s["rarity"]) == rarity);

    // A schematic of the rarity is spent on an idle lab, whose decode starts now.
    JsonObject OnSchematicsDecode(JsonObject reply)
    {
        var (placement, key, decode, _) = LabDecode();
        JsonNode schematic = Schematic(Arg("rarity"));
        if (placement == null || schematic == null) return Error("no such lab or schematic");
        JsonObject item = LabRoll(Arg("rarity"));
        if (decode != null || item == null || !BasePay(schematic["currency"].ToString(), 1)) return BaseRefused;
        Put("schematics_decode", key, new JsonObject { ["type"] = Num(key), ["busy"] = 1, ["rarity"] = Arg("rarity"), ["start"] = Now, ["skipped"] = 0, ["rerolls"] = 0, ["item"] = item });
        return reply;
    }

    // A running decode stops and its schematic is given back.
    JsonObject OnSchematicsCancel(JsonObject reply)
    {
        var (_, key, decode, left) = LabDecode();
        if (decode == null || left == 0) return BaseRefused;
        string currency = Schematic(Num(decode["rarity"]))["currency"].ToString();
        ShopAdd(Num(currency), 1);
        Put("schematics_decode", key, new JsonObject { ["busy"] = 0 });
        return reply;
    }

    // The rest of a decode is skipped for the credits that level function 2 asks for its seconds left.
    JsonObject OnSchematicsSkip(JsonObject reply)
    {
        var (_, key, decode, left) = LabDecode();
        if (decode == null || left == 0 || !BasePay("1", SkipCost(left))) return BaseRefused;
        Put("schematics_decode", key, new JsonObject { ["skipped"] = 1 });
        return reply;
    }

    // A finished decode's item is drawn again: free for the rerolls of VIP benefit 16 at the player's VIP level, then for
    // the credits of level function 55 at the rerolls past those.
    JsonObject OnSchematicsReroll(JsonObject reply)
    {
        var (_, key, decode, left) = LabDecode();
        long price = RerollPrice("16", 55, Num(decode?["rerolls"]));
        if (decode == null || left > 0 || !BasePay("1", price)) return BaseRefused;
        Put("schematics_decode", key, new JsonObject { ["rerolls"] = Num(decode["rerolls"]) + 1, ["item"] = LabRoll(Num(decode["rarity"])) });
        return reply;
    }

    // A finished decode's item joins the player's items of its table, unattached at level 1; the lab is idle again.
    JsonObject OnSchematicsClaim(JsonObject reply)
    {
        var (_, key, decode, left) = LabDecode();
        if (decode == null || left > 0) return BaseRefused;
        JsonNode item = decode["item"];
        string table = item["table"].ToString(), id = (Rows(table).Select(r => Num(r.Value["id"])).DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);
        Put(table, id, new JsonObject { ["id"] = Num(id), ["type"] = Num(item["typeId"]), ["rarity"] = Num(decode["rarity"]), ["upgrade"] = 1, ["host"] = 0,
            ["damage"] = item["damage"]?.DeepClone(), ["ability"] = Num(item["ability"]), ["plating"] = item["plating"]?.DeepClone() });
        Put("schematics_decode", key, new JsonObject { ["busy"] = 0, ["skipped"] = 0, ["rerolls"] = 0 });
        reply["drops"] = new JsonArray(new JsonObject { ["type"] = table, ["typeid"] = Num(item["typeId"]), ["amount"] = 1 });
        return reply;
    }

    // The asking player's rank and the named member's in the player's alliance, -1 for no member (or the player).
    (string id, long mine, long theirs) Ranks()
    {
        string id = MyAlliance, member = Field("member") ?? "";
        JsonNode members = Ally(id)?["members"];
        return (id, members?[m_Me] == null ? -1 : Num(members[m_Me]["rank"]), member == m_Me || members?[member] == null ? -1 : Num(members[member]["rank"]));
    }

    JsonObject Rerank(long mine, long theirs, long rank)
    {
        var ranks = Ranks();
        if (ranks.mine != mine || ranks.theirs != theirs) return BaseRefused;
        AllyPut(ranks.id, "members", Field("member"), new JsonObject { ["rank"] = rank });
        return new JsonObject();
    }

    // Ranks are 0 member, 1 officer, 2 leader: the leader raises a member to officer and lowers an officer to member.
    JsonObject OnAllianceManagePromote(JsonObject reply) => Rerank(2, 0, 1);
    JsonObject OnAllianceManageDemote(JsonObject reply) => Rerank(2, 1, 0);

    // The leader hands over to an officer and becomes one.
    JsonObject OnAllianceTransferLeadership(JsonObject reply)
    {
        JsonObject answer = Rerank(2, 1, 2);
        if (!answer.ContainsKey("code")) AllyPut(MyAlliance, "members", m_Me, new JsonObject { ["rank"] = 1 });
        return answer;
    }

    // The leader removes anyone else, an officer a plain member: they are out of the alliance.
    JsonObject OnAllianceManageKick(JsonObject reply)
    {
        var (id, mine, theirs) = Ranks();
        string member = Field("member");
        if (theirs < 0 || !(mine == 2 || mine == 1 && theirs == 0)) return BaseRefused;
        AllyPut(id, "members", member, null);
        if (SocialUser(member) != null) Put("users", "", new JsonObject { ["alliance"] = 0 }, member);
        AllyPut(id, "alliances", "", new JsonObject { ["sum_fp"] = Members(id).Sum(Power) });
        return reply;
    }

    // A leader not seen for 30 days (last_request) hands the alliance to the highest ranked member seen since, the first to
    // join of those, and becomes a member.
    JsonObject OnAllianceValidateAdmin(JsonObject reply)
    {
        string id = MyAlliance;
        if (id == null) return BaseRefused;
        JsonNode members = Ally(id)["members"];
        Func<string, bool> seen = u => Num(SocialUser(u)?["users"]?[""]?["last_request"]) >= Now - 2592000;
        string leader = Members(id).FirstOrDefault(u => Num(members[u]["rank"]) == 2);
        string heir = Members(id).Where(u => u != leader && seen(u)).OrderByDescending(u => Num(members[u]["rank"])).FirstOrDefault();
        if (leader == null || seen(leader) || heir == null) return reply;
        AllyPut(id, "members", leader, new JsonObject { ["rank"] = 0 });
        AllyPut(id, "members", heir, new JsonObject { ["rank"] = 2 });
        return reply;
    }

    // An alliance with no leader takes its highest ranked member as leader, the first to join of those.
    JsonObject OnAllianceAssignAdmin(JsonObject reply)
    {
        string id = MyAlliance;
        if (id == null) return BaseRefused;
        JsonNode members = Ally(id)["members"];
        if (Members(id).Any(u => Num(members[u]["rank"]) == 2)) return reply;
        AllyPut(id, "members", Members(id).OrderByDescending(u => Num(members[u]["rank"])).First(), new JsonObject { ["rank"] = 2 });
        return reply;
    }

    int m_NextOperation = 1338;

    JsonNode Outpost(string id) => id == null ? null : m_Objects.GetValueOrDefault("operation|" + id)?["operations"]?[""];

    static bool Live(JsonNode o) => Num(o["start_time"]) + Num(o["duration"]) > Now && Num(o["dmgTaken"]) < Num(o["hp"]);

    static JsonObject Rowed(JsonNode list) => new JsonObject(JsonNode.Parse(list.ToString()).AsArray().Select((r, i) => KeyValuePair.Create((i + 1).ToString(CultureInfo.InvariantCulture), r.DeepClone())));

    // A member is activated for a day for the alliance points of level function 58; each four activated members give
    // the alliance one more operation at a time.
    JsonObject OnAllianceActivate(JsonObject reply)
    {
        if (MyAlliance == null || !BasePay("25", Num(m_Types["level_functions"]["58"]["level_func"]))) return BaseRefused;
        AllyPut(MyAlliance, "members", m_Me, new JsonObject { ["activated"] = Now + 86400 });
        reply["drops"] = new JsonArray();
        return reply;
    }

    // The alliance's live outposts of a rarity that its tiers allow (1 always, the others while their tier is active),
    // kept up to the tier's count by new ones made from its columns: their ids, with their rows.
    JsonObject OnOperationsGet(JsonObject reply)
    {
        string alliance = MyAlliance;
        JsonNode tier = m_Types["operations"].Select(t => t.Value).FirstOrDefault(t => Num(t["rarity"]) == Arg("filter"));
        if (alliance == null) return Error("no alliance");
        List<string> ids = new List<string>();
        if (tier != null && (Arg("filter") == 1 || Num(Ally(alliance)["operations"]?[tier["id"].ToString()]?["active_until"]) > Now))
        {
            ids = m_Objects.Where(o => o.Key.StartsWith("operation|")).Select(o => o.Key.Substring(10)).Where(o => Outpost(o)["alliance"].ToString() == alliance
                && Num(Outpost(o)["rarity"]) == Arg("filter") && Live(Outpost(o))).ToList();
            while (ids.Count < Num(tier["outposts"]))
            {
                string id = (m_NextOperation++).ToString(CultureInfo.InvariantCulture);
                m_Objects["operation|" + id] = new JsonObject
                {
                    ["operations"] = new JsonObject { [""] = new JsonObject { ["id"] = Num(id), ["alliance"] = Num(alliance), ["rarity"] = Arg("filter"), ["start_time"] = Now,
                        ["duration"] = tier["outpost_duration"].DeepClone(), ["distance"] = tier["outpost_distance"].DeepClone(), ["hp"] = tier["outpost_hp"].DeepClone(), ["dmgTaken"] = 0, ["location"] = "0" } },
                    ["rewards"] = Rowed(tier["rewards"]),
                    ["win_rewards"] = Rowed(tier["win_rewards"])
                };
                ids.Add(id);
            }
        }
        foreach (string id in ids) SendAll("operation", id);
        reply["ids"] = new JsonArray(ids.Select(id => (JsonNode)Num(id)).ToArray());
        return reply;
    }

    static bool Idle(JsonNode fleet) => fleet["status"]?.ToString() is "idle" or "0" or null;

    // An idle fleet with ships hits a live outpost of its alliance for its power, while the player has fewer fleets out
    // than the alliance's operations allow (code 0 otherwise): the outpost's rewards are the fleet's cargo, home after
    // twice the outpost's distance; destroying it gives its win rewards at once.
    JsonObject OnOperations2Attack(JsonObject reply)
    {
        string alliance = MyAlliance, id = Field("operation");
        JsonNode fleet = Me("fleets", Field("fleet_id")), outpost = Outpost(id);
        if (fleet == null || outpost == null || outpost["alliance"].ToString() != alliance) return Error("no such fleet or outpost");
        long activated = Members(alliance).Count(u => Num(Ally(alliance)["members"][u]["activated"]) >= Now);
        if (!Live(outpost) || !Idle(fleet) || Rows("fleets").Count(f => !Idle(f.Value)) >= 1 + activated / 4
            || !Rows("ships").Any(s => Num(s.Value["fleet"]) == Arg("fleet_id"))) return BaseRefused;
        long damage = Math.Min(Num(fleet["power"]), Num(outpost["hp"]) - Num(outpost["dmgTaken"]));
        outpost["dmgTaken"] = Num(outpost["dmgTaken"]) + damage;
        bool destroyed = !Live(outpost);
        m_Changes.Add(Change("operation", id, "operations", "", outpost));
        JsonArray cargo = new JsonArray(m_Objects["operation|" + id]["rewards"].AsObject().Select(r => r.Value.DeepClone()).ToArray());
        Put("fleets", Field("fleet_id"), new JsonObject { ["status"] = "in", ["sub_status"] = destroyed ? "destroyed" : "attacked", ["operation_id"] = Num(id), ["operation_time"] = Now,
            ["operation_r_time"] = 2 * Num(outpost["distance"]), ["operation_damage"] = damage, ["cargo"] = cargo.ToJsonString(), ["boosts"] = "" });
        if (destroyed) reply["drops"] = SocialGrant(new JsonArray(m_Objects["operation|" + id]["win_rewards"].AsObject().Select(r => r.Value.DeepClone()).ToArray()).ToJsonString());
        reply["operation"] = Num(id);
        reply["damage"] = damage;
        reply["cargo"] = cargo;
        return reply;
    }

    // Seconds until the player's fleet is home from its operation.
    long Homecoming(JsonNode fleet) => Num(fleet["operation_time"]) + Num(fleet["operation_r_time"]) - Now;

    // A fleet home from its operation unloads its cargo, unless a day has passed since (then it only resets); it is idle again.
    JsonObject OnOperationsCollect(JsonObject reply)
    {
        JsonNode fleet = Me("fleets", Field("fleet_id"));
        if (fleet == null || fleet["status"]?.ToString() != "in" || Homecoming(fleet) >= 0) return BaseRefused;
        if (Homecoming(fleet) >= -86400) reply["drops"] = SocialGrant(fleet["cargo"]?.ToString());
        Put("fleets", Field("fleet_id"), new JsonObject { ["status"] = "idle", ["sub_status"] = "", ["operation_id"] = 0, ["operation_time"] = 0, ["operation_r_time"] = 0, ["cargo"] = "", ["boosts"] = "" });
        return reply;
    }

    // A fleet on its way home is there now, for the credits that level function 2 asks for the seconds left.
    JsonObject OnOperationsRush(JsonObject reply)
    {
        JsonNode fleet = Me("fleets", Field("fleet_id"));
        if (fleet == null || Idle(fleet) || Homecoming(fleet) < 0
            || !BasePay("1", (long)Math.Ceiling(LevelFunc(2, Homecoming(fleet))))) return BaseRefused;
        Put("fleets", Field("fleet_id"), new JsonObject { ["operation_r_time"] = Now - 1 - Num(fleet["operation_time"]) });
        return reply;
    }

    // Another member's fleet not yet home is boosted once by the player: its owner counts one more boost received.
    JsonObject OnOperationsBoost(JsonObject reply)
    {
        string owner = Field("target");
        JsonNode fleet = SocialUser(owner)?["fleets"]?[Field("fleet_id") ?? ""];
        if (fleet == null || owner == m_Me || !Members(MyAlliance).Contains(owner)) return Error("no such fleet");
        string[] boosts = (fleet["boosts"]?.ToString() ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Where(b => b != "0").ToArray();
        if (Idle(fleet) || Homecoming(fleet) < 0 || boosts.Contains(m_Me)) return BaseRefused;
        Put("fleets", Field("fleet_id"), new JsonObject { ["boosts"] = string.Join(",", boosts.Append(m_Me)) }, owner);
        Put("currencies", "26", new JsonObject { ["type"] = 26, ["amount"] = Num(SocialUser(owner)["currencies"]?["26"]?["amount"]) + 1 }, owner);
        return reply;
    }

    // The boosts received (currency 26) that level function 59 asks for become one gift of the rarest alliance gift type.
    JsonObject OnBoostReceivedBonusClaim(JsonObject reply)
    {
        if (!ShopSpend(26, (long)LevelFunc(59))) return BaseRefused;
        reply["drops"] = SocialGrant(SocialDrop("currency", m_Types["alliance_gifts"].Select(g => g.Value).OrderByDescending(g => Num(g["rarity"])).First()["currency"].ToString(), 1));
        return reply;
    }

    // The player's AP (currency 25) go into the alliance's forge of that type, up to its price, and count as the member's
    // forge_in; "got" is 1 once the forge holds its price.
    JsonObject OnAPForgeContributeNew(JsonObject reply)
    {
        string id = MyAlliance, forge = Field("index");
        JsonNode type = m_Types["alliance_ap_forge"][forge ?? ""];
        if (id == null || type == null) return Error("no such forge");
        long has = Num(Ally(id)["alliance_ap_forge"]?[forge]?["amount"]), amount = Math.Min(Arg("amount"), Num(type["price"]) - has);
        if (amount <= 0 || !ShopSpend(25, amount)) return new JsonObject { ["code"] = 0, ["got"] = 0 };
        AllyPut(id, "alliance_ap_forge", forge, new JsonObject { ["id"] = Num(forge), ["amount"] = has + amount });
        AllyPut(id, "members", m_Me, new JsonObject { ["forge_in"] = Num(Ally(id)["members"][m_Me]["forge_in"]) + amount });
        reply["got"] = has + amount >= Num(type["price"]) ? 1 : 0;
        return reply;
    }

    // A forge that holds its price gives the player its reward and starts again from what is past the price.
    JsonObject OnAPForgeClaimReward(JsonObject reply)
    {
        string id = MyAlliance, forge = Field("type");
        JsonNode type = m_Types["alliance_ap_forge"][forge ?? ""];
        if (id == null || type == null) return Error("no such forge");
        long has = Num(Ally(id)["alliance_ap_forge"]?[forge]?["amount"]);
        if (has < Num(type["price"])) return BaseRefused;
        AllyPut(id, "alliance_ap_forge", forge, new JsonObject { ["amount"] = has - Num(type["price"]) });
        reply["drops"] = ShopGrant(type["reward"]);
        return reply;
    }

    // The post of the player's alliance chat that the request names, with its attachments.
    (JsonNode post, JsonArray attachments) ChatPost()
    {
        JsonNode post = Ally(MyAlliance)?["chat"]?[Field("post") ?? ""];
        return (post, JsonNode.Parse((string)post?["a"] is string a && a != "" ? a : "[]").AsArray());
    }

    // A gift that another member posted is opened once: the player receives one of its currency.
    JsonObject OnChatGiftAccept(JsonObject reply)
    {
        var (post, attachments) = ChatPost();
        JsonNode gift = attachments.FirstOrDefault(g => (string)g["type"] == "gift" && g["subtype"].ToString() == Field("currency"));
        if (gift == null) return Error("no such gift");
        if (Num(gift["accepted"]) != 0 || post["author"].ToString() == m_Me) return BaseRefused;
        gift["accepted"] = Num(m_Me);
        AllyPut(MyAlliance, "chat", Field("post"), new JsonObject { ["a"] = attachments.ToJsonString() });
        reply["drops"] = SocialGrant(SocialDrop("currency", Field("currency"), 1));
        return reply;
    }

    // Another member's introduction is welcomed once by the player: a gift of the first alliance gift type is posted in
    // reply, for the newcomer to open.
    JsonObject OnChatSendWelcomeGift(JsonObject reply)
    {
        var (post, attachments) = ChatPost();
        JsonArray gifts = attachments.FirstOrDefault(g => (string)g["type"] == "intro")?["gifts"]?.AsArray();
        if (gifts == null) return Error("no such introduction");
        if (post["author"].ToString() == m_Me || gifts.Any(g => g.ToString() == m_Me)) return BaseRefused;
        gifts.Add(m_Me);
        AllyPut(MyAlliance, "chat", Field("post"), new JsonObject { ["a"] = attachments.ToJsonString() });
        return AlliancePost(reply, "Welcome!", Arg("post"), new JsonArray(new JsonObject { ["type"] = "gift",
            ["subtype"] = m_Types["alliance_gifts"].First().Value["currency"].DeepClone(), ["accepted"] = 0 }).ToJsonString());
    }
}

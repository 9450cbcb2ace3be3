// Stand-in for the game's server: the alliance actions (search, preview, create, join, leave, modules, production,
// infusions, operations, the leader's settings, the capital ship claim), kept in the alliance objects
// (data/alliance/<id>.json and the ones players make).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    int m_NextAlliance = 100;

    string MyAlliance => Me("users", "")?["alliance"]?.ToString() is string a && a != "0" ? a : null;

    JsonObject Ally(string id) => id != null && m_Objects.TryGetValue("alliance|" + id, out JsonObject sets) ? sets : null;

    JsonNode Info(string id) => Ally(id)?["alliances"]?[""];

    IEnumerable<string> Members(string id) => (Ally(id)?["members"]?.AsObject() ?? new JsonObject()).Select(m => m.Key);

    long Power(string user) => (m_Objects.GetValueOrDefault("user|" + user)?["fleets"]?.AsObject() ?? new JsonObject()).Sum(f => Num(f.Value["power"]));

    // Merges the columns into the alliance's row (made when missing), or deletes it with null, and records the change.
    void AllyPut(string id, string set, string key, JsonObject columns)
    {
        JsonObject rows = (Ally(id)[set] ??= new JsonObject()).AsObject();
        if (columns == null) rows.Remove(key);
        else Merge(rows, key, columns);
        m_Changes.Add(Change("alliance", id, set, key, columns == null ? null : rows[key]));
    }

    // The player becomes a member with that rank; the alliance's fleet power is summed again.
    void Enter(string id, int rank)
    {
        AllyPut(id, "members", m_Me, new JsonObject { ["userid"] = m_Me, ["rank"] = rank, ["activated"] = 0, ["forge_in"] = 0 });
        Put("users", "", new JsonObject { ["alliance"] = Num(id) });
        AllyPut(id, "alliances", "", new JsonObject { ["sum_fp"] = Members(id).Sum(Power) });
        SendAll("alliance", id);
    }

    // The ids of the alliances whose name holds the text (any case).
    IEnumerable<string> AlliancesNamed(string text) => m_Objects.Keys.Where(k => k.StartsWith("alliance|")).Select(k => k.Substring(9))
        .Where(id => Info(id)["name"].ToString().Contains(text, StringComparison.OrdinalIgnoreCase));

    // Alliances whose name holds the text (any case), all for an empty one.
    JsonObject OnAllianceSearch(JsonObject reply)
    {
        reply["results"] = new JsonArray(AlliancesNamed(Field("name") ?? "")
            .Select(id => (JsonNode)new JsonObject { ["id"] = Num(id), ["name"] = Info(id)["name"].DeepClone(), ["members"] = Members(id).Count(),
                ["sum_fp"] = Info(id)["sum_fp"].DeepClone(), ["openness"] = Info(id)["openness"].DeepClone(), ["min_fp"] = Info(id)["min_fp"].DeepClone() }).ToArray());
        return reply;
    }

    // The alliance's rows and its members' profiles.
    JsonObject OnAlliancePreview(JsonObject reply)
    {
        if (!SendAll("alliance", Field("alliance_id"))) return Error("no such alliance");
        foreach (string member in Members(Field("alliance_id"))) SendAll("user", member);
        return reply;
    }

    // Codes: 0 already in an alliance or invite only, -2 full, -6 fleet power under the alliance's minimum.
    JsonObject OnAllianceJoin(JsonObject reply)
    {
        string id = Field("alliance_id");
        JsonNode info = Info(id);
        if (info == null) return Error("no such alliance");
        if (MyAlliance != null || Num(info["openness"]) == 2) return BaseRefused;
        if (Members(id).Count() >= Num(m_Types["level_functions"]["47"]["level_func"])) return new JsonObject { ["code"] = -2 };
        if (Power(m_Me) < Num(info["min_fp"])) return new JsonObject { ["code"] = -6 };
        Enter(id, 0);
        return reply;
    }

    // A name of 4 to 20 letters that no alliance has, paid for with the carbon of level function 49; code 0 otherwise.
    JsonObject OnAllianceCreate(JsonObject reply)
    {
        string name = (Field("name") ?? "").Trim();
        long cost = Num(m_Types["level_functions"]["49"]["level_func"]), carbon = Num(Me("currencies", "2")?["amount"]);
        if (MyAlliance != null || name.Length < 4 || name.Length > 20 || carbon < cost
            || m_Objects.Keys.Any(k => k.StartsWith("alliance|") && string.Equals(Info(k.Substring(9))["name"].ToString(), name, StringComparison.OrdinalIgnoreCase)))
            return BaseRefused;
        string id = (m_NextAlliance++).ToString(CultureInfo.InvariantCulture);
        m_Objects["alliance|" + id] = new JsonObject();
        Put("currencies", "2", new JsonObject { ["type"] = 2, ["amount"] = carbon - cost });
        AllyPut(id, "alliances", "", new JsonObject { ["id"] = Num(id), ["name"] = name, ["description"] = Field("message") ?? "", ["min_fp"] = Arg("min_fp"),
            ["openness"] = Arg("type"), ["sum_fp"] = 0, ["hq_level"] = 1, ["season"] = Now / Num(m_Types["level_functions"]["62"]["level_func"]), ["war_active"] = 0, ["location"] = "", ["passcode"] = Passcode() });
        AllyPut(id, "alliance_module_placements", "1", new JsonObject { ["id"] = 1, ["type"] = 1, ["type_id"] = 1, ["upgrade"] = 1, ["total_infusion"] = 0 });
        Enter(id, 2);
        return reply;
    }

    // The player leaves; the last one out closes the alliance, a leaving leader hands over to the oldest member.
    JsonObject OnAllianceLeave(JsonObject reply)
    {
        string id = MyAlliance;
        if (id == null) return BaseRefused;
        bool leader = Num(Ally(id)["members"][m_Me]["rank"]) == 2;
        AllyPut(id, "members", m_Me, null);
        Put("users", "", new JsonObject { ["alliance"] = 0 });
        if (!Members(id).Any()) m_Objects.Remove("alliance|" + id);
        else
        {
            if (leader) AllyPut(id, "members", Members(id).First(), new JsonObject { ["rank"] = 2 });
            AllyPut(id, "alliances", "", new JsonObject { ["sum_fp"] = Members(id).Sum(Power) });
        }
        return reply;
    }

    // A member's first capital ship, of the first rarity.
    JsonObject OnCapitalShipClaim(JsonObject reply)
    {
        if (MyAlliance == null || Rows("capital_ships").Any()) return BaseRefused;
        Put("capital_ships", "1", new JsonObject { ["id"] = 1, ["rarity"] = 1, ["level"] = 1, ["destroy_time"] = 0 });
        return reply;
    }

    JsonNode ModuleType(JsonNode placement) => m_Types["alliance_modules"][placement["type_id"].ToString()];

    // An empty placement is built at level 1 once the headquarters reach its hq_req.
    JsonObject OnAllianceModuleConstruct(JsonObject reply)
    {
        string id = MyAlliance, key = Field("placement_type");
        JsonNode type = m_Types["alliance_module_placements"][key ?? ""];
        if (id == null || type == null || Ally(id)["alliance_module_placements"]?[key] != null
            || Num(type["hq_req"]) > Num(Ally(id)["alliance_module_placements"]["1"]["upgrade"])) return BaseRefused;
        AllyPut(id, "alliance_module_placements", key, new JsonObject { ["id"] = Num(key), ["type"] = Num(key), ["type_id"] = Num(type["type_id"]), ["upgrade"] = 1, ["total_infusion"] = 0 });
        return reply;
    }

    // The player gives that much of the module's infuse currency; each upgrade_cost_func threshold passed raises its level.
    JsonObject OnAllianceModuleInfuse(JsonObject reply)
    {
        string id = MyAlliance, key = Field("placement");
        JsonNode placement = Ally(id)?["alliance_module_placements"]?[key ?? ""];
        if (placement == null) return Error("no such module");
        JsonNode type = ModuleType(placement);
        string currency = type["infuse"].ToString();
        long amount = Arg("amount"), total = Num(placement["total_infusion"]) + amount, level = Num(placement["upgrade"]);
        if (amount <= 0 || !ShopSpend(Num(currency), amount)) return BaseRefused;
        while (level < Num(type["max_upgrade"]) && total >= BaseFormula.Value(type["upgrade_cost_func"].ToString(), level + 1)) level++;
        AllyPut(id, "alliance_module_placements", key, new JsonObject { ["total_infusion"] = total, ["upgrade"] = level });
        if (key == "1") AllyPut(id, "alliances", "", new JsonObject { ["hq_level"] = level });
        string infusion = m_Me + "|" + key;
        AllyPut(id, "alliance_module_infusions", infusion, new JsonObject { ["userid"] = m_Me, ["type"] = Num(key),
            ["amount"] = Num(Ally(id)["alliance_module_infusions"]?[infusion]?["amount"]) + amount });
        return reply;
    }

    JsonObject OnAllianceProductionBegin(JsonObject reply)
    {
        if (Ally(MyAlliance)?["alliance_module_placements"]?[Field("type") ?? ""] == null) return Error("no such module");
        Put("alliance_production", Field("type"), new JsonObject { ["type"] = Arg("type"), ["last_extract"] = Now });
        return reply;
    }

    // What the module made since the last extract, at impact1_func an hour, up to impact2_func, both raised by the
    // headquarters' bonus (impact1_func of module 1 at hq_level, in percent), goes to the player.
    JsonObject OnAllianceProductionCollect(JsonObject reply)
    {
        JsonNode placement = Ally(MyAlliance)?["alliance_module_placements"]?[Field("type") ?? ""], production = Me("alliance_production", Field("type"));
        if (placement == null || production == null) return Error("no such production");
        JsonNode type = ModuleType(placement);
        double bonus = BaseFormula.Value(m_Types["alliance_modules"]["1"]["impact1_func"].ToString(), Num(Info(MyAlliance)["hq_level"])) / 100 + 1;
        long level = Num(placement["upgrade"]), made = (long)Math.Floor(BaseFormula.Value(type["impact1_func"].ToString(), level) / 3600 * (Now - Num(production["last_extract"])));
        long amount = (long)Math.Floor(Math.Min(made, (long)(Math.Floor(BaseFormula.Value(type["impact2_func"].ToString(), level)) * bonus)) * bonus);
        string currency = type["extracts"].ToString();
        Put("currencies", currency, new JsonObject { ["type"] = Num(currency), ["amount"] = Num(Me("currencies", currency)?["amount"]) + amount });
        Put("alliance_production", Field("type"), new JsonObject { ["last_extract"] = Now });
        return reply;
    }

    // The other members' fleets on operations, not yet home, that the player has not boosted.
    JsonObject OnOperationsGetAvailableBoosts(JsonObject reply)
    {
        reply["count"] = Members(MyAlliance).Where(u => u != m_Me).Sum(u => (m_Objects.GetValueOrDefault("user|" + u)?["fleets"]?.AsObject() ?? new JsonObject())
            .Count(f => !Idle(f.Value) && Homecoming(f.Value) >= 0 && !(f.Value["boosts"]?.ToString() ?? "").Split(',').Contains(m_Me)));
        return reply;
    }

    JsonObject OnGetAllianceContributionNames(JsonObject reply)
    {
        reply["userList"] = new JsonObject((Field("users") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(u => KeyValuePair.Create(u, m_Objects.GetValueOrDefault("user|" + u)?["users"]?[""]?["name"]?.DeepClone())));
        return reply;
    }

    // The other members' fleets out on operations or coming back, as [user, fleet] pairs with those members' rows.
    JsonObject OnOperationsGetMine(JsonObject reply)
    {
        JsonArray list = new JsonArray();
        foreach (string u in Members(MyAlliance).Where(u => u != m_Me && m_Objects.ContainsKey("user|" + u)))
            foreach (KeyValuePair<string, JsonNode> f in m_Objects["user|" + u]["fleets"]?.AsObject() ?? new JsonObject())
                if ((string)f.Value["status"] is "out" or "in") { SendAll("user", u); list.Add(new JsonArray(u, Num(f.Key))); }
        reply["a_list"] = list;
        return reply;
    }

    // The player's alliance points go to an operation tier; reaching its activation_req activates the tier for its
    // duration and starts the count again.
    JsonObject OnOperationsTierContribute(JsonObject reply)
    {
        string id = MyAlliance, tier = Field("index");
        JsonNode type = m_Types["operations"][tier ?? ""];
        long amount = Arg("amount");
        if (id == null || type == null) return Error("no such tier");
        if (amount <= 0 || !ShopSpend(25, amount)) return BaseRefused;
        long total = Num(Ally(id)["operations"]?[tier]?["amount"]) + amount;
        bool active = total >= Num(type["activation_req"]);
        AllyPut(id, "operations", tier, active ? new JsonObject { ["id"] = Num(tier), ["amount"] = 0, ["active_until"] = Now + Num(type["duration"]) }
            : new JsonObject { ["id"] = Num(tier), ["amount"] = total });
        return reply;
    }

    static string Passcode() => Guid.NewGuid().ToString("N").Substring(0, 6);

    // The leader's settings of the alliance's row (code 0 for anyone else); the player's own bio.
    JsonObject Manage(string column, JsonNode value)
    {
        string id = MyAlliance;
        if (id == null || Num(Ally(id)["members"][m_Me]["rank"]) != 2) return BaseRefused;
        AllyPut(id, "alliances", "", new JsonObject { [column] = value });
        return new JsonObject();
    }

    JsonObject OnAllianceManageChangeName(JsonObject reply) => (Field("name") ?? "").Trim().Length is < 4 or > 20 ? BaseRefused : Manage("name", Field("name").Trim());
    JsonObject OnAllianceManageChangeDescription(JsonObject reply) => Manage("description", Field("description"));
    JsonObject OnAllianceManageChangeOpenness(JsonObject reply) => Manage("openness", Arg("type") == 2 ? 2 : 1);
    JsonObject OnAllianceManageChangeMinFP(JsonObject reply) => Manage("min_fp", Math.Max(0, Arg("min_fp")));
    JsonObject OnAllianceManageResetJoinKey(JsonObject reply) => Manage("passcode", Passcode());

    JsonObject OnAllianceMemberChangeDescription(JsonObject reply)
    {
        Put("users", "", new JsonObject { ["alliance_description"] = Field("description") });
        return reply;
    }
}

// Stand-in for the game's server, the inventory's part: upgrading a ship or crew member with the items it burns, and
// buying levels of an interceptor or of a ship's or crew member's ability, and recruiting crew with badges and rolling
// them again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // Burns the items ("table:id"; XP cards and badges by their type, one of the stack) into the item: each gives its
    // rarity's xp_value (times an XP card's mult; no VIP bonus), ships and crew their own xp too. The item's level is the
    // highest whose level function (1 for ships, 3 for crew) its xp reaches, up to its max level.
    JsonObject OnItemUpgrade(JsonObject reply)
    {
        string table = Field("table");
        JsonNode item = Me(table, Field("item"));
        if (item == null || (table != "ships" && table != "crew")) return Error("no such item");
        string[] burn = JsonNode.Parse(Field("burn") ?? "[]").AsArray().Select(b => (string)b).ToArray();
        long xp = Num(item["xp"]);
        foreach (string[] part in burn.Select(b => b.Split(':')))
        {
            string set = part[0], key = part[1];
            JsonNode type = m_Types.GetValueOrDefault(set)?[key];
            if (set == "xp_cards" || set == "captain_badges")
            {
                var stack = Rows(set).FirstOrDefault(r => Num(r.Value["type"]) == Num(key) && Num(r.Value["amount"]) > 0);
                if (stack.Value == null) return Error("no such item to burn");
                Put(set, stack.Key, new JsonObject { ["amount"] = Num(stack.Value["amount"]) - 1 });
                xp += BurnXp(set, type);
                continue;
            }
            JsonNode row = Me(set, key);
            if (row == null || (set == table && key == Field("item")) || Num(row["fleet"]) != 0 || Num(row["host_ship"]) != 0) return Error("no such item to burn");
            type = m_Types.GetValueOrDefault(set)?[row["type"]?.ToString() ?? ""];
            xp += Num(m_Types["rarities"][Num(set == "crew" ? row["rarity"] : type["rarity"]).ToString()]["xp_value"]) + (set == "interceptors" ? 0 : Num(row["xp"]));
            Remove(set, key);
        }
        long max = table == "ships" ? Num(item["max_level"]) : Num(m_Types["captain_badges"][Num(item["rarity"]).ToString()]["max_level"]);
        long level = LevelUp(table == "ships" ? 1 : 3, Math.Max(1, Num(item["level"])), max, xp);
        Put(table, Field("item"), new JsonObject { ["xp"] = xp, ["level"] = level });
        RepowerHolding(table, Field("item"));
        return reply;
    }

    // The XP that burning one of a stack (an XP card, badge or schematic of that type) gives: its rarity's xp_value, times
    // an XP card's mult.
    long BurnXp(string set, JsonNode type) => (long)(Num(m_Types["rarities"][Num(type["rarity"]).ToString()]["xp_value"]) * (set == "xp_cards" ? (double)type["mult"] : 1));

    // The level raised while the xp reaches the level function at the next level, up to max.
    long LevelUp(int levelFunc, long level, double max, long xp)
    {
        while (level < max && LevelFunc(levelFunc, level + 1) <= xp) level++;
        return level;
    }

    // Buys increments levels of the target: an interceptor's upgrade (its type's cost_func), a ship's ability_upgrade or
    // a crew member's active_ability_upgrade (the ability's upgrade_cost_func), each level's cost floored, paid in the
    // currency that level function 91, 92 or 94 names. Past the max or short of the currency it is refused (code 0).
    JsonObject OnUpgradeGeneral(JsonObject reply)
    {
        string table = Field("table");
        if (s_UpgradeCurrency.ContainsKey(table ?? "")) return CapitalPartUpgrade(reply);
        JsonNode target = Me(table, Field("target"));
        if (target == null || (table != "interceptors" && table != "ships" && table != "crew")) return Error("no such target");
        JsonNode type = m_Types[table][target["type"]?.ToString() ?? ""];
        JsonNode costs = table == "interceptors" ? type : m_Types["abilities"][(table == "ships" ? type["ability"] : target["active_ability"]).ToString()];
        string column = table == "interceptors" ? "upgrade" : table == "ships" ? "ability_upgrade" : "active_ability_upgrade";
        string currency = m_Types["level_functions"][table == "interceptors" ? "91" : table == "ships" ? "92" : "94"]["level_func"].ToString();
        long level = Num(target[column]), to = level + Arg("increments"), cost = 0;
        for (long l = level + 1; l <= to; l++) cost += (long)Math.Floor(BaseFormula.Value(costs[table == "interceptors" ? "cost_func" : "upgrade_cost_func"].ToString(), l));
        long has = Num(Me("currencies", currency)?["amount"]);
        if (to <= level || to > Num(costs["max_upgrade"]) || cost > has) return BaseRefused;
        Put("currencies", currency, new JsonObject { ["type"] = Num(currency), ["amount"] = has - cost });
        Put(table, Field("target"), new JsonObject { [column] = to });
        RepowerHolding(table, Field("target"));
        return reply;
    }
    // Spends one badge of that type for a new crew member of the badge's rarity, level 1, with the sizes and abilities
    // that the badge type gives, and a face and name of the captain_images (in turn); refused (code 0) with no badge.
    JsonObject OnCrewRecruit(JsonObject reply)
    {
        JsonNode type = m_Types["captain_badges"][Field("badge") ?? ""];
        var stack = Rows("captain_badges").FirstOrDefault(r => Num(r.Value["type"]) == Arg("badge") && Num(r.Value["amount"]) > 0);
        if (type == null || stack.Value == null) return BaseRefused;
        Put("captain_badges", stack.Key, new JsonObject { ["amount"] = Num(stack.Value["amount"]) - 1 });
        long id = Rows("crew").Select(r => Num(r.Key)).DefaultIfEmpty().Max() + 1;
        JsonObject crew = new JsonObject { ["id"] = id, ["type"] = Arg("badge"), ["rarity"] = Num(type["rarity"]), ["level"] = 1, ["xp"] = 0, ["fleet"] = 0, ["is_captain"] = 0,
            ["rolls"] = 1, ["active_ability_upgrade"] = 1 };
        Put("crew", id.ToString(), CrewRoll(crew, type, (int)id));
        reply["new_crew_id"] = id;
        return reply;
    }

    // The crew member's face and name (the captain_images' one at that turn), sizes and abilities as its badge type gives.
    JsonObject CrewRoll(JsonObject crew, JsonNode type, int turn)
    {
        JsonNode face = m_Types["captain_images"].ElementAt(turn % m_Types["captain_images"].Count).Value;
        crew["name"] = face["name"]?.DeepClone();
        crew["image"] = face["id"]?.DeepClone();
        foreach (string column in new[] { "fleet_size_start", "fleet_size_max", "crew_size_start", "crew_size_max", "max_crew", "active_ability", "passive_ability" })
            crew[column] = type[column]?.DeepClone();
        return crew;
    }

    // A new crew member is rolled again from its badge type, with the next face of the captain_images; the re-rolls past
    // the free ones of VIP benefit 17 at the player's VIP level cost level function 6 at their count in credits. Refused
    // (code 0) when the player can't pay.
    JsonObject OnCrewReRoll(JsonObject reply)
    {
        JsonNode crew = Me("crew", Field("crew"));
        if (crew == null) return Error("no such crew");
        if (!ShopSpend(1, RerollPrice("17", 6, Num(crew["rolls"]) - 1))) return BaseRefused;
        int face = m_Types["captain_images"].Select(i => i.Key).ToList().IndexOf(crew["image"]?.ToString()) + 1;
        Put("crew", Field("crew"), CrewRoll(new JsonObject { ["rolls"] = Num(crew["rolls"]) + 1 }, m_Types["captain_badges"][crew["type"].ToString()], face));
        return reply;
    }
}

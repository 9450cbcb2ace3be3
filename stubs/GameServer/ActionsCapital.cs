// Stand-in for the game's server, the capital ships' part: building one in the alliance shipyard (begun for platinum,
// boosted by alliance members, rushed or claimed), fusing its hull to the next rarity, fitting its weapons, plating and
// abilities, its place in a fleet, discarding it or its parts, and the prestige of ships.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // A level function's value at x.
    double LevelFunc(int id, double x = 0) => BaseFormula.Value(m_Types["level_functions"][id.ToString()]["level_func"].ToString(), x);

    // Seconds left of the user's build: level function 83 after its start, less level function 84 for each booster.
    long BuildLeft(string user)
    {
        JsonNode row = m_Objects["user|" + user]["users"][""];
        string boosts = row["cs_boosts"]?.ToString() ?? "";
        long count = boosts == "" || boosts == "0" ? 0 : boosts.Split(',').Length;
        return Math.Max(0, Num(row["cs_start"]) + (long)LevelFunc(83) - (long)LevelFunc(84) * count - Now);
    }

    long Building => Num(Me("users", "")["cs_start"]);

    // A member with no build running and the platinum of level function 82 begins one; code 0 otherwise.
    JsonObject OnCapitalShipBuildStart(JsonObject reply)
    {
        if (MyAlliance == null || Building > 0 || !ShopSpend(49, (long)LevelFunc(82))) return BaseRefused;
        Put("users", "", new JsonObject { ["cs_start"] = Now, ["cs_boosts"] = "" });
        return reply;
    }

    // Another member of the alliance whose build runs takes one boost from the player, once.
    JsonObject OnCapitalShipBuildBoost(JsonObject reply)
    {
        string target = Field("target");
        JsonNode row = target != m_Me && Ally(MyAlliance)?["members"]?[target ?? ""] != null ? m_Objects["user|" + target]["users"][""] : null;
        string boosts = row?["cs_boosts"]?.ToString() ?? "";
        if (row == null || Num(row["cs_start"]) == 0 || BuildLeft(target) == 0 || boosts.Split(',').Contains(m_Me)) return BaseRefused;
        Put("users", "", new JsonObject { ["cs_boosts"] = boosts == "" || boosts == "0" ? m_Me : boosts + "," + m_Me }, target);
        return reply;
    }

    // A build whose time has run out gives its capital ship.
    JsonObject OnCapitalShipBuildFinish(JsonObject reply) => Building == 0 || BuildLeft(m_Me) > 0 ? BaseRefused : Deliver(reply);

    // A running build finishes at once for the skip of its time left.
    JsonObject OnCapitalShipBuildSkip(JsonObject reply) => Building == 0 || !ShopSpend(1, SkipCost(BuildLeft(m_Me))) ? BaseRefused : Deliver(reply);

    // A new capital ship of the first rarity at level 1; the build is over.
    JsonObject Deliver(JsonObject reply)
    {
        long id = Rows("capital_ships").Select(r => Num(r.Key)).DefaultIfEmpty().Max() + 1;
        Put("capital_ships", id.ToString(), new JsonObject { ["id"] = id, ["rarity"] = 1, ["level"] = 1, ["xp"] = 0, ["fuses"] = 0, ["skin"] = 0, ["destroy_time"] = 0 });
        Put("users", "", new JsonObject { ["cs_start"] = 0, ["cs_boosts"] = "" });
        return reply;
    }

    // A capital ship in a fleet's host slot has a join row (capital_ship_joins, keyed by the ship), gone when it leaves.
    void Join(string table, string craft, long fleet)
    {
        if (table != "capital_ships") return;
        if (fleet > 0) Put("capital_ship_joins", craft, new JsonObject { ["id"] = Num(craft), ["capital_ship"] = Num(craft), ["fleet"] = fleet });
        else if (Rows("capital_ship_joins").Any(j => j.Key == craft)) Remove("capital_ship_joins", craft);
    }

    void Remove(string set, string key)
    {
        m_Objects["user|" + m_Me][set].AsObject().Remove(key);
        m_Changes.Add(Change("user", m_Me, set, key, null));
    }

    // The rarity's column of slots for each kind of part.
    static readonly Dictionary<string, string> s_Slots = new Dictionary<string, string> {
        ["capital_ship_weapons"] = "weapon_slots", ["capital_ship_plating"] = "plating_slots", ["capital_ship_passives"] = "passive_slots",
        ["capital_ship_active"] = "active_slots", ["capital_ship_defense"] = "defense_slots" };

    // A free part goes onto the capital ship while its rarity has a slot of that kind left; code 0 otherwise.
    JsonObject OnCapitalItemAdd(JsonObject reply)
    {
        string table = Field("table"), ship = Field("capital_ship");
        JsonNode item = s_Slots.ContainsKey(table ?? "") ? Me(table, Field("item")) : null, row = Me("capital_ships", ship);
        if (item == null || row == null) return Error("no such part or ship");
        long slots = Num(m_Types["capital_ship_rarities"][Num(row["rarity"]).ToString()][s_Slots[table]]);
        if (Num(item["host"]) != 0 || Rows(table).Count(r => Num(r.Value["host"]) == Num(ship)) >= slots) return BaseRefused;
        Put(table, Field("item"), new JsonObject { ["host"] = Num(ship) });
        return reply;
    }

    JsonObject OnCapitalItemRemove(JsonObject reply)
    {
        string table = Field("table");
        JsonNode item = s_Slots.ContainsKey(table ?? "") ? Me(table, Field("item")) : null;
        if (item == null || Num(item["host"]) != Arg("capital_ship")) return Error("no such part on the ship");
        Put(table, Field("item"), new JsonObject { ["host"] = 0 });
        return reply;
    }

    // A free capital ship (in no fleet) or free part is thrown away; its parts come off it. The request names the item
    // by its id alone, so an id that more than one free item holds is refused (code 0).
    JsonObject OnCapitalItemDiscard(JsonObject reply)
    {
        string key = Field("item");
        List<string> tables = new[] { "capital_ships" }.Concat(s_Slots.Keys).Where(t => Me(t, key) is JsonNode row
            && (t == "capital_ships" ? Me("capital_ship_joins", key) == null : Num(row["host"]) == 0)).ToList();
        if (tables.Count == 0) return Error("no such item");
        if (tables.Count > 1) return BaseRefused;
        Remove(tables[0], key);
        foreach (string table in tables[0] == "capital_ships" ? s_Slots.Keys : Enumerable.Empty<string>())
            foreach (KeyValuePair<string, JsonNode> part in Rows(table).Where(p => Num(p.Value["host"]) == Num(key)).ToList())
                Put(table, part.Key, new JsonObject { ["host"] = 0 });
        return reply;
    }

    // The level functions naming the currency that upgrades each kind of part.
    static readonly Dictionary<string, int> s_UpgradeCurrency = new Dictionary<string, int> {
        ["capital_ship_active"] = 95, ["capital_ship_passives"] = 96, ["capital_ship_defense"] = 97, ["capital_ship_weapons"] = 98, ["capital_ship_plating"] = 99 };

    // A part's upgrade raised by increments, each level paid at its type's upgrade_cost_func (floored); code 0 past its
    // max_upgrade or short of the currency.
    JsonObject CapitalPartUpgrade(JsonObject reply)
    {
        string table = Field("table");
        JsonNode item = Me(table, Field("target"));
        if (item == null) return Error("no such part");
        JsonNode type = m_Types[table][item["type"].ToString()];
        long level = Num(item["upgrade"]), to = level + Arg("increments"), cost = 0, currency = (long)LevelFunc(s_UpgradeCurrency[table]);
        for (long l = level + 1; l <= to; l++) cost += (long)Math.Floor(BaseFormula.Value(type["upgrade_cost_func"].ToString(), l));
        if (to <= level || to > Num(type["max_upgrade"]) || !ShopSpend(currency, cost)) return BaseRefused;
        Put(table, Field("target"), new JsonObject { ["upgrade"] = to });
        return reply;
    }

    // One fuse of the fuse_cost in the fuse_currency of the next rarity; the sixth raises the ship to it ("upgraded" 1).
    JsonObject OnCapitalShipRarityFuse(JsonObject reply)
    {
        JsonNode ship = Me("capital_ships", Field("capital_ship")), next = ship == null ? null : m_Types["capital_ship_rarities"][(Num(ship["rarity"]) + 1).ToString()];
        if (next == null || !ShopSpend(Num(next["fuse_currency"]), Num(next["fuse_cost"]))) return BaseRefused;
        long fuses = Num(ship["fuses"]) + 1;
        reply["upgraded"] = fuses >= 6 ? 1 : 0;
        Put("capital_ships", Field("capital_ship"), fuses >= 6 ? new JsonObject { ["rarity"] = Num(next["rarity"]), ["fuses"] = 0 } : new JsonObject { ["fuses"] = fuses });
        return reply;
    }

    // Burns the items ("table:id", schematics as "currencies:type") into the capital ship: each gives its rarity's xp_value,
    // times an XP card's mult or, for a free part, level function 111. The level is the highest whose level function 56
    // the xp reaches, up to level function 60.
    JsonObject OnCapitalUpgradeLevel(JsonObject reply)
    {
        JsonNode ship = Me("capital_ships", Field("item"));
        if (ship == null) return Error("no such capital ship");
        long xp = Num(ship["xp"]);
        foreach (string[] part in JsonNode.Parse(Field("burn") ?? "[]").AsArray().Select(b => ((string)b).Split(':')))
        {
            string set = part[0], key = part[1];
            JsonNode row = Me(set, key);
            if (set == "xp_cards" || set == "currencies")
            {
                JsonNode type = set == "xp_cards" ? m_Types["xp_cards"][row?["type"]?.ToString() ?? ""] : m_Types["schematics"].Select(t => t.Value).FirstOrDefault(t => Num(t["currency"]) == Num(key));
                if (type == null || Num(row?["amount"]) < 1) return Error("no such item to burn");
                Put(set, key, new JsonObject { ["amount"] = Num(row["amount"]) - 1 });
                xp += BurnXp(set, type);
                continue;
            }
            if (row == null || !s_Slots.ContainsKey(set) || Num(row["host"]) != 0) return Error("no such item to burn");
            xp += (long)(Num(m_Types["rarities"][Num(m_Types[set][row["type"].ToString()]["rarity"]).ToString()]["xp_value"]) * LevelFunc(111));
            Remove(set, key);
        }
        long level = Math.Max(1, Num(ship["level"]));
        level = LevelUp(56, level, LevelFunc(60), xp);
        Put("capital_ships", Field("item"), new JsonObject { ["xp"] = xp, ["level"] = level });
        return reply;
    }

    // A prestige combines two free ships of one type, level and prestige level for a prestige token: the second is
    // gone, the first prestiges for level function 85's seconds ("prestige_ship" names it).
    JsonObject OnStartPrestige(JsonObject reply)
    {
        JsonNode ship = Me("ships", Field("ship")), other = Me("ships", Field("sacrifice"));
        if (ship == null || other == null || ship == other || Rows("ships").Any(s => Num(s.Value["prestige_time"]) > 0)
            || new[] { "type", "level", "prestige_level", "fleet", "host_ship" }.Any(c => Num(ship[c]) != Num(other[c])) || Num(ship["fleet"]) + Num(ship["host_ship"]) != 0
            || !ShopSpend(44, 1)) return BaseRefused;
        Remove("ships", Field("sacrifice"));
        Put("ships", Field("ship"), new JsonObject { ["prestige_time"] = Now + (long)LevelFunc(85) });
        reply["prestige_ship"] = Arg("ship");
        return reply;
    }

    // A running prestige ends at once for the skip of its time left.
    JsonObject OnSkipPrestige(JsonObject reply)
    {
        long end = Num(Me("ships", Field("ship"))?["prestige_time"]);
        if (end == 0 || !ShopSpend(1, SkipCost(end - Now))) return BaseRefused;
        Put("ships", Field("ship"), new JsonObject { ["prestige_time"] = Now });
        return reply;
    }

    // A prestige whose time is over raises the ship's prestige level.
    JsonObject OnClaimPrestige(JsonObject reply)
    {
        JsonNode ship = Me("ships", Field("ship"));
        long end = Num(ship?["prestige_time"]);
        if (end == 0 || end > Now) return BaseRefused;
        Put("ships", Field("ship"), new JsonObject { ["prestige_time"] = 0, ["prestige_level"] = Num(ship["prestige_level"]) + 1 });
        return reply;
    }
}

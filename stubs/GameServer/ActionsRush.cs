// Stand-in for the game's server, the rush's part: a rush sector's begin (its loot table) and end (the loot and XP
// collected), the repair of ships lost in battle (its sync and the paid skip) and the auto-burn targets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // The rush each player has begun: its hash and sector.
    readonly Dictionary<string, (string hash, string sector)> m_Rushes = new Dictionary<string, (string, string)>();

    // The entries of the sector's attack group that spawn crafts, and the crafts each spawns (ticks times count).
    IEnumerable<JsonNode> RushWaves(string sector) => JsonNode.Parse((string)m_Types["sectors2"][sector]["attack_group"]).AsArray().Where(e => e["rowSet"] != null);
    static long Crafts(JsonNode wave) => Math.Max(1, Num(wave["ticks"])) * (wave["count"] == null ? 1 : Num(wave["count"]));

    IEnumerable<JsonNode> LootTable(string sector) => m_Types["loot_tables"].Select(r => r.Value).Where(r => r["sector"].ToString() == sector);

    // A rush is fought on a sector of type rush: the users its waves come from are sent, and its loot table (the sector's
    // loot_tables rows, each with the number of enemies of its drop trigger, a row set, that the waves spawn) as text.
    JsonObject OnRushBegin(JsonObject reply)
    {
        string sector = Field("sector") ?? "";
        if ((string)m_Types["sectors2"][sector]?["type"] != "rush") return Error("no such rush");
        foreach (string user in RushWaves(sector).Select(w => w["user"].ToString()).Distinct()) SendAll("user", user);
        JsonArray loot = new JsonArray();
        foreach (JsonNode row in LootTable(sector))
        {
            JsonObject drop = row.DeepClone().AsObject();
            drop["enemy_count"] = RushWaves(sector).Where(w => (string)w["rowSet"] == (string)row["drop_trigger"]).Sum(Crafts);
            loot.Add(drop);
        }
        string hash = Guid.NewGuid().ToString("N");
        m_Rushes[m_Me] = (hash, sector);
        reply["hash"] = hash;
        reply["loot"] = loot.ToJsonString();
        return reply;
    }

    // Ends the begun rush with what the player collected: currencies and items (stacks of their type), each at most what
    // the loot table holds, and the XP each ship earned (its level the highest that level function 1 gives its xp, up to
    // its max level). Killing every enemy of the waves wins the sector (3 stars) and its first-time prize, the chest.
    JsonObject OnRushEnd(JsonObject reply)
    {
        if (!m_Rushes.TryGetValue(m_Me, out var rush) || rush.hash != Field("hash")) return Error("no such rush");
        m_Rushes.Remove(m_Me);
        JsonObject data = JsonNode.Parse(Field("data") ?? "{}").AsObject();
        foreach (JsonNode item in JsonNode.Parse((string)data["items"] ?? "[]").AsArray())
        {
            string set = (string)item["type"], type = item["subtype"].ToString();
            long most = LootTable(rush.sector).Sum(r => set == "currency"
                ? (string)r["drop_type"] == "currency" && r["drop_subtype"].ToString() == type ? Num(r["drop_count"]) * Num(r["drop_value"]) : 0
                : (string)r["drop_type"] == "item" && (string)r["drop_subtype"] == set && r["drop_value"].ToString() == type ? Num(r["drop_count"]) : 0);
            long amount = Math.Min(most, Num(item["amount"]));
            if (amount <= 0) continue;
            if (set == "currency")
            {
                ShopAdd(Num(type), amount);
                continue;
            }
            var stack = Rows(set).FirstOrDefault(r => r.Value["type"].ToString() == type);
            string key = stack.Key ?? (Rows(set).Select(r => Num(r.Key)).DefaultIfEmpty().Max() + 1).ToString();
            JsonObject row = new JsonObject { ["id"] = Num(key), ["type"] = Num(type), ["amount"] = Num(stack.Value?["amount"]) + amount };
            if (stack.Key == null) foreach (string column in new[] { "rarity", "flat" }) row[column] = m_Types[set][type][column]?.DeepClone();
            Put(set, key, row);
        }
        foreach (JsonNode earned in JsonNode.Parse((string)data["xp"] ?? "[]").AsArray().Where(e => (string)e["rowSet"] == "ships"))
        {
            JsonNode ship = Me("ships", earned["rowId"].ToString());
            if (ship == null) continue;
            long xp = Num(ship["xp"]) + Num(earned["xp"]), level = LevelUp(1, Math.Max(1, Num(ship["level"])), Num(ship["max_level"]), xp);
            Put("ships", earned["rowId"].ToString(), new JsonObject { ["xp"] = xp, ["level"] = level });
        }
        long kills = JsonNode.Parse((string)data["kills"] ?? "{}").AsObject().SelectMany(s => s.Value.AsObject()).Sum(k => Num(k.Value));
        if (kills >= RushWaves(rush.sector).Sum(Crafts))
            Put("sectors", rush.sector, new JsonObject { ["type"] = Num(rush.sector), ["most_stars"] = 3, ["first_time_prize"] = 1 });
        return reply;
    }

    // The seconds left of a lost ship's repair: level function 4 of its level from its destroy time.
    long RepairLeft(JsonNode ship) => Num(ship["destroy_time"]) == 0 ? 0
        : (long)LevelFunc(4, Num(ship["level"])) - (Now - Num(ship["destroy_time"]));

    // Ships whose repair time has passed are repaired, and fleets none of whose ships still waits.
    JsonObject OnRepairSync2(JsonObject reply)
    {
        foreach (KeyValuePair<string, JsonNode> ship in Rows("ships").Where(s => Num(s.Value["destroy_time"]) > 0 && RepairLeft(s.Value) <= 0).ToList())
            Put("ships", ship.Key, new JsonObject { ["destroy_time"] = 0 });
        foreach (KeyValuePair<string, JsonNode> fleet in Rows("fleets").Where(f => Num(f.Value["destroy_time"]) > 0).ToList())
            if (!Rows("ships").Any(s => Num(s.Value["fleet"]) == Num(fleet.Value["id"]) && Num(s.Value["destroy_time"]) > 0))
                Put("fleets", fleet.Key, new JsonObject { ["destroy_time"] = 0 });
        return reply;
    }

    // Repairs the fleet's ships now for the skip cost (level function 2) of the longest repair left, in credits; free
    // within the VIP's free time (VIP benefit 1 of the VIP level) while the VIP lasts. Short of credits it is refused.
    JsonObject OnFleetRepairSkip2(JsonObject reply)
    {
        if (Me("fleets", Field("fleet_id")) == null) return Error("no such fleet");
        var ships = Rows("ships").Where(s => Num(s.Value["fleet"]) == Arg("fleet_id") && Num(s.Value["destroy_time"]) > 0).ToList();
        long left = ships.Select(s => RepairLeft(s.Value)).DefaultIfEmpty().Max(), vip = Math.Max(1, Num(Me("users", "")["vip"]));
        long free = Num(Me("users", "")["vip_until"]) > Now ? (long)BaseFormula.Value(m_Types["vip_benefits"]["1"]["impact_func1"].ToString(), vip) : 0;
        long cost = left <= free ? 0 : (long)Math.Ceiling(LevelFunc(2, left));
        long credits = Num(Me("currencies", "1")?["amount"]);
        if (credits < cost) return BaseRefused;
        if (cost > 0) Put("currencies", "1", new JsonObject { ["type"] = 1, ["amount"] = credits - cost });
        foreach (KeyValuePair<string, JsonNode> ship in ships) Put("ships", ship.Key, new JsonObject { ["destroy_time"] = 0 });
        Put("fleets", Field("fleet_id"), new JsonObject { ["destroy_time"] = 0 });
        return reply;
    }

    // The ship or crew member that the items burned go into (id 0: none), flagged ab; one at most of each.
    JsonObject OnSetABTarget(JsonObject reply)
    {
        string table = Field("table");
        if ((table != "ships" && table != "crew") || (Arg("id") != 0 && Me(table, Field("id")) == null)) return Error("no such target");
        foreach (KeyValuePair<string, JsonNode> row in Rows(table).Where(r => Num(r.Value["ab"]) == 1).ToList()) Put(table, row.Key, new JsonObject { ["ab"] = 0 });
        if (Arg("id") != 0) Put(table, Field("id"), new JsonObject { ["ab"] = 1 });
        return reply;
    }
}

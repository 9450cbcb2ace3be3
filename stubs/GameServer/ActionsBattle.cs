// Stand-in for the game's server: the battle actions (sector battles and raids), their begin and summary, and the prizes
// of prize sectors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // The battle each player has begun: its hash, mode, sector and opponent.
    readonly Dictionary<string, (string hash, string mode, string sector, string opponent)> m_Battles = new Dictionary<string, (string, string, string, string)>();

    // A sector battle is fought against the sector's target user, its waves the fleets of its attack group; a raid
    // against the other player whose fleet's power is nearest the attacking fleet's, its ships hiding currencies 5
    // (o) and 6 (p) by their level. The opponent's rows come as changes.
    JsonObject OnBattleBegin(JsonObject reply)
    {
        JsonNode fleet = Me("fleets", Field("fleet_id")) ?? LentFleet(Field("fleet_id")), sector = m_Types["sectors2"][Field("sector") ?? ""];
        if (fleet == null) return Error("no such fleet");
        string mode = Field("mode"), opponent;
        if (mode == "baseraid" || mode == "planetraid") return RaidBegin(reply, mode);
        long opponentFleet = 0;
        JsonObject res = new JsonObject();
        if (mode == "advancedbattle")
        {
            if (sector == null) return Error("no such sector");
            opponent = sector["target_id"].ToString();
            opponentFleet = Num(JsonNode.Parse((string)sector["attack_group"])[0][0]);
        }
        else
        {
            HashSet<string> npcs = m_Types["sectors2"].Select(s => s.Value["target_id"]?.ToString()).ToHashSet();
            var found = m_Objects.Where(o => o.Key.StartsWith("user|") && o.Key != "user|" + m_Me && !npcs.Contains(o.Key.Substring(5)))
                .SelectMany(o => (o.Value["fleets"]?.AsObject() ?? new JsonObject()).Select(f => (user: o.Key.Substring(5), fleet: f.Value)))
                .Where(f => ShipsOf(f.user, Num(f.fleet["id"])).Any())
                .OrderBy(f => Math.Abs(Num(f.fleet["power"]) - Num(fleet["power"]))).FirstOrDefault();
            if (found.user == null) return Error("no opponent");
            opponent = found.user;
            opponentFleet = Num(found.fleet["id"]);
            foreach (JsonNode ship in ShipsOf(opponent, opponentFleet))
                res[ship["id"].ToString()] = new JsonObject { ["o"] = 5 * Num(ship["level"]), ["p"] = 2 * Num(ship["level"]) };
        }
        SendAll("user", opponent);
        string hash = Guid.NewGuid().ToString("N");
        m_Battles[m_Me] = (hash, mode, Field("sector") ?? "0", opponent);
        reply["battle_hash"] = hash;
        reply["opponent"] = opponent;
        reply["fleet"] = opponentFleet;
        reply["res"] = res.ToJsonString();
        reply["csres"] = "{}";
        return reply;
    }

    // The host ships of that user's fleet.
    IEnumerable<JsonNode> ShipsOf(string user, long fleet) => (m_Objects["user|" + user]["ships"]?.AsObject() ?? new JsonObject())
        .Select(s => s.Value).Where(s => Num(s["fleet"]) == fleet && Num(s["host_ship"]) == 0);

    // Records the begun battle's result: a sector's best stars (and the lowest fleet power that won it), its reward
    // scaled by the stars and its first-time drop; a raid's stolen currencies. The loot is added to the player's currencies,
    // and a win's points to the joined ladders of its mode.
    JsonObject OnBattleSummary(JsonObject reply)
    {
        if (!m_Battles.TryGetValue(m_Me, out var battle) || battle.hash != Field("hash")) return Error("no such battle");
        m_Battles.Remove(m_Me);
        long stars = Math.Clamp(Arg("stars"), 0, 3);
        JsonObject data = JsonNode.Parse(Field("data") ?? "{}").AsObject(), loot = new JsonObject();
        if (battle.mode == "baseraid" || battle.mode == "planetraid") RaidSummary(battle.mode, battle.opponent, stars, data, loot);
        else if (battle.mode == "advancedbattle")
        {
            JsonNode row = Me("sectors", battle.sector);
            long fp = Num(data["fp"]), best = Num(row?["fp_best"]);
            Put("sectors", battle.sector, new JsonObject { ["type"] = Num(battle.sector), ["most_stars"] = Math.Max(stars, Num(row?["most_stars"])),
                ["fp_best"] = stars > 0 && (best == 0 || fp < best) ? fp : best });
            foreach (KeyValuePair<string, JsonNode> reward in JsonNode.Parse((string)m_Types["sectors2"][battle.sector]["reward"] ?? "{}").AsObject())
                loot[reward.Key] = Num(reward.Value) * stars / 3;
            // The first win of a sector gives its first-time drop, once.
            if (stars > 0 && Num(row?["first_time_prize"]) == 0 && m_Types["sectors2"][battle.sector]["first_time_drop"] is JsonNode prize)
            {
                Put("sectors", battle.sector, new JsonObject { ["first_time_prize"] = 1 });
                reply["first_time_drop"] = 1;
                reply["drops"] = ShopGrant(prize);
            }
        }
        else if (data["res"] != null)
            foreach (KeyValuePair<string, JsonNode> stolen in JsonNode.Parse((string)data["res"]).AsObject())
                loot[stolen.Key] = Num(stolen.Value);
        foreach (KeyValuePair<string, JsonNode> currency in loot.Where(c => Num(c.Value) > 0)) ShopAdd(Num(currency.Key), Num(currency.Value));
        reply["stars"] = stars;
        reply["percent"] = double.Parse(Field("percent") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
        LadderPoints(reply, battle.mode, stars, (double)reply["percent"]);
        reply["loot"] = loot;
        reply["drops"] ??= new JsonArray();
        return reply;
    }

    // A prize sector gives the payout of its drop set (target_id) once; its row then counts it done.
    JsonObject OnSectorPrizeClaim(JsonObject reply)
    {
        JsonNode sector = m_Types["sectors2"][Field("sector") ?? ""];
        if ((string)sector?["type"] != "prize") return Error("no such prize sector");
        if (Num(Me("sectors", Field("sector"))?["most_stars"]) > 0) return BaseRefused;
        Put("sectors", Field("sector"), new JsonObject { ["type"] = Arg("sector"), ["most_stars"] = 1 });
        reply["drops"] = ShopGrant(m_Types["drop_sets"][sector["target_id"].ToString()]["payout"]);
        return reply;
    }

    // Each sector's record: the player who beat it with the lowest fleet power (fp_best of the players' sectors rows),
    // with the name of their alliance.
    JsonObject OnSectorRecords(JsonObject reply)
    {
        JsonObject records = new JsonObject();
        foreach (var best in m_Objects.Where(o => o.Key.StartsWith("user|"))
            .SelectMany(o => (o.Value["sectors"]?.AsObject() ?? new JsonObject()).Select(r => (user: o.Value, sector: r.Key, fp: Num(r.Value["fp_best"]))))
            .Where(r => r.fp > 0).GroupBy(r => r.sector).Select(g => g.OrderBy(r => r.fp).First()))
        {
            JsonNode user = best.user["users"]?[""];
            string alliance = user?["alliance"]?.ToString() ?? "0";
            records[best.sector] = new JsonObject { ["who"] = user?["name"]?.ToString(), ["fp"] = best.fp,
                ["alliance"] = m_Objects.TryGetValue("alliance|" + alliance, out JsonObject a) ? a["alliances"]?[""]?["name"]?.ToString() : "" };
        }
        reply["data"] = records;
        return reply;
    }

    // A ship lost in battle waits for its repair from now.
    JsonObject OnShipDestroyed(JsonObject reply)
    {
        if (Me("ships", Field("ship")) == null) return Error("no such ship");
        Put("ships", Field("ship"), new JsonObject { ["destroy_time"] = Now });
        return reply;
    }

    // A raid spends one of the day's chances (currency 8).
    JsonObject OnUseFleetRaidChance(JsonObject reply)
    {
        if (!ShopSpend(8, 1)) return BaseRefused;
        return reply;
    }
}

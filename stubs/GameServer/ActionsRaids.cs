// Stand-in for the game's server: base and planet raids (begun and summed up through BattleBegin/BattleSummary), the
// planets' targets, the extraction of a planet's resources by the player's extractors (modules of type 6), and the
// nanobots that a base's defense earns against raiders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // A base raid is fought against the other player (not a sector's target) whose base (the sum of its modules'
    // levels) is nearest the player's, another one than the base just offered (the raid's "next"), its rows sent as
    // changes; a planet raid against the planet's fleet that the player's planetary rows hold.
    JsonObject RaidBegin(JsonObject reply, string mode)
    {
        string opponent = "-92";
        if (mode == "baseraid")
        {
            HashSet<string> npcs = m_Types["sectors2"].Select(s => s.Value["target_id"]?.ToString()).ToHashSet();
            long mine = BaseLevel(m_Objects["user|" + m_Me]);
            string offered = m_Battles.TryGetValue(m_Me, out var last) ? "user|" + last.opponent : null;
            opponent = m_Objects.Where(o => o.Key.StartsWith("user|") && o.Key != "user|" + m_Me && !npcs.Contains(o.Key.Substring(5)) && BaseLevel(o.Value) > 0)
                .OrderBy(o => o.Key == offered).ThenBy(o => Math.Abs(BaseLevel(o.Value) - mine)).Select(o => o.Key.Substring(5)).FirstOrDefault();
            if (opponent == null) return Error("no opponent");
            SendAll("user", opponent);
        }
        else if (!Rows("planetary").Any()) return Error("no planets");
        string hash = Guid.NewGuid().ToString("N");
        m_Battles[m_Me] = (hash, mode, "0", opponent);
        reply["battle_hash"] = hash;
        reply["opponent"] = opponent;
        return reply;
    }

    static long BaseLevel(JsonObject user) => user["modules"]?.AsObject().Sum(m => Num(m.Value["upgrade"])) ?? 0;

    // A base raid's loot is what was stolen from each module (data.res, {module: {currency: amount}}), taken from the
    // defender's stores; the defender's nanobots row counts the raid as lost (any star) or won, the raider's ships
    // destroyed and the carbon lost. A planet raid of 3 stars leaves that planet's resources (data.which) to extract.
    // OnBattleSummary adds the loot and answers.
    void RaidSummary(string mode, string opponent, long stars, JsonObject data, JsonObject loot)
    {
        if (mode == "baseraid")
        {
            JsonObject defender = m_Objects["user|" + opponent];
            foreach (KeyValuePair<string, JsonNode> module in JsonNode.Parse((string)data["res"] ?? "{}").AsObject())
                foreach (KeyValuePair<string, JsonNode> stolen in module.Value.AsObject())
                {
                    loot[stolen.Key] = Num(loot[stolen.Key]) + Num(stolen.Value);
                    JsonNode row = defender["modules"]?[module.Key];
                    if (row != null) Put("modules", module.Key, new JsonObject { ["currency_stored"] = Math.Max(0, Num(row["currency_stored"]) - Num(stolen.Value)) }, opponent);
                }
            JsonNode bots = defender["nanobots"]?["1"];
            if (bots != null)
                Put("nanobots", "1", new JsonObject { [stars > 0 ? "losses" : "wins"] = Num(bots[stars > 0 ? "losses" : "wins"]) + 1,
                    ["ships"] = Num(bots["ships"]) + ((string)data["ships"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Length,
                    ["carbon"] = Num(bots["carbon"]) + Num(loot["2"]) }, opponent);
        }
        else if (stars >= 3)
            Put("extractor", "1", new JsonObject { ["id"] = 1, ["payout_ml"] = Me("planetary", data["which"]?.ToString())?["res"]?.DeepClone() });
    }

    // The planets in reach (data/planets.json: each one's fleet and resources), rows 1.. of the player's planetary set.
    JsonObject OnPlanetaryUpdate(JsonObject reply)
    {
        int i = 0;
        foreach (JsonNode planet in JsonNode.Parse(File.ReadAllText(Path.Combine(m_Data, "planets.json"))).AsArray())
            Put("planetary", (++i).ToString(), new JsonObject { ["id"] = i, ["fleet"] = planet["fleet"].ToJsonString(), ["res"] = planet["res"].ToJsonString() });
        Put("users", "", new JsonObject { ["planetary_time"] = Now });
        return reply;
    }

    // An idle extractor takes the won planet's resources (the extractor row) and extracts them from now.
    JsonObject OnExtractionBegin(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module")), won = Me("extractor", "1");
        if (module == null || Num(module["type"]) != 6) return Error("no such extractor");
        if (won == null || Num(module["ex_time_start"]) > 0 || Num(module["cons_start"]) > 0) return BaseRefused;
        Put("modules", Field("module"), new JsonObject { ["ex_time_start"] = Now, ["ex_payout_ml"] = won["payout_ml"]?.DeepClone() });
        Remove("extractor", "1");
        return reply;
    }

    // The won resources at once, for the skip cost (in credits) of their time at the fastest extractor.
    JsonObject OnExtractionInstant(JsonObject reply)
    {
        JsonNode won = Me("extractor", "1");
        if (won == null) return BaseRefused;
        long total = Payout(won["payout_ml"]).Sum(c => Num(c.Value));
        double rate = Rows("modules").Where(m => Num(m.Value["type"]) == 6).Select(m => Rate(m.Value)).DefaultIfEmpty(0).Max();
        if (rate <= 0 || !BasePay("1", SkipCost((long)(total * 3600 / rate)))) return BaseRefused;
        Grant(won["payout_ml"]);
        Remove("extractor", "1");
        return reply;
    }

    // An extraction finished early, for the skip cost (in credits) of the seconds left; its resources are the player's.
    JsonObject OnExtractionSkip(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null || Num(module["ex_time_start"]) == 0) return BaseRefused;
        return BasePay("1", SkipCost(ExtractionEnd(module) - Now)) ? Extracted(reply) : BaseRefused;
    }

    // A finished extraction's resources go to the player.
    JsonObject OnModulePlanetaryCollect(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null || Num(module["ex_time_start"]) == 0 || ExtractionEnd(module) > Now) return BaseRefused;
        return Extracted(reply);
    }

    JsonObject Extracted(JsonObject reply)
    {
        Grant(Me("modules", Field("module"))["ex_payout_ml"]);
        Put("modules", Field("module"), new JsonObject { ["ex_time_start"] = 0, ["ex_payout_ml"] = "" });
        return reply;
    }

    // An extraction takes its resources' total over the extractor's rate an hour (impact1_func of type 6).
    long ExtractionEnd(JsonNode module) => Num(module["ex_time_start"]) + (long)(Payout(module["ex_payout_ml"]).Sum(c => Num(c.Value)) * 3600 / Rate(module));

    double Rate(JsonNode module) => BaseFormula.Value(m_Types["modules"]["6"]["impact1_func"].ToString(), Num(module["upgrade"]));

    long SkipCost(long seconds) => seconds <= 0 ? 0 : (long)Math.Ceiling(LevelFunc(2, seconds));

    static JsonObject Payout(JsonNode ml) => string.IsNullOrEmpty((string)ml) ? new JsonObject() : JsonNode.Parse((string)ml).AsObject();

    void Grant(JsonNode ml)
    {
        foreach (KeyValuePair<string, JsonNode> c in Payout(ml))
            Put("currencies", c.Key, new JsonObject { ["type"] = Num(c.Key), ["amount"] = Num(Me("currencies", c.Key)?["amount"]) + Num(c.Value) });
    }

    // The raids that the base's defense fought since the last claim: nanobots (currency 10) for each raid won or lost
    // and each raider's ship destroyed (level functions 34, 35, 36), up to the storage of the nanobots' upgrade
    // (level function 37); the counts start again.
    JsonObject OnNanobotsClaim(JsonObject reply)
    {
        JsonNode bots = Me("nanobots", "1");
        if (bots == null) return BaseRefused;
        Func<int, double> lf = id => LevelFunc(id, Num(bots["upgrade"]));
        long has = Num(Me("currencies", "10")?["amount"]);
        long earned = Math.Max(0, Math.Min((long)(Num(bots["wins"]) * lf(34) + Num(bots["losses"]) * lf(35) + Num(bots["ships"]) * lf(36)), (long)lf(37) - has));
        foreach (string count in new[] { "ships", "wins", "losses", "carbon" }) reply[count] = Num(bots[count]);
        reply["bots"] = earned;
        Put("currencies", "10", new JsonObject { ["type"] = 10, ["amount"] = has + earned });
        Put("nanobots", "1", new JsonObject { ["wins"] = 0, ["losses"] = 0, ["ships"] = 0, ["carbon"] = 0 });
        return reply;
    }
}

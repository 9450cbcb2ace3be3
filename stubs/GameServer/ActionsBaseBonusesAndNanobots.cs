// Stand-in for the game's server: the rest of the player's base: the bonus of a module's new level (c_bonus), defense
// modules upgraded with nanobots, the nanobots' storage, the skip of the defense cooldown and the user-wide construction
// tracker.
using System;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // A new level (above 1) of a type with a bonus list waits for its claim.
    void BaseBonus(string module)
    {
        JsonNode row = Me("modules", module);
        if (Num(row["upgrade"]) > 1 && (string)BaseType(row)["bonus"] != "[]") Put("modules", module, new JsonObject { ["c_bonus"] = 1 });
    }

    // The user's construction tracker follows one upgrade (above level 1) at a time: the one it names while it runs, then
    // the running one begun first (0: none). An upgrade ended by a skip or a cancel stays named, due at once
    // (upgrade_module_start 1), until the tracker claims it (ModuleUpgradeComplete).
    void BaseTrack(string ended = null)
    {
        string named = Num(Me("users", "")["upgrade_module_id"]).ToString();
        Func<JsonNode, bool> running = m => m != null && Num(m["cons_start"]) > 0 && Num(m["upgrade"]) > 1;
        if (running(Me("modules", named))) return;
        if (ended == named)
        {
            Put("users", "", new JsonObject { ["upgrade_module_start"] = 1 });
            return;
        }
        JsonNode next = Rows("modules").Select(r => r.Value).Where(running).OrderBy(m => Num(m["cons_start"])).FirstOrDefault();
        Put("users", "", new JsonObject { ["upgrade_module_id"] = Num(next?["id"]), ["upgrade_module_start"] = Num(next?["cons_start"]) });
    }

    // The waiting bonus of the module's level: its type's bonus list, given once.
    JsonObject OnClaimCBonus(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null) return Error("no such module");
        if (Num(module["c_bonus"]) != 1) return BaseRefused;
        Put("modules", Field("module"), new JsonObject { ["c_bonus"] = 0 });
        reply["drops"] = ShopGrant(BaseType(module)["bonus"]);
        return reply;
    }

    // A defense module's next level at once, for level function 42 at that level in nanobots (currency 10).
    JsonObject OnmoduleUpgradeNanobots(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null) return Error("no such module");
        long level = Num(module["upgrade"]) + 1;
        if (Num(BaseType(module)["defense"]) != 1 || Num(module["cons_start"]) > 0 || level > Num(BaseType(module)["max_upgrade"])) return BaseRefused;
        if (!BasePay("10", (long)Math.Floor(LevelFunc(42, level)))) return Error("not enough nanobots");
        Put("modules", Field("module"), new JsonObject { ["upgrade"] = level });
        BaseBonus(Field("module"));
        return reply;
    }

    // The nanobots' storage (level function 37 of its upgrade) a level up, up to level function 41, for level function 38
    // of the new level in credits.
    JsonObject OnNanobotsUpgrade(JsonObject reply)
    {
        JsonNode bots = Me("nanobots", "1");
        long level = Num(bots?["upgrade"]) + 1;
        if (bots == null || level > Num(m_Types["level_functions"]["41"]["level_func"])
            || !BasePay("1", (long)LevelFunc(38, level))) return BaseRefused;
        Put("nanobots", "1", new JsonObject { ["upgrade"] = level });
        return reply;
    }

    // The defense cooldown (defense_cnode minutes from defense_ctime) ends now, for the skip cost of its seconds left.
    JsonObject OnDefenseSkipCooldown(JsonObject reply)
    {
        JsonNode me = Me("users", "");
        long left = Num(me["defense_ctime"]) + Num(me["defense_cnode"]) * 60 - Now;
        if (left <= 0 || !BasePay("1", SkipCost(left))) return BaseRefused;
        Put("users", "", new JsonObject { ["defense_ctime"] = 0 });
        return reply;
    }
}

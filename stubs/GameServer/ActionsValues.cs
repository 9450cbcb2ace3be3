// Stand-in for the game's server, the values that the game only reads: fleet and base power, ladder points, the
// achievements' goals and rewards, the crew's limits and the time of a player's last request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // Seconds left of the request's slot's upgrade: its type's unlock_time at the next upgrade, from its cons_start.
    long SlotLeft()
    {
        JsonNode slot = Me("fleet_slots", SlotKey());
        return (long)Math.Floor(BaseFormula.Value(m_Types["fleet_slots"][Field("slot_type")]["unlock_time"].ToString(), Num(slot["upgrade"]) + 1)) + Num(slot["cons_start"]) - Now;
    }

    // A craft's power: a ship's or interceptor's plating and damage per second at its level (an interceptor's upgrade), as
    // its side panel shows them from its type's plating_func, damage_func and freq_func; a capital ship's is its row's.
    long CraftPower(string table, JsonNode craft)
    {
        if (table == "capital_ships") return Num(craft["power"]);
        JsonNode type = m_Types[table][craft["type"].ToString()];
        long level = Num(craft[table == "interceptors" ? "upgrade" : "level"]);
        return (long)Math.Floor(BaseFormula.Value(type["plating_func"].ToString(), level)
            + BaseFormula.Value(type["damage_func"].ToString(), level) / BaseFormula.Value(type["freq_func"].ToString(), level));
    }

    // The fleet's power becomes the sum of the powers of the crafts in its slots (hosts, escorts and interceptors), each
    // kept on its craft's row too. Without a fleet, that of the request.
    JsonObject Repower(JsonObject reply, long fleet = 0)
    {
        if (reply.ContainsKey("code") || reply.ContainsKey("error")) return reply;
        fleet = fleet == 0 ? Arg("fleet_id") : fleet;
        long power = 0;
        foreach (JsonNode slot in Rows("fleet_slots").Select(s => s.Value).Where(s => Num(s["fleet_id"]) == fleet && Num(s["contains"]) != 0).ToList())
        {
            string table = (string)slot["contains_type"], key = slot["contains"].ToString();
            if (Me(table, key) is not JsonNode craft) continue;
            long craftPower = CraftPower(table, craft);
            if (Num(craft["power"]) != craftPower || craft["power"] == null) Put(table, key, new JsonObject { ["power"] = craftPower });
            power += craftPower;
        }
        string id = fleet.ToString(CultureInfo.InvariantCulture);
        if (Me("fleets", id) is JsonNode row && Num(row["power"]) != power) Put("fleets", id, new JsonObject { ["power"] = power });
        return reply;
    }

    // The fleets whose slots hold that craft are powered anew (after the craft's upgrade).
    void RepowerHolding(string table, string craft)
    {
        foreach (long fleet in Rows("fleet_slots").Select(s => s.Value).Where(s => (string)s["contains_type"] == table && s["contains"]?.ToString() == craft)
            .Select(s => Num(s["fleet_id"])).Distinct().ToList())
            Repower(new JsonObject(), fleet);
    }

    // A base's power: the sum of its modules' plating at their level and, a defense module's, damage per second.
    long BasePower(JsonObject sets) => (sets["modules"]?.AsObject() ?? new JsonObject()).Select(m => m.Value).Sum(module =>
    {
        JsonNode type = BaseType(module);
        long level = Num(module["upgrade"]);
        double freq = BaseFormula.Value(type["freq_func"].ToString(), level);
        return (long)Math.Floor(BaseFormula.Value(type["plating_func"].ToString(), level)
            + (Num(type["defense"]) > 0 && freq > 0 ? BaseFormula.Value(type["impact1_func"].ToString(), level) / freq : 0));
    });

    // A won battle gives each joined ladder whose type (ladder_names, by the ladder's name_id) is the battle's mode the
    // share of the enemy destroyed, in points; the summary shows them.
    void LadderPoints(JsonObject reply, string mode, long stars, double percent)
    {
        long amount = (long)Math.Round(percent * 100);
        var joined = Rows("ladders").Where(l => (string)m_Types["ladder_names"][m_Types["ladders"][l.Key]?["name_id"]?.ToString() ?? ""]?["type"] == mode).ToList();
        if (stars == 0 || amount <= 0 || joined.Count == 0) return;
        foreach (KeyValuePair<string, JsonNode> ladder in joined) Put("ladders", ladder.Key, new JsonObject { ["score"] = Num(ladder.Value["score"]) + amount });
        reply["ladder_points"] = new JsonObject { ["point_type"] = mode, ["amount"] = amount };
    }

    // An achievement is claimed once, when the condition of its target_value over the player's rows reaches its
    // threshold, for its reward; code 0 otherwise.
    JsonObject AchievementClaim(JsonObject reply)
    {
        JsonNode type = m_Types["achievements"][Field("achType") ?? ""];
        if (type == null) return Error("no such achievement");
        if (Num(Me("achievements", Field("achType"))?["claimed"]) == 1 || SocialEval((string)type["target_value"]) < Num(type["threshold"])) return BaseRefused;
        Put("achievements", Field("achType"), new JsonObject { ["type"] = Arg("achType"), ["claimed"] = 1 });
        reply["type"] = Arg("achType");
        reply["drops"] = ShopGrant(type["reward"]);
        return reply;
    }

    // The crew size that a captain allows: from crew_size_start to crew_size_max as its level goes up to level function 20.
    long CrewSize(JsonNode captain) => (long)Math.Round((Num(captain["crew_size_max"]) - Num(captain["crew_size_start"])) * Math.Min(1, Num(captain["level"]) / LevelFunc(20))
        + Num(captain["crew_size_start"]));

    // The crew actions refused: a captain leaving a fleet that has other crew, ships or a capital ship (code -5), and a
    // fleet's crew past its captain's crew size (an error with its reason); null when allowed.
    JsonObject CrewRefused(string action)
    {
        JsonNode crew = Me("crew", Field("crew"));
        long fleet = action == "FleetCrewRemove" ? Num(crew["fleet"]) : Arg("fleet_id");
        var aboard = Rows("crew").Where(c => Num(c.Value["fleet"]) == fleet && c.Key != Field("crew")).Select(c => c.Value).ToList();
        if (action == "FleetCrewRemove")
            return Num(crew["is_captain"]) == 1 && (aboard.Count > 0 || new[] { "ships", "capital_ship_joins" }.Any(set => Rows(set).Any(r => Num(r.Value["fleet"]) == fleet)))
                ? new JsonObject { ["code"] = -5 } : null;
        JsonNode captain = action == "CaptainSwap" || Flag("captain") ? crew : aboard.FirstOrDefault(c => Num(c["is_captain"]) == 1);
        long count = aboard.Count(c => action != "CaptainSwap" || Num(c["is_captain"]) != 1) + 1;
        return captain != null && count > CrewSize(captain) ? Error("crew size reached") : null;
    }

    // The player's row keeps the time of their last request (not sent as a change: the next load of the user has it).
    void Seen()
    {
        if (m_Objects["user|" + m_Me]["users"]?[""] is JsonObject user) user["last_request"] = Now;
    }
}

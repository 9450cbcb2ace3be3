// Stand-in for the game's server: the rift actions, the online friends to invite and the invites, the wave opponents
// (the NPC users of data/rift/<id>.json, sent as changes and kept out of the stored players) and each cleared wave's
// results.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    JsonNode RiftTier(string id) => m_Types["rift_tiers"][id ?? ""];

    // Every NPC user that the tier's waves send ([[user, fleet, delay] ...] a wave), all rows as changes.
    JsonObject OnRiftGetWaveOpponenets(JsonObject reply)
    {
        JsonNode tier = RiftTier(Field("tier"));
        if (tier == null) return Error("no such tier");
        foreach (string npc in JsonNode.Parse((string)tier["wave_data"]).AsArray().SelectMany(w => w.AsArray()).Select(s => s[0].ToString()).Distinct())
            SendRows("user", npc, Fill(Path.Combine(m_Data, "rift", npc + ".json"), npc));
        return reply;
    }

    // A cleared wave gives the tier's wave energy (currency 42) and raises the player's bests; the last wave counts a
    // win of the tier and gives its teased drops.
    JsonObject OnRiftWaveCleared(JsonObject reply)
    {
        JsonNode tier = RiftTier(Field("tier"));
        long wave = Arg("wave"), max = Num(tier?["max_waves"]);
        if (tier == null || wave < 1 || wave > max) return Error("no such wave");
        long energy = (long)Math.Round(Num(tier["wave_energy"]) * double.Parse(tier["wave_energy_mult"].ToString(), CultureInfo.InvariantCulture));
        RiftGive(42, energy);
        JsonNode row = Me("rift_tiers", Field("tier")), me = Me("users", "");
        Put("rift_tiers", Field("tier"), new JsonObject { ["id"] = Arg("tier"), ["best_wave"] = Math.Max(wave, Num(row?["best_wave"])),
            ["wins"] = Num(row?["wins"]) + (wave == max ? 1 : 0) });
        Put("users", "", new JsonObject { ["rift_best_wave"] = Math.Max(wave, Num(me["rift_best_wave"])), ["rift_most_kills"] = Math.Max(Arg("all_kills"), Num(me["rift_most_kills"])) });
        if (wave == max)
        {
            JsonArray drops = new JsonArray();
            foreach (JsonNode drop in JsonNode.Parse((string)tier["drop_teaser"]).AsArray().Where(d => (string)d["type"] == "currency"))
            {
                RiftGive(Num(drop["subtype"]), Num(drop["amount"]));
                drops.Add(new JsonObject { ["type"] = "currency", ["typeid"] = Num(drop["subtype"]), ["amount"] = Num(drop["amount"]), ["rarity"] = 1 });
            }
            reply["drops"] = drops;
        }
        reply["energy"] = energy;
        return reply;
    }

    // The player's friends who are logged in now, as [id, name].
    JsonObject OnOnlineFriends(JsonObject reply)
    {
        reply["list"] = new JsonArray(Rows("friends").Where(f => m_Sessions.ContainsKey(f.Key) && m_Objects.ContainsKey("user|" + f.Key))
            .Select(f => (JsonNode)new JsonArray(f.Key, m_Objects["user|" + f.Key]["users"][""]["name"]?.DeepClone())).ToArray());
        return reply;
    }

    // An invite into the player's rift room is kept with the invited player, as the push that the game reads
    // (User.processPush) carries it; nothing reads it here and no push is sent (the start's push command hands one over).
    JsonObject OnRiftInvite(JsonObject reply)
    {
        if (SocialUser(Field("target")) == null) return Error("no such player");
        Put("rift_invites", m_Me, new JsonObject { ["type"] = "rift", ["from"] = Me("users", "")["name"]?.DeepClone(), ["room"] = Field("room"),
            ["tier"] = Arg("tier"), ["region"] = Arg("region"), ["send_time"] = Now }, Field("target"));
        return reply;
    }

    void RiftGive(long currency, long amount) => Put("currencies", currency.ToString(), new JsonObject { ["type"] = currency, ["amount"] = Num(Me("currencies", currency.ToString())?["amount"]) + amount });
}

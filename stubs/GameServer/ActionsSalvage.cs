// Stand-in for the game's server, the salvage's part: transmuting remnants in the alliance's transmuter, and the chests
// (chest currencies) opened on their timer, skipped or opened at once for keys, and item slots bought when the inventory
// is full.
using System;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    const long Keys = 24;

    // Spends the transmute's "in" currencies for its "out"; refused (code 0) when one is short.
    JsonObject OnTransmute(JsonObject reply)
    {
        JsonNode type = ShopType("transmutes", Field("type"));
        if (type == null) return Error("no such transmute");
        JsonArray cost = JsonNode.Parse((string)type["in"]).AsArray();
        if (cost.Any(c => ShopAmount(Num(c["subtype"])) < Num(c["amount"]))) return BaseRefused;
        foreach (JsonNode c in cost) ShopSpend(Num(c["subtype"]), Num(c["amount"]));
        reply["drops"] = ShopGrant(type["out"]);
        return reply;
    }

    // The chest of that chest currency, and the player's opening of it (start 0 when none).
    JsonNode Chest() => m_Types["chests"].Select(c => c.Value).FirstOrDefault(c => Num(c["currency_id"]) == Arg("type"));
    long ChestStart() => Num(Me("chests", Field("type"))?["start"]);

    // One held chest starts its timer (its duration); one opening already, or none held, is refused (code 0).
    JsonObject OnChestOpenBegin(JsonObject reply)
    {
        if (Chest() == null || ChestStart() > 0 || !ShopSpend(Arg("type"), 1)) return BaseRefused;
        Put("chests", Field("type"), new JsonObject { ["type"] = Arg("type"), ["start"] = Now });
        return reply;
    }

    // A chest whose timer has run out gives its drops.
    JsonObject OnChestOpenCollect(JsonObject reply)
    {
        JsonNode chest = Chest();
        if (chest == null || ChestStart() == 0 || Now - ChestStart() < Num(chest["duration"])) return BaseRefused;
        return ChestOpen(reply, chest, 0);
    }

    // A chest still on its timer opens for the share of its keys that the time left is of its duration, rounded up.
    JsonObject OnChestOpenSkip(JsonObject reply)
    {
        JsonNode chest = Chest();
        long left = chest == null || ChestStart() == 0 ? 0 : Num(chest["duration"]) - (Now - ChestStart());
        if (left <= 0) return BaseRefused;
        return ChestOpen(reply, chest, (long)Math.Ceiling(Num(chest["keys"]) * (double)left / Num(chest["duration"])));
    }

    // A held chest, not opening, opens at once for its keys.
    JsonObject OnChestOpenInstant(JsonObject reply)
    {
        JsonNode chest = Chest();
        if (chest == null || ChestStart() > 0 || ShopAmount(Arg("type")) < 1) return BaseRefused;
        reply = ChestOpen(reply, chest, Num(chest["keys"]));
        if (reply.ContainsKey("drops")) ShopSpend(Arg("type"), 1);
        return reply;
    }

    // Buys count more item slots for credits, each at level function 7 of the extra slots held before it; refused (code 0)
    // when short.
    JsonObject OnItemSlotAdd(JsonObject reply)
    {
        long extra = Num(Me("users", "")["extra_slots"]), cost = 0;
        for (long i = 0; i < Arg("count"); i++) cost += (long)LevelFunc(7, extra + i);
        if (Arg("count") <= 0 || !ShopSpend(1, cost)) return BaseRefused;
        Put("users", "", new JsonObject { ["extra_slots"] = extra + Arg("count") });
        return reply;
    }

    // Pays the keys (refused, code 0, when short) and gives the chest's drops; the chest is no longer opening.
    JsonObject ChestOpen(JsonObject reply, JsonNode chest, long keys)
    {
        if (!ShopSpend(Keys, keys)) return BaseRefused;
        if (ChestStart() > 0) Put("chests", Field("type"), new JsonObject { ["start"] = 0 });
        reply["drops"] = ShopGrant(chest["drops"]);
        return reply;
    }
}

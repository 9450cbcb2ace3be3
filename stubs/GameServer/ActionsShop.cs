// Stand-in for the game's server, the shop's part: purchases with in-game currency, packs, store purchases verified from
// the billing's order (PEIAP), the wheel, sales, VIP and the daily login reward.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // The store orders already granted: a paid order is granted once.
    readonly HashSet<string> m_Orders = new HashSet<string>();
    readonly Random m_ShopRandom = new Random();

    /// <summary>
    /// For tests: merges the columns into a row of that player on the running server, as if the player's data had
    /// changed there (e.g. a day gone by since the last daily claim); the game sees it on its next GetMe.
    /// </summary>
    public static void TestPut(string user, string set, string key, JsonObject columns)
    {
        lock (s_Running)
        {
            JsonObject rows = (s_Running.m_Objects["user|" + user][set] ??= new JsonObject()).AsObject();
            Merge(rows, key, columns);
        }
    }

    static string ShopId(long id) => id.ToString(CultureInfo.InvariantCulture);

    JsonNode ShopType(string table, string id) => id == null ? null : m_Types.GetValueOrDefault(table)?[id];

    long ShopAmount(long currency) => Num(Me("currencies", ShopId(currency))?["amount"]);

    void ShopAdd(long currency, long amount)
    {
        if (amount != 0) Put("currencies", ShopId(currency), new JsonObject { ["type"] = currency, ["amount"] = ShopAmount(currency) + amount });
    }

    // Takes the cost when the player holds it; false, nothing taken, when short (or when there is no price).
    bool ShopSpend(long currency, long cost)
    {
        if (cost < 0 || ShopAmount(currency) < cost) return false;
        ShopAdd(currency, -cost);
        return true;
    }

    static bool ShopOnSale(JsonNode type) => Num(type["sale_start"]) <= Now && Now <= Num(type["sale_end"]);

    // Gives the rewards of a payout list ([{type, subtype, amount}], as JSON text) and returns them as the drops that the
    // game shows: currencies, new ship and interceptor rows, XP cards, titles and skins.
    JsonArray ShopGrant(JsonNode payout)
    {
        JsonArray drops = new JsonArray();
        foreach (JsonNode reward in JsonNode.Parse((string)payout ?? "[]").AsArray())
        {
            string type = (string)reward["type"];
            long subtype = Num(reward["subtype"]), amount = reward["amount"] == null ? 1 : Num(reward["amount"]);
            if (type == "currency")
            {
                ShopAdd(subtype, amount);
                drops.Add(new JsonObject { ["type"] = "currency", ["typeid"] = subtype, ["amount"] = amount });
            }
            else if (type == "ship" || type == "interceptor")
                for (int i = 0; i < amount; i++) drops.Add(ShopCraft(type == "ship" ? "ships" : "interceptors", subtype));
            else if (type == "xpcard")
            {
                JsonNode card = m_Types["xp_cards"][ShopId(subtype)];
                Put("xp_cards", ShopId(subtype), new JsonObject { ["id"] = subtype, ["type"] = subtype, ["amount"] = Num(Me("xp_cards", ShopId(subtype))?["amount"]) + amount,
                    ["rarity"] = Num(card["rarity"]), ["flat"] = card["flat"]?.DeepClone() });
                drops.Add(new JsonObject { ["type"] = "xpcard", ["typeid"] = subtype, ["amount"] = amount });
            }
            else if (type == "titles" || type == "skins")
            {
                if (type == "titles") Put("titles", ShopId(subtype), new JsonObject { ["id"] = subtype, ["type"] = subtype });
                else SettingsSkins(ShopId(subtype), amount);
                drops.Add(new JsonObject { ["type"] = type, ["typeid"] = subtype });
            }
        }
        return drops;
    }

    JsonObject ShopCraft(string table, long type)
    {
        long id = Rows(table).Select(r => Num(r.Value["id"])).DefaultIfEmpty(0).Max() + 1;
        JsonObject row = table == "ships"
            ? new JsonObject { ["id"] = id, ["type"] = type, ["level"] = 1, ["upgrade"] = 0, ["destroy_time"] = 0, ["skin"] = 0, ["ability_upgrade"] = 0, ["prestige_level"] = 0, ["fleet"] = 0, ["host_ship"] = 0 }
            : new JsonObject { ["id"] = id, ["type"] = type, ["level"] = 1, ["upgrade"] = 1, ["host_ship"] = 0, ["fuses"] = 0, ["skin"] = 0 };
        Put(table, ShopId(id), row);
        return new JsonObject { ["type"] = table == "ships" ? "ship" : "int", ["id"] = id };
    }

    // Currencies cost their top_up in credits a unit; ships and interceptors their item_price in carbon.
    JsonObject OnShopBuyItem(JsonObject reply)
    {
        string table = Field("table");
        JsonNode type = ShopType(table, Field("type"));
        bool currency = table == "currencies";
        if (type == null || Num(type[currency ? "in_shop" : "item_price"]) <= 0 || !(currency || table == "ships" || table == "interceptors"))
            return Error("not for sale");
        long amount = Math.Max(1, Arg("amount"));
        if (!(currency ? ShopSpend(1, (long)Math.Ceiling(double.Parse(type["top_up"].ToString(), CultureInfo.InvariantCulture) * amount)) : ShopSpend(2, Num(type["item_price"]))))
            return Error("not enough currency");
        reply["drops"] = currency ? ShopGrant(new JsonArray(new JsonObject { ["type"] = "currency", ["subtype"] = Num(type["id"]), ["amount"] = amount }).ToJsonString())
            : new JsonArray(ShopCraft(table, Num(type["id"])));
        return reply;
    }

    // A currency with a top_up rate bought with credits: the rate a unit, rounded up.
    JsonObject OnTopUp(JsonObject reply)
    {
        JsonNode type = ShopType("currencies", Field("currency"));
        double rate = type == null || Arg("currency") == 1 ? 0 : double.Parse(type["top_up"].ToString(), CultureInfo.InvariantCulture);
        if (rate <= 0 || Arg("amount") <= 0 || !ShopSpend(1, (long)Math.Ceiling(rate * Arg("amount")))) return BaseRefused;
        ShopAdd(Arg("currency"), Arg("amount"));
        return reply;
    }

    // A pack costs its price (its sale price while on sale) in its currency; it gives its payout at once, or one pack of
    // its pack currency and its free packs to open later.
    JsonObject OnPacksBuy(JsonObject reply)
    {
        JsonNode pack = ShopType("packs", Field("type"));
        if (pack == null) return Error("no such pack");
        if (!ShopSpend(Num(pack["currency"]), Num(pack[ShopOnSale(pack) ? "sale_cost" : "cost"]))) return BaseRefused;
        if (pack["payout"] != null) reply["drops"] = ShopGrant(pack["payout"]);
        else ShopAdd(Num(pack["pack"]), 1 + Num(pack["packs_free"]));
        return reply;
    }

    // Opens one held pack of that pack currency: the contents of the pack type that gives it.
    JsonObject OnPackOpen(JsonObject reply)
    {
        JsonNode pack = m_Types["packs"].Select(p => p.Value).FirstOrDefault(p => Num(p["pack"]) == Arg("pack") && p["contents"] != null);
        if (pack == null || !ShopSpend(Arg("pack"), 1)) return BaseRefused;
        reply["drops"] = ShopGrant(pack["contents"]);
        return reply;
    }

    // A Google Play purchase: the billing's order record (its JSON, base64) names the product, its state and the player
    // it was bought for. A purchased order of one of the iap products, made for this player and not granted before, gives
    // the payout of the player's running offer that sells the product, else the product's credits (its sale credits while
    // on sale), VIP points and tactical charge. The signature is not checked (the stand-in holds no store key); nothing
    // without an order record is granted.
    JsonObject OnPEIAP(JsonObject reply)
    {
        if (Field("provider") != "googlePlay") return Error("purchase not verifiable");
        JsonNode order = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Field("json") ?? "")));
        JsonNode iap = m_Types["iap"].Select(r => r.Value).FirstOrDefault(r => (string)r["google_play"] == (string)order["productId"]);
        if (iap == null || Num(order["purchaseState"]) != 0 || (string)order["developerPayload"] != m_Me || !m_Orders.Add((string)order["orderId"] ?? ""))
            return Error("purchase not verified");
        reply["iapTypeId"] = Num(iap["id"]);
        string offer = Rows("sales_assigned").Select(s => s.Key).ToList().FirstOrDefault(s => Num(ShopType("sales_assigned", s)?["iap"]) == Num(iap["id"]) && ShopOffer(s));
        if (offer != null)
        {
            reply["drops"] = ShopGrant(ShopType("sales_assigned", offer)["payout_ml"]);
            return reply;
        }
        ShopAdd(1, Num(iap[ShopOnSale(iap) ? "sale_credits" : "credits"]));
        ShopAdd(57, Num(iap["vip_points"]));
        if (Num(iap["t_charge"]) > 0) Put("users", "", new JsonObject { ["t_charge"] = 1 });
        return reply;
    }

    // A spin costs the wheel's spin_cost of its spin currency, or its credit_cost in credits; the prize is one of the
    // wheel's drops, drawn by weight.
    JsonObject OnWheelSpin(JsonObject reply)
    {
        JsonNode wheel = ShopType("wheels", Field("wheel"));
        if (wheel == null || Num(wheel["active"]) != 1) return Error("no such wheel");
        long currency = Arg("currency");
        long cost = currency == Num(wheel["spin_currency"]) ? Num(wheel["spin_cost"]) : currency == 1 ? Num(wheel["credit_cost"]) : -1;
        if (!ShopSpend(currency, cost)) return BaseRefused;
        List<JsonNode> drops = m_Types["wheel_drops"].Select(d => d.Value).Where(d => Num(d["wheel"]) == Num(wheel["id"])).ToList();
        long draw = m_ShopRandom.NextInt64(drops.Sum(d => Num(d["weight"])));
        JsonNode prize = drops.First(d => (draw -= Num(d["weight"])) < 0);
        reply["prize"] = Num(prize["id"]);
        reply["drops"] = ShopGrant(prize["prize"]);
        return reply;
    }

    // The currencies as they stand (after a rewarded video the game asks for them again).
    JsonObject OnUpdateCurrencies(JsonObject reply)
    {
        foreach (KeyValuePair<string, JsonNode> row in Rows("currencies").ToList()) Put("currencies", row.Key, new JsonObject());
        return reply;
    }

    // An offer assigned to the player (row of sales_assigned by sale type) sold for credits: it costs its price.
    JsonObject OnSaleAssigned(JsonObject reply)
    {
        JsonNode type = ShopType("sales_assigned", Field("sale"));
        if (type == null || Num(type["iap"]) != 0 || ShopAmount(1) < Num(type["cost"]) || !ShopOffer(Field("sale"))) return BaseRefused;
        ShopSpend(1, Num(type["cost"]));
        reply["drops"] = ShopGrant(type["payout_ml"]);
        return reply;
    }

    // A global sale (row of sales_global) sold for credits while it runs and is under its max_buys: it costs its price,
    // less the offer discount of VIP benefit 11 while VIP time runs, and gives its payout; the player's row counts the buy.
    JsonObject OnBuySaleNew(JsonObject reply)
    {
        JsonNode sale = ShopType("sales_global", Field("sale"));
        if (sale == null) return Error("no such sale");
        long buys = Num(Me("sales_global", Field("sale"))?["buys"]), price = Num(sale["cost"]);
        if (Num(Me("users", "")["vip_until"]) > Now) price = (long)Math.Round(price * (1 - VipBenefit("11") / 100));
        if (Num(sale["iap"]) != 0 || Now < Num(sale["start_time"]) || Now >= Num(sale["end_time"]) || (Num(sale["max_buys"]) > 0 && buys >= Num(sale["max_buys"]))
            || !ShopSpend(1, price)) return BaseRefused;
        Put("sales_global", Field("sale"), new JsonObject { ["id"] = Arg("sale"), ["buys"] = buys + 1 });
        reply["drops"] = ShopGrant(sale["payout_ml"]);
        return reply;
    }

    // What VIP benefit id gives at the player's VIP level (its impact_func1); 0 below the benefit's level.
    double VipBenefit(string id)
    {
        JsonNode benefit = m_Types["vip_benefits"][id];
        long vip = Num(Me("users", "")["vip"]);
        return benefit == null || Num(benefit["vip_level"]) > vip ? 0 : BaseFormula.Value(benefit["impact_func1"].ToString(), vip);
    }

    // A reroll's price in credits: free for the rerolls that VIP benefit id gives, then level function func at the
    // rerolls past those.
    long RerollPrice(string id, int func, long rerolls)
    {
        long free = (long)Math.Floor(VipBenefit(id));
        return rerolls < free ? 0 : (long)Math.Floor(LevelFunc(func, rerolls - free));
    }

    // Whether the player's offer runs and is under its max_buys; if so it counts one more buy, and the buy that reaches
    // max_buys ends the offer (its run, with the delay that the game counts twice, moved before now).
    bool ShopOffer(string key)
    {
        JsonNode sale = Me("sales_assigned", key), type = ShopType("sales_assigned", key);
        if (sale == null || type == null) return false;
        long start = Num(sale["start_time"]) + Num(type["assign_delay"]), buys = Num(sale["buys"]);
        if (Now < start || Now > start + Num(type["duration"]) + Num(type["assign_delay"]) || (Num(type["max_buys"]) > 0 && buys >= Num(type["max_buys"]))) return false;
        JsonObject row = new JsonObject { ["buys"] = buys + 1 };
        if (buys + 1 == Num(type["max_buys"])) row["start_time"] = Now - Num(type["duration"]) - 2 * Num(type["assign_delay"]) - 1;
        Put("sales_assigned", key, row);
        return true;
    }

    // Free VIP points (currency 57) become counted points (58); the VIP level is the highest whose points are reached.
    JsonObject OnVipAddPoints(JsonObject reply)
    {
        if (Arg("amount") <= 0 || !ShopSpend(57, Arg("amount"))) return BaseRefused;
        ShopAdd(58, Arg("amount"));
        long points = ShopAmount(58);
        Put("users", "", new JsonObject { ["vip"] = m_Types["vips"].Select(v => v.Value).Where(v => Num(v["points"]) <= points).Select(v => Num(v["id"])).DefaultIfEmpty(1).Max() });
        return reply;
    }

    // The daily package of a VIP tier at or below the player's level, once a day while VIP time runs.
    JsonObject OnVipDailyClaim(JsonObject reply)
    {
        JsonNode vip = ShopType("vips", Field("vip")), user = Me("users", "");
        if (vip == null || Arg("vip") > Num(user["vip"]) || Num(user["vip_until"]) <= Now || Num(Me("vips", Field("vip"))?["last_claim"]) / 86400 >= Now / 86400)
            return BaseRefused;
        Put("vips", Field("vip"), new JsonObject { ["id"] = Arg("vip"), ["last_claim"] = Now });
        reply["drops"] = ShopGrant(vip["daily_reward"]);
        return reply;
    }

    // Each unit of a VIP extension currency adds its duration to the VIP time (from now when it has run out).
    JsonObject OnVipExtend(JsonObject reply)
    {
        JsonNode extend = m_Types["vip_extends"].Select(e => e.Value).FirstOrDefault(e => Num(e["currency"]) == Arg("currency"));
        if (extend == null || Arg("amount") <= 0 || !ShopSpend(Arg("currency"), Arg("amount"))) return BaseRefused;
        Put("users", "", new JsonObject { ["vip_until"] = Math.Max(Now, Num(Me("users", "")["vip_until"])) + Num(extend["duration"]) * Arg("amount") });
        return reply;
    }

    // Once a day: the streak goes on from yesterday's claim (else starts again at 1) and pays that day's points
    // (currency 48; past the table's end its last row).
    JsonObject OnDailyRewardClaim(JsonObject reply)
    {
        JsonNode user = Me("users", "");
        long last = Num(user["daily_last"]), today = Now / 86400;
        if (last >= today) return BaseRefused;
        long streak = last == today - 1 ? Num(user["daily_streak"]) + 1 : 1;
        Put("users", "", new JsonObject { ["daily_last"] = today, ["daily_streak"] = streak });
        reply["drops"] = ShopGrant(ShopType("daily_point_payout", ShopId(Math.Min(streak, m_Types["daily_point_payout"].Count)))["payout"]);
        return reply;
    }

    // A daily prize costs its points.
    JsonObject OnDailyRewardSpend(JsonObject reply)
    {
        JsonNode prize = ShopType("daily_prize", Field("reward"));
        if (prize == null || !ShopSpend(48, Num(prize["cost"]))) return BaseRefused;
        reply["drops"] = ShopGrant(prize["reward"]);
        return reply;
    }
}

// Stand-in for the game's server: the actions of the player's base (modules bought, moved, upgraded, finished, skipped,
// cancelled, and their production collected), priced and timed by the formulas of x in the modules type table.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    static JsonObject BaseRefused => new JsonObject { ["code"] = 0 };

    JsonNode BaseType(JsonNode module) => m_Types["modules"][module["type"].ToString()];

    long BasePrice(JsonNode type, long level) => (long)Math.Floor(BaseFormula.Value(type["cost_func"].ToString(), level));

    // Seconds left of the module's construction at its (new) level: duration_func less the time since cons_start.
    long BaseLeft(JsonNode module) => (long)Math.Floor(BaseFormula.Value(BaseType(module)["duration_func"].ToString(), Num(module["upgrade"]))) - (Now - Num(module["cons_start"]));

    // Takes the amount of the currency from the player; false (nothing taken) when the player has less.
    bool BasePay(string currency, long amount)
    {
        long has = Num(Me("currencies", currency)?["amount"]);
        if (has < amount) return false;
        Put("currencies", currency, new JsonObject { ["type"] = Num(currency), ["amount"] = has - amount });
        return true;
    }

    // A new module of that type on a free cell, under construction at level 1, for its level 1 cost in cold matter;
    // only while the command center's level allows one more of that type (module_maximums).
    JsonObject OnModuleBuy(JsonObject reply)
    {
        JsonNode type = m_Types["modules"][Field("type") ?? ""];
        if (type == null) return Error("no such module type");
        var mine = Rows("modules").Select(r => r.Value).ToList();
        long cc = mine.Where(m => Num(m["type"]) == 1).Select(m => Num(m["upgrade"])).FirstOrDefault();
        long allowed = m_Types["module_maximums"].Select(r => r.Value).Where(r => Num(r["module"]) == Arg("type") && Num(r["cc_upgrade"]) <= cc)
            .OrderBy(r => Num(r["cc_upgrade"])).Select(r => Num(r["max"])).LastOrDefault();
        if (mine.Count(m => Num(m["type"]) == Arg("type")) >= allowed || mine.Any(m => Num(m["x"]) == Arg("x") && Num(m["z"]) == Arg("z"))
            || !BasePay("3", BasePrice(type, 1))) return BaseRefused;
        string id = (mine.Select(m => Num(m["id"])).DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);
        Put("modules", id, new JsonObject { ["id"] = Num(id), ["type"] = Arg("type"), ["upgrade"] = 1, ["cons_start"] = Now, ["ex_time_start"] = 0,
            ["currency_stored"] = 0, ["last_sync"] = Now, ["last_collect"] = 0, ["c_bonus"] = 0, ["x"] = Arg("x"), ["z"] = Arg("z") });
        return reply;
    }

    JsonObject OnModuleMove(JsonObject reply)
    {
        if (Me("modules", Field("module")) == null) return Error("no such module");
        if (Rows("modules").Any(r => Num(r.Value["x"]) == Arg("x") && Num(r.Value["z"]) == Arg("z"))) return BaseRefused;
        Put("modules", Field("module"), new JsonObject { ["x"] = Arg("x"), ["z"] = Arg("z") });
        return reply;
    }

    // The next level begins at once (cons_start), for its cost_func in carbon; refused while building, at the type's
    // max_upgrade, or when the carbon is short.
    JsonObject OnModuleUpgrade(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null) return Error("no such module");
        long level = Num(module["upgrade"]);
        if (Num(module["cons_start"]) > 0 || level >= Num(BaseType(module)["max_upgrade"]) || !BasePay("2", BasePrice(BaseType(module), level + 1))) return BaseRefused;
        Put("modules", Field("module"), new JsonObject { ["upgrade"] = level + 1, ["cons_start"] = Now });
        BaseTrack();
        return reply;
    }

    JsonObject OnModuleUpgradeComplete(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null) return Error("no such module");
        // A construction ended otherwise (claimed by the module's bar or the user's tracker, skipped, cancelled) is answered
        // as done, unless a cancel took it back to level 1.
        if (Num(module["cons_start"]) == 0)
        {
            BaseTrack();
            return Num(module["upgrade"]) > 1 ? reply : BaseRefused;
        }
        if (BaseLeft(module) > 0) return BaseRefused;
        Put("modules", Field("module"), new JsonObject { ["cons_start"] = 0 });
        BaseBonus(Field("module"));
        BaseTrack();
        return reply;
    }

    // Finishes the construction now for the skip cost of the seconds left (level function 2) in credits.
    JsonObject OnModuleUpgradeSkip(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null) return Error("no such module");
        long left = BaseLeft(module);
        if (Num(module["cons_start"]) == 0 || !BasePay("1", SkipCost(left))) return BaseRefused;
        Put("modules", Field("module"), new JsonObject { ["cons_start"] = 0 });
        BaseBonus(Field("module"));
        BaseTrack(Field("module"));
        return reply;
    }

    // Stops the construction and gives its price back: a module being built is taken away, an upgrade goes back a level.
    JsonObject OnModuleUpgradeCancel(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null) return Error("no such module");
        if (Num(module["cons_start"]) == 0) return BaseRefused;
        long level = Num(module["upgrade"]);
        string currency = level <= 1 ? "3" : "2";
        Put("currencies", currency, new JsonObject { ["type"] = Num(currency), ["amount"] = Num(Me("currencies", currency)?["amount"]) + BasePrice(BaseType(module), level) });
        if (level > 1)
        {
            Put("modules", Field("module"), new JsonObject { ["upgrade"] = level - 1, ["cons_start"] = 0 });
            BaseTrack(Field("module"));
            return reply;
        }
        Remove("modules", Field("module"));
        return reply;
    }

    // What the module made since last_sync (impact1_func an hour) with what it holds, up to impact2_func, goes to the
    // player as far as the storage modules of that currency (their impact1_func) have room; the rest stays stored.
    JsonObject OnModuleCollect(JsonObject reply)
    {
        JsonNode module = Me("modules", Field("module"));
        if (module == null) return Error("no such module");
        JsonNode type = BaseType(module);
        long level = Num(module["upgrade"]);
        if (Num(module["cons_start"]) > 0 || Num(type["produces"]) == 0) return BaseRefused;
        long made = (long)Math.Floor((Now - Num(module["last_sync"])) * BaseFormula.Value(type["impact1_func"].ToString(), level) / 3600) + Num(module["currency_stored"]);
        long pending = Math.Min((long)Math.Floor(BaseFormula.Value(type["impact2_func"].ToString(), level)), made);
        string currency = type["produces"].ToString();
        long has = Num(Me("currencies", currency)?["amount"]), room = long.MaxValue;
        var stores = m_Types["modules"].Where(t => t.Value["stores"].ToString() == currency).ToList();
        if (stores.Count > 0)
            room = Math.Max(0, Rows("modules").Select(r => r.Value).Sum(m => stores.Where(t => t.Key == m["type"].ToString())
                .Sum(t => (long)Math.Floor(BaseFormula.Value(t.Value["impact1_func"].ToString(), Num(m["upgrade"]))))) - has);
        long gained = Math.Min(pending, room);
        Put("currencies", currency, new JsonObject { ["type"] = Num(currency), ["amount"] = has + gained });
        Put("modules", Field("module"), new JsonObject { ["currency_stored"] = pending - gained, ["last_sync"] = Now, ["last_collect"] = Now });
        return reply;
    }

    // The value at x of a type table's formula: numbers, x, + - * / ^, parentheses, and min, max, ceil, floor, round.
    static class BaseFormula
    {
        public static double Value(string f, double x)
        {
            int i = 0;
            return Sum(f.Replace(" ", ""), ref i, x);
        }

        static double Sum(string f, ref int i, double x)
        {
            double r = Product(f, ref i, x);
            while (i < f.Length && (f[i] == '+' || f[i] == '-')) r += f[i++] == '+' ? Product(f, ref i, x) : -Product(f, ref i, x);
            return r;
        }

        static double Product(string f, ref int i, double x)
        {
            double r = Power(f, ref i, x);
            while (i < f.Length && (f[i] == '*' || f[i] == '/')) r = f[i++] == '*' ? r * Power(f, ref i, x) : r / Power(f, ref i, x);
            return r;
        }

        static double Power(string f, ref int i, double x)
        {
            if (f[i] == '-') { i++; return -Power(f, ref i, x); }
            double r;
            int start = i;
            if (char.IsDigit(f[i]) || f[i] == '.')
            {
                while (i < f.Length && (char.IsDigit(f[i]) || f[i] == '.')) i++;
                r = double.Parse(f.Substring(start, i - start), CultureInfo.InvariantCulture);
            }
            else if (f[i] == '(') { i++; r = Sum(f, ref i, x); i++; }
            else
            {
                while (i < f.Length && char.IsLetter(f[i])) i++;
                string name = f.Substring(start, i - start);
                if (name == "x" || name == "level") r = x;
                else
                {
                    i++;
                    var args = new System.Collections.Generic.List<double> { Sum(f, ref i, x) };
                    while (f[i] == ',') { i++; args.Add(Sum(f, ref i, x)); }
                    i++;
                    r = name == "min" ? args.Min() : name == "max" ? args.Max() : name == "ceil" ? Math.Ceiling(args[0]) : name == "floor" ? Math.Floor(args[0])
                        : name == "round" ? Math.Round(args[0], MidpointRounding.AwayFromZero) : throw new FormatException("unknown function " + name);
                }
            }
            if (i >= f.Length || f[i] != '^') return r;
            i++;
            return Math.Pow(r, Power(f, ref i, x));
        }
    }
}

/*
 * Tests for the formula and condition evaluators. Each test registers in-memory type tables
 * through TypeSelect, then checks Functions.run and runInverse on level formulas, ability
 * descriptions whose placeholders are filled from formulas, the skip cost, and EvaluateCondition
 * queries over the row sets of the current user. Every test instance gives PlayerPrefs its own
 * temporary file, so prefs written by one test cannot reach another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class FormulaTests
{
    public FormulaTests()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "formula-tests-" + Guid.NewGuid() + ".json");
    }

    /// <summary>
    /// Arguments at even indices are keys and each following argument is that key's value, so
    /// Row("id", 1L) maps "id" to 1L.
    /// </summary>
    private static Dictionary<string, object> Row(params object[] pairs)
    {
        Dictionary<string, object> row = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            row[(string)pairs[i]] = pairs[i + 1];
        }
        return row;
    }

    private static void Register(string name, params Dictionary<string, object>[] rows)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        foreach (Dictionary<string, object> row in rows)
        {
            // Rows are keyed by their id in string form, so an id of 1L is stored under "1".
            data[Convert.ToString(row["id"])] = row;
        }
        TypeSelect.register(name, new TypeTable(name, data));
    }

    [Fact]
    public void RunsFormulasOfTheLevel()
    {
        Register("level_functions", Row("id", 1L, "level_func", "100*x^2"), Row("id", 2L, "level_func", "ceil(x / 60)"),
            Row("id", 64L, "level_func", 3600L), Row("id", 108L, "level_func", "min(50, 5*level + 2.5)"));
        string xp = TypeSelect.select("level_functions", 1).getString("level_func", false);
        // "100*x^2" at x = 3 gives 100 * 9 = 900.
        Assert.Equal(900f, Functions.run(xp, 3));
        // Row 64 holds a number, not a formula string, and run turns that raw value into 3600.
        Assert.Equal(3600f, Functions.run(TypeSelect.select("level_functions", 64)["level_func"]));
        // The enum value selects row 108 here: min(50, 5*3 + 2.5) = 17.5.
        Assert.Equal(17.5f, Functions.run(TypeSelect.select("level_functions", (int)LevelFunction.PRESTIGE_STAT_BONUS)["level_func"], 3));
        // -(1 + 2) * 2 = -6, and 2^0 % 5 = 1 % 5 = 1, so the result is -7; ^ binds tighter than %.
        Assert.Equal(-7f, Functions.run("-(1 + 2) * 2 - 2^0 % 5", 0));
        // With x = 0.9: round(2.5) = 3, floor(x) = 0, max(1, 2, 3) = 3, sqrt(9) = 3 and pow(2, 1)
        // = 2, so 3 + 0 - 3 + 3 - 2 = 1.
        Assert.Equal(1f, Functions.run("round(2.5) + floor(x) - max(1, 2, abs(-3)) + sqrt(9) - pow(2, 1)", 0.9f));
        Assert.Equal(0f, Functions.run("", 5));

        // 500 XP lies a fifth of the way from level 2 (400) to level 3 (900).
        Assert.Equal(2.2f, Functions.runInverse(xp, 500), 4);

        Assert.Equal(2, Functions.skipCost(61));
        Assert.Equal(0, Functions.skipCost(0));
    }

    [Fact]
    public void DescribesAnAbilityAtItsLevel()
    {
        Register("abilities", Row("id", 5L, "description", "Deals %IMPACT1 damage for %DURATIONs", "impact1_func", "10*x", "duration_func", "x/4"));
        // The level arrives as the string "3": 10*3 gives 30 for %IMPACT1, and 3/4 gives 0.75 for
        // %DURATION.
        Assert.Equal("Deals 30 damage for 0.75s", Functions.abilityDescription(5, "3"));
    }

    [Fact]
    public void EvaluatesConditionsOnThePlayersData()
    {
        Register("currencies", Row("id", 1L, "storage", 0L));
        // A fresh Paradigm supplies user "1"; its row sets are filled through update with key
        // rows, and Game.ME is then set so that EvaluateCondition reads this user.
        User me = new Paradigm().get("1", "user") as User;
        me["users"].update(Row("key", ""), Row("level", 12L));
        me["currencies"].update(Row("key", "1"), Row("amount", 250L));
        me["sectors"].update(Row("key", "1"), Row("id", 1L, "most_stars", 3L));
        me["sectors"].update(Row("key", "2"), Row("id", 2L, "most_stars", 1L));
        me["sectors"].update(Row("key", "4"), Row("id", 4L, "most_stars", 2L));
        me["modules"].update(Row("key", "1"), Row("type", 1L, "upgrade", 4L));
        me["modules"].update(Row("key", "2"), Row("type", 3L, "upgrade", 2L));
        me["modules"].update(Row("key", "3"), Row("type", 3L, "upgrade", 6L));
        Game.ME = me;

        Assert.Equal(3, EvaluateCondition.evaluate("count,sectors"));
        Assert.True(me.pastEarlyGameCutoff());
        // Only sector 1 (3 stars) and sector 4 (2 stars) have most_stars >= 2.
        Assert.Equal(2, EvaluateCondition.evaluate("count,sectors,most_stars,2,>="));
        // 3 + 1 + 2 = 6.
        Assert.Equal(6, EvaluateCondition.evaluate("sum,sectors,most_stars"));
        // The modules of type 3 have upgrades 2 and 6, and the larger is 6.
        Assert.Equal(6, EvaluateCondition.evaluate("maxWhere,modules,upgrade,type,3,="));
        // Spaces after the commas are accepted; of the type 3 modules only module 2 has an upgrade
        // below 5.
        Assert.Equal(1, EvaluateCondition.evaluate("countWhere, modules, type, 3, =, upgrade, 5, <"));
        Assert.Equal(250, EvaluateCondition.evaluate("currency,1"));
        Assert.Equal(12, EvaluateCondition.evaluate("val,level"));
    }
}

using System;

/// <summary>
/// Reads a number off the player's data for the condition strings of achievements (target_value), events and
/// mission lines (eval): a comma list whose first item picks the rule and the rest are its arguments.
/// count,SET[,W] counts the rows of Game.ME[SET]; sum,SET,COL[,W] and max,SET,COL[,W] add up or take the largest
/// COL of them, where each optional W is a filter COLUMN,VALUE,OPERATOR (=, !=, &lt;, &lt;=, &gt;, &gt;=), e.g.
/// "maxWhere,modules,upgrade,type,3,=" (countWhere, sumWhere and maxWhere are the same rules).
/// currency,ID gives a balance and val,COLUMN a value of the player's own row.
/// A malformed condition throws.
/// </summary>
public static class EvaluateCondition
{
	public static int evaluate(string condition)
	{
		string[] p = Array.ConvertAll(condition.Split(','), s => s.Trim());
		string rule = p[0].EndsWith("Where") ? p[0].Substring(0, p[0].Length - 5) : p[0];
		if (rule == "currency" && p.Length == 2) return Game.ME.currency(int.Parse(p[1]));
		if (rule == "val" && p.Length == 2) return Convert.ToInt32(Game.ME.val(p[1]));
		int first = rule == "count" ? 2 : 3;
		if ((rule == "count" || rule == "sum" || rule == "max") && p.Length >= first && (p.Length - first) % 3 == 0)
		{
			ParadigmRowSet rows = Game.ME[p[1]];
			for (int i = first; i < p.Length; i += 3)
			{
				int v;
				rows = int.TryParse(p[i + 1], out v) ? rows.where(p[i], v, p[i + 2]) : rows.where(p[i], p[i + 1], p[i + 2]);
			}
			return rule == "count" ? rows.count : (int)(rule == "sum" ? rows.sum(p[2]) : rows.max(p[2]));
		}
		throw new FormatException("malformed condition \"" + condition + "\"");
	}
}

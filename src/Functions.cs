using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's data formulas: a level_functions "level_func" or a type column such as impact1_func, cost_func or
/// duration_func holds an arithmetic expression of x (also named level), the value it is run with, e.g.
/// "100*x^2+50" or "min(3600, 60*level)". It takes numbers, + - * / % ^ (power), parentheses and min, max, pow,
/// floor, ceil, round, abs, sqrt. An empty formula gives 0; a malformed one throws.
/// </summary>
public static class Functions
{
	private static readonly Dictionary<string, string> PLACEHOLDERS = new Dictionary<string, string> {
		{ "%IMPACT1", "impact1_func" }, { "%DURATION", "duration_func" }, { "%RANGE", "target_range" }, { "%CAP", "target_cap" }
	};

	/// <summary>
	/// The formula's value at the first argument (0 when none is given).
	/// </summary>
	public static float run(object formula, params object[] args)
	{
		return (float)eval(Convert.ToString(formula, CultureInfo.InvariantCulture), args.Length > 0 ? Convert.ToDouble(args[0], CultureInfo.InvariantCulture) : 0);
	}

	/// <summary>
	/// The fractional level at which a rising level formula reaches amount: the whole part is the last level whose
	/// value is at most amount, the remainder how far amount is towards the next level's value (4.35 = level 4, 35%).
	/// </summary>
	public static float runInverse(object formula, double amount)
	{
		string f = Convert.ToString(formula, CultureInfo.InvariantCulture);
		if (eval(f, 0) > amount) return 0;
		int lo = 0, hi = 1;
		while (eval(f, hi) <= amount)
		{
			lo = hi;
			if (hi >= 1 << 16) return hi;
			hi *= 2;
		}
		while (hi - lo > 1)
		{
			int mid = (lo + hi) / 2;
			if (eval(f, mid) <= amount) lo = mid; else hi = mid;
		}
		double a = eval(f, lo), b = eval(f, lo + 1);
		return lo + (float)Math.Min(1, (amount - a) / (b - a));
	}

	/// <summary>
	/// The price in credits to finish now what has seconds left: the SKIP_COST row's formula of the seconds, rounded
	/// up; nothing left costs nothing.
	/// </summary>
	public static int skipCost(int seconds)
	{
		if (seconds <= 0) return 0;
		return Math.Max(0, Mathf.CeilToInt(run(TypeSelect.select("level_functions", (int)LevelFunction.SKIP_COST)["level_func"], seconds)));
	}

	/// <summary>
	/// The ability's translated description with %IMPACT1, %DURATION, %RANGE and %CAP replaced by its impact1_func,
	/// duration_func, target_range and target_cap at that level.
	/// </summary>
	public static string abilityDescription(object abilityId, object level)
	{
		TypeRow<string, object> ability = TypeSelect.select("abilities", abilityId);
		string text = ability.getString("description");
		foreach (KeyValuePair<string, string> p in PLACEHOLDERS)
		{
			if (text.Contains(p.Key) && ability.ContainsKey(p.Value))
			{
				text = text.Replace(p.Key, run(ability[p.Value], level).ToString("0.##", CultureInfo.InvariantCulture));
			}
		}
		return text;
	}

	private static double eval(string formula, double x)
	{
		if (string.IsNullOrWhiteSpace(formula)) return 0;
		Parser p = new Parser { s = formula, x = x };
		double r = p.sum();
		p.skip();
		if (p.i < formula.Length) throw new FormatException("unexpected '" + formula[p.i] + "' at " + p.i);
		return r;
	}

	/// <summary>
	/// Recursive descent over the text: sum of products of powers of atoms.
	/// </summary>
	private class Parser
	{
		public string s;
		public int i;
		public double x;

		public void skip()
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		private bool take(char c)
		{
			skip();
			if (i < s.Length && s[i] == c) { i++; return true; }
			return false;
		}

		public double sum()
		{
			double r = product();
			while (true)
			{
				if (take('+')) r += product();
				else if (take('-')) r -= product();
				else return r;
			}
		}

		private double product()
		{
			double r = unary();
			while (true)
			{
				if (take('*')) r *= unary();
				else if (take('/')) r /= unary();
				else if (take('%')) r %= unary();
				else return r;
			}
		}

		private double unary()
		{
			if (take('-')) return -unary();
			if (take('+')) return unary();
			double r = atom();
			return take('^') ? Math.Pow(r, unary()) : r;
		}

		private double atom()
		{
			skip();
			if (take('('))
			{
				double r = sum();
				if (!take(')')) throw new FormatException("missing ')'");
				return r;
			}
			int start = i;
			if (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
			{
				while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
				if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
				{
					i += 2;
					while (i < s.Length && char.IsDigit(s[i])) i++;
				}
				return double.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
			string name = s.Substring(start, i - start).ToLowerInvariant();
			if (name == "x" || name == "level") return x;
			if (name.Length == 0) throw new FormatException(i < s.Length ? "unexpected '" + s[i] + "' at " + i : "unexpected end");
			List<double> a = new List<double>();
			if (!take('(')) throw new FormatException("unknown name '" + name + "'");
			if (!take(')'))
			{
				do a.Add(sum()); while (take(','));
				if (!take(')')) throw new FormatException("missing ')'");
			}
			switch (name)
			{
				case "min": return a.Count > 0 ? a.Min() : throw new FormatException("min()");
				case "max": return a.Count > 0 ? a.Max() : throw new FormatException("max()");
				case "pow": return Math.Pow(a[0], a[1]);
				case "floor": return Math.Floor(a[0]);
				case "ceil": return Math.Ceiling(a[0]);
				case "round": return Math.Round(a[0], MidpointRounding.AwayFromZero);
				case "abs": return Math.Abs(a[0]);
				case "sqrt": return Math.Sqrt(a[0]);
			}
			throw new FormatException("unknown function '" + name + "'");
		}
	}
}

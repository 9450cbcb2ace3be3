/*
 * Sorts inventory rows first by table, in SortType declaration order from capital ships down to
 * unknown. Within a table, it sorts descending by a field list chosen for that table. Rows equal
 * on every field compare as 0.
 */
using System.Collections.Generic;

internal class ItemComparer : Comparer<ParadigmRow>
{
	public enum SortType
	{
		capital_ships,
		ships,
		interceptors,
		crew,
		xp_cards,
		capital_ships_equips,
		unknown
	}

	public override int Compare(ParadigmRow x, ParadigmRow y)
	{
		// Type
		int type = compareType(x, y);
		if (type != 0)
		{
			return type;
		}

		// Rarity   
		SortType sort = convertType(x.rowSet.name);
		// The field list comes from x alone, because compareType returned 0. Different tables that
		// map to the same SortType, such as two unknown tables, share one list.
		string[] subCompare;
		if (sort == SortType.ships)
		{
			subCompare = new string[] { "prestige_level", "rarity", "level", "type" };
		}
		else if (sort == SortType.capital_ships)
		{
			subCompare = new string[] { "rarity", "level", "type" };
		}
		else if (sort == SortType.interceptors)
		{
			subCompare = new string[] { "rarity", "upgrade", "id" };
		}
		else if (sort == SortType.crew)
		{
			subCompare = new string[] { "rarity", "level", "id" };
		}
		else if (sort == SortType.xp_cards)
		{
			subCompare = new string[] { "type" };
		}
		else if (sort == SortType.capital_ships_equips)
		{
			subCompare = new string[] { "level", "rarity", "id" };
		}
		else
		{
			subCompare = new string[] { "rarity", "id" };
		}

		for (int i = 0; i < subCompare.Length; ++i)
		{
			int comparison = compareInt(x.getInt(subCompare[i]), y.getInt(subCompare[i]));
			if (comparison != 0)
			{
				return comparison;
			}
		}

		// Equal?
		return type;
	}

	/// <summary>
	/// For example, rarity 4 against rarity 2 returns -1, so the rarer row comes first.
	/// </summary>
	public int compareInt(int x, int y)
	{
		return (x > y ? -1 : (x < y ? 1 : 0));
	}

	public int compareType(ParadigmRow x, ParadigmRow y)
	{
		// Type
		SortType xn = convertType(x.rowSet.name);
		SortType yn = convertType(y.rowSet.name);

		if (xn == yn)
		{
			return 0;
		}

		// Enum declaration order sets table precedence, so capital_ships sorts before ships and
		// unknown sorts last.
		if (xn < yn)
		{
			return -1;
		}

		return 1;
	}

	private SortType convertType(string name)
	{
		switch (name)
		{
			case "capital_ships":
				return SortType.capital_ships;
			case "ships":
				return SortType.ships;
			case "interceptors":
				return SortType.interceptors;
			case "crew":
				return SortType.crew;
			case "xp_cards":
				return SortType.xp_cards;
			default:
				// Any table name containing "captain_ship_" counts as capital ship equipment.
				// Other names not matched above sort last as unknown.
				if (name.Contains("captain_ship_"))
				{
					return SortType.capital_ships_equips;
				}
				return SortType.unknown;
		}
	}
}

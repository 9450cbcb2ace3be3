/*
 * Two comparers for sorting ParadigmRow items. BayIndexComparer orders rows ascending by the
 * "type" of the fleet slot that holds them in the current context's fleet. BestShipComparer puts
 * capital ships first, then sorts descending by prestige, rarity, level, power and id.
 */
using System.Collections.Generic;

internal class BayIndexComparer : Comparer<ParadigmRow>
{
	public override int Compare(ParadigmRow x, ParadigmRow y)
	{
		int fleetId = Game.CONTROLLER.context.fleet.getInt("id");

		int xBayIndex = getBayIndex(x, fleetId);
		int yBayIndex = getBayIndex(y, fleetId);

		int result = (xBayIndex < yBayIndex) ? -1 : (xBayIndex > yBayIndex ? 1 : 0);

		return result;
	}

	/// <summary>
	/// Finds the player's fleet_slots row matching this fleet, the row's table name and its id.
	/// This lookup runs for both rows on every comparison.
	/// </summary>
	private int getBayIndex(ParadigmRow r, int fleetId)
	{
		return Game.ME["fleet_slots"].where("fleet_id", fleetId).where("contains_type", r.rowSet.name).where("contains", r.getInt("id")).first().getInt("type");
	}
}

internal class BestShipComparer : Comparer<ParadigmRow>
{
	public override int Compare(ParadigmRow x, ParadigmRow y)
	{
		// Ship Type
		int type = compareType(x, y);
		if (type != 0)
		{
			return type;
		}

		// Rarity   
		string[] subCompare = { "prestige", "rarity", "level", "power", "id" };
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
	/// The comparison is inverted so that larger values sort first: compareInt(5, 3) returns -1.
	/// </summary>
	public int compareInt(int x, int y)
	{
		return (x > y ? -1 : (x < y ? 1 : 0));
	}

	/// <summary>
	/// Only capital_ships is ranked. Two other differing tables compare as 0 here and fall through
	/// to the field comparisons.
	/// </summary>
	public int compareType(ParadigmRow x, ParadigmRow y)
	{
		// Type
		string xn = x.rowSet.name;
		string yn = y.rowSet.name;

		if (xn == yn)
		{
			return 0;
		}

		if (xn == "capital_ships")
		{
			return -1;
		}

		return (yn == "capital_ships") ? 1 : 0;
	}
}

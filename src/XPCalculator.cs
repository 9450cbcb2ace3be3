using System.Collections.Generic;

/// <summary>
/// The XP that a user's spare inventory could give, by what it can level: "ships" (XP cards, spare ships and
/// interceptors), "crew" (XP cards, crew outside fleets, captain badges) and "capital_ships" (XP cards, loose capital
/// ship parts, schematics). Each item counts as on the upgrade screen: its rarity's xp_value times a multiplier (an XP
/// card's mult with the VIP bonus, level function 111 for parts), plus the own xp of ships and crew; stacks count
/// every unit.
/// </summary>
public class XPCalculator : IModule
{
	private static readonly string[] CS_PARTS = { "capital_ship_active", "capital_ship_defense", "capital_ship_passives", "capital_ship_weapons", "capital_ship_plating" };

	private User _user;

	public XPCalculator(User user)
	{
		_user = user;
	}

	public void start()
	{
	}

	public Dictionary<string, int> inventory
	{
		get
		{
			int cards = 0;
			foreach (ParadigmRow card in _user["xp_cards"])
				cards += card.getInt("amount") * xp(card.type().getInt("rarity"), card.type().getFloat("mult") * _user.vipXPCardBonus);
			int crew = cards + sum(_user["crew"].where("fleet", 0), true);
			foreach (ParadigmRow badge in _user["captain_badges"])
				crew += badge.getInt("amount") * xp(badge.type().getInt("rarity"), 1f);
			int parts = cards;
			float partMult = TypeSelect.select("level_functions", 111).getFloat("level_func");
			foreach (string set in CS_PARTS)
				foreach (ParadigmRow part in _user[set].where("host", 0))
					parts += xp(part.type().getInt("rarity"), partMult);
			for (int rarity = 1; rarity <= 5; rarity++)
			{
				// Schematics are the currencies 32 to 36, of rarities 1 to 5.
				ParadigmRow schematics = _user["currencies"].where("type", 31 + rarity).first();
				if (schematics != null) parts += schematics.getInt("amount") * xp(rarity, 1f);
			}
			Dictionary<string, int> inventory = new Dictionary<string, int>();
			inventory["ships"] = cards + sum(_user["ships"].where("host_ship", 0).where("fleet", 0).where("prestige_time", 0), false) + sum(_user["interceptors"].where("host_ship", 0), false);
			inventory["crew"] = crew;
			inventory["capital_ships"] = parts;
			return inventory;
		}
	}

	/// <summary>
	/// Crew carry their rarity on the row, crafts on their type; ships and crew add their own xp.
	/// </summary>
	private int sum(ParadigmRowSet rows, bool rowRarity)
	{
		int total = 0;
		foreach (ParadigmRow row in rows)
		{
			total += xp(rowRarity ? row.getInt("rarity") : row.type().getInt("rarity"), 1f);
			if (row.rowSet.name != "interceptors") total += row.getInt("xp");
		}
		return total;
	}

	private int xp(int rarity, float mult)
	{
		return (int)(TypeSelect.select("rarities", rarity).getFloat("xp_value") * mult);
	}

	public void dispose()
	{
	}
}

/*
 * Chooses one of the local player's rows that is still below its level cap: a capital ship, a ship
 * or a crew member. get ranks three item counts on Game.ME and tries the matching categories from
 * the largest count down, returning the first row found. getOfType asks for one category directly.
 * Each category walks a fixed list of candidate groups, from the active row through fleet members
 * to unassigned ones.
 */
using System;
using System.Collections.Generic;

public class LogicalBurnTarget {

	/// <summary>
	/// Rebuilt by every call to get and emptied by bestPick, one key per pick.
	/// </summary>
	private Dictionary<string, int> _list;

	public enum TargetType{
		CapitalShip,
		Ship,
		Crew
	}

	public LogicalBurnTarget () {

	}


	public ParadigmRow getOfType (TargetType type) {
		if (type == TargetType.CapitalShip) {
			return getLogicalCapital();
		} else if (type == TargetType.Ship) {
			return getLogicalShip();
		} else if (type == TargetType.Crew) {
			return getLogicalCrew();
		}
		return null;
	}
    
	
	public ParadigmRow get () {
		_list = new Dictionary<string, int> ();

        _list.Add("badges", Game.ME.itemsCountBadge);
		_list.Add ("capital", Game.ME.itemsCountCapital);
		_list.Add ("rest", Game.ME.itemsCountRest);

		// Each pass removes one key, so the loop runs at most three times, and null means no
		// category produced a row. With badges 2, capital 5 and rest 3, it tries capital, then
		// rest, then badges.
		while (_list.Count > 0) {
			string picked = bestPick ();
			if (picked == "badges") {
                ParadigmRow crew = getLogicalCrew();
                if (crew != null) {
                    return crew;
                }
			} else if (picked == "capital") {
				// Capital ships are tried only when no ship has ab set to 1.
				if (Game.ME ["ships"].where ("ab", 1, "=").count == 0) {
                    ParadigmRow capital = getLogicalCapital();
					if (capital != null ) {
                        return capital;
                    }
				}
			} else if (picked == "rest") {
				ParadigmRow ship = getLogicalShip();
				
				if (ship != null) {
					return ship;
				}

                // If no ship is below its cap, the rest category falls back to crew.
                ParadigmRow crapears = getLogicalCrew();
                if (crapears != null) {
                    return crapears;
                }
			}
		}
		return null;
	}
    
	private string bestPick () {
		string picked = null;
		foreach (KeyValuePair<string,int> kvp in _list) {
			// Strict less-than keeps the key met first in enumeration when counts tie.
			if (picked == null || _list [picked] < kvp.Value) {
				picked = kvp.Key;
			}
		}
		_list.Remove (picked);
		return picked;
	}

	private ParadigmRow getLogicalCapital () {
		ParadigmRow target = null;
        foreach (ParadigmRow capitalShip in Game.ME["capital_ships"]) {
			// Keeps the lowest-level capital ship whose level is under the level_func of
			// level_functions row 60; ships at or above that value are never chosen.
			if (target == null || capitalShip.getInt ("level") < target.getInt ("level")) {
                if (capitalShip.getInt("level") < TypeSelect.select("level_functions", 60).getInt("level_func")) {
                    target = capitalShip;
                }
            }
		}

		return target;
	}

    private ParadigmRow getLogicalCrew()
    {
        //must be current captain

        ParadigmRow activeCrew = Game.ME["crew"].where("ab", 1, "=").first();
        // The active crew member's cap comes from the captain_badges row for its rarity, while
        // crewFromTrial looks the cap up by the badge column.
        if (activeCrew != null && activeCrew.getInt("level") < TypeSelect.select("captain_badges", activeCrew.getInt("rarity")).getInt("max_level"))
        {
            return activeCrew;
        }
        //must be fleet crew
        List<ParadigmRow> trial = Game.ME["crew"].where("fleet", Game.ME.defaultFleet.getInt("id"), "=").sort("level", false);
        ParadigmRow crew = crewFromTrial(trial);
        if (crew != null)
        {

            return crew;
            
        }
        
        //must be any other active crew
        trial = Game.ME["crew"].where("fleet", 0, "!=").sort("level", false);
        crew = crewFromTrial(trial);
        if (crew != null)
        {

            return crew;
            
        }
        
        //any crew!
        trial = Game.ME["crew"].where("fleet", 0, "=").sort("level", false);
        crew = crewFromTrial(trial);
        if (crew != null)
        {
            return crew;
        }
        
        return null;
    }

    private ParadigmRow crewFromTrial(List<ParadigmRow> trial)
    {
        foreach (ParadigmRow crew in trial)
        {
            // Returns the first crew member in the sorted order that is still under the max_level
            // of the captain_badges row for its badge.
            if (crew.getInt("level") < Convert.ToInt32(TypeSelect.select("captain_badges", crew.getInt("badge"))["max_level"]))
            {
                return crew;
            }
        }
        return null;
    }

	private ParadigmRow getLogicalShip () {
        
        //must be current ship
        ParadigmRow activeShip = Game.ME["ships"].where("ab", 1, "=").first();
        // The active ship is capped by its own max_level column; the other groups use the type's
        // max_level in shipFromTrial.
        if (activeShip != null && activeShip.getInt("level") < activeShip.getInt("max_level") )
        {

            return activeShip;
            
        }

        ParadigmRowSet trial;

        //must be fleet leader
        trial = Game.ME["ships"].where("fleet", Game.ME.defaultFleet.getInt("id"), "=");
        ParadigmRow ship = shipFromTrial(trial);
        if (ship != null)
        {

            return ship;

        }
        

        //must be in any other active fleet
        trial = Game.ME["ships"].where("fleet", 0, "!=");
        ship = shipFromTrial(trial);
        if (ship != null)
        {

            return ship;

        }
        

        //must be in a battery
        trial = Game.ME["ships"].where("fleet", 0, "=").where("host_ship", 0, "!=");
        ship = shipFromTrial(trial);
        if (ship != null)
        {

            return ship;
        }
        

        //any inactive ship
        trial = Game.ME["ships"].where("fleet", 0, "=").where("host_ship", 0, "=");
        ship = shipFromTrial(trial);
        if (ship != null)
        {

            return ship;
        }

        
        return null;
	}

    private ParadigmRow shipFromTrial(ParadigmRowSet ships)
    {

        // The later Sort with ItemComparer decides the final order over this rarity sort.
        List<ParadigmRow> sorted = ships.sort("rarity", false);
        sorted.Sort(new ItemComparer());

        foreach (ParadigmRow ship in sorted)
        {
            if (ship.getInt("level") < Convert.ToInt32(ship.type()["max_level"]))
            {
                return ship;
            }
        }
        return null;
    }

	/// <summary>
	/// Orders ships by level, counting ships with a host_ship at double. A hosted level 5 ship
	/// against an unhosted level 8 one gives 10 - 8 = 2, so the hosted one sorts after.
	/// </summary>
	private int fleetSort (ParadigmRow ship1, ParadigmRow ship2) {
		int una = ship1.getInt ("level"); 
		int mas = ship2.getInt ("level");

		if (ship1.getInt ("host_ship") != 0) {
			una *= 2;
		} 
		if (ship2.getInt ("host_ship") != 0) {
			mas *= 2;
		}

		return una - mas ;

	}
}

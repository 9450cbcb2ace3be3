/*
 * A constructor that only writes to the Unity log. It runs sample queries over the static type
 * tables through TypeSelect: single rows by id, where filters, sort and max. It then queries the
 * current user's server data from Game.MODEL, resolving ids in the user rows back to type-table
 * names. Nothing is stored or returned, so constructing it matters only for the log output, and
 * every lookup assumes the referenced rows exist.
 */
using System.Collections.Generic;
using UnityEngine;


public class TrainingParadigm
{
	public TrainingParadigm()
	{
		//TYPE TABLE STUFFS
		Debug.Log ("Training Mode Active");
		Debug.Log (TypeSelect.select ("ships", 1).getString ("name"));
		
		//ship id
		int shipid = 11;
		
		// select with an id returns one row, and that row's rarity value is then used as the id
		// into the rarities table.
		TypeRow<string, object> t = TypeSelect.select ("ships", shipid);
		Debug.Log ("Ship Name: " + t.getString ("name") + ", " + "Rarity: "+ TypeSelect.select ("rarities", t.getInt ("rarity")).getString ("name"));
		
		TypeTable module_rows = TypeSelect.select ("modules");
		foreach (TypeRow<string, object> module in module_rows) {
			Debug.Log ("Module Name: " + module.getString ("name"));
		}
		
		// where keeps the ships whose interceptors column is 2 or more; the comparison operator is
		// passed as a string.
		TypeTable immortal = TypeSelect.select("ships").where("interceptors", 2, ">=");
		foreach (TypeRow<string, object> immortalShip in immortal){
			Debug.Log ("Immortal Ship Name: " + immortalShip.getString("name"));
		}

		// rarity of ships in ascending order 
		List<TypeRow<string, object>> ship_info = TypeSelect.select("ships").sort("rarity");
		foreach (TypeRow<string, object> shiP in ship_info){
			Debug.Log ("id of sorted ship according to rarity: "+ shiP.getInt("id"));
		}

		Debug.Log (Game.ME.currency(1));

		Debug.Log ("name of the interceptor #2: " + TypeSelect.select("interceptors", 2).getString("name"));

		// Filters and sorts can be chained: modules whose defense is not 1, sorted by max_upgrade,
		// with false passed as sort's second argument.
		List<TypeRow<string, object>> base_modules = TypeSelect.select("modules").where("defense", 1, "!=").sort("max_upgrade", false);
		foreach (TypeRow<string, object> row in base_modules){
			Debug.Log("name of sorted base modules according to max_upgrade: "+  row.getString("name"));
		}
		Debug.Log(TypeSelect.select("sectors").max("id"));
		Debug.Log(TypeSelect.select("packs").max("cost"));

		//SERVER DATA INSTANCES

		//Sectors


		ParadigmObject user_instance = Game.MODEL.get ("1", "user");
		ParadigmRowSet sectorz = user_instance["sectors"];
		ParadigmRow sector = sectorz[1];
		Debug.Log ("Sector ID: " + sector.getInt ("type") + 
		           " Sector Tries: " + sector.getInt ("tries") +
		           " Sector stars: " + sector.getInt ("most_stars"));

		// ships
		ParadigmRowSet ships = user_instance["ships"];
		foreach(ParadigmRow s in ships){
			Debug.Log("Ship Id: " + s.getInt("id")+ " XP: " + s.getInt("xp"));
		}

		// rarity of ships in example
		ParadigmRow example_ship = ships[1];
		TypeRow<string, object> shiies = TypeSelect.select("rarities", example_ship.getInt("rarity"));
		Debug.Log ("The rarity of ship 1 is " + shiies.getString("name"));

		// rarity of ships in ascending order of xp
		User user = Game.MODEL.get("1", "user") as User;
		Debug.Log(user.currency(1));

		List<ParadigmRow> ship_data = user_instance["ships"].sort("xp", false);
		foreach(ParadigmRow shi in ship_data){
			TypeRow<string, object> ship_rarity = TypeSelect.select("rarities", shi.getInt("rarity"));
			Debug.Log ("The rarity of ship is " + ship_rarity.getString("name"));
		}

		// crew
		ParadigmRowSet crew = user_instance["crew"];
		foreach(ParadigmRow crew_member in crew){
			TypeRow<string, object> active_ability = TypeSelect.select("abilities",crew_member.getInt("active_ability"));
			Debug.Log ("name of active ability is " + active_ability.getString("name"));
		}



		//module_being_constructed
		int count = 0;
		ParadigmRowSet modules = user_instance["modules"];
		foreach (ParadigmRow module in modules){
			int cons_start = module.getInt("construction");
			if (cons_start == 1){
				count = count + 1;
				Debug.Log ("name of module under construction is " + module.getString("name"));
			}
		}
		if (count == 0){
			Debug.Log ("name of module under construction is NONE!!!");
		}

		TypeTable first =  TypeSelect.select("abilities").where("impact", "damage", "=");
		foreach (TypeRow<string, object> second in first){
			Debug.Log ("damage causing ability: " + second.getString("name"));
		}

		TypeTable first_ach = TypeSelect.select("achievements").where("points", 5, "=");
		foreach (TypeRow<string, object> second_ach in first_ach){
			Debug.Log ("achievement with points = 5 is " + second_ach.getString("name"));
		}

		ParadigmRowSet captain_badges_info = user_instance["captain_badges"];
		foreach(ParadigmRow cb in captain_badges_info){
			// Only badges with an amount of 0 are logged.
			if (cb.getInt("amount") == 0){
				Debug.Log("The name of captain_badge is " + cb.getString("name"));
			}
		}

		Debug.Log("name of 5th auto sale is " + TypeSelect.select("auto_sales", 5).getString("name"));

		Debug.Log("tool_tip of credits currency: "+ TypeSelect.select("currencies", 1).getString("tool_tip"));
	}
}

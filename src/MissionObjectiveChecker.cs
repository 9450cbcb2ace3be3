/*
 * Turns a mission's configured target into a progress number taken from the player's game state in
 * Game.ME, and decides whether the mission is complete. complete and count both look the mission
 * up in the "missions" type table; count passes its comma-separated target_value and the mission
 * id to processTargetValue. processTargetValue uses the first field to pick a private helper or an
 * inline query, and any kind it does not recognise gives 0. complete then compares that number
 * with the row's target_threshold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionObjectiveChecker
{	
	#region Static Methods
	
	public static bool complete(object missionTypeId)
	{
		int missionType = Convert.ToInt32(missionTypeId);
		Dictionary<string, object> missionRow = null;
		// If the lookup throws, the mission counts as not complete. count repeats the same select
		// with no try, so an exception there still propagates.
		try {missionRow = TypeSelect.select("missions", missionType);}
		catch (Exception) {return false;}
   		if (missionRow == null) {return false;}
   		// The check uses >=, so a threshold of 3 is met when count returns exactly 3.
   		return count(missionTypeId) >= Convert.ToInt32(missionRow["target_threshold"]);
	}
	
	public static int processTargetValue(string targetValueIn, int mid = 0)
	{
        // Two views of the fields are kept. parts still holds the kind at index 0, so its
        // arguments start at parts[1]. list has the kind removed, so its arguments start at
        // list[0]. For "hasModule,7", parts[1] and list[0] are both "7".
        string[] parts = Convert.ToString(targetValueIn).Split(',');
        List<string> list = new List<string>(parts);
        string type = list[0];
        list.RemoveAt(0);
		
		if (type == "counter")
		{
			return counter(mid);
		}
		else if (type == "waveCounter")
		{
			return waveCounter(list, mid);
		}
		else if (type == "sectorBattle")
		{
			// This kind gets both views: sector filters read from list, and the id limit reads
			// from parts.
			return count_sectorBattle(list, parts);		
		}
		else if (type == "maxFleetShipCount")
		{
			return count_maxFleetShipCount(list);
		}
		else if(type == "maxModuleLevel")
		{
			return count_maxModuleLevel(list);
		}
		else if(type == "sectorBattleStars")
		{
			return sectorBattleStars(parts);
		}
		else if(type == "shipsWithInterceptors")
		{
			return shipsWithInterceptors();
		}
        else if (type == "globalCrewCount")
        {
            return Game.ME["crew"].count;
        }
        else if(type == "maxCaptainCount")
        {
            return Game.ME["crew"].where("is_captain", 1, "=").count;
        }
		else if (type == "equippedShipsByRarity")
		{
			return count_equippedShipsByRarity(list);
		}
        else if (type == "maxShipLevel")
        {
            return Convert.ToInt32(Game.ME["ships"].max("level"));
        }
		else if (type == "hasModule")
		{
			int moduleType = Convert.ToInt32(parts[1]);
            // The module type is matched as a string here, while sectorPrize below matches an int.
            return Game.ME["modules"].where("type", Convert.ToString(moduleType), "=").count;
		}
		else if (type == "sectorPrize")
		{
			int prizeType = Convert.ToInt32(parts[1]);
            return Game.ME["sectors"].where("type", prizeType, "=").count;
		}
		else if (type == "equippedEscorts")
		{
			return Game.ME["ships"].where("host_ship", 0, ">").count;
		}
        else if (type == "captainActiveAbility")
        {
            return captainActiveAbility();
        }
		else if (type == "packsBought")
		{
			return Game.ME["shop_packs"].where("type", parts[1], "=").count;
		}
		else if (type == "event")
		{
			string eventName = parts[1];
			return MissionEventTracker.EventCount(eventName);
		}
		else if (type == "weaponryCount")
		{
			return count_weaponryCount(list);
		}
		else if (type == "maxInterceptorLevel")
		{
			return count_maxInterceptorLevel(list);
		}
		else if (type == "maxWeaponLevel")
		{
            return count_maxWeaponLevel(list);
		}
		else if (type == "maxCrewLevel")
		{
			return count_maxCrewLevel(list);
		}
		else if (type == "maxCrewAbilityLevel")
		{
			return count_maxCrewAbilityLevel(list);
		}
		else if (type == "maxFleetPower")
		{
			return count_maxFleetPower(list);
		}
        else if(type == "packOpened")
        {
            // The result is 1 when last_pack is above 0, otherwise 0, so this kind is a yes/no
            // flag rather than a tally.
            return Convert.ToInt32(Game.ME.val("last_pack")) > 0 ? 1 : 0;
        }
        else if (type == "visitUrl")
        {
            return MissionEventTracker.didVisitUrl(mid);
        }
		// Any kind not matched above ends up here and reports no progress.
		return 0;
	}

	public static int count(object missionTypeId)
	{
		int missionType = Convert.ToInt32(missionTypeId);

	    Dictionary<string, object> missionRow = TypeSelect.select("missions", missionType);
	    // When there is no mission row, count returns 0, while complete returns false.
	    if (missionRow == null)
        {
            return 0;
        }
		return processTargetValue(Convert.ToString(missionRow["target_value"]), missionType);
	}
	
	#endregion
	#region Private Functions
	
	private static int counter(int mid)
	{
		// The mission id indexes the player's own missions set, and its stored counter is the
		// progress.
		ParadigmRow mission = Game.ME["missions"][mid];
		if (mission == null)
		{
			return 0;
		}
		return Convert.ToInt32(mission["counter"]);
	}
	
	private static int waveCounter(List<string> parts, int mid)
	{
		int tier = Convert.ToInt32(parts[0]);
		// For tiers above 1, progress counts only once the previous tier has at least 5 wins. For
		// "waveCounter,3", rift_tiers[2] is read; with 4 wins the result is 0. A missing row
		// leaves wins at 0, which also gives 0.
		if (tier > 1)
		{
			int wins = 0;
			ParadigmRow riftData = Game.ME["rift_tiers"][tier-1];
			if (riftData != null)
			{
				wins = riftData.getInt("wins");
			}
			if (tier > 1 && wins < 5)
			{
				return 0;
			}
		}
		return counter(mid);
	}
	
	private static int captainActiveAbility()
	{
		return Convert.ToInt32(Game.ME["crew"].where("is_captain", 1, "=").max("active_ability_upgrade"));
	}
	
	private static int sectorBattleStars(string[] targetValue)
	{
        int sectorId = Convert.ToInt32(targetValue[1]);
        if (Game.ME["sectors"][sectorId] == null)   
        {
            return 0;
        }
        return Convert.ToInt32(Game.ME["sectors"][sectorId]["most_stars"]);
	}
	
	private static int shipsWithInterceptors()
	{
		List<int> tmp = new List<int>();
        // Only interceptors with a host_ship above 0 are gathered, so unattached ones are ignored.
        foreach(ParadigmRow ic in Game.ME["interceptors"].where("host_ship", 0, ">"))
        {
            tmp.Add(Convert.ToInt32(ic["host_ship"]));
        }
        Dictionary<int,int> treeCount = new Dictionary<int, int>();
        foreach (int val in tmp)
        {
            if (treeCount.ContainsKey(val))
                treeCount[val]++;
            else 
                treeCount.Add(val, 1);
        }
        // The number of distinct host ships is returned; the per-host tallies are not. Hosts 4, 4
        // and 9 give 2.
        return treeCount.Count;
	}
	
	private static int count_maxInterceptorLevel(List<string> parts)
	{
        return (int)Game.ME["interceptors"].max("upgrade");
	}
	
	private static int count_weaponryCount(List<string> parts)
	{
        return (int)Game.ME["weaponry"].count;
	}
	
	
	private static int count_sectorBattle(List<string> parts, string[] targetValue)
	{
        // list[4] is the star value, and list[5] is the operator used to compare most_stars
        // against it. Sector ids are limited to at most parts[1]. For
        // "sectorBattle,20,a,b,c,3,>=", the query keeps sectors with id ≤ 20 whose most_stars
        // meets ">= 3".
        var results = Game.ME["sectors"].where("most_stars", Convert.ToInt32(parts[4]), parts[5]).where("id", Convert.ToInt32(targetValue[1]), "<=").sort("type", true);
                
        // The type of the first row after sorting is returned. With no matches, the result is 0.
        return results.Count > 0 ? Convert.ToInt32(results[0]["type"]) : 0;
	}
	
	private static int count_maxFleetShipCount(List<string> parts)
	{
		int count = 0;
        foreach(ParadigmRow fleet in Game.ME["fleets"])
        {
            // This keeps the largest number of ships in any one fleet. With no fleets, the result
            // stays 0.
            count = Math.Max( Game.ME["ships"].where("fleet", Convert.ToInt32(fleet["id"]), "=").count, count);
        }
		return count;
	}
	
	private static int count_maxModuleLevel(List<string> parts)
	{
        // Only modules whose type equals list[0] are considered, and the highest upgrade among
        // them is returned.
        return (int)Game.ME["modules"].where("type", Convert.ToInt32(parts[0]), "=").max("upgrade");
	}
	
	private static int count_maxWeaponLevel(List<string> parts)
	{
        return (int)Game.ME["weaponry"].max("upgrade");
	}
	
	private static int count_equippedShipsByRarity(List<string> parts)
	{
		int rarity = Convert.ToInt32(parts[0]);
		int maxCount = 0;
        
        ParadigmRowSet fleets = Game.ME["fleets"];
        foreach(ParadigmRow fleet in fleets)
        {
            // For each fleet, ships at or above the given rarity are counted. The best fleet's
            // count is kept, not the total across fleets.
            int count = Game.ME["ships"].where("fleet", fleet.getInt("id"), "=").where("rarity", rarity, ">=").count;
            maxCount = Math.Max(maxCount, count);
        }
		return maxCount;   
	}
	
	private static int count_maxCrewLevel(List<string> parts)
	{
	    return (int)Game.ME["crew"].max("level");
	}
    	
	private static int count_maxCrewAbilityLevel(List<string> parts)
	{
        return (int)Game.ME["crew"].max("active_ability_upgrade");
	}
	
	private static int count_maxFleetPower(List<string> parts)
	{
        return (int)Game.ME["fleets"].max("power");
	}
	
	#endregion
}

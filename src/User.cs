/*
 * Derives player-facing numbers and choices from the player's rowsets, read through the inherited
 * indexer or through Game.ME, combined with definition rows from TypeSelect. Getters recompute on
 * each call from current rows and ServerTime rather than caching anything, covering currency
 * totals, inventory slot use, captain-driven fleet and crew sizes, timers and VIP multipliers. A
 * group of logical* methods picks the next ship, crew, fleet or capital ship for automatic upgrade
 * or assignment, and the captain size methods feed those checks. processPush turns server push
 * messages into notifications or a rift invite modal, and serializeForRift packs the default fleet
 * into JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MiniJSON;
using DG.Tweening;

public class User : ParadigmObject
{
	public User(string id,string type,Paradigm paradigm) : base( id,  type,  paradigm) {}


	/// <summary>
	/// The achievement's target_value is converted to a string and handed to EvaluateCondition, so
	/// the returned float is whatever that condition evaluates to for current data, not a stored
	/// progress value.
	/// </summary>
	public float scanAchievement(int typeId) {
		var type = TypeSelect.select("achievements",typeId);
		float r = 0;
		string condition = System.Convert.ToString(type["target_value"]);
		r = EvaluateCondition.evaluate(condition);
		return r;
	}

	/// <summary>
	/// The achievement id comes from the parsed reply's "type" field; the row is looked up once for
	/// its localized name and again to update the achievement cache before the notification is
	/// shown.
	/// </summary>
	public void earnedAchievement(ServerRequest r) {
		Debug.Log("Earned Achievement of id: " + r.parsed["type"]);
		string name = TypeSelect.select("achievements",r.parsed["type"]).getString("name",true);
		Helpers.updateAchCache(TypeSelect.select("achievements",r.parsed["type"]),false);
		QuickNotifs.send("Earned Achievement: " + name,true);
	}

	/// <summary>
	/// Hooks a forced achievement scan onto updates of five rowsets. Handlers added with += stack,
	/// so calling this more than once makes each update run the scan once per call.
	/// </summary>
	public void setAchievementListeners() {
		Game.ME["users"].UPDATE += PublishingAchievements.listenerForceScan;
		Game.ME["rift_tiers"].UPDATE += PublishingAchievements.listenerForceScan;
		Game.ME["stats"].UPDATE += PublishingAchievements.listenerForceScan;
		Game.ME["ships"].UPDATE += PublishingAchievements.listenerForceScan;
		Game.ME["sectors"].UPDATE += PublishingAchievements.listenerForceScan;
	}

	/// <summary>
	/// Currencies flagged with storage 1 have no balance row: the amount is the sum of
	/// currency_stored over every owned module whose type is a module definition that stores this
	/// currency, so two such modules holding 300 and 200 give 500. Other currencies read the amount
	/// column of the currencies row keyed by type. An unknown currency id or a missing balance row
	/// yields 0.
	/// </summary>
	public int currency(int type) {
		TypeRow<string,object> info = TypeSelect.select("currencies",type);
		if (info == null) {
			return 0;
		}
		if (info.getInt("storage") == 1)
		{
			int total = 0;
			var findMods = TypeSelect.select("modules").where("stores",type,"=");
			foreach (Dictionary<string,object> mod in findMods)
			{	
				ParadigmRowSet modules = this["modules"].where("type",Convert.ToInt32(mod["id"]),"=");
				
				foreach (ParadigmRow pr in modules) {
					total+=(Convert.ToInt32(pr["currency_stored"]));
				}
			}
			return total;
		}
		ParadigmRow cur = this["currencies"][type];
		if (cur != null) { return Convert.ToInt32(cur["amount"]); }
		return 0;
	}

	/// <summary>
	/// Reads the upgrade column of the first owned module of type 1; the module limit and unlock
	/// methods use this as the command center level.
	/// </summary>
	public int commandCenterLevel{
		get {
			ParadigmRow row = this.getRowSet("modules").where("type",1,"=").first();
			return Convert.ToInt32(row["upgrade"]);
		}
	}

	/// <summary>
	/// Keeps the limit rows for this module whose cc_upgrade threshold is at or below the current
	/// command center level, sorts them on cc_upgrade and returns max from the first row; 0 when no
	/// threshold has been reached yet.
	/// </summary>
	public int maxModuleAvailableAtCurrentCommandCenterLevel(int typeId) {
		var findMods = TypeSelect.select("module_maximums").where("module",typeId,"=").where("cc_upgrade",commandCenterLevel,"<=").sort("cc_upgrade",true);
		if (findMods.Count == 0) {
			return 0;
		}

		var found = findMods[0];

		return Convert.ToInt32(found["max"]);
	}

	/// <summary>
	/// Same lookup as the current-level version with the level raised by one, giving the limit the
	/// next command center upgrade would allow.
	/// </summary>
	public int maxModuleAvailableAtNextCommandCenterLevel(int typeId) {
		var findMods = TypeSelect.select("module_maximums").where("module",typeId,"=").where("cc_upgrade",commandCenterLevel+1,"<=").sort("cc_upgrade",true);
		if (findMods.Count == 0) {
			return 0;
		}

		var found = findMods[0];

		return Convert.ToInt32(found["max"]);
	}

	/// <summary>
	/// Ignores the command center level and returns max from the first row after sorting every
	/// limit row for the module on max.
	/// </summary>
	public int maxModuleAvailableAtFinalCommandCenterLevel(int typeId) {
		var findMods = TypeSelect.select("module_maximums").where("module",typeId,"=").sort("max",true);
		return Convert.ToInt32(findMods[0]["max"]);
	}

	/// <summary>
	/// Capacity is summed per owned module: each storing module type's impact1_func runs with that
	/// module's upgrade level and is floored before adding, so two modules scoring 1250.7 each give
	/// 2500, not 2501.
	/// </summary>
	public int currencyStorage(int typeId) {
		int total = 0;
		var findMods = TypeSelect.select("modules").where("stores",typeId,"=");
		foreach (Dictionary<string,object> mod in findMods)
		{	
			ParadigmRowSet modules = this.getRowSet("modules").where("type",Convert.ToInt32(mod["id"]),"=");
			
			foreach (ParadigmRow pr in modules) {
				total += (int)Math.Floor((double)Functions.run(mod["impact1_func"],pr["upgrade"]));
			}
		}
		return total;
	}

	/// <summary>
	/// Goes negative once items exceed slots; itemSlotsOverage gives the same difference with the
	/// opposite sign.
	/// </summary>
	public int itemSlotsOpen {
		get {
			return this.itemSlots - this.itemsCount;
		}
	}

	/// <summary>
	/// Base slot count from level_functions row 21, plus the user's extra_slots column, plus
	/// whatever currency() returns for currency 47.
	/// </summary>
	public int itemSlots {
		get {
			return Convert.ToInt32(TypeSelect.select("level_functions",21)["level_func"]) + this.itemExtraSlots + this.currency(47);
		}
	}	

	/// <summary>
	/// Goes through val, so a missing user row or column counts as 0 extra slots.
	/// </summary>
	public int itemExtraSlots {
		get {
			return Convert.ToInt32(this.val("extra_slots"));
		}
	}

	/// <summary>
	/// Total inventory use, the sum of the capital, badge and remaining item counts, compared
	/// against itemSlots by the open and overage getters.
	/// </summary>
	public int itemsCount {
		get {
			int count = 0;
			count += this.itemsCountCapital;
			count += this.itemsCountBadge;
			count += this.itemsCountRest;
			return count;
		}
	}

	/// <summary>
	/// Counts only loose items: ships in no fleet and not hosted by another ship, crew in no fleet,
	/// interceptors not on a ship, plus the summed amount of every xp card row, so a stack of 5
	/// cards uses 5 slots.
	/// </summary>
	public int itemsCountRest {
		get {
			int count = 0;
			count += this["ships"].where("fleet",0,"=").where("host_ship",0,"=").count;
			count += this["crew"].where("fleet",0,"=").count;
			count += this["interceptors"].where("host_ship",0,"=").count;
			count += (int)Game.ME["xp_cards"].sum("amount");
			return count;
		}
	}

	/// <summary>
	/// Badges count by stack amount across all captain_badges rows, not by row.
	/// </summary>
	public int itemsCountBadge {
		get {
			return (int)Game.ME["captain_badges"].sum("amount");
		}
	}

	/// <summary>
	/// Capital ships joined to a fleet are subtracted from the owned total, and each of the five
	/// capital ship part tables adds only parts whose host is 0, meaning not fitted to a capital
	/// ship.
	/// </summary>
	public int itemsCountCapital {
		get {
			int count = 0;
			count += this["capital_ships"].count - this["capital_ship_joins"].count;
			count += this["capital_ship_active"].where("host",0,"=").count;
			count += this["capital_ship_passives"].where("host",0,"=").count;
			count += this["capital_ship_defense"].where("host",0,"=").count;
			count += this["capital_ship_plating"].where("host",0,"=").count;
			count += this["capital_ship_weapons"].where("host",0,"=").count;
			return count;
		}
	}

	public int itemSlotsOverage {
		get {
			return this.itemsCount - this.itemSlots;
		}
	}

	/// <summary>
	/// The player's own data is the row keyed by the empty string in the users rowset. A missing
	/// row and a null column both come back as a boxed 0, so numeric getters read 0 and
	/// Convert.ToString gives "0".
	/// </summary>
	public object val(string column) {
		ParadigmRow user = this["users"][""];
		if (user == null) {return 0;}
		object r = user[column];
		if (r == null) {return 0;}
		return r;
	}

	/// <summary>
	/// A badge type the player never held has no row and counts as 0.
	/// </summary>
	public int badgeAmount(int typeId) {
		ParadigmRow badgeRow = this["captain_badges"][typeId];
		
		if (badgeRow == null) {
			return 0;
		} else {
			return Convert.ToInt32( badgeRow["amount"] );
		}
	}

	/// <summary>
	/// Finds the lowest level, from the captain's current level up to but excluding the cap from
	/// level_functions row 20, at which the size grows past a goal; the cap itself is returned if
	/// none does. By default the goal is the current size, giving the next growth level. With toMax
	/// the goal is the max size column minus one, so the scan stops where the size reaches its
	/// maximum. calcForCrewSize switches goal and scan from fleet size to crew size.
	/// </summary>
	public int captainStartLevelToIncreaseFleetSize(ParadigmRow captain,bool toMax = false,bool calcForCrewSize = false) {
		string fieldSizeToUse = "fleet_size_max";
		if (calcForCrewSize) {
			fieldSizeToUse = "crew_size_max";
		}
		int goalFleetSize = calcForCrewSize ? captainCrewSize(captain,-1) : captainFleetSize(captain,-1);
		if (toMax) {
			//way makes is zero indexed level,which it really needs to be for other reasons when this is false
			goalFleetSize =  Convert.ToInt32(captain[fieldSizeToUse]) - 1;
		}
		int maxLevel = Convert.ToInt32(TypeSelect.select("level_functions",20)["level_func"]);
		int curLevel = Convert.ToInt32(captain["level"]);
		// Example with fleet start 2, max 5, cap 50 and current level 10: the size at 10 is
		// round(3*0.2+2) = 3, and the first level past it is 25, where 3*0.5+2 = 3.5 rounds to 4.
		for (;curLevel < maxLevel;curLevel++) {
			int possibleSize = calcForCrewSize ? captainCrewSize(captain,curLevel) : captainFleetSize(captain,curLevel);
			if (possibleSize > goalFleetSize) {
				//we found level we need to go to
				break;
			}
		}
		return curLevel;
	}

	/// <summary>
	/// Size scales linearly from fleet_size_start at level 0 to fleet_size_max at the cap from
	/// level_functions row 20, with the ratio clamped to 1 above the cap. Passing -1 means use the
	/// row's own level, so level -1 itself can't be requested. A null captain gives 1. Math.Round
	/// sends halves to the even integer: start 2, max 6, cap 40, level 5 gives 4*0.125+2 = 2.5,
	/// which rounds to 2.
	/// </summary>
	public int captainFleetSize(ParadigmRow crew,float levelOverride = -1) {
		if (crew == null) { return 1; }
		float level = Convert.ToSingle(crew["level"]);
		if (levelOverride != -1) { level = levelOverride; }
		float maxLevel = Convert.ToSingle(TypeSelect.select("level_functions",20)["level_func"]);
		float ratio = Math.Min(1f,level / maxLevel);
		int delta = Convert.ToInt32(crew["fleet_size_max"]) - Convert.ToInt32(crew["fleet_size_start"]);
		return (int)Math.Round((float)delta*ratio + Convert.ToSingle(crew["fleet_size_start"]));
	}

	/// <summary>
	/// The captain is the first crew row in the fleet with is_captain 1, passed on as found;
	/// captainFleetSize gives 1 for a null captain.
	/// </summary>
	public int fleetSize(int fleetID) {
		ParadigmRow captain = this["crew"].where("fleet",fleetID,"=").where("is_captain",1,"=").first();
		return captainFleetSize(captain);
	}

	/// <summary>
	/// Same linear scaling and rounding as captainFleetSize, over crew_size_start and
	/// crew_size_max; a null captain or one without a level value gives 1.
	/// </summary>
	public int captainCrewSize(ParadigmRow crew,float levelOverride = -1) {
		if (crew == null || crew["level"] == null) { return 1; }
		float level = Convert.ToSingle(crew["level"]);
		if (levelOverride != -1) { level = levelOverride; }
		float maxLevel = Convert.ToSingle(TypeSelect.select("level_functions",20)["level_func"]);
		float ratio = Math.Min(1f,level / maxLevel);
		int delta = Convert.ToInt32(crew["crew_size_max"]) - Convert.ToInt32(crew["crew_size_start"]);
		return (int)Math.Round((float)delta*ratio + Convert.ToSingle(crew["crew_size_start"]));
	}

	/// <summary>
	/// The fleet is whatever defaultFleet resolves to at call time, so inside the fleet hub it
	/// follows the fleet being viewed.
	/// </summary>
	public ParadigmRow getCaptainOfCurrentFleet() {
		ParadigmRow captain = this["crew"].where("fleet",this.defaultFleet.getInt("id"),"=").where("is_captain",1,"=").first();
		return captain;
	}

	/// <summary>
	/// Counts every crew row in the default fleet, the captain included.
	/// </summary>
	public int getCrewCountOfDefaultFleet() {
		int currentFleetId = this.defaultFleet.getInt("id");
		int crewCount = this["crew"].where("fleet",currentFleetId,"=").count;
		return crewCount;
	}

	public int getCrewMaxOfDefaultFleet() {
		ParadigmRow captain = getCaptainOfCurrentFleet();
		return captainCrewSize(captain);
	}

	/// <summary>
	/// Keeps, in input order, the crew whose level is below the max_level of the captain_badges row
	/// selected by the crew member's rarity.
	/// </summary>
	List<ParadigmRow> crewNotAtMaxLevel(List<ParadigmRow> crewSet) {
		List<ParadigmRow> maxedCrew = new List<ParadigmRow>();
		for (int j = 0;j < crewSet.Count;j++) {
			ParadigmRow sel = crewSet[j];
			int rarity = Convert.ToInt32(sel["rarity"]);

			var maxLevel = TypeSelect.select("captain_badges",rarity)["max_level"];
			int maxLevelInt = Convert.ToInt32(maxLevel);
			int currLevel = Convert.ToInt32(sel["level"]); 
			if (currLevel < maxLevelInt) {
				maxedCrew.Add(sel);
			}
		}
		return maxedCrew;
	}

	/// <summary>
	/// Crew in any fleet are considered first; when none can still level, the helper falls back to
	/// unassigned crew.
	/// </summary>
	public ParadigmRow logicalUpgradeCrew() {
		ParadigmRowSet assigned = Game.ME["crew"].where("fleet",0,"!=");
		ParadigmRow crew = this.upgradeHumanHelper(assigned,false);
		return crew;
	}


	/// <summary>
	/// Only captains in a fleet qualify, and capOnly stops the helper from falling back to
	/// unassigned crew, so null means no fleet captain is below max level.
	/// </summary>
	public ParadigmRow logicalUpgradeCaptain() {
		ParadigmRowSet crew = Game.ME["crew"];
		ParadigmRowSet assigned = crew.where("fleet",0,"!=").where("is_captain",1,"=");
		ParadigmRow cap = this.upgradeHumanHelper(assigned,true);
		return cap;
	}

	/// <summary>
	/// Assigned rows are sorted on level and filtered to those below their max level; the first
	/// survivor wins. The fallback takes the first unassigned crew row after sorting on rarity,
	/// without a level check. Rows come from Game.ME, not this.
	/// </summary>
	ParadigmRow upgradeHumanHelper(ParadigmRowSet assigned,bool capOnly) {
		if (assigned.count != 0) {
			List<ParadigmRow> assignBySorted = assigned.sort("level",false);
			List<ParadigmRow> assignCrewFilteredSet =  this.crewNotAtMaxLevel(assignBySorted);
			if (assignCrewFilteredSet.Count != 0) {
				return assignCrewFilteredSet[0];
			}
		}
		//if we are it means ship is all maxed out for level,but now if crew they havent achieved badge rank
		if (capOnly) { return null ; }

		ParadigmRowSet unassigned = Game.ME["crew"].where("fleet",0,"=");

		if (unassigned.count != 0) {
			List<ParadigmRow> unassignedBySorted = unassigned.sort("rarity",true);
			return unassignedBySorted[0];
		}
		return null;
	}

	/// <summary>
	/// Keeps ships whose level is below their ship type's max_level, preserving the order given, so
	/// callers sort before filtering.
	/// </summary>
	public List<ParadigmRow> shipsNotAtMaxLv(List<ParadigmRow> ships) {
		List<ParadigmRow> maxSorted = new List<ParadigmRow>();
		for (int j = 0;j < ships.Count;j++) {
			ParadigmRow sel = ships[j];
			int type = Convert.ToInt32(sel["type"]);
			object type_max_level = TypeSelect.select("ships",type)["max_level"];
			int typeMaxLevel = Convert.ToInt32(type_max_level);
			int currLevel = Convert.ToInt32(sel["level"]);
			if (currLevel < typeMaxLevel) {
				maxSorted.Add(sel);
			}
		}
		return maxSorted;
	}

	/// <summary>
	/// Gives the runner-up candidate: the second upgradable fleet ship when there are at least two,
	/// otherwise the second upgradable unassigned ship. With exactly one upgradable fleet ship the
	/// unassigned list is used.
	/// </summary>
	public ParadigmRow logicalUpgradeShipAlt() {
		List<ParadigmRow> assignedShip = getPossbileAssignedShip();
		if (assignedShip != null && assignedShip.Count > 1) {
			return assignedShip[1];
		}
		List<ParadigmRow> ship = getPossibleUnassignedShip();
		if (ship != null && ship.Count > 1) {
			return ship[1];
		}
		return null;
	}

	//this is for the logic that determines what is auto upgraded after a battle
	public ParadigmRow logicalUpgradeShip() {
		// Returns null early only when no xp card row has a positive amount, no ship is both out
		// of a fleet and unhosted, and no interceptor is unhosted. Past that, an upgradable fleet
		// ship is preferred over an unassigned one.
		bool hasXPCards = false;

		foreach (ParadigmRow xpCardRow in Game.ME["xp_cards"])
		{
			if (xpCardRow.getInt("amount") > 0)
			{
				hasXPCards = true;
				break;
			}
		}

		if (!hasXPCards && Game.ME["ships"].where("fleet",0,"=").where("host_ship",0,"=").count == 0 
		    && Game.ME["interceptors"].where("host_ship",0,"=").count == 0) {
			return null;
		}

		//worst case scenari0,there are more ships than fleet slots,but we need to make upgrade no matter what to prevent upgrade showing from false
		//not sure if we should be using it this way since it doesn't make ship actually upgradable,but this is the short term fix
		List<ParadigmRow> assignedShip = getPossbileAssignedShip();
		if (assignedShip != null && assignedShip.Count != 0) {
			return assignedShip[0];
		}

       

		List<ParadigmRow> ship = getPossibleUnassignedShip();
		if (ship != null && ship.Count != 0) {
			return ship[0];
		}

		return null;
	}

	/// <summary>
	/// Ships in any fleet, sorted on level and filtered to those below max level. Returns null
	/// rather than an empty list when none qualify, which is why callers test for null as well as
	/// count.
	/// </summary>
	private List<ParadigmRow> getPossbileAssignedShip() {
		ParadigmRowSet allShips = Game.ME["ships"];
		ParadigmRowSet ship = allShips.where("fleet",0,"!=");
		
		if (ship.count != 0) {
			List<ParadigmRow> shipBySorted = ship.sort("level",false);
			List<ParadigmRow> shipFilteredSet = shipsNotAtMaxLv(shipBySorted);
			if (shipFilteredSet.Count != 0) {
				return shipFilteredSet;
			}
		}
		return null;
	}

	/// <summary>
	/// Unassigned ships are sorted on the row's rarity column, filtered, then re-sorted on the ship
	/// type's rarity, highest first, because the comparator compares y to x. List.Sort is not
	/// stable, so ties in type rarity can lose the earlier order. The log line reports the first
	/// row before filtering.
	/// </summary>
	private List<ParadigmRow> getPossibleUnassignedShip() {
		ParadigmRowSet allShips = Game.ME["ships"];
		ParadigmRowSet showAsUnassigned = allShips.where("fleet",0,"=");
		if (showAsUnassigned.count != 0) {
			List<ParadigmRow> unassignedBySorted = showAsUnassigned.sort("rarity",true);
			Debug.Log("The first ship id " + unassignedBySorted[0]["id"]);
			List<ParadigmRow> unassignShipFilteredSet = shipsNotAtMaxLv(unassignedBySorted);
			unassignShipFilteredSet.Sort(delegate(ParadigmRow x, ParadigmRow y) {
				int rarityX = Convert.ToInt32(x.type()["rarity"]);
				int rarityY = Convert.ToInt32(y.type()["rarity"]);
				return rarityY.CompareTo(rarityX);
			});
			
			if (unassignShipFilteredSet.Count != 0) {
				return unassignShipFilteredSet;
			}
		}
		return null;
	}

	/// <summary>
	/// Looks at fleet ships not hosted by another ship, highest type rarity first, and returns the
	/// first whose type interceptors capacity exceeds the interceptors hosted on it; capacity 3
	/// with 2 hosted returns that ship. The id sort isn't guaranteed to survive the unstable rarity
	/// sort among ties.
	/// </summary>
	public ParadigmRow logicalInterceptorAssign() {
		if (Game.ME["ships"].count == 0) 
		{
			return null;
		}
		//0 means unassigned
		ParadigmRowSet shipSet = Game.ME["ships"];
		ParadigmRowSet assignedShips = shipSet.where("fleet",0,"!=").where("host_ship",0,"=");
		List<ParadigmRow> assignedShipsSorted = assignedShips.sort("id",false);
		assignedShipsSorted.Sort(delegate(ParadigmRow x, ParadigmRow y) {
			int rarityX = Convert.ToInt32(x.type()["rarity"]);
			int rarityY = Convert.ToInt32(y.type()["rarity"]);
			return rarityY.CompareTo(rarityX);
		});

		for (int j = 0;j < assignedShipsSorted.Count;j++) {
			ParadigmRow sel = assignedShipsSorted[j];
			int interceptors = Convert.ToInt32(sel.type()["interceptors"]);
			int ship_id = Convert.ToInt32(sel["id"]);
			int assignInterceptors= Game.ME["interceptors"].where("host_ship",ship_id,"=").count;
			if (interceptors- assignInterceptors >0 ) 
			{
				return sel;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first fleet ship, in rowset order, whose type escorts capacity is larger than
	/// the number of ships whose host_ship is its id; null when every fleet ship is full or there
	/// are no ships.
	/// </summary>
	public ParadigmRow logicalEscortAssign() {
		if (Game.ME["ships"].count == 0) 
		{
			return null;
		}
		//0 means unassigned
		ParadigmRowSet shipSet = Game.ME["ships"];
		ParadigmRowSet assignedShips = shipSet.where("fleet",0,"!=");

		foreach (ParadigmRow sel in assignedShips) 
		{
			int interceptors = Convert.ToInt32(sel.type()["escorts"]);
			int assignInterceptors= Game.ME["ships"].where("host_ship",sel.getInt("id"),"=").count;

			if (interceptors - assignInterceptors >0 ) 
			{
				return sel ;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns a fleet row, not a crew row: the first fleet with no crew member flagged is_captain
	/// assigned to it.
	/// </summary>
	public ParadigmRow logicalCaptainAssign() {


		//0 means unassigned
		if (Game.ME["fleets"].count == 0) {
			return null;
		}
		ParadigmRowSet fleets = Game.ME["fleets"];
		int crewCount = fleets.count;
		ParadigmRowSet crewSet = Game.ME["crew"];
		foreach (ParadigmRow sel in fleets) 
		{
			int currFleetId = Convert.ToInt32(sel["id"]);

			int countOfCaptain = crewSet.where("is_captain",1,"=").where("fleet",currFleetId,"=").count;
			if (countOfCaptain == 0) {
				return sel;
			}

		}
		return null;
	}

	/// <summary>
	/// Capacity comes from the fleet's captain via captainFleetSize, so a fleet with no captain
	/// still holds 1. Regular ships and capital ship joins both take places; the first fleet with
	/// room is returned.
	/// </summary>
	public ParadigmRow logicalShipAssign() {
		ParadigmRowSet fleets = Game.ME["fleets"];
		ParadigmRowSet ships = Game.ME["ships"];
		foreach (ParadigmRow sel in fleets) 
		{
			int currFleetId = Convert.ToInt32(sel["id"]);
			ParadigmRow captain = Game.ME["crew"].where("is_captain",1,"=").where("fleet",currFleetId,"=").first();
			int fleetSize = Game.ME.captainFleetSize(captain);
			//shp count and capital ship count
			int numberOfShipsAssigned = Game.ME["ships"].where("fleet",currFleetId,"=").count + Game.ME["capital_ship_joins"].where("fleet",currFleetId,"=").count;
		
			if (fleetSize > numberOfShipsAssigned) {
				return sel;
			}
		}
		return null;
	}

	int numOfCrewAtCurrentFleet(ParadigmRow fleet) {
		int currFleetId = Convert.ToInt32(fleet["id"]);
		int count = Game.ME["crew"].where("fleet",currFleetId,"=").count;
		return count;
	}

	/// <summary>
	/// Walks captains rather than fleets and returns the fleet row of the first captain whose fleet
	/// crew count, captain included, is below that captain's crew size; crew size 3 with 2 aboard
	/// returns the fleet.
	/// </summary>
	public ParadigmRow logicalCrewAssign() {
		ParadigmRowSet fleets = Game.ME["fleets"];
		ParadigmRowSet captains = Game.ME["crew"].where("is_captain",1,"=");
		foreach (ParadigmRow sel in captains) 
		{
			int fleetId = Convert.ToInt32(sel["fleet"]);
			ParadigmRow fleetRow = Game.ME["fleets"].where("id",fleetId,"=").first();
			int capCrewSize = Game.ME.captainCrewSize(sel);
			int curNumAssinged = this.numOfCrewAtCurrentFleet(fleetRow);
			if (capCrewSize - curNumAssinged > 0) { 
				return fleetRow;
			}
		}
		return null;
	}

	//returns 0 if no upgrades, otherwise returns level required to increase to next level
	public int captainNextShipLevel(ParadigmRow captain) {
		 // Scans from the current level up to and including the cap for the first level whose
		 // rounded size exceeds today's. With start 2, max 6, cap 40 and level 10 (size 3), level
		 // 14 gives 3.4 and stays 3, while level 15 gives 3.5, which rounds to 4, so 15 is
		 // returned.
		 int currLevel = Convert.ToInt32(captain["level"]);
		 int maxLevel = Convert.ToInt32(TypeSelect.select("level_functions",20)["level_func"]);
		 
		 if (currLevel == maxLevel) {
		 	return 0;
		 }
		 int fleetIncreaseCount = captainFleetSize(captain);

		 for (int i = currLevel;i <= maxLevel;i++) {
		 	int possibleSize = captainFleetSize(captain,i);
		 	if (possibleSize > fleetIncreaseCount) {
		 		return i;
		 	}
		 }

		 return 0; //should never hit;
	}

	/// <summary>
	/// Crew-size counterpart of captainNextShipLevel, with the same scan and the same 0 at the cap.
	/// </summary>
	public int captianNextCrewLevel(ParadigmRow captain) {
		int currLevel = Convert.ToInt32(captain["level"]);
		int maxLevel = Convert.ToInt32(TypeSelect.select("level_functions",20)["level_func"]);
		
		if (currLevel == maxLevel) {
			return 0;
		}
		int crewIncreaseCount = captainCrewSize(captain);
		
		for (int i = currLevel;i <= maxLevel;i++) {
			int possibleSize = captainCrewSize(captain,i);
			if (possibleSize > crewIncreaseCount) {
				return i;
			}
		}
		
		return 0; //should never hit;
	}

	/// <summary>
	/// Badge stacks above half the slot count (integer division, so 41 slots gives 20 and 21 badges
	/// trips it) put crew upgrades first. Otherwise the order is ship, captain, crew. Each
	/// candidate method runs twice, once to test and once to return, so the returned row comes from
	/// a fresh evaluation.
	/// </summary>
	public ParadigmRow logicalUpgrade() {
		int count = (int)Game.ME["captain_badges"].sum("amount");
		//captain badge overload
		if (count > this.itemSlots / 2) {
			if (this.logicalUpgradeCrew() != null) {
				return this.logicalUpgradeCrew();
			}
		}
		//priority ship,captain then crew
		if (logicalUpgradeShip() != null) {
			return logicalUpgradeShip();
		}
		if (logicalUpgradeCaptain() != null)
		{
			return logicalUpgradeCaptain();
		}
		if (logicalUpgradeCrew() != null)
		{
			return logicalUpgradeCrew();
		}
		return null;
	}

	/// <summary>
	/// Returns the smallest cc_upgrade threshold for the module that lies strictly above the
	/// current command center level, or 99 when no higher threshold exists.
	/// </summary>
	public int determineNextUnlockLevelForModule(int typeId) {
		int count = Game.ME["modules"].where("id",typeId,"=").count;
		var findMods = TypeSelect.select("module_maximums").where("module",typeId,"=");
		var sorted = findMods.sort("cc_upgrade",true);
		int curCCLevel = Game.ME.commandCenterLevel;
		int max = 0;
		foreach (var found in sorted) {
			if (Convert.ToInt32(found["cc_upgrade"]) < curCCLevel && Convert.ToInt32(found["max"]) > max) {
				max = Convert.ToInt32(found["max"]);
			}
		}
		int minCCAbove = 99;
		foreach (var found in sorted) {
			if (Convert.ToInt32(found["cc_upgrade"]) > curCCLevel && Convert.ToInt32(found["cc_upgrade"]) < minCCAbove) {
				minCCAbove = Convert.ToInt32(found["cc_upgrade"]);
			}
		}
		return minCCAbove;
	}


	/// <summary>
	/// Dispatches on the message's type; a missing type becomes the empty string and matches no
	/// branch. Boost and rift messages are dropped when send_time is more than 60 seconds behind
	/// ServerTime, and rift invites also need the riftInvites preference on. The callback is
	/// reached on every path and runs at once, before any modal opened here is answered.
	/// </summary>
	public void processPush(Dictionary<string,object> message,Action callback ) {
		string forType = string.Empty;
		if (message.ContainsKey("type")) {forType = string.Empty + message["type"];}
		//display popups that match

		if (forType == "boost") {
			int sendTime = Convert.ToInt32(message["send_time"]);
			if (sendTime > ServerTime.get() - 60) {
				QuickNotifs.send( Stringuistics.get("User","player_boosted",message["from"].ToString()),false);
			}
		} else if (forType == "join") {
			QuickNotifs.send(Stringuistics.get("User","player_joined_alliance",message["who"].ToString()),false);
		} else if (forType == "chat") {
			QuickNotifs.send(Stringuistics.get("User","player_posted",message["who"].ToString()),false);
		} else if (forType == "cs_boost") {
			QuickNotifs.send( Stringuistics.get("User","player_boosted_cs",message["who"].ToString()),false);
		} else if (forType == "gift") {
			QuickNotifs.send(Stringuistics.get("User","player_gift",message["from"].ToString()),false);
		} else if (forType == "ore_boost") {
			QuickNotifs.send( Stringuistics.get("User","player_boosted_salvage",message["from"].ToString()),false);
		} else if (forType == "rift" && this.riftInvites) {
			//if message was sent more than a minute ago,player was disconnected
			int sendTime = Convert.ToInt32(message["send_time"]);
			if (sendTime > ServerTime.get() - 60) {
				//possible for invite to get to a player if already in a rift
				if (!(Game.CONTROLLER.context is ContextRift) && !(Game.CONTROLLER.context is ContextRift)) {
					var buttons = new List<ModalGeneralButton>();
					int tier = -1;
					int region = -1;
					//handling older builds that dont pass thru tier and region as well
					if (!message.ContainsKey("tier") || !message.ContainsKey("region") || message["tier"] == null || message["region"] == null) {
						tier = -1;
						region = -1;
					} else {
						tier = Convert.ToInt32(message["tier"]);
						region = Convert.ToInt32(message["region"]);
					}

					// The rift context is checked again on accept, since the invite modal can stay
					// open while the player enters a rift. The room value becomes the invite code,
					// region is passed even when it is -1, and the launch waits one frame after
					// all modals close, taking Game.ME.defaultFleet at that moment.
					Action fightRiftAction = delegate {
						if (Game.CONTROLLER.context is ContextRift) {
							Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("User","already_in_rift"));
						} else {
							RiftMatchSettings riftSettings = new RiftMatchSettings();
							riftSettings.mode = RiftMatchSettings.Mode.Invite;
							riftSettings.code = message["room"] + string.Empty;
							riftSettings.region = region;
							if (Game.CONTROLLER.context is ContextFleet) {
								(Game.CONTROLLER.contextFleet.getModule<FleetHubState>() as FleetHubState).deselect();
							}
							Modal.closeAllModals();
							Game.SINGLETON.WaitOneFrame(delegate {
								new BattleLauncher(Context.CONTEXT_MODE.RIFT,Game.ME.defaultFleet,delegate {},delegate {},riftSettings);
							});
						}
					};
					// With more than one fleet the player picks a fleet first; the selected row
					// isn't passed on, so the launch reads defaultFleet.
					Action fightRiftActionInner = delegate {
						if (Game.ME["fleets"].count > 1) {
							Game.CONTROLLER.modalLauncher.selectFleet(delegate(ParadigmRow r) {
								fightRiftAction();
							},false);
						} else {
							fightRiftAction();			
						}
					};

					buttons.Add(new ModalGeneralButton(Stringuistics.get("User","decline_button"),delegate {},"grey"));
					buttons.Add(new ModalGeneralButton(Stringuistics.get("User","accept_button"),fightRiftActionInner,"orange"));
					// When either tier or region is -1 the plain invite text is used; otherwise
					// their names are looked up for the detailed text.
					if (tier == -1 || region == -1) {
						Game.CONTROLLER.modalLauncher.general(Stringuistics.get("User","rift_invite",message["from"].ToString()),buttons);
					} else {
						string tierName = TypeSelect.select("rift_tiers").where("id",tier,"=").first().getString("name",true);
						string regionName = TypeSelect.select("rift_regions").where("keycode",region,"=").first().getString("name",true);
						Game.CONTROLLER.modalLauncher.general(Stringuistics.get("User","rift_invite_detailed",message["from"].ToString(),tierName,regionName),buttons);
					}
				}
			}
		}
		callback();
	}

	/// <summary>
	/// Inside the fleet hub while viewing, the fleet on screen wins. Otherwise the id saved in
	/// PlayerPrefs under defaultFleet is used (1 when unset), falling back to fleet 1 if that row
	/// no longer exists.
	/// </summary>
	public ParadigmRow defaultFleet
	{
		get {
			if (Game.CONTROLLER.context is ContextFleet && Game.CONTROLLER.contextFleet.isViewing) {
				return Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().current;
			}
			int val = PlayerPrefs.GetInt("defaultFleet",1);
			ParadigmRow row = this["fleets"][val];
			if (row == null)	{ row = this["fleets"][1]; }
			return row;
		}
	}

	/// <summary>
	/// defense_cnode is scaled from minutes to seconds and added to defense_ctime: cnode 30 and
	/// ctime 1000 end at 2800, so at server time 2000 this returns 800, and 0 once past the end.
	/// </summary>
	public int defenseCooldownLeft {
		get {
			//prevent multiple cooldowns
			int totalCooldownSeconds = Convert.ToInt32(val("defense_cnode"))*60;
			int started = Convert.ToInt32(val("defense_ctime"));
			int ending = started + totalCooldownSeconds;
			return Math.Max(ending - ServerTime.get(),0);
		}
	}

	/// <summary>
	/// An alliance column of "0" or empty means no alliance; val already turns a missing column
	/// into "0".
	/// </summary>
	public Alliance alliance {
		get {
			string allianceId = Convert.ToString(this.val("alliance"));
			if (allianceId == "0" || allianceId == string.Empty) { return null; }
			return Game.MODEL.get(allianceId,"alliance") as Alliance;
		}
	}
	
	public int sectorStars(int sectorId) {
		ParadigmRow r = Game.ME["sectors"][sectorId];
		if (r == null) { return 0; }
		return r.getInt("most_stars");
	}

	public bool missionClaimed(int missionId) {
		return (this["missions"][missionId] != null && this["missions"][missionId].getInt("collected") == 1);
	}

	/// <summary>
	/// Only a phase beyond the stored t_phase is sent to the server, so repeated or older phases
	/// cost no request; the optional callback runs after the server replies or immediately.
	/// </summary>
	public void tutorialPhase(int p,Action callback = null) {
		int tPhase = Convert.ToInt32(this.val("t_phase"));
		if (p > tPhase) {
			Game.CONTROLLER.server.PreTutorialProgress(p,delegate(ServerRequest s) {
				if (callback != null) {callback();}
			});
		} else {
			if (callback != null) {callback();}
		}
	}

	/// <summary>
	/// Upper-case hex of the player id followed by its last decimal digit: id 1234 is 4D2 in hex,
	/// giving "4D24".
	/// </summary>
	public string referralCode {
		get {
			return (Convert.ToInt32(Game.ME.id).ToString("X") + string.Empty + (Convert.ToInt32(Game.ME.id) % 10));
		}
	}

	/// <summary>
	/// Seconds until last_ref_prize plus the interval from level_functions row 61, never below 0.
	/// </summary>
	public int timeToReferralPrize {
		get {
			int last = Convert.ToInt32(Game.ME.val("last_ref_prize"));
			return Math.Max(0,last+TypeSelect.select("level_functions",61).getInt("level_func")-ServerTime.get());		
		}
	}
	//drones move out,fleets with someone on them and target not idle(not docked)
	public int activeOperations {
		get {
			int c = 0;
			foreach (ParadigmRow row in this["fleets"]) {
				if (row.getString("status") != "idle" && row.getString("status") != "0") { c += 1; }
			}
			return c;
		}
	}

	/// <summary>
	/// Counts fleets with status "in" whose operation_time plus operation_r_time lies before the
	/// current server time.
	/// </summary>
	public int unloadableOperations {
		get {
			int c = 0;
			foreach (ParadigmRow row in this["fleets"]) {
				if (row.getString("status") == "in" && row.getInt("operation_time") + row.getInt("operation_r_time") < ServerTime.get()) { c += 1; }
			}
			return c;			
		}
	}

	public bool hasTarcticalCharge {
		get {
			int val = Convert.ToInt32(this.val("t_charge"));
			return val > 0;
		}
	}

	/// <summary>
	/// True once the amount of currency 26 reaches the threshold from level_functions row 59.
	/// </summary>
	public bool pendingAllianceGift {
		get {
			return this.currency(26) >= TypeSelect.select("level_functions",59).getInt("level_func");
		}
	}

	/// <summary>
	/// A mission counts when triggered, not yet collected and its objectives check as complete. A
	/// type frequency of "once" goes to oneTime, any other frequency to daily, and total counts
	/// both.
	/// </summary>
	public Dictionary<string,int> pendingMissions {
		get {
			Dictionary<string,int> r = new Dictionary<string, int>();
			r["daily"] = 0;
			r["oneTime"] = 0;
			r["total"] = 0;

			ParadigmRowSet missions = Game.ME["missions"];
			foreach (ParadigmRow mission in missions) {
				if (Convert.ToInt32(mission["triggered"]) == 1 && Convert.ToInt32(mission["collected"]) == 0 && MissionObjectiveChecker.complete(mission["type"])) {
					if (mission.type()["frequency"].Equals("once"))
						r["oneTime"] += 1;
					else
						r["daily"] += 1;
					r["total"] += 1;
				}
			}
			return r;
		}
	}

	public bool introduced {
		get {
			return Convert.ToInt32(this.val("intro")) == 1;
		}
	}

	public string nameOnly {
		get {
			if (this["users"][""] == null) { return "New Captain"; }
			return Convert.ToString(this.val("name"));
		}
	}

	/// <summary>
	/// With an active title, its name is wrapped in brackets, put into the title format's {0}, and
	/// the player name follows after a space: title Ace, format "{0}" and player Nova give "[Ace]
	/// Nova". A title id of "0" or empty shows the plain name.
	/// </summary>
	public string name {
		get {
			if (this["users"][""] == null) { return "New Captain"; }
			string titleId = Convert.ToString(this.val("active_title"));
			if (titleId == "0" || titleId == string.Empty) { return Convert.ToString(this.val("name")); }
			
			string tagName = "["+TypeSelect.select("titles",titleId).getString("name",true)+"]";				
			string format = TypeSelect.select("titles",titleId).getString("format",true).Replace("{0}",tagName);
			return format + " " + Convert.ToString(this.val("name"));
		}
	}

	/// <summary>
	/// Same substitution as name but without brackets or the player name; "No title" when none is
	/// set.
	/// </summary>
	public string title {
		get {
			string titleId = Convert.ToString(this.val("active_title"));
			if (titleId == "0" || titleId == string.Empty) { return "No title"; }

			string name = TypeSelect.select("titles",titleId).getString("name",true);
			string format = TypeSelect.select("titles",titleId).getString("format",true).Replace("{0}",name);
			return format;

		}
	}

	public int	schematicsCounter
	{
		// Labs are alliance modules of type 4 with upgrade above 0. A lab is idle when it has no
		// schematics_decode row keyed by its id or that row isn't busy, and ready when its
		// research time has passed or was skipped. Idle labs count only up to the number of
		// schematic types whose currency the player holds: 3 such schematics, 2 idle labs and 1
		// finished lab give min(3,2)+1 = 3.
		get	{
			//check if ur even in one
			if (Game.ME.alliance == null) { return 0; }
			//check if there are any unlocked schematics
			int has_schematic_count = 0;
			int schematicDecodeCount = 0;
			foreach (var sc in TypeSelect.select("schematics")) {
				if (Game.ME.currency(sc.getInt("currency")) > 0) {
					schematicDecodeCount += 1;
				}
			}

			int readyToUseLab = 0;
			int notReadyLabs = 0;
			ParadigmRowSet modules = Game.ME.alliance["alliance_module_placements"].where("type_id",4,"=");
			TypeRow<string,object> modType = TypeSelect.select("alliance_modules",4);
			string baseRoomsFunc = modType.getString("impact1_func",false);
			string contributionFunc = modType.getString("impact2_func",false);

			foreach (ParadigmRow module in modules) {
				//if its not active than we dont need to count it 
				if (module.getInt("upgrade") <= 0) { continue; }

				ParadigmRow currentResearch = Game.ME["schematics_decode"][module.getInt("id")];
				//not active than we dont need to count it
				if (currentResearch == null) {
					notReadyLabs += 1;
					continue;
				}
				//not active than we dont need to count it
				if (currentResearch.getInt("busy") == 0) {
					notReadyLabs += 1;
					continue;
				}
				// Research time is the lab function at the lab's upgrade level times the
				// contribution function at the schematic's rarity, floored, measured from the
				// research start.
				int	schem_rarity = currentResearch.getInt("rarity");
				int	start_time = currentResearch.getInt("start");
				//decreasing to show matching deduction with the lapse of reseachtime bar
				int researchTime = Mathf.FloorToInt(Functions.run(baseRoomsFunc,module.getInt("upgrade")) * Functions.run(contributionFunc,schem_rarity));
					
				int timeSpentTillReasearchComplets = ServerTime.get() - start_time;
				//return if decoding is finished or is sckipped!
				if (timeSpentTillReasearchComplets >= researchTime || currentResearch.getInt("skipped") == 1)
				{
					readyToUseLab +=1 ;
				}
			}

			has_schematic_count += Math.Min(schematicDecodeCount,notReadyLabs);
			has_schematic_count += readyToUseLab;	

			return has_schematic_count;
	}
}

	/// <summary>
	/// Extractors are modules of type 6; idle means both ex_time_start and cons_start are 0.
	/// </summary>
	public int idlePlanetaryExtractors {
		get {
			return Game.ME["modules"].where("type",6,"=").where("ex_time_start",0,"=").where("cons_start",0,"=").count;
		}
	}

	/// <summary>
	/// For each running extractor the JSON payout map's values are summed and divided by the hourly
	/// rate from impact1_func at its upgrade: a 600 payout at 200 per hour takes 10800 seconds, so
	/// it is ready once server time passes start plus 10800.
	/// </summary>
	public int readyPlanetaryExtractors {
		get {
			int count = 0;

			ParadigmRowSet extractors = Game.ME["modules"].where("type",6,"=").where("ex_time_start",0,">");
			foreach (ParadigmRow row in extractors) {
				float total = 0;
				string ml = row.getString("ex_payout_ml");
				Dictionary<string,object> parsedML = Json.Deserialize(ml) as Dictionary<string,object>;
				foreach (KeyValuePair<string,object> kv in parsedML) {
					total += Convert.ToInt32(kv.Value);
				}
				//amount of resources per hour
				float productionRate = Functions.run(TypeSelect.select("modules",6)["impact1_func"],row["upgrade"]);
				int seconds = (int)((total / productionRate)*3600f);
				int finishedTime = row.getInt("ex_time_start") + seconds;
				
				if (ServerTime.get() > finishedTime) {
					count += 1;
				}
			}
			return count;
		}
	}

	public int ABBucket {
		get {
			return Convert.ToInt32(this.val("ab_bucket"));
		}
	}

	/// <summary>
	/// The friends rowset is keyed by user id; any row present counts.
	/// </summary>
	public bool isFriendsWith(string userId) {
		return !(this["friends"][userId] == null);
	}

	/// <summary>
	/// Walks a JSON list of cost entries and checks only those of type "currency". At the first
	/// currency the player is short of, it opens a ResolveCurrency prompt and stops; when that
	/// resolves the whole list is checked again from the top, so success runs only once every
	/// currency entry is covered. fail goes to the prompt unchanged.
	/// </summary>
	public void resolveCurrencyML(string s, Action success,Action fail) {
		var  l = Json.Deserialize(s) as List<object>;
		foreach (object o in l) {
			var m = o as Dictionary<string,object>;
			if (Convert.ToString(m["type"]) != "currency") { continue; }
			int subtype = Convert.ToInt32(m["subtype"]);
			int amount = Convert.ToInt32(m["amount"]);
			if (this.currency(subtype) < amount) {
				new ResolveCurrency(subtype,amount,delegate {
					this.resolveCurrencyML(s,success,fail);
				},fail,ResolveCurrency.PromptMode.Prompt);
				return;
			}
		}
		success();
	}

	/// <summary>
	/// Server-synced preference defaulting to 1, so invites are accepted unless switched off.
	/// </summary>
	public bool riftInvites 
	{
		get {
			return ServerBackedPlayerPrefs.GetInt("riftInvites",1) == 1;
		}
	}

	public int totalFleetPower {
		get	{
			int result = 0;
			foreach(ParadigmRow inRow in this["fleets"]) {
				result += inRow.getInt("power");
			}
			return result;
		}
	}

	/// <summary>
	/// The item's rowset name picks which slot column of the capital ship rarity row limits it.
	/// Capital ships are tried after sorting on rarity, skipping any not joined to a fleet, and the
	/// first hosting fewer items of that kind than its slot count is returned. Items from any other
	/// rowset leave the slot name empty, giving null.
	/// </summary>
	public ParadigmRow logicalCapitalShipEquip(ParadigmRow itemToAdd) {
		ParadigmRowSet capShipJoins = Game.ME["capital_ship_joins"];
		List<ParadigmRow> capitalShips = Game.ME["capital_ships"].sort("rarity",true);
		foreach (ParadigmRow cap in capitalShips) {
			int capId = cap.getInt("id");
			ParadigmRowSet joinsForCieled = capShipJoins.where("capital_ship",capId,"=");
			if (joinsForCieled.count > 0) {

				string capShipType = itemToAdd.rowSet.name;
				int numberOfItemsEquipped = Game.ME[capShipType].where("host",capId,"=").count;
				string slotName = string.Empty;
				if (capShipType.Equals("capital_ship_active")) {
					slotName = "active_slots";
				} else if (capShipType.Equals("capital_ship_defense")) {
					slotName = "defense_slots";
				} else if (capShipType.Equals("capital_ship_passives")) {
					slotName = "passive_slots";
				} else if (capShipType.Equals("capital_ship_plating")) {
					slotName = "plating_slots";
				} else if (capShipType.Equals("capital_ship_weapons")) {
					slotName = "weapon_slots";
				}
				if (!slotName.Equals(string.Empty) && numberOfItemsEquipped < TypeSelect.select("capital_ship_rarities",cap.getInt("rarity")).getInt(slotName)) {
					return cap;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// daily_last holds a day number, server time divided by 86400: at server time 1,000,000,000
	/// the day is 11574, and a claim counts for today if daily_last is 11574 or more.
	/// </summary>
	public bool hasClaimedDailyRewardToday() {
		int daySeconds = 24*60*60; //days to seconds
		int serverTime = ServerTime.get();
		int	lastClaimedDay	= Convert.ToInt32(Game.ME.val("daily_last"));
		
		if (lastClaimedDay >= (serverTime / daySeconds)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The streak survives only if the last claim was yesterday or today: on day 11574 a daily_last
	/// of 11573 or later keeps the stored streak, while 11572 returns 0.
	/// </summary>
	public int getDailyStreak() {
		int daySeconds = 24*60*60; //days to seconds
		int serverTime = ServerTime.get();
		int	lastClaimedDay	= Convert.ToInt32(Game.ME.val("daily_last"));
		int maxClaimDay = (serverTime / daySeconds) - 1;
		
		if (lastClaimedDay < maxClaimDay) {
			return 0;
		}

		return Convert.ToInt32(Game.ME.val("daily_streak"));
	}

	public void toDefaultContext() {
		// Returns to the context mode saved under lastRequestedContext, or mode id 8 when nothing
		// is saved.
		Game.CONTROLLER.toContext(Context.getContextModeById(PlayerPrefs.GetInt("lastRequestedContext",8)));
	}
	//boolean to determine if user needs to join more to access certain features,also
	//serves to determine if there should be open up a modal window
	public bool needToJoinAlliance() {
		// True when the strongest fleet's power exceeds the threshold from level_functions row 57
		// and the user's alliance column is 0; the users row is read directly here, not through
		// val.
		int maxPowerMin = TypeSelect.select("level_functions",57).getInt("level_func");
		int joinAlliance = Convert.ToInt32(Game.ME["users"][""]["alliance"]);
		if (Game.ME["fleets"].max("power")  > maxPowerMin && joinAlliance == 0) {
			return true;
		}
		return false;
	}

	//Returns the inventory of a valid context type based on the current context's default fleet
	public List<ParadigmRow> itemsInFleet(string type,int fleetId = 1) {
		// Crew are returned directly from the default fleet. For any other type, rows hosted on
		// each ship of the default fleet are collected ship by ship; for ships, the fleet's own
		// ships are appended after those hosted escorts.
		List<ParadigmRow> outList = new List<ParadigmRow>();
		if (type == "crew") {
			outList = Game.ME[type].where("fleet",Game.ME.defaultFleet.getInt("id"),"=").sort("id",false);
		}else {
			ParadigmRowSet tmpRows = Game.ME["ships"].where("fleet",Game.ME.defaultFleet.getInt("id"),"=");
			List<int> shipIds = new List<int>();
			foreach (ParadigmRow r in tmpRows)
			{
				shipIds.Add(r.getInt("id"));
			}
			
			for (int i=0;i<shipIds.Count;i++)
			{
				outList.AddRange(Game.ME[type].where("host_ship",shipIds[i],"="));
			}
			
			if (type == "ships")
				outList.AddRange(Game.ME[type].where("fleet",Game.ME.defaultFleet.getInt("id"),"=").sort("id",false));
		}
		return outList;
	}

	public List<ParadigmRow> getShipsInFleet(int fleetId) {
		return this["ships"].where("fleet",fleetId,"=").sort("id",false);
	}

	/// <summary>
	/// Escorts have fleet 0 and a host_ship naming a fleet ship; the match looks host_ship up in
	/// the fleet rowset's rows dictionary, so it depends on those rows being keyed by the same id
	/// string.
	/// </summary>
	public List<ParadigmRow> getEscortsInFleet(int fleetId) {
		List<ParadigmRow> result = new List<ParadigmRow>();
		ParadigmRowSet shipsInFleet = this["ships"].where("fleet",fleetId,"=");

		ParadigmRowSet escorts = this["ships"].where("fleet",0,"=");

		foreach (ParadigmRow r in escorts) {
			if (shipsInFleet.rows.ContainsKey(r.getString("host_ship"))) {
				result.Add(r);
			}
		}

		return result;
	}

	/// <summary>
	/// Same host lookup as escorts, over interceptors with a nonzero host_ship.
	/// </summary>
	public List<ParadigmRow> getInterceptorsInFleet(int fleetId) {
		List<ParadigmRow> result = new List<ParadigmRow>();
		ParadigmRowSet shipsInFleet = this["ships"].where("fleet",fleetId,"=");

		ParadigmRowSet interceptors = this["interceptors"].where("host_ship",0,"!=");

		foreach (ParadigmRow r in interceptors) {
			if (shipsInFleet.rows.ContainsKey(r.getString("host_ship"))) {
				result.Add(r);
			}
		}

		return result;
	}

	public List<ParadigmRow> getCrewInFleet(int fleetId) {
		return this["crew"].where("fleet",fleetId,"=").sort("id",false);
	}

	public int getNumberEquippedInBay(int bayId,int fleetId = 0) {
		// A fleetId of 0 or less means the default fleet. Each slot type defined for the bay
		// counts once if the fleet has a slot row of that type whose contains is nonzero; the type
		// id is compared as a string.
		fleetId = fleetId <= 0 ? this.defaultFleet.getInt("id") : fleetId; 
		int equipCount = 0;
		var requiredCapSlots = TypeSelect.select("fleet_slots").where("bay_index",bayId,"=");
		foreach(var slotType in requiredCapSlots) {
			ParadigmRowSet fSlots = this["fleet_slots"].where("fleet_id",fleetId,"=").where("type",slotType["id"].ToString(),"=");
			if (fSlots != null && fSlots.count > 0 && fSlots.first().getInt("contains") != 0) {
				equipCount += 1;
			}
		}

		return equipCount;
	}

	public int vip {
		get {
			// Clamped to at least 1, so a missing vip column reads as level 1.
			return Math.Max(1,Convert.ToInt32(val("vip")));
		}
	}

	public int vipUntil {
		get {
			return Convert.ToInt32(Game.ME.val("vip_until"));
		}
	}

	public int vipTimeLeft {
		get {
			return Math.Max(0,vipUntil-ServerTime.get());		
		}
	}

	public int freeConstructionSkipTime {
		get {
			// Uses VIP benefit 2 only when its vip_level is at or below the player's VIP level and
			// VIP time remains, then floors its function evaluated at the VIP level.
			var bf_used_module = TypeSelect.select("vip_benefits").where("id",2,"=").where("vip_level",this.vip,"<=").first();
			if (bf_used_module == null) { return 0; }
			if (this.vipTimeLeft <= 0) { return 0; }

			float contributionRate = Functions.run(bf_used_module.getString("impact_func1",false),Game.ME.vip);
			
			return Mathf.FloorToInt(contributionRate);
		}
	}

	public float vipPlatingBonus {
		get {
			float? r = quickVipFunction(3);
			if (r == null) { return 0; }
			return (float)r;
		}
	}

	public float vipSpeedBonus {
		get {
			float? r = quickVipFunction(4);
			if (r == null) { return 0; }
			return (float)r;
		}
	}

	/// <summary>
	/// Maps resource ids to VIP benefit ids and turns the percentage into a multiplier: 25 gives
	/// 1.25. Unlisted resources and locked benefits give 1. Remaining VIP time is not checked here,
	/// unlike vipXPCardBonus.
	/// </summary>
	public float vipResourceBonusMultipler(int resourceId) {
		float? r = null;
		if (resourceId == 3) { r = quickVipFunction(5); }
		if (resourceId == 4) { r = quickVipFunction(6); }
		if (resourceId == 5) { r = quickVipFunction(7); }
		if (resourceId == 6) { r = quickVipFunction(8); }
		if (resourceId == 15) { r = quickVipFunction(12); }
		if (resourceId == 16) { r = quickVipFunction(13); }
		if (resourceId == 17) { r = quickVipFunction(14); }
		if (r == null) { return 1f; }
		return ( (float)r / 100f) + 1f;
	}

	public float vipXPCardBonus {
		
		get {
			// Expired VIP time gives a multiplier of 1 before the benefit level is looked at.
			if (vipTimeLeft <= 0) {
				return 1f;
			}
			float? r = quickVipFunction(10);
			if (r == null) { return 1f; }
			return ( (float)r / 100f) + 1f;
		}
	}

	public float vipPackageDiscount {
		get {
			float? r = quickVipFunction(11);
			if (r == null) { return 1f; }
			// The percentage becomes a price factor: 20 gives 0.8, and no benefit gives 1.
			return 1f - ( (float)r / 100f);
		}
	}

	/// <summary>
	/// Returns null when the benefit's vip_level exceeds the player's VIP level, else its
	/// impact_func1 evaluated at the VIP level; remaining VIP time is left to callers.
	/// </summary>
	public float? quickVipFunction(int id) {
		TypeRow<string,object> bf_used_module = TypeSelect.select("vip_benefits",id);
		if (bf_used_module.getInt("vip_level") > this.vip) {
			return null;
		}
		return Functions.run(bf_used_module.getString("impact_func1",false),Game.ME.vip);
	}

	public bool pastEarlyGameCutoff() {
		return (EvaluateCondition.evaluate("count,sectors") > 2);
	}

	/// <summary>
	/// Builds JSON with the object's type, id and a data map. Ships, escorts, interceptors and crew
	/// come only from the default fleet, keyed by row id with each row's nativeData, and escorts
	/// share the ships map with fleet ships. The included rowsets are copied whole from nativeData.
	/// A map key appears only when it has a row, so an empty fleet sends no ships key.
	/// </summary>
	public string serializeForRift() {
		Dictionary<string,object> result = new Dictionary<string, object>();
		result["type"] = this.type;
		result["id"] = this.id;
		Dictionary<string,object> data = new Dictionary<string, object>();
		List<string> include = new List<string>();

		include.Add("capital_ship_active");
		include.Add("capital_ship_defense");
		include.Add("capital_ship_joins");
		include.Add("capital_ship_passives");
		include.Add("capital_ship_plating");
		include.Add("capital_ship_weapons");
		include.Add("capital_ships");
		include.Add("fleets");
		include.Add("users");
		include.Add("vip");
		include.Add("weaponry");

		int fleetId = this.defaultFleet.getInt("id");

		List<ParadigmRow> shipsInFleet = Game.ME.getShipsInFleet(fleetId);
		List<ParadigmRow> escortsInFleet = Game.ME.getEscortsInFleet(fleetId);
		List<ParadigmRow> interceptorsInFleet = Game.ME.getInterceptorsInFleet(fleetId);
		List<ParadigmRow> crewsInFleet = Game.ME.getCrewInFleet(fleetId);

		Dictionary<string,ParadigmRow> shipsById = new Dictionary<string,ParadigmRow>();
		Dictionary<string,ParadigmRow> escortsById = new Dictionary<string,ParadigmRow>();
		Dictionary<string,ParadigmRow>  interceptorsById = new Dictionary<string,ParadigmRow>();

		foreach (ParadigmRow r in shipsInFleet) {
			// Dictionary.Add throws on a repeated key; fleet ships carry a nonzero fleet while
			// escorts carry fleet 0, so the two sources don't share ids.
			if (!data.ContainsKey("ships")) { data.Add("ships",new Dictionary<string,object>()); }
			(data["ships"] as Dictionary<string,object>).Add(r.getString("id"),r.nativeData);
		}
		foreach (ParadigmRow r in escortsInFleet) {
			if (!data.ContainsKey("ships")) { data.Add("ships",new Dictionary<string,object>()); }
			(data["ships"] as Dictionary<string,object>).Add(r.getString("id"),r.nativeData);
		}
		foreach (ParadigmRow r in interceptorsInFleet) {
			if (!data.ContainsKey("interceptors")) { data.Add("interceptors",new Dictionary<string,object>()); }
			(data["interceptors"] as Dictionary<string,object>).Add(r.getString("id"),r.nativeData);
		}
		foreach (ParadigmRow r in crewsInFleet) {
			if (!data.ContainsKey("crew")) { data.Add("crew",new Dictionary<string,object>()); }
			(data["crew"] as Dictionary<string,object>).Add(r.getString("id"),r.nativeData);
		}

		// ships, crew and interceptors aren't in the include list, so the keys built above are not
		// added a second time here.
		foreach (KeyValuePair<string,object> kv in this.nativeData) {
			if (include.Contains(kv.Key)) {
				data.Add(kv.Key,kv.Value);
			}
		}
		result["data"] = data;
		return Json.Serialize(result);
	}

	public bool isPrestigingShips {
		get {
			return Game.ME["ships"].where("prestige_time",0,">").count > 0;
		}
	}

	public bool prestigeFinished {
		get {
			// True when any ship has a prestige_time set that is already earlier than server time.
			return Game.ME["ships"].where("prestige_time",0,">").where("prestige_time",ServerTime.get(),"<").count > 0;
		}
	}

	public int skinsInInventory {
		get {
			int count = 0;
			ParadigmRowSet skins = Game.ME["skins"];
			// Sums the count column, so stacked skins count individually.
			foreach (ParadigmRow skin in skins) {
				count += skin.getInt("count");
			}
			return count;
		}
	}

	public bool ladderJoined(int id) {
		// A missing ladders rowset means none joined; the id is matched as a string.
		if (Game.ME["ladders"] == null) {
			return false;
		}
		return Game.ME["ladders"].where("id",id.ToString(),"=").count > 0;
	}
}

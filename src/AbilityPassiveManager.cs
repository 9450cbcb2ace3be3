/*
 * Collects the passive abilities for the current game context into one ordered list that
 * AbilityPassiveApplicator reads. The constructor picks a battle, rift or rush setup, and each
 * setup gathers fleets either directly or through users. addForFleet turns a fleet's crew, escorts
 * and capital ship modules into PassiveAbility records through register. Processed fleet rows are
 * remembered, so a fleet reached twice contributes its passives once.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class AbilityPassiveManager
{
	private AbilityCore _core;
	private RiftPassiveInstantiator _riftPassiveInstantiator;
	public AbilityPassiveManager (AbilityCore core)
	{
		_core = core;
		init();
	}

	/// <summary>
	/// One passive ability instance: its ability type row, the level to apply it at, and its source
	/// row (a crew, escort ship or capital ship row). The applicator uses the source row to find
	/// the creator and the targets.
	/// </summary>
	public class PassiveAbility {
		public TypeRow<string, object> type;
		public int level;
		public ParadigmRow row;
		public BaseItem otherItem;
		public PassiveAbility(int typeId, int level, ParadigmRow row, BaseItem otherItem = null) {
			this.type = TypeSelect.select("abilities", typeId);
			this.level = level;
			this.row = row;
			this.otherItem = otherItem;
		}
	}

	private List<PassiveAbility> _all = new List<PassiveAbility>();
	public List<PassiveAbility> all {
		get {
			return _all;
		}
	}
	/// <summary>
	/// Fleet rows already passed through addForFleet. They are checked with List.Contains, so a
	/// repeat is detected through the row's equality.
	/// </summary>
	private List<ParadigmRow> _processFleets = new List<ParadigmRow>();

	/// <summary>
	/// Only the rift context creates the instantiator, so in other contexts this does nothing.
	/// </summary>
	public void dispose() {
		if (_riftPassiveInstantiator != null) {
			_riftPassiveInstantiator.dispose ();
			_riftPassiveInstantiator = null;
		}
	}

	/// <summary>
	/// Each weapon clone is inserted at index 0, so clones end up in reverse order among
	/// themselves. Registering clones A then B gives B, A, followed by all other passives in
	/// registration order.
	/// </summary>
	public void register(PassiveAbility p) {
		// Make sure weapon_clones (Borons) activate first
		if (p.type.getString("impact", false) == "weapon_clone")
			_all.Insert (0, p);
		else
			_all.Add (p);
	}

	/// <summary>
	/// Any other context registers nothing, and the list stays empty.
	/// </summary>
	private void init() {
		if (Game.CONTROLLER.context is ContextBattle) {
			initForBattle ();
		} else if (Game.CONTROLLER.context is ContextRift) {
			initForRift ();
		} else if (Game.CONTROLLER.context is ContextRush) {
			initForRush ();
		}
	}

	private void initForRush() {
		if (Game.CONTROLLER.contextRush.fleet != null) {
			addForFleet(Game.CONTROLLER.contextRush.fleet);
		}
		// User ids already expanded, so a user listed several times in the sector's attack group
		// adds their fleets only once. Entries without a "user" key are skipped.
		List<int> seen = new List<int> ();
		TypeRow<string, object> sectorType = TypeSelect.select ("sectors2", Game.CONTROLLER.contextRush.sectorId);
		List<object> group = Json.Deserialize(sectorType.getString("attack_group", false)) as List<object>;
		foreach (object o in group) {
			if (!(o as Dictionary<string, object>).ContainsKey("user")) continue;
			int usrId = Convert.ToInt32((o as Dictionary<string, object>)["user"]);
			if (!seen.Contains(usrId)) {
				seen.Add (usrId);
				addForUser (Game.MODEL.get(usrId.ToString(), "user") as User);
			}
		}
	}

	private void initForBattle() {
		if (Game.CONTROLLER.contextBattle.fleet != null) {
			addForFleet(Game.CONTROLLER.contextBattle.fleet);
		}
		if (Game.CONTROLLER.contextBattle.defenseFleet != null) {
			addForFleet(Game.CONTROLLER.contextBattle.defenseFleet);
		}
		// Only "advancedbattle" sectors add more fleets. Each attack_group entry is a list whose
		// first element is a fleet id in the target user's fleets.
		if (Game.CONTROLLER.contextBattle.sector != 0) {
			TypeRow<string, object> sector = TypeSelect.select("sectors2", Game.CONTROLLER.contextBattle.sector);
			if (sector != null) {
				if (sector.getString("type", false) == "advancedbattle") {
					User user = Game.MODEL.get(sector.getString("target_id", false), "user") as User; 
                    string json = sector.getString("attack_group", false);
                    List<object> group = Json.Deserialize (json) as List<object>;
					foreach (object o in group) {
						List<object> oa = o as List<object>;
						int fleetId = Convert.ToInt32(oa[0]);
						ParadigmRow fleet = user["fleets"][fleetId];
						addForFleet(fleet);
					}
				}
			}
		}
	}

	private void initForRift() {
		// addForUser and addForFleet are passed to the instantiator as callbacks, so fleets it
		// adds go through the same duplicate check.
		_riftPassiveInstantiator = new RiftPassiveInstantiator (addForUser, addForFleet);
	}

	private void addForUser(User u) {
		foreach (ParadigmRow fleet in u["fleets"]) {
			addForFleet(fleet);
		}
	}

	private void addForFleet(ParadigmRow fleet) {
		if (_processFleets.Contains(fleet)) {
			return;
		} else {
			_processFleets.Add (fleet);
		}

		// The owning User comes from the fleet row's row set, so crew, ships and capital ship
		// joins are all read from that user's tables and filtered by this fleet's id.
		User u = fleet.rowSet.paradigmObject as User;
		int fleetId = fleet.getInt ("id");
		ParadigmRowSet crew = u ["crew"].where ("fleet", fleetId, "=");
		foreach (ParadigmRow c in crew) {
			addForCrew (c);
		}
		ParadigmRowSet ships = u ["ships"].where ("fleet", fleetId, "=");
		foreach (ParadigmRow ship in ships) {
			// Host ships (host_ship 0) add no passive here. Only escorts contribute, through their
			// escort_bonus.
			int hostId = ship.getInt ("host_ship");
			if (hostId == 0) {
				// Is a ship
				continue;
			} else {
				// Is an escort
				addForEscort(ship);
			}
		}
		foreach (ParadigmRow capShipJoin in u["capital_ship_joins"].where ("fleet", fleetId, "=")) {
			ParadigmRow capShip = u["capital_ships"][capShipJoin.getInt("capital_ship")];
			addForCapShip(capShip);
		}

	}

	private void addForCrew(ParadigmRow crew) {
		// A value of 0 means the crew member has no passive ability. Otherwise the crew's level
		// becomes the ability level.
		int crew_passive_ability = crew.getInt ("passive_ability");
		if (crew_passive_ability != 0) {
			int level = crew.getInt ("level");
			PassiveAbility passive = new PassiveAbility(crew_passive_ability, level, crew);
			register (passive);
		}

	}


	private void addForEscort(ParadigmRow escort) {
		int escort_bonus = escort.getInt ("escort_bonus");
		if (escort_bonus != 0) {
			int level = escort.getInt ("level");
			PassiveAbility passive = new PassiveAbility (escort_bonus, level, escort);
			register (passive);
		}

	}

	/// <summary>
	/// Scans five module tables for rows hosted on this capital ship and registers each linked
	/// ability whose nature is "passive", at the module's "upgrade" level. Active, defense and
	/// passive modules take the ability id from their type row, while plating and weapons read
	/// their own "ability" column. An id of 0 means no ability. The capital ship row is the source
	/// of every record made here, so the applicator resolves its fleet through capital_ship_joins.
	/// </summary>
	private void addForCapShip(ParadigmRow capShip) {
		User u = capShip.rowSet.paradigmObject as User;
		int capShipId = capShip.getInt("id");
		foreach (ParadigmRow active in u["capital_ship_active"].where("host", capShipId, "=")) {
			if (active.type ().getInt ("ability") == 0) {
				continue;
			}
			TypeRow<string, object> ability = TypeSelect.select ("abilities", active.type ().getInt ("ability"));
			if (ability.getString ("nature", false).Equals ("passive")) {
				Debug.Log(ability.getString ("name", true));
				PassiveAbility passive = new PassiveAbility (ability.getInt ("id"), active.getInt ("upgrade"), capShip);
				register (passive);
			}
		}
		foreach (ParadigmRow defense in u["capital_ship_defense"].where("host", capShipId, "=")) {
			if (defense.type ().getInt ("ability") == 0) {
				continue;
			}
			TypeRow<string, object> ability = TypeSelect.select ("abilities", defense.type ().getInt ("ability"));
			if (ability.getString ("nature", false).Equals ("passive")) {
				PassiveAbility passive = new PassiveAbility (ability.getInt ("id"), defense.getInt ("upgrade"), capShip);
				register (passive);
			}
		}
		foreach (ParadigmRow passive in u["capital_ship_passives"].where("host", capShipId, "=")) {
			if (passive.type ().getInt ("ability") == 0) {
				continue;
			}
			TypeRow<string, object> ability = TypeSelect.select ("abilities", passive.type ().getInt ("ability"));
			if (ability.getString ("nature", false).Equals ("passive")) {
				PassiveAbility p = new PassiveAbility (ability.getInt ("id"), passive.getInt ("upgrade"), capShip);
				register (p);
			}
		}
		foreach (ParadigmRow plating in u["capital_ship_plating"].where("host", capShipId, "=")) {
			int type_ability = plating.getInt ("ability");
			if (type_ability == 0) {
				continue;
			}
			TypeRow<string, object> ability = TypeSelect.select ("abilities", type_ability);
			if (ability.getString ("nature", false).Equals ("passive")) {
				PassiveAbility passive = new PassiveAbility (ability.getInt ("id"), plating.getInt ("upgrade"), capShip);
				register (passive);
			}
		}
		foreach (ParadigmRow weapon in u["capital_ship_weapons"].where("host", capShipId, "=")) {
			int type_ability = weapon.getInt ("ability");
			if (type_ability == 0) {
				continue;
			}
			TypeRow<string, object> ability = TypeSelect.select ("abilities", type_ability);
			if (ability.getString ("nature", false).Equals ("passive")) {
				PassiveAbility passive = new PassiveAbility (ability.getInt ("id"), weapon.getInt ("upgrade"), capShip);
				register (passive);
			}
		}

	}
}

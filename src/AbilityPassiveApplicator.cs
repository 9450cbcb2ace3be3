/*
 * Decides which registered passive abilities reach a given craft and applies them. applyTo walks
 * the manager's list in order, and the private predicates compare the craft with each ability's
 * source row by owning player, fleet id, host ship or craft type. Fleet ids and hosts come from
 * the source row's row set name ("crew", "ships", "interceptors", "capital_ships") and its "fleet"
 * and "host_ship" columns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilityPassiveApplicator
{
	private AbilityCore _core;
	public AbilityPassiveApplicator (AbilityCore core)
	{
		_core = core;
	}

	/// <summary>
	/// List order matters because weapon_clone abilities sit at the front and are applied before
	/// the rest. The creator is looked up again for each matching ability, from that ability's own
	/// source row.
	/// </summary>
	public void applyTo(BaseCraft i) {
		List<AbilityPassiveManager.PassiveAbility> all = _core.abilityPassiveManager.all;
		BaseCraft creator = null;
		for (int k = 0; k < all.Count; k ++) {
			AbilityPassiveManager.PassiveAbility ability = all[k];
			if (passiveAppliesTo(i, ability)) {
				creator = findCreator(ability);
				_core.abilityFactory.applyAbility(creator, Convert.ToInt32(ability.type["id"]), ability.level, i, ability.otherItem);
			}
		}
	}

	/// <summary>
	/// Target names that match no branch fall through to false, and so does "self" when the rows
	/// differ. The "host" case checks neither team nor fleet, only that the craft is the host ship
	/// of the source row.
	/// </summary>
	private bool passiveAppliesTo(BaseCraft i, AbilityPassiveManager.PassiveAbility ability) {
		string targets = Convert.ToString(ability.type["targets"]);
		if (string.CompareOrdinal(targets, "self") == 0) {
			if (i.row == ability.row) {
				return true;
			}
		} else {
			bool sameFleet_ = sameFleet(i, ability);
			if (string.CompareOrdinal(targets, "interceptors") == 0) {
				return sameFleet_ && i is BaseInterceptor;
			} else if (string.CompareOrdinal(targets, "escorts") == 0) {
				return sameFleet_ && i is BaseEscort;
			} else if (string.CompareOrdinal(targets, "hosts") == 0) {
				return sameFleet_ && i is BaseShip;
			} else if (string.CompareOrdinal(targets, "fleet") == 0) {
				return sameFleet_;
			} else if (string.CompareOrdinal(targets, "fleet_not_self") == 0) {
				if (i.row == ability.row) {
					return false;
				}
				return sameFleet_;
			} else if (string.CompareOrdinal(targets, "host") == 0) {
				return i is BaseShip && (i as BaseShip).row == hostOfRow(ability.row);
			}
			// Squadron targets are only reached after every fleet-based target name has been ruled
			// out.
			bool sameSquadron_ = sameSquadron(i, ability);
			if (string.CompareOrdinal(targets, "host_total") == 0) {
				return sameSquadron_;
			} else if (string.CompareOrdinal(targets, "squadron_interceptors") == 0) {
				return i is BaseInterceptor && sameSquadron_;
			} else if (string.CompareOrdinal(targets, "host_escorts_total") == 0) {
				return (i is BaseShip || i is BaseEscort) && sameSquadron_;
			}
		}
		return false;
	}

	private BaseCraft findCreator(AbilityPassiveManager.PassiveAbility p) {
		return Game.CONTROLLER.context.getModule<PlayerManager>().rowToCraft(p.row);
	}

    /// <summary>
    /// A null source row counts as a different team. Otherwise the craft's player must be the one
    /// PlayerManager returns for the User that owns the source row's row set.
    /// </summary>
    private bool sameTeams(BaseCraft i, AbilityPassiveManager.PassiveAbility ability)
    {
		ParadigmRow row = ability.row;
		if (row != null) {
			return i.player == _core.context.getModule<PlayerManager>().GetPlayer(row.rowSet.paradigmObject as User);
		}
		return false;
    }

	private bool sameFleet(BaseCraft i, AbilityPassiveManager.PassiveAbility ability) {
		if (!sameTeams(i, ability)) return false;
		return i.fleet.fleetId == fleetId(ability);
	}

    private bool sameSquadron(BaseCraft i, AbilityPassiveManager.PassiveAbility ability) {
		ParadigmRow ownerRow = ability.row;
		string ownerRowSetName = ownerRow.rowSet.name;
		if (string.CompareOrdinal(ownerRowSetName, "ships") == 0 || string.CompareOrdinal(ownerRowSetName, "interceptors") == 0) {
			// Example: an interceptor row with host_ship 7 and an escort row with host_ship 7 both
			// resolve to ships[7], so they count as one squadron.
			return hostOfItem(i) == hostOfRow(ability.row);
		}
		return false;
	}

	private ParadigmRow hostOfItem(BaseCraft i) {
		return hostOfRow(i.row);
	}

	/// <summary>
	/// Interceptors and escorts (ship rows with a nonzero host_ship) resolve to the ships row they
	/// point at. A ship with host_ship 0 is its own host, and rows from any other set give null.
	/// </summary>
	private ParadigmRow hostOfRow(ParadigmRow row) {
		ParadigmRowSet rowSet = row.rowSet;
		string rowSetName = rowSet.name;
		int hostId = row.getInt("host_ship");
		if (string.CompareOrdinal(rowSetName, "interceptors") == 0 || (string.CompareOrdinal(rowSetName, "ships") == 0 && hostId != 0)) {
			return rowSet.paradigmObject["ships"][hostId];
		} else if (string.CompareOrdinal(rowSetName, "ships") == 0 && hostId == 0) {
			return row;
		}
		return null;
	}

	/// <summary>
	/// Returns 0 whenever no fleet can be found. A ship row uses its own "fleet" when that is
	/// nonzero and otherwise its host's, so an escort with fleet 0 and host_ship 4 takes the fleet
	/// of ships[4]. Interceptors take the host's fleet, and a capital ship takes the fleet of the
	/// first capital_ship_joins row that names its id.
	/// </summary>
	private int fleetId(AbilityPassiveManager.PassiveAbility ability) {
		ParadigmRow row = ability.row;
		ParadigmRowSet rowSet = row.rowSet;
		string rowSetName = rowSet.name;
		if (string.CompareOrdinal(rowSetName, "crew") == 0) {
			return row.getInt("fleet");
		} else if (string.CompareOrdinal(rowSetName, "ships") == 0) {
			int fleet = row.getInt("fleet");
			if (fleet != 0) {
				return fleet;
			}
			int hostId = row.getInt("host_ship");
			if (hostId == 0) return 0;
			ParadigmRow host = rowSet.paradigmObject["ships"][hostId];
			return host.getInt("fleet");
		} else if (string.CompareOrdinal(rowSetName, "interceptors") == 0) {
			int hostId = row.getInt("host_ship");
			if (hostId == 0) return 0;
			ParadigmRow host = rowSet.paradigmObject["ships"][hostId];
			return host.getInt("fleet");
		} else if (string.CompareOrdinal(rowSetName, "capital_ships") == 0) {
			ParadigmRow join = rowSet.paradigmObject["capital_ship_joins"].where("capital_ship", row.getInt("id"), "=").first();
			if (join != null) {
				return join.getInt("fleet");
			}
		}
		return 0;
	}

}

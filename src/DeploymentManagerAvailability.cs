/*
 * Keeps the deployment bookkeeping for one battle: which ship rows wait, which are on the field,
 * how often each was deployed, each capital ship's queue of active ability rows, disabled
 * abilities and unused crew. wasDeployed moves a row from the available list to the deployed list,
 * and undeployShip moves it back. Deployment cost is the rift_cost from type tables, and ability
 * affordability compares the manager's castCost with current tactical points. Liveness is read
 * from the spawned object, or from DestroyedItemTracker when no object exists.
 */
using System.Collections.Generic;

public class DeploymentManagerAvailability
{
	private DeploymentManager _deploymentManager;
	private List<ParadigmRow> _availableShips = new List<ParadigmRow> ();
	private List<ParadigmRow> _deployedShips = new List<ParadigmRow> ();
	/// <summary>
	/// Per capital ship, its unused active ability rows in table order; filled in addShip and
	/// drained from the front by capShipAbility.
	/// </summary>
	private Dictionary<ParadigmRow,List<ParadigmRow>> _capShipAbilities = new Dictionary<ParadigmRow, List<ParadigmRow>> ();
	/// <summary>
	/// Counts every deployment of a row, including redeployments after undeployShip; rows never
	/// deployed have no entry.
	/// </summary>
	private Dictionary<ParadigmRow,int> _deploymentCount = new Dictionary<ParadigmRow, int> ();
	/// <summary>
	/// Kept free of duplicates by toggleAbilityFor.
	/// </summary>
	private List<ParadigmRow> _disabledAbilities = new List<ParadigmRow>();
	private bool _captainActiveAvailable = true;
	private List<ParadigmRow> _availableRiftCrew = new List<ParadigmRow> ();
	private List<ParadigmRow> _usedRiftCrew = new List<ParadigmRow> ();


	public DeploymentManagerAvailability (DeploymentManager deploymentManager)
	{
		_deploymentManager = deploymentManager;
	}

	public void addShip (ParadigmRow ship)
	{
		_availableShips.Add (ship);
		if (ship.rowSet.name == "capital_ships")
		{
			_capShipAbilities[ship] = new List<ParadigmRow>();
			// Collects the player's capital_ship_active rows whose host equals this ship's id.
			foreach (ParadigmRow row in Game.ME["capital_ship_active"].where("host", ship.getInt("id")))
			{
				_capShipAbilities[ship].Add(row);
			}
		}

	}

	public void addRiftCrew (ParadigmRow crew)
	{
		_availableRiftCrew.Add (crew);
	}

	public void usedRiftCrew (ParadigmRow crew)
	{
		_availableRiftCrew.Remove (crew);
		_usedRiftCrew.Add (crew);
	}

	public bool isRiftCrewAvailable (ParadigmRow crew)
	{
		return _availableRiftCrew.Contains (crew);
	}

	public void undeployShip (ParadigmRow ship)
	{
		_availableShips.Add (ship);
		_deployedShips.Remove (ship);
	}

	public bool isAvailable (ParadigmRow ship)
	{
		return _availableShips.Contains (ship);
	}

	public bool isAbilityAvailable (ParadigmRow ship)
	{
		if (isDestroyed (ship))
		{
			return false;
		}
		if (ship.rowSet.name == "capital_ships")
		{
			// A capital ship needs at least one unused ability row, and it must have gone through
			// addShip so its queue entry exists.
			return canAffordAbilityOfShip (ship) && _capShipAbilities[ship].Count > 0;
		}

		return canAffordAbilityOfShip (ship);
	}

	public bool isAbilityDisabled (ParadigmRow ship)
	{
		for (int i = 0; i < _disabledAbilities.Count; i++)
		{
			if (_disabledAbilities[i] == ship)
			{
				return true;
			}
		}
		return false;
	}

	public bool isDeployed (ParadigmRow ship)
	{

		return _deployedShips.Contains (ship);
	}

	public bool isDestroyed (ParadigmRow ship)
	{
		// Checks the spawned object first; with no object, the destroyed tracker decides.
		BaseItem obj = getShipObject (ship);
		if (obj == null)
		{
			//a ship that has been used already add to the destroyed item tracker
			return Game.CONTROLLER.context.getModule<DestroyedItemTracker> ().isDestroyed (ship);
		}
		return obj.vitals.isDestroyed;
	}

	private bool canAffordAbilityOfShip (ParadigmRow ship)
	{
		if (ship.rowSet.name == "capital_ships")
		{
			return true;
		}
		// Passes when the cast cost is at most the current tactical points, e.g. cost 4 with 4
		// points.
		return _deploymentManager.castCost (ship) <= _deploymentManager.context.getModule<TacticalPoints> ().points;
	}

	private BaseItem getShipObject (ParadigmRow ship)
	{
		if (ship.rowSet.name == "capital_ships")
		{
			return _deploymentManager.context.getModule<PlayerManager> ().rowToCapShip (ship);
		}

		return _deploymentManager.context.getModule<PlayerManager> ().rowToShip (ship);
	}

	public void wasDeployed (ParadigmRow ship)
	{
		// The count grows before the list move, so it also records redeployments.
		incrementDeploymentCount (ship);
		_deployedShips.Add (ship);
		_availableShips.Remove (ship);
	}

	public bool anythingAvailable
	{
		get
		{
			return _availableShips.Count > 0;
		}
	}

	public bool captainAbilityAvailable
	{
		get
		{
			return _captainActiveAvailable;
		}
		set
		{
			_captainActiveAvailable = value;
		}
	}

	public void captainAbilityUsed ()
	{
		_captainActiveAvailable = false;
	}

	public int undeployedShipCount
	{
		get
		{
			return _availableShips.Count;
		}
	}

	public int shipsDeployed
	{
		get
		{
			return _deployedShips.Count;
		}
	}

	public List<ParadigmRow>
		availableShips
	{
		get
		{
			return _availableShips;
		}
	}

	public bool shipAvailable (ParadigmRow ship)
	{
		return _availableShips.Contains (ship);
	}

	/// <summary>
	/// Returns the first queued row, or null when none remain; with remove false it only looks.
	/// </summary>
	public ParadigmRow capShipAbility (ParadigmRow capShip, bool remove = true)
	{
		if (_capShipAbilities[capShip].Count == 0)
		{
			return null;
		}
		ParadigmRow first = _capShipAbilities[capShip][0];
		if (remove)
		{
			_capShipAbilities[capShip].RemoveAt (0);
		}
		return first;
	}

	public int deploymentCount (ParadigmRow s)
	{
		if (!_deploymentCount.ContainsKey (s))
		{
			return 0;
		}
		return _deploymentCount[s];
	}

	private void incrementDeploymentCount (ParadigmRow s)
	{
		if (!_deploymentCount.ContainsKey (s))
		{
			_deploymentCount[s] = 0;
		}
		_deploymentCount[s]++;
	}

	public int riftDeploymentCost (ParadigmRow s)
	{
		// Capital ships are priced by their rarity's rift_cost, and other ships by their type's
		// rift_cost.
		if (s.rowSet.name == "capital_ships")
		{
			return TypeSelect.select ("capital_ship_rarities", s.getInt ("rarity")).getInt ("rift_cost");
		}
		return s.type ().getInt ("rift_cost");
	}

	public bool canAffordFleetPoints (ParadigmRow s)
	{
		if (Game.CONTROLLER.context.getModule<RiftFleetPoints> () == null)
		{
			return true;
		}
		return Game.CONTROLLER.context.getModule<RiftFleetPoints> ().points >= riftDeploymentCost (s);
	}

	public void toggleAllAbilities (bool enable)
	{
		// Only ships still waiting to deploy are toggled; deployed ships keep their state.
		for (int i = 0; i < _availableShips.Count; i++)
		{
			toggleAbilityFor (_availableShips[i], enable);
		}
	}

	public void toggleAbilityFor (ParadigmRow item, bool enable)
	{
		if (enable)
		{
			if (_disabledAbilities.Contains (item))
			{
				_disabledAbilities.Remove (item);
			}
		}
		else
		{
			if (!_disabledAbilities.Contains (item))
			{
				_disabledAbilities.Add (item);
			}
		}
	}

	/// <summary>
	/// Returns 0 when nothing is available. For costs 5, 3, 8 the first value seeds cheapest, so
	/// the 0 start never wins and the result is 3.
	/// </summary>
	public int cheapestDeploymentCost
	{
		get
		{
			int cheapest = 0;
			bool firstFound = false;
			foreach (ParadigmRow s in _availableShips)
			{
				int cost = riftDeploymentCost (s);
				if (!firstFound || cost < cheapest)
				{
					firstFound = true;
					cheapest = cost;
				}
			}
			return cheapest;
		}
	}

}

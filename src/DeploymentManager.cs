/*
 * Runs a battle's deployment panel. addShip and addCrew register rows with the availability
 * tracker and create their UI chicklets. A tap on the field goes through deployRequest: a living
 * deployed ship gets a waypoint, and otherwise the selected ship is checked for fleet points and
 * position, then spawned through the area or rift factory. Ability requests for ships and crew
 * charge their cost, create the ability for the current context and update the trackers. start
 * must run so handleShipDeployed links each spawned craft to its chicklet, and dispose removes
 * that handler again.
 */
using System;
using UnityEngine;

public class DeploymentManager : IModule
{
	private DeploymentManagerChicklets _chicklets;
	private DeploymentManagerAvailability _availability;
	private DeploymentManagerDeployRestrictor _restrictor;
	private DeploymentManagerSelection _selection;
	private Context _context;
	/// <summary>
	/// Counts ship abilities cast through requestAbility; crew abilities do not add to it.
	/// </summary>
	private int _shipAbilitiesUsed;
	/// <summary>
	/// Stays true until the first non-null ship arrives, so the automatic best selection is
	/// scheduled only once.
	/// </summary>
	private bool _first = true;

	public event Action PlayerDeployedShip;

	public DeploymentManager (Context context)
	{
		_context = context;
		// Each helper gets a back reference to this manager, and availability reads context and
		// castCost through it, so _context is assigned before they are built.
		_availability = new DeploymentManagerAvailability (this);
		_chicklets = new DeploymentManagerChicklets (this);
		_restrictor = new DeploymentManagerDeployRestrictor (this);
		_selection = new DeploymentManagerSelection (this);
	}

	public void start ()
	{
		// Subscribes on the controller's current context rather than _context; dispose
		// unsubscribes through the same lookup.
		Game.CONTROLLER.context.getModule<ItemFactory> ().HOST_SHIP_ADDED += handleShipDeployed;
	}

	public void clearDeploymentPosition ()
	{
		_restrictor.removeAllDeployPositions ();
	}

	public void addShip (ParadigmRow ship)
	{
		if (ship != null)
		{
			_availability.addShip (ship);
			if (_first)
			{
				_first = false;
				// selectBest is deferred one frame through the scene's Socket component, so it
				// runs after the chicklet below has been created.
				GameObject.Find ("Socket").GetComponent<Socket> ().WaitOneFrame (_selection.selectBest);
			}
		}
		// Runs even for a null ship, so an empty slot still appears in the tray; the chicklet
		// helper only indexes non-null rows.
		_chicklets.createChickletFor (ship);
	}

	public void addCrew (ParadigmRow crew)
	{
		_availability.addRiftCrew (crew);
		_chicklets.createCrewChickletFor (crew);
	}

	public void undeployShip (ParadigmRow ship)
	{
		_availability.undeployShip (ship);
		_chicklets.undeployShip (ship);
	}

	public ParadigmRow deployRequest (Vector3 point, bool createShipGroup = true)
	{
		// A ship already on the field and still alive gets a move order instead of a second
		// deployment. In a rift context this branch is skipped, and a deployed ship falls to the
		// availability check, which fails because wasDeployed removed it from the available list.
		if (_availability.isDeployed (_selection.selection) && !_availability.isDestroyed (_selection.selection) && !(Game.CONTROLLER.context is ContextRift))
		{
			new Waypoint (point, Game.CONTROLLER.context.getModule<PlayerManager> ().rowToCraft (_selection.selection));
		}
		else if (_availability.isAvailable (_selection.selection))
		{
			// Fleet points are checked first; without a RiftFleetPoints module
			// canAffordFleetPoints returns true and this never blocks.
			if (!_availability.canAffordFleetPoints (_selection.selection))
			{
				Game.CONTROLLER.context.getModule<UIScreenBattleNew> ().battleDisplayText.add (Stringuistics.get ("DeploymentManager", "cant_deploy_ship"));
				return null;
			}

			// Uses the same size 1 and rift cost that deploySelectedShip later passes to consume,
			// so the check matches what is consumed.
			if (Game.CONTROLLER.context.getModule<DeploymentManager> ().restrictor.isRestricted (point, 1, _availability.riftDeploymentCost (_selection.selection)))
			{
				return null;
			}

			// Fires before spawning, so listeners run while the ship is still listed as available.
			if (PlayerDeployedShip != null)
			{
				PlayerDeployedShip ();
			}
			return deploySelectedShip (point, createShipGroup);
		}
		return null;
	}

	private void handleShipDeployed (ParadigmRow ship, BaseCraft craft)
	{
		if (ship != null && craft != null)
		{
			_chicklets.linkObject (ship, craft);
		}
	}

	public void resetHealthBars ()
	{
		_chicklets.resetHealthBars ();
	}

	private ParadigmRow deploySelectedShip (Vector3 point, bool createShipGroup = true)
	{
		// The row is captured first because autoSelect at the end can change the selection, and
		// the caller must get the ship that was deployed.
		ParadigmRow ship = _selection.selection;
        bool capShip = _selection.selection.rowSet.name == "capital_ships";
		var shipGroup = new System.Collections.Generic.List<GameObject>();

		// With createShipGroup false nothing is spawned, but position budget, availability,
		// chicklet and fleet points are still updated as if it were.
		if (createShipGroup)
		{
			if (capShip)
			{
				if (_context is ContextArea)
				{
					var capShipObj = _context.getModule<ItemFactory>().createCapitalShip(_selection.selection, _context.fleet, point);
					shipGroup.Add(capShipObj);
				}
				else if (_context is ContextRift)
				{
					context.getModule<RiftItemFactory>().createCapShipRift(_selection.selection, _context.fleet, point, 0);
				}
			}
			else
			{
				if (_context is ContextArea)
				{
					shipGroup = _context.getModule<ItemFactory>().createShipGroup(_selection.selection, point);
				}
				else if (_context is ContextRift)
				{
					context.getModule<RiftItemFactory>().createShipGroupRift(_selection.selection, point);
				}
			}
		}
		// Bookkeeping order is to consume the deploy position, move the row from available to
		// deployed, tell the battle state and the chicklet, then charge rift fleet points when
		// that module exists.
		_restrictor.consume (point, 1, _availability.riftDeploymentCost (_selection.selection));
		_availability.wasDeployed (_selection.selection);
		if (_context is ContextArea)
		{
			context.getModule<BattleState>().shipDeployed();
		}

		_chicklets.wasDeployed (_selection.selection);

		if (_context.getModule<RiftFleetPoints> () != null)
		{
			_context.getModule<RiftFleetPoints> ().charge (_availability.riftDeploymentCost (_selection.selection));
		}

		SoundPlayer.PlaySound ("teleport", point);
		// Once the last available ship has gone out, every deploy position is removed.
		if (!_availability.anythingAvailable)
		{
			_restrictor.removeAllDeployPositions ();
		}

		_selection.autoSelect ();

		return ship;
	}

	/// <summary>
	/// Capital ships cost nothing. Other ships run their ability's cast_cost_func with the ship's
	/// level and truncate the result to int.
	/// </summary>
	public int castCost (ParadigmRow ship)
	{
		if (ship.rowSet.name == "capital_ships")
		{
			return 0;
		}

		TypeRow<string,object> type = TypeSelect.select ("abilities", ship.type () ["ability"]);
		return (int)Functions.run (type ["cast_cost_func"], ship ["level"]);
	}

	/// <summary>
	/// Counts the local player's ships and capital ships under the player object that are not
	/// destroyed; requestCrewAbility refuses crew abilities when this is zero.
	/// </summary>
	private int playerShipsInBattle
	{
		get
		{
			int result = 0;
			BaseShip[] ships = _context.getModule<PlayerManager> ().GetPlayer (Game.ME).GetComponentsInChildren<BaseShip> ();
			foreach (BaseShip ship in ships)
			{
				if (!ship.vitals.isDestroyed)
				{
					result++;
				}
			}
			BaseCapitalShip[] cShips = _context.getModule<PlayerManager> ().GetPlayer (Game.ME).GetComponentsInChildren<BaseCapitalShip> ();
			foreach (BaseCapitalShip ship in cShips)
			{
				if (!ship.vitals.isDestroyed)
				{
					result++;
				}
			}

			return result;
		}
	}

	public int shipAbilitiesUsed
	{
		get
		{
			return _shipAbilitiesUsed;
		}
	}

	public Context
		context
	{
		get
		{
			return _context;
		}
	}

	/// <summary>
	/// Acts only for crew still in the available list and only while at least one living ship
	/// exists. In a rift the crew is used up only during the battle state, while in an area context
	/// it is used at once.
	/// </summary>
	public void requestCrewAbility (ParadigmRow crew)
	{
		if (_availability.isRiftCrewAvailable (crew))
		{
			if (playerShipsInBattle == 0)
			{
				//error message
				Game.CONTROLLER.modalLauncher.basicMessage (Stringuistics.get ("DeploymentManager", "ship_required"));
			}
			else
			{
				if (Game.CONTROLLER.context is ContextRift)
				{
					if (Game.CONTROLLER.context.getModule<RiftGameState> ().isBattle ())
					{
						_availability.usedRiftCrew (crew);
						_chicklets.usedRiftCrew (crew);
						context.getModule<RiftItemFactory> ().instantiateAbilityRift (Convert.ToInt32 (crew ["active_ability"]), Convert.ToInt32 (crew ["active_ability_upgrade"]), null, crew);
						MissionEventTracker.EventOccured ("captainAbility", 1);
					}
				}
				else if (Game.CONTROLLER.context is ContextArea)
				{
					_availability.usedRiftCrew (crew);
					_chicklets.usedRiftCrew (crew);
					_context.getModule<AbilityCore> ().instantiateAbility (Convert.ToInt32 (crew ["active_ability"]), Convert.ToInt32 (crew ["active_ability_upgrade"]), null, crew, null, true);
				}
				Game.CONTROLLER.context.getModule<AbilityCore> ().abilityFactory.displayAbilityText (Convert.ToInt32 (crew ["active_ability"]), Convert.ToInt32 (crew ["active_ability_upgrade"]));
			}
		}
	}

	/// <summary>
	/// Capital ships spend the first queued capital_ship_active row at no cost and with no
	/// cooldown. Other ships read ability and upgrade from their row, pay the TacticalPoints cost
	/// and start a chicklet cooldown when the cooldown formula gives a value above 0.
	/// </summary>
	public void requestAbility (ParadigmRow ship)
	{
		if (_availability.isAbilityAvailable (ship) && !_availability.isAbilityDisabled (ship))
		{

			bool capital = ship.rowSet.name == "capital_ships";
			int ability = 0;
			int upgrade = 0;
			int cost = 0;
			BaseItem host = null;

			if (capital)
			{
				// capShipAbility removes the row by default, so each queued row is cast once;
				// isAbilityAvailable has already confirmed one remains.
				ParadigmRow cAbility = _availability.capShipAbility (ship);

				ability = cAbility.type ().getInt ("ability");
				upgrade = cAbility.getInt ("upgrade");
				cost = 0;
				host = _context.getModule<PlayerManager> ().rowToCapShip (ship);
			}
			else
			{
				ability = Convert.ToInt32 (ship.type () ["ability"]);
				upgrade = Convert.ToInt32 (ship ["ability_upgrade"]);
				cost = _context.getModule<TacticalPoints> ().cost (ability, upgrade);
				host = _context.getModule<PlayerManager> ().rowToShip (ship);

				TypeRow<string, object> type = TypeSelect.select ("abilities", ability);
				float cooldown = Functions.run (type.getString ("cooldown", false), upgrade);
				if (cooldown > 0)
				{
					_chicklets.cooldown(ship, cooldown);
				}
			}

			// Charged before the ability is created; for capital ships the charge is 0.
			_context.getModule<TacticalPoints> ().charge (cost);

			if (_context is ContextArea)
			{
				_context.getModule<AbilityCore>().instantiateAbility(ability, upgrade, host, ship, host, true);
			}
			else if (_context is ContextRift)
			{
				context.getModule<RiftItemFactory>().instantiateAbilityRift(ability, upgrade, host, ship, host);
			}

			Game.CONTROLLER.context.getModule<AbilityCore> ().abilityFactory.displayAbilityText (host, ability, upgrade);
			MissionEventTracker.EventOccured ("shipAbility", 1);
			_shipAbilitiesUsed++;
		}
	}

	public DeploymentManagerChicklets chicklets
	{
		get
		{
			return _chicklets;
		}
	}

	public DeploymentManagerAvailability availability
	{
		get
		{
			return _availability;
		}
	}

	public DeploymentManagerDeployRestrictor restrictor
	{
		get
		{
			return _restrictor;
		}
	}

	public DeploymentManagerSelection selection
	{
		get
		{
			return _selection;
		}
	}

	/// <summary>
	/// Each helper is nulled after disposal so a second dispose call skips it.
	/// </summary>
	public void dispose ()
	{
		if (_restrictor != null)
		{
			_restrictor.dispose ();
			_restrictor = null;
		}
		if (_selection != null)
		{
			_selection.dispose ();
			_selection = null;
		}
		if (_chicklets != null)
		{
			_chicklets.dispose ();
			_chicklets = null;
		}
		Game.CONTROLLER.context.getModule<ItemFactory> ().HOST_SHIP_ADDED -= handleShipDeployed;
	}
}

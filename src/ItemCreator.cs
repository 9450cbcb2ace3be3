/*
 * Fills a scene context with modules, capital ships, ships and crew according to the context's
 * mode. Units that appear at once are spawned through the ItemFactory module, while the player's
 * own units and crew are queued as slots in the DeploymentManager. start runs one initializer per
 * mode and then builds a CameraSetterUpper for the context. The player's own-planet setup
 * subscribes to module add and delete events so the scene follows later changes, and dispose
 * removes those handlers. addPirates is a separate entry point that spawns one user's fleet and
 * arranges it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/*
 * Handles the creation of items in the scene such as Modules and Capital Ship. This class houses all the specifics of the loading process for each type of item.
 */
public class ItemCreator : IModule
{
    /// <summary>
    /// This context supplies the mode, the player and defending fleets and the host data, and every
    /// module used here is looked up from it with getModule.
    /// </summary>
    private ContextArea _context;

    public ItemCreator(ContextArea context) {
        _context = context;
    }

    /*
     * This method is called upon the initialization of the instance associated with the given context. It is passed the context
     * so decisions on what to display can be made.
     */
    public void start() {
        if (_context.mode == Context.CONTEXT_MODE.ME) {
            meInit();
        }
        else if (_context.mode == Context.CONTEXT_MODE.BASERAID) {
            baseRaidInit();
        }
        else if (_context.mode == Context.CONTEXT_MODE.FLEETRAID)
        {
            fleetRaidInit();
        }
        else if (_context.mode == Context.CONTEXT_MODE.PLANETRAID)
        {
            // Planet raids reuse the fleet raid setup, so they need a defense fleet just as fleet
            // raids do.
            fleetRaidInit();
        }
        else if (_context.mode == Context.CONTEXT_MODE.VISIT)
        {
            visitInit();
        } else if (_context.mode == Context.CONTEXT_MODE.ALLIANCE) {
            allianceInit();
        } 
        else if (_context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE) {
            advancedBattleInit();
        }
		else if (_context.mode == Context.CONTEXT_MODE.RUSH) {
            rushInit();
		}
	// This line runs after whichever branch was taken, and also when no branch matched. The new
	// instance is not stored.
	new CameraSetterUpper(_context);
    }

    /// <summary>
    /// Initializes the player for an advanced battle.
    /// </summary>
    private void advancedBattleInit() {
        // Join rows link capital ships to fleets; each join's capital_ship value is the key used
        // to fetch the capital ship row itself.
        ParadigmRowSet playerCaps = Game.ME["capital_ship_joins"].where("fleet", _context.fleet.getInt("id"), "=");
        // The host_ship 0 filter keeps only ships that are not carried inside another ship.
        ParadigmRowSet playerShips = Game.ME["ships"].where("fleet", Convert.ToInt32(_context.fleet["id"]), "=").where("host_ship", 0, "=");

        foreach (ParadigmRow capRow in playerCaps)
        {
            _context.getModule<DeploymentManager>().addShip(Game.ME["capital_ships"][capRow.getInt("capital_ship")]);
        }

        foreach (ParadigmRow shipRow in playerShips)
        {
            // Destroyed ships are skipped here with a destroy_time check, whereas rushInit filters
            // them out in the query itself.
            if (Convert.ToInt32(shipRow["destroy_time"]) > 0)
                continue;
            _context.getModule<DeploymentManager>().addShip(shipRow);
        }

        // The fleet is arranged only when a BaseFleet already exists under the player object.
        // GetComponentInChildren is called a second time to fetch it.
        if (_context.getModule<PlayerManager>().gameObject.GetComponentInChildren<BaseFleet>() != null)
        {
            new FleetOrganizer(_context.getModule<PlayerManager>().gameObject.GetComponentInChildren<BaseFleet>().gameObject);
        }

        setupCrewAbilities();
    }

    /// <summary>
    /// Loads the crew abilities for the context
    /// </summary>
    private void setupCrewAbilities() {
        // This method reads the fleet and DeploymentManager from Game.CONTROLLER.context, not from
        // _context, so crew come from whichever context the controller currently holds.
        ParadigmRowSet crew = Game.ME["crew"].where("fleet", Game.CONTROLLER.context.fleet.getInt("id"), "=");
        // Crew are ordered by is_captain, with true passed to sort, and that order sets the order
        // of the crew slots.
        List<ParadigmRow> sortedCrew = crew.sort("is_captain",true);

        foreach (ParadigmRow crewRow in sortedCrew)
            Game.CONTROLLER.context.getModule<DeploymentManager>().addCrew(crewRow);

        // The slots are padded with null entries up to the crew maximum. For example, a maximum of
        // 5 with 3 crew adds 2 empty slots, and if there are more crew than the maximum, nothing
        // is added.
        for (int i = 0; i < Game.ME.getCrewMaxOfDefaultFleet()-sortedCrew.Count; i++)
            Game.CONTROLLER.context.getModule<DeploymentManager>().addCrew(null);
    }

    /// <summary>
    /// Initializes the player module for a rush battle.
    /// </summary>
    private void rushInit() {
        ParadigmRowSet playerCaps = Game.ME["capital_ship_joins"].where("fleet", _context.fleet.getInt("id"), "=");
        foreach (ParadigmRow capRow in playerCaps)
        {
            _context.getModule<DeploymentManager>().addShip(Game.ME["capital_ships"][capRow.getInt("capital_ship")]);
        }

        ParadigmRowSet playerShips = Game.ME["ships"].where("fleet", Convert.ToInt32(_context.fleet["id"]), "=").where("host_ship", 0, "=").where("destroy_time", 0, "=");
        foreach (ParadigmRow shipRow in playerShips)
        {
            _context.getModule<DeploymentManager>().addShip(shipRow);
        }

        // The remainder is filled with empty slots up to the size of the default fleet, which is
        // not necessarily _context.fleet. For example, a size of 8 with 2 capital ships and 4
        // ships adds 2 nulls.
        for (int i = 0; i < Game.ME.fleetSize(Game.ME.defaultFleet.getInt("id")) - (playerCaps.count + playerShips.count); i++)
        {
            _context.getModule<DeploymentManager>().addShip(null);
        }

        setupCrewAbilities();
    }

    /*
     * Initializes the context for a fleet raid.
     */
    private void fleetRaidInit()
    {
        // Without a defense fleet, nothing is created here: no defenders, no player units and no
        // crew, though start still sets up the camera.
        if (_context.defenseFleet == null)
        {
            return;
        }

        // The defender's ships and capital ships are spawned straight into the scene, while the
        // player's units go into deployment slots below.
        ParadigmRowSet hostShips = _context.host["ships"].where("fleet", Convert.ToInt32(_context.defenseFleet["id"]), "=");
        ParadigmRowSet hostCaps = _context.host["capital_ship_joins"].where("fleet", _context.defenseFleet.getInt("id"), "=");
        ParadigmRowSet playerCaps = Game.ME["capital_ship_joins"].where("fleet", _context.fleet.getInt("id"), "=");
        ParadigmRowSet playerShips = Game.ME["ships"].where("fleet", Convert.ToInt32(_context.fleet["id"]), "=").where("host_ship", 0, "=");

        foreach (ParadigmRow shipRow in hostShips)
        {
            _context.getModule<ItemFactory>().createShipGroup(shipRow, Vector3.zero, false, true);
        }

        foreach (ParadigmRow shipRow in hostCaps)
        {
            ParadigmRow cap = _context.host["capital_ships"][shipRow.getInt("capital_ship")];
            // The capital ship is passed the fleet row it is joined to, looked up in the host's
            // fleets.
            _context.getModule<ItemFactory>().createCapitalShip(cap, _context.host["fleets"][shipRow.getInt("fleet")], Vector3.zero, false, false, true);
        }

        foreach (ParadigmRow capRow in playerCaps)
        {
            _context.getModule<DeploymentManager>().addShip(Game.ME["capital_ships"][capRow.getInt("capital_ship")]);
        }

        foreach (ParadigmRow shipRow in playerShips)
        {
            if (Convert.ToInt32(shipRow["destroy_time"]) > 0)
                continue;
            _context.getModule<DeploymentManager>().addShip(shipRow);
        }

        if (_context.getModule<PlayerManager>().gameObject.GetComponentInChildren<BaseFleet>() != null)
        {
            new FleetOrganizer(_context.getModule<PlayerManager>().gameObject.GetComponentInChildren<BaseFleet>().gameObject);
        }
        else
        {
            // With no player fleet present, the battle state's actionButton is handed to
            // WaitOneFrame on the Game singleton instead of being called immediately.
            Game.SINGLETON.WaitOneFrame(() => {
                _context.getModule<BattleState>().actionButton();
            });
        }

        setupCrewAbilities();
    }

    /*
     * Initializes the context for a base raid.
     */
    private void baseRaidInit()
    {
        // Every module of the host is created, with no filtering.
        ParadigmRowSet modules = _context.host["modules"];
        foreach (ParadigmRow moduleRow in modules)
        {
            _context.getModule<ItemFactory>().createModule(moduleRow);
        }

        ParadigmRowSet playerCaps = Game.ME["capital_ship_joins"].where("fleet", _context.fleet.getInt("id"), "=");
        foreach (ParadigmRow capRow in playerCaps)
        {
            _context.getModule<DeploymentManager>().addShip(Game.ME["capital_ships"][capRow.getInt("capital_ship")]);
        }

        ParadigmRowSet playerShips = Game.ME["ships"].where("fleet", Convert.ToInt32(_context.fleet["id"]), "=").where("host_ship", 0, "=");
        foreach (ParadigmRow shipRow in playerShips)
        {
            if (Convert.ToInt32(shipRow["destroy_time"]) > 0)
                continue;
            _context.getModule<DeploymentManager>().addShip(shipRow);
        }

        setupCrewAbilities();
    }

    /*
    * Initializes the context for the User Planet
    */
    private void meInit()
    {
        ParadigmRowSet modules = Game.ME["modules"];
        foreach (ParadigmRow moduleRow in modules)
        {
            _context.getModule<ItemFactory>().createModule(moduleRow);
        }

        ParadigmRowSet capShips = Game.ME["capital_ships"];

        foreach (ParadigmRow capShipRow in capShips)
        {
            // Every capital ship is given the fleet row at key 1, whatever fleet it is actually
            // joined to.
            _context.getModule<ItemFactory>().createCapitalShip(capShipRow, Game.ME["fleets"][1], Vector3.zero, false, false, true);
        }

        // Only ships assigned to some fleet are shown, meaning a fleet value other than 0.
        ParadigmRowSet ships = Game.ME["ships"].where("fleet", 0, "!=");
        // Ships are ordered by power, with true passed to sort, before the cap below is applied.
        List<ParadigmRow> sortedShips = ships.sort("power",true);

        int maxPlanetShips = 10;
        int iter=0;
        foreach (ParadigmRow shipRow in sortedShips)
        {
            _context.getModule<ItemFactory>().createShipGroup(shipRow, Vector3.zero, false, true);
            // The comparison uses iter before it is incremented, so the loop breaks only after the
            // ship seen at iter 10 is created. That means at most 11 ship groups, not 10.
            if (iter++ == maxPlanetShips)break;
        }
		
		// These handlers stay attached until dispose runs, so every later module add or delete on
		// the player's data updates the scene.
		Game.ME["modules"].ADD += new EventHandler<ParadigmEventArgs>(moduleAdded);
		Game.ME["modules"].DELETE += new EventHandler<ParadigmEventArgs>(moduleDeleted);
	}

    /*
     * Initializes the context for the visiting of a planet.
     */
    private void visitInit()
    {
        ParadigmRowSet modules = _context.host["modules"];
        foreach (ParadigmRow moduleRow in modules)
        {
            _context.getModule<ItemFactory>().createModule(moduleRow);
        }

        ParadigmRowSet capShips = _context.host["capital_ships"];
        ParadigmRowSet capShipJoins = _context.host["capital_ship_joins"];
        foreach (ParadigmRow capShipRow in capShips)
        {
            // Capital ships with no join row are not shown. Here the fleet key is read with
            // getString, unlike the getInt used elsewhere.
            if (capShipJoins.where("capital_ship", capShipRow.getInt("id"), "=").first() != null)
            {
                _context.getModule<ItemFactory>().createCapitalShip(capShipRow, _context.host["fleets"]
                    [capShipJoins.where("capital_ship", capShipRow.getInt("id"), "=").first().getString("fleet")], Vector3.zero, false, false, true);
            }
        }

        ParadigmRowSet ships = _context.host["ships"].where("fleet", 0, "!=");
        int maxPlanetShips = 10;
        int iter = 0;
        // The same cap of 11 applies as in meInit, but over ships in their unsorted order.
        foreach (ParadigmRow shipRow in ships)
        {
            _context.getModule<ItemFactory>().createShipGroup(shipRow, Vector3.zero, false, true);
            if (iter++ == maxPlanetShips) break;
        }

    }

    /*
     * Initializes the context for the viewing of an alliance planet.
     */
    private void allianceInit() {
        Alliance alliance = Game.ME.alliance;

        // One alliance module is created for each placement type in the type table, paired with
        // the alliance's placement row keyed by that type's id.
        TypeTable moduleTypes = TypeSelect.select("alliance_module_placements");
        foreach(TypeRow<string,object> moduleTypeRow in moduleTypes) {
            ParadigmRow placement = alliance["alliance_module_placements"][moduleTypeRow.getInt("id")];

            Game.CONTROLLER.context.getModule<ItemFactory>().createAllianceModule(moduleTypeRow, placement);
        }
    }

    /*
    * Callback for the event when a module is deleted from the database.
    */
    private void moduleDeleted(object sender, ParadigmEventArgs args)
    {
        // PlayerManager maps the deleted row back to its scene module, and that module's whole
        // GameObject is then destroyed.
        BaseModule module = _context.getModule<PlayerManager>().rowToModule(args.row);
        GameObject.Destroy(module.gameObject);
    }

    /*
     * Callback for the event when a module is added to the database.
     */
    private void moduleAdded(object sender, ParadigmEventArgs args) {
        _context.getModule<ItemFactory>().createModule(args.row);
    }

    /// <summary>
    /// Adds pirate units to the scene for a given user and fleet.
    /// </summary>
    /// <param name="userId">The user id of the account.</param>
    /// <param name="fleetId">The fleet id of the account.</param>
    public void addPirates(string userId, int fleetId) {
        // The user is fetched from the model by id and cast with as.
        User pirate = Game.MODEL.get(userId, "user") as User;

        ParadigmRowSet ships = pirate["ships"].where("fleet", fleetId, "=");
        foreach (ParadigmRow shipRow in ships) {
            _context.getModule<ItemFactory>().createShipGroup(shipRow, Vector3.zero, false, true);
        }

        ParadigmRowSet capShips = pirate["capital_ship_joins"].where("fleet", fleetId, "=");

        foreach (ParadigmRow capShipRow in capShips) {
            ParadigmRow capShip = pirate["capital_ships"][capShipRow.getInt("capital_ship")];
            _context.getModule<ItemFactory>().createCapitalShip(capShip, pirate["fleets"][capShipRow.getInt("fleet")], Vector3.zero, false, false, true);
        }

        // The pirate's fleet is arranged under the pirate's player object. A BaseFleet must exist
        // beneath it after the spawning above.
        new FleetOrganizer(_context.getModule<PlayerManager>().GetPlayer(pirate).GetComponentInChildren<BaseFleet>().gameObject);
    }
	
	public void dispose()
	{
		// Removing a freshly created delegate works because delegates compare equal when they
		// share the same target and method, so the handlers added in meInit are the ones detached.
		Game.ME["modules"].ADD -= new EventHandler<ParadigmEventArgs>(moduleAdded);
		Game.ME["modules"].DELETE -= new EventHandler<ParadigmEventArgs>(moduleDeleted);
	}
}

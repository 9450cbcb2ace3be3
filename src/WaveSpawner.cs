/*
 * Runs a sector's attack in stages. It places defense pylons from the sector's building data,
 * reads the attack waves, and can send a starting fleet before the timed waves. Sector data comes
 * from the sectors2 table, and fleet rows come from the host's ships and capital ship joins. With
 * a starting fleet, damage stays paused until its first ship appears, and the waves begin only
 * once as many enemy craft have died as were spawned. Otherwise the waves begin a frame later, or
 * when an open dialog closes.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveSpawner : IModule {
    private int _startingFleetId;
    public delegate void InitialGroupDead();
    /// <summary>
    /// Raised once, when the number of destroyed enemy craft reaches the number spawned so far.
    /// </summary>
    public event InitialGroupDead INITIAL_GROUP_DEAD;
    private int _startingFleetSize;

    private List<TickingTimer> _timers = new List<TickingTimer>();

    private int _sectorId;
    private int _shipCount;
    private int deadShips;

    /// <summary>
    /// Each pair is one wave: the key is the fleet id and the value is the delay, counted from the
    /// previous wave.
    /// </summary>
    private List<KeyValuePair<int, int>> _waves = new List<KeyValuePair<int, int>>(); 

    /// <summary>
    /// Counts wave timers that have not fired yet; when it reaches zero, _allSent is set.
    /// </summary>
    private int _pendingSpawns;
    private bool _allSent;

    public WaveSpawner(int sectorId) {
        _sectorId = sectorId;

    }

    public void start() {
        makePylons();
        parseAttackGroup();

        // A value of zero or less means the sector has no starting fleet.
        _startingFleetId = TypeSelect.select("sectors2", _sectorId).getInt("attacking_building_fleet");

        if (_startingFleetId > 0) {
            sendStartingFleet();
        }else {
            // need to hit another frame so CB they react to start() can finish up first
            Game.SINGLETON.WaitOneFrame(() => {
                ModalDialog dialog = Modal.GetModal<ModalDialog>();
                if(dialog != null) {
                    dialog.CLOSE += dialogClose;
                }else {
                    beginSpawn();
                }
            });
        }
    }

    private void dialogClose(object sender, System.EventArgs e) {
        beginSpawn();
    }

    private void makePylons(){
        // JSONContainer is like what you might want to do with MiniJSON,
        // but it has some other helper functions that I like.  It lets you
        // get any of the arrays inside by string or numerical index.
        JSONContainer container = new JSONContainer(TypeSelect.select("sectors2", _sectorId).getString("building", false));
        // Each element gives a model name, a plating value and an x, y, z position. The
        // coordinates are converted to whole numbers before the pylon is placed.
        for (int i = 0; i < container.numberOfElements; i++) {
            string model = container[i].getValue("model") as string;
            int plating = System.Convert.ToInt32(container[i].getValue("plating"));
            Vector3 pos = new Vector3(
                System.Convert.ToInt32(container[i]["position"].getValue(0)),
                System.Convert.ToInt32(container[i]["position"].getValue(1)),
                System.Convert.ToInt32(container[i]["position"].getValue(2))
            );
 
            GameObject pylon = Game.CONTROLLER.context.getModule<ItemFactory>().createDefesePylon(pos, model);
            // The sector's plating value replaces the pylon's base plating.
            pylon.GetComponent<BasePylon>().vitals.plating.baseValue = plating;
        }
    }

    private void parseAttackGroup() {
        // parsing method copied from umod/modules/BuildingDetailInventory/containeres/FleetContainer/dataContainer/FleetDataContainer
        string attackGroup = TypeSelect.select("sectors2", _sectorId).getString("attack_group", false);
        // The attack group is a JSON array of two-value arrays, each giving a fleet id and then a
        // delay.
        List<object> groups = MiniJSON.Json.Deserialize(attackGroup) as List<object>;
        foreach (List<object> group in groups) {
            KeyValuePair<int, int> wave = new KeyValuePair<int, int>( System.Convert.ToInt32(group[0].ToString()), System.Convert.ToInt32(group[1].ToString()));
            _waves.Add(wave);

            // Each wave adds its regular ships and its capital ship joins, so a fleet with four
            // ships and one capital ship join adds five.
            _shipCount += Game.CONTROLLER.contextArea.host["ships"].where("fleet", wave.Key).count;
            _shipCount += Game.CONTROLLER.contextArea.host["capital_ship_joins"].where("fleet", wave.Key).count;
        }
    }

    private void sendStartingFleet() {
        // Damage stays paused until onFirstShipAdded sees the first host ship arrive.
        Game.CONTROLLER.context.getModule<PauseManager>().pause(PauseManager.PauseType.Damage);

        Game.CONTROLLER.context.getModule<ItemFactory>().HOST_SHIP_ADDED += onFirstShipAdded;

        ParadigmRowSet fleetShips = Game.CONTROLLER.contextBattle.host["ships"].where("fleet", _startingFleetId);

        _shipCount += fleetShips.count;
        _shipCount += Game.CONTROLLER.contextArea.host["capital_ship_joins"].where("fleet", _startingFleetId).count;

        Game.SINGLETON.StartCoroutine(spawnFleet(_startingFleetId, true, 1));

        // Subscribed after the coroutine starts. Kills are compared with _startingFleetSize, which
        // grows as the coroutine spawns more craft.
        Game.CONTROLLER.context.getModule<DestroyedItemTracker>().ITEM_DESTROYED += itemDestroyed;
    }

    private void onFirstShipAdded(ParadigmRow ship, BaseCraft shipBaseItem) {
        // Unsubscribes itself, so only the first added ship unpauses damage.
        Game.CONTROLLER.context.getModule<ItemFactory>().HOST_SHIP_ADDED -= onFirstShipAdded;
        Game.CONTROLLER.context.getModule<PauseManager>().unpause(PauseManager.PauseType.Damage);

    }

    private System.Collections.IEnumerator spawnFleet(int fleetId, bool center = false, float distanceFactor = 1f) {
        ParadigmRowSet defenseShips = Game.CONTROLLER.contextArea.host["ships"].where("fleet", fleetId);
        // Centered ships line up along z in steps of 100: the first at -200, the second at -100,
        // the third at 0.
        int dist = -200;

        foreach (ParadigmRow defenseShip in defenseShips) {
            Vector3 location = Vector3.zero;
            if(center){
                location = new Vector3(0, 0, dist);
            }else{
                location = Helpers.randomSpawnPoint(distanceFactor);
            }
            // One row can create several objects, so the spawn count adds the batch size rather
            // than one per row.
            List<GameObject> batch = Game.CONTROLLER.context.getModule<ItemFactory>().createShipGroup(defenseShip, location, false, true);
            _startingFleetSize += batch.Count;
            dist += 100;

            // Yields a frame between spawns, so a fleet appears over several frames.
            yield return 0;
        }

        ParadigmRowSet defenseCapShipJoins = Game.CONTROLLER.contextArea.host["capital_ship_joins"].where("fleet", fleetId);
        foreach (ParadigmRow defenseCapShipJoin in defenseCapShipJoins) {
            // Each join row points at a capital ship row and at the fleet row that is passed along
            // with it.
            ParadigmRow defenseCapShip = Game.CONTROLLER.contextArea.host["capital_ships"][defenseCapShipJoin.getInt("capital_ship")];
            Vector3 location = Vector3.zero;
            if (center) {
                location = new Vector3(100, 100, 0);
            }else {
                location = Helpers.randomSpawnPoint(distanceFactor);
            }
            List<GameObject> listy = new List<GameObject>();
            listy.Add(Game.CONTROLLER.context.getModule<ItemFactory>().createCapitalShip(defenseCapShip, Game.CONTROLLER.contextArea.host["fleets"][defenseCapShipJoin.getInt("fleet")], location, false, false, true));
            _startingFleetSize++;
            yield return 0;
        }
    }

    private void itemDestroyed(object sender, DestroyedItemTracker.ItemDestroyedEventArgs e) {
        // Only craft that are not friendly count; pylons and the player's own ships do not.
        if (e.item is BaseCraft && !e.isFriendly) {
            deadShips++;

            // Once the kills reach the spawned count, the handler removes itself so the event
            // fires once, and then the waves start.
            if (deadShips >= _startingFleetSize) {
                if (INITIAL_GROUP_DEAD != null) {
                    INITIAL_GROUP_DEAD();
                }
                Game.CONTROLLER.context.getModule<DestroyedItemTracker>().ITEM_DESTROYED -= itemDestroyed;
                beginSpawn();
            }
        }
    }

    public void beginSpawn() {
        // Removing a handler that was never added does nothing, so this line has no effect when
        // beginSpawn was not reached through that event.
        Game.CONTROLLER.context.getModule<DeploymentManager>().PlayerDeployedShip -= beginSpawn;
        float waveMoveTime = 0;

        for (int i = 0; i < _waves.Count; i++) {
            // Delays accumulate: waves with delays 5 and 20 fire at 5 and 25.
            waveMoveTime += _waves[i].Value;
            // Copied into a local so each timer lambda captures its own fleet id.
            int fleetId = _waves[i].Key;
            _timers.Add(new TickingTimer(waveMoveTime, 1, () => {
                _pendingSpawns--;

                if(_pendingSpawns == 0) {
                    _allSent = true;
                }

                // Wave fleets spawn at random points, using distance factor 0.5 in sector 1 and 1
                // in every other sector.
                Game.SINGLETON.StartCoroutine(spawnFleet(fleetId, false, _sectorId == 1 ? 0.5f : 1));
            }));

            _pendingSpawns++;
        }
    }

    public void killAllTimers() {
        foreach (TickingTimer timer in _timers) {
            timer.dispose();
        }
    }

    public void dispose() {
        killAllTimers();
    }

    public int getNumShips() {
        // Counts ships and capital ship joins across the starting fleet and all waves, taken from
        // rows rather than from spawned objects.
        return _shipCount;
    }

    public bool allSent {
        get {
            return _allSent;
        }
    }
}

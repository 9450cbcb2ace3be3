/*
 * Runs the scripted enemy waves of a rush sector from the sector's attack_group JSON array. Each
 * entry becomes a Spawner that sends ships in ticks, creates a portal, adds a deploy zone or pans
 * the camera. Entries with no delay or a noWait flag start while they are built; the rest start
 * when the player's own host ship is added, which also switches to battle state. Each entry adds
 * one to a pending count and removes one when it finishes or its portal dies, and allSent becomes
 * true at zero once all entries exist.
 */
using System.Collections.Generic;
using System;
using MiniJSON;

public class RushSpawner : IModule
{
	/// <summary>
	/// Width and depth of the random box around a spawn point; 20 gives offsets from -10 to 10 on
	/// each axis.
	/// </summary>
	public static float SPAWN_RANDOM_OFFSET_X = 20f;
	public static float SPAWN_RANDOM_OFFSET_Y = 20f;

	private bool _disposed;
	private bool _allSent;
	private bool _allCreated;
	private List<Spawner> _spawners = new List<Spawner>(); 
	/// <summary>
	/// Entries not yet finished; raised before each Spawner is built because the constructor can
	/// finish an entry at once.
	/// </summary>
	private int _pending;
	private bool _spawnersOn;
	private bool _started;
	private List<BasePortal> _portals = new List<BasePortal>();
	private Dictionary<int, BasePortal> _portalIdMap = new Dictionary<int, BasePortal> ();

	public void start() {
		createSpawners ();
		Game.CONTROLLER.context.getModule<DestroyedItemTracker> ().ITEM_DESTROYED += itemDestroyed;
		Game.CONTROLLER.context.getModule<ItemFactory>().HOST_SHIP_ADDED += hostAdded;
	}

	/// <summary>
	/// Every spawner bound to the destroyed portal is disposed and its unspawned ships are
	/// reported, and _pending is decremented once for each of those spawners not yet done.
	/// </summary>
	private void itemDestroyed(object sender, DestroyedItemTracker.ItemDestroyedEventArgs e) {
		if(e.item is BasePortal) {
			foreach(Spawner s in _spawners) {
				if(s.portalId == (e.item as BasePortal).portalId) {
					// Read before portalWasDestroyed, which disposes the entry, so its own done()
					// returns early and never reports it.
					bool wasDone = s.isDone;
					s.portalWasDestroyed(e.item as BasePortal);
					if(!wasDone) {
						spawnerComplete ();
					}
				}
			}
		}
	}

	private void hostAdded(ParadigmRow ship, BaseCraft shipBaseItem) {
		// _started makes this run once, and only for the local player's ship; schedule skips
		// entries that already ran from the constructor.
		if(!_started && ship.rowSet.paradigmObject == Game.ME) {
			_started = true;
			Game.CONTROLLER.context.getModule<BattleState>().toBattleState();
			foreach(Spawner s in _spawners) {
				s.schedule();
			}
		}
	}

	public void dispose() {
		// Set first, so spawnerComplete calls from timers or camera callbacks still in flight
		// change nothing.
		_disposed = true;
		if(_spawners != null) {
			foreach(Spawner s in _spawners) {
				s.dispose();
			}
			_spawners = null;
		}
		Game.CONTROLLER.context.getModule<DestroyedItemTracker> ().ITEM_DESTROYED -= itemDestroyed;
		Game.CONTROLLER.context.getModule<ItemFactory>().HOST_SHIP_ADDED -= hostAdded;
	}

	private void createSpawners() {
		string json = TypeSelect.select("sectors2", Game.CONTROLLER.contextRush.sectorId).getString("attack_group");
		// The string must parse to a JSON array whose elements are one entry's object each.
		List<object> spawnDefs = Json.Deserialize(json) as List<object>;
		foreach(object odef in spawnDefs) {
			_pending++;
			Spawner spawner = new Spawner(odef as Dictionary<string, object>, spawnerComplete, this);
			_spawners.Add(spawner);
		}
		Game.CONTROLLER.context.getModule<BattleProgress>().positionMarkers();
		_allCreated = true;
		// Example: two entries with delay 0 and one tick each add and remove one apiece during the
		// loop, so _pending is 0 here and allSent is set now; spawnerComplete could not set it
		// earlier because _allCreated was false.
		if(_pending == 0) {
			_allSent = true;
		}
	}
	
	private void spawnerComplete() {
		if(_disposed) {
			return;
		}
		_pending--;
		if(_pending == 0 && _allCreated) {
			_allSent = true;
		}
	}
	
	public bool allSent {
		get { return _allSent; }
	}

	public void portalAdd(BasePortal p, int portalId) {
		_portals.Add(p);
		// -1 means no id: the portal can still be picked at random but not looked up. A later
		// portal with the same id replaces the map entry.
		if(portalId != -1) {
			_portalIdMap[portalId] = p;
		}
	}
	
	public BasePortal portalGet(int portalId = -1) {
		// A living portal with the requested id wins; otherwise a random living portal is chosen.
		if(portalId != -1 && _portalIdMap.ContainsKey(portalId) && _portalIdMap[portalId].vitals.isDestroyed == false) {
			return _portalIdMap[portalId];
		}
		while(_portals.Count > 0) {
			int portalId2 = UnityEngine.Random.Range(0, _portals.Count);
			// Destroyed portals are removed as they are drawn, so the loop ends. Example: for
			// [dead A, live B], drawing 0 removes A, and the next draw can only be B. Returns null
			// when no portal lives.
			if(_portals[portalId2].vitals.isDestroyed == true) {
				_portals.RemoveAt(portalId2);
				continue;
			}
			return _portals[portalId2];
		}
		return null;
	}

	public bool allSentForPortal(int portalId) {
		foreach(Spawner s in _spawners) {
			// Only plain ship entries count, so a portal id with no such entries returns true.
			if(s.special == string.Empty && s.portalId == portalId && !s.isDone) {
				return false;
			}
		}
		return true;
	}

	class Spawner
	{
		private Dictionary<string, object> _def;
		private Action _callback;
		private RushSpawner _spawner;
		private ParadigmRow _row;
		private TickingTimer _timer;
		private bool _disposed;
		private int _count;
		/// <summary>
		/// _ticks is how many sends the entry makes, _ticksLeft how many remain, and _count how
		/// many ships each send creates.
		/// </summary>
		private int _ticks;
		private int _ticksLeft;
		private int _profile;
		private float _delay;
		private bool _scheduled;
		private bool _isDone;
		private int _portalId = -1;
		private float _distance = 1; //for spawn pnt
		private string _special = string.Empty;

		public Spawner(Dictionary<string, object> def, Action callback, RushSpawner spawner) {
			_def = def;
			_callback = callback;
			_spawner = spawner;
			_delay = def.ContainsKey("delay") ? Convert.ToSingle(def["delay"]) : 0f;
			_special = _def.ContainsKey("special") ? _def["special"].ToString() : string.Empty;
			_portalId = _def.ContainsKey("portal_id") ? Convert.ToInt32(_def["portal_id"]) : -1;
			// && binds tighter than ||, so an entry starts now if its delay is 0 or noWait is
			// true. With noWait and a delay, the delay timer starts at once instead of when the
			// host ship arrives.
			if(_delay == 0 || _def.ContainsKey("noWait") && Convert.ToBoolean(_def["noWait"])) {
				schedule();
			}
			addTag();
		}

		public void schedule() {
			if(_scheduled) {
				return;
			}
			_scheduled = true;
			Action action = null;
			// special picks the action; any other value, including the empty default, spawns
			// ships.
			if(_special.Equals("deploy")) {
				action = startDeploy;
			} else if(_special.Equals("portal")) {
				action = startPortal;
			} else if(_special.Equals("cameraPan")) {
				action = startPan;
			} else {
				action = startSpawner;
			}
			if(_delay == 0) {
				action();
			} else {
				Game.SINGLETON.DelayedCallback(action, _delay);
			}
		}

		private void addTag() {
			// Only delayed entries become progress events, placed at their delay; a tag other than
			// boss, final, portal or wave stays Simple.
			if(_delay > 0) {
				BattleProgress.BattleProgressEvent.EventType type = BattleProgress.BattleProgressEvent.EventType.Simple;
				if(_def.ContainsKey("tag")) {
					string value = _def["tag"].ToString();
					if(value == "boss") {
						type = BattleProgress.BattleProgressEvent.EventType.Boss;
					}
					if(value == "final") {
						type = BattleProgress.BattleProgressEvent.EventType.Final;
					}
					if(value == "portal") {
						type = BattleProgress.BattleProgressEvent.EventType.Portal;
					}
					if(value == "wave") {
						type = BattleProgress.BattleProgressEvent.EventType.Wave;
					}
				}
				Game.CONTROLLER.context.getModule<BattleProgress>().addEvent(new BattleProgress.BattleProgressEvent(type, _delay));
			}
		}

		private void startSpawner() {
			if(_disposed) {
				return;
			}
			_ticks = Convert.ToInt32(_def["ticks"]);
			_ticksLeft = _ticks;
			string rowSet = _def["rowSet"].ToString();
			int rowId = Convert.ToInt32(_def["rowId"]);
			User user = Game.MODEL.get(_def["user"].ToString(), "user") as User;
			_row = user[rowSet][rowId];
			_count = _def.ContainsKey("count") ? Convert.ToInt32(_def["count"]) : 1;
			if(_def.ContainsKey("profile")) {
				_profile = Convert.ToInt32(_def["profile"]);
			}
			if(_def.ContainsKey("distance")) {
				_distance = Convert.ToSingle(_def["distance"]);
			}
			// The first send happens now and the timer is given ticks - 1, the number of sends
			// left after it.
			if(_ticks > 1) {
				_timer = new TickingTimer(Convert.ToSingle(_def["freq"]), _ticks - 1, done, spawnerSend);
				spawnerSend();
			} else {
				// With 0 or 1 ticks there is a single send, and the entry completes at once.
				spawnerSend();
				done();
			}
		}

		private void startPortal() {
			if(_disposed) {
				return;
			}
			int profile = Convert.ToInt32(_def["profile"]);
			BasePortal portal = Game.CONTROLLER.context.getModule<ItemFactory>().createPortal(location, 1).GetComponent<BasePortal>();
			portal.portalId = _portalId;
			_spawner.portalAdd(portal, _portalId);
			portal.vitals.setProfile(profile);
			// Invulnerable portals are also untargetable and keep their shield mesh; the others
			// have it hidden.
			if(_def.ContainsKey("invulnerable") && Convert.ToBoolean(_def["invulnerable"])) {
				portal.vitals.invulnerableOn();
				portal.vitals.untargetableOn();
			} else {
				portal.transform.GetChild(0).Find("shieldGeo").gameObject.SetActive(false);
			}
			done();
		}

		private void startDeploy() {
			if(_disposed) {
				return;
			}
			// Without these keys the radius is 100, and uses and points are -1.
			float rad = _def.ContainsKey("radius") ? Convert.ToSingle(_def["radius"]) : 100;
			int uses = _def.ContainsKey("uses") ? Convert.ToInt32(_def["uses"]) : -1;
			int points = _def.ContainsKey("points") ? Convert.ToInt32(_def["points"]) : -1;
			Game.CONTROLLER.context.getModule<DeploymentManager>().restrictor.addDeployPosition(location, rad, uses, points);
			done();
		}

		private void startPan() {
			float duration = _def.ContainsKey("duration") ? Convert.ToSingle(_def["duration"]) : 0.5f;
			CameraSetterUpper.positionCameraOn(location, true, duration, true, done);
		}
		
		private void spawnerSend() {
			if(_disposed) {
				return;
			}
			// Decremented even when the table matches none of the three below and nothing is
			// created.
			_ticksLeft--;
			if(_row.rowSet.name == "interceptors") {
				for(int i = 0; i < _count; i++) {
					UnityEngine.GameObject g = Game.CONTROLLER.context.getModule<ItemFactory>().createInterceptor(_row, _row, null, new UnityEngine.Vector3(0, 30, 0), false);
					spawnerAfterCreate(g);
				}
			} else if(_row.rowSet.name == "ships") {
				for(int i = 0; i < _count; i++) {
					UnityEngine.GameObject g = Game.CONTROLLER.context.getModule<ItemFactory>().createShip(_row, new UnityEngine.Vector3(0, 75, 0), false);
					spawnerAfterCreate(g);
				}
			} else if(_row.rowSet.name == "capital_ships") {
				for(int i = 0; i < _count; i++) {
					UnityEngine.GameObject g = Game.CONTROLLER.context.getModule<ItemFactory>().createCapitalShip(_row, null, new UnityEngine.Vector3(0, 75, 0), false, false, true);
					spawnerAfterCreate(g);
				}
			}
		}
		
		private void spawnerAfterCreate(UnityEngine.GameObject g) {
			BasePortal portal = _spawner.portalGet (_portalId);
			if(portal != null) {
				portal.GetComponentInChildren<UnityEngine.Animator>().SetBool("active", true);
			}
			// Example: with the defaults of 20, x and z fall from -10 to 10; y is then set to 30
			// for interceptors or 75 otherwise, the heights used at creation.
			UnityEngine.Vector3 randomOffset = new UnityEngine.Vector3(UnityEngine.Random.Range(RushSpawner.SPAWN_RANDOM_OFFSET_X / -2, RushSpawner.SPAWN_RANDOM_OFFSET_X / 2), 0, 
			                                                           UnityEngine.Random.Range(RushSpawner.SPAWN_RANDOM_OFFSET_Y / -2, RushSpawner.SPAWN_RANDOM_OFFSET_Y / 2));
			if(g.GetComponent<BaseItem>() is BaseInterceptor) {
				randomOffset.y = 30;
			} else {
				randomOffset.y = 75;
			}
			
			// Without a living portal the ship goes to a random spawn point at _distance, which is
			// 1 unless the entry sets distance.
			if(portal != null) {
				g.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(portal.transform.position + randomOffset);
			} else {
				g.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(Helpers.randomSpawnPoint(_distance) + randomOffset);
			}
			// 0, the unset default, leaves the profile as created.
			if(_profile != 0) {
				g.GetComponent<BaseItem>().vitals.setProfile(_profile);
			}
			g.GetComponent<BaseItem>().boss = boss;
		}

		private void done() {
			// A camera pan still ends after its entry is disposed; a destroyed portal has already
			// counted that entry.
			if(_disposed) {
				return;
			}
			_isDone = true;
			// portal_id 0 is skipped. Only the entry's own living portal is credited.
			BasePortal ownPortal;
			if(_special == string.Empty && _portalId != 0 && _spawner._portalIdMap.TryGetValue(_portalId, out ownPortal) && ownPortal.vitals.isDestroyed == false) {
				ownPortal.spawnerComplete();
			}
			_callback();
		}

		public void portalWasDestroyed(BasePortal p) {
			// An entry that never started has no row or counts, so they are read from its
			// definition, with at least one tick, to report everything it would have sent.
			if(_row == null && _special == string.Empty) {
				_ticksLeft = Math.Max(Convert.ToInt32(_def["ticks"]), 1);
				_count = _def.ContainsKey("count") ? Convert.ToInt32(_def["count"]) : 1;
				User user = Game.MODEL.get(_def["user"].ToString(), "user") as User;
				_row = user[_def["rowSet"].ToString()][Convert.ToInt32(_def["rowId"])];
			}
			// Example: ticks 5 with two sends made and count 2 gives 3 * 2 = 6; if the entry never
			// started, 5 * 2 = 10. Special entries leave both at 0, so they report 0.
			int delta = _ticksLeft * _count;
			Game.CONTROLLER.context.getModule<Droppables>().itemEarlyDestroyed(_row, delta, p);
			dispose();
		}

		public void dispose() {
			_disposed = true;
			if(_timer != null) {
				_timer.dispose();
				_timer = null;
			}
		}

		public int portalId {
			get { return _portalId; }
		}

		private UnityEngine.Vector3 location {
			get {
				// position is a two-number array [x, z]; y is 0.
				List<object> xz = _def["position"] as List<object>;
				return new UnityEngine.Vector3(Convert.ToSingle(xz[0]), 0, Convert.ToSingle(xz[1]));
			} 
		}

		private bool boss {
			get {
				return _def.ContainsKey("tag") && (_def["tag"]).ToString() == "boss";
			}
		}

		public string special {
			get { return _special; }
		}

		public bool isDone { 
			get {return _isDone;}
		}
	}
}

/*
 * Runs one ship slot of a fleet-hub bay as a state machine that picks hidden, locked,
 * not-constructed, empty or full from the selected fleet's slot row and the host slot's craft. The
 * constructor finds the slot's static type row by bay index, capacity and slot index, calls
 * detectState, and subscribes to fleet selector events; every handler ends in detectState, and
 * dispose removes those subscriptions. Each state's enter sets up the bay visual (door trigger,
 * indicator, lock, material, billboard) and listens to row UPDATE or ADD events that call
 * detectState again; its exit removes those listeners. Escort and interceptor slots take their
 * visibility from the host slot given at construction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class FleetHubBaySlot : StateMachine
{
	/// <summary>
	/// Host is the bay's main craft; Escort and Inter slots are shown only up to the counts the
	/// host craft's type allows. The constructor maps each value to "host", "escort" or "inter" for
	/// the type lookup.
	/// </summary>
	public enum Capacity
	{
		Host = 0,
		Escort = 1,
		Inter = 2
	}
	private FleetHubBay _bay;
	private Capacity _capacity;
	private GameObject _bayVisual;
	private int _slotIndex;
	/// <summary>
	/// Set by captainSizeChanged and cleared by StateEmpty.enter, which plays the level-up particle
	/// once when it finds the flag set.
	/// </summary>
	private bool _shouldPlayExplosion;
	/// <summary>
	/// For a host slot this holds the slot itself, so hostSlot is never null after construction.
	/// </summary>
	private FleetHubBaySlot _hostSlot;
	/// <summary>
	/// Id of the selected fleet; together with the slot type id it forms the key of this slot's
	/// fleet_slots row.
	/// </summary>
	private int _fleetId;
	/// <summary>
	/// Static fleet_slots type row, fixed for the slot's lifetime; slotRow and the construction
	/// timing read its id and unlock_time.
	/// </summary>
	private TypeRow<string, object> _slotType;

	/// <summary>
	/// Loaded once for the class; lock and base are chosen by setLockMaterial, the five rarity
	/// materials by setRarity for upgrade levels 1 to 5.
	/// </summary>
	private static Material LOCK_MATERIAL = Resources.Load<Material>("fleetHub/station/Materials/baseLock");
	private static Material EMPTY_MATERIAL = Resources.Load<Material>("fleetHub/station/Materials/base");
	private static Material MATERIAL_COMMON = Resources.Load<Material>("fleetHub/station/Materials/common");
	private static Material MATERIAL_RARE = Resources.Load<Material>("fleetHub/station/Materials/rare");
	private static Material MATERIAL_EPIC = Resources.Load<Material>("fleetHub/station/Materials/epic");
	private static Material MATERIAL_LEGENDARY = Resources.Load<Material>("fleetHub/station/Materials/legendary");
	private static Material MATERIAL_IMMORTAL = Resources.Load<Material>("fleetHub/station/Materials/immortal");
	
	public FleetHubBaySlot(FleetHubBay bay, Capacity capacity, GameObject bayVisual, int slotIndex, FleetHubBaySlot hostSlot)
	{
		_bay = bay;
		_capacity = capacity;
		_bayVisual = bayVisual;
		_slotIndex = slotIndex;
		// A null hostSlot marks this slot as the host.
		_hostSlot = hostSlot == null ? this : hostSlot;
		// Read before detectState, because slotRow keys on the fleet id.
		_fleetId = Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().current.getInt("id");

		string cstr = _capacity == Capacity.Host ? "host" : _capacity == Capacity.Escort ? "escort" : "inter";
		// slotRow reads this row's id on every call, so the lookup is expected to find a matching
		// row.
		_slotType = TypeSelect.select("fleet_slots")
				 .where("bay_index", _bay.bayIndex)
				 .where("capacity", cstr)
				 .where("slot_index", _slotIndex).first();
		
		// Must run after _slotType and _fleetId are set, since every state test reads slotRow.
		detectState();

		// Kept until dispose removes them.
		Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().FLEET_CHANGED += fleetChanged;
		Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().FLEET_CAPTAIN_CHANGED += fleetCaptainChanged;
		Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().FLEET_SIZE_LIMIT_CHANGED += captainSizeChanged;
	}

	private void fleetCaptainChanged()
	{
		detectState();
	}

	private void captainSizeChanged()
	{
		// Flags the explosion only when a captain exists and this bay's index equals the default
		// fleet's size; e.g. a size of 3 flags the slots of bay 3. The flag only has an effect if
		// the slot then enters StateEmpty.
		if (Game.ME.getCaptainOfCurrentFleet() != null && _bay.bayIndex == Game.ME.fleetSize(Game.ME.defaultFleet.getInt("id")))
			_shouldPlayExplosion = true;
		detectState();
	}

	private void fleetChanged(object sender, EventArgs e)
	{
		// Refresh the fleet id first so detectState reads the new fleet's slot rows.
		_fleetId = Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().current.getInt("id");
		detectState();
	}

	public void detectState()
	{
		// Checks run in priority order: hidden wins over locked, and locked over any construction
		// or content test.
		if (shouldBeHidden)
		{
			this.toState<StateHidden>();
		}
		else if (_bay.bayIndex > Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().fleetSize)
		{
			// Bays whose index exceeds the selector's fleet size are locked; with a size of 2, bay
			// 3 locks and bay 2 passes on.
			this.toState<StateLocked>();
		}
		else if (Config.ENABLE_FLEET_BAY_RARITY_UPGRADE)
		{
			// With rarity upgrades on, a row whose upgrade and cons_start are both 0 counts as not
			// constructed, same as a missing row.
			if (this.slotRow == null || (this.slotRow.getInt("upgrade") == 0 && this.slotRow.getInt("cons_start") == 0))
				this.toState<StateNotConstructed>();
			else if (!isFull)
				this.toState<StateEmpty>();
			else
				this.toState<StateFull>();
		}
		else if (!isFull)
		{
			// A missing row means not constructed only for the player's own fleet; when viewing
			// another fleet it shows as empty.
			if (this.slotRow == null && !Game.CONTROLLER.contextFleet.isViewing)
			{
				this.toState<StateNotConstructed>();
			}
			else
			{
				this.toState<StateEmpty>();
			}
		}
		else
		{
			this.toState<StateFull>();
		}
	}
	
	private bool shouldBeHidden
	{
		get
		{
			if (_capacity == Capacity.Host) //Host slots arent ever hidden
				return false;
			
			// Escort and interceptor visibility comes from whatever craft the host slot holds; no
			// host craft hides the slot.
			ParadigmRow hostRow = _hostSlot.craftRow;

			if (hostRow != null)
			{
				if (hostRow.rowSet.name == "capital_ships") //capital ships contain a complete fleet, so no extra slots are shown
					return true;

				// Counts come from the host craft's type; e.g. escorts = 2 shows slot indices 0
				// and 1 and hides 2 and up.
				int maxEscorts = hostRow.type().getInt(_capacity == Capacity.Escort ? "escorts" : "interceptors");
				return maxEscorts <= _slotIndex; //escorts and interceptors are done by hiding extra unneeded slots
			}
			else
			{
				return true;
			}
		}
	}

	/// <summary>
	/// Forwards to the current state; only the locked, empty and full states react.
	/// </summary>
	public void tapped()
	{
		(_state as BaySlotState).tapped();
	}

	
	public ParadigmRow craftRow
	{
		get
		{
			// A contains value of 0 means no craft; otherwise the craft is looked up by id in the
			// row set named by contains_type.
			if (this.slotRow == null || this.slotRow.getInt("contains") == 0)
			{
				return null;
			}
			else
			{
				return Game.CONTROLLER.contextFleet.who[slotRow.getString("contains_type")][slotRow.getInt("contains")];
			}
		}
	}
	
	public TypeRow<string, object> slotType
	{
		get
		{
			return _slotType;
		}
	}
	public ParadigmRow slotRow
	{
		get
		{
			// Looked up on every access rather than cached; e.g. fleet 7 with slot type id 42 uses
			// the key "7|42".
			return Game.CONTROLLER.contextFleet.who["fleet_slots"].get(_fleetId + "|" + _slotType.getInt("id"));
		}
	}

	public bool isUnderContruction
	{
		get
		{
			// A cons_start above 0 marks a construction that has started.
			return slotRow != null && slotRow.getInt("cons_start") > 0;
		}
	}
	
	public bool isFull
	{
		get
		{
			return slotRow != null && slotRow.getInt("contains") != 0;
		}
	}

	public GameObject shipVisual
	{
		get
		{
			// Only valid while the current state is StateFull; it returns the first object that
			// state created.
			return (_state as StateFull).shipVisual;
		}
	}
	
	public string name
	{
		get
		{
			// Slot index is shown one-based; bay 2, Escort, index 0 gives "Bay 2, Escort 1".
			return "Bay " + _bay.bayIndex + ", " + _capacity + " " + (_slotIndex + 1);
		}
	}

	public int fleetId
	{
		get
		{
			return _fleetId;
		}
	}

	public GameObject bayVisual
	{
		get
		{
			return _bayVisual;
		}
	}

	public Capacity capacity
	{
		get
		{
			return _capacity;
		}
	}

	public bool empty
	{
		get
		{
			return _state is StateEmpty;
		}
	}

	public bool locked
	{
		get
		{
			return _state is StateLocked;
		}
	}

	public FleetHubBaySlot hostSlot
	{
		get
		{
			return _hostSlot;
		}
	}

	/// <summary>
	/// Base for all slot states; each state instance caches the child objects it finds on the bay
	/// visual and owns its billboard.
	/// </summary>
	private class BaySlotState : StateMachine.State
	{
		private GameObject _billboardIndicator;
		private GameObject _indicator;
		private GameObject _lock;
		
		public BaySlotState()
		{
		}

		public virtual void tapped()
		{

		}
		
		/// <summary>
		/// The billboard is destroyed on every exit, so each state that enters builds its own.
		/// </summary>
		public override void exit()
		{
			base.exit();
			UnityEngine.Object.Destroy(_billboardIndicator);
		}

		/// <summary>
		/// Has an event-handler signature so it can also be attached to a modal's CLOSE; it spawns
		/// the particle under the bay visual and destroys it through a delayed callback of 5.
		/// </summary>
		public void animateLevelUp(object sender, EventArgs e)
		{
			if (slot != null)
			{
				GameObject levelUpParticle = Helpers.create("etc/levelUp");
				levelUpParticle.transform.SetParent(slot.bayVisual.transform);
				levelUpParticle.transform.localPosition = new Vector3(0, 0, 0);
				levelUpParticle.transform.localScale = new Vector3(1, 1, 1);
				Game.SINGLETON.DelayedCallback(delegate
				{
					UnityEngine.Object.Destroy(levelUpParticle);
				}, 5);
			}
		}
		
		protected void setDoor(bool b)
		{
			// True fires the Open trigger and sound, false the Close ones.
			slot.bayVisual.GetComponent<Animator>().SetTrigger(b ? "Open" : "Close");
			SoundPlayer.PlaySound(b ? "fleetBayDoorOpen" : "fleetbayDoorClose", 0.5f, false);
		}
		
		protected void setBillboard(bool b)
		{
			// Creates the billboard only when none exists, tracks the bay visual, and labels it by
			// the slot's capacity; passing false destroys it.
			if (_billboardIndicator == null && b)
			{
				_billboardIndicator = Helpers.create("etc/billboardIndicator");
				_billboardIndicator.name = "billboardIndicator";
				_billboardIndicator.GetComponent<BillboardObject>().trackedObject = (_machine as FleetHubBaySlot).bayVisual;
				
				// set label text
				string str = string.Empty;
				if ((_machine as FleetHubBaySlot)._capacity == Capacity.Host)
				{
					str = Stringuistics.get("FleetHubBaySlot", "add_host");
				}
				else if ((_machine as FleetHubBaySlot)._capacity == Capacity.Escort)
				{
					str = Stringuistics.get("FleetHubBaySlot", "add_escort");
				}
				else if ((_machine as FleetHubBaySlot)._capacity == Capacity.Inter)
				{
					str = Stringuistics.get("FleetHubBaySlot", "add_interceptor");
				}
				_billboardIndicator.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = str;
			}
			else if (_billboardIndicator != null && !b)
			{
				UnityEngine.Object.Destroy(_billboardIndicator);
			}
		}
		
		protected void setShipIcon(bool b)
		{
			if (_indicator == null)
			{
				// Found once by child name and reused on later calls.
				_indicator = slot.bayVisual.transform.Find("indicator").gameObject;
			}
			_indicator.SetActive(b);
		}
		
		protected void setLockIcon(bool b)
		{
			// lock only exists on host-bays
			if (slot.capacity != Capacity.Host)
			{
				return;
			}
			
			if (_lock == null)
			{
				// Found once by child name and reused.
				_lock = slot.bayVisual.transform.Find("lock").gameObject;
			}
			_lock.SetActive(b);
		}
		
		protected void setLockMaterial(bool b)
		{
			slot.bayVisual.transform.Find("mesh").GetComponent<MeshRenderer>().sharedMaterial = b ? LOCK_MATERIAL : EMPTY_MATERIAL;
		}
		
		protected void setBillboardText(string s)
		{
			if (_billboardIndicator == null)
			{
				// Builds the billboard when missing, so text can be set right after exit has
				// destroyed it.
				setBillboard(true);
			}
			_billboardIndicator.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = s;
		}
		
		protected FleetHubBaySlot slot
		{
			get
			{
				return _machine as FleetHubBaySlot;
			}
		}
	}
	
	// This bay slot is not unlocked (not visible because capital ship)
	private class StateHidden : BaySlotState
	{
		/// <summary>
		/// These flags record which subscription enter made, so exit removes only that one.
		/// </summary>
		bool _hostListener;
		bool _rowSetListener;
		ParadigmRow _hostSlotRow;
		public StateHidden()
		{
			
		}

		public override void enter()
		{
			base.enter();
			// Hides the whole bay visual; exit shows it again.
			slot.bayVisual.SetActive(false);

			// With a host slot row, listen for its updates; without one, wait for fleet_slots rows
			// to be added until it appears.
			if (slot.hostSlot.slotRow != null)
			{
				_hostListener = true;
				_hostSlotRow = slot.hostSlot.slotRow;
				_hostSlotRow.UPDATE += hostSlotUpdate;
			}
			else
			{
				_rowSetListener = true;
				Game.CONTROLLER.contextFleet.who["fleet_slots"].ADD += fleetSlotAdded;
			}
		}

		void fleetSlotAdded(object sender, ParadigmEventArgs e)
		{
			if (slot.hostSlot.slotRow != null)
			{
				slot.detectState();
			}
		}

		void hostSlotUpdate(object sender, ParadigmEventArgs e)
		{
			// Re-evaluate only once the host slot holds a craft.
			if (slot.hostSlot.slotRow.getInt("contains") != 0)
			{
				slot.detectState();
			}
		}
		
		public override void exit()
		{
			base.exit();
			slot.bayVisual.SetActive(true);

			if (_hostListener)
			{
				_hostSlotRow.UPDATE -= hostSlotUpdate;
			}
			if (_rowSetListener)
			{
				Game.CONTROLLER.contextFleet.who["fleet_slots"].ADD -= fleetSlotAdded;
			}
		}
	}
	
	// This Bay Slot is not yet unlocked
	private class StateLocked : BaySlotState
	{
		public StateLocked()
		{
			
		}
		
		public override void enter()
		{
			base.enter();
			// Opens the door while also showing the lock icon and lock material.
			setDoor(true);
			setShipIcon(false);
			setLockIcon(true);
			setLockMaterial(true);
			setBillboard(false);
		}

		public override void tapped()
		{
			// The slot type's bay_index is passed as the captain level to display.
			int requiredCaptainLvl = slot.slotType.getInt("bay_index");
			
			// if we are viewing a friends fleet, don't allow
			if (Game.CONTROLLER.contextFleet.isViewing)
			{
				return;
			}
			
			// display what the captain must upgrade
			Game.CONTROLLER.modalLauncher.displayCaptainUpgradeRequirements(requiredCaptainLvl);
		}
		
		public override void exit()
		{
			base.exit();
		}
	}
	
	// This Bay Slot needs to be constructed before it can contain ships
	private class StateNotConstructed : BaySlotState
	{
		public StateNotConstructed()
		{
			
		}
		
		public override void enter()
		{
			base.enter();
			setDoor(false);
			setShipIcon(false);
			setLockIcon(true);
			setLockMaterial(true);
			setBillboard(false);

			// For the player's own fleet an unlock request is sent straight away, and its callback
			// re-runs detectState; when viewing, the slot stays in this state.
			if (!Game.CONTROLLER.contextFleet.isViewing)
				new Server.SlotUnlock(slot.fleetId, slot.slotType.getInt("id"), afterUnlock);
		}

		void afterUnlock(ServerRequest s)
		{
			slot.detectState();
		}
	}
	
	// This bay slot is able to be constructed
	private class StateConstructable : BaySlotState
	{
		/// <summary>
		/// True only when the slot row had cons_start above 0 at enter; StateEmpty and StateFull
		/// use it to spot a construction started later.
		/// </summary>
		protected bool _underConstruction;
		private TickingTimer _constructionTimer;
		/// <summary>
		/// Flips each tick so the billboard alternates between the countdown and the construction
		/// label.
		/// </summary>
		private bool _cBool;
		private int _constructionEndTime;
		private int _consDuration;
		
		public StateConstructable()
		{
			
		}
		
		public override void enter()
		{
			base.enter();

			// Construction is only tracked with rarity upgrades on.
			_underConstruction = Config.ENABLE_FLEET_BAY_RARITY_UPGRADE ? slot.slotRow.getInt("cons_start") > 0 : false;
			
			if (_underConstruction)
			{
				setBillboard(true);
				setBillboardText("Under Construction");
				// Ticks every 1f and calls constructionTick until disposed.
				_constructionTimer = new TickingTimer(1f, 0, null, constructionTick);
				string duration = slot.slotType.getString("unlock_time", false);
				int upgradeLvl = slot.slotRow.getInt("upgrade");
				// unlock_time is a formula evaluated for the next level and floored; e.g. upgrade
				// 2 evaluates it with 3.
				_consDuration = Mathf.FloorToInt(Functions.run(duration, new object[] { upgradeLvl + 1 }));

				_constructionEndTime = slot.slotRow.getInt("cons_start") + _consDuration;
			}

			setRarity();
		}

		private void setRarity()
		{
			if (!Config.ENABLE_FLEET_BAY_RARITY_UPGRADE)
			{
				slot.bayVisual.transform.Find("mesh").GetComponent<MeshRenderer>().sharedMaterial = MATERIAL_COMMON;
				return;
			}

			// Clamped to 1 to 5, so upgrade 0 shows common and 7 shows immortal.
			int upgrade = Config.ENABLE_FLEET_BAY_RARITY_UPGRADE ? slot.slotRow.getInt("upgrade") : 5;
			upgrade = Math.Max(1, upgrade);
			upgrade = Math.Min(5, upgrade);

			if (upgrade == 1)
				slot.bayVisual.transform.Find("mesh").GetComponent<MeshRenderer>().sharedMaterial = MATERIAL_COMMON;
			else if (upgrade == 2)
				slot.bayVisual.transform.Find("mesh").GetComponent<MeshRenderer>().sharedMaterial = MATERIAL_RARE;
			else if (upgrade == 3)
				slot.bayVisual.transform.Find("mesh").GetComponent<MeshRenderer>().sharedMaterial = MATERIAL_EPIC;
			else if (upgrade == 4)
				slot.bayVisual.transform.Find("mesh").GetComponent<MeshRenderer>().sharedMaterial = MATERIAL_LEGENDARY;
			else if (upgrade == 5)
				slot.bayVisual.transform.Find("mesh").GetComponent<MeshRenderer>().sharedMaterial = MATERIAL_IMMORTAL;
		}
		
		void constructionTick()
		{
			int visibleTime = constructionTimeLeft; //in order to show 0
			
			if (_cBool)
			{
				setBillboardText(Helpers.TimeToHuman(visibleTime, 2));
			}
			else
			{
				setBillboardText("Under Construction");
			}
			
			_cBool = !_cBool;
			
			// When time runs out, the completion is sent; sendCompletion stops the timer so it is
			// not sent twice.
			if (visibleTime <= 0)
			{
				sendCompletion();
			}
		}

		void sendCompletion()
		{
			if (_constructionTimer != null)
			{
				_constructionTimer.dispose();
				_constructionTimer = null;
			}
			// The server callback re-runs detectState to pick up the finished construction.
			Game.CONTROLLER.server.SlotUpgradeComplete(slot.fleetId, slot.slotType.getInt("id"), afterCompletion);
		}
		
		void afterCompletion(ServerRequest s)
		{
			slot.detectState();
		}

		int constructionTimeLeft
		{
			get
			{
				// Recomputed from the current cons_start on each read, so a changed start time
				// moves the end time; the result never drops below 0.
				_constructionEndTime = slot.slotRow.getInt("cons_start") + _consDuration;
				return Math.Max(0, _constructionEndTime - ServerTime.get());
			}
		}
		
		public override void exit()
		{
			base.exit();
			if (_constructionTimer != null)
			{
				_constructionTimer.dispose();
				_constructionTimer = null;
			}
		}
	}
	
	// This Bay Slot is empty and can receive a ship
	private class StateEmpty : StateConstructable
	{
		ParadigmRow _hostRow;
		ParadigmRow _hostSlotRow;
		ParadigmRow _slotRow;
		public StateEmpty()
		{
			
		}
		
		public override void enter()
		{
			// With rarity upgrades off this is treated as 5, so the door opens; with them on,
			// upgrade 0 keeps the door closed.
			var upgrade = Config.ENABLE_FLEET_BAY_RARITY_UPGRADE ? slot.slotRow.getInt("upgrade") : 5;

			setDoor(upgrade >= 1);
			setShipIcon(true);
			setLockIcon(false);
			setLockMaterial(false);
			setBillboard(true);
			// Runs after the visuals so a construction in progress replaces the billboard label
			// with its own text and applies the rarity material.
			base.enter();

			_slotRow = slot.slotRow;
			
			// Without a slot row no listeners are attached, and exit then skips their removal.
			if (_slotRow == null)
			{
				return;
			}
			
			_slotRow.UPDATE += slotUpdate;
			
			// only need to listen for host row changes if bay is not host bay
			if (slot.capacity != Capacity.Host)
			{
				_hostRow = slot.hostSlot.craftRow;
				_hostSlotRow = slot.hostSlot.slotRow;
				_hostSlotRow.UPDATE += hostSlotUpdate;
			}

			// Consumes the flag set by captainSizeChanged so the animation plays only once.
			if ((_machine as FleetHubBaySlot)._shouldPlayExplosion)
			{
				(_machine as FleetHubBaySlot)._shouldPlayExplosion = false;
				animateLevelUp(null, null);
			}
		}

		void hostSlotUpdate(object sender, ParadigmEventArgs e)
		{
			if (_hostRow != slot.hostSlot.slotRow)
			{
				slot.detectState();
			}
		}
		
		void slotUpdate(object sender, ParadigmEventArgs e)
		{
			// Re-evaluate when a craft is placed, or when a construction starts that was not
			// running at enter.
			if (slot.slotRow.getInt("contains") != 0 || (!_underConstruction && slot.slotRow.getInt("cons_start") > 0))
			{
				slot.detectState();
			}
		}
		
		public override void exit()
		{
			base.exit();
			if (_slotRow != null)
			{
				_slotRow.UPDATE -= slotUpdate;
			}
			if (slot.capacity != Capacity.Host && _hostSlotRow != null)
			{
				_hostSlotRow.UPDATE -= hostSlotUpdate;
			}
		}

		public override void tapped()
		{
			base.tapped();
			// Hands the slot to the fleet hub for selection.
			Game.CONTROLLER.context.getModule<FleetHubState>().slotSelect(slot);
		}
	}
	
	// this Bay Slot has a ship in it
	private class StateFull : StateConstructable
	{
		private ParadigmRow _row;
		private ParadigmRow _slotRow;
		private ShipLevelupHandler _levelUpHandler;
		/// <summary>
		/// Snapshots a craft's level, ability upgrade and weapon upgrades, listens to the craft row
		/// and its weaponry rows, and raises SHIP_LEVELED when any value rises above the snapshot.
		/// </summary>
		public class ShipLevelupHandler
		{
			public Action SHIP_LEVELED;
			private int _curLevel;
			private int _curAbility;

			private int[] _weaponries;
			private ParadigmRow _ship;
			private List<ParadigmRow> _listeners;

			public ShipLevelupHandler(ParadigmRow ship)
			{
				_ship = ship;
				_weaponries = new int[5];
				_listeners = new List<ParadigmRow>();
				_listeners.Add(_ship);
				// Level falls back to the upgrade column when level is 0.
				_curLevel = _ship.getInt("level") == 0 ? _ship.getInt("upgrade") : _ship.getInt("level");
				
				// Only rows from the ships set read weaponry and ability; other crafts watch just
				// their own row.
				if (ship.rowSet.name == "ships")
				{
					ParadigmRowSet weaponrySet = Game.CONTROLLER.contextFleet.who["weaponry"].where("host_ship", _ship.getInt("id"), "=");
					// Snapshots weapon slots 0 to 4; a slot with no weapon row counts as 0.
					for(int i = 0; i < _weaponries.Length; i ++)
					{
						ParadigmRow weapRow = weaponrySet.where("slot", i, "=").first();
						if (weapRow != null)
						{
							_listeners.Add(weapRow);
							_weaponries[i] = weapRow.getInt("upgrade");
						}		
						else
						{
							_weaponries[i] = 0;
						}
					}
					_curAbility = ship.getInt("ability_upgrade");
				}
				
				foreach(ParadigmRow row in _listeners)
				{
					row.UPDATE += shipLevelServerRequestDone;
				}
			}

			public void shipLevelServerRequestDone(object sender, ParadigmEventArgs e)
			{
				int level = _ship.getInt("level") == 0 ? _ship.getInt("upgrade") : _ship.getInt("level");
				int ability = _ship.rowSet.name == "ships" ? _ship.getInt("ability_upgrade") : 0;

				// Raises the event and returns without updating the snapshot; StateFull replaces
				// the handler to take a new one.
				if (level > _curLevel || ability > _curAbility)
				{
					if (SHIP_LEVELED != null)
					{
						SHIP_LEVELED();
					}
					return;
				}
				if (_ship.rowSet.name == "ships")
				{
					// Weaponry is re-queried, so a weapon row added after the snapshot is also
					// compared.
					ParadigmRowSet weaponrySet = Game.CONTROLLER.contextFleet.who["weaponry"].where("host_ship", _ship.getInt("id"), "=");
					foreach(ParadigmRow weapRow in weaponrySet)
					{
						int slot = weapRow.getInt("slot");
						if (_weaponries[slot] < weapRow.getInt("upgrade"))
						{
							if (SHIP_LEVELED != null)
							{
								SHIP_LEVELED();
								return;
							}
						}
					}


				}
			}

			/// <summary>
			/// Unsubscribes from every row watched since construction.
			/// </summary>
			public void dispose()
			{
				foreach (ParadigmRow row in _listeners)
				{
					row.UPDATE -= shipLevelServerRequestDone;
				}
			}
		}

		private int _curShipLevel;
		public StateFull()
		{
			
		}
		
		private List<GameObject> _items = new List<GameObject>();
		
		public override void enter()
		{
			setDoor(false);
			setShipIcon(false);
			setLockIcon(false);
			setLockMaterial(false);
			setBillboard(false);
			
			// Runs after the visuals so construction billboard and rarity material apply on top.
			base.enter();
			_row = slot.craftRow;
			if (_row == null)
			{
				UnityEngine.Debug.Log(slot.fleetId + " " + slot._bay.bayIndex + " " + slot.capacity);
			}
			_levelUpHandler = new ShipLevelupHandler(_row);
			// Hosts get a capital or regular ship object; interceptor slots get three objects,
			// indices 0 to 2; escorts get one.
			if (slot.capacity == Capacity.Host)
			{
				if (_row.rowSet.name == "capital_ships")
				{
					_items.Add(Game.CONTROLLER.context.getModule<ItemFactory>().createCapitalShip(_row, Game.CONTROLLER.contextFleet.who.defaultFleet, Vector3.zero, false, false, false));
				}
				else
				{
					_items.Add(Game.CONTROLLER.context.getModule<ItemFactory>().createShip(_row, Vector3.zero));
				}
			}
			else if (slot.capacity == Capacity.Inter)
			{
				_items.Add(Game.CONTROLLER.context.getModule<ItemFactory>().createInterceptor(_row, slot.hostSlot.craftRow, null, Vector3.zero, false, 0));
				_items.Add(Game.CONTROLLER.context.getModule<ItemFactory>().createInterceptor(_row, slot.hostSlot.craftRow, null, Vector3.zero, false, 1));
				_items.Add(Game.CONTROLLER.context.getModule<ItemFactory>().createInterceptor(_row, slot.hostSlot.craftRow, null, Vector3.zero, false, 2));
			}
			else if (slot.capacity == Capacity.Escort)
			{
				_items.Add(Game.CONTROLLER.context.getModule<ItemFactory>().createEscort(_row, slot.hostSlot.craftRow, null, Vector3.zero, false));
			}
			
			foreach (GameObject gameObject in _items)
			{
				// Parent under shipAnchor without keeping world position, so each object sits at
				// the anchor's local origin.
				gameObject.transform.SetParent(slot.bayVisual.transform.Find("shipAnchor"), false);
			}

			_curShipLevel = _row.getInt("level") == 0 ? _row.getInt("upgrade") : _row.getInt("level");
			_slotRow = slot.slotRow;
			
			_levelUpHandler.SHIP_LEVELED += shipLevelUpdate;
			_slotRow.UPDATE += rowUpdated;
		}
		
		public override void exit()
		{
			_levelUpHandler.SHIP_LEVELED -= shipLevelUpdate;
			// The handler is unsubscribed and disposed before the created objects are destroyed.
			_levelUpHandler.dispose();
			base.exit();

			if (_slotRow != null)
			{
				_slotRow.UPDATE -= rowUpdated;
			}
			
			foreach (GameObject gameObject in _items)
			{
				UnityEngine.Object.DestroyImmediate(gameObject.gameObject);
			}
		}
		
		void rowUpdated(object sender, ParadigmEventArgs e)
		{
			// Re-evaluate when the slot's craft changed, on any update while holding a capital
			// ship, or when a construction starts that was not running at enter.
			if (_row != slot.craftRow || _row.rowSet.name == "capital_ships" || (!_underConstruction && slot.slotRow.getInt("cons_start") > 0))
			{
				slot.detectState();
			}
		}

		void shipLevelUpdate()
		{
			// While the upgrade modal is open the animation waits until it closes; the handler is
			// then rebuilt so the new values become the snapshot.
			Modal upgradeModal = Modal.GetModal<ModalInventoryUpgrade>();
			if (upgradeModal == null)
			{
				animateLevelUp(null, null);
			}
			else
			{
				upgradeModal.CLOSE += animateLevelUp;
			}
			_levelUpHandler.dispose();
			_levelUpHandler = new ShipLevelupHandler(_row);
			_levelUpHandler.SHIP_LEVELED += shipLevelUpdate;
			

		}

		public override void tapped()
		{
			base.tapped();
			Game.CONTROLLER.context.getModule<FleetHubState>().slotSelect(slot);
		}

		public GameObject shipVisual
		{
			get
			{
				return _items[0];
			}
		}

		public ParadigmRow row
		{
			get
			{
				return _row;
			}
		}
	}

	public override void dispose()
	{
		base.dispose();
		Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().FLEET_CHANGED -= fleetChanged;
		Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().FLEET_CAPTAIN_CHANGED -= fleetCaptainChanged;
		Game.CONTROLLER.context.getModule<FleetHubFleetSelector>().FLEET_SIZE_LIMIT_CHANGED -= captainSizeChanged;
	}

	/// <summary>
	/// For interceptor slots, watches the currencies row with key 5 and, when that row exists,
	/// creates a particle object under the bay visual; dispose unsubscribes from the row.
	/// </summary>
	private class UpgradeIndicator
	{
		private FleetHubBaySlot _slot;
		private List<ParadigmRow> _listeners = new List<ParadigmRow>();
		private GameObject _particleSystem;

		public UpgradeIndicator(FleetHubBaySlot slot)
		{
			_slot = slot;

			if (_slot.capacity == Capacity.Inter)
			{
				ParadigmRow omegaRow = Game.CONTROLLER.contextFleet.who["currencies"][5];

				if (omegaRow != null)
				{
					_listeners.Add(omegaRow);
					omegaRow.UPDATE += currencyUpdate;
					scan();
				}
			}
		}

		private void scan()
		{
			setSystem();
		}

		void currencyUpdate(object sender, ParadigmEventArgs e)
		{

		}

		private void setSystem()
		{
			_particleSystem = Helpers.create("etc/omegaSpewer");
			_particleSystem.transform.SetParent(_slot.bayVisual.transform, false);
		}

		public void dispose()
		{
			foreach (ParadigmRow row in _listeners)
			{
				row.UPDATE -= currencyUpdate;
			}
		}
	}

}

/*
 * Runs an AI-controlled craft as a state machine of nested State classes. toState exits the
 * current state, builds a fresh instance, binds it to this machine and enters it. Start enters
 * StateInitializer, which places the craft and moves on to StateTerminal on a non-master rift
 * client or StateIdle otherwise. Locally, Idle finds a target and moves to MoveToTarget, then to
 * Firing once in weapon range; Firing falls back to Idle, and Idle without a target waits 0.5 s in
 * Wait before searching again. getUpdate and receiveUpdate carry target id, firing flag, damage
 * taken and sub-AI state in Photon hashtables under keys "t", "f", "h" and "s".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System;
using UnityEngine.AI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class AIRiftCraft : AIBase
{
	// States
	protected class State
	{
		/// <summary>
		/// Bound by setMachine right after construction in toState and cleared by dispose; every
		/// getter below reads through it, so a state is only usable between those two calls.
		/// </summary>
		protected AIRiftCraft _machine;

		// Getters
		public BaseItem 			hostItem  		{ get { return _machine.hostItem; } }
		public GameObject 			host      		{ get { return _machine.host; } }
		public NavMeshAgent 	agent 			{ get { return _machine.agent; } }
		public VitalStats           vitals			{ get { return _machine.hostItem.vitals; } }

		/// <summary>
		/// Looks the PhotonView up with GetComponent on every access.
		/// </summary>
		public PhotonView            photonView		{ get { return _machine.GetComponent<PhotonView> (); } }

		// Methods
		public void 		setMachine					(AIRiftCraft machine)
		{
			_machine = machine;
		}

		public virtual void 	enter 					() {}
		public virtual void 	exit 					() {}
		public virtual void 	update 					() {}

		/// <summary>
		/// Stop is only called on an agent that is on the NavMesh; startAgent resumes without that
		/// check.
		/// </summary>
		public void stopAgent()
		{
			if (_machine.agent.isOnNavMesh)
				_machine.agent.Stop();
		}
		public void startAgent()
		{
			_machine.agent.Resume();
		}
	}

	protected class StateInitializer : AIRiftCraft.State
	{	// Public Methods
		public override void enter()
		{
			// Default heights are 30 for interceptors and 75 for other crafts; a formation slot
			// below replaces the whole position when a host ship exists.
			Vector3 p = host.transform.position;
			if (_machine.hostItem is BaseInterceptor) p.y = 30f;
			else p.y = 75f;
		
			// An interceptor with a host ship copies the ship's rotation and claims the next
			// interceptor slot around it.
			if ( (_machine.hostItem is BaseInterceptor) && ((_machine._host.GetComponent<BaseInterceptor>()).hostShipObject != null))
			{
				var hostShip = (_machine._host.GetComponent<BaseInterceptor>()).hostShipObject;
				agent.transform.rotation = hostShip.transform.rotation;
				p = positionInterceptor ();
			}
			if ( (_machine.hostItem is BaseEscort) && ((_machine._host.GetComponent<BaseEscort>()).hostShipObject != null))
			{
				var hostShip = (_machine._host.GetComponent<BaseEscort>()).hostShipObject;

				agent.transform.rotation = hostShip.transform.rotation;
				p = positionEscort ();
			}

			// _weaponRange starts at 10000 and is lowered by each addSubAI; a craft with no
			// sub-AIs is instead capped by its own range vital.
			if (_machine.getSubAIsCount() == 0)
			{
				_machine._weaponRange = Math.Min(_machine._weaponRange, vitals.range.value);
			}

			// Warp moves the agent straight to p without pathing.
			agent.Warp(p);
			
			// A non-master rift client only mirrors the master, so it goes to StateTerminal, where
			// receiveUpdate sets target and firing; everyone else decides locally.
			if (isRiftClient) _machine.toState<AIRiftCraft.StateTerminal>();
			else _machine.toState<AIRiftCraft.StateIdle>();
		}

		// Properties
		private bool isRiftClient
		{
			get
			{
				return (Game.CONTROLLER.context is ContextRift) && PhotonNetwork.connected && !PhotonNetwork.isMasterClient;
			}
		}

		// Methods
		private Vector3 positionEscort()
		{
			// Each call bumps the host ship's escort counter to claim a slot 50 units away: first
			// behind the ship's flattened forward, second along world +z, third and later all
			// along world -z.
			GameObject hostShip = (_machine._host.GetComponent<BaseEscort>()).hostShipObject;
			Vector3 target = hostShip.transform.position;
			BaseCraft hostShipCraft = hostShip.GetComponent<BaseCraft> ();

			float distance = 50f;
			
			hostShipCraft.escorts ++;

			Vector3 escortPos = Vector3.zero;
			Vector3 direction = (hostShipCraft.transform.forward);
			direction.y = 0;
			if (hostShipCraft.escorts == 1)
			{
				escortPos = (hostShipCraft.transform.position + ((direction * -1.0f) * distance));
			}
			else if (hostShipCraft.escorts == 2)
			{
				Vector3 dir1 = new Vector3(0,0,1);
				escortPos = (hostShipCraft.transform.position + (dir1 * distance));
			}
			else if (hostShipCraft.escorts >= 3)
			{
				Vector3 dir2 = new Vector3(0,0,-1);
				escortPos = (hostShipCraft.transform.position + (dir2 * distance));
			}
			return escortPos;
		}

		private Vector3 positionInterceptor()
		{
			GameObject hostShip = (_machine._host.GetComponent<BaseInterceptor>()).hostShipObject;
			BaseCraft hostShipCraft = hostShip.GetComponent<BaseCraft> ();
			
			// The slot is the counter before increment. With i = index % 20 and layer =
			// ceil(i/2)*20: i=0 gives x 0, i=1 gives +20, i=2 gives -20, i=3 gives +40; odd slots
			// go right, even left, all 40 ahead.
			_machine.index = hostShipCraft.interceptors ++;
			int i = _machine.index % 20;
			float layer = Mathf.Ceil (((float)i) / 2f) * 20;
			Vector3 p = new Vector3(layer * (i % 2 == 0 ? -1f : 1f), 0f, 40f);
			// Dividing by the ship's x scale cancels the scaling TransformPoint applies, so with
			// uniform scale the offsets stay in world units.
			p /= hostShip.transform.localScale.x;
			Vector3 pos = hostShip.transform.TransformPoint(p);
			pos.y = 35f;
			return pos;
		}
	}

	protected class StateIdle : AIRiftCraft.State
	{ 	// Public Methods
		public override void 	enter()
		{
			// With no target, or while stunned, the craft stays here and update sends it to Wait;
			// with a target, setTarget switches to MoveToTarget during this enter.
			BaseItem t = TargetFinder.findTargetRift(host, false, false);
			
			if(t == null || _machine.isStun() )				
				return;
				
			_machine.setTarget(t as BaseItem);
		}
		
		public override void 	update()
		{
			base.update();
			// Wait returns to Idle after 0.5 s, so an empty search repeats about twice a second.
			_machine.toState<AIRiftCraft.StateWait>();
		}
	}

	protected class StateTerminal : AIRiftCraft.State
	{
		// Variables
		public BaseItem  target;
		public bool firing;

		// Public Methods
		public override void 	enter()
		{
			// A local guess at the target, used until the first receiveUpdate overwrites it.
			BaseItem temp = TargetFinder.findTargetRift (_machine.host, false, false);
			if (temp != null) target = temp.GetComponent<BaseItem>();
		}

		public void updateDestination(Vector3 l)
		{
			// Keeps the craft at its current height when steering.
			l.y = _machine.host.transform.position.y;
			_machine.agent.SetDestination (l);
		}

		public override void 	update()
		{
			if (target != null)
			{				
				// Stops at 95% of weapon range so the craft stays inside it; farther away it
				// chases unless stunned.
				if (Vector3.Distance (target.transform.position, host.transform.position) < (_machine._weaponRange * 0.95))
				{
					stopAgent ();
				}
				else			
				{
					if(!_machine.isStun())
					{
						_machine.agent.SetDestination (target.transform.position);
						startAgent();
					}
				}
			}
			else
			{
				stopAgent ();
			}

			// Shots here follow the master's "f" flag and pass no payload, unlike StateFiring,
			// which builds one carrying damage.
			if (target != null && firing && vitals.attackReady && !_machine.isStun())
			{
				int p = 1;
				
				if (hostItem is BaseCapitalShip)
				{
					// Capital ships take their projectile type from capital_ship_rarities by
					// rarity; other crafts from their type row, so the default 1 is always
					// overwritten.
					TypeRow<string, System.Object> capital_ship_rarities = TypeSelect.select ("capital_ship_rarities", (hostItem as BaseCapitalShip).row.getInt("rarity"));
					p = capital_ship_rarities.getInt("proj");
				}
				else
					p = ((hostItem as BaseCraft).row.type().getInt("proj"));
				
				ProjectilePayload pp = null;

				Game.CONTROLLER.context.getModule<ItemFactory> ().createProjectile (p, host, target.gameObject, pp);
				// Restarts the attack cooldown that attackReady checks.
				vitals.lastAttackSet ();
			}
		}
	}

	protected class StateFiring : AIRiftCraft.State
	{
		// Constructors
		public StateFiring() : base() { }

		// Variables
		private DateTime _lastDistanceScan;
		private BaseItem bItem;
		
		private float            		_timeElapsed;		
		private float            		_checkOtherTargetsTime		= 0.3f;
		// Public Functions
		public override void 	enter()
		{
			bItem = _machine.GetComponent<BaseItem>();
			if(bItem is BaseInterceptor)
			{
				// An interceptor snaps to face its target on the horizontal plane.
				Vector3 p = _machine.target.transform.position;
				p.y = _machine.host.transform.position.y;
				_machine.host.transform.LookAt(p);
			}
			_lastDistanceScan = DateTime.Now;
			
			base.enter ();
		}

		public override void update()
		{
			// Reads _machine.target without a null check, so this state relies on a target being
			// set when entered.
			VitalStats targVitals = _machine.target.GetComponent <BaseItem> ().vitals;

			// Nearly destroyed targets are dropped too, so Idle can pick a fresh one.
			if (targVitals.isDestroyed || targVitals.isNearlyDestroyed) {
				_machine.toState<AIRiftCraft.StateIdle> ();
			}
			else if (vitals.attackReady && !_machine.isStun ())
			{
				int p = 1;
				
				if (hostItem is BaseCapitalShip)
				{
					TypeRow<string, System.Object> capital_ship_rarities = TypeSelect.select ("capital_ship_rarities", (hostItem as BaseCapitalShip).row.getInt("rarity"));
					p = capital_ship_rarities.getInt("proj");
				}
				else
					p = ((hostItem as BaseCraft).row.type().getInt("proj"));
				
				ProjectilePayload pp = null;

				// Damage is computed at firing time and only these three contexts get a
				// projectile, though the cooldown restarts either way.
				if (Game.CONTROLLER.context is ContextRift || Game.CONTROLLER.context is ContextBattle || Game.CONTROLLER.context is ContextRush)
				{
					pp = new ProjectilePayload(host, _machine.target.gameObject, vitals.damage(true, _machine.target), payloadDelivered, true);				
					Game.CONTROLLER.context.getModule<ItemFactory> ().createProjectile (p, host, _machine.target.gameObject, pp);
				}
				
				vitals.lastAttackSet ();
			}
			

			//---
			_timeElapsed += Time.deltaTime;
			// Every 0.3 s, while attacking a pylon, asks the finder with its first flag set; a
			// different non-null result goes through setTarget, which leaves Firing for
			// MoveToTarget.
			if (_timeElapsed > _checkOtherTargetsTime)
			{   _timeElapsed = 0;
				
				if (_machine.target is BasePylon)
				{
					BaseItem temp = TargetFinder.findTargetRift (host, true, false);
					if ( (_machine.target != temp) && (temp != null) )
					{	_machine.setTarget(temp);
					}
				}
			}

			//---
			_timeElapsed += Time.deltaTime;
			checkForOutOfRange();
		}
		private void checkForOutOfRange()
		{
			// every second, check to see if player is too far away from the target
			if ( (DateTime.Now - _lastDistanceScan).Seconds  >= 1)
			{
				_lastDistanceScan = DateTime.Now;
				// Horizontal distance only; beyond 1.2 times the craft's own range the craft
				// returns to Idle.
				float distanceToTarget = Vector3.Distance(host.transform.position, new Vector3(_machine.target.transform.position.x, host.transform.position.y, _machine.target.transform.position.z));
				if ( distanceToTarget > (hostItem.vitals.range.value * 1.2) )
				{	// out of range
					_machine.toState<AIRiftCraft.StateIdle>();	
				}
			}
		}
		 
		/// <summary>
		/// Delivery callback passed to the payload; it does nothing.
		/// </summary>
		private void payloadDelivered(ProjectilePayload p)
		{
		}
	}
	
	protected class StateMoveToTarget : AIRiftCraft.State
	{	
		// Public Methods
		public override void enter()
		{
			// Heads for the target flattened to the craft's height; does nothing when the agent is
			// missing or off the NavMesh.
			if (_machine.agent != null && _machine.agent.isOnNavMesh) 
			{   
				stopAgent();
				Vector3 p = _machine.target.transform.position;
				p.y = host.transform.position.y;
				_machine.agent.SetDestination (p);
				startAgent();
			}
		}

		/// <summary>
		/// Each toState builds a new instance, so this flag starts false on every entry.
		/// </summary>
		private bool movePause = false;
		public override void update()
		{
			// Stopping happens once, on the first paused frame, and every paused frame returns
			// early. Resume is called once when the pause lifts.
			if (Game.CONTROLLER.context.getModule<PauseManager>().isPaused (PauseManager.PauseType.Movemenet))
			{
				if(!movePause)
				{
					stopAgent();
					movePause = true;
				}
				return;
			}
			else
			{
				if(movePause)
				{
					startAgent();
					movePause = false;
				}
			}
			
			// Uses the machine's shared timer, so targets are re-evaluated every _updateThreshold
			// (0.5 s), not every frame.
			_machine._timeElapsed += Time.deltaTime;
			if (_machine._timeElapsed > _machine._updateThreshold)
			{   _machine._timeElapsed = 0f;
							
				BaseItem t = TargetFinder.findTargetRift(host, false, false);
				if (t != null && t != _machine.target)
				_machine.setTarget (t);
				// When the finder returns null, the current target is kept.
				VitalStats targVitals = _machine.target.GetComponent<BaseItem>().vitals;				
				Vector3 tarPos = _machine.target.transform.position;
				Vector3 hostPos = host.transform.position;
				tarPos.y = hostPos.y;

				if (targVitals.isDestroyed)
				{	_machine.toState<AIRiftCraft.StateIdle>();
				}
				else if (Vector3.Distance (tarPos, hostPos) < _machine._weaponRange)
				{	_machine.gameObject.transform.LookAt (tarPos);
					stopAgent ();
					_machine.toState<AIRiftCraft.StateFiring> ();
				}
				else
				{	_machine.agent.SetDestination(tarPos);
				}
			}
		}
	}

	protected class StateWaypoint : AIRiftCraft.State
	{
		private Waypoint _waypoint;		
		private bool movePause = false;

		private BaseItem 				_tempTarget;
		private Transform 				_tempTransform;
		private BaseItem 				_tempBaseItem;
		private Transform 				hostTransform;

		public override void enter()
		{
			// Cached here because setWaypoint reads it, which is why the machine's setWaypoint
			// enters this state first.
			hostTransform = host.transform;
		}
		public override void exit()
		{
			base.exit();
			// Only ships and capital ships clear their waypoint when leaving this state.
			if ((hostItem is BaseShip) || (hostItem is BaseCapitalShip))
			{
				_waypoint.clear();
			}
		}
		public void setWaypoint(Waypoint w)
		{
			_waypoint = w;
			if (_machine.agent != null && _machine.agent.isOnNavMesh) 
			{   
				stopAgent();
				Vector3 pos = _waypoint.location;
				pos.y = hostTransform.position.y;
				_machine.agent.SetDestination (pos);
				startAgent();
			}
		}
		public override void update()
		{
			if (Game.CONTROLLER.context.getModule<PauseManager>().isPaused (PauseManager.PauseType.Movemenet))
			{
				if(!movePause)
				{
					stopAgent();
					movePause = true;
				}
				return;
			}
			else
			{
				if(movePause)
				{
					startAgent();
					movePause = false;
				}
			}
			
			// Arriving within 50 units horizontally hands control back to Idle.
			if (Vector3.Distance(new Vector3(_waypoint.location.x, hostTransform.position.y, _waypoint.location.z), hostTransform.position) <= 50.0f)
			{	_machine.toState<AIRiftCraft.StateIdle>();
			}

			// The craft fires at a nearby target while still travelling to the waypoint.
			if ( vitals.attackReady && !_machine.isStun() )
			{	
				// The opportunistic target is looked up again when it is missing, destroyed, or
				// farther away than this craft's range.
				if ( (_tempTarget == null) || _tempBaseItem.vitals.isDestroyed ||
				       ( Vector3.Distance(hostTransform.position, new Vector3(_tempTransform.position.x, hostTransform.position.y, _tempTransform.position.z) ) >  vitals.range.value )
				   )
				{	_tempTarget = TargetFinder.findTargetRift (host, true, false);
					if (_tempTarget != null)
					{	_tempTransform = _tempTarget.transform;
						_tempBaseItem = _tempTarget.gameObject.GetComponent < BaseItem > ();
					}
				}

				if (_tempTarget != null)
				{	
					int p = 1;
					
					if (hostItem is BaseCapitalShip)
					{
						TypeRow<string, System.Object> capital_ship_rarities = TypeSelect.select ("capital_ship_rarities", (hostItem as BaseCapitalShip).row.getInt("rarity"));
						p = capital_ship_rarities.getInt("proj");
					}
					else
						p = ((hostItem as BaseCraft).row.type().getInt("proj"));

					ProjectilePayload pp = null;

					if (Game.CONTROLLER.context is ContextRift || Game.CONTROLLER.context is ContextBattle || Game.CONTROLLER.context is ContextRush)
					{
						DamageAmount da = host.GetComponent<BaseItem>().vitals.damage(true, _machine.target);
						// The delivery callback is an empty lambda.
						pp = new ProjectilePayload(host, _tempTarget.gameObject, da, payload =>
					                           {} , true);
						Game.CONTROLLER.context.getModule<ItemFactory> ().createProjectile (p, host, _tempTarget.gameObject, pp);
					}

					vitals.lastAttackSet();
				}
			}
		}
	}
	
	protected class StateWait : AIRiftCraft.State
	{	// Public Methods
		/// <summary>
		/// Game.SINGLETON runs toIdle after 0.5 s, outside this state's update.
		/// </summary>
		public override void enter()
		{	Game.SINGLETON.DelayedCallback(toIdle, 0.5f);
		}

		public void toIdle()
		{
			// The callback can fire after the context has been torn down, so it only switches
			// state while a battle, rift or rush context still exists.
			if (Game.CONTROLLER.contextBattle != null || Game.CONTROLLER.contextRift != null || Game.CONTROLLER.contextRush != null)
			{	_machine.toState<AIRiftCraft.StateIdle>();
			}
		}
	}

	protected class StateComplete : AIRiftCraft.State
	{	// Public Methods
		public override void enter()
		{
			base.enter ();
			// Tells every sub-AI weapon to complete before stopping the agent; with no update of
			// its own, the craft then stays put.
			foreach (var sub in _machine.subAIs)
				sub.complete();

			stopAgent ();
		}
	}

	// Variables
	public BaseItem 	target;

	// Private Variables
	private State 					_state				= null;

	private BaseItem				_hostItem;
	private GameObject				_host;
	private NavMeshAgent			_agent;
	private RiftAgent 				_riftAgent;

	/// <summary>
	/// Formation slot set by positionInterceptor.
	/// </summary>
	public int index = 0;
	
	/// <summary>
	/// Shared retarget timer, advanced by StateMoveToTarget and reset by setTargetManually.
	/// </summary>
	private float 					_timeElapsed		= 0f;

	/// <summary>
	/// Sub-AI weapons, ticked in Update and serialized by index in getUpdate and receiveUpdate.
	/// </summary>
	private List<AIAttackingCapShipWeapon> _subAIs 	= new List<AIAttackingCapShipWeapon>();
	/// <summary>
	/// Only ever lowered, as the minimum of the starting value and each range folded in.
	/// </summary>
	private float					_weaponRange		= 10000f;

	private bool					_agentMoving		= true;
	
	private float			_updateThreshold	= 0.5f;

	// MonoBehaviour
	void Awake()
	{	// init range for this craft
		float range = UnityEngine.Random.Range(0.25f, 0.5f);

		// init props for ease of access
		_hostItem = GetComponentInChildren<BaseItem>();		
		_host = gameObject;
		// Agent and host item may sit on child objects; the rift agent must be on this object and
		// may be null, which the network senders check.
		_agent = GetComponentInChildren<NavMeshAgent>();
		_riftAgent = GetComponent<RiftAgent> ();
	}

	void Start()
	{	toState <StateInitializer>(); 
		RecalculateWeaponRange();
	}

	/// <summary>
	/// Each frame ticks the current state, then every sub-AI, then the host's vitals.
	/// </summary>
	void Update()
	{   if (_state != null) 
		{	_state.update();
		}


		foreach (var subAI in _subAIs) {
			subAI.update ();
		}
		
		_hostItem.vitals.Update();
	}

	// Public Functions
	public override void resetState()
	{	toState <AIRiftCraft.StateIdle>();
	}

	public void setTargetManually(BaseItem o)
	{
		// Manual targets are accepted only while Idle or Waiting; resetting the timer gives
		// MoveToTarget a full 0.5 s before the finder can override the choice.
		if (_state is AIRiftCraft.StateIdle || _state is AIRiftCraft.StateWait)
		{   _timeElapsed = 0;
			setTarget(o);
		}
	}
	public int getSubAIsCount()
	{
		return _subAIs.Count;
	}

	public void complete()
	{   toState<AIRiftCraft.StateComplete>();
	}

	public void becameMaster()
	{
		// A client that becomes master stops mirroring and runs the craft locally from Idle.
		toState<AIRiftCraft.StateIdle>();
	}

	public void setWaypoint(Waypoint w)
	{	toState<AIRiftCraft.StateWaypoint>();
		(_state as AIRiftCraft.StateWaypoint).setWaypoint (w);
	}

	protected override void stunActivate()
	{
		base.stunActivate ();

		// Only the master broadcasts stun changes, as "stun" 1 here and 0 on deactivate unless the
		// craft is destroyed.
		if (PhotonNetwork.isMasterClient && _riftAgent != null) {
			Game.CONTROLLER.context.getModule<RiftAgentUpdater> ().message (_riftAgent, new Hashtable { { "stun", 1 } }, false);
		}
	}
	
	protected override void stunDeactivate()
	{
		base.stunDeactivate ();
		
		if (PhotonNetwork.isMasterClient && !_hostItem.vitals.isDestroyed && _riftAgent != null) {
			Game.CONTROLLER.context.getModule<RiftAgentUpdater> ().message (_riftAgent, new Hashtable { { "stun", 0 } }, false);
		}
	}
	
	protected override void mindControlStarted()
	{
		// Adds itself to its own enemy list only when not already controlled, so overlapping mind
		// controls add it once.
		if (!_hostItem.vitals.isMindControled)
			_hostItem.enemyList.Add (_hostItem);
	
		base.mindControlStarted();
		_hostItem.vitals.mindControlOn();
		toState<AIRiftCraft.StateIdle>();

		if (PhotonNetwork.isMasterClient && _riftAgent != null) {
			// The master broadcasts mind control as "mc" 1; the end sends 0 unless the craft is
			// destroyed.
			Game.CONTROLLER.context.getModule<RiftAgentUpdater> ().message (_riftAgent, new Hashtable { { "mc", 1 } }, false);
			}
	}
	
	protected override void mindControlEnded()
	{
		base.mindControlEnded();
		_hostItem.vitals.mindControlOff();		
		
		// Checked after mindControlOff, so the craft leaves its own enemy list once no mind
		// control is left, as mindControlStarted added it when the first one began.
		if (!_hostItem.vitals.isMindControled) _hostItem.enemyList.Remove(_hostItem);

		toState<AIRiftCraft.StateIdle>();
		if (PhotonNetwork.isMasterClient && !_hostItem.vitals.isDestroyed && _riftAgent != null) {
			Game.CONTROLLER.context.getModule<RiftAgentUpdater> ().message (_riftAgent, new Hashtable { { "mc", 0 } }, false);
		}
	}
	
	public override void addSubAI(AIAttackingCapShipWeapon subAI)
	{
		_subAIs.Add(subAI);
		// Each sub-AI can only shorten the craft's engage range.
		_weaponRange = Mathf.Min(_weaponRange, subAI.range);
	}

	public void RecalculateWeaponRange()
	{
		if (_subAIs.Count > 0)
			return;

		for (var i = 0; i < _subAIs.Count; ++i)
			_weaponRange = Mathf.Min(_weaponRange, _subAIs[i].range);
	}

	public override void receiveUpdate (Hashtable h)
	{
		// Updates apply only in StateTerminal; "t" and "f" must be present, since they are cast
		// without checks.
		if (_state is AIRiftCraft.StateTerminal) {
						BaseItem t = null;
						string id = (string)h ["t"];

						// "0" means no target; any other id is resolved through RiftIdManager.
						if (id != "0") {
								t = Game.CONTROLLER.context.getModule<RiftIdManager> ().lookUp (id);
						}

						(_state as AIRiftCraft.StateTerminal).target = t;
						(_state as AIRiftCraft.StateTerminal).firing = (int)h ["f"] == 1;
						hostItem.vitals.damageTaken = Convert.ToSingle (h ["h"]);

						if (h.ContainsKey ("s")) {
								Hashtable[] hts = h ["s"] as Hashtable[];
								// Sub-AI updates are paired by index, up to the shorter of the two
								// lists.
								for (int i = 0; i < Math.Min (hts.Length, _subAIs.Count); i++) {
										subAIs [i].receiveUpdate (hts [i]);
								}
						}
				}
	}

	public override ExitGames.Client.Photon.Hashtable getUpdate (ExitGames.Client.Photon.Hashtable h)
	{
		// A target without a RiftAgent is sent as "0", which receivers read as no target.
		h ["t"] = (target == null || target.GetComponent<RiftAgent> () == null) ? "0" : target.GetComponent<RiftAgent> ().id;
		// Only StateFiring reports 1, which makes a client's StateTerminal fire.
		h ["f"] = (_state is AIRiftCraft.StateFiring) ? 1 : 0;
		h ["h"] = hostItem.vitals.damageTaken;

		if (_subAIs.Count > 0) {
						Hashtable[] hs = new Hashtable[_subAIs.Count];
						for (int i = 0; i < _subAIs.Count; i++)
								hs [i] = _subAIs [i].getUpdate ();
						h ["s"] = hs;
				}
		
		return h;
	}


	
	protected void setTarget(BaseItem t)
	{
		target = t;
		// Already in MoveToTarget, only the target changes, so that state keeps its instance and
		// pause flag; from any other state, including Firing, it re-enters MoveToTarget.
		if (!(_state is AIRiftCraft.StateMoveToTarget))
			toState<AIRiftCraft.StateMoveToTarget>();
	}

	// Getters
	public List<AIAttackingCapShipWeapon> subAIs 
	{
		get { return _subAIs; }
	}

	// Public Functions
	public virtual void dispose()
	{	if (_state != null)
		{	_state.exit ();
			// After this Update skips the state but still ticks sub-AIs and vitals.
			_state.setMachine (null);
		}
		_state = null;
	}

	public void toState<T>()
	{   if (_state != null)
	    {	_state.exit ();
	    }
	    
		// T must be a State subclass with a parameterless constructor; a new instance per
		// transition resets all per-state fields, and enter may itself call toState again.
		_state = (AIRiftCraft.State) Activator.CreateInstance(typeof(T));	
		_state.setMachine(this);
		_state.enter();
	}

	// Getters
	public BaseItem            		hostItem  		{ get { return _hostItem; } }
	public GameObject 				host      		{ get { return _host; } }
	public NavMeshAgent 			agent 			{ get { return _agent; } }
}

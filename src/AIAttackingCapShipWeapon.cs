/*
 * Runs one weapon of a larger AI as a small state machine. Idle searches for a target within the
 * weapon's range. Fire launches a projectile each time the vitals report an attack is ready. Wait
 * counts down and then searches again. The owning AIBase must call update each tick: the state
 * advances only while the owner isn't stunned, but the vitals tick on every call. On a rift client
 * that isn't master, the weapon starts in a terminal state that only mirrors the target and firing
 * flag it gets through receiveUpdate, in the form that getUpdate produces.
 */
using System;
using ExitGames.Client.Photon;

public class AIAttackingCapShipWeapon{
	private AIBase _mainAI;
	private AIState _state;
	private ParadigmRow _weapon;
	private BaseItem target;
	private VitalStats _vitals;
	private AIAttackingCapShipWeapon _cloneOf;
	private bool _isClone;
	/// <summary>
	/// Projectile kind for ItemFactory.createProjectile; the constructor overwrites this initial 1
	/// with the weapon type's "proj" value.
	/// </summary>
	private int _proj = 1;

	public AIAttackingCapShipWeapon(AIBase mainAI, ParadigmRow weapon, AIAttackingCapShipWeapon cloneOf = null) {
		_vitals = new VitalStats(weapon);
		_weapon = weapon;
		_mainAI = mainAI;
		_cloneOf = cloneOf;
		if(_cloneOf != null) {
			_isClone = true;
		}
		_proj = _weapon.type().getInt("proj");
		// Non-master rift clients never pick targets here; they follow the state sent to
		// receiveUpdate.
		if(Game.CONTROLLER.context is ContextRift && !PhotonNetwork.isMasterClient) {
			toState<AIStateTerminal>();
		} else {
			toState<AIStateIdle>();
		}
	}

	public bool isClone {
		get {
			return _isClone;
		}
	}

	public void dispose() {

	}

	public void update() {
		if(_state != null && !_mainAI.isStun()) {
			_state.update();
		}
		_vitals.Update();
	}

	public Hashtable getUpdate() {
		Hashtable h = new Hashtable();
		// The target is sent as its RiftAgent id, with "0" for no target or a target without a
		// RiftAgent; receiveUpdate maps "0" back to null.
		h["t"] = (target == null || target.GetComponent<RiftAgent>() == null ? "0" : target.GetComponent<RiftAgent>().id);
		// This is 1 only while the current state is AIStateFire, so idle, wait and terminal all
		// report 0.
		h["f"] = ( (_state as AIStateFire) is AIStateFire ? 1 : 0 );
		return h;
	}

	public void receiveUpdate(Hashtable h) {
		// Updates are dropped unless the weapon is in the terminal state, so a weapon doing its
		// own targeting ignores them.
		if(_state as AIStateTerminal is AIStateTerminal) {
			BaseItem tar = null;
			string rid = (string)h["t"];
			if(rid != "0") {
				tar = Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(rid);
			} 
			(_state as AIStateTerminal).target = tar;
			(_state as AIStateTerminal).firing = ((int)h["f"]==1);
		}
	}

	public void complete() {
		toState<AIStateComplete>();
	}

	/// <summary>
	/// Exits the old state before it builds the new one through its parameterless constructor and
	/// binds it to this weapon; if T doesn't derive from AIState, the cast throws.
	/// </summary>
	public void toState<T>() {
		if(_state != null) {
			_state.exit();
		}
		_state = (AIState)Activator.CreateInstance(typeof(T));
		_state.setAI(this);
		_state.enter();
	}	

	public AIBase mainAi {
		get {
			return this._mainAI;
		}
	}

	public ParadigmRow weapon {
		get {
			return this._weapon;
		}
	}

	public float range {
		get {
			return this._vitals.range.value;
		}
	}

	public bool canFire {
		get {
			return this._vitals.attackReady;
		}
	}

	/// <summary>
	/// Both fire paths call this before they spawn a projectile; it records the attack in the
	/// vitals that canFire reads back as attackReady.
	/// </summary>
	public void updateAttackTime() {
		_vitals.lastAttackSet();
	}

	public int proj {
		get {
			return this._proj;
		}
	}

	public DamageAmount damage {
		get {
			// Damage is worked out against the current target each time it is read.
			return _vitals.damage(true, target);
		}
	}

	public VitalStats vitals {
		get {
			return this._vitals;
		}
	}

	public AIAttackingCapShipWeapon cloneOf {
		get {
			return this._cloneOf;
		}
	}

	private class AIStateFire : AIState {
		public AIStateFire() {

		}

		public override void update() {
			// A dead, nearly dead or invulnerable target sends the weapon back to idle, which
			// looks for a new target on its next update.
			if(_ai.target.vitals.isDestroyed || _ai.target.vitals.isNearlyDestroyed || _ai.target.vitals.isInvulnerable) {
				_ai.toState<AIStateIdle>();
			} else {
				if(_ai.canFire) {
					fire();
				}
			}
		}

		private void fire() {
			_ai.updateAttackTime();
			int proj = _ai.proj;
			DamageAmount da = _ai.damage;
			Game.CONTROLLER.context.getModule<ItemFactory>().createProjectile(proj, _ai.mainAi.gameObject,
				_ai.target.gameObject, new ProjectilePayload(_ai.mainAi.gameObject, _ai.target.gameObject,
					da, payloadDelivered, true));
		}

		private void payloadDelivered(ProjectilePayload payload) {
			// The payload callback can arrive after the owner has been destroyed, so each link is
			// checked before the damage is credited.
			if(this != null && _ai != null && _ai.mainAi != null && _ai.mainAi.gameObject != null && _ai.mainAi.GetComponent<BaseItem>() != null) {
				_ai.mainAi.GetComponent<BaseItem>().damageWasDealt(payload.target, payload.damageDealt);
			}
		}
	}

	private class AIStateWait : AIState {
		/// <summary>
		/// The counter is decremented before the check, so it takes 50 updates, from 50 down to 0,
		/// to get back to idle.
		/// </summary>
		private int _skips = 50;

		public AIStateWait() {

		}

		public override void update() {
			_skips--;
			if(_skips == 0) {
				_ai.toState<AIStateIdle>();
			}
		}
	}

	private class AIStateIdle : AIState {
		public AIStateIdle() {

		}

		public override void update() {
			var caster = _ai.mainAi.gameObject;
			// The search is limited to this weapon's current range from the vitals.
			var t = TargetFinder.findTargetRift(caster, true, true, _ai.range);
			if(t == null) {
				_ai.toState<AIStateWait>();
			} else {
				_ai.target = t;
				_ai.toState<AIStateFire>();
			}
		}
	}

	private class AIStateTerminal : AIState {
		public BaseItem target;
		public bool firing;

		public AIStateTerminal() {

		}

		public override void update() {
			// The mirrored shot needs a target, the master's firing flag and a local cooldown, and
			// it sends no payload.
			if(target != null && firing && _ai.canFire) {
				_ai.updateAttackTime();
				int proj = _ai.proj;
				Game.CONTROLLER.context.getModule<ItemFactory>().createProjectile(proj, _ai.mainAi.gameObject,
					target.gameObject, null);
			}
		}
	}

	/// <summary>
	/// Reached through complete; its update is the empty base one, so the weapon stops acting.
	/// </summary>
	private class AIStateComplete : AIState {
		public AIStateComplete() {

		}
	}

	private class AIState {
		protected AIAttackingCapShipWeapon _ai;

		public AIState() {

		}

		public void setAI(AIAttackingCapShipWeapon ai) {
			this._ai = ai;
		}

		public virtual void update() {
		}

		public virtual void enter() {
		}

		public virtual void exit() {
		}

	}
}

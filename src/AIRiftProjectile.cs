/*
 * Drives one pooled projectile through a small state machine after setParams configures it from a
 * "projectiles" type row. Bullet-style shots go to Travel, which flies pooled art toward the
 * target, and then to Detonate, which plays the impact, delivers the payload and moves on to
 * Complete. Beam-style shots go to Spread, which grows a line from shooter to target, and then to
 * Burn, which holds that line for beam_life seconds before Complete. Every transition goes through
 * toState, which exits the old state before entering a fresh instance. Complete releases the art
 * and returns the projectile object to its pool.
 */
using UnityEngine;
using System;

public class AIRiftProjectile : AIBase {
	/// <summary>
	/// Current state; null before setParams and after dispose.
	/// </summary>
	private State _state;
	private TypeRow<string, object> _type;
	private GameObject _shooter;
	private GameObject _target;
	/// <summary>
	/// Delivered by Detonate or Burn; Complete cancels its pending damage if it was never
	/// delivered.
	/// </summary>
	private ProjectilePayload _payload;
	
	/// <summary>
	/// Pooled effect held by the current state; whoever returns it to the ParticlePool sets the
	/// field to null so it is not returned twice.
	/// </summary>
	public GameObject art;
	public GameObject art2;
	/// <summary>
	/// Its meaning depends on the state: world units per second in Travel, and fraction of the beam
	/// length per second in Spread.
	/// </summary>
	private float _speed;
	private ProjectileStyle _style;
	/// <summary>
	/// Optional "directional" child of the art, turned toward the end point on every Travel frame.
	/// </summary>
	public Transform directional;
	
	/// <summary>
	/// Point the projectile aims at: the target's "target" child if it has one, otherwise the
	/// target's root.
	/// </summary>
	public Transform endTransform;

	public AIRiftProjectile() : base() { }
	

	/// <summary>
	/// Resets the object for reuse. It exits any running state without entering another and
	/// releases leftover art, then reads the type row and starts the first state. For example,
	/// style "beam" gives Beam and starts Spread, while any other style gives Bullet and starts
	/// Travel.
	/// </summary>
	public void setParams(int projectileType, GameObject shooter, GameObject target, ProjectilePayload payload) {
		// Skips up the exit functions for changing states
		if (_state != null) { _state.exit(); _state = null; }

		if (art != null) 				Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(art);
		if (art2 != null) 				Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(art2);
		art = null;
		art2 = null;
		directional = null;
		endTransform = null;
		_payload = payload;
		
		_type = TypeSelect.select("projectiles", projectileType);
		_shooter = shooter;
		_target = target;
		_style = (ProjectileStyle)(_type.getString("style") == "beam" ? 0 : 1);

		// Played from the shooter's position; the last argument is 100 for beams and 128
		// otherwise.
		SoundPlayer.PlaySound(_type.getString("sound"), shooter.transform.position, 1f, false, false, 0.2f, (_style == ProjectileStyle.Beam ? 100 : 128));
		
		// gets the speed for target tracking
		_speed = _type.getFloat("speed");
		
		if (_style == ProjectileStyle.Beam)		toState<StateSpread>();
		else									toState<StateTravel>();
	}
	
	/// <summary>
	/// Base for all states: every hook is a no-op, and toState sets _machine before enter runs.
	/// </summary>
	protected class State {
		protected AIRiftProjectile _machine;
		public State() { }
		public void setMachine(AIRiftProjectile machine) { _machine = machine; }
		public virtual void enter() { }
		public virtual void exit() { }
		public virtual void update() { }
	}
	
	private void Start() {
	}
	
	private void Update() {
		// Forwards each frame to the active state; nothing runs while no state is set.
		if (_state != null) _state.update();
	}
	
	/// <summary>
	/// Ends the projectile from outside. The current state's exit runs first, then Complete cancels
	/// any undelivered payload and returns everything to the pools.
	/// </summary>
	public void complete() {
		toState<StateComplete>();
	}
	
	/// <summary>
	/// Reads art directly, so it works only while a state holds art.
	/// </summary>
	public Vector3 getPosition() { return art.transform.position; }

	
	/// <summary>
	/// goes to state for beam weapons and bullets
	/// </summary>
	protected class StateTravel : State {
		private Transform shooterTransform;
		private Transform artTransform;



		public StateTravel() : base() { }
		public override void enter() {
			// Art is pulled from the pool each time this state enters, and the state holds it
			// until exit.
			_machine.art = Game.CONTROLLER.context.getModule<ParticlePool>().getFromPool("projectiles/", _machine.type.getString("model"), true);
			
			// Setting up the positions
			shooterTransform = _machine.shooter.transform;

			artTransform = _machine.art.transform;
			
			// Fires from the cannon/barrel child when both exist, otherwise from the shooter's
			// root.
			if (shooterTransform.Find("cannon") && shooterTransform.Find("cannon").Find("barrel")) {
				shooterTransform = shooterTransform.Find("cannon").Find("barrel");
			}
			
			artTransform.position = shooterTransform.position;
			// Reparented to the area so the shot follows its own path instead of moving with the
			// shooter.
			artTransform.SetParent(Game.CONTROLLER.context.getModule<BaseArea>().transform);

			_machine.directional = _machine.art.transform.Find("directional");
			_machine.endTransform = _machine.target.transform;

			if (_machine.target.transform.Find("target")) {
				_machine.endTransform = _machine.target.transform.Find("target");
			}
		}
		public override void update() {
			// While Fire is paused, the shot freezes in place.
			if (Game.CONTROLLER.context.getModule<PauseManager>().isPaused(PauseManager.PauseType.Fire)) return;

			// A lost end point ends the shot without detonating.
			if (_machine.endTransform == null) {
				_machine.toState<StateComplete>();
				return;
			}

			// If the directional is not null, look at the end transform
			if (_machine.directional != null) _machine.directional.LookAt(_machine.endTransform.position);

			// Get the direction to the target
			Vector3 dir = _machine.endTransform.position - artTransform.position;
			dir.Normalize();
			// Step length is speed times frame time; for example, speed 50 at 0.02 s moves the art
			// 1 unit toward the end point.
			dir *= _machine.speed * Time.deltaTime;
				
			// Goes towards the target
			artTransform.position += dir;
			
			// If we have reached the target
			if(Vector3.Distance(artTransform.position, _machine.endTransform.position) <= _machine.speed * Time.deltaTime) {
				_machine.toState<StateDetonate>();
			}
		}
		/// <summary>
		/// Releases the art here, so Detonate and Complete find it already null.
		/// </summary>
		public override void exit() {
			// Recycling the projectiles
			Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(_machine.art);
			_machine.art = null;
		}
	}

	/// <summary>
	/// after the bullets hit the target
	/// </summary>
	protected class StateDetonate : State {
		private ParticleManager particleManager;
		private int count;
		public StateDetonate() : base() { }
		public override void enter() {
			// play sound effect
			SoundPlayer.PlaySound("projectileImpact", _machine.target.transform.position);

			// The explosion plays at the target's root position, not at endTransform;
			// forceExplosion is parsed as an integer, and only 1 forces it.
			Game.CONTROLLER.context.getModule<ExplosionManager>().playExplosion("projectiles/", _machine.type.getString("explosion"), _machine.target.transform.position, Convert.ToInt32(_machine.type.getString("forceExplosion")) == 1 ? true : false);

			// Delivery happens before Complete runs within this same enter call.
			if (_machine.payload != null) _machine.payload.deliver();

			// Switching from inside enter works because toState has already stored this state, so
			// the nested call exits it and leaves Complete active.
			_machine.toState<StateComplete>();
		}

		public override void update() {
			for (int i = 0; i < count; i++) {
				if (particleManager.particleSystems[i].IsAlive()) {
					return;
				}
			}
			
			_machine.toState<StateComplete>();
		}

		public override void exit() {
			if (_machine.art != null) Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(_machine.art);
			_machine.art = null;
		}
	}

	/// <summary>
	/// End of the life for the projectile... handles memory and cleanup.
	/// </summary>
	protected class StateComplete : State {
		public StateComplete() : base() { }
		/// <summary>
		/// Terminal state: it has no update or exit of its own and stays active until the next
		/// setParams or dispose.
		/// </summary>
		public override void enter() {
			// If the payload has not been delivered, cancel it
			if (_machine.payload != null && !_machine.payload.delivered) _machine.payload.cancelPendingDamage();

			if (_machine.art != null) {
				Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(_machine.art);
				_machine.art = null;
			}
			
			if (_machine.art2 != null) {
				Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(_machine.art2);
				_machine.art2 = null;
			}
			
			// Returns the whole projectile object to its pool after the art has been released.
			BaseProjectile.returnToPool(_machine.gameObject);
		}
	}




	/// <summary>
	/// goes to state for beam weapons and bullets
	/// </summary>
	protected class StateBurn : State {
		/// <summary>
		/// Seconds left for the beam, counted down from the beam_life column.
		/// </summary>
		private float _life;
		private LineRenderer line;
		private VitalStats targetStats;
		private VitalStats shooterStats;
		public StateBurn() : base() { }
		/// <summary>
		/// The checks come before any sound or delivery, so a beam whose art is gone, or whose
		/// shooter or target is already destroyed, ends without delivering its payload.
		/// </summary>
		public override void enter() {
			_life = _machine.type.getFloat("beam_life");
			
			if (_machine.art == null || _machine.target.GetComponent<BaseItem>().vitals.isDestroyed || _machine.shooter.GetComponent<BaseItem>().vitals.isDestroyed) {
				_machine.toState<StateComplete>();
				return;
			}
			
			SoundPlayer.PlaySound("projectileImpact", _machine.target.GetComponent<BaseItem>().transform.position);


			line = _machine.art.GetComponent<LineRenderer>();

			// Vitals are cached so update can test destruction without repeated component lookups.
			targetStats = (_machine.target.GetComponent<BaseItem>()).vitals;
			shooterStats = (_machine.shooter.GetComponent<BaseItem>()).vitals;
			
			if (_machine.payload != null) _machine.payload.deliver();
		}
		public override void update() {
			// The countdown runs before the checks; for example, beam_life 1.5 ends the beam after
			// about 1.5 s of frames unless an end condition fires first.
			_life -= Time.deltaTime;

			if (_machine.art == null || _machine.endTransform == null || targetStats.isDestroyed || shooterStats.isDestroyed) {
				_machine.toState<StateComplete>();
				return;
			}



			if (line != null) {
				// Both ends are redrawn every frame so the beam follows a moving shooter and
				// target.
				line.SetPosition(0, _machine.shooter.transform.position);
				line.SetPosition(1, _machine.endTransform.position);
			}
			
			if (_life <= 0) {
				_machine.toState<StateComplete>();
			}
		}
		/// <summary>
		/// Runs on every exit path, including the early ones from enter, and releases the art
		/// inherited from Spread.
		/// </summary>
		public override void exit() {
			if (_machine.art != null) {
				Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(_machine.art);
				_machine.art = null;
			}
			
			if (_machine.art2 != null) {
				Game.CONTROLLER.context.getModule<ParticlePool>().returnToPool(_machine.art2);
				_machine.art2 = null;
			}
		}
	}

	 /// <summary>
	 /// Some projectiles are just spouts of liquid, like plasma ... this handles spread effects
	 /// </summary>
	 protected class StateSpread : State {
		/// <summary>
		/// Fraction of the shooter-to-target distance the beam tip has covered; it starts at 0 in
		/// each new Spread instance.
		/// </summary>
		private float _beamProgress;
		private LineRenderer line;
		private VitalStats targetStats;
		private VitalStats shooterStats;
		
		public StateSpread() : base() { }
		
		public override void enter() {
			// Readying the cone
			_machine.art = Game.CONTROLLER.context.getModule<ParticlePool>().getFromPool("projectiles/", _machine.type.getString("model"), false);
			_machine.art.transform.SetParent(Game.CONTROLLER.context.getModule<BaseArea>().transform);
			_machine.art.transform.localEulerAngles = Vector3.zero;
			_machine.art.transform.localPosition = Vector3.zero;

			_machine.endTransform = _machine.target.transform;

			if (_machine.target.transform.Find("target")) {
				_machine.endTransform = _machine.target.transform.Find("target");
			}

			line = _machine.art.GetComponent<LineRenderer>();
			targetStats = (_machine.target.GetComponent<BaseItem>()).vitals;
			shooterStats = (_machine.shooter.GetComponent<BaseItem>()).vitals;
		}
		
		public override void update() {
			// Hands off to Burn rather than Complete; Burn's enter repeats these checks and ends
			// the beam itself.
			if (_machine.art == null || targetStats.isDestroyed || shooterStats.isDestroyed) {
				_machine.toState<StateBurn>();
				return;
			}
			
			if (line != null) {
				// We want to increment the amount of the beam that is gone
				if (_beamProgress < 1) _beamProgress += _machine.speed * Time.deltaTime;
				if (_machine.endTransform == null) { _machine.toState<StateComplete>(); return; }

				var end = _machine.endTransform.position;

				Vector3 newPosition = Vector3.Lerp(_machine.shooter.transform.position, end, _beamProgress);
				
				line.SetPosition(0, _machine.shooter.transform.position);
				line.SetPosition(1, newPosition);

				// Switches to Burn once the tip is within one frame's step of the end point,
				// measured in world units.
				if (Vector3.Distance(end, newPosition) < _machine.speed * Time.deltaTime) {
					_machine.toState<StateBurn>();
				}
			}
		}
	}

	
	/// <summary>
	/// Read-only views used by the nested states.
	/// </summary>
	public TypeRow<string, object> type { get { return _type; } }
	public GameObject shooter { get { return _shooter; } }
	public GameObject target { get { return _target; } }
	public float speed { get { return _speed; } }
	public ProjectilePayload payload { get { return _payload; } }
	
	// Trashing
	public virtual void dispose() {
		// Stops without entering Complete, so the projectile object is not returned to its pool
		// here; only the exiting state's own exit releases art, and the state is then detached
		// from this machine.
		if (_state != null) { _state.exit(); _state.setMachine(null); }
		_state = null;
	}
	
	#region StateMachine
	/// <summary>
	/// Each call builds a new state through Activator, so per-state fields never carry over. T
	/// needs a public parameterless constructor and must derive from State, or the creation or cast
	/// fails.
	/// </summary>
	public void toState<T>() {
		if (_state != null)
			_state.exit();
		
		// hacking: 11/2013 - had to put the object initializer in the create because you can't
		// initialize a template and then set it...
		_state = (State)Activator.CreateInstance(typeof(T));
		_state.setMachine(this);
		_state.enter();
	}
	#endregion
	/// <summary>
	/// Order matters because setParams casts 0 to Beam and 1 to Bullet.
	/// </summary>
	private enum ProjectileStyle { Beam, Bullet }
}

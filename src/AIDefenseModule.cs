/*
 * Turret AI that finds a target, turns its "cannon" child toward it and fires projectiles through
 * ItemFactory, run as an enum state machine from Update. Searching goes to reloading when it finds
 * a target, or to a 60-frame wait when it finds none. Reloading aims until an attack is ready.
 * Firing launches one projectile, records the attack and returns to reloading. A destroyed target
 * sends it back to searching. The vitals tick every frame even while the turret is stunned, and
 * resetState restarts the search.
 */
using UnityEngine;

public class AIDefenseModule : AIBase {
		private Transform _cannon;
		private enum STATE {
			SEARCHING, NO_TARGET, WAITING_FOR_TARGET, RELOADING, FIRING, TARGET_DESTROYED
		};

		/// <summary>
		/// Starts as SEARCHING because that is the enum's first value.
		/// </summary>
		private STATE _state;

		private GameObject _target;
		private int _stateCounter;
		private VitalStats _vitals;

		// Use this for initialization
		void Start () {
		_cannon = this.transform.Find("cannon");
		_vitals = GetComponent<BaseItem>().vitals;
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem particle in particles) {
			particle.loop = false;
			particle.Stop(true);
		}
		}

		// Update is called once per frame
		void Update () {

			_vitals.Update();

			if(isStun())
				return;

			switch(_state) {
				case STATE.SEARCHING:
					stateSearch();
					break;
				case STATE.NO_TARGET:
					stateNoTarget();
					break;
				case STATE.WAITING_FOR_TARGET:
					stateWaitingForTarget();
					break;
				case STATE.RELOADING:
					stateReloading();
					break;
				case STATE.FIRING:
					stateFiring();
					break;
				case STATE.TARGET_DESTROYED:
					stateTargetDestroyed();
					break;
			}
			
		}

		private void stateSearch() {
			BaseItem closestItem = TargetFinder.findTargetRift(gameObject, true, false, 0);
			GameObject target = null;
			if(closestItem != null)
				target = closestItem.gameObject;
			if(target == null) {
				_state = STATE.NO_TARGET;
			} else {
				_target = target;
				_state = STATE.RELOADING;
			}
		}

		private void stateNoTarget() {
			// The wait lasts 60 updates, one decrement each, before the next search.
			_stateCounter = 60;
			_state = STATE.WAITING_FOR_TARGET;
		}

		private void stateWaitingForTarget() {
			_stateCounter--;
			if(_stateCounter <= 0) {
				_state = STATE.SEARCHING;
			}
		}

		private void stateReloading() {
			// The target is checked before look, which dereferences it.
			if(targetDestoyed) {
				_state = STATE.TARGET_DESTROYED;
				return;
			}
			look();
			if(_vitals.attackReady) {
				_state = STATE.FIRING;
			}
			
		}

		private void stateFiring() {
			if(targetDestoyed) {
				_state = STATE.TARGET_DESTROYED;
				return;
			}
			look();
			gameObject.GetComponent<Animator>().SetTrigger("fire");
			// The projectile kind comes from the module row's "proj" entry.
			Game.CONTROLLER.context.getModule<ItemFactory>().createProjectile(gameObject.GetComponent<BaseModule>().row.type()["proj"], 
				gameObject, _target,
				new ProjectilePayload(gameObject, _target, _vitals.damage(true, null), payloadDelivered, true));
			
			// The attack is recorded after the launch, so reloading waits until attackReady is
			// true again.
			_vitals.lastAttackSet();
			_state = STATE.RELOADING;
		}
		
		private void payloadDelivered(ProjectilePayload payload) {
			// The callback can fire after this turret is gone, so it checks that the turret is
			// still alive before crediting damage.
			if(this != null && gameObject != null && GetComponent<BaseItem>() != null) {
				GetComponent<BaseItem>().damageWasDealt(payload.target, payload.damageDealt);
			}
		}
		
		private void stateTargetDestroyed() {
			_state = STATE.SEARCHING;
			_target = null;
		}

		public void playParticles() {
			ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem particle in particles) {
				particle.Play();
			}
		}
		
		public void playProjectile() {
		}
		
		private void look() {
			Vector3 newTarget = _target.transform.position;
			// Aims at the target's position raised or lowered to the cannon's own height, so
			// LookAt turns it only horizontally; the -90 x rotation is then applied in local
			// space.
			newTarget.y = this._cannon.transform.position.y;
			_cannon.LookAt(newTarget);
			_cannon.transform.Rotate(new Vector3(-90, 0, 0));
		}

		private bool targetDestoyed {
			get {
				BaseItem bsh = _target.GetComponent<BaseItem>();
				return bsh.vitals.isNearlyDestroyed || bsh.vitals.isDestroyed;
			}
		}

		/// <summary>
		/// Returns the nearest intact craft under the PlayerManager that is within range and whose
		/// grandparent isn't this turret's parent. It returns null when there's no PlayerManager or
		/// no match.
		/// </summary>
		private GameObject findTarget() {
			GameObject targ = null;
			float closestDist = 0;
			if(Game.CONTROLLER.context.getModule<PlayerManager>() == null) {
				return null;
			}
			BaseCraft[] ships = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BaseCraft>();
			foreach(BaseCraft bsh in ships) {
				
				if(bsh.vitals.isDestroyed || bsh.vitals.isNearlyDestroyed) {
					continue;
				}
				
				if(bsh.transform.parent.parent == this.transform.parent) {
					continue;
				}
				
				float dist = Vector3.Distance(bsh.transform.position, this.transform.position);
				if(dist > _vitals.range.value) {
					continue;
				}
				// The first match is taken outright, and later ones replace it only when they are
				// strictly closer.
				if(targ == null || dist < closestDist) {
					targ = bsh.gameObject;
					closestDist = dist;
				}
			}
			return targ;
		}

		public override void resetState() {
			_state = STATE.SEARCHING;
			base.resetState();
		}
}

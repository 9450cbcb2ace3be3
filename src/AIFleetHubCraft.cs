/*
 * Places a fleet hub craft at a fixed local slot, then keeps it drifting with HOTween under a
 * small state machine. Start enters the initializer, which disables the NavMeshAgent, picks a slot
 * from the interceptor index and goes straight to hover. Each hover tween heads for a random
 * nearby point and re-enters hover when it completes, so the drift repeats. complete and dispose
 * end the loop, because the done callback checks that its state is still current and still bound
 * to a machine.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;

public class AIFleetHubCraft : AIBase {
	private State _state;
	private BaseItem _hostItem;
	private UnityEngine.Vector3 _hoverPoint;
	private UnityEngine.GameObject _host;
	private UnityEngine.AI.NavMeshAgent _agent;
	public UnityEngine.GameObject target;
	public int index = 0;

	private List<AIAttackingCapShipWeapon> _subAIs = new List<AIAttackingCapShipWeapon>();
	private float _weaponRange = 10000f;
	private bool _agentMoving = true;

	public AIFleetHubCraft() {

	}

	/// <summary>
	/// Awake caches the host item, object and agent so they are set before Start runs the
	/// initializer that uses them.
	/// </summary>
	private void Awake() {
		_hostItem = GetComponentInChildren<BaseItem>();
		_host = this.gameObject;
		_agent = GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();
	}

	private void Start() {
		toState<StateInitializer>();
	}

	private void Update() {
		if(_state != null) {
			_state.update();
		}
	}

	public void complete() {
		toState<StateComplete>();
	}

	public virtual void dispose() {
		if(_state != null) {
			_state.exit();
			// Unbinding the state makes a pending tween callback see a null machine, so the hover
			// loop stops.
			_state.setMachine(null);
		}
		_state = null;
	}

	public void toState<T>() {
		if(_state != null) {
			_state.exit();
		}
		// The cast throws unless T derives from State.
		_state = (State)Activator.CreateInstance(typeof(T));
		_state.setMachine(this);
		_state.enter();
	}

	public BaseItem hostItem {
		get {
			return this._hostItem;
		}
	}

	public UnityEngine.GameObject host {
		get {
			return this._host;
		}
	}

	public UnityEngine.AI.NavMeshAgent agent {
		get {
			return this._agent;
		}
	}

	protected class StateInitializer : State {
		public StateInitializer() {
		}

		public override void enter() {
			agent.enabled = false;
			UnityEngine.Vector3 laneSlot = new UnityEngine.Vector3(0,0,0);
			if(_machine.host.GetComponent<BaseItem>() is BaseInterceptor) {
				BaseInterceptor bsi = (_machine.host.GetComponent<BaseItem>() as BaseInterceptor);
				// Interceptor index 0 sits at (0,0,7), 1 at (7,0,-3) and any other at (-7,0,-3);
				// non-interceptors stay at the local origin.
				if(bsi.interceptorIndex == 0) {
					laneSlot = new UnityEngine.Vector3(0, 0, 7);
				} else if(bsi.interceptorIndex == 1) {
					laneSlot = new UnityEngine.Vector3(7, 0, -3);
				} else {
					laneSlot = new UnityEngine.Vector3(-7, 0, -3);
				}
			}
			_machine._hoverPoint = laneSlot;
			_machine.gameObject.transform.localPosition = _machine._hoverPoint;
			_machine.toState<StateHover>();
		}
	}

	protected class StateHover : State {
		public StateHover() {
		}

		public override void enter() {
			base.enter();
			if(_machine != null) {
				TweenParms parms = new TweenParms();
				float shiftUpBy = 0;
				// In a fleet context the drift point is offset from the hover point; elsewhere it
				// is offset from the local origin. Integer Range(-1, 1) yields only -1 or 0 on
				// each axis.
				if(Game.CONTROLLER.context is ContextFleet) {
					shiftUpBy = 0;
					UnityEngine.Vector3 topPos = _machine._hoverPoint+new UnityEngine.Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1,1)+shiftUpBy, UnityEngine.Random.Range(-1, 1));
						parms.Prop("localPosition", topPos);
				} else {
					parms.Prop("localPosition", new UnityEngine.Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1,1)+shiftUpBy, UnityEngine.Random.Range(-1, 1)));
				}
				parms.OnComplete(this.done);
				parms.Ease(EaseType.Linear);
				// The tween lasts 3 to 14 seconds, since the integer Range excludes 15.
				HOTween.To(_machine.gameObject.transform, UnityEngine.Random.Range(3, 15), parms);
			}
		}

		private void done() {
			// This stops an old tween from restarting hover after the state has changed or the
			// machine was disposed.
			if(_machine != null && _machine._state == this) {
				_machine.toState<StateHover>();
			}
		}
	}

	protected class StateComplete : State {

		public StateComplete() {
		}

		public override void enter() {
			base.enter();
		}
	}

	/// <summary>
	/// Base for hub states; its accessors read through the bound machine, so setMachine must be
	/// called before they are used.
	/// </summary>
	protected class State {
		protected AIFleetHubCraft _machine;

		public State() {
		}

		public void setMachine(AIFleetHubCraft machine) {
			this._machine = machine;
		}

		public virtual void enter() {
		}

		public virtual void exit() {
		}

		public virtual void update() {
		}

		public BaseItem hostItem {
			get {
				return _machine.hostItem;
			}
		}
		
		public UnityEngine.GameObject host {
			get {
				return _machine.host;
			}
		}
		
		public UnityEngine.AI.NavMeshAgent agent {
			get {
				return _machine.agent;
			}
		}

		public VitalStats vitals {
			get {
				return _machine.hostItem.vitals;
			}
		}

		public PhotonView photonView {
			get {
				return _machine.GetComponent<PhotonView>();
			}
		}
	}
}

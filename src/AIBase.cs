/*
 * Base component for AI behaviours, with three nesting counters: mind control, stun and wander.
 * Each On call increments its counter and each Off call decrements it. Side effects run only when
 * a counter goes from 0 to 1 or from 1 back to 0, so overlapping effects must be paired. isStun is
 * true while either stun or wander is active. Subclasses react by overriding resetState and the
 * hooks; the sync and sub-AI methods are empty defaults.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class AIBase : MonoBehaviour {
	private int _mindControl = 0;
	private int _stun = 0;
	protected int _wander = 0;

	public AIBase () {
		
	}

	/// <summary>
	/// Stacks three stun counts, so three stunOff calls are needed before the stun ends.
	/// </summary>
	public void stop() {
		stunOn();
		stunOn();
		stunOn();
	}

	public void mindControlOn() {
		_mindControl++;
		if(_mindControl == 1) {
			resetState();
			mindControlStarted();
		}
	}

	protected virtual void mindControlStarted() {
	}

	protected virtual void mindControlEnded() {
	}

	public void mindControlOff() {
		_mindControl--;
		if(_mindControl == 0) {
			resetState();
			mindControlEnded();
		}
	}

	public virtual bool isMindControl() {
		return _mindControl > 0;
	}

	public void stunOn() {
		_stun++;
		if(_stun == 1) {
			stunActivate();
		}
	}

	protected virtual void stunActivate() {
		UnityEngine.AI.NavMeshAgent agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
		if(agent != null && agent.hasPath) {
			// The path is cleared by setting the destination to the current position before the
			// agent is stopped.
			agent.SetDestination(transform.position);
			agent.Stop();
		}
		resetState();
	}

	public void stunOff() {
		_stun--;
		if(_stun == 0) {
			stunDeactivate();
		}
	}

	protected virtual void stunDeactivate() {
		if(this != null && GetComponent<UnityEngine.AI.NavMeshAgent>() != null) {
			UnityEngine.AI.NavMeshAgent agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
			resetState();
			if(agent.isOnNavMesh)
				agent.Resume();
		}
	}

	/// <summary>
	/// The delayed stunOff balances this one stunOn, so overlapping timed stuns each release only
	/// their own count.
	/// </summary>
	public void stunFor(float time) {
		stunOn();
		Game.SINGLETON.DelayedCallback(stunOff, time);
	}

	public virtual bool isStun() {
		return (_stun > 0 || _wander > 0);
	}

	public virtual void resetState() {
	}

	public void wanderOn() {
		_wander++;
		if(_wander == 1) {
			UnityEngine.AI.NavMeshAgent agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
			if(agent != null && agent.isOnNavMesh) {
				BaseItem bsh = GetComponent<BaseItem>();
				// randomPoint gets 30 for interceptors and 75 for every other item.
				if(bsh is BaseInterceptor) {
					agent.SetDestination(AIShipExplore.randomPoint(30));
				} else {
					agent.SetDestination(AIShipExplore.randomPoint(75));
				}
				agent.Resume();
			}
			resetState();
		}
	}

	public void wanderOff() {
		_wander--;
		// The wander ends only when the last count is released and a NavMeshAgent is still
		// present; then it just resets state.
		if(_wander == 0 && this != null && GetComponent<UnityEngine.AI.NavMeshAgent>() != null) {
			UnityEngine.AI.NavMeshAgent agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
			resetState();
		}
	}

	public virtual void addSubAI(AIAttackingCapShipWeapon subAI) {
	}

	public virtual Hashtable getUpdate(Hashtable h) {
		return h;
	}

	public virtual void receiveUpdate(Hashtable h) {
	}
}

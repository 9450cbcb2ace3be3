using UnityEngine;
using System;
using UnityEngine.AI;

public class AIShipExplore : AIBase {
	/// <summary>
	/// Ships wander within ±RANGE on X and Z.
	/// </summary>
	public const int RANGE = 1000;
	
	private int _state;
	
	public AIShipExplore() : base() { }
	
	
	void Start() {
		GetComponent<BaseItem>().startVitals();
		
		gameObject.GetComponent<NavMeshAgent>().Warp(randomPoint());
	}

	public static Vector3 randomPoint(float y = 25.0f) {
		Vector3 p = new Vector3(UnityEngine.Random.Range(-RANGE, RANGE),y,UnityEngine.Random.Range(-RANGE, RANGE));
		NavMeshHit hit = new NavMeshHit();

		// 8 is the raw flag for ground terrain because we only have one navmesh factor layer in the game
		NavMesh.SamplePosition(p, out hit, RANGE, 8);

		return hit.position;
	}
	

		
	// Update is called once per frame
	void Update () {
		// State 0 picks a new destination; state 1 waits until within 40 units of it, then picks
		// again.
		if (_state == 0) {
			gameObject.GetComponent<NavMeshAgent>().SetDestination(randomPoint());
			_state = 1;
		} else if (_state == 1) {
			if (!gameObject.GetComponent<NavMeshAgent>().pathPending && (gameObject.GetComponent<NavMeshAgent>().remainingDistance)<= 40.0f) {
				_state = 0;
			}
		}
	}
}

/*
 * Keeps an escort in formation around its host ship. On start it takes the next escort slot from
 * the host's counter, warps to the host and copies the host's movement speed and acceleration.
 * Then every frame it steers its NavMeshAgent to that slot's offset in the host's local space.
 */
using UnityEngine;

public class AIEscortExplore : AIBase {
	private int _index;

	public AIEscortExplore() {

	}
	
	// Use this for initialization
	void Start () {
		// The postfix increment gives this escort the current count and advances the host's
		// counter for the next one.
		_index = this.GetComponent<BaseEscort>().hostShipObject.GetComponent<BaseShip>().escorts++;
		Vector3 sp = GetComponent<BaseEscort>().hostShipObject.transform.position;
		this.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(sp);
		this.GetComponent<BaseEscort>().vitals.setBaseMovementSpeed(this.GetComponent<BaseEscort>().hostShipObject.GetComponent<BaseShip>().vitals.movementSpeed.value);
		this.GetComponent<BaseEscort>().vitals.SetBaseAccelleration(this.GetComponent<BaseEscort>().hostShipObject.GetComponent<BaseItem>().vitals.acceleration.value);
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 mod = GetComponent<BaseEscort>().hostShipObject.transform.TransformPoint(indexOffset());
		this.gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>().SetDestination(mod);
	}

	private Vector3 indexOffset() {
		// Slots pair up on opposite sides: index 0 gives (35,0,-20) and index 1 gives (-35,0,-20).
		// For index 2, skip is -1, so forward is 35+10 = 45 and right is -20-30 = -50, giving
		// (45,0,-50).
		float skip = -1f*Mathf.Floor(_index/2f);
		float index = (_index % 2 == 0 ? 1 : -1);
		float forward = (index*(35f+skip*-10f));
		float right = -20f+skip*30f;
		Vector3 offset = new Vector3(forward, 0, right);
		return offset;
	}
}

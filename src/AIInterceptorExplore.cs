/*
 * Keeps an interceptor in formation behind its host ship. It uses the escort-style slot offsets
 * but takes its slot from the host's interceptor counter. Both the warp point and each frame's
 * destination are flattened to y = 0. On start it copies the host's movement speed and
 * acceleration into its own vitals.
 */
using UnityEngine;

public class AIInterceptorExplore : AIBase {
	private int _index;

	public AIInterceptorExplore() {

	}
	
	// Use this for initialization
	void Start () {
		// The postfix increment gives this craft the current count and advances the host's counter
		// for the next interceptor.
		_index = this.GetComponent<BaseInterceptor>().hostShipObject.GetComponent<BaseShip>().interceptors++;
		Vector3 sp = GetComponent<BaseInterceptor>().hostShipObject.transform.position;
		sp.y = 0;
		this.gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(sp);
		this.GetComponent<BaseInterceptor>().vitals.setBaseMovementSpeed(this.GetComponent<BaseInterceptor>().hostShipObject.GetComponent<BaseShip>().vitals.movementSpeed.value);
		this.GetComponent<BaseInterceptor>().vitals.SetBaseAccelleration(this.GetComponent<BaseInterceptor>().hostShipObject.GetComponent<BaseItem>().vitals.acceleration.value);
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 mod = GetComponent<BaseInterceptor>().hostShipObject.transform.TransformPoint(indexOffset());
		// The host's height is discarded so that the destination stays at y = 0.
		mod.y = 0;
		this.gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>().SetDestination(mod);
	}

	private Vector3 indexOffset() {
		// For index 4, skip is -2, the side is +1, forward is 35+20 = 55 and right is -20-60 =
		// -80, giving (55,0,-80); index 5 mirrors it to (-55,0,-80).
		float skip = -1f*Mathf.Floor(_index/2f);
		float index = (_index % 2 == 0 ? 1 : -1);
		float forward = (index*(35f+skip*-10f));
		float right = -20f+skip*30f;
		Vector3 offset = new Vector3(forward, 0, right);
		return offset;
	}
}

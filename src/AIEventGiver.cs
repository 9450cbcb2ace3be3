/*
 * Moves its object to the shared beacon location on start and passes taps to an optional callback;
 * a tap does nothing while the callback is null.
 */
using UnityEngine;
using System;

public class AIEventGiver : AIBase {
	public static Vector3 beaconLocation = new Vector3(0.0f, 125.0f, 0.0f);
	public Action tapCallback = null;

	public AIEventGiver() {

	}

	private void Start() {
		gameObject.transform.position = beaconLocation;
	}

	public void tapped() {
		if(tapCallback != null) {
			tapCallback();
		}
	}
}

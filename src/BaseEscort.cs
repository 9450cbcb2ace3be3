/*
 * Escort craft linked to a host ship; it counts as maxed at max_level and decrements the host's
 * escort count when destroyed.
 */
using UnityEngine;
using Holoville.HOTween;

public class BaseEscort : BaseCraft {

	public ParadigmRow hostShip;
	

	public GameObject hostShipObject;
	
	public BaseEscort() : base() { }

	
	public override bool isLevelMaxed {
		get {
			return (row.getInt("level") >= row.type().getInt("max_level") ? true : false);
		}
	}
	
	
	void OnDestroy() {
		base.OnDestroyCalled();
		
		if (hostShipObject != null) {
			hostShipObject.GetComponent<BaseCraft>().escorts--;
		}
	}
}

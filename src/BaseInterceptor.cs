/*
 * Interceptor craft; it counts as maxed at max_upgrade, and on destroy it decrements the host's
 * interceptor count before base cleanup.
 */
using UnityEngine;


public class BaseInterceptor : BaseCraft {
	
	
	public ParadigmRow hostShip;
	
	public int interceptorIndex;
	public GameObject hostShipObject;
	
	public BaseInterceptor() : base() { }


	public override bool isLevelMaxed {
		get {
			return (row.getInt("upgrade") >= row.type().getInt("max_upgrade") ? true : false);
		}
	}
	
	void OnDestroy() {
		if (hostShipObject != null) {
			hostShipObject.GetComponent<BaseCraft>().interceptors--;
		}
		
		base.OnDestroyCalled();
	}
}

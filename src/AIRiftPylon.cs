/*
 * Sends and receives the item's damageTaken under the key "h" in the network update hashtable.
 */
using UnityEngine;
using System;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class AIRiftPylon : AIBase {

	/// <Network>
	public override void receiveUpdate(Hashtable h) {
		// Overwrites local damage with the received value, converted to float.
		gameObject.GetComponent<BaseItem>().vitals.damageTaken = Convert.ToSingle(h["h"]);
	}
	public override Hashtable getUpdate(Hashtable h) {
		h["h"] = gameObject.GetComponent<BaseItem>().vitals.damageTaken; 
		return h;
	}
	/// </Network>
}

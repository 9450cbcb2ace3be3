/*
 * Capital ship that plays a large explosion sound before base destruction; its level counts as
 * maxed once it reaches level_func from row 60 of level_functions.
 */
using UnityEngine;

public class BaseCapitalShip : BaseCraft {
	public BaseCapitalShip() : base() { }
	
	public override void becomeDestroyed(BaseItem byWho) {
		SoundPlayer.PlaySound("explosionLarge", transform.position, 1f, false, true, 0.5f, 200);
		base.becomeDestroyed(byWho);
	}

	// Update is called once per frame
	public override void Update () {
		base.Update();
	}
		
	public override bool isLevelMaxed {
		get { return (row.getInt("level") >= TypeSelect.select("level_functions", 60).getInt("level_func") ? true : false); }
	}
	
}

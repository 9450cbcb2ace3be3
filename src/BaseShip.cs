/*
 * A ship that plays a medium explosion sound when destroyed and holds lists of its escorts and
 * interceptors.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseShip : BaseCraft {

	public List<BaseEscort> escortsList = new List<BaseEscort>();
	public List<BaseInterceptor> interceptorsList = new List<BaseInterceptor>();


	//--------------------
	// FUNCTIONALITY
	//--------------------


	public override void becomeDestroyed(BaseItem byWho)
	{
		SoundPlayer.PlaySound("explosionMedium", transform.position, 1f, false, true, 0.5f, 190);

		base.becomeDestroyed(byWho);


	}

	/// <summary>
	/// For example, level 10 with a max_level of 10 counts as maxed.
	/// </summary>
	public override bool isLevelMaxed { get { return row.getInt("level") >= row.type().getInt("max_level"); } }
}

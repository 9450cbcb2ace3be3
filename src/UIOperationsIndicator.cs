/*
 * Shows a counter dot with the number of operations-related actions waiting for the player. update
 * hides the dot and asks OpertionBoostsCounter for pending boosts; finishOff receives that count,
 * adds the other sources and shows the dot only when the total is above zero.
 */
using System;
using UnityEngine;

public class UIOperationsIndicator
{
	private GameObject _dot;

	public UIOperationsIndicator(GameObject visual)
	{
		this._dot = visual.transform.Find("counter").gameObject;

		update();
	}

	public void update(object sender = null, ParadigmEventArgs e = null)
	{
		_dot.GetComponentInChildren<UISprite>().alpha = 0;

		OpertionBoostsCounter.SINGLETON.pendingBoosts(finishOff);
	}

	private void finishOff(int boosts = 0)
	{
		// Fleets still launchable, capped by remaining operation slots and never negative; e.g. 5
		// fleets, 4 slots and 2 active give min(3, 2) = 2.
		int unlaunchedFleets = Math.Max(0, Math.Min(Game.ME["fleets"].count - Game.ME.activeOperations, Game.ME.alliance.maxOperations - Game.ME.activeOperations));

		if (Game.ME.pendingAllianceGift)
		{
			unlaunchedFleets++;
		}

		// One more when self-activation time is at zero and currency 25 exceeds the threshold from
		// level_functions 58.
		if (Game.ME.alliance.selfActivatedTimeLeft == 0 && Game.ME.currency(25) > TypeSelect.select("level_functions", 58).getInt("level_func"))
		{
			unlaunchedFleets++;
		}

		unlaunchedFleets += Game.ME.unloadableOperations;

		unlaunchedFleets += boosts;

		if (unlaunchedFleets == 0)
		{
			_dot.GetComponentInChildren<UISprite>().alpha = 0;
		}
		else
		{
			_dot.GetComponentInChildren<UISprite>().alpha = 1;
			_dot.GetComponentInChildren<UILabel>().text = unlaunchedFleets + "";
		}
	}
	public void hide()
	{
		_dot.GetComponentInChildren<UISprite>().alpha = 0;
	}

	public void dispose()
	{
		Game.ME["users"].get("").UPDATE -= update;		
	}
}

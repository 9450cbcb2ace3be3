/*
 * Shows a PowerUpIndicator when the local user's base_power rises, retrying the subscription until
 * the user row exists.
 */
using UnityEngine;

public class BasePowerMonitor
{
	private int _knownPower;

	public BasePowerMonitor()
	{
		start();
	}

	private void start()
	{
		ParadigmRow me = Game.ME["users"][""];
		if (me == null)
			Game.SINGLETON.DelayedCallback(start, 1);
		else
			me.UPDATE += userUpdate;
	}

	private void userUpdate(object sender, ParadigmEventArgs args)
	{
		int newPower = System.Convert.ToInt32(Game.ME.val("base_power"));
		// _knownPower starts at 0, so the first update only records the value.
		if (_knownPower > 0 && newPower > _knownPower)
			new PowerUpIndicator(_knownPower, newPower, PowerUpIndicator.Mode.BasePower);

		_knownPower = newPower;
	}
}

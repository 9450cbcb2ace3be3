/*
 * Holds the ability effects that act on one host: impacts that are attached to it, one-shot
 * callbacks for half health and for death, and callbacks that repeat on a timer. Impacts remove
 * themselves from the list through the detach callback that attach gives them. dispose tears down
 * the timers and the impacts and sets _impacts to null. After that, attach still applies a new
 * impact but disposes it at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AbilityCollection
{
    public AbilityCollection(GameObject host)
	{
		_host = host;
	}

	/// <summary>
	/// The impact is added to the list before apply, so a detach call made during apply can already
	/// find it and remove it.
	/// </summary>
	public void attach(AbilityImpact a)
	{
		if (_impacts != null)		
		{
			_impacts.Add(a);
		}
		a.callback = detach;
		a.apply();
		if (_impacts == null)
		{
			a.dispose();
		}
	}

	private void detach(AbilityImpact a)
	{
		if (_impacts != null)		
		{
			_impacts.Remove(a);
		}
	}

	public void scheduleOnHalfHealth(Action callback)
	{
		if (_halfHealth == null)
		{
			_halfHealth = new List<Action>();
		}
		_halfHealth.Add(callback);

	}
	public void playOnHalfHealth()
	{
		if (_halfHealth == null)
		{
			return;
		}
		// Each callback runs once, and then the list is dropped. Later calls do nothing until a
		// new callback is scheduled.
		foreach (Action callback in _halfHealth)
		{
			callback();
		}
		_halfHealth = null;
	}

	public void scheduleOnDeath(Action callback)
	{
		if (_onDeath == null)
		{
			_onDeath = new List<Action>();
		}
		_onDeath.Add(callback);
	}
	public void playOnDeath()
	{
		if (_onDeath == null)
		{
			return;
		}
		foreach (Action callback in _onDeath)
		{
			callback();
		}
		_onDeath = null;
	}

	/// <summary>
	/// With the default of -1 ticks, _ticks goes down to -2, -3 and so on and never reaches 0, so
	/// the callback keeps firing. With ticks = 3, it fires three times and then stops.
	/// </summary>
	public void scheduleTimed(Action callback, float freqency, int ticks = -1)
	{
		if (_timed == null)
		{
			_timed = new List<TimedAbility>();
		}
		_timed.Add(new TimedAbility(callback, freqency, ticks));
	}

	public void dispose()
	{
		// This condition is to make sure the host was not ALREADY disposed.
		if (_timed != null)
		{
			foreach (TimedAbility ta in _timed)
			{
				ta.dispose();
			}
			_timed = null;
		}

		if (_impacts != null)
		{
			foreach (AbilityImpact ai in _impacts)
			{
				ai.dispose();
			}
			_impacts = null;
		}
	}

	private class TimedAbility
	{
		public TimedAbility(Action callback, float freq, int ticks = -1)
		{
			_callback = callback;
			// tick is handed to the timer as its callback.
			_timer = new TickingTimer(freq, 0, null, tick);
			_ticks = ticks;	
		}

		private void tick()
		{
			bool canTick = false;
			// The callback fires only during battle. In a rift context that is decided by
			// RiftGameState.isBattle. Anywhere else it needs a BattleState module that is in the
			// BATTLE state, and no tick happens when that module is missing.
			if (Game.CONTROLLER.context is ContextRift)
			{
				canTick = Game.CONTROLLER.context.getModule <RiftGameState>().isBattle();
			}
			else
			{
				BattleState battleState = Game.CONTROLLER.context.getModule <BattleState>();
				canTick = battleState != null && battleState.state == BattleState.STATE.BATTLE;
			}

			if (canTick && _ticks != 0)
			{
				_callback();
				_ticks--;
			}
		}

		public void dispose()
		{
			_timer.dispose();
			_timer = null;

			_callback = null;
		}

		private Action _callback;
		private TickingTimer _timer;
		private int _ticks;
	}

	private GameObject _host;
	private List<AbilityImpact> _impacts = new List<AbilityImpact>();
	private List<Action> _onDeath;
	private List<Action> _halfHealth;
	private List<TimedAbility> _timed;
}

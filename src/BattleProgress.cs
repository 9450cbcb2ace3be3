/*
 * Drives the battle progress bar. Once the battle state is BATTLE, a TickingTimer calls tick,
 * which counts down every registered event and advances elapsed time against the longest event
 * delay. An event plays its overlay animation when it reaches three ticks left and is then
 * dropped. If start runs before the battle, the class subscribes to state changes and unsubscribes
 * when the battle starts or on dispose.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BattleProgress : IModule {

	TickingTimer _timer;
	bool _hasListener;

	int _timePassed = 0;
	int _totalTime = 1;

	List<BattleProgressEvent> _events = new List<BattleProgressEvent> ();

	public class BattleProgressEvent
	{
		public enum EventType
		{
			Simple,
			Boss,
			Final,
			Portal,
			Wave
		}

		EventType _type;
		int _ticks;
		GameObject _marker;

		/// <summary>
		/// The delay is floored to whole ticks, so 12.7 becomes 12. Every type except Simple gets a
		/// marker on the progress bar.
		/// </summary>
		public BattleProgressEvent (EventType eventType, float delay)
		{
			_type = eventType;
			_ticks = Mathf.FloorToInt (delay);
			if (_type != EventType.Simple)
			{
				_marker = Game.CONTROLLER.context.getModule<UIScreenBattleNew>().battleProgressManager.addMarker(this);
			}
		}

		/// <summary>
		/// Returns true when the event fires, at 3 or fewer remaining ticks. With 12 ticks, that is
		/// the ninth call. A delay of 4 or less fires on the first call.
		/// </summary>
		public bool tick ()
		{
			_ticks--;
			if (_ticks <= 3)
			{
				showEvent();
				return true;
			}
			return false;
		}

		private void showEvent ()
		{
			if (_type == EventType.Boss)
			{
				Helpers.playOverlayAnimation("waveBossText");
			}
			else if (_type == EventType.Final)
			{
				Helpers.playOverlayAnimation("waveFinalText");
			}
			else if (_type == EventType.Portal)
			{
				Helpers.playOverlayAnimation("wavePortalText");
			}
			else if (_type == EventType.Wave)
			{
				Helpers.playOverlayAnimation("waveIncomingText");
			}
		}

		public GameObject marker {
			get {
				return _marker;
			}
		}

		public int ticks {
			get {
				return _ticks;
			}
		}

		public EventType type {
			get {
				return _type;
			}
		}
	}






	public void start()
	{
		if (Game.CONTROLLER.context.getModule<BattleState>().state == BattleState.STATE.BATTLE)
		{
			battleStarted();
		}
		else
		{
			// Schedule to start when battle starts.
			_hasListener = true;
			Game.CONTROLLER.context.getModule<BattleState>().STATE_CHANGE += battleStateChange;
		}
	}

	void battleStateChange(BattleState.STATE newState)
	{
		if (newState == BattleState.STATE.BATTLE)
		{
			battleStarted();
		}
	}

	void battleStarted ()
	{
		removeListener();
		_timer = new TickingTimer (1, 0, null, tick);
	}

	/// <summary>
	/// Each marker sits at remaining ticks divided by total time, so 30 of 60 places it at 0.5.
	/// </summary>
	public void positionMarkers()
	{
		foreach (var evt in _events)
		{
			if (evt.marker != null)
			{
				Game.CONTROLLER.context.getModule<UIScreenBattleNew>().battleProgressManager.positionMarker ((float)evt.ticks / (float)_totalTime, evt.marker);
			}
		}
	}

	public void dispose ()
	{
		removeListener ();
		if (_timer != null)
		{
			_timer.dispose ();
			_timer = null;
		}
	}

	/// <summary>
	/// _hasListener makes sure the handler is removed only once.
	/// </summary>
	void removeListener()
	{
		if (_hasListener)
		{
			_hasListener = false;
			Game.CONTROLLER.context.getModule<BattleState>().STATE_CHANGE -= battleStateChange;
		}
	}



	/// <summary>
	/// _totalTime becomes the longest delay added and never drops below 1, so updateUI never
	/// divides by zero.
	/// </summary>
	public void addEvent(BattleProgressEvent battleProgressEvent)
	{
		_events.Add (battleProgressEvent);

		_totalTime = Math.Max (battleProgressEvent.ticks, _totalTime);

		updateUI ();
	}

	/// <summary>
	/// Keeps only the events that haven't fired. The timer stops once no events remain and elapsed
	/// time has reached the total. _timePassed still increments after that check, and updateUI
	/// clamps the bar.
	/// </summary>
	void tick()
	{
		List<BattleProgressEvent> newEvents = new List<BattleProgressEvent> ();
		foreach (var evt in _events)
		{
			if (!evt.tick())
			{
				newEvents.Add (evt);
			}
		}
		_events = newEvents;

		if (newEvents.Count == 0 && _timePassed >= _totalTime)
		{
			_timer.dispose ();
			_timer = null;
		}

		_timePassed++;

		updateUI ();
	}

	void updateUI()
	{
		// For example, 15 of 60 gives 0.25. Clamp01 holds the bar at 1 once _timePassed passes
		// _totalTime.
		float progress = (float)_timePassed / (float)_totalTime;
		Game.CONTROLLER.context.getModule<UIScreenBattleNew> ().battleProgressManager.progress = Mathf.Clamp01 (progress);
	}


}

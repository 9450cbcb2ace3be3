/*
 * Watches active events for progress the player may not have caused and shows a short on-screen
 * alert for each rise. A timer calls tick, which compares each active event's current progress
 * with the last value stored in PlayerPrefs under a key built from the event type and player id.
 * When progress has grown, the new value is stored first and a ProgressAnimation is started. Each
 * animation is a delayed chain: build the alert under the current context's UI, fill it, fade and
 * slide it in, tween the bar, then fade out and destroy it.
 */
using Holoville.HOTween;
using System;
using UnityEngine;

/*
 * Basically a poller that watches for progress updates that the player may not have caused.
 */
public class EventProgressListener : IModule
{
	private TickingTimer _timer;

	public EventProgressListener()
	{
	}

	/// <summary>
	/// A key with no stored value reads as 0, so progress counts as seen only after
	/// flagSeenProgressFor has written 1 for that event, goal, objective and player.
	/// </summary>
	public static bool hasSeenProgressFor(int eventId, int goalId, int objectiveId)
	{
		return (PlayerPrefs.GetInt("seenProgress_" + eventId + "_" + goalId + "_" + objectiveId + "_" + Game.ME.id, 0) == 1);
	}

	public static void flagSeenProgressFor(int eventId, int goalId, int objectiveId)
	{
		PlayerPrefs.SetInt("seenProgress_" + eventId + "_" + goalId + "_" + objectiveId + "_" + Game.ME.id, 1);
	}

	public void start()
	{
		_timer = new TickingTimer(5, 0, null, tick);
	}

	private void tick()
	{
		// Counts only events whose progress rose in this tick, so simultaneous alerts get
		// increasing orders and are staggered.
		int counter = 0;
		foreach (ParadigmRow eventRow in Game.ME["events"])
		{
			if (eventRow.getString("state").Equals("active"))
			{
				int eventTypeId = eventRow.getInt("type");
				float progress = ModalEvents.eventProgress(eventTypeId, true);
				float oldProgress = getKnownProgressFor(eventTypeId);
				if (oldProgress < progress)
				{
					progressOccurred(eventTypeId, oldProgress, progress, counter++);
				}
			}
		}
	}

	private float getKnownProgressFor(int eventTypeId)
	{
		// An unknown key returns 0, so the first tick with any progress above 0 animates from an
		// empty bar.
		return PlayerPrefs.GetFloat("eventProgress_" + eventTypeId + "_" + Game.ME.id);
	}

	private void progressOccurred(int eventTypeId, float oldProgress, float progress, int order)
	{
		// Progress is stored before the alert is built, so if createArt finds no UI the rise is
		// not shown again on later ticks.
		PlayerPrefs.SetFloat("eventProgress_" + eventTypeId + "_" + Game.ME.id, progress);
		new ProgressAnimation(eventTypeId, oldProgress, progress, order);
	}

	public void dispose()
	{
		if (_timer != null)
		{
			_timer.dispose();
			_timer = null;
		}
	}

	private class ProgressAnimation 
	{
		private GameObject _visual;
		private int _eventTypeId;
		private float _oldProgress;
		private float _progress;
		
		private int _order;

		public ProgressAnimation(int eventTypeId, float oldProgress, float progress, int order)
		{
			_eventTypeId = eventTypeId;
			_oldProgress = oldProgress;
			_progress    = progress;
			
			_order       = order;
			// The delay is order times 2; the third rising event in one tick (order 2) starts
			// after 4.
			Game.SINGLETON.DelayedCallback(go, _order * 2f);
		}

		private void go()
		{
			if (createArt()) 
			{
				fillData();
				animate();
			}
		}

		private bool createArt()
		{
			// this functioning assumes always using one of these two contexts. 
			GameObject ancestor = null; 
			if (Game.CONTROLLER.context is ContextBase)
			{
				if (Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.HOME)
				{
					ancestor = Game.CONTROLLER.context.getModule<UIManagerBase>().visual;
				}
				else if (Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ALLIANCE)
				{
					ancestor = Game.CONTROLLER.context.getModule<UIManagerAllianceNew>().visual;
				}
			}
			else if (Game.CONTROLLER.context is ContextFleet)
			{
				ancestor = Game.CONTROLLER.context.getModule<UIManagerFleet>().visual;
			}

			// No UI root matched the current context or mode, so go skips fillData and animate.
			if (ancestor == null)
			{
				return false;
			}

			_visual = Helpers.create("ui/shared/sharedProgressAlert");
			_visual.transform.SetParent(ancestor.transform.Find("topRight").Find("eventInfo"), false);
			_visual.transform.localPosition = new Vector3(762, -50);
			return true;
		}

		private void fillData()
		{
			_visual.GetComponentInChildren<UILabel>().text = Stringuistics.get("EventProgressListener", "event_progress", new string[]{ TypeSelect.select("events", _eventTypeId).getString("name") });
			_visual.GetComponentInChildren<UIProgressBar>().value = _oldProgress;
		}

		private void animate()
		{
			UIWidget w = _visual.GetComponent<UIWidget>();
			w.alpha = 0;
			HOTween.To(w, .5f, "alpha", 1f);
			// The final true makes the move relative, shifting the alert 100 down from where it
			// was placed.
			HOTween.To(_visual.transform, .5f, "localPosition", new Vector3(0, -100, 0), true);

			Game.SINGLETON.DelayedCallback(fadeOut,   2); // for users not watching
			Game.SINGLETON.DelayedCallback(animateBar, 1);
		}

		private void animateBar()
		{
			// A destroyed GameObject compares equal to null, so this also catches an alert removed
			// before the callback ran.
			if (_visual == null)
			{
				return;
			}
			new ProgressBarTween(_visual.GetComponentInChildren<UIProgressBar>(), _oldProgress, _progress);
		}

		private void fadeOut()
		{
			if (_visual == null)
			{
				return; // left before the callback
			}

			UIWidget w = _visual.GetComponent<UIWidget>();
			HOTween.To(w, .5f, "alpha", 0f);

			Game.SINGLETON.DelayedCallback(dispose, .5f);
		}

		private void dispose()
		{
			if (_visual == null)
			{
				return; // left before the callback
			}
			NGUITools.Destroy(_visual);
		}
	}
}
